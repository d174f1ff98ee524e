/*
 * Scans a QR code with the ZXing mobile scanner's default overlay and returns its text, and is
 * registered as the Xamarin.Forms dependency for IBarCodeScanner. The scanner is initialized
 * against the app instance before each scan and uninitialized in finally, so each call pairs the
 * two whether the scan succeeds or fails.
 */
using NorroTec.Core.Base;
using System;
using System.Threading.Tasks;
using ZXing;
using ZXing.Mobile;
using MobileBarcodeScanner = ZXing.Mobile.MobileBarcodeScanner;

[assembly: Xamarin.Forms.Dependency(typeof(NorroTec.Core.Droid.Base.BarCodeScanner))]
namespace NorroTec.Core.Droid.Base
{
    public class BarCodeScanner : IBarCodeScanner
    {
        public BarCodeScanner()
        {
        }

        public async Task<string> Scan()
        {
            try
            {
                MobileBarcodeScanner.Initialize(App.Instance);


                MobileBarcodeScanner scanner = new ZXing.Mobile.MobileBarcodeScanner();
                scanner.UseCustomOverlay = false;


                var options = new ZXing.Mobile.MobileBarcodeScanningOptions();
                options.PossibleFormats.Add(BarcodeFormat.QR_CODE);

                var result = await scanner.Scan(options);
                // A dismissed scan or empty text yields null, and the catch below turns any
                // failure into null too, so callers only need to test for null.
                return result is not null && !string.IsNullOrEmpty(result.Text) ? result.Text : null;
            }
            catch (Exception err)
            {
                return null;
            }
            finally
            {
                MobileBarcodeScanner.Uninitialize(App.Instance);
            }
        }
    }
}
