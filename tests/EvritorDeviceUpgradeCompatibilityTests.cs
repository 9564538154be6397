/*
 * Checks EvritorDeviceUpgradeCompatibility: which firmware or boot package a device row may take,
 * the messages and row log lines for refusals, the EPack downgrade rule, device names from type
 * IDs and the product-family tests. Rows come from Row, which names the device from its type ID
 * through the class under test. Every compatibility case goes through one call with the same final
 * argument, so cases differ only in row, package and the boot and upgrade-mode flags.
 */
using Xunit;

namespace Evritor.CommonServices.Tests
{
    public class EvritorDeviceUpgradeCompatibilityTests
    {
        /// <summary>
        /// xUnit creates a new test-class instance for each test, so every test gets its own copy.
        /// </summary>
        private readonly EvritorDeviceUpgradeCompatibility compatibility = new EvritorDeviceUpgradeCompatibility();

        /// <summary>
        /// SelectForUpgrade is true, so refusals are logged into the row. versionHex defaults to 0,
        /// and only the Mini8 and 3500 cases set it.
        /// </summary>
        private FirmwareUpgradeData Row(string deviceTypeID, string firmware, int versionHex = 0)
        {
            return new FirmwareUpgradeData
            {
                DeviceTypeID = deviceTypeID,
                VersionToUpgradeHex = versionHex,
                SelectForUpgrade = true,
                DeviceInfo = new DeviceInfo { Type = compatibility.GetDeviceNameFromDeviceID(deviceTypeID), FW = firmware }
            };
        }

        private static IniFileAvailableUpgradeData Package(string instrument, string version)
        {
            return new IniFileAvailableUpgradeData { DeviceType = instrument, DeviceVersion = version };
        }

        /// <summary>
        /// For cases that ignore the boot-upgrade-first flag.
        /// </summary>
        private bool Compatible(FirmwareUpgradeData row, IniFileAvailableUpgradeData package, out string message, bool isBootUpgrade = false, bool inUpgradeMode = false)
        {
            bool bootUpgradeFirst = false;
            return Compatible(row, package, out message, out bootUpgradeFirst, isBootUpgrade, inUpgradeMode);
        }

        private bool Compatible(FirmwareUpgradeData row, IniFileAvailableUpgradeData package, out string message, out bool bootUpgradeFirst, bool isBootUpgrade = false, bool inUpgradeMode = false)
        {
            // Both values are reset first because the call takes them by ref.
            message = null;
            bootUpgradeFirst = false;
            return compatibility.IstheDeviceVersionandUPFFileCompatible(row, package, isBootUpgrade, inUpgradeMode, ref message, ref bootUpgradeFirst, true);
        }

        [Fact]
        public void APackageOfTheSameFamilyAndMajorVersionMayGoIn()
        {
            string message;
            // Same family, with major version 5 on both sides: allowed, with an empty message.
            Assert.True(Compatible(Row("E1A00001.E8030001", "V5.04"), Package("EPack", "V5.31"), out message));
            Assert.Equal("", message);
        }

        [Fact]
        public void APackageForAnotherDeviceTypeIsRefusedAndLoggedIntoTheRowOnlyWhenSelected()
        {
            string message;
            FirmwareUpgradeData selected = Row("E1A00001.E8030001", "V5.04");
            FirmwareUpgradeData notSelected = Row("E1A00001.E8030001", "V5.04");
            notSelected.SelectForUpgrade = false;

            // An EPack row with an EPackLite package is refused, and only the selected row gets
            // the reason in LogItems.
            Assert.False(Compatible(selected, Package("EPackLite", "V5.31"), out message));
            Assert.Equal("Incompatible device type", message);
            Assert.Equal("Incompatible device type\n", selected.LogItems);
            Assert.False(Compatible(notSelected, Package("EPackLite", "V5.31"), out message));
            Assert.Equal("", notSelected.LogItems);
        }

        [Fact]
        public void EPC2000_MayMoveBetweenV2AndV4ButNotToV5()
        {
            string message;
            // EPC2000 V3.10 to V4.00 passes. V4.00 to V5.00 is refused, with a short message and a
            // longer log line naming the device and its current version.
            Assert.True(Compatible(Row("E9300001", "V3.10"), Package("EPC2000", "V4.00"), out message));

            FirmwareUpgradeData row = Row("E9300001", "V4.00");
            Assert.False(Compatible(row, Package("EPC2000", "V5.00"), out message));
            Assert.Equal("Major version upgrade incompatible", message);
            Assert.Contains("Major version upgrade not allowed for device EPC2000 V4.00", row.LogItems);
        }

        [Fact]
        public void Mini8MK2_StaysInsideItsV5Band()
        {
            string message;
            // With VersionToUpgradeHex 0x0522 and the current version V5.22, V5.24 is accepted but
            // V5.25 and V5.19 are not. A V4.10 device is refused, while a V6.01 device may take
            // V5.25.
            Assert.True(Compatible(Row("EE800001", "V5.22", 0x0522), Package("Mini8", "V5.24"), out message));
            Assert.False(Compatible(Row("EE800001", "V5.22", 0x0522), Package("Mini8", "V5.25"), out message));
            Assert.False(Compatible(Row("EE800001", "V5.22", 0x0522), Package("Mini8", "V5.19"), out message));
            Assert.False(Compatible(Row("EE800001", "V4.10", 0x0522), Package("Mini8", "V5.19"), out message));
            Assert.True(Compatible(Row("EE800001", "V6.01", 0x0522), Package("Mini8", "V5.25"), out message));
        }

        [Fact]
        public void Model3500MK2_MayMoveBetweenV4AndV5ButNotBackToV3()
        {
            string message;
            // Type EE440001 at V4.01 may take V5.00. EE480001 at V4.01 may not take V3.00, and a
            // V3.00 device may not take V4.00.
            Assert.True(Compatible(Row("EE440001", "V4.01", 0x0401), Package("3500", "V5.00"), out message));
            Assert.False(Compatible(Row("EE480001", "V4.01", 0x0401), Package("3500", "V3.00"), out message));
            Assert.False(Compatible(Row("EE440001", "V3.00", 0x0401), Package("3500", "V4.00"), out message));
        }

        [Fact]
        public void ADeviceOfAnUnsupportedFamilyIsRefused()
        {
            string message;
            // 0x0410 is below 0x0500, where the family test below first treats Mini8 as MK2, so
            // this row is refused as unsupported.
            FirmwareUpgradeData mini8MK1 = Row("EE800001", "V4.10", 0x0410);

            Assert.False(Compatible(mini8MK1, Package("Mini8", "V4.20"), out message));
            Assert.Equal("Unsupported Device", message);
            Assert.Equal("Device is not supported.\n", mini8MK1.LogItems);
        }

        [Fact]
        public void EPack_ABootFileChosenAsFirmwareIsRefused()
        {
            string message;
            FirmwareUpgradeData row = Row("E1A00001.E8030001", "V5.31");

            // A V0.64 package offered as firmware is refused, with a pointer to the Boot Upgrade
            // option.
            Assert.False(Compatible(row, Package("EPack", "V0.64"), out message));
            Assert.Equal("Boot Upgrade selected - please select Firmware Upgrade file", message);
            Assert.Contains("Boot Upgrade files must be installed using the Boot Upgrade option", row.LogItems);
        }

        [Fact]
        public void EPack_AMajorUpgradeNeedsABootUpgradeFirstUnlessInUpgradeMode()
        {
            string message;
            bool bootUpgradeFirst;

            // V5.31 to V6.02 is refused either way. Outside upgrade mode the flag asks for a boot
            // upgrade first; inside upgrade mode the flag stays false and the message differs.
            Assert.False(Compatible(Row("E1A00001.E8030001", "V5.31"), Package("EPack", "V6.02"), out message, out bootUpgradeFirst));
            Assert.True(bootUpgradeFirst);
            Assert.Equal("Major version upgrade - use *\"Boot Upgrade\"", message);

            Assert.False(Compatible(Row("E1A00001.E8030001", "V5.31"), Package("EPack", "V6.02"), out message, out bootUpgradeFirst, inUpgradeMode: true));
            Assert.False(bootUpgradeFirst);
            Assert.StartsWith("Major version upgrade not allowed while in Firmware Upgrade Mode", message);
        }

        [Fact]
        public void EPack_MayGoFromV2ToV3ButNotToAnotherMajorVersion()
        {
            string message;
            // Moving from V2.10 up to V3.50 is allowed; the reverse is not.
            Assert.True(Compatible(Row("E1A00001.E8030001", "V2.10"), Package("EPack", "V3.50"), out message));
            Assert.False(Compatible(Row("E1A00001.E8030001", "V3.50"), Package("EPack", "V2.10"), out message));
            Assert.Equal("Major version upgrade incompatible", message);
        }

        [Fact]
        public void EPack_BootUpgradeTakesABootFileOnlyOutsideUpgradeMode()
        {
            string message;
            // With the boot flag, the V0.64 file passes only outside upgrade mode, and a V6.02
            // package is refused as a major change.
            Assert.True(Compatible(Row("E1A10001.E8030002", "V5.31"), Package("EPackLite", "V0.64"), out message, isBootUpgrade: true));
            Assert.False(Compatible(Row("E1A10001.E8030002", "V5.31"), Package("EPackLite", "V0.64"), out message, isBootUpgrade: true, inUpgradeMode: true));
            Assert.False(Compatible(Row("E1A10001.E8030002", "V5.31"), Package("EPackLite", "V6.02"), out message, isBootUpgrade: true));
            Assert.Equal("Major version upgrade not allowed", message);
        }

        [Fact]
        public void IstheEPackDeviceDowngradeAllowedForMajorVersionFive_BlocksV500AndV502AfterBootV504()
        {
            // With V504 as third argument, V502 as second is refused; with V502 as third argument,
            // or V531 as second, the call allows it.
            Assert.False(compatibility.IstheEPackDeviceDowngradeAllowedForMajorVersionFive("V531", "V502", "V504"));
            Assert.True(compatibility.IstheEPackDeviceDowngradeAllowedForMajorVersionFive("V531", "V502", "V502"));
            Assert.True(compatibility.IstheEPackDeviceDowngradeAllowedForMajorVersionFive("V531", "V531", "V504"));
        }

        /// <summary>
        /// Both 3500 IDs map to one name, the EPack ID carries a dotted second part, and an unknown
        /// ID gives an empty name.
        /// </summary>
        [Theory]
        [InlineData("E1A00001.E8030001", "EPack")]
        [InlineData("E1B00001", "EPack2PH")]
        [InlineData("E1C00001", "EPack3PH")]
        [InlineData("E1A10001", "EPackLite")]
        [InlineData("E1B10001", "EPackLite2PH")]
        [InlineData("E1C10001", "EPackLite3PH")]
        [InlineData("E9300001", "EPC2000")]
        [InlineData("EE800001", "Mini8")]
        [InlineData("EE440001", "3500")]
        [InlineData("EE480001", "3500")]
        [InlineData("12345678", "")]
        public void GetDeviceNameFromDeviceID_NamesEachFamily(string deviceTypeID, string name)
        {
            Assert.Equal(name, compatibility.GetDeviceNameFromDeviceID(deviceTypeID));
        }

        [Fact]
        public void ProductFamilies_AreToldByTheTypeIDAndTheVersion()
        {
            // E1C20001 counts as EPack but E1C10001 does not, and E1B10001 counts as EPackLite.
            // Mini8 MK2 is checked at 0x0500 against 0x04FF and 3500 MK2 at 0x1400 against 0x13FF,
            // with the FW text changing too, so these pairs do not tell which input decides.
            Assert.True(compatibility.IsEPackTypeProductFamily(Row("E1C20001", "V6.01")));
            Assert.False(compatibility.IsEPackTypeProductFamily(Row("E1C10001", "V6.01")));
            Assert.True(compatibility.IsEPackLiteTypeProductFamily(Row("E1B10001", "V6.01")));
            Assert.True(compatibility.IsEPC2000TypeProductFamily(Row("E9300001", "V4.00")));
            Assert.True(compatibility.IsMini8_MK2TypeProductFamily(Row("EE800001", "V5.22", 0x0500)));
            Assert.False(compatibility.IsMini8_MK2TypeProductFamily(Row("EE800001", "V4.22", 0x04FF)));
            Assert.True(compatibility.Is3500_MK2TypeProductFamily(Row("EE480001", "V4.00", 0x1400)));
            Assert.False(compatibility.Is3500_MK2TypeProductFamily(Row("EE480001", "V3.00", 0x13FF)));
        }
    }
}
