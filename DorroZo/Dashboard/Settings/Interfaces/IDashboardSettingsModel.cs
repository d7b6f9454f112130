/*
 * Adds dashboard alert, uninstall and policy settings to the model contract and raises property
 * change notices, so bound views can follow edits.
 */
using System.ComponentModel;
using DorroZo.Core.Interfaces;

namespace DorroZo.Dashboard.Settings.Interfaces
{
    public interface IDashboardSettingsModel : IModel, INotifyPropertyChanged
    {
        int Id { get; set; }
        bool DisableUninstall { get; set; }
        bool EnableAlertsAttentionRequired { get; set; }
        bool EnableRebootPopupsAttentionRequired { get; set; }
        bool EnableAlertsWhenInfected { get; set; }
        /// <summary>
        /// Each timed alert has a companion threshold: hours here for infection, and days further
        /// down for stale endpoints.
        /// </summary>
        int EnableAlertsWhenInfectedHoursSelected { get; set; }
        bool EnableAlertsWhenEndpointStale { get; set; }
        bool EnableExpiredLicenseAlerts { get; set; }
        int EnableAlertsWhenEndpointStaleDaysSelected { get; set; }
        string ParentGsmKeycode { get; set; }
        /// <summary>
        /// Separate policy names are kept for servers and for workstations.
        /// </summary>
        string ServerPolicyName { get; set; }
        string WorkstationPolicyName { get; set; }
    }
}
