using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace Ldmasters
{
    /// <summary>
    /// Master-table lookups of the back office, run on the caller's session.
    /// </summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// The voucher series of the firm that match the caller's two conditions (SQL text that
        /// starts with "and"). gcErrormessage starts with "HC" when at least one series is found.
        /// </summary>
        public DataTable getSeriesmaster(int tnAngleselection, int tnDatasessionid, string tcCondition1, string tcCondition2, string tcSource, string tcBackend, Ldcommon.ldclasslibrary loLdcommon)
        {
            try
            {
                DataTable loResult = new DataTable();
                OracleDataAdapter loAdapter = new OracleDataAdapter("select * from seriesmaster where firmnumber = :firmnumber " + tcCondition1 + " " + tcCondition2, loLdcommon.gcConn);
                loAdapter.SelectCommand.BindByName = true;
                loAdapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                loAdapter.Fill(loResult);
                loLdcommon.gcErrormessage = loResult.Rows.Count == 0 ? "Series Not Found." : "HC";
                return loResult;
            }
            catch (Exception loException)
            {
                loLdcommon.gcErrormessage = loException.Message;
                return null;
            }
        }
    }
}
