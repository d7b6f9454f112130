/*
 * Sends a poll command for one computer through Global.Instance.CC5.SendCommand, using the command
 * number parsed from a resource string and passing the computer's 64-bit flag as lowercase "true"
 * or "false".
 */
using LabTech.Extensions;
using LabTech.Interfaces;
using Newtonsoft.Json;
using System;
using DorroZo.Api.Models;
using DorroZo.Core;
using DorroZo.Dashboard.Clients;
using DorroZo.Dashboard.Computers;

namespace DorroZo.Service
{
    public class BelnetiaAction
    {
        public static bool PollManagementConsole(DashboardComputersComputer dashboardcomputer)
        {
            var is64Bit = dashboardcomputer.Is64Bit.ToString().ToLower();
            Global.Instance.CC5.SendCommand(dashboardcomputer.ComputerID, Convert.ToInt32(DorroZo.Properties.Resources.PollManagmentConsoleSvcCommandNumber), is64Bit);
            return true;
        }

        /// <summary>
        /// Takes the ID and flag directly. Both overloads return true once SendCommand returns.
        /// </summary>
        public static bool PollManagementConsole(int computerid, bool is64Bit)
        {
            Global.Instance.CC5.SendCommand(computerid, Convert.ToInt32(DorroZo.Properties.Resources.PollManagmentConsoleSvcCommandNumber), is64Bit.ToString().ToLower());
            return true;
        }
    }
}
