// Stand-in for Prism.Services.IPageDialogService (Prism 6).
using System.Threading.Tasks;

namespace Prism.Services
{
    /// <summary>
    /// Alerts shown over the page the user sees.
    /// </summary>
    public interface IPageDialogService
    {
        /// <summary>Shows an alert with two buttons.</summary>
        /// <returns>True when the accept button was tapped.</returns>
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        /// <summary>Shows an alert with one button.</summary>
        Task DisplayAlertAsync(string title, string message, string cancelButton);
    }
}
