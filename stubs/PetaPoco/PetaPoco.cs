// Stand-in for PetaPoco (no registry serves it): the members this project calls, written from its callers,
// over the caller's own IDbConnection (System.Data.SQLite here).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace PetaPoco
{
    /// <summary>
    /// Imitates the parts of PetaPoco this program uses: attributes naming a table and key,
    /// per-type column lists, and a Database that runs parameterized SQL over a given connection
    /// and maps result columns to properties by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string tableName) { Value = tableName; }
        public string Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(string primaryKey) { Value = primaryKey; }
        public string Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreAttribute : Attribute
    {
    }

    public interface IMapper
    {
    }

    public class ConventionMapper : IMapper
    {
    }

    public class TableInfo
    {
        public string TableName { get; set; }
        public string PrimaryKey { get; set; }
    }

    /// <summary>A type's table, key and columns: its public properties not marked [Ignore].</summary>
    public class PocoData
    {
        private static readonly Dictionary<Type, PocoData> cache = new Dictionary<Type, PocoData>();

        public TableInfo TableInfo { get; private set; }
        internal Dictionary<string, PropertyInfo> Columns { get; private set; }

        public static PocoData ForType(Type type, IMapper mapper)
        {
            lock (cache)
            {
                PocoData pd;
                if (!cache.TryGetValue(type, out pd))
                {
                    pd = new PocoData(type);
                    cache[type] = pd;
                }
                return pd;
            }
        }

        private PocoData(Type type)
        {
            var table = (TableNameAttribute)type.GetCustomAttribute(typeof(TableNameAttribute), true);
            var key = (PrimaryKeyAttribute)type.GetCustomAttribute(typeof(PrimaryKeyAttribute), true);
            TableInfo = new TableInfo { TableName = table != null ? table.Value : type.Name, PrimaryKey = key != null ? key.Value : "Id" };
            Columns = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0 || !p.CanRead || !p.CanWrite) continue;
                if (p.IsDefined(typeof(IgnoreAttribute), true) || Columns.ContainsKey(p.Name)) continue;
                Columns[p.Name] = p;
            }
        }

        internal PropertyInfo Key
        {
            get { PropertyInfo p; return Columns.TryGetValue(TableInfo.PrimaryKey, out p) ? p : null; }
        }
    }

    public class Database : IDisposable
    {
        public IMapper _defaultMapper = new ConventionMapper();
        private readonly IDbConnection connection;
        private IDbTransaction transaction;

        public Database(IDbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Each call starts a new transaction and overwrites the field. PetaPoco instead counts
        /// nested BeginTransaction calls and commits only at the outermost CompleteTransaction.
        /// </summary>
        public void BeginTransaction()
        {
            OpenIfClosed();
            transaction = connection.BeginTransaction();
        }

        public void CompleteTransaction()
        {
            if (transaction == null) return;
            transaction.Commit();
            transaction.Dispose();
            transaction = null;
        }

        public void AbortTransaction()
        {
            if (transaction == null) return;
            transaction.Rollback();
            transaction.Dispose();
            transaction = null;
        }

        public void Dispose()
        {
            if (transaction != null) AbortTransaction();
        }

        private void OpenIfClosed()
        {
            if (connection.State != ConnectionState.Open) connection.Open();
        }

        private IDbCommand CreateCommand(string sql, object[] args)
        {
            OpenIfClosed();
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            if (args != null && args.Length > 0)
            {
                sql = Regex.Replace(sql, @"@(\d+)\b", "@p$1");
                for (int i = 0; i < args.Length; i++) AddParameter(cmd, "@p" + i, args[i]);
            }
            cmd.CommandText = sql;
            return cmd;
        }

        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        public int Execute(string sql, params object[] args)
        {
            using (var cmd = CreateCommand(sql, args))
                return cmd.ExecuteNonQuery();
        }

        public T ExecuteScalar<T>(string sql, params object[] args)
        {
            using (var cmd = CreateCommand(sql, args))
                return (T)ConvertValue(cmd.ExecuteScalar(), typeof(T));
        }

        public List<T> Fetch<T>(string sql, params object[] args)
        {
            return Query<T>(sql, args).ToList();
        }

        public IEnumerable<T> Query<T>(string sql, params object[] args)
        {
            // Results are read in full before returning, unlike PetaPoco's lazy Query. SQL must be
            // a complete statement here, whereas PetaPoco adds SELECT … FROM to SQL that starts
            // with WHERE. A T without settable properties, such as int, yields a default value per
            // row rather than the first column.
            return Read(sql, args, typeof(T)).Select(row => (T)row[0]).ToList();
        }

        /// <summary>One row split into T1, T2, T3 in column order; T2 and T3 go into T1's properties of their type.</summary>
        public IEnumerable<T1> Query<T1, T2, T3>(string sql, params object[] args)
        {
            var list = new List<T1>();
            foreach (var row in Read(sql, args, typeof(T1), typeof(T2), typeof(T3)))
            {
                for (int i = 1; i < row.Length; i++)
                {
                    var into = typeof(T1).GetProperties().FirstOrDefault(p => p.PropertyType == row[i].GetType() && p.CanWrite);
                    if (into != null) into.SetValue(row[0], row[i], null);
                }
                list.Add((T1)row[0]);
            }
            return list;
        }

        private List<object[]> Read(string sql, object[] args, params Type[] types)
        {
            var rows = new List<object[]>();
            var pds = types.Select(t => PocoData.ForType(t, _defaultMapper)).ToArray();
            using (var cmd = CreateCommand(sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                // which object each column belongs to
                var owner = new int[reader.FieldCount];
                int k = 0;
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int c = 0; c < reader.FieldCount; c++)
                {
                    string name = reader.GetName(c);
                    bool next = k + 1 < pds.Length && (seen.Contains(name)
                        || (!pds[k].Columns.ContainsKey(name) && pds[k + 1].Columns.ContainsKey(name)));
                    if (next)
                    {
                        k++;
                        seen.Clear();
                    }
                    seen.Add(name);
                    owner[c] = k;
                }
                while (reader.Read())
                {
                    var row = types.Select(t => Activator.CreateInstance(t)).ToArray();
                    for (int c = 0; c < reader.FieldCount; c++)
                    {
                        PropertyInfo p;
                        if (!pds[owner[c]].Columns.TryGetValue(reader.GetName(c), out p)) continue;
                        p.SetValue(row[owner[c]], ConvertValue(reader.GetValue(c), p.PropertyType), null);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static object ConvertValue(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(DateTime) && value is string) return DateTime.Parse((string)value);
            if (target == typeof(bool) && value is string) return (string)value == "1" || bool.Parse((string)value);
            if (target.IsEnum) return Enum.ToObject(target, value);
            return Convert.ChangeType(value, target);
        }

        /// <summary>Inserts the poco; a key left at 0 is given by the database and written back.</summary>
        public object Insert(object poco)
        {
            var pd = PocoData.ForType(poco.GetType(), _defaultMapper);
            var key = pd.Key;
            // Here the key is left out only when its value is 0 or null, and a nonzero key is
            // inserted as given. PetaPoco decides instead from the key's auto-increment setting.
            bool autoKey = key != null && IsDefault(key.GetValue(poco, null));
            var cols = pd.Columns.Values.Where(p => !(autoKey && p == key)).ToList();
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", pd.TableInfo.TableName,
                string.Join(",", cols.Select(p => "[" + p.Name + "]")), string.Join(",", cols.Select((p, i) => "@" + i)));
            Execute(sql, cols.Select(p => p.GetValue(poco, null)).ToArray());
            if (autoKey)
                key.SetValue(poco, ConvertValue(ExecuteScalar<long>("SELECT last_insert_rowid()"), key.PropertyType), null);
            return poco;
        }

        public int Update(object poco)
        {
            var pd = PocoData.ForType(poco.GetType(), _defaultMapper);
            var key = pd.Key;
            var cols = pd.Columns.Values.Where(p => p != key).ToList();
            var values = cols.Select(p => p.GetValue(poco, null)).ToList();
            values.Add(key.GetValue(poco, null));
            string sql = string.Format("UPDATE {0} SET {1} WHERE [{2}]=@{3}", pd.TableInfo.TableName,
                string.Join(",", cols.Select((p, i) => "[" + p.Name + "]=@" + i)), pd.TableInfo.PrimaryKey, cols.Count);
            return Execute(sql, values.ToArray());
        }

        public int Delete(object poco)
        {
            var pd = PocoData.ForType(poco.GetType(), _defaultMapper);
            return Delete(pd.TableInfo.TableName, pd.TableInfo.PrimaryKey, poco, null);
        }

        /// <summary>Deletes the row whose key is primaryKeyValue, or, when that is null, the poco's own key.</summary>
        public int Delete(string tableName, string primaryKeyName, object poco, object primaryKeyValue)
        {
            PropertyInfo key;
            if (primaryKeyValue == null && PocoData.ForType(poco.GetType(), _defaultMapper).Columns.TryGetValue(primaryKeyName, out key))
                primaryKeyValue = key.GetValue(poco, null);
            return Execute(string.Format("DELETE FROM {0} WHERE [{1}]=@0", tableName, primaryKeyName), primaryKeyValue);
        }

        private static bool IsDefault(object value)
        {
            return value == null || Convert.ToInt64(value) == 0;
        }
    }
}
