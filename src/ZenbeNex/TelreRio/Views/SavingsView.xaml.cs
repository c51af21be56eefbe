using Xamarin.Essentials;
using ZenbeNex.TelreRio.Pages;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    public partial class SavingsView : AppContentView
    {
        public SavingsView()
        {
            // InitializeComponent loads the XAML layout; named elements stay null until it has
            // run.
            InitializeComponent();
        }
    }
}
