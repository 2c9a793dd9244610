// Stand-in for ODP.NET's OracleConnection: a MariaDB session in Oracle mode, opened from an
// Oracle connection string "Data Source=HOST:PORT/DATABASE;User Id=USER;Password=PASSWORD".
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : Component, IDbConnection
    {
        internal MySqlConnection Inner;

        internal OracleTransaction Transaction;

        private HashSet<string> maDatecolumns;

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        public void Open()
        {
            // Only the HOST[:PORT]/DATABASE form is read, with port 1521 when none is given, and
            // any other Data Source is taken as a host name. ODP.NET also resolves TNS aliases and
            // full connect descriptors.
            DbConnectionStringBuilder loOracle = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            string lcSource = Convert.ToString(loOracle["Data Source"]);
            string[] laHostport = lcSource.Split('/')[0].Split(':');
            // Pooling is switched off here, whereas ODP.NET pools connections by default.
            MySqlConnectionStringBuilder loBuilder = new MySqlConnectionStringBuilder
            {
                Server = laHostport[0],
                Port = laHostport.Length > 1 ? uint.Parse(laHostport[1]) : 1521,
                Database = lcSource.Contains("/") ? lcSource.Substring(lcSource.IndexOf('/') + 1) : "",
                UserID = Convert.ToString(loOracle["User Id"]),
                Password = loOracle.ContainsKey("Password") ? Convert.ToString(loOracle["Password"]) : "",
                AllowUserVariables = true,
                TreatTinyAsBoolean = false,
                Pooling = false
            };
            Inner = new MySqlConnection(loBuilder.ConnectionString);
            OracleCommand.Run(() =>
            {
                Inner.Open();
                using (MySqlCommand loMode = new MySqlCommand("SET SESSION sql_mode = 'ORACLE,EMPTY_STRING_IS_NULL,ONLY_FULL_GROUP_BY,STRICT_ALL_TABLES'; SET NAMES utf8mb4 COLLATE utf8mb4_nopad_bin", Inner))
                {
                    loMode.ExecuteNonQuery();
                }
            });
        }

        // Whether some table holds a column of that name as a date, for date + n.
        internal bool IsDatecolumn(string tcName)
        {
            if (maDatecolumns == null)
            {
                maDatecolumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (MySqlCommand loCommand = new MySqlCommand("SELECT DISTINCT column_name FROM information_schema.columns WHERE data_type IN ('date', 'datetime', 'timestamp') AND table_schema NOT IN ('mysql', 'information_schema', 'performance_schema', 'sys')", Inner, Transaction?.Inner))
                using (MySqlDataReader loReader = loCommand.ExecuteReader())
                {
                    while (loReader.Read())
                    {
                        maDatecolumns.Add(loReader.GetString(0));
                    }
                }
            }
            return maDatecolumns.Contains(tcName);
        }

        public void Close()
        {
            Transaction = null;
            Inner?.Close();
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand(null, this);
        }

        public OracleTransaction BeginTransaction()
        {
            if (State != ConnectionState.Open)
            {
                throw new InvalidOperationException("Connection must be open for this operation");
            }
            Transaction = new OracleTransaction(this, OracleCommand.Run(() => Inner.BeginTransaction()));
            return Transaction;
        }

        // The library reads State through IDbConnection; the interface's other members are not called.
        int IDbConnection.ConnectionTimeout { get { throw new NotSupportedException(); } }
        /// <summary>
        /// ODP.NET implements these interface members; in this stub each one throws
        /// NotSupportedException.
        /// </summary>
        string IDbConnection.Database { get { throw new NotSupportedException(); } }
        IDbTransaction IDbConnection.BeginTransaction() { throw new NotSupportedException(); }
        IDbTransaction IDbConnection.BeginTransaction(IsolationLevel il) { throw new NotSupportedException(); }
        void IDbConnection.ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        IDbCommand IDbConnection.CreateCommand() { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
                Inner?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
