/*
 * Holds a plugin settings object and the Commandline instance from getInstance together.
 */
namespace MouseConnector
{
    class SharedInfosSingleton
    {
        public SpecificUI.PluginSettings pluginSettings = new SpecificUI.PluginSettings();
        public SpecificComponents.Commandline commandline = SpecificComponents.Commandline.getInstance();
    }
}
