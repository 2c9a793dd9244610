using System;
using System.Data;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace sebimtftransfer.Tests
{
    // The session a back office hands a job, on the Oracle stand-in that stubs/oracle/start.sh
    // starts (ORACLE_STANDIN_PORT, default 13306).
    internal static class StandIn
    {
        internal static string ConnectionString
        {
            get { return "Data Source=127.0.0.1:" + (Environment.GetEnvironmentVariable("ORACLE_STANDIN_PORT") ?? "13306") + "/sebimtf;User Id=sebimtf;Password=sebimtf"; }
        }

        internal static OracleConnection Open()
        {
            OracleConnection loConn = new OracleConnection(ConnectionString);
            loConn.Open();
            return loConn;
        }

        internal static ldclasslibrary Session()
        {
            return new ldclasslibrary
            {
                gcConn = Open(),
                gcFirmnumber = "0001",
                gcUserid = "TEST",
                gcLoginipaddress = "127.0.0.1",
                gcBranchid = "0000000",
                gcBranchcode = "0000000",
                gcFinancialyear = "2026",
                gnFinancialyear = 2026
            };
        }

        // A sub-branch head-office login (gnSubho 1) with a family filter over the given codes.
        internal static ldclasslibrary Subhofamilysession(string tcBranchid, string[] taSubbranchho, string[] taFamilycodes)
        {
            ldclasslibrary loLdcommon = Session();
            loLdcommon.gcBranchid = tcBranchid;
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = taSubbranchho;
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = taFamilycodes;
            return loLdcommon;
        }

        // Runs each statement in its own command; the statements carry their own values.
        internal static void Exec(params string[] taSql)
        {
            using (OracleConnection loConn = Open())
            {
                foreach (string lcSql in taSql)
                {
                    new OracleCommand(lcSql, loConn).ExecuteNonQuery();
                }
            }
        }

        // An input file as the back office writes it: a DataTable saved with its schema. Each column
        // is "name" (text) or "name:type" (System.Double, System.Int32, ...).
        internal static string Xmlfile(string tcColumns, params object[][] taRows)
        {
            DataTable ldFile = new DataTable("Rows");
            foreach (string lcColumn in tcColumns.Split(','))
            {
                string[] laColumn = lcColumn.Split(':');
                ldFile.Columns.Add(laColumn[0], Type.GetType(laColumn.Length > 1 ? laColumn[1] : "System.String"));
            }
            foreach (object[] laRow in taRows)
            {
                ldFile.Rows.Add(laRow);
            }
            string lcFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sebimtf" + Guid.NewGuid().ToString("N") + ".xml");
            ldFile.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }

        // taValues are bound to the statement's placeholders by position.
        internal static DataTable Query(string tcSql, params object[] taValues)
        {
            using (OracleConnection loConn = Open())
            {
                DataTable ldResult = new DataTable();
                OracleDataAdapter loAdapter = new OracleDataAdapter(tcSql, loConn);
                foreach (object loValue in taValues)
                {
                    loAdapter.SelectCommand.Parameters.Add("p", loValue);
                }
                loAdapter.Fill(ldResult);
                return ldResult;
            }
        }
    }
}
