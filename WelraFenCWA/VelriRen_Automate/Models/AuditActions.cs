/*
 * Audit action row exposing an enum-backed level as an int.
 */
using LabTech.Interfaces;
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("AuditActions")]
    public class AuditActions
    {
        public int ActionId { get; set; }
        public string Name { get; set; }

        private AuditActionLevel _level;

        public int Level
        {
            // The casts are unchecked, so any int round-trips unchanged, even one with no matching
            // AuditActionLevel member.
            get => (int)_level;
            set => _level = (AuditActionLevel)value;
        }
    }
}
