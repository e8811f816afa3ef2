/*
 * A list of Axis values that deep-copies by copying each axis into a new AxisList and compares
 * element by element in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClassLibraryPlugin
{
    public class AxisList : List<Axis>
    , IDeepClonable<AxisList>
    , IEquatable<AxisList>
    {
        public AxisList CreateDeepCopy()
        {
            AxisList output = new AxisList();
            foreach (Axis item in this)
            {
                output.Add(item.CreateDeepCopy());
            }
            return output;
        }

        /// <summary>
        /// Order matters: lists holding the same axes in a different order are unequal, and an
        /// empty list equals any other empty list.
        /// </summary>
        public bool Equals(AxisList other)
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
