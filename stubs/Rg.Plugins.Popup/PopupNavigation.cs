// Stand-in for Rg.Plugins.Popup (1.x): PopupNavigation, the stack of popup pages above the app's pages.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Keeps the popups shown, the last pushed on top. A pushed page gets the application as its
    /// parent (so bindings, resources and alerts work) and its appearing call; a removed page gets its
    /// disappearing call. Popping an empty stack does nothing. Work is done on the main thread when
    /// one is running.
    /// </summary>
    public static class PopupNavigation
    {
        private static readonly object Gate = new object();
        private static readonly List<PopupPage> Stack = new List<PopupPage>();

        /// <summary>
        /// The popups shown, bottom first.
        /// </summary>
        public static IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (Gate)
                    return Stack.ToArray();
            }
        }

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            return OnMainThread(() =>
            {
                lock (Gate)
                {
                    if (Stack.Contains(page))
                        throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                    Stack.Add(page);
                }
                if (Application.Current != null)
                    page.Parent = Application.Current;
                page.SendAppearing();
            });
        }

        public static Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                PopupPage page;
                lock (Gate)
                {
                    if (Stack.Count == 0)
                        return;
                    page = Stack[Stack.Count - 1];
                    Stack.RemoveAt(Stack.Count - 1);
                }
                page.SendDisappearing();
            });
        }

        public static Task PopAllAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                PopupPage[] pages;
                lock (Gate)
                {
                    pages = Stack.ToArray();
                    Stack.Clear();
                }
                for (int i = pages.Length - 1; i >= 0; i--)
                    pages[i].SendDisappearing();
            });
        }

        public static Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(() =>
            {
                lock (Gate)
                {
                    if (!Stack.Remove(page))
                        return;
                }
                page.SendDisappearing();
            });
        }

        private static Task OnMainThread(Action action)
        {
            bool invokeRequired;
            try
            {
                invokeRequired = Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                // No platform started: there is no main thread to go to.
                invokeRequired = false;
            }
            if (!invokeRequired)
            {
                try
                {
                    action();
                    return Task.CompletedTask;
                }
                catch (Exception ex)
                {
                    return Task.FromException(ex);
                }
            }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }
    }
}
