/*
 * Builds the partner list and date range for a transactions filter popup, starting from the filter
 * currently held by TransactionsListViewModel. Initialization combines a code list from the code
 * service with partner details from the codebook store, puts an entry with Id -1 first, and marks
 * the previously chosen partner as selected. Selecting a partner keeps selection on the tapped id,
 * and applying the filter broadcasts a message and closes the popup. GetFiltersConfig returns the
 * chosen From, To and partner id as a tuple.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MiriRo.ServiceClients;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
	public class TransactionsFiltersViewModel : BaseViewModel
	{
        /// <summary>
        /// Both bounds are fixed when the view model is created: the earliest date is one year
        /// before today and the latest is today.
        /// </summary>
        public DateTime MinimumDate { get; } = DateTime.Today.AddYears(-1);
        public DateTime MaximumDate { get; } = DateTime.Today;

        public ObservableCollection<FilterItemViewModel> Partners { get; } = new ObservableCollection<FilterItemViewModel>();

        private readonly CodebookStore _codebookStore = CodebookStore.Instance;
        private readonly ICodeServicesClient _codeServices = DependencyServiceHelper.CodeServicesClient;

        public TransactionsFiltersViewModel()
        {
            this.InitializeCommand = new Command(async () => await this.ExecuteInitializeCommand());
            
            this.SelectPartnerCommand = new Command<FilterItemViewModel>((x) => this.ExecuteSelectPartnerCommand(x));
            this.ApplyFilterCommand = new Command(async () => await this.ExecuteApplyFilterCommand());

            this.InitializeCommand.Execute(null);
        }

        #region Commands

        public Command InitializeCommand { get; }
        private const int CL_PARTNERS = 66;
        
        private async Task ExecuteInitializeCommand()
        {
            if (this.IsBusy) return;
            this.IsBusy = true;

            try
            {
                // The current filter is read first so that the popup opens with the values already
                // in effect.
                var transactionsFilter = TransactionsListViewModel.TransactionsFilter;

                var partnerCodes = await _codebookStore.GetPartnerCodes();
                var codeListModelView = (await this._codeServices.GetCodesAsync(CL_PARTNERS))?.FirstOrDefault();
                // A null response or a null item array yields an empty list, which leaves only the
                // Id -1 entry.
                var codeItems = (codeListModelView?.codeListItems ?? Array.Empty<MiriRo.ServiceClients.Models.CodeListItemModel>()).ToList();
                
                Partners.Add(new FilterItemViewModel
                {
                    Id = -1,
                    Title = "Svi partneri"
                });

                foreach (var codeItem in codeItems)
                {
                    // A code item with no id gets Id 0 through GetValueOrDefault.
                    var item = new FilterItemViewModel
                    {
                        Id = codeItem.codeListItemId.GetValueOrDefault(),
                        Title = codeItem.name
                    };

                    // When the codebook store knows the partner, its name replaces the code list
                    // name. The image address is built by appending the icon path, stripped of
                    // leading slashes, to a fixed base, and a null IconUrl leaves just the base.
                    if (partnerCodes.TryGetValue(item.Id, out var partnerCode))
                    {
                        item.Title = partnerCode.Name;
                        item.ImageUrl = "https://www.loyaltycard.example/" + partnerCode.IconUrl?.TrimStart('/');
                    }

                    Partners.Add(item);
                }

                // If the stored partner id matches no entry, for example when it is null, the
                // first entry (the Id -1 item) is selected instead.
                var selectedPartner = Partners.FirstOrDefault(x => x.Id == transactionsFilter.SelectedPartnerId) ?? Partners.FirstOrDefault();
                if (selectedPartner != null)
                {
                    selectedPartner.IsSelected = true;
                }

                this.From = transactionsFilter.From;
                this.To = transactionsFilter.To;
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public Command SelectPartnerCommand { get; }
        private void ExecuteSelectPartnerCommand(FilterItemViewModel partner)
        {
            if (this.IsBusy) return;
            this.IsBusy = true;

            try
            {
                foreach (var existingPartner in Partners)
                {
                    // Selection goes by id, so every entry whose id equals the tapped one is
                    // selected and all others are cleared. SelectedPartner is then re-announced
                    // because it is computed from these flags.
                    existingPartner.IsSelected = partner.Id == existingPartner.Id;
                }

                this.OnPropertyChanged(nameof(SelectedPartner));
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public Command ApplyFilterCommand { get; }
        private async Task ExecuteApplyFilterCommand()
        {
            // There is no busy guard here; only connectivity is checked before the filter is
            // committed.
            if (!ConnectivityHelper.HasInternetAccess)
            {
                await ConnectivityHelper.ShowNoInternetAccessWarning();
                return;
            }

            // The message carries this view model as sender, so a subscriber can read
            // GetFiltersConfig from it.
            MessagingCenter.Send(this, "TRANSACTIONS_FILTERS_COMMITED");

            await NavigationHelper.PopupNavigation.PopAsync();
        }

        #endregion

        #region Properties

        public DateTime? From
        {
            get { return this._from; }
            set { this.SetProperty(ref this._from, value); }
        }
        private DateTime? _from;

        public DateTime? To
        {
            get { return this._to; }
            set { this.SetProperty(ref this._to, value); }
        }
        private DateTime? _to;

        /// <summary>
        /// Falls back to the first entry when nothing is selected, and is null only when the list
        /// is empty.
        /// </summary>
        public FilterItemViewModel SelectedPartner => this.Partners?.FirstOrDefault(x => x.IsSelected) ?? this.Partners?.FirstOrDefault();

        /// <summary>
        /// When the Id -1 entry is selected, SelectedPartnerId is -1 rather than null.
        /// </summary>
        public (DateTime? From, DateTime? To, int? SelectedPartnerId) GetFiltersConfig()
        {
            return (From, To, SelectedPartner?.Id);
        }

        #endregion
    }
}
