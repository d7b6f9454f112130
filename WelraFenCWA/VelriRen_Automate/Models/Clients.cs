/*
 * Client ID and name row tied to the Clients table.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("Clients")]
    public class Clients
    {
        public int ClientID { get; set; }
        public string Name { get; set; }
    }
}
