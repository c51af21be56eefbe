namespace ZenbeNex.TelreRio.Helpers
{
    /// <summary>
    /// Integer ids for the kinds of payment account.
    /// </summary>
    public static class PaymentAccountsHelper
    {
        public const int PAYMENT_ACCOUNT_REGULAR = 1;
        public const int PAYMENT_ACCOUNT_ADDITIONAL = 2;
        public const int PAYMENT_ACCOUNT_EMPLOYEES = 3;
    }
}
