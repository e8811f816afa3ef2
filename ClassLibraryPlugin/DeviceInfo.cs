/*
 * Snapshot of one device: its id, rumble flag and current button, axis and gyro states, with
 * equality over all of them and a copy that deep-copies each state list.
 */
using System;

namespace ClassLibraryPlugin
{
    public class DeviceInfo
    : IEquatable<DeviceInfo>
    , IDeepClonable<DeviceInfo>
    {
        public string id;
        public bool rumble;
        /// <summary>
        /// Starting with empty lists lets a device built from only an id be compared and copied.
        /// </summary>
        public DeviceButtonList buttonStates = new DeviceButtonList();
        public AxisList axisStates = new AxisList();
        public GyroList gyroStates = new GyroList();
        public DeviceInfo(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// The given lists are stored directly and must not be null, since Equals and
        /// CreateDeepCopy dereference them.
        /// </summary>
        public DeviceInfo(string id, bool rumble, DeviceButtonList buttonStates, AxisList axisStates, GyroList gyroStates)
        {
            this.id = id;
            this.rumble = rumble;
            this.buttonStates = buttonStates;
            this.axisStates = axisStates;
            this.gyroStates = gyroStates;
        }

        public bool Equals(DeviceInfo other)
        {
            return other.id == id
                && other.rumble == rumble
                && other.buttonStates.Equals(buttonStates)
                && other.axisStates.Equals(axisStates)
                && other.gyroStates.Equals(gyroStates);
        }

        public DeviceInfo CreateDeepCopy()
        {
            return new DeviceInfo(id, rumble, buttonStates.CreateDeepCopy(), axisStates.CreateDeepCopy(), gyroStates.CreateDeepCopy());
        }
    }
}
