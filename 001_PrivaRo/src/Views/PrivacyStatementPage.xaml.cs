/*
 * Xamarin.Forms page that shows its navigation bar and back button and keeps the last constructed
 * instance in a static field.
 */
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyStatementPage : ContentPage
    {
        /// <summary>
        /// Stays null until a page is constructed, and each constructor call overwrites it.
        /// </summary>
        public static PrivacyStatementPage Instance;

        public PrivacyStatementPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, true);
            Instance = this;
        }
    }
}
