/*
 * Describes a tracker plugin and the device it serves: names, version, description, tutorial link,
 * incompatible identifiers, ini files, the buttons, axes and gyros it can report, and its
 * commands, with value equality and a partial deep copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClassLibraryPlugin
{
    public class TrackerInfo
    : IEquatable<TrackerInfo>
    , IDeepClonable<TrackerInfo>
    {
        public string name;
        public string version;
        public string deviceName;
        public string description;
        public string tutorialUrl;
        public List<string> incompatibleIdentifiers;
        public List<string> iniFileList;
        public DeviceButtonList possibleButtons;
        public AxisList possibleAxis;
        public GyroList possibleGyros;
        public List<string> commandList;

        public TrackerInfo(string name, string version, string deviceName, string description, string tutorialUrl, List<string> incompatibleIdentifiers, List<string> iniFileList, DeviceButtonList possibleButtons, AxisList possibleAxis, GyroList possibleGyros, List<string> commandList)
        {
            this.name = name;
            this.version = version;
            this.deviceName = deviceName;
            this.description = description;
            this.tutorialUrl = tutorialUrl;
            this.incompatibleIdentifiers = incompatibleIdentifiers;
            this.iniFileList = iniFileList;
            this.possibleButtons = possibleButtons;
            this.possibleAxis = possibleAxis;
            this.possibleGyros = possibleGyros;
            this.commandList = commandList;
        }

        /// <summary>
        /// Compares all eleven fields; the three string lists use SequenceEqual, so ["a","b"] and
        /// ["b","a"] differ, and the button, axis and gyro lists compare pairwise by index. other
        /// and all its lists must not be null.
        /// </summary>
        public bool Equals(TrackerInfo other)
        {
            return other.possibleButtons.Equals(possibleButtons)
                && other.possibleAxis.Equals(possibleAxis)
                && other.name == name
                && other.version == version
                && other.deviceName == deviceName
                && other.description == description
                && other.tutorialUrl == tutorialUrl
                && other.incompatibleIdentifiers.SequenceEqual(incompatibleIdentifiers)
                && other.iniFileList.SequenceEqual(iniFileList)
                && other.possibleGyros.Equals(possibleGyros)
                && other.commandList.SequenceEqual(commandList);
        }

        public TrackerInfo CreateDeepCopy()
        {
            // Only the button, axis and gyro lists are deep-copied; incompatibleIdentifiers,
            // iniFileList and commandList are passed through, so the copy and the original share
            // those three list objects.
            return new TrackerInfo(name, version, deviceName, description, tutorialUrl,incompatibleIdentifiers, iniFileList, possibleButtons.CreateDeepCopy(), possibleAxis.CreateDeepCopy(), possibleGyros.CreateDeepCopy(), commandList);
        }
    }
}
