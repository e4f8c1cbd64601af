/*
 * Page code-behind that builds its compiled XAML layout and exposes the most recently constructed
 * page through a static field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventListPage : ContentPage
    {
        public static EventListPage Instance;
        public EventListPage()
        {
            this.InitializeComponent();
            // Each newly constructed page replaces the previous one here.
            Instance = this;
        }
    }
}
