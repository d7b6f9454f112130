/*
 * Per-client row of plugin_belnetia_sa_cls_basic holding the site id and key code, deploy and
 * policy switches, and Belnetia group names and codes for workstations and servers. It also holds
 * the policy names and sync state. CanBeNull marks the strings that may be absent, while
 * SiteDefaultPolicyName carries no such mark.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    [DatabaseModel("plugin_belnetia_sa_cls_basic")]
    public class ClientSettings
    {
        public int ClientID { get; set; }

        [CanBeNull]
        public string SiteId { get; set; }

        [CanBeNull] 
        public string SiteKeycode { get; set; }

        public bool AutoDeploy { get; set; }

        public bool GlobalPolicies { get; set; }

        [CanBeNull]
        public string WorkstationBelnetiaGroupName { get; set; }

        [CanBeNull]
        public string WorkstationBelnetiaGroupCode { get; set; }

        [CanBeNull]
        public string ServerBelnetiaGroupName { get; set; }

        [CanBeNull]
        public string ServerBelnetiaGroupCode { get; set; }

        public bool ClientLevelPolicySetting { get; set; }

        public string SiteDefaultPolicyName { get; set; }

        [CanBeNull]
        public string ServerPolicyName { get; set; }

        [CanBeNull]
        public string WorkstationPolicyName { get; set; }
        /// <summary>
        /// The last sync time is kept as text, not as a DateTime.
        /// </summary>
        public string LastSync { get; set; }
        public bool SyncNow { get; set; }
    }
}
