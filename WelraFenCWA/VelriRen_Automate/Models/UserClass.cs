/*
 * User class row with permissions split across two long fields, Permissions and PermissionsHigh.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("UserClasses")]
    public class UserClass
    {
        public int ClassID { get; set; }
        public string Name { get; set; }
        public long Permissions { get; set; }
        public long PermissionsHigh { get; set; }
    }
}
