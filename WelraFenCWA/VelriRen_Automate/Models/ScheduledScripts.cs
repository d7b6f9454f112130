/*
 * Row of the ScheduledScripts table describing when and how a script runs for a client, location,
 * computer or group. The constructor fills in defaults, so callers set only the fields they
 * change. Fields it does not touch keep the C# type defaults: 0, null or DateTime.MinValue.
 */
using System;
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("ScheduledScripts")]
    public class ScheduledScripts
    {
        public ScheduledScripts()
        {
            ClientID = 0;
            LocationID = 0;
            // GroupID is a string, so its default is the text "0", not the number.
            GroupID = "0";
            IncludeSubGroups = 0;
            SearchID = 0;
            Disabled = 0;
            EffectiveEndDate = null;
            EffectiveOccurrences = 0;
            // The non-zero defaults are DistributionWindowType 2, ScheduleType 1, SkipOffline 1,
            // DisableTimeZone 1 and Priority 10. Every other value set here is 0, empty or null.
            DistributionWindowType = 2;
            DistributionWindowAmount = 0;
            // Each DateTime.Now call reads local time separately, so EffectiveStartDate, NextRun,
            // NextSchedule and Last_Date can differ by a few ticks.
            EffectiveStartDate = DateTime.Now;
            NextRun = DateTime.Now;
            ScheduleType = 1;
            ExcludeTimeStart = null;
            ExcludeTimeEnd = null;
            Interval = 0;
            ScheduleWeekofMonth = 0;
            ScheduleDayofWeek = 0;
            RepeatType = 0;
            RepeatAmount = 0;
            RepeatStopAfter = 0;
            NextSchedule = DateTime.Now;
            SkipOffline = 1;
            OfflineOnly = 0;
            WakeOffline = 0;
            WakeScript = 0;
            DisableTimeZone = 1;
            RunScriptOnProbe = 0;
            Parameters = "";
            Priority = 10;
            TimeZoneAdd = 0;
            Last_Date = DateTime.Now;
        }

        /// <summary>
        /// ScheduledID, ComputerID, ScriptID, Repeat, GroupScriptID and Occurrences are not set by
        /// the constructor and stay 0; Last_User and Exclusions stay null.
        /// </summary>
        public int ScheduledID { get; set; }
        public int ClientID { get; set; }
        public int LocationID { get; set; }
        public int ComputerID { get; set; }
        public string GroupID { get; set; }
        public int ScriptID { get; set; }
        public DateTime NextRun { get; set; }
        public int Interval { get; set; }
        public int Repeat { get; set; }
        public string Last_User { get; set; }
        public int TimeZoneAdd { get; set; }
        public DateTime Last_Date { get; set; }
        public string Exclusions { get; set; }
        public string Parameters { get; set; }
        public int Priority { get; set; }
        public int IncludeSubGroups { get; set; }
        public int SearchID { get; set; }
        public int GroupScriptID { get; set; }
        public int Disabled { get; set; }
        public DateTime EffectiveStartDate { get; set; }
        public DateTime? EffectiveEndDate { get; set; }
        public int EffectiveOccurrences { get; set; }
        public TimeSpan? ExcludeTimeStart { get; set; }
        public TimeSpan? ExcludeTimeEnd { get; set; }
        public int DistributionWindowType { get; set; }
        public int DistributionWindowAmount { get; set; }
        public int ScheduleType { get; set; }
        public int ScheduleWeekofMonth { get; set; }
        public int ScheduleDayofWeek { get; set; }
        public int RepeatType { get; set; }
        public int RepeatAmount { get; set; }
        public int RepeatStopAfter { get; set; }
        public int SkipOffline { get; set; }
        public int OfflineOnly { get; set; }
        public int WakeOffline { get; set; }
        public int DisableTimeZone { get; set; }
        public int RunScriptOnProbe { get; set; }
        /// <summary>
        /// WakeScript is decimal, the only non-integer numeric field, and the constructor sets it
        /// to 0.
        /// </summary>
        public decimal WakeScript { get; set; }
        public int Occurrences { get; set; }
        /// <summary>
        /// LastSchedule is the one schedule date the constructor leaves unset, so it reads
        /// DateTime.MinValue.
        /// </summary>
        public DateTime LastSchedule { get; set; }
        public DateTime NextSchedule { get; set; }
    }
}
