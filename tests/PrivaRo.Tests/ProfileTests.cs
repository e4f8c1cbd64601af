/*
 * Exercises the baby profile pages through AppSession: creating a profile with validation and a
 * photo, editing and deleting it as its admin, a caregiver leaving a profile, and the contact-me
 * flag. Tests drive view models and taps on the current page and then check the server store, the
 * shared lists in Utils and UserManager, and the local user table. The Menu helper taps a slide
 * menu item and is shared with other tests through internal access.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using Rg.Plugins.Popup.Services;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Forms;
using Xunit;

namespace PrivaRo.Tests
{
    public class ProfileTests
    {
        [Fact]
        public async Task CreatingAProfileValidatesPostsItWithItsPhotoAndOpensHome()
        {
            await using var session = await AppSession.StartAsync();
            ProfileOptions options = session.SignIn();
            // The tappable image with no ClassId on the options page, whose handler opens the
            // profile form.
            Image tile = session.Find<Image>(options, i => i.ClassId == null && i.GestureRecognizers.Count > 0);
            session.Do(() => options.OnLoadBabyProfile(tile, EventArgs.Empty));
            Profile page = session.WaitFor<Profile>();
            var vm = session.ViewModel<ProfileViewModel>();
            // The birthday picker allows dates up to tomorrow.
            Assert.Equal(DateTime.Today.AddDays(1), session.Read(() => page.FindByName<DatePicker>("BirthDay").MaximumDate.Date));

            // A blank name, a non-numeric length and an empty weight produce one alert, with one
            // message per line.
            session.Do(() => { vm.BabyName = " "; vm.Length = "long"; vm.Weight = ""; vm.SaveCommand.Execute(null); });
            Assert.Equal("Information:", session.Alerts.Last().Title);
            Assert.Equal(new[] { "Please insert the Baby Name.", "Please insert a valid Length.", "Please insert a valid Weight." },
                session.Alerts.Last().Message.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            Assert.Empty(session.Server.Store.BabyProfiles);

            // An 800 by 600 picture written into the app's data folder and offered through
            // PRIVARO_PHOTO for the upload.
            string photo = Path.Combine(session.DataFolder, "camera.png");
            using (var image = new SixLabors.ImageSharp.Image<Rgba32>(800, 600))
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, photo);
            Environment.SetEnvironmentVariable("PRIVARO_PHOTO", photo);
            // The tap target is the parent of the circle image.
            session.Tap((View)page.FindByName<View>("circleImageBaby").Parent);
            session.Click(session.Read(() => PopupNavigation.PopupStack.Last()), "Upload");
            // Cleared straight after the upload so later steps do not read the file.
            Environment.SetEnvironmentVariable("PRIVARO_PHOTO", null);
            session.Do(() =>
            {
                vm.RelationshipSelectedIndex = 1;
                vm.BabyName = "Mia";
                vm.BirthDay = DateTime.Today.AddDays(-20);
                vm.GenderSelectedIndex = 1;
                vm.Length = "20.5";
                vm.Weight = "8";
                vm.ZipCode = "60201";
                vm.SaveCommand.Execute(null);
            });

            InformationPage information = session.WaitFor<InformationPage>();
            var stored = session.Server.Store.BabyProfiles.Single();
            // The length and weight strings are stored as numbers: 20.5 and 8.0.
            Assert.Equal(("Mia", 20.5, 8.0, "60201", ".png"), (stored.BabyName, stored.Length, stored.Weight, stored.Zipcode, stored.ImageType));
            // Relationship index 1 in the form is stored with relationship type id 2.
            Assert.Equal("2", session.Server.Store.Relationships.Single().RelationshipTypeId);
            Assert.Equal(new[] { "Mia", "New profile" }, Utils.BabyProfiles.Select(b => b.BabyName));
            // The current profile object is the same instance as the first entry of the list, not
            // a copy.
            Assert.Same(UserManager.BabyProfileObject, Utils.BabyProfiles[0]);
            using (var saved = SixLabors.ImageSharp.Image.Load(UserManager.BabyProfileObject.Picture))
                Assert.Equal(350, saved.Width);

            // The button text includes its spaces, since the button is found by exact text.
            session.Click(information, " Get Started ");
            session.WaitFor<HomePage>();
            Assert.Equal("Mia", session.Read(() => HomePageViewModel.actualHomeViewModel.ToolbarBabyName));
            Assert.Empty(Phone.PhonePlatform.Errors);
        }

        [Fact]
        public async Task EditingAProfileSavesOnLeavingAndTheAdminCanDeleteIt()
        {
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            string id = session.AddBaby("Leo");
            session.ChooseBaby(id);

            Menu(session, "Edit profile");
            session.WaitFor<Profile>();
            var vm = session.ViewModel<ProfileViewModel>();
            // The form shows the name, the relationship type is locked, and the delete button
            // shows for this user.
            Assert.Equal(("Leo", false, true), (vm.BabyName, vm.IsEnableRelationshipTypes, vm.DeleteProfileIsVisible));
            // Leaving with the left button asks about unsaved changes. The answer is Yes, so the
            // changes are posted before home opens.
            session.Do(() => { vm.BabyName = "Leon"; vm.Weight = "9.5"; vm.ButtonLeftCommand.Execute(null); });

            session.WaitFor<HomePage>();
            Assert.Contains(session.Alerts, a => a.Title == "Unsaved changes" && a.Answer == "Yes");
            Assert.Equal(("Leon", 9.5), (session.Server.Store.BabyProfiles.Single().BabyName, session.Server.Store.BabyProfiles.Single().Weight));
            Assert.Equal("Leon", session.Read(() => HomePageViewModel.actualHomeViewModel.ToolbarBabyName));

            Menu(session, "Edit profile");
            session.WaitFor<Profile>();
            // Deleting asks Are you sure, and after a Yes both the profile and its relationships
            // leave the server.
            session.Do(() => session.ViewModel<ProfileViewModel>().DeleteDataCommand.Execute(null));

            session.WaitFor<ProfileOptions>();
            Assert.Contains(session.Alerts, a => a.Title == "Are you sure?" && a.Answer == "Yes");
            Assert.Empty(session.Server.Store.BabyProfiles);
            Assert.Empty(session.Server.Store.Relationships);
            // Only the placeholder entry is left, and it has no Id.
            Assert.Null(Utils.BabyProfiles.Single().Id);
            Assert.Empty(Phone.PhonePlatform.Errors);
        }

        [Fact]
        public async Task ACaregiverSeesTheProfileDetailAndLeavesIt()
        {
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            // Added with the Nanny relationship, so Edit profile opens the read-only detail page
            // instead of the form.
            string id = session.AddBaby("Ada", "Nanny");
            session.ChooseBaby(id);

            Menu(session, "Edit profile");
            ProfileDetail detail = session.WaitFor<ProfileDetail>();
            var vm = session.ViewModel<ProfileDetailViewModel>();
            Assert.Equal(("Ada", "baby.jpg"), (vm.BabyName, vm.ImageUri));

            // With the session gone the unlink fails: the loading page closes and the error shows.
            await session.Cloud.LogoutAsync();
            session.Do(() => vm.DeleteDataCommand.Execute(null));
            Assert.Equal("Error", session.Alerts.Last().Title);
            Assert.Empty(session.Read(() => PopupNavigation.PopupStack));
            Assert.Same(detail, session.Page);
            // Signs back in with a fresh token so the second unlink can succeed.
            await session.Cloud.LoginAsync((await App.PCA.AcquireTokenAsync(Locations.Scopes, App.UiParent)).IdToken);

            session.Do(() => vm.DeleteDataCommand.Execute(null));

            session.WaitFor<ProfileOptions>();
            Assert.Contains(session.Alerts, a => a.Message == "You will be desvinculated from the profile" && a.Answer == "Yes");
            // The unlink removes only the relationship, and the profile stays on the server.
            Assert.Equal("Ada", session.Server.Store.BabyProfiles.Single().BabyName);
            Assert.Empty(session.Server.Store.Relationships);
            Assert.Null(Utils.BabyProfiles.Single().Id);
        }

        [Fact]
        public async Task ContactMeFlipsOnTheServerAndInTheLocalTable()
        {
            await using var session = await AppSession.StartAsync();
            ProfileOptions options = session.SignIn();
            // The contact-me button reads No and is enabled.
            Button button = session.Find<Button>(options, b => b.Text == "No");
            Assert.True(session.Read(() => button.IsEnabled));

            session.Click(button);

            Assert.Contains(session.Alerts, a => a.Title == "Confirm" && a.Answer == "Yes");
            // After the confirm, the button reads Yes and changes colour.
            Assert.Equal(("Yes", Color.FromHex("#5c2d91")), session.Read(() => (button.Text, button.BackgroundColor)));
            Assert.True(session.Server.Store.Users.Single().ContactMe);
            // The flag is written to the local user table as well as to the server.
            Assert.True(App.unitOfWork.UserRepository.GetAllAsync().Result.Single().ContactMe);

            session.ChooseBaby(session.AddBaby("Leo"));
            Menu(session, "Choose a baby");
            options = session.WaitFor<ProfileOptions>();
            // Coming back to the options page from the menu, the button still reads Yes.
            Assert.NotNull(session.Find<Button>(options, b => b.Text == "Yes"));
        }

        /// <summary>
        /// Taps an item of the slide menu.
        /// </summary>
        internal static void Menu(AppSession session, string text)
        {
            // Casts the main page to SlideMenu, so it only works once a baby has been chosen and
            // home shows the menu.
            var menu = session.Read(() => (SlideMenu)Application.Current.MainPage);
            session.Tap(session.Find<Label>(menu, l => l.Text == text));
        }
    }
}
