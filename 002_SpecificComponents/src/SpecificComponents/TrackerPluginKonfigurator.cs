using System.Collections.Generic;
using System.IO;
using TrackerPluginKonfiguratorClasses;

namespace SpecificComponents
{
    public class TrackerPluginKonfiguratorInfo
    {
        public string pluginIdentifier;
        public bool enabled;

        public TrackerPluginKonfiguratorInfo(string pluginIdentifier, bool enabled)
        {
            this.pluginIdentifier = pluginIdentifier;
            this.enabled = enabled;
        }
    }

    /**
     * Knows the tracker plugins: every DLL in the TrackerPlugins folder is one, its file name is the plugin identifier.
     * Whether a plugin is enabled is kept by the TrackerPluginSettings.
     */
    class TrackerPluginKonfigurator
    {
        private TrackerPluginSettings trackerPluginSettings;
        private static TrackerPluginKonfigurator instance;

        public static TrackerPluginKonfigurator getInstance()
        {
            if (instance == null)
            {
                instance = new TrackerPluginKonfigurator(TrackerPluginSettings.create());
            }
            return instance;
        }

        private TrackerPluginKonfigurator(TrackerPluginSettings trackerPluginSettings)
        {
            this.trackerPluginSettings = trackerPluginSettings;
        }

        public TrackerPluginSettings getTrackerPluginSettings()
        {
            return trackerPluginSettings;
        }

        public List<TrackerPluginKonfiguratorInfo> getTrackerPluginList()
        {
            List<TrackerPluginKonfiguratorInfo> trackerPluginList = new List<TrackerPluginKonfiguratorInfo>();
            foreach (string dllFile in Directory.GetFiles("TrackerPlugins", "*.dll"))
            {
                string pluginIdentifier = Path.GetFileNameWithoutExtension(dllFile);
                trackerPluginList.Add(new TrackerPluginKonfiguratorInfo(pluginIdentifier, trackerPluginSettings.getTrackerPluginSetting(pluginIdentifier).enabled));
            }
            return trackerPluginList;
        }
    }
}
