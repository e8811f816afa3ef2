/*
 * Maps plugin identifier keys to ConnectorInfo entries, with a deep copy, key-based equality and a
 * reverse lookup from connector name to identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClassLibraryPlugin
{
    public class ConnectorInfoList : Dictionary<string, ConnectorInfo>
    , IDeepClonable<Dictionary<string, ConnectorInfo>>
    , IEquatable<Dictionary<string, ConnectorInfo>>
    {
        /// <summary>
        /// The copy is a plain Dictionary, not a ConnectorInfoList, so getPluginIdentifierByName is
        /// not available on it.
        /// </summary>
        public Dictionary<string, ConnectorInfo> CreateDeepCopy()
        {
            Dictionary<string, ConnectorInfo> output = new Dictionary<string, ConnectorInfo>();
            foreach (KeyValuePair<string, ConnectorInfo> item in this)
            {
                output[item.Key] = item.Value.CreateDeepCopy();
            }
            return output;
        }

        public bool Equals(Dictionary<string, ConnectorInfo> other)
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
                // If other lacks the key, FirstOrDefault yields a default pair whose Key is null;
                // for a key "a" that gives "a" != null and the method returns false.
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

        /// <summary>
        /// Returns the key of the first entry whose ConnectorInfo name matches, in dictionary
        /// enumeration order, or null when none does.
        /// </summary>
        public string getPluginIdentifierByName(string name)
        {
            foreach (KeyValuePair<string, ConnectorInfo> entry in this)
            {
                if (entry.Value.name == name)
                {
                    return entry.Key;
                }
            }
            return null;
        }
    }
}
