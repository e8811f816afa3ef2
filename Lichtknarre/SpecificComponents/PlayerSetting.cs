namespace SpecificComponents
{
    /**
     * The remembered settings of a player, saved as JSON in the player section of the ini file.
     */
    public class PlayerSetting
    {
        /// <summary>
        /// In the free slot search, any non-empty id reserves the slot for that device.
        /// </summary>
        public string preferedDeviceId;
        public string selectedConnectorPlugin;

        public PlayerSetting(string preferedDeviceId, string selectedConnectorPlugin)
        {
            this.preferedDeviceId = preferedDeviceId;
            this.selectedConnectorPlugin = selectedConnectorPlugin;
        }
    }
}
