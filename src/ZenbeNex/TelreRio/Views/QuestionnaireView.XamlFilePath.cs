using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Services.Domain;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlFilePath(@"Views\Shared\QuestionnaireView.xaml")]
    public sealed partial class QuestionnaireView : ContentView
    {
    }
}
