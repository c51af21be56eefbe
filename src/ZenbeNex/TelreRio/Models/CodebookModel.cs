using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenbeNex.TelreRio.Models
{
    /// <summary>
    /// Aggregates code book sources, so we can read it all at once, in one request.
    /// </summary>
    public class CodebookModel
    {
        public IEnumerable<SavingStyle> SavingStyles { get; set; }

        public IEnumerable<OfferStickerStyle> OfferStickerStyles { get; set; }

        public IEnumerable<PartnerCode> Partners { get; set; }

        /// <summary>
        /// The JSON key carries a version suffix, so a server payload under any other key leaves
        /// MobileApp null.
        /// </summary>
        [JsonProperty("MobileApp_V4")]
        public MobileAppCodes MobileApp { get; set; }
    }

    /// <summary>
    /// Defines styles of saving stickers into cards and collection of cards.
    /// </summary>
    public class SavingStyle
    {
        /// <summary>
        /// Identifies the style; the color strings are kept raw and must be parsed by the consumer.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// HEX code in format of #aarrggbb or #rrggbb.
        /// </summary>
        public string GradientEndColor { get; set; }

        /// <summary>
        /// HEX code in format of #aarrggbb or #rrggbb.
        /// </summary>
        public string GradientStartColor { get; set; }

        public string IconUrl { get; set; }
    }

    /// <summary>
    /// Defines styles of promo stickers into cards and collection of cards for offers.
    /// </summary>
    public class OfferStickerStyle
    {
        /// <summary>
        /// HEX code in format of #aarrggbb or #rrggbb.
        /// </summary>
        public string GradientEndColor { get; set; }

        /// <summary>
        /// HEX code in format of #aarrggbb or #rrggbb.
        /// </summary>
        public string GradientStartColor { get; set; }

        /// <summary>
        /// HEX code in format of #aarrggbb or #rrggbb.
        /// </summary>
        public string HeaderColor { get; set; }

        /// <summary>
        /// Key that links offers to this sticker style.
        /// </summary>
        public int OfferStickerStyleId { get; set; }
    }

    /// <summary>
    /// Represents a partner entity.
    /// </summary>
    public class PartnerCode
    {
        /// <summary>
        /// Numeric partner key from the code book response.
        /// </summary>
        public int PartnerId { get; set; }

        public string IconUrl { get; set; }

        public string LogoUrl { get; set; }

        /// <summary>
        /// Name used for display.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// HEX code in format of #aarrggbb or #rrggbb.
        /// </summary>
        public string PreferredColor { get; set; }
    }
}
