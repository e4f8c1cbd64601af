// Stand-in for ZXing.Net.Mobile.Forms: ZXingScannerView, the view showing the device camera and reading
// the codes it sees. There is no camera here: the text of the code in front of it is CodeSeenByCamera,
// from the setting PRIVARO_SCAN_CODE or set by a test. The result is a ZXing.Result of ZXing.Net.
using System;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (bindable, oldValue, newValue) => ((ZXingScannerView)bindable).LookAtCamera());

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true,
                propertyChanged: (bindable, oldValue, newValue) => ((ZXingScannerView)bindable).LookAtCamera());

        public static readonly BindableProperty ResultProperty =
            BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.OneWayToSource);

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        private bool lookPending;

        /// <summary>
        /// The text of the code in front of the camera; null or empty: none. Starts as the setting
        /// PRIVARO_SCAN_CODE.
        /// </summary>
        public static string CodeSeenByCamera { get; set; } = Environment.GetEnvironmentVariable("PRIVARO_SCAN_CODE");

        /// <summary>
        /// The camera is on.
        /// </summary>
        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        /// <summary>
        /// Frames are read for codes while the camera is on.
        /// </summary>
        public bool IsAnalyzing
        {
            get { return (bool)GetValue(IsAnalyzingProperty); }
            set { SetValue(IsAnalyzingProperty, value); }
        }

        /// <summary>
        /// The last code read.
        /// </summary>
        public Result Result
        {
            get { return (Result)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        /// <summary>
        /// Run with the Result after each code read.
        /// </summary>
        public ICommand ScanResultCommand
        {
            get { return (ICommand)GetValue(ScanResultCommandProperty); }
            set { SetValue(ScanResultCommandProperty, value); }
        }

        /// <summary>
        /// While the camera is on and reading, a code in front of it is read once, on the main thread.
        /// </summary>
        private void LookAtCamera()
        {
            if (!IsScanning || !IsAnalyzing || lookPending || string.IsNullOrEmpty(CodeSeenByCamera))
                return;
            lookPending = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                lookPending = false;
                string text = CodeSeenByCamera;
                if (!IsScanning || !IsAnalyzing || string.IsNullOrEmpty(text))
                    return;
                Result = new Result(text, Encoding.UTF8.GetBytes(text), new ResultPoint[0], BarcodeFormat.QR_CODE);
                ICommand command = ScanResultCommand;
                if (command != null && command.CanExecute(Result))
                    command.Execute(Result);
            });
        }
    }
}
