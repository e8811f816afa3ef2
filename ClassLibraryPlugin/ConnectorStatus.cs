/*
 * Wraps a connector's rumble channel list; equality and deep copy both delegate to
 * RumbleChannelList.
 */
using System;

namespace ClassLibraryPlugin
{
    public class ConnectorStatus
    : IEquatable<ConnectorStatus>
    , IDeepClonable<ConnectorStatus>
    {
        public RumbleChannelList rumbleChannels;

        public ConnectorStatus(RumbleChannelList rumbleChannels)
        {
            this.rumbleChannels = rumbleChannels;
        }

        public ConnectorStatus CreateDeepCopy()
        {
            return new ConnectorStatus(rumbleChannels.CreateDeepCopy());
        }

        public bool Equals(ConnectorStatus other)
        {
            // Equal only when both lists hold equal channels in the same order.
            return rumbleChannels.Equals(other.rumbleChannels);
        }
    }
}
