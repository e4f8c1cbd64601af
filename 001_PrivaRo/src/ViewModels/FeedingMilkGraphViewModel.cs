/*
 * Loads two feeding series from the server, nursing for the left chart axis and bottle for the
 * right, and turns them into chart buckets for a daily, weekly or monthly view. The constructor
 * starts LoadGraph, which fetches both series, fills the zero-valued bucket lists WeekEmpty and
 * WeekEmpty2, and copies those buckets into ListToShow and ListToShow2 for display. Daily paging
 * moves EndSaturdayIterator by seven days and tracks the offset from the current week in
 * WeekPosition, while ChangeViewMethod cycles between the views. The methods write directly to
 * controls on the FeedingMilkGraph page through FeedingMilkGraph.Instance, so that page must exist
 * before they run.
 */
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Models.GraphsModels;
using PrivaRo.Services;
using PrivaRo.Views;
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PrivaRo.ViewModels
{
    public class FeedingMilkGraphViewModel : AppMapViewModelBase
    {
        #region Members

        IPageDialogService _dialogService;
        /// <summary>
        /// Holds the most recently constructed view model. The constructor assigns it as its last
        /// step, so other code can reach this view model without holding a reference.
        /// </summary>
        public static FeedingMilkGraphViewModel Instance;
        public ICommand ChangeViewCommand { get; }
        public ICommand PreviousWeekCommand { get; }
        public ICommand NextWeekCommand { get; }
        public ICommand ButtonLeftCommand { get; }
        public ICommand IconRightCommand { get; }
        /// <summary>
        /// Raw records for the first series (left axis) and the second series (right axis). Every
        /// view rebuilds its buckets from these lists without fetching again.
        /// </summary>
        public List<GraphDTO> ListFromServer { get; set; }
        public List<GraphDTO> ListFromServer2 { get; set; }
        /// <summary>
        /// ListToShow and ListToShow2 receive the same ChartDataModel instances held in WeekEmpty
        /// and WeekEmpty2, in display order. Because the load methods only append, callers must
        /// clear these collections before reloading, or every bar appears twice.
        /// </summary>
        public ObservableCollection<ChartDataModel> ListToShow { get; set; }
        public ObservableCollection<ChartDataModel> WeekEmpty { get; set; }
        public ObservableCollection<ChartDataModel> ListToShow2 { get; set; }
        public ObservableCollection<ChartDataModel> WeekEmpty2 { get; set; }

        /// <summary>
        /// Starting maximums for the axis calculation. They are reset to zero before each rebuild,
        /// and the load methods receive them by value.
        /// </summary>
        public double MaxValue1;
        public double MaxValue2;
        public ICommand StartTimerCommand { get; }
        public bool IsWeekly = false;
        public bool IsWeekly2 = false;

        public ObservableCollection<ChartDataModel> ColumnData2
        {
            get;set;
        }

        #endregion

        #region Constructors

        public FeedingMilkGraphViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _dialogService = dialogService;

            ListToShow = new ObservableCollection<ChartDataModel>();
            ListToShow2 = new ObservableCollection<ChartDataModel>();
            ListFromServer = new List<GraphDTO>();
            ListFromServer2 = new List<GraphDTO>();
            WeekEmpty = new ObservableCollection<ChartDataModel>();
            WeekEmpty2 = new ObservableCollection<ChartDataModel>();

            LabelButtonViewsCharts = "Daily";

            ButtonLeftCommand = new Command(async () =>
            {
                await ButtonBackCommandMethod();
            });
            ChangeViewCommand = new Command(() =>
            {
                ChangeViewMethod();
            });

            PreviousWeekCommand = new Command(() =>
            {
                PreviousWeekMethod();
            });

            NextWeekCommand = new Command(() =>
            {
                NextWeekMethod();
            });

            IconRightCommand = new Command(() =>
            {
                ButtonRightCommandMethod();
            });

            // LoadGraph is async void, so it returns at its first pending await. The two lines
            // below therefore run before the server responses are processed.
            LoadGraph(EventTypeEnum.nursing.ToString(), EventTypeEnum.bottle.ToString());

            FirstSaturdayWithValue = DateTime.Now.Date;
            Instance = this;
        }

        #endregion


        /// <summary>
        /// The share type is set before the popup is pushed, so it is already in place once the
        /// popup opens.
        /// </summary>
        public async void ButtonRightCommandMethod()
        {
            Utils.shareType = ShareType.MilkGraph;
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new Popup(), true);
        }

        /// <summary>
        /// An empty address, or one whose trimmed form fails Utils.emailRegex, shows an alert and
        /// returns without closing the popups, so the user can try again. On success, the chart
        /// named FeedingMilkGraph1 is captured as a stream and shared, and then all popups are
        /// closed.
        /// </summary>
        public async void SendEmail(string email)
        {
            if (string.IsNullOrEmpty(email) || !System.Text.RegularExpressions.Regex.IsMatch(email.Trim(), Utils.emailRegex))
            {
                await Application.Current.MainPage.DisplayAlert("Oops ", "That email doesn't look right. Please try again.", "OK");
                return;
            }

            Stream chartStream = FeedingMilkGraph.Instance.FindByName<SfChart>("FeedingMilkGraph1").GetStream();
            ShareChart(chartStream, email.Trim());

            await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();

        }
        #region Button's logic
        /// <summary>
        /// The graph page is opened modally, so going back must also use modal navigation.
        /// </summary>
        async Task ButtonBackCommandMethod()
        {
            await NavigationService.GoBackAsync(null, useModalNavigation: true);
        }

        /// <summary>
        /// Steps the daily view back one week. GenerateEmptyWeekDailyView moves EndSaturdayIterator
        /// to the new week before the check below, so Previous is disabled once the shown week
        /// matches FirstSaturdayWithValue. WeekPosition counts weeks back from the current one; for
        /// example, two Previous taps give 2.
        /// </summary>
        public void PreviousWeekMethod()
        {
            ListToShow.Clear();
            ListToShow2.Clear();
            
            var previousWeek = EndSaturdayIterator.AddDays(-7);

            GenerateEmptyWeekDailyView(previousWeek, WeekEmpty);
            GenerateEmptyWeekDailyView(previousWeek, WeekEmpty2);
            LoadDailyViewOnList(ListFromServer, WeekEmpty, ListToShow, MaxValue1, "leftAxis");
            LoadDailyViewOnList(ListFromServer2, WeekEmpty2, ListToShow2, MaxValue2, "rightAxis");

            FeedingMilkGraph.Instance.FindByName<Button>("ButtonNext").IsEnabled = true;
            if (FirstSaturdayWithValue.Date == EndSaturdayIterator.Date)
            {
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
            }
            WeekPosition++;
        }

        /// <summary>
        /// Mirrors PreviousWeekMethod. WeekPosition is decremented first, and when it reaches 0 the
        /// current week is shown again and Next is disabled; for example, one tap from 1 returns to
        /// 0.
        /// </summary>
        public void NextWeekMethod()
        {
            FeedingMilkGraph.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = true;
            WeekPosition--;
            if (WeekPosition == 0)
            {
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
            }
            ListToShow.Clear(); ListToShow2.Clear();
            var nextWeek = EndSaturdayIterator.AddDays(7);

            GenerateEmptyWeekDailyView(nextWeek, WeekEmpty);
            GenerateEmptyWeekDailyView(nextWeek, WeekEmpty2);
            LoadDailyViewOnList(ListFromServer, WeekEmpty, ListToShow, MaxValue1, "leftAxis");
            LoadDailyViewOnList(ListFromServer2, WeekEmpty2, ListToShow2, MaxValue2, "rightAxis");

        }

        /// <summary>
        /// Cycles the label from Daily to Weekly to Monthly and back to Daily. The first two
        /// branches return, so one tap moves at most one step. The lists, both maximums and
        /// WeekPosition are reset first because every view rebuilds from scratch.
        /// </summary>
        public void ChangeViewMethod()
        {
            ListToShow.Clear(); ListToShow2.Clear();
            MaxValue1 = 0; MaxValue2 = 0;
            WeekPosition = 0;

            InitializeChartsButtons();

            if (LabelButtonViewsCharts == "Daily")
            {
                LabelButtonViewsCharts = "Weekly";
                GenerateEmptyRangesWeeklyView();
                LoadWeeklyViewOnList(ListFromServer, WeekEmpty, ListToShow, MaxValue1, "leftAxis");
                LoadWeeklyViewOnList(ListFromServer2, WeekEmpty2, ListToShow2, MaxValue2, "rightAxis");
                // Weekly and monthly views show a fixed range with no paging, so both paging
                // buttons are turned off.
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;

                return;
            }

            if (LabelButtonViewsCharts == "Weekly")
            {
                LabelButtonViewsCharts = "Monthly";
                GenerateEmptyMonthView();
                LoadMonthlyViewOnList(ListFromServer, WeekEmpty, ListToShow, MaxValue1, "leftAxis");
                LoadMonthlyViewOnList(ListFromServer2, WeekEmpty2, ListToShow2, MaxValue2, "rightAxis");
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;


                return;
            }

            if (LabelButtonViewsCharts == "Monthly")
            {
                LabelButtonViewsCharts = "Daily";
                GenerateEmptyWeekDailyView(DateTime.Now, WeekEmpty);
                GenerateEmptyWeekDailyView(DateTime.Now, WeekEmpty2);
                LoadDailyViewOnList(ListFromServer, WeekEmpty, ListToShow, MaxValue1, "leftAxis");
                LoadDailyViewOnList(ListFromServer2, WeekEmpty2, ListToShow2, MaxValue2, "rightAxis");
            }
        }

        /// <summary>
        /// When FirstSaturdayWithValue equals the end date computed for today, there is nothing to
        /// page back to, so both paging buttons are off. Otherwise Previous is enabled. The views
        /// button is enabled in both cases.
        /// </summary>
        void InitializeChartsButtons()
        {
            if (FirstSaturdayWithValue.Date == CalculateEndSaturday(DateTime.Now.Date))
            {
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonViews").IsEnabled = true;
            }
            else
            {
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = true;
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonViews").IsEnabled = true;
                FeedingMilkGraph.Instance.FindByName<Button>("ButtonViews").IsEnabled = true;
            }
        }

        #region Daily
        /// <summary>
        /// Builds seven zero buckets keyed by FromDateToDayKey. It starts at the end date computed
        /// for date and steps back one day at a time, so index 0 is the last day and index 6 the
        /// first. It also stores that end date in EndSaturdayIterator, which the paging methods and
        /// LoadDailyViewOnList read, and it zeroes both maximums.
        /// </summary>
        private void GenerateEmptyWeekDailyView(DateTime date, ObservableCollection<ChartDataModel> list)
        {
            DateTime fs = CalculateEndSaturday(date);
            EndSaturdayIterator = fs;

            list.Clear();
            MaxValue1 = 0; MaxValue2 = 0;
            for (var i = 0; i <= 6; i++)
            {
                list.Add(new ChartDataModel(FromDateToDayKey(fs), 0));
                fs = fs.AddDays(-1);
            }
        }

        /// <summary>
        /// Shows a loading popup, then requests the graphitem records for each event type. Each
        /// request passes the baby profile id and the device's UTC offset in hours; for example, an
        /// offset of +5:30 is sent as 5.5.
        /// </summary>
        public async void LoadGraph(string typeGraph1, string typeGraph2)
        {
            try
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new LoadingPopupPage(), true);

                var hourDiff = DateTimeOffset.Now.Offset.TotalHours;

                Newtonsoft.Json.Linq.JToken result1 = await CloudService.InvokeApiAsync("/tables/" + "graphitem?"
                + "babyprofileid=" + UserManager.BabyProfileObject.Id + "&eventtype=" + typeGraph1 + "&hourdiff=" + hourDiff, HttpMethod.Get);

                var result2 = await CloudService.InvokeApiAsync("/tables/" + "graphitem?"
                + "babyprofileid=" + UserManager.BabyProfileObject.Id + "&eventtype=" + typeGraph2 + "&hourdiff=" + hourDiff, HttpMethod.Get);

                GenerateEmptyWeekDailyView(DateTime.Now, WeekEmpty);
                GenerateEmptyWeekDailyView(DateTime.Now, WeekEmpty2);

                if ((result1 != null && result1.HasValues) || (result2 != null && result2.HasValues))
                {
                    // A series with no records is an empty list, so both series get their zero
                    // buckets and the buttons work whichever of the two has records.
                    ListFromServer = (result1 != null && result1.HasValues) ? result1.ToObject<List<GraphDTO>>() : new List<GraphDTO>();
                    ListFromServer2 = (result2 != null && result2.HasValues) ? result2.ToObject<List<GraphDTO>>() : new List<GraphDTO>();

                    GetFirstDateFromList(ListFromServer); GetFirstDateFromList(ListFromServer2);
                    LoadDailyViewOnList(ListFromServer, WeekEmpty, ListToShow, MaxValue1, "leftAxis");
                    LoadDailyViewOnList(ListFromServer2, WeekEmpty2, ListToShow2, MaxValue2, "rightAxis");
                    // Buttons are set only after both series are loaded, because
                    // InitializeChartsButtons reads FirstSaturdayWithValue.
                    InitializeChartsButtons();
                }
                else
                {
                    // With no records in either series, WeekEmpty and WeekEmpty2 get weekly zero
                    // buckets while ListToShow stays empty. All three buttons are disabled, so
                    // there is nothing to page or switch.
                    GenerateEmptyRangesWeeklyView();
                    FeedingMilkGraph.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
                    FeedingMilkGraph.Instance.FindByName<Button>("ButtonViews").IsEnabled = false;
                    FeedingMilkGraph.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
                }
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();

            }
            catch (Exception ex)
            {
                // Any failure in the requests, the parsing or the chart updates lands here. The
                // popups are still closed so the loading indicator does not stay up.
                HandleException(ex);
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
            }

        }


        /// <summary>
        /// Sums Amount per KeyDay for records whose Date is no earlier than six days before
        /// EndSaturdayIterator and whose End is no later than GetDateEndTime of it. Each total is
        /// written into the bucket whose Name equals the key, and keys with no bucket are ignored.
        /// Starting from 0, the axis maximum is the largest total plus 5; totals of 120 and 90 give
        /// 125, and an empty week gives 5. Buckets are appended from index 6 down to 0, so the
        /// chart runs from the week's first day to its last.
        /// </summary>
        public void LoadDailyViewOnList(List<GraphDTO> list, ObservableCollection<ChartDataModel> emptyWeek,
           ObservableCollection<ChartDataModel> listToShow, double maxValue, string axis)
        {
            var dict = new Dictionary<string, double>();
            var sunday = Utils.GetDateZeroTime(EndSaturdayIterator.AddDays(-6));
            var list1 = list.Where(x => x.Date >= sunday && x.End <= Utils.GetDateEndTime(EndSaturdayIterator)).ToList();
            if (list1.Count > 0)
            {
                foreach (var x in list1)
                {
                    string key = x.KeyDay;

                    if (dict.ContainsKey(key))
                    {
                        dict[key] += x.Amount;
                    }
                    else
                    {
                        dict.Add(key, x.Amount);
                    }
                }

                foreach (var x in dict.ToList())
                {
                    if (x.Value > maxValue)
                    {
                        maxValue = x.Value;
                    }
                    foreach (var y in emptyWeek)
                    {

                        if (x.Key.Equals(y.Name))
                        {
                            y.Value = x.Value;
                        }
                    }
                }
            }

            FeedingMilkGraph.Instance.FindByName<NumericalAxis>(axis).Maximum = maxValue + 5;

            for (var i = 6; i >= 0; i--)
            {
                listToShow.Add(emptyWeek.ElementAt(i));
            }
        }

        #endregion

        #region Weekly
        /// <summary>
        /// Creates one zero bucket per week, keyed by GenerateWeeksKey. The buckets run in
        /// seven-day steps from the end date computed for three months ago through the end date for
        /// today, giving about 13 or 14 buckets. Both lists get identical keys, ordered oldest
        /// first.
        /// </summary>
        private void GenerateEmptyRangesWeeklyView()
        {
            WeekEmpty.Clear();
            WeekEmpty2.Clear();
            var aux = DateTime.Now.AddMonths(-3);
            var fe = CalculateEndSaturday(DateTime.Now);
            var fs = CalculateEndSaturday(aux);

            while (fs.Date <= fe.Date)
            {
                WeekEmpty.Add(new ChartDataModel(GenerateWeeksKey(fs), 0));
                WeekEmpty2.Add(new ChartDataModel(GenerateWeeksKey(fs), 0));
                fs = fs.AddDays(7);
            }
        }

        /// <summary>
        /// Unlike the daily view, this sums every record by KeyWeek as int, with no date filter.
        /// Only totals whose key matches a bucket appear on the chart. The axis maximum, however,
        /// counts every key, so a busy week outside the range still raises the axis.
        /// </summary>
        private void LoadWeeklyViewOnList(List<GraphDTO> listFromServer, ObservableCollection<ChartDataModel> emptyList, ObservableCollection<ChartDataModel> listToShow, double maxValue, string axis)
        {
            var dict = new Dictionary<string, int>();
            foreach (var x in listFromServer)
            {
                string key = x.KeyWeek;

                if (dict.ContainsKey(key))
                {
                    dict[key] += x.Amount;
                }
                else
                {
                    dict.Add(key, x.Amount);
                }
            }
            foreach (var x in dict.ToList())
            {
                if (maxValue < x.Value)
                {
                    maxValue = x.Value;
                }

                foreach (var y in emptyList)
                {
                    if (x.Key.Equals(y.Name))
                    {
                        y.Value = x.Value;
                    }
                }
            }
            FeedingMilkGraph.Instance.FindByName<NumericalAxis>(axis).Maximum = maxValue + 5;

            for (var i = 0; i < emptyList.Count; i++)
            {
                listToShow.Add(emptyList.ElementAt(i));
            }
        }
        #endregion

        #region Monthly

        /// <summary>
        /// Creates three buckets: two months ago, last month and this month. Each key is the month
        /// number, a slash and the year, with no leading zero; for example, month 7 gives "7/"
        /// followed by the year. A record counts only if its KeyMonth is exactly the same string.
        /// </summary>
        void GenerateEmptyMonthView()
        {
            WeekEmpty.Clear();
            WeekEmpty2.Clear();

            var twoMonthsAgo = DateTime.Now.AddMonths(-2);
            var oneMonthAgo = DateTime.Now.AddMonths(-1);

            WeekEmpty.Add(new ChartDataModel(twoMonthsAgo.Month + "/" + twoMonthsAgo.Year, 0));
            WeekEmpty.Add(new ChartDataModel(oneMonthAgo.Month + "/" + oneMonthAgo.Year, 0));
            WeekEmpty.Add(new ChartDataModel(DateTime.Now.Month + "/" + DateTime.Now.Year, 0));

            WeekEmpty2.Add(new ChartDataModel(twoMonthsAgo.Month + "/" + twoMonthsAgo.Year, 0));
            WeekEmpty2.Add(new ChartDataModel(oneMonthAgo.Month + "/" + oneMonthAgo.Year, 0));
            WeekEmpty2.Add(new ChartDataModel(DateTime.Now.Month + "/" + DateTime.Now.Year, 0));

        }


        /// <summary>
        /// Uses the same aggregation as the weekly view, keyed by KeyMonth over all records. Keys
        /// outside the three buckets still feed the axis maximum.
        /// </summary>
        private void LoadMonthlyViewOnList(List<GraphDTO> listFromServer, ObservableCollection<ChartDataModel> emptyList, ObservableCollection<ChartDataModel> listToShow, double maxValue, string axis)
        {
            var dict = new Dictionary<string, int>();
            foreach (var x in listFromServer)
            {
                string key = x.KeyMonth;

                if (dict.ContainsKey(key))
                {
                    dict[key] += x.Amount;
                }
                else
                {
                    dict.Add(key, x.Amount);
                }
            }
            foreach (var x in dict.ToList())
            {
                if (maxValue < x.Value)
                {
                    maxValue = x.Value;
                }

                foreach (var y in emptyList)
                {
                    if (x.Key.Equals(y.Name))
                    {
                        y.Value = x.Value;
                    }
                }
            }
            FeedingMilkGraph.Instance.FindByName<NumericalAxis>(axis).Maximum = maxValue + 5;

            for (var i = 0; i < emptyList.Count; i++)
            {
                listToShow.Add(emptyList.ElementAt(i));
            }
        }

        #endregion

        #endregion
    }
}
