/*
 * Carries the raw strings read from the information, boot, firmware and device sections of a
 * package's index.ini by ExtractIniFileUpgradeData.
 */
namespace Evritor.CommonServices
{
    public class IniFileAvailableUpgradeData
    {
        public string DeviceType { get; set; }

        public string AvailableVersion { get; set; }

        public string ChangeLog { get; set; }

        /// <summary>
        /// Matched by substring against "boot", "firmware" and "device" in HandleUpgradeOptions.
        /// </summary>
        public string Upgrades { get; set; }

        public string IDMname { get; set; }

        public string BootVersion { get; set; }

        public string BootFile { get; set; }

        public string FirmwareVersion { get; set; }

        public string FirmwareFile { get; set; }

        public string DeviceVersion { get; set; }

        public string DeviceFile { get; set; }
    }
}
