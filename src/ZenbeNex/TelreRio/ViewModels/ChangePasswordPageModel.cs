/*
 * Drives the change-password form. Each of the three ValidatableObject fields has its own
 * validator, and Validate both runs a field's check and refreshes the save command's enabled
 * state. On save, the command checks connectivity and then the fields, calls the member service,
 * stores the returned member as the authenticated one, clears the form and shows a success dialog.
 * In nagging mode, closing that dialog also closes the modal and asks NaggingHelper whether to
 * continue to the member root.
 */
using MiriRo.ServiceClients;
using System;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class ChangePasswordPageModel : BaseViewModel, IValidatableViewModel
    {
        private readonly IMemberServicesClient _memberServicesClient = DependencyServiceHelper.MemberServicesClient;

        public ChangePasswordPageModel()
        {
            // The command stays disabled until all three fields report IsValid. That state is only
            // recalculated when Validate is called.
            ChangePasswordCommand = new Command(async () => await ExecuteChangePasswordCommand(), CanExecuteChangePasswordCommand);

            // These two validators call the same helper and differ only in the flag passed.
            CurrentPassword = new ValidatableObject<string>((x) => ValidationHelper.ValidatePassword(x, false));
            Password = new ValidatableObject<string>((x) => ValidationHelper.ValidatePassword(x, true));
            // Compares against Password's value when this runs, so a later change to Password is
            // not rechecked until ConfirmPassword is validated again.
            ConfirmPassword = new ValidatableObject<string>((x) => (x == Password.Value) ? null : "Ponovljena lozinka se razlikuje");

            AnalyticsHelper.TrySendEvent("change_password", "open_page");
        }

        public ValidatableObject<string> CurrentPassword { get; }

        public ValidatableObject<string> Password { get; }

        public ValidatableObject<string> ConfirmPassword { get; }

        public bool IsNagging { get; set; }

        public bool GoToMemberRootOnFinish { get; set; }

        public Command ChangePasswordCommand { get; }

        private async Task ExecuteChangePasswordCommand()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // This early return still runs the finally block, which hides a loading dialog
                // that was never shown.
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                // Short-circuits, so fields after the first invalid one are not validated and show
                // no message.
                if (!Validate(nameof(CurrentPassword)) || !Validate(nameof(Password)) || !Validate(nameof(ConfirmPassword)))
                {
                    return;
                }

                AnalyticsHelper.TrySendEvent("change_password", "save");
                await NavigationHelper.ShowLoadingDialog(true);
                // The service result replaces the authenticated member, so the session carries
                // whatever the server returned after the change.
                AuthenticationContext.SetAuthenticatedMember(await _memberServicesClient.ChangePasswordAsync(AuthenticationContext.CurrentMember.Id, Password.Value, CurrentPassword.Value), false);

                // The fields are cleared before the dialog opens, so the plain-text passwords do
                // not stay on the form.
                ClearPasswordProperties();

                if (IsNagging)
                {
                    await NavigationHelper.ShowAlertDialog(
                        Title,
                        "Uspješno ste promijenili lozinku.",
                        onClosedCallback: async () =>
                        {
                            await NavigationHelper.HideModal(false);

                            // The pass request gets the inverse of GoToMemberRootOnFinish; a false
                            // result stops the flow after the modal is already closed.
                            if (!await NaggingHelper.AcquirePass(!GoToMemberRootOnFinish))
                            {
                                return;
                            }

                            if (GoToMemberRootOnFinish)
                            {
                                await NavigationHelper.GoToMemberRoot();
                            }
                        });
                }
                else
                {
                    await NavigationHelper.ShowAlertDialog(Title, "Uspješno ste promijenili lozinku.");
                }
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                // Runs on success, failure and early return alike, so the loading overlay never
                // stays up.
                await NavigationHelper.HideLoadingDialog(true);
                IsBusy = false;
            }
        }

        private bool CanExecuteChangePasswordCommand()
        {
            return CurrentPassword.IsValid && Password.IsValid && ConfirmPassword.IsValid;
        }

        private void ClearPasswordProperties()
        {
            CurrentPassword.Value = null;
            CurrentPassword.Message = null;
            Password.Value = null;
            Password.Message = null;
            ConfirmPassword.Value = null;
            ConfirmPassword.Message = null;
        }

        /// <summary>
        /// An unknown property name returns true, but it still refreshes the command's enabled
        /// state.
        /// </summary>
        public bool Validate(string propertyName)
        {
            var result = true;
            switch (propertyName)
            {
                case nameof(CurrentPassword):
                    result = CurrentPassword.Validate();
                    break;
                case nameof(Password):
                    result = Password.Validate();
                    break;
                case nameof(ConfirmPassword):
                    result = ConfirmPassword.Validate();
                    break;
            }

            ChangePasswordCommand.ChangeCanExecute();
            return result;
        }
    }
}
