/*
 * Code-behind for a XAML page that loads its compiled markup, handles a menu item click under an
 * IsBusy guard and shows any exception in an alert, and opens InvitePage modally.
 */
using Prism.Mvvm;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileManager : ContentPage
    {

        public ProfileManager()
        {
            InitializeComponent();
        }

        void MenuItem_Clicked(object sender, EventArgs e)
        {
            // Repeated clicks are ignored while busy; finally clears the flag even after an
            // exception.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var deleteCommand = (sender as MenuItem).CommandParameter;
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Delete with Profile Failed", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        void GoToInvitePage(object sender, System.EventArgs e)
        {
            // Passing false disables the modal transition animation.
            this.Navigation.PushModalAsync(new InvitePage(), false);
        }



    }
}
