/*
 * Host calls a connector can make: switch a player's plugin, and read tracker and connector lists.
 */
namespace ClassLibraryPlugin
{
    public interface MainAppConnectorCMDFassade
    {
        void switchToPlugin(int playerIndex, string pluginIdentifier);
        TrackerInfoList getTrackerInfoList();
        ConnectorInfoList getConnectorInfoList();
    }
}
