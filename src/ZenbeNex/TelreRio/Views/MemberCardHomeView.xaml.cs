/*
 * Code-behind for a content view deriving from AppContentView, whose XAML is compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberCardHomeView : AppContentView
    {
        public MemberCardHomeView()
        {
            // Builds the XAML-declared children, so none exist before this call.
            InitializeComponent();
        }
    }
}
