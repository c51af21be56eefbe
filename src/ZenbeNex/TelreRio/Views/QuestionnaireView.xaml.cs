/*
 * Renders a questionnaire as a carousel of groups, each showing its sections and items through two
 * template selectors filled in the constructor. The view tracks whichever QuestionnaireViewModel
 * is its binding context and listens to its property changes. When the view model sets
 * ElementHandleClassId, the view finds the element with that class id, clears the id and scrolls
 * the element into view. Taps on links in HTML labels are cancelled, then routed to a matching
 * menu entry, to the item's action command, or opened as a plain link.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Extensions;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Stores;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class QuestionnaireView : ContentView
    {
        /// <summary>
        /// Shared store, used here only to look up menu items when an HTML link is tapped.
        /// </summary>
        private readonly CodebookStore _codebookStore = CodebookStore.Instance;
        /// <summary>
        /// The view model currently subscribed to, kept so its handler can be detached when the
        /// binding context changes; null until a QuestionnaireViewModel is bound.
        /// </summary>
        private QuestionnaireViewModel _questionnaireViewModel;

        public QuestionnaireView()
        {
            InitializeComponent();

            // Each slot of the two selectors gets the template its piece builds.
            var itemTemplateSelector = (QuestionnaireItemDataTemplateSelector)Resources["ItemTemplateSelector"];
            // Unknown and Section get separate instances from the same factory rather than one
            // shared template.
            itemTemplateSelector.Unknown = CreateHiddenItemTemplate();
            itemTemplateSelector.Section = CreateHiddenItemTemplate();
            itemTemplateSelector.Text = CreateHtmlItemTemplate();
            itemTemplateSelector.Image = CreateImageItemTemplate();
            itemTemplateSelector.TextBox = CreateAvailableAnswerEntryTemplate();
            itemTemplateSelector.TextArea = CreateAnswerEntryTemplate();
            itemTemplateSelector.Password = PasswordAnswerTemplate;
            itemTemplateSelector.ConfirmPassword = CreateConfirmPasswordAnswerTemplate();
            // The template object is given this view as root, and its LoadDataTemplate method
            // serves as the load delegate.
            itemTemplateSelector.CheckBox = new DataTemplate(new CheckBoxItemTemplate { root = this }.LoadDataTemplate);
            itemTemplateSelector.DatePicker = CreateDateQuestionTemplate();
            itemTemplateSelector.Dropdown = CreateChoiceQuestionTemplate();
            itemTemplateSelector.RatingBar = CreateRatingQuestionTemplate();

            var sectionTemplateSelector = (QuestionnaireItemSectionDataTemplateSelector)Resources["ItemSectionTemplateSelector"];
            sectionTemplateSelector.Unknown = CreateHiddenItemTemplate();
            sectionTemplateSelector.Section = new DataTemplate(LoadItemsSectionTemplate);
            sectionTemplateSelector.SectionGDPR = new DataTemplate(CreateGdprSectionContent);
            sectionTemplateSelector.SectionChromeless = CreateChromelessSectionTemplate();
            // The sequence template reaches this view through parentValues.
            sectionTemplateSelector.SectionSequence = new DataTemplate(new SequenceSectionTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
            sectionTemplateSelector.SectionSequenceFooter = CreateSectionFooterTemplate();

            // A group shows its sections, each through the section selector.
            carouselView.ItemTemplate = CreateGroupTemplate();
        }

        public bool IsSwipeEnabled
        {
            get => (bool)GetValue(IsSwipeEnabledProperty);
            set => SetValue(IsSwipeEnabledProperty, value);
        }

        public bool IsScrollAnimated
        {
            get => (bool)GetValue(IsScrollAnimatedProperty);
            set => SetValue(IsScrollAnimatedProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Detaching first stops a replaced view model from triggering scrolls here. If the new
            // context is not a QuestionnaireViewModel, the old reference stays but is no longer
            // subscribed, so detaching it again later does nothing.
            if (_questionnaireViewModel != null)
            {
                _questionnaireViewModel.PropertyChanged -= QuestionnaireViewModel_PropertyChanged;
            }

            if (BindingContext is QuestionnaireViewModel viewModel)
            {
                _questionnaireViewModel = viewModel;
                _questionnaireViewModel.PropertyChanged += QuestionnaireViewModel_PropertyChanged;
            }
        }

        private async void QuestionnaireViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(QuestionnaireViewModel.ElementHandleClassId) &&
                !string.IsNullOrEmpty(_questionnaireViewModel.ElementHandleClassId))
            {
                var item = this.FindElementByClassId(_questionnaireViewModel.ElementHandleClassId, searchDeep: true);
                // Clearing the id lets the same id trigger another scroll later. The
                // PropertyChanged this raises stops at the empty check.
                _questionnaireViewModel.ElementHandleClassId = null;

                if (item is VisualElement element)
                {
                    await Task.Delay(10);

                    await element.ScrollIntoView(ScrollToPosition.MakeVisible, null, 250, false);
                }
            }
        }

        public void ConfigureCarouselIndicator(IndicatorView indicatorView)
        {
            // With no view model or no groups the indicator is hidden, but it is still attached.
            // Nothing here sets it visible again once groups appear.
            if ((_questionnaireViewModel?.Groups?.Count ?? 0) == 0)
            {
                indicatorView.IsVisible = false;
            }

            carouselView.IndicatorView = indicatorView;
        }

        private async void HtmlLabel_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // e.Cancel is set before any await so the platform honors it; links that match nothing
            // are opened afterwards. The checks below run regardless of the first match.
            e.Cancel = true;
            var handled = false;
            // If the store returns null, menuItem stays null and the menu route is skipped.
            var items = await _codebookStore.GetMenuItems(null);
            var menuItem = items?.FirstOrDefault(x =>
            {
                return x.RouteName == "html_content" &&
                    EqualsString(x.RouteParameterData, e.Url);
            });

            if (menuItem != null)
            {
                handled = true;

                await NavigationHelper.GoToRouteAsync(menuItem.RouteName, menuItem.RouteParameter, e.Url, null, false, AppNavigationPage.TransitionType.None);
            }

            // This check runs even after a menu route was taken, so one link can both navigate and
            // run the item's command.
            if (sender is HtmlLabel htmlLabel &&
                htmlLabel.BindingContext is QuestionnaireItemViewModel questionnaireItemVM &&
                e.Url.StartsWith("mpc://action_command"))
            {
                handled = true;

                questionnaireItemVM.ActionCommand?.Execute(null);
            }

            // The link is opened only when neither the menu lookup nor the action-command check
            // handled it.
            if (!handled)
            {
                await HtmlLabel.OpenLink(e.Url);
            }
        }
    }
}
