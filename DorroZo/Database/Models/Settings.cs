using System;
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    /// <summary>
    /// The plug-in's single settings row (id 1). The same row holds the timer schedule columns
    /// that AutomateIntervalTimedAction reads.
    /// </summary>
    [DatabaseModel("plugin_belnetia_sa_pls_basic")]
    public class Settings
    {
        public int Id { get; set; }
        public string DatabaseVersion { get; set; }
        public string ServerTimezoneId { get; set; }
        public string LastSyncUtc { get; set; }
        public bool LastSyncError { get; set; }
        public string ApiErrorContext { get; set; }
        public bool LastApiErrorInvalidCredsDetected { get; set; }
        public bool UserNotifiedOf25To40Migration { get; set; }
        public bool CacheClientsInProgress { get; set; }
        public bool ExecuteCacheDataNow { get; set; }
        public TimeSpan MainPluginTimerInterval { get; set; }
        public TimeSpan CacheSitesTimerInterval { get; set; }
    }
}
