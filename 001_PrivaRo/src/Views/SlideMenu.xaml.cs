/*
 * Code-behind for a Xamarin.Forms master-detail side menu that shows today's date and the
 * signed-in user's name, and sends each menu tap to a page through the shared home view model's
 * NavigateFromHomeTo. Most tap handlers first close the drawer by setting IsPresented to false;
 * the contact, privacy and about handlers leave it as it is. The privacy and about items are
 * refused with an alert while the app is offline. Sign-out asks for confirmation, ends the cloud
 * session, removes cached accounts and local tables, then navigates absolutely to the login page
 * through the bound view model.
 */
using System;
using PrivaRo.Abstractions;
using PrivaRo.Helpers;
using PrivaRo.Infrastructure;
using PrivaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SlideMenu : MasterDetailPage
    {
        /// <summary>
        /// Holds the most recently constructed menu; it is assigned only after every earlier
        /// constructor step succeeds, so a failed construction leaves the previous value in place.
        /// </summary>
        public static SlideMenu _instance;


        void OnPresentedChanged()
        {
            IsPresented = true;
        }

        /// <summary>
        /// Resolved through ServiceLocator on every read instead of being cached in a field.
        /// </summary>
        public ICloudService CloudService
        {
            get { return ServiceLocator.Get<ICloudService>(); }
        }

        /// <summary>
        /// Resolved through DependencyService on every read, like CloudService.
        /// </summary>
        public IPlatform PlatformProvider
        {
            get { return DependencyService.Get<IPlatform>(); }
        }

        public SlideMenu()
        {
            try
            {
                InitializeComponent();
                // Only the top edge gets padding, half of App.PaddingMd; for example, a PaddingMd
                // of 20 gives a top inset of 10.
                var padding = App.PaddingMd / 2;
                ContentMD.Padding = new Thickness(0, padding, 0, 0);
                NavigationPage.SetHasBackButton(this, false);
                //user name and date labels
                MDDate.Text = DateTime.Now.ToString("MMMM dd, yyyy");
                // If UserObject is null this throws, the catch reports it, and _instance is never
                // set for this menu.
                MDUserName.Text = UserManager.UserObject.UserName;
                _instance = this;
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }

        }

        async void OnTapProfile(object sender, EventArgs e)
        {
            IsPresented = false;
            // The cast assumes BindingContext is a SlideMenuViewModel; anything else throws here,
            // outside any try block.
            var vm = (SlideMenuViewModel)BindingContext;
            if (vm.IsAdmin)
            {
                HomePageViewModel.actualHomeViewModel.NavigateFromHomeTo("Profile?from=Profile", "");
            }
            else
            {
                HomePageViewModel.actualHomeViewModel.NavigateFromHomeTo("ProfileDetail", "");

            }

        }

        void OnTapProfileManager(object sender, EventArgs e)
        {
            IsPresented = false;
            HomePageViewModel.actualHomeViewModel.NavigateFromHomeTo("ProfileManager", "");
        }

        void OnTapProfileOptions(object sender, EventArgs e)
        {
            IsPresented = false;
            // The query string is passed as the second argument here, while other handlers embed
            // it in the route itself.
            HomePageViewModel.actualHomeViewModel.NavigateFromHomeTo("ProfileOptions", "from=FromHome");
        }

        void OnTapTips(object sender, EventArgs e)
        {
            IsPresented = false;
            HomePageViewModel.actualHomeViewModel.NavigateFromHomeTo("InformationPage?from=SlideMenu", "");
        }

        async void OnTapSignout(object sender, EventArgs e)
        {
            try
            {
                // DisplayAlert yields true only when the user picks "Yes", so "No" does nothing
                // and keeps all data.
                if (await DisplayAlert("Sign Out", "Are you sure you want to sign out?", "Yes", "No"))
                {
                    // The cloud session ends before the cached accounts and tables are removed; if
                    // any awaited step throws, the steps after it never run and the error is
                    // reported, leaving the user on the menu with partly cleared data.
                    await CloudService.LogoutAsync();
                    foreach (var user in App.PCA.Users)
                        App.PCA.Remove(user);
                    await App.unitOfWork.BabyProfileRepository.ClearTable();
                    await App.unitOfWork.UserRepository.ClearTable();
                    await App.unitOfWork.SleepRepository.ClearTable();
                    await App.unitOfWork.TummyRepository.ClearTable();
                    await App.unitOfWork.SolidRepository.ClearTable();
                    await App.unitOfWork.BottleRepository.ClearTable();
                    await App.unitOfWork.NursingRepository.ClearTable();
                    await App.unitOfWork.DiaperRepository.ClearTable();
                    await App.unitOfWork.BathRepository.ClearTable();
                    // Navigation to the login page runs only after every table has been cleared
                    // without an exception.
                    var vm = (SlideMenuViewModel)this.BindingContext;
                    vm.NavigateAbsoluteCommand.Execute("NavigationPage/LoginPage");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }

        }
        /// <summary>
        /// The drawer stays open here because IsPresented is not changed.
        /// </summary>
        void OnTapContactUs(object sender, EventArgs e)
        {
            HomePageViewModel.actualHomeViewModel.NavigateFromHomeTo("ContactPage", "");
        }

        void OnTapPrivacyStatement(object sender, EventArgs e)
        {
            // The offline check runs before navigation; the alert is not awaited, so the method
            // returns while it is still shown.
            if (App.OfflineMode)
            {
                Application.Current.MainPage.DisplayAlert("Offline mode", "Please check your internet connection and try again to access this functionality.", "OK");
                return;
            }
            HomePageViewModel.actualHomeViewModel.NavigateFromHomeTo("PrivacyStatementPage", "from=FromHome");
        }

        void OnTapMilestones(object sender, EventArgs e)
        {
            IsPresented = false;
            HomePageViewModel.actualHomeViewModel.NavigateFromHomeTo("MilestonesListPage", "");
        }

        void OnTapAboutHiperlink(object sender, EventArgs e)
        {
            if (App.OfflineMode)
            {
                Application.Current.MainPage.DisplayAlert("Offline mode", "Please check your internet connection and try again to access this functionality.", "OK");
                return;
            }
            // Opens the external page through the device's default URI handler, only when the app
            // is online.
            Device.OpenUri(new Uri("https://safetosleep.nichd.nih.gov/safesleepbasics/risk/reduce"));
        }
    }
}
