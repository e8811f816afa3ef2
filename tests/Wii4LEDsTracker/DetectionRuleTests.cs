/*
 * Tests Wii4LEDsTracker's Detection on frames built by TrackerHost's pattern, with each test using
 * a Detection of its own identifier. It also tests MathHelper's angle difference and KalmanFilter.
 */
using ClassLibraryPlugin;
using GenericComponents;
using SpecificComponents;
using WiimoteLib;
using Xunit;
using static Lichtknarre.Tests.Wii4LEDsTrackerTests.TrackerHost;

namespace Lichtknarre.Tests.Wii4LEDsTrackerTests
{
    // The rules the jobs rest on, on a Detection of its own (the calibration defaults are the plugin's ini).
    [Collection("Wii4LEDsTracker")]
    public class DetectionRuleTests
    {
        /// <summary>
        /// Uses a fresh DeviceInfo for each frame. detect fills it by ref, and its first axis holds
        /// the aim in percent.
        /// </summary>
        private static Axis aim(Detection detection, WiimoteState ws)
        {
            var deviceInfo = new DeviceInfo("rule");
            detection.detect(ref deviceInfo, new WiimoteChangedEventArgs(ws));
            return deviceInfo.axisStates[0];
        }

        [Fact]
        public void FourLedPatternGivesTheAimAlsoWithOneLedMissingButNotWithoutLeds()
        {
            var detection = new Detection("rule1", null);
            detection.onWiiMoteIrGraphicUpdate += (graphic, deviceId) => { };

            var full = aim(detection, pattern());
            Assert.True(near(full.percentX, 50) && near(full.percentY, 72.9f), full.percentX + "/" + full.percentY);
            // the top LED missing: the top is interpolated from the pattern's ratios
            var interpolated = aim(detection, pattern(missing: 2));
            Assert.True(near(interpolated.percentX, 50) && near(interpolated.percentY, 72.9f), interpolated.percentX + "/" + interpolated.percentY);
            // A frame without LEDs yields a null aim on both axes.
            var none = aim(detection, pattern(none: true));
            Assert.Null(none.percentX);
            Assert.Null(none.percentY);
        }

        [Fact]
        public void AngleCalibrationEndsOnlyOnAPressWhileTheCrossIsSatisfied()
        {
            var detection = new Detection("rule2", null);
            bool ended = false;
            detection.onWiiMoteIrGraphicUpdate += (graphic, deviceId) => { };
            detection.onCalibrationTakeSnapshotStatusChange += (status) => ended = true;
            // State 0 with the snapshot flag set starts the angle calibration that the test then
            // tries to end.
            detection.calibrationState = 0;
            detection.takeCalibrationSnapshot = true;

            for (int i = 0; i < 6; i++)
            {
                // the bottom LED too far down: the vertical ratio is not 74 to 26
                var skewed = pattern();
                skewed.IRState.IRSensors[3].RawPosition.Y += 100;
                // A is pressed only on odd passes and only in the skewed frames. The correct
                // frames that follow carry no press, so no press coincides with a satisfied
                // pattern.
                skewed.ButtonState.A = i % 2 == 1;
                aim(detection, skewed);
                aim(detection, pattern());
            }
            Assert.False(ended);
            Assert.True(detection.takeCalibrationSnapshot);

            // Pressing B on the correct pattern ends the calibration: the status event fires and
            // the snapshot flag is cleared.
            var pressed = pattern();
            pressed.ButtonState.B = true;
            aim(detection, pressed);
            Assert.True(ended);
            Assert.False(detection.takeCalibrationSnapshot);
        }

        [Fact]
        public void AngleDifferenceIsTheSignedShortestTurnAlsoAcrossZero()
        {
            // Going from 30 to 10 is a turn of -20. From 10 to 350 crosses zero and gives -20
            // rather than 340. From 350 to 10 gives +20.
            Assert.Equal(-20f, MathHelper.getAngleDifference(30, 10));
            Assert.Equal(-20f, MathHelper.getAngleDifference(10, 350));
            Assert.Equal(20f, MathHelper.getAngleDifference(350, 10));
        }

        [Fact]
        public void NormalizeFilterCentresTheSideLedsAndLessBrightModeFillsAFrameWithAnLedLess()
        {
            var konfigurator = CommonKonfigurator.getInstance();
            try
            {
                konfigurator.setEnableNormalizeFilter(true);
                var detection = new Detection("rule3", null);
                detection.onWiiMoteIrGraphicUpdate += (graphic, deviceId) => { };
                // the left LED seen 30 further out than the right one: unfiltered 53.5
                var skewed = pattern();
                skewed.IRState.IRSensors[0].RawPosition.X -= 30;
                var filtered = aim(detection, skewed);
                Assert.True(near(filtered.percentX, 50), filtered.percentX + "/" + filtered.percentY);

                konfigurator.setEnableNormalizeFilter(false);
                konfigurator.setLessBrightLEDModeEnabled(true);
                detection = new Detection("rule4", null);
                detection.onWiiMoteIrGraphicUpdate += (graphic, deviceId) => { };
                // buffer of 3: each aim is that of the frame two before; the frame with an LED less (aimed at 25) gets the one before it
                aim(detection, pattern());
                aim(detection, pattern(dx: 100, missing: 2));
                aim(detection, pattern());
                // The fourth frame returns the second frame's aim, the LED-less one aimed at 25,
                // which is filled from the first frame's 50.
                var filled = aim(detection, pattern());
                Assert.True(near(filled.percentX, 50), filled.percentX + "/" + filled.percentY);
            }
            finally
            {
                // CommonKonfigurator is shared, so both switches are reset even when an assertion
                // fails.
                konfigurator.setEnableNormalizeFilter(false);
                konfigurator.setLessBrightLEDModeEnabled(false);
            }
        }

        [Fact]
        public void KalmanFilterWithoutRefreshGivesTheFilteredValueAndItsNoiseEstimateKeepsTheLiveState()
        {
            // For a fresh filter, the first value comes out the same with or without refresh.
            Assert.Equal(new KalmanFilter().filter(10, true), new KalmanFilter().filter(10, false));
            var kalman = new KalmanFilter();
            kalman.filter(10, true);
            float next = kalman.filter(20, false);
            kalman.EstimateNoise(new[] { 9f, 11f, 10f });
            // The same input without refresh gives the same output again, so neither the earlier
            // no-refresh call nor EstimateNoise changed the live state.
            Assert.Equal(next, kalman.filter(20, false));
        }
    }
}
