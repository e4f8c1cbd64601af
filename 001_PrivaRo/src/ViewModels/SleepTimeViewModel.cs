/*
 * Drives a sleep-tracking page that records a SleepTime in two ways: through a live stopwatch, or
 * from manual date and time pickers. The timer's state is spread across ButtonTimerText ("Start",
 * "Stop" or "Resume"), the Stop flag and the application property "isTimerOn". StartTimer writes
 * these, and the once-a-second TimerElapsed callback reads "isTimerOn" to freeze the stopwatch,
 * capture start and stop times and switch the button to "Resume". SaveTimer stores those captured
 * times, and AddNewSleep stores validated picker values. Both add the record to the sleep
 * repository and, when online, start a background sync. Each command checks IsBusy before doing
 * any work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Models;
using PrivaRo.Infrastructure;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using PrivaRo.Views;
using PrivaRo.Abstractions;

namespace PrivaRo.ViewModels
{
    public class SleepTimeViewModel : AppMapViewModelBase
    {
        /// <summary>
        /// True whenever no ticks should run; TimerElapsed returns !Stop, so setting this to true
        /// ends the Device timer on its next tick.
        /// </summary>
        private bool _stop = true;
        /// <summary>
        /// Measures the run; its Elapsed value excludes paused time, because TimerElapsed stops it
        /// on pause and starts it again on the next tick after a resume.
        /// </summary>
        private Stopwatch watch = new Stopwatch();
        public IPageDialogService _dialogService;
        private DateTime _start;
        private DateTime _end;
        private string _tip;
        private SleepTime _sleepTime;
        private DateTime _originDate;
        private TimeSpan _originHour;
        private string _buttonTimerText;
        private bool _enableSave;
        private string _chronometerText;
        private string _labelDateText;
        private double _fontSizeTip;
        private DateTime _datePickerStartValue;
        private TimeSpan _timePickerStartValue;
        private DateTime _datePickerEndValue;
        private TimeSpan _timePickerEndValue;
        private IList<string> _repeatValues;
        private bool _enableStart = true;
        // Property to support Online/Offline status
        private double _opacityOffline = 1.0;
        private bool _isEnabled = true;
        private ObservableCollection<object> _startdate;
        /// <summary>
        /// Filled only by TimerElapsed on the tick that follows a stop; the start is derived from
        /// it. For example, a stop at 10:30:00 with 00:45:00 elapsed gives a start of 09:45:00.
        /// </summary>
        private DateTime TimerStoppedDateTime;
        /// <summary>
        /// Because elapsed time excludes pauses, this lands later than the first press whenever the
        /// run was paused and resumed.
        /// </summary>
        private DateTime TheDateTimeTimerStarted;
        private bool _enableReset;
        private string _chronometerColor = "White";
        private IServiceCustom MyServiceCustom;

        public ICommand AddNewSleepCommand { get; }

        public ICommand StartTimerCommand { get; }
        public ICommand ButtonLeftCommand { get; }


        public SleepTimeViewModel(INavigationService navigationService, IPageDialogService dialogService, IServiceCustom serviceCustom) : base(navigationService, dialogService)
        {
            _tip = Utils.GetTip();
            _buttonTimerText = "Start";
            _chronometerText = "00:00:00";
            _labelDateText = DateTime.Now.ToString("MMMM dd, yyyy");
            _repeatValues = GetRepeatValues();
            _dialogService = dialogService;
            _datePickerStartValue = DateTime.Now;
            _datePickerEndValue = DateTime.Now;
            _originDate = DateTime.Now;
            _timePickerStartValue = DateTime.Now.TimeOfDay;
            _timePickerEndValue = DateTime.Now.TimeOfDay;
            _originHour = DateTime.Now.TimeOfDay;

            // Support for Online/Offline
            if (App.OfflineMode == true)
            {
                // Offline mode only clears IsEnabled here; OpacityOffline keeps its default of
                // 1.0.
                _isEnabled = false;
            }
                     
            //Commands  *********************           
            StartTimerCommand = new Command(async () => await StartTimer());
            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
        }

        private async Task ButtonBackCommandMethod()
        {
            // BackButtonTimer is async void, so this task completes before any confirmation dialog
            // is answered.
            BackButtonTimer();
        }

        //Full Screen Timer
        public ObservableCollection<object> StartDate
        {
            get => _startdate;
            set
            {
                SetProperty(ref _startdate, value);
            }
        }
        public double FontSizeTip
        {
            get { return _fontSizeTip; }
            set
            {
                SetProperty(ref _fontSizeTip, value);
            }
        }
        public TimeSpan OriginHour
        {
            get { return _originHour; }
            set
            {
                SetProperty(ref _originHour, value);
            }
        }
        public DateTime OriginDate
        {
            get { return _originDate; }
            set
            {
                SetProperty(ref _originDate, value);
            }
        }
        public DateTime DatePickerStartValue
        {
            get { return _datePickerStartValue; }
            set
            {
                SetProperty(ref _datePickerStartValue, value);
            }
        }
        public TimeSpan TimePickerStartValue
        {
            get { return _timePickerStartValue; }
            set
            {
                SetProperty(ref _timePickerStartValue, value);
            }
        }

        public DateTime DatePickerEndValue
        {
            get { return _datePickerEndValue; }
            set
            {
                SetProperty(ref _datePickerEndValue, value);
            }
        }
        public TimeSpan TimePickerEndValue
        {
            get { return _timePickerEndValue; }
            set
            {
                SetProperty(ref _timePickerEndValue, value);
            }
        }
        public IList<string> RepeatValues
        {
            get
            {
                return _repeatValues;
            }
        }
        public string Chronometer
        {
            get { return _chronometerText; }
            set
            {
                SetProperty(ref _chronometerText, value);
            }
        }
        public bool Stop
        {
            get { return _stop; }
            set
            {
                SetProperty(ref _stop, value);
            }
        }

        public bool EnableSave
        {
            get { return _enableSave; }
            set
            {
                SetProperty(ref _enableSave, value);
            }
        }

        public bool EnableStart
        {
            get { return _enableStart; }
            set
            {
                SetProperty(ref _enableStart, value);
            }
        }

        public string LabelDateText
        {
            get { return _labelDateText; }
            set
            {
                SetProperty(ref _labelDateText, value);
            }
        }
        public string ButtonTimerText
        {
            get { return _buttonTimerText; }
            set
            {
                SetProperty(ref _buttonTimerText, value);
            }
        }
        public string Tip
        {
            get { return _tip; }
        }
        public DateTime Start
        {
            get { return _start; }
            set
            {
                SetProperty(ref _start, value);
            }
        }
        public DateTime End
        {
            get { return _end; }
            set
            {
                SetProperty(ref _end, value);
            }
        }
        public double OpacityOffline
        {
            get { return _opacityOffline; }
            set
            {
                SetProperty(ref _opacityOffline, value);
            }
        }
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }

        public bool EnableReset
        {
            get { return _enableReset; }
            set
            {
                SetProperty(ref _enableReset, value);
            }
        }

        public string ChronometerColor
        {
            get { return _chronometerColor; }
            set
            {
                SetProperty(ref _chronometerColor, value);
            }
        }

        /// <summary>
        /// Acts as a three-way switch on the button text: "Start" begins a fresh run, "Stop" only
        /// flags the stop, and anything else ("Resume") continues the existing run.
        /// </summary>
        public async Task StartTimer()
        {
            // StartTimer itself never sets IsBusy; this check only skips the press while a save or
            // add is in progress.
            if (IsBusy)
            {
                return;
            }

            try
            {
                if (ButtonTimerText == "Start")
                {
                    // Restart zeroes the stopwatch, so a fresh run never carries time over from an
                    // earlier one.
                    watch.Restart();
                    Stop = false;
                    // Each call schedules its own 1000 ms repeating callback, which keeps firing
                    // while TimerElapsed returns true.
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, 1000), TimerElapsed);
                    ButtonTimerText = "Stop";                    
                    ChronometerColor = "Green";
                    // Saving timer status into Xamarin Forms Application Properties
                    Xamarin.Forms.Application.Current.Properties["isTimerOn"] = true;
                }                
                else if (ButtonTimerText == "Stop")
                {                                        
                    // The button text stays "Stop" here; the next tick sees "isTimerOn" false and
                    // then sets "Resume", enables Save and Reset, and records the times.
                    Stop = true;
                    // Saving timer status into Xamarin Forms Application Properties
                    Xamarin.Forms.Application.Current.Properties["isTimerOn"] = false;
                }                
                else
                {
                    // The stopwatch is not restarted, so the first tick's watch.Start() continues
                    // from the paused total. For example, a run paused at 00:05:00 resumes
                    // counting from five minutes.
                    Stop = false;
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, 1000), TimerElapsed);
                    // Saving timer status into Xamarin Forms Application Properties
                    Xamarin.Forms.Application.Current.Properties["isTimerOn"] = true;
                    ButtonTimerText = "Stop";
                    ChronometerColor = "Green";
                    EnableSave = false;
                    EnableReset = false;
                }                
            }
            catch (UnauthorizedAccessException)
            {
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task ResetTimer()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                // Setting Stop first makes any tick still scheduled end the Device timer.
                Stop = true;
                // Saving timer status into Xamarin Forms Application Properties
                Xamarin.Forms.Application.Current.Properties["isTimerOn"] = false;
                Chronometer = "00:00:00";
                ChronometerColor = "White";
                ButtonTimerText = "Start";
                EnableSave = false;
                EnableReset = false;
                EnableStart = true;
                // Restart leaves the stopwatch running from zero; this is harmless because no
                // ticks run while Stop is true, and the next "Start" press restarts it again.
                watch.Restart();
            }
            catch (UnauthorizedAccessException)
            {
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
                
        public async Task SaveTimer()
        {
            if(IsBusy)
            {
                return;
            }            

            try
            {                                
                // IsBusy stays true until the finally block, so StartTimer, ResetTimer and
                // AddNewSleep return early during the save.
                IsBusy = true;
                // Uses the times captured at the stop tick. If UserManager has no user or baby
                // profile loaded, the resulting exception is raised inside the try and reaches
                // HandleException.
                SleepTime auxST = new SleepTime()
                {
                    BabyProfileId = UserManager.BabyProfileObject.Id,
                    UserId = UserManager.UserObject.Id,
                    Start = TheDateTimeTimerStarted.ToUniversalTime(),
                    End = TimerStoppedDateTime.ToUniversalTime()
                };

                // Identifing and Adjusting Sleep Time with zero seconds and duration
                NormalizeTimerValue(auxST);
                // The loading popup is closed by PopAllAsync in finally, which runs on success and
                // on failure alike.
                await PopupNavigation.PushAsync(new LoadingPopupPage(), true);

                await App.unitOfWork.SleepRepository.AddAsync(auxST);
                await LoadingPopupPage.Instance.Twist();

                // Immediately Synchronize if OnLine
                if (!App.OfflineMode)
                {
                    // The sync runs on the thread pool and is not awaited; its exceptions never
                    // reach the catch blocks below.
                    new Task(() => SyncManager.SyncronizeAll(CloudService)).Start();
                }

                // This has to come after NormalizeTimerValue, which reads the stopped time from
                // Chronometer before it is cleared here.
                Chronometer = "00:00:00";
                ButtonTimerText = "Start";
                EnableSave = false;
                EnableStart = true;
                EnableReset = false;
            }
            catch (UnauthorizedAccessException)
            {
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                await PopupNavigation.PopAllAsync(true);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reads the displayed "hh:mm:ss" text, not the stored times. When both the hours and the
        /// minutes are "00", the end is set to one minute after the start. For example, "00:00:42"
        /// becomes a one-minute record, while "00:01:05" is left unchanged.
        /// </summary>
        private void NormalizeTimerValue(SleepTime auxST)
        {
            string[] timeParts = Chronometer.Split(':');
            if (timeParts[0] == "00" && timeParts[1] == "00")
            {
                auxST.End = auxST.Start.AddMinutes(1);
            }
        }

        private bool TimerElapsed()
        {
            // The UI update is queued to the main thread, so it runs after this tick has already
            // chosen its return value from Stop.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Does nothing while the stopwatch is running; after a resume, it restarts the
                // paused stopwatch without resetting it.
                watch.Start();
                TimeSpan ts = watch.Elapsed;
                // Only Hours, Minutes and Seconds are shown, so whole days are dropped from the
                // text.
                string formattedElapsedTime =  String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);                                                
                
                Chronometer = formattedElapsedTime;
                              
                bool isTimerOn = Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["isTimerOn"]);
                // Because the stop tick already returned false, this block runs once per pause and
                // captures a stop time up to a second after the actual press.
                if (!isTimerOn)
                {
                    TimerStoppedDateTime = DateTime.Now;
                    TheDateTimeTimerStarted = TimerStoppedDateTime.Subtract(watch.Elapsed);
                    watch.Stop();
                    ButtonTimerText = "Resume";
                    ChronometerColor = "White";
                    EnableSave = true;
                    EnableReset = true;
                }
                // While a run is active the button text is "Stop", so calling StartTimer here
                // takes the stop branch; clearing EnableStart then blocks a new run at the 24-hour
                // limit.
                if (Chronometer == "23:59:58")
                {
                    await StartTimer();
                    EnableStart = false;
                }                                
            });

            // Returning false ends the Device timer; a later start or resume schedules a new one.
            if (!Stop)
            {
                return true;
            }
            else
            {
                return false;
            }            
        }

        public async Task AddNewSleep()
        {
            if(IsBusy)
            {
                return;
            }

            try
            {
                getFormattedTime(_timePickerStartValue);
                getFormattedTime(_timePickerEndValue);

                // DatePicker values may still carry a time of day, for example the DateTime.Now
                // set in the constructor, so only their date part is combined with the picker
                // time.
                DateTime auxStart = DatePickerStartValue.Date.Add(TimePickerStartValue);
                DateTime auxEnd = DatePickerEndValue.Date.Add(TimePickerEndValue);

                DateTime startUtc = auxStart.ToUniversalTime();
                DateTime endUtc = auxEnd.ToUniversalTime();

                SleepTime auxST = new SleepTime()
                {
                    Start = startUtc,
                    End = endUtc,
                    UserId = UserManager.UserObject.Id,
                    BabyProfileId = UserManager.BabyProfileObject.Id
                };

                // Validation comes from the base class; when it fails, the base class's
                // ErrorMessage is shown, and nothing is stored and no popup is opened.
                if (IsValidEventTime(auxST, EventTypes.SleepTime))
                {
                    // IsBusy is set only once the entry is valid; the finally block always clears
                    // it.
                    IsBusy = true;
                    await PopupNavigation.PushAsync(new LoadingPopupPage(), true);
                    await App.unitOfWork.SleepRepository.AddAsync(auxST);
                    await LoadingPopupPage.Instance.Twist();

                    // Immediately Synchronize if OnLine
                    if (!App.OfflineMode)
                    {
                        new Task(() => SyncManager.SyncronizeAll(CloudService)).Start();
                    }
                }
                else
                {
                    await _dialogService.DisplayAlertAsync("Error", ErrorMessage, "OK");
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Closes the loading popup, if one was pushed, before reporting the failure.
                await PopupNavigation.PopAllAsync(true);
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync(true);
                HandleException(ex);
            }
            finally
            {
                IsBusy = false;
                TipLabelVisible = true;
            }
        }

        public async void BackButtonTimer()
        {
            // A run that is actively ticking asks for confirmation first; choosing Cancel leaves
            // both the timer and the page in place. A paused or never-started timer has Stop true,
            // so the page leaves without asking.
            if (!Stop)
            {
                if (await _dialogService.DisplayAlertAsync("Confirm", "If you go back, timer progress will get lost", "Yes", "Cancel"))
                {
                    // Ends the ticking, as the progress is dropped.
                    Stop = true;
                    // Going Back
                    await NavigationService.GoBackAsync(null, null, true);
                }
            }
            else
            {
                // Going Back
                await NavigationService.GoBackAsync(null, null, true);
            }
        }

        /// <summary>
        /// A fixed list of three options; RepeatValues exposes it without a setter.
        /// </summary>
        private List<string> GetRepeatValues()
        {
            var repeatValues = new List<string>()
            {
                "Daily",
                "Weekly",
                "Monthly"
            };
            return repeatValues;
        }
    }
}
