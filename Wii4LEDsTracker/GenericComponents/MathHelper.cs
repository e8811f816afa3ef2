/*
 * Static helpers for 2D geometry and for angle arithmetic in degrees, plus several mappings from a
 * Wiimote accelerometer reading (Point3F) to a tilt angle. The angle helpers keep values near the
 * 0–360 range by adding or subtracting whole turns of 360, and getAngleDifference uses
 * normalizeAngle to give the shorter signed turn between two headings. The point helpers work on
 * PointF and call each other: extendDistanceForPoint uses calcDistance and pointAtDistance, and
 * calcWiiAngle3 uses CalcAngle. No state is kept, so the calls can be made in any order.
 */
using SharedGenericComponents;
using System;
using WiimoteLib;

namespace GenericComponents
{
    class MathHelper
    {
        /// <summary>
        /// Returns the signed turn from angle1 to angle2, taking the shorter way round. When the
        /// two normalized angles lie on opposite sides of 180, a wrapped difference is also
        /// computed and is used if it is smaller. For example, 350 to 10 gives normalDiff -340 but
        /// wrapped 20, so the result is 20, and 10 to 350 gives -20. If either angle is exactly
        /// 180, neither flag is set and the plain difference is returned.
        /// </summary>
        public static float getAngleDifference(float angle1, float angle2)
        {
            angle1 = normalizeAngle(angle1);
            angle2 = normalizeAngle(angle2);

            bool angleAInHigherRange = angle1 > 180 && angle2 < 180;
            bool angleBInHigherRange = angle1 < 180 && angle2 > 180;
            float normalDiff = angle2 - angle1;

            float? higherRangeDiff = null;

            if (angleAInHigherRange)
                higherRangeDiff = 360 - angle1 + angle2;
            else if (angleBInHigherRange)
                higherRangeDiff = -(360 - angle2 + angle1);

            if (higherRangeDiff != null && Math.Abs((float)higherRangeDiff) < Math.Abs(normalDiff))
                return (float)higherRangeDiff;
            else
                return normalDiff;
        }

        /// <summary>
        /// True when the shortest difference is within the tolerance, inclusive, so 359 and 1 match
        /// for a tolerance of 2.
        /// </summary>
        public static bool compareAngle(float angle1, float angle2, float angleTollerance)
        {
            return Math.Abs(getAngleDifference(angle1, angle2)) <= angleTollerance;
        }

        /// <summary>
        /// Applies the standard rotation matrix about centerPoint after converting degrees to
        /// radians, which is counterclockwise in a Y-up frame; (1,0) rotated about the origin by 90
        /// gives about (0,1).
        /// </summary>
        public static PointF RotatePoint(PointF pointToRotate, PointF centerPoint, float angleInDegrees)
        {
            double angleInRadians = angleInDegrees * (Math.PI / 180);
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);

            return new PointF
            {
                X =
                    (float)
                    (cosTheta * (pointToRotate.X - centerPoint.X) -
                    sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                Y =
                    (float)
                    (sinTheta * (pointToRotate.X - centerPoint.X) +
                    cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y)
            };
        }

        /// <summary>
        /// Gives the heading of the vector from point to pivot in degrees, shifted by -90 and then
        /// normalized. Point (0,-1) with pivot (0,0) gives atan2(1,0)=90, minus 90 = 0; point (1,0)
        /// gives 180-90 = 90.
        /// </summary>
        public static float CalcAngle(PointF point, PointF pivot) { return (float)normalizeAngleD((float)(Math.Atan2(pivot.Y - point.Y, pivot.X - point.X) * 180 / Math.PI) - 90); }


        /// <summary>
        /// The angle goes straight into Math.Cos and Math.Sin, so it is taken in radians, unlike
        /// the degree-based helpers here.
        /// </summary>
        public static PointF moveAngle(PointF point, float angle, float distance)
        {
            PointF p;
            p.X = (float)(point.X + Math.Cos(angle) * distance);
            p.Y = (float)(point.Y + Math.Sin(angle) * distance);
            return p;
        }

        public static float calcDistance(PointF point1, PointF point2)
        {
            float xDiff = point1.X - point2.X;
            float yDiff = point1.Y - point2.Y;
            return (float)Math.Sqrt(xDiff * xDiff + yDiff * yDiff);
        }

        /// <summary>
        /// Adds 360 while the value is negative, then subtracts 360 while it is above 360, so the
        /// result lies in [0, 360] and 360 itself is kept; -370 becomes 350. Each loop pass moves
        /// by one turn, so very large inputs take many passes.
        /// </summary>
        public static double normalizeAngleD(float angle)
        {
            bool smallerCheck = true;
            bool largerCheck = true;

            while (smallerCheck)
            {
                smallerCheck = false;
                if (angle < 0)
                {
                    angle = (360 + angle);
                    smallerCheck = true;
                }
            }

            while (largerCheck)
            {
                largerCheck = false;
                if (angle > 360)
                {
                    angle = (angle - 360);
                    largerCheck = true;
                }
            }

            return angle;
        }

        /// <summary>
        /// Float counterpart of normalizeAngleD, with the same [0, 360] result range.
        /// </summary>
        public static float normalizeAngle(float angle)
        {
            bool smallerCheck = true;
            bool largerCheck = true;

            while (smallerCheck)
            {
                smallerCheck = false;
                if (angle < 0)
                {
                    angle = (360 + angle);
                    smallerCheck = true;
                }
            }

            while (largerCheck)
            {
                largerCheck = false;
                if (angle > 360)
                {
                    angle = (angle - 360);
                    largerCheck = true;
                }
            }

            return angle;
        }

        /// <summary>
        /// Lifts a negative result back by whole turns only; a result above 360 is not reduced, so
        /// the inputs should already be in range. 10 minus 30 gives 340.
        /// </summary>
        public static float substractToAngle(float angle, float subAngle)
        {
            angle -= subAngle;
            bool smallerCheck = true;

            while (smallerCheck)
            {
                smallerCheck = false;
                if (angle < 0)
                {
                    angle = (360 + angle);
                    smallerCheck = true;
                }
            }

            return angle;
        }

        /// <summary>
        /// Reduces results above 360 by whole turns only, and negative results stay negative. 350
        /// plus 20 gives 10.
        /// </summary>
        public static float addUpToAngle(float angle, float addAngle)
        {
            angle += addAngle;
            bool largerCheck = true;

            while (largerCheck)
            {
                largerCheck = false;
                if (angle > 360)
                {
                    angle = (angle - 360);
                    largerCheck = true;
                }
            }

            return angle;
        }

        /// <summary>
        /// Inclusive band check: value1 must lie within value2 ± tolerance.
        /// </summary>
        public static bool isNearBy(float value1, float value2, float tollerance) {
            if (value1 >= value2 - tollerance && value1 <= value2 + tollerance)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Projects the reading onto the X–Z plane and measures it with CalcAngle against the
        /// origin, then remaps the result. X=0, Z=1 gives |360-180|-180 = 0, and X=1, Z=0 gives
        /// |360-90|-180 = 90.
        /// </summary>
        public static float calcWiiAngle3(Point3F accelState)
        {
            float z = accelState.Z;
            float x = accelState.X;
            PointF point1 = new PointF(x, z);
            PointF point2 = new PointF(0, 0);
            float angle = CalcAngle(point1, point2);
            angle = Math.Abs(360 - angle) - 180;
            return (angle);
        }

        /// <summary>
        /// Piecewise-linear mapping of X to degrees in which the divisor shrinks as |X| grows, so
        /// the slope gets steeper. X=0.9 falls in the last band and gives 0.9/1.125*90 = 72. The
        /// sign of X is kept.
        /// </summary>
        public static float calcWiiAngle4(Point3F accelState)
        {
            float angle = 0;
            if (Math.Abs(accelState.X) < 0.3) angle = accelState.X / 1.8f * 90;
            else if (Math.Abs(accelState.X) < 0.5) angle = accelState.X / 1.6f * 90;
            else if (Math.Abs(accelState.X) < 0.8) angle = accelState.X / 1.4f * 90;
            else angle = accelState.X / 1.125f * 90;
            return (angle);
        }

        /// <summary>
        /// Same as calcWiiAngle4 but with an extra band below |X| 1 that divides by 1.2. X=0.9
        /// gives 67.5, and only |X| of 1 or more uses 1.125.
        /// </summary>
        public static float calcWiiAngle2(Point3F accelState)
        {
            float angle = 0;
            if (Math.Abs(accelState.X) < 0.3) angle = accelState.X / 1.8f * 90;
            else if (Math.Abs(accelState.X) < 0.5) angle = accelState.X / 1.6f * 90;
            else if (Math.Abs(accelState.X) < 0.8) angle = accelState.X / 1.4f * 90;
            else if (Math.Abs(accelState.X) < 1) angle = accelState.X / 1.2f * 90;
            else angle = accelState.X / 1.125f * 90;
            return (angle);
        }

        /// <summary>
        /// Scales X down by 1.05 and clamps X and Z to [-1, 1], then picks a quadrant. Z ≥ 0 gives
        /// ±|X|·90 and Z ≤ 0 gives ±(90+|X|·90), with the sign taken from X, so results span [-180,
        /// 180]. For example, X=-0.525 and Z=-0.2 give X=-0.5, the second branch, and -(90+45) =
        /// -135. Branches are tried in order, so boundary values go to the first match; NaN fails
        /// every test and yields 0.
        /// </summary>
        public static float calcWiiAngle(Point3F accelState)
        {
            float angle = 0;

            accelState.X /= 1.05f;
            if (accelState.X < -1) accelState.X = -1;
            if (accelState.Z < -1) accelState.Z = -1;
            if (accelState.X > 1) accelState.X = 1;
            if (accelState.Z > 1) accelState.Z = 1;

            if (accelState.X <= 0 && accelState.Z <= 1 && accelState.X >= -1 && accelState.Z >= 0)
            {
                angle = (0 - Math.Abs(accelState.X * 90));
            }
            else if (accelState.X <= 0 && accelState.Z <= 0 && accelState.X >= -1 && accelState.Z >= -1)
            {
                angle = (0 - (90 + Math.Abs(accelState.X * 90)));
                if (angle == 0) angle = -90;
            }
            else if (accelState.X >= 0 && accelState.Z <= 1 && accelState.X <= 1 && accelState.Z >= 0)
            {
                angle = Math.Abs(accelState.X * 90);
                if (angle == -90) angle = 0;
            }
            else if (accelState.X <= 1 && accelState.Z <= 0 && accelState.X >= 0 && accelState.Z >= -1)
            {
                angle = 90 + Math.Abs(accelState.X * 90);
            }
            return (angle);
        }

        /// <summary>
        /// Treats both inputs as infinite lines rather than segments, written as A·x + B·y = C, and
        /// solves them with Cramer's rule. (0,0)-(2,2) and (0,2)-(2,0) give delta -8 and the point
        /// (1,1). Parallel or coincident lines return (float.MaxValue, float.MaxValue) as a marker
        /// value.
        /// </summary>
        public static PointF findOriginOfIntersectingLines(PointF line1Start, PointF line1End, PointF line2Start, PointF line2End)
        {
            // Get A,B,C of first line
            float A1 = line1End.Y - line1Start.Y;
            float B1 = line1Start.X - line1End.X;
            float C1 = A1 * line1Start.X + B1 * line1Start.Y;

            // Get A,B,C of second line
            float A2 = line2End.Y - line2Start.Y;
            float B2 = line2Start.X - line2End.X;
            float C2 = A2 * line2Start.X + B2 * line2Start.Y;

            // Get delta and check if the lines are parallel
            float delta = A1 * B2 - A2 * B1;
            if (delta == 0)
                return new PointF(float.MaxValue, float.MaxValue);

            // now return the intersection point
            return new PointF(
                (B2 * C1 - B1 * C2) / delta,
                (A1 * C2 - A2 * C1) / delta
            );
        }

        /// <summary>
        /// Returns the point on the ray from p1 through p2 that lies dist beyond p2. With p1 (0,0),
        /// p2 (3,4) and dist 5 the result is (6,8); a negative dist moves back toward p1.
        /// </summary>
        public static PointF extendDistanceForPoint(PointF p1, PointF p2, float dist)
        {
            return pointAtDistance(p1, p2, dist + calcDistance(p1, p2));
        }

        /// <summary>
        /// Walks dist along the unit direction from p1 to p2, so dist may exceed the segment length
        /// or be negative; p1 (0,0), p2 (3,4), dist 10 gives (6,8). Equal points give a zero
        /// length, and 0/0 makes both coordinates NaN.
        /// </summary>
        public static PointF pointAtDistance(PointF p1, PointF p2, float dist)
        {
            float xDist = p2.X - p1.X;
            float yDist = p2.Y - p1.Y;
            float lineLength = (float)Math.Sqrt(xDist * xDist + yDist * yDist);

            PointF result = new PointF();
            result.X = p1.X + ((xDist / lineLength) * dist);
            result.Y = p1.Y + ((yDist / lineLength) * dist);

            return result;
        }
    }
}
