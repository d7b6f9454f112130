/*
 * Row holding only a client ID, tied by DatabaseModel to the named object.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_overviewclientsattentionrequired")]
    public class AttentionRequired
    {
        public int ClientID { get; set; }
    }
}
