using ClassLibraryPlugin;

namespace SpecificComponents
{
    /**
     * The main app as the tracker plugins see it.
     */
    class LKMainAppTrackerCMDFassade : MainAppTrackerCMDFassade
    {
        /// <summary>
        /// Created on first call around the connector facade singleton; every later call returns
        /// the same object.
        /// </summary>
        private static LKMainAppTrackerCMDFassade instance;
        private LKMainAppConnectorCMDFassade lKMainAppConnectorCMDFassade;

        public static LKMainAppTrackerCMDFassade getInstance()
        {
            if (instance == null)
            {
                instance = new LKMainAppTrackerCMDFassade(LKMainAppConnectorCMDFassade.getInstance());
            }
            return instance;
        }

        private LKMainAppTrackerCMDFassade(LKMainAppConnectorCMDFassade lKMainAppConnectorCMDFassade)
        {
            this.lKMainAppConnectorCMDFassade = lKMainAppConnectorCMDFassade;
        }

        /// <summary>
        /// Forwarded unchanged to the connector facade; the player index is not checked here.
        /// </summary>
        public void switchToPlugin(int playerIndex, string pluginIdentifier)
        {
            lKMainAppConnectorCMDFassade.switchToPlugin(playerIndex, pluginIdentifier);
        }

        /// <summary>
        /// Returns the shared known tracker plugin list singleton.
        /// </summary>
        public TrackerInfoList getListOfTrackerPlugins()
        {
            return KnownTrackerPluginInfoList.getInstance();
        }
    }
}
