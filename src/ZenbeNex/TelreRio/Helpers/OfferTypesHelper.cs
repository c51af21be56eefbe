namespace ZenbeNex.TelreRio.Helpers
{
    /// <summary>
    /// Integer ids for offer types.
    /// </summary>
    public static class OfferTypesHelper
    {
        public const int COUPON = 1;
        public const int OFFER = 2;
        public const int NEWS = 3;
    }
}
