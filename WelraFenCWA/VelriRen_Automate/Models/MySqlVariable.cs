/*
 * Name and value pair, both strings, for one MySQL variable.
 */
namespace WelraFenCWA.VelriRen_Automate.Models
{
    public class MySqlVariable
    {
        public string VariableName { get; set; }
        public string Value { get; set; }
    }
}
