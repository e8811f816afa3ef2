using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SharedGenericComponents
{
    /// <summary>
    /// Runs an action once after a time, on the UI thread when the program has one: the thread of its open window,
    /// else the synchronization context of the caller (before the window is shown).
    /// </summary>
    public static class Delay
    {
        public static void executeAfter(int milliseconds, Action action)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Delay(milliseconds).ContinueWith((task) =>
            {
                if (Application.OpenForms.Count > 0)
                {
                    Application.OpenForms[0].BeginInvoke(action);
                }
                else if (context != null)
                {
                    context.Post((state) => action(), null);
                }
                else
                {
                    action();
                }
            });
        }
    }
}
