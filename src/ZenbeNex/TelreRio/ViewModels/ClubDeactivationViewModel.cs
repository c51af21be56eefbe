/*
 * Lets the member leave a club after confirming. The command checks connectivity and shows a
 * confirmation dialog. Only on confirmation does it call the membership service, report success,
 * close the page and mark the club inactive.
 */
using System.Threading.Tasks;
using MiriRo.ServiceClients;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class ClubDeactivationViewModel : BaseViewModel
    {
        private readonly IClubServicesClient _clubServices = DependencyServiceHelper.ClubServicesClient;

        public ClubDeactivationViewModel(ClubViewModel clubViewModel)
        {
            Club = clubViewModel;

            DeactivateCommand = new Command(async () => await ExecuteDeactivateCommand());
        }
        public ClubViewModel Club { get; }

        public Command DeactivateCommand { get; set; }

        /// <summary>
        /// IsBusy stops a second tap from starting a parallel run. The finally block clears it and
        /// hides the loading dialog, even after the early no-internet return.
        /// </summary>
        async Task ExecuteDeactivateCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                await NavigationHelper.ShowConfirmDialog(Club.Title, "Jeste li sigurni da se želite iščlaniti iz kluba.", async (confirmed) => 
                {
                    // Declining does nothing. Errors raised in this callback are handled here by
                    // the same exception helper.
                    if (confirmed)
                    {
                        try
                        {
                            await NavigationHelper.ShowLoadingDialog(true);

                            await _clubServices.DeactivateMembershipAsync(Club.Id, AuthenticationContext.ApiMemberId);

                            await NavigationHelper.ShowAlertDialog(Club.Title, "Uspješno ste se iščlanili.", StatusStates.Default,
                                                                   null, true, "Zatvori");

                            await NavigationHelper.MainNavigation.PopAsync();

                            // The flag is cleared only after the service call, alert and pop all
                            // succeed; if any of them throws, the club stays marked active.
                            Club.IsActivated = false;
                        }
                        catch (System.Exception ex)
                        {
                            await ExceptionHelper.TryHandleAsync(ex);
                        }

                    }
                }, true, "Iščlani me", "Odustani");
            }
            catch (System.Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                await NavigationHelper.HideLoadingDialog(true);
                IsBusy = false;
            }
        }
    }
}
