/*
 * Drives a QR scanner page: when a scan result arrives, scanning is stopped, the code is checked,
 * and the page navigates back passing either the code or "wrong" in the codeQR parameter.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Text.RegularExpressions;
using ZXing;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    public class ScanningViewModel : BindableBase
    {
        private INavigationService _navigationService;

        public Result Result { get; set; }

        public DelegateCommand QRScanResultCommand { get; private set; }
        /// <summary>
        /// Both flags start true and are set to false once a scan has been handled, so later
        /// results are not processed.
        /// </summary>
        private bool _isAnalyzing = true;

        public bool IsAnalyzing
        {
            get { return _isAnalyzing; }
            set { _isAnalyzing = value; OnPropertyChanged(); }
        }

        private bool _isScanning = true;

        public bool IsScanning
        {
            get { return _isScanning; }
            set { _isScanning = value; OnPropertyChanged(); }
        }


        public ScanningViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            QRScanResultCommand = new DelegateCommand(QRScanResult, CanNavigate);

            ButtonLeftCommand = new Command(async () =>
            {
                await ButtonBackCommandMethod();
            });
        }

        public ICommand ButtonLeftCommand { get; }

        private async Task ButtonBackCommandMethod()
        {
            await _navigationService.GoBackAsync(null);
        }

        /// <summary>
        /// Expects Result to be set by the scanner binding before the command runs.
        /// </summary>
        void QRScanResult()
        {
            IsAnalyzing = false;
            IsScanning = false;
            string codeQR = Result.Text;
            if (!IsValidCodeQR(codeQR))
            {
                codeQR = "wrong";
            }            
            Device.BeginInvokeOnMainThread(()=> 
            {
                // Navigation runs on the main thread. The parameter is parsed as the query string
                // "codeQR=123456", or "codeQR=wrong" for a rejected code.
                _navigationService.GoBackAsync(new NavigationParameters("codeQR=" + codeQR));
            });
        }

        bool IsValidCodeQR(string codeQR)
        {
            // Accepts exactly six ASCII digits, and \z also rejects a trailing newline. "123456"
            // passes, while "12345", "1234567" and "12a456" fail.
            var regex = new Regex(@"^[0-9]{6}\z");
            if(regex.IsMatch(codeQR))
            {               
                return true;
            }
            return false;
        }

        bool CanNavigate()
        {
            return true;
        }
    }
}
