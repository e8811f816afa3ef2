/*
 * Drives the shared plugin from the outside and checks the results: remote files, tab buttons,
 * settings controls and console commands go in, while event queues, .out files, the ini and record
 * files are checked. Tests that change remotes, defaults or settings put them back in finally
 * blocks, because later tests run against the same host, ini and device dictionary. Waiting goes
 * through waitFor wherever the plugin works asynchronously; assertions made right after a call
 * rely on the plugin finishing that work before the call returns.
 */
using ClassLibraryPlugin;
using Newtonsoft.Json;
using SpecificComponents;
using SpecificUI;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WiimoteLib;
using Xunit;
using static Lichtknarre.Tests.Wii4LEDsTrackerTests.TrackerHost;

namespace Lichtknarre.Tests.Wii4LEDsTrackerTests
{
    /// <summary>
    /// Joining the collection is what lets xUnit pass the shared host into the constructor.
    /// </summary>
    [Collection("Wii4LEDsTracker")]
    public class Wii4LEDsTrackerJobTests
    {
        private TrackerHost host;

        public Wii4LEDsTrackerJobTests(TrackerHost host)
        {
            this.host = host;
        }

        private static Device device(string serial)
        {
            // Looks up the live Device for a serial in the plugin's singleton dictionary.
            return DeviceDictonaryManager.getInstance()[serial];
        }

        [Fact]
        public void FoundRemoteConnectsWithWorkingControlsAndTakesLedsAndRumble()
        {
            // The host constructor already waited for every serial to connect, so no waiting is
            // needed here.
            Assert.Contains("G1", host.connected);
            host.ui(() =>
            {
                Assert.IsType<DeviceListItemControl>(host.plugin.getDeviceListItemControl("G1"));
                Assert.IsType<DeviceTabControl>(host.plugin.getTab("G1"));
                Assert.IsType<SettingControl>(host.plugin.getSettingsControl());
                Assert.Equal(64, host.plugin.getDeviceLogo("G1").Width);
                // Clicking the list item has to raise onTriggerJumpToTab, which the host records
                // in jumps.
                click(host.plugin.getDeviceListItemControl("G1"));
            });
            Assert.Contains("G1", host.jumps);

            // The .out file is read straight after these calls without waiting, so the test relies
            // on it being written before each call returns. Player index 2 is expected to appear
            // as leds 3.
            host.plugin.updatePlayerInfoForDevice("G1", new PlayerInfoForDevice { playerIndex = 2 });
            Assert.Contains("\"leds\": 3", host.remoteOut("G1"));
            host.plugin.updateConnectorStatusInfoForDevice("G1", new ConnectorStatus(new RumbleChannelList { new RumbleChannel("rumble", true) }));
            Assert.Contains("\"rumble\": true", host.remoteOut("G1"));
            host.plugin.updateConnectorStatusInfoForDevice("G1", new ConnectorStatus(new RumbleChannelList { new RumbleChannel("rumble", false) }));
            Assert.Contains("\"rumble\": false", host.remoteOut("G1"));
        }

        [Fact]
        public void FourLedPatternAimsAndMovesAndButtonsAndNunchuckComeThrough()
        {
            host.setRemote("G1", pattern());
            // The default pattern is expected to aim at 50/72.9. Moving the points right by 100
            // and up by 55 is expected to give 25/50.
            host.waitForAim("G1", 50, 72.9f);
            host.setRemote("G1", pattern(dx: 100, lineY: 325));
            host.waitForAim("G1", 25, 50);

            var pressed = pattern();
            pressed.ButtonState.A = true;
            pressed.ButtonState.Home = true;
            pressed.NunchukState.Z = true;
            pressed.NunchukState.Joystick = new PointF(0.5f, -0.25f);
            host.setRemote("G1", pressed);
            // Index 12 of buttonStates is Z on the nunchuck, and it is the last of the pressed
            // buttons to check. The next assertion lists the enabled buttons in buttonStates
            // order.
            waitFor(() => host.lastUpdate("G1").buttonStates[12].enabled, "Z > nunchuck");
            var update = host.lastUpdate("G1");
            Assert.Equal(new[] { "home > wiimote", "A > wiimote", "Z > nunchuck" }, update.buttonStates.Where(b => b.enabled).Select(b => b.name));
            // axisStates[1] carries the nunchuck joystick; (0.5, -0.25) is expected to become
            // 100/25.
            Assert.Equal(100f, update.axisStates[1].percentX);
            Assert.Equal(25f, update.axisStates[1].percentY);
            // G1 goes back to the centred pattern for later tests.
            host.setRemote("G1", pattern());
        }

        [Fact]
        public void AngleAndOffsetCalibrationRunToTheirEndAndTheirDefaultsPersistForAllKnownGuns()
        {
            // The same detection object is polled through both calibrations.
            var detection = device("G2").detection;
            try
            {
                // aimed at the middle (50/50), tapping A
                var pressed = pattern(lineY: 325);
                pressed.ButtonState.A = true;
                // Eight frames aimed at 50/50 without A are followed by eight with A held.
                host.setRemote("G2", Enumerable.Repeat(pattern(lineY: 325), 8).Concat(Enumerable.Repeat(pressed, 8)).ToArray());
                host.clickTabButton("G2", "Angle calibration");
                // The calibration counts as finished only when the state is -1 and no snapshot is
                // pending.
                waitFor(() => detection.calibrationState == -1 && !detection.takeCalibrationSnapshot, "angle calibration ended");
                Assert.InRange(iniFloat("defaultAngleTollerance"), 7f, 8f);
                Assert.InRange(iniFloat("defaultHorizontalDistance"), 398f, 401f);
                // Values from the defaults are also expected to be written under p_<serial> keys
                // for other known guns, with exactly the same text.
                Assert.Equal(iniValue("defaultAngleTollerance"), iniValue("p_G3angleTollerance"));
                Assert.Equal(iniValue("defaultHorizontalDistance"), iniValue("p_G3horizontalDistance"));
                Assert.Equal(iniValue("defaultcalibrationAngles0"), iniValue("p_G5calibrationAngles0"));

                host.clickTabButton("G2", "Offset calibration");
                waitFor(() => detection.calibrationState == -1 && !detection.takeCalibrationSnapshot, "offset calibration ended");
                // the dots to shoot are at 25 and 75 percent
                Assert.InRange(iniFloat("defaultRatioLeftOffset"), 24f, 26f);
                Assert.InRange(iniFloat("defaultRatioRightOffset"), -26f, -24f);
                Assert.InRange(iniFloat("defaultRatioTopOffset"), 24f, 26f);
                Assert.InRange(iniFloat("defaultRatioBottomOffset"), 24f, 26f);
                Assert.Equal(iniValue("defaultRatioTopOffset"), iniValue("p_G3ratioTopOffset"));
            }
            finally
            {
                // The offsets are reset to 0 and copied to every other gun, so later tests start
                // from zero offsets.
                host.setRemote("G2", pattern());
                detection.angleCalibrationKonfigurator.setDefaultRatioLeftOffset(0);
                detection.angleCalibrationKonfigurator.setDefaultRatioRightOffset(0);
                detection.angleCalibrationKonfigurator.setDefaultRatioTopOffset(0);
                detection.angleCalibrationKonfigurator.setDefaultRatioBottomOffset(0);
                detection.angleCalibrationKonfigurator.refreshAllAngleConfigurationsForOtherGunsBasedOnDefault();
            }
        }

        /// <summary>
        /// Each command gets a higher timestamp than the last one, so no two commands share a
        /// value.
        /// </summary>
        private static long commandTimestamp = 1;

        /// <summary>
        /// Captures console output while the command runs and returns it as {errors, output}. The
        /// finally block restores the console even if the plugin throws.
        /// </summary>
        private string[] runCommand(string command)
        {
            var output = new StringWriter();
            var errors = new StringWriter();
            var oldOut = Console.Out;
            var oldError = Console.Error;
            Console.SetOut(output);
            Console.SetError(errors);
            try
            {
                // Splitting "Lichtknarre.exe --wii4LEDTracker set defaultIrGameOffset 1.5 2 -3 40"
                // on "--" gives "Lichtknarre.exe " followed by the command text.
                host.plugin.updateAppInfo(new AppInfo { consoleParameters = ("Lichtknarre.exe --" + command).Split(new[] { "--" }, StringSplitOptions.None), lastConsoleParametersTimestamp = commandTimestamp++ });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
            return new[] { errors.ToString(), output.ToString() };
        }

        [Fact]
        public void CommandSetsDefaultOffsetsForAllKnownGunsOnlyWithFourValuesInRange()
        {
            // Single fails unless exactly one documented command mentions defaultIrGameOffset.
            string documented = host.plugin.getTrackerInfo().commandList.Single(command => command.Contains("defaultIrGameOffset"));
            Assert.Contains("--wii4LEDTracker set defaultIrGameOffset", documented);
            Assert.Contains("Maximal value:40 Minimal value:-40", documented);
            try
            {
                // A valid command writes nothing to either stream.
                Assert.Equal(new[] { "", "" }, runCommand("wii4LEDTracker set defaultIrGameOffset 1.5 2 -3 40"));
                // The four numbers map in order to Left, Right, Top and Bottom.
                Assert.Equal(new[] { "1.5", "2", "-3", "40" }, new[] { "Left", "Right", "Top", "Bottom" }.Select(side => iniValue("defaultRatio" + side + "Offset")));
                Assert.All(TrackerHost.serials, serial => Assert.Equal("-3", iniValue("p_" + serial + "ratioTopOffset")));

                // The inputs are a value above 40, a value below -40, and only three values. Each
                // must be rejected with the usage text and leave Bottom at 40 from the valid
                // command.
                foreach (string wrong in new[] { "1.5 2 -3 40.5", "-40.5 2 -3 4", "1 2 3" })
                {
                    var messages = runCommand("wii4LEDTracker set defaultIrGameOffset " + wrong);
                    Assert.Contains("offsets out of range or you missed a parameter", messages[0]);
                    Assert.Contains("wii4LEDTracker set defaultIrGameOffset {Left Offset}", messages[1]);
                    Assert.Equal("40", iniValue("defaultRatioBottomOffset"));
                }

                // no remote connected
                var commandline = typeof(global::Wii4LEDsTracker.Wii4LEDsTracker).GetField("commandline", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.plugin);
                var devices = typeof(Commandline).GetField("deviceDictonary", BindingFlags.NonPublic | BindingFlags.Instance);
                devices.SetValue(commandline, new DeviceDictonaryManager());
                try
                {
                    Assert.Contains("no Wii Remote is connected", runCommand("wii4LEDTracker set defaultIrGameOffset 1 2 3 4")[0]);
                }
                finally
                {
                    devices.SetValue(commandline, DeviceDictonaryManager.getInstance());
                }
                Assert.Equal("40", iniValue("defaultRatioBottomOffset"));
            }
            finally
            {
                // Resetting to 0 also runs through the command, so p_G1 shows that the reset
                // reached the per-gun keys.
                runCommand("wii4LEDTracker set defaultIrGameOffset 0 0 0 0");
            }
            Assert.Equal("0", iniValue("p_G1ratioBottomOffset"));
        }

        [Fact]
        public void RecordsOfTwoRemotesAreSavedAndPlayedBackEachThroughItsOwnDetection()
        {
            // Moving the points by -100 and +60 is expected to aim at 75 and 35, which keeps the
            // two recordings apart.
            host.setRemote("G3", pattern(dx: -100));
            host.setRemote("G4", pattern(dx: 60));
            host.waitForAim("G3", 75, 72.9f);
            host.waitForAim("G4", 35, 72.9f);
            try
            {
                // Each step is clicked on both tabs, with 300 ms between steps so the recording
                // holds frames.
                foreach (string text in new[] { "Start record", "Stop record", "Save record" })
                {
                    host.clickTabButton("G3", text);
                    host.clickTabButton("G4", text);
                    System.Threading.Thread.Sleep(300);
                }
                // With no LED found, live updates have a null percentX, which separates them from
                // played-back aims.
                host.setRemote("G3", pattern(none: true));
                host.setRemote("G4", pattern(none: true));
                waitFor(() => host.lastUpdate("G3").axisStates[0].percentX == null && host.lastUpdate("G4").axisStates[0].percentX == null, "live remotes without LEDs");

                // The queue only grows, so entries after this count are the ones that arrive from
                // now on.
                int before = host.updates.Count;
                host.clickTabButton("G3", "Start playback");
                host.clickTabButton("G4", "Start playback");
                Assert.True(device("G3").recorder.doPlaying && device("G4").recorder.doPlaying);
                waitFor(() => !device("G3").recorder.doPlaying && !device("G4").recorder.doPlaying, "both playbacks ended");
                // Live frames still arrive during playback, and the null filter drops them.
                var played = host.updates.Skip(before).Where(u => (u.Key == "G3" || u.Key == "G4") && u.Value.axisStates[0].percentX != null).ToList();
                Assert.Contains(played, u => u.Key == "G3");
                Assert.Contains(played, u => u.Key == "G4");
                // Each remote must replay only its own aim, within 1.5 points of 75 or 35.
                Assert.All(played, u => Assert.True(near(u.Value.axisStates[0].percentX, u.Key == "G3" ? 75 : 35), u.Key + " played " + u.Value.axisStates[0].percentX));
            }
            finally
            {
                // Recordings are stored as record<serial>.txt in the test binary's folder.
                File.Delete(AppDomain.CurrentDomain.BaseDirectory + "\\recordG3.txt");
                File.Delete(AppDomain.CurrentDomain.BaseDirectory + "\\recordG4.txt");
                host.setRemote("G3", pattern());
                host.setRemote("G4", pattern());
            }
        }

        [Fact]
        public void PlaybackKeepsTheRecordedTimingOfEventsMoreFrequentThanItsTimer()
        {
            // 100 events 2 ms apart
            var record = new SpecificComponents.Record();
            // The timestamps are in Stopwatch ticks. Multiplying before dividing keeps precision,
            // so event i lands at i*2 ms and the last one at 198 ms.
            for (int i = 0; i < 100; i++)
                record.recEvents[i] = new RecEvent(pattern(), i * 2 * Stopwatch.Frequency / 1000, "P1");
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\recordP1.txt", JsonConvert.SerializeObject(record));
            // This recorder is not tied to any device and reads recordP1.txt for its events.
            var recorder = new Recorder("P1", null);
            int played = 0;
            recorder.onPlaybackEvent((deviceId, e) => System.Threading.Interlocked.Increment(ref played));
            try
            {
                var watch = Stopwatch.StartNew();
                recorder.startPlaybackInLoop();
                waitFor(() => !recorder.doPlaying, "playback ended");
                // The lower bound sits just under the 198 ms span of the recording, so playback
                // must neither skip nor bunch up the events.
                Assert.InRange(watch.ElapsedMilliseconds, 190, 900);
                // The callback count can lag behind doPlaying turning false, so the test waits for
                // all 100.
                waitFor(() => played == 100, "all events played");
            }
            finally
            {
                File.Delete(AppDomain.CurrentDomain.BaseDirectory + "\\recordP1.txt");
            }
        }

        [Fact]
        public void SettingChangedOnTheSettingsPageReachesIniAndRemoteReportSettings()
        {
            try
            {
                // The ini is checked at once, while the remote reports are awaited. Take(4) leaves
                // out G5, whose file the disconnect test deletes and whose order against this test
                // is not fixed.
                host.ui(() => find<ComboBox>(host.plugin.getSettingsControl()).SelectedItem = IRSensitivity.WiiLevel3);
                Assert.Equal("WiiLevel3", iniValue("IRSensitivity"));
                waitFor(() => TrackerHost.serials.Take(4).All(serial => host.remoteOut(serial).Contains("\"irSensitivity\": \"WiiLevel3\"")), "report settings of the remotes");
            }
            finally
            {
                // Maximum is restored for later tests.
                host.ui(() => find<ComboBox>(host.plugin.getSettingsControl()).SelectedItem = IRSensitivity.Maximum);
            }
        }

        [Fact]
        public void DeletedRemoteFileDisconnectsTheDevice()
        {
            // Nothing recreates G5 afterwards, so it stays disconnected for the rest of the
            // collection.
            File.Delete(Path.Combine(host.folder, "remotes", "G5.json"));
            waitFor(() => host.disconnected.Contains("G5"), "G5 disconnected");
            Assert.False(DeviceDictonaryManager.getInstance().ContainsKey("G5"));

            // the dropped device no longer takes the settings
            try
            {
                host.ui(() => find<ComboBox>(host.plugin.getSettingsControl()).SelectedItem = IRSensitivity.WiiLevel2);
                waitFor(() => TrackerHost.serials.Take(4).All(serial => host.remoteOut(serial).Contains("WiiLevel2")), "report settings of the remotes");
                // This allows extra time after the other four got the setting, so a late write to
                // G5 would show up before the check.
                System.Threading.Thread.Sleep(200);
                Assert.DoesNotContain("WiiLevel2", host.remoteOut("G5"));
            }
            finally
            {
                host.ui(() => find<ComboBox>(host.plugin.getSettingsControl()).SelectedItem = IRSensitivity.Maximum);
            }
        }
    }
}
