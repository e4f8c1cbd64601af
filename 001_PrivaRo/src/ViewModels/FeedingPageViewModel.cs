/*
 * Backs the feeding menu page with a tip read once at construction and four commands. Three
 * commands open the solid, bottle and nursing entry pages, and the fourth goes back. Each command
 * forwards to a private method that calls the navigation service.
 */
using Prism.Navigation;
using Prism.Services;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using PrivaRo.Infrastructure;

namespace PrivaRo.ViewModels
{
    public class FeedingPageViewModel : AppMapViewModelBase
    {
        #region Members

        string _tip;
        public ICommand OnTapBottleCommand { get; }
        public ICommand OnTapNursingCommand { get; }
        public ICommand OnTapSolidCommand { get; }
        public ICommand ButtonLeftCommand { get; }

        #endregion

        #region Constructors

        public FeedingPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            // This is fetched only here, and Tip has no setter, so the text stays fixed while this
            // view model lives.
            _tip = Utils.GetTip();

            OnTapNursingCommand = new Command(() =>
            {
                OnTapNursing();
            });
            OnTapBottleCommand = new Command(() =>
            {
                OnTapBottle();
            });
            OnTapSolidCommand = new Command(() =>
            {
                OnTapSolid();
            });

            ButtonLeftCommand = new Command(async () =>
            {
                await ButtonBackCommandMethod();
            });
        }

        #endregion

        #region Methods & Events

        public string Tip { get { return _tip; } }

        #region Buttons logic

        /// <summary>
        /// This page is left with plain, non-modal back navigation.
        /// </summary>
        async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// NavigateAsync is not awaited, so the command returns at once. The page opens modally,
        /// without animation and with no parameters. OnTapBottle and OnTapNursing below work the
        /// same way.
        /// </summary>
        void OnTapSolid()
        {
            base.NavigationService.NavigateAsync("SolidPage", null, useModalNavigation: true, animated: false);
        }

        void OnTapBottle()
        {
            base.NavigationService.NavigateAsync("BottlePage", null, useModalNavigation: true, animated: false);
        }

        void OnTapNursing()
        {
            base.NavigationService.NavigateAsync("NursingPage", null, useModalNavigation: true, animated: false);
        }

        #endregion

        #endregion






    }
}
