/*
 * Builds the row template for a transaction list: each item becomes a Frame holding a two-column
 * grid, with creation time and partner name stacked on the left and the formatted reward on the
 * right.
 */
using Xamarin.Forms;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    /// <summary>
    /// Transactions list view.
    /// </summary>
    public sealed partial class TransactionsListView : AppContentView
    {
        private static DataTemplate CreateTransactionTemplate()
        {
            // The lambda runs each time the template creates content, so every row gets its own
            // fresh views bound to its item.
            return new DataTemplate(() =>
            {
                var row = new Frame();
                // The path "." binds the frame's context to the item itself.
                row.SetBinding(BindingContextProperty, ".");

                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                grid.SetBinding(BindingContextProperty, ".");

                var info = new StackLayout();

                var created = new Label();
                created.SetBinding(Label.TextProperty, nameof(TransactionViewModel.Created));
                info.Children.Add(created);

                var partnerName = new Label();
                partnerName.SetBinding(Label.TextProperty, nameof(TransactionViewModel.PartnerName));
                info.Children.Add(partnerName);

                // Column 0 is star width, so the info stack takes the remaining space while column
                // 1 sizes to the reward text.
                grid.Children.Add(info, 0, 0);

                // Vertical centering keeps the one-line reward at mid-height beside the two
                // stacked labels.
                var reward = new Label { VerticalOptions = LayoutOptions.Center };
                reward.SetBinding(Label.TextProperty, nameof(TransactionViewModel.RewardFormatted));
                grid.Children.Add(reward, 1, 0);

                row.Content = grid;
                return row;
            });
        }
    }
}
