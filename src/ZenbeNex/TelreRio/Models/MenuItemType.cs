namespace ZenbeNex.TelreRio.Models
{
    /// <summary>
    /// Separator starts at 1, so Routable, Executable and Virtual are 2, 3 and 4, and the default 0
    /// matches no member.
    /// </summary>
    public enum MenuItemType
    {
        Separator = 1,
        Routable,
        Executable,
        Virtual
    }
}
