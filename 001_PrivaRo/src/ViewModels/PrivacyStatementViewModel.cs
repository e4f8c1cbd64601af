/*
 * Loads the privacy policy PDF into PdfDocumentStream when the page is navigated to with a from
 * parameter. Coming from Agreement, the file is downloaded from its blob path. From anywhere else,
 * the cached Utils.PrivacyStatement bytes are used, or they are fetched from the agreement
 * document API when nothing is cached. Popups are closed once loading ends, whatever the outcome.
 */
using System.Windows.Input;
using PrivaRo.Infrastructure;
using Xamarin.Forms;
using Prism.Navigation;
using Plugin.Connectivity;
using Prism.Services;
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using System.IO;
using PrivaRo.Models;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace PrivaRo.ViewModels
{
    public class PrivacyStatementViewModel : AppMapViewModelBase
    {
        IPageDialogService _dialogService;
        public ICommand ButtonLeftCommand
        {
            get;
        }
        public PrivacyStatementViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _dialogService = dialogService;
            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
            _toolbarVisible = true;
        }
        public override async void OnNavigatingTo(NavigationParameters parameters)
        {
            try
            {
                // Without a from parameter nothing is loaded, and only the finally block runs.
                if (parameters.ContainsKey("from"))
                {
                    if ((string)parameters["from"] == "Agreement")
                    {
                        PdfDocumentStream = await Utils.DownloadPdfStream(Locations.PRIVACY_POLICY_BLOB_PATH);
                    }
                    else
                    {
                        byte[] documentBytes = null;
                        // Bytes fetched here are returned to the caller but are not stored back
                        // into Utils.PrivacyStatement.
                        if (Utils.PrivacyStatement == null)
                        {
                            documentBytes = GetPrivacyStatement();
                        }
                        else
                        {
                            documentBytes = Utils.PrivacyStatement.PDFStream;
                        }
                        // Null bytes leave PdfDocumentStream unchanged.
                        if (documentBytes!= null)
                        {
                            PdfDocumentStream = new System.IO.MemoryStream(documentBytes);
                        }
                    }
                    // This pop is not awaited, and the finally block pops again after it.
                    PopupNavigation.PopAllAsync(true);
                }
            }
            catch (System.Exception e)
            {
                // The popup close and the connection alert are started without awaiting, and then
                // the exception goes to the shared handler.
                PopupNavigation.PopAllAsync(true);
                _dialogService.DisplayAlertAsync("Could Not Connect", "Please check your internet connection and try again.", "OK");
                ExceptionHandling.HandleException(e);
            }
            finally
            {
                PopupNavigation.PopAllAsync(true);
            }
        }
        /// <summary>
        /// Runs the request for document type 1 on the thread pool and blocks until it ends, so the
        /// caller gets the bytes synchronously. A failure inside comes out of Wait as an
        /// AggregateException, which the caller's catch receives.
        /// </summary>
        public byte[] GetPrivacyStatement()
        {
            PrivacyStatement privacyStatement = new PrivacyStatement();
            Task.Run(async () =>
            {
                var result = await CloudService.InvokeApiAsync("/tables/agreementdocument/pdffile?typeOfDocument=1", HttpMethod.Get);
                privacyStatement = result.ToObject<PrivacyStatement>();
                var stream = new MemoryStream(privacyStatement.PDFStream);
            }).Wait();
            return privacyStatement.PDFStream;
        }

        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync(null, null, true);
        }

        private bool _toolbarVisible = true;
        public bool ToolbarVisible
        {
            get
            {
                return _toolbarVisible;
            }
            set
            {
                SetProperty(ref _toolbarVisible, value);
            }
        }

        private System.IO.Stream m_pdfDocumentStream;
        public System.IO.Stream PdfDocumentStream
        {
            get { return m_pdfDocumentStream; }
            set
            {
                SetProperty(ref m_pdfDocumentStream, value);
            }
        }

    }
}
