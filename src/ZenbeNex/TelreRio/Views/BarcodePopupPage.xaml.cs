/*
 * Shows a barcode popup at full screen brightness with the display kept awake. The constructor
 * saves the current brightness before raising it, and OnDisappearing restores it and lets the
 * screen sleep again.
 */
using Rg.Plugins.Popup.Services;

using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Extensions;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Services;
using ZenbeNex.TelreRio.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
	public partial class BarcodePopupPage : AppPopupPage
	{
		private readonly IScreenBrightnessService _screenBrightnessService = DependencyService.Resolve<IScreenBrightnessService>();
		private readonly float _initialScreenBrightness;
		
		public BarcodePopupPage(BarcodeViewModel viewModel)
		{
			// Read before SetBrightness(1) so the saved value is the user's level; reversing the
			// order would restore full brightness on close.
			_initialScreenBrightness = _screenBrightnessService.GetBrightness();
			_screenBrightnessService.SetBrightness(1);

			InitializeComponent();

			BindingContext = viewModel;

			DeviceDisplay.KeepScreenOn = true;

			// Only QR codes reset containerView to no rotation and normal scale; other formats
			// keep its existing values.
			if (viewModel.BarcodeFormat == ZXing.BarcodeFormat.QR_CODE)
			{
				containerView.Rotation = 0;
				containerView.Scale = 1;
			}
		}

		private async void CloseButton_Clicked(object sender, System.EventArgs e)
		{
			await NavigationHelper.PopupNavigation.TryPopAsync<BarcodePopupPage>(true);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			_screenBrightnessService.SetBrightness(_initialScreenBrightness);
			DeviceDisplay.KeepScreenOn = false;
		}
	}
}
