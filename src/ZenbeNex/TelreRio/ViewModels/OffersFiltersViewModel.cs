/*
 * Backs the offers filter popup: one tab per offer type, each with selectable partners, categories
 * and extra flags. On construction InitializeCommand loads partner codes and grouped offer data.
 * It rebuilds the tabs and restores selections from the filter currently stored on
 * OffersCollectionViewModel, but only for the offer type that filter names. The user switches tabs
 * with SelectOfferTypeCommand and toggles items through each FilterItemViewModel. ConfirmCommand
 * writes the selected tab's chosen ids back through OffersCollectionViewModel.ConfigureFilter and
 * closes the popup. All commands share the IsBusy flag, so only one runs at a time.
 */
using MiriRo.ServiceClients.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class OffersFiltersViewModel : BaseViewModel
    {
        private readonly CodebookStore _codebookStore = CodebookStore.Instance;

        private readonly OffersStore _offersStore = OffersStore.Instance;

        private List<OfferTypeFiltersViewModel> _offerTypes;


        public OffersFiltersViewModel()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            SelectOfferTypeCommand = new Command<OfferTypeFiltersViewModel>(x => ExecuteSelectOfferTypeCommand(x));
            SelectOtherFilterCommand = new Command<FilterItemViewModel>(x => ExecuteSelectOtherFilterCommand(x));
            ConfirmCommand = new Command(async () => await ExecuteConfirmCommand());

            // Execute does not wait for the async load, so OfferTypes stays null until it
            // finishes. Until then SelectedOfferType is null and a confirm only closes the popup.
            InitializeCommand.Execute(null);
        }

        public List<OfferTypeFiltersViewModel> OfferTypes { get => _offerTypes; set => SetProperty(ref _offerTypes, value); }

        /// <summary>
        /// The selected tab if one exists, otherwise the first tab. It is computed, so every change
        /// to OfferTypes or to IsSelected must raise a change for it by hand, as the commands do.
        /// </summary>
        public OfferTypeFiltersViewModel SelectedOfferType => OfferTypes?.FirstOrDefault(x => x.IsSelected) ?? OfferTypes?.FirstOrDefault();

        #region Commands

        public Command InitializeCommand { get; }
        private async Task ExecuteInitializeCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var partnerCodes = await _codebookStore.GetPartnerCodes();

                var items = await _offersStore.GetBasicData();

                var filterConfiguration = OffersCollectionViewModel
                    .GetFilterConfiguration();

                var offerTypeFiltersViewModels = new List<OfferTypeFiltersViewModel>();

                foreach (var item in items)
                {
                    var offerTypeId = item.offerTypeGroupCategory.offerTypeGroupCategoryId.GetValueOrDefault();
                    // Only the tab matching the stored filter's offer type gets its items
                    // pre-selected. All other tabs open with nothing checked.
                    var isOfferTypeSelected = offerTypeId == filterConfiguration.offerTypeId;

                    var offerTypeFiltersViewModel = new OfferTypeFiltersViewModel
                    {
                        Id = offerTypeId,
                        Title = item.offerTypeGroupCategory.name,
                        IsSelected = isOfferTypeSelected
                    };

                    // A null partners or categories array gives an empty list. A partner's own
                    // name wins, and the codebook name is the fallback.
                    foreach (var partner in item.partners ?? Array.Empty<PartnerModel>())
                    {
                        offerTypeFiltersViewModel.Partners.Add(new FilterItemViewModel()
                        {
                            IsSelected = isOfferTypeSelected && filterConfiguration.partnerIds.Contains(partner.partnerId.Value),
                            Id = partner.partnerId.Value,
                            Title = partner.name ?? GetPartnerName(partner.partnerId.Value, partnerCodes),
                            ImageUrl = GetPartnerIconUrl(partner.partnerId.Value, partnerCodes)
                        });
                    }

                    foreach (var category in item.categories ?? Array.Empty<CategoryModel>())
                    {
                        offerTypeFiltersViewModel.Categories.Add(new FilterItemViewModel()
                        {
                            IsSelected = isOfferTypeSelected && filterConfiguration.categoryIds.Contains(category.categoryId.Value),
                            Id = category.categoryId.Value,
                            Title = category.name
                        });
                    }

                    // Other id 1 is offered only when at least one offer in the group is flagged
                    // new. A null isNew counts as not new.
                    if (item.offers?.Any(x => (x.isNew ?? false)) ?? false)
                    {
                        offerTypeFiltersViewModel.Other.Add(new FilterItemViewModel()
                        {
                            IsSelected = isOfferTypeSelected && filterConfiguration.otherIds.Contains(1),
                            Id = 1,
                            Title = "Nepročitano",
                            Glyph = "\uE96C",
                            GlyphAccent = Application.Current.Resources["NewItemFlagColor"] as Color? ?? Color.Default
                        });
                    }

                    // Other id 2 exists only for the coupon type, and only when some coupon in the
                    // group is flagged favourite.
                    if (offerTypeId == OfferTypesHelper.COUPON && (item.offers?.Any(x => (x.isFavorite ?? false)) ?? false))
                    {
                        offerTypeFiltersViewModel.Other.Add(new FilterItemViewModel()
                        {
                            IsSelected = isOfferTypeSelected && filterConfiguration.otherIds.Contains(2),
                            Id = 2,
                            Title = "Odabrano",
                            Glyph = "\uE911",
                            GlyphAccent = Application.Current.Resources["PrimaryColor"] as Color? ?? Color.Default
                        });
                    }

                    offerTypeFiltersViewModels.Add(offerTypeFiltersViewModel);
                }

                // The property is replaced in one step, so the view sees a complete set of tabs at
                // once and never a list being filled.
                OfferTypes = offerTypeFiltersViewModels;

                // SelectedOfferType depends on the new list, so its binding has to be told to
                // refresh.
                OnPropertyChanged(nameof(SelectedOfferType));
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command SelectOfferTypeCommand { get; }
        /// <summary>
        /// Exactly one tab ends up selected: the one whose Id equals the tapped tab's Id.
        /// Selections inside other tabs are kept.
        /// </summary>
        private void ExecuteSelectOfferTypeCommand(OfferTypeFiltersViewModel offerType)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                foreach (var item in OfferTypes)
                {
                    item.IsSelected = (offerType.Id == item.Id);
                }

                OnPropertyChanged(nameof(SelectedOfferType));
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command SelectOtherFilterCommand { get; }
        /// <summary>
        /// The Other flags behave like an optional radio group. Tapping the checked item unchecks
        /// it, and tapping another item checks it and clears the rest. Partners and categories
        /// instead toggle on their own through FilterItemViewModel.
        /// </summary>
        private void ExecuteSelectOtherFilterCommand(FilterItemViewModel filterItem)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                foreach (var item in SelectedOfferType.Other)
                {
                    if (item.Id == filterItem.Id)
                    {
                        item.IsSelected = !item.IsSelected;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command ConfirmCommand { get; }
        /// <summary>
        /// There is no catch here, so an exception from ConfigureFilter or from closing the popup
        /// leaves this method. The finally block still clears IsBusy.
        /// </summary>
        private async Task ExecuteConfirmCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (SelectedOfferType != null)
                {
                    var offerTypeId = SelectedOfferType.Id;
                    // These are lazy queries. The selected ids are read only when ConfigureFilter
                    // enumerates them. For example, with partners 4 and 9 checked, it sees 4 then
                    // 9.
                    var partnerIds = SelectedOfferType.Partners?.Where(x => x.IsSelected)?.Select(x => x.Id);
                    var categoryIds = SelectedOfferType.Categories?.Where(x => x.IsSelected)?.Select(x => x.Id);
                    var otherIds = SelectedOfferType.Other?.Where(x => x.IsSelected)?.Select(x => x.Id);

                    OffersCollectionViewModel.ConfigureFilter(offerTypeId, partnerIds, categoryIds, otherIds);
                }

                // The popup closes even when there is no selected tab to save.
                await NavigationHelper.PopupNavigation.PopAsync();
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Returns null when the codebook is missing or has no entry for the partner. The caller
        /// then shows no fallback title.
        /// </summary>
        private static string GetPartnerName(int partnerId, IDictionary<int, PartnerCode> partnerCodes)
        {
            if (partnerCodes != null && partnerCodes.TryGetValue(partnerId, out var partnerCode))
                return partnerCode.Name;

            return null;
        }

        private static string GetPartnerIconUrl(int partnerId, IDictionary<int, PartnerCode> partnerCodes)
        {
            // Leading slashes are trimmed from the codebook icon path so it joins the fixed prefix
            // without a doubled slash. If IconUrl is null, the result is just the prefix.
            if (partnerCodes != null && partnerCodes.TryGetValue(partnerId, out var partnerCode))
                return "https://www.loyaltycard.example/" + partnerCode.IconUrl?.TrimStart('/');

            return null;
        }

        #endregion
    }

    public class OfferTypeFiltersViewModel : BaseViewModel
    {
        private bool _isSelected;

        public int Id { get; set; }

        /// <summary>
        /// This runs a new lookup in the app configuration on every read. It is null when no
        /// configured type has this Id.
        /// </summary>
        public OfferTypeConfigModel Config => AppConfigModel.Instance.OfferTypes.FirstOrDefault(x => x.Id == Id);

        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        public List<FilterItemViewModel> Partners { get; } = new List<FilterItemViewModel>();

        public List<FilterItemViewModel> Categories { get; } = new List<FilterItemViewModel>();

        public List<FilterItemViewModel> Other { get; } = new List<FilterItemViewModel>();
    }

    public class FilterItemViewModel : BaseViewModel
    {
        private bool _isSelected;

        public FilterItemViewModel()
        {
            // Toggling is blocked only by this item's own IsBusy flag, not by the popup's.
            ToggleIsSelectedCommand = new Command(ExecuteToggleIsSelectedCommand);
        }

        public int Id { get; set; }

        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        public string ImageUrl { get; set; }

        public string Glyph { get; set; }

        public Color GlyphAccent { get; set; }

        public Command ToggleIsSelectedCommand { get; set; }
        private void ExecuteToggleIsSelectedCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                IsSelected = !IsSelected;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
