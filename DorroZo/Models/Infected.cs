/*
 * Single-column row of client IDs tied to the named object.
 */
using WelraFenFramework.Annotations;

namespace DorroZo.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_overviewclientsinfected")]
    public class Infected
    {
        public int ClientID { get; set; }
    }
}
