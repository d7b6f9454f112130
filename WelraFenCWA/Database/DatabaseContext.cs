/*
 * Wraps an IDatabaseAccess host to build SQL text for schema checks, MySQL variables and server
 * time, to hand out one cached DatabaseEditor per table, and to build plugin permission tables.
 * The constructor reads the table and view names from the schema XML once, and GetPermissions
 * grants rights on exactly that list. Every editor shares the host, the SecurityFips built from
 * the AES key and IV, and the current BypassUserSecurity value. String values are escaped and
 * identifiers filtered before being joined into SQL text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LabTech.Interfaces;
using WelraFenCWA.VelriRen_Automate.Models;
using WelraFenFramework.Annotations;
using WelraFenFramework.Security;
using WelraFenCWA.Logging;

namespace WelraFenCWA.Database
{
  public class DatabaseContext
  {
    /// <summary>
    /// Always throws, so instances can only come from the public constructor.
    /// </summary>
    protected DatabaseContext()
    {
      throw new NotImplementedException("Default constructor for " + GetType() + " is protected and not implemented");
    }

    private readonly IDatabaseAccess Host;
    private readonly SecurityFips Security;
    private bool _bypassUserSecurity;
    private IList<string> TablesAndViews { get; set; }

    /// <summary>
    /// The setter pushes the new value into every editor already cached, so changing it later also
    /// changes editors callers already hold.
    /// </summary>
    public bool BypassUserSecurity
    {
      get { return _bypassUserSecurity; }

      set
      {
        _bypassUserSecurity = value;
        foreach (DatabaseEditor editor in EditorList)
        {
          editor.BypassUserSecurity = value;
        }
      }
    }

    /// <summary>
    /// EditorList must exist before BypassUserSecurity is assigned, because the setter loops over
    /// it.
    /// </summary>
    public DatabaseContext(IDatabaseAccess host, string aesKey, string aesIV, string schema,
      bool bypassUserSecurity = false)
    {
      EditorList = new List<DatabaseEditor>();
      Security = new SecurityFips(aesKey, aesIV);
      Host = host;
      BypassUserSecurity = bypassUserSecurity;
      TablesAndViews = GetTablesAndViews(schema);
    }

    private List<DatabaseEditor> EditorList { get; set; }

    /// <summary>
    /// Doubles backslashes and single quotes, e.g. O'Brien\x becomes O''Brien\\x; null stays null.
    /// </summary>
    private static string EscapeSqlValue(string value)
    {
      return value?.Replace("\\", "\\\\").Replace("'", "''");
    }

    /// <summary>
    /// Keeps only letters, digits and underscores, e.g. "max_connections;--" becomes
    /// "max_connections"; char.IsLetterOrDigit also accepts non-ASCII letters.
    /// </summary>
    private static string SanitizeIdentifier(string identifier)
    {
      return identifier == null
        ? null
        : new string(identifier.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
    }

    /// <summary>
    /// Runs the text as given with an empty parameter list and returns nothing.
    /// </summary>
    public void ImportQuery(string sql)
    {
      var query = new ParameterizedQuery {Query = sql, Parameters = new List<IQueryParameter>()};
      Host.ParameterizedNonQuery(query);
    }

    /// <summary>
    /// Looks only in the 'labtech' schema and only at base tables, so a view of that name gives
    /// false; no rows also gives false.
    /// </summary>
    public bool TableExists(string tableName)
    {
      var sql = "SELECT Count(*) FROM information_schema.tables " +
                " WHERE table_schema = 'labtech' AND table_type = 'BASE TABLE' AND table_name = '" + EscapeSqlValue(tableName) + "';";
      var query = new ParameterizedQuery {Query = sql};
      var ds = Host.ParameterizedQuery(query);
      if (ds.Tables[0] != null)
      {
        var table = ds.Tables[0];
        if (table.Rows.Count > 0)
        {
          return Convert.ToInt32(table.Rows[0][0].ToString()) > 0;
        }
      }
      return false;
    }

    /// <summary>
    /// Example: a Database prefix of "plg_", a Table named "Log" and a View named "Summary" give
    /// "plg_Log" and "plg_v_Summary". A missing prefix attribute concatenates as empty, but a
    /// missing Database element or name attribute throws.
    /// </summary>
    public IList<string> GetTablesAndViews(string schema)
    {
      IEnumerable<string> tables = XDocument.Parse(schema).Descendants("Table").Select(d => d.Attribute("name").Value);

      IEnumerable<string> views =
        XDocument.Parse(schema).Descendants("View").Select(d => "v_" + d.Attribute("name").Value);

      var tablesAndViews = new List<string>();
      tablesAndViews.AddRange(tables);
      tablesAndViews.AddRange(views);

      return tablesAndViews.Select(
        suffix => XDocument.Parse(schema).Descendants("Database").ElementAt(0).Attribute("prefix")?.Value + suffix).ToList();
    }

    /// <summary>
    /// Super admins get every table; another user with an id above zero gets every table only if an
    /// entry of userClasses or of the user's ClientID list equals a ClassID granted to the plugin
    /// GUID. Entries compare as exact strings, so "3,7" matches a class of 7 but " 7" would not.
    /// Anyone else gets an empty table.
    /// </summary>
    public Hashtable GetPermissions(int userId, string userClasses, bool isSuperAdmin, string pluginGuid)
    {
      var logger = new Logger();
      var ht = new Hashtable();
      logger.Info($"IPermissions for UserId {userId} UserClasses {userClasses} isSuperAdmin={isSuperAdmin}");
      if (isSuperAdmin)
      {
        AddPermissions(ht, logger);
      }
      else if (userId > 0)
      {
        Users user = Table(typeof(Users)).SelectOne(userId, "UserID");

        var pluginClasses = Table(typeof(UserClassPluginPermission)).SelectAll($"Where PluginGuid ='{EscapeSqlValue(pluginGuid)}'")
          .Select(x => x.ClassID.ToString());

        var intersectedUserClasses = userClasses.Split(',').Intersect(pluginClasses);
        var intersectUserClients =  user.ClientID.Split(',').Intersect(pluginClasses);

        if (intersectUserClients.Any() || intersectedUserClasses.Any())
        {
          AddPermissions(ht, logger);
        }
      }
      return ht;
    }

    /// <summary>
    /// Hashtable.Add throws on a duplicate key, so a name listed twice in the schema makes this
    /// throw.
    /// </summary>
    private void AddPermissions(Hashtable ht, Logger logger)
    {
      foreach (string tableName in TablesAndViews)
      {
        ht.Add(tableName, "SELECT,INSERT,UPDATE,DELETE");
        logger.Info("Permissions for " + tableName + ": SELECT,INSERT,UPDATE,DELETE");
      }
    }

    /// <summary>
    /// An existing editor is reused by table name and its ModelType replaced, so the last caller's
    /// type applies to everyone holding that editor.
    /// </summary>
    public DatabaseEditor Table(string table, Type modelType)
    {
      var editor = EditorList.FirstOrDefault(x => x.Table == table);
      if (editor == null)
      {
        editor = new DatabaseEditor(table, modelType, Host, Security, BypassUserSecurity);
        EditorList.Add(editor);
      }
      else
      {
        editor.ModelType = modelType;
      }
      return editor;
    }

    /// <summary>
    /// Returns the name and value from the first matching row, or null when no variable matches.
    /// </summary>
    public MySqlVariable GetMySqlVariable(string variableName)
    {
      var sql = "SHOW VARIABLES WHERE VARIABLE_NAME = '" + EscapeSqlValue(variableName) + "'";
      var query = new ParameterizedQuery {Query = sql};
      var ds = Host.ParameterizedQuery(query);
      if (ds.Tables[0] != null)
      {
        var table = ds.Tables[0];
        if (table.Rows.Count > 0)
        {
          return new MySqlVariable
          {
            VariableName = table.Rows[0][0].ToString(),
            Value = table.Rows[0][1].ToString()
          };
        }
      }
      return null;
    }
    /// <summary>
    /// The name is filtered to identifier characters and the value escaped and quoted before SET
    /// GLOBAL runs.
    /// </summary>
    public void SetMySqlVariable(MySqlVariable variable)
    {
      var sql = "SET GLOBAL " + SanitizeIdentifier(variable.VariableName) + " = '" + EscapeSqlValue(variable.Value) + "'";
      var query = new ParameterizedQuery {Query = sql};
      Host.ParameterizedNonQuery(query);
    }

    /// <summary>
    /// The table name comes from a DatabaseModel attribute, else from TableAttribute.Name; with
    /// neither it throws, and otherwise caching works as in the other Table overload.
    /// </summary>
    public DatabaseEditor Table(Type modelType)
    {
      string table = modelType
        .GetCustomAttributes(true)
        .Where(x => x is DatabaseModel)
        .Select(x => (x as DatabaseModel)?.Table)
        .FirstOrDefault();

      if (table == null)
      {
        table = modelType
          .GetCustomAttributes(true)
          .Where(x => x is System.ComponentModel.DataAnnotations.Schema.TableAttribute)
          .Select(x => (x as System.ComponentModel.DataAnnotations.Schema.TableAttribute)?.Name)
          .FirstOrDefault();
      }

      if (table == null) throw new NotImplementedException("Class missing Database Attribute");

      var editor = EditorList.FirstOrDefault(x => x.Table == table);
      if (editor == null)
      {
        editor = new DatabaseEditor(table, modelType, Host, Security, BypassUserSecurity);
        EditorList.Add(editor);
      }
      else
      {
        editor.ModelType = modelType;
      }
      return editor;
    }

    public DateTime GetServerDatetime()
    {
      // The server formats its local time as English text, for example "March 05, 2024 01:02:03
      // PM", so that text is parsed under the invariant culture.
      var sql = "Select DATE_FORMAT(NOW(), '%M %d, %Y %r')";
      var query = new ParameterizedQuery {Query = sql};
      var ds = Host.ParameterizedQuery(query);
      if (ds.Tables[0] != null)
      {
        var table = ds.Tables[0];
        if (table.Rows.Count > 0)
        {
          return Convert.ToDateTime(table.Rows[0][0], CultureInfo.InvariantCulture);
        }
      }
      // With no rows the result is DateTime.MinValue.
      return new DateTime();
    }
  }
}
