/*
 * Code-behind for a compiled XAML content page; its constructor only loads the markup.
 */
using Prism.Mvvm;
using PrivaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedingPage : ContentPage
    {
        public FeedingPage()
        {
            // Builds the controls declared in XAML, so named elements are null before this call.
            InitializeComponent();
        }
    }
}
