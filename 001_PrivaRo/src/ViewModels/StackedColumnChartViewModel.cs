/*
 * Draws a stacked column chart of solid, diaper or bath events for the current baby profile,
 * grouped by day, week or month. LoadGraph fetches the events once into ListFromServer, and every
 * later view switch or week step re-aggregates that list without fetching again. Each redraw first
 * builds zero-valued templates (WeekEmpty1-4) keyed by label, then a Load method sums amounts per
 * key into dictionaries. It writes those sums onto template points with matching labels, sets the
 * Y axis and copies the points into ListToShow1-4. Buttons, series labels and axes are changed
 * directly through named elements of StackedColumnChart.Instance, so that page must already exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Models.GraphsModels;
using Rg.Plugins.Popup.Services;
using PrivaRo.Views;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Syncfusion.SfChart.XForms;
using Prism.Mvvm;
using System.IO;

namespace PrivaRo.ViewModels
{
    /// <summary>
    /// One series slot per category: slot 1 is veggie, pee or baths; slot 2 is meat or poop; slots
    /// 3 and 4 are fruit and other, used only for solids.
    /// </summary>
    public class StackedColumnChartViewModel : AppMapViewModelBase
    {
        public IPageDialogService _dialogService;

		public ICommand ButtonLeftCommand { get; }
		public ICommand IconRightCommand { get; }
		/// <summary>
		/// Chooses both the aggregation method and the series labels; if no recognised "from"
		/// parameter arrives it keeps the enum's default value.
		/// </summary>
		public EventTypeEnum From { get; set; }
		/// <summary>
		/// Each construction overwrites this static reference, so it points to the most recently
		/// created instance.
		/// </summary>
		public static StackedColumnChartViewModel Instance;
		private string _nameList4;
		private string _nameList3;
		private string _nameList2;
		private string _nameList1;
		private bool _list4Visibility;
		private bool _list3Visibility;
		private bool _list2Visibility;
		/// <summary>
		/// Peak aggregated value of each series for the range on screen; they are summed to size
		/// the Y axis, so they must be reset whenever the range changes.
		/// </summary>
		private int maxValue1;
		private int maxValue2;
		private int maxValue3;
		private int maxValue4;

		#region properties

		public bool List4Visibility
		{
			get { return _list4Visibility; }
			set { SetProperty(ref _list4Visibility, value); }
		}

		public bool List3Visibility
		{
			get { return _list3Visibility; }
			set { SetProperty(ref _list3Visibility, value); }

		}

		public bool List2Visibility
		{
			get { return _list2Visibility; }
			set { SetProperty(ref _list2Visibility, value); }

		}

		public string NameList1
		{
			get { return _nameList1; }
			set { SetProperty(ref _nameList1, value); }
		}

		public string NameList2
		{
			get { return _nameList2; }
			set { SetProperty(ref _nameList2, value); }
		}

		public string NameList3
		{
			get { return _nameList3; }
			set { SetProperty(ref _nameList3, value); }
		}

		public string NameList4
		{
			get { return _nameList4; }
			set { SetProperty(ref _nameList4, value); }
		}

		public int MaxValue1
		{
			get { return maxValue1; }
			set { SetProperty(ref maxValue1, value); }
		}

		public int MaxValue2
		{
			get { return maxValue2; }
			set { SetProperty(ref maxValue2, value); }
		}

		public int MaxValue3
		{
			get { return maxValue3; }
			set { SetProperty(ref maxValue3, value); }
		}

		public int MaxValue4
		{
			get { return maxValue4; }
			set { SetProperty(ref maxValue4, value); }
		}


		/// <summary>
		/// Series data the chart shows; they hold the same ChartDataModel objects as the WeekEmpty
		/// templates, which are classes because their Value is assigned inside foreach, so filling
		/// a template also changes what is shown.
		/// </summary>
		public ObservableCollection<ChartDataModel> ListToShow1 { set; get; }
		public ObservableCollection<ChartDataModel> ListToShow2 { set; get; }
		public ObservableCollection<ChartDataModel> ListToShow3 { set; get; }
		public ObservableCollection<ChartDataModel> ListToShow4 { set; get; }
		public ObservableCollection<ChartDataModel> DayView { set; get; }
		public ObservableCollection<ChartDataModel> WeekView { set; get; }
		public ObservableCollection<ChartDataModel> MonthView { set; get; }
		/// <summary>
		/// Zero-valued templates with one point per expected label, for example seven day keys in
		/// the daily view; values from the server that match no template label are dropped.
		/// </summary>
		public ObservableCollection<ChartDataModel> WeekEmpty1 { get; set; }
		public ObservableCollection<ChartDataModel> WeekEmpty2 { get; set; }
		public ObservableCollection<ChartDataModel> WeekEmpty3 { get; set; }
		public ObservableCollection<ChartDataModel> WeekEmpty4 { get; set; }
		/// <summary>
		/// Raw graph items from the last successful fetch; all three views aggregate from this same
		/// list.
		/// </summary>
		public List<GraphDTO> ListFromServer { get; set; }





		#endregion


		/// <summary>
		/// Creates every collection before anything can call Clear or Add on them, and starts in
		/// the daily view with only the first two series visible.
		/// </summary>
		public StackedColumnChartViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
			_dialogService = dialogService;
			ListToShow1 = new ObservableCollection<ChartDataModel>();
			ListToShow2 = new ObservableCollection<ChartDataModel>();
			ListToShow3 = new ObservableCollection<ChartDataModel>();
			ListToShow4 = new ObservableCollection<ChartDataModel>();
			DayView = new ObservableCollection<ChartDataModel>();
			WeekView = new ObservableCollection<ChartDataModel>();
			MonthView = new ObservableCollection<ChartDataModel>();
			ListFromServer = new List<GraphDTO>();
			WeekEmpty1 = new ObservableCollection<ChartDataModel>();
			WeekEmpty2 = new ObservableCollection<ChartDataModel>();
			WeekEmpty3 = new ObservableCollection<ChartDataModel>();
			WeekEmpty4 = new ObservableCollection<ChartDataModel>();

			// The command wraps an async method so the Back button awaits navigation instead of
			// blocking.
			ButtonLeftCommand = new Command(async () =>
			{
				await ButtonBackCommandMethod();
			});

			IconRightCommand = new Command(() =>
			{
				ButtonRightCommandMethod();
			});



			// The label names the view on screen; ChangeViewMethod reads it to choose the next
			// view, so its text must stay exactly "Daily", "Weekly" or "Monthly".
			LabelButtonViewsCharts = "Daily";
			NameList1 = "";
			NameList2 = "";
			NameList3 = "";
			NameList4 = "";

			List4Visibility = false;
			List3Visibility = false;
			List2Visibility = true;




			// Stays at today until LoadGraph sets it from the fetched data; the Previous button
			// compares against it.
			FirstSaturdayWithValue = DateTime.Now.Date;
			Instance = this;



		}

		private async Task ButtonBackCommandMethod()
		{
			await NavigationService.GoBackAsync(null, null, true);
		}


		/// <summary>
		/// Maps the "from" parameter to From, starts the fetch, then sets the title, icon, series
		/// visibility and legend labels for that event type. A "from" value that is not a string
		/// makes the cast throw.
		/// </summary>
		public override void OnNavigatingTo(NavigationParameters parameters)
		{
			if (parameters.ContainsKey("from"))
			{
				switch ((string)parameters["from"])
				{
					case "solid":
						From = EventTypeEnum.solid;
						break;
					case "diaper":
						From = EventTypeEnum.diaper;
						break;
					case "bath":
						From = EventTypeEnum.bath;
						break;
				}
			}

			// LoadGraph is async void, so it returns at its first await and the title and label
			// setup below runs before the data arrives.
			LoadGraph(From);


			if (From.Equals(EventTypeEnum.solid))
			{
				TitleBar = "Solid Graph";
				TypeLeftIcon = "backicon";
				List3Visibility = true;
				List4Visibility = true;
				// Series are found by name on the page, so these names must match the view's
				// element names exactly.
				StackedColumnChart.Instance.FindByName<StackingColumnSeries>("LstToShow1").Label = "Veggie";
				StackedColumnChart.Instance.FindByName<StackingColumnSeries>("LstToShow2").Label = "Meat";
				StackedColumnChart.Instance.FindByName<StackingColumnSeries>("LstToShow3").Label = "Fruit";
				StackedColumnChart.Instance.FindByName<StackingColumnSeries>("LstToShow4").Label = "Other";

			}
			else if (From.Equals(EventTypeEnum.diaper))
			{
				TitleBar = "Diaper Graph";
				TypeLeftIcon = "crossicon";
				List3Visibility = false;
				List4Visibility = false;
				StackedColumnChart.Instance.FindByName<StackingColumnSeries>("LstToShow1").Label = "Pee";
				StackedColumnChart.Instance.FindByName<StackingColumnSeries>("LstToShow2").Label = "Poop";
			}
			else if (From.Equals(EventTypeEnum.bath))
			{
				TitleBar = "Bath Time Graph";
				TypeLeftIcon = "crossicon";
				List3Visibility = false;
				List2Visibility = false;
				List4Visibility = false;
				StackedColumnChart.Instance.FindByName<StackingColumnSeries>("LstToShow1").Label = "Baths";

			}
		}

		/// <summary>
		/// Moves the daily view back one week: clears the shown series, rebuilds the templates for
		/// the week seven days before the current end, reloads and updates the buttons.
		/// </summary>
		public void PreviousWeekMethod()
		{
			ListToShow1.Clear();
			ListToShow2.Clear();
			ListToShow3.Clear();
			ListToShow4.Clear();

			// EndSaturdayIterator still holds the week on screen here; GenerateEmptyWeekDailyView
			// replaces it with the new week's end.
			DateTime AuxiliarDate = EndSaturdayIterator.AddDays(-7);
			GenerateEmptyWeekDailyView(AuxiliarDate);
			if (From.Equals(EventTypeEnum.diaper))
			{
				LoadDailyViewOnListDiaper();
			}
			else if (From.Equals(EventTypeEnum.solid))
			{
				LoadDailyViewOnListSolid();
			}
			else if (From.Equals(EventTypeEnum.bath))
			{
				LoadDailyViewOnListBath();
			}
			StackedColumnChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = true;
			// Runs after the iterator has moved, so Previous turns off once the shown week is the
			// first week that has data.
			if (FirstSaturdayWithValue.Date == (EndSaturdayIterator.Date))
				StackedColumnChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;

			// WeekPosition counts how many weeks back from the current week the view is;
			// NextWeekMethod uses it to detect the return to the present.
			WeekPosition++;
		}

		/// <summary>
		/// Mirror of PreviousWeekMethod; it decrements WeekPosition first so that Next is disabled
		/// on reaching week 0.
		/// </summary>
		public void NextWeekMethod()
		{
			StackedColumnChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = true;
			WeekPosition--;
			if (WeekPosition == 0)
				StackedColumnChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
			ListToShow1.Clear();
			ListToShow2.Clear();
			ListToShow3.Clear();
			ListToShow4.Clear();
			// Templates are rebuilt for seven days after the current end, and that call also
			// resets the series maxima.
			DateTime AuxiliarDate = EndSaturdayIterator.AddDays(7);
			GenerateEmptyWeekDailyView(AuxiliarDate);
			if (From.Equals(EventTypeEnum.diaper))
			{
				LoadDailyViewOnListDiaper();
			}
			else if (From.Equals(EventTypeEnum.solid))
			{
				LoadDailyViewOnListSolid();
			}
			else if (From.Equals(EventTypeEnum.bath))
			{
				LoadDailyViewOnListBath();
			}

		}

		/// <summary>
		/// Cycles Daily → Weekly → Monthly → Daily, reloading from ListFromServer each time. Week
		/// navigation is turned off in the weekly and monthly views, and the daily view restarts at
		/// the current week.
		/// </summary>
		public void ChangeViewMethod()
		{
			ListToShow1.Clear();
			ListToShow2.Clear();
			ListToShow3.Clear();
			ListToShow4.Clear();

			// The weekly and monthly template builders do not reset the maxima, so this reset
			// keeps the last view's peaks off the new axis.
			ResetMaxValues();
			// Switching views always starts again at the current week, which matches the daily
			// branch building templates from DateTime.Now.
			WeekPosition = 0;

			InitializeChartsButtons();

			// The if/else-if chain makes sure only one step runs per call; separate ifs would let
			// the new label send it on through the next branches.
			if (LabelButtonViewsCharts == "Daily")
			{
				LabelButtonViewsCharts = "Weekly";
				GenerateEmptyRangesWeeklyView();

				if (From.Equals(EventTypeEnum.solid))
				{
					LoadWeeklyViewOnListSolid();
				}
				else if (From.Equals(EventTypeEnum.diaper))
				{
					LoadWeeklyViewOnListDiaper();
				}
				else if (From.Equals(EventTypeEnum.bath))
				{
					LoadWeeklyViewOnListBath();
				}

				// Weekly and monthly show one fixed range, so week stepping is disabled whatever
				// InitializeChartsButtons set above.
				StackedColumnChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
				StackedColumnChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
			}

			else if (LabelButtonViewsCharts == "Weekly")
			{
				LabelButtonViewsCharts = "Monthly";
				GenerateEmptyMonthView();
				if (From.Equals(EventTypeEnum.solid))
				{
					LoadMonthlyViewOnListSolid();
				}
				else if (From.Equals(EventTypeEnum.diaper))
				{
					LoadMonthlyViewOnListDiaper();
				}
				else if (From.Equals(EventTypeEnum.bath))
				{
					LoadMonthlyViewOnListBath();
				}

				StackedColumnChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
				StackedColumnChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;

			}

			else if (LabelButtonViewsCharts == "Monthly")
			{
				LabelButtonViewsCharts = "Daily";
				// Back in the daily view the Next button stays as the weekly and monthly branches
				// left it, disabled, which fits WeekPosition 0.
				GenerateEmptyWeekDailyView(DateTime.Now);
				if (From.Equals(EventTypeEnum.diaper))
				{
					LoadDailyViewOnListDiaper();
				}
				else if (From.Equals(EventTypeEnum.solid))
				{
					LoadDailyViewOnListSolid();
				}
				else if (From.Equals(EventTypeEnum.bath))
				{
					LoadDailyViewOnListBath();
				}

			}
		}

        /// <summary>
        /// Records that a stacked graph is what is being shared, then opens the share popup.
        /// </summary>
        public async void ButtonRightCommandMethod()
        {
			Utils.shareType = ShareType.StackedGraph;
			await PopupNavigation.PushAsync(new Popup());
        }

        /// <summary>
        /// An empty email or one that fails Utils.emailRegex after trimming shows an alert and
        /// leaves the popups open; otherwise the rendered chart is shared to the trimmed address
        /// and all popups are closed.
        /// </summary>
        public async void SendEmail(string email)
        {

			if (String.IsNullOrEmpty(email) || !Regex.IsMatch(email.Trim(), Utils.emailRegex))
			{

				await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Oops ", "That email doesn't look right. Please try again.", "OK");
			}
            else
            {
				// The image stream is taken from the live chart, so it captures whatever view and
				// week are on screen.
				Stream chartStream = StackedColumnChart.Instance.FindByName<SfChart>("StackedGraph1").GetStream();
				ShareChart(chartStream, email.Trim());
				await PopupNavigation.PopAllAsync();
			}
        }

		/// <summary>
		/// Tick spacing for the Y axis from its maximum: below 30 it is 1, from 30 to 199 it is 10,
		/// from 200 to 499 it is 50, and from 500 up it is about twenty ticks.
		/// </summary>
		int IntervalValue(int val)
		{

			if (val >= 30 && val < 200)
			{
				return 10;
			}

			if (val >= 200 && val < 500)
			{
				return 50;
			}

			if (val >= 500)
			{
				// Integer division, so a maximum of 730 gives an interval of 36.
				return val / 20;
			}

			return 1;

		}

		/// <summary>
		/// Shows a loading popup, fetches graph items for this baby profile and event type, and
		/// draws the current week's daily view. Exceptions go to HandleException, and every path
		/// closes the popups.
		/// </summary>
		public async void LoadGraph(EventTypeEnum typeGraph)
		{
			try
			{
				await PopupNavigation.PushAsync(new LoadingPopupPage());

				// The local UTC offset in hours, for example -5 or 5.5, is sent so the server can
				// group items by local time.
				double hourDiff = DateTimeOffset.Now.Offset.TotalHours;
				var result = await CloudService.InvokeApiAsync($"/tables/graphitem?babyprofileid={UserManager.BabyProfileObject.Id}&eventtype={typeGraph.ToString()}&hourdiff={hourDiff}", HttpMethod.Get);

				// A null or empty result goes to the else branch, which leaves the chart without
				// data and locks all three buttons.
				if (result != null && result.HasValues && result.Any())
				{
					ListFromServer = result.ToObject<List<GraphDTO>>();
					// Order matters: the templates must exist before loading, and
					// FirstSaturdayWithValue must be set before InitializeChartsButtons compares
					// it with the current week.
					GenerateEmptyWeekDailyView(DateTime.Now);
					GetFirstDateFromList(ListFromServer);
					InitializeChartsButtons();
					if (typeGraph.Equals(EventTypeEnum.diaper))
					{
						StackedColumnChart.Instance.FindByName<ChartAxisTitle>("LeftAxis").Text = "Number of diapers";
						LoadDailyViewOnListDiaper();

					}
					else if (typeGraph.Equals(EventTypeEnum.solid))
					{
						StackedColumnChart.Instance.FindByName<ChartAxisTitle>("LeftAxis").Text = "Ounces";
						LoadDailyViewOnListSolid();
					}
					else if (typeGraph.Equals(EventTypeEnum.bath))
					{
						StackedColumnChart.Instance.FindByName<ChartAxisTitle>("LeftAxis").Text = "Number of baths";
						LoadDailyViewOnListBath();
					}
					await PopupNavigation.PopAllAsync();
				}
				else
				{
					// Only the weekly templates are built here; nothing is copied into
					// ListToShow1-4.
					GenerateEmptyRangesWeeklyView();
					StackedColumnChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
					StackedColumnChart.Instance.FindByName<Button>("ButtonViews").IsEnabled = false;
					StackedColumnChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
					await PopupNavigation.PopAllAsync();
				}
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
				await PopupNavigation.PopAllAsync();
			}
		}

		/// <summary>
		/// If the earliest data lies in the current week there is nothing to step back to, so both
		/// week buttons are off; otherwise Previous is enabled. Next is left as it was in either
		/// case.
		/// </summary>
		private void InitializeChartsButtons() {

			if (FirstSaturdayWithValue.Date.Equals(CalculateEndSaturday(DateTime.Now.Date)))
			{
				StackedColumnChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = false;
				StackedColumnChart.Instance.FindByName<Button>("ButtonNext").IsEnabled = false;
				StackedColumnChart.Instance.FindByName<Button>("ButtonViews").IsEnabled = true;
			}
			else
			{
				StackedColumnChart.Instance.FindByName<Button>("ButtonPrevious").IsEnabled = true;
				StackedColumnChart.Instance.FindByName<Button>("ButtonViews").IsEnabled = true;
				StackedColumnChart.Instance.FindByName<Button>("ButtonViews").IsEnabled = true;
			}
		}
		/// <summary>
		/// Builds one zero point per week from the week containing the date three months ago up to
		/// the current week, oldest first; GenerateWeeksKey must give the same text as
		/// GraphDTO.KeyWeek or sums will not land.
		/// </summary>
		private void GenerateEmptyRangesWeeklyView()
		{
			WeekEmpty1.Clear();
			WeekEmpty2.Clear();
			WeekEmpty3.Clear();
			WeekEmpty4.Clear();

			DateTime EndTimeComparator = DateTime.Now.AddMonths(-3);

			DateTime currentWeek = CalculateEndSaturday(System.DateTime.Now);
			DateTime itDate = CalculateEndSaturday(EndTimeComparator);

			// Both ends go through CalculateEndSaturday and are compared by date, so the loop
			// steps in whole weeks and includes the current week; a three-month span gives about
			// 13 or 14 points.
			while (itDate.Date <= currentWeek.Date)
			{

				WeekEmpty1.Add(new ChartDataModel(GenerateWeeksKey(itDate), 0));
				WeekEmpty2.Add(new ChartDataModel(GenerateWeeksKey(itDate), 0));
				WeekEmpty3.Add(new ChartDataModel(GenerateWeeksKey(itDate), 0));
				WeekEmpty4.Add(new ChartDataModel(GenerateWeeksKey(itDate), 0));
				itDate = itDate.AddDays(7);
			}
		}
		/// <summary>
		/// Builds three zero points per series for this month and the two before it, newest first;
		/// the load methods reverse them so the oldest month is drawn first.
		/// </summary>
		private void GenerateEmptyMonthView()
		{
			WeekEmpty1.Clear();
			WeekEmpty2.Clear();
			WeekEmpty3.Clear();
			WeekEmpty4.Clear();

			// Labels are month/year with no zero padding, so month 3 becomes "3/" followed by the
			// year; GraphDTO.KeyMonth must use the same format to match.
			WeekEmpty1.Add(new ChartDataModel(DateTime.Now.Month + "/" + DateTime.Now.Year, 0));
			WeekEmpty1.Add(new ChartDataModel(DateTime.Now.AddMonths(-1).Month + "/" + DateTime.Now.AddMonths(-1).Year, 0));
			WeekEmpty1.Add(new ChartDataModel(DateTime.Now.AddMonths(-2).Month + "/" + DateTime.Now.AddMonths(-2).Year, 0));

			WeekEmpty2.Add(new ChartDataModel(DateTime.Now.Month + "/" + DateTime.Now.Year, 0));
			WeekEmpty2.Add(new ChartDataModel(DateTime.Now.AddMonths(-1).Month + "/" + DateTime.Now.AddMonths(-1).Year, 0));
			WeekEmpty2.Add(new ChartDataModel(DateTime.Now.AddMonths(-2).Month + "/" + DateTime.Now.AddMonths(-2).Year, 0));

			WeekEmpty3.Add(new ChartDataModel(DateTime.Now.Month + "/" + DateTime.Now.Year, 0));
			WeekEmpty3.Add(new ChartDataModel(DateTime.Now.AddMonths(-1).Month + "/" + DateTime.Now.AddMonths(-1).Year, 0));
			WeekEmpty3.Add(new ChartDataModel(DateTime.Now.AddMonths(-2).Month + "/" + DateTime.Now.AddMonths(-2).Year, 0));
			WeekEmpty4.Add(new ChartDataModel(DateTime.Now.Month + "/" + DateTime.Now.Year, 0));
			WeekEmpty4.Add(new ChartDataModel(DateTime.Now.AddMonths(-1).Month + "/" + DateTime.Now.AddMonths(-1).Year, 0));
			WeekEmpty4.Add(new ChartDataModel(DateTime.Now.AddMonths(-2).Month + "/" + DateTime.Now.AddMonths(-2).Year, 0));

		}
		/// <summary>
		/// Sets EndSaturdayIterator to the week end that CalculateEndSaturday gives for the date,
		/// then builds seven day points counting back from it; index 0 is that end day and index 6
		/// is six days earlier.
		/// </summary>
		private void GenerateEmptyWeekDailyView(DateTime date)
		{
			DateTime itDate = CalculateEndSaturday(date);
			// Every daily load filters on this field, so it has to be set before any
			// LoadDailyViewOnList method runs.
			EndSaturdayIterator = itDate;
			WeekEmpty1.Clear();
			WeekEmpty2.Clear();
			WeekEmpty3.Clear();
			WeekEmpty4.Clear();
			// Each week redraw starts from zero peaks, so stepping to a quiet week shrinks the
			// axis again.
			ResetMaxValues();
			for (int i = 0; i <= 6; i++)
			{
				WeekEmpty1.Add(new ChartDataModel(FromDateToDayKey(itDate), 0));
				WeekEmpty2.Add(new ChartDataModel(FromDateToDayKey(itDate), 0));
				WeekEmpty3.Add(new ChartDataModel(FromDateToDayKey(itDate), 0));
				WeekEmpty4.Add(new ChartDataModel(FromDateToDayKey(itDate), 0));

				itDate = itDate.AddDays(-1);
			}
		}
		/// <summary>
		/// Sums bath amounts per month key, writes them onto the monthly templates and copies the
		/// three points in reverse so they run from oldest month to newest.
		/// </summary>
		private void LoadMonthlyViewOnListBath()
		{

			Dictionary<string, double> dictionaryBaths = new Dictionary<string, double>();

			foreach (GraphDTO element in ListFromServer)
			{

				string ElementKey = element.KeyMonth;
				// Only elements whose TypeofDTO contains Bath count; the first one for a key adds
				// the entry and later ones add to it.
				if (dictionaryBaths.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Bath))
				{
					dictionaryBaths[ElementKey] += element.Amount;
				}
				else if (!dictionaryBaths.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Bath))
				{
					dictionaryBaths.Add(ElementKey, element.Amount);
				}
			}

			// Each sum goes onto every template point whose label equals the key; keys outside the
			// three months are skipped but still raise MaxValue1.
			foreach (KeyValuePair<string, double> current in dictionaryBaths.ToList())
			{

				if (MaxValue1 < current.Value)
				{
					MaxValue1 = Convert.ToInt32(current.Value);
				}
				foreach (ChartDataModel point in WeekEmpty1)
				{

					if (current.Key == point.Name)
					{
						point.Value = current.Value;
					}
				}
			}

			// Five units of headroom over the peak: a peak of 3 baths gives a maximum of 8 with
			// interval 1.
			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Maximum = MaxValue1 + 5;
			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Interval = IntervalValue(MaxValue1 + 5);

			for (int i = WeekEmpty1.Count - 1; i >= 0; i--)
			{
				ListToShow1.Add(WeekEmpty1.ElementAt(i));
			}

		}
		/// <summary>
		/// Aggregation and axis sizing are done by setSolidDictionary; this method only copies the
		/// four series, reversed into oldest-first month order.
		/// </summary>
		private void LoadMonthlyViewOnListSolid()
		{

			setSolidDictionary(KeyFrequencyType.Monthly);

			for (int i = WeekEmpty1.Count - 1; i >= 0; i--)
			{
				ListToShow1.Add(WeekEmpty1.ElementAt(i));
			}
			for (int i = WeekEmpty2.Count - 1; i >= 0; i--)
			{
				ListToShow2.Add(WeekEmpty2.ElementAt(i));
			}
			for (int i = WeekEmpty3.Count - 1; i >= 0; i--)
			{
				ListToShow3.Add(WeekEmpty3.ElementAt(i));
			}
			for (int i = WeekEmpty4.Count - 1; i >= 0; i--)
			{
				ListToShow4.Add(WeekEmpty4.ElementAt(i));
			}
		}
		/// <summary>
		/// Same as the monthly bath load but with pee and poop in separate series; the two checks
		/// are independent, so one element can count in both.
		/// </summary>
		private void LoadMonthlyViewOnListDiaper()
		{
			Dictionary<string, double> dictionaryPee = new Dictionary<string, double>();
			Dictionary<string, double> dictionaryPoop = new Dictionary<string, double>();

			foreach (GraphDTO element in ListFromServer)
			{

				string ElementKey = element.KeyMonth;
				if (dictionaryPee.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Pee))
				{
					dictionaryPee[ElementKey] += element.Amount;
				}
				else if (!dictionaryPee.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Pee))
				{
					dictionaryPee.Add(ElementKey, element.Amount);
				}
				if (dictionaryPoop.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Poop))
				{
					dictionaryPoop[ElementKey] += element.Amount;
				}
				else if (!dictionaryPoop.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Poop))
				{
					dictionaryPoop.Add(ElementKey, element.Amount);
				}
			}

			foreach (KeyValuePair<string, double> current in dictionaryPee.ToList())
			{
				if (MaxValue1 < current.Value)
				{
					MaxValue1 = Convert.ToInt32(current.Value);
				}
				foreach (ChartDataModel point in WeekEmpty1)
				{

					if (current.Key == point.Name)
					{
						point.Value = current.Value;
					}
				}
			}

			foreach (KeyValuePair<string, double> current in dictionaryPoop.ToList())
			{
				if (MaxValue2 < current.Value)
				{
					MaxValue2 = Convert.ToInt32(current.Value);
				}
				foreach (ChartDataModel point in WeekEmpty2)
				{

					if (current.Key == point.Name)
					{
						point.Value = current.Value;
					}
				}
			}

			// Stacked columns can reach the sum of the series peaks, so the axis uses that sum:
			// pee peak 40 and poop peak 25 give a maximum of 70 and an interval of 10.
			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Maximum = MaxValue1 + MaxValue2 + 5;
			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Interval = IntervalValue(MaxValue1 + MaxValue2 + 5);



			for (int i = WeekEmpty1.Count - 1; i >= 0; i--)
			{
				ListToShow1.Add(WeekEmpty1.ElementAt(i));
			}
			for (int i = WeekEmpty2.Count - 1; i >= 0; i--)
			{
				ListToShow2.Add(WeekEmpty2.ElementAt(i));
			}


		}
		/// <summary>
		/// Weekly bath totals; the templates are already oldest first, so they are copied in
		/// forward order.
		/// </summary>
		private void LoadWeeklyViewOnListBath()
		{
			Dictionary<string, double> dictionaryBaths = new Dictionary<string, double>();

			foreach (GraphDTO element in ListFromServer)
			{

				string ElementKey = element.KeyWeek;
				if (dictionaryBaths.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Bath))
				{
					dictionaryBaths[ElementKey] += element.Amount;
				}
				else if (!dictionaryBaths.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Bath))
				{
					dictionaryBaths.Add(ElementKey, element.Amount);
				}
			}

			foreach (KeyValuePair<string, double> current in dictionaryBaths.ToList())
			{

				if (MaxValue1 < current.Value)
				{
					MaxValue1 = Convert.ToInt32(current.Value);
				}
				foreach (ChartDataModel point in WeekEmpty1)
				{

					if (current.Key == point.Name)
					{
						point.Value = current.Value;
					}
				}
			}

			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Maximum = MaxValue1 + 5;
			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Interval = IntervalValue(MaxValue1 + 5);

			// Forward copy, unlike the daily and monthly loads, because
			// GenerateEmptyRangesWeeklyView builds its weeks oldest first.
			for (int i = 0; i < WeekEmpty1.Count; i++)
			{
				ListToShow1.Add(WeekEmpty1.ElementAt(i));
			}
		}
		/// <summary>
		/// Aggregation by week key is done in setSolidDictionary; the four series are copied in
		/// their template order, oldest week first.
		/// </summary>
		private void LoadWeeklyViewOnListSolid()
		{

			setSolidDictionary(KeyFrequencyType.Weekly);

			for (int i = 0; i < WeekEmpty1.Count; i++)
			{
				ListToShow1.Add(WeekEmpty1.ElementAt(i));
			}
			for (int i = 0; i < WeekEmpty2.Count; i++)
			{
				ListToShow2.Add(WeekEmpty2.ElementAt(i));
			}
			for (int i = 0; i < WeekEmpty3.Count; i++)
			{
				ListToShow3.Add(WeekEmpty3.ElementAt(i));
			}
			for (int i = 0; i < WeekEmpty4.Count; i++)
			{
				ListToShow4.Add(WeekEmpty4.ElementAt(i));
			}
		}
		/// <summary>
		/// Weekly pee and poop totals keyed by GraphDTO.KeyWeek, with the axis sized from the sum
		/// of both peaks.
		/// </summary>
		private void LoadWeeklyViewOnListDiaper()
		{
			Dictionary<string, double> dictionaryPee = new Dictionary<string, double>();
			Dictionary<string, double> dictionaryPoop = new Dictionary<string, double>();

			foreach (GraphDTO element in ListFromServer)
			{

				string ElementKey = element.KeyWeek;
				if (dictionaryPee.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Pee))
				{
					dictionaryPee[ElementKey] += element.Amount;
				}
				else if (!dictionaryPee.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Pee))
				{
					dictionaryPee.Add(ElementKey, element.Amount);
				}
				if (dictionaryPoop.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Poop))
				{
					dictionaryPoop[ElementKey] += element.Amount;
				}
				else if (!dictionaryPoop.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Poop))
				{
					dictionaryPoop.Add(ElementKey, element.Amount);
				}
			}

			foreach (KeyValuePair<string, double> current in dictionaryPee.ToList())
			{
				if (MaxValue1 < current.Value)
				{
					MaxValue1 = Convert.ToInt32(current.Value);
				}
				foreach (ChartDataModel point in WeekEmpty1)
				{

					if (current.Key == point.Name)
					{
						point.Value = current.Value;
					}
				}
			}

			foreach (KeyValuePair<string, double> current in dictionaryPoop.ToList())
			{
				if (MaxValue2 < current.Value)
				{
					MaxValue2 = Convert.ToInt32(current.Value);
				}
				foreach (ChartDataModel point in WeekEmpty2)
				{

					if (current.Key == point.Name)
					{
						point.Value = current.Value;
					}
				}
			}

			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Maximum = MaxValue1 + MaxValue2 + 5;
			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Interval = IntervalValue(MaxValue1 + MaxValue2 + 5);



			for (int i = 0; i < WeekEmpty1.Count; i++)
			{
				ListToShow1.Add(WeekEmpty1.ElementAt(i));
			}
			for (int i = 0; i < WeekEmpty2.Count; i++)
			{
				ListToShow2.Add(WeekEmpty2.ElementAt(i));
			}

		}
		/// <summary>
		/// Sums baths per day for the week ending at EndSaturdayIterator and draws them from the
		/// earliest day to the end day.
		/// </summary>
		private void LoadDailyViewOnListBath()
		{
			Dictionary<string, double> dictionaryBaths = new Dictionary<string, double>();
			// Start of the shown week at midnight, six days before its end day.
			DateTime sunday = Utils.GetDateZeroTime(EndSaturdayIterator.AddDays(-6));
			// An item must start on or after that midnight and end no later than the end of the
			// last day; an item that starts in the week but ends after it is left out.
			List<GraphDTO> listFiltered = ListFromServer.Where(x => x.Date >= sunday && x.End <= Utils.GetDateEndTime(EndSaturdayIterator)).ToList();

			// With no items in the week the peaks stay at zero from the template reset, giving an
			// axis of 0 to 5.
			if (listFiltered.Count > 0)
			{


				foreach (GraphDTO element in listFiltered)
				{

					string ElementKey = FromDateToDayKey(element.Date);
					if (dictionaryBaths.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Bath))
					{
						dictionaryBaths[ElementKey] += element.Amount;
					}
					else if (!dictionaryBaths.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Bath))
					{
						dictionaryBaths.Add(ElementKey, element.Amount);
					}
				}

				foreach (KeyValuePair<string, double> current in dictionaryBaths.ToList())
				{

					if (MaxValue1 < current.Value)
					{
						MaxValue1 = Convert.ToInt32(current.Value);
					}
					foreach (ChartDataModel point in WeekEmpty1)
					{

						if (current.Key == point.Name)
						{
							point.Value = current.Value;
						}
					}

				}

			}

			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Maximum = MaxValue1 + 5;
			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Interval = IntervalValue(MaxValue1 + 5);

			// Fixed at 7 points because GenerateEmptyWeekDailyView always builds exactly seven;
			// counting down puts the earliest day first.
			for (int i = 6; i >= 0; i--)
			{
				ListToShow1.Add(WeekEmpty1.ElementAt(i));
			}
		}
		/// <summary>
		/// Daily filtering and aggregation are done in setSolidDictionary; the seven points of each
		/// series are then copied earliest day first.
		/// </summary>
		private void LoadDailyViewOnListSolid()
		{

			setSolidDictionary(KeyFrequencyType.Daily);

			for (int i = 6; i >= 0; i--)
			{
				ListToShow1.Add(WeekEmpty1.ElementAt(i));
			}
			for (int i = 6; i >= 0; i--)
			{
				ListToShow2.Add(WeekEmpty2.ElementAt(i));
			}
			for (int i = 6; i >= 0; i--)
			{
				ListToShow3.Add(WeekEmpty3.ElementAt(i));
			}
			for (int i = 6; i >= 0; i--)
			{
				ListToShow4.Add(WeekEmpty4.ElementAt(i));
			}
		}
		/// <summary>
		/// Daily pee and poop totals for the week ending at EndSaturdayIterator, using the same
		/// date filter as the daily bath load, drawn earliest day first.
		/// </summary>
		public void LoadDailyViewOnListDiaper()
		{
			Dictionary<string, double> dictionaryPee = new Dictionary<string, double>();
			Dictionary<string, double> dictionaryPoop = new Dictionary<string, double>();
			DateTime sunday = Utils.GetDateZeroTime(EndSaturdayIterator.AddDays(-6));
			List<GraphDTO> listFiltered = ListFromServer.Where(x => x.Date >= sunday && x.End <= Utils.GetDateEndTime(EndSaturdayIterator)).ToList();
			if (listFiltered.Count > 0)
			{


				foreach (GraphDTO element in listFiltered)
				{

					string ElementKey = FromDateToDayKey(element.Date);
					if (dictionaryPee.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Pee))
					{
						dictionaryPee[ElementKey] += element.Amount;
					}
					else if (!dictionaryPee.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Pee))
					{
						dictionaryPee.Add(ElementKey, element.Amount);
					}
					if (dictionaryPoop.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Poop))
					{
						dictionaryPoop[ElementKey] += element.Amount;
					}
					else if (!dictionaryPoop.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Poop))
					{
						dictionaryPoop.Add(ElementKey, element.Amount);
					}
				}

				foreach (KeyValuePair<string, double> current in dictionaryPee.ToList())
				{
					if (MaxValue1 < current.Value)
					{
						MaxValue1 = Convert.ToInt32(current.Value);
					}
					foreach (ChartDataModel point in WeekEmpty1)
					{

						if (current.Key == point.Name)
						{
							point.Value = current.Value;
						}
					}
				}

				foreach (KeyValuePair<string, double> current in dictionaryPoop.ToList())
				{
					if (MaxValue2 < current.Value)
					{
						MaxValue2 = Convert.ToInt32(current.Value);
					}
					foreach (ChartDataModel point in WeekEmpty2)
					{

						if (current.Key == point.Name)
						{
							point.Value = current.Value;
						}
					}
				}
			}

			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Maximum = MaxValue1 + MaxValue2 + 5;
			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Interval = IntervalValue(MaxValue1 + MaxValue2 + 5);

			for (int i = 6; i >= 0; i--)
			{
				ListToShow1.Add(WeekEmpty1.ElementAt(i));
			}
			for (int i = 6; i >= 0; i--)
			{
				ListToShow2.Add(WeekEmpty2.ElementAt(i));
			}
		}

		/// <summary>
		/// Sums solid amounts into four series keyed by day, week or month, writes them onto
		/// WeekEmpty1-4 and sizes the Y axis from the sum of the four peaks.
		/// </summary>
		private void setSolidDictionary(KeyFrequencyType keyFrequencyType)
		{

			Dictionary<string, double> dictionaryVeggie = new Dictionary<string, double>();
			Dictionary<string, double> dictionaryMeat = new Dictionary<string, double>();
			Dictionary<string, double> dictionaryFruit = new Dictionary<string, double>();
			Dictionary<string, double> dictionaryOther = new Dictionary<string, double>();
			// Weekly and monthly use the whole list, since their templates limit the range; only
			// the daily view filters by date.
			List<GraphDTO> listFiltered = ListFromServer;
			if (keyFrequencyType.Equals(KeyFrequencyType.Daily))
			{
				DateTime sunday = Utils.GetDateZeroTime(EndSaturdayIterator.AddDays(-6));
				listFiltered = ListFromServer.Where(x => x.Date >= sunday && x.End <= Utils.GetDateEndTime(EndSaturdayIterator)).ToList();
			}

			foreach (GraphDTO element in listFiltered)
			{

				var ElementKey = String.Empty;
				if (keyFrequencyType.Equals(KeyFrequencyType.Daily))
				{
					ElementKey = FromDateToDayKey(element.Date);
				}
				else if (keyFrequencyType.Equals(KeyFrequencyType.Weekly))
				{
					ElementKey = element.KeyWeek;
				}
				else
				{
					ElementKey = element.KeyMonth;
				}
				// A single else-if chain, so each element adds to one dictionary at most: branches
				// that add to an existing key are tried first, then those that create one. An
				// element listing both Meat and Fruit whose key already exists in Fruit but not in
				// Meat therefore goes to Fruit.
				if (dictionaryVeggie.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Veggie))
				{
					dictionaryVeggie[ElementKey] += element.Amount;
				}
				else if (dictionaryMeat.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Meat))
				{
					dictionaryMeat[ElementKey] += element.Amount;
				}
				else if (dictionaryFruit.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Fruit))
				{
					dictionaryFruit[ElementKey] += element.Amount;
				}
				else if (dictionaryOther.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Other))
				{
					dictionaryOther[ElementKey] += element.Amount;
				}
				else if (!dictionaryVeggie.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Veggie))
				{
					dictionaryVeggie.Add(ElementKey, element.Amount);
				}
				else if (!dictionaryMeat.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Meat))
				{
					dictionaryMeat.Add(ElementKey, element.Amount);
				}
				else if (!dictionaryFruit.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Fruit))
				{
					dictionaryFruit.Add(ElementKey, element.Amount);
				}
				else if (!dictionaryOther.ContainsKey(ElementKey) && element.TypeofDTO.Contains(TypeOfDTO.Other))
				{
					dictionaryOther.Add(ElementKey, element.Amount);
				}
			}
			// Maxima only grow here and are reset by ResetMaxValues. The caller must reset them before
			// a new range, or the old week's peaks stay in the axis.
			foreach (KeyValuePair<string, double> current in dictionaryVeggie.ToList())
			{
				if (MaxValue1 < current.Value)
				{
					MaxValue1 = Convert.ToInt32(current.Value);
				}
				foreach (ChartDataModel point in WeekEmpty1)
				{

					if (current.Key == point.Name)
					{
						point.Value = current.Value;
					}
				}
			}

			foreach (KeyValuePair<string, double> current in dictionaryMeat.ToList())
			{
				if (MaxValue2 < current.Value)
				{
					MaxValue2 = Convert.ToInt32(current.Value);
				}
				foreach (ChartDataModel point in WeekEmpty2)
				{

					if (current.Key == point.Name)
					{
						point.Value = current.Value;
					}
				}
			}

			foreach (KeyValuePair<string, double> current in dictionaryFruit.ToList())
			{
				if (MaxValue3 < current.Value)
				{
					MaxValue3 = Convert.ToInt32(current.Value);
				}
				foreach (ChartDataModel point in WeekEmpty3)
				{

					if (current.Key == point.Name)
					{
						point.Value = current.Value;
					}
				}
			}

			foreach (KeyValuePair<string, double> current in dictionaryOther.ToList())
			{
				if (MaxValue4 < current.Value)
				{
					MaxValue4 = Convert.ToInt32(current.Value);
				}
				foreach (ChartDataModel point in WeekEmpty4)
				{

					if (current.Key == point.Name)
					{
						point.Value = current.Value;
					}
				}
			}
			// Peaks of 6, 4, 3 and 2 ounces give a maximum of 20 and an interval of 1.
			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Maximum = MaxValue1 + MaxValue2 + MaxValue3 + MaxValue4 + 5;
			StackedColumnChart.Instance.FindByName<NumericalAxis>("YAxis").Interval = IntervalValue(MaxValue1 + MaxValue2 + MaxValue3 + MaxValue4 + 5);


		}

		/// <summary>
		/// Zeroes all four peaks; every load method only raises them, so this has to run before
		/// each new range is aggregated.
		/// </summary>
		private void ResetMaxValues()
		{

			MaxValue1 = 0;
			MaxValue2 = 0;
			MaxValue3 = 0;
			MaxValue4 = 0;
		}






	}
}
