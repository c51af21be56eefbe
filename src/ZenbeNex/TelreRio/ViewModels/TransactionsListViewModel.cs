/*
 * Drives the transactions screen: it shows the regular, additional and employees account balances
 * and a paged list of transactions from the transaction service, each turned into a
 * TransactionViewModel with detail sections. The constructor starts the initial balance load. The
 * first page then loads on an explicit command, and further pages are appended as the list nears
 * its end. Pull-to-refresh and a committed filter message both reload the list. The commands share
 * IsBusy and IsAppending so overlapping loads return early, and the filter lives in a static tuple
 * shared by all instances. Dispose must be called to drop the message subscription.
 */
using MiriRo.ServiceClients;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
	public class TransactionsListViewModel : BaseViewModel
	{
		#region Member fields

		/// <summary>
		/// Twenty rows are requested per page.
		/// </summary>
		private const int ITEMS_PAGE_SIZE = 20;
		/// <summary>
		/// Starting value for ItemTreshold, restored whenever the list is cleared for a reload.
		/// </summary>
		private const int ITEM_TRESHOLD = 10;

		private readonly CodebookStore _codebookStore = CodebookStore.Instance;
		private readonly MembersStore _membersStore = MembersStore.Instance;
		private readonly ITransactionServicesClient _transactionServices = Helpers.DependencyServiceHelper.TransactionServicesClient;
		private bool _isRefreshing = false;
		private bool _isAppending = false;
		private bool _transactionsLoaded = false;
		private int _itemTreshold = ITEM_TRESHOLD;
		#endregion

		#region Properties

		public AccountBalanceViewModel AccountBalance { get; } = new AccountBalanceViewModel(PaymentAccountsHelper.PAYMENT_ACCOUNT_REGULAR);

		public AccountBalanceViewModel AdditionalAccountBalance { get; } = new AccountBalanceViewModel(PaymentAccountsHelper.PAYMENT_ACCOUNT_ADDITIONAL);

		public ObservableCollection<TransactionViewModel> Items { get; } = new ObservableCollection<TransactionViewModel>();

		/// <summary>
		/// Static, so every instance reads and writes the same filter. (null, null, null) means no
		/// date bounds and no partner, and a partner id of -1 is also sent as no partner.
		/// </summary>
		public static (DateTime? From, DateTime? To, int? SelectedPartnerId) TransactionsFilter { get; private set; } = (null, null, null);

		#endregion Properties

		#region Initialization and overrides

		public TransactionsListViewModel()
		{
			InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
			RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
			ItemTresholdReachedCommand = new Command(async () => await ExecuteItemTresholdReachedCommand());
			LoadTransactionsCommand = new Command(async () => await ExecuteLoadTransactionsCommand());
			DetailsNavigateCommand = new Command<TransactionViewModel>(async x => await ExecuteDetailsNavigateCommand(x));
			FiltersNavigateCommand = new Command(async () => await ExecuteFiltersNavigateCommand());

			// Execute is not awaited, so the constructor returns while the balances are still
			// loading.
			InitializeCommand.Execute(null);
			// Receives filters committed on the filters page; Dispose removes this subscription.
			MessagingCenter.Subscribe<TransactionsFiltersViewModel>(this, "TRANSACTIONS_FILTERS_COMMITED", OnFiltersCommited);
			AnalyticsHelper.TrySendEvent("transactions", "open_page");
		}

		#endregion Initialization and overrides

		#region Commands

		#region InitializeCommand

		Command InitializeCommand { get; }
		async Task ExecuteInitializeCommand()
		{
			if(IsBusy) return;
			IsBusy = true;

			try
			{
				if(!ConnectivityHelper.HasInternetAccess)
				{
					await ConnectivityHelper.ShowNoInternetAccessWarning();
					return;
				}

				// Each initialization clears the shared filter, so a new screen starts unfiltered.
				TransactionsFilter = (null, null, null);

				var partnerCodes = await _codebookStore.GetPartnerCodes();
				var accountBalance = await _membersStore.GetAccountBalance();
				AccountBalance.UpdateBalanceData(accountBalance);
				AdditionalAccountBalance.UpdateBalanceData(accountBalance);
				// Created only here, so it stays null if initialization ends earlier, which is why
				// Refresh calls it with a null-conditional.
				EmployeesAccountBalance = new EmployeesAccountBalanceViewModel(accountBalance, partnerCodes);
			}
			catch(Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion InitializeCommand

		#region RefreshCommand

		public Command RefreshCommand { get; }
		async Task ExecuteRefreshCommand()
		{
			if(IsBusy) return;
			IsBusy = true;
			IsRefreshing = true;

			try
			{
				if(!ConnectivityHelper.HasInternetAccess)
				{
					await ConnectivityHelper.ShowNoInternetAccessWarning();
					return;
				}

				// Asks the store with forceRefresh set, which initialization does not.
				var accountBalance = await _membersStore.GetAccountBalance(forceRefresh: true);
				AccountBalance.UpdateBalanceData(accountBalance);
				AdditionalAccountBalance.UpdateBalanceData(accountBalance);
				EmployeesAccountBalance?.UpdateBalanceData(accountBalance);

				// Rows are reloaded only after the first page has been loaded; before that,
				// refresh updates only the balances. The append is called with ignoreBusyFlag
				// because this method already holds IsBusy and would otherwise be turned away by
				// its own flag.
				if(TransactionsLoaded)
				{
					Items.Clear();
					ItemTreshold = ITEM_TRESHOLD;
					await ExecuteItemTresholdReachedCommand(ignoreBusyFlag: true);
				}
			}
			catch(Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
				IsRefreshing = false;
			}
		}

		#endregion RefreshCommand

		#region ItemTresholdReachedCommand

		public Command ItemTresholdReachedCommand { get; }
		async Task ExecuteItemTresholdReachedCommand(bool ignoreBusyFlag = false)
		{
			// Callers that already hold IsBusy pass ignoreBusyFlag, but IsAppending still turns
			// away a second append while one is in flight.
			if(IsBusy && !ignoreBusyFlag) return;
			if(IsAppending) return;
			IsBusy = true;
			IsAppending = true;

			try
			{
				if(!ConnectivityHelper.HasInternetAccess)
				{
					await ConnectivityHelper.ShowNoInternetAccessWarning();
					return;
				}

				// Counts the pages already held, with a partly filled one counted as a page, and
				// adds one: 0 items gives 0 + 0 + 1 = 1, and 40 items gives 2 + 0 + 1 = 3.
				int pageNumber = Items.Count / ITEMS_PAGE_SIZE + Convert.ToInt32(Items.Count % ITEMS_PAGE_SIZE > 0) + 1;

				// The To date gets 23:59:59 added, so a To value at midnight takes in that whole
				// day.
				var transactions = await _transactionServices.GetTransactionsAsync(
					AuthenticationContext.CurrentMember.AccountId,
					partnerId: TransactionsFilter.SelectedPartnerId == -1 ? null : TransactionsFilter.SelectedPartnerId,
					transactionDateFrom: TransactionsFilter.From,
					transactionDateTo: TransactionsFilter.To?.AddHours(23).AddMinutes(59).AddSeconds(59),
					transactionId: null,
					showItemsOnPage: ITEMS_PAGE_SIZE,
					showPageNumber: pageNumber);

				// A null or empty page sets ItemTreshold to -1; every path that clears Items sets
				// it back to ITEM_TRESHOLD.
				if(transactions == null || transactions.Count() == 0)
				{
					ItemTreshold = -1;
					return;
				}

				foreach(var transaction in transactions)
				{
					Items.Add(CreateTransactionViewModel(transaction));
				}
			}
			catch(Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
				IsAppending = false;
				// HasZeroItems is computed, so nothing else raises its change after rows are
				// added.
				OnPropertyChanged(nameof(HasZeroItems)); // refresh No transactions page
			}
		}

		#endregion ItemTresholdReachedCommand

		#region LoadTransactionsCommand

		public Command LoadTransactionsCommand { get; }
		async Task ExecuteLoadTransactionsCommand()
		{
			if(IsBusy) return;
			IsBusy = true;

			try
			{
				if(!ConnectivityHelper.HasInternetAccess)
				{
					await ConnectivityHelper.ShowNoInternetAccessWarning();
					return;
				}

				// The append catches its own failures, so TransactionsLoaded is set here even when
				// the fetch fails.
				await ExecuteItemTresholdReachedCommand(ignoreBusyFlag: true);

				TransactionsLoaded = true;
				AnalyticsHelper.TrySendEvent("transactions", "show_list");
			}
			catch(Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion LoadTransactionsCommand

		#region DetailsNavigateCommand

		public Command DetailsNavigateCommand { get; }
		async Task ExecuteDetailsNavigateCommand(TransactionViewModel item)
		{
			// Guards with IsNavigating instead of IsBusy, so details can open while a page loads,
			// while a repeated tap is ignored until the first navigation finishes.
			if(IsNavigating) return;
			IsNavigating = true;

			try
			{
				await NavigationHelper.GoToRoutePopupAsync("transaction_details", item, transition: AppNavigationPage.TransitionType.None);
			}
			catch(Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsNavigating = false;
			}
		}

		#endregion DetailsNavigateCommand

		#region FiltersNavigateCommand

		public Command FiltersNavigateCommand { get; }
		async Task ExecuteFiltersNavigateCommand()
		{
			if(IsBusy) return;
			IsBusy = true;

			try
			{
				// Passes the current shared TransactionsFilter along with the route.
				await NavigationHelper.GoToRoutePopupAsync("transaction_filters", TransactionsFilter, transition: AppNavigationPage.TransitionType.None);
			}
			catch(Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion FiltersNavigateCommand

		#endregion Commands

		#region Properties

		public int ItemTreshold
		{
			get => _itemTreshold;
			set => SetProperty(ref _itemTreshold, value);
		}

		public bool IsRefreshing
		{
			get => _isRefreshing;
			set => SetProperty(ref _isRefreshing, value);
		}

		public bool IsAppending
		{
			get => _isAppending;
			set => SetProperty(ref _isAppending, value);
		}

		public EmployeesAccountBalanceViewModel EmployeesAccountBalance { get; set; }

		public bool TransactionsLoaded
		{
			get => _transactionsLoaded;
			set => SetProperty(ref _transactionsLoaded, value);
		}

		/// <summary>
		/// True only once the list has been marked loaded and holds no rows.
		/// </summary>
		public bool HasZeroItems => TransactionsLoaded && Items.Count == 0;

		#endregion Properties

		#region Helpers

		private TransactionViewModel CreateTransactionViewModel(MiriRo.ServiceClients.Models.TransactionModel transaction)
		{
			// Throws for a null model. Deeper fields are read null-safely, and a missing id or
			// amount defaults to zero.
			if(transaction == null) throw new ArgumentNullException($"{nameof(transaction)} cannot be null");

			var transactionBasicData = transaction.transactionBasicData;
			// IsRedeem is true for either of the two transaction type ids compared below, and it
			// adds the redeemed-amount section at the end; Reward comes from paymentAmount.
			var item = new TransactionViewModel()
			{
				Id = transaction.transactionBasicData?.transactionId ?? 0L,
				Created = transaction.transactionBasicData?.transactionDate,
				PartnerId = transaction.transactionBasicData?.partner?.partnerId,
				PartnerName = transaction.transactionBasicData?.partner?.name,
				Amount = transaction.transactionBasicData?.amount ?? 0.0M,
				Currency = transaction.transactionBasicData?.currencyCode,
				Reward = transaction.paymentAmount ?? 0M,
				IsRedeem = (transactionBasicData?.transactionType?.transactionTypeId == 3 || transactionBasicData?.transactionType?.transactionTypeId == 45),
				ArchiveDocumentId = transaction.archiveDocumentId
			};

			// Create transaction details sections
			var sections = new List<TransactionDetailSection>();

			// Member
			if(!string.IsNullOrEmpty(transactionBasicData?.memberBasicData?.name))
			{
				// Only the first card is shown. A code longer than 8 characters keeps its first
				// and last four characters with asterisks between, so 16 characters become 4 + 8
				// asterisks + 4. A shorter code is shown as it is, and a missing one leaves the
				// parentheses empty.
				var cardCode = transactionBasicData?.memberBasicData?.cards?.FirstOrDefault()?.cardCode;
				if(cardCode?.Length > 8)
				{
					cardCode = $"{cardCode.Substring(0, 4)}{string.Concat(Enumerable.Repeat("*", cardCode.Length - 8))}{cardCode.Substring(cardCode.Length - 4)}";
				}

				sections.Add(new TransactionDetailSection
				{
					Glyph = "\uE962",
					Title = "ČLAN",
					Value = $"{transactionBasicData?.memberBasicData?.name} {transactionBasicData?.memberBasicData?.lastName} ({cardCode})"
				});
			}

			// Location
			if(!string.IsNullOrEmpty(transactionBasicData?.location?.displayName))
			{
				sections.Add(new TransactionDetailSection
				{
					Glyph = "\uE972",
					Title = "PRODAJNO MJESTO",
					Value = transactionBasicData.location.displayName
				});
			}

			// Payment methods
			if(transaction.paymentMethods?.Count() > 0)
			{
				// A null amount counts as zero in both the total and each row, and the summary
				// takes its currency from the first method only.
				var paymentsTotalAmount = transaction.paymentMethods.Sum(x => x.amount ?? 0.00M);
				sections.Add(new TransactionDetailSection
				{
					Glyph = "\uE96F",
					Title = "NAČIN PLAĆANJA",
					Values = transaction.paymentMethods.Select(x => new TransactionDetailSectionValue
					{
						Title = x.name,
						Value = string.Format("{0:N2} {1}", x.amount ?? 0.00M, x.currencyCode)
					}).ToList(),
					ValuesSummary = new TransactionDetailSectionValue
					{
						Title = "Ukupno plaćeno",
						Value = string.Format("{0:N2} {1}", paymentsTotalAmount, transaction.paymentMethods.FirstOrDefault()?.currencyCode)
					}
				});
			}

			// Products
			if(transaction.products?.Count() > 0)
			{
				sections.Add(new TransactionDetailSection
				{
					Glyph = "\uE911",
					Title = "PROIZVODI",
					Values = transaction.products.Select(x =>
					{
						var productValue = new TransactionDetailSectionValue();
						productValue.Title = x.name;
						// With both values present the row shows the quantity and then the amount
						// in parentheses, e.g. 2.00 kg (5.00 EUR); otherwise it shows whichever of
						// the two is not null.
						productValue.Value = (x.amount != null && x.unitAmount != null)
							? $"{x.unitAmount:N2} {x.unitCode} ({x.amount:N2} {x.currencyCode})"
							: (x.amount == null ? $"{x.unitAmount:N2} {x.unitCode}" : $"{x.amount:N2} {x.currencyCode}");
						return productValue;
					}).ToList(),
				});
			}

			// Dodijeljeni novčani iznos
			if(transaction.collections?.Count() > 0)
			{
				// The total counts null amounts as zero, while each row formats the amount as it
				// is; the summary is highlighted only when the total is positive.
				var collectionsTotalAmount = transaction.collections.Sum(x => x.amount ?? 0.00M);
				sections.Add(new TransactionDetailSection
				{
					Glyph = "\uE92B",
					Title = "DODIJELJENI NAGRADNI IZNOS",
					Values = transaction.collections.Select(x => new TransactionDetailSectionValue
					{
						Title = x.name,
						Value = string.Format("{0:N2} {1}", x.amount, x.currencyCode)
					}).ToList(),
					ValuesSummary = new TransactionDetailSectionValue
					{
						Title = "Ukupno dodijeljeno",
						Value = string.Format("{0:N2} {1}", collectionsTotalAmount, transaction.collections.FirstOrDefault()?.currencyCode),
						Highlighted = collectionsTotalAmount > 0
					}
				});
			}

			// Uštede
			if(transaction.savings?.Count() > 0)
			{
				// Uses the same layout as the collections section, without highlighting.
				var savingsTotalAmount = transaction.savings.Sum(x => x.amount ?? 0.00M);
				sections.Add(new TransactionDetailSection
				{
					Glyph = "\uE912",
					Title = "UŠTEDE",
					Values = transaction.savings.Select(x => new TransactionDetailSectionValue
					{
						Title = x.name,
						Value = string.Format("{0:N2} {1}", x.amount, x.currencyCode)
					}).ToList(),
					ValuesSummary = new TransactionDetailSectionValue()
					{
						Title = "Ukupno ušteda",
						Value = string.Format("{0:N2} {1}", savingsTotalAmount, transaction.savings.FirstOrDefault()?.currencyCode)
					}
				});
			}

			// Redeem transactions get a final section with paymentAmount, the same value as
			// Reward, in the transaction's currency.
			if(item.IsRedeem)
			{
				// Iskorišteni nagradni iznos
				sections.Add(new TransactionDetailSection
				{
					Glyph = "\uE92B",
					Title = "ISKORIŠTENI NAGRADNI IZNOS",
					Value = string.Format("{0:N2} {1}", transaction.paymentAmount ?? 0.00M, transactionBasicData?.currencyCode),
				});
			}

			item.Sections = new List<TransactionDetailSection>(sections);

			return item;
		}

		#endregion Helpers

		#region IDisposable

		/// <summary>
		/// Stores the new filter, clears the rows and restarts paging from page 1. Execute does not
		/// wait for the fetch, so TransactionsLoaded is set before any rows arrive, and the fetch
		/// returns at once if another command holds IsBusy.
		/// </summary>
		private void OnFiltersCommited(TransactionsFiltersViewModel sender)
		{
			TransactionsFilter = sender.GetFiltersConfig();
			Items.Clear();
			ItemTreshold = ITEM_TRESHOLD;
			ItemTresholdReachedCommand.Execute(null);
			TransactionsLoaded = true;
		}

		/// <summary>
		/// The base runs first, then the subscription made in the constructor is removed; without
		/// this step it stays registered for this instance.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if(disposing)
			{
				MessagingCenter.Unsubscribe<TransactionsFiltersViewModel>(this, "TRANSACTIONS_FILTERS_COMMITED");
			}
		}

		#endregion IDisposable
	}
}
