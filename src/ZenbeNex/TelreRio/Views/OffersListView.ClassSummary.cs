using ZenbeNex.TelreRio.Controls;

namespace ZenbeNex.TelreRio.Views
{
    /// <summary>
    /// Represents a page that provides offers list UI component for display on screen.
    /// </summary>
    /// <seealso cref="ZenbeNex.TelreRio.Controls.AppContentView" />
    public sealed partial class OffersListView : AppContentView
    {
    }
}
