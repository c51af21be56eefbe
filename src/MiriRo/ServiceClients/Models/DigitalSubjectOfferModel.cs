/*
 * Data shapes for digital offers: each offer carries nullable flags, a visibility window, category
 * ids, a partner id and two display templates. A template bundles text fields with an optional
 * banner, sticker, pricing and ribbons, plus logo and barcode switches. The grouped shape gathers
 * the offers for one offer-type group category together with lists of categories and partners.
 */
using System;
using System.Collections.Generic;

namespace MiriRo.ServiceClients.Models
{
    public class DigitalSubjectOfferModel
    {
        public long? audienceOfferId { get; set; }

        public long? subjectOfferInstance { get; set; }

        public bool? isTest { get; set; }

        public bool? isFavorite { get; set; }

        public bool? isNew { get; set; }

        public string offerCode { get; set; }

        public DateTime? showValidFrom { get; set; }

        public DateTime? showValidTo { get; set; }

        /// <summary>
        /// Categories are held as plain integer ids, not as CategoryModel objects.
        /// </summary>
        public IEnumerable<int> categories { get; set; }

        /// <summary>
        /// Only the partner id is kept here; no PartnerModel is embedded.
        /// </summary>
        public int? partnerId { get; set; }

        public DigitalOfferTemplateModel offerMessage { get; set; }

        /// <summary>
        /// The brief message uses the same template type, so it can carry every field the full
        /// message has.
        /// </summary>
        public DigitalOfferTemplateModel offerMessageBrief { get; set; }
    }

    public class DigitalOfferTemplateModel
    {
        public string title { get; set; }

        public string subtitle { get; set; }

        public string description { get; set; }

        public string content { get; set; }

        public string disclaimer { get; set; }

        public DigitalOfferTemplateBannerModel banner { get; set; }

        public DigitalOfferTemplateStickerModel sticker { get; set; }

        public DigitalOfferTemplatePricingModel pricing { get; set; }

        public DigitalOfferTemplateRibbonsModel ribbons { get; set; }

        public bool? showLogo { get; set; }

        public bool? showBarcode { get; set; }

        /// <summary>
        /// Barcode format is free text; no set of allowed values is enforced here.
        /// </summary>
        public string barcodeFormat { get; set; }
    }

    public class DigitalOfferTemplateBannerModel
    {
        public string title { get; set; }

        public string imageUrl { get; set; }

        public string navigationUrl { get; set; }
    }

    public class DigitalOfferTemplateStickerModel
    {
        public int? styleId { get; set; }

        public string title { get; set; }

        public string content { get; set; }

        public string currency { get; set; }
    }

    public class DigitalOfferTemplatePricingModel
    {
        /// <summary>
        /// Prices are strings, not decimals, so values pass through as text with no numeric
        /// parsing.
        /// </summary>
        public string newValue { get; set; }

        public string oldValue { get; set; }

        public string currency { get; set; }
    }

    public class DigitalOfferTemplateRibbonsModel
    {
        /// <summary>
        /// Ribbons are integer ids split into top and bottom lists.
        /// </summary>
        public IEnumerable<int> top { get; set; }

        public IEnumerable<int> bottom { get; set; }
    }

    public class DigitalSubjectOffersGroupedModel
    {
        public OfferTypeGroupCategoryModel offerTypeGroupCategory { get; set; }

        public IEnumerable<DigitalSubjectOfferModel> offers { get; set; }

        public IEnumerable<CategoryModel> categories { get; set; }

        public IEnumerable<PartnerModel> partners { get; set; }
    }

    public class OfferTypeGroupCategoryModel
    {
        public int? offerTypeGroupCategoryId { get; set; }

        public string name { get; set; }
    }
}
