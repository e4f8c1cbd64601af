using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Plugin.Connectivity;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Abstractions;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    /// <summary>
    /// Sign-in. Online, it signs the account in, opens the backend session, gets or creates the
    /// user and loads what the other screens read from UserManager and Utils: the user, the baby
    /// profiles with the "new profile" tile last, relationship types and ethnicities. It keeps the
    /// user, the profiles and the relationship types in the local tables, so that a later sign-in
    /// without a connection can start from them in offline mode. Then it opens ProfileOptions.
    /// </summary>
    public class LoginPageViewModel : AppMapViewModelBase
    {
        /// <summary>
        /// Set by the constructor, so it is the view model of the latest login page; the
        /// invitation page refreshes the profiles through it.
        /// </summary>
        public static LoginPageViewModel Instance;

        public IPageDialogService _dialogService;

        public Command LoginCommand { get; }

        public LoginPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _dialogService = dialogService;
            LoginCommand = new Command(async () => await Login());
            Instance = this;
        }

        /// <summary>
        /// Signs in online, or from the local tables when the device has no connection.
        /// </summary>
        public async Task Login()
        {
            // Ignores a second tap while a sign-in is running.
            if (IsBusy)
                return;

            IsBusy = true;
            ErrorMessage = string.Empty;
            try
            {
                // Nothing of a previous sign-in (or of the user who signed out) is carried over.
                UserManager.BabyProfileObject = new BabyProfile();

                if (!CrossConnectivity.Current.IsConnected)
                {
                    await LoginOffline();
                    return;
                }

                AuthenticationResult result = await App.PCA.AcquireTokenAsync(Locations.Scopes, App.UiParent);
                // The backend answers its record of the account, created on the first sign-in.
                User user = await CloudService.LoginAsync(result.IdToken);
                UserManager.UserObject = user ?? throw new UnauthorizedAccessException("The backend gave no user for the account.");
                await LoadRelationshipTypes();
                await LoadEthnicities();
                await RefreshBabyProfilesByUser();
                await KeepUser(UserManager.UserObject);

                App.OfflineMode = false;
                NavigateAbsoluteCommand.Execute("NavigationPage/ProfileOptions");
            }
            catch (MsalException)
            {
                // The account was not signed in: the user closed the sign-in or gave no account.
                ErrorMessage = "Sign-in was cancelled. Tap Sign in to try again.";
            }
            catch (Exception ex)
            {
                ErrorMessage = "Sign-in failed. Please try again.";
                HandleException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Gets the signed-in user's baby profiles from the backend, saves their photos in the
        /// app folder, keeps them in the local table and sets Utils.BabyProfiles to them followed
        /// by the "new profile" tile (the only item whose Id is null).
        /// </summary>
        public async Task RefreshBabyProfilesByUser()
        {
            List<BabyProfile> profiles = new List<BabyProfile>();
            JToken response = await CloudService.InvokeApiAsync("/tables/BabyProfile/BabyProfileByUserId/" + UserManager.UserObject.Id, HttpMethod.Get);
            if (response != null && response.HasValues)
            {
                profiles = response.ToObject<List<BabyProfile>>();
            }

            IFileUtil fileUtil = DependencyService.Get<IFileUtil>();
            IFolder rootFolder = fileUtil.GetRootFolder();
            foreach (BabyProfile profile in profiles)
            {
                if (!string.IsNullOrEmpty(profile.ImageType) && profile.ImageStream != null)
                {
                    // The same path the profile detail page builds for the photo.
                    string fileName = profile.Id + profile.ImageType;
                    await fileUtil.SaveImage(profile.ImageStream, fileName, rootFolder);
                    profile.Picture = string.Format("{0}/{1}", rootFolder.Path, fileName);
                }
                else
                {
                    profile.Picture = "baby.jpg";
                }
            }

            await App.unitOfWork.BabyProfileRepository.ClearTable();
            foreach (BabyProfile profile in profiles)
            {
                await App.unitOfWork.BabyProfileRepository.AddAsync(profile);
            }

            profiles.Add(NewProfileTile());
            Utils.BabyProfiles = profiles;
        }

        /// <summary>
        /// Without a connection: the user, profiles and relationship types kept by the last
        /// online sign-in, in offline mode; with nothing kept, the user is asked to connect.
        /// </summary>
        private async Task LoginOffline()
        {
            IEnumerable<User> users = await App.unitOfWork.UserRepository.GetAllAsync();
            User user = users?.FirstOrDefault();
            if (user == null)
            {
                await _dialogService.DisplayAlertAsync("Could Not Connect", "Please connect to the internet to sign in for the first time.", "OK");
                return;
            }

            UserManager.UserObject = user;
            IEnumerable<BabyProfile> profiles = await App.unitOfWork.BabyProfileRepository.GetAllAsync("Relationships");
            List<BabyProfile> babyProfiles = profiles?.ToList() ?? new List<BabyProfile>();
            babyProfiles.Add(NewProfileTile());
            Utils.BabyProfiles = babyProfiles;
            IEnumerable<RelationshipType> relationshipTypes = await App.unitOfWork.RelationshipTypeRepository.GetAllAsync();
            Utils.RelationshipTypes = relationshipTypes?.ToList() ?? new List<RelationshipType>();

            App.OfflineMode = true;
            NavigateAbsoluteCommand.Execute("NavigationPage/ProfileOptions");
        }

        /// <summary>
        /// Keeps only this user in the local table, for the next sign-in without a connection.
        /// </summary>
        private async Task KeepUser(User user)
        {
            await App.unitOfWork.UserRepository.ClearTable();
            await App.unitOfWork.UserRepository.AddAsync(user);
        }

        /// <summary>
        /// Relationship types, in Utils and in the local table (the slide menu's admin check reads
        /// them there).
        /// </summary>
        private async Task LoadRelationshipTypes()
        {
            JToken response = await CloudService.InvokeApiAsync("/tables/RelationshipType", HttpMethod.Get);
            if (response != null && response.HasValues)
            {
                Utils.RelationshipTypes = response.ToObject<List<RelationshipType>>();
                await App.unitOfWork.RelationshipTypeRepository.ClearTable();
                foreach (RelationshipType item in Utils.RelationshipTypes)
                {
                    await App.unitOfWork.RelationshipTypeRepository.AddAsync(item);
                }
            }
        }

        private async Task LoadEthnicities()
        {
            JToken response = await CloudService.InvokeApiAsync("/tables/ethnicity", HttpMethod.Get);
            if (response != null && response.HasValues)
            {
                Utils.Ethnicities = response.ToObject<List<Ethnicity>>();
            }
        }

        /// <summary>
        /// The last tile of the profile list, which starts a new profile; its Id is null.
        /// </summary>
        private static BabyProfile NewProfileTile()
        {
            return new BabyProfile { BabyName = "New profile", Picture = "Button_Add.png" };
        }
    }
}
