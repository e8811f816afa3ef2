using ClassLibraryPlugin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SpecificComponents
{
    /**
     * Every tracker plugin exists once: it is loaded by reflection from TrackerPlugins/{identifier}.dll at the first request.
     */
    class TrackerPluginDLLInstancePool
    {
        private static Dictionary<string, TrackerPlugin> instancePool = new Dictionary<string, TrackerPlugin>();

        public static TrackerPlugin getInstance(string pluginIdentifier)
        {
            if (!instancePool.ContainsKey(pluginIdentifier))
            {
                Assembly assembly = Assembly.LoadFrom("TrackerPlugins/" + pluginIdentifier + ".dll");
                Type pluginType = assembly.GetExportedTypes().First(type => typeof(TrackerPlugin).IsAssignableFrom(type) && !type.IsAbstract);
                instancePool[pluginIdentifier] = (TrackerPlugin)Activator.CreateInstance(pluginType);
            }
            return instancePool[pluginIdentifier];
        }
    }
}
