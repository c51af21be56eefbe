/*
 * Builds, in code, the visual tree for one filter chip: a rounded, bordered, ripple-enabled view
 * holding an optional image, an optional glyph and a title. Each element binds to properties of
 * its binding context (IsSelected, ImageUrl, Glyph, GlyphAccent, Title, ToggleIsSelectedCommand),
 * and paired data triggers swap background, border and text colors as IsSelected changes. Colors,
 * styles and converters are read by key from the application's resource dictionary while the tree
 * is built, so those keys must be present before LoadDataTemplate runs.
 */
namespace ZenbeNex.TelreRio.Views {
    using FFImageLoading.Forms;
    using ZenbeNex.TelreRio.Controls;
    using Xamarin.Forms;
    using XamarinBackgroundKit.Controls;
    
    
    public partial class OffersFiltersView : ContentView {
        
        private sealed partial class FilterItemTemplate {
            
            /// <summary>
            /// Each call builds a fresh element tree with its own bindings and triggers; nothing is
            /// cached or shared between chips.
            /// </summary>
            internal object LoadDataTemplate() {
                var chip = new AppMaterialContentView {
                    Margin = new Thickness(0, 0, 5, 5)
                };
                // The ripple color is read once here as a plain value, so a later change to the
                // resource does not reach chips already built.
                chip.SetValue(MaterialContentView.BackgroundProperty, new XamarinBackgroundKit.Controls.Background {
                    BorderWidth = 1,
                    IsRippleEnabled = true,
                    RippleColor = (Color)GetResource("StandardHighlightColor"),
                    CornerRadius = new CornerRadius(15)
                });
                // A tap runs the item's ToggleIsSelectedCommand; the resulting IsSelected change
                // is what drives the triggers below.
                chip.SetBinding(MaterialContentView.ClickedCommandProperty, new Binding("ToggleIsSelectedCommand"));
                chip.HeightRequest = 30;
                chip.HorizontalOptions = LayoutOptions.FillAndExpand;
                
                // One trigger covers false and another covers true; while IsSelected is neither,
                // for example before a binding context is set, no trigger applies and the chip
                // keeps its default colors.
                var chipUnselected = new DataTrigger(typeof(AppMaterialContentView)) {
                    Binding = new Binding("IsSelected"),
                    Value = false
                };
                chipUnselected.Setters.Add(new Setter {
                    Property = AppMaterialContentView.XBKBackgroundColorProperty,
                    Value = GetResource("ChipBackgroundColor")
                });
                chipUnselected.Setters.Add(new Setter {
                    Property = AppMaterialContentView.XBKBorderColorProperty,
                    Value = GetResource("ChipBorderColor")
                });
                chip.Triggers.Add(chipUnselected);
                
                var chipSelected = new DataTrigger(typeof(AppMaterialContentView)) {
                    Binding = new Binding("IsSelected"),
                    Value = true
                };
                chipSelected.Setters.Add(new Setter {
                    Property = AppMaterialContentView.XBKBackgroundColorProperty,
                    Value = GetResource("ChipSelectedBackgroundColor")
                });
                chipSelected.Setters.Add(new Setter {
                    Property = AppMaterialContentView.XBKBorderColorProperty,
                    Value = GetResource("ChipSelectedBorderColor")
                });
                chip.Triggers.Add(chipSelected);
                
                var stack = new StackLayout {
                    Padding = new Thickness(10, 5)
                };
                // On Android the stack is made headless, so it lays out its children without
                // adding a native view of its own.
                CompressedLayout.SetIsHeadless(stack, Device.RuntimePlatform == Device.Android);
                stack.Orientation = StackOrientation.Horizontal;
                stack.Spacing = 5;
                
                var image = new CachedImage {
                    HeightRequest = 15
                };
                // The image shows only while ImageUrl converts to true; visibility follows later
                // changes, but the source is OneTime, so a changed URL can show or hide the image
                // without reloading it.
                image.SetBinding(VisualElement.IsVisibleProperty, new Binding("ImageUrl", converter: (IValueConverter)GetResource("StringIsNotNullOrEmpty")));
                image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", BindingMode.OneTime));
                image.VerticalOptions = LayoutOptions.Center;
                image.WidthRequest = 15;
                stack.Children.Add(image);
                
                var glyph = new Label {
                    FontSize = 15,
                    HeightRequest = 15,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                glyph.SetBinding(VisualElement.IsVisibleProperty, new Binding("Glyph", converter: (IValueConverter)GetResource("StringIsNotNullOrEmpty")));
                glyph.Style = (Style)GetResource("GlyphLabel");
                // Glyph text and accent color are bound OneTime, while glyph visibility still
                // follows later Glyph changes.
                glyph.SetBinding(Label.TextProperty, new Binding("Glyph", BindingMode.OneTime));
                glyph.SetBinding(Label.TextColorProperty, new Binding("GlyphAccent", BindingMode.OneTime));
                glyph.VerticalTextAlignment = TextAlignment.Center;
                glyph.WidthRequest = 15;
                stack.Children.Add(glyph);
                
                var title = new Label {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                title.SetBinding(Label.TextProperty, new Binding("Title"));
                // The dynamic resource gives the title its starting color; the IsSelected triggers
                // below then apply fixed color values read while the tree is built.
                title.SetDynamicResource(Label.TextColorProperty, "ChipTextColor");
                title.VerticalOptions = LayoutOptions.Center;
                
                var titleUnselected = new DataTrigger(typeof(Label)) {
                    Binding = new Binding("IsSelected"),
                    Value = false
                };
                titleUnselected.Setters.Add(new Setter {
                    Property = Label.TextColorProperty,
                    Value = GetResource("ChipTextColor")
                });
                title.Triggers.Add(titleUnselected);
                
                var titleSelected = new DataTrigger(typeof(Label)) {
                    Binding = new Binding("IsSelected"),
                    Value = true
                };
                titleSelected.Setters.Add(new Setter {
                    Property = Label.TextColorProperty,
                    Value = GetResource("ChipSelectedTextColor")
                });
                title.Triggers.Add(titleSelected);
                stack.Children.Add(title);
                
                chip.Content = stack;
                return chip;
            }
            
            /// <summary>
            /// Only application-level resources are searched, so keys defined on a page or view are
            /// not found here.
            /// </summary>
            private static object GetResource(string key) {
                return Application.Current.Resources[key];
            }
        }
    }
}
