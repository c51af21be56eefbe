using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    /// <summary>
    /// A label whose text is HTML. A tapped link raises Navigating first; a handler that sets
    /// Cancel keeps the link for the app, otherwise it opens in the browser.
    /// </summary>
    public class HtmlLabel : Label
    {
        public HtmlLabel()
        {
            TextType = TextType.Html;
        }

        public event EventHandler<WebNavigatingEventArgs> Navigating;

        /// <summary>
        /// Called by the platform when a link is tapped. Cancel is read right after the handlers
        /// return, so a handler must set it before its first await. Returns whether it was
        /// cancelled.
        /// </summary>
        public bool SendNavigating(string url)
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            Navigating?.Invoke(this, args);

            if (!args.Cancel)
            {
                _ = OpenLink(url);
            }

            return args.Cancel;
        }

        /// <summary>
        /// Opens a link outside the app; one that begins with "www." and has no scheme opens as http.
        /// </summary>
        public static Task OpenLink(string url) =>
            Launcher.OpenAsync(url.ToLower().IndexOf("www.") == 0 ? "http://" + url : url);
    }
}
