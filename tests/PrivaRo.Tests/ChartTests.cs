/*
 * Checks the chart pages end to end. Each test signs in, adds a baby, uploads records straight to
 * the test server through range paths, and opens a chart from Home. It then compares every plotted
 * point with sums computed here from the same records. Points are keyed by the labels of the Day,
 * Week and Month helpers, which must match the view model's own keys. Points and AssertShows read
 * a series' ItemsSource as name-to-value pairs. Other tests cover paging, view switching, axis
 * scale, mailing a chart as a PDF, and LineChartViewModel's week helpers directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.Models.DTORanges;
using PrivaRo.Models.GraphsModels;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xunit;

namespace PrivaRo.Tests
{
    public class ChartTests
    {
        [Fact]
        public async Task SleepAndTummyChartsShowTheStoredMinutesByDayWeekAndMonth()
        {
            await using var session = await AppSession.StartAsync();
            HomePage home = Home(session, out string baby);
            DateTime today = DateTime.Today;
            // Pairs are (days ago, minutes). Each record starts at 1:00 plus minutes mod 7, e.g.
            // 45 starts at 1:03 and 90 at 1:06, and lasts its minutes.
            var sleeps = new[] { (0, 45), (0, 60), (1, 90), (3, 60), (9, 120), (16, 75), (40, 50) }
                .Select(r => (At: today.AddDays(-r.Item1).AddHours(1).AddMinutes(r.Item2 % 7), Minutes: (double)r.Item2)).ToList();
            Upload(session, "SleepTimeRange", new SleepDTO { Sleeps = sleeps.Select(r => Event<SleepTime>(baby, r.At, r.At.AddMinutes(r.Minutes))).ToList() });
            // Tummy records start at 2:00: 10 minutes today and 15 minutes two days ago.
            var tummies = new[] { (0, 10), (2, 15) }.Select(r => (At: today.AddDays(-r.Item1).AddHours(2), Minutes: (double)r.Item2)).ToList();
            Upload(session, "tummytimerange", new TummyDTO { Tummies = tummies.Select(r => Event<TummyTime>(baby, r.At, r.At.AddMinutes(r.Minutes))).ToList() });

            LineChart page = OpenChart<LineChart>(session, home, "b_sleep.png");
            SfChart chart = page.FindByName<SfChart>("LineGraph1");
            Assert.Equal("Sleep time", chart.Title.Text);
            // Series 0 of the daily view shows this week's days, each the sum of that day's
            // sleeps.
            AssertShows(session, chart, 0, sleeps, Day);
            // The scale follows today's total of two sleeps, above any single record.
            Assert.Equal(105, session.Read(() => session.ViewModel<LineChartViewModel>().MaxValue));
            // The daily view starts on the Sunday of the current week, six days before its
            // Saturday.
            Assert.Equal(Day(Saturday(today).AddDays(-6)), Points(session, chart, 0).First().Key);
            Assert.True(Enabled(session, page, "ButtonPrevious"));
            // On the current week Next is off, while Previous is on because older records exist.
            Assert.False(Enabled(session, page, "ButtonNext"));

            // Previous pages back week by week to the week of the oldest record, then stops.
            int pages = 0;
            while (Enabled(session, page, "ButtonPrevious"))
            {
                session.Click(page.FindByName<Button>("ButtonPrevious"));
                pages++;
                AssertShows(session, chart, 0, sleeps, Day);
            }
            // Each click moves back one week, so the count is the weeks between the two Saturdays.
            // If today is a Saturday, 40 days ago is a Monday whose Saturday is 35 days back,
            // giving 5.
            Assert.Equal((Saturday(today) - Saturday(today.AddDays(-40))).Days / 7, pages);
            // The last page reached holds the oldest record, 50 minutes.
            Assert.Equal(50, Points(session, chart, 0)[Day(today.AddDays(-40))]);
            Assert.True(Enabled(session, page, "ButtonNext"));
            session.Click(page.FindByName<Button>("ButtonNext"));
            AssertShows(session, chart, 0, sleeps, Day);

            // The views button cycles Daily, Weekly, Monthly and back, and its text names the view
            // now shown.
            session.Click(page, "Daily");
            Assert.Equal("Weekly", session.Read(() => page.FindByName<Button>("ButtonViews").Text));
            // The weekly view lists every week at once: its points add up to all 500 minutes and
            // neither paging button is on.
            Assert.Equal(sleeps.Sum(r => r.Minutes), AssertShows(session, chart, 0, sleeps, Week).Values.Sum());
            Assert.False(Enabled(session, page, "ButtonPrevious") || Enabled(session, page, "ButtonNext"));
            session.Click(page, "Weekly");
            // The monthly view also totals all 500 minutes.
            Assert.Equal(sleeps.Sum(r => r.Minutes), AssertShows(session, chart, 0, sleeps, Month).Values.Sum());
            session.Click(page, "Monthly");
            AssertShows(session, chart, 0, sleeps, Day);

            // The cross icon closes the chart and returns to Home.
            session.Tap(session.Find<Image>(page, i => Source(i) == "icon_cross1.png"));
            home = session.WaitFor<HomePage>();
            LineChart tummyPage = OpenChart<LineChart>(session, home, "b_tummy.png");
            // The tummy chart opens the same LineChart page under its own title.
            Assert.Equal("Tummy time graph", session.ViewModel<LineChartViewModel>().TitleBar);
            AssertShows(session, tummyPage.FindByName<SfChart>("LineGraph1"), 0, tummies, Day);
            Assert.Empty(Phone.PhonePlatform.Errors);
        }

        [Fact]
        public async Task MilkAndSolidChartsShowTheStoredFeedings()
        {
            await using var session = await AppSession.StartAsync();
            HomePage home = Home(session, out string baby);
            DateTime today = DateTime.Today;
            // Bottles fall at 3:00 with amounts 4, 5, 6 and 3 on days 0, 1, 8 and 30; each has its
            // start equal to its end.
            var bottles = Records(today, 3, (0, 4), (1, 5), (8, 6), (30, 3));
            Upload(session, "bottlerange", new BottleDTO { Bottles = bottles.Select(r => Event<Bottle>(baby, r.At, r.At, b => { b.BottleAmount = r.Amount; b.Formula = true; })).ToList() });
            // Tuples are (kind, days ago, amount) at 4:00, and each solid sets only its own kind's
            // flag.
            var solids = new[] { ("Veggie", 0, 2), ("Fruit", 0, 3), ("Meat", 1, 1), ("Other", 3, 2), ("Veggie", 10, 4) }
                .Select(r => (Kind: r.Item1, At: today.AddDays(-r.Item2).AddHours(4), Amount: (double)r.Item3)).ToList();
            Upload(session, "solidrange", new SolidDTO
            {
                Solids = solids.Select(r => Event<Solid>(baby, r.At, r.At, f =>
                {
                    f.SolidAmount = r.Amount;
                    f.Veggie = r.Kind == "Veggie";
                    f.Meat = r.Kind == "Meat";
                    f.Fruit = r.Kind == "Fruit";
                    f.Other = r.Kind == "Other";
                })).ToList()
            });

            OpenChart<FeedingGraphsPage>(session, home, "b_feeding.png");
            var graphs = session.ViewModel<FeedingGraphsPageViewModel>();

            // Only bottle records: the bottle series shows them and the view and paging buttons work.
            session.Do(() => graphs.OnTapMilkGraphCommand.Execute(null));
            FeedingMilkGraph milk = session.WaitFor<FeedingMilkGraph>();
            SfChart milkChart = milk.FindByName<SfChart>("FeedingMilkGraph1");
            // Bottles are series 1. Series 0, for nursing, holds seven zeros, one per day of the
            // week, while no nursing is stored.
            AssertShows(session, milkChart, 1, bottles, Day);
            Assert.Equal(new double[7], Points(session, milkChart, 0).Values);
            Assert.True(Enabled(session, milk, "ButtonViews") && Enabled(session, milk, "ButtonPrevious"));
            session.Click(milk.FindByName<Button>("ButtonPrevious"));
            AssertShows(session, milkChart, 1, bottles, Day);
            session.Tap(session.Find<Image>(milk, i => Source(i) == "icon_cross1.png"));
            session.WaitFor<FeedingGraphsPage>();

            // Nursing amounts are minutes: each ends that many minutes after it starts, and the
            // chart must sum those minutes.
            var nursings = Records(today, 2, (0, 20), (2, 15), (8, 25));
            Upload(session, "nursingrange", new NursingDTO { Nursings = nursings.Select(r => Event<Nursing>(baby, r.At, r.At.AddMinutes(r.Amount), n => n.Left = true)).ToList() });
            // Reopened after the upload; then both series are checked by day and by week.
            session.Do(() => graphs.OnTapMilkGraphCommand.Execute(null));
            milk = session.WaitFor<FeedingMilkGraph>();
            milkChart = milk.FindByName<SfChart>("FeedingMilkGraph1");
            AssertShows(session, milkChart, 0, nursings, Day);
            AssertShows(session, milkChart, 1, bottles, Day);
            session.Click(milk, "Daily");
            Assert.Equal(nursings.Sum(r => r.Amount), AssertShows(session, milkChart, 0, nursings, Week).Values.Sum());
            Assert.Equal(bottles.Sum(r => r.Amount), AssertShows(session, milkChart, 1, bottles, Week).Values.Sum());
            session.Tap(session.Find<Image>(milk, i => Source(i) == "icon_cross1.png"));
            session.WaitFor<FeedingGraphsPage>();

            session.Do(() => graphs.OnTapSolidGraphCommand.Execute(null));
            StackedColumnChart solid = session.WaitFor<StackedColumnChart>();
            SfChart solidChart = solid.FindByName<SfChart>("StackedGraph1");
            // The solid chart's series order is Veggie, Meat, Fruit, Other, not the upload order.
            string[] kinds = { "Veggie", "Meat", "Fruit", "Other" };
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(kinds[i], session.Read(() => solidChart.Series[i].Label));
                AssertShows(session, solidChart, i, solids.Where(r => r.Kind == kinds[i]).Select(r => (r.At, r.Amount)), Day);
            }
            session.Click(solid, "Daily");
            for (int i = 0; i < 4; i++)
            {
                var ofKind = solids.Where(r => r.Kind == kinds[i]).Select(r => (r.At, r.Amount)).ToList();
                Assert.Equal(ofKind.Sum(r => r.Amount), AssertShows(session, solidChart, i, ofKind, Week).Values.Sum());
            }
            Assert.Equal("Ounces", session.Read(() => solid.FindByName<ChartAxisTitle>("LeftAxis").Text));
            Assert.Empty(Phone.PhonePlatform.Errors);
        }

        [Fact]
        public async Task BathAndDiaperChartsCountTheStoredRecords()
        {
            await using var session = await AppSession.StartAsync();
            HomePage home = Home(session, out string baby);
            DateTime today = DateTime.Today;
            // First day of the previous month; its first 25 days each get one bath at 8:00.
            DateTime lastMonth = new DateTime(today.Year, today.Month, 1).AddMonths(-1);
            // Four recent baths fall at 19:00, two of them today, so today's daily point is 2.
            var baths = Records(today, 19, (0, 1), (0, 1), (2, 1), (9, 1))
                .Concat(Enumerable.Range(0, 25).Select(d => (At: lastMonth.AddDays(d).AddHours(8), Amount: 1.0))).ToList();
            Upload(session, "bathtimerange", new BathDTO { Baths = baths.Select(r => Event<BathTime>(baby, r.At, r.At.AddMinutes(15))).ToList() });
            var diapers = new[] { (0, true, false), (0, false, true), (0, true, true), (1, true, false), (1, true, false), (5, false, true), (12, true, true) }
                .Select(r => (At: today.AddDays(-r.Item1).AddHours(6), Pee: r.Item2, Poop: r.Item3)).ToList();
            Upload(session, "diaperrange", new DiaperDTO { Diapers = diapers.Select(r => Event<Diaper>(baby, r.At, r.At, d => { d.Pee = r.Pee; d.Poop = r.Poop; })).ToList() });

            StackedColumnChart page = OpenChart<StackedColumnChart>(session, home, "b_bathing.png");
            SfChart chart = page.FindByName<SfChart>("StackedGraph1");
            NumericalAxis axis = page.FindByName<NumericalAxis>("YAxis");
            Assert.Equal("Baths", session.Read(() => chart.Series[0].Label));
            AssertShows(session, chart, 0, baths, Day);
            session.Click(page, "Daily");
            AssertShows(session, chart, 0, baths, Week);
            session.Click(page, "Weekly");
            // The busiest month's count, at least the 25 baths of last month.
            double most = AssertShows(session, chart, 0, baths, Month).Values.Max();
            // The monthly view shows all months together, so its points total every bath: 4 + 25 =
            // 29.
            Assert.Equal(baths.Sum(r => r.Amount), Points(session, chart, 0).Values.Sum());
            // The interval is chosen for the axis top, as in every other view: 25 baths + 5 -> 10.
            Assert.Equal(most + 5, session.Read(() => axis.Maximum));
            Assert.Equal(10, session.Read(() => axis.Interval));
            session.Tap(session.Find<Image>(page, i => Source(i) == "icon_cross1.png"));
            home = session.WaitFor<HomePage>();

            page = OpenChart<StackedColumnChart>(session, home, "b_diaper.png");
            chart = page.FindByName<SfChart>("StackedGraph1");
            // Each diaper counts 1 in Pee, Poop or both. Today gives 2 of each, and the day before
            // adds 2 Pee.
            var pees = diapers.Where(r => r.Pee).Select(r => (r.At, 1.0)).ToList();
            var poops = diapers.Where(r => r.Poop).Select(r => (r.At, 1.0)).ToList();
            Assert.Equal(new[] { "Pee", "Poop" }, session.Read(() => chart.Series.Take(2).Select(x => x.Label).ToArray()));
            AssertShows(session, chart, 0, pees, Day);
            AssertShows(session, chart, 1, poops, Day);
            // The previous week is checked too, where the older diapers fall.
            session.Click(page.FindByName<Button>("ButtonPrevious"));
            AssertShows(session, chart, 0, pees, Day);
            AssertShows(session, chart, 1, poops, Day);
            Assert.Equal("Number of diapers", session.Read(() => page.FindByName<ChartAxisTitle>("LeftAxis").Text));
            Assert.Empty(Phone.PhonePlatform.Errors);
        }

        [Fact]
        public async Task SharingAChartMailsItAsAPdf()
        {
            await using var session = await AppSession.StartAsync();
            HomePage home = Home(session, out string baby);
            DateTime start = DateTime.Today.AddHours(1);
            // One 40-minute sleep gives the chart something to draw.
            Upload(session, "SleepTimeRange", new SleepDTO { Sleeps = new[] { Event<SleepTime>(baby, start, start.AddMinutes(40)) } });

            // A wrong address is refused and the share page stays open for another try.
            Page chart = OpenChart<LineChart>(session, home, "b_sleep.png");
            // With sent left at 0, Share waits for no mail, and that already holds.
            Share(session, chart, "grandma@example");
            Assert.Equal("That email doesn't look right. Please try again.", session.Alerts.Last().Message);
            Assert.IsType<Popup>(Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Single());
            // Retried on the popup that stayed open. The spaces are trimmed, as the stored
            // addresses below show, and the first mail arrives.
            Share(session, Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Single(), " grandma@example.com ", sent: 1);

            session.Tap(session.Find<Image>(chart, i => Source(i) == "icon_cross1.png"));
            home = session.WaitFor<HomePage>();
            chart = OpenChart<StackedColumnChart>(session, home, "b_bathing.png");
            Share(session, chart, "Tio.Pablo@Example.org", sent: 2);
            session.Tap(session.Find<Image>(chart, i => Source(i) == "icon_cross1.png"));
            home = session.WaitFor<HomePage>();
            OpenChart<FeedingGraphsPage>(session, home, "b_feeding.png");
            session.Do(() => session.ViewModel<FeedingGraphsPageViewModel>().OnTapMilkGraphCommand.Execute(null));
            Share(session, session.WaitFor<FeedingMilkGraph>(), "Aunt@Example.com", sent: 3);

            // The three mails, one per chart, in send order.
            Assert.Equal(new[] { "grandma@example.com", "Tio.Pablo@Example.org", "Aunt@Example.com" }, session.Server.Store.Mails.Select(m => m.To));
            foreach (var mail in session.Server.Store.Mails)
            {
                Assert.Equal("Leo's chart from Ana Diaz", mail.Subject);
                // Latin1 maps each byte to one char, so the binary PDF can be searched as text. It
                // must start with the %PDF header and hold an image object.
                string pdf = System.Text.Encoding.Latin1.GetString(mail.Attachments.Single().Content);
                Assert.StartsWith("%PDF", pdf);
                Assert.Matches(@"/Subtype\s*/Image", pdf);
            }
            // Every successful send closed its popup.
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.PopupStack);
            Assert.Empty(Phone.PhonePlatform.Errors);
        }

        [Fact]
        public void WeekKeysEndSaturdaysAndTheFirstWeekWithRecords()
        {
            // Only the date helpers are called, so the view model gets null services.
            var vm = new LineChartViewModel(new Prism.Navigation.PageNavigationService(null), null);

            // A Saturday gives the key from the Sunday six days before to itself, even when the
            // week spans a year end.
            Assert.Equal("3/8 - 3/14", vm.GenerateWeeksKey(new DateTime(2026, 3, 14)));
            Assert.Equal("12/27 - 1/2", vm.GenerateWeeksKey(new DateTime(2027, 1, 2)));

            // The result is the Saturday ending the given day's week, with the time of day kept. A
            // Sunday moves forward six days and a Saturday stays.
            Assert.Equal(new DateTime(2026, 3, 14, 9, 30, 0), vm.CalculateEndSaturday(new DateTime(2026, 3, 11, 9, 30, 0)));
            Assert.Equal(new DateTime(2026, 3, 14), vm.CalculateEndSaturday(new DateTime(2026, 3, 8)));
            Assert.Equal(new DateTime(2026, 3, 14), vm.CalculateEndSaturday(new DateTime(2026, 3, 14)));

            // The earliest record's Saturday, and it only ever moves earlier.
            vm.FirstSaturdayWithValue = DateTime.Now.Date;
            // The older record, late on a Tuesday, sets the Saturday; the record three days ago is
            // later and does not.
            vm.GetFirstDateFromList(new List<GraphDTO> { Item(DateTime.Now.AddDays(-3)), Item(new DateTime(2026, 3, 10, 22, 0, 0)) });
            Assert.Equal(new DateTime(2026, 3, 14), vm.FirstSaturdayWithValue.Date);
            vm.GetFirstDateFromList(new List<GraphDTO> { Item(DateTime.Now) });
            Assert.Equal(new DateTime(2026, 3, 14), vm.FirstSaturdayWithValue.Date);
            // With no records it is the current week's Saturday.
            vm.FirstSaturdayWithValue = DateTime.Now.Date;
            vm.GetFirstDateFromList(new List<GraphDTO>());
            Assert.Equal(vm.CalculateEndSaturday(DateTime.Now.Date), vm.FirstSaturdayWithValue.Date);

            // The typed form takes only records of those kinds.
            vm.GetFirstDateFromList(new List<GraphDTO> { Item(new DateTime(2026, 3, 2), TypeOfDTO.Poop), Item(new DateTime(2026, 3, 10), TypeOfDTO.Pee) }, TypeOfDTO.Pee);
            Assert.Equal(new DateTime(2026, 3, 14), vm.FirstSaturdayWithValue.Date);
        }

        /// <summary>
        /// Date and End are equal, and the types list is empty when none are given.
        /// </summary>
        private static GraphDTO Item(DateTime date, params TypeOfDTO[] types) =>
            new GraphDTO { Date = date, End = date, TypeofDTO = types.ToList() };

        /// <summary>
        /// Signs in, adds a baby and opens Home for it.
        /// </summary>
        private static HomePage Home(AppSession session, out string baby)
        {
            session.SignIn();
            baby = session.AddBaby("Leo");
            return session.ChooseBaby(baby);
        }

        private static T Event<T>(string baby, DateTime start, DateTime end, Action<T> set = null) where T : Event, new()
        {
            // Times are built in local time and converted to UTC, and the signed-in user owns
            // every record.
            var e = new T { Start = start.ToUniversalTime(), End = end.ToUniversalTime(), UserId = UserManager.UserObject.Id, BabyProfileId = baby };
            set?.Invoke(e);
            return e;
        }

        /// <summary>
        /// Records at the given hour of days before today, with their amounts.
        /// </summary>
        private static List<(DateTime At, double Amount)> Records(DateTime today, int hour, params (int DaysAgo, double Amount)[] records) =>
            records.Select(r => (today.AddDays(-r.DaysAgo).AddHours(hour), r.Amount)).ToList();

        /// <summary>
        /// Posts records through a range upload path, as SyncManager does.
        /// </summary>
        private static void Upload(AppSession session, string table, object range) =>
            Assert.NotNull(session.Cloud.InvokeApiAsync("/tables/" + table, range, HttpMethod.Post).Result);

        /// <summary>
        /// The activity's button on Home, then its submenu's "Graph".
        /// </summary>
        private static T OpenChart<T>(AppSession session, HomePage home, string activity) where T : Page
        {
            // The activity's image opens its submenu on Home, whose graph button opens the chart
            // page of type T.
            session.Tap(session.Find<Image>(home, i => Source(i) == activity));
            session.Tap(session.Find<Image>(home, i => Source(i) == "A_button_graph.png"));
            return session.WaitFor<T>();
        }

        /// <summary>
        /// The toolbar's share icon (when root is the chart page), then the address and Send on
        /// the share page; waits until the server has recorded that many mails.
        /// </summary>
        private static void Share(AppSession session, Page root, string email, int sent = 0)
        {
            // A popup passed in is the share page left open after a refused address, so the share
            // icon is not tapped again.
            if (!(root is Popup))
            {
                session.Tap(session.Find<Image>(root, i => Source(i) == "Button_Share.png"));
                root = Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.OfType<Popup>().Single();
            }
            session.Do(() => session.Find<Entry>(root).Text = email);
            session.Click(root, "Send");
            // sent is the running total of mails on the server, not the count from this call.
            Assert.True(Phone.PhonePlatform.WaitUntil(() => session.Server.Store.Mails.Count == sent, TimeSpan.FromSeconds(30)));
        }

        /// <summary>
        /// Null for images not loaded from a file.
        /// </summary>
        private static string Source(Image image) => (image.Source as FileImageSource)?.File;

        private static bool Enabled(AppSession session, Page page, string name) => session.Read(() => page.FindByName<Button>(name).IsEnabled);

        /// <summary>
        /// ToDictionary throws if two points share a name.
        /// </summary>
        private static Dictionary<string, double> Points(AppSession session, SfChart chart, int series) =>
            session.Read(() => ((IEnumerable<ChartDataModel>)chart.Series[series].ItemsSource).ToDictionary(p => p.Name, p => p.Value));

        /// <summary>
        /// Each shown point is the sum of the records whose key is its name; returns the points.
        /// </summary>
        private static Dictionary<string, double> AssertShows(AppSession session, SfChart chart, int series, IEnumerable<(DateTime At, double Amount)> records, Func<DateTime, string> key)
        {
            Dictionary<string, double> shown = Points(session, chart, series);
            Assert.NotEmpty(shown);
            foreach (var point in shown)
            {
                // A sum over no records is 0, so a shown point with no matching records must be
                // zero; records with no shown point are not checked.
                Assert.Equal(records.Where(r => key(r.At) == point.Key).Sum(r => r.Amount), point.Value);
            }
            return shown;
        }

        /// <summary>
        /// DayOfWeek counts Sunday as 0, so a Sunday moves 6 days and a Saturday stays.
        /// </summary>
        private static DateTime Saturday(DateTime d) => d.Date.AddDays(6 - (int)d.DayOfWeek);

        private static string Day(DateTime d) => $"{d.Month}/{d.Day}";

        /// <summary>
        /// Sunday to Saturday, in the same form as the week keys tested above, e.g. "3/8 - 3/14".
        /// </summary>
        private static string Week(DateTime d) => Day(Saturday(d).AddDays(-6)) + " - " + Day(Saturday(d));

        /// <summary>
        /// Month then full year, e.g. "3/2026".
        /// </summary>
        private static string Month(DateTime d) => $"{d.Month}/{d.Year}";
    }
}
