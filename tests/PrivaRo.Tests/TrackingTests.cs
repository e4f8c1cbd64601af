/*
 * Drives the sleep, tummy time, bath and diaper pages end to end, and checks what reaches the
 * server and what the history list shows. Each test starts at Home with a fresh baby, opens a page
 * through Open, and sets moments on the view model with Pick. It then presses a button found by
 * Last or by text, and waits in Synced until the background sync has uploaded the events and
 * emptied the local tables. Lines and Cells walk the history's grouped list in one fixed order,
 * which Tap relies on to find a row's trash from its text. AlertAfter isolates the single alert a
 * "Set" produces, for the rule checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BabyCareApi;
using Phone;
using PrivaRo.Infrastructure;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using Xamarin.Forms;
using Xunit;

namespace PrivaRo.Tests
{
    public class TrackingTests
    {
        [Fact]
        public async Task SleepIsSavedSyncedListedAndDeletedAndTheTimerSavesItsSpan()
        {
            await using var session = await StartAtHomeAsync();
            var page = Open<SleepTimePage>(session, "b_sleep.png");
            var vm = (SleepTimeViewModel)page.BindingContext;
            // The dates are left as the page set them unless the time falls on another day.
            DateTime start = Minute(DateTime.Now.AddHours(-3)), end = start.AddMinutes(90);
            session.Do(() =>
            {
                Pick(start, d => vm.DatePickerStartValue = d, t => vm.TimePickerStartValue = t);
                Pick(end, d => vm.DatePickerEndValue = d, t => vm.TimePickerEndValue = t);
            });
            // Last picks the form's "Set" button rather than the tab header with the same text.
            session.Click(Last(session, page, "Set"));
            EventRow manual = Synced(session, EventKind.sleeptime, 1).Single();
            // The stored span is the picked local times converted to UTC.
            Assert.Equal((start.ToUniversalTime(), end.ToUniversalTime()), (manual.Start, manual.End));

            session.Click(page, "Timer");
            session.Click(page, "Start");
            session.Click(page, "Stop");
            // Stop must turn the button into "Resume" and enable Reset. Reset must clear the
            // chronometer, restore "Start" and disable Save.
            Assert.True(PhonePlatform.WaitUntil(() => vm.ButtonTimerText == "Resume" && vm.EnableReset));
            session.Click(page, "Reset");
            Assert.Equal(("00:00:00", "Start", false), session.Read(() => (vm.Chronometer, vm.ButtonTimerText, vm.EnableSave)));
            session.Click(page, "Start");
            session.Click(page, "Stop");
            Assert.True(PhonePlatform.WaitUntil(() => vm.ButtonTimerText == "Resume"));
            // Resume turns the button back to "Stop", and only the following Stop enables Save.
            session.Click(page, "Resume");
            Assert.Equal("Stop", session.Read(() => vm.ButtonTimerText));
            session.Click(page, "Stop");
            Assert.True(PhonePlatform.WaitUntil(() => vm.EnableSave));
            session.Click(Last(session, page, "Save"));
            // Two sleep events are stored now, and the timed one is the one whose id differs from
            // the manual event.
            EventRow timed = Synced(session, EventKind.sleeptime, 2).Single(e => e.Id != manual.Id);
            // A span under a minute is saved as one minute.
            Assert.Equal(TimeSpan.FromMinutes(1), timed.End - timed.Start);
            Assert.InRange(timed.Start, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            // Saving clears the chronometer and restores the Start button.
            Assert.Equal(("00:00:00", "Start"), session.Read(() => (vm.Chronometer, vm.ButtonTimerText)));

            session.Click(page, "Set");
            var history = OpenHistory(session, page, "Sleep History");
            Assert.Equal("Sleep History", session.Read(() => ((AppMapViewModelBase)history.BindingContext).TitleBar));
            // The manual row as the history shows it. A start at 14:05 reads "02:05 PM, 01h 30m |
            // Inserted by Mother", with the 90 minutes printed as hours and minutes.
            string manualLine = Clock(start) + ", 01h 30m | Inserted by Mother";
            Assert.Contains(manualLine, Lines(session, history));
            // The first cell is the heading of today's group.
            Assert.Equal("Today", Lines(session, history)[0]);

            // Deleting through the trash shows the confirm, then removes the manual event from the
            // server and the list.
            Tap(session, history, manualLine);
            Assert.Equal("Are you sure you want to delete this event?", session.Alerts.Last().Message);
            Assert.Equal(timed.Id, Assert.Single(session.Server.Store.Events).Id);
            Assert.DoesNotContain(manualLine, Lines(session, history));
            // With the manual row gone, index 1 is the timed event's row right after the heading.
            // Deleting it empties the server and shows the empty-list message.
            Tap(session, history, Lines(session, history)[1]);
            Assert.Empty(session.Server.Store.Events);
            Assert.True(session.Read(() => session.Find<Label>(history, l => l.Text == "Please insert an event first.").Parent is VisualElement { IsVisible: true }));
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public async Task TummyTimeIsSavedSyncedAndListedAndTheTimerSavesItsSpan()
        {
            await using var session = await StartAtHomeAsync();
            var page = Open<TummyTimePage>(session, "b_tummy.png");
            var vm = (TummyTimeViewModel)page.BindingContext;
            DateTime start = Minute(DateTime.Now.AddHours(-2)), end = start.AddMinutes(15);
            session.Do(() =>
            {
                Pick(start, d => vm.DatePickerStartValue = d, t => vm.TimePickerStartValue = t);
                Pick(end, d => vm.DatePickerEndValue = d, t => vm.TimePickerEndValue = t);
            });
            session.Click(Last(session, page, "Set"));
            EventRow manual = Synced(session, EventKind.tummytime, 1).Single();
            Assert.Equal((start.ToUniversalTime(), end.ToUniversalTime()), (manual.Start, manual.End));

            session.Click(page, "Timer");
            session.Click(page, "Start");
            session.Click(page, "Stop");
            Assert.True(PhonePlatform.WaitUntil(() => vm.EnableSave));
            session.Click(Last(session, page, "Save"));
            EventRow timed = Synced(session, EventKind.tummytime, 2).Single(e => e.Id != manual.Id);
            // As with sleep, a timer stopped within the minute saves a one-minute span.
            Assert.Equal(TimeSpan.FromMinutes(1), timed.End - timed.Start);

            session.Click(page, "Set");
            var history = OpenHistory(session, page, "Tummy Time History");
            Assert.Contains(Clock(start) + ", 00h 15m | Inserted by Mother", Lines(session, history));
            // Both events, manual and timed, must be listed.
            Assert.Equal(2, Lines(session, history).Count(l => l.EndsWith("Inserted by Mother")));
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public async Task BathIsSavedSyncedAndListed()
        {
            await using var session = await StartAtHomeAsync();
            var page = Open<BathTimePage>(session, "b_bathing.png");
            var vm = (BathTimeViewModel)page.BindingContext;
            DateTime at = Minute(DateTime.Now.AddMinutes(-30));
            session.Do(() => Pick(at, d => vm.DatePickerStartValue = d, t => vm.TimePickerStartValue = t));
            session.Click(page, "Set");
            EventRow bath = Synced(session, EventKind.bath, 1).Single();
            // A bath has one moment, so its start and end are stored equal.
            Assert.Equal((at.ToUniversalTime(), at.ToUniversalTime()), (bath.Start, bath.End));

            var history = OpenHistory(session, page, "Bath History");
            // Without a span, a bath row shows only the clock time.
            Assert.Contains(Clock(at) + " | Inserted by Mother", Lines(session, history));
        }

        [Fact]
        public async Task DiaperIsSavedSyncedAndListed()
        {
            await using var session = await StartAtHomeAsync();
            var page = Open<DiaperUsePage>(session, "b_diaper.png");
            var vm = (DiaperUseViewModel)page.BindingContext;
            DateTime at = Minute(DateTime.Now.AddMinutes(-10));
            // Both buttons are pressed, so the stored event has Pee and Poop set and its row reads
            // "Pee&Poop".
            session.Click(page, "Pee");
            session.Click(page, "Poop");
            session.Do(() => Pick(at, d => vm.DatePickerValue = d, t => vm.TimePickerValue = t));
            session.Click(page, "Set");
            EventRow diaper = Synced(session, EventKind.diaper, 1).Single();
            Assert.Equal((true, true, at.ToUniversalTime()), (diaper.Pee, diaper.Poop, diaper.Start));

            var history = OpenHistory(session, page, "Diaper History");
            Assert.Contains(Clock(at) + ", Pee&Poop | Inserted by Mother", Lines(session, history));
        }

        /// <summary>
        /// The time rules IsValidEventTime applies per kind, each as the alert the page shows after
        /// "Set"; nothing of these is saved.
        /// </summary>
        [Fact]
        public async Task EachKindRefusesTheSpansItsRulesForbid()
        {
            await using var session = await StartAtHomeAsync();
            // Every case is built from one minute-aligned now, so the spans are exact.
            DateTime now = Minute(DateTime.Now);

            var sleep = Open<SleepTimePage>(session, "b_sleep.png");
            var sleepVm = (SleepTimeViewModel)sleep.BindingContext;
            void SetSleep(DateTime s, DateTime e)
            {
                // touchDate is true because the cases cross days, and an earlier case may have
                // left another date in the picker.
                Pick(s, d => sleepVm.DatePickerStartValue = d, t => sleepVm.TimePickerStartValue = t, true);
                Pick(e, d => sleepVm.DatePickerEndValue = d, t => sleepVm.TimePickerEndValue = t, true);
            }
            // Each sleep case breaks one rule: end before start, a 25-hour span, equal times, and
            // an end one hour ahead.
            var sleepCases = new (DateTime Start, DateTime End, string Message)[]
            {
                (now.AddHours(-2), now.AddHours(-3), "The start time must be less than the end time"),
                (now.AddHours(-25), now.AddHours(-1), "Sleep time can not be longer than 24 hours."),
                (now.AddHours(-1), now.AddHours(-1), "Start and end time must be different"),
                (now.AddHours(-1), now.AddHours(1), "Can not insert future times"),
            };
            foreach (var c in sleepCases)
                Assert.Equal(c.Message, AlertAfter(session, () => SetSleep(c.Start, c.End), Last(session, sleep, "Set")));
            // Each page is left through its toolbar's back command, so Home is current for the
            // next Open.
            Back(session, sleepVm.ButtonLeftCommand);

            var tummy = Open<TummyTimePage>(session, "b_tummy.png");
            var tummyVm = (TummyTimeViewModel)tummy.BindingContext;
            void SetTummy(DateTime s, DateTime e)
            {
                Pick(s, d => tummyVm.DatePickerStartValue = d, t => tummyVm.TimePickerStartValue = t, true);
                Pick(e, d => tummyVm.DatePickerEndValue = d, t => tummyVm.TimePickerEndValue = t, true);
            }
            // Tummy cases mirror sleep, with a 21-minute span over the limit and an end ten
            // minutes ahead.
            var tummyCases = new (DateTime Start, DateTime End, string Message)[]
            {
                (now.AddMinutes(-30), now.AddMinutes(-40), "The start time must be less than the end time"),
                (now.AddMinutes(-51), now.AddMinutes(-30), "Tummy time can not be longer than 20 minutes"),
                (now.AddMinutes(-30), now.AddMinutes(-30), "Start and end time must be different"),
                (now.AddMinutes(-5), now.AddMinutes(10), "Can not insert future times"),
            };
            foreach (var c in tummyCases)
                Assert.Equal(c.Message, AlertAfter(session, () => SetTummy(c.Start, c.End), Last(session, tummy, "Set")));
            Back(session, tummyVm.ButtonLeftCommand);

            var bath = Open<BathTimePage>(session, "b_bathing.png");
            var bathVm = (BathTimeViewModel)bath.BindingContext;
            Assert.Equal("Can not insert future times", AlertAfter(session,
                () => Pick(now.AddHours(1), d => bathVm.DatePickerStartValue = d, t => bathVm.TimePickerStartValue = t),
                Last(session, bath, "Set")));
            Back(session, bathVm.ButtonLeftCommand);

            var diaper = Open<DiaperUsePage>(session, "b_diaper.png");
            var diaperVm = (DiaperUseViewModel)diaper.BindingContext;
            // With neither Pee nor Poop chosen the page refuses first. Once Poop is chosen, a
            // future time is refused.
            Assert.Equal("Must select Pee or Poop", AlertAfter(session, () => { }, Last(session, diaper, "Set")));
            session.Click(diaper, "Poop");
            Assert.Equal("Can not insert future times", AlertAfter(session,
                () => Pick(now.AddHours(1), d => diaperVm.DatePickerValue = d, t => diaperVm.TimePickerValue = t),
                Last(session, diaper, "Set")));

            // None of the refused cases may reach the server.
            Assert.Empty(session.Server.Store.Events);
            Assert.Empty(PhonePlatform.Errors);
        }

        // ---- acting as the user ----

        internal static async Task<AppSession> StartAtHomeAsync()
        {
            // The session is returned undisposed, so the caller owns it and disposes it with await
            // using.
            var session = await AppSession.StartAsync();
            session.SignIn();
            session.ChooseBaby(session.AddBaby("Leo"));
            return session;
        }

        /// <summary>
        /// Home: taps the activity's button, then "Add" on the submenu that opens under it.
        /// </summary>
        internal static TPage Open<TPage>(AppSession session, string activityImage) where TPage : Page
        {
            HomePage home = session.WaitFor<HomePage>();
            session.Tap(session.Find<Image>(home, i => (i.Source as FileImageSource)?.File == activityImage));
            session.Tap(session.Find<Image>(home, i => (i.Source as FileImageSource)?.File == "A_button_add.png"));
            return session.WaitFor<TPage>();
        }

        internal static void Back(AppSession session, System.Windows.Input.ICommand toolbarLeft)
        {
            session.Do(() => toolbarLeft.Execute(null));
        }

        /// <summary>
        /// Drops seconds and below and marks the result Local: 09:41:27.3 becomes 09:41:00.
        /// </summary>
        internal static DateTime Minute(DateTime at) => new DateTime(at.Year, at.Month, at.Day, at.Hour, at.Minute, 0, DateTimeKind.Local);

        /// <summary>
        /// The date picker is touched only when the moment is not today (or when asked); the time
        /// picker always.
        /// </summary>
        internal static void Pick(DateTime at, Action<DateTime> date, Action<TimeSpan> time, bool touchDate = false)
        {
            // For 08:15 today with touchDate false, only the time picker gets 08:15. For 08:15
            // yesterday, the date picker first gets yesterday's date.
            if (touchDate || at.Date != DateTime.Today)
                date(at.Date);
            time(at.TimeOfDay);
        }

        /// <summary>
        /// The last button with that text (a tab's "Set" header comes before its "Set" button).
        /// </summary>
        internal static Button Last(AppSession session, Element root, string text)
        {
            // Throws if no button under root has that text.
            return session.Read(() => AppSession.Descendants(root).OfType<Button>().Last(b => b.Text == text));
        }

        internal static string AlertAfter(AppSession session, Action set, Button button)
        {
            // The count taken before acting lets the assertion demand exactly one new alert, whose
            // message is returned.
            int shown = session.Alerts.Count;
            session.Do(set);
            session.Click(button);
            Assert.Equal(shown + 1, session.Alerts.Count);
            return session.Alerts.Last().Message;
        }

        /// <summary>
        /// Waits until the background sync has uploaded that many events of the kind and cleared
        /// the local tables.
        /// </summary>
        internal static List<EventRow> Synced(AppSession session, EventKind kind, int count)
        {
            // Passes once the server holds exactly count events of the kind and all local event
            // tables are empty, polling up to 20 seconds. On failure the message gives the local
            // row count and every alert so far.
            Assert.True(PhonePlatform.WaitUntil(() => session.Server.Store.Events.Count(e => e.Kind == kind) == count
                && LocalRows() == 0, TimeSpan.FromSeconds(20)),
                $"not synced: {LocalRows()} local rows; alerts: {string.Join("; ", session.Alerts.Select(a => a.Message))}");
            return session.Server.Store.Events.Where(e => e.Kind == kind).ToList();
        }

        private static int LocalRows()
        {
            var u = App.unitOfWork;
            // Sums the rows of the seven local event tables, blocking on each query's Result.
            return u.SleepRepository.GetAllAsync("").Result.Count() + u.TummyRepository.GetAllAsync("").Result.Count()
                + u.NursingRepository.GetAllAsync("").Result.Count() + u.BottleRepository.GetAllAsync("").Result.Count()
                + u.SolidRepository.GetAllAsync("").Result.Count() + u.BathRepository.GetAllAsync("").Result.Count()
                + u.DiaperRepository.GetAllAsync("").Result.Count();
        }

        internal static EventListPage OpenHistory(AppSession session, Page page, string button)
        {
            session.Click(page, button);
            return session.WaitFor<EventListPage>();
        }

        /// <summary>
        /// The time as the history shows it: 12-hour clock with AM/PM.
        /// </summary>
        internal static string Clock(DateTime at) => at.ToString("hh:mm ", CultureInfo.InvariantCulture) + at.ToString("tt", CultureInfo.InvariantCulture);

        /// <summary>
        /// The history list's cells as the list view makes them: each day's heading, then each
        /// row's labels joined by " | ".
        /// </summary>
        internal static List<string> Lines(AppSession session, EventListPage page)
        {
            // A cell's text is its labels joined with " | ": a heading yields its single label,
            // and an event row its fields in order.
            return session.Read(() => Cells(page).Select(c => string.Join(" | ",
                AppSession.Descendants(((ViewCell)c).View).OfType<Label>().Select(l => l.Text))).ToList());
        }

        private static IEnumerable<Cell> Cells(EventListPage page)
        {
            // Each group yields its header cell and then its rows, the order that Lines and Tap
            // both depend on.
            var items = ((ITemplatedItemsView<Cell>)page.FindByName<ListView>("listView")).TemplatedItems;
            for (int g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                yield return group.HeaderContent;
                foreach (Cell cell in group)
                    yield return cell;
            }
        }

        /// <summary>
        /// Taps the trash of the row with that text; the confirm is answered Yes.
        /// </summary>
        internal static void Tap(AppSession session, EventListPage page, string line)
        {
            // Reuses the Lines index in Cells because both walk the same order. A missing line
            // gives -1, and ElementAt throws. The trash is the first image in the row with a
            // gesture recognizer.
            int index = Lines(session, page).IndexOf(line);
            View row = session.Read(() => ((ViewCell)Cells(page).ElementAt(index)).View);
            session.Tap(session.Find<Image>(row, i => i.GestureRecognizers.Count > 0));
        }
    }
}
