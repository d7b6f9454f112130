/*
 * Periodic server sync that finds computers still needing a machine id and sends each one command
 * 21 with empty parameters. Failures are logged, and any exception ends the remaining sends.
 */
using Properties = DorroZo.Properties;
using System;
using LabTech.Interfaces;
using SyvoRo.Core;
using Global = DorroZo.Core.Global;

namespace SyvoRo.LabTech.Server
{
    public class Sync2 : ISync2
    {
        private IControlCenter _host;

        public void Initialize(IControlCenter host)
        {
            _host = host;
        }

        public void Decommision()
        {
        }

        public void Syncronize()
        {
            try
            {

                // Only non-mac machines that list software matching "Belnetia SecureAnywhere" are
                // picked.
                var queryComputerIDs = "SELECT DISTINCT c.ComputerId FROM computers c LEFT JOIN software s ON s.computerID = c.ComputerID LEFT JOIN `plugin_belnetia_sa_cd_consolegsm` pc ON s.`ComputerID` = pc.`ComputerId` WHERE(pc.`MachineId`='' OR pc.`MachineId` IS NULL) AND s.`Name` LIKE '%Belnetia SecureAnywhere%' AND c.OS NOT LIKE '%mac%';";
                


                var computerIds = _host.GetValues(queryComputerIDs);
                // Returns early when the query finds no computers.
                if (computerIds.Count <= 0) return;
                foreach (string result in computerIds)
                {
                    var computerId = Convert.ToInt32(result);
                    // Commands go out one computer at a time, so an exception stops the loop and
                    // later computers wait for the next run.
                    _host.SendCommand(computerId, 21, "");
                    Global.Instance.Logger.Info($"Sending software update command to gather machine id for computer: {computerId}");
                }
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }


        public string Name => "Sync2 - " + Properties.Resources.PluginName;
    }
}
