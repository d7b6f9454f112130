/*
 * Queued script run tied to pendingscripts. It records which script runs, on which computer and
 * client, and when it next runs, with priority, parameters and repeat state.
 */
using System;
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("pendingscripts")]
    public class PendingScripts
    {
        /// <summary>
        /// Nullable so a new entry can be stored without an ID.
        /// </summary>
        public int? PendingScriptID { get; set; }
        public int ScheduledID { get; set; }
        public int ScriptID { get; set; }
        public int ComputerID { get; set; }
        public int TargetComputerID { get; set; }
        public int ClientID { get; set; }
        public DateTime NextRun { get; set; }
        public int Priority { get; set; }
        public string Parameters { get; set; }
        public int RepeatCount { get; set; }
        public int Offset { get; set; }
    }
}
