using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WelraFenFramework
{
    /// <summary>
    /// Lets the host find the libraries that ship beside the plug-in's DLL, which is loaded from a
    /// folder the host does not probe.
    /// </summary>
    public static class ResolveAssemblies
    {
        private static bool _registered;

        public static void SetupAssemblyResolveOnCurrentAppDomain()
        {
            if (_registered) return;
            _registered = true;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var name = new AssemblyName(args.Name).Name;
                var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
                if (loaded != null) return loaded;
                var path = Path.Combine(Path.GetDirectoryName(typeof(ResolveAssemblies).Assembly.Location) ?? "", name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
        }
    }
}
