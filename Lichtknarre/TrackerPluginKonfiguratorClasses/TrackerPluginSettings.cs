/*
 * Stores each tracker plugin's enabled flag as one JSON array under a single key of the
 * "trackerPlugin" ini section. Construction writes a default entry if that key is missing and then
 * loads the array; each change made through this class rewrites the whole array. Lookups and
 * status changes match by identifier and append a new entry when none matches.
 */
using Newtonsoft.Json;
using SharedGenericComponents;
using SpecificComponents;
using System.Collections.Generic;

namespace TrackerPluginKonfiguratorClasses
{
    /// <summary>
    /// Json.NET serializes these public fields, so their names become the keys inside the stored
    /// JSON.
    /// </summary>
    public class TrackerPluginSetting
    {
        public bool enabled;
        public string identifier;

        public TrackerPluginSetting(bool enabled, string identifier)
        {
            this.enabled = enabled;
            this.identifier = identifier;
        }
    }

    public class TrackerPluginSettings
    {
        public static TrackerPluginSettings create()
        {
            return new TrackerPluginSettings(IniSettings.getInstance());
        }

        private IniFile settings;

        private List<TrackerPluginSetting> trackerPluginSettings = new List<TrackerPluginSetting>();

        private TrackerPluginSettings(IniFile settings)
        {
            this.settings = settings;
            // The key check must come first so that the read in loadSettings finds the default
            // array.
            checkKeysExists();
            loadSettings();
        }

        private void checkKeysExists()
        {
            if (!settings.KeyExists("trackerPluginSettings", "trackerPlugin"))
                settings.Write("trackerPluginSettings", "[{\"enabled\":true,\"identifier\":\"WiiSensorBarTracker\"}]", "trackerPlugin"); //enable by default
        }

        private void loadSettings()
        {
            trackerPluginSettings = JsonConvert.DeserializeObject<List<TrackerPluginSetting>>(
                    settings.Read("trackerPluginSettings", "trackerPlugin")
                );
        }

        private void saveSettings()
        {
            settings.Write("trackerPluginSettings", JsonConvert.SerializeObject(trackerPluginSettings), "trackerPlugin");
        }

        /// <summary>
        /// Appends and saves at once, so an identifier created here is found on later lookups.
        /// </summary>
        private TrackerPluginSetting createNew(string trackerPluginIdentifier, bool enabled)
        {
            var trackerPluginSetting = new TrackerPluginSetting(enabled, trackerPluginIdentifier);
            trackerPluginSettings.Add(trackerPluginSetting);
            saveSettings();
            return trackerPluginSetting;
        }

        /// <summary>
        /// The first matching entry wins. An unknown identifier is added as disabled, so with the
        /// default array, asking for "X" stores a second entry with enabled false.
        /// </summary>
        public TrackerPluginSetting getTrackerPluginSetting(string trackerPluginIdentifier)
        {
            foreach (var t in trackerPluginSettings)
                if (t.identifier == trackerPluginIdentifier)
                    return t;

            return createNew(trackerPluginIdentifier, false);
        }

        /// <summary>
        /// An unknown identifier is added with the requested status instead.
        /// </summary>
        public void setEnabledStatus(string trackerPluginIdentifier, bool status)
        {
            foreach(var t in trackerPluginSettings)
                if(t.identifier == trackerPluginIdentifier)
                {
                    t.enabled = status;
                    saveSettings();
                    return;
                }

            createNew(trackerPluginIdentifier, status);
        }
    }
}
