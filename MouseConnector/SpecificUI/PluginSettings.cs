/*
 * Builds a two-column table of labeled editors for one player's Konfigurator, where the player is
 * chosen by a 1-based number in playerUpDown. showPlayer loads that player's values into the
 * controls. While it does so, the loading flag is set so that the change handlers stay silent.
 * Every editor except the player selector is wired in addRow to onSettingChanged, which writes all
 * controls back to the Konfigurator. getKonfigurator always reads the player from playerUpDown, so
 * showPlayer must set that number before it reads anything. setCmdFassade reloads the current
 * player so the connector list can include the main app's connectors.
 */
using ClassLibraryPlugin;
using SpecificComponents;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SpecificUI
{
    /**
     * The settings page of the mouse connector: pick a player and edit its Konfigurator settings.
     * Every change is written at once to ConnectorPlugins/mouseConnector.ini by the Konfigurator.
     */
    public class PluginSettings : UserControl
    {
        /// <summary>
        /// Bounds playerUpDown, so the highest player number 99 maps to index 98.
        /// </summary>
        private const int maxPlayerCount = 99; //as the main app's PlayersManager.MAX_PLAYER_COUNT

        /// <summary>
        /// Null until setCmdFassade is called; until then the connector list holds only "none" and
        /// the player's configured value.
        /// </summary>
        private MainAppConnectorCMDFassade cmdFassade;
        /// <summary>
        /// True while showPlayer fills the controls. Setting, for example,
        /// keySchemaComboBox.SelectedIndex fires SelectedIndexChanged. Without this flag,
        /// onSettingChanged would save controls that still show the previous player over the new
        /// player's settings.
        /// </summary>
        private bool loading;

        private TableLayoutPanel table = new TableLayoutPanel();
        private NumericUpDown playerUpDown = new NumericUpDown();
        private ComboBox keySchemaComboBox = new ComboBox();
        private ComboBox displayComboBox = new ComboBox();
        private CheckBox invertPositionXCheckBox = new CheckBox();
        private CheckBox invertPositionYCheckBox = new CheckBox();
        private NumericUpDown adjustXUpDown = new NumericUpDown();
        private NumericUpDown adjustYUpDown = new NumericUpDown();
        private CheckBox usePresentationModeCheckBox = new CheckBox();
        private NumericUpDown presentationModeSensitivityUpDown = new NumericUpDown();
        private NumericUpDown inputPerSecondCutOffForAxisUpDown = new NumericUpDown();
        private NumericUpDown inputPerSecondCutoffButtonInputUpDown = new NumericUpDown();
        private CheckBox rumbleACheckBox = new CheckBox();
        private CheckBox rumbleBCheckBox = new CheckBox();
        private ComboBox switchToConnectorAfterSecComboBox = new ComboBox();

        public PluginSettings()
        {
            table.ColumnCount = 2;
            table.AutoSize = true;
            table.Dock = DockStyle.Top;
            AutoSize = true;
            Controls.Add(table);

            playerUpDown.Minimum = 1;
            playerUpDown.Maximum = maxPlayerCount;
            // Items are added in enum declaration order. showPlayer and onSettingChanged cast
            // directly between the enum and SelectedIndex, so item i must correspond to enum value
            // i.
            foreach (Konfigurator.KeySchemaEnum keySchema in Enum.GetValues(typeof(Konfigurator.KeySchemaEnum)))
            {
                keySchemaComboBox.Items.Add(getDescription(keySchema));
            }
            // Labels are 1-based, e.g. "1: 1920x1080 (primary)", but the item index is the
            // Screen.AllScreens index stored as displayIndex. The list is read once here, so
            // screens attached later are not offered.
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                Screen screen = Screen.AllScreens[i];
                displayComboBox.Items.Add((i + 1) + ": " + screen.Bounds.Width + "x" + screen.Bounds.Height + (screen.Primary ? " (primary)" : ""));
            }
            //the adjust is in tenths of a percent, AdjustAxis holds both limits as amounts
            adjustXUpDown.Minimum = adjustYUpDown.Minimum = -(decimal)AdjustAxis.MinAdjustAxis;
            adjustXUpDown.Maximum = adjustYUpDown.Maximum = (decimal)AdjustAxis.MaxAdjustAxis;
            presentationModeSensitivityUpDown.Minimum = 1;
            presentationModeSensitivityUpDown.Maximum = 1000;
            // Stored rates outside 1..1000 are clamped on display by setValue and saved clamped on
            // the next change of any setting.
            inputPerSecondCutOffForAxisUpDown.Minimum = inputPerSecondCutoffButtonInputUpDown.Minimum = 1;
            inputPerSecondCutOffForAxisUpDown.Maximum = inputPerSecondCutoffButtonInputUpDown.Maximum = 1000;

            // With two columns, each addRow fills one row with its label and control in this
            // order.
            addRow("Player", playerUpDown);
            addRow("Key schema", keySchemaComboBox);
            addRow("Display", displayComboBox);
            addRow("Invert X", invertPositionXCheckBox);
            addRow("Invert Y", invertPositionYCheckBox);
            addRow("Adjust X (1/10 %)", adjustXUpDown);
            addRow("Adjust Y (1/10 %)", adjustYUpDown);
            addRow("Presentation mode", usePresentationModeCheckBox);
            addRow("Presentation mode sensitivity", presentationModeSensitivityUpDown);
            addRow("Pointer moves per second", inputPerSecondCutOffForAxisUpDown);
            addRow("Button presses per second", inputPerSecondCutoffButtonInputUpDown);
            addRow("Rumble on A", rumbleACheckBox);
            addRow("Rumble on B", rumbleBCheckBox);
            addRow("Switch to connector after a second", switchToConnectorAfterSecComboBox);

            // Switching players reloads the controls instead of saving them. showPlayer itself
            // sets playerUpDown.Value, and the loading check keeps that from re-entering
            // showPlayer.
            playerUpDown.ValueChanged += (sender, e) =>
            {
                if (!loading)
                    showPlayer((int)playerUpDown.Value - 1);
            };
            // Loads player 1 at construction, before any cmdFassade exists.
            showPlayer(0);
        }

        /// <summary>
        /// Adds a label and its control as one table row and hooks the control's change event by
        /// type. DropDownList lets the user pick only listed items, so SelectedIndex and
        /// SelectedItem always name a listed entry.
        /// </summary>
        private void addRow(string text, Control control)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            if (control is ComboBox comboBox)
            {
                comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                comboBox.Width = 400;
                comboBox.SelectedIndexChanged += onSettingChanged;
            }
            if (control is CheckBox checkBox)
                checkBox.CheckedChanged += onSettingChanged;
            // The player selector is excluded. After its value changes, getKonfigurator already
            // returns the new player while the controls still show the old one, so saving here
            // would copy the old player's settings onto the new player.
            if (control is NumericUpDown upDown && upDown != playerUpDown)
                upDown.ValueChanged += onSettingChanged;
            table.Controls.Add(label);
            table.Controls.Add(control);
        }

        /// <summary>
        /// Looks up the enum field named by keySchema.ToString() and returns its
        /// DescriptionAttribute text. Each enum member needs that attribute, or description is null
        /// and reading Description throws.
        /// </summary>
        public static string getDescription(Konfigurator.KeySchemaEnum keySchema)
        {
            DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(
                typeof(Konfigurator.KeySchemaEnum).GetField(keySchema.ToString()), typeof(DescriptionAttribute));
            return description.Description;
        }

        /// <summary>
        /// Reloads the current player so the connector combo box is rebuilt from the main app's
        /// connector list.
        /// </summary>
        public void setCmdFassade(MainAppConnectorCMDFassade cmdFassade)
        {
            this.cmdFassade = cmdFassade;
            showPlayer((int)playerUpDown.Value - 1);
        }

        /// <summary>
        /// Index is playerUpDown.Value - 1, e.g. player 3 gives index 2.
        /// </summary>
        private Konfigurator getKonfigurator()
        {
            return KonfiguratorInstancePool.getInstance().getKonfiguratorFor((int)playerUpDown.Value - 1);
        }

        /**
         * Loads the settings of the player into the controls.
         */
        public void showPlayer(int playerIndex)
        {
            // The flag is set first so none of the assignments below trigger a save; playerUpDown
            // is set next because getKonfigurator reads it.
            loading = true;
            playerUpDown.Value = playerIndex + 1;
            Konfigurator konfigurator = getKonfigurator();
            keySchemaComboBox.SelectedIndex = (int)konfigurator.keySchema;
            //a display that is gone (unplugged) shows the first one, as the Konfigurator loads it
            displayComboBox.SelectedIndex = konfigurator.displayIndex < displayComboBox.Items.Count ? konfigurator.displayIndex : 0;
            invertPositionXCheckBox.Checked = konfigurator.invertPositionX;
            invertPositionYCheckBox.Checked = konfigurator.invertPositionY;
            // setValue clamps to the control's range, e.g. a stored sensitivity of 2000 shows as
            // 1000.
            setValue(adjustXUpDown, (decimal)konfigurator.getAdjustX());
            setValue(adjustYUpDown, (decimal)konfigurator.getAdjustY());
            usePresentationModeCheckBox.Checked = konfigurator.usePresentationMode;
            setValue(presentationModeSensitivityUpDown, (decimal)konfigurator.presentationModeSensitivity);
            setValue(inputPerSecondCutOffForAxisUpDown, konfigurator.inputPerSecondCutOffForAxis);
            setValue(inputPerSecondCutoffButtonInputUpDown, konfigurator.inputPerSecondCutoffButtonInput);
            rumbleACheckBox.Checked = konfigurator.rumbleA;
            rumbleBCheckBox.Checked = konfigurator.rumbleB;

            // Rebuilt on each load because the available connectors can differ between calls;
            // "none" is always the first entry.
            switchToConnectorAfterSecComboBox.Items.Clear();
            switchToConnectorAfterSecComboBox.Items.Add("none");
            if (cmdFassade != null)
            {
                foreach (string pluginIdentifier in cmdFassade.getConnectorInfoList().Keys)
                    switchToConnectorAfterSecComboBox.Items.Add(pluginIdentifier);
            }
            //a configured connector that is not installed stays shown
            if (!switchToConnectorAfterSecComboBox.Items.Contains(konfigurator.switchToConnectorAfterSec))
                switchToConnectorAfterSecComboBox.Items.Add(konfigurator.switchToConnectorAfterSec);
            // Selects by string equality; the value is always present because of the step above.
            switchToConnectorAfterSecComboBox.SelectedItem = konfigurator.switchToConnectorAfterSec;
            // Cleared only after every control holds the new player's values.
            loading = false;
        }

        /// <summary>
        /// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so the
        /// value is clamped first, e.g. 0 for sensitivity becomes 1.
        /// </summary>
        private static void setValue(NumericUpDown upDown, decimal value)
        {
            upDown.Value = Math.Min(upDown.Maximum, Math.Max(upDown.Minimum, value));
        }

        /// <summary>
        /// Writes every control back to the player's Konfigurator, whichever control changed.
        /// </summary>
        private void onSettingChanged(object sender, EventArgs e)
        {
            if (loading)
                return;
            Konfigurator konfigurator = getKonfigurator();
            // Reverses the enum-to-index cast used in showPlayer.
            konfigurator.keySchema = (Konfigurator.KeySchemaEnum)keySchemaComboBox.SelectedIndex;
            konfigurator.displayIndex = displayComboBox.SelectedIndex;
            konfigurator.invertPositionX = invertPositionXCheckBox.Checked;
            konfigurator.invertPositionY = invertPositionYCheckBox.Checked;
            // The setters are called only when the adjust value actually differs, so editing
            // another setting does not call setAdjustX or setAdjustY.
            if (konfigurator.getAdjustX() != (float)adjustXUpDown.Value)
                konfigurator.setAdjustX((float)adjustXUpDown.Value);
            if (konfigurator.getAdjustY() != (float)adjustYUpDown.Value)
                konfigurator.setAdjustY((float)adjustYUpDown.Value);
            konfigurator.usePresentationMode = usePresentationModeCheckBox.Checked;
            konfigurator.presentationModeSensitivity = (float)presentationModeSensitivityUpDown.Value;
            konfigurator.inputPerSecondCutOffForAxis = (int)inputPerSecondCutOffForAxisUpDown.Value;
            konfigurator.inputPerSecondCutoffButtonInput = (int)inputPerSecondCutoffButtonInputUpDown.Value;
            konfigurator.rumbleA = rumbleACheckBox.Checked;
            konfigurator.rumbleB = rumbleBCheckBox.Checked;
            // Choosing "none" stores the literal string "none".
            konfigurator.switchToConnectorAfterSec = (string)switchToConnectorAfterSecComboBox.SelectedItem;
        }
    }
}
