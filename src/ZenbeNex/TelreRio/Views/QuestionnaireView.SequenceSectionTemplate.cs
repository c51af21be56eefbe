/*
 * Builds in code the view tree for one questionnaire sequence section: a grid bound to the
 * section's SequenceId and IsVisible that stacks a rounded, shadowed card, a centred bold title
 * bound to Name, and a list of Items drawn through a template selector. Each colour, font and size
 * comes from FindResource, which searches the elements in parentValues before the application's
 * resources, so parentValues should be set before LoadDataTemplate runs.
 */
namespace ZenbeNex.TelreRio.Views
{
    using ZenbeNex.TelreRio.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using XamarinBackgroundKit.Controls;
    using XamarinBackgroundKit.MarkupExtensions;

    public sealed partial class QuestionnaireView : ContentView
    {
        private sealed partial class SequenceSectionTemplate
        {
            /// <summary>
            /// Searched in array order by FindResource, so an earlier element's resource wins over
            /// a later one with the same key.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                // All three children go into the grid's single default cell, so later children
                // draw over earlier ones and the card sits behind the text.
                var grid = new Grid();
                grid.SetBinding(Element.ClassIdProperty, "SequenceId");
                grid.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

                var backgroundProvider = new BgProviderExtension();
                // If the key is found nowhere, FindResource returns null and this unboxing cast
                // throws.
                backgroundProvider.Color = (Color)FindResource("StandardBackgroundColor");
                backgroundProvider.SetValue(XamarinBackgroundKit.Controls.Background.CornerRadiusProperty, new CornerRadius(10));
                backgroundProvider.SetValue(XamarinBackgroundKit.Controls.Background.ElevationProperty, 4d);
                backgroundProvider.ShadowColor = (Color)FindResource("StandardShadowColor");

                var card = new AppMaterialContentView();
                card.SetValue(MaterialContentView.BackgroundProperty,
                    ((IMarkupExtension<XamarinBackgroundKit.Controls.Background>)backgroundProvider).ProvideValue(null));
                grid.Children.Add(card);

                var title = new Label();
                title.Margin = new Thickness(0, 10, 0, 0);
                title.FontAttributes = FontAttributes.Bold;
                title.FontFamily = (string)FindResource("AppBoldFont");
                title.FontSize = (double)FindResource("TitleTextSize");
                title.HorizontalOptions = LayoutOptions.Center;
                title.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(title);

                var items = new StackLayout();
                // The 30-unit top margin keeps the items below the title, which starts 10 units
                // down in the same cell.
                items.Margin = new Thickness(0, 30, 0, 0);
                items.Padding = new Thickness(20);
                items.SetValue(BindableLayout.ItemTemplateSelectorProperty, FindResource("ItemTemplateSelector"));
                items.SetBinding(BindableLayout.ItemsSourceProperty, "Items");
                items.Spacing = 15;
                grid.Children.Add(items);

                return grid;
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                // Reached when no parent element holds the key or parentValues is null.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                {
                    return applicationValue;
                }

                return null;
            }
        }
    }
}
