using LabTech.Interfaces;
using WelraFenCWA.Database;
using DorroZo.Properties;
using SyvoRo.Core;

namespace DorroZo.Core
{
    /// <summary>
    /// Process-wide holder for the database access, database context and logger.
    /// </summary>
    public partial class Global
    {
        private IDatabaseAccess _host;
        private static volatile Global _instance;

        // ReSharper disable once UnusedMember.Local
        private Global()
        {
            // Assembly resolution is hooked up before anything else, so later loads of shared
            // libraries can be found.
            WelraFenFramework.ResolveAssemblies.SetupAssemblyResolveOnCurrentAppDomain();
            // The logger needs no host, so classes that run on an agent (no database) can log too.
            Logger = new RaLogger
            {
                MaxFileSizeBytes = 5242880
            };
        }

        /// <summary />
        public IDatabaseAccess Host
        {
            get => _host;
            set => _host = value;
        }

        #region "Database Context"

        /// <summary />
        public DatabaseContext AutomateDatabaseContext { get; set; }
        #endregion

        /// <summary />
        public RaLogger Logger { get; set; }

        /// <summary>
        ///     Singleton 
        /// </summary>
        public static Global Instance
        {
            // The first call only creates the instance (with its logger); the context is built on
            // a later call, once Host has been set.
            get
            {
                lock (SyncRoot)
                {
                    if (_instance != null)
                    {
                        // The context is built once; until Host is set it stays null.
                        if (_instance.AutomateDatabaseContext == null && _instance.Host != null)
                        {
                            _instance.AutomateDatabaseContext = new DatabaseContext(_instance.Host, Resources.AesKey, Resources.AesIV,
                                Resources.DatabaseSchema, true);
                        }
                        return _instance;
                    }

                    _instance = new Global();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Every access to Instance takes this lock, so creation and setup run on one thread at a
        /// time.
        /// </summary>
        private static readonly object SyncRoot = new object();
    }
}
