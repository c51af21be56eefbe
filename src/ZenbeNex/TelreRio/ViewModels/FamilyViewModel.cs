/*
 * Backs a family account page: it lists pending member requests and the account's members in one
 * mixed collection and runs the user's actions on them. Each action command follows one shape:
 * skip if IsBusy, check connectivity, ask for confirmation, then in the confirm callback show a
 * loading dialog, call a service, show a success alert and reload through LoadData(true); finally
 * hides the loading dialog and clears IsBusy. LoadData rebuilds Items from MembersStore requests,
 * the reloaded current member and the account's members. CardCode holds the card number typed or
 * scanned for a join request.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using ZXing;
using ZenbeNex.TelreRio.Helpers;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;
using ZenbeNex.TelreRio.Stores;
namespace ZenbeNex.TelreRio.ViewModels
{
    /// <summary>
    /// Implements IValidatableViewModel only for CardCode; see Validate at the end.
    /// </summary>
    public class FamilyViewModel
        : BaseViewModel, IValidatableViewModel
    {
        /// <summary>
        /// Backing field for IsRefreshing, set only by the refresh command.
        /// </summary>
        bool _isRefreshing;

        /// <summary>
        /// Shared store instance; LoadData reads member requests from it.
        /// </summary>
        readonly MembersStore _membersStore = MembersStore.Instance;
        /// <summary>
        /// Service clients are taken from DependencyServiceHelper once, when the view model is
        /// built.
        /// </summary>
        readonly IAccountServicesClient _accountServices = DependencyServiceHelper.AccountServicesClient;
        readonly IMemberServicesClient _memberServices = DependencyServiceHelper.MemberServicesClient;
        readonly IRequestServicesClient _requestServices = DependencyServiceHelper.RequestServicesClient;

        /// <summary>
        /// Holds request view models, then one plain Object as a separator when at least one
        /// request exists, then member view models; e.g. 2 requests and 3 members give 6 items.
        /// </summary>
        public ObservableCollection<Object> Items { get; }
            = new ObservableCollection<Object>();

        /// <summary>
        /// Card number for a join request, filled by typing or by the scan callback;
        /// ValidationHelper.ValidateCardCode decides its validity and message.
        /// </summary>
        public ValidatableObject<String> CardCode { get; }
            = new ValidatableObject<String>(
                x => ValidationHelper.ValidateCardCode(x, false));

        public FamilyViewModel()
        {
            // Each command wraps an async method in an async lambda, so Execute returns at the
            // method's first await and callers never wait for completion.
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
            ScanCommand = new Command(async () => await ExecuteScanCommand());

            ConfirmRequestCommand = new Command<MemberRequestViewModel>(async (x) => await ExecuteConfirmRequestCommand(x));
            RejectRequestCommand = new Command<MemberRequestViewModel>(async (x) => await ExecuteRejectRequestCommand(x));
            CancelRequestCommand = new Command<MemberRequestViewModel>(async (x) => await ExecuteCancelRequestCommand(x));
            // Only RemoveMemberCommand has a can-execute rule; the others gate themselves through
            // IsBusy at run time.
            RemoveMemberCommand = new Command<MemberViewModel>(
                async (x) => await ExecuteRemoveMemberCommand(x),
                (x) => CanExecuteRemoveMemberCommand(x));
            BecomeMainMemberCommand = new Command(async () => await ExecuteBecomeMainMemberCommand());
            JoinToFamilyCommand = new Command(async () => await ExecuteJoinToFamilyCommand());
            SplitFromFamilyCommand = new Command(async () => await ExecuteSplitFromFamilyCommand());

            // Starts the first load without waiting for it, so the analytics event below is sent
            // while data may still be loading.
            InitializeCommand.Execute(null);

            AnalyticsHelper.TrySendEvent("account_info", "open_page");
        }

        public Command InitializeCommand { get; }
        /// <summary>
        /// Guarded by IsInitializing rather than IsBusy, so the first load does not set IsBusy and
        /// does not block other commands. Calls LoadData with forceRefresh false.
        /// </summary>
        async Task ExecuteInitializeCommand()
        {
            if (IsInitializing)
                return;

            IsInitializing = true;

            try
            {
                // Without connectivity only a warning is shown; finally still resets the flag.
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                await LoadData();
            }
            catch (Exception ex)
            {
                // Any failure in the load goes to ExceptionHelper instead of propagating out of
                // the command.
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                IsInitializing = false;
            }
        }

        public Command RefreshCommand { get; }
        /// <summary>
        /// Same as initialization but forces MembersStore to refresh requests and drives
        /// IsRefreshing, which finally resets together with IsBusy even on early return or failure.
        /// </summary>
        async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            IsRefreshing= true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                await LoadData(true);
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

        public Command ScanCommand { get; }
        async Task ExecuteScanCommand()
        {
            // Scanning uses IsBusy too, so it cannot start while an action runs and no action
            // starts while the scanner is opening.
            if (IsBusy)
                return;

            IsBusy = true;

            // A scanner failure is handled here like in the other commands; finally still
            // releases IsBusy.
            try
            {
                await NavigationHelper.ShowScannerPage(
                    (result) =>
                    {
                        // The callback copies the decoded text into CardCode and validates it at
                        // once, so the field shows the scanned value and its error state
                        // immediately.
                        CardCode.Value = result.Text;
                        CardCode.Validate();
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

        public Command ConfirmRequestCommand { get; }
        /// <summary>
        /// Confirms an incoming request after the user agrees. The dialog text puts the sender's
        /// short name before the request message, e.g. "First L." followed by the incoming
        /// FamilyJoin text built in PrepareMemberRequestViewModel.
        /// </summary>
        async Task ExecuteConfirmRequestCommand(MemberRequestViewModel memberRequestViewModel)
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

                var memberName = memberRequestViewModel.Sender.NameFormatted;
                var message = $"{memberName} {memberRequestViewModel.Message}";

                await NavigationHelper.ShowConfirmDialog(
                    "Prihvati zahtjev?", message,
                    async (confirmed) =>
                    {
                        // Declining leaves everything as is; only a confirmed choice shows the
                        // loading dialog, calls the request service with the request Id and
                        // reloads with forceRefresh true.
                        if (confirmed)
                        {
                            await NavigationHelper.ShowLoadingDialog(true);

                            await _requestServices.ConfirmRequestAsync(memberRequestViewModel.Id);

                            await NavigationHelper.ShowAlertDialog(
                                "Akcija uspješna",
                                "Uspješno ste prihvatili zahtjev.",
                                StatusStates.Default,
                                null, true, "Zatvori");

                            await LoadData(true);
                        }
                    },
                    true, "Nastavi", "Odustani");
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                // Runs on every exit, including no connectivity or a declined dialog, so
                // HideLoadingDialog is called even when no loading dialog was shown.
                await NavigationHelper.HideLoadingDialog(true);

                IsBusy = false;
            }
        }

        public Command RejectRequestCommand { get; }
        /// <summary>
        /// Mirrors ExecuteConfirmRequestCommand with RejectRequestAsync and its own dialog and
        /// success texts.
        /// </summary>
        async Task ExecuteRejectRequestCommand(MemberRequestViewModel memberRequestViewModel)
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

                var memberName = memberRequestViewModel.Sender.NameFormatted;
                var message = $"{memberName} {memberRequestViewModel.Message}";

                await NavigationHelper.ShowConfirmDialog(
                    "Odbij zahtjev?", message,
                    async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            await NavigationHelper.ShowLoadingDialog(true);

                            await _requestServices.RejectRequestAsync(memberRequestViewModel.Id);

                            await NavigationHelper.ShowAlertDialog(
                                "Akcija uspješna",
                                "Uspješno ste odbili zahtjev.",
                                StatusStates.Default,
                                null, true, "Zatvori");

                            await LoadData(true);
                        }
                    },
                    true, "Nastavi", "Odustani");
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                await NavigationHelper.HideLoadingDialog(true);

                IsBusy = false;
            }
        }

        public Command CancelRequestCommand { get; }
        /// <summary>
        /// Cancels a request the current member sent. The text is the message followed by the
        /// receiver's formatted card code in parentheses, since PrepareMemberRequestViewModel fills
        /// Reciever only with a card code and no name.
        /// </summary>
        async Task ExecuteCancelRequestCommand(MemberRequestViewModel memberRequestViewModel)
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

                var cardCode = memberRequestViewModel.Reciever.CardCodeFormatted;
                var message = $"{memberRequestViewModel.Message} ({cardCode})";

                await NavigationHelper.ShowConfirmDialog(
                    "Otkaži zahtjev?", message,
                    async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            await NavigationHelper.ShowLoadingDialog(true);

                            await _requestServices.CancelRequestAsync(memberRequestViewModel.Id);

                            await NavigationHelper.ShowAlertDialog(
                                "Akcija uspješna",
                                "Uspješno ste otkazali zahtjev.",
                                StatusStates.Default,
                                null, true, "Zatvori");

                            await LoadData(true);
                        }
                    },
                    true, "Nastavi", "Odustani");
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                await NavigationHelper.HideLoadingDialog(true);

                IsBusy = false;
            }
        }

        public Command RemoveMemberCommand { get; }
        /// <summary>
        /// Removes the given member from the account by Id through the account service, after a
        /// confirmation and an analytics event.
        /// </summary>
        async Task ExecuteRemoveMemberCommand(MemberViewModel memberViewModel)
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

                await NavigationHelper.ShowConfirmDialog(
                    "Izuzmi iz obitelji", "Jeste li sigurni da želite izuzeti odabranog člana iz obitelji?",
                    async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            // The analytics event is sent only after confirmation, before the
                            // loading dialog appears.
                            AnalyticsHelper.TrySendEvent("account_info", "remove_member");

                            await NavigationHelper.ShowLoadingDialog(true);

                            await _accountServices.RemoveMemberAsync(memberViewModel.Id);

                            await NavigationHelper.ShowAlertDialog(
                                "Akcija uspješna",
                                "Uspješno ste uklonili člana.",
                                StatusStates.Default,
                                null, true, "Zatvori");

                            await LoadData(true);
                        }
                    },
                    true, "Izuzmi", "Odustani");
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                await NavigationHelper.HideLoadingDialog(true);

                IsBusy = false;
            }
        }
       
        /// <summary>
        /// True only when the current member is the main member and the target is not; with a null
        /// argument the nullable comparison is still true, so the result then depends on
        /// CurrentMemberIsMain alone.
        /// </summary>
        bool CanExecuteRemoveMemberCommand(MemberViewModel memberViewModel)
        {
            return CurrentMemberIsMain && memberViewModel?.Type != MemberTypes.Main;
        }

        public Command BecomeMainMemberCommand { get; }
        /// <summary>
        /// Sends the current member's own Id to SetPrimaryMemberAsync; the success text reports it
        /// as a sent request.
        /// </summary>
        async Task ExecuteBecomeMainMemberCommand()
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

                await NavigationHelper.ShowConfirmDialog(
                    "Postani glavni član?", "Poslat ćete zahtjev da postanete glavni član.",
                    async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            AnalyticsHelper.TrySendEvent("account_info", "main_member_request");

                            await NavigationHelper.ShowLoadingDialog(true);

                            await _memberServices.SetPrimaryMemberAsync(AuthenticationContext.CurrentMember.Id);

                            await NavigationHelper.ShowAlertDialog(
                                "Akcija uspješna",
                                "Uspješno ste poslali zahtjev.",
                                StatusStates.Default,
                                null, true, "Zatvori");

                            await LoadData(true);
                        }
                    },
                    true, "Nastavi", "Odustani");
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                await NavigationHelper.HideLoadingDialog(true);

                IsBusy = false;
            }
        }

        public Command JoinToFamilyCommand { get; }
        /// <summary>
        /// Validation runs before IsBusy is set, so invalid or empty input returns with no busy
        /// state, dialog or network check.
        /// </summary>
        async Task ExecuteJoinToFamilyCommand()
        {
            if (IsBusy)
                return;

            var iCodeIsValid = CardCode.Validate();
            if (!iCodeIsValid)
                return;

            // Passing validation does not guarantee a value, so an empty card code gets its own
            // message here and never reaches the service.
            if (String.IsNullOrEmpty(CardCode.Value))
            {
                CardCode.Message = "Upišite broj kartice";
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

                await NavigationHelper.ShowConfirmDialog(
                    "Pošalji zahtjev?", "Poslat ćete zahtjev za pridruživanjem obitelji.",
                    async (confirmed) =>
                    {
                        // A declined dialog returns from the callback, so CardCode keeps its
                        // value.
                        if (!confirmed)
                            return;

                        AnalyticsHelper.TrySendEvent("account_info", "join_account");

                        await NavigationHelper.ShowLoadingDialog(true);

                        // The request pairs the current member's Id with the target card code as
                        // typed or scanned.
                        var model = new AddMemberRequestModel
                        {
                            memberId = AuthenticationContext.CurrentMember.Id,
                            targetCardCode = CardCode.Value
                        };

                        await _accountServices.AddMemberAsync(model);

                        await NavigationHelper.ShowAlertDialog(
                            "Akcija uspješna",
                            "Uspješno ste poslali zahtjev.",
                            StatusStates.Default,
                            null, true, "Zatvori");

                        await LoadData(true);

                        // Cleared only after the request and reload succeed, so a failure keeps
                        // the typed code for another try.
                        CardCode.Value = null;
                        CardCode.Message = null;
                    },
                    true, "Nastavi", "Odustani");
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                await NavigationHelper.HideLoadingDialog(true);

                IsBusy = false;
            }

        }

        public Command SplitFromFamilyCommand { get; }
        /// <summary>
        /// Leaves the family by calling the same RemoveMemberAsync used for removing others,
        /// passing the current member's own Id.
        /// </summary>
        async Task ExecuteSplitFromFamilyCommand()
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

                await NavigationHelper.ShowConfirmDialog(
                    "Izađi iz obitelji", "Jeste li sigurni da želite izaći iz obitelji?",
                    async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            await NavigationHelper.ShowLoadingDialog(true);

                            await _accountServices.RemoveMemberAsync(AuthenticationContext.CurrentMember.Id);

                            await NavigationHelper.ShowAlertDialog(
                                "Akcija uspješna",
                                "Uspješno ste izašli iz obitelji.",
                                StatusStates.Default,
                                null, true, "Zatvori");

                            await LoadData(true);
                        }
                    },
                    true, "Nastavi", "Odustani");
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                await NavigationHelper.HideLoadingDialog(true);

                IsBusy = false;
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        /// <summary>
        /// Parses the current member's TypeId with UNKNOWN as fallback, so an unrecognised or
        /// missing type counts as not main. Computed on each read; LoadData raises its change
        /// notification after reloading the member.
        /// </summary>
        public bool CurrentMemberIsMain => EnumHelper.Parse(AuthenticationContext.CurrentMember.TypeId, MemberTypes.UNKNOWN) == MemberTypes.Main;

        /// <summary>
        /// Fetches requests first, then reloads the current member, then the account's members for
        /// that member's AccountId; forceRefresh is passed only to MembersStore.
        /// </summary>
        async Task LoadData(bool forceRefresh = false)
        {
            var requests = await _membersStore.GetMemberRequests(forceRefresh);
            // A confirmed request or leaving changes the member's account and type, so they are
            // read again before the account's members.
            await AuthenticationContext.LoadMemberBasicData();
            var members = await _accountServices.GetAccountAsync(AuthenticationContext.CurrentMember.AccountId, true);

            // Items is cleared only after all three awaits succeed, so a failed load leaves the
            // previous list in place.
            Items.Clear();
            OnPropertyChanged(nameof(CurrentMemberIsMain));
   
            // A null request list counts as empty.
            foreach (var item in requests ?? Array.Empty<RequestModel>())
                Items.Add(PrepareMemberRequestViewModel(item));

            // The plain Object separates requests from members and is added only when at least one
            // request was added.
            if (Items.Count > 0)
                Items.Add(new Object());

            foreach (var item in members)
                Items.Add(PrepareMemberViewModel(item));
        }

        /// <summary>
        /// Maps a server request: a null requestId becomes 0, a missing type or direction becomes
        /// UNKNOWN, Sender gets only names and Reciever only the first card's code.
        /// </summary>
        MemberRequestViewModel PrepareMemberRequestViewModel(RequestModel request)
        {
            var result = new MemberRequestViewModel
            {
                Id = request.requestId ?? default,
                Type = EnumHelper.Parse(request.requestType?.requestTypeId, MemberRequestTypes.UNKNOWN),
                Direction = EnumHelper.Parse(request.requestDirection?.requestDirectionId, MemberRequestDirections.UNKNOWN),
                Sender = new MemberViewModel()
                {
                    FirstName = request.memberFrom?.name,
                    LastName = request.memberFrom?.lastName
                },
                Reciever = new MemberViewModel()
                {
                    CardCode = request.memberTo?.cards?.FirstOrDefault()?.cardCode
                },
                Message = request.requestType?.name
            };

            // Message keeps the server's type name unless the direction is known and the type is
            // FamilyJoin or BecomeMainMember; then a local text replaces it.
            if (result.Direction != MemberRequestDirections.UNKNOWN)
            {
                switch (result.Type)
                {
                    case MemberRequestTypes.FamilyJoin:
                        // Incoming texts start in lower case because the confirm and reject
                        // dialogs put the sender's name in front of them; outgoing texts are full
                        // sentences.
                        result.Message = result.Direction == MemberRequestDirections.Incomming
                            ? "šalje zahtjev za pridruženje Vašoj obitelji."
                            : "Poslali ste zahtjev za pridruživanje obitelji.";
                        break;

                    case MemberRequestTypes.BecomeMainMember:
                        result.Message = result.Direction == MemberRequestDirections.Incomming
                            ? "želi postati glavni član."
                            : "Poslali ste zahtjev da postanete glavni član.";
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps an account member; a null memberId becomes 0, a missing type becomes UNKNOWN and
        /// only the first card's code is kept.
        /// </summary>
        MemberViewModel PrepareMemberViewModel(MemberBasicDataModel member)
        {
            return new MemberViewModel()
            {
                Id = member.memberId ?? default,
                Type = EnumHelper.Parse(member.memberType?.memberTypeId, MemberTypes.UNKNOWN),
                FirstName = member.name,
                LastName = member.lastName,
                CardCode = member.cards?.FirstOrDefault()?.cardCode
            };
        }

        /// <summary>
        /// Validates CardCode when asked for it and returns true for any other property name;
        /// JoinToFamilyCommand is told to re-query its can-execute state either way.
        /// </summary>
        public Boolean Validate(String propertyName)
        {
            var result = true;
        
            if (propertyName == nameof(CardCode))
                result = CardCode.Validate();

            JoinToFamilyCommand.ChangeCanExecute();

            return result;
        }
    }
}
