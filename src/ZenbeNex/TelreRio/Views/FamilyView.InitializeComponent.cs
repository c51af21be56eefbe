/*
 * Builds the family screen in code: a pull-to-refresh scrolling list of member and request cards
 * picked by a template selector, a card-number join form, and action buttons bound to
 * FamilyViewModel.
 */
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using XamarinBackgroundKit.Controls;

namespace ZenbeNex.TelreRio.Views
{
    public partial class FamilyView : AppContentView
    {
        public FamilyView() => InitializeComponent();

        /// <summary>
        /// Each loader's parent values are set only after its DataTemplate exists, because they
        /// include that template itself.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary
            {
                { "MemberRequestBackgroundColor", Color.FromRgb(241, 246, 249) }
            };
            var templateSelector = new FamilyMembersRequestsDataTemplateSelector();

            familyView = this;
            // Registers the name the request cards bind their commands through.
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("familyView", this);
            BindingContext = new FamilyViewModel();
            Resources.Add(resources);

            var unknownLoader = new UnknownTemplateLoader { root = this };
            var unknownTemplate = new DataTemplate(unknownLoader.LoadDataTemplate);
            unknownLoader.parentValues = new object[] { unknownTemplate, templateSelector, this };
            templateSelector.Unknown = unknownTemplate;

            var incomingRequestLoader = new IncomingRequestTemplateLoader { root = this };
            var incomingRequestTemplate = new DataTemplate(incomingRequestLoader.LoadDataTemplate);
            incomingRequestLoader.parentValues = new object[] { incomingRequestTemplate, templateSelector, this };
            templateSelector.IncommingRequest = incomingRequestTemplate;

            var outgoingRequestLoader = new OutgoingRequestTemplateLoader { root = this };
            var outgoingRequestTemplate = new DataTemplate(outgoingRequestLoader.LoadDataTemplate);
            outgoingRequestLoader.parentValues = new object[] { outgoingRequestTemplate, templateSelector, this };
            templateSelector.OutgoingRequest = outgoingRequestTemplate;

            var mainMemberLoader = new MainMemberTemplateLoader { root = this };
            var mainMemberTemplate = new DataTemplate(mainMemberLoader.LoadDataTemplate);
            mainMemberLoader.parentValues = new object[] { mainMemberTemplate, templateSelector, this };
            templateSelector.MainMember = mainMemberTemplate;

            var additionalMemberLoader = new AdditionalMemberTemplateLoader { root = this };
            var additionalMemberTemplate = new DataTemplate(additionalMemberLoader.LoadDataTemplate);
            additionalMemberLoader.parentValues = new object[] { additionalMemberTemplate, templateSelector, this };
            templateSelector.AdditionalMember = additionalMemberTemplate;

            Resources.Add("ItemTemplateSelector", templateSelector);

            var itemsLayout = new StackLayout { Spacing = 5 };
            BindableLayout.SetItemTemplateSelector(itemsLayout, templateSelector);
            itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Items");
            CompressedLayout.SetIsHeadless(itemsLayout, true);

            var cardBackground = new XamarinBackgroundKit.Controls.Background();
            cardBackground.SetValue(XamarinBackgroundKit.Controls.Background.ColorProperty, (Color)Application.Current.Resources["StandardBackgroundColor"]);
            cardBackground.SetValue(XamarinBackgroundKit.Controls.Background.CornerRadiusProperty, new CornerRadius(10));
            cardBackground.SetValue(XamarinBackgroundKit.Controls.Background.ElevationProperty, 0d);

            var cardView = new AppMaterialContentView { Margin = new Thickness(-10) };
            Grid.SetRowSpan(cardView, 4);
            cardView.SetValue(MaterialContentView.BackgroundProperty, cardBackground);

            var glyphLabel = new Label
            {
                Style = (Style)Application.Current.Resources["GlyphLabel"],
                Text = "\uE969",
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRowSpan(glyphLabel, 2);

            var titleLabel = new Label
            {
                Margin = new Thickness(30, 0, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)Application.Current.Resources["AppBoldFont"],
                Text = "Pridruži se obitelji"
            };

            var descriptionLabel = new Label
            {
                Margin = new Thickness(0, 5),
                FontSize = (double)Application.Current.Resources["SmallerTextSize"],
                Text = "Unesite broj kartice člana kojem se želite pridružiti"
            };
            Grid.SetRow(descriptionLabel, 1);

            cardCodeEntry = new AppEntryGrid { ClassId = "CardCode" };
            cardCodeEntry.SetBinding(AppInputGridBase.ErrorMessageProperty, "CardCode.Message");
            cardCodeEntry.SetValue(AppEntryGrid.KeyboardProperty, Keyboard.Numeric);
            cardCodeEntry.SetValue(AppInputGridBase.PlaceholderProperty, "Broj kartice");
            cardCodeEntry.SetBinding(AppEntryGrid.TextProperty, "CardCode.Value");
            cardCodeEntry.SetValue(AppInputGridBase.ValidationContextProperty, "CardCode");
            cardCodeEntry.VerticalOptions = LayoutOptions.Center;

            var scanAction = new MenuActionItem();
            scanAction.SetBinding(MenuActionItem.CommandProperty, new Binding("BindingContext.ScanCommand", source: cardCodeEntry));
            scanAction.SetValue(MenuActionItem.GlyphProperty, "\uE95E");
            ((Collection<MenuActionItem>)cardCodeEntry.GetValue(AppInputGridBase.ActionItemsProperty)).Add(scanAction);

            var joinButton = new Button();
            Grid.SetColumn(joinButton, 1);
            joinButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
            joinButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.JoinToFamilyCommand", source: this));
            joinButton.Style = (Style)Application.Current.Resources["SmallerMaterialGlyphButton"];
            joinButton.Text = "\uE964";
            joinButton.SetDynamicResource(Button.TextColorProperty, "PrimaryContrastColor");
            joinButton.TranslationY = Device.RuntimePlatform == Device.Android ? -6
                : Device.RuntimePlatform == Device.iOS ? -3
                : 0;
            joinButton.VerticalOptions = LayoutOptions.Center;

            var joinGrid = new Grid
            {
                ColumnSpacing = 15,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children = { cardCodeEntry, joinButton }
            };
            Grid.SetRow(joinGrid, 2);

            var joinCard = new Grid
            {
                Padding = new Thickness(10),
                ColumnSpacing = 5,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(25) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children = { cardView, glyphLabel, titleLabel, descriptionLabel, joinGrid }
            };
            CompressedLayout.SetIsHeadless(joinCard, false);

            var becomeMainMemberButton = new AppMaterialContentButton();
            becomeMainMemberButton.SetBinding(MaterialContentView.ClickedCommandProperty, new Binding("BindingContext.BecomeMainMemberCommand", source: this));
            becomeMainMemberButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentMemberIsMain", converter: (IValueConverter)Application.Current.Resources["InvertedBoolean"]));
            becomeMainMemberButton.Style = (Style)Application.Current.Resources["PrimaryContentButton"];
            becomeMainMemberButton.SetValue(AppMaterialContentButton.TextProperty, "Želim postati glavni član");

            var leaveFamilyButton = new AppMaterialContentButton();
            leaveFamilyButton.SetBinding(MaterialContentView.ClickedCommandProperty, new Binding("BindingContext.SplitFromFamilyCommand", source: this));
            leaveFamilyButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentMemberIsMain", converter: (IValueConverter)Application.Current.Resources["InvertedBoolean"]));
            leaveFamilyButton.Style = (Style)Application.Current.Resources["DangerContentButton"];
            leaveFamilyButton.SetValue(AppMaterialContentButton.TextProperty, "Izađi iz obitelji");

            var contentLayout = new StackLayout
            {
                Padding = new Thickness(15),
                Spacing = 15,
                Children = { itemsLayout, joinCard, becomeMainMemberButton, leaveFamilyButton }
            };
            CompressedLayout.SetIsHeadless(contentLayout, false);

            var refreshView = new RefreshView
            {
                Content = new ScrollView { Content = contentLayout }
            };
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");

            Content = refreshView;
        }
    }
}
