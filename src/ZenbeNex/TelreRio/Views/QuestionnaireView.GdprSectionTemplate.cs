/*
 * Builds the questionnaire's GDPR section in code as a grid that layers a rounded, shadowed card,
 * a large glyph icon and a bindable list of items. All three children share the grid's single
 * cell, so their left margins offset the icon and the list over the card.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinBackgroundKit.Controls;
using XamarinBackgroundKit.MarkupExtensions;

namespace ZenbeNex.TelreRio.Views;

public sealed partial class QuestionnaireView
{
    private Grid CreateGdprSectionContent()
    {
        var grid = new Grid();

        var backgroundProvider = new BgProviderExtension();
        backgroundProvider.SetValue(XamarinBackgroundKit.Controls.Background.ColorProperty, Color.FromRgb(241, 246, 249));
        backgroundProvider.SetValue(XamarinBackgroundKit.Controls.Background.CornerRadiusProperty, new CornerRadius(10));
        backgroundProvider.SetValue(XamarinBackgroundKit.Controls.Background.ElevationProperty, 4d);
        backgroundProvider.ShadowColor = (Color)FindStaticResource("StandardShadowColor");

        var card = new AppMaterialContentView();
        // ProvideValue is called with a null service provider to turn the configured extension
        // into a Background instance.
        card.SetValue(MaterialContentView.BackgroundProperty,
            ((IMarkupExtension<Background>)backgroundProvider).ProvideValue(null));
        grid.Children.Add(card);

        var iconLabel = new Label
        {
            Margin = new Thickness(20d, 0d, 0d, 0d),
            FontSize = 40d
        };
        iconLabel.Style = (Style)FindStaticResource("GlyphLabel");
        iconLabel.Text = "\uE979";
        // A dynamic resource lets the icon colour follow later changes to PrimaryColor.
        iconLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
        iconLabel.VerticalOptions = LayoutOptions.Center;
        grid.Children.Add(iconLabel);

        var itemsLayout = new StackLayout
        {
            Margin = new Thickness(50d, 0d, 0d, 0d),
            Padding = new Thickness(20d)
        };
        BindableLayout.SetItemTemplateSelector(itemsLayout, (DataTemplateSelector)FindStaticResource("ItemTemplateSelector"));
        // The path resolves against the inherited BindingContext, and the selector picks a
        // template for each item.
        itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(QuestionnaireItemsSectionViewModel.Items)));
        itemsLayout.Spacing = 15d;
        grid.Children.Add(itemsLayout);

        return grid;
    }
}
