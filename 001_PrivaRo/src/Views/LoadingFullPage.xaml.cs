using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingFullPage : PopupPage
    {
        public LoadingFullPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the loading screen cannot be
        /// dismissed by the user and must be closed from code.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }
    }
}
