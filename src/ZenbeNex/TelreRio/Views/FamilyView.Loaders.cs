/*
 * Loaders that each return a freshly built list row from LoadDataTemplate, with root set to the
 * owning FamilyView beforehand. The incoming request card is assembled here from a headless grid,
 * a shadowed card, a glyph, two bound labels and two command buttons. The main and additional
 * member loaders hand off to builders elsewhere in the partial class. Styles, colors and sizes are
 * read from the view's resources, with the application's as fallback.
 */
using Xamarin.Forms;
using XamarinBackgroundKit.Controls;
using ZenbeNex.TelreRio.Controls;

namespace ZenbeNex.TelreRio.Views
{
    public partial class FamilyView : AppContentView
    {
        /// <summary>
        /// The incoming request card. FamilyView.xaml holds it as a DataTemplate under a
        /// ContentTemplate property that no view has, so it is built here in code, like its
        /// outgoing twin in FamilyView.OutgoingRequestTemplate.cs: the sender's name, the message, and reject and confirm
        /// buttons that run the view's commands with the row's request.
        /// </summary>
        private sealed class IncomingRequestTemplateLoader
        {
            internal object[] parentValues;
            /// <summary>
            /// Must be set before LoadDataTemplate runs, because FindResource reads its Resources
            /// and the buttons use it as their binding source.
            /// </summary>
            internal FamilyView root;

            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10),
                    RowSpacing = 0
                };
                // Headless, so the grid adds no native view of its own; the card below supplies
                // the visible background.
                CompressedLayout.SetIsHeadless(grid, true);
                // A fixed 25-unit first row holds the sender's name, and the auto row sizes to the
                // message text.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // A margin of -10 cancels the grid's padding of 10, so the card fills the cell
                // edge to edge while the labels stay inset by 10.
                var card = new AppMaterialContentView { Margin = new Thickness(-10) };
                Grid.SetRowSpan(card, 2);
                card.SetValue(MaterialContentView.BackgroundProperty, new XamarinBackgroundKit.Controls.Background
                {
                    Color = (Color)FindResource("MemberRequestBackgroundColor"),
                    CornerRadius = new CornerRadius(10),
                    Elevation = 4d,
                    ShadowColor = (Color)FindResource("StandardShadowColor")
                });
                // It is added first and spans both rows, so it draws beneath the glyph, the labels
                // and the buttons.
                grid.Children.Add(card);

                var glyphLabel = new Label
                {
                    Style = (Style)FindResource("GlyphLabel"),
                    Text = "\uE975",
                    TextColor = (Color)FindResource("SecondaryColor"),
                    VerticalOptions = LayoutOptions.Start
                };
                // The glyph spans both rows but is pinned to the top, so it lines up with the name
                // in the first row.
                Grid.SetRowSpan(glyphLabel, 2);
                grid.Children.Add(glyphLabel);

                // A left margin of 30 clears the glyph, and a right margin of 100 leaves room for
                // the two buttons that span both rows on the right.
                var nameLabel = new Label
                {
                    Margin = new Thickness(30, 0, 100, 0),
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)FindResource("AppBoldFont")
                };
                // The path is relative to the row's item, the request whose Sender is shown.
                nameLabel.SetBinding(Label.TextProperty, "Sender.NameFormatted");
                grid.Children.Add(nameLabel);

                var messageLabel = new Label
                {
                    Margin = new Thickness(30, 0, 100, 0),
                    FontSize = (double)FindResource("SmallerTextSize")
                };
                Grid.SetRow(messageLabel, 1);
                messageLabel.SetBinding(Label.TextProperty, "Message");
                grid.Children.Add(messageLabel);

                var buttonsLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRowSpan(buttonsLayout, 2);
                // Reject is added before confirm, so in the horizontal, end-aligned stack confirm
                // sits at the far right.
                buttonsLayout.Children.Add(CreateButton("RejectRequestCommand", "\uE945", "ErrorColor", "ErrorContrastColor"));
                buttonsLayout.Children.Add(CreateButton("ConfirmRequestCommand", "\uE951", "PrimaryColor", "PrimaryContrastColor"));
                grid.Children.Add(buttonsLayout);

                return grid;
            }

            private Button CreateButton(string commandName, string glyph, string backgroundKey, string textColorKey)
            {
                var button = new Button
                {
                    Style = (Style)FindResource("SmallerMaterialGlyphButton"),
                    Text = glyph,
                    VerticalOptions = LayoutOptions.Center
                };
                // Dynamic resources are looked up by key at runtime and follow later changes to
                // that key, unlike the FindResource values, which are read once at build time.
                button.SetDynamicResource(VisualElement.BackgroundColorProperty, backgroundKey);
                // The command is the view's; the row's own request goes along as the parameter.
                button.SetBinding(Button.CommandProperty, new Binding("BindingContext." + commandName, source: root));
                button.SetBinding(Button.CommandParameterProperty, new Binding("."));
                button.SetDynamicResource(Button.TextColorProperty, textColorKey);
                return button;
            }

            /// <summary>
            /// The view's resources first, then the application's, whose indexer throws for a
            /// missing key.
            /// </summary>
            private object FindResource(string key) =>
                root.Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];
        }

        /// <summary>
        /// The main member's card, built by CreateMainMemberTemplate (FamilyView.MainMemberTemplate).
        /// </summary>
        private sealed class MainMemberTemplateLoader
        {
            internal object[] parentValues;
            internal FamilyView root;

            /// <summary>
            /// CreateMainMemberTemplate is static and builds a new grid on each call, so root is
            /// not used here.
            /// </summary>
            internal object LoadDataTemplate() => CreateMainMemberTemplate();
        }

        /// <summary>
        /// An additional member's card, built by CreateAdditionalMemberTemplate (FamilyView.AdditionalMemberTemplate).
        /// </summary>
        private sealed class AdditionalMemberTemplateLoader
        {
            internal object[] parentValues;
            internal FamilyView root;

            /// <summary>
            /// Unlike the main member loader, this needs root, because
            /// CreateAdditionalMemberTemplate is called on the view instance and its result's
            /// CreateContent produces the row.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateAdditionalMemberTemplate().CreateContent();
        }
    }
}
