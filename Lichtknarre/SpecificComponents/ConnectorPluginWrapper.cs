using ClassLibraryPlugin;

namespace SpecificComponents
{
    /**
     * Holds the connector plugin instance of a player.
     */
    public class ConnectorPluginWrapper
    {
        public ConnectorPlugin connectorPlugin;

        /// <summary>
        /// Every player gets a wrapper of its own from ConnectorPluginDllLoader.loadDll.
        /// </summary>
        public ConnectorPluginWrapper(ConnectorPlugin connectorPlugin)
        {
            this.connectorPlugin = connectorPlugin;
        }
    }
}
