/*
 * Drives the page that creates or edits one milestone, including an optional photo. OnNavigatingTo
 * switches to edit mode when navigation passes "from" equal to "edit": it copies the fields of
 * MilestonesListPageViewModel.Instance.SelectedMilestone and turns on DeleteButton, and
 * SaveCommand then routes to UpdateMilestone (PUT) instead of SaveData (POST). A picture from
 * UploadPicture or TakePicture goes through StoreImage, which keeps resized bytes in ImageStream
 * and a device path in ImageSource. Both save paths attach the image only when ImageStream is set.
 * Each remote call shows a LoadingPopupPage, clears all popups in its finally block and navigates
 * back on success.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using PrivaRo.Abstractions;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    public class AddMilestoneViewModel : AppMapViewModelBase
    {
        /// <summary>
        /// Holds the most recently constructed view model. It is assigned as the last step of the
        /// constructor, so each new page view model replaces it.
        /// </summary>
        public static AddMilestoneViewModel Instance;
        public String _toolbarTitle = "Add a Milestone";
        public bool _loadingImage;
        public bool _deleteButton;
        /// <summary>
        /// _isLocalPic and _isUserPic are always set as a pair, one true and one false, by the
        /// constructor, StoreImage and OnNavigatingTo.
        /// </summary>
        public bool _isLocalPic = true;
        public bool _isUserPic;
        private string _imageSource;
        private string _selectedTitle;
        public bool _customEnabled;
        /// <summary>
        /// Resized bytes of the last stored picture. It stays null until StoreImage runs, and both
        /// saves copy image fields only when it is non-null. An edit without a new picture
        /// therefore sends a Milestone whose ImageStream, ImagePath and ImageType are left at their
        /// defaults.
        /// </summary>
        private byte[] ImageStream;
        private IPageDialogService _dialogService;

        public ICommand EditPhotoCommand { get; }
        public ICommand UnFocusedCustomCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand UpdateCommand { get; }
        public ICommand FocusedMilestone { get; }
        public Command SaveCommand { get; }

        /// <summary> The title for the toolbar on top of the page </summary>
        public string ToolbarTitle
        {
            get { return _toolbarTitle; }
            set { SetProperty(ref _toolbarTitle, value); }
        }

        /// <summary>
        /// indicates whether the image is being loaded
        /// </summary>
        public bool LoadingImage
        {
            get { return this._loadingImage; }
            set { SetProperty(ref this._loadingImage, value); }
        }

        /// <summary> Determines if the delete button appears or not </summary>
        public bool DeleteButton
        {
            // Besides showing the delete button, a true value marks edit mode: SaveDataOrUpdate
            // reads it to choose UpdateMilestone over SaveData.
            get { return _deleteButton; }
            set { SetProperty(ref _deleteButton, value); }
        }
        public ICommand ButtonLeftCommand { get; }
        private string _milestoneDescription;
        private DateTime _milestoneDate;

        /// <summary> The milestone description </summary>
        public string MilestoneDescription
        {
            get { return _milestoneDescription; }
            set { SetProperty(ref _milestoneDescription, value); }
        }

        /// <summary> The date of the milestone </summary>
        public DateTime MilestoneDate
        {
            get { return _milestoneDate; }
            set { SetProperty(ref _milestoneDate, value); }
        }

        /// <summary> The selected milestone title </summary>
        public string SelectedTitle
        {
            get { return _selectedTitle; }
            set
            {
                SetProperty(ref _selectedTitle, value);
                // Every assignment dismisses all open popups without awaiting, including the one
                // OnNavigatingTo makes in edit mode. After a choice, this closes the title picker
                // popup.
                PopupNavigation.PopAllAsync(true);
            }
        }

        /// <summary> The milestone custom boolean flag </summary>
        public bool CustomEnabled
        {
            get { return _customEnabled; }
            set { SetProperty(ref _customEnabled, value); }
        }

        /// <summary> The milestone image source flag </summary>
        public bool IsLocalPic
        {
            get { return _isLocalPic; }
            set { SetProperty(ref _isLocalPic, value); }
        }

        /// <summary> The milestone image source flag </summary>
        public bool IsUserPic
        {
            get { return _isUserPic; }
            set { SetProperty(ref _isUserPic, value); }
        }

        /// <summary> The milestone image source </summary>
        public string ImageSource
        {
            get { return _imageSource; }
            set { SetProperty(ref _imageSource, value); }
        }

        public AddMilestoneViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _milestoneDate = DateTime.Now;
            _dialogService = dialogService;
            // Starts with the local-picture flag set. _selectedTitle gets placeholder text that
            // both save paths compare literally to reject a milestone with no chosen title.
            IsLocalPic = true;
            IsUserPic = false;
            //Initial values for Picker
            _selectedTitle = "Select your milestone";

            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());

            DeleteCommand = new Command(async () => await DeleteMilestone());

            UpdateCommand = new Command(async () => await UpdateMilestone());

            SaveCommand = new Command(async () => await SaveDataOrUpdate());

            EditPhotoCommand = new Command(async () => await PhotoOptions());

            // Published only after every command exists, so code that reaches the view model
            // through Instance sees it fully built.
            Instance = this;
        }
        /// <summary>
        /// Bound to SaveCommand. DeleteButton becomes true only when OnNavigatingTo enters edit
        /// mode, so an existing milestone gets a PUT and a new one gets a POST.
        /// </summary>
        private async Task SaveDataOrUpdate()
        {
            if (DeleteButton)
            {
                await UpdateMilestone();
            }
            else
            {
                await SaveData();
            }
        }
        /// <summary>
        /// updates the object only
        /// </summary>
        /// <returns></returns>
        private async Task UpdateMilestone()
        {
            if (IsBusy)
                return;
            // The loading popup goes up before validation. Every exit, including the
            // placeholder-title return, passes through finally, which closes all popups.
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new LoadingPopupPage());
            try
            {
                Milestone newEntry = new Milestone();
                // The id comes from the milestone selected on the list page, the same record
                // OnNavigatingTo copied from, so the PUT targets that record.
                newEntry.Id = MilestonesListPageViewModel.Instance.SelectedMilestone.Id;
                //Image change
                if (ImageStream != null)
                {
                    newEntry.ImageStream = ImageStream;
                    newEntry.ImagePath = ImageSource;
                    // ImageType is the extension including its dot; for example, a path ending in
                    // photo.jpg gives ".jpg". OnNavigatingTo treats a non-null ImageType as the
                    // sign that a milestone has its own picture.
                    newEntry.ImageType = Path.GetExtension(ImageSource);
                }
                newEntry.Description = MilestoneDescription;
                newEntry.Date = MilestoneDate;
                // CheckTitleId runs before the placeholder check below, so any text, including the
                // placeholder, is mapped first, and unknown titles fall back to the Custom type's
                // id.
                newEntry.MilestoneTitleTypeId = CheckTitleId(SelectedTitle);
                newEntry.Title = SelectedTitle;
                // Exact, case-sensitive comparison with the constructor's placeholder. An unchosen
                // title is refused here, before any network call.
                if (SelectedTitle.Equals("Select your milestone"))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                    await _dialogService.DisplayAlertAsync("Error", "Please select a Milestone or enter your Custom entry", "OK");
                    return;
                }
                else
                {
                    if (UserManager.BabyProfileObject != null)
                    {
                        newEntry.BabyProfileId = UserManager.BabyProfileObject.Id;

                        // PUT to the milestone table. A null result is treated as failure and
                        // keeps the user on the page.
                        var resultObject = await CloudService.InvokeApiAsync("/tables/milestone", newEntry, HttpMethod.Put);
                        if (resultObject != null)
                        {
                            // On success, LoadingPopupPage.Instance.Twist is awaited before
                            // navigating back. The finally block still clears popups afterwards.
                            await LoadingPopupPage.Instance.Twist();
                            await NavigationService.GoBackAsync();
                            return;
                        }
                        else
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                            await _dialogService.DisplayAlertAsync("Try again", "Milestone updated failed", "OK");
                            return;
                        }
                    }
                    else
                    {
                        // With no baby profile, this alert shows while the loading popup is still
                        // up, and finally removes the popup afterwards.
                        await _dialogService.DisplayAlertAsync("Try again", "Milestone updated failed", "OK");
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // An unauthorized failure goes to the inherited NotifyUnauthenticated instead of
                // the general exception handler.
                NotifyUnauthenticated();
                return;
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                return;
            }
            finally
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
            }
        }
        /// <summary>
        /// deletes the milestone through the remote service
        /// </summary>
        /// <returns></returns>
        private async Task DeleteMilestone()
        {
            if (IsBusy)
                return;
            // The loading popup is pushed before the confirmation dialog, so the dialog appears
            // over it. Answering No falls through to finally, which closes the popup.
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new LoadingPopupPage());
            try
            {
                if (UserManager.BabyProfileObject != null)
                {
                    var res = await _dialogService.DisplayAlertAsync("Confirm", "Are you sure you want to delete this milestone?", "Yes", "No");
                    if (res)
                    {
                        string idForDelete = MilestonesListPageViewModel.Instance.SelectedMilestone.Id;

                        // The DELETE request addresses the record by appending the selected
                        // milestone's id to the table path; for example, id abc gives
                        // /tables/milestone/abc.
                        var resultObject = await CloudService.InvokeApiAsync("/tables/milestone/" + idForDelete, HttpMethod.Delete);
                        if (resultObject != null)
                        {
                            await LoadingPopupPage.Instance.Twist();
                            await NavigationService.GoBackAsync();
                            return;
                        }
                        else
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                            await _dialogService.DisplayAlertAsync("Try again", "Milestone deleted failed", "OK");
                            return;
                        }

                    }

                }
                else
                {
                    await _dialogService.DisplayAlertAsync("Try again", "Milestone deleted failed", "OK");
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                NotifyUnauthenticated();
                return;
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                return;
            }
            finally
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
            }
        }
        /// <summary>
        /// goes back
        /// </summary>
        /// <returns></returns>
        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync();
        }
        private async Task PhotoOptions()
        {
            // Only shows PictureOptionsPopUp with "Milestone" as its argument and returns; this
            // method reads and stores no image.
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new PictureOptionsPopUp("Milestone"));
        }
        /// <summary>
        /// Saves the object through the remote service
        /// </summary>
        /// <returns></returns>
        private async Task SaveData()
        {
            if (IsBusy)
                return;
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new LoadingPopupPage());
            try
            {
                // Same flow as UpdateMilestone, but the Milestone is built without an Id and sent
                // with POST to create a new record.
                Milestone newEntry = new Milestone();
                //Image change
                if (ImageStream != null)
                {
                    newEntry.ImageStream = ImageStream;
                    newEntry.ImagePath = ImageSource;
                    newEntry.ImageType = Path.GetExtension(ImageSource);
                }
                newEntry.Description = MilestoneDescription;
                newEntry.Date = MilestoneDate;
                newEntry.MilestoneTitleTypeId = CheckTitleId(SelectedTitle);
                newEntry.Title = SelectedTitle;
                if (SelectedTitle.Equals("Select your milestone"))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                    await _dialogService.DisplayAlertAsync("Error", "Please select a Milestone or enter your Custom entry", "OK");
                    return;
                }
                else
                {
                    if (UserManager.BabyProfileObject != null)
                    {
                        newEntry.BabyProfileId = UserManager.BabyProfileObject.Id;

                        var resultObject = await CloudService.InvokeApiAsync("/tables/milestone", newEntry, HttpMethod.Post);
                        if (resultObject != null)
                        {
                            await LoadingPopupPage.Instance.Twist();
                            await NavigationService.GoBackAsync();
                            return;
                        }
                        else
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                            await _dialogService.DisplayAlertAsync("Try again", "Milestone add failed", "OK");
                        }
                    }
                    else
                    {
                        // Unlike the matching branch in UpdateMilestone, this one closes popups
                        // before showing its alert.
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                        await _dialogService.DisplayAlertAsync("Try again", "Milestone add failed", "OK");
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                NotifyUnauthenticated();
                return;
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                return;
            }
            finally
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
            }
        }
        /// <summary>
        /// Maps a display title to its type id through an exact match in Utils.MilestonesTitles,
        /// and the first match wins. Any unmatched text, such as a custom entry or the placeholder,
        /// gets the id of the entry titled "Custom".
        /// </summary>
        public string CheckTitleId(string title)
        {
            var type = PrivaRo.Infrastructure.Utils.MilestonesTitles.Where(x => x.Title == title).FirstOrDefault();

            if (type != null)
            {
                return type.Id;
            }
            else
            {
                return PrivaRo.Infrastructure.Utils.MilestonesTitles.Where(x => x.Title == "Custom").FirstOrDefault().Id;
            }

        }
        /// <summary>
        /// Returns the Title of every entry in Utils.MilestonesTitles, keeping list order and
        /// duplicates.
        /// </summary>
        private List<string> GetMilestonesTitlesValues()
        {
            var values = new List<string>();

            foreach (var value in Infrastructure.Utils.MilestonesTitles)
                values.Add(value.Title);

            return values;
        }
        public async Task UploadPicture()
        {
            try
            {
                // Initialize must complete before the support flags below are read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Upload", "Picking a photo is not supported", "OK");
                    return;
                }
                // If storage permission is not granted, a rationale alert may be shown first, and
                // then the permission is requested. The returned status is used only when the
                // result contains the Storage key; otherwise the earlier status is kept.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await Application.Current.MainPage.DisplayAlert("Need Access", "Need file access", "OK");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Permission.Storage))
                        status = results[Permission.Storage];
                }
                if (status == PermissionStatus.Granted)
                {
                    // LoadingImage is true only while picking and storing. Each exit clears it: a
                    // cancelled pick, a denial and the catch block.
                    LoadingImage = true;
                    var file = await CrossMedia.Current.PickPhotoAsync();

                    if (file == null)
                    {
                        LoadingImage = false;
                        return;
                    }

                    // StoreImage runs synchronously here, so the picture flags are flipped before
                    // LoadingImage is cleared on the next line.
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
                // The alert appends the exception message to the advice text.
                await Application.Current.MainPage.DisplayAlert("No Picture Uploaded", $"Please be sure Photos is not 'Disabled': {ex.Message}", "OK");
            }
        }


        /// <summary>
        /// Takes a picture with the camera and stores it on the device
        /// </summary>
        /// <returns>The image path.</returns>
        public async Task TakePicture()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                // Both a camera and photo capture support are required; if either is missing, the
                // method stops here with an alert.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Access", "No Camera available", "OK");
                    return;
                }
                // Same permission sequence as UploadPicture, for the Camera permission instead of
                // Storage.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        await Application.Current.MainPage.DisplayAlert("Need Access", "Need camara access", "OK");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Permission.Camera))
                        status = results[Permission.Camera];
                }
                if (status == PermissionStatus.Granted)
                {
                    LoadingImage = true;
                    // The shot is saved to the album under a fixed name. PhotoSize.Custom with
                    // CustomPhotoSize 99 asks the media plugin to scale it to 99 percent of full
                    // size before StoreImage shrinks it further.
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        SaveToAlbum = true,
                        Name = "takedPicture.jpg",
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
                        CustomPhotoSize = 99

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
                await Application.Current.MainPage.DisplayAlert("No Picture", $"{ex.Message}", "OK");
            }
        }
        /// <summary>
        /// Converts the image and calls the save image method
        /// </summary>
        /// <param name="file">File.</param>
        private void StoreImage(MediaFile file)
        {
            // Photo serves only as a holder for the raw bytes. The MediaFile's stream is copied
            // into memory and the file is disposed before resizing.
            Photo photo = new Photo();
            string fileName = Path.GetFileName(file.Path);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (Stream stream = file.GetStream())
                    stream.CopyTo(memoryStream);
                file.Dispose();
                photo.ImageStream = memoryStream.ToArray();
            }

            // Resized to 350 by 350 through the platform IFileUtil. The result replaces
            // ImageStream, which holds the bytes later sent with the milestone.
            ImageStream = ResizeImage(photo.ImageStream, 350, 350);
            // SaveImage is async void and not awaited. StoreImage therefore flips the picture
            // flags and returns while the file write and the ImageSource update may still be
            // pending.
            SaveImage(fileName);
            IsLocalPic = false;
            IsUserPic = true;

        }



        public byte[] ResizeImage(byte[] imageData, float x, float y)
        {
            // Delegates to the IFileUtil implementation that DependencyService resolves, passing
            // the sizes straight through.
            return DependencyService.Get<IFileUtil>().ResizeImage(imageData, x, y);
        }

        public async void SaveImage(string imageName)
        {
            var fileUtil = DependencyService.Get<IFileUtil>();
            await fileUtil.SaveImage(ImageStream, imageName);
            // ImageSource becomes the root folder path, a slash, then the file name; for example,
            // root /data/files and photo.jpg give /data/files/photo.jpg. The saves derive
            // ImageType from this path.
            ImageSource = string.Format("{0}/{1}", fileUtil.GetRootFolder().Path, imageName);
            LoadingImage = false;
        }
        /// <summary>
        /// Called when navigated to.
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            //Receives a value from the navigation to use in the edit option
            if (parameters.ContainsKey("from") && ((string)parameters["from"]).Equals("edit", StringComparison.OrdinalIgnoreCase))
            {
                // Only a "from" parameter equal to "edit", in any letter case, enters edit mode.
                // Otherwise the page keeps its new-milestone defaults from the constructor.
                ToolbarTitle = "Edit a Milestone";
                DeleteButton = true;
                MilestoneDescription = MilestonesListPageViewModel.Instance.SelectedMilestone.Description;
                MilestoneDate = MilestonesListPageViewModel.Instance.SelectedMilestone.Date;
                // Setting SelectedTitle through the property also runs its popup dismissal.
                SelectedTitle = MilestonesListPageViewModel.Instance.SelectedMilestone.Title;

                //For Milestones the exception is to determine if is a new image from camara or local
                if (MilestonesListPageViewModel.Instance.SelectedMilestone.ImageType != null)
                {
                    // A non-null ImageType marks a milestone with its own picture, which is shown
                    // from ImagePath; otherwise the local-picture flag is restored.
                    IsUserPic = true;
                    IsLocalPic = false;
                    ImageSource = MilestonesListPageViewModel.Instance.SelectedMilestone.ImagePath;
                }
                else
                {
                    IsUserPic = false;
                    IsLocalPic = true;
                }
            }
        }
    }
}
