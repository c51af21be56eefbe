// Device stand-ins of the head: the screen's brightness and the crash log (Firebase Crashlytics on a phone).
using System;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Services;

namespace ZenbeNex.TelreRio.Host
{
    /// <summary>Stand-in for the phone's screen brightness: keeps the value and prints each change.</summary>
    public sealed class ScreenBrightnessService : IScreenBrightnessService
    {
        public static float Brightness { get; private set; } = 0.5f;

        public float GetBrightness() => Brightness;

        public void SetBrightness(float value)
        {
            Brightness = value;
            Console.Error.WriteLine($"[brightness {value:0.##}]");
        }
    }

    /// <summary>Stand-in for the crash log: prints what it is given and keeps the exceptions.</summary>
    public sealed class FirebaseLogger : IFirebaseLogger
    {
        public static System.Collections.Concurrent.ConcurrentQueue<Exception> Logged { get; } = new System.Collections.Concurrent.ConcurrentQueue<Exception>();

        public void LogException(Exception ex)
        {
            Logged.Enqueue(ex);
            Console.Error.WriteLine($"[log] {ex.GetType().Name}: {ex.GetBaseException().Message}");
        }

        public void LogEvent(string message) => Console.Error.WriteLine($"[log] {message}");
    }
}
