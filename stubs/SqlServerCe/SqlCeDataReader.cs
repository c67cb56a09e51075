// Stands in for Microsoft SQL Server Compact 4.0 (System.Data.SqlServerCe): readers and updatable result sets, rows held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader : IDisposable
    {
        internal readonly string[] Names;
        internal readonly string[] Types;
        internal readonly List<object[]> Rows = new List<object[]>();
        internal readonly List<long> RowIds = new List<long>();
        internal int Position = -1;
        Dictionary<string, int> ordinals;

        /// <summary>
        /// Runs the query and copies every row into memory before the first Read, unlike SQL Server
        /// Compact, whose reader fetches rows from the engine as it advances. When withRowId is
        /// set, column 0 is taken as the SQLite rowid, kept in RowIds and hidden from Names.
        /// </summary>
        internal SqlCeDataReader(SqliteCommand command, bool withRowId)
        {
            int skip = withRowId ? 1 : 0;
            using (command)
            using (SqliteDataReader r = command.ExecuteReader())
            {
                Names = new string[r.FieldCount - skip];
                Types = new string[Names.Length];
                for (int i = 0; i < Names.Length; i++)
                {
                    Names[i] = r.GetName(i + skip);
                    Types[i] = r.GetDataTypeName(i + skip);
                }
                while (r.Read())
                {
                    var row = new object[Names.Length];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = SqlCeStore.ToClr(r.GetValue(i + skip), Types[i]);
                    Rows.Add(row);
                    if (withRowId)
                        RowIds.Add(r.GetInt64(0));
                }
            }
        }

        internal SqlCeDataReader(string[] names, string[] types, List<object[]> rows)
        {
            Names = names;
            Types = types;
            Rows = rows;
        }

        public int FieldCount
        {
            get { return Names.Length; }
        }

        public bool HasRows
        {
            get { return Rows.Count > 0; }
        }

        public object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public virtual bool Read()
        {
            if (Position < Rows.Count)
                Position++;
            return Position < Rows.Count;
        }

        public int GetOrdinal(string name)
        {
            if (ordinals == null)
            {
                ordinals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (int i = Names.Length - 1; i >= 0; i--)
                    ordinals[Names[i]] = i;
            }
            int ordinal;
            if (!ordinals.TryGetValue(name, out ordinal))
                throw new IndexOutOfRangeException(name);
            return ordinal;
        }

        public object GetValue(int ordinal)
        {
            return CurrentRow()[ordinal];
        }

        public void Close()
        {
            Rows.Clear();
            RowIds.Clear();
            Position = -1;
        }

        public void Dispose()
        {
            Close();
        }

        internal object[] CurrentRow()
        {
            if (Position < 0 || Position >= Rows.Count || Rows[Position] == null)
                throw new InvalidOperationException("No data exists for the row/column.");
            return Rows[Position];
        }
    }

    public class SqlCeResultSet : SqlCeDataReader
    {
        readonly SqlCeConnection connection;
        readonly string table;
        readonly int[] keyOrdinals;
        readonly Dictionary<int, object> pending = new Dictionary<int, object>();

        internal SqlCeResultSet(SqlCeConnection connection, string table, SqliteCommand command, List<string> keys) : base(command, true)
        {
            this.connection = connection;
            this.table = table;
            keyOrdinals = keys.Select(GetOrdinal).ToArray();
        }

        public override bool Read()
        {
            pending.Clear();
            return base.Read();
        }

        /// <summary>
        /// The seek option is ignored in this stub, unlike SQL Server Compact, which honours
        /// FirstEqual, LastEqual, AfterEqual and the like on the command's index. Here only an
        /// exact match on the leading key values counts, and the scan runs from the last buffered
        /// row, so among duplicates the last one wins.
        /// </summary>
        public bool Seek(DbSeekOptions dbSeekOptions, params object[] index)
        {
            int n = Math.Min(index.Length, keyOrdinals.Length);
            for (int i = Rows.Count - 1; i >= 0; i--)
            {
                object[] row = Rows[i];
                if (row != null && Enumerable.Range(0, n).All(k => SqlCeStore.SameKey(row[keyOrdinals[k]], index[k])))
                {
                    pending.Clear();
                    Position = i - 1;
                    return true;
                }
            }
            return false;
        }

        public void SetValue(int ordinal, object value)
        {
            CurrentRow();
            if (ordinal < 0 || ordinal >= FieldCount)
                throw new IndexOutOfRangeException(ordinal.ToString());
            pending[ordinal] = value;
        }

        public void SetBoolean(int ordinal, bool value)
        {
            SetValue(ordinal, value);
        }

        public void SetByte(int ordinal, byte value)
        {
            SetValue(ordinal, value);
        }

        public void SetInt16(int ordinal, short value)
        {
            SetValue(ordinal, value);
        }

        public void SetInt32(int ordinal, int value)
        {
            SetValue(ordinal, value);
        }

        public void SetInt64(int ordinal, long value)
        {
            SetValue(ordinal, value);
        }

        public void SetFloat(int ordinal, float value)
        {
            SetValue(ordinal, value);
        }

        public void SetDouble(int ordinal, double value)
        {
            SetValue(ordinal, value);
        }

        public void SetString(int ordinal, string value)
        {
            SetValue(ordinal, value);
        }

        public void SetDateTime(int ordinal, DateTime value)
        {
            SetValue(ordinal, value);
        }

        public void SetBytes(int ordinal, long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            if (buffer == null)
            {
                SetValue(ordinal, null);
                return;
            }
            object current;
            byte[] old = (pending.TryGetValue(ordinal, out current) ? current : CurrentRow()[ordinal]) as byte[] ?? new byte[0];
            var data = new byte[fieldOffset + length];
            Array.Copy(old, data, Math.Min(old.Length, fieldOffset));
            Array.Copy(buffer, bufferOffset, data, fieldOffset, length);
            SetValue(ordinal, data);
        }

        public void Update()
        {
            object[] row = CurrentRow();
            if (pending.Count == 0)
                return;
            int[] changed = pending.Keys.ToArray();
            object[] args = changed.Select(o => pending[o]).Concat(new object[] { RowIds[Position] }).ToArray();
            connection.Exec("UPDATE " + SqlCeStore.Quote(table) + " SET "
                + string.Join(", ", changed.Select((o, i) => SqlCeStore.Quote(Names[o]) + " = @p" + i))
                + " WHERE rowid = @p" + changed.Length, args);
            foreach (int o in changed)
                row[o] = SqlCeStore.ToClr(SqlCeStore.ToStorage(pending[o]), Types[o]);
            pending.Clear();
        }

        public void Delete()
        {
            CurrentRow();
            connection.Exec("DELETE FROM " + SqlCeStore.Quote(table) + " WHERE rowid = @p0", RowIds[Position]);
            Rows[Position] = null;
            pending.Clear();
        }
    }
}
