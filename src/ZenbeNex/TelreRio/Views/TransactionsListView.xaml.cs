/*
 * Loads the XAML layout, then gives the transactions list a template whose rows come from
 * CreateTransactionCell.
 */
using Xamarin.Forms;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Controls;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class TransactionsListView : AppContentView
    {
        public TransactionsListView()
        {
            // Must run first: it creates transactionsList, which the next statement configures.
            InitializeComponent();

            // A row per transaction: date, partner and reward.
            transactionsList.ItemTemplate = new DataTemplate(CreateTransactionCell);
        }
    }
}
