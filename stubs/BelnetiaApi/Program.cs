// Stand-in for the antivirus vendor's cloud console API. Usage:
//   dotnet run --project stubs/BelnetiaApi -f net10.0 -- --seed stubs/BelnetiaApi/seed.json [--prefix http://127.0.0.1:8765/]
using System;
using System.Linq;
using System.Threading;

namespace BelnetiaApi
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var list = args.ToList();
            string Option(string name) => list.IndexOf(name) is int i && i >= 0 && i + 1 < list.Count ? list[i + 1] : null;
            var seed = Option("--seed");
            if (seed == null)
            {
                Console.Error.WriteLine("usage: BelnetiaApi --seed FILE [--prefix http://127.0.0.1:8765/]");
                return 2;
            }
            using (var console = BelnetiaConsole.FromFile(seed, Option("--prefix") ?? "http://127.0.0.1:8765/"))
            {
                console.Start();
                Console.WriteLine("Belnetia console stand-in listening; Ctrl+C stops it.");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
