using System.Collections.Generic;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Models
{
    #region Offer Types

    /// <summary>
    /// An offer type configuration.
    /// </summary>
    public class OfferTypeConfigModel
    {
        /// <summary>
        /// Offer type Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Display name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Icon glyph.
        /// </summary>
        public string Glyph { get; set; }

        /// <summary>
        /// Accent color.
        /// </summary>
        public Color AccentColor { get; set; }

        /// <summary>
        /// Highlight color.
        /// </summary>
        public Color HighlightColor { get; set; }
    }

    #endregion

    #region Partners

    /// <summary>
    /// A partner configuration.
    /// </summary>
    public class PartnerConfigModel
    {
        /// <summary>
        /// Partner Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Display name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Logo image url.
        /// </summary>
        public string LogoUrl { get; set; }

        /// <summary>
        /// Circular logo image url.
        /// </summary>
        public string CircularLogoUrl { get; set; }
    }

    #endregion

    public class AppConfigModel
    {
        private static AppConfigModel _instance;

        private AppConfigModel()
        {
        }

        public static AppConfigModel Instance
        {
            // Created lazily on first access without locking, so two threads racing on first use
            // may each build an instance.
            get { return _instance = _instance ?? new AppConfigModel(); }
        }

        /// <summary>
        /// Ids 1 to 3 are fixed here; each HighlightColor is the AccentColor with alpha 0x33, about
        /// 20 percent opacity, for example #E02A28 becomes #33E02A28.
        /// </summary>
        public List<OfferTypeConfigModel> OfferTypes { get; } = new List<OfferTypeConfigModel>
        {
            new OfferTypeConfigModel
            {
                Id = Helpers.OfferTypesHelper.COUPON,
                Name = "Kuponi",
                Glyph = "\uE917",
                AccentColor = Color.FromHex("#E02A28"),
                HighlightColor = Color.FromHex("#33E02A28")
            },
            new OfferTypeConfigModel
            {
                Id = Helpers.OfferTypesHelper.OFFER,
                Name = "Ponude",
                Glyph = "\uE918",
                AccentColor = Color.FromHex("#166EAC"),
                HighlightColor = Color.FromHex("#33166EAC")
            },
            new OfferTypeConfigModel
            {
                Id = Helpers.OfferTypesHelper.NEWS,
                Name = "Novosti",
                Glyph = "\uE91A",
                AccentColor = Color.FromHex("#12A74A"),
                HighlightColor = Color.FromHex("#3312A74A")
            },
        };
    }
}
