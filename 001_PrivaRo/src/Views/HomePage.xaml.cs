/*
 * Code-behind for a Xamarin.Forms home screen. A row of category buttons (sleep, tummy time,
 * feeding, bathing, diaper) opens and closes a shared MenuPopUp, and the selected category is
 * recorded only by which of the five DownTriangle markers is visible. The graph and share handlers
 * read those markers to choose a Prism navigation target and a "from" parameter, so a category
 * must be selected before either does anything. The tip and game buttons push pop-up pages held by
 * HomePageViewModel.actualHomeViewModel through Rg.Plugins.Popup. The flags AnimationBusy,
 * workingGame and workingTip are set before a handler's first await and cleared after its last, so
 * a repeated tap cannot start the same work twice.
 */
namespace PrivaRo.Views
{
    using ImageCircle.Forms.Plugin.Abstractions;
    using Prism.Navigation;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using PrivaRo.Infrastructure;
    using PrivaRo.ViewModels;
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;

    [XamlFilePath("Views\\HomePage.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Static handle to the page, assigned at the end of the constructor. It holds the most
        /// recently constructed HomePage and stays null until one is built.
        /// </summary>
        public static HomePage Instance;
        /// <summary>
        /// One sixteenth of the screen width, in whole units. For example, a 360-wide screen gives 22.
        /// </summary>
        public double PaddingMenu = App.ScreenWidth / 16;
        public bool playedGame = false;
        private bool bubleOpened;
        /// <summary>
        /// Static, so every HomePage shares it. OnAppearing clears it and OnDisappearing sets it;
        /// AnimateTipBuble only pulses the tip button while it is false.
        /// </summary>
        public static bool FinishedBubleAnimation = false;
        /// <summary>
        /// Shared by the sleep, tummy, feeding and bathing handlers, so a tap on any of them is
        /// ignored until the current menu and triangle animation has finished.
        /// </summary>
        private bool AnimationBusy = false;
        /// <summary>
        /// Guards OnTapButtonGame, so a second tap during the scale animation or the offline alert
        /// is ignored.
        /// </summary>
        private bool workingGame = false;
        private bool workingTip = false;

        public HomePage()
        {
            // Must run first: it loads the XAML, which creates the named elements and sets
            // Content, and InitializeOnTapHideElements reads Content.
            this.InitializeComponent();
            this.SetBackgroundAndBubleAnimationTimer();
            this.InitializeOnTapHideElements();
            this.bubleOpened = false;
            NavigationPage.SetHasNavigationBar(this, false);
            // Publishes this page through the static Instance only after setup has finished.
            Instance = this;
        }

        public static HomePage GetInstance()
        {
            // Returns null if no HomePage has been constructed yet; after several constructions,
            // it returns the latest one.
            return Instance;
        }

        private void InitializeOnTapHideElements()
        {
            // A tap anywhere on the page's root content is forwarded to OnContent with the
            // original sender and arguments.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                this.OnContent(s, e);
            };
            Content.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void SetBackgroundAndBubleAnimationTimer()
        {

            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                return true;
            });
        }

        protected override async void OnAppearing()
        {
            // Reset on every appearance, so the tip button can pulse again after the page comes
            // back into view.
            FinishedBubleAnimation = false;
            this.bubleOpened = false;
            ((HomePageViewModel)this.BindingContext).LoadTipsAsync();
        }

        /// <summary>
        /// Waits the given number of milliseconds, then runs the action once on the context where
        /// the await resumes. For example, 500 runs it about half a second later.
        /// </summary>
        protected async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute();
        }

        protected override async void OnDisappearing()
        {
            // Set before awaiting closePopUps, so AnimateTipBuble will not start a pulse while the
            // pop-ups are closing.
            FinishedBubleAnimation = true;

            await this.closePopUps();
        }

        public async void OnTapButtonGraph(object sender, EventArgs e)
        {
            

            // These are separate ifs, checked in order. The category handlers call hideTriangles
            // before showing a triangle, so normally only one branch runs; with no triangle
            // visible, nothing happens.
            if (this.DownTriangle1.IsVisible == true)
            {
                // The display name is stored in Utils.GraphType before navigating; only the "from"
                // value differs between the two LineChart cases.
                Utils.GraphType = "Sleep time";
                // In Prism's NavigateAsync, the two true arguments request modal navigation and an
                // animated transition. The parameter string parses to key "from" with value
                // "sleeptime".
                await ((HomePageViewModel)BindingContext).NavigationService.NavigateAsync("LineChart", new NavigationParameters("from=sleeptime"), true, true);
            }
            if (this.DownTriangle2.IsVisible == true)
            {
                Utils.GraphType = "Tummy time";
                await ((HomePageViewModel)BindingContext).NavigationService.NavigateAsync("LineChart", new NavigationParameters("from=tummytime"), true, true);
            }
            if (this.DownTriangle3.IsVisible == true)
            {
                Utils.GraphType = "Feeding solids";
                // Feeding goes to its own page with no parameters, unlike the other categories,
                // which share a chart page and pass "from".
                await ((HomePageViewModel)BindingContext).NavigationService.NavigateAsync("FeedingGraphsPage", null, true, true);
            }
            if (this.DownTriangle4.IsVisible == true)
            {
                Utils.GraphType = "Bath time";
                await ((HomePageViewModel)BindingContext).NavigationService.NavigateAsync("StackedColumnChart", new NavigationParameters("from=bath"), true, true);
            }
            if (this.DownTriangle5.IsVisible == true)
            {
                Utils.GraphType = "Diaper use";
                await ((HomePageViewModel)BindingContext).NavigationService.NavigateAsync("StackedColumnChart", new NavigationParameters("from=diaper"), true, true);
            }

        }

        public async void OnTapButtonGame(object sender, EventArgs e)
        {
            if (this.workingGame == false)
            {
                // Set before the first await; each exit path clears it again at the end.
                this.workingGame = true;

                if (App.OfflineMode == false)
                {
                    // shrink buttons
                    await this.buttonGame.ScaleTo(0.9, 50, null);

                    // Pushes the game pop-up instance kept on the current view model, rather than
                    // a new page.
                    await PopupNavigation.PushAsync(HomePageViewModel.actualHomeViewModel.gameViewPopUp);

                    await this.buttonGame.ScaleTo(1.0, 50, null);
                    this.workingGame = false;
                }
                else
                {
                    // DisplayAlert completes only when the user dismisses it, so workingGame stays
                    // true and further taps are ignored until then.
                    await App.Current.MainPage.DisplayAlert("Offline mode", "Please check your internet connection and try again to access this functionality.", "OK");
                }

                this.workingGame = false;
            }
        }

        public async void OnTapButtonTipUp(object sender, EventArgs e)
        {
            if (this.workingTip == false)
            {
                this.workingTip = true;
                // shrink buttons
                await this.buttonTipUp.ScaleTo(0.9, 50, null);

                // Waits for every task in Utils.LoadingTips. The ContinueWith callback may run off
                // the UI thread, so the push is queued to the main thread.
                await Task.WhenAll(Utils.LoadingTips).ContinueWith(t =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The awaited continuation finishes once the push is queued, not once the
                        // pop-up is shown, so the button can return to full size before the tip
                        // pop-up appears.
                        await PopupNavigation.PushAsync(HomePageViewModel.actualHomeViewModel.tipViewPopUp);
                    });

                });

                await this.buttonTipUp.ScaleTo(1.0, 50, null);
                this.workingTip = false;
            }
        }

        private async void AnimateTipBuble()
        {
            // Pulses only when the page has not disappeared, the button is at rest (scale 1, not
            // shrunk by a tap) and bubleOpened is false. Each step takes 100 ms, about 400 ms in
            // all.
            if (FinishedBubleAnimation == false && this.buttonTipUp.Scale == 1 && this.bubleOpened == false)
            {

                await this.buttonTipUp.ScaleTo(1.1, 100);
                await this.buttonTipUp.ScaleTo(1, 100);
                await this.buttonTipUp.ScaleTo(1.1, 100);
                await this.buttonTipUp.ScaleTo(1, 100);
            }

        }

        public async void OnTapButtonShare(object sender, EventArgs e)
        {
            // Same marker-driven choice as OnTapButtonGraph, but every branch goes to "Reminders".
            // When only DownTriangle5 or no triangle is visible, no branch runs.
            if (this.DownTriangle1.IsVisible == true)
            {
                await ((HomePageViewModel)BindingContext).NavigationService.NavigateAsync("Reminders", new NavigationParameters("from=sleeptime"), true, true);
            }
            if (this.DownTriangle2.IsVisible == true)
            {
                await ((HomePageViewModel)BindingContext).NavigationService.NavigateAsync("Reminders", new NavigationParameters("from=tummytime"), true, true);
            }
            if (this.DownTriangle3.IsVisible == true)
            {
                await ((HomePageViewModel)BindingContext).NavigationService.NavigateAsync("Reminders", new NavigationParameters("from=feeding"), true, true);
            }
            if (this.DownTriangle4.IsVisible == true)
            {
                await ((HomePageViewModel)BindingContext).NavigationService.NavigateAsync("Reminders", new NavigationParameters("from=bath"), true, true);
            }
        }

        /// <summary>
        /// A scale of exactly 0.9 marks a selected category button. Every other selected button is
        /// returned to 1; the one named by btnName is left for the caller to toggle. The ScaleTo
        /// calls are not awaited, so they run alongside the caller's animations.
        /// </summary>
        public void BackMenu(string btnName)
        {
            if (this.buttonSleep.Scale == 0.9 && btnName != "buttonSleep")
            {
                this.buttonSleep.ScaleTo(1, 100);
            }
            if (this.buttonTummy.Scale == 0.9 && btnName != "buttonTummy")
            {
                this.buttonTummy.ScaleTo(1, 100);
            }
            if (this.buttonFeeding.Scale == 0.9 && btnName != "buttonFeeding")
            {
                this.buttonFeeding.ScaleTo(1, 100);
            }
            if (this.buttonBathing.Scale == 0.9 && btnName != "buttonBathing")
            {
                this.buttonBathing.ScaleTo(1, 100);
            }
            if (this.buttonDiaper.Scale == 0.9 && btnName != "buttonDiaper")
            {
                this.buttonDiaper.ScaleTo(1, 100);
            }
        }
        /// <summary>
        /// Hides all five markers; the category handlers call this before showing their own marker.
        /// </summary>
        public void hideTriangles()
        {
            this.DownTriangle1.IsVisible = false;
            this.DownTriangle2.IsVisible = false;
            this.DownTriangle3.IsVisible = false;
            this.DownTriangle4.IsVisible = false;
            this.DownTriangle5.IsVisible = false;
        }

        public async void OnTapButtonSleep(object sender, EventArgs args)
        {
            // Selecting a category while another is selected switches the selection: BackMenu
            // restores the old button, and hideTriangles clears its marker.
            if (this.AnimationBusy == false)
            {
                this.AnimationBusy = true;
                // The other category buttons are disabled for the length of the animation.
                this.buttonDiaper.IsEnabled = false;
                this.buttonBathing.IsEnabled = false;
                this.buttonFeeding.IsEnabled = false;
                this.buttonTummy.IsEnabled = false;
                // If buttonSleep itself is disabled, only the busy flag is reset. The other
                // buttons stay disabled until a handler's re-enable step runs.
                if (this.buttonSleep.IsEnabled == true)
                {
                    this.BackMenu("buttonSleep");
                    // A second tap on the selected button deselects it: it grows back to 1, and
                    // its marker and the menu are hidden.
                    if (this.buttonSleep.Scale == 0.9)
                    {
                        await this.buttonSleep.ScaleTo(1, 100, null);
                        this.DownTriangle1.IsVisible = false;
                        this.MenuPopUp.IsVisible = false;
                    }
                    else
                    {
                        // An already visible menu (another category was selected) gets a short
                        // 1.05 pulse. A hidden one starts at scale 0 and grows past 1.05 back to
                        // 1.
                        if (this.MenuPopUp.IsVisible == true)
                        {
                            await this.MenuPopUp.ScaleTo(1.05, 10);
                            await this.MenuPopUp.ScaleTo(1, 50);
                        }
                        else
                        {
                            this.MenuPopUp.Scale = 0;
                            this.MenuPopUp.IsVisible = true;
                            await this.MenuPopUp.ScaleTo(1.05, 10);
                            await this.MenuPopUp.ScaleTo(1, 50);
                        }

                        await this.buttonSleep.ScaleTo(0.9, 100, null);
                        // All markers are cleared before this one is shown. The marker starts 12
                        // units above its place and slides down: from TranslationY -12 to -12 + 12
                        // = 0 over 100 ms.
                        this.hideTriangles();
                        this.DownTriangle1.TranslationY = -12;
                        this.DownTriangle1.IsVisible = true;
                        await this.DownTriangle1.TranslateTo(0, this.DownTriangle1.TranslationY + 12, 100, null);
                    }
                    // Re-enables the other buttons only after every await above has completed.
                    this.buttonDiaper.IsEnabled = true;
                    this.buttonBathing.IsEnabled = true;
                    this.buttonFeeding.IsEnabled = true;
                    this.buttonTummy.IsEnabled = true;
                }
                this.AnimationBusy = false;
            }

            
        }

        /// <summary>
        /// Same toggle as OnTapButtonSleep, using buttonTummy and DownTriangle2.
        /// </summary>
        public async void OnTapButtonTummy(object sender, EventArgs args)
        {
            if (this.AnimationBusy == false)
            {
                this.AnimationBusy = true;
                this.buttonDiaper.IsEnabled = false;
                this.buttonBathing.IsEnabled = false;
                this.buttonFeeding.IsEnabled = false;
                this.buttonSleep.IsEnabled = false;
                // The guard covers BackMenu, the toggle and the re-enable step, as in the sleep
                // handler.
                if (this.buttonTummy.IsEnabled == true)
                {
                    this.BackMenu("buttonTummy");
                    if (this.buttonTummy.Scale == 0.9)
                    {
                        await this.buttonTummy.ScaleTo(1, 100, null);
                        this.DownTriangle2.IsVisible = false;
                        this.MenuPopUp.IsVisible = false;
                    }
                    else
                    {
                        if (this.MenuPopUp.IsVisible == true)
                        {
                            await this.MenuPopUp.ScaleTo(1.05, 10);
                            await this.MenuPopUp.ScaleTo(1, 50);
                        }
                        else
                        {
                            this.MenuPopUp.Scale = 0;
                            this.MenuPopUp.IsVisible = true;
                            await this.MenuPopUp.ScaleTo(1.05, 10);
                            await this.MenuPopUp.ScaleTo(1, 50);
                        }
                        await this.buttonTummy.ScaleTo(0.9, 100, null);
                        this.hideTriangles();
                        this.DownTriangle2.TranslationY = -12;
                        this.DownTriangle2.IsVisible = true;
                        await this.DownTriangle2.TranslateTo(0, this.DownTriangle2.TranslationY + 12, 100, null);
                    }
                    this.buttonDiaper.IsEnabled = true;
                    this.buttonBathing.IsEnabled = true;
                    this.buttonFeeding.IsEnabled = true;
                    this.buttonSleep.IsEnabled = true;
                }
                this.AnimationBusy = false;
            }
            
        }

        /// <summary>
        /// Same toggle for buttonFeeding and DownTriangle3, with a different structure.
        /// </summary>
        public async void OnTapButtonFeeding(object sender, EventArgs args)
        {
            if (this.AnimationBusy == false)
            {
                this.AnimationBusy = true;
                this.buttonDiaper.IsEnabled = false;
                this.buttonTummy.IsEnabled = false;
                this.buttonBathing.IsEnabled = false;
                this.buttonSleep.IsEnabled = false;
                // Here only BackMenu depends on buttonFeeding being enabled. The toggle below and
                // the re-enabling of the other buttons run whether or not it is enabled.
                if (this.buttonFeeding.IsEnabled == true)
                {
                    this.BackMenu("buttonFeeding");
                }
                // At scale 0.9 the tap deselects feeding and hides its marker and the menu;
                // otherwise it selects feeding and slides DownTriangle3 in from -12 to 0.
                if (this.buttonFeeding.Scale == 0.9)
                {
                    await this.buttonFeeding.ScaleTo(1, 100, null);
                    this.DownTriangle3.IsVisible = false;
                    this.MenuPopUp.IsVisible = false;
                }
                else
                {
                    if (this.MenuPopUp.IsVisible == true)
                    {
                        await this.MenuPopUp.ScaleTo(1.05, 10);
                        await this.MenuPopUp.ScaleTo(1, 50);
                    }
                    else
                    {
                        this.MenuPopUp.Scale = 0;
                        this.MenuPopUp.IsVisible = true;
                        await this.MenuPopUp.ScaleTo(1.05, 10);
                        await this.MenuPopUp.ScaleTo(1, 50);
                    }
                    await this.buttonFeeding.ScaleTo(0.9, 100, null);
                    this.hideTriangles();
                    this.DownTriangle3.TranslationY = -12;
                    this.DownTriangle3.IsVisible = true;
                    await this.DownTriangle3.TranslateTo(0, this.DownTriangle3.TranslationY + 12, 100, null);
                }
                // Runs on every path through this handler, so the other buttons are always
                // re-enabled before the busy flag clears.
                this.buttonDiaper.IsEnabled = true;
                this.buttonTummy.IsEnabled = true;
                this.buttonBathing.IsEnabled = true;
                this.buttonSleep.IsEnabled = true;
                this.AnimationBusy = false;
            }
            
        }

        /// <summary>
        /// Same toggle as OnTapButtonSleep, using buttonBathing and DownTriangle4. The bathing
        /// marker is what makes the graph handler open StackedColumnChart with from=bath.
        /// </summary>
        public async void OnTapButtonBathing(object sender, EventArgs args)
        {
            if (this.AnimationBusy == false)
            {
                this.AnimationBusy = true;
                this.buttonDiaper.IsEnabled = false;
                this.buttonTummy.IsEnabled = false;
                this.buttonFeeding.IsEnabled = false;
                this.buttonSleep.IsEnabled = false;
                // As in the sleep handler, a disabled buttonBathing skips the whole toggle and
                // leaves the other buttons disabled.
                if (this.buttonBathing.IsEnabled == true)
                {
                    this.BackMenu("buttonBathing");
                    if (this.buttonBathing.Scale == 0.9)
                    {
                        await this.buttonBathing.ScaleTo(1, 100, null);
                        this.DownTriangle4.IsVisible = false;
                        this.MenuPopUp.IsVisible = false;
                    }
                    else
                    {
                        if (this.MenuPopUp.IsVisible == true)
                        {
                            await this.MenuPopUp.ScaleTo(1.05, 10);
                            await this.MenuPopUp.ScaleTo(1, 50);
                        }
                        else
                        {
                            this.MenuPopUp.Scale = 0;
                            this.MenuPopUp.IsVisible = true;
                            await this.MenuPopUp.ScaleTo(1.05, 10);
                            await this.MenuPopUp.ScaleTo(1, 50);
                        }
                        await this.buttonBathing.ScaleTo(0.9, 100, null);
                        this.hideTriangles();
                        // Starts the bathing marker 12 units above its resting place before it
                        // slides down to 0.
                        this.DownTriangle4.TranslationY = -12;
                        this.DownTriangle4.IsVisible = true;
                        await this.DownTriangle4.TranslateTo(0, this.DownTriangle4.TranslationY + 12, 100, null);
                    }
                    this.buttonDiaper.IsEnabled = true;
                    this.buttonTummy.IsEnabled = true;
                    this.buttonFeeding.IsEnabled = true;
                    this.buttonSleep.IsEnabled = true;
                }
                this.AnimationBusy = false;
            }
            
        }
    }
}
