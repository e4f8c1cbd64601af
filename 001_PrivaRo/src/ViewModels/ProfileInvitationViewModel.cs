/*
 * Lets the user join an existing baby profile with an invitation code that is typed in or scanned.
 * ValidateCode takes the code from the Code property, which OnNavigatingTo fills from a "codeQR"
 * navigation parameter. It looks up the invitation and checks whether the user is already related
 * to that baby profile. If not, it creates the relationship and reloads the user's profiles.
 * ScanCode only secures camera access and opens the Scanning page.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Services;
using PrivaRo.Views;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using ExceptionHandling = PrivaRo.Infrastructure.ExceptionHandling;
using Rg.Plugins.Popup.Services;

namespace PrivaRo.ViewModels
{
    public class ProfileInvitationViewModel : AppMapViewModelBase
    {
        public String Code { get; set; }

        public Command ValidateCodeCommand { get; }
        public Command ScanCodeCommand { get; }
        public ICommand ButtonLeftCommand { get; }

        public ProfileInvitationViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            this.ValidateCodeCommand = new Command(async () => await ValidateCode());
            this.ScanCodeCommand = new Command(async () => await ScanCode());
            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
        }
        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync(null, true, false);
        }

        /// <summary>
        /// A codeQR value of "wrong" only shows an error; any other value is stored in Code and
        /// validated. Neither the alert nor ValidateCode is awaited, so navigation continues while
        /// they run.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("codeQR"))
            {
                this.Code = (string)parameters["codeQR"];
                if (this.Code == "wrong")
                {
                    this.DialogService.DisplayAlertAsync("Error", "Invalid QR code, please try again.", "OK");
                }
                else
                {
                    ValidateCode();
                }
            }
        }

        /// <summary>
        /// The loading popup is pushed before the try and closed in finally. Every exit, including
        /// the early return for an already assigned profile, closes it and clears IsBusy.
        /// </summary>
        private async Task ValidateCode()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await PopupNavigation.PushAsync(new LoadingPopupPage());
            try
            {
                if (String.IsNullOrEmpty(this.Code))
                {
                    await Application.Current.MainPage.DisplayAlert("Profile Invitation", "Please insert a valid code", "Ok");
                }
                else
                {
                    // An empty result means no matching invitation, which the message treats as
                    // invalid or already used.
                    JToken results = await CloudService.InvokeApiAsync("/tables/Invitation/InvitationByCode?Code=" + this.Code, HttpMethod.Get);
                    if (results.HasValues)
                    {
                        Invitation invitation = results.ToObject<Invitation>();
                        JToken babyResults = await CloudService.InvokeApiAsync("/tables/Relationship/RelationshipBabyProfileId?babyProfileId=" + invitation.BabyProfileId, HttpMethod.Get);

                        // Checks the user's existing relationships to the invited baby profile
                        // first, so the same profile is not assigned twice.
                        if (babyResults.HasValues)
                        {
                            List<Relationship> rel = babyResults.ToObject<List<Relationship>>();

                            Relationship userRelationship = rel.Find(x => x.UserId == UserManager.UserObject.Id);
                            if (userRelationship != null)
                            {
                                await Application.Current.MainPage.DisplayAlert("Profile Invitation", "You already have this baby profile assigned", "Ok");
                                NavigateAbsoluteCommand.Execute("NavigationPage/ProfileOptions");
                                return;
                            }
                        }

                        // The new relationship takes its type from the invitation.
                        Relationship newRelationship = new Relationship()
                        {
                            BabyProfileId = invitation.BabyProfileId,
                            UserId = UserManager.UserObject.Id,
                            RelationshipTypeId = invitation.RelationshipTypeId

                        };

                        await CloudService.InvokeApiAsync("/tables/relationship", newRelationship, HttpMethod.Post);
                        // Sends the invitation back to the server exactly as it was read.
                        await CloudService.InvokeApiAsync("/tables/Invitation", invitation, HttpMethod.Put);
                        // The selected baby profile is replaced by an empty one before the user's
                        // profiles are reloaded through LoginPageViewModel.Instance.
                        UserManager.BabyProfileObject = new BabyProfile();
                        await LoginPageViewModel.Instance.RefreshBabyProfilesByUser();
                        await Application.Current.MainPage.DisplayAlert("Profile Invitation", "New baby profile was assigned", "Ok");
                        NavigateAbsoluteCommand.Execute("NavigationPage/ProfileOptions");

                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Profile Invitation", "This is not a valid code or it was already used.", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the relationship POST or the invitation PUT, is reported
                // with the same invalid-code message.
                ExceptionHandling.HandleException(ex);
                await PopupNavigation.PopAllAsync();
                await Application.Current.MainPage.DisplayAlert("Profile Invitation", "This is not a valid code or it was already used.", "Ok");
            }
            finally
            {
                await PopupNavigation.PopAllAsync();
                IsBusy = false;
            }

        }

        /// <summary>
        /// Checks camera support and permission before opening the Scanning page. It reads IsBusy
        /// but never sets it.
        /// </summary>
        private async Task ScanCode()
        {
            if (IsBusy)
                return;

            
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Access", "No Camera available", "OK");
                    return;
                }

                // When not granted, the rationale dialog appears only if the platform asks for it,
                // and then permission is requested. A result without a camera entry keeps the
                // earlier status, which leads to the denied message.
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                if (cameraStatus != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        await Application.Current.MainPage.DisplayAlert("Need Access", "Need camara access", "OK");
                    }

                    var results =
                        await CrossPermissions.Current.RequestPermissionsAsync(new[] {Permission.Camera});
                    if (results.ContainsKey(Permission.Camera))
                    {
                        cameraStatus = results[Permission.Camera];
                    }
                }

                if (cameraStatus == PermissionStatus.Granted)
                {
                    // Opens the Scanning page modally.
                    await NavigationService.NavigateAsync("Scanning", null, true);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Camara Denied", "Can not continue, try again.",
                        "OK");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                await Application.Current.MainPage.DisplayAlert("Scan Code failed", ex.Message, "OK");
            }
        }
    }
}
