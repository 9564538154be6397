/*
 * Stand-in for the OPC server's COM class EurombusOPCManagerLib.EurombusOPCManager: the server
 * program and the devices it talks to are not on these machines. It keeps one process-wide state,
 * as the out-of-process server serves all its clients: the devices loaded (by OPC root
 * "port.device"), each with its network name, OPC items (tag to text), config-mode and
 * firmware-upgrade-mode flags and passcode; the MODBUS registers written to each network address;
 * and the installed device descriptions (IDMs), read from installed-idms.txt in the current folder
 * ("type version" a line). A device that does not answer (unknown root, address, register or tag)
 * throws. Each call raises EurombusOPCOnLogUpdate with a line that says what it did.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EurombusOPCManagerLib
{
    public class EurombusOPCManager
    {
        private class Device
        {
            public string NetworkName;
            public Dictionary<string, string> Items = new Dictionary<string, string>();
            public bool ConfigMode;
            public bool FirmwareUpgradeMode;
            public string Passcode = "";
        }

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();
        private static readonly Dictionary<string, Dictionary<int, long>> Registers = new Dictionary<string, Dictionary<int, long>>();
        private static readonly HashSet<string> InstalledIdms = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static bool _serverLoaded;

        public event _IEurombusOPCEvents_EurombusOPCOnLogUpdateEventHandler EurombusOPCOnLogUpdate;

        private void Log(string line)
        {
            EurombusOPCOnLogUpdate?.Invoke(line);
        }

        private static Device Find(string opcRoot)
        {
            Device device;
            if (opcRoot == null || !Devices.TryGetValue(opcRoot, out device))
            {
                throw new InvalidOperationException("No device answers at " + opcRoot);
            }
            return device;
        }

        private static bool IsAddressKnown(string address)
        {
            return Registers.ContainsKey(address) || Devices.Values.Any(d => d.NetworkName == address);
        }

        public void LoadOPCServer()
        {
            bool wasLoaded;
            lock (Sync)
            {
                wasLoaded = _serverLoaded;
                _serverLoaded = true;
            }
            Log(wasLoaded ? "OPC server already loaded" : "OPC server loaded");
        }

        public void UnLoadOPCServer()
        {
            lock (Sync) _serverLoaded = false;
            Log("OPC server unloaded");
        }

        public void AddPortAndDevice(string port, string device, string networkName)
        {
            lock (Sync) Devices[port + "." + device] = new Device { NetworkName = networkName };
            Log("Device " + port + "." + device + " loaded for " + networkName);
        }

        public void UnLoadTheDevice(string opcRoot, int waitForUnload)
        {
            lock (Sync)
            {
                Find(opcRoot);
                Devices.Remove(opcRoot);
            }
            Log("Device " + opcRoot + " unloaded");
        }

        public void UnLoadThePort(string port)
        {
            lock (Sync)
            {
                string[] roots = Devices.Keys.Where(root => root.StartsWith(port + ".")).ToArray();
                if (roots.Length == 0)
                {
                    throw new InvalidOperationException("No port " + port);
                }
                foreach (string root in roots)
                {
                    Devices.Remove(root);
                }
            }
            Log("Port " + port + " unloaded");
        }

        public void ReLoadAddressSpace(string opcRoot)
        {
            lock (Sync) Find(opcRoot);
            Log("Address space of " + opcRoot + " reloaded");
        }

        public void PutTheDeviceIntoConfigMode(string opcRoot, string passcode)
        {
            lock (Sync)
            {
                Device device = Find(opcRoot);
                if (device.Passcode.Length > 0 && device.Passcode != passcode)
                {
                    Log("Config mode refused for " + opcRoot + ": wrong passcode");
                    return;
                }
                device.ConfigMode = true;
            }
            Log("Device " + opcRoot + " put into config mode");
        }

        public int SetConfigModePasscode(string opcRoot, string passcode)
        {
            lock (Sync) Find(opcRoot).Passcode = passcode ?? "";
            Log("Config mode passcode of " + opcRoot + " set");
            return 0;
        }

        public int ExitConfigMode(string opcRoot)
        {
            lock (Sync) Find(opcRoot).ConfigMode = false;
            Log("Device " + opcRoot + " left config mode");
            return 0;
        }

        public int IsConfigMode(string opcRoot, string imTag)
        {
            bool configMode;
            lock (Sync) configMode = Find(opcRoot).ConfigMode;
            Log(opcRoot + "." + imTag + (configMode ? " reads config" : " reads operator"));
            return configMode ? 1 : 0;
        }

        public void GetCloneFileFromDevice(string opcRoot, string cloneFile, out string result, string passcode)
        {
            lock (Sync)
            {
                Device device = Find(opcRoot);
                if (!device.ConfigMode)
                {
                    result = "Device is not in config mode";
                }
                else
                {
                    File.WriteAllLines(cloneFile, device.Items.Select(item => item.Key + "=" + item.Value));
                    result = "Success";
                }
            }
            Log("Clone of " + opcRoot + " to " + cloneFile + ": " + result);
        }

        public void RestoreCloneFromFileToDevice(EFMT_DEVICE_TYPE_FAMILY_ENUM family, string cloneFile, string opcRoot, string passcode, out int warnings, out int errors)
        {
            warnings = 0;
            errors = 0;
            lock (Sync)
            {
                Device device = Find(opcRoot);
                foreach (string line in File.ReadAllLines(cloneFile))
                {
                    int equals = line.IndexOf('=');
                    if (equals <= 0)
                    {
                        warnings++;
                    }
                    else if (!device.ConfigMode)
                    {
                        errors++;
                    }
                    else
                    {
                        device.Items[line.Substring(0, equals)] = line.Substring(equals + 1);
                    }
                }
            }
            Log("Clone file " + cloneFile + " restored to " + opcRoot + " with " + warnings + " warnings and " + errors + " errors");
        }

        public void AddPortAndDeviceForSimulation(string deviceName, string cloneFile, out string simOpcRoot)
        {
            var device = new Device { NetworkName = deviceName };
            foreach (string line in File.ReadAllLines(cloneFile).Where(line => line.IndexOf('=') > 0))
            {
                device.Items[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            }
            simOpcRoot = "SIMULATION." + deviceName;
            lock (Sync) Devices[simOpcRoot] = device;
            Log("Simulation " + simOpcRoot + " loaded from " + cloneFile);
        }

        // The communication settings, each group as "tag=value" pairs joined by ';'.
        public void ReadCOMMSParameters(EFMT_DEVICE_TYPE_FAMILY_ENUM family, string opcRoot, out string econet, out string modbus, out string ethernetNameMac, string passcode)
        {
            KeyValuePair<string, string>[] comms;
            lock (Sync) comms = Find(opcRoot).Items.Where(item => item.Key.StartsWith("Comms.")).ToArray();
            Func<Func<string, bool>, string> join = belongs => string.Join(";", comms.Where(item => belongs(item.Key.ToUpperInvariant())).Select(item => item.Key + "=" + item.Value));
            econet = join(tag => tag.Contains("ECONET"));
            modbus = join(tag => tag.Contains("MODBUS"));
            ethernetNameMac = join(tag => !tag.Contains("ECONET") && !tag.Contains("MODBUS"));
            Log("Comms parameters of " + opcRoot + " read");
        }

        public void WriteCOMMSParameters(EFMT_DEVICE_TYPE_FAMILY_ENUM family, string opcRoot, string econet, string modbus, string ethernetNameMac, string passcode)
        {
            lock (Sync)
            {
                Device device = Find(opcRoot);
                foreach (string pair in (econet + ";" + modbus + ";" + ethernetNameMac).Split(';').Where(pair => pair.IndexOf('=') > 0))
                {
                    device.Items[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
                }
            }
            Log("Comms parameters of " + opcRoot + " written");
        }

        public int ReadOPCItemValue(string opcRoot, string tag, out string value)
        {
            lock (Sync)
            {
                if (!Find(opcRoot).Items.TryGetValue(tag, out value))
                {
                    throw new InvalidOperationException("No item " + tag + " in " + opcRoot);
                }
            }
            Log(opcRoot + "." + tag + " read: " + value);
            return 0;
        }

        public int WriteOPCItemValue(string opcRoot, string tag, string value)
        {
            lock (Sync) Find(opcRoot).Items[tag] = value;
            Log(opcRoot + "." + tag + " written: " + value);
            return 0;
        }

        public void PutTheDeviceIntoFUPMode(EFMT_DEVICE_TYPE_FAMILY_ENUM family, string opcRoot, string passcode)
        {
            lock (Sync) Find(opcRoot).FirmwareUpgradeMode = true;
            Log("Device " + opcRoot + " put into firmware upgrade mode");
        }

        public void EnableDisableHTTPserverEPCSeries(string opcRoot, string value, string passcode)
        {
            WriteOPCItemValue(opcRoot, "Comms.HttpEnable", value);
        }

        public int WriteValueDirectlyToDevice(string address, int register, int isFloat, int value)
        {
            lock (Sync)
            {
                if (!Registers.ContainsKey(address))
                {
                    Registers[address] = new Dictionary<int, long>();
                }
                Registers[address][register] = value;
            }
            Log("MODBUS " + address + " register " + register + " written: " + value);
            return 0;
        }

        public long ReadValueDirectlyFromDevice(string address, int register)
        {
            long value = ReadRegister(address, register);
            Log("MODBUS " + address + " register " + register + " read: " + value);
            return value;
        }

        public void BlockReadMODBUSBytesDirectlyFromDevice(string address, int slave, int register, int count, out string words)
        {
            words = string.Join(",", Enumerable.Range(register, count).Select(r => ReadRegister(address, r).ToString("X4")));
            Log("MODBUS " + address + " registers " + register + " to " + (register + count - 1) + " read: " + words);
        }

        private static long ReadRegister(string address, int register)
        {
            lock (Sync)
            {
                Dictionary<int, long> registers;
                long value;
                if (address == null || !Registers.TryGetValue(address, out registers) || !registers.TryGetValue(register, out value))
                {
                    throw new InvalidOperationException("No answer from " + address + " for register " + register);
                }
                return value;
            }
        }

        public void ReloadIDMRegistryInfo()
        {
            lock (Sync)
            {
                InstalledIdms.Clear();
                if (File.Exists("installed-idms.txt"))
                {
                    InstalledIdms.UnionWith(File.ReadAllLines("installed-idms.txt").Select(line => line.Trim()));
                }
            }
            Log("IDM registry info reloaded");
        }

        public void IsIDMInstalled(string deviceType, string majorMinorVersion, out string installed)
        {
            lock (Sync) installed = InstalledIdms.Contains(deviceType + " " + majorMinorVersion) ? "true" : "false";
            Log("IDM " + deviceType + " " + majorMinorVersion + " installed: " + installed);
        }

        public void FindOPCPath(string serialNo, string address, out string opcPath)
        {
            lock (Sync) opcPath = Devices.Where(d => d.Value.NetworkName == address).Select(d => d.Key).FirstOrDefault() ?? "";
            Log("OPC path of " + address + ": " + opcPath);
        }

        public void PurgeBadDevices()
        {
            lock (Sync)
            {
                foreach (string root in Devices.Where(d => string.IsNullOrEmpty(d.Value.NetworkName)).Select(d => d.Key).ToArray())
                {
                    Devices.Remove(root);
                }
            }
            Log("Bad devices purged");
        }

        public int DoesDeviceNeedCommsConfigPasswordSetting(string opcRoot)
        {
            bool needed;
            lock (Sync) needed = Find(opcRoot).Passcode.Length == 0;
            Log("Device " + opcRoot + (needed ? " needs" : " has") + " a comms config password");
            return needed ? 1 : 0;
        }

        public void TCPSocketTest_Connect(string address, int register)
        {
            lock (Sync)
            {
                if (!IsAddressKnown(address))
                {
                    throw new InvalidOperationException("No connection to " + address);
                }
            }
            Log("TCP connection to " + address + " made");
        }

        public void TCPSocketTest_Disconnect()
        {
            Log("TCP connection closed");
        }

        public void DisableCommunicationCommand(string opcRoot, int maxWaitSeconds)
        {
            Log("Communication with " + opcRoot + " disabled for up to " + maxWaitSeconds + " s");
        }

        public int WaitUntilDeviceRestartsTalkingMODBUS(string address, int maxWaitSeconds)
        {
            bool talking;
            lock (Sync) talking = IsAddressKnown(address);
            Log("MODBUS " + address + (talking ? " talking" : " silent"));
            return talking ? 1 : 0;
        }

        public int WaitUntilDeviceRestartsTalkingOPC(string opcRoot, int maxWaitSeconds)
        {
            return Answers(opcRoot, " talking OPC");
        }

        public int WaitUntilDeviceSynchronised(string opcRoot, int maxWaitSeconds)
        {
            return Answers(opcRoot, " synchronised");
        }

        // A device in firmware upgrade mode runs its boot loader, which does not talk OPC.
        private int Answers(string opcRoot, string what)
        {
            Device device;
            bool answers;
            lock (Sync) answers = opcRoot != null && Devices.TryGetValue(opcRoot, out device) && !device.FirmwareUpgradeMode;
            Log("Device " + opcRoot + (answers ? what : " not" + what));
            return answers ? 1 : 0;
        }
    }
}
