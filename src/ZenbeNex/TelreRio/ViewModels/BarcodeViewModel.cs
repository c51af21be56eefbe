/*
 * Holds a barcode's content, an optional text to show for it and its ZXing format, and reports
 * whether a label is shown, which is true only for CODE_128.
 */
namespace ZenbeNex.TelreRio.ViewModels
{
	public class BarcodeViewModel : BaseViewModel
	{
		#region Members

		private string _code;
		private string _displayCode;
		private ZXing.BarcodeFormat _barcodeFormat;

		#endregion Members

		#region Properties

		public string Code
		{
			get => _code;
			set => SetProperty(ref _code, value);
		}

		public string DisplayCode
		{
			// Falls back to Code while no separate display text is set, so assigning null brings
			// the fallback back.
			get => _displayCode ?? Code;
			set => SetProperty(ref _displayCode, value);
		}

		public ZXing.BarcodeFormat BarcodeFormat
		{
			get => _barcodeFormat;
			// ShowBarcodeLabel has no setter of its own, so this callback raises its change
			// notification when the format is set.
			set => SetProperty(ref _barcodeFormat, value, onChanged: () =>
			{
				OnPropertyChanged(nameof(ShowBarcodeLabel));
			});
		}

		public bool ShowBarcodeLabel => BarcodeFormat == ZXing.BarcodeFormat.CODE_128;

		#endregion Properties
	}
}
