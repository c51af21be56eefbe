namespace ZenbeNex.TelreRio.Helpers
{
    /// <summary>
    /// Severity levels for status display, with Default as 0.
    /// </summary>
    public enum StatusStates
    {
        Default,
        Information,
        Success,
        Warning,
        Error
    }
}
