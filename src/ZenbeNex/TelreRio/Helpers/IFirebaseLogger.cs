using System;

namespace ZenbeNex.TelreRio.Helpers
{
    /// <summary>
    /// Logs exceptions and event messages through the platform logging service.
    /// </summary>
    public interface IFirebaseLogger
    {
        void LogException(Exception ex);
        void LogEvent(string message);
    }
}
