namespace ZenbeNex.TelreRio.Views
{
    using ZenbeNex.TelreRio.Controls;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InStoreView : AppContentView
    {
    }
}
