/*
 * Exercises the main app's player and plugin rules through the static helpers of MainAppHost.
 * Every test runs its steps on the UI thread via onUiThread, brings the app up with start, feeds
 * device connects and disconnects as tracker events, and reads slot assignments back with deviceOf
 * or the playersManager. The shared "MainApp" collection makes xUnit run these tests one after
 * another. xUnit builds a fresh instance for each test and disposes it afterwards, so stop runs on
 * the UI thread after every test.
 */
using ClassLibraryPlugin;
using SpecificComponents;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static Lichtknarre.Tests.MainApp.MainAppHost;

namespace Lichtknarre.Tests.MainApp
{
    // The rules the jobs rest on; devices come as events of the (disabled, so not initialized) Wii4LEDsTracker.
    [Collection("MainApp")]
    public class MainAppRuleTests : IDisposable
    {
        /// <summary>
        /// Runs after every test, whether it passed or failed, so the next test's start call begins
        /// from a stopped app.
        /// </summary>
        public void Dispose()
        {
            onUiThread(stop);
        }

        [Fact]
        public void NewDevice_TakesFirstFreeSlot_WithRememberTheSlotsOfRememberedDevicesStayFree()
        {
            onUiThread(() =>
            {
                // First run: dev1 takes slot 0 and dev2 takes slot 1. When dev1 leaves, slot 0
                // empties, and the next newcomer, dev3, fills it as the first free slot.
                start(false, false);
                raiseTrackerEvent("onDeviceConnected", "dev1");
                raiseTrackerEvent("onDeviceConnected", "dev2");
                raiseTrackerEvent("onDeviceDisconnected", "dev1");
                Assert.Null(deviceOf(0));
                raiseTrackerEvent("onDeviceConnected", "dev3");
                Assert.Equal("dev3", deviceOf(0));

                // Second run with the same sequence: slot 0 stays held for the departed dev1, so
                // dev3 passes over slots 0 and 1 and lands in slot 2. When dev1 returns, it gets
                // slot 0 back.
                start(false, true);
                raiseTrackerEvent("onDeviceConnected", "dev1");
                raiseTrackerEvent("onDeviceConnected", "dev2");
                raiseTrackerEvent("onDeviceDisconnected", "dev1");
                raiseTrackerEvent("onDeviceConnected", "dev3");
                Assert.Equal("dev3", deviceOf(2));
                raiseTrackerEvent("onDeviceConnected", "dev1");
                Assert.Equal("dev1", deviceOf(0));
            });
        }

        [Fact]
        public void MoveDownAndUp_SwapDevicesAndRememberedDevices_RepeatsWithinASecondAreDropped()
        {
            onUiThread(() =>
            {
                start(false, true);
                raiseTrackerEvent("onDeviceConnected", "dev1");
                raiseTrackerEvent("onDeviceConnected", "dev2");

                // dev1 sits in slot 0 and dev2 in slot 1, and the move down swaps them. The move
                // up right after it falls within the one-second window and is dropped, so the
                // swapped order stands.
                playersManager.moveDeviceDownForPlayerIndex(0);
                playersManager.moveDeviceUpForPlayerIndex(1);
                Assert.Equal("dev2", deviceOf(0));
                Assert.Equal("dev1", deviceOf(1));
                // The remembered preferedDeviceId of each player setting follows the swap as well
                // as the live slots.
                Assert.Equal(new[] { "dev2", "dev1" }, Enumerable.Range(0, 2).Select(i => PlayerKonfigurator.getInstance().getPlayerSettingByIndex(i).preferedDeviceId));

                // Waiting a full second lets the next move through. Moving slot 1 down into the
                // empty slot 2 leaves slot 1 empty.
                Thread.Sleep(1000);
                playersManager.moveDeviceDownForPlayerIndex(1);
                Assert.Null(deviceOf(1));
                Assert.Equal("dev1", deviceOf(2));

                Thread.Sleep(1000);
                playersManager.moveDeviceUpForPlayerIndex(2);
                Assert.Equal("dev1", deviceOf(1));
                Assert.Null(deviceOf(2));

                // a slot without a device takes the other one's device
                Thread.Sleep(1000);
                // Slot 2 is empty and slot 1 holds dev1, so the move up of slot 2 pulls dev1 into
                // slot 2. The later move down of the now empty slot 1 pulls it back.
                playersManager.moveDeviceUpForPlayerIndex(2);
                Assert.Equal("dev1", deviceOf(2));
                Thread.Sleep(1000);
                playersManager.moveDeviceDownForPlayerIndex(1);
                Assert.Equal("dev1", deviceOf(1));
                Assert.Null(deviceOf(2));
            });
        }

        [Fact]
        public void Plugins_AreTheDllsOfTheirFolders_TrackerOncePerIdentifier_ConnectorNewPerCall()
        {
            onUiThread(() =>
            {
                start(false, true);
                Assert.Equal(new[] { "Wii4LEDsTracker" }, TrackerPluginKonfigurator.getInstance().getTrackerPluginList().Select(info => info.pluginIdentifier));
                Assert.Equal(new[] { "MouseConnector" }, ConnectorPluginKonfigurator.getInstance().getPluginIdentifierList());
                // The tracker pool hands back the very instance the app uses, while two loads of
                // the connector give two distinct objects.
                Assert.Same(tracker(), TrackerPluginDLLInstancePool.getInstance("Wii4LEDsTracker"));
                Assert.NotSame(ConnectorPluginDllLoader.create().loadDll("MouseConnector").connectorPlugin, ConnectorPluginDllLoader.create().loadDll("MouseConnector").connectorPlugin);
                Assert.Equal(tracker().getTrackerInfo().name, LKMainAppTrackerCMDFassade.getInstance().getListOfTrackerPlugins()["Wii4LEDsTracker"].name);
                Assert.Equal("Mouse", LKMainAppConnectorCMDFassade.getInstance().getConnectorInfoList()["MouseConnector"].name);
            });
        }

        [Fact]
        public void SetConnectorPlugin_UnknownPlayerIsReported_ACommandlineRunsOnce()
        {
            onUiThread(() =>
            {
                start(false, true);
                // Console.Error is redirected into a StringWriter so the command's error output
                // can be searched. The finally block puts the real stream back even when an
                // assertion fails.
                StringWriter errors = new StringWriter();
                TextWriter stderr = Console.Error;
                Console.SetError(errors);
                try
                {
                    sendCommandline("Lichtknarre.exe --set connectorplugin 1 MouseConnector", 1);
                    Assert.Contains("> this player does not exist. Known players: 0", errors.ToString());
                    raiseTrackerEvent("onDeviceConnected", "dev1");
                    sendCommandline("Lichtknarre.exe --set connectorplugin 0 MouseConnector", 2);
                    Assert.Contains("> this player does not exist. Known players: 1", errors.ToString());
                    // Clearing the captured text makes the next assertion depend on the third
                    // command alone, because the second command already wrote the same message.
                    errors.GetStringBuilder().Clear();
                    sendCommandline("Lichtknarre.exe --set connectorplugin 5 MouseConnector", 3);
                    Assert.Contains("> this player does not exist. Known players: 1", errors.ToString());

                    // Player numbers on the command line are one-based: the command for player 1
                    // reaches the wrapper at index 0.
                    sendCommandline("Lichtknarre.exe --set connectorplugin 1 MouseConnector", 4);
                    ConnectorPlugin connector = playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin;
                    // Sending the identical command line with the same trailing 4 leaves the
                    // connector object unchanged, so the command is not carried out a second time.
                    sendCommandline("Lichtknarre.exe --set connectorplugin 1 MouseConnector", 4);
                    Assert.Same(connector, playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin);

                    // a known player that the start has not listed (remember devices off) gets its connector
                    PlayerKonfigurator.getInstance().setPlayerRememberDevices(false);
                    restart();
                    playersManager.listKnownPlayers();
                    sendCommandline("Lichtknarre.exe --set connectorplugin 1 MouseConnector", 5);
                    Assert.True(playersManager.getConnectorPluginWrapperForPlayerIndex(0).connectorPlugin.isInitialized());
                }
                finally
                {
                    Console.SetError(stderr);
                }
            });
        }
    }
}
