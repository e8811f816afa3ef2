/*
 * Routes the program's command-line parameters into the shared app status, either directly or
 * through another running instance. processCommandline splits the arguments on "--". A first
 * instance applies them after a delay and then listens on port 12345, while a later instance sends
 * its raw command line to that port instead. The delayed call and the request handler both write
 * through applyAppStatus, so the newest parameters replace earlier ones.
 */
using ClassLibraryPlugin;
using SharedGenericComponents;
using System;
using System.Linq;
using ZetaIpc.Runtime.Client;
using ZetaIpc.Runtime.Server;

namespace SpecificComponents
{
    public class CommandlineManager
    {
        private TrackerPluginKonfigurator trackerPluginKonfigurator;
        private AppInfoStatus appInfoStatus;
        private static CommandlineManager instance;
        private static int instanceCreateCount = 0;

        private IpcServer server;
        private String[] consoleParams;
        private bool isProcessAlreadyRunning;

        /// <summary>
        /// Creates the single instance on first call, built from the other two singletons.
        /// </summary>
        public static CommandlineManager getInstance()
        {
            if (instance == null)
            {
                instance = new CommandlineManager(TrackerPluginKonfigurator.getInstance(), AppInfoStatus.getInstance());
            }
            return instance;
        }

        private CommandlineManager(TrackerPluginKonfigurator trackerPluginKonfigurator, AppInfoStatus appInfoStatus)
        {
            this.appInfoStatus = appInfoStatus;
        }

        private void initInterProcessCommunicaton()
        {
            IpcServer server = new IpcServer();
            server.Start(12345);
            server.ReceivedRequest += new EventHandler<ReceivedRequestEventArgs>((sender, args) =>
            {
                // Parses the received text the same way as the local command line, so both sources
                // give the same array shape.
                consoleParams = args.Request.Split(new[] { @"--" }, StringSplitOptions.None);
                applyAppStatus();

                args.Response = "roger";
                args.Handled = true;
            });
        }

        public void processCommandline(bool isProcessAlreadyRunning, Action finnished)
        {
            this.isProcessAlreadyRunning = isProcessAlreadyRunning;
            String commandlineString = String.Join(" ", Environment.GetCommandLineArgs());
            // Example: "app.exe --a --b" splits into "app.exe ", "a " and "b". The first entry is
            // the program path, and the pieces keep their trailing spaces.
            consoleParams = commandlineString.Split(new[] { @"--" }, StringSplitOptions.None);

            if (this.isProcessAlreadyRunning)
            {
                IpcClient ipcClient = new IpcClient();
                ipcClient.Initialize(port: 12345);
                ipcClient.Send(commandlineString);
            }
            else
            {
                Delay.executeAfter(4000, () =>
                {
                    applyAppStatus();
                    initInterProcessCommunicaton();
                });
            }
            finnished();
        }

        private void applyAppStatus()
        {
            // Read-modify-write: only the parameters and their Unix-seconds timestamp change, and
            // every other AppInfo field is passed back as it was read.
            AppInfo appInfo = appInfoStatus.getActualAppInfoStatus();
            appInfo.consoleParameters = consoleParams;
            appInfo.lastConsoleParametersTimestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            appInfoStatus.setActualAppInfoStatus(appInfo);
        }
    }
}
