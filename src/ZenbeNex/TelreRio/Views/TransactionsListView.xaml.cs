using Xamarin.Forms;
using ZenbeNex.TelreRio.Models.Account;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.ViewTemplates;
using ZenbeNex.TelreRio.Controls;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class TransactionsListView : AppContentView
    {
        /// <summary>
        /// Partial class; the XAML markup file supplies the layout this constructor builds.
        /// </summary>
        public TransactionsListView()
        {
            // Builds the layout from markup; named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
