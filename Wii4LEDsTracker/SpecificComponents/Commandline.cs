/*
 * Applies default IR game offsets given on the command line to the connected devices. The
 * constructor subscribes to app-info change events and the finalizer unsubscribes. Each change
 * whose console-parameter timestamp differs from the last one seen is scanned for the "set
 * defaultIrGameOffset" command. The four offsets that follow it are parsed and checked against the
 * offset limits in DetectionDimensions. Valid values are written as defaults on the first device's
 * calibration configurator. Every device then rebuilds its angle configurations from those
 * defaults.
 */
using ClassLibraryPlugin;
using SharedGenericComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WiimoteLib;

namespace SpecificComponents
{
    class Commandline
    {
        AppInfoSingleton appInfoSingleton;
        DeviceDictonaryManager deviceDictonary;
        CommandlineLogger commandlineLogger;
        CommandlineMessageDictonary commandlineMessageDictonary;
        long lastCommandlineTimestamp;

        /// <summary>
        /// Factory that wires in the shared singletons and a new logger; the constructor is
        /// private, so instances come only from here.
        /// </summary>
        public static Commandline create()
        {
            return new Commandline(AppInfoSingleton.getInstance(), DeviceDictonaryManager.getInstance(), CommandlineLogger.create(), CommandlineMessageDictonary.getInstance());
        }

        private Commandline(AppInfoSingleton appInfoSingleton, DeviceDictonaryManager deviceDictonary, CommandlineLogger commandlineLogger, CommandlineMessageDictonary commandlineMessageDictonary)
        {
            this.appInfoSingleton = appInfoSingleton;
            this.deviceDictonary = deviceDictonary;
            this.commandlineLogger = commandlineLogger;
            this.commandlineMessageDictonary = commandlineMessageDictonary;
            initEvents();
        }

        ~Commandline()
        {
            deInitEvents();
        }

        private void initEvents()
        {
            appInfoSingleton.onAppInfoChanged += AppInfoSingleton_onAppInfoChanged;
        }

        private void deInitEvents()
        {
            appInfoSingleton.onAppInfoChanged -= AppInfoSingleton_onAppInfoChanged;
        }

        private void AppInfoSingleton_onAppInfoChanged(AppInfo appInfo)
        {
            long timestamp = appInfo.lastConsoleParametersTimestamp;
            // An unchanged timestamp means these parameters were already handled, so unrelated
            // app-info changes do not apply the command again.
            if (lastCommandlineTimestamp != timestamp)
            {
                lastCommandlineTimestamp = timestamp;

                // Every matching parameter is processed in turn, so when several carry the
                // command, the last valid one leaves its values in place.
                foreach (string parameter in appInfo.consoleParameters)
                {
                    // Case-insensitive substring match, so the command may appear anywhere inside
                    // a parameter and any text before it is ignored.
                    if (parameter.ToLower().Contains("wii4LEDTracker set defaultIrGameOffset".ToLower()))
                    {
                        // Drops everything up to the end of the command text, then splits the rest
                        // on single spaces. For example, "Wii4LEDTracker set defaultIrGameOffset
                        // 10 -5 0 3" gives ["10","-5","0","3"]. Doubled spaces produce empty
                        // entries, which changes the count.
                        string[] commandParameters = parameter.ToLower().Remove(0, parameter.ToLower().IndexOf("wii4LEDTracker set defaultIrGameOffset".ToLower()) + "wii4LEDTracker set defaultIrGameOffset".ToLower().Count()).Trim().Split(' ');

                        // Exactly four values are required. Otherwise nothing is parsed, the
                        // offsets stay 0, and the check below rejects the command through
                        // !enoughParameters.
                        bool enoughParameters = commandParameters.Length == 4;
                        float parameterLeftOffset = enoughParameters ? FloatStringConverter.StringToFloatWithStandartFormat(commandParameters[0].Trim()) : 0f;
                        float parameterRightOffset = enoughParameters ? FloatStringConverter.StringToFloatWithStandartFormat(commandParameters[1].Trim()) : 0f;
                        float parameterTopOffset = enoughParameters ? FloatStringConverter.StringToFloatWithStandartFormat(commandParameters[2].Trim()) : 0f;
                        float parameterBottomOffset = enoughParameters ? FloatStringConverter.StringToFloatWithStandartFormat(commandParameters[3].Trim()) : 0f;

                        // Each bound is inclusive. With limits of 40 and -40, a value of 40 is
                        // accepted and 45 is rejected.
                        if (!enoughParameters ||
                            parameterLeftOffset > DetectionDimensions.percentOffsetLimitPositive || parameterLeftOffset < DetectionDimensions.percentOffsetLimitNegative ||
                            parameterRightOffset > DetectionDimensions.percentOffsetLimitPositive || parameterRightOffset < DetectionDimensions.percentOffsetLimitNegative ||
                            parameterTopOffset > DetectionDimensions.percentOffsetLimitPositive || parameterTopOffset < DetectionDimensions.percentOffsetLimitNegative ||
                            parameterBottomOffset > DetectionDimensions.percentOffsetLimitPositive || parameterBottomOffset < DetectionDimensions.percentOffsetLimitNegative
                            )
                        {
                            // Logs the error and then the usage text for the command.
                            commandlineLogger.logError(commandlineMessageDictonary.cmdMessages["defaultIRGameOffsetOutOfRangeOrNotEnoughParam"]);
                            commandlineLogger.logInfo(commandlineMessageDictonary.cmdExplainations["setDefaultIROffset"]);
                        }
                        else if (deviceDictonary.Count == 0)
                        {
                            commandlineLogger.logError(commandlineMessageDictonary.cmdMessages["noDeviceConnected"]);
                        }
                        else
                        {
                            // Defaults are written only on the first entry in dictionary
                            // enumeration order.
                            deviceDictonary.First().Value.detection.angleCalibrationKonfigurator.setDefaultRatioLeftOffset(parameterLeftOffset);
                            deviceDictonary.First().Value.detection.angleCalibrationKonfigurator.setDefaultRatioRightOffset(parameterRightOffset);
                            deviceDictonary.First().Value.detection.angleCalibrationKonfigurator.setDefaultRatioTopOffset(parameterTopOffset);
                            deviceDictonary.First().Value.detection.angleCalibrationKonfigurator.setDefaultRatioBottomOffset(parameterBottomOffset);

                            // Runs after the defaults are set, so that every device, the first one
                            // included, rebuilds its configurations from the new values.
                            foreach (var currentDevice in deviceDictonary)
                            {
                                currentDevice.Value.detection.angleCalibrationKonfigurator.refreshAllAngleConfigurationsForOtherGunsBasedOnDefault();
                            }
                        }
                    }
                }
            }
        }
    }
}
