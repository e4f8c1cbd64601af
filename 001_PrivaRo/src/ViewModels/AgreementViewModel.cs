/*
 * Backs the agreement screen shown before login. Continue records in
 * Application.Current.Properties that the first run is over and opens LoginPage. The
 * privacy-statement and terms commands first check connectivity, then push a loading popup and
 * open their page modally. Agree is a bindable flag that starts false; the shown commands do not
 * read it.
 */
using Plugin.Connectivity;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using PrivaRo.Helpers;
using PrivaRo.Infrastructure;
using PrivaRo.Views;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    public class AgreementViewModel : AppMapViewModelBase
    {
        public bool _agree;
        INavigationService _navigationService;
        IPageDialogService _dialogService;

        #region Properties

        public bool Agree
        {
            set { SetProperty(ref _agree, value); }
            get { return _agree; }
        }

        #endregion
        #region Commands

        public Command ContinueCommand { get; }
        public Command PrivacyStatementCommand { get; }
        public Command TermsConditionsCommand { get; }

        #endregion
        public AgreementViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            this._navigationService = navigationService;
            this._dialogService = dialogService;
            // Each command wraps an async method in an async lambda, so executing the command does
            // not wait for the method to finish.
            this.ContinueCommand = new Command(async () => await Continue());
            this.PrivacyStatementCommand = new Command(async () => await PrivacyStatement());
            this.TermsConditionsCommand = new Command(async () => await TermsConditions());            
            Agree = false;
        }

        public async System.Threading.Tasks.Task Continue()
        {
            // Xamarin.Forms saves this dictionary when the app goes to sleep or when
            // SavePropertiesAsync is called.
            Application.Current.Properties["isFirstTime"] = false;
            // The two booleans request non-modal navigation without animation.
            await _navigationService.NavigateAsync("LoginPage", null, false, false);
        }

        public async System.Threading.Tasks.Task PrivacyStatement()
        {
            // Both info pages need a connection. With none, the user gets an alert and nothing is
            // pushed.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert("Could Not Connect", "Please check your internet connection and try again.", "OK");
                return;
            }

            await PopupNavigation.PushAsync(new LoadingPopupPage());
            // Opened modally and without animation. The query string is passed to the target page
            // as parameter from with value Agreement.
            await NavigationService.NavigateAsync("PrivacyStatementPage", new NavigationParameters("from=Agreement"), true, false);
        }

        public async System.Threading.Tasks.Task TermsConditions()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert("Could Not Connect", "Please check your internet connection and try again.", "OK");
                return;
            }

            await PopupNavigation.PushAsync(new LoadingPopupPage());
            await NavigationService.NavigateAsync("TermsConditionsPage", null, true, false);
        }
    }
}
