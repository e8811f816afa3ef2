using ClassLibraryPlugin;
using SharedGenericComponents;
using SpecificComponents;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Lichtknarre.Tests.MainApp.MainAppHost;

namespace Lichtknarre.Tests.MainApp
{
    // The jobs of the main app, each as a user does it, with the built Wii4LEDsTracker and MouseConnector and stand-in remotes.
    [Collection("MainApp")]
    public class MainAppJobTests : IDisposable
    {
        public void Dispose()
        {
            // Stopping on the UI thread de-initializes the enabled trackers and clears static
            // state, so no plugin or singleton carries over into the next test.
            onUiThread(stop);
        }

        /// <summary>
        /// Depth-first search: a control is checked before its children, and its children before
        /// its later siblings. The first match wins; null means none was found.
        /// </summary>
        private static T find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T found && match(found)) return found;
                T inner = find(control, match);
                if (inner != null) return inner;
            }
            return null;
        }

        [Fact]
        public void FirstStartWithoutIni_ListsWii4LEDsTrackerDisabled_EnablingAppliesAtTheNextStart()
        {
            onUiThread(() =>
            {
                // The tracker is disabled, devices are remembered and there are no remotes.
                start(false, true);
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    CheckBox enabled = find<CheckBox>(form, box => box.Text.StartsWith("enabled"));
                    Assert.False(enabled.Checked);
                    Assert.Null(tracker().getSettingsControl());

                    enabled.Checked = true;
                    // The ini assertion below depends on the choice having been saved by the time
                    // the window closes.
                    form.Close();
                }
                Assert.Contains("{\"enabled\":true,\"identifier\":\"Wii4LEDsTracker\"}", iniValue("TrackerPlugins/Wii2LEDsTracker.ini", "trackerPluginSettings", "trackerPlugin"));

                // restart keeps the ini files, so the plugin list is read back with the saved
                // enabled flag.
                restart();
                Assert.True(TrackerPluginKonfigurator.getInstance().getTrackerPluginList().Single(info => info.pluginIdentifier == "Wii4LEDsTracker").enabled);
                Assert.NotNull(tracker().getSettingsControl());
            });
        }

        [Fact]
        public void SampleRemotes_BecomePlayersWithMouseConnector_ShowLEDsTabsAndCursor_MoveAndDisconnect()
        {
            onUiThread(() =>
            {
                start(true, false, "remoteA", "remoteB");
                // The cursor starts at the origin so that a later move by MouseConnector can be
                // detected.
                Cursor.Position = new Point(0, 0);
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    waitFor(() => deviceOf(0) == "remoteA" && deviceOf(1) == "remoteB");
                    Assert.Equal("MouseConnector", playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin.GetType().Name);
                    waitFor(() => remoteOut("remoteA").Contains("\"leds\": 1") && remoteOut("remoteB").Contains("\"leds\": 2"));
                    waitFor(() => find<TabPage>(form, page => page.Text == "Player 2: remoteB") != null);
                    Assert.Contains(tracker().getDeviceListItemControl("remoteA"), find<FlowLayoutPanel>(form, row => row.Controls.Count > 0 && row.Controls[0].Text == "Player 1").Controls.Cast<Control>());
                    waitFor(() => Cursor.Position != new Point(0, 0));

                    // The swap is asserted straight away, so the player list must already be
                    // updated when the call returns.
                    playersManager.moveDeviceDownForPlayerIndex(0);
                    Assert.Equal("remoteB", deviceOf(0));
                    Assert.Equal("remoteA", deviceOf(1));
                    waitFor(() => remoteOut("remoteA").Contains("\"leds\": 2") && remoteOut("remoteB").Contains("\"leds\": 1"));
                    Thread.Sleep(1000); // moves are debounced
                    playersManager.moveDeviceUpForPlayerIndex(1);
                    Assert.Equal("remoteA", deviceOf(0));
                    Assert.Equal("remoteB", deviceOf(1));

                    File.Delete(Path.Combine(remotesDir, "remoteB.json"));
                    waitFor(() => deviceOf(1) == null);
                    // The player slot stays, but it has no device.
                    Assert.True(players.ContainsKey(1));
                    Assert.Equal("remoteA", deviceOf(0));
                    waitFor(() => find<TabPage>(form, page => page.Text.EndsWith("remoteB")) == null);
                    form.Close();
                }
            });
        }

        [Fact]
        public void RememberDevices_RemoteGetsItsSlotBackAfterRestart()
        {
            onUiThread(() =>
            {
                start(true, true, "remoteA", "remoteB");
                waitFor(() => deviceOf(0) == "remoteA" && deviceOf(1) == "remoteB");

                // Only remoteB is found after the restart. It must return to its remembered slot
                // 1, and slot 0 must stay empty instead of remoteB moving up.
                File.Delete(Path.Combine(remotesDir, "remoteA.json"));
                restart();
                waitFor(() => deviceOf(1) == "remoteB");
                Assert.True(players.ContainsKey(0));
                Assert.Null(deviceOf(0));
            });
        }

        [Fact]
        public void ConnectorChoiceFromWindowAndCommandline_SwitchesAndSaves_UnknownConnectorLogsExplanation()
        {
            onUiThread(() =>
            {
                start(false, true);
                // With the tracker disabled, a device is faked by raising the plugin's own event.
                raiseTrackerEvent("onDeviceConnected", "dev1");
                ConnectorPlugin first = playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin;

                // The window's connector choice calls the fassade.
                LKMainAppConnectorCMDFassade.getInstance().switchToPlugin(0, "MouseConnector");
                ConnectorPlugin chosen = playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin;
                Assert.NotSame(first, chosen);
                // The replaced connector must be de-initialized, not only swapped out.
                Assert.False(first.isInitialized());
                Assert.Contains("\"selectedConnectorPlugin\":\"MouseConnector\"", iniValue("TrackerPlugins/Wii2LEDsTracker.ini", "playerSettings", "player"));

                // Player 1 on the command line is index 0. Timestamp 1 is newer than the starting
                // 0, and choosing the same connector again still gives a new instance.
                sendCommandline("Lichtknarre.exe --set connectorplugin 1 MouseConnector", 1);
                Assert.NotSame(chosen, playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin);

                // stderr is captured to check the usage text printed for an unknown connector.
                StringWriter errors = new StringWriter();
                TextWriter stderr = Console.Error;
                Console.SetError(errors);
                try
                {
                    ConnectorPlugin before = playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin;
                    // The timestamp 2 keeps this command line newer than the last one, so it is
                    // processed.
                    sendCommandline("Lichtknarre.exe --set connectorplugin 1 Nope", 2);
                    Assert.Same(before, playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin);
                    Assert.Contains("> set connectorplugin {player} {connector identifier}", errors.ToString());
                }
                finally
                {
                    // stderr is restored even when an assertion above fails.
                    Console.SetError(stderr);
                }
            });
        }

        [Fact]
        public void SecondStart_HandsItsCommandlineToTheRunningOneAndExits()
        {
            onUiThread(() =>
            {
                start(true, true, "remoteA");
                waitFor(() => deviceOf(0) == "remoteA");
                ConnectorPlugin before = playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin;
                CommandlineManager.getInstance().processCommandline(false, () => { });
                // The first start listens after 4 s; a command line is new when its second is.
                waitFor(() => AppInfoStatus.getInstance().getActualAppInfoStatus().lastConsoleParametersTimestamp != 0);
                Thread.Sleep(1000);

                // The first start holds the lock, as Program.Main does.
                using (FileStream running = new FileStream(Path.Combine(Path.GetTempPath(), "Lichtknarre.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    // Locking the first byte makes the second process see a running instance and
                    // hand its command line over.
                    running.Lock(0, 1);
                    // The offsets 1 2 3 -4 map to the left and bottom values checked below, which
                    // are the first and last numbers.
                    Process second = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(appDir, "Lichtknarre.exe") + "\" --set connectorplugin 1 MouseConnector --wii4LEDTracker set defaultIrGameOffset 1 2 3 -4") { UseShellExecute = false });
                    Assert.True(second.WaitForExit(30000));
                    Assert.Equal(0, second.ExitCode);
                }
                // A new connector instance shows that the handed-over command line was applied.
                Assert.NotSame(before, playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin);
                Assert.Equal("1", iniValue("TrackerPlugins/Wii4LEDsTracker.ini", "defaultRatioLeftOffset", "angleCalibration"));
                Assert.Equal("-4", iniValue("TrackerPlugins/Wii4LEDsTracker.ini", "defaultRatioBottomOffset", "angleCalibration"));
            });
        }

        [Fact]
        public void ConnectorRumbleStatus_ReachesTheRemote()
        {
            onUiThread(() =>
            {
                start(true, false, "remoteA");
                // The device must be connected and the initial rumble state must have been written
                // before the test presses A.
                waitFor(() => deviceOf(0) == "remoteA" && remoteOut("remoteA").Contains("\"rumble\": false"));

                // MouseConnector rumbles while A is held (its "Rumble on A" is on by default).
                string path = Path.Combine(remotesDir, "remoteA.json");
                File.WriteAllText(path, File.ReadAllText(path).Replace("{\"AccelState\"", "{\"ButtonState\":{\"A\":true},\"AccelState\""));
                waitFor(() => remoteOut("remoteA").Contains("\"rumble\": true"));
            });
        }
    }
}
