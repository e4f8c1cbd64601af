/*
 * Backs the baby profile page, which either registers a new profile or edits the one cached in
 * UserManager.BabyProfileObject, with Title (from the "from" navigation parameter) choosing the
 * mode. The constructor starts InitializeAsync, which fills the pickers and copies any cached
 * profile into the bound fields. The commands then drive picture capture, saving, deleting and
 * leaving the page. Saving first runs Validate, which parses Length and Weight into _length and
 * _weight, and then sends a PUT or POST through CloudService. On success it updates the shared
 * UserManager and Utils state and navigates according to Title.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Newtonsoft.Json.Linq;
using PrivaRo.Infrastructure;
using PrivaRo.Abstractions;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using PrivaRo.Views;
using System.Net.Http;
using System.Net.Http.Headers;

namespace PrivaRo.ViewModels
{
    public class ProfileViewModel : AppMapViewModelBase
    {
        /// <summary>
        /// Holds the most recently constructed instance, so other code can reach the live view
        /// model without a reference to it.
        /// </summary>
        public static ProfileViewModel Instance;
        private string _title;
        /// <summary>
        /// Set only as a side effect of Validate parsing Length and Weight. SaveData and
        /// UpdateUserManagerBabyProfile read these numbers, not the bound strings.
        /// </summary>
        private double _length;
        private double _weight;
        private string _imageSource;
        private string _imageUri;
        public bool _isLocalPic = true;
        public bool _isEnabledWeight = true;
        public bool _isUserPic;
        public bool _loadingImage;
        public IPageDialogService _dialogService;

        private int genderSelectedIndex;
        private int relationshipSelectedIndex;
        /// <summary>
        /// Starts at -1 so that no ethnicity counts as chosen until the setter receives a real
        /// index.
        /// </summary>
        private int _ethnicitySelectedIndex = -1;
        private DateTime _birthDay = DateTime.Today;
        private DateTime _returnWorkDate = DateTime.Today;
        private bool _isEnableRelationshipTypes = true;
        private DateTime _maxDate = DateTime.Now;
        public List<RelationshipType> _relationshipTypes;
        public List<Ethnicity> _ethnicities;
        private bool _deleteProfileIsVisible;
        /// <summary>
        /// Bytes of the resized picture taken or picked during this visit to the page. While it is
        /// null, saving leaves the picture fields of the profile untouched.
        /// </summary>
        byte[] ImageStream;
        public string CmdParam { get; set; }
        public string UserName { get; set; }
        public string BabyName { get; set; }
        /// <summary>
        /// The raw text bound to the entry; it becomes a number only when Validate parses it.
        /// </summary>
        public string Length { get; set; }
        public string Weight { get; set; }
        public Command ButtonLeftCommand { get; set; }

        public Command SaveCommand { get; }
        public Command UploadPictureCommand { get; }
        public Command TakePictureCommand { get; }
        public Command DeleteDataCommand { get; }

        public Gender SelectedGender { get; set; }
        /// <summary>
        /// The picker index is cast straight to Gender. Genders lists the enum names in value
        /// order, so the cast lines up only while the enum values run 0, 1, 2… with no gaps.
        /// </summary>
        public int GenderSelectedIndex
        {
            get { return genderSelectedIndex; }
            set
            {
                if (genderSelectedIndex != value)
                {
                    SelectedGender = (Gender)value;
                    SetProperty(ref genderSelectedIndex, value);
                }
            }
        }

        /// <summary>
        /// Builds the picker labels from the Gender enum names with camel case split, so index i in
        /// this list is the i-th enum value.
        /// </summary>
        public List<string> Genders => (from b 
                                        in Enum.GetNames(typeof(Gender))
                                        select StringExtensions.SplitCamelCase(b)).ToList();

        public string ImageSource
        {
            get { return _imageSource; }
            set { SetProperty(ref _imageSource, value); }
        }
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string ImageUri
        {
            get { return _imageUri; }
            set { SetProperty(ref _imageUri, value); }
        }

        public bool IsLocalPic
        {
            get { return _isLocalPic; }
            set { SetProperty(ref _isLocalPic, value); }
        }

        public bool IsEnabledWeight
        {
            get { return _isEnabledWeight; }
            set { SetProperty(ref _isEnabledWeight, value); }
        }        
        
        public bool LoadingImage
        {
            get { return _loadingImage; }
            set { SetProperty(ref _loadingImage, value); }
        }

        public bool IsUserPic
        {
            get { return _isUserPic; }
            set { SetProperty(ref _isUserPic, value); }
        }

        public string ZipCode { get; set; }

        public RelationshipType SelectedRelationship { get; set; }
        /// <summary>
        /// Ignores -1, which is both the picker's "no selection" value and FindIndex's "not found"
        /// result. With the index unchanged, the relationship chosen in InitializeAsync stays in
        /// place.
        /// </summary>
        public int RelationshipSelectedIndex
        {
            get { return relationshipSelectedIndex; }
            set
            {
                if (value != -1)
                {
                    if (relationshipSelectedIndex != value)
                    {
                        SelectedRelationship = RelationshipTypes[value];
                        SetProperty(ref relationshipSelectedIndex, value);
                    }
                }
            }
        }

        public List<RelationshipType> RelationshipTypes 
        {
            get { return _relationshipTypes; }
            set { SetProperty(ref _relationshipTypes, value); }
        }

        public Ethnicity SelectedEthnicity { get; set; }
        /// <summary>
        /// Follows the same -1 rule as the relationship index. Unlike the other indexes it writes
        /// the field directly, so no property change is raised here.
        /// </summary>
        public int EthnicitySelectedIndex
        {
            get { return _ethnicitySelectedIndex; }
            set
            {
                if (value != -1)
                {
                    if (_ethnicitySelectedIndex != value)
                    {
                        _ethnicitySelectedIndex = value;
                        SelectedEthnicity = Ethnicities[_ethnicitySelectedIndex];
                    }
                }
            }
        }

        public List<Ethnicity> Ethnicities 
        {
            get { return _ethnicities; }
            set { SetProperty(ref _ethnicities, value); }
        }

        public DateTime BirthDay
        {
            get { return _birthDay; }
            set { SetProperty(ref _birthDay, value); }
        }

        public DateTime ReturnWorkDate
        {
            get { return _returnWorkDate; }
            set { SetProperty(ref _returnWorkDate, value); }
        }

        public bool IsEnableRelationshipTypes
        {
            get { return _isEnableRelationshipTypes; }
            set { SetProperty(ref _isEnableRelationshipTypes, value); }
        }

        public bool DeleteProfileIsVisible
        {
            get { return _deleteProfileIsVisible; }
            set { SetProperty(ref _deleteProfileIsVisible, value); }
        }

        public DateTime MaxDate
        {
            get { return _maxDate; }
            set { SetProperty(ref _maxDate, value); }
        }

        /// <summary>
        /// The task started by the constructor. Callers can await it to know the fields are filled,
        /// and it never faults because InitializeAsync catches its own exceptions.
        /// </summary>
        public Task Initialization { get; private set; }

        public ProfileViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            try
            {
                // Runs first, before the commands exist. InitializeAsync only sets fields, so the
                // commands are not needed yet.
                Initialization = InitializeAsync();

                ButtonLeftCommand = new Command(async () => await TapCommandMethod());
                SaveCommand = new Command(async () => await SaveData());
                UploadPictureCommand = new Command(async () => await UploadPicture());
                TakePictureCommand = new Command(async () => await TakePicture());
                DeleteDataCommand = new Command(async () => await DeleteData());
                _dialogService = dialogService;
                // The catch below reports only synchronous failures in this constructor; errors
                // from initialization surface through InitializeAsync's own alert.
                Instance = this;

            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                Application.Current.MainPage.DisplayAlert("Create Profile Failed", ex.Message, "OK");
            }
        }

        private async Task TapCommandMethod()
        {
            await UpdateOnLeavingPage();
        }

        /// <summary>
        /// Called when the user leaves the page. In registration mode it goes back at once;
        /// otherwise it asks whether to save when any edited field differs from the cached profile.
        /// </summary>
        public async Task UpdateOnLeavingPage()
        {
            if (IsBusy)
                return;

            var answer = false;
            try
            {
                // Registration has no stored profile to compare against, so it returns before the
                // comparison reads UserManager.BabyProfileObject.
                if(Title.Equals("Registration", StringComparison.OrdinalIgnoreCase))
                {
                    await NavigationService.GoBackAsync();
                    return;
                }

                // Length and Weight are compared as text with the stored double's ToString. For
                // example, entering "52.50" against a stored 52.5 gives "52.5", which counts as a
                // change. Dates are compared by day, month and year only, so the time of day is
                // ignored.
                if (BabyName != UserManager.BabyProfileObject.BabyName ||
                    Length != UserManager.BabyProfileObject.Length.ToString() ||
                    Weight != UserManager.BabyProfileObject.Weight.ToString() ||
                    SelectedGender != UserManager.BabyProfileObject.Gender || 
                    ZipCode != UserManager.BabyProfileObject.Zipcode ||
                    ReturnWorkDate.Day != UserManager.BabyProfileObject.ReturnWorkDate.Day ||
                    ReturnWorkDate.Month != UserManager.BabyProfileObject.ReturnWorkDate.Month ||
                    ReturnWorkDate.Year != UserManager.BabyProfileObject.ReturnWorkDate.Year ||
                    BirthDay.Day != UserManager.BabyProfileObject.DateOfBirth.Day ||
                    BirthDay.Month != UserManager.BabyProfileObject.DateOfBirth.Month ||
                    BirthDay.Year != UserManager.BabyProfileObject.DateOfBirth.Year)
                {
                    answer = await DialogService.DisplayAlertAsync("Unsaved changes", "Do you want to save the changes?", "Yes", "No");
                    if(answer)
                    {
                        await SaveData();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                // When the user answers Yes, SaveData does the navigation itself in Profile mode.
                // This fallback only goes back when there was no save: No, no changes, or an
                // exception.
                if(!answer && Title.Equals("Profile", StringComparison.OrdinalIgnoreCase))
                {
                    await NavigationService.GoBackAsync();
                }
            }
        }

        /// <summary>
        /// Fills the pickers and, when a cached profile exists, copies its values into the bound
        /// properties so the page opens in edit state.
        /// </summary>
        async Task InitializeAsync()
        {
            try
            {
                // Tomorrow is the latest date the date pickers accept.
                MaxDate = DateTime.Now.AddDays(1);
                 IsLocalPic = true;
                 IsUserPic = false;
                Ethnicities = Utils.Ethnicities;
                RelationshipTypes = new List<RelationshipType>();
                foreach(var item in Utils.RelationshipTypes)
                {
                    if(item.IsAdmin)
                    {
                        RelationshipTypes.Add(item);
                    }
                }
                // Defaults to the first admin relationship type. This needs at least one admin
                // type in Utils.RelationshipTypes, otherwise the indexer throws and the catch
                // below shows the alert.
                SelectedRelationship = RelationshipTypes[0];
                ImageUri = "baby.jpg";

                if (UserManager.BabyProfileObject != null)
                {
                    BabyName = UserManager.BabyProfileObject.BabyName;
                    BirthDay = UserManager.BabyProfileObject.DateOfBirth;
                    if(!string.IsNullOrEmpty(UserManager.BabyProfileObject.EthnicityId))
                    {
                        // If the stored id matches nothing, FindIndex returns -1 and the setter
                        // ignores it, so no ethnicity is selected.
                        EthnicitySelectedIndex = Ethnicities.FindIndex(a => a.Id == UserManager.BabyProfileObject.EthnicityId);
                    }
                    SelectedGender = UserManager.BabyProfileObject.Gender;
                    // Writes the backing field, which skips the setter's cast and change
                    // notification, since SelectedGender is already set on the line above.
                    genderSelectedIndex = (int)SelectedGender;
                    Length = UserManager.BabyProfileObject.Length.ToString();
                    Weight = UserManager.BabyProfileObject.Weight.ToString();
                    ZipCode = UserManager.BabyProfileObject.Zipcode;
                    ReturnWorkDate = UserManager.BabyProfileObject.ReturnWorkDate;

                    // An ImageType marks a stored picture, so the view switches from the default
                    // local image to the profile's picture path.
                    if (!string.IsNullOrEmpty(UserManager.BabyProfileObject.ImageType))
                    {
                        ImageSource = UserManager.BabyProfileObject.Picture;
                        IsLocalPic = false;
                        IsUserPic = true;
                    }

                    // Single() requires exactly one relationship on the cached profile; any other
                    // count throws and is reported by the catch.
                    var relationshipObject = UserManager.BabyProfileObject.Relationships.Single();
                    if(!string.IsNullOrEmpty(relationshipObject.RelationshipTypeId))
                    {
                        RelationshipSelectedIndex = RelationshipTypes.FindIndex(a => a.Id == relationshipObject.RelationshipTypeId);
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                await Application.Current.MainPage.DisplayAlert("Profile Initialization", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Takes the page mode from the "from" parameter. Profile mode locks the relationship and
        /// weight inputs and shows the delete option; other titles leave the defaults.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("from"))
            {
                Title = (string)parameters["from"];
                if(Title.Equals("Profile", StringComparison.OrdinalIgnoreCase))
                {
                    IsEnableRelationshipTypes = false;
                    IsEnabledWeight = false;
                    DeleteProfileIsVisible = true;
                }
            }
        }

        /// <summary>
        /// Validates the input, builds a BabyProfile from the bound fields, and updates or creates
        /// it on the server. It then refreshes the cached state and navigates according to Title.
        /// </summary>
        async Task SaveData()
        {
            if (IsBusy)
                return;

            // The loading popup is pushed before validation. The finally block pops every popup,
            // so it also closes when validation fails and the method returns early.
            await PopupNavigation.PushAsync(new LoadingPopupPage());

            try
            {
                // Validate must run before the fields are read below, because it is what fills
                // _length and _weight.
                if (!Validate())
                    return;

                var babyProfileObj = new BabyProfile();

                babyProfileObj.BabyName = BabyName;
                babyProfileObj.Length = _length;
                babyProfileObj.Weight = _weight;
                babyProfileObj.Gender = SelectedGender;
                babyProfileObj.EthnicityId = SelectedEthnicity == null ? null : SelectedEthnicity.Id;
                // With no new picture, the picture fields stay null in the request.
                if (ImageStream != null)
                {
                    babyProfileObj.ImageStream = ImageStream;
                    babyProfileObj.Picture = ImageSource;
                    babyProfileObj.ImageType = Path.GetExtension(ImageSource);
                }
                babyProfileObj.DateOfBirth = BirthDay;
                babyProfileObj.Zipcode = ZipCode;
                babyProfileObj.ReturnWorkDate = ReturnWorkDate;
                babyProfileObj.Relationships = new List<Relationship>();
                babyProfileObj.Relationships.Add(new Relationship()
                {
                    RelationshipTypeId = SelectedRelationship.Id,
                    UserId = UserManager.UserObject.Id
                });
                // A cached profile means edit mode. The new object reuses its Id and is sent as a
                // PUT with the id in the query string.
                if (UserManager.BabyProfileObject != null)
                {
                    babyProfileObj.Id = UserManager.BabyProfileObject.Id;
                    var result = await CloudService.InvokeApiAsync(string.Format("/tables/BabyProfile?id={0}", UserManager.BabyProfileObject.Id), babyProfileObj, HttpMethod.Put);
                        
                    if (result != null)
                    {
                        // Copies the saved values into the cached profile so later change checks
                        // compare against what was just sent.
                        UpdateUserManagerBabyProfile(babyProfileObj);
                        await LoadingPopupPage.Instance.Twist();
                    }
                }
                else
                {
                    // With no cached profile a new one is created by POST, and the response is
                    // read as the new profile's id string.
                    var result = await CloudService.InvokeApiAsync("/tables/BabyProfile", babyProfileObj, HttpMethod.Post);

                    if (result != null)
                    {
                        babyProfileObj.Id = result.ToObject<string>();
                        // Inserts before the last entry of Utils.BabyProfiles, so whatever was
                        // last stays last. With three entries, the new profile goes to index 2 and
                        // the old third entry moves to index 3.
                        Utils.BabyProfiles.Insert(Utils.BabyProfiles.Count - 1, babyProfileObj);
                        UserManager.BabyProfileObject = babyProfileObj;

                        // Add a new tag with the id of the babyprofile to store the device id
                        JArray deviceTag = new JArray();
                        deviceTag.Add(UserManager.BabyProfileObject.Id);

                        // Registers the new profile id as a notification tag for this
                        // installation, so this device is tied to the profile.
                        await CloudService.InvokeApiAsync("/xamunotifications/updatetags/"+App.InstallationId, deviceTag, HttpMethod.Post);
                        

                        await LoadingPopupPage.Instance.Twist();
                    }
                }

                // This navigation runs whether or not the server returned a result. Profile mode
                // goes back and passes "from" = "Profile"; registration moves on to
                // InformationPage.
                if (Title.Equals("Profile", StringComparison.OrdinalIgnoreCase))
                {
                    var parameters = new NavigationParameters
                    {
                        { "from", "Profile" }
                    };
                    await NavigationService.GoBackAsync(parameters, true);
                }
                else if (Title.Equals("Registration", StringComparison.OrdinalIgnoreCase))
                {
                    NavigateAbsoluteCommand.Execute("InformationPage");
                }
            }
            catch (UnauthorizedAccessException)
            {
                // An UnauthorizedAccessException gets its own handling through
                // NotifyUnauthenticated instead of the generic error handler.
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                await PopupNavigation.PopAllAsync();
            }
        }

        /// <summary>
        /// Mirrors the fields just sent into the shared cached profile. It reads the view model's
        /// own fields, and Id and Relationships are not touched.
        /// </summary>
        private void UpdateUserManagerBabyProfile(BabyProfile babyProfileObj)
        {
            UserManager.BabyProfileObject.BabyName = BabyName;
            UserManager.BabyProfileObject.Length = _length;
            UserManager.BabyProfileObject.Weight = _weight;
            UserManager.BabyProfileObject.Gender = SelectedGender;
            UserManager.BabyProfileObject.EthnicityId = SelectedEthnicity == null ? null : SelectedEthnicity.Id;
            if (ImageStream != null)
            {
                UserManager.BabyProfileObject.ImageStream = ImageStream;
                UserManager.BabyProfileObject.Picture = ImageSource;
                UserManager.BabyProfileObject.ImageType = Path.GetExtension(ImageSource);
            }
            UserManager.BabyProfileObject.DateOfBirth = BirthDay;
            UserManager.BabyProfileObject.Zipcode = ZipCode;
            UserManager.BabyProfileObject.ReturnWorkDate = ReturnWorkDate;
        }

        /// <summary>
        /// Fetches every profile for the current user and caches the one whose Id matches. It
        /// returns true whenever the response has any values, even when no id matches and the cache
        /// becomes null.
        /// </summary>
        private async Task<bool> GetUserManagerBabyProfile(string babyProfileId)
        {
            var result = await CloudService.InvokeApiAsync("/tables/BabyProfile/BabyProfileByUserId/" + UserManager.UserObject.Id, HttpMethod.Get);

            if (result.HasValues)
            {
                UserManager.BabyProfileObject = result.ToObject<List<BabyProfile>>().Where(x => x.Id == babyProfileId).FirstOrDefault();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Collects every problem into one message and shows it in a single alert. As a side effect
        /// it stores the parsed Length and Weight in _length and _weight.
        /// </summary>
        bool Validate()
        {
            var errorMsg = new StringBuilder();

            // Both branches give the same message, so an empty name and a whitespace-only name are
            // rejected alike.
            if (string.IsNullOrEmpty(BabyName))
            {
                errorMsg.Append("Please insert the Baby Name." + Environment.NewLine);
            }
            else if (string.IsNullOrWhiteSpace(BabyName))
            {
                errorMsg.Append("Please insert the Baby Name." + Environment.NewLine);
            }

            // TryParse uses the current culture and leaves 0 on failure. For example, "52.5" gives
            // 52.5, while "abc" leaves _length at 0 and adds an error.
            if (!double.TryParse(Length, out _length))
            {
                errorMsg.Append("Please insert a valid Length." + Environment.NewLine);
            }

            if (!double.TryParse(Weight, out _weight))
            {
                errorMsg.Append("Please insert a valid Weight." + Environment.NewLine);
            }

            // Any text in the builder means at least one check failed. The alert is not awaited,
            // so false is returned while it is still showing.
            if (!string.IsNullOrEmpty(errorMsg.ToString()))
            {
                Application.Current.MainPage.DisplayAlert("Information:", errorMsg.ToString(), "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks that photo picking is supported, makes sure storage permission is granted, then
        /// lets the user pick a photo and hands it to StoreImage. LoadingImage is reset on every
        /// exit path.
        /// </summary>
        public async Task UploadPicture()
        {
            try
            {
                await Plugin.Media.CrossMedia.Current.Initialize();

                if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Upload", "Picking a photo is not supported", "OK");
                    return;
                }


                // Permission flow: check the current status, show a rationale if the platform asks
                // for one, then request. Only a Granted result, from the check or from the
                // request, goes on to the picker.
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage))
                    {
                        await Application.Current.MainPage.DisplayAlert("Need Access", "Need file access", "OK");
                    }

                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Plugin.Permissions.Abstractions.Permission.Storage))
                        status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    LoadingImage = true;
                    // Returns null when the user cancels, which ends the method with the spinner
                    // cleared and no image change.
                    var file = await CrossMedia.Current.PickPhotoAsync();
                    if (file == null)
                    {
                        LoadingImage = false;
                        return;
                    }

                    StoreImage(file);
                    LoadingImage = false;
                }
                else
                {
                    LoadingImage = false;
                    await Application.Current.MainPage.DisplayAlert("Access Denied", "Can not continue, try again.", "OK");
                }

            }
            catch (Exception ex)
            {
                LoadingImage = false;
                ExceptionHandling.HandleException(ex);
                await Application.Current.MainPage.DisplayAlert("No Picture Uploaded", "Please be sure Photos is not 'Disabled': "+ ex.Message, "OK");
            }
        }

        /// <summary>
        /// Works the same way as UploadPicture, but checks camera availability and camera
        /// permission and captures a new photo under a fixed file name.
        /// </summary>
        public async Task TakePicture()
        {

            try
            {
                await Plugin.Media.CrossMedia.Current.Initialize();

                if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Access", "No Camera available", "OK");
                    return;
                }

                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Camera))
                    {
                        await Application.Current.MainPage.DisplayAlert("Need Access", "Need camara access", "OK");
                    }

                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Plugin.Permissions.Abstractions.Permission.Camera))
                        status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    LoadingImage = true;
                    // The fixed name means each capture uses the same file name, which also
                    // becomes the name passed to SaveImage.
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Name = "takedPicture.jpg"
                    });
                    if (file == null)
                    {
                        LoadingImage = false;
                        return;
                    }

                    StoreImage(file);
                    LoadingImage = false;
                }
                else
                {
                    LoadingImage = false;
                    await Application.Current.MainPage.DisplayAlert("Camara Denied", "Can not continue, try again.", "OK");
                }

            }
            catch (Exception ex)
            {
                LoadingImage = false;
                ExceptionHandling.HandleException(ex);
                await Application.Current.MainPage.DisplayAlert("No Picture", ex.Message, "OK");
            }
        }

        /// <summary>
        /// After confirmation, deletes the cached profile on the server, removes it from
        /// Utils.BabyProfiles and resets navigation to ProfileOptions.
        /// </summary>
        async Task DeleteData()
        {
            try
            {
                if (await _dialogService.DisplayAlertAsync("Are you sure?", "All data will be permanently deleted and irrecoverable", "Yes", "No"))
                {
                    await PopupNavigation.PushAsync(new LoadingPopupPage());
                    // The request carries both the profile id and the current user id. It needs
                    // UserManager.BabyProfileObject to be set, which is the case in Profile mode,
                    // where the delete option is shown.
                    await CloudService.InvokeApiAsync(string.Format("/tables/babyprofile/{0}?userId={1}", UserManager.BabyProfileObject.Id, UserManager.UserObject.Id), HttpMethod.Delete);
                    await LoadingPopupPage.Instance.Twist();
                    Utils.BabyProfiles.Remove(UserManager.BabyProfileObject);
                    NavigateAbsoluteCommand.Execute("ProfileOptions");
                }
            }
            catch(Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                // Pops all popups, including when the user answered No and none was pushed.
                await PopupNavigation.PopAllAsync();
            }
        }

        /// <summary>
        /// Copies the media file into memory, disposes it, resizes the bytes and writes them to
        /// local storage. It then switches the view from the default image to the user's picture.
        /// </summary>
        private void StoreImage(MediaFile file)
        {
            var photo = new Photo();
            var filename = Path.GetFileName(file.Path);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The media file is copied fully into memory and then disposed, with its stream,
                // so neither is used after this point.
                using (Stream stream = file.GetStream())
                    stream.CopyTo(memoryStream);
                file.Dispose();
                photo.ImageStream = memoryStream.ToArray();
            }
            // The 350 by 350 values are passed to the platform IFileUtil resize; the result
            // replaces ImageStream, and SaveData sends this resized data.
            ImageStream = ResizeImage(photo.ImageStream, 350.0f, 350.0f);
            // SaveImage is async void, so StoreImage does not wait for the file write. ImageSource
            // changes only after the write finishes, and errors there do not reach the callers'
            // catch blocks.
            SaveImage(filename);
            IsLocalPic = false;
            IsUserPic = true;
        }

        /// <summary>
        /// Writes ImageStream under the given name through the platform IFileUtil, then points
        /// ImageSource at the file. SaveData later takes the picture path and its extension from
        /// that path.
        /// </summary>
        public async void SaveImage(string imageName)
        {
            var fileUtil = DependencyService.Get<IFileUtil>();
            await fileUtil.SaveImage(ImageStream, 
                                     imageName,
                                     null);
            // Builds the path as the root folder plus "/" plus the file name. For example, a root
            // folder of "/data/files" and "takedPicture.jpg" give "/data/files/takedPicture.jpg",
            // whose extension SaveData stores as ImageType.
            ImageSource = string.Format("{0}/{1}", fileUtil.GetRootFolder().Path, imageName);
            LoadingImage = false;
        }

        /// <summary>
        /// Passes the bytes and target size to the platform IFileUtil service and returns its
        /// result.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, float x, float y)
        {
            return DependencyService.Get<IFileUtil>().ResizeImage(imageData, x, y);
        }
    }
}
