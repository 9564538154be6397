namespace Evritor.CommonServices
{
    /// <summary>
    /// This class contains the flags which indicate if it is okay to
    /// proceed with an upgrade. Since we don't know the order in which
    /// these events will arrive, we can't proceed with the upgrade until
    /// we're sure that we have all the information required.
    /// </summary>
    public class UpgradeOptions
    {
        public bool BootUpgradeFound { get; set; }
        public bool FirmwareUpgradeFound{ get; set; }
        public bool DeviceUpgradeFound { get; set; }

        public bool BootUpgradeRqd { get; set; }
        public bool FirmwareUpgradeRqd { get; set; }
        public bool DeviceUpgradeRqd { get; set; }
        public bool DeviceDowngrade { get; set; }
        

        public UpgradeOptions()
        {
            BootUpgradeFound = false;
            DeviceUpgradeFound = false;
            FirmwareUpgradeFound = false;
            DeviceDowngrade = false;

            BootUpgradeRqd = false;
            FirmwareUpgradeRqd = false;
            DeviceUpgradeRqd = false;
        }
    }

     
}
