// Stand-in for ODP.NET's OracleDataAdapter: runs its select command and fills the caller's table.
using System.ComponentModel;
using System.Data;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataAdapter : Component
    {
        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
        {
            SelectCommand = new OracleCommand(selectCommandText, selectConnection);
        }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable)
        {
            return SelectCommand.Fill(dataTable);
        }
    }
}
