/*
 * Builds in code the view for the main family member: a padded two-row grid with a rounded,
 * shadowed card behind a glyph, a bound name in row 0, and a fixed caption plus a bound card code
 * in row 1. Bindings use paths named after MemberViewModel properties, so they resolve against
 * whatever BindingContext the grid receives.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinBackgroundKit.Controls;

namespace ZenbeNex.TelreRio.Views
{
    public partial class FamilyView : ZenbeNex.TelreRio.Controls.AppContentView
    {
        static Grid CreateMainMemberTemplate()
        {
            // Each resource key read here must already exist when the template is built.
            var resources = Application.Current.Resources;

            var grid = new Grid
            {
                Padding = new Thickness(10),
                RowSpacing = 0
            };
            // A headless grid gets no native view of its own, so the card child supplies all
            // background visuals.
            CompressedLayout.SetIsHeadless(grid, true);
            // Row 0 is fixed at 25 units for the name, and row 1 sizes to the caption and code
            // text.
            grid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var background = new Background();
            // These colors are copied once at build time, unlike the dynamic text colors, which
            // follow later theme changes.
            background.SetValue(XamarinBackgroundKit.Controls.Background.ColorProperty, (Color)resources["StandardBackgroundColor"]);
            background.SetValue(XamarinBackgroundKit.Controls.Background.CornerRadiusProperty, new CornerRadius(10));
            background.SetValue(XamarinBackgroundKit.Controls.Background.ElevationProperty, 4d);
            background.SetValue(XamarinBackgroundKit.Controls.Background.ShadowColorProperty, (Color)resources["StandardShadowColor"]);

            // The -10 margin cancels the grid's padding of 10, so the card reaches the grid edges
            // while the text stays inset.
            var card = new AppMaterialContentView
            {
                Margin = new Thickness(-10)
            };
            Grid.SetRowSpan(card, 2);
            card.SetValue(MaterialContentView.BackgroundProperty, background);
            // It is added first so it draws beneath the labels.
            grid.Children.Add(card);

            var glyphLabel = new Label
            {
                Style = (Style)resources["GlyphLabel"],
                Text = "\uE962",
                VerticalOptions = LayoutOptions.Start
            };
            // The glyph spans both rows at the top; the 30-unit left margins on both text labels
            // keep them clear of it.
            Grid.SetRowSpan(glyphLabel, 2);
            glyphLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            grid.Children.Add(glyphLabel);

            var nameLabel = new Label
            {
                Margin = new Thickness(30, 0, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)resources["AppBoldFont"]
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(MemberViewModel.NameFormatted));
            nameLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            grid.Children.Add(nameLabel);

            var mainMemberSpan = new Span { Text = "Glavni član" };
            mainMemberSpan.SetDynamicResource(Span.TextColorProperty, "PrimaryColor");

            var lineBreakSpan = new Span { Style = (Style)resources["LineBreakSpanStyle"] };

            var cardCodeSpan = new Span();
            cardCodeSpan.SetBinding(Span.TextProperty, nameof(MemberViewModel.CardCodeFormatted));

            var formattedText = new FormattedString();
            formattedText.Spans.Add(mainMemberSpan);
            formattedText.Spans.Add(lineBreakSpan);
            formattedText.Spans.Add(cardCodeSpan);

            var cardCodeLabel = new Label
            {
                Margin = new Thickness(30, 0, 0, 0),
                FormattedText = formattedText
            };
            // Row 1 is auto-sized, so it grows to fit this multi-span text.
            Grid.SetRow(cardCodeLabel, 1);
            grid.Children.Add(cardCodeLabel);

            return grid;
        }
    }
}
