// Stand-in for the WiimoteLib library (not served by any registry here): the search for Wii Remotes, which
// finds one remote for every <serial>.json in the folder named by the environment variable WIIMOTE_STANDIN_DIR,
// and the library's exceptions.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace WiimoteLib
{
    public class WiimoteCollection : Collection<Wiimote>
    {
        public void FindAllWiimotes()
        {
            string folder = Environment.GetEnvironmentVariable("WIIMOTE_STANDIN_DIR");
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                foreach (string path in Directory.GetFiles(folder, "*.json").OrderBy(p => p))
                {
                    Add(new Wiimote(path));
                }
            }
            if (Count == 0)
            {
                throw new WiimoteNotFoundException("No Wiimotes found in WIIMOTE_STANDIN_DIR (" + folder + ").");
            }
        }
    }

    public class WiimoteException : Exception
    {
        public WiimoteException(string message) : base(message)
        {
        }
    }

    public class WiimoteNotFoundException : WiimoteException
    {
        public WiimoteNotFoundException(string message) : base(message)
        {
        }
    }

    public class WiimoteDiconnectException : WiimoteException
    {
        public WiimoteDiconnectException(string message) : base(message)
        {
        }
    }
}
