/*
 * Tests the app with no connection, as the class summary describes. A first online sign-in with a
 * baby stores the user and profiles locally. A restart with CrossConnectivity set to disconnected
 * then signs in from those tables in offline mode. Records saved there are counted through
 * LocalRows, one count per local table. After a restart back online, the next sign-in must upload
 * them and empty the tables. The helpers open an activity's add page from home, switch feeding
 * tabs, and press a page's save button, asserting that no alert appears.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BabyCareApi;
using Phone;
using Plugin.Connectivity;
using PrivaRo.Infrastructure;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace PrivaRo.Tests
{
    /// <summary>
    /// Sign-in without a connection from what the last online sign-in kept, records kept in the
    /// local file, and their upload once back online.
    /// </summary>
    public class OfflineTests
    {
        /// <summary>
        /// The message that online-only features show while offline.
        /// </summary>
        private const string OfflineAlert = "Please check your internet connection and try again to access this functionality.";

        [Fact]
        public async Task OfflineSignInOpensHomeWithTheOnlineItemsOff()
        {
            await using var session = await AppSession.StartAsync();
            string leo = SignInOfflineAfterAnOnlineSignIn(session);
            Assert.True(App.OfflineMode);
            // The kept baby comes first, followed by a placeholder entry named New profile.
            Assert.Equal(new[] { "Leo", "New profile" }, Utils.BabyProfiles.Select(b => b.BabyName));
            Assert.Equal(UserManager.UserObject.Id, session.Server.Store.Users.Single().Id);
            Assert.Contains(Utils.RelationshipTypes, t => t.RelationshipName == "Mother");
            // Tips load in the background, so the test waits until their count matches the
            // server's reference data.
            Assert.True(PhonePlatform.WaitUntil(() => Utils.ListOfTips?.Count == session.Server.Store.Reference.Tips.Count));

            HomePage home = session.ChooseBaby(leo);
            Assert.Equal("Offline mode. You can add your events and then it will sync.", session.ViewModel<HomePageViewModel>().ReminderBox);
            session.Tap(Image(session, home, "b_sleep.png"));
            // With sleep chosen offline, add is enabled but the graph and schedule buttons are
            // not.
            Assert.Equal((true, false, false), session.Read(() => (Image(session, home, "A_button_add.png").IsEnabled,
                Image(session, home, "A_button_graph.png").IsEnabled, Image(session, home, "A_button_Schedule.png").IsEnabled)));
            session.Tap(Image(session, home, "Button_Game.png"));
            // The game gives the offline alert instead of opening its popup.
            Assert.Equal(("Offline mode", OfflineAlert), (session.Alerts.Last().Title, session.Alerts.Last().Message));
            Assert.Empty(session.Read(() => PopupNavigation.PopupStack));

            // The slide menu: online-only items off, privacy and about answer with the alert.
            SlideMenu menu = session.Read(() => SlideMenu._instance);
            foreach (string item in new[] { "Edit profile", "Profile Manager", "Safe Sleep Tips", "Milestones", "Contact us" })
                Assert.False(session.Read(() => session.Find<Label>(menu, l => l.Text == item).IsEnabled), item);
            // Alerts are counted first, so exactly the two alerts from the privacy and about links
            // can be checked.
            int alerts = session.Alerts.Count;
            session.Tap(session.Find<Label>(menu, l => l.FormattedText?.Spans.Any(s => s.Text.StartsWith("Read More")) ?? false));
            session.Tap(session.Find<Label>(menu, l => l.FormattedText?.Spans.Any(s => s.Text.StartsWith("Images are courtesy")) ?? false));
            Assert.Equal(new[] { "Offline mode", "Offline mode" }, session.Alerts.Skip(alerts).Select(a => a.Title));
            Assert.IsType<HomePage>(session.Page);
            // Neither link opened a browser.
            Assert.Empty(PhonePlatform.OpenedUris);
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public async Task RecordsSavedOfflineStayLocalAndTheNextSignInUploadsThem()
        {
            await using var session = await AppSession.StartAsync();
            string leo = SignInOfflineAfterAnOnlineSignIn(session);
            session.ChooseBaby(leo);
            // The start is thirty minutes back, cut to the whole minute. Near midnight that lands
            // on the day before (at 00:10 it gives 23:40 of yesterday), so start falls back to
            // today's midnight and every record stays on today.
            DateTime now = DateTime.Now, start = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(-30);
            if (start.Date != DateTime.Today)
                start = DateTime.Today;
            // Every record starts at from. Those with an end stop ten minutes later.
            TimeSpan from = start.TimeOfDay, to = from.Add(TimeSpan.FromMinutes(10));

            var sleep = Add<SleepTimeViewModel>(session, "b_sleep.png");
            session.Do(() => { sleep.DatePickerStartValue = sleep.DatePickerEndValue = DateTime.Today; sleep.TimePickerStartValue = from; sleep.TimePickerEndValue = to; });
            Set(session, "Set", sleep.ButtonLeftCommand);
            var tummy = Add<TummyTimeViewModel>(session, "b_tummy.png");
            session.Do(() => { tummy.DatePickerStartValue = tummy.DatePickerEndValue = DateTime.Today; tummy.TimePickerStartValue = from; tummy.TimePickerEndValue = to; });
            Set(session, "Set", tummy.ButtonLeftCommand);
            var bath = Add<BathTimeViewModel>(session, "b_bathing.png");
            session.Do(() => { bath.DatePickerStartValue = DateTime.Today; bath.TimePickerStartValue = from; });
            Set(session, "Set", bath.ButtonLeftCommand);
            var diaper = Add<DiaperUseViewModel>(session, "b_diaper.png");
            // The diaper kind is picked with its button before the time is set.
            session.Click(session.Page, "Pee");
            session.Do(() => { diaper.DatePickerValue = DateTime.Today; diaper.TimePickerValue = from; });
            Set(session, "Set", diaper.ButtonLeftCommand);

            var feeding = Add<FeedingPageViewModel>(session, "b_feeding.png");
            // Nursing, bottle and solid are tabs of the feeding page, and Feeding switches between
            // them.
            var nursing = Feeding<NursingPageViewModel>(session, "Nursing");
            session.Click(session.Page, "Left");
            session.Do(() => { nursing.DatePickerStartValue = nursing.DatePickerEndValue = DateTime.Today; nursing.TimePickerStartValue = from; nursing.TimePickerEndValue = to; });
            Set(session, "Set", nursing.ButtonLeftCommand);
            var bottle = Feeding<BottlePageViewModel>(session, "Bottle");
            session.Click(session.Page, "Formula");
            session.Do(() => { bottle.Oz = "4"; bottle.DatePickerStartValue = DateTime.Today; bottle.TimePickerStartValue = from; });
            Set(session, "Set", bottle.ButtonLeftCommand);
            var solid = Feeding<SolidPageViewModel>(session, "Solid");
            session.Click(session.Page, "Veggie");
            session.Do(() => { solid.Oz = "3"; solid.DatePickerStartValue = DateTime.Today; solid.TimePickerStartValue = from; });
            Set(session, "Set", solid.ButtonLeftCommand);
            // Leaves the feeding page once its three tabs are saved.
            session.Do(() => feeding.ButtonLeftCommand.Execute(null));

            // Kept in the local file, one of each kind, and nothing sent.
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1 }, LocalRows());
            // Nothing was sent to the server while offline.
            Assert.Empty(session.Server.Store.Events);

            // Back online: the next sign-in uploads them all and clears the local tables.
            CrossConnectivity.Current.IsConnected = true;
            session.Restart();
            session.SignIn();
            Assert.False(App.OfflineMode);
            // The upload runs in the background, so the test waits up to twenty seconds for seven
            // server events and empty local tables.
            Assert.True(PhonePlatform.WaitUntil(() => session.Server.Store.Events.Count == 7 && LocalRows().Sum() == 0, TimeSpan.FromSeconds(20)));
            // The sorted kinds match every EventKind value, one each, so every table uploaded its
            // row.
            Assert.Equal(Enum.GetValues<EventKind>().OrderBy(k => k), session.Server.Store.Events.Select(e => e.Kind).OrderBy(k => k));
            // Each event is sent for the kept baby, with start converted to UTC.
            Assert.All(session.Server.Store.Events, e => Assert.Equal((leo, start.ToUniversalTime()), (e.BabyProfileId, e.Start)));

            // The history shows them.
            session.ChooseBaby(leo);
            // The sleep add page is opened only to reach its Sleep History button.
            Add<SleepTimeViewModel>(session, "b_sleep.png");
            session.Click(session.Page, "Sleep History");
            EventListPage history = session.WaitFor<EventListPage>();
            ListView listed = session.Read(() => history.FindByName<ListView>("listView"));
            // The history's items are grouped by day, so the groups are flattened and exactly the
            // one sleep record must appear.
            Assert.True(PhonePlatform.WaitUntil(() => listed.ItemsSource?.Cast<System.Collections.IEnumerable>().SelectMany(day => day.Cast<object>()).Count() == 1));
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public async Task OfflineWithNoKeptUserAsksToConnectAndAFailedUploadStays()
        {
            await using var session = await AppSession.StartAsync();
            // Offline before any sign-in, so no user has been kept yet.
            CrossConnectivity.Current.IsConnected = false;
            session.Do(() => ((AgreementViewModel)session.Page.BindingContext).Agree = true);
            session.Click(session.Page, "Continue");
            session.WaitFor<LoginPage>();
            // Logs in straight from the view model, and the app refuses with an alert and stays on
            // the login page.
            session.Do(() => LoginPageViewModel.Instance.Login());
            Assert.Equal(("Could Not Connect", "Please connect to the internet to sign in for the first time."), (session.Alerts.Last().Title, session.Alerts.Last().Message));
            Assert.IsType<LoginPage>(session.Page);

            // Online, but the backend session has ended: the save is kept, its upload fails.
            CrossConnectivity.Current.IsConnected = true;
            session.SignIn();
            session.ChooseBaby(session.AddBaby("Leo"));
            // Logging the cloud client out ends the backend session while the app still thinks it
            // is signed in.
            await session.Cloud.LogoutAsync();
            var bath = Add<BathTimeViewModel>(session, "b_bathing.png");
            session.Do(() => { bath.DatePickerStartValue = DateTime.Today; bath.TimePickerStartValue = DateTime.Today.TimeOfDay; });
            Set(session, "Set", bath.ButtonLeftCommand);
            // Three seconds pass and the local row is still there, because the upload failed and
            // the row was kept.
            Assert.False(PhonePlatform.WaitUntil(() => LocalRows().Sum() == 0, TimeSpan.FromSeconds(3)));
            // The sixth count is the bath table, in the order LocalRows reads them.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 1, 0 }, LocalRows());
            Assert.Empty(session.Server.Store.Events);

            // The next sync (the next sign-in) uploads it.
            session.Restart();
            session.SignIn();
            // Restarting and signing in again runs the sync that uploads the kept bath.
            Assert.True(PhonePlatform.WaitUntil(() => session.Server.Store.Events.Count == 1 && LocalRows().Sum() == 0, TimeSpan.FromSeconds(20)));
            Assert.Equal(EventKind.bath, session.Server.Store.Events.Single().Kind);
            Assert.Empty(PhonePlatform.Errors);
        }

        /// <summary>
        /// Home's activity, then "Add" on its submenu; the view model of the page it opens.
        /// </summary>
        private static T Add<T>(AppSession session, string activity)
        {
            HomePage home = session.WaitFor<HomePage>();
            session.Tap(Image(session, home, activity));
            session.Tap(Image(session, home, "A_button_add.png"));
            // Waits until the page on top is bound to a T, and Idle lets pending work finish
            // before the view model is read.
            Assert.True(PhonePlatform.WaitUntil(() => session.Page.BindingContext is T));
            session.Idle();
            return session.ViewModel<T>();
        }

        private static T Feeding<T>(AppSession session, string button)
        {
            // Clicks the tab's button on the current page and waits, as Add does, for its view
            // model.
            session.Click(session.Page, button);
            Assert.True(PhonePlatform.WaitUntil(() => session.Page.BindingContext is T));
            session.Idle();
            return session.ViewModel<T>();
        }

        /// <summary>
        /// The page's last button with that text (the save under the tab's header), then back.
        /// </summary>
        private static void Set(AppSession session, string text, ICommand back)
        {
            // The alert count must not change, which shows that the save passed validation.
            int alerts = session.Alerts.Count;
            session.Click(session.Read(() => AppSession.Descendants(session.Page).OfType<Button>().Last(b => b.Text == text)));
            Assert.Equal(alerts, session.Alerts.Count);
            // back is the view model's left command, which takes the app off the add page.
            session.Do(() => back.Execute(null));
        }

        private static int[] LocalRows()
        {
            // The counts come in the order sleep, tummy, nursing, bottle, solid, bath, diaper.
            // Result blocks on each read.
            var u = App.unitOfWork;
            return new[]
            {
                u.SleepRepository.GetAllAsync().Result.Count(), u.TummyRepository.GetAllAsync().Result.Count(),
                u.NursingRepository.GetAllAsync().Result.Count(), u.BottleRepository.GetAllAsync().Result.Count(),
                u.SolidRepository.GetAllAsync().Result.Count(), u.BathRepository.GetAllAsync().Result.Count(),
                u.DiaperRepository.GetAllAsync().Result.Count()
            };
        }

        /// <summary>
        /// The first sign-in online with a baby, then a second launch without a connection signed
        /// in from the local tables.
        /// </summary>
        private static string SignInOfflineAfterAnOnlineSignIn(AppSession session)
        {
            session.SignIn();
            string id = session.AddBaby("Leo");
            // Turning the connection off before Restart makes the second sign-in go offline.
            CrossConnectivity.Current.IsConnected = false;
            session.Restart();
            session.SignIn();
            return id;
        }

        private static Image Image(AppSession session, Element root, string file)
        {
            // Finds the image under root whose file source is the given file name.
            return session.Find<Image>(root, i => (i.Source as FileImageSource)?.File == file);
        }
    }
}
