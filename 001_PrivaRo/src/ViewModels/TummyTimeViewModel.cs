/*
 * Runs a tummy-time stopwatch and stores sessions through App.unitOfWork.TummyRepository.
 * StartTimer steps the button text through Start, Stop and Resume. A one-second Device timer calls
 * TimerElapsed, which refreshes Chronometer from a Stopwatch and, once the app-wide isTimerOn
 * property turns false, pauses the watch and records start and stop times. SaveTimer stores that
 * measured span. OnSetTimeButtonClicked stores a span taken from the pickers after base-class
 * validation. Both saves show a loading popup and, when online, start a background sync. The Stop
 * field decides whether ticks continue; isTimerOn decides when a pause is recorded.
 */
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    /// <summary>
    /// Represents the view model of the Tummy Time page
    /// </summary>
    public class TummyTimeViewModel : AppMapViewModelBase
    {
        #region Fields

        public IPageDialogService _dialogService;

        DateTime _originDate;
        TimeSpan _originHour;

        IList<string> _repeatValues;
        string _tip;
        string _buttonTimerText;
        string _chronometer;
        string _labelDateText;
        DateTime _start;
        DateTime _end;
        DateTime _datePickerStartValue;
        TimeSpan _timePickerStartValue;
        DateTime _datePickerEndValue;
        TimeSpan _timePickerEndValue;
        DateTime _datePickerNextValue;
        TimeSpan _timePickerNextValue;

        /// <summary>
        /// Both times are written by the tick that handles a pause, and SaveTimer turns this pair
        /// into the stored session.
        /// </summary>
        DateTime TimerStoppedDateTime;
        DateTime TheDateTimeTimerStarted;

        /// <summary>
        /// Accumulates running time across pauses. Stop() freezes it at a pause and the next tick's
        /// Start() continues from there. Restart() in the Start branch and in ResetTimer zeroes it.
        /// </summary>
        private Stopwatch watch = new Stopwatch();


        #endregion
        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanged;

        #endregion
        #region Commands

        public ICommand AddNewTummyScheduleCommand { get; }
        public ICommand OnStartButtonClickedCommand { get; }
        public ICommand OnResetButtonClickedCommand { get; }
        public ICommand OnSetTimeButtonClickedCommand { get; }
        public ICommand OnSetNextButtonClickedCommand { get; }
        public ICommand ButtonLeftCommand { get; }

        #endregion
        #region Properties
        /// <summary>
        /// True whenever no session is ticking. TimerElapsed returns !Stop, so setting this true
        /// ends the one-second Device timer at its next tick. The pause UI is driven by isTimerOn,
        /// not by this flag.
        /// </summary>
        bool Stop = true;

        bool _enableSave;
        /// <summary>
        /// If the control save is enable or disabled.
        /// </summary>
        /// <value><c>true</c> if saving is enabled; otherwise, <c>false</c>.</value>
        public bool EnableSave
        {
            get
            {
                return _enableSave;
            }
            set
            {
                SetProperty(ref _enableSave, value);
            }
        }


        /// <summary>
        /// Starts true so a session can begin at once. The twenty-minute cap sets it false;
        /// ResetTimer and SaveTimer set it back.
        /// </summary>
        bool _enableStart = true;
        /// <summary>
        /// If the control start is enable or disabled.
        /// </summary>
        /// <value><c>true</c> if starting is enabled; otherwise, <c>false</c>.</value>
        public bool EnableStart
        {
            get
            {
                return _enableStart;
            }
            set
            {
                SetProperty(ref _enableStart, value);
            }
        }


        bool _enableReset;
        /// <summary>
        /// If the control reset is enable or disabled.
        /// </summary>
        /// <value><c>true</c> if resetting is enabled; otherwise, <c>false</c>.</value>
        public bool EnableReset
        {
            get
            {
                return _enableReset;
            }
            set
            {
                SetProperty(ref _enableReset, value);
            }
        }

        /// <summary>
        /// Colour name kept as a string. StartTimer, TimerElapsed and ResetTimer switch it between
        /// White and Green.
        /// </summary>
        string _chronometerColor = "White";
        /// <summary>
        /// Gets or sets the chronometer color.
        /// </summary>
        /// <value>The chronometer color.</value>
        public string ChronometerColor
        {
            get
            {
                return _chronometerColor;
            }
            set
            {
                SetProperty(ref _chronometerColor, value);
            }
        }

        /// <summary>
        /// Gets or sets the origin hour.
        /// </summary>
        /// <value>The origin hour.</value>
        public TimeSpan OriginHour
        {
            get { return _originHour; }
            set { SetProperty(ref _originHour, value); }
        }

        /// <summary>
        /// Gets or sets the origin date.
        /// </summary>
        /// <value>The origin date.</value>
        public DateTime OriginDate
        {
            get { return _originDate; }
            set { SetProperty(ref _originDate, value); }
        }

        /// <summary>
        /// Gets the repeat values.
        /// </summary>
        /// <value>The repeat values.</value>
        public IList<string> RepeatValues
        {
            get
            {
                return _repeatValues;
            }
        }

        /// <summary>
        /// Gets the tip.
        /// </summary>
        /// <value>The tip.</value>
        public string Tip
        {
            get
            {
                return _tip;
            }
        }

        /// <summary>
        /// Gets or sets the label date text.
        /// </summary>
        /// <value>The label date text.</value>
        public string LabelDateText
        {
            get
            {
                return _labelDateText;
            }
            set
            {
                SetProperty(ref _labelDateText, value);
            }
        }

        /// <summary>
        /// Gets or sets the button timer text.
        /// </summary>
        /// <value>The button timer text.</value>
        public string ButtonTimerText
        {
            get
            {
                return _buttonTimerText;
            }
            set
            {
                SetProperty(ref _buttonTimerText, value);
            }
        }

        /// <summary>
        /// Gets or sets the chronometer.
        /// </summary>
        /// <value>The chronometer.</value>
        public string Chronometer
        {
            get
            {
                return _chronometer;
            }
            set
            {
                SetProperty(ref _chronometer, value);
            }
        }

        /// <summary>
        /// Gets or sets the date picker start value.
        /// </summary>
        /// <value>The date picker start value.</value>
        public DateTime DatePickerStartValue
        {
            get
            {
                return _datePickerStartValue;
            }
            set
            {
                SetProperty(ref _datePickerStartValue, value);
            }
        }

        /// <summary>
        /// Gets or sets the time picker start value.
        /// </summary>
        /// <value>The time picker start value.</value>
        public TimeSpan TimePickerStartValue
        {
            get
            {
                return _timePickerStartValue;
            }
            set
            {
                SetProperty(ref _timePickerStartValue, value);
            }
        }

        /// <summary>
        /// Gets or sets the date picker end value.
        /// </summary>
        /// <value>The date picker end value.</value>
        public DateTime DatePickerEndValue
        {
            get
            {
                return _datePickerEndValue;
            }
            set
            {
                SetProperty(ref _datePickerEndValue, value);
            }
        }

        /// <summary>
        /// Gets or sets the time picker end value.
        /// </summary>
        /// <value>The time picker end value.</value>
        public TimeSpan TimePickerEndValue
        {
            get
            {
                return _timePickerEndValue;
            }
            set
            {
                SetProperty(ref _timePickerEndValue, value);
            }
        }

        public DateTime DatePickerNextValue
        {
            get
            {
                return _datePickerNextValue;
            }
            set
            {
                SetProperty(ref _datePickerNextValue, value);
            }
        }

        public TimeSpan TimePickerNextValue
        {
            get
            {
                return _timePickerNextValue;
            }
            set
            {
                SetProperty(ref _timePickerNextValue, value);
            }
        }

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>The start.</value>
        public DateTime Start
        {
            get
            {
                return _start;
            }
            set
            {
                SetProperty(ref _start, value);
            }
        }

        /// <summary>
        /// Gets or sets the end.
        /// </summary>
        /// <value>The end.</value>
        public DateTime End
        {
            get
            {
                return _end;
            }
            set
            {
                SetProperty(ref _end, value);
            }
        }

        double _opacityOffline = 1; //when offline can be .5 for example, when online it must be 1
        public double OpacityOffline
        {
            get
            {
                return _opacityOffline;
            }

            set
            {
                SetProperty(ref _opacityOffline, value);
            }
        }

        bool _isEnabled = true; //should be false when offline and true when online
        /// <summary>
        /// Declared with new, so it hides an inherited member of the same name. Code that reaches
        /// this object through the base type reads the base member, not this field.
        /// </summary>
        public new bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }

        #endregion
        #region Constructor

        public TummyTimeViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            // Tip and RepeatValues have getters only, so their values are fixed once here for the
            // life of the view model.
            _tip = Utils.GetTip();


            // Backing fields are set directly, so no change notifications are raised during
            // construction. The format gives full month name, two-digit day and four-digit year in
            // the current culture.
            _labelDateText = DateTime.Now.ToString("MMMM dd, yyyy");
            _buttonTimerText = "Start";
            _chronometer = "00:00:00";
            _chronometerColor = "White";
            this._repeatValues = this.GetRepeatValues();
            this._dialogService = dialogService;
            // All pickers begin at the current date and time of day, so an untouched manual entry
            // describes a zero-length span.
            this._datePickerStartValue = DateTime.Now;
            this._datePickerEndValue = DateTime.Now;
            this._timePickerStartValue = DateTime.Now.TimeOfDay;
            this._timePickerEndValue = DateTime.Now.TimeOfDay;
            this._datePickerNextValue = DateTime.Now;
            this._timePickerNextValue = DateTime.Now.TimeOfDay;
            this._originDate = DateTime.Now;

            this.OnStartButtonClickedCommand = new Command(async () => await this.StartTimer());
            this.OnResetButtonClickedCommand = new Command(async () => await this.ResetTimer());
            this.OnSetTimeButtonClickedCommand = new Command(async () => await this.OnSetTimeButtonClicked());
            this.ButtonLeftCommand = new Command(async () => await this.ButtonBackCommandMethod());
            // Offline mode disables only what binds to IsEnabled; OpacityOffline keeps its default
            // of 1 in this class.
            if (App.OfflineMode)
            {
                _isEnabled = false;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Calls the async void BackButtonTimer without awaiting it, so this task completes before
        /// any confirmation dialog is answered.
        /// </summary>
        async System.Threading.Tasks.Task ButtonBackCommandMethod()
        {
            BackButtonTimer();
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        /// <returns>The timer.</returns>
        public async System.Threading.Tasks.Task StartTimer()
        {
            // Skips the click while IsBusy is set. The finally block clears IsBusy on every path,
            // the early return in the Start branch included.
            if (this.IsBusy)
                return;

            try
            {
                // The button text is the state. Start begins a fresh session and Stop requests a
                // pause. Any other text, such as Resume after a pause, continues the paused
                // session.
                if (this.ButtonTimerText == "Start")
                {
                    // Restart zeroes the watch and starts it, so a new session never inherits
                    // earlier elapsed time.
                    watch.Restart();
                    Stop = false;
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, 1000), TimerElapsed);
                    this.ButtonTimerText = "Stop";
                    this.ChronometerColor = "Green";
                    // TimerElapsed reads this flag on every tick to notice a pause.
                    Application.Current.Properties["isTimerOn"] = true;
                    return;
                }
                else if(this.ButtonTimerText == "Stop")
                {
                    // Only requests the pause. The next tick sees isTimerOn false, records the
                    // times, stops the watch and shows Resume. Its false return then ends the
                    // Device timer.
                    Stop = true;
                    Application.Current.Properties["isTimerOn"] = false;
                }
                else 
                {
                    // A new Device timer is needed because the previous one ended when a tick
                    // returned false. The watch is still stopped here. The first new tick's
                    // watch.Start() resumes it, so Chronometer carries on from the paused value.
                    Stop = false;
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, 1000), TimerElapsed);
                    Application.Current.Properties["isTimerOn"] = true;
                    this.ButtonTimerText = "Stop";
                    this.ChronometerColor = "Green";
                    EnableSave = false;
                    EnableReset = false;
                }


            }
            catch (UnauthorizedAccessException ex)
            {
                this.NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Resets the timer.
        /// </summary>
        /// <returns>The timer.</returns>
        public async System.Threading.Tasks.Task ResetTimer()
        {
            if (this.IsBusy)
                return;

            try
            {
                // Returns the page to its initial state. Because Stop is true, any running Device
                // timer ends at its next tick.
                this.Stop = true;
                Application.Current.Properties["isTimerOn"] = false;
                this.Chronometer = "00:00:00";
                this.ChronometerColor = "White";
                this.ButtonTimerText = "Start";
                this.EnableSave = false;
                this.EnableReset = false;
                this.EnableStart = true;
                // Leaves the watch running from zero; the next Start branch restarts it again.
                watch.Restart();
            }
            catch (UnauthorizedAccessException ex)
            {
                this.NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Ons the set time button clicked.
        /// </summary>
        /// <returns>The set time button clicked.</returns>
        private async System.Threading.Tasks.Task OnSetTimeButtonClicked()
        {
            if (this.IsBusy)
                return;

            try
            {
                this.getFormattedTime(_timePickerStartValue);
                this.getFormattedTime(_timePickerEndValue);
                // Date keeps only the picked day's midnight, and adding the picked time of day
                // rebuilds the local moment. For example, midnight plus a 14:30 span gives 14:30
                // that day, then converted to UTC.
                TummyTime auxTummy = new TummyTime
                {
                    BabyProfileId = UserManager.BabyProfileObject.Id,
                    UserId = UserManager.UserObject.Id,
                    Start = (DatePickerStartValue.Date + _timePickerStartValue).ToUniversalTime(),
                    End = (DatePickerEndValue.Date + _timePickerEndValue).ToUniversalTime(),
                };

                // The base class checks the span for the tummy-time event type. On failure its
                // ErrorMessage is shown and nothing is stored.
                if (this.IsValidEventTime(auxTummy, AppMapViewModelBase.EventTypes.TummyTime))
                {
                    // IsBusy is raised only after validation passes, so the rest of the save
                    // blocks further clicks.
                    this.IsBusy = true;
                    await PopupNavigation.PushAsync(new LoadingPopupPage());
                    await App.unitOfWork.TummyRepository.AddAsync(auxTummy);
                    await LoadingPopupPage.Instance.Twist();
                    if (!App.OfflineMode)
                    {
                        // Sync runs on a separate, unawaited task. The method can finish before
                        // the sync does, and the sync's exceptions do not reach the catch blocks
                        // below.
                        new System.Threading.Tasks.Task(() =>
                        {
                            SyncManager.SyncronizeAll(this.CloudService);
                        }).Start();
                    }
                }
                else
                {
                    await this._dialogService.DisplayAlertAsync("Error", this.ErrorMessage, "OK");
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Pops every popup, which removes the loading popup if it had already been pushed.
                await PopupNavigation.PopAllAsync(true);
                this.NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync(true);
                this.HandleException(ex);
            }
            finally
            {
                this.IsBusy = false;
                
                this.TipLabelVisible = true;

            }
        }



        /// <summary>
        /// Stores the session measured by the stopwatch, using the times recorded at the latest
        /// pause. Afterwards the button shows Start and only Start stays enabled.
        /// </summary>
        public async System.Threading.Tasks.Task SaveTimer()
        {
            if (this.IsBusy)
                return;

            try
            {
                IsBusy = true;
                TummyTime auxST = new TummyTime()
                {
                    BabyProfileId = UserManager.BabyProfileObject.Id,
                    UserId = UserManager.UserObject.Id,
                    Start = TheDateTimeTimerStarted.ToUniversalTime(),
                    End = TimerStoppedDateTime.ToUniversalTime()
                };
                // Must run after Start and End are set, since it may replace End.
                NormalizeTimerValue(auxST);
                await PopupNavigation.PushAsync(new LoadingPopupPage());
                await App.unitOfWork.TummyRepository.AddAsync(auxST);
                await LoadingPopupPage.Instance.Twist();
                if (!App.OfflineMode)
                {
                    new System.Threading.Tasks.Task(() =>
                    {
                        SyncManager.SyncronizeAll(this.CloudService);
                    }).Start();
                }
                // Clears the display for the next session. The watch itself is zeroed by the
                // Restart in the next Start branch.
                this.Chronometer = "00:00:00";
                this.ButtonTimerText = "Start";
                this.EnableSave = false;
                this.EnableStart = true;
                this.EnableReset = false;
            }
            catch (UnauthorizedAccessException ex)
            {
                this.NotifyUnauthenticated();
            }
            catch (Exception e)
            {
                this.HandleException(e);
            }
            finally
            {
                this.IsBusy = false;
            }   

        }

        /// <summary>
        /// Gives short sessions a stored length of one minute, based on the displayed HH:MM:SS
        /// text. For 00:00:42, End becomes Start plus 1 minute. For 00:01:05 or 01:00:00, End is
        /// left untouched.
        /// </summary>
        private void NormalizeTimerValue(TummyTime auxST)
        {
            string[] timeParts = Chronometer.Split(':');
            if(timeParts[0] == "00" && timeParts[1] == "00") // if time is under one minute
            {
                auxST.End = auxST.Start.AddMinutes(1); // add 1 min
            }
        }

        /// <summary>
        /// Called by the Device timer every second. The UI work is posted to the main thread, so
        /// the return value depends on Stop when the tick fires, not on what the posted action
        /// later changes.
        /// </summary>
        private bool TimerElapsed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Has no effect while the watch runs. After a pause and Resume, this call restarts
                // it, so elapsed time continues from the paused value.
                watch.Start();
                var ts = watch.Elapsed;
                // Hours, minutes and seconds, each zero-padded to two digits; 75 seconds shows as
                // 00:01:15.
                string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                this.Chronometer = elapsedTime;
                // isTimerOn turns false in StartTimer's Stop branch and in ResetTimer. This tick
                // then turns the running state into a paused one.
                if (Convert.ToBoolean(Application.Current.Properties["isTimerOn"]) == false)
                {
                    TimerStoppedDateTime = DateTime.Now;
                    // Elapsed holds all running time across pauses. A stop at 10:15:30 after 5
                    // minutes in total gives a start of 10:10:30, so the stored span keeps the
                    // full duration.
                    TheDateTimeTimerStarted = TimerStoppedDateTime.Subtract(watch.Elapsed);//caclulate start using end and elapsed time.
                    watch.Stop();
                    this.ButtonTimerText = "Resume";
                    this.ChronometerColor = "White";
                    this.EnableSave = true;
                    this.EnableReset = true;
                }
                
                // From 00:19:59 on, while ticking, the button text is "Stop", so StartTimer takes
                // the stop branch. This caps a session near twenty minutes and disables Start
                // until reset or save.
                if (ts >= TimeSpan.FromSeconds(1199) && !Stop)
                {
                    await this.StartTimer();
                    this.EnableStart = false;
                }
            });
            // Returning false ends this Device timer; a later Resume starts a new one.
            if (!Stop)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it, and an exception here is raised on the
        /// synchronisation context.
        /// </summary>
        public async void BackButtonTimer()
        {

            // Asks only while a session is ticking. A fresh or paused timer goes back at once, so
            // an unsaved paused session is dropped without a prompt.
            if (!Stop)
            {
                if (await this._dialogService.DisplayAlertAsync("Confirm", "If you go back, timer progress will get lost", "Yes", "Cancel"))
                {
                    // Ends the ticking, as the progress is dropped.
                    Stop = true;
                    await this.NavigationService.GoBackAsync();
                }
            }
            else
            {
                await this.NavigationService.GoBackAsync();
            }

        }

        /// <summary>
        /// Gets the repeat values.
        /// </summary>
        /// <returns>The repeat values.</returns>
        private IList<string> GetRepeatValues()
        {
            // Fixed list of three options, built once in the constructor.
            return new List<string> { "Daily", "Weekly", "Monthly" };
        }

        #endregion
    }
}
