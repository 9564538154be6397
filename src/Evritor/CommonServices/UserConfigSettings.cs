using Evritor.UpgradeUtility;
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Evritor.CommonServices
{
    public class UserConfigSettings : NotificationObject, IDataErrorInfo
    {
        /// <summary>
        /// The file path for the clone file, from user
        /// </summary>
        private string _cloneFileSavePath = string.Empty;

        public string CloneFileSavePath
        {
            get { return _cloneFileSavePath; }
            set
            {
                _cloneFileSavePath = value;
                Notify("CloneFileSavePath");
            }
        }

        /// <summary>
        /// Indicates wether to retain the cloned file  after the upgrade or not. Default value is True 
        /// </summary>
        private bool _retainCloneFileAfterUpgrade = true;

        /// <summary>
        /// retain cloned file  after the upgrade
        /// </summary>
        public bool RetainCloneFileAfterUpgrade
        {
            get { return _retainCloneFileAfterUpgrade; }
            set
            {
                _retainCloneFileAfterUpgrade = value;
                Notify("RetainCloneFileAfterUpgrade");
            }
        }

        /// <summary>
        /// Indicates wether the clone file saved in CloneFileSavePath can be considered or not. Done to load the clone from file system to complete the upgrade of device if there is a power failure 
        /// </summary>
        private bool _isTheSavedCloneFileCanBeLoaded = true;

        /// <summary>
        /// Consider the clone file which is saved in the file system to  upgrade the device for an uncompleted upgrade 
        /// </summary>
        public bool IsTheSavedCloneFileCanBeLoaded
        {
            get { return _isTheSavedCloneFileCanBeLoaded; }
            set
            {
                _isTheSavedCloneFileCanBeLoaded = value;
                Notify("IsTheSavedCloneFileCanBeLoaded");
            }
        }

        /// <summary>
        /// Indicates wether to retain the cloned file which is saved in a perticular file location after a failed upgrade or not
        /// </summary>
        private bool _retainSavedCloneFile = true;

        /// <summary>
        /// Retain the cloned file after a failed upgrade
        /// </summary>
        public bool RetainSavedCloneFile
        {
            get { return _retainSavedCloneFile; }
            set
            {
                _retainSavedCloneFile = value;
                Notify("RetainSavedCloneFile");
            }
        }

        /// <summary>
        /// Indicates the timeOut value for TFTP resend mechanism. Default value is 40Sec
        /// </summary>
        private string _tftpRetryWaitTime = "40";

        /// <summary>
        /// Time to wait between each try
        /// </summary>
        public string TftpRetryWaitTime
        {
            get { return _tftpRetryWaitTime; }
            set
            {
                _tftpRetryWaitTime = value;
                Notify("TftpRetryWaitTime");
                if (this["TftpRetryWaitTime"].Length == 0)
                {
                    AddUpdateAppSettings("TftpRetryWaitTime", TftpRetryWaitTime);
                }
            }
        }

        /// <summary>
        /// Indicates the timeOut value for monitoring mechanism for a device to go to FUP mode. Heavy configurable devices takes longer time the default value is 15 sec for Small configurable device
        /// </summary>
        private string _timeToWaitForTheDeviceToGoToFUPmode = "15";

        /// <summary>
        /// The time to wait for a device like CEC_H to reboot (go to FUP mode) after firmware upgrade
        /// </summary>
        public string TimeToWaitForTheDeviceToGoToFUPmode
        {
            get { return _timeToWaitForTheDeviceToGoToFUPmode; }
            set
            {
                _timeToWaitForTheDeviceToGoToFUPmode = value;
                Notify("TimeToWaitForTheDeviceToGoToFUPmode");
                if (this["TimeToWaitForTheDeviceToGoToFUPmode"].Length == 0)
                {
                    AddUpdateAppSettings("TimeToWaitForTheDeviceToGoToFUPmode", TimeToWaitForTheDeviceToGoToFUPmode);
                }
            }
        }

        public UserConfigSettings()
        {
            try
            {
                // The Default folder to save the clone file , the user can change it from the options dialog
                string cloneFileFolderPath = EFMTPaths.GetEFMTWorkingFolder(@"Evritor\EvritorFirmwareManagementTool\CloneFiles");
                if (!Directory.Exists(cloneFileFolderPath))
                {
                    Directory.CreateDirectory(cloneFileFolderPath);
                }
                CloneFileSavePath = cloneFileFolderPath + "\\";

                // Save the default timeOut values
                AddUpdateAppSettings("TftpRetryWaitTime", _tftpRetryWaitTime);
                AddUpdateAppSettings("TimeToWaitForTheDeviceToGoToFUPmode", _timeToWaitForTheDeviceToGoToFUPmode);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Set the app settings key and values
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void AddUpdateAppSettings(string key, string value)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                configFile.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
            }
        }

        /// <summary>
        /// Read the config file settings
        /// </summary>
        /// <param name="key"></param>
        private void ReadSetting(string key)
        {
            try
            {
                var appSettings = ConfigurationManager.AppSettings;
                var result = appSettings[key];
            }
            catch (ConfigurationErrorsException)
            {
            }
        }

        #region IDataErrorInfo Members

        public string Error
        {
            get { return null; }
        }

        public string this[string propertyName]
        {
            get
            {
                try
                {
                    string result = string.Empty;

                    if (propertyName == "TftpRetryWaitTime")
                    {
                        if (string.IsNullOrEmpty(TftpRetryWaitTime))
                        {
                            TftpRetryWaitTime = "40";
                        }
                        int timeOut = int.Parse(TftpRetryWaitTime);

                        if (timeOut < 30)
                        {
                            return " Minimum timeout  is 30 sec";
                        }
                        if (timeOut > 255)
                        {
                            return " Maximum timeout  is  255 sec";
                        }
                        return result;
                    }

                    if (propertyName == "TimeToWaitForTheDeviceToGoToFUPmode")
                    {
                        if (string.IsNullOrEmpty(TimeToWaitForTheDeviceToGoToFUPmode))
                        {
                            TimeToWaitForTheDeviceToGoToFUPmode = "15";
                        }
                        int timeOut = int.Parse(TimeToWaitForTheDeviceToGoToFUPmode);

                        if (timeOut < 15)
                        {
                            return " Minimum timeout  is 15 sec";
                        }
                        if (timeOut > 60)
                        {
                            return " Maximum timeout  is  60 sec";
                        }
                        return result;
                    }
                    return string.Empty;
                }
                catch (Exception)
                {
                    return " Timeout must be a whole number of seconds";
                }
            }
        }

        #endregion
    }
}
