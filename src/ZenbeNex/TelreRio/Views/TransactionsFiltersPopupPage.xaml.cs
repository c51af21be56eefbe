/*
 * Popup page whose code only loads its XAML-defined content and adds no behavior of its own.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    public partial class TransactionsFiltersPopupPage : AppPopupPage
    {
        public TransactionsFiltersPopupPage()
        {
            InitializeComponent();
        }
    }
}
