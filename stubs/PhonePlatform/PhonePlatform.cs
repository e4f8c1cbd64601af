// Stand-in for the phone platform (Xamarin.Forms.Platform.Android's Forms.Init and the activity):
// makes Xamarin.Forms run in a console process, with a main thread, a screen and a user who
// answers dialogs. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// The phone: call Init once, then run app code on its main thread with Run / RunAsync.
    /// </summary>
    public static class PhonePlatform
    {
        private static readonly object _lock = new object();
        private static readonly List<Uri> _openedUris = new List<Uri>();
        private static readonly List<Page> _shownPages = new List<Page>();
        private static readonly List<Exception> _errors = new List<Exception>();
        private static readonly TaskCompletionSource<bool> _quit = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private static MainLoop _loop;
        private static PlatformServices _services;

        /// <summary>
        /// Where the app's files live (Application.Properties, isolated storage).
        /// </summary>
        public static string DataFolder { get; private set; }

        /// <summary>
        /// Where the phone prints what it shows (pages, alerts, opened links, crashes); null for silence.
        /// </summary>
        public static TextWriter Log { get; set; } = Console.Out;

        /// <summary>
        /// Sets Xamarin.Forms up on this process with the data folder (made if missing) and starts the
        /// main thread. Called again (say by the next test) it keeps the main thread, takes the new
        /// data folder, stops the timers the previous app started (a new launch is a new process)
        /// and forgets what was recorded and planned.
        /// </summary>
        public static void Init(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);

            lock (_lock)
            {
                _openedUris.Clear();
                _shownPages.Clear();
                _errors.Clear();
            }
            User.Reset();

            if (_loop != null)
            {
                _services.StopTimers();
                return;
            }

            _loop = new MainLoop
            {
                AfterEachItem = Screen.Update,
                UnhandledException = RecordError,
            };
            _services = new PlatformServices(_loop);
            Device.PlatformServices = _services;
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.SetFlags(new List<string>());
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesStore());
            User.Listen();
        }

        /// <summary>
        /// True on the main thread.
        /// </summary>
        public static bool IsMainThread => Loop.IsMainThread;

        /// <summary>
        /// Runs the action on the main thread and waits for it; its exception is thrown here.
        /// </summary>
        public static void Run(Action action)
        {
            Loop.Invoke(action);
        }

        /// <summary>
        /// Runs the function on the main thread and returns its result.
        /// </summary>
        public static T Run<T>(Func<T> function)
        {
            var result = default(T);
            Loop.Invoke(() => result = function());
            return result;
        }

        /// <summary>
        /// Starts the function on the main thread; the task ends when the function's task does.
        /// </summary>
        public static Task RunAsync(Func<Task> function)
        {
            return Loop.InvokeAsync(async () =>
            {
                await function();
                return true;
            });
        }

        /// <summary>
        /// Starts the function on the main thread; the task ends with the function's result.
        /// </summary>
        public static Task<T> RunAsync<T>(Func<Task<T>> function)
        {
            return Loop.InvokeAsync(function);
        }

        /// <summary>
        /// Waits until the main thread is idle: nothing queued or running, no async void method
        /// started on it still running, and quiet for a moment (timers may still be pending).
        /// </summary>
        /// <returns>False when the timeout (30 s by default) passed first.</returns>
        public static bool WaitIdle(TimeSpan? timeout = null)
        {
            var settle = TimeSpan.FromMilliseconds(50);
            var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            while (!Loop.IsIdle(settle))
            {
                if (DateTime.UtcNow > deadline)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Waits until the condition, checked on the main thread, holds.
        /// </summary>
        /// <returns>False when the timeout (30 s by default) passed first.</returns>
        public static bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            while (!Run(condition))
            {
                if (DateTime.UtcNow > deadline)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// The page the user sees: the top modal page, else the MainPage, down to the page shown
        /// inside its NavigationPage, flyout page or tabbed page.
        /// </summary>
        public static Page CurrentPage => Run(() => Screen.CurrentPage);

        /// <summary>
        /// Each page that came on screen, in order.
        /// </summary>
        public static IReadOnlyList<Page> ShownPages
        {
            get { lock (_lock) return _shownPages.ToList(); }
        }

        /// <summary>
        /// Each link the app opened (Device.OpenUri), in order.
        /// </summary>
        public static IReadOnlyList<Uri> OpenedUris
        {
            get { lock (_lock) return _openedUris.ToList(); }
        }

        /// <summary>
        /// Exceptions that escaped work on the main thread (a crash on a phone), in order.
        /// </summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (_lock) return _errors.ToList(); }
        }

        /// <summary>
        /// Ends when the app quits (Application.Quit or Quit).
        /// </summary>
        public static Task Quitted => _quit.Task;

        /// <summary>
        /// Closes the app: Quitted ends.
        /// </summary>
        public static void Quit()
        {
            if (_quit.TrySetResult(true))
                Write("[quit]");
        }

        internal static void Write(string line)
        {
            var log = Log;
            if (log == null)
                return;
            lock (log)
                log.WriteLine(line);
        }

        internal static void RecordOpenedUri(Uri uri)
        {
            lock (_lock)
                _openedUris.Add(uri);
            Write($"[open uri] {uri}");
        }

        internal static void RecordShownPage(Page page)
        {
            lock (_lock)
                _shownPages.Add(page);
            Write($"[page] {page.GetType().Name}");
        }

        private static void RecordError(Exception e)
        {
            lock (_lock)
                _errors.Add(e);
            Write($"[crash] {e}");
        }

        private static MainLoop Loop => _loop ?? throw new InvalidOperationException("Call PhonePlatform.Init first.");

        /// <summary>
        /// The person holding the phone: answers the alerts and action sheets the app shows (accept,
        /// or the first button, unless answers were planned) and keeps what was shown.
        /// </summary>
        public static class User
        {
            /// <summary>Planned to tap an alert's or action sheet's cancel button, whatever its text.</summary>
            public const string CancelButton = "\u0001cancel";

            private static readonly object _subscriber = new object();
            private static readonly Queue<string> _planned = new Queue<string>();
            private static readonly List<ShownDialog> _shown = new List<ShownDialog>();

            /// <summary>
            /// Each alert and action sheet shown, with the button tapped, in order.
            /// </summary>
            public static IReadOnlyList<ShownDialog> Shown
            {
                get { lock (_shown) return _shown.ToList(); }
            }

            /// <summary>
            /// Plans the buttons (by their text, or CancelButton) to tap on the next dialogs, in order.
            /// </summary>
            public static void Answer(params string[] buttons)
            {
                lock (_planned)
                {
                    foreach (var button in buttons)
                        _planned.Enqueue(button);
                }
            }

            /// <summary>
            /// Plans to tap the cancel button of the next dialog.
            /// </summary>
            public static void AnswerCancel()
            {
                Answer(CancelButton);
            }

            internal static void Reset()
            {
                lock (_planned)
                    _planned.Clear();
                lock (_shown)
                    _shown.Clear();
            }

            internal static void Listen()
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(_subscriber, Page.AlertSignalName, OnAlert);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(_subscriber, Page.ActionSheetSignalName, OnActionSheet);
            }

            private static void OnAlert(Page page, AlertArguments arguments)
            {
                var planned = NextPlanned();
                var answer = planned == null ? arguments.Accept ?? arguments.Cancel
                    : planned == CancelButton ? arguments.Cancel
                    : planned;
                var dialog = new ShownDialog
                {
                    Kind = "alert",
                    PageName = page.GetType().Name,
                    Title = arguments.Title,
                    Message = arguments.Message,
                    Accept = arguments.Accept,
                    Cancel = arguments.Cancel,
                    Buttons = new List<string>(),
                    Answer = answer,
                };
                Record(dialog);
                var accepted = arguments.Accept != null && answer == arguments.Accept;
                // The user taps once the dialog is up: the answer comes as a later item of work.
                Device.BeginInvokeOnMainThread(() => arguments.SetResult(accepted));
            }

            private static void OnActionSheet(Page page, ActionSheetArguments arguments)
            {
                var buttons = arguments.Buttons?.ToList() ?? new List<string>();
                var planned = NextPlanned();
                var answer = planned == null ? buttons.FirstOrDefault() ?? arguments.Destruction ?? arguments.Cancel
                    : planned == CancelButton ? arguments.Cancel
                    : planned;
                var dialog = new ShownDialog
                {
                    Kind = "action sheet",
                    PageName = page.GetType().Name,
                    Title = arguments.Title,
                    Cancel = arguments.Cancel,
                    Destruction = arguments.Destruction,
                    Buttons = buttons,
                    Answer = answer,
                };
                Record(dialog);
                Device.BeginInvokeOnMainThread(() => arguments.SetResult(answer));
            }

            private static string NextPlanned()
            {
                lock (_planned)
                    return _planned.Count > 0 ? _planned.Dequeue() : null;
            }

            private static void Record(ShownDialog dialog)
            {
                lock (_shown)
                    _shown.Add(dialog);
                Write(dialog.ToString());
            }
        }
    }
}
