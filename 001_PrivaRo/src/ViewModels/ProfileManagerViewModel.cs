/*
 * Lists the other users who share the current baby profile and lets the user remove their
 * relationships. The constructor takes relationship types from Utils and starts LoadRelationships
 * without awaiting it. LoadRelationships reads the profile's relationships from the cloud service
 * and wraps each one with its resolved type name. DeleteRealtionshipAsync asks for confirmation
 * and refuses to remove an administrator's own relationship. Otherwise it deletes through the
 * cloud service and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Prism.Navigation;

using PrivaRo.Infrastructure;
using PrivaRo.Models;
using Xamarin.Forms;
using ExceptionHandling = PrivaRo.Infrastructure.ExceptionHandling;
using Prism.Services;
using PrivaRo.Services;
using PrivaRo.Views;
using Rg.Plugins.Popup.Services;

namespace PrivaRo.ViewModels
{
    public class ProfileManagerViewModel : AppMapViewModelBase
    {
        #region 'Private fields'
        private List<RelationshipsUsers> _relationshipActiveUsers;
        private bool _noProfilesLabelVisible;
        private int relationshipSelectedIndex;
        private IPageDialogService _dialogService;
        #endregion

        public ProfileManagerViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _dialogService = dialogService; 
            RelationshipTypes = Utils.RelationshipTypes;
            // Needs Utils.RelationshipTypes to hold at least one entry. Index 0 also matches the
            // initial relationshipSelectedIndex of 0.
            SelectedRelationship = RelationshipTypes[0];
            // Started without awaiting, so the constructor returns while the list is still
            // loading.
            LoadRelationships();
            this.DeleteRealtionshipCommand = new Command<RelationshipsUsers>(DeleteRealtionshipAsync);
            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
        }
        private async Task ButtonBackCommandMethod()
        {
            // Goes back with animation and the default modal setting.
            await NavigationService.GoBackAsync(null,null,true);
        }

        #region Properties
        public List<RelationshipType> _relationshipTypes;
        public Command DeleteRealtionshipCommand { get; }

        public Command CancelCommand { get; }
        

        public bool NoProfilesLabelVisible
        {
            get => _noProfilesLabelVisible;
            set => SetProperty(ref _noProfilesLabelVisible, value);
        }

        public bool CrossVisible { get; set; }

        public string Email { get; set; }

        public List<RelationshipsUsers> RelationshipActiveUsers
        {
            get => _relationshipActiveUsers;
            set => SetProperty(ref _relationshipActiveUsers, value);
        }

        public RelationshipType SelectedRelationship { get; set; }

        /// <summary>
        /// A picker reports -1 when nothing is selected; that value and a repeat of the current
        /// index are ignored. Any other value selects the matching RelationshipTypes entry, so it
        /// must be within that list. No change notification is raised.
        /// </summary>
        public int RelationshipSelectedIndex
        {
            get => this.relationshipSelectedIndex;
            set
            {
                if (value != -1 && this.relationshipSelectedIndex != value)
                {
                    this.relationshipSelectedIndex = value;
                    this.SelectedRelationship = this.RelationshipTypes[this.relationshipSelectedIndex];
                }
            }
        }

        public List<RelationshipType> RelationshipTypes
        {
            get => _relationshipTypes;
            set => SetProperty(ref _relationshipTypes, value);
        }

        public Command ButtonLeftCommand { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Does not set IsBusy itself, so it only skips loading while another operation holds the
        /// flag.
        /// </summary>
        public async void LoadRelationships()
        {
            if (IsBusy)
                return;
            await PopupNavigation.PushAsync(new LoadingPopupPage());
            try
            {
                JToken results =
                    await CloudService.InvokeApiAsync(
                        "/tables/Relationship/RelationshipBabyProfileId?babyProfileId=" +
                        Infrastructure.UserManager.BabyProfileObject.Id, HttpMethod.Get);
                if (results.HasValues)
                {
                    List<Relationship> relationships = results.ToObject<List<Relationship>>();
                    List<RelationshipsUsers> auxRelationshipActiveUsers = new List<RelationshipsUsers>();
                    foreach (var relationship in relationships)
                    {
                        // The current user's own relationship is left out of the list.
                        if (relationship.UserId != UserManager.UserObject.Id)
                        {
                            RelationshipsUsers relationshipUserAux = new RelationshipsUsers();
                            relationshipUserAux.Relationship = relationship;
                            // Every RelationshipTypeId returned must exist in
                            // Utils.RelationshipTypes. A missing one leaves aux null, and reading
                            // its name throws, sending the whole load to the generic handler.
                            var aux = Utils.RelationshipTypes.Find(a => a.Id == relationshipUserAux.Relationship.RelationshipTypeId);
                            relationshipUserAux.Relationship.RelationshipType = aux;
                            relationshipUserAux.RelationshipTypeString = aux.RelationshipName;
                            relationshipUserAux.User = relationship.User;
                            auxRelationshipActiveUsers.Add(relationshipUserAux);
                        }
                    }

                    RelationshipActiveUsers = auxRelationshipActiveUsers;
                }

                // When the server returns nothing, RelationshipActiveUsers stays as it was and may
                // still be null.
                if (RelationshipActiveUsers == null || RelationshipActiveUsers.Count == 0)
                {
                    RelationshipActiveUsers = new List<RelationshipsUsers>();
                    // NoProfilesLabelVisible is only set to true here, never back to false.
                    NoProfilesLabelVisible = true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                await PopupNavigation.PopAllAsync();
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync();
                HandleException(ex);
            }
            finally
            {
                // Closes the loading popup on every path, even after a catch block has already
                // done so.
                await PopupNavigation.PopAllAsync();
            }
        }

        /// <summary>
        /// The loading popup is pushed before the confirmation dialog, so the dialog appears over
        /// it.
        /// </summary>
        private async void DeleteRealtionshipAsync(RelationshipsUsers value)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            
            await PopupNavigation.PushAsync(new LoadingPopupPage());
            try
            {

                bool confirm = await _dialogService.DisplayAlertAsync("Confirm", "Are you sure you want to delete this Profile?", "Yes", "No");
                if (confirm)
                {
                    // Single requires the current baby profile's Relationships collection to hold
                    // exactly one entry. Any other count throws and is handled by the generic
                    // catch.
                    Relationship rel = Infrastructure.UserManager.BabyProfileObject.Relationships.Single();
                    // Refuses when that relationship's user matches the selected entry's user and
                    // the selected relationship type is an administrator type. The popup is closed
                    // before the message is shown.
                    if (rel.UserId == value.Relationship.UserId && value.Relationship.RelationshipType.IsAdmin)
                    {
                        await PopupNavigation.PopAllAsync();
                        await Application.Current.MainPage.DisplayAlert("Delete Profile", "You can not remove your own relationship, beacuse you are the Administrator for this baby profile .", "OK");
                        return;
                    }
                    else
                    {
                        // Sends the full relationship object with the DELETE request.
                        await CloudService.InvokeApiAsync("/tables/relationship", value.Relationship, HttpMethod.Delete);
                        // Reloads without awaiting; the finally below can pop the reload's loading
                        // popup before it finishes. IsBusy is cleared first, or the reload's guard
                        // would drop it.
                        IsBusy = false;
                        LoadRelationships();
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                await PopupNavigation.PopAllAsync();
                IsBusy = false;
            }
        }

        #endregion
    }
}
