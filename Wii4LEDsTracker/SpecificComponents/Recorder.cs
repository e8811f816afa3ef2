/*
 * Records one controller's state changes in memory, saves them as JSON next to the executable, and
 * plays a saved file back in real time. Events are captured only while recording and not playing,
 * and saving is skipped during playback. Playback uses a high-resolution timer that advances an
 * elapsed tick counter and sends every event whose offset has passed, asynchronously, to handlers
 * registered through onPlaybackEvent.
 */
using CloneExtensions;
using Newtonsoft.Json;
using SharedGenericComponents;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WiimoteLib;

namespace SpecificComponents
{
    public class Recorder
    {
        private Record record;
        public bool doRecord = false;
        public bool doPlaying = false;
        private string deviceId;
        private HighResolutionTimer timer;
        private double timerElapsedTime;
        private int index;
        public event EventHandler<RecEvent> onPlaybackEventList;

        /// <summary>
        /// The controller argument is not stored; only the id is kept, and it names the record
        /// file.
        /// </summary>
        public Recorder(string deviceId, Wiimote wm)
        {
            this.deviceId = deviceId;
        }

        /// <summary>
        /// startRecord must have run first, because record is created there.
        /// </summary>
        public void recordEvent(string serialNumber, WiimoteChangedEventArgs e)
        {
            if (doRecord && !doPlaying)
            {
                // Offset in Stopwatch ticks from the start of the record. It is cast to int for
                // the key, and an event with the same key replaces the earlier one.
                long timestamp = Stopwatch.GetTimestamp() - record.startRecordTimestamp;
                RecEvent recEvent = new RecEvent(e.WiimoteState.GetClone(), timestamp, serialNumber);
                record.recEvents[(int)timestamp] = recEvent;
            }
        }

        public void startRecord()
        {
            record = new Record();
            doRecord = true;
        }

        public void stopRecord()
        {
            record.endRecordTimestamp = Stopwatch.GetTimestamp();
            doRecord = false;
        }

        /// <summary>
        /// Writes to BaseDirectory + "\record" + deviceId + ".txt", the same path
        /// startPlaybackInLoop reads; count is filled in just before serializing.
        /// </summary>
        public void saveLastRecord()
        {
            if (doPlaying)
            {
                return;
            }
            record.count = record.recEvents.Count;
            string json = JsonConvert.SerializeObject(record);
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\record" + deviceId + ".txt", json);

        }

        public bool startPlaybackInLoop()
        {
            string json = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "\\record" + deviceId + ".txt");
            Record loadedRecord = JsonConvert.DeserializeObject<Record>(json);

            timer = new HighResolutionTimer(15f);
            timer.UseHighPriorityThread = true;
            timerElapsedTime = 0;
            index = 0;
            doPlaying = true;

            timer.Elapsed += (context, eventArg) =>
            {
                // Converts the timer delay from milliseconds to Stopwatch ticks, the unit of the
                // stored offsets; at a 10 MHz frequency, a 15 ms step adds 150000.
                timerElapsedTime += eventArg.Delay * Stopwatch.Frequency / 1000;

                if (loadedRecord.recEvents.Count > index)
                {
                    var item = loadedRecord.recEvents.ElementAt(index).Value;

                    // Sends every event that is due by now in one pass, so a late tick catches up
                    // instead of lagging further behind.
                    while (item != null && item.timestamp < timerElapsedTime)
                    {
                        if (onPlaybackEventList != null)
                        {
                            onPlaybackEventList.BeginInvoke(this, item, null, null);
                        }
                        index++;
                        item = loadedRecord.recEvents.Count > index ? loadedRecord.recEvents.ElementAt(index).Value : null;
                    }
                }
                else
                {
                    // All events have been sent, so playback stops rather than restarting.
                    this.stopPlaybackInLoop();
                }
            };
            timer.Start();
            return true;
        }

        public void stopPlaybackInLoop()
        {
            timer.Stop(wait: true);
            doPlaying = false;
        }

        /// <summary>
        /// Adapts an Action that takes the device id into a handler for onPlaybackEventList.
        /// </summary>
        public void onPlaybackEvent(Action<String, RecEvent> eventItem)
        {
            onPlaybackEventList += (context, e) =>
            {
                eventItem(deviceId, e);
            };
        }
    }
}
