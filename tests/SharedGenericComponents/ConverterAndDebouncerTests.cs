/*
 * Checks the culture-independent float formatting helpers, and the timing of EventDebouncer's
 * executeFirst and executeLast.
 */
using SharedGenericComponents;
using System.Globalization;
using System.Threading;
using Xunit;

namespace Lichtknarre.Tests.SharedGenericComponentsTests
{
    public class ConverterAndDebouncerTests
    {
        [Fact]
        public void FloatsUseTheDotFormatUnderACommaCulture()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            // German culture writes decimals with a comma, so a dot in the results shows that the
            // helpers ignore the thread's culture. The finally block restores the culture for
            // other tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", 1.5f.floatToStringWithStandartFormat());
                Assert.Equal(-2.25f, "-2.25".StringToFloatWithStandartFormat());
                Assert.Equal(926f, FloatStringConverter.StringToFloatWithStandartFormat(FloatStringConverter.floatToStringWithStandartFormat(926f)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void ExecuteFirstRunsTheFirstCallAndExecuteLastOnlyTheLast()
        {
            EventDebouncer debouncer = EventDebouncer.create(300);
            int firstCalls = 0;
            // executeFirst runs the first call at once and drops the second call within the 300
            // window.
            debouncer.executeFirst(() => firstCalls++);
            debouncer.executeFirst(() => firstCalls++);
            Assert.Equal(1, firstCalls);

            int lastValue = 0;
            int lastCalls = 0;
            EventDebouncer lastDebouncer = EventDebouncer.create(300);
            for (int i = 1; i <= 3; i++)
            {
                // Copied on each pass so that each closure keeps its own value.
                int value = i;
                lastDebouncer.executeLast(() => { lastValue = value; Interlocked.Increment(ref lastCalls); });
            }
            Assert.Equal(0, lastCalls);
            // The timer runs on the thread pool, which other tests may keep busy for a while.
            SpinWait.SpinUntil(() => Volatile.Read(ref lastCalls) > 0, 10000);
            // The extra 400 ms would catch a second, late run. Only one run happens, and it uses
            // the last value, 3.
            Thread.Sleep(400);
            Assert.Equal(1, lastCalls);
            Assert.Equal(3, lastValue);

            Thread.Sleep(400);
            // After another 400 ms the window is over, and executeFirst runs again.
            debouncer.executeFirst(() => firstCalls++);
            Assert.Equal(2, firstCalls);
        }
    }
}
