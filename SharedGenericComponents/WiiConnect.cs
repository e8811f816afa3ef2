using System;
using System.Collections.Generic;
using System.Threading;
using WiimoteLib;

namespace SharedGenericComponents
{
    /// <summary>
    /// Watches for Wii Remotes that newly become available (pairing is the operating system's) and reports each one found.
    /// </summary>
    public static class WiiConnect
    {
        /// <summary>
        /// Blocks while keepSearching returns true; calls onFound(true) for every newly available Wii Remote,
        /// and onSearchFinished when the search ends. An exception of a callback does not end the search.
        /// </summary>
        public static void startWiiRemoteSearch(Action<bool> onFound, Action onSearchFinished, Func<bool> keepSearching)
        {
            HashSet<string> knownSerialNumbers = null;
            while (keepSearching())
            {
                HashSet<string> availableSerialNumbers = new HashSet<string>();
                try
                {
                    WiimoteCollection wiimoteCollection = new WiimoteCollection();
                    wiimoteCollection.FindAllWiimotes();
                    foreach (Wiimote wm in wiimoteCollection)
                    {
                        availableSerialNumbers.Add(wm.serialNumber);
                    }
                }
                catch (WiimoteException)
                {
                }
                foreach (string serialNumber in availableSerialNumbers)
                {
                    // The Wii Remotes available when the search starts are not new.
                    if (knownSerialNumbers == null || knownSerialNumbers.Contains(serialNumber))
                    {
                        continue;
                    }
                    try
                    {
                        onFound(true);
                    }
                    catch (Exception)
                    {
                    }
                }
                knownSerialNumbers = availableSerialNumbers;
                Thread.Sleep(1000);
            }
            onSearchFinished();
        }
    }
}
