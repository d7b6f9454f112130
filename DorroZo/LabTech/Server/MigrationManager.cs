/*
 * Moves stored plugin data from the v3 table layout to the v4 models, then loads the current
 * settings onto Global. Migrate first runs the one-time v3-to-v4 copy, which is guarded by the
 * stored database version. It then reloads both settings records from row id 1.
 * MigrationIncompatible separately detects a 2.5 install with no 3.x tables and logs how to
 * proceed. All reads and writes go through Global's database context and host connection, so
 * Global must be initialized first.
 */
using Newtonsoft.Json;
using WelraFenFramework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZo.Core;
using DorroZo.Database.Models;
using DorroZo.Database.Models.Obsolete;
using DorroZo.Properties;

namespace DorroZo.LabTech.Server
{
    public class MigrationManager
    {
        /// <summary>
        /// Target version of the v4 migration; a stored database version at or above it means the
        /// copy already ran.
        /// </summary>
        private readonly Version _V4MigrateVersion = new Version(4, 0);
        /// <summary>
        /// A database at exactly this version string is treated as already migrated, so it is never
        /// moved to v4.
        /// </summary>
        private const string _oneOffVersionToNotMigrateTo4 = "3.3.0.318";

        public void Migrate()
        {
            // Migration runs first because it may insert the Settings and PartnerSettings rows
            // that the next two lines read back. If it throws, the reload is skipped.
            MigrateV3ToV4();
            // This replaces whatever the migration put on Global with the stored row id 1.
            Global.Instance.ApplicationSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.Settings)).SelectOne(1, "id");
            Global.Instance.ApiSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.PartnerSettings)).SelectOne(1, "id");
        }

        public bool MigrationIncompatible()
        {
            // Needs Global.ApplicationSettings loaded whenever 2.5 tables exist and 3.x tables
            // don't. Once the user has been notified, this returns false even though the data is
            // still not migrated.
            if (V25TablesExist() && !V31TablesExist() && !Global.Instance.ApplicationSettings.UserNotifiedOf25To40Migration)
            {
                Global.Instance.Logger.Info($"A migration path to 4.0 from 2.5 is not available. You must first install the latest release of 3.2 {Environment.NewLine}" +
                $"To re-install the latest version of 2.5, visit {Resources.BelnetiaSupportUrl} {Environment.NewLine}" +
                $"To install the latest release of version 3.2, visit {Resources.BelnetiaSupportUrl} {Environment.NewLine}" +
                $"To install v4.0 with no settings and no data, open the plugin in Control Center and follow instructions.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies each v3 record kind into its v4 table, then deletes the old monitors. Rows
        /// inserted before a failure are not rolled back here.
        /// </summary>
        private void MigrateV3ToV4()
        {
            try
            {
                // if v 3 tables exist
                if (V31TablesExist() )
                {
                    // don't run if we've been run already
                    if (MigrationComplete(_V4MigrateVersion))
                    {
                        // Returning here also skips DeleteMonitors, so monitors are removed only
                        // on a run that actually migrates.
                        return;
                    }

                    // get V3 information from database
                    var v3Settings = Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.Obsolete.V3Settings)).SelectOne(1, "id");
                    // only try migrate if settings exist
                    if (v3Settings != null)
                    {
                        // The JSON round trip copies values by property name from the v3 object
                        // into a new v4 Settings; properties the v4 type lacks are not carried
                        // over.
                        Global.Instance.ApplicationSettings = JsonConvert.DeserializeObject<Database.Models.Settings>(JsonConvert.SerializeObject(v3Settings), WelraFenFramework.Extensions.JsonConverter.Settings);
                        Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.Settings)).Insert(Global.Instance.ApplicationSettings, true);
                        Global.Instance.Logger.Info("Migrated application settings");
                    }

                    // Row id 1 holds the v3 API credentials; if it is absent, no PartnerSettings
                    // row is written here.
                    V3ApiSettings v3ApiSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(V3ApiSettings)).SelectOne(1, "id");
                    if (v3ApiSettings != null)
                    {
                        // Built field by field. Each null secret becomes an empty SecureString, so
                        // the v4 record never holds null for those four fields.
                        Global.Instance.ApiSettings = new Database.Models.PartnerSettings
                        {
                            AccessToken = v3ApiSettings.AccessToken ?? new System.Security.SecureString(),
                            RefreshToken = v3ApiSettings.RefreshToken ?? new System.Security.SecureString(),
                            ClientId = v3ApiSettings.ClientId,
                            ClientSecret = v3ApiSettings.ClientSecret ?? new System.Security.SecureString(),
                            ParentGsmKeyCode = v3ApiSettings.ParentGsmKeyCode,
                            Password = v3ApiSettings.Password ?? new System.Security.SecureString(),
                            UserEmail = v3ApiSettings.UserEmail,
                            Id = v3ApiSettings.Id
                        };
                        Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.PartnerSettings)).Insert(Global.Instance.ApiSettings, true);
                        Global.Instance.Logger.Info("Migrated api settings");
                    }

                    // Each v3 computer row is converted the same JSON way and inserted one at a
                    // time. An empty table still logs the message.
                    List<V3ComputersSettings> v3ComputerSettingsList = Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.Obsolete.V3ComputersSettings)).SelectAll().Cast<V3ComputersSettings>().ToList();
                    if (v3ComputerSettingsList != null)
                    {
                        foreach (var agent in v3ComputerSettingsList)
                        {
                            var computerSettings = JsonConvert.DeserializeObject<SyvoRo.Core.ComputerSettings>(JsonConvert.SerializeObject(agent));
                            Global.Instance.AutomateDatabaseContext.Table(typeof(SyvoRo.Core.ComputerSettings)).Insert(computerSettings, true);
                        }
                        Global.Instance.Logger.Info("Migrated computer settings");
                    }

                    // Policies, location settings and client settings follow the same
                    // convert-and-insert pattern per row.
                    List<V3ComputerPolicy> v3ComputerPolicies = Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.Obsolete.V3ComputerPolicy)).SelectAll().Cast<V3ComputerPolicy>().ToList();
                    if (v3ComputerPolicies != null)
                    {
                        foreach (var policy in v3ComputerPolicies)
                        {
                            Database.Models.ComputerPolicy v4Policy = JsonConvert.DeserializeObject<Database.Models.ComputerPolicy>(JsonConvert.SerializeObject(policy));
                            Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.ComputerPolicy)).Insert(v4Policy, true);
                        }
                        Global.Instance.Logger.Info("Migrated computer policies");
                    }

                    var v3LocationSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.Obsolete.V3LocationSettings)).SelectAll().Cast<V3LocationSettings>().ToList();
                    if (v3LocationSettings != null)
                    {
                        foreach (var locationSetting in v3LocationSettings)
                        {
                            var v4Settings = JsonConvert.DeserializeObject<Database.Models.LocationSettings>(JsonConvert.SerializeObject(locationSetting));
                            Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.LocationSettings)).Insert(v4Settings, true);
                        }
                        Global.Instance.Logger.Info("Migrated location settings");
                    }

                    var v3ClientSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.Obsolete.V3ClientSettings)).SelectAll().Cast<V3ClientSettings>().ToList();
                    if (v3ClientSettings != null)
                    {
                        foreach (var clientSetting in v3ClientSettings)
                        {
                            var v4Settings = JsonConvert.DeserializeObject<Database.Models.ClientSettings>(JsonConvert.SerializeObject(clientSetting));
                            Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.ClientSettings)).Insert(v4Settings, true);
                        }
                        Global.Instance.Logger.Info("Migrated client settings");
                    }

                    // because of the enormous size of monitors, and the change in how they are deployed and run
                    // we must delete all in order to stop all sorts of problems due to monitor/script inconsistencies
                    DeleteMonitors();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so Migrate's caller sees the failure.
                Global.Instance.Logger.Error(ex, "Error migrating settings");

                throw;
            }
        }

        /// <summary>
        /// Reads the stored database version from v4 Settings row id 1 and reports whether it
        /// already reaches the given version.
        /// </summary>
        private bool MigrationComplete(Version migrateVersionToCheck)
        {
            // ignore migration version because of one off problems
            var setting = (Database.Models.Settings)Global.Instance.AutomateDatabaseContext.Table(typeof(Database.Models.Settings)).SelectOne(1, "id");
            if (setting.DatabaseVersion == _oneOffVersionToNotMigrateTo4)
            {
                return true;
            }

            Version version;
            var success = Version.TryParse(String.IsNullOrEmpty(setting.DatabaseVersion) ? "1.0.0.0" : setting.DatabaseVersion, out version);

            if (success)
            {
                if (version >= migrateVersionToCheck)
                {
                    return true;
                }
            }
            else
            {
                // An unparsable stored version stops the migration instead of guessing.
                throw new Exception("Error parsing Database Migration Value: " + setting.DatabaseVersion);
            }

            return false;
        }

        /// <summary>
        /// Removes monitor rows from the host's agents table whose Name starts with the v3 plugin
        /// prefix.
        /// </summary>
        private void DeleteMonitors()
        {
            var deleteQuery = "DELETE FROM `agents` WHERE `Name` LIKE 'Belnetia 3 - %';";
            // The query carries no parameters; the LIKE pattern is fixed text.
            Global.Instance.Host.ParameterizedNonQuery(new global::LabTech.Interfaces.ParameterizedQuery { Query = deleteQuery });
        }

        /// <summary>
        /// Checks whether any v3 plugin table exists by listing matching table names.
        /// </summary>
        private bool V31TablesExist()
        {
            try
            {
                global::LabTech.Interfaces.ParameterizedQuery query = new global::LabTech.Interfaces.ParameterizedQuery
                {
                    // The backslashes make each underscore literal rather than a single-character
                    // LIKE wildcard.
                    Query = @"Show Tables where tables_in_labtech like '%plugin\_belnetia3\_%'"
                };
                System.Data.DataSet results = Global.Instance.Host.ParameterizedQuery(query);
                // True only when a result table came back with at least one row, meaning some
                // matching table name exists.
                return results.Tables.Count > 0 && results.Tables[0].Rows.Count > 0;
            }
            catch (Exception ex)
            {
                // Any query failure is logged and counted as no v3 tables, so migration is skipped
                // rather than aborted.
                Global.Instance.Logger.Error(ex, "Failed to show existing v25 tables");
                // most likely this means the tables don't exist
                return false;
            }
        }

        private bool V25TablesExist()
        {
            try
            {
                global::LabTech.Interfaces.ParameterizedQuery query = new global::LabTech.Interfaces.ParameterizedQuery
                {
                    // Matches the older plugin table prefix but excludes names where that prefix
                    // continues with "sa".
                    Query = @"Show Tables where tables_in_labtech like '%plugin\_belnetia\_%' and tables_in_labtech not like '%plugin\_belnetia\_sa%'"
                };
                System.Data.DataSet results = Global.Instance.Host.ParameterizedQuery(query);
                // A failure to query is logged and then treated as absent, as in the v3 check.
                return results.Tables.Count > 0 && results.Tables[0].Rows.Count > 0;
            }
            catch (Exception ex)
            {
                Global.Instance.Logger.Error(ex);
                // most likely this means the tables don't exist
                return false;
            }
        }
    }
}
