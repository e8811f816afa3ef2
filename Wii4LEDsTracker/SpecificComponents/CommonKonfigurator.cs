/*
 * Keeps the tracker's common settings as one shared instance backed by the commonSettings section
 * of an INI file. On construction, each key is first written with a default if it is absent and
 * then read back into a field, so the file ends up holding every key. Each setter updates its
 * field and writes the value to the file at once. All setters except setDefaultLensScaleFactor
 * then raise onConfigurationChanged through an event debouncer instead of calling it directly.
 * Booleans are stored as the strings true and false, and the known devices as a JSON array.
 */
using GenericComponents;
using SharedGenericComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using WiimoteLib;

namespace SpecificComponents
{
    public class CommonKonfigurator
    {
        /// <summary>
        /// Backing store that every setter writes through immediately, so the file holds the last
        /// value that was set.
        /// </summary>
        private IniFile settings;
        private EventDebouncer eventDebouncer;
        /// <summary>
        /// INI section that holds every key this class reads or writes.
        /// </summary>
        private string category = "commonSettings";
        /// <summary>
        /// Created lazily by getInstance and then shared by all callers.
        /// </summary>
        private static CommonKonfigurator instance;
        private bool showCamPreview = true;
        private bool showCamPreviewWhenNotFocused = false;
        private IRSensitivity iRSensitivity = IRSensitivity.Maximum;
        /// <summary>
        /// Device ids already seen, kept in the same order as the JSON array stored under
        /// knownDevices.
        /// </summary>
        private List<string> knownDevices = new List<string>();
        private int adjustGyroValue;
        private int lessBrightLEDModeBufferLength;
        private int lessBrightLEDModeIRMergeDistance;
        private bool lessBrightLEDModeEnabled;
        private bool threeHundredAndSixtyRotation;
        private bool enableNormalizeFilter;
        private bool enableLensScaleFactor;
        private float defaultLensScaleFactor;

        public delegate void DelegateOnConfigurationChanged();
        public event DelegateOnConfigurationChanged onConfigurationChanged;
        /// <summary>
        /// The first call creates the instance with the INI path and a debouncer made with 400,
        /// which also loads or seeds all settings. Later calls return that same object.
        /// </summary>
        public static CommonKonfigurator getInstance()
        {
            if (instance == null)
                instance = new CommonKonfigurator(new IniFile("TrackerPlugins/Wii4LEDsTracker.ini"), EventDebouncer.create(400));
            return instance;
        }

        /// <summary>
        /// Private, so instances come only from getInstance; all settings are loaded before the
        /// constructor returns.
        /// </summary>
        private CommonKonfigurator(IniFile settings, EventDebouncer eventDebouncer)
        {
            this.settings = settings;
            this.eventDebouncer = eventDebouncer;
            loadDataAndCheckExists();
        }

        /// <summary>
        /// Repeats one pattern for each key: write a default when the key is missing, then read it
        /// back, so a fresh file gets the defaults and an existing value wins. A boolean counts as
        /// true only when its trimmed, lower-cased text equals "true"; anything else reads as
        /// false.
        /// </summary>
        private void loadDataAndCheckExists()
        {
            if (!settings.KeyExists("enableLensScaleFactor", category))
                settings.Write("enableLensScaleFactor", "false", category);
            enableLensScaleFactor = settings.Read("enableLensScaleFactor", category).Trim().ToLower() == "true";
            if (!settings.KeyExists("defaultLensScaleFactor", category))
                settings.Write("defaultLensScaleFactor", FloatStringConverter.floatToStringWithStandartFormat(DetectionDefaultConst.defaultLensFactor), category);
            // Runs after the default write above, so the key normally exists here and the field
            // takes the parsed value from the file.
            if (settings.KeyExists("defaultLensScaleFactor", category))
                defaultLensScaleFactor = FloatStringConverter.StringToFloatWithStandartFormat(settings.Read("defaultLensScaleFactor", category));

            if (!settings.KeyExists("knownDevices", category))
                settings.Write("knownDevices", "[]", category);

            // Parses the stored JSON array with Newtonsoft; the default "[]" gives an empty list.
            knownDevices = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(settings.Read("knownDevices", category));

            if (!settings.KeyExists("showCAMPreview", category))
                settings.Write("showCAMPreview", "true", category);
            showCamPreview = settings.Read("showCAMPreview", category).Trim().ToLower() == "true";
            if (!settings.KeyExists("IRSensitivity", category))
                settings.Write("IRSensitivity", IRSensitivity.Maximum.ToString(), category);
            // An unparsable value is overwritten with Maximum and parsed again, so the field ends
            // up as Maximum instead of keeping the bad text.
            if (!Enum.TryParse(settings.Read("IRSensitivity", category).Trim(), out iRSensitivity)) {
                settings.Write("IRSensitivity", IRSensitivity.Maximum.ToString(), category);
                Enum.TryParse(settings.Read("IRSensitivity", category).Trim(), out iRSensitivity);
            }

            if (!settings.KeyExists("showCamPreviewWhenWindowIsNotFocused", category))
                settings.Write("showCamPreviewWhenWindowIsNotFocused", "false", category);
            showCamPreviewWhenNotFocused = settings.Read("showCamPreviewWhenWindowIsNotFocused", category).Trim().ToLower() == "true";

            if (!settings.KeyExists("lessBrightLEDModeBufferLength", category))
                settings.Write("lessBrightLEDModeBufferLength", "3", category);
            // Int32.Parse throws on non-numeric text, which aborts construction and getInstance
            // along with it; the same holds for the two integer reads below.
            lessBrightLEDModeBufferLength = Int32.Parse(settings.Read("lessBrightLEDModeBufferLength", category));

            if (!settings.KeyExists("lessBrightLEDModeIRMergeDistance", category))
                settings.Write("lessBrightLEDModeIRMergeDistance", "4", category);
            lessBrightLEDModeIRMergeDistance = Int32.Parse(settings.Read("lessBrightLEDModeIRMergeDistance", category));
            if (!settings.KeyExists("lessBrightLEDModeEnabled", category))
                settings.Write("lessBrightLEDModeEnabled", "false", category);
            lessBrightLEDModeEnabled = settings.Read("lessBrightLEDModeEnabled", category).Trim().ToLower() == "true";

            if (!settings.KeyExists("adjustGyroValue", category))
                settings.Write("adjustGyroValue", "0", category);
            adjustGyroValue = Int32.Parse(settings.Read("adjustGyroValue", category));

            if (!settings.KeyExists("threeHundredAndSixtyRotation", category))
                settings.Write("threeHundredAndSixtyRotation", "true", category);
            threeHundredAndSixtyRotation = settings.Read("threeHundredAndSixtyRotation", category).Trim().ToLower() == "true";

            if (!settings.KeyExists("enableNormalizeFilter", category))
                settings.Write("enableNormalizeFilter", "false", category);
            enableNormalizeFilter = settings.Read("enableNormalizeFilter", category).Trim().ToLower() == "true";

        }

        public bool getEnableNormalizeFilter() { return enableNormalizeFilter; }
        /// <summary>
        /// Each setter here updates its field, stores the value in the same text form the loader
        /// reads back, and then raises the debounced change event.
        /// </summary>
        public void setEnableNormalizeFilter(bool value) { enableNormalizeFilter = value; settings.Write("enableNormalizeFilter", enableNormalizeFilter ? "true" : "false", category); triggerChangeEvent(); }
        public bool getEnableLensScaleFactor() { return enableLensScaleFactor; }
        public void setEnableLensScaleFactor(bool value) { enableLensScaleFactor = value; settings.Write("enableLensScaleFactor", enableLensScaleFactor ? "true" : "false", category); triggerChangeEvent(); }
        public float getDefaultLensScaleFactor() { return defaultLensScaleFactor; }
        /// <summary>
        /// Stores the value but, unlike the other setters, raises no change event.
        /// </summary>
        public void setDefaultLensScaleFactor(float value) { defaultLensScaleFactor = value; settings.Write("defaultLensScaleFactor", FloatStringConverter.floatToStringWithStandartFormat(defaultLensScaleFactor), category); }
        public void setAdjustGyroValue(int value) { adjustGyroValue = value; settings.Write("adjustGyroValue", value.ToString(), category); triggerChangeEvent(); }
        public int getAdjustGyroValue() { return adjustGyroValue; }
        public void setThreeHundredAndSixtyRotation(bool enabled) { threeHundredAndSixtyRotation = enabled; settings.Write("threeHundredAndSixtyRotation", enabled ? "true" : "false", category); triggerChangeEvent(); }
        public bool getThreeHundredAndSixtyRotation() { return threeHundredAndSixtyRotation; }
        public void setLessBrightLEDModeEnabled(bool enabled) { lessBrightLEDModeEnabled = enabled; settings.Write("lessBrightLEDModeEnabled", enabled ? "true" : "false", category); triggerChangeEvent(); }
        public bool getLessBrightLEDModeEnabled() { return lessBrightLEDModeEnabled; }
        public void setLessBrightLEDModeBufferLength(int value) { lessBrightLEDModeBufferLength = value; settings.Write("lessBrightLEDModeBufferLength", value.ToString(), category); triggerChangeEvent(); }
        public int getLessBrightLEDModeBufferLength() { return lessBrightLEDModeBufferLength; }
        public void setLessBrightLEDModeIRMergeDistance(int value) { lessBrightLEDModeIRMergeDistance = value; settings.Write("lessBrightLEDModeIRMergeDistance", value.ToString(), category); triggerChangeEvent(); }
        public int getLessBrightLEDModeIRMergeDistance() { return lessBrightLEDModeIRMergeDistance; }
        public bool getShowCamWhenNotFocused() { return showCamPreviewWhenNotFocused; }
        public void setShowCamPreviewWhenNotFocused(bool show) { showCamPreviewWhenNotFocused = show; settings.Write("showCamPreviewWhenWindowIsNotFocused", show ? "true" : "false", category); triggerChangeEvent(); }
        public bool getShowCamPreview() { return showCamPreview; }
        public void setShowCamPreview(bool show) { showCamPreview = show; settings.Write("showCAMPreview", showCamPreview ? "true" : "false", category); triggerChangeEvent(); }
        /// <summary>
        /// Stored under the IRSensitivity key as the enum name, which the loader parses back with
        /// Enum.TryParse.
        /// </summary>
        public IRSensitivity getIRIntensitivity() { return iRSensitivity; }
        public void setIRIntensitivity(IRSensitivity value) { iRSensitivity = value; settings.Write("IRSensitivity", value.ToString(), category); triggerChangeEvent(); }
        /// <summary>
        /// Ignores an id that is already present, since List.Contains compares strings ordinally
        /// and case-sensitively. Otherwise it appends the id, rewrites the whole list as JSON and
        /// raises the change event.
        /// </summary>
        public void addKnownDeviceWhenNotExist(string deviceId) { if (knownDevices.Contains(deviceId)) return; knownDevices.Add(deviceId); settings.Write("knownDevices", Newtonsoft.Json.JsonConvert.SerializeObject(knownDevices), category); triggerChangeEvent(); }
        /// <summary>
        /// Returns the live list, so changes a caller makes alter this instance's state without
        /// being written to the file.
        /// </summary>
        public List<string> getKnownDevices() { return knownDevices; }

        /// <summary>
        /// Does nothing when no handler is subscribed. Otherwise it hands an action to the
        /// debouncer's executeLast, and that action reads onConfigurationChanged when it runs and
        /// invokes it through DynamicInvoke with no arguments.
        /// </summary>
        private void triggerChangeEvent() { if (onConfigurationChanged != null) eventDebouncer.executeLast(() => { onConfigurationChanged.DynamicInvoke(); }); }
    }
}
