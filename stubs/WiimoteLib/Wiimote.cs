// Stand-in for the WiimoteLib library (not served by any registry here): one Wii Remote, simulated by the file
// <serial>.json in the folder named by WIIMOTE_STANDIN_DIR, a JSON array of WiimoteState. Once connected and set
// to continuous reports it raises WiimoteChanged about every 10 ms with the next state of the array (looping),
// re-reads the file when it changes (a half-written file keeps the previous states) and raises WiimoteDisconnect
// when the file is deleted. Its LEDs, rumble and report settings are written to <serial>.out beside it.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WiimoteLib
{
    public class WiimoteChangedEventArgs : EventArgs
    {
        public WiimoteState WiimoteState;

        public WiimoteChangedEventArgs(WiimoteState ws)
        {
            WiimoteState = ws;
        }
    }

    public class Wiimote
    {
        public event EventHandler<WiimoteChangedEventArgs> WiimoteChanged;
        public event EventHandler<int> WiimoteDisconnect;

        public string serialNumber { get; private set; }

        private string path;
        private bool connected;
        private ManualResetEvent reportsStop;
        private object outLock = new object();
        private int leds;
        private bool rumble;
        private InputReport? reportType;
        private IRSensitivity? irSensitivity;
        private bool continuous;

        internal Wiimote(string path)
        {
            this.path = path;
            serialNumber = Path.GetFileNameWithoutExtension(path);
        }

        public void Connect()
        {
            connected = true;
        }

        public void Disconnect()
        {
            connected = false;
            reportsStop?.Set();
            reportsStop = null;
        }

        public void SetLEDs(int leds)
        {
            this.leds = leds;
            writeOut();
        }

        public void SetRumble(bool on)
        {
            rumble = on;
            writeOut();
        }

        public bool getRumble()
        {
            return rumble;
        }

        public void SetReportType(InputReport type, IRSensitivity irSensitivity, bool continuous)
        {
            reportType = type;
            this.irSensitivity = irSensitivity;
            this.continuous = continuous;
            writeOut();
            if (connected && continuous && reportsStop == null)
            {
                ManualResetEvent stop = new ManualResetEvent(false);
                reportsStop = stop;
                Thread thread = new Thread(() => report(stop));
                thread.IsBackground = true;
                thread.Name = "Wiimote " + serialNumber;
                thread.Start();
            }
        }

        private void report(ManualResetEvent stop)
        {
            string text = null;
            JArray states = null;
            int index = 0;
            while (!stop.WaitOne(10))
            {
                if (!File.Exists(path))
                {
                    Disconnect();
                    WiimoteDisconnect?.Invoke(this, 0);
                    return;
                }
                string newText = text;
                try
                {
                    // shared for writing and deleting, so that a writer in this process is not refused
                    using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    {
                        newText = reader.ReadToEnd();
                    }
                }
                catch (IOException)
                {
                }
                if (newText != text)
                {
                    text = newText;
                    try
                    {
                        JArray read = JArray.Parse(newText);
                        if (read.ToObject<WiimoteState[]>().Length > 0)
                        {
                            states = read;
                            index = 0;
                        }
                    }
                    catch (JsonException)
                    {
                        // half written: keep the previous states
                    }
                }
                if (states != null)
                {
                    // a new state object for every report: the callers change the states they get
                    WiimoteChanged?.Invoke(this, new WiimoteChangedEventArgs(states[index].ToObject<WiimoteState>()));
                    index = (index + 1) % states.Count;
                }
            }
        }

        private void writeOut()
        {
            JObject settings = new JObject(
                new JProperty("leds", leds),
                new JProperty("rumble", rumble),
                new JProperty("reportType", reportType?.ToString()),
                new JProperty("irSensitivity", irSensitivity?.ToString()),
                new JProperty("continuous", continuous));
            lock (outLock)
            {
                using (StreamWriter writer = new StreamWriter(new FileStream(Path.ChangeExtension(path, ".out"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)))
                {
                    writer.Write(settings.ToString());
                }
            }
        }
    }
}
