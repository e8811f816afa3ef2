using ClassLibraryPlugin;

namespace SpecificComponents
{
    internal class AppInfoSingleton
    {
        //The parameters of the AppInfoSingleton class is defined in this section.
        /*
         * This section contains the parameters of the AppInfoSingleton class and their short definition.
         */
        private CommonKonfigurator commonKonfigurator;
        private static AppInfoSingleton instance;
        /*
         * This region contains all routines and functions needed to handle the AppInfo when the application state informations are
         * set and the GUI woll be updated acordingly.
         */
        /// <summary>
        /// The function returns the only instance of the AppInfoSingleton class. This object contains the actual application state values.
        /// </summary>
        /// <returns>Returns the instance of the AppInfoSingleton class.</returns>
        public static AppInfoSingleton getInstance()
        {
            if (instance == null)
            {
                // The CommonKonfigurator singleton is captured once here and used later by
                // showCamPreview.
                instance = new AppInfoSingleton(CommonKonfigurator.getInstance());
            }
            return instance;
        }
        /// <summary>
        /// This default applies until setActualAppInfo is first called. Until then the app counts
        /// as not focused, so the preview depends on ShowCamWhenNotFocused.
        /// </summary>
        private AppInfo actualAppinfo = new AppInfo
        {
            hideInfos = false, isAppFocues = false
        };
        /// <summary>
        /// This constructor is setting all needed informations.
        /// </summary>
        /// <param name="commonKonfigurator">Commonkonfigurator instance.</param>
        private AppInfoSingleton(CommonKonfigurator commonKonfigurator)
        {
            this.commonKonfigurator = commonKonfigurator;
        }
        /// <summary>
        /// Delegate for the apllication state informations change event.
        /// </summary>
        /// <param name="appInfo">Object containing the status of the application.</param>
        public delegate void DelegateOnAppInfoChanged(AppInfo appInfo);
        /// <summary>
        /// This event is triggered as soon as the AppInfo is updated.
        /// </summary>
        public event DelegateOnAppInfoChanged onAppInfoChanged;
        /// <summary>
        /// The function sets the actual application state informations and calls the onAppInfoChanged event to handle the appInfo changes.
        /// </summary>
        /// <param name="actualAppinfo">The appInfo parameter contains the application state informations.</param>
        public void setActualAppInfo(AppInfo actualAppinfo)
        {
            // The caller's object is stored as given and the event is raised on every call, even
            // if the same object is passed again.
            this.actualAppinfo = actualAppinfo;

            if (onAppInfoChanged != null)
            {
                onAppInfoChanged(actualAppinfo);
            }
        }
        /// <summary>
        /// This function returns the application state informations.
        /// </summary>
        /// <returns>The AppInfo object containing the application state informations.</returns>
        public AppInfo getActualAppInfo()
        {
            return actualAppinfo;
        }
        /// <summary>
        /// This function sets the visibility of the  camera view image.
        /// </summary>
        /// <returns>True if the image is visible.</returns>
        public bool showCamPreview()
        {
            // This reduces to ShowCamPreview && (isAppFocues || ShowCamWhenNotFocused). For
            // example, with ShowCamPreview true, ShowCamWhenNotFocused false and the app
            // unfocused, it gives false; once focused it gives true. With ShowCamPreview false it
            // is always false.
            return commonKonfigurator.getShowCamPreview() &&
                (commonKonfigurator.getShowCamWhenNotFocused() == false && actualAppinfo.isAppFocues ||
                commonKonfigurator.getShowCamWhenNotFocused());
        }
    }
}
