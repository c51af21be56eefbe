/*
 * Builds the transactions screen in code rather than XAML: a three-row grid with a filters button
 * on top, a stack of overlapping views in the middle row, and an activity indicator at the bottom.
 * Every control is bound by property name to the view model, so the paths are resolved against
 * whatever binding context the view carries. Visibility in the middle row is driven by
 * TransactionsLoaded: the list shows when it is true, and the load button shows when it is false.
 */
using System;
using System.Globalization;
using ZenbeNex.TelreRio.Common;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Services;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class TransactionsListView : Controls.AppContentView
    {
        /// <summary>
        /// Replaces the view's Content with the finished grid as its last step.
        /// </summary>
        private void BuildLayout()
        {
            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(TransactionsListViewModel.IsRefreshing));
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(TransactionsListViewModel.RefreshCommand));

            var transactionsCollection = new CollectionView();
            transactionsCollection.SetBinding(ItemsView.ItemsSourceProperty, nameof(TransactionsListViewModel.Items));
            // The collection fires ItemTresholdReachedCommand once scrolling comes within
            // ItemTreshold items of the end, which lets the view model append the next page.
            transactionsCollection.SetBinding(ItemsView.RemainingItemsThresholdProperty, nameof(TransactionsListViewModel.ItemTreshold));
            transactionsCollection.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, nameof(TransactionsListViewModel.ItemTresholdReachedCommand));
            transactionsCollection.SetBinding(VisualElement.IsVisibleProperty, nameof(TransactionsListViewModel.TransactionsLoaded));
            refreshView.Content = transactionsCollection;

            var loadButton = new Button { Text = "Load transactions" };
            loadButton.SetBinding(Button.CommandProperty, nameof(TransactionsListViewModel.LoadTransactionsCommand));
            // The inverted converter makes this button the exact counterpart of the list's
            // visibility.
            loadButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(TransactionsListViewModel.TransactionsLoaded), converter: new InvertedBoolConverter()));

            var emptyLabel = new Label
            {
                Text = "No transactions.",
                HorizontalTextAlignment = TextAlignment.Center
            };
            emptyLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(TransactionsListViewModel.HasZeroItems));

            var filtersButton = new Button { Text = "Filters" };
            filtersButton.SetBinding(Button.CommandProperty, nameof(TransactionsListViewModel.FiltersNavigateCommand));

            var appendingIndicator = new ActivityIndicator();
            appendingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(TransactionsListViewModel.IsAppending));
            appendingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(TransactionsListViewModel.IsAppending));

            // The first and last rows size to their content, and the star row takes all the
            // remaining height for the list.
            var layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            layout.Children.Add(filtersButton, 0, 0);
            layout.Children.Add(refreshView, 0, 1);
            // These three children share cell (0, 1). Children added later are drawn on top of the
            // refresh view.
            layout.Children.Add(loadButton, 0, 1);
            layout.Children.Add(emptyLabel, 0, 1);
            layout.Children.Add(appendingIndicator, 0, 2);

            Content = layout;
        }

        private sealed class InvertedBoolConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Anything that is not a true bool maps to true. For example, false gives true,
                // true gives false, and null gives true.
                return !(value is bool flag && flag);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Applies the same inversion, so converting back undoes Convert for bool values.
                return !(value is bool flag && flag);
            }
        }
    }
}
