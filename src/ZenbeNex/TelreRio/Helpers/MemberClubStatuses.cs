namespace ZenbeNex.TelreRio.Helpers
{
    /// <summary>
    /// UNKNOWN takes 0, the default of an unset value, so it stays clear of the explicit 82 and 83.
    /// </summary>
    public enum MemberClubStatuses
    {
        UNKNOWN,
        Active = 82,
        Inactive = 83
    }
}
