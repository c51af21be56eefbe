using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Models
{
    /// <summary>
    /// Plain data holder; only Value and BackgroundColor are meant to drive the chart.
    /// </summary>
    public class ChartItem : IChartItem
    {
        /// <summary>
        /// Not used in UI, only for analitics.
        /// </summary>
        public string Label { get; set; }

        public decimal Value { get; set; }

        public Color BackgroundColor { get; set; }
    }
}
