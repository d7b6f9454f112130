/*
 * Runs the cloud sync timer actions end to end. Lab.SignedIn provides the plug-in tables, demo
 * host data and stored credentials; Lab.Console serves seed.json, optionally edited first, as the
 * remote console; host.Start installs the plug-in's timer. Each test then flags an action with
 * RunTimerAction, which waits until the action records its run. It checks the stored plug-in
 * tables and, where needed, the console's State, and the using block disposes the console at the
 * end.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using DorroZo.LabTech.Server;
using Xunit;

namespace DorroZo.Tests
{
    /// <summary>The cloud sync timer actions, run by the plug-in's own timer after a server start.</summary>
    [Collection("database")]
    public class SyncTests
    {
        [Fact]
        public void CacheDataStoresConsoleDataForComputersMatchedInTheirSite()
        {
            var host = Lab.SignedIn();
            // 499 more endpoints in Alpha put its matched ones on the second page of 500.
            using (var console = Lab.Console(seed => ((JArray)seed["Sites"][0]["Endpoints"]).First.AddBeforeSelf(
                Enumerable.Range(0, 499).Select(i => new JObject { ["EndpointId"] = "filler-" + i, ["MachineId"] = "FILLER-" + i }))))
            {
                var sync = host.Start();
                host.RunTimerAction("CacheData");

                // All three sites of the seed are stored, and site Alpha has two modules.
                Assert.Equal("3", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cld_sites"));
                Assert.Equal("2", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cld_modules WHERE SiteId = 'site-alpha'"));
                // The partner user was granted the Beta site it lacked.
                Assert.Contains("u-1", console.State["Sites"][1]["Admins"].Values<string>());
                // Each site is stored with the access level the console reports for it.
                Assert.Equal("site-alpha:128 site-beta:128 site-gamma:128", string.Join(" ", host.Rows("SELECT SiteId, AccessLevel FROM plugin_belnetia_sa_cld_sites ORDER BY SiteId").Rows
                    .Cast<System.Data.DataRow>().Select(r => r[0] + ":" + r[1])));
                // Alpha's statuses and endpoints come in two pages; both matched computers are stored.
                Assert.Equal("1", host.Scalar("SELECT Infected FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 1"));
                // Computer 2's endpoint sits on the second page of 500, so this row shows the
                // second page was read.
                Assert.Equal("alpha-srv1", host.Scalar("SELECT HostName FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 2"));
                Assert.Equal("ep-a2", host.Scalar("SELECT EndpointId FROM plugin_belnetia_sa_cd_consolegsm WHERE ComputerID = 2"));
                // A machine id of site Beta on an Alpha computer is not taken, nor an unknown one.
                Assert.Equal("", host.Scalar("SELECT HostName FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 3"));
                Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cd_skystatus WHERE MachineId = 'M-UNKNOWN'"));
                // The uninstalled endpoint's data is removed.
                Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 4"));

                // An agent reports a machine id whose status did not change since the last sync: it
                // is fetched on its own, after computer 3, which the console does not know in Alpha.
                host.Execute("INSERT INTO computers (ComputerID, ClientID, Name) VALUES (7, 1, 'stray-pc');" +
                             "INSERT INTO plugin_belnetia_sa_cd_skystatus (ComputerID, MachineId) VALUES (7, 'M-UNKNOWN')");
                // A second run, now with computer 7 and its unchanged machine id in place.
                host.RunTimerAction("CacheData");
                sync.Decommision();
                // Computer 7 is stored with the host name taken from its computers row.
                Assert.Equal("stray-pc", host.Scalar("SELECT HostName FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 7"));
                // DNS status is stored too, with a traffic count of 340 for computer 1 as given by
                // the seed.
                Assert.Equal("340", host.Scalar("SELECT TrafficCountLast24Hours FROM plugin_belnetia_sa_cd_dnsstatus WHERE ComputerID = 1"));
                var settings = host.Rows("SELECT LastSyncUtc, LastSyncError FROM plugin_belnetia_sa_pls_basic").Rows[0];
                // A completed sync records when it ran and a zero error flag.
                Assert.NotEqual("", settings["LastSyncUtc"].ToString());
                Assert.Equal("0", settings["LastSyncError"].ToString());
            }
        }

        [Fact]
        public void CacheDataDeactivatesComputersThatHaveNoSettingsRow()
        {
            var host = Lab.SignedIn();
            // Client 3 gets a settings row for site Gamma, plus a computer with a running service.
            // Computer 6 has no cs_basic row yet.
            host.Execute("INSERT INTO plugin_belnetia_sa_cls_basic (ClientID, SiteId, SiteKeycode) VALUES (3, 'site-gamma', 'GAMMA-KEY-0003');" +
                         "INSERT INTO computers (ComputerID, ClientID, Name) VALUES (6, 3, 'gamma-pc'); INSERT INTO services (ComputerID, Name, State) VALUES (6, 'WRSVC', 'Running')");
            // Computer 1 is deactivated in its status (its GSM endpoint is gone), computer 2 in its GSM endpoint.
            using (Lab.Console(seed =>
                   {
                       // Both flags are set before the removal that follows. Once Endpoints[1] is
                       // removed, the edited Endpoints[2] becomes index 1, so the order of these
                       // two lines decides which endpoint carries the flag.
                       seed["Sites"][0]["Statuses"][1]["Deactivated"] = seed["Sites"][0]["Endpoints"][2]["Deactivated"] = true;
                       seed["Sites"][0]["Endpoints"][1].Remove();
                   }))
            {
                var sync = host.Start();
                host.RunTimerAction("CacheData");
                sync.Decommision();

                // Computers 1 and 2, and computer 6 of the deactivated site Gamma, which is still stored.
                Assert.Equal("1:1 2:1 6:1", string.Join(" ", host.Rows("SELECT ComputerID, Deactivated FROM plugin_belnetia_sa_cs_basic ORDER BY ComputerID").Rows
                    .Cast<System.Data.DataRow>().Select(r => r[0] + ":" + r[1])));
                // Gamma still counts among the three stored sites.
                Assert.Equal("3", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cld_sites"));
            }
        }
    
        [Fact]
        public void CacheClientsSyncsOnlyFlaggedSitesAndNotWhileInProgress()
        {
            var host = Lab.SignedIn();
            using (Lab.Console())
            {
                var sync = host.Start();
                // SyncNow = (ClientID = 2) evaluates to 1 for client 2 and 0 for every other row.
                // LastSync is cleared so that a sync shows up as a new value.
                host.Execute("UPDATE plugin_belnetia_sa_cls_basic SET LastSync = NULL, SyncNow = (ClientID = 2)");
                host.Execute("UPDATE plugin_belnetia_sa_pls_basic SET CacheClientsInProgress = 1");
                host.RunTimerAction("CacheClients");
                // The first run is expected to skip the sync while the in-progress flag is set,
                // yet reset that flag to 0 so the next run can go ahead.
                Assert.Equal("", host.Scalar("SELECT LastSync FROM plugin_belnetia_sa_cls_basic WHERE ClientID = 2"));
                Assert.Equal("0", host.Scalar("SELECT CacheClientsInProgress FROM plugin_belnetia_sa_pls_basic"));

                host.RunTimerAction("CacheClients");
                sync.Decommision();
                // Only the flagged client is synced: client 2 gets a LastSync and its SyncNow
                // cleared, client 1 stays unsynced, and computer 4 receives its host name.
                Assert.NotEqual("", host.Scalar("SELECT LastSync FROM plugin_belnetia_sa_cls_basic WHERE ClientID = 2"));
                Assert.Equal("0", host.Scalar("SELECT SyncNow FROM plugin_belnetia_sa_cls_basic WHERE ClientID = 2"));
                Assert.Equal("", host.Scalar("SELECT LastSync FROM plugin_belnetia_sa_cls_basic WHERE ClientID = 1"));
                Assert.Equal("beta-pc2", host.Scalar("SELECT HostName FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 4"));
                Assert.Equal("0", host.Scalar("SELECT CacheClientsInProgress FROM plugin_belnetia_sa_pls_basic"));
            }
        }

        [Fact]
        public void CacheDnsSummaryStoresDailyWindowsOfKnownSitesAndDropsOldOnes()
        {
            var host = Lab.SignedIn();
            using (Lab.Console())
            {
                var sync = host.Start();
                // A ten-day-old row for Alpha, which the action is expected to drop.
                host.Execute("INSERT INTO plugin_belnetia_sa_cld_dnssummary (SiteId, Recency, RecordedDate) VALUES ('site-alpha', 7, DATE_SUB(CURDATE(), INTERVAL 10 DAY))");
                host.RunTimerAction("CacheDNSSummary");
                sync.Decommision();

                var rows = host.Rows("SELECT SiteId, Recency, DNSRequests, RecordedDate FROM plugin_belnetia_sa_cld_dnssummary ORDER BY Recency");
                // Two rows remain: the stale row is gone and only the console's windows are kept.
                Assert.Equal(2, rows.Rows.Count);
                // Recency 1 is dated yesterday in UTC with 1200 requests; the date is compared in
                // yyyy-MM-dd form.
                Assert.Equal("1 1200 " + System.DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"), $"{rows.Rows[0][1]} {rows.Rows[0][2]} {rows.Rows[0][3]}");
                // Recency 2 holds 900 requests; its date is not checked.
                Assert.Equal("2 900", $"{rows.Rows[1][1]} {rows.Rows[1][2]}");
            }
        }

        [Fact]
        public void PolicyResetRestoresExpiredTemporaryPoliciesOnly()
        {
            var host = Lab.SignedIn();
            // The seed puts this endpoint on the strict policy, matching the temporary assignment
            // inserted below.
            using (var console = Lab.Console(seed => seed["Sites"][0]["Endpoints"][1]["PolicyId"] = "pol-alpha-strict"))
            {
                var sync = host.Start();
                // Computer 1's temporary policy expired an hour ago and computer 2's expires in an
                // hour. Both times are stored as UTC text.
                host.Execute(@"INSERT INTO plugin_belnetia_sa_cs_policy (ComputerID, SiteId, EndpointId, Is64Bit, IsPolicyAssignmentTemporary,
  TemporaryPolicyExpireTimeUtc, CurrentlyAssignedPolicyId, CurrentlyAssignedPolicyName, PreviouslyAssignedPolicyId, PreviouslyAssignedPolicyName) VALUES
  (1, 'site-alpha', 'ep-a1', 1, 1, DATE_FORMAT(UTC_TIMESTAMP() - INTERVAL 1 HOUR, '%Y-%m-%d %H:%i:%s'), 'pol-alpha-strict', 'Alpha Strict', 'pol-global-ws', 'Global Workstation'),
  (2, 'site-alpha', 'ep-a2', 0, 1, DATE_FORMAT(UTC_TIMESTAMP() + INTERVAL 1 HOUR, '%Y-%m-%d %H:%i:%s'), 'pol-alpha-strict', 'Alpha Strict', 'pol-global-server', 'Global Server');
INSERT INTO plugin_belnetia_sa_cd_consolegsm (ComputerID, EndpointId, PolicyId, PolicyName) VALUES (1, 'ep-a1', 'pol-alpha-strict', 'Alpha Strict')");
                host.RunTimerAction("PolicyReset");
                sync.Decommision();

                // The endpoint edited in the seed is back on its previous policy at the console.
                Assert.Equal("pol-global-ws", console.State["Sites"][0]["Endpoints"][1].Value<string>("PolicyId"));
                Assert.Equal("0 Global Workstation", string.Join(" ", host.Rows("SELECT IsPolicyAssignmentTemporary, CurrentlyAssignedPolicyName FROM plugin_belnetia_sa_cs_policy WHERE ComputerID = 1").Rows[0].ItemArray));
                // Computer 2's assignment has not expired, so it stays temporary and strict.
                Assert.Equal("1 Alpha Strict", string.Join(" ", host.Rows("SELECT IsPolicyAssignmentTemporary, CurrentlyAssignedPolicyName FROM plugin_belnetia_sa_cs_policy WHERE ComputerID = 2").Rows[0].ItemArray));
                Assert.Equal("pol-global-ws Global Workstation", string.Join(" ", host.Rows("SELECT PolicyId, PolicyName FROM plugin_belnetia_sa_cd_consolegsm WHERE ComputerID = 1").Rows[0].ItemArray));
                // Exactly one command is expected: computer 1, command 7001, parameter "true".
                Assert.Equal("1 7001 true", string.Join(" ", host.Rows("SELECT ComputerID, Command, Parameters FROM commands").Rows.Cast<System.Data.DataRow>().Select(r => string.Join(" ", r.ItemArray))));
            }
        }
}
}
