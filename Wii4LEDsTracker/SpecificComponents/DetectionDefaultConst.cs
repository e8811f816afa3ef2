namespace SpecificComponents
{
    //This class provides th maximal and minimal values for IR and Lens offsets.
    internal class DetectionDefaultConst
    {
        public const float maxIROffset = 40f;
        public const float minIROffset = -40f;
        public const float minLensFactor = 0f;
        public const float maxLensFactor = 100f;
        /// <summary>
        /// Starting lens factor, within minLensFactor and maxLensFactor.
        /// </summary>
        public const float defaultLensFactor = 2.16f;
    }
}
