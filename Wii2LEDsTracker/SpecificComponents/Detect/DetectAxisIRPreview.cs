/*
 * Draws the per-device IR preview into a bitmap sized 1024 by 768 divided by the quality factor,
 * using a Graphics bound to that bitmap. Callers clear it, draw the page for the current
 * calibration state with showCalibration, and then draw the sensed IR points with showPreviewIRs.
 * showCalibration stores the state, and showPreviewIRs and the mouse handlers check that stored
 * state. States 0 to 4 are info pages with GIF animations loaded at construction, 5 and 12 host
 * clickable setting elements fed by the mouse handlers, 7 to 11 show targets to shoot, and 13
 * shows the finished message. Message texts and the calibration points to plot are set from
 * outside.
 */
using SharedGenericComponents;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using WiimoteLib;

namespace SpecificComponents.Detect
{
    public class DetectAxisIRPreview
    {
        /// <summary>
        /// Public so that DetectAxis can lock and copy it. The preview field is the Graphics bound
        /// to this bitmap, and setPreviewQuality replaces both together.
        /// </summary>
        public Image previewImage;
        public Graphics preview;
        /// <summary>
        /// A single frame index is shared by all animated pages. showCalibration raises it by one
        /// at most once per second, and each page wraps it to its own frame count.
        /// </summary>
        private int animationIndex = 0;
        /// <summary>
        /// Milliseconds since the Unix epoch at the last index change; it stays null until the
        /// first showCalibration call.
        /// </summary>
        private double? lastAnimationIndexChange;

        public static DetectAxisIRPreview create(int quality)
        {
            return new DetectAxisIRPreview(quality);
        }

        /// <summary>
        /// The current preview size in pixels is the default size divided by the quality. Raw IR
        /// coordinates in showPreviewIRs and mouse coordinates are scaled into this same size.
        /// </summary>
        private float IrGraphicActualWidth = 1024f;
        private float IrGraphicActualHeight = 768f;
        private float IrGraphicDefaultWidth = 1024f;
        private float IrGraphicDefaultHeight = 768f;
        /// <summary>
        /// Divisor for the 1024 by 768 default size and for raw IR positions; set by
        /// setPreviewQuality.
        /// </summary>
        public int actualQuality = 2;

        ElDrawer elDrawerIRSensitivityConfigurator = new ElDrawer();
        /// <summary>
        /// A selectable list of six IRSensitivity names, drawn and clickable only on calibration
        /// state 5 through elDrawerIRSensitivityConfigurator.
        /// </summary>
        public ElDrawerSelectElement elValueIRSensitivityFactor = new ElDrawerSelectElement(
            200f,
            460f,
            new List<string> { IRSensitivity.WiiLevel1.ToString(), IRSensitivity.WiiLevel2.ToString(), IRSensitivity.WiiLevel3.ToString(), IRSensitivity.WiiLevel4.ToString(), IRSensitivity.WiiLevel5.ToString(), IRSensitivity.Maximum.ToString() },
            "IR Sensitivity Factor"
        );



        ElDrawer elDrawerCalibrationConfigurator = new ElDrawer();
        /// <summary>
        /// Value elements for the fine-tune page, drawn and clicked through
        /// elDrawerCalibrationConfigurator on calibration state 12.
        /// </summary>
        public ElDrawerValueElement elValueLensScaleFactor = new ElDrawerValueElement(10f, 260f, 1.1232132f, "Lens Scale factor");
        public ElDrawerValueElement elValueOverallOffsetX = new ElDrawerValueElement(10f, 340f, 1.1232132f, "Overall offset X");
        public ElDrawerValueElement elValueOverallOffsetY = new ElDrawerValueElement(10f, 400f, 1.1232132f, "Overall offset Y");
        public ElDrawerValueElement elValueOverallHeight = new ElDrawerValueElement(10f, 460f, 1.1232132f, "Overall Width");
        public ElDrawerValueElement elValueOverallWidth = new ElDrawerValueElement(10f, 520f, 1.1232132f, "Overall Height");
        public ElDrawerValueElement elValueCenterPointOffsetX = new ElDrawerValueElement(10f, 200f, 1.1232132f, "Center Point offset X");
        public ElDrawerValueElement elValueCenterPointOffsetY = new ElDrawerValueElement(10f, 260f, 1.1232132f, "Center Point offset Y");



        /// <summary>
        /// Frames decoded from four GIF files in loadAnimations; info pages 1 to 4 each draw frames
        /// from one of these lists at the top left.
        /// </summary>
        List<Bitmap> okAnimationBitmaps = new List<Bitmap>();
        List<Bitmap> BadAnimation1Bitmaps = new List<Bitmap>();
        List<Bitmap> BadAnimation2Bitmaps = new List<Bitmap>();
        List<Bitmap> watchAimBitmaps = new List<Bitmap>();

        /// <summary>
        /// The last state passed to showCalibration. A value of -1 means no calibration is running,
        /// which turns off message and page drawing and the mouse handling.
        /// </summary>
        int actualCalibrationState = -1;
        /// <summary>
        /// An empty string means the message is not drawn. The error text is drawn at y 20 and the
        /// info text at y 4 in drawCalibrationString's coordinates.
        /// </summary>
        string errorMessage = "";
        string infoMessage = "";
        /// <summary>
        /// Set by updateCalibrationData and plotted on page 12: calibration points in grey with
        /// their key, modified points in light blue.
        /// </summary>
        Dictionary<int, IRLEDCalibrationData> actualCalibrationData = new Dictionary<int, IRLEDCalibrationData>();
        Dictionary<int, IRLEDCalibrationData> actualModifiedData = new Dictionary<int, IRLEDCalibrationData>();

        /// <summary>
        /// loadAnimations runs first and throws if any GIF is missing, so a missing file makes
        /// construction fail before the bitmap exists.
        /// </summary>
        private DetectAxisIRPreview(int quality)
        {
            loadAnimations();
            setPreviewQuality(quality);
            setupElDrawerCalibrationConfigurator();
            setupElDrawerIRSensitivityConfigurator();
        }

        /// <summary>
        /// Creates a new bitmap and Graphics at the reduced size. Quality 2 gives 512 by 384,
        /// quality 4 gives 256 by 192, and quality 3 gives 341 by 256 because the cast truncates
        /// 341.33.
        /// </summary>
        public void setPreviewQuality(int quality)
        {
            this.actualQuality = quality;

            // quality 1, 2, 4
            float qualityFactor = quality;

            // Float division keeps the fraction here; only the Bitmap size below is truncated to
            // whole pixels.
            this.IrGraphicActualWidth = IrGraphicDefaultWidth / qualityFactor;
            this.IrGraphicActualHeight = IrGraphicDefaultHeight / qualityFactor;

            this.previewImage = new Bitmap(
                (int)(IrGraphicActualWidth),
                (int)(IrGraphicActualHeight),
                PixelFormat.Format32bppArgb
            );
            this.preview = Graphics.FromImage(
                this.previewImage
            );
        }

        private void setupElDrawerIRSensitivityConfigurator()
        {
            elDrawerIRSensitivityConfigurator.addElement(elValueIRSensitivityFactor);
        }

        private void setupElDrawerCalibrationConfigurator()
        {
            elDrawerCalibrationConfigurator.addElement(elValueLensScaleFactor);
            elDrawerCalibrationConfigurator.addElement(elValueOverallOffsetX);
            elDrawerCalibrationConfigurator.addElement(elValueOverallOffsetY);
            elDrawerCalibrationConfigurator.addElement(elValueOverallHeight);
            elDrawerCalibrationConfigurator.addElement(elValueOverallWidth);
        }


        /// <summary>
        /// Loads four GIFs from TrackerPlugins/Wii2LEDsTracker, with each path resolved by FileInfo
        /// against the current working directory. Every frame is converted into a Bitmap in that
        /// GIF's list. Each stream is closed only after all its frames are converted, because the
        /// decoder uses the default cache option and may read from the stream as frames are used. A
        /// missing file throws before any stream for it is opened.
        /// </summary>
        private void loadAnimations()
        {
            string fileStrOk = new FileInfo(
                "TrackerPlugins/Wii2LEDsTracker/ok.gif"
            ).FullName.ToString();
            if (File.Exists(fileStrOk) == false)
            {
                throw new Exception("File not exists");
            }
            Stream imageStreamSource = new FileStream(fileStrOk, FileMode.Open, FileAccess.Read, FileShare.Read);
            GifBitmapDecoder decoder = new GifBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            foreach (BitmapFrame bmpSrc in decoder.Frames)
            {
                lock(bmpSrc)
                    okAnimationBitmaps.Add(
                        DrawHelper.BitmapFromSource(
                            bmpSrc
                        )
                    );
            }
            imageStreamSource.Close();

            string fileStrBad1 = new FileInfo(
                "TrackerPlugins/Wii2LEDsTracker/bad1.gif"
            ).FullName.ToString();
            if (File.Exists(fileStrBad1) == false)
            {
                throw new Exception("File not exists");
            }
            imageStreamSource = new FileStream(fileStrBad1, FileMode.Open, FileAccess.Read, FileShare.Read);
            decoder = new GifBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            foreach (BitmapFrame bmpSrc in decoder.Frames)
            {
                lock(bmpSrc)
                    BadAnimation1Bitmaps.Add(
                        DrawHelper.BitmapFromSource(
                            bmpSrc
                        )
                    );
            }
            imageStreamSource.Close();

            string fileStrBad2 = new FileInfo(
                "TrackerPlugins/Wii2LEDsTracker/bad2.gif"
            ).FullName.ToString();
            if (File.Exists(fileStrBad2) == false)
            {
                throw new Exception("File not exists");
            }
            imageStreamSource = new FileStream(fileStrBad2, FileMode.Open, FileAccess.Read, FileShare.Read);
            decoder = new GifBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            foreach (BitmapFrame bmpSrc in decoder.Frames)
            {
                lock(bmpSrc)
                    BadAnimation2Bitmaps.Add(
                        DrawHelper.BitmapFromSource(
                            bmpSrc
                        )
                    );
            }
            imageStreamSource.Close();

            string fileStrBadWatchAim = new FileInfo(
                "TrackerPlugins/Wii2LEDsTracker/watchAim.gif"
            ).FullName.ToString();
            if (File.Exists(fileStrBadWatchAim) == false)
            {
                throw new Exception("File not exists");
            }
            imageStreamSource = new FileStream(fileStrBadWatchAim, FileMode.Open, FileAccess.Read, FileShare.Read);
            decoder = new GifBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            foreach (BitmapFrame bmpSrc in decoder.Frames)
            {
                lock (bmpSrc)
                    watchAimBitmaps.Add(
                        DrawHelper.BitmapFromSource(
                            bmpSrc
                        )
                    );
            }
            imageStreamSource.Close();
        }


        /// <summary>
        /// The state is stored before anything else, even -1, so showPreviewIRs and the mouse
        /// handlers see it. The method then advances the animation clock and, only while a
        /// calibration is running, draws the messages and the page for that state.
        /// </summary>
        public void showCalibration(int calibrationState)
        {
            this.actualCalibrationState = calibrationState;

            // animation change interval
            if (lastAnimationIndexChange == null)
            {
                // The first call only records the time. A later call more than 1000 ms after the
                // last change records the new time and moves to the next frame.
                lastAnimationIndexChange = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
            } else if((lastAnimationIndexChange + 1000) < DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds)
            {
                lastAnimationIndexChange = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
                animationIndex++;
            }

            // show global calibration state
            if (calibrationState == -1) return; // no calibration active

            // draw error message
            if(errorMessage != "")
            {
                // Messages are drawn before the page, so page content is painted over them where
                // the two overlap.
                DrawHelper.drawCalibrationString(ref preview, errorMessage, 4f, 20f, IrGraphicActualWidth, IrGraphicActualHeight);
            }

            // draw info message
            if (infoMessage != "")
            {
                DrawHelper.drawCalibrationString(ref preview, infoMessage, 4f, 4f, IrGraphicActualWidth, IrGraphicActualHeight);
            }


            // Pages by state: 0 to 4 are info pages, 5 is IR sensitivity, 6 is the distance hint,
            // 7 to 10 are the corner targets from CalibrationConst, 11 is the centre target, 12 is
            // fine-tuning and 13 is finished. Any other value draws nothing beyond the messages.
            switch (calibrationState)
            {
                default:
                    break;
                case 0:
                    // The count shown is the number of entries in calibrationTargetsPercent plus
                    // one for the centre cross at state 11, which makes 5 with its four entries.
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "Calibration will start after reading the next info pages.. Read careful:\n" +
                        "\n" +
                        "- The sensor bar or the 2 LEDs must be arranged horizontally.\n" +
                        "- Use the flashing Wiimote to calibrate the 2 IR LEDs or the sensor bar.\n" +
                        "- Always aim from the centre of the screen!!!\n" +
                        "- Do not change position when you shooted the first aim cross!!!\n" +
                        "- Always hold the wii normally without tilting it sideways. \n" +
                        "If you do gangsta style aiming it will fail for sure.\n" +
                        "- The left LED is considered the left and the right the right. \n" +
                        "If you make strange rotations it will go wrong.\n" +
                        "- Make sure you can aim at the entire screen and still see the 2 IR LEDs or the sensor bar.\n" +
                        "- You can test this by aiming at the corners of the screen.\n" +
                        "- If this is not the case, take a step back and try again.\n" +
                        "- In the next calibration steps you should !not! change the distance to the screen,\n" +
                        "otherwise the calibration could be invalid.\n" +
                        "(Actually, this distance should also be the distance for the optimal playing experience. \n" +
                        "Perhaps the 1 LED mode is already implemented and the distance can be smaller.)\n" +
                        "\n" +
                        "Calibration will start after reading the next info pages. \n" +
                        "Continue by pressing A or B button on your wiimote.\n" +
                        "\n" +
                        "(Infopage 1/5) You will encounter " + (CalibrationConst.calibrationTargetsPercent.Count + 1).ToString() +
                        " calibration cross to shoot in the next steps. \nIf you accedantly overjump one retry again." +
                        "",
                        7f, 15f, IrGraphicActualWidth, IrGraphicActualHeight
                    );

                    DrawHelper.drawInfoString(ref preview, "Infopage (1/5)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                case 1:
                    // Three-frame page: the shared index runs 0, 1, 2 and resets to 0 when it
                    // reaches 3. The image is drawn only when more than two frames were loaded, so
                    // that index 2 exists.
                    if(animationIndex > 2)
                    {
                        animationIndex = 0;
                    }
                    if (okAnimationBitmaps.Count > 2)
                        preview.DrawImage(okAnimationBitmaps[animationIndex], 0, 0);
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "Always shoot from center! You need to hit the crosses in the upcomming screens.\n\n" +
                        "(Infopage 2/5) Calibration will start after reading the next info pages. continue with A or B", 8f, 8f, IrGraphicActualWidth, IrGraphicActualHeight);
                    DrawHelper.drawInfoString(ref preview, "Infopage (2/5)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                case 2:
                    // Two-frame page: the index alternates between 0 and 1, and drawing requires
                    // more than one loaded frame so that index 1 exists.
                    if (animationIndex > 1)
                    {
                        animationIndex = 0;
                    }
                    if (BadAnimation1Bitmaps.Count > 1)
                        preview.DrawImage(BadAnimation1Bitmaps[animationIndex], 0, 0);
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "Always shoot from center! You need to hit the crosses in the upcomming screens.\n\n" +
                        "(Infopage 3/5) Calibration will start after reading the next info pages. continue with A or B", 
                        8f, 8f, IrGraphicActualWidth, IrGraphicActualHeight);
                    DrawHelper.drawInfoString(ref preview, "Infopage (3/5)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                case 3:
                    if (animationIndex > 1)
                    {
                        animationIndex = 0;
                    }
                    if (BadAnimation2Bitmaps.Count > 1)
                        preview.DrawImage(BadAnimation2Bitmaps[animationIndex], 0, 0);
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "Always shoot from center! You need to hit the crosses in the upcomming screens.\n\n" +
                        "(Infopage 4/5) Calibration will start after reading the next info pages. continue with A or B", 
                        8f, 8f, IrGraphicActualWidth, IrGraphicActualHeight);
                    DrawHelper.drawInfoString(ref preview, "Infopage (4/5)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                case 4:
                    // Three frames again, with the same reset at 3 and the same frame-count check
                    // as page 1.
                    if (animationIndex > 2)
                    {
                        animationIndex = 0;
                    }
                    if (watchAimBitmaps.Count > 2)
                        preview.DrawImage(watchAimBitmaps[animationIndex], 0, 0);
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "Watch your aim! You need to hit the crosses in the upcomming screens.\n\n" +
                        "(Infopage 5/5) Calibration will start after reading the next info pages. continue with A or B",
                        8f, 8f, IrGraphicActualWidth, IrGraphicActualHeight);
                    DrawHelper.drawInfoString(ref preview, "Infopage (5/5)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                // The sensitivity element is drawn, and reachable by the mouse handlers, only in
                // this state.
                case 5:
                    // IR Sensitivity
                    elDrawerIRSensitivityConfigurator.executeDrawCycle(
                        ref preview
                    );
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "Now we try to fix flickering from your LEDs.\n" +
                        "Increase or decrease IR sensitivity till the LEDs aren't flickering anymore.\n" +
                        "You only want to see 2 LEDs. Else you have reflections. \n" +
                        "Eliminate them manual or play with IR sensitivity here.\n" +
                        "At this point in calibration the wii detection is not accurate but can be used for the sensitivity element.\n" +
                        "\n You can use + as mouse click on your wiiremote or use mouse directly.\n" +
                        "\n(Calibration Step 1/7). continue with A or B",
                        8f, 20f, IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawInfoString(ref preview, "Calibration Step (1/7)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                case 6:
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "Now we need to find out how far you have to stay away from screen.\n" +
                        "Aim all your corners and make sure you can still see the LEDs.\n" +
                        "You will see the LEDs as dots on the screen.\n" +
                        "\n" +
                        "When not, than take a step back.\n" +
                        "\n" +
                        "This way you will not get stuck in the calibration process, as only the \n" +
                        "crosses that have been shot down will be accepted if the LEDs are also visible.\n" +
                        "This is also your playing distance!\n" +
                        "\n(Calibration Step 2/7). continue with A or B",
                        8f, 30f, IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawInfoString(ref preview, "Calibration Step (2/7)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                // With percentDistance 15, this target sits at (85, 15) in CalibrationConst's
                // percentage values. States 8 to 10 use keys 2 to 4 in the same way, giving (15,
                // 15), (85, 85) and (15, 85).
                case 7:
                    // draw lines to hit
                    DrawHelper.drawCalibrationHitpoint(
                        ref preview,
                        CalibrationConst.calibrationTargetsPercent[1].X, // shoot top right
                        CalibrationConst.calibrationTargetsPercent[1].Y,
                        IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "(Calibration Step 3/7). Shoot the cross with A or B",
                        8f, 90f, IrGraphicActualWidth, IrGraphicActualHeight);
                    DrawHelper.drawInfoString(ref preview, "Calibration Step (3/7)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                case 8:
                    // draw lines to hit
                    DrawHelper.drawCalibrationHitpoint(
                        ref preview,
                        CalibrationConst.calibrationTargetsPercent[2].X, // shoot top left
                        CalibrationConst.calibrationTargetsPercent[2].Y,
                        IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "(Calibration Step 4/7). Shoot the cross with A or B",
                        8f, 90f, IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawInfoString(ref preview, "Calibration Step (4/7)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                case 9:
                    // draw lines to hit
                    DrawHelper.drawCalibrationHitpoint(
                        ref preview,
                        CalibrationConst.calibrationTargetsPercent[3].X, // shoot bottom right
                        CalibrationConst.calibrationTargetsPercent[3].Y,
                        IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "(Calibration Step 5/7). Shoot the cross with A or B",
                        8f, 90f, IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawInfoString(ref preview, "Calibration Step (5/7)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                case 10:
                    // draw lines to hit
                    DrawHelper.drawCalibrationHitpoint(
                        ref preview,
                        CalibrationConst.calibrationTargetsPercent[4].X, // shoot bottom left
                        CalibrationConst.calibrationTargetsPercent[4].Y,
                        IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "(Calibration Step 6/7). Shoot the cross with A or B",
                        8f, 90f, IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawInfoString(ref preview, "Calibration Step (6/7)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                // The centre target uses (50, 50), in the same percentage values as the corner
                // targets.
                case 11:
                    // draw lines to hit
                    DrawHelper.drawCalibrationHitpoint(
                        ref preview,
                        50f, 50f, IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawCalibrationString(
                        ref preview,
                        "(Calibration Step 7/7). Shoot the cross with A or B",
                        8f, 90f, IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    DrawHelper.drawInfoString(ref preview, "Calibration Step (7/7)", 0, 95f, IrGraphicActualWidth, IrGraphicActualHeight);
                    break;
                // Fine-tune page: the value elements are drawn first, then the message, then the
                // stored points on top.
                case 12:
                    elDrawerCalibrationConfigurator.executeDrawCycle(
                        ref preview
                    );
                    DrawHelper.drawCalibrationString(
                        ref preview,

                        "Your calibration is now saved!\n" +
                        "Now compare the mouse pointer to your calibration and finetune as you wish!\n" +
                        "\n" +
                        "Modifications will be saved if you press A or B. \n" +
                        "You can click the elements with mouse or use + as mouseclick on the wii remote.",
                        
                        8f, 8f, IrGraphicActualWidth, IrGraphicActualHeight
                    );

                    // Every plotted point is shifted up by 150 pixels, so a middlePoint at (200,
                    // 300) is drawn at (200, 150). Each grey dot is 5 by 5, with its dictionary
                    // key written in red at the same spot.
                    int relativePintPosition = 150;
                    foreach (
                        KeyValuePair<int, IRLEDCalibrationData> data in actualCalibrationData
                    )
                    {
                        preview.FillEllipse(
                            new SolidBrush(Color.FromArgb(65, 65, 65)), data.Value.middlePoint.X, data.Value.middlePoint.Y - relativePintPosition, 5f, 5f
                        );

                        preview.DrawString(
                            data.Key.ToString(),
                            new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Regular),
                            new SolidBrush(Color.Red),
                            data.Value.middlePoint.X,
                            data.Value.middlePoint.Y - relativePintPosition
                        );
                    }

                    // Modified points use the same 150 pixel shift and are drawn after the grey
                    // ones, so a modified point at the same position covers the grey dot.
                    foreach (
                        KeyValuePair<int, IRLEDCalibrationData> data in actualModifiedData
                    )
                    {
                        preview.FillEllipse(
                            new SolidBrush(Color.LightBlue), data.Value.middlePoint.X, data.Value.middlePoint.Y - relativePintPosition, 5f, 5f
                        );
                    }

                    break;
                case 13:
                    DrawHelper.drawCalibrationString(
                        ref preview,

                        "Finnished! Click A or B to close.\n" +
                        "Never move the IR LEDs/sensor bar else the calibration is invalid!",

                        30f, 50f, IrGraphicActualWidth, IrGraphicActualHeight
                    );
                    break;
            }
        }

        /// <summary>
        /// For each sensor reporting Found, draws a 20 by 20 light blue circle at the raw position
        /// divided by actualQuality. For example, raw (512, 384) at quality 2 puts the circle's top
        /// left corner at (256, 192).
        /// </summary>
        public void showPreviewIRs(WiimoteState wiimoteState)
        {
            if (actualCalibrationState != 12) // overlap this in the last calibration, else the system will know the user points wrong after left click.
            {
                foreach (IRSensor irValues in wiimoteState.IRState.IRSensors)
                {
                    if (irValues.Found)
                        preview.FillEllipse(
                            new SolidBrush(Color.LightBlue), (int)(irValues.RawPosition.X / this.actualQuality), (int)(irValues.RawPosition.Y / this.actualQuality), 20, 20
                        );
                }
            }
        }

        /// <summary>
        /// Fills the bitmap with black. Any exception from the Graphics is swallowed, which leaves
        /// the previous content in place and lets the caller continue.
        /// </summary>
        public void clearPreview()
        {
            try
            {
                preview.Clear(Color.Black);
            }
            catch (InvalidOperationException) { 
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// The text appears at the next showCalibration call while a calibration is running;
        /// removeErrorMessage empties it, which stops it being drawn.
        /// </summary>
        public void setErrorMessage(string value)
        {
            errorMessage = value;
        }

        public void removeErrorMessage()
        {
            errorMessage = "";
        }

        /// <summary>
        /// Setting an empty string hides the info text.
        /// </summary>
        public void setInfoMessage(string value)
        {
            infoMessage = value;
        }

        /// <summary>
        /// Converts a point on a surface of the given width and height into preview pixels by way
        /// of percentages. For example, x 960 of width 1920 is 50 percent, which becomes 256 at
        /// quality 2. Only states 12 and 5 use the point, each sending it to its own element
        /// drawer. A width or height of 0 makes the float division produce a non-finite coordinate.
        /// </summary>
        public void setCalibrationMouseMove(float x, float y, float width, float height)
        {
            if (actualCalibrationState == 12 || actualCalibrationState == 5) // overlap this in the last calibration, else the system will know the user points wrong after left click.
            {
                // relative to percents
                float pointPositionPercentX = 100f / width * x;
                float pointPositionPercentY = 100f / height * y;

                // relative to actual ir position
                float pointPositionIrX = IrGraphicActualWidth / 100f * pointPositionPercentX;
                float pointPositionIrY = IrGraphicActualHeight/ 100f * pointPositionPercentY;

                if (actualCalibrationState == 12) this.elDrawerCalibrationConfigurator.setMouseMove(pointPositionIrX, pointPositionIrY);
                if (actualCalibrationState == 5) this.elDrawerIRSensitivityConfigurator.setMouseMove(pointPositionIrX, pointPositionIrY);
            }
        }

        /// <summary>
        /// Uses the same conversion as setCalibrationMouseMove, but applies a click to the element
        /// drawer for state 12 or state 5.
        /// </summary>
        public void setCalibrationMouseClick(float x, float y, float width, float height)
        {
            if (actualCalibrationState == 12 || actualCalibrationState == 5) // overlap this in the last calibration, else the system will know the user points wrong after left click.
            {
                // relative to percents
                float pointPositionPercentX = 100f / width * x;
                float pointPositionPercentY = 100f / height * y;

                // relative to actual ir position
                float pointPositionIrX = IrGraphicActualWidth / 100f * pointPositionPercentX;
                float pointPositionIrY = IrGraphicActualHeight / 100f * pointPositionPercentY;

                if (actualCalibrationState == 12) this.elDrawerCalibrationConfigurator.applyClick(pointPositionIrX, pointPositionIrY);
                if (actualCalibrationState == 5) this.elDrawerIRSensitivityConfigurator.applyClick(pointPositionIrX, pointPositionIrY);
            }
        }

        /// <summary>
        /// Both dictionaries are kept by reference, so later changes the caller makes to them show
        /// on page 12 without another call.
        /// </summary>
        public void updateCalibrationData(Dictionary<int, IRLEDCalibrationData> calibrationData, Dictionary<int, IRLEDCalibrationData> modifiedData)
        {
            this.actualCalibrationData = calibrationData;
            this.actualModifiedData = modifiedData;
        }
    }
}
