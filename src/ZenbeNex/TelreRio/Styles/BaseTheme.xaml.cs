/*
 * Resource dictionary that is filled from its paired XAML markup when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Styles
{
    public partial class BaseTheme : ResourceDictionary
    {
        public BaseTheme()
        {
            InitializeComponent();
        }
    }
}
