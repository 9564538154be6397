/*
 * Checks HandleUpgradeOptions, which turns a package's index data and the device's current version
 * into the set of upgrades to offer. It also labels a row's suggested upgrade and confirms after
 * an upgrade that the device reports the version asked for. Package builds index data with a boot
 * version of V5.04 and with device and firmware versions that default to V5.31, so each test
 * varies only the device version passed in or the list of upgrades. The boot check is the only one
 * that talks to a device, through a local DeviceWebServer.
 */
using Xunit;

namespace Evritor.CommonServices.Tests
{
    public class HandleUpgradeOptionsTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test method, so this handler carries no
        /// state from one test to the next.
        /// </summary>
        private readonly HandleUpgradeOptions handler = new HandleUpgradeOptions();

        private static IniFileAvailableUpgradeData Package(string upgrades, string firmwareVersion = "V5.31")
        {
            return new IniFileAvailableUpgradeData
            {
                Upgrades = upgrades,
                BootVersion = "V5.04",
                FirmwareVersion = firmwareVersion,
                DeviceVersion = "V5.31"
            };
        }

        [Fact]
        public void UpdateUpgradeOptions_AsksForEveryUpgradeOfANewerPackage()
        {
            // With the device on V5.04 and every upgrade both listed and versioned, all three are
            // found and required, and V5.31 is newer, so no downgrade is flagged.
            UpgradeOptions options = handler.UpdateUpgradeOptions(Package("boot,firmware,device"), "V5.04");

            Assert.True(options.BootUpgradeFound && options.FirmwareUpgradeFound && options.DeviceUpgradeFound);
            Assert.True(options.BootUpgradeRqd && options.FirmwareUpgradeRqd && options.DeviceUpgradeRqd);
            Assert.False(options.DeviceDowngrade);
        }

        [Fact]
        public void UpdateUpgradeOptions_TakesTheSameDeviceVersionAgainAndMarksAnOlderOneAsDowngrade()
        {
            UpgradeOptions same = handler.UpdateUpgradeOptions(Package("device"), "V5.31");
            // A device already on V5.31 is still offered the device upgrade, while one on V6.01 is
            // not and is flagged as a downgrade instead.
            UpgradeOptions older = handler.UpdateUpgradeOptions(Package("device"), "V6.01");

            Assert.True(same.DeviceUpgradeRqd);
            Assert.False(same.DeviceDowngrade);
            Assert.False(older.DeviceUpgradeRqd);
            Assert.True(older.DeviceDowngrade);
        }

        [Fact]
        public void UpdateUpgradeOptions_AsksOnlyForListedUpgradesThatHaveAVersion()
        {
            // Only firmware is listed and its version is empty. Boot is therefore not found,
            // firmware is found but not required for lack of a version, and device is not required
            // because it is not listed, even though it has a version.
            UpgradeOptions options = handler.UpdateUpgradeOptions(Package("firmware", firmwareVersion: ""), "V5.04");

            Assert.False(options.BootUpgradeFound);
            Assert.False(options.BootUpgradeRqd);
            Assert.True(options.FirmwareUpgradeFound);
            Assert.False(options.FirmwareUpgradeRqd);
            Assert.False(options.DeviceUpgradeRqd);
        }

        [Theory]
        [InlineData("V5.04", "Yes (Upgrade Required)")]
        [InlineData("V5.31", "No (Same Version)")]
        [InlineData("V6.01", "No (Downgrade)")]
        public void UpdateUIwithUpgradeOptionsData_ShowsTheSuggestedUpgrade(string deviceVersion, string expected)
        {
            var item = new FirmwareUpgradeData { DeviceInfo = new DeviceInfo { FW = deviceVersion } };

            // The available version V5.31 is compared with the row's DeviceInfo.FW: older device
            // firmware gives Yes, equal gives Same Version and newer gives Downgrade.
            handler.UpdateUIwithUpgradeOptionsData("V5.31", item);

            Assert.Equal(expected, item.SuggestedUpgrade);
        }

        [Fact]
        public void CheckIfTheUpgradeIsSuccessful_ComparesTheNewVersionWithTheRequestedOne()
        {
            // The message is passed by ref and overwritten on every call; on success it is cleared
            // to an empty string.
            string message = "unset";
            Assert.True(handler.CheckIfTheUpgradeIsSuccessful("V5.31", "V5.31", ref message));
            Assert.Equal("", message);

            Assert.False(handler.CheckIfTheUpgradeIsSuccessful("V5.04", "V5.31", ref message));
            Assert.Equal("Device new firmware version V5.04 does not match requested upgrade version V5.31", message);

            // A device that reports its version as bad fails with a message of its own rather than
            // the mismatch text.
            Assert.False(handler.CheckIfTheUpgradeIsSuccessful("bad", "V5.31", ref message));
            Assert.StartsWith("The Device version status is bad", message);
        }

        [Fact]
        public void CheckIfTheBootUpgradeIsSuccessful_LooksForTheBootVersionInTheDevicesStatus()
        {
            // The boot check fetches the device's status over HTTP and compares version.boot with
            // the expected text, so a status with no version section fails.
            using (var device = new DeviceWebServer("{\"status\":{\"mode\":\"fup\"},\"version\":{\"boot\":\"0504\"}}"))
            {
                Assert.True(handler.CheckIfTheBootUpgradeIsSuccessful(device.Address, "0504"));
                Assert.False(handler.CheckIfTheBootUpgradeIsSuccessful(device.Address, "0531"));

                device.StatusJson = "{\"status\":{\"mode\":\"fup\"}}";
                Assert.False(handler.CheckIfTheBootUpgradeIsSuccessful(device.Address, "0504"));
            }
        }
    }
}
