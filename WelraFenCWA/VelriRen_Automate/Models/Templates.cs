/*
 * Template row with an ID, a name and a server address string.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("templates")]
    public class Templates
    {
        public int TemplateID { get; set; }
        public string Name { get; set; }
        public string ServerAddress { get; set; }
    }
}
