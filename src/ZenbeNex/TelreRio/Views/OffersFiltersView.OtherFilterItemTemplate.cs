/*
 * Builds, in code, the view for one "other filter" chip in the offers filter view: a rounded,
 * ripple-enabled content view that holds a small image, a glyph and a title. The chip's
 * background, border and title colours switch with the item's IsSelected value. Clicking the chip
 * runs SelectOtherFilterCommand from the binding context of the element named "offersFiltersView"
 * and passes the item itself as the parameter. Resources and named references are found by walking
 * parentValues in order. parentValues must be assigned before LoadDataTemplate runs, because both
 * lookups enumerate it, and a missing key or name throws KeyNotFoundException.
 */
namespace ZenbeNex.TelreRio.Views
{
    using System.Collections.Generic;
    using FFImageLoading.Forms;
    using ZenbeNex.TelreRio.Controls;
    using Xamarin.Forms;
    using XamarinBackgroundKit.Controls;

    public partial class OffersFiltersView : Xamarin.Forms.ContentView
    {
        private sealed partial class OtherFilterItemTemplate
        {
            /// <summary>
            /// Ordered chain of parent objects searched from first to last, where the first match
            /// wins, so earlier entries shadow later ones.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var chipView = new AppMaterialContentView();
                chipView.Margin = new Thickness(0, 0, 5, 5);

                var chipBackground = new XamarinBackgroundKit.Controls.Background();
                chipBackground.SetValue(XamarinBackgroundKit.Controls.Background.BorderWidthProperty, 1.0);
                chipBackground.SetValue(XamarinBackgroundKit.Controls.Background.IsRippleEnabledProperty, true);
                chipBackground.SetValue(XamarinBackgroundKit.Controls.Background.RippleColorProperty, (Color)FindStaticResource("StandardHighlightColor"));
                chipBackground.SetValue(XamarinBackgroundKit.Controls.Background.CornerRadiusProperty, new CornerRadius(15));
                chipView.SetValue(MaterialContentView.BackgroundProperty, chipBackground);

                // The source is looked up once, when the chip is built. The path then goes into
                // that element's BindingContext rather than the chip's, so the command comes from
                // the view's context while the parameter set below is the chip's own data item.
                chipView.SetBinding(MaterialContentView.ClickedCommandProperty,
                    new Binding("BindingContext.SelectOtherFilterCommand", source: FindReference("offersFiltersView")));
                chipView.SetBinding(MaterialContentView.ClickedCommandParameterProperty, new Binding("."));
                chipView.HeightRequest = 30;
                chipView.HorizontalOptions = LayoutOptions.FillAndExpand;

                // One trigger for each state, and each sets both colours, so changing IsSelected
                // swaps the background and border colours as a pair.
                var chipUnselectedTrigger = new DataTrigger(typeof(AppMaterialContentView))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False"
                };
                chipUnselectedTrigger.Setters.Add(new Setter
                {
                    Property = AppMaterialContentView.XBKBackgroundColorProperty,
                    Value = FindStaticResource("ChipBackgroundColor")
                });
                chipUnselectedTrigger.Setters.Add(new Setter
                {
                    Property = AppMaterialContentView.XBKBorderColorProperty,
                    Value = FindStaticResource("ChipBorderColor")
                });
                chipView.Triggers.Add(chipUnselectedTrigger);

                var chipSelectedTrigger = new DataTrigger(typeof(AppMaterialContentView))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                chipSelectedTrigger.Setters.Add(new Setter
                {
                    Property = AppMaterialContentView.XBKBackgroundColorProperty,
                    Value = FindStaticResource("ChipSelectedBackgroundColor")
                });
                chipSelectedTrigger.Setters.Add(new Setter
                {
                    Property = AppMaterialContentView.XBKBorderColorProperty,
                    Value = FindStaticResource("ChipSelectedBorderColor")
                });
                chipView.Triggers.Add(chipSelectedTrigger);

                var stackLayout = new StackLayout
                {
                    Padding = new Thickness(10, 5)
                };
                // Makes the StackLayout headless only on Android. It sets no background or other
                // visual of its own, so nothing drawn is lost by removing it.
                CompressedLayout.SetIsHeadless(stackLayout, Device.RuntimePlatform == Device.Android);
                stackLayout.Orientation = StackOrientation.Horizontal;
                stackLayout.Spacing = 5;

                var image = new CachedImage
                {
                    HeightRequest = 15
                };
                // Visibility follows ImageUrl through the converter stored under
                // StringIsNotNullOrEmpty, in the default binding mode. The source below is
                // OneTime, so it is read only when the binding context is applied.
                image.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("ImageUrl", converter: (IValueConverter)FindStaticResource("StringIsNotNullOrEmpty")));
                image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", BindingMode.OneTime));
                image.VerticalOptions = LayoutOptions.Center;
                image.WidthRequest = 15;
                stackLayout.Children.Add(image);

                var glyphLabel = new Label
                {
                    FontSize = 15,
                    HeightRequest = 15,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                glyphLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Glyph", converter: (IValueConverter)FindStaticResource("StringIsNotNullOrEmpty")));
                // The style is assigned after FontSize and the other properties are set. Values
                // set directly on the label take precedence over style setters, so those values
                // stay in effect.
                glyphLabel.Style = (Style)FindStaticResource("GlyphLabel");
                glyphLabel.SetBinding(Label.TextProperty, new Binding("Glyph", BindingMode.OneTime));
                glyphLabel.SetBinding(Label.TextColorProperty, new Binding("GlyphAccent", BindingMode.OneTime));
                glyphLabel.VerticalTextAlignment = TextAlignment.Center;
                glyphLabel.WidthRequest = 15;
                stackLayout.Children.Add(glyphLabel);

                var titleLabel = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                // Sets the base text colour as a dynamic resource. The triggers below override it
                // while their condition matches. The unselected trigger reads the same key
                // statically, so while the trigger applies, its colour is the one found when the
                // chip was built.
                titleLabel.SetDynamicResource(Label.TextColorProperty, "ChipTextColor");
                titleLabel.VerticalOptions = LayoutOptions.Center;

                var titleUnselectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False"
                };
                titleUnselectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = FindStaticResource("ChipTextColor")
                });
                titleLabel.Triggers.Add(titleUnselectedTrigger);

                var titleSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                titleSelectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = FindStaticResource("ChipSelectedTextColor")
                });
                titleLabel.Triggers.Add(titleSelectedTrigger);
                stackLayout.Children.Add(titleLabel);

                chipView.Content = stackLayout;
                return chipView;
            }

            /// <summary>
            /// For each parent, a VisualElement gives its own Resources and an Application gives
            /// its Resources, while any other type is skipped. Application.Current is checked only
            /// after the whole chain. For example, a key defined both on a parent element and in
            /// the application resolves to the element's value.
            /// </summary>
            private object FindStaticResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    ResourceDictionary resources = parent is VisualElement element
                        ? element.Resources
                        : (parent as Application)?.Resources;
                    if (resources != null && resources.TryGetValue(key, out object value))
                        return value;
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                    return applicationValue;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Asks each Element in parentValues to find the name in its name scope and returns the
            /// first non-null result. Unlike FindStaticResource, it has no application fallback, so
            /// if no parent knows the name it throws.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is Element element)
                    {
                        object found = element.FindByName<object>(name);
                        if (found != null)
                            return found;
                    }
                }

                throw new KeyNotFoundException($"Can not find the object referenced by {name}");
            }
        }
    }
}
