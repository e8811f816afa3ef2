/*
 * Describes a connector plugin by name, tutorial link, version, ini file names, rumble channels
 * and command names, with value equality and a copy of its channel list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClassLibraryPlugin
{
    public class ConnectorInfo
    : IEquatable<ConnectorInfo>
    , IDeepClonable<ConnectorInfo>
    {
        public string name;
        public string tutorialUrl;
        public string version;
        public List<string> iniFileList;
        public RumbleChannelList possibleRumbleChannels;
        public List<string> commandList;

        public ConnectorInfo(string name, string tutorialUrl, string version, List<string> iniFileList, RumbleChannelList possibleRumbleChannels, List<string> commandList)
        {
            this.name = name;
            this.tutorialUrl = tutorialUrl;
            this.version = version;
            this.iniFileList = iniFileList;
            this.possibleRumbleChannels = possibleRumbleChannels;
            this.commandList = commandList;
        }

        public bool Equals(ConnectorInfo other)
        {
            // The string lists compare with SequenceEqual, so their order counts; other and all
            // its lists must not be null.
            return (name == other.name)
                && (tutorialUrl == other.tutorialUrl)
                && (version == other.version)
                && iniFileList.SequenceEqual(other.iniFileList)
                && possibleRumbleChannels.Equals(other.possibleRumbleChannels)
                && commandList.SequenceEqual(other.commandList);
        }

        public ConnectorInfo CreateDeepCopy()
        {
            // Only the rumble channel list is copied; iniFileList and commandList are the same
            // list objects in both, so changing one changes the other.
            return new ConnectorInfo(name, tutorialUrl, version, iniFileList, possibleRumbleChannels.CreateDeepCopy(), commandList);
        }
    }
}
