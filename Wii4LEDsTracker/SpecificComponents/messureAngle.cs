/*
 * Holds a measured angle with its tolerance. It also groups four angle lists, one per LED colour:
 * red, white, green and yellow.
 */
using System.Runtime.CompilerServices;

namespace SpecificComponents
{
    class messureAngle
    {
        public float? Angle;
        public float? AngleTollerance;

        public messureAngle(float Angle, float AngleTollerance)
        {
            this.Angle = Angle;
            this.AngleTollerance = AngleTollerance;
        }
    }

    class messureAngleListForPoints
    {
        public messureAngleList red = new messureAngleList();
        public messureAngleList white = new messureAngleList();
        public messureAngleList green = new messureAngleList();
        public messureAngleList yellow = new messureAngleList();
    }

}
