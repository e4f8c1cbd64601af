// Stand-in for the phone's main (UI) thread: one thread running a queue of work, as Android's main looper does.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Phone
{
    /// <summary>
    /// The main thread: runs posted work one item at a time and is the SynchronizationContext of the
    /// code it runs, so awaits in app code come back to it.
    /// </summary>
    internal sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Thread _thread;
        private int _operations;
        private int _busy;
        private long _lastActivity;

        public MainLoop()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "Main thread" };
            _thread.Start();
        }

        /// <summary>Run after each item of work (the screen update).</summary>
        public Action AfterEachItem { get; set; }

        /// <summary>Told of exceptions that escape an item of work (an app crash on a phone).</summary>
        public Action<Exception> UnhandledException { get; set; }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public void Enqueue(Action action)
        {
            Interlocked.Exchange(ref _lastActivity, _clock.ElapsedMilliseconds);
            _queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>An async void method started on this context.</summary>
        public override void OperationStarted()
        {
            Interlocked.Increment(ref _operations);
        }

        /// <summary>An async void method started on this context has ended.</summary>
        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _operations);
            Interlocked.Exchange(ref _lastActivity, _clock.ElapsedMilliseconds);
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it; its exception is thrown to the caller.
        /// </summary>
        public void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }

            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// Starts the function on the main thread; the task ends with the function's task.
        /// </summary>
        public Task<T> InvokeAsync<T>(Func<Task<T>> function)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(async () =>
            {
                try
                {
                    result.SetResult(await function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task;
        }

        /// <summary>
        /// True when no work is queued or running, no async void method started here is still
        /// running, and nothing happened for the settle time.
        /// </summary>
        public bool IsIdle(TimeSpan settle)
        {
            return _queue.Count == 0
                && Volatile.Read(ref _busy) == 0
                && Volatile.Read(ref _operations) <= 0
                && _clock.ElapsedMilliseconds - Interlocked.Read(ref _lastActivity) >= settle.TotalMilliseconds;
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref _busy, 1);
                Run(item);
                Run(AfterEachItem);
                Interlocked.Exchange(ref _lastActivity, _clock.ElapsedMilliseconds);
                Volatile.Write(ref _busy, 0);
            }
        }

        private void Run(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                UnhandledException?.Invoke(e);
            }
        }
    }
}
