/*
 * List of RumbleChannel items used by ConnectorInfo and ConnectorStatus; it deep-copies each
 * channel and compares two lists pairwise by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClassLibraryPlugin
{
    public class RumbleChannelList : List<RumbleChannel>
        , IEquatable<RumbleChannelList>
        , IDeepClonable<RumbleChannelList>
    {
        public RumbleChannelList CreateDeepCopy()
        {
            RumbleChannelList output = new RumbleChannelList();
            foreach (RumbleChannel item in this)
            {
                output.Add(item.CreateDeepCopy());
            }
            return output;
        }

        /// <summary>
        /// Example: channels [("left", true)] and [("left", false)] have equal counts but differ at
        /// index 0, so the lists are unequal.
        /// </summary>
        public bool Equals(RumbleChannelList other)
        {
            if (Count != other.Count)
            {
                return false;
            }
            for (int i = 0; i < Count; i++)
            {
                if (!this[i].Equals(other[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
