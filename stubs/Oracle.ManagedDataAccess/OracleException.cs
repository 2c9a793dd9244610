// Stand-in for ODP.NET's OracleException: carries the server's message and error number.
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleException : DbException
    {
        internal OracleException(string message, int number, System.Exception inner) : base(message, inner)
        {
            Number = number;
            HResult = number;
        }

        public int Number { get; }
    }
}
