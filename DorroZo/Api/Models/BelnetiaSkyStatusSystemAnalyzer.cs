/*
 * Holds an endpoint's analyzer score as an int and its three sub-scores as strings.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaSkyStatusSystemAnalyzer
    {
        public int SystemAnalyzerScore { get; set; }
        public string HardwareScore { get; set; }
        public string SoftwareScore { get; set; }
        public string ThreatsScore { get; set; }
    }
}
