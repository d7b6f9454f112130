using System;
using System.Data;
using System.IO;
using System.Resources;
using System.Threading;
using AutomateHost;
using BelnetiaApi;
using DorroZo.Core;
using DorroZo.Database.Models;
using LabTech.Interfaces;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using WelraFenCWA.Database;
using WelraFenFramework.Extensions;
using Xunit;

namespace DorroZo.Tests
{
    /// <summary>
    /// Test helper: an empty host database `labtech` with the plug-in's Global pointed at it, as the
    /// host's server start does; host data, stored credentials and the console stand-in.
    /// </summary>
    public static class Lab
    {
        public static string File(string name) => Path.Combine(Path.GetDirectoryName(new Uri(typeof(Lab).Assembly.CodeBase).LocalPath), name);

        public static string Resource(string name) =>
            new ResourceManager("DorroZo.Properties.Resources", typeof(Global).Assembly).GetString(name);

        /// <summary>
        /// Recreates the host tables; with <paramref name="schema"/> also the plug-in's tables, with
        /// a one-second timer tick and every timer action waiting for its execute-now flag.
        /// </summary>
        public static ServerHost Reset(bool schema = false)
        {
            var database = new HostDatabase();
            var builder = new MySqlConnectionStringBuilder(database.ConnectionString) { Database = "" };
            using (var connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS labtech; CREATE DATABASE labtech CHARACTER SET utf8mb4; USE labtech;" +
                                 System.IO.File.ReadAllText(File("labtech.sql")), connection).ExecuteNonQuery();
            }
            var host = new ServerHost(database);
            Global.Instance.Host = host;
            Global.Instance.AutomateDatabaseContext = null;
            Global.Instance.ApiSettings = null;
            Global.Instance.ApplicationSettings = null;
            Assert.NotNull(Global.Instance.AutomateDatabaseContext);
            if (schema)
            {
                new DatabaseCreator(Resource("DatabaseSchema"), host).CreateDatabase();
                var actions = "";
                foreach (var action in new[] { "PolicyReset", "CacheData", "CacheClients", "CacheDNSSummary", "CacheSites" })
                    actions += $", {action}TimerInterval = '800:00:00', Last{action}Execution = NOW()";
                host.Execute("UPDATE plugin_belnetia_sa_pls_basic SET MainPluginTimerInterval = '00:00:01'" + actions);
            }
            return host;
        }

        /// <summary>The demo host data (stubs/AutomateHost/demo.sql).</summary>
        public static void SeedHost(this IDatabaseAccess host)
        {
            host.Execute(System.IO.File.ReadAllText(File("demo.sql")));
        }

        /// <summary>Plug-in tables, demo host data and stored credentials.</summary>
        public static ServerHost SignedIn()
        {
            var host = Reset(schema: true);
            host.SeedHost();
            SaveCredentials();
            return host;
        }

        /// <summary>The server start: the plug-in's Sync2.Initialize, as the host calls it.</summary>
        public static LabTech.Server.Sync2 Start(this ServerHost host)
        {
            var sync = new LabTech.Server.Sync2();
            sync.Initialize(host);
            return sync;
        }

        /// <summary>Stores the partner credentials through the plug-in's own model (secrets encrypted).</summary>
        public static void SaveCredentials(string password = "Passw0rd!")
        {
            Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).Insert(new PartnerSettings
            {
                Id = 1, ClientId = "dorrozo-plugin", ClientSecret = "client-secret-1".ToSecureString(), UserEmail = "admin@msp.example",
                Password = password.ToSecureString(), ParentGsmKeyCode = "PARENT-0001"
            }, true);
            // Read back as the server start does.
            Global.Instance.ApiSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).SelectOne(1, "id");
        }

        /// <summary>Starts the console stand-in on the address the plug-in's resources name.</summary>
        public static BelnetiaConsole Console(Action<JObject> edit = null)
        {
            var seed = JObject.Parse(System.IO.File.ReadAllText(File("seed.json")));
            edit?.Invoke(seed);
            var console = new BelnetiaConsole(seed, Resource("BelnetiaBaseUrl"));
            console.Start();
            return console;
        }

        /// <summary>Sets an action's execute-now flag and waits until the plug-in's timer has run it.</summary>
        public static void RunTimerAction(this IDatabaseAccess host, string action)
        {
            host.Execute($"UPDATE plugin_belnetia_sa_pls_basic SET Last{action}Execution = NULL, Execute{action}Now = 1");
            var until = DateTime.Now.AddSeconds(90);
            while (host.Scalar($"SELECT Last{action}Execution FROM plugin_belnetia_sa_pls_basic") == "")
            {
                Assert.True(DateTime.Now < until, action + " did not run");
                Thread.Sleep(200);
            }
        }

        public static DataTable Rows(this IDatabaseAccess host, string sql) => host.ParameterizedQuery(new ParameterizedQuery { Query = sql }).Tables[0];

        public static string Scalar(this IDatabaseAccess host, string sql) => host.ParameterizedScalarQuery(new ParameterizedQuery { Query = sql });

        public static void Execute(this IDatabaseAccess host, string sql) => host.ParameterizedNonQuery(new ParameterizedQuery { Query = sql });
    }

    [CollectionDefinition("database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }
}
