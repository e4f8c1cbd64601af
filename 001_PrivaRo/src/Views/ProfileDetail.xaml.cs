/*
 * Builds a Xamarin.Forms page from its compiled XAML layout, passing any layout-load exception to
 * the shared handler.
 */
using PrivaRo.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileDetail : ContentPage
    {
        public ProfileDetail()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // The catch block itself does not rethrow the exception.
                ExceptionHandling.HandleException(ex);
            }
        }
    }
}
