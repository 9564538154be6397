/*
 * Exercises FirmwareUpgradeData, the per-device row whose PropertyChanged events bound views
 * follow, by building rows through the Row helper and calling their methods and setters directly.
 * The device type string decides which clone config options a row may use.
 * DisableAllBeforeStartingUpgradeOperation both clears the enable flags and locks the row against
 * changes until ReenableAllAfterEndOfUpgradeOperation runs. The remaining tests pin down the text
 * mappings behind StatusForUI, the PassCode error indexer, log appending and the upgrade-mode
 * check.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Evritor.CommonServices.Tests
{
    public class FirmwareUpgradeDataTests
    {
        /// <summary>
        /// Only the device type is set, so every other property starts at the class's own defaults
        /// and the type string alone decides which config options the row accepts.
        /// </summary>
        private static FirmwareUpgradeData Row(string type)
        {
            return new FirmwareUpgradeData { DeviceTypeForUpgradePlugin = type };
        }

        [Fact]
        public void DisableAllBeforeStartingUpgradeOperation_TellsBoundViewsTheControlsAreOff()
        {
            FirmwareUpgradeData row = Row("EPack");
            // Set to true first so the call has a real change to report for the browse button.
            row.EnableGridRowDetailsCloneFileBrowseButton = true;
            var notified = new List<string>();
            // The handler records property names in the order the events arrive.
            row.PropertyChanged += (sender, e) => notified.Add(e.PropertyName);

            row.DisableAllBeforeStartingUpgradeOperation();

            // The sequences are compared, so both the four names and their order are fixed; the
            // last one is DisableChangesWhilePerformingUpgrade rather than an Enable flag.
            Assert.Equal(new[] { "EnableEnterUpgradeCloningPassword", "EnableGridRowDetailsCloneFileBrowseButton", "EnableConfigOptionsCombobox", "DisableChangesWhilePerformingUpgrade" }, notified);
            Assert.False(row.EnableEnterUpgradeCloningPassword);
            Assert.False(row.EnableGridRowDetailsCloneFileBrowseButton);
            Assert.False(row.EnableConfigOptionsCombobox);
        }

        [Fact]
        public void UpdateCloneConfigOptionsCombobox_GivesEPackLiteTheDefaultConfigOnly()
        {
            FirmwareUpgradeData lite = Row("EPackLite");
            // Starts false so the assertion below shows the update forcing it back on for this
            // type.
            lite.RetainDeviceCommsParameter = false;
            FirmwareUpgradeData epack = Row("EPack");
            // A non-default option, so the EPack assertions show the update leaves the option
            // alone and keeps the combobox enabled.
            epack.ConfigOptions = ConfigOptions.RestoreConfig;

            lite.UpdateCloneConfigOptionsCombobox();
            epack.UpdateCloneConfigOptionsCombobox();

            Assert.Equal(ConfigOptions.DefaultConfig, lite.ConfigOptions);
            Assert.False(lite.EnableConfigOptionsCombobox);
            Assert.True(lite.RetainDeviceCommsParameter);
            Assert.Equal(ConfigOptions.RestoreConfig, epack.ConfigOptions);
            Assert.True(epack.EnableConfigOptionsCombobox);
        }

        [Fact]
        public void LoadNewCloneFileOnlyOption_MovesTheRowToUploadNewConfigAndBack()
        {
            FirmwareUpgradeData row = Row("EPC2000");

            // The call reports whether the type supports loading a new clone file on its own, and
            // on success it also switches ConfigOptions to UploadNewConfig and enables the browse
            // button.
            Assert.True(row.EnablePerformLoadNewCloneFileOnlyOption());
            Assert.Equal(ConfigOptions.UploadNewConfig, row.ConfigOptions);
            Assert.True(row.EnableGridRowDetailsCloneFileBrowseButton);

            // With true the row goes to RestoreConfig, not back to whatever option it had before
            // enabling.
            row.DisablePerformLoadNewCloneFileOnlyOption(true);
            Assert.Equal(ConfigOptions.RestoreConfig, row.ConfigOptions);

            // EPackLite2PH cannot take this option, so the call returns false.
            Assert.False(Row("EPackLite2PH").EnablePerformLoadNewCloneFileOnlyOption());
        }

        [Fact]
        public void CheckCloneCloneOptionIsValid_CorrectsOptionsTheTypeCannotUse()
        {
            FirmwareUpgradeData mini8 = Row("Mini8");
            mini8.ConfigOptions = ConfigOptions.DefaultConfig;
            FirmwareUpgradeData lite = Row("EPackLite3PH");
            lite.ConfigOptions = ConfigOptions.RestoreConfig;
            FirmwareUpgradeData epack = Row("EPack");
            epack.ConfigOptions = ConfigOptions.UploadNewConfig;

            // Each row starts on an option its type cannot use: Mini8 with DefaultConfig is moved
            // to RestoreConfig and EPackLite3PH with RestoreConfig to UploadNewConfig. EPack keeps
            // UploadNewConfig and instead has its row details expanded.
            mini8.CheckCloneCloneOptionIsValid();
            lite.CheckCloneCloneOptionIsValid();
            epack.CheckCloneCloneOptionIsValid();

            Assert.Equal(ConfigOptions.RestoreConfig, mini8.ConfigOptions);
            Assert.Equal(ConfigOptions.UploadNewConfig, lite.ConfigOptions);
            Assert.True(epack.DataGridRowDetailsExpand);
        }

        [Fact]
        public void RetainDeviceCommsParameter_IsForcedOnForEPC2000Only()
        {
            FirmwareUpgradeData epc2000 = Row("EPC2000");
            FirmwareUpgradeData epack = Row("EPack");

            // The setter overrides false for EPC2000 only; the EPack row keeps the value assigned.
            epc2000.RetainDeviceCommsParameter = false;
            epack.RetainDeviceCommsParameter = false;

            Assert.True(epc2000.RetainDeviceCommsParameter);
            Assert.False(epack.RetainDeviceCommsParameter);
        }

        [Fact]
        public void TheUpgradeLock_KeepsTheRowAsItWasUntilReenabled()
        {
            FirmwareUpgradeData row = Row("EPack");
            row.CloneFile = "before.uic";
            // From here the row ignores setters: both assignments below leave the earlier values
            // in place, and the load-new-clone-file option is refused.
            row.DisableAllBeforeStartingUpgradeOperation();

            row.CloneFile = "during.uic";
            row.EnableConfigOptionsCombobox = true;

            Assert.Equal("before.uic", row.CloneFile);
            Assert.False(row.EnableConfigOptionsCombobox);
            Assert.False(row.EnablePerformLoadNewCloneFileOnlyOption());

            // Reenabling turns the combobox and the password entry back on without setting them by
            // hand.
            row.ReenableAllAfterEndOfUpgradeOperation();
            Assert.True(row.EnableConfigOptionsCombobox);
            Assert.True(row.EnableEnterUpgradeCloningPassword);
        }

        [Theory]
        [InlineData("Device Available", "Available")]
        [InlineData("Upgrade Not Performed", "Upgrade Not Started")]
        [InlineData("Device Unavailable", "Unavailable")]
        [InlineData("Upgrade in Progress...", "Upgrade in Progress...")]
        [InlineData("Firmware upgrade unsuccessful", "Upgrade unsuccessful")]
        [InlineData("Firmware upgrade successful", "Upgrade Successful")]
        [InlineData("Loading of clone file is completed", "Upgrade Successful")]
        [InlineData("Loading of clone file unsuccessful", "Upgrade unsuccessful")]
        [InlineData("", "Available")]
        public void StatusForUI_MapsTheStatusToItsLabel(string status, string label)
        {
            // Several statuses share a label: both successful outcomes read Upgrade Successful,
            // both failed ones Upgrade unsuccessful, and an empty status shows as Available, like
            // Device Available.
            Assert.Equal(label, new FirmwareUpgradeData { Status = status }.StatusForUI);
        }

        [Fact]
        public void PassCode_IsReportedWhenEmpty()
        {
            var row = new FirmwareUpgradeData();
            // The string indexer takes a property name and returns its error text: a new row's
            // empty PassCode gives the message, and a passcode such as 1234 gives an empty string.
            Assert.Equal("Please enter valid Passcode", row["PassCode"]);

            row.PassCode = "1234";
            Assert.Equal("", row["PassCode"]);
        }

        [Fact]
        public void AppendLogItems_AddsALineEach()
        {
            var row = new FirmwareUpgradeData();

            row.AppendLogItems("a");
            row.AppendLogItems("b");

            // Each call adds its text plus Environment.NewLine, so the log also ends with a line
            // break after the last item.
            Assert.Equal("a" + Environment.NewLine + "b" + Environment.NewLine, row.LogItems);
        }

        [Fact]
        public void IsInFirmwareUpgradeMode_ReadsTheAdvertisedService()
        {
            // The result depends only on the advertised service name: the upgrade service name
            // yields true and a plain HTTP service yields false.
            Assert.True(new FirmwareUpgradeData { BonjourService = "_upgevritor._tcp.local." }.IsInFirmwareUpgradeMode());
            Assert.False(new FirmwareUpgradeData { BonjourService = "_http._tcp.local." }.IsInFirmwareUpgradeMode());
        }
    }
}
