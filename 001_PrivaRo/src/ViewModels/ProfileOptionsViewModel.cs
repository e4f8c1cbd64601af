/*
 * Drives the screen that lists the user's baby profiles, holds the user's contact-me choice and
 * preloads shared data. When online, the constructor starts several loaders without awaiting them:
 * information image, privacy statement and milestone titles, plus a background SyncManager pass.
 * Each loader writes its result into static Utils fields and handles its own errors. Tips are
 * loaded both online and offline. Online they come from the cloud and are mirrored into the local
 * TipRepository. Offline they are read back from that repository. The contact-me toggle writes the
 * new flag to the cloud first, then to UserManager.UserObject and the local user repository.
 */
using Newtonsoft.Json.Linq;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using PrivaRo.Abstractions;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    public class ProfileOptionsViewModel : AppMapViewModelBase
    {
        public List<BabyProfile> _babyProfile;
        public string UserId { get; set; }
        public ICommand ButtonLeftCommand { get; }
        public bool _isVisible;
        public bool _contactMe;
        public bool _offlineButtons;
        public Command AcceptInvitationCommand { get; }
        public IPageDialogService _dialogService;
        public string _contactMeColor;
        public ICommand ToggleContactMeCommand { get; }
        public string _textButtonContactMe;
        public string _contactMeTextColor;
        /// <summary>
        /// Becomes true when navigation parameters contain a "from" key; see OnNavigatingTo.
        /// </summary>
        public bool _fromHome;

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        public bool ContactMe
        {
            get { return _contactMe; }
            set { SetProperty(ref _contactMe, value); }
        }

        public bool OfflineModeButtons
        {
            get { return _offlineButtons; }
            set { SetProperty(ref _offlineButtons, value); }
        }

        public bool FromHome
        {
            get { return _fromHome; }
            set { SetProperty(ref _fromHome, value); }
        }

        public string ContactMeTextColor
        {
            get { return _contactMeTextColor; }
            set { SetProperty(ref _contactMeTextColor, value); }
        }

        public string TextButtonContactMe
        {
            get { return _textButtonContactMe; }
            set { SetProperty(ref _textButtonContactMe, value); }
        }

        public string ContactMeColor
        {
            get { return _contactMeColor; }
            set { SetProperty(ref _contactMeColor, value); }
        }

        public List<BabyProfile> BabyProfiles
        {
            get => this._babyProfile;
            set => SetProperty(ref _babyProfile, value);
        }

        public ProfileOptionsViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            try
            {
                _dialogService = dialogService;
                AcceptInvitationCommand = new Command(async () => await AcceptInvitation());
                ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
                ToggleContactMeCommand = new Command(async () => await ToggleContactMethod());
                // The list is taken as it is from Utils.BabyProfiles, so a profile removed from
                // Utils.BabyProfiles elsewhere is missing here too.
                BabyProfiles = Utils.BabyProfiles;
                ContactMeColor = "White";
                ContactMeTextColor = "White";
                // The online-only buttons are shown exactly when the app is not in offline mode.
                OfflineModeButtons = !App.OfflineMode;
                if (!App.OfflineMode)
                {
                    // These async void wrappers let the constructor start each load without
                    // waiting; they may finish in any order, after the page is already shown.
                    CallLoadInformationImage();
                    CallPrivacyStatement();
                    CallLoadMilestonesTitles();
                    // The sync runs on a separately started task that nothing awaits.
                    new Task(() => SyncManager.SyncronizeAll(CloudService)).Start();
                }
                // The task is kept in Utils.LoadingTips so other code can await the tip of the
                // day; it runs offline too, where it reads the local cache.
                Utils.LoadingTips = LoadTipsAsync();
                // Reads UserManager.UserObject, so a signed-in user must exist before this view
                // model is built.
                InitializeContactMe();
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns the tip of the day, or "" when no tips are available or an exception occurs.
        /// Online, a non-empty download replaces Utils.ListOfTips and the local tip table. An empty
        /// or null response leaves both as they were. Offline, the repository query is waited on
        /// synchronously through Result.
        /// </summary>
        public async Task<string> LoadTipsAsync()
        {
            try
            {
                if (!App.OfflineMode)
                {
                    JToken tipsResponse = await CloudService.InvokeApiAsync("/tables/tip", HttpMethod.Get);
                    if (tipsResponse != null && tipsResponse.HasValues)
                    {
                        var responseParse = tipsResponse.ToObject<List<Tip>>();
                        Utils.ListOfTips = responseParse;
                        // The table is cleared first so that it holds only the latest downloaded
                        // list after the adds.
                        await App.unitOfWork.TipRepository.ClearTable();
                        foreach (var item in responseParse)
                        {
                            await App.unitOfWork.TipRepository.AddAsync(item);
                        }
                        Utils.TipOfDay = Utils.GetTip();
                        return Utils.TipOfDay;
                    }
                }
                else
                {
                    var response = App.unitOfWork.TipRepository.GetAllAsync().Result;
                    if (response.Count() > 0)
                    {
                        Utils.ListOfTips = new List<Tip>();
                        Utils.ListOfTips.AddRange(response);
                        Utils.TipOfDay = Utils.GetTip();
                        return Utils.TipOfDay;
                    }
                }
                // Reached when the online response is null or empty, or the offline table has no
                // rows.
                return "";
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                return "";
            }

        }


        private async void CallLoadMilestonesTitles()
        {
            await LoadMilestonesTitles();
        }

        public async Task LoadMilestonesTitles()
        {
            try
            {
                var response = await CloudService.InvokeApiAsync("/tables/milestonestitles", HttpMethod.Get);
                if (response != null && response.HasValues)
                {
                    Utils.MilestonesTitles = response.ToObject<List<MilestonesTitleType>>();
                }

            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        public async void CallPrivacyStatement()
        {
            await LoadPrivacyStatement();
        }

        public async Task LoadPrivacyStatement()
        {
            try
            {
                // Starts from an empty PrivacyStatement, so a response without values still sets
                // Utils.PrivacyStatement to an empty object rather than leaving its previous
                // value.
                PrivacyStatement privacyStatementResponse = new PrivacyStatement();
                var response = await CloudService.InvokeApiAsync("/tables/agreementdocument/pdffile?typeOfDocument=1", HttpMethod.Get);
                if (response != null && response.HasValues)
                {
                    privacyStatementResponse = response.ToObject<PrivacyStatement>();

                }
                Utils.PrivacyStatement = privacyStatementResponse;
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        public async void CallLoadInformationImage()
        {
            await LoadInformationImage();
        }

        public async Task LoadInformationImage()
        {
            try
            {
                var response = await CloudService.InvokeApiAsync("/tables/tip/informationpdf", HttpMethod.Get);
                if (response != null && response.HasValues)
                {
                    Utils.InformationImageObject = response.ToObject<InformationImage>();
                }
                // Tests the shared object rather than the response, so when this request returns
                // nothing, an object loaded earlier is given a local path and saved again.
                if (Utils.InformationImageObject != null)
                {
                    IFileUtil fileUtil = DependencyService.Get<IFileUtil>();
                    PCLStorage.IFolder rootFolder = fileUtil.GetRootFolder();
                    // The same Image name is used for LocalPath and for the saved file, e.g. root
                    // "/data" and Image "info.png" give "/data/info.png".
                    Utils.InformationImageObject.LocalPath = string.Format("{0}/{1}", rootFolder.Path, Utils.InformationImageObject.Image);
                    await fileUtil.SaveImage(Utils.InformationImageObject.ImageStream, Utils.InformationImageObject.Image,
                          rootFolder);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        /// <summary>
        /// Offline it only shows an alert. After confirmation the state flips on
        /// TextButtonContactMe: "No" becomes "Yes" with #5c2d91 and ContactMe true; any other text
        /// becomes "No" with #b4a0ff and false. The bound properties change before the PUT.
        /// UserManager.UserObject and the local repository change only after the PUT succeeds.
        /// </summary>
        async Task ToggleContactMethod()
        {
            try
            {
                if (App.OfflineMode)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Offline mode", "Please check your internet connection and try again to access this functionality.", "OK");
                    return;
                }

                if (await _dialogService.DisplayAlertAsync("Confirm", "Are you sure you want to change this option?", "Yes", "No"))
                {
                    await PopupNavigation.PushAsync(new LoadingPopupPage());
                    if (TextButtonContactMe == "No")
                    {
                        TextButtonContactMe = "Yes";
                        ContactMeColor = "#5c2d91";
                        ContactMe = true;
                    }
                    else
                    {
                        TextButtonContactMe = "No";
                        ContactMeColor = "#b4a0ff";
                        ContactMe = false;
                    }
                    // Builds a user carrying every field of the signed-in user with the new flag;
                    // the same object is written both remotely and locally.
                    var usertoChangeAux = new User { Id = UserManager.UserObject.Id, ObjectId = UserManager.UserObject.ObjectId, UserName = UserManager.UserObject.UserName, Email = UserManager.UserObject.Email, ContactMe = ContactMe };
                    // The PUT sends the whole user object built above, not just the flag.
                    await CloudService.InvokeApiAsync("/tables/user/", usertoChangeAux, HttpMethod.Put);
                    UserManager.UserObject.ContactMe = ContactMe;
                    await LoadingPopupPage.Instance.Twist();

                    await App.unitOfWork.UserRepository.UpdateAsync(usertoChangeAux);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                // Closes the loading popup; unlike the detail page, no error alert follows.
                await PopupNavigation.PopAllAsync();
            }
        }


        async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Calls the API only when the cached list is null or empty, so a filled cache is kept for
        /// the rest of the session.
        /// </summary>
        private async void LoadEthnicities()
        {
            try
            {
                if (Utils.Ethnicities == null || Utils.Ethnicities.Count == 0)
                {
                    var response = await CloudService.InvokeApiAsync("/tables/ethnicity", HttpMethod.Get);
                    if (response.HasValues)
                    {
                        Utils.Ethnicities = response.ToObject<List<Ethnicity>>();
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        /// <summary>
        /// Downloads only when the cache is empty. After that, every entry in
        /// Utils.RelationshipTypes is added to the local repository on each call, whether it was
        /// just fetched or already cached.
        /// </summary>
        private async void LoadRelationshipTypes()
        {
            try
            {
                if (Utils.RelationshipTypes == null || Utils.RelationshipTypes.Count == 0)
                {
                    var response = await CloudService.InvokeApiAsync("/tables/RelationshipType", HttpMethod.Get);
                    if (response.HasValues)
                    {
                        Utils.RelationshipTypes = response.ToObject<List<RelationshipType>>();
                    }
                }
                var relationshipTypesResponse = App.unitOfWork.RelationshipTypeRepository.GetAllAsync();
                foreach (var item in Utils.RelationshipTypes)
                {
                    await App.unitOfWork.RelationshipTypeRepository.AddAsync(item);
                }
                relationshipTypesResponse = App.unitOfWork.RelationshipTypeRepository.GetAllAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        /// <summary>
        /// Does nothing while IsBusy is set, and shows an alert instead of navigating in offline
        /// mode.
        /// </summary>
        async Task AcceptInvitation()
        {

            if (IsBusy)
                return;

            if (App.OfflineMode)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Offline mode", "Please check your internet connection and try again to access this functionality.", "OK");
                return;
            }
            try
            {
                await NavigationService.NavigateAsync("ProfileInvitation");
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        public Command LoginCommand { get; }

        /// <summary>
        /// Uses the same mapping as the toggle, true to "Yes" with #5c2d91 and false to "No" with
        /// #b4a0ff; ContactMeTextColor keeps the "White" set by the constructor.
        /// </summary>
        void InitializeContactMe()
        {
            if (UserManager.UserObject.ContactMe)
            {
                ContactMe = true;
                TextButtonContactMe = "Yes";
                ContactMeColor = "#5c2d91";
            }
            else
            {
                ContactMe = false;
                TextButtonContactMe = "No";
                ContactMeColor = "#b4a0ff";
            }
        }

        /// <summary>
        /// Only the presence of the "from" key counts and its value is ignored; nothing here sets
        /// FromHome back to false.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("from"))
            {
                FromHome = true;
            }
        }
    }
}
