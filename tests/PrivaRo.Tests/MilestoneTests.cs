/*
 * Drives the running app through AppSession to add, show, edit, delete and email-share a baby's
 * milestones, and checks what reaches the server store and what the list shows. Each test signs
 * in, adds a baby and picks it, then opens Milestones from the main page. Some milestones are
 * posted straight to the server API first, so the list loads them on opening. Photos are small
 * PNGs made in memory. When the app is to pick a photo, the PRIVARO_PHOTO environment variable
 * points at a temp file holding one. PhonePlatform.Errors must stay empty at the end of each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Phone;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using PrivaRo.Views.LoadingPopUpPages;
using Rg.Plugins.Popup.Services;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Forms;
using Xunit;
using Image = Xamarin.Forms.Image;

namespace PrivaRo.Tests
{
    public class MilestoneTests
    {
        [Fact]
        public async Task MilestoneAddedWithACustomTitleAndAPhotoIsPostedAndListed()
        {
            // await using disposes the session when the test ends, even after a failed assertion.
            await using var session = await AppSession.StartAsync();
            SignInWithBaby(session, out string babyId);
            string photo = Path.Combine(Path.GetTempPath(), "privaro-photo-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(photo, Photo());
            // Set before the upload is tapped. The finally block clears it, because environment
            // variables are shared by the whole process.
            Environment.SetEnvironmentVariable("PRIVARO_PHOTO", photo);
            try
            {
                OpenMilestones(session);
                // With none, the list opens the add page itself (unless the list's own push ends
                // after it); the user closes it.
                Assert.True(PhonePlatform.WaitUntil(() => MilestonesListPageViewModel.Instance.NoMilestones));
                // The add page may or may not be on top when the wait ends, so it is closed only
                // when it is.
                if (session.Page is AddMilestonePage opened)
                    session.Do(() => ((AddMilestoneViewModel)opened.BindingContext).ButtonLeftCommand.Execute(null));
                var list = session.WaitFor<MilestonesListPage>();
                Assert.True(session.Find<Label>(list, l => l.Text == "There are no milestones.").IsVisible);

                // Several images may carry Button_Add.png, so the last one in the tree is tapped.
                session.Tap(session.Read(() => AppSession.Descendants(list).OfType<Image>().Last(i => (i.Source as FileImageSource)?.File == "Button_Add.png")));
                var add = session.WaitFor<AddMilestonePage>();
                // Two texts are typed and the last one, empty, stands, so Save below has no title,
                // shows the alert and posts nothing.
                ChooseCustomTitle(session, add, "Rolled over", "");
                session.Click(add, "Save");
                Assert.Equal("Please select a Milestone or enter your Custom entry", session.Alerts.Last().Message);
                Assert.Empty(session.Server.Store.Milestones);

                ChooseCustomTitle(session, add, "Said mama");
                // The photo target is the tappable grid holding a CircleImage. Tapping it opens a
                // popup whose Upload button reads the file named in PRIVARO_PHOTO.
                session.Tap(session.Find<Grid>(add, g => g.GestureRecognizers.Count > 0 && g.Children.Any(c => c is ImageCircle.Forms.Plugin.Abstractions.CircleImage)));
                session.Click(PopupNavigation.PopupStack.Single(), "Upload");
                session.Do(() =>
                {
                    session.Find<Editor>(add).Text = "At grandma's";
                    session.Find<DatePicker>(add).Date = new DateTime(2024, 5, 3);
                });
                session.Click(add, "Save");

                var stored = session.Server.Store.Milestones.Single();
                // One tuple compares the title, its title type id, the description and the baby in
                // a single assertion.
                Assert.Equal(("Said mama", "10", "At grandma's", babyId), (stored.Title, stored.MilestoneTitleTypeId, stored.Description, stored.BabyProfileId));
                using (var resized = SixLabors.ImageSharp.Image.Load(stored.ImageStream))
                {
                    // The 40 by 30 picture from Photo is stored at 350 by 350, whatever the shape
                    // of the source.
                    Assert.Equal((350, 350), (resized.Width, resized.Height));
                }
                list = session.WaitFor<MilestonesListPage>();
                View card = Cards(session, list).Single();
                Assert.Contains("Said mama", Texts(session, card));
                Assert.Contains("05/03/2024", Texts(session, card));
                string shown = session.Read(() => ((FileImageSource)session.Find<ImageCircle.Forms.Plugin.Abstractions.CircleImage>(card).Source).File);
                // The card's image file holds exactly the bytes the server stored.
                Assert.Equal(stored.ImageStream, File.ReadAllBytes(shown));
                Assert.Empty(PhonePlatform.Errors);
            }
            finally
            {
                // Cleared and deleted here so a failure above cannot leave the variable or the
                // file for the next test.
                Environment.SetEnvironmentVariable("PRIVARO_PHOTO", null);
                File.Delete(photo);
            }
        }

        [Fact]
        public async Task TappedMilestoneIsShownAndItsEditKeepsTheStoredPhoto()
        {
            await using var session = await AppSession.StartAsync();
            SignInWithBaby(session, out string babyId);
            byte[] picture = Photo();
            // Posted with the server API, so the list shows it without going through the add page.
            Post(session, babyId, "First smile", "1", picture);
            OpenMilestones(session);
            var list = session.WaitFor<MilestonesListPage>();

            // Tapping row 0 opens the MilestoneViewEdit popup, which is the only popup open.
            session.Do(() => session.Find<ListView>(list).NotifyRowTapped(0, null));
            var view = (MilestoneViewEdit)PopupNavigation.PopupStack.Single();
            Assert.Contains("First smile", Texts(session, view));
            session.Click(view, "Edit");
            var edit = session.WaitFor<AddMilestonePage>();
            var model = (AddMilestoneViewModel)edit.BindingContext;
            // Description reads Picked because Post always sends it, and IsUserPic is true because
            // the milestone has a picture.
            Assert.Equal(("Edit a Milestone", "First smile", "Picked", true), session.Read(() => (model.ToolbarTitle, model.SelectedTitle, model.MilestoneDescription, model.IsUserPic)));

            // Focusing the title entry opens the title list popup.
            Focus(session, session.Find<Entry>(edit));
            var titles = (MilestoneTitlePopUp)PopupNavigation.PopupStack.Single();
            session.Do(() =>
            {
                ListView choices = session.Find<ListView>(titles);
                // The row to tap is found by the position of First laugh among the list's items.
                choices.NotifyRowTapped(choices.ItemsSource.Cast<string>().ToList().IndexOf("First laugh"), null);
            });
            session.Do(() => session.Find<Editor>(edit).Text = "Changed");
            session.Click(edit, "Save");

            var stored = session.Server.Store.Milestones.Single();
            // The title type id changes with the title chosen from the list.
            Assert.Equal(("First laugh", "2", "Changed"), (stored.Title, stored.MilestoneTitleTypeId, stored.Description));
            // The edit chose no new photo, so the stored bytes are still the posted picture.
            Assert.Equal(picture, stored.ImageStream);
            Assert.Contains("First laugh", Texts(session, Cards(session, session.WaitFor<MilestonesListPage>()).Single()));
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public async Task MilestoneIsDeletedFromTheEditPageAfterTheConfirm()
        {
            await using var session = await AppSession.StartAsync();
            SignInWithBaby(session, out string babyId);
            Post(session, babyId, "First smile", "1", null);
            OpenMilestones(session);
            var list = session.WaitFor<MilestonesListPage>();
            session.Do(() => session.Find<ListView>(list).NotifyRowTapped(0, null));
            session.Click(PopupNavigation.PopupStack.Single(), "Edit");
            var edit = session.WaitFor<AddMilestonePage>();

            // The first confirm is answered No, and the server still has the milestone. The second
            // Delete removes it, so that answer covered the first prompt only.
            PhonePlatform.User.Answer("No");
            session.Click(edit, "Delete");
            Assert.Single(session.Server.Store.Milestones);
            session.Click(edit, "Delete");

            Assert.Empty(session.Server.Store.Milestones);
            Assert.Equal("Are you sure you want to delete this milestone?", session.Alerts.Last().Message);
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public async Task TickedMilestonesAreSharedByEmail()
        {
            await using var session = await AppSession.StartAsync();
            SignInWithBaby(session, out string babyId);
            Post(session, babyId, "First smile", "1", null);
            Post(session, babyId, "First tooth", "9", Photo());
            OpenMilestones(session);
            var list = session.WaitFor<MilestonesListPage>();
            // Each card's tick is the image in grid column 1, and every tick stays hidden until
            // sharing starts.
            var ticks = Cards(session, list).Select(c => session.Find<Image>(c, i => Grid.GetColumn(i) == 1)).ToList();
            Assert.True(session.Read(() => ticks.All(t => !t.IsVisible)));

            // The share button turns the ticks on, and a Share with nothing ticked only gives the
            // alert.
            session.Tap(session.Find<Image>(list, i => (i.Source as FileImageSource)?.File == "Button_Share.png"));
            Assert.True(session.Read(() => ticks.All(t => t.IsVisible)));
            session.Click(list, "Share");
            Assert.Equal("Select milestones to share", session.Alerts.Last().Message);
            // Row 1 is the second posted milestone, the one with a photo. Its tick turns to
            // circleok.png.
            session.Do(() => session.Find<ListView>(list).NotifyRowTapped(1, null));
            Assert.Equal("circleok.png", session.Read(() => ((FileImageSource)ticks[1].Source).File));
            session.Click(list, "Share");

            var popup = (Popup)PopupNavigation.PopupStack.Single();
            // An address without an at sign is refused with an alert and the popup stays open.
            session.Do(() => session.Find<Entry>(popup).Text = "grandma");
            session.Click(popup, "Send");
            Assert.Equal("That email doesn't look right. Please try again.", session.Alerts.Last().Message);
            // The trailing space here is gone from mail.To below, so the address is trimmed before
            // sending.
            session.Do(() => session.Find<Entry>(popup).Text = "Carlos.Mendez@Example.com ");
            session.Click(popup, "Send");

            var mail = session.Server.Store.Mails.Single();
            Assert.Equal("Carlos.Mendez@Example.com", mail.To);
            // Only the ticked milestone is in the body, and its photo is the single attachment.
            Assert.Contains("First tooth", mail.Body);
            Assert.DoesNotContain("First smile", mail.Body);
            Assert.Single(mail.Attachments);
            // After sending, the popup closes and the ticks are hidden again.
            Assert.Empty(PopupNavigation.PopupStack);
            Assert.True(session.Read(() => ticks.All(t => !t.IsVisible)));
            Assert.Empty(PhonePlatform.Errors);
        }

        private static void SignInWithBaby(AppSession session, out string babyId)
        {
            // Signs in, adds a baby and picks it, so the main page holds the slide menu with
            // Milestones. The new baby's id comes back through babyId.
            session.SignIn();
            babyId = session.AddBaby("Leo");
            session.ChooseBaby(babyId);
        }

        private static void OpenMilestones(AppSession session)
        {
            // Found among the labels of the current main page.
            session.Tap(session.Find<Label>(session.Read(() => Application.Current.MainPage), l => l.Text == "Milestones"));
        }

        /// <summary>
        /// The milestone field opens the title list; the user writes the title (the last text typed
        /// stands) and accepts.
        /// </summary>
        private static void ChooseCustomTitle(AppSession session, AddMilestonePage page, params string[] typed)
        {
            Focus(session, session.Find<Entry>(page));
            var popup = (MilestoneTitlePopUp)PopupNavigation.PopupStack.Single();
            foreach (string text in typed)
            {
                session.Do(() => session.Find<Entry>(popup).Text = text);
            }
            session.Click(popup, "Accept");
            Assert.Empty(PopupNavigation.PopupStack);
        }

        private static void Focus(AppSession session, Entry entry)
        {
            session.Do(() =>
            {
                // The focus is set to false first so that setting it to true is a real change, and
                // the focus handlers run even if the entry already had focus.
                entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            });
        }

        private static void Post(AppSession session, string babyId, string title, string titleTypeId, byte[] picture)
        {
            // ImageType is set only when there is a picture. With null the milestone is posted
            // with no image type.
            var milestone = new Milestone { Title = title, MilestoneTitleTypeId = titleTypeId, Description = "Picked", Date = DateTime.Today, BabyProfileId = babyId, ImageStream = picture, ImageType = picture == null ? null : ".png" };
            // Wait blocks until the post ends, so the milestone exists before the list is opened.
            session.Cloud.InvokeApiAsync("/tables/milestone", milestone, HttpMethod.Post).Wait();
        }

        /// <summary>
        /// The list's cards, as its cells show them.
        /// </summary>
        private static View[] Cards(AppSession session, MilestonesListPage list)
        {
            // The list's templated cells are ViewCells, and each card is the View inside one.
            return session.Read(() => session.Find<ListView>(list).TemplatedItems.Select(c => ((ViewCell)c).View).ToArray());
        }

        private static string[] Texts(AppSession session, Element root)
        {
            // Collects every label text under root, so assertions can look for a value anywhere in
            // a card or popup.
            return session.Read(() => AppSession.Descendants(root).OfType<Label>().Select(l => l.Text).ToArray());
        }

        /// <summary>
        /// A small PNG picture.
        /// </summary>
        private static byte[] Photo()
        {
            // A solid 40 by 30 picture saved as PNG, so its size shows whether the app resized it.
            using (var image = new Image<Rgba32>(40, 30, new Rgba32(200, 120, 40)))
            using (var png = new MemoryStream())
            {
                image.SaveAsPng(png);
                return png.ToArray();
            }
        }
    }
}
