/*
 * Constructs the in-store view, taking its layout from XAML markup.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    public partial class InStoreView : Controls.AppContentView
    {
        public InStoreView()
        {
            // Loads the XAML, so declared elements exist before any code uses them.
            InitializeComponent();
        }
    }
}
