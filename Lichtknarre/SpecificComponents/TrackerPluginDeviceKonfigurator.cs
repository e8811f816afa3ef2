namespace SpecificComponents
{
    /**
     * Gives the settings of a device of a tracker plugin.
     */
    class TrackerPluginDeviceKonfigurator
    {
        private static TrackerPluginDeviceKonfigurator instance;

        public static TrackerPluginDeviceKonfigurator getInstance()
        {
            if (instance == null)
            {
                instance = new TrackerPluginDeviceKonfigurator();
            }
            return instance;
        }

        private TrackerPluginDeviceKonfigurator()
        {
        }

        public TrackerPluginDeviceSetting getDeviceSettingByPlayerDeviceId(string deviceId)
        {
            return new TrackerPluginDeviceSetting(deviceId);
        }
    }
}
