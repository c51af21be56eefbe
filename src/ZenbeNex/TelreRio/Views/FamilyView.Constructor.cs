/*
 * Creates the family view, a content view whose layout is declared in XAML and compiled at build
 * time because of the XamlCompilation attribute.
 */
using Rg.Plugins.Popup.Services;

using ZenbeNex.TelreRio.Resources;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using XamarinBackgroundKit.MarkupExtensions;

using FFImageLoading;
using FFImageLoading.Forms;

using Plugin.FirebasePushNotification;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FamilyView : AppContentView
    {
		public FamilyView()
		{
			// Builds the controls declared in the XAML, so any named element is null until this
			// call returns.
			InitializeComponent();
		}
    }
}
