/*
 * Code-behind for a XAML view built on AppMaterialContentView.
 */
using ZenbeNex.TelreRio.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
  public partial class AccountBalanceHomeView : AppMaterialContentView
  {
    public AccountBalanceHomeView()
    {
      // Loads the XAML-declared content; without it the view stays empty.
      InitializeComponent ();
    }
  }
}
