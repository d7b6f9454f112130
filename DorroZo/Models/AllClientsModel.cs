/*
 * Client ID and name row, tied by DatabaseModel to the named object.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_allclients")]
    public class AllClientsModel
    {
        public int ClientID { get; set; }
        public string Name { get; set; }
    }
}
