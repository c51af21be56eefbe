using Rg.Plugins.Popup.Pages;

namespace ZenbeNex.TelreRio.Views
{
    /// <summary>
    /// App loading non-closable <see cref="PopupPage"/>.
    /// </summary>
    public sealed partial class LoadingPopupPage : PopupPage
    {
        /// <summary>
        /// Can only be closed from code: back press is swallowed, and the XAML ignores background
        /// taps.
        /// </summary>
        public LoadingPopupPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disables close back press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Disable back button.
            return true;
        }
    }
}
