/*
 * Turns raw Wiimote IR sensor readings of a two-LED target into percentX/percentY values on an
 * Axis, using a five-entry calibration in which entries 1 to 4 frame the area and entry 5 is the
 * middle reference. detect2LEDIRPattern is the entry point. It may first rebuild a lost LED from
 * lastWorkingState, then passes the frame through badLEDmode, which buffers frames and fills short
 * dropouts. It then stretches, scales, rotates and shifts the calibration to match the live LED
 * pair before reading off percentages. The last result and the last solved sensor array are kept
 * in fields, so one instance must see the frames in order.
 */
using CloneExtensions;
using ClassLibraryPlugin;
using GenericComponents;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WiimoteLib;

namespace SpecificComponents.Detect
{
    public class DetectAxisIRDetection
    {

        private DetectAxisIRCalibrationDefaultKonfigurator detectAxisIRCalibrationDefaultKonfigurator;
        private DetectAxisIRCalibrationCalculations detectAxisIRCalibrationCalculations;

        private DetectAxisIRPreview detectAxisIRPreview;

        /// <summary>
        /// Source of the less-bright-LED settings, which badLEDmode reads again on every call.
        /// </summary>
        private CommonKonfigurator commonKonfigurator;

        /// <summary>
        /// Wires the configurators obtained through getInstance and a new calculations object; only
        /// the preview comes from the caller.
        /// </summary>
        public static DetectAxisIRDetection create(DetectAxisIRPreview detectAxisIRPreview)
        {
            return new DetectAxisIRDetection(DetectAxisIRCalibrationDefaultKonfigurator.getInstance(), DetectAxisIRCalibrationCalculations.create(), detectAxisIRPreview, CommonKonfigurator.getInstance());
        }

        /// <summary>
        /// Last computed result; every early return in detect2LEDIRPattern copies its
        /// percentX/percentY, so an unsolvable frame keeps the previous position.
        /// </summary>
        private Axis oldTwoLEDAxis = new Axis(0, "2 LED system target", null, null);

        private DetectAxisIRDetection(DetectAxisIRCalibrationDefaultKonfigurator detectAxisIRCalibrationDefaultKonfigurator, DetectAxisIRCalibrationCalculations detectAxisIRCalibrationCalculations, DetectAxisIRPreview detectAxisIRPreview, CommonKonfigurator commonKonfigurator)
        {
            this.detectAxisIRCalibrationDefaultKonfigurator = detectAxisIRCalibrationDefaultKonfigurator;
            this.detectAxisIRCalibrationCalculations = detectAxisIRCalibrationCalculations;
            this.detectAxisIRPreview = detectAxisIRPreview;
            this.commonKonfigurator = commonKonfigurator;
        }




        /// <summary>
        /// Moves entry index's middle point and both sensors by adjustDistance relative to
        /// middlePoint via extendDistanceForPoint, then recomputes distance from the moved sensors
        /// so it stays consistent with irSensor; the entry is changed in place, and a missing key
        /// throws.
        /// </summary>
        public void adjustDistanceForCalibrationPoint(int index, PointF middlePoint, float adjustDistance, ref Dictionary<int, IRLEDCalibrationData> defaultCalibration)
        {
            defaultCalibration[index].middlePoint = MathHelper.extendDistanceForPoint(middlePoint, defaultCalibration[index].middlePoint, adjustDistance);
            defaultCalibration[index].irSensor[0] = MathHelper.extendDistanceForPoint(middlePoint, defaultCalibration[index].irSensor[0], adjustDistance);
            defaultCalibration[index].irSensor[1] = MathHelper.extendDistanceForPoint(middlePoint, defaultCalibration[index].irSensor[1], adjustDistance);
            defaultCalibration[index].distance = MathHelper.calcDistance(defaultCalibration[index].irSensor[0], defaultCalibration[index].irSensor[1]);
        }

        /// <summary>
        /// Same adjustment for a single entry, taking the reference point from
        /// middlePoint.middlePoint.
        /// </summary>
        public void adjustDistanceForCalibrationPoint(IRLEDCalibrationData middlePoint, float adjustDistance, ref IRLEDCalibrationData defaultCalibration)
        {
            defaultCalibration.middlePoint = MathHelper.extendDistanceForPoint(middlePoint.middlePoint, defaultCalibration.middlePoint, adjustDistance);
            defaultCalibration.irSensor[0] = MathHelper.extendDistanceForPoint(middlePoint.middlePoint, defaultCalibration.irSensor[0], adjustDistance);
            defaultCalibration.irSensor[1] = MathHelper.extendDistanceForPoint(middlePoint.middlePoint, defaultCalibration.irSensor[1], adjustDistance);
            defaultCalibration.distance = MathHelper.calcDistance(defaultCalibration.irSensor[0], defaultCalibration.irSensor[1]);
        }



        /// <summary>
        /// Accepts a shifted sensor pattern only when at least one found sensor lies in an edge
        /// band of X values.
        /// </summary>
        private bool checkValidLastWorking1LEDXYAdjustment(IRSensor[] sensorData)
        {
            for (int i = 0; i < sensorData.Length; i++)
            {
                if (sensorData[i].Found)
                {
                    // A found sensor qualifies with X at most 100 or at least 923 and Y from 0 up
                    // to but not including 768; no found sensor at all gives false.
                    if (sensorData[i].RawPosition.X <= 100 || sensorData[i].RawPosition.X >= 923)
                    {
                        if (sensorData[i].RawPosition.Y < 768 && sensorData[i].RawPosition.Y >= 0)
                        {
                            return true;
                        }

                    }

                }

            }
            return false;
        }

        /// <summary>
        /// Writes percentX/percentY into twoLEDAxis for one frame, or keeps the previous values
        /// when fewer than two points can be used. It may replace the sensors or the whole
        /// WiimoteState inside args, so the caller sees the frame that was actually evaluated.
        /// </summary>
        public void detect2LEDIRPattern(ref Axis twoLEDAxis, WiimoteChangedEventArgs args, Dictionary<int, IRLEDCalibrationData> calibrationOverride = null, float? lensScaleFactorOverride = null)
        {

            // One-LED recovery: only with exactly one found sensor, no calibration override and a
            // previous solved frame, the lost LED is rebuilt by moving the whole last pattern so
            // one of its points lands on the visible sensor.
            if (getAvailablePointCount(args.WiimoteState.IRState.IRSensors) == 1 && calibrationOverride == null && lastWorkingState != null)
            {

                IRSensor? lastFoundSensor = getFirstFoundIRSensor(args.WiimoteState.IRState.IRSensors);

                if (lastFoundSensor != null)
                {
                    IRSensor irSensorBrightest = lastFoundSensor.Value;

                    // Each found point of the last pattern is tried in turn as the visible one;
                    // every try starts from a fresh clone, and a later passing try overwrites an
                    // earlier one, so the last passing candidate wins.
                    for (int i = 0; i < lastWorkingState.Count(); i++)
                    {
                        if (lastWorkingState[i].Found)
                        {

                            IRSensor[] modifyIRSensor = lastWorkingState.GetClone();


                            // Calculate the difference between the proactive sensor and the last sensor
                            IRSensor lastSensor = lastWorkingState[i];

                            // Offset that carries this last-frame point onto the current one:
                            // current (600, 300) and last (550, 320) give adjustX 50 and adjustY
                            // -20, added to every found sensor of the clone.
                            float adjustX = irSensorBrightest.RawPosition.X - lastSensor.RawPosition.X;
                            float adjustY = irSensorBrightest.RawPosition.Y - lastSensor.RawPosition.Y;

                            adjustRawXYPositionForSensor(ref modifyIRSensor, adjustX, adjustY);

                            // If no try passes, the frame keeps its single point, and unless
                            // badLEDmode supplies a buffered frame with two or more points, the
                            // check below falls back to oldTwoLEDAxis.
                            if (checkValidLastWorking1LEDXYAdjustment(modifyIRSensor))
                            {
                                args.WiimoteState.IRState.IRSensors = modifyIRSensor;
                            }







                        }

                    }

                }




            }

            // badLEDmode may swap args.WiimoteState for an older buffered frame, so every later
            // read uses that frame.
            badLEDmode(ref args);

            if (getAvailablePointCount(args.WiimoteState.IRState.IRSensors) < 2)
            {
                twoLEDAxis.percentX = oldTwoLEDAxis.percentX;
                twoLEDAxis.percentY = oldTwoLEDAxis.percentY;
                return;
            }

            // The steps below change the entries of this dictionary in place.
            Dictionary<int, IRLEDCalibrationData> defaultCalibration = detectAxisIRCalibrationDefaultKonfigurator.getDefaultCalibrationData();
            float lensScaleFactor = detectAxisIRCalibrationDefaultKonfigurator.getDefaultLensScaleFactor();
            if (calibrationOverride != null)
            {
                defaultCalibration = calibrationOverride;
            }
            if (lensScaleFactorOverride.HasValue)
            {
                lensScaleFactor = lensScaleFactorOverride.Value;
            }


            // Stretches entries 1 and 2 (and 3 and 4) apart on X and entries 1 and 3 (and 2 and 4)
            // apart on Y, so the calibration spans the full percentage range plus the game offset
            // instead of only the calibration targets.
            sizeToCornerX(1, 2, ref defaultCalibration);
            sizeToCornerX(3, 4, ref defaultCalibration);

            sizeToCornerY(1, 3, ref defaultCalibration);
            sizeToCornerY(2, 4, ref defaultCalibration);


            IRLEDCalibrationData actualMiddlePointIRLEDCalibrationData = createActualDataFromWiiMoteArgs(args);

            if (actualMiddlePointIRLEDCalibrationData.irSensor.Count < 2)
            {
                twoLEDAxis.percentX = oldTwoLEDAxis.percentX;
                twoLEDAxis.percentY = oldTwoLEDAxis.percentY;
                return;
            }

            // olderMiddlePoint keeps entry 5 as it was before any rotation, for the final shift
            // back; olderMovePoint is the pivot of the first rotation.
            PointF olderMiddlePoint = new PointF(defaultCalibration[5].middlePoint.X, defaultCalibration[5].middlePoint.Y);
            PointF olderMovePoint = defaultCalibration[5].middlePoint;


            PointF calibrationPointMiddleStart = new PointF(512, 384);



            // Positive when the live LEDs are further apart than at calibration. Example: live
            // distance 220, stored 200, lensScaleFactor 1.5: entries 1 to 4 each get an extension
            // of 30 relative to (512, 384), so the grid grows or shrinks with the apparent target
            // size.
            var distanceDifference = actualMiddlePointIRLEDCalibrationData.distance - defaultCalibration[5].distance;

            adjustDistanceForCalibrationPoint(1, calibrationPointMiddleStart, distanceDifference * lensScaleFactor, ref defaultCalibration);
            adjustDistanceForCalibrationPoint(2, calibrationPointMiddleStart, distanceDifference * lensScaleFactor, ref defaultCalibration);
            adjustDistanceForCalibrationPoint(3, calibrationPointMiddleStart, distanceDifference * lensScaleFactor, ref defaultCalibration);
            adjustDistanceForCalibrationPoint(4, calibrationPointMiddleStart, distanceDifference * lensScaleFactor, ref defaultCalibration);




            // Roll estimate: a point half the LED distance left of the live middle, on a
            // horizontal line, is compared with live sensor 0. Both are moved 10 along their line
            // to the middle and then by the difference of their distances, in opposite directions;
            // only their directions from the middle matter for the angles below.
            PointF calculatedMiddleLeftPoint = new PointF(actualMiddlePointIRLEDCalibrationData.middlePoint.X - actualMiddlePointIRLEDCalibrationData.distance / 2, actualMiddlePointIRLEDCalibrationData.middlePoint.Y);
            calculatedMiddleLeftPoint = MathHelper.extendDistanceForPoint(actualMiddlePointIRLEDCalibrationData.middlePoint, calculatedMiddleLeftPoint, 10);

            PointF calculatedSensorMiddleLeftPoint = MathHelper.extendDistanceForPoint(actualMiddlePointIRLEDCalibrationData.middlePoint, actualMiddlePointIRLEDCalibrationData.irSensor[0], 10);

            var cmlpd = MathHelper.calcDistance(calculatedMiddleLeftPoint, actualMiddlePointIRLEDCalibrationData.middlePoint);
            var csmlpd = MathHelper.calcDistance(calculatedSensorMiddleLeftPoint, actualMiddlePointIRLEDCalibrationData.middlePoint);

            calculatedMiddleLeftPoint = MathHelper.extendDistanceForPoint(actualMiddlePointIRLEDCalibrationData.middlePoint, calculatedMiddleLeftPoint, cmlpd - csmlpd);
            calculatedSensorMiddleLeftPoint = MathHelper.extendDistanceForPoint(actualMiddlePointIRLEDCalibrationData.middlePoint, calculatedSensorMiddleLeftPoint, csmlpd - cmlpd);


            // Any infinite coordinate in either reference point ends the frame with the previous
            // axis values instead of passing infinities into the rotation.
            if (float.IsInfinity(calculatedMiddleLeftPoint.X) || float.IsInfinity(calculatedMiddleLeftPoint.X))
            {
                twoLEDAxis.percentX = oldTwoLEDAxis.percentX;
                twoLEDAxis.percentY = oldTwoLEDAxis.percentY;
                return;


            }

            if (float.IsInfinity(calculatedMiddleLeftPoint.Y) || float.IsInfinity(calculatedMiddleLeftPoint.Y))
            {
                twoLEDAxis.percentX = oldTwoLEDAxis.percentX;
                twoLEDAxis.percentY = oldTwoLEDAxis.percentY;
                return;
            }

            if (float.IsInfinity(calculatedSensorMiddleLeftPoint.X) || float.IsInfinity(calculatedSensorMiddleLeftPoint.X))
            {
                twoLEDAxis.percentX = oldTwoLEDAxis.percentX;
                twoLEDAxis.percentY = oldTwoLEDAxis.percentY;
                return;
            }

            if (float.IsInfinity(calculatedSensorMiddleLeftPoint.Y) || float.IsInfinity(calculatedSensorMiddleLeftPoint.Y))
            {
                twoLEDAxis.percentX = oldTwoLEDAxis.percentX;
                twoLEDAxis.percentY = oldTwoLEDAxis.percentY;
                return;
            }


            var angle1 = MathHelper.CalcAngle(calculatedMiddleLeftPoint, actualMiddlePointIRLEDCalibrationData.middlePoint);
            var angle2 = MathHelper.CalcAngle(calculatedSensorMiddleLeftPoint, actualMiddlePointIRLEDCalibrationData.middlePoint);

            // d1, the normalized difference between the two directions, is the rotation applied
            // below to the live pair and to the calibration.
            var d1 = MathHelper.getAngleDifference(angle2, angle1);
            var d2 = MathHelper.getAngleDifference(angle1, angle2);


            d1 = MathHelper.normalizeAngle(d1);
            d2 = MathHelper.normalizeAngle(d2);


            // The live pair and its middle point turn about (512, 384).
            actualMiddlePointIRLEDCalibrationData.irSensor[0] = MathHelper.RotatePoint(actualMiddlePointIRLEDCalibrationData.irSensor[0], calibrationPointMiddleStart, d1);
            actualMiddlePointIRLEDCalibrationData.irSensor[1] = MathHelper.RotatePoint(actualMiddlePointIRLEDCalibrationData.irSensor[1], calibrationPointMiddleStart, d1);
            actualMiddlePointIRLEDCalibrationData.middlePoint = MathHelper.RotatePoint(actualMiddlePointIRLEDCalibrationData.middlePoint, calibrationPointMiddleStart, d1);

            // All five calibration entries turn by the same d1 about entry 5's middle, keeping
            // pattern and calibration in one frame.
            for (int i = 1; i <= 5; i++)
            {
                defaultCalibration[i].irSensor[0] = MathHelper.RotatePoint(defaultCalibration[i].irSensor[0], olderMovePoint, d1);
                defaultCalibration[i].irSensor[1] = MathHelper.RotatePoint(defaultCalibration[i].irSensor[1], olderMovePoint, d1);
                defaultCalibration[i].middlePoint = MathHelper.RotatePoint(defaultCalibration[i].middlePoint, olderMovePoint, d1);
            }


            olderMovePoint = defaultCalibration[5].middlePoint;






            // Second pass on the calibration alone: the same horizontal-versus-sensor-0 angle is
            // measured on entry 5, this time with the reference point right of the middle, and
            // entries 1 to 4 turn by it about entry 5 while entry 5 stays put.
            PointF calculatedMiddleDultaPoint = new PointF(defaultCalibration[5].middlePoint.X + defaultCalibration[5].distance / 2, defaultCalibration[5].middlePoint.Y);
            calculatedMiddleDultaPoint = MathHelper.extendDistanceForPoint(defaultCalibration[5].middlePoint, calculatedMiddleDultaPoint, 10);

            PointF calculatedSensorMiddleDeltaPoint = MathHelper.extendDistanceForPoint(defaultCalibration[5].middlePoint, defaultCalibration[5].irSensor[0], 10);

            var cmdpd = MathHelper.calcDistance(calculatedMiddleDultaPoint, defaultCalibration[5].middlePoint);
            var csmdpd = MathHelper.calcDistance(calculatedSensorMiddleDeltaPoint, defaultCalibration[5].middlePoint);

            calculatedMiddleDultaPoint = MathHelper.extendDistanceForPoint(defaultCalibration[5].middlePoint, calculatedMiddleDultaPoint, cmdpd - csmdpd);
            calculatedSensorMiddleDeltaPoint = MathHelper.extendDistanceForPoint(defaultCalibration[5].middlePoint, calculatedSensorMiddleDeltaPoint, csmdpd - cmdpd);
          
            var angle1d = MathHelper.CalcAngle(calculatedMiddleDultaPoint, defaultCalibration[5].middlePoint);
            var angle2d = MathHelper.CalcAngle(calculatedSensorMiddleDeltaPoint, defaultCalibration[5].middlePoint);

            var d1d = MathHelper.getAngleDifference(angle2d, angle1d);

            d1d = MathHelper.normalizeAngle(d1d);
          
            for (int i = 1; i <= 4; i++)
            {
                defaultCalibration[i].irSensor[0] = MathHelper.RotatePoint(defaultCalibration[i].irSensor[0], olderMovePoint, d1d);
                defaultCalibration[i].irSensor[1] = MathHelper.RotatePoint(defaultCalibration[i].irSensor[1], olderMovePoint, d1d);
                defaultCalibration[i].middlePoint = MathHelper.RotatePoint(defaultCalibration[i].middlePoint, olderMovePoint, d1d);
            }



            // Moves calibration and live data by the same delta so entry 5's middle returns to
            // where it started; relative positions are kept, and the step is skipped when entry 5
            // did not move.
            var deltaX = olderMiddlePoint.X - defaultCalibration[5].middlePoint.X;
            var deltaY = olderMiddlePoint.Y - defaultCalibration[5].middlePoint.Y;
            if (deltaY != 0 || deltaX != 0)
            {
                detectAxisIRCalibrationCalculations.moveCalibrationData(deltaX, deltaY, ref defaultCalibration);
                detectAxisIRCalibrationCalculations.moveCalibrationDataItem(deltaX, deltaY, ref actualMiddlePointIRLEDCalibrationData);
            }



            float gameDisplayCalibrationFactorY = (100 / (defaultCalibration[3].middlePoint.Y - defaultCalibration[1].middlePoint.Y));



            PointF point = actualMiddlePointIRLEDCalibrationData.middlePoint;

            PointF calibrationPoint1 = defaultCalibration[1].middlePoint;
            float xFaktorAdjustXOffset = 0;
            float xStartAdjustOffset = 0;



            // percentX runs from 100 at entry 1's X to 0 at entry 2's X: entry 1 at 200, entry 2
            // at 800 and live X 350 give 100 - (100 / 600) * 150 = 75; the two zero offsets leave
            // this unchanged, and results outside 0 to 100 are not clamped.
            twoLEDAxis.percentX = 100 - (100 / ((defaultCalibration[2].middlePoint.X + xFaktorAdjustXOffset) - (calibrationPoint1.X + xStartAdjustOffset))) * (point.X - (calibrationPoint1.X + xStartAdjustOffset));


            PointF calibrationPointY = defaultCalibration[1].middlePoint;

            PointF calibrationPointY1 = defaultCalibration[2].middlePoint;
            PointF calibrationPointY2 = defaultCalibration[3].middlePoint;
            PointF calibrationPointY3 = defaultCalibration[4].middlePoint;





            // percentY uses entries 1 and 3 the same way: entry 1 Y 100, entry 3 Y 500 and live Y
            // 300 give 100 - 0.25 * 200 = 50; equal Y values divide by zero and give infinity or
            // NaN.
            twoLEDAxis.percentY = 100 - ((100 / (calibrationPointY2.Y - calibrationPointY.Y)) * (point.Y - calibrationPointY.Y));

            oldTwoLEDAxis = twoLEDAxis;

            // Stored as a clone, so the next one-LED recovery shifts its own array rather than the
            // args array.
            lastWorkingState = args.WiimoteState.IRState.IRSensors.GetClone();

        }



        /// <summary>
        /// Stretches the pair firstIndex/secondIndex on Y so their middles sit at the outer ends of
        /// the percentage range. The measured pixel gap is turned into pixels per percent using the
        /// CalibrationConst targets. The first entry moves by its remaining percent less the bottom
        /// offset, the second by its target percent plus the top offset, and the middle point and
        /// both sensors move together.
        /// </summary>
        private void sizeToCornerY(int firstIndex, int secondIndex, ref Dictionary<int, IRLEDCalibrationData> defaultCalibration)
        {


            IRLEDOffsetData winScreenOffset = detectAxisIRCalibrationDefaultKonfigurator.getDefaultGameOffset();

            // Simplifies to first target Y minus second target Y, the percent span between the two
            // calibration targets; equal targets make the division below infinite or NaN.
            float target1to4XOffset = 100 - (100 - CalibrationConst.calibrationTargetsPercent[firstIndex].Y + CalibrationConst.calibrationTargetsPercent[secondIndex].Y);

            float calcDiff1to4Y = defaultCalibration[secondIndex].middlePoint.Y - defaultCalibration[firstIndex].middlePoint.Y;

            // Example: targets 90 and 10 give a span of 80, and a measured gap of 400 gives 500
            // pixels per 100 percent, i.e. 5 per percent; with zero offsets the first entry moves
            // 5 * 10 = 50 down and the second 5 * 10 = 50 up, widening the gap to 500.
            float target1to4YPercentDiff = calcDiff1to4Y / target1to4XOffset * 100;

            float calc1yOffset = (target1to4YPercentDiff / 100) * (100 - CalibrationConst.calibrationTargetsPercent[firstIndex].Y - winScreenOffset.bottom);

            defaultCalibration[firstIndex].middlePoint.Y -= calc1yOffset;
            defaultCalibration[firstIndex].irSensor[0] = new PointF(defaultCalibration[firstIndex].irSensor[0].X, defaultCalibration[firstIndex].irSensor[0].Y - calc1yOffset);
            defaultCalibration[firstIndex].irSensor[1] = new PointF(defaultCalibration[firstIndex].irSensor[1].X, defaultCalibration[firstIndex].irSensor[1].Y - calc1yOffset);

            float calc4yOffset = (target1to4YPercentDiff / 100) * (CalibrationConst.calibrationTargetsPercent[secondIndex].Y + winScreenOffset.top);

            defaultCalibration[secondIndex].middlePoint.Y += calc4yOffset;
            defaultCalibration[secondIndex].irSensor[0] = new PointF(defaultCalibration[secondIndex].irSensor[0].X, defaultCalibration[secondIndex].irSensor[0].Y + calc4yOffset);
            defaultCalibration[secondIndex].irSensor[1] = new PointF(defaultCalibration[secondIndex].irSensor[1].X, defaultCalibration[secondIndex].irSensor[1].Y + calc4yOffset);

        }

        /// <summary>
        /// Same procedure as sizeToCornerY on X, with the right offset reducing the first entry's
        /// shift and the left offset added to the second's.
        /// </summary>
        private void sizeToCornerX(int firstIndex, int secondIndex, ref Dictionary<int, IRLEDCalibrationData> defaultCalibration)
        {


            //Window Screen Pixel Offset
            IRLEDOffsetData winScreenOffset = detectAxisIRCalibrationDefaultKonfigurator.getDefaultGameOffset();


            float target1to4XOffset = 100 - (100 - CalibrationConst.calibrationTargetsPercent[firstIndex].X + CalibrationConst.calibrationTargetsPercent[secondIndex].X);

            float calcDiff1to4X = defaultCalibration[secondIndex].middlePoint.X - defaultCalibration[firstIndex].middlePoint.X;

            float target1to4XPercentDiff = calcDiff1to4X / target1to4XOffset * 100;




            float calc1xOffset = (target1to4XPercentDiff / 100) * (100 - CalibrationConst.calibrationTargetsPercent[firstIndex].X - winScreenOffset.right);

            defaultCalibration[firstIndex].middlePoint.X -= calc1xOffset;
            defaultCalibration[firstIndex].irSensor[0] = new PointF(defaultCalibration[firstIndex].irSensor[0].X - calc1xOffset, defaultCalibration[firstIndex].irSensor[0].Y);
            defaultCalibration[firstIndex].irSensor[1] = new PointF(defaultCalibration[firstIndex].irSensor[1].X - calc1xOffset, defaultCalibration[firstIndex].irSensor[1].Y);

            float calc4xOffset = (target1to4XPercentDiff / 100) * (CalibrationConst.calibrationTargetsPercent[secondIndex].X + winScreenOffset.left);

            defaultCalibration[secondIndex].middlePoint.X += calc4xOffset;
            defaultCalibration[secondIndex].irSensor[0] = new PointF(defaultCalibration[secondIndex].irSensor[0].X + calc4xOffset, defaultCalibration[secondIndex].irSensor[0].Y);
            defaultCalibration[secondIndex].irSensor[1] = new PointF(defaultCalibration[secondIndex].irSensor[1].X + calc4xOffset, defaultCalibration[secondIndex].irSensor[1].Y);

        }


        /// <summary>
        /// Builds the live pair from the found sensors: positions are collected, sortSensorsByX
        /// fills bigSmallSortIRSensor, and the first two sorted positions give distance and middle
        /// point. With fewer than two sorted entries it returns early, leaving irSensor with the
        /// unsorted positions and distance and middle point not set here.
        /// </summary>
        private IRLEDCalibrationData createActualDataFromWiiMoteArgs(WiimoteChangedEventArgs args)
        {
            IRLEDCalibrationData irlEDCalibrationData = new IRLEDCalibrationData();
            foreach (IRSensor sensorBar in args.WiimoteState.IRState.IRSensors)
            {
                if (sensorBar.Found)
                {
                    irlEDCalibrationData.irSensor.Add(sensorBar.RawPosition);
                }
            }

            this.detectAxisIRCalibrationCalculations.sortSensorsByX(ref irlEDCalibrationData);

            if (irlEDCalibrationData.bigSmallSortIRSensor.Count < 2)
            {
                return irlEDCalibrationData;
            }

            irlEDCalibrationData.irSensor = irlEDCalibrationData.bigSmallSortIRSensor;
            irlEDCalibrationData.distance = MathHelper.calcDistance(irlEDCalibrationData.irSensor[0], irlEDCalibrationData.irSensor[1]);
            irlEDCalibrationData.middlePoint = MathHelper.calcMiddlePoint(irlEDCalibrationData.irSensor[0], irlEDCalibrationData.irSensor[1]);
            return irlEDCalibrationData.GetClone();

        }

        /// <summary>
        /// Shifts only found sensors, changing the struct elements in place through the array
        /// indexer.
        /// </summary>
        private void adjustRawXYPositionForSensor(ref IRSensor[] sensorData, float adjustX, float adjustY)
        {
            for (int i = 0; i < sensorData.Length; i++)
            {
                if (sensorData[i].Found)
                {
                    sensorData[i].RawPosition.X += adjustX;
                    sensorData[i].RawPosition.Y += adjustY;
                }
            }
        }

        /// <summary>
        /// Returns the index of the found sensor closest to irSensor, or -1 when none is found; -1
        /// also marks "no distance yet", and ties keep the earlier index.
        /// </summary>
        private int findNearByPointIndex(IRSensor[] sensorData, IRSensor irSensor)
        {
            float shortestDistance = -1;
            int shortestDistanceKey = -1;

            for (int i = 0; i < sensorData.Length; i++)
            {
                if (sensorData[i].Found)
                {
                    var distance = MathHelper.calcDistance(sensorData[i].RawPosition, irSensor.RawPosition);
                    if (shortestDistance == -1 || distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        shortestDistanceKey = i;
                    }
                }
            }
            return shortestDistanceKey;
        }

        /// <summary>
        /// Unfound slots anywhere in the array are skipped, so the count can be lower than the
        /// array length.
        /// </summary>
        private int getAvailablePointCount(IRSensor[] sensorData)
        {
            int pointCount = 0;
            for (int i = 0; i < sensorData.Length; i++)
            {

                if (sensorData[i].Found)
                {
                    pointCount += 1;
                }
            }
            return pointCount;

        }

        /// <summary>
        /// Null only when no sensor is found; otherwise the first found one in array order.
        /// </summary>
        private IRSensor? getFirstFoundIRSensor(IRSensor[] sensorData)
        {
            for (int i = 0; i < sensorData.Length; i++)
            {
                if (sensorData[i].Found)
                {
                    return sensorData[i];
                }
            }

            return null;
        }




        /// <summary>
        /// Sensors of the last solved frame; null until the first success, which keeps one-LED
        /// recovery off.
        /// </summary>
        private IRSensor[] lastWorkingState = null;


        /// <summary>
        /// Rolling buffer of cloned frames for badLEDmode, oldest at index 0.
        /// </summary>
        private List<WiimoteState> lessBrightLEDinterpolation = new List<WiimoteState>();
        /// <summary>
        /// When less-bright-LED mode is on, delays output through the buffer and patches short
        /// dropouts. Runs of frames with the same point count that are split by a short gap have
        /// the gap overwritten with the last frame before it. Once the buffer is full,
        /// args.WiimoteState becomes the oldest buffered frame that has any point. With the mode
        /// off, or while the buffer is filling, args is left as it came in.
        /// </summary>
        public void badLEDmode(ref WiimoteChangedEventArgs args)
        {


            WiimoteState possibleLesBrightLEDinterpolatedState = args.WiimoteState;

            if (commonKonfigurator.getLessBrightLEDModeEnabled() && commonKonfigurator.getLessBrightLEDModeBufferLength() > 0)
            {

                // Cloned so the buffered copy does not share the args state object.
                possibleLesBrightLEDinterpolatedState = args.WiimoteState.GetClone();

                lessBrightLEDinterpolation.Add(possibleLesBrightLEDinterpolatedState);




                int sameAmountPointCount = 0;
                int sameAmountPointCount_sameLEDPointUnavaible = 0;
                int foundLocation = 0;

                // Runs once the buffer holds at least bufferLength - 1 frames; frames are removed
                // from the front until only the newest bufferLength remain, which also handles a
                // lowered setting.
                if (commonKonfigurator.getLessBrightLEDModeBufferLength() - 1 <= lessBrightLEDinterpolation.Count)
                {
                    int countToRemove = lessBrightLEDinterpolation.Count - commonKonfigurator.getLessBrightLEDModeBufferLength();
                    if (countToRemove > 0)
                    {

                        while (countToRemove > 0)
                        {
                            lessBrightLEDinterpolation.RemoveAt(0);
                            countToRemove--;
                        }

                    }




                    // Point counts 4, 3, 2 and 1 are tried in that order, but the pointCount > 1
                    // test means a count of 1 never matches, so single-point frames never seed a
                    // fill.
                    foreach (int i in System.Linq.Enumerable.Reverse<int>(System.Linq.Enumerable.Range(1, 4)))
                    {
                        sameAmountPointCount = 0;
                        sameAmountPointCount_sameLEDPointUnavaible = 0;
                        foundLocation = 0;





                        foreach (var item in lessBrightLEDinterpolation.Select((value, index) => (value, index)))
                        {



                            WiimoteState state = item.value;
                            int index = item.index;

                            int pointCount = getAvailablePointCount(state.IRState.IRSensors);


                            // Scanning oldest to newest, matching frames extend the run and mark
                            // its last position in foundLocation; once a gap has been counted, the
                            // next match ends the scan with that gap pending.
                            if (pointCount == i && pointCount > 1)
                            {
                                if (sameAmountPointCount > 0 && sameAmountPointCount_sameLEDPointUnavaible > 0)
                                {
                                    break;
                                }
                                sameAmountPointCount++;
                                foundLocation = index;


                            }
                            else
                            {
                                // A non-matching frame counts as gap only after two or more
                                // matching frames; a gap longer than the merge distance setting
                                // cancels the run.
                                if (sameAmountPointCount > 1)
                                {
                                    sameAmountPointCount_sameLEDPointUnavaible++;
                                    if (sameAmountPointCount_sameLEDPointUnavaible > commonKonfigurator.getLessBrightLEDModeIRMergeDistance())
                                    {

                                        sameAmountPointCount = 0;
                                        sameAmountPointCount_sameLEDPointUnavaible = 0;
                                    }


                                }




                            }



                            // Reaching the newest frame clears the pending gap, so a dropout still
                            // running at the end of the buffer is not filled.
                            if (index == lessBrightLEDinterpolation.Count - 1)
                            {
                                foundLocation = 0;
                                sameAmountPointCount_sameLEDPointUnavaible = 0;
                            }




                        }

                        if (sameAmountPointCount > 0 && sameAmountPointCount_sameLEDPointUnavaible > 0)
                        {


                            // Example with counts [2, 2, 0, 2] and a merge distance of 1 or more:
                            // the run reaches foundLocation 1, index 2 is one gap, index 3 stops
                            // the scan, and index 2 is overwritten with the frame at index 1.
                            for (int holeIndex = foundLocation + 1; holeIndex <= foundLocation + sameAmountPointCount_sameLEDPointUnavaible; holeIndex++)
                            {
                                lessBrightLEDinterpolation[holeIndex] = lessBrightLEDinterpolation[foundLocation];

                            }

                        }
                    }
                }






                // Until the buffer is full, the current frame passes through unchanged.
                if (commonKonfigurator.getLessBrightLEDModeBufferLength() > lessBrightLEDinterpolation.Count)
                {
                    return;


                }


                int latestHasPointLocation = 0;

                foreach (var item in lessBrightLEDinterpolation.Select((value, index) => (value, index)))
                {



                    WiimoteState state = item.value;
                    int index = item.index;



                    int pointCount = getAvailablePointCount(state.IRState.IRSensors);


                    if (pointCount > 0)
                    {
                        latestHasPointLocation = index;


                        break;



                    }







                }

                // Output lags the live frame by as many as bufferLength - 1 frames; if no buffered
                // frame has a point, index 0 is used.
                args.WiimoteState = lessBrightLEDinterpolation.ElementAt(latestHasPointLocation);


            }

        }



    }
}
