/*
 * Builds one tile model per offer type defined in the app configuration and fills in how many
 * offers each type has. The constructor copies each configured type's id, name, glyph and colours,
 * and keeps its position in the list as Ordinal. UpdateOfferTypes then matches grouped offer data
 * to those tiles by id and sets Count, which raises a change notification through SetProperty. A
 * tap runs OffersNavigateCommand, which opens the offers route for the chosen type id.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class OfferTypesViewModel : BaseViewModel
    {
        private readonly AppConfigModel _appConfig = AppConfigModel.Instance;


        public OfferTypesViewModel()
        {
            // Navigation is guarded by IsNavigating rather than IsBusy, so repeated taps while a
            // route change is in progress are dropped.
            OffersNavigateCommand = new Command<int>(async (x) => await ExecuteOffersNavigateCommand(x));

            // Index is the position in the configuration list, so the first configured type gets
            // Ordinal 0, the second gets 1, and so on.
            OfferTypes = new List<OfferTypeViewModel>(_appConfig.OfferTypes.Select((x, index) =>
            {
                return new OfferTypeViewModel()
                {
                    Id = x.Id,
                    Title = x.Name,
                    Glyph = x.Glyph,
                    AccentColor = x.AccentColor,
                    HighlightColor = x.HighlightColor,
                    Ordinal = index
                };
            }));
        }

        public OfferTypesViewModel(IList<DigitalSubjectOffersGroupedModel> offersData) : this()
        {
            UpdateOfferTypes(offersData);
        }


        public List<OfferTypeViewModel> OfferTypes { get; }


        #region Commands

        public Command OffersNavigateCommand { get; set; }
        private async Task ExecuteOffersNavigateCommand(int offerTypeId)
        {
            if (IsBusy)
                return;

            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                await NavigationHelper.GoToRouteAsync("offers", offerTypeId);
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        #endregion


        #region Public methods

        public void UpdateOfferTypes(IList<DigitalSubjectOffersGroupedModel> offersData)
        {
            foreach (var item in offersData)
            {
                // offerTypeGroupCategoryId is compared with a non-nullable Id, so a group with no
                // category id, or with an id no configured tile has, is skipped.
                var offerType = OfferTypes.FirstOrDefault(x => x.Id == item.offerTypeGroupCategory.offerTypeGroupCategoryId);

                if (offerType != null)
                {
                    // A null offers list counts as 0. Tiles that get no group in this call keep
                    // their previous Count, which starts at 0.
                    offerType.Count = item.offers?.Count() ?? 0;
                }
            }
        }

        #endregion
    }

    public class OfferTypeViewModel : BaseViewModel
    {
        private int _count;


        public int Id { get; set; }

        public string Glyph { get; set; }

        public Color AccentColor { get; set; }

        public Color HighlightColor { get; set; }

        public int Count { get => _count; set => SetProperty(ref _count, value); }

        public int Ordinal { get; set; }
    }
}
