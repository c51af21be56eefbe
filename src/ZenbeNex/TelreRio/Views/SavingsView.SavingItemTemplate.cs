/*
 * Builds, in code, the visual for one savings entry: a three-column grid with an icon spanning
 * both rows, a title and percentage on the first row, and a progress bar beside a bold amount on
 * the second. Most bindings resolve against the item's own binding context, but the currency binds
 * to the BindingContext of an element named "savingsView", located through the name scopes of
 * parentValues. Font sizes and the bold font family come from resource dictionaries, searched
 * through parentValues first and then the application resources. parentValues must be assigned
 * before LoadDataTemplate runs, because both lookup helpers iterate it while the grid is built.
 */
using FFImageLoading.Forms;
using System.Collections.Generic;
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XamarinBackgroundKit.Controls;
using XamarinBackgroundKit.Shapes;

namespace ZenbeNex.TelreRio.Views
{
    /// <summary>
    /// SavingsView
    /// </summary>
    public partial class SavingsView : AppContentView
    {
        /// <summary>
        /// Load DataTemplate
        /// </summary>
        private sealed partial class SavingItemTemplate
        {
            /// <summary>
            /// Ancestor objects searched in array order by FindResource and FindByName; the first
            /// match wins, so nearer elements should come first.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                Grid grid = new Grid();
                grid.Padding = new Thickness(0.0, 10.0, 0.0, 0.0);
                CompressedLayout.SetIsHeadless(grid, false);
                grid.HorizontalOptions = LayoutOptions.Fill;
                grid.RowSpacing = 0.0;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Columns are the auto-sized icon, a star column for the title and progress bar,
                // and a fixed 130-unit column for percentage and amount.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130.0) });

                CachedImage icon = new CachedImage();
                Grid.SetRowSpan(icon, 2);
                icon.Aspect = Aspect.AspectFit;
                icon.HeightRequest = 40.0;
                icon.HorizontalOptions = LayoutOptions.Fill;
                icon.SetBinding(CachedImage.SourceProperty, new Binding("IconUrl"));
                icon.VerticalOptions = LayoutOptions.Fill;
                icon.WidthRequest = 40.0;
                grid.Children.Add(icon);

                Label titleLabel = new Label();
                Grid.SetColumn(titleLabel, 1);
                Grid.SetColumnSpan(titleLabel, 2);
                // The title spans columns 1 and 2, so this 70-unit right margin keeps it from
                // running into the end-aligned percentage text in column 2.
                titleLabel.Margin = new Thickness(0.0, 0.0, 70.0, 0.0);
                titleLabel.FontSize = (double)FindResource("SmallerTextSize");
                titleLabel.HorizontalOptions = LayoutOptions.Start;
                titleLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
                titleLabel.MaxLines = 1;
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(titleLabel);

                Label percentageLabel = new Label();
                Grid.SetColumn(percentageLabel, 2);
                percentageLabel.FontSize = (double)FindResource("SmallerTextSize");
                percentageLabel.HorizontalOptions = LayoutOptions.End;
                percentageLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
                percentageLabel.MaxLines = 1;
                // With an English culture, a value of 12.5 renders as " (12.50%)"; the leading
                // space separates it from the title.
                percentageLabel.SetBinding(Label.TextProperty, new Binding("ValueToSumPercentage", stringFormat: " ({0:N2}%)"));
                percentageLabel.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(percentageLabel);

                RelativeLayout progressLayout = new RelativeLayout();
                Grid.SetRow(progressLayout, 1);
                Grid.SetColumn(progressLayout, 1);
                CompressedLayout.SetIsHeadless(progressLayout, true);
                progressLayout.HeightRequest = 20.0;
                progressLayout.VerticalOptions = LayoutOptions.Center;

                AppMaterialShapeView track = new AppMaterialShapeView();
                // The track fills the whole layout and is added first, so the fill added after it
                // draws on top.
                RelativeLayout.SetHeightConstraint(track, Constraint.RelativeToParent(parent => parent.Height));
                RelativeLayout.SetWidthConstraint(track, Constraint.RelativeToParent(parent => parent.Width));
                // Each view gets its own RoundRect from CreateRoundRect, so the track and the fill
                // hold separate shape objects.
                track.SetValue(MaterialShapeView.ShapeProperty, CreateRoundRect());
                track.SetDynamicResource(AppMaterialShapeView.XBKBackgroundColorProperty, "AlternativeBackgroundColor");
                ((ICollection<View>)progressLayout.Children).Add(track);

                AppMaterialShapeView fill = new AppMaterialShapeView();
                RelativeLayout.SetHeightConstraint(fill, Constraint.RelativeToParent(parent => parent.Height));
                // The fill's width is not fixed; it comes from the item's RelativeWidthConstraint,
                // which decides how much of the track appears covered.
                fill.SetBinding(RelativeLayout.WidthConstraintProperty, new Binding("RelativeWidthConstraint"));
                fill.SetValue(MaterialShapeView.ShapeProperty, CreateRoundRect());
                // The bar colour follows the item's GradientEndColor, while the track colour is a
                // dynamic resource that updates when the resource changes.
                fill.SetBinding(AppMaterialShapeView.XBKBackgroundColorProperty, new Binding("GradientEndColor"));
                ((ICollection<View>)progressLayout.Children).Add(fill);
                grid.Children.Add(progressLayout);

                Label amountLabel = new Label();
                Grid.SetRow(amountLabel, 1);
                Grid.SetColumn(amountLabel, 2);
                amountLabel.FontAttributes = FontAttributes.Bold;
                amountLabel.FontFamily = (string)FindResource("AppBoldFont");
                amountLabel.FontSize = (double)FindResource("NormalTextSize");
                amountLabel.HorizontalOptions = LayoutOptions.End;
                amountLabel.LineBreakMode = LineBreakMode.TailTruncation;
                amountLabel.MaxLines = 1;
                amountLabel.VerticalOptions = LayoutOptions.Fill;
                amountLabel.VerticalTextAlignment = TextAlignment.Center;

                FormattedString amountText = new FormattedString();
                Span valueSpan = new Span();
                // Formats with two decimals, e.g. 1234.5 becomes "1,234.50" in an English culture.
                valueSpan.SetBinding(Span.TextProperty, new Binding("Value", stringFormat: "{0:N2}"));
                amountText.Spans.Add(valueSpan);
                // A literal space span separates the number from the currency text.
                amountText.Spans.Add(new Span { Text = " " });
                Span currencySpan = new Span();
                // The source element is looked up once, when the template is loaded; if no scope
                // holds "savingsView", FindByName throws and the template fails to build.
                currencySpan.SetBinding(Span.TextProperty, new Binding("BindingContext.AmountCurrency", source: FindByName("savingsView")));
                amountText.Spans.Add(currencySpan);
                amountLabel.FormattedText = amountText;
                grid.Children.Add(amountLabel);

                return grid;
            }

            /// <summary>
            /// Produces a rounded rectangle with a 5-unit corner radius for the progress bar
            /// shapes.
            /// </summary>
            private static RoundRect CreateRoundRect()
            {
                RoundRect shape = new RoundRect();
                shape.SetValue(RoundRect.CornerRadiusProperty, new CornerRadius(5.0));
                return shape;
            }

            /// <summary>
            /// Returns the first value for key in the Resources of the VisualElement entries of
            /// parentValues, then in Application.Current.Resources, and throws KeyNotFoundException
            /// if none has it. Callers cast the result to double or string, so a value of another
            /// type throws there.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    // Entries that are not VisualElements are skipped rather than failing the
                    // search.
                    VisualElement element = parent as VisualElement;
                    if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }

                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                {
                    return appValue;
                }

                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }

            /// <summary>
            /// Searches the name scope of each BindableObject in parentValues and returns the first
            /// non-null match; entries without a scope are skipped, and a complete miss throws
            /// KeyNotFoundException.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (object parent in parentValues)
                {
                    BindableObject bindable = parent as BindableObject;
                    INameScope scope = bindable == null ? null : NameScope.GetNameScope(bindable);
                    object found = scope?.FindByName(name);
                    if (found != null)
                    {
                        return found;
                    }
                }

                throw new KeyNotFoundException("Can not find the object referenced by " + name);
            }
        }
    }
}
