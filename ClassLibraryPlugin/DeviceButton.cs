/*
 * A named button with a numeric id and an enabled flag, compared by all three fields and copied
 * field by field.
 */
using System;

namespace ClassLibraryPlugin
{
    public class DeviceButton
    : IEquatable<DeviceButton>,
        IDeepClonable<DeviceButton>
    {
        public int id;
        public string name;
        public bool enabled;

        public DeviceButton(int id, string name, bool enabled)
        {
            this.id = id;
            this.name = name;
            this.enabled = enabled;
        }

        public bool Equals(DeviceButton other)
        {
            // other must not be null; names compare by string value.
            return other.enabled == enabled && other.id == id && other.name == name;
        }

        public DeviceButton CreateDeepCopy()
        {
            return new DeviceButton(id, name, enabled);
        }
    }
}
