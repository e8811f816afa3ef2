/*
 * A named rumble channel with an on/off flag, compared by both fields and copied field by field.
 */
using System;

namespace ClassLibraryPlugin
{
    public class RumbleChannel
        : IEquatable<RumbleChannel>
        , IDeepClonable<RumbleChannel>
    {
        public bool doRumble;
        public string name;

        public RumbleChannel(string name, bool doRumble)
        {
            this.doRumble = doRumble;
            this.name = name;
        }

        public RumbleChannel CreateDeepCopy()
        {
            return new RumbleChannel(name, doRumble);
        }

        public bool Equals(RumbleChannel other)
        {
            // Two channels with the same name but different doRumble values are unequal.
            return (doRumble == other.doRumble) && (name == other.name);
        }
    }
}
