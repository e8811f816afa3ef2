/*
 * A named gyro reading with an id and x, y and z components, compared by exact float equality and
 * copied field by field.
 */
using System;

namespace ClassLibraryPlugin
{
    public class Gyro
    : IEquatable<Gyro>
    , IDeepClonable<Gyro>
    {
        public float z;
        public float y;
        public float x;
        public int id;
        public string name;

        public Gyro(int id, string name, float z, float y, float x)
        {
            this.name = name;
            this.id = id;
            this.z = z;
            this.y = y;
            this.x = x;
        }

        public bool Equals(Gyro other)
        {
            // Floats compare exactly, so 0.1f and 0.1000001f differ, and a NaN component makes the
            // gyro unequal even to itself.
            return other.z == z && other.y == y && other.x == x && other.name == name && other.id == id;
        }

        public Gyro CreateDeepCopy()
        {
            return new Gyro(id, name, z, y, x);
        }
    }
}
