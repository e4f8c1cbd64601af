/*
 * Holds no state or commands of its own and only passes the navigation and dialog services to the
 * shared base view model.
 */
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Models;
using Rg.Plugins.Popup.Services;

namespace PrivaRo.ViewModels
{
    public class GraphViewModel : Infrastructure.AppMapViewModelBase
    {
        public GraphViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {

        }
    }
}
