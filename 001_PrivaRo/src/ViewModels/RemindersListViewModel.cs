/*
 * Shows the current baby profile's reminders for one event type and lets the user delete them.
 * OnNavigatingTo maps the "from" parameter to a title, an icon and the numeric type id in
 * EventTypeInt, then starts LoadRemindersAsync. That method fetches the schedules, adjusts each
 * one for display and assigns the whole list to Schedules at once. DeleteScheduleAsync confirms,
 * deletes on the server and reloads with the same EventTypeInt. The inherited IsBusy flag stops a
 * load and a delete from overlapping.
 */
using Newtonsoft.Json.Linq;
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
    class RemindersListViewModel : AppMapViewModelBase
    {
        
        #region Propierties
        /// <summary>
        /// Starts as an empty list. Every load assigns a new list through Schedules rather than
        /// changing this one in place.
        /// </summary>
        private List<Schedule> _schedule;
        private string iconBar;
        private bool _noRecordsFound;
        public IPageDialogService _dialogService;
        /// <summary>
        /// Starts true, and is set to false only when a load finds no reminders.
        /// </summary>
        private bool _listIsVisible = true;

    

        public Command DeleteScheduleCommand { get; }    
        public ICommand ButtonLeftCommand { get; }

        public EventTypeEnum From { get; set; }

        /// <summary>
        /// The numeric type id sent to the server. Types without a case in OnNavigatingTo leave it
        /// at its previous value, which is 0 on first use.
        /// </summary>
        public int EventTypeInt { get; set; }

        #endregion
       
        #region BindingProperties


        public bool ListIsVisible
        {
            get { return _listIsVisible; }
            set
            {
                SetProperty(ref _listIsVisible, value);
            }
        }



        public bool NoRecordsFound
        {
            get { return _noRecordsFound; }
            set
            {
                SetProperty(ref _noRecordsFound, value);
            }
        }
        public string IconBar { get { return iconBar; } set { SetProperty(ref iconBar, value); } }

        public List<Schedule> Schedules
        {
            get { return _schedule; }
            set
            {
                SetProperty(ref _schedule, value);
            }
        }

        #endregion

        public RemindersListViewModel(INavigationService navigationService, IPageDialogService dialogService) 
                : base(navigationService, dialogService)
            {
            _dialogService = dialogService;
            _schedule = new List<Schedule>();

            DeleteScheduleCommand = new Command<Schedule>(DeleteScheduleAsync);
            ButtonLeftCommand = new Command(async () =>
            {  
                await ButtonBackCommandMethod();
            });
        }

        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync(null);
        }



        #region OnNavigatingTo
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("from"))
            {
                From = Utils.GetEventTypeEnum((string)parameters["from"]);
                // Only four event types are mapped here, and nursing is presented with the
                // "Feeding" title and icon.
                switch (From)
                {
                    case EventTypeEnum.sleeptime:
                        EventTypeInt = 1;
                        TitleBar = "Sleep Time Reminders";
                        IconBar = "sleep_wh.png";
                        break;
                    case EventTypeEnum.tummytime:
                        EventTypeInt = 2;
                        TitleBar = "Tummy Time Reminders";
                        IconBar = "tummy_wh.png";
                        break;
                    case EventTypeEnum.nursing:
                        EventTypeInt = 3;
                        TitleBar = "Feeding Reminders";
                        IconBar = "feeding_wh.png";
                        break;
                    case EventTypeEnum.bath:
                        EventTypeInt = 4;
                        TitleBar = "Bath Reminders";
                        IconBar = "bath_wh.png";
                        break;
                }
            }

            // Not awaited because LoadRemindersAsync is async void, so navigation continues before
            // the reminders arrive.
            LoadRemindersAsync(EventTypeInt);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Same pattern as the history list: a busy guard, a popup unless called after a delete,
        /// the request, then a popup pop and IsBusy reset in finally.
        /// </summary>
        public async void LoadRemindersAsync(int eventTypeId, bool fromDelete = false)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (!fromDelete)
                    await PopupNavigation.PushAsync(new LoadingPopupPage());
                var items = await CloudService.InvokeApiAsync("/tables/Schedule?id=" + UserManager.BabyProfileObject.Id + "&idEvent=" + eventTypeId, HttpMethod.Get);
                if (items.HasValues)
                {
                    var schedules = items.ToObject<List<Schedule>>();
                    List<Schedule> schedulesToShow = new List<Schedule>();
                    foreach (Schedule schedule in schedules)
                    {
                        // A frequency named "None" is displayed as "Once".
                        if (schedule.Frequency.FrequencyName == "None")
                            schedule.Frequency.FrequencyName = "Once";

                        //Pasamos a Hora Local la fecha del Item
                        schedule.OriginDate = schedule.OriginDate.ToLocalTime();

                        // Runs after OriginDate has been moved to local time, so the frequency
                        // text is computed from the local date.
                        schedule.FrequencyTime = Utils.GetFrequency(schedule);

                        schedulesToShow.Add(schedule);
                    }
                    Schedules = schedulesToShow;
                    // Returning inside try still runs the finally, so the popup is popped.
                    // ListIsVisible and NoRecordsFound keep their current values on this path.
                    return;
                }
                // Empty result: clears the list, hides it and shows the no-records message.
                Schedules = new List<Schedule>();
                ListIsVisible = false;
                NoRecordsFound = true;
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
                await PopupNavigation.PopAllAsync();
                IsBusy = false;
            }
        }
    
        /// <summary>
        /// Declining the dialog returns before any request is made. After a delete, Schedules is
        /// replaced by the reload, so no Clear is needed, unlike the event list.
        /// </summary>
        private async void DeleteScheduleAsync(Schedule obj)
        {
            if (IsBusy)
                return;

            try
            {
                var result = await _dialogService.DisplayAlertAsync("Confirm", "Are you sure you want to delete this reminder?", "Yes", "No");
                if (!result)
                    return;
                await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new LoadingPopupPage());
                var items = await CloudService.InvokeApiAsync("/tables/Schedule?id=" + obj.Id, HttpMethod.Delete);
                // Cleared so LoadRemindersAsync's IsBusy guard lets the reload through. Its
                // finally then pops the popup pushed above.
                IsBusy = false;
                LoadRemindersAsync(EventTypeInt, true);
            }
            catch (UnauthorizedAccessException)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                NotifyUnauthenticated();
            }
            catch (Exception ex)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                HandleException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
