/*
 * Loads the member's account analytics and shows the savings for one year at a time, split into
 * aggregated savings by type and savings by partner. LoadData fetches the whole feed, styles it
 * with codebook colours and icons, and caches one entry per year in _savingsByYear. Setting
 * SelectedYear runs OnYearSelected, which copies the cached lists for that year into the two bound
 * collections and raises change notifications for the computed totals, flags and chart data.
 * Initialization and refresh both call LoadData and route any exception to ExceptionHelper. The
 * partner selection index is cleared whenever the year changes.
 */
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class SavingsViewModel : BaseViewModel
    {
        //
        //  Fields
        //

        private bool _isRefreshing;
        private string _amountCurrency;
        
        private readonly Stores.CodebookStore _codebookStore = Stores.CodebookStore.Instance;
        private readonly IAccountServicesClient _accountServices = DependencyServiceHelper.AccountServicesClient;
        /// <summary>
        /// Filled only by LoadData and read only by OnYearSelected and AnalyticYears; keyed by
        /// calendar year of dateFrom, with the currency and both lists built for that year.
        /// </summary>
        private readonly Dictionary<int, (string CurrencyCode, IEnumerable<SavingViewModel> AggregatedSavings, IEnumerable<SavingViewModel> PartnerSavings)> _savingsByYear = new Dictionary<int, (string CurrencyCode, IEnumerable<SavingViewModel> AggregatedSavings, IEnumerable<SavingViewModel> PartnerSavings)>();
        private int _selectedYear = DateTime.Today.Year;

        //
        //  Properties
        //

        public ObservableCollection<SavingViewModel> AggregatedSavings { get; } = new ObservableCollection<SavingViewModel>();

        public ObservableCollection<SavingViewModel> PartnerSavings { get; } = new ObservableCollection<SavingViewModel>();

        /// <summary>
        /// -1 means no partner saving is selected.
        /// </summary>
        private int _selectedPartnerSavingIndex = -1;

        public SavingsViewModel()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
            TogglePartnerSavingSelectedCommand = new Command<SavingViewModel>(x => ExecuteTogglePartnerSavingSelectedCommand(x));
            SelectYearCommand = new Command<int>(x => ExecuteSelectYearCommand(x));
            
            // Starts loading from the constructor without awaiting it; errors are caught inside
            // ExecuteInitializeCommand.
            InitializeCommand.Execute(null);
        }

        public int SelectedYear
        {
            get { return _selectedYear; }
            // Assigning the same year again does not call OnYearSelected, because SetProperty only
            // runs onChanged on a change.
            set { SetProperty(ref _selectedYear, value, onChanged: OnYearSelected); }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        public string AmountCurrency
        {
            get { return _amountCurrency; }
            set { SetProperty(ref _amountCurrency, value); }
        }

        /// <summary>
        /// Builds a new list on each read, ascending by year, with IsSelected set on the entry
        /// equal to SelectedYear; e.g. cached years 2023 and 2021 give [2021, 2023] with 2023
        /// marked when selected.
        /// </summary>
        public List<AnalyticYearViewModel> AnalyticYears => _savingsByYear?.Keys?.OrderBy(x => x).Select(x => new AnalyticYearViewModel
        {
            Year = x,
            IsSelected = x == SelectedYear
        })?.ToList();

        public decimal AggregatedSavingsSum => AggregatedSavings.Sum(x => x.Value);

        public decimal PartnerSavingsSum => PartnerSavings.Sum(x => x.Value);

        public IList<IChartItem> PartnerSavingsChartData => PartnerSavings?.ToList<IChartItem>();

        public int SelectedPartnerSavingIndex
        {
            get { return _selectedPartnerSavingIndex; }
            set
            {
                // Clears every item's flag before marking the new index, so at most one partner
                // saving is shown selected; -1 leaves none selected.
                SetProperty(ref _selectedPartnerSavingIndex, value, onChanged: () =>
                {
                    foreach (var saving in PartnerSavings)
                        saving.IsSelected = false;

                    if (value != -1)
                        PartnerSavings[value].IsSelected = true;
                });
            }
        }

        /// <summary>
        /// False when there are no cached years, because a null Count compares as false.
        /// </summary>
        public bool HasMultipleAnalyticYears => AnalyticYears?.Count > 1;

        public bool HasAggregatedSavings => AggregatedSavings.Count > 0;

        public bool HasPartnerSavings => PartnerSavings.Count > 0;

        //
        //  Initialize
        //

        Command InitializeCommand { get; }

        async Task ExecuteInitializeCommand()
        {
            // Initialization uses IsInitializing, not IsBusy, so a repeat call is dropped only
            // while a load started here is still running.
            if (IsInitializing)
                return;

            IsInitializing = true;

            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                IsInitializing = false;
            }
        }
        //
        //  Refresh
        //

        public Command RefreshCommand { get; }

        async Task ExecuteRefreshCommand()
        {
            // IsBusy also blocks partner toggling while a refresh runs.
            if (IsBusy)
                return;

            IsBusy = true;
            IsRefreshing = true;

            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        //
        //  ToggleSelected
        //

        public Command TogglePartnerSavingSelectedCommand { get; }

        void ExecuteTogglePartnerSavingSelectedCommand(SavingViewModel item)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            // Tapping the selected item again deselects it; e.g. with index 2 selected, tapping
            // item 2 gives -1, tapping item 0 gives 0.
            var index = PartnerSavings.IndexOf(item);
            SelectedPartnerSavingIndex = index == SelectedPartnerSavingIndex ? -1 : index;

            IsBusy = false;
        }

        //
        //  SelectYear
        //

        public Command SelectYearCommand { get; }

        void ExecuteSelectYearCommand(int year)
        {
            SelectedYear = year;
        }

        //
        //  Helper
        //

        async Task LoadData()
        {
            // When offline nothing is fetched and the cache and bound lists keep their current
            // contents.
            if (ConnectivityHelper.HasInternetAccess)
            {
                var savingsResult = await _accountServices.GetAccountAnalyticsGraphAsync(AuthenticationContext.CurrentMember.AccountId);
                var savings = savingsResult.data;
                var savingTypes = savingsResult.savingTypes;

                var savingStyles = await _codebookStore.GetSavingStyles();
                var partnerCodes = await _codebookStore.GetPartnerCodes();

                // Entries without dateFrom are dropped; ordering newest year first makes the first
                // element the latest year. The query is lazy and is enumerated again at the end.
                var sortedSavings = (savings ?? Array.Empty<AnalyticsModel>()).Where(x => x.dateFrom.HasValue).OrderByDescending(x => x.dateFrom.Value.Year);

                _savingsByYear.Clear();

                foreach (var sortedSaving in sortedSavings)
                {
                    var aggregatedSavings = new List<SavingViewModel>();
                    var partnerSavings = new List<SavingViewModel>();

                    // Shares are each value divided by the year's total, e.g. values 30 and 70
                    // give factors 0.3 and 0.7; a zero or missing total skips the loop and avoids
                    // dividing by zero.
                    var aggregatedSavingsSum = sortedSaving?.data?.Sum(x => x.valueNumber ?? 0m) ?? 0m;

                    if (aggregatedSavingsSum > 0m)
                    {
                        foreach (var savingData in sortedSaving?.data)
                        {
                            var saving = new SavingViewModel
                            {
                                Code = savingData.code ?? "0",
                                Title = savingTypes.LastOrDefault(x => x.code == savingData.code)?.name,
                                Value = savingData.valueNumber ?? 0m,
                                ValueToSumFactor = (savingData.valueNumber ?? 0m) / aggregatedSavingsSum
                            };

                            // A code with no style of its own, including a missing code turned
                            // into "0", falls back to the style stored under "0"; with neither,
                            // the saving has no colours or icon.
                            if (savingStyles.TryGetValue(saving.Code, out var savingStyle) || savingStyles.TryGetValue("0", out savingStyle))
                            {
                                saving.GradientStartColor = savingStyle.GradientStartColor;
                                saving.GradientEndColor = savingStyle.GradientEndColor;
                                saving.IconUrl = $"https://www.loyaltycard.example/{savingStyle.IconUrl?.TrimStart('/')}";
                            }

                            aggregatedSavings.Add(saving);
                        }
                    }

                    // Partners with null data are skipped in the total, and a partner total of
                    // zero leaves the partner list empty.
                    var partnerSavingsSum = sortedSaving?.thresholdGroups?.SelectMany(x => x.partners)?.Where(x => x.data != null).SelectMany(x => x.data)?.Sum(x => x.valueNumber ?? 0m) ?? 0m;

                    if (partnerSavingsSum > 0m)
                    {
                        foreach (var partner in sortedSaving?.thresholdGroups?.SelectMany(x => x.partners))
                        {
                            // Each partner's factor is its own sum over the total of all partners
                            // in all threshold groups of that year.
                            var partnerValue = partner.data?.Sum(x => x.valueNumber ?? 0m) ?? 0m;
                            var partnerSaving = new SavingViewModel
                            {
                                Code = $"partner-{partner.partnerId}",
                                Title = partner.name,
                                Value = partnerValue,
                                ValueToSumFactor = partnerValue / partnerSavingsSum
                            };

                            // A missing partnerId is looked up as 0; a codebook match overrides
                            // the feed's name and uses one preferred colour for both gradient
                            // ends.
                            if (partnerCodes.TryGetValue(partner.partnerId.GetValueOrDefault(), out var partnerCode))
                            {
                                partnerSaving.Title = partnerCode.Name;
                                partnerSaving.GradientStartColor = partnerCode.PreferredColor;
                                partnerSaving.GradientEndColor = partnerCode.PreferredColor;
                                partnerSaving.IconUrl = $"https://www.loyaltycard.example/{partnerCode.IconUrl?.TrimStart('/')}";
                            }

                            partnerSavings.Add(partnerSaving);
                        }
                    }

                    // Dictionary.Add throws if the feed has two entries with the same year, and
                    // the caller's catch handles it.
                    _savingsByYear.Add(sortedSaving.dateFrom.Value.Year, (sortedSaving.currencyCode, aggregatedSavings, partnerSavings));
                }

                // Resetting the field first makes the next assignment a change even when the
                // newest year equals the previous selection, so OnYearSelected always rebuilds the
                // bound lists after a load.
                _selectedYear = 0;
                // Selects the newest year in the feed, or the current year when there are no dated
                // entries, which leaves both lists empty.
                SelectedYear = sortedSavings.Any() ? sortedSavings.Select(x => x.dateFrom.Value.Year).FirstOrDefault() : DateTime.Today.Year;
            }
        }

        //
        //  Events
        //

        void OnYearSelected()
        {
            // Reset selected saving
            SelectedPartnerSavingIndex = -1;

            // Both lists are cleared even for a year with no cache entry, so an unknown year shows
            // nothing and keeps the previous currency.
            AggregatedSavings.Clear();
            PartnerSavings.Clear();

            if (_savingsByYear.TryGetValue(SelectedYear, out var yearSavings))
            {
                AmountCurrency = yearSavings.CurrencyCode;

                foreach (var saving in yearSavings.AggregatedSavings)
                    AggregatedSavings.Add(saving);

                foreach (var saving in yearSavings.PartnerSavings)
                    PartnerSavings.Add(saving);
            }

            // These properties are computed from the collections and have no setters, so the view
            // only updates when they are raised here.
            OnPropertyChanged(nameof(AnalyticYears));
            OnPropertyChanged(nameof(HasMultipleAnalyticYears));
            OnPropertyChanged(nameof(AggregatedSavingsSum));
            OnPropertyChanged(nameof(PartnerSavingsSum));
            OnPropertyChanged(nameof(PartnerSavingsChartData));
            OnPropertyChanged(nameof(HasAggregatedSavings));
            OnPropertyChanged(nameof(HasPartnerSavings));

            // Sends one analytics event each time the selected year actually changes, including
            // after every successful load.
            AnalyticsHelper.TrySendEvent("savings", "open_page", "year={0}", SelectedYear.ToString());
        }
    }

    /// <summary>
    /// One item per cached year, built fresh by AnalyticYears; it raises no change notifications,
    /// so IsSelected updates only when the whole list is raised again.
    /// </summary>
    public class AnalyticYearViewModel
    {
        public int Year { get; set; }

        public bool IsSelected { get; set; }
    }
}
