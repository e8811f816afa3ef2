/*
 * An axis identified by id and name, with optional X and Y percentages, that compares by value and
 * copies itself field by field.
 */
using System;

namespace ClassLibraryPlugin
{
    public class Axis
    : IEquatable<Axis>
    , IDeepClonable<Axis>
    {
        public float? percentX;
        public float? percentY;
        public int id;
        public string name;

        public Axis(int id, string name, float? percentX = null, float? percentY = null)
        {
            this.percentX = percentX;
            this.percentY = percentY;
            this.name = name;
            this.id = id;
        }

        /// <summary>
        /// Null percentages match only null, so an axis with percentX null differs from one with
        /// percentX 0; other must not be null.
        /// </summary>
        public bool Equals(Axis other)
        {
            return other.percentX == percentX && other.percentY == percentY && other.id == id && other.name == name;
        }

        public Axis CreateDeepCopy()
        {
            return new Axis(id, name, percentX, percentY);
        }
    }
}
