/*
 * Keeps the in-memory list of players for the Player tab, each keyed by a 0-based slot index, and
 * one connector plugin wrapper per slot. Tracker device connect, disconnect and update events from
 * TrackerPluginEventHandler assign devices to slots, clear them, or forward data to the slot's
 * connector plugin. Command-line parameters and the connector facade can switch a slot's connector
 * plugin. Player settings, including a remembered preferred device per slot, are read and written
 * through PlayerKonfigurator. After each change the whole list is published through
 * onPlayerListChanged, together with the highest slot index and a slot to scroll to.
 */
using ClassLibraryPlugin;
using SharedGenericComponents;
using System;
using System.Collections.Generic;

namespace SpecificComponents
{
    /**
     * This class handling all the logic for the Player tab.
     * It will get tracker and connector information, and yield the 
     * appropriate events when infos have changed for a player.
     */
    class PlayersManager
    {

        private static int instanceCreateCount = 0;

        /// <summary>
        /// Upper bound of the free-slot search in addNewDevice, which tries indices 0 to 98; it is
        /// a mutable public static, so changing it changes that search.
        /// </summary>
        public static int MAX_PLAYER_COUNT = 99;

        /// <summary>
        /// Raised with the 0-based slot whose connector plugin wrapper was just replaced.
        /// </summary>
        public delegate void DelegateOnConnectorPluginChangedForPlayer(int playerIndex);
        public event DelegateOnConnectorPluginChangedForPlayer onConnectorPluginChangedForPlayer;

        /// <summary>
        /// Listeners get the live playersList dictionary, the highest key present (from
        /// getPseudoPlayerCount, which is not a count) and the slot to scroll to.
        /// </summary>
        public delegate void DelegateOnPlayerListChanged(Dictionary<int, Player> playerList, int highestPlayerIndex, int? scrollToPlayerIndex);
        public event DelegateOnPlayerListChanged onPlayerListChanged;

        private TrackerPluginEventHandler trackerPluginEventHandler;
        private TrackerPluginKonfigurator trackerPluginKonfigurator;
        private PlayerKonfigurator playerKonfigurator;
        private ConnectorPluginDllLoader connectorPluginDllLoader;
        private KnownTrackerPluginInfoList knownTrackerPluginInfoList;
        private LKMainAppConnectorCMDFassade lKMainAppConnectorCMDFassade;
        private AppInfoStatus appInfoStatus;
        private CommandlineLogger commandlineLogger;
        private CommandlineMessageDictonary commandlineMessageDictonary;
        private ConnectorPluginKonfigurator connectorPluginKonfigurator;



        private static PlayersManager instance;

        /// <summary>
        /// Created on first call from the other components' own getInstance or create methods, with
        /// no locking; since the constructor is private, this is the only path that subscribes the
        /// event handlers.
        /// </summary>
        public static PlayersManager getInstance()
        {
            if (instance == null)
            {
                instance = new PlayersManager(
                    TrackerPluginEventHandler.getInstance(),
                    PlayerKonfigurator.getInstance(),
                    ConnectorPluginDllLoader.create(),
                    TrackerPluginKonfigurator.getInstance(),
                    KnownTrackerPluginInfoList.getInstance(),
                    LKMainAppConnectorCMDFassade.getInstance(),
                    AppInfoStatus.getInstance(),
                    CommandlineLogger.create(),
                    CommandlineMessageDictonary.getInstance(),
                    ConnectorPluginKonfigurator.getInstance()
                    );
            }
            return instance;
        }

        /// <summary>
        /// Keys are 0-based slot indices and may have gaps; entries stay after a device
        /// disconnects, and only their device link is cleared.
        /// </summary>
        private Dictionary<int, Player> playersList = new Dictionary<int, Player>();
        /// <summary>
        /// Holds at most one wrapper per slot; setConnectorPluginWrapperForPlayer deinitializes the
        /// previous entry before replacing it.
        /// </summary>
        private Dictionary<int, ConnectorPluginWrapper> connectorPluginList = new Dictionary<int, ConnectorPluginWrapper>();

        // Sometimes the FE send the same event to this backend component. To prevent it we debounce the event.
        private EventDebouncer movePlayerEventDebouncer = EventDebouncer.create(1000);

        private PlayersManager(
            TrackerPluginEventHandler trackerPluginEventHandler,
            PlayerKonfigurator playerKonfigurator,
            ConnectorPluginDllLoader connectorPluginDllLoader,
            TrackerPluginKonfigurator trackerPluginKonfigurator,
            KnownTrackerPluginInfoList knownTrackerPluginInfoList,
            LKMainAppConnectorCMDFassade lKMainAppConnectorCMDFassade,
            AppInfoStatus appInfoStatus, CommandlineLogger commandlineLogger,
            CommandlineMessageDictonary commandlineMessageDictonary,
            ConnectorPluginKonfigurator connectorPluginKonfigurator
            )
        {
            this.trackerPluginEventHandler = trackerPluginEventHandler;
            this.playerKonfigurator = playerKonfigurator;
            this.connectorPluginDllLoader = connectorPluginDllLoader;
            this.trackerPluginKonfigurator = trackerPluginKonfigurator;
            this.knownTrackerPluginInfoList = knownTrackerPluginInfoList;
            this.lKMainAppConnectorCMDFassade = lKMainAppConnectorCMDFassade;
            this.appInfoStatus = appInfoStatus;
            this.commandlineLogger = commandlineLogger;
            this.commandlineMessageDictonary = commandlineMessageDictonary;
            this.connectorPluginKonfigurator = connectorPluginKonfigurator;
            // Subscriptions are made once at construction, so events raised before getInstance is
            // first called are not seen here.
            initEvents();
        }

        private void initEvents()
        {
            trackerPluginEventHandler.onDeviceConnected += TrackerPluginEventHandler_onDeviceConnected;
            trackerPluginEventHandler.onDeviceDisconnected += TrackerPluginEventHandler_onDeviceDisconnected;
            trackerPluginEventHandler.onDeviceUpdate += TrackerPluginEventHandler_onDeviceUpdate;
            lKMainAppConnectorCMDFassade.onTriggerSwitchToPlugin += LKMainAppConnectorCMDFassade_onTriggerSwitchToPlugin;
            appInfoStatus.onAppStatusChanged += AppInfoStatus_onAppStatusChanged;
        }

        /// <summary>
        /// Starts at 0, so app info whose timestamp is 0 is treated as already handled.
        /// </summary>
        private long lastCommandlineTimestamp; // Only executes commandline when changed.
        private void AppInfoStatus_onAppStatusChanged(AppInfo actualAppInfo)
        {
            long lastConsoleParametersTimestamp = actualAppInfo.lastConsoleParametersTimestamp;
            // Processing only on a new timestamp keeps a repeated status event from applying the
            // same commands again.
            if (lastCommandlineTimestamp != lastConsoleParametersTimestamp)
            {
                lastCommandlineTimestamp = lastConsoleParametersTimestamp;
                int playerIndex = -1;
                // Each parameter is checked on its own; only ones containing the text "set
                // connectorplugin" are handled, and the rest are ignored.
                foreach (string parameter in actualAppInfo.consoleParameters)
                {

                    if (parameter.Contains("set connectorplugin"))
                    {
                        // Remove(0, 20) drops the 20 characters "set connectorplugin " before
                        // splitting, so "set connectorplugin 2 myPlugin" gives ["2", "myPlugin"].
                        string[] spplited = parameter.Remove(0, 20).Trim().Split(' ');
                        List<string> pluginIdentifierList = connectorPluginKonfigurator.getPluginIdentifierList();
                        // Valid only with exactly two tokens, an integer first and a second token
                        // found in the configurator's plugin identifier list; a double space
                        // between tokens produces an empty token and fails the length check.
                        if (spplited.Length != 2 || !int.TryParse(spplited[0].Trim(), out playerIndex) || !pluginIdentifierList.Contains(spplited[1].Trim()))
                        {
                            commandlineLogger.logError(commandlineMessageDictonary.cmdExplainations["setConnectorPlugin"]);
                            // Returning here skips all later parameters, and because the timestamp
                            // is already stored they are not retried until it changes.
                            return;
                        }
                        // The command line counts players from 1, so "2" targets slot index 1.
                        switchToConnectorPlugin(playerIndex - 1, spplited[1].Trim());
                    }
                }
            }
        }


        private void LKMainAppConnectorCMDFassade_onTriggerSwitchToPlugin(int playerIndex, string pluginIdentifier)
        {
            // The facade's index is passed on unchanged, with no minus-one conversion as in the
            // command-line path.
            switchToConnectorPlugin(playerIndex, pluginIdentifier);
        }

        private void switchToConnectorPlugin(int playerIndex, string pluginIdentifier)
        {
            // Accepts 0 to getKnwonPlayerCount() - 1; with 3 known players, index 3 is rejected
            // and the error message ends with the count 3.
            if (playerKonfigurator.getKnwonPlayerCount() <= playerIndex || playerIndex < 0)
            {
                commandlineLogger.logError(commandlineMessageDictonary.cmdMessages["playerDoNotExist"] + playerKonfigurator.getKnwonPlayerCount().ToString());
                return;
            }
            PlayerSetting playerSetting = playerKonfigurator.getPlayerSettingByIndex(playerIndex);
            // The choice is stored in the player's setting first and the matching wrapper is
            // created after, so the configured plugin and the running plugin agree.
            playerSetting.selectedConnectorPlugin = pluginIdentifier;
            playerKonfigurator.setPlayerSettingByIndex(playerIndex, playerSetting, true);
            setConnectorPluginWrapperForPlayer(playerIndex, playerSetting.selectedConnectorPlugin);
            onConnectorPluginChangedForPlayer?.Invoke(playerIndex);
        }

        private void TrackerPluginEventHandler_onDeviceUpdate(string deviceId, DeviceInfo deviceInfo, TrackerPluginDeviceSetting deviceSetting, TrackerInfo trackerInfo, string trackerPluginIdentifier)
        {
            // -1 means no connected player currently holds this device, so the update is dropped.
            int playerIndex = getPlayerIndexByDeviceId(deviceId);
            if (playerIndex == -1) return;
            // The indexer throws if the slot has no wrapper; this relies on addNewDevice creating
            // one whenever it assigns a device.
            ConnectorPluginWrapper connectorPluginWrapper = connectorPluginList[playerIndex];
            // Updates are forwarded only to plugins that report themselves initialized.
            if (connectorPluginWrapper.connectorPlugin.isInitialized())
            {
                connectorPluginWrapper.connectorPlugin.updateDeviceInfo(deviceInfo, trackerInfo);
            }
        }

        /**
         * Get a connector plugin for the corresponding player index.
         */
        public ConnectorPluginWrapper getConnectorPluginWrapperForPlayerIndex(int playerIndex)
        {
            // Throws KeyNotFoundException for a slot that never received a wrapper.
            return connectorPluginList[playerIndex];
        }

        /**
         * Manipulate/sets a connector plugin for the corresponding player index.
         */
        public void setConnectorPluginWrapperForPlayer(int playerIndex, string connectorPluginIdentifier)
        {

            // Read before the wrapper changes; it is null for a slot not yet in playersList, and
            // then no status callback is attached below.
            string trackerPluginIdentifier = playersList.ContainsKey(playerIndex) ? playersList[playerIndex].trackerPluginIdentifier : null;

            // First destroy the old one.
            if (connectorPluginList.ContainsKey(playerIndex))
            {
                // The outgoing plugin is told to deinitialize before its dictionary entry is
                // overwritten, because it can no longer be reached afterwards.
                connectorPluginList[playerIndex].connectorPlugin.onConnectorDeInit();
            }

            // A new wrapper is loaded on every call, even when the identifier is unchanged, so any
            // per-instance state of the previous plugin is lost.
            connectorPluginList[playerIndex] = connectorPluginDllLoader.loadDll(connectorPluginIdentifier);
            // Init receives the slot index this instance serves plus the connector facade.
            connectorPluginList[playerIndex].connectorPlugin.onConnectorInit(playerIndex, lKMainAppConnectorCMDFassade);

            if (trackerPluginIdentifier != null)
            {
                // The handler captures playerIndex and the tracker plugin identifier as they are
                // now, but looks up the device id on each status update; a caller that changes a
                // slot's tracker plugin must call this method again.
                connectorPluginList[playerIndex].connectorPlugin.onUpdateConnectorStatus += (connectorStatus) =>
                {
                    // Null while the slot has no connected device, so status updates are then
                    // discarded.
                    string deviceId = getDeviceIdByPlayerIndex(playerIndex);
                    if (deviceId != null)
                    {
                        TrackerPlugin trackerPlugin = TrackerPluginDLLInstancePool.getInstance(trackerPluginIdentifier);
                        trackerPlugin.updateConnectorStatusInfoForDevice(deviceId, connectorStatus);
                    }
                };
            }

            // Raised on every call, including wrapper creation for device-less remembered slots.
            onConnectorPluginChangedForPlayer?.Invoke(playerIndex);
        }

        private void deleteConnectorPluginWrapperForDevice(string deviceId)
        {
            int playerIndex = getPlayerIndexByDeviceId(deviceId);
            if (playerIndex == -1) return;
            if (connectorPluginList.ContainsKey(playerIndex))
            {
                connectorPluginList[playerIndex].connectorPlugin.onConnectorDeInit();
                connectorPluginList.Remove(playerIndex);
            }
        }

        private void TrackerPluginEventHandler_onDeviceConnected(string deviceId, TrackerPluginDeviceSetting deviceSetting, TrackerInfo trackerInfo, string trackerPluginIdentifier)
        {
            addNewDevice(deviceId, deviceSetting, trackerInfo, trackerPluginIdentifier);
        }
        /// <summary>
        /// Passes on only the setting, tracker info and identifier; removeDevice finds the player
        /// by the device id held in deviceSetting, not by the deviceId argument.
        /// </summary>
        private void TrackerPluginEventHandler_onDeviceDisconnected(string deviceId, TrackerPluginDeviceSetting deviceSetting, TrackerInfo trackerInfo, string trackerPluginIdentifier)
        {
            removeDevice(deviceSetting, trackerInfo, trackerPluginIdentifier);
        }

        private string getDeviceIdByPlayerIndex(int playerIndex)
        {
            // Indexes playersList directly, so an unknown slot throws; returns null when the slot
            // exists but has no device.
            if (playersList[playerIndex].deviceIsConnected)
            {
                return playersList[playerIndex].actualUsedDeviceSettings.deviceId;
            }
            return null;
        }

        private int getPlayerIndexByDeviceId(string deviceId)
        {
            // Scans all players and keeps the last matching key in enumeration order; the result
            // is -1 when none match, and every caller tests for that.
            int playerIndex = -1;
            foreach (KeyValuePair<int, Player> playerPair in playersList)
            {
                // Only players with a connected device match, so a slot whose device was
                // disconnected is not found by its old id.
                if (playerPair.Value.deviceIsConnected && playerPair.Value.actualUsedDeviceSettings.deviceId == deviceId)
                {
                    playerIndex = playerPair.Key;
                }
            }
            return playerIndex;
        }

        /**
         * Players are connected to a device.
         * Here, only the right player for this device id must be removed. 
         */
        private void removeDevice(TrackerPluginDeviceSetting deviceSetting, TrackerInfo trackerInfo, string trackerPluginIdentifier)
        {
            int playerIndex = getPlayerIndexByDeviceId(deviceSetting.deviceId);

            if (playerIndex == -1)
            {
                return;
            }

            // The Player entry stays in playersList and keeps its wrapper; only its device link is
            // cleared, so the next list event still contains the slot.
            playersList[playerIndex].diconnectDevice();
            // The disconnected slot is passed as the scroll target.
            onPlayerListChanged?.Invoke(playersList, getPseudoPlayerCount(), playerIndex);
        }

        /**
         * Due to a fix, playerIndex could run from one - to xx, whit 1 się playerIndex = 0
         * We need to calculcate this playerIndex by hand.
         */
        private int getPseudoPlayerCount()
        {
            // Returns the largest key rather than the number of entries, and 0 for an empty list;
            // for keys {0, 2, 5} the result is 5, although only three players exist.
            int maxIndex = 0;
            foreach (KeyValuePair<int, Player> playerPair in playersList)
            {
                if (playerPair.Key > maxIndex)
                {
                    maxIndex = playerPair.Key;
                }
            }
            return maxIndex;
        }

        /**
         * This function do:
         * 1. Look if a player can be used for these device,
         * 2. Manipulate the player for the device   OR  Adds a player for the device for the empty player slot
         * 3. If remember is selected, the device gets the same player, else it will grab an empty gaming slot for it.
         *  */
        private void addNewDevice(string deviceId, TrackerPluginDeviceSetting deviceSetting, TrackerInfo trackerInfo, string trackerPluginIdentifier)
        {
            int playerIndex = -1;

            // If it is reconnected add it to the same player slot.
            playerIndex = getPlayerIndexByDeviceId(deviceId);

            // Reached when the id is still attached to a connected player: the device is applied
            // again to that same slot, and no new Player is created.
            if (playerIndex != -1)
            {
                playersList[playerIndex].applyDeviceToPlayer(deviceSetting, trackerPluginIdentifier);
                onPlayerListChanged?.Invoke(playersList, getPseudoPlayerCount(), playerIndex);



                // Tells the device's tracker plugin which slot the device belongs to.
                TrackerPlugin trackerPlugin = TrackerPluginDLLInstancePool.getInstance(trackerPluginIdentifier);
                PlayerInfoForDevice playerInfoForDevice = new PlayerInfoForDevice();
                playerInfoForDevice.playerIndex = playerIndex;
                trackerPlugin.updatePlayerInfoForDevice(deviceSetting.deviceId, playerInfoForDevice);


                // We take a new instance of the connector-plugin_chain, because the old one has might other connection, or connections that do not exist.
                // Callbacks relay on deviceId, so we need to fake a new gamecontroller for this.
                setConnectorPluginWrapperForPlayer(playerIndex, playersList[playerIndex].actualPlayerSetting.selectedConnectorPlugin);

                // Skips the slot search and the fill of remembered slots below.
                return;
            }

            PlayerSetting playerSetting;
            Player player;
            TrackerPlugin trackerPluginInstance;
            PlayerInfoForDevice playerInfoForDevice1;

            // Is the remember flag activated.
            if (playerKonfigurator.getPlayerRememberDevices() == true)
            {
                // If this yields -1, the free-slot search below runs.
                playerIndex = playerKonfigurator.getPlayerIndexForRememberedDevice(deviceSetting.deviceId);
            }

            // Is no remembered connection available, we at add at first empty player slot.
            if (playerIndex == -1)
            {
                // Find an empty gaming slot. It must not be a remembered one, which can be connected later.
                for (int i = 0; i < MAX_PLAYER_COUNT; i++)
                {
                    // A slot counts as free when it has no entry or its player has no connected
                    // device.
                    if (!playersList.ContainsKey(i) || !playersList[i].deviceIsConnected)
                    {
                        if(playerKonfigurator.getPlayerRememberDevices() == true)
                        {
                            // With remembering on, a free slot whose saved setting names a
                            // preferred device is kept for that device; with slot 0 connected,
                            // slot 1 saved with a preferred id and slot 2 empty, the device gets
                            // slot 2.
                            if (playerKonfigurator.doesConfigExistsForPlayerIndex(i) && playerKonfigurator.getPlayerSettingByIndex(i).preferedDeviceId != "")
                            {
                                continue;
                            }
                            playerIndex = i;
                            break;
                        }
                        // Without remembering, the first free slot is taken regardless of saved
                        // settings.
                        playerIndex = i;
                        break;
                    }
                }
            }

            // If no slot qualified in the search, playerIndex is still -1 here.
            playerSetting = playerKonfigurator.getPlayerSettingByIndex(playerIndex);
            player = new Player(playerSetting, deviceSetting, trackerPluginIdentifier);
            // The player is stored before the wrapper is built, so
            // setConnectorPluginWrapperForPlayer finds its tracker plugin identifier and attaches
            // the status callback; any earlier disconnected Player in this slot is replaced.
            playersList[playerIndex] = player;
            setConnectorPluginWrapperForPlayer(playerIndex, player.actualPlayerSetting.selectedConnectorPlugin);

            if(playerKonfigurator.getPlayerRememberDevices() == true)
            {
                // Only with remembering on does the slot take this device as its preferred one;
                // the setting is saved in both cases, with false as the last argument.
                playerSetting.preferedDeviceId = deviceSetting.deviceId;
            }
            playerKonfigurator.setPlayerSettingByIndex(playerIndex, playerSetting, false);


            // Find an the slot for a new device.

            trackerPluginInstance = TrackerPluginDLLInstancePool.getInstance(trackerPluginIdentifier);
            // Tells the tracker plugin which slot was assigned to this device.
            playerInfoForDevice1 = new PlayerInfoForDevice();
            playerInfoForDevice1.playerIndex = playerIndex;
            trackerPluginInstance.updatePlayerInfoForDevice(deviceSetting.deviceId, playerInfoForDevice1);

            // Save remembered players for not connected devcices.
            if (playerKonfigurator.getPlayerRememberDevices() == true)
            {
                // Adds a device-less Player from saved settings for every known slot missing from
                // the list, so remembered players appear while their devices are offline; existing
                // entries are left alone.
                for (int i = 0; i < playerKonfigurator.getKnwonPlayerCount(); i++)
                {
                    if (!playersList.ContainsKey(i))
                    {
                        PlayerSetting playerSetting1 = playerKonfigurator.getPlayerSettingByIndex(i);
                        Player player1 = new Player(playerSetting1);
                        playersList[i] = player1;
                        setConnectorPluginWrapperForPlayer(i, player1.actualPlayerSetting.selectedConnectorPlugin);
                    }
                }
            }
            // The newly assigned slot is the scroll target.
            onPlayerListChanged?.Invoke(playersList, getPseudoPlayerCount(), playerIndex);
        }

        public void listKnownPlayers()
        {
            // Same fill as at the end of addNewDevice; with remembering off nothing is added, and
            // the current list is published with slot 0 as the scroll target.
            if (playerKonfigurator.getPlayerRememberDevices() == true)
            {
                for (int i = 0; i < playerKonfigurator.getKnwonPlayerCount(); i++)
                {
                    if (!playersList.ContainsKey(i))
                    {
                        PlayerSetting playerSetting = playerKonfigurator.getPlayerSettingByIndex(i);
                        Player player = new Player(playerSetting);
                        playersList[i] = player;
                        setConnectorPluginWrapperForPlayer(i, player.actualPlayerSetting.selectedConnectorPlugin);
                    }
                }
            }
            onPlayerListChanged?.Invoke(playersList, getPseudoPlayerCount(), 0);
        }

        public void moveDeviceDownForPlayerIndex(int playerIndex)
        {
            // The whole swap is handed to movePlayerEventDebouncer as one action, so when the
            // debouncer drops a repeated request, no part of the swap runs.
            movePlayerEventDebouncer.executeFirst(() => {
                // Creates the target slot from saved settings when it is absent, so the indexing
                // below works; moving the last listed player down therefore adds a new slot.
                if (!playersList.ContainsKey(playerIndex + 1))
                {
                    PlayerSetting playerSetting = playerKonfigurator.getPlayerSettingByIndex(playerIndex + 1);
                    Player player = new Player(playerSetting);
                    playersList[playerIndex + 1] = player;
                    setConnectorPluginWrapperForPlayer(playerIndex + 1, player.actualPlayerSetting.selectedConnectorPlugin);
                }

                // Switch the device settings first, which is saved in a config file.
                if (playerKonfigurator.getPlayerRememberDevices() == true)
                {
                    PlayerSetting playerSetting1 = playerKonfigurator.getPlayerSettingByIndex(playerIndex);
                    PlayerSetting playerSetting2 = playerKonfigurator.getPlayerSettingByIndex(playerIndex + 1);
                    string tempSwitch = playerSetting1.preferedDeviceId;
                    playerSetting1.preferedDeviceId = playerSetting2.preferedDeviceId;
                    playerSetting2.preferedDeviceId = tempSwitch;
                    playerKonfigurator.setPlayerSettingByIndex(playerIndex, playerSetting1, true);
                    playerKonfigurator.setPlayerSettingByIndex(playerIndex + 1, playerSetting2, true);
                }

                // Swqapping the device settings in the memory object. There is no need to save it as a config, because after a backend restart the website be updated.
                TrackerPluginDeviceSetting actualUsedDeviceSettings = this.playersList[playerIndex].actualUsedDeviceSettings; // Get old/actual settings from device (a player) 
                // Both slots' device settings and tracker plugin identifiers are read before
                // either player changes, because the updates below overwrite them.
                string trackerPluginIdentifier = this.playersList[playerIndex].trackerPluginIdentifier;
                TrackerPluginDeviceSetting trackerPluginDeviceSettings = this.playersList[playerIndex + 1].actualUsedDeviceSettings; // Get the actual/old setting of the other "target" player.
                string trackerPluginIdentifierOtherPlayer = this.playersList[playerIndex + 1].trackerPluginIdentifier;
                // A null setting on the other slot means it has no device, so this slot ends up
                // empty; otherwise this slot takes the other device, and its tracker plugin is
                // told the new index.
                if (trackerPluginDeviceSettings == null)
                {
                    this.playersList[playerIndex].diconnectDevice();
                }
                else
                {
                    this.playersList[playerIndex].applyDeviceToPlayer(trackerPluginDeviceSettings, trackerPluginIdentifierOtherPlayer);

                    PlayerInfoForDevice playerInfoForDevice = new PlayerInfoForDevice();
                    playerInfoForDevice.playerIndex = playerIndex;
                    
                    TrackerPluginDLLInstancePool.getInstance(this.playersList[playerIndex].trackerPluginIdentifier).updatePlayerInfoForDevice(trackerPluginDeviceSettings.deviceId, playerInfoForDevice);

                }

                // Mirror of the step above; moving down slot 2, which holds device A, with slot 3
                // empty leaves slot 2 disconnected and gives A to slot 3, and the tracker plugin
                // learns A is at index 3.
                if (actualUsedDeviceSettings == null)
                {
                    this.playersList[playerIndex + 1].diconnectDevice();
                }
                else
                {
                    this.playersList[playerIndex + 1].applyDeviceToPlayer(actualUsedDeviceSettings, trackerPluginIdentifier);

                    PlayerInfoForDevice playerInfoForDevice = new PlayerInfoForDevice();
                    playerInfoForDevice.playerIndex = playerIndex+1;

                    TrackerPluginDLLInstancePool.getInstance(this.playersList[playerIndex+1].trackerPluginIdentifier).updatePlayerInfoForDevice(actualUsedDeviceSettings.deviceId, playerInfoForDevice);
                }

                // We take a new instance of the connector-plugin_chain, because the old one has might other connection, or connections that do not exist.
                // Callbacks relay on deviceId, so we need to fake a new gamecontroller for this.
                setConnectorPluginWrapperForPlayer(playerIndex, this.playersList[playerIndex].actualPlayerSetting.selectedConnectorPlugin);
                // Both wrappers are rebuilt after the devices move, because each status callback
                // captured its tracker plugin identifier when it was created.
                setConnectorPluginWrapperForPlayer(playerIndex + 1, this.playersList[playerIndex + 1].actualPlayerSetting.selectedConnectorPlugin);

                // The scroll target is the slot where the moved device landed.
                onPlayerListChanged(playersList, getPseudoPlayerCount(),playerIndex+1);
            });
        }

        public void moveDeviceUpForPlayerIndex(int playerIndex)
        {


            // Same swap as moveDeviceDownForPlayerIndex but with the slot above; no step creates
            // slot playerIndex - 1 here, so both slots must already be in playersList.
            movePlayerEventDebouncer.executeFirst(() => {

                // Switch the device settings first, which is saved in a config file.
                if (playerKonfigurator.getPlayerRememberDevices() == true)
                {
                    // Saved preferred device ids are swapped first, as in the downward move.
                    PlayerSetting playerSetting1 = playerKonfigurator.getPlayerSettingByIndex(playerIndex);
                    PlayerSetting playerSetting2 = playerKonfigurator.getPlayerSettingByIndex(playerIndex-1);
                    string tempSwitch = playerSetting1.preferedDeviceId;
                    playerSetting1.preferedDeviceId = playerSetting2.preferedDeviceId;
                    playerSetting2.preferedDeviceId = tempSwitch;
                    playerKonfigurator.setPlayerSettingByIndex(playerIndex, playerSetting1,true);
                    playerKonfigurator.setPlayerSettingByIndex(playerIndex-1, playerSetting2, true);
                }

                // Swqapping the device settings in the memory object. There is no need to save it as a config, because after a backend restart the website be updated.
                TrackerPluginDeviceSetting actualUsedDeviceSettings = this.playersList[playerIndex].actualUsedDeviceSettings; // Get old/actual settings from device (a player) 
                // Both sides are read before either player is modified.
                string trackerPluginIdentifier = this.playersList[playerIndex].trackerPluginIdentifier;
                TrackerPluginDeviceSetting trackerPluginDeviceSettings = this.playersList[playerIndex-1].actualUsedDeviceSettings; // Get the actual/old setting of the other "target" player.
                string trackerPluginIdentifierOtherPlayer = this.playersList[playerIndex-1].trackerPluginIdentifier;
                // A null setting above means this slot becomes empty; otherwise it takes the upper
                // slot's device and reports its new index.
                if (trackerPluginDeviceSettings == null)
                {
                    this.playersList[playerIndex].diconnectDevice();
                }
                else
                {
                    this.playersList[playerIndex].applyDeviceToPlayer(trackerPluginDeviceSettings, trackerPluginIdentifierOtherPlayer);

                    PlayerInfoForDevice playerInfoForDevice = new PlayerInfoForDevice();
                    playerInfoForDevice.playerIndex = playerIndex;


                    TrackerPluginDLLInstancePool.getInstance(this.playersList[playerIndex].trackerPluginIdentifier).updatePlayerInfoForDevice(trackerPluginDeviceSettings.deviceId, playerInfoForDevice);
                }

                // The upper slot takes this slot's former device, or loses its own if this slot
                // had none.
                if (actualUsedDeviceSettings == null)
                {
                    this.playersList[playerIndex-1].diconnectDevice();
                }
                else
                {
                    this.playersList[playerIndex-1].applyDeviceToPlayer(actualUsedDeviceSettings, trackerPluginIdentifier);

                    PlayerInfoForDevice playerInfoForDevice = new PlayerInfoForDevice();
                    playerInfoForDevice.playerIndex = playerIndex-1;

                    TrackerPluginDLLInstancePool.getInstance(this.playersList[playerIndex-1].trackerPluginIdentifier).updatePlayerInfoForDevice(actualUsedDeviceSettings.deviceId, playerInfoForDevice);
                }

                // We take a new instance of the connector-plugin_chain, because the old one has might other connection, or connections that do not exist.
                // Callbacks relay on deviceId, so we need to fake a new gamecontroller for this.
                setConnectorPluginWrapperForPlayer(playerIndex, this.playersList[playerIndex].actualPlayerSetting.selectedConnectorPlugin);
                // Both wrappers are rebuilt so their status callbacks use the current tracker
                // plugin identifiers.
                setConnectorPluginWrapperForPlayer(playerIndex-1, this.playersList[playerIndex-1].actualPlayerSetting.selectedConnectorPlugin);

                // Scrolls to playerIndex - 1, where the moved device now sits.
                onPlayerListChanged(playersList, getPseudoPlayerCount(), playerIndex-1);
            });
        }

    }
}
