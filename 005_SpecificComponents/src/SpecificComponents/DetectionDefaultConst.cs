namespace SpecificComponents {
    class DetectionDefaultConst {
        public const float minLensFactor = 0f;
        public const float maxLensFactor = 100f;
        public const float defaultLensFactor = 2.16f;
    }
}
