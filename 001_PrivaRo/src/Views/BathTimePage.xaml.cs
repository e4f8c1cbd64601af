using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrivaRo.CustomToolbar;
using PrivaRo.Infrastructure;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BathTimePage : ContentPage
    {
        public BathTimePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tap handler that opens EventListPage as a modal page, with no animation, through the
        /// view model's navigation service.
        /// </summary>
        private async void OnTapGoToBathList(object sender, EventArgs e)
        {
            // The cast needs the BindingContext to be a BathTimeViewModel, or it throws
            // InvalidCastException. The parameter string "from=bath" passes the bath event type
            // under the key "from".
            await ((ViewModels.BathTimeViewModel)BindingContext).NavigationService.NavigateAsync("EventListPage", new Prism.Navigation.NavigationParameters("from="+EventTypeEnum.bath.ToString()), useModalNavigation: true, animated: false);
        }
    }
}
