/*
 * Drives the plug-in's server start, Sync2.Initialize called through Lab's Start, against a
 * freshly reset host. The tests check what the start installs, that a second start changes
 * nothing, how it migrates or refuses older plug-in tables, and when a timer action counts as due.
 * Each start is paired with Decommision before the database is inspected.
 */
using System;
using System.Linq;
using DorroZo.Core;
using DorroZo.Database.Models;
using DorroZo.Database.Models.Obsolete;
using DorroZo.LabTech.Server;
using LabTech.Interfaces;
using WelraFenFramework.Extensions;
using WelraFenFramework.MainPluginTimer;
using Xunit;

namespace DorroZo.Tests
{
    /// <summary>The server start (DorroZo Sync2.Initialize) and the rules it rests on.</summary>
    [Collection("database")]
    public class ServerStartTests
    {
        /// <summary>
        /// Builds a comparable fingerprint of the host. It joins row counts of the tables the
        /// install touches with the full CREATE statement of every plug-in table, so any extra row
        /// or changed column between two starts makes the strings differ.
        /// </summary>
        private static string Snapshot(IDatabaseAccess host)
        {
            var counts = string.Join(",", new[] { "lt_scripts", "scriptfolders", "searchfolders", "sensorchecks", "mastergroups", "agents", "alerttemplate",
                    "alerttemplates", "groupagents", "auditactions", "remotecommands", "plugin_belnetia_sa_pls_basic", "plugin_belnetia_sa_pts_basic" }
                .Select(t => t + "=" + host.Scalar("SELECT COUNT(*) FROM " + t)));
            var tables = host.Rows("SHOW TABLES LIKE 'plugin_belnetia_sa_%'").Rows.Cast<System.Data.DataRow>()
                .Select(r => string.Join("|", host.Rows("SHOW CREATE TABLE " + r[0]).Rows[0].ItemArray));
            return counts + "\n" + string.Join("\n", tables);
        }

        [Fact]
        public void StartInstallsSchemaContentAndTimerAndASecondStartChangesNothing()
        {
            var host = Lab.Reset();
            var sync = host.Start();
            // Polls every 100 ms for up to 30 seconds until the CacheSites action has recorded a
            // run, so the timer's first tick has happened before Decommision.
            var until = DateTime.Now.AddSeconds(30);
            while (host.Scalar("SELECT LastCacheSitesExecution FROM plugin_belnetia_sa_pls_basic") == "" && DateTime.Now < until) System.Threading.Thread.Sleep(100);
            sync.Decommision();

            // Expects 13 base tables and 20 views carrying the plug-in prefix.
            Assert.Equal("13 20", host.Scalar("SELECT CONCAT(SUM(table_type = 'BASE TABLE'), ' ', SUM(table_type = 'VIEW')) FROM information_schema.tables WHERE table_schema = 'labtech' AND table_name LIKE 'plugin_belnetia_sa_%'"));
            var first = Snapshot(host);
            // Contains rather than Equal, because the snapshot goes on with the plug-in table
            // counts and their definitions.
            Assert.Contains("lt_scripts=8,scriptfolders=1,searchfolders=1,sensorchecks=1,mastergroups=2,agents=7,alerttemplate=6,alerttemplates=4,groupagents=1,auditactions=1,remotecommands=1", first);
            // The recorded DatabaseVersion must equal the plug-in assembly's version.
            Assert.Equal(typeof(Sync2).Assembly.GetName().Version.ToString(), host.Scalar("SELECT DatabaseVersion FROM plugin_belnetia_sa_pls_basic"));
            Assert.NotEqual("", host.Scalar("SELECT ServerTimezoneId FROM plugin_belnetia_sa_pls_basic"));
            // Checks the alert chain end to end: the monitor, the alert template it points to, and
            // the script that template runs.
            Assert.Equal("Belnetia - Trigger Scan With Cleanup", host.Scalar(
                "SELECT s.ScriptName FROM agents a JOIN alerttemplates t ON t.AlertActionID = a.AlertAction JOIN lt_scripts s ON s.ScriptId = t.ScriptID WHERE a.Name = 'Belnetia - Active Infections'"));
            Assert.Equal("Belnetia Poll Manage Console", host.Scalar("SELECT Name FROM remotecommands WHERE ID = 7001"));
            // Every timer action ran at the first tick.
            Assert.Equal("5", host.Scalar("SELECT (LastPolicyResetExecution IS NOT NULL) + (LastCacheDataExecution IS NOT NULL) + (LastCacheClientsExecution IS NOT NULL) + (LastCacheDNSSummaryExecution IS NOT NULL) + (LastCacheSitesExecution IS NOT NULL) FROM plugin_belnetia_sa_pls_basic"));

            // A second start on the same database must leave counts and table definitions
            // identical to the first.
            sync = host.Start();
            sync.Decommision();
            Assert.Equal(first, Snapshot(host));
        }

        [Fact]
        public void StartMigratesV3TablesIntoTheNewOnes()
        {
            var host = Lab.Reset(schema: true);
            // Each v3 table is created LIKE its new counterpart, which exists because of
            // Reset(schema: true), so both have the same columns.
            foreach (var (v3, v4) in new[] { ("settings", "pls_basic"), ("api", "pts_basic"), ("computers", "cs_basic"), ("computer_policies", "cs_policy"), ("locations", "ls_basic"), ("clients", "cls_basic") })
                host.Execute($"CREATE TABLE plugin_belnetia3_{v3} LIKE plugin_belnetia_sa_{v4}");
            host.Execute(@"INSERT INTO plugin_belnetia3_settings (id, DatabaseVersion, UserNotifiedOf25To40Migration) VALUES (1, '3.2.0.0', 1);
INSERT INTO plugin_belnetia3_computers (ComputerID, AutoDeploy, AutomateScans) VALUES (7, 1, 1);
INSERT INTO plugin_belnetia3_computer_policies (ComputerID, SiteId, CurrentlyAssignedPolicyName) VALUES (7, 'site-alpha', 'Alpha Strict');
INSERT INTO plugin_belnetia3_locations (LocationID, AutoDeploy) VALUES (3, 1);
INSERT INTO plugin_belnetia3_clients (ClientID, SiteId, SiteKeycode, AutoDeploy) VALUES (2, 'site-beta', 'BETA-KEY-0002', 1);
INSERT INTO agents (Name) VALUES ('Belnetia 3 - Active Threats');");
            // The v3 credentials go through their own model so the secrets are stored encrypted.
            Global.Instance.AutomateDatabaseContext.Table(typeof(V3ApiSettings)).Insert(new V3ApiSettings
            {
                Id = 1, ClientId = "v3-client", ClientSecret = "v3-secret".ToSecureString(), UserEmail = "v3@msp.example", Password = "v3-pass".ToSecureString(), ParentGsmKeyCode = "PARENT-0001"
            }, true);

            var sync = host.Start();
            sync.Decommision();

            PartnerSettings api = Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).SelectOne(1, "id");
            // Decrypted after migration, the secrets must equal the v3 values, while the stored
            // column checked next must not hold them as plain text.
            Assert.Equal("v3-client v3-secret v3-pass", $"{api.ClientId} {api.ClientSecret.ToPlainString()} {api.Password.ToPlainString()}");
            Assert.NotEqual("v3-secret", host.Scalar("SELECT ClientSecret FROM plugin_belnetia_sa_pts_basic"));
            Assert.Equal("1 1", string.Join(" ", host.Rows("SELECT AutoDeploy, AutomateScans FROM plugin_belnetia_sa_cs_basic WHERE ComputerID = 7").Rows[0].ItemArray));
            Assert.Equal("Alpha Strict", host.Scalar("SELECT CurrentlyAssignedPolicyName FROM plugin_belnetia_sa_cs_policy WHERE ComputerID = 7"));
            Assert.Equal("1", host.Scalar("SELECT AutoDeploy FROM plugin_belnetia_sa_ls_basic WHERE LocationID = 3"));
            Assert.Equal("BETA-KEY-0002", host.Scalar("SELECT SiteKeycode FROM plugin_belnetia_sa_cls_basic WHERE ClientID = 2"));
            // The v3 monitor inserted above must be gone.
            Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM agents WHERE Name LIKE 'Belnetia 3 - %'"));
            Assert.Equal("4.0.0.0", host.Scalar("SELECT DatabaseVersion FROM plugin_belnetia_sa_pls_basic"));
        }

        [Fact]
        public void StartStopsWhenOnlyVersion25TablesExist()
        {
            var host = Lab.Reset();
            // The only plug-in table present is one from version 2.5.
            host.Execute("CREATE TABLE plugin_belnetia_clientsettings (ClientID int)");
            var sync = host.Start();
            sync.Decommision();

            // The start is expected to stop early: no version recorded, no scripts installed and
            // no CacheData run.
            Assert.Equal("", host.Scalar("SELECT DatabaseVersion FROM plugin_belnetia_sa_pls_basic"));
            Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM lt_scripts"));
            Assert.Equal("", host.Scalar("SELECT LastCacheDataExecution FROM plugin_belnetia_sa_pls_basic"));
        }

        [Fact]
        public void TimerActionIsDueWhenFlaggedOrWhenItsIntervalHasPassed()
        {
            var host = Lab.Reset(schema: true);
            var ran = 0;
            // Reset(schema: true) gave every action an 800-hour interval with its last run set to
            // now, so this action starts out not due.
            var action = new AutomateIntervalTimedAction("CacheData", () => ran++, host, "plugin_belnetia_sa_pls_basic", Lab.Resource("PluginGuid"));
            var timer = new MainPluginTimer(1);
            timer.AddIntervalTimedAction(action);

            timer.Tick();
            // On the first tick the action is neither flagged nor past its interval, so nothing
            // runs.
            Assert.Equal(0, ran);
            action.SetDevicesExecuteNow(true);
            timer.Tick();
            Assert.Equal(1, ran);
            // Running the action clears its execute-now flag.
            Assert.False(action.GetTimerActionInfo().ExecuteNow);
            // 801 hours ago is past the 800-hour interval, so the action is due again.
            host.Execute("UPDATE plugin_belnetia_sa_pls_basic SET LastCacheDataExecution = NOW() - INTERVAL 801 HOUR");
            timer.Tick();
            // Two ticks give only one more run: the first records a new last execution, which
            // makes the second tick not due, so the count goes from 1 to 2.
            timer.Tick();
            Assert.Equal(2, ran);
        }
    }
}
