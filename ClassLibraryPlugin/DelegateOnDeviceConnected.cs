/*
 * Signature of a tracker's onDeviceConnected event: device id and tracker info.
 */
namespace ClassLibraryPlugin
{
    public delegate void DelegateOnDeviceConnected(string deviceId, TrackerInfo trackerInfo);
}
