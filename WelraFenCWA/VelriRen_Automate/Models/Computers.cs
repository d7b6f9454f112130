/*
 * Computer row linking a computer to its client and location, with name, domain and username.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("Computers")]
    public class Computers
    {
        public int ComputerID { get; set; }
        public int ClientID { get; set; }
        public int LocationID { get; set; }
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
    }
}
