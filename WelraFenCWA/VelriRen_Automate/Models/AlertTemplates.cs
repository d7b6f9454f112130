/*
 * Settable record of one alert action entry. It holds a day and start and end times kept as
 * strings, target contact, user or script, and a message.
 */
namespace WelraFenCWA.VelriRen_Automate.Models
{
    public class AlertTemplates
    {
        /// <summary>
        /// Nullable so a new entry can carry no ID before storage.
        /// </summary>
        public int? AlertID { get; set; }
        public int AlertActionID { get; set; }
        public int DayOfWeek { get; set; }
        public string TimeStart { get; set; }
        public string TimeEnd { get; set; }
        public int AlertAction { get; set; }
        public int ContactID { get; set; }
        public int UserID { get; set; }
        public int ScriptID { get; set; }
        public string Message { get; set; }
        public int Trump { get; set; }
        public string GUID { get; set; }
        public int WarningAction { get; set; }
    }
}
