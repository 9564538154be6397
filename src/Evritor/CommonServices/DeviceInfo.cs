/*
 * Holds one networked device's identity, address, version and password state as bindable
 * properties. Most setters raise a change notification through NotificationObject so bound views
 * refresh, but FWNumeric, EnableHostNameFQDN, bPWSet and OPCServerShouldAlwaysUseIPAddress do not.
 * Read-only properties derive display text, an image URI and the network name to use from that
 * state, and FWNumeric's bit fields decide the boot-mode flag and the password prompt. The warning
 * methods choose register addresses from the Type string, create a EurombusOPCService and read
 * registers from the device at NetworkNameForEFMT, so Type and IP must be set first; each returns
 * false when the type has no registers or a read fails. UpdateDeviceTypeAndVersion must be called
 * after Type, FW and PWSet change to refresh the combined label.
 */
using System;
namespace Evritor.CommonServices
{
    public class DeviceInfo: NotificationObject
    {
        private string _ip = null;
        private string _fw = null;
        /// <summary>
        /// Packed firmware number. Its low 12 bits are read as the add-on version, and bits 8 to 15
        /// decide isDeviceFirmwareInBootUpgrade; it is 0 until set, which reads as boot mode.
        /// </summary>
        private int _fwNumeric = 0;
        private string _hostname = null;
        /// <summary>
        /// Chooses what NetworkNameForOPCServer returns; it is false by default, so the OPC side
        /// gets the host name unless this is turned on.
        /// </summary>
        private bool _bOPCServerShouldAlwaysUseIPAddress = false;
        /// <summary>
        /// Read by the HostName getter to add or strip a trailing dot; it is false by default, so
        /// names come back without the dot.
        /// </summary>
        private bool _bHostNameCanUseFQDN = false;
        private string _description = null;
        private string _serialnumber = null;
        private string _type = null;
        private string _hw = null;
        private string _ipPort = null;
        private string _slaveId = null;
        private string _vendorId = null;
        private string _hwTypeAndVersion = null;
        private string _pwset = null;
        /// <summary>
        /// Derived from _pwset by the PWSet setter; it stays false until PWSet is first assigned.
        /// </summary>
        private bool _bpwset = false;

        /// <summary>
        /// Compares in a fixed order (host name, then IP, then serial number) and stops at the
        /// first match, so two entries with the same IP but different serial numbers still count as
        /// one device. The host-name and serial tests need this object's value to be non-empty, so
        /// unset or empty names or serials on both sides never match by that value alone. Host
        /// names are compared through each object's HostName getter, so stored "ctl7" with FQDN on
        /// ("ctl7.") does not match stored "ctl7" with FQDN off ("ctl7").
        /// </summary>
        public bool IsEqual(DeviceInfo OtherDevice)
        {
            bool bTheSameDevice = false;


            if (OtherDevice.HostName == HostName && !String.IsNullOrEmpty(HostName)) 
            {
                // matched by host name
                bTheSameDevice = true;
            }
            else if (OtherDevice.IP == IP) 
            {

                // matched by other ip
                bTheSameDevice = true;

            }
            // matched by serial number no need to match both ip and hostname 
            else if (OtherDevice.SerialNumber == SerialNumber && !String.IsNullOrEmpty(SerialNumber)) 
            {
                bTheSameDevice = true;

            }
            else
            {
                bTheSameDevice = false;

            }

            return bTheSameDevice;
        }
        /// <summary>
        /// Always returns IP, whatever the host-name settings; every register read in this class
        /// addresses the device through this value. The empty setter discards assignments.
        /// </summary>
        public string NetworkNameForEFMT //ip address or host name what to return for EFMT
        {
            get
            {
                return IP;
            }
            set
            {
            }
        }
        /// <summary>
        /// Returns IP when OPCServerShouldAlwaysUseIPAddress is set, otherwise the normalised
        /// HostName; e.g. with the flag off, stored "ctl7" and EnableHostNameFQDN on, it returns
        /// "ctl7.".
        /// </summary>
        public string NetworkNameForOPCServer //ip address or host name what to return for OPC server
        {
            get
            {
                if (true == _bOPCServerShouldAlwaysUseIPAddress)
                {
                    return IP;
                }
                else
                {
                    return HostName;
                }
            }
            set
            {
            }
        }
        public bool OPCServerShouldAlwaysUseIPAddress
        {
            get { return _bOPCServerShouldAlwaysUseIPAddress; }
            set { _bOPCServerShouldAlwaysUseIPAddress = value; }
        }
        public string IP
        {
            get
            {
                return _ip;
            }

            set
            {
                _ip = value;
                Notify("IP");
            }

        }
        public string HostName
        {
            get
            {

                // The stored name is normalised on every read, not on write: with
                // EnableHostNameFQDN on, "ctl7" comes back as "ctl7."; with it off, "ctl7." comes
                // back as "ctl7". Names of length 0 or 1 skip both checks, so a lone "." is
                // returned unchanged, and a name never set comes back as null.
                if (EnableHostNameFQDN == true)
                {
                    string strFQDNDeviceHostname = _hostname;
                    if (strFQDNDeviceHostname != null && strFQDNDeviceHostname.Length > 1)
                    {
                        if (strFQDNDeviceHostname[strFQDNDeviceHostname.Length - 1] != '.')
                        {
                            strFQDNDeviceHostname += '.';
                        }
                    }
                    return strFQDNDeviceHostname;

                }
                else
                {
                    string strNoDotDeviceHostname = _hostname;
                    if (strNoDotDeviceHostname != null && strNoDotDeviceHostname.Length > 1)
                    {
                        if (strNoDotDeviceHostname[strNoDotDeviceHostname.Length - 1] == '.')
                        {
                            strNoDotDeviceHostname = strNoDotDeviceHostname.Substring(0, strNoDotDeviceHostname.Length - 1);
                        }
                    }
                    return strNoDotDeviceHostname;

                }

            }

            set
            {
                // Stores the raw text. EnableHostNameFQDN raises no notification, so flipping it
                // later changes what HostName returns without bound views being told.
                _hostname = value;
                Notify("HostName");
            }
        }
        public bool EnableHostNameFQDN
        {
            get
            {
                return _bHostNameCanUseFQDN;

            }

            set
            {
                _bHostNameCanUseFQDN = value;
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                Notify("Description");
            }
        }
        public string DisplayPasswordPasscodeText
        {
            get
            {
                string strDisplayText = "Enter Firmware Upgrade Passcode";

                // AddOnVersion is the low 12 bits of FWNumeric, so it ranges from 0 to 4095; e.g.
                // FWNumeric 0x00010600 gives 0x600 = 1536, which meets the threshold below, while
                // 0x000105FF gives 1535 and keeps the passcode prompt.
                int AddOnVersion = FWNumeric & 0x00000FFF;
                // The three types in this first test always get the comms config prompt. The two
                // groups of three below get it only from add-on version 1536 up, and any other or
                // null Type keeps the passcode prompt.
                if (Type == "EPC2000" || Type == "Mini8" || Type == "3500")
                {
                    strDisplayText = "Enter Comms Config Password";
                }
                else if (Type == "EPack" || Type == "EPack2PH" || Type == "EPack3PH")
                {
                    if (AddOnVersion >= 1536) // epack fw 0.0.6.0 and later
                    {
                        strDisplayText = "Enter Comms Config Password";

                    }

                }
                else if (Type == "EPackLite" || Type == "EPackLite2PH" || Type == "EPackLite3PH")
                {
                    if (AddOnVersion >= 1536) // ePackLite fw 0.0.6.0 and later
                    {
                        strDisplayText = "Enter Comms Config Password";

                    }

                }

                return strDisplayText;


            }
            set
            {
            }
        }
        public string SerialNumber
        {
            get
            {
                return _serialnumber;
            }
            set
            {
                _serialnumber = value;
                Notify("SerialNumber");
            }

        }
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                Notify("Type");
            }

        }
        public string FW
        {
            get
            {
                return _fw;
            }
            set
            {
                _fw = value;
                Notify("FW");
            }
        }
        public int FWNumeric
        {
            get
            {
                return _fwNumeric;
            }
            set
            {
                _fwNumeric = value;
            }
        }
        public bool isDeviceFirmwareInBootUpgrade
        {
            get
            {
                // Boot mode means bits 8 to 15 of FWNumeric are all zero: 0x00010600 & 0xFF00 =
                // 0x0600 gives false, while 0x00010005 gives 0 and so true, as does an unset
                // FWNumeric of 0.
                if ((FWNumeric & 0x0000FF00) == 0)
                {
                    return true;
                }
                return false;
            }
            set
            {

            }
        }
        public string HW
        {
            get
            {
                return _hw;
            }
            set
            {
                _hw = value;
                Notify("HW");
            }

        }
        public string IP_Port
        {
            get
            {
                return _ipPort;
            }
            set
            {
                _ipPort = value;
                Notify("IP_Port");
            }

        }
        public string VendorId
        {
            get
            {
                return _vendorId;
            }
            set
            {
                _vendorId = value;
                Notify("VendorId");
            }

        }

        public string SlaveId
        {
            get
            {
                return _slaveId;
            }
            set
            {
                _slaveId = value;
                Notify("SlaveId");
            }

        }


        public string DeviceTypeAndVersion
        {
            get
            {

                return _hwTypeAndVersion;
            }
            set
            {
                _hwTypeAndVersion = value;
                Notify("DeviceTypeAndVersion");
            }
        }
        public string PWSet
        {
            get
            {

                return _pwset;
            }
            set
            {
                _pwset = value;
                // Stores and notifies before deriving bPWSet, so PWSet listeners fire even when
                // the text then fails to parse.
                Notify("PWSet");
                // Non-numeric text such as "abc" throws FormatException, which is caught and
                // ignored, leaving bPWSet at its previous value.
                try
                {
                    // Empty text sets bPWSet true; otherwise a positive integer sets it true and
                    // zero or a negative number sets it false, e.g. "3" gives true and "0" gives
                    // false.
                    if (value.Length > 0)
                    {
                        if (Int32.Parse(value) > 0)
                        {
                            bPWSet = true;
                        }
                        else
                        {
                            bPWSet = false;
                        }
                    }
                    else
                    {
                        bPWSet = true;
                    }
                }
                catch (FormatException)
                {

                }

            }
        }
        /// <summary>
        /// Raises no notification; UpdateDeviceTypeAndVersion reads it to choose the label suffix.
        /// </summary>
        public bool bPWSet
        {
            get
            {

                return _bpwset;
            }
            set
            {
                _bpwset = value;
            }
        }
        public string DeviceImage
        {
            get
            {

                string strDevImageName = string.Empty;
                string strDevImagePath = string.Empty;
                // Maps each known Type to its image file name; any other or null Type leaves the
                // name empty, so the URI below then ends at the Images folder with no file.
                if (Type == "EPC2000")
                {
                    strDevImageName = "ImageEPC2000.png";
                }
                else if (Type == "Mini8")
                {
                    strDevImageName = "ImageMini8.png";
                }
                else if (Type == "3500")
                {
                    strDevImageName = "Image3500.png";
                }
                else if (Type == "EPack")
                {
                    strDevImageName = "ImageEPack.png";
                }
                else if (Type == "EPack2PH")
                {
                    strDevImageName = "ImageEPack2PH.png";
                }
                else if (Type == "EPack3PH")
                {
                    strDevImageName = "ImageEPack3PH.png";
                }
                else if (Type == "EPackLite")
                {
                    strDevImageName = "ImageEPackLite.png";
                }
                else if (Type == "EPackLite2PH")
                {
                    strDevImageName = "ImageEPackLite2PH.png";
                }
                else if (Type == "EPackLite3PH")
                {
                    strDevImageName = "ImageEPackLite3PH.png";
                }


                // Builds a WPF pack URI to an image compiled as a resource into the application
                // assembly, so no file path on disk is involved.
                strDevImagePath = ("pack://application:,,,/EvritorFirmwareManagementTool;component/ModelServices/Resources/Images/" + strDevImageName);


                return strDevImagePath;

            }
            set
            {
            }
        }

        public void UpdateDeviceTypeAndVersion()
        {
            // Sets DeviceTypeAndVersion, which notifies bound views; call it after Type, FW and
            // PWSet are set. E.g. Type "X", FW "1.2" and bPWSet false give
            // "X(1.2) - Comms Config Password Not Set", and bPWSet true gives "X(1.2)".
            if (bPWSet == true)
            {
                DeviceTypeAndVersion = Type + "(" + FW + ")";
            }
            else
            {
                DeviceTypeAndVersion = Type + "(" + FW + ")" + " - Comms Config Password Not Set";
            }

        }



        /// <summary>
        /// Only the three types given addresses in the first switch are checked; every other Type,
        /// including null and the one with an empty case, skips the reads and returns false. A
        /// warning needs both reads to succeed with non-negative values, register 3100 to read 2
        /// and register 3109 to read 2; e.g. 3100 = 2 with 3109 = 1 gives no warning.
        /// </summary>
        public bool DoesDeviceRequirePROFINETNetworkWarning()
        {
            // 3109 to check for pn or non pn , 3100 PN protocol option
            bool bPNNetworkWarning = false;
            int RegisterAddressToReadToCheckProfinetIO = 0;
            int RegisterAddressToReadToCheckPNProtocol = 0;
            switch (Type)
            {
                case "EPack": RegisterAddressToReadToCheckProfinetIO = 3109;
                    RegisterAddressToReadToCheckPNProtocol = 3100; 
                    break;

                case "EPack2PH":
                     RegisterAddressToReadToCheckProfinetIO = 3109;
                    RegisterAddressToReadToCheckPNProtocol = 3100;
                    break;

                case "EPack3PH":
                     RegisterAddressToReadToCheckProfinetIO = 3109;
                    RegisterAddressToReadToCheckPNProtocol = 3100;
                    break;

                case "EPC2000":
                    break;

            }

            if (RegisterAddressToReadToCheckProfinetIO > 0)
            {
                // A new EurombusOPCService is created on each call and not kept beyond it.
                EurombusOPCService RDEurombus = new EurombusOPCService();
                long lRegisterValueRead = -1;
                long lPNProtocolOption = -1;
                bool bReadProfinetIOResultStatus = RDEurombus.ReadValueDirectlyFromDevice(NetworkNameForEFMT, RegisterAddressToReadToCheckProfinetIO, out lRegisterValueRead);
                // The && short-circuits, so a failed first read skips the second and leaves
                // lPNProtocolOption at its initial -1.
                bool bReadPNProtocolOptionStatus = bReadProfinetIOResultStatus && RDEurombus.ReadValueDirectlyFromDevice(NetworkNameForEFMT, RegisterAddressToReadToCheckPNProtocol, out lPNProtocolOption);
                if (bReadProfinetIOResultStatus == true && bReadPNProtocolOptionStatus == true)
                {
                    // Both results start at -1; a read reported as successful that still leaves a
                    // negative value is treated as no warning.
                    if (lRegisterValueRead > -1 && lPNProtocolOption > -1)
                    {

                        switch (Type)
                        {
                            case "EPack":

                            case "EPack2PH":

                            case "EPack3PH":
                                // Only protocol option 2 leads on to the first register's value.
                                // Of that value only 2 warns, while 0, 1 and any other value do
                                // not.
                                if (lPNProtocolOption == 2)
                                {
                                    switch (lRegisterValueRead)
                                    {
                                        case 0: bPNNetworkWarning = false;
                                            break;
                                        case 1: bPNNetworkWarning = false;
                                            break;
                                        case 2: bPNNetworkWarning = true;
                                            break;
                                        default: bPNNetworkWarning = false;
                                            break;
                                    }
                                }
                                else
                                {
                                    bPNNetworkWarning = false;
                                }
                                break;

                            case "EPC2000":
                                if (lPNProtocolOption == 14 || lPNProtocolOption == 40) // 14 -PROFINET,  40 - PROFINET and EtherNet/IP
                                {
                                    bPNNetworkWarning = true;
                                }
                                else
                                {
                                    bPNNetworkWarning = false;
                                }

                                break;

                            default: bPNNetworkWarning = false;
                                break;
                        }


                    }
                    else
                    {
                        bPNNetworkWarning = false;
                    }


                }
                else
                {
                    bPNNetworkWarning = false;
                }

            }
            else
            {
                bPNNetworkWarning = false;
            }



            return bPNNetworkWarning;

        }

        /// <summary>
        /// Only the type given addresses in the last case of the first switch is checked. All five
        /// addresses must be non-zero, so every other or null Type returns false without reading.
        /// </summary>
        public bool IsDeviceConfiguredWithProfinetTemporaryDCPIPAddress()
        {

            bool bPNDCPAddressFallbackStatus = false;
            int RegisterAddressToReadToCheckActiveDCColdRestart = 0;
            int RegisterAddressToReadActiveAddressFallback = 0;
            int RegisterAddressIPAddress = 0;
            int RegisterAddressSubnetMask = 0;
            int RegisterAddressGateWay = 0;
            switch (Type)
            {
                case "EPack":
                    break;

                case "EPack2PH":
                    break;

                case "EPack3PH":
                    break;

                case "EPC2000":
                    RegisterAddressToReadToCheckActiveDCColdRestart = 12611;
                    RegisterAddressToReadActiveAddressFallback = 1252;
                    RegisterAddressIPAddress = 1253;
                    RegisterAddressSubnetMask = 1254;
                    RegisterAddressGateWay = 1255;
                    break;

            }


            if (RegisterAddressToReadToCheckActiveDCColdRestart > 0 && RegisterAddressToReadActiveAddressFallback > 0 && RegisterAddressIPAddress > 0 && RegisterAddressSubnetMask > 0 && RegisterAddressGateWay > 0)
            {
                EurombusOPCService RDEurombus = new EurombusOPCService();
                long lValueReadActiveDCColdRestart = -1;
                long lValueReadActiveAddressFallback = -1;
                long lValueReadIPAddress = -1;
                long lValueReadSubnetMask = -1;
                long lValueReadGateWay = -1;
                // Register 12611 is read first; only the values 14 or 40 lead on to the four
                // further reads, so any other value costs a single read.
                bool bReadActiveDCColdRestartStatus = RDEurombus.ReadValueDirectlyFromDevice(NetworkNameForEFMT, RegisterAddressToReadToCheckActiveDCColdRestart, out lValueReadActiveDCColdRestart);
                if (bReadActiveDCColdRestartStatus == true)
                {
                    switch (Type)
                    {
                        case "EPC2000":
                            if (lValueReadActiveDCColdRestart != 14 && lValueReadActiveDCColdRestart != 40) // 14, 40 - PROFINET and EtherNet/IP
                            {
                                bPNDCPAddressFallbackStatus = false;
                            }
                            else
                            {
                                // The four reads are chained with &&, so the first failure skips
                                // the rest and their values stay at -1.
                                bool bReadActiveAddressFallbackStatus = RDEurombus.ReadValueDirectlyFromDevice(NetworkNameForEFMT, RegisterAddressToReadActiveAddressFallback, out lValueReadActiveAddressFallback);
                                bool bReadIPAddressStatus = bReadActiveAddressFallbackStatus && RDEurombus.ReadValueDirectlyFromDevice(NetworkNameForEFMT, RegisterAddressIPAddress, out lValueReadIPAddress);
                                bool bReadSubnetMaskStatus = bReadIPAddressStatus && RDEurombus.ReadValueDirectlyFromDevice(NetworkNameForEFMT, RegisterAddressSubnetMask, out lValueReadSubnetMask);
                                bool bReadGateWayStatus = bReadSubnetMaskStatus && RDEurombus.ReadValueDirectlyFromDevice(NetworkNameForEFMT, RegisterAddressGateWay, out lValueReadGateWay);


                                if (bReadActiveAddressFallbackStatus == true && bReadIPAddressStatus == true && bReadSubnetMaskStatus == true && bReadGateWayStatus == true)
                                {
                                    // Every one of the four values must be exactly 0; any non-zero
                                    // value or any failed read leaves the result false.
                                    if (lValueReadActiveAddressFallback == 0 && lValueReadIPAddress == 0 && lValueReadSubnetMask == 0 && lValueReadGateWay == 0)
                                    {
                                        bPNDCPAddressFallbackStatus = true;
                                    }
                                }
                            }
                            break;
                    }

                }
                else
                {
                    bPNDCPAddressFallbackStatus = false;
                }


            }
            else
            {
                bPNDCPAddressFallbackStatus = false;
            }



            return bPNDCPAddressFallbackStatus;
        }
        public bool IsIPAddressSelfAssignedLinkLocal()
        {
            bool bSelfAssignedLinkLocal = false;
            if (IP.Length > 0)
            {

                try
                {
                    System.Net.IPAddress deviceIPAddress = System.Net.IPAddress.Parse(IP);
                    // Compares the two enum names as strings. InterNetwork is the IPv4 member of
                    // both AddressFamily and ProtocolFamily, so IPv6 addresses fail this test.
                    if (deviceIPAddress.AddressFamily.ToString() == System.Net.Sockets.ProtocolFamily.InterNetwork.ToString())
                    {
                        byte[] ipAddressBytes = deviceIPAddress.GetAddressBytes();
                        if (ipAddressBytes.Length == 4)
                        {

                            if (ipAddressBytes[0] == 169 && ipAddressBytes[1] == 254)
                            {
                                bSelfAssignedLinkLocal = true;
                            }
                        }


                    }
                }
                catch (Exception)
                {
                }

            }


            return bSelfAssignedLinkLocal;

        }
        public bool DoesDeviceRequireDHCPLinkLocalNetworkWarning()
        {
            // 3109 to check for pn or non pn
            bool bDHCPLinkLocalWarning = false;
            int RegisterAddressToReadToCheckProfinetIO = 0;

            switch (Type)
            {
                case "EPack":
                    RegisterAddressToReadToCheckProfinetIO = 3109;
                    break;

                case "EPack2PH":
                    RegisterAddressToReadToCheckProfinetIO = 3109;
                    break;

                case "EPack3PH":
                    RegisterAddressToReadToCheckProfinetIO = 3109;
                    break;

                case "EPC2000":
                    break;

            }

            if (RegisterAddressToReadToCheckProfinetIO > 0)
            {
                EurombusOPCService RDEurombus = new EurombusOPCService();
                long lValueReadRegisterProfinetIO = -1;
                bool bReadProfinetIOResultStatus = RDEurombus.ReadValueDirectlyFromDevice(NetworkNameForEFMT, RegisterAddressToReadToCheckProfinetIO, out lValueReadRegisterProfinetIO);

                if (bReadProfinetIOResultStatus == true)
                {
                    switch (Type)
                    {
                        case "EPack":

                        case "EPack2PH":

                        case "EPack3PH":
                            if (lValueReadRegisterProfinetIO == 1)
                            {
                                string strBytesResult = string.Empty;
                                int iBytesToRead = 2;
                                // Requests a count of 2; on success, the loop below treats the
                                // result text as comma-separated hexadecimal items.
                                if (RDEurombus.BlockReadMODBUSBytesDirectlyFromDevice(NetworkNameForEFMT, 255, 38996, iBytesToRead, out strBytesResult))
                                {
                                    
                                        // Parsing into string arrays
                                        string[] strarresult = strBytesResult.Split(',');

                                    int iIPAddress = 0;
                                    foreach (string strBytes in strarresult)
                                        {

                                          int BytesResult = Convert.ToInt32(strBytes, 16);
                                           // Each item is shifted in as a 16-bit word, first item
                                           // most significant: "A9FE,0103" gives 0xA9FE * 65536 +
                                           // 0x0103 = 0xA9FE0103. In the default unchecked context
                                           // that sum wraps to a negative int, but the uint mask
                                           // below widens both sides to long. The sign-extended
                                           // upper bits are then cleared, so 0xA9FE0000 =
                                           // 2851995648 still matches.
                                           iIPAddress = iIPAddress * 256 * 256 + BytesResult;


                                        }

                                    // d169.254.0.0 = 2851995648
                                    if ((iIPAddress & 0xFFFF0000) == 2851995648)
                                    {
                                        bDHCPLinkLocalWarning = true;
                                    }



                                }
                               

                            }
                            break;
                        default: bDHCPLinkLocalWarning = false;
                            break;
                    }

                }
                else
                {
                    bDHCPLinkLocalWarning = false;
                }

            }
            else
            {
                bDHCPLinkLocalWarning = false;
            }



            return bDHCPLinkLocalWarning;

        }

    }
}
