/*
 * Constructs a Xamarin.Forms view whose layout comes from the XAML loaded by InitializeComponent.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public partial class PrizeGamesListView : Controls.AppContentView
    {
        public PrizeGamesListView()
        {
            InitializeComponent();
        }
    }
}
