using Rg.Plugins.Popup.Pages;
using PrivaRo.Infrastructure;
using PrivaRo.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TipDayPopUp : PopupPage
    {
        public TipDayPopUp()
        {
            InitializeComponent();
            // Start with only the logo visible; LoadTips swaps them once the tips finish.
            windowTip.IsVisible = false;
            logo.IsVisible = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so OnAppearing returns while the tips load.
            LoadTips();
        }

        public async Task LoadTips()
        {
            // ContinueWith runs on a pool thread whether the tasks succeed or fail, so the UI work
            // is marshalled back to the main thread.
            await Task.WhenAll(Utils.LoadingTips).ContinueWith((t) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Called before the swap so the tip is loaded when the window first shows.
                    HomePageViewModel.actualHomeViewModel.LoadTipPopup();
                    logo.IsVisible = false;
                    windowTip.IsVisible = true;
                });
            });           
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return true;
        }
    }
}
