/*
 * Defines the per-device row model for the upgrade grid and its helper shapes. DeviceStatus,
 * Status and Version are plain string holders. FirmwareUpgradeData wraps a DeviceInfo, a
 * DiagnosticInfo and a CommsParameter together with the user's upgrade choices, and its enable
 * flags and ConfigOptions setter feed into each other. A lock flag,
 * DisableChangesWhilePerformingUpgrade, makes several setters ignore edits while an upgrade runs.
 * The expected order is DisableAllBeforeStartingUpgradeOperation before work starts and
 * ReenableAllAfterEndOfUpgradeOperation afterwards, which rebuilds the control state through
 * UpdateCloneConfigOptionsCombobox; IDataErrorInfo lets bound views flag an empty PassCode.
 */
using System;
using System.ComponentModel;

namespace Evritor.CommonServices
{
    /// <summary>
    /// Plain property holders with no logic or notification; DeviceStatus groups a Status and a
    /// Version, and every value is kept as a string.
    /// </summary>
    public class DeviceStatus
    {
        public Status status { get; set; }
        public Version version { get; set; }

    }

    public class Status
    {
        public string mode { get; set; }
        public string sn { get; set; }
        public string vendorID { get; set; }
        public string deviceID { get; set; }
    }

    public class Version
    {
        public string boot { get; set; }
        public string firmware { get; set; }

        public string device { get; set; }
        public string HWversion { get; set; }
        public string SWversion { get; set; }
    }



    /// <summary>
    /// Bindable text for boot, firmware, device and hardware version and status, plus a progress
    /// value; every setter stores the value as given and notifies under its own property name.
    /// </summary>
    public class DiagnosticInfo : NotificationObject
    {
        private string _bootVersion = null;
        private string _bootStatus = null;

        private string _firmwareVersion = null;
        private string _firmwareStatus = null;

        private string _deviceVersion = null;
        private string _deviceStatus = null;

        private string _hardwareVersion = null;
        private string _hardwareStatus = null;

        private string _progressInfo = null;
        private int _progress = 0;
        public string BootVersion
        {
            get
            {
                return _bootVersion;
            }

            set
            {
                _bootVersion = value;
                Notify("BootVersion");
            }
        }
        public string BootStatus
        {
            get
            {
                return _bootStatus;
            }

            set
            {
                _bootStatus = value;
                Notify("BootStatus");
            }
        }

        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }

            set
            {
                _firmwareVersion = value;
                Notify("FirmwareVersion");

            }
        }
        public string FirmwareStatus
        {
            get
            {
                return _firmwareStatus;
            }

            set
            {
                _firmwareStatus = value;
                Notify("FirmwareStatus");
            }
        }
        public string DeviceVersion
        {
            get
            {
                return _deviceVersion;
            }

            set
            {
                _deviceVersion = value;
                Notify("DeviceVersion");
            }

        }
        public string DeviceStatus
        {
            get
            {
                return _deviceStatus;
            }

            set
            {
                _deviceStatus = value;
                Notify("DeviceStatus");
            }
        }

        public string HardwareVersion
        {
            get
            {
                return _hardwareVersion;
            }

            set
            {
                _hardwareVersion = value;
                Notify("HardwareVersion");
            }

        }
        public string HardwareStatus
        {
            get
            {
                return _hardwareStatus;
            }
            set
            {
                _hardwareStatus = value;
                Notify("HardwareStatus");
            }
        }

        public string ProgressInfo
        {
            get
            {
                return _progressInfo;
            }
            set
            {
                _progressInfo = value;
                Notify("ProgressInfo");
            }
        }

        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                Notify("Progress");
            }
        }
    }

    /// <summary>
    /// Holds its values as public fields, so assigning them raises no change notification even
    /// though the class derives from NotificationObject.
    /// </summary>
    public class CommsParameter : NotificationObject
    {
        public string IP_Address;
        public string SubnetMask;
        public string IPMode;




    }

    /// <summary>
    /// Plain carrier pairing a FirmwareUpgradeData with progress text, percentage, status and
    /// Logadded; none of its members raise notifications.
    /// </summary>
    public class UIFirmwareupgradedata
    {
        public FirmwareUpgradeData firmwaredata { get; set; }
        public string Progressinfo = "";
        public int Percentage;
        public string Status = "";
        public bool Logadded;
    }

    public class FirmwareUpgradeData : NotificationObject, IDataErrorInfo
    {
        private string _logItems = ""; private DeviceInfo _deviceInfo = null;
        private DiagnosticInfo _diagnosticInfo = null;
        private CommsParameter _deviceComms = null;
        private string _passCode = string.Empty;
        private string _newCommsConfigPassword = string.Empty;
        private string _suggestedUpgrade = null;
        private bool _selectForUpgrade = false;
        /// <summary>
        /// Defaults to true; the ConfigOptions setter forces it back to true for DefaultConfig and
        /// RestoreConfig.
        /// </summary>
        private bool _retainDeviceCommsParameter = true;

        private ConfigOptions _configOptions = ConfigOptions.RestoreConfig;
        private bool _enableEnterUpgradeCloningPassword = true;
        private string _status = string.Empty;
        private string _statusColumnToolTip = string.Empty;
        private string _templateName = "NA";
        private string _cloneFile = string.Empty; // Evritor Upgrade, EPC2000 V3.00
        private string _versionToUpgrade = String.Empty;
        private int _versionToUpgradeHex = 0;

        private string _progressInfo = "Upgrade Not Started"; // Evritor Upgrade, EPC2000 V3.00
        private int _progress = 0; // Evritor Upgrade, EPC2000 V3.00
        private bool _enableConfigOptionsCombobox = true;
        private bool _enableGridRowDetailsCloneFileBrowseButton = false;
        /// <summary>
        /// Set by EnablePerformLoadNewCloneFileOnlyOption and cleared by
        /// DisablePerformLoadNewCloneFileOnlyOption. While it is true,
        /// UpdateCloneConfigOptionsCombobox forces UploadNewConfig for every type outside the
        /// default-config-only group.
        /// </summary>
        private bool _enablePerformLoadNewCloneFileOnlyOption = false;
        /// <summary>
        /// The upgrade lock. While it is true, CloneFile, RetainDeviceCommsParameter,
        /// EnableSelectForUpgrade and EnableConfigOptionsCombobox ignore assigned values, and
        /// UpdateCloneConfigOptionsCombobox does nothing.
        /// </summary>
        private bool _disableChangesWhilePerformingUpgrade = false;
        private bool _dataGridRowDetailsExpand = false;
        private bool _dataGridRowDetailsToastPopup = false;
        private bool _isTheDeviceAddedbyNetworkScanning = false;
        private bool _enableSelectForUpgrade = true;

        private string _firmwareupfFilePath = string.Empty;
        private string _bootupfFilePath = string.Empty;
        /// <summary>
        /// These four auto-properties raise no notification. DeviceTypeForUpgradePlugin drives the
        /// per-type switches below, and BonjourService is read by IsInFirmwareUpgradeMode.
        /// </summary>
        public bool DiagnosticsInProgress { get; set; }
        public string DeviceTypeID { get; set; }
        public string DeviceTypeForUpgradePlugin { get; set; }
        public string BonjourService { get; set; }

        public string CloneFile
        {
            get
            {
                return _cloneFile;
            }

            set
            {
                // While the lock is on, the value is dropped but the notification still fires, so
                // a bound view reads back and shows the kept file.
                if (_disableChangesWhilePerformingUpgrade == false)
                {
                    _cloneFile = value;
                }
                Notify("CloneFile");
            }

        }

        public bool RetainDeviceCommsParameter
        {
            get
            {
                return _retainDeviceCommsParameter;
            }

            set
            {
                // While the lock is on, the assignment is ignored and no notification is raised.
                // Otherwise the cases that assign true force it on whatever is passed, and all
                // other types, including unknown or null ones through default, take the value as
                // given. E.g. assigning false to a forced type stores true and notifies, so a
                // bound checkbox goes back to checked.
                if (_disableChangesWhilePerformingUpgrade == false)
                {

                    switch (DeviceTypeForUpgradePlugin)
                    {
                        case "Mini8":
                            _retainDeviceCommsParameter = true; break;

                        case "EPack":
                        case "EPack2PH":
                        case "EPack3PH":

                            _retainDeviceCommsParameter = value; break;

                        case "EPackLite":
                        case "EPackLite2PH":
                        case "EPackLite3PH":
                            _retainDeviceCommsParameter = value; break;
                        // retain true for 3500 && EPC2000
                        case "EPC2000":
                        case "3500":
                            _retainDeviceCommsParameter = true; break;

                        default:
                            _retainDeviceCommsParameter = value; break;
                    }

                    Notify("RetainDeviceCommsParameter");
                }

            }

        }
        public bool EnableSelectForUpgrade
        {
            get
            {
                return _enableSelectForUpgrade;
            }

            set
            {
                // Follows the same lock pattern as CloneFile: the value is dropped during an
                // upgrade, but the notification is still raised.
                if (_disableChangesWhilePerformingUpgrade == false)
                {
                    _enableSelectForUpgrade = value;
                }
                Notify("EnableSelectForUpgrade");
            }
        }
     


        public bool EnableConfigOptionsCombobox
        {
            get
            {
                return _enableConfigOptionsCombobox;
            }

            set
            {
                // Gated by the lock, so DisableAllBeforeStartingUpgradeOperation must clear this
                // before it sets the lock.
                if (_disableChangesWhilePerformingUpgrade == false)
                {
                    _enableConfigOptionsCombobox = value;
                }
                Notify("EnableConfigOptionsCombobox");
            }
        }
        public void UpdateCloneConfigOptionsCombobox()
        {
            // Does nothing while the lock is on. Otherwise it re-enables password entry. For every
            // type but the three in the DefaultConfig group, it then switches to UploadNewConfig
            // with combobox and browse button enabled when the load-new-clone flag is set; when
            // the flag is not set, it only enables the combobox and leaves ConfigOptions
            // unchanged. The DefaultConfig group is always set to DefaultConfig with both controls
            // disabled.
            if (DisableChangesWhilePerformingUpgrade == false)
            {
                EnableEnterUpgradeCloningPassword = true;
                switch (DeviceTypeForUpgradePlugin)
                {
                    case "EPack":
                    case "Mini8":
                        // Select only upload new config if exist else select default config and disable
                        if (_enablePerformLoadNewCloneFileOnlyOption == true)
                        {
                            // Assigns through the ConfigOptions property so its setter runs; that
                            // setter enables the browse button only when the option actually
                            // changes, so the explicit assignment covers the unchanged case.
                            ConfigOptions = ConfigOptions.UploadNewConfig; EnableConfigOptionsCombobox = true; EnableGridRowDetailsCloneFileBrowseButton = true;
                        }
                        else
                        {
                            EnableConfigOptionsCombobox = true;
                        }
                        break;

                    case "EPack2PH":
                    case "EPack3PH":
                    // An unknown or null DeviceTypeForUpgradePlugin lands in this default group.
                    default:
                        // Select only upload new config if exist else select default config and disable
                        if (_enablePerformLoadNewCloneFileOnlyOption == true)
                        {
                            ConfigOptions = ConfigOptions.UploadNewConfig; EnableConfigOptionsCombobox = true; EnableGridRowDetailsCloneFileBrowseButton = true;
                        }
                        else
                        {
                            EnableConfigOptionsCombobox = true;
                        }
                        break;

                    case "EPackLite":
                    case "EPackLite2PH":
                    case "EPackLite3PH":
                        // Going through the setter, a change to DefaultConfig also forces
                        // RetainDeviceCommsParameter true.
                        this.ConfigOptions = ConfigOptions.DefaultConfig; EnableConfigOptionsCombobox = false; EnableGridRowDetailsCloneFileBrowseButton = false;
                        break;

                    // all comms fw
                    case "EPC2000":
                    case "3500":
                        if (_enablePerformLoadNewCloneFileOnlyOption == true)
                        {
                            ConfigOptions = ConfigOptions.UploadNewConfig; EnableConfigOptionsCombobox = true; EnableGridRowDetailsCloneFileBrowseButton = true;
                        }
                        else
                        {
                            EnableConfigOptionsCombobox = true;
                        }
                        break;
                }
            }
        }
        //USE THIS TWO FUNCTION ONLY CHECK FOR LOAD NEW CLONE FUNCTION
        public bool EnablePerformLoadNewCloneFileOnlyOption()
        {
            // Returns false during an upgrade without changing any state. Otherwise it starts from
            // true, so any unlisted, unknown or null type is allowed, and only the three in the
            // false case are refused. When allowed, it sets the flag and re-runs
            // UpdateCloneConfigOptionsCombobox, which moves the row to UploadNewConfig at once.
            bool bEnableLoadNewCloneFileOnlyOption = true;

            if (_disableChangesWhilePerformingUpgrade == true)
            {
                bEnableLoadNewCloneFileOnlyOption = false;
            }
            else
            {
                switch (DeviceTypeForUpgradePlugin)
                {
                    case "EPack":
                    case "Mini8":
                        bEnableLoadNewCloneFileOnlyOption = true;
                        break;

                    case "EPack2PH":
                    case "EPack3PH":
                        bEnableLoadNewCloneFileOnlyOption = true;
                        break;

                    case "EPackLite":
                    case "EPackLite2PH":
                    case "EPackLite3PH":
                        bEnableLoadNewCloneFileOnlyOption = false;
                        break;

                    // all comms fw
                    case "EPC2000":
                    case "3500":
                        bEnableLoadNewCloneFileOnlyOption = true;
                        break;
                }
                if (bEnableLoadNewCloneFileOnlyOption == true)
                {
                    _enablePerformLoadNewCloneFileOnlyOption = true;
                    UpdateCloneConfigOptionsCombobox();
                }

            }
            return bEnableLoadNewCloneFileOnlyOption;



        }

        public void DisablePerformLoadNewCloneFileOnlyOption(bool _bRevertUploadNewConfig = false)
        {
            // The flag is cleared even during an upgrade, though the
            // UpdateCloneConfigOptionsCombobox call below then does nothing.
            _enablePerformLoadNewCloneFileOnlyOption = false;
            // With the revert argument, an UploadNewConfig choice falls back to RestoreConfig. The
            // ConfigOptions setter has no lock check, so this runs during an upgrade too, and the
            // retain setting it forces to true is then ignored by that setter's own lock.
            if (_bRevertUploadNewConfig == true && ConfigOptions == ConfigOptions.UploadNewConfig) // revert to restore config
            {
                ConfigOptions = ConfigOptions.RestoreConfig;
            }
            // Without the flag, UpdateCloneConfigOptionsCombobox only re-enables the combobox for
            // most types, so the browse button keeps whatever state it had.
            UpdateCloneConfigOptionsCombobox();




        }

        public bool DisableChangesWhilePerformingUpgrade
        {
            get
            {
                return _disableChangesWhilePerformingUpgrade;
            }

            set
            {
                // Setting this only toggles the lock; restoring the enable flags is left to
                // ReenableAllAfterEndOfUpgradeOperation.
                _disableChangesWhilePerformingUpgrade = value;
                Notify("DisableChangesWhilePerformingUpgrade");
            }
        }
        public void DisableAllBeforeStartingUpgradeOperation()
        {

            // Order matters: the enable flags are cleared first because
            // EnableConfigOptionsCombobox ignores assignments once the lock at the end is set.
            EnableEnterUpgradeCloningPassword = false;
            EnableGridRowDetailsCloneFileBrowseButton = false;
            EnableConfigOptionsCombobox = false;
            DisableChangesWhilePerformingUpgrade = true;
        }
        public void ReenableAllAfterEndOfUpgradeOperation()
        {
            // The lock is cleared first because UpdateCloneConfigOptionsCombobox returns early
            // while it is on. The browse button, turned off at the start, comes back only through
            // an UploadNewConfig path.
            DisableChangesWhilePerformingUpgrade = false;
            UpdateCloneConfigOptionsCombobox();
           

        }
        public ConfigOptions ConfigOptions
        {
            get
            {
                return _configOptions;
            }

            set
            {
                // retainSetting checkbox automatic selection while changing cloning option dropdown
                if (_configOptions != value)
                {
                    switch (value)
                    {
                        case ConfigOptions.UploadNewConfig:
                            {
                                EnableGridRowDetailsCloneFileBrowseButton = true;
                                // do nothing user retain earlier setting
                            }
                            break;
                        case ConfigOptions.DefaultConfig: RetainDeviceCommsParameter = true; break;
                        case ConfigOptions.RestoreConfig: RetainDeviceCommsParameter = true; break;
                    }
                }
                // The store and notification happen even when the value is unchanged, and there is
                // no lock check, so code can change the option during an upgrade.
                _configOptions = value;
                Notify("ConfigOptions");
            }
        }

        public void CheckCloneCloneOptionIsValid()
        {
            // Corrects an option the type cannot use. UploadNewConfig just opens the row details,
            // DefaultConfig becomes RestoreConfig for the three types listed there, and
            // RestoreConfig becomes UploadNewConfig for the three in its inner switch. Only one
            // case runs per call, so a type moved from RestoreConfig to UploadNewConfig gets the
            // browse button from the setter but no row-details expansion until the next call.
            switch (this.ConfigOptions)
            {
                case ConfigOptions.UploadNewConfig:
                    DataGridRowDetailsExpand = true;
                    break;

                case ConfigOptions.DefaultConfig:
                    {
                        switch (DeviceTypeForUpgradePlugin)
                        {
                            case "Mini8":
                            case "EPC2000":
                            case "3500":
                                this.ConfigOptions = ConfigOptions.RestoreConfig;
                                break;
                        }
                    }
                    break;

                case ConfigOptions.RestoreConfig:
                    {
                        switch (DeviceTypeForUpgradePlugin)
                        {

                            case "EPackLite":
                            case "EPackLite2PH":
                            case "EPackLite3PH":
                                this.ConfigOptions = ConfigOptions.UploadNewConfig;
                                break;


                        }
                    }
                    break;
            }
        }
        public DeviceInfo DeviceInfo
        {
            get
            {
                return _deviceInfo;
            }
            set
            {
                _deviceInfo = value;
                Notify("DeviceInfo");
            }
        }
        public DiagnosticInfo DiagnosticInfo
        {
            get
            {
                return _diagnosticInfo;
            }
            set
            {
                _diagnosticInfo = value;
                Notify("DiagnosticInfo");
            }
        }
        public CommsParameter DeviceCommsParameter
        {
            get
            {
                return _deviceComms;
            }
            set
            {
                _deviceComms = value;
                Notify("DeviceCommsParameter");
            }
        }

        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                Notify("Status");
                // StatusForUI is derived from Status, so it is notified alongside it.
                Notify("StatusForUI");
            }
        }

        /// <summary>
        /// status sent to UI is post processed by this property 
        /// </summary>
        public string StatusForUI
        {
            get
            {
                string strStatus = string.Empty;
                // Picks a fixed label by substring, and the first match wins. Contains is
                // case-sensitive, so "Device Unavailable" misses the "Available" test and yields
                // "Unavailable", and "Firmware upgrade successful" yields "Upgrade Successful".
                // Any unmatched text, including the empty initial value, yields "Available".
                if (this.Status.Contains("Available"))
                {
                    strStatus = "Available";
                }
                else if (this.Status.Contains("Upgrade Not Started") || this.Status.Contains("Upgrade Not Performed"))
                {
                    strStatus = "Upgrade Not Started";
                }
                else if (this.Status.Contains("Unavailable"))
                {
                    strStatus = "Unavailable";
                }
                else if (this.Status.Contains("Upgrade in Progress..."))
                {
                    strStatus = "Upgrade in Progress...";
                }
                else if (this.Status.Contains("upgrade unsuccessful") || this.Status.Contains("Upgrade unsuccessful"))
                {
                    strStatus = "Upgrade unsuccessful";
                }
                else if (this.Status.Contains("upgrade successful"))
                {
                    strStatus = "Upgrade Successful";
                }
                else if (this.Status.Contains("Loading of clone file is completed"))
                {
                    strStatus = "Upgrade Successful";
                }
                else if (this.Status.Contains("Loading of clone file unsuccessful"))
                {
                    strStatus = "Upgrade unsuccessful";
                }
                else
                {
                    strStatus = "Available";
                }

                return strStatus;
            }
            set
            {
                // Writes through Status so both notifications fire; the next read returns the
                // mapped label, not the assigned text.
                this.Status = value;
            }
        }


        /// <summary>
        /// tool tip for status column
        /// </summary>
        public string StatusColumnToolTip
        {
            get
            {
                return _statusColumnToolTip;
            }
            set
            {
                _statusColumnToolTip = value;
                Notify("StatusColumnToolTip");
            }
        }
        public string ProgressInfo
        {
            get
            {
                return _progressInfo;
            }
            set
            {
                _progressInfo = value;
                Notify("ProgressInfo");
            }
        }
        public string SuggestedUpgrade
        {
            get
            {
                return _suggestedUpgrade;
            }

            set
            {
                _suggestedUpgrade = value;
                Notify("SuggestedUpgrade");
            }

        }
        public bool EnableEnterUpgradeCloningPassword
        {
            get
            {
                return _enableEnterUpgradeCloningPassword;
            }

            set
            {
                // Not gated by the lock, which lets DisableAllBeforeStartingUpgradeOperation clear
                // it.
                _enableEnterUpgradeCloningPassword = value;
                Notify("EnableEnterUpgradeCloningPassword");
            }

        }

        public bool EnableGridRowDetailsCloneFileBrowseButton
        {
            get
            {
                return _enableGridRowDetailsCloneFileBrowseButton;
            }

            set
            {
                // Also not gated by the lock; only the ConfigOptions setter and the combobox
                // update turn it back on.
                _enableGridRowDetailsCloneFileBrowseButton = value;
                Notify("EnableGridRowDetailsCloneFileBrowseButton");
            }

        }

        public bool DataGridRowDetailsExpand
        {
            get
            {
                return _dataGridRowDetailsExpand;
            }

            set
            {
                _dataGridRowDetailsExpand = value;
                Notify("DataGridRowDetailsExpand");
            }

        }
        public bool DataGridRowDetailsToastPopup
        {
            get
            {
                return _dataGridRowDetailsToastPopup;
            }

            set
            {
                _dataGridRowDetailsToastPopup = value;
                Notify("DataGridRowDetailsToastPopup");
            }

        }
        public string VersionToUpgrade
        {
            get
            {
                return _versionToUpgrade;
            }

            set
            {
                _versionToUpgrade = value;
                Notify("VersionToUpgrade");
            }

        }
        public int VersionToUpgradeHex
        {
            get
            {
                return _versionToUpgradeHex;
            }

            set
            {
                _versionToUpgradeHex = value;
                Notify("VersionToUpgradeHex");
            }

        }
        public bool SelectForUpgrade
        {
            get
            {
                return _selectForUpgrade;
            }

            set
            {
                // Unlike EnableSelectForUpgrade, this setter is not gated by the lock.
                _selectForUpgrade = value;
                Notify("SelectForUpgrade");
            }

        }
        public string PassCode
        {
            get
            {
                return _passCode;
            }

            set
            {
                _passCode = value;
                Notify("PassCode");
            }

        }
        public string NewCommsConfigPassword
        {
            get
            {
                return _newCommsConfigPassword;
            }

            set
            {
                _newCommsConfigPassword = value;
                Notify("NewCommsConfigPassword");
            }

        }
        public string LogItems
        {
            get
            {
                return _logItems;
            }

            set
            {
                _logItems = value;
                Notify("LogItems");
            }

        }
        public void AppendLogItems(string newEntry)
        {
            // Goes through the LogItems setter, so each entry builds a new string and raises one
            // notification; "a" then "b" gives "a", newline, "b", newline.
            LogItems = LogItems + (newEntry + System.Environment.NewLine);
        }
        public string TemplateName
        {
            get
            {
                return _templateName;
            }

            set
            {
                _templateName = value;
                Notify("TemplateName");
            }

        }
        public string this[string propertyName]
        {
            get
            {
                // Per-property validation for IDataErrorInfo: only PassCode is checked, and only
                // the exact empty string fails, so null and whitespace compare unequal to "" and
                // pass. Every other property returns the empty string, which means no error.
                if (propertyName == "PassCode")
                {
                    if (PassCode == "")
                    {
                        return "Please enter valid Passcode";
                    }
                }

                return string.Empty;
            }
        }

        public string Error
        {
            // Always null, so the object reports no whole-object error and only the indexer's
            // per-property message shows.
            get { return null; }
        }
        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                Notify("Progress");
            }
        }
        public bool IsTheDeviceAddedbyNetworkScanning
        {
            get
            {
                return _isTheDeviceAddedbyNetworkScanning;
            }

            set
            {
                _isTheDeviceAddedbyNetworkScanning = value;
                Notify("IsTheDeviceAddedbyNetworkScanning");
            }

        }
        public bool IsInFirmwareUpgradeMode()
        {


            // True when the service text contains the upgrade service type string; BonjourService
            // must be set before this is called.
            if (BonjourService.Contains("_upgevritor._tcp."))
            {
                return true;
            }


            return false;
        }

        public string firmwareupfFilePath
        {
            get
            {
                return _firmwareupfFilePath;
            }
            // Unlike most properties here, this setter and the one for bootupfFilePath raise no
            // notification.
            set
            {
                _firmwareupfFilePath = value;
            }
        }

        public string bootupfFilePath
        {
            get
            {
                return _bootupfFilePath;
            }
            set
            {
                _bootupfFilePath = value;
            }
        }

    }
}
