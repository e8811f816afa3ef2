using System.Collections.Generic;
using System.IO;

namespace SpecificComponents
{
    public class ConnectorPluginKonfiguratorInfo
    {
        public string pluginIdentifier;

        public ConnectorPluginKonfiguratorInfo(string pluginIdentifier)
        {
            this.pluginIdentifier = pluginIdentifier;
        }
    }

    /**
     * Knows the connector plugins: every DLL in the ConnectorPlugins folder is one, its file name is the plugin identifier.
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
            foreach (string dllFile in Directory.GetFiles("ConnectorPlugins", "*.dll"))
            {
                pluginIdentifierList.Add(Path.GetFileNameWithoutExtension(dllFile));
            }
            return pluginIdentifierList;
        }
    }
}
