/*
 * Records an endpoint's cleanup and scan history: last times as strings, durations and counts as
 * ints, and one running total as a long.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaSkyStatusTimesAndStats
    {
        public string LastGarbageRemovalTime { get; set; }
        public int LastGarbageRemovalSize { get; set; }
        /// <summary>
        /// The running cleanup total is a long, unlike the int used for a single removal, so large
        /// sums fit.
        /// </summary>
        public long TotalGarbageRemovalSize { get; set; }
        public string LastScan { get; set; }
        public int LastScanDuration { get; set; }
        public int LastScanCount { get; set; }
        public int ScanCount { get; set; }
        public int ThreatsRemoved { get; set; }
        /// <summary>
        /// Each scan kind has its own pair of last time and duration, read separately from the
        /// general LastScan fields.
        /// </summary>
        public string LastQuickScan { get; set; }
        public int LastQuickScanDuration { get; set; }
        public string LastFullScan { get; set; }
        public int LastFullScanDuration { get; set; }
        public string LastCustomScan { get; set; }
        public int LastCustomScanDuration { get; set; }
        public string LastDeepScan { get; set; }
        public int LastDeepScanDuration { get; set; }
    }
}
