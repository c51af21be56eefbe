/*
 * Drives an offer carousel. On construction it loads the shared offer collection, appends every
 * filtered offer to Items, and selects the offer whose ids match the static
 * OffersCollectionViewModel.ContextItem. Choosing another item writes that item's ids back to
 * ContextItem. The selection-change and refresh commands then fetch that offer's detail data. All
 * three commands share IsBusy, so a command started while another is running returns without doing
 * anything.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.ViewModels
{
	public class OffersCarouselViewModel : BaseViewModel
	{
		private bool _isRefreshing;
		private OfferViewModel _currentItem;

		public OffersCollectionViewModel OffersCollection { get; } = new OffersCollectionViewModel();

		private int _itemTreshold = 1;

		public OffersCarouselViewModel()
		{
			InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
			CurrentItemChangedCommand = new Command(async () => await ExecuteCurrentItemChangedCommand());
			RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
			// The command is async, so the constructor returns before loading finishes.
			InitializeCommand.Execute(null);
		}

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

		public OfferViewModel CurrentItem
		{
			get => _currentItem;
			set => SetProperty(ref _currentItem, value, () =>
			{
				// Keeps the static ContextItem in step with the selection so a collection instance
				// can find the same offer again through GetContextItem or GetContextItemIndex. A
				// null selection clears it.
				OffersCollectionViewModel.ContextItem = (value != null) ? ((long audienceOfferId, long subjectOfferInstance)?)(audienceOfferId: CurrentItem.AudienceOfferId, subjectOfferInstance: CurrentItem.SubjectOfferInstance) : null;
				MessagingCenter.Send(this, "OFFERS_CAROUSEL_CURRENT_ITEM_SET");
			});
		}

		#region InitializeCommand

		private Command InitializeCommand { get; set; }

		private async System.Threading.Tasks.Task ExecuteInitializeCommand()
		{
			if (IsBusy) return;
			IsBusy = true;

			// Appending with int.MaxValue puts the whole filtered list into Items at once.
			// GetContextItem only searches Items, so this lets it find the context offer wherever
			// it sits.
			try
			{
				// Get offers list
				await OffersCollection.Initialize();

				// Load more items
				OffersCollection.AppendMoreItems(int.MaxValue);

				// Get current item
				CurrentItem = OffersCollection.GetContextItem();

				// Initialize current item detail data
				if (CurrentItem != null && !CurrentItem.Detail.IsSynced)
				{
					CurrentItem.IsLoadingDetail = true;

					// Detail is fetched only when not yet synced. The toast appears only if the
					// fetch left it unsynced and the device has no connection.
					await OffersCollection.UpdateDetailData(CurrentItem);

					// No internet, show dialog
					if (!CurrentItem.Detail.IsSynced && !ConnectivityHelper.HasInternetAccess)
					{
						await NavigationHelper.ShowToastDialog("Provjerite internetsku vezu", StatusStates.Default, 2000, true);
					}
				}
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				if (CurrentItem != null)
				{
					CurrentItem.IsLoadingDetail = false;
				}

				IsBusy = false;
			}
		}

		#endregion InitializeCommand

		#region CurrentItemChangedCommand

		public ICommand CurrentItemChangedCommand { get; set; }

		private async System.Threading.Tasks.Task ExecuteCurrentItemChangedCommand()
		{
			// A selection change that arrives while IsBusy is set is dropped, not queued, so that
			// offer's detail is not fetched by this call.
			if (IsBusy) return;
			IsBusy = true;
			// Captured before the await because the user can move to another offer meanwhile. The
			// finally block must clear the flag on the offer that was actually loading.
			var loadingItem = CurrentItem;

			try
			{
				// Initialize current item detail data
				if (CurrentItem != null && !CurrentItem.Detail.IsSynced)
				{
					CurrentItem.IsLoadingDetail = true;

					await OffersCollection.UpdateDetailData(CurrentItem);

					// No internet, show dialog
					if (!CurrentItem.Detail.IsSynced && !ConnectivityHelper.HasInternetAccess)
					{
						await NavigationHelper.ShowToastDialog("Provjerite internetsku vezu", StatusStates.Default, 2000, true);
					}
				}
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				if (loadingItem != null)
				{
					loadingItem.IsLoadingDetail = false;
				}

				IsBusy = false;
			}
		}

		#endregion CurrentItemChangedCommand

		#region RefreshCommand

		public Command RefreshCommand { get; set; }

		private async System.Threading.Tasks.Task ExecuteRefreshCommand()
		{
			// Unlike the other commands, refresh fetches detail even when it is already synced,
			// and it needs a current item to act on.
			if (IsBusy) return;
			if (IsRefreshing) return;
			if (CurrentItem == null) return;
			var loadingItem = CurrentItem;

			IsBusy = true;
			IsRefreshing = true;

			try
			{
				CurrentItem.IsLoadingDetail = true;

				await OffersCollection.UpdateDetailData(CurrentItem);
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				loadingItem.IsLoadingDetail = false;

				IsBusy = false;
				IsRefreshing = false;
			}
		}

		#endregion RefreshCommand

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
