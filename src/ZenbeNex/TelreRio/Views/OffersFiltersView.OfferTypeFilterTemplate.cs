/*
 * Builds in code the item view for an offer type filter: a rounded, rippling material view whose
 * label shows the item's glyph and name, whose background switches on the item's IsSelected, and
 * whose click runs the filters view's selection command. Each call to LoadDataTemplate creates a
 * new view. Bindings without an explicit source resolve against each item's BindingContext. The
 * command binding instead takes its source from FindByName, which searches the name scopes of the
 * objects in parentValues, so parentValues must be filled before LoadDataTemplate runs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Services;
using XamarinBackgroundKit.Controls;
using XamarinBackgroundKit.MarkupExtensions;

namespace ZenbeNex.TelreRio.Views
{
    public partial class OffersFiltersView : ContentView
    {
        private sealed partial class OfferTypeFilterTemplate
        {
            /// <summary>
            /// Objects searched in order by FindByName; when null, the lookup returns null and the
            /// command binding is created with a null source.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Creates the view for an offer type filter
            /// </summary>
            internal object LoadDataTemplate()
            {
                var background = new BgProviderExtension()
                {
                    IsRippleEnabled = true,
                    RippleColor = (Color)Xamarin.Forms.Application.Current.Resources["StandardHighlightColor"],
                    CornerRadius = (CornerRadius)new CornerRadiusTypeConverter().ConvertFromInvariantString("15"),
                };

                var glyphSpan = new Span()
                {
                    FontSize = 15,
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["GlyphLabel"],
                    TextColor = Color.White
                };
                // No source is given, so this resolves against the item set as BindingContext,
                // which must expose Config with Glyph, Name and AccentColor.
                glyphSpan.SetBinding(Span.TextProperty, "Config.Glyph");

                var nameSpan = new Span()
                {
                    FontSize = 14,
                    TextColor = Color.White
                };
                nameSpan.SetBinding(Span.TextProperty, "Config.Name");

                // The bottom margin spaces stacked items by 5 units, and the label inside is
                // shifted down 2 units on Android only.
                var view = new AppMaterialContentView()
                {
                    Margin = new Thickness(0, 0, 0, 5),
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Triggers =
                    {
                        new DataTrigger(typeof(AppMaterialContentView))
                        {
                            // The two triggers cover both states: unselected uses a fixed color,
                            // and selected uses the item's Config.AccentColor.
                            Binding = new Binding("IsSelected"),
                            Value = "False",
                            Setters =
                            {
                                new Setter() { Property = AppMaterialContentView.XBKBackgroundColorProperty, Value = Color.FromHex("#AEAEAE") },
                            }
                        },
                        new DataTrigger(typeof(AppMaterialContentView))
                        {
                            Binding = new Binding("IsSelected"),
                            Value = "True",
                            Setters =
                            {
                                new Setter() { Property = AppMaterialContentView.XBKBackgroundColorProperty, Value = new Binding("Config.AccentColor") },
                            }
                        }
                    },

                    Content = new Label()
                    {
                        Padding = new Thickness(10, 0),
                        LineBreakMode = LineBreakMode.TailTruncation,
                        TranslationY = Device.RuntimePlatform == Device.Android ? 2 : 0,
                        VerticalOptions = LayoutOptions.Center,
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                glyphSpan,
                                new Span { Text = " " },
                                nameSpan
                            }
                        }
                    }
                };

                // ProvideValue is called with a null service provider.
                view.SetValue(MaterialContentView.BackgroundProperty,
                    ((IMarkupExtension<XamarinBackgroundKit.Controls.Background>)background).ProvideValue(null));
                // The path starts at the named element's BindingContext, so the command comes from
                // the filters view's view model, not from the item.
                view.SetBinding(MaterialContentView.ClickedCommandProperty,
                    new Binding("BindingContext.SelectOfferTypeCommand", source: FindByName("offersFiltersView")));
                // "." passes the item itself, so the command knows which offer type was clicked.
                view.SetBinding(MaterialContentView.ClickedCommandParameterProperty, new Binding("."));

                return view;
            }

            /// <summary>
            /// Returns the first match in parentValues order, or null when there is no match or no
            /// parent has a name scope.
            /// </summary>
            object FindByName(string name)
            {
                if (parentValues == null)
                    return null;

                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        // Parents without a name scope give null through ?. and are skipped.
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }
    }
}
