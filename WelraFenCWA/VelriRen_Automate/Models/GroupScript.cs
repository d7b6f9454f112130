/*
 * Schedule of a script on a group, tied to groupscripts: run time, repeat and distribution
 * settings, offline handling and audit fields.
 */
using System;
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("groupscripts")]
    public class GroupScript
    {
        /// <summary>
        /// Nullable ID so a new schedule can be written without one.
        /// </summary>
        public int? GScriptID { get; set; }
        public int GroupID { get; set; }
        public int ScriptID { get; set; }
        public int ScriptType { get; set; }
        public DateTime RunTime { get; set; }
        public int Repeat { get; set; }
        public int SearchID { get; set; }
        public string Parameters { get; set; }
        public string GroupScriptGuid { get; set; }
        public int IncludeSubGroups { get; set; }
        /// <summary>
        /// Start date and exclusion bounds are nullable DateTime here. ScheduledScripts stores its
        /// exclusion bounds as TimeSpan?, so copying between the two needs a conversion.
        /// </summary>
        public DateTime? EffectiveStartDate { get; set; }
        public DateTime? ExcludeTimeStart { get; set; }
        public DateTime? ExcludeTimeEnd { get; set; }
        public int DistributionWindowType { get; set; }
        public int DistributionWindowAmount { get; set; }
        public int ScheduleType { get; set; }
        public int Interval { get; set; }
        public int ScheduleWeekofMonth { get; set; }
        public int ScheduleDayofWeek { get; set; }
        public int RepeatType { get; set; }
        public int RepeatAmount { get; set; }
        public int RepeatStopAfter { get; set; }
        /// <summary>
        /// Offline and time-zone switches are plain ints, not bools, so any integer is accepted.
        /// </summary>
        public int SkipOffline { get; set; }
        public int OfflineOnly { get; set; }
        public int WakeOffline { get; set; }
        public int DisableTimeZone { get; set; }
        public int RunScriptOnProbe { get; set; }
        public int Priority { get; set; }
        public string Last_User { get; set; }
        public DateTime Last_Date { get; set; }
        public int ScriptTarget { get; set; }
    }
}
