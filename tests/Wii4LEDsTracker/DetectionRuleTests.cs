using ClassLibraryPlugin;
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
            detection.calibrationState = 0;
            detection.takeCalibrationSnapshot = true;

            for (int i = 0; i < 6; i++)
            {
                // the bottom LED too far down: the vertical ratio is not 74 to 26
                var skewed = pattern();
                skewed.IRState.IRSensors[3].RawPosition.Y += 100;
                skewed.ButtonState.A = i % 2 == 1;
                aim(detection, skewed);
                aim(detection, pattern());
            }
            Assert.False(ended);
            Assert.True(detection.takeCalibrationSnapshot);

            var pressed = pattern();
            pressed.ButtonState.B = true;
            aim(detection, pressed);
            Assert.True(ended);
            Assert.False(detection.takeCalibrationSnapshot);
        }
    }
}
