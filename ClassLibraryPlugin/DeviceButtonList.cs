/*
 * List of DeviceButton items that deep-copies each button into a new DeviceButtonList and compares
 * two lists pairwise by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClassLibraryPlugin
{
    public class DeviceButtonList : List<DeviceButton>
    , IDeepClonable<DeviceButtonList>
    , IEquatable<DeviceButtonList>
    {
        public DeviceButtonList CreateDeepCopy()
        {
            DeviceButtonList output = new DeviceButtonList();
            foreach (DeviceButton item in this)
            {
                output.Add(item.CreateDeepCopy());
            }
            return output;
        }

        /// <summary>
        /// Example: [A, B] and [B, A] have equal counts but fail at index 0, so they are unequal;
        /// an empty list equals an empty list.
        /// </summary>
        public bool Equals(DeviceButtonList other)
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
