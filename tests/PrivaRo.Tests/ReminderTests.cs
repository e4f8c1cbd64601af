/*
 * Drives the reminder screens end to end through an AppSession. Each test signs in, adds and
 * chooses a baby, and then either sets a reminder on the Reminders page or posts schedules
 * straight to the /tables/Schedule API with Post. It then compares the server's stored schedules,
 * and the Home view model's reminder box and message map, with what the pages show. Rows keys each
 * listed time by schedule id, so the assertions can match every posted id to its shown text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Phone;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using Xamarin.Forms;
using Xunit;

namespace PrivaRo.Tests
{
    public class ReminderTests
    {
        [Fact]
        public async Task ScheduledReminderIsPostedForTodayAndHomesBoxAnnouncesItWhenDue()
        {
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            string babyId = session.AddBaby("Leo");
            HomePage home = session.ChooseBaby(babyId);
            Reminders page = OpenReminders(session, home, "b_sleep.png");
            // Ten minutes from now, cut to whole minutes so it matches what the time picker holds
            // and the stored origin it is compared with.
            TimeSpan at = Minutes(DateTime.Now.AddMinutes(10).TimeOfDay);

            // With the frequency cleared, "Set" must refuse: the alert asks for a frequency and
            // the server stays without a schedule.
            session.Do(() => session.Find<Picker>(page).SelectedIndex = -1);
            session.Click(page, "Set");
            Assert.Equal("Select a frequency", session.Alerts.Last().Message);
            Assert.Empty(session.Server.Store.Schedules);

            session.Do(() =>
            {
                session.Find<TimePicker>(page).Time = at;
                session.Find<Picker>(page).SelectedItem = "Daily";
            });
            session.Click(page, "Set");

            var stored = session.Server.Store.Schedules.Single();
            // "Daily" chosen on the page reached from the sleep button is stored as event type "1"
            // and frequency "1" for the chosen baby.
            Assert.Equal((babyId, "1", "1"), (stored.BabyProfileId, stored.EventTypeId, stored.FrequencyId));
            // The origin is today's date at the picked time, sent as UTC.
            Assert.Equal(DateTime.Today.Add(at).ToUniversalTime(), stored.OriginDate);
            Assert.Same(page, session.Page);

            // The toolbar's left command leaves the Reminders page, and Home's view model is then
            // asked to reload its reminder tip.
            session.Do(() => ((RemindersViewModel)page.BindingContext).ButtonLeftCommand.Execute(null));
            var homeModel = session.ViewModel<HomePageViewModel>();
            session.Do(() => homeModel.LoadRemindersTipAsync());
            // The box fills asynchronously, so the test polls up to ten seconds for the alert
            // before reading its text and color.
            Assert.True(PhonePlatform.WaitUntil(() => homeModel.ShowingReminderAlert, TimeSpan.FromSeconds(10)));
            Assert.StartsWith("Your baby is scheduled to sleep in ", session.Read(() => homeModel.ReminderBox));
            Assert.Equal("#5c2d91", session.Read(() => homeModel.BoxColorAlert));
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public async Task ListShowsTheKindsRemindersAndTheTrashDeletesOneAfterTheConfirm()
        {
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            string babyId = session.AddBaby("Leo");
            HomePage home = session.ChooseBaby(babyId);
            Post(session, babyId, "2", "4", DateTime.Now.AddDays(2));
            Post(session, babyId, "1", "1", DateTime.Now.AddDays(2));
            Reminders reminders = OpenReminders(session, home, "b_tummy.png");

            session.Click(reminders, "Reminders List");
            RemindersList page = session.WaitFor<RemindersList>();
            // Opened from the tummy button, the list shows only the event type "2" reminder, whose
            // frequency "4" reads "Once". The daily sleep reminder is absent.
            Assert.Equal(new[] { "Once" }, Texts(session, page).Where(t => t == "Once" || t == "Daily"));

            // The trash is the grid whose tap recognizer carries a Schedule as its command
            // parameter.
            Grid trash = session.Find<Grid>(page, g => g.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.CommandParameter is Schedule));
            // The first confirm is answered No, so both schedules stay. The second tap's confirm
            // deletes the listed one, leaving the event type "1" schedule.
            PhonePlatform.User.Answer("No");
            session.Tap(trash);
            Assert.Equal(2, session.Server.Store.Schedules.Count);
            session.Tap(trash);

            Assert.Equal("1", session.Server.Store.Schedules.Single().EventTypeId);
            Assert.True(session.Read(() => session.Find<Label>(page, l => l.Text?.StartsWith("No records found") == true).IsVisible));
            Assert.Empty(Rows(session, page));
            Assert.Equal("Are you sure you want to delete this reminder?", session.Alerts.Last().Message);
            Assert.Empty(PhonePlatform.Errors);
        }

        /// <summary>
        /// The next time of each frequency: Home's box counts a reminder due within 15 minutes at
        /// its next time from now, and the list shows its time in the frequency's form.
        /// </summary>
        [Fact]
        public async Task EachFrequencyHasItsNextTimeOnHomeAndItsTimeFormInTheList()
        {
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            string babyId = session.AddBaby("Leo");
            HomePage home = session.ChooseBaby(babyId);
            DateTime due = DateTime.Now.AddMinutes(10);
            var cases = new[]
            {
                (frequency: "1", origin: due.AddDays(-3), isDue: true, time: due.ToString("HH:mm")),
                (frequency: "2", origin: due.AddDays(-14), isDue: true, time: due.DayOfWeek + " - " + due.ToString("HH:mm")),
                (frequency: "3", origin: due.AddYears(-1), isDue: true, time: "Day " + due.Day + " - " + due.ToString("HH:mm")),
                (frequency: "4", origin: due.AddDays(-3), isDue: false, time: due.AddDays(-3).ToString()),
                (frequency: "1", origin: due.AddMinutes(10).AddDays(-1), isDue: false, time: due.AddMinutes(10).ToString("HH:mm")),
            };
            // All cases use event type "4", and ids keeps posting order so it lines up with cases.
            // Cases one to three start whole periods before due, so their next time is ten minutes
            // away. The frequency "4" case lies in the past, and the last daily case is twenty
            // minutes away, outside the window.
            var ids = cases.Select(c => Post(session, babyId, "4", c.frequency, c.origin)).ToList();

            var homeModel = session.ViewModel<HomePageViewModel>();
            session.Do(() => homeModel.LoadRemindersTipAsync());
            var messages = session.Read(() => homeModel.ListRemindersMsg.ToDictionary(m => m.Key, m => m.Value));
            // Messages are keyed by schedule id. The minutes read 9 or 10 because time passes
            // between building due and computing the text.
            Assert.Equal(ids.Where((id, i) => cases[i].isDue), messages.Keys);
            Assert.All(messages.Values, m => Assert.Matches("^Your baby is scheduled for a bath in (9|10) minutes.$", m));

            Reminders reminders = OpenReminders(session, home, "b_bathing.png");
            session.Click(reminders, "Reminders List");
            RemindersList page = session.WaitFor<RemindersList>();
            var shown = Rows(session, page);
            // Ids are looked up in posting order, so each row must show its own case's time form.
            Assert.Equal(cases.Select(c => c.time), ids.Select(id => shown[id]));
        }

        /// <summary>
        /// Taps the activity's image on Home, then the schedule button that appears with it, and
        /// waits for the Reminders page.
        /// </summary>
        private static Reminders OpenReminders(AppSession session, HomePage home, string activity)
        {
            session.Tap(session.Find<Image>(home, i => (i.Source as FileImageSource)?.File == activity));
            session.Tap(session.Find<Image>(home, i => (i.Source as FileImageSource)?.File == "A_button_Schedule.png"));
            return session.WaitFor<Reminders>();
        }

        /// <summary>
        /// Posts a schedule for the signed-in user without the pages, blocks on the call, and
        /// returns the response's Id field.
        /// </summary>
        private static string Post(AppSession session, string babyId, string eventTypeId, string frequencyId, DateTime origin)
        {
            var schedule = new Schedule { BabyProfileId = babyId, EventTypeId = eventTypeId, FrequencyId = frequencyId, OriginDate = origin.ToUniversalTime(), UserId = UserManager.UserObject.Id };
            return session.Cloud.InvokeApiAsync("/tables/Schedule", schedule, HttpMethod.Post).Result.Value<string>("Id");
        }

        private static IEnumerable<string> Texts(AppSession session, Element root)
        {
            return session.Read(() => AppSession.Descendants(root).OfType<Label>().Select(l => l.Text).ToList());
        }

        /// <summary>
        /// The list's rows: each reminder's id and the time it shows.
        /// </summary>
        private static Dictionary<string, string> Rows(AppSession session, RemindersList page)
        {
            // Bold labels bound to a Schedule are the rows' time labels. Two such labels for one
            // schedule would make ToDictionary throw.
            return session.Read(() => AppSession.Descendants(page).OfType<Label>()
                .Where(l => l.FontAttributes == FontAttributes.Bold && l.BindingContext is Schedule)
                .ToDictionary(l => ((Schedule)l.BindingContext).Id, l => l.Text));
        }

        /// <summary>
        /// Floors to whole minutes: 14:37:42.5 is 877.7 minutes, floored to 877, giving 14:37:00.
        /// </summary>
        private static TimeSpan Minutes(TimeSpan time) => TimeSpan.FromMinutes(Math.Floor(time.TotalMinutes));
    }
}
