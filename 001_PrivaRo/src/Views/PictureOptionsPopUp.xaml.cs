/*
 * Offers picture choices in a popup and passes the chosen action to the profile or milestone view
 * model, picked by the page string given at construction. Each handler first closes every open
 * popup and then awaits that view model's method, while cancel only closes the popups.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrivaRo.ViewModels;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PictureOptionsPopUp : PopupPage
    {

        /// <summary>
        /// Matched exactly against "Profile" and "Milestone", and any other value, null included,
        /// makes the photo handlers close the popups and do nothing more.
        /// </summary>
        public string FromPage { get; set; }

        public PictureOptionsPopUp (string fromPage)
		{

			InitializeComponent ();

            FromPage = fromPage;
		}
        protected override void OnAppearing()
        {
           
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            
            base.OnDisappearing();
        }
        protected override bool OnBackButtonPressed()
        {
           

            return base.OnBackButtonPressed();
        }
        protected override bool OnBackgroundClicked()
        {
            
            return base.OnBackgroundClicked();
        }

        async void CancelEmail(object sender, EventArgs e)
        {
            await PopupNavigation.PopAllAsync();
        }

        async void TakePhoto(object sender, EventArgs e)
        {
            // Popups are all closed before the picture call starts, so none stays open whatever
            // that call does.
            await PopupNavigation.PopAllAsync();
            switch (FromPage)
            {
                case "Profile":
                    await ProfileViewModel.Instance.TakePicture();
                    break;

                case "Milestone":
                    await AddMilestoneViewModel.Instance.TakePicture();
                    break;

            }
        }

        async void UploadPhoto(object sender, EventArgs e)
        {
            await PopupNavigation.PopAllAsync();

            switch (FromPage)
            {
                case "Profile":
                    await ProfileViewModel.Instance.UploadPicture();
                    break;

                case "Milestone":
                    await AddMilestoneViewModel.Instance.UploadPicture();
                    break;

            }
        }
    }
}
