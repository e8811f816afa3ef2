/*
 * Holds the axis adjustment limits as compile-time float constants.
 */
namespace SpecificComponents
{
    class AdjustAxis
    {
        public const float MaxAdjustAxis = 200;
        public const float MinAdjustAxis = 200;

    }
}
