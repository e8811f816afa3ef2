using System.Collections.Generic;
using WiimoteLib;


namespace SpecificComponents.Detect
{
    class CalibrationConst
    {
        public CalibrationConst() { 
        }


        // Calibration targets, first calibration target get measured before
        public static float percentDistance = 15f;
        /// <summary>
        /// Must stay below percentDistance, since static initializers run in textual order. Values
        /// are fixed once here, so later edits to percentDistance don't move them; 15 gives top
        /// right (85, 15).
        /// </summary>
        public static Dictionary<int, PointF> calibrationTargetsPercent = new Dictionary<int, PointF>
        {
            {
                1, new PointF(100 - percentDistance, percentDistance) // top right
            },
            {
                2, new PointF(percentDistance, percentDistance) // top left
            },
            {
                3, new PointF(100 - percentDistance, 100 - percentDistance) // bottom right
            },
            {
                4, new PointF(percentDistance, 100 - percentDistance) // bottom left
            }
        };

        // distance tollerance for calculation
        public static float calibrationDistanceTollerance = .5f;
    }
}
