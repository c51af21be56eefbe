using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using FormsPlatform;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using XamarinBackgroundKit.Controls;
using ZXing.Net.Mobile.Forms;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Services;

namespace ZenbeNex.TelreRio.Host
{
    /// <summary>
    /// The head's part of the start: initialises Xamarin.Forms on the platform stand-in, registers
    /// the head's implementations of the app's platform interfaces, creates the app and sends it the
    /// lifecycle events, and hands what it shows to the screen stand-in.
    /// </summary>
    public sealed class Head
    {
        /// <summary>The setting that points the app's codebook download at this machine.</summary>
        public const string CODEBOOK_URL_SETTING = "MIRIRO_CODEBOOK_URL";

        private Head(App app)
        {
            App = app;
        }

        public App App { get; }

        public static Head Start()
        {
            if (Environment.GetEnvironmentVariable(CODEBOOK_URL_SETTING) == null)
            {
                Environment.SetEnvironmentVariable(CODEBOOK_URL_SETTING, ServiceClientConfig.BaseUri + "public/codebook.json");
            }

            // The phone's locale: the app shows and reads amounts and dates as Croatian (decimal comma).
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("hr-HR");

            // Xamarin.Forms.Xaml's assembly holds the loader of the resource dictionaries that App.xaml merges.
            TextPlatform.Init(typeof(App).Assembly, typeof(Xamarin.Forms.Xaml.Extensions).Assembly);
            DependencyService.Register<MiriRo.ServiceClients.IServiceClientConfig, ServiceClientConfig>();
            DependencyService.Register<IPreferencesService, PreferencesService>();
            DependencyService.Register<IBarcodeStreamService, BarcodeStreamService>();
            DependencyService.Register<IScreenBrightnessService, ScreenBrightnessService>();
            DependencyService.Register<IFirebaseLogger, FirebaseLogger>();

            return TextPlatform.UiThread.Invoke(() =>
            {
                var app = new App();
                app.SendStart();
                return new Head(app);
            });
        }

        /// <summary>
        /// The phone's screen: the popups over the page, taps on the background kit's views and on HTML
        /// labels' links, and the device's scanner, push (opened or only received), app links, connection
        /// and going to the background and back as typed commands.
        /// </summary>
        public Screen CreateScreen(System.IO.TextWriter output = null)
        {
            var screen = new Screen(output)
            {
                Overlays = () => PopupNavigation.Instance.PopupStack,
                OverlayBack = page => PopupNavigation.Instance.PopAsync()
            };
            Screen.Glyphs = typeof(AppIconsFont).GetFields().GroupBy(field => ((string)field.GetValue(null))[0])
                .ToDictionary(glyph => glyph.Key, glyph => glyph.First().Name);
            screen.AddTap<MaterialContentView>(view => view.SendClicked());
            // A tap on an HTML label with a link follows the first, as the label's renderer does for the touched one.
            screen.AddTap<HtmlLabel>(label => label.SendNavigating(Link(label).Groups[1].Value), label => Link(label).Success);
            screen.AddCommand("scan", "scan TEXT", text => ScannerPage()?.SendScan(text));
            screen.AddCommand("push", "push KEY=VALUE…", text => CrossFirebasePushNotification.Current.OpenNotification(Payload(text)));
            screen.AddCommand("receive", "receive KEY=VALUE…", text => CrossFirebasePushNotification.Current.ReceiveNotification(Payload(text)));
            screen.AddCommand("link", "link URI", uri => App.SendOnAppLinkRequestReceived(new Uri(uri)));
            // The app to the background and back, as a phone sends it.
            screen.AddCommand("resume", "resume", _ =>
            {
                App.SendSleep();
                App.SendResume();
            });
            screen.AddCommand("network", "network on|off", state =>
                Connectivity.SetNetworkAccess(state == "off" ? NetworkAccess.None : NetworkAccess.Internet));
            return screen;
        }

        /// <summary>The first link of an HTML label's text.</summary>
        private static Match Link(Label label) => Regex.Match(label.Text ?? "", "href=\"([^\"]*)\"");

        public void Sleep() => TextPlatform.UiThread.Invoke(App.SendSleep);

        public void Resume() => TextPlatform.UiThread.Invoke(App.SendResume);

        /// <summary>A push notification's data as typed: KEY=VALUE pairs between spaces.</summary>
        private static System.Collections.Generic.Dictionary<string, object> Payload(string text) =>
            text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0], pair => (object)(pair.Length > 1 ? pair[1] : ""));

        private static ZXingScannerPage ScannerPage() =>
            NavigationHelper.MainNavigation?.NavigationStack.LastOrDefault() as ZXingScannerPage;
    }
}
