using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BabyCareApi;
using Phone;
using PrivaRo.Abstractions;
using PrivaRo.Helpers;
using PrivaRo.Infrastructure;
using PrivaRo.Host;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using PrivaRo.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace PrivaRo.Tests
{
    /// <summary>
    /// The backend stand-in started in-process and the app started through the host's own start
    /// code, with a fresh data folder; the test then acts as the user.
    /// </summary>
    public sealed class AppSession : IAsyncDisposable
    {
        public RunningServer Server { get; private set; }
        public string DataFolder { get; private set; }
        public App App { get; private set; }

        public static async Task<AppSession> StartAsync(string userName = "Ana Diaz", string email = "ana@example.com")
        {
            var session = new AppSession
            {
                Server = await BabyCareApi.Server.StartAsync("http://127.0.0.1:0"),
                DataFolder = Path.Combine(Path.GetTempPath(), "privaro-test-" + Guid.NewGuid().ToString("N"))
            };
            Environment.SetEnvironmentVariable("PRIVARO_API_URL", session.Server.BaseUrl);
            Environment.SetEnvironmentVariable("PRIVARO_DATA", session.DataFolder);
            SetUser(userName, email);
            Plugin.Connectivity.CrossConnectivity.Current.IsConnected = true;
            session.Restart();
            return session;
        }

        public static void SetUser(string userName, string email)
        {
            Environment.SetEnvironmentVariable("PRIVARO_USER_NAME", userName);
            Environment.SetEnvironmentVariable("PRIVARO_USER_EMAIL", email);
        }

        /// <summary>
        /// Starts the app again on the same data folder, as a second launch of the host does.
        /// </summary>
        public void Restart()
        {
            PhonePlatform.Log = null;
            if (App != null)
            {
                PhonePlatform.Run(() => PopupNavigation.PopAllAsync(false));
            }
            App = AppHost.Start();
            Idle();
        }

        public ICloudService Cloud => ServiceLocator.Get<ICloudService>();

        public Page Page => PhonePlatform.CurrentPage;

        public T ViewModel<T>() => (T)PhonePlatform.Run(() => PhonePlatform.CurrentPage.BindingContext);

        public IReadOnlyList<ShownDialog> Alerts => PhonePlatform.User.Shown;

        public void Idle() => Assert.True(PhonePlatform.WaitIdle(TimeSpan.FromSeconds(60)), "the app did not settle");

        public TPage WaitFor<TPage>() where TPage : Page
        {
            Assert.True(PhonePlatform.WaitUntil(() => PhonePlatform.CurrentPage is TPage, TimeSpan.FromSeconds(60)),
                "expected " + typeof(TPage).Name + " but the user sees " + PhonePlatform.CurrentPage?.GetType().Name);
            Idle();
            return (TPage)PhonePlatform.CurrentPage;
        }

        /// <summary>
        /// Runs what a user does on the main thread, then waits until the app settles.
        /// </summary>
        public void Do(Action action)
        {
            PhonePlatform.Run(action);
            Idle();
        }

        public void Do(Func<Task> action)
        {
            PhonePlatform.RunAsync(action).Wait();
            Idle();
        }

        public T Read<T>(Func<T> read) => PhonePlatform.Run(read);

        /// <summary>
        /// The elements of a page or popup, in the order they are laid out.
        /// </summary>
        public static IEnumerable<Element> Descendants(Element root)
        {
            foreach (Element child in ((IElementController)root).LogicalChildren)
            {
                yield return child;
                foreach (Element grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }

        public T Find<T>(Element root, Func<T, bool> match = null) where T : Element
        {
            return Read(() => Descendants(root).OfType<T>().FirstOrDefault(x => match == null || match(x)));
        }

        /// <summary>
        /// A tap on a view with a tap gesture.
        /// </summary>
        public void Tap(View view)
        {
            Do(() =>
            {
                foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    tap.SendTapped(view);
                }
            });
        }

        public void Click(Button button) => Do(() => button.SendClicked());

        public void Click(Element root, string text) => Click(Find<Button>(root, b => b.Text == text));

        /// <summary>
        /// First run's agreement, then sign-in, until ProfileOptions shows.
        /// </summary>
        public ProfileOptions SignIn()
        {
            if (Page is AgreementPage)
            {
                Do(() => ((ViewModels.AgreementViewModel)Page.BindingContext).Agree = true);
                Click(Page, "Continue");
            }
            WaitFor<LoginPage>();
            Do(() => LoginPageViewModel.Instance.Login());
            return WaitFor<ProfileOptions>();
        }

        /// <summary>
        /// A baby profile of the signed-in user with the given relationship, posted as the profile
        /// page does, and the profile list refreshed.
        /// </summary>
        public string AddBaby(string name, string relationshipName = "Mother", DateTime? born = null)
        {
            RelationshipType type = Utils.RelationshipTypes.First(t => t.RelationshipName == relationshipName);
            var baby = new BabyProfile
            {
                BabyName = name,
                DateOfBirth = born ?? DateTime.Today.AddMonths(-3),
                Relationships = new List<Relationship> { new Relationship { UserId = UserManager.UserObject.Id, RelationshipTypeId = type.Id } }
            };
            string id = Cloud.InvokeApiAsync("/tables/BabyProfile", baby, HttpMethod.Post).Result.ToObject<string>();
            Do(() => LoginPageViewModel.Instance.RefreshBabyProfilesByUser());
            Do(() => LoginPageViewModel.Instance.NavigateAbsoluteCommand.Execute("NavigationPage/ProfileOptions"));
            WaitFor<ProfileOptions>();
            return id;
        }

        /// <summary>
        /// Taps the baby's tile on ProfileOptions, until Home shows and has closed the loading
        /// page (a few seconds after it shows).
        /// </summary>
        public HomePage ChooseBaby(string id)
        {
            var options = WaitFor<ProfileOptions>();
            Image tile = Find<Image>(options, i => i.ClassId == id);
            Do(() => options.OnLoadBabyProfile(tile, EventArgs.Empty));
            HomePage home = WaitFor<HomePage>();
            Assert.True(PhonePlatform.WaitUntil(() => PopupNavigation.PopupStack.Count == 0, TimeSpan.FromSeconds(20)), "the loading page stayed");
            Idle();
            return home;
        }

        public async ValueTask DisposeAsync()
        {
            PhonePlatform.Run(() => PopupNavigation.PopAllAsync(false));
            PhonePlatform.WaitIdle(TimeSpan.FromSeconds(10));
            await Server.DisposeAsync();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
