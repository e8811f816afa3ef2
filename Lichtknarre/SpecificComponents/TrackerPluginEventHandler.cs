using ClassLibraryPlugin;
using System.Collections.Generic;

namespace SpecificComponents
{
    /// <summary>
    /// Singleton that forwards every tracker plugin's callbacks as one set of events, tagged with
    /// the plugin identifier.
    /// </summary>
    class TrackerPluginEventHandler
    {
        private TrackerPluginKonfigurator konfigurator;
        private TrackerPluginDeviceKonfigurator deviceKonfigurator;

        private static TrackerPluginEventHandler instance;

        private static int instanceCreateCount = 0;

        private MainAppTrackerCMDFassade mainAppTrackerCMDFassade;

        /// <summary>
        /// Lazily creates the single instance. The first call initializes every enabled plugin.
        /// </summary>
        public static TrackerPluginEventHandler getInstance()
        {
            if (instance == null)
            {
                instance = new TrackerPluginEventHandler(
                    TrackerPluginKonfigurator.getInstance(),
                    TrackerPluginDeviceKonfigurator.getInstance(),
                    LKMainAppTrackerCMDFassade.getInstance()
                    );
            }
            return instance;
        }
        private TrackerPluginEventHandler(
            TrackerPluginKonfigurator konfigurator,
            TrackerPluginDeviceKonfigurator deviceKonfigurator,
            MainAppTrackerCMDFassade mainAppTrackerCMDFassade
            )
        {
            this.konfigurator = konfigurator;
            this.deviceKonfigurator = deviceKonfigurator;
            this.mainAppTrackerCMDFassade = mainAppTrackerCMDFassade;
            // Plugins are initialized here, before getInstance returns, so no one can have
            // subscribed yet. Events raised during init hit the null checks and are dropped.
            initTrackingPluginEvents();
        }

        /// <summary>
        /// Shared across all plugins and keyed only by device id, so equal ids from two plugins
        /// count as one device.
        /// </summary>
        private List<string> connectedDevices = new List<string>();

        /**
         * Every known tracker-plugin will get events initialized here.
         * The tracker-plugin must be enabled, to respond with events.
         * If it is enabled, the tracker-plugin must be initialized. In other case
         * it will not respond. Because of using reflection, every function of an object can be
         * called without being initialized. The result is that it will have references to null objects.
         * But it is desirable that it does not send events, if it is disabled.
         * 
         * Every callback will be handled in a related method. These methods will send a generilaized 
         * event. The associated tracker-plugin identifier will also send, so that other components can filter.
         */
        private void initTrackingPluginEvents()
        {
            konfigurator.getTrackerPluginList().ForEach((info) => {

                TrackerPlugin trackerPluginInstance = TrackerPluginDLLInstancePool.getInstance(info.pluginIdentifier);

                // Handlers are attached for every listed plugin, enabled or not.
                trackerPluginInstance.onDeviceDisconnected += (deviceId, trackerInfo) =>
                {
                    // Returning here first means connectedDevices only changes while someone
                    // listens.
                    if (onDeviceDisconnected == null) return;

                    // Disconnects for unknown or already removed devices are not forwarded.
                    if (!connectedDevices.Exists(knownDeviceId => knownDeviceId == deviceId)) return;
                    connectedDevices.Remove(connectedDevices.Find(knownDeviceId => knownDeviceId == deviceId));


                    TrackerPluginDeviceSetting trackerPluginDeviceSetting = deviceKonfigurator.getDeviceSettingByPlayerDeviceId(deviceId);
                    // info is captured per plugin, so each event carries the identifier of the
                    // plugin that raised it.
                    onDeviceDisconnected(deviceId, trackerPluginDeviceSetting, trackerInfo, info.pluginIdentifier);
                };
                trackerPluginInstance.onDeviceConnected += (deviceId, trackerInfo) =>
                {
                    if (onDeviceConnected == null) return;
                    // Repeated connects are ignored, so subscribers see one connect until a
                    // matching disconnect.
                    if (connectedDevices.Exists(knownDeviceId => knownDeviceId == deviceId)) return;

                    connectedDevices.Add(deviceId);

                    // We do an own event logic, so we can add an player in a connection manager if needed.
                    TrackerPluginDeviceSetting trackerPluginDeviceSetting = deviceKonfigurator.getDeviceSettingByPlayerDeviceId(deviceId);
                    onDeviceConnected(deviceId, trackerPluginDeviceSetting, trackerInfo, info.pluginIdentifier);
                };
                trackerPluginInstance.onDeviceUpdate += (deviceId, deviceInfo, trackerInfo) => {
                    // Updates are forwarded whether or not the device is in connectedDevices.
                    if (onDeviceUpdate == null) return;
                    TrackerPluginDeviceSetting trackerPluginDeviceSetting = deviceKonfigurator.getDeviceSettingByPlayerDeviceId(deviceId);
                    onDeviceUpdate(deviceId, deviceInfo, trackerPluginDeviceSetting, trackerInfo, info.pluginIdentifier);
                };
                trackerPluginInstance.onTriggerJumpToTab += (deviceId, trackerInfo) => {
                    if (onTriggerJumpToTab == null) return;
                    TrackerPluginDeviceSetting trackerPluginDeviceSetting = deviceKonfigurator.getDeviceSettingByPlayerDeviceId(deviceId);
                    onTriggerJumpToTab(deviceId, trackerInfo, trackerPluginDeviceSetting, info.pluginIdentifier);
                };


                // Do not initate and event callback if tracker_plugin is disabled.
                if (info.enabled)
                {
                    // Called after the handlers are attached, so callbacks raised during init are
                    // already routed.
                    trackerPluginInstance.onTrackerInit(mainAppTrackerCMDFassade);
                }
            });
        }

        public delegate void DelegateOnDeviceConnected(string deviceId, TrackerPluginDeviceSetting deviceSetting, TrackerInfo trackerInfo, string trackerPluginIdentifier);
        public event DelegateOnDeviceConnected onDeviceConnected;

        public delegate void DelegateOnDeviceDisconnected(string deviceId, TrackerPluginDeviceSetting deviceSetting, TrackerInfo trackerInfo, string trackerPluginIdentifier);
        public event DelegateOnDeviceDisconnected onDeviceDisconnected;

        public delegate void DelegateOnDeviceUpdate(string deviceId, DeviceInfo deviceInfo, TrackerPluginDeviceSetting deviceSetting, TrackerInfo trackerInfo, string trackerPluginIdentifier);
        public event DelegateOnDeviceUpdate onDeviceUpdate;

        public delegate void DelegateOnTriggerJumpToTab(string deviceId, TrackerInfo trackerInfo, TrackerPluginDeviceSetting deviceSetting, string trackerPluginIdentifier);
        public event DelegateOnTriggerJumpToTab onTriggerJumpToTab;
    }
}
