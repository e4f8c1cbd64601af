/*
 * Code-behind for a profile page that builds its XAML layout and opens a picture-options popup
 * when the photo-edit control is tapped.
 */
using System;
using PrivaRo.Infrastructure;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Profile : ContentPage
	{
		public Profile()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception ex)
			{
				// A layout failure goes to the shared handler instead of propagating, so the page
				// is still created.
				ExceptionHandling.HandleException(ex);
			}
        }

        private void OnTapPhotoEdit(object sender, EventArgs e)
        {
            // Shows the popup with animation.
            PopupNavigation.PushAsync(new PictureOptionsPopUp("Profile"), true);
        }
    }
}
