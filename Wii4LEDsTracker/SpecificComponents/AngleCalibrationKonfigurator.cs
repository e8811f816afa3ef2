/*
 * Stores per-device angle calibration settings in one INI section, next to a shared set of default
 * values that any device can be reset to. Instances are kept one per device id in a static
 * dictionary. Construction first makes sure the shared defaults exist, then seeds the device's own
 * keys from them. Scalar values are stored as strings through paired float/string extension
 * methods, and each of the four measure points is stored as a JSON list of floats. Per-device keys
 * are built as "p_" + deviceId + name and default keys as "default" + name. After values change,
 * triggerCalibrationChanged reads them back and notifies subscribers.
 */
using System.Collections.Generic;
using SharedGenericComponents;
using Newtonsoft.Json;

namespace SpecificComponents
{
    public class AngleCalibrationKonfigurator
    {
        /// <summary>
        /// Registry of instances keyed by device id. It is static, so it lives for the whole
        /// process, and entries are never removed.
        /// </summary>
        private static Dictionary<string, AngleCalibrationKonfigurator> instanceList = new Dictionary<string, AngleCalibrationKonfigurator>();

        /// <summary>
        /// Backing INI store. Every getter reads from it afresh, so no value is cached in fields
        /// and a write is visible to the next read.
        /// </summary>
        private IniFile settings;

        /// <summary>
        /// Becomes part of every per-device key with no separator; for example, id "W1" gives the
        /// key "p_W1aspectRatioX".
        /// </summary>
        private string deviceId;
        /// <summary>
        /// Supplies the list of known device ids that
        /// refreshAllAngleConfigurationsForOtherGunsBasedOnDefault walks through.
        /// </summary>
        private CommonKonfigurator commonKonfigurator;

        /// <summary>
        /// Carries the measure points, angle tolerance and both aspect ratios. Horizontal distance
        /// and the four ratio offsets are not part of the payload, so listeners must read those
        /// through the getters.
        /// </summary>
        public delegate void DelegateCalibration(List<MessurePoint> messurePoints, float angleTollerance, float AspectX, float AspectY);
        /// <summary>
        /// Raised only by triggerCalibrationChanged. Subscriptions are per instance, so a listener
        /// hears only about the device whose instance it subscribed on.
        /// </summary>
        public event DelegateCalibration onAngleCalibrationChanged;

        /// <summary>
        /// INI section name shared by the per-device keys and the default keys.
        /// </summary>
        private string category = "angleCalibration";

        /// <summary>
        /// Returns the single instance for deviceId and creates it on first request. Creation
        /// writes default and per-device keys to the INI file as a side effect. Each new instance
        /// gets its own IniFile object for the same relative path.
        /// </summary>
        public static AngleCalibrationKonfigurator getInstance(string deviceId)
        {
            if (!instanceList.ContainsKey(deviceId))
            {
                instanceList.Add(
                    deviceId, 
                    new AngleCalibrationKonfigurator(
                        deviceId, 
                        new IniFile("TrackerPlugins/Wii4LEDsTracker.ini"), 
                        CommonKonfigurator.getInstance())
                );
            }

            return instanceList[deviceId];
        }

        /// <summary>
        /// Private, so instances come only from getInstance. The order of the two seeding calls
        /// matters: setPlayerDefaultbasedOnCommonDefaults copies the default keys verbatim, so
        /// setCommonDefault must write them first, or the per-device keys would be seeded from
        /// missing entries.
        /// </summary>
        private AngleCalibrationKonfigurator(string deviceId, IniFile settings, CommonKonfigurator commonKonfigurator)
        {
            this.deviceId = deviceId;
            this.settings = settings;
            this.commonKonfigurator = commonKonfigurator;
            this.setCommonDefault();
            this.setPlayerDefaultbasedOnCommonDefaults();
        }

        /// <summary>
        /// Builds the points from Detection.create4MessurePoints and fills each one with the angle
        /// list deserialized from its device key; for example, index 2 reads "p_" + deviceId +
        /// "calibrationAngles2". The created list must hold at least four entries, because indexes
        /// 0 to 3 are accessed directly.
        /// </summary>
        public List<MessurePoint> getMessurePoints()
        {
            var messurePoints = Detection.create4MessurePoints();
            messurePoints[0].calibrateAngles = JsonConvert.DeserializeObject<List<float>>(this.settings.Read("p_" + this.deviceId + "calibrationAngles" + 0, this.category));
            messurePoints[1].calibrateAngles = JsonConvert.DeserializeObject<List<float>>(this.settings.Read("p_" + this.deviceId + "calibrationAngles" + 1, this.category));
            messurePoints[2].calibrateAngles = JsonConvert.DeserializeObject<List<float>>(this.settings.Read("p_" + this.deviceId + "calibrationAngles" + 2, this.category));
            messurePoints[3].calibrateAngles = JsonConvert.DeserializeObject<List<float>>(this.settings.Read("p_" + this.deviceId + "calibrationAngles" + 3, this.category));
            return messurePoints;
        }

        /// <summary>
        /// Works like getMessurePoints, but reads the shared keys "defaultcalibrationAngles0" to
        /// "defaultcalibrationAngles3".
        /// </summary>
        public List<MessurePoint> getDefaultMessurePoints()
        {
            var messurePoints = Detection.create4MessurePoints();
            messurePoints[0].calibrateAngles = JsonConvert.DeserializeObject<List<float>>(this.settings.Read("defaultcalibrationAngles" + 0, this.category));
            messurePoints[1].calibrateAngles = JsonConvert.DeserializeObject<List<float>>(this.settings.Read("defaultcalibrationAngles" + 1, this.category));
            messurePoints[2].calibrateAngles = JsonConvert.DeserializeObject<List<float>>(this.settings.Read("defaultcalibrationAngles" + 2, this.category));
            messurePoints[3].calibrateAngles = JsonConvert.DeserializeObject<List<float>>(this.settings.Read("defaultcalibrationAngles" + 3, this.category));
            return messurePoints;
        }

        /// <summary>
        /// Writes each point's angle list as JSON to its per-device key. A list whose count is not
        /// exactly four is ignored without error, so nothing is written and the stored points stay
        /// as they were.
        /// </summary>
        private void setMessurePoints(List<MessurePoint> messurePoints)
        {
            if (messurePoints.Count != 4)
            {
                return;
            }

            for (int i = 0; i < messurePoints.Count; i++)
            {
                // A point's position in the list decides which key it lands in, so callers must
                // keep the points in the order getMessurePoints returns them.
                settings.Write("p_" + this.deviceId + "calibrationAngles" + i, JsonConvert.SerializeObject(messurePoints[i].calibrateAngles), category);
            }
        }

        /// <summary>
        /// Default counterpart of setMessurePoints, with the same rule: only a list of exactly four
        /// is stored.
        /// </summary>
        private void setDefaultMessurePoints(List<MessurePoint> messurePoints)
        {
            if (messurePoints.Count != 4)
            {
                return;
            }

            for (int i = 0; i < messurePoints.Count; i++)
            {
                settings.Write("defaultcalibrationAngles" + i, JsonConvert.SerializeObject(messurePoints[i].calibrateAngles), category);
            }

        }

        /// <summary>
        /// Resets the device's points to the shared defaults by round-tripping them through JSON
        /// deserialization and serialization.
        /// </summary>
        public void updateMessurePointsBasedOnDefault()
        {
            this.setMessurePoints(this.getDefaultMessurePoints());
        }

        /// <summary>
        /// Parses the stored string with StringToFloatWithStandartFormat, the counterpart of the
        /// formatter the setters use, so reads and writes go through one format.
        /// </summary>
        public float getAspectRatioX()
        {
            return settings.Read("p_" + deviceId + "aspectRatioX", category).StringToFloatWithStandartFormat();
        }

        public float getDefaultAspectRatioX()
        {
            return settings.Read("defaultAspectRatioX", category).StringToFloatWithStandartFormat();
        }

        /// <summary>
        /// Private. Outside code changes the per-device X ratio only through
        /// updateAspectRatioXBasedOnDefault.
        /// </summary>
        void setAspectRatioX(float aspectRatioX)
        {
            settings.Write("p_" + deviceId + "aspectRatioX", aspectRatioX.floatToStringWithStandartFormat(), category);
        }

        public void setDefaultAspectRatioX(float aspectRatioX)
        {
            settings.Write("defaultAspectRatioX", aspectRatioX.floatToStringWithStandartFormat(), category);
        }

        /// <summary>
        /// Every update...BasedOnDefault method follows this pattern: read the shared default and
        /// write it to the per-device key. None of them raises onAngleCalibrationChanged.
        /// </summary>
        public void updateAspectRatioXBasedOnDefault()
        {
            this.setAspectRatioX(this.getDefaultAspectRatioX());
        }


        /// <summary>
        /// Each of the four ratio offsets has a default key and a per-device key with public
        /// getters and setters, and setCommonDefault seeds the defaults with "0".
        /// </summary>
        public float getDefaultRatioLeftOffset()
        {
            return settings.Read("defaultRatioLeftOffset", category).StringToFloatWithStandartFormat();
        }
        public float getRatioLeftOffset()
        {
            return settings.Read("p_" + deviceId + "ratioLeftOffset", category).StringToFloatWithStandartFormat();
        }

        public void setDefaultRatioLeftOffset(float value)
        {
            settings.Write("defaultRatioLeftOffset", value.floatToStringWithStandartFormat(), category);
        }

        public void setRatioLeftOffset(float value)
        {
            settings.Write("p_" + deviceId + "ratioLeftOffset", value.floatToStringWithStandartFormat(), category);
        }

        public void updateRatioLeftOffsetBasedOnDefault()
        {
            this.setRatioLeftOffset(this.getDefaultRatioLeftOffset());
        }



        public float getDefaultRatioRightOffset()
        {
            return settings.Read("defaultRatioRightOffset", category).StringToFloatWithStandartFormat();
        }
        public float getRatioRightOffset()
        {
            return settings.Read("p_" + deviceId + "ratioRightOffset", category).StringToFloatWithStandartFormat();
        }

        public void setDefaultRatioRightOffset(float value)
        {
            settings.Write("defaultRatioRightOffset", value.floatToStringWithStandartFormat(), category);
        }

        public void setRatioRightOffset(float value)
        {
            settings.Write("p_" + deviceId + "ratioRightOffset", value.floatToStringWithStandartFormat(), category);
        }

        public void updateRatioRightOffsetBasedOnDefault()
        {
            this.setRatioRightOffset(this.getDefaultRatioRightOffset());
        }


        public float getDefaultRatioTopOffset()
        {
            return settings.Read("defaultRatioTopOffset", category).StringToFloatWithStandartFormat();
        }
        public float getRatioTopOffset()
        {
            return settings.Read("p_" + deviceId + "ratioTopOffset", category).StringToFloatWithStandartFormat();
        }

        public void setDefaultRatioTopOffset(float value)
        {
            settings.Write("defaultRatioTopOffset", value.floatToStringWithStandartFormat(), category);
        }

        public void setRatioTopOffset(float value)
        {
            settings.Write("p_" + deviceId + "ratioTopOffset", value.floatToStringWithStandartFormat(), category);
        }

        public void updateRatioTopOffsetBasedOnDefault()
        {
            this.setRatioTopOffset(this.getDefaultRatioTopOffset());
        }


        public float getDefaultRatioBottomOffset()
        {
            return settings.Read("defaultRatioBottomOffset", category).StringToFloatWithStandartFormat();
        }
        public float getRatioBottomOffset()
        {
            return settings.Read("p_" + deviceId + "ratioBottomOffset", category).StringToFloatWithStandartFormat();
        }

        public void setDefaultRatioBottomOffset(float value)
        {
            settings.Write("defaultRatioBottomOffset", value.floatToStringWithStandartFormat(), category);
        }

        public void setRatioBottomOffset(float value)
        {
            settings.Write("p_" + deviceId + "ratioBottomOffset", value.floatToStringWithStandartFormat(), category);
        }

        public void updateRatioBottomOffsetBasedOnDefault()
        {
            this.setRatioBottomOffset(this.getDefaultRatioBottomOffset());
        }

        public float getAspectRatioY()
        {
            return settings.Read("p_" + deviceId + "aspectRatioY", category).StringToFloatWithStandartFormat();
        }

        public float getDefaultAspectRatioY()
        {
            return settings.Read("defaultAspectRatioY", category).StringToFloatWithStandartFormat();
        }

        /// <summary>
        /// Private like setAspectRatioX; the per-device Y ratio is set only from its default.
        /// </summary>
        void setAspectRatioY(float aspectRatioY)
        {
            settings.Write("p_" + deviceId + "aspectRatioY", aspectRatioY.floatToStringWithStandartFormat(), category);
        }

        public void setDefaultAspectRatioY(float aspectRatioY)
        {
            settings.Write("defaultAspectRatioY", aspectRatioY.floatToStringWithStandartFormat(), category);
        }

        public void updateAspectRatioYBasedOnDefault()
        {
            this.setAspectRatioY(this.getDefaultAspectRatioY());
        }

        public float getAngleTollerance()
        {
            return settings.Read("p_" + deviceId + "angleTollerance", category).StringToFloatWithStandartFormat();
        }

        public float getDefaultAngleTollerance()
        {
            return settings.Read("defaultAngleTollerance", category).StringToFloatWithStandartFormat();
        }

        /// <summary>
        /// Reached from updateAngleTolleranceBasedOnDefault and from setCalibrationForActualPlayer.
        /// </summary>
        void setAngleTollerance(float angleTollerance)
        {
            settings.Write("p_" + deviceId + "angleTollerance", angleTollerance.floatToStringWithStandartFormat(), category);
        }

        public void setDefaultAngleTollerance(float angleTollerance)
        {
            settings.Write("defaultangleTollerance", angleTollerance.floatToStringWithStandartFormat(), category);
        }

        public void updateAngleTolleranceBasedOnDefault()
        {
            this.setAngleTollerance(this.getDefaultAngleTollerance());
        }

        /// <summary>
        /// Horizontal distance is stored like the other scalars, but it is not passed with
        /// onAngleCalibrationChanged.
        /// </summary>
        public float getHorizontalDistance()
        {
            return settings.Read("p_" + deviceId + "horizontalDistance", category).StringToFloatWithStandartFormat();
        }

        public float getDefaultHorizontalDistance()
        {
            return settings.Read("defaultHorizontalDistance", category).StringToFloatWithStandartFormat();
        }

        void setHorizontalDistance(float horizontalDistance)
        {
            settings.Write("p_" + deviceId + "horizontalDistance", horizontalDistance.floatToStringWithStandartFormat(), category);
        }

        public void setDefaultHorizontalDistance(float horizontalDistance)
        {
            settings.Write("defaultHorizontalDistance", horizontalDistance.floatToStringWithStandartFormat(), category);
        }

        public void updateHorizontalDistanceBasedOnDefault()
        {
            this.setHorizontalDistance(this.getDefaultHorizontalDistance());
        }


        /// <summary>
        /// Stores the device's own tolerance and measure points without raising the event, so
        /// callers must call triggerCalibrationChanged to notify listeners. The tolerance is
        /// written even when the points are skipped because their count is not four.
        /// </summary>
        public void setCalibrationForActualPlayer(float angleTollerance, List<MessurePoint> messurePoints)
        {
            this.setAngleTollerance(angleTollerance);
            this.setMessurePoints(messurePoints);
        }


        /// <summary>
        /// Updates only the shared defaults, so per-device values stay unchanged until an
        /// update...BasedOnDefault call or refreshAllAngleConfigurationsForOtherGunsBasedOnDefault
        /// copies the defaults over. The ratio offsets are not set here.
        /// </summary>
        public void setDefaultAngleAndAspect(float angleTollerance, float aspectRatioX, float aspectRatioY, List<MessurePoint> messurePoints, float horizontalDistance)
        {
            setDefaultAspectRatioX(aspectRatioX);
            setDefaultAspectRatioY(aspectRatioY);
            setDefaultAngleTollerance(angleTollerance);
            setDefaultMessurePoints(messurePoints);
            setDefaultHorizontalDistance(horizontalDistance);
        }

        /// <summary>
        /// Copies every default to every device id known to the common configurator, getting or
        /// creating each instance through getInstance. This instance is reset as well when its own
        /// id is in the known list.
        /// </summary>
        public void refreshAllAngleConfigurationsForOtherGunsBasedOnDefault()
        {
            var knownDevices = this.commonKonfigurator.getKnownDevices();
            foreach (string deviceId in knownDevices)
            {
                var angleCalibrationKonfigurator = AngleCalibrationKonfigurator.getInstance(deviceId);
                
                angleCalibrationKonfigurator.updateRatioBottomOffsetBasedOnDefault();
                angleCalibrationKonfigurator.updateRatioTopOffsetBasedOnDefault();
                angleCalibrationKonfigurator.updateRatioLeftOffsetBasedOnDefault();
                angleCalibrationKonfigurator.updateRatioRightOffsetBasedOnDefault();
                angleCalibrationKonfigurator.updateAspectRatioXBasedOnDefault();
                angleCalibrationKonfigurator.updateAspectRatioYBasedOnDefault();
                angleCalibrationKonfigurator.updateAngleTolleranceBasedOnDefault();
                angleCalibrationKonfigurator.updateMessurePointsBasedOnDefault();
                angleCalibrationKonfigurator.updateHorizontalDistanceBasedOnDefault();
                // Raised last, so triggerCalibrationChanged reads back the values that were just
                // written for that device.
                angleCalibrationKonfigurator.triggerCalibrationChanged();
            }
        }

        /// <summary>
        /// Reads the points, tolerance and aspect ratios from the INI file at call time and passes
        /// them to subscribers; does nothing when there are none.
        /// </summary>
        public void triggerCalibrationChanged()
        {
            if (this.onAngleCalibrationChanged != null)
            {
                this.onAngleCalibrationChanged(
                    this.getMessurePoints(),
                    this.getAngleTollerance(),
                    this.getAspectRatioX(),
                    this.getAspectRatioY()
                );
            }
        }

        /// <summary>
        /// Writes the built-in defaults when any of the checked default keys is missing. It is all
        /// or nothing: one missing key overwrites every default, including values already present,
        /// with the built-in ones.
        /// </summary>
        void setCommonDefault()
        {
            if (
                !settings.KeyExists("defaultAspectRatioX", category) ||
                !settings.KeyExists("defaultAspectRatioY", category) ||
                !settings.KeyExists("defaultAngleTollerance", category) ||
                !settings.KeyExists("defaultcalibrationAngles0", category) ||
                !settings.KeyExists("defaultcalibrationAngles1", category) ||
                !settings.KeyExists("defaultcalibrationAngles2", category) ||
                !settings.KeyExists("defaultcalibrationAngles3", category) ||
                !settings.KeyExists("defaultRatioLeftOffset", category) ||
                !settings.KeyExists("defaultRatioRightOffset", category) ||
                !settings.KeyExists("defaultRatioTopOffset", category) ||
                !settings.KeyExists("defaultRatioBottomOffset", category) ||
                !settings.KeyExists("defaultHorizontalDistance", category)
            )
            {
                settings.Write("defaultAspectRatioX", 1.616633f.floatToStringWithStandartFormat(), category);
                settings.Write("defaultAspectRatioY", 1.0f.floatToStringWithStandartFormat(), category);
                settings.Write("defaultangleTollerance", 6.0f.floatToStringWithStandartFormat(), category);
                // Each default point gets a JSON list of three angles, in the form
                // getDefaultMessurePoints deserializes as List<float>.
                settings.Write("defaultcalibrationAngles0", "[253.0,270.0,312.0]", category);
                settings.Write("defaultcalibrationAngles1", "[289.0,359.0,73.0]", category);
                settings.Write("defaultcalibrationAngles2", "[47.0,90.0,109.0]", category);
                settings.Write("defaultcalibrationAngles3", "[132.0,179.0,227.0]", category);
                settings.Write("defaultHorizontalDistance", 926f.floatToStringWithStandartFormat(), category);
                // Offsets are written as the plain string "0" instead of going through the float
                // formatter.
                settings.Write("defaultRatioLeftOffset", "0", category);
                settings.Write("defaultRatioRightOffset", "0", category);
                settings.Write("defaultRatioTopOffset", "0", category);
                settings.Write("defaultRatioBottomOffset", "0", category);
            }
        }

        /// <summary>
        /// Seeds the device's keys from the defaults when any of its checked keys is missing. As in
        /// setCommonDefault, one missing key overwrites every per-device value, which replaces any
        /// earlier calibration stored for that device.
        /// </summary>
        void setPlayerDefaultbasedOnCommonDefaults()
        {
            if (
                !settings.KeyExists("p_" + this.deviceId + "aspectRatioX", category) ||
                !settings.KeyExists("p_" + this.deviceId + "aspectRatioY", category) ||
                !settings.KeyExists("p_" + this.deviceId + "angleTollerance", category) ||
                !settings.KeyExists("p_" + this.deviceId + "calibrationAngles0", category) ||
                !settings.KeyExists("p_" + this.deviceId + "calibrationAngles1", category) ||
                !settings.KeyExists("p_" + this.deviceId + "calibrationAngles2", category) ||
                !settings.KeyExists("p_" + this.deviceId + "calibrationAngles3", category) ||
                !settings.KeyExists("p_" + this.deviceId + "ratioLeftOffset", category) ||
                !settings.KeyExists("p_" + this.deviceId + "ratioRightOffset", category) ||
                !settings.KeyExists("p_" + this.deviceId + "ratioTopOffset", category) ||
                !settings.KeyExists("p_" + this.deviceId + "ratioBottomOffset", category) ||
                !settings.KeyExists("p_" + this.deviceId + "horizontalDistance", category)
            )
            {
                // Values are copied as raw strings without parsing, so each per-device key gets
                // exactly the text of its default.
                settings.Write("p_" + this.deviceId + "aspectRatioX", settings.Read("defaultAspectRatioX", category), category);
                settings.Write("p_" + this.deviceId + "aspectRatioY", settings.Read("defaultAspectRatioY", category), category);
                settings.Write("p_" + this.deviceId + "angleTollerance", settings.Read("defaultangleTollerance", category), category);

                settings.Write("p_" + this.deviceId + "calibrationAngles0", settings.Read("defaultcalibrationAngles0", category), category);
                settings.Write("p_" + this.deviceId + "calibrationAngles1", settings.Read("defaultcalibrationAngles1", category), category);
                settings.Write("p_" + this.deviceId + "calibrationAngles2", settings.Read("defaultcalibrationAngles2", category), category);
                settings.Write("p_" + this.deviceId + "calibrationAngles3", settings.Read("defaultcalibrationAngles3", category), category);
                settings.Write("p_" + this.deviceId + "ratioLeftOffset", settings.Read("defaultRatioLeftOffset", category), category);
                settings.Write("p_" + this.deviceId + "ratioRightOffset", settings.Read("defaultRatioRightOffset", category), category);
                settings.Write("p_" + this.deviceId + "ratioTopOffset", settings.Read("defaultRatioTopOffset", category), category);
                settings.Write("p_" + this.deviceId + "ratioBottomOffset", settings.Read("defaultRatioBottomOffset", category), category);
                settings.Write("p_" + this.deviceId + "horizontalDistance", settings.Read("defaultHorizontalDistance", category), category);
            }
        }
    }
}
