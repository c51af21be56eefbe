/*
 * Shows the sign-up questionnaire and keeps the host page in step with it. It gives the page's
 * footer indicator to the questionnaire carousel, and when the current group changes it sets the
 * page title to that group's name and toggles the page's back buttons.
 */
using System.ComponentModel;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Helpers;
using MonkeyCache.FileStore;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public sealed partial class SignUpView : AppContentView
	{
        QuestionnaireViewModel _questionnaireViewModel;

        public SignUpView()
		{
			InitializeComponent();
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();

			if (ParentPage is AppContentPage appContentPage && appContentPage.TitleFooterView is IndicatorView carouselIndicator)
			{
				questionnaireView.ConfigureCarouselIndicator(carouselIndicator);
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Removes the old questionnaire's handler first, so a replaced view model no longer
			// calls into this view.
			if (_questionnaireViewModel != null)
			{
				_questionnaireViewModel.PropertyChanged -= Questionnaire_PropertyChanged;
				_questionnaireViewModel = null;
			}

			if (BindingContext is SignUpViewModel signUpViewModel && signUpViewModel.Questionnaire != null)
			{
				_questionnaireViewModel = signUpViewModel.Questionnaire;
				_questionnaireViewModel.PropertyChanged += Questionnaire_PropertyChanged;
			}
		}

		private void Questionnaire_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentGroup")
			{
				SetPageTitle(_questionnaireViewModel.CurrentGroup.Name);

				if (ParentPage is AppContentPage appContentPage)
				{
					if (BindingContext is SignUpViewModel signUpViewModel)
					{
						// The two flags are always opposite: the navigation bar back button shows
						// only at the registration step, and the physical back button is disabled
						// on every other step.
						appContentPage.ShowNavigationBarBackButton = signUpViewModel.IsRegistrationStep;
						appContentPage.DisablePhysicalBackButton = !signUpViewModel.IsRegistrationStep;
					}
				}
			}
		}

    }
}
