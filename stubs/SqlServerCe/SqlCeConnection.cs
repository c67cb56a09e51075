// Stands in for Microsoft SQL Server Compact 4.0 (System.Data.SqlServerCe): connection, engine and errors, kept in an SQLite file.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        internal readonly string FilePath;
        internal SqliteConnection Sqlite;
        internal SqliteTransaction Tx;

        public SqlCeConnection(string connectionString)
        {
            FilePath = DataSource(connectionString);
        }

        public ConnectionState State
        {
            get { return Sqlite == null ? ConnectionState.Closed : Sqlite.State; }
        }

        public void Open()
        {
            if (!File.Exists(FilePath))
                throw SqlCeException.InvalidPath(FilePath);
            Sqlite = Connect(FilePath, SqliteOpenMode.ReadWrite);
            try
            {
                Scalar("SELECT count(*) FROM sqlite_master");
                Scalar("PRAGMA journal_mode = DELETE");    // SQL CE keeps one file: every commit lands in the .sdf itself
                Exec(SqlCeStore.IdentityDdl);
            }
            catch (SqliteException ex) when ((ex.SqliteErrorCode & 0xFF) == 26 || (ex.SqliteErrorCode & 0xFF) == 11)
            {
                Close();
                throw SqlCeException.Corrupted(FilePath, ex);
            }
        }

        public void Close()
        {
            Tx?.Dispose();
            Tx = null;
            Sqlite?.Dispose();
            Sqlite = null;
        }

        public void Dispose()
        {
            Close();
        }

        internal static string DataSource(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object source;
            if (!builder.TryGetValue("Data Source", out source) && !builder.TryGetValue("DataSource", out source))
                throw new ArgumentException("The connection string names no Data Source.", nameof(connectionString));
            return Path.GetFullPath((string)source);
        }

        internal static SqliteConnection Connect(string path, SqliteOpenMode mode)
        {
            var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = mode, Pooling = false }.ToString());
            conn.Open();
            return conn;
        }

        internal SqliteCommand Command(string sql, params object[] args)
        {
            if (Sqlite == null)
                throw new InvalidOperationException("The connection is not open.");
            SqliteCommand cmd = Sqlite.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = Tx;
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, SqlCeStore.ToStorage(args[i]));
            return cmd;
        }

        internal SqliteCommand Command(string sql, SqlCeParameterCollection parameters)
        {
            SqliteCommand cmd = Command(sql);
            foreach (SqlCeParameter p in parameters)
                cmd.Parameters.AddWithValue(p.ParameterName, SqlCeStore.ToStorage(p.Value));
            return cmd;
        }

        internal int Exec(string sql, params object[] args)
        {
            using (SqliteCommand cmd = Command(sql, args))
            {
                return NonQuery(cmd);
            }
        }

        internal int NonQuery(SqliteCommand cmd)
        {
            try
            {
                return cmd.ExecuteNonQuery();
            }
            catch (SqliteException ex) when (ex.SqliteErrorCode == 19 && ex.Message.Contains("UNIQUE constraint failed: "))
            {
                string table = ex.Message.Substring(ex.Message.IndexOf("failed: ") + 8).Split('.')[0];
                object index = Scalar("SELECT name FROM sqlite_master WHERE type = 'index' AND tbl_name = @p0 COLLATE NOCASE AND sql LIKE 'CREATE UNIQUE%' ORDER BY name NOT LIKE 'PK%' LIMIT 1", table);
                throw new SqlCeException("A duplicate value cannot be inserted into a unique index. [ Table name = " + table + ",Constraint name = " + index + " ]", 25016, ex);
            }
        }

        internal object Scalar(string sql, params object[] args)
        {
            using (SqliteCommand cmd = Command(sql, args))
            {
                return cmd.ExecuteScalar();
            }
        }

        internal T Atomic<T>(Func<T> work)
        {
            if (Tx != null)
                return work();
            Tx = Sqlite.BeginTransaction();
            try
            {
                T result = work();
                Tx.Commit();
                return result;
            }
            finally
            {
                Tx.Dispose();
                Tx = null;
            }
        }

        internal List<(string Name, string Type, bool NotNull, string Default)> Columns(string table)
        {
            var columns = new List<(string, string, bool, string)>();
            using (SqliteCommand cmd = Command("PRAGMA table_info(" + SqlCeStore.Quote(table) + ")"))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                    columns.Add((r.GetString(1), r.GetString(2), r.GetInt64(3) != 0, r.IsDBNull(4) ? null : r.GetString(4)));
            }
            if (columns.Count == 0)
                throw new SqlCeException("The specified table does not exist. [ " + SqlCeStore.Name(table) + " ]", 25046);
            return columns;
        }

        internal List<string> IndexColumns(string index)
        {
            var columns = new List<string>();
            using (SqliteCommand cmd = Command("PRAGMA index_info(" + SqlCeStore.Quote(index) + ")"))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                    columns.Add(r.GetString(2));
            }
            if (columns.Count == 0)
                throw new SqlCeException("The specified index does not exist. [ " + index + " ]", 25078);
            return columns;
        }
    }

    public class SqlCeException : DbException
    {
        public SqlCeException(string message, int nativeError, Exception inner = null) : base(message, inner)
        {
            NativeError = nativeError;
        }

        public int NativeError { get; }

        internal static SqlCeException InvalidPath(string path)
        {
            return new SqlCeException("The path is not valid. Check the directory for the database. [ Path = " + path + " ]", 25009);
        }

        internal static SqlCeException Corrupted(string path, Exception inner)
        {
            return new SqlCeException("The database file may be corrupted. Run the repair utility to check the database file. [ Database name = " + path + " ]", 25017, inner);
        }
    }

    public enum RepairOption
    {
        RecoverAllPossibleRows = 2
    }

    public class SqlCeEngine : IDisposable
    {
        readonly string path;
        bool disposed;

        public SqlCeEngine(string connectionString)
        {
            path = SqlCeConnection.DataSource(connectionString);
        }

        public void CreateDatabase()
        {
            Check(false);
            if (File.Exists(path))
                throw new SqlCeException("The database file already exists. [ Db name = " + path + " ]", 25114);
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                throw SqlCeException.InvalidPath(path);
            using (SqliteConnection conn = SqlCeConnection.Connect(path, SqliteOpenMode.ReadWriteCreate))
                Run(conn, SqlCeStore.IdentityDdl);
        }

        public bool Verify()
        {
            Check(true);
            try
            {
                using (SqliteConnection conn = SqlCeConnection.Connect(path, SqliteOpenMode.ReadOnly))
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA integrity_check";
                    return cmd.ExecuteScalar() as string == "ok";
                }
            }
            catch (SqliteException)
            {
                return false;
            }
        }

        /// <summary>
        /// options is ignored: each table is copied row by row until its first read error. SQL
        /// Server Compact uses RepairOption to choose between deleting corrupted rows and
        /// recovering what it can.
        /// </summary>
        public void Repair(string connectionString, RepairOption options)
        {
            Check(true);
            string target = connectionString == null ? path + ".repair" : SqlCeConnection.DataSource(connectionString);
            File.Delete(target);
            using (SqliteConnection source = SqlCeConnection.Connect(path, SqliteOpenMode.ReadOnly))
            using (SqliteConnection dest = SqlCeConnection.Connect(target, SqliteOpenMode.ReadWriteCreate))
            {
                var schema = new List<(string Type, string Name, string Sql)>();
                try
                {
                    using (SqliteCommand cmd = source.CreateCommand())
                    {
                        cmd.CommandText = "SELECT type, name, sql FROM sqlite_master WHERE sql IS NOT NULL AND name NOT LIKE 'sqlite_%' ORDER BY type <> 'table'";
                        using (SqliteDataReader r = cmd.ExecuteReader())
                            while (r.Read())
                                schema.Add((r.GetString(0), r.GetString(1), r.GetString(2)));
                    }
                }
                catch (SqliteException ex)
                {
                    throw SqlCeException.Corrupted(path, ex);
                }
                foreach (var item in schema)
                {
                    if (item.Type == "table")
                    {
                        Run(dest, item.Sql);
                        CopyRows(source, dest, item.Name);
                    }
                    else
                    {
                        try { Run(dest, item.Sql); }
                        catch (SqliteException) { }
                    }
                }
            }
            if (connectionString == null)
                File.Move(target, path, true);
        }

        static void CopyRows(SqliteConnection source, SqliteConnection dest, string table)
        {
            using (SqliteTransaction tx = dest.BeginTransaction())
            {
                try
                {
                    using (SqliteCommand read = source.CreateCommand())
                    {
                        read.CommandText = "SELECT * FROM " + SqlCeStore.Quote(table);
                        using (SqliteDataReader r = read.ExecuteReader())
                        using (SqliteCommand write = dest.CreateCommand())
                        {
                            write.Transaction = tx;
                            var names = new List<string>();
                            for (int i = 0; i < r.FieldCount; i++)
                            {
                                names.Add("@p" + i);
                                write.Parameters.Add(new SqliteParameter("@p" + i, null));
                            }
                            write.CommandText = "INSERT INTO " + SqlCeStore.Quote(table) + " VALUES (" + string.Join(", ", names) + ")";
                            while (r.Read())
                            {
                                for (int i = 0; i < r.FieldCount; i++)
                                    write.Parameters[i].Value = r.GetValue(i);
                                write.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (SqliteException)
                {
                }
                tx.Commit();
            }
        }

        public void Compact(string connectionString)
        {
            Check(true);
            using (SqliteConnection conn = SqlCeConnection.Connect(path, SqliteOpenMode.ReadWrite))
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = connectionString == null ? "VACUUM" : "VACUUM INTO @target";
                if (connectionString != null)
                    cmd.Parameters.AddWithValue("@target", SqlCeConnection.DataSource(connectionString));
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            disposed = true;
        }

        void Check(bool mustExist)
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(SqlCeEngine));
            if (mustExist && !File.Exists(path))
                throw SqlCeException.InvalidPath(path);
        }

        static void Run(SqliteConnection conn, string sql)
        {
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
