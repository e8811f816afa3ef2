using SpecificComponents;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Lichtknarre
{
    static class Program
    {
        // Locked while Lichtknarre runs, so a second start sees the first one (named mutexes are not shared between processes under Mono).
        private static FileStream runningLock;

        [STAThread]
        static void Main()
        {
            // The plugin folders and the ini files are given relative to the current directory, meant is the folder of the exe.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // runningLock stays open for the whole run, so the lock is held until the process
            // ends.
            bool isProcessAlreadyRunning = isLichtknarreAlreadyRunning();
            if (!isProcessAlreadyRunning)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // The UI thread for the delayed calls and the plugin callbacks, which start before the main window is shown.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
            // Runs in both cases, so a second start can still hand over its command line; the
            // callback starts the window only for the first.
            CommandlineManager.getInstance().processCommandline(isProcessAlreadyRunning, () =>
            {
                // A second start has handed its command line to the running Lichtknarre and ends here.
                if (isProcessAlreadyRunning) return;

                PlayersManager.getInstance();
                Application.Run(new MainForm());
            });
        }

        /// <summary>
        /// Locks the first byte of a file in the temp folder; an IOException means another process
        /// holds it.
        /// </summary>
        private static bool isLichtknarreAlreadyRunning()
        {
            runningLock = new FileStream(Path.Combine(Path.GetTempPath(), "Lichtknarre.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                runningLock.Lock(0, 1);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}
