using ClassLibraryPlugin;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using WiimoteLib;
using Xunit;

namespace Lichtknarre.Tests.Wii4LEDsTrackerTests
{
    [CollectionDefinition("Wii4LEDsTracker", DisableParallelization = true)]
    public class TrackerCollection : ICollectionFixture<TrackerHost>
    {
    }

    // Hosts the plugin as the main app does: on a UI thread with a message loop, its events subscribed,
    // onTrackerInit called; the remotes are stand-in files in a temp folder, which is also the current directory.
    public class TrackerHost : IDisposable
    {
        public static readonly string[] serials = { "G1", "G2", "G3", "G4", "G5" };
        public readonly string folder = Path.Combine(Path.GetTempPath(), "lk-tracker-" + Guid.NewGuid().ToString("N"));
        public readonly ConcurrentQueue<string> connected = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> disconnected = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> jumps = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<KeyValuePair<string, DeviceInfo>> updates = new ConcurrentQueue<KeyValuePair<string, DeviceInfo>>();
        public global::Wii4LEDsTracker.Wii4LEDsTracker plugin;
        private string oldCurrentDirectory = Directory.GetCurrentDirectory();
        private Control invoker;

        public TrackerHost()
        {
            Directory.CreateDirectory(Path.Combine(folder, "remotes"));
            Directory.SetCurrentDirectory(folder);
            Environment.SetEnvironmentVariable("WIIMOTE_STANDIN_DIR", Path.Combine(folder, "remotes"));
            foreach (string serial in serials)
                setRemote(serial, pattern());
            var ready = new ManualResetEvent(false);
            var uiThread = new Thread(() =>
            {
                invoker = new Control();
                invoker.CreateControl();
                plugin = new global::Wii4LEDsTracker.Wii4LEDsTracker();
                plugin.onDeviceConnected += (id, info) => connected.Enqueue(id);
                plugin.onDeviceDisconnected += (id, info) => disconnected.Enqueue(id);
                plugin.onTriggerJumpToTab += (id, info) => jumps.Enqueue(id);
                plugin.onDeviceUpdate += (id, deviceInfo, info) => updates.Enqueue(new KeyValuePair<string, DeviceInfo>(id, deviceInfo));
                plugin.onTrackerInit(null);
                ready.Set();
                Application.Run();
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            ready.WaitOne();
            waitFor(() => serials.All(connected.Contains), "all remotes connected", 20000);
        }

        public void Dispose()
        {
            ui(() => { plugin.onTrackerDeInit(); Application.ExitThread(); });
            Directory.SetCurrentDirectory(oldCurrentDirectory);
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        public void ui(Action action)
        {
            invoker.Invoke(action);
        }

        // the four-LED pattern as the default calibration expects it, seen from the middle of the camera
        public static WiimoteState pattern(float dx = 0, float lineY = 380, int missing = -1, bool none = false)
        {
            var ws = new WiimoteState();
            var points = new[] { new PointF(312 + dx, lineY), new PointF(712 + dx, lineY), new PointF(512 + dx, lineY - 61), new PointF(512 + dx, lineY + 179) };
            for (int i = 0; i < 4; i++)
                ws.IRState.IRSensors[i] = new IRSensor { Found = !none && i != missing, RawPosition = points[i], Size = 3 };
            ws.IRState.RawMidpoint = new PointF(512 + dx, lineY);
            ws.AccelState.Values = new Point3F(0, 0, 1);
            return ws;
        }

        public void setRemote(string serial, params WiimoteState[] states)
        {
            File.WriteAllText(Path.Combine(folder, "remotes", serial + ".json"), JsonConvert.SerializeObject(states));
        }

        public string remoteOut(string serial)
        {
            return File.ReadAllText(Path.Combine(folder, "remotes", serial + ".out"));
        }

        public static string iniValue(string key)
        {
            var match = Regex.Match(File.ReadAllText("TrackerPlugins/Wii4LEDsTracker.ini"), "^" + key + "=(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }

        public static float iniFloat(string key)
        {
            return float.Parse(iniValue(key), System.Globalization.CultureInfo.InvariantCulture);
        }

        public DeviceInfo lastUpdate(string serial)
        {
            return updates.Where(u => u.Key == serial).Select(u => u.Value).LastOrDefault();
        }

        public void waitForAim(string serial, float percentX, float percentY)
        {
            waitFor(() => near(lastUpdate(serial)?.axisStates[0].percentX, percentX) && near(lastUpdate(serial)?.axisStates[0].percentY, percentY),
                serial + " aims at " + percentX + "/" + percentY);
        }

        public static bool near(float? value, float expected)
        {
            return value.HasValue && Math.Abs(value.Value - expected) <= 1.5f;
        }

        public static void waitFor(Func<bool> condition, string what, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting for: " + what);
                Thread.Sleep(20);
            }
        }

        public static T find<T>(Control parent, string text = null) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                var found = control as T != null && (text == null || control.Text == text) ? (T)control : find<T>(control, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        // a click as the user makes it, also on a control that is not on screen
        public static void click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        public void clickTabButton(string serial, string text)
        {
            ui(() => click(find<Button>(plugin.getTab(serial), text)));
        }
    }
}
