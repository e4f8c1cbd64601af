/*
 * Code-behind for a XAML content page; constructing it only loads its compiled markup.
 */
namespace PrivaRo.Views
{
    using Prism.Services;
    using PrivaRo.CustomToolbar;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInvitation : ContentPage
    {
        public ProfileInvitation()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
