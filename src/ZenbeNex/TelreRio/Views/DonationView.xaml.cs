/*
 * Code-behind for a content view whose elements are all declared in its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZenbeNex.TelreRio.Extensions;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Services;

namespace ZenbeNex.TelreRio.Views
{
	public partial class DonationView : AppContentView
	{
		public DonationView()
		{
			// Builds the XAML-declared elements; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
