using System;
using System.IO;
using System.Linq;
using FormsPlatform;
using LoyaltyServer;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Host;

namespace ZenbeNex.TelreRio.Tests
{
    /// <summary>
    /// The app as the Host starts it, against the backend stand-in, on a screen that tests read and
    /// type into as a user would. One backend serves the whole run (the app's clients keep their base
    /// address for the process's life); each Start begins from a fresh seed and an empty phone.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        public const string IVAN = "10010000000017", IVAN_PASSWORD = "Lozinka123";

        private static readonly Lazy<Server> _server = new Lazy<Server>(() =>
        {
            var server = Server.StartAsync("--urls", "http://127.0.0.1:0").GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("MIRIRO_API_URI", server.Url + "/");
            return server;
        });

        private AppHarness(Head head)
        {
            Head = head;
            Screen = head.CreateScreen();
            Screen.WaitIdle();
            Text = Screen.Render();
        }

        public static Server Server => _server.Value;

        public Head Head { get; }

        public Screen Screen { get; private set; }

        /// <summary>The screen as last rendered.</summary>
        public string Text { get; private set; }

        /// <summary>Starts the app on an empty phone against a freshly seeded backend.</summary>
        public static AppHarness Start()
        {
            Server.Reseed();
            var data = Path.Combine(Path.GetTempPath(), "miriro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("MIRIRO_DATA_DIR", data);
            Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.Internet);
            if (TextPlatform.UiThread != null && Application.Current != null)
            {
                // What a new process would hold: no member and no popup left by an earlier test.
                TextPlatform.UiThread.Invoke(() =>
                {
                    AuthenticationContext.ClearAuthenticatedMember(false).Wait();
                    while (PopupNavigation.Instance.PopupStack.Count > 0)
                        PopupNavigation.Instance.PopAsync();
                });
            }
            return new AppHarness(Head.Start());
        }

        /// <summary>Starts the app and signs the member in through the sign-in page.</summary>
        public static AppHarness SignedIn(string cardCode = IVAN, string password = IVAN_PASSWORD)
        {
            var app = Start();
            app.SignIn(cardCode, password);
            return app;
        }

        /// <summary>Signs the member in on the sign-in page shown.</summary>
        public string SignIn(string cardCode = IVAN, string password = IVAN_PASSWORD)
        {
            Type("Entry", cardCode);
            Type("Entry", password, 2);
            return Tap("Prijavi me");
        }

        /// <summary>Sends the app to sleep and starts it again on the same phone.</summary>
        public AppHarness Restart()
        {
            Dispose();
            return new AppHarness(Head.Start());
        }

        /// <summary>Runs a typed command, waits for the app and renders the screen.</summary>
        public string Do(string command)
        {
            Screen.Execute(command);
            Screen.WaitIdle();
            return Text = Screen.Render();
        }

        /// <summary>The number of the nth element on the screen whose line shows the text.</summary>
        public int Number(string shown, int nth = 1) => Text.Split('\n')
            .Select(line => line.Trim()).Where(line => line.Contains(shown) && char.IsDigit(line[0]))
            .Select(line => int.Parse(line.Substring(0, line.IndexOf('.')))).ElementAt(nth - 1);

        public string Tap(string shown, int nth = 1) => Do($"tap {Number(shown, nth)}");

        public string Type(string shown, string text, int nth = 1) => Do($"type {Number(shown, nth)} {text}");

        public void Dispose()
        {
            // The app's loads end before the phone is put away, so none lands in the next test.
            Screen.WaitIdle();
            Head.Sleep();
            Screen.Dispose();
        }
    }
}
