/*
 * Keeps one player's mouse-connector settings in memory and mirrors them into the commonSettings
 * section of mouseConnector.ini under the program's base directory. The constructor goes through
 * every key, first writing a default for any key that is absent, then reading it back into a
 * backing field; most fields are filled directly, while keySchema and switchToConnectorAfterSec go
 * through their property setters. After construction, each property setter updates its field and
 * writes the new text to the file, most of them only when the value differs. Every key carries the
 * player index as a suffix, so instances for different players keep separate entries in the same
 * file.
 */
using SharedGenericComponents;
using System;
using System.Linq;

namespace SpecificComponents
{
    public class Konfigurator
    {
        /// <summary>
        /// Suffix added to every key name, e.g. player 1 reads and writes "rumbleA1". It also picks
        /// the switchToConnectorAfterSec default in the constructor.
        /// </summary>
        private int playerIndex;
        private IniFile settings;

        /// <summary>
        /// Raised only by setAdjustX and setAdjustY, after the new value has been stored and
        /// written. No property setter in this class raises it.
        /// </summary>
        public delegate void DelegateOnChange();
        public event DelegateOnChange onChange;

        /// <summary>
        /// Members are written to the file with ToString and parsed back by name in the
        /// constructor. Renaming a member therefore makes values already stored under the old name
        /// fall back to normal.
        /// </summary>
        public enum KeySchemaEnum
        {
            [System.ComponentModel.Description("normal")]
            normal,
            [System.ComponentModel.Description("normal > switch left<>right mouse button for A<>B")]
            normalLEFTRIGHT,
            [System.ComponentModel.Description("home entertainment")]
            homeEntertainment,
            [System.ComponentModel.Description("home entertainment > switch left<>right mouse button for A<>B")]
            homeEntertainmentLEFTRIGHT,
            [System.ComponentModel.Description("calibration")]
            calibration

        }
        /// <summary>
        /// Starts at normal, the first member. The constructor relies on this: assigning normal
        /// through the setter then finds no change and writes nothing.
        /// </summary>
        private KeySchemaEnum keySchemaMemory;
        public KeySchemaEnum keySchema
        {
            get { return keySchemaMemory; }
            set
            {
                // Writes only on a real change, so assigning the current schema again leaves the
                // file untouched.
                if (value != keySchemaMemory)
                {
                    keySchemaMemory = value;
                    settings.Write("keySchema" +playerIndex.ToString() , value.ToString(), "commonSettings");
                }
            }
        }
        /// <summary>
        /// Filled by the constructor from the file, or from the primary screen's position when the
        /// key is missing, and then clamped to the current screen count.
        /// </summary>
        private int displayIndexMemory;
        public int displayIndex
        {
            get { return displayIndexMemory; }
            set
            {
                if (value != displayIndexMemory)
                {
                    displayIndexMemory = value;
                    settings.Write("displayIndex" + playerIndex.ToString(), value.ToString(), "commonSettings");
                }
            }
        }
        private bool invertPositionYMemory;
        public bool invertPositionY
        {
            get { return invertPositionYMemory; }
            set
            {
                // Compares against the getter, which returns this same backing field. Booleans are
                // stored as "1" and "0", the exact texts the constructor tests for when reading.
                if (value != invertPositionY)
                {
                    invertPositionYMemory = value;

                    if(value == true)
                    {
                        settings.Write("invertPositionY" + playerIndex.ToString(), "1", "commonSettings");
                    }
                    else
                    {
                        settings.Write("invertPositionY" + playerIndex.ToString(), "0", "commonSettings");
                    }
                }
            }
        }
        private bool invertPositionXMemory;
        public bool invertPositionX
        {
            get { return invertPositionXMemory; }
            set
            {
                if (value != invertPositionX)
                {
                    invertPositionXMemory = value;

                    if (value == true)
                    {
                        settings.Write("invertPositionX" + playerIndex.ToString(), "1", "commonSettings");
                    }
                    else
                    {
                        settings.Write("invertPositionX" + playerIndex.ToString(), "0", "commonSettings");
                    }
                }
            }
        }
        /// <summary>
        /// The initial 350 equals the default the constructor writes for a missing key; the
        /// constructor always replaces it with the value read from the file.
        /// </summary>
        private float presentationModeSensitivityMemory = 350;
        public float presentationModeSensitivity
        {
            get { return presentationModeSensitivityMemory; }
            set
            {
                // This is an exact float comparison, so any difference at all, however small,
                // causes a write.
                if (value != presentationModeSensitivityMemory)
                {
                    presentationModeSensitivityMemory = value;
                    // The text comes from the same FloatStringConverter that the constructor uses,
                    // in the reverse direction, when reading this key.
                    settings.Write("presentationModeSensitivity" + playerIndex.ToString(), FloatStringConverter.floatToStringWithStandartFormat(value), "commonSettings");
                }
            }
        }
        /// <summary>
        /// The initial 40 equals the default the constructor writes for a missing key; the stored
        /// value replaces it during construction.
        /// </summary>
        private int inputPerSecondCutoffButtonInputMemory = 40;
        public int inputPerSecondCutoffButtonInput
        {
            get { return inputPerSecondCutoffButtonInputMemory; }
            set
            {
                if (value != inputPerSecondCutoffButtonInputMemory)
                {
                    inputPerSecondCutoffButtonInputMemory = value;
                    settings.Write("inputPerSecondCutoffButtonInput" + playerIndex.ToString(), value.ToString(), "commonSettings");
                }
            }
        }
        /// <summary>
        /// The initial 40 likewise equals the constructor's default for this key and is replaced by
        /// the stored value.
        /// </summary>
        private int inputPerSecondCutOffForAxisMemory = 40;
        public int inputPerSecondCutOffForAxis
        {
            get { return inputPerSecondCutOffForAxisMemory; }
            set
            {
                if (value != inputPerSecondCutOffForAxisMemory)
                {
                    inputPerSecondCutOffForAxisMemory = value;
                    settings.Write("inputPerSecondCutOffForAxis" + playerIndex.ToString(), value.ToString(), "commonSettings");
                }
            }
        }
        /// <summary>
        /// Stored as "1" or "0" like the other booleans; the constructor's default for a missing
        /// key is on.
        /// </summary>
        private bool rumbleAMemory;
        public bool rumbleA
        {
            get { return rumbleAMemory; }
            set
            {
                if (value != rumbleA)
                {
                    rumbleAMemory = value;
                    if (value == true)
                    {
                        settings.Write("rumbleA" + playerIndex.ToString(), "1", "commonSettings");
                    }
                    else
                    {
                        settings.Write("rumbleA" + playerIndex.ToString(), "0", "commonSettings");
                    }
                }
            }
        }
        private bool rumbleBMemory;
        public bool rumbleB
        {
            get { return rumbleBMemory; }
            set
            {
                if (value != rumbleB)
                {
                    rumbleBMemory = value;
                    if (value == true)
                    {
                        settings.Write("rumbleB" + playerIndex.ToString(), "1", "commonSettings");
                    }
                    else
                    {
                        settings.Write("rumbleB" + playerIndex.ToString(), "0", "commonSettings");
                    }
                }
            }
        }

        /// <summary>
        /// Written as "1" or "0" only on change. When the key is missing, the constructor's default
        /// is on.
        /// </summary>
        private bool usePresentationModeMemory;
        public bool usePresentationMode
        {
            get { return usePresentationModeMemory; }
            set
            {
                if (value != usePresentationMode)
                {
                    usePresentationModeMemory = value;

                    if (value == true)
                    {
                        settings.Write("usePresentationMode" + playerIndex.ToString(), "1", "commonSettings");
                    }
                    else
                    {
                        settings.Write("usePresentationMode" + playerIndex.ToString(), "0", "commonSettings");
                    }
                }
            }
        }
        /// <summary>
        /// Axis offsets loaded in the constructor with a default of 0. Unlike the properties, their
        /// setters write to the file and raise onChange on every call, even when the value is
        /// unchanged.
        /// </summary>
        private float adjustX;
        private float adjustY;
        public float getAdjustX() { return adjustX; }
        /// <summary>
        /// The field is assigned before the event fires, so a handler that calls getAdjustX already
        /// sees the new value.
        /// </summary>
        public void setAdjustX(float value) { adjustX = value; settings.Write("adjustX" + playerIndex.ToString(), FloatStringConverter.floatToStringWithStandartFormat(adjustX), "commonSettings"); if (onChange != null) { onChange(); } }
        public float getAdjustY() { return adjustY; }
        public void setAdjustY(float value) { adjustY = value; settings.Write("adjustY" + playerIndex.ToString(), FloatStringConverter.floatToStringWithStandartFormat(adjustY), "commonSettings"); if (onChange != null) { onChange(); } }

        /// <summary>
        /// The text "none" marks this option as off. Any other text switches the active flag below
        /// on.
        /// </summary>
        private string switchToConnectorAfterSecMemory = "none";
        /// <summary>
        /// Kept in step only by the switchToConnectorAfterSec setter; assigning this field directly
        /// does not change the stored text.
        /// </summary>
        public bool switchToConnectorAfterSecMemoryActive;
        public string switchToConnectorAfterSec
        {
            get { return switchToConnectorAfterSecMemory; }
            set
            {
                if (value != switchToConnectorAfterSecMemory)
                {
                    switchToConnectorAfterSecMemory = value; settings.Write("switchToConnectorAfterSec" + playerIndex.ToString(), switchToConnectorAfterSecMemory, "commonSettings");
                }
                // Runs on every assignment, even when the text is unchanged. For example, reading
                // "vJoy2Connector" in the constructor writes it back and sets the flag to true,
                // while reading "none" writes nothing and leaves it false.
                if (switchToConnectorAfterSecMemory != "none")
                {
                    switchToConnectorAfterSecMemoryActive = true;
                }
                else
                {
                    switchToConnectorAfterSecMemoryActive = false;
                }
            }
        }
        /// <summary>
        /// Each setting follows the same order: write a default if its key is missing, then read
        /// the key back. As a result, the in-memory value always reflects the file's text at
        /// construction time.
        /// </summary>
        public Konfigurator(int playerIndex)
        {
            this.playerIndex = playerIndex;

            // Every player's instance opens this same path. The per-player key suffix keeps their
            // entries apart inside the shared commonSettings section.
            settings = new IniFile(AppDomain.CurrentDomain.BaseDirectory + "ConnectorPlugins\\mouseConnector.ini");

            //common settings
            if (!settings.KeyExists("usePresentationMode" + playerIndex.ToString(), "commonSettings"))
            {
                // Convert.ToInt32(true) is 1, so the stored default text is "1", meaning
                // presentation mode is on.
                settings.Write("usePresentationMode" + playerIndex.ToString(), System.Convert.ToInt32(true).ToString(), "commonSettings");
            }
            // Only the exact text "1" reads as true; anything else, such as "true" or "2", reads
            // as false.
            usePresentationModeMemory = settings.Read("usePresentationMode" + playerIndex.ToString(), "commonSettings") == "1" ? true : false;

            if (!settings.KeyExists("rumbleA" + playerIndex.ToString(), "commonSettings"))
            {
                settings.Write("rumbleA" + playerIndex.ToString(), System.Convert.ToInt32(true).ToString(), "commonSettings");
            }
            rumbleAMemory = settings.Read("rumbleA" + playerIndex.ToString(), "commonSettings") == "1" ? true : false;

            if (!settings.KeyExists("rumbleB" + playerIndex.ToString(), "commonSettings"))
            {
                settings.Write("rumbleB" + playerIndex.ToString(), System.Convert.ToInt32(true).ToString(), "commonSettings");
            }
            rumbleBMemory = settings.Read("rumbleB" + playerIndex.ToString(), "commonSettings") == "1" ? true : false;

            if (!settings.KeyExists("inputPerSecondCutOffForAxis" + playerIndex.ToString(), "commonSettings"))
            {
                settings.Write("inputPerSecondCutOffForAxis" + playerIndex.ToString(), "40", "commonSettings");
            }
            // Int32.Parse throws a FormatException on text that is not an integer, so a
            // non-numeric stored value stops construction.
            inputPerSecondCutOffForAxisMemory = Int32.Parse(settings.Read("inputPerSecondCutOffForAxis" + playerIndex.ToString(), "commonSettings"));

            if (!settings.KeyExists("inputPerSecondCutoffButtonInput" + playerIndex.ToString(), "commonSettings"))
            {
                settings.Write("inputPerSecondCutoffButtonInput" + playerIndex.ToString(), "40", "commonSettings");
            }
            inputPerSecondCutoffButtonInputMemory = Int32.Parse(settings.Read("inputPerSecondCutoffButtonInput" + playerIndex.ToString(), "commonSettings"));

            if (!settings.KeyExists("presentationModeSensitivity" + playerIndex.ToString(), "commonSettings"))
            {
                settings.Write("presentationModeSensitivity" + playerIndex.ToString(), FloatStringConverter.floatToStringWithStandartFormat(350f), "commonSettings");
            }
            // The stored text is converted back with the same FloatStringConverter that wrote the
            // default of 350.
            presentationModeSensitivityMemory = FloatStringConverter.StringToFloatWithStandartFormat(settings.Read("presentationModeSensitivity" + playerIndex.ToString(), "commonSettings"));

            if (!settings.KeyExists("adjustX" + playerIndex.ToString(), "commonSettings"))
            {
                settings.Write("adjustX" + playerIndex.ToString(), FloatStringConverter.floatToStringWithStandartFormat(0), "commonSettings");
            }
            // The missing-key default is 0 for both offsets. Both are assigned to their fields
            // directly, so onChange does not fire during construction.
            adjustX = FloatStringConverter.StringToFloatWithStandartFormat(settings.Read("adjustX" + playerIndex.ToString(), "commonSettings"));

            if (!settings.KeyExists("adjustY" + playerIndex.ToString(), "commonSettings"))
            {
                settings.Write("adjustY" + playerIndex.ToString(), FloatStringConverter.floatToStringWithStandartFormat(0), "commonSettings");
            }
            adjustY = FloatStringConverter.StringToFloatWithStandartFormat(settings.Read("adjustY" + playerIndex.ToString(), "commonSettings"));

            //switchToConnectorAfterSec settings
            if (!settings.KeyExists("switchToConnectorAfterSec" + playerIndex.ToString(), "commonSettings"))
            {
                // Only player 0 defaults to "vJoy2Connector"; every other player defaults to
                // "none", which leaves the active flag off.
                settings.Write("switchToConnectorAfterSec" + playerIndex.ToString(), playerIndex == 0 ? "vJoy2Connector": "none", "commonSettings");
            }
            // Assigned through the property so that switchToConnectorAfterSecMemoryActive is
            // computed from the stored text.
            switchToConnectorAfterSec = settings.Read("switchToConnectorAfterSec" + playerIndex.ToString(), "commonSettings");


            //Mouse axes settings
            if (!settings.KeyExists("invertPositionX" + playerIndex.ToString(), "commonSettings"))
            {
                settings.Write("invertPositionX" + playerIndex.ToString(), "0", "commonSettings");
            }
            invertPositionXMemory = settings.Read("invertPositionX" + playerIndex.ToString(), "commonSettings") == "1" ? true : false;

            if (!settings.KeyExists("invertPositionY" + playerIndex.ToString(), "commonSettings"))
            {
                settings.Write("invertPositionY" + playerIndex.ToString(), "0", "commonSettings");
            }
            invertPositionYMemory = settings.Read("invertPositionY" + playerIndex.ToString(), "commonSettings") == "1" ? true : false;

            if (!settings.KeyExists("keySchema" + playerIndex.ToString(), "commonSettings"))
            {
                settings.Write("keySchema" + playerIndex.ToString(), KeySchemaEnum.normal.ToString(), "commonSettings");
            }
            var keySchemaText = settings.Read("keySchema" + playerIndex.ToString(), "commonSettings");
            // IsDefined with a string matches member names exactly, including case. So "Normal" or
            // a numeric text such as "0" takes the fallback branch.
            if (Enum.IsDefined(typeof(KeySchemaEnum), keySchemaText))
            {
                // Goes through the setter. Because keySchemaMemory starts at normal, a stored
                // normal writes nothing, while any other schema is written back with the same
                // text.
                this.keySchema = (KeySchemaEnum)Enum.Parse(typeof(KeySchemaEnum), keySchemaText);
            }
            else
            {
                // Only the in-memory value falls back here. The setter sees no change from the
                // initial normal, so it writes nothing.
                this.keySchema = KeySchemaEnum.normal;
            }

            if (!settings.KeyExists("displayIndex" + playerIndex.ToString(), "commonSettings"))
            {
                // The default is the position of the primary screen in Screen.AllScreens. For
                // example, with screens [secondary, primary] it stores 1; if no screen reports
                // Primary, it stays 0.
                int displayIndexTemp = 0;
                for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
                {
                    if (System.Windows.Forms.Screen.AllScreens[i].Primary == true)
                    {
                        displayIndexTemp = i;
                    }
                }
                settings.Write("displayIndex" + playerIndex.ToString(), displayIndexTemp.ToString(), "commonSettings");
            }
            displayIndexMemory = Int32.Parse(settings.Read("displayIndex" + playerIndex.ToString(), "commonSettings"));
            // Guards against a screen that has since been removed: with two screens, a stored 2
            // becomes 0. Only the field is reset; the file keeps 2 until displayIndex is assigned.
            if (displayIndexMemory >= System.Windows.Forms.Screen.AllScreens.Count())
            {
                displayIndexMemory = 0;
            }
        }
    }
}
