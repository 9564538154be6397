/*
 * Runs the library's upgrade checks for one package folder and one device from the command line
 * and prints each result. It reads the package and verifies its files first. It then builds a
 * device row from the type ID and firmware version and passes it to HandleUpgradeOptions for a
 * suggested upgrade and the list of parts that need one. Last comes the compatibility check, whose
 * message and the row's log items end the output.
 */
using System;
using System.IO;
using Evritor.CommonServices;

namespace Evritor.Example
{
    /// <summary>
    /// Does the tool's part for one upgrade package and one device:
    /// Evritor.Example.exe packageFolder deviceTypeID deviceFirmwareVersion
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: Evritor.Example.exe packageFolder deviceTypeID deviceFirmwareVersion");
                // Exit codes are 2 for a wrong argument count, 1 when the folder holds no package,
                // and 0 after a full run, whatever the checks report.
                return 2;
            }

            // The tool hands the library full paths, as its folder browser gives them.
            string folder = Path.GetFullPath(args[0]);
            var unpack = new UnPackAndVerifyUpgrades();
            IniFileAvailableUpgradeData package = unpack.ExtractIniFileUpgradeData(folder);
            // This takes the data read on the line above, so extraction has to come first.
            if (!unpack.VerifyUnPackedFiles(folder, package))
            {
                Console.WriteLine(folder + " holds no upgrade package");
                return 1;
            }
            Console.WriteLine("Signatures valid:  " + unpack.VerifySignature(folder, package));
            Console.WriteLine("Package:           " + package.DeviceType + " " + package.AvailableVersion
                + " (boot " + package.BootVersion + ", firmware " + package.FirmwareVersion + ", device " + package.DeviceVersion + ")");

            var compatibility = new EvritorDeviceUpgradeCompatibility();
            var row = new FirmwareUpgradeData
            {
                DeviceTypeID = args[1],
                DeviceInfo = new DeviceInfo { Type = compatibility.GetDeviceNameFromDeviceID(args[1]), FW = args[2] },
                VersionToUpgradeHex = unpack.GetHexMajorMinorVersion(args[2].Replace(".", "")),
                SelectForUpgrade = true
            };
            Console.WriteLine("Device:            " + row.DeviceInfo.Type + " " + row.DeviceInfo.FW);

            var upgradeOptions = new HandleUpgradeOptions();
            // This sets row.SuggestedUpgrade, which the next line prints.
            upgradeOptions.UpdateUIwithUpgradeOptionsData(package.AvailableVersion, row);
            Console.WriteLine("Suggested upgrade: " + row.SuggestedUpgrade);

            UpgradeOptions options = upgradeOptions.UpdateUpgradeOptions(package, args[2]);
            Console.WriteLine("Upgrades:          boot " + options.BootUpgradeRqd + ", firmware " + options.FirmwareUpgradeRqd
                + ", device " + options.DeviceUpgradeRqd + ", device downgrade " + options.DeviceDowngrade);

            string message = "";
            bool bootUpgradeFirst = false;
            // The message comes back through ref and is shown only when it is not empty.
            bool compatible = compatibility.IstheDeviceVersionandUPFFileCompatible(row, package, false, false, ref message, ref bootUpgradeFirst, true);
            Console.WriteLine("May go in:         " + compatible + (message.Length > 0 ? " (" + message + ")" : ""));
            Console.Write(row.LogItems);
            return 0;
        }
    }
}
