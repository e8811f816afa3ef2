/*
 * Keeps one shared AppInfo for the process and raises onAppInfoChanged whenever a caller replaces
 * it through setActualAppInfo. getActualAppInfo returns the last stored value, or a default with
 * both flags false.
 */
using ClassLibraryPlugin;
using System.Windows.Forms;

namespace SpecificComponents
{
    class AppInfoSingleton
    {
        private static AppInfoSingleton instance;

        public delegate void DelegateOnAppInfoChanged(AppInfo appInfo);
        public event DelegateOnAppInfoChanged onAppInfoChanged;

        public static AppInfoSingleton getInstance()
        {
            if (instance == null)
            {
                instance = new AppInfoSingleton();
            }
            return instance;
        }
        private AppInfo actualAppinfo = new AppInfo();

        private AppInfoSingleton()
        {
            actualAppinfo.hideInfos = false;
            actualAppinfo.isAppFocues = false;
        }

        public void setActualAppInfo(AppInfo actualAppinfo)
        {
            this.actualAppinfo = actualAppinfo;
            // The event is null until something subscribes, so this check skips raising it in that
            // case.
            if(onAppInfoChanged != null)
            {
                onAppInfoChanged(actualAppinfo);
            }

        }

        public AppInfo getActualAppInfo()
        {
            return actualAppinfo;
        }
    }
}
