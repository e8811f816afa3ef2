using ClassLibraryPlugin;
using CloneExtensions;
using SpecificComponents.Detect;
using SpecificUI;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using WiimoteLib;

namespace SpecificComponents
{
    /// <summary>
    /// Wraps one connected Wiimote: its list and tab controls, its detection, its LEDs, and the
    /// report type that follows the IR setting.
    /// </summary>
    public class Device
    {
        //The parameters of the Device class is defined in this section.
        /*
         * This section contains the parameters of the Device class and their short definition.
         */
        private CommonKonfigurator commonKonfigurator;
        private AppInfoSingleton appInfoSingleton;
        public DeviceListItemControl deviceListItemControl;
        public DeviceTabControl deviceTabControl;
        public PlayerInfoForDevice playerInfoForDevice;
        public Detection detection;
        public Wiimote wm;
        public string deviceId;
        public int actualLeds = 0;

        //Standard create instance definition which starts new instances if needed.
        public static Device create(Wiimote wm, string deviceId)
        {
            return new Device(CommonKonfigurator.getInstance(), Detection.create(deviceId), wm, deviceId, AppInfoSingleton.getInstance());
        }

        //Gets the nescessary instances and parameters.
        private Device(CommonKonfigurator commonKonfigurator, Detection detection, Wiimote wm, string deviceId, AppInfoSingleton appInfoSingleton)
        {
            this.appInfoSingleton = appInfoSingleton;
            deviceListItemControl = new DeviceListItemControl(deviceId);

            this.commonKonfigurator = commonKonfigurator;
            this.detection = detection;
            this.deviceId = deviceId;
            this.wm = wm;

            // The device is registered before the IR setup below, so it is known to the
            // configuration from its first report on.
            commonKonfigurator.addKnownDeviceWhenNotExist(deviceId);

            initComponents();
            initEvents();

            // Applies the current IR sensitivity right away instead of waiting for the first
            // configuration change.
            updateIR();
        }
        /// <summary>
        /// This routine is called when a device is disconnected. It sets all WiimoteDevice LEDs and stops following configuration changes.
        /// </summary>
        public void disconnect()
        {
            commonKonfigurator.onConfigurationChanged -= CommonKonfigurator_onConfigurationChanged;
            // SetLEDs takes a bit mask, so 15 lights all four LEDs. Only the configuration
            // listener is removed here; the preview listener stays.
            wm.SetLEDs(15);
        }
        //deconstructor
        ~Device()
        {
            commonKonfigurator.onConfigurationChanged -= CommonKonfigurator_onConfigurationChanged;
            detection.onPreviewUpdate -= Detection_onPreviewUpdate;
        }


        //This function is starting new core and needed Wiimote device components
        private void initComponents()
        {
            detection = Detection.create(deviceId);
            // The tab control gets the same Detection instance that the preview event is later
            // hooked on.
            deviceTabControl = new DeviceTabControl(wm, detection);
        }
        /// <summary>
        /// This function updates the IR or visibility sensitivity of the IR sensors depending on the GUI settings.
        /// </summary>
        public void updateIR()
        {
            // Continuous IR plus accelerometer reports, at the sensitivity stored in the common
            // configuration.
            wm.SetReportType(InputReport.IRAccel, commonKonfigurator.getIRIntensitivity(), true);
        }
        //This function is used to init events.
        private void initEvents()
        {
            commonKonfigurator.onConfigurationChanged += CommonKonfigurator_onConfigurationChanged;
            detection.onPreviewUpdate += Detection_onPreviewUpdate;
        }

        //This function is used to render a Wiimote device camera image for the GUI.
        private void Detection_onPreviewUpdate(Image graphic, string deviceId)
        {
            if (graphic != null)
            {
                // The control receives its own copy of the image, not the instance raised by the
                // event.
                deviceListItemControl.updatePreview((Image) graphic.Clone());
            }

        }
        //This function ist used to set the new updated IR settings.
        private void CommonKonfigurator_onConfigurationChanged()
        {
            updateIR();
        }
        /// <summary>
        /// The function updates the LEDs of the sensorbar by setting the sum of the index and 1 to the index.
        /// </summary>
        /// <param name="playerIndex"></param>
        public void setPlayerLED(int playerIndex)
        {
            // SetLEDs is a bit mask, so index 0 gives 1 (first LED), index 1 gives 2 (second LED),
            // and index 2 gives 3 (first and second LED).
            playerIndex += 1;//special case from 0 because this value is zero and than LEDs can't be set. Do always set at lease one LED!
            actualLeds = playerIndex;
            wm.SetLEDs(playerIndex);
        }
        /// <summary>
        /// This functionis used to set certain LEDs.
        /// </summary>
        /// <param name="leds"></param>
        public void setLED(int leds)
        {
            // The value is stored as given, as a bit mask, and it is what getLEDs later returns.
            actualLeds = leds;
            wm.SetLEDs(leds);
        }
        /// <summary>
        /// The function returns the actual LEDs.
        /// </summary>
        /// <returns>Amount of LEDs.</returns>
        public int getLEDs()
        {
            return actualLeds;
        }
        //oldDeviceInfo object is stored in memory for comparing.
        private DeviceInfo oldDeviceInfo = null;

        /// <summary>
        /// This function is used on a certain event.
        /// It makes a clone from each value, creates a new thread and calls the detection function right away threded.
        /// </summary>
        /// <param name="deviceId">The id of the device.</param>
        /// <param name="args">The event arguments with IR sensor data information.</param>
        /// <param name="onDeviceUpdate">The device new data information.</param>
        /// <param name="trackerInfo">The tracker informations.</param>
        public void detectThreaded(string deviceId, WiimoteChangedEventArgs args, DelegateOnDeviceUpdate onDeviceUpdate, TrackerInfo trackerInfo)
        {
            // The worker thread receives clones, not the caller's objects, so it does not share
            // them with later updates.
            WiimoteChangedEventArgs argsClone = new WiimoteChangedEventArgs(args.WiimoteState.GetClone());
            string deviceIdClone = deviceId.GetClone();
            TrackerInfo trackerInfoClone = trackerInfo.GetClone();

            // One new thread is started per update. Ordering among them is set only by the lock in
            // detect, not by arrival order.
            Thread thread = new Thread (() =>
            {
                detect(deviceIdClone, argsClone, onDeviceUpdate, trackerInfoClone);
            });
            thread.Priority = ThreadPriority.Highest;
            thread.Start();
        }

        //This function runs the detection and reports changed device informations. It is called threaded by detectThreaded.
        public void detect(string deviceId, WiimoteChangedEventArgs args, DelegateOnDeviceUpdate onDeviceUpdate, TrackerInfo trackerInfo)
        {
            DeviceInfo deviceInfo = new DeviceInfo(deviceId);
            bool detectResult;

            // Serialises all detection for this device across the threads started by
            // detectThreaded.
            lock (detection)
            {
                detectResult = detection.detect(ref deviceInfo, args);

                // A true result ends the update here. Nothing is stored, previewed or reported.
                if (detectResult)
                {
                    return;
                }

                // An unchanged state is dropped, so listeners are only called on real changes.
                if (oldDeviceInfo != null && oldDeviceInfo.Equals(deviceInfo))
                {
                    return;
                }

                oldDeviceInfo = deviceInfo;

                if (appInfoSingleton.showCamPreview())
                {
                    // The preview is only fed while the app has camera preview switched on.
                    deviceTabControl.UpdateWiimoteChanged(args);
                }

                // Called while still holding the lock, so a slow listener delays the next
                // detection for this device.
                onDeviceUpdate(deviceId, deviceInfo, trackerInfo);
            }
        }

        /// <summary>
        /// The function starts the the calibration process of the device.
        /// </summary>
        /// <param name="screen">The actual screen.</param>
        /// <param name="calibrationState">The variable tells wether a calibration is currently running or not.</param>
        public void startDeviceCalibration(Screen screen, int calibrationState)
        {
            detection.startDeviceCalibration(screen, calibrationState);
        }

        /// <summary>
        /// The function stops the the calibration process of the device.
        /// </summary>
        public void stopDeviceCalibration()
        {
            detection.stopDeviceCalibration();
        }

        /// <summary>
        /// This function is comparing the mouse move position during a calibration and the expected position.
        /// </summary>
        /// <param name="x">X-position of the mouse.</param>
        /// <param name="y">Y-position of the mouse.</param>
        /// <param name="width">Width of the calibration window.</param>
        /// <param name="height">Height of the calibration window.</param>
        public void setCalibrationMouseMove(float x, float y, float width, float height)
        {
            detection.setCalibrationMouseMove(x, y, width, height);
        }

        /// <summary>
        /// This function is comparing the mouse click position during a calibration and the expected position.
        /// </summary>
        /// <param name="x">X-position of the mouse.</param>
        /// <param name="y">Y-position of the mouse.</param>
        /// <param name="width">Width of the calibration window.</param>
        /// <param name="height">Height of the calibration window.</param>
        public void setCalibrationMouseClick(float x, float y, float width, float height)
        {
            detection.setCalibrationMouseClick(x, y, width, height);
        }
    }
}
