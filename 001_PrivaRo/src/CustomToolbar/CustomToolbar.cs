/*
 * Builds a one-row header bar in code: a left image, a centred title, and a save button and an
 * icon that share the right column. Each bindable property's change callback writes its value
 * straight onto the matching child view, so the children must exist before any property changes.
 * Taps on the two images and presses of the save button run commands found by name on the
 * toolbar's binding context. The left image comes either from TypeIconLeft through ChooseIcon or
 * directly from ButtonLeftImageSource.
 */
using System;
using Xamarin.Forms;

namespace PrivaRo.CustomToolbar
{
    public class CustomToolbar : Grid
    {
        private Image buttonLeft;
        private Label mainLabel;
        private Button buttonSave;
        private Image iconRight;

        /// <summary>
        /// TwoWay lets a binding write back to its source; the callback copies the new text onto
        /// the title label.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(CustomToolbar), default(string), BindingMode.TwoWay,
                        propertyChanged: (bindable, oldValue, newValue) => (bindable as CustomToolbar).mainLabel.Text = (string)newValue);
        /// <summary>
        /// Sets the left image's source directly, bypassing ChooseIcon, so whichever of this and
        /// TypeIconLeft changes last decides the image.
        /// </summary>
        public static readonly BindableProperty ButtonLeftImageProperty = BindableProperty.Create(nameof(ButtonLeftImageSource), typeof(string), typeof(CustomToolbar), default(string), BindingMode.TwoWay,
                       propertyChanged: (bindable, oldValue, newValue) => (bindable as CustomToolbar).buttonLeft.Source = (string)newValue);
        /// <summary>
        /// Only this flag can show the left image again, because ChooseIcon only ever hides it.
        /// </summary>
        public static readonly BindableProperty ButtonLeftIsVisibleProperty = BindableProperty.Create(nameof(ButtonLeftIsVisible), typeof(bool), typeof(CustomToolbar), default(bool), BindingMode.TwoWay,
                      propertyChanged: (bindable, oldValue, newValue) => (bindable as CustomToolbar).buttonLeft.IsVisible = (bool)newValue);
        public static readonly BindableProperty ButtonSaveIsVisibleProperty = BindableProperty.Create(nameof(ButtonSaveIsVisible), typeof(bool), typeof(CustomToolbar), default(bool), BindingMode.TwoWay,
                      propertyChanged: (bindable, oldValue, newValue) => (bindable as CustomToolbar).buttonSave.IsVisible = (bool)newValue);
        public static readonly BindableProperty IconRightIsVisibleProperty = BindableProperty.Create(nameof(IconRightIsVisible), typeof(bool), typeof(CustomToolbar), default(bool), BindingMode.TwoWay,
                      propertyChanged: (bindable, oldValue, newValue) => (bindable as CustomToolbar).iconRight.IsVisible = (bool)newValue);
        /// <summary>
        /// Both this and ImageSourceText write iconRight.Source, and the later change wins.
        /// </summary>
        public static readonly BindableProperty IconRightImageProperty = BindableProperty.Create(nameof(IconRightImageSource), typeof(string), typeof(CustomToolbar), default(string), BindingMode.TwoWay,
                       propertyChanged: (bindable, oldValue, newValue) => (bindable as CustomToolbar).iconRight.Source = (string)newValue);
        /// <summary>
        /// Routed through HandleChangeTypeIconLeft so that a new value also reselects the left
        /// image.
        /// </summary>
        public static readonly BindableProperty TypeIconLeftProperty = BindableProperty.Create(nameof(TypeIconLeft), typeof(string), typeof(CustomToolbar), default(string), BindingMode.TwoWay,
                       propertyChanged: (bindable, oldValue, newValue) => HandleChangeTypeIconLeft(bindable, oldValue, newValue));
        public static readonly BindableProperty ImageSourceTextProperty = BindableProperty.Create(nameof(ImageSourceText), typeof(string), typeof(CustomToolbar), default(string), BindingMode.TwoWay,
                       propertyChanged: (bindable, oldValue, newValue) => (bindable as CustomToolbar).iconRight.Source = (string)newValue);


        /// <summary>
        /// Assigns the property the value it already holds, then picks the left image from it;
        /// example: setting "BackIcon" shows icon_arrow1.png.
        /// </summary>
        private static void HandleChangeTypeIconLeft(BindableObject bindable, object oldValue, object newValue)
        {
            CustomToolbar myToolbar = (bindable as CustomToolbar);
            myToolbar.TypeIconLeft = (string)newValue;
            myToolbar.ChooseIcon();
        }

        public string TypeIconLeft
        {
            get { return (string)GetValue(TypeIconLeftProperty); }
            set { SetValue(TypeIconLeftProperty, value); }
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public string ButtonLeftImageSource
        {
            get { return (string)GetValue(ButtonLeftImageProperty); }
            set { SetValue(ButtonLeftImageProperty, value); }
        }
        public bool ButtonLeftIsVisible
        {
            get { return (bool)GetValue(ButtonLeftIsVisibleProperty); }
            set { SetValue(ButtonLeftIsVisibleProperty, value); }
        }
        public bool ButtonSaveIsVisible
        {
            get { return (bool)GetValue(ButtonSaveIsVisibleProperty); }
            set { SetValue(ButtonSaveIsVisibleProperty, value); }
        }
        public bool IconRightIsVisible
        {
            get { return (bool)GetValue(IconRightIsVisibleProperty); }
            set { SetValue(IconRightIsVisibleProperty, value); }
        }
        public string IconRightImageSource
        {
            get { return (string)GetValue(IconRightImageProperty); }
            set { SetValue(IconRightImageProperty, value); }
        }
        public string ImageSourceText
        {
            get { return (string)GetValue(ImageSourceTextProperty); }
            set { SetValue(ImageSourceTextProperty, value); }
        }

        /// <summary>
        /// InitializeRowsColumns must run first, because it creates the child views that these
        /// lines and every property callback write to. With no bindings yet, both visibility flags
        /// are false, so a new toolbar shows only its title until the flags are set.
        /// </summary>
        public CustomToolbar()
        {
            InitializeRowsColumns();
            mainLabel.Text = LabelText;
            buttonLeft.Source = ButtonLeftImageSource;
            buttonLeft.IsVisible = ButtonLeftIsVisible;
            buttonSave.IsVisible = ButtonSaveIsVisible;
            iconRight.IsVisible = IconRightIsVisible;
            iconRight.Source = IconRightImageSource;

            // This overwrites the source set just above, so the right icon takes ImageSourceText,
            // which is empty at this point.
            iconRight.Source = ImageSourceText;
            BackgroundColor = Color.Orange;
        }

        /// <summary>
        /// Creates, styles and places the four children, and only then sets TypeIconLeft and
        /// ImageSourceText, whose callbacks need those children.
        /// </summary>
        private void InitializeRowsColumns()
        {
            // Star widths 0.3 : 1 : 0.3 divide the width into 1.6 parts, so on a 320-point bar the
            // side columns get 60 each and the title gets 200.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });

            this.RowSpacing = 0;
            this.ColumnSpacing = 0;

            mainLabel = new Label();
            buttonLeft = new Image();
            buttonSave = new Button();
            iconRight = new Image();

            TapGestureRecognizer buttonLeftTap = new TapGestureRecognizer();
            // The command is bound by path, so it resolves against the binding context the
            // recognizer takes from this toolbar; a context without ButtonLeftCommand leaves taps
            // doing nothing.
            buttonLeftTap.SetBinding(TapGestureRecognizer.CommandProperty, "ButtonLeftCommand");
            buttonLeft.GestureRecognizers.Add(buttonLeftTap);

            TapGestureRecognizer iconRightTap = new TapGestureRecognizer();
            iconRightTap.SetBinding(TapGestureRecognizer.CommandProperty, "IconRightCommand");
            iconRight.GestureRecognizers.Add(iconRightTap);

            this.VerticalOptions = new LayoutOptions { Alignment = LayoutAlignment.Center };
            this.HorizontalOptions = new LayoutOptions { Alignment = LayoutAlignment.Center };

            // The title reuses the toolbar's Center options so it sits in the middle of column 1.
            mainLabel.VerticalOptions = this.VerticalOptions;
            mainLabel.HorizontalOptions = this.HorizontalOptions;
            mainLabel.VerticalTextAlignment = TextAlignment.Center;
            mainLabel.HorizontalTextAlignment = TextAlignment.Center;
            mainLabel.Text = LabelText;
            mainLabel.IsVisible = true;


            // A uniform margin of 6 insets the right icon on all four sides, while the left image
            // gets only a 5-point left inset.
            iconRight.Margin = 6;
            buttonLeft.Margin = new Thickness() { Left = 5 };
            buttonLeft.HorizontalOptions = new LayoutOptions { Alignment = LayoutAlignment.Start };

            mainLabel.TextColor = Color.White;
            mainLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            buttonSave.BackgroundColor = Color.FromHex("#5c2d91");
            buttonSave.CornerRadius = 10;
            buttonSave.TextColor = Color.White;
            buttonSave.Text = "Save";
            buttonSave.BorderWidth = 0;
            buttonSave.Margin = 8;
            buttonSave.HorizontalOptions = new LayoutOptions { Alignment = LayoutAlignment.End };
            // TypeIconLeft starts as null and ChooseIcon calls ToLower on it, so it is set to an
            // empty string first; this hides the left image until a known type is given.
            TypeIconLeft = "";
            ChooseIcon();

            ImageSourceText = "";


            // The save button runs the context's SaveCommand, and its enabled state follows that
            // command's CanExecute.
            buttonSave.SetBinding(Button.CommandProperty, "SaveCommand");

            Children.Add(buttonLeft, 0, 0);
            Children.Add(mainLabel, 1, 0);
            // The save button and the right icon both go into column 2 and overlap there; their
            // visibility flags decide which one shows.
            Children.Add(buttonSave, 2, 0);
            Children.Add(iconRight, 2, 0);
        }

        /// <summary>
        /// Maps a type name, ignoring case, to a bundled image: backicon, burgericon and crossicon
        /// pick the arrow, menu and cross images. Any other value hides the left image, and no
        /// branch sets IsVisible back to true.
        /// </summary>
        private void ChooseIcon()
        {
            if (TypeIconLeft.ToLower() == "backicon")
                buttonLeft.Source = "icon_arrow1.png";
            else if (TypeIconLeft.ToLower() == "burgericon")
                buttonLeft.Source = "icon_menu1.png";
            else if (TypeIconLeft.ToLower() == "crossicon")
                buttonLeft.Source = "icon_cross1.png";
            else
                buttonLeft.IsVisible = false;

        }
    }
}
