/*
 * Builds, in code, the data templates for a questionnaire's group pages and section footers. The
 * group template puts a padded stack of sections inside a scroll view, binding it to the group's
 * item sections and choosing each section's template through a selector resource. The footer
 * template lays out two outlined buttons side by side, bound to the footer's decrement and
 * increment commands. Styles and the selector come from a resource search that walks up the
 * element tree and then falls back to application resources.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using XamarinBackgroundKit.Controls;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class QuestionnaireView : ContentView
    {
        private DataTemplate CreateSectionFooterTemplate()
        {
            // The factory runs for each item created, so every footer gets its own pair of
            // buttons.
            return new DataTemplate(() =>
            {
                var footer = new StackLayout
                {
                    ClassId = "SequenceSectionFooter",
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 15d
                };

                var removeButton = new AppMaterialContentButton();
                removeButton.SetBinding(MaterialContentView.ClickedCommandProperty, nameof(QuestionnaireItemsSectionFooterViewModel.DecrementCommand));
                // FillAndExpand on both buttons makes them split the row evenly, 15 units apart.
                removeButton.HorizontalOptions = LayoutOptions.FillAndExpand;
                removeButton.Style = FindStaticResource("OutlinedContentButton") as Style;
                removeButton.SetValue(AppMaterialContentButton.TextProperty, "Ukloni");
                footer.Children.Add(removeButton);

                var addButton = new AppMaterialContentButton();
                addButton.SetBinding(MaterialContentView.ClickedCommandProperty, nameof(QuestionnaireItemsSectionFooterViewModel.IncrementCommand));
                addButton.HorizontalOptions = LayoutOptions.FillAndExpand;
                addButton.Style = FindStaticResource("OutlinedContentButton") as Style;
                addButton.SetValue(AppMaterialContentButton.TextProperty, "Dodaj");
                footer.Children.Add(addButton);

                return footer;
            });
        }

        private DataTemplate CreateGroupTemplate()
        {
            return new DataTemplate(() =>
            {
                var scrollView = new ScrollView();
                // A headless layout has no native view of its own, which trims the native view
                // tree.
                CompressedLayout.SetIsHeadless(scrollView, true);

                var sections = new StackLayout
                {
                    Padding = new Thickness(15d)
                };
                BindableLayout.SetItemTemplateSelector(sections, FindStaticResource("ItemSectionTemplateSelector") as DataTemplateSelector);
                sections.SetBinding(BindableLayout.ItemsSourceProperty, nameof(QuestionnaireGroupViewModel.ItemSections));
                sections.Spacing = 10d;

                scrollView.Content = sections;
                return scrollView;
            });
        }

        private object FindStaticResource(string key)
        {
            // The nearest dictionary wins: a key defined on both this view and the application
            // resolves to this view's value.
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visualElement
                    && visualElement.Resources != null
                    && visualElement.Resources.TryGetValue(key, out object value))
                {
                    return value;
                }
            }

            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue(key, out object appValue))
            {
                return appValue;
            }

            // A missing key yields null, so the callers' as-casts assign null.
            return null;
        }
    }
}
