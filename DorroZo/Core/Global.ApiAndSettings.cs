using LabTech.Interfaces;
using DorroZo.Api;
using DorroZo.Api.Models;
using DorroZo.Database.Models;
using WelraFenFramework.Extensions;

namespace DorroZo.Core
{
    /// <summary>
    /// The members the DorroZo side reads from the process-wide singleton: the API service and its
    /// error context, the stored settings rows and the Control Center host.
    /// </summary>
    public partial class Global
    {
        private BelnetiaService _belnetiaService;

        public HttpManager HttpManager { get; } = new HttpManager();

        /// <summary>
        /// Built on first use, once HttpManager exists.
        /// </summary>
        public BelnetiaService BelnetiaService => _belnetiaService ?? (_belnetiaService = new BelnetiaService());

        public ApiErrorContext ApiErrorContext { get; } = new ApiErrorContext();

        public PartnerSettings ApiSettings { get; set; }

        public Settings ApplicationSettings { get; set; }

        /// <summary>
        /// The Control Center host, which sends commands to agents.
        /// </summary>
        public IControlCenter5 CC5 { get; set; }

        public string DxTheme { get; set; }

        public bool AutomateThemeStored { get; set; }

        /// <summary>
        /// The dashboard's root control (a WPF element), kept untyped so this class loads where WPF
        /// is absent.
        /// </summary>
        public object DashboardNavigationUserControl { get; set; }

        /// <summary>
        /// True when the stored partner settings hold everything needed to sign in.
        /// </summary>
        public bool CredsAvailable()
        {
            PartnerSettings settings = AutomateDatabaseContext.Table(typeof(PartnerSettings)).SelectOne(1, "id");
            return settings != null
                   && !string.IsNullOrEmpty(settings.ClientId)
                   && !string.IsNullOrEmpty(settings.ParentGsmKeyCode)
                   && !string.IsNullOrEmpty(settings.UserEmail)
                   && !string.IsNullOrEmpty(settings.ClientSecret.ToPlainString())
                   && !string.IsNullOrEmpty(settings.Password.ToPlainString());
        }

        public void SetSyncError()
        {
            StoreSyncError(true);
        }

        public void ClearSyncError()
        {
            StoreSyncError(false);
        }

        private void StoreSyncError(bool error)
        {
            ApplicationSettings = AutomateDatabaseContext.Table(typeof(Settings)).SelectOne(1, "id");
            ApplicationSettings.LastSyncError = error;
            AutomateDatabaseContext.Table(typeof(Settings)).Insert(ApplicationSettings, true);
        }
    }
}
