using SharedGenericComponents;

namespace SpecificComponents
{
    internal class DeviceDictonaryManager : EventDictonary<string, Device>
    {
        private static DeviceDictonaryManager deviceDictonaryManager;
        private bool deviceOnPauseMemory = false;

        /// <summary>
        /// This function starts only once a new DeviceDictonaryManager and returns it
        /// </summary>
        /// <returns>The created instance of the DeviceDictonaryManager</returns>
        public static DeviceDictonaryManager getInstance()
        {
            if (deviceDictonaryManager == null)
            {
                deviceDictonaryManager = new DeviceDictonaryManager();
            }
            return deviceDictonaryManager;
        }
        //Delegate for the OnPausedChanged event 
        public delegate void DelegateOnPauseChanged(bool paused);
        //Declaration of the OnPaused event 
        public event DelegateOnPauseChanged onPausedChanged;
        /// <summary>
        /// This function returns the devicesOnPause bool value
        /// </summary>
        public bool devicesOnPause
        {
            get
            {
                return deviceOnPauseMemory;
            }
            set
            {
                // The value is stored before the event is raised, so handlers reading
                // devicesOnPause already see the new state.
                deviceOnPauseMemory = value;
                // The event is raised on every assignment, even when the value does not change.
                // The null check skips it when there are no subscribers.
                if (onPausedChanged != null)
                {
                    onPausedChanged(deviceOnPauseMemory);
                }
            }
        }
    }
}
