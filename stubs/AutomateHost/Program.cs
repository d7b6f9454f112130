// Stand-in for the monitoring host: loads the plug-in (DorroZo.dll) and drives its entry classes
// as the host's server, agent and Control Center would. Roles:
//   server [--seconds N]                                  ISync2: Initialize, Syncronize, run N s, Decommision
//   agent-gather <computerId> <configurationNumber|name>  IGather on this machine, data to the IGatherProcess
//   agent-command <commandNumber> [parameters]            ISvcCommand.ExecuteCommand
//   control-center [--user N] [--superadmin] [--classes "1,2"]  IPlugin members and IPermissions
//   sign-in <email> <password> <clientId> <clientSecret> <parentKeyCode>  stores the console
//       credentials as the plug-in's settings screen would (BelnetiaService.Authenticate)
// The database comes from --db or LABTECH_DB (default: MariaDB on 127.0.0.1).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading;
using LabTech.Interfaces;
using WelraFenFramework.Extensions;

namespace AutomateHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = args.ToList();
            var database = new HostDatabase(Option(options, "--db"));
            var plugin = Assembly.Load("DorroZo");
            var role = options.FirstOrDefault();
            switch (role)
            {
                case "server":
                    RunServer(plugin, new ServerHost(database), int.Parse(Option(options, "--seconds") ?? "0"));
                    return 0;
                case "agent-gather" when options.Count >= 3:
                    RunGather(plugin, new ServerHost(database), int.Parse(options[1]), options[2]);
                    return 0;
                case "agent-command" when options.Count >= 2:
                    return RunCommand(plugin, int.Parse(options[1]), options.Count > 2 ? options[2] : "");
                case "control-center":
                    RunControlCenter(plugin, new ServerHost(database, int.Parse(Option(options, "--user") ?? "0")),
                        options.Contains("--superadmin"), Option(options, "--classes") ?? "");
                    return 0;
                case "sign-in" when options.Count >= 6:
                    return SignIn(new ServerHost(database), options[1], options[2], options[3], options[4], options[5]) ? 0 : 1;
                default:
                    Console.Error.WriteLine("usage: AutomateHost sign-in <email> <password> <clientId> <clientSecret> <parentKeyCode> | server [--seconds N] | agent-gather <computerId> <configurationNumber|name> | " +
                                            "agent-command <commandNumber> [parameters] | control-center [--user N] [--superadmin] [--classes LIST]  [--db CONNECTIONSTRING]");
                    return 2;
            }
        }

        public static void RunServer(Assembly plugin, ServerHost host, int seconds)
        {
            var syncs = Create<ISync2>(plugin);
            foreach (var sync in syncs)
            {
                Console.WriteLine("Initialize " + sync.Name);
                sync.Initialize(host);
            }
            foreach (var sync in syncs)
            {
                Console.WriteLine("Syncronize " + sync.Name);
                sync.Syncronize();
            }
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            foreach (var sync in syncs)
            {
                Console.WriteLine("Decommision " + sync.Name);
                sync.Decommision();
            }
        }

        public static void RunGather(Assembly plugin, ServerHost server, int computerId, string gatherKey)
        {
            var processes = Create<IGatherProcess>(plugin);
            processes.ForEach(p => p.Initialize(server));
            var agent = new AgentHost(computerId, processes);
            var gather = Create<IGather>(plugin).FirstOrDefault(g => g.ConfigurationNumber.ToString() == gatherKey || g.Name == gatherKey)
                         ?? throw new ArgumentException("No IGather " + gatherKey);
            gather.Initialize(agent);
            var data = gather.GatherData(new NameValueCollection());
            Console.WriteLine(gather.Name + " gathered: " + string.Join(", ", data.AllKeys.Select(k => k + "=" + data[k])));
            if (data.Count > 0) agent.IGatherProcessSendData(data, gather.ConfigurationNumber);
            foreach (var result in agent.Results)
            {
                Console.WriteLine(result);
                gather.ProcessReturn(result);
            }
            gather.Decommision();
        }

        public static int RunCommand(Assembly plugin, int commandNumber, string parameters)
        {
            var command = Create<ISvcCommand>(plugin).FirstOrDefault(c => c.CommandNumber == commandNumber)
                          ?? throw new ArgumentException("No ISvcCommand " + commandNumber);
            command.Initialize(new AgentHost(0, new List<IGatherProcess>()));
            var errorLevel = 0;
            var result = command.ExecuteCommand(parameters, ref errorLevel);
            Console.WriteLine(command.Name + " returned \"" + result + "\" with error level " + errorLevel);
            command.Decommision();
            return errorLevel;
        }

        public static void RunControlCenter(Assembly plugin, ServerHost host, bool superAdmin, string userClasses)
        {
            foreach (var p in Create<IPlugin>(plugin))
            {
                Console.WriteLine($"Plugin: {p.Name}\nAuthor: {p.Author}\nVersion: {p.Version}\nAbout: {p.About}\n" +
                                  $"IsCompatible: {p.IsCompatible(host)}\nIsLicensed: {p.IsLicensed(host)}");
            }
            foreach (var permissions in Create<IPermissions>(plugin))
            {
                permissions.Initialize(host);
                var set = permissions.GetPermissionSet(host.UserID, superAdmin, userClasses);
                Console.WriteLine($"{permissions.Name}: user {host.UserID}, super admin {superAdmin}, classes '{userClasses}': {set.Count} entries");
                foreach (var key in set.Keys.Cast<string>().OrderBy(k => k)) Console.WriteLine("  " + key + " = " + set[key]);
            }
        }

        /// <summary>
        /// The plug-in's credentials screen is not part of this code; this does what it would:
        /// sign in through the plug-in's BelnetiaService, which stores the credentials (encrypted).
        /// </summary>
        public static bool SignIn(ServerHost host, string email, string password, string clientId, string clientSecret, string parentKeyCode)
        {
            DorroZo.Core.Global.Instance.Host = host;
            var settings = new DorroZo.Database.Models.PartnerSettings
            {
                Id = 1, UserEmail = email, Password = password.ToSecureString(), ClientId = clientId,
                ClientSecret = clientSecret.ToSecureString(), ParentGsmKeyCode = parentKeyCode
            };
            DorroZo.Core.Global.Instance.ApiSettings = settings;
            var signedIn = DorroZo.Core.Global.Instance.BelnetiaService.Authenticate(settings);
            Console.WriteLine(signedIn ? "Signed in; credentials stored" : "Sign-in refused");
            return signedIn;
        }

        public static List<T> Create<T>(Assembly plugin)
        {
            Type[] types;
            try
            {
                types = plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The WPF screens cannot load here (no WPF under Mono); the host's entry classes can.
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types
                .Where(t => IsEntryClass<T>(t))
                .Select(t => (T)Activator.CreateInstance(t))
                .ToList();
        }

        private static bool IsEntryClass<T>(Type type)
        {
            try
            {
                return typeof(T).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                return false; // a WPF type
            }
        }

        private static string Option(List<string> options, string name)
        {
            var i = options.IndexOf(name);
            return i >= 0 && i + 1 < options.Count ? options[i + 1] : null;
        }
    }
}
