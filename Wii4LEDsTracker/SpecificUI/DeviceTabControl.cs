/*
 * One Wiimote's tab: a button row, the serial number followed by live button state, a status line
 * and the IR preview filling the rest. The calibration buttons drive the shared Detection through
 * calibrationState and takeCalibrationSnapshot. The detection's events update the preview and
 * report when a calibration ends. Recording and playback buttons call the Recorder, and
 * updateButtons enables only the buttons that fit its doRecord and doPlaying state. Detection and
 * Wiimote callbacks arrive on other threads and reach the controls through runOnUIThread.
 */
using SpecificComponents;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WiimoteLib;

namespace SpecificUI
{
    //the tab of one device: live buttons, the IR preview with the calibration instructions, the calibrations and the recorder
    public class DeviceTabControl : UserControl
    {
        private Wiimote wm;
        private Detection detection;
        private Recorder recorder;
        /// <summary>
        /// Set after the first stopped record and never cleared; it enables Save once the recorder
        /// is idle.
        /// </summary>
        private bool hasRecord = false;

        private Label buttonStateLabel;
        private Label statusLabel;
        private PictureBox irPictureBox;
        private Button angleCalibrationButton;
        private Button offsetCalibrationButton;
        private Button cancelCalibrationButton;
        private Button startRecordButton;
        private Button stopRecordButton;
        private Button saveRecordButton;
        private Button startPlaybackButton;
        private Button stopPlaybackButton;

        public DeviceTabControl(Wiimote wm, Detection detection, Recorder recorder)
        {
            this.wm = wm;
            this.detection = detection;
            this.recorder = recorder;
            this.initComponents();
            this.initEvents();
            this.updateButtons();
        }

        private void initComponents()
        {
            var buttonPanel = new FlowLayoutPanel();
            buttonPanel.Dock = DockStyle.Top;
            buttonPanel.AutoSize = true;
            this.angleCalibrationButton = this.addButton(buttonPanel, "Angle calibration", this.AngleCalibrationButton_Click);
            this.offsetCalibrationButton = this.addButton(buttonPanel, "Offset calibration", this.OffsetCalibrationButton_Click);
            this.cancelCalibrationButton = this.addButton(buttonPanel, "Cancel calibration", this.CancelCalibrationButton_Click);
            // Each recorder action is followed by updateButtons so the buttons match the
            // recorder's new state.
            this.startRecordButton = this.addButton(buttonPanel, "Start record", (s, e) => { this.recorder.startRecord(); this.updateButtons(); });
            this.stopRecordButton = this.addButton(buttonPanel, "Stop record", (s, e) => { this.recorder.stopRecord(); this.hasRecord = true; this.updateButtons(); });
            // Saving leaves the recorder state unchanged, so the buttons are not refreshed.
            this.saveRecordButton = this.addButton(buttonPanel, "Save record", (s, e) => { this.recorder.saveLastRecord(); this.statusLabel.Text = "Record saved."; });
            this.startPlaybackButton = this.addButton(buttonPanel, "Start playback", this.StartPlaybackButton_Click);
            this.stopPlaybackButton = this.addButton(buttonPanel, "Stop playback", (s, e) => { this.recorder.stopPlaybackInLoop(); this.updateButtons(); });

            this.buttonStateLabel = new Label();
            this.buttonStateLabel.Dock = DockStyle.Top;
            // Shows only the serial number until the first Wiimote report replaces it.
            this.buttonStateLabel.Text = this.wm.serialNumber;

            this.statusLabel = new Label();
            this.statusLabel.Dock = DockStyle.Top;

            this.irPictureBox = new PictureBox();
            this.irPictureBox.Dock = DockStyle.Fill;
            this.irPictureBox.BackColor = Color.Black;
            this.irPictureBox.SizeMode = PictureBoxSizeMode.Zoom;

            this.Size = new Size(640, 520);
            // Reverse docking order: buttonPanel, added last, sits at the top, then the serial
            // label and the status line, and the IR preview fills what remains.
            this.Controls.Add(this.irPictureBox);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.buttonStateLabel);
            this.Controls.Add(buttonPanel);
        }

        private Button addButton(Control parent, string text, EventHandler onClick)
        {
            var button = new Button();
            button.Text = text;
            button.AutoSize = true;
            button.Click += onClick;
            parent.Controls.Add(button);
            return button;
        }

        private void initEvents()
        {
            // Subscribed in the constructor, so events for this detection reach this tab from
            // creation on.
            this.detection.onWiiMoteIrGraphicUpdate += this.Detection_onWiiMoteIrGraphicUpdate;
            this.detection.onCalibrationTakeSnapshotStatusChange += this.Detection_onCalibrationTakeSnapshotStatusChange;
        }

        private void AngleCalibrationButton_Click(object sender, EventArgs e)
        {
            // 0 selects angle calibration here, 1 offset calibration and -1 none. The state is set
            // before the flag that starts snapshots.
            this.detection.calibrationState = 0;
            this.detection.takeCalibrationSnapshot = true;
            this.statusLabel.Text = "Angle calibration running, follow the instructions in the preview.";
        }

        private void OffsetCalibrationButton_Click(object sender, EventArgs e)
        {
            this.detection.calibrationState = 1;
            this.detection.takeCalibrationSnapshot = true;
            this.statusLabel.Text = "Offset calibration running, shoot the blue dots with A or B.";
        }

        private void CancelCalibrationButton_Click(object sender, EventArgs e)
        {
            // Clears the snapshot flag before resetting the state to -1.
            this.detection.takeCalibrationSnapshot = false;
            this.detection.calibrationState = -1;
            this.statusLabel.Text = "Calibration canceled.";
        }

        private void StartPlaybackButton_Click(object sender, EventArgs e)
        {
            // A failure to start playback appears in the status line instead of propagating. The
            // buttons are refreshed in either case.
            try
            {
                this.recorder.startPlaybackInLoop();
            }
            catch (Exception ex)
            {
                this.statusLabel.Text = ex.Message;
            }
            this.updateButtons();
        }

        //called by the detection when a calibration has ended
        private void Detection_onCalibrationTakeSnapshotStatusChange(bool status)
        {
            // Runs on the detection's thread. The state reset happens there directly and only the
            // label update is marshalled; the status argument is not used.
            this.detection.calibrationState = -1;
            this.runOnUIThread(() => this.statusLabel.Text = "Calibration finished.");
        }

        private void Detection_onWiiMoteIrGraphicUpdate(Image graphic, string deviceId)
        {
            this.runOnUIThread(() => this.irPictureBox.Image = graphic);
        }

        //called from the thread of the wiimote, shows the pressed buttons
        public void UpdateWiimoteChanged(WiimoteChangedEventArgs args)
        {
            var ws = args.WiimoteState;
            // Reflection lists the name of every public ButtonState field whose value is true,
            // e.g. A and B held gives "A B". Each such field must be bool for the cast. Nunchuk C
            // and Z are appended, giving for example "buttons: A C  nunchuck: 0.25 -0.10".
            var pressed = ws.ButtonState.GetType().GetFields().Where(f => (bool)f.GetValue(ws.ButtonState)).Select(f => f.Name).ToList();
            if (ws.NunchukState.C) pressed.Add("C");
            if (ws.NunchukState.Z) pressed.Add("Z");
            var text = this.wm.serialNumber + "  buttons: " + string.Join(" ", pressed)
                + "  nunchuck: " + ws.NunchukState.Joystick.X.ToString("0.00") + " " + ws.NunchukState.Joystick.Y.ToString("0.00");
            // The text is built on the Wiimote thread; only the label assignment and the button
            // refresh run on the UI thread, once per Wiimote report.
            this.runOnUIThread(() =>
            {
                this.buttonStateLabel.Text = text;
                this.updateButtons();
            });
        }

        private void updateButtons()
        {
            // Idle means neither recording nor playing; starting either is only offered then, and
            // Save also needs a finished record.
            var idle = !this.recorder.doRecord && !this.recorder.doPlaying;
            this.startRecordButton.Enabled = idle;
            this.stopRecordButton.Enabled = this.recorder.doRecord;
            this.saveRecordButton.Enabled = idle && this.hasRecord;
            this.startPlaybackButton.Enabled = idle;
            this.stopPlaybackButton.Enabled = this.recorder.doPlaying;
        }

        private void runOnUIThread(Action action)
        {
            // Before the handle exists, the action is dropped rather than queued.
            if (this.IsHandleCreated)
                this.BeginInvoke(action);
        }
    }
}
