using ClassLibraryPlugin;
using System.Collections.Generic;

namespace SpecificComponents
{
    /**
     * The actual state of the app (focus, last command line), which is handed on to every tracker plugin enabled at the start
     * (only these are initialized). The connectors of the players get it from the main window, which knows the players.
     */
    class AppInfoStatus
    {
        private static AppInfoStatus instance;
        /// <summary>
        /// Taken once at creation; enabled states changed later do not alter which plugins get
        /// updates.
        /// </summary>
        private List<TrackerPluginKonfiguratorInfo> trackerPluginList;

        /// <summary>
        /// Starts unfocused, with the infos shown, until the window reports its focus.
        /// </summary>
        private AppInfo actualAppInfo = new AppInfo
        {
            hideInfos = false, isAppFocues = false
        };

        public static AppInfoStatus getInstance()
        {
            if (instance == null)
            {
                instance = new AppInfoStatus(TrackerPluginKonfigurator.getInstance());
            }
            return instance;
        }

        private AppInfoStatus(TrackerPluginKonfigurator trackerPluginKonfigurator)
        {
            this.trackerPluginList = trackerPluginKonfigurator.getTrackerPluginList();
        }

        public delegate void DelegateOnAppStatusChanged(AppInfo appInfo);
        public event DelegateOnAppStatusChanged onAppStatusChanged;

        public AppInfo getActualAppInfoStatus()
        {
            return actualAppInfo;
        }

        public void setActualAppInfoStatus(AppInfo appInfo)
        {
            actualAppInfo = appInfo;

            // Plugins first, then the event; both get the same AppInfo.
            trackerPluginList.ForEach((info) =>
            {
                if (info.enabled)
                {
                    TrackerPluginDLLInstancePool.getInstance(info.pluginIdentifier).updateAppInfo(appInfo);
                }
            });

            // Without subscribers nothing is raised; MainForm hands it to the UI thread itself.
            onAppStatusChanged?.Invoke(appInfo);
        }
    }
}
