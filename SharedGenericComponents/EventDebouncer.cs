using System;
using System.Diagnostics;
using System.Threading;

namespace SharedGenericComponents
{
    /// <summary>
    /// Debounces repeated events: executeFirst runs the first call and drops the repeats within the time,
    /// executeLast runs only the last call, once the time has passed without a new one.
    /// </summary>
    public class EventDebouncer
    {
        private int milliseconds;
        private Stopwatch sinceFirst;
        private Timer lastTimer;

        public static EventDebouncer create(int milliseconds)
        {
            return new EventDebouncer(milliseconds);
        }

        private EventDebouncer(int milliseconds)
        {
            this.milliseconds = milliseconds;
        }

        public void executeFirst(Action action)
        {
            lock (this)
            {
                if (sinceFirst != null && sinceFirst.ElapsedMilliseconds < milliseconds)
                {
                    return;
                }
                sinceFirst = Stopwatch.StartNew();
            }
            action();
        }

        public void executeLast(Action action)
        {
            lock (this)
            {
                lastTimer?.Dispose();
                lastTimer = new Timer((state) => action(), null, milliseconds, Timeout.Infinite);
            }
        }
    }
}
