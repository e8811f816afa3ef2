/*
 * Holds a position as X and Y percentages.
 */
namespace SpecificComponents
{
    class positionItem
    {
        public float percentX;
        public float percentY;
    }
}
