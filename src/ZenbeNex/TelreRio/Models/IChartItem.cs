using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Models
{
    /// <summary>
    /// A chart entry with its label, numeric value and fill color.
    /// </summary>
    public interface IChartItem
    {
        string Label { get; }
        decimal Value { get; }
        Color BackgroundColor { get; }
    }
}
