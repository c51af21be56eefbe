/*
 * Keeps the web view on the view model's own content URL and hands any other navigation to the
 * system launcher.
 */
using System;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Essentials;

namespace ZenbeNex.TelreRio.Views
{
    public partial class HtmlContentView : AppContentView
    {
        public HtmlContentView()
        {
            InitializeComponent();
        }

        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (sender is WebView webView &&
                webView.BindingContext is HtmlContentViewModel viewModel && e.Url != viewModel.Content.Url)
            {
                // Cancelled before the await, so the web view never starts loading the other URL.
                e.Cancel = true;
                try
                {
                    // The URL is unescaped first; a failed launch is only logged.
                    await Launcher.OpenAsync(Uri.UnescapeDataString(e.Url));
                }
                catch (Exception ex)
                {
                    ExceptionHelper.Log(ex);
                }
            }
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (sender is WebView webView)
            {
                // Removing first keeps only one subscription from this code, however often
                // Navigated fires.
                webView.Navigating -= WebView_Navigating;
                webView.Navigating += WebView_Navigating;
            }
        }
    }
}
