using LabTech.Interfaces;

namespace DorroZo.Core.Audit
{
    /// <summary>
    /// The list of players (plugin) in Audit Log
    /// </summary>
    public class AuditActions
    {
        /// <summary>
        /// The Player Id in Audit Log
        /// </summary>
        public int ActionId { get; set; }

        /// <summary>
        /// The Player Name in Audit log
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The actions level as tagged in Audit Log
        /// </summary>
        public int Level
        {
            get => (int)_level;
            // The cast does not check the value, so any int is stored even if AuditActionLevel
            // defines no member for it.
            set => _level = (AuditActionLevel)value;
        }

        /// <summary>
        /// The casted Audit action Level from int to AuditActionLevel
        /// </summary>
        private AuditActionLevel _level;
    }

    /// <summary>
    /// The H_Users table list.
    /// </summary>
    public class H_Users
    {
        public int HisID { get; set; }
        public int UserID { get; set; }
        public string Message { get; set; }
        public int ID { get; set; }
        public int AuditAction { get; set; }
        public string Undo { get; set; }
    }
}
