/*
 * Builds a XAML-compiled Xamarin.Forms page and keeps the most recently constructed one in a
 * static field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Reminders : ContentPage
    {
        public static Reminders Instance;

        public Reminders()
        {
            InitializeComponent();
            // Each new page replaces the shared reference, set only after its XAML has loaded.
            Instance = this;
        }
    }
}
