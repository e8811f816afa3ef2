/*
 * Checks that stopping HighResolutionTimer without waiting and starting it again at once leaves
 * only one tick thread. Every Elapsed call after the restart comes from a single thread.
 */
using SharedGenericComponents;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;

namespace Lichtknarre.Tests.SharedGenericComponentsTests
{
    public class HighResolutionTimerTests
    {
        [Fact]
        public void StartRightAfterStopWithoutWaitingTicksOnOneThread()
        {
            var timer = new HighResolutionTimer(50);
            var threads = new ConcurrentDictionary<int, bool>();
            var ticked = new ManualResetEventSlim();
            timer.Elapsed += (sender, e) => { threads[Thread.CurrentThread.ManagedThreadId] = true; ticked.Set(); };
            timer.Start();
            Assert.True(ticked.Wait(2000));
            // the timer's thread sleeps till its next tick
            Thread.Sleep(10);
            timer.Stop(wait: false);
            // Cleared so that only ticks after the restart count. Stop(wait: true) ends the
            // ticking before the check.
            threads.Clear();
            timer.Start();
            Thread.Sleep(300);
            timer.Stop(wait: true);
            Assert.Single(threads);
        }
    }
}
