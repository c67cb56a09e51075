// Stands in for Microsoft SQL Server Compact 4.0 (System.Data.SqlServerCe): SQL CE types and dialect carried onto SQLite.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeStore
    {
        /// <summary>
        /// Dates are stored as text with seven fractional digits, so they keep 100 ns precision,
        /// unlike SQL Server Compact datetime, which rounds to about 1/300 second.
        /// </summary>
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";
        internal const string IdentityTable = "__SqlCeIdentity";
        internal const string IdentityDdl = "CREATE TABLE IF NOT EXISTS " + IdentityTable + " (TableName TEXT PRIMARY KEY COLLATE NOCASE, Seed INTEGER NOT NULL)";
        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static string Name(string name)
        {
            return name.Trim().Trim('[', ']', '"');
        }

        internal static string Quote(string name)
        {
            return "\"" + Name(name).Replace("\"", "\"\"") + "\"";
        }

        internal static string BaseType(string declared)
        {
            string t = (declared ?? "").Trim().ToLowerInvariant();
            int end = t.IndexOfAny(new[] { '(', ' ' });
            return end < 0 ? t : t.Substring(0, end);
        }

        internal static object ToStorage(object value)
        {
            if (value == null || value is DBNull || (value is INullable n && n.IsNull))
                return DBNull.Value;
            switch (value)
            {
                case SqlBinary b: return b.Value;
                case Enum e: return Convert.ToInt64(e, Inv);
                case bool b: return b ? 1L : 0L;
                case DateTime d: return d.ToString(DateFormat, Inv);
                case Guid g: return g.ToString();
                case float f: return (double)f;
                case char c: return c.ToString();
                case IConvertible _: case byte[] _: return value;
            }
            MethodInfo cast = value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m =>
                (m.Name == "op_Explicit" || m.Name == "op_Implicit") && m.ReturnType.IsPrimitive && m.GetParameters()[0].ParameterType == value.GetType());
            return cast == null ? value : ToStorage(cast.Invoke(null, new[] { value }));
        }

        internal static object ToClr(object raw, string declared)
        {
            if (raw == null || raw is DBNull)
                return DBNull.Value;
            switch (BaseType(declared))
            {
                case "bit": return Convert.ToBoolean(raw, Inv);
                case "tinyint": return Convert.ToByte(raw, Inv);
                case "smallint": return Convert.ToInt16(raw, Inv);
                case "int": case "integer": return Convert.ToInt32(raw, Inv);
                case "bigint": return Convert.ToInt64(raw, Inv);
                case "real": return Convert.ToSingle(raw, Inv);
                case "float": return Convert.ToDouble(raw, Inv);
                case "money": case "numeric": case "decimal": return Convert.ToDecimal(raw, Inv);
                case "datetime": return raw is string s ? DateTime.Parse(s, Inv) : Convert.ToDateTime(raw, Inv);
                case "nvarchar": case "nchar": case "ntext": return Convert.ToString(raw, Inv);
                case "image": case "varbinary": case "binary": case "rowversion":
                    return raw as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(raw, Inv));
                case "uniqueidentifier": return raw is byte[] g ? new Guid(g) : Guid.Parse(Convert.ToString(raw, Inv));
                default: return raw;
            }
        }

        internal static bool SameKey(object a, object b)
        {
            return Equals(Comparable(a), Comparable(b));
        }

        static object Comparable(object value)
        {
            value = ToStorage(value);
            return value is IConvertible && !(value is string) ? Convert.ToDecimal(value, Inv) : value;
        }

        internal static List<string> SplitTopLevel(string list)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < list.Length; i++)
            {
                char c = list[i];
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    parts.Add(list.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(list.Substring(start));
            return parts.Where(p => p.Trim().Length > 0).ToList();
        }

        internal static int Execute(SqlCeConnection conn, string sql, SqlCeParameterCollection parameters)
        {
            sql = sql.Trim().TrimEnd(';').Trim();
            Match m;
            if ((m = Regex.Match(sql, @"^CREATE\s+TABLE\s+([^\s(]+)\s*\((.*)\)$", I)).Success)
                return CreateTable(conn, m.Groups[1].Value, m.Groups[2].Value);
            if ((m = Regex.Match(sql, @"^ALTER\s+TABLE\s+(\S+)\s+ADD\s+CONSTRAINT\s+(\S+)\s+(?:PRIMARY\s+KEY|UNIQUE)\s*(?:NONCLUSTERED|CLUSTERED)?\s*\((.*)\)$", I)).Success)
                return conn.Exec(UniqueIndex(m.Groups[2].Value, m.Groups[1].Value, m.Groups[3].Value));
            if ((m = Regex.Match(sql, @"^ALTER\s+TABLE\s+(\S+)\s+ALTER\s+COLUMN\s+(.*)$", I)).Success)
                return AlterColumn(conn, m.Groups[1].Value, m.Groups[2].Value);
            if ((m = Regex.Match(sql, @"^ALTER\s+TABLE\s+(\S+)\s+ADD\s+(.*)$", I)).Success)
            {
                string table = m.Groups[1].Value;
                var adds = SplitTopLevel(m.Groups[2].Value).Select(d => "ALTER TABLE " + Quote(table) + " ADD COLUMN " + Column(d, true).Sql).ToList();
                return conn.Atomic(() => adds.Sum(a => conn.Exec(a)));
            }
            if ((m = Regex.Match(sql, @"^DROP\s+TABLE\s+(\S+)$", I)).Success)
            {
                string table = m.Groups[1].Value;
                return conn.Atomic(() => conn.Exec("DROP TABLE " + Quote(table)) + conn.Exec("DELETE FROM " + IdentityTable + " WHERE TableName = @p0", Name(table)));
            }
            if ((m = Regex.Match(sql, @"^CREATE\s+(UNIQUE\s+)?(?:NONCLUSTERED\s+|CLUSTERED\s+)?INDEX\s+(\S+)\s+ON\s+([^\s(]+)\s*\((.*)\)$", I)).Success)
                return conn.Exec("CREATE " + m.Groups[1].Value + "INDEX " + Quote(m.Groups[2].Value) + " ON " + Quote(m.Groups[3].Value) + " (" + m.Groups[4].Value + ")");
            using (var cmd = conn.Command(Translate(sql), parameters))
            {
                return conn.NonQuery(cmd);
            }
        }

        internal static SqlCeDataReader Query(SqlCeConnection conn, string sql, SqlCeParameterCollection parameters)
        {
            Match m = Regex.Match(sql, @"^\s*SELECT\s+(.*?)\s+FROM\s+INFORMATION_SCHEMA\.INDEXES\b", I);
            if (m.Success)
                return IndexInfo(conn, m.Groups[1].Value);
            return new SqlCeDataReader(conn.Command(Translate(sql), parameters), false);
        }

        static string Translate(string sql)
        {
            // Only a TOP right after the opening SELECT (or SELECT DISTINCT) becomes LIMIT. TOP
            // inside a subquery, or with PERCENT or WITH TIES, passes through unchanged, which
            // SQLite does not accept, unlike SQL Server Compact.
            Match m = Regex.Match(sql, @"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?\s+(.*?)\s*;?\s*$", I);
            return m.Success ? m.Groups[1].Value + m.Groups[3].Value + " LIMIT " + m.Groups[2].Value : sql;
        }

        /// <summary>
        /// Only three columns of INFORMATION_SCHEMA.INDEXES exist here, unlike SQL Server Compact,
        /// which also offers columns such as COLUMN_NAME, PRIMARY_KEY and UNIQUE. Naming any other
        /// column raises error 25503. Each index yields one row, and its CARDINALITY is the row
        /// count of its table.
        /// </summary>
        static SqlCeDataReader IndexInfo(SqlCeConnection conn, string selectList)
        {
            string[] all = { "TABLE_NAME", "INDEX_NAME", "CARDINALITY" };
            string[] types = { "nvarchar", "nvarchar", "bigint" };
            int[] picked = selectList.Trim() == "*"
                ? new[] { 0, 1, 2 }
                : selectList.Split(',').Select(s => Array.FindIndex(all, a => a.Equals(s.Trim(), StringComparison.OrdinalIgnoreCase))).ToArray();
            if (picked.Contains(-1))
                throw new SqlCeException("The column name is not valid. [ " + selectList.Trim() + " ]", 25503);
            var counts = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            var rows = new List<object[]>();
            var indexes = new SqlCeDataReader(conn.Command("SELECT tbl_name, name FROM sqlite_master WHERE type = 'index' AND name NOT LIKE 'sqlite_autoindex%' ORDER BY tbl_name, name"), false);
            foreach (object[] ix in indexes.Rows)
            {
                string table = (string)ix[0];
                if (!counts.TryGetValue(table, out long count))
                    counts[table] = count = Convert.ToInt64(conn.Scalar("SELECT count(*) FROM " + Quote(table)));
                object[] full = { table, ix[1], count };
                rows.Add(picked.Select(i => full[i]).ToArray());
            }
            return new SqlCeDataReader(picked.Select(i => all[i]).ToArray(), picked.Select(i => types[i]).ToArray(), rows);
        }

        static string UniqueIndex(string name, string table, string columns)
        {
            return "CREATE UNIQUE INDEX " + Quote(name) + " ON " + Quote(table) + " (" + columns + ")";
        }

        static int CreateTable(SqlCeConnection conn, string table, string body)
        {
            var columns = new List<string>();
            var after = new List<string>();
            foreach (string def in SplitTopLevel(body))
            {
                Match key = Regex.Match(def, @"^\s*(?:CONSTRAINT\s+(\S+)\s+)?(?:PRIMARY\s+KEY|UNIQUE)\s*(?:NONCLUSTERED|CLUSTERED)?\s*\((.*)\)\s*$", I);
                if (key.Success)
                {
                    after.Add(UniqueIndex(key.Groups[1].Success ? key.Groups[1].Value : "PK_" + Name(table), table, key.Groups[2].Value));
                    continue;
                }
                ColumnSpec column = Column(def, false);
                columns.Add(column.Sql);
                if (column.Identity)
                    after.Add(IdentityTrigger(table, column.Name));
                if (column.PrimaryKey)
                    after.Add(UniqueIndex("PK_" + Name(table), table, Quote(column.Name)));
            }
            return conn.Atomic(() =>
            {
                conn.Exec("CREATE TABLE " + Quote(table) + " (" + string.Join(", ", columns) + ")");
                foreach (string ddl in after)
                    conn.Exec(ddl);
                return 0;
            });
        }

        static string IdentityTrigger(string table, string column)
        {
            string t = Quote(table), c = Quote(column), key = "'" + Name(table).Replace("'", "''") + "'";
            string seed = " WHERE TableName = " + key + ";";
            return "CREATE TRIGGER " + Quote("__identity_" + Name(table)) + " AFTER INSERT ON " + t + " WHEN NEW." + c + " IS NULL BEGIN"
                + " INSERT OR IGNORE INTO " + IdentityTable + " (TableName, Seed) VALUES (" + key + ", 1);"
                + " UPDATE " + IdentityTable + " SET Seed = max(Seed, coalesce((SELECT max(" + c + ") FROM " + t + "), 0) + 1)" + seed
                + " UPDATE " + t + " SET " + c + " = (SELECT Seed FROM " + IdentityTable + seed.TrimEnd(';') + ") WHERE rowid = NEW.rowid;"
                + " UPDATE " + IdentityTable + " SET Seed = Seed + 1" + seed + " END";
        }

        static int AlterColumn(SqlCeConnection conn, string table, string definition)
        {
            ColumnSpec spec = Column(definition, false);
            var columns = conn.Columns(table);
            if (!columns.Any(c => c.Name.Equals(spec.Name, StringComparison.OrdinalIgnoreCase)))
                throw new SqlCeException("The column name is not valid. [ Node name (if any) = ,Column name = " + spec.Name + " ]", 25503);
            bool newDefault = Regex.IsMatch(definition, @"\bDEFAULT\b", I);
            var defs = columns.Select(c => c.Name.Equals(spec.Name, StringComparison.OrdinalIgnoreCase)
                ? spec.Sql + (c.Default != null && !newDefault ? " DEFAULT " + c.Default : "")
                : Quote(c.Name) + " " + c.Type + (c.NotNull ? " NOT NULL" : "") + (c.Default != null ? " DEFAULT " + c.Default : ""));
            string names = string.Join(", ", columns.Select(c => Quote(c.Name)));
            string temp = Quote("__rebuild_" + Name(table));
            return conn.Atomic(() =>
            {
                var indexes = new SqlCeDataReader(conn.Command("SELECT sql FROM sqlite_master WHERE type IN ('index', 'trigger') AND tbl_name = @p0 COLLATE NOCASE AND sql IS NOT NULL", Name(table)), false).Rows;
                conn.Exec("CREATE TABLE " + temp + " (" + string.Join(", ", defs) + ")");
                conn.Exec("INSERT INTO " + temp + " (rowid, " + names + ") SELECT rowid, " + names + " FROM " + Quote(table));
                conn.Exec("DROP TABLE " + Quote(table));
                conn.Exec("ALTER TABLE " + temp + " RENAME TO " + Quote(table));
                foreach (object[] index in indexes)
                    conn.Exec((string)index[0]);
                return 0;
            });
        }

        internal struct ColumnSpec
        {
            public string Name;
            public string Sql;
            public bool Identity;
            public bool PrimaryKey;
        }

        static ColumnSpec Column(string definition, bool adding)
        {
            Match m = Regex.Match(definition, @"^\s*(\[[^\]]+\]|""[^""]+""|\w+)\s+(\w+(?:\s*\([^)]*\))?)(.*)$", I);
            if (!m.Success)
                throw new SqlCeException("There was an error parsing the query. [ Token in error = " + definition.Trim() + " ]", 25501);
            string type = m.Groups[2].Value, rest = m.Groups[3].Value;
            var spec = new ColumnSpec
            {
                Name = Name(m.Groups[1].Value),
                Identity = Regex.IsMatch(rest, @"\bIDENTITY\b", I),
                PrimaryKey = Regex.IsMatch(rest, @"\bPRIMARY\s+KEY\b", I)
            };
            // IDENTITY seed and increment arguments are dropped, unlike SQL Server Compact, which
            // starts at the seed and steps by the increment. The trigger from IdentityTrigger
            // hands out the larger of the stored seed and the column maximum plus 1, stepping by
            // 1. So IDENTITY(100, 5) on an empty table yields 1, 2, 3.
            rest = Regex.Replace(rest, @"\bIDENTITY\b\s*(\(\s*\d+\s*,\s*\d+\s*\))?|\bPRIMARY\s+KEY\b" + (spec.Identity ? @"|\bNOT\s+NULL\b" : ""), "", I);
            rest = Regex.Replace(rest, @"\bDEFAULT\s*(\((?:[^()]|\([^()]*\))*\)|'(?:[^']|'')*'|[^\s,]+)", d => "DEFAULT " + Default(d.Groups[1].Value, type, adding), I);
            spec.Sql = Quote(spec.Name) + " " + type + (spec.Identity ? " IDENTITY" : "") + rest;
            return spec;
        }

        static string Default(string value, string type, bool adding)
        {
            value = value.Trim();
            while (value.StartsWith("(") && value.EndsWith(")"))
                value = value.Substring(1, value.Length - 2).Trim();
            // For ADD COLUMN, a GETDATE() default is frozen to the time the statement runs,
            // because SQLite rejects non-constant defaults there. Later inserts therefore get that
            // fixed time, unlike SQL Server Compact, which evaluates GETDATE() for each insert.
            if (Regex.IsMatch(value, @"^GETDATE\s*\(\s*\)$", I))
                return adding ? "'" + DateTime.Now.ToString(DateFormat, Inv) + "'" : "(strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime') || '0000')";
            if (BaseType(type) == "datetime" && value.StartsWith("'"))
                return "'" + DateTime.Parse(value.Trim('\''), Inv).ToString(DateFormat, Inv) + "'";
            return value;
        }
    }
}
