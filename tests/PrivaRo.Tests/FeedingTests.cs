/*
 * End-to-end feeding tests that drive the nursing, bottle and solid pages through an AppSession,
 * then check what reached the server store and what the history page lists. The helpers
 * StartAtHomeAsync, Minute, Pick, Last, Synced, Clock, Lines, OpenHistory, AlertAfter, Back and
 * Open come from TrackingTests through the static import. Each test picks a kind's page from
 * FeedingPage, fills its view model inside session.Do, and clicks a button. It then reads the
 * synced rows and the history lines. The refusal test runs every case in one session, so its final
 * empty-store check covers all the refused saves.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BabyCareApi;
using Phone;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using Xunit;
using static PrivaRo.Tests.TrackingTests;

namespace PrivaRo.Tests
{
    public class FeedingTests
    {
        /// <summary>
        /// Covers both ways nursing is recorded: manual start and end pickers, then the timer. Both
        /// rows end up on the server, and the manual one appears in the history.
        /// </summary>
        [Fact]
        public async Task NursingIsSavedSyncedAndListedAndTheTimerSavesItsSpan()
        {
            await using var session = await StartAtHomeAsync();
            var page = OpenFeeding<NursingPage>(session, "Nursing");
            var vm = (NursingPageViewModel)page.BindingContext;
            // Start is two hours back and the end 72 minutes later, so the end is still 48 minutes
            // in the past and passes the future-time rule.
            DateTime start = Minute(DateTime.Now.AddHours(-2)), end = start.AddMinutes(72);
            // Only Left is chosen, so the saved row must have Left true and Right false.
            session.Click(page, "Left");
            session.Do(() =>
            {
                Pick(start, d => vm.DatePickerStartValue = d, t => vm.TimePickerStartValue = t);
                Pick(end, d => vm.DatePickerEndValue = d, t => vm.TimePickerEndValue = t);
            });
            // Last picks the final "Set" control, because the page has more than one control with
            // that text.
            session.Click(Last(session, page, "Set"));
            EventRow manual = Synced(session, EventKind.nursing, 1).Single();
            // Rows keep UTC times, so the local picker values are converted before they are
            // compared.
            Assert.Equal((start.ToUniversalTime(), end.ToUniversalTime(), true, false), (manual.Start, manual.End, manual.Left, manual.Right));

            session.Click(page, "Timer");
            session.Click(page, "Start");
            session.Click(page, "Stop");
            // Stop changes the button text and enables Reset asynchronously, so the test polls
            // instead of reading at once.
            Assert.True(PhonePlatform.WaitUntil(() => vm.ButtonTimerText == "Resume" && vm.EnableReset));
            session.Click(page, "Reset");
            // Reset must zero the chronometer and put the button back to "Start" before the timer
            // runs again.
            Assert.Equal(("00:00:00", "Start"), session.Read(() => (vm.Chronometer, vm.ButtonTimerText)));
            session.Click(page, "Start");
            session.Click(page, "Stop");
            Assert.True(PhonePlatform.WaitUntil(() => vm.ButtonTimerText == "Resume"));
            session.Click(page, "Resume");
            session.Click(page, "Stop");
            Assert.True(PhonePlatform.WaitUntil(() => vm.EnableSave));
            session.Click(Last(session, page, "Save"));
            // The second nursing row is the timed one, so it is found by excluding the manual
            // row's Id instead of relying on order.
            EventRow timed = Synced(session, EventKind.nursing, 2).Single(e => e.Id != manual.Id);
            // Start, Stop, Resume and Stop run back to back, and the saved event is still expected
            // to span exactly one minute.
            Assert.Equal(TimeSpan.FromMinutes(1), timed.End - timed.Start);

            // Leaves timer mode through the "Set" control before the history is opened.
            session.Click(page, "Set");
            var history = OpenHistory(session, page, "Nursing History");
            // The 72-minute manual span shows as "01h 12m", followed by the chosen side and who
            // inserted it.
            Assert.Contains(Clock(start) + ", 01h 12m , Left | Inserted by Mother", Lines(session, history));
            Assert.Empty(PhonePlatform.Errors);
        }

        /// <summary>
        /// The bottle row must carry Formula true, Breast false, 4.0 as the amount, and the picked
        /// time in UTC.
        /// </summary>
        [Fact]
        public async Task BottleIsSavedSyncedAndListed()
        {
            await using var session = await StartAtHomeAsync();
            var page = OpenFeeding<BottlePage>(session, "Bottle");
            var vm = (BottlePageViewModel)page.BindingContext;
            DateTime at = Minute(DateTime.Now.AddMinutes(-20));
            // Choosing Formula is what sets Formula and leaves Breast false in the stored row.
            session.Click(page, "Formula");
            session.Do(() =>
            {
                vm.Oz = "4";
                Pick(at, d => vm.DatePickerStartValue = d, t => vm.TimePickerStartValue = t);
            });
            session.Click(page, "Set");
            EventRow bottle = Synced(session, EventKind.bottle, 1).Single();
            Assert.Equal((at.ToUniversalTime(), 4.0, true, false), (bottle.Start, bottle.BottleAmount, bottle.Formula, bottle.Breast));

            var history = OpenHistory(session, page, "Bottle History");
            Assert.Contains(Clock(at) + ", Formula 4 oz | Inserted by Mother", Lines(session, history));
        }

        /// <summary>
        /// Same flow as the bottle test for solids: Veggie is chosen with 3 oz, and Fruit must stay
        /// false.
        /// </summary>
        [Fact]
        public async Task SolidIsSavedSyncedAndListed()
        {
            await using var session = await StartAtHomeAsync();
            var page = OpenFeeding<SolidPage>(session, "Solid");
            var vm = (SolidPageViewModel)page.BindingContext;
            DateTime at = Minute(DateTime.Now.AddMinutes(-15));
            session.Click(page, "Veggie");
            session.Do(() =>
            {
                vm.Oz = "3";
                Pick(at, d => vm.DatePickerStartValue = d, t => vm.TimePickerStartValue = t);
            });
            session.Click(page, "Set");
            EventRow solid = Synced(session, EventKind.solid, 1).Single();
            Assert.Equal((at.ToUniversalTime(), 3.0, true, false), (solid.Start, solid.SolidAmount, solid.Veggie, solid.Fruit));

            var history = OpenHistory(session, page, "Solid History");
            Assert.Contains(Clock(at) + ", Veggie 3 oz | Inserted by Mother", Lines(session, history));
        }

        /// <summary>
        /// What each feeding page refuses, as the alert it shows; nothing of these is saved.
        /// </summary>
        [Fact]
        public async Task FeedingPagesRefuseMissingChoicesAndBadTimes()
        {
            // Times are cut to the minute so that picker values and the expected messages line up.
            await using var session = await StartAtHomeAsync();
            DateTime now = Minute(DateTime.Now);

            var nursing = OpenFeeding<NursingPage>(session, "Nursing");
            var nursingVm = (NursingPageViewModel)nursing.BindingContext;
            void SetNursing(DateTime s, DateTime e)
            {
                Pick(s, d => nursingVm.DatePickerStartValue = d, t => nursingVm.TimePickerStartValue = t, true);
                Pick(e, d => nursingVm.DatePickerEndValue = d, t => nursingVm.TimePickerEndValue = t, true);
            }
            // The same Set control is reused for every nursing case, and each case only changes
            // the pickers.
            var set = Last(session, nursing, "Set");
            // With no side chosen, the side check fires first, even though the times are
            // untouched.
            Assert.Equal("Set left or right", AlertAfter(session, () => { }, set));
            session.Click(nursing, "Right");
            // Pickers left as the page opened them: start and end are the same minute.
            Assert.Equal("Start and end time must be different", AlertAfter(session, () => { }, set));
            // The second case spans exactly 24 hours (from −25 h to −1 h), and it still gets the
            // over-24-hours message. The third case ends 20 minutes in the future.
            var nursingCases = new (DateTime Start, DateTime End, string Message)[]
            {
                (now.AddHours(-1), now.AddHours(-2), "The start time must be less than the end time"),
                (now.AddHours(-25), now.AddHours(-1), "Nursing time can not be longer than 24 hours."),
                (now.AddMinutes(-10), now.AddMinutes(20), "Can not insert future times"),
            };
            foreach (var c in nursingCases)
                Assert.Equal(c.Message, AlertAfter(session, () => SetNursing(c.Start, c.End), set));
            // Going back leaves FeedingPage current, so the next OpenFeeding reuses it instead of
            // returning to home.
            Back(session, nursingVm.ButtonLeftCommand);

            var bottle = OpenFeeding<BottlePage>(session, "Bottle");
            var bottleVm = (BottlePageViewModel)bottle.BindingContext;
            // An amount without a breast or formula choice is refused with the choice message
            // first.
            Assert.Equal("Set breast or formula", AlertAfter(session, () => bottleVm.Oz = "4", Last(session, bottle, "Set")));
            session.Click(bottle, "Breast");
            // Once Breast is chosen, an empty amount is the next thing refused.
            Assert.Equal("Set the amount in Oz", AlertAfter(session, () => bottleVm.Oz = "", Last(session, bottle, "Set")));
            Assert.Equal("Can not insert future times", AlertAfter(session, () =>
            {
                bottleVm.Oz = "4";
                // One hour ahead of now is refused as a future time, even with a valid amount and
                // type.
                Pick(now.AddHours(1), d => bottleVm.DatePickerStartValue = d, t => bottleVm.TimePickerStartValue = t, true);
            }, Last(session, bottle, "Set")));
            Back(session, bottleVm.ButtonLeftCommand);

            var solid = OpenFeeding<SolidPage>(session, "Solid");
            var solidVm = (SolidPageViewModel)solid.BindingContext;
            // Solids follow the bottle's order: the missing type is refused first, then the empty
            // amount.
            Assert.Equal("Set fruit, veggie, meat or other", AlertAfter(session, () => solidVm.Oz = "2", Last(session, solid, "Set")));
            session.Click(solid, "Meat");
            Assert.Equal("Set the amount in Oz", AlertAfter(session, () => solidVm.Oz = "", Last(session, solid, "Set")));

            // None of the refused attempts in this session may have stored an event.
            Assert.Empty(session.Server.Store.Events);
            Assert.Empty(PhonePlatform.Errors);
        }

        /// <summary>
        /// Home's feeding submenu "Add" opens FeedingPage; its button opens the kind's page.
        /// </summary>
        private static TPage OpenFeeding<TPage>(AppSession session, string button) where TPage : Xamarin.Forms.Page
        {
            // Reuses FeedingPage when it is already the current page, as it is after Back;
            // otherwise it opens it from home through its image.
            FeedingPage feeding = session.Page as FeedingPage ?? Open<FeedingPage>(session, "b_feeding.png");
            session.Click(feeding, button);
            return session.WaitFor<TPage>();
        }
    }
}
