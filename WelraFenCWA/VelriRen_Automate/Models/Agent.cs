/*
 * Settable record for a row of the agents table, with check settings, alert settings and run
 * history.
 */
using System;
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("agents")]
    public class Agent
    {
        /// <summary>
        /// Nullable so a record not yet stored can carry no ID; every other numeric field defaults
        /// to 0 when unset.
        /// </summary>
        public int? AgentID { get; set; }
        public string Name { get; set; }
        public int LocID { get; set; }
        public int ClientID { get; set; }
        public int ComputerID { get; set; }
        public string DriveID { get; set; }
        public int CheckAction { get; set; }
        public int AlertAction { get; set; }
        public string AlertMessage { get; set; }
        public int ContactID { get; set; }
        public int interval { get; set; }
        public string Where { get; set; }
        public string What { get; set; }
        public string DataOut { get; set; }
        public int Comparor { get; set; }
        public string DataIn { get; set; }
        /// <summary>
        /// Non-nullable, so an unset LastScan, LastFailed or Last_Date stays DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime LastScan { get; set; }
        public DateTime LastFailed { get; set; }
        public int FailCount { get; set; }
        public string IDField { get; set; }
        public int AlertStyle { get; set; }
        public int Changed { get; set; }
        public DateTime Last_Date { get; set; }
        public string Last_User { get; set; }
        public int ReportCategory { get; set; }
        public int TicketCategory { get; set; }
        /// <summary>
        /// Flags and the other int codes are held as raw numbers, with no enum here to constrain
        /// them.
        /// </summary>
        public int Flags { get; set; }
        public string GUID { get; set; }
        public string AgentDefaultGUID { get; set; }
        public int WarningCount { get; set; }
        public int DeviceId { get; set; }
    }
}
