/*
 * Keeps per-player settings and a "remember devices" flag in the "player" section of an ini store,
 * holding the player list as a JSON array. One shared instance is built on first use. It seeds
 * missing keys, loads both values, then takes the first known connector plugin as the default for
 * new players. Every change rewrites both keys at once, and replacing a player's setting can
 * notify subscribers.
 */
using Newtonsoft.Json;
using SharedGenericComponents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SpecificComponents
{
    class PlayerKonfigurator
    {
        private IniFile settings;
        private string iniCategory = "player";
        private List<PlayerSetting> playerSettingList = new List<PlayerSetting>();
        private string defaultConnectorPluginIdentifier = "";
        ConnectorPluginKonfigurator connectorPluginKonfigurator;
        private static PlayerKonfigurator instance;
        private static int instanceCreateCount = 0;
        /// <summary>
        /// Only the loaded value counts. On first run checkIniKeysExists writes "true", so
        /// remembering devices starts enabled.
        /// </summary>
        bool playerRememberDevices = false;

        /// <summary>
        /// Built lazily on the first call, using the shared ini settings and connector plugin
        /// konfigurator instances.
        /// </summary>
        public static PlayerKonfigurator getInstance()
        {
            if (PlayerKonfigurator.instance == null)
            {
                PlayerKonfigurator.instance = new PlayerKonfigurator(IniSettings.getInstance(), ConnectorPluginKonfigurator.getInstance());
            }
            return PlayerKonfigurator.instance;
        }

        private PlayerKonfigurator(IniFile settings, ConnectorPluginKonfigurator connectorPluginKonfigurator)
        {
            this.settings = settings;
            this.connectorPluginKonfigurator = connectorPluginKonfigurator;
            // The keys must exist before loadIniSettings reads them. On first run it deserializes
            // "[]" into an empty list.
            this.checkIniKeysExists();
            this.loadIniSettings();
            this.loadSettings();
        }

        private void checkIniKeysExists()
        {
            if (!this.settings.KeyExists("playerSettings", this.iniCategory))
            {
                this.settings.Write("playerSettings", "[]", this.iniCategory);
            }

            if (!this.settings.KeyExists("playerRememberDevices", this.iniCategory))
            {
                this.settings.Write("playerRememberDevices", "true", this.iniCategory);
            }
        }

        private void saveIniSettings()
        {
            this.settings.Write("playerSettings", JsonConvert.SerializeObject(this.playerSettingList), this.iniCategory);
            // Both keys are rewritten on every save, so each setter persists the whole list
            // together with the flag.
            this.settings.Write("playerRememberDevices", this.playerRememberDevices?"true":"false", this.iniCategory);
        }

        private void loadIniSettings()
        {
            this.playerSettingList = JsonConvert.DeserializeObject<List<PlayerSetting>>(this.settings.Read("playerSettings", this.iniCategory));
            // The comparison ignores case, so "True" counts as true and any other text as false.
            this.playerRememberDevices = this.settings.Read("playerRememberDevices", this.iniCategory).ToLower() == "true";
        }

        private void loadSettings()
        {
            // The first known plugin becomes the default for new players. If none are known, the
            // default stays an empty string.
            List<ConnectorPluginKonfiguratorInfo> knownPluginInfos = this.connectorPluginKonfigurator.getKnownPluginInfos();
            if (knownPluginInfos.Count > 0)
            {
                this.defaultConnectorPluginIdentifier = knownPluginInfos[0].pluginIdentifier;
            }
        }

        public int getKnwonPlayerCount()
        {
            return this.playerSettingList.Count;
        }

        public delegate void DelegateOnPlayerSettingsChanged(int playerIndex, PlayerSetting setting);
        public event DelegateOnPlayerSettingsChanged onPlayerSettingsChanged;

        /// <summary>
        /// For an index not yet covered, exactly one default entry is appended and returned. For
        /// example, with 2 entries, index 5 appends an entry at index 2 and returns it, leaving
        /// Count at 3.
        /// </summary>
        public PlayerSetting getPlayerSettingByIndex(int playerIndex)
        {
            if (!this.doesConfigExistsForPlayerIndex(playerIndex))
            {
                return this.addDefaultPlayerSetting();
            }
            return this.playerSettingList[playerIndex];
        }

        public void setPlayerSettingByIndex(int playerIndex, PlayerSetting setting, bool triggerEvent = true)
        {
            // Only existing entries can be replaced. With 2 entries, index 2 throws instead of
            // appending.
            if (this.playerSettingList.Count <= playerIndex)
            {
                throw new Exception("PlayerKonfigurator: Settings even didnt exist in first place");
            }
            this.playerSettingList[playerIndex] = setting;
            this.saveIniSettings();
            
            // Passing triggerEvent false updates and saves without notifying. Subscribers receive
            // the stored object.
            if (triggerEvent && this.onPlayerSettingsChanged != null)
            {
                this.onPlayerSettingsChanged(playerIndex, this.playerSettingList[playerIndex]);
            }
        }

        private PlayerSetting addDefaultPlayerSetting()
        {
            // The empty device id means no device is remembered for the new player yet.
            PlayerSetting playerSetting = new PlayerSetting("", this.defaultConnectorPluginIdentifier);
            this.playerSettingList.Add(playerSetting);
            this.saveIniSettings();

            return playerSetting;
        }

        public void setPlayerRememberDevices(bool value)
        {
            this.playerRememberDevices = value;
            this.saveIniSettings();
        }

        public bool getPlayerRememberDevices()
        {
            return this.playerRememberDevices;
        }

        public int getPlayerIndexForRememberedDevice(string deviceId)
        {
            // The result is -1 when no player has this device. If several share it, the lowest
            // index wins.
            return this.playerSettingList.FindIndex(delegate (PlayerSetting setting)
            {
                return setting.preferedDeviceId == deviceId;
            });
        }

        public void setDeviceForPlayerToRemember(string deviceId, int playerIndex)
        {
            // The entry is changed in place and saved, but no event is raised. The index must
            // already exist.
            this.playerSettingList[playerIndex].preferedDeviceId = deviceId;
            this.saveIniSettings();
        }

        public bool doesConfigExistsForPlayerIndex(int playerIndex)
        {
            // Only the upper bound is checked. For example, with Count 2, indices 0 and 1 exist
            // and 2 does not.
            return playerSettingList.Count > playerIndex;
        }
    }
}
