/*
 * Shows an intro text fetched from the codebook store and lets the member suspend their membership
 * after confirming in a dialog. Both commands share the IsBusy flag, so the suspend command is
 * ignored while the intro text is still loading. On confirmation the member is suspended through
 * the member service, the app navigates to the guest root, and a success alert follows.
 */
using MiriRo.ServiceClients;
using System;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    class SuspendPageModel : BaseViewModel
    {
        public string IntroText
        {
            get { return _introText; }
            set { SetProperty(ref _introText, value); }
        }
        private string _introText;

        private readonly CodebookStore _codebookStore = CodebookStore.Instance;
        private readonly IMemberServicesClient _memberServicesClient = DependencyServiceHelper.MemberServicesClient;

        public SuspendPageModel()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            SuspendCommand = new Command(async () => await ExecuteSuspendCommand());
            
            // Loading starts without being awaited, so IntroText is set later and reaches the page
            // through SetProperty's change notification.
            InitializeCommand.Execute(null);

            AnalyticsHelper.TrySendEvent("member_deletion", "open_page");
        }

        #region Commands

        private Command InitializeCommand { get; }
        private async Task ExecuteInitializeCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            
            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                // A missing content item leaves IntroText null instead of failing.
                var item = await _codebookStore.GetContentItem("SuspendPageModel.IntroText");
                IntroText = item?.Content;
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

        public Command SuspendCommand { get; }
        private async Task ExecuteSuspendCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                // The suspension itself runs in the dialog callback, which reports its own errors
                // and hides the loading dialog itself. Declining does nothing further.
                await NavigationHelper.ShowConfirmDialog(this.Title, "Jeste li sigurni da se želite iščlaniti?", async (confirmed) =>
                {
                    if (confirmed)
                    {
                        try
                        {
                            AnalyticsHelper.TrySendEvent("member_deletion", "delete_member");
                            await NavigationHelper.ShowLoadingDialog();
                            await _memberServicesClient.SuspendMemberAsync(AuthenticationContext.CurrentMember.Id, "");

                            // The alert is reached only if both the suspension and the navigation
                            // succeed, because any exception skips straight to the catch.
                            await NavigationHelper.GoToGuestRoot(false);
                            await NavigationHelper.ShowAlertDialog(this.Title, "Uspješno ste se iščlanili iz programa.", StatusStates.Default, null, true);
                        }
                        catch (Exception ex)
                        {
                            await ExceptionHelper.TryHandleAsync(ex);
                        }
                        finally
                        {
                            await NavigationHelper.HideLoadingDialog();
                            IsBusy = false;
                        }
                    }
                }, true, "Iščlani me", "Odustani");
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                // Runs on every exit, including the no-connection return where no loading dialog
                // was shown.
                await NavigationHelper.HideLoadingDialog();

                IsBusy = false;
            }
        }

        #endregion
    }
}
