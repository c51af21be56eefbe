/*
 * Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FamilyPage : AppContentPage
    {
        public FamilyPage() : base("family", null, null)
        {
            // Builds the XAML-declared controls, so they are unavailable before this call.
            InitializeComponent();
        }
    }
}
