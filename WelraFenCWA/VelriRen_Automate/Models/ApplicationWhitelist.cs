/*
 * Whitelist entry tied to applicationwhitelist; ID is nullable so new entries can omit it.
 */
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("applicationwhitelist")]
    public class ApplicationWhitelist
    {
        public int? ID { get; set; }
        public string Name { get; set; }
    }
}
