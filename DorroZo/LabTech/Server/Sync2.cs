/*
 * Runs the plugin's server-side startup and its recurring sync jobs against the host database.
 * Initialize first builds a shared DatabaseContext in Global.Instance. It then repairs and creates
 * the schema, reads the settings rows with id 1, migrates, and installs scripts, searches, groups,
 * monitors and audit actions. Last, it registers five named jobs on a MainPluginTimer. Most jobs
 * reload settings from the database before acting, check ApiErrorContext.CanAuth, and call into a
 * CacheData instance, so the stored settings rows carry state between runs. Most steps catch and
 * log their own exceptions, so one failed step usually leaves the later ones to run.
 */
namespace DorroZo.LabTech.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Api;
    using Api.Models;
    using Core;
    using Database;
    using Database.Models;
    using global::LabTech.Interfaces;
    using Properties;
    using WelraFenCWA.VelriRen_Automate;
    using WelraFenCWA.VelriRen_Automate.Models;
    using WelraFenCWA.Database;
    using WelraFenFramework.Security;
    using WelraFenFramework.MainPluginTimer;
    using Settings = Database.Models.Settings;
    using ComputerSettings = SyvoRo.Core.ComputerSettings;
    using ComputerDataThreat = SyvoRo.Core.ComputerDataThreat;
    /// <summary>
    /// Configures and maintains the databse, fires off plugin timers calling the <see cref="Api.CacheData"/> class periodically
    /// </summary>
    public class Sync2 : ISync2
    {
        /// <summary>
        /// <see cref="CacheData"/>
        /// </summary>
        private CacheData _cacheData;

        /// <summary>
        /// The <see cref="MainPluginTimer"/> object
        /// </summary>
        private MainPluginTimer _mainPluginTimer;

        /// <summary>
        /// <see cref="MigrationManager"/>
        /// </summary>
        private MigrationManager _migrationManager;

        #region Implementation of IPlugin

        /// <summary>
        ///     Initializes the Plugin.
        /// </summary>
        /// <param name="host">
        ///     <see cref="IControlCenter" />
        /// </param>
        public void Initialize(IControlCenter host)
        {
            // Initialize runs its setup steps in a fixed order because later steps read what
            // earlier ones store. The context and both settings rows are used by migration,
            // version stamping and the timer jobs. The outer catch logs any failure that no inner
            // catch handles, and such a failure skips every step after it, including the timer.
            try
            {
                // The host is cast with as, so a host that does not implement IDatabaseAccess
                // yields null. The same cast is repeated for the context and for each timer action
                // below.
                Global.Instance.Host = host as IDatabaseAccess;
                // The context is built from the embedded AES key, IV and schema resources and kept
                // in Global.Instance, where every method of this class reads it.
                Global.Instance.AutomateDatabaseContext =
                    new DatabaseContext(host as IDatabaseAccess, Resources.AesKey, Resources.AesIV,
                        Resources.DatabaseSchema, true);

                // Duplicate computer-settings rows are removed before CreateDatabase runs. This
                // only happens when that table already exists, so on a fresh install there is
                // nothing to clean.
                FixDuplicatedRecordsDueToLossOfPrimaryKeys();

                // Initialize calls CreateDatabase here directly, and it runs again later inside
                // LoadContent.
                CreateDatabase();

                // The settings object is read from the row with id 1. The as-cast gives null if
                // the row is missing, and the settings checks below would then throw into the
                // outer catch.
                Global.Instance.ApplicationSettings =
                    Global.Instance.AutomateDatabaseContext.Table(typeof(Settings)).SelectOne(1, "id") as Settings;

                // Partner settings follow the same rule: row id 1, loaded into Global.Instance for
                // the API calls made later.
                Global.Instance.ApiSettings =
                    Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings)).SelectOne(1, "id") as
                        PartnerSettings;

                // When MigrationIncompatible reports true, Initialize returns here. No migration,
                // content install, site cache or timer happens, so the scheduled jobs do not run
                // until the next start. Decommision copes with this because it null-checks the
                // timer.
                _migrationManager = new MigrationManager();
                if (_migrationManager.MigrationIncompatible())
                    return;

                // Migrate runs only after the compatibility check passes and before the site
                // interval check and version stamp.
                _migrationManager.Migrate();

                // Checks if the plugin has been upgraded from 2.9 to 3.0.11 and forces a re-sync of sites
                if (Global.Instance.ApplicationSettings.CacheSitesTimerInterval.TotalMinutes < 60)
                {
                    // 23 hours 50 minutes is 1430 minutes. For example, a stored 30-minute
                    // interval fails the under-60 test and is replaced and saved, while an
                    // interval of 60 minutes or more is left alone. Insert with a second argument
                    // of true is how this class writes back changes to an existing row.
                    Global.Instance.ApplicationSettings.CacheSitesTimerInterval = new TimeSpan(23, 50, 0);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                        .Insert(Global.Instance.ApplicationSettings, true);
                    Global.Instance.Logger.Info("Reset site sync interval to once per day");
                }

                // The running assembly's version is stamped into the settings row after migration
                // has run.
                SetDatabaseVersion();

                // LoadContent calls CreateDatabase again, then installs scripts, searches, groups,
                // monitors, remote monitors and audit actions.
                LoadContent();

                try
                {
                    // The CacheData instance is created here and kept in _cacheData for CacheData,
                    // CacheClients and CacheSites. If this try fails before the assignment, those
                    // jobs find a null field and log the failure through their own catches.
                    _cacheData = new CacheData();

                    // The token refresh comes before the first site fetch. A throw here skips the
                    // startup site cache but not the rest of Initialize.
                    RefreshAccessToken();

                    // Sites are fetched at startup only when the site table is empty. Otherwise
                    // the scheduled CacheSites job keeps them current.
                    if (
                        !Global.Instance.AutomateDatabaseContext.Table(typeof(BelnetiaGsmSite))
                            .SelectAll()
                            .Any())
                    {
                        CacheSites();
                    }
                }
                catch (Exception e)
                {
                    // This catch covers both the token refresh and the site caching, so startup
                    // goes on to the settings reset and the timer.
                    Global.Instance.Logger.Error(e, "Failed to cache sites.");
                }

                try
                {
                    // Settings are re-read because earlier steps replace
                    // Global.Instance.ApplicationSettings with their own fresh copies.
                    Global.Instance.ApplicationSettings =
                        Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                            .SelectOne(1, "id") as Settings;

                    // CacheClients skips whenever this flag is true. Clearing it at startup means
                    // a flag left true by a run that never finished does not block client caching
                    // after a restart.
                    Global.Instance.ApplicationSettings.CacheClientsInProgress = false;
                    Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                        .Insert(Global.Instance.ApplicationSettings, true);
                }
                catch (Exception e)
                {
                    Global.Instance.Logger.Error(e, "Failed to reset Cache Clients In Progress.");
                }

                try
                {
                    // The tick interval is stored as a TimeSpan and passed as whole seconds.
                    // Convert.ToInt32 rounds to the nearest integer, so an interval of 1.5 minutes
                    // gives 90.
                    _mainPluginTimer = new MainPluginTimer(
                        Convert.ToInt32(Global.Instance.ApplicationSettings.MainPluginTimerInterval.TotalSeconds));

                    // Each action is registered under a name in the plugin_belnetia_sa_pls_basic
                    // table, keyed by plugin GUID, presumably where its schedule is kept.
                    _mainPluginTimer.AddIntervalTimedAction(new AutomateIntervalTimedAction("PolicyReset",
                        ResetTempPolicies,
                        host as IDatabaseAccess,
                        "plugin_belnetia_sa_pls_basic", Resources.PluginGuid));

                    // Each action pairs a name with one of this class's methods. The host, table
                    // name and plugin GUID are passed the same way to all five actions.
                    _mainPluginTimer.AddIntervalTimedAction(new AutomateIntervalTimedAction("CacheData", CacheData,
                        host as IDatabaseAccess,
                        "plugin_belnetia_sa_pls_basic", Resources.PluginGuid));
                    // CacheClients is scheduled like the others, but its own in-progress flag
                    // stops a run from doing work while that flag is set.
                    _mainPluginTimer.AddIntervalTimedAction(new AutomateIntervalTimedAction("CacheClients",
                        CacheClients,
                        host as IDatabaseAccess,
                        "plugin_belnetia_sa_pls_basic", Resources.PluginGuid));

                    // The DNS job uses its own CacheData instance, not _cacheData.
                    _mainPluginTimer.AddIntervalTimedAction(new AutomateIntervalTimedAction("CacheDNSSummary",
                        CacheDNSSummary, host as IDatabaseAccess,
                        "plugin_belnetia_sa_pls_basic", Resources.PluginGuid));
                    // The daily site sync, on CacheSitesTimerInterval.
                    _mainPluginTimer.AddIntervalTimedAction(new AutomateIntervalTimedAction("CacheSites",
                        CacheSites, host as IDatabaseAccess,
                        "plugin_belnetia_sa_pls_basic", Resources.PluginGuid));
                    // Start is called only after all five actions are added. A failure anywhere in
                    // this try leaves no timer running, while the rest of Initialize continues.
                    _mainPluginTimer.Start();
                    Global.Instance.Logger.Info("Created Main Plugin Timer");
                }
                catch (Exception e)
                {
                    // Without a timer, none of the periodic jobs run until the plugin is started
                    // again.
                    Global.Instance.Logger.Error(e,
                        "Failed to create main plugin action timer.");
                }

                try
                {
                    // TimeZone.StandardName gives the standard-time name of the server's zone,
                    // even while daylight saving is in effect.
                    Global.Instance.ApplicationSettings.ServerTimezoneId = TimeZone.CurrentTimeZone.StandardName;
                    Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                        .Insert(Global.Instance.ApplicationSettings, true);
                }
                catch (Exception e)
                {
                    Global.Instance.Logger.Error(e,
                        "Failed to set Server timezone Standard Name.");
                }

                try
                {
                    // This registers the remote command whose number PollManagementConsole later
                    // queues. Failures are caught here because CreateRemoteCommandName has no
                    // handler of its own.
                    CreateRemoteCommandName("Belnetia Poll Manage Console",
                        Resources.PollManagmentConsoleSvcCommandNumber,
                        "Command the endpoint to poll the Belnetia SecureAnywhere management console.");
                }
                catch (Exception ex)
                {
                    Global.Instance.Logger.Error(ex);
                }
            }
            catch (Exception e)
            {
                // This catch only sees failures from steps without their own handler, such as
                // building the context, the first settings reads, migration and the interval
                // reset.
                Global.Instance.Logger.Error(e, "Failed to Initialize Sync2");
            }
        }

        /// <summary>
        /// Removes duplicated ComputerSettings records.
        /// This is from a bugfix for accidental removal of primary keys.
        /// </summary>
        private void FixDuplicatedRecordsDueToLossOfPrimaryKeys()
        {
            // The table name comes from the ComputerSettings mapping, so the existence check and
            // the delete target the same table.
            if (Global.Instance.AutomateDatabaseContext.TableExists(Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerSettings)).Table))
            {
                // ComputerID is the column compared for duplicates. LastThreatSync and "ASC" are
                // passed as the ordering arguments of RemoveDuplicates.
                Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerSettings))
                .RemoveDuplicates("ComputerID", "LastThreatSync", "ASC");
            }
        }

        /// <summary>
        /// Load all content
        /// </summary>
        private void LoadContent()
        {
            // Each step catches its own errors, so one failed install does not stop the next.
            // Searches come before groups because CreateGroups needs the search's SensID to set
            // the auto-join.
            CreateDatabase();
            // Script install only needs the host, so its place in this order does not depend on
            // the other steps.
            CreateScripts();
            CreateSearches();
            // This must run before CreateRemoteMonitors, which reads the Belnetia SecureAnywhere
            // group this creates.
            CreateGroups();
            // Monitors are installed through the shared context, after the groups exist.
            CreateMonitors();
            CreateRemoteMonitors();
            // Audit actions come last. This step depends on nothing created before it in
            // LoadContent.
            CreateAuditActionDefinitions();
        }

        /// <summary>
        /// Runs <see cref="CacheData.CacheDnsSummaries"/> in a try/catch
        /// </summary>
        public void CacheDNSSummary()
        {
            try
            {
                // A fresh CacheData is built for each DNS run rather than reusing _cacheData, so
                // this job works even if the shared instance was never created.
                new CacheData().CacheDnsSummaries();
            }
            catch (Exception e)
            {
                // A failed DNS run is only logged and does not set the sync error that CacheData
                // sets.
                Global.Instance.Logger.Error(e, "Error caching DNS Summaries");
            }
        }

        private void ReconcileThreats()
        {
            try
            {
                // DATEDIFF counts whole days from LastSeen to the current date. A threat last seen
                // 90 days ago is deleted, and one seen 89 days ago is kept.
                Global.Instance.AutomateDatabaseContext.ImportQuery(
                    "DELETE FROM plugin_belnetia_sa_cd_threats WHERE DATEDIFF(CURRENT_DATE(), LastSeen) >= 90;");
            }
            catch (Exception e)
            {
                // A failed purge is logged and leaves the old rows for the next CacheData tick.
                Global.Instance.Logger.Error(e, "Error reconciling threat data.");
            }
        }

        /// <summary>
        /// Runs <see cref="CacheData.CacheAll"/> in a try/catch
        /// </summary>
        private void CacheData()
        {
            try
            {
                // Settings are reloaded on each tick, so values changed in the database since the
                // last run are used.
                Global.Instance.ApplicationSettings =
                    Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                        .SelectOne(1, "id") as Settings;

                // When the stored ExecuteCacheDataNow flag is false and authentication is
                // possible, the flag is set to true and saved before caching. If it is already
                // true, or CanAuth fails, the row is not written.
                if (!Global.Instance.ApplicationSettings.ExecuteCacheDataNow &&
                    Global.Instance.ApiErrorContext.CanAuth())
                {
                    Global.Instance.ApplicationSettings.ExecuteCacheDataNow = true;
                    Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                        .Insert(Global.Instance.ApplicationSettings, true);
                }

                // Error reconciliation runs first. The partner settings are then reloaded from row
                // 1 before CacheAll runs.
                Global.Instance.ApiErrorContext.ReconcileErrors();

                Global.Instance.ApiSettings =
                    Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings))
                        .SelectOne(1, "id") as PartnerSettings;

                // Only the client id, parent key code and user email are logged in clear. Tokens,
                // the secret and the password are written as fixed masks.
                Global.Instance.Logger.Debug("AccessToken: ********");
                Global.Instance.Logger.Debug("RefreshToken: ********");
                Global.Instance.Logger.Debug("ClientId: " + Global.Instance.ApiSettings.ClientId);
                Global.Instance.Logger.Debug("ClientSecret: ********");
                Global.Instance.Logger.Debug("ParentGsmKeyCode: " + Global.Instance.ApiSettings.ParentGsmKeyCode);
                Global.Instance.Logger.Debug("UserEmail: " + Global.Instance.ApiSettings.UserEmail);
                Global.Instance.Logger.Debug("Password: ********");

                Global.Instance.Logger.Debug("Caching api");
                // CacheAll has no CanAuth check of its own here. If it throws, the two reconcile
                // steps below are skipped for this tick and SetSyncError records the failure.
                _cacheData.CacheAll();
                Global.Instance.Logger.Debug("Cached data from api");

                // Reconciliation runs after the API data is cached. It first removes data for
                // uninstalled and missing computers, then ages out old threats.
                ReconcileUninstalled();
                ReconcileThreats();
            }
            catch (Exception e)
            {
                // The catch covers settings reads, error reconciliation, caching and both
                // reconcile steps.
                Global.Instance.Logger.Error(e, "Failed to cache data from API");
                try
                {
                    // SetSyncError has its own try, so a failure while recording the error is
                    // logged rather than escaping the timer callback.
                    Global.Instance.SetSyncError();
                }
                catch (Exception e2)
                {
                    Global.Instance.Logger.Error(e2);
                }
            }
        }

        /// <summary>
        /// Sync all active client sites that are flagged for synchronization
        /// </summary>
        public void CacheClients()
        {
            try
            {
                // The in-progress flag in settings row 1 guards against overlapping runs. A run
                // does work only when the flag is false and CanAuth passes.
                Global.Instance.ApplicationSettings =
                    Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                        .SelectOne(1, "id") as Settings;

                if (!Global.Instance.ApplicationSettings.CacheClientsInProgress &&
                    Global.Instance.ApiErrorContext.CanAuth())
                {
                    // Only sites with Deactivated false are considered. The LINQ filters are
                    // deferred, so Any, Count and the loop below each walk the sequence again.
                    var sites = Global.Instance.AutomateDatabaseContext.Table(typeof(ClientSites))
                        .SelectAll()
                        .Cast<ClientSites>()
                        .Where(s => s.Deactivated == false);

                    try
                    {
                        if (sites.Any(x => x.SyncNow))
                        {
                            // The flag is saved as true only when at least one active site has
                            // SyncNow set. With none, nothing is written until the finally block.
                            Global.Instance.ApplicationSettings.CacheClientsInProgress = true;
                            Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                                .Insert(Global.Instance.ApplicationSettings, true);

                            // For example, with five active sites of which two have SyncNow set,
                            // the log reports 2 and the loop caches those two.
                            var sitesToSync = sites.Where(x => x.SyncNow);
                            Global.Instance.Logger.Info(
                                $"Number of sites to sync: {sitesToSync.Count()}");

                            foreach (var site in sitesToSync)
                            {
                                // Each flagged site is cached with CacheSite, passing false as the
                                // second argument.
                                Global.Instance.Logger.Info("Caching Site Keycode: " + site.SiteKeyCode);
                                _cacheData.CacheSite(site, false);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from one site ends the loop. Sites after it are left for a
                        // later tick while the finally block still clears the flag.
                        Global.Instance.Logger.Error(e, "Failed to cache individual clients.");
                    }
                }
                else
                {
                    // The else branch is also reached when a run is already in progress, but only
                    // a failed CanAuth is logged.
                    if (!Global.Instance.ApiErrorContext.CanAuth())
                    {
                        Global.Instance.Logger.Info("Credentials not valid - cannot cache clients");
                    }
                }
            }
            catch (Exception e)
            {
                // This outer catch mainly covers the settings and site reads before the inner try.
                Global.Instance.Logger.Error(e, "Failed retreiving settings.");
            }
            finally
            {
                try
                {
                    // The finally block reloads settings and clears CacheClientsInProgress after
                    // every run, including runs that never set the flag and runs that threw. A
                    // failure here is only logged.
                    Global.Instance.ApplicationSettings =
                        Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                            .SelectOne(1, "id") as Settings;

                    Global.Instance.ApplicationSettings.CacheClientsInProgress = false;
                    Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                        .Insert(Global.Instance.ApplicationSettings, true);
                }
                catch (Exception e2)
                {
                    Global.Instance.Logger.Error(e2, "Failed trying to reset sync value");
                }
            }
        }

        /// <summary>
        /// Runs the <see cref="CacheSites"/> method in a try/catch
        /// </summary>
        private void CacheSites()
        {
            try
            {
                // Both settings rows are reloaded before the API calls.
                Global.Instance.ApplicationSettings =
                    Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                        .SelectOne(1, "id") as Settings;

                Global.Instance.ApiSettings =
                    Global.Instance.AutomateDatabaseContext.Table(typeof(PartnerSettings))
                        .SelectOne(1, "id") as PartnerSettings;

                if (Global.Instance.ApiErrorContext.CanAuth())
                {
                    Global.Instance.Logger.Info("Caching Sites");
                    // Site caching and granting access run only when CanAuth passes. A throw from
                    // CacheSites skips GrantAccessToSites.
                    _cacheData.CacheSites();

                    _cacheData.GrantAccessToSites();
                }
            }
            catch (Exception e)
            {
                // Initialize also calls this method at startup, so a failure there is logged here
                // and not in Initialize's catch.
                Global.Instance.Logger.Error(e, "Failed to cache sites or grant admin access.");
            }
        }

        /// <summary>
        /// Sets the computer back to its previous policy when the temporary policy duration has ended
        /// </summary>
        private void ResetTempPolicies()
        {
            try
            {
                // Without valid credentials the whole pass is skipped, and expired temporary
                // policies stay in place until a later tick.
                if (!Global.Instance.ApiErrorContext.CanAuth())
                {
                    Global.Instance.Logger.Info("Credentials not valid - cannot reset temp policies");
                    return;
                }

                // Each policy row is handled in its own try, so a bad row, such as an expiry
                // string that Convert.ToDateTime cannot parse, is logged and the loop moves on.
                foreach (var tObj in Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerPolicy)).SelectAll())
                {
                    var policy = (ComputerPolicy)tObj;
                    try
                    {
                        // The expiry is compared with DateTime.UtcNow. Because of short-circuiting
                        // it is only parsed for rows flagged temporary. For example, a row
                        // expiring at 10:00 UTC is reset on the first tick after 10:00.
                        if (policy.IsPolicyAssignmentTemporary &&
                            Convert.ToDateTime(policy.TemporaryPolicyExpireTimeUtc) < DateTime.UtcNow)
                        {
                            Global.Instance.Logger.Info(
                                $"Resetting temp policy {policy.CurrentlyAssignedPolicyName} on Computer ID: {policy.ComputerID} back to {policy.PreviouslyAssignedPolicyName}");

                            // The previous policy is pushed to the endpoint first. The local
                            // records change only after the call reports no error.
                            var res = Global.Instance.BelnetiaService.SetComputerPolicy(policy.SiteId,
                                policy.PreviouslyAssignedPolicyId, policy.EndpointId);

                            if (res != "")
                            {
                                var message = "Error: " + res +
                                              ". Please check the logs for further information.";

                                // On failure the record keeps its temporary state, so the same
                                // reset is tried again on the next tick.
                                Global.Instance.Logger.Error(new Exception(message),
                                    $"Error setting comptuer policy {policy.PreviouslyAssignedPolicyName} on site id: {policy.SiteId} for comptuer id: {policy.ComputerID}");

                                continue;
                            }

                            // The stored row is rewritten so the previous policy becomes current
                            // and the temporary and previous fields are cleared. This stops the
                            // row from matching the expiry test again.
                            policy.IsPolicyAssignmentTemporary = false;
                            policy.CurrentlyAssignedPolicyId = policy.PreviouslyAssignedPolicyId;
                            policy.CurrentlyAssignedPolicyName = policy.PreviouslyAssignedPolicyName;
                            policy.PreviouslyAssignedPolicyId = "";
                            policy.PreviouslyAssignedPolicyName = "";
                            policy.TemporaryPolicyExpireTimeUtc = "";
                            Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerPolicy)).Insert(policy, true);

                            // The endpoint row is read as dynamic and updated in place only when
                            // one exists for the computer.
                            dynamic gsmEndpoint = Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataGsm))
                                .SelectOne(policy.ComputerID, "ComputerID");
                            if (gsmEndpoint != null)
                            {
                                // The ComputerID is set again on the object before saving, so the
                                // write-back targets the same computer.
                                gsmEndpoint.ComputerID = policy.ComputerID;
                                // Current holds the restored policy now; Previous was cleared above.
                                gsmEndpoint.PolicyId = policy.CurrentlyAssignedPolicyId;
                                gsmEndpoint.PolicyName = policy.CurrentlyAssignedPolicyName;
                                Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataGsm)).Insert(gsmEndpoint,
                                    true);
                            }

                            // After the reset, the endpoint is asked to poll its management
                            // console, using the bitness stored on the policy row.
                            PollManagementConsole(policy.ComputerID, policy.Is64Bit);
                        }
                    }
                    catch (Exception e)
                    {
                        Global.Instance.Logger.Error(e,
                            $"Failed to reset temp policy for computerId {policy.ComputerID}");
                    }
                }
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e, "Error resetting temp policy");
            }
        }

        /// <summary>
        /// Automatically registers a command on the computer to start the poll management console service.
        /// </summary>
        /// <param name="computerID">Computer ID on which to trigger the command - gotten from the temp policy route</param>
        /// <param name="is64Bit">Ids if a specific version should be started - gotten from the temp policy route</param>
        private void PollManagementConsole(int computerID, bool is64Bit)
        {
            // The command number comes from the same resource that Initialize registers.
            // Parameters is "true" or "false", because bool.ToString gives "True" or "False" and
            // it is then lowercased.
            var command = new Commands
            {
                Command = Convert.ToInt32(Resources.PollManagmentConsoleSvcCommandNumber),
                ComputerID = computerID,
                Parameters = is64Bit.ToString().ToLower(),
                FastTalk = false
            };

            // Inserting the row is all this method does. It waits for no result, and an exception
            // goes to the caller's catch.
            Global.Instance.AutomateDatabaseContext.Table(typeof(Commands)).Insert(command, true);
        }

        /// <summary>
        /// Sets the settings.database version to the current assembly version
        /// </summary>
        private void SetDatabaseVersion()
        {
            try
            {
                // The row is reloaded before the change, so only DatabaseVersion differs from what
                // is stored.
                Global.Instance.ApplicationSettings =
                    Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                        .SelectOne(1, "id") as Settings;

                // Version.ToString gives the four-part major.minor.build.revision form.
                Global.Instance.ApplicationSettings.DatabaseVersion = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetName().Version.ToString();
                Global.Instance.AutomateDatabaseContext.Table(typeof(Settings))
                    .Insert(Global.Instance.ApplicationSettings, true);
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e, "Error setting database version");
            }
        }

        /// <summary>
        /// Drops the v25 and v31 tables from the database
        /// </summary>
        private void DropObsoleteTables()
        {
            try
            {
                // IF EXISTS lets each statement succeed when some or all of the names are absent.
                var q = "DROP TABLE IF EXISTS " +
                        "plugin_belnetia_clientsettings, " +
                        "plugin_belnetia_computerdata, " +
                        "plugin_belnetia_computersettings, " +
                        "plugin_belnetia_globalsettings, " +
                        "plugin_belnetia_locationsettings, " +
                        "plugin_belnetia_threats" +
                        ";";

                // The three statements run in turn, so an error in one skips those after it and is
                // logged once.
                Global.Instance.AutomateDatabaseContext.ImportQuery(q);

                q = "DROP TABLE IF EXISTS " +
                    "plugin_belnetia3_api, " +
                    "plugin_belnetia3_clients, " +
                    "plugin_belnetia3_computers, " +
                    "plugin_belnetia3_computer_policies, " +
                    "plugin_belnetia3_locations, " +
                    "plugin_belnetia3_settings, " +
                    "plugin_belnetia3_threathistory, " +
                    "plugin_belnetia3_sites" +
                    ";";

                Global.Instance.AutomateDatabaseContext.ImportQuery(q);

                q = "DROP VIEW IF EXISTS " +
                    "plugin_belnetia3_v_allclients, " +
                    "plugin_belnetia3_v_clientsdatagrid, " +
                    "plugin_belnetia3_v_computersdatagrid, " +
                    "plugin_belnetia3_v_locationsdatagrid, " +
                    "plugin_belnetia3_v_overviewagentversion, " +
                    "plugin_belnetia3_v_overviewclientsattentionrequired, " +
                    "plugin_belnetia3_v_overviewclientsinfected, " +
                    "plugin_belnetia3_v_overviewclientsbelnetiaassigned, " +
                    "plugin_belnetia3_v_overviewcomputersattentionrequired, " +
                    "plugin_belnetia3_v_overviewcomputersinfected, " +
                    "plugin_belnetia3_v_overviewcomputersbelnetiainstalled, " +
                    "plugin_belnetia3_v_overviewcomputerswithbelnetiaclient, " +
                    "plugin_belnetia3_v_overviewthreathistory, " +
                    "plugin_belnetia3_v_siteswithoutuseraccess, " +
                    "plugin_belnetia3_v_cacheclientkeycodes, " +
                    "plugin_belnetia3_v_cacheclientsites, " +
                    "plugin_belnetia3_v_cachecomputers, " +
                    "plugin_belnetia3_v_uninstalled, " +
                    "plugin_belnetia3_v_installed" +
                    ";";

                Global.Instance.AutomateDatabaseContext.ImportQuery(q);
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e, "Failed dropping existing v25 and v31 tables");
            }
        }

        /// <summary>
        /// Drops the v25 tables from the database
        /// </summary>
        private void Drop25Tables()
        {
            try
            {
                // This drops the same list of tables as the first statement of DropObsoleteTables,
                // run on its own.
                var q = "DROP TABLE IF EXISTS " +
                        "plugin_belnetia_clientsettings, " +
                        "plugin_belnetia_computerdata, " +
                        "plugin_belnetia_computersettings, " +
                        "plugin_belnetia_globalsettings, " +
                        "plugin_belnetia_locationsettings, " +
                        "plugin_belnetia_threats" +
                        ";";

                Global.Instance.AutomateDatabaseContext.ImportQuery(q);
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e, "Failed dropping existing v25 tables");
            }
        }

        /// <summary>
        /// Creates the database schema with a <see cref="DatabaseCreator"/> in a try/catch
        /// </summary>
        private void CreateDatabase()
        {
            try
            {
                // DatabaseCreator receives the schema resource and the host. Initialize reaches
                // this method twice, once directly and once through LoadContent.
                var dbSchema = new DatabaseCreator(Resources.DatabaseSchema, Global.Instance.Host);
                dbSchema.CreateDatabase();
                Global.Instance.Logger.Info("Database created");
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }

        /// <summary>
        /// Creates a new <see cref="DorroZo.LabTech.Scripts.ScriptsManager"/> and calls <see cref="DorroZo.LabTech.Scripts.ScriptsManager.Install"/> in a try/catch
        /// </summary>
        private void CreateScripts()
        {
            try
            {
                // The script resources are passed as one list and installed together by Install.
                var sm = new DorroZo.LabTech.Scripts.ScriptsManager(Global.Instance.Host,
                    new List<string>
                    {
                        Resources.Install,
                        Resources.Uninstall,
                        Resources.DeepScan,
                        Resources.FullScan,
                        Resources.ScanCleanup,
                        Resources.RebootNeeded,
                        Resources.CustomerSupportDiagnostics,
                        Resources.GetMacAgentData
                    });
                sm.Install();
                Global.Instance.Logger.Info("Scripts installed");
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }

        /// <summary>
        /// Creates or updates the "Belnetia Process Not Running" remote monitor, replacing the "~Autofix Action Restart Service" alert template, runs in a try/catch
        /// </summary>
        private void CreateRemoteMonitors()
        {
            try
            {
                // Three editors share the host and an AES helper built from the embedded key and
                // IV. Each one reads a single host table by name.
                var alertTemplateEditor = new DatabaseEditor("AlertTemplate", typeof(AlertTemplate), Global.Instance.Host, new SecurityFips(Resources.AesKey, Resources.AesIV));
                var mastergroupsEditor = new DatabaseEditor("mastergroups", typeof(MasterGroup), Global.Instance.Host, new SecurityFips(Resources.AesKey, Resources.AesIV));
                var groupAgentsEditor = new DatabaseEditor("groupagents", typeof(GroupAgents), Global.Instance.Host, new SecurityFips(Resources.AesKey, Resources.AesIV));

                // The old template is looked up only to recognise monitors still using it. The new
                // template, the group and any existing monitor are found by name. If the group or
                // a needed template is missing, a property access below throws and the outer catch
                // logs it.
                var oldAlertTemplate = (AlertTemplate)alertTemplateEditor.SelectOne("~Autofix Action Restart Service", "Name");
                var newAlertTemplate = (AlertTemplate)alertTemplateEditor.SelectOne("Default - Create Automate Ticket", "Name");
                var belnetiaGroup = (MasterGroup)mastergroupsEditor.SelectOne("Belnetia SecureAnywhere", "Name");
                var remoteMonitorProcessNotRunning =
                    (GroupAgents)groupAgentsEditor.SelectOne("Belnetia Process Not Running", "Name");

                if (remoteMonitorProcessNotRunning == null)
                {
                    // A new monitor goes into the group and takes the group's AutoJoinScript, the
                    // search id set by CreateGroups, as its SearchID.
                    remoteMonitorProcessNotRunning = new GroupAgents
                    {
                        GroupID = belnetiaGroup.GroupID.Value,
                        SearchID = belnetiaGroup.AutoJoinScript,
                        Name = "Belnetia Process Not Running",
                        CheckAction = 6,
                        AlertAction = newAlertTemplate.AlertActionID,
                        AlertMessage =
                            "%NAME% %STATUS% on %CLIENTNAME%\\%COMPUTERNAME% at %LOCATIONNAME% for %FIELDNAME% result %RESULT%.!!!%NAME% %STATUS% on %CLIENTNAME%\\%COMPUTERNAME% at %LOCATIONNAME% for %FIELDNAME% result %RESULT%.",
                        ContactID = 0,
                        Interval = 300,
                        Where = "127.0.0.1",
                        What = "5",
                        DataOut = "wrsa",
                        Comparor = 1,
                        DataIn = "1",
                        IDField = "",
                        AlertStyle = 1,
                        ScriptID = 0,
                        DataCollector = "",
                        Category = 9,
                        TicketCategory = 100,
                        ScriptTarget = 1
                    };

                    // Insert is called without the second argument here because the row is new.
                    groupAgentsEditor.Insert(remoteMonitorProcessNotRunning);
                    Global.Instance.Logger.Info(
                        "Created remote monitor (Belnetia Process Not Running) in group Belnetia SecureAnywhere");
                }
                else
                {
                    // For an existing monitor, only the group and the alert template are
                    // corrected. Other fields keep their stored values, and the row is written
                    // back only if one of these two changed.
                    var update = false;

                    if (remoteMonitorProcessNotRunning.GroupID != belnetiaGroup.GroupID.Value)
                    {
                        remoteMonitorProcessNotRunning.GroupID = belnetiaGroup.GroupID.Value;
                        update = true;
                        Global.Instance.Logger.Info(
                            "Moving remote monitor (Belnetia Process Not Running) to group Belnetia SecureAnywhere");
                    }

                    // Only a monitor still tied to the old template is switched. A monitor set to
                    // any other template keeps it.
                    if (remoteMonitorProcessNotRunning.AlertAction == oldAlertTemplate.AlertActionID)
                    {
                        remoteMonitorProcessNotRunning.AlertAction = newAlertTemplate.AlertActionID;
                        update = true;
                        Global.Instance.Logger.Info(
                            "Changing remote monitor (Belnetia Process Not Running) alert template to Default - Create Automate Ticket");
                    }

                    if (update)
                    {
                        // One write covers both corrections, so a monitor needing both is saved
                        // once.
                        groupAgentsEditor.Insert(remoteMonitorProcessNotRunning, true);
                    }
                }
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }

        /// <summary>
        /// Creates new <see cref="WelraFenCWA.VelriRen_Automate.Monitor"/> objects and calls <see cref="WelraFenCWA.VelriRen_Automate.MonitorManager.Install"/> in a try/catch
        /// </summary>
        private void CreateMonitors()
        {
            // Seven Monitor objects are installed together through a MonitorManager on the shared
            // context. In the four that carry alert templates, the second argument matches the
            // Name in the INSERT text that follows it.
            try
            {
                // Add active infection alert templates only if they do not exist
                var activeInfections = new Monitor(
                    Resources.Active_Infections,
                    "Belnetia - Active Threat",
                    "INSERT INTO `alerttemplate` (`Name`, `Comment`, `Last_User`, `Last_Date`, `Permission`, `EditPermission`, `GUID`)" +
                    " values('Belnetia - Active Threat','Creates ticket and issues a scan with cleanup.','Admin','2013-09-20 11:18:14','','', '427d449d-4c6d-4679-9dd5-295b87c6014f')",
                    "Belnetia - Trigger Scan With Cleanup",
                    1536
                    );

                // Add alert template for install onlyif it does not exist
                var installAgent = new Monitor(
                    Resources.Not_Installed,
                    "Belnetia - Install Agent",
                    "INSERT INTO `alerttemplate` (`Name`, `Comment`, `Last_User`, `Last_Date`, `Permission`, `EditPermission`, `GUID`)" +
                    " values('Belnetia - Install Agent','Install Belnetia SecureAnywhere agent on endpoint.','Admin','2013-09-20 11:18:14','','', '206d5a23-d148-42d1-984b-b5bc475a90e8')",
                    "Belnetia - Install SecureAnywhere",
                    512
                    );

                // Add alert template for reboot needed policies
                var rebootNeeded = new Monitor(
                    Resources.Reboot_Needed,
                    "Belnetia - Reboot",
                    "INSERT INTO `alerttemplate` (`Name`, `Comment`, `Last_User`, `Last_Date`, `Permission`, `EditPermission`, `GUID`) values('Belnetia - Reboot', " +
                    "'Prompts user for reboot.', 'Admin', '2017-02-08 14:01:43', '', '', 'a76d2514-6e09-4fb5-b1a4-2c1f5254c6c0')",
                    "Belnetia - Reboot Needed",
                    512);

                // This follows the same shape as the three above, with its own template name,
                // INSERT text, third string and number.
                var macData = new Monitor(
                    Resources.Mac_Agent_Data,
                    "Belnetia - Inventory Mac Agent",
                    "insert into `alerttemplate` (`Name`, `Comment`, `Last_User`, `Last_Date`, `Permission`, `EditPermission`, `GUID`) values('Belnetia - Inventory Mac Agent', 'Runs the script to grab the Belnetia Machine ID for API use.', 'Admin', '2017-02-08 14:01:43', '', '', '272568d7-f564-4e39-b52b-658215b65e2a');",
                    "Belnetia - Get Mac Belnetia Agent Data",
                    512);

                // Add monitor for requires attention filter
                var attentionRequired = new Monitor(
                    Resources.Attention_Required,
                    null,
                    null,
                    null,
                    -1
                    );

                // Add monitor for expired licenses
                var licenseExpired = new Monitor(
                    Resources.License_Expired,
                    null,
                    null,
                    null,
                    -1
                    );

                // Add monitor for stale agents
                var staleAgents = new Monitor(
                    Resources.Stale_Agents,
                    null,
                    null,
                    null,
                    -1
                    );

                // The last three monitors pass null for the three strings and -1 for the number.
                // All seven are handed to the manager in one list.
                var mm = new MonitorManager(new List<Monitor>
                {
                    activeInfections,
                    attentionRequired,
                    licenseExpired,
                    installAgent,
                    rebootNeeded,
                    staleAgents,
                    macData
                }
                    ,
                    Global.Instance.AutomateDatabaseContext
                    );

                mm.Install();
                Global.Instance.Logger.Info("Monitors installed");
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }

        /// <summary>
        /// Creates the standard searches if they do not exist currently
        /// </summary>
        private void CreateSearches()
        {
            try
            {
                Global.Instance.Logger.Info("Starting search installation");

                // The folder is found by name. A null or empty scalar result is treated as
                // missing.
                var query = "SELECT `FolderID` FROM `searchfolders` WHERE `Name` = 'Antivirus Software'";
                var pq = new ParameterizedQuery()
                {
                    Query = query
                };

                var result = Global.Instance.Host.ParameterizedScalarQuery(pq);

                if (string.IsNullOrEmpty(result))
                {
                    Global.Instance.Logger.Info("Adding AntiVirus Software folder");
                    query =
                        "INSERT INTO `searchfolders` (`Name`, `GUID`) VALUES ('Antivirus Software', 'ed8d6b5a-e312-44a6-aa3f-14ff17eb3228');";
                    Global.Instance.Host.ParameterizedNonQuery(new ParameterizedQuery()
                    {
                        Query = query
                    });
                }

                // The same folder query runs again after the possible insert, so avsoftwareLoc
                // holds the id whether the folder already existed or was just created.
                var avsoftwareLoc = Global.Instance.Host.ParameterizedScalarQuery(pq);

                // The search's current folder id is read by name and decides among three cases:
                // insert when missing, move when in another folder, and log otherwise.
                query = "SELECT `FolderID` FROM `sensorchecks` WHERE `Name` = 'Anti Virus - Belnetia SecureAnywhere'";
                pq = new ParameterizedQuery()
                {
                    Query = query
                };
                result = Global.Instance.Host.ParameterizedScalarQuery(pq);

                if (string.IsNullOrEmpty(result))
                {
                    Global.Instance.Logger.Info("Adding Anti Virus - Belnetia SecureAnywhere search");
                    // The new search row gets the folder id through the @FolderID parameter. The
                    // rest of the statement is fixed text.
                    query =
                        "INSERT INTO `sensorchecks` (`Name`, `SQL`, `QueryType`, `ListDATA`, `FolderID`, `GUID`) VALUES ('Anti Virus - Belnetia SecureAnywhere', " +
                        "'Select DISTINCT Computers.ComputerID, Clients.Name as `Client Name`, Computers.Name as ComputerName, Computers.Domain, Computers.UserName, Services.`Name` as `Services_Name` from Computers, Clients, Services Where " +
                        "Computers.ClientID = Clients.ClientID and Services.ComputerID = Computers.ComputerID and ((Services.`Name` = \"WRSVC\"))', 4, " +
                        "'Related - Services|Name (Services)|=|WRSVC|=||=|^', @FolderID" +
                        ", '39f22a45-1869-4568-9d67-12079eccb252');";
                    Global.Instance.Logger.Info(query);
                    Global.Instance.Host.ParameterizedNonQuery(new ParameterizedQuery()
                    {
                        Query = query,
                        Parameters = new List<IQueryParameter>
                        {
                            new QueryParameter("@FolderID", avsoftwareLoc)
                        }
                    });
                }
                else if (!result.Equals(avsoftwareLoc))
                {
                    // The two scalar results are compared as strings. For example, a search in
                    // folder "7" when the folder's id is "12" is moved to "12".
                    Global.Instance.Logger.Info("Updating Anti Virus - Belnetia SecureAnywhere search folder location");
                    query = "UPDATE `sensorchecks` SET `FolderID` = @FolderID" +
                            " WHERE `Name` = 'Anti Virus - Belnetia SecureAnywhere'";
                    Global.Instance.Host.ParameterizedNonQuery(new ParameterizedQuery()
                    {
                        Query = query,
                        Parameters = new List<IQueryParameter>
                        {
                            new QueryParameter("@FolderID", avsoftwareLoc)
                        }
                    });
                }
                else
                {
                    Global.Instance.Logger.Info("Anti Virus - Belnetia SecureAnywhere search already exists");
                }
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }

        /// <summary>
        /// Creates the standard management console groups if they do not exist currently, runs in a try/catch
        /// </summary>
        private void CreateGroups()
        {
            try
            {
                Global.Instance.Logger.Info("Starting groups installation");

                // The SensID is read using the same search name that CreateSearches inserts, and
                // is kept below as sensorCheckID.
                var query =
                    "SELECT `SensID` FROM `sensorchecks` WHERE `Name` = 'Anti Virus - Belnetia SecureAnywhere'";

                var pq = new ParameterizedQuery()
                {
                    Query = query
                };

                var result = Global.Instance.Host.ParameterizedScalarQuery(pq);

                // The Belnetia group auto-joins through this search, so without it no groups are
                // created.
                if (string.IsNullOrEmpty(result))
                {
                    Global.Instance.Logger.Info(
                        "Cannot continue group installation as there is no Anti Virus - Belnetia SecureAnywhere, " +
                        "which is required for the AutoJoinScript");

                    return;
                }

                var sensorCheckID = result;

                // When missing, the parent group is created at the top level with no auto-join.
                // When it exists, only its AutoJoinScript is reset to 0, on every start.
                query = "SELECT `groupid` FROM `mastergroups` WHERE `Name` = 'AntiVirus Management'";
                pq = new ParameterizedQuery()
                {
                    Query = query
                };

                result = Global.Instance.Host.ParameterizedScalarQuery(pq);

                if (string.IsNullOrEmpty(result))
                {
                    Global.Instance.Logger.Info("Adding Anti-Virus Management group");
                    query =
                        "INSERT INTO `mastergroups` (`ParentID`, `Parents`, `Children`, `depth`, `Name`, `FullName`, `Permissions`, `Template`, `AutoJoinScript`, `Master`, `LimitToParent`, `Control`, `ControlID`, `MaintenanceID`, `GroupType`, `Priority`, `GUID`)" +
                        " VALUES (0, ',', ',', 0, 'AntiVirus Management', 'AntiVirus Management', 0, 0, 0, 2, 0, 0, 0, 0, 0, 5, '34fceb1e-adb5-424e-a518-dbd2081fe3b5')";
                    Global.Instance.Host.ParameterizedNonQuery(new ParameterizedQuery()
                    {
                        Query = query
                    });
                }
                else
                {
                    query =
                        "UPDATE `mastergroups` SET `AutoJoinScript` = '0' WHERE `Name` = 'AntiVirus Management'";
                    Global.Instance.Host.ParameterizedNonQuery(new ParameterizedQuery()
                    {
                        Query = query
                    });
                }

                // pq still holds the parent-group query, so running it again returns the id
                // whether the group existed or was just inserted.
                var parentId = Global.Instance.Host.ParameterizedScalarQuery(pq);

                if (string.IsNullOrEmpty(parentId))
                {
                    Global.Instance.Logger.Info("cannot create groups, the AntiVirus Management group does not exist.");
                    return;
                }

                query = "SELECT `groupid` FROM `mastergroups` WHERE `Name` = 'Belnetia SecureAnywhere'";
                pq = new ParameterizedQuery()
                {
                    Query = query
                };

                result = Global.Instance.Host.ParameterizedScalarQuery(pq);

                // For the child group, Parents is the parent id wrapped in commas, so a parentId
                // of "12" gives ",12,". Depth is 1, and FullName joins both names with a dot.
                if (string.IsNullOrEmpty(result))
                {
                    Global.Instance.Logger.Info("Adding Belnetia SecureAnywhere group");
                    query =
                        "INSERT INTO `mastergroups` (`ParentID`, `Parents`, `Children`, `depth`, `Name`, `FullName`, `Permissions`, `Template`, `AutoJoinScript`, `Master`, `LimitToParent`, `Control`, `ControlID`, `MaintenanceID`, `GroupType`, `Priority`, `GUID`)" +
                        " VALUES (@ParentID, @Parents, ',', 1, 'Belnetia SecureAnywhere', 'AntiVirus Management.Belnetia SecureAnywhere', 0, 0, " +
                        "@AutoJoinScript, 0, 1, 0, 0, 0, 0, 5, 'e5406f3e-fdd9-11e2-a4a0-0050568b6e7c')";
                    Global.Instance.Host.ParameterizedNonQuery(new ParameterizedQuery()
                    {
                        Query = query,
                        Parameters = new List<IQueryParameter>
                        {
                            new QueryParameter("@ParentID", parentId),
                            new QueryParameter("@Parents", "," + parentId + ","),
                            new QueryParameter("@AutoJoinScript", sensorCheckID)
                        }
                    });
                }
                else
                {
                    // An existing Belnetia group is put back under the parent and its auto-join is
                    // set again on every start.
                    query =
                        "UPDATE `mastergroups` SET `AutoJoinScript` = @AutoJoinScript, " +
                        "`ParentID` = @ParentID, " +
                        "`Parents` = @Parents " +
                        "WHERE `Name` = 'Belnetia SecureAnywhere'";
                    Global.Instance.Host.ParameterizedNonQuery(new ParameterizedQuery()
                    {
                        Query = query,
                        Parameters = new List<IQueryParameter>
                        {
                            new QueryParameter("@AutoJoinScript", sensorCheckID),
                            new QueryParameter("@ParentID", parentId),
                            new QueryParameter("@Parents", "," + parentId + ",")
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }

        /// <summary>
        /// Creates the standard audit action definitions
        /// </summary>
        private void CreateAuditActionDefinitions()
        {
            try
            {
                //auditactions
                dynamic existingAuditAction = Global.Instance.AutomateDatabaseContext
                    .Table("auditactions", typeof(AuditActions))
                    .SelectAll("WHERE Name = '" + (Resources.DeactivateComputer ?? "").Replace("'", "''") + "'").FirstOrDefault();
                // Only the first match matters. A row with Level 3 is inserted only when no match
                // is found, so repeated starts add no copies.
                if (existingAuditAction == null)
                {
                    var auditAction = new AuditActions { Name = Resources.DeactivateComputer, Level = 3 };

                    Global.Instance.AutomateDatabaseContext.Table("auditactions", typeof(AuditActions))
                        .Insert(auditAction);
                }
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }

        /// <summary>
        /// Stops the <see cref="MainPluginTimer"/> in a try/catch
        /// </summary>
        public void Decommision()
        {
            try
            {
                Global.Instance.Logger.Info("Disposing MPT");
                // Both calls are null-conditional because Initialize can return or fail before the
                // timer is created.
                _mainPluginTimer?.Stop();
                _mainPluginTimer?.Dispose();
                Global.Instance.Logger.Info("Disposing Token Refresh Timer");
            }
            catch (Exception e)
            {
                Global.Instance.Logger.Error(e);
            }
        }

        /// <summary>
        /// Overriden, Not Used
        /// </summary>
        public void Syncronize()
        {
        }

        /// <summary>
        /// Creates the Automate remote command with the specified <paramref name="name"/>, 
        /// <paramref name="id"/>, and <paramref name="description"/>
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="description"></param>
        public void CreateRemoteCommandName(string name, string id, string description)
        {
            // ON DUPLICATE KEY UPDATE makes this an upsert. Running it on each start rewrites the
            // same command row instead of failing on the existing ID. Level is always sent as "0".
            var pq = new ParameterizedQuery
            {
                Query =
                    "INSERT INTO `remotecommands` (`ID`, `Name`, `Description`, `Level`) VALUES (@ID, @Name, @Description, @Level)" +
                    " ON DUPLICATE KEY UPDATE `ID`=@ID, `Name`=@Name, `Description`=@Description, `Level`=@Level;",
                Parameters = new List<IQueryParameter>
                {
                    new QueryParameter("@ID", id),
                    new QueryParameter("@Name", name),
                    new QueryParameter("@Description", description),
                    new QueryParameter("@Level", "0")
                }
            };
            // Exceptions are not caught here, so callers must handle a failed write.
            Global.Instance.Host.ParameterizedNonQuery(pq);
        }

        /// <summary>
        /// Refreshes tokens if possible, else will log an error
        /// </summary>
        private void RefreshAccessToken()
        {
            // Initialize calls this once, before the startup site cache. Errors from the refresh
            // go to that caller's catch.
            if (Global.Instance.ApiErrorContext.CanAuth())
            {
                Global.Instance.BelnetiaService.RefreshAccessToken();
            }
            else
            {
                Global.Instance.Logger.Info("Credentials not valid - cannot refresh access token");
            }
        }

        /// <summary>
        /// Reconciles uninstalled endpoints from Belnetia which don't match to any computers in the Automate database, runs in a try/catch
        /// </summary>
        private void ReconcileUninstalled()
        {
            try
            {
                // lookup collection of uninstalled computer ids that were explicitly designated as uninstalled by Belnetia during a sync
                var uninstalled = Global.Instance.AutomateDatabaseContext.Table(typeof(Uninstalled))
                    .SelectAll()
                    .Cast<Uninstalled>()
                    .ToList()
                    .Select(u => (object)u.ComputerID)
                    .ToList();

                // if there is at least one uninstalled computer id, delete the Belnetia data for those computers
                if (uninstalled.Any())
                {
                    // The ComputerSettings table is left out of this first pass and is cleaned
                    // only by the second.
                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataGsm)).DeleteIn("ComputerID",
                        uninstalled);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataSkyStatus)).DeleteIn("ComputerID",
                        uninstalled);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataThreat)).DeleteIn("ComputerID",
                        uninstalled);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(DnsEndpointStatus)).DeleteIn("ComputerID",
                        uninstalled);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerPolicy)).DeleteIn("ComputerID",
                        uninstalled);

                    Global.Instance.Logger.Info(
                        $"Reconciled Belnetia endpoint data for {uninstalled.Count} uninstalled computers.");
                }

                // The second pass keeps only rows whose ComputerID appears in the computers table.
                var installed = Global.Instance.AutomateDatabaseContext.Table(typeof(Computers))
                    .SelectAll()
                    .Cast<Computers>()
                    .ToList()
                    .Select(u => (object)u.ComputerID)
                    .ToList();

                // if there is at least one computer, delete data from computers that are missing from Automate DB
                if (installed.Any())
                {
                    // An empty keep list would leave every row outside it, so the Any guard skips
                    // these deletes when no computers are read.
                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataGsm)).DeleteNotIn("ComputerID",
                        installed);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataSkyStatus))
                        .DeleteNotIn("ComputerID", installed);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerSettings)).DeleteNotIn("ComputerID",
                        installed);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerPolicy)).DeleteNotIn("ComputerID",
                        installed);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(DnsEndpointStatus)).DeleteNotIn("ComputerID",
                        installed);
                    Global.Instance.AutomateDatabaseContext.Table(typeof(ComputerDataThreat)).DeleteNotIn("ComputerID",
                        installed);
                    Global.Instance.Logger.Info(
                        "Reconciled Belnetia endpoint data for computers not in Automate.");
                }
            }
            catch (Exception e)
            {
                // A failure in either pass is logged, and CacheData then goes on to
                // ReconcileThreats.
                Global.Instance.Logger.Error(e);
            }
        }


        /// <inheritdoc />
        public string Name => Resources.PluginName + " - Sync2";

        #endregion
    }
}
