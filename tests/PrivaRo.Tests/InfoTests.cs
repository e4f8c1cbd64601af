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
        public async Task HomeSubmenusTipShieldAndBurger()
        {
            await using var session = await AppSession.StartAsync();
            HomePage home = OpenHome(session);
            Image add = Image(session, home, "A_button_add.png");
            Image schedule = Image(session, home, "A_button_Schedule.png");

            session.Tap(Image(session, home, "b_sleep.png"));
            Assert.True(Shown(session, add));
            Assert.True(session.Read(() => schedule.IsEnabled && Image(session, home, "A_button_graph.png").IsEnabled));
            session.Tap(Image(session, home, "b_sleep.png"));
            Assert.False(Shown(session, add));

            session.Tap(Image(session, home, "b_diaper.png"));
            Assert.True(Shown(session, add));
            Assert.False(session.Read(() => schedule.IsEnabled));

            session.Tap(Image(session, home, "Icon_Tip.png"));
            var tip = (TipDayPopUp)WaitForPopup(session);
            string tipText = session.Read(() => tip.FindByName<Label>("tipExplanation").Text);
            Assert.Contains(session.Server.Store.Reference.Tips, t => t.TipDescription == tipText);
            session.Do(() => PopupNavigation.PopAllAsync());

            session.Do(() => session.ViewModel<HomePageViewModel>().IconRightCommand.Execute(null));
            Assert.IsType<SolteniaInfoPopUp>(WaitForPopup(session));
            session.Do(() => PopupNavigation.PopAllAsync());

            session.Do(() => session.ViewModel<HomePageViewModel>().ButtonLeftCommand.Execute(null));
            Assert.True(session.Read(() => SlideMenu._instance.IsPresented));
            Assert.Empty(PhonePlatform.Errors);
        }

        /// <summary>
        /// Home of a new baby of the signed-in user, once the loading popup has closed.
        /// </summary>
        private static HomePage OpenHome(AppSession session)
        {
            session.SignIn();
            HomePage home = session.ChooseBaby(session.AddBaby("Leo"));
            Assert.True(PhonePlatform.WaitUntil(() => PopupNavigation.PopupStack.Count == 0, TimeSpan.FromSeconds(20)));
            session.Idle();
            return home;
        }

        private static Image Image(AppSession session, Element root, string file)
        {
            return session.Find<Image>(root, i => (i.Source as FileImageSource)?.File == file);
        }

        /// <summary>
        /// Whether the view and every layout holding it are visible.
        /// </summary>
        private static bool Shown(AppSession session, Element view)
        {
            return session.Read(() =>
            {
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
            Assert.True(PhonePlatform.WaitUntil(() => PopupNavigation.PopupStack.Count > 0, TimeSpan.FromSeconds(20)));
            session.Idle();
            return session.Read(() => PopupNavigation.PopupStack.Last());
        }
    }
}
