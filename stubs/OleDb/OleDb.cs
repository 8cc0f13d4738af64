// Stand-in for Microsoft Jet's OLE DB provider (System.Data.OleDb), which these machines lack.
// Compiled into KioskInfo off Windows, where these classes shadow System.Data's (warning CS0436).
// It hands the kiosk's SQL on to SQLite through Mono.Data.Sqlite and answers as Jet does:
// SELECT @@identity gives the last key inserted on the connection, integers come back as Int32
// (Jet's Long), and "?" markers bind by position, their names ignored.
using System.Collections;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDbConnection
    {
        internal readonly SqliteConnection Sqlite;

        /// <summary>
        /// Opens the file named by "Data Source=" in the OLE DB connection string.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder oleDb = new DbConnectionStringBuilder();
            oleDb.ConnectionString = connectionString;
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = (string)oleDb["Data Source"];
            Sqlite = new SqliteConnection(sqlite.ToString());
        }

        public void Open() { Sqlite.Open(); }
        public void Close() { Sqlite.Close(); }
        public void Dispose() { Sqlite.Dispose(); }
        public ConnectionState State { get { return Sqlite.State; } }

        public OleDbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return new OleDbTransaction(this, Sqlite.BeginTransaction(isolationLevel));
        }

        IDbTransaction IDbConnection.BeginTransaction(IsolationLevel isolationLevel) { return BeginTransaction(isolationLevel); }
        IDbTransaction IDbConnection.BeginTransaction() { return BeginTransaction(IsolationLevel.ReadCommitted); }
        IDbCommand IDbConnection.CreateCommand() { return new OleDbCommand("", this); }
        void IDbConnection.ChangeDatabase(string databaseName) { Sqlite.ChangeDatabase(databaseName); }
        string IDbConnection.ConnectionString { get { return Sqlite.ConnectionString; } set { throw new NotSupportedException(); } }
        int IDbConnection.ConnectionTimeout { get { return 0; } }
        string IDbConnection.Database { get { return Sqlite.Database; } }
    }

    /// <summary>
    /// SQLite's transactions belong to the connection, so a command runs in the open one whether or
    /// not its Transaction is set, and keeps working after a commit.
    /// </summary>
    public class OleDbTransaction : IDbTransaction
    {
        private readonly OleDbConnection connection;
        private readonly SqliteTransaction sqlite;

        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction sqlite)
        {
            this.connection = connection;
            this.sqlite = sqlite;
        }

        public void Commit() { sqlite.Commit(); }
        public void Rollback() { sqlite.Rollback(); }
        public void Dispose() { sqlite.Dispose(); }
        public IsolationLevel IsolationLevel { get { return sqlite.IsolationLevel; } }
        IDbConnection IDbTransaction.Connection { get { return connection; } }
    }

    public class OleDbCommand : IDbCommand
    {
        private static readonly Regex identity = new Regex("@@identity", RegexOptions.IgnoreCase);

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbTransaction Transaction { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
                return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = ToSqlite())
                return ToJet(command.ExecuteScalar());
        }

        /// <summary>
        /// Reads the whole result, with Int64 values turned into Jet's Int32.
        /// </summary>
        public IDataReader ExecuteReader()
        {
            DataTable table = new DataTable();
            using (SqliteCommand command = ToSqlite())
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(reader.GetName(i), typeof(object));
                object[] row = new object[reader.FieldCount];
                while (reader.Read())
                {
                    for (int i = 0; i < row.Length; i++)
                        row[i] = ToJet(reader.GetValue(i));
                    table.Rows.Add(row);
                }
            }
            return table.CreateDataReader();
        }

        private SqliteCommand ToSqlite()
        {
            SqliteCommand command = new SqliteCommand(identity.Replace(CommandText, "last_insert_rowid()"), Connection.Sqlite);
            foreach (object value in Parameters)
                command.Parameters.Add(new SqliteParameter { Value = value });
            return command;
        }

        private static object ToJet(object value)
        {
            return value is long ? (object)checked((int)(long)value) : value;
        }

        IDbConnection IDbCommand.Connection { get { return Connection; } set { Connection = (OleDbConnection)value; } }
        IDbTransaction IDbCommand.Transaction { get { return Transaction; } set { Transaction = (OleDbTransaction)value; } }
        IDataParameterCollection IDbCommand.Parameters { get { return Parameters; } }
        IDataReader IDbCommand.ExecuteReader(CommandBehavior behavior) { return ExecuteReader(); }
        IDbDataParameter IDbCommand.CreateParameter() { throw new NotSupportedException(); }
        int IDbCommand.CommandTimeout { get; set; }
        CommandType IDbCommand.CommandType { get; set; }
        UpdateRowSource IDbCommand.UpdatedRowSource { get; set; }
        void IDbCommand.Cancel() { }
        void IDbCommand.Prepare() { }
        public void Dispose() { }
    }

    /// <summary>
    /// Keeps the values only: Jet binds "?" markers by position.
    /// </summary>
    public class OleDbParameterCollection : ArrayList, IDataParameterCollection
    {
        public void AddWithValue(string parameterName, object value) { Add(value); }

        object IDataParameterCollection.this[string parameterName] { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        bool IDataParameterCollection.Contains(string parameterName) { return false; }
        int IDataParameterCollection.IndexOf(string parameterName) { return -1; }
        void IDataParameterCollection.RemoveAt(string parameterName) { throw new NotSupportedException(); }
    }
}
