/*
 * Builds, in code, the visual tree for one outgoing request item: a two-row grid with a rounded,
 * elevated card behind an icon, a bold card-code label, a message label and a cancel button.
 * LoadDataTemplate creates the elements and reads styles, colors, fonts and sizes through
 * FindResource, which searches the entries of parentValues before the application resources. The
 * labels and the command parameter bind to the item itself, while the cancel command is bound
 * against the element that FindByName locates in the parents' name scopes.
 */
using System.Linq;
using Xamarin.Forms;
using BackgroundKit = XamarinBackgroundKit.Controls;
using NameScope = Xamarin.Forms.Internals.NameScope;

namespace ZenbeNex.TelreRio.Views {

    public partial class FamilyView : global::ZenbeNex.TelreRio.Controls.AppContentView {

        private sealed partial class OutgoingRequestTemplateLoader {

            internal object LoadDataTemplate() {
                var root = new Grid();
                // Each call creates a new root with a fresh name scope, so every generated item
                // gets its own.
                NameScope.SetNameScope(root, new NameScope());
                root.Padding = new Thickness(10);
                CompressedLayout.SetIsHeadless(root, true);
                root.RowSpacing = 0;
                // Row 0 is fixed at 25 units for the card code, and row 1 grows to fit the
                // message.
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var card = new global::ZenbeNex.TelreRio.Controls.AppMaterialContentView();
                Grid.SetRowSpan(card, 2);
                // The margin of -10 cancels the root padding of 10, so the card fills the whole
                // item while the other children stay inset.
                card.Margin = new Thickness(-10);
                var background = new BackgroundKit.Background();
                background.SetValue(BackgroundKit.Background.ColorProperty, (Color)FindResource("MemberRequestBackgroundColor"));
                background.SetValue(BackgroundKit.Background.CornerRadiusProperty, new CornerRadius(10));
                background.SetValue(BackgroundKit.Background.ElevationProperty, 4d);
                background.SetValue(BackgroundKit.Background.ShadowColorProperty, (Color)FindResource("StandardShadowColor"));
                card.SetValue(BackgroundKit.MaterialContentView.BackgroundProperty, background);
                root.Children.Add(card);

                var iconLabel = new Label();
                Grid.SetRowSpan(iconLabel, 2);
                iconLabel.Style = (Style)FindResource("GlyphLabel");
                iconLabel.Text = "\uE97C";
                iconLabel.TextColor = (Color)FindResource("PrimaryColor");
                iconLabel.VerticalOptions = LayoutOptions.Start;
                root.Children.Add(iconLabel);

                var cardCodeLabel = new Label();
                // A left margin of 30 clears the icon, and a right margin of 50 leaves room for
                // the button stack at the end.
                cardCodeLabel.Margin = new Thickness(30, 0, 50, 0);
                cardCodeLabel.FontAttributes = FontAttributes.Bold;
                cardCodeLabel.FontFamily = (string)FindResource("AppBoldFont");
                cardCodeLabel.SetBinding(Label.TextProperty, new Binding("Reciever.CardCodeFormatted"));
                root.Children.Add(cardCodeLabel);

                var messageLabel = new Label();
                Grid.SetRow(messageLabel, 1);
                messageLabel.Margin = new Thickness(30, 0, 50, 0);
                messageLabel.FontSize = (double)FindResource("SmallerTextSize");
                messageLabel.SetBinding(Label.TextProperty, new Binding("Message"));
                root.Children.Add(messageLabel);

                var buttonsLayout = new StackLayout();
                Grid.SetRowSpan(buttonsLayout, 2);
                buttonsLayout.HorizontalOptions = LayoutOptions.End;
                buttonsLayout.Orientation = StackOrientation.Horizontal;
                buttonsLayout.VerticalOptions = LayoutOptions.Center;

                var cancelButton = new Button();
                // A dynamic resource follows later changes to the resource, unlike the values
                // FindResource reads once.
                cancelButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "ErrorColor");
                // The command comes from the binding context of the element named familyView, and
                // the "." parameter passes the request item to it.
                cancelButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CancelRequestCommand", source: FindByName("familyView")));
                cancelButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                cancelButton.Style = (Style)FindResource("SmallerMaterialGlyphButton");
                cancelButton.Text = "\uE945";
                cancelButton.SetDynamicResource(Button.TextColorProperty, "ErrorContrastColor");
                cancelButton.VerticalOptions = LayoutOptions.Center;
                buttonsLayout.Children.Add(cancelButton);
                root.Children.Add(buttonsLayout);

                return root;
            }

            private object FindResource(string key) {
                // Parents are searched in order and the first dictionary holding the key wins;
                // parents with no Resources are skipped.
                foreach (var parent in parentValues.OfType<VisualElement>()) {
                    if (parent.Resources != null && parent.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // When no parent has the key, the application dictionary is used; its indexer
                // throws if the key is absent there too.
                return Application.Current.Resources[key];
            }

            private object FindByName(string name) {
                foreach (var parent in parentValues.OfType<BindableObject>()) {
                    // Parents without a name scope yield null and are passed over, so the first
                    // named match is returned.
                    var found = NameScope.GetNameScope(parent)?.FindByName(name);
                    if (found != null)
                        return found;
                }
                return null;
            }
        }
    }
}
