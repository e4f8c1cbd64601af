/*
 * Exercises the app's start and session flows end to end. The tests cover the first-run agreement
 * and its documents, sign-in and the babies list, choosing a baby for Home and the slide menu,
 * sign-out, and opening every registered page. Each test starts an AppSession, drives the pages
 * through it, and checks the server's store, the app's local repositories and
 * PhonePlatform.Errors, which must stay empty. Back runs a page view model's ButtonLeftCommand
 * found by reflection, so it works for any page whose view model exposes one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using ImageCircle.Forms.Plugin.Abstractions;
using Phone;
using Prism.Navigation;
using PrivaRo.Helpers;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xunit;

namespace PrivaRo.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task FirstRunShowsTheAgreementAndItsDocumentsThenLoginAndTheNextStartOpensLogin()
        {
            await using var session = await AppSession.StartAsync();
            AgreementPage agreement = session.WaitFor<AgreementPage>();
            Button next = session.Find<Button>(agreement, b => b.Text == "Continue");
            // Continue stays disabled until the agreement box is checked.
            Assert.False(session.Read(() => next.IsEnabled));

            foreach (string link in new[] { "Privacy Policy", "Terms and Conditions" })
            {
                session.Tap(session.Find<Label>(agreement, l => l.Text == link));
                Page document = session.Page;
                // Each link opens its own document page, which must hold a stream starting with
                // the PDF header "%PDF" and leave no popup open.
                Assert.IsType(link == "Privacy Policy" ? typeof(PrivacyStatementPage) : typeof(TermsConditionsPage), document);
                Stream pdf = session.Read(() => session.Find<SfPdfViewer>(document).InputFileStream);
                Assert.Equal("%PDF", new StreamReader(pdf).ReadToEnd().Substring(0, 4));
                Assert.Empty(session.Read(() => PopupNavigation.PopupStack));
                Back(session, document);
            }

            session.Do(() => session.Find<CheckBox>(agreement).IsChecked = true);
            Assert.True(session.Read(() => next.IsEnabled));
            session.Click(next);
            session.WaitFor<LoginPage>();
            // Accepting the agreement stores isFirstTime as false in the app's properties.
            Assert.False(session.Read(() => (bool)session.App.Properties["isFirstTime"]));
            Assert.Empty(PhonePlatform.Errors);
            Assert.Empty(session.Server.Store.Errors.Select(e => e.Message + e.StackTrace));

            // Leaving the app sends it to sleep, which keeps its properties (the host does it on Ctrl+C).
            session.Do(() => { session.App.SendSleep(); return session.App.SavePropertiesAsync(); });
            // After the restart the stored flag sends the app straight to Login, without the
            // agreement.
            session.Restart();
            session.WaitFor<LoginPage>();
        }

        [Fact]
        public async Task SignInCreatesTheUserOnceAndListsTheBabiesAndTheNewProfileTile()
        {
            await using var session = await AppSession.StartAsync();
            // With no user given, sign-in ends as cancelled: the page shows the retry message and
            // no user reaches the server.
            AppSession.SetUser(null, null);
            // The agreement is accepted on whatever page is current, by checking its box and
            // pressing Continue.
            session.Do(() => session.Find<CheckBox>(session.Page).IsChecked = true);
            session.Click(session.Page, "Continue");
            LoginPage login = session.WaitFor<LoginPage>();
            session.Click(login, "Sign in");
            Assert.NotNull(session.Find<Label>(login, l => l.Text == "Sign-in was cancelled. Tap Sign in to try again."));
            Assert.Empty(session.Server.Store.Users);

            AppSession.SetUser("Ana Diaz", "ana@example.com");
            session.SignIn();
            string id = session.AddBaby("Leo");
            session.Restart();
            // Signing in again after a restart must reuse the user, so the server holds exactly
            // one.
            ProfileOptions options = session.SignIn();

            Assert.Equal("Ana Diaz", session.Server.Store.Users.Single().UserName);
            SfListView babies = session.Find<SfListView>(options);
            // The list's images carry each baby's id as ClassId. The trailing null is the
            // new-profile tile.
            Assert.Equal(new[] { id, null }, session.Read(() => AppSession.Descendants(babies).OfType<Image>().Select(i => i.ClassId).ToList()));
            Assert.NotNull(session.Find<Label>(options, l => l.Text == "Leo"));
            Assert.Empty(PhonePlatform.Errors);
            Assert.Empty(session.Server.Store.Errors.Select(e => e.Message + e.StackTrace));
        }

        [Fact]
        public async Task ChoosingABabyOpensHomeWithItsNamePhotoAndAgeAndTheMenuFollowsTheRelationship()
        {
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            var leo = new BabyProfile
            {
                BabyName = "Leo",
                DateOfBirth = DateTime.Today.AddDays(-9),
                ImageType = ".jpg",
                ImageStream = new byte[] { 1, 2, 3 },
                Relationships = new List<Relationship> { new Relationship { UserId = UserManager.UserObject.Id, RelationshipTypeId = "1" } }
            };
            // This baby is posted straight to the BabyProfile table, with photo bytes and a
            // relationship of type "1" to the signed-in user. The response body is its id.
            string leoId = session.Cloud.InvokeApiAsync("/tables/BabyProfile", leo, HttpMethod.Post).Result.ToObject<string>();
            // The day before her fourth birthday (a span holding a leap day): 3 years and 11 months.
            string miaId = session.AddBaby("Mia", "Nanny", DateTime.Today.AddYears(-4).AddDays(1));

            HomePage home = session.ChooseBaby(leoId);

            Assert.NotNull(session.Find<Label>(home, l => l.Text == "Leo"));
            // Born nine days ago, the baby's age is expected as "10" with the unit "Days".
            Assert.NotNull(session.Find<Label>(home, l => l.Text == "10"));
            Assert.NotNull(session.Find<Label>(home, l => l.Text == "Days"));
            string photo = session.Read(() => ((FileImageSource)session.Find<CircleImage>(home).Source).File);
            // The photo is written to a file named by the baby id and the posted extension,
            // holding exactly the posted bytes.
            Assert.EndsWith(leoId + ".jpg", photo);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(photo));
            SlideMenu menu = session.Read(() => (SlideMenu)session.App.MainPage);
            // Home's left toolbar command opens the slide menu, which must show the user's name
            // and today's date in long form.
            session.Do(() => session.ViewModel<HomePageViewModel>().ButtonLeftCommand.Execute(null));
            Assert.True(session.Read(() => menu.IsPresented));
            Assert.NotNull(session.Find<Label>(menu, l => l.Text == "Ana Diaz"));
            Assert.NotNull(session.Find<Label>(menu, l => l.Text == DateTime.Now.ToString("MMMM dd, yyyy")));
            Label manager = session.Find<Label>(menu, l => l.Text == "Profile Manager");
            // Under relationship type "1" Profile Manager is enabled at full opacity. For the baby
            // added as "Nanny" it is disabled at 0.2.
            Assert.Equal((true, 1.0), session.Read(() => (manager.IsEnabled, manager.Opacity)));

            // The first Home view model is kept so its timers can be checked after another baby
            // replaces it.
            var leoHome = session.ViewModel<HomePageViewModel>();
            session.Tap(session.Find<Label>(menu, l => l.Text == "Choose a baby"));
            home = session.ChooseBaby(miaId);
            menu = session.Read(() => (SlideMenu)session.App.MainPage);
            manager = session.Find<Label>(menu, l => l.Text == "Profile Manager");
            Assert.Equal((false, 0.2), session.Read(() => (manager.IsEnabled, manager.Opacity)));
            Assert.NotNull(session.Find<Label>(home, l => l.Text == "Mia"));
            // Three years and eleven months give 3 × 12 + 11 = 47 months.
            Assert.Equal(("47", "Months"), session.Read(() => (session.ViewModel<HomePageViewModel>().AgeToDisplay, session.ViewModel<HomePageViewModel>().AgeLabel)));

            // The replaced Home's reminder timers have stopped: its 5-second box is left alone.
            session.Do(() => leoHome.ReminderBox = "left");
            await Task.Delay(TimeSpan.FromSeconds(6));
            Assert.Equal("left", session.Read(() => leoHome.ReminderBox));
            Assert.Empty(PhonePlatform.Errors);
            Assert.Empty(session.Server.Store.Errors.Select(e => e.Message + e.StackTrace));
        }

        [Fact]
        public async Task SignOutAfterTheConfirmEndsTheSessionClearsTheKeptDataAndLeavesOnlyLogin()
        {
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            session.ChooseBaby(session.AddBaby("Leo"));
            Label signOut = session.Find<Label>(session.Read(() => session.App.MainPage), l => l.Text == "Sign out");
            Assert.NotEmpty(App.PCA.Users);
            Assert.NotEmpty(await App.unitOfWork.UserRepository.GetAllAsync());

            // The first sign-out confirm is answered No and Home stays. The second is answered
            // Yes, as the recorded answers show.
            PhonePlatform.User.Answer("No");
            session.Tap(signOut);
            Assert.IsType<HomePage>(session.Page);
            session.Tap(signOut);

            session.WaitFor<LoginPage>();
            Assert.Equal(new[] { "No", "Yes" }, session.Alerts.Where(a => a.Title == "Sign Out").Select(a => a.Answer));
            var root = session.Read(() => (NavigationPage)session.App.MainPage);
            // Sign-out must leave a NavigationPage holding only Login, with no modals. It must
            // also empty the PCA users and the local user and baby tables, and make cloud calls
            // fail as unauthorized.
            Assert.IsType<LoginPage>(session.Read(() => root.Navigation.NavigationStack.Single()));
            Assert.Empty(session.Read(() => root.Navigation.ModalStack));
            Assert.Empty(App.PCA.Users);
            Assert.Empty(await App.unitOfWork.UserRepository.GetAllAsync());
            Assert.Empty(await App.unitOfWork.BabyProfileRepository.GetAllAsync());
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => session.Cloud.InvokeApiAsync("/tables/user", HttpMethod.Get));
            // Signing in again must not add a second user on the server.
            session.SignIn();
            Assert.Single(session.Server.Store.Users);
            Assert.Empty(PhonePlatform.Errors);
            Assert.Empty(session.Server.Store.Errors.Select(e => e.Message + e.StackTrace));
        }

        [Fact]
        public async Task EveryRegisteredPageOpensFromHomeWithoutAnError()
        {
            // Routes for pages that can't open by key alone: the container pages get a path down
            // to their content, and the others a from parameter. Unlisted pages open by their key.
            var routes = new Dictionary<string, string>
            {
                ["NavigationPage"] = "NavigationPage/LoginPage",
                ["SlideMenu"] = "SlideMenu/NavigationPage/HomePage",
                ["InformationPage"] = "InformationPage?from=SlideMenu",
                ["PrivacyStatementPage"] = "PrivacyStatementPage?from=FromHome",
                ["Profile"] = "Profile?from=Profile",
                ["ProfileOptions"] = "ProfileOptions?from=FromHome",
                ["Reminders"] = "Reminders?from=sleeptime",
                ["RemindersList"] = "RemindersList?from=sleeptime",
                ["EventListPage"] = "EventListPage?from=sleeptime",
                ["LineChart"] = "LineChart?from=sleeptime",
                ["StackedColumnChart"] = "StackedColumnChart?from=bath",
            };
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            session.ChooseBaby(session.AddBaby("Leo"));
            var home = session.ViewModel<HomePageViewModel>();
            // Reads Prism's private static page registry by reflection, which maps each registered
            // key to its page type.
            var pages = (Dictionary<string, Type>)typeof(PageNavigationRegistry).GetField("_pages", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            foreach (KeyValuePair<string, Type> page in pages.ToList())
            {
                string route = routes.TryGetValue(page.Key, out string given) ? given : page.Key;
                // Opens the route from Home's navigation service as a modal without animation, the
                // last two arguments of Prism's NavigateAsync.
                session.Do(() => home.NavigationService.NavigateAsync(route, null, true, false));
                // A page may open the next one itself (an empty milestone list opens the add page).
                Assert.True(session.Read(() => session.App.MainPage.Navigation.ModalStack.Any(p => p.GetType() == page.Value)), route + " did not show");
                Assert.True(PhonePlatform.Errors.Count == 0, route + ": " + PhonePlatform.Errors.FirstOrDefault());
                // Popups and then every modal page are closed, so each route starts again from
                // Home, which the final assertion checks.
                session.Do(async () =>
                {
                    await PopupNavigation.PopAllAsync(false);
                    while (session.App.MainPage.Navigation.ModalStack.Count > 0)
                    {
                        await session.App.MainPage.Navigation.PopModalAsync(false);
                    }
                });
            }
            Assert.IsType<HomePage>(session.Page);
            Assert.Empty(session.Server.Store.Errors.Select(e => e.Message + e.StackTrace));
        }

        /// <summary>
        /// The toolbar's back arrow of a page.
        /// </summary>
        private static void Back(AppSession session, Page page)
        {
            // Looks up ButtonLeftCommand by name on the page's view model. A view model without it
            // makes GetProperty return null and the call throw.
            var command = (ICommand)page.BindingContext.GetType().GetProperty("ButtonLeftCommand").GetValue(page.BindingContext);
            session.Do(() => command.Execute(null));
        }
    }
}
