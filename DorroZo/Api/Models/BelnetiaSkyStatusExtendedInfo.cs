/*
 * Carries an endpoint's extended status: language, license expiry, infection and cleaning flags,
 * agent shutdown and startup, and a numeric system state.
 */
namespace DorroZo.Api.Models
{
    public class BelnetiaSkyStatusExtendedInfo
    {
        public bool Uninstalled { get; set; }
        public string Language { get; set; }
        public bool IsExpired { get; set; }
        /// <summary>
        /// DaysRemaining is an int while ExpirationDate is text; nothing here keeps the two
        /// consistent.
        /// </summary>
        public int DaysRemaining { get; set; }
        public string ExpirationDate { get; set; }
        public bool RemediationEnabled { get; set; }
        public bool ThreatBlocked { get; set; }
        public bool WasJustInfected { get; set; }
        public bool HasBeenInfected { get; set; }
        public string LatestThreat { get; set; }
        public bool CurrentlyCleaning { get; set; }
        public bool CleanShutdown { get; set; }
        public bool ManualAgentShutdown { get; set; }
        public string AgentStartupTime { get; set; }
        /// <summary>
        /// SystemState is a bare int with no enum attached, and SystemStateUpdated stamps it as a
        /// string.
        /// </summary>
        public int SystemState { get; set; }
        public string SystemStateUpdated { get; set; }
    }
}
