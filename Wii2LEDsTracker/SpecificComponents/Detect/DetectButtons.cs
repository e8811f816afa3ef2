/*
 * Copies the pressed state of eleven Wiimote buttons and the Nunchuk C and Z buttons from one
 * WiimoteLib update into a fresh DeviceButtonList with fixed ids 0 to 12, which replaces
 * deviceInfo.buttonStates; DetectButtons holds no state, so create just returns a new instance.
 */
using ClassLibraryPlugin;
using WiimoteLib;

namespace SpecificComponents.Detect
{
    class DetectButtons
    {
        public static DetectButtons create()
        {
            return new DetectButtons();
        }

        private DetectButtons()
        {

        }


        /// <summary>
        /// Ids and labels are fixed in this order, so anything keyed by button id depends on it;
        /// the Nunchuk entries are read from NunchukState without checking for an attached
        /// extension.
        /// </summary>
        public void detect(ref DeviceInfo deviceInfo, WiimoteChangedEventArgs args)
        {
            DeviceButtonList deviceButtons = new DeviceButtonList();
            deviceButtons.Add(new DeviceButton(0, "home > wiimote", args.WiimoteState.ButtonState.Home));
            deviceButtons.Add(new DeviceButton(1, "A > wiimote", args.WiimoteState.ButtonState.A));
            deviceButtons.Add(new DeviceButton(2, "B > wiimote", args.WiimoteState.ButtonState.B));
            deviceButtons.Add(new DeviceButton(3, "1 > wiimote", args.WiimoteState.ButtonState.One));
            deviceButtons.Add(new DeviceButton(4, "2 > wiimote", args.WiimoteState.ButtonState.Two));
            deviceButtons.Add(new DeviceButton(5, "+ > wiimote", args.WiimoteState.ButtonState.Plus));
            deviceButtons.Add(new DeviceButton(6, "- > wiimote", args.WiimoteState.ButtonState.Minus));
            deviceButtons.Add(new DeviceButton(7, "up > wiimote", args.WiimoteState.ButtonState.Up));
            deviceButtons.Add(new DeviceButton(8, "down > wiimote", args.WiimoteState.ButtonState.Down));
            deviceButtons.Add(new DeviceButton(9, "left > wiimote", args.WiimoteState.ButtonState.Left));
            deviceButtons.Add(new DeviceButton(10, "right > wiimote", args.WiimoteState.ButtonState.Right));
            deviceButtons.Add(new DeviceButton(11, "C > nunchuck", args.WiimoteState.NunchukState.C));
            deviceButtons.Add(new DeviceButton(12, "Z > nunchuck", args.WiimoteState.NunchukState.Z));
            deviceInfo.buttonStates = deviceButtons;
        }
    }
}
