/*
 * Enums for a member request's type and direction; in each, UNKNOWN is 0, so an unset value
 * doesn't read as a real case.
 */
namespace ZenbeNex.TelreRio.Helpers
{
    public enum MemberRequestTypes
    {
        UNKNOWN,
        FamilyJoin = 1,
        BecomeMainMember = 2
    }

    public enum MemberRequestDirections
    {
        UNKNOWN,
        Outgoing = 1,
        Incomming = 2
    }
}
