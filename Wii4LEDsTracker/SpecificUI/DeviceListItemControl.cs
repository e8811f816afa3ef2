/*
 * Shows one device as a 48-pixel-high row with a 64-pixel preview on the left and the device id
 * beside it. A click on the control, its label or its preview raises onTriggerJumpToTab with the
 * id. updatePreview may be called from another thread and marshals to the UI thread once a handle
 * exists. The control owns each preview image it receives and disposes the image it replaces.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpecificUI
{
    //the entry of one device in the device list: its id and a small IR preview, a click jumps to the device tab
    public class DeviceListItemControl : UserControl
    {
        public delegate void DelegateOnTriggerJumpToTab(string deviceId);
        public event DelegateOnTriggerJumpToTab onTriggerJumpToTab;

        private string deviceId;
        private Label deviceIdLabel;
        private PictureBox previewPictureBox;

        public DeviceListItemControl(string deviceId)
        {
            this.deviceId = deviceId;
            this.initComponents();
        }

        private void initComponents()
        {
            this.previewPictureBox = new PictureBox();
            this.previewPictureBox.Dock = DockStyle.Left;
            this.previewPictureBox.Width = 64;
            this.previewPictureBox.BackColor = Color.Black;
            this.previewPictureBox.SizeMode = PictureBoxSizeMode.Zoom;

            this.deviceIdLabel = new Label();
            this.deviceIdLabel.Dock = DockStyle.Fill;
            this.deviceIdLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.deviceIdLabel.Text = this.deviceId;

            this.Size = new Size(200, 48);
            this.Cursor = Cursors.Hand;
            // Docking is laid out from the last added control, so the Left-docked preview takes
            // its strip first and the Fill label gets the rest.
            this.Controls.Add(this.deviceIdLabel);
            this.Controls.Add(this.previewPictureBox);

            this.Click += this.DeviceListItemControl_Click;
            this.deviceIdLabel.Click += this.DeviceListItemControl_Click;
            this.previewPictureBox.Click += this.DeviceListItemControl_Click;
        }

        private void DeviceListItemControl_Click(object sender, EventArgs e)
        {
            this.onTriggerJumpToTab?.Invoke(this.deviceId);
        }

        //called from the thread of the wiimote
        public void updatePreview(Image preview)
        {
            // BeginInvoke returns at once, so the caller is not blocked. Before the handle exists,
            // the image is set directly on the calling thread.
            if (this.IsHandleCreated)
                this.BeginInvoke((Action)(() => this.setPreview(preview)));
            else
                this.setPreview(preview);
        }

        private void setPreview(Image preview)
        {
            // The old image is disposed only after it has been replaced, so the PictureBox never
            // displays a disposed image. Callers must not use an image after passing it in.
            var oldPreview = this.previewPictureBox.Image;
            this.previewPictureBox.Image = preview;
            if (oldPreview != null)
                oldPreview.Dispose();
        }
    }
}
