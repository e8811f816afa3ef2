using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SharedGenericComponents
{
    /// <summary>
    /// Runs an action once after a time, on the UI thread when the program has one.
    /// </summary>
    public static class Delay
    {
        public static void executeAfter(int milliseconds, Action action)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Delay(milliseconds).ContinueWith((task) =>
            {
                if (context == null && Application.OpenForms.Count > 0)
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
