/*
 * Shows a yes/no quiz question from Utils.GameObject in a popup, checks the player's answer and
 * posts each answer or "tell me more" click to the cloud service's playedgame table. On appearing,
 * it waits for the home view model's game-loading task, then asks that view model to fill the
 * popup and swaps the logo for the game window. Only a correct answer sets playedGame; that blocks
 * further answers, and closing the popup then resets it and requests the next game.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using PrivaRo.Abstractions;
using PrivaRo.Helpers;
using PrivaRo.Infrastructure;
using PrivaRo.Models;
using PrivaRo.ViewModels;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameViewPopUp : PopupPage
    {
        /// <summary>
        /// Set true only by a correct answer. While it is true the yes/no buttons do nothing, and
        /// CloseGameButton clears it.
        /// </summary>
        public bool playedGame = false;
        public Task loadingNewGame;

        public ICloudService CloudService => ServiceLocator.Get<ICloudService>();

        public GameViewPopUp()
        {
            InitializeComponent();
            windowGame.IsVisible = false;
            logo.IsVisible = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ContinueWith runs once the loading task ends, whether it succeeded or not, and off
            // the UI thread, so the view changes are marshalled back to the main thread.
            Task.WhenAll(HomePageViewModel.actualHomeViewModel.gameLoading).ContinueWith(t =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HomePageViewModel.actualHomeViewModel.LoadGameOnPopup();
                    logo.IsVisible = false;
                    windowGame.IsVisible = true;
                });
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        // Invoked when the hardware back button is pressed.
        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return base.OnBackButtonPressed();
        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }

        private void YesGameButton(object sender, EventArgs e)
        {
            if (!playedGame)
                ManageGameResult(true);
        }

        private void NoGameButton(object sender, EventArgs e)
        {
            if (!playedGame)
                ManageGameResult(false);
        }

        private async void InfoGameButton(object sender, EventArgs e)
        {
            // The click is recorded before the browser opens and every popup is popped. SaveAnswer
            // is async void, so this save is not awaited.
            SaveTellMeMore();

            Device.OpenUri(GetGameTellMeMoreLink());
            await PopupNavigation.PopAllAsync(true);
        }

        public Uri GetGameTellMeMoreLink()
        {
            return new Uri(Utils.GameObject.TellMeMore);
        }

        private async void CloseGameButton(object sender, EventArgs e)
        {
            // Restoring the logo means the next OnAppearing shows it until the new game has
            // loaded.
            await PopupNavigation.PopAllAsync(true);
            windowGame.IsVisible = false;
            logo.IsVisible = true;
            // A new game is loaded only after a correct answer; after wrong answers the same
            // question stays for the next opening.
            if (playedGame)
            {
                playedGame = false;
                HomePageViewModel.actualHomeViewModel.CallLoadGame();
            }
        }

        private void ManageGameResult(bool answer)
        {
            // Every attempt is saved through IsGameAnswerCorrect. A wrong one leaves playedGame
            // false, so the player can answer again.
            if (IsGameAnswerCorrect(answer))
            {
                lablResultFrame.BackgroundColor = Color.FromHex("#107C10");
                lablResultFrame.IsVisible = true;
                lblResult.Text = "✅Your answer was correct";
                gameExplanation.IsVisible = true;
                playedGame = true;
            }
            else
            {
                lablResultFrame.BackgroundColor = Color.FromHex("#E81123");
                lablResultFrame.IsVisible = true;
                lblResult.Text = "❌Your answer was incorrect. Try again.";
            }
        }

        public bool IsGameAnswerCorrect(bool answer)
        {
            // For example, if the game's IsCorrect is true and the player taps No, this is false;
            // that result is saved and the red frame is shown.
            var isAnswerCorrect = answer == Utils.GameObject.IsCorrect;

            SaveAnswer(isAnswerCorrect);

            return isAnswerCorrect;
        }

        public void SaveTellMeMore()
        {
            // A tell-me-more click is stored with IsAnswerCorrect set to true next to the click
            // flag.
            SaveAnswer(true, true);
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and its failures reach them only
        /// through HandleException below.
        /// </summary>
        private async void SaveAnswer(bool isAnswerCorrect, bool clickedOnTellMeMore = false)
        {
            try
            {
                var playedGameRecord = new PlayedGame
                {
                    IsAnswerCorrect = isAnswerCorrect,
                    ClickedOnTellMeMore = clickedOnTellMeMore,
                    BabyProfileId = UserManager.BabyProfileObject.Id,
                    UserId = UserManager.UserObject.Id,
                    GameId = Utils.GameObject.Id
                };

                var response = await CloudService.InvokeApiAsync("/tables/playedgame", playedGameRecord, HttpMethod.Post);

                // A null response counts as a failed save. The message repeats every field of the
                // record so the failure can be traced.
                if (response == null)
                {
                    throw new Exception($"Not possible to save played game info: IsAnswerCorrect -> {isAnswerCorrect}, ClickedOnTellMeMore -> {clickedOnTellMeMore}, BabyProfileId: {UserManager.BabyProfileObject.Id}, UserId: {UserManager.UserObject.Id}, GameId: {Utils.GameObject.Id}");
                }

            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }
    }
}
