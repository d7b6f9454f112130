using LabTech.Interfaces;
using Newtonsoft.Json;
using WelraFenCWA.Logging;
using WelraFenFramework.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using WelraFenFramework.Annotations;
using WelraFenFramework.Extensions;

namespace WelraFenCWA.Database
{
    public class DatabaseEditor
    {
        private List<DatabaseEditor> childTableList { get; set; }
        private IDatabaseAccess _host;
        private Logger Logger = new Logger();
        public readonly string Table;
        /// <summary>
        /// Turns off only the per-user row filter in SelectAll.
        /// </summary>
        public bool BypassUserSecurity { get; set; }

        /// <summary>
        /// Mapped properties per model type, read once by reflection, with NotMapped properties
        /// left out.
        /// </summary>
        private Dictionary<Type, PropertyInfo[]> Models = new Dictionary<Type, PropertyInfo[]>();
        private Type _modelType;

        public Type ModelType
        {
            get { return _modelType; }
            set
            {
                _modelType = value;
                // A type seen before keeps its cached property array.
                if (!Models.ContainsKey(value))
                {
                    Models.Add(value, value.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                        .Where(pi => pi.GetCustomAttributes(typeof(NotMappedAttribute), true).Length == 0)
                        .ToArray());
                }
            }
        }

        private SecurityFips Security { get; set; }

        protected DatabaseEditor()
        {
            // Every instance must come through the public constructor, which sets the table, model
            // type, host and security.
            throw new NotImplementedException($"Default constructor for {GetType()} is protected and not implemented");
        }

        public DatabaseEditor(string table, Type modelType, IDatabaseAccess host, SecurityFips security, bool bypassUserSecurity = false)
        {
            _host = host;
            Table = table;
            ModelType = modelType;
            childTableList = new List<DatabaseEditor>();
            Security = security;
            BypassUserSecurity = bypassUserSecurity;
        }

        /// <summary>
        /// Any property whose type's full name contains "List" is treated as a child collection and
        /// left out of the column list.
        /// </summary>
        private List<string> GetColumns() => Models[ModelType].Where(x => !x.PropertyType.ToString().Contains("List")).Select(p => p.Name).ToList();

        /// <summary>
        /// Flattens obj into column/value pairs. A non-null value whose type is declared in this
        /// assembly is treated as an embedded object. All its public properties, NotMapped ones
        /// included, are added as if they were the container's own. A name already collected from
        /// the container throws.
        /// </summary>
        private List<KeyValuePair<string, object>> GetPairs(object obj, PropertyInfo[] properties = null)
        {
            var retVal = new List<KeyValuePair<string, object>>();

            if (properties == null)
            {
                properties = Models[ModelType];
            }

            foreach (PropertyInfo pi in properties)
            {
                dynamic val = pi.GetValue(obj);

                if (val != null && InAssembly(val.GetType()))
                {
                    // Get the properties of the subclass
                    var subclassProperties = val.GetType().GetProperties();

                    List<KeyValuePair<string, object>> subclassPairs = GetPairs(val, subclassProperties);

                    // Check that the property names from this call and the subclassPairs call are unique.
                    var result = retVal.Select(x => x.Key).Intersect(subclassPairs.Select(y => y.Key));

                    if (!result.Any())
                    {
                        retVal.AddRange(subclassPairs);
                    }
                    else
                    {
                        throw new Exception(
                            $"Error Building SQL - Sub-Class contains duplicate property name of container: {result.ToList()}");
                    }
                }
                else
                {
                    if (val != null)
                    {
                        // A list of values from outside this assembly is stored as one
                        // comma-joined string, e.g. 1, 2 and 3 become "1,2,3". An empty list, or a
                        // list of this assembly's models, adds no pair; those models are written
                        // by InsertChildList.
                        if (val.GetType().Name.StartsWith("List"))
                        {
                            if (val.Count > 0 && !InAssembly(val[0].GetType()))
                            {
                                var sb = new StringBuilder();
                                var index = 0;
                                foreach (var item in val)
                                {
                                    if (index++ == 0)
                                    {
                                        sb.AppendFormat("{0}", item);
                                    }
                                    else
                                    {
                                        sb.AppendFormat(",{0}", item);
                                    }
                                }
                                retVal.Add(new KeyValuePair<string, object>(pi.Name, sb.ToString()));
                            }
                        }
                        else if (val is Byte[])
                        {
                            try
                            {
                                // Bytes are stored as text decoded with Encoding.Default. If that
                                // throws, the error is logged and the property gets no pair.
                                retVal.Add(new KeyValuePair<string, object>(pi.Name, Encoding.Default.GetString(val)));
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e, "Adding byte[] as plain text");
                            }
                        }
                        else if (val is SecureString)
                        {
                            try
                            {
                                // SecureString values are stored as encrypted Base64 text, which
                                // DictToObject decrypts. If encryption throws, the error is logged
                                // and the property gets no pair.
                                retVal.Add(new KeyValuePair<string, object>(pi.Name, Security.EncryptToBase64String((val as SecureString).ToPlainString())));
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e, "Adding SecureString as plain text");
                            }
                        }
                        else
                        {
                            retVal.Add(new KeyValuePair<string, object>(pi.Name, val));
                        }
                    }
                    else
                    {
                        // A null value becomes DBNull only for a non-key Nullable<> or
                        // SecureString property, or for a property marked CanBeNull on itself (not
                        // inherited). Every other null, including a null key, is left out of the
                        // pairs. Insert then names no column for it, and SelectOne<T> adds no
                        // condition for it.
                        if (!pi.GetCustomAttributes(true).Any(y => y is KeyAttribute) && (pi.PropertyType.IsGenericType &&
                                                                                          pi.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) ||
                                                                                          pi.PropertyType == typeof(SecureString)))
                        {
                            retVal.Add(new KeyValuePair<string, object>(pi.Name, DBNull.Value));
                        }
                        else if (pi.GetCustomAttributes(false).Any(y => y is CanBeNullAttribute))
                        {
                            retVal.Add(new KeyValuePair<string, object>(pi.Name, DBNull.Value));
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Compares against the assembly holding DatabaseEditor, so framework and other library
        /// types count as plain values.
        /// </summary>
        private bool InAssembly(Type type) => type.Assembly == Assembly.GetExecutingAssembly();

        public void Insert<T>(T obj, bool onDuplicateUpdate = true)
        {
            var sb = new StringBuilder("INSERT INTO " + Table);

            var columns = new StringBuilder("(");
            var values = new StringBuilder("(");

            //update
            var update = new StringBuilder(" ON DUPLICATE KEY UPDATE ");

            var map = GetPairs(obj);

            foreach (var pair in map)
            {
                try
                {
                    columns.AppendFormat(" `{0}`", pair.Key);
                    values.AppendFormat(" @{0}", pair.Key);
                    update.AppendFormat(" `{0}` = VALUES(`{0}`)", pair.Key);

                    // The comma goes after every pair except the one whose key equals the last
                    // pair's key, which relies on keys being distinct.
                    if (!map.Last().Key.Equals(pair.Key))
                    {
                        columns.Append(",");
                        values.Append(",");
                        update.Append(",");
                    }
                }
                catch (Exception e) {
                    Logger.Error(e);
                }
            }

            columns.Append(")");
            values.Append(")");

            sb.AppendFormat(" {0} VALUES {1}", columns, values);

            if (onDuplicateUpdate)
            {
                sb.AppendFormat(" {0}", update);
            }

            sb.Append(";");

            // Build the parameters
            var parms = new List<IQueryParameter>();

            // Parameter names match the placeholders written above, one per pair in the same
            // order.
            parms.AddRange(map
                .Select(
                    pair => new QueryParameter("@" + pair.Key, ValueToSql(pair.Value)))
                .ToList());


            var q = new ParameterizedQuery
            {
                Query = sb.ToString(),
                Parameters = parms
            };

            _host.ParameterizedNonQuery(Validate(q));
            // INSERT CHILD ENTITIES

            // Check if Key has been set. If key is not set
            // than it is invalid for the application to attempt to insert into a child table without a FK.

            if (KeyHasValue(GetKeyValue(obj)))
            {
                // GetKeyValue may have just filled obj's key from the stored row; InsertChildList
                // copies that key into each child.
                this.InsertChildList(obj);
            }
        }

        /// <summary>
        /// Reads the first KeyAttribute property of ModelType from obj. When that key is unset, the
        /// stored row is looked up through SelectOne&lt;T&gt;, which needs a UniqueIndex attribute,
        /// and its key is copied back onto obj. Returns null when there is no key property or no
        /// matching row.
        /// </summary>
        private dynamic GetKeyValue<T>(T obj)
        {
            var keyProp = ModelType.GetProperties().Where(x => x.GetCustomAttributes(true).Any(y => y is KeyAttribute));
            var idProperty = keyProp.FirstOrDefault();
            dynamic val = null;

            if (idProperty != null)
            {
                val = idProperty.GetValue(obj);
                if (!KeyHasValue(val))
                {
                    dynamic record = SelectOne(obj);

                    if (record != null)
                    {
                        val = idProperty.GetValue(record);
                        idProperty.SetValue(obj, val);
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// GetKeyValue returns dynamic, so the overload is picked from the runtime type. An int key
        /// of 0 counts as unset, and a string key counts as unset when empty. Any other type, long
        /// included, counts as set whenever it is not null, so a long key of 0 counts as set.
        /// </summary>
        private bool KeyHasValue(int value) => value > 0;
        private bool KeyHasValue(string value) => !string.IsNullOrEmpty(value);
        private bool KeyHasValue(object value) => value != null;

        /// <summary>
        /// One editor is kept per child table name and reused, with its ModelType reset to the
        /// requested type. Child editors are built without BypassUserSecurity.
        /// </summary>
        private DatabaseEditor ChildTable(Type modelType)
        {
            var attribs = modelType.GetCustomAttributes(true);
            var table = attribs.Where(x => x is DatabaseModel).Select(x => (x as DatabaseModel)?.Table).FirstOrDefault();

            if (table == null)
                throw new NotImplementedException("Class missing Database Attribute");

            var retVal = childTableList.FirstOrDefault(x => x.Table == table);

            if (retVal == null)
            {
                retVal = new DatabaseEditor(table, modelType, _host, Security);
                childTableList.Add(retVal);
            }
            else
            {
                retVal.ModelType = modelType;
            }
            return retVal;
        }

        /// <summary>
        /// Writes each List property whose first item is a type from this assembly carrying
        /// DatabaseModel. The item type is taken from the first element only. The parent key comes
        /// from the first KeyAttribute property of ModelType and goes into the first
        /// ForeignKeyAttribute property of the child type. When either is missing, the list is
        /// skipped. Each child goes through Insert with update on duplicate, so its own child lists
        /// are written too.
        /// </summary>
        private void InsertChildList<T>(T obj)
        {
            foreach (var pInfo in
                Models[ModelType].Where(x => x.PropertyType.Name.StartsWith("List")))
            {
                // Create a Database Editor and pass the Type of the child

                // Create an enum of the property value for the current Object
                dynamic enumerable = pInfo.GetValue(obj);

                if (enumerable != null && enumerable.Count > 0 && InAssembly(enumerable[0].GetType()))
                {
                    // Get a child type from the first item of the list
                    Type genType = enumerable[0].GetType();

                    // Check that the child type is a database model
                    bool tableFound = false;
                    foreach (var attribute in genType.GetCustomAttributes(true))
                    {
                        if (attribute is DatabaseModel)
                        {
                            tableFound = true;
                            break;
                        }
                    }

                    if (tableFound)
                    {


                        // Get the key value for the child table
                        var genKey = ModelType.GetProperties().Where(x => x.GetCustomAttributes(true).Any(y => y is KeyAttribute)).FirstOrDefault();

                        // Get the foreign key associated with the parent table
                        var genFKey = genType.GetProperties().Where(x => x.GetCustomAttributes(true).Any(y => y is ForeignKeyAttribute)).FirstOrDefault();

                        if(genKey != null && genFKey != null)
                        {
                        // return a new instance of a Database Editor with the table name from the new class
                        var genDb = ChildTable(genType);

                        // SetValue throws when the parent key's type cannot be assigned to the
                        // child's foreign key property.
                        foreach (var item in enumerable)
                        {
                            // Set child Id to match parent key
                            genFKey.SetValue(item, genKey.GetValue(obj));

                            // Insert child record
                            genDb.Insert(item, true);
                        }
                    }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a value to the string bound as a parameter. DBNull and null give null, and bool
        /// gives "1" or "0". DateTime gives 14 digits in yyyyMMddHHmmss order. A TimeSpan of a day
        /// or more gives total hours with no zero padding, e.g. 1 day 2 h 3 min 4 s becomes
        /// "26:3:4". A shorter one falls through to ToString, e.g. "02:03:04".
        /// </summary>
        private string ValueToSql(object value)
        {
            if (value == DBNull.Value)
                return null;

            if (value == null)
                return null;

            if (value is bool)
                return Convert.ToInt32(value).ToString();

            if (value is DateTime)
                return (value as DateTime?)?.ToString("yyyyMMddHHmmss");

            if (value is TimeSpan)
            {
                var ts = (value as TimeSpan?);

                if (ts?.Days > 0)
                {
                    var hours = (ts?.Days * 24) + ts?.Hours;

                    return $"{hours}:{ts?.Minutes}:{ts?.Seconds}";
                }
            }

            return value.ToString();
        }

        private IParameterizedQuery Validate(ParameterizedQuery pq)
        {
            // Every value stays a bound parameter; UpdateAesQuery would paste a value that holds
            // its marker into the SQL text.
            return pq;
        }

        private ParameterizedQuery UpdateAesQuery(ParameterizedQuery pq)
        {
            var lqp = new List<QueryParameter>();
            foreach (var queryParameter in pq.Parameters)
            {
                if (queryParameter.Data != null && queryParameter.Data.Contains("AES_ENCRYPT"))
                {
                    var qp = queryParameter as QueryParameter;
                    if (!string.IsNullOrEmpty(queryParameter.Data))
                    {
                        if (!string.IsNullOrEmpty(queryParameter.Name))
                        {
                            pq.Query = pq.Query.Replace("@" + queryParameter.Name,
                                queryParameter.Data);
                            lqp.Add(qp);
                        }
                    }
                }
            }
            lqp.All(p => pq.Parameters.Remove(p));

            return pq;
        }

        /// <summary>
        /// Returns the first row as a new ModelType instance, or as a case-insensitive column
        /// dictionary when returnDict is true. Returns null when no row comes back. The int id is
        /// written into the quoted literal, while the string overload binds its id as a parameter.
        /// </summary>
        public dynamic SelectOne(int id = 1, string idColumnName = "id", bool returnDict = false)
        {
            string sqlQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}';", Table, idColumnName, id);
            var parms = new ParameterizedQuery()
            {
                Query = sqlQuery
            };

            var ds = _host.ParameterizedQuery(parms);
            if (ds != null && ds.Tables.Count > 0)
            {
                var dataTable = ds.Tables[0];
                if (dataTable.Rows.Count > 0)
                {
                    var dataRow = dataTable.Rows[0];
                    // Case-insensitive keys let DictToObject match columns to properties whatever
                    // their case; Add throws if two columns share a name.
                    var dict = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                    foreach (DataColumn col in dataTable.Columns)
                    {
                        dict.Add(col.ColumnName, dataRow[col.ColumnName]);
                    }

                    if (returnDict)
                    {
                        return dict;
                    }

                    // ModelType needs a public parameterless constructor for CreateInstance.
                    var obj = Activator.CreateInstance(ModelType);
                    this.DictToObject(dict, obj);
                    return obj;
                }
            }

            return null;
        }

        public dynamic SelectOne(string id, string idColumnName = "id")
        {
            string sqlQuery = "SELECT * FROM " + Table + " WHERE " + idColumnName + " = @id;";
            var parms = new ParameterizedQuery()
            {
                Query = sqlQuery,
                Parameters = new List<IQueryParameter> { new QueryParameter("@id", id) }
            };

            var ds = _host.ParameterizedQuery(parms);
            if (ds != null && ds.Tables.Count > 0)
            {
                var dataTable = ds.Tables[0];
                if (dataTable.Rows.Count > 0)
                {
                    var dataRow = dataTable.Rows[0];
                    var dict = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                    foreach (DataColumn col in dataTable.Columns)
                    {
                        dict.Add(col.ColumnName, dataRow[col.ColumnName]);
                    }

                    var obj = Activator.CreateInstance(ModelType);
                    this.DictToObject(dict, obj);
                    return obj;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the stored row matching obj on the fields named by the model's UniqueIndex
        /// attribute; without that attribute it always returns null. Index fields that GetPairs
        /// leaves out add no condition.
        /// </summary>
        public object SelectOne<T>(T obj)
        {
            // Check for a unique index attribute on the model
            // if one exists, build the query based on that index

            var uniqueIndex = ModelType.GetCustomAttributes(true).Where(x => x is UniqueIndex).Select(x => x as UniqueIndex).FirstOrDefault();

            if (uniqueIndex != null)
            {
                // get the correct properties based on the index
                var properties = GetPairs(obj, Models[ModelType].ToArray().Where(x => uniqueIndex.Fields.Contains(x.Name)).ToArray());

                var whereClause = new List<string>();
                var parameters = new List<IQueryParameter>();

                foreach (var property in properties)
                {
                    // build where clause property name and value
                    if (new[] { typeof(int), typeof(short), typeof(long), typeof(float), typeof(double) }.Contains(property.Value.GetType()))
                    {
                        whereClause.Add($"{property.Key} = {property.Value}");
                    }
                    else if (property.Value == DBNull.Value)
                    {
                        whereClause.Add($"{property.Key} IS NULL");
                    }
                    else
                    {
                        // Strings and every other type are bound as parameters.
                        var name = "@" + property.Key;
                        whereClause.Add($"{property.Key} = {name}");
                        parameters.Add(new QueryParameter(name, ValueToSql(property.Value)));
                    }
                }

                var sqlQuery = "SELECT * FROM " + Table + " WHERE " + string.Join(" AND ", whereClause);
                var parms = new ParameterizedQuery()
                {
                    Query = sqlQuery,
                    Parameters = parameters
                };

                var ds = _host.ParameterizedQuery(parms);
                if (ds != null && ds.Tables.Count > 0)
                {
                    var dataTable = ds.Tables[0];
                    if (dataTable.Rows.Count > 0)
                    {
                        var dataRow = dataTable.Rows[0];
                        var dict = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                        foreach (DataColumn col in dataTable.Columns)
                        {
                            dict.Add(col.ColumnName, dataRow[col.ColumnName]);
                        }

                        var result = Activator.CreateInstance(ModelType);
                        this.DictToObject(dict, result);
                        return result;
                    }
                }
            }

            return null;
        }

        private string LocalConvertBytes(object o)
        {
            return o is byte[] ? (Encoding.UTF8.GetString((Byte[])o)) : o.ToString();
        }


        public IList<dynamic> SelectAll(string whereClause = null)
        {
            StringBuilder statement = new StringBuilder();
            var columns = GetColumns();

            // Rows are filtered by user only when the host is an IControlCenter2, bypass is off
            // and the table is not usersec itself. A model with ComputerID is joined to usersec on
            // that column. One with only ClientID is joined on ClientID and limited to usersec
            // rows whose ComputerID is 0. A caller's whereClause must carry its own WHERE keyword,
            // since the user condition is appended after it with AND.
            if (_host is IControlCenter2 && !BypassUserSecurity && !Table.Equals("usersec", StringComparison.CurrentCultureIgnoreCase))
            {
                if (columns.Any(x => x.Equals("ComputerID", StringComparison.CurrentCultureIgnoreCase)))
                {
                    var uidClause = $"(usersec.userID = {((_host as IControlCenter2).UserID)})";
                    whereClause = whereClause == null ? $"WHERE {uidClause}" : $" {whereClause} AND {uidClause}";

                    statement.Append($"SELECT * FROM {Table} t LEFT JOIN usersec USING (ComputerID) {whereClause}");
                }
                else if (columns.Any(x => x.Equals("ClientID", StringComparison.CurrentCultureIgnoreCase)))
                {
                    var uidClause = $"(usersec.userID = {((_host as IControlCenter2).UserID)} AND usersec.ComputerID = 0)";
                    whereClause = whereClause == null ? $" WHERE {uidClause}" : $" {whereClause} AND {uidClause}";
                    statement.Append($"SELECT * FROM {Table} t LEFT JOIN usersec USING (ClientID) {whereClause}");
                }
                else
                {
                    statement.Append($"SELECT * FROM {Table} t {whereClause};");
                }
            }
            else
            {
                statement.Append($"SELECT * FROM {Table} t {whereClause};");
            }

            // Every "SELECT *" in the statement, including any in the caller's where clause,
            // becomes the model's columns under the t alias, so joined usersec columns are not
            // returned. For example, columns Id and Name give "SELECT t.Id, t.Name FROM ...".
            statement = statement.Replace(
                "SELECT *",
                "SELECT " + string.Join(", ", columns.Select(column => "t." + column)));

            var parms = new ParameterizedQuery()
            {
                Query = statement.ToString(),
            };

            var items = new List<object>();

            var ds = _host.ParameterizedQuery(parms);
            if (ds != null && ds.Tables.Count > 0)
            {
                var dataTable = ds.Tables[0];
                // A KeyValuePair<string, int> model is read straight from columns named Key and
                // Value.
                if (ModelType == typeof(KeyValuePair<string, Int32>))
                {
                    foreach (System.Data.DataRow dataRow in dataTable.Rows)
                    {
                        items.Add(new KeyValuePair<string, Int32>(Convert.ToString(dataRow["Key"]), Convert.ToInt32(dataRow["Value"])));
                    }
                }
                else
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        var dict = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                        foreach (DataColumn col in dataTable.Columns)
                        {
                            dict.Add(col.ColumnName, dataRow[col.ColumnName]);
                        }
                        var item = Activator.CreateInstance(ModelType);
                        this.DictToObject(dict, item);
                        items.Add(item);
                    }
                }
            }


            return items;
        }

        /// <summary>
        /// Runs without SelectAll's user filter and column list, so every column comes back;
        /// DictToObject ignores those with no matching property.
        /// </summary>
        public IList<object> SelectAllForMapping(string whereClause = null)
        {
            StringBuilder statement = new StringBuilder();

            statement.Append($"SELECT * FROM {Table} {whereClause};");

            var parms = new ParameterizedQuery()
            {
                Query = statement.ToString(),
                Parameters = new List<IQueryParameter>()
            };

            var items = new List<object>();

            var ds = _host.ParameterizedQuery(parms);
            if (ds != null && ds.Tables.Count > 0)
            {
                var dataTable = ds.Tables[0];
                if (ModelType == typeof(KeyValuePair<string, Int32>))
                {
                    foreach (System.Data.DataRow dataRow in dataTable.Rows)
                    {
                        items.Add(new KeyValuePair<string, Int32>(Convert.ToString(dataRow["Key"]), Convert.ToInt32(dataRow["Value"])));
                    }
                }
                else
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        var dict = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                        foreach (DataColumn col in dataTable.Columns)
                        {
                            dict.Add(col.ColumnName, dataRow[col.ColumnName]);
                        }
                        var item = Activator.CreateInstance(ModelType);
                        this.DictToObject(dict, item);
                        items.Add(item);
                    }
                }
            }


            return items;
        }


        /// <summary>
        /// Deletes rows matching all criteria. Numbers are written into the text, DateTime as a
        /// quoted "yyyy-MM-dd HH:mm:ss" literal, and null or DBNull as IS NULL.
        /// </summary>
        public void Delete(List<KeyValuePair<string, object>> andedCriteria)
        {
            StringBuilder strCriteria = new StringBuilder();
            var parms = new List<IQueryParameter>();

            strCriteria.Append("WHERE ");
            // Build the parameters
            foreach (var pair in andedCriteria)
            {
                // "WHERE " is six characters, so AND is only added once a criterion follows it.
                // After " Id = 5" the length is 13.
                if (strCriteria.Length > 7)
                    strCriteria.Append(" AND ");

                if (pair.Value is int || pair.Value is long || pair.Value is float || pair.Value is double)
                {
                    strCriteria.Append(string.Format(" {0} = {1}", pair.Key, pair.Value));
                }
                else if (pair.Value is DateTime)
                {
                    strCriteria.Append(" " + pair.Key + " = '" + (pair.Value as DateTime?)?.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                }
                else if (pair.Value == null || pair.Value is DBNull)
                {
                    strCriteria.Append(string.Format(" {0} IS NULL", pair.Key));
                }
                else
                {
                    // Strings and every other type are bound as parameters.
                    var name = "@criteria" + parms.Count;
                    // Names @criteria0, @criteria1 and so on come from the count bound so far, so
                    // they stay distinct.
                    strCriteria.Append(string.Format(" {0} = {1}", pair.Key, name));
                    parms.Add(new QueryParameter(name, ValueToSql(pair.Value)));
                }
            }

            var sqlQuery = $"Delete FROM {Table}  {strCriteria};";
            var q = new ParameterizedQuery()
            {
                Query = sqlQuery,
                Parameters = parms
            };


            _host.ParameterizedNonQuery(Validate(q));
        }

        public void DeleteIn(string ColumnName, List<object> Values)
        {
            StringBuilder strCriteria = new StringBuilder();
            var parms = new List<IQueryParameter>();
            // An empty list matches no row, so nothing is deleted.
            if (!Values.Any())
            {
                return;
            }
            // Strings and values of any type without a branch below are bound as parameters.
            if (Values.OfType<string>().Any() || !Values.All(v => v is int || v is long || v is float || v is double || v is DateTime))
            {
                strCriteria.AppendFormat("WHERE {0} in ({1})", ColumnName, string.Join(", ", Values.Select((s, i) => "@value" + i).ToArray()));
                parms.AddRange(Values.Select((s, i) => new QueryParameter("@value" + i, ValueToSql(s))));
            }
            else if (Values.OfType<int>().Any() || Values.OfType<long>().Any() || Values.OfType<float>().Any() || Values.OfType<double>().Any())
            {
                // Numbers are written into the text, e.g. 3 and 7 give "WHERE col in (3, 7)".
                strCriteria.AppendFormat("WHERE {0} in ({1})", ColumnName, string.Join(", ", Values.ToArray()));
            }
            else if (Values.OfType<DateTime>().Any())
            {
                // A list of only DateTime values is written as quoted "yyyy-MM-dd HH:mm:ss"
                // literals.
                strCriteria.AppendFormat("WHERE {0} in ({1})", ColumnName, string.Join(", ", Values.Select(s => "'" + (s as DateTime?)?.ToString("yyyy-MM-dd HH:mm:ss") + "'").ToArray()));
            }

            var sqlQuery = $"Delete FROM {Table}  {strCriteria};";
            var q = new ParameterizedQuery()
            {
                Query = sqlQuery,
                Parameters = parms
            };
            _host.ParameterizedNonQuery(Validate(q));
        }

        /// <summary>
        /// An empty Values list passes the All test but matches no branch, so no criteria are added
        /// and the statement has no WHERE clause; it deletes every row in the table. DeleteIn
        /// returns early instead.
        /// </summary>
        public void DeleteNotIn(string ColumnName, List<object> Values)
        {
            var strCriteria = new StringBuilder();
            var parms = new List<IQueryParameter>();

            // Strings and values of any type without a branch below are bound as parameters.
            if (Values.OfType<string>().Any() || !Values.All(v => v is int || v is long || v is float || v is double || v is DateTime))
            {
                strCriteria.AppendFormat("WHERE {0} not in ({1})", ColumnName, string.Join(", ", Values.Select((s, i) => "@value" + i).ToArray()));
                parms.AddRange(Values.Select((s, i) => new QueryParameter("@value" + i, ValueToSql(s))));
            }
            else if (Values.OfType<int>().Any() || Values.OfType<long>().Any() || Values.OfType<float>().Any() || Values.OfType<double>().Any())
            {
                strCriteria.AppendFormat("WHERE {0} not in ({1})", ColumnName, string.Join(", ", Values.ToArray()));
            }
            else if (Values.OfType<DateTime>().Any())
            {
                strCriteria.AppendFormat("WHERE {0} not in ({1})", ColumnName, string.Join(", ", Values.Select(s => "'" + (s as DateTime?)?.ToString("yyyy-MM-dd HH:mm:ss") + "'").ToArray()));
            }

            var sqlQuery = $"Delete FROM {Table}  {strCriteria};";
            var q = new ParameterizedQuery()
            {
                Query = sqlQuery,
                Parameters = parms
            };
            _host.ParameterizedNonQuery(Validate(q));
        }

        public void TruncateTable()
        {
            try
            {
                var sqlQuery = $"TRUNCATE TABLE {Table} ;";
                var q = new ParameterizedQuery()
                {
                    Query = sqlQuery
                };
                _host.ParameterizedNonQuery(q);
            }
            catch (SqlException se)
            {
                throw se;
            }
        }

        /// <summary>
        /// Removes duplicate database rows based on a given field, keeping the first one in normal order.
        /// </summary>
        /// <param name="uniqueField">The primary field to search with.</param>
        /// <param name="orderByField">The secondary field to search with only if you want to ensure a consistent result.</param>
        /// <param name="orderByDirection">Order By Field's sort direction</param>
        public void RemoveDuplicates(string uniqueField, string orderByField = null, string orderByDirection = null)
        {
            // create a temp table from an inner select that has duplicates removed
            // drop the original table
            // alter the temp table to make the temp table name become the original name

            string dupeTable = Table + "_temp";

            // The table name Table + "_temp" must not exist yet. The copy is built from the
            // grouped select, and it is created before the original is dropped, so the rows exist
            // in the new table before the old one goes.
            var create = new StringBuilder("CREATE TABLE " + dupeTable + " SELECT * FROM ( SELECT ");

            //add all columns from the Entity: mapped properties, without lists of child models
            foreach (var property in Models[ModelType].Where(p => !(p.PropertyType.Name.StartsWith("List") && InAssembly(p.PropertyType.GetGenericArguments()[0]))))
            {
                create.Append(property.Name + ", ");
            }
            // Removes the trailing ", " after the last column.
            create.Remove(create.Length - 2, 2);

            if (orderByField != null)
            {
                create.Append(" FROM " + Table + " ORDER BY " + orderByField + " " + orderByDirection + ") AS orderedDupes GROUP BY " + uniqueField);
            }
            else
            {
                create.Append(" FROM " + Table + ") AS sub GROUP BY " + uniqueField);
            }

            Logger.Debug(create.ToString());
            var qPair = new ParameterizedQuery()
            {
                Query = create.ToString()
            };
            _host.ParameterizedNonQuery(Validate(qPair));

            // Runs only after the copy has been created; the rename then gives the copy the
            // original name.
            var drop = new StringBuilder("DROP TABLE " + Table + ";");
            qPair = new ParameterizedQuery()
            {
                Query = drop.ToString()
            };
            _host.ParameterizedNonQuery(Validate(qPair));

            var rename = new StringBuilder("ALTER TABLE " + dupeTable + " RENAME TO " + Table + ";");
            qPair = new ParameterizedQuery()
            {
                Query = rename.ToString()
            };
            _host.ParameterizedNonQuery(Validate(qPair));
        }

        /// <summary>
        /// Copies columns onto matching properties of ModelType. Properties without a column are
        /// left untouched, and DBNull becomes null.
        /// </summary>
        private void DictToObject<T>(IDictionary<string, object> dict, T obj)
        {
            foreach (var prop in Models[ModelType])
            {
                if (dict.ContainsKey(prop.Name))
                {
                    var val = dict[prop.Name];
                    if (val is DBNull)
                    {
                        prop.SetValue(obj, null);
                    }
                    else
                    {
                        if (prop.PropertyType == typeof(int))
                        {
                            prop.SetValue(obj, Convert.ToInt32(val));
                        }
                        else if (prop.PropertyType == typeof(long))
                        {
                            prop.SetValue(obj, Convert.ToInt64(val));
                        }
                        else if ((prop.PropertyType == typeof(int?) || prop.PropertyType == typeof(long?)))
                        {
                            if (val != DBNull.Value)
                            {
                                // A nullable int or long read from a string column is set to null
                                // only when the string is empty; any other string leaves the
                                // property unchanged.
                                if (val is string)
                                {
                                    if (val as string == "")
                                    {
                                        prop.SetValue(obj, null);
                                    }
                                }
                                else if (prop.PropertyType == typeof(int?))
                                {
                                    prop.SetValue(obj, Convert.ToInt32(val));
                                }
                                else
                                {
                                    prop.SetValue(obj, Convert.ToInt64(val));
                                }
                            }
                            else
                            {
                                prop.SetValue(obj, null);
                            }
                        }
                        else if (prop.PropertyType == typeof(double))
                        {
                            prop.SetValue(obj, Convert.ToDouble(val));
                        }
                        else if (prop.PropertyType == typeof(decimal))
                        {
                            prop.SetValue(obj, Convert.ToDecimal(val));
                        }
                        else if (prop.PropertyType == typeof(ulong))
                        {
                            prop.SetValue(obj, Convert.ToUInt64(val));
                        }
                        else if (prop.PropertyType == typeof(uint))
                        {
                            prop.SetValue(obj, Convert.ToUInt32(val));
                        }
                        else if (prop.PropertyType == typeof(string))
                        {
                            prop.SetValue(obj, Convert.ToString(val));
                        }
                        else if (prop.PropertyType == typeof(byte[]))
                        {
                            prop.SetValue(obj, val);
                        }
                        else if (prop.PropertyType == typeof(bool) || prop.PropertyType == typeof(bool?))
                        {
                            // Goes through int, so a numeric column maps 0 to false and any other
                            // number to true; bool? is treated the same.
                            prop.SetValue(obj, Convert.ToBoolean(Convert.ToInt32(val)));
                        }
                        else if (prop.PropertyType == typeof(DateTime))
                        {
                            prop.SetValue(obj, Convert.ToDateTime(val));
                        }
                        else if (prop.PropertyType == typeof(SecureString))
                        {
                            try
                            {
                                if (val is string)
                                {
                                    // The column holds the Base64 ciphertext GetPairs wrote,
                                    // either as a string or as bytes decoded with
                                    // Encoding.Default. A failure is logged and leaves the
                                    // property unset.
                                    prop.SetValue(obj, DBNull.Value.Equals(val) ? "".ToSecureString() : Security.DecryptFromBase64String(val.ToString()).ToSecureString());
                                }
                                else
                                {
                                    prop.SetValue(obj, DBNull.Value.Equals(val) ? "".ToSecureString() : Security.DecryptFromBase64String(Encoding.Default.GetString((val as byte[]))).ToSecureString());
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e, "Setting SecureString value to dictionary");
                            }
                        }
                        else
                        {
                            // Other types are assigned as read; SetValue throws when the column's
                            // type does not fit the property.
                            prop.SetValue(obj, val);
                        }
                    }
                }
            }
        }
    }
}
