/*
 * Drives EurombusOPCService end to end against simulated devices: direct Modbus register reads and
 * writes, network warnings read through DeviceInfo, option checks, loading and unloading in the
 * OPC server, config mode, clone save and restore, firmware-upgrade mode through a small device
 * web server, HTTP enabling, MAC formatting, IDM installation, the password setup program and the
 * log event. Most tests first load a row with Loaded, which ties the service to that device so tag
 * reads and writes need no address, while register calls name the address. DeviceInfo's warning
 * checks take no service, yet see the registers the service wrote at the device's address.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Evritor.CommonServices.Tests
{
    // Each test drives its own devices, at addresses of its own on 127.0.0.0/8, through the OPC server stand-in.
    public class EurombusOPCServiceTests
    {
        /// <summary>
        /// Uses the address as both IP and host name, and derives serial "S"+address and
        /// description "sim-"+address from it. The passcode defaults to "1234", which later tests
        /// store on the device or override.
        /// </summary>
        private static FirmwareUpgradeData Row(string type, string address, string passcode = "1234")
        {
            return new FirmwareUpgradeData
            {
                PassCode = passcode,
                DeviceTypeForUpgradePlugin = type,
                DeviceInfo = new DeviceInfo { Type = type, IP = address, HostName = address, SerialNumber = "S" + address, Description = "sim-" + address }
            };
        }

        /// <summary>
        /// Asserts the load succeeded, so a later failure points at the step under test rather than
        /// at loading.
        /// </summary>
        private static EurombusOPCService Loaded(FirmwareUpgradeData row)
        {
            var service = new EurombusOPCService();
            Assert.True(service.LoadOPCServerAndLoadDevice(row));
            return service;
        }

        /// <summary>
        /// Writes an executable sh script; waiting for chmod to exit makes sure the mode is set
        /// before the test runs the script.
        /// </summary>
        private static string Script(string folder, string name, string body)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        [Fact]
        public void ProfinetNetworkWarning_ComesFromTheDevicesProtocolRegisters()
        {
            var service = new EurombusOPCService();
            var device = new DeviceInfo { Type = "EPack", IP = "127.0.1.1" };
            // Registers 3100 and 3109 both at 2 give the warning; changing 3109 alone to 1 clears
            // it.
            service.WriteValueDirectlyToDevice(device.IP, 3100, false, 2);
            service.WriteValueDirectlyToDevice(device.IP, 3109, false, 2);
            Assert.True(device.DoesDeviceRequirePROFINETNetworkWarning());

            service.WriteValueDirectlyToDevice(device.IP, 3109, false, 1);
            Assert.False(device.DoesDeviceRequirePROFINETNetworkWarning());
        }

        [Fact]
        public void DHCPLinkLocalWarning_WhenTheDevicesOwnAddressIsLinkLocal()
        {
            var service = new EurombusOPCService();
            var device = new DeviceInfo { Type = "EPack3PH", IP = "127.0.1.2" };
            service.WriteValueDirectlyToDevice(device.IP, 3109, false, 1);
            // The words 0xA9FE and 0x0103 carry the bytes 169, 254, 1 and 3, a link-local address.
            // Putting 0x7F00 in the first word makes it start 127.0 and clears the warning.
            service.WriteValueDirectlyToDevice(device.IP, 38996, false, 0xA9FE);
            service.WriteValueDirectlyToDevice(device.IP, 38997, false, 0x0103);
            Assert.True(device.DoesDeviceRequireDHCPLinkLocalNetworkWarning());

            service.WriteValueDirectlyToDevice(device.IP, 38996, false, 0x7F00);
            Assert.False(device.DoesDeviceRequireDHCPLinkLocalNetworkWarning());
        }

        [Fact]
        public void ProfinetTemporaryDCPAddress_WhenAnEPC2000HasNoFallbackAddress()
        {
            var service = new EurombusOPCService();
            var device = new DeviceInfo { Type = "EPC2000", IP = "127.0.1.3" };
            // Register 12611 at 14 with 1252 to 1255 all zero reports the temporary DCP address; a
            // non-zero 1253 then clears it.
            service.WriteValueDirectlyToDevice(device.IP, 12611, false, 14);
            foreach (int register in new[] { 1252, 1253, 1254, 1255 })
            {
                service.WriteValueDirectlyToDevice(device.IP, register, false, 0);
            }
            Assert.True(device.IsDeviceConfiguredWithProfinetTemporaryDCPIPAddress());

            service.WriteValueDirectlyToDevice(device.IP, 1253, false, 5);
            Assert.False(device.IsDeviceConfiguredWithProfinetTemporaryDCPIPAddress());
        }

        [Fact]
        public void NetworkWarnings_AreOffWhenTheDeviceDoesNotAnswer()
        {
            var device = new DeviceInfo { Type = "EPack", IP = "127.0.1.4" };

            Assert.False(device.DoesDeviceRequirePROFINETNetworkWarning());
            Assert.False(device.DoesDeviceRequireDHCPLinkLocalNetworkWarning());
        }

        [Fact]
        public void VerifyUpgradeOptionsParameters_RefusesAnEmptyPasscodeIntoTheRowsLog()
        {
            FirmwareUpgradeData row = Row("EPack", "127.0.2.1", passcode: "");

            // The first argument prefixes the log line, which lands in the row's LogItems ending
            // in "\n".
            Assert.False(new EurombusOPCService().VerifyUpgradeOptionsParameters("EPack 127.0.2.1", row, TestData.Package, true));
            Assert.Equal("EPack 127.0.2.1: **** Passcode is empty.  Please enter valid Passcode ****\n", row.LogItems);
        }

        [Fact]
        public void VerifyUpgradeOptionsParameters_ChecksThePackageFolderTheAddressAndTheCloneFile()
        {
            var service = new EurombusOPCService();
            FirmwareUpgradeData noAddress = Row("EPack", "");
            FirmwareUpgradeData newClone = Row("EPack", "127.0.2.2");
            newClone.ConfigOptions = ConfigOptions.UploadNewConfig;
            newClone.CloneFile = Path.Combine(TestData.NewFolder(), "missing.uic");

            // An empty package folder fails on its own, and an empty address is logged into the
            // row. A missing clone file under UploadNewConfig fails only when the last argument is
            // true; the same row passes with false.
            Assert.False(service.VerifyUpgradeOptionsParameters("p", Row("EPack", "127.0.2.2"), "", true));
            Assert.False(service.VerifyUpgradeOptionsParameters("p", noAddress, TestData.Package, true));
            Assert.Contains("IP address is Empty", noAddress.LogItems);
            Assert.False(service.VerifyUpgradeOptionsParameters("p", newClone, TestData.Package, true));
            Assert.Contains("Clone file does not exist", newClone.LogItems);
            Assert.True(service.VerifyUpgradeOptionsParameters("p", newClone, TestData.Package, false));
        }

        [Fact]
        public void LoadOPCServerAndLoadDevice_LoadsTheDeviceUnderItsOPCRootUntilUnloaded()
        {
            FirmwareUpgradeData row = Row("EPC2000", "127.0.3.1");
            EurombusOPCService service = Loaded(row);
            string path;

            // The root holds the host name and the address with dots turned into dashes; Row makes
            // the two equal, so the same part appears twice.
            Assert.Equal("EFMT__127-0-3-1._127-0-3-1", service.GetOPCroot());
            // Purging and reloading the address space must leave a good device in place, found
            // again by serial and address at the same root.
            service.PurgeBadDevices();
            service.ReLoadAddressSpace();
            Assert.True(service.FindOPCPath(row.DeviceInfo.SerialNumber, "127.0.3.1", out path));
            Assert.Equal(service.GetOPCroot(), path);
            Assert.True(service.WaitUntilDeviceSynchronised(20));

            // Once the device is unloaded, the synchronisation wait returns false within its limit
            // instead of hanging.
            Assert.True(service.AutomaticallyUnloadDevice());
            Assert.False(service.WaitUntilDeviceSynchronised(20));
            // After the root is cleared, the device no longer counts as loaded, and the server
            // still unloads afterwards.
            service.ClearOPCroot();
            Assert.False(service.IsDeviceLoadedIntoOPC());
            Assert.True(service.UnLoadOPCServer());
        }

        [Fact]
        public void ConfigMode_IsEnteredWithThePasscodeAndLeft()
        {
            FirmwareUpgradeData row = Row("EPack", "127.0.4.1");
            EurombusOPCService service = Loaded(row);

            // SetConfigModePasscode stores the row's passcode on the device first, so entering
            // config mode with the same passcode is accepted.
            Assert.True(service.SetConfigModePasscode(row));
            Assert.True(service.PutTheDeviceIntoConfigMode(row));
            Assert.True(service.IsConfigMode(row));
            // Exit returns true when it left config mode; the second call finds the device already
            // out and returns false.
            Assert.True(service.ExitConfigModeIfInConfigMode(row, 1));
            Assert.False(service.IsConfigMode(row));
            Assert.False(service.ExitConfigModeIfInConfigMode(row, 1));
        }

        [Fact]
        public void ConfigMode_IsRefusedForAWrongPasscode()
        {
            FirmwareUpgradeData row = Row("Mini8", "127.0.4.2");
            EurombusOPCService service = Loaded(row);
            service.SetConfigModePasscode(row);
            // The device keeps "1234" while the row now offers "9999", so entry is refused and the
            // device stays out of config mode.
            row.PassCode = "9999";

            Assert.False(service.PutTheDeviceIntoConfigMode(row));
            Assert.False(service.IsConfigMode(row));
        }

        [Fact]
        public void ACloneSavedFromOneDeviceRestoresIntoAnother()
        {
            FirmwareUpgradeData source = Row("EPC2000", "127.0.5.1");
            EurombusOPCService sourceService = Loaded(source);
            // Written before the save so the target can later be checked for the same value.
            sourceService.WriteValueToDevice("Loop.Main.SP", "42");
            string clone = Path.Combine(TestData.NewFolder(), "source.uic");

            Assert.True(sourceService.DoCloneSave(source, clone));
            // The expected success line ends in Environment.NewLine.
            Assert.Equal("Clone of device was saved to " + clone + System.Environment.NewLine, source.LogItems);

            FirmwareUpgradeData target = Row("EPC2000", "127.0.5.2");
            EurombusOPCService targetService = Loaded(target);
            // The target enters config mode with the default "1234" and no SetConfigModePasscode
            // call, and the restore runs while it is in that mode.
            Assert.True(targetService.PutTheDeviceIntoConfigMode(target));
            bool warning, error;
            Assert.True(targetService.RestoreCloneFromFileToDevice(clone, target, out warning, out error));
            Assert.False(warning || error);
            string value;
            Assert.True(targetService.ReadValueFromDevice("Loop.Main.SP", out value));
            Assert.Equal("42", value);

            // Once the file is deleted, restoring from the same path fails.
            targetService.DeleteCloneFile(clone);
            Assert.False(File.Exists(clone));
            Assert.False(targetService.RestoreCloneFromFileToDevice(clone, target, out warning, out error));
        }

        [Fact]
        public void DoCloneSave_FailsOutsideConfigModeOrForAFolderThatIsMissing()
        {
            FirmwareUpgradeData row = Row("EPC2000", "127.0.5.3");
            EurombusOPCService service = Loaded(row);
            service.SetConfigModePasscode(row);
            string folder = TestData.NewFolder();

            // A wrong passcode keeps the device out of config mode, so the save is refused and the
            // reason is logged into the row.
            row.PassCode = "9999";
            Assert.False(service.DoCloneSave(row, Path.Combine(folder, "refused.uic")));
            Assert.Contains("Clone file save was unsuccessful", row.LogItems);

            row.PassCode = "1234";
            // With the right passcode the save still fails on a folder that does not exist, and
            // the failure shows in the program log under the method's name.
            string log = TestData.LogLinesWrittenBy(() => Assert.False(service.DoCloneSave(row, Path.Combine(folder, "missing", "x.uic"))));
            Assert.Contains("DoCloneSave(): ", log);
            // A fresh service with no device loaded cannot save either.
            Assert.False(new EurombusOPCService().DoCloneSave(row, Path.Combine(folder, "unloaded.uic")));
        }

        [Fact]
        public void ChangeExternalCloneFileCommsParameterToSyncWithDevice_KeepsTheDevicesCommsSettings()
        {
            string folder = TestData.NewFolder();
            string external = Path.Combine(folder, "external.uic");
            string synced = Path.Combine(folder, "synced.uic");
            // The file and the device disagree on both comms settings, so the synced copy must
            // take those two from the device and the setpoint from the file.
            File.WriteAllLines(external, new[] { "Loop.Main.SP=42", "Comms.Modbus.Address=1", "Comms.Ethernet.Network.IPAddress4=9" });
            FirmwareUpgradeData row = Row("EPC2000", "127.0.5.4");
            EurombusOPCService service = Loaded(row);
            service.WriteValueToDevice("Comms.Modbus.Address", "5");
            service.WriteValueToDevice("Comms.Ethernet.Network.IPAddress4", "4");

            service.ChangeExternalCloneFileCommsParameterToSyncWithDevice(row, external, synced);

            // Lines are sorted because only the set of lines is fixed, not their order.
            Assert.Equal(new[] { "Comms.Ethernet.Network.IPAddress4=4", "Comms.Modbus.Address=5", "Loop.Main.SP=42" }, Sorted(File.ReadAllLines(synced)));
            string simulation;
            // Loading a simulation returns "SIMULATION." followed by the given name.
            service.LoadOPCDeviceUsingSimulation("sim-127.0.5.5", external, out simulation);
            Assert.Equal("SIMULATION.sim-127.0.5.5", simulation);
        }

        private static string[] Sorted(string[] lines)
        {
            // Sorts the passed array in place, ordinally, and returns that same array.
            System.Array.Sort(lines, System.StringComparer.Ordinal);
            return lines;
        }

        [Fact]
        public void PutTheDeviceinFirmwareUpgradeMode_WaitsUntilTheDeviceSaysFup()
        {
            // The web server answers status requests with this JSON; mode "fup" is what the
            // upgrade-mode call waits for.
            using (var web = new DeviceWebServer("{\"status\":{\"mode\":\"fup\"},\"version\":{\"device\":\"0005\"}}"))
            {
                FirmwareUpgradeData row = Row("EPC2000", web.Address);
                EurombusOPCService service = Loaded(row);

                Assert.True(service.PutTheDeviceinFirmwareUpgradeMode(row));
                // In firmware upgrade mode, the device also reports config mode.
                Assert.True(service.IsConfigMode(row));

                // Switching the served mode to operator makes the next call time out and log the
                // passcode hint.
                web.StatusJson = "{\"status\":{\"mode\":\"operator\"},\"version\":{\"device\":\"0531\"}}";
                string log = TestData.LogLinesWrittenBy(() => Assert.False(service.PutTheDeviceinFirmwareUpgradeMode(row)));
                Assert.Contains("Timed out waiting for Firmware Upgrade Mode.  Please check the upgrade passcode", log);
            }
        }

        [Fact]
        public void EnableHTTPServer_SwitchesTheDevicesWebServer()
        {
            FirmwareUpgradeData epc2000 = Row("EPC2000", "127.0.6.1");
            var epc2000Service = new EurombusOPCService();
            // The combined load for an EPC2000 leaves the Comms.HttpEnable tag at "1".
            Assert.True(epc2000Service.LoadOPCServerAndLoadDeviceAndEnableHTTPservice(epc2000));
            string value;
            epc2000Service.ReadValueFromDevice("Comms.HttpEnable", out value);
            Assert.Equal("1", value);

            FirmwareUpgradeData epack = Row("EPack", "127.0.6.2");
            // For this EPack firmware value, disabling the web server shows in Modbus register
            // 39224, which then reads 0.
            epack.DeviceInfo.FWNumeric = 0x00010531;
            EurombusOPCService epackService = Loaded(epack);
            epackService.EnableHTTPServer(epack, false);
            long register;
            Assert.True(epackService.ReadValueDirectlyFromDevice("127.0.6.2", 39224, out register));
            Assert.Equal(0, register);
        }

        [Fact]
        public void GetMacAddressOfTheDevice_FormatsTheMACItemsOfEachFamily()
        {
            FirmwareUpgradeData epc2000 = Row("EPC2000", "127.0.7.1");
            EurombusOPCService epc2000Service = Loaded(epc2000);
            // The decimal bytes are 0x00, 0x12, 0x34, 0xAB, 0xCD and 0x0E, joined two per group as
            // "0012-34AB-CD0E".
            string[] bytes = { "0", "18", "52", "171", "205", "14" };
            for (int i = 0; i < 6; i++)
            {
                epc2000Service.WriteValueToDevice("Comms.Ethernet.Network.MAC" + (i + 1), bytes[i]);
            }
            FirmwareUpgradeData epack = Row("EPack", "127.0.7.2");
            EurombusOPCService epackService = Loaded(epack);
            // EPack keeps the MAC as three 16-bit words: 18, 43981 and 291 are 0x0012, 0xABCD and
            // 0x0123, giving "0012-ABCD-0123". For Mini8 the result is empty.
            epackService.WriteValueToDevice("Comms.MAC12", "18");
            epackService.WriteValueToDevice("Comms.MAC34", "43981");
            epackService.WriteValueToDevice("Comms.MAC56", "291");

            Assert.Equal("0012-34AB-CD0E", epc2000Service.GetMacAddressOfTheDevice("EPC2000", epc2000Service.GetOPCroot()));
            Assert.Equal("0012-ABCD-0123", epackService.GetMacAddressOfTheDevice("EPack", epackService.GetOPCroot()));
            Assert.Equal("", epackService.GetMacAddressOfTheDevice("Mini8", epackService.GetOPCroot()));
        }

        [Fact]
        public void CheckAndPerformIDMinstalltion_RunsThePackagesInstallerOnlyWhileTheIDMIsMissing()
        {
            // installed-idms.txt sits in the working directory and is removed before and after, so
            // no earlier run can mark the IDM present.
            File.Delete("installed-idms.txt");
            string folder = TestData.NewFolder();
            string runs = Path.Combine(folder, "runs.txt");
            // Each run of the script records the IDM as installed and appends one line to
            // runs.txt.
            Script(folder, "install-idm.sh", "echo 'EPack V5.31' >> installed-idms.txt\necho run >> " + runs);
            var service = new EurombusOPCService();
            // Gives the service the script's folder as package folder before the installer is
            // named by file name alone.
            Assert.True(service.VerifyUpgradeOptionsParameters("EPack", Row("EPack", "127.0.8.1"), folder, false));

            // The first call runs the installer; the second finds the IDM recorded and skips it,
            // so runs.txt holds a single line.
            Assert.True(service.CheckAndPerformIDMinstalltion("EPack", "V531", "install-idm.sh"));
            Assert.True(service.CheckAndPerformIDMinstalltion("EPack", "V531", "install-idm.sh"));

            Assert.Single(File.ReadAllLines(runs));
            // Given the folder directly, an existing script succeeds and a missing one fails.
            Assert.True(service.PerformIDMinstallation(folder, "install-idm.sh"));
            Assert.False(service.PerformIDMinstallation(folder, "missing-idm.sh"));
            File.Delete("installed-idms.txt");
        }

        [Fact]
        public void CommsConfigPassword_IsNeededUntilSetAndIsSetByTheSetupProgram()
        {
            FirmwareUpgradeData row = Row("EPack", "127.0.9.1");
            EurombusOPCService service = Loaded(row);
            // The comms password counts as needed until SetConfigModePasscode has stored one.
            Assert.True(service.DoesDeviceNeedCommsConfigPasswordSetting());
            service.SetConfigModePasscode(row);
            Assert.False(service.DoesDeviceNeedCommsConfigPasswordSetting());

            string folder = TestData.NewFolder();
            string arguments = Path.Combine(folder, "arguments.txt");
            string setup = Script(folder, "setup.sh", "echo \"$@\" > " + arguments);
            const string appPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iDevPWSetupConsole.exe";
            // LaunchiDevPWSetup finds the program through the default value of this App Paths key.
            // The key points at the script, and the finally block removes it even when the launch
            // fails.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + appPath, "", setup);
            try
            {
                Assert.True(service.LaunchiDevPWSetup("127.0.9.1", "1", "secret"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(appPath);
            }
            // The script echoes its arguments, which shows how address, slave id and password are
            // passed on the command line.
            Assert.Equal("/setpasswordandexit 127.0.9.1 /slaveid 1 /password secret", File.ReadAllText(arguments).Trim());
        }

        [Fact]
        public void Registers_WrittenDirectlyReadBackSinglyAndAsABlock()
        {
            var service = new EurombusOPCService();
            long value;
            string words;
            Assert.True(service.WriteValueDirectlyToDevice("127.0.10.1", 100, false, 7));
            Assert.True(service.WriteValueDirectlyToDevice("127.0.10.1", 101, false, 0x1F));

            // A single register reads back as written.
            Assert.True(service.ReadValueDirectlyFromDevice("127.0.10.1", 100, out value));
            Assert.Equal(7, value);
            // A block read gives each register as four hex digits, comma-joined, so 7 and 0x1F
            // read "0007,001F".
            Assert.True(service.BlockReadMODBUSBytesDirectlyFromDevice("127.0.10.1", 255, 100, 2, out words));
            Assert.Equal("0007,001F", words);
            // Register 102 was never written, so reading it alone, or in a block of two starting
            // at 101, fails.
            Assert.False(service.ReadValueDirectlyFromDevice("127.0.10.1", 102, out value));
            Assert.False(service.BlockReadMODBUSBytesDirectlyFromDevice("127.0.10.1", 255, 101, 2, out words));
        }

        [Fact]
        public void Tags_WrittenToTheLoadedDeviceReadBack()
        {
            EurombusOPCService service = Loaded(Row("Mini8", "127.0.10.2"));
            string value;

            Assert.True(service.WriteValueToDevice("Loop.Main.SP", "42"));
            Assert.True(service.ReadValueFromDevice("Loop.Main.SP", out value));
            Assert.Equal("42", value);
            // An unwritten tag fails and leaves the out value empty, not null.
            Assert.False(service.ReadValueFromDevice("Loop.Main.PV", out value));
            Assert.Equal("", value);
        }

        [Fact]
        public void ConnectionChecks_AnswerForKnownDevicesOnly()
        {
            EurombusOPCService service = Loaded(Row("Mini8", "127.0.10.3"));

            // Only the address with a loaded device accepts the test connection or answers Modbus
            // within the wait.
            Assert.True(service.TCPSocketTest_Connect("127.0.10.3", 1));
            Assert.True(service.TCPSocketTest_Disconnect());
            Assert.False(service.TCPSocketTest_Connect("127.0.10.4", 1));
            Assert.True(service.WaitUntilDeviceRestartsTalkingMODBUS("127.0.10.3", 20));
            Assert.False(service.WaitUntilDeviceRestartsTalkingMODBUS("127.0.10.4", 20));
            // After the disable command the loaded device still answers OPC within the wait; once
            // unloaded, it no longer does.
            service.DisableCommunicationCommand(1);
            Assert.True(service.WaitUntilDeviceRestartsTalkingOPC(20));
            service.UnLoadTheDevice();
            Assert.False(service.WaitUntilDeviceRestartsTalkingOPC(20));
        }

        [Fact]
        public void EurombusOPCOnLogUpdateEvent_DeliversTheServersLines()
        {
            var service = new EurombusOPCService();
            var lines = new List<string>();
            // Any string handler can subscribe; the expected line names the OPC root and the
            // address it was loaded for.
            service.EurombusOPCOnLogUpdateEvent += lines.Add;

            service.LoadOPCServerAndLoadDevice(Row("EPack", "127.0.11.1"));

            Assert.Contains("Device EFMT__127-0-11-1._127-0-11-1 loaded for 127.0.11.1", lines);
        }
    }
}
