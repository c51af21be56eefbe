/*
 * Holds one offer's display state for data binding. OfferViewModel copies a service offer record,
 * plus optional brief and detail templates, into bindable properties, and each property raises
 * change notifications through SetProperty. UpdateData is the single entry point for refreshing:
 * the constructor calls it once with the offer record only, and later calls can add templates,
 * partner codes and sticker styles. The brief and detail parts are nested view models created once
 * per offer and reused on every update, so any value a call does not touch keeps what an earlier
 * call set. When only a brief template arrives and the detail has never been synced, the detail
 * borrows its logo, banner and sticker values from the brief.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using Xamarin.Forms;
using ZXing;

namespace ZenbeNex.TelreRio.ViewModels
{
    /// <summary>
    /// Bindable view of a single offer: the identifiers are fixed at construction and everything
    /// else is refreshed through UpdateData.
    /// </summary>
    public class OfferViewModel : BaseViewModel
    {
        #region Members
        private bool _isLoadingBrief;
        private bool _isLoadingDetail;

        private string _code;
        private int _partnerId;
        private string _partnerName;
        private string _partnerLogoUrl;

        private IList<int> _categoryIds;

        private bool _isTest;
        private bool _isNew;
        private bool _isFavorite;

        private string _publicationTitle;
        private string _expirationTitle;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves every property at its default and the Brief and Detail parts empty; no data is
        /// loaded.
        /// </summary>
        public OfferViewModel()
        { }

        /// <summary>
        /// A null offerData yields 0 for both identifiers, and UpdateData then returns without
        /// setting anything.
        /// </summary>
        public OfferViewModel(int offerTypeId, DigitalSubjectOfferModel offerData)
            : base()
        {
            OfferTypeId = offerTypeId;
            AudienceOfferId = offerData?.audienceOfferId ?? 0;
            SubjectOfferInstance = offerData?.subjectOfferInstance ?? 0;

            UpdateData(offerData);
        }
        #endregion

        #region Properties
        public bool IsLoadingBrief
        {
            get { return _isLoadingBrief; }
            set { SetProperty(ref _isLoadingBrief, value); }
        }

        public bool IsLoadingDetail
        {
            get { return _isLoadingDetail; }
            set { SetProperty(ref _isLoadingDetail, value); }
        }

        public int OfferTypeId { get; }

        public long AudienceOfferId { get; }
        public long SubjectOfferInstance { get; }

        public string Code
        {
            get { return _code; }
            set { SetProperty(ref _code, value); }
        }

        public int PartnerId
        {
            get { return _partnerId; }
            set { SetProperty(ref _partnerId, value); }
        }

        public string PartnerName
        {
            get { return _partnerName; }
            set { SetProperty(ref _partnerName, value); }
        }

        public string PartnerLogoUrl
        {
            get { return _partnerLogoUrl; }
            set { SetProperty(ref _partnerLogoUrl, value); }
        }

        public IList<int> CategoryIds
        {
            get { return _categoryIds; }
            set { SetProperty(ref _categoryIds, value); }
        }

        public bool IsTest
        {
            get { return _isTest; }
            set { SetProperty(ref _isTest, value); }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { SetProperty(ref _isNew, value); }
        }

        public bool IsFavorite
        {
            get { return _isFavorite; }
            set { SetProperty(ref _isFavorite, value); }
        }

        public string PublicationTitle
        {
            get { return _publicationTitle; }
            set { SetProperty(ref _publicationTitle, value); }
        }

        public string ExpirationTitle
        {
            get { return _expirationTitle; }
            set { SetProperty(ref _expirationTitle, value); }
        }

        /// <summary>
        /// Created once and never replaced, so bindings to Brief and Detail stay attached while
        /// UpdateData rewrites their contents.
        /// </summary>
        public OfferBriefViewModel Brief { get; } = new OfferBriefViewModel();
        public OfferDetailViewModel Detail { get; } = new OfferDetailViewModel();
        #endregion

        #region Methods
        /// <summary>
        /// Writes only the parts whose arguments are non-null. Item fields are written on every
        /// call with a non-null item, Brief only with a brief template, and Detail with a detail
        /// template or, failing that, copied from Brief. A null item returns before anything
        /// changes. forceSync stores null in LastSynced instead of the current time, so IsSynced
        /// reports false afterwards.
        /// </summary>
        public void UpdateData(DigitalSubjectOfferModel item, DigitalOfferTemplateModel brief = null, DigitalOfferTemplateModel detail = null, IDictionary<int, PartnerCode> partnerCodes = null, IDictionary<int, OfferStickerStyle> stickerStyles = null, bool forceSync = false)
        {
            if (item == null)
                return;

            Code = item.offerCode;
            PartnerId = item.partnerId ?? 0;
            // Name and logo are set only when the partner id is found; otherwise they keep earlier
            // values. A missing partnerId maps to 0 and is looked up as 0.
            if(partnerCodes != null && partnerCodes.TryGetValue(PartnerId, out PartnerCode partnerCode))
            {
                PartnerName = partnerCode.Name;
                // TrimStart removes every leading slash from IconUrl so the path joins the fixed
                // prefix cleanly, e.g. '/img/a.png' is appended as 'img/a.png'; a null IconUrl
                // leaves just the prefix.
                PartnerLogoUrl = "https://www.partner-portal.example/" + partnerCode.IconUrl?.TrimStart('/');
            }

            // A missing category array becomes an empty list, so CategoryIds is never null after
            // an update with an item.
            CategoryIds = (item.categories ?? Array.Empty<int>()).ToList();

            IsTest = item.isTest ?? false;
            IsNew = item.isNew ?? false;
            IsFavorite = item.isFavorite ?? false;

            // A missing start date gives an empty title rather than null.
            PublicationTitle = item.showValidFrom?.ToString("dd.MM.yyy") ?? "";
            // When showValidTo is null, concatenation treats the null as empty, leaving only the
            // fixed prefix text.
            ExpirationTitle = "Vrijedi do: " + item.showValidTo?.ToString("dd.MM");

            if (brief != null)
            {
                Brief.LastSynced = forceSync ? (DateTime?)null : DateTime.Now;
                Brief.PartnerLogoEnabled = brief.showLogo ?? false;
                Brief.Title = brief.title;
                Brief.Subtitle = brief.subtitle;


                Brief.Banner.ImageUrl = brief.banner?.imageUrl;

                // A missing sticker or style id looks up key 0. If no style matches, the three
                // colors keep their previous values, which start as the default set in
                // OfferStickerViewModel.
                if (stickerStyles != null && stickerStyles.TryGetValue(brief.sticker?.styleId ?? 0, out OfferStickerStyle stickerStyle))
                {
                    Brief.Sticker.HeaderColor = Color.FromHex(stickerStyle.HeaderColor);
                    Brief.Sticker.BackgroundStartColor = Color.FromHex(stickerStyle.GradientStartColor);
                    Brief.Sticker.BackgroundEndColor = Color.FromHex(stickerStyle.GradientEndColor);
                }
                // Title, content and currency are written even without a style match, and become
                // null when the template has no sticker.
                Brief.Sticker.Title = brief.sticker?.title;
                Brief.Sticker.Content = brief.sticker?.content;
                Brief.Sticker.Currency = brief.sticker?.currency;


            }

            if (detail != null)
            {
                Detail.LastSynced = forceSync ? (DateTime?)null : DateTime.Now;
                Detail.PartnerLogoEnabled = detail.showLogo ?? false;
                Detail.BarcodeEnabled = detail.showBarcode ?? false;
                // The text barcode format is parsed into the ZXing enum, with CODE_128 supplied as
                // the fallback value.
                Detail.BarcodeFormat = EnumHelper.Parse(detail.barcodeFormat, BarcodeFormat.CODE_128);
                Detail.Title = detail.title;
                Detail.Subtitle = detail.subtitle;
                // Null parts concatenate as empty text, e.g. description null, content 'A' and
                // disclaimer 'B' give 'AB'.
                Detail.Content = (detail.description ?? "") + detail.content + detail.disclaimer;
                Detail.Banner.ImageUrl = detail.banner?.imageUrl;
                if (stickerStyles != null && stickerStyles.TryGetValue(detail.sticker?.styleId ?? 0, out OfferStickerStyle stickerStyle))
                {
                    Detail.Sticker.HeaderColor = Color.FromHex(stickerStyle.HeaderColor);
                    Detail.Sticker.BackgroundStartColor = Color.FromHex(stickerStyle.GradientStartColor);
                    Detail.Sticker.BackgroundEndColor = Color.FromHex(stickerStyle.GradientEndColor);
                }
                Detail.Sticker.Title = detail.sticker?.title;
                Detail.Sticker.Content = detail.sticker?.content;
                Detail.Sticker.Currency = detail.sticker?.currency;
                Detail.Pricing.NewValue = detail.pricing?.newValue;
                Detail.Pricing.OldValue = detail.pricing?.oldValue;
                Detail.Pricing.Currency = detail.pricing?.currency;
            }
            else if (Detail.LastSynced == null && brief != null) // Update some details if only thumb is provided
            {

                // This copy runs only while Detail.LastSynced is null. A non-forced detail update
                // sets that value, and after that a brief-only update leaves Detail untouched.
                Detail.PartnerLogoEnabled = Brief.PartnerLogoEnabled;

                // NEWS offers keep their existing detail banner instead of taking the brief's
                // banner image.
                if (OfferTypeId != OfferTypesHelper.NEWS)
                {
                    Detail.Banner.ImageUrl = Brief.Banner.ImageUrl;
                }


                Detail.Sticker.HeaderColor = Brief.Sticker.HeaderColor;
                Detail.Sticker.BackgroundStartColor = Brief.Sticker.BackgroundStartColor;
                Detail.Sticker.BackgroundEndColor = Brief.Sticker.BackgroundEndColor;
                Detail.Sticker.Title = Brief.Sticker.Title;
                Detail.Sticker.Content = Brief.Sticker.Content;
                Detail.Sticker.Currency = Brief.Sticker.Currency;
            }
        }
        #endregion
    }

    /// <summary>
    /// Shared base for brief and detail content: text, a logo flag, a banner and a sticker, plus
    /// the sync timestamp that UpdateData sets.
    /// </summary>
    public class OfferBriefViewModel : BaseViewModel
    {
        private string _title;
        private string _subtitle;
        private bool _partnerLogoEnabled;

        /// <summary>
        /// Plain auto-property, so changing it raises no notification; IsSynced is recomputed
        /// against the clock on each read.
        /// </summary>
        public DateTime? LastSynced { get; set; }
        /// <summary>
        /// True only within 300 seconds of the last sync, e.g. synced 240 seconds ago gives true,
        /// and 300 or more gives false; a null LastSynced always gives false.
        /// </summary>
        public bool IsSynced => LastSynced != null && (DateTime.Now - LastSynced.Value).TotalSeconds < 300; // 5 minutes

        /// <summary>
        /// Overrides the base Title so the value is stored here and notified through SetProperty.
        /// </summary>
        public override string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string Subtitle
        {
            get { return _subtitle; }
            set { SetProperty(ref _subtitle, value); }
        }

        public bool PartnerLogoEnabled
        {
            get { return _partnerLogoEnabled; }
            set { SetProperty(ref _partnerLogoEnabled, value); }
        }

        public OfferBannerViewModel Banner { get; } = new OfferBannerViewModel();
        public OfferStickerViewModel Sticker { get; } = new OfferStickerViewModel();
    }

    /// <summary>
    /// Adds the full text, barcode settings and pricing to the brief content; UpdateData fills it
    /// from the detail template.
    /// </summary>
    public class OfferDetailViewModel : OfferBriefViewModel
    {
        private string _content;

        private bool _barcodeEnabled;
        private BarcodeFormat _barcodeFormat;

        public string Content
        {
            get { return _content; }
            set { SetProperty(ref _content, value); }
        }

        public bool BarcodeEnabled
        {
            get { return _barcodeEnabled; }
            set { SetProperty(ref _barcodeEnabled, value); }
        }

        public BarcodeFormat BarcodeFormat
        {
            get { return _barcodeFormat; }
            // The callback also notifies ShowBarcodeLabel, which is derived from this value and
            // has no setter of its own.
            set { SetProperty(ref _barcodeFormat, value, () => OnPropertyChanged(nameof(ShowBarcodeLabel))); }
        }

        /// <summary>
        /// True only for CODE_128; any other format gives false.
        /// </summary>
        public bool ShowBarcodeLabel => BarcodeFormat == BarcodeFormat.CODE_128;


        public OfferPricingViewModel Pricing { get; } = new OfferPricingViewModel();
    }

    public class OfferBannerViewModel : BaseViewModel
    {
        private string _imageUrl;

        public string ImageUrl
        {
            get { return _imageUrl; }
            set { SetProperty(ref _imageUrl, value); }
        }
    }

    public class OfferStickerViewModel : BaseViewModel
    {
        /// <summary>
        /// All three colors start from the same default hex value, so they are set even when no
        /// sticker style matches.
        /// </summary>
        private Color _headerColor = Color.FromHex("#FFADADAD");
        private Color _backgroundStartColor = Color.FromHex("#FFADADAD");
        private Color _backgroundEndColor = Color.FromHex("#FFADADAD");
        private string _content;
        private string _currency;

        public Color HeaderColor
        {
            get { return _headerColor; }
            set { SetProperty(ref _headerColor, value); }
        }

        public Color BackgroundStartColor
        {
            get { return _backgroundStartColor; }
            set { SetProperty(ref _backgroundStartColor, value); }
        }

        public Color BackgroundEndColor
        {
            get { return _backgroundEndColor; }
            set { SetProperty(ref _backgroundEndColor, value); }
        }

        public string Content
        {
            get { return _content; }
            // Content and Currency both feed ContentWithCurrency, so each setter notifies that
            // property as well.
            set { SetProperty(ref _content, value, () => OnPropertyChanged(nameof(ContentWithCurrency))); }
        }

        public string Currency
        {
            get { return _currency; }
            set { SetProperty(ref _currency, value, () => OnPropertyChanged(nameof(ContentWithCurrency))); }
        }

        /// <summary>
        /// Adds a space and the currency only when a currency is present, e.g. '20' and 'EUR' give
        /// '20 EUR', and '20' with null gives '20'; a null Content concatenates as empty.
        /// </summary>
        public string ContentWithCurrency => Content + (string.IsNullOrEmpty(Currency) ? string.Empty : " " + Currency);
    }

    /// <summary>
    /// Holds pricing text exactly as the detail template gives it; the values are strings and are
    /// not parsed.
    /// </summary>
    public class OfferPricingViewModel : BaseViewModel
    {
        private string _newValue;
        private string _oldValue;
        private string _currency;

        public string NewValue
        {
            get { return _newValue; }
            set { SetProperty(ref _newValue, value); }
        }

        public string OldValue
        {
            get { return _oldValue; }
            set { SetProperty(ref _oldValue, value); }
        }

        public string Currency
        {
            get { return _currency; }
            set { SetProperty(ref _currency, value); }
        }
    }
}
