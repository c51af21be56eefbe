/*
 * Builds, in code, the list-item template for one partner saving in SavingsView: an icon, a title,
 * an amount with currency and percentage, and a colored stripe, all inside a clickable ripple
 * view. Per-item values (IconUrl, Title, Value, ValueToSumPercentage, GradientEndColor,
 * IsSelected) bind to each item's own binding context. The toggle command and the currency are
 * read from this view's BindingContext through source: this. A click passes the item itself to
 * that command, and IsSelected drives a gray highlight.
 */
using FFImageLoading.Forms;
using System;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using XamarinBackgroundKit.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    public partial class SavingsView : AppContentView
    {
        /// <summary>
        /// The lambda runs for each cell the list creates, so every cell gets its own controls and
        /// bindings, while the source: this bindings all point back at this SavingsView instance.
        /// </summary>
        DataTemplate CreatePartnerSavingTemplate() => new DataTemplate(() =>
        {
            // The top margin of -1 shifts the separator up one unit. It is added to gridTapCell
            // before materialContentView, so the clickable view is drawn above it.
            var boxView = new BoxView()
            {
                Margin = new Thickness(0, -1, 0, 0),
                BackgroundColor = (Color)App.Current.Resources["AlternativeBackgroundColor"],
                Style = App.Current.Resources["HorizontalLineBoxView"] as Style,
                VerticalOptions = LayoutOptions.Start,
            };

            // A single-cell grid, so the separator and the clickable content overlap instead of
            // stacking.
            var gridTapCell = new Grid()
            {
                Children =
                {
                    boxView,
                }
            };

            var materialContentView = new AppMaterialContentView()
            {
                Margin = new Thickness(0, 4),
                XBKBackgroundColor = Color.Transparent,
                XBKIsRippleEnabled = true,
                Triggers =
                {
                    new DataTrigger(typeof(AppMaterialContentView))
                    {
                        // While the item's IsSelected matches the trigger value, the setter turns
                        // the background light gray. When it stops matching, the setter is undone
                        // and the transparent background returns.
                        Binding = new Binding("IsSelected"),
                        Value = "True",

                        Setters =
                        {
                            new Setter() { Property = AppMaterialContentView.XBKBackgroundColorProperty, Value = Color.FromHex("#EAEAEA")}
                        }
                    }
                },
            };
            // The cell's own context is the item, so the command is reached through the view's
            // BindingContext. The "." binding on the next line sends the item itself as the
            // command parameter.
            materialContentView.SetBinding(MaterialContentView.ClickedCommandProperty, new Binding("BindingContext.TogglePartnerSavingSelectedCommand", source: this));
            materialContentView.SetBinding(MaterialContentView.ClickedCommandParameterProperty, new Binding("."));
            // The ripple takes the item's GradientEndColor, passed through the app's ColorOpacity
            // resource converter with parameter 0.1.
            materialContentView.SetBinding(AppMaterialContentView.XBKRippleColorProperty, new Binding("GradientEndColor",
                converter: (IValueConverter)Application.Current.Resources["ColorOpacity"],
                converterParameter: 0.1));

            // Two equal star rows hold the title and the amount. The Auto column fits the 40-unit
            // icon, and the star column takes the rest. There is no right padding, so the stripe
            // can reach the edge.
            var contentGrid = new Grid()
            {
                Padding = new Thickness(5, 5, 0, 5),
                ColumnSpacing = 10,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                    new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                    new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                },
            };

            //icon
            var iconImage = new CachedImage()
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };
            iconImage.SetBinding(CachedImage.SourceProperty, "IconUrl");
            // Spanning both rows keeps the icon vertically centered beside the title and amount
            // lines.
            Grid.SetRowSpan(iconImage, 2);
            contentGrid.Children.Add(iconImage);

            var titleLabel = new Label()
            {
                FontSize = (double)Application.Current.Resources["SmallerTextSize"],
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };
            // The title goes in row 0, column 1, and EndAndExpand pushes it down toward the amount
            // row.
            titleLabel.SetBinding(Label.TextProperty, "Title");
            Grid.SetColumn(titleLabel, 1);
            contentGrid.Children.Add(titleLabel);

            var valueSpan = new Span();
            // N2 gives two decimals with group separators in the current culture; for example
            // 1234.5 shows as "1,234.50" under en-US.
            valueSpan.SetBinding(Span.TextProperty, new Binding("Value", stringFormat: "{0:N2}"));

            var currencySpan = new Span();
            // The currency comes from the view-level context, so every cell shows the same
            // currency text.
            currencySpan.SetBinding(Span.TextProperty, new Binding("BindingContext.AmountCurrency", source: this));

            var amountLabel = new Label()
            {
                FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                FontFamily = (string)Application.Current.Resources["AppBoldFont"],
                FontSize = (double)Application.Current.Resources["NormalTextSize"],
                LineBreakMode = LineBreakMode.TailTruncation,
                FormattedText = new FormattedString()
                {
                    Spans =
                    {
                        valueSpan,
                        new Span(){ Text = " " },
                        currencySpan,
                    }
                },
            };

            var percentageLabel = new Label()
            {
                FontSize = (double)Application.Current.Resources["SmallerTextSize"],
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Center
            };
            // The format adds a leading space and parentheses; for example 12.5 shows as "
            // (12.50%)".
            percentageLabel.SetBinding(Label.TextProperty, new Binding("ValueToSumPercentage", stringFormat: " ({0:N2}%)"));

            var amountStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,

                Children =
                {
                    amountLabel,
                    percentageLabel,
                }
            };
            // The amount and percentage sit in row 1, column 1, under the title.
            Grid.SetRow(amountStackLayout, 1);
            Grid.SetColumn(amountStackLayout, 1);
            contentGrid.Children.Add(amountStackLayout);

            // The stripe shares column 1 but is aligned to its right end. The -5 vertical margins
            // cancel the grid's 5-unit top and bottom padding, so it runs the full cell height.
            var colorBoxView = new BoxView()
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, -5, 0, -5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 5,
            };
            colorBoxView.SetBinding(VisualElement.BackgroundColorProperty, "GradientEndColor");
            Grid.SetRowSpan(colorBoxView, 2);
            Grid.SetColumn(colorBoxView, 1);
            contentGrid.Children.Add(colorBoxView);

            // The content grid becomes the ripple view's content, and the outer grid is the
            // template's root.
            materialContentView.Content = contentGrid;
            gridTapCell.Children.Add(materialContentView);

            return gridTapCell;
        });
    }
}
