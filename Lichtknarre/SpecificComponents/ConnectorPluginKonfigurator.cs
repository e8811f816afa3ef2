using ClassLibraryPlugin;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SpecificComponents
{
    /// <summary>
    /// Only the identifier, which is the DLL file name without extension.
    /// </summary>
    public class ConnectorPluginKonfiguratorInfo
    {
        public string pluginIdentifier;

        public ConnectorPluginKonfiguratorInfo(string pluginIdentifier)
        {
            this.pluginIdentifier = pluginIdentifier;
        }
    }

    /**
     * Knows the connector plugins: the DLLs in the ConnectorPlugins folder, the file name is the plugin identifier.
     */
    class ConnectorPluginKonfigurator
    {
        private static ConnectorPluginKonfigurator instance;

        public static ConnectorPluginKonfigurator getInstance()
        {
            if (instance == null)
            {
                instance = new ConnectorPluginKonfigurator();
            }
            return instance;
        }

        private ConnectorPluginKonfigurator()
        {
        }

        /// <summary>
        /// One info per identifier from getPluginIdentifierList, in the same order.
        /// </summary>
        public List<ConnectorPluginKonfiguratorInfo> getKnownPluginInfos()
        {
            List<ConnectorPluginKonfiguratorInfo> knownPluginInfos = new List<ConnectorPluginKonfiguratorInfo>();
            foreach (string pluginIdentifier in getPluginIdentifierList())
            {
                knownPluginInfos.Add(new ConnectorPluginKonfiguratorInfo(pluginIdentifier));
            }
            return knownPluginInfos;
        }

        public List<string> getPluginIdentifierList()
        {
            List<string> pluginIdentifierList = new List<string>();
            // Relative to the current directory, the exe folder. The list keeps the order
            // Directory.GetFiles returns, and MainForm shows it as it comes.
            foreach (string dllFile in Directory.GetFiles("ConnectorPlugins", "*.dll"))
            {
                // A plugin is a DLL holding a ConnectorPlugin class, other DLLs may lie beside it.
                if (!Assembly.LoadFrom(dllFile).GetExportedTypes().Any(type => typeof(ConnectorPlugin).IsAssignableFrom(type))) continue;
                pluginIdentifierList.Add(Path.GetFileNameWithoutExtension(dllFile));
            }
            return pluginIdentifierList;
        }
    }
}
