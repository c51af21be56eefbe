/*
 * Drives the prize game registration form. It loads the game's questionnaire and the member's
 * saved answers, builds the questionnaire view model, and submits the answers to activate
 * membership. Construction subscribes to the game view model's PropertyChanged and starts loading
 * straight away; whenever the game's IsActivated changes, both agreement flags follow it and the
 * form is rebuilt. Loading and saving each guard against re-entry with their own busy flag, and
 * both stop early with a warning when there is no internet access. Dispose removes the
 * subscription.
 */
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Exceptions;
using MiriRo.ServiceClients.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class PrizeGameProfileViewModel : BaseViewModel
    {
        #region Members
        private readonly PrizeGameViewModel _prizeGameViewModel;

        private readonly IQuestionnaireServicesClient _questionnaireServices = DependencyServiceHelper.QuestionnaireServicesClient;
        private readonly IClubServicesClient _clubServices = DependencyServiceHelper.ClubServicesClient;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialization is started here without being awaited, so the constructor returns before
        /// the questionnaire is loaded. The subscription made here is removed in Dispose.
        /// </summary>
        public PrizeGameProfileViewModel(PrizeGameViewModel prizeGameViewModel)
        {
            _prizeGameViewModel = prizeGameViewModel;

            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            SaveCommand = new Command(async () => await ExecuteSaveCommand());

            _prizeGameViewModel.PropertyChanged += PrizeGame_PropertyChanged;

            InitializeCommand.Execute(null);

            AnalyticsHelper.TrySendEvent("prize_game", "open_page", "club_id={0}", _prizeGameViewModel.Id.ToString());
        }
        #endregion

        #region Properties
        public Command InitializeCommand { get; }
        public Command SaveCommand { get; }

        /// <summary>
        /// Reads straight through to the game view model; PrizeGame_PropertyChanged re-raises its
        /// change notification.
        /// </summary>
        public bool IsActivated => _prizeGameViewModel.IsActivated;

        public QuestionnaireViewModel Questionnaire { get; } = new QuestionnaireViewModel();

        public bool IsNagging { get; set; }
        public bool GoToMemberRootOnFinish { get; set; }
        #endregion

        #region Methods
        private async Task ExecuteInitializeCommand()
        {
            // A call made while a load is in progress returns at once and is not queued.
            if (IsInitializing)
                return;
            IsInitializing = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                // Only the first questionnaire returned is used; a null or empty result ends the
                // load and leaves the form unchanged.
                QuestionnaireModel questionnaire = (await _questionnaireServices.GetQuestionnairesAsync(_prizeGameViewModel.QuestionnaireId))?.FirstOrDefault();
                if (questionnaire == null)
                    return;

                // Answers without a question id are dropped. ToDictionary throws on a repeated
                // question id, and the catch below passes that to ExceptionHelper. A null response
                // leaves answers null.
                var answers = (await _clubServices.GetAnswersAsync(_prizeGameViewModel.Id, AuthenticationContext.ApiMemberId))?.Where(x => x.questionId != null).ToDictionary(x => x.questionId.Value, x => x.answer);

                var questionnaireHelper = new QuestionnaireHelper(questionnaire);
                // Each agreement question id is passed only when the game has the matching
                // agreement flag; otherwise int.MinValue fills that slot.
                questionnaireHelper.PrepareViewModel(Questionnaire, answers, new[] { _prizeGameViewModel.HasTermAgreement ? QuestionnaireHelper.ClubsProfile.IRREVOCABLES["TERM_AGREEMENT_QUESTION_ID"] : int.MinValue, _prizeGameViewModel.HasPrivacyAgreement ? QuestionnaireHelper.ClubsProfile.IRREVOCABLES["PRIVACY_AGREEMENT_QUESTION_ID"] : int.MinValue }, _prizeGameViewModel.IsActivated);

                // For each sequence key, sections are revealed up to the last answered one, and a
                // footer is placed after the key's last section.
                foreach (var group in Questionnaire.Groups)
                {
                    var sequenceKeys = group.ItemSections.Where(x => !string.IsNullOrEmpty(x.SequenceKey)).Select(x => x.SequenceKey).Distinct().ToArray();
                    for (int i = 0; i < sequenceKeys.Length; i++)
                    {
                        var sequenceKey = sequenceKeys[i];
                        // Searched in the live list each time, so footers already inserted for
                        // earlier keys are counted in this index.
                        var lastSectionIndex = group.ItemSections.FindLastIndex(x => x.SequenceKey == sequenceKey);
                        if (lastSectionIndex < 0)
                            continue;
                        var sectionsOfSameKey = group.ItemSections.Where(x => x.SequenceKey == sequenceKey).ToList();
                        // This is an index within the sections of this key, not within the group,
                        // and is -1 when no section has a non-empty answer.
                        var lastAnsweredSectionIndex = sectionsOfSameKey.FindLastIndex(x => x.Items?.Any(item => !string.IsNullOrEmpty(item.Answer)) == true);
                        // At least the first section of the key is always revealed. For example,
                        // three sections with only the second answered give index 1 and reveal
                        // sections 0 and 1; with none answered, only section 0 is revealed.
                        for (int j = 0; j <= Math.Max(0, lastAnsweredSectionIndex); j++)
                        {
                            sectionsOfSameKey[j].IsVisible = true;
                        }

                        // The footer goes right after the key's last section; Add covers the case
                        // where that section ends the list.
                        var sectionFooter = new QuestionnaireItemsSectionFooterViewModel(sequenceKey, Questionnaire);
                        if (lastSectionIndex == group.ItemSections.Count - 1)
                            group.ItemSections.Add(sectionFooter);
                        else
                            group.ItemSections.Insert(lastSectionIndex + 1, sectionFooter);
                    }
                }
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

        private async Task ExecuteSaveCommand()
        {
            // A save requested while another is running is ignored.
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

                // Groups are checked in order; the first invalid one becomes the current group,
                // and the save ends without sending anything.
                foreach (var group in Questionnaire.Groups)
                {
                    if (!Questionnaire.ValidateGroup(group))
                    {
                        Questionnaire.CurrentGroup = group;
                        return;
                    }
                }
                var answers = Questionnaire.Helper.ExtractItemValues(Questionnaire);
                // Nothing is sent and no message is shown when every extracted value is null or
                // empty.
                if (answers.Any(x => !string.IsNullOrEmpty(x.Value)))
                {
                    await NavigationHelper.ShowLoadingDialog(true);

                    // Each answer is keyed by its question id from the extracted pairs, and null
                    // values are sent as empty strings.
                    var input = new ApplicationFormInputModel
                    {
                        questionnaireId = Questionnaire.Id,
                        answers = answers.Select(x => new ApplicationFormAnswerInputModel { applicationFormQuestionId = x.Key, answer = x.Value ?? string.Empty }),
                    };

                    await _clubServices.ActivateMembershipAsync(new ActivateClubRequestModel { applicationForm = input });
                    AnalyticsHelper.TrySendEvent("prize_game", "register", "club_id={0}", _prizeGameViewModel.Id.ToString());

                    await NavigationHelper.ShowAlertDialog(_prizeGameViewModel.Title, "Uspješno ste se prijavili!", StatusStates.Default, null, true, "Zatvori");

                    // The game is marked as activated only after the request and the success
                    // dialog both complete; a failure in either skips this line.
                    _prizeGameViewModel.IsActivated = true;
                }
            }
            catch (ServiceClientBadRequestException<RegistrationValidationErrorModel> ex)
            {
                // Validation errors returned by the service are mapped onto the questionnaire
                // fields instead of reaching the generic handler. Both of these catches must stay
                // above the catch for Exception, as the compiler requires.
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
                // Runs on every exit, including early returns that happen before the dialog was
                // shown.
                await NavigationHelper.HideLoadingDialog(true);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reacts only to IsActivated. It re-notifies this model's IsActivated, sets both agreement
        /// flags to the new state, and reloads the form so the agreement question ids passed to
        /// PrepareViewModel match.
        /// </summary>
        void PrizeGame_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_prizeGameViewModel.IsActivated))
            {
                OnPropertyChanged(nameof(IsActivated));

                // for the ones who are already activated and are optinig-in for practical reasons, make sure that the agreement checkboxes are checked by default only if the IsActivated option changes.
                _prizeGameViewModel.HasTermAgreement = _prizeGameViewModel.IsActivated;
                _prizeGameViewModel.HasPrivacyAgreement = _prizeGameViewModel.IsActivated;
                InitializeCommand.Execute(null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Unsubscribing stops the game view model's event from holding a reference to this
                // instance and from triggering reloads after disposal.
                if (_prizeGameViewModel != null)
                    _prizeGameViewModel.PropertyChanged -= PrizeGame_PropertyChanged;
            }
        }
        #endregion
    }
}
