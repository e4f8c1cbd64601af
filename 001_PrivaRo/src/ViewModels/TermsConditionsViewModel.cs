/*
 * Downloads the terms and conditions PDF from its blob path into PdfDocumentStream when
 * LoadTermsConditionsPdf is called, then closes any open popups. A failed download shows a
 * connection alert and passes the exception to the shared handler. The back command returns to the
 * previous page.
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

namespace PrivaRo.ViewModels
{
    public class TermsConditionsViewModel:AppMapViewModelBase
    {
        IPageDialogService _dialogService;
        public ICommand ButtonLeftCommand
        {
            get;
        }
        public TermsConditionsViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _dialogService = dialogService;
            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
            _toolbarVisible = true;
        }
        /// <summary>
        /// Being async void, this cannot be awaited by its caller. The stream is set only if the
        /// download finishes, and popups are cleared on the success, failure and finally paths,
        /// none of them awaited.
        /// </summary>
        public async void LoadTermsConditionsPdf()
        {
            try
            {
                // The download is awaited, so the calling thread is not blocked; any failure
                // lands in the catch.
                PdfDocumentStream = await Utils.DownloadPdfStream(Locations.TERMS_CONDITIONS_BLOB_PATH);
                PopupNavigation.PopAllAsync(true);
            }
            catch (System.Exception e)
            {
                PopupNavigation.PopAllAsync(true);
                _dialogService.DisplayAlertAsync("Could Not Connect", "Please check your internet connection and try again.", "OK");
                ExceptionHandling.HandleException(e);
            }
            finally
            {
                PopupNavigation.PopAllAsync(true);
            }
        }

        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync(null, null, true);
        }

        /// <summary>
        /// Starts as true, and the constructor sets it to true again without raising a change
        /// notification.
        /// </summary>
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
        /// <summary>
        /// Setting a new stream raises a change notification, so bindings see the new document.
        /// </summary>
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
