/*
 * Shows the terms-and-conditions page with a navigation bar and back button, and has its view
 * model load the PDF each time the page appears.
 */
using PrivaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsConditionsPage : ContentPage
    {

        /// <summary>
        /// Each constructor call overwrites this, so it holds the most recently created page.
        /// </summary>
        public static TermsConditionsPage Instance;
        public TermsConditionsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, true);
            Instance = this;
        }

        /// <summary>
        /// Throws NullReferenceException if BindingContext is not a TermsConditionsViewModel,
        /// because the "as" cast then yields null.
        /// </summary>
        protected override void OnAppearing()
        {
            (this.BindingContext as TermsConditionsViewModel).LoadTermsConditionsPdf();
        }
    }
}
