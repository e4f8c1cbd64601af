/*
 * Adds a milestone, showing a title popup from Rg.Plugins when the picker gains focus and a
 * picture options popup, given "Milestone", when the photo or its label is tapped.
 */
using System;
using Rg.Plugins.Popup.Services;
using PrivaRo.Views.LoadingPopUpPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddMilestonePage : ContentPage
	{
		public AddMilestonePage()
		{
			InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
		}

        async void Picker_Focused(object sender, FocusEventArgs e)
        {
            await PopupNavigation.PushAsync(new MilestoneTitlePopUp());
        }

        /// <summary>
        /// Pushes the same popup as OnTapPhotoEdit, so the label and the photo act as one tap
        /// target.
        /// </summary>
        void OnTapLabelPhotoEdit(object sender, EventArgs e)
        {
            PopupNavigation.PushAsync(new PictureOptionsPopUp("Milestone"));
        }

        void OnTapPhotoEdit(object sender, EventArgs e)
        {
            PopupNavigation.PushAsync(new PictureOptionsPopUp("Milestone"));
        }
	}
}
