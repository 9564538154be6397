/*
 * Reads an unpacked upgrade package's index.ini, checks that each listed file and its signature
 * file exist and verifies them, and turns version strings into comparable numbers. Versions are
 * reduced by keeping the first two dot-separated parts, joining them and parsing the first run of
 * digits, so "V5.10" becomes 510, read as major 5 and minor 10. HandleUpgradeOptions builds its
 * flags and UI text on CheckIfItIsUpgrade. Paths are joined with backslashes.
 */
using Evritor.UpgradeUtility;
using System;
using Evritor.SecurityManager;
using System.Text.RegularExpressions;

namespace Evritor.CommonServices
{
    public class UnPackAndVerifyUpgrades
    {
        /// <summary>
        /// On failure the error is logged, and the result is null if the INI object could not be
        /// created, or partly filled if a later read threw, since the object is created before the
        /// reads.
        /// </summary>
        public IniFileAvailableUpgradeData ExtractIniFileUpgradeData(string filepath)
        {
            IniFileAvailableUpgradeData iniFileAvailableUpgradeData = null;

            try
            {
                string INIfilePath = @filepath + @"\index.ini";
                INIFile ini = new INIFile(INIfilePath);

                iniFileAvailableUpgradeData = new IniFileAvailableUpgradeData();

                iniFileAvailableUpgradeData.DeviceType = ini.IniReadValue("information", "instrument");
                iniFileAvailableUpgradeData.AvailableVersion = ini.IniReadValue("information", "version");
                iniFileAvailableUpgradeData.ChangeLog = ini.IniReadValue("information", "changelog");
                iniFileAvailableUpgradeData.Upgrades = ini.IniReadValue("information", "upgrades");
                iniFileAvailableUpgradeData.IDMname = ini.IniReadValue("information", "idm");

                iniFileAvailableUpgradeData.BootVersion = ini.IniReadValue("boot", "version");
                iniFileAvailableUpgradeData.BootFile = ini.IniReadValue("boot", "file");

                iniFileAvailableUpgradeData.FirmwareVersion = ini.IniReadValue("firmware", "version");
                iniFileAvailableUpgradeData.FirmwareFile = ini.IniReadValue("firmware", "file");

                iniFileAvailableUpgradeData.DeviceVersion = ini.IniReadValue("device", "version");
                iniFileAvailableUpgradeData.DeviceFile = ini.IniReadValue("device", "file");

                return iniFileAvailableUpgradeData;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("UnPackAndVerifyUpgrades.cs", "ExtractIniFileUpgradeData", ex);
            }

            return iniFileAvailableUpgradeData;
        }

        /// <summary>
        /// Requires the folder, the six files named in upgradeData, and a companion for each with
        /// "_sig" appended, stopping at the first one missing. A null or empty name reduces the
        /// path to the folder itself, which File.Exists reports as absent, so the check fails.
        /// </summary>
        public bool VerifyUnPackedFiles(string filepath, IniFileAvailableUpgradeData upgradeData)
        {
            if (System.IO.Directory.Exists(filepath) == false) return false;
            string signature = "_sig";

            string iniFile = @filepath + @"\index.ini";
            string iniFile_signature = @filepath + @"\index.ini" + signature;

            string changeLog = @filepath + "\\" + upgradeData.ChangeLog;
            string changeLog_signature = (@filepath + "\\" + upgradeData.ChangeLog) + signature;

            string boot = @filepath + @"\" + upgradeData.BootFile;
            string boot_signature = (@filepath + @"\" + upgradeData.BootFile)  + signature;

            string firmware = @filepath + @"\" + upgradeData.FirmwareFile;
            string firmware_signature = (@filepath + @"\" + upgradeData.FirmwareFile) + signature;

            string device = @filepath + @"\" + upgradeData.DeviceFile;
            string device_signature = (@filepath + @"\" + upgradeData.DeviceFile) + signature;

            string idm = @filepath + @"\" + upgradeData.IDMname;
            string idm_signature = (@filepath + @"\" + upgradeData.IDMname) + signature;
            
            if (!System.IO.File.Exists(iniFile) || !System.IO.File.Exists(iniFile_signature))
            {
                return false;
            }
            if (!System.IO.File.Exists(changeLog) || !System.IO.File.Exists(changeLog_signature))
            {
                return false;
            }
            if (!System.IO.File.Exists(boot) || !System.IO.File.Exists(boot_signature))
            {
                return false;
            }
            if (!System.IO.File.Exists(firmware) || !System.IO.File.Exists(firmware_signature))
            {
                return false;
            }
            if (!System.IO.File.Exists(device) || !System.IO.File.Exists(device_signature))
            {
                return false;
            }
            if (!System.IO.File.Exists(idm) || !System.IO.File.Exists(idm_signature))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes the six files to SignVerifier in a fixed order, starting with index.ini, and
        /// returns false at the first one it rejects.
        /// </summary>
        public bool VerifySignature(string filepath, IniFileAvailableUpgradeData upgradeData)
        {
            var securitymanager = new SignVerifier();

            if (!securitymanager.VerifySignature(filepath, "index.ini"))
                return false;
            if (!securitymanager.VerifySignature(filepath, upgradeData.BootFile))
                return false;
            if (!securitymanager.VerifySignature(filepath, upgradeData.FirmwareFile))
                return false;
            if (!securitymanager.VerifySignature(filepath, upgradeData.DeviceFile))
                return false;
            if (!securitymanager.VerifySignature(filepath, upgradeData.IDMname))
                return false;
            if (!securitymanager.VerifySignature(filepath, upgradeData.ChangeLog))
                return false;

            return true;
        }

        /// <summary>
        /// Compares installed DevVer with package AvailVer. Example: "V5.09" becomes 509 and
        /// "V5.10" becomes 510, giving Upgrade; equal numbers give None and a lower package number
        /// gives Downgrade.
        /// </summary>
        public SuggestedUpgrade CheckIfItIsUpgrade(string DevVer, string AvailVer)
        {
            try
            {
                if (DevVer == "bad")
                {
                    // we treat a bad as an Upgrade for this purpose
                    return SuggestedUpgrade.Upgrade;
                }
                string devver = DevVer;
                string availver = AvailVer;

                // Joining the parts as text means "5.9" gives 59 while "5.10" gives 510, and
                // "5.10.3" also gives 510.
                if (devver.Contains("."))
                {
                    string[] st = devver.Split('.');
                    devver = st[0] + st[1];
                }

                if (availver.Contains("."))
                {
                    string[] st = availver.Split('.');
                    availver = st[0] + st[1];
                }

                // With no digits Regex.Match yields an empty string and int.Parse throws; null
                // inputs also throw, and both cases end in the catch.
                int av_ver = int.Parse(Regex.Match(availver, @"\d+").Value);
                int dev_ver = int.Parse(Regex.Match(devver, @"\d+").Value);

                if (av_ver > dev_ver)
                {
                    return SuggestedUpgrade.Upgrade;
                }
                if (av_ver == dev_ver)
                {
                    return SuggestedUpgrade.None;
                }

                return SuggestedUpgrade.Downgrade;
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Error in CheckIfItIsUpgrade() while parsing Firmware Version\n");
                // we don't have any other numbers to compare with, so return a None
                return SuggestedUpgrade.None;
            }
        }

        /// <summary>
        /// Replaces only the first occurrence, e.g. ("a.b.c", ".", "") gives "ab.c". Find must
        /// occur in Source, since IndexOf returns -1 otherwise and Remove then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ReplaceFirstOccurrence(string Source, string Find, string Replace)
        {
            int Place = Source.IndexOf(Find);
            string result = Source.Remove(Place, Find.Length).Insert(Place, Replace);
            return result;
        }

        /// <summary>
        /// Formats a version as letter, major, dot and two-digit minor: "V510" gives "V5.10". The
        /// letter is the first uppercase A-Z in the input, defaulting to V; any failure is logged
        /// and returns an empty string.
        /// </summary>
        public string GetFormattedMajorMinorVersion(string version)
        {
            try
            {
                string alphachar = Regex.Match(version, @"[A-Z]").Value;
                if (alphachar == "")
                {
                    alphachar = "V";
                }

                string workingversionstring = version;

                // With "0x" present, LastIndexOf always finds the suffix at index 3, so the
                // working text starts at the fifth character; text up to and including a remaining
                // uppercase letter is then dropped. Example: "V0x0510" leaves "510", formatted as
                // "V5.10".
                if (version.Contains("0x"))
                {
                    // hex string has been passed through 
                    //"0x192C"
                    string st = version.Substring(3);
                    int iIndex = version.LastIndexOf(st);
                    workingversionstring = version.Substring(iIndex + 1);

                    string alpha = Regex.Match(workingversionstring, @"[A-Z]").Value;

                    if (!string.IsNullOrEmpty(alpha))
                    {
                        int iIndex2 = workingversionstring.IndexOf(alpha);
                        workingversionstring = workingversionstring.Substring(iIndex2 + 1);
                    }
                }

                int version_num = int.Parse(Regex.Match(workingversionstring, @"\d+").Value);

                // The number is read in decimal as major times 100 plus minor, so 510 splits into
                // 5 and 10, and 1207 into 12 and 7.
                int majorversion = version_num / 100;
                int minorversion = version_num % 100;

                string minorversionstring = minorversion.ToString();
                // Pads single-digit minors so 607 shows as 6.07 rather than 6.7.
                if (minorversion < 10)
                {
                    minorversionstring = "0" + minorversionstring;
                }

                string formattedversionstring = alphachar + majorversion.ToString() + "." + minorversionstring;

                return formattedversionstring;
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Error in Formatting the IndexFile Device Version\n");
                return "";
            }
        }

        /// <summary>
        /// Same extraction as GetFormattedMajorMinorVersion, but packs the major into the high
        /// byte: 510 gives (5 &lt;&lt; 8) + 10 = 0x050A, or 1290. Returns 0 on any failure,
        /// including digit runs too long for an int.
        /// </summary>
        public int GetHexMajorMinorVersion(string version)
        {
            try
            {
                string workingversionstring = version;

                if (version.Contains("0x"))
                {
                    // hex string has been passed through 
                    //"0x192C"
                    string st = version.Substring(3);
                    int iIndex = version.LastIndexOf(st);
                    workingversionstring = version.Substring(iIndex + 1);

                    string alpha = Regex.Match(workingversionstring, @"[A-Z]").Value;

                    if (!string.IsNullOrEmpty(alpha))
                    {
                        int iIndex2 = workingversionstring.IndexOf(alpha);
                        workingversionstring = workingversionstring.Substring(iIndex2+1);
                    }
                }

                int version_num = int.Parse(Regex.Match(workingversionstring, @"\d+").Value);

                int majorversion = version_num / 100;
                int minorversion = version_num % 100;

                // The minor is 0 to 99, so it always fits in the low byte without spilling into
                // the major.
                int fullVersion = (majorversion << 8) + minorversion;

                return fullVersion;
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Error in Formatting the IndexFile Device Version as hex\n");
                return 0;
            }
        }

        /// <summary>
        /// Has no exception handling: a null string, or one with no digits, throws to the caller.
        /// Example: "5.10" joins to "510", giving major 5.
        /// </summary>
        public int GetMajorVersionNumber(string devVersion)
        {
            string versionstring = devVersion;

            if (versionstring.Contains("."))
            {
                string[] st = versionstring.Split('.');
                versionstring = st[0] + st[1];
            }

            int version_num = int.Parse(Regex.Match(versionstring, @"\d+").Value);

            return version_num / 100;
        }

        /// <summary>
        /// Same parsing as GetMajorVersionNumber, keeping the remainder: "5.10" gives 10 and "V607"
        /// gives 7.
        /// </summary>
        public int GetMinorVersionNumber(string devVersion)
        {
            string versionstring = devVersion;

            if (versionstring.Contains("."))
            {
                string[] st = versionstring.Split('.');
                versionstring = st[0] + st[1];
            }

            return int.Parse(Regex.Match(versionstring, @"\d+").Value) % 100;
        }

        /// <summary>
        /// True when the parsed number is below 100, i.e. the major is 0: "0.42" joins to 42 and
        /// qualifies, "5.10" does not. Parse failures are logged and return false.
        /// </summary>
        public bool IsVersionABootUpgradeFile(string devVersion)
        {
            bool bReturn = false;

            try
            {
                int iMajor = GetMajorVersionNumber(devVersion);
                int iMinor = GetMinorVersionNumber(devVersion);

                if (iMajor < 1)
                {
                    bReturn = true;
                }
            }
            catch (Exception)
            {
                LogManager.WriteMessage("Exception in IsVersionABootUpgradeFile\n");
                bReturn = false;
            }

            return bReturn;
        }
    }
}
