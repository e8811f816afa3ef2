/*
 * Builds a scrollable two-column settings page in which each row is a label and an editor. Every
 * editor is filled from the shared CommonKonfigurator when the page is built and passes each later
 * change straight to the matching setter, with no separate save or cancel step. initComponents
 * creates the table and then one row per setting through addRow, addCheckBox and addNumber, which
 * connect the editor's change event to the setter passed in. Because the table has two columns and
 * fills row by row, the rows appear in the order they are added.
 */
using SpecificComponents;
using System;
using System.Windows.Forms;
using WiimoteLib;

namespace SpecificUI
{
    //the settings page of the plugin, every change goes straight to the CommonKonfigurator
    public class SettingControl : UserControl
    {
        private CommonKonfigurator commonKonfigurator;
        private TableLayoutPanel table;

        public SettingControl()
        {
            // This must be set before initComponents runs, because every row reads its starting
            // value from it.
            this.commonKonfigurator = CommonKonfigurator.getInstance();
            this.initComponents();
        }

        private void initComponents()
        {
            this.table = new TableLayoutPanel();
            this.table.ColumnCount = 2;
            this.table.AutoSize = true;
            this.table.Dock = DockStyle.Fill;
            this.AutoScroll = true;
            this.Controls.Add(this.table);

            var iRSensitivityComboBox = new ComboBox();
            iRSensitivityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            iRSensitivityComboBox.Items.AddRange(new object[] { IRSensitivity.WiiLevel1, IRSensitivity.WiiLevel2, IRSensitivity.WiiLevel3, IRSensitivity.WiiLevel4, IRSensitivity.WiiLevel5, IRSensitivity.Maximum });
            // The starting value is set before the handler is attached, so building the page does
            // not write it back.
            iRSensitivityComboBox.SelectedItem = this.commonKonfigurator.getIRIntensitivity();
            // The cast cannot fail, because the list holds only IRSensitivity values.
            iRSensitivityComboBox.SelectedIndexChanged += (s, e) => this.commonKonfigurator.setIRIntensitivity((IRSensitivity)iRSensitivityComboBox.SelectedItem);
            this.addRow("IR sensitivity", iRSensitivityComboBox);

            this.addCheckBox("Show cam preview", this.commonKonfigurator.getShowCamPreview(), this.commonKonfigurator.setShowCamPreview);
            this.addCheckBox("Show cam preview when the window is not focused", this.commonKonfigurator.getShowCamWhenNotFocused(), this.commonKonfigurator.setShowCamPreviewWhenNotFocused);
            this.addCheckBox("Less bright LED mode", this.commonKonfigurator.getLessBrightLEDModeEnabled(), this.commonKonfigurator.setLessBrightLEDModeEnabled);
            // The field shows no decimals, so the decimal passed in is always whole and the int
            // cast loses nothing.
            this.addNumber("Less bright LED mode buffer length", this.commonKonfigurator.getLessBrightLEDModeBufferLength(), 0, 100, 0, (value) => this.commonKonfigurator.setLessBrightLEDModeBufferLength((int)value));
            this.addNumber("Less bright LED mode IR merge distance", this.commonKonfigurator.getLessBrightLEDModeIRMergeDistance(), 0, 100, 0, (value) => this.commonKonfigurator.setLessBrightLEDModeIRMergeDistance((int)value));
            this.addNumber("Adjust gyro value", this.commonKonfigurator.getAdjustGyroValue(), -180, 180, 0, (value) => this.commonKonfigurator.setAdjustGyroValue((int)value));
            this.addCheckBox("360° rotation", this.commonKonfigurator.getThreeHundredAndSixtyRotation(), this.commonKonfigurator.setThreeHundredAndSixtyRotation);
            this.addCheckBox("Normalize filter", this.commonKonfigurator.getEnableNormalizeFilter(), this.commonKonfigurator.setEnableNormalizeFilter);
            this.addCheckBox("Lens scale factor", this.commonKonfigurator.getEnableLensScaleFactor(), this.commonKonfigurator.setEnableLensScaleFactor);
            // The float setting is converted to decimal for the control and back to float for the
            // setter, within the detection constants' range and at two decimals.
            this.addNumber("Lens scale factor value", (decimal)this.commonKonfigurator.getDefaultLensScaleFactor(), (decimal)DetectionDefaultConst.minLensFactor, (decimal)DetectionDefaultConst.maxLensFactor, 2, (value) => this.commonKonfigurator.setDefaultLensScaleFactor((float)value));
        }

        /// <summary>
        /// The label goes into the left cell and the editor into the right one, so both calls must
        /// stay in this order.
        /// </summary>
        private void addRow(string text, Control control)
        {
            var label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            this.table.Controls.Add(label);
            this.table.Controls.Add(control);
        }

        private void addCheckBox(string text, bool value, Action<bool> onChange)
        {
            var checkBox = new CheckBox();
            // Checked is set before the handler is attached, so the starting value does not call
            // onChange.
            checkBox.Checked = value;
            checkBox.CheckedChanged += (s, e) => onChange(checkBox.Checked);
            this.addRow(text, checkBox);
        }

        private void addNumber(string text, decimal value, decimal minimum, decimal maximum, int decimalPlaces, Action<decimal> onChange)
        {
            var numericUpDown = new NumericUpDown();
            numericUpDown.DecimalPlaces = decimalPlaces;
            // Any nonzero number of decimal places steps by 0.01, and whole-number fields step by
            // 1.
            numericUpDown.Increment = decimalPlaces > 0 ? 0.01m : 1;
            numericUpDown.Minimum = minimum;
            numericUpDown.Maximum = maximum;
            // Value outside Minimum and Maximum would throw, so the stored value is clamped first;
            // for example, a stored 150 in a 0 to 100 field shows 100. The clamped value is
            // written back only when the user changes it.
            numericUpDown.Value = Math.Max(minimum, Math.Min(maximum, value));
            numericUpDown.ValueChanged += (s, e) => onChange(numericUpDown.Value);
            this.addRow(text, numericUpDown);
        }
    }
}
