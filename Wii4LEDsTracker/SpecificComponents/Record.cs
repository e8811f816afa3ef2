/*
 * Data carried by a recording. A Record holds events keyed by their tick offset from the start of
 * the record, and each RecEvent pairs a captured WiimoteState with that offset and the
 * controller's serial number. Recorder serializes records to JSON and reads them back.
 */
using System.Collections.Generic;
using WiimoteLib;
using System.Diagnostics;

namespace SpecificComponents
{
    class Record
    {
        public int count = 0;
        public Dictionary<int, RecEvent> recEvents = new Dictionary<int, RecEvent>();
        public long startRecordTimestamp = 0;
        public long endRecordTimestamp = 0;
        public string setting = "";

        /// <summary>
        /// The start time is the Stopwatch tick count at construction, so startRecord creates a new
        /// Record to restart the clock.
        /// </summary>
        public Record()
        {
            this.startRecordTimestamp = Stopwatch.GetTimestamp();
        }
    }

    public class RecEvent
    {
        public WiimoteState e;
        public long timestamp;
        public string serialNumber;

        public RecEvent(WiimoteState e, long timestamp, string serialNumber)
        {
            this.e = e;
            this.timestamp = timestamp;
            this.serialNumber = serialNumber;
        }
    }
}
