// Stand-in for Android.OS.Looper and Handler (Mono.Android): one main looper thread with a SynchronizationContext that runs posted work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic] static Looper _mine;
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        int _pending;
        internal Thread Thread { get; private set; }
        internal bool Idle => Volatile.Read(ref _pending) == 0;

        public static Looper MainLooper { get; private set; }
        public static Looper MyLooper() => _mine;

        internal static void PrepareMainLooper()
        {
            var looper = new Looper();
            var ready = new ManualResetEventSlim();
            // The main looper is a separate background thread, not the process's first thread as
            // on Android.
            looper.Thread = new Thread(() =>
            {
                _mine = looper;
                SynchronizationContext.SetSynchronizationContext(new LooperContext(looper));
                ready.Set();
                foreach (var work in looper._queue.GetConsumingEnumerable())
                {
                    // A throwing action is reported and the loop moves on to the next one, whereas
                    // on Android an uncaught exception on the main thread ends the process.
                    try { work(); }
                    catch (Exception e) { AndroidStandIn.Device.ReportCrash(e); }
                    finally { Interlocked.Decrement(ref looper._pending); }
                }
            }) { IsBackground = true, Name = "main" };
            looper.Thread.Start();
            ready.Wait();
            MainLooper = looper;
        }

        internal void Post(Action work) { Interlocked.Increment(ref _pending); _queue.Add(work); }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper _looper;
            public LooperContext(Looper looper) { _looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (MyLooper() == _looper) d(state);
                else { using var done = new ManualResetEventSlim(); _looper.Post(() => { try { d(state); } finally { done.Set(); } }); done.Wait(); }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;
        public Handler(Looper looper) { _looper = looper; }
        public bool Post(Action action) { _looper.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => _looper.Post(action));
            return true;
        }
    }
}
