/*
 * Static helpers for 2D points, angles in degrees and Wii accelerometer tilt, with no shared
 * state, so methods can be called in any order. The normalize methods fold angles into 0..360, and
 * getAngleDifference and CalcAngle build on them; compareAngle builds on getAngleDifference. The
 * calcWiiAngle variants turn accelerometer X, and in two of them Z, into a signed tilt angle.
 * extendDistanceForPoint combines calcDistance and pointAtDistance to project a point along a
 * line.
 */
using System;
using WiimoteLib;

namespace GenericComponents
{
    class MathHelper
    {
        public static PointF calcMiddlePoint(PointF point1, PointF point2)
        {
            // Takes the larger coordinate minus half the gap, which equals the average; for X
            // values 6 and 2 it gives 6 - 2 = 4.
            float x = point1.X > point2.X ?
                point1.X - ((point1.X - point2.X) / 2) : point2.X - ((point2.X - point1.X) / 2);
            float y = point1.Y > point2.Y ?
                point1.Y - ((point1.Y - point2.Y) / 2) : point2.Y - ((point2.Y - point1.Y) / 2);
            return new PointF(x, y);
        }

        /// <summary>
        /// Calculates that shortest path between the two angles
        /// </summary>
        public static float getAngleDifference(float angle1, float angle2) 
        {
            angle1 = normalizeAngle(angle1);
            angle2 = normalizeAngle(angle2);

            //better but still can't mesure 360° correctly
            bool inverted = angle1 > 180 && angle2 < 180;
            bool inverted2 = angle1 < 180 && angle2 > 180;

            float originalAngle = angle2 - angle1;
            float? invertedAngle = null;

            if (inverted)
            {
                invertedAngle = 360 - angle1 + angle2;
            }
            else if(inverted2)
            {
                // Mirror case with a negative result: for 10 and 350 the plain difference is 340
                // and this gives -(360 - 350 + 10) = -20.
                invertedAngle = -(360 - angle2 + angle1);
            }

            // The wrapped value wins only when strictly shorter; on a tie the plain difference is
            // kept.
            if(invertedAngle != null && Math.Abs((float)invertedAngle) < Math.Abs(originalAngle))
            {
                return (float)invertedAngle;
            }
            return originalAngle;
        }

        public static bool compareAngle(float angle1, float angle2, float angleTollerance)
        {
            float difference = getAngleDifference(angle1, angle2);
            // The tolerance bound is inclusive and applies to the signed shortest difference in
            // either direction.
            return Math.Abs(difference) <= angleTollerance;
        }

        public static PointF RotatePoint(PointF pointToRotate, PointF centerPoint, float angleInDegrees)
        {
            // Standard 2D rotation about centerPoint; rotating (1,0) about (0,0) by 90 degrees
            // gives (0,1).
            double angleInRadians = angleInDegrees * (Math.PI / 180);
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);
            return new PointF
            {
                X = (float)
                    (cosTheta * (pointToRotate.X - centerPoint.X) -
                    sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                Y = (float)
                    (sinTheta * (pointToRotate.X - centerPoint.X) +
                    cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y)
            };
        }

        /// <summary>
        /// Calculates the angle between 2 points
        /// </summary>
        public static float CalcAngle(PointF point, PointF pivot)
        {
            // Converts the atan2 of the vector from point to pivot into degrees, shifts it by -90
            // and folds it into 0..360; a pivot at (1,0) from point (0,0) gives 0 - 90 = -90,
            // which becomes 270.
            return (float)normalizeAngleD((float)((Math.Atan2(pivot.Y - point.Y, pivot.X - point.X) * 180) / Math.PI) - 90f);
        }

        public static PointF moveAngle(PointF point, float angle, float distance)
        {
            // angle goes straight into Math.Cos and Math.Sin, which take radians, unlike the
            // degree-based methods here.
            return new PointF()
            {
                X = (float)(point.X + Math.Cos(angle) * distance),
                Y = (float)(point.Y + Math.Sin(angle) * distance)
            };
        }

        public static float calcDistance(PointF point1, PointF point2)
        {
            float distanceX = point1.X - point2.X;
            float distanceY = point1.Y - point2.Y;
            return (float)Math.Sqrt(distanceX * distanceX + distanceY * distanceY);
        }

        public static double normalizeAngleD(float angle)
        {
            // Adds 360 until the value is non-negative, then subtracts 360 while it exceeds 360,
            // so the result lies in 0..360 with 360 itself kept; -370 becomes -10 and then 350.
            // The loop count grows with the input's magnitude.
            bool status = true;
            while (status)
            {
                status = false;
                if (angle < 0)
                {
                    angle = 360 + angle;
                    status = true;
                }
            }
            status = true;
            while (status)
            {
                status = false;
                if (angle > 360)
                {
                    angle = angle - 360;
                    status = true;
                }
            }
            return angle;
        }
        public static float normalizeAngle(float angle)
        {
            // Same folding as normalizeAngleD, but returns float.
            bool status = true;
            while(status)
            {
                status = false;
                if(angle < 0)
                {
                    angle = 360 + angle;
                    status = true;
                }
            }
            status = true;
            while (status)
            {
                status = false;
                if (angle > 360)
                {
                    angle = angle - 360;
                    status = true;
                }
            }
            return angle;
        }

        public static float substractToAngle(float angle, float subAngle)
        {
            // Wraps only at the low end: 10 - 30 = -20 becomes 340, while a result above 360 is
            // returned unchanged.
            angle -= subAngle;
            bool status = true;
            while (status)
            {
                status = false;
                if (angle < 0)
                {
                    angle = 360 + angle;
                    status = true;
                }
            }

            return angle;
        }

        public static float addUpToAngle(float angle, float addAngle)
        {
            // Wraps only at the high end: 350 + 30 = 380 becomes 20, while a negative result is
            // returned unchanged.
            angle += addAngle;
            bool status = true;
            while (status)
            {
                status = false;
                if (angle > 360)
                {
                    angle = angle - 360;
                    status = true;
                }
            }
            return angle;
        }

        public static bool isNearBy(float value1, float value2, float tollerance)
        {
            // Both band edges are inclusive.
            if(value1 >= value2 - tollerance && value1 <= value2 + tollerance)
            {
                return true;
            }
            return false;
        }

        public static float calcWiiAngle3(Point3F accelState)
        {
            float posZ = accelState.Z;
            float posX = accelState.X;

            // X and Z are treated as a 2D point, and the angle is measured from it towards the
            // origin.
            PointF point1 = new PointF(posX, posZ);
            PointF point2 = new PointF(0, 0);

            float angle = CalcAngle(point1, point2);
            //range from 360-0 to 180 to -180
            angle = Math.Abs(360 - angle) - 180;

            return angle; 
        }

        public static float calcWiiAngle4(Point3F accelState)
        {
            float dynamicAngle = 0;

            // Piecewise linear scaling by the size of X, with a smaller divisor for larger tilt; X
            // = 0.4 gives 0.4 / 1.6 * 90 = 22.5, and X = 1 gives 80.
            if(Math.Abs(accelState.X) < .3)
            {
                dynamicAngle = ((accelState.X / 1.8f) * 90);
            }
            else if (Math.Abs(accelState.X) < .5)
            {
                dynamicAngle = ((accelState.X / 1.6f) * 90);
            }
            else if (Math.Abs(accelState.X) < .8)
            {
                dynamicAngle = ((accelState.X / 1.4f) * 90);
            }
            else
            {
                dynamicAngle = ((accelState.X / 1.125f) * 90);
            }
           

            return dynamicAngle;
        }

        public static float calcWiiAngle2(Point3F accelState)
        {
            float dynamicAngle = 0;

            if (Math.Abs(accelState.X) < .3)
            {
                dynamicAngle = (accelState.X / 1.8f) * 90;
            }
            else if (Math.Abs(accelState.X) < .5)
            {
                dynamicAngle = (accelState.X / 1.6f) * 90;
            }
            else if (Math.Abs(accelState.X) < .8)
            {
                dynamicAngle = (accelState.X / 1.4f) * 90;
            }
            else if (Math.Abs(accelState.X) < 1)
            {
                dynamicAngle = (accelState.X / 1.2f) * 90;
            }
            else
            {
                dynamicAngle = (accelState.X / 1.125f) * 90;
            }

            return dynamicAngle;
        }

        public static float calcWiiAngle(Point3F accelState)
        {
            float dynamicAngle = 0;

            // X is scaled down by 1.05 and then X and Z are clamped to -1..1, so an X reading of
            // 0.525 becomes 0.5.
            accelState.X = accelState.X / 1.05f;

            if (accelState.X < -1)
            {
                accelState.X = -1;
            }
            if (accelState.Z < -1)
            {
                accelState.Z = -1;
            }
            if (accelState.X > 1)
            {
                accelState.X = 1;
            }
            if (accelState.Z > 1)
            {
                accelState.Z = 1;
            }

            // The quadrant comes from the signs of X and Z. Z >= 0 maps X linearly to -90..90, so
            // X = 0.5 gives 45. Z = 0 falls into these upper branches.
            if (accelState.X <= 0 && accelState.Z <= 1 && accelState.X >= -1 && accelState.Z >= 0)
            {
                dynamicAngle = (0 - (Math.Abs(accelState.X * 90)));
            }
            else if (accelState.X <= 0 && accelState.Z <= 0 && accelState.X >= -1 && accelState.Z >= -1)
            {
                // Z <= 0 pushes the angle past ±90: X = -0.5 with Z = -0.5 gives -135, and X = 0
                // with Z below zero gives -90.
                dynamicAngle = (0 - (90 + Math.Abs(accelState.X * 90)));
                if (dynamicAngle == 0) { dynamicAngle = -90; }
            }
            else if (accelState.X >= 0 && accelState.Z <= 1 && accelState.X <= 1 && accelState.Z >= 0)
            {
                dynamicAngle = (Math.Abs(accelState.X * 90));
                if (dynamicAngle == -90) { dynamicAngle = 0; }
            }
            else if (accelState.X <= 1 && accelState.Z <= 0 && accelState.X >= 0 && accelState.Z >= -1)
            {
                // X = 0.5 with Z = -0.5 gives 135; input matching no branch, such as NaN, leaves
                // the result at 0.
                dynamicAngle = (90 + Math.Abs(accelState.X * 90));
            }

            return dynamicAngle;
        }

        /// <summary>
        /// extends the angle from p1 to p2 for a certain distance
        /// mostly used with aim tracking 
        /// /// to let the middle point between the leds moves downwards
        /// for the bottom side motion control "virtual barrel" simulation
        /// 
        /// it put the virtual ball in the aimed area
        /// </summary>
        public static PointF extendDistanceForPoint(PointF p1, PointF p2, float dist)
        {
            float originalDistance = calcDistance(p1, p2);

            // The target lies dist beyond p2 on the line from p1; p1 (0,0), p2 (3,4) and dist 5
            // give a total of 10 and the point (6,8).
            return pointAtDistance(p1, p2, dist + originalDistance);
        }

        public static PointF pointAtDistance(PointF p1, PointF p2, float dist)
        {
            //normalize the vector
            float dx = p2.X - p1.X;
            float dy = p2.Y - p1.Y;
            float dl = (float)Math.Sqrt(dx * dx + dy * dy);

            // Scales the unit direction from p1 to p2 by dist; when p1 equals p2, dl is 0 and the
            // float division gives NaN coordinates.
            return new PointF(p1.X + dx / dl * dist, p1.Y + dy / dl * dist);
        }
    }
}
