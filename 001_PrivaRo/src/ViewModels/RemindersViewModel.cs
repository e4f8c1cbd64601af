/*
 * Backs a screen for creating a reminder schedule for one kind of baby event. Navigation passes a
 * "from" value that OnNavigatingTo turns into From, along with the event code, title and icon for
 * the page. The user picks a date, an hour and a repeat choice. AddNewSleepSchedule merges the
 * date and hour, converts the result to UTC, and builds a Schedule for the current baby profile
 * and user. It posts that Schedule to the cloud "/tables/Schedule" API behind a loading popup,
 * while the other commands open the reminders list modally or go back.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    public class RemindersViewModel : AppMapViewModelBase
    {
        /// <summary>
        /// The picked date and time of day are kept apart and merged only when saving; both start
        /// at the moment the view model is created.
        /// </summary>
        private DateTime _originDate;
        private TimeSpan _originHour;
        
        public EventTypeEnum From { get; set; }

        /// <summary>
        /// Numeric code sent as the schedule's EventTypeId; only OnNavigatingTo sets it, so
        /// navigation must happen before a schedule is saved.
        /// </summary>
        public string EventTypeStr { get; set; }
        private string iconBar;
        public string IconBar
        {
            get { return iconBar; }
            set { SetProperty(ref iconBar, value); }
        }

        public IPageDialogService _dialogService;
        private IList<string> _repeatValues;
        private string _tip;

        public IList<string> RepeatValues
        {
            get { return _repeatValues; }
        }

        public string Tip
        {
            get { return _tip; }
        }
        public DateTime OriginDate
        {
            get { return _originDate; }
            set
            {
                SetProperty(ref _originDate, value);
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
        public Xamarin.Forms.Command GoToScheduleListCommand { get; }
        public ICommand AddNewSleepScheduleCommand { get; }
        public ICommand ButtonLeftCommand { get; }
        public RemindersViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // The tip and the repeat choices are loaded once here; the date and hour default to
            // the current local time.
            _tip = Utils.GetTip();
            _originDate = DateTime.Now;
            _originHour = DateTime.Now.TimeOfDay;
            _dialogService = dialogService;
            _repeatValues = GetRepeatValues();
            AddNewSleepScheduleCommand = new Command(async () => await AddNewSleepSchedule());
            GoToScheduleListCommand = new Command(() => GoToListReminders());
            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
        }
        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync();
        }
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("from"))
            {
                // For example, a "from" that maps to nursing gives code "3", the feeding title and
                // the feeding icon.
                From = Utils.GetEventTypeEnum((string)parameters["from"]);
                switch (From)
                {
                    // For bottle, solid and any unlisted value nothing is assigned, so the code,
                    // title and icon keep whatever they held before.
                    case EventTypeEnum.bottle:
                        break;
                    case EventTypeEnum.sleeptime:
                        {
                            EventTypeStr = "1";
                            TitleBar = "Sleep Time Reminders";
                            IconBar = "sleep_wh.png";
                        }
                        break;
                    case EventTypeEnum.tummytime:
                        {
                            EventTypeStr = "2";
                            TitleBar = "Tummy Time Reminders";
                            IconBar = "tummy_wh.png";
                        }
                        break;
                    case EventTypeEnum.nursing:
                        {
                            EventTypeStr = "3";
                            TitleBar = "Feeding Reminders";
                            IconBar = "feeding_wh.png";
                        }
                        break;
                    case EventTypeEnum.bath:
                        {
                            EventTypeStr = "4";
                            TitleBar = "Bath Reminders";
                            IconBar = "bath_wh.png";
                        }
                        break;
                    case EventTypeEnum.solid:
                        break;
                    default:
                        break;
                }
            }
        }
        private void GoToListReminders()
        {
            // Sends From on by its enum name in a "from" parameter and opens the list as a modal
            // page.
            NavigationService.NavigateAsync("RemindersList", new NavigationParameters($"from={From}"), useModalNavigation: true, animated: true);
        }
        public async Task AddNewSleepSchedule()
        {
            // Ignores taps while a previous save is still running.
            if (IsBusy) return;

            try
            {
                // Only the picked date's day is kept and OriginHour gives the time of day, so
                // 14:00 chosen at 09:30 on the default date gives 14:00 today.
                DateTime dt = _originDate.Date.Add(OriginHour);
                getFormattedTime(OriginHour);
                // The merged local time is converted to UTC using the device's time zone before it
                // is sent.
                DateTime originDateTemp = dt.ToUniversalTime();
                string frequencyID = GetFrequencyId(FrequencySelected);
                Schedule auxST = new Schedule() { BabyProfileId = UserManager.BabyProfileObject.Id, FrequencyId = frequencyID, OriginDate = originDateTemp, EventTypeId = EventTypeStr, UserId = UserManager.UserObject.Id};
                if (IsValidSchedule(auxST))
                {
                    // IsBusy is raised only after validation passes, so an invalid form shows its
                    // message without blocking further taps.
                    IsBusy = true;
                    await PopupNavigation.PushAsync(new LoadingPopupPage());
                    object auxRes = await CloudService.InvokeApiAsync("/tables/Schedule", auxST, HttpMethod.Post);

                    // A null response counts as failure, so the popup is removed and an alert
                    // shown; on success the popup is not popped here.
                    if (auxRes != null)
                    {
                        await LoadingPopupPage.Instance.Twist();
                    }
                    else
                    {
                        await PopupNavigation.PopAllAsync();
                        await _dialogService.DisplayAlertAsync("Error", "Unable to create schedule", "OK");
                    }

                }
                else
                {
                    await _dialogService.DisplayAlertAsync("Error", ErrorMessage, "OK");
                }
            }
            catch (UnauthorizedAccessException)
            {
                // An authorization failure closes any popups before NotifyUnauthenticated runs;
                // other errors get the same cleanup and then go to HandleException.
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
                // Runs on every path, including a failed validation, so the next tap is accepted.
                IsBusy = false;
            }
        }


        /// <summary>
        /// Builds the Repeat choices synchronously; the order here is the order
        /// shown in the picker.
        /// </summary>
        private List<string> GetRepeatValues()
        {
            var values = new List<string>();
            values.Add("Once");
            values.Add("Daily");
            values.Add("Weekly");
            values.Add("Monthly");
            return values;
        }
    }
}
