/*
 * History row tying a user ID to a message, an audit action code, a related ID and an undo string.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("h_users")]
    public class H_Users
    {
        public int? HisID { get; set; }
        public int UserID { get; set; }
        public string Message { get; set; }
        public int ID { get; set; }
        public int AuditAction { get; set; }
        public string Undo { get; set; }
    }
}
