// Stand-in for ODP.NET's OracleTransaction: a MariaDB transaction on the connection; commands
// on that connection run in it until it is committed or rolled back.
using System;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleTransaction : IDisposable
    {
        internal readonly MySqlTransaction Inner;

        internal OracleTransaction(OracleConnection connection, MySqlTransaction inner)
        {
            Connection = connection;
            Inner = inner;
        }

        public OracleConnection Connection { get; private set; }

        public void Commit()
        {
            OracleCommand.Run(() => Inner.Commit());
            End();
        }

        public void Rollback()
        {
            OracleCommand.Run(() => Inner.Rollback());
            End();
        }

        public void Dispose()
        {
            Inner.Dispose();
            End();
        }

        private void End()
        {
            if (Connection != null && Connection.Transaction == this)
            {
                Connection.Transaction = null;
            }
        }
    }
}
