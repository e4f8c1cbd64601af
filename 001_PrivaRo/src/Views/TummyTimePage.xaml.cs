/*
 * Code-behind for a tummy-time timer screen. Each handler forwards its event to the
 * TummyTimeViewModel in BindingContext, which holds all timer state. The page keeps no state of
 * its own. BindingContext is cast on every event, so it must already be that view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrivaRo.Infrastructure;
using PrivaRo.ViewModels;
using PrivaRo.Models;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TummyTimePage : ContentPage
    {
        public TummyTimePage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, true);
        }

        private async void StartChronometer(Object sender, EventArgs e)
        {
            await ((TummyTimeViewModel)BindingContext).StartTimer();
        }

        private async void OnTapGoToTummyList(object sender, EventArgs e)
        {
            // Opens the event list and passes "from=tummytime" as a query-string navigation
            // parameter.
            await ((TummyTimeViewModel)BindingContext).NavigationService.NavigateAsync(nameof(EventListPage), new Prism.Navigation.NavigationParameters($"from={EventTypeEnum.tummytime.ToString()}"), true, false);
        }

        private async void SaveChronometer(Object sender, EventArgs e)
        {
            await ((TummyTimeViewModel)BindingContext).SaveTimer();
        }

        protected override bool OnBackButtonPressed()
        {
            ((TummyTimeViewModel)BindingContext).BackButtonTimer();
            // Returning true marks the press as handled, so the page is not popped here;
            // BackButtonTimer runs instead.
            return true;
        }

        private async void ResetChronometer(Object sender, EventArgs e)
        {
            await ((TummyTimeViewModel)BindingContext).ResetTimer();
        }
    }
}
