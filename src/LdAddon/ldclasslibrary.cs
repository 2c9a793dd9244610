using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace LdAddon
{
    /// <summary>
    /// Add-on lookups of the back office, run on the caller's session.
    /// </summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// The settlement of an exchange and book type that is open on the given date.
        /// gcErrormessage starts with "00" when the lookup ran, whether or not a row was found.
        /// </summary>
        public DataTable getSettlementmaster(int tnAngleselection, int tnDatasessionid, string tcExchangecode, string tcBooktypecode, int tnSettlement, DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon)
        {
            try
            {
                DataTable loResult = new DataTable();
                OracleDataAdapter loAdapter = new OracleDataAdapter("select * from settlementmaster where firmnumber = :firmnumber and exchangecode = :exchangecode and booktypecode = :booktypecode and settlement = :settlement and :transactiondate between startdate and enddate", loLdcommon.gcConn);
                loAdapter.SelectCommand.BindByName = true;
                loAdapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                loAdapter.SelectCommand.Parameters.Add("exchangecode", tcExchangecode);
                loAdapter.SelectCommand.Parameters.Add("booktypecode", tcBooktypecode);
                loAdapter.SelectCommand.Parameters.Add("settlement", tnSettlement);
                loAdapter.SelectCommand.Parameters.Add("transactiondate", OracleDbType.Date).Value = tdTransactiondate.Date;
                loAdapter.Fill(loResult);
                loLdcommon.gcErrormessage = "00";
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
