using ClassLibraryPlugin;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
     * Knows the tracker plugins: the DLLs in the TrackerPlugins folder, the file name is the plugin identifier.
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
                // Beside the plugins lie the DLLs only a plugin uses (CloneExtensions): a plugin is a DLL holding a TrackerPlugin class.
                if (!Assembly.LoadFrom(dllFile).GetExportedTypes().Any(type => typeof(TrackerPlugin).IsAssignableFrom(type))) continue;
                string pluginIdentifier = Path.GetFileNameWithoutExtension(dllFile);
                trackerPluginList.Add(new TrackerPluginKonfiguratorInfo(pluginIdentifier, trackerPluginSettings.getTrackerPluginSetting(pluginIdentifier).enabled));
            }
            return trackerPluginList;
        }
    }
}
