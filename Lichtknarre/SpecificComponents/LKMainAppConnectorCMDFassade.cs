using ClassLibraryPlugin;

namespace SpecificComponents
{
    /**
     * The main app as the connector plugins see it.
     * A switch to another connector plugin is handed on as an event (the PlayersManager does it).
     */
    class LKMainAppConnectorCMDFassade : MainAppConnectorCMDFassade
    {
        private static LKMainAppConnectorCMDFassade instance;
        private ConnectorPluginKonfigurator connectorPluginKonfigurator;
        private ConnectorInfoList connectorInfoList;

        public static LKMainAppConnectorCMDFassade getInstance()
        {
            if (instance == null)
            {
                instance = new LKMainAppConnectorCMDFassade(ConnectorPluginKonfigurator.getInstance());
            }
            return instance;
        }

        private LKMainAppConnectorCMDFassade(ConnectorPluginKonfigurator connectorPluginKonfigurator)
        {
            this.connectorPluginKonfigurator = connectorPluginKonfigurator;
        }

        public delegate void DelegateOnTriggerSwitchToPlugin(int playerIndex, string pluginIdentifier);
        public event DelegateOnTriggerSwitchToPlugin onTriggerSwitchToPlugin;

        /// <summary>
        /// Only raises the event; with no subscriber the switch does nothing.
        /// </summary>
        public void switchToPlugin(int playerIndex, string pluginIdentifier)
        {
            onTriggerSwitchToPlugin?.Invoke(playerIndex, pluginIdentifier);
        }

        /// <summary>
        /// The same KnownTrackerPluginInfoList instance on every call, not a copy.
        /// </summary>
        public TrackerInfoList getTrackerInfoList()
        {
            return KnownTrackerPluginInfoList.getInstance();
        }

        public ConnectorInfoList getConnectorInfoList()
        {
            // The infos are taken once from an own instance of every known connector plugin.
            if (connectorInfoList == null)
            {
                ConnectorInfoList knownConnectorInfos = new ConnectorInfoList();
                foreach (string pluginIdentifier in connectorPluginKonfigurator.getPluginIdentifierList())
                {
                    // A fresh instance is loaded just to read its info; it is not used for any
                    // player.
                    knownConnectorInfos[pluginIdentifier] = ConnectorPluginDllLoader.create().loadDll(pluginIdentifier).connectorPlugin.getConnectorInfo();
                }
                // Assigned only after all plugins were read, so an exception from a DLL leaves the
                // cache null and the next call tries again.
                connectorInfoList = knownConnectorInfos;
            }
            return connectorInfoList;
        }
    }
}
