/*
 * Serves as the abstract base for the app's view models. It supplies bindable properties that
 * raise change notification through SetProperty, and lazily built Prism commands that navigate by
 * URI string. Its validation helpers report a failure by setting ErrorMessage and returning false,
 * and week-based date helpers support the charts. GetFirstDateFromList stores its result in
 * FirstSaturdayWithValue by way of CalculateEndSaturday, and GenerateWeeksKey turns such a
 * Saturday into a label. The share methods post a chart PDF or a milestone to the backend and send
 * any failure to HandleException, which reports it, checks connectivity and closes open popups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using PrivaRo.Abstractions;
using PrivaRo.Helpers;
using PrivaRo.Models;
using PrivaRo.Models.GraphsModels;
using System.IO;
using Syncfusion.Pdf;
using Syncfusion.SfChart.XForms;
using System.Net.Http;
using Rg.Plugins.Popup.Services;

namespace PrivaRo.Infrastructure
{
    public abstract class AppMapViewModelBase : BindableBase, INavigationAware, IConfirmNavigation, IDestructible
    {

        /// <summary>
        /// Prefix that marks a Prism navigation URI as absolute; NavigateAbsoluteCommandExecute
        /// adds it when it is missing.
        /// </summary>
        private const string RootUriPrependText = "/";

        /// <summary>
        /// Backing fields for the commands; each one is created on the first read of its property
        /// and reused after that.
        /// </summary>
        private DelegateCommand<string> _navigateAbsoluteCommand;
        private DelegateCommand<string> _navigateCommand;
        private DelegateCommand<string> _navigateModalCommand;
        private DelegateCommand<string> _navigateNonModalCommand;
        private bool _isBusy = false;
        /// <summary>
        /// These public fields back bindable properties. Assigning a field directly skips the
        /// PropertyChanged notification, so bindings see only the changes made through the
        /// properties.
        /// </summary>
        public string _errorMessage;
        public bool _switchFrequency = false;
        /// <summary>
        /// Starts as "Once", which GetFrequencyId maps to "4".
        /// </summary>
        public string _frequencySelected = "Once";
        public bool _tipLabelVisible = true;
        private string labelButtonViewsCharts;
        /// <summary>
        /// GetFirstDateFromList sets this to the Saturday that ends the week of the earliest data
        /// point; until then it holds default(DateTime).
        /// </summary>
        public DateTime FirstSaturdayWithValue;
        public DateTime EndSaturdayIterator { get; set; }
        public int WeekPosition = 0;
        private string typeLeftIcon;


        /// <summary>
        /// Both services are looked up on every read rather than cached.
        /// </summary>
        public ICloudService CloudService => ServiceLocator.Get<ICloudService>();
        public IPlatform PlatformProvider => DependencyService.Get<IPlatform>();

        public INavigationService NavigationService { get; }
        public IPageDialogService DialogService { get; private set; }


        public string TypeLeftIcon
        {
            get => typeLeftIcon;
            set => SetProperty(ref typeLeftIcon, value, nameof(TypeLeftIcon));
        }

        private string titleBar;

        public string TitleBar
        {
            get { return titleBar; }
            set { SetProperty(ref titleBar, value, nameof(TitleBar)); }
        }

        public string LabelButtonViewsCharts
        {
            get => labelButtonViewsCharts;
            set => SetProperty(ref labelButtonViewsCharts, value, nameof(LabelButtonViewsCharts));
        }

        public bool TipLabelVisible
        {
            get => _tipLabelVisible;
            set => SetProperty(ref _tipLabelVisible, value, nameof(TipLabelVisible));
        }

        public bool SwitchFrequency
        {
            get => _switchFrequency;
            set => SetProperty(ref _switchFrequency, value, nameof(SwitchFrequency));
        }

        public string FrequencySelected
        {
            get => _frequencySelected;
            set => SetProperty(ref _frequencySelected, value, nameof(FrequencySelected));
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value, nameof(ErrorMessage));
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value, nameof(IsBusy));
        }


        /// <summary>
        /// navigationService is required and rejected when null. dialogService is stored without a
        /// check, and NotifyUnauthenticated calls it.
        /// </summary>
        protected AppMapViewModelBase(INavigationService navigationService, IPageDialogService dialogService)
        {
            NavigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            DialogService = dialogService;
        }

        /// <summary>
        /// The command parameter is the target URI, and the can-execute check rejects a null or
        /// empty URI.
        /// </summary>
        public DelegateCommand<string> NavigateAbsoluteCommand =>
            _navigateAbsoluteCommand ?? (_navigateAbsoluteCommand = new DelegateCommand<string>(NavigateAbsoluteCommandExecute, CanNavigateAbsoluteCommandExecute));

        public DelegateCommand<string> NavigateCommand =>
            _navigateCommand ?? (_navigateCommand = new DelegateCommand<string>(NavigateCommandExecute, CanNavigateCommandExecute));

        public DelegateCommand<string> NavigateModalCommand =>
            _navigateModalCommand ?? (_navigateModalCommand = new DelegateCommand<string>(NavigateModalCommandExecute, CanNavigateModalCommandExecute));

        public DelegateCommand<string> NavigateNonModalCommand =>
            _navigateNonModalCommand ?? (_navigateNonModalCommand = new DelegateCommand<string>(NavigateNonModalCommandExecute, CanNavigateNonModalCommandExecute));

        /// <summary>
        /// Prism calls this before leaving the page; it returns true, so navigation always proceeds
        /// unless a subclass overrides it.
        /// </summary>
        public virtual bool CanNavigate(NavigationParameters parameters)
        {
            return true;
        }

        protected virtual bool CanNavigateAbsoluteCommandExecute(string uri)
        {
            return !string.IsNullOrEmpty(uri);
        }
        protected virtual bool CanNavigateCommandExecute(string uri)
        {
            return !string.IsNullOrEmpty(uri);
        }

        protected virtual bool CanNavigateModalCommandExecute(string uri)
        {
            return !string.IsNullOrEmpty(uri);
        }

        protected virtual bool CanNavigateNonModalCommandExecute(string uri)
        {
            return !string.IsNullOrEmpty(uri);
        }

        public virtual void Destroy() { }

        protected virtual async void NavigateAbsoluteCommandExecute(string uri)
        {
            // DelegateCommand.Execute does not consult CanExecute, so the check is repeated before
            // navigating. The same holds in the three execute methods below.
            if (CanNavigateAbsoluteCommandExecute(uri) == false)
                return;

            // Prism treats a URI that starts with "/" as absolute and rebuilds the navigation
            // stack, so "Main" becomes "/Main".
            if (uri.StartsWith(RootUriPrependText) == false)
                uri = RootUriPrependText + uri;

            await NavigationService.NavigateAsync(uri, null, false);
        }

        protected virtual async void NavigateCommandExecute(string uri)
        {
            if (CanNavigateCommandExecute(uri) == false)
                return;

            // No modal flag is passed, so Prism decides between modal and non-modal by its own
            // default.
            await NavigationService.NavigateAsync(uri);
        }

        protected virtual async void NavigateModalCommandExecute(string uri)
        {
            if (CanNavigateModalCommandExecute(uri) == false)
                return;

            await NavigationService.NavigateAsync(uri, null, true);
        }
        protected virtual async void NavigateNonModalCommandExecute(string uri)
        {
            if (CanNavigateNonModalCommandExecute(uri) == false)
                return;

            await NavigationService.NavigateAsync(uri, null, false);
        }

        public virtual void OnNavigatedFrom(NavigationParameters parameters) { }

        public virtual void OnNavigatedTo(NavigationParameters parameters) { }   

        public virtual void OnNavigatingTo(NavigationParameters parameters) { }
        
        /// <summary>
        /// Skips assignment, callback and notification when the value is unchanged; onChanged runs
        /// before PropertyChanged is raised. It raises the PropertyChanged inherited from
        /// BindableBase, the one bindings listen to, as the two-argument SetProperty does.
        /// </summary>
        protected void SetProperty<T>(ref T store, T value, string propName, Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(store, value))
                return;

            store = value;
            onChanged?.Invoke();
            OnPropertyChanged(propName);
        }

        /// <summary>
        /// async void: callers cannot await it. The error report and connectivity check start
        /// before any popups are cleared; with no popup open there is nothing to pop.
        /// </summary>
        public async void HandleException(Exception ex)
        {
            ex.HandleException();
            Utils.CheckCurrentConnectivity();
            if (PopupNavigation.PopupStack.Count > 0)
                await PopupNavigation.PopAllAsync();
        }

        /// <summary>
        /// Shows the alert first and then navigates absolutely to ProfileOptions, which replaces
        /// the back stack. Because this is async void, callers cannot wait for either step.
        /// </summary>
        public async void NotifyUnauthenticated()
        {
            await this.DialogService.DisplayAlertAsync("Error", "You are not authorize to perform this action", "Cancel");
            this.NavigateAbsoluteCommand.Execute("ProfileOptions");
        }

        public bool IsValidSchedule(Schedule schedule)
        {
            // schedule must not be null. Only FrequencyId is checked, and a null or empty value
            // fails with a message.
            if (string.IsNullOrEmpty(schedule.FrequencyId))
            {
                ErrorMessage = "Select a frequency";
                return false;
            }
            return true;
        }

        public enum EventTypes
        {
            SleepTime, TummyTime, Nursing, Solid, Bottle, Bathing, Diaper
        }

        /// <summary>
        /// The checks run in a fixed order, and the first one that fails sets ErrorMessage and
        /// returns false. Solid, Bottle, Bathing and Diaper events get only the end-before-start
        /// check and the future-time check.
        /// </summary>
        public bool IsValidEventTime(Event e, EventTypes etype)
        {
            // Equal start and end times pass this check; for sleep, tummy and nursing events, the
            // same-minute check below rejects them.
            if (e.End.CompareTo(e.Start) < 0)
            {
                ErrorMessage = "The start time must be less than the end time";
                return false;
            }          

            if (EventTypes.TummyTime == etype)
            {
                // Exactly 20 minutes passes; 20 minutes and 30 seconds fails.
                if ((e.End - e.Start).TotalMinutes > 20)
                {
                    ErrorMessage = "Tummy time can not be longer than 20 minutes";
                    return false;
                }
            }

            if (EventTypes.SleepTime == etype)
            {
                // Uses >=, so a sleep of exactly 24 hours is rejected while 23 hours and 59
                // minutes passes.
                if (e.End.Subtract(e.Start).TotalHours >= 24)
                {
                    ErrorMessage = "Sleep time can not be longer than 24 hours.";
                    return false;
                }
            }

            if (EventTypes.SleepTime == etype)
            {
                // Compares only the date, hour and minute. A start at 10:00:10 and an end at
                // 10:00:50 therefore count as the same time and fail, while 10:00 to 10:01 passes.
                if (e.Start.Date == e.End.Date)
                {
                    if (e.Start.Hour == e.End.Hour)
                    {
                        if (e.Start.Minute == e.End.Minute)
                        {
                            ErrorMessage = "Start and end time must be different";
                            return false;
                        }
                    }
                }
            }

            if (EventTypes.TummyTime == etype)
            {
                if (e.Start.Date == e.End.Date)
                {
                    if (e.Start.Hour == e.End.Hour)
                    {
                        if (e.Start.Minute == e.End.Minute)
                        {
                            ErrorMessage = "Start and end time must be different";
                            return false;
                        }
                    }
                }
            }

            if (EventTypes.Nursing == etype)
            {
                if (e.Start.Date == e.End.Date)
                {
                    if (e.Start.Hour == e.End.Hour)
                    {
                        if (e.Start.Minute == e.End.Minute)
                        {
                            ErrorMessage = "Start and end time must be different";
                            return false;
                        }
                    }
                }
            }

            if (EventTypes.Nursing == etype)
            {
                if (e.End.Subtract(e.Start).TotalHours >= 24)
                {
                    ErrorMessage = "Nursing time can not be longer than 24 hours.";
                    return false;
                }
            }

            // Both ends are compared with the current UTC time. DateTime comparison ignores Kind,
            // so Start and End are expected to hold UTC values.
            if (e.End > DateTime.Now.ToUniversalTime() || e.Start > DateTime.Now.ToUniversalTime())
            {
                ErrorMessage = "Can not insert future times";
                return false;
            }

            return true;
        }


        /// <summary>
        /// Matching is exact and case-sensitive. Any other text, including null, returns an empty
        /// string, which is the value IsValidSchedule treats as missing.
        /// </summary>
        public string GetFrequencyId(string frequencySelected)
        {
            if(frequencySelected == "Once")
            {
                return "4";
            }else if(frequencySelected == "Daily")
            {
                return "1";
            }else if(frequencySelected == "Weekly")
            {
                return "2";
            }else if(frequencySelected == "Monthly")
            {
                return "3";
            }
            return "";
        }


        public string getFormattedTime(TimeSpan time)
        {
            var formattedTime = "";

            var ampm = "";
            // Spans under 12 hours are AM; 12:00 and later are PM.
            if(time.TotalHours < 12)
            {
                ampm = "AM";
            }
            else
            {
                ampm = "PM";
            }

            // The ticks become a DateTime whose time of day matches the span, formatted on a
            // two-digit 12-hour clock: 13:05 gives "01:05" plus "PM". A negative span makes the
            // DateTime constructor throw.
            formattedTime = new DateTime(time.Ticks).ToString("hh:mm") + ampm;


            // Drops the leading zero, so "01:05PM" becomes "1:05PM", while "10:30AM" keeps both
            // digits.
            if (formattedTime.Substring(0, 1).Equals("0"))
            {
                formattedTime = formattedTime.Remove(0, 1);
            }

            return formattedTime;
        }

        /// <summary>
        /// Expects a Saturday; the Sunday six days earlier starts the key. Each part is month/day
        /// with no padding or year, so a week that crosses a month boundary shows two month
        /// numbers.
        /// </summary>
        public string GenerateWeeksKey(DateTime endSaturday)
        {
            DateTime startSunday = endSaturday.AddDays(-6);
            return FromDateToDayKey(startSunday) + " - " + FromDateToDayKey(endSaturday);
        }

        public string FromDateToDayKey(DateTime date)
        {
            return date.Month + "/" + date.Day;
        }

        /// <summary>
        /// Moves forward to the Saturday that ends the date's Sunday-to-Saturday week and keeps the
        /// time of day. A Wednesday gains 3 days, and a Saturday is returned unchanged.
        /// </summary>
        public DateTime CalculateEndSaturday(DateTime date)
        {
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return date.AddDays(6);
                case DayOfWeek.Monday:
                    return date.AddDays(5);
                case DayOfWeek.Tuesday:
                    return date.AddDays(4);
                case DayOfWeek.Wednesday:
                    return date.AddDays(3);
                case DayOfWeek.Thursday:
                    return date.AddDays(2);
                case DayOfWeek.Friday:
                    return date.AddDays(1);
                case DayOfWeek.Saturday:
                    return date;
            }
            return date;
        }

        /// <summary>
        /// Finds the earliest item date, starting from now so that later dates cannot win; because
        /// of &lt;=, a later item on the same day replaces an earlier one. FirstSaturdayWithValue
        /// is lowered to that date only when it is not later than the stored value, and is then
        /// snapped to its week's Saturday. With an empty list the candidate stays at now.
        /// </summary>
        public void GetFirstDateFromList(List<GraphDTO> list)
        {
            DateTime lowestDate = DateTime.Now;
            foreach (GraphDTO item in list)
            {
                if (item.Date.Date <= lowestDate.Date)
                {
                    lowestDate = item.Date;
                }
            }
            if (lowestDate.Date <= FirstSaturdayWithValue.Date)
            {
                FirstSaturdayWithValue = lowestDate;
            }
            FirstSaturdayWithValue = CalculateEndSaturday(FirstSaturdayWithValue);
        }

        public void GetFirstDateFromList(List<GraphDTO> list, params TypeOfDTO[] types)
        {
            List<GraphDTO> matches = new List<GraphDTO>();

            DateTime lowestDate = DateTime.Now;
            foreach (TypeOfDTO type in types)
            {
                // Keeps the items whose TypeofDTO contains any of the given types. An item that
                // matches two types is added twice, which does not change the minimum.
                matches = matches.Concat(list.Where(x => x.TypeofDTO.Contains(type)).ToList()).ToList();
            }
            foreach (GraphDTO item in matches)
            {
                // Strict < keeps the first item among those on the earliest day. With no matches,
                // the result is the Saturday of the current week.
                if (item.Date.Date < lowestDate.Date)
                {
                    lowestDate = item.Date;
                }
            }
            // Unlike the other overload, this one overwrites FirstSaturdayWithValue whatever it
            // held before.
            FirstSaturdayWithValue = CalculateEndSaturday(lowestDate);
        }

        /// <summary>
        /// Draws the chart image onto one PDF page from the top left, at the full client width and
        /// half the client height. It then posts the PDF bytes, together with the user and baby
        /// names, to the sharegraph endpoint.
        /// </summary>
        protected async void ShareChart(Stream chartStream, string email)
        {
            try
            {
                PdfDocument document = new PdfDocument();
                PdfPage page = document.Pages.Add();
                Syncfusion.Pdf.Graphics.PdfGraphics graphics = page.Graphics;
                Syncfusion.Drawing.SizeF clientSize = page.GetClientSize();
                // chartStream is read here, and this method does not dispose it.
                graphics.DrawImage(Syncfusion.Pdf.Graphics.PdfImage.FromStream(chartStream), 0, 0, clientSize.Width, clientSize.Height / 2);
                MemoryStream ms = new MemoryStream();
                // The document is saved to memory before Close(true) releases it, and ToArray then
                // takes the bytes.
                document.Save(ms);
                document.Close(true);
                ShareGraph shareGraph = new ShareGraph();
                shareGraph.Email = email;
                // Reads the user and baby profile held in UserManager, so these must be set before
                // sharing.
                shareGraph.UserName = UserManager.UserObject.UserName;
                shareGraph.BabyProfileName = UserManager.BabyProfileObject.BabyName;
                shareGraph.Stream = ms.ToArray();
                await CloudService.InvokeApiAsync("/tables/sharegraph", shareGraph, HttpMethod.Post);
            }
            catch (Exception ex)
            {
                // Any failure, including one from the post, goes to HandleException; callers of
                // this async void method do not see it.
                HandleException(ex);
            }
        }

        protected async void ShareMilestone(string email)
        {
            try
            {
                // Sets Mail on the shared Utils.shareMilestone object, so the address stays on
                // that object after the post.
                Utils.shareMilestone.Mail = email;
                 await CloudService.InvokeApiAsync("/tables/sharemilestone/", Utils.shareMilestone, HttpMethod.Post);
            }
            catch(Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}
