// Stand-in for ODP.NET's Oracle.DataAccess.Client, which no registry here serves, nor an Oracle server.
// It holds only the members ChangeDB calls and hands the SQL to SQLite (Mono.Data.Sqlite) in a file of the
// working folder named from the connection string's SERVICE_NAME, doing what Oracle does where ChangeDB relies on it:
// parameters bind by position, DELETE without FROM is accepted, and a NUMBER column is read as decimal.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType
    {
        Decimal,
        Varchar2
    }

    public class OracleConnection
    {
        internal SqliteConnection Sqlite;
        SqliteTransaction transaction;

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return Sqlite == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        public void Open()
        {
            Match service = Regex.Match(ConnectionString ?? "", @"SERVICE_NAME\s*=\s*([^)\s]*)");
            Sqlite = new SqliteConnection("Data Source=" + service.Groups[1].Value + ".db");
            Sqlite.Open();
            transaction = Sqlite.BeginTransaction();
        }

        public void Close()
        {
            if (Sqlite == null)
                return;
            transaction.Commit();
            Sqlite.Close();
            Sqlite = null;
        }
    }

    public class OracleParameter
    {
        public object Value { get; set; }
    }

    public class OracleParameterCollection
    {
        internal List<OracleParameter> List = new List<OracleParameter>();

        public OracleParameter Add(string name, OracleDbType type)
        {
            OracleParameter parameter = new OracleParameter();
            List.Add(parameter);
            return parameter;
        }

        public OracleParameter Add(string name, OracleDbType type, int size)
        {
            return Add(name, type);
        }
    }

    public class OracleCommand
    {
        public string CommandText { get; set; }
        public OracleConnection Connection { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public OracleCommand() { }

        public OracleCommand(string sql, OracleConnection connection)
        {
            CommandText = sql;
            Connection = connection;
        }

        SqliteCommand ToSqlite()
        {
            // Oracle binds by position: each :name outside a string literal takes the next parameter.
            string sql = Regex.Replace(CommandText, @"'[^']*'|:\w+", m => m.Value.StartsWith(":") ? "?" : m.Value);
            sql = Regex.Replace(sql, @"^\s*DELETE\s+(?!FROM\s)", "DELETE FROM ", RegexOptions.IgnoreCase);
            SqliteCommand command = new SqliteCommand(sql, Connection.Sqlite);
            foreach (OracleParameter p in Parameters.List)
                command.Parameters.Add(new SqliteParameter { Value = p.Value ?? DBNull.Value });
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
                return command.ExecuteNonQuery();
        }

        public OracleDataReader ExecuteReader()
        {
            OracleDataReader result = new OracleDataReader();
            using (SqliteCommand command = ToSqlite())
            using (SqliteDataReader reader = command.ExecuteReader())
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        object value = reader.GetValue(i);
                        row[i] = value is long || value is double ? Convert.ToDecimal(value) : value;
                    }
                    result.Rows.Add(row);
                }
            return result;
        }
    }

    public class OracleDataReader
    {
        internal List<object[]> Rows = new List<object[]>();
        int current = -1;

        public bool Read()
        {
            return ++current < Rows.Count;
        }

        public object GetValue(int i)
        {
            return Rows[current][i];
        }
    }
}
