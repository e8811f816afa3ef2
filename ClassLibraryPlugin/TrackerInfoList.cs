/*
 * Maps plugin identifier keys to TrackerInfo entries, with a per-entry deep copy and key-based
 * equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClassLibraryPlugin
{
    public class TrackerInfoList : Dictionary<string, TrackerInfo>
    , IDeepClonable<Dictionary<string, TrackerInfo>>
    , IEquatable<Dictionary<string, TrackerInfo>>
    {

        /// <summary>
        /// Returns a plain Dictionary, not a TrackerInfoList, holding a deep copy of each
        /// TrackerInfo under the same key.
        /// </summary>
        public Dictionary<string, TrackerInfo> CreateDeepCopy()
        {
            Dictionary<string, TrackerInfo> output = new Dictionary<string, TrackerInfo>();
            foreach (KeyValuePair<string, TrackerInfo> item in this)
            {
                output[item.Key] = item.Value.CreateDeepCopy();
            }
            return output;
        }

        public bool Equals(Dictionary<string, TrackerInfo> other)
        {
            if (Count != other.Count)
            {
                return false;
            }
            for (int i = 0; i < Count; i++)
            {
                var thisItem = this.ElementAt(i);
                string entryKey1 = thisItem.Key;
                var thisItemValue = thisItem.Value;
                // Looks up the same key in other; a missing key yields a default pair with a null
                // Key, which never equals this key, so the method returns false.
                var otherItem = other.FirstOrDefault(item => item.Key == entryKey1);
                string entryKey2 = otherItem.Key;
                var otherItemValue = otherItem.Value;
                if ((entryKey1 != entryKey2)
                        || (!thisItemValue.Equals(otherItemValue)))
                {
                    return false;
                }
            }
            return true;
        }

    }
}
