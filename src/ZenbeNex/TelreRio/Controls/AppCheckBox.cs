using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    /// <summary>
    /// The app's check box; it adds nothing to the Xamarin.Forms one, so its look can be set in
    /// one place.
    /// </summary>
    public class AppCheckBox : CheckBox
    {
    }
}
