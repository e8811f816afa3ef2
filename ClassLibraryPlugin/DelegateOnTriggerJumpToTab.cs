/*
 * Signature of onTriggerJumpToTab: the device id and its TrackerInfo.
 */
namespace ClassLibraryPlugin
{
    public delegate void DelegateOnTriggerJumpToTab(string deviceId, TrackerInfo trackerInfo);
}
