using System;

namespace WelraFenFramework.MainPluginTimer
{
    /// <summary>
    /// The schedule of one timed action as stored in the plug-in's settings table.
    /// </summary>
    public class TimerActionInfo
    {
        public string ActionName { get; set; }
        public TimeSpan Interval { get; set; }
        public DateTime? LastExecution { get; set; }
        public bool ExecuteNow { get; set; }
    }
}
