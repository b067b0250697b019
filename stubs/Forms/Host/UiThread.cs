// Stand-in for the phone's UI (main) thread: one thread that runs posted work in order, with its own
// SynchronizationContext, so that awaits started on it come back to it. The device and tests run the app on it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Internals
{
    public sealed class UiThread : SynchronizationContext
    {
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly Thread _thread;
        private readonly Stopwatch _sinceLastWork = Stopwatch.StartNew();
        private bool _busy;
        private int _operations;

        public static UiThread Current { get; private set; }

        public Exception LastError { get; private set; }

        public UiThread()
        {
            Current = this;
            _thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            _thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        // async void methods started on the UI thread (the app's handlers and commands) count as work until they end
        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public void Enqueue(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>Runs the function on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsUiThread)
            {
                return function();
            }
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new AggregateException(error);
            }
            return result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>Waits until no work has run on the UI thread for quietMs milliseconds and no async handler is
        /// running, unless the app waits for the user (or timeoutMs passed).</summary>
        public void WaitIdle(int quietMs = 150, int timeoutMs = 10000, Func<bool> waitingForUser = null)
        {
            var total = Stopwatch.StartNew();
            while (total.ElapsedMilliseconds < timeoutMs)
            {
                lock (_queue)
                {
                    if (_queue.Count == 0 && !_busy && _sinceLastWork.ElapsedMilliseconds >= quietMs
                        && (_operations <= 0 || waitingForUser?.Invoke() == true))
                    {
                        return;
                    }
                }
                Thread.Sleep(10);
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next;
                lock (_queue)
                {
                    while (_queue.Count == 0)
                    {
                        Monitor.Wait(_queue);
                    }
                    next = _queue.Dequeue();
                    _busy = true;
                }
                // An exception thrown by posted work is logged and the loop goes on, unlike
                // Android's main thread, where it would crash the app.
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    LastError = e;
                    DeviceHost.Log("error: " + e);
                }
                finally
                {
                    lock (_queue)
                    {
                        _busy = false;
                        _sinceLastWork.Restart();
                    }
                }
            }
        }
    }
}
