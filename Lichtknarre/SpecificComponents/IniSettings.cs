using SharedGenericComponents;
using System.IO;

namespace SpecificComponents
{
    internal class IniSettings
    {
        //The parameters of the IniSettings class is defined in this section.
        /*
         * This section contains the parameters of the IniSettings class and their short definition.
         */
        private static IniFile instance;
        private static int instanceCreateCount = 0;
        /// <summary>
        /// The function returns the only instance of the IniSettings.
        /// </summary>
        /// <returns>The only IniFile instance of the settings.</returns>
        public static IniFile getInstance()
        {
            // The IniFile is created on the first call and every later call returns that same
            // object.
            if (instance == null)
            {
                // Path.Combine with one argument returns it unchanged, so the file is resolved
                // against the current working directory, not the assembly folder.
                instance = new IniFile(Path.Combine("TrackerPlugins/Wii2LEDsTracker.ini"));
            }
            return instance;
        }
    }
}
