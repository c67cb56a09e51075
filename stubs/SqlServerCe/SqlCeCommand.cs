// Stands in for Microsoft SQL Server Compact 4.0 (System.Data.SqlServerCe): commands, TableDirect index ranges and parameters over SQLite.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Flags]
    public enum ResultSetOptions
    {
        Updatable = 1,
        Scrollable = 2
    }

    [Flags]
    public enum DbRangeOptions
    {
        Default = 0,
        InclusiveStart = 0,
        ExclusiveEnd = 2,
        Match = 4
    }

    public enum DbSeekOptions
    {
        LastEqual = 2
    }

    public class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public class SqlCeParameterCollection : List<SqlCeParameter>
    {
        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlCeParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }
    }

    public class SqlCeCommand : IDisposable
    {
        DbRangeOptions rangeOptions;
        object[] rangeStart;
        object[] rangeEnd;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public SqlCeConnection Connection { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public string IndexName { get; set; }

        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        public void SetRange(DbRangeOptions dbRangeOptions, object[] startData, object[] endData)
        {
            rangeOptions = dbRangeOptions;
            rangeStart = startData;
            rangeEnd = endData;
        }

        public SqlCeDataReader ExecuteReader()
        {
            if (CommandType == CommandType.TableDirect)
                return new SqlCeDataReader(TableCommand(IndexColumns()), true);
            return SqlCeStore.Query(Connection, CommandText, Parameters);
        }

        /// <summary>
        /// options is ignored, and CommandText is always read as a table name; in SQL Server
        /// Compact, a result set opened without Updatable cannot be updated.
        /// </summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            List<string> keys = IndexColumns();
            return new SqlCeResultSet(Connection, CommandText, TableCommand(keys), keys);
        }

        public int ExecuteNonQuery()
        {
            return SqlCeStore.Execute(Connection, CommandText, Parameters);
        }

        public void Dispose()
        {
            Parameters.Clear();
            Connection = null;
        }

        List<string> IndexColumns()
        {
            return string.IsNullOrEmpty(IndexName) ? new List<string>() : Connection.IndexColumns(IndexName);
        }

        SqliteCommand TableCommand(List<string> keys)
        {
            var args = new List<object>();
            var where = new List<string>();
            if (keys.Count > 0)
            {
                if ((rangeOptions & DbRangeOptions.Match) != 0)
                {
                    if (rangeStart != null)
                        where.Add(Bound(keys, rangeStart, "=", args));
                }
                else
                {
                    if (rangeStart != null)
                        where.Add(Bound(keys, rangeStart, ">=", args));
                    if (rangeEnd != null)
                        where.Add(Bound(keys, rangeEnd, (rangeOptions & DbRangeOptions.ExclusiveEnd) != 0 ? "<" : "<=", args));
                }
            }
            string sql = "SELECT rowid, * FROM " + SqlCeStore.Quote(CommandText)
                + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "")
                + " ORDER BY " + string.Join(", ", keys.Select(SqlCeStore.Quote).Concat(new[] { "rowid" }));
            return Connection.Command(sql, args.ToArray());
        }

        static string Bound(List<string> keys, object[] values, string op, List<object> args)
        {
            int n = Math.Min(values.Length, keys.Count);
            string parameters = string.Join(", ", Enumerable.Range(args.Count, n).Select(i => "@p" + i));
            args.AddRange(values.Take(n));
            return "(" + string.Join(", ", keys.Take(n).Select(SqlCeStore.Quote)) + ") " + op + " (" + parameters + ")";
        }
    }
}
