/*
 * Sets up a page with a navigation bar and back button, stores the newest instance in a static
 * field, and shows a loading popup from an event handler.
 */
using Rg.Plugins.Popup.Services;

namespace PrivaRo.Views
{
    using Prism.Mvvm;
    using Prism.Navigation;
    using Syncfusion.SfPdfViewer.XForms;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformationPage : ContentPage
    {
        public static InformationPage Instance = null;
        public InformationPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, true);
            // Each construction overwrites this, so Instance refers to the latest page built.
            Instance = this;
        }

        private void ShowLoadingPopUp(object sender , EventArgs e)
        {
            // The push is not awaited, so the handler returns without waiting for the animated
            // popup.
            PopupNavigation.PushAsync(new LoadingFullPage(), true);
        }


    }
}
