/*
 * Diaper-use screen, shown without a navigation bar, whose tap handler opens the event list page
 * through the bound view model's Prism navigation service.
 */
using Prism.Navigation;
using PrivaRo.Infrastructure;
using PrivaRo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiaperUsePage : ContentPage
    {
        public DiaperUsePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void OnTapGoToDiaperList(object sender, EventArgs e)
        {
            // The cast requires BindingContext to be a DiaperUseViewModel. EventListPage receives
            // a "from" parameter built from the enum name, here "from=diaper".
            await ((DiaperUseViewModel)BindingContext).NavigationService.NavigateAsync("EventListPage", new NavigationParameters("from=" + EventTypeEnum.diaper.ToString()), true, false);
        }
    }
}
