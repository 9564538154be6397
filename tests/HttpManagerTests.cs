/*
 * Tests HttpManager, which reads a device's JSON status over HTTP, judges the device's mode and
 * firmware from it, resets the device and posts boot files. Some tests serve status JSON from a
 * local DeviceWebServer, while others build DeviceStatus objects directly with Json.NET so the
 * mode checks run without a network. A free loopback address with nothing listening on it gives a
 * device that never answers. Each mode check takes a status and an address, and when the status is
 * null it asks the device itself.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Evritor.CommonServices.Tests
{
    public class HttpManagerTests
    {
        private readonly HttpManager http = new HttpManager();

        /// <summary>
        /// Builds a full status document with mode, serial number, vendor and device IDs and all
        /// three versions; only the mode and the device and firmware versions vary.
        /// </summary>
        private static string StatusJson(string mode, string device = "0531", string firmware = "0531")
        {
            return "{\"status\":{\"mode\":\"" + mode + "\",\"sn\":\"1234\",\"vendorID\":\"E1\",\"deviceID\":\"E1A00001\"},"
                + "\"version\":{\"boot\":\"0504\",\"firmware\":\"" + firmware + "\",\"device\":\"" + device + "\"}}";
        }

        private static DeviceStatus Status(string mode, string device = "0531", string firmware = "0531")
        {
            // Deserialized locally, so the mode checks below work on the status they are given and
            // pass a null address.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceStatus>(StatusJson(mode, device, firmware));
        }

        [Fact]
        public void GetDeviceStatus_ReadsTheDevicesJsonStatus()
        {
            using (var device = new DeviceWebServer(StatusJson("operator")))
            {
                DeviceStatus status = http.GetDeviceStatusWithAutoRetries(device.Address);

                Assert.Equal("operator", status.status.mode);
                Assert.Equal("1234", status.status.sn);
                Assert.Equal("0504", status.version.boot);
                Assert.Equal("0531", status.version.firmware);
                // A status that has both its status and version sections counts as valid.
                Assert.True(http.IsHTTPDeviceStatusValid(status));
            }
        }

        [Fact]
        public void ModeChecks_AskTheDeviceWhenNoStatusIsGiven()
        {
            using (var device = new DeviceWebServer(StatusJson("fup")))
            {
                // The status argument is null, so each check fetches the status from the address.
                Assert.True(http.IsDeviceInFUPMode(null, device.Address));
                Assert.False(http.IsDeviceInOperatorMode(null, device.Address));

                // An empty reply yields no usable status. The request count rises by exactly one,
                // so with a third argument of 1 the device is asked only once before the check
                // returns false.
                device.StatusJson = "";
                int asked = device.Paths.Count;
                Assert.False(http.IsDeviceInConfigMode(null, device.Address, 1));
                Assert.Equal(asked + 1, device.Paths.Count);
            }
        }

        [Fact]
        public void ModeChecks_ReadTheModeAndTheBootUpgradeVersion()
        {
            // Boot upgrade mode needs fup mode together with a device version of 0005; another
            // version, another mode or a missing version section each give false.
            Assert.True(http.IsDeviceInBootUpgradeMode(Status("fup", device: "0005"), null));
            Assert.False(http.IsDeviceInBootUpgradeMode(Status("fup", device: "0531"), null));
            Assert.False(http.IsDeviceInBootUpgradeMode(Status("operator", device: "0005"), null));
            Assert.False(http.IsDeviceInBootUpgradeMode(Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceStatus>("{\"status\":{\"mode\":\"fup\"},\"version\":{}}"), null));
            Assert.True(http.IsDeviceInConfigMode(Status("config"), null));
            Assert.True(http.IsDeviceInOperatorMode(Status("operator"), null));
            Assert.False(http.IsDeviceInFUPMode(Status("operator"), null));
        }

        [Fact]
        public void IsTheFirmwareBad_LooksAtTheUpgradeTypesVersion()
        {
            DeviceStatus status = Status("fup", firmware: "bad");

            // The second argument names which version field to inspect, so a bad firmware version
            // does not make the device upgrade count as bad.
            Assert.True(http.IsTheFirmwareBad(status, "firmware", null));
            Assert.False(http.IsTheFirmwareBad(status, "device", null));
        }

        [Fact]
        public void AStatusWithoutVersionIsInvalidData()
        {
            using (var device = new DeviceWebServer("{\"status\":{\"mode\":\"fup\"}}"))
            {
                // GetDeviceStatus, the call without retries, still parses a reply that lacks the
                // version section.
                DeviceStatus status = http.GetDeviceStatus(device.Address);

                // Such a status is reported as invalid data rather than as missing, and the FUP
                // check treats it as unusable even though its mode is fup.
                Assert.False(http.IsHTTPDeviceStatusValid(status));
                Assert.True(http.IsHTTPDeviceStatusReturningInvalidData(status));
                Assert.False(http.IsDeviceInFUPMode(status, device.Address));
            }
        }

        [Fact]
        public void ADeviceThatDoesNotAnswerHasNoStatus()
        {
            // Nothing listens on this port, so every request fails.
            string address = TestData.FreeLoopbackAddress();

            DeviceStatus status = http.GetDeviceStatusWithAutoRetries(address);

            // No reply gives null, and null counts as neither valid nor invalid data; this is how
            // a silent device is told apart from one that sends incomplete JSON.
            Assert.Null(status);
            Assert.False(http.IsHTTPDeviceStatusValid(status));
            Assert.False(http.IsHTTPDeviceStatusReturningInvalidData(status));
            Assert.False(http.IsDeviceInFUPMode(null, address));
            Assert.False(http.ResetInstrument(address));
        }

        [Fact]
        public void ResetInstrument_AsksTheDeviceToReset()
        {
            using (var device = new DeviceWebServer(StatusJson("operator")))
            {
                Assert.True(http.ResetInstrument(device.Address));
                // Reset sends a single request to /resetinstrument, with no status request before
                // it.
                Assert.Equal(new[] { "/resetinstrument" }, device.Paths);
            }
        }

        [Fact]
        public void UploadBootFileToDevice_PostsTheFileAsMultipartFormData()
        {
            string bootFile = Path.Combine(TestData.Package, "boot.bin");
            using (var device = new DeviceWebServer(StatusJson("fup")))
            {
                Assert.True(http.UploadBootFileToDevice(device.Address, bootFile));

                Assert.Equal(new[] { "/upgrade/boot" }, device.Paths);
                // The multipart body uses this fixed boundary, and the file is sent under the form
                // field firmware with its own file name.
                Assert.Equal("multipart/form-data; boundary=***boundaryEvritor***", device.LastContentType);
                string body = Encoding.UTF8.GetString(device.LastBody);
                Assert.Contains("name=\"firmware\";filename=\"boot.bin\"", body);
                // The file content follows the part headers and a blank line, and it is closed by
                // the final boundary marker.
                Assert.Contains("Content-Type: application/octet-stream\r\n\r\n" + File.ReadAllText(bootFile) + "\r\n--***boundaryEvritor***--", body);
            }
            // An upload to an address that does not answer returns false.
            Assert.False(http.UploadBootFileToDevice(TestData.FreeLoopbackAddress(), bootFile));
        }
    }
}
