/*
 * Loads one baby profile's history for a single event type from the cloud API and shows it as a
 * list grouped by local calendar day. The list also lets the user delete an entry. OnNavigatingTo
 * reads the "from" parameter into From and sets the title and icon, then starts LoadEventAsync.
 * LoadEventAsync fetches the events, sorts and groups them, formats one text line per event
 * according to From, and inserts days and items newest first into Events. DeleteEventAsync
 * confirms with the user, calls the delete endpoint, clears Events and reloads through
 * LoadEventAsync. Both paths share the inherited IsBusy flag, which stops overlapping loads.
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
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    /// <summary>
    /// IsBusy, TitleBar, CloudService, UserManager, NotifyUnauthenticated and HandleException are
    /// used here but not declared in this class.
    /// </summary>
    class EventListViewModel : AppMapViewModelBase
    {
        private string iconBar;
        public IPageDialogService _dialogService;
        private bool _visibleNoElements;
        /// <summary>
        /// Created empty in the constructor so that LoadEventAsync can Insert into it on the first
        /// load. It is replaced by a new collection only when the server returns no events.
        /// </summary>
        private ObservableCollection<EventsList> _events;


        /// <summary>
        /// Built as a Command&lt;EventsListItem&gt;, so the bound command parameter must be the
        /// EventsListItem to delete.
        /// </summary>
        public Command DeleteEventCommand { get; }     
        public ICommand ButtonLeftCommand { get; }

        public EventListViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            this._dialogService = dialogService;
            _events = new ObservableCollection<EventsList>(); 

            DeleteEventCommand = new Command<EventsListItem>(DeleteEventAsync);
            ButtonLeftCommand = new Command(async () =>
            {              
                await ButtonBackCommandMethod();
            });
        }

        private async Task ButtonBackCommandMethod()
        {
            // Pops the page modally and without animation, so this view model expects to be shown
            // as a modal page.
            await NavigationService.GoBackAsync(null, useModalNavigation: true, animated: false);
        }

        /// <summary>
        /// Starts true, and nothing in this class changes it.
        /// </summary>
        private bool _footerVisible = true;

        

        /// <summary>
        /// Set once per navigation and read again by LoadEventAsync's formatting switch and by the
        /// reload after a delete.
        /// </summary>
        public EventTypeEnum From { get; set; }

        public string IconBar
        {
            get { return iconBar; }
            set
            {
                SetProperty(ref iconBar, value);
            }
        }
        #region BindingProperties
        public ObservableCollection<EventsList> Events
        {
            get { return _events; }
            set
            {
                SetProperty(ref _events, value);
            }

        }
       


        public bool FooterVisible
        {
            get { return _footerVisible; }
            set
            {
                SetProperty(ref _footerVisible, value);
            }
        }


        public bool VisibleNoElements
        {
            get { return _visibleNoElements; }
            set
            {
                SetProperty(ref _visibleNoElements, value);
            }
        }
        #endregion

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            // Without a "from" key, From keeps its previous value (the enum default on first use),
            // the title and icon are not set, and the load still runs.
            if (parameters.ContainsKey("from"))
            {
                From = Utils.GetEventTypeEnum((string)parameters["from"]);
                // Event types without a case here leave TitleBar and IconBar unchanged.
                switch (From)
                {
                    case EventTypeEnum.sleeptime:
                        TitleBar = "Sleep History";
                        IconBar = "sleep_wh.png";
                        break;
                    case EventTypeEnum.tummytime:
                        TitleBar = "Tummy Time History";
                        IconBar = "tummy_wh.png";
                        break;
                    case EventTypeEnum.nursing:
                        TitleBar = "Nursing History";
                        IconBar = "nursing_wh.png";
                        break;
                    case EventTypeEnum.bottle:
                        TitleBar = "Bottle History";
                        IconBar = "bottle_wh.png";
                        break;
                    case EventTypeEnum.solid:
                        TitleBar = "Solid History";
                        IconBar = "feeding_wh.png";
                        break;
                    case EventTypeEnum.bath:
                        TitleBar = "Bath History";
                        IconBar = "bath_wh.png";
                        break;
                    case EventTypeEnum.diaper:
                        TitleBar = "Diaper History";
                        IconBar = "dipper_wh.png";
                        break;

                }
            }

            // Not awaited because LoadEventAsync is async void, so OnNavigatingTo returns before
            // any data has arrived.
            LoadEventAsync(From);
        }

        /// <summary>
        /// Shows a loading popup, requests the events, groups them by local day and prepends each
        /// day as an EventsList section. fromDelete is true only when DeleteEventAsync calls this,
        /// because that method has already pushed the popup.
        /// </summary>
        public async void LoadEventAsync(EventTypeEnum eventType, bool fromDelete = false)
        {
            // Re-entrancy guard: a second call made while a load or delete holds IsBusy returns
            // without doing anything.
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                if (!fromDelete)
                    await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new LoadingPopupPage());
                // The query carries the current baby profile's Id and the enum's integer value,
                // not its name.
                var items = await CloudService.InvokeApiAsync("/tables/EventByBabyProfileId?babyProfileId=" + UserManager.BabyProfileObject.Id + "&idEvent=" + (int)eventType, HttpMethod.Get);


                // An empty JSON result has no values, so it takes the else branch and shows the
                // empty state.
                if (items.HasValues)
                {
                    // Sorts by start time ascending, then groups by the start's local calendar
                    // date. Events at 23:30 and 00:10 local time therefore land in two different
                    // day groups, even if they share a UTC date.
                    var eventsGroup = items.ToObject<List<History>>()
            .OrderBy(eventItem => eventItem.Start)
            .GroupBy(eventItem => eventItem.Start.ToLocalTime().Date)
            .Select(eventGroup => new { Key = eventGroup.Key, eventGroup })
            ;


                    foreach (var group in eventsGroup)
                    {
                        var section = new EventsList();
                        // The group key is already a local date, so the heading becomes "Today",
                        // "Yesterday" or MM/dd relative to the device clock.
                        section.Heading = GetTodayYesterdayTitle(group.Key.ToLocalTime());

                        string startDate = string.Empty;
                        string icon = string.Empty;
                        foreach (var item in group.eventGroup)
                        {

                            // Switches on From rather than the eventType argument. Both callers
                            // here pass From, so they agree.
                            switch (From)
                            {
                                case EventTypeEnum.sleeptime:
                                    // The "hh" and "mm" span formats take the hours component (0
                                    // to 23) and minutes component, each padded to two digits.
                                    TimeSpan sleepInTime = item.End.ToLocalTime().Subtract(item.Start.ToLocalTime());
                                    string sleepMinutes = sleepInTime.ToString("mm");
                                    string sleepDuration = sleepInTime.ToString("hh") + "h " + sleepMinutes + "m";
                                    // The hour is on the 12-hour clock with an AM/PM suffix,
                                    // giving for example "02:05 PM, 01h 30m".
                                    startDate = item.Start.ToLocalTime().ToString("hh", CultureInfo.InvariantCulture) + ":" + item.Start.ToLocalTime().Minute.ToString("00") + " " + item.Start.ToLocalTime().ToString("tt", CultureInfo.InvariantCulture) + ", " + sleepDuration;
                                    icon = "sleepicon.png";
                                    break;
                                case EventTypeEnum.tummytime:
                                    TimeSpan tummyInTime = item.End.ToLocalTime().Subtract(item.Start.ToLocalTime());
                                    string tummyMinutes = tummyInTime.ToString("mm");
                                    string tummyDuration = tummyInTime.ToString("hh") + "h " + tummyMinutes + "m";
                                    startDate = item.Start.ToLocalTime().ToString("hh", CultureInfo.InvariantCulture) + ":" + item.Start.ToLocalTime().Minute.ToString("00") + " " + item.Start.ToLocalTime().ToString("tt", CultureInfo.InvariantCulture) + ", " + tummyDuration;
                                    icon = "tummyicon.png";
                                    break;
                                case EventTypeEnum.nursing:
                                    TimeSpan nursingInTime = item.End.ToLocalTime().Subtract(item.Start.ToLocalTime());
                                    string nursingMinutes = nursingInTime.ToString("mm");
                                    string nursingHours = nursingInTime.ToString("hh");
                                    // Builds the duration and side first, and the next line
                                    // prefixes the start time. A 09:07 to 09:52 feed on the right
                                    // gives "09:07 AM, 00h 45m , Right".
                                    startDate = nursingHours + "h " + nursingMinutes + "m " + (item.Right ? ", Right" : ", Left");
                                    startDate = item.Start.ToLocalTime().ToString("hh", CultureInfo.InvariantCulture) + ":" + item.Start.ToLocalTime().Minute.ToString("00") + " " + item.Start.ToLocalTime().ToString("tt", CultureInfo.InvariantCulture) + ", " + startDate;
                                    icon = "nursingicon.png";
                                    break;
                                case EventTypeEnum.bottle:
                                    // A formula feed at 07:30 with Amount 4 gives "07:30 AM,
                                    // Formula 4 oz". Any feed with Formula false is labelled
                                    // "Breast".
                                    startDate = string.Format("{0}:{1} {2}, {3} {4} oz"
                                         , item.Start.ToLocalTime().ToString("hh", CultureInfo.InvariantCulture)
                                         , item.Start.ToLocalTime().Minute.ToString("00")
                                         , item.Start.ToLocalTime().ToString("tt", CultureInfo.InvariantCulture)
                                         , item.Formula ? "Formula" : "Breast"
                                         , item.Amount
                                         );
                                    icon = "bottleicon.png";
                                    break;
                                case EventTypeEnum.solid:
                                    // Only the first set flag counts, in the order Fruit, Veggie,
                                    // Meat. With none set the text is "Other".
                                    string solidType = item.Fruit ? "Fruit" : item.Veggie ? "Veggie" : item.Meat ? "Meat" : "Other";
                                    startDate = string.Format("{0}:{1} {2}, {3} {4} oz"
                                         , item.Start.ToLocalTime().ToString("hh", CultureInfo.InvariantCulture)
                                         , item.Start.ToLocalTime().Minute.ToString("00")
                                         , item.Start.ToLocalTime().ToString("tt", CultureInfo.InvariantCulture)
                                         , solidType
                                         , item.Amount
                                         );
                                    icon = "solidicon.png";
                                    break;
                                case EventTypeEnum.bath:
                                    startDate = item.Start.ToLocalTime().ToString("hh", CultureInfo.InvariantCulture) + ":" + item.Start.ToLocalTime().Minute.ToString("00") + " " + item.Start.ToLocalTime().ToString("tt", CultureInfo.InvariantCulture);
                                    icon = "bathitem.png";
                                    break;
                                case EventTypeEnum.diaper:
                                    // Both flags give "Pee&Poop" and Pee alone gives "Pee". Any
                                    // other combination, including neither flag set, gives "Poop".
                                    startDate = item.Start.ToLocalTime().ToString("hh", CultureInfo.InvariantCulture) + ":" + item.Start.ToLocalTime().Minute.ToString("00") + " " + item.Start.ToLocalTime().ToString("tt", CultureInfo.InvariantCulture) + ", " + ((item.Pee) && (item.Poop) ? "Pee&Poop" : (item.Pee) ? "Pee" : "Poop");
                                    icon = "diappericon.png";
                                    break;
                            }



                            var eventItem = new EventsListItem()
                            {
                                StartDate = startDate,
                                Id = item.Id,
                                Type = icon,
                                Relationship = "Inserted by " + item.RealtionshipType
                            };

                            // Items arrive in ascending start order, so inserting each at index 0
                            // leaves the newest event at the top of its day. Starts at 08:00,
                            // 12:00 and 18:00 show as 18:00, 12:00, 08:00.
                            section.Insert(0, eventItem);
                        }
                        // Groups also arrive oldest day first, so inserting at index 0 puts
                        // today's section above yesterday's. Sections are only added here, so
                        // callers must clear Events before a reload or days will repeat.
                        Events.Insert(0, section);
                    }
                }
                else
                {
                    // Replaces the collection and shows the no-elements view. VisibleNoElements is
                    // never set back to false in this class.
                    Events = new ObservableCollection<EventsList>();
                    VisibleNoElements = true;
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
                // Runs on every path, including the early IsBusy return. It removes the loading
                // popup whether this method or DeleteEventAsync pushed it.
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Compares only dates against the device's local today. With today 03/15, a 03/14 key
        /// gives "Yesterday" and 03/12 gives "03/12".
        /// </summary>
        private string GetTodayYesterdayTitle(DateTime key)
        {
            if (key.Date == DateTime.Now.Date)
                return "Today";
            else if (key.Date == DateTime.Now.Date.AddDays(-1))
                return "Yesterday";
            return key.ToString("MM/dd");
        }

        /// <summary>
        /// A section of the grouped list: the list holds the items, and Heading holds the day
        /// title.
        /// </summary>
        public class EventsList : List<EventsListItem>
        {
            public string Heading { get; set; }

            /// <summary>
            /// Exposes the section itself under a property name, so bindings can reach its items.
            /// </summary>
            public List<EventsListItem> Events
            {
                get { return this; }
            }
        }

        public class EventsListItem
        {
            public string Id { get; set; }
            public string StartDate { get; set; }
            public string Type { get; set; }
            public string Relationship { get; set; }
        }


        /// <summary>
        /// Asks for confirmation, shows the loading popup, calls the delete endpoint with the
        /// item's Id, then clears and reloads the list. Declining the dialog returns before
        /// anything is sent.
        /// </summary>
        private async void DeleteEventAsync(EventsListItem obj)
        {
            if (IsBusy)
                return;

            try
            {
                var result = await _dialogService.DisplayAlertAsync("Confirm", "Are you sure you want to delete this event?", "Yes", "No");
                if (!result)
                    return;
                await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new LoadingPopupPage());
                await CloudService.InvokeApiAsync("/tables/DeleteEventId?id=" + obj.Id, HttpMethod.Delete);
                // Must be cleared before the reload, otherwise LoadEventAsync's IsBusy guard would
                // return at once and the list would stay empty after Clear.
                IsBusy = false;
                // Cleared because LoadEventAsync only prepends sections when events exist.
                Events.Clear();
                // Passes true so no second popup is pushed. LoadEventAsync's finally removes the
                // popup pushed above.
                LoadEventAsync(From, true);
            }
            catch (UnauthorizedAccessException)
            {
                // On failure the reload never runs, so the popup pushed above has to be removed
                // here.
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
    }
}
