// Stands in for ZXing.Net.Mobile.Forms' scanner page: the camera is replaced by an Entry where the user
// types the scanned text; the Scan button raises OnScanResult with it while the page is scanning.
using Xamarin.Forms;

namespace ZXing.Mobile
{
	public class MobileBarcodeScanningOptions { }
}

namespace ZXing.Net.Mobile.Forms
{
	public delegate void ScanResultDelegate(Result result);

	public class ZXingScannerPage : ContentPage
	{
		private readonly Entry _entry = new Entry { Placeholder = "Scanned text" };

		public event ScanResultDelegate OnScanResult;

		/// <summary>On while the page is shown.</summary>
		public bool IsScanning { get; set; }

		public ZXingScannerPage(ZXing.Mobile.MobileBarcodeScanningOptions options = null, View customOverlay = null)
		{
			var scan = new Button { Text = "Scan" };
			scan.Clicked += (s, e) =>
			{
				if (IsScanning && !string.IsNullOrEmpty(_entry.Text))
					OnScanResult?.Invoke(new Result(_entry.Text, System.Text.Encoding.UTF8.GetBytes(_entry.Text), null, BarcodeFormat.QR_CODE));
			};
			var layout = new StackLayout { Children = { _entry, scan } };
			if (customOverlay != null)
				layout.Children.Add(customOverlay);
			Content = layout;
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
