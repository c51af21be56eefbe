namespace ZenbeNex.TelreRio.ViewModels
{
    /// <summary>
    /// ValidateableElementBehavior calls Validate with its ValidationContext string; the result
    /// says whether that part is valid.
    /// </summary>
    public interface IValidatableViewModel
    {
        bool Validate(string propertyName);
    }
}
