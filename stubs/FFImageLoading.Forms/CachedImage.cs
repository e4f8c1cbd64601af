// Stand-in for FFImageLoading.Forms: CachedImage, an image view that loads through FFImageLoading's cache.
// Nothing is drawn here (no renderer), so no image is ever loaded and Success is never raised.
using System;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An image view with the loading options the XAML sets.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty FadeAnimationEnabledProperty =
            BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool?), typeof(CachedImage), null);

        public static readonly BindableProperty LoadingDelayProperty =
            BindableProperty.Create(nameof(LoadingDelay), typeof(int?), typeof(CachedImage), null);

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty TransparencyEnabledProperty =
            BindableProperty.Create(nameof(TransparencyEnabled), typeof(bool?), typeof(CachedImage), null);

        public static readonly BindableProperty BitmapOptimizationsProperty =
            BindableProperty.Create(nameof(BitmapOptimizations), typeof(bool?), typeof(CachedImage), null);

        /// <summary>
        /// Raised by the renderer when the image has loaded.
        /// </summary>
#pragma warning disable CS0067 // no renderer here to raise it
        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;
#pragma warning restore CS0067

        public bool? FadeAnimationEnabled
        {
            get { return (bool?)GetValue(FadeAnimationEnabledProperty); }
            set { SetValue(FadeAnimationEnabledProperty, value); }
        }

        public int? LoadingDelay
        {
            get { return (int?)GetValue(LoadingDelayProperty); }
            set { SetValue(LoadingDelayProperty, value); }
        }

        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }

        public bool? TransparencyEnabled
        {
            get { return (bool?)GetValue(TransparencyEnabledProperty); }
            set { SetValue(TransparencyEnabledProperty, value); }
        }

        public bool? BitmapOptimizations
        {
            get { return (bool?)GetValue(BitmapOptimizationsProperty); }
            set { SetValue(BitmapOptimizationsProperty, value); }
        }
    }

    /// <summary>
    /// Arguments of the events a CachedImage raises.
    /// </summary>
    public static class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }
    }
}
