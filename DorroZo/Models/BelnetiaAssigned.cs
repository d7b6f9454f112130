/*
 * Row types bound through DatabaseModel to two plugin views: one lists assigned client ids, the
 * other holds a computer count per client.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_overviewclientsbelnetiaassigned")]
    public class BelnetiaAssigned
    {
        public int ClientID { get; set; }
    }

    [DatabaseModel("plugin_belnetia_sa_v_overviewcomputerswithbelnetiaclient")]
    public class BelnetiaComputerCount
    {
        public int ComputerCount { get; set; }
        public int ClientId { get; set; }
    }
}
