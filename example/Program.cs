/*
 * Runs one stock transfer job of the library on a session built by hand. It prints the returned
 * table in fixed-width columns and returns 0, or prints the session's message and returns 1 when
 * the job gives no table.
 */
using System;
using System.Data;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using sebimtftransfer;

namespace example
{
    // The calling application's part: fill the session, open its connection, run a job and show
    // what comes back. Argument: the Oracle connection string.
    internal static class Program
    {
        private static int Main(string[] taArgs)
        {
            ldclasslibrary loLdcommon = new ldclasslibrary
            {
                gcFirmnumber = "0001",
                gcUserid = "EXAMPLE",
                gcLoginipaddress = "127.0.0.1",
                gcBranchid = "0000000",
                gcBranchcode = "0000000",
                gcFinancialyear = "2026",
                gnFinancialyear = 2026,
                gcConn = new OracleConnection(taArgs[0])
            };
            loLdcommon.gcConn.Open();

            DataTable ldStocks = new Transactiontransfer().Sebimtfnormalstocks(loLdcommon, 1, "S", 1, DateTime.Today, 1, 0, 0);
            // A null table is how this caller sees a failed job; the reason is then read from the
            // same session object that was passed in.
            if (ldStocks == null)
            {
                Console.WriteLine(loLdcommon.gcErrormessage);
                return 1;
            }
            Console.WriteLine("CUST_CODE  STOCK_CODE    TRANSFER_SHARES  VARDATE");
            foreach (DataRow loRow in ldStocks.Rows)
            {
                // The widths match the header line: customer code left-aligned in 10, stock code
                // left-aligned in 13 and shares right-aligned in 15. For example, a 4-character
                // code is padded with 6 spaces.
                Console.WriteLine("{0,-10} {1,-13} {2,15}  {3}", loRow["CUST_CODE"], loRow["STOCK_CODE"], loRow["TRANSFER_SHARES"], loRow["VARDATE"]);
            }
            Console.WriteLine(ldStocks.Rows.Count + " rows");
            // An empty table still counts as success and prints "0 rows".
            return 0;
        }
    }
}
