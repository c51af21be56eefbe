namespace ZenbeNex.TelreRio.Helpers
{
    public static class AppIconsFont
    {
        /// <summary>
        /// Navigation and close/confirm glyphs.
        /// </summary>
        public const string Menu = "\ue981";
        public const string ArrowLeft = "\ue94c";
        public const string ChevronLeft = "\ue95c";
        public const string ChevronRight = "\ue95d";
        public const string ChevronDown = "\ue946";
        public const string Filter = "\ue96d";
        public const string Close = "\ue945";
        public const string CloseCircle = "\ue950";
        public const string Check = "\ue951";
        public const string CheckCircle = "\ue959";
        public const string Plus = "\ue963";
        public const string Minus = "\ue98f";
        /// <summary>
        /// Thick variants of Plus and Minus, each with its own code point.
        /// </summary>
        public const string PlusThick = "\ue993";
        public const string MinusThick = "\ue992";
        /// <summary>
        /// Glyphs named after the app's main sections.
        /// </summary>
        public const string Home = "\ue910";
        public const string Cart = "\ue911";
        public const string Piggy = "\ue912";
        public const string Coupon = "\ue917";
        public const string Offer = "\ue918";
        public const string News = "\ue91A";
        public const string Clubs = "\ue91d";
        public const string Donations = "\ue91b";
        public const string Transactions = "\ue97f";
        public const string Profile = "\ue962";
        public const string ProfileOutline = "\ue96A";
        public const string Family = "\ue90a";
        public const string CommunicationChannels = "\ue922";
        /// <summary>
        /// Account and session glyphs.
        /// </summary>
        public const string Password = "\ue925";
        public const string Logout = "\ue926";
        public const string Circle = "\ue96C";
        /// <summary>
        /// Status glyphs: Info, Question and Warning.
        /// </summary>
        public const string Info = "\ue923";
        public const string Question = "\ue924";
        public const string Warning = "\ue913";
        public const string Send = "\ue964";
        /// <summary>
        /// Eye and EyeOff are a visible/hidden pair.
        /// </summary>
        public const string Eye = "\ue94b";
        public const string EyeOff = "\ue95a";
        public const string Wallet = "\ue92b";
        public const string GiftCard = "\ue92c";
        public const string GroupAdd = "\ue969";
        public const string History = "\ue960";
        public const string Store = "\ue972";
        public const string CreditCard = "\ue96f";
        public const string CallReceived = "\ue975";
        public const string CallMade = "\ue97c";
        public const string Star = "\ue977";
        public const string Lock = "\ue979";
        /// <summary>
        /// Barcode-related glyphs.
        /// </summary>
        public const string Barcode = "\ue95e";
        public const string BarcodeVariant = "\ue95f";
        public const string BarcodeScanner = "\ue986";
        public const string SwipeHand = "\ue985";
        public const string FlipArrow = "\ue98a";
        public const string Pencil = "\ue98b";
        public const string ZoomIn = "\ue997";
        public const string ZoomInSmall = "\ue995";
        /// <summary>
        /// Trophy has the same code point as GiftCard, so both names draw the same glyph.
        /// </summary>
        public const string Trophy = "\ue92c";
        public const string UserMinus = "\ue99d";
        public const string Lab = "\ue99e";
        /// <summary>
        /// Cog and CogOutlined are separate glyphs, as are Profile and ProfileOutline.
        /// </summary>
        public const string Cog = "\ue9a4";
        public const string CogOutlined = "\ue99f";
        public const string DocumentPDF = "\ue9a7";
        public const string Download = "\ue9a8";
    }
}
