/*
 * Wraps one connected Wiimote as a device. It builds the detection, recorder and tab controls for
 * it, registers its id with the common configuration, and keeps the IR report mode in step with
 * the configured intensity. IR images from detection are passed on as previews to the device list
 * item. A separate singleton dictionary holds devices by id and carries a shared pause flag that
 * notifies listeners whenever it is set.
 */
using SpecificUI;
using System.Windows.Forms;
using System.Drawing;
using WiimoteLib;
using SharedGenericComponents;
using ClassLibraryPlugin;
using Newtonsoft.Json;
using CloneExtensions;

namespace SpecificComponents
{
    public class Device
    {
        private CommonKonfigurator commonKonfigurator;

        //UI
        public DeviceListItemControl deviceListItemControl;

        public DeviceTabControl deviceTabControl;

        public Detection detection;

        public Recorder recorder;
        public PlayerInfoForDevice playerInfoForDevice;

        public Wiimote wm;
        public string deviceId;

        /// <summary>
        /// Factory that passes in the shared CommonKonfigurator instance.
        /// </summary>
        public static Device create(Wiimote wm, string deviceId)
        {
            return new Device(CommonKonfigurator.getInstance(), wm, deviceId);
        }


        /// <summary>
        /// Order matters here: components must exist before initEvents subscribes to detection, and
        /// updateIR runs last to apply the current intensity to the controller.
        /// </summary>
        private Device(
           CommonKonfigurator commonKonfigurator,
            Wiimote wm,
            string deviceId
        )
        {
            this.deviceListItemControl = new DeviceListItemControl(deviceId);
            this.commonKonfigurator = commonKonfigurator;
            this.deviceId = deviceId;
            this.wm = wm;

            // Registers the id so it is included when defaults are pushed to all known devices.
            this.commonKonfigurator.addKnownDeviceWhenNotExist(deviceId);

            this.initComponents();
            this.initEvents();
            this.updateIR();
        }

        /// <summary>
        /// Stops reacting to configuration changes and sets all four LED bits (mask 15). The
        /// detection subscription stays attached.
        /// </summary>
        public void disconnect()
        {
            this.commonKonfigurator.onConfigurationChanged -= this.CommonKonfigurator_onConfigurationChanged;
            wm.SetLEDs(15);
        }

        ~Device()
        {
            this.commonKonfigurator.onConfigurationChanged -= this.CommonKonfigurator_onConfigurationChanged;
            this.detection.onWiiMoteIrGraphicUpdate -= this.Detection_onWiiMoteIrGraphicUpdate;
        }

        private void initComponents()
        {
            // Detection and recorder are keyed by the controller's serial number, not by the
            // deviceId argument.
            this.detection = new Detection(this.wm.serialNumber, this.wm);
            this.recorder = new Recorder(this.wm.serialNumber, this.wm);
            this.deviceTabControl = new DeviceTabControl(this.wm, this.detection, this.recorder);
        }

        public void updateIR()
        {
            var intensity = this.commonKonfigurator.getIRIntensitivity();
            // Re-applies the report type with the configured IR sensitivity. It is called at
            // construction and on every configuration change.
            this.wm.SetReportType(InputReport.IRExtensionAccel, intensity, true);
        }

        private void initEvents()
        {
            this.commonKonfigurator.onConfigurationChanged += this.CommonKonfigurator_onConfigurationChanged;
            this.detection.onWiiMoteIrGraphicUpdate += this.Detection_onWiiMoteIrGraphicUpdate;
        }

        private void Detection_onWiiMoteIrGraphicUpdate(Image graphic, string deviceId)
        {
            // Passes a clone, so the list item holds its own Image instance, separate from the one
            // Detection supplied.
            this.deviceListItemControl.updatePreview((Image)graphic.Clone());
        }

        private void CommonKonfigurator_onConfigurationChanged()
        {
            updateIR();
        }

        /// <summary>
        /// Converts a zero-based player index into the value passed to SetLEDs; for example, index
        /// 0 becomes 1 and index 3 becomes 4.
        /// </summary>
        public void setPlayerLED(int playerIndex)
        {
            playerIndex += 1;
            this.wm.SetLEDs(playerIndex);
        }
    }
    
    class DeviceDictonaryManager : EventDictonary<string, Device>
    {
        private static DeviceDictonaryManager deviceDictonaryManager;
        private bool deviceOnPauseMemory;

        public delegate void DelegateOnPauseChanged(bool paused);

        public event DelegateOnPauseChanged onPausedChanged;

        public static DeviceDictonaryManager getInstance()
        {
            if(deviceDictonaryManager == null)
            {
                deviceDictonaryManager = new DeviceDictonaryManager();
            }

            return deviceDictonaryManager;
        }

        /// <summary>
        /// The setter raises onPausedChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool devicesOnPause {
            get
            {
                return deviceOnPauseMemory;
            }
            set
            {
                deviceOnPauseMemory = value;
                if (onPausedChanged != null)
                {
                    onPausedChanged(deviceOnPauseMemory);
                }
            }
        }
    }
}
