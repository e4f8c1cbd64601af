/*
 * Backs the bath time page: the constructor seeds the date and time pickers, a tip and a repeat
 * list, and the set-time command saves one bath entry. OnSetTimeButtonClicked combines the start
 * date and time pickers into a UTC instant and validates it through the base class. It then writes
 * the entry to the local BathRepository and, when not offline, starts a background sync with the
 * cloud service. TimerElapsed formats the stopwatch's elapsed time into Chronometer and reports
 * through its return value whether a repeating timer should continue.
 */
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using PrivaRo.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using PrivaRo.Infrastructure;
using PrivaRo.ViewModels;
using PrivaRo.Views;

namespace PrivaRo.ViewModels
{
    public class BathTimeViewModel : AppMapViewModelBase
    {
        public ICommand AddNewBathScheduleCommand { get; }
        public ICommand OnStartButtonClickedCommand { get; }
        public ICommand OnSetTimeButtonClickedCommand { get; }
        public ICommand OnSetNextButtonClickedCommand { get; }
        public ICommand ButtonLeftCommand { get; }

        public IPageDialogService _dialogService;

        private DateTime _originDate;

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

        private TimeSpan _originHour;
        private IList<string> _repeatValues;
        private string _tip;
        private string _startButtonText;
        private string _chronometer;
        private string _labelDateText;

        /// <summary>
        /// stop starts true, so TimerElapsed reports false until it is cleared. watch supplies the
        /// elapsed time that TimerElapsed displays.
        /// </summary>
        private bool stop=true;
        private Stopwatch watch = new Stopwatch();
        private DateTime _start;
        private DateTime _end;
        private DateTime _datePickerStartValue;
        private TimeSpan _timePickerStartValue ;
        private DateTime _datePickerEndValue;
        private TimeSpan _timePickerEndValue;

        /// <summary>
        /// RepeatValues and Tip have no setters; their backing fields are filled once in the
        /// constructor and never raise change notifications.
        /// </summary>
        public IList<string> RepeatValues
        {
            get { return _repeatValues; }
        }
        public string Tip
        {
            get { return _tip; }
        }

        public string LabelDateText
        {
            get { return _labelDateText; }
            set
            {
                SetProperty(ref _labelDateText, value);
            }
        }

        public string StartButtonText
        {
            get { return _startButtonText; }
            set
            {
                SetProperty(ref _startButtonText, value);
            }
        }

        public string Chronometer
        {
            get { return _chronometer; }
            set { SetProperty(ref _chronometer, value); }
        }

        public DateTime DatePickerStartValue
        {
            get { return _datePickerStartValue; }
            set { SetProperty(ref _datePickerStartValue, value); }
        }
        public TimeSpan TimePickerStartValue
        {
            get { return _timePickerStartValue; }
            set { SetProperty(ref _timePickerStartValue, value); }
        }
        public DateTime DatePickerEndValue
        {
            get { return _datePickerEndValue; }
            set { SetProperty(ref _datePickerEndValue, value); }
        }
        public TimeSpan TimePickerEndValue
        {
            get { return _timePickerEndValue; }
            set { SetProperty(ref _timePickerEndValue, value); }
        }
        private DateTime _datePickerNextValue;
        public DateTime DatePickerNextValue
        {
            get { return _datePickerNextValue; }
            set { SetProperty(ref _datePickerNextValue, value); }
        }
        private TimeSpan _timePickerNextValue;
        public TimeSpan TimePickerNextValue
        {
            get { return _timePickerNextValue; }
            set { SetProperty(ref _timePickerNextValue, value); }
        }
        public DateTime Start
        {
            get { return _start; }
            set { SetProperty(ref _start, value); }
        }

        public DateTime End
        {
            get { return _end; }
            set { SetProperty(ref _end, value); }
        }
        private bool _isEnabled = true;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public BathTimeViewModel(INavigationService navigationService , IPageDialogService dialogService)
            : base(navigationService,dialogService)
        {
            // Backing fields are assigned directly, before the view binds, so no change
            // notifications are raised. The label uses the full month name, a two-digit day and a
            // four-digit year.
            _tip = Utils.GetTip();
            _labelDateText = DateTime.Now.ToString("MMMM dd, yyyy");
            _startButtonText = "Start";
            _chronometer = "00:00:00";
            _repeatValues = GetRepeatValues();
            _dialogService = dialogService;
            _datePickerStartValue = DateTime.Now;
            _datePickerEndValue = DateTime.Now;
            _timePickerStartValue = DateTime.Now.TimeOfDay;
            _timePickerEndValue = DateTime.Now.TimeOfDay;
            _datePickerNextValue = DateTime.Now;
            _timePickerNextValue = DateTime.Now.TimeOfDay;
            _originDate = DateTime.Now;

            OnSetTimeButtonClickedCommand = new Command(async () => await OnSetTimeButtonClicked());
            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
            // Offline mode is read only here. If the app is offline when this view model is
            // created, IsEnabled stays false until something sets it again.
            if (App.OfflineMode)
            {
                _isEnabled = false;
            }
        }


        /// <summary>
        /// goes back
        /// </summary>
        /// <returns></returns>
        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// saves the bath time chosen in the pickers
        /// </summary>
        /// <returns></returns>
        private async Task OnSetTimeButtonClicked()
        {
            if (IsBusy)
                return;
            try
            {
                getFormattedTime(_timePickerStartValue); getFormattedTime(_timePickerEndValue);
                // The date part of the start date picker plus the start time picker, treated as
                // local time and converted to UTC. For example, the picked day at 00:00 plus 18:30
                // gives that day at 18:30 local, then shifted by the device's UTC offset.
                DateTime st = DatePickerStartValue.Date.Add(_timePickerStartValue).ToUniversalTime();
                // End is set equal to Start, so the entry records a zero-length bath. The end
                // pickers are not read here.
                DateTime end = st;
                BathTime auxBath = new BathTime()
                {
                    BabyProfileId = UserManager.BabyProfileObject.Id,
                    UserId = UserManager.UserObject.Id,
                    Start = st,
                    End = end

                };

                // IsBusy is set only after validation passes. An invalid time shows the
                // future-time alert, and finally still resets IsBusy and shows the tip.
                if (IsValidEventTime(auxBath, AppMapViewModelBase.EventTypes.Bathing))
                {
                    IsBusy = true;

                    await PopupNavigation.PushAsync(new LoadingPopupPage());

                    // The entry is stored locally first; the remote sync comes afterwards and only
                    // when the app is not offline.
                    await App.unitOfWork.BathRepository.AddAsync(auxBath);
                    await LoadingPopupPage.Instance.Twist();

                    if (!App.OfflineMode)
                    {
                        // The sync runs on a separately started task that is not awaited, so this
                        // method returns without waiting for it and does not observe its outcome.
                        Task t = new Task(() =>
                        {
                            SyncManager.SyncronizeAll(CloudService);
                        });
                        t.Start();
                    }
                }
                else
                {
                    await _dialogService.DisplayAlertAsync("Error", "Can not insert future times", "OK");
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // This method closes popups only in its catch blocks.
                await PopupNavigation.PopAllAsync(true);
                NotifyUnauthenticated();
                return;
            }
            catch (Exception ex)
            {
                await PopupNavigation.PopAllAsync(true);
                HandleException(ex);
                return;
            }
            finally
            {
                // Runs on every exit, including the busy-free invalid-time path, so IsBusy is
                // cleared and the tip label is shown again.
                IsBusy = false;
                TipLabelVisible = true;
            }
        }
        /// <summary>
        /// time between start button (on) and stop (off)
        /// </summary>
        /// <returns></returns>
        private bool TimerElapsed()
        {
            // Chronometer is set on the main thread. The hh:mm:ss format uses the TimeSpan hours
            // component, so 1 h 2 min 5 s shows 01:02:05, while 25 hours shows 01:00:00 because
            // whole days are dropped.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                TimeSpan t = watch.Elapsed;
                Chronometer = t.ToString(@"hh\:mm\:ss");
            });

            // Returning true asks a repeating timer callback to run again; once stop is true, it
            // returns false.
            if (!stop)
                return true;

            return false;
        }

        /// <summary>
        /// Gets the repeat values for the repeat picker.
        /// </summary>
        /// <returns>The repeat values.</returns>
        private IList<string> GetRepeatValues()
        {
            // A fixed list in this order, rebuilt on each call.
            return new List<string>()
            {
                "Daily",
                "Weekly",
                "Monthly"

            };
        }
    }
}
