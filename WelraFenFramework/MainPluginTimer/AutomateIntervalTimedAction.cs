/*
 * Schedules one named action of the plug-in timer from a settings row keyed by the plug-in GUID.
 * GetTimerActionInfo reads the action's interval, last-run time and execute-now flag, and
 * CanExecute decides from them whether the action is due. Execute only runs the delegate, while
 * UpdateLastActionExecution stamps the run and clears the flag. Every statement goes through
 * Query, and every column name is built from ActionName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LabTech.Interfaces;

namespace WelraFenFramework.MainPluginTimer
{
    /// <summary>
    /// One action of the <see cref="MainPluginTimer"/>. Its schedule lives in the settings row of
    /// <c>settingsTable</c> that belongs to the plug-in GUID, in the columns
    /// <c>{Action}TimerInterval</c>, <c>Last{Action}Execution</c> and <c>Execute{Action}Now</c>.
    /// </summary>
    public class AutomateIntervalTimedAction : IUpdateTimerActionInfo
    {
        private readonly Action _action;
        private readonly IDatabaseAccess _host;
        private readonly string _settingsTable;
        private readonly string _pluginGuid;

        public AutomateIntervalTimedAction(string actionName, Action action, IDatabaseAccess host, string settingsTable, string pluginGuid)
        {
            // Keeps only letters and digits, so "Cache Data" becomes "CacheData" and the columns
            // read CacheDataTimerInterval, LastCacheDataExecution and ExecuteCacheDataNow.
            ActionName = new string(actionName.Where(char.IsLetterOrDigit).ToArray());
            _action = action;
            _host = host;
            _settingsTable = settingsTable;
            _pluginGuid = pluginGuid;
        }

        public string ActionName { get; }

        public TimerActionInfo GetTimerActionInfo()
        {
            // Only the first row for the GUID is used; any further rows are ignored.
            var row = _host.ParameterizedQuery(Query(
                $"SELECT `{ActionName}TimerInterval`, `Last{ActionName}Execution`, `Execute{ActionName}Now` FROM `{_settingsTable}` WHERE `PluginGuid` = @PluginGuid"))
                .Tables[0].Rows.Cast<System.Data.DataRow>().FirstOrDefault();
            // With no settings row there is no schedule, and CanExecute then reports the action as
            // not due.
            if (row == null) return null;
            // A TIME column arrives as a TimeSpan, and other values are parsed as text, so
            // "00:00:01" gives one second. A NULL flag counts as false, and any nonzero integer
            // counts as true.
            return new TimerActionInfo
            {
                ActionName = ActionName,
                Interval = row[0] is TimeSpan interval ? interval : TimeSpan.Parse(row[0].ToString()),
                LastExecution = row[1] is DBNull ? (DateTime?)null : Convert.ToDateTime(row[1]),
                ExecuteNow = !(row[2] is DBNull) && Convert.ToBoolean(Convert.ToInt32(row[2]))
            };
        }

        public void SetDevicesExecuteNow(bool executeNow)
        {
            _host.ParameterizedNonQuery(Query($"UPDATE `{_settingsTable}` SET `Execute{ActionName}Now` = @Value WHERE `PluginGuid` = @PluginGuid",
                new QueryParameter("@Value", executeNow ? "1" : "0")));
        }

        /// <summary>
        /// Records the run and clears the execute-now flag.
        /// </summary>
        public void UpdateLastActionExecution()
        {
            // Stores local time as "yyyy-MM-dd HH:mm:ss" and resets the flag in the same
            // statement.
            _host.ParameterizedNonQuery(Query($"UPDATE `{_settingsTable}` SET `Last{ActionName}Execution` = @Value, `Execute{ActionName}Now` = 0 WHERE `PluginGuid` = @PluginGuid",
                new QueryParameter("@Value", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))));
        }

        /// <summary>
        /// Due when the execute-now flag is set, when it never ran, or when its interval has passed
        /// since the last run.
        /// </summary>
        public bool CanExecute()
        {
            var info = GetTimerActionInfo();
            if (info == null) return false;
            // With a one-hour interval and a last run at 10:00, the action is due from 11:00
            // onward.
            return info.ExecuteNow || info.LastExecution == null || DateTime.Now - info.LastExecution.Value >= info.Interval;
        }

        public void Execute()
        {
            _action();
        }

        private ParameterizedQuery Query(string sql, params IQueryParameter[] parameters)
        {
            return new ParameterizedQuery
            {
                Query = sql,
                Parameters = new List<IQueryParameter>(parameters) { new QueryParameter("@PluginGuid", _pluginGuid) }
            };
        }
    }
}
