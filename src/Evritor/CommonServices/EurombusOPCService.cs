using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Evritor.CommonServices
{
    public class EurombusOPCService
    {
        private EurombusOPCManagerLib.EurombusOPCManager eurombusOPCManager;
        private HttpManager httpManager;
        private UnPackAndVerifyUpgrades unPackandVerifyUpgrades;

        private string _ipAddress;
        private string _hostName;
        private string _serialNo;
        private string _passCode;
        private string _extractPath;
        private string _deviceType;
        private string _isIdmInstalled;
        private string _opcPath;
        private string _opcroot;
        private string _opcPort;

        //hold the clone file save location to avoid performance hit
        private string _cloneFile;

        private UpgradeOptions upgradeOptions { get; set; }
        private DeviceStatus deviceStatus { get; set; }


        public event EurombusOPCOnLogUpdateEventHandler EurombusOPCOnLogUpdateEvent; //Event defined for updating the log

        private string sourceFilename = null;

        public EurombusOPCService()
        {
            eurombusOPCManager = new EurombusOPCManagerLib.EurombusOPCManager();
            httpManager = new HttpManager();
            unPackandVerifyUpgrades = new UnPackAndVerifyUpgrades();
            eurombusOPCManager.EurombusOPCOnLogUpdate += OnLogUpdateEurombusOPCserver;
        }

        //Call this to get (maybe abstracted) network identity for the device
        protected string GetDeviceNetworkIdentity()
        {
            return _hostName;
        }

        private EurombusOPCManagerLib.EFMT_DEVICE_TYPE_FAMILY_ENUM GetEFMTDeviceTypeFamily(FirmwareUpgradeData item)
        {
            EurombusOPCManagerLib.EFMT_DEVICE_TYPE_FAMILY_ENUM efmt_deviceTypeFamily = EurombusOPCManagerLib.EFMT_DEVICE_TYPE_FAMILY_ENUM.EFMT_DEVICE_TYPE_UNKNOWN;

            int iNumericFWVersion = item.DeviceInfo.FWNumeric;
            //Might not have obtained SDI data from the device - so use the original number in this case
            if (iNumericFWVersion == 0)
                iNumericFWVersion = item.VersionToUpgradeHex;

            //determine what device the UPF file is for - note the major version is in the lsn nibble
            if (item.DeviceInfo.Type == "EPC2000")
                efmt_deviceTypeFamily = EurombusOPCManagerLib.EFMT_DEVICE_TYPE_FAMILY_ENUM.EFMT_DEVICE_TYPE_EPC2000;
            else if (item.DeviceInfo.Type == "Mini8")
                efmt_deviceTypeFamily = EurombusOPCManagerLib.EFMT_DEVICE_TYPE_FAMILY_ENUM.EFMT_DEVICE_TYPE_MINI8;
            else if (item.DeviceInfo.Type == "3500")
                efmt_deviceTypeFamily = EurombusOPCManagerLib.EFMT_DEVICE_TYPE_FAMILY_ENUM.EFMT_DEVICE_TYPE_3500;
            else if ((item.DeviceInfo.Type == "EPack") ||
                            (item.DeviceInfo.Type == "EPack2PH") ||
                            (item.DeviceInfo.Type == "EPack3PH"))
            {
                if ((iNumericFWVersion & 0x0FFF) >= 0x600)
                    efmt_deviceTypeFamily = EurombusOPCManagerLib.EFMT_DEVICE_TYPE_FAMILY_ENUM.EFMT_DEVICE_TYPE_EPACK_V6;
                else
                    efmt_deviceTypeFamily = EurombusOPCManagerLib.EFMT_DEVICE_TYPE_FAMILY_ENUM.EFMT_DEVICE_TYPE_EPACK_V5;
            }
            else if ((item.DeviceInfo.Type == "EPackLite") ||
                        (item.DeviceInfo.Type == "EPackLite2PH") ||
                        (item.DeviceInfo.Type == "EPackLite3PH"))
            {
                if ((iNumericFWVersion & 0x0FFF) >= 0x600)
                    efmt_deviceTypeFamily = EurombusOPCManagerLib.EFMT_DEVICE_TYPE_FAMILY_ENUM.EFMT_DEVICE_TYPE_EPACKLITE_V6;
                else
                    efmt_deviceTypeFamily = EurombusOPCManagerLib.EFMT_DEVICE_TYPE_FAMILY_ENUM.EFMT_DEVICE_TYPE_EPACKLITE_V5;
            }
            else //not recognised so log
            {
                Console.WriteLine("GetEFMTDeviceTypeFamily: Unrecognised device type " + item.DeviceInfo.Type);
                Evritor.UpgradeUtility.LogManager.WriteMessage("GetEFMTDeviceTypeFamily: Unrecognised device type " + item.DeviceInfo.Type);
            }

            return efmt_deviceTypeFamily;
        }

        private void InitializeLocalVariables(FirmwareUpgradeData firmwareUpgradeDeviceInfo)
        {
            _hostName = firmwareUpgradeDeviceInfo.DeviceInfo.HostName;
            _serialNo = firmwareUpgradeDeviceInfo.DeviceInfo.SerialNumber;
            _passCode = firmwareUpgradeDeviceInfo.PassCode;
            _ipAddress = firmwareUpgradeDeviceInfo.DeviceInfo.IP;
            _deviceType = firmwareUpgradeDeviceInfo.DeviceInfo.Type;
        }

        public void LoadEurombusOPCServer()
        {
            try
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Loading the Eurombus  OPC Server");
                try
                {
                    eurombusOPCManager.UnLoadOPCServer();
                }
                catch(Exception)
                {
                }
                eurombusOPCManager.LoadOPCServer();
            }
            catch (Exception ex)
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Error in  while Loading the OPC Server");
            }
        }

        public bool UnLoadOPCServer()
        {
            bool result = false;
            try
            {
                eurombusOPCManager.UnLoadOPCServer();
                result = true;
            }
            catch (Exception e) 
            {
                Console.WriteLine(e.Message);
                result = false;
            }

            return result;
        }

        private void OnLogUpdateEurombusOPCserver(string Description)
        {
            try
            {
                if (EurombusOPCOnLogUpdateEvent != null)
                {
                    EurombusOPCOnLogUpdateEvent(Description);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in OnLogUpdateEurombusOPCserver:" + ex.Message);
            }
        }

        public bool VerifyUpgradeOptionsParameters(string sProgressMessagePrefix, FirmwareUpgradeData item, string upfFilePath, bool bSupportsCloning)
        {
            try
            {
                InitializeLocalVariables(item);

                _extractPath = upfFilePath;
                if (string.IsNullOrEmpty(_extractPath))
                {
                    string statusInfo = sProgressMessagePrefix + ": **** Could not Find Extracted File Path ****";
                    Evritor.UpgradeUtility.LogManager.WriteMessage(statusInfo);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.LogItems += statusInfo + "\n";
                    });

                    return false;
                }

                if (string.IsNullOrEmpty(_ipAddress))
                {
                    string statusInfo = sProgressMessagePrefix + ": **** IP address is Empty ****";
                    Evritor.UpgradeUtility.LogManager.WriteMessage(statusInfo);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.LogItems += statusInfo + "\n";
                    });

                    return false;
                }

                if (string.IsNullOrEmpty(_passCode))
                {
                    string statusInfo = sProgressMessagePrefix + ": **** Passcode is empty.  Please enter valid Passcode ****";
                    Evritor.UpgradeUtility.LogManager.WriteMessage(statusInfo);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.LogItems += statusInfo + "\n";
                    });

                    return false;
                }

                if ((item.ConfigOptions == ConfigOptions.UploadNewConfig) && bSupportsCloning)
                {
                    if (string.IsNullOrEmpty(item.CloneFile))
                    {
                        string statusInfo = sProgressMessagePrefix + ": **** Clone file path is Empty.  Please configure valid clone File ****";
                        Evritor.UpgradeUtility.LogManager.WriteMessage(statusInfo);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            item.LogItems += statusInfo + "\n";
                        });

                        return false;
                    }
                    if (!System.IO.File.Exists(item.CloneFile))
                    {
                        string statusInfo = sProgressMessagePrefix + ": **** Clone file does not exist.  Please configure valid clone File ****";
                        Evritor.UpgradeUtility.LogManager.WriteMessage(statusInfo);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            item.LogItems += statusInfo + "\n";
                        });

                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Evritor.UpgradeUtility.LogManager.WriteErrorLog("VerifyUpgradeOptionsParameters", "Execute_Upgrade", e);

                return false;
            }
        }
        public bool VerifyUserConfigSettings(string sProgressMessagePrefix, FirmwareUpgradeData item, UserConfigSettings _userConfigSettings)
        {
            try
            {
                if (string.IsNullOrEmpty(_userConfigSettings.CloneFileSavePath))
                {
                    string statusInfo = sProgressMessagePrefix + ": **** Clone File Save path is empty ****";
                    Evritor.UpgradeUtility.LogManager.WriteMessage(statusInfo);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.LogItems += statusInfo + "\n";
                    });

                    statusInfo = sProgressMessagePrefix + ": **** Please configure valid Clone File Save path in the Settings Tab ****";
                    Evritor.UpgradeUtility.LogManager.WriteMessage(statusInfo);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.LogItems += statusInfo + "\n";
                    });

                    return false;
                }
                if (!System.IO.Directory.Exists(_userConfigSettings.CloneFileSavePath))
                {
                    string statusInfo = sProgressMessagePrefix + ": **** Configured Clone File Save path is not accessible ****";
                    Evritor.UpgradeUtility.LogManager.WriteMessage(statusInfo);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.LogItems += statusInfo + "\n";
                    });

                    statusInfo = sProgressMessagePrefix + ": **** Please ensure Clone File Save folder exists and is configured in the Settings Tab ****";
                    Evritor.UpgradeUtility.LogManager.WriteMessage(statusInfo);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.LogItems += statusInfo + "\n";
                    });

                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool LoadtheDevice(string NetworkNameForOPCServer)
        {
            try
            {
                //By default, the load the device should load the device if it is not already loaded to handle shared loading from other systems.
                //This copes with the release of the device object (ref counted) if more than one system uses the device while this process is running
                if (!IsDeviceLoadedIntoOPC())
                {
                    String sOPCDeviceName = NetworkNameForOPCServer.Replace('.', '-');
                    // address spaces starting with a number is not allowed, so prefix the underscore character where necessary
                    if (sOPCDeviceName[sOPCDeviceName.Length - 1] == '-')
                    {
                        sOPCDeviceName = sOPCDeviceName.Substring(0, sOPCDeviceName.Length - 1);                                                 // remove last "-", if any
                    }
                    sOPCDeviceName = "_" + sOPCDeviceName;
                    String sOPCPortName = "EFMT_" + sOPCDeviceName;//port 1 is for the firmware upgrade tool

                    _opcPort = sOPCPortName;

                    try
                    {
                        eurombusOPCManager.UnLoadTheDevice(sOPCPortName + "." + sOPCDeviceName, 1);
                    }
                    catch(Exception)
                    {
                    }
                    try
                    {
                        eurombusOPCManager.UnLoadThePort(sOPCPortName);
                    }
                    catch (Exception)
                    {
                    }
                    eurombusOPCManager.AddPortAndDevice(sOPCPortName, sOPCDeviceName, NetworkNameForOPCServer);
                    _opcroot = sOPCPortName + "." + sOPCDeviceName;

                    WaitUntilDeviceRestartsTalkingOPC(10);
                    WaitUntilDeviceSynchronised(20);           // wait for the OPC client to be able to talk to the device
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public void UnLoadTheDevice(bool WaitForUnload = true)
        {
            try
            {
                eurombusOPCManager.UnLoadTheDevice(_opcroot, (WaitForUnload ? 1 : 0));
                
            }
            catch (Exception ex)
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Could not Unload the Device");
                return;
            } 
        }

        public bool AutomaticallyUnloadDevice(bool WaitForUnload = true)
        {
            try
            {
                if (IsDeviceLoadedIntoOPC())
                {
                    UnLoadTheDevice(WaitForUnload);
                }

                UnLoadThePort();

                return true;
            }
            catch(Exception)
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Could not unload the Device");
                return false;
            }
        }
        public void ReLoadAddressSpace()
        {
            try
            {
                eurombusOPCManager.ReLoadAddressSpace(_opcroot);
            }
            catch (Exception ex)
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Error while reloading the addressspace");
                return;
            } 
        }

        public bool LoadOPCServerAndLoadDevice(FirmwareUpgradeData item)
        {
            InitializeLocalVariables(item);

            LoadEurombusOPCServer();

            if (!LoadtheDevice(item.DeviceInfo.NetworkNameForOPCServer))
                return false;

            return true;
        }

        public bool LoadOPCServerAndLoadDeviceAndEnableHTTPservice(FirmwareUpgradeData item)
        {
            InitializeLocalVariables(item);

            LoadEurombusOPCServer();

            if (!LoadtheDevice(item.DeviceInfo.NetworkNameForOPCServer))
                return false;

            //Enable HTTP Server if not already enabled
            EnableHTTPServer(item, true);

            return true;
        }

        public bool PutTheDeviceIntoConfigMode(FirmwareUpgradeData item)
        {
            for (int iAttempt = 0; iAttempt < 2; iAttempt++)
            {
                try
                {
                    if (!LoadtheDevice(item.DeviceInfo.NetworkNameForOPCServer))
                        return false;

                    ///We need to wait for modbus response and for the OPC server - since a reboot could have been initiated by
                    ///a verify before subsequent activities.  Note the waitUntilDeviceRestartsTalkingMODBUS will immediately succeed if this switching
                    ///into the correct mode is associated with the initial clone save for example.
                    WaitUntilDeviceRestartsTalkingMODBUS(item.DeviceInfo.IP, 20);
                    WaitUntilDeviceSynchronised(20);

                    eurombusOPCManager.PutTheDeviceIntoConfigMode(_opcroot, item.PassCode);

                    if (IsConfigMode(item) == false)
                    {
                        //Device could be restarting communications due to a DRS - just try again and later
                        if (iAttempt > 0)
                            Evritor.UpgradeUtility.LogManager.WriteMessage("Failed to put device into Config Mode.  Please check password");
                    }
                    else
                        return true;
                }
                catch (Exception ex)
                {
                    //Device could be restarting communications due to a DRS - just try again and later
                    if (iAttempt > 0)
                        Evritor.UpgradeUtility.LogManager.WriteMessage("Failed to put device into Config Mode.  Please check the  OPC server log for more information");
                }
            }

            return false;
        }
        public bool SetConfigModePasscode(FirmwareUpgradeData item)
        {
            bool result = false;

            try
            {
                //Need to wait for OPC mode to succeed here in case DRS has been requested and is executing
                //It can take quite a while for the DRS to happen - however it should be quick if the fup mode is set when the device is switching to fup mode.
                WaitUntilDeviceSynchronised(20);

                if (eurombusOPCManager.SetConfigModePasscode(_opcroot, item.PassCode) >= 0)
                    result = true;
                else
                    result = false;
            } 
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }

        public bool ExitConfigMode(FirmwareUpgradeData item)
        {
            bool result = false;

            try
            {
                if (eurombusOPCManager.ExitConfigMode(_opcroot) >= 0)
                    result = true;
                else
                    result = false;
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }

        public bool IsConfigMode(FirmwareUpgradeData item)
        {
            bool result = false;

            try
            {
                string instrumentSecurityIMAccessMode = "Instrument.Security.IM";
                if (item.DeviceInfo.Type == "EPC2000" ||
                    item.DeviceInfo.Type == "Mini8" ||
                    item.DeviceInfo.Type == "3500")
                    instrumentSecurityIMAccessMode = "Instrument.Security.IM";
                else if (item.DeviceInfo.Type == "EPack" ||
                    item.DeviceInfo.Type == "EPack2PH" ||
                    item.DeviceInfo.Type == "EPack3PH")
                    instrumentSecurityIMAccessMode = "Access.IM";
                else if (item.DeviceInfo.Type == "EPackLite" ||
                    item.DeviceInfo.Type == "EPackLite2PH" ||
                    item.DeviceInfo.Type == "EPackLite3PH")
                    instrumentSecurityIMAccessMode = "Access.IM";

                if (eurombusOPCManager.IsConfigMode(_opcroot, instrumentSecurityIMAccessMode) == 1)
                    result = true;
                else
                    result = false;
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }

        public bool ExitConfigModeIfInConfigMode(FirmwareUpgradeData item, int iDeviceRebootTime)
        {
            bool Result = false;

            if (IsConfigMode(item))
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Device already in Config Mode - exiting Config Mode and waiting for device to restart communications");
                Result = ExitConfigMode(item);
                if (Result)
                {
                    DisableCommunicationCommand(iDeviceRebootTime);
                    WaitUntilDeviceRestartsTalkingOPC(45);
                }
                else
                {
                    Evritor.UpgradeUtility.LogManager.WriteMessage("Request to exit Config Mode unsuccessful");
                }
            }

            return Result;
        }

        public bool DoCloneSave(FirmwareUpgradeData item, string cloneFileSavePath)
        {
            string log;

            if (!IsDeviceLoadedIntoOPC())
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Clone file save path is empty.  Check if the clone file name and save path is valid");
                return false;
            }

            string sResult = string.Empty;

            try
            {
                if (httpManager.IsDeviceInFUPMode(null, item.DeviceInfo.IP, 3) == true)
                {
                    return false;
                }

                LoadtheDevice(item.DeviceInfo.NetworkNameForOPCServer);

                if (string.IsNullOrEmpty(_opcroot) == false)
                {
                    _cloneFile = cloneFileSavePath;

                    //wait up to 20s for the device to reboot communications and become accessible via
                    //the eurombus - in case it is just starting up or doing a DRS.
                    WaitUntilDeviceSynchronised(20);

                    for (int attempts = 0; attempts < 3; attempts++)
                    {
                        eurombusOPCManager.PutTheDeviceIntoConfigMode(_opcroot, item.PassCode);

                        eurombusOPCManager.GetCloneFileFromDevice(_opcroot, _cloneFile, out sResult, item.PassCode);

                        if (sResult == "Success")
                        {
                            log = "Clone of device was saved to " + _cloneFile;
                            Evritor.UpgradeUtility.LogManager.WriteMessage(log);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                item.LogItems += log + Environment.NewLine;
                            });

                            return true;
                        }
                        else
                            Evritor.UpgradeUtility.LogManager.WriteMessage("Clone file save unsuccessful - trying again");
                    }

                    log = "Clone file save was unsuccessful";
                    Evritor.UpgradeUtility.LogManager.WriteMessage(log);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.LogItems += log + Environment.NewLine;
                    });

                    log = "Ensure all instances of iTools and any other SCADA and monitoring systems are disconnected, including all those running on remote computers";
                    Evritor.UpgradeUtility.LogManager.WriteMessage(log);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.LogItems += log + Environment.NewLine;
                    });

                    log = "Try power-cycling the device, then changing the device into operator mode";
                    Evritor.UpgradeUtility.LogManager.WriteMessage(log);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        item.LogItems += log + Environment.NewLine;
                    });

                    return false; //transfer failed
                }
                return true;
            }
            catch (Exception e)
            {
                Evritor.UpgradeUtility.LogManager.WriteErrorLog(sourceFilename, "DoCloneSave()", e);
                return false;
            }
        }

        public string GetMacAddressOfTheDevice(string deviceType, string opcRoot)
        {
            try
            {
                string macaddress = string.Empty;

                if (deviceType == "EPC2000" ||
                    deviceType == "Mini8" ||
                    deviceType == "3500")
                {
                    string sMAC1 = string.Empty, sMAC2 = string.Empty, sMAC3 = string.Empty, sMAC4 = string.Empty, sMAC5 = string.Empty, sMAC6 = string.Empty;
                    String sComms = "Comms.Ethernet.Network";
                    if (deviceType == "EPC2000")
                        sComms = "Comms.Ethernet.Network";
                    else if (deviceType == "Mini8")
                        sComms = "Comms.FC.Network";
                    else if (deviceType == "3500")
                        sComms = "Comms.H.Network";

                    eurombusOPCManager.ReadOPCItemValue(opcRoot, sComms + ".MAC1", out sMAC1);
                    eurombusOPCManager.ReadOPCItemValue(opcRoot, sComms + ".MAC2", out sMAC2);
                    eurombusOPCManager.ReadOPCItemValue(opcRoot, sComms + ".MAC3", out sMAC3);
                    eurombusOPCManager.ReadOPCItemValue(opcRoot, sComms + ".MAC4", out sMAC4);
                    eurombusOPCManager.ReadOPCItemValue(opcRoot, sComms + ".MAC5", out sMAC5);
                    eurombusOPCManager.ReadOPCItemValue(opcRoot, sComms + ".MAC6", out sMAC6);

                    int tempMAC1 = Int32.Parse(sMAC1);
                    int tempMAC2 = Int32.Parse(sMAC2);
                    int tempMAC3 = Int32.Parse(sMAC3);
                    int tempMAC4 = Int32.Parse(sMAC4);
                    int tempMAC5 = Int32.Parse(sMAC5);
                    int tempMAC6 = Int32.Parse(sMAC6);

                    sMAC1 = tempMAC1.ToString("X");
                    sMAC2 = tempMAC2.ToString("X");
                    sMAC3 = tempMAC3.ToString("X");
                    sMAC4 = tempMAC4.ToString("X");
                    sMAC5 = tempMAC5.ToString("X");
                    sMAC6 = tempMAC6.ToString("X");

                    if (sMAC1.Length<2)
                        sMAC1 = "0" + sMAC1;
                    if (sMAC2.Length < 2)
                        sMAC2 = "0" + sMAC2;
                    if (sMAC3.Length < 2)
                        sMAC3 = "0" + sMAC3;
                    if (sMAC4.Length < 2)
                        sMAC4 = "0" + sMAC4;
                    if (sMAC5.Length < 2)
                        sMAC5 = "0" + sMAC5;
                    if (sMAC6.Length < 2)
                        sMAC6 = "0" + sMAC6;

                    macaddress = sMAC1 + sMAC2 + "-" + sMAC3 + sMAC4 + "-" + sMAC5 + sMAC6;
                }
                else
                {
                    //EPack series - LH series
                    string sMAC12 = string.Empty, sMAC34 = string.Empty, sMAC56 = string.Empty;

                    eurombusOPCManager.ReadOPCItemValue(opcRoot, "Comms.MAC12", out sMAC12);
                    eurombusOPCManager.ReadOPCItemValue(opcRoot, "Comms.MAC34", out sMAC34);
                    eurombusOPCManager.ReadOPCItemValue(opcRoot, "Comms.MAC56", out sMAC56);
                    int iMAC12 = Int32.Parse(sMAC12);
                    int iMAC34 = Int32.Parse(sMAC34);
                    int iMAC56 = Int32.Parse(sMAC56);
                    sMAC12 = iMAC12.ToString("X");
                    sMAC34 = iMAC34.ToString("X");
                    sMAC56 = iMAC56.ToString("X");

                    if (sMAC12.Length<2)
                        sMAC12 = "000" + sMAC12;
                    if (sMAC12.Length < 3)
                        sMAC12 = "00" + sMAC12;
                    if (sMAC12.Length < 4)
                        sMAC12 = "0" + sMAC12;
                    if (sMAC34.Length < 2)
                        sMAC34 = "000" + sMAC34;
                    if (sMAC34.Length < 3)
                        sMAC34 = "00" + sMAC34;
                    if (sMAC34.Length < 4)
                        sMAC34 = "0" + sMAC34;
                    if (sMAC56.Length < 2)
                        sMAC56 = "000" + sMAC56;
                    if (sMAC56.Length < 3)
                        sMAC56 = "00" + sMAC56;
                    if (sMAC56.Length < 4)
                        sMAC56 = "0" + sMAC56;

                    macaddress = sMAC12 + "-" + sMAC34 + "-" + sMAC56;
                }

                return macaddress;
            }
            catch (Exception e)
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Error while reading and parsing MAC address");
                return string.Empty;
            }
        }

        //Change communications parameter sections of a clone file to match those of the device
        //this avoids the issue of statically configured cloned files changing communications.
        //This function doesn't affect the file on the disk (sourceCloneFile) but writes the output 
        //to destinationCloneFile.  User must ensure destination and source are different
        //the sourceCloneFile might be overwritten with destinationCloneFile later in the calling code
        //Also, note this function doesn't check for success - the caller should give a warning
        public void ChangeExternalCloneFileCommsParameterToSyncWithDevice(FirmwareUpgradeData item, string sourceCloneFile, string destinationCloneFile)
        {
            String sOPCDeviceName = "'";
            String sOPCPortName = "'";
            String sEconetAddresses = "'";
            String sMODBUSAddresses = "";
            String sEtherNetNameMACAddresses = "";
            string sResult;

            try
            {
                //try and unload any existing iTools simulator with the same name as the device - the device might have loaded this
                //in a previous run - there can be only one of these for each serial number.
                try
                {
                    sOPCDeviceName = "SIMULATION." + item.DeviceInfo.Description;
                    eurombusOPCManager.UnLoadTheDevice(sOPCDeviceName, 1);
                    System.Threading.Thread.Sleep(10000);                                                   // give the OPC server time to unload the device
                }
                catch (Exception)
                {
                    //ignore exception - if this one failed i.e. the Simulator wasn't present then there is no harm
                }

                //Get the COMMS parameters from the device - avoids full recursive tree which would hit performance
                //Reads the actual used communications parameters from the device
                //Will not parse Econet, MODBUS or network name or MAC address but will read the aggregated parameter tags
                //for those settings
                eurombusOPCManager.ReadCOMMSParameters(GetEFMTDeviceTypeFamily(item), _opcroot, out sEconetAddresses, out sMODBUSAddresses, out  sEtherNetNameMACAddresses, item.PassCode);

                //load the device simulation server with the clone file preconfigured for all comms settings
                eurombusOPCManager.AddPortAndDeviceForSimulation(item.DeviceInfo.Description, sourceCloneFile, out sOPCDeviceName);

                //put the sourceclone into config mode and apply comms parms
                eurombusOPCManager.PutTheDeviceIntoConfigMode(sOPCDeviceName, item.PassCode);

                //Write values over the sourceclone now in config mode
                eurombusOPCManager.WriteCOMMSParameters(GetEFMTDeviceTypeFamily(item), sOPCDeviceName, sEconetAddresses, sMODBUSAddresses, sEtherNetNameMACAddresses,item.PassCode);

                //Now save it
                eurombusOPCManager.GetCloneFileFromDevice(sOPCDeviceName, destinationCloneFile, out sResult, item.PassCode);

                eurombusOPCManager.UnLoadTheDevice(sOPCDeviceName, 1);
            }
            catch (Exception)
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Warning.  Could not change External Clone File Communication Parameters.");
            }
        }

        public bool PutTheDeviceinFirmwareUpgradeMode(FirmwareUpgradeData item, bool bWaitForModbusResponse = false)
        {
            bool result = false;

            try
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Switching Device to Firmware Upgrade Mode");

                PutTheDeviceIntoConfigMode(item);

                eurombusOPCManager.PutTheDeviceIntoFUPMode(GetEFMTDeviceTypeFamily(item), _opcroot, _passCode);
                //For ethernet based devices e.g. EPC2000, Mini8 and Eplus use aggregated connection to wait for MODBUS response
                //DisableCommunication is more resilient than waitforfupmode
                //Self assigned ip address devices, iDoInitialWait is mostly not required as it takes more than 45 seconds to switch into disconnected state
                bool? resultFound = null;
                if (item.DeviceInfo.IsIPAddressSelfAssignedLinkLocal())
                {
                    DisableCommunicationCommand(45);
                    if (bWaitForModbusResponse == true)
                        resultFound = WaitUntilDeviceRestartsTalkingMODBUS(item.DeviceInfo.IP, 5);
                    else
                        resultFound = WaitForFUPMode(item.DeviceInfo.IP);
                }
                else
                {
                    //give some time to disconnect then, modbus polling can check if device available.
                    for (int iAttempt = 0; iAttempt < 10; iAttempt++)
                    {
                        Thread.Sleep(1000);
                        //At times, modbus says OK when device is actually off.
                        if (bWaitForModbusResponse == true)
                            resultFound = WaitUntilDeviceRestartsTalkingMODBUS(item.DeviceInfo.IP, 5);
                        else
                            resultFound = WaitForFUPMode(item.DeviceInfo.IP);
                        if (resultFound == true)
                        {
                            //If the device went to FUP, give time for it to work as fewer devices are not getting upgraded.
                            Thread.Sleep(1000);
                            break;
                        }
                    }
                }

                if (resultFound == null)
                {
                    Evritor.UpgradeUtility.LogManager.WriteMessage("Timed out waiting for Firmware Upgrade Mode.  Please check the network connection if the device is reachable");
                    result = false;
                }
                else if (resultFound == false)
                {
                    Evritor.UpgradeUtility.LogManager.WriteMessage("Timed out waiting for Firmware Upgrade Mode.  Please check the upgrade passcode");
                    result = false;
                }
                else
                {
                    Evritor.UpgradeUtility.LogManager.WriteMessage("The Device is in Firmware Upgrade Mode now");
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Evritor.UpgradeUtility.LogManager.WriteErrorLog(sourceFilename, "PutTheDeviceinFirmwareUpgradeMode", ex);
                result = false;
            }

            return result;
        }

        private bool? WaitForFUPMode(string ipAddress)
        {
            //Wait for FUP mode check using verpack - Self assigned ip address or firmware compatible with HTTP needed
            DeviceStatus deviceStatus = httpManager.GetDeviceStatusWithAutoRetries(ipAddress, 3);
            if (deviceStatus == null)
            {
                return null;
            }
            else if ((httpManager.IsHTTPDeviceStatusValid(deviceStatus) == true) && (deviceStatus.status.mode == "fup"))
            {
                return true;
            }
            return false;
        }

        public void EnableHTTPServer(FirmwareUpgradeData firmwareUpgradeDeviceInfo, bool enable)
        {
            try
            {
                string value = "0";
                int iValue = 0;
                if (enable)
                {
                    value = "1";
                    iValue = 1;
                    Evritor.UpgradeUtility.LogManager.WriteMessage("Enabling Webserver Service");
                }
                else
                {
                    Evritor.UpgradeUtility.LogManager.WriteMessage("Disabling Webserver Service");
                }

                if (firmwareUpgradeDeviceInfo.DeviceInfo.Type == "EPC2000" ||
                    firmwareUpgradeDeviceInfo.DeviceInfo.Type == "Mini8" ||
                    firmwareUpgradeDeviceInfo.DeviceInfo.Type == "3500")
                {
                    eurombusOPCManager.EnableDisableHTTPserverEPCSeries(_opcroot, value, firmwareUpgradeDeviceInfo.PassCode);
                }
                //All devices capable of HTTP has comms.HttpEnable register
                //Current Verification will not check whether the device is connected to IP Shield or External Network.
                //Applying this register to such connected power packs will break comms to that device.
                else if ((firmwareUpgradeDeviceInfo.DeviceInfo.FWNumeric & 0x0F00) >= 0x0500)
                {
                    //Make sure version is HTTP supported even though all are assumed to be after 12-03-2021
                    try
                    {
                        //Avoid EB loading whilst iDevPWSetup may be running and polling modbus for password - loading the device in EB will cause the
                        //polling to stop or fail.  If a new password is set later, and the pack is not power cycled, then we cannot connect to the device as the
                        //current password will be invalid
                        //We don't need EB to vet the write and we don't want the EB load of individual registers to take a long time, so just write directly
                        //It's the EB load that takes a long time as it gathers all register info for a device
                        //For packs pre 0xD12 code if anything gets missed in terms of EB being driven by this code, or changes to digital inputs at the
                        //Same time, then IDev may transiently apply an invalid passcode to a pack
                        if (eurombusOPCManager.WriteValueDirectlyToDevice(firmwareUpgradeDeviceInfo.DeviceInfo.IP, 39224, 1, iValue) != 0)
                        {
                            //The usual method of enabling/disabling HTTP
                            eurombusOPCManager.WriteOPCItemValue(_opcroot, "Comms.HttpEnable", value);
                        }
                    }
                    catch (Exception ex)
                    {
                        //It didn't take - so try EB load - potential performance issue
                        if (IsDeviceLoadedIntoOPC())
                        {
                            eurombusOPCManager.WriteOPCItemValue(_opcroot, "Comms.HttpEnable", value);
                        }
                    }
                }

                //Ethernet : after writing this value, package will restart httpserver after few minute till that time verpack
                //may respond for GetDeviceStatus request
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                //ignore the exception as this function will be called every time
            }
        }

        public bool CheckAndPerformIDMinstalltion(string devType, string version, string IDMname)
        {
            try
            {
                string MajorMinorVer = unPackandVerifyUpgrades.GetFormattedMajorMinorVersion(version);
                eurombusOPCManager.ReloadIDMRegistryInfo();
                eurombusOPCManager.IsIDMInstalled(devType, MajorMinorVer, out _isIdmInstalled);

                if (_isIdmInstalled == "false")
                {
                    PerformIDMinstallation(_extractPath, IDMname);
                    System.Threading.Thread.Sleep(100);
                    eurombusOPCManager.ReloadIDMRegistryInfo();
                    return true;
                }
                else if (_isIdmInstalled == "true")
                {
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Evritor.UpgradeUtility.LogManager.WriteErrorLog("EurombusOPCService.cs", "CheckIDMInstalltionAndUpdateProgId", ex);
                return false;
            }
        }

        public bool PerformIDMinstallation(string extractPath, string idmname)
        {
            bool result = false;
            try
            {
                string extractedIDMfilePath = extractPath + "\\" + idmname;
                //Open the installer and wait
                using (Process installer = new Process())
                {
                    installer.StartInfo.FileName = extractedIDMfilePath;
                    installer.Start();
                    installer.WaitForExit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage(ex.Message);
                return result;
            }
            return result;
        }

        public void ReloadIDMRegistryInfo()
        {
            try
            {
                eurombusOPCManager.ReloadIDMRegistryInfo();
            } 
            catch (Exception ex) 
            {
            }
        }

        public bool FindOPCPath(string serialno, string ipAddress, out string opcPath)
        {
            try
            {
                //Sometimes Idm response is taking time for our OPC server might not find correct
                //into its database, so retry for max 5seconds
                bool responseFound = false;
                opcPath = string.Empty;
                for (int i = 0; i < 5; i++)
                {
                    eurombusOPCManager.FindOPCPath(serialno, ipAddress, out opcPath);
                    if (!string.IsNullOrEmpty(opcPath))
                    {
                        responseFound = true;
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                }

                return responseFound;
            }
            catch (Exception ex)
            {
                opcPath = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Purge any devices in the server with bad IP addresses - as indicated by the DNS_STATUS tag.  Doesn't matter
        /// how the device item became bad in the OPC server - devices loaded by other client applications e.g. iTools of
        /// this only goes bad if the device itself raises a bad DNS status.  An example here is when multiple EPacks in a
        /// group are the same physical device - the fuse embedded IP shield will not present the same IP address so the device
        /// appears as two or more different devices with the same serial number but different IP addresses.   The IP addresses
        /// of the unconfigured devices are not accessible - but we still get SDI data back from the OPC server.
        /// </summary>
        public void PurgeBadDevices()
        {
            try
            {
                eurombusOPCManager.PurgeBadDevices();
            }
            catch (Exception ex)
            {
            }
            return;
        }

        public void UnLoadThePort()
        {
            try
            {
                //Kill off the port including device
                eurombusOPCManager.UnLoadThePort(_opcPort);
            }
            catch (Exception ex)
            {
            }
        }

        public bool RestoreCloneFromFileToDevice(string clonefile, FirmwareUpgradeData item, out bool CloneWarningReceived, out bool CloneErrorReceived)
        {
            CloneWarningReceived = false;
            CloneErrorReceived = false;
            try
            {
                int iCloneWarningReceived = 0, iCloneErrorReceived = 0;
                eurombusOPCManager.RestoreCloneFromFileToDevice(GetEFMTDeviceTypeFamily(item), clonefile, _opcroot, item.PassCode, out iCloneWarningReceived, out iCloneErrorReceived);
                CloneWarningReceived = (iCloneWarningReceived > 0);
                CloneErrorReceived = (iCloneErrorReceived > 0);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public string GetOPCroot()
        {
            return _opcroot;
        }

        public void ClearOPCroot()
        {
            _opcroot = "";
        }

        public bool IsDeviceLoadedIntoOPC()
        {
            return (string.IsNullOrEmpty(_opcroot) == false);
        }

        public void DeleteCloneFile(string cloneFile)
        {
            try
            {
                //Id SAVE process failed then delete the file after all companion devices got upgraded
                if (File.Exists(cloneFile))
                {
                    File.Delete(cloneFile);
                }
            }
            catch (Exception ex)
            {
                //if file is locked then may not delet. Donot do anything.
                //May be irresponsivw, so ignore exception - problem with the clone file saving anyway
            }
        }

        public void LoadOPCDeviceUsingSimulation(string deviceName, string cloneFilePath, out string opcSimPath)
        {
            opcSimPath = string.Empty;
            try
            {
                eurombusOPCManager.AddPortAndDeviceForSimulation(deviceName, cloneFilePath, out  opcSimPath);
            }
            catch(Exception ex)
            {
            }
        }

        public bool DoesDeviceNeedCommsConfigPasswordSetting()
        {
            bool result = false;

            try
            {
                if (eurombusOPCManager.DoesDeviceNeedCommsConfigPasswordSetting(_opcroot) == 1)
                    result = true;
                else
                    result = false;
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }

        public bool LaunchiDevPWSetup(string IPAddressOfDeviceWithMissingCommsConfigPassword, string MODBUSSlaveAddressOfDeviceWithMissingCommsConfigPassword, string SetThisNewCommsConfigPasswordAndExit = "")
        {
            bool result = false;

            string args = "/efmt " + IPAddressOfDeviceWithMissingCommsConfigPassword;
            args += " /slaveid " + MODBUSSlaveAddressOfDeviceWithMissingCommsConfigPassword;

            bool bSetPasswordAndQuit = false;

            if (SetThisNewCommsConfigPasswordAndExit.Length > 0)
            {
                bSetPasswordAndQuit = true;
                args = "/setpasswordandexit ";
                args += IPAddressOfDeviceWithMissingCommsConfigPassword;
                args += " /slaveid " + MODBUSSlaveAddressOfDeviceWithMissingCommsConfigPassword;
                args += " /password " + SetThisNewCommsConfigPasswordAndExit;
            }

            try
            {

                //get the path of iDevPWSetup.exe from the registry - described in KBA 2981
                string sPWSetupPath = "";
                if (bSetPasswordAndQuit)
                    sPWSetupPath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iDevPWSetupConsole.exe", "", "");
                else
                    sPWSetupPath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iDevPWSetup.exe", "", "");

                if (sPWSetupPath != null && (sPWSetupPath.Length > 0))
                {
                    //launch the iDevPWSetup application and wait
                    try
                    {
                        Process process = new Process()
                        {
                            StartInfo =
                            {
                                FileName = sPWSetupPath,
                                Arguments = args
                            }
                        };
                        process.Start();
                        process.WaitForExit(60000);
                        result = true;
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception ex)
            {

            }

            //if failed to launch using the registry path, then try this - Assumes the user has installed iTools in the default location
            if (!result)
            {
                try
                {
                    Process process = new Process();

                    if (bSetPasswordAndQuit)
                        process.StartInfo.FileName = @"C:\Program Files (x86)\Common Files\Evritor Shared\iTools\iDevPWSetupConsole.exe";
                    else
                        process.StartInfo.FileName = @"C:\Program Files (x86)\Common Files\Evritor Shared\iTools\iDevPWSetup.exe";

                    process.StartInfo.Arguments = args;
                    process.Start();
                    process.WaitForExit(60000);
                    result = true;
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        public bool BlockReadMODBUSBytesDirectlyFromDevice(string sIPAddress, int iMODBUSSlaveAddress, int iMODBUSRegisterAddress, int iBlockReadSize, out String sReadValuesAsStringOfWords)
        {
            try
            {
                eurombusOPCManager.BlockReadMODBUSBytesDirectlyFromDevice(sIPAddress, iMODBUSSlaveAddress, iMODBUSRegisterAddress, iBlockReadSize, out sReadValuesAsStringOfWords);
                return true;
            }
            catch(Exception)
            {
                sReadValuesAsStringOfWords = null;
            }
            return false;
        }


        public bool ReadValueDirectlyFromDevice(string sIPAddress, int iMODBUSRegisterAddress, out Int64 lReadValue)
        {
            lReadValue = 0;
            for (int attempts = 0; attempts < 2; attempts++)            // make 2 attempts - device might timeout initially
            {
                try
                {
                    lReadValue = eurombusOPCManager.ReadValueDirectlyFromDevice(sIPAddress, iMODBUSRegisterAddress);
                    return true;
                }
                catch (Exception)
                {
                    lReadValue = 0;
                    Thread.Sleep(1000);
                    continue;                                                   // make another attempt
                }
            }
            return false;
        }

        public bool WriteValueDirectlyToDevice(string sIPAddress, int iMODBUSRegisterAddress, bool bUseIEEE, int iWriteValue)
        {
            bool result = false;

            try
            {
                int iIndicateFloatDataType = bUseIEEE ? 1 : 0;
                if (eurombusOPCManager.WriteValueDirectlyToDevice(sIPAddress, iMODBUSRegisterAddress, iIndicateFloatDataType, iWriteValue) >= 0)
                    result = true;
                else
                    result = false;
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }

        public bool TCPSocketTest_Connect(string sIPAddress, int iMODBUSRegisterAddress)
        {
            try
            {
                //Calling function to just create TCP connection
                eurombusOPCManager.TCPSocketTest_Connect(sIPAddress, iMODBUSRegisterAddress);
                return true;
            }
            catch (Exception) { }
            return false;
        }

        public bool TCPSocketTest_Disconnect()
        {
            try
            {
                //Calling function to disconnect TCP connection
                eurombusOPCManager.TCPSocketTest_Disconnect();
                return true;
            }
            catch (Exception) { }
            return false;
        }

        //General function to Read variable in OPC
        public bool ReadValueFromDevice(string sOPCTag, out string sReadValue)
        {
            try
            {
                sReadValue = "";
                string readValue;
                if (eurombusOPCManager.ReadOPCItemValue(_opcroot, sOPCTag, out readValue) >= 0)
                {
                    sReadValue = readValue;
                    return true;
                }
            }
            catch (Exception ex)
            {
                sReadValue = "";
            }

            return false;
        }

        //General function to Write variable in OPC
        public bool WriteValueToDevice(string sOPCTag, string sWriteValue)
        {
            bool result = false;

            try
            {
                if (eurombusOPCManager.WriteOPCItemValue(_opcroot, sOPCTag, sWriteValue) >= 0)
                    result = true;
                else
                    result = false;
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        public void DisableCommunicationCommand(int iMaximumWaitInSeconds = 45)
        {
            try
            {
                eurombusOPCManager.DisableCommunicationCommand(_opcroot, iMaximumWaitInSeconds);
            }
            catch (Exception ex)
            {
                Evritor.UpgradeUtility.LogManager.WriteMessage("Error while executing DisableCommunicationCommand()");
            }
        }

        public bool WaitUntilDeviceRestartsTalkingMODBUS(string sIPAddress, int iMaximumWaitInSeconds)
        {
            bool result = false;

            try
            {
                if (eurombusOPCManager.WaitUntilDeviceRestartsTalkingMODBUS(sIPAddress, iMaximumWaitInSeconds) == 1)
                    result = true;
                else
                    result = false;
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }

        public bool WaitUntilDeviceRestartsTalkingOPC(int iMaximumWaitInSeconds)
        {
            bool result = false;

            try
            {
                if (eurombusOPCManager.WaitUntilDeviceRestartsTalkingOPC(_opcroot, iMaximumWaitInSeconds) == 1)
                    result = true;
                else
                    result = false;
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }

        public bool WaitUntilDeviceSynchronised(int iMaximumWaitInSeconds)
        {
            bool result = false;

            try
            {
                if (eurombusOPCManager.WaitUntilDeviceSynchronised(_opcroot, iMaximumWaitInSeconds) == 1)
                    result = true;
                else
                    result = false;
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }
    }
}
