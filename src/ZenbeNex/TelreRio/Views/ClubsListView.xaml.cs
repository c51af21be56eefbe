/*
 * Declares a view whose layout is defined in compiled XAML, adding no behavior beyond its base
 * content view.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubsListView : Controls.AppContentView
    {
        public ClubsListView()
        {
            // Builds the XAML-declared children; named elements stay unset until this call
            // returns.
            InitializeComponent();
        }
    }
}
