/*
 * A container for four float offsets, with a check that tests whether any of them is out of range.
 */
using WiimoteLib;

namespace SpecificComponents.Detect
{
    class IRLEDOffsetData
    {
        public float left;
        public float right;
        public float top;
        public float bottom;

        /// <summary>
        /// Returns true when at least one of the four offsets is above 120 or below -20, and false
        /// when all of them are between -20 and 120.
        /// </summary>
        public static bool validateIRLEDOffsetData(IRLEDOffsetData data)
        {
            return (data.left > 120 || data.left < -20 ||
                        data.right > 120 || data.right < -20 ||
                        data.top > 120 || data.top < -20 ||
                        data.bottom > 120 || data.bottom < -20);
        }
    }
}
