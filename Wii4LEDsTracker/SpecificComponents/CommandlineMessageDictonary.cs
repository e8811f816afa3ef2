using System.Collections.Generic;

namespace SpecificComponents
{
    /// <summary>
    /// Fixed help and error texts for console commands, looked up by key. Commandline indexes these
    /// dictionaries directly, so renaming a key makes that lookup throw KeyNotFoundException.
    /// </summary>
    internal class CommandlineMessageDictonary
    {
        //The parameters of the CommandlineMessageDictonary class is defined in this section.
        /*
         * This section contains the parameters of the CommandlineMessageDictonary class and their short definition.
         */
        private static CommandlineMessageDictonary instance;
        private static int instanceCreateCount = 0;
        /// <summary>
        /// cmdExplainations containing the needed informations to handle the commandline parameters.
        /// </summary>
        public Dictionary<string, string> cmdExplainations = new Dictionary<string, string>()
        {
            { "setDefaultIROffset", "   > wii4LEDTracker set defaultIrGameOffset {Left Offset} {Right Offset} {Top Offset} {Bottom Offset}\n"+
                                    "     Explaination: set default IR game offset for Wii 2 LED tracking system\n"+
                                    "     Example: Lichtknarre.exe --wii4LEDTracker set defaultIrGameOffset 1.2 1.5 2.3 1.2\n"+
                                    "     Floating values are with dot format. Maximal value:" + DetectionDefaultConst.maxIROffset + " Minimal value:" + DetectionDefaultConst.minIROffset },
            { "setConnectorPlugin", "   > set connectorplugin {player} {connector identifier}\n"+
                                    "     Explaination: set the connector plugin of a player (player 1 is the first)\n"+
                                    "     Example: Lichtknarre.exe --set connectorplugin 1 MouseConnector" }
        };
        /// <summary>
        /// cmdMessage has all from cmdExplaination needed messages.
        /// </summary>
        public Dictionary<string, string> cmdMessages = new Dictionary<string, string>()
        {
            { "defaultIRGameOffsetOutOfRangeOrNotEnoughParam", "\n    > offsets out of range or you missed a parameter. " },
            { "playerDoNotExist", "\n    > this player does not exist. Known players: " },
            { "noDeviceConnected", "\n    > no Wii Remote is connected. " }
        };
        /// <summary>
        /// Function ist returning the CommandlineMessageDictonary instance
        /// </summary>
        /// <returns>The only instance of the CommandlineMessageDictonary.</returns>
        public static CommandlineMessageDictonary getInstance()
        {
            // Created on the first call and reused afterwards.
            if (instance == null)
            {
                instance = new CommandlineMessageDictonary();
            }
            return instance;
        }

        private CommandlineMessageDictonary()
        {
        }
    }
}
