// Stand-in for Rg.Plugins.Popup (1.x): the popup animations set from XAML. Nothing is drawn, so they only hold their settings.
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// The animation a popup page shows and hides with.
    /// </summary>
    public interface IPopupAnimation
    {
    }

    /// <summary>
    /// Scales and moves the popup in and out, fading its background.
    /// </summary>
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }

        public MoveAnimationOptions PositionOut { get; set; }

        public double ScaleIn { get; set; }

        public double ScaleOut { get; set; }

        public uint DurationIn { get; set; }

        public uint DurationOut { get; set; }

        public Easing EasingIn { get; set; }

        public Easing EasingOut { get; set; }

        public bool HasBackgroundAnimation { get; set; }
    }
}
