/*
 * Signature of a tracker's onDeviceDisconnected event: device id and tracker info.
 */
namespace ClassLibraryPlugin
{
    public delegate void DelegateOnDeviceDisconnected(string deviceId, TrackerInfo trackerInfo);
}
