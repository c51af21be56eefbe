// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerPage: the camera is a device stand-in fed by SendScan.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// A camera page that scans while it is shown. With no camera, the screen stand-in or a test
    /// hands it the scanned text through SendScan.
    /// </summary>
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerPage), false);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>
        /// The camera reads a barcode holding text: while scanning, OnScanResult gets it. Returns
        /// false when the page was not scanning.
        /// </summary>
        public bool SendScan(string text, BarcodeFormat format = BarcodeFormat.CODE_128)
        {
            if (!IsScanning)
                return false;

            OnScanResult?.Invoke(new Result(text, null, null, format));
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
