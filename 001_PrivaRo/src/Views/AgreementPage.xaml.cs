using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreementPage : ContentPage
    {
        /// <summary>
        /// First page of a new install, created with new by App; Prism's AutowireViewModel in the
        /// XAML binds the agree box, the Continue button and the two document links.
        /// </summary>
        public AgreementPage()
        {
            InitializeComponent();
            // Root page of its NavigationPage: the page draws its own content and has no way back.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
