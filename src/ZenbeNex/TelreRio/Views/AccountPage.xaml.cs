/*
 * Account page: passes "account" and two nulls to its base, then loads its XAML layout.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views;

public sealed partial class AccountPage : AppContentPage
{
	public AccountPage() : base("account", null, null)
	{
		InitializeComponent();
	}
}
