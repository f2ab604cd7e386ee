// Stand-in for Finisar.SQLite (the ADO.NET SQLite provider the program was written against).
// Only the members the program calls; it hands every call on to Microsoft.Data.Sqlite and turns
// each SQLite error into Finisar.SQLite.SQLException.
using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace Finisar.SQLite
{
    /// <summary>Thrown for every SQLite error.</summary>
    public class SQLException : Exception
    {
        public SQLException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class SQLiteConnection : IDisposable
    {
        static SQLiteConnection()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        internal readonly SqliteConnection inner;

        /// <summary>
        /// Reads Finisar's "Data Source = file;New=false;Version=1;UTF16Encoding=True;". Only the
        /// data source matters here: the file is created when missing.
        /// </summary>
        public SQLiteConnection(string connectionString)
        {
            string dataSource = null;
            foreach (string part in (connectionString ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    dataSource = part.Substring(eq + 1).Trim();
            }
            if (string.IsNullOrEmpty(dataSource))
                throw new SQLException("No Data Source in connection string");
            inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dataSource, Pooling = false }.ToString());
        }

        public ConnectionState State => inner.State;

        public void Open()
        {
            try { inner.Open(); }
            catch (SqliteException e) { throw new SQLException(e.Message, e); }
        }

        public void Close() => inner.Close();

        public void Dispose() => inner.Dispose();

        public SQLiteCommand CreateCommand() => new SQLiteCommand(null, this);

        public SQLiteTransaction BeginTransaction()
        {
            try { return new SQLiteTransaction(inner.BeginTransaction()); }
            catch (SqliteException e) { throw new SQLException(e.Message, e); }
        }
    }

    public class SQLiteTransaction : IDisposable
    {
        internal readonly SqliteTransaction inner;

        internal SQLiteTransaction(SqliteTransaction inner) { this.inner = inner; }

        public void Commit()
        {
            try { inner.Commit(); }
            catch (SqliteException e) { throw new SQLException(e.Message, e); }
        }

        public void Rollback()
        {
            try { inner.Rollback(); }
            catch (SqliteException e) { throw new SQLException(e.Message, e); }
        }

        public void Dispose() => inner.Dispose();
    }

    public class SQLiteCommand : IDisposable
    {
        readonly SqliteCommand inner;
        SQLiteTransaction transaction;

        public SQLiteCommand(string sql, SQLiteConnection conn)
        {
            inner = conn.inner.CreateCommand();
            inner.CommandText = sql;
            Parameters = new SQLiteParameterCollection(inner.Parameters);
        }

        public string CommandText { get => inner.CommandText; set => inner.CommandText = value; }

        /// <summary>Seconds to wait for a locked database; 0 waits without limit.</summary>
        public int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }

        public SQLiteTransaction Transaction
        {
            get => transaction;
            set { transaction = value; inner.Transaction = value?.inner; }
        }

        /// <summary>Values for the @names in new SQL.</summary>
        public SQLiteParameterCollection Parameters { get; }

        public SQLiteDataReader ExecuteReader()
        {
            try { Ready(); return new SQLiteDataReader(inner.ExecuteReader()); }
            catch (SqliteException e) { throw new SQLException(e.Message, e); }
        }

        public int ExecuteNonQuery()
        {
            try { Ready(); return inner.ExecuteNonQuery(); }
            catch (SqliteException e) { throw new SQLException(e.Message, e); }
        }

        public object ExecuteScalar()
        {
            try { Ready(); return inner.ExecuteScalar(); }
            catch (SqliteException e) { throw new SQLException(e.Message, e); }
        }

        public void Dispose() => inner.Dispose();

        // A committed or rolled-back transaction no longer applies to the command.
        void Ready()
        {
            if (inner.Transaction != null && inner.Transaction.Connection == null)
                inner.Transaction = null;
        }
    }

    public class SQLiteParameterCollection
    {
        readonly SqliteParameterCollection inner;

        internal SQLiteParameterCollection(SqliteParameterCollection inner) { this.inner = inner; }

        /// <summary>A null value is stored as NULL.</summary>
        public void AddWithValue(string name, object value) => inner.AddWithValue(name, value ?? DBNull.Value);
    }

    public class SQLiteDataReader
    {
        readonly SqliteDataReader inner;

        internal SQLiteDataReader(SqliteDataReader inner) { this.inner = inner; }

        public bool Read()
        {
            try { return inner.Read(); }
            catch (SqliteException e) { throw new SQLException(e.Message, e); }
        }

        public void Close() => inner.Close();

        /// <summary>
        /// The column's value (long, double, string, byte[], or DBNull for NULL), found by its
        /// name as SQLite reports it (alias or expression text, e.g. "SUM(CompletedDuration)"),
        /// ignoring case.
        /// </summary>
        public object this[string name]
        {
            get
            {
                for (int i = 0; i < inner.FieldCount; i++)
                    if (string.Equals(inner.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                        return inner.GetValue(i);
                throw new SQLException("No column named " + name + " in the result");
            }
        }
    }
}
