/*
 * Reads the antivirus threat history from the registry and returns it in the inventory status
 * collection. Initialize must run first, since it creates the logger that GatherData and
 * ProcessReturn use. GatherData opens the History key for the process bitness. It copies each
 * value whose name is made only of digits into status, logging each one, and then returns the same
 * collection it was given.
 */
using Properties = DorroZo.Properties;
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using LabTech.Interfaces;
using Microsoft.Win32;
using SyvoRo.Core;

namespace SyvoRo.LabTech.Endpoint
{
    /// <summary>
    /// Endpoint side: reads threat history values from the registry and returns them in the
    /// inventory data.
    /// </summary>
    public class GatherActiveThreats : IGather
    {
        private RaLogger _logger;

        public void Initialize(IServiceHost2 host)
        {
            _logger = new RaLogger();
            _logger.Info("Initialized GatherActiveThreats");
        }

        public void Decommision()
        {
        }

        public NameValueCollection GatherData(NameValueCollection status)
        {
            try
            {
                RegistryKey threatKey = null;
                // The process bitness decides whether the 32-bit registry view is read through
                // Wow6432Node.
                switch (IntPtr.Size * 8)
                {
                    case 32:
                        threatKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WRData\Threats\History", false);
                        break;
                    case 64:
                        threatKey =
                            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\WRData\Threats\History", false);
                        break;
                }

                // With no History key, or a pointer size other than 32 or 64 bits, status comes
                // back unchanged.
                if (threatKey == null) return status;
                foreach (var valueName in threatKey.GetValueNames())
                    if (Regex.IsMatch(valueName, @"^\d+$"))
                    {
                        // A value that is not a string is added as null.
                        status.Add(valueName, threatKey.GetValue(valueName) as string);
                        _logger.Info("Adding threat " + valueName + " " + (threatKey.GetValue(valueName) as string));
                    }

                threatKey.Close();
                _logger.Info("Successfully gathered active threats and returned to server");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            // If an exception is thrown, the entries added before it stay in the returned
            // collection.
            return status;
        }

        public void ProcessReturn(string data)
        {
            // This reply code is ignored without logging.
            if (data == "911911911") return;
            _logger.Info("Server reported " + data);
        }

        public string Name => Properties.Resources.PluginName + " - Gather Active Threats";

        public int ConfigurationNumber => Convert.ToInt32(
            Properties.Resources.GetBelnetiaActiveThreatsGatherProcessConfigurationNumber);

        public int InventorySection => 8;
    }
}
