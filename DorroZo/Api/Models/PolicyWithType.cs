/*
 * Pairs a policy name and id with a display type. ToString returns only the name, so string
 * conversion shows the name.
 */
namespace DorroZo.Api.Models
{
    public class PolicyWithType
    {
        public string PolicyName { get; set; }

        public string PolicyId { get; set; }

        public BelnetiaPolicyDisplayType Type { get; set; }

        public override string ToString()
        {
            return PolicyName;
        }
    }
}
