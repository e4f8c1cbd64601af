/*
 * Code-behind that forwards the page's tap events and the hardware back button to the
 * NursingPageViewModel held in BindingContext, which each handler casts to that type before
 * awaiting its timer or navigation call.
 */
using System;
using Prism.Navigation;
using PrivaRo.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrivaRo.ViewModels;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NursingPage : ContentPage
    {
        #region Constructors
        public NursingPage()
        {
            InitializeComponent();
        }
        #endregion Constructors
        #region Private methods
        private async void StartChronometer(object sender, EventArgs e)
        {
            // Being async void, this handler lets an exception from StartTimer reach the UI thread
            // rather than any caller.
            await ((NursingPageViewModel)BindingContext).StartTimer();
        }
        private async void OnTapGoToNursingList(object sender, EventArgs e)
        {
            // The parameter string becomes "from=nursing", so EventListPage receives the nursing
            // event type.
            await ((NursingPageViewModel)BindingContext).NavigationService.NavigateAsync("EventListPage", new NavigationParameters("from=" + EventTypeEnum.nursing.ToString()), true, false);
        }
        private async void SaveChronometer(object sender, EventArgs e)
        {
            await ((NursingPageViewModel)BindingContext).SaveTimer();
        }

        protected override bool OnBackButtonPressed()
        {
            ((NursingPageViewModel)BindingContext).BackButtonTimer();
            // Returning true consumes the back press, so the page does not pop itself;
            // BackButtonTimer runs without being awaited.
            return true;
        }
        private async void ResetChronometer(object sender, EventArgs e)
        {
            await ((NursingPageViewModel)BindingContext).ResetTimer();
        }
        #endregion Private methods
    }
}
