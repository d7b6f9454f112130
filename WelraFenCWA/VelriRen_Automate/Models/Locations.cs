/*
 * Location row linking a location ID to its client ID and a name.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("Locations")]
    public class Locations
    {
        public int LocationID { get; set; }
        public int ClientID { get; set; }
        public string Name { get; set; }
    }
}
