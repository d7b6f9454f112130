/*
 * User row with ID, name and email; ClientID is a string here, not an int.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("Users")]
    public class Users
    {
        public int UserID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string ClientID { get; set; }
    }
}
