/*
 * Backs a page that shows a PDF built from the bytes in Utils.InformationImageObject, wrapped in a
 * MemoryStream when the view model is constructed. The navigation parameter "from" picks the
 * layout: arriving from the slide menu shows the toolbar and hides the get-started button, while
 * any other arrival keeps the defaults. A back command returns to the previous page, and
 * ClickCommand opens whatever URL string the view passes as its command parameter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

using System.IO;
using PrivaRo.Infrastructure;

using Syncfusion.Pdf;

namespace PrivaRo.ViewModels
{
    public class InformationPageViewModel : AppMapViewModelBase
    {
        private bool _toolbarVisible;
        private bool _getStartedButtonVisibility = true;
        private string _informationImage;

        /// <summary>
        /// Backing field for PdfDocumentStream; it stays null when no information image object is
        /// present.
        /// </summary>
        private Stream m_pdfDocumentStream;

        public ICommand ButtonLeftCommand { get; }

        public InformationPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
            // Runs during construction, so the stream is already set when the view first binds.
            LoadInformationImage();
        }

        public void LoadInformationImage()
        {
            try
            {
                if (Utils.InformationImageObject != null)
                {
                    // Writes the backing field directly rather than the property, so no change
                    // notification is raised; the value is simply in place once the constructor
                    // returns.
                    m_pdfDocumentStream = new MemoryStream(Utils.InformationImageObject.ImageStream);
                }
            }
            catch (Exception e)
            {
                // A failure while wrapping the bytes is handed to ExceptionHandling, and the
                // stream is left as it was.
                ExceptionHandling.HandleException(e);
            }
        }

        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync(null, null, true);
        }

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            // Without a "from" key, or with any other value, the get-started button stays visible
            // and the toolbar stays hidden.
            if (parameters.ContainsKey("from"))
            {
                if ((String)parameters["from"] == "SlideMenu")
                {
                    GetStartedButtonVisibility = false;
                    ToolbarVisible = true;
                }
            }
        }

        public bool ToolbarVisible
        {
            get { return _toolbarVisible; }
            set
            {
                SetProperty(ref _toolbarVisible, value);
            }
        }

        public bool GetStartedButtonVisibility
        {
            get { return _getStartedButtonVisibility; }
            set
            {
                SetProperty(ref _getStartedButtonVisibility, value);
            }
        }

        public string InformationImage
        {
            get { return _informationImage; }
            set
            {
                SetProperty(ref _informationImage, value);
            }
        }

        public Stream PdfDocumentStream
        {
            get => m_pdfDocumentStream;
            set
            {
                SetProperty(ref m_pdfDocumentStream, value);
            }
        }

        public ICommand ClickCommand
        {
            get
            {
                // A new Command is built on every read of the property; the parameter must be an
                // absolute URI string, or the Uri constructor throws.
                return new Command<string>(
                    (url) =>
                    {
                        Device.OpenUri(new Uri(url));
                    });
            }
        }
    }
}
