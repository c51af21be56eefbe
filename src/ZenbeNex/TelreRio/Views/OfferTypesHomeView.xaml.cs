/*
 * Code-behind for a StackLayout whose children are declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferTypesHomeView : StackLayout
    {
        public OfferTypesHomeView()
        {
            // Loads the XAML-declared children; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
