/*
 * Per-day threat count row; ClientID here is a string, unlike the int IDs in the sibling models.
 */
using System;
using WelraFenFramework.Annotations;

namespace DorroZo.Models
{
    [DatabaseModel("plugin_belnetia_sa_v_overviewthreathistory")]
    public class ThreatHistory
    {
        public string ClientID { get; set; }

        public int ThreatsPerDay { get; set; }

        public DateTime ThreatDate { get; set; }
    }
}
