// Stand-in for Prism.Services.PageDialogService (Prism 6): alerts through the page shown.
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Services
{
    /// <summary>
    /// Shows alerts through the DisplayAlert of the page the user sees (the top modal page, else
    /// the MainPage, down to the page inside its containers).
    /// </summary>
    public class PageDialogService : IPageDialogService
    {
        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return GetPage().DisplayAlert(title, message, acceptButton, cancelButton);
        }

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return GetPage().DisplayAlert(title, message, cancelButton);
        }

        private static Page GetPage()
        {
            return PageUtilities.GetVisiblePage()
                ?? throw new InvalidOperationException("There is no page to show the alert on.");
        }
    }
}
