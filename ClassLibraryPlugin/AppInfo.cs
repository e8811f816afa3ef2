/*
 * Plain holder of application state handed to plugins through updateAppInfo.
 */
namespace ClassLibraryPlugin
{
    public class AppInfo
    {
        public bool isAppFocues;
        public bool hideInfos;
        public string[] consoleParameters;
        public long lastConsoleParametersTimestamp;//for checking changes
    }
}
