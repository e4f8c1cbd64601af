/*
 * Holds the state of the slide-out menu: whether the current user is admin for the selected baby
 * profile, and how strongly some items are dimmed. The constructor decides the role once and then
 * registers the instance in the static _instance. In offline mode the user is never admin, and the
 * offline-dependent items are disabled and drawn at 0.2 opacity. Online, admin status comes from
 * the relationship type of the profile's first relationship, looked up in the local repository.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Infrastructure;
using System;
using System.Linq;

namespace PrivaRo.ViewModels
{
    public class SlideMenuViewModel : AppMapViewModelBase
    {
        private double _opacityOffline=1;
        private bool _isEnabled=true;
        /// <summary>
        /// Assigned only after the role check returns, so a check that throws leaves the previous
        /// instance in place.
        /// </summary>
        public static SlideMenuViewModel _instance;
        public static bool IsPresented;

        private bool _isAdmin;
        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { SetProperty(ref _isAdmin, value); }
        }
        private double _opacity;
        public double Opacity
        {
            get { return _opacity; }
            set { SetProperty(ref _opacity, value); }
        }
        public double OpacityOffline
        {
            get { return _opacityOffline; }
            set { SetProperty(ref _opacityOffline, value); }
        }
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }
        public SlideMenuViewModel(INavigationService navigationService, IPageDialogService dialogService) : base( navigationService,  dialogService)
        {
            try
            {                
                ManageUserRolAuthorizations();
                _instance = this;

                if (App.OfflineMode)
                {
                    // The backing fields are written directly here, so no property change
                    // notification is raised for these two values.
                    _isEnabled = false;
                    _opacityOffline = 0.2;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the role check is passed to the shared handler, so construction
                // itself does not throw.
                PrivaRo.Infrastructure.ExceptionHandling.HandleException(ex);
            }
        }

        private void ManageUserRolAuthorizations()
        {
            if (!App.OfflineMode)
            {
                // Only the first relationship of the baby profile decides the role; with none,
                // the user is not admin.
                var relationshipTypeId = UserManager.BabyProfileObject.Relationships?.FirstOrDefault()?.RelationshipTypeId;

                if (CheckIfUserIsAdmin(relationshipTypeId))
                {
                    // Admins see the menu at full opacity; everyone else sees it dimmed to 0.2.
                    IsAdmin = true;
                    Opacity = 1;
                }
                else
                {
                    IsAdmin = false;
                    Opacity = 0.2;
                }
            }
            else
            {
                IsAdmin = false;
                Opacity = 0.2;
            }            
        }

        private bool CheckIfUserIsAdmin(string relationshipTypeId)
        {
            // Blocks on the async repository call with .Result; a relationship type with no
            // matching record is not admin.
            var relationshipType = App.unitOfWork.RelationshipTypeRepository.GetAllAsync("").Result.Where(x => x.Id == relationshipTypeId).FirstOrDefault();

            // A missing record or an IsAdmin that is not true both give false.
            return relationshipType?.IsAdmin == true;
        }
    }
}
