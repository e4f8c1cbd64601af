/*
 * Backs a page that sends email invitations for the current baby profile and lists its
 * still-active invitations, with delete and resend actions. Each server call goes through
 * CloudService and shows a LoadingPopupPage while it runs. Every action reloads the whole
 * invitation list afterwards. The shared IsBusy flag turns away a new send or load while one is
 * running. Unauthorized failures go to NotifyUnauthenticated, and other exceptions go to
 * HandleException.
 */
using Newtonsoft.Json.Linq;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    class InviteProfileViewModel:AppMapViewModelBase
    {
        /// <summary>
        /// The setter assigns the field without raising a change notification, so the view is not
        /// told when code changes Email.
        /// </summary>
        private string _email;
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        private List<RelationshipsUsers> _relationshipActiveUsers;
        public List<RelationshipsUsers> RelationshipActiveUsers
        {
            get { return _relationshipActiveUsers; }
            set { SetProperty(ref _relationshipActiveUsers, value); }
        }

        /// <summary>
        /// Holds the last list loaded from the server. Validate also reads it to spot a repeat
        /// invitation to the same email.
        /// </summary>
        private List<Invitation> _invitationPendingUsers;

        private bool _noProfilesLabelVisible;
        public bool NoProfilesLabelVisible
        {
            get { return _noProfilesLabelVisible; }
            set { SetProperty(ref _noProfilesLabelVisible, value); }
        }
        public Command SendInvitationCommand { get; }
        public Command ButtonLeftCommand { get; set; }
        public Command DeleteRealtionshipCommand { get; }

        public Command ReSendEmailCommand { get; }
        public List<Invitation> InvitationPendingUsers
        {
            get { return _invitationPendingUsers; }
            set { SetProperty(ref _invitationPendingUsers, value); }
        }

        private IPageDialogService _dialogService;
        public InviteProfileViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // Starts the first load without awaiting it, because the method is async void, so the
            // constructor returns before the list arrives.
            LoadPendingInvitations();
            _dialogService = dialogService;
            // Relationship Types
            RelationshipTypes = Utils.RelationshipTypes;
            // Defaults the picker to the first relationship type, which needs
            // Utils.RelationshipTypes to have at least one entry.
            SelectedRelationship = RelationshipTypes[0];
            this.SendInvitationCommand = new Command(async () => await SendInvitation());
            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
            DeleteRealtionshipCommand = new Command<Invitation>(DeleteInvitationAsync);
            ReSendEmailCommand = new Command<Invitation>(ReSendInvitationAsync);
        }

        /// <summary>
        /// Replaces InvitationPendingUsers with whatever the server returns for the current baby
        /// profile. When fromDelete is true it skips pushing its own loading popup, because the
        /// delete path has already pushed one.
        /// </summary>
        public async void LoadPendingInvitations(bool fromDelete = false)
        {
            // If another operation holds IsBusy, the call returns at once and the reload is
            // dropped, not queued.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (!fromDelete)
                {
                    await PopupNavigation.PushAsync(new LoadingPopupPage(), true);
                }
                
                // This code refreshes the entire list
                var response = await CloudService.InvokeApiAsync("/tables/Invitation/ActiveInvitation" + "?babyProfileId=" + UserManager.BabyProfileObject.Id, HttpMethod.Get);
                // HasValues is false for an empty JSON array, so an empty result shows the
                // no-profiles label and binds an empty list instead of leaving the old one.
                if (response.HasValues)
                {
                    NoProfilesLabelVisible = false;
                    List<Invitation> allItems = response.ToObject<List<Invitation>>();
                    List<Invitation> pendingInvitations = new List<Invitation>();
                    // Copies each returned item into a new list, so SetProperty sees a different
                    // instance and raises a change.
                    foreach (var invitation in allItems)
                    {
                        pendingInvitations.Add(invitation);
                    }
                    InvitationPendingUsers = pendingInvitations;
                }
                else
                {
                    NoProfilesLabelVisible = true;
                    InvitationPendingUsers = new List<Invitation>();
                }

                await LoadingPopupPage.Instance.Twist();
            }
            catch (System.UnauthorizedAccessException ex)
            {
                await PopupNavigation.PopAllAsync(true);
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync(true);
                HandleException(ex);
            }
            finally
            {
                IsBusy = false;
                // Pops every popup, not just the one this method pushed, so on the delete path it
                // also closes the popup pushed by DeleteInvitationAsync.
                await PopupNavigation.PopAllAsync(true);
            }
        }

        /// <summary>
        /// IsBusy holds off a second send until this one ends. The finally block reloads the list
        /// whether the invitation was sent, rejected by validation or failed.
        /// </summary>
        async Task SendInvitation()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            await PopupNavigation.PushAsync(new LoadingPopupPage(), true);

            try
            {
                // Validate shows its own alert on failure, so here nothing is sent and the finally
                // block still reloads the list.
                if (Validate())
                {
                    var newInvitation = new Invitation()
                    {
                        BabyProfileId = UserManager.BabyProfileObject.Id,
                        UserId = UserManager.UserObject.Id,
                        RelationshipTypeId = SelectedRelationship.Id,
                        IsActive = true,
                        Email = Email
                    };
                    //Email
                    var isValidEmail = System.Text.RegularExpressions.Regex.IsMatch(newInvitation.Email, Utils.emailRegex);

                    //valid email
                    if (isValidEmail)
                    {                 
                        
                        await CloudService.InvokeApiAsync("/tables/Invitation", newInvitation, HttpMethod.Post);
                        await LoadingPopupPage.Instance.Twist();
                    }
                    else
                    {
                        // Get the current reference to the MainPage and call DisplayAlert
                        await Application.Current.MainPage.DisplayAlert("Oops ", "That email doesn't look right. Please try again.", "OK");
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                await PopupNavigation.PopAllAsync(true);
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync(true);
                HandleException(ex);
            }
            finally
            {
                await PopupNavigation.PopAllAsync(true);
                // IsBusy is cleared before the reload because LoadPendingInvitations returns early
                // while IsBusy is true. In the reverse order the list would not refresh.
                IsBusy = false;
                LoadPendingInvitations();
            }
        }

        /// <summary>
        /// Gathers every problem into one message, so an empty email and a repeat invitation can
        /// both show in one alert. The alert is not awaited, so false returns while the alert is
        /// still on screen.
        /// </summary>
        private bool Validate()
        {
            var stringBuilder = new StringBuilder();

            if (String.IsNullOrEmpty(Email))
            {
                stringBuilder.Append("Please insert the Email.");
            }

            //Check if there are invitations pending 
            var alreadyInvited = InvitationPendingUsers?.Where(x => x.Email == Email).FirstOrDefault();
            if (alreadyInvited != null)
            {
                stringBuilder.Append("There was already sent an invitation to this email, please try another one or resend from Prfiles.");
            }

            if (!String.IsNullOrEmpty(stringBuilder.ToString()))
            {
                Application.Current.MainPage.DisplayAlert("Information:", stringBuilder.ToString(), "OK");
                return false;
            }

            return true;
        }

        #region Relationship types
        private int relationshipSelectedIndex;
        public RelationshipType SelectedRelationship
        {
            get; set;
        }
        public int RelationshipSelectedIndex
        {
            get
            {
                return relationshipSelectedIndex;
            }

            set
            {

                // Ignores -1, which a picker reports when nothing is selected, and ignores the
                // index already held. For example, setting 2 from 0 makes SelectedRelationship
                // RelationshipTypes[2]. SelectedRelationship is a plain auto-property, so this
                // change raises no notification.
                if (value != -1 && relationshipSelectedIndex != value)
                {
                    relationshipSelectedIndex = value;
                    SelectedRelationship = RelationshipTypes[relationshipSelectedIndex];
                }

            }
        }
        public List<RelationshipType> _relationshipTypes;
        public List<RelationshipType> RelationshipTypes
        {
            get { return _relationshipTypes; }
            set { SetProperty(ref _relationshipTypes, value); }
        }
        #endregion

        private async Task ButtonBackCommandMethod()
        {
            // Passes no navigation parameters to the page being returned to.
            await NavigationService.GoBackAsync(null, true, false);
        }
        // Resent email for invitation
        private async void ReSendInvitationAsync(Invitation obj)
        {
            // Returns if another operation is running, but this method never sets IsBusy itself,
            // so its later reload is not blocked by the guard.
            if (IsBusy)
                return;

            await PopupNavigation.PushAsync(new LoadingPopupPage(), true);

            try
            {                
                await CloudService.InvokeApiAsync("/tables/Invitation/ReSendInvitation", obj, HttpMethod.Post);

                // Closes the loading popup before the confirmation alert, so the alert is not
                // shown beneath it.
                await PopupNavigation.PopAllAsync(true);
                await Application.Current.MainPage.DisplayAlert("Profile Manager ",
               "Invitation was sent.", "OK");
                // Reloads without awaiting, because LoadPendingInvitations is async void. Here
                // fromDelete is false, so the reload pushes its own loading popup.
                LoadPendingInvitations();

            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync(true);
                HandleException(ex);
            }
            finally { IsBusy = false; }
        }
        //it deletes a pending invitation

        private async void DeleteInvitationAsync(Invitation value)
        {
            if (IsBusy)
                return;

            await PopupNavigation.PushAsync(new LoadingPopupPage(), true);

            try
            {
                // The confirmation is asked while the loading popup pushed just before is still
                // showing. Answering No skips both the delete and the reload.
                var confirmed = await _dialogService.DisplayAlertAsync("Confirm", "Are you sure you want to delete this Invitation?", "Yes", "No");
                if (confirmed)
                {
                    await CloudService.InvokeApiAsync("/tables/Invitation", value, HttpMethod.Delete);
                    // Passes true so the reload does not push a second popup on top of the one
                    // already shown. The reload is not awaited, so this method's finally may pop
                    // popups before the reload finishes.
                    LoadPendingInvitations(true);
                }

            }
            catch (UnauthorizedAccessException ex)
            {
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            finally
            {
                // Runs whether the user confirmed, declined or the call failed, so the loading
                // popup is always closed here.
                await PopupNavigation.PopAllAsync(true);
                IsBusy = false;
            }
        }
    }
}
