/*
 * Exercises DeviceInfo on its own, with no device or server behind it: identity matching,
 * host-name forms, the OPC network name, the passcode prompt and password flag, the boot-upgrade
 * test on FWNumeric, the image path and link-local detection. Each test builds fresh objects,
 * mostly through Device, so no state carries between tests.
 */
using Xunit;

namespace Evritor.CommonServices.Tests
{
    public class DeviceInfoTests
    {
        /// <summary>
        /// Sets only host name, address and serial number; every other member keeps its default.
        /// </summary>
        private static DeviceInfo Device(string hostName, string ip, string serial)
        {
            return new DeviceInfo { HostName = hostName, IP = ip, SerialNumber = serial };
        }

        [Fact]
        public void IsEqual_MatchesByHostNameThenAddressThenSerialNumber()
        {
            DeviceInfo device = Device("ctl7", "127.0.0.7", "1234");

            Assert.True(device.IsEqual(Device("ctl7", "127.0.0.8", "")));
            Assert.True(device.IsEqual(Device("ctl8", "127.0.0.7", "")));
            Assert.True(device.IsEqual(Device("ctl8", "127.0.0.8", "1234")));
            Assert.False(device.IsEqual(Device("ctl8", "127.0.0.8", "5678")));
            // Both serials are empty and host and address differ, so two empty serials do not
            // count as a match.
            Assert.False(Device("ctl7", "127.0.0.7", "").IsEqual(Device("ctl8", "127.0.0.8", "")));
            // With only IP set on both sides, the address alone decides.
            Assert.False(new DeviceInfo { IP = "127.0.0.7" }.IsEqual(new DeviceInfo { IP = "127.0.0.8" }));
            Assert.True(new DeviceInfo { IP = "127.0.0.7" }.IsEqual(new DeviceInfo { IP = "127.0.0.7" }));
        }

        [Fact]
        public void HostName_AddsOrDropsTheTrailingDot()
        {
            // With EnableHostNameFQDN set, the getter adds the trailing dot. Without it, a stored
            // trailing dot is dropped, so both read back differently from how they were written.
            var fqdn = new DeviceInfo { HostName = "ctl7", EnableHostNameFQDN = true };
            var plain = new DeviceInfo { HostName = "ctl7." };

            Assert.Equal("ctl7.", fqdn.HostName);
            Assert.Equal("ctl7", plain.HostName);
        }

        [Fact]
        public void NetworkNameForOPCServer_IsTheHostNameUnlessTheAddressIsAskedFor()
        {
            DeviceInfo device = Device("ctl7", "127.0.0.7", "");
            Assert.Equal("ctl7", device.NetworkNameForOPCServer);

            // Setting the flag switches the result from HostName to IP on the same object.
            device.OPCServerShouldAlwaysUseIPAddress = true;
            Assert.Equal("127.0.0.7", device.NetworkNameForOPCServer);
        }

        [Fact]
        public void DisplayPasswordPasscodeText_AsksEPackForItsCommsPasswordFromAddOnVersion1536()
        {
            // 0x000105FF and 0x00010600 straddle the boundary: the low sixteen bits 0x0600 are
            // 1536, so an EPack at that value gets the comms-password prompt and one below keeps
            // the passcode prompt. EPC2000 gets the password prompt with FWNumeric left at its
            // default, and another type with 0x00010600 does not.
            Assert.Equal("Enter Firmware Upgrade Passcode", new DeviceInfo { Type = "EPack", FWNumeric = 0x000105FF }.DisplayPasswordPasscodeText);
            Assert.Equal("Enter Comms Config Password", new DeviceInfo { Type = "EPack", FWNumeric = 0x00010600 }.DisplayPasswordPasscodeText);
            Assert.Equal("Enter Comms Config Password", new DeviceInfo { Type = "EPC2000" }.DisplayPasswordPasscodeText);
            Assert.Equal("Enter Firmware Upgrade Passcode", new DeviceInfo { Type = "Other", FWNumeric = 0x00010600 }.DisplayPasswordPasscodeText);
        }

        [Fact]
        public void PWSet_TellsWhetherTheCommsPasswordIsSetAndTheLabelSaysSo()
        {
            // Only "0" reads as not set; "3", "abc" and even "" give true. The label is checked
            // after UpdateDeviceTypeAndVersion, which adds the not-set note when bPWSet is false.
            var device = new DeviceInfo { Type = "EPack", FW = "V5.31", PWSet = "3" };
            Assert.True(device.bPWSet);
            device.PWSet = "abc";
            Assert.True(device.bPWSet);
            device.UpdateDeviceTypeAndVersion();
            Assert.Equal("EPack(V5.31)", device.DeviceTypeAndVersion);

            device.PWSet = "0";
            Assert.False(device.bPWSet);
            device.UpdateDeviceTypeAndVersion();
            Assert.Equal("EPack(V5.31) - Comms Config Password Not Set", device.DeviceTypeAndVersion);

            device.PWSet = "";
            Assert.True(device.bPWSet);
        }

        [Fact]
        public void IsDeviceFirmwareInBootUpgrade_WhenTheVersionByteIsZero()
        {
            // 0x00010005 has 0x00 in bits 8 to 15 and counts as in boot upgrade; 0x00010600 has
            // 0x06 there and does not.
            Assert.True(new DeviceInfo { FWNumeric = 0x00010005 }.isDeviceFirmwareInBootUpgrade);
            Assert.False(new DeviceInfo { FWNumeric = 0x00010600 }.isDeviceFirmwareInBootUpgrade);
        }

        [Fact]
        public void DeviceImage_NamesTheTypesImage()
        {
            // For an unrecognised type the path stops at the Images folder, with no file name.
            Assert.EndsWith("/Images/ImageEPackLite2PH.png", new DeviceInfo { Type = "EPackLite2PH" }.DeviceImage);
            Assert.EndsWith("/Images/", new DeviceInfo { Type = "Other" }.DeviceImage);
        }

        [Fact]
        public void IsIPAddressSelfAssignedLinkLocal_ForIPv4Addresses169_254Only()
        {
            // Only the IPv4 169.254 range counts; loopback, an IPv6 fe80 address and a host name
            // all return false.
            Assert.True(new DeviceInfo { IP = "169.254.1.3" }.IsIPAddressSelfAssignedLinkLocal());
            Assert.False(new DeviceInfo { IP = "127.0.0.7" }.IsIPAddressSelfAssignedLinkLocal());
            Assert.False(new DeviceInfo { IP = "fe80::1" }.IsIPAddressSelfAssignedLinkLocal());
            Assert.False(new DeviceInfo { IP = "ctl7" }.IsIPAddressSelfAssignedLinkLocal());
        }
    }
}
