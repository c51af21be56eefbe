/*
 * Fills in the ProfileViewModel's navigation flags when the view is attached to a page, and links
 * the questionnaire carousel to the page's title-footer indicator. It also follows the view
 * model's Questionnaire across binding-context changes, so that the page title tracks the current
 * question group.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : AppContentView
    {
        /// <summary>
        /// Holds the questionnaire this view is subscribed to, so the handler can be detached when
        /// the binding context changes.
        /// </summary>
        private QuestionnaireViewModel _questionnaireViewModel;

        public ProfileView()
        {
            InitializeComponent();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (BindingContext is ProfileViewModel bindingContext)
            {
                // Nagging is true only when the parent page disables the physical back button;
                // without an AppContentPage parent it is false.
                bindingContext.IsNagging = (ParentPage as AppContentPage)?.DisablePhysicalBackButton ?? false;
                // When the app root is not already MemberRoot, finishing must navigate to it.
                bindingContext.GoToMemberRootOnFinish = !(Application.Current.MainPage is MemberRoot);
            }

            if (ParentPage is AppContentPage appContentPage)
            {
                if (appContentPage.TitleFooterView is IndicatorView indicatorView)
                {
                    questionnaireView.ConfigureCarouselIndicator(indicatorView);
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_questionnaireViewModel != null)
            {
                // Detaching first stops a replaced questionnaire from still renaming this page.
                _questionnaireViewModel.PropertyChanged -= Questionnaire_PropertyChanged;
                _questionnaireViewModel = null;
            }

            if (BindingContext is ProfileViewModel profileViewModel &&
                profileViewModel.Questionnaire != null)
            {
                _questionnaireViewModel = profileViewModel.Questionnaire;
                _questionnaireViewModel.PropertyChanged += Questionnaire_PropertyChanged;
            }
        }

        private void Questionnaire_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only CurrentGroup changes update the title; other property changes are ignored.
            if (e.PropertyName == nameof(QuestionnaireViewModel.CurrentGroup))
            {
                SetPageTitle(_questionnaireViewModel.CurrentGroup.Name);
            }
        }
    }
}
