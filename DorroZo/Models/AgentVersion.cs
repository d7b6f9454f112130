/*
 * Row shape for the object named in DatabaseModel: a version string, its count and a client ID.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_overviewagentversion")]
    public class AgentVersion
    {
        public int VersionCount { get; set; }
        public string Version { get; set; }
        public string ClientID { get; set; }
    }
}
