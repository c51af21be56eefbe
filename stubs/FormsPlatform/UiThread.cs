// Part of the Xamarin.Forms platform stand-in: the one UI thread, its loop and its SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace FormsPlatform
{
    /// <summary>
    /// The phone's main thread: runs queued work in order and is its own SynchronizationContext, so
    /// awaits in view-model code resume on it. It counts the async void methods started on it (their
    /// builders report to the context), which tells when the app's work is done.
    /// </summary>
    public sealed class UiThread : SynchronizationContext
    {
        private readonly object _lock = new object();
        private readonly Queue<(Action Work, bool Counted)> _queue = new Queue<(Action, bool)>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Thread _thread;
        private bool _busy;
        private int _operations;
        private long _lastWork;

        public UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        /// <summary>Raised on the UI thread when the queue has run empty after the app's work.</summary>
        public event Action WorkDone;

        /// <summary>Raised on the UI thread with an exception that escaped queued work.</summary>
        public event Action<Exception> UnhandledException;

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>Milliseconds since the app's last work on this thread.</summary>
        public long QuietMilliseconds
        {
            get { lock (_lock) return _busy || _queue.Count > 0 ? 0 : _clock.ElapsedMilliseconds - _lastWork; }
        }

        private bool IsQuiet
        {
            get { lock (_lock) return !_busy && _queue.Count == 0; }
        }

        public void BeginInvoke(Action work) => Enqueue(work, true);

        /// <summary>Runs work on the UI thread and waits for it; its exception comes back to the caller.</summary>
        public T Invoke<T>(Func<T> work, bool counted = true)
        {
            if (IsCurrent)
                return work();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { result = work(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, counted);
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Invoke(Action work) => Invoke<object>(() => { work(); return null; });

        /// <summary>
        /// Waits until no work is queued or running and no async void method is pending (unless
        /// waitingForUser says they wait for the user), steadily for a moment, as continuations of
        /// finished I/O come from other threads; false when the timeout passes first.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout, Func<bool> waitingForUser = null)
        {
            var deadline = _clock.Elapsed + timeout;
            for (int steady = 0; _clock.Elapsed < deadline; Thread.Sleep(10))
            {
                steady = IsQuiet && (_operations == 0 || waitingForUser?.Invoke() == true) ? steady + 1 : 0;
                if (steady == 3)
                    return true;
            }
            return false;
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state), true);

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public override SynchronizationContext CreateCopy() => this;

        internal void Enqueue(Action work, bool counted)
        {
            lock (_lock)
            {
                _queue.Enqueue((work, counted));
                Monitor.Pulse(_lock);
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            bool worked = false;
            while (true)
            {
                (Action Work, bool Counted) item;
                lock (_lock)
                {
                    while (_queue.Count == 0)
                        Monitor.Wait(_lock);
                    item = _queue.Dequeue();
                    _busy = true;
                }
                Run(item.Work);
                lock (_lock)
                {
                    _busy = false;
                    worked |= item.Counted;
                    _lastWork = item.Counted ? _clock.ElapsedMilliseconds : _lastWork;
                    if (_queue.Count > 0 || !worked)
                        continue;
                }
                worked = false;
                Run(() => WorkDone?.Invoke());
            }
        }

        private void Run(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                if (UnhandledException == null)
                    Console.Error.WriteLine("unhandled on the UI thread: " + e);
                UnhandledException?.Invoke(e);
            }
        }
    }
}
