/*
 * Tests UnPackAndVerifyUpgrades, which reads a package folder's index file into
 * IniFileAvailableUpgradeData, checks that the listed files exist and carry valid signatures, and
 * compares and reformats version strings. Index data from the sample package drives the file and
 * signature checks. Copies of the package, each spoiled in one way, show that a changed file, a
 * missing signature file and an empty signature file are all refused. The version tests fix how
 * text such as V531 or V5.04 is split into major and minor numbers and what an unreadable version
 * yields.
 */
using System.IO;
using Xunit;

namespace Evritor.CommonServices.Tests
{
    public class UnPackAndVerifyUpgradesTests
    {
        private readonly UnPackAndVerifyUpgrades unpack = new UnPackAndVerifyUpgrades();

        [Fact]
        public void ExtractIniFileUpgradeData_ReadsThePackagesIndex()
        {
            // Each key of the sample index is read into its own property, and Upgrades stays the
            // raw comma-separated text.
            IniFileAvailableUpgradeData data = unpack.ExtractIniFileUpgradeData(TestData.Package);

            Assert.Equal("EPack", data.DeviceType);
            Assert.Equal("V5.31", data.AvailableVersion);
            Assert.Equal("changelog.txt", data.ChangeLog);
            Assert.Equal("boot,firmware,device", data.Upgrades);
            Assert.Equal("EPackIDM.exe", data.IDMname);
            Assert.Equal("V5.04", data.BootVersion);
            Assert.Equal("boot.bin", data.BootFile);
            Assert.Equal("V5.31", data.FirmwareVersion);
            Assert.Equal("firmware.bin", data.FirmwareFile);
            Assert.Equal("V5.31", data.DeviceVersion);
            Assert.Equal("device.bin", data.DeviceFile);
        }

        [Fact]
        public void ExtractIniFileUpgradeData_IgnoresCaseTrimsValuesAndReadsMissingKeysAsEmpty()
        {
            string folder = TestData.NewFolder();
            // The index has a comment line, section and key names in mixed case, padded values and
            // a blank line; only Instrument, Version and the Device section's Version are present.
            File.WriteAllText(Path.Combine(folder, "index.ini"), "; sample\r\n[INFORMATION]\r\n Instrument = Mini8 \r\nVERSION=V5.22\r\n\r\n[Device]\r\nVersion=V5.22\r\n");

            IniFileAvailableUpgradeData data = unpack.ExtractIniFileUpgradeData(folder);

            Assert.Equal("Mini8", data.DeviceType);
            Assert.Equal("V5.22", data.AvailableVersion);
            Assert.Equal("V5.22", data.DeviceVersion);
            // Keys absent from the file read as empty strings, not null.
            Assert.Equal("", data.Upgrades);
            Assert.Equal("", data.FirmwareVersion);
        }

        [Fact]
        public void VerifyUnPackedFiles_FindsThePackagesFilesAndNoneInAnEmptyOrMissingFolder()
        {
            IniFileAvailableUpgradeData data = unpack.ExtractIniFileUpgradeData(TestData.Package);
            string empty = TestData.NewFolder();

            Assert.True(unpack.VerifyUnPackedFiles(TestData.Package, data));
            // An empty folder yields empty index data, and with no files to find, the check fails.
            Assert.False(unpack.VerifyUnPackedFiles(empty, unpack.ExtractIniFileUpgradeData(empty)));
            // The sample's data checked against a folder that does not exist also returns false
            // rather than throwing.
            Assert.False(unpack.VerifyUnPackedFiles(Path.Combine(empty, "missing"), data));
        }

        [Fact]
        public void VerifySignature_AcceptsTheSignedPackage()
        {
            Assert.True(unpack.VerifySignature(TestData.Package, unpack.ExtractIniFileUpgradeData(TestData.Package)));
        }

        [Fact]
        public void VerifySignature_RefusesAChangedFileOrAMissingSignature()
        {
            string changed = TestData.CopyOfPackage();
            byte[] firmware = File.ReadAllBytes(Path.Combine(changed, "firmware.bin"));
            // Flipping the low bit of a single byte is enough to break firmware.bin's signature.
            firmware[3] ^= 1;
            File.WriteAllBytes(Path.Combine(changed, "firmware.bin"), firmware);
            string unsigned = TestData.CopyOfPackage();
            // Each signed file has a partner named with _sig appended, and removing
            // changelog.txt's partner fails the whole package.
            File.Delete(Path.Combine(unsigned, "changelog.txt_sig"));
            string emptySignature = TestData.CopyOfPackage();
            File.WriteAllBytes(Path.Combine(emptySignature, "device.bin_sig"), new byte[0]);
            // The data is read from the original package; the copies share its index, so one data
            // object serves all three checks.
            IniFileAvailableUpgradeData data = unpack.ExtractIniFileUpgradeData(TestData.Package);

            Assert.False(unpack.VerifySignature(changed, data));
            Assert.False(unpack.VerifySignature(unsigned, data));
            Assert.False(unpack.VerifySignature(emptySignature, data));
        }

        [Fact]
        public void LogManager_WritesAJobsErrorLineToTheToolsLogFile()
        {
            // Starts as Upgrade, so the assertion proves the call set None.
            SuggestedUpgrade result = SuggestedUpgrade.Upgrade;

            string written = TestData.LogLinesWrittenBy(() => result = unpack.CheckIfItIsUpgrade("V5.04", "none"));

            Assert.Equal(SuggestedUpgrade.None, result);
            // The log line starts with a timestamp to the millisecond and then names the failing
            // method.
            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} Error in CheckIfItIsUpgrade\(\)", written);
        }

        [Theory]
        [InlineData("V5.04", "V5.31", SuggestedUpgrade.Upgrade)]
        [InlineData("V5.31", "V5.31", SuggestedUpgrade.None)]
        [InlineData("V6.01", "V5.31", SuggestedUpgrade.Downgrade)]
        [InlineData("bad", "V5.31", SuggestedUpgrade.Upgrade)]
        public void CheckIfItIsUpgrade_ComparesMajorAndMinorVersions(string device, string available, SuggestedUpgrade expected)
        {
            // Only major and minor numbers are compared: V5.04 against V5.31 is an upgrade, equal
            // versions give none and V6.01 is a downgrade. An unreadable device version still
            // suggests an upgrade, while an unreadable available version, as in the log test,
            // gives none.
            Assert.Equal(expected, unpack.CheckIfItIsUpgrade(device, available));
        }

        [Fact]
        public void MajorAndMinorVersionNumbers_AreReadFromTheVersionText()
        {
            Assert.Equal(5, unpack.GetMajorVersionNumber("V5.04"));
            // The minor part is read as a number, so 04 becomes 4.
            Assert.Equal(4, unpack.GetMinorVersionNumber("V5.04"));
        }

        [Fact]
        public void GetFormattedMajorMinorVersion_PutsTheDotAndThePrefixLetter()
        {
            // The last two digits are the minor number and the rest is the major, so 1205 gives
            // major 12. A missing prefix letter becomes V, and text with no digits gives an empty
            // string.
            Assert.Equal("V5.31", unpack.GetFormattedMajorMinorVersion("V531"));
            Assert.Equal("L5.04", unpack.GetFormattedMajorMinorVersion("L504"));
            Assert.Equal("V12.05", unpack.GetFormattedMajorMinorVersion("1205"));
            Assert.Equal("", unpack.GetFormattedMajorMinorVersion("V"));
        }

        [Fact]
        public void GetHexMajorMinorVersion_PutsTheMajorNumberInTheHighByte()
        {
            // The major number goes in the high byte and the minor in the low byte: 5 * 256 + 31 =
            // 1311 = 0x051F, and text with no digits gives 0.
            Assert.Equal(0x051F, unpack.GetHexMajorMinorVersion("V531"));
            Assert.Equal(0, unpack.GetHexMajorMinorVersion("V"));
        }

        [Fact]
        public void IsVersionABootUpgradeFile_IsTrueForMajorVersionZeroOnly()
        {
            // A major number of zero marks a boot upgrade file, and unreadable text does not count
            // as one.
            Assert.True(unpack.IsVersionABootUpgradeFile("V0.64"));
            Assert.False(unpack.IsVersionABootUpgradeFile("V5.31"));
            Assert.False(unpack.IsVersionABootUpgradeFile("none"));
        }

        [Fact]
        public void ReplaceFirstOccurrence_ReplacesOnlyTheFirst()
        {
            // Only the first dot is removed, so the second one stays in place.
            Assert.Equal("V504.1", UnPackAndVerifyUpgrades.ReplaceFirstOccurrence("V5.04.1", ".", ""));
        }
    }
}
