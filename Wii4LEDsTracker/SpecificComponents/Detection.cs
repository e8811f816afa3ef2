/*
 * Turns each Wiimote report into button states, a nunchuk stick position and an aim position in
 * percent on the "4 LED system target" axis, by matching the IR camera dots against four reference
 * points learned in calibration. detect runs detectAxis and, outside a calibration snapshot,
 * detectButtons. detectAxis may delay and patch reports in less-bright-LED mode, gets a filtered
 * roll angle from wiiAngleToRotateAngle, then hands the dots to searchPattern. searchPattern
 * rotates the dots upright, classifies them by pairwise angles, drops implausible ones,
 * extrapolates missing points and writes the axis. lastAngle, percentX, percentY and
 * lastMessurePoints carry over between reports, and calibrationState 0 to 4 drives a guided setup
 * drawn into irImage.
 */
using ClassLibraryPlugin;
using GenericComponents;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using WiimoteLib;
using System.Linq;
using CloneExtensions;
using System.Diagnostics;
using PointF = WiimoteLib.PointF;
using Point = System.Drawing.Point;

namespace SpecificComponents
{
  /// <summary>
  /// Holds all tracking state for one device. The four measure-point slots are ordered by rotated
  /// camera position as calibrateDetectionAngles assigns them: index 0 has the smallest X, 1 the
  /// smallest Y, 2 the largest X and 3 the largest Y.
  /// </summary>
  public class Detection
  {
    /// <summary>
    /// Raised with true once a calibration run has stored its result and cleared
    /// takeCalibrationSnapshot.
    /// </summary>
    public delegate void DelegateTakeCalibrationSnapshotStatus(Boolean status);

    /// <summary>
    /// Receives a fresh bitmap copy of the IR preview together with the deviceId it belongs to.
    /// </summary>
    public delegate void DelegateWiiMoteIRGraphicUpdate(Image graphic, String deviceId);

    /// <summary>
    /// Percent of the measured LED span trimmed from each side in checkX1andX2 and checkY1andY2
    /// when not calibrating, which moves the 0 and full edges of the aim inward. They are loaded
    /// from the device's angle configuration and reloaded whenever it raises its change event.
    /// </summary>
    public float ratioLeftOffset = 0;
    public float ratioRightOffset = 0;
    public float ratioTopOffset = 0;
    public float ratioBottomOffset = 0;

    public Boolean showDebugInfos = false;
    public CommonKonfigurator commonKonfigurator;
    public AngleCalibrationKonfigurator angleCalibrationKonfigurator;

    /// <summary>
    /// Maximum difference in degrees between a measured dot-pair angle and a calibrated angle for
    /// the pair to count as a match in searchPattern. wiiAngleToRotateAngle also uses it as the
    /// size of a roll jump that may trigger a big step.
    /// </summary>
    public float angleTollerance = 6f;
    /// <summary>
    /// Split ratios used to extrapolate a missing point from two visible ones; they start from the
    /// DetectionDimensions constants, and the Y20 values are the complement of the Y80 values
    /// against full.
    /// </summary>
    public float ratioLeftTop = DetectionDimensions.leftRightRatio;
    public float ratioRightTop = DetectionDimensions.leftRightRatio;
    public float ratioLeftDown = DetectionDimensions.leftRightRatio;
    public float ratioRightDown = DetectionDimensions.leftRightRatio;
    public float ratioY80Left = DetectionDimensions.topBottomRatio;
    public float ratioY20Left = DetectionDimensions.full - DetectionDimensions.topBottomRatio;
    public float ratioY80Right = DetectionDimensions.topBottomRatio;
    public float ratioY20Right = DetectionDimensions.full - DetectionDimensions.topBottomRatio;
    /// <summary>
    /// Counts searchPattern calls since the last report that had no dots; it is reset to zero
    /// whenever no sensor is found.
    /// </summary>
    private int cyclesAfterNothing = 0;
    private Boolean takeCalibrationSnapshotMemory = false;
    private int adjustX = 0;
    private int adjustY = 0;
    private int nothingCyclesCount = 0;
    /// <summary>
    /// Reference pattern whose calibrateAngles lists drive matching in searchPattern; replaced by
    /// the konfigurator's defaults at construction, on every change event and after a successful
    /// angle calibration.
    /// </summary>
    public List<MessurePoint> calibrationMessurePoints = new List<MessurePoint>();
    private List<MessurePoint> MessurePoints = new List<MessurePoint>();
    /// <summary>
    /// Points from the last report in which more than one point was detected outside
    /// two-middle-point mode. When only one dot is visible, searchPattern shifts these by that
    /// dot's movement to keep estimating the aim.
    /// </summary>
    private List<MessurePoint> lastMessurePoints = new List<MessurePoint>();
    private string filePath = AppDomain.CurrentDomain.BaseDirectory + "/";
    /// <summary>
    /// Recent in-range aim positions, trimmed from the front once it holds more than 20 entries.
    /// </summary>
    private List<positionItem> positionItemBuffer = new List<positionItem>();
    public Image irImage;
    public Graphics IRGraphic;
    public float LastPercentX = 0;
    public float LastPercentY = 0;
    public float? percentY = null;
    public float? percentX = null;
    public float? lastTmpAngle = null;
    public float? lastAngle = null;
    /// <summary>
    /// The preview bitmap is the 1024 by 768 camera space divided by IrGraphicQualityFactor, so
    /// with the factor 2 it is 512 by 384, and camera coordinates are divided by the same factor
    /// when drawn.
    /// </summary>
    private float IrGraphicActualWidth = 1024;
    private float IrGraphicActualHeight = 768;
    private float IrGraphicDefaultWidth = 1024;
    private float IrGraphicDefaultHeight = 768;
    private float IrGraphicQualityFactor = 2;
    public string deviceId = "0";
    public Boolean takeCalibrationSnapshot
    {
      get { return takeCalibrationSnapshotMemory; }
      set { takeCalibrationSnapshotMemory = value; }
    }
    /// <summary>
    /// -1 means no guided step is active; 0 is the angle snapshot, 1 to 4 capture the left, right,
    /// top and bottom sight offsets in that order, each step advancing only on an accepted A or B
    /// press.
    /// </summary>
    public int calibrationState = -1;
    /// <summary>
    /// Ratio between the horizontal and vertical LED spans: the larger axis gets span-over-span and
    /// the other gets 1. aspectRatioX is used to rebuild the side points in two-middle-point mode.
    /// </summary>
    private float aspectRatioX = 2f;
    private float aspectRatioY = 1f;
    private positionItem oldPosition = new positionItem();
    /// <summary>
    /// Sliding window of cloned Wiimote states used by the less-bright-LED mode to fill short
    /// dropouts and to pick which state is tracked.
    /// </summary>
    private List<WiimoteLib.WiimoteState> lessBrightLEDinterpolation = new List<WiimoteLib.WiimoteState>();
    /// <summary>
    /// Smooths the raw accelerometer roll angle before wiiAngleToRotateAngle limits how fast
    /// lastAngle may follow it.
    /// </summary>
    private KalmanFilter kalle = new KalmanFilter();

    /// <summary>
    /// Sets up the half-size preview bitmap and its Graphics, then copies pattern, tolerance,
    /// aspect and offsets from this device's angle configuration. The wm argument is not used in
    /// the shown body.
    /// </summary>
    public Detection(string deviceId, Wiimote wm)
    {
      IrGraphicActualWidth = IrGraphicDefaultWidth / IrGraphicQualityFactor;
      IrGraphicActualHeight = IrGraphicDefaultHeight / IrGraphicQualityFactor;
      this.deviceId = deviceId;
      irImage = new Bitmap((int)IrGraphicActualWidth, (int)IrGraphicActualHeight, PixelFormat.Format32bppArgb);
      IRGraphic = Graphics.FromImage(this.irImage);
      commonKonfigurator = CommonKonfigurator.getInstance();
      this.angleCalibrationKonfigurator = AngleCalibrationKonfigurator.getInstance(deviceId);
      this.calibrationMessurePoints = angleCalibrationKonfigurator.getDefaultMessurePoints();
      this.angleTollerance = angleCalibrationKonfigurator.getAngleTollerance();
      this.aspectRatioX = angleCalibrationKonfigurator.getAspectRatioX();
      this.aspectRatioY = angleCalibrationKonfigurator.getAspectRatioY();
      this.ratioLeftOffset = angleCalibrationKonfigurator.getRatioLeftOffset();
      this.ratioRightOffset = angleCalibrationKonfigurator.getRatioRightOffset();
      this.ratioTopOffset = angleCalibrationKonfigurator.getRatioTopOffset();
      this.ratioBottomOffset = angleCalibrationKonfigurator.getRatioBottomOffset();
      // Keeps this object's copies in step with later configuration changes; the four offsets are
      // read back from the konfigurator rather than taken from the handler arguments.
      this.angleCalibrationKonfigurator.onAngleCalibrationChanged += delegate (List<MessurePoint> messurePoints, float angleTollerance, float aspectRatioX, float aspectRatioY)
      {
        this.aspectRatioX = aspectRatioX;
        this.aspectRatioY = aspectRatioY;
        this.calibrationMessurePoints = messurePoints;
        this.angleTollerance = angleTollerance;
        this.ratioLeftOffset = angleCalibrationKonfigurator.getRatioLeftOffset();
        this.ratioRightOffset = angleCalibrationKonfigurator.getRatioRightOffset();
        this.ratioTopOffset = angleCalibrationKonfigurator.getRatioTopOffset();
        this.ratioBottomOffset = angleCalibrationKonfigurator.getRatioBottomOffset();
      };
    }

    public event DelegateTakeCalibrationSnapshotStatus onCalibrationTakeSnapshotStatusChange;

    public event DelegateWiiMoteIRGraphicUpdate onWiiMoteIrGraphicUpdate;

    /// <summary>
    /// Edge latch for A and B during calibration: set when a press is accepted and cleared only
    /// once both buttons are released, so holding a button advances at most one step.
    /// </summary>
    private Boolean buttonFornExtCalibStepPressed = false;
    /// <summary>
    /// Counts reports since the preview image was last pushed to listeners; detectAxis resets it
    /// after each push.
    /// </summary>
    private int refresHLag = 0;
    /// <summary>
    /// True while wiiAngleToRotateAngle lets lastAngle jump straight to the new roll angle;
    /// detectAxis skips its 360-mode angle nudge while it is set.
    /// </summary>
    public Boolean lastAngleBigStep = false;
    /// <summary>
    /// Stopwatch ticks at which a roll deviation in one direction was first seen; a big step is
    /// allowed only after the deviation has lasted longer than the configured wait time.
    /// </summary>
    public long? angleCorrectionTimestampToRight = null;
    public long? angleCorrectionTimestampToLeft = null;
    /// <summary>
    /// Y shifts that applyNearByNormalization last gave to points 1 and 3; single-dot tracking adds
    /// them back so its offset is measured against the unshifted positions.
    /// </summary>
    private float oldSubstract12 = 0;
    private float oldSubstract13 = 0;

    /// <summary>
    /// True only when exactly two points are detected and they form an opposite pair, either 1 and
    /// 3 or 0 and 2, so searchPattern can rebuild the other two from the pattern's aspect ratio.
    /// </summary>
    private Boolean twoMiddlePointMode(int detectedSensors, List<MessurePoint> messurePoints)
    {
      return detectedSensors == 2 && (
                 (messurePoints[1].found && messurePoints[3].found)
                  || (messurePoints[0].found && messurePoints[2].found)
               );
    }

    private int getAvailablePointCount(IRSensor[] sensorData)
    {
      var found = 0;
      for (var i = 0; i < sensorData.Length; i++)
      {
        if (sensorData[i].Found)
        {
          found++;
        }
      }
      return found;
    }

    /// <summary>
    /// Rotates each found sensor's raw position around middlePoint by rotationAngle and passes the
    /// rotated point with its original sensor index to iterationFunc. Sensors that are not found
    /// are skipped, and returning false from the callback ends the loop; every caller in this class
    /// returns true.
    /// </summary>
    private void iterateAvailablePointsAndRotate(
      float rotationAngle,
      PointF middlePoint,
      IRSensor[] sensorData,
      Func<PointF, Int32, Boolean> iterationFunc
    )
    {
      for (var i = 0; i < sensorData.Length; i++)
      {
        if (sensorData[i].Found)
        {
          PointF RotatedPoint = new PointF();
          RotatedPoint = MathHelper.RotatePoint(sensorData[i].RawPosition, middlePoint, rotationAngle);
          if(!iterationFunc(RotatedPoint, i))
          {
            break;
          }
        }
      }
    }

    private float oneStepPercentY = 0;
    private float oneStepPercentX = 0;
    private int? messurePointIndex = null;
    private PointF? lastMiddlePoint = null;

    /// <summary>
    /// Learns the reference pattern from a frame with exactly four dots and returns false for any
    /// other count. Each dot is compared with the other three: one smaller in X than all three
    /// fills slot 0, smaller in Y fills 1, larger in X fills 2 and larger in Y fills 3. Each slot
    /// then records its angles to the other three, and the tolerance returned through
    /// tmpAngleTollerance is half the smallest gap between any two of these angles.
    /// </summary>
    public Boolean calibrateDetectionAngles(ref List<MessurePoint> messurePoints, IRSensor[] sensorData, float rotationAngle, PointF middlePoint, ref float tmpAngleTollerance, ref float horizontalDistance)
    {
      // Re-rotates last frame's points around their own middle point with the current angle, so
      // they stay comparable with freshly rotated dots.
      if (this.lastMessurePoints.Count > 0 && this.lastMiddlePoint.HasValue)
      {
        for (int i = 0; i < lastMessurePoints.Count; i++)
        {
          lastMessurePoints[i].nomalizedPoint = MathHelper.RotatePoint(lastMessurePoints[i].point, (PointF)lastMiddlePoint, rotationAngle);
        }
      }
      var refMessurePoints = messurePoints;
      if (getAvailablePointCount(sensorData) == 4)
      {
        iterateAvailablePointsAndRotate(rotationAngle, middlePoint, sensorData, delegate (PointF item1, Int32 index1)
        {
          var foundLeft = 0;
          var foundRight = 0;
          var foundDown = 0;
          var foundUp = 0;
          iterateAvailablePointsAndRotate(rotationAngle, middlePoint, sensorData, delegate (PointF item2, Int32 index2)
          {
            if (index1 == index2)
            {
              return true;
            }
            if (item1.X < item2.X)
            {
              foundLeft++;
            }
            if (item1.X > item2.X)
            {
              foundRight++;
            }
            if (item1.Y < item2.Y)
            {
              foundUp++;
            }
            if (item1.Y > item2.Y)
            {
              foundDown++;
            }
            return true;
          });
          // A dot can fill two slots if it is extreme on both axes, and a slot stays unfound when
          // two dots tie on an axis, because the comparisons are strict.
          if (foundLeft == 3)
          {
            refMessurePoints[0].point = sensorData[index1].RawPosition;
            refMessurePoints[0].nomalizedPoint = item1;
            refMessurePoints[0].found = true;
          }
          if (foundUp == 3)
          {
            refMessurePoints[1].point = sensorData[index1].RawPosition;
            refMessurePoints[1].nomalizedPoint = item1;
            refMessurePoints[1].found = true;
          }
          if (foundRight == 3)
          {
            refMessurePoints[2].point = sensorData[index1].RawPosition;
            refMessurePoints[2].nomalizedPoint = item1;
            refMessurePoints[2].found = true;
          }
          if (foundDown == 3)
          {
            refMessurePoints[3].point = sensorData[index1].RawPosition;
            refMessurePoints[3].nomalizedPoint = item1;
            refMessurePoints[3].found = true;
          }
          return true;
        });
        // Returned to the caller and later stored as the calibrated horizontal distance that lens
        // scaling compares against.
        horizontalDistance = MathHelper.calcDistance(refMessurePoints[0].nomalizedPoint, refMessurePoints[2].nomalizedPoint);
        // Twelve directed angles, three per slot, each from that slot to every other slot;
        // searchPattern later compares live dot-pair angles against these.
        messurePoints[0].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[0].nomalizedPoint, messurePoints[1].nomalizedPoint));
        messurePoints[0].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[0].nomalizedPoint, messurePoints[2].nomalizedPoint));
        messurePoints[0].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[0].nomalizedPoint, messurePoints[3].nomalizedPoint));
        messurePoints[1].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[1].nomalizedPoint, messurePoints[2].nomalizedPoint));
        messurePoints[1].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[1].nomalizedPoint, messurePoints[3].nomalizedPoint));
        messurePoints[1].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[1].nomalizedPoint, messurePoints[0].nomalizedPoint));
        messurePoints[2].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[2].nomalizedPoint, messurePoints[3].nomalizedPoint));
        messurePoints[2].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[2].nomalizedPoint, messurePoints[0].nomalizedPoint));
        messurePoints[2].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[2].nomalizedPoint, messurePoints[1].nomalizedPoint));
        messurePoints[3].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[3].nomalizedPoint, messurePoints[0].nomalizedPoint));
        messurePoints[3].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[3].nomalizedPoint, messurePoints[1].nomalizedPoint));
        messurePoints[3].calibrateAngles.Add(MathHelper.CalcAngle(messurePoints[3].nomalizedPoint, messurePoints[2].nomalizedPoint));
        var array = new List<float>();
        for (var i = 0; i < messurePoints.Count; i++)
        {
          for (var j = 0; j < messurePoints[i].calibrateAngles.Count; j++)
          {
            array.Add(messurePoints[i].calibrateAngles[j]);
          }
        }
        // After sorting, the smallest neighbouring gap is the closest any two calibrated angles
        // come. Example: sorted angles 10, 40 and 55 have gaps 30 and 15, so the lowest gap is 15
        // and the tolerance is 7.5; windows of ±7.5 around each angle then cannot overlap.
        array.Sort();
        float? lowest_diff = null;
        for (int i = 0; i < array.Count - 1; i++)
        {
          var tmpDiff = Math.Abs(array[i] - array[i + 1]);
          if (lowest_diff is null || tmpDiff < lowest_diff)
          {
            lowest_diff = tmpDiff;
          }
        }
        // The tolerance is accepted only if it exceeds
        // DetectionDimensions.minAngleTolleranceWhenCalibrating; otherwise the pattern is too
        // symmetric to tell its points apart and the method reports failure.
        var diff = lowest_diff.Value / 2;
        if (lowest_diff.HasValue && diff > DetectionDimensions.minAngleTolleranceWhenCalibrating)
        {
          tmpAngleTollerance = diff;
          return true;
        }
        else
        {
          return false;
        }
      }
      return false;
    }

    /// <summary>
    /// The axis is read on every report; the buttons are skipped while a calibration snapshot runs,
    /// because A and B then confirm calibration steps instead.
    /// </summary>
    public void detect(ref DeviceInfo deviceInfo, WiimoteChangedEventArgs args)
    {
      detectAxis(ref deviceInfo, args);
      if(!takeCalibrationSnapshot) //do not use buttonstates
      {
        detectGyro(ref deviceInfo, args);
        detectButtons(ref deviceInfo, args);
      }
    }

    public void detectGyro(ref DeviceInfo deviceInfo, WiimoteChangedEventArgs args)
    {
    }

    /// <summary>
    /// Builds a new list every report with fixed ids 0 to 10 for Wiimote buttons and 11 and 12 for
    /// nunchuk C and Z, and replaces deviceInfo.buttonStates with it.
    /// </summary>
    public void detectButtons(ref DeviceInfo deviceInfo, WiimoteChangedEventArgs args)
    {
      DeviceButtonList buttonStates = new DeviceButtonList();
      buttonStates.Add(new DeviceButton(0, "home > wiimote", args.WiimoteState.ButtonState.Home));
      buttonStates.Add(new DeviceButton(1, "A > wiimote", args.WiimoteState.ButtonState.A));
      buttonStates.Add(new DeviceButton(2, "B > wiimote", args.WiimoteState.ButtonState.B));
      buttonStates.Add(new DeviceButton(3, "1 > wiimote", args.WiimoteState.ButtonState.One));
      buttonStates.Add(new DeviceButton(4, "2 > wiimote", args.WiimoteState.ButtonState.Two));
      buttonStates.Add(new DeviceButton(5, "+ > wiimote", args.WiimoteState.ButtonState.Plus));
      buttonStates.Add(new DeviceButton(6, "- > wiimote", args.WiimoteState.ButtonState.Minus));
      buttonStates.Add(new DeviceButton(7, "up > wiimote", args.WiimoteState.ButtonState.Up));
      buttonStates.Add(new DeviceButton(8, "down > wiimote", args.WiimoteState.ButtonState.Down));
      buttonStates.Add(new DeviceButton(9, "left > wiimote", args.WiimoteState.ButtonState.Left));
      buttonStates.Add(new DeviceButton(10, "right > wiimote", args.WiimoteState.ButtonState.Right));
      buttonStates.Add(new DeviceButton(11, "C > nunchuck", args.WiimoteState.NunchukState.C));
      buttonStates.Add(new DeviceButton(12, "Z > nunchuck", args.WiimoteState.NunchukState.Z));
      deviceInfo.buttonStates = buttonStates;
    }

    /// <summary>
    /// Publishes two axes, the LED target at index 0 and the nunchuk stick at index 1, before any
    /// tracking runs, so an early return still leaves them in deviceInfo with the LED target values
    /// unset. In less-bright-LED mode it buffers and patches states first; it then computes the
    /// roll angle, runs searchPattern, draws the calibration guide when a snapshot is active, and
    /// handles A or B presses for each calibrationState.
    /// </summary>
    public void detectAxis(ref DeviceInfo deviceInfo, WiimoteChangedEventArgs args)
    {
      var axisIndex = 0;
      var axisName = "4 LED system target";
      var axis = new Axis(axisIndex, axisName, null, null);
      axisIndex = 1;
      axisName = "Nunchuck thumbstick";
      var axisNunchuck = new Axis(axisIndex, axisName, null, null);
      var axisStates = new AxisList();
      axisStates.Add(axis);
      axisStates.Add(axisNunchuck);
      deviceInfo.axisStates = axisStates;
      var ws = args.WiimoteState;
      //get Neutral value for wiimote stick
      axisNunchuck.percentX = (float)(ws.NunchukState.Joystick.X * 100 + 50); //joystick starts at -0.5
      axisNunchuck.percentY = (float)(ws.NunchukState.Joystick.Y * 100 + 50);
      // Less-bright-LED mode is active only with a positive buffer length; each report adds a
      // clone of its state to the window so later changes to the window do not touch the incoming
      // args.
      if (commonKonfigurator.getLessBrightLEDModeEnabled() && commonKonfigurator.getLessBrightLEDModeBufferLength() > 0)
      {
        //enable interpolation less bright led mode
        ws = ws.GetClone();
        lessBrightLEDinterpolation.Add(ws);
        var ledDetectedWithLessBrighttLEDCounter = 0;
        var midRangeNoLedDetectedCounter = 0;
        var lastFoundLedIndex = 0;
        // Patching starts once the window holds at least one state less than the configured
        // length; the oldest entries beyond that length are dropped from the front.
        if (commonKonfigurator.getLessBrightLEDModeBufferLength() - 1 <= lessBrightLEDinterpolation.Count)
        {
          //remove old ones that are out of scope
          var overflow = lessBrightLEDinterpolation.Count - commonKonfigurator.getLessBrightLEDModeBufferLength();
          if (overflow > 0)
          {
            for (; overflow > 0; overflow--)
            {
              lessBrightLEDinterpolation.RemoveAt(0);
            }
          }
          //fill holes in collection, by going from max to min and find less bright leds
          foreach (var actLedCount in Enumerable.Range(1, 4).Reverse())
          {
            ledDetectedWithLessBrighttLEDCounter = 0;
            midRangeNoLedDetectedCounter = 0;
            lastFoundLedIndex = 0;
            foreach (var item in lessBrightLEDinterpolation.Select((value, index) => new { value, index }))
            {
              var wiiMoteState = item.value;
              var lItemIndex = item.index;
              var lastLedCount = getAvailablePointCount(wiiMoteState.IRState.IRSensors);
              if (lastLedCount == actLedCount && lastLedCount > 0)
              {
                //less leds no matter how bright (can be corner or midrange)
                if (ledDetectedWithLessBrighttLEDCounter > 0 && midRangeNoLedDetectedCounter > 0)
                {
                  break; //stop at first detected one
                }
                ledDetectedWithLessBrighttLEDCounter++;
                lastFoundLedIndex = lItemIndex;
              }
              else if (ledDetectedWithLessBrighttLEDCounter > 0)
              {
                //no less leds counter (midrange)
                midRangeNoLedDetectedCounter++;
                var mergeDistance = commonKonfigurator.getLessBrightLEDModeIRMergeDistance(); //detect settings for max distance of midrange
                // A gap longer than the merge distance is treated as a real loss of dots, so the
                // run is discarded and the scan waits for a new one.
                if (midRangeNoLedDetectedCounter > mergeDistance)
                {
                  //stop collecting counter (no less bright less)
                  ledDetectedWithLessBrighttLEDCounter = 0;
                  midRangeNoLedDetectedCounter = 0;
                }
              }
              // Reaching the end of the window without a closing match means the gap has no end
              // yet, so nothing is filled for this count.
              if (lItemIndex == lessBrightLEDinterpolation.Count - 1)
              {
                //reset at end because no ending of interpolation building at last one
                lastFoundLedIndex = 0;
                midRangeNoLedDetectedCounter = 0;
              }
            }
            if (ledDetectedWithLessBrighttLEDCounter > 0 && midRangeNoLedDetectedCounter > 0)
            {
              //interpolate holes found
              for (var inIndex = lastFoundLedIndex + 1; inIndex <= lastFoundLedIndex + midRangeNoLedDetectedCounter; inIndex++)
              {
                lessBrightLEDinterpolation[inIndex] = lessBrightLEDinterpolation[lastFoundLedIndex];
              }
            }
          }
        }
        //make tracking depentant from buffer size without interpolation
        if (commonKonfigurator.getLessBrightLEDModeBufferLength() > lessBrightLEDinterpolation.Count)
        {
          //do nothing
          return;
        }
        //get first active one
        var lastActiveIndex = 0;
        // Tracks the oldest buffered state that shows at least one dot, or the oldest state if
        // none does, so output runs up to the window length behind the live report.
        foreach (var item in lessBrightLEDinterpolation.Select((value, index) => new { value, index }))
        {
          var wiiMoteState = item.value;
          var index = item.index;
          if (getAvailablePointCount(wiiMoteState.IRState.IRSensors) > 0)
          {
            lastActiveIndex = index;
            break;
          }
        }
        ws = lessBrightLEDinterpolation.ElementAt(lastActiveIndex);
      }
      // The preview is cleared only when it will be shown or calibration is drawing into it, so
      // every drawing call below paints onto a fresh black image.
      if (this.showCamPreview() || takeCalibrationSnapshot)
      {
        if (this.IRGraphic != null)
          this.IRGraphic.Clear(Color.Black);
      }
      // Roll comes from the accelerometer, using the 360-degree variant when full rotation is
      // enabled; the configured gyro adjustment is added after filtering.
      var rotationAngle = commonKonfigurator.getThreeHundredAndSixtyRotation() ? MathHelper.calcWiiAngle3(ws.AccelState.Values) : MathHelper.calcWiiAngle2(ws.AccelState.Values);
      var messurePoints = create4MessurePoints(); //build 4 points
      float? angle = wiiAngleToRotateAngle(rotationAngle, ws);
      angle = angle + commonKonfigurator.getAdjustGyroValue();
      var detectedSensors = 0;
      var realDetectedSensors = 0;
      // Without a usable angle, searchPattern is skipped and all four measure points stay unfound
      // for this report.
      if (angle != null && !float.IsInfinity(rotationAngle))
      {
        searchPattern(ref axis, ref messurePoints, ws.IRState.IRSensors, (float)angle, ref detectedSensors, ref realDetectedSensors, ws);
      }
      // In 360 mode, while tracking is steady and at least two real points were matched, lastAngle
      // is pushed by the smallest angle difference among points not interpolated on either axis,
      // so the next report's rotation moves toward the calibrated pattern.
      if (!lastAngleBigStep && percentX != null && percentY != null && realDetectedSensors > 1 && commonKonfigurator.getThreeHundredAndSixtyRotation())
      {
        float? smallestAngleTollerance = null;
        for (var i = 0; i < 4; i++)
        {
          if (!messurePoints[i].foundNormalizedInterpolationX && !messurePoints[i].foundNormalizedInterpolationY)
          {
            if (smallestAngleTollerance == null || smallestAngleTollerance > messurePoints[i].foundAngleTollerance)
            {
              smallestAngleTollerance = messurePoints[i].foundAngleTollerance;
            }
          }
        }
        if (smallestAngleTollerance != null && !takeCalibrationSnapshot)
        {
          lastAngle = lastAngle + smallestAngleTollerance;
        }
      }
      if(calibrationState == 3)
      {
        percentY = percentY + 0;
      }
      if (calibrationState == 4)
      {
        percentY = percentY - 0;
      }
      var isSatisfied = false;
      // Calibration guide. State 0 draws the four-dot pattern, its cross and the live angle and
      // ratio values against their targets; states 1 to 4 draw a blue target dot and the current
      // offset in percent.
      if (takeCalibrationSnapshot)
      {
        if (calibrationState == 0)
        {
          // calibrateDetectionAngles runs here on fresh points only for drawing and for
          // isSatisfied; nothing is stored until A or B is pressed.
          if (angle != null && getAvailablePointCount(ws.IRState.IRSensors) == 4)
          {
            float tmpTollerance = 0;
            float tmpHorizontalDistance = 0;
            var tmpMessurePoints = create4MessurePoints();
            var goodCalibrationStatus = calibrateDetectionAngles(ref tmpMessurePoints, ws.IRState.IRSensors, (float)angle, ws.IRState.RawMidpoint, ref tmpTollerance, ref tmpHorizontalDistance);
            var voffsetDistance = Math.Abs(tmpMessurePoints[3].nomalizedPoint.Y - tmpMessurePoints[1].nomalizedPoint.Y);
            var hoffsetDistance = Math.Abs(tmpMessurePoints[2].nomalizedPoint.X - tmpMessurePoints[0].nomalizedPoint.X);
            var crossCenter = MathHelper.findOriginOfIntersectingLines(
              tmpMessurePoints[0].nomalizedPoint,
              tmpMessurePoints[2].nomalizedPoint,
              tmpMessurePoints[1].nomalizedPoint,
              tmpMessurePoints[3].nomalizedPoint
            );
            foreach (var mp in tmpMessurePoints)
            {
              // Y is mirrored around 368 on the half-size preview, so larger camera Y is drawn
              // higher, and the 11 pixel shift centres each 22 pixel circle on its point.
              IRGraphic.FillEllipse(new SolidBrush(Color.LightSeaGreen), (int)((mp.nomalizedPoint.X / IrGraphicQualityFactor) - 0) - 11, 368 - (int)((mp.nomalizedPoint.Y / IrGraphicQualityFactor) - 0) - 11, 22, 22);
            }
            //lines
            var top = MathHelper.CalcAngle(tmpMessurePoints[0].nomalizedPoint, crossCenter) + 90;
            var bottom = MathHelper.CalcAngle(tmpMessurePoints[2].nomalizedPoint, crossCenter) - 90;
            var right = MathHelper.CalcAngle(tmpMessurePoints[1].nomalizedPoint, crossCenter);
            var left = MathHelper.CalcAngle(tmpMessurePoints[3].nomalizedPoint, crossCenter) - 180;
            top = MathHelper.normalizeAngle(top);
            right = MathHelper.normalizeAngle(right);
            bottom = MathHelper.normalizeAngle(bottom);
            left = MathHelper.normalizeAngle(left);
            // End points for the guide lines: the vertical ones start at a topBottomRatio share of
            // the vertical span, the horizontal ones at a leftRightRatio share of the horizontal
            // span, each rotated by its arm angle around the crossing point.
            var rLineVEndYOffset = tmpMessurePoints[3].nomalizedPoint.Y - (voffsetDistance / 100 * DetectionDimensions.topBottomRatio);
            var rLineVEndOffset = new PointF(tmpMessurePoints[0].nomalizedPoint.X, rLineVEndYOffset);
            rLineVEndOffset = MathHelper.RotatePoint(rLineVEndOffset, crossCenter, top);
            var lLineVEndOffset = new PointF(tmpMessurePoints[2].nomalizedPoint.X, rLineVEndYOffset);
            lLineVEndOffset = MathHelper.RotatePoint(lLineVEndOffset, crossCenter, bottom);
            var rLineHEndXOffset = tmpMessurePoints[0].nomalizedPoint.X + ((hoffsetDistance / 100) * DetectionDimensions.leftRightRatio);
            var rLineHEndOffset = new PointF(rLineHEndXOffset, tmpMessurePoints[3].nomalizedPoint.Y);
            rLineHEndOffset = MathHelper.RotatePoint(rLineHEndOffset, crossCenter, left);
            var lLineHEndOffset = new PointF(rLineHEndXOffset, tmpMessurePoints[1].nomalizedPoint.Y);
            lLineHEndOffset = MathHelper.RotatePoint(lLineHEndOffset, crossCenter, right);
            IRGraphic.DrawLine(new Pen(Color.White), (int)(crossCenter.X / IrGraphicQualityFactor), 368 - (int)((int)crossCenter.Y / IrGraphicQualityFactor), (int)(lLineHEndOffset.X / IrGraphicQualityFactor), 368 - (int)((int)lLineHEndOffset.Y / IrGraphicQualityFactor));
            IRGraphic.DrawLine(new Pen(Color.White), (int)(crossCenter.X / IrGraphicQualityFactor), 368 - (int)((int)crossCenter.Y / IrGraphicQualityFactor), (int)(rLineHEndOffset.X / IrGraphicQualityFactor), 368 - (int)((int)rLineHEndOffset.Y / IrGraphicQualityFactor));
            IRGraphic.DrawLine(new Pen(Color.White), (int)(crossCenter.X / IrGraphicQualityFactor), 368 - (int)((int)crossCenter.Y / IrGraphicQualityFactor), (int)(lLineVEndOffset.X / IrGraphicQualityFactor), 368 - (int)((int)lLineVEndOffset.Y / IrGraphicQualityFactor));
            IRGraphic.DrawLine(new Pen(Color.White), (int)(crossCenter.X / IrGraphicQualityFactor), 368 - (int)((int)crossCenter.Y / IrGraphicQualityFactor), (int)(rLineVEndOffset.X / IrGraphicQualityFactor), 368 - (int)((int)rLineVEndOffset.Y / IrGraphicQualityFactor));
            IRGraphic.DrawString("must be 360 or 0 ="+((int)left).ToString(), new System.Drawing.Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular), new SolidBrush(Color.Red), crossCenter.X / IrGraphicQualityFactor - 30, 368 - crossCenter.Y / IrGraphicQualityFactor-50);
            IRGraphic.DrawString("must be 360 or 0 ="+((int)right).ToString(), new System.Drawing.Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular), new SolidBrush(Color.Red), crossCenter.X / IrGraphicQualityFactor - 30, 368 - crossCenter.Y / IrGraphicQualityFactor + 30);
            IRGraphic.DrawString("must be 360 or 0 =" + ((int)top).ToString(), new System.Drawing.Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular), new SolidBrush(Color.Red), crossCenter.X / IrGraphicQualityFactor + 20, 368 - crossCenter.Y / IrGraphicQualityFactor);
            IRGraphic.DrawString("must be 0=" + ((int)bottom).ToString(), new System.Drawing.Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular), new SolidBrush(Color.Red), crossCenter.X / IrGraphicQualityFactor - 120, 368 - crossCenter.Y / IrGraphicQualityFactor);
            // Converts the crossing point's distance from each point into a percent of its span.
            // Example: a horizontal span of 400 with the crossing 160 from point 0 gives
            // percentLeft 40 and percentRight 60.
            var percentLeftX = crossCenter.X - tmpMessurePoints[0].nomalizedPoint.X;
            var percentRightX = tmpMessurePoints[2].nomalizedPoint.X - crossCenter.X;
            var percentBottomY = tmpMessurePoints[3].nomalizedPoint.Y - crossCenter.Y;
            var percentTopY = crossCenter.Y - tmpMessurePoints[1].nomalizedPoint.Y;
            var finalPercentTop = (100 / voffsetDistance) * percentBottomY;
            var finalPercentBottom = (100 / voffsetDistance) * percentTopY;
            var percentLeft = (100 / hoffsetDistance) * percentLeftX;
            var percentRight = (100 / hoffsetDistance) * percentRightX;
            IRGraphic.DrawString("left ratio must be " + DetectionDimensions.leftRightRatio.ToString() + "=" + ((int)percentLeft).ToString(), new System.Drawing.Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular), new SolidBrush(Color.Red), crossCenter.X / IrGraphicQualityFactor - 170, 368 - crossCenter.Y / IrGraphicQualityFactor - 15);
            IRGraphic.DrawString("right ratio must be " + (100 - DetectionDimensions.leftRightRatio).ToString() + "=" + ((int)percentRight).ToString(), new System.Drawing.Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular), new SolidBrush(Color.Red), crossCenter.X / IrGraphicQualityFactor + 20, 368 - crossCenter.Y / IrGraphicQualityFactor - 15);
            IRGraphic.DrawString("top ratio must be " + DetectionDimensions.topBottomRatio.ToString() + "=" + ((int)finalPercentTop).ToString(), new System.Drawing.Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular), new SolidBrush(Color.Red), crossCenter.X / IrGraphicQualityFactor - 50, 368 - crossCenter.Y / IrGraphicQualityFactor - 60);
            IRGraphic.DrawString("bottom ratio must be " + (100 - DetectionDimensions.topBottomRatio - 1).ToString() + "=" + ((int)finalPercentBottom).ToString(), new System.Drawing.Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular), new SolidBrush(Color.Red), crossCenter.X / IrGraphicQualityFactor - 50, 368 - crossCenter.Y / IrGraphicQualityFactor + 40);
            IRGraphic.DrawLine(new Pen(Color.White), (int)(crossCenter.X / IrGraphicQualityFactor), 368 - (int)((int)crossCenter.Y / IrGraphicQualityFactor), (int)(rLineVEndOffset.X / IrGraphicQualityFactor), 368 - (int)((int)rLineVEndOffset.Y / IrGraphicQualityFactor));
            // Every arm angle and every ratio must be within 2 of its target for isSatisfied; only
            // then does an A or B press store the calibration.
            var antiTollerance = 2f;
            isSatisfied = (
              (MathHelper.isNearBy(top, 360, antiTollerance) || MathHelper.isNearBy(top, 0, antiTollerance)) &&
              (MathHelper.isNearBy(right, 360, antiTollerance) || MathHelper.isNearBy(right, 0, antiTollerance)) &&
              (MathHelper.isNearBy(bottom, 360, antiTollerance) || MathHelper.isNearBy(bottom, 0, antiTollerance)) &&
              (MathHelper.isNearBy(left, 360, antiTollerance) || MathHelper.isNearBy(left, 0, antiTollerance)) &&
              (MathHelper.isNearBy(DetectionDimensions.leftRightRatio, percentLeft, antiTollerance) && MathHelper.isNearBy(100 - DetectionDimensions.leftRightRatio, percentRight, antiTollerance) && MathHelper.isNearBy(DetectionDimensions.topBottomRatio, finalPercentTop, antiTollerance) && MathHelper.isNearBy(100 - DetectionDimensions.topBottomRatio - 1, finalPercentBottom, antiTollerance))
            );
            if(isSatisfied)
            {
              IRGraphic.DrawString("Values are now satisfied. Press A or B.", new System.Drawing.Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular), new SolidBrush(Color.Green), 0, 360);
            }
            else
            {
              IRGraphic.DrawString("Values are not satisfied at the moment.", new System.Drawing.Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular), new SolidBrush(Color.Red), 0, 360);
            }
            // calibrateDetectionAngles fails when the four dots do not give a tolerance above the
            // minimum, so the user gets the list of likely causes instead of the step
            // instructions.
            if (!goodCalibrationStatus)
            {
              IRGraphic.DrawString("There is a Problem. These could one of the following Problems:"
                + "\n1) Your vertical IR ratio is not "+ DetectionDimensions.topBottomRatio +" to "+(100 - DetectionDimensions.topBottomRatio)
                + "\n or"
                + "\n Your horizontal IR ratio is not "+ DetectionDimensions.leftRightRatio +" to "+(100 - DetectionDimensions.leftRightRatio)
                + "\n # Possible solution. Move the LEDs so that you have these ratios applyed. "
                + "\n   If you have big offset adjust ratio or bring it more near to the screen."
                + "\n2) You didn't do the LED calibration."
                + "\n # Solution: Quit this guide and go back to LED calibration."
                + "", new System.Drawing.Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular), new SolidBrush(Color.Red), 0, 0);
            }else
            {
              // Guide boxes in percent of the preview size: left and right boxes cover 20 percent
              // of the width at 55 to 80 percent of the height, and two narrow central boxes cover
              // the top and bottom 40 percent.
              IRGraphic.DrawRectangle(new Pen(Color.YellowGreen), new Rectangle((int)((IrGraphicActualWidth / 100) * 0), (int)((IrGraphicActualHeight / 100) * 55), (int)((IrGraphicActualWidth / 100) * 20), (int)((IrGraphicActualHeight / 100) * 25)));
              IRGraphic.DrawRectangle(new Pen(Color.YellowGreen), new Rectangle((int)((IrGraphicActualWidth / 100) * 80), (int)((IrGraphicActualHeight / 100) * 55), (int)((IrGraphicActualWidth / 100) * 20), (int)((IrGraphicActualHeight / 100) * 25)));
              IRGraphic.DrawRectangle(new Pen(Color.YellowGreen), new Rectangle((int)((IrGraphicActualWidth / 100) * 47.5), (int)((IrGraphicActualHeight / 100) * 0), (int)((IrGraphicActualWidth / 100) * 5), (int)((IrGraphicActualHeight / 100) * 40)));
              IRGraphic.DrawRectangle(new Pen(Color.YellowGreen), new Rectangle((int)((IrGraphicActualWidth / 100) * 47.5), (int)((IrGraphicActualHeight / 100) * 60), (int)((IrGraphicActualWidth / 100) * 5), (int)((IrGraphicActualHeight / 100) * 40)));

              IRGraphic.DrawString("1. Make sure you don't have any LED flickering." + Environment.NewLine
                + "   If so, first play with the IR sensitivity settings or erease reflections. " + Environment.NewLine
                + "2. Do not tilt the wiiremote. (90°)." + Environment.NewLine
                + "3. Make sure the wiimote stay in the middle of the leds/screen." + Environment.NewLine
                + "4. put leds in the boxes" + Environment.NewLine
                + "5. expand the cyrcles as best as you can by coming " + Environment.NewLine
                + "    nearer or farer to the screen." + Environment.NewLine
                + "6. Satisfy all values of the cross by moving the wiiremote or the LEDs. " + Environment.NewLine
                + "   It is ok if the values differ a little. (+-2)" + Environment.NewLine
                + Environment.NewLine
                + "7. Press B or A trigger.", new System.Drawing.Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular), new SolidBrush(Color.Red), 0, 0);
            }
          }
          else
          {
            IRGraphic.DrawString("Please aim the screen till 4 LEDs are visible.", new System.Drawing.Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular), new SolidBrush(Color.Red), 0, 0);
          }
        }
        else if (calibrationState == 1)
        {
          // The shown offset is percentX minus 25, the same value state 1 stores when the target
          // at 25 percent width is hit.
          IRGraphic.DrawString("shoot the blue dot as precise as you can (line of sight) and" + Environment.NewLine
            + "make sure the colors red and (white or yellow) are on screen" + Environment.NewLine
            + "atm your horizontal offset for the left IR is:" + (percentX.GetValueOrDefault() - 25).ToString() + " percent" + Environment.NewLine
            + "You maybe need to adjust the settings manual."
            , new System.Drawing.Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular), new SolidBrush(Color.Red), 0, 0);
          var point = new Point((int)((IrGraphicActualWidth / 100) * 25), (int)((IrGraphicActualHeight / 100) * 50));
          var size = 6;
          var offset = size / 2;
          IRGraphic.FillEllipse(new SolidBrush(Color.LightBlue), point.X - offset, point.Y - offset, size, size);
        }
        else if (calibrationState == 2)
        {
          // The shown offset is 75 minus percentX; the stored right offset is its negation.
          IRGraphic.DrawString("shoot the blue dot as precise as you can (line of sight) and" + Environment.NewLine
            + "make sure the colors green and (white or yellow) are on screen" + Environment.NewLine
            + "atm your horizontal offset for the right IR is:" + (75 - percentX.GetValueOrDefault()).ToString() + " percent" + Environment.NewLine
            + "You maybe need to adjust the settings manual."
            , new System.Drawing.Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular), new SolidBrush(Color.Red), 0, 0);
          var point = new Point((int)((IrGraphicActualWidth / 100) * 75), (int)((IrGraphicActualHeight / 100) * 50));
          var size = 6;
          var offset = size / 2;
          IRGraphic.FillEllipse(new SolidBrush(Color.LightBlue), point.X - offset, point.Y - offset, size, size);
        }
        else if (calibrationState == 3)
        {
          IRGraphic.DrawString("shoot the blue dot as precise as you can (line of sight) and" + Environment.NewLine
            + "make sure the colors yellow and (red or green) are on screen" + Environment.NewLine
            + "atm your vertical offset for the top IR is:" + (percentY.GetValueOrDefault() - 25).ToString() + " percent" + Environment.NewLine
            , new System.Drawing.Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular), new SolidBrush(Color.Red), 0, IrGraphicActualHeight - 100);
          var point = new Point((int)((IrGraphicActualWidth / 100) * 50), (int)((IrGraphicActualHeight / 100) * 25));
          var size = 6;
          var offset = size / 2;
          IRGraphic.FillEllipse(new SolidBrush(Color.LightBlue), point.X - offset, point.Y - offset, size, size);
        }
        else if (calibrationState == 4)
        {
          IRGraphic.DrawString("shoot the blue dot as precise as you can (line of sight) and" + Environment.NewLine
            + "make sure the colors white and (red or green) are on screen" + Environment.NewLine
            + "atm your vertical offset for the bottom IR is:" + (75 - percentY.GetValueOrDefault()).ToString() + " percent" + Environment.NewLine
            , new System.Drawing.Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular), new SolidBrush(Color.Red), 0, 0);
          var point = new Point((int)((IrGraphicActualWidth / 100) * 50), (int)((IrGraphicActualHeight / 100) * 75));
          var size = 6;
          var offset = size / 2;
          IRGraphic.FillEllipse(new SolidBrush(Color.LightBlue), point.X - offset, point.Y - offset, size, size);
        }
      }
      // Releasing both buttons re-arms the latch so the next press can advance a step.
      if (buttonFornExtCalibStepPressed && !ws.ButtonState.B && !ws.ButtonState.A)
      {
        buttonFornExtCalibStepPressed = false;
      }
      // State 0 commit: needs satisfied values, a fresh press and four matched dots, then
      // recomputes the calibration to obtain the tolerance and horizontal distance to save.
      if (isSatisfied && !buttonFornExtCalibStepPressed && takeCalibrationSnapshot && calibrationState == 0)
      {
        if (ws.ButtonState.B || ws.ButtonState.A)
        {
          if (realDetectedSensors == 4)
          {
            buttonFornExtCalibStepPressed = true;
            var tmpMessurePoints = create4MessurePoints();
            float tmpTollerance = 0;
            float tmpHorizontalDistance = 0;
            var goodCalibrationStatus = angle != null && calibrateDetectionAngles(ref tmpMessurePoints, ws.IRState.IRSensors, (float)angle, ws.IRState.RawMidpoint, ref tmpTollerance, ref tmpHorizontalDistance);
            if (goodCalibrationStatus)
            {
              // The pattern is stored only if both spans were found, so an aspect ratio exists;
              // otherwise the press is latched but nothing changes.
              if (updateAspectRatioWhenPossible(tmpMessurePoints))
              {
                this.calibrationMessurePoints = tmpMessurePoints;
                // The stored tolerance is 0.75 degree narrower than half the smallest angle gap,
                // e.g. 7.5 becomes 6.75.
                this.angleTollerance = tmpTollerance-0.75f; //give space to tollerance, better tracking
                this.angleCalibrationKonfigurator.setDefaultAngleAndAspect(this.angleTollerance, this.aspectRatioX, this.aspectRatioY, this.calibrationMessurePoints, tmpHorizontalDistance);
                // After saving, the pattern is read back from the konfigurator so matching uses
                // the stored form, and other guns are refreshed from the new default.
                this.calibrationMessurePoints = this.angleCalibrationKonfigurator.getDefaultMessurePoints();
                this.angleCalibrationKonfigurator.refreshAllAngleConfigurationsForOtherGunsBasedOnDefault();
                this.takeCalibrationSnapshot = false;
                this.onCalibrationTakeSnapshotStatusChange.Invoke(true);
              }
            }
          }
        }
      }
      // State 1 needs point 0 plus point 1 or 3, and percentX minus 25 strictly inside the allowed
      // offset limits. Example: aiming at the 25 percent target reads percentX 27.5, so 2.5 is
      // saved as the left offset and the step advances to 2.
      if (!buttonFornExtCalibStepPressed && takeCalibrationSnapshot && calibrationState == 1)
      {
        if (ws.ButtonState.B || ws.ButtonState.A)
        {
          if (messurePoints[0].found && (messurePoints[1].found || messurePoints[3].found))
          {
            if (
              percentX.HasValue &&
              (percentX - 25) > DetectionDimensions.percentOffsetLimitNegative &&
              (percentX - 25) < DetectionDimensions.percentOffsetLimitPositive
            )
            {
              buttonFornExtCalibStepPressed = true;
              var newOffset = (float)percentX - 25;
              if(newOffset < DetectionDimensions.percentOffsetLimitNegative)
              {
                newOffset = DetectionDimensions.percentOffsetLimitNegative;
              }
              if(newOffset > DetectionDimensions.percentOffsetLimitPositive)
              {
                newOffset = DetectionDimensions.percentOffsetLimitPositive;
              }
              angleCalibrationKonfigurator.setDefaultRatioLeftOffset(newOffset);
              calibrationState++;
            }
          }
        }
      }
      // State 2 saves percentX minus 75 as the right offset, e.g. a reading of 73 saves -2; point
      // 2 and point 1 or 3 must be visible.
      if (!buttonFornExtCalibStepPressed && takeCalibrationSnapshot && calibrationState == 2)
      {
        if (ws.ButtonState.B || ws.ButtonState.A)
        {
          if (messurePoints[2].found && (messurePoints[1].found || messurePoints[3].found))
          {
            if (
              percentX.HasValue &&
              -(75 - (float)percentX) > DetectionDimensions.percentOffsetLimitNegative &&
              -(75 - (float)percentX) < DetectionDimensions.percentOffsetLimitPositive
            )
            {
              buttonFornExtCalibStepPressed = true;
              var newOffset = -(75 - (float)percentX);
              if (newOffset < DetectionDimensions.percentOffsetLimitNegative)
              {
                newOffset = DetectionDimensions.percentOffsetLimitNegative;
              }
              if (newOffset > DetectionDimensions.percentOffsetLimitPositive)
              {
                newOffset = DetectionDimensions.percentOffsetLimitPositive;
              }
              angleCalibrationKonfigurator.setDefaultRatioRightOffset(newOffset);
              calibrationState++;
            }
          }
        }
      }
      // State 3 saves percentY minus 25 as the top offset and needs point 3 with point 0 or 2.
      if (!buttonFornExtCalibStepPressed && takeCalibrationSnapshot && calibrationState == 3)
      {
        if (ws.ButtonState.B || ws.ButtonState.A)
        {
          if (messurePoints[3].found && (messurePoints[0].found || messurePoints[2].found))
          {
            if(
              percentY.HasValue &&
              (percentY-25 > DetectionDimensions.percentOffsetLimitNegative)
              && (percentY-25 < DetectionDimensions.percentOffsetLimitPositive)
            )
            {
              buttonFornExtCalibStepPressed = true;
              var newOffset = (float)percentY-25;
              if (newOffset < DetectionDimensions.percentOffsetLimitNegative)
              {
                newOffset = DetectionDimensions.percentOffsetLimitNegative;
              }
              if (newOffset > DetectionDimensions.percentOffsetLimitPositive)
              {
                newOffset = DetectionDimensions.percentOffsetLimitPositive;
              }
              angleCalibrationKonfigurator.setDefaultRatioTopOffset(newOffset);
              calibrationState++;
            }
          }
        }
      }
      // State 4 saves 75 minus percentY as the bottom offset, needs point 1 with point 0 or 2, and
      // finishes the run: other guns are refreshed, the snapshot flag is cleared and the status
      // event is raised.
      if (!buttonFornExtCalibStepPressed && takeCalibrationSnapshot && calibrationState == 4)
      {
        if (ws.ButtonState.B || ws.ButtonState.A)
        {
          if (messurePoints[1].found && (messurePoints[0].found || messurePoints[2].found))
          {
            if(
              percentY.HasValue &&
              (75 - (float)percentY) < DetectionDimensions.percentOffsetLimitPositive
              && (75 - (float)percentY) > DetectionDimensions.percentOffsetLimitNegative
            )
            {
              buttonFornExtCalibStepPressed = true;
              var newOffset = 75 - (float)percentY;
              if (newOffset < DetectionDimensions.percentOffsetLimitNegative)
              {
                newOffset = DetectionDimensions.percentOffsetLimitNegative;
              }
              if (newOffset > DetectionDimensions.percentOffsetLimitPositive)
              {
                newOffset = DetectionDimensions.percentOffsetLimitPositive;
              }
              angleCalibrationKonfigurator.setDefaultRatioBottomOffset(newOffset);
              angleCalibrationKonfigurator.refreshAllAngleConfigurationsForOtherGunsBasedOnDefault();
              takeCalibrationSnapshot = false;
              onCalibrationTakeSnapshotStatusChange.Invoke(true);
            }
          }
        }
      }
      // In debug mode the tolerance the current dots would give is drawn in the top right corner
      // on each calibration report.
      if (takeCalibrationSnapshot && showDebugInfos)
      {
        var tmpMessurePoints = create4MessurePoints();
        float tmpTollerance = 0;
        float tmpHorizontalDistance = 0;
        var goodCalibrationStatus = angle != null && calibrateDetectionAngles(ref tmpMessurePoints, ws.IRState.IRSensors, (float)angle, ws.IRState.RawMidpoint, ref tmpTollerance, ref tmpHorizontalDistance);
        if (goodCalibrationStatus)
        {
          IRGraphic.DrawString(tmpTollerance.ToString(), new System.Drawing.Font(FontFamily.GenericSansSerif, 12, FontStyle.Regular), new SolidBrush(Color.Red), IrGraphicActualWidth - 20, 0);
        }
      }
      // refresHLag resets to 0 and is incremented right after, so the preview is pushed every 7th
      // report normally and every 2nd during calibration; reports that return early do not count.
      if (refresHLag > 6 || (takeCalibrationSnapshot && refresHLag > 1))
      {
        if (this.showCamPreview() || takeCalibrationSnapshot)
        {
          triggerUpdateIR();
        }
        refresHLag = 0;
      }
      refresHLag++;
    }

    /// <summary>
    /// Keeps the copies handed to listeners; it grows to at most 11 images because the oldest is
    /// removed only when more than 10 are held.
    /// </summary>
    List<Image> triggerBufferImageList = new List<Image>();

    /// <summary>
    /// Copies the preview under a lock on irImage into a new Bitmap, buffers it, and calls every
    /// subscriber of onWiiMoteIrGraphicUpdate with that copy and the deviceId. The event needs a
    /// subscriber here, since its invocation list is read directly.
    /// </summary>
    private void triggerUpdateIR()
    {
      if (this.irImage == null)
        return;
      lock (this.irImage)
      {
        var imageClone = this.irImage.Clone() as Image;
        var imageCopy = new Bitmap(imageClone);
        imageClone.Dispose();
        if (triggerBufferImageList.Count > 10)
        {
          triggerBufferImageList.RemoveAt(0);
        }
        var imageIndex = triggerBufferImageList.Count;
        triggerBufferImageList.Add(imageCopy);
        foreach (var t in this.onWiiMoteIrGraphicUpdate.GetInvocationList())
        {
          t.DynamicInvoke(new object[] { triggerBufferImageList[imageIndex], deviceId });
        }
      }
    }

    /// <summary>
    /// Core tracking step. Dots are rotated around the camera centre by the roll angle, and each
    /// ordered pair of dots whose angle matches a calibrated angle within angleTollerance assigns
    /// its first dot to that angle's slot, if the slot is still empty. Duplicate and implausible
    /// slots are dropped, missing ones are extrapolated, and the aim is derived from whichever case
    /// applies: no dots, one usable dot, an opposite pair or a fuller pattern. The result is
    /// written to axis and lastMessurePoints.
    /// </summary>
    public void searchPattern(ref Axis axis, ref List<MessurePoint> messurePoints, IRSensor[] sensorData, float rotationAngle, ref int detectedSensors, ref int realDetectedSensors, WiimoteState ws)
    {
      PointF middlePoint;
      var refMP = messurePoints;
      var messureAngleListForPoints = new messureAngleListForPoints();
      if (showDebugInfos)
      {
        IRGraphic.DrawRectangle(new Pen(Color.Yellow, 5f), 0f, 0f, IrGraphicActualWidth, IrGraphicActualHeight);
        IRGraphic.DrawLine(new Pen(Color.Yellow, 5f), 0, IrGraphicActualHeight / DetectionDimensions.full * 100, IrGraphicActualWidth, IrGraphicActualHeight / DetectionDimensions.full * DetectionDimensions.topBottomRatio);
      }
      // Fixed centre of the 1024 by 768 camera space; dots are rotated around it and the aim is
      // measured from it.
      middlePoint.X = 512;
      middlePoint.Y = 384;
      var foundSensores = getAvailablePointCount(sensorData);
      var foundPatternCounts = 0;
      iterateAvailablePointsAndRotate(rotationAngle, middlePoint, sensorData, delegate (PointF item1, Int32 index1)
      {
        if (this.showCamPreview() || takeCalibrationSnapshot)
        {
          if (calibrationState == 0 && foundSensores < 4)
          {
            IRGraphic.FillEllipse(new SolidBrush(Color.LightSeaGreen), (int)((item1.X / IrGraphicQualityFactor) - 0) - 11, 368 - (int)((item1.Y / IrGraphicQualityFactor) - 0) - 11, 22, 22);
          }
          else if (calibrationState != 0 && calibrationState != 1 && calibrationState != 2 && calibrationState != 3 && calibrationState != 4)
          {
            IRGraphic.FillEllipse(new SolidBrush(Color.LightSeaGreen), (int)((item1.X / IrGraphicQualityFactor) - 0) - 11, 368 - (int)((item1.Y / IrGraphicQualityFactor) - 0) - 11, 22, 22);
          }
        }
        iterateAvailablePointsAndRotate(rotationAngle, middlePoint, sensorData, delegate (PointF item2, Int32 index2)
        {
          if (sensorData[index1].Found && sensorData[index2].Found && index1 != index2)
          {
            var distance = MathHelper.calcDistance(item1, item2);
            // Pairs where either rotated point has a zero coordinate are skipped, and at least two
            // dots must be present for any matching.
            if (foundSensores >= 2 && item1.X != 0 && item2.X != 0 && item1.Y != 0 && item2.Y != 0)
            {
              var angle = MathHelper.CalcAngle(item1, item2);
              PointF line1EndPoint;
              // line1EndPoint is a 100-unit line perpendicular to the pair direction and is only
              // used for the debug drawing.
              line1EndPoint.X = (float)(item1.X + (Math.Cos((angle + 90) * Math.PI / 180) * 100));
              line1EndPoint.Y = (float)(item1.Y + (Math.Sin((angle + 90) * Math.PI / 180) * 100));
              if (showDebugInfos)
              {
                IRGraphic.DrawLine(new Pen(Color.Yellow), item1.X / IrGraphicQualityFactor, item1.Y / IrGraphicQualityFactor, line1EndPoint.X / IrGraphicQualityFactor, line1EndPoint.Y / IrGraphicQualityFactor);
                var degreeLabelPointX = (float)((line1EndPoint.X + (Math.Cos((angle + 90) * Math.PI / 180) * 25)) / IrGraphicQualityFactor);
                var degreeLabelPointY = (float)(((line1EndPoint.Y + (Math.Sin((angle + 90) * Math.PI / 180) * 25)) - 40) / IrGraphicQualityFactor);
                IRGraphic.DrawString(angle.ToString(), new Font(FontFamily.GenericSansSerif, 12, FontStyle.Regular), new SolidBrush(Color.Red), degreeLabelPointX - ((angle.ToString()).Length * 5), 368 - degreeLabelPointY);
              }
              // Slots are filled on a first-come basis in sensor order and then slot order, so a
              // later, better-matching pair cannot replace an earlier match.
              for (var i = 0; i < calibrationMessurePoints.Count; i++)
              {
                for (var i2 = 0; i2 < calibrationMessurePoints[i].calibrateAngles.Count; i2++)
                {
                  var singleAngle = calibrationMessurePoints[i].calibrateAngles[i2];
                  //iterate the 4 points with there pre angles within a tollerance to filter out the found points till there 4
                  var compareAngleResult = MathHelper.compareAngle(angle, singleAngle, angleTollerance);
                  if (!refMP[i].found && compareAngleResult)
                  {
                    refMP[i].foundAngleTollerance = MathHelper.getAngleDifference(angle, singleAngle);
                    refMP[i].point = sensorData[index1].RawPosition;
                    refMP[i].nomalizedPoint = item1;
                    refMP[i].found = true;
                    refMP[i].foundAngle = angle;
                    foundPatternCounts++;
                    if (this.showCamPreview() && !takeCalibrationSnapshot)
                    {
                      IRGraphic.DrawString(sensorData[index1].Size.ToString(), new System.Drawing.Font(FontFamily.GenericSansSerif, 24, FontStyle.Regular), new SolidBrush(Color.LightBlue), (item1.X / IrGraphicQualityFactor), 368 - (item1.Y / IrGraphicQualityFactor));
                    }
                    if (showDebugInfos)
                    {
                      IRGraphic.DrawString("X:" + sensorData[index1].RawPosition.X + " - Y:" + sensorData[index1].RawPosition.Y, new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular), new SolidBrush(Color.LightBlue), (item1.X / IrGraphicQualityFactor), 368 - (item1.Y / IrGraphicQualityFactor));
                    }
                  }
                }
              }
            }
          }
          return true;
        });
        return true;
      });
      // filter out similar interpretated messurePoints
      for (var i = 0; i < refMP.Count; i++)
      {
        for (var i2 = 0; i2 < refMP.Count; i2++)
        {
          if (refMP[i].found && refMP[i2].found && i2 != i)
          {
            if (refMP[i].nomalizedPoint.X == refMP[i2].nomalizedPoint.X && refMP[i].nomalizedPoint.Y == refMP[i2].nomalizedPoint.Y)
            {
              refMP[i].found = false;
              refMP[i2].found = false;
            }
            var distance = MathHelper.calcDistance(refMP[i].nomalizedPoint, refMP[i2].nomalizedPoint);
            if (distance < 40) // good value. dont set 40 to low! (35,37,39)
            {
              refMP[i].found = false;
              refMP[i2].found = false;
            }
          }
        }
      }
      //lensScale
      if (commonKonfigurator.getEnableLensScaleFactor())
      {
        var distance = MathHelper.calcDistance(refMP[0].nomalizedPoint, refMP[2].nomalizedPoint) - this.angleCalibrationKonfigurator.getHorizontalDistance();
        for (var i = 0; i < 4; i++)
        {
          refMP[i].nomalizedPoint = MathHelper.extendDistanceForPoint(middlePoint, refMP[i].nomalizedPoint, distance * this.commonKonfigurator.getDefaultLensScaleFactor());
          refMP[i].point = MathHelper.extendDistanceForPoint(middlePoint, refMP[i].point, distance * this.commonKonfigurator.getDefaultLensScaleFactor());
        }
      }
      // Only this first result decides whether a position is produced; the second check after
      // interpolation may still clear found flags, but its result is ignored.
      var pausiblilityCheckResult = pausiblilityCheck(ref refMP);
      //calc detectedSensors
      for (var i = 0; i < 4; i++)
      {
        if (refMP[i].found)
        {
          detectedSensors++;
        }
      }
      // realDetectedSensors counts only slots matched from real dots, before interpolation can
      // raise detectedSensors.
      realDetectedSensors = detectedSensors;
      // Called here for their side effects: they write extrapolated coordinates and interpolation
      // flags into the slots, which applyInterpolationXY then turns into found points.
      checkY1andY2(ref refMP, middlePoint, realDetectedSensors);
      checkX1andX2(ref refMP, middlePoint);
      applyInterpolationXY(ref refMP, ref detectedSensors);
      applyNearByNormalization(ref refMP, ref detectedSensors);
      pausiblilityCheck(ref refMP);
      if (showDebugInfos)
      {
        IRGraphic.DrawString("detected Sensors: " + detectedSensors, new System.Drawing.Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold), new SolidBrush(Color.Red), 0, 0);
      }
      cyclesAfterNothing++;
      if (foundSensores != 0)
        nothingCyclesCount = 0;
      // With no dots at all, the aim becomes unset and the single-dot anchor is forgotten.
      if (foundSensores == 0)
      {
        cyclesAfterNothing = 0;
        nothingCyclesCount++;
        if (nothingCyclesCount > 0)
        {
          this.messurePointIndex = null;
          percentX = null;
          percentY = null;
        }
      }
      else if (pausiblilityCheckResult && detectedSensors < 2 && !twoMiddlePointMode(detectedSensors, refMP))
      {
        //small logic for less then4 Point detection
        int? trackedI = null;
        for (int i = 0; i < sensorData.Length; i++)
        {
          if (sensorData[i].Found)
          {
            trackedI = i;
          }
        }
        if (trackedI != null)
        {
          PointF forCalc;
          forCalc = new PointF();
          forCalc = MathHelper.RotatePoint(sensorData[(int)trackedI].RawPosition, middlePoint, rotationAngle);
          double? lastDistance = null;
          var ix = 0;
          if (messurePointIndex is null)
          {
            foreach (var lmp in lastMessurePoints)
            {
              if (lmp.found)
              {
                if (lastDistance is null)
                {
                  lastDistance = MathHelper.calcDistance(lmp.nomalizedPoint, forCalc);
                  messurePointIndex = ix;
                }
                else
                {
                  var actLastDistance = MathHelper.calcDistance(lmp.nomalizedPoint, forCalc);
                  if (actLastDistance <= lastDistance)
                  {
                    messurePointIndex = ix;
                    lastDistance = MathHelper.calcDistance(lmp.nomalizedPoint, forCalc);
                  }
                }
              }
              ix++;
            }
          }
          else
          {
            lastDistance = MathHelper.calcDistance(lastMessurePoints[(int)messurePointIndex].nomalizedPoint, forCalc);
          }
          if (messurePointIndex != null)
          {
            var tmpVarianzeX = (forCalc.X - lastMessurePoints[(int)messurePointIndex].nomalizedPoint.X);
            var tmpVarianzeY = (forCalc.Y - lastMessurePoints[(int)messurePointIndex].nomalizedPoint.Y);
            if (showDebugInfos)
            {
              IRGraphic.DrawString("messurePointI: " + messurePointIndex, new System.Drawing.Font(FontFamily.GenericSansSerif, 18F, FontStyle.Bold), new SolidBrush(Color.Red), 0, 18);
              IRGraphic.DrawString("tmpVarianceX: " + tmpVarianzeX, new System.Drawing.Font(FontFamily.GenericSansSerif, 18F, FontStyle.Bold), new SolidBrush(Color.Red), 0, 36);
              IRGraphic.DrawString("tmpVarianceY: " + tmpVarianzeY, new System.Drawing.Font(FontFamily.GenericSansSerif, 18F, FontStyle.Bold), new SolidBrush(Color.Red), 0, 54);
            }
            //Bring points in RealMessurePoints order so bottom to bottom
            var lastFoundPointIndex = 0;
            for (int i = 0; i < lastMessurePoints.Count; i++)
            {
              if (lastMessurePoints[i].found)
              {
                lastFoundPointIndex++;
                lastMessurePoints[i].nomalizedPoint.X = lastMessurePoints[i].nomalizedPoint.X + tmpVarianzeX;

                // Points 1 and 3 in the last frame carry the shift applyNearByNormalization gave
                // them, so the measured offset contains that shift with opposite sign; adding
                // oldSubstract12 or subtracting oldSubstract13 removes it again.
                if ((int)messurePointIndex == 1 && commonKonfigurator.getEnableNormalizeFilter())
                {
                  //not only varyance use old subtracts for counteracting tollerance count loss
                  lastMessurePoints[i].nomalizedPoint.Y = lastMessurePoints[i].nomalizedPoint.Y + tmpVarianzeY + oldSubstract12;
                }
                else if ((int)messurePointIndex == 3 && commonKonfigurator.getEnableNormalizeFilter())
                {
                  //not only varyance use old subtracts for counteracting tollerance count loss
                  lastMessurePoints[i].nomalizedPoint.Y = lastMessurePoints[i].nomalizedPoint.Y + tmpVarianzeY - oldSubstract13;
                }
                else
                {
                  lastMessurePoints[i].nomalizedPoint.Y = lastMessurePoints[i].nomalizedPoint.Y + tmpVarianzeY;
                }
              }
            }
            percentY = checkY1andY2(ref lastMessurePoints, middlePoint, realDetectedSensors);
            percentX = checkX1andX2(ref lastMessurePoints, middlePoint);
            // Cleared after each use so the nearest stored point is chosen anew on the next
            // single-dot report.
            messurePointIndex = null;
          }
          else
          {
            if (showDebugInfos)
            {
              IRGraphic.DrawString("messurePointI: null", new System.Drawing.Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold), new SolidBrush(Color.Red), 0, 12);
            }
          }
        }
      }
      else if (pausiblilityCheckResult && twoMiddlePointMode(detectedSensors, refMP))
      {
        if (refMP[1].found && refMP[3].found)
        {
          var tmpDifference = Math.Abs(refMP[1].nomalizedPoint.Y - refMP[3].nomalizedPoint.Y);
          var tmpHoffset = ((tmpDifference * aspectRatioX) / 2);
          //left
          refMP[0].nomalizedPoint.X = refMP[1].nomalizedPoint.X - tmpHoffset;
          refMP[0].nomalizedPoint.Y = refMP[1].nomalizedPoint.Y + ((tmpDifference / DetectionDimensions.full) * this.ratioY20Left);
          refMP[0].found = (takeCalibrationSnapshot ? false : true);
          detectedSensors++;
          //right
          refMP[2].nomalizedPoint.X = refMP[1].nomalizedPoint.X + tmpHoffset;
          refMP[2].nomalizedPoint.Y = refMP[1].nomalizedPoint.Y + ((tmpDifference / DetectionDimensions.full) * this.ratioY20Left);
          refMP[2].found = (takeCalibrationSnapshot ? false : true);
          detectedSensors++;
        }
        percentY = checkY1andY2(ref refMP, middlePoint, realDetectedSensors);
        percentX = checkX1andX2(ref refMP, middlePoint);
      }
      else if (pausiblilityCheckResult)
      {
        percentY = checkY1andY2(ref refMP, middlePoint, realDetectedSensors);
        percentX = checkX1andX2(ref refMP, middlePoint);
      }
      if (!pausiblilityCheckResult)
      {
        percentX = null;
        percentY = null;
      }
      // preview draws the slots before the aim is filtered; only aims strictly between 0 and full
      // are added to positionItemBuffer.
      if (percentX != null && percentY != null)
      {
        preview(refMP);
        if (percentY < DetectionDimensions.full && percentY > 0 && percentX > 0 && percentX < DetectionDimensions.full)
        {
          var item = new positionItem();
          item.percentX = (float)percentX;
          item.percentY = (float)percentY;
          positionItemBuffer.Add(item);
        }
        if (positionItemBuffer.Count >= 0)
        {
          // lastMessurePoints is replaced only from frames with more than one point outside
          // two-middle-point mode, so single-dot tracking always anchors on a fuller pattern.
          if (refMP.Count == 4 && detectedSensors > 1 && !twoMiddlePointMode(detectedSensors, refMP))
          {
            messurePointIndex = null;
            lastMessurePoints = new List<MessurePoint>(refMP);
            lastMiddlePoint = middlePoint;
          }
          var calcPercentX = (float)(percentX + ((float)adjustX / 10));
          var calcPercentY = (float)(percentY + ((float)adjustY / 10));
          // During calibration the axis keeps its unset values, so the guide only reads percentX
          // and percentY.
          if (!takeCalibrationSnapshot)
          {
            axis.percentX = calcPercentX;
            axis.percentY = calcPercentY;
          }
          if (positionItemBuffer.Count > 20)
          {
            positionItemBuffer.RemoveAt(0);
          }
        }
      }
      messurePoints = refMP;
      // Clears Found in place on the caller's sensor array when not calibrating, so anything else
      // holding that array sees no dots afterwards.
      for (var i = 0; i < sensorData.Length; i++)
      {
        if (!takeCalibrationSnapshot)
        {
          sensorData[i].Found = false;
        }
      }
    }

    /// <summary>
    /// Draws matched slots in red, white, green and orange for slots 0 to 3, but only in debug mode
    /// or in calibration states 1 to 4. These ellipses are not mirrored in Y like the other
    /// drawings.
    /// </summary>
    private void preview(List<MessurePoint> refMP)
    {
      for (var i = 0; i < 4; i++)
      {
        if (refMP[i].found)
        {
          switch (i)
          {
            case 0:
              if (showDebugInfos || (takeCalibrationSnapshot && calibrationState > 0))
                IRGraphic.FillEllipse(new SolidBrush(Color.Red), (int)(refMP[i].nomalizedPoint.X / IrGraphicQualityFactor - 4), (int)(refMP[i].nomalizedPoint.Y / IrGraphicQualityFactor - 4), 15, 15);
              break;
            case 1:
              if (showDebugInfos || (takeCalibrationSnapshot && calibrationState > 0))
                IRGraphic.FillEllipse(new SolidBrush(Color.White), (int)(refMP[i].nomalizedPoint.X / IrGraphicQualityFactor) - 0, (int)(refMP[i].nomalizedPoint.Y / IrGraphicQualityFactor) - 0, 15, 15);
              break;
            case 2:
              if (showDebugInfos || (takeCalibrationSnapshot && calibrationState > 0))
                IRGraphic.FillEllipse(new SolidBrush(Color.Green), (int)(refMP[i].nomalizedPoint.X / IrGraphicQualityFactor - 4), (int)(refMP[i].nomalizedPoint.Y / IrGraphicQualityFactor - 4), 15, 15);
              break;
            case 3:
              if (showDebugInfos || (takeCalibrationSnapshot && calibrationState > 0))
                IRGraphic.FillEllipse(new SolidBrush(Color.Orange), (int)(refMP[i].nomalizedPoint.X / IrGraphicQualityFactor - 4), (int)(refMP[i].nomalizedPoint.Y / IrGraphicQualityFactor - 4), 15, 15);
              break;
          }
        }
      }
    }

    /// <summary>
    /// Needs both opposite pairs. The larger span is divided by the smaller one: a horizontal span
    /// of 400 and a vertical span of 200 give aspectRatioX 2 and aspectRatioY 1. Returns false and
    /// leaves both ratios unchanged otherwise.
    /// </summary>
    private Boolean updateAspectRatioWhenPossible(List<MessurePoint> messurePoints)
    {
      float? horDistance = null;
      float? vertDistance = null;
      if (messurePoints[0].found && messurePoints[2].found)
      {
        horDistance = MathHelper.calcDistance(messurePoints[0].nomalizedPoint, messurePoints[2].nomalizedPoint);
      }
      if (messurePoints[1].found && messurePoints[3].found)
      {
        vertDistance = MathHelper.calcDistance(messurePoints[1].nomalizedPoint, messurePoints[3].nomalizedPoint);
      }
      if (horDistance.HasValue && vertDistance.HasValue)
      {
        if (horDistance > vertDistance)
        {
          aspectRatioX = (float)horDistance / (float)vertDistance;
          aspectRatioY = 1;
        }
        else
        {
          aspectRatioX = 1;
          aspectRatioY = (float)vertDistance / (float)horDistance;
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Straightens a four-point pattern outside calibration when the normalize filter is on. It
    /// runs after interpolation, so interpolated points count toward the four.
    /// </summary>
    private void applyNearByNormalization(ref List<MessurePoint> messurePoints, ref int detectedSensors)
    {
      if (detectedSensors == 4 && !takeCalibrationSnapshot && commonKonfigurator.getEnableNormalizeFilter())
      {
        //TopBottomDirectionOnXAxisNormalization
        var tmpDifference = Math.Abs(messurePoints[1].nomalizedPoint.X - messurePoints[3].nomalizedPoint.X);
        var tmpOffset = tmpDifference / 2;
        if (messurePoints[1].nomalizedPoint.X >= messurePoints[3].nomalizedPoint.X)
        {
          messurePoints[1].nomalizedPoint.X -= tmpOffset;
          messurePoints[3].nomalizedPoint.X = messurePoints[1].nomalizedPoint.X;
        }
        else
        {
          messurePoints[1].nomalizedPoint.X += tmpOffset;
          messurePoints[3].nomalizedPoint.X = messurePoints[1].nomalizedPoint.X;
        }
        // Points 0 and 2 shift together until they are equally far from point 1 in X. Example: 0
        // at 100, 1 at 300 and 2 at 460 give distances 200 and 160, so both move by +20 to 120 and
        // 480, now 180 from point 1 on each side.
        var horizontalVarianceLP1 = Math.Abs(messurePoints[0].nomalizedPoint.X - messurePoints[1].nomalizedPoint.X);
        var horizontalVarianceLP2 = Math.Abs(messurePoints[2].nomalizedPoint.X - messurePoints[1].nomalizedPoint.X);
        if (horizontalVarianceLP1 >= horizontalVarianceLP2)
        {
          var difference = (horizontalVarianceLP1 - horizontalVarianceLP2) / 2;
          messurePoints[0].nomalizedPoint.X += difference;
          messurePoints[2].nomalizedPoint.X += difference;
        }
        else
        {
          var difference = (horizontalVarianceLP2 - horizontalVarianceLP1) / 2;
          messurePoints[0].nomalizedPoint.X -= difference;
          messurePoints[2].nomalizedPoint.X -= difference;
        }
        //LeftRightDirectionOnYAxisNormalization
        var varianceLP1 = messurePoints[0].nomalizedPoint.Y - messurePoints[2].nomalizedPoint.Y;
        var varianceLP2 = messurePoints[2].nomalizedPoint.Y - messurePoints[0].nomalizedPoint.Y;
        if (varianceLP1 >= varianceLP2)
        {
          var difference = Math.Abs(varianceLP1) / 2;
          messurePoints[0].nomalizedPoint.Y -= difference;
          messurePoints[2].nomalizedPoint.Y += difference;
        }
        else
        {
          var difference = Math.Abs(varianceLP2) / 2;
          messurePoints[0].nomalizedPoint.Y += difference;
          messurePoints[2].nomalizedPoint.Y -= difference;
        }
        //exact ratio calc
        var v1 = Math.Abs(messurePoints[1].nomalizedPoint.Y - messurePoints[2].nomalizedPoint.Y);
        var v2 = Math.Abs(messurePoints[2].nomalizedPoint.Y - messurePoints[3].nomalizedPoint.Y);
        var fullDistance = v2 + v1;
        var percentT = (100 / fullDistance) * v1;
        var percentB = (100 / fullDistance) * v2;
        var percentT2 = 100 - DetectionDimensions.topBottomRatio - percentT;
        var percentT3 = DetectionDimensions.topBottomRatio - percentB;
        var valueT = fullDistance / 100 * percentT2;
        var valueT2 = fullDistance / 100 * percentT3;
        oldSubstract12 = valueT;
        oldSubstract13 = valueT2;
        messurePoints[1].nomalizedPoint.Y += valueT;
        messurePoints[3].nomalizedPoint.Y -= valueT2;
      }
    }

    /// <summary>
    /// Marks a slot found once both of its coordinates were extrapolated, sets size to -1 and
    /// counts it in detectedSensors; this is skipped during calibration.
    /// </summary>
    private void applyInterpolationXY(ref List<MessurePoint> messurePoints, ref int detectedSensors)
    {
      for (var i = 0; i < messurePoints.Count; i++)
      {
        var actM = messurePoints[i];
        if (actM.foundNormalizedInterpolationX && actM.foundNormalizedInterpolationY && !takeCalibrationSnapshot)
        {
          actM.found = true;
          actM.size = -1;
          detectedSensors++;
        }
      }
    }

    /// <summary>
    /// Returns the vertical aim in percent of full. y1 comes from point 1 or is extended from 2 and
    /// 3, or from 0 and 3. y2 comes from point 3 or is extended from point 1 with 2 or 0. After
    /// trimming the sight offsets, percentY is full minus the centre's distance below y1 as a share
    /// of the height. Example: y1 200 and y2 600 put the centre, 184 below y1, at 46 percent of the
    /// height, so percentY is 54 percent of full. Returns null if either edge is missing.
    /// </summary>
    public float? checkY1andY2(ref List<MessurePoint> messurePoints, PointF middlePoint, int realDetectedSensors)
    {
      float? percentY = null;
      float? fullheight = null;
      float? y1 = null;

      //top or left
      if (messurePoints[1].found)
      {
        y1 = messurePoints[1].nomalizedPoint.Y;
      }
      else if (messurePoints[2].found && messurePoints[3].found)
      {
        // Extends the segment from point 3 through point 2 past point 2 by the share ratioY20Right
        // over full minus ratioY20Right, and marks point 1 as interpolated in Y.
        y1 = (float)(messurePoints[2].nomalizedPoint.Y + ((messurePoints[2].nomalizedPoint.Y - messurePoints[3].nomalizedPoint.Y) / (float)(DetectionDimensions.full - this.ratioY20Right)) * this.ratioY20Right);
        messurePoints[1].foundNormalizedInterpolationY = true;
        messurePoints[1].nomalizedPoint.Y = (float)y1;
      }
      else if (messurePoints[3].found && messurePoints[0].found)
      {
        y1 = (float)(messurePoints[0].nomalizedPoint.Y + ((messurePoints[0].nomalizedPoint.Y - messurePoints[3].nomalizedPoint.Y) / (float)(DetectionDimensions.full - this.ratioY20Left)) * this.ratioY20Left);
        messurePoints[1].foundNormalizedInterpolationY = true;
        messurePoints[1].nomalizedPoint.Y = (float)y1;
      }

      //bottom or right
      float? y2 = null;
      if (messurePoints[3].found)
      {
        y2 = messurePoints[3].nomalizedPoint.Y;
      }
      else if (messurePoints[1].found)
      {
        if (messurePoints[2].found)
        {
          y2 = (float)(messurePoints[2].nomalizedPoint.Y + ((messurePoints[2].nomalizedPoint.Y - messurePoints[1].nomalizedPoint.Y) / (float)(DetectionDimensions.full - this.ratioY80Right)) * this.ratioY80Right);
          messurePoints[3].foundNormalizedInterpolationY = true;
          // The extrapolated Y is stored truncated to a whole number, while y2 itself keeps its
          // fraction.
          messurePoints[3].nomalizedPoint.Y = (int)y2;
        }
        else if (messurePoints[0].found)
        {
          y2 = (float)(messurePoints[0].nomalizedPoint.Y + ((messurePoints[0].nomalizedPoint.Y - messurePoints[1].nomalizedPoint.Y) / (float)(DetectionDimensions.full - this.ratioY80Left)) * this.ratioY80Left);
          messurePoints[3].foundNormalizedInterpolationY = true;
          messurePoints[3].nomalizedPoint.Y = (int)y2;
        }
      }
      if (y2 != null && y1 != null)
      {
        fullheight = y2 - y1;
        float fullheight2 = (float)fullheight;
        if (!takeCalibrationSnapshot)
        {
          //add sight
          y1 = y1 + (float)((fullheight2 / 100) * this.ratioBottomOffset);
          y2 = y2 - (float)((fullheight2 / 100) * this.ratioTopOffset);
        }
        fullheight = y2 - y1;
        var yFromMiddleToLeft = middlePoint.Y - (float)y1;
        percentY = (float)(DetectionDimensions.full - ((DetectionDimensions.full / fullheight) * yFromMiddleToLeft));
        if (percentY != 0)
          oneStepPercentY = (float)Math.Round((yFromMiddleToLeft / (float)percentY) * 1 / DetectionDimensions.full, 2);
        //estimate not detected ys
        if (!messurePoints[0].found)
        {
          messurePoints[0].nomalizedPoint.Y = (float)y1 + ((float)fullheight / DetectionDimensions.full) * this.ratioY20Left;
          messurePoints[0].foundNormalizedInterpolationY = true;
        }
        if (!messurePoints[2].found)
        {
          messurePoints[2].nomalizedPoint.Y = (float)y1 + ((float)fullheight / DetectionDimensions.full) * this.ratioY20Right;
          messurePoints[2].foundNormalizedInterpolationY = true;
        }
      }
      return percentY;
    }

    public float? checkX1andX2(ref List<MessurePoint> messurePoints, PointF middlePoint)
    {
      float? percentX = null;
      //left
      float? fullwidth = null;
      float? x1 = null;
      if (messurePoints[0].found)
      {
        x1 = messurePoints[0].nomalizedPoint.X;
      }
      else if (messurePoints[2].found)
      {
        if (messurePoints[1].found)
        {
          // Rebuilds point 0 from point 2 and point 1 or 3, extending the 2→1 direction past the
          // middle point by full minus the ratio over the ratio; the slot is marked interpolated
          // in X.
          x1 = (float)(messurePoints[1].nomalizedPoint.X - ((messurePoints[2].nomalizedPoint.X - messurePoints[1].nomalizedPoint.X) / this.ratioRightDown) * (float)(DetectionDimensions.full - this.ratioRightDown));
          messurePoints[0].foundNormalizedInterpolationX = true;
          messurePoints[0].nomalizedPoint.X = (float)x1;
        }
        else if (messurePoints[3].found)
        {
          x1 = (float)(messurePoints[3].nomalizedPoint.X - ((messurePoints[2].nomalizedPoint.X - messurePoints[3].nomalizedPoint.X) / this.ratioRightTop) * (float)(DetectionDimensions.full - this.ratioRightTop));
          messurePoints[0].foundNormalizedInterpolationX = true;
          messurePoints[0].nomalizedPoint.X = (float)x1;
        }
      }

      //right
      float? x2 = null;
      if (messurePoints[2].found)
      {
        x2 = messurePoints[2].nomalizedPoint.X;
      }
      else if (messurePoints[0].found)
      {
        if (messurePoints[1].found)
        {
          x2 = (float)(messurePoints[1].nomalizedPoint.X + ((messurePoints[1].nomalizedPoint.X - messurePoints[0].nomalizedPoint.X) / (float)(DetectionDimensions.full - this.ratioLeftDown)) * this.ratioLeftDown);
          messurePoints[2].foundNormalizedInterpolationX = true;
          messurePoints[2].nomalizedPoint.X = (float)x2;
        }
        else if (messurePoints[3].found)
        {
          x2 = (float)(messurePoints[3].nomalizedPoint.X + ((messurePoints[3].nomalizedPoint.X - messurePoints[0].nomalizedPoint.X) / (float)(DetectionDimensions.full - this.ratioLeftTop)) * this.ratioLeftTop);
          messurePoints[2].foundNormalizedInterpolationX = true;
          messurePoints[2].nomalizedPoint.X = (float)x2;
        }
      }
      if (x1 != null && x2 != null)
      {
        fullwidth = x2 - x1;
        if (!takeCalibrationSnapshot)
        {
          //add sight
          x1 = x1 + (float)((fullwidth / 100) * this.ratioLeftOffset);
          x2 = x2 - (float)((fullwidth / 100) * this.ratioRightOffset);
        }
        fullwidth = x2 - x1;
        var xFromMiddleToLeft = middlePoint.X - (float)x1;
        percentX = (float)(DetectionDimensions.full / (float)fullwidth * xFromMiddleToLeft);
        oneStepPercentX = (float)Math.Round((xFromMiddleToLeft / (float)percentX * 1 / DetectionDimensions.full), 2);
        // Missing points 1 and 3 get an X at the ratioLeftTop and ratioRightTop shares of the
        // trimmed width.
        if (!messurePoints[1].found)
        {
          messurePoints[1].nomalizedPoint.X = (float)x1 + (float)fullwidth / DetectionDimensions.full * this.ratioLeftTop;
          messurePoints[1].foundNormalizedInterpolationX = true;
        }
        if (!messurePoints[3].found)
        {
          messurePoints[3].nomalizedPoint.X = (float)x1 + (float)fullwidth / DetectionDimensions.full * this.ratioRightTop;
          messurePoints[3].foundNormalizedInterpolationX = true;
        }
      }
      return percentX;
    }

    /// <summary>
    /// Negates the roll angle and stores it in lastAngle, which is also what it returns.
    /// </summary>
    public float wiiAngleToRotateAngle1(float rotationAngle, WiimoteState ws)
    {
      float rotationCorrection = rotationAngle;
      if (rotationAngle > 0)
      {
        rotationCorrection = 0 - rotationCorrection;
      }
      else
      {
        rotationCorrection = 0 - rotationCorrection;
      }
      this.lastAngle = rotationCorrection;
      return this.lastAngle.GetValueOrDefault();
    }

    /// <summary>
    /// Negates the roll angle but stores it in lastAngle only while all accelerometer components
    /// lie inside ±1 and X and Z agree within 0.3; otherwise it returns the previous lastAngle, or
    /// 0 if none is set.
    /// </summary>
    public float wiiAngleToRotateAngle2(float rotationAngle, WiimoteState ws)
    {
      float rotationCorrection = rotationAngle;
      if (rotationAngle > 0)
      {
        rotationCorrection = 0 - rotationCorrection;
      }
      else
      {
        rotationCorrection = 0 - rotationCorrection;
      }
      if (ws.AccelState.Values.X < 1f && ws.AccelState.Values.X > -1f &&
        ws.AccelState.Values.Y < 1f && ws.AccelState.Values.Y > -1f &&
        ws.AccelState.Values.Z < 1f && ws.AccelState.Values.Z > -1f
        )
      {
        var vaX = ws.AccelState.Values.X;
        var vaY = ws.AccelState.Values.Y;
        var vaZ = ws.AccelState.Values.Z;
        if (
          (
            vaX < 0 && MathHelper.isNearBy(Math.Abs(vaX), vaZ, 0.3f)
          ) ||
          (
            vaX > 0 && MathHelper.isNearBy(1 - vaX, vaZ, 0.3f)
          )
        )
        {
          if (lastAngle is null || !float.IsInfinity((float)lastAngle))
          {
            this.lastAngle = rotationCorrection;
          }
        }
      }
      return this.lastAngle.GetValueOrDefault();
    }

    /// <summary>
    /// Smooths the roll angle and moves lastAngle toward its negation at a limited rate. Outside
    /// 360 mode, three steps of 0.012 run per report, so lastAngle moves at most 0.036 degrees; in
    /// 360 mode no steps run unless a big step is allowed. A big step allows 10000 steps, which
    /// ends within one step of the target.
    /// </summary>
    public float? wiiAngleToRotateAngle(float rotationAngle, WiimoteState ws)
    {
      rotationAngle = kalle.filter(rotationAngle, true);
      var foundSensors = 0;
      for (var i = 0; i < ws.IRState.IRSensors.Length; i++)
      {
        if (ws.IRState.IRSensors[i].Found)
        {
          foundSensors++;
        }
      }
      if (rotationAngle > 0)
      {
        rotationAngle = 0 - rotationAngle;
      }
      else
      {
        rotationAngle = 0 - rotationAngle;
      }
      // rotationSpeed is the absolute change of percentX since the last report; LastPercentX and
      // LastPercentY are updated only while an aim exists.
      float? rotationSpeed = null;
      if (this.percentX != null && this.percentY != null)
      {
        var valX = ((float)this.percentX - this.LastPercentX);
        rotationSpeed = (float)Math.Sqrt(valX * valX);
        this.LastPercentX = (float)this.percentX;
        this.LastPercentY = (float)this.percentY;
      }
      if (lastAngle is null || float.IsInfinity((float)lastAngle))
      {
        this.lastAngle = rotationAngle;
      }
      if (lastTmpAngle is null || float.IsInfinity((float)lastTmpAngle))
      {
        this.lastTmpAngle = rotationAngle;
      }
      // Fast aim movement, accelerometer readings where |X| is not near 1 - |Z| within 0.55, or
      // any component beyond ±1.08 cancel a pending big step and its timers.
      if (rotationSpeed > 1)
      {
        lastAngleBigStep = false;
        angleCorrectionTimestampToRight = null;
        angleCorrectionTimestampToLeft = null;
      }
      if (
        !MathHelper.isNearBy(Math.Abs(ws.AccelState.Values.X), (1 - Math.Abs(ws.AccelState.Values.Z)), 0.55f)
      )
      {
        lastAngleBigStep = false;
        angleCorrectionTimestampToRight = null;
        angleCorrectionTimestampToLeft = null;
      }
      var hardLimit = 1.08f;
      if (ws.AccelState.Values.X > hardLimit || ws.AccelState.Values.X < (0 - hardLimit))
      {
        lastAngleBigStep = false;
        angleCorrectionTimestampToRight = null;
        angleCorrectionTimestampToLeft = null;
      }
      if (ws.AccelState.Values.Y > hardLimit || ws.AccelState.Values.Y < (0 - hardLimit))
      {
        lastAngleBigStep = false;
        angleCorrectionTimestampToRight = null;
        angleCorrectionTimestampToLeft = null;
      }
      if (ws.AccelState.Values.Z > hardLimit || ws.AccelState.Values.Z < (0 - hardLimit))
      {
        lastAngleBigStep = false;
        angleCorrectionTimestampToRight = null;
        angleCorrectionTimestampToLeft = null;
      }
      double maxAngleChangeCalib360 = commonKonfigurator.getThreeHundredAndSixtyRotation() ? 0 : 2.4;

      // Both values scale angleTollerance: the first equals it, the second is 1.2 times it.
      var confAngleCalib360 = this.angleTollerance / 100 * 100;
      var confAngleCalib360_2 = this.angleTollerance * 1.2f;
      var bigStepWaitTime = commonKonfigurator.getThreeHundredAndSixtyRotation() ? DetectionDimensions.bigStepWaitTime360 : DetectionDimensions.bigStepWaitTime180;
      var now = Stopwatch.GetTimestamp();
      // A big step toward a lower angle is allowed when lastAngle lies at least the tolerance
      // above the new angle, the new angle is within 1.2 times the tolerance of last report's raw
      // angle, and this has held since before now minus the wait time. The opposite case mirrors
      // it with the other timestamp; any other case clears both.
      if ((lastAngle >= rotationAngle + confAngleCalib360) && rotationAngle <= lastTmpAngle + confAngleCalib360_2 && rotationAngle >= lastTmpAngle - confAngleCalib360_2)
      {
        angleCorrectionTimestampToLeft = null;
        //give it a tiny extra time for controll detection
        long minTimeToConnect = now - bigStepWaitTime;
        if (minTimeToConnect > angleCorrectionTimestampToRight)
        {
          maxAngleChangeCalib360 = 10000;
          lastAngleBigStep = true;
        }
      }
      else if (lastAngle <= rotationAngle - confAngleCalib360 && rotationAngle <= lastTmpAngle + confAngleCalib360_2 && rotationAngle >= lastTmpAngle - confAngleCalib360_2)
      {
        angleCorrectionTimestampToRight = null;
        //give it a tiny extra time for controll detection
        long minTimeToConnect = now - bigStepWaitTime;
        if (minTimeToConnect > angleCorrectionTimestampToLeft)
        {
          maxAngleChangeCalib360 = 10000;
          lastAngleBigStep = true;
        }
      }
      else
      {
        lastAngleBigStep = false;
        angleCorrectionTimestampToRight = null;
        angleCorrectionTimestampToLeft = null;
      }
      this.lastTmpAngle = rotationAngle;
      var angleStep = 0.012f;
      if (Math.Abs((float)this.lastAngle - rotationAngle) > angleStep)
      {
        for (int i = 0; i < maxAngleChangeCalib360; i++)
        {
          if (this.lastAngle > rotationAngle)
          {
            this.lastAngle = this.lastAngle - angleStep;
          }
          else
          {
            this.lastAngle = this.lastAngle + angleStep;
          }
        }
      }
      // A cleared timestamp restarts at now, so the wait time counts from the first report of a
      // deviation.
      if (angleCorrectionTimestampToRight is null)
      {
        angleCorrectionTimestampToRight = now;
      }
      if (angleCorrectionTimestampToLeft is null)
      {
        angleCorrectionTimestampToLeft = now;
      }
      if (foundSensors == 0)
      {
        return lastAngle;
      }
      return new float?((float)this.lastAngle);
    }

    /// <summary>
    /// Returns four new slots in index order 0 to 3, each in MessurePoint's initial state.
    /// </summary>
    public static List<MessurePoint> create4MessurePoints()
    {
      var realMP = new List<MessurePoint>();
      for (int i = 0; i < 4; i++)
      {
        realMP.Add(new MessurePoint());
      }
      return realMP;
    }

    /// <summary>
    /// Checks pairwise ordering of found slots: point 0 must not lie right of 1, 2 or 3, above 1 or
    /// below 3 in Y. Point 1 must not lie right of 2 or below 2 or 3 in Y, and point 2 must not lie
    /// left of 3 or below 3 in Y. Each failing pair has both slots cleared and makes the result
    /// false. Checks run in order, so a pair cleared earlier skips later checks involving it.
    /// Example: point 0 at X 400 and point 2 at X 350 clears both.
    /// </summary>
    private Boolean pausiblilityCheck(ref List<MessurePoint> messurePoints)
    {
      Boolean status = true;
      if (messurePoints[0].found)
      {
        if (messurePoints[1].found)
        {
          if (messurePoints[0].nomalizedPoint.X > messurePoints[1].nomalizedPoint.X || messurePoints[0].nomalizedPoint.Y < messurePoints[1].nomalizedPoint.Y)
          {
            messurePoints[0].found = false;
            messurePoints[1].found = false;
            status = false;
          }
        }
        if (messurePoints[2].found)
        {
          if (messurePoints[0].nomalizedPoint.X > messurePoints[2].nomalizedPoint.X)
          {
            messurePoints[0].found = false;
            messurePoints[2].found = false;
            status = false;
          }
        }
        if (messurePoints[3].found)
        {
          if (messurePoints[0].nomalizedPoint.X > messurePoints[3].nomalizedPoint.X || messurePoints[0].nomalizedPoint.Y > messurePoints[3].nomalizedPoint.Y)
          {
            messurePoints[0].found = false;
            messurePoints[3].found = false;
            status = false;
          }
        }
      }
      if (messurePoints[1].found)
      {
        if (messurePoints[0].found)
        {
          if (messurePoints[1].nomalizedPoint.X < messurePoints[0].nomalizedPoint.X || messurePoints[1].nomalizedPoint.Y > messurePoints[0].nomalizedPoint.Y)
          {
            messurePoints[1].found = false;
            messurePoints[0].found = false;
            status = false;
          }
        }
        if (messurePoints[2].found)
        {
          if (messurePoints[1].nomalizedPoint.X > messurePoints[2].nomalizedPoint.X || messurePoints[1].nomalizedPoint.Y > messurePoints[2].nomalizedPoint.Y)
          {
            messurePoints[1].found = false;
            messurePoints[2].found = false;
            status = false;
          }
        }
        if (messurePoints[3].found)
        {
          if (messurePoints[1].nomalizedPoint.Y > messurePoints[3].nomalizedPoint.Y)
          {
            messurePoints[1].found = false;
            messurePoints[3].found = false;
            status = false;
          }
        }
      }
      if (messurePoints[2].found)
      {
        if (messurePoints[0].found)
        {
          if (messurePoints[2].nomalizedPoint.X < messurePoints[0].nomalizedPoint.X)
          {
            messurePoints[2].found = false;
            messurePoints[0].found = false;
            status = false;
          }
        }
        if (messurePoints[1].found)
        {
          if (messurePoints[2].nomalizedPoint.X < messurePoints[1].nomalizedPoint.X || messurePoints[2].nomalizedPoint.Y < messurePoints[1].nomalizedPoint.Y)
          {
            messurePoints[2].found = false;
            messurePoints[1].found = false;
            status = false;
          }
        }
        if (messurePoints[3].found)
        {
          if (messurePoints[2].nomalizedPoint.X < messurePoints[3].nomalizedPoint.X || messurePoints[2].nomalizedPoint.Y > messurePoints[3].nomalizedPoint.Y)
          {
            messurePoints[2].found = false;
            messurePoints[3].found = false;
            status = false;
          }
        }
      }
      if (messurePoints[3].found)
      {
        if (messurePoints[0].found)
        {
          if (messurePoints[3].nomalizedPoint.X < messurePoints[0].nomalizedPoint.X || messurePoints[3].nomalizedPoint.Y < messurePoints[0].nomalizedPoint.Y)
          {
            messurePoints[3].found = false;
            messurePoints[0].found = false;
            status = false;
          }
        }
        if (messurePoints[1].found)
        {
          if (messurePoints[3].nomalizedPoint.Y < messurePoints[1].nomalizedPoint.Y)
          {
            messurePoints[3].found = false;
            messurePoints[1].found = false;
            status = false;
          }
        }
        if (messurePoints[2].found)
        {
          if (messurePoints[3].nomalizedPoint.X > messurePoints[2].nomalizedPoint.X || messurePoints[3].nomalizedPoint.Y < messurePoints[2].nomalizedPoint.Y)
          {
            messurePoints[3].found = false;
            messurePoints[2].found = false;
            status = false;
          }
        }
      }
      return status;
    }

    /// <summary>
    /// The preview is drawn only when it is enabled, and then only while the app has focus unless
    /// the setting to show it while unfocused is on.
    /// </summary>
    private Boolean showCamPreview()
    {
      return commonKonfigurator.getShowCamPreview() && ((!commonKonfigurator.getShowCamWhenNotFocused() && AppInfoSingleton.getInstance().getActualAppInfo().isAppFocues) || commonKonfigurator.getShowCamWhenNotFocused());
    }
  }
}
