/*
 * List of Gyro readings that deep-copies each reading into a new GyroList and compares two lists
 * pairwise by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClassLibraryPlugin
{
    public class GyroList : List<Gyro>
    , IDeepClonable<GyroList>
    , IEquatable<GyroList>
    {
        public GyroList CreateDeepCopy()
        {
            GyroList output = new GyroList();
            foreach (Gyro item in this)
            {
                output.Add(item.CreateDeepCopy());
            }
            return output;
        }

        /// <summary>
        /// Unequal counts return false at once; otherwise the first mismatching index, in order,
        /// decides.
        /// </summary>
        public bool Equals(GyroList other)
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
