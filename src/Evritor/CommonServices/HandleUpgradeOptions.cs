/*
 * Turns the upgrade list and versions read from a package's index.ini into decision flags, and
 * checks after an upgrade whether the device reports the expected version. Version comparison is
 * delegated to UnPackAndVerifyUpgrades.CheckIfItIsUpgrade, while the post-upgrade check repeats
 * the same dot-joining and first-digit-run parsing with an equality test. Boot upgrades are
 * confirmed over HTTP through HttpManager by polling the device status up to three times. The
 * class keeps no state between calls.
 */
using System;
using Evritor.UpgradeUtility;
using System.Text.RegularExpressions;

namespace Evritor.CommonServices
{
    public class HandleUpgradeOptions
    {
        /// <summary>
        /// Each Found flag is a substring test on the Upgrades text, so an entry such as
        /// "bootloader" also sets BootUpgradeFound; a Rqd flag additionally needs the matching
        /// version to be non-empty. Upgrades and the version strings must be non-null or a
        /// NullReferenceException escapes.
        /// </summary>
        public UpgradeOptions UpdateUpgradeOptions(IniFileAvailableUpgradeData iniFileData, string devVersion)
        {
            UpgradeOptions upgradeOptions = new UpgradeOptions();

            if (iniFileData.Upgrades.Contains("boot"))
            {
                upgradeOptions.BootUpgradeFound = true;
            }

            if (iniFileData.Upgrades.Contains("device"))
            {
                upgradeOptions.DeviceUpgradeFound = true;
            }

            if (iniFileData.Upgrades.Contains("firmware"))
            {
                upgradeOptions.FirmwareUpgradeFound = true;
            }

            if (upgradeOptions.BootUpgradeFound)
            {
                if (iniFileData.BootVersion.Length > 0)
                {
                    upgradeOptions.BootUpgradeRqd = true;
                }
            }
            if (upgradeOptions.FirmwareUpgradeFound)
            {
                if (iniFileData.FirmwareVersion.Length > 0)
                {
                    upgradeOptions.FirmwareUpgradeRqd = true;
                }
            }
            if (upgradeOptions.DeviceUpgradeFound)
            {
                if (iniFileData.DeviceVersion.Length > 0)
                {
                    UnPackAndVerifyUpgrades extractHandler = new UnPackAndVerifyUpgrades();
                    SuggestedUpgrade upgradeMessage = SuggestedUpgrade.None;
                    if (extractHandler != null)
                    {
  
                        upgradeMessage = extractHandler.CheckIfItIsUpgrade(
                            devVersion, 
                            iniFileData.DeviceVersion);
                    }

                    // A device on the same version, or one whose version could not be parsed,
                    // comes back as None and is still marked as requiring the upgrade; only a
                    // strictly lower package version is marked as a downgrade.
                    if (upgradeMessage == SuggestedUpgrade.Downgrade)
                    {
                        upgradeOptions.DeviceDowngrade = true;

                        upgradeOptions.DeviceUpgradeRqd = false;
                    }
                    if (upgradeMessage == SuggestedUpgrade.Upgrade)
                    {
                        upgradeOptions.DeviceDowngrade = false;

                        upgradeOptions.DeviceUpgradeRqd = true;
                    }
                    if (upgradeMessage == SuggestedUpgrade.None)
                    {
                        upgradeOptions.DeviceDowngrade = false;

                        upgradeOptions.DeviceUpgradeRqd = true;
                    }
                }
            }

            return upgradeOptions;
        }

        /// <summary>
        /// Writes a readable verdict into item.SuggestedUpgrade by comparing the device's FW
        /// version with the INI version. A null item leaves everything untouched; a non-null item
        /// must have non-null DeviceInfo.
        /// </summary>
        public void UpdateUIwithUpgradeOptionsData(string IniFileVersion, FirmwareUpgradeData item)
        {
            UnPackAndVerifyUpgrades extractHandler = new UnPackAndVerifyUpgrades();

            if (extractHandler != null && item != null)
            {
                SuggestedUpgrade upgradeMessage = extractHandler.CheckIfItIsUpgrade(
                    item.DeviceInfo.FW,
                     IniFileVersion);

                if (upgradeMessage == SuggestedUpgrade.Downgrade)
                {
                    item.SuggestedUpgrade = "No (Downgrade)";
                }
                if (upgradeMessage == SuggestedUpgrade.Upgrade)
                {
                    item.SuggestedUpgrade = "Yes (Upgrade Required)";
                }
                if (upgradeMessage == SuggestedUpgrade.None)
                {
                    item.SuggestedUpgrade = "No (Same Version)";
                }
                
            }

        }        

        /// <summary>
        /// Returns true only when the leading numbers of both versions match after dot-joining, and
        /// the literal "bad" fails at once. sErrorMessage is cleared on success and set on
        /// mismatch, but left as it was when parsing throws.
        /// </summary>
        public bool CheckIfTheUpgradeIsSuccessful(string DevVer, string AvailVer, ref string sErrorMessage)
        {
            try
            {
                if (DevVer == "bad")
                {
                    sErrorMessage = "The Device version status is bad. Please perform upgrade once again or contact Evritor Team";
                    return false;
                }
                string devver = DevVer;

                // Only the first two dot-separated parts are kept and concatenated: "V5.10"
                // becomes "V510" and "5.10.3" becomes "510".
                if (devver.Contains("."))
                {
                    string[] st = devver.Split('.');
                    devver = st[0] + st[1];
                }

                string avail_ver = AvailVer;

                if (avail_ver.Contains("."))
                {
                    string[] st = avail_ver.Split('.');
                    avail_ver = st[0] + st[1];
                }

                // The first run of digits is parsed, so "V510" gives 510; text with no digits
                // makes int.Parse throw, which lands in the catch and returns false.
                int av_ver = int.Parse(Regex.Match(avail_ver, @"\d+").Value);
                int dev_ver = int.Parse(Regex.Match(devver, @"\d+").Value);

                if (av_ver == dev_ver)
                {
                    sErrorMessage = "";
                    return true;
                }

                else
                {
                    sErrorMessage = "Device new firmware version " + DevVer + " does not match requested upgrade version " + AvailVer;
                    return false;
                }
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Error in CheckIfTheUpgradeIsSuccessful() while  checking the int file and device version ");
                return false;
            }
        }

        /// <summary>
        /// Succeeds when the polled status is valid and its boot version contains the INI boot
        /// version as a substring; an unreachable device or a missing boot field returns false.
        /// </summary>
        internal bool CheckIfTheBootUpgradeIsSuccessful(string ipaddress, string iniFileBootVersion)
        {
            var devicestatus = GetDeviceStatus(ipaddress);

            if (new HttpManager().IsHTTPDeviceStatusValid(devicestatus) && devicestatus.version.boot != null)
            {
                if (devicestatus.version.boot.Contains(iniFileBootVersion))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries the status query up to three times back to back with no pause, returning the first
        /// non-null result or null; each try is bounded by HttpManager's two-second timeout.
        /// </summary>
        private DeviceStatus GetDeviceStatus(string IP_address)
        {
            var httpManager = new HttpManager();
            DeviceStatus deviceStatus = null;

            for (int i = 0; i < 3; i++)
            {
                deviceStatus = httpManager.GetDeviceStatus(IP_address);
                if (deviceStatus != null)
                {
                    break;
                }
            }
            return deviceStatus;
        }
    }
}
