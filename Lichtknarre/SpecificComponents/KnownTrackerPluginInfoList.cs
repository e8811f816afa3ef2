using ClassLibraryPlugin;

namespace SpecificComponents
{
    /**
     * The infos of all known tracker plugins: plugin identifier -> TrackerInfo.
     */
    class KnownTrackerPluginInfoList : TrackerInfoList
    {
        private static KnownTrackerPluginInfoList instance;

        public static KnownTrackerPluginInfoList getInstance()
        {
            if (instance == null)
            {
                instance = new KnownTrackerPluginInfoList(TrackerPluginKonfigurator.getInstance());
            }
            return instance;
        }

        private KnownTrackerPluginInfoList(TrackerPluginKonfigurator trackerPluginKonfigurator)
        {
            // All configured plugins are listed, enabled or not; each info is taken once, when the
            // singleton is created.
            trackerPluginKonfigurator.getTrackerPluginList().ForEach((info) =>
            {
                this[info.pluginIdentifier] = TrackerPluginDLLInstancePool.getInstance(info.pluginIdentifier).getTrackerInfo();
            });
        }
    }
}
