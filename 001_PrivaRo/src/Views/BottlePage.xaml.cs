/*
 * Code-behind for a Xamarin.Forms page whose two event handlers pass work to the
 * BottlePageViewModel held in BindingContext: one adds a new bottle, the other opens the event
 * list.
 */
using Prism.Navigation;
using PrivaRo.Infrastructure;
using PrivaRo.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottlePage : ContentPage
    {
        public BottlePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Async void lets this match the event-handler signature; the cast assumes BindingContext
        /// is a BottlePageViewModel.
        /// </summary>
        async void SetFeedingBottle(object sender, EventArgs e)
        {
            await ((BottlePageViewModel)BindingContext).AddNewBottle();
        }

        async void OnTapGoToBootleList(object sender, EventArgs e)
        {

            // The parameter string is "from=bottle", since ToString on the enum value returns its
            // name; the list opens modally without animation.
            await ((BottlePageViewModel)BindingContext).NavigationService.NavigateAsync("EventListPage",
                                                                                        parameters: new NavigationParameters("from=" +
                                                                                        EventTypeEnum.bottle.ToString()),
                                                                                        useModalNavigation: true,
                                                                                        animated: false);
        }
    }
}
