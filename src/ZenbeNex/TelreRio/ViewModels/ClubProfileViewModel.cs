/*
 * Drives the club profile page: it loads the club's questionnaire and the member's earlier answers
 * into Questionnaire, then saves them either as a change of membership or as a new membership. The
 * constructor wires the commands, subscribes to the club's PropertyChanged and starts
 * initialization at once. When IsActivated flips, the handler either ends the sign-in prompt flow
 * or resets the agreement flags and reloads the form. Saving validates every group first, sends
 * only when at least one answer is non-empty, and maps server validation errors back onto the
 * questionnaire.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Exceptions;
using MiriRo.ServiceClients.Models;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class ClubProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// The club shown here. The page reads its flags and sets IsActivated after a new
        /// membership is saved, which raises the event handled in Club_PropertyChanged.
        /// </summary>
        private readonly ClubViewModel _clubViewModel;
        private readonly IQuestionnaireServicesClient _questionnaireServices = DependencyServiceHelper.QuestionnaireServicesClient;
        private readonly IMemberServicesClient _memberServices = DependencyServiceHelper.MemberServicesClient;
        private readonly IClubServicesClient _clubServices = DependencyServiceHelper.ClubServicesClient;

        public QuestionnaireViewModel Questionnaire { get; } = new QuestionnaireViewModel();

        public ClubProfileViewModel(ClubViewModel clubViewModel)
        {
            _clubViewModel = clubViewModel;

            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            SaveCommand = new Command(async () => await ExecuteSaveCommand());
            ClubDeactivationNavigateCommand = new Command(async () => await ExecuteClubDeactivationNavigateCommand());

            // Subscribed so that later IsActivated changes reload the form; Dispose removes this
            // handler.
            _clubViewModel.PropertyChanged += Club_PropertyChanged;

            // Execute does not await the async lambda, so the constructor returns while loading is
            // still under way.
            InitializeCommand.Execute(null);

            // Log event
            AnalyticsHelper.TrySendEvent("club_profile", "open_page", "club_id={0}", _clubViewModel.Id.ToString());
        }

        #region Initialize

        public Command InitializeCommand { get; }

        private async Task ExecuteInitializeCommand()
        {
            // Loads can be started here and by Club_PropertyChanged; a call made while another
            // runs is dropped, not queued.
            if (IsInitializing) return;
            IsInitializing = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                // Only the first questionnaire returned is used; a null or empty result returns
                // early and leaves Questionnaire as it was.
                var questionnaires = await _questionnaireServices.GetQuestionnairesAsync(_clubViewModel.QuestionnaireId);

                var questionnaire = questionnaires?.FirstOrDefault();
                if (questionnaire == null) return;

                var applicationForm = await _clubServices.GetAnswersAsync(_clubViewModel.Id, AuthenticationContext.ApiMemberId);
                // Answers without a question id are dropped and the rest are keyed by question id;
                // a null service result gives a null dictionary.
                var answers = applicationForm?.Where(x => x.questionId.HasValue)?.ToDictionary(x => x.questionId.Value, x => x.answer);

                // The array always has two slots, one per agreement. A slot holds the IRREVOCABLES
                // id only when the club already has that agreement, and int.MinValue otherwise.
                new QuestionnaireHelper(questionnaire).PrepareViewModel(Questionnaire, answers, new int[]
                {
                    _clubViewModel.HasTermAgreement
                        ? QuestionnaireHelper.ClubsProfile.IRREVOCABLES["TERM_AGREEMENT_QUESTION_ID"]
                        : int.MinValue,
                    _clubViewModel.HasPrivacyAgreement
                        ? QuestionnaireHelper.ClubsProfile.IRREVOCABLES["PRIVACY_AGREEMENT_QUESTION_ID"]
                        : int.MinValue
                });

                // Append a collapsible query sections
                foreach (var group in Questionnaire.Groups)
                {
                    var sequenceKeys = group.ItemSections
                        .Where(x => !string.IsNullOrEmpty(x.SequenceKey))
                        .Select(x => x.SequenceKey)
                        .Distinct()
                        .ToArray();

                    for (var i = 0; i < sequenceKeys.Length; i++)
                    {
                        var sequenceKey = sequenceKeys[i];
                        // Looked up afresh for each key, because footers inserted for earlier keys
                        // shift the positions of later sections.
                        var lastSectionIndex = group.ItemSections.FindLastIndex(x => x.SequenceKey == sequenceKey);
                        if (lastSectionIndex < 0) continue;

                        var sectionsOfSameKey = group.ItemSections.Where(x => x.SequenceKey == sequenceKey).ToList();
                        // This is the last section of the key that holds at least one answer;
                        // sections up to it are shown. With no answers it is -1, and Math.Max
                        // still shows the first section.
                        var lastAnsweredSectionIndex = sectionsOfSameKey
                            .FindLastIndex(x => x.Items?.Any(item => !string.IsNullOrEmpty(item.Answer)) == true);
                        // Example: a key has four sections and only the second holds an answer, so
                        // lastAnsweredSectionIndex is 1. Sections 0 and 1 become visible, and the
                        // rest keep whatever IsVisible they had.
                        for (var j = 0; j <= Math.Max(0, lastAnsweredSectionIndex); j++) sectionsOfSameKey[j].IsVisible = true;

                        // The footer sits directly after the key's last section. With sections A,
                        // A, B and key A, lastSectionIndex is 1 and the footer is inserted at 2,
                        // ahead of B.
                        var footerSection = new QuestionnaireItemsSectionFooterViewModel(sequenceKey, Questionnaire);
                        if (lastSectionIndex == group.ItemSections.Count - 1)
                        {
                            group.ItemSections.Add(footerSection);
                        }
                        else
                        {
                            group.ItemSections.Insert(lastSectionIndex + 1, footerSection);
                        }
                    }
                }

                // Append item for revoking consents
                if (_clubViewModel.IsActivated)
                {
                    // Only activated clubs get the leave link, as a chromeless text section at the
                    // end of the first group whose item's ActionCommand is
                    // ClubDeactivationNavigateCommand. Nothing is added when there are no groups.
                    var firstGroup = Questionnaire.Groups?.FirstOrDefault();
                    if (firstGroup != null)
                    {
                        var sections = firstGroup.ItemSections;
                        var section = new QuestionnaireItemsSectionViewModel(Questionnaire);
                            section.Style = "chromeless";
                        section.Items = new[]
                        {
                            new QuestionnaireItemViewModel(Questionnaire) {
                                Name = "Ukoliko se želite iščlaniti iz kluba, kliknite <a href=\"mpc://action_command\">ovdje</a>.",
                                ControlType = "TEXT",
                                ActionCommand = ClubDeactivationNavigateCommand
                            }
                        }.ToList();
                        sections.Add(section);
                    }
                }
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                IsInitializing = false;
            }
        }

        #endregion

        #region Save

        public Command SaveCommand { get; }

        private async Task ExecuteSaveCommand()
        {
            // IsBusy also guards ClubDeactivationNavigateCommand, so neither of the two starts
            // while the other runs.
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                // Stops at the first group that fails validation and makes it the current group,
                // so the user sees its errors; nothing is sent.
                foreach (var group in Questionnaire.Groups)
                {
                    if (!Questionnaire.ValidateGroup(group))
                    {
                        Questionnaire.CurrentGroup = group;
                        return;
                    }
                }

                // When every extracted value is null or empty, nothing is sent and no dialog
                // appears.
                var answers = Questionnaire.Helper.ExtractItemValues(Questionnaire, false);
                if (answers.Any(x => !string.IsNullOrEmpty(x.Value)))
                {
                    await NavigationHelper.ShowLoadingDialog(true);
                    var form = new ApplicationFormInputModel
                    {
                        questionnaireId = Questionnaire.Id,
                        answers = answers.Select(x => new ApplicationFormAnswerInputModel
                        {
                            applicationFormQuestionId = x.Key,
                            answer = x.Value ?? string.Empty
                        }).ToArray()
                    };

                    if (_clubViewModel.IsActivated)
                    {
                        await _clubServices.ChangeMembershipAsync(new ChangeClubRequestModel
                        {
                            applicationForm = form,
                        });

                        // Log event
                        AnalyticsHelper.TrySendEvent("club_profile", "save", "club_id={0}", _clubViewModel.Id.ToString());

                        // In the sign-in prompt flow, the alert's callback FinishNagging closes
                        // the modal and moves on.
                        if (IsNagging)
                        {
                            await NaggingHelper.LoadClub();
                            await NavigationHelper.ShowAlertDialog(_clubViewModel.Title, "Promjene su uspješno spremljene.", StatusStates.Default, FinishNagging, true, "Zatvori");
                            return;
                        }
                        else
                        {
                            await NavigationHelper.ShowAlertDialog(_clubViewModel.Title, "Promjene su uspješno spremljene.", StatusStates.Default, null, true, "Zatvori");
                        }
                    }
                    else
                    {
                        await _clubServices.ActivateMembershipAsync(new ActivateClubRequestModel
                        {
                            applicationForm = form
                        });

                        // Log event
                        AnalyticsHelper.TrySendEvent("club_profile", "register", "club_id={0}", _clubViewModel.Id.ToString());

                        // The sign-in prompt opens only clubs the member has not joined: it ends as a change does.
                        if (IsNagging)
                        {
                            // Returning here skips setting IsActivated below, so
                            // Club_PropertyChanged does not reload the form; FinishNagging ends
                            // the page instead.
                            await NaggingHelper.LoadClub();
                            await NavigationHelper.ShowAlertDialog(_clubViewModel.Title, "Uspješno ste se učlanili.", StatusStates.Default, FinishNagging, true, "Zatvori");
                            return;
                        }
                        await NavigationHelper.ShowAlertDialog(_clubViewModel.Title, "Uspješno ste se učlanili.", StatusStates.Default, null, true, "Zatvori");
                    }

                    // For a new membership this flips IsActivated and raises PropertyChanged.
                    // Club_PropertyChanged then sets both agreement flags and reloads the
                    // questionnaire.
                    _clubViewModel.IsActivated = true;
                }
            }
            catch (ServiceClientBadRequestException<RegistrationValidationErrorModel> x)
            {
                // Registration and change validation errors are mapped onto the questionnaire
                // items instead of being shown as a general error.
                Questionnaire.Helper.ParseValidationMessages(Questionnaire, x.ErrorMessage);
            }
            catch (ServiceClientBadRequestException<ChangeValidationErrorModel> x)
            {
                Questionnaire.Helper.ParseValidationMessages(Questionnaire, x.ErrorMessage);
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                // Also runs when no dialog was shown, for example when validation or the
                // empty-answer check ended the save early.
                await NavigationHelper.HideLoadingDialog(true);
                IsBusy = false;
            }
        }

        /// <summary>Closes the sign-in prompt's modal, takes the pass and goes on to the member root.</summary>
        private async Task FinishNagging()
        {
            // When AcquirePass, given the negation of GoToMemberRootOnFinish, returns false, the
            // flow stops without navigating.
            await NavigationHelper.HideModal(false);
            if (!await NaggingHelper.AcquirePass(!GoToMemberRootOnFinish)) return;
            if (GoToMemberRootOnFinish) await NavigationHelper.GoToMemberRoot();
        }

        #endregion

        #region ClubDeactivationNavigate

        public Command ClubDeactivationNavigateCommand { get; }

        private async Task ExecuteClubDeactivationNavigateCommand()
        {
            // The activation check comes before the busy check, so a call on an inactive club
            // never touches IsBusy.
            if (!_clubViewModel.IsActivated) return;

            if (IsBusy) return;
            IsBusy = true;

            try
            {
                await NavigationHelper.GoToRouteAsync("club_deactivation", _clubViewModel, null, null, false, AppNavigationPage.TransitionType.None);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Computed from the club, so Club_PropertyChanged raises the change notification for it.
        /// </summary>
        public string SaveCommandTitle => (_clubViewModel.IsActivated ? "Spremi" : "Učlani me");
        /// <summary>
        /// When true, a successful save ends through FinishNagging, and a club losing activation
        /// closes the modal.
        /// </summary>
        public bool IsNagging { get; set; }
        public bool GoToMemberRootOnFinish { get; set; }

        #endregion

        #region Event handlers

        /// <summary>
        /// An event handler, hence async void; its own try/catch logs failures because nothing
        /// awaits it. If IsActivated becomes false during the sign-in prompt flow, the club is
        /// reloaded and the modal closed. Any other change copies IsActivated into both agreement
        /// flags and reloads, so the agreement ids passed at initialization follow the new state.
        /// </summary>
        private async void Club_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ClubViewModel.IsActivated))
            {
                OnPropertyChanged(nameof(SaveCommandTitle));

                if (IsNagging && !_clubViewModel.IsActivated)
                {
                    try
                    {
                        await NaggingHelper.LoadClub();
                        await NavigationHelper.HideModal(false);
                        if (!await NaggingHelper.AcquirePass(!GoToMemberRootOnFinish)) return;
                        if (GoToMemberRootOnFinish) await NavigationHelper.GoToMemberRoot();
                    }
                    catch (Exception e2)
                    {
                        ExceptionHelper.Log(e2);
                    }
                }
                else
                {
                    _clubViewModel.HasTermAgreement = _clubViewModel.IsActivated;
                    _clubViewModel.HasPrivacyAgreement = _clubViewModel.IsActivated;
                    InitializeCommand.Execute(null);
                }
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Unsubscribes so the club no longer calls into this disposed page.
            if (disposing && _clubViewModel != null)
            {
                 _clubViewModel.PropertyChanged -= Club_PropertyChanged;
            }
        }
    }
}
