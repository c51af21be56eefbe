/*
 * Same pattern as the account page, keyed "administration"; InitializeComponent builds the
 * XAML-defined controls.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views;

public partial class AdministrationPage : AppContentPage
{
	public AdministrationPage() : base("administration", null, null)
	{
		InitializeComponent();
	}
}
