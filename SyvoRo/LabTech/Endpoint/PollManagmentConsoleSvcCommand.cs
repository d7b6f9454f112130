/*
 * Service command that asks the local agent to poll its management console by setting the
 * UpdateNow DWORD to 1 under the WRData Actions registry key. The parameters text, read as a
 * boolean, chooses between the Wow6432Node path (true) and the plain path (false). Success returns
 * "OK" with error level 0, and any exception returns its message with error level 1.
 */
using Properties = DorroZo.Properties;
using LabTech.Interfaces;
using Microsoft.Win32;
using System;
using SyvoRo.Core;
using Global = DorroZo.Core.Global;

namespace SyvoRo.LabTech.Endpoint
{
    public class PollManagmentConsoleSvcCommand : ISvcCommand
    {
        public void Initialize(IServiceHost2 host)
        {
            Global.Instance.Logger.Info("initialized PollManagmentConsoleSvcCommand");
        }

        public void Decommision()
        {
        }

        public string ExecuteCommand(string parameters, ref int errorLevel)
        {
            try
            {
                // Convert.ToBoolean accepts "true" or "false" in any case and maps null to false.
                // Any other text throws a FormatException, which is reported through the catch
                // below.
                if (Convert.ToBoolean(parameters))
                {
                    var key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\WRData\Actions", true);
                    // OpenSubKey returns null when the key is missing, so SetValue then throws,
                    // and the catch reports that as error level 1.
                    key.SetValue("UpdateNow", 1, RegistryValueKind.DWord);
                    key.Close();
                }
                else
                {
                    var key = Registry.LocalMachine.OpenSubKey(@"Software\WRData\Actions", true);
                    key.SetValue("UpdateNow", 1, RegistryValueKind.DWord);
                    key.Close();
                }

                errorLevel = 0;
                return "OK";
            }
            catch (Exception e)
            {
                errorLevel = 1;
                return e.Message;
            }
        }

        public object MessageFromTray(int consoleNumber, object parameters)
        {
            return null;
        }

        public string Name => "Belnetia  SecureAnywhere - Poll Management Console";

        public int CommandNumber => Convert.ToInt32(
            Properties.Resources.PollManagmentConsoleSvcCommandNumber);
    }

}
