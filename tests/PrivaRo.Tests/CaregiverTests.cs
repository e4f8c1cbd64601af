/*
 * Drives the app through AppSession against its test server to check caregiver invitations end to
 * end. The first test has an admin mail invitations and checks the alerts for empty, repeated and
 * malformed addresses, the stored invitations, resend and delete. It then signs in as the invited
 * user and tries codes in turn. The second test accepts an invitation by a scanned code, has the
 * admin remove the new caregiver, and checks the manager's empty list after the baby profile is
 * deleted elsewhere. Each test ends by asserting that PhonePlatform recorded no errors.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Phone;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace PrivaRo.Tests
{
    public class CaregiverTests
    {
        [Fact]
        public async Task AnAdminInvitesByMailAndTheInvitedUserAcceptsByCode()
        {
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            string id = session.AddBaby("Leo");
            session.ChooseBaby(id);
            ProfileTests.Menu(session, "Profile Manager");
            ProfileManager manager = session.WaitFor<ProfileManager>();
            // A new baby has only its creator, so the manager starts with its empty-list label
            // shown.
            Assert.True(session.Read(() => session.Find<Label>(manager, l => l.Text == "There are no profiles").IsVisible));

            session.Click(manager, "Invite");
            InvitePage invite = session.WaitFor<InvitePage>();
            // Of these six, three are refused: the empty one, the second copy of the same address,
            // and the one with no @. The mixed-case address is accepted and stored as typed.
            foreach (string email in new[] { "", "bea@example.com", "bea@example.com", "not-an-email", "Gina.Lopez@Example.net", "dee@example.com" })
            {
                // Picker index 3 is stored as relationship type "4", as checked below; the entry
                // named BabyNameEntry holds the email.
                session.Do(() => { invite.FindByName<Picker>("RelationshipEntry").SelectedIndex = 3; invite.FindByName<Entry>("BabyNameEntry").Text = email; });
                session.Click(invite, "Send");
            }
            // Only alerts with these two titles are compared, in the order the three refusals were
            // made.
            Assert.Equal(new[] { "Please insert the Email.", "There was already sent an invitation to this email, please try another one or resend from Prfiles.", "That email doesn't look right. Please try again." },
                session.Alerts.Where(a => a.Title == "Information:" || a.Title == "Oops ").Select(a => a.Message));
            Assert.Equal(new[] { "bea@example.com", "Gina.Lopez@Example.net", "dee@example.com" }, session.Server.Store.Invitations.Select(i => i.Email));
            Assert.All(session.Server.Store.Invitations, i => Assert.Equal("4", i.RelationshipTypeId));
            Assert.NotNull(session.Find<Label>(invite, l => l.Text == "dee@example.com"));

            // On a row, index 0 is the envelope, which mails the first invitation again; index 1
            // is the trash, which deletes the last one from the server.
            session.Tap(RowTaps(session, invite, "bea@example.com")[0]);
            Assert.Equal("Invitation was sent.", session.Alerts.Last().Message);
            session.Tap(RowTaps(session, invite, "dee@example.com")[1]);
            Assert.Equal(new[] { "bea@example.com", "Gina.Lopez@Example.net" }, session.Server.Store.Invitations.Select(i => i.Email));
            string code = session.Server.Store.Invitations[0].Code, otherCode = session.Server.Store.Invitations[1].Code;
            // The first address got two mails with the same code, from the send and the resend, so
            // a resend keeps the code.
            Assert.Equal(2, session.Server.Store.Mails.Count(m => m.To == "bea@example.com" && m.Body.Contains(code)));
            Assert.Single(session.Server.Store.Mails, m => m.To == "Gina.Lopez@Example.net" && m.Body.Contains(otherCode));

            session.Restart();
            AppSession.SetUser("Bea Ruiz", "bea@example.com");
            session.SignIn();
            // In turn: an unknown code is refused and the first invitation's code assigns the
            // baby. The second invitation's code is for the same baby, so it is refused as already
            // assigned. The first code again is refused as used.
            foreach (string tried in new[] { "000000", code, otherCode, code })
            {
                session.Click(session.WaitFor<ProfileOptions>(), "Accept an invitation");
                session.WaitFor<ProfileInvitation>();
                var vm = session.ViewModel<ProfileInvitationViewModel>();
                session.Do(() => { vm.Code = tried; vm.ValidateCodeCommand.Execute(null); });
                // A refused code leaves the invitation page open, so its left button returns to
                // ProfileOptions before the next try.
                if (session.Page is ProfileInvitation)
                    session.Do(() => vm.ButtonLeftCommand.Execute(null));
            }

            Assert.Equal(new[] { "This is not a valid code or it was already used.", "New baby profile was assigned", "You already have this baby profile assigned", "This is not a valid code or it was already used." },
                session.Alerts.Where(a => a.Title == "Profile Invitation").Select(a => a.Message));
            string bea = session.Server.Store.Users.Single(u => u.Email == "bea@example.com").Id;
            // The accepted invitation's type "4" becomes the new relationship, and that invitation
            // is made inactive.
            Assert.Equal("4", session.Server.Store.Relationships.Single(r => r.UserId == bea && r.BabyProfileId == id).RelationshipTypeId);
            Assert.False(session.Server.Store.Invitations[0].IsActive);
            Assert.NotNull(session.Find<Label>(session.WaitFor<ProfileOptions>(), l => l.Text == "Leo"));
            Assert.Empty(Phone.PhonePlatform.Errors);
        }

        [Fact]
        public async Task TheInvitedUserAcceptsByScanningAndTheAdminRemovesThem()
        {
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            string id = session.AddBaby("Leo");
            // The invitation is posted straight to the server with type "5", skipping the invite
            // page; the admin then signs out.
            var invitation = new Invitation { BabyProfileId = id, UserId = UserManager.UserObject.Id, RelationshipTypeId = "5", IsActive = true, Email = "bea@example.com" };
            await session.Cloud.InvokeApiAsync("/tables/Invitation", invitation, HttpMethod.Post);
            session.ChooseBaby(id);
            ProfileTests.Menu(session, "Sign out");

            AppSession.SetUser("Bea Ruiz", "bea@example.com");
            session.Click(session.SignIn(), "Accept an invitation");
            try
            {
                foreach (var (seen, answer) in new[] { ("12ab", "Invalid QR code, please try again."), (session.Server.Store.Invitations.Single().Code, "New baby profile was assigned") })
                {
                    // CodeSeenByCamera is static and sets what the scanner reads. "12ab" must be
                    // refused and the stored code accepted, each answer awaited up to 30 seconds.
                    ZXingScannerView.CodeSeenByCamera = seen;
                    session.Click(session.WaitFor<ProfileInvitation>(), "Scan Code");
                    Assert.True(PhonePlatform.WaitUntil(() => session.Alerts.Any(a => a.Message == answer), TimeSpan.FromSeconds(30)), answer);
                }
            }
            finally
            {
                // Cleared in finally so a failed step leaves no scanned code for later tests.
                ZXingScannerView.CodeSeenByCamera = null;
            }
            Assert.Equal("New baby profile was assigned", session.Alerts.Last().Message);
            Assert.Equal(new[] { "Leo", "New profile" }, Utils.BabyProfiles.Select(b => b.BabyName));

            session.Restart();
            AppSession.SetUser("Ana Diaz", "ana@example.com");
            session.SignIn();
            session.ChooseBaby(id);
            ProfileTests.Menu(session, "Profile Manager");
            ProfileManager manager = session.WaitFor<ProfileManager>();
            Assert.NotNull(session.Find<Label>(manager, l => l.Text == "Bea Ruiz"));
            // Type "5" is shown as Nanny beside the caregiver's name.
            Assert.NotNull(session.Find<Label>(manager, l => l.Text == "Nanny"));
            // The view whose tap carries a RelationshipsUsers is the caregiver's delete icon. Its
            // confirm alert is answered Yes, leaving only the admin's relationship.
            session.Tap(session.Find<View>(manager, v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.CommandParameter is RelationshipsUsers)));

            Assert.Contains(session.Alerts, a => a.Message == "Are you sure you want to delete this Profile?" && a.Answer == "Yes");
            Assert.Equal(UserManager.UserObject.Id, session.Server.Store.Relationships.Single().UserId);
            Assert.True(session.Read(() => session.Find<Label>(manager, l => l.Text == "There are no profiles").IsVisible));

            // Meanwhile the profile was deleted from another device: the server answers [].
            session.Do(() => session.ViewModel<ProfileManagerViewModel>().ButtonLeftCommand.Execute(null));
            session.WaitFor<HomePage>();
            await session.Cloud.InvokeApiAsync($"/tables/babyprofile/{id}?userId={UserManager.UserObject.Id}", HttpMethod.Delete);
            ProfileTests.Menu(session, "Profile Manager");
            manager = session.WaitFor<ProfileManager>();
            Assert.True(session.Read(() => session.Find<Label>(manager, l => l.Text == "There are no profiles").IsVisible));
            Assert.Empty(Phone.PhonePlatform.Errors);
        }

        /// <summary>
        /// The tappable icons of an invitation's row: the envelope, then the trash.
        /// </summary>
        private static View[] RowTaps(AppSession session, Page page, string email)
        {
            // Matches come in visual-tree order; an address with no row gives an empty array, so
            // indexing it would throw.
            return session.Read(() => AppSession.Descendants(page).OfType<View>()
                .Where(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => (t.CommandParameter as Invitation)?.Email == email))
                .ToArray());
        }
    }
}
