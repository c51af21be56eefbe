/*
 * Builds each filter item's view: a stack of images, glyph labels and a title bound to a
 * FilterItemViewModel, where tapping anywhere in the stack runs that item's toggle command.
 */
using ZenbeNex.TelreRio.Common;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public partial class OffersFiltersView : ContentView
    {
        private static DataTemplate CreateFilterItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(FilterItemViewModel.ToggleIsSelectedCommand));
                // The "." path hands the bound view model itself to the command as its parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var image = new Image();
                image.SetBinding(Image.SourceProperty, nameof(FilterItemViewModel.ImageUrl));

                var fixedImage = new Image();
                // OneTime reads the URL once when the binding context is set, so later changes
                // reach only the image above.
                fixedImage.SetBinding(Image.SourceProperty, nameof(FilterItemViewModel.ImageUrl), BindingMode.OneTime);

                var glyph = new Label();
                glyph.SetBinding(Label.TextProperty, nameof(FilterItemViewModel.Glyph));

                var accentGlyph = new Label();
                accentGlyph.SetBinding(Label.TextProperty, nameof(FilterItemViewModel.Glyph), BindingMode.OneTime);
                // Text and colour are both read once, unlike the plain glyph label.
                accentGlyph.SetBinding(Label.TextColorProperty, nameof(FilterItemViewModel.GlyphAccent), BindingMode.OneTime);

                var title = new Label();
                title.SetBinding(Label.TextProperty, nameof(FilterItemViewModel.Title));

                var layout = new StackLayout
                {
                    Children = { image, fixedImage, glyph, accentGlyph, title }
                };
                // Attached to the stack, so taps on any child trigger it.
                layout.GestureRecognizers.Add(tap);
                return layout;
            });
        }
    }
}
