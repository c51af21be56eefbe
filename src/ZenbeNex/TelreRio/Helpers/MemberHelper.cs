/*
 * Formats a card code by inserting spaces after the 4th and 9th characters: a 13-character code
 * "1234567890123" that meets the length check becomes "1234 56789 0123", while shorter or empty
 * codes give null.
 */
namespace ZenbeNex.TelreRio.Helpers
{
    public static class MemberHelper
    {
        //
        // METHODS
        //
        public static string FormatCardCode(string cardCode)
        {
            return string.IsNullOrEmpty(cardCode)
                   ? null
                   : (cardCode.Length >= ValidationHelper.CARD_CODE_LENGTH ? cardCode.Substring(0, 4) + ' ' + cardCode.Substring(4, 5) + ' ' + cardCode.Substring(9) : null);
        }
    }
}
