using System;
using PrivaRo.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views.LoadingPopUpPages
{
    /// <summary>
    /// Subject picker of the contact page. It lists the contact page's subjects; picking one sets
    /// ContactPageViewModel.SelectedSubject, whose setter closes the popups.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsSubjectsPopUp : PopupPage
    {
        public ContactUsSubjectsPopUp()
        {
            InitializeComponent();
            // The contact page makes its view model before it makes this popup, so Instance is
            // the page's own.
            listView.ItemsSource = ContactPageViewModel.Instance.Subjects;
            listView.ItemSelected += SelectSubject;
        }

        private void SelectSubject(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ContactPageViewModel.Instance.SelectedSubject = (string)e.SelectedItem;
            }
        }

        private async void CancelSubject(object sender, EventArgs e)
        {
            await PopupNavigation.PopAllAsync(true);
        }
    }
}
