/*
 * Contract a tracker plugin implements: it raises events as devices connect, disconnect or update,
 * supplies per-device UI, logo and TrackerInfo, and receives app, player and connector status
 * updates for each device id.
 */
using System.Windows.Forms;

namespace ClassLibraryPlugin
{
    public interface TrackerPlugin
    {
        event DelegateOnDeviceConnected onDeviceConnected;
        event DelegateOnDeviceDisconnected onDeviceDisconnected;
        event DelegateOnDeviceUpdate onDeviceUpdate;
        event DelegateOnTriggerJumpToTab onTriggerJumpToTab;
        /// <summary>
        /// Hands the tracker the facade through which it can switch a player's plugin or list
        /// tracker plugins.
        /// </summary>
        void onTrackerInit(MainAppTrackerCMDFassade cmdFassade);
        void onTrackerDeInit();
        void reloadIniFiles();
        UserControl getDeviceListItemControl(string deviceId);
        UserControl getTab(string deviceId);
        void updateAppInfo(AppInfo appInfo);
        void updatePlayerInfoForDevice(string deviceId, PlayerInfoForDevice playerInfoForDevice);
        void updateConnectorStatusInfoForDevice(string deviceId, ConnectorStatus status);
        TrackerInfo getTrackerInfo();
        UserControl getSettingsControl();
        System.Drawing.Image getDeviceLogo(string deviceId);
    }
}
