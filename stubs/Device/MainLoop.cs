// Phone stand-in (stubs/Device): the phone's one main (UI) thread. It runs a queue of work,
// the timers of Device.StartTimer and the animation ticker, and carries a SynchronizationContext
// so awaits on it come back to it, as the main looper of the phone does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace BelteNex.PhoneStandIn
{
    public sealed class MainLoop
    {
        readonly object _gate = new object();
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly List<LoopTimer> _timers = new List<LoopTimer>();
        readonly Thread _thread;
        readonly Stopwatch _clock = Stopwatch.StartNew();
        long _lastWork;
        MainContext _context;
        Action _running;

        public event Action<Exception> Fault;

        /// <summary>Runs on the main thread after each piece of work (the renderers' view of the pages).</summary>
        public Action AfterWork { get; set; }

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        /// <summary>Milliseconds since the loop last ran work (timers and ticks count as work).</summary>
        public long QuietFor { get { lock (_gate) return _clock.ElapsedMilliseconds - _lastWork; } }

        public bool HasQueuedWork { get { lock (_gate) return _queue.Count > 0; } }

        /// <summary>Async void methods started on the main thread that have not finished.</summary>
        public int PendingAsyncVoids => Volatile.Read(ref _context._asyncVoids);

        /// <summary>The longest a caller waits for the main thread to run its work, in ms.</summary>
        const int InvokeLimit = 60000;

        public void Post(Action action)
        {
            lock (_gate)
            {
                _queue.Enqueue(action);
                Monitor.Pulse(_gate);
            }
        }

        /// <summary>Runs on the main thread and waits for the result; exceptions reach the caller.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { result = func(); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            });
            if (!done.Wait(InvokeLimit))
            {
                var running = _running?.Method;
                throw new TimeoutException("The phone's main thread did not get to this work in " + InvokeLimit / 1000 + " s: it is blocked in "
                    + (running == null ? "(nothing)" : running.DeclaringType + "." + running.Name) + ".");
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        /// <summary>Calls callback every interval on the main thread while it returns true.</summary>
        public object StartTimer(TimeSpan interval, Func<bool> callback) => StartTimer(interval, callback, false);

        internal object StartTimer(TimeSpan interval, Func<bool> callback, bool platform)
        {
            var ms = Math.Max(1, (long)interval.TotalMilliseconds);
            var timer = new LoopTimer { Interval = ms, Callback = callback, Platform = platform };
            lock (_gate)
            {
                timer.Due = _clock.ElapsedMilliseconds + ms;
                _timers.Add(timer);
                Monitor.Pulse(_gate);
            }
            return timer;
        }

        public void StopTimer(object timer)
        {
            lock (_gate)
                _timers.Remove((LoopTimer)timer);
        }

        /// <summary>
        /// Stops the timers an app started and forgets its async handlers still waiting (a new app
        /// starts in this process). Runs on the main thread.
        /// </summary>
        public void StopAppTimers()
        {
            lock (_gate)
                _timers.RemoveAll(t => !t.Platform);
            _context = new MainContext(this);
            SynchronizationContext.SetSynchronizationContext(_context);
        }

        void Run()
        {
            _context = new MainContext(this);
            SynchronizationContext.SetSynchronizationContext(_context);
            while (true)
            {
                Action work = null;
                lock (_gate)
                {
                    while (work == null)
                    {
                        var now = _clock.ElapsedMilliseconds;
                        long next = long.MaxValue;
                        foreach (var t in _timers.ToArray())
                        {
                            if (t.Due <= now && !t.Queued)
                            {
                                t.Queued = true;
                                var timer = t;
                                _queue.Enqueue(() => Fire(timer));
                            }
                            else if (!t.Queued)
                                next = Math.Min(next, t.Due);
                        }
                        if (_queue.Count > 0)
                        {
                            work = _queue.Dequeue();
                            break;
                        }
                        var wait = next == long.MaxValue ? Timeout.Infinite : (int)Math.Max(1, next - now);
                        Monitor.Wait(_gate, wait);
                    }
                }
                try
                {
                    _running = work;
                    work();
                }
                catch (Exception ex)
                {
                    Fault?.Invoke(ex);
                }
                try
                {
                    AfterWork?.Invoke();
                }
                catch (Exception ex)
                {
                    Fault?.Invoke(ex);
                }
                lock (_gate)
                    _lastWork = _clock.ElapsedMilliseconds;
            }
        }

        void Fire(LoopTimer timer)
        {
            bool again = false;
            try
            {
                lock (_gate)
                {
                    if (!_timers.Contains(timer))
                        return;
                }
                again = timer.Callback();
            }
            finally
            {
                lock (_gate)
                {
                    timer.Queued = false;
                    if (again && _timers.Contains(timer))
                        timer.Due = _clock.ElapsedMilliseconds + timer.Interval;
                    else
                        _timers.Remove(timer);
                }
            }
        }

        sealed class LoopTimer
        {
            public long Interval;
            public long Due;
            public bool Queued;
            public bool Platform;
            public Func<bool> Callback;
        }

        sealed class MainContext : SynchronizationContext
        {
            readonly MainLoop _loop;
            internal int _asyncVoids;

            public MainContext(MainLoop loop) { _loop = loop; }

            public override void Post(SendOrPostCallback d, object state) => _loop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _loop.Invoke(() => d(state));

            public override void OperationStarted() => Interlocked.Increment(ref _asyncVoids);

            public override void OperationCompleted() => Interlocked.Decrement(ref _asyncVoids);

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
