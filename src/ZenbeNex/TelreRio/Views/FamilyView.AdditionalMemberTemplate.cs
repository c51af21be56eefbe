/*
 * Builds the item template for a list of additional members, each item being a two-row grid of
 * controls created in code instead of XAML. A rounded, shadowed card spans both rows behind an
 * icon, a bold name bound to the item's formatted name, and a details label with a fixed caption
 * above the card code. A remove button on the right shows only when the page's own BindingContext
 * reports that the current member is the main member.
 */
using System;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    public partial class FamilyView : AppContentView
    {
        private DataTemplate CreateAdditionalMemberTemplate()
        {
            // The factory lambda runs for each item the list creates, so every item gets its own
            // controls, and resources are looked up from the application at that moment.
            return new DataTemplate(() =>
            {
                var resources = Application.Current.Resources;

                var grid = new Grid
                {
                    Padding = new Thickness(10),
                    RowSpacing = 0
                };
                // A headless layout drops the grid's native view; this works because the grid has
                // no background of its own and the card draws all visuals.
                CompressedLayout.SetIsHeadless(grid, true);
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The margin of -10 cancels the grid's padding of 10, so the card reaches the
                // item's edges on every side.
                var card = new AppMaterialContentView
                {
                    Margin = new Thickness(-10)
                };
                Grid.SetRowSpan(card, 2);
                var cardBackground = new XamarinBackgroundKit.Controls.Background
                {
                    Color = (Color)resources["StandardBackgroundColor"],
                    CornerRadius = new CornerRadius(10),
                    Elevation = 4d,
                    ShadowColor = (Color)resources["StandardShadowColor"]
                };
                card.SetValue(XamarinBackgroundKit.Controls.MaterialContentView.BackgroundProperty, cardBackground);
                grid.Children.Add(card);

                var iconLabel = new Label
                {
                    Style = (Style)resources["GlyphLabel"],
                    Text = "\uE96A",
                    VerticalOptions = LayoutOptions.Start
                };
                // The icon spans both rows but sits at the top; the name and details labels use a
                // left margin of 30 to sit beside it.
                Grid.SetRowSpan(iconLabel, 2);
                grid.Children.Add(iconLabel);

                var nameLabel = new Label
                {
                    Margin = new Thickness(30, 0, 0, 0),
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)resources["AppBoldFont"]
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(MemberViewModel.NameFormatted));
                grid.Children.Add(nameLabel);

                var cardCodeSpan = new Span();
                cardCodeSpan.SetBinding(Span.TextProperty, nameof(MemberViewModel.CardCodeFormatted));
                var detailsText = new FormattedString();
                // The details show the fixed caption, then a span styled as a line break, then the
                // card code on its own line.
                detailsText.Spans.Add(new Span { Text = "Pridruženi član" });
                detailsText.Spans.Add(new Span { Style = (Style)resources["LineBreakSpanStyle"] });
                detailsText.Spans.Add(cardCodeSpan);
                var detailsLabel = new Label
                {
                    Margin = new Thickness(30, 0, 0, 0),
                    FormattedText = detailsText
                };
                Grid.SetRow(detailsLabel, 1);
                grid.Children.Add(detailsLabel);

                var actions = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRowSpan(actions, 2);
                // With source set to this view, the path reads the page's BindingContext rather
                // than the member item's, so every row follows the same flag.
                actions.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CurrentMemberIsMain", source: this));

                var removeButton = new Button
                {
                    BorderWidth = 1d,
                    Style = (Style)resources["SmallerMaterialGlyphButton"],
                    Text = "\uE945"
                };
                removeButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ErrorContrastColor");
                removeButton.SetDynamicResource(Button.BorderColorProperty, "ErrorColor");
                removeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.RemoveMemberCommand", source: this));
                // The path "." passes the item's own BindingContext, the member, as the command
                // parameter, so the page's command knows which member to remove.
                removeButton.SetBinding(Button.CommandParameterProperty, ".");
                removeButton.SetDynamicResource(Button.TextColorProperty, "ErrorColor");
                actions.Children.Add(removeButton);
                grid.Children.Add(actions);

                return grid;
            });
        }
    }
}
