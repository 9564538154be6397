/*
 * Decides whether a firmware upgrade file, described by an IniFileAvailableUpgradeData, may be
 * written to a device described by a FirmwareUpgradeData, and explains each refusal.
 * IstheDeviceVersionandUPFFileCompatible is the entry point: it first requires equal device type
 * strings, then picks a product family from substrings of DeviceTypeID (and, for two families, the
 * low bits of VersionToUpgradeHex) and hands both version strings to that family's rule method.
 * Every rule method follows one pattern: a fresh UnPackAndVerifyUpgrades splits each version
 * string into major and minor numbers, and those are compared against fixed tables. Refusals are
 * written to LogManager and, through the WPF dispatcher, appended to the item's LogItems, while a
 * short reason is returned through a ref string.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Evritor.UpgradeUtility;
using System.IO.Ports;

namespace Evritor.CommonServices
{
    /// <summary>
    /// The compatibility rules keep no state in this class: only GetDeviceStatus reads or writes
    /// the two fields, so the rule methods can be called in any order and depend only on their
    /// arguments, with LogManager writes as their only side effect besides LogItems.
    /// </summary>
    public class EvritorDeviceUpgradeCompatibility
    {
        /// <summary>
        /// Client that GetDeviceStatus asks for a device's status by IP address.
        /// </summary>
        private HttpManager httpManager;

        /// <summary>
        /// Holds the result of the most recent GetDeviceStatus poll; it is null after a poll in
        /// which every attempt returned null.
        /// </summary>
        private DeviceStatus deviceStatus { get; set; }      
             

        #region Device and Upgrade File Compability Validation        

      

        /// <summary>
        /// Shared refusal path for the EPC2000, Mini8 and 3500 branches of
        /// IstheDeviceVersionandUPFFileCompatible when the family rule method returns false. The
        /// returned reason is the same whether or not logging is requested, so the caller always
        /// gets text to show; reportIssuesIntoLogFile only controls the log and LogItems side
        /// effects.
        /// </summary>
        private string ReportDeviceVersionMajorVersionIncompatibilityIssue(FirmwareUpgradeData item, IniFileAvailableUpgradeData iniFile, bool reportIssuesIntoLogFile)
        {
            // With logging off nothing is written to the log file or to LogItems; only the reason
            // string is produced.
            if (reportIssuesIntoLogFile)
            {
                // The log file receives the longer four-line explanation, while LogItems below
                // receives a shorter three-line version of it.
                LogManager.WriteMessage("Firmware download aborted");
                LogManager.WriteMessage("Major version upgrades are not allowed for device " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW);
                LogManager.WriteMessage("The selected firmware upgrade " + iniFile.DeviceType + " " + iniFile.DeviceVersion + " cannot be downloaded into this device.");
                LogManager.WriteMessage("Please select the correct firmware and try again");

                // Dispatcher.Invoke runs the appends synchronously on the application's dispatcher
                // thread and blocks until they finish, so LogItems is only changed on that thread
                // even when the check itself runs on a worker thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Each appended line ends with a newline, so successive refusals accumulate in
                    // LogItems as separate lines instead of replacing earlier text.
                    item.LogItems += "Major version upgrade not allowed for device " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW + "\n";
                    item.LogItems += "The selected firmware upgrade " + iniFile.DeviceType + " " + iniFile.DeviceVersion + " cannot be downloaded into this device.\n";
                    item.LogItems += "Please select the correct firmware and try again.\n";
                }));
            }

            return "Major version upgrade incompatible";
            
        }


        /// <summary>
        /// Returns true when the file may be downloaded to the device. IsBootUpgrade switches the
        /// EPack families to the boot-file rules, and bDeviceCurrentInUpgradeMode turns some
        /// otherwise accepted or redirected EPack cases into refusals. Every true result leaves the
        /// reason string empty and bUpgradeRequiresBootUpgrade false, because both are reset on
        /// entry and no accepting path sets them.
        /// </summary>
        public bool IstheDeviceVersionandUPFFileCompatible(FirmwareUpgradeData item, IniFileAvailableUpgradeData iniFile, bool IsBootUpgrade, 
                                                            bool bDeviceCurrentInUpgradeMode, ref string incompatibilitymessagestring, 
                                                            ref bool bUpgradeRequiresBootUpgrade, bool reportIssuesIntoLogFile)
        {
            // Both ref outputs are cleared first because the caller's variables may still hold the
            // results of an earlier check.
            incompatibilitymessagestring = "";
            // The flag is raised only on the EPack firmware path that moves a device from major 5
            // to major 6, so every other outcome leaves it false.
            bUpgradeRequiresBootUpgrade = false;
            //.........................       
            //EPack,EPack2PH,EPack3PH,EPackLite,EPackLite2PH,EPackLite3PH,EPC2000,Mini8,3500
            //EPack **                            : If Same type can upgrade
            //EPack2PH **                         : If Same type can upgrade
            //EPack3PH **                         : If Same type  can upgrade
            //EPackLite **                        : If Same type can upgrade
            //EPackLite2PH **                     : If Same type can upgrade                        
            //EPackLite3PH **                     : If Same type can upgrade
            //
            //Mini8 V1, V2, V3 or V4 to V5         : Upgrade is not allowed to V5
            //Mini8 V5 only V1, V2, V3 or V4       : Downgrade is not allowed
            //3500 V1, V2 or V3 to V4              : Upgrade is not allowed to V4
            //3500 V4 only V1, V2 or V3            : Downgrade is not allowed

            //START - EPack,EPack2PH,EPack3PH,EPackLite,EPackLite2PH,EPackLite3PH are same type
            if(item.DeviceInfo.Type != iniFile.DeviceType)
            {
                // The type comparison above is an ordinal, case-sensitive string comparison, so
                // any difference in spelling counts as a mismatch. Messages are emitted only for
                // items flagged SelectForUpgrade, but the refusal and its reason string apply to
                // every item.
                if (item.SelectForUpgrade == true)
                {
                    if (reportIssuesIntoLogFile)
                    {
                        LogManager.WriteMessage("Firmware download aborted");
                        LogManager.WriteMessage("Sorry - the selected firmware " + iniFile.DeviceVersion + " cannot be downloaded into this device.");
                        LogManager.WriteMessage("The firmware you have selected can only be downloaded to " + iniFile.DeviceType + " device.");
                        LogManager.WriteMessage("The device you are attempting to upgrade is " + item.DeviceInfo.Type + " of " + item.DeviceInfo.FW);
                        LogManager.WriteMessage("Please select the correct firmware and try again.");

                        // Only the short reason goes into LogItems here; the detailed explanation
                        // is kept in the log file.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            item.LogItems += "Incompatible device type\n";
                        }));
                    }
                }
                // Set outside the SelectForUpgrade test so that unselected items still carry a
                // reason for their rejection.
                incompatibilitymessagestring = "Incompatible device type";
                return false;
            }
            // Family routing uses substring tests on DeviceTypeID in a fixed order: EPC2000, then
            // Mini8, then 3500, then the EPack families. An ID that satisfies several tests is
            // handled by the first one, so reordering these blocks can change the result.
            if (IsEPC2000TypeProductFamily(item) == true)
            {
                // EPC2000 accepts any same-major file before consulting the cross-major table; for
                // example device major 7 to file major 7 passes here, even though
                // IstheEPC2000DeviceAndIniFileMajorVersionCompatible would refuse major 7 as
                // unsupported.
                if (IstheDeviceAndIniFileMajorVersionSame(item.DeviceInfo.FW, iniFile.DeviceVersion) == true)
                {
                    return true;
                }
                if (IstheEPC2000DeviceAndIniFileMajorVersionCompatible(item.DeviceInfo.FW, iniFile.DeviceVersion) == true)
                {
                    return true;
                }

                // The rule method may already have logged a specific reason; the helper adds the
                // generic explanation, the LogItems text and the returned reason.
                incompatibilitymessagestring = ReportDeviceVersionMajorVersionIncompatibilityIssue(item,iniFile, reportIssuesIntoLogFile);
                return false;

            }
            // Mini8 has no same-major shortcut, so even equal majors go through the minor-band
            // table; for example device 5 minor 18 to file 5 minor 22 is refused.
            if (IsMini8_MK2TypeProductFamily(item) == true)
            {
                if (IstheMini8DeviceAndIniFileMajorVersionCompatible(item.DeviceInfo.FW, iniFile.DeviceVersion) == true)
                {
                    return true;
                }

                incompatibilitymessagestring = ReportDeviceVersionMajorVersionIncompatibilityIssue(item, iniFile, reportIssuesIntoLogFile);
                return false;

            }

            // An item reaches this test only when the Mini8 test was false; like Mini8, a 3500
            // item is judged solely by its family table.
            if (Is3500_MK2TypeProductFamily(item) == true)
            {
                if (Isthe3500DeviceAndIniFileMajorVersionCompatible(item.DeviceInfo.FW, iniFile.DeviceVersion) == true)
                {
                    return true;
                }

                incompatibilitymessagestring = ReportDeviceVersionMajorVersionIncompatibilityIssue(item, iniFile, reportIssuesIntoLogFile);
                return false;

            }

            // Reached only when no earlier family branch claimed the item. The EPack and EPackLite
            // families share one path, which applies different rules to boot-upgrade and
            // firmware-upgrade selections.
            if (IsEPackTypeProductFamily(item) == true || IsEPackLiteTypeProductFamily(item) == true)
            {
                // Boot path: same-major files are accepted outright. A file recognised as a boot
                // file is accepted only when the device is not in upgrade mode, by falling through
                // to the final return true; any other file is refused.
                if (IsBootUpgrade == true)
                {
                    if (IstheDeviceAndIniFileMajorVersionSame(item.DeviceInfo.FW, iniFile.DeviceVersion) == true)
                    {
                        //Major version are same - no further validation required
                        return true;
                    }
                    else if (IstheEPackDeviceAndIniFileBootUpgradeCompatible(item.DeviceInfo.FW, iniFile.DeviceVersion) == true)
                    {
                        // In upgrade mode the boot file is refused, and the reason tells the user
                        // to restore the device's current firmware before a major change.
                        if (bDeviceCurrentInUpgradeMode == true)
                        {
                            if (reportIssuesIntoLogFile)
                            {
                                LogManager.WriteMessage("Firmware download aborted");
                                LogManager.WriteMessage("Sorry - the selected firmware " + iniFile.DeviceVersion + " cannot be downloaded into this device.");
                                LogManager.WriteMessage("Major version upgrades are not allowed for device while device is currently in Firmware Upgrade Mode.");
                                LogManager.WriteMessage("To successfully perform a major version upgrade, you first must restore " + item.DeviceInfo.FW);
                                LogManager.WriteMessage("Please select the correct firmware and try again");
                                LogManager.WriteMessage("**Error.Firmware download aborted**");
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    item.LogItems += "Major version upgrade not allowed for device\n";
                                    item.LogItems += "The device you are attempting to upgrade is " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW + "\n";
                                    item.LogItems += "Major version upgrades are not allowed for device while device is currently in Firmware Upgrade Mode.\n";
                                    item.LogItems += "To successfully perform a major version upgrade, you first must restore " + item.DeviceInfo.FW + ".\n";
                                    item.LogItems += "Please select the correct firmware and try again.\n";
                                }));
                            }
                            // Same reason text as the upgrade-mode refusal on the firmware path
                            // below, so the caller sees one message for both cases.
                            incompatibilitymessagestring = "Major version upgrade not allowed while in Firmware Upgrade Mode - restore firmware first";
                            return false;
                        }
                    }
                    else
                    {
                        // A different-major file that is not a recognised boot file is refused on
                        // the boot path, with a hint that a boot upgrade may be needed first.
                        if (reportIssuesIntoLogFile)
                        {
                            LogManager.WriteMessage("Boot Upgrade aborted");
                            LogManager.WriteMessage("Sorry - the selected firmware " + iniFile.DeviceVersion + " cannot be downloaded into this device.");
                            LogManager.WriteMessage("Major version upgrades are not allowed for device");
                            LogManager.WriteMessage("The device you are attempting to upgrade is " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW);
                            LogManager.WriteMessage("To successfully perform a major version upgrade, you may be required to perform a boot upgrade first.");
                            LogManager.WriteMessage("If you require a boot upgrade, please contact your local Evritor representative for further details.");
                            LogManager.WriteMessage("Please select the correct firmware and try again");
                            LogManager.WriteMessage("**Error.Firmware download aborted**");
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                item.LogItems += "Major version upgrade not allowed for device\n";
                                item.LogItems += "The device you are attempting to upgrade is " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW + "\n";
                                item.LogItems += "To successfully perform a major version upgrade, you may be required to perform a boot upgrade first.\n";
                                item.LogItems += "If you require a boot upgrade, please contact your local Evritor representative for further details.\n";
                            }));
                        }
                        incompatibilitymessagestring = "Major version upgrade not allowed";
                        return false;
                    }

                }
                else
                {
                    //EPack,EPack2PH,EPack3PH,EPackLite,EPackLite2PH,EPackLite3PH are under EPack based product family
                    //We need to use the first two numbers of the ODD Number to decide if Bot upgrade file or Firmware upgrade file selected
                    //e.g. attempt to select the correct Boot file for L1050i by selecting Firmware UPF file versus Boot UPF file 
                    //L1050i V5.04 DeviceID = EE080001.E1A203E8.
                    if (IstheDeviceAndIniFileMajorVersionSame(item.DeviceInfo.FW, iniFile.DeviceVersion) == false && IstheEPackDeviceAndIniFileMajorVersionCompatible(item.DeviceInfo.FW, iniFile.DeviceVersion) == false)
                    {
                        // Only reached when the majors differ and the move is not the accepted 2
                        // to 3 step. The tests run in order: a boot file (file major 0 with minor
                        // 60 to 69 on a major 5 or 6 device) is refused as the wrong kind of file,
                        // then a major 5 to 6 move is redirected to the boot upgrade, and every
                        // other cross-major move is refused.
                        if (IstheEPackDeviceAndIniFileBootUpgradeCompatible(item.DeviceInfo.FW, iniFile.DeviceVersion) == true)
                        {
                            if (reportIssuesIntoLogFile)
                            {
                                LogManager.WriteMessage("Firmware download aborted");
                                LogManager.WriteMessage("Sorry - the selected boot upgrade " + iniFile.DeviceVersion + " cannot be downloaded into this device.");
                                LogManager.WriteMessage("The device you are attempting to upgrade is " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW);
                                LogManager.WriteMessage("This is a Boot Upgrade file which must be installed using the Boot Upgrade option.");
                                LogManager.WriteMessage("To successfully perform a major version upgrade, you may be required to perform a boot upgrade first.");
                                LogManager.WriteMessage("If you require a boot upgrade, please contact your local Evritor representative for further details.");
                                LogManager.WriteMessage("Please select the correct firmware and try again");
                                LogManager.WriteMessage("**Error.Firmware download aborted**");
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    item.LogItems += "The device you are attempting to upgrade is " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW + "\n";
                                    item.LogItems += "A Boot Upgrade file has been selected, which cannot be installed using the normal firmware upgrade option\n";
                                    item.LogItems += "Boot Upgrade files must be installed using the Boot Upgrade option\n";
                                    item.LogItems += "If you require a boot upgrade, please contact your local Evritor representative for further details.\n";
                                }));
                            }
                            // The reason asks for a firmware file instead;
                            // bUpgradeRequiresBootUpgrade stays false on this path.
                            incompatibilitymessagestring = "Boot Upgrade selected - please select Firmware Upgrade file";
                            return false;
                        }
                        else if (IstheEPackDeviceAndIniFileMajorVersionCompatibleButRequiredBootUpgradeFirst(item, iniFile))
                        {
                            // A major 5 device with a major 6 file. In normal mode the caller is
                            // told, through bUpgradeRequiresBootUpgrade, to run the boot upgrade;
                            // in upgrade mode the move is refused outright.
                            if (bDeviceCurrentInUpgradeMode == false)
                            {
                                if (reportIssuesIntoLogFile)
                                {
                                    LogManager.WriteMessage("Firmware download aborted");
                                    LogManager.WriteMessage("Sorry - the selected firmware " + iniFile.DeviceVersion + " cannot be downloaded into this device.");
                                    LogManager.WriteMessage("Major version upgrades are not allowed for device");
                                    LogManager.WriteMessage("The device you are attempting to upgrade is " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW);
                                    LogManager.WriteMessage("To successfully perform a major version upgrade, you are required to perform a boot upgrade first.");
                                    LogManager.WriteMessage("If you require a boot upgrade, please contact your local Evritor representative for further details.");
                                    LogManager.WriteMessage("Please select the correct firmware and try again");
                                    LogManager.WriteMessage("**Error.Firmware download aborted**");
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        item.LogItems += "Major version upgrade not allowed for device\n";
                                        item.LogItems += "The device you are attempting to upgrade is " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW + "\n";
                                        item.LogItems += "Sorry - the selected firmware " + iniFile.DeviceVersion + " cannot be downloaded into this device.\n";
                                        item.LogItems += "To successfully perform a major version upgrade, you are required to perform a boot upgrade first.\n";
                                        item.LogItems += "If you require a boot upgrade, please contact your local Evritor representative for further details.\n";
                                    }));
                                }
                                incompatibilitymessagestring = "Major version upgrade - use *\"Boot Upgrade\"";
                                // The only place the flag is raised, and it comes with a false
                                // return, so a caller has to read it even when the check fails.
                                bUpgradeRequiresBootUpgrade = true;
                                return false;
                            }
                            else
                            {
                                // Upgrade mode blocks the redirect to a boot upgrade; the messages
                                // match the upgrade-mode refusal on the boot path.
                                if (reportIssuesIntoLogFile)
                                {
                                    LogManager.WriteMessage("Firmware download aborted");
                                    LogManager.WriteMessage("Sorry - the selected firmware " + iniFile.DeviceVersion + " cannot be downloaded into this device.");
                                    LogManager.WriteMessage("Major version upgrades are not allowed for device while device is currently in Firmware Upgrade Mode.");
                                    LogManager.WriteMessage("To successfully perform a major version upgrade, you first must restore " + item.DeviceInfo.FW);
                                    LogManager.WriteMessage("Please select the correct firmware and try again");
                                    LogManager.WriteMessage("**Error.Firmware download aborted**");
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        item.LogItems += "Major version upgrade not allowed for device\n";
                                        item.LogItems += "The device you are attempting to upgrade is " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW + "\n";
                                        item.LogItems += "Major version upgrades are not allowed for device while device is currently in Firmware Upgrade Mode.\n";
                                        item.LogItems += "To successfully perform a major version upgrade, you first must restore " + item.DeviceInfo.FW + ".\n";
                                        item.LogItems += "Please select the correct firmware and try again.\n";
                                    }));
                                }
                                incompatibilitymessagestring = "Major version upgrade not allowed while in Firmware Upgrade Mode - restore firmware first";
                                return false;
                            }

                        }
                        else
                        {
                            // Fallback for any cross-major move that none of the tests above
                            // recognise, for example device major 4 to file major 5.
                            if (reportIssuesIntoLogFile)
                            {
                                LogManager.WriteMessage("Firmware download aborted");
                                LogManager.WriteMessage("Sorry - the selected firmware " + iniFile.DeviceVersion + " cannot be downloaded into this device.");
                                LogManager.WriteMessage("Major version upgrades are not allowed for device");
                                LogManager.WriteMessage("The device you are attempting to upgrade is " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW);
                                LogManager.WriteMessage("To successfully perform a major version upgrade, you may be required to perform a boot upgrade first.");
                                LogManager.WriteMessage("If you require a boot upgrade, please contact your local Evritor representative for further details.");
                                LogManager.WriteMessage("Please select the correct firmware and try again");
                                LogManager.WriteMessage("**Error.Firmware download aborted**");
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    item.LogItems += "Major version upgrade not allowed for device\n";
                                    item.LogItems += "The device you are attempting to upgrade is " + item.DeviceInfo.Type + " " + item.DeviceInfo.FW + "\n";
                                    item.LogItems += "To successfully perform a major version upgrade, you may be required to perform a boot upgrade first.\n";
                                    item.LogItems += "If you require a boot upgrade, please contact your local Evritor representative for further details.\n";
                                }));
                            }
                            incompatibilitymessagestring = "Major version upgrade incompatible";
                            return false;
                        }
                    }
                }
            }
            else
            {
                // Reached when DeviceTypeID matches none of the family tests, including Mini8 or
                // 3500 IDs whose VersionToUpgradeHex low bits fall below the family threshold.
                // EPack paths that did not return above fall through past this block to the final
                // return true.
                incompatibilitymessagestring = "Unsupported Device";
                if (reportIssuesIntoLogFile)
                {
                    LogManager.WriteMessage("Device type is not supported");

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        item.LogItems += "Device is not supported.\n";
                    }));
                }

                return false;
            }
            //END - EPack,EPack2PH,EPack3PH,EPackLite,EPackLite2PH,EPackLite3PH are same type

            return true;

        }
        
        /// <summary>
        /// Pairs an EPackLite-family device ID with the file's DeviceType string: E1A1 needs
        /// exactly EPackLite, while E1B1 and E1C1 each accept two spellings of their type. The E1C1
        /// test follows the if/else-if chain as a separate statement, so it runs whenever the chain
        /// has not already returned true; every other combination gives false.
        /// </summary>
        private bool IsTheEPackLiteDeviceAndIniFileCompatible(FirmwareUpgradeData item, IniFileAvailableUpgradeData iniFile)
        {
            //EPack    E1A1 ==> EPack    Lite
            //EPack2PH E1B1 ==> EPack2PH Lite
            //EPack3PH E1C1 ==> EPack3PH Lite
            if (item.DeviceTypeID.Contains("E1A1") && iniFile.DeviceType == "EPackLite")
            {
                return true;
            }
            else if (item.DeviceTypeID.Contains("E1B1"))
            {
                if (iniFile.DeviceType == "EPackLite2PH" || iniFile.DeviceType == "EPack2PHLite")
                    return true;
            }
            if (item.DeviceTypeID.Contains("E1C1"))
            {
                if (iniFile.DeviceType == "EPackLite3PH" || iniFile.DeviceType == "EPack3PHLite")
                    return true;
            }
            return false;
        }       
       

        /// <summary>
        /// Compares only the major numbers that UnPackAndVerifyUpgrades.GetMajorVersionNumber
        /// extracts from the two strings, so any two versions with equal majors count as the same,
        /// whatever their minors.
        /// </summary>
        public bool IstheDeviceAndIniFileMajorVersionSame(string deviceversion, string inifileversion)
        {

            // A fresh UnPackAndVerifyUpgrades is built on each call, and the rule methods below do
            // the same, so none of them share parsing state.
            UnPackAndVerifyUpgrades GetUpgradeParm = new UnPackAndVerifyUpgrades();
            //Device version is v2.10 for example
            int deviceversionNumber = GetUpgradeParm.GetMajorVersionNumber(deviceversion);

            //UPF File version is v3.50 for example
            int UPFFileVersionNumber = GetUpgradeParm.GetMajorVersionNumber(inifileversion);

            if (deviceversionNumber == UPFFileVersionNumber)
            {
                return true;
            }
            return false;

        }
        
        /// <summary>
        /// Only the move from device major 2 to file major 3 is accepted. Equal majors also return
        /// false here; the shown caller tests them separately before calling this.
        /// </summary>
        public bool IstheEPackDeviceAndIniFileMajorVersionCompatible(string deviceversion, string inifileversion)
        {
            UnPackAndVerifyUpgrades GetUpgradeParm = new UnPackAndVerifyUpgrades();
            //Device version is v2.10 for example
            int deviceversionNumber = GetUpgradeParm.GetMajorVersionNumber(deviceversion);
            int minordeviceversionNumber = GetUpgradeParm.GetMinorVersionNumber(deviceversion);

            //UPF File version is v3.50 for example
            int UPFFileVersionNumber = GetUpgradeParm.GetMajorVersionNumber(inifileversion);
            int minorUPFFileVersionNumber = GetUpgradeParm.GetMinorVersionNumber(inifileversion);

            // For example device 2 to file 3 gives true, device 3 to file 2 gives false with a log
            // line, and device 2 to file 4 gives false without any log line.
            if (deviceversionNumber == 2 && UPFFileVersionNumber == 3)
            {
                return true;
            }
            else if (deviceversionNumber == 3 && UPFFileVersionNumber == 2)
            {
                LogManager.WriteMessage("Downgrade from Version v3.xx to v2.xx  is not allowed.");
                return false;
            }

            return false;

        }
        
        /// <summary>
        /// Recognises the EPack-family move from major 5 to major 6, which the caller treats as
        /// needing a boot upgrade first rather than a direct download. Items outside the EPack and
        /// EPackLite families always get false.
        /// </summary>
        public bool IstheEPackDeviceAndIniFileMajorVersionCompatibleButRequiredBootUpgradeFirst(FirmwareUpgradeData item, IniFileAvailableUpgradeData iniFile)
        {
            if (IsEPackTypeProductFamily(item) == true || IsEPackLiteTypeProductFamily(item) == true)
            {
                //Checking for E1  
                //item = EpackLite type Not EPack type then check further
                //e.g. E1XX0001.E803XXX --> Boot Upgrade v4.xx V5.04 --> Major Version upgrade V5.15
                string currentFW = item.DeviceInfo.FW;
                string deviceversionafterupgrade = iniFile.DeviceVersion;
                UnPackAndVerifyUpgrades GetUpgradeParm = new UnPackAndVerifyUpgrades();

                //Device version is v2.10 for example
                int deviceversionNumber = GetUpgradeParm.GetMajorVersionNumber(currentFW);
                int minordeviceversionNumber = GetUpgradeParm.GetMinorVersionNumber(currentFW);

                //UPF File version is v3.50 for example
                int UPFFileVersionNumber = GetUpgradeParm.GetMajorVersionNumber(deviceversionafterupgrade);
                int minorUPFFileVersionNumber = GetUpgradeParm.GetMinorVersionNumber(deviceversionafterupgrade);

                //currentfw 5 and UPF File 6 ==> Boot Upgrade
                if (deviceversionNumber == 5 && UPFFileVersionNumber == 6)
                {
                    // Only this exact pair qualifies; for example 5 to 7 or 4 to 6 gives false.
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Current device firmware version : deviceversion
        /// UPF File version that can be upgraded : inifileversion
        /// Example : Device firmware version is V5.31 : deviceversion
        ///           UPF File version V5.04 : inifileversion
        ///           
        ///  General logic is to check the upf file version use it for bootupgrade only
        /// </summary>
        /// <param name="deviceversion"></param>
        /// <param name="inifileversion"></param>
        /// <returns></returns>
        public bool IstheEPackDeviceAndIniFileBootUpgradeCompatible(string deviceversion, string inifileversion)
        {           
            // A boot file is recognised by its version alone: the file's major must be 0 and its
            // minor 60 to 69, and the device's current major must be 5 or 6. For example a major 6
            // device with a file of major 0 minor 64 gives true, while the same file on a major 4
            // device, or a file of major 0 minor 70, gives false.
            UnPackAndVerifyUpgrades GetUpgradeParm = new UnPackAndVerifyUpgrades();
            //Device version is v2.10 for example
                int deviceversionNumber = GetUpgradeParm.GetMajorVersionNumber(deviceversion);
                int minordeviceversionNumber = GetUpgradeParm.GetMinorVersionNumber(deviceversion);

                //UPF File version is v3.50 for example
                int UPFFileVersionNumber = GetUpgradeParm.GetMajorVersionNumber(inifileversion);
                int minorUPFFileVersionNumber = GetUpgradeParm.GetMinorVersionNumber(inifileversion);

                //currentfw = 5 boot = 4 upfminor = 6 ==> Boot Upgrade ==> Example 5.31 with bootversion 5.04
                //currentfw = 5 boot = 4 upfminor = 5 to  5.15 ==> Boot Upgrade  ==> Example 5.24 with bootversion 5.04
                

                //currentfw = 6 boot = 4 upfminor = 6 ==> Boot Upgrade
                if ((deviceversionNumber == 5 ) || (deviceversionNumber == 6))
                {
                    // Both minor bounds are inclusive, and the file-major test keeps an ordinary
                    // firmware file with a minor in the 60s, such as major 5 minor 62, from being
                    // taken for a boot file.
                    if ( (minorUPFFileVersionNumber >= 60) && (minorUPFFileVersionNumber <= 69) && (UPFFileVersionNumber == 0) )
                    {
                        return true;
                    }

                }

                return false;

        }

        /// <summary>
        /// Requirement to NOT down grade device from V5.04 and higher to any v5.02 or 5.00 firmware
        /// From v5.04+
        ///     L10501111 → L10501231 → BLOCK Upgrade to L10501034 (Not allowed leave the device on 5.04)
        ///     L10503333 → L10501231 → BLOCK Upgrade to L10501034 (Not allowed leave the device on 5.04)
        ///Date: 23-May-2012	
        /// </summary>
        /// <param name="deviceversion"></param>
        /// <param name="inifileversion"></param>
        /// <param name="bootVersion"></param>
        /// <returns></returns>
        public bool IstheEPackDeviceDowngradeAllowedForMajorVersionFive(string deviceversion, string inifileversion, string bootVersion)
        {
            //Last three bytes shows the full version number
            //e.g. 3530 is device current firmware
            string currentFWVersion = deviceversion.Substring(deviceversion.Length - 3);

            //e.g. 3530 is device boot firmware
            string bootFWVersion = bootVersion.Substring(bootVersion.Length - 3);

            //e.g. 3500 is firmware version after upgradation
            string UPFFileVersion = inifileversion.Substring(inifileversion.Length - 3);

            //From 5.04
            //L10501111 → L10501231 → BLOCK Upgrade to L10501034
            //L10503333 → L10501231 → BLOCK Upgrade to L10501034
            //
            int iCurrentVersion = int.Parse(currentFWVersion);
            // The last three characters of each string are parsed as decimal integers, so every
            // argument, deviceversion included, must be at least three characters long and end in
            // digits: Substring throws ArgumentOutOfRangeException on a shorter string and
            // int.Parse throws FormatException on non-digits.
            int iBootVersion = int.Parse(bootFWVersion);
            int iUPFVersion = int.Parse(UPFFileVersion);

            // Only the boot and file values decide the result: a boot suffix of 504 or more blocks
            // files whose suffix is exactly 500 or 502. For example boot 504 with file 502 gives
            // false, boot 503 with file 500 gives true, and boot 530 with file 501 gives true.
            if (iBootVersion >= 504)
            {
                if (iUPFVersion == 500 || iUPFVersion == 502)
                {
                    LogManager.WriteMessage("Downgrade from V5.04 to V5.00 or V5.02 is not allowed  if Boot version is V5.04 or higher");
                    return false;
                }

            }

            // Every other combination is allowed, including a file suffix below 500 on a device
            // with boot suffix 504 or more.
            return true;

        }

        /// <summary>
        /// Two device firmware version :  deviceversion and inifileversion
        /// </summary>
        /// <param name="deviceversion"></param>
        /// <param name="inifileversion"></param>
        /// <returns></returns>
        public bool IstheEPC2000DeviceAndIniFileMajorVersionCompatible(string deviceversion, string inifileversion)
        {
            // Majors 2, 3 and 4 form one group whose members can move freely among themselves,
            // while major 5 can only stay at 5; crossing between the two groups in either
            // direction is refused with a log line. For example device 3 to file 4 gives true, 4
            // to 5 false, 5 to 2 false and 5 to 5 true.
            UnPackAndVerifyUpgrades GetUpgradeParm = new UnPackAndVerifyUpgrades();
            //Device version is v2.xx for example
            int deviceversionNumber = GetUpgradeParm.GetMajorVersionNumber(deviceversion);
            int minordeviceversionNumber = GetUpgradeParm.GetMinorVersionNumber(deviceversion);

            //UPF File version is v3.xx for example
            int UPFFileVersionNumber = GetUpgradeParm.GetMajorVersionNumber(inifileversion);
            int minorUPFFileVersionNumber = GetUpgradeParm.GetMinorVersionNumber(inifileversion);

            if (deviceversionNumber == 2 || deviceversionNumber == 3 || deviceversionNumber == 4)
            {
                if(UPFFileVersionNumber == 2 || UPFFileVersionNumber == 3 || UPFFileVersionNumber == 4)
                {
                   //V2 to V2, V3 and V4
                   //V3 to V2, V3 and V4
                   //V4 to V2, V3 and V4
                   return true;
                }
                if (UPFFileVersionNumber == 5)
                {
                    LogManager.WriteMessage("Upgrade from any V2, V3 or V4 to V5 is not allowed.");
                    return false;
                }
            }
            else if (deviceversionNumber == 5)
            {
                if (UPFFileVersionNumber == 2 || UPFFileVersionNumber == 3 || UPFFileVersionNumber == 4)
                {
                    LogManager.WriteMessage("Downgrade from V5 to any V2, V3 or V4 is not allowed.");
                    return false;
                }
                else if (UPFFileVersionNumber == 5)
                {
                    //V5 to V5
                    return true;
                }
            }
            else
            {
                // Device majors outside 2 to 5, such as 1 or 6, are refused as unsupported
                // whatever the file.
                LogManager.WriteMessage("Unsupported EPC2000 firmware version.");
                return false;
            }
           
            // Reached only for a device major of 2 to 5 whose file major lies outside 2 to 5, for
            // example device 4 to file 6; the refusal writes no log line.
            return false;


        }

        /// <summary>
        ///Date: 24-Aug-2021
        /// Mini8 V1, V2, V3 or V4 to V5          : Upgrade is not allowed to V5
        /// Mini8 V5 only V1, V2, V3 or V4        : Downgrade is not allowed 
        /// Two device firmware version :  deviceversion and inifileversion         
        /// </summary>
        /// <param name="deviceversion"></param>
        /// <param name="inifileversion"></param>
        /// <returns></returns>
        public bool IstheMini8DeviceAndIniFileMajorVersionCompatible(string deviceversion, string inifileversion)
        {
            // Decides Mini8 moves from the major and minor numbers of both strings. Device majors
            // 1 to 4 are refused whatever the file. A major 5 device falls into one of the minor
            // bands 0 to 19, 20 to 24 and 25 to 29 and may only move within its own band, while a
            // move to major 6 needs a device minor of 25 or more. A major 6 device may move to
            // major 6, or to major 5 with minor 25 or more.
            UnPackAndVerifyUpgrades GetUpgradeParm = new UnPackAndVerifyUpgrades();
            //Device version is v2.xx for example
            int deviceversionNumber = GetUpgradeParm.GetMajorVersionNumber(deviceversion);
            int minordeviceversionNumber = GetUpgradeParm.GetMinorVersionNumber(deviceversion);

            //UPF File version is v3.xx for example
            int UPFFileVersionNumber = GetUpgradeParm.GetMajorVersionNumber(inifileversion);
            int minorUPFFileVersionNumber = GetUpgradeParm.GetMinorVersionNumber(inifileversion);

            // The outer switch is on the device's major and the inner switches on the file's
            // major; every path returns, and stacked case labels share one body.
            switch (deviceversionNumber)
            {
                //deviceversionNumber < 5 
                case 1:
                case 2:
                case 3:
                case 4:
                    // Device majors 1 to 4 are refused here without looking at the file version,
                    // so even a move within the same major, for example 3 to 3, returns false.
                    LogManager.WriteMessage("Upgrade from any Mini8 V1, V2, V3 or V4 to Mini8 V5 is not allowed.");
                    return false;
                
                //deviceversionNumber == 5 
                case 5:
                    switch (UPFFileVersionNumber)
                    {                        
                        // A major 5 device may not move to file majors 1 to 4, for example 5 to 4.
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            LogManager.WriteMessage("Downgrade from Mini8 V5 to any Mini8 V1, V2, V3 or V4 is not allowed.");
                            return false;
                        case 5:
                            // Band 0 to 19 accepts only files with a minor below 20; for example
                            // device minor 12 to file minor 19 gives true and to file minor 20
                            // gives false.
                            if (minordeviceversionNumber < 20)
                            {
                                if(minorUPFFileVersionNumber < 20)
                                {
                                    return true;
                                }
                                else
                                {
                                    LogManager.WriteMessage("Upgrading from Mini8 " + deviceversion + " to Mini8 versions later than V5.19 is not allowed.");
                                    return false;
                                }

                            }
                            else if (minordeviceversionNumber >= 20 && minordeviceversionNumber <= 24)
                            {
                                // Band 20 to 24 needs a file minor inside 20 to 24, both limits
                                // inclusive; for example device minor 22 to file minor 24 gives
                                // true, while file minor 19 or 25 gives false.
                                if(minorUPFFileVersionNumber < 20)
                                {
                                    LogManager.WriteMessage("Downgrade from Mini8 " + deviceversion + " to Mini8 versions earlier than V5.20 is not allowed.");
                                    return false;
                                }
                                if (minorUPFFileVersionNumber > 24)
                                {
                                    LogManager.WriteMessage("Downgrade from Mini8 " + deviceversion + " to Mini8 versions later than V5.24 is not allowed.");
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                            else if (minordeviceversionNumber >= 25 && minordeviceversionNumber <= 29)
                            {
                                // Band 25 to 29 works the same way with limits 25 and 29; for
                                // example device minor 27 to file minor 25 gives true and to file
                                // minor 30 gives false.
                                if(minorUPFFileVersionNumber < 25)
                                {
                                    LogManager.WriteMessage("Downgrade from Mini8 V5.25 or later to Mini8 V5.24 or earlier not allowed.");
                                    return false;
                                }
                                if (minorUPFFileVersionNumber > 29)
                                {
                                    LogManager.WriteMessage("Downgrade from Mini8 " + deviceversion + " to Mini8 versions later than V5.29 is not allowed.");
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }

                            }
                            else
                            {
                                // A device minor of 30 or more matches no band, so a move to
                                // another major 5 file is refused as unsupported.
                                LogManager.WriteMessage("Unsupported Mini8 " + deviceversion + " to " + inifileversion);
                                return false;
                            }
                        case 6:
                            // A move to major 6 needs a device minor of at least 25, whatever the
                            // file's minor; for example device minor 24 gives false, and 25 or 31
                            // gives true.
                            if(minordeviceversionNumber < 25)
                            {
                                LogManager.WriteMessage("Upgrading from Mini8 " + deviceversion + " to Mini8 versions V6 is not allowed.");
                                return false;
                            }
                            else
                            {
                                return true;//Allowed
                            }
                        // File majors outside 1 to 6, such as 0 or 7, are refused from a major 5
                        // device.
                        default:
                            LogManager.WriteMessage("Unsupported Mini8 firmware version.");
                            return false;
                    }

                case 6:
                    //+---------------+---------------+
	                //| Downgrading to| Allowed	    |
	                //+---------------+---------------+
	                //| V1.xx         | Not allowed	|
	                //| V2.xx	        | Not allowed	|
	                //| V3.xx	        | Not allowed	|
	                //| V4.xx	        | Not allowed	|
	                //| V5.00–5.24	| Not allowed	|
	                //| V5.25			| Any version	|
	                //| V6.xx	        | Any version	|
	                //+---------------+---------------+
                    switch (UPFFileVersionNumber)
                    {
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            LogManager.WriteMessage("Downgrade from Mini8 V6 to any Mini8 V1, V2, V3 or V4 is not allowed.");
                            return false;
                        case 5:
                            // A major 6 device accepts a major 5 file only from minor 25 up,
                            // matching the table above; for example file minor 24 gives false and
                            // file minor 25 gives true.
                            if (minorUPFFileVersionNumber < 25)
                            {
                                LogManager.WriteMessage("Downgrade from Mini8 " + deviceversion + " to Mini8 versions earlier than V5.25 is not allowed.");
                                return false;
                            }
                            else
                            {
                                return true;//Allowed
                            }
                        case 6:
                            // Any major 6 file is accepted from a major 6 device, whatever either
                            // minor is.
                            return true;//Allowed
                        default:
                            LogManager.WriteMessage("Unsupported Mini8 firmware version.");
                            return false;
                    }

                // Any device major other than 1 to 6 is refused as unsupported.
                default:
                    LogManager.WriteMessage("Unsupported Mini8 firmware version.");
                    return false;
            }

        }

        /// <summary>
        /// Date: 24-Aug-2021
        ///  Upgradeable devices and upgrade files
	       //3500 V1, V2 or V3 to V4              : Upgrade is not allowed to V4
           //3500 V4 only V1, V2 or V3            : Downgrade is not allowed
        ///
        /// Two device firmware version :  deviceversion and inifileversion
        /// 
        /// </summary>
        /// <param name="deviceversion"></param>
        /// <param name="inifileversion"></param>
        /// <returns></returns>
        public bool Isthe3500DeviceAndIniFileMajorVersionCompatible(string deviceversion, string inifileversion)
        {
            
            // Device majors 1 to 3 are refused whatever the file, while majors 4 and 5 may move
            // between 4 and 5 in either direction but not down to 1, 2 or 3. For example device 4
            // to file 5 gives true, 5 to 4 true, and 4 to 2 false.
            UnPackAndVerifyUpgrades GetUpgradeParm = new UnPackAndVerifyUpgrades();
            //Device version is v2.xx for example
            int deviceversionNumber = GetUpgradeParm.GetMajorVersionNumber(deviceversion);
            int minordeviceversionNumber = GetUpgradeParm.GetMinorVersionNumber(deviceversion);

            //UPF File version is v3.xx for example
            int UPFFileVersionNumber = GetUpgradeParm.GetMajorVersionNumber(inifileversion);
            int minorUPFFileVersionNumber = GetUpgradeParm.GetMinorVersionNumber(inifileversion);

            if (deviceversionNumber == 1 || deviceversionNumber == 2 || deviceversionNumber == 3)
            {
                LogManager.WriteMessage("Upgrade from any 3500 V1, V2 or V3 to 3500 V4 is not allowed.");
                return false;
            }
            else if (deviceversionNumber == 4 || deviceversionNumber == 5)
            {
                if (UPFFileVersionNumber == 1 || UPFFileVersionNumber == 2 || UPFFileVersionNumber == 3)
                {
                    LogManager.WriteMessage("Downgrade from 3500 V4 to any 3500 V1, V2 or V3 is not allowed.");
                    return false;
                }
                else if (UPFFileVersionNumber == 4 || UPFFileVersionNumber == 5)
                {
                    //V4 or V5 to V4 or V5
                    return true;
                }
            }
            else
            {
                // Device majors 0 or 6 and above are refused as unsupported.
                LogManager.WriteMessage("Unsupported 3500 firmware version.");
                return false;
            }
            // Reached for a device major of 4 or 5 whose file major is outside 1 to 5, for example
            // 6; the refusal is logged as unsupported.
            LogManager.WriteMessage("Unsupported 3500 firmware version.");
            return false;



        }

        #endregion


        #region - Device Identification Logic -

        //Device Identification done by ID
        public bool IsEPackTypeProductFamily(FirmwareUpgradeData item)
        {
            //EPack **                            : If Same type can upgrade
            //EPack2PH **                         : If Same type can upgrade
            //EPack3PH **                         : If Same type  can upgrade

            if (item.DeviceTypeID.Contains("E1A0"))
            {
                // Each family test is an ordinal, case-sensitive substring search anywhere in
                // DeviceTypeID, not a prefix match, and six codes qualify for this family; a null
                // DeviceTypeID would make the call throw NullReferenceException.
                return true;
            }

            if (item.DeviceTypeID.Contains("E1B0"))
            {
                return true;
            }

            if (item.DeviceTypeID.Contains("E1C0"))
            {
                return true;
            }

            if (item.DeviceTypeID.Contains("E1A2"))
            {
                return true;
            }

            if (item.DeviceTypeID.Contains("E1B2"))
            {
                return true;
            }

            if (item.DeviceTypeID.Contains("E1C2"))
            {
                return true;
            }
            // An ID without one of the six codes, including one holding only a Lite code, is not
            // in this family.
            return false;
        }

        //Device Identification done by ID
        public bool IsEPackLiteTypeProductFamily(FirmwareUpgradeData item)
        {
            //EPackLite **                        : If Same type can upgrade
            //EPackLite2PH **                     : If Same type can upgrade                        
            //EPackLite3PH **                     : If Same type can upgrade

            if (item.DeviceTypeID.Contains("E1A1"))
            {
                // The three Lite codes differ from the first three EPack codes only in their
                // fourth character; IstheDeviceVersionandUPFFileCompatible sends both families
                // down the same path.
                return true;
            }

            if (item.DeviceTypeID.Contains("E1B1"))
            {
                return true;
            }

            if (item.DeviceTypeID.Contains("E1C1"))
            {
                return true;
            }
            return false;
        }

        //Device Identification done by ID
        public bool IsEPC2000TypeProductFamily(FirmwareUpgradeData item)
        {
            // A single code identifies this family, and no version test is applied, unlike the
            // Mini8 and 3500 checks.
            if (item.DeviceTypeID.Contains("E930"))
            {
                return true;
            }
            return false;
        }

        //Device Identification done by ID
        public bool IsMini8_MK2TypeProductFamily(FirmwareUpgradeData item)
        {
            //EFh.EId Family mapping
            //EE800..     ==> Mini8     3500+     Device ID.Also, applies to Unit 1,  EE80.....
            //
            //Mini8 - MK2 v5.x = 0500 version
            //..........
            // EE800.....0500.E800070B

            if (item.DeviceTypeID.Contains("E800"))
            {
                // Besides the E800 code, the item's VersionToUpgradeHex must have low 12 bits,
                // kept by the 0xFFF mask, of at least 0x500. For example 0x0507 keeps 0x507 and
                // gives true, 0x0499 gives false, and 0x1400 keeps 0x400 and gives false because
                // the higher bits are dropped.
                int LastTwoBytes = item.VersionToUpgradeHex & 0x00000FFF;

                if (LastTwoBytes >= 0x500)
                {
                    return true;
                }
            }
            return false;
        }

        //Device Identification done by ID
        public bool Is3500_MK2TypeProductFamily(FirmwareUpgradeData item)
        {
            //EE4400..     ==> 3500       3500+     
            //EE4800..     ==> 3500       3500+ 

            //3500 Mk2 v3+ -  0400
            //3500 rack version = 0400
            //        EE4400.....0400.E44707DD
            //        EE4400.....0400.E44807DD
            if (item.DeviceTypeID.Contains("E440") || item.DeviceTypeID.Contains("E480"))
            {
                // Same masking as the Mini8 test but with a threshold of 0x400, and either of two
                // codes qualifies; for example 0x0400 gives true, 0x03FF false, and 0x2401 keeps
                // 0x401 and gives true.
                int LastTwoBytes = item.VersionToUpgradeHex & 0x00000FFF;

                if (LastTwoBytes >= 0x400)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Maps a device ID to a type name by the first code found, tested in the order written, so
        /// an ID holding two codes gets the earlier one's name; both 3500 codes map to one name. An
        /// ID containing none of the listed codes, including the E1A2, E1B2 and E1C2 codes that
        /// IsEPackTypeProductFamily accepts, returns an empty string.
        /// </summary>
        public string GetDeviceNameFromDeviceID(string deviceId)
        {
            string deviceName = "";

            // E1 Family map to EPack, EPackLite, EPackLite2PH etc
            // E9 Family map to EPC2000
            // E8 Family map to Mini8
            // E4 Family map to 3500
            //EPack/EPack2PH/EPack3PH/EPackLite/EPackLite2PH/EPackLite3PH - Can have boot upgrade - need to support reverting back
	        //if device is installed EPackBoot upgrade then it can also have EPackLite firmware upgrade.
            //e.g. E1A00001.E8030001 EPack can be installed EPackLite/EPackLite/EPack2PH/EPack3PH
            //     E1A00001.E8030002 EPackLite can be installed...
            
	          if (deviceId.Contains("E1A0")) {
				deviceName = "EPack";
	          }
	          else if (deviceId.Contains("E1B0")){
				deviceName = "EPack2PH";
	          }
	          else if (deviceId.Contains("E1C0")){
				deviceName = "EPack3PH";
	          }
	          else if (deviceId.Contains("E1A1")){
				deviceName = "EPackLite";
	          }
	          else if (deviceId.Contains("E1B1")){
				deviceName = "EPackLite2PH";
	          }
	          else if (deviceId.Contains("E1C1")){
				deviceName = "EPackLite3PH";
	          }			  
	          else if (deviceId.Contains("E930")){
				deviceName = "EPC2000";
	          }
	          else if (deviceId.Contains("E800")){
				deviceName = "Mini8";
	          }
	          else if (deviceId.Contains("E440")){
				deviceName = "3500";
	          }
	          else if (deviceId.Contains("E480")){
				deviceName = "3500";
	          }
	          return deviceName;
        }

        #endregion

        /// <summary>
        /// This method gets the device status
        /// </summary>
        /// <param name="ipAddress"></param>
        private bool GetDeviceStatus(string ipAddress)
        {
            // Polls the device up to three times back to back, with no delay between attempts, and
            // stops at the first non-null status. Returns true if any attempt succeeded; the
            // status itself is left in deviceStatus.
            bool status = false;
            for (int i = 0; i < 3; i++)
            {

                deviceStatus = httpManager.GetDeviceStatus(ipAddress);
                // The is null pattern test ignores any overloaded == operator on DeviceStatus.
                if (!(deviceStatus is null))
                {
                    status = true;
                    break;
                }

            }
            // After three null results deviceStatus is null and false is returned.
            return status;
        }
    }
}
