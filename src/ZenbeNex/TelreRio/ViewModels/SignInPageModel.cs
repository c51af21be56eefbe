using MonkeyCache.FileStore;
using MiriRo.ServiceClients.Exceptions;
using System;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Views;
using Xamarin.Forms;
namespace ZenbeNex.TelreRio.ViewModels
{
	/// <summary>
	/// Represents the page's data model for signing-in.
	/// </summary>
	public class SignInPageModel : BaseViewModel, IValidatableViewModel
	{
		/// <summary>
		/// Card code is required to sign in, while the password validator is built with required:
		/// false, so an empty password can pass local validation and reach the server.
		/// </summary>
		public ValidatableObject<string> CardCode { get; } = new ValidatableObject<string>(x => ValidationHelper.ValidateCardCode(x, required: true));
		public ValidatableObject<string> Password { get; } = new ValidatableObject<string>(x => ValidationHelper.ValidatePassword(x, required: false));

		#region Constructors

		/// <summary>
		/// Initializes a new instance of this object.
		/// </summary>
		public SignInPageModel()
		{
			SignInCommand = new Command(async () => await ExecuteSignInCommand());
			ForgottenPasswordNavigateCommand = new Command(async () => await ExecuteForgottenPasswordNavigateCommand());
			ScanCommand = new Command(async () => await ExecuteScanCommand());
			SignUpNavigateCommand = new Command(async () => await ExecuteSignUpNavigateCommand());
			HistoryCommand = new Command(async () => await ExecuteHistoryCommand());
			
			// Pre-fills the card code from the first sign-in history entry; a missing or empty
			// history leaves it null.
			CardCode.Value = AuthenticationContext.GetSignInHistory()?.FirstOrDefault()?.CardCode;
			// Computed once here and has no setter, so later history changes do not update it
			// while this page model lives.
			ShowHistoryCommand = !string.IsNullOrEmpty(CardCode.Value);

			// A card picked in the history popup arrives through this message; the subscription is
			// removed in Dispose.
			MessagingCenter.Subscribe<SignInHistoryViewModel>(this, "SIGN_IN_HISTORY_ITEM_SELECTED", OnSignInHistoryItemSelected);

			AnalyticsHelper.TrySendEvent("login", "open_page");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets whether the sign-in history should be displayed.
		/// </summary>
		public bool ShowHistoryCommand { get; }

		#endregion

		#region SignIn

		/// <summary>
		/// Initiates the sign-in procedure.
		/// </summary>
		public Command SignInCommand { get; }

		/// <summary>
		/// The logic for signing a user in.
		/// </summary>
		/// <returns>async await</returns>
		private async Task ExecuteSignInCommand()
		{
			// IsBusy guards against repeated taps starting a second sign-in while one is still
			// running.
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;

			try
			{
				if (!ConnectivityHelper.HasInternetAccess)
				{
					await ConnectivityHelper.ShowNoInternetAccessWarning();
					return;
				}

				// Both fields are validated even if the first fails only when the card code
				// passes; a bad card code short-circuits and leaves the password message as it
				// was.
				if (!CardCode.Validate() || !Password.Validate())
				{
					return;
				}

				await NavigationHelper.ShowLoadingDialog();
				// A password never typed is sent empty, for the server to refuse.
				await AuthenticationContext.SignIn(CardCode.Value, Password.Value ?? string.Empty);
				AnalyticsHelper.TrySendEvent("user", "sign_in");

				// When the pass is not acquired the user stays signed in but is not taken to the
				// member root; the finally block still hides the loading dialog.
				if (!await NaggingHelper.AcquirePass(false))
				{
					return;
				}

				await NavigationHelper.GoToMemberRoot();
			}
			catch (ServiceClientUnauthorizedException ex)
			{
				// An unauthorized response is shown with the server's own message instead of going
				// through the general exception handler.
				await NavigationHelper.ShowAlertDialog("Neuspješna prijava", ex.ErrorMessage.message);
				AnalyticsHelper.TrySendEvent("user", "sign_in_error", "card_code={0}", CardCode?.Value);
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
				AnalyticsHelper.TrySendEvent("user", "sign_in_error", "card_code={0}", CardCode?.Value);
			}
			finally
			{
				// Runs on every exit, including the early returns before the dialog was shown, so
				// HideLoadingDialog must tolerate no dialog being open.
				await NavigationHelper.HideLoadingDialog();
				IsBusy = false;
			}
		}

		#endregion

		#region ForgottenPasswordNavigate

		/// <summary>
		/// Navigates the page to the forgotten-password page.
		/// </summary>
		public Command ForgottenPasswordNavigateCommand { get; }

		/// <summary>
		/// The logic for navigating the page to the forgotten-password page.
		/// </summary>
		/// <returns>async await</returns>
		private async Task ExecuteForgottenPasswordNavigateCommand()
		{
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;

			try
			{
				await NavigationHelper.GoToRouteAsync("forgottenpassword");
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion

		#region SignUpNavigate

		/// <summary>
		/// Navigates the page to the sign-up page.
		/// </summary>
		public Command SignUpNavigateCommand { get; set; }

		/// <summary>
		/// The logic for navigating the page to the sign-up page.
		/// </summary>
		/// <returns>async await</returns>
		private async Task ExecuteSignUpNavigateCommand()
		{
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;

			try
			{
				await NavigationHelper.GoToRouteAsync("signup");
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion

		#region Scan

		/// <summary>
		/// Initiates the bar-code scanning procedure.
		/// </summary>
		public Command ScanCommand { get; }

		/// <summary>
		/// The logic for scanning a member card's bar-code.
		/// </summary>
		/// <returns>async await</returns>
		private async Task ExecuteScanCommand()
		{
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;

			try
			{
				// The callback runs only when a code is scanned; it validates right away so a bad
				// scan shows its message at once.
				await NavigationHelper.ShowScannerPage(result =>
				{
					CardCode.Value = result.Text;
					CardCode.Validate();
					AnalyticsHelper.TrySendEvent("login", "scan_barcode", "card_code={0}", CardCode?.Value);
				});
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion

		#region History

		/// <summary>
		/// Shows sign-in history of the current card-code.
		/// </summary>
		public Command HistoryCommand { get; }

		/// <summary>
		/// The logic for showing sign-in history of the current card-code.
		/// </summary>
		/// <returns>async await</returns>
		private async Task ExecuteHistoryCommand()
		{
			if (IsBusy)
			{
				return;
			}

			// Unlike the other commands, IsBusy is never set to true here, so this check does not
			// block a second popup while one is opening.
			try
			{
				await NavigationHelper.GoToRoutePopupAsync("signin_history");
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Selecting another card clears the password and its validation message so the old card's
		/// password is not reused.
		/// </summary>
		private void OnSignInHistoryItemSelected(SignInHistoryViewModel sender)
		{
			if (sender?.SelectedItem == null)
			{
				return;
			}

			CardCode.Value = sender.SelectedItem.CardCode;
			Password.Value = null;
			Password.Message = null;
		}

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				MessagingCenter.Unsubscribe<SignInHistoryViewModel>(this, "SIGN_IN_HISTORY_ITEM_SELECTED");
			}
		}

		#endregion

		#region IValidatableViewModel

		/// <summary>
		/// Property names other than CardCode and Password validate nothing and return true.
		/// </summary>
		public bool Validate(string propertyName)
		{
			var result = true;

			switch (propertyName)
			{
				case nameof(CardCode):
					result = CardCode.Validate();
					break;
				case nameof(Password):
					result = Password.Validate();
					break;
			}

			// Refresh the sign-in command's availability because a change in one property
			// may affect whether the form can be submitted.
			SignInCommand.ChangeCanExecute();

			return result;
		}

		#endregion
	}
}
