using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using LabTech.Interfaces;
using DorroZo.Core;

namespace DorroZo.Tabs.Computer.ComputerSystem
{
    /// <summary>
    /// View model of the computer system page: the host commands queued for the computer, with
    /// their names and status.
    /// </summary>
    public class ComputerTabComputerSystemDataContext : INotifyPropertyChanged
    {
        public int ComputerId { get; set; }

        public ObservableCollection<ComputerCommand> Commands { get; private set; } = new ObservableCollection<ComputerCommand>();

        public event PropertyChangedEventHandler PropertyChanged;

        public void Refresh()
        {
            try
            {
                var rows = Global.Instance.Host.ParameterizedQuery(new ParameterizedQuery
                {
                    Query = "SELECT COALESCE(r.`Name`, CAST(c.`Command` AS CHAR)) AS `Name`, c.`Status` FROM `commands` c " +
                            "LEFT JOIN `remotecommands` r ON r.`ID` = c.`Command` WHERE c.`ComputerID` = @ComputerID ORDER BY c.`CmdID` DESC",
                    Parameters = new List<IQueryParameter> { new QueryParameter("@ComputerID", ComputerId.ToString()) }
                });
                var commands = new ObservableCollection<ComputerCommand>();
                foreach (DataRow row in rows.Tables[0].Rows)
                {
                    commands.Add(new ComputerCommand { Name = row["Name"].ToString(), Status = row["Status"].ToString() });
                }
                Commands = commands;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Commands)));
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e, "Failed to load the commands of computer " + ComputerId);
            }
        }
    }

    public class ComputerCommand
    {
        public string Name { get; set; }
        public string Status { get; set; }
    }
}
