/*
 * Message names shared by senders and subscribers of the app's messaging center.
 */
namespace ZenbeNex.TelreRio.Helpers
{
    public static class MessagingCenterHelper
    {
        /// <summary>
        /// Each value equals its own name through nameof. Renaming a constant changes the string,
        /// so every sender and subscriber must use the constant rather than a literal.
        /// </summary>
        public const string MEMBER_SIGNED_OUT = nameof(MEMBER_SIGNED_OUT);
        public const string MEMBER_DATA_UPDATED = nameof(MEMBER_DATA_UPDATED);
        public const string OFFERS_FILTERED_ITEMS_SET = nameof(OFFERS_FILTERED_ITEMS_SET);
        public const string OFFERS_CAROUSEL_CURRENT_ITEM_SET = nameof(OFFERS_CAROUSEL_CURRENT_ITEM_SET);
        public const string OFFERS_FAVORITE_TOGGLED = nameof(OFFERS_FAVORITE_TOGGLED);
        /// <summary>
        /// The string spelling matches the identifier, including COMMITED.
        /// </summary>
        public const string TRANSACTIONS_FILTERS_COMMITED = nameof(TRANSACTIONS_FILTERS_COMMITED);
        public const string SIGN_IN_HISTORY_ITEM_SELECTED = nameof(SIGN_IN_HISTORY_ITEM_SELECTED);
        public const string IN_STORE_CURRENT_ITEM_SET = nameof(IN_STORE_CURRENT_ITEM_SET);
    }
}
