/*
 * Builds the home page's visual tree in code: a 50-unit toolbar row above a ten-by-ten content
 * grid holding the activity buttons, the baby photo with its age badge, the reminder box, the
 * hidden popups and the tip label. Most text, visibility and colors are bound by property name to
 * the autowired view model, while taps go to page handlers such as OnTapButtonSleep. Every helper
 * fixes a child's cell through Place, or sizes a grid through AddRows and AddColumns, before the
 * child is added. Fields keep references to the views that must be reached after the build, such
 * as the popups and arrows.
 */
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Microsoft.Identity.Client;
using Plugin.Media;
using Prism.Mvvm;
using Prism.Navigation;
using PrivaRo.CustomToolbar;
using PrivaRo.ViewModels;
using PrivaRo.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
    public partial class HomePage : ContentPage
    {
        #region Fields

        /// <summary>
        /// Shared by the age circle, the menu popup and the tip popup with its label, so their
        /// purples match.
        /// </summary>
        private static readonly Color PurpleColor = Color.FromRgb(92, 45, 145);
        /// <summary>
        /// Background colors of the Cancel and Submit buttons that CreatePopupButtons puts in both
        /// popups.
        /// </summary>
        private static readonly Color CancelButtonColor = Color.FromRgb(115, 115, 115);
        private static readonly Color SubmitButtonColor = Color.FromRgb(255, 140, 0);

        /// <summary>
        /// Activity buttons along the bottom row, in column order 0, 2, 4, 6 and 8.
        /// </summary>
        private Image buttonSleep;
        private Image buttonTummy;
        private Image buttonFeeding;
        private Image buttonBathing;
        private Image buttonDiaper;
        /// <summary>
        /// Tip and game buttons in row 1, spanning columns 3-4 and 5-6.
        /// </summary>
        private Image buttonTipUp;
        private Image buttonGame;
        /// <summary>
        /// Round baby photo whose source is bound to ImageUri.
        /// </summary>
        private CircleImage circleImageBaby;
        /// <summary>
        /// Text of the reminder box, bound to ReminderBox.
        /// </summary>
        private Label DownLabel;
        /// <summary>
        /// Small white badge over the reminder box; visibility is bound to ShowingReminderAlert,
        /// and the top margin of -70 lifts it above the box's center.
        /// </summary>
        private Frame ReminderAlert;
        /// <summary>
        /// One arrow per activity button, all created hidden: DownTriangle1 over column 0, then 2
        /// to 5 over columns 2, 4, 6 and 8.
        /// </summary>
        private Image DownTriangle1;
        private Image DownTriangle2;
        private Image DownTriangle3;
        private Image DownTriangle4;
        private Image DownTriangle5;
        /// <summary>
        /// Created hidden; holds the add, graph and share buttons in one row of three columns.
        /// </summary>
        private Frame MenuPopUp;
        private Image btnAdd;
        private Image btnGraph;
        private Image btnShare;
        /// <summary>
        /// Feedback popup with header, text editor, star row and Cancel and Submit buttons, hidden
        /// at start.
        /// </summary>
        private Grid FramePopupFeedback;
        /// <summary>
        /// Kept as fields so each star can be reached by name after the build.
        /// </summary>
        private Image imageStar1;
        private Image imageStar2;
        private Image imageStar3;
        private Image imageStar4;
        private Image imageStar5;
        /// <summary>
        /// Share popup with Facebook and Email options, hidden at start.
        /// </summary>
        private Grid FramePopupShare;
        /// <summary>
        /// Created hidden, disabled and at scale 0, so besides IsVisible it also needs IsEnabled
        /// and Scale set before it can show at full size and take input.
        /// </summary>
        private Frame FramePopupTip;
        /// <summary>
        /// Tip text inside the popup, bound to PopUpTip.
        /// </summary>
        private Label LabelBig;

        #endregion
        #region Layout

        /// <summary>
        /// Builds the whole page in code. Autowire must be set before any SetBinding so the view
        /// model is the binding context. Children added to contentGrid later are drawn on top, so
        /// the order of Add calls sets the stacking: MenuPopUp covers the reminder box, and
        /// DownTriangle1 is added after MenuPopUp so it stays visible above it.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(ViewModelLocator.AutowireViewModelProperty, true);
            BackgroundImage = "background.png";

            var rootGrid = new Grid { RowSpacing = 0 };
            AddRows(rootGrid, "50", "*");

            var toolbarBackground = new Grid { BackgroundColor = Color.Orange };
            Grid.SetRow(toolbarBackground, 0);
            AddRows(toolbarBackground, "50");
            rootGrid.Children.Add(toolbarBackground);

            var toolbar = new CustomToolbar.CustomToolbar
            {
                BackgroundColor = Color.Orange,
                HeightRequest = 50
            };
            Grid.SetRow(toolbar, 0);
            toolbar.SetBinding(CustomToolbar.CustomToolbar.LabelTextProperty, "ToolbarBabyName");
            toolbar.SetValue(CustomToolbar.CustomToolbar.ButtonLeftIsVisibleProperty, true);
            toolbar.SetValue(CustomToolbar.CustomToolbar.TypeIconLeftProperty, "burgericon");
            toolbar.SetValue(CustomToolbar.CustomToolbar.IconRightIsVisibleProperty, true);
            toolbar.IconRightImageSource = "RU_Shield.png";
            toolbar.SetValue(CustomToolbar.CustomToolbar.ButtonSaveIsVisibleProperty, false);
            rootGrid.Children.Add(toolbar);

            var contentGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Grid.SetRow(contentGrid, 1);
            AddRows(contentGrid, "0.2*", "1*", "1.3*", "*", "*", "*", "*", "1.3*", "0.2*", "1*");
            AddColumns(contentGrid, "*", "*", "*", "1.2*", "*", "*", "1.2*", "*", "*", "*");

            buttonSleep = CreateActivityButton(0, "b_sleep.png", OnTapButtonSleep, "OnTapButtonSleepCommand");
            contentGrid.Children.Add(buttonSleep);
            buttonTummy = CreateActivityButton(2, "b_tummy.png", OnTapButtonTummy, "OnTapButtonTummyCommand");
            contentGrid.Children.Add(buttonTummy);
            buttonFeeding = CreateActivityButton(4, "b_feeding.png", OnTapButtonFeeding, "OnTapButtonFeedingCommand");
            contentGrid.Children.Add(buttonFeeding);
            buttonBathing = CreateActivityButton(6, "b_bathing.png", OnTapButtonBathing, "OnTapButtonBathingCommand");
            contentGrid.Children.Add(buttonBathing);
            buttonDiaper = CreateActivityButton(8, "b_diaper.png", OnTapButtonDiaper, "OnTapButtonDiaperCommand");
            contentGrid.Children.Add(buttonDiaper);

            buttonTipUp = CreateTipButton(3, "Icon_Tip.png", OnTapButtonTipUp);
            contentGrid.Children.Add(buttonTipUp);
            buttonGame = CreateTipButton(5, "Button_Game.png", OnTapButtonGame);
            contentGrid.Children.Add(buttonGame);

            var patternGrid = CreatePhotoGrid();
            var patternImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "patternphoto.png"
            };
            Place(patternImage, 0, 0, 5, 4);
            patternGrid.Children.Add(patternImage);
            contentGrid.Children.Add(patternGrid);

            var birthdayGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(2, 2, 2, 2) };
            Place(birthdayGrid, 3, 0, 4, 10);
            AddRows(birthdayGrid, "*", "*", "*", "*", "*");
            AddColumns(birthdayGrid, "*", "*", "*", "*", "*");
            var birthdayStar = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "birthday_star.png"
            };
            birthdayStar.SetBinding(IsVisibleProperty, "BirthdayTrigger");
            Place(birthdayStar, 0, 0, 5, 5);
            birthdayGrid.Children.Add(birthdayStar);
            contentGrid.Children.Add(birthdayGrid);

            var babyGrid = CreatePhotoGrid();
            circleImageBaby = new CircleImage
            {
                BorderColor = Color.Orange,
                BorderThickness = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit
            };
            Place(circleImageBaby, 0, 1, 4, 3);
            circleImageBaby.SetBinding(Image.SourceProperty, "ImageUri");
            babyGrid.Children.Add(circleImageBaby);

            var ageCircle = new CircleImage
            {
                BorderColor = Color.Transparent,
                BorderThickness = 10,
                HeightRequest = 350,
                WidthRequest = 350,
                HorizontalOptions = LayoutOptions.Fill,
                FillColor = PurpleColor
            };
            Place(ageCircle, 3, 3, 2, 1);
            babyGrid.Children.Add(ageCircle);

            var ageStack = new StackLayout
            {
                Spacing = -6,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Place(ageStack, 3, 3, 2, 1);
            var ageValueLabel = new Label
            {
                TextColor = Color.White,
                Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Bold"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            ageValueLabel.SetBinding(Label.TextProperty, "AgeToDisplay");
            ageValueLabel.FontSize = Device.Idiom == TargetIdiom.Tablet ? 50 : 30;
            ageStack.Children.Add(ageValueLabel);
            var ageUnitLabel = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 12
            };
            ageUnitLabel.SetBinding(Label.TextProperty, "AgeLabel");
            ageStack.Children.Add(ageUnitLabel);
            babyGrid.Children.Add(ageStack);

            var birthdayExclamation = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "birthday_exclamation.png"
            };
            birthdayExclamation.SetBinding(IsVisibleProperty, "BirthdayTrigger");
            Place(birthdayExclamation, 3, 3, 2, 1);
            babyGrid.Children.Add(birthdayExclamation);
            contentGrid.Children.Add(babyGrid);

            var reminderBox = new Frame
            {
                CornerRadius = 20,
                Margin = new Thickness(5, 0, 5, 0),
                Padding = new Thickness(0)
            };
            Place(reminderBox, 7, 0, 1, 10);
            reminderBox.SetBinding(BackgroundColorProperty, "BoxColorAlert");
            var reminderBoxGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            AddRows(reminderBoxGrid, "*");
            AddColumns(reminderBoxGrid, "*");
            DownLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "Droid Sans Mono",
                TextColor = Color.White
            };
            Grid.SetRow(DownLabel, 0);
            DownLabel.SetBinding(Label.TextProperty, "ReminderBox");
            DownLabel.Font = IdiomFont("16", "30");
            reminderBoxGrid.Children.Add(DownLabel);
            reminderBox.Content = reminderBoxGrid;
            contentGrid.Children.Add(reminderBox);

            ReminderAlert = new Frame
            {
                Padding = new Thickness(8, 1, 8, 1),
                CornerRadius = 10,
                OutlineColor = (Color)Application.Current.Resources["PrimaryTextColor"],
                Margin = new Thickness(0, -70, 0, 0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Place(ReminderAlert, 7, 0, 1, 10);
            ReminderAlert.SetBinding(IsVisibleProperty, "ShowingReminderAlert");
            var reminderLabel = new Label
            {
                Text = "  Reminder 🔔 ",
                FontFamily = "Droid Sans Mono",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["PrimaryTextColor"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            reminderLabel.Font = IdiomFont("16", "30");
            ReminderAlert.Content = reminderLabel;
            contentGrid.Children.Add(ReminderAlert);

            DownTriangle2 = CreateDownTriangle(2);
            contentGrid.Children.Add(DownTriangle2);
            DownTriangle3 = CreateDownTriangle(4);
            contentGrid.Children.Add(DownTriangle3);
            DownTriangle4 = CreateDownTriangle(6);
            contentGrid.Children.Add(DownTriangle4);
            DownTriangle5 = CreateDownTriangle(8);
            contentGrid.Children.Add(DownTriangle5);

            MenuPopUp = new Frame
            {
                CornerRadius = 20,
                IsVisible = false,
                BackgroundColor = PurpleColor,
                Padding = new Thickness(5, 5, 5, 5),
                Margin = new Thickness(5, -1, 5, -1)
            };
            Place(MenuPopUp, 7, 0, 1, 10);
            var menuGrid = new Grid();
            menuGrid.RowDefinitions.Add(new RowDefinition());
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition());
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition());
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition());
            btnAdd = CreateMenuButton(0, "A_button_add.png", "BtnAddIsEnabled", "BtnAddOpacity", OnTapButtonAdd);
            menuGrid.Children.Add(btnAdd);
            btnGraph = CreateMenuButton(1, "A_button_graph.png", "BtnGraphIsEnabled", "BtnGraphOpacity", OnTapButtonGraph);
            menuGrid.Children.Add(btnGraph);
            btnShare = CreateMenuButton(2, "A_button_Schedule.png", "BtnShareIsEnabled", "BtnShareOpacity", OnTapButtonShare);
            menuGrid.Children.Add(btnShare);
            MenuPopUp.Content = menuGrid;
            contentGrid.Children.Add(MenuPopUp);

            DownTriangle1 = CreateDownTriangle(0);
            contentGrid.Children.Add(DownTriangle1);

            FramePopupFeedback = CreatePopupGrid(5);
            AddRows(FramePopupFeedback, "53", "150", "40", "50");
            AddColumns(FramePopupFeedback, "*", "*", "2*");
            FramePopupFeedback.Children.Add(CreatePopupHeader("Feedback", 3));

            var feedbackTextStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 5, 10, 0)
            };
            Place(feedbackTextStack, 1, 0, 1, 3);
            feedbackTextStack.Children.Add(new Editor
            {
                Placeholder = "Give us your feedback",
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            FramePopupFeedback.Children.Add(feedbackTextStack);

            var ratingStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(5, 5, 5, 5)
            };
            Place(ratingStack, 2, 0, 1, 3);
            var starsStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            imageStar1 = CreateStar(imageStar1_Tapped);
            starsStack.Children.Add(imageStar1);
            imageStar2 = CreateStar(imageStar2_Tapped);
            starsStack.Children.Add(imageStar2);
            imageStar3 = CreateStar(imageStar3_Tapped);
            starsStack.Children.Add(imageStar3);
            imageStar4 = CreateStar(imageStar4_Tapped);
            starsStack.Children.Add(imageStar4);
            imageStar5 = CreateStar(imageStar5_Tapped);
            starsStack.Children.Add(imageStar5);
            ratingStack.Children.Add(starsStack);
            FramePopupFeedback.Children.Add(ratingStack);

            FramePopupFeedback.Children.Add(CreatePopupButtons(3, 3, CancelFeedback_Clicked, SubmitFeedback_Clicked));
            contentGrid.Children.Add(FramePopupFeedback);

            FramePopupShare = CreatePopupGrid(3);
            AddRows(FramePopupShare, "53", "120", "50");
            AddColumns(FramePopupShare, "*", "*");
            FramePopupShare.Children.Add(CreatePopupHeader("Share", 2));

            var shareOptionsStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(5, 5, 5, 5)
            };
            Place(shareOptionsStack, 1, 0, 1, 2);
            var shareOptionsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 25, 10, 10)
            };
            shareOptionsRow.Children.Add(CreateShareOption("share_facebook.png", "Facebook"));
            shareOptionsRow.Children.Add(CreateShareOption("share_email", "Email"));
            shareOptionsStack.Children.Add(shareOptionsRow);
            FramePopupShare.Children.Add(shareOptionsStack);

            FramePopupShare.Children.Add(CreatePopupButtons(2, 2, CancelShare_Clicked, SubmitShare_Clicked));
            contentGrid.Children.Add(FramePopupShare);

            var topTipGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            Place(topTipGrid, 2, 1, 1, 8);
            AddRows(topTipGrid, "0.5*", "*");
            AddColumns(topTipGrid, "*");
            var topTipLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["PrimaryTextColor"]
            };
            Place(topTipLabel, 0, 0, 2, 1);
            topTipLabel.SetBinding(Label.TextProperty, "TopTipLine1");
            topTipLabel.Font = IdiomFont("Bold,15", "30");
            topTipGrid.Children.Add(topTipLabel);
            contentGrid.Children.Add(topTipGrid);

            FramePopupTip = new Frame
            {
                IsVisible = false,
                BackgroundColor = PurpleColor,
                Padding = new Thickness(10, 0, 10, 0),
                Scale = 0,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 20
            };
            Place(FramePopupTip, 2, 1, 1, 8);
            var popupTipOuterGrid = new Grid();
            var popupTipGrid = new Grid { Margin = new Thickness(0), RowSpacing = 0, ColumnSpacing = 0 };
            AddRows(popupTipGrid, "*");
            AddColumns(popupTipGrid, "*");
            LabelBig = new Label
            {
                BackgroundColor = PurpleColor,
                IsVisible = true,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(LabelBig, 0);
            LabelBig.SetBinding(Label.TextProperty, "PopUpTip");
            popupTipGrid.Children.Add(LabelBig);
            popupTipOuterGrid.Children.Add(popupTipGrid);
            FramePopupTip.Content = popupTipOuterGrid;
            contentGrid.Children.Add(FramePopupTip);

            rootGrid.Children.Add(contentGrid);
            Content = rootGrid;
        }

        /// <summary>
        /// Places the button in row 9 of contentGrid, two columns wide, so column must be even (0,
        /// 2, 4, 6, 8) to fit the ten columns. A tap raises both the code-behind handler and the
        /// bound view model command; the handler's recognizer is added first.
        /// </summary>
        private Image CreateActivityButton(int column, string source, EventHandler tapped, string commandPath)
        {
            var image = new Image
            {
                HeightRequest = 100,
                VerticalOptions = LayoutOptions.Center,
                Source = source
            };
            // Row 9 is the last of contentGrid's ten rows, sized 1*.
            Place(image, 9, column, 1, 2);
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += tapped;
            image.GestureRecognizers.Add(tapGesture);
            // This recognizer gets its Command only through binding, so with no matching view
            // model property the tap reaches only the handler.
            var commandGesture = new TapGestureRecognizer();
            commandGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            image.GestureRecognizers.Add(commandGesture);
            return image;
        }

        /// <summary>
        /// Sits in row 1, two columns wide; callers pass 3 and 5, so the two tip buttons span
        /// columns 3-4 and 5-6 of the ten.
        /// </summary>
        private Image CreateTipButton(int column, string source, EventHandler tapped)
        {
            var image = new Image
            {
                Margin = new Thickness(0, 5, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 100,
                Source = source
            };
            // Row 1 is the 1* row just under the thin 0.2* top row.
            Place(image, 1, column, 1, 2);
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += tapped;
            image.GestureRecognizers.Add(tapGesture);
            return image;
        }

        /// <summary>
        /// Enabled state and opacity both come from the view model, so the view model decides when
        /// a menu button can be tapped and how dimmed it looks.
        /// </summary>
        private Image CreateMenuButton(int column, string source, string enabledPath, string opacityPath, EventHandler tapped)
        {
            var image = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 100,
                Source = source
            };
            image.SetBinding(IsEnabledProperty, enabledPath);
            image.SetBinding(OpacityProperty, opacityPath);
            // Row and column are set directly because the menu grid has one row and three columns;
            // column must be 0 to 2.
            Grid.SetColumn(image, column);
            Grid.SetRow(image, 0);
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += tapped;
            image.GestureRecognizers.Add(tapGesture);
            return image;
        }

        /// <summary>
        /// Every star starts with the same image; its look after a tap is left to the handler
        /// passed in.
        /// </summary>
        private Image CreateStar(EventHandler tapped)
        {
            var image = new Image
            {
                Source = "starOff.png",
                HeightRequest = 30,
                WidthRequest = 30
            };
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += tapped;
            image.GestureRecognizers.Add(tapGesture);
            return image;
        }

        /// <summary>
        /// Arrows sit in row 8, just above the activity buttons in row 9, with the same even column
        /// and span of two so each arrow lines up with one button.
        /// </summary>
        private static Image CreateDownTriangle(int column)
        {
            // Starts hidden, so an arrow appears only once IsVisible is set on it.
            var image = new Image
            {
                Source = "ArrowDown.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            // Row 8 is the thin 0.2* row between the reminder box and the buttons, and
            // VerticalOptions Start pins the arrow to the top of that row.
            Place(image, 8, column, 1, 2);
            return image;
        }

        /// <summary>
        /// Spans rows 3-6 and columns 1-9 of contentGrid. The first inner row has height 0, so
        /// anything placed in row 0 with a span gets only the space of the later rows.
        /// </summary>
        private static Grid CreatePhotoGrid()
        {
            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(2, 2, 2, 2) };
            Place(grid, 3, 1, 4, 9);
            // Star rows total 2.1 units beside the 0-height first row, so row 1 gets 1/2.1 of the
            // height, about 48%.
            AddRows(grid, "0", "*", "0.4*", "0.6*", "0.1*");
            // Star columns total 2.25 units; the baby photo's span of columns 1-3 gets (1 + 0.4 +
            // 0.6) / 2.25, about 89% of the width.
            AddColumns(grid, "0.05*", "*", "0.4*", "0.6*", "0.2*");
            return grid;
        }

        /// <summary>
        /// Popups share the area from row 2, columns 1-8, and start hidden; rowSpan is chosen to
        /// fit the popup's own rows, 5 for feedback and 3 for share.
        /// </summary>
        private static Grid CreatePopupGrid(int rowSpan)
        {
            var grid = new Grid
            {
                IsVisible = false,
                Padding = new Thickness(1, 1, 1, 1),
                Margin = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // A span of 5 reaches row 6 and a span of 3 reaches row 4; columns 1 to 8 leave
            // columns 0 and 9 free at the sides.
            Place(grid, 2, 1, rowSpan, 8);
            return grid;
        }

        /// <summary>
        /// Orange title bar for row 0 of a popup; columnSpan matches the popup's column count, 3
        /// for feedback and 2 for share.
        /// </summary>
        private static StackLayout CreatePopupHeader(string title, int columnSpan)
        {
            var header = new StackLayout
            {
                BackgroundColor = Color.Orange,
                Padding = new Thickness(5, 10, 5, 0)
            };
            Place(header, 0, 0, 1, columnSpan);
            var titleStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The size comes from the platform's Large named size, so it differs from device to
            // device.
            titleStack.Children.Add(new Label
            {
                Text = title,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            });
            header.Children.Add(titleStack);
            return header;
        }

        /// <summary>
        /// columnSpan must match the popup's column count so the buttons stretch across its width:
        /// 3 for feedback, 2 for share.
        /// </summary>
        private static StackLayout CreatePopupButtons(int row, int columnSpan, EventHandler cancelClicked, EventHandler submitClicked)
        {
            var buttonsStack = new StackLayout { BackgroundColor = Color.White };
            // Always column 0; row is the popup's last row, 3 in feedback and 2 in share.
            Place(buttonsStack, row, 0, 1, columnSpan);
            var buttonsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var cancelButton = new Button
            {
                Text = "Cancel",
                BackgroundColor = CancelButtonColor,
                TextColor = Color.White
            };
            cancelButton.Clicked += cancelClicked;
            // Cancel is added before Submit, so it sits on the left of the horizontal row.
            buttonsRow.Children.Add(cancelButton);
            var submitButton = new Button
            {
                Text = "Submit",
                BackgroundColor = SubmitButtonColor,
                TextColor = Color.White
            };
            submitButton.Clicked += submitClicked;
            buttonsRow.Children.Add(submitButton);
            buttonsStack.Children.Add(buttonsRow);
            return buttonsStack;
        }

        /// <summary>
        /// Stacks a 40-by-40 icon above its caption.
        /// </summary>
        private static StackLayout CreateShareOption(string iconSource, string text)
        {
            var option = new StackLayout { Orientation = StackOrientation.Vertical };
            option.Children.Add(new Image
            {
                Source = iconSource,
                WidthRequest = 40,
                HeightRequest = 40
            });
            option.Children.Add(new Label { Text = text });
            return option;
        }

        /// <summary>
        /// The strings use FontTypeConverter syntax, for example "Bold,15" gives a bold 15-point
        /// font. A string it cannot parse throws while the page is being built.
        /// </summary>
        private static Font IdiomFont(string phoneFont, string tabletFont)
        {
            // Only TargetIdiom.Tablet takes the tablet string; phones, desktops and any other
            // idiom get the phone one.
            return (Font)new FontTypeConverter().ConvertFromInvariantString(Device.Idiom == TargetIdiom.Tablet ? tabletFont : phoneFont);
        }

        /// <summary>
        /// Sets all four attached properties so a view can be reused or moved without keeping an
        /// old span.
        /// </summary>
        private static void Place(View view, int row, int column, int rowSpan, int columnSpan)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetRowSpan(view, rowSpan);
            Grid.SetColumnSpan(view, columnSpan);
        }

        /// <summary>
        /// Each string uses GridLength syntax: "50" is absolute, "*" or "1.3*" is a proportional
        /// star size, and "0" collapses the row. A malformed string throws from the converter.
        /// </summary>
        private static void AddRows(Grid grid, params string[] heights)
        {
            var converter = new GridLengthTypeConverter();
            foreach (var height in heights)
            {
                // Rows are appended, so a second call on the same grid adds after the existing
                // ones; AddRows(grid, "50", "*") gives a fixed 50-unit row, then one that takes
                // the rest.
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)converter.ConvertFromInvariantString(height) });
            }
        }

        private static void AddColumns(Grid grid, params string[] widths)
        {
            var converter = new GridLengthTypeConverter();
            foreach (var width in widths)
            {
                // Columns append in order like rows; for contentGrid's widths the two 1.2*
                // columns, 3 and 6, each get 1.2/10.4 of the width, about 11.5%.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)converter.ConvertFromInvariantString(width) });
            }
        }

        #endregion
    }
}
