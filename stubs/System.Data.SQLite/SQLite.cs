// Stand-in for System.Data.SQLite: the classes and members that the parts call, each handing on
// to its Mono.Data.Sqlite counterpart (Debian's mono-complete).
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    /// <summary>
    /// In System.Data.SQLite, SQLiteConnection derives from DbConnection. Here it only implements
    /// IDisposable, so it cannot be passed where a DbConnection or IDbConnection is expected.
    /// </summary>
    public sealed class SQLiteConnection : IDisposable
    {
        internal readonly SqliteConnection connection;

        public SQLiteConnection(string connectionString) { connection = new SqliteConnection(connectionString); }

        public void Open() { connection.Open(); }
        public void Close() { connection.Close(); }
        public void Dispose() { connection.Dispose(); }
        public SQLiteTransaction BeginTransaction() { return new SQLiteTransaction(connection.BeginTransaction()); }
    }

    /// <summary>
    /// The library's SQLiteTransaction is a DbTransaction. This one is not.
    /// </summary>
    public sealed class SQLiteTransaction : IDisposable
    {
        readonly SqliteTransaction transaction;

        internal SQLiteTransaction(SqliteTransaction transaction) { this.transaction = transaction; }

        public void Commit() { transaction.Commit(); }
        public void Rollback() { transaction.Rollback(); }
        public void Dispose() { transaction.Dispose(); }
    }

    /// <summary>
    /// Only the constructor that takes a connection exists here. The library also offers
    /// parameterless, text-only and text-plus-connection constructors.
    /// </summary>
    public sealed class SQLiteCommand : IDisposable
    {
        readonly SqliteCommand command;

        public SQLiteCommand(SQLiteConnection connection)
        {
            command = new SqliteCommand(connection.connection);
            Parameters = new SQLiteParameterCollection(command.Parameters);
        }

        public string CommandText { get { return command.CommandText; } set { command.CommandText = value; } }
        public SQLiteParameterCollection Parameters { get; }

        public void Prepare() { command.Prepare(); }
        public int ExecuteNonQuery() { return command.ExecuteNonQuery(); }
        public object ExecuteScalar() { return command.ExecuteScalar(); }
        public SQLiteDataReader ExecuteReader() { return new SQLiteDataReader(command.ExecuteReader()); }
        public void Dispose() { command.Dispose(); }
    }

    public sealed class SQLiteParameterCollection
    {
        readonly SqliteParameterCollection parameters;

        internal SQLiteParameterCollection(SqliteParameterCollection parameters) { this.parameters = parameters; }

        /// <summary>
        /// This AddWithValue returns nothing, while the library's returns the SQLiteParameter it
        /// added.
        /// </summary>
        public void AddWithValue(string parameterName, object value) { parameters.AddWithValue(parameterName, value); }
        public void Clear() { parameters.Clear(); }
    }

    // A DbDataReader, as DataTable.Load reads it.
    public sealed class SQLiteDataReader : DbDataReader
    {
        readonly SqliteDataReader reader;

        internal SQLiteDataReader(SqliteDataReader reader) { this.reader = reader; }

        public override object this[int ordinal] => reader[ordinal];
        public override object this[string name] => reader[name];
        public override int Depth => reader.Depth;
        public override int FieldCount => reader.FieldCount;
        public override bool HasRows => reader.HasRows;
        public override bool IsClosed => reader.IsClosed;
        public override int RecordsAffected => reader.RecordsAffected;
        public override bool Read() { return reader.Read(); }
        public override bool NextResult() { return reader.NextResult(); }
        public override void Close() { reader.Close(); }
        public override DataTable GetSchemaTable() { return reader.GetSchemaTable(); }
        public override IEnumerator GetEnumerator() { return reader.GetEnumerator(); }
        public override string GetName(int ordinal) { return reader.GetName(ordinal); }
        public override int GetOrdinal(string name) { return reader.GetOrdinal(name); }
        public override string GetDataTypeName(int ordinal) { return reader.GetDataTypeName(ordinal); }
        public override Type GetFieldType(int ordinal) { return reader.GetFieldType(ordinal); }
        public override object GetValue(int ordinal) { return reader.GetValue(ordinal); }
        public override int GetValues(object[] values) { return reader.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return reader.IsDBNull(ordinal); }
        public override bool GetBoolean(int ordinal) { return reader.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return reader.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return reader.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override DateTime GetDateTime(int ordinal) { return reader.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return reader.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return reader.GetDouble(ordinal); }
        public override float GetFloat(int ordinal) { return reader.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return reader.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return reader.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return reader.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return reader.GetInt64(ordinal); }
        public override string GetString(int ordinal) { return reader.GetString(ordinal); }
    }
}
