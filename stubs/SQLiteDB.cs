// Stands in for EPNetUtils.Helper.SQLiteDB (the maker's EPNetUtils.dll), over Mono.Data.Sqlite. Opens on
// first use (again after Dispose). Mono ignores the "foreign keys" key, so PRAGMA foreign_keys is set after
// opening, with a busy timeout so that threads with their own SQLiteDB on one file wait for each other.
// "{0}" placeholders are filled with string.Format (invariant); null or no arguments leave the SQL as is.
// ExecuteReader returns all rows (column name -> value text) as a list.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace EPNetUtils.Helper
{
    public class SQLiteDB : IDisposable
    {
        private const int BusyTimeoutMs = 30000;
        private readonly string connectionString;
        private readonly bool foreignKeys;
        private SqliteConnection connection;
        private SqliteTransaction transaction;

        public SQLiteDB(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            builder.TryGetValue("foreign keys", out object value);
            foreignKeys = "true".Equals(value as string, StringComparison.OrdinalIgnoreCase);
            builder.Remove("foreign keys");
            this.connectionString = builder.ConnectionString;
        }

        public static void Create(string path)
        {
            SqliteConnection.CreateFile(path);
        }

        public int Execute(string sql, params object[] args)
        {
            using (var command = NewCommand(sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        public T ExecuteScalar<T>(string sql, params object[] args)
        {
            object value;
            using (var command = NewCommand(sql, args))
            {
                value = command.ExecuteScalar();
            }
            if (value == null || value is DBNull)
            {
                return default(T);
            }
            return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public IEnumerable<NameValueCollection> ExecuteReader(string sql, params object[] args)
        {
            var rows = new List<NameValueCollection>();
            using (var command = NewCommand(sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new NameValueCollection();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.GetValue(i);
                        row[reader.GetName(i)] = value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        public void BeginTransaction()
        {
            transaction = transaction == null ? Open().BeginTransaction() : throw new InvalidOperationException("A transaction is already active.");
        }

        public void CommitTransaction()
        {
            EndTransaction(true);
        }

        public void RollbackTransaction()
        {
            EndTransaction(false);
        }

        public void Dispose()
        {
            transaction?.Dispose();
            transaction = null;
            connection?.Dispose();
            connection = null;
        }

        private void EndTransaction(bool commit)
        {
            var current = transaction;
            transaction = null;
            if (current != null)
            {
                (commit ? (Action)current.Commit : current.Rollback)();
            }
        }

        private SqliteConnection Open()
        {
            if (connection == null)
            {
                var opened = new SqliteConnection(connectionString);
                opened.Open();
                using (var command = opened.CreateCommand())
                {
                    command.CommandText = string.Format(CultureInfo.InvariantCulture, "PRAGMA busy_timeout = {0}; PRAGMA foreign_keys = {1};", BusyTimeoutMs, foreignKeys ? "ON" : "OFF");
                    command.ExecuteNonQuery();
                }
                connection = opened;
            }
            return connection;
        }

        private SqliteCommand NewCommand(string sql, object[] args)
        {
            var command = Open().CreateCommand();
            command.CommandText = args == null || args.Length == 0 ? sql : string.Format(CultureInfo.InvariantCulture, sql, args);
            command.Transaction = transaction;
            return command;
        }
    }
}
