/*
 * Boots the Prism/Xamarin.Forms app and holds process-wide static state that other code reads and
 * writes. Prism runs RegisterTypes before OnInitialized, so every page/view-model pair is in the
 * container before the first page is shown. OnInitialized then registers the Syncfusion license, a
 * cloud service and the MSAL client, preloads two GIFs, and picks the start page from the
 * persisted "isFirstTime" flag. ReregisterHub posts the static body and InstallationId to the
 * notification-tag API.
 */
namespace PrivaRo
{
    using System.Net.Http;
    using Prism.Unity;
    using Syncfusion.Licensing;
    using Abstractions;
    using Helpers;
    using Services;
    using Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using FFImageLoading;
    using Microsoft.WindowsAzure.MobileServices;
    using Microsoft.Identity.Client;
    using Newtonsoft.Json.Linq;
    using ViewModels;

    /// <summary>
    /// Represents the main application class for the mobile client application.
    /// </summary>
    /// <seealso cref="Prism.Unity.PrismApplication" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Null until OnInitialized creates it from Locations.ClientID and Locations.Authority, so
        /// any use before then sees null.
        /// </summary>
        public static PublicClientApplication PCA = null;
        public static UIParent UiParent = null;

        public static int ScreenWidth;
        public static int ScreenHeight;

        public static int PaddingMd;

        public const string NotificationReceivedKey = "NotificationReceived";

        //Notifications
        public static string InstallationId = string.Empty;
        /// <summary>
        /// Both start empty and are filled elsewhere; ReregisterHub appends InstallationId to its
        /// route.
        /// </summary>
        public static string NotificationToken = string.Empty;

        /// <summary>
        /// Static, so each App constructed overwrites it; stays null when no unit of work is passed
        /// in.
        /// </summary>
        public static IUnitOfWork unitOfWork;

        public static bool OfflineMode { get; set; }
        public static bool HasUserLogged { get; private set; }

        public static MobileServiceClient ClientHttp { get; set; }

        /// <summary>
        /// Request body for ReregisterHub; it stays null until some caller assigns it.
        /// </summary>
        public static JArray body;
        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        /// <param name="initializer">The initializer used to set the application framework.</param>
        public App(IPlatformInitializer initializer = null, IUnitOfWork uow = null)
            : base(initializer)
        {
            unitOfWork = uow;
            // Every construction resets the app to online mode.
            OfflineMode = false;
        }

        /// <summary>
        /// Called when the application is initialized.
        /// </summary>
        protected override void OnInitialized()
        {
            
            // The license is registered before InitializeComponent, so it is in place before any
            // XAML component is created.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            this.InitializeComponent();

            // This goes through the app's own ServiceLocator, not the Prism container filled in
            // RegisterTypes.
            ServiceLocator.Add<ICloudService, AzureCloudService>();

            // Preload animated gifs:
            ImageService.Instance.LoadCompiledResource("resizedcrib3.gif").Preload();
            // Preloading warms the image cache, so pages that show these GIFs do not wait for
            // decoding.
            ImageService.Instance.LoadCompiledResource("movilresized.gif").Preload();

            //PCA Clients
            PCA = new PublicClientApplication(Locations.ClientID, Locations.Authority)
            {
                RedirectUri = "msal" + Locations.ClientID + "://auth",
            };

            //SET APP ROOT LANDING PAGE
            bool isFirstTime = true;
            // A missing key leaves isFirstTime true, so a fresh install lands on the agreement
            // page; a stored value that is not a bool makes the cast throw.
            if (App.Current.Properties.ContainsKey("isFirstTime"))
            {
                isFirstTime = (bool)App.Current.Properties["isFirstTime"];
            }
            
            // Both start pages are wrapped in a NavigationPage, so later pages can be pushed onto
            // a stack; they are built directly, not through Prism navigation.
            if(isFirstTime)
            {
                this.MainPage = new NavigationPage(new AgreementPage());

            }
            else
            {
                this.MainPage = new NavigationPage(new LoginPage());
            }
        }

        public static void ReregisterHub(MobileServiceClient mobileServiceClient)
        {
           // With an empty InstallationId the route ends at "updatetags/". The returned task is
           // not awaited, so this method returns before the post completes and any failure is not
           // seen here.
           mobileServiceClient.InvokeApiAsync("/xamunotifications/updatetags/" + InstallationId, body, HttpMethod.Post, null);
        }

        protected override void OnSleep()
        {
            base.OnSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnStart()
        {
            // Each cold start resets the persisted timer flag to false, whatever value was stored
            // on the last run.
            App.Current.Properties["isTimerOn"] = false;
            base.OnStart();
        }

        /// <summary>
        /// Registers the types necessary for the application.
        /// </summary>
        protected override void RegisterTypes()
        {
            // NavigationPage is registered with no view model; each later line pairs a page with
            // the view model Prism binds when navigating by that page's name.
            this.Container.RegisterTypeForNavigation<NavigationPage>();
            this.Container.RegisterTypeForNavigation<LoginPage, LoginPageViewModel>();
            this.Container.RegisterTypeForNavigation<SlideMenu, SlideMenuViewModel>();
            this.Container.RegisterTypeForNavigation<HomePage, HomePageViewModel>();
            this.Container.RegisterTypeForNavigation<InformationPage, InformationPageViewModel>();
            this.Container.RegisterTypeForNavigation<PrivacyStatementPage, PrivacyStatementViewModel>();
            this.Container.RegisterTypeForNavigation<SleepTimePage, SleepTimeViewModel>();
            this.Container.RegisterTypeForNavigation<TummyTimePage, TummyTimeViewModel>();
            this.Container.RegisterTypeForNavigation<Profile, ProfileViewModel>();
            this.Container.RegisterTypeForNavigation<ProfileOptions, ProfileOptionsViewModel>();
            this.Container.RegisterTypeForNavigation<ProfileManager, ProfileManagerViewModel>();
            this.Container.RegisterTypeForNavigation<ProfileInvitation, ProfileInvitationViewModel>();
            this.Container.RegisterTypeForNavigation<Scanning, ScanningViewModel>();
            this.Container.RegisterTypeForNavigation<DiaperUsePage, DiaperUseViewModel>();
            this.Container.RegisterTypeForNavigation<BathTimePage, BathTimeViewModel>();
            this.Container.RegisterTypeForNavigation<Reminders, RemindersViewModel>();
            this.Container.RegisterTypeForNavigation<FeedingPage, FeedingPageViewModel>();
            this.Container.RegisterTypeForNavigation<NursingPage, NursingPageViewModel>();
            this.Container.RegisterTypeForNavigation<SolidPage, SolidPageViewModel>();
            this.Container.RegisterTypeForNavigation<BottlePage, BottlePageViewModel>();
            this.Container.RegisterTypeForNavigation<FeedingMilkGraph, FeedingMilkGraphViewModel>();
            this.Container.RegisterTypeForNavigation<InvitePage, InviteProfileViewModel>();
            this.Container.RegisterTypeForNavigation<StackedColumnChart, StackedColumnChartViewModel>();
            this.Container.RegisterTypeForNavigation<LineChart, LineChartViewModel>();
            this.Container.RegisterTypeForNavigation<FeedingGraphsPage, FeedingGraphsPageViewModel>();
            this.Container.RegisterTypeForNavigation<ProfileDetail, ProfileDetailViewModel>();
            this.Container.RegisterTypeForNavigation<RemindersList, RemindersListViewModel>();
            this.Container.RegisterTypeForNavigation<MilestonesListPage, MilestonesListPageViewModel>();
            this.Container.RegisterTypeForNavigation<AddMilestonePage, AddMilestoneViewModel>();
            this.Container.RegisterTypeForNavigation<EventListPage, EventListViewModel>();
            this.Container.RegisterTypeForNavigation<AgreementPage, AgreementViewModel>();
            this.Container.RegisterTypeForNavigation<TermsConditionsPage, TermsConditionsViewModel>();
            this.Container.RegisterTypeForNavigation<ContactPage, ContactPageViewModel>();
        }
    }
}
