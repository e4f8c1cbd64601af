/*
 * Fetches graph items for the current baby profile and event type from a cloud API and turns them
 * into chart points for one of three views, cycled by a button: Daily (seven day slots for one
 * week), Weekly (week slots from three months ago up to now) and Monthly (the current and two
 * previous months). Each view first fills WeekEmpty with zero-valued slots, then sums server
 * amounts by KeyDay, KeyWeek or KeyMonth, writes each total into the slot with the same Name, and
 * appends the slots to ListToShow in display order. Week paging shares EndSaturdayIterator,
 * WeekPosition and FirstSaturdayWithValue. The page's buttons are switched directly through
 * LineChart.Instance and FindByName. LoadGraph must fill ListFromServer before any view switch has
 * data to show.
 */
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Services;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using System.Net.Http;
using PrivaRo.Models.GraphsModels;
using Rg.Plugins.Popup.Services;
using System.Text.RegularExpressions;
using PrivaRo.Views;

namespace PrivaRo.ViewModels
{
    public class LineChartViewModel : AppMapViewModelBase
    {
        #region Fields
        public IPageDialogService _dialogService;
        /// <summary>
        /// Static handle to the most recently constructed view model; the constructor assigns it
        /// last, so each new instance replaces the previous one.
        /// </summary>
        public static LineChartViewModel Instance;
        int maxValue;


        #endregion
        #region Properties
        #region commands

        /// <summary>
        /// Raw items from LoadGraph, replaced only when a response has values; every view
        /// aggregates from this list.
        /// </summary>
        public List<GraphDTO> ListFromServer { get; set; }
        /// <summary>
        /// Each Load*ViewOnList method only appends here, so callers clear it first; otherwise
        /// points from the previous view or week would remain.
        /// </summary>
        public ObservableCollection<ChartDataModel> ListToShow { get; set; }
        /// <summary>
        /// Despite the name, this holds the slots of whichever view is active: 7 for Daily, one per
        /// week for Weekly, 3 for Monthly.
        /// </summary>
        public ObservableCollection<ChartDataModel> WeekEmpty { get; set; }
        SfChart chart;
        public ICommand ChangeViewCommand { get; }
        public ICommand PreviousWeekCommand { get; }
        public ICommand NextWeekCommand { get; }
        public ICommand ButtonLeftCommand { get; }
        public EventTypeEnum From { get; set; }
        public ICommand IconRightCommand { get; }
        /// <summary>
        /// Only ChangeViewMethod resets this to 0; paging weeks does not, so it holds the largest
        /// total seen since the last view change.
        /// </summary>
        public int MaxValue
        {
            get => maxValue;
            set => SetProperty(ref maxValue, value);
        }

        #endregion
        #endregion

        #region Overridden
        public LineChartViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {

            _dialogService = dialogService;
            ListToShow = new ObservableCollection<ChartDataModel>();
            ListFromServer = new List<GraphDTO>();
            WeekEmpty = new ObservableCollection<ChartDataModel>();
            LabelButtonViewsCharts = "Daily";
            ChangeViewCommand = new Command(() => { ChangeViewMethod(); });
            PreviousWeekCommand = new Command(() => { PreviousWeekMethod(); });
            NextWeekCommand = new Command(() => { NextWeekMethod(); });
            ButtonLeftCommand = new Command(async () => await ButtonBackCommandMethod());
            // Starts as today's date at midnight, so InitializeChartsButtons compares against
            // today until GetFirstDateFromList runs.
            FirstSaturdayWithValue = DateTime.Now.Date;


            IconRightCommand = new Command(() =>
            {
                ButtonRightCommandMethod();
            });


            Instance = this;
        }

        public async void ButtonRightCommandMethod()
        {

            // Records the share type in the static Utils.shareType before the popup is opened.
            Utils.shareType = ShareType.LineGraph;
            await PopupNavigation.PushAsync(new Popup(), true);
            return;
        }

        /// <summary>
        /// A null, empty or non-matching address shows an alert and returns with the popup still
        /// open; otherwise the chart named "LineGraph1" on the LineChart page is turned into a
        /// stream and shared with the trimmed address, and then all popups are closed.
        /// </summary>
        public async void SendEmail(string email)
        {
            if (string.IsNullOrEmpty(email) || !Regex.IsMatch(email.Trim(), Utils.emailRegex))
            {
                await Application.Current.MainPage.DisplayAlert("Oops ", "That email doesn't look right. Please try again.", "OK");
                return;
            }

            var lineChart = PrivaRo.Views.LineChart.Instance.FindByName<SfChart>("LineGraph1");

            var stream = lineChart.GetStream();
            ShareChart(stream, email.Trim());
            await PopupNavigation.PopAllAsync();
        }
        #endregion
        #region Custom Methods

        #region buttons

        /// <summary>
        /// If FirstSaturdayWithValue matches CalculateEndSaturday for today, both paging buttons
        /// are disabled; otherwise Previous is enabled and Next keeps its current state. Views is
        /// enabled in both cases.
        /// </summary>
        private void InitializeChartsButtons()
        {


            if (FirstSaturdayWithValue.Date == CalculateEndSaturday(DateTime.Now.Date))
            {
                LineChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
                LineChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
                LineChart.Instance.FindByName<Button>("ButtonViews").IsEnabled = true;
                return;
            }

            LineChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = true;
            LineChart.Instance.FindByName<Button>("ButtonViews").IsEnabled = true;
        }


        /// <summary>
        /// GenerateEmptyWeekDailyView moves EndSaturdayIterator back 7 days, so the comparison
        /// below uses the new week. WeekPosition counts weeks back from the current one: pressing
        /// Previous twice from the current week gives 2.
        /// </summary>
        public void PreviousWeekMethod()
        {
            ListToShow.Clear();
            GenerateEmptyWeekDailyView(EndSaturdayIterator.AddDays(-7));
            LoadDailyViewOnList();
            LineChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = true;
            if (FirstSaturdayWithValue.Date == EndSaturdayIterator.Date)
            {
                LineChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
            }
            WeekPosition++;
        }
        /// <summary>
        /// Reverses PreviousWeekMethod. From WeekPosition 2, one press gives 1 and Next stays
        /// enabled; a second press gives 0 and disables Next.
        /// </summary>
        public void NextWeekMethod()
        {
            LineChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = true;
            WeekPosition--;
            if (WeekPosition == 0)
            {
                LineChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
            }
            ListToShow.Clear();
            GenerateEmptyWeekDailyView(EndSaturdayIterator.AddDays(7));
            LoadDailyViewOnList();
        }
        /// <summary>
        /// Cycles the label Daily → Weekly → Monthly → Daily. The shared state is reset before the
        /// switch. Weekly and Monthly cover a fixed range, so they disable both paging buttons. On
        /// the return to Daily, Next stays disabled from the earlier view, and Previous has been
        /// set by InitializeChartsButtons.
        /// </summary>
        public async void ChangeViewMethod()
        {
            ListToShow.Clear();
            MaxValue = 0;
            InitializeChartsButtons();
            WeekPosition = 0;
            GetFirstDateFromList(ListFromServer);
            if (LabelButtonViewsCharts == "Daily")
            {
                LabelButtonViewsCharts = "Weekly";
                GenerateEmptyRangesWeeklyView();
                LoadWeeklyViewOnList();
                LineChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
                LineChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
            }
            else if (LabelButtonViewsCharts == "Weekly")
            {
                LabelButtonViewsCharts = "Monthly";
                GenerateEmptyMonthView();
                LoadMonthlyViewOnList();
                LineChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
                LineChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
            }

            else if (LabelButtonViewsCharts == "Monthly")
            {
                LabelButtonViewsCharts = "Daily";
                GenerateEmptyWeekDailyView(DateTime.Now);
                LoadDailyViewOnList();
            }
        }

        private async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync();
        }
        #endregion

        #region navigation
        /// <summary>
        /// Only "sleeptime" and "tummytime" set From and TitleBar. Any other value, or no "from"
        /// key, leaves From unchanged, and LoadGraph runs in every case.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("from"))
            {
                switch (parameters["from"])
                {
                    case "sleeptime":
                        From = EventTypeEnum.sleeptime;
                        TitleBar = "Sleep time graph";
                        break;
                    case "tummytime":
                        From = EventTypeEnum.tummytime;
                        TitleBar = "Tummy time graph";
                        break;
                }


            }

            LoadGraph(From);
        }
        #endregion


        #region methods





        /// <summary>
        /// Sets EndSaturdayIterator to CalculateEndSaturday(date), then adds seven zero slots
        /// walking backwards from it. WeekEmpty[0] is therefore the last day and WeekEmpty[6] the
        /// day six days earlier; LoadDailyViewOnList reverses them for display.
        /// </summary>
        private void GenerateEmptyWeekDailyView(DateTime date)
        {

            var saturday = CalculateEndSaturday(date);
            EndSaturdayIterator = saturday;
            WeekEmpty.Clear();

            for (int x = 0; x <= 6; x++)
            {

                WeekEmpty.Add(new ChartDataModel(FromDateToDayKey(saturday), 0));
                saturday = saturday.AddDays(-1);

            }

        }




        /// <summary>
        /// Shows a loading popup while the request runs. Every path, including an exception, ends
        /// with PopAllAsync.
        /// </summary>
        public async void LoadGraph(EventTypeEnum typeGraph)
        {
            try
            {

                await PopupNavigation.PushAsync(new Views.LoadingPopupPage());
                // The local UTC offset in hours is sent as hourdiff: UTC+2 gives 2, and a
                // half-hour zone such as UTC+5:30 gives 5.5.
                var offsethours = DateTimeOffset.Now.Offset.TotalHours;
                var response = await CloudService.InvokeApiAsync($"/tables/graphitem?babyprofileid={UserManager.BabyProfileObject.Id}&eventtype={typeGraph}&hourdiff={offsethours}", HttpMethod.Get);

                if (response != null && response.HasValues && response.Any())
                {
                    // Builds the current week and sets the buttons only after ListFromServer is
                    // filled, because both read it or state derived from it.
                    ListFromServer = response.ToObject<List<GraphDTO>>();

                    this.GetFirstDateFromList(ListFromServer);

                    GenerateEmptyWeekDailyView(DateTime.Now);
                    LoadDailyViewOnList();
                    InitializeChartsButtons();
                    await PopupNavigation.PopAllAsync();

                }
                else
                {
                    //Page is empty 
                    GenerateEmptyRangesWeeklyView();

                    LineChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
                    LineChart.Instance.FindByName<Button>("ButtonViews").IsEnabled = false;
                    LineChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
                    await PopupNavigation.PopAllAsync();
                }

            }
            catch (Exception ex)
            {
                
                HandleException(ex);
                await PopupNavigation.PopAllAsync();
            }
        }



        /// <summary>
        /// The week runs from the start of the day six days before EndSaturdayIterator to the end
        /// of EndSaturdayIterator. An item counts only if its Date is on or after that start and
        /// its End is on or before that end, so an item crossing either edge is left out.
        /// </summary>
        public void LoadDailyViewOnList()
        {

            var dic = new Dictionary<string, double>();
            var sundayInWeek = Utils.GetDateZeroTime(EndSaturdayIterator.AddDays(-6));

            var weekValues = ListFromServer.Where(x => x.Date >= sundayInWeek && x.End <= Utils.GetDateEndTime(EndSaturdayIterator)).ToList();
            // With no items in the week, the loop below still appends seven zero-valued points.
            if (weekValues.Count > 0)
            {

                foreach (var val in weekValues)
                {
                    var key = val.KeyDay;
                    if (dic.ContainsKey(key))
                    {
                        // Amounts on the same day are summed: items of 30 and 45 for one day put
                        // 75 in that day's slot.
                        dic[key] += val.Amount;
                        continue;
                    }
                    dic.Add(key, val.Amount);

                }
                // Totals are matched to the empty slots by key string; a day key with no matching
                // slot is dropped silently. MaxValue follows the summed day totals, as in the
                // weekly and monthly views.
                foreach (var day in dic.ToList())
                {
                    if (MaxValue < day.Value)
                        MaxValue = (int)day.Value;
                    foreach (var currentDay in WeekEmpty)
                    {

                        if (day.Key == currentDay.Name)
                        {
                            currentDay.Value = day.Value;
                        }
                    }

                }
            }


            // Appends the slots in reverse, so the earliest day comes first.
            for (int x = 6; x >= 0; x--)
            {
                ListToShow.Add(WeekEmpty.ElementAt(x));
            }


        }





        /// <summary>
        /// Adds one zero slot per 7-day step, starting from CalculateEndSaturday three months ago
        /// and running up to and including CalculateEndSaturday for today. Slots are in
        /// oldest-first order.
        /// </summary>
        private void GenerateEmptyRangesWeeklyView()
        {
            WeekEmpty.Clear();
            var threeMonthsAgo = DateTime.Now.AddMonths(-3);
            var endSaturdayNow = CalculateEndSaturday(DateTime.Now);
            var saturday = CalculateEndSaturday(threeMonthsAgo);

            while (saturday.Date <= endSaturdayNow.Date)
            {
                WeekEmpty.Add(new ChartDataModel(GenerateWeeksKey(saturday), 0));
                saturday = saturday.AddDays(7);
            }

        }



        /// <summary>
        /// Unlike the daily view, this sums over all of ListFromServer without a date filter. A
        /// week key with no matching slot is not shown, but its total still counts toward MaxValue.
        /// </summary>
        private void LoadWeeklyViewOnList()
        {

            var dic = new Dictionary<string, int>();

            foreach (var val in ListFromServer)
            {
                var key = val.KeyWeek;

                if (dic.ContainsKey(key))
                {
                    dic[key] += val.Amount;
                    continue;
                }
                dic.Add(key, val.Amount);

            }

            var list = dic.ToList();

            // Here MaxValue is compared with the summed week total, as in the daily view.
            foreach (var keyValue in list)
            {
                if (MaxValue < keyValue.Value)
                    MaxValue = keyValue.Value;
                foreach (var currentDay in WeekEmpty)
                {

                    if (keyValue.Key == currentDay.Name)
                    {

                        currentDay.Value = keyValue.Value;
                    }
                }

            }

            // Slots are already oldest-first, so they are appended in order.
            for (int x = 0; x < WeekEmpty.Count; x++)
            {
                ListToShow.Add(WeekEmpty.ElementAt(x));
            }


        }

        /// <summary>
        /// Keys are month/year without a leading zero, so month 3 of year Y gives "3/Y", "2/Y",
        /// "1/Y". In January, AddMonths wraps the year: "1/Y", "12/(Y-1)", "11/(Y-1)". KeyMonth
        /// values must use the same format to match.
        /// </summary>
        private void GenerateEmptyMonthView()
        {
            WeekEmpty.Clear();

            WeekEmpty.Add(new ChartDataModel($"{DateTime.Now.Month}/{DateTime.Now.Year}", 0));
            WeekEmpty.Add(new ChartDataModel($"{DateTime.Now.AddMonths(-1).Month}/{DateTime.Now.AddMonths(-1).Year}", 0));
            WeekEmpty.Add(new ChartDataModel($"{DateTime.Now.AddMonths(-2).Month}/{DateTime.Now.AddMonths(-2).Year}", 0));

        }


        /// <summary>
        /// Same summing as the weekly view, keyed by KeyMonth. As there, a total whose key has no
        /// slot still counts toward MaxValue.
        /// </summary>
        private void LoadMonthlyViewOnList()
        {

            var dic = new Dictionary<string, int>();

            foreach (var val in ListFromServer)
            {
                var key = val.KeyMonth;

                if (dic.ContainsKey(key))
                {
                    dic[key] += val.Amount;
                    continue;
                }
                dic.Add(key, val.Amount);

            }
            var list = dic.ToList();
            foreach (var keyValue in list)
            {
                if (MaxValue < keyValue.Value)
                    MaxValue = keyValue.Value;
                foreach (var currentDay in WeekEmpty)
                {

                    if (keyValue.Key == currentDay.Name)
                    {
                        currentDay.Value = keyValue.Value;
                    }
                }

            }

            // WeekEmpty is newest-first, so it is appended in reverse to show the oldest month
            // first.
            for (int x = WeekEmpty.Count - 1; x >= 0; x--)
            {
                ListToShow.Add(WeekEmpty.ElementAt(x));
            }


        }
        #endregion
        #endregion
    }



}
