// Part of the Xamarin.Forms platform stand-in: IPlatformServices, device info, timers and system resources.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    /// <summary>
    /// What a phone head's Forms.Init does: sets Xamarin.Forms' platform services (the runtime
    /// platform is Android, as this stands for the phone), idiom, device info and system resources,
    /// with all main-thread work on one <see cref="UiThread"/>.
    /// </summary>
    public static class TextPlatform
    {
        private static Assembly[] _assemblies = new Assembly[0];

        public static UiThread UiThread { get; private set; }

        /// <summary>What the platform tells the user (an opened URI); the screen prints it.</summary>
        public static event Action<string> Message;

        /// <summary>
        /// Initialises Xamarin.Forms on this platform (once); the assemblies given (the app's, the
        /// stand-ins') are searched for [assembly: Dependency] besides those loaded.
        /// </summary>
        public static void Init(params Assembly[] assemblies)
        {
            _assemblies = _assemblies.Union(assemblies).ToArray();
            if (UiThread != null)
                return;
            UiThread = new UiThread();
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        /// <summary>
        /// The app's isolated storage (Xamarin.Forms keeps its image cache there): a folder under the temp folder.
        /// </summary>
        private sealed class IsolatedStorage : IIsolatedStorageFile
        {
            private static readonly string _root = Path.Combine(Path.GetTempPath(), "FormsPlatform");

            private static string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        private sealed class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !UiThread.IsCurrent;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => UiThread.BeginInvoke(action);

            public Ticker CreateTicker() => new AnimationTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Union(_assemblies).ToArray();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>Android's text sizes.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Caption => 12,
                NamedSize.Body => 16,
                NamedSize.Subtitle => 16,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Title => 24,
                NamedSize.Header => 96,
                _ => 14,
            };

            /// <summary>Nothing is drawn, so every native view measures as a line of text.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                new HttpClient().GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

            public void OpenUriAction(Uri uri) => Message?.Invoke("opened " + uri);

            /// <summary>The app never quits itself.</summary>
            public void QuitApplication()
            {
            }

            /// <summary>Runs the callback on the UI thread after each interval until it returns false.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => UiThread.BeginInvoke(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// A frame every 16 ms that jumps animations to their end, so awaited animations finish at
        /// once; frames don't count as the app's work.
        /// </summary>
        private sealed class AnimationTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => UiThread.Enqueue(() => SendSignals(10000), false), null, 16, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }

        /// <summary>A 360 × 640 phone at three pixels per unit.</summary>
        private sealed class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        /// <summary>Application's constructor needs the platform's resources; this platform adds none.</summary>
        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
