namespace ZenbeNex.TelreRio.Services
{
    /// <summary>
    /// Reads and sets the screen brightness as a float.
    /// </summary>
    public interface IScreenBrightnessService
    {
        float GetBrightness();
        void SetBrightness(float value);
    }
}
