namespace SpecificComponents
{
    /**
     * A player slot: its settings and the device (of a tracker plugin) which is actually used by it.
     */
    public class Player
    {
        /// <summary>
        /// Kept after a disconnect, so the slot still names the tracker plugin it last used.
        /// </summary>
        public string trackerPluginIdentifier;
        public bool deviceIsConnected = false;
        public TrackerPluginDeviceSetting actualUsedDeviceSettings; // null without a device
        public PlayerSetting actualPlayerSetting;

        public Player(PlayerSetting playerSetting, TrackerPluginDeviceSetting deviceSetting, string trackerPluginIdentifier)
        {
            this.actualPlayerSetting = playerSetting;
            // The slot counts as connected as soon as it is built this way.
            this.applyDeviceToPlayer(deviceSetting, trackerPluginIdentifier);
        }

        // A remembered player without a connected device.
        public Player(PlayerSetting playerSetting)
        {
            // deviceIsConnected stays false and actualUsedDeviceSettings null, so device id
            // lookups skip this slot.
            this.actualPlayerSetting = playerSetting;
        }

        /// <summary>
        /// Also used when players swap devices: the tracker plugin identifier moves together with
        /// the device.
        /// </summary>
        public void applyDeviceToPlayer(TrackerPluginDeviceSetting deviceSetting, string trackerPluginIdentifier)
        {
            this.actualUsedDeviceSettings = deviceSetting;
            this.trackerPluginIdentifier = trackerPluginIdentifier;
            this.deviceIsConnected = true;
        }

        /// <summary>
        /// Keeps the player setting and connector choice, so the slot keeps its place after the
        /// device leaves.
        /// </summary>
        public void diconnectDevice()
        {
            this.actualUsedDeviceSettings = null;
            this.deviceIsConnected = false;
        }
    }
}
