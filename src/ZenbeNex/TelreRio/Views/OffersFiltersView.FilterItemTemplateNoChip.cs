/*
 * Builds the item template for the offers filter list, stacking an optional image, an optional
 * glyph and a title, with a tap anywhere on the stack running the bound item's toggle command.
 */
using Xamarin.Forms;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    public partial class OffersFiltersView
    {
        private static DataTemplate CreateFilterItemTemplate()
        {
            // Each call of this factory builds a fresh set of views and a fresh tap recognizer,
            // with bindings resolving against the item's BindingContext.
            return new DataTemplate(() =>
            {
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(FilterItemViewModel.ToggleIsSelectedCommand));

                var image = new Image();
                image.SetBinding(Image.SourceProperty, nameof(FilterItemViewModel.ImageUrl));
                // When ImageUrl is null the trigger hides the image, so an item without one leaves
                // no gap in the stack.
                image.Triggers.Add(new DataTrigger(typeof(Image))
                {
                    Binding = new Binding(nameof(FilterItemViewModel.ImageUrl), BindingMode.OneWay),
                    Value = null,
                    Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                });

                var glyph = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                glyph.SetBinding(Label.TextProperty, nameof(FilterItemViewModel.Glyph));
                // The glyph takes its colour from GlyphAccent, and the trigger below hides the
                // label when Glyph is null.
                glyph.SetBinding(Label.TextColorProperty, new Binding(nameof(FilterItemViewModel.GlyphAccent), BindingMode.OneWay));
                glyph.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(FilterItemViewModel.Glyph), BindingMode.OneWay),
                    Value = null,
                    Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                });

                var title = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center
                };
                title.SetBinding(Label.TextProperty, nameof(FilterItemViewModel.Title));

                var layout = new StackLayout
                {
                    Children = { image, glyph, title }
                };
                // The tap sits on the whole stack, so tapping the image, glyph or title all run
                // the toggle.
                layout.GestureRecognizers.Add(tap);
                return layout;
            });
        }
    }
}
