/*
 * Drives a MouseConnector the way the main app hosts one. Each test prepares the Konfigurator of
 * its own player index, from 40 to 50, so settings do not carry between tests, then inits a fresh
 * connector with a stub facade and feeds DeviceInfo frames carrying one aiming axis and the A and
 * B buttons. Results are read from the real cursor position, the mouse events a full-screen window
 * receives, rumble status events, the ini written by the settings page and the switch requests the
 * facade records. expected gives the pixel each percent aim should land on.
 */
using ClassLibraryPlugin;
using SpecificComponents;
using SpecificUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Lichtknarre.Tests.MouseConnectorTests
{
    // The pointer and the mouse buttons are the whole display's: these tests run one after another.
    [Collection("Mouse")]
    public class MouseConnectorTests
    {
        /// <summary>
        /// Stub host facade: switchToPlugin records each call as "player identifier" under a lock
        /// on the list, getConnectorInfoList returns the list a test fills, and the tracker list is
        /// empty.
        /// </summary>
        private class HostFassade : MainAppConnectorCMDFassade
        {
            public ConnectorInfoList connectorInfoList = new ConnectorInfoList();
            public List<string> switches = new List<string>();
            public void switchToPlugin(int playerIndex, string pluginIdentifier) { lock (switches) switches.Add(playerIndex + " " + pluginIdentifier); }
            public TrackerInfoList getTrackerInfoList() { return new TrackerInfoList(); }
            public ConnectorInfoList getConnectorInfoList() { return connectorInfoList; }
        }

        // A window over the whole display that notes the mouse buttons it receives.
        private class TargetWindow : Form
        {
            public List<string> events = new List<string>();
            /// <summary>
            /// A manual start position makes Bounds take effect, so the window covers the primary
            /// screen and a click at the display's centre lands in it. Pumping messages for 300 ms
            /// lets the window show before any click.
            /// </summary>
            public TargetWindow()
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = Screen.PrimaryScreen.Bounds;
                MouseDown += (s, e) => events.Add("down " + e.Button);
                MouseUp += (s, e) => events.Add("up " + e.Button);
                Show();
                pumpUntil(() => false, 300);
            }
        }

        // Each test its own player, with the settings it rests on, as the main app hosts a connector: init, then updates.
        private static Konfigurator konfiguratorFor(int playerIndex)
        {
            // Sets every value the tests rest on instead of relying on earlier state. Cutoffs of
            // 1000 per second give a 1 ms interval, which the 2 ms pause in update clears. The
            // value "none" keeps the connector from switching away.
            Konfigurator konfigurator = KonfiguratorInstancePool.getInstance().getKonfiguratorFor(playerIndex);
            konfigurator.keySchema = Konfigurator.KeySchemaEnum.normal;
            konfigurator.displayIndex = 0;
            konfigurator.invertPositionX = konfigurator.invertPositionY = false;
            konfigurator.setAdjustX(0);
            konfigurator.setAdjustY(0);
            konfigurator.usePresentationMode = false;
            konfigurator.inputPerSecondCutOffForAxis = 1000;
            konfigurator.inputPerSecondCutoffButtonInput = 1000;
            konfigurator.switchToConnectorAfterSec = "none";
            return konfigurator;
        }

        private static global::MouseConnector.MouseConnector initConnector(int playerIndex, HostFassade fassade = null)
        {
            // Creates a new connector on every call. Without a given facade it gets its own stub,
            // so its switch requests go to an object no test reads.
            var connector = new global::MouseConnector.MouseConnector();
            connector.onConnectorInit(playerIndex, fassade ?? new HostFassade());
            return connector;
        }

        private static void update(ConnectorPlugin connector, float? percentX, float? percentY, bool a = false, bool b = false)
        {
            // Builds one frame as a tracker reports it: axis 0 carries the aim in percent, or null
            // for no target, and buttons 1 and 2 are A and B. The 2 ms pause keeps consecutive
            // frames further apart than the 1 ms cutoff interval.
            DeviceInfo deviceInfo = new DeviceInfo("wiimote1");
            deviceInfo.axisStates.Add(new Axis(0, "4 LED system target", percentX, percentY));
            deviceInfo.buttonStates.Add(new DeviceButton(1, "A > wiimote", a));
            deviceInfo.buttonStates.Add(new DeviceButton(2, "B > wiimote", b));
            connector.updateDeviceInfo(deviceInfo, null);
            Thread.Sleep(2);
        }

        private static Point expected(float percentX, float percentY)
        {
            // Maps percent onto the first screen's pixels using Width - 1 and Height - 1, so 100
            // hits the last pixel. On a screen 1920 wide, 25 gives 0.25 * 1919 = 479.75, which
            // rounds to 480.
            Rectangle bounds = Screen.AllScreens[0].Bounds;
            return new Point((int)Math.Round(bounds.Left + percentX / 100 * (bounds.Width - 1)), (int)Math.Round(bounds.Top + percentY / 100 * (bounds.Height - 1)));
        }

        private static void pumpUntil(Func<bool> done, int milliseconds)
        {
            // Pumps window messages every 10 ms until done holds or the time runs out. A timeout
            // is not an error, so pumpUntil(() => false, n) simply pumps for n ms.
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!done() && stopwatch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static List<string> clicks(TargetWindow window, Action action, int expectedCount)
        {
            window.events.Clear();
            action();
            // Waits at most 2 s for the expected count, then 150 ms more so that any extra event
            // lands in the result and fails the comparison. With an expected count of 0, only the
            // 150 ms wait applies.
            pumpUntil(() => window.events.Count >= expectedCount, 2000);
            pumpUntil(() => false, 150); // nothing more comes
            return window.events.ToList();
        }

        [Fact]
        public void AimAt25x75PutsThePointerThereAndANullAxisLeavesIt()
        {
            konfiguratorFor(40);
            var connector = initConnector(40);
            Assert.True(connector.isInitialized());

            // Aiming at 25/75 moves the pointer there. A later frame with a null axis keeps the
            // pointer where it was, and deinit clears isInitialized.
            update(connector, 25, 75);
            Assert.Equal(expected(25, 75), Cursor.Position);

            update(connector, null, null);
            Assert.Equal(expected(25, 75), Cursor.Position);

            connector.onConnectorDeInit();
            Assert.False(connector.isInitialized());
        }

        [Fact]
        public void ButtonsClickIntoAWindowAsTheKeySchemaSays()
        {
            Konfigurator konfigurator = konfiguratorFor(41);
            var connector = initConnector(41);
            using (TargetWindow window = new TargetWindow())
            {
                update(connector, 50, 50);
                var cases = new Dictionary<Konfigurator.KeySchemaEnum, string[]>
                {
                    { Konfigurator.KeySchemaEnum.normal, new[] { "down Left", "up Left", "down Right", "up Right" } },
                    { Konfigurator.KeySchemaEnum.normalLEFTRIGHT, new[] { "down Right", "up Right", "down Left", "up Left" } },
                    { Konfigurator.KeySchemaEnum.homeEntertainment, new[] { "down Left", "up Left", "down Right", "up Right" } },
                    { Konfigurator.KeySchemaEnum.homeEntertainmentLEFTRIGHT, new[] { "down Right", "up Right", "down Left", "up Left" } },
                    { Konfigurator.KeySchemaEnum.calibration, new string[0] },
                };
                // The schema is changed on the live Konfigurator without a re-init, and each case
                // presses and releases A, then B. normal and homeEntertainment map A to left and B
                // to right, the LEFTRIGHT variants swap them, and calibration clicks nothing.
                foreach (var schemaCase in cases)
                {
                    konfigurator.keySchema = schemaCase.Key;
                    var got = clicks(window, () =>
                    {
                        update(connector, 50, 50, a: true);
                        update(connector, 50, 50);
                        update(connector, 50, 50, b: true);
                        update(connector, 50, 50);
                    }, schemaCase.Value.Length);
                    Assert.Equal(schemaCase.Value, got);
                }
            }
            connector.onConnectorDeInit();
        }

        [Fact]
        public void RumbleFollowsAWhileItsSettingIsOnAndOnlyOnAChange()
        {
            Konfigurator konfigurator = konfiguratorFor(42);
            konfigurator.keySchema = Konfigurator.KeySchemaEnum.calibration;
            konfigurator.rumbleA = true;
            konfigurator.rumbleB = false;
            var connector = initConnector(42);
            var statuses = new List<bool>();
            // Checks that each status carries exactly the connector's first rumble channel, and
            // notes whether that channel rumbles.
            connector.onUpdateConnectorStatus += status =>
            {
                Assert.Equal(connector.getConnectorInfo().possibleRumbleChannels[0].name, status.rumbleChannels.Single().name);
                statuses.Add(status.rumbleChannels[0].doRumble);
            };

            // The first A press switches rumble on. The second frame, with A still held, changes
            // nothing and sends no status. The release switches rumble off, giving true, false.
            update(connector, 50, 50, a: true);
            update(connector, 50, 50, a: true);
            update(connector, 50, 50);
            Assert.Equal(new[] { true, false }, statuses);

            update(connector, 50, 50, b: true); // rumbleB off
            update(connector, 50, 50);
            Assert.Equal(2, statuses.Count);

            // Holding A switches rumble on again, and deinit releases it, which sends the final
            // false.
            update(connector, 50, 50, a: true);
            connector.onConnectorDeInit(); // releases A
            Assert.Equal(new[] { true, false, true, false }, statuses);
        }

        [Fact]
        public void ASettingChangedOnTheSettingsPageIsInTheIniAndShownAgainAfterARestart()
        {
            konfiguratorFor(43).invertPositionY = false;
            var connector = initConnector(43);
            // Ticking the checkbox writes to the ini at once, under a key suffixed with the player
            // index.
            CheckBox invertY = settingOnPage<CheckBox>(connector.getSetupControl(), "Invert Y");
            invertY.Checked = true;

            // the path as the Konfigurator makes it (xunit's BaseDirectory may lack the trailing slash)
            string ini = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "ConnectorPlugins/mouseConnector.ini");
            Assert.Contains("invertPositionY43=1", ini);

            // the restart: a new pool reads the ini anew
            typeof(KonfiguratorInstancePool).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            using (PluginSettings page = new PluginSettings())
            {
                page.showPlayer(43);
                Assert.True(settingOnPage<CheckBox>(page, "Invert Y").Checked);

                // a display that is gone (Xvfb has one) shows the first one
                KonfiguratorInstancePool.getInstance().getKonfiguratorFor(43).displayIndex = 1;
                page.showPlayer(43);
                Assert.Equal(0, settingOnPage<ComboBox>(page, "Display").SelectedIndex);
            }
            connector.onConnectorDeInit();
        }

        private static T settingOnPage<T>(Control page, string label) where T : Control
        {
            // The settings sit in the page's first child control, each label directly followed by
            // its input. The method returns the control after the one whose text equals label. If
            // no control has that text, FindIndex yields -1 and the first control is taken.
            List<Control> controls = page.Controls[0].Controls.Cast<Control>().ToList();
            return (T)controls[controls.FindIndex(control => control.Text == label) + 1];
        }

        [Fact]
        public void SwitchesASecondAfterInitOnlyToAnInstalledOtherConnector()
        {
            var fassade = new HostFassade();
            fassade.connectorInfoList["OtherConnector"] = new ConnectorInfo("Other", "", "1", new List<string>(), new RumbleChannelList(), new List<string>());
            fassade.connectorInfoList["MouseConnector"] = new global::MouseConnector.MouseConnector().getConnectorInfo();
            konfiguratorFor(44).switchToConnectorAfterSec = "OtherConnector";
            konfiguratorFor(45).switchToConnectorAfterSec = "vJoy2Connector"; // the default, not installed here
            // Player 44 points at a listed other connector, 45 at one not in the list, and 46 at
            // its own identifier. Only player 44 may switch.
            konfiguratorFor(46).switchToConnectorAfterSec = "MouseConnector"; // its own identifier

            Stopwatch stopwatch = Stopwatch.StartNew();
            var connectors = new[] { initConnector(44, fassade), initConnector(45, fassade), initConnector(46, fassade) };
            // Waits up to 3 s for the first switch and notes when it came. It then pumps 300 ms
            // more so that a late switch from player 45 or 46 would still be recorded.
            pumpUntil(() => fassade.switches.Count > 0, 3000);
            long elapsed = stopwatch.ElapsedMilliseconds;
            pumpUntil(() => false, 300);

            Assert.Equal(new[] { "44 OtherConnector" }, fassade.switches);
            // The switch arrives about a second after init: no earlier than 900 ms and no later
            // than 2500 ms.
            Assert.InRange(elapsed, 900, 2500);
            foreach (var connector in connectors)
                connector.onConnectorDeInit();
        }

        [Fact]
        public void MappingAppliesInvertThenAdjustInTenthsOntoTheDisplayBounds()
        {
            Konfigurator konfigurator = konfiguratorFor(47);
            var connector = initConnector(47);

            konfigurator.invertPositionX = true;
            update(connector, 25, 75);
            Assert.Equal(expected(75, 75), Cursor.Position);

            konfigurator.invertPositionX = false;
            konfigurator.invertPositionY = true;
            konfigurator.setAdjustX(50);
            konfigurator.setAdjustY(-100);
            // The inversion comes first, then the adjustment in tenths of a percent. X is 25 plus
            // 50 tenths, which gives 30. Y is 75 inverted to 25, minus 100 tenths, which gives 15.
            update(connector, 25, 75);
            Assert.Equal(expected(30, 15), Cursor.Position);

            konfigurator.invertPositionY = false;
            konfigurator.setAdjustX(0);
            konfigurator.setAdjustY(0);
            update(connector, 0, 100);
            // 0/100 lands on the left edge and the last row, Bottom - 1, because Bottom lies just
            // past the screen.
            Assert.Equal(new Point(Screen.AllScreens[0].Bounds.Left, Screen.AllScreens[0].Bounds.Bottom - 1), Cursor.Position);

            // a display that is gone (Xvfb has one): the aim goes to the first one
            konfigurator.displayIndex = 1;
            update(connector, 25, 75);
            Assert.Equal(expected(25, 75), Cursor.Position);
            konfigurator.displayIndex = 0;
            connector.onConnectorDeInit();
        }

        [Fact]
        public void PresentationModeGoesSensitivityPerMilleOfTheWayFromTheFirstAimedPoint()
        {
            Konfigurator konfigurator = konfiguratorFor(48);
            konfigurator.usePresentationMode = true;
            konfigurator.presentationModeSensitivity = 500;
            var connector = initConnector(48);

            // The first aimed point is taken as is. The aim 60/80 then moves 500 per mille of the
            // way from 20/20: 20 + 0.5 * 40 = 40 and 20 + 0.5 * 60 = 50.
            update(connector, 20, 20);
            Assert.Equal(expected(20, 20), Cursor.Position);
            update(connector, 60, 80);
            Assert.Equal(expected(40, 50), Cursor.Position);

            update(connector, null, null); // target lost: starts anew
            // After the target is lost, the next point, 80/10, is again taken directly.
            update(connector, 80, 10);
            Assert.Equal(expected(80, 10), Cursor.Position);

            konfigurator.presentationModeSensitivity = 2000;
            // At 2000 per mille the pointer ends on the aimed 10/90, not twice the distance past
            // it at -60/170.
            update(connector, 10, 90);
            Assert.Equal(expected(10, 90), Cursor.Position);
            connector.onConnectorDeInit();
        }

        [Fact]
        public void AxisCutoffDropsMovesWithinItsInterval()
        {
            Konfigurator konfigurator = konfiguratorFor(49);
            konfigurator.inputPerSecondCutOffForAxis = 4;
            var connector = initConnector(49);

            // 4 inputs per second allow one axis move per 250 ms. The 90/90 frame right after
            // 10/10 is dropped, and after 260 ms the same frame passes.
            update(connector, 10, 10);
            update(connector, 90, 90);
            Assert.Equal(expected(10, 10), Cursor.Position);

            Thread.Sleep(260);
            update(connector, 90, 90);
            Assert.Equal(expected(90, 90), Cursor.Position);
            connector.onConnectorDeInit();
        }

        [Fact]
        public void ButtonCutoffDropsQuickPressesButNeverAReleaseAndDeInitReleasesAHeldButton()
        {
            Konfigurator konfigurator = konfiguratorFor(50);
            konfigurator.inputPerSecondCutoffButtonInput = 4;
            var connector = initConnector(50);
            using (TargetWindow window = new TargetWindow())
            {
                update(connector, 50, 50);
                Assert.Equal(new[] { "down Left", "up Left" }, clicks(window, () =>
                {
                    // The press and the release within the 250 ms interval both come through,
                    // because a release is not held back. The second press is dropped.
                    update(connector, 50, 50, a: true);
                    update(connector, 50, 50);
                    update(connector, 50, 50, a: true); // within the quarter second: dropped
                }, 2));

                Thread.Sleep(260);
                Assert.Equal(new[] { "down Left", "up Left" }, clicks(window, () =>
                {
                    // After the interval, A is still held in the next frame, so the press dropped
                    // earlier comes through now, and deinit sends the release.
                    update(connector, 50, 50, a: true); // still held: pressed now
                    connector.onConnectorDeInit();
                }, 2));
            }
        }
    }
}
