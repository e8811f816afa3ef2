/*
 * Turns each Wiimote report into two axis readings and drives the calibration preview for one
 * device. create hands one IR preview object to both the detection object and the calibration
 * object, so all three work on the same image. On each report, detect rebuilds the device's axis
 * list and fills the Nunchuk axis from the joystick. It then fills the 2 LED axis by drawing the
 * preview, running detection and running the calibration step, and finally passes a copy of the
 * preview to the onPreviewUpdate subscribers. Calibration start and stop, and mouse input from the
 * UI, are passed on to the calibration and preview objects.
 */
using ClassLibraryPlugin;
using SharedGenericComponents;
using System;
using System.Collections.Generic;
using System.Drawing;
using WiimoteLib;

namespace SpecificComponents.Detect
{
    public class DetectAxis
    {
        public delegate void DelegateOnPreviewUpdate(Image graphic, string deviceId);

        public delegate void DelegateOnCalibrationFinnished();

        private DetectAxisIRPreview detectAxisIRPreview;
        private DetectAxisIRCalibration detectAxisIRCalibration;
        private DetectAxisIRDetection detectAxisIRDetection;
        private CommonKonfigurator commonKonfigurator;
        private AppInfoSingleton appInfo;

        private string deviceId;



        /// <summary>
        /// The preview is built first because detection and calibration both take it, and
        /// calibration also takes the detection object. Quality 2 divides the 1024 by 768 preview
        /// down to 512 by 384.
        /// </summary>
        public static DetectAxis create(
            string deviceId
        ) {
            DetectAxisIRPreview detectAxisIRPreview = DetectAxisIRPreview.create(2); // min 1, normal 2, unbalanced 4, slow 8
            DetectAxisIRDetection detectAxisIRDetection = DetectAxisIRDetection.create(
                detectAxisIRPreview
            );
            DetectAxisIRCalibration detectAxisIRCalibration = DetectAxisIRCalibration.create(
                detectAxisIRPreview,
                detectAxisIRDetection
            );
            return new DetectAxis(
                deviceId,
                detectAxisIRPreview,
                detectAxisIRCalibration,
                detectAxisIRDetection,
                CommonKonfigurator.getInstance(),
                AppInfoSingleton.getInstance()
            );
        }

        private List<Image> triggerBufferImageList = new List<Image>();

        private DetectAxis(
            string deviceId,
            DetectAxisIRPreview detectAxisIRPreview,
            DetectAxisIRCalibration detectAxisIRCalibration,
            DetectAxisIRDetection detectAxisIRDetection,
            CommonKonfigurator commonKonfigurator,
            AppInfoSingleton appInfo
        ) {
            this.deviceId = deviceId;
            this.detectAxisIRPreview = detectAxisIRPreview;
            this.detectAxisIRCalibration = detectAxisIRCalibration;
            this.detectAxisIRDetection = detectAxisIRDetection;
            this.commonKonfigurator = commonKonfigurator;
            this.appInfo = appInfo;
        }

        /// <summary>
        /// Each call replaces deviceInfo.axisStates with a new list that holds the 2 LED axis (id
        /// 0) and then the Nunchuk axis (id 1), and then fills both. The result is true while a
        /// calibration is running, that is while calibrationState is anything other than -1.
        /// </summary>
        public bool detect(ref DeviceInfo deviceInfo, WiimoteChangedEventArgs args)
        {

            //// initial value declaration
            Axis twoLEDAxis = new Axis(
                0,
                "2 LED system target"
            );
            // thumbstick axis 
            Axis nunChuckAxis = new Axis(
                1,
                "Nunchuck thumbstick"
            );

            deviceInfo.axisStates = new AxisList();
            deviceInfo.axisStates.Add(twoLEDAxis);
            deviceInfo.axisStates.Add(nunChuckAxis);

            setupNunChuckAxis(ref nunChuckAxis, args);
            setup2LEDAxis(ref twoLEDAxis, args);

            return (this.detectAxisIRCalibration.calibrationState != -1);
        }

        private void setupNunChuckAxis(ref Axis nunChuckAxis, WiimoteChangedEventArgs args)
        {
            // Each joystick value v maps to v * 100 + 50, so -0.5 gives 0, 0 gives 50 and 0.5
            // gives 100.
            WiimoteState wiimoteState = args.WiimoteState;

            // set nunchuck axis
            nunChuckAxis.percentX = wiimoteState.NunchukState.Joystick.X * 100F + 50f;
            nunChuckAxis.percentY = wiimoteState.NunchukState.Joystick.Y * 100F + 50f;
        }

        private void setup2LEDAxis(ref Axis twoLEDAxis, WiimoteChangedEventArgs args)
        {
            WiimoteState wiimoteState = args.WiimoteState;

            // currently calibrationHandling and cam stream to window
            if (this.appInfo.showCamPreview() || this.detectAxisIRCalibration.calibrationState != -1)
            {
                // The preview is only drawn while the preview window is enabled or a calibration
                // is running. It is redrawn from black for each report: the calibration page
                // first, then the IR dots on top.
                this.detectAxisIRPreview.clearPreview();
                this.detectAxisIRPreview.showCalibration(this.detectAxisIRCalibration.calibrationState);
                this.detectAxisIRPreview.showPreviewIRs(wiimoteState);
            }

            // detect with current calibration state
            this.detectAxisIRDetection.detect2LEDIRPattern(ref twoLEDAxis, args);

            // Runs after detection, so this report is detected with the calibration state as it
            // stood before calibrationFor2LEDs was called.
            this.detectAxisIRCalibration.calibrationFor2LEDs(
                args
            );

            // update preview
            if (this.appInfo.showCamPreview() || this.detectAxisIRCalibration.calibrationState != -1)
            {
                // Publishing comes last, so subscribers get the frame only after detection and the
                // calibration step have run for this report.
                this.triggerUpdateIR();
            }
        }

        public event DelegateOnPreviewUpdate onPreviewUpdate;
        /// <summary>
        /// Subscriptions are added to and removed from the calibration object's event directly;
        /// this class keeps no handler list of its own for it.
        /// </summary>
        public event DetectAxisIRCalibration.DelegateOnCalibrationFinnished onCalibrationFinnished
        {
            add
            {
                this.detectAxisIRCalibration.onCalibrationFinnished += value;
            }
            remove
            {
                this.detectAxisIRCalibration.onCalibrationFinnished -= value;
            }
        }

        /// <summary>
        /// Works under a lock on the preview image. It copies the preview and keeps the copy in a
        /// list capped at 11 entries: when 11 are held, the oldest is dropped before the new one is
        /// added. It then invokes every onPreviewUpdate handler with that copy and deviceId.
        /// </summary>
        private void triggerUpdateIR()
        {
            lock(this.detectAxisIRPreview.previewImage)
            {
                Image previewClone = this.detectAxisIRPreview.previewImage.Clone() as Image;
                // Handlers receive this separate Bitmap, so later drawing into previewImage does
                // not change an image a handler already has. The intermediate clone is disposed
                // straight away.
                Image triggerImg = new Bitmap(previewClone);
                previewClone.Dispose();

                if(triggerBufferImageList.Count > 10)
                {
                    triggerBufferImageList.RemoveAt(0);
                }
                // The count taken before Add is the index of the copy about to be added.
                int thisImg = triggerBufferImageList.Count;
                triggerBufferImageList.Add(triggerImg);

                foreach (
                    Delegate d in onPreviewUpdate.GetInvocationList()
                )
                {
                    d.DynamicInvoke(triggerBufferImageList[thisImg], deviceId);
                }
            }
        }

        // need full screen for calibration point calculation
        public void startDeviceCalibration(System.Windows.Forms.Screen screen, int calibrationState)
        {
            // Passes the screen and the given state through to the calibration object unchanged.
            this.detectAxisIRCalibration.startDeviceCalibration(screen, calibrationState);
        }

        public void stopDeviceCalibration()
        {
            this.detectAxisIRCalibration.stopDeviceCalibration();
            // The clear and republish run later, after the 200 passed to Delay.executeAfter.
            // Subscribers therefore end up with a blank frame once calibration has stopped.
            Delay.executeAfter(200, () => { // remove preview and add after fixed delay
                this.detectAxisIRPreview.clearPreview();
                this.triggerUpdateIR();
            });
        }

        /// <summary>
        /// Coordinates are relative to a surface of the given width and height. The preview
        /// converts them and acts on them only in calibration states 5 and 12.
        /// </summary>
        public void setCalibrationMouseMove(float x, float y, float width, float height)
        {
            this.detectAxisIRPreview.setCalibrationMouseMove(x, y, width, height);
        }

        public void setCalibrationMouseClick(float x, float y, float width, float height)
        {
            this.detectAxisIRPreview.setCalibrationMouseClick(x, y, width, height);
        }
    }
}
