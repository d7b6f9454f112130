/*
 * Permission value granted to a user for a client and computer, held as a long.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("usersec")]
    public class UserSec
    {
        public int UserID { get; set; }
        public int ClientID { get; set; }
        public int ComputerID { get; set; }
        public long Permission { get; set; }
    }
}
