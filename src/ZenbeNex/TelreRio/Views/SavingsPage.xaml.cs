/*
 * Page that passes "savings" and two nulls to its base, then loads its compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SavingsPage
	{
		public SavingsPage()
            : base("savings", null, null)
        {
			// Runs after the base constructor, so base setup finishes before XAML loads.
			InitializeComponent();
		}
	}
}
