/*
 * Finds Wiimotes through WiimoteLib, keeps one Device per serial number in the shared device
 * dictionary, and passes each report through that device's detection to the host through
 * onDeviceUpdate. onTrackerInit captures the dispatcher, starts a background Bluetooth search
 * thread and, after two one-second delays, connects and disconnects each found Wiimote once before
 * initWiiRemote creates or rebinds devices. The search callback posts the same delayed sequence
 * back onto the dispatcher. Live reports are recorded and detected unless the device's recorder is
 * playing back, in which case playback feeds invokeDetection instead. Disconnect events unhook
 * handlers and remove the device, and onTrackerDeInit disconnects everything.
 */
using ClassLibraryPlugin;
using SharedGenericComponents;
using SpecificComponents;
using SpecificUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using WiimoteLib;
using static SharedGenericComponents.WiiConnect;

namespace Wii4LEDsTracker
{
    public class Wii4LEDsTracker : TrackerPlugin
    {
        /// <summary>
        /// Runs the blocking WiiConnect search; kept so onTrackerDeInit and the finalizer can
        /// suspend it.
        /// </summary>
        private Thread wiiBluetoothConnectWorkerThread;


        private SettingControl settingControl;
        private Commandline commandline;
        WiimoteCollection mWC;
        /// <summary>
        /// Shared instance keyed by Wiimote serial number; its devicesOnPause flag makes
        /// wm_WiimoteChanged drop reports while devices are being (re)initialized.
        /// </summary>
        DeviceDictonaryManager deviceList = DeviceDictonaryManager.getInstance();


        /// <summary>
        /// Captured in onTrackerInit so the search thread's callback can run initialization on the
        /// thread that loaded the plugin.
        /// </summary>
        private Dispatcher dispatcher;

        public event DelegateOnDeviceConnected onDeviceConnected;
        public event DelegateOnDeviceDisconnected onDeviceDisconnected;
        public event DelegateOnDeviceUpdate onDeviceUpdate;
        public event DelegateOnTriggerJumpToTab onTriggerJumpToTab;

        public void onTrackerInit(MainAppTrackerCMDFassade cmdFassade) //Called when the plugin is loaded at startup
        {
            // Must run before the search thread starts, because that thread's callback uses this
            // dispatcher.
            dispatcher = Dispatcher.CurrentDispatcher;

            var currentProcess = Process.GetCurrentProcess();
            // Raises the priority of the whole host process, not only this plugin.
            currentProcess.PriorityClass = ProcessPriorityClass.High;

            initSettingsControl();
            initWiimoteConnect();
            commandline = Commandline.create();

            // Two chained one-second steps: cleanup first, then initWiiRemote, so devices are
            // first set up about two seconds after init.
            Delay.executeAfter(1000, () =>
            {
                //prepare wiimote (also when it was restarted, cleanup code is not
                //cool to do this, but it is not possible to reset a Wiimote via code,
                //as we do not know the port of the device currently 
                cleanupWeirdDevicesWhichAreDisconnectedHack();

                Delay.executeAfter(1000, () =>
                {
                    initWiiRemote();
                });
            });

        }

        /// <summary>
        /// Replaces mWC with a fresh collection and swallows every discovery error, so with no
        /// Wiimotes the loop below does nothing. Each found Wiimote is connected and immediately
        /// disconnected, and a failure on one is ignored so the rest are still handled.
        /// </summary>
        private void cleanupWeirdDevicesWhichAreDisconnectedHack()
        {
            //create a collection for the Wiimote to join in
            mWC = new WiimoteCollection();

            //find all the Wiimotes connected to the system
            try
            {
                mWC.FindAllWiimotes();
            }
            catch (WiimoteNotFoundException ex)
            {
            }
            catch (WiimoteDiconnectException ex)
            {
            }
            catch (WiimoteException ex)
            {
            }
            catch (Exception ex)
            {
            }


            foreach (var wm in mWC)
            {
                try
                {
                    wm.Connect();
                    wm.Disconnect();
                }
                catch (Exception ex)
                {
                }
            }
        }

        private void initWiimoteConnect()
        {
            // Of the three callbacks, the first posts initWiiRemoteWaitBefore at ApplicationIdle
            // priority so it runs on the dispatcher thread once it is idle; the second does
            // nothing and the third always returns true.
            wiiBluetoothConnectWorkerThread = new Thread(() =>
            {


                //the following function blocks, so we have to use a thread
                WiiConnect.startWiiRemoteSearch(
                (isTr) =>
                {
                    dispatcher.BeginInvoke((Action)(() => initWiiRemoteWaitBefore()), DispatcherPriority.ApplicationIdle);
                },
                () =>
                {

                },
                () =>
                {
                    return true;
                });



            });
            // A background thread does not keep the process alive once the application quits.
            wiiBluetoothConnectWorkerThread.IsBackground = true;
            wiiBluetoothConnectWorkerThread.Priority = ThreadPriority.Highest;
            wiiBluetoothConnectWorkerThread.Start();
        }

        private void initSettingsControl()
        {
            settingControl = new SettingControl();
        }

        public void onTrackerDeInit()//Called before the user quits the application
        {


            // Each device is disconnected and the host told before the list is cleared, so the
            // host sees one disconnect per known serial.
            foreach (KeyValuePair<string, Device> dev in deviceList)
            {
                dev.Value.disconnect();
                onDeviceDisconnected?.Invoke(dev.Key, getTrackerInfo());
            }
            deviceList.Clear();

            // mWC is still null if the application quits before the first delayed cleanup has run.
            if (mWC != null)
            {
                foreach (var wm in mWC)
                {
                    wm.Disconnect();
                }
            }

            if (settingControl != null)
                settingControl.Hide();
            settingControl = null;
            // Suspend throws when the thread is not running; that exception is ignored so deinit
            // always completes.
            try
            {
                if (wiiBluetoothConnectWorkerThread != null)
                    wiiBluetoothConnectWorkerThread.Suspend();
            }
            catch (Exception ex)
            {
            }

        }
        public void reloadIniFiles()
        {
        }

        public UserControl getDeviceListItemControl(string deviceId)
        {
            return deviceList[deviceId].deviceListItemControl;
        }

        public UserControl getTab(string deviceId)
        {
            return deviceList[deviceId].deviceTabControl;
        }
        public void updateAppInfo(AppInfo appInfo)
        {
            AppInfoSingleton.getInstance().setActualAppInfo(appInfo);
        }

        public void updatePlayerInfoForDevice(string deviceId, PlayerInfoForDevice playerInfoForDevice)
        {
            // Updates for serials that are not, or no longer, in the list are dropped.
            if (!deviceList.ContainsKey(deviceId))
                return;
            deviceList[deviceId].playerInfoForDevice = playerInfoForDevice;
            // The host-assigned player index selects the Wiimote's player LED.
            deviceList[deviceId].setPlayerLED(playerInfoForDevice.playerIndex);
        }

        //returns the developername, versionnumber and a discription about the system e.g.
        public TrackerInfo getTrackerInfo()
        {
            string developerName = "Wii 4 IR LED tracking system";
            string versionNumber = "0.6.0";
            string trackerName = "WiiMote";
            string description = "A tracking system using 4 infrared LEDs for wii motes.";
            string moreInformationUrl = "https://lightgun-project.example/en/lightgun-for-the-wii-remote-on-your-pc-computer/";
            List<string> lose_connections_to_plugins = new List<string>() { "WiiSensorBarTracker" };

            List<string> iniFiles = new List<string>() { "TrackerPlugins/Wii4LEDsTracker.ini" };

            // Eleven Wiimote buttons take ids 0 to 10 and the two Nunchuck buttons take 11 and 12;
            // these ids are what the host sees.
            DeviceButtonList button_mapping = new DeviceButtonList()
            {
                //The following Device names might change in the future
                new DeviceButton(0, "home > wiimote", false),
                new DeviceButton(1, "A > wiimote", false),
                new DeviceButton(2, "B > wiimote", false),
                new DeviceButton(3, "1 > wiimote", false),
                new DeviceButton(4, "2 > wiimote", false),
                new DeviceButton(5, "+ > wiimote", false),
                new DeviceButton(6, "- > wiimote", false),
                new DeviceButton(7, "up > wiimote", false),
                new DeviceButton(8, "down > wiimote", false),
                new DeviceButton(9, "left > wiimote", false),
                new DeviceButton(10, "right > wiimote", false),
                new DeviceButton(11, "C > nunchuck", false),
                new DeviceButton(12, "Z > nunchuck", false),

            };

            // Axis 0 is the pointer target computed from the four LEDs and axis 1 is the Nunchuck
            // stick.
            AxisList axis_mapping = new AxisList()
            {
                new Axis(0, "4 LED system target"),
                new Axis(1, "Nunchuck thumbstick")
            };

            GyroList gyro_mapping = new GyroList()
            {
                new Gyro(0, "Wiimote Gyro", 0.0f, 0.0f, 0.0f),
                new Gyro(1, "Nunchuck Gyro", 0.0f, 0.0f, 0.0f),
            };

            // A new TrackerInfo is built on every call, and invokeDetection calls this once per
            // forwarded report.
            TrackerInfo trackerInfo = new TrackerInfo(
                //input
                developerName, versionNumber,
                trackerName, description, moreInformationUrl,
                lose_connections_to_plugins,
                iniFiles,
                button_mapping,
                axis_mapping,
                gyro_mapping,
             CommandlineMessageDictonary.getInstance().cmdExplainations.Values.ToList());


            return trackerInfo;
        }

        public void updateConnectorStatusInfoForDevice(string deviceId, ConnectorStatus status)
        {
            if (!this.deviceList.ContainsKey(deviceId))
                return;
            //wiimotes generally only have one rumble channel, since they do not have left and right rumble, but some emulators, especially the ones I 
            //implemented for rumble support may have left and right rumble chanels
            if (!deviceList[deviceId].recorder.doPlaying)
                if (status.rumbleChannels.Count > 0 && deviceList[deviceId].wm.getRumble() != status.rumbleChannels[0].doRumble)
                    deviceList[deviceId].wm.SetRumble(status.rumbleChannels[0].doRumble);
        }

        public UserControl getSettingsControl()
        {
            return settingControl;
        }

        public Image getDeviceLogo(string deviceId)
        {
            // Reads the embedded resource "<namespace>.Resources.deviceLogo.png" and returns a new
            // Bitmap on each call; deviceId is not used.
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Wii4LEDsTracker).Namespace + ".Resources.deviceLogo.png"));
        }


        //gets called initially, and when a Wiimote is disconnected, or a error is encountered in the program
        //it will call itself in most cases of error, but there is a threshold
        int test = 0;
        private System.Windows.Forms.Timer pauseTimer;

        /// <summary>
        /// Re-entry point used by the search callback and by initWiiRemote's disconnect and general
        /// error handlers; it repeats the same cleanup-then-init sequence with one-second gaps.
        /// </summary>
        private void initWiiRemoteWaitBefore()
        {

            Delay.executeAfter(1000, () =>
            {
                cleanupWeirdDevicesWhichAreDisconnectedHack();

                Delay.executeAfter(1000, () =>
                {
                    initWiiRemote();
                });
            });
        }

        private void initWiiRemote()
        {
            // Pauses report handling until 200 ms after each found Wiimote has been processed
            // below.
            if (pauseTimer != null)
                pauseTimer.Stop();
            deviceList.devicesOnPause = true;

            //create a collection for the Wiimote to join in
            mWC = new WiimoteCollection();

            //find all the Wiimotes connected to the system
            try
            {
                // A disconnect error or an unexpected error schedules another full delayed
                // attempt, while not-found and other WiimoteLib errors do not. In every case the
                // loop below still runs over whatever was found.
                mWC.FindAllWiimotes();
            }
            catch (WiimoteNotFoundException ex)
            {
            }
            catch (WiimoteDiconnectException ex)
            {
                initWiiRemoteWaitBefore();
            }
            catch (WiimoteException ex)
            {
            }
            catch (Exception ex)
            {
                initWiiRemoteWaitBefore();
            }

            foreach (var wm in mWC)
            {
                try
                {


                    wm.Connect();


                    // An empty id means no listed device has this serial; the scan compares each
                    // key to the serial.
                    string knownDeviceId = "";

                    foreach (KeyValuePair<string, Device> knownDevice in deviceList)
                    {
                        if (knownDevice.Key == wm.serialNumber)
                        {
                            knownDeviceId = knownDevice.Key;
                        }
                    }

                    // Known serial: the handlers move from the old Wiimote object to the new one,
                    // so reports from the old object stop reaching this class, and the existing
                    // Device, tab and list item are kept.
                    if (knownDeviceId != "")
                    {
                        deviceList[knownDeviceId].wm.WiimoteChanged -= wm_WiimoteChanged;
                        deviceList[knownDeviceId].wm.WiimoteDisconnect -= wm_WiimoteDisconnect;
                        deviceList[knownDeviceId].wm = wm;
                        wm.WiimoteChanged += wm_WiimoteChanged;
                        wm.WiimoteDisconnect += wm_WiimoteDisconnect;
                        deviceList[knownDeviceId].updateIR();
                    }
                    else
                    {
                        // New serial: the recorder's playback callback rebuilds the event args and
                        // goes straight to invokeDetection, so played-back reports are never
                        // recorded again.
                        var dev = Device.create(wm, wm.serialNumber);

                        dev.recorder.onPlaybackEvent((deviceId, state) =>
                        {

                            WiimoteChangedEventArgs e = new WiimoteChangedEventArgs(state.e);

                            invokeDetection(deviceId, state.serialNumber, e);
                        });

                        // The entry is added before the handlers are attached, so the first report
                        // already finds its device.
                        deviceList.Add(wm.serialNumber, dev);

                        wm.WiimoteChanged += wm_WiimoteChanged;
                        wm.WiimoteDisconnect += wm_WiimoteDisconnect;


                        dev.deviceListItemControl.onTriggerJumpToTab += 
                            DeviceListItemControl_onTriggerJumpToTab;
                        onDeviceConnected(wm.serialNumber, getTrackerInfo());
                    }
                }
                catch (Exception ex)
                {
                }

                // Scheduled once per found Wiimote, even when its connect failed; with several
                // Wiimotes, each timer sets the flag to false again.
                Delay.executeAfter(200, () =>
                {
                        deviceList.devicesOnPause = false;
                });
            }
        }

        private void DeviceListItemControl_onTriggerJumpToTab(string deviceId)
        {
            onTriggerJumpToTab?.Invoke(deviceId, getTrackerInfo());
        }

        /// <summary>
        /// Reports for unknown serials are ignored. The handlers are removed from the stored
        /// Wiimote object, the device is disconnected and the host is notified, and the entry is
        /// removed only at the end.
        /// </summary>
        void wm_WiimoteDisconnect(object sender, int e)
        {
            string deviceId = ((Wiimote)sender).serialNumber;
            if (!deviceList.ContainsKey(deviceId))
                return;
            deviceList[deviceId].wm.WiimoteChanged -= wm_WiimoteChanged;
            deviceList[deviceId].wm.WiimoteDisconnect -= wm_WiimoteDisconnect;
            deviceList[deviceId].deviceListItemControl.onTriggerJumpToTab -=
                            DeviceListItemControl_onTriggerJumpToTab;
            deviceList[deviceId].disconnect();
            onDeviceDisconnected(((Wiimote)sender).serialNumber, getTrackerInfo());
            deviceList.Remove(((Wiimote)sender).serialNumber);
        }

        
        List<double> fpsList = new List<double>();
        double fps;
        double time1 = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        double time2 = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        void wm_WiimoteChanged(object sender, WiimoteChangedEventArgs e)
        {
            // Drops reports while initWiiRemote is still setting up devices.
            if (deviceList.devicesOnPause)
                return;
            string deviceId = ((Wiimote)sender).serialNumber;
            string serialNumber = ((Wiimote)sender).serialNumber;
            if (!deviceList.ContainsKey(deviceId))
                return;
            // During playback, live reports are neither recorded nor detected, so the recording is
            // the only input.
            if (!deviceList[deviceId].recorder.doPlaying)
            {
                WiimoteChangedEventArgs etmp = e;
                // The raw report is recorded before detection runs on it.
                lock (etmp)
                {
                    deviceList[deviceId].recorder.recordEvent(serialNumber, etmp);
                    invokeDetection(deviceId, serialNumber, etmp);
                }
            }
        }

        /// <summary>
        /// Shared by live reports and recorder playback. A new DeviceInfo is created for the serial
        /// and filled by detect through ref.
        /// </summary>
        private void invokeDetection(string deviceId, string serialNumber, WiimoteChangedEventArgs etmp)
        {
            try
            {

                DeviceInfo devInfo = new DeviceInfo(serialNumber);

                // Locking on the device's detection object keeps live and playback detection for
                // one device from running at the same time. The list is checked before and after
                // detect because wm_WiimoteDisconnect can remove the device in the meantime.
                lock (deviceList[deviceId].detection)
                {
                    if (!deviceList.ContainsKey(deviceId))
                        return;

                    deviceList[deviceId].detection.detect(ref devInfo, etmp);

                    if (!deviceList.ContainsKey(deviceId))
                        return;

                    // While a calibration snapshot is being taken, neither the tab nor the host
                    // receives updates.
                    if (deviceList[deviceId].detection.takeCalibrationSnapshot == false)
                    {
                        deviceList[deviceId].deviceTabControl.UpdateWiimoteChanged(etmp);

                        onDeviceUpdate(serialNumber, devInfo, getTrackerInfo());
                    }

                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Repeats deinit's thread suspend and Wiimote disconnects, but leaves deviceList alone and
        /// notifies nobody.
        /// </summary>
        ~Wii4LEDsTracker()
        {
            try
            {
                if (wiiBluetoothConnectWorkerThread != null)
                    wiiBluetoothConnectWorkerThread.Suspend();
            }
            catch (Exception ex)
            {
            }

            //disconnect all wiimotes in the safe Destructor so in case of crashes we do not have irgendwelche connections pending
            if (mWC != null)
            {
                foreach (var wm in mWC)
                {
                    wm.Disconnect();
                }
            }
        }
    }
}
