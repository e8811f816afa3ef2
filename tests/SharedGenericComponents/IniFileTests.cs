/*
 * Exercises IniFile on new GUID-named folders under the temp path. It checks case-insensitive keys
 * and sections, an empty string for absent keys, and two objects sharing one file.
 */
using SharedGenericComponents;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Lichtknarre.Tests.SharedGenericComponentsTests
{
    public class IniFileTests
    {
        private static string tempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lk-ini-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void KeysAndSectionsAreCaseInsensitiveAndAbsentKeysReadEmpty()
        {
            IniFile ini = new IniFile(Path.Combine(tempFolder(), "a.ini"));
            // Written with one casing, then read and tested with others.
            ini.Write("defaultangleTollerance", "6", "angleCalibration");

            Assert.Equal("6", ini.Read("defaultAngleTollerance", "AngleCalibration"));
            Assert.True(ini.KeyExists("DEFAULTANGLETOLLERANCE", "angleCalibration"));
            Assert.False(ini.KeyExists("defaultAngleTollerance", "other"));
            Assert.Equal("", ini.Read("missing", "angleCalibration"));
        }

        [Fact]
        public void TwoObjectsOnOneBackslashPathSeeEachOthersWritesAndLongValuesStayWhole()
        {
            string folder = tempFolder();
            // One object gets a backslash path and the other a Path.Combine path. The file exists
            // at the combined path, so both objects work on the same file.
            IniFile first = new IniFile(folder + "\\ConnectorPlugins\\mouseConnector.ini");
            IniFile second = new IniFile(Path.Combine(folder, "ConnectorPlugins", "mouseConnector.ini"));
            // Builds 500 entries, roughly 35,000 characters, to check that the value comes back
            // uncut.
            string longJson = "[" + string.Join(",", Enumerable.Range(0, 500).Select(i => "{\"preferedDeviceId\":\"dev" + i + "\",\"selectedConnectorPlugin\":\"MouseConnector\"}")) + "]";

            first.Write("playerSettings", longJson, "player");
            second.Write("keySchema0", "normal", "commonSettings");

            Assert.True(File.Exists(Path.Combine(folder, "ConnectorPlugins", "mouseConnector.ini")));
            Assert.Equal(longJson, second.Read("playerSettings", "player"));
            Assert.Equal("normal", first.Read("keySchema0", "commonSettings"));
            // A third, fresh object reading the key in uppercase still gets the whole value, so
            // the write reached the file.
            Assert.Equal(longJson, new IniFile(Path.Combine(folder, "ConnectorPlugins", "mouseConnector.ini")).Read("PLAYERSETTINGS", "player"));
        }
    }
}
