/*
 * Declares the sign-up page, whose compiled XAML supplies its content on top of a shared page
 * base.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class SignUpPage : AppContentPage
    {
        public SignUpPage() : base("signup", null, null)
        {
            // InitializeComponent builds the XAML-declared elements, so it must run before any
            // code uses them.
            InitializeComponent();
        }
    }
}
