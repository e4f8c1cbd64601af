// Stand-in for Rg.Plugins.Popup (1.x): PopupPage, the page shown above the app's pages by PopupNavigation.
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A content page shown on the popup stack. Nothing is drawn here, so the animation is only held.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

        public static readonly BindableProperty IsAnimatingProperty =
            BindableProperty.Create(nameof(IsAnimating), typeof(bool), typeof(PopupPage), true);

        public IPopupAnimation Animation
        {
            get { return (IPopupAnimation)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        public bool IsAnimating
        {
            get { return (bool)GetValue(IsAnimatingProperty); }
            set { SetValue(IsAnimatingProperty, value); }
        }

        /// <summary>
        /// A tap on the dimmed background around the popup: the page is closed when
        /// <see cref="OnBackgroundClicked"/> says so. Returns that answer.
        /// </summary>
        public bool SendBackgroundClick()
        {
            bool close = OnBackgroundClicked();
            if (close)
                PopupNavigation.RemovePageAsync(this);
            return close;
        }

        /// <summary>
        /// Whether a tap on the background closes the popup; true unless overridden.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}
