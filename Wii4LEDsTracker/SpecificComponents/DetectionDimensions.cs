namespace SpecificComponents
{
    /// <summary>
    /// All fields are public, static and writable, so every reader shares one copy and a change
    /// made anywhere affects all detection.
    /// </summary>
    public class DetectionDimensions
    {
        public static float topBottomRatio = 74f; //uncalibrated real value
        public static float leftRightRatio = 50f; //uncalibrated real value
        public static float full = 100f; //uncalibrated real value
        public static int bigStepWaitTime360 = 1000000; //have to iterate around 36 steps, so sleeping time have to fit around two seconds
        public static int bigStepWaitTime180 = 720000; //have to iterate around 18 steps
        public static int smallStepWaitTime = 300000; //have to iterate around 6 steps, so wis sleeping time have to fit around 1.5 seconds + 1 secont responsebuffer
        public static float percentOffsetLimitPositive = 40;
        public static float percentOffsetLimitNegative = -40;


        public static float minAngleTolleranceWhenCalibrating = 6;       //magic number

    }
}
