/*
 * Builds in code the card that shows one questionnaire section: a rounded, shadowed background
 * wraps a vertical stack with a bold centred title and a nested stack that renders the section's
 * items. All bindings are relative, so they resolve against whatever binding context the returned
 * card is given.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinBackgroundKit.Controls;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class QuestionnaireView : ContentView
    {
        private object LoadItemsSectionTemplate()
        {
            var background = new Background();
            // Colours and fonts come from app resources, so theme changes flow in without editing
            // this method.
            background.SetValue(XamarinBackgroundKit.Controls.Background.ColorProperty, (Color)FindResource("StandardBackgroundColor"));
            background.SetValue(XamarinBackgroundKit.Controls.Background.CornerRadiusProperty, new CornerRadius(10));
            background.SetValue(XamarinBackgroundKit.Controls.Background.ElevationProperty, 4d);
            background.SetValue(XamarinBackgroundKit.Controls.Background.ShadowColorProperty, (Color)FindResource("StandardShadowColor"));

            var card = new AppMaterialContentView();
            card.SetValue(MaterialContentView.BackgroundProperty, background);

            // Zero spacing leaves the title's 10-unit top margin and the items' 20-unit padding as
            // the only gaps.
            var sectionLayout = new StackLayout
            {
                Spacing = 0
            };

            var titleLabel = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)FindResource("AppBoldFont"),
                FontSize = (double)FindResource("TitleTextSize"),
                HorizontalOptions = LayoutOptions.Center
            };
            // The OneTime mode checks visibility once per binding context, while the Text binding
            // below keeps updating; a name filled in later stays hidden.
            titleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Name", BindingMode.OneTime, (IValueConverter)FindResource("StringIsNotNullOrEmpty")));
            titleLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            sectionLayout.Children.Add(titleLabel);

            var itemsLayout = new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 15
            };
            // BindableLayout makes one child per element of Items, choosing each child's template
            // through the selector.
            BindableLayout.SetItemTemplateSelector(itemsLayout, (DataTemplateSelector)FindResource("ItemTemplateSelector"));
            itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Items"));
            sectionLayout.Children.Add(itemsLayout);

            card.Content = sectionLayout;
            return card;
        }
    }
}
