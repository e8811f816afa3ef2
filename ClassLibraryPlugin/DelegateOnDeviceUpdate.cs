/*
 * Signature of onDeviceUpdate: a device id with its DeviceInfo and TrackerInfo.
 */
namespace ClassLibraryPlugin
{
    public delegate void DelegateOnDeviceUpdate(string deviceId, DeviceInfo deviceInfo, TrackerInfo trackerInfo);
}
