/*
 * Loads the member's registration questionnaire with their current answers, lets them page through
 * its groups, and saves changes back through the member service. The constructor wires four
 * commands and starts initialization at once, which fetches the questionnaire and the answers and
 * fills the shared Questionnaire view model through QuestionnaireHelper. Previous and Next move
 * CurrentGroup one group at a time, and RefreshStepCommands recomputes their enabled state after
 * each change of group. Save validates all groups, submits the extracted answers and stores the
 * returned member as the authenticated one. When IsNagging is set, save continues the nag flow
 * after the success alert.
 */
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Exceptions;
using MiriRo.ServiceClients.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared state for the commands: initialization fills it, the step commands move its
        /// CurrentGroup, and save reads its groups and values.
        /// </summary>
        public QuestionnaireViewModel Questionnaire { get; } = new QuestionnaireViewModel();

        private readonly IQuestionnaireServicesClient _questionnaireServices = DependencyServiceHelper.QuestionnaireServicesClient;
        private readonly IMemberServicesClient _memberServices = DependencyServiceHelper.MemberServicesClient;

        public ProfileViewModel()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            SaveCommand = new Command(async () => await ExecuteSaveCommand());
            // The can-execute delegates read the questionnaire's group position, so the buttons
            // only update when ChangeCanExecute is raised through RefreshStepCommands.
            PreviousStepCommand = new Command(() => ExecutePreviousStepCommand(), () => Questionnaire.HasPrecedingGroup);
            NextStepCommand = new Command(() => ExecuteNextStepCommand(), () => Questionnaire.HasSubsequentGroup);

            // Execute does not await the async lambda, so the constructor returns while loading is
            // still running.
            InitializeCommand.Execute(null);

            AnalyticsHelper.TrySendEvent("my_profile", "open_page");
        }

        #region Commands

        public Command InitializeCommand { get; }
        private async Task ExecuteInitializeCommand()
        {
            // Loading is guarded by IsInitializing rather than IsBusy, so a repeated call during
            // loading is ignored while the save command's own guard stays separate.
            if (IsInitializing) return;
            IsInitializing = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                int registrationQuestionnaireId = QuestionnaireHelper.GetRegistrationQuestionnaireId();
                var questionnaires = await _questionnaireServices.GetQuestionnairesAsync(registrationQuestionnaireId);
                // Only the first questionnaire returned is used. A null or empty result ends
                // initialization silently and leaves the view model unfilled.
                var questionnaire = questionnaires?.FirstOrDefault();
                if (questionnaire == null)
                {
                    return;
                }

                // Answers without a question id are dropped and the rest are keyed by question id.
                // Two answers for the same id make ToDictionary throw, which lands in the catch
                // below. A null service result leaves answers null.
                var answers = (await _memberServices.MemberAnswersAsync(AuthenticationContext.CurrentMember.Id))?
                    .Where(x => x.questionId.HasValue)?
                    .ToDictionary(x => x.questionId.Value, x => x.answer);
                
                // The card code and both password fields are always excluded from the profile
                // form. The terms and privacy questions are excluded only when the member already
                // has that agreement; otherwise int.MinValue fills the slot instead of a question
                // id.
                new QuestionnaireHelper(questionnaire).PrepareViewModel(Questionnaire, answers, excludeQuestionFields: new[]
                {
                    QuestionnaireHelper.MemberProfile.CARD_CODE_QUESTION_ID,
                    QuestionnaireHelper.MemberProfile.PASSWORD_QUESTION_ID,
                    QuestionnaireHelper.MemberProfile.CONFIRM_PASSWORD_QUESTION_ID,
                    AuthenticationContext.CurrentMember.HasTermAgreement ? QuestionnaireHelper.MemberProfile.TERM_AGREEMENT_QUESTION_ID : int.MinValue,
                    AuthenticationContext.CurrentMember.HasPrivacyAgreement ? QuestionnaireHelper.MemberProfile.PRIVACY_AGREEMENT_QUESTION_ID : int.MinValue,
                });
                // The group data has just changed, so the step buttons must re-query
                // HasPrecedingGroup and HasSubsequentGroup.
                RefreshStepCommands();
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

        #endregion

        #region Commands

        public Command SaveCommand { get; }
        private async Task ExecuteSaveCommand()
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

                // Groups are checked in order, and the first invalid one becomes the current
                // group. The user lands on the earliest page with an error, and nothing is sent.
                foreach (var group in Questionnaire.Groups)
                {
                    if (!Questionnaire.ValidateGroup(group))
                    {
                        Questionnaire.CurrentGroup = group;
                        RefreshStepCommands();
                        return;
                    }
                }

                var answers = Questionnaire.Helper.ExtractItemValues(Questionnaire);
                // A request is sent only if at least one extracted value is non-empty; otherwise
                // the method ends with no request and no alert. Null values that are sent go out
                // as empty strings.
                if (answers.Any(x => !string.IsNullOrEmpty(x.Value)))
                {
                    await NavigationHelper.ShowLoadingDialog();

                    AnalyticsHelper.TrySendEvent("my_profile", "save");

                    // The member returned by the change call replaces the authenticated member, so
                    // later reads of CurrentMember see the updated data.
                    AuthenticationContext.SetAuthenticatedMember(await _memberServices.ChangeMemberAsync(
                        AuthenticationContext.CurrentMember.Id, 
                        new ChangeDataRequestModel
                        {
                            questionnaireId = Questionnaire.Id,
                            answers = answers.Select(x => new ApplicationFormAnswerInputModel
                            {
                                applicationFormQuestionId = x.Key,
                                answer = x.Value ?? String.Empty
                            })
                        }));

                    // In nag mode the alert callback closes the modal and decides whether to move
                    // on; otherwise the alert has no callback.
                    if (IsNagging)
                    {
                        await NavigationHelper.ShowAlertDialog("Moji podaci", "Promjene su uspješno spremljene.", StatusStates.Default, async () =>
                        {
                            await NavigationHelper.HideModal(false);

                            // Given this is a member data nag, and member logged in directly due to a nag, we will need to validate if we're allowed to proceed or not
                            if (await NaggingHelper.AcquirePass(!GoToMemberRootOnFinish) && GoToMemberRootOnFinish)
                            {
                                // Nag has finished, go to member root
                                await NavigationHelper.GoToMemberRoot();
                            }
                        }, true);
                    }
                    else
                    {
                        await NavigationHelper.ShowAlertDialog("Moji podaci", "Promjene su uspješno spremljene.", StatusStates.Default, null, true);
                    }
                }
            }
            catch (ServiceClientBadRequestException<RegistrationValidationErrorModel> ex)
            {
                // Server-side validation errors of either model type are mapped back onto the
                // questionnaire fields instead of being handled as a general failure.
                Questionnaire.Helper.ParseValidationMessages(Questionnaire, ex.ErrorMessage);
            }
            catch (ServiceClientBadRequestException<ChangeValidationErrorModel> ex)
            {
                Questionnaire.Helper.ParseValidationMessages(Questionnaire, ex.ErrorMessage);
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                // Hiding runs on every exit path, including the early returns where the loading
                // dialog was never shown.
                await NavigationHelper.HideLoadingDialog();

                IsBusy = false;
            }
        }

        public Command NextStepCommand { get; }
        private void ExecuteNextStepCommand()
        {
            if (!Questionnaire.HasSubsequentGroup) return;
            
            // The flag is true only while CurrentGroup is assigned, so whatever reacts to the
            // group change sees the animation request. For example, from index 0 this selects
            // Groups[1].
            AnimateCurrentGroupTransition = true;
            Questionnaire.CurrentGroup = Questionnaire.Groups[Questionnaire.CurrentGroupIndex + 1];
            AnimateCurrentGroupTransition = false;
            RefreshStepCommands();
        }

        public Command PreviousStepCommand { get; }
        private void ExecutePreviousStepCommand()
        {
            if (!Questionnaire.HasPrecedingGroup) return;

            AnimateCurrentGroupTransition = true;
            // Mirrors the next step, so from index 2 this selects Groups[1].
            Questionnaire.CurrentGroup = Questionnaire.Groups[Questionnaire.CurrentGroupIndex - 1];
            AnimateCurrentGroupTransition = false;
            RefreshStepCommands();
        }

        private void RefreshStepCommands()
        {
            PreviousStepCommand.ChangeCanExecute();
            NextStepCommand.ChangeCanExecute();
        }

        #endregion

        #region Properties

        private bool _animateCurrentGroupTransition;
        public bool AnimateCurrentGroupTransition
        {
            get { return _animateCurrentGroupTransition; }
            set { SetProperty(ref _animateCurrentGroupTransition, value); }
        }

        /// <summary>
        /// Both flags are set from outside and only affect what happens after a successful save.
        /// </summary>
        public bool IsNagging { get; set; }
        public bool GoToMemberRootOnFinish { get; set; }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion
    }
}
