using ClassLibraryPlugin;
using SharedGenericComponents;
using SpecificComponents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Lichtknarre.Tests.MainApp
{
    // The main app's tests change the current directory and WIIMOTE_STANDIN_DIR of the process and use the fixed IPC port.
    [CollectionDefinition("MainApp", DisableParallelization = true)]
    public class MainAppCollection : ICollectionFixture<MainAppCollection.AppFolder>
    {
        /// <summary>
        /// Disposed once after all MainApp tests. The current directory is moved off appDir first,
        /// since it points into the folder deleted next.
        /// </summary>
        public class AppFolder : IDisposable
        {
            public void Dispose()
            {
                Directory.SetCurrentDirectory(Path.GetTempPath());
                Directory.Delete(MainAppHost.appDir, true);
            }
        }
    }

    /**
     * Starts the main app's backend as Program.Main does, in one temporary app folder (a copy of the built out/ folder
     * with the plugin DLLs) as current directory, with the stand-in remotes of a fresh folder.
     */
    static class MainAppHost
    {
        /// <summary>
        /// Created once and shared, so all tests run on the same UI thread.
        /// </summary>
        private static Form uiControl;

        /**
         * Runs a test on the one UI thread of these tests, as the program runs on its main thread; waitFor pumps it.
         * Its window is the program's open window, to which Delay hands the plugins' callbacks.
         */
        public static void onUiThread(Action test)
        {
            if (uiControl == null)
            {
                ManualResetEventSlim ready = new ManualResetEventSlim();
                Thread uiThread = new Thread(() =>
                {
                    // Placed off-screen and kept out of the taskbar, but shown so that it has a
                    // window handle, which Invoke needs.
                    uiControl = new Form { StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(-2000, -2000), ShowInTaskbar = false };
                    uiControl.Show();
                    ready.Set();
                    Application.Run();
                });
                uiThread.IsBackground = true;
                // WinForms requires an STA thread.
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();
                // Waits until uiControl is assigned and shown before the first Invoke.
                ready.Wait();
            }
            ExceptionDispatchInfo error = null;
            // Invoke blocks until the test ends. An exception is captured and rethrown on the
            // calling thread with its original stack.
            uiControl.Invoke((Action)(() =>
            {
                try { test(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            }));
            error?.Throw();
        }

        /// <summary>
        /// Static initializers run in textual order, so repoDir is set before createAppDir reads
        /// it.
        /// </summary>
        public static readonly string repoDir = findRepoDir();
        public static readonly string appDir = createAppDir();
        public static string remotesDir;
        public static PlayersManager playersManager;
        public static Dictionary<int, Player> players = new Dictionary<int, Player>();

        private static string findRepoDir()
        {
            // Walks up from the test folder to the first one holding out/Lichtknarre.exe. If none
            // is found, reaching the root gives a null directory and Path.Combine throws.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "out", "Lichtknarre.exe"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        private static string createAppDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lichtknarre-mainapp-" + Guid.NewGuid().ToString("N"));
            foreach (string sub in new[] { "", "TrackerPlugins", "ConnectorPlugins" })
            {
                Directory.CreateDirectory(Path.Combine(dir, sub));
                // .ini and .pdb files are not copied, so a start begins without settings.
                foreach (string file in Directory.GetFiles(Path.Combine(repoDir, "out", sub)).Where(f => !f.EndsWith(".ini") && !f.EndsWith(".pdb")))
                    File.Copy(file, Path.Combine(dir, sub, Path.GetFileName(file)));
            }
            return dir;
        }

        /**
         * A fresh start: the plugins of the last start de-initialized, no ini files.
         * Delay posts to the UI thread, which waitFor pumps.
         */
        public static void start(bool trackerEnabled, bool rememberDevices, params string[] remotes)
        {
            // Stopping first de-initializes the plugins of the previous start.
            stop();
            Environment.CurrentDirectory = appDir;
            // No ini files; only what differs from a first start (Wii4LEDsTracker disabled, remember devices on) is written.
            foreach (string ini in Directory.GetFiles(appDir, "*.ini", SearchOption.AllDirectories)) File.Delete(ini);
            IniFile settings = new IniFile("TrackerPlugins/Wii2LEDsTracker.ini");
            if (trackerEnabled) settings.Write("trackerPluginSettings", "[{\"enabled\":true,\"identifier\":\"Wii4LEDsTracker\"}]", "trackerPlugin");
            if (!rememberDevices) settings.Write("playerRememberDevices", "false", "player");
            // A new remotes folder on each start, so remotes from the last start are not found.
            remotesDir = Path.Combine(appDir, "remotes-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(remotesDir);
            Environment.SetEnvironmentVariable("WIIMOTE_STANDIN_DIR", remotesDir);
            foreach (string serial in remotes) addRemote(serial);
            restart();
        }

        // Starts again on the same ini files and remotes.
        public static void restart()
        {
            stop();
            startedAt = DateTime.Now;
            playersManager = PlayersManager.getInstance();
            // players is replaced on every list change, so it always holds the latest list.
            playersManager.onPlayerListChanged += (list, highestPlayerIndex, scrollTo) => players = list;
        }

        private static DateTime startedAt;

        public static void stop()
        {
            if (playersManager != null)
                foreach (TrackerPluginKonfiguratorInfo info in TrackerPluginKonfigurator.getInstance().getTrackerPluginList().Where(i => i.enabled))
                {
                    // Wii4LEDsTracker looks for remotes 2 s after its start; later it would take the next start's remotes.
                    waitFor(() => DateTime.Now > startedAt.AddMilliseconds(2500));
                    TrackerPluginDLLInstancePool.getInstance(info.pluginIdentifier).onTrackerDeInit();
                }
            playersManager = null;
            players = new Dictionary<int, Player>();
            // The singletons of the main app and the plugins anew, as in a new process.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => new[] { "Lichtknarre", "Wii4LEDsTracker", "MouseConnector" }.Contains(a.GetName().Name)))
                foreach (Type type in assembly.GetTypes().Where(t => !t.Name.Contains("<") && !t.IsGenericTypeDefinition))
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => !f.FieldType.IsValueType && !f.IsLiteral && !f.Name.Contains("<")))
                    {
                        if (field.GetValue(null) is System.Collections.IDictionary pool) pool.Clear();
                        else field.SetValue(null, null);
                    }
        }

        // A stand-in remote showing the sample remote's frames.
        public static void addRemote(string serial)
        {
            // Every serial gets a copy of the same sample, and the file name gives the serial
            // number.
            File.Copy(Path.Combine(repoDir, "stubs", "sample-remotes", "sample.json"), Path.Combine(remotesDir, serial + ".json"));
        }

        public static string remoteOut(string serial)
        {
            string path = Path.Combine(remotesDir, serial + ".out");
            // A remote with no .out file gives "".
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public static string deviceOf(int playerIndex)
        {
            // null when there is no such player or its device is not connected.
            return players.ContainsKey(playerIndex) && players[playerIndex].deviceIsConnected ? players[playerIndex].actualUsedDeviceSettings.deviceId : null;
        }

        public static TrackerPlugin tracker()
        {
            return TrackerPluginDLLInstancePool.getInstance("Wii4LEDsTracker");
        }

        // Raises an event of the (not initialized) tracker plugin as if it came from a device, e.g. ("onDeviceConnected", "dev1").
        public static void raiseTrackerEvent(string eventName, string deviceId)
        {
            // Reads the event's private field of the same name. With no handler subscribed it is
            // null, and the call below throws.
            Delegate handlers = (Delegate)tracker().GetType().GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tracker());
            handlers.DynamicInvoke(deviceId, tracker().getTrackerInfo());
        }

        // What CommandlineManager does with a command line, with a timestamp of its own.
        public static void sendCommandline(string commandline, long timestamp)
        {
            AppInfo appInfo = AppInfoStatus.getInstance().getActualAppInfoStatus();
            // For example, "a--b" gives ["a", "b"], and "--x" gives ["", "x"].
            appInfo.consoleParameters = commandline.Split(new[] { "--" }, StringSplitOptions.None);
            appInfo.lastConsoleParametersTimestamp = timestamp;
            AppInfoStatus.getInstance().setActualAppInfoStatus(appInfo);
        }

        public static void waitFor(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // Pumps this thread's messages every 20 ms, so Delay callbacks posted to it run. It
            // must be called on the UI thread, and it fails the test after the timeout.
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static string iniValue(string file, string key, string section)
        {
            return new IniFile(file).Read(key, section);
        }
    }
}
