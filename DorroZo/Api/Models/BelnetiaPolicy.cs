/*
 * Describes one policy with its id, name, creation date and type as text, plus state flags such as
 * live, pending, deleted and global.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaPolicy
    {
        public string PolicyId { get; set; }

        public string DateCreated { get; set; }

        public string PolicyName { get; set; }

        public bool LivePolicy { get; set; }

        public bool PendingPolicy { get; set; }

        public string PolicyDescription { get; set; }

        public bool Deleted { get; set; }

        public bool Canned { get; set; }

        public bool DefaultSetting { get; set; }

        public string PolicyType { get; set; }

        public bool GlobalPolicy { get; set; }
    }
}
