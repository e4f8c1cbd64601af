/*
 * Xamarin.Forms page whose XAML layout is compiled at build time; it adds no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedingGraphsPage : ContentPage
    {
        public FeedingGraphsPage()
        {
            // Builds the XAML-declared content, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
