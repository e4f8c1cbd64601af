/*
 * Code-behind for a page where the user picks a baby profile or starts a new one. A tap handler
 * reads the profile id from the tapped image's ClassId, stores the matching profile in UserManager
 * and hands navigation to the view model set as BindingContext. With no id it opens profile
 * creation unless the app is offline. Returning to the page dismisses every open popup, including
 * the loading overlay pushed before navigating.
 */
using System;
using System.Linq;

using Prism.Navigation;

using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using PrivaRo.ViewModels;
using PrivaRo.Infrastructure;
using PrivaRo.Abstractions;
using PrivaRo.Helpers;

namespace PrivaRo.Views
{
    public partial class ProfileOptions : ContentPage
    {
        public ICloudService CloudService => ServiceLocator.Get<ICloudService>();

        public Command ContinueProfileCommand { get; }

        public ProfileOptions()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        public async void OnLoadBabyProfile(object sender, EventArgs e)
		{
			try {
                string babyID = ((Image)sender).ClassId;
                var model = (ProfileOptionsViewModel)BindingContext;
                if (babyID != null)
				{
                    await PopupNavigation.PushAsync(new LoadingFullPage(), true);

                    // FirstOrDefault leaves BabyProfileObject null when no profile has this id,
                    // and navigation still goes ahead.
                    UserManager.BabyProfileObject = model.BabyProfiles.Where(x => x.Id == babyID).FirstOrDefault();
                    model.NavigateAbsoluteCommand.Execute("SlideMenu/NavigationPage/HomePage?from=ProfileOptions");
                }
				else
				{
                    if (App.OfflineMode)
                    {
                        await App.Current.MainPage.DisplayAlert("Offline mode", "Please check your internet connection and try again to access this functionality.", "OK");
                        return;
                    }
                    UserManager.BabyProfileObject = null;
                    await model.NavigationService.NavigateAsync("Profile", new NavigationParameters("from=Registration"), true);
                }
            } catch (Exception exc) {
                await App.Current.MainPage.DisplayAlert("Load Profile Failed", exc.Message, "OK");
            }
            
        }

		protected override void OnAppearing()
		{
            // This call is not awaited, so OnAppearing returns before the popups close.
            PopupNavigation.PopAllAsync(false);
        }
    }
}
