/*
 * A barcode scanner page that carries a set of scanned codes, created empty with each page so that
 * repeated values are held only once.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Common.Core
{
    public class CustomZXingScannerPage : ZXingScannerPage
    {
        public HashSet<string> ScannedQr { get; set; }
        public CustomZXingScannerPage(ZXing.Mobile.MobileBarcodeScanningOptions options = null, Xamarin.Forms.View customOverlay = null) : base(options, customOverlay)
        {
            ScannedQr = new HashSet<string>();
        }
    }

}
