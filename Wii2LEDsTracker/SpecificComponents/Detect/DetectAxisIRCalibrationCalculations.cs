/*
 * Normalizes five IR LED calibration entries, keyed 1 to 5, so that each sensor pair is level,
 * each pair's spacing matches entry 5, and entries 1/2 and 3/4 line up with each other and with
 * entry 5. normalizeCalibrationData runs the steps in a fixed order: sort each entry's sensor
 * points by X, level each pair by rotation, match distances to entry 5, level again, then even out
 * Y and X. Every step edits the entries through the dictionary, so each later step works on the
 * earlier step's result. The remaining methods translate or spread out the same entries, and all
 * geometry comes from MathHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GenericComponents;
using WiimoteLib;

namespace SpecificComponents.Detect
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of calibration sets.
    /// </summary>
    class DetectAxisIRCalibrationCalculations
    {
        /// <summary>
        /// The constructor is private, so this factory is the only way to get an instance.
        /// </summary>
        public static DetectAxisIRCalibrationCalculations create()
        {
            return new DetectAxisIRCalibrationCalculations();
        }

        private DetectAxisIRCalibrationCalculations() { }

        /// <summary>
        /// Steps modify entries in place. Reordering them changes the result, because each step
        /// reads the points, distances and middle points left by the step before.
        /// </summary>
        public void normalizeCalibrationData(ref Dictionary<int, IRLEDCalibrationData> irLEDcalibrationData)
        {
            // Sorting first fixes which point is irSensor[0] and which is irSensor[1] before the
            // rotation step decides which target direction each point gets.
            sortSensorsByX(ref irLEDcalibrationData);
            normalizeRotations(ref irLEDcalibrationData);
            normalizeDistances(ref irLEDcalibrationData);
            // normalizeDistances moves the sensors and recomputes distance, so the pairs are
            // levelled a second time using the updated distance.
            normalizeRotations(ref irLEDcalibrationData);
            normalizeYDiff(ref irLEDcalibrationData);
            normalizeXDiff(ref irLEDcalibrationData);
        }

        /// <summary>
        /// The loop expects keys 1 to Count without gaps. A missing key throws
        /// KeyNotFoundException.
        /// </summary>
        public void sortSensorsByX(ref Dictionary<int, IRLEDCalibrationData> irLEDcalibrationData)
        {
            for (int i = 1; i <= irLEDcalibrationData.Count; i++)
            {
                IRLEDCalibrationData calData = irLEDcalibrationData[i];
                // OrderBy is stable, so two points with equal X keep their original order.
                calData.irSensor = calData.irSensor.OrderBy(item => item.X).ToList();
                irLEDcalibrationData[i] = calData;
            }
        }

        /// <summary>
        /// Besides sorting, appends the lowest-X point and then the highest-X point to
        /// bigSmallSortIRSensor. An empty irSensor leaves both indices at -1, and the indexing
        /// below throws.
        /// </summary>
        public void sortSensorsByX(ref IRLEDCalibrationData irLEDcalibrationData)
        {
            // Both indices stay -1 until the first point is seen. After that, only a strictly
            // smaller or larger X replaces them, so on ties the earliest point wins.
            int smalestIndex = -1;
            int largestIndex = -1;
            for (int i = 0; i < irLEDcalibrationData.irSensor.Count; i++)
            {
                if (smalestIndex == -1) { smalestIndex = i; }
                else if(irLEDcalibrationData.irSensor[i].X < irLEDcalibrationData.irSensor[smalestIndex].X) { smalestIndex = i; }
                if (largestIndex == -1) { largestIndex = i; }
                else if (irLEDcalibrationData.irSensor[i].X > irLEDcalibrationData.irSensor[largestIndex].X) { largestIndex = i; }
            }

            // Adds to bigSmallSortIRSensor without clearing it, so calling this twice on one entry
            // leaves four points there.
            irLEDcalibrationData.bigSmallSortIRSensor.Add(irLEDcalibrationData.irSensor[smalestIndex]);
            irLEDcalibrationData.bigSmallSortIRSensor.Add(irLEDcalibrationData.irSensor[largestIndex]);

            // Sorting happens after the min and max are picked, so those picks refer to the list
            // as it was passed in.
            irLEDcalibrationData.irSensor = irLEDcalibrationData.irSensor.OrderBy(item => item.X).ToList();
        }

        /// <summary>
        /// Same key layout as sortSensorsByX: keys must run from 1 to Count.
        /// </summary>
        public void normalizeRotations(ref Dictionary<int, IRLEDCalibrationData> irLEDcalibrationData)
        {
            for (int i = 1; i <= irLEDcalibrationData.Count; i++)
            {
                IRLEDCalibrationData calData = irLEDcalibrationData[i];
                normalizeRotation(ref calData);
                irLEDcalibrationData[i] = calData;
            }
        }

        /// <summary>
        /// Needs at least two sensor points. middlePoint is not moved, and each sensor is rotated
        /// about it, so each sensor keeps its distance from the middle point and only its direction
        /// changes.
        /// </summary>
        public void normalizeRotation(ref IRLEDCalibrationData irLEDcalibration)
        {

            //try to arange Sensor_1 and Sensor_2 to be perfectly horizontal at the MiddlePoint, while keeping the arc from the Middlepoint to the respective Sensors
            float angleBetweenMiddlePointAndPerfectHorizontalPoint = MathHelper.CalcAngle(new PointF(irLEDcalibration.middlePoint.X + irLEDcalibration.distance / 2, irLEDcalibration.middlePoint.Y), irLEDcalibration.middlePoint);
            // irSensor[0] is aimed at the point distance/2 to the right of the middle point on the
            // same Y. irSensor[1] below is aimed at the point on the left.
            float angleBetweenSensor_1AndMiddlePoint = MathHelper.CalcAngle(irLEDcalibration.irSensor[0], irLEDcalibration.middlePoint);
            // The angle difference computed by MathHelper.substractToAngle is the rotation applied
            // to the sensor on the next line.
            float toManipulateAngle = MathHelper.substractToAngle(angleBetweenMiddlePointAndPerfectHorizontalPoint, angleBetweenSensor_1AndMiddlePoint);

            irLEDcalibration.irSensor[0] = MathHelper.RotatePoint(irLEDcalibration.irSensor[0], irLEDcalibration.middlePoint, toManipulateAngle);


            //try to arange Sensor_1 and Sensor_2 to be perfectly horizontal at the MiddlePoint, while keeping the arc from the Middlepoint to the respective Sensors
            float perfectHorizontalAngle = MathHelper.CalcAngle(new PointF(irLEDcalibration.middlePoint.X - irLEDcalibration.distance / 2, irLEDcalibration.middlePoint.Y), irLEDcalibration.middlePoint);
            // The same steps as for irSensor[0], but with the target point at middle X minus
            // distance/2.
            float sensorAngle = MathHelper.CalcAngle(irLEDcalibration.irSensor[1], irLEDcalibration.middlePoint);
            float toManipulateAngleSecond = MathHelper.substractToAngle(perfectHorizontalAngle, sensorAngle);

            irLEDcalibration.irSensor[1] = MathHelper.RotatePoint(irLEDcalibration.irSensor[1], irLEDcalibration.middlePoint, toManipulateAngleSecond);

            // Recomputed from the rotated points. The gap only stays the same when both sensors
            // lie at equal distances from middlePoint.
            irLEDcalibration.distance = MathHelper.calcDistance(irLEDcalibration.irSensor[0], irLEDcalibration.irSensor[1]);
        }

        /// <summary>
        /// Shifts pair 1/2 and pair 3/4 sideways, each pair as a block, so that both members of a
        /// pair end up at the same X distance from entry 5's middle point. Keys 1 to 5 must exist.
        /// The sensors move together with their middle points.
        /// </summary>
        public void normalizeXDiff(ref Dictionary<int, IRLEDCalibrationData> irLEDcalibrationData)
        {
            float rightDiff = Math.Abs(irLEDcalibrationData[1].middlePoint.X - irLEDcalibrationData[5].middlePoint.X);
            float leftDiff = Math.Abs(irLEDcalibrationData[2].middlePoint.X - irLEDcalibrationData[5].middlePoint.X);
            // Example: entry 5 at X=500, entry 1 at 300, entry 2 at 800. Then rightDiff=200,
            // leftDiff=300 and adjust=50. The else branch moves both entries by -50, to 250 and
            // 750, which are each 250 from entry 5.
            float adjustXDiff = Math.Abs(rightDiff - leftDiff) / 2;

            // When the two distances are equal, adjust is 0 and the else branch leaves the points
            // unchanged.
            if (rightDiff > leftDiff)
            {
                irLEDcalibrationData[1].middlePoint.X += adjustXDiff;
                irLEDcalibrationData[1].irSensor[0] = new PointF(irLEDcalibrationData[1].irSensor[0].X + adjustXDiff, irLEDcalibrationData[1].irSensor[0].Y);
                irLEDcalibrationData[1].irSensor[1] = new PointF(irLEDcalibrationData[1].irSensor[1].X + adjustXDiff, irLEDcalibrationData[1].irSensor[1].Y);

                irLEDcalibrationData[2].middlePoint.X += adjustXDiff;
                irLEDcalibrationData[2].irSensor[0] = new PointF(irLEDcalibrationData[2].irSensor[0].X + adjustXDiff, irLEDcalibrationData[2].irSensor[0].Y);
                irLEDcalibrationData[2].irSensor[1] = new PointF(irLEDcalibrationData[2].irSensor[1].X + adjustXDiff, irLEDcalibrationData[2].irSensor[1].Y);
            }
            else
            {
                irLEDcalibrationData[1].middlePoint.X -= adjustXDiff;
                irLEDcalibrationData[1].irSensor[0] = new PointF(irLEDcalibrationData[1].irSensor[0].X - adjustXDiff, irLEDcalibrationData[1].irSensor[0].Y);
                irLEDcalibrationData[1].irSensor[1] = new PointF(irLEDcalibrationData[1].irSensor[1].X - adjustXDiff, irLEDcalibrationData[1].irSensor[1].Y);

                irLEDcalibrationData[2].middlePoint.X -= adjustXDiff;
                irLEDcalibrationData[2].irSensor[0] = new PointF(irLEDcalibrationData[2].irSensor[0].X - adjustXDiff, irLEDcalibrationData[2].irSensor[0].Y);
                irLEDcalibrationData[2].irSensor[1] = new PointF(irLEDcalibrationData[2].irSensor[1].X - adjustXDiff, irLEDcalibrationData[2].irSensor[1].Y);
            }


            // The same balancing for the second pair, entries 3 and 4, against the same entry 5.
            rightDiff = Math.Abs(irLEDcalibrationData[3].middlePoint.X - irLEDcalibrationData[5].middlePoint.X);
            leftDiff = Math.Abs(irLEDcalibrationData[4].middlePoint.X - irLEDcalibrationData[5].middlePoint.X);
            adjustXDiff = Math.Abs(rightDiff - leftDiff) / 2;

            if (rightDiff > leftDiff)
            {
                irLEDcalibrationData[3].middlePoint.X += adjustXDiff;
                irLEDcalibrationData[3].irSensor[0] = new PointF(irLEDcalibrationData[3].irSensor[0].X + adjustXDiff, irLEDcalibrationData[3].irSensor[0].Y);
                irLEDcalibrationData[3].irSensor[1] = new PointF(irLEDcalibrationData[3].irSensor[1].X + adjustXDiff, irLEDcalibrationData[3].irSensor[1].Y);

                irLEDcalibrationData[4].middlePoint.X += adjustXDiff;
                irLEDcalibrationData[4].irSensor[0] = new PointF(irLEDcalibrationData[4].irSensor[0].X + adjustXDiff, irLEDcalibrationData[4].irSensor[0].Y);
                irLEDcalibrationData[4].irSensor[1] = new PointF(irLEDcalibrationData[4].irSensor[1].X + adjustXDiff, irLEDcalibrationData[4].irSensor[1].Y);
            }
            else
            {
                irLEDcalibrationData[3].middlePoint.X -= adjustXDiff;
                irLEDcalibrationData[3].irSensor[0] = new PointF(irLEDcalibrationData[3].irSensor[0].X - adjustXDiff, irLEDcalibrationData[3].irSensor[0].Y);
                irLEDcalibrationData[3].irSensor[1] = new PointF(irLEDcalibrationData[3].irSensor[1].X - adjustXDiff, irLEDcalibrationData[3].irSensor[1].Y);

                irLEDcalibrationData[4].middlePoint.X -= adjustXDiff;
                irLEDcalibrationData[4].irSensor[0] = new PointF(irLEDcalibrationData[4].irSensor[0].X - adjustXDiff, irLEDcalibrationData[4].irSensor[0].Y);
                irLEDcalibrationData[4].irSensor[1] = new PointF(irLEDcalibrationData[4].irSensor[1].X - adjustXDiff, irLEDcalibrationData[4].irSensor[1].Y);
            }
        }

        /// <summary>
        /// Moves each pair to a shared Y halfway between its two middle points, shifting the
        /// sensors by the same amount. Entry 5 is only read by other steps and is not touched here.
        /// </summary>
        public void normalizeYDiff(ref Dictionary<int, IRLEDCalibrationData> irLEDcalibrationData)
        {
            // Half of each pair's Y gap. Example: entry 1 at Y=100 and entry 2 at Y=140 gives 20.
            // The else branch then sets entry 1 to 120 and entry 2 to 120.
            float adjustYDiff = Math.Abs(irLEDcalibrationData[1].middlePoint.Y - irLEDcalibrationData[2].middlePoint.Y) / 2;
            float adjustYDiffSecond = Math.Abs(irLEDcalibrationData[3].middlePoint.Y - irLEDcalibrationData[4].middlePoint.Y) / 2;


            // Whichever entry of the pair has the larger Y is moved down, and the other is moved
            // up by the same amount.
            if (irLEDcalibrationData[1].middlePoint.Y > irLEDcalibrationData[2].middlePoint.Y)
            {
                irLEDcalibrationData[1].middlePoint.Y -= adjustYDiff;
                irLEDcalibrationData[1].irSensor[0] = new PointF(irLEDcalibrationData[1].irSensor[0].X, irLEDcalibrationData[1].irSensor[0].Y - adjustYDiff);
                irLEDcalibrationData[1].irSensor[1] = new PointF(irLEDcalibrationData[1].irSensor[1].X, irLEDcalibrationData[1].irSensor[1].Y - adjustYDiff);

                irLEDcalibrationData[2].middlePoint.Y += adjustYDiff;
                irLEDcalibrationData[2].irSensor[0] = new PointF(irLEDcalibrationData[2].irSensor[0].X, irLEDcalibrationData[2].irSensor[0].Y + adjustYDiff);
                irLEDcalibrationData[2].irSensor[1] = new PointF(irLEDcalibrationData[2].irSensor[1].X, irLEDcalibrationData[2].irSensor[1].Y + adjustYDiff);

            }
            else
            {
                irLEDcalibrationData[1].middlePoint.Y += adjustYDiff;
                irLEDcalibrationData[1].irSensor[0] = new PointF(irLEDcalibrationData[1].irSensor[0].X, irLEDcalibrationData[1].irSensor[0].Y + adjustYDiff);
                irLEDcalibrationData[1].irSensor[1] = new PointF(irLEDcalibrationData[1].irSensor[1].X, irLEDcalibrationData[1].irSensor[1].Y + adjustYDiff);

                irLEDcalibrationData[2].middlePoint.Y -= adjustYDiff;
                irLEDcalibrationData[2].irSensor[0] = new PointF(irLEDcalibrationData[2].irSensor[0].X, irLEDcalibrationData[2].irSensor[0].Y - adjustYDiff);
                irLEDcalibrationData[2].irSensor[1] = new PointF(irLEDcalibrationData[2].irSensor[1].X, irLEDcalibrationData[2].irSensor[1].Y - adjustYDiff);
            }


            // The same levelling for entries 3 and 4, using their own half-gap.
            if (irLEDcalibrationData[3].middlePoint.Y > irLEDcalibrationData[4].middlePoint.Y)
            {
                irLEDcalibrationData[3].middlePoint.Y -= adjustYDiffSecond;
                irLEDcalibrationData[3].irSensor[0] = new PointF(irLEDcalibrationData[3].irSensor[0].X, irLEDcalibrationData[3].irSensor[0].Y - adjustYDiffSecond);
                irLEDcalibrationData[3].irSensor[1] = new PointF(irLEDcalibrationData[3].irSensor[1].X, irLEDcalibrationData[3].irSensor[1].Y - adjustYDiffSecond);

                irLEDcalibrationData[4].middlePoint.Y += adjustYDiffSecond;
                irLEDcalibrationData[4].irSensor[0] = new PointF(irLEDcalibrationData[4].irSensor[0].X, irLEDcalibrationData[4].irSensor[0].Y + adjustYDiffSecond);
                irLEDcalibrationData[4].irSensor[1] = new PointF(irLEDcalibrationData[4].irSensor[1].X, irLEDcalibrationData[4].irSensor[1].Y + adjustYDiffSecond);

            }
            else
            {
                irLEDcalibrationData[3].middlePoint.Y += adjustYDiffSecond;
                irLEDcalibrationData[3].irSensor[0] = new PointF(irLEDcalibrationData[3].irSensor[0].X, irLEDcalibrationData[3].irSensor[0].Y + adjustYDiffSecond);
                irLEDcalibrationData[3].irSensor[1] = new PointF(irLEDcalibrationData[3].irSensor[1].X, irLEDcalibrationData[3].irSensor[1].Y + adjustYDiffSecond);

                irLEDcalibrationData[4].middlePoint.Y -= adjustYDiffSecond;
                irLEDcalibrationData[4].irSensor[0] = new PointF(irLEDcalibrationData[4].irSensor[0].X, irLEDcalibrationData[4].irSensor[0].Y - adjustYDiffSecond);
                irLEDcalibrationData[4].irSensor[1] = new PointF(irLEDcalibrationData[4].irSensor[1].X, irLEDcalibrationData[4].irSensor[1].Y - adjustYDiffSecond);
            }
        }

        /// <summary>
        /// Entry 5 is the reference and is left unchanged. Entries 1 to 4 are pushed or pulled
        /// relative to entry 5's middle point, and afterwards their distance is recomputed.
        /// </summary>
        public void normalizeDistances(ref Dictionary<int, IRLEDCalibrationData> irLEDcalibrationData)
        {

            for (int i = 1; i <= 4; i++)
            {
                // Positive when entry i's sensor pair is closer together than entry 5's, and
                // negative when it is wider apart.
                float adjustDistance = irLEDcalibrationData[5].distance - irLEDcalibrationData[i].distance;

                // Entry 5's data is passed as the anchor, and the dictionary is updated in place.
                adjustDistanceForCalibrationPoint(i, irLEDcalibrationData[5], adjustDistance, ref irLEDcalibrationData);
            }
        }

        /// <summary>
        /// The parameter named middlePoint is the whole reference entry. Only its middlePoint field
        /// is used, as the fixed point for extendDistanceForPoint.
        /// </summary>
        private void adjustDistanceForCalibrationPoint(int index, IRLEDCalibrationData middlePoint, float adjustDistance, ref Dictionary<int, IRLEDCalibrationData> defaultCalibration)
        {
            // The entry's middle point and both of its sensors are moved by the same
            // adjustDistance relative to the anchor.
            defaultCalibration[index].middlePoint = MathHelper.extendDistanceForPoint(middlePoint.middlePoint, defaultCalibration[index].middlePoint, adjustDistance);

            defaultCalibration[index].irSensor[0] = MathHelper.extendDistanceForPoint(middlePoint.middlePoint, defaultCalibration[index].irSensor[0], adjustDistance);
            defaultCalibration[index].irSensor[1] = MathHelper.extendDistanceForPoint(middlePoint.middlePoint, defaultCalibration[index].irSensor[1], adjustDistance);

            // Recomputed from the moved sensors and not set to the target, so it holds whatever
            // gap extendDistanceForPoint produced.
            defaultCalibration[index].distance = MathHelper.calcDistance(defaultCalibration[index].irSensor[0], defaultCalibration[index].irSensor[1]);
        }

        /// <summary>
        /// Unlike normalizeDistances, moves the points only along X. irSensor[0] moves by +adjust/2
        /// and irSensor[1] by -adjust/2, and Y is left as it is.
        /// </summary>
        public void normalizeDistance(float distance, ref IRLEDCalibrationData irLEDcalibrationData)
        {
            // Example: target 100 and current 80 give adjust=20, so irSensor[0].X moves +10 and
            // irSensor[1].X moves -10.
            float adjustDistance = distance - irLEDcalibrationData.distance;

            irLEDcalibrationData.irSensor[0] = new PointF(irLEDcalibrationData.irSensor[0].X + adjustDistance/2, irLEDcalibrationData.irSensor[0].Y);
            irLEDcalibrationData.irSensor[1] = new PointF(irLEDcalibrationData.irSensor[1].X - adjustDistance / 2, irLEDcalibrationData.irSensor[1].Y);

            // The final distance is measured from the new points, not copied from the target
            // value.
            irLEDcalibrationData.distance = MathHelper.calcDistance(irLEDcalibrationData.irSensor[0], irLEDcalibrationData.irSensor[1]);
        }

        /// <summary>
        /// Translates every entry, including entry 5, by the same offset. The dictionary values are
        /// changed through their references, so the caller sees the moved points without anything
        /// being reassigned.
        /// </summary>
        public void moveCalibrationData(float offsetX, float offsetY, ref Dictionary<int, IRLEDCalibrationData> calibrationData)
        {
            foreach (var item in calibrationData)
            {
                // Changing middlePoint through item.Value only compiles because the stored entries
                // are reference types. Each PointF in irSensor is replaced rather than edited.
                item.Value.middlePoint.X += offsetX;
                item.Value.middlePoint.Y += offsetY;

                for (int i = 0; i < item.Value.irSensor.Count; i++)
                {                    
                    item.Value.irSensor[i] = new PointF(item.Value.irSensor[i].X + offsetX, item.Value.irSensor[i].Y + offsetY);
                }
            }
        }

        /// <summary>
        /// The same translation as moveCalibrationData, applied to a single entry.
        /// </summary>
        public void moveCalibrationDataItem(float offsetX, float offsetY, ref IRLEDCalibrationData item)
        {
            item.middlePoint.X += offsetX;
            item.middlePoint.Y += offsetY;

            for (int i = 0; i < item.irSensor.Count; i++)
            {
                item.irSensor[i] = new PointF(item.irSensor[i].X + offsetX, item.irSensor[i].Y + offsetY);
            }
        }

        /// <summary>
        /// Spreads entries 1 to 4 apart like the corners of a rectangle. Entry 1 moves to lower X
        /// and lower Y, entry 2 to higher X and lower Y, entry 3 to lower X and higher Y, and entry
        /// 4 to higher X and higher Y. Entry 5 is not moved.
        /// </summary>
        public void scaleCalibrationData(float heightScale, float widthScale, ref Dictionary<int, IRLEDCalibrationData> calibrationData)
        {
            // Halved because each corner moves by half the amount. Example: widthScale=100 and
            // heightScale=40 move each corner 50 in X and 20 in Y, so entries 1 and 2 end up 100
            // further apart.
            heightScale /= 2;
            widthScale /= 2;

            // The result is stored back under the same key. scaleHelp returns the object it was
            // given, after modifying it.
            calibrationData[1] = scaleHelp(calibrationData[1], false, false, heightScale, widthScale);
            calibrationData[2] = scaleHelp(calibrationData[2], true, false, heightScale, widthScale);
            calibrationData[3] = scaleHelp(calibrationData[3], false, true, heightScale, widthScale);
            calibrationData[4] = scaleHelp(calibrationData[4], true, true, heightScale, widthScale);
        }

        /// <summary>
        /// xPos and yPos choose the direction for each axis: true adds the scale and false
        /// subtracts it. The middle point and every sensor point get the same shift.
        /// </summary>
        private IRLEDCalibrationData scaleHelp(IRLEDCalibrationData scaleItem, bool xPos, bool yPos, float heightScale, float widthScale)
        {
            scaleItem.middlePoint.X = xPos ? scaleItem.middlePoint.X + widthScale : scaleItem.middlePoint.X - widthScale;
            scaleItem.middlePoint.Y = yPos ? scaleItem.middlePoint.Y + heightScale : scaleItem.middlePoint.Y - heightScale;

            for (int i = 0; i < scaleItem.irSensor.Count; i++)
            {
                scaleItem.irSensor[i] = new PointF(xPos ? scaleItem.irSensor[i].X + widthScale : scaleItem.irSensor[i].X - widthScale,
                                                    yPos ? scaleItem.irSensor[i].Y + heightScale : scaleItem.irSensor[i].Y - heightScale);
            }
            return scaleItem;
        }
    }
}
