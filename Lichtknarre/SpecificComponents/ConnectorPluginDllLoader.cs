using ClassLibraryPlugin;
using System;
using System.Linq;
using System.Reflection;

namespace SpecificComponents
{
    /**
     * Loads a connector plugin by reflection from ConnectorPlugins/{identifier}.dll.
     * Every call gives a new instance, as every player has an own connector.
     */
    class ConnectorPluginDllLoader
    {
        public static ConnectorPluginDllLoader create()
        {
            return new ConnectorPluginDllLoader();
        }

        private ConnectorPluginDllLoader()
        {
        }

        public ConnectorPluginWrapper loadDll(string pluginIdentifier)
        {
            // Relative to the current directory, which Program sets to the folder of the exe.
            Assembly assembly = Assembly.LoadFrom("ConnectorPlugins/" + pluginIdentifier + ".dll");
            // The first exported non-abstract ConnectorPlugin type is used; a DLL without one
            // throws.
            Type pluginType = assembly.GetExportedTypes().First(type => typeof(ConnectorPlugin).IsAssignableFrom(type) && !type.IsAbstract);
            return new ConnectorPluginWrapper((ConnectorPlugin)Activator.CreateInstance(pluginType));
        }
    }
}
