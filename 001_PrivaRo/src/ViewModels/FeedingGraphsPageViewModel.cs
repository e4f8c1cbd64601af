/*
 * Backs the feeding graphs menu page with a tip string and three commands. Two commands open chart
 * pages modally, and the third returns to the previous page. The tip is read once in the
 * constructor, and each command only forwards to a private navigation method.
 */
using Prism.Navigation;
using Prism.Services;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System;
using PrivaRo.Infrastructure;

namespace PrivaRo.ViewModels
{
    public class FeedingGraphsPageViewModel : AppMapViewModelBase
    {
        #region Members

        string _tip;
        public ICommand OnTapMilkGraphCommand { get; }
        public ICommand OnTapSolidGraphCommand { get; }
        public ICommand ButtonLeftCommand { get; }

        #endregion

        #region Constructors
        public FeedingGraphsPageViewModel(INavigationService navigationService, IPageDialogService dialogService): base(navigationService, dialogService)
        {
            // This is read only here, and Tip has no setter, so the text stays fixed for the life
            // of this view model.
            _tip = Utils.GetTip();

            OnTapSolidGraphCommand = new Command(() =>
            {
                OnTapSolidGraph();
            });
            OnTapMilkGraphCommand = new Command(() =>
            {
                OnTapMilkGraph();
            });

            ButtonLeftCommand = new Command(async () =>
            {
                await ButtonBackCommandMethod();
            });
        }
        #endregion

        #region Methods & Events

        public string Tip { get { return _tip; } }

        #region Button's Logic

        async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// The chart page opens modally with the single parameter from=solid. Because the method is
        /// async void, the command returns before navigation finishes.
        /// </summary>
        async private void OnTapSolidGraph()
        {
            await base.NavigationService.NavigateAsync("StackedColumnChart", new NavigationParameters("from=solid"), useModalNavigation: true);
        }

        /// <summary>
        /// This opens the milk chart modally, and that view model's back command leaves it with
        /// modal back navigation.
        /// </summary>
        async private void OnTapMilkGraph()
        {
            await base.NavigationService.NavigateAsync("FeedingMilkGraph", useModalNavigation: true);
        }

        #endregion

        #endregion

    }
}
