using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Exceptions;
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
	/// <summary>
	/// Represents the page's data model for signing-up.
	/// </summary>
	public class SignUpViewModel : BaseViewModel
	{
		private readonly IQuestionnaireServicesClient _questionnaireServices = DependencyServiceHelper.QuestionnaireServicesClient;
		private readonly IMemberServicesClient _memberServices = DependencyServiceHelper.MemberServicesClient;
		private string _nextStepTitle;
		private bool _isRegistrationStep = true;
		private bool _allowPreviousStep;

		/// <summary>
		/// Gets the registration questionnaire to present to the user.
		/// </summary>
		public QuestionnaireViewModel Questionnaire { get; } = new QuestionnaireViewModel();

		#region Constructors

		/// <summary>
		/// Initializes a new instance of this object.
		/// </summary>
		public SignUpViewModel()
		{
			// NextStep is guarded by CanExecuteNextStepCommand so it stays disabled until the
			// questionnaire has groups.
			InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
			NextStepCommand = new Command(async () => await ExecuteNextStepCommand(), CanExecuteNextStepCommand);
			PreviousStepCommand = new Command(ExecutePreviousStepCommand, CanExecutePreviousStepCommand);
			Questionnaire.PropertyChanged += Questionnaire_PropertyChanged;
			// Loading starts from the constructor; nothing awaits it, so the questionnaire is
			// filled in some time after construction.
			InitializeCommand.Execute(null);

			AnalyticsHelper.TrySendEvent("registration", "open_page");
		}

		#endregion

		#region Initialize

		/// <summary>
		/// Initializes the page.
		/// </summary>
		public Command InitializeCommand { get; set; }

		/// <summary>
		/// The logic for initializing the page.
		/// </summary>
		/// <returns>async await</returns>
		private async Task ExecuteInitializeCommand()
		{
			if (IsInitializing)
			{
				return;
			}

			IsInitializing = true;

			try
			{
				var questionnaireId = QuestionnaireHelper.GetRegistrationQuestionnaireId();
				var questionnaire = (await _questionnaireServices.GetQuestionnairesAsync(questionnaireId))?.FirstOrDefault();
				
				// With no questionnaire returned the groups stay empty and both step commands
				// remain disabled.
				if (questionnaire == null)
				{
					return;
				}

				new QuestionnaireHelper(questionnaire, true).PrepareViewModel(Questionnaire);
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

		#region NextStep

		/// <summary>
		/// Steps to the next part of the questionnaire.
		/// </summary>
		public Command NextStepCommand { get; set; }

		/// <summary>
		/// The logic for stepping to the next part of the questionnaire.
		/// </summary>
		/// <returns>async await</returns>
		private async Task ExecuteNextStepCommand()
		{
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;
			// When CurrentGroup is null, GetCurrentGroup treats the first group as current, so
			// index 0 is the registration step.
			var (index, currentGroup) = GetCurrentGroup();
			var isFirstStep = index == 0;
			var isFinalStep = index == Questionnaire.Groups.Count - 1;

			try
			{
				if (!ConnectivityHelper.HasInternetAccess)
				{
					await ConnectivityHelper.ShowNoInternetAccessWarning();
					return;
				}

				// Validate the current questionaire group.
				if (!Questionnaire.ValidateGroup(currentGroup))
				{
					return;
				}

				// Answers are keyed by question id.
				var answers = Questionnaire.Helper.ExtractItemValues(currentGroup);

				// If this is the first step, we need to register a member.
				if (isFirstStep)
				{
					await NavigationHelper.ShowLoadingDialog();
					// Question 15 holds the card code; it is sent as a card, not an answer, and
					// with generateCard set an empty code lets the server issue one.
					answers.TryGetValue(QuestionnaireHelper.MemberProfile.CARD_CODE_QUESTION_ID, out string cardCode);
					answers.Remove(QuestionnaireHelper.MemberProfile.CARD_CODE_QUESTION_ID);

					var model = new RegistrationRequestModel
					{
						applicationForm = new ApplicationFormInputModel
						{
							questionnaireId = Questionnaire.Id,
							answers = answers.Select(x => new ApplicationFormAnswerInputModel { applicationFormQuestionId = x.Key, answer = x.Value ?? string.Empty }),
							cards = !string.IsNullOrEmpty(cardCode) ? new[] { new CardInputModel { cardCode = cardCode } } : null,
							generateCard = true
						},
						ignoreDuplicates = true
					};

					// The registered member becomes the signed-in member, which the later steps
					// rely on for CurrentMember.Id.
					AuthenticationContext.SetAuthenticatedMember(await _memberServices.RegistrationAsync(model), true);
					AnalyticsHelper.TrySendEvent("registration", "register");
					await App.TrySendAppUpgradedEvent();
					await FirebaseMessagingHelper.TrySendFirebaseToken();
				}

				// Otherwise, we need to save the answers.
				else if (answers.Any(x => !string.IsNullOrEmpty(x.Value)))
				{
					await NavigationHelper.ShowLoadingDialog();
					var model = new ChangeDataRequestModel
					{
						questionnaireId = Questionnaire.Id,
						answers = answers.Select(x => new ApplicationFormAnswerInputModel { applicationFormQuestionId = x.Key, answer = x.Value ?? string.Empty })
					};

					AuthenticationContext.SetAuthenticatedMember(await _memberServices.ChangeMemberAsync(AuthenticationContext.CurrentMember.Id, model));
					AnalyticsHelper.TrySendEvent("registration", "save", "step={0}", index.ToString());
				}

				// If this is the last step, just quit and navigate to the Member page.
				if (isFinalStep)
				{
					await NavigationHelper.GoToMemberRoot();
					return;
				}

				// Finally, we need to navigate to the next step if there is one.
				Questionnaire.CurrentGroup = Questionnaire.Groups[index + 1];
			}
			catch (ServiceClientBadRequestException<RegistrationValidationErrorModel> ex)
			{
				// Server-side validation errors are mapped back onto the questionnaire items and
				// the user stays on the same step.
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
				await NavigationHelper.HideLoadingDialog();
				IsBusy = false;
			}
		}

		/// <summary>
		/// Gets the title of the next possible step.
		/// </summary>
		public string NextStepTitle
		{
			get => _nextStepTitle;
			set => SetProperty(ref _nextStepTitle, value);
		}

		/// <summary>
		/// Gets a vaue whether the current step is the registration step (first step).
		/// </summary>
		public bool IsRegistrationStep
		{
			get => _isRegistrationStep;
			set => SetProperty(ref _isRegistrationStep, value);
		}

		/// <summary>
		/// Gets a value whether the previous step can be executed.
		/// </summary>
		public bool AllowPreviousStep
		{
			get => _allowPreviousStep;
			set => SetProperty(ref _allowPreviousStep, value);
		}

		/// <summary>
		/// Gets whether the next step can be executed.
		/// </summary>
		/// <returns>true or false</returns>
		private bool CanExecuteNextStepCommand()
		{
			if (Questionnaire != null && (Questionnaire.Groups?.Count() ?? 0) > 0)
			{
				var (index, _) = GetCurrentGroup();

				// True for any group that is found; index is -1 only when CurrentGroup is not in
				// Groups.
				if (index < Questionnaire.Groups.Count)
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region PreviousStep

		/// <summary>
		/// Goes back to the previous part of the questionnaire.
		/// </summary>
		public Command PreviousStepCommand { get; set; }

		/// <summary>
		/// The logic for going back to the previous part of the questionnaire.
		/// </summary>
		private void ExecutePreviousStepCommand()
		{
			var (index, _) = GetCurrentGroup();
			// Assumes index is at least 1; CanExecutePreviousStepCommand allows it only from index
			// 2, so the user can never go back to the registration step once registered.
			Questionnaire.CurrentGroup = Questionnaire.Groups[index - 1];
		}

		/// <summary>
		/// Gets whether the previous step can be executed.
		/// </summary>
		/// <returns>true or false</returns>
		private bool CanExecutePreviousStepCommand()
		{
			if (Questionnaire != null && (Questionnaire.Groups?.Count() ?? 0) > 1)
			{
				var (index, _) = GetCurrentGroup();
				
				// Index 1 is the first step after registration, so going back from it is blocked;
				// e.g. with 4 groups only indices 2 and 3 may go back.
				if (index > 1)
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region GetCurrentGroup

		private (int, QuestionnaireGroupViewModel) GetCurrentGroup()
		{
			if (Questionnaire != null && (Questionnaire.Groups?.Count() ?? 0) > 0)
			{
				// An unset CurrentGroup counts as the first group, so index is 0 before the user
				// moves.
				var group = Questionnaire.CurrentGroup ?? Questionnaire.Groups.First();
				return (Questionnaire.Groups.IndexOf(group), group);
			}

			return (-1, null);
		}

		#endregion

		#region OnCurrentGroupChanged

		private void Questionnaire_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(QuestionnaireViewModel.CurrentGroup))
			{
				OnCurrentGroupChanged();
			}
		}

		private void OnCurrentGroupChanged()
		{
			var (index, _) = GetCurrentGroup();
			// The last group shows the finish title; e.g. with 3 groups, indices 0 and 1 read
			// "Sljedeći korak" and index 2 reads "Završi".
			NextStepTitle = index < (Questionnaire.Groups?.Count ?? 0) - 1 ? "Sljedeći korak" : "Završi";
			NextStepCommand.ChangeCanExecute();
			PreviousStepCommand.ChangeCanExecute();
			// Index -1, when no groups are loaded, also counts as the registration step.
			IsRegistrationStep = index <= 0;
			AllowPreviousStep = index > 1;
		}

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				Questionnaire.PropertyChanged -= Questionnaire_PropertyChanged;
				// This view model owns the questionnaire, so it unhooks its handler and disposes
				// it together.
				Questionnaire.Dispose();
			}
		}

		#endregion
	}
}
