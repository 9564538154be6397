/*
 * Tests UserConfigSettings. Its constructor creates the clone file folder under the tool's working
 * folder, and its timeout setters write straight to the application's configuration file. Its
 * string indexer validates a timeout by property name and returns either an empty string or a
 * range or format message. The last test passes the settings to
 * EurombusOPCService.VerifyUserConfigSettings.
 */
using System.Configuration;
using System.IO;
using Xunit;

namespace Evritor.CommonServices.Tests
{
    public class UserConfigSettingsTests
    {
        [Fact]
        public void TheCloneFolderIsMadeAtConstruction()
        {
            var settings = new UserConfigSettings();

            // The path keeps its trailing backslash.
            Assert.EndsWith(@"Evritor\EvritorFirmwareManagementTool\CloneFiles\", settings.CloneFileSavePath);
            Assert.True(Directory.Exists(settings.CloneFileSavePath));
        }

        [Fact]
        public void ATimeoutSetIsSavedToTheApplicationsConfigFile()
        {
            // Setting the property is enough to save it; the test reopens the exe configuration to
            // read the stored value back.
            var settings = new UserConfigSettings { TftpRetryWaitTime = "45" };

            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            Assert.Equal("45", config.AppSettings.Settings["TftpRetryWaitTime"].Value);
        }

        [Fact]
        public void TimeoutsAreCheckedAgainstTheirRanges()
        {
            // TftpRetryWaitTime accepts 30 to 255 seconds and TimeToWaitForTheDeviceToGoToFUPmode
            // accepts 15 to 60, so each value here lies one step outside a bound.
            var settings = new UserConfigSettings { TftpRetryWaitTime = "29", TimeToWaitForTheDeviceToGoToFUPmode = "61" };
            Assert.Equal(" Minimum timeout  is 30 sec", settings["TftpRetryWaitTime"]);
            Assert.Equal(" Maximum timeout  is  60 sec", settings["TimeToWaitForTheDeviceToGoToFUPmode"]);

            settings.TftpRetryWaitTime = "256";
            settings.TimeToWaitForTheDeviceToGoToFUPmode = "14";
            Assert.Equal(" Maximum timeout  is  255 sec", settings["TftpRetryWaitTime"]);
            Assert.Equal(" Minimum timeout  is 15 sec", settings["TimeToWaitForTheDeviceToGoToFUPmode"]);

            // The letter O in 4O means the text is not a whole number.
            settings.TftpRetryWaitTime = "4O";
            Assert.Equal(" Timeout must be a whole number of seconds", settings["TftpRetryWaitTime"]);
        }

        [Fact]
        public void AnEmptyTimeoutIsResetToItsDefault()
        {
            // An empty value is not an error: it is replaced by the default, which is 40 for the
            // TFTP retry wait and 15 for the FUP wait.
            var settings = new UserConfigSettings { TftpRetryWaitTime = "", TimeToWaitForTheDeviceToGoToFUPmode = "" };

            Assert.Equal("", settings["TftpRetryWaitTime"]);
            Assert.Equal("", settings["TimeToWaitForTheDeviceToGoToFUPmode"]);
            Assert.Equal("40", settings.TftpRetryWaitTime);
            Assert.Equal("15", settings.TimeToWaitForTheDeviceToGoToFUPmode);
        }

        // Here rather than among the OPC service's tests: every UserConfigSettings writes the config file.
        [Fact]
        public void VerifyUserConfigSettings_NeedsAnExistingCloneFolder()
        {
            var service = new EurombusOPCService();
            var row = new FirmwareUpgradeData();
            var settings = new UserConfigSettings();
            Assert.True(service.VerifyUserConfigSettings("EPack", row, settings));

            // Pointing the setting at a folder that was never created fails the check and logs a
            // line prefixed with the device type.
            settings.CloneFileSavePath = Path.Combine(TestData.NewFolder(), "missing");
            Assert.False(service.VerifyUserConfigSettings("EPack", row, settings));
            Assert.Contains("EPack: **** Configured Clone File Save path is not accessible ****", row.LogItems);
        }
    }
}
