using ClassLibraryPlugin;
using SpecificComponents.Detect;
using WiimoteLib;

namespace SpecificComponents
{
    /// <summary>
    /// Class with detection logic.
    /// It is sequencing the IR Bounding Boxes. Every light point in the device sensorbar reach generates an IR Bounding Box.
    /// These IR Bounding Boxes are used to detect and compute.
    /// Afterwards the computed results are passed trough further calculation and then reported.
    /// </summary>
    public class Detection
    {
        //The parameters of the Detection class is defined in this section.
        /*
         * This section contains the parameters of the Detection class and their short definition.
         */
        private CommonKonfigurator commonKonfigurator;
        private DetectAxis detectAxis;
        private DetectButtons detectButtons;
        //Standard create instance definition which starts new instances if needed.
        public static Detection create(string deviceId)
        {
            // Each device id gets its own DetectAxis and DetectButtons, while the
            // CommonKonfigurator singleton is shared by all Detection objects.
            return new Detection(CommonKonfigurator.getInstance(), DetectAxis.create(deviceId), DetectButtons.create());
        }
        
        //Gets the nescessary instances.
        private Detection(CommonKonfigurator commonKonfigurator, DetectAxis detectAxis, DetectButtons detectButtons)
        {
            this.commonKonfigurator = commonKonfigurator;
            this.detectAxis = detectAxis;
            this.detectButtons = detectButtons;
        }
        /// <summary>
        /// This function handels the device detection. First the orientation and then the buttons are detected.
        /// </summary>
        /// <param name="args">To detect IRSensor an WiimotechangedEventArg args is needed.</param>
        public bool detect(ref DeviceInfo deviceInfo, WiimoteChangedEventArgs args)
        {
            // Axis detection runs first. Button detection always runs afterwards whatever the axis
            // result, and only the axis result is returned to the caller.
            bool ret = detectAxis.detect(ref deviceInfo, args);
            detectButtons.detect(ref deviceInfo, args);
            return ret;
        }

        //Event handeling for preview update.
        public event DetectAxis.DelegateOnPreviewUpdate onPreviewUpdate
        {
            // The handler is attached to the wrapped DetectAxis, so it follows that object.
            // Removing it here works only for the same delegate added here.
            add { detectAxis.onPreviewUpdate += value; }
            remove { detectAxis.onPreviewUpdate -= value; }
        }

        //Event handeling for calibration finnished.
        public event DetectAxisIRCalibration.DelegateOnCalibrationFinnished onCalibrationFinnished
        {
            // This is forwarded the same way as onPreviewUpdate, so the calibration-finished
            // handlers live on the DetectAxis instance.
            add { detectAxis.onCalibrationFinnished += value; }
            remove { detectAxis.onCalibrationFinnished -= value; }
        }

        /// <summary>
        /// The function starts the the calibration process of the device.
        /// </summary>
        /// <param name="screen">The actual screen.</param>
        /// <param name="calibrationState">The variable tells wether a calibration is currently running or not.</param>
        public void startDeviceCalibration(System.Windows.Forms.Screen screen, int calibrationState)
        {
            // calibrationState is passed through unchanged. Its meaning is decided by DetectAxis.
            detectAxis.startDeviceCalibration(screen, calibrationState);
        }

        /// <summary>
        /// The function stops the the calibration process of the device.
        /// </summary>
        public void stopDeviceCalibration()
        {
            detectAxis.stopDeviceCalibration();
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
            // The window width and height go along with the point, so DetectAxis can relate the
            // mouse position to the window size.
            detectAxis.setCalibrationMouseMove(x, y, width, height);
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
            detectAxis.setCalibrationMouseClick(x, y, width, height);
        }
    }
}
