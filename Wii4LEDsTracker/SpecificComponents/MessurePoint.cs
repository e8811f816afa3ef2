using System.Collections.Generic;
using WiimoteLib;

namespace SpecificComponents
{
    public class MessurePoint
    {
        /// <summary>
        /// foundAngle starts null but foundAngleTollerance starts at 0, so test the angle, not the
        /// tolerance, to see whether one exists.
        /// </summary>
        public float? foundAngle = null;
        public float? foundAngleTollerance = 0;
        public List<float> calibrateAngles = new List<float>();

        public PointF point;
        public PointF nomalizedPoint;

        public bool foundNormalizedInterpolationX;
        public bool foundNormalizedInterpolationY;

        /// <summary>
        /// Only points with 2 leds can have an angle. In this case found means that the found leds are 2.
        /// </summary>
        public bool found;

        public int? size = null;
    }
}
