/*
 * Group-level agent definition tied to groupagents. It holds the check, alert and script settings
 * used for a group or search.
 */
using System.ComponentModel.DataAnnotations;
using WelraFenFramework.Annotations;

namespace WelraFenCWA.VelriRen_Automate.Models
{
    [DatabaseModel("groupagents")]
    public class GroupAgents
    {
        /// <summary>
        /// Key marks AgentID as the identifier; it is nullable so a definition not yet stored can
        /// leave it empty.
        /// </summary>
        [Key]
        public int? AgentID { get; set; }
        public int GroupID { get; set; }
        public int SearchID { get; set; }
        public string Name { get; set; }
        public int CheckAction { get; set; }
        public int AlertAction { get; set; }
        public string AlertMessage { get; set; }
        public int ContactID { get; set; }
        public int Interval { get; set; }
        public string Where { get; set; }
        public string What { get; set; }
        public string DataOut { get; set; }
        public int Comparor { get; set; }
        public string DataIn { get; set; }
        public string IDField { get; set; }
        public int AlertStyle { get; set; }
        public int ScriptID { get; set; }
        public string DataCollector { get; set; }
        public int Category { get; set; }
        public int TicketCategory { get; set; }
        /// <summary>
        /// ScriptTarget is nullable while ScriptID is not, so a missing target is null but a
        /// missing script is 0.
        /// </summary>
        public int? ScriptTarget { get; set; }
        public string GUID { get; set; }
    }
}
