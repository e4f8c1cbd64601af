using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    /// <summary>
    /// Solid page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SolidPage : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PrivaRo.Views.SolidPage"/> class.
        /// </summary>
        public SolidPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// async void is needed here because this is an event handler; exceptions from navigation
        /// are not observed by the caller.
        /// </summary>
        async void OnTapGoToSolidList(object sender, System.EventArgs e)
        {
            // The cast assumes the autowired view model is a SolidPageViewModel. The "from"
            // parameter tells EventListPage which event type to list.
            await ((ViewModels.SolidPageViewModel)BindingContext).NavigationService.NavigateAsync("EventListPage", new Prism.Navigation.NavigationParameters("from=" + Infrastructure.EventTypeEnum.solid.ToString()), true, false);
        }
    }
}
