using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SharedGenericComponents
{
    /// <summary>
    /// Runs an action once after a time, on the UI thread (the thread of the program's open window) when the program has one.
    /// </summary>
    public static class Delay
    {
        public static void executeAfter(int milliseconds, Action action)
        {
            Task.Delay(milliseconds).ContinueWith((task) =>
            {
                if (Application.OpenForms.Count > 0)
                {
                    Application.OpenForms[0].BeginInvoke(action);
                }
                else
                {
                    action();
                }
            });
        }
    }
}
