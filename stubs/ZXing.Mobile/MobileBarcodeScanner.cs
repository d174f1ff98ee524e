// Stand-in for ZXing.Net.Mobile's MobileBarcodeScanner and MobileBarcodeScanningOptions. There is no camera: the picture that
// the camera would take is an image file, loaded in grey by the StbImageSharp package and decoded by the ZXing.Net package.
//
// Hook for a host (the text screen, tests): set MobileBarcodeScanner.NextImagePath to the path of an image that StbImageSharp
// reads (PNG, JPEG, BMP, GIF, TGA, PSD, HDR) before the scan; Scan takes the path (and clears it), decodes the image and returns
// the code found, or null when no path was given, the file can't be read or it holds no code. An image that holds nothing but a
// code, as a generator draws it, is read as well.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using StbImageSharp;
using ZXing.Common;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }

    public class MobileBarcodeScanner
    {
        static readonly object gate = new object();
        static string nextImagePath;

        // The image the next Scan reads (see the top of this file).
        public static string NextImagePath
        {
            get { lock (gate) return nextImagePath; }
            set { lock (gate) nextImagePath = value; }
        }

        public static void Initialize(Android.App.Application app) { }

        public static void Uninitialize(Android.App.Application app) { }

        public bool UseCustomOverlay { get; set; }

        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            string path;
            lock (gate)
            {
                path = nextImagePath;
                nextImagePath = null;
            }
            if (string.IsNullOrEmpty(path))
                return Task.FromResult<Result>(null);
            var formats = options?.PossibleFormats;
            return Task.Run(() => Decode(path, formats));
        }

        static Result Decode(string path, List<BarcodeFormat> formats)
        {
            ImageResult image;
            try
            {
                using (var file = File.OpenRead(path))
                    image = ImageResult.FromStream(file, ColorComponents.Grey);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                Console.Error.WriteLine($"[scanner] {path}: {e.Message}");
                return null;
            }
            var source = new RGBLuminanceSource(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.Gray8);
            var hints = new Dictionary<DecodeHintType, object> { [DecodeHintType.TRY_HARDER] = true };
            if (formats != null && formats.Count > 0)
                hints[DecodeHintType.POSSIBLE_FORMATS] = formats;
            var bitmap = new BinaryBitmap(new HybridBinarizer(source));
            var result = new MultiFormatReader().decode(bitmap, hints);
            if (result != null)
                return result;
            // ZXing's search for the finder patterns misses a few flawless, drawn codes (as a camera, which reads frame after
            // frame, would not): such an image is read once more as a pure code.
            hints[DecodeHintType.PURE_BARCODE] = true;
            return new MultiFormatReader().decode(bitmap, hints);
        }
    }
}
