/*
 * Minimal pair of an alert action ID and its name.
 */
namespace WelraFenCWA.VelriRen_Automate.Models
{
    public class AlertTemplate
    {
        public int AlertActionID { get; set; }
        public string Name { get; set; }
    }
}
