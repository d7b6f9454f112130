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
            var host = Lab.Reset(schema: true);
            host.SeedHost();
            Lab.SaveCredentials();
            // 499 more endpoints in Alpha put its matched ones on the second page of 500.
            using (var console = Lab.Console(seed => ((JArray)seed["Sites"][0]["Endpoints"]).First.AddBeforeSelf(
                Enumerable.Range(0, 499).Select(i => new JObject { ["EndpointId"] = "filler-" + i, ["MachineId"] = "FILLER-" + i }))))
            {
                var sync = new Sync2();
                sync.Initialize(host);
                host.RunTimerAction("CacheData");
                // The first sync has no last sync time yet, so DNS status comes with the second.
                host.RunTimerAction("CacheData");
                sync.Decommision();

                Assert.Equal("3", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cld_sites"));
                Assert.Equal("2", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cld_modules WHERE SiteId = 'site-alpha'"));
                // The partner user was granted the Beta site it lacked.
                Assert.Contains("u-1", console.State["Sites"][1]["Admins"].Values<string>());
                // Alpha's statuses and endpoints come in two pages; both matched computers are stored.
                Assert.Equal("1", host.Scalar("SELECT Infected FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 1"));
                Assert.Equal("alpha-srv1", host.Scalar("SELECT HostName FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 2"));
                Assert.Equal("ep-a2", host.Scalar("SELECT EndpointId FROM plugin_belnetia_sa_cd_consolegsm WHERE ComputerID = 2"));
                // A machine id of site Beta on an Alpha computer is not taken, nor an unknown one.
                Assert.Equal("", host.Scalar("SELECT HostName FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 3"));
                Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cd_skystatus WHERE MachineId = 'M-UNKNOWN'"));
                // DNS status for the DNS-enabled client; the uninstalled endpoint's data removed.
                Assert.Equal("340", host.Scalar("SELECT TrafficCountLast24Hours FROM plugin_belnetia_sa_cd_dnsstatus WHERE ComputerID = 1"));
                Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 4"));
                var settings = host.Rows("SELECT LastSyncUtc, LastSyncError FROM plugin_belnetia_sa_pls_basic").Rows[0];
                Assert.NotEqual("", settings["LastSyncUtc"].ToString());
                Assert.Equal("0", settings["LastSyncError"].ToString());
            }
        }
    }
}
