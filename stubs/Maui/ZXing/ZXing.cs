// Stand-in for ZXing.Net.Maui: the camera barcode reader. The phone "scans" by calling the host method Scan(text)
// on the reader view shown, which raises BarcodesDetected with that text.
using Microsoft.Maui.Controls;

namespace ZXing.Net.Maui
{
    [Flags]
    public enum BarcodeFormats { OneDimensional = 1, TwoDimensional = 2, All = OneDimensional | TwoDimensional }

    public class BarcodeReaderOptions
    {
        public BarcodeFormats Formats { get; set; } = BarcodeFormats.All;
        public bool AutoRotate { get; set; }
        public bool Multiple { get; set; }
    }

    public class BarcodeResult
    {
        public BarcodeResult(string value) { Value = value; }

        public string Value { get; }
    }

    public class BarcodeDetectionEventArgs : EventArgs
    {
        public BarcodeDetectionEventArgs(BarcodeResult[] results) { Results = results; }

        public BarcodeResult[] Results { get; }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public class CameraBarcodeReaderView : View
    {
        public BarcodeReaderOptions Options { get; set; } = new();

        public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

        public void AutoFocus() { }

        /// <summary>Host method: the camera reads a barcode holding <paramref name="text"/>.</summary>
        public void Scan(string text) => BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(new[] { new BarcodeResult(text) }));
    }
}
