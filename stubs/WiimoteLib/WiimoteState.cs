// Stand-in for the WiimoteLib library (not served by any registry here): the state of a Wii Remote
// as one report gives it, and the settings of the reports. Plain fields, so that it round-trips through JSON.
namespace WiimoteLib
{
    public struct PointF
    {
        public float X, Y;

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Point3F
    {
        public float X, Y, Z;

        public Point3F(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct ButtonState
    {
        public bool A, B, One, Two, Plus, Minus, Home, Up, Down, Left, Right;
    }

    public struct NunchukState
    {
        public bool C, Z;
        // from -0.5 to 0.5 on each axis
        public PointF Joystick;
    }

    public struct AccelState
    {
        // in g
        public Point3F Values;
    }

    public struct IRSensor
    {
        public bool Found;
        // camera pixels, 1024x768
        public PointF RawPosition;
        public int Size;
    }

    public struct IRState
    {
        public IRSensor[] IRSensors;
        public PointF RawMidpoint;
    }

    public class WiimoteState
    {
        public ButtonState ButtonState;
        public NunchukState NunchukState;
        public AccelState AccelState;
        public IRState IRState;

        public WiimoteState()
        {
            IRState.IRSensors = new IRSensor[4];
        }
    }

    public enum IRSensitivity
    {
        WiiLevel1,
        WiiLevel2,
        WiiLevel3,
        WiiLevel4,
        WiiLevel5,
        Maximum
    }

    public enum InputReport
    {
        IRAccel,
        IRExtensionAccel
    }
}
