using LabTech.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using WelraFenCWA.Logging;
using WelraFenCWA.VelriRen_Automate.Models;

namespace WelraFenCWA.Database
{
    /// <summary>
    ///     Adds/Modifies tables and columns to support datastore.
    /// </summary>
    public class DatabaseCreator
    {
        #region Fields

        private readonly Logger logger = new Logger();
        private readonly IDatabaseAccess _dbAccess;
        private readonly string _kEventSchedulerDesiredState = "ON";
        private readonly string _kTriggerUpdateSignifier = "##TriggerAddon";

        private readonly XDocument _schema;
        private string _prefix;

        private bool _databaseValid;
        private List<Tuple<string, string>> _columnsDefined;
        private List<string> _tablesDefined;

        #endregion

        #region Constructors

        /// <summary>
        ///     Construct with path to xml schema file.
        /// </summary>
        /// <param name="databaseSchema"></param>
        /// <param name="dbAccess"></param>
        public DatabaseCreator(string databaseSchema, IDatabaseAccess dbAccess)
        {
            _dbAccess = dbAccess;

            try
            {
                // A parse failure is only logged, so _schema and both validation lists stay null
                // and any later call on this instance throws.
                _schema = XDocument.Parse(databaseSchema);
                _columnsDefined = new List<Tuple<string, string>>();
                _tablesDefined = new List<string>();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error parsing schema");
            }
        }

        protected DatabaseCreator()
        {
            throw new NotImplementedException("Default constructor for " + GetType() + " is protected and not implemented");
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Validate and Modify the database for all applicable tables, indexes, views, and so forth.
        /// </summary>
        /// <param name="validateSchema">
        ///     Determines whether we should validate the predefined XML defined Database Schema.
        /// </param>
        public void CreateDatabase(bool validateSchema = false)
        {
            logger.Info("Validating database schema.");
            // Only the first Database element supplies the prefix. Every generated name is prefix
            // + name, so with prefix "LabTech_" a table "Jobs" becomes "LabTech_Jobs".
            _prefix = _schema.Descendants("Database").ElementAt(0).Attribute("prefix")?.Value;
            var tables = _schema.Descendants("Table").
                ToList();
            var indexes = _schema.Descendants("Index").
                ToList();
            var triggers = _schema.Descendants("Trigger").
                ToList();
            var views = _schema.Descendants("View").
                ToList();
            var events = _schema.Descendants("Event").
                ToList();

            // The result is not checked. Schema errors are logged, and creation goes on
            // regardless.
            if(validateSchema) ValidateDatabaseSchema(_prefix, tables, indexes);

            // Tables must exist before keys, columns, defaults, triggers or views can refer to
            // them, so CreateTable runs first for every table.
            tables.ForEach(CreateTable);

            // Keys run before AddColumns on purpose. A new primary key may name a column that
            // CREATE TABLE IF NOT EXISTS already made, while columns added later do not take part
            // yet.
            tables.ForEach(AddKeys);

            tables.ForEach(AddColumns);

            // Default rows are inserted only after all columns and keys match the schema, because
            // the INSERT lists every schema column.
            tables.ForEach(AddDefaults);

            triggers.ForEach(AddTriggers);

            views.ForEach(AddViews);

            // The scheduler variable is touched only when the schema defines at least one event.
            if(events.Any())
            {
                VerifyEventSchedulerIsOn();
            }

            events.ForEach(AddEvents);

            //Done last
            indexes.ForEach(AddIndexes);
        }

        /// <summary>
        ///     Validate the database based on an XML Schema Definition provided as a string.
        /// </summary>
        /// <param name="prefix">
        ///     Table name prefix, normally defaulted to LabTech_
        ///     Removing or not adding a "_" at the end of the prefix will result in unknown functionality.
        /// </param>
        /// <param name="tables">
        ///     List of tables and columns defined in our schema.
        /// </param>
        /// <param name="indexes">
        ///     List of indexes defined in our schema.
        /// </param>
        public bool ValidateDatabaseSchema(string prefix, List<XElement> tables, List<XElement> indexes)
        {
            // Assume the database schema is valid until proven not valid.
            _databaseValid = true;

            // Validate each set of column definitions.
            tables.ForEach(ValidateColumns);

            // Validate each of the defined indices.
            indexes.ForEach(ValidateIndexes);

            // Return status of databse validation.
            return _databaseValid;
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Add/Update indexs
        ///     NOTE: Index naming is case sensitive for comparing in the information_schema user interface
        /// </summary>
        /// <param name="index">XML element for the index</param>
        private void AddIndexes(XElement index)
        {
            string sql = string.Empty;
            string table = index.Attribute("table")?.Value;
            string indexName = index.Attribute("name")?.Value;
            string indexType = index.Attribute("type")?.Value;
            // Null or a missing attribute becomes an empty string, so only the text "true" (in any
            // case) means the table name is used without the prefix.
            string useLTTable = index.Attribute("labtechtable")?.Value.ToLower() ?? string.Empty;

            try
            {
                string indexColumns = string.Join(", ",
                    index.Descendants("Column").
                        ToList().
                        Select(x => x.Attribute("name")?.Value)
                );

                // If the index already exists drop it
                if (IndexExists(table ?? "", indexName ?? "") || IndexExists((_prefix + table), indexName ?? ""))
                {

                    // This drops the index under its schema name without the prefix. The index
                    // created below carries the prefix, so the two names differ.
                    string dropIndexSQL = (useLTTable == "true")
                        ? "DROP INDEX " + indexName + " ON " + table + " ;"
                        : "DROP INDEX  " + indexName + " ON " + _prefix + table + " ;";

                    try
                    {
                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = dropIndexSQL
                        });
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Error dropping index. Sql: " + dropIndexSQL);
                    }
                }

                // Check if the new indexname already exists (case-sensitive)
                if ((useLTTable == "true") ? !IndexExists(table ?? "", ("" + _prefix + indexName)) : !IndexExists((_prefix + table), ("" + _prefix + indexName))) { 
                    // indexType is placed right before INDEX, so a value such as UNIQUE gives
                    // "CREATE UNIQUE INDEX". When the attribute is missing, a plain index is
                    // created.
                    sql = (useLTTable == "true")
                        ? "CREATE " + indexType + " INDEX  " + _prefix + indexName + " ON " + table + " (" + indexColumns + ")"
                        : "CREATE " + indexType + " INDEX  " + _prefix + indexName + " ON " + _prefix + table + " (" + indexColumns + ")";
                        
                    if (!string.IsNullOrEmpty(sql))
                    {
                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = sql
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error creating index " + indexName);
                logger.Error(ex);
                logger.Debug(sql);
            }

        }

        // ONLY USED BY VALIDATION - BELOW //
        /// <summary>
        ///     Check table and column definitions are provided that match indices.
        /// </summary>
        /// <param name="index"></param>
        private void ValidateIndexes(XElement index)
        {
            string table = index.Attribute("table")?.Value;
            IEnumerable<XElement> columns = index.Descendants("Column").ToList();

            // Verify the table definition exists.
            if (!_tablesDefined.Contains(table))
            {
                logger.Error(
                    new Exception("Index defined for table " + table + " but table is not defined."), "Database schema validation error!"
                );
                _databaseValid = false;
            }

            // Verify the column definition exists.
            foreach (XElement column in columns)
            {
                var columnName = column.Attribute("name")?.Value;
                // Tuple equality compares values, so a new tuple matches one already stored by
                // ValidateColumns.
                if (!_columnsDefined.Contains(new Tuple<string, string>(table, columnName)))
                {
                    logger.Error(
                        new Exception("Index defined for table " + table + " and column " + columnName + " but column is not defined."), "Database schema validation error!"
                    );
                    _databaseValid = false;
                }
            }
        }
        // ONLY USED BY VALIDATION - ABOVE //
        private void AddEvents(XElement eventElement)
        {
            // Events are always dropped and recreated, so every run reapplies the schema's
            // schedule and body. Names are prefix + "e_" + name.
            var dropQuery = "DROP EVENT IF EXISTS " + _prefix + "e_" + eventElement.Attribute("name")?.Value;
            try
            {
                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                {
                    Query = dropQuery
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error dropping event " + eventElement.Attribute("name")?.Value);
                logger.Debug(dropQuery);
            }

            // "frequency" is inserted verbatim after ON SCHEDULE, for example "EVERY 1 HOUR". The
            // first Query element is the body, and an event without one throws here.
            var addQuery = "CREATE EVENT " + _prefix + "e_" + eventElement.Attribute("name")?.Value + " ON SCHEDULE " +
                           " " + eventElement.Attribute("frequency")?.Value + " DO " +
                           eventElement.Descendants("Query").FirstOrDefault().Value + " ;";
            try
            {
                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                {
                    Query = addQuery
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error creating event " + eventElement.Attribute("name")?.Value);
                logger.Debug(addQuery);
            }
        }

        /// <summary>
        ///     Remove old versions of the triggers and replace them with fresh ones.
        /// </summary>
        /// <param name="trigger">XML element defining the trigger</param>
        private void AddTriggers(XElement trigger)
        {
            string sql = string.Empty;

            // Use fullname if available otherwise use generated name
            string triggerName = "";
            // "fullname" replaces the generated prefix + "t_" + name. This is how a trigger the
            // platform already owns is addressed.
            if (trigger.Attribute("fullname") != null)
                triggerName = trigger.Attribute("fullname")?.Value;
            else
                triggerName = _prefix + "t_" + trigger.Attribute("name")?.Value;

            // If this is an addon to an already existing trigger
            if (trigger.Attribute("addToTrigger") != null)
            {
                // If the addToTrigger value is a valid boolean
                if (bool.TryParse(trigger.Attribute("addToTrigger")?.Value, out bool addToTriggerBool))
                {
                    // If this is being told to add to an existing trigger
                    if (addToTriggerBool)
                    {
                        try
                        {
                            // Get the information schema for the given trigger name
                            var checkForTriggerSql = "show triggers where `trigger` like '" + triggerName + "'";
                            var checkForTriggerQuery = _dbAccess.ParameterizedQuery(new ParameterizedQuery
                            {
                                Query = checkForTriggerSql
                            });

                            if ((checkForTriggerQuery != null) && (checkForTriggerQuery.Tables.Count > 0))
                            {
                                DataTable triggerResults = checkForTriggerQuery.Tables[0];
                                // If the target trigger does not exist, nothing is created and
                                // nothing is logged.
                                if (triggerResults.Rows.Count > 0)
                                {
                                    DataRow triggerResult = triggerResults.Rows[0];
                                    // Generate new trigger statement, assume old one
                                    string triggerStatement = "";

                                    // If the information schema query ALREADY contains an addon to this trigger, replace the text between that section with the new
                                    if (triggerResult["Statement"].ToString().Contains(_kTriggerUpdateSignifier))
                                    {
                                        // Remove beginning and ending tags to make things easier
                                        triggerStatement = triggerResult["Statement"].ToString().Replace("BEGIN", "").Replace("END", "");
                                        // select the text between the signifiers
                                        int firstOccurenceIndex = triggerStatement.IndexOf(_kTriggerUpdateSignifier);
                                        int lastOccurenceIndex = triggerStatement.LastIndexOf(_kTriggerUpdateSignifier);
                                        // Remove from the first index of the signifier until the end of the signifier -1
                                        triggerStatement = triggerStatement.Remove(firstOccurenceIndex - 1, lastOccurenceIndex - firstOccurenceIndex + _kTriggerUpdateSignifier.Length + 1);
                                    }
                                    else
                                    {
                                        // Remove beginning and ending tags to make things easier
                                        triggerStatement = triggerResult["Statement"].ToString().Replace("BEGIN", "").Replace("END", "");
                                    }
                                    triggerStatement = triggerStatement.Trim();
                                    // Add the addon signifier and the new text to the end of the trigger and wrap it in BEGIN/END
                                    triggerStatement = triggerStatement + "\n" +
                                                        _kTriggerUpdateSignifier + "\n" +
                                                        trigger.Descendants("Query").FirstOrDefault().Value + "\n" +
                                                        _kTriggerUpdateSignifier + "\n";
                                    triggerStatement = "BEGIN " + triggerStatement + " END";

                                    // Build a SQL statement dropping the current trigger, and recreating it with the information schema results and the new query statement added to it
                                    sql = "START TRANSACTION;\n" +
                                                        "DROP TRIGGER IF EXISTS " + triggerName + ";\n" +
                                                        string.Format("CREATE TRIGGER {0} {1} {2} ON  {3}  {4} {5} ;\n", triggerResult["Trigger"], triggerResult["Timing"], triggerResult["Event"], triggerResult["Table"], trigger.Attribute("frequency")?.Value, triggerStatement) +
                                                        "COMMIT;\n";

                                    // Execute the SQL statement
                                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                                    {
                                        Query = sql
                                    });
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Error adding to trigger: " + triggerName);
                        }
                    }
                }
            }
            // If this is an internal trigger being added by the assembly - proceed as normal
            else
            {
                try
                {
                    // Plain triggers are always dropped first, because MySQL has no CREATE OR
                    // REPLACE TRIGGER.
                    sql = "DROP TRIGGER IF EXISTS " + triggerName;

                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                    {
                        Query = sql
                    });
                }
                catch (Exception ex)
                {
                    logger.Error(ex, (trigger.Attribute("fullname") != null) ? "Error dropping trigger " + trigger.Attribute("fullname")?.Value : "Error dropping trigger " + trigger.Attribute("name")?.Value);
                    logger.Debug(sql);
                }

                sql = string.Empty;
                try
                {
                    // A "drop" attribute, whatever its value, makes this a removal only: the drop
                    // above runs and nothing is recreated.
                    if(trigger.Attribute("drop") == null)
                    {
                        string newTriggerName = _prefix + "t_" + trigger.Attribute("name")?.Value;
                        string table = _prefix + trigger.Attribute("tablename")?.Value;

                        if (trigger.Attribute("fullname") != null)
                            newTriggerName = trigger.Attribute("fullname")?.Value ?? "";

                        // As with indexes, onlabtechtable="true" targets the unprefixed platform
                        // table. Other values keep the prefixed table name.
                        if (trigger.Attribute("onlabtechtable") != null)
                        {
                            if (trigger.Attribute("onlabtechtable")?.Value.ToLower() == "true")
                                table = trigger.Attribute("tablename")?.Value ?? "";
                        }

                        // "when" supplies timing and event (for example "BEFORE INSERT"), and
                        // "frequency" is placed before the body (for example "FOR EACH ROW").
                        sql = "CREATE TRIGGER " + newTriggerName + " " + trigger.Attribute("when")?.Value + " ON " + " " + table + "  ";
                        sql += trigger.Attribute("frequency")?.Value + " " + trigger.Descendants("Query").FirstOrDefault().Value;
                        
                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = sql
                        });
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, (trigger.Attribute("fullname") != null) ? "Error creating trigger " + trigger.Attribute("fullname")?.Value :"Error creating trigger " + trigger.Attribute("name")?.Value);
                    logger.Debug(sql);
                }
            }
        }

        /// <summary>
        /// Removes all datacollector triggers that were added to tables in Automate.
        /// </summary>
        public void RevertTriggers()
        {
            // This goes through every Trigger element, but only the addToTrigger="true" entries
            // change anything. Plugin-owned triggers are left in place.
            _schema.Descendants("Trigger").ToList().ForEach(RevertTrigger);
            logger.Info("Reverted all triggers.");
        }

        /// <summary>
        /// Attempts to remove the desired trigger from the Automate database
        /// </summary>
        /// <param name="trigger"> Xml Element representing the trigger definition.</param>
        private void RevertTrigger(XElement trigger)
        {
            // Use fullname if available otherwise use generated name
            string triggerName = "";
            if (trigger.Attribute("fullname") != null)
                triggerName = trigger.Attribute("fullname")?.Value;
            else
                triggerName = _prefix + "t_" + trigger.Attribute("name")?.Value;

            // Only addons to existing triggers are reverted.
            if (trigger.Attribute("addToTrigger") != null)
            {
                var addToTrigger = true; ;
                // As in AddTriggers, a value that does not parse as a bool leaves the trigger
                // untouched.
                if (bool.TryParse(trigger.Attribute("addToTrigger")?.Value, out addToTrigger))
                {
                    if (addToTrigger)
                    {
                        try
                        {
                            // Get the information schema for the given trigger name
                            var checkForTriggerSql = "show triggers where `trigger` like '" + triggerName + "'";
                            var checkForTriggerQuery = _dbAccess.ParameterizedQuery(new ParameterizedQuery
                            {
                                Query = checkForTriggerSql
                            });

                            if ((checkForTriggerQuery != null) && (checkForTriggerQuery.Tables.Count > 0))
                            {
                                DataTable triggerResults = checkForTriggerQuery.Tables[0];
                                if (triggerResults.Rows.Count > 0)
                                {
                                    DataRow triggerResult = triggerResults.Rows[0];
                                    // Generate new trigger statement, assume old one
                                    string triggerStatement = "";

                                    // If the information schema query contains an addon to this trigger, remove the text between the signifiers
                                    if (triggerResult["Statement"].ToString().Contains(_kTriggerUpdateSignifier))
                                    {
                                        // Remove beginning and ending tags to make things easier
                                        triggerStatement = triggerResult["Statement"].ToString().Replace("BEGIN", "").Replace("END", "");
                                        // select the text between the signifiers
                                        int firstOccurenceIndex = triggerStatement.IndexOf(_kTriggerUpdateSignifier);
                                        int lastOccurenceIndex = triggerStatement.LastIndexOf(_kTriggerUpdateSignifier);
                                        // Remove from the first index of the signifier until the end of the signifier -1
                                        triggerStatement = triggerStatement.Remove(firstOccurenceIndex - 1, lastOccurenceIndex - firstOccurenceIndex + _kTriggerUpdateSignifier.Length + 1);
                                    }
                                    else
                                    {
                                        // Remove beginning and ending tags to make things easier
                                        triggerStatement = triggerResult["Statement"].ToString().Replace("BEGIN", "").Replace("END", "");
                                    }
                                    // Unlike AddTriggers, the body is not trimmed before it is
                                    // re-wrapped. Only the signifier block is removed, and the
                                    // rest of the shared trigger stays as it was.
                                    triggerStatement = "BEGIN " + triggerStatement + " END";

                                    // Build a SQL statement dropping the current trigger, and recreating it from the information schema results without the addon
                                    var newTriggerSql = "START TRANSACTION;\n" +
                                                        "DROP TRIGGER IF EXISTS " + triggerName + ";\n" +
                                                        string.Format("CREATE TRIGGER {0} {1} {2} ON  {3}  {4} {5} ;\n", triggerResult["Trigger"], triggerResult["Timing"], triggerResult["Event"], triggerResult["Table"], trigger.Attribute("frequency")?.Value, triggerStatement) +
                                                        "COMMIT;\n";

                                    // Execute the SQL statement
                                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                                    {
                                        Query = newTriggerSql
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Error adding to trigger: " + triggerName);
                        }
                    }
                }
            }
        }

        private void AddViews(XElement view)
        {
            string sql = string.Empty;
            try
            {
                // Views are always dropped and recreated as prefix + "v_" + name, so changes to
                // their queries take effect on every run.
                sql = "DROP VIEW IF EXISTS " + _prefix + "v_" + view.Attribute("name")?.Value;

                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                {
                    Query = sql
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error dropping view " + view.Attribute("name")?.Value);
                logger.Debug(sql);
            }

            try
            {
                sql = "CREATE VIEW " + _prefix + "v_" + view.Attribute("name")?.Value + " AS " + view.Descendants("Query").FirstOrDefault().Value + " ";

                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                {
                    Query = sql
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error creating view " + view.Attribute("name")?.Value);
                logger.Debug(sql);
            }
        }

        private void AddKeys(XElement table)
        {
            var primaryKey = table.Attribute("primaryKey")?.Value;
            var tableName = table.Attribute("name")?.Value;
            // GetPrimaryKeyFromSchema returns only the first key column, so the comparison below
            // treats the key as a single column name.
            var currentPrimaryKey = GetPrimaryKeyFromSchema((_prefix+tableName), (primaryKey ?? ""));

            string sql = "";
            if (!string.IsNullOrEmpty(primaryKey))
            {
                // The table has no primary key yet, so the key is added without dropping anything
                // first.
                if (string.IsNullOrEmpty(currentPrimaryKey))
                {
                    try
                    {
                        sql = "ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " ADD PRIMARY KEY(" + primaryKey + ")";

                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = sql
                        });
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
                // Changing the primary key for a table, remove the old one and add the new one
                else if (currentPrimaryKey != primaryKey)
                {
                    try
                    {
                        sql = "ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " DROP PRIMARY KEY";

                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = sql
                        });
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }

                    try
                    {
                        sql = "ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " ADD PRIMARY KEY(" + primaryKey + ")";

                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = sql
                        });
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        ///     Create our tables.
        /// </summary>
        /// <param name="table"></param>
        private void CreateTable(XElement table)
        {
            var columns = table.Descendants("Column");

            // CREATE TABLE IF NOT EXISTS never changes a table that already exists. Type, null,
            // default and identity differences are handled by AddColumns. Here only name and type
            // are used.
            string sql = "CREATE TABLE IF NOT EXISTS " + _prefix + table.Attribute("name")?.Value + " (" +
                         string.Join(",",
                             columns.Select(c =>
                                 "`" + c.Attribute("name")?.Value + "` " + c.Attribute("type")?.Value)) +
                         ");";
            logger.Debug(sql);
            _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
            {
                Query = sql
            });
        }

        private string GetTableName(XElement table)
        {
            return _prefix + table.Attribute("name")?.Value;
        }

        /// <summary>
        ///     Create or edit our tables
        /// </summary>
        /// <param name="table"></param>
        private void AddColumns(XElement table)
        {
            var columns = table.Descendants("Column").ToList();

            var sql = new StringBuilder("SELECT COLUMN_NAME, COLUMN_DEFAULT, " +
                    "IS_NULLABLE, COLUMN_TYPE, EXTRA FROM information_schema" +
                    ".COLUMNS WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME='")
                .AppendFormat("{0}{1}';",
                    _prefix,
                    table.Attribute("name")?.Value);
            // Tables[0] is read without a null check. A failed lookup throws before the try block
            // and stops CreateDatabase for every remaining table.
            var tableComparison = _dbAccess.ParameterizedQuery(new ParameterizedQuery
            { Query = sql.ToString() })
                .Tables[0];

            sql = new StringBuilder("");
            // Clear the sql string so the next query does not include the old one.

            // Make sure the column exists and is exactly the same.
            try
            {
                // First we will compare the tables columns to the columns in our schema for the table.

                // Get' The Columns Names from the table comparison
                var existingColumns = new List<string>();
                foreach (DataRow row in tableComparison.Rows)
                {
                    existingColumns.Add(row["COLUMN_NAME"] as string);
                }

                foreach (var column in columns)
                {
                    try
                    {
                        // If the Column does NOT exist in our list of existing columns
                        // The column is new - ADD IT
                        if (!existingColumns.Contains(column.Attribute("name")?.Value, StringComparer.OrdinalIgnoreCase))
                            sql.Append(GetAlterColumnSql("ADD", (_prefix + table.Attribute("name")?.Value), column));
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        logger.Info(column.Name.ToString());
                    }
                }

                // Then we will compare our schema for the table to the existing table columns.
                // overwite the column - update it.
                foreach (DataRow row in tableComparison.Rows)
                {
                    try
                    {
                        StringBuilder s = new StringBuilder();

                        // Print all the rows on where the columns start off,
                        // Used for debugging
                        foreach (DataColumn c in tableComparison.Columns)
                        {
                            s.AppendFormat("{0} ", row[c]);
                        }
                        s.AppendLine();

                        // Matching is case-insensitive here as well, so a column whose name
                        // differs only in case is modified, not dropped and re-added.
                        var xmlColumn = columns.Where(
                            c => c.Attribute("name")?.Value.ToLower()
                            == row["COLUMN_NAME"].ToString().ToLower()
                                )
                            .ToList().
                            FirstOrDefault();
                        if (xmlColumn != null)
                        {
                            // Convert.ToBoolean(null) is false, so a missing "null" or "identity"
                            // attribute means NOT NULL and no AUTO_INCREMENT.
                            string xmlColumnNullable = Convert.ToBoolean(xmlColumn.Attribute("null")?.Value) ? "YES" : "NO";
                            bool xmlColumnIdentity = Convert.ToBoolean(xmlColumn.Attribute("identity")?.Value) ? true : false;

                            // Check if anything changed from the defined schema, update it if it did
                            if (xmlColumn.Attribute("type")?.Value.ToLower() != row["COLUMN_TYPE"].ToString().ToLower()
                              || row["IS_NULLABLE"].ToString() != xmlColumnNullable
                              || !AreEqual(xmlColumn.Attribute("default")?.Value, row["COLUMN_DEFAULT"])
                              || xmlColumnIdentity != row.ItemArray.Contains("auto_increment")
                            )
                            {
                                sql.Append(GetAlterColumnSql("MODIFY", (_prefix + table.Attribute("name")?.Value), xmlColumn));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        logger.Info(sql.ToString());
                        logger.Info(table.Attribute("name")?.Value);
                        // Only the failing column is skipped; the ADD and MODIFY statements already
                        // collected for this table are kept.
                        logger.Debug(sql.ToString());
                        // It's now debug since we are finding DB's that don't have the expected descriptions of MySQL versions.  We don't want to show a message.
                    }
                }

                // If there's anything defined, run the table alteration query
                if (!string.IsNullOrEmpty(sql.ToString()))
                {
                    // Each fragment ends in " ;", so the batch goes to the server as several
                    // statements in one call.
                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                    {
                        Query = sql.ToString()
                    });
                }

                // Last we will compare our schema for the table to the existing table columns.
                // REMOVE THE COLUMN - it no longer exists in the schema.
                var missingColumnRows = existingColumns.Where(p =>
                    !columns.Any(p2 => p2.Attribute("name").Value.Equals(p, StringComparison.OrdinalIgnoreCase))
                );

                if (missingColumnRows != null && missingColumnRows.Any())
                {
                    var builder = new StringBuilder();
                    builder.AppendLine("ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " ");
                    int i = 0;
                    foreach (var row in missingColumnRows)
                    {
                        builder.Append(" DROP COLUMN " + row + " ");
                        // Count() re-evaluates the query on each pass. The separator goes between
                        // items only, for example " DROP COLUMN a ,  DROP COLUMN b ".
                        if (++i < missingColumnRows.Count())
                            builder.Append(", ");
                    }

                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                    {
                        Query = builder.ToString()
                    });

                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error updating columns for " + table.Attribute("name")?.Value);
                logger.Info(sql.ToString());
                logger.Debug(sql.ToString());
            }
        }

        /// <summary>
        ///     Verify the defined table has all of the appropriate fields defined.
        /// </summary>
        /// <param name="table"></param>
        private void ValidateColumns(XElement table)
        {
            try
            {
                List<XElement> columns = table.Descendants("Column").ToList();
                string primaryKeyAttribute = table.Attribute("primaryKey")?.Value;
                bool defaultRow = Convert.ToBoolean(table.Attribute("defaultRow")?.Value);
                string tableName = table.Attribute("name")?.Value;

                // Column name exists for a defined primary key.
                if (defaultRow && string.IsNullOrEmpty(primaryKeyAttribute))
                {
                    logger.Error(
                        new Exception("On table `" + tableName + "` no Primary Key exists, but a default row is activated.  Create a Primary Key and assign a default value to enable creating default rows."), "Database schema validation error!"
                    );
                    _databaseValid = false;
                }

                // Add the table to the list of tables.
                _tablesDefined.Add(tableName);

                // Iterate each defined column.
                foreach (XElement column in columns)
                {
                    try
                    {
                        // Columns should contain name for our column schema validation.
                        string columnName = column.Attribute("name")?.Value;

                        // Add this table and column name combination to our list of verified columns.
                        _columnsDefined.Add(
                            new Tuple<string, string>(tableName, columnName)
                        );

                        // Column should not be nullable if part of a primary key.
                        if (Convert.ToBoolean(column.Attribute("null")?.Value) && primaryKeyAttribute == columnName)
                        {
                            logger.Error(
                                new Exception("On table `" + tableName + "` for column `" + columnName + "` cannot allow null because it is assigned to be a Primary Key."), "Database schema validation error!"
                            );
                            _databaseValid = false;
                        }

                        // When a default row is activated, make sure we have a default value for the primary key.
                        if (defaultRow && !string.IsNullOrEmpty(primaryKeyAttribute))
                        {
                            // Check for primary key
                            if (column.Attribute("name")?.Value == primaryKeyAttribute)
                            {
                                if (column.Attribute("default") == null || string.IsNullOrEmpty(column.Attribute("default").Value))
                                {
                                    logger.Error(
                                        new Exception("On table `" + tableName + "` Primary Key `" + columnName + "` must be assigned a default value becuase default row is activated."), "Database schema validation error!"
                                    );
                                    _databaseValid = false;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }

                // Determine whether the primary key is defined by a column.
                bool primaryKeyExists = false;
                if (!string.IsNullOrEmpty(primaryKeyAttribute))
                {
                    foreach (XElement column in columns)
                    {
                        if (column.Attribute("name")?.Value == primaryKeyAttribute)
                        {
                            primaryKeyExists = true;
                            break;
                        }
                    }
                }
                // This also fires when primaryKey is missing or empty, so every table needs a
                // primary key to pass validation.
                if (!primaryKeyExists)
                {
                    logger.Error(
                        new Exception("On table `" + tableName + "` no Column definition exists for Primary Key `" + primaryKeyAttribute + "`."), "Database schema validation error!"
                    );
                    _databaseValid = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error validating columns.");
            }
        }

        /// <summary>
        /// Builds one statement, for example "ALTER TABLE LabTech_Jobs ADD COLUMN `Id` int(11) NOT
        /// NULL AUTO_INCREMENT  ;". An empty "default" leaves out the DEFAULT clause.
        /// </summary>
        private string GetAlterColumnSql(string action, string tableName, XElement column)
        {
            string columnNull = Convert.ToBoolean(column.Attribute("null")?.Value) ? "NULL" : "NOT NULL";
            string columnAuto = Convert.ToBoolean(column.Attribute("identity")?.Value) ? "AUTO_INCREMENT" : "";
            string columnDefault = string.IsNullOrEmpty(column.Attribute("default")?.Value)
                ? "" : "DEFAULT " + column.Attribute("default")?.Value;

            return "ALTER TABLE " + tableName + " " + action + " COLUMN `" +
                   column.Attribute("name")?.Value + "` " +
                   column.Attribute("type")?.Value + " " + columnNull + " "
                   + columnAuto + " " + columnDefault + " ;";

        }

        /// <summary>
        /// T is fixed when the code is compiled. When AreEqual calls this with an object, T is
        /// object, so every non-null value counts as nullable.
        /// </summary>
        private bool IsNullable<T>(T obj)
        {
            if (obj == null) return true;
            Type type = typeof(T);
            if (!type.IsValueType) return true;
            if (Nullable.GetUnderlyingType(type) != null) return true;


            return false;
        }

        /// <summary>
        /// a is the schema default text and b is information_schema COLUMN_DEFAULT. String defaults
        /// are compared exactly. An empty or missing schema default matches an empty string. DBNull
        /// matches only a missing default or the literal "NULL".
        /// </summary>
        private bool AreEqual(string a, object b)
        {
            if (b is string || !IsNullable(b))
            {
                if (string.IsNullOrEmpty(a))
                    return string.IsNullOrEmpty(b.ToString());

                // Object.Equals compares by value only when b is a string. Any other non-null type
                // never equals a.
                return Object.Equals(a, b);
            }

            return (a == null || a == "NULL") && b == DBNull.Value;
        }

        private void AddDefaults(XElement table)
        {
            string sql = string.Empty;

            try
            {
                // A missing or empty defaultRow counts as false.
                if (Convert.ToBoolean(table.Attribute("defaultRow")?.Value))
                {
                    List<XElement> columns = table.Descendants("Column").ToList();

                    // Every column gets its DEFAULT. INSERT IGNORE skips the insert once a row
                    // with the default primary key exists, so this runs without harm on every
                    // pass.
                    sql = "INSERT IGNORE INTO " + _prefix + table.Attribute("name")?.Value + " ("
                          + string.Join(",", columns.Select(c => c.Attribute("name")?.Value)) + ") VALUES ("
                          + string.Join(",", columns.Select(c => "DEFAULT")) + ");";

                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                    {
                        Query = sql
                    });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error updating defaults for " + table.Attribute("name")?.Value);
                logger.Info(sql);
                logger.Debug(sql);
            }
        }

        public string GetPrimaryKeyFromSchema(string table, string index)
        {

            // The schema name here is fixed to 'labtech', unlike IndexExists, which uses
            // DATABASE(). The "index" parameter is not used. Only the first key column is
            // returned.
            var pkSql = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.STATISTICS WHERE table_schema = 'labtech' AND table_name = '" + table + "' AND index_name = 'PRIMARY';";
            var indexCheck = new ParameterizedQuery
            {
                Query = pkSql
            };
            if (_dbAccess.ParameterizedQuery(indexCheck) != null)
            {
                // The query runs a second time here. The first call only tested for null.
                using (DataTable indexCheckResults = _dbAccess.ParameterizedQuery(indexCheck).Tables[0])
                {
                    if (indexCheckResults.Rows.Count > 0)
                    {
                        DataRow indexCheckRow = indexCheckResults.Rows[0];
                        if (indexCheckResults.Columns.Count > 0)
                        {
                            return indexCheckRow["COLUMN_NAME"].ToString();
                        }
                    }
                }
            }

            return "";
        }

        public bool IndexExists(string table, string index)
        {
            // COUNT(1) is one row per column of the index, so any non-zero value means it exists.
            // On MySQL, index_name comparison follows the collation of information_schema.
            var indexCheckSql = "SELECT COUNT(1) indexExists FROM INFORMATION_SCHEMA.STATISTICS WHERE table_schema = DATABASE() AND table_name = '" + table + "' AND index_name = '" + index + "';";
            var indexCheck = new ParameterizedQuery
            {
                Query = indexCheckSql
            };
            if (_dbAccess.ParameterizedQuery(indexCheck) != null)
            {
                using (DataTable indexCheckResults = _dbAccess.ParameterizedQuery(indexCheck).Tables[0])
                {
                    if (indexCheckResults.Rows.Count > 0)
                    {
                        DataRow indexCheckRow = indexCheckResults.Rows[0];
                        if (indexCheckResults.Columns.Count > 0)
                        {
                            return indexCheckRow["indexExists"].ToString() != "0";
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Retrieve a MySql Variable and return the Variable Descriptor with the Value. (http://www.mysqltutorial.org/mysql-system-variables/)
        /// </summary>
        /// <param name="variableName">Name of the MySql Variable</param>
        /// <returns>MySql Variable</returns>
        public MySqlVariable GetMySqlVariable(string variableName)
        {
            var sql = "SHOW VARIABLES WHERE VARIABLE_NAME = '" + variableName + "'";
            var result = _dbAccess.ParameterizedQuery(new ParameterizedQuery { Query = sql });
            // Reads name and value from the first two columns of SHOW VARIABLES. It returns null
            // when no variable matches.
            if (result.Tables[0] != null)
            {
                // Get the first resulting table
                DataTable resultTable = result.Tables[0];
                if (resultTable.Rows.Count > 0)
                {
                    // This is specifically expected to be 2 columns, it may be wise to check and throw an error if this is not the case.
                    return new MySqlVariable
                    {
                        VariableName = resultTable.Rows[0][0].ToString(),
                        Value = resultTable.Rows[0][1].ToString()
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Set the desired MySql Variable (http://www.mysqltutorial.org/mysql-system-variables/) to the provided value
        /// </summary>
        /// <param name="variable">MySql Variable Descriptor - Variable is the Name, Value is the Value</param>
        public void SetMySqlVariable(MySqlVariable variable)
        {
            // SET GLOBAL needs server-level privilege. The value is quoted as a string, which
            // MySQL accepts for ON/OFF variables.
            var sql = "SET GLOBAL " + variable.VariableName + " = '" + variable.Value + "'";
            _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = sql });
        }

        /// <summary>
        /// Checks if the Critical 'event_scheduler' MySQL Variable is On, if not it sets it to on.
        /// </summary>
        public void VerifyEventSchedulerIsOn()
        {
            var eventScheduler = GetMySqlVariable("event_scheduler");

            // GetMySqlVariable returns null for an unknown variable, and that would throw here.
            // The comparison is case-sensitive, so a reported "on" would be set again.
            if (eventScheduler.Value != _kEventSchedulerDesiredState)
            {
                eventScheduler.Value = _kEventSchedulerDesiredState;
                SetMySqlVariable(eventScheduler);
            }
        }
        #endregion
    }
}
