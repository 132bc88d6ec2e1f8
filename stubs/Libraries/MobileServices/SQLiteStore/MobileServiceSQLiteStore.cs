// Stands in for Microsoft.WindowsAzure.MobileServices.SQLiteStore.MobileServiceSQLiteStore (the
// Microsoft.Azure.Mobile.Client.SQLiteStore package): the SQLite file of the offline sync. Each DefineTable<T> is
// a real table named as the sync table of T, with the column "id" as key, a column per serialized property of T
// and the system columns createdAt, updatedAt and version; "__operations" queues the local changes and "__config"
// keeps the state of incremental pulls. As in the original, BOOLEAN is stored as 0/1, DATETIME as seconds since
// 1970 UTC, JSON (lists, objects) as text; enums by name (the client's StringEnumConverter).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SQLite;
using SQLitePCL;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public class MobileServiceSQLiteStore : IDisposable
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly SQLiteConnection connection;

        private readonly object locker = new object();

        // Table name to its columns (name to declared type).
        private readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public MobileServiceSQLiteStore(string fileName)
        {
            connection = new SQLiteConnection(fileName);
            tables["__operations"] = Columns("id", "TEXT", "kind", "INTEGER", "state", "INTEGER", "tableName", "TEXT", "tableKind", "INTEGER", "itemId", "TEXT",
                "item", "TEXT", "createdAt", "DATETIME", "sequence", "INTEGER", "version", "INTEGER");
            tables["__config"] = Columns("id", "TEXT", "value", "TEXT");
        }

        /// <summary>
        /// There is no check that the store is still uninitialized. A table defined after
        /// Initialize gets no SQLite table until Initialize runs again, whereas the package throws
        /// InvalidOperationException.
        /// </summary>
        public void DefineTable<T>()
        {
            var settings = MobileServiceClient.DefaultSerializerSettings();
            var contract = (JsonObjectContract)settings.ContractResolver.ResolveContract(typeof(T));
            // The package builds a default item of T to read the table from; that also runs T's static constructor.
            contract.DefaultCreator?.Invoke();
            var columns = Columns("id", "TEXT");
            foreach (var property in contract.Properties.Where(p => !p.Ignored && p.Readable))
            {
                columns[property.PropertyName] = StoreType(property, settings);
            }
            foreach (var system in new[] { "createdAt", "updatedAt" })
            {
                columns.TryAdd(system, "DATETIME");
            }
            columns.TryAdd("version", "TEXT");
            tables[MobileServiceClient.TableName(typeof(T))] = columns;
        }

        public Task<JObject> LookupAsync(string tableName, string id)
        {
            return Task.FromResult(Lookup(tableName, id));
        }

        // Runs any SQL on the file; a row is a JObject of its result columns, converted by their declared types.
        public Task<IList<JObject>> ExecuteQueryAsync(string tableName, string sql, IDictionary<string, object> parameters = null)
        {
            return Task.FromResult<IList<JObject>>(Query(sql, parameters));
        }

        // Inserts or updates the items by id; properties that are not columns of the table are left out.
        public Task UpsertAsync(string tableName, IEnumerable<JObject> items, bool ignoreMissingColumns)
        {
            // ignoreMissingColumns is never read, so properties without a column are dropped even
            // when it is false. The package throws InvalidOperationException for such a column in
            // that case.
            Upsert(tableName, items);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        // Creates the defined tables and adds the columns an existing table lacks.
        internal void Initialize()
        {
            foreach (var table in tables)
            {
                Query($"create table if not exists [{table.Key}] (" + string.Join(", ", table.Value.Select(c => $"[{c.Key}] {c.Value}" + (c.Key == "id" ? " primary key" : ""))) + ")", null);
                var existing = Query($"pragma table_info([{table.Key}])", null).Select(c => c.Value<string>("name")).ToList();
                foreach (var column in table.Value.Where(c => !existing.Contains(c.Key, StringComparer.OrdinalIgnoreCase)))
                {
                    Query($"alter table [{table.Key}] add column [{column.Key}] {column.Value}", null);
                }
            }
        }

        internal JObject Lookup(string tableName, string id)
        {
            return Query($"select * from [{tableName}] where id = @id", new Dictionary<string, object> { ["@id"] = id }).FirstOrDefault();
        }

        internal void Delete(string tableName, string id)
        {
            Query($"delete from [{tableName}] where id = @id", new Dictionary<string, object> { ["@id"] = id });
        }

        internal void Upsert(string tableName, IEnumerable<JObject> items)
        {
            var columns = tables[tableName];
            RunInTransaction(() =>
            {
                foreach (var item in items)
                {
                    var properties = item.Properties().Where(p => columns.ContainsKey(p.Name)).ToList();
                    var parameters = new Dictionary<string, object>();
                    foreach (var property in properties)
                    {
                        parameters["@p" + parameters.Count] = ToStore(property.Value, columns[property.Name]);
                    }
                    Query($"insert into [{tableName}] (" + string.Join(", ", properties.Select(p => $"[{p.Name}]")) + ") values (" + string.Join(", ", parameters.Keys) +
                        ") on conflict(id) do update set " + string.Join(", ", properties.Select(p => $"[{p.Name}] = excluded.[{p.Name}]")), parameters);
                }
            });
        }

        internal void RunInTransaction(Action action)
        {
            lock (locker)
            {
                connection.RunInTransaction(action);
            }
        }

        internal List<JObject> Query(string sql, IDictionary<string, object> parameters)
        {
            lock (locker)
            {
                var result = raw.sqlite3_prepare_v2(connection.Handle, sql, out sqlite3_stmt statement);
                using (statement)
                {
                    Check(result, raw.SQLITE_OK);
                    foreach (var parameter in parameters ?? new Dictionary<string, object>())
                    {
                        Bind(statement, raw.sqlite3_bind_parameter_index(statement, parameter.Key), parameter.Value);
                    }
                    var rows = new List<JObject>();
                    while ((result = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
                    {
                        rows.Add(ReadRow(statement));
                    }
                    Check(result, raw.SQLITE_DONE);
                    return rows;
                }
            }
        }

        private void Check(int result, int expected)
        {
            if (result != expected)
            {
                throw SQLiteException.New((SQLite3.Result)result, raw.sqlite3_errmsg(connection.Handle).utf8_to_string());
            }
        }

        private static Dictionary<string, string> Columns(params string[] namesAndTypes)
        {
            var columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < namesAndTypes.Length; i += 2)
            {
                columns[namesAndTypes[i]] = namesAndTypes[i + 1];
            }
            return columns;
        }

        private static string StoreType(JsonProperty property, JsonSerializerSettings settings)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
            {
                return "DATETIME";
            }
            if (property.Converter != null || type.IsEnum && settings.Converters.Any(c => c.CanConvert(type)))
            {
                return "TEXT";
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return "BOOLEAN";
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return "FLOAT";
                case TypeCode.String:
                case TypeCode.Char:
                    return "TEXT";
                case TypeCode.Object:
                    return type == typeof(Guid) || type == typeof(Uri) || type == typeof(TimeSpan) ? "TEXT" : "JSON";
                default:
                    return "INTEGER";
            }
        }

        private static object ToStore(JToken token, string storeType)
        {
            var value = (token as JValue)?.Value;
            if (token.Type == JTokenType.Null)
            {
                return null;
            }
            if (storeType == "JSON" || value == null)
            {
                return token.ToString(Formatting.None);
            }
            if (storeType == "DATETIME" && (value is string || value is DateTime || value is DateTimeOffset))
            {
                return Seconds(value);
            }
            if (storeType == "TEXT")
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return value is bool flag ? (flag ? 1 : 0) : value;
        }

        private static double Seconds(object value)
        {
            var date = value is DateTimeOffset offset ? offset.UtcDateTime
                : value is DateTime time ? time
                : DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            if (date.Kind == DateTimeKind.Unspecified)
            {
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }
            return Math.Round((date.ToUniversalTime() - Epoch).TotalSeconds, 3);
        }

        private static void Bind(sqlite3_stmt statement, int index, object value)
        {
            switch (value)
            {
                case null:
                    raw.sqlite3_bind_null(statement, index);
                    break;
                case string text:
                    raw.sqlite3_bind_text(statement, index, text);
                    break;
                case byte[] bytes:
                    raw.sqlite3_bind_blob(statement, index, bytes);
                    break;
                case bool flag:
                    raw.sqlite3_bind_int64(statement, index, flag ? 1 : 0);
                    break;
                case DateTime date:
                    raw.sqlite3_bind_double(statement, index, Seconds(date));
                    break;
                case double _:
                case float _:
                case decimal _:
                    raw.sqlite3_bind_double(statement, index, Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                default:
                    raw.sqlite3_bind_int64(statement, index, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    break;
            }
        }

        // A result row; where a "select *" over several tables repeats a column name, the first table's column is kept.
        private static JObject ReadRow(sqlite3_stmt statement)
        {
            var row = new JObject();
            for (var i = 0; i < raw.sqlite3_column_count(statement); i++)
            {
                var name = raw.sqlite3_column_name(statement, i).utf8_to_string();
                if (row.ContainsKey(name))
                {
                    continue;
                }
                object value;
                switch (raw.sqlite3_column_type(statement, i))
                {
                    case raw.SQLITE_INTEGER:
                        value = raw.sqlite3_column_int64(statement, i);
                        break;
                    case raw.SQLITE_FLOAT:
                        value = raw.sqlite3_column_double(statement, i);
                        break;
                    case raw.SQLITE_TEXT:
                        value = raw.sqlite3_column_text(statement, i).utf8_to_string();
                        break;
                    case raw.SQLITE_BLOB:
                        value = raw.sqlite3_column_blob(statement, i).ToArray();
                        break;
                    default:
                        value = null;
                        break;
                }
                row[name] = FromStore(value, raw.sqlite3_column_decltype(statement, i).utf8_to_string());
            }
            return row;
        }

        private static JToken FromStore(object value, string storeType)
        {
            if (value == null)
            {
                return JValue.CreateNull();
            }
            switch (storeType)
            {
                case "BOOLEAN":
                    return new JValue(Convert.ToInt64(value) != 0);
                case "DATETIME":
                    return value is string ? new JValue(value) : new JValue(Epoch.AddMilliseconds(Math.Round(Convert.ToDouble(value) * 1000)));
                case "JSON":
                    return value is string json ? JsonConvert.DeserializeObject<JToken>(json, MobileServiceClient.WireSettings) : new JValue(value);
                default:
                    return new JValue(value);
            }
        }
    }
}
