/*
 * Endpoint gather step that reads two values from the WRData Status registry key, joins them into
 * a machine id and sends it to the server under ConfigurationNumber. Initialize must run first
 * because it sets both the host and the logger. ProcessReturn logs whatever the server replies,
 * except one fixed value.
 */
using Properties = DorroZo.Properties;
using System;
using System.Collections.Specialized;
using LabTech.Interfaces;
using Microsoft.Win32;
using SyvoRo.Core;

namespace SyvoRo.LabTech.Endpoint
{
    public class GatherMachineId : IGather
    {
        private IServiceHost5 _host;
        private RaLogger _logger;

        public void Initialize(IServiceHost2 host)
        {
            _host = host as IServiceHost5;
            _logger = new RaLogger();
            _logger.Info("Initialized GatherMachineId");
        }

        public void Decommision()
        {
            _host = null;
        }

        public NameValueCollection GatherData(NameValueCollection status)
        {
            try
            {
                RegistryKey statusKey = null;
                // The pointer size gives the process bitness: a 32-bit process reads the plain
                // path and a 64-bit process reads the Wow6432Node path. Any other size leaves
                // statusKey null, which the missing-id branch below then reports.
                switch (IntPtr.Size * 8)
                {
                    case 32:
                        statusKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WRData\Status", false);
                        break;
                    case 64:
                        statusKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\WRData\Status", false);
                        break;
                }

                var deviceId = statusKey?.GetValue("DeviceMID");
                var instanceId = statusKey?.GetValue("InstanceMID");
                statusKey?.Close();

                if (deviceId != null && instanceId != null)
                {
                    // The result has the form "instance:::device:::device", with the device value
                    // written twice.
                    var machineId = $"{instanceId}:::{deviceId}:::{deviceId}";
                    // The two ":::" separators alone make six characters, so a length of 6 means
                    // both registry values were empty strings.
                    if (machineId.Length == 6)
                    {
                        _logger.Info("Machine ID empty, unable to gather Machine ID");
                        return status;
                    }
                    // The incoming collection is replaced, so only MachineId is sent and returned.
                    status = new NameValueCollection {{"MachineId", machineId}};
                    _host.IGatherProcessSendData(status, ConfigurationNumber);
                    _logger.Info("Successfully sent machine id to server");
                }
                else _logger.Error(new Exception("No Machine ID exists for this endpoint"));
            }
            catch (Exception e)
            {
                // Any failure, such as a registry access error, is logged, and the collection is
                // still returned unchanged.
                _logger.Error(e);
            }

            return status;
        }

        public void ProcessReturn(string data)
        {
            if (data == "911911911") return;
            _logger.Info("Server reported " + data);
        }

        public string Name => Properties.Resources.PluginName + " - Gather Machine Id";

        /// <summary>
        /// The configuration number is parsed from a resource string on every read.
        /// </summary>
        public int ConfigurationNumber => Convert.ToInt32(
            Properties.Resources.GetBelnetiaMachineIdGatherProcessConfigurationNumber);

        public int InventorySection => 6;
    }
}
