/*
 * Shows a contact page whose picker, when focused, opens a subjects popup; the constructor also
 * stores the page in a static field.
 */
using System;
using PrivaRo.Infrastructure;
using PrivaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContactPage : ContentPage
	{
		private LoadingPopUpPages.ContactUsSubjectsPopUp subjectsPopup;

		public ContactPage()
		{
			try
			{
				InitializeComponent();

				subjectsPopup = new LoadingPopUpPages.ContactUsSubjectsPopUp();

				// Runs only if the earlier steps did not throw; otherwise Instance keeps its
				// previous value.
				Instance = this;
			}
			catch (Exception ex)
			{
				Infrastructure.ExceptionHandling.HandleException(ex);
			}
		}

		private async void Picker_Focused(Object sender, FocusEventArgs e)
		{
			await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(subjectsPopup, true);

			// Replaces the popup just pushed, so the next focus opens a new one.
			subjectsPopup = new LoadingPopUpPages.ContactUsSubjectsPopUp();
		}

		public static ContactPage Instance;
	}
}
