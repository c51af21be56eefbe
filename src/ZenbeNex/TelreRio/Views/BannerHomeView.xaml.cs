/*
 * Code-behind for a XAML view based on AppMaterialContentView; its constructor only loads the
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

using XamarinBackgroundKit.MarkupExtensions;
using XamarinBackgroundKit.Controls;

using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    public partial class BannerHomeView : AppMaterialContentView
    {
        public BannerHomeView()
        {
            // Builds the XAML-declared elements, so any code added later must come after this
            // call.
            InitializeComponent();
        }
    }
}
