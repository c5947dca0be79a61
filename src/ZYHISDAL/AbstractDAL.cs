/*
 * Base class for the data-access classes. Query, Execute and Scalar pass SQL with @p0, @p1 …
 * placeholders and an argument array to the ITransfer given at construction. Models map to rows by
 * property name through ColumnName, and IsXxx booleans fall back to FLAG_XXX columns. Insert and
 * Update gather their values through Values, which keeps only properties whose column exists in
 * the table and leaves out an INTEGER primary key that is not yet set. The table's columns are
 * read from SQLite's table_info once per connection and table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL
{
    /// <summary>
    /// DAL 基类：在 transfer 上执行 SQL；模型按属性名映射到大写下划线列名（PatId → PAT_ID）
    /// </summary>
    public abstract class AbstractDAL
    {
        /// <summary>
        /// Static column cache shared by all DAL instances: upper-cased names per connection and
        /// table, plus a "*NAME" entry for an INTEGER first primary-key column. It is guarded by
        /// locking on itself.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> columns = new Dictionary<string, HashSet<string>>();
        protected ITransfer transfer;

        protected AbstractDAL(ITransfer transfer)
        {
            this.transfer = transfer;
        }

        /// <summary>
        /// 调用方给的操作上下文
        /// </summary>
        public HISDataObj HisDataObj { get; set; }

        protected DataSet Query(string sql, params object[] args)
        {
            return transfer.ExecuteDataSet(sql, args);
        }

        protected int Execute(string sql, params object[] args)
        {
            return transfer.ExecuteNonQuery(sql, args);
        }

        protected object Scalar(string sql, params object[] args)
        {
            return transfer.ExecuteScalar(sql, args);
        }

        /// <summary>
        /// 把模型写入表中同名的列，extra 为另给的 列名、值 对；返回新行的 rowid
        /// </summary>
        protected decimal Insert(string table, object model, params object[] extra)
        {
            // Placeholders follow the dictionary's key order and the arguments follow its value
            // order, which enumerate alike. For example, {PAT_ID: 9, NAME: "x"} gives
            // (PAT_ID,NAME) VALUES (@p0,@p1) with arguments [9, "x"].
            Dictionary<string, object> values = Values(table, model, extra);
            string sql = "INSERT INTO " + table + " (" + string.Join(",", values.Keys) + ") VALUES ("
                + string.Join(",", values.Keys.Select((k, i) => "@p" + i)) + ")";
            Execute(sql, values.Values.ToArray());
            // SQLite's last_insert_rowid() is per connection, so it must run on the same transfer
            // right after the insert.
            return Convert.ToDecimal(Scalar("SELECT last_insert_rowid()"));
        }

        /// <summary>
        /// 按主键列更新模型中同名的列
        /// </summary>
        protected bool Update(string table, object model, string keyColumn, params object[] extra)
        {
            Dictionary<string, object> values = Values(table, model, extra);
            // keyColumn must be among the collected values or this indexer throws. Values drops an
            // INTEGER primary key that is null or at most 0, so the model's key must be positive.
            object key = values[keyColumn];
            values.Remove(keyColumn);
            List<object> args = values.Values.ToList();
            args.Add(key);
            // The key is bound last. For {A, B, KEY} this gives SET A=@p0,B=@p1 WHERE KEY=@p2,
            // because values.Count is 2 once the key is removed. The method returns false when no
            // row matches.
            string sql = "UPDATE " + table + " SET " + string.Join(",", values.Keys.Select((k, i) => k + "=@p" + i))
                + " WHERE " + keyColumn + "=@p" + values.Count;
            return Execute(sql, args.ToArray()) > 0;
        }

        /// <summary>
        /// A property without a column, or whose value is NULL, keeps its default. Nullable types
        /// are unwrapped, a boolean is true for any non-zero integer, and other values go through
        /// Convert.ChangeType, so a SQLite integer can fill a decimal property.
        /// </summary>
        protected static T ToModel<T>(DataRow row) where T : new()
        {
            T model = new T();
            foreach (PropertyInfo p in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                string column = ColumnName(p.Name);
                if (!row.Table.Columns.Contains(column))
                {
                    column = FlagColumn(column);
                }
                if (row.Table.Columns.Contains(column) && row[column] != DBNull.Value)
                {
                    Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    object value = row[column];
                    p.SetValue(model, type == typeof(bool) ? Convert.ToInt64(value) != 0 : Convert.ChangeType(value, type));
                }
            }
            return model;
        }

        public static IList<T> ToList<T>(DataSet ds) where T : new()
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(ToModel<T>).ToList();
        }

        /// <summary>
        /// 第一行的模型，没有行时为 null
        /// </summary>
        protected static T First<T>(DataSet ds) where T : class, new()
        {
            return ds.Tables[0].Rows.Count == 0 ? null : ToModel<T>(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// 布尔属性 IsXxx 存于 FLAG_XXX 列（IS_INVALID → FLAG_INVALID），其他列名不变
        /// </summary>
        public static string FlagColumn(string column)
        {
            return column.StartsWith("IS_") ? "FLAG_" + column.Substring(3) : column;
        }

        /// <summary>
        /// 逗号分隔的 ID 串（可带单引号）转为 SQL 的 IN 列表，每项按数值解析
        /// </summary>
        protected static string IdList(string ids)
        {
            // Each item is trimmed of spaces and single quotes and parsed as decimal, so a
            // non-numeric item throws FormatException instead of reaching the SQL. Empty items
            // drop out, so "'3', 12,,7" gives "3,12,7".
            return string.Join(",", ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => decimal.Parse(s.Trim().Trim('\'')).ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// PatId → PAT_ID，IDCardNo → ID_CARD_NO
        /// </summary>
        public static string ColumnName(string property)
        {
            // The first pass splits a lower-case letter or digit from a following capital. The
            // second pass splits an acronym from the next word: IDCardNo → IDCard_No → ID_Card_No
            // → ID_CARD_NO.
            return Regex.Replace(Regex.Replace(property, "([a-z0-9])([A-Z])", "$1_$2"), "([A-Z])([A-Z][a-z])", "$1_$2").ToUpperInvariant();
        }

        private Dictionary<string, object> Values(string table, object model, object[] extra)
        {
            HashSet<string> tableColumns = Columns(table);
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (PropertyInfo p in model.GetType().GetProperties())
            {
                string column = ColumnName(p.Name);
                if (!tableColumns.Contains(column))
                {
                    column = FlagColumn(column);
                }
                object value = p.GetValue(model);
                //自增主键为空或不大于 0 时由库生成
                bool newKey = tableColumns.Contains("*" + column) && (value == null || (!(value is string) && Convert.ToDecimal(value) <= 0));
                if (tableColumns.Contains(column) && !newKey)
                {
                    values[column] = value;
                }
            }
            // extra is read as name/value pairs. These bypass the column check and override
            // same-named properties, and an unpaired last element is ignored.
            for (int i = 0; i + 1 < extra.Length; i += 2)
            {
                values[(string)extra[i]] = extra[i + 1];
            }
            return values;
        }

        private HashSet<string> Columns(string table)
        {
            // The connection string is part of the key, so same-named tables in different
            // databases keep separate column sets.
            string key = Transfer.ConnectionString + "|" + table;
            lock (columns)
            {
                HashSet<string> set;
                if (!columns.TryGetValue(key, out set))
                {
                    set = new HashSet<string>();
                    foreach (DataRow r in Query("PRAGMA table_info(" + table + ")").Tables[0].Rows)
                    {
                        set.Add(r["name"].ToString().ToUpperInvariant());
                        // table_info reports pk as the column's 1-based position in the primary
                        // key, and 0 for other columns.
                        if (Convert.ToInt32(r["pk"]) == 1 && r["type"].ToString().ToUpperInvariant() == "INTEGER")
                        {
                            set.Add("*" + r["name"].ToString().ToUpperInvariant());
                        }
                    }
                    columns[key] = set;
                }
                return set;
            }
        }
    }
}
