namespace ZenbeNex.TelreRio.ViewModels
{
    /// <summary>
    /// UNKNOWN is 0, so an unset member type is neither Main nor Additional.
    /// </summary>
    public enum MemberTypes
    {
        UNKNOWN,
        Main = 1,
        Additional = 2
    }
}
