/*
 * A tracker device setting holding only its device id, given at construction.
 */
namespace SpecificComponents
{
    public class TrackerPluginDeviceSetting
    {
        public string deviceId;

        public TrackerPluginDeviceSetting(string deviceId)
        {
            this.deviceId = deviceId;
        }
    }
}
