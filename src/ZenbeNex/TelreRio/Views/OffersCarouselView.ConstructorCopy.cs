/*
 * Constructs the offers carousel content view from its compiled XAML markup.
 */
using System.Dynamic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffersCarouselView : ContentView
    {
        public OffersCarouselView()
        {
            // Named XAML elements are unset until this call returns.
            InitializeComponent();
        }
    }
}
