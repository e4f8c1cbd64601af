// Stand-in for Xamarin.Forms.Platform.Android's AndroidPlatformServices: Device.PlatformServices on a console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// What Xamarin.Forms asks of the device: the main thread, timers, opening links, font sizes,
    /// storage. Nothing is drawn, so native sizes are zero and animations end at once.
    /// </summary>
    internal sealed class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly MainLoop _loop;
        private readonly HashSet<Timer> _timers = new HashSet<Timer>();

        public PlatformServices(MainLoop loop)
        {
            _loop = loop;
        }

        public bool IsInvokeRequired => !_loop.IsMainThread;

        /// <summary>
        /// Always Light here, whereas Android reports the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            _loop.Enqueue(action);
        }

        public Ticker CreateTicker()
        {
            // Animations jump to their end here; Android steps them on the device's frame timer.
            return new NoAnimationTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        [Obsolete]
        public string GetMD5Hash(string input)
        {
            return GetHash(input);
        }

        /// <summary>
        /// Android's sizes, in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here; Android looks the name up among its system colours.
        /// </summary>
        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorage(PhonePlatform.DataFolder);
        }

        public void OpenUriAction(Uri uri)
        {
            // Only recorded here; Android starts an activity that opens the link.
            PhonePlatform.RecordOpenedUri(uri);
        }

        /// <summary>
        /// Runs the callback on the main thread after each interval while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Enqueue(() =>
            {
                lock (_timers)
                {
                    if (!_timers.Contains(timer))
                        return;
                }
                bool again;
                try
                {
                    again = callback();
                }
                catch
                {
                    Forget(timer);
                    throw;
                }
                if (again)
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    Forget(timer);
            }));
            lock (_timers)
                _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            PhonePlatform.Quit();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Always zero here; Android measures the native view.
            return new SizeRequest(Size.Zero);
        }

        /// <summary>
        /// Stops every timer started so far: the app that started them is gone.
        /// </summary>
        internal void StopTimers()
        {
            lock (_timers)
            {
                foreach (Timer timer in _timers)
                    timer.Dispose();
                _timers.Clear();
            }
        }

        private void Forget(Timer timer)
        {
            lock (_timers)
                _timers.Remove(timer);
            timer.Dispose();
        }

        /// <summary>
        /// Animations are off (nothing is drawn): they jump to their end values at once.
        /// </summary>
        private sealed class NoAnimationTicker : Ticker
        {
            public override bool SystemEnabled => false;

            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }
}
