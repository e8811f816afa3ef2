/*
 * Contract a connector plugin implements: it reports its ConnectorInfo, description and setup UI
 * as Windows Forms controls, receives device, tracker and app state, and raises
 * onUpdateConnectorStatus to publish a ConnectorStatus.
 */
using System.Windows.Forms;

namespace ClassLibraryPlugin
{
    public interface ConnectorPlugin
    {
        /// <summary>
        /// Returns true if the plugin will receive a call to OnConnectorInit and onConnectorDeInit.
        /// </summary>
        bool isInitialized();
        event DelegateOnUpdateConnectorStatus onUpdateConnectorStatus;
        ConnectorInfo getConnectorInfo();
        string getConnectorDescription(int playerIndex);
        Form getSetupForm();
        UserControl getSetupControl();
        UserControl getConfigurationFormSingleton();
        void updateDeviceInfo(DeviceInfo deviceInfo, TrackerInfo trackerInfo);
        /// <summary>
        /// Hands the plugin a player index and a facade through which it can switch plugins or read
        /// the tracker and connector lists.
        /// </summary>
        void onConnectorInit(int playerIndex, MainAppConnectorCMDFassade cmdFassade);
        void onConnectorDeInit();
        void reloadIniFiles();
        void updateAppInfo(AppInfo appInfo);
    }
}
