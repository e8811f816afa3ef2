using System;
using System.Diagnostics;
using System.Threading;

namespace SharedGenericComponents
{
    public class HighResolutionTimerElapsedEventArgs : EventArgs
    {
        /// <summary>
        /// The milliseconds since the previous tick.
        /// </summary>
        public double Delay { get; private set; }

        public HighResolutionTimerElapsedEventArgs(double delay)
        {
            Delay = delay;
        }
    }

    /// <summary>
    /// A timer that ticks every interval (in milliseconds) on its own thread.
    /// </summary>
    public class HighResolutionTimer
    {
        private float interval;
        /// <summary>
        /// volatile so the timer thread sees a Stop made from another thread.
        /// </summary>
        private volatile bool isRunning;
        private Thread thread;

        public bool UseHighPriorityThread { get; set; }
        public event EventHandler<HighResolutionTimerElapsedEventArgs> Elapsed;

        public HighResolutionTimer(float interval)
        {
            this.interval = interval;
        }

        public void Start()
        {
            isRunning = true;
            thread = new Thread(run);
            thread.IsBackground = true;
            // The priority is read only here; changing UseHighPriorityThread takes effect at the
            // next Start.
            thread.Priority = UseHighPriorityThread ? ThreadPriority.Highest : ThreadPriority.Normal;
            thread.Start();
        }

        /// <summary>
        /// Stops the timer; with wait it waits for a running tick, unless it is called from inside a tick.
        /// </summary>
        public void Stop(bool wait)
        {
            isRunning = false;
            // Joining its own thread from inside a tick would never return.
            if (wait && thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        private void run()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            double lastTick = 0;
            double nextTick = interval;
            // A second Start replaces thread, so an older loop ends at its next check and only the
            // newest thread ticks.
            while (isRunning && thread == Thread.CurrentThread)
            {
                double now = stopwatch.Elapsed.TotalMilliseconds;
                if (now < nextTick)
                {
                    // Sleeps one ms less than the remaining time and rechecks, because Sleep can
                    // overshoot. With 4.6 ms left it sleeps 3 ms.
                    Thread.Sleep(Math.Max(0, (int)(nextTick - now) - 1));
                    continue;
                }
                // Advanced from the planned tick, not from now, so lateness does not accumulate. A
                // handler that overruns several intervals is followed by back-to-back ticks.
                nextTick += interval;
                // The first Delay is measured from the start of the thread.
                Elapsed?.Invoke(this, new HighResolutionTimerElapsedEventArgs(now - lastTick));
                lastTick = now;
            }
        }
    }
}
