using WelraFenFramework.Annotations;

namespace DorroZo.Database.Models
{
    /// <summary>
    /// The policy assigned to a computer, with the one to go back to when a temporary assignment
    /// expires.
    /// </summary>
    [DatabaseModel("plugin_belnetia_sa_cs_policy")]
    public class ComputerPolicy
    {
        public int ComputerID { get; set; }
        public string SiteId { get; set; }
        public string EndpointId { get; set; }
        public bool Is64Bit { get; set; }
        public bool IsPolicyAssignmentTemporary { get; set; }
        public string TemporaryPolicyExpireTimeUtc { get; set; }
        public string CurrentlyAssignedPolicyId { get; set; }
        public string CurrentlyAssignedPolicyName { get; set; }
        public string PreviouslyAssignedPolicyId { get; set; }
        public string PreviouslyAssignedPolicyName { get; set; }
    }
}
