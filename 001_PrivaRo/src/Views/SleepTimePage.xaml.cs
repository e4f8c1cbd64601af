/*
 * Forwards the page's UI events to its SleepTimeViewModel: each handler casts BindingContext to
 * that view model and awaits the matching timer, save or navigation call, so the view model holds
 * all timer state. The handlers rely on BindingContext already being a SleepTimeViewModel. The
 * page also hides its navigation bar and replaces default back-button handling.
 */
using Plugin.Settings;
using PrivaRo.CustomToolbar;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SleepTimePage : ContentPage
    {
        public SleepTimePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private async void OnTapButtonSet(object sender, EventArgs e)
        {
            var viewModel = BindingContext as SleepTimeViewModel;
            await viewModel.AddNewSleep();
        }

        private async void GoToSleepReminders(object sender, EventArgs e)
        {
            // Reminders opens modally through Xamarin.Forms navigation, unlike the event list,
            // which goes through the view model's Prism navigation service.
            await Navigation.PushModalAsync(new Reminders());
        }

        private async void StartChronometer(object sender, EventArgs e)
        {
            var viewModel = BindingContext as SleepTimeViewModel;
            await viewModel.StartTimer();
        }

        private async void OnTapGoToSleepList(object sender, EventArgs e)
        {
           var viewModel = BindingContext as SleepTimeViewModel;
            // The query string becomes "from=sleeptime", telling EventListPage which event type it
            // was opened from.
            await viewModel.NavigationService.NavigateAsync(nameof(EventListPage), new Prism.Navigation.NavigationParameters($"from={EventTypeEnum.sleeptime.ToString()}"),true,false);
        }

        private async void SaveChronometer(object sender, EventArgs e)
        {
            var viewmodel = BindingContext as SleepTimeViewModel;
            await viewmodel.SaveTimer();
        }

        protected override bool OnBackButtonPressed()
        {
            var viewmodel = BindingContext as SleepTimeViewModel;          
            // Returning true consumes the press, so the system never pops the page itself; any
            // leaving is left to BackButtonTimer.
            viewmodel.BackButtonTimer();
            return true;
        }

        private async void ResetChronometer(object sender, EventArgs e)
        {
            var viewmodel = BindingContext as SleepTimeViewModel;            
            await viewmodel.ResetTimer();
        } 

    }
}
