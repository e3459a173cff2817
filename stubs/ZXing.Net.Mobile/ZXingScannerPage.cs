// Stand-in for the ZXing.Net.Mobile package, which NuGet doesn't serve: the scanner page and the
// phone camera behind it. When scanning starts the camera picks a resolution through the options'
// CameraResolutionSelector; each frame fed to it is decoded with ZXing.Net, limited to the
// options' PossibleFormats, and a decoded barcode is raised as OnScanResult while scanning.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(
            nameof(IsScanning), typeof(bool), typeof(ZXingScannerPage), false,
            propertyChanged: (b, o, n) => { if ((bool)n) ((ZXingScannerPage)b).StartCamera(); });

        readonly MobileBarcodeScanningOptions options;

        public ZXingScannerPage(MobileBarcodeScanningOptions options)
        {
            this.options = options ?? new MobileBarcodeScanningOptions();
        }

        public event ScanResultDelegate OnScanResult;

        /// <summary>The resolutions this phone's camera offers (width x height, landscape sensor order).</summary>
        public static IReadOnlyList<CameraResolution> AvailableResolutions { get; } = new[]
        {
            new CameraResolution { Width = 640, Height = 480 },
            new CameraResolution { Width = 1280, Height = 720 },
            new CameraResolution { Width = 1440, Height = 1080 },
            new CameraResolution { Width = 1920, Height = 1080 },
            new CameraResolution { Width = 1920, Height = 1440 },
            new CameraResolution { Width = 2340, Height = 1080 },
            new CameraResolution { Width = 3264, Height = 2448 },
        };

        /// <summary>What the options' selector chose when scanning last started; null means the camera's default.</summary>
        public CameraResolution SelectedResolution { get; private set; }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>The camera focuses; nothing to do without one.</summary>
        public void AutoFocus() { }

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

        /// <summary>
        /// Feeds one camera frame of packed pixels (e.g. ZXing's BarcodeWriterPixelData output, BGRA32).
        /// Returns what was decoded and raised, or null.
        /// </summary>
        public Result FeedFrame(byte[] pixels, int width, int height,
            RGBLuminanceSource.BitmapFormat format = RGBLuminanceSource.BitmapFormat.BGRA32) =>
            FeedFrame(new RGBLuminanceSource(pixels, width, height, format));

        /// <summary>Feeds one camera frame. Returns what was decoded and raised, or null.</summary>
        public Result FeedFrame(LuminanceSource frame)
        {
            if (frame == null)
                throw new ArgumentNullException(nameof(frame));
            if (!IsScanning)
                return null;
            var formats = SingleFormats(options.PossibleFormats);
            var reader = new BarcodeReaderGeneric();
            reader.Options.PossibleFormats = formats;
            var result = reader.Decode(frame);
            if (result == null || (formats != null && !formats.Contains(result.BarcodeFormat)) || !IsScanning)
                return null;
            OnScanResult?.Invoke(result);
            return result;
        }

        void StartCamera()
        {
            var resolutions = AvailableResolutions.ToList();
            SelectedResolution = options.CameraResolutionSelector?.Invoke(resolutions);
        }

        // Group values such as All_1D stand for several formats; the reader wants single ones.
        static List<BarcodeFormat> SingleFormats(List<BarcodeFormat> possible)
        {
            if (possible == null || possible.Count == 0)
                return null;
            var all = possible.Aggregate(0, (bits, f) => bits | (int)f);
            return Enum.GetValues(typeof(BarcodeFormat)).Cast<BarcodeFormat>()
                .Where(f => ((int)f & ((int)f - 1)) == 0 && ((int)f & all) != 0)
                .ToList();
        }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public CameraResolutionPreset CameraResolutionPreset { get; set; }
        public Func<List<CameraResolution>, CameraResolution> CameraResolutionSelector { get; set; }
    }

    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public override string ToString() => $"{Width}x{Height}";
    }

    public enum CameraResolutionPreset
    {
        Unknown,
    }
}
