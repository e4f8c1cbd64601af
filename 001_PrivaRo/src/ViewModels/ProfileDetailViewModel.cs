/*
 * Shows the currently selected baby profile and lets the user unlink from it. The constructor
 * starts InitializeAsync, which copies the fields of UserManager.BabyProfileObject into bindable
 * properties and chooses an image path. It also wires a back command and a delete command. The
 * delete command asks for confirmation, sends a DELETE to the cloud API, removes the profile from
 * the shared Utils.BabyProfiles list and navigates to ProfileOptions. Everything depends on
 * UserManager.BabyProfileObject and UserManager.UserObject being set before the page is created.
 */
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using PrivaRo.Abstractions;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Views;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;

namespace PrivaRo.ViewModels
{
    public class ProfileDetailViewModel : AppMapViewModelBase
    {
        /// <summary>
        /// Task started by the constructor; InitializeAsync catches its own exceptions, so awaiting
        /// this task reports failures only through the alert it shows.
        /// </summary>
        public Task Initialization { get; private set; }
        private DateTime _birthDay = DateTime.Today;
        public IPageDialogService _dialogService;

        public Command ButtonLeftCommand { get; set; }

        public string UserName { get; set; }
        public string BabyName { get; set; }
        /// <summary>
        /// BirthDay, Gender and ImageUri raise change notifications through SetProperty, while
        /// BabyName, Length and Weight do not, so those values are only seen as they stand when the
        /// view reads them.
        /// </summary>
        public DateTime BirthDay
        {
            get { return _birthDay; }
            set { SetProperty<DateTime>(ref _birthDay, value); }
        }

        string _gender;

        public Command DeleteDataCommand { get; }

        public string Gender
        {
            get { return _gender; }
            set
            {
                SetProperty<string>(ref _gender, value);
            }
        }

        public double Length { get; set; }
        public double Weight { get; set; }

        /// <summary>
        /// Built anew on every read from all names of the Gender enum, each passed through
        /// SplitCamelCase.
        /// </summary>
        public List<string> Genders
        {
            get
            {
                return Enum.GetNames(typeof(Gender))
                    .Select(s => s.SplitCamelCase()).ToList();
            }
        }

        private string _imageUri;
        public string ImageUri
        {
            get { return _imageUri; }
            set
            {
                SetProperty<string>(ref _imageUri, value);
            }
        }

        public ProfileDetailViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            try
            {
                // InitializeAsync has no await on its normal path, so it runs to the end here and
                // the non-notifying properties are filled before the constructor returns.
                Initialization = InitializeAsync();


                ButtonLeftCommand = new Command(async () => await TapCommandMethod());
                DeleteDataCommand = new Command(async () => await DeleteData());

                _dialogService = dialogService;
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        async Task TapCommandMethod()
        {
            await NavigationService.GoBackAsync();
        }

        private async Task InitializeAsync()
        {
            try
            {
                // Stays the default unless the profile has a non-empty ImageType.
                ImageUri = "baby.jpg"; //if there isn't an image, put the default one.
                if (UserManager.BabyProfileObject != null)
                {
                    BabyName = UserManager.BabyProfileObject.BabyName;
                    BirthDay = UserManager.BabyProfileObject.DateOfBirth;
                    Gender = UserManager.BabyProfileObject.Gender.ToString();
                    Length = UserManager.BabyProfileObject.Length;
                    Weight = UserManager.BabyProfileObject.Weight;

                    if (!string.IsNullOrEmpty(UserManager.BabyProfileObject.ImageType))
                    {
                        var fileUtil = DependencyService.Get<IFileUtil>();

                        // Id and ImageType are joined as they are, so Id 7 with ImageType ".png"
                        // gives "7.png", placed under the root folder path.
                        var fileName = $"{UserManager.BabyProfileObject.Id}{UserManager.BabyProfileObject.ImageType}";
                        ImageUri = string.Format("{0}/{1}", fileUtil.GetRootFolder().Path,
                        fileName);
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Profile Initialization", ex.Message, "OK");
            }
        }

        private async Task DeleteData()
        {
            try
            {
                // Answering "No" leaves the profile and the navigation untouched.
                if (await _dialogService.DisplayAlertAsync("Are you sure?", "You will be desvinculated from the profile", "Yes", "No"))
                {
                    await PopupNavigation.PushAsync(new LoadingPopupPage());
                    // The profile id goes in the path and the signed-in user's id in the query; if
                    // this call throws, the local list is not changed.
                    await CloudService.InvokeApiAsync($"/tables/babyprofile/{UserManager.BabyProfileObject.Id}?userId={UserManager.UserObject.Id}", HttpMethod.Delete);
                    await LoadingPopupPage.Instance.Twist();
                    Utils.BabyProfiles.Remove(UserManager.BabyProfileObject);
                    NavigateAbsoluteCommand.Execute("ProfileOptions");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                // Closes the loading popup pushed before the failure, so the error alert that
                // follows is not left behind it.
                await PopupNavigation.PopAllAsync();
                await _dialogService.DisplayAlertAsync("Error", ex.Message, "OK");
            }
        }
    }
}
