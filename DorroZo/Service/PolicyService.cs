/*
 * Assigns default policies to computers and clients, resolving policy names from the plugin's
 * tables and applying them through Global.Instance.BelnetiaService. Computers are grouped by site
 * and then split into servers and workstations. Each group's policy comes from its first member's
 * client settings, is pushed to the service, and is then recorded in plugin_belnetia3_Computers.
 * Client defaults instead use the policy named "Global Server" for every distinct site.
 */
using LabTech.Extensions;
using LabTech.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using DorroZo.Api.Models;
using DorroZo.Core;
using DorroZo.Dashboard.Clients;
using DorroZo.Dashboard.Computers;
using Global = DorroZo.Core.Global;

namespace DorroZo.Service
{
    public class PolicyService
    {
        public static void SetDefaultPolicyForComputers(ObservableCollection<DashboardComputersComputer> computers)
        {
            // Converts the collection to a list so the overload below works on that copy.
            SetDefaultPolicyForComputers(computers.ToList());
        }

        /// <summary>
        /// Nothing is caught here, so a failed lookup, service call or update reaches the caller,
        /// and groups handled before the failure keep their policy.
        /// </summary>
        public static void SetDefaultPolicyForComputers(IList<DashboardComputersComputer> computers)
        {
            if (computers.Any())
            {
                // Makes one pass per distinct site. For example, computers on sites 3, 3 and 8
                // give two passes.
                foreach (var siteId in computers.Select(c => c.SiteId).Distinct())
                {
                    var matchingClients = computers.Where(x => x.SiteId == siteId).ToList();
                    if (matchingClients.Any())
                    {
                        // The test is a case-insensitive substring match. "Windows Server 2019"
                        // counts as a server and "Windows 10 Pro" as a workstation, so each
                        // computer lands in exactly one array.
                        var serverClients = matchingClients.Where(x => x.OS.ToLower().Contains("server")).ToArray();
                        var workstationClients = matchingClients.Where(x => x.OS.ToLower().Contains("server") == false).ToArray();
                        BelnetiaPolicy policy;



                        if (serverClients.Any())
                        {
                            // Only the first server's ClientId and SiteId choose the policy, so
                            // every server in this site gets the same one.
                            policy = GetServerPolicyForClient(serverClients.First());
                            Global.Instance.BelnetiaService.SetComputerPolicy(siteId, policy.PolicyId, serverClients.Select(c => c.EndpointId).ToList());
                            // Runs only after SetComputerPolicy returns. It clears
                            // ComputerLevelPolicySetting to 0 and stores the applied name for the
                            // group's ComputerIDs.
                            Global.Instance.Host.ParameterizedNonQuery(new ParameterizedQuery()
                            {
                                Query =
                                    "UPDATE `plugin_belnetia3_Computers` " +
                                    " SET `ComputerLevelPolicySetting`=0, PolicyName='" + EscapeSqlLiteral(policy.PolicyName) + "'" +
                                    " WHERE `ComputerId` IN (" +
                                    string.Join(",", serverClients.Select(c => c.ComputerID).ToList()) + ");"
                            });
                        }

                        if (workstationClients.Any())
                        {
                            policy = GetWorkstationPolicyForClient(workstationClients.First());
                            Global.Instance.BelnetiaService.SetComputerPolicy(siteId, policy.PolicyId, workstationClients.Select(c => c.EndpointId).ToList());
                            Global.Instance.Host.ParameterizedNonQuery(new ParameterizedQuery()
                            {
                                Query =
                                    "UPDATE `plugin_belnetia3_Computers` " +
                                    " SET `ComputerLevelPolicySetting`=0, PolicyName='" + EscapeSqlLiteral(policy.PolicyName) + "'" +
                                    " WHERE `ComputerId` IN (" +
                                    string.Join(",", workstationClients.Select(c => c.ComputerID).ToList()) + ");"
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling backslashes and single quotes,
        /// so Ops 'A' becomes Ops ''A''. Null becomes an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
        }


        /// <summary>
        /// The SQL picks a name by precedence: the site default when ClientLevelPolicySetting is 1,
        /// then the client's non-empty WorkstationPolicyName, then the non-empty settings-table
        /// value, and finally 'Global Server'.
        /// </summary>
        private static BelnetiaPolicy GetWorkstationPolicyForClient(DashboardComputersComputer client)
        {
            var query = "SELECT IF(ClientLevelPolicySetting = 1, SiteDefaultPolicyName, "
                      + "IF(WorkstationPolicyName IS NOT NULL AND WorkstationPolicyName != '', WorkstationPolicyName, "
                      + "IF((SELECT WorkstationPolicyName FROM plugin_belnetia3_settings) IS NOT NULL AND"
                      + "(SELECT WorkstationPolicyName FROM plugin_belnetia3_settings) != '', "
                      + "(SELECT WorkstationPolicyName FROM plugin_belnetia3_settings), 'Global Server') ) ) AS WorkstationPolicyName "
                      + "FROM plugin_belnetia3_clients WHERE ClientId = " + client.ClientId;

            var result = Global.Instance.Host.ParameterizedQuery(new ParameterizedQuery() { Query = query });

            var row = result.Tables[0].Rows[0];
            // Rows[0] throws when the client has no row, and First throws when no site policy has
            // the resolved name.
            return Global.Instance.BelnetiaService.GetSitePolicies(client.SiteId).First(x => x.PolicyName == row["WorkstationPolicyName"].ToString());

        }

        /// <summary>
        /// Uses the same precedence as the workstation lookup, but over the ServerPolicyName
        /// columns.
        /// </summary>
        private static BelnetiaPolicy GetServerPolicyForClient(DashboardComputersComputer client)
        {
            var query = "SELECT IF(ClientLevelPolicySetting = 1, SiteDefaultPolicyName, "
                      + "IF(ServerPolicyName IS NOT NULL AND ServerPolicyName != '', ServerPolicyName, "
                      + "IF((SELECT ServerPolicyName FROM plugin_belnetia3_settings) IS NOT NULL AND"
                      + "(SELECT ServerPolicyName FROM plugin_belnetia3_settings) != '', "
                      + "(SELECT ServerPolicyName FROM plugin_belnetia3_settings), 'Global Server') ) ) AS ServerPolicyName "
                      + "FROM plugin_belnetia3_clients WHERE ClientId = " + client.ClientId;



            var result = Global.Instance.Host.ParameterizedQuery(new ParameterizedQuery() { Query = query });

            var row = result.Tables[0].Rows[0];
            // Reading the cell with as string turns a database NULL into null before the
            // comparison.
            return Global.Instance.BelnetiaService.GetSitePolicies(client.SiteId).First(x => x.PolicyName == row["ServerPolicyName"] as string);
        }

        public static void SetDefaultPolicyForClients(IList<DashboardClientClient> selectedClients)
        {
            try
            {
                // The policy is looked up once. If it is missing, First throws and no site is
                // changed.
                var globalPolicy = Global.Instance.BelnetiaService.GetPolicies().First(x => x.PolicyName == "Global Server");
                foreach (var siteId in selectedClients.Select(c => c.SiteId).Distinct())
                {
                    Global.Instance.BelnetiaService.SetClientPolicy(siteId, globalPolicy.PolicyId);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so sites set before a failing call keep
                // "Global Server".
                Global.Instance.Logger.Error(ex);
            }
        }
    }
}
