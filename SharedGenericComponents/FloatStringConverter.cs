using System.Globalization;

namespace SharedGenericComponents
{
    /// <summary>
    /// Converts floats to strings and back in the dot format, whatever the culture of the machine.
    /// </summary>
    public static class FloatStringConverter
    {
        public static string floatToStringWithStandartFormat(this float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static float StringToFloatWithStandartFormat(this string value)
        {
            return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
