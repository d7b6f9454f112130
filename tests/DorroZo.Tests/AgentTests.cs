using System;
using System.Collections.Specialized;
using System.Linq;
using AutomateHost;
using DorroZo.Core;
using Microsoft.Win32;
using SyvoRo.LabTech.Server;
using Xunit;

namespace DorroZo.Tests
{
    /// <summary>The agent and server-side gather classes, run through the host stand-in's agent roles.</summary>
    [Collection("database")]
    public class AgentTests
    {
        /// <summary>
        /// Agent values live under the 32-bit registry view of HKLM (Wow6432Node); the poll test
        /// also uses the plain SOFTWARE\WRData path for the other bitness.
        /// </summary>
        private const string Base = @"SOFTWARE\Wow6432Node\WRData\";

        /// <summary>
        /// Deletes the whole key tree first, where false means a missing key is no error, so values
        /// left by an earlier test cannot leak in; it then recreates the key and writes each
        /// name/value pair, and with no pairs it leaves an empty key.
        /// </summary>
        private static void SetRegistry(string key, params (string Name, object Value)[] values)
        {
            Registry.LocalMachine.DeleteSubKeyTree(Base + key, false);
            using (var k = Registry.LocalMachine.CreateSubKey(Base + key))
                foreach (var (name, value) in values) k.SetValue(name, value);
        }

        /// <summary>
        /// Seconds since the Unix epoch, truncated to int and written as uppercase hex without a
        /// prefix, the time format of the threat history entries below; for example 1970-01-01
        /// 00:01:00 gives 60 seconds and "3C".
        /// </summary>
        private static string Hex(DateTime utc) => ((int)(utc - new DateTime(1970, 1, 1)).TotalSeconds).ToString("X");

        [Fact]
        public void GatherMachineIdSavesTheIdsOnTheServer()
        {
            var host = Lab.Reset(schema: true);
            host.SeedHost();
            SetRegistry("Status", ("DeviceMID", "dev-5"), ("InstanceMID", "inst-5"));
            // Runs config "7101" for computer 5, whose input here is the Status key's DeviceMID
            // and InstanceMID.
            Program.RunGather(typeof(Global).Assembly, host, 5, "7101");

            // The stored id joins instance, device and device again with ":::", and both the
            // status table and the console GSM table get it for computer 5.
            Assert.Equal("inst-5:::dev-5:::dev-5", host.Scalar("SELECT MachineId FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 5"));
            Assert.Equal("inst-5:::dev-5:::dev-5", host.Scalar("SELECT MachineId FROM plugin_belnetia_sa_cd_consolegsm WHERE ComputerID = 5"));
        }

        [Fact]
        public void MachineIdRulesForEmptyIdsNonGsmClientsAndNoData()
        {
            var host = Lab.Reset(schema: true);
            host.SeedHost();
            host.Execute("INSERT INTO computers (ComputerID, ClientID, Name) VALUES (6, 3, 'nosite-pc')");
            SetRegistry("Status", ("DeviceMID", ""), ("InstanceMID", ""));
            Program.RunGather(typeof(Global).Assembly, host, 6, "7101");
            // With empty ids the gather stores no status row at all, rather than an empty one.
            Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 6"));

            // A client without a console site is not GSM: only the status row gets the id.
            SetRegistry("Status", ("DeviceMID", "dev-6"), ("InstanceMID", "inst-6"));
            Program.RunGather(typeof(Global).Assembly, host, 6, "7101");
            Assert.Equal("inst-6:::dev-6:::dev-6", host.Scalar("SELECT MachineId FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 6"));
            Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cd_consolegsm WHERE ComputerID = 6"));

            // No data from the agent clears the ids and the endpoint id.
            host.Execute("INSERT INTO plugin_belnetia_sa_cd_consolegsm (ComputerID, MachineId, EndpointId) VALUES (1, 'M-A1', 'ep-a1')");
            // The ref overload needs a variable; the test never reads it back.
            object state = null;
            // An empty collection stands for no data from the agent; computer 1 was given a
            // console row just before, so the clearing of MachineId and EndpointId can be seen.
            Assert.Equal("Deleted previous installations Machine ID", new GatherMachineIdProcess().ProcessGatheredData(1, new NameValueCollection(), ref state));
            Assert.Equal("", host.Scalar("SELECT MachineId FROM plugin_belnetia_sa_cd_skystatus WHERE ComputerID = 1"));
            // IFNULL turns null into empty, so "|" means both columns are empty or null.
            Assert.Equal("|", host.Scalar("SELECT CONCAT(IFNULL(MachineId, ''), '|', IFNULL(EndpointId, '')) FROM plugin_belnetia_sa_cd_consolegsm WHERE ComputerID = 1"));
        }

        [Fact]
        public void GatherActiveThreatsStoresThreatsOfTheLast90Days()
        {
            var host = Lab.Reset(schema: true);
            object state = null;
            host.SeedHost();
            // Forward slashes: Path.GetFileName splits only on them here (not Windows).
            SetRegistry(@"Threats\History", ("1", @"C:/Users/ann/bad.exe|Trojan|" + Hex(DateTime.UtcNow.AddDays(-2))),
                ("2", @"C:/old/worm.dll|Worm|" + Hex(DateTime.UtcNow.AddDays(-120))), ("Note", "not a threat"));
            Program.RunGather(typeof(Global).Assembly, host, 1, "7102");
            // Running the gather twice must still leave one row, so a repeat run does not
            // duplicate stored threats.
            Program.RunGather(typeof(Global).Assembly, host, 1, "7102");

            // Only the 2-day-old entry is kept: the 120-day one is past 90 days and "Note" has no
            // path|group|time form; the path is cut down to its file name.
            Assert.Equal("1 bad.exe Trojan", string.Join(" ", host.Rows("SELECT ComputerID, FileName, MalwareGroup FROM plugin_belnetia_sa_cd_threats").Rows.Cast<System.Data.DataRow>().Select(r => string.Join(" ", r.ItemArray))));
            // The gather also stamps the computer's last threat sync time.
            Assert.NotEqual("", host.Scalar("SELECT LastThreatSync FROM plugin_belnetia_sa_cs_basic WHERE ComputerID = 1"));
            // A value that is not "path|group|hex seconds" stores nothing.
            new GatherActiveThreatsProcess().ProcessGatheredData(2, new NameValueCollection { { "1", "C:\\x.exe|Virus" } }, ref state);
            Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM plugin_belnetia_sa_cd_threats WHERE ComputerID = 2"));
        }

        [Fact]
        public void PollCommandSetsUpdateNowForTheAgentsBitness()
        {
            // Recreates the Wow6432Node Actions key empty; the next line makes sure the plain key
            // exists too, so both bitness paths can be written.
            SetRegistry("Actions");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WRData\Actions").Close();
            // Parameter "true" writes UpdateNow = 1 under the Wow6432Node key and returns 0;
            // "false" writes it under the plain key.
            Assert.Equal(0, Program.RunCommand(typeof(Global).Assembly, 7001, "true"));
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(Base + "Actions").GetValue("UpdateNow"));
            Assert.Equal(0, Program.RunCommand(typeof(Global).Assembly, 7001, "false"));
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WRData\Actions").GetValue("UpdateNow"));
            // A parameter that is neither true nor false gives 1.
            Assert.Equal(1, Program.RunCommand(typeof(Global).Assembly, 7001, "soon"));
        }

        [Fact]
        public void SyncronizeAsksAgentsWithoutMachineIdForIt()
        {
            var host = Lab.Reset(schema: true);
            host.SeedHost();
            // Computer 1 gets a MachineId, so Syncronize should queue command 21 only for
            // computers 2, 3 and 4.
            host.Execute("INSERT INTO plugin_belnetia_sa_cd_consolegsm (ComputerID, MachineId) VALUES (1, 'M-A1')");
            var sync = new Sync2();
            sync.Initialize(host);
            sync.Syncronize();

            Assert.Equal("2:21 3:21 4:21", string.Join(" ", host.Rows("SELECT ComputerID, Command FROM commands ORDER BY ComputerID").Rows.Cast<System.Data.DataRow>().Select(r => r[0] + ":" + r[1])));
        }
    }
}
