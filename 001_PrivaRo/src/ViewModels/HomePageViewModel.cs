/*
 * Drives the home screen of a baby-care app. It shows the baby's name, photo and age, rotates
 * reminder messages fetched from a cloud service, and loads a tip of the day and a quiz game into
 * popups. Tapping an activity category (sleep, tummy, feeding, bathing, diaper) sets the add,
 * graph and share buttons from the user's access rights. The constructor stores the instance in
 * the static actualHomeViewModel, which the popup loaders read. When online, it starts three
 * timers that keep running until Destroy sets a stop flag. Much of the state lives in the static
 * Utils and UserManager: the tips, the game, the alert flag and the baby and user profiles.
 */
using Newtonsoft.Json.Linq;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Services;
using PrivaRo.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using static PrivaRo.Infrastructure.UserManager;
using PrivaRo.Abstractions;
using PCLStorage;
using ImageCircle.Forms.Plugin.Abstractions;

namespace PrivaRo.ViewModels
{
    public class HomePageViewModel : AppMapViewModelBase
    {
        private string _toolbarBabyName;
        /// <summary>
        /// Backs ShowingReminderAlert; the 5-second timer copies Utils.ShowingAlert into it on each
        /// tick.
        /// </summary>
        public bool _showingReminderAlert;

        /// <summary>
        /// Schedules for the current baby, replaced on each successful fetch from /tables/schedule;
        /// starts empty, which is what the offline path builds its messages from.
        /// </summary>
        public List<Schedule> DayListReminders = new List<Schedule>();
        /// <summary>
        /// Messages built from DayListReminders by Utils.LoadReminders; only the values are shown,
        /// one per GetReminder call.
        /// </summary>
        public Dictionary<string, string> ListRemindersMsg = new Dictionary<string, string>();
        /// <summary>
        /// Index of the next message GetReminder returns; it wraps to 0 when it reaches the message
        /// count.
        /// </summary>
        private int VisitedPos = 0;
        private bool TipsLoaded = false;

        private bool PopThrowed = false;
        private static int LastReminder = int.MinValue;

        public bool ShowingReminderAlert
        {
            get { return _showingReminderAlert; }
            set
            {
                SetProperty(ref _showingReminderAlert, value);
            }
        }

        private List<Schedule> _listReminders;
        public string ToolbarBabyName
        {
            get { return _toolbarBabyName; }
            set { SetProperty(ref _toolbarBabyName, value); }
        }

        public ICommand OnTapButtonSleepCommand { get; }
        public ICommand OnTapButtonTummyCommand { get; }
        public ICommand OnTapButtonFeedingCommand { get; }
        public ICommand OnTapButtonBathingCommand { get; }
        public ICommand OnTapButtonDiaperCommand { get; }
        public ICommand ButtonLeftCommand { get; }
        public Command IconRightCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;
        public IPageDialogService _dialogService;
        /// <summary>
        /// The most recently constructed instance; LoadGameOnPopup, LoadTipPopup and
        /// ShowSolteniaInfo reach the popups through it rather than through this.
        /// </summary>
        public static HomePageViewModel actualHomeViewModel;
        public GameViewPopUp gameViewPopUp;
        public TipDayPopUp tipViewPopUp;
        public SolteniaInfoPopUp solteniaInfoPopUp;
        /// <summary>
        /// Task of the last LoadGame started by CallLoadGame; null until the first call, which
        /// happens only online.
        /// </summary>
        public Task gameLoading = null;

        private string _ageInDays;
        private string _ageInMonths;
        private string _ageInYears;
        private string _ageToDisplay;
        private DateTime _dateOfBirth;
        private string _ageLabel;
        private string _ageLabel2;
        private string _displayYearsOldBool;
        private string _birthdayTrigger;
        private string _topTipLine1;
        private string _topTipLine2;
        private string _popUpTitle;
        private string _popUpTip;
        private string _reminderBox;
        /// <summary>
        /// Starts at "Orange", the same value the 5-second timer sets when no alert is showing.
        /// </summary>
        public string _boxColorAlert = "Orange";
        private string _imageUri;
        private string _gameQuestion;
        private string _gameImage;
        private bool _btnAddIsEnabled;
        private double _btnAddOpacity;
        private bool _btnGraphIsEnabled;
        private double _btnGraphOpacity;
        private bool _btnShareIsEnabled;
        private double _btnShareOpacity;
        /// <summary>
        /// Set after the first successful schedule fetch, so only that fetch writes ReminderBox
        /// directly; afterwards the 5-second timer owns it.
        /// </summary>
        private bool ReminderBoxLoaded = false;

        public string BoxColorAlert
        {
            get { return _boxColorAlert; }
            set
            {
                SetProperty(ref _boxColorAlert, value);
            }
        }
        /// <summary>
        /// Day count as text, written by CalculateAge; the other age strings below are filled in
        /// the same pass.
        /// </summary>
        public string AgeInDays
        {
            get { return _ageInDays; }
            set
            {
                SetProperty(ref _ageInDays, value);
            }
        }
        public string AgeInMonths
        {
            get { return _ageInMonths; }
            set
            {
                SetProperty(ref _ageInMonths, value);
            }
        }
        public string AgeInYears
        {
            get { return _ageInYears; }
            set
            {
                SetProperty(ref _ageInYears, value);
            }
        }
        /// <summary>
        /// Holds either the day count, the month count, or "1"/"2" on the first two birthdays, with
        /// AgeLabel naming the unit.
        /// </summary>
        public string AgeToDisplay
        {
            get { return _ageToDisplay; }
            set
            {
                SetProperty(ref _ageToDisplay, value);
            }
        }
        public DateTime DateOfBirth
        {
            get { return _dateOfBirth; }
            set
            {
                SetProperty(ref _dateOfBirth, value);
            }
        }
        public string AgeLabel
        {
            get { return _ageLabel; }
            set
            {
                SetProperty(ref _ageLabel, value);
            }
        }
        public string AgeLabel2
        {
            get { return _ageLabel2; }
            set
            {
                SetProperty(ref _ageLabel2, value);
            }
        }
        public string DisplayYearsOldBool
        {
            get { return _displayYearsOldBool; }
            set
            {
                SetProperty(ref _displayYearsOldBool, value);
            }
        }
        /// <summary>
        /// A string, "true" or "false", not a bool; CalculateAge resets it to "false" and sets
        /// "true" when today's day and month match the birth date.
        /// </summary>
        public string BirthdayTrigger
        {
            get { return _birthdayTrigger; }
            set
            {
                SetProperty(ref _birthdayTrigger, value);
            }
        }
        public string TopTipLine1
        {
            get { return _topTipLine1; }
            set
            {
                SetProperty(ref _topTipLine1, value);
            }
        }
        public string TopTipLine2
        {
            get { return _topTipLine2; }
            set
            {
                SetProperty(ref _topTipLine2, value);
            }
        }
        public string PopUpTitle
        {
            get { return _popUpTitle; }
            set
            {
                SetProperty(ref _popUpTitle, value);
            }
        }
        public string PopUpTip
        {
            get { return _popUpTip; }
            set
            {
                SetProperty(ref _popUpTip, value);
            }
        }
        public string ReminderBox
        {
            get { return _reminderBox; }
            set
            {
                SetProperty(ref _reminderBox, value);
            }
        }
        public string ImageUri
        {
            get { return _imageUri; }
            set
            {
                SetProperty(ref _imageUri, value);
            }
        }
        public string GameQuestion
        {
            get { return _gameQuestion; }
            set
            {
                SetProperty(ref _gameQuestion, value);
            }
        }
        public string GameImage
        {
            get { return _gameImage; }
            set
            {
                SetProperty(ref _gameImage, value);
            }
        }
        public bool BtnAddIsEnabled
        {
            get { return _btnAddIsEnabled; }
            set
            {
                SetProperty(ref _btnAddIsEnabled, value);
            }
        }
        /// <summary>
        /// Opacity pairs with BtnAddIsEnabled: 1 when enabled and 0.2 when disabled, so a disabled
        /// button shows dimmed as well as inert.
        /// </summary>
        public double BtnAddOpacity
        {
            get { return _btnAddOpacity; }
            set
            {
                SetProperty(ref _btnAddOpacity, value);
            }
        }
        public bool BtnGraphIsEnabled
        {
            get { return _btnGraphIsEnabled; }
            set
            {
                SetProperty(ref _btnGraphIsEnabled, value);
            }
        }
        public double BtnGraphOpacity
        {
            get { return _btnGraphOpacity; }
            set
            {
                SetProperty(ref _btnGraphOpacity, value);
            }
        }
        public bool BtnShareIsEnabled
        {
            get { return _btnShareIsEnabled; }
            set
            {
                SetProperty(ref _btnShareIsEnabled, value);
            }
        }
        public double BtnShareOpacity
        {
            get { return _btnShareOpacity; }
            set
            {
                SetProperty(ref _btnShareOpacity, value);
            }
        }

        /// <summary>
        /// The constructor wires the commands before anything else, so a failure in a later step
        /// still leaves the buttons bound; any exception is passed to ExceptionHandling and
        /// construction ends early.
        /// </summary>
        public HomePageViewModel(INavigationService navigationService, IPageDialogService dialogService)
        : base(navigationService, dialogService)
        {
            try
            {
                OnTapButtonSleepCommand = new Command(async () => await OnTapButtonSleep());
                OnTapButtonTummyCommand = new Command(async () => await OnTapButtonTummy());
                OnTapButtonFeedingCommand = new Command(async () => await OnTapButtonFeeding());
                OnTapButtonBathingCommand = new Command(async () => await OnTapButtonBathing());
                OnTapButtonDiaperCommand = new Command(async () => await OnTapButtonDiaper());

                ButtonLeftCommand = new Command(() => OnTapButtonLeft());

                IconRightCommand = new Command(() => ShowSolteniaInfo());

                _dialogService = dialogService;
                // Set before the popups are created, so code reading actualHomeViewModel sees this
                // instance from now on.
                actualHomeViewModel = this;
                gameViewPopUp = new GameViewPopUp();
                tipViewPopUp = new TipDayPopUp();
                solteniaInfoPopUp = new SolteniaInfoPopUp();
                // Name and image are read from UserManager.BabyProfileObject; the constructor
                // requires that profile to be loaded.
                LoadProfileImageAsync();
                InitializeBabyName();

                TopTipLine1 = "Get the tip of the day or play the game to test your knowledge";
                TopTipLine2 = "Tap here to choose the correct/incorrect";

                // Online, the timers start and the schedules and game are fetched. Offline, no
                // timer starts, so ReminderBox keeps the offline notice and the messages come from
                // the still-empty schedule list.
                if (!App.OfflineMode)
                {
                    InitializeReminders();
                    LoadRemindersTipAsync();
                    CallLoadGame();
                }
                else
                {
                    ReminderBox = "Offline mode. You can add your events and then it will sync.";
                    ListRemindersMsg = Utils.LoadReminders(DayListReminders);
                }

                // Runs on both paths because the age needs only the stored birth date.
                CalculateAge();
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        private void ShowSolteniaInfo()
        {
            // Pushes the popup held by the static instance, created once in the constructor, so
            // the same popup object is reused on each tap.
            PopupNavigation.PushAsync(actualHomeViewModel.solteniaInfoPopUp);
        }

        private void OnTapButtonLeft()
        {
            // Opens the side menu through its static instance; this needs a SlideMenu to exist
            // already.
            SlideMenu._instance.IsPresented = true;
        }

        /// <summary>
        /// An empty param navigates without parameters; any other value, null included, goes to the
        /// second branch, where Prism's NavigationParameters parses it as a query string. The final
        /// true asks Prism for modal navigation.
        /// </summary>
        public void NavigateFromHomeTo(String route, String param)
        {
            if (param == "")
            {
                NavigationService.NavigateAsync(route, null, true);
            }
            else
            {
                NavigationService.NavigateAsync(route, new NavigationParameters(param), true);
            }
        }
        /// <summary>
        /// Each tap handler only updates button states for its category; nothing is awaited.
        /// </summary>
        public async Task OnTapButtonSleep()
        {
            ManageUserSleepRoleAuthorization();
        }
        public async Task OnTapButtonTummy()
        {
            ManageUserTummyRoleAuthorization();
        }
        public async Task OnTapButtonFeeding()
        {
            ManageUserFeedingRoleAuthorization();
        }
        public async Task OnTapButtonBathing()
        {
            ManageUserBathingRoleAuthorization();
        }
        public async Task OnTapButtonDiaper()
        {
            ManageUserDiaperRoleAuthorization();
        }

        /*************BUTTONS MANAGEMENT*******************/

        private void EnableAddButton()
        {
            // These six helpers are the only writers of the button states; each sets the flag and
            // its opacity together so the two never disagree.
            BtnAddIsEnabled = true;
            BtnAddOpacity = 1;
        }

        private void EnableGraphButton()
        {
            BtnGraphIsEnabled = true;
            BtnGraphOpacity = 1;
        }

        private void EnableShareButton()
        {
            BtnShareIsEnabled = true;
            BtnShareOpacity = 1;
        }

        private void DisableAddButton()
        {
            BtnAddIsEnabled = false;
            BtnAddOpacity = 0.2;
        }

        private void DisableGraphButton()
        {
            BtnGraphIsEnabled = false;
            BtnGraphOpacity = 0.2;
        }

        private void DisableShareButton()
        {
            BtnShareIsEnabled = false;
            BtnShareOpacity = 0.2;
        }

        /// <summary>
        /// For a category, Add follows the add right alone. Graph and share need both a connection
        /// and their own right; in offline mode they are disabled whatever the rights are. The four
        /// methods after this one follow the same pattern with their own functionality names.
        /// </summary>
        private void ManageUserSleepRoleAuthorization()
        {
            //ADD
            if (UserManager.HasFunctionalityAccess(Functionalities.AddSleepTime.ToString()))
            {
                EnableAddButton();
            }
            else
            {
                DisableAddButton();
            }

            if (!App.OfflineMode)
            {
                //GRAPH
                if (UserManager.HasFunctionalityAccess(Functionalities.SleepTimeGraph.ToString()))
                {
                    EnableGraphButton();

                }
                else
                {
                    DisableGraphButton();
                }

                //SHARE
                if (UserManager.HasFunctionalityAccess(Functionalities.SleepTimeShare.ToString()))
                {
                    EnableShareButton();
                }
                else
                {
                    DisableShareButton();
                }
            }
            else
            {
                DisableGraphButton();
                DisableShareButton();
            }
            

        }

        private void ManageUserTummyRoleAuthorization()
        {
            //ADD
            if (UserManager.HasFunctionalityAccess(Functionalities.AddTummyTime.ToString()))
            {
                EnableAddButton();
            }
            else
            {
                DisableAddButton();
            }

            if (!App.OfflineMode)
            {
                //GRAPH
                if (UserManager.HasFunctionalityAccess(Functionalities.TummyTimeGraph.ToString()))
                {
                    EnableGraphButton();

                }
                else
                {
                    DisableGraphButton();
                }

                //SHARE
                if (UserManager.HasFunctionalityAccess(Functionalities.TummyShare.ToString()))
                {
                    EnableShareButton();
                }
                else
                {
                    DisableShareButton();
                }
            }
            else
            {
                DisableGraphButton();
                DisableShareButton();
            }
        }

        private void ManageUserFeedingRoleAuthorization()
        {
            //ADD
            if (UserManager.HasFunctionalityAccess(Functionalities.AddFeeding.ToString()))
            {
                EnableAddButton();
            }
            else
            {
                DisableAddButton();
            }

            if (!App.OfflineMode)
            {
                //GRAPH
                if (UserManager.HasFunctionalityAccess(Functionalities.FeedingGraph.ToString()))
                {
                    EnableGraphButton();

                }
                else
                {
                    DisableGraphButton();
                }

                //SHARE
                if (UserManager.HasFunctionalityAccess(Functionalities.FeedingShare.ToString()))
                {
                    EnableShareButton();
                }
                else
                {
                    DisableShareButton();
                }
            }
            else
            {
                DisableGraphButton();
                DisableShareButton();
            }
        }

        private void ManageUserBathingRoleAuthorization()
        {
            //ADD
            if (UserManager.HasFunctionalityAccess(Functionalities.AddBathing.ToString()))
            {
                EnableAddButton();
            }
            else
            {
                DisableAddButton();
            }

            if (!App.OfflineMode)
            {
                //GRAPH
                if (UserManager.HasFunctionalityAccess(Functionalities.BathingGraph.ToString()))
                {
                    EnableGraphButton();

                }
                else
                {
                    DisableGraphButton();
                }

                //SHARE
                if (UserManager.HasFunctionalityAccess(Functionalities.BathingShare.ToString()))
                {
                    EnableShareButton();
                }
                else
                {
                    DisableShareButton();
                }
            }
            else
            {
                DisableGraphButton();
                DisableShareButton();
            }

        }

        /// <summary>
        /// Unlike the other categories, diaper has no share right to check: share is disabled in
        /// every case, online or offline.
        /// </summary>
        private void ManageUserDiaperRoleAuthorization()
        {
            //ADD
            if (UserManager.HasFunctionalityAccess(Functionalities.AddDiaper.ToString()))
            {
                EnableAddButton();
            }
            else
            {
                DisableAddButton();
            }

            if (!App.OfflineMode)
            {
                //GRAPH
                if (UserManager.HasFunctionalityAccess(Functionalities.DiaperGraph.ToString()))
                {
                    EnableGraphButton();

                }
                else
                {
                    DisableGraphButton();
                }
            }
            else
            {
                DisableGraphButton();
            }
            //SHARE
            DisableShareButton();
        }

        /// <summary>
        /// Does nothing when the tip list is null or empty, so the current Utils.TipOfDay is kept.
        /// </summary>
        public async void LoadTipsAsync()
        {
            try
            {
                if (Utils.ListOfTips != null && Utils.ListOfTips.Count > 0)
                {
                    ChangeTips();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        public void ChangeTips()
        {
            // The new tip is stored only in Utils.TipOfDay; it reaches the screen when
            // LoadTipPopup copies it into the popup label.
            Utils.TipOfDay = Utils.GetTip();
        }

        /// <summary>
        /// Read by all three timers; once true, each returns false on its next tick and stops, so
        /// each callback still runs once more after Destroy.
        /// </summary>
        private bool _remindersStopped;

        /// <summary>
        /// Three repeating timers: fetch schedules every 30 seconds, show the next reminder every
        /// 5 seconds, and rebuild the messages every 10 seconds. They are started only from the
        /// constructor's online path and stop once the page is destroyed.
        /// </summary>
        public void InitializeReminders()
        {
            // The fetch may overlap a still-running one; LoadRemindersTipAsync skips the call
            // while IsBusy is set.
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                LoadRemindersTipAsync();
                return !_remindersStopped; // runs again, or false to stop
            });
            // Each tick shows the next message in rotation, so with three messages the box cycles
            // through them every 15 seconds.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                ReminderBox = GetReminder();
                // The alert flag and the box color are taken from Utils.ShowingAlert on the same
                // tick, so they change together.
                ShowingReminderAlert = Utils.ShowingAlert;
                if (Utils.ShowingAlert)
                {
                    BoxColorAlert = "#5c2d91";
                }
                else
                {
                    BoxColorAlert = "Orange";
                }
                return !_remindersStopped; // runs again, or false to stop
            });
            // Rebuilds the messages from the schedules already held, between fetches, without a
            // network call.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (ListRemindersMsg != null && ListRemindersMsg.Count > 0)
                {
                    // Empties the dictionary currently referenced before the reference is replaced
                    // with the newly built one.
                    ListRemindersMsg.Clear();
                }
                ListRemindersMsg = Utils.LoadReminders(DayListReminders);
                return !_remindersStopped; // runs again, or false to stop
            });

        }

        public override void Destroy()
        {
            // Only stops the timers; fetches or game loads already running are not cancelled.
            _remindersStopped = true;
        }

        /// <summary>
        /// This is async void, so callers cannot await it and any exception must be caught inside,
        /// as the catch below does.
        /// </summary>
        public async void LoadRemindersTipAsync()
        {
            // IsBusy blocks a second fetch while one is running, such as the constructor's call
            // followed closely by a timer tick.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The schedule route ends with the baby profile id, so the reminders belong to the
                // baby in UserManager.
                var result = await CloudService.InvokeApiAsync("/tables/schedule/" + UserManager.BabyProfileObject.Id, HttpMethod.Get);
                // A null result keeps the previous schedules, and the messages are rebuilt from
                // those.
                if (result != null)
                {
                    DayListReminders = result.ToObject<List<Schedule>>();
                }

                ListRemindersMsg = Utils.LoadReminders(DayListReminders);

                // Fills the box at once on the first load instead of leaving it empty until the
                // next 5-second tick.
                if (!ReminderBoxLoaded)
                {
                    ReminderBox = GetReminder();
                    ReminderBoxLoaded = true;
                }

            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
                Utils.LoadReminders(new List<Schedule>());

            }
            finally
            {
                // Reset in finally, so a failed fetch does not block every later one.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns "" when there are no messages; otherwise it returns the value at VisitedPos and
        /// moves on, so three messages give positions 0, 1, 2, 0, and so on.
        /// </summary>
        public string GetReminder()
        {
            string reminder = "";
            if(ListRemindersMsg != null && ListRemindersMsg.Count > 0)
            {
                // If the dictionary shrank below VisitedPos after a rebuild (say from 5 messages
                // to 2 with VisitedPos at 4), the else branch restarts at 0 rather than reading
                // past the end.
                if (VisitedPos < ListRemindersMsg.Count)
                {
                    reminder = ListRemindersMsg.Values.ElementAt(VisitedPos);
                    VisitedPos++;
                }
                else
                {
                    VisitedPos = 0;
                    reminder = ListRemindersMsg.Values.ElementAt(VisitedPos);
                    VisitedPos++;
                }
            }

            return reminder;
        }

        private void InitializeBabyName()
        {
            ToolbarBabyName = UserManager.BabyProfileObject.BabyName;
            // Falls back to a fixed label when the profile has no name, so the toolbar never shows
            // an empty title.
            if (String.IsNullOrEmpty(ToolbarBabyName))
            {
                ToolbarBabyName = "Baby name";
            }
        }
        public async void LoadProfileImageAsync()
        {
            // A non-empty ImageType is taken to mean the profile has its own picture; otherwise
            // the bundled "baby_2.jpg" is used.
            if (!String.IsNullOrEmpty(UserManager.BabyProfileObject.ImageType))
            {
                ImageUri = UserManager.BabyProfileObject.Picture;
            }
            else
            {
                ImageUri = "baby_2.jpg";
            }
        }
        /// <summary>
        /// Sets the page's circle image directly instead of through a binding; the string is
        /// converted implicitly to an ImageSource. It requires HomePage.GetInstance to return a
        /// page that has a control named "circleImageBaby".
        /// </summary>
        public void SetImageHome()
        {
            var homePage = HomePage.GetInstance();

            var circleImageBaby = homePage.FindByName<CircleImage>("circleImageBaby");
            circleImageBaby.Source = ImageUri;
        }

        public void CalculateAge()
        {
            // Reads the birth date afresh on each call, so a call after the profile is edited
            // picks up the new date.
            DateOfBirth = UserManager.BabyProfileObject.DateOfBirth;
            BirthdayTrigger = "false";

            int monthB = DateOfBirth.Month;
            int dayB = DateOfBirth.Day;

            DateTime date = DateTime.Now;
            int monthT = date.Month;
            int dayT = date.Day;

            // Both dates are cut to midnight and one is added, so the birth day counts as day 1.
            // For example, born on the 1st and today the 3rd gives 2 + 1 = 3.
            double totalDays = (date - date.TimeOfDay - (DateOfBirth - DateOfBirth.TimeOfDay)).TotalDays + 1;
            double totalMonths = 0;

            // Counts months since the last monthly anniversary, within a year. Born 15 March,
            // today 20 May: the first branch gives 5 - 3 = 2.
            if (dayT >= dayB && monthT >= monthB)
            {
                totalMonths = monthT - monthB;
            }
            else if (dayT < dayB && monthT > monthB)
            {
                // Today 10 May for a 15 March birth: the May anniversary has not been reached yet,
                // so (5 - 1) - 3 = 1.
                totalMonths = (monthT - 1) - monthB;
            }
            else if (dayT >= dayB && monthT < monthB)
            {
                // The month has wrapped past December. Born 15 November, today 20 February: 12 -
                // (11 - 2) = 3.
                totalMonths = 12 - (monthB - monthT);
            }
            else if (dayT < dayB && monthT <= monthB)
            {
                // Born 15 November, today 10 February: 12 - (11 - 2 + 1) = 2. In the birth month
                // before the birth day, this gives 12 - 1 = 11, which matches the year count being
                // one lower.
                totalMonths = 12 - (monthB - monthT + 1);
            }

            // Whole years are the birthdays passed: the year difference, less one while this
            // year's birthday is still ahead. For example, born 15 March 2020 and today 14 March
            // 2024 gives 3.
            int years = date.Year - DateOfBirth.Year - (monthT < monthB || (monthT == monthB && dayT < dayB) ? 1 : 0);
            // Total months: for example, 3 whole years plus 2 months gives 38.
            double monthsByYear = (years * 12) + totalMonths;

            AgeInDays = totalDays.ToString();
            AgeInMonths = monthsByYear.ToString();
            AgeInYears = years.ToString();

            //display age in day/month logic
            if (monthsByYear < 1)
            {
                // Under one month the age is shown in days, and the singular "Day" is used only
                // when totalDays is 1, that is on the birth date itself.
                AgeToDisplay = AgeInDays;
                if (totalDays == 1)
                {
                    AgeLabel = "Day";
                }
                else
                {
                    AgeLabel = "Days";
                }
            }
            else
            {
                AgeToDisplay = AgeInMonths;
                if (monthsByYear == 1)
                {
                    AgeLabel = "Month";
                }
                else
                {
                    AgeLabel = "Months";
                }
            }
            // On each anniversary of the birth date, the birth date included, BirthdayTrigger
            // becomes true. Only at 12 and 24 months does the display switch to years; later
            // birthdays keep showing months.
            if (dayT == dayB && monthT == monthB)
            {
                if (monthsByYear == 12)
                {
                    AgeToDisplay = "1";
                    AgeLabel = "Year!";
                }
                if (monthsByYear == 24)
                {
                    AgeToDisplay = "2";
                    AgeLabel = "Years!";
                }
                BirthdayTrigger = "true";
            }

            // A birth date later than today gives negative days; they are shown as 0 Days.
            // AgeInMonths and AgeInYears keep whatever values were computed above.
            if (totalDays < 0)
            {
                totalDays = 0;
                AgeInDays = totalDays.ToString();
                AgeToDisplay = AgeInDays;
                AgeLabel = "Days";
            }


        }

        public string SetDate()
        {
            // Builds text such as "March 3rd": the month name comes from the current culture via
            // the "MMMM" format, its first letter is upper-cased, and Ordinal supplies the suffix.
            return (FirstCharToUpper(DateTime.Today.ToString("MMMM")) + " " + DateTime.Today.Day.ToString()) + Ordinal(DateTime.Today.Day);

        }

        /// <summary>
        /// Returns only the suffix, not the number with it.
        /// </summary>
        public static string Ordinal(int number)
        {
            string suffix = string.Empty;
            int lastDigit = number % 10;

            // A tens digit of 1 always takes "th": 11, 12 and 13 give "th", while 21 has tens
            // digit 2 and last digit 1 and gives "st". For 112, floor(11.2) = 11 and 11 % 10 = 1,
            // so the result is "th".
            if ((int)Math.Floor((decimal)number / 10) % 10 == 1)
                suffix = "th";
            else
            {
                switch (lastDigit)
                {
                    case 1: suffix = "st"; break;
                    case 2: suffix = "nd"; break;
                    case 3: suffix = "rd"; break;
                    default: suffix = "th"; break;
                }
            }

            return suffix;
        }
        
        public static string FirstCharToUpper(string input)
        {
            // Throws on null or empty input rather than returning it unchanged.
            if (input == null) throw new ArgumentNullException("input");
            if (input == "") throw new ArgumentException("input cannot be empty", "input");
            // ToUpper uses the current culture, so the result can differ between locales for some
            // first letters.
            return input.Substring(0, 1).ToUpper() + input.Substring(1);
        }

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            // Any "from" parameter, whatever its value, closes all popups after 4 seconds. The
            // delay is not awaited, so navigation continues at once.
            if (parameters.ContainsKey("from"))
            {
                // The value must be a string; the cast throws for any other type.
                String fromParameter = (String)parameters["from"];

                WaitAndExecute(4000, () =>
                {
                    PopupNavigation.PopAllAsync();
                }
                );

                // Returning from the profile page, compared case-insensitively, reloads the name,
                // image and age, since any of them may have been edited there. SetImageHome is not
                // called here.
                if (fromParameter.Equals("Profile", StringComparison.OrdinalIgnoreCase))
                {
                    InitializeBabyName();
                    LoadProfileImageAsync();
                    CalculateAge();
                }
            }

        }

        protected async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            // The action runs after the delay, as a continuation of this task. Since
            // OnNavigatingTo does not await it, an exception in the action ends up in the returned
            // task and is not thrown to OnNavigatingTo.
            await Task.Delay(milisec);
            actionToExecute();
        }

        /// <summary>
        /// Fills the game popup from Utils.GameObject. It requires a finished LoadGame, because the
        /// image is read from the file that LoadGame saved.
        /// </summary>
        public void LoadGameOnPopup()
        {
            try
            {
                if (Utils.GameObject != null)
                {
                    IFileUtil fileUtil = DependencyService.Get<IFileUtil>();

                    IFolder root = fileUtil.GetRootFolder();

                    // Builds the same root folder path and file name that LoadGame used in
                    // SaveImage, so the popup image points at the saved file.
                    string fullFileName = string.Format("{0}/{1}", root.Path, Utils.GameObject.Image);

                    // The controls are found by name on the shared popup; a missing name makes
                    // FindByName return null, and the NullReferenceException that follows goes to
                    // the catch below.
                    Label gameQuestionLabel = actualHomeViewModel.gameViewPopUp.FindByName<Label>("gameQuestion");
                    gameQuestionLabel.Text = Utils.GameObject.Question;
                    Image gameImage = actualHomeViewModel.gameViewPopUp.FindByName<Image>("imgGame");
                    gameImage.Source = fullFileName;
                    Label explanation = actualHomeViewModel.gameViewPopUp.FindByName<Label>("gameExplanation");
                    explanation.Text = Utils.GameObject.Explanation;
                    // The explanation and result frame are hidden each time, so a new question
                    // starts without the previous answer showing.
                    explanation.IsVisible = false;
                    Frame labelResult = actualHomeViewModel.gameViewPopUp.FindByName<Frame>("lablResultFrame");
                    labelResult.IsVisible = false;

                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        public void LoadTipPopup()
        {
            try
            {
                // Leaves the label unchanged when no tip has been chosen.
                if (Utils.TipOfDay != null)
                {
                    Label explanation = actualHomeViewModel.tipViewPopUp.FindByName<Label>("tipExplanation");
                    explanation.Text = Utils.TipOfDay;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        public void CallLoadGame()
        {
            // The task is kept rather than awaited, so the constructor does not wait on the
            // network. Awaiting gameLoading tells when the fetch and image save have finished.
            gameLoading = LoadGame();
        }

        private async Task LoadGame()
        {
            try
            {
                if (!App.OfflineMode)
                {
                    // The game is requested for the current baby and user ids, both read from
                    // UserManager.
                    var resultado = await CloudService.InvokeApiAsync(String.Format("/tables/Game?babyProfileId={0}&userId={1}", UserManager.BabyProfileObject.Id, UserManager.UserObject.Id), HttpMethod.Get);
                    if (resultado != null)
                    {
                        // An empty JSON response has no values and keeps the previous
                        // Utils.GameObject.
                        if (resultado.HasValues)
                        {
                            Utils.GameObject = resultado.ToObject<Game>();
                        }

                    }

                    // Saves the image whenever a game object exists, including one left from an
                    // earlier load when this response was empty; the file is named by
                    // GameObject.Image in the root folder.
                    if (Utils.GameObject != null)
                    {
                        IFileUtil fileUtil = DependencyService.Get<IFileUtil>();
                        IFolder root = fileUtil.GetRootFolder();
                        await fileUtil.SaveImage(Utils.GameObject.ImageStream, Utils.GameObject.Image, root);
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // A connection failure shows an alert and closes any open popups without
                // animation, so a popup waiting for the game is not left open.
                await Application.Current.MainPage.DisplayAlert("Could Not Connect", "Please check your internet connection and try again.", "OK");
                await PopupNavigation.PopAllAsync(false);
            }
            catch (Exception ex)
            {
                // Other failures go to the shared handler, and Utils.CheckCurrentConnectivity is
                // called before the popups are closed the same way.
                ExceptionHandling.HandleException(ex);
                Utils.CheckCurrentConnectivity();
                await PopupNavigation.PopAllAsync(false);
            }


        }
    }
}
