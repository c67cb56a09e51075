// Stands in for ErikEJ.SqlCe (SqlCeBulkCopy, the bulk insert library for SQL Server Compact), writing through the SQLite-backed connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace ErikEJ.SqlCe
{
    public class SqlCeRowsCopiedEventArgs : EventArgs
    {
        public SqlCeRowsCopiedEventArgs(long rowsCopied)
        {
            RowsCopied = rowsCopied;
        }

        public long RowsCopied { get; }
    }

    public class SqlCeBulkCopy : IDisposable
    {
        SqlCeConnection connection;

        public SqlCeBulkCopy(SqlCeConnection connection)
        {
            this.connection = connection;
        }

        public string DestinationTableName { get; set; }

        public int NotifyAfter { get; set; }

        public event EventHandler<SqlCeRowsCopiedEventArgs> RowsCopied;

        public void WriteToServer(IEnumerable collection)
        {
            // Identity columns are always left for the database to fill, since there is no option
            // to keep them; ErikEJ's SqlCeBulkCopy copies source identity values when given the
            // KeepIdentity option.
            var columns = connection.Columns(DestinationTableName)
                .Where(c => c.Type.IndexOf("IDENTITY", StringComparison.OrdinalIgnoreCase) < 0).Select(c => (c.Name, c.Default)).ToList();
            var plans = new Dictionary<Type, (PropertyInfo[] Properties, SqliteCommand Insert)>();
            try
            {
                connection.Atomic(() =>
                {
                    long copied = 0;
                    foreach (object item in collection)
                    {
                        (PropertyInfo[] Properties, SqliteCommand Insert) plan;
                        if (!plans.TryGetValue(item.GetType(), out plan))
                            plans[item.GetType()] = plan = Plan(item.GetType(), columns);
                        for (int i = 0; i < plan.Properties.Length; i++)
                            plan.Insert.Parameters[i].Value = SqlCeStore.ToStorage(plan.Properties[i].GetValue(item));
                        connection.NonQuery(plan.Insert);
                        copied++;
                        // A notice counts one row less than copied, as TTDatabase's callers add back ("NotifyAfter went off one time less").
                        if (NotifyAfter > 0 && copied % NotifyAfter == 0)
                            RowsCopied?.Invoke(this, new SqlCeRowsCopiedEventArgs(copied - 1));
                    }
                    return copied;
                });
            }
            finally
            {
                foreach (var plan in plans.Values)
                    plan.Insert.Dispose();
            }
        }

        (PropertyInfo[], SqliteCommand) Plan(Type type, IEnumerable<(string Name, string Default)> columns)
        {
            PropertyInfo[] all = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
            var properties = new List<PropertyInfo>();
            var names = new List<string>();
            var values = new List<string>();
            foreach (var column in columns)
            {
                PropertyInfo property = all.FirstOrDefault(p => p.Name.Equals(column.Name, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                    continue;
                string parameter = "@p" + properties.Count;
                properties.Add(property);
                names.Add(SqlCeStore.Quote(column.Name));
                values.Add(column.Default == null ? parameter : "coalesce(" + parameter + ", " + column.Default + ")");
            }
            string target = "INSERT INTO " + SqlCeStore.Quote(DestinationTableName);
            SqliteCommand insert = connection.Command(names.Count == 0 ? target + " DEFAULT VALUES"
                : target + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", values) + ")");
            for (int i = 0; i < names.Count; i++)
                insert.Parameters.Add(new SqliteParameter("@p" + i, DBNull.Value));
            return (properties.ToArray(), insert);
        }

        public void Dispose()
        {
            RowsCopied = null;
            connection = null;
        }
    }
}
