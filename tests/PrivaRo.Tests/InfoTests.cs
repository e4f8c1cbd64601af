/*
 * UI tests for home and its side features: submenus, tip and info popups, the quiz game, contact
 * us, PDF pages and slide-menu links. Each test starts an AppSession against the in-memory server
 * store, signs in and adds a baby through OpenHome, and acts on controls found by image file,
 * label text or StyleId. Popups are read from the popup stack, after WaitForPopup waits for one to
 * appear and lets the session settle. Results are checked against the store (played games, contact
 * messages, mails, documents) and PhonePlatform's record of opened links and shown pages. Every
 * test ends by expecting no platform errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Phone;
using PrivaRo.Infrastructure;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using PrivaRo.Views.LoadingPopUpPages;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xunit;

namespace PrivaRo.Tests
{
    /// <summary>
    /// Home's menus, the tip of the day, the game, the PDF pages, contact us and the slide menu.
    /// </summary>
    public class InfoTests
    {
        [Fact]
        public async Task HomeSubmenusTipOfTheDayAndTheShieldsInfo()
        {
            await using var session = await AppSession.StartAsync();
            // A single tip is drawn again each time a page asks for one.
            session.Server.Store.Reference.Tips.RemoveRange(1, session.Server.Store.Reference.Tips.Count - 1);
            HomePage home = OpenHome(session);
            Image add = Image(session, home, "A_button_add.png");
            Image schedule = Image(session, home, "A_button_Schedule.png");

            // Tapping the sleep image shows the Add submenu, and tapping it again hides it.
            session.Tap(Image(session, home, "b_sleep.png"));
            Assert.True(Shown(session, add));
            Assert.True(session.Read(() => schedule.IsEnabled && Image(session, home, "A_button_graph.png").IsEnabled));
            session.Tap(Image(session, home, "b_sleep.png"));
            Assert.False(Shown(session, add));

            session.Tap(Image(session, home, "b_diaper.png"));
            Assert.True(Shown(session, add));
            // The diaper submenu shows Add but disables Schedule, unlike the sleep submenu.
            Assert.False(session.Read(() => schedule.IsEnabled));

            session.Tap(Image(session, home, "Icon_Tip.png"));
            var tip = (TipDayPopUp)WaitForPopup(session);
            string tipText = session.Read(() => tip.FindByName<Label>("tipExplanation").Text);
            // The popup's text must match a stored tip description, and only one tip remains.
            Assert.Contains(session.Server.Store.Reference.Tips, t => t.TipDescription == tipText);
            session.Do(() => PopupNavigation.PopAllAsync());

            // The home view model's right icon command opens the info popup checked below.
            session.Do(() => session.ViewModel<HomePageViewModel>().IconRightCommand.Execute(null));
            Assert.IsType<SolteniaInfoPopUp>(WaitForPopup(session));
            session.Do(() => PopupNavigation.PopAllAsync());
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public async Task GameTellsRightOrWrongPostsEachAnswerAndOpensItsLink()
        {
            await using var session = await AppSession.StartAsync();
            HomePage home = OpenHome(session);

            session.Tap(Image(session, home, "Button_Game.png"));
            var game = (GameViewPopUp)WaitForPopup(session);
            // The question is found by the popup's label text; Single throws if no stored game, or
            // more than one, has that text.
            var question = session.Server.Store.Reference.Games.Single(g => g.Question == session.Read(() => game.FindByName<Label>("gameQuestion").Text));
            Assert.True(Shown(session, game.FindByName<Label>("gameQuestion")));

            // The wrong answer is given first, then the right one, so the server should receive
            // one post of each.
            session.Click(game, question.IsCorrect ? "No" : "Yes");
            Assert.Equal("❌Your answer was incorrect. Try again.", session.Read(() => game.FindByName<Label>("lblResult").Text));
            session.Click(game, question.IsCorrect ? "Yes" : "No");
            Assert.Equal("✅Your answer was correct", session.Read(() => game.FindByName<Label>("lblResult").Text));
            Assert.True(Shown(session, game.FindByName<Label>("gameExplanation")));

            session.Click(game, "Tell me more->");
            Assert.Equal(question.TellMeMore, PhonePlatform.OpenedUris.Last().ToString());
            // Tell me more closes every popup as well as opening the question's link.
            Assert.Empty(session.Read(() => PopupNavigation.PopupStack));
            // Answers post asynchronously, so the test waits for all three before checking their
            // order: wrong, correct, then correct with the link clicked.
            Assert.True(PhonePlatform.WaitUntil(() => session.Server.Store.PlayedGames.Count == 3));
            Assert.Equal(new[] { (false, false), (true, false), (true, true) },
                session.Server.Store.PlayedGames.Select(p => (p.IsAnswerCorrect, p.ClickedOnTellMeMore)));
            Assert.All(session.Server.Store.PlayedGames, p => Assert.Equal(question.Id, p.GameId));
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public async Task ContactUsChecksTheFormAndSendsTheMessage()
        {
            await using var session = await AppSession.StartAsync();
            OpenHome(session);
            TapMenu(session, "Contact us");
            ContactPage page = session.WaitFor<ContactPage>();
            var contact = session.ViewModel<ContactPageViewModel>();
            // The form opens prefilled with the signed-in user's name and email.
            Assert.Equal(("Ana Diaz", "ana@example.com"), session.Read(() => (contact.Name, contact.Email)));

            session.Do(() => contact.Email = "ana@example");
            session.Do(() => contact.SendCommand.Execute(null));
            // With a malformed email, no message and no subject, all three problems go into one
            // alert, one bullet per line.
            Assert.Equal("Information:", session.Alerts.Last().Title);
            Assert.Equal(new[] { "• That email doesn't look right. Please try again.", "• Please write a message.", "• Please select a subject." },
                session.Alerts.Last().Message.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));

            // The subject field opens the subjects popup; the user picks one.
            Entry subject = session.Find<Entry>(page, e => e.StyleId == "subjectPicker");
            // Setting IsFocused from the renderer side stands for the user tapping the field,
            // which is what opens the subjects popup.
            session.Do(() => ((IElementController)subject).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true));
            var subjects = (ContactUsSubjectsPopUp)WaitForPopup(session);
            ListView list = session.Find<ListView>(subjects);
            Assert.Equal(new[] { "Technical issues with app", "Feedback or suggestions regarding app", "Other" }, session.Read(() => list.ItemsSource.Cast<string>().ToArray()));
            // Selecting an item fills the entry and closes the popup.
            session.Do(() => list.SelectedItem = "Other");
            Assert.Equal("Other", session.Read(() => subject.Text));
            Assert.True(PhonePlatform.WaitUntil(() => PopupNavigation.PopupStack.Count == 0));

            session.Do(() => { contact.Email = "ana@example.com"; contact.Message = "Could the app remind me of naps?"; });
            session.Do(() => contact.SendCommand.Execute(null));
            session.WaitFor<HomePage>();
            var sent = session.Server.Store.ContactMessages.Single();
            // "Other", the third subject in the list, is sent as subject id "3".
            Assert.Equal(("3", "Could the app remind me of naps?", "Ana Diaz"), (sent.ContactUsSubjectId, sent.Message, sent.Name));
            // Sending also mails the support address with the chosen subject in the mail subject.
            var mail = session.Server.Store.Mails.Single(m => m.To == "support@privaro.example");
            Assert.Equal("Contact: Other", mail.Subject);
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public async Task SlideMenuOpensItsPagesTheServersDocumentsAndTheAboutLink()
        {
            await using var session = await AppSession.StartAsync();
            OpenHome(session);
            TapMenu(session, "Safe Sleep Tips");
            // The viewer must show the exact bytes of the server's "Information" document.
            Assert.Equal(Document(session, "Information"), ShownPdf(session, session.WaitFor<InformationPage>()));
            session.Do(() => session.ViewModel<InformationPageViewModel>().ButtonLeftCommand.Execute(null));
            // Reopens the slide menu before the next menu tap.
            session.Do(() => SlideMenu._instance.IsPresented = true);
            TapMenu(session, "Read More");
            Assert.Equal(Document(session, "PrivacyStatement"), ShownPdf(session, session.WaitFor<PrivacyStatementPage>()));
            session.Do(() => session.ViewModel<PrivacyStatementViewModel>().ButtonLeftCommand.Execute(null));

            TapMenu(session, "Profile Manager");
            session.WaitFor<ProfileManager>();
            session.Do(() => session.ViewModel<ProfileManagerViewModel>().ButtonLeftCommand.Execute(null));
            session.Do(() => SlideMenu._instance.IsPresented = true);
            // This item is a formatted label, so TapMenu matches it by the start of a span.
            TapMenu(session, "Images are courtesy");
            Assert.Equal("https://safetosleep.nichd.nih.gov/safesleepbasics/risk/reduce", PhonePlatform.OpenedUris.Last().ToString());

            // Milestones: the list, which opens the add page while the baby has none.
            TapMenu(session, "Milestones");
            session.WaitFor<AddMilestonePage>();
            // The list page is the one shown just before the add page, because the list pushed it
            // on opening with no milestones.
            Assert.IsType<MilestonesListPage>(PhonePlatform.ShownPages[PhonePlatform.ShownPages.Count - 2]);
            Assert.Empty(PhonePlatform.Errors);
        }

        private static byte[] Document(AppSession session, string name)
        {
            // Single throws when no stored document has that name, or when more than one does.
            return session.Server.Store.Reference.Documents.Single(d => d.Name == name).Pdf;
        }

        private static byte[] ShownPdf(AppSession session, Page page)
        {
            // The test fails outright when the viewer was given no stream.
            Stream stream = session.Read(() => session.Find<SfPdfViewer>(page).InputFileStream);
            Assert.NotNull(stream);
            var copy = new MemoryStream();
            // CopyTo reads from the stream's current position, so only bytes from there on are
            // compared.
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        /// <summary>
        /// Taps the slide menu's label with that text (or holding a span starting with it).
        /// </summary>
        private static void TapMenu(AppSession session, string text)
        {
            // The search runs inside the slide menu instance only, so labels with the same text
            // elsewhere are ignored.
            Label label = session.Find<Label>(session.Read(() => SlideMenu._instance),
                l => l.Text == text || (l.FormattedText?.Spans.Any(s => s.Text.StartsWith(text)) ?? false));
            // A disabled item fails with its text in the message instead of a silent tap.
            Assert.True(session.Read(() => label.IsEnabled), text + " is disabled");
            session.Tap(label);
        }

        /// <summary>
        /// Home of a new baby of the signed-in user, once the loading popup has closed.
        /// </summary>
        private static HomePage OpenHome(AppSession session)
        {
            session.SignIn();
            // The new baby is chosen right away, so home opens on it.
            return session.ChooseBaby(session.AddBaby("Leo"));
        }

        private static Image Image(AppSession session, Element root, string file)
        {
            // Matches on the file name of a FileImageSource; images with other source types never
            // match.
            return session.Find<Image>(root, i => (i.Source as FileImageSource)?.File == file);
        }

        /// <summary>
        /// Whether the view and every layout holding it are visible.
        /// </summary>
        private static bool Shown(AppSession session, Element view)
        {
            return session.Read(() =>
            {
                // The walk stops at the enclosing Page, so the page's own visibility is never
                // checked; one hidden ancestor is enough to return false.
                for (Element e = view; e != null && !(e is Page); e = e.Parent)
                {
                    if (e is VisualElement v && !v.IsVisible)
                        return false;
                }
                return true;
            });
        }

        private static PopupPage WaitForPopup(AppSession session)
        {
            // The popup can take up to 20 seconds to appear. Idle then lets its contents settle
            // before the topmost entry, the last one in the stack, is returned.
            Assert.True(PhonePlatform.WaitUntil(() => PopupNavigation.PopupStack.Count > 0, TimeSpan.FromSeconds(20)));
            session.Idle();
            return session.Read(() => PopupNavigation.PopupStack.Last());
        }
    }
}
