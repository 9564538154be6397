using System;
using System.Threading;
using Tftp.Net;
using System.IO;
using Evritor.UpgradeUtility;

namespace Evritor.CommonServices
{
    public class TftpManager
    {
        static AutoResetEvent TransferFinishedEvent = new AutoResetEvent(false);
        public bool flag;

        public string GetDescriptiveStringOfUpgradeType(string UpgradeType)
        {
            //"boot" | "firmware" | "device"

            string descriptivestring = string.Empty;

            if (UpgradeType == "firmware")
            {
                descriptivestring = "Firmware";
            }
            else if (UpgradeType == "device")
            {
                descriptivestring = "Device";
            }

            return descriptivestring;
        }

        public void PerformTFTPfileUpload(string filepath, string UpgradeType, string ipaddress, string firmwarefilename, int iTFTPBlockSize)
        {
            flag = false;
            try
            {
                var client = new TftpClient(ipaddress);

                string tftptransferpath = "";

                string currentWorkDir = Directory.GetCurrentDirectory();

                if (UpgradeType == "firmware")
                {
                    // The firmware 'setup' file that is being moved to the tftp server has to have the name iap.app
                    // This is defined in the experion bootloader which is waiting to use that name to start the
                    // firmware upgrade

                    File.Copy(Path.Combine(filepath, firmwarefilename), Path.Combine(currentWorkDir, "iap.app"), true);
                    tftptransferpath = "iap.app";
                }
                else if (UpgradeType == "device")
                {
                    // The device 'setup' file that is being moved to the tftp server has to have the name epack.app
                    // This is defined in the experion firmware which is waiting to use that name to start the
                    // device (epack) upgrade

                    File.Copy(Path.Combine(filepath, firmwarefilename), Path.Combine(currentWorkDir, "epack.app"), true);
                    tftptransferpath = "epack.app";
                }

                if (!File.Exists(tftptransferpath))
                {
                    Console.WriteLine("File does not exist");
                }

                ITftpTransfer transfer =
                       client.Upload(tftptransferpath);

                using (var fileStream = new FileStream(tftptransferpath, FileMode.Open, FileAccess.Read))
                {
                    StartTransfer(transfer, fileStream, iTFTPBlockSize);

                    TransferFinishedEvent.WaitOne();
                }

                // A delay after the Firmware TFTP transfer, before the device is reset.
                // The delay is to allow epack to finish loading the firmware file into memory
                // before device starts to reset.
                Thread.Sleep(250);
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
            }
        }

        public void StartTransfer(ITftpTransfer transfer, Stream stream, int iTFTPBlockSize)
        {

            transfer.OnProgress += transfer_OnProgress;
            transfer.OnError += transfer_OnError;
            transfer.OnFinished += transfer_OnFinshed;
            transfer.TransferMode = TftpTransferMode.octet;
            transfer.BlockSize = iTFTPBlockSize;


            transfer.Start(stream);
        }

        public void transfer_OnProgress(ITftpTransfer transfer, TftpTransferProgress progress)
        {
            flag = false;
        }

        public void transfer_OnError(ITftpTransfer transfer, TftpTransferError error)
        {
            LogManager.WriteMessage("TFTP Transfer unsuccessful: " + error);
            flag = false;
            TransferFinishedEvent.Set();
        }

        public void transfer_OnFinshed(ITftpTransfer transfer)
        {
            LogManager.WriteMessage("TFTP Transfer succeeded.");
            flag = true;
            TransferFinishedEvent.Set();
        }

        public bool GetTFTPfileUploadStatus()
        {
            return flag;
        }

        public bool DoTFTPUpgrade(string extractpath, string upgradetype, string ipaddress, string firmwarefilename, EurombusOPCService eurombusOPCService, FirmwareUpgradeData item, int idefaultTFTPBlockSize = 128, bool breduceTFTPBlockSizeOnRetry = false)
        {
            bool bFinalSuccess = false;

            try
            {
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    if (attempt > 0)
                    {
                        // add extra delay on retry
                        System.Threading.Thread.Sleep(250 * (1 + attempt));

                        // bootloader could have closed the http server
                        // so we need to try re-enabling it again

                        eurombusOPCService.EnableHTTPServer(item, true);
                    }

                    // add extra delay for each retry
                    System.Threading.Thread.Sleep(250 * (1 + attempt));

                    PerformTFTPfileUpload(extractpath, upgradetype, ipaddress, firmwarefilename, idefaultTFTPBlockSize);

                    // add extra delay for each retry
                    System.Threading.Thread.Sleep(250 * (1 + attempt));

                    var tftpupload = GetTFTPfileUploadStatus();

                    if (tftpupload)
                    {
                        bFinalSuccess = true;
                        break;
                    }
                    else
                    {
                        if(breduceTFTPBlockSizeOnRetry)
                        {
                            idefaultTFTPBlockSize /= 2;
                        }

                        if (attempt < 2)
                        {
                            LogManager.WriteMessage("TFTP Upload unsuccessful - retrying with TFTP block write size of " + idefaultTFTPBlockSize.ToString());
                        }
                        else
                        {
                            LogManager.WriteMessage("TFTP Upload unsuccessful when using TFTP block write size of " + idefaultTFTPBlockSize.ToString());
                        }
                    }
                }

                return bFinalSuccess;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
