using ZXing.Net.Mobile.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    /// <summary>
    /// The camera page that scans a member card's barcode; NavigationHelper.ShowScannerPage opens
    /// it and pops it on the first result.
    /// </summary>
    public class AppScannerPage : ZXingScannerPage
    {
    }
}
