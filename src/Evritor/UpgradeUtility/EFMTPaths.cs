using System;
using System.IO;

namespace Evritor.UpgradeUtility
{
    public static class EFMTPaths
    {
        /// <summary>
        /// The full path of a folder of the tool's, given relative to the user's local application
        /// data folder; e.g. @"Evritor\EvritorFirmwareManagementTool\CloneFiles".
        /// </summary>
        public static string GetEFMTWorkingFolder(string relativeFolder)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), relativeFolder);
        }
    }
}
