/*
 * Host calls offered to trackers: switch a player's plugin and list tracker plugins.
 */
namespace ClassLibraryPlugin
{
    public interface MainAppTrackerCMDFassade
    {
        void switchToPlugin(int playerIndex, string pluginIdentifier);
        TrackerInfoList getListOfTrackerPlugins();
    }
}
