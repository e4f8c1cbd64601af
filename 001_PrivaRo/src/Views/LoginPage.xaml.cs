using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Sign-in page, created with new by App and reached by name after the agreement and after
        /// sign-out; Prism's AutowireViewModel in the XAML binds the sign-in button and the message.
        /// </summary>
        public LoginPage()
        {
            InitializeComponent();
            // Root page of its NavigationPage: the page draws its own content and has no way back.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }
    }
}
