/*
 * Builds, in code, the view for one balance item, with every value bound by path against the
 * item's binding context. Two alternative layouts share a root Grid: a centred single-amount grid,
 * and a two-column grid that adds a secondary amount on the right. Which one shows is decided by
 * binding each grid's IsVisible to SecondaryAmountCurrency, through the converters stored under
 * "StringIsNullOrEmpty" and "StringIsNotNullOrEmpty". A redeem-by date label goes below both, and
 * fonts, sizes and converters are looked up through FindTemplateResource.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views {
    public partial class AccountBalanceHomeView : ZenbeNex.TelreRio.Controls.AppMaterialContentView {
        /// <summary>
        /// Returns a fresh view tree on each call, so every item gets its own elements and
        /// bindings.
        /// </summary>
        View LoadDataTemplate () {
            // The three local factories are each called once per layout, because a Xamarin.Forms
            // element can have only one parent and so cannot be shared by both grids.
            CachedImage CreateIcon () {
                // The negative top margin lifts the 24×24 icon by 5 units, and the right margin
                // leaves a 10-unit gap before the amount.
                var icon = new CachedImage () {
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness (0d, -5d, 10d, 0d),
                    HeightRequest = 24d,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    WidthRequest = 24d
                };
                icon.SetBinding (CachedImage.SourceProperty, "IconUrl");
                return icon;
            }

            Label CreateAmountLabel () {
                var amount = new Label () {
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)FindTemplateResource ("AppBoldFont"),
                    FontSize = 28d,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // N2 gives two decimals with group separators in the current culture; in en-US,
                // 1234.5 is shown as "1,234.50".
                amount.SetBinding (Label.TextProperty, new Binding ("Amount", stringFormat: "{0:N2}"));
                amount.SetDynamicResource (Label.TextColorProperty, "StandardHighContrastColor");
                return amount;
            }

            Label CreateAmountCurrencyLabel () {
                // TranslationY moves the 14-size currency text 5 units down after layout, toward
                // the bottom of the 28-size amount beside it.
                var currency = new Label () {
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)FindTemplateResource ("AppBoldFont"),
                    FontSize = 14d,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TranslationY = 5d
                };
                currency.SetBinding (Label.TextProperty, "AmountCurrency");
                currency.SetDynamicResource (Label.TextColorProperty, "StandardHighContrastColor");
                return currency;
            }

            var singleAmountGrid = new Grid ();
            // Its counterpart, secondaryAmountGrid, binds the same path through the opposite-named
            // converter, so the two grids are meant to toggle against each other.
            singleAmountGrid.SetBinding (VisualElement.IsVisibleProperty,
                new Binding ("SecondaryAmountCurrency", converter: (IValueConverter)FindTemplateResource ("StringIsNullOrEmpty")));

            var title = new Label () {
                FontSize = (double)FindTemplateResource ("SmallerTextSize"),
                HorizontalOptions = LayoutOptions.Center
            };
            title.SetBinding (Label.TextProperty, "Title");
            title.SetDynamicResource (Label.TextColorProperty, "StandardHighContrastColor");
            // The grid has no rows or columns, so the title and amountStack share one cell, and
            // amountStack's 15-unit top margin is what places it below the title.
            singleAmountGrid.Children.Add (title);

            var amountStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness (0d, 15d, 0d, 0d)
            };
            // A headless layout gets no native view of its own, which lowers the view depth but
            // means it cannot draw a background or take gestures.
            CompressedLayout.SetIsHeadless (amountStack, true);
            amountStack.Children.Add (CreateIcon ());
            amountStack.Children.Add (CreateAmountLabel ());
            amountStack.Children.Add (CreateAmountCurrencyLabel ());
            singleAmountGrid.Children.Add (amountStack);

            // Column 0 sizes to the primary amount and column 1 takes the remaining width for the
            // secondary amount.
            var secondaryAmountGrid = new Grid () {
                ColumnDefinitions = {
                    new ColumnDefinition () {
                        Width = GridLength.Auto
                    },
                    new ColumnDefinition () {
                        Width = new GridLength (1, GridUnitType.Star)
                    }
                }
            };
            secondaryAmountGrid.SetBinding (VisualElement.IsVisibleProperty,
                new Binding ("SecondaryAmountCurrency", converter: (IValueConverter)FindTemplateResource ("StringIsNotNullOrEmpty")));

            var secondaryTitle = new Label () {
                FontSize = (double)FindTemplateResource ("SmallerTextSize"),
                HorizontalOptions = LayoutOptions.Start
            };
            // Spanning both columns lets the title start at the left edge above both amounts.
            Grid.SetColumnSpan (secondaryTitle, 2);
            secondaryTitle.SetBinding (Label.TextProperty, "Title");
            secondaryTitle.SetDynamicResource (Label.TextColorProperty, "StandardHighContrastColor");
            secondaryAmountGrid.Children.Add (secondaryTitle);

            var primaryStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness (0d, 15d, 0d, 0d)
            };
            CompressedLayout.SetIsHeadless (primaryStack, true);
            primaryStack.Children.Add (CreateIcon ());
            primaryStack.Children.Add (CreateAmountLabel ());
            primaryStack.Children.Add (CreateAmountCurrencyLabel ());
            // No column or row is set, so primaryStack sits in column 0 over the title, pushed
            // down by its top margin.
            secondaryAmountGrid.Children.Add (primaryStack);

            var secondaryStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness (0d, 15d, 30d, 0d)
            };
            // Placed in the star column and aligned End, with a 30-unit right margin keeping it
            // off the edge.
            Grid.SetColumn (secondaryStack, 1);
            CompressedLayout.SetIsHeadless (secondaryStack, true);

            var secondaryAmount = new Label () {
                FontSize = 22d,
                LineBreakMode = LineBreakMode.NoWrap
            };
            secondaryAmount.SetBinding (Label.TextProperty, new Binding ("SecondaryAmount", stringFormat: "{0:N2}"));
            secondaryAmount.SetDynamicResource (Label.TextColorProperty, "StandardHighContrastColor");
            secondaryStack.Children.Add (secondaryAmount);

            var secondaryCurrency = new Label () {
                FontSize = 12d,
                LineBreakMode = LineBreakMode.NoWrap,
                TranslationY = 5d
            };
            secondaryCurrency.SetBinding (Label.TextProperty, "SecondaryAmountCurrency");
            secondaryCurrency.SetDynamicResource (Label.TextColorProperty, "StandardHighContrastColor");
            secondaryStack.Children.Add (secondaryCurrency);
            secondaryAmountGrid.Children.Add (secondaryStack);

            // Both grids occupy the same cell, so only their visibility bindings keep them from
            // drawing over each other.
            var root = new Grid ();
            root.Children.Add (singleAmountGrid);
            root.Children.Add (secondaryAmountGrid);

            // The redeem-by date of an item that has one, in the account page's format.
            var redeemableBefore = new Label () {
                FontSize = (double)FindTemplateResource ("SmallerTextSize"),
                HorizontalOptions = LayoutOptions.Center
            };
            // The format gives a two-digit day, a two-digit month and a four-digit year, each
            // followed by a period.
            redeemableBefore.SetBinding (Label.TextProperty, new Binding ("RedeemableBefore", stringFormat: "{0:dd. MM. yyyy.}"));
            redeemableBefore.SetBinding (VisualElement.IsVisibleProperty,
                new Binding ("RedeemableBefore", converter: (IValueConverter)FindTemplateResource ("IsNotNull")));
            redeemableBefore.SetDynamicResource (Label.TextColorProperty, "StandardHighContrastColor");
            // Zero spacing keeps the date directly under the amounts.
            return new StackLayout () { Spacing = 0, Children = { root, redeemableBefore } };
        }

        /// <summary>
        /// Looks in this view's own Resources first, then falls back to the application's. The
        /// Application indexer throws KeyNotFoundException for an unknown key, and the callers'
        /// casts need the stored value to have exactly that type.
        /// </summary>
        object FindTemplateResource (string key) =>
            Resources.TryGetValue (key, out var value) ? value : Application.Current.Resources[key];
    }
}
