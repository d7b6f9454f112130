/*
 * Holds an endpoint's scheduled scan settings and its number of scans in progress.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaSkyStatusScheduling
    {
        public bool ScheduledScansEnabled { get; set; }
        /// <summary>
        /// The frequency is an int code, while the time is kept as a string.
        /// </summary>
        public int ScheduledScanFrequency { get; set; }
        public string ScheduledScanTime { get; set; }
        public bool ScanWhenIdle { get; set; }
        public bool ScanOnBootup { get; set; }
        public int ActiveScans { get; set; }
    }
}
