/*
 * Records a nursing session for the current baby profile, either with a running timer or with
 * manually entered start and end pickers. The side toggles allow at most one of left or right to
 * be selected, and neither the timer nor manual entry runs without one. StartTimer schedules
 * TimerElapsed once a second. Each tick updates the display and, once the shared isTimerOn flag in
 * Application.Current.Properties is false, records the session window and enables Save and Reset.
 * Entries are written to the local nursing repository and synced in the background unless the app
 * is offline.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Services;
using PrivaRo.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ExceptionHandling = PrivaRo.Infrastructure.ExceptionHandling;

namespace PrivaRo.ViewModels
{
    public class NursingPageViewModel : AppMapViewModelBase
    {
        /// <summary>
        /// True while idle or paused and false while running. TimerElapsed returns its negation, so
        /// setting it true ends the repeating Device timer.
        /// </summary>
        private bool _stop = true;
        /// <summary>
        /// Paused rather than reset on Stop, so a resumed run keeps adding to the same total. Only
        /// the Start branch and ResetTimer restart it from zero.
        /// </summary>
        private Stopwatch watch = new Stopwatch();

        #region Constructor

        public NursingPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(
            navigationService, dialogService)
        {
            _tip = Utils.GetTip();
            IsLeftCommand = new Command(() => { ChangeIsLeft(); });
            IsRightCommand = new Command(() => { ChangeIsRight(); });
            backgroundLeftBtn = "#754aa5";
            backgroundRightBtn = "#754aa5";
            textColorLeftBtn = "#7f8287";
            textColorRightBtn = "#7f8287";

            _dialogService = dialogService;
            // The caption doubles as the timer state. StartTimer branches on "Start", "Stop" and
            // anything else (the "Resume" set by TimerElapsed), so these exact strings must stay
            // in sync.
            _buttonTimerText = "Start";
            _chronometerText = "00:00:00";
            // Manual entry defaults to a zero-length window at the moment the page is built. The
            // date and time parts are kept separately and joined in AddNewNursing.
            _datePickerStartValue = DateTime.Now;
            _datePickerEndValue = DateTime.Now;
            _timePickerStartValue = DateTime.Now.TimeOfDay;
            _timePickerEndValue = DateTime.Now.TimeOfDay;
            StartTimerCommand = new Command(async () => { await StartTimer(); });
            ResetTimerCommand = new Command(async () => { await ResetTimer(); });
            ButtonLeftCommand = new Command(async () => { await ButtonBackCommandMethod(); });
            SetCommand = new Command(async () => { await AddNewNursing(); });
        }
        #endregion
        
        #region Properties

        /// <summary>
        /// Read once at construction. Tip has no setter, so the text does not change while the page
        /// is alive.
        /// </summary>
        private string _tip;

        private string backgroundLeftBtn;
        private string backgroundRightBtn;
        private string textColorLeftBtn;
        private string textColorRightBtn;


        public ICommand IsLeftCommand { get; }
        public ICommand IsRightCommand { get; }
        public ICommand StartTimerCommand { get; }
        public ICommand ResetTimerCommand { get; }
        public ICommand ButtonLeftCommand { get; }

        public ICommand SetCommand { get; }

        public DateTime DatePickerStartValue
        {
            get => _datePickerStartValue;
            set => SetProperty(ref _datePickerStartValue, value, nameof(DatePickerStartValue));
        }

        public TimeSpan TimePickerStartValue
        {
            get => _timePickerStartValue;
            set => SetProperty(ref _timePickerStartValue, value, nameof(TimePickerStartValue));
        }

        public DateTime DatePickerEndValue
        {
            get => _datePickerEndValue;
            set => SetProperty(ref _datePickerEndValue, value, nameof(DatePickerEndValue));
        }

        public TimeSpan TimePickerEndValue
        {
            get => _timePickerEndValue;
            set => SetProperty(ref _timePickerEndValue, value, nameof(TimePickerEndValue));
        }

        public bool Stop
        {
            get { return _stop; }
            set => SetProperty(ref _stop, value, nameof(Stop));
        }

        public string ButtonTimerText
        {
            get { return _buttonTimerText; }
            set => SetProperty(ref _buttonTimerText, value, nameof(ButtonTimerText));
        }

        public string Chronometer
        {
            get { return _chronometerText; }
            set => SetProperty(ref _chronometerText, value, nameof(Chronometer));
        }

        public bool IsLeft
        {
            get => isLeft;
            set => SetProperty(ref isLeft, value, nameof(IsLeft));
        }

        public bool IsRight
        {
            get => isRight;
            set => SetProperty(ref isRight, value, nameof(IsRight));
        }

        public string BackgroundLeftBtn
        {
            get => backgroundLeftBtn;
            set => SetProperty(ref backgroundLeftBtn, value, nameof(BackgroundLeftBtn));
        }

        public string BackgroundRightBtn
        {
            get => backgroundRightBtn;
            set => SetProperty(ref backgroundRightBtn, value, nameof(BackgroundRightBtn));
        }

        public string TextColorLeftBtn
        {
            get => textColorLeftBtn;
            set => SetProperty(ref textColorLeftBtn, value, nameof(TextColorLeftBtn));
        }

        public string TextColorRightBtn
        {
            get => textColorRightBtn;
            set => SetProperty(ref textColorRightBtn, value, nameof(TextColorRightBtn));
        }

        public string Tip
        {
            get
            {
                return _tip;
            }
        }

        public bool EnableSave
        {
            get => _enableSave;
            set => SetProperty(ref _enableSave, value, nameof(EnableSave));
        }

        public bool EnableStart
        {
            get => _enableStart;
            set => SetProperty(ref _enableStart, value, nameof(EnableStart));
        }

        public bool EnableReset
        {
            get => _enableReset;
            set => SetProperty(ref _enableReset, value, nameof(EnableReset));
        }

        public string ChronometerColor
        {
            get => _chronometerColor;
            set => SetProperty(ref _chronometerColor, value, nameof(ChronometerColor));
        }
        #endregion
        
        #region 'Commands'

        /// <summary>
        /// Calls the async void BackButtonTimer without awaiting it, so this task completes before
        /// the dialog or navigation finishes.
        /// </summary>
        private async Task ButtonBackCommandMethod()
        {
            BackButtonTimer();
        }

        /// <summary>
        /// While the timer is running (Stop false), the user must confirm before leaving. When idle
        /// or paused it goes back at once, even with an unsaved paused session. The arguments
        /// request modal back navigation without animation.
        /// </summary>
        public async void BackButtonTimer()
        {
            if (!Stop)
            {
                bool confirmed = await _dialogService.DisplayAlertAsync("Confirm",
                    "If you go back, timer progress will get lost", "Yes", "Cancel");
                if (confirmed)
                {
                    await NavigationService.GoBackAsync(null, true, false);
                }
            }
            else
            {
                await NavigationService.GoBackAsync(null, true, false);
            }
        }

        /// <summary>
        /// Handles all three captions of the timer button. Without a selected side it only shows an
        /// error dialog.
        /// </summary>
        public async Task StartTimer()
        {
            if (IsBusy)
                return;


            try
            {
                if (isLeft||IsRight)
                {
                    // Start restarts the stopwatch from zero and schedules TimerElapsed every 1000
                    // ms. The isTimerOn flag is what TimerElapsed reads to detect a pause.
                    if (ButtonTimerText == "Start")
                    {
                        watch.Restart();
                        Stop = false;
                        Device.StartTimer(new TimeSpan(0, 0, 0, 0, 1000), TimerElapsed);
                        ButtonTimerText = "Stop";
                        ChronometerColor = "Green";
                        Application.Current.Properties["isTimerOn"] = true;
                        return;
                    }
                    else if (ButtonTimerText == "Stop")
                    {
                        Application.Current.Properties["isTimerOn"] = false;
                        Stop = true;
                        return;
                    }
                    
                    // Reached when the caption is "Resume". The stopwatch is not restarted here;
                    // the next tick's watch.Start resumes it, so this run adds to the paused
                    // total. Save and Reset are disabled until the next pause.
                    Stop = false;
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, 1000), TimerElapsed);
                    Application.Current.Properties["isTimerOn"] = true;
                    ButtonTimerText = "Stop";
                    ChronometerColor = "Green";
                    EnableSave = false;
                    EnableReset = false;
                    
                    
                }
                else
                {
                    await _dialogService.DisplayAlertAsync("Error", "Set left or right", "OK");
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
        /// <summary>
        /// Returns the page to its initial idle state. Stop and isTimerOn are cleared so a pending
        /// tick ends the Device timer, and Start is enabled again even if the 23:59:58 limit had
        /// disabled it.
        /// </summary>
        public async Task ResetTimer()
        {
            if (IsBusy)
                return;


            try
            {

                Stop = true;
                Application.Current.Properties["isTimerOn"] = false;
                Chronometer = "00:00:00";
                ChronometerColor = "White";
                ButtonTimerText = "Start";
                EnableSave = false;
                EnableReset = false;
                EnableStart = true;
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
        /// <summary>
        /// Stores the window recorded at the last pause. TheDateTimeTimerStarted and
        /// TimerStoppedDateTime are set only in TimerElapsed, so before any pause they hold their
        /// default values. Both are converted to UTC before the write.
        /// </summary>
        public async Task SaveTimer()
        {
            if (IsBusy)
                return;

            try
            {

                IsBusy = true;
                Nursing auxST = new Nursing
                {
                    BabyProfileId = UserManager.BabyProfileObject.Id,
                    UserId = UserManager.UserObject.Id,
                    Start = TheDateTimeTimerStarted.ToUniversalTime(),
                    End = TimerStoppedDateTime.ToUniversalTime(),
                    Left = isLeft,
                    Right = IsRight
                };
                // Must run after Start and End are set, because it overwrites End.
                NormalizeTimerValue(auxST);
                await PopupNavigation.PushAsync(new LoadingPopupPage());
                await App.unitOfWork.NursingRepository.AddAsync(auxST);
                await LoadingPopupPage.Instance.Twist();
                if (!App.OfflineMode)
                {
                    // The sync runs as a separate unawaited task. The UI reset below does not wait
                    // for it, and its failures never reach the catch blocks here.
                    new Task(() => { SyncManager.SyncronizeAll(CloudService); }).Start();
                }

                // Resets the display and buttons, but leaves Stop, the stopwatch and isTimerOn as
                // they were at the pause.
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
                IsBusy = false;
            }
        }

        /// <summary>
        /// Gives very short sessions a one-minute length: when the displayed hours and minutes are
        /// both "00", End becomes Start plus one minute. For example, "00:00:42" saves a one-minute
        /// window, while "00:01:05" keeps the measured End. It relies on Chronometer holding the
        /// hh:mm:ss text set by TimerElapsed or ResetTimer.
        /// </summary>
        private void NormalizeTimerValue(Nursing auxST)
        {
            String[] timeTaken = Chronometer.Split(':');
            if (timeTaken[0] == "00" && timeTaken[1] == "00")
            {
                auxST.End = auxST.Start.AddMinutes(1);
            }
        }
        /// <summary>
        /// Called by the Device timer about once a second. The UI work is queued to the main
        /// thread, while the return value that decides whether the timer repeats is read from Stop
        /// at the time of the call.
        /// </summary>
        private bool TimerElapsed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Resumes the stopwatch after a Resume and has no effect while it is already
                // running.
                watch.Start();
                TimeSpan ts = watch.Elapsed;
                // Shows only the Hours, Minutes and Seconds components, so a span of a day or more
                // would wrap. The 23:59:58 check below is what stops a session near that point.
                Chronometer = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);

                // The flag is cleared by the stop branch of StartTimer or by ResetTimer, and this
                // tick then turns the run into a pause.
                if (!Convert.ToBoolean(Application.Current.Properties["isTimerOn"]))
                {

                    TimerStoppedDateTime = DateTime.Now;
                    // Subtracting elapsed time from the stop time leaves out earlier pauses, so the
                    // saved window can begin later than the first Start.
                    TheDateTimeTimerStarted = TimerStoppedDateTime.Subtract(watch.Elapsed);
                    watch.Stop();
                    // This caption routes the next button press to the resume branch of
                    // StartTimer.
                    ButtonTimerText = "Resume";
                    ChronometerColor = "White";
                    EnableSave = true;
                    EnableReset = true;
                }

                // The caption is still "Stop" here, so StartTimer takes its stop branch and the
                // session pauses on the next tick. Disabling Start keeps the user from resuming
                // past this point.
                if (Chronometer == "23:59:58")
                {
                    await StartTimer();
                    EnableStart = false;
                }

            });
            // Returning false is what cancels the repeating Device timer.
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
        /// Records a session from the pickers instead of the timer. Each date picker's day is
        /// joined with its time picker's time of day; for example, a time of 14:30 gives that day
        /// at 14:30 local time, which is then converted to UTC. IsValidEventTime decides whether
        /// the window is accepted, and ErrorMessage is shown when it is not.
        /// </summary>
        public async Task AddNewNursing()
        {
            if (IsBusy)
                return;
            
            try
            {
                if (isLeft || IsRight)
                {
                    getFormattedTime(_timePickerStartValue);
                    getFormattedTime(_timePickerEndValue);
                    DateTime StartDateTime = DatePickerStartValue.Date.Add(TimePickerStartValue);
                    DateTime EndDateTime = DatePickerEndValue.Date.Add(TimePickerEndValue);
                    DateTime StartTime = StartDateTime.ToUniversalTime();
                    DateTime EndTime = EndDateTime.ToUniversalTime();
                        
                    Nursing auxFeed = new Nursing
                    {
                        Start = StartTime,
                        End = EndTime,
                        UserId = UserManager.UserObject.Id,
                        BabyProfileId = UserManager.BabyProfileObject.Id,
                        Left = IsLeft,
                        Right = isRight,
                    };

                    if(IsValidEventTime(auxFeed, EventTypes.Nursing))
                    {
                        // Set only once the entry is about to be written. The finally block clears
                        // it on every path.
                        IsBusy = true;

                        await PopupNavigation.PushAsync(new LoadingPopupPage());

                        await App.unitOfWork.NursingRepository.AddAsync(auxFeed);
                        await LoadingPopupPage.Instance.Twist();
                        if (!App.OfflineMode)
                        {
                            new Task(() =>
                            {
                                SyncManager.SyncronizeAll(CloudService);
                            }).Start();
                        }
                    }
                    else
                    {
                        await _dialogService.DisplayAlertAsync("Error", ErrorMessage, "OK");
                    }
                }
                else
                {
                    await _dialogService.DisplayAlertAsync("Error", "Set left or right", "OK");
                }
            } 
            catch (UnauthorizedAccessException)
            {
                // The loading popup may already be open when the write fails, so all popups are
                // closed before reporting.
                await PopupNavigation.PopAllAsync();
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync();
                HandleException(ex);
            }
            finally
            {
                IsBusy = false;
                // Runs on every path, including rejected windows and a missing side.
                TipLabelVisible = true;
            }
        }


        private bool _enableSave;
        private bool _enableStart = true;
        private string _chronometerText;
        private string _buttonTimerText;
        private bool _enableReset;
        private string _chronometerColor = "White";
        private bool isLeft;
        private bool isRight;
        private DateTime _datePickerStartValue;
        private TimeSpan _timePickerStartValue;
        private DateTime _datePickerEndValue;
        private TimeSpan _timePickerEndValue;
        public IPageDialogService _dialogService;
        /// <summary>
        /// Local times set at each pause in TimerElapsed; SaveTimer converts them to UTC.
        /// </summary>
        private DateTime TimerStoppedDateTime;
        private DateTime TheDateTimeTimerStarted;

        /// <summary>
        /// Toggles the right side and always clears the left, so at most one side is selected, and
        /// tapping the selected side again leaves neither. "#754aa5" with "#7f8287" is the
        /// unselected look; Orange with White is the selected one.
        /// </summary>
        private void ChangeIsRight()
        {
            if (IsRight)
            {
                IsRight = false;
                BackgroundRightBtn = "#754aa5";
                TextColorRightBtn = "#7f8287";

            }
            else
            {
                IsRight = true;
                BackgroundRightBtn = "Orange";
                TextColorRightBtn = "White";
            }

            if (IsLeft)
            {
                IsLeft = false;
                BackgroundLeftBtn = "#754aa5";
                TextColorLeftBtn = "#7f8287";
            }
        }

        /// <summary>
        /// Mirrors ChangeIsRight for the left side: toggles the left flag and colours, then clears
        /// the right.
        /// </summary>
        private void ChangeIsLeft()
        {
            if (IsLeft)
            {
                IsLeft = false;
                BackgroundLeftBtn = "#754aa5";
                TextColorLeftBtn = "#7f8287";
            }
            else
            {
                IsLeft = true;
                BackgroundLeftBtn = "Orange";
                TextColorLeftBtn = "White";
            }

            if (IsRight)
            {
                IsRight = false;
                BackgroundRightBtn = "#754aa5";
                TextColorRightBtn = "#7f8287";
            }

        }
        #endregion
        
    }
}
