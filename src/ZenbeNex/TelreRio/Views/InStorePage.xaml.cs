/*
 * Code-behind for a page that hands the key "in_store" to its AppContentPage base constructor,
 * then loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;

namespace ZenbeNex.TelreRio.Views
{
    public partial class InStorePage : AppContentPage
    {
        public InStorePage() : base("in_store")
        {
            InitializeComponent();
        }
    }
}
