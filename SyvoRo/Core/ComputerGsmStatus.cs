/*
 * Pairs a ComputerId, spelled differently from ComputerID in the other models, with a string
 * status for one row.
 */
using WelraFenFramework.Annotations;

namespace SyvoRo.Core
{
// ReSharper disable once ClassNeverInstantiated.Global
[DatabaseModel("plugin_belnetia_sa_v_gsmstatus")]
public class ComputerGsmStatus
{
    public int ComputerId { get; set; }
    public string GsmStatus { get; set; }
}   
}
