/*
 * Builds the item template for the savings view's year buttons. Each button binds to one year
 * item, sends that item's Year to the select-year command, and switches to a filled style without
 * ripple while the item is selected. Sizes and styles come from resources, looked up on the view
 * first and then app-wide.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using XamarinBackgroundKit.Controls;

namespace ZenbeNex.TelreRio.Views
{
    public partial class SavingsView : AppContentView
    {
        private DataTemplate CreateYearButtonTemplate()
        {
            return new DataTemplate(() =>
            {
                var button = new AppMaterialContentButton();

                // The button's own binding context is the year item, so the command is read from
                // savingsView's binding context instead.
                button.SetBinding(MaterialContentView.ClickedCommandProperty,
                                  new Binding("BindingContext.SelectYearCommand", source: savingsView));
                button.SetBinding(MaterialContentView.ClickedCommandParameterProperty,
                                  new Binding(nameof(AnalyticYearViewModel.Year)));

                // Platforms other than Android and iOS keep the default zero padding.
                Thickness contentPadding = default;
                if (Device.RuntimePlatform == Device.Android)
                    contentPadding = new Thickness(10, 2.5, 10, 0);
                else if (Device.RuntimePlatform == Device.iOS)
                    contentPadding = new Thickness(10, 0);
                button.ContentPadding = contentPadding;

                button.FontSize = (double)GetStaticResource("NormalTextSize");
                button.HorizontalOptions = LayoutOptions.FillAndExpand;
                button.Style = (Style)GetStaticResource("OutlinedContentButton");

                // The format appends a dot, so a Year of 5 is shown as "5.".
                button.SetBinding(AppMaterialContentButton.TextProperty,
                                  new Binding(nameof(AnalyticYearViewModel.Year), stringFormat: "{0}."));

                // When IsSelected turns false, the trigger's setters are undone, which restores
                // ripple and the outlined style.
                var selectedTrigger = new DataTrigger(typeof(AppMaterialContentButton))
                {
                    Binding = new Binding(nameof(AnalyticYearViewModel.IsSelected)),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = AppMaterialContentView.XBKIsRippleEnabledProperty,
                    Value = false
                });
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.StyleProperty,
                    Value = GetStaticResource("PrimaryContentButton")
                });
                button.Triggers.Add(selectedTrigger);

                return button;
            });
        }

        private object GetStaticResource(string key)
        {
            // Resources on this view take priority over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
