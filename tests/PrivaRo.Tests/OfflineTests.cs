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
        private const string OfflineAlert = "Please check your internet connection and try again to access this functionality.";

        [Fact]
        public async Task OfflineSignInOpensHomeWithTheOnlineItemsOff()
        {
            await using var session = await AppSession.StartAsync();
            string leo = SignInOfflineAfterAnOnlineSignIn(session);
            Assert.True(App.OfflineMode);
            Assert.Equal(new[] { "Leo", "New profile" }, Utils.BabyProfiles.Select(b => b.BabyName));
            Assert.Equal(UserManager.UserObject.Id, session.Server.Store.Users.Single().Id);
            Assert.Contains(Utils.RelationshipTypes, t => t.RelationshipName == "Mother");
            Assert.True(PhonePlatform.WaitUntil(() => Utils.ListOfTips?.Count == session.Server.Store.Reference.Tips.Count));

            HomePage home = session.ChooseBaby(leo);
            Assert.True(PhonePlatform.WaitUntil(() => PopupNavigation.PopupStack.Count == 0, TimeSpan.FromSeconds(20)));
            Assert.Equal("Offline mode. You can add your events and then it will sync.", session.ViewModel<HomePageViewModel>().ReminderBox);
            session.Tap(Image(session, home, "b_sleep.png"));
            Assert.Equal((true, false, false), session.Read(() => (Image(session, home, "A_button_add.png").IsEnabled,
                Image(session, home, "A_button_graph.png").IsEnabled, Image(session, home, "A_button_Schedule.png").IsEnabled)));
            session.Tap(Image(session, home, "Button_Game.png"));
            Assert.Equal(("Offline mode", OfflineAlert), (session.Alerts.Last().Title, session.Alerts.Last().Message));
            Assert.Empty(session.Read(() => PopupNavigation.PopupStack));

            // The slide menu: online-only items off, privacy and about answer with the alert.
            SlideMenu menu = session.Read(() => SlideMenu._instance);
            foreach (string item in new[] { "Edit profile", "Profile Manager", "Safe Sleep Tips", "Milestones", "Contact us" })
                Assert.False(session.Read(() => session.Find<Label>(menu, l => l.Text == item).IsEnabled), item);
            int alerts = session.Alerts.Count;
            session.Tap(session.Find<Label>(menu, l => l.FormattedText?.Spans.Any(s => s.Text.StartsWith("Read More")) ?? false));
            session.Tap(session.Find<Label>(menu, l => l.FormattedText?.Spans.Any(s => s.Text.StartsWith("Images are courtesy")) ?? false));
            Assert.Equal(new[] { "Offline mode", "Offline mode" }, session.Alerts.Skip(alerts).Select(a => a.Title));
            Assert.IsType<HomePage>(session.Page);
            Assert.Empty(PhonePlatform.OpenedUris);
            Assert.Empty(PhonePlatform.Errors);
        }

        /// <summary>
        /// The first sign-in online with a baby, then a second launch without a connection signed
        /// in from the local tables.
        /// </summary>
        private static string SignInOfflineAfterAnOnlineSignIn(AppSession session)
        {
            session.SignIn();
            string id = session.AddBaby("Leo");
            CrossConnectivity.Current.IsConnected = false;
            session.Restart();
            session.SignIn();
            return id;
        }

        private static Image Image(AppSession session, Element root, string file)
        {
            return session.Find<Image>(root, i => (i.Source as FileImageSource)?.File == file);
        }
    }
}
