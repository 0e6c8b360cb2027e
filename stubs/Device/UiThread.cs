// Stands in for the phone's main (UI) thread: one thread running posted work, awaited continuations and timers in order.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Xamarin.Forms.Internals;

namespace BriteDex.Device
{
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(Action, object)> queue = new BlockingCollection<(Action, object)>();
        readonly Thread thread;
        int operations;
        volatile bool busy;

        public UiThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        // Runs after every piece of work (the platform's bookkeeping).
        public Action AfterWork { get; set; }

        public DateTime LastWork { get; private set; } = DateTime.UtcNow;

        // No work running or waiting.
        public bool Idle => !busy && queue.Count == 0;

        // Async void methods (event handlers) started on this thread and not yet finished.
        public int Operations => operations;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((() => d(state), state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add((() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                }, null));
                done.Wait();
            }
            if (error != null)
                throw error;
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                busy = true;
                try
                {
                    work.Item1();
                    AfterWork?.Invoke();
                }
                catch (Exception e)
                {
                    // On Android an unhandled exception on the UI thread ends the app; here it is shown and the phone goes on.
                    Console.WriteLine("! unhandled " + e);
                }
                // Animation frames (posted with their Ticker) do not count as the app being at work.
                if (!(work.Item2 is Ticker))
                    LastWork = DateTime.UtcNow;
                busy = false;
            }
        }
    }
}
