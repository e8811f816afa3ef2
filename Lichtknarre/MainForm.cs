using ClassLibraryPlugin;
using SpecificComponents;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Lichtknarre
{
    /**
     * The main window, the front end of the PlayersManager: the players with their devices and connectors,
     * a tab for every connected device and the settings of the tracker plugins.
     * The backend and the plugins send their events from other threads, so every event is handed to the UI thread.
     */
    class MainForm : Form
    {
        private PlayersManager playersManager = PlayersManager.getInstance();
        private TrackerPluginEventHandler trackerPluginEventHandler = TrackerPluginEventHandler.getInstance();
        private TrackerPluginKonfigurator trackerPluginKonfigurator = TrackerPluginKonfigurator.getInstance();
        private LKMainAppConnectorCMDFassade lKMainAppConnectorCMDFassade = LKMainAppConnectorCMDFassade.getInstance();
        private AppInfoStatus appInfoStatus = AppInfoStatus.getInstance();

        private TabControl tabControl = new TabControl();
        private FlowLayoutPanel playersPanel = new FlowLayoutPanel();
        private Panel connectorSettingsPanel = new Panel();
        private Dictionary<string, TabPage> deviceTabs = new Dictionary<string, TabPage>();
        private Dictionary<int, Player> playerList = new Dictionary<int, Player>();
        /// <summary>
        /// -1 while no connector settings are shown; otherwise the player whose connector is in the
        /// right panel.
        /// </summary>
        private int connectorSettingsPlayerIndex = -1;
        // As at the start, when the enabled tracker plugins were initialized.
        private List<TrackerPluginKonfiguratorInfo> trackerPluginList;

        public MainForm()
        {
            Text = "Lichtknarre";
            Size = new Size(1250, 760);
            trackerPluginList = trackerPluginKonfigurator.getTrackerPluginList();

            TabPage playersTab = new TabPage("Players");
            CheckBox rememberDevices = new CheckBox { Text = "Remember devices (a device gets its player again)", AutoSize = true, Dock = DockStyle.Top };
            rememberDevices.Checked = PlayerKonfigurator.getInstance().getPlayerRememberDevices();
            rememberDevices.CheckedChanged += (sender, args) => PlayerKonfigurator.getInstance().setPlayerRememberDevices(rememberDevices.Checked);
            playersPanel.Dock = DockStyle.Fill;
            playersPanel.FlowDirection = FlowDirection.TopDown;
            playersPanel.WrapContents = false;
            playersPanel.AutoScroll = true;
            connectorSettingsPanel.Dock = DockStyle.Right;
            connectorSettingsPanel.Width = 430;
            connectorSettingsPanel.AutoScroll = true;
            // Docking is laid out from the last added control on, so the check box gets the top
            // and the settings panel the right side before the players panel fills the rest; keep
            // this order.
            playersTab.Controls.Add(playersPanel);
            playersTab.Controls.Add(connectorSettingsPanel);
            playersTab.Controls.Add(rememberDevices);

            tabControl.Dock = DockStyle.Fill;
            tabControl.TabPages.Add(playersTab);
            tabControl.TabPages.Add(createSettingsTab());
            Controls.Add(tabControl);

            playersManager.onPlayerListChanged += (list, highestPlayerIndex, scrollToPlayerIndex) => onUiThread(() => showPlayers(list, highestPlayerIndex, scrollToPlayerIndex));
            // Redraws the connector settings only when they show the player whose plugin changed.
            playersManager.onConnectorPluginChangedForPlayer += (playerIndex) => onUiThread(() =>
            {
                if (playerIndex == connectorSettingsPlayerIndex) showConnectorSettings(playerIndex);
            });
            // Jumps only to a device that has a tab, that is, one connected at the last
            // showPlayers.
            trackerPluginEventHandler.onTriggerJumpToTab += (deviceId, trackerInfo, deviceSetting, trackerPluginIdentifier) => onUiThread(() =>
            {
                if (deviceTabs.ContainsKey(deviceId)) tabControl.SelectedTab = deviceTabs[deviceId];
            });
            appInfoStatus.onAppStatusChanged += (appInfo) => onUiThread(() =>
            {
                // The connector of every player gets the app state, the tracker plugins get it from the AppInfoStatus.
                foreach (int playerIndex in playerList.Keys)
                    playersManager.getConnectorPluginWrapperForPlayerIndex(playerIndex).connectorPlugin.updateAppInfo(appInfo);
            });

            // The first player list is requested once the window handle exists; before that,
            // onUiThread would drop the event.
            Load += (sender, args) => playersManager.listKnownPlayers();
            // The focus goes into the AppInfo, which is handed on to the tracker plugins and the
            // connectors.
            Activated += (sender, args) => setAppFocus(true);
            Deactivate += (sender, args) => setAppFocus(false);
            FormClosing += MainForm_FormClosing;
        }

        /// <summary>
        /// BeginInvoke needs a window handle and does not wait; events arriving before the handle
        /// exists or after disposal are dropped, not queued.
        /// </summary>
        private void onUiThread(Action action)
        {
            if (IsHandleCreated && !IsDisposed) BeginInvoke(action);
        }

        private TabPage createSettingsTab()
        {
            TabPage settingsTab = new TabPage("Settings");
            FlowLayoutPanel trackerPluginsPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            foreach (TrackerPluginKonfiguratorInfo info in trackerPluginList)
            {
                TrackerPlugin trackerPlugin = TrackerPluginDLLInstancePool.getInstance(info.pluginIdentifier);
                string pluginIdentifier = info.pluginIdentifier;
                trackerPluginsPanel.Controls.Add(new Label { Text = pluginIdentifier + " - " + trackerPlugin.getTrackerInfo().name, AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
                // Only the stored setting changes; the running plugins stay as they were
                // initialized.
                CheckBox enabled = new CheckBox { Text = "enabled (applies at the next start)", AutoSize = true, Checked = info.enabled };
                enabled.CheckedChanged += (sender, args) => trackerPluginKonfigurator.getTrackerPluginSettings().setEnabledStatus(pluginIdentifier, enabled.Checked);
                trackerPluginsPanel.Controls.Add(enabled);
                // Initialized (enabled at the start) plugins only have their settings control.
                UserControl settingsControl = trackerPlugin.getSettingsControl();
                if (settingsControl != null)
                {
                    settingsControl.AutoSize = true;
                    trackerPluginsPanel.Controls.Add(settingsControl);
                }
            }
            settingsTab.Controls.Add(trackerPluginsPanel);
            return settingsTab;
        }

        /**
         * Shows a row for every player up to highestPlayerIndex and a tab for every connected device.
         */
        private void showPlayers(Dictionary<int, Player> list, int highestPlayerIndex, int? scrollToPlayerIndex)
        {
            // A copy, so later changes to the dictionary of the PlayersManager do not alter what
            // this form loops over.
            playerList = new Dictionary<int, Player>(list);
            List<string> connectedDevices = new List<string>();
            List<string> connectorPluginIdentifiers = ConnectorPluginKonfigurator.getInstance().getPluginIdentifierList();
            // The rows are not disposed, as they hold the controls of the tracker plugins.
            playersPanel.Controls.Clear();

            // Indexes without a player are skipped; the label counts from 1.
            for (int playerIndex = 0; playerIndex <= highestPlayerIndex; playerIndex++)
            {
                if (!playerList.ContainsKey(playerIndex)) continue;
                Player player = playerList[playerIndex];
                // The for variable is shared by all closures; without this copy every handler
                // would act on the index after the loop.
                int index = playerIndex;
                FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, BorderStyle = BorderStyle.FixedSingle };
                row.Controls.Add(new Label { Text = "Player " + (playerIndex + 1), AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(3, 8, 3, 3) });
                // Only a device can be moved to another player.
                Button up = new Button { Text = "Up", Width = 50, Enabled = player.deviceIsConnected && playerIndex > 0 };
                up.Click += (sender, args) => playersManager.moveDeviceUpForPlayerIndex(index);
                row.Controls.Add(up);
                // The last row cannot move down, as MAX_PLAYER_COUNT - 1 is the highest index.
                Button down = new Button { Text = "Down", Width = 50, Enabled = player.deviceIsConnected && playerIndex < PlayersManager.MAX_PLAYER_COUNT - 1 };
                down.Click += (sender, args) => playersManager.moveDeviceDownForPlayerIndex(index);
                row.Controls.Add(down);


                if (player.deviceIsConnected)
                {
                    string deviceId = player.actualUsedDeviceSettings.deviceId;
                    TrackerPlugin trackerPlugin = TrackerPluginDLLInstancePool.getInstance(player.trackerPluginIdentifier);
                    connectedDevices.Add(deviceId);
                    row.Controls.Add(new PictureBox { Image = trackerPlugin.getDeviceLogo(deviceId), SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(48, 48) });
                    row.Controls.Add(trackerPlugin.getDeviceListItemControl(deviceId));
                    // The title is set on every call, as the device may now belong to another
                    // player.
                    showDeviceTab(deviceId, trackerPlugin, "Player " + (playerIndex + 1) + ": " + deviceId);
                }
                else
                {
                    row.Controls.Add(new Label { Text = "no device", AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
                }

                ComboBox connectorChoice = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
                connectorChoice.Items.AddRange(connectorPluginIdentifiers.ToArray());
                connectorChoice.SelectedItem = player.actualPlayerSetting.selectedConnectorPlugin;
                // SelectionChangeCommitted fires only for a choice of the user, not for the
                // SelectedItem set above, so drawing the row switches nothing.
                connectorChoice.SelectionChangeCommitted += (sender, args) => lKMainAppConnectorCMDFassade.switchToPlugin(index, (string)connectorChoice.SelectedItem);
                row.Controls.Add(connectorChoice);

                Button connectorSettings = new Button { Text = "Connector settings", AutoSize = true };
                connectorSettings.Click += (sender, args) => showConnectorSettings(index);
                row.Controls.Add(connectorSettings);

                playersPanel.Controls.Add(row);
                // A null scroll index matches no row.
                if (playerIndex == scrollToPlayerIndex) playersPanel.ScrollControlIntoView(row);
            }

            // A copy of the keys, as entries are removed while looping.
            foreach (string deviceId in new List<string>(deviceTabs.Keys))
            {
                if (connectedDevices.Contains(deviceId)) continue;
                tabControl.TabPages.Remove(deviceTabs[deviceId]);
                deviceTabs.Remove(deviceId);
            }
        }

        private void showDeviceTab(string deviceId, TrackerPlugin trackerPlugin, string title)
        {
            // A device gets its tab and plugin control only once; later calls just retitle it.
            if (!deviceTabs.ContainsKey(deviceId))
            {
                TabPage deviceTab = new TabPage();
                UserControl tab = trackerPlugin.getTab(deviceId);
                tab.Dock = DockStyle.Fill;
                deviceTab.Controls.Add(tab);
                deviceTabs[deviceId] = deviceTab;
                tabControl.TabPages.Add(deviceTab);
            }
            deviceTabs[deviceId].Text = title;
        }

        private void showConnectorSettings(int playerIndex)
        {
            // Remembered so a change of this player's connector plugin redraws the panel.
            connectorSettingsPlayerIndex = playerIndex;
            connectorSettingsPanel.Controls.Clear();
            ConnectorPlugin connectorPlugin = playersManager.getConnectorPluginWrapperForPlayerIndex(playerIndex).connectorPlugin;
            connectorSettingsPanel.Controls.Add(new Label { Text = "Player " + (playerIndex + 1) + ": " + connectorPlugin.getConnectorInfo().name, AutoSize = true, Dock = DockStyle.Top });
            // The setup control comes first, the configuration form singleton second; with
            // neither, only the title is shown.
            UserControl settingsControl = connectorPlugin.getSetupControl() ?? connectorPlugin.getConfigurationFormSingleton();
            if (settingsControl != null)
            {
                settingsControl.Dock = DockStyle.Fill;
                connectorSettingsPanel.Controls.Add(settingsControl);
                // To the front, so it is docked after the top label and fills the rest instead of
                // lying under it.
                settingsControl.BringToFront();
            }
        }

        private void setAppFocus(bool isAppFocues)
        {
            AppInfo appInfo = appInfoStatus.getActualAppInfoStatus();
            appInfo.isAppFocues = isAppFocues;
            // Setting it again is what hands the change on to the plugins and connectors.
            appInfoStatus.setActualAppInfoStatus(appInfo);
        }

        /// <summary>
        /// Deinitializes the connector of every shown player and every tracker plugin enabled at
        /// the start, the only initialized ones.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            foreach (int playerIndex in playerList.Keys)
                playersManager.getConnectorPluginWrapperForPlayerIndex(playerIndex).connectorPlugin.onConnectorDeInit();
            trackerPluginList.ForEach((info) =>
            {
                if (info.enabled) TrackerPluginDLLInstancePool.getInstance(info.pluginIdentifier).onTrackerDeInit();
            });
        }
    }
}
