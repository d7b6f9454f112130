/*
 * Server-side gather process that turns threat entries sent by an endpoint into ComputerDataThreat
 * rows. Initialize must run first because it publishes the host as the shared database access on
 * Global.Instance. The three-argument ProcessGatheredData does the work. Each value is expected as
 * "path|group|hexSeconds", and only threats seen in the last 90 days are stored.
 * ComputerSettings.LastThreatSync is also refreshed. The two-argument overload only returns a
 * fixed string.
 */
using Properties = DorroZo.Properties;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using LabTech.Interfaces;
using SyvoRo.Core;
using Global = DorroZo.Core.Global;

namespace SyvoRo.LabTech.Server
{
    public class GatherActiveThreatsProcess : IGatherProcess
    {
        private IASPHost _host;
        private IDatabaseAccess _db;

        public void Initialize(IASPHost host)
        {
            _host = host;
            _db = (IDatabaseAccess)_host;
            Global.Instance.Host = _db;
            Global.Instance.Logger.Info("Initialized GatherActiveThreatsProcess");
        }

        public void Decommision()
        {
            _host = null;
        }

        public string ProcessGatheredData(int computerId, NameValueCollection data, ref object internalUseOnly)
        {
            try
            {
                Global.Instance.Logger.Debug($"Starting gathering threats computer ID: {computerId}");
                var found = false;
                foreach (var key in data.AllKeys)
                {
                    // The pattern is not anchored, so any key that contains at least one digit
                    // matches.
                    if (Regex.IsMatch(key, @"(?:\d*)?\d+"))
                    {
                        var threat = data[key];
                        var start = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                        var split = threat.Split('|');
                        // The third field is hex seconds since the Unix epoch. For example,
                        // "5F5E1000" is 1,600,000,000 seconds.
                        var lastSeen = start.AddSeconds(Convert.ToInt32(split[2], 16));
                        // Entries last seen 90 or more days before the current local time are
                        // skipped.
                        if (DateTime.Now - lastSeen < new TimeSpan(90, 0, 0, 0))
                        {
                            var path = split[0];
                            var malwareGroup = split[1];
                            var lastSeenString = lastSeen.ToString("yyyy-MM-dd HH:mm:ss");
                            Global.Instance.Logger.Info(path);
                            // Path.GetFileName keeps only the part after the last directory
                            // separator, which is stored apart from the full path.
                            var fileName = Path.GetFileName(path);
                            var threatRecord = new ComputerDataThreat
                            {
                                ComputerID = computerId,
                                LastSeen = lastSeenString,
                                FileName = fileName,
                                PathName = path,
                                MalwareGroup = malwareGroup
                            };
                            Global.Instance.Logger.Debug("Inserting threat " + threat);
                            Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataThreat))
                                .Insert(threatRecord, true);
                            found = true;
                        }
                    }

                    // This runs once for every key, including keys that fail the pattern, so an
                    // empty collection writes no sync time at all.
                    LogComputerThreatSyncTime(computerId);
                }

                if (found)
                    Global.Instance.Logger.Info($"Gathered threats for computer ID: {computerId}");
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }

            // The same text is returned whether or not the loop failed, and errors are only
            // logged.
            return "Gathered Threats";
        }

        public void LogComputerThreatSyncTime(int computerId)
        {
            // Looks up the existing settings row by its ComputerID column and starts a new row for
            // the computer when none is found.
            var computerSettings =
                (ComputerSettings)
                Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerSettings))
                    .SelectOne(computerId, "ComputerID");
            if (computerSettings == null)
                computerSettings = new ComputerSettings { ComputerID = computerId };
            // The sync time is stored as UTC text, while LastSeen above is derived against local
            // time.
            computerSettings.LastThreatSync = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerSettings))
                .Insert(computerSettings, true);
        }

        public string ProcessGatheredData(int computerId, NameValueCollection data)
        {
            return "wrong gather data function";
        }

        public string Name => Properties.Resources.PluginName + " - Get Belnetia Active Threats Gather Process";

        public int ConfigurationNumber => Convert.ToInt32(
            Properties.Resources.GetBelnetiaActiveThreatsGatherProcessConfigurationNumber);
    }
}
