using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using BLL;
namespace Mtfshortfall
{
    /// <summary>
    /// Shortfall step of the back office: loads the regulator's daily risk file, writes each
    /// security's risk, recomputes the gaps and returns the shortfall rows.
    /// </summary>
    public partial class mtfshort : BllDisposable
    {
        /// <summary>
        /// Returns the shortfall table, or null on any failure with the reason left in
        /// gcErrormessage. On every path the finally block disposes gcConn and sets it to null, so
        /// the caller must supply a new connection before calling again.
        /// </summary>
        public DataTable Malphodo(DateTime tdTransactiondate, ldclasslibrary loLdcommon, DateTime tdMarketdate, string tcSebimtfxmlfile)
        {
            var lcSqlcommand = string.Empty;
            // This line sits outside the try, so gcConn must be non-null here; a failure at this
            // point is not logged.
            var loCommand = loLdcommon.gcConn.CreateCommand();
            try
            {

                // A 32-bit process on a 64-bit OS is refused; on a 32-bit OS this check passes.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = nameof(E.DataService_App_Is_32_bit_instead_of_64_bit);
                    return null;
                }


                // The caller must open the connection beforehand; this method never opens it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = nameof(E.Connection_is_not_open);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                if (string.IsNullOrEmpty(tcSebimtfxmlfile))
                {
                    loLdcommon.gcErrormessage = nameof(E.DataService_XML_file_not_provided);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                if (!File.Exists(tcSebimtfxmlfile))
                {
                    loLdcommon.gcErrormessage = nameof(E.DataService_XML_file_not_exist1) + tcSebimtfxmlfile +nameof(E.DataService_XML_file_not_exist2);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                var loSebimtfxml = new DataTable();
                // The rows must have ISIN and TOTRSKTOBECOLT columns. A missing column or a
                // non-numeric or empty value throws and ends in the catch block.
                var llSebimtfxml = loSebimtfxml.ReadXml(tcSebimtfxmlfile);
                var laMaxpoidisin = new List<string>();
                var laMaxpovalueatrisk = new List<double>();

                // Only rows with a positive total risk are kept, so zero or negative rows are
                // skipped and Math.Abs below always gets a positive value. Both lists grow
                // together, so index i in each belongs to the same security.
                for (int i = 0; i <= loSebimtfxml.Rows.Count - 1; i++)
                {
                    if (Convert.ToDouble(loSebimtfxml.Rows[i][nameof(E.TOTRSKTOBECOLT)]) > 0)
                    {
                        laMaxpoidisin.Add(Convert.ToString(loSebimtfxml.Rows[i][nameof(E.ISIN)]));
                        laMaxpovalueatrisk.Add(Math.Abs(Convert.ToDouble(loSebimtfxml.Rows[i][nameof(E.TOTRSKTOBECOLT)])));
                    }
                }
                // With no positive risk rows nothing is written and null is returned.
                if (laMaxpoidisin.Count != 0)
                {
                    OracleParameter loPoArrayIsin = new OracleParameter(nameof(E.MAX_POI_ISIN), OracleDbType.Char, 10, ParameterDirection.Input);
                    OracleParameter loMaxPOIVAR = new OracleParameter(nameof(E.MAX_POI_VAR), OracleDbType.Double);
                    lcSqlcommand = nameof(E.UPDATE_SEBIMTFPORISK);
                    loCommand.CommandText = lcSqlcommand;
                    loCommand.CommandType = CommandType.StoredProcedure;
                    // Parameters are matched by name, not by the order they are added.
                    loCommand.BindByName = true;
                    // Array binding runs the statement once per element in a single round trip,
                    // pairing the arrays by position. For example, 3 ISINs give 3 executions, and
                    // MOPO holds the total rows affected.
                    loCommand.ArrayBindCount = Convert.ToInt32(laMaxpoidisin.Count());
                    loPoArrayIsin.Value = laMaxpoidisin.ToArray();
                    loMaxPOIVAR.Value = laMaxpovalueatrisk.ToArray();
                    loCommand.Parameters.Clear();
                    loCommand.Parameters.Add(loPoArrayIsin);
                    loCommand.Parameters.Add(loMaxPOIVAR);
                    int MOPO = loCommand.ExecuteNonQuery();
                    // The gap recompute runs after the risk update so it sees the new values. The
                    // command object is reused, so the array count is reset to 0 and the
                    // parameters cleared for this unparameterized statement.
                    loCommand.CommandText = nameof(E.UPDATE_MTFSHORTFALLGAP);
                    loCommand.Parameters.Clear();
                    loCommand.ArrayBindCount = 0;
                    loCommand.CommandType = CommandType.StoredProcedure;
                    int SUM = loCommand.ExecuteNonQuery();
                    loPoArrayIsin.Dispose();
                    loMaxPOIVAR.Dispose();
                    loPoArrayIsin = null;
                    loMaxPOIVAR = null;
                }
                else
                {
                    loLdcommon.gcErrormessage = nameof(E.DataService_No_DeliveryObligation_found_forshortfall_calculation);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loSebimtfxml?.Rows?.Clear();
                    loSebimtfxml?.Dispose();
                    loSebimtfxml = null;
                    return null;
                }

                laMaxpoidisin?.Clear();
                laMaxpovalueatrisk?.Clear();
                lcSqlcommand = string.Empty;

                // nameof yields the member's identifier text, so each nameof(E.X) puts the literal
                // X into the SQL; renaming a member of E changes the query. Chr(39) is a single
                // quote.
                lcSqlcommand = $@"{nameof(E.SELECT)} {nameof(E.DISTINCT)} {Strings.Chr(39)} ### {Strings.Chr(39)}||MOD1.{nameof(E.QUANTITY)} {nameof(E.MIT_firmnumber)},";
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)}||MOD1.{nameof(E.DELIVERY_SETTLEMENTIDENTIFIER)} {nameof(E.MIT_settlementid)},";
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)}||MOD1.{nameof(E.SECURITYCODE)} {nameof(E.MIT_securityno)},";
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)}||MOD1.{nameof(E.FROM_DATE)} {nameof(E.MIT_fromdate)},";
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)}||MOD1.{nameof(E.TO_DATE)} {nameof(E.MIT_todate)},";
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)}||CASE ";
                // Shortfall types are folded: D stays D, P and TD become P, L and TL become L. Any
                // other value gives NULL from the CASE.
                lcSqlcommand += $@"WHEN MOD1.{nameof(E.TYPEOFSHORTFALL)} IN {Strings.Chr(39)}{nameof(E.D)}{Strings.Chr(39)} THEN {Strings.Chr(39)}{nameof(E.D)}{Strings.Chr(39)} ";
                lcSqlcommand += $@"WHEN MOD1.{nameof(E.TYPEOFSHORTFALL)} IN ({Strings.Chr(39)}{nameof(E.P)}{Strings.Chr(39)},{Strings.Chr(39)}{nameof(E.TD)}{Strings.Chr(39)}) THEN {Strings.Chr(39)}{nameof(E.P)}{Strings.Chr(39)}";
                lcSqlcommand += $@"WHEN MOD1.{nameof(E.TYPEOFSHORTFALL)} IN ({Strings.Chr(39)}{nameof(E.L)}{Strings.Chr(39)},{Strings.Chr(39)}{nameof(E.TL)}{Strings.Chr(39)})  THEN {Strings.Chr(39)}{nameof(E.L)}{Strings.Chr(39)} END||";
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)} {nameof(E.MIT_typeofshortfall)},";
                // Numeric outputs are rounded to 5 decimal places.
                lcSqlcommand += $@"{nameof(E.ROUND_FUN)}(MOD1.{nameof(E.SHORTFALLQTY)},5) {nameof(E.MIT_shortfallqty)},";
                lcSqlcommand += $@"{nameof(E.ROUND_FUN)}(MOD1.{nameof(E.SHORTFALLVALUETOBECOL)},5) {nameof(E.MIT_shortfallvalue)},";
                lcSqlcommand += $@"{nameof(E.ROUND_FUN)}(MOD1.{nameof(E.MARKETPRICEPERSHARE)},5) {nameof(E.MIT_marketprice)},";
                lcSqlcommand += $@"{nameof(E.ROUND_FUN)}(MOD1.{nameof(E.OBLIGATIONRISKPERUNIT)},5) {nameof(E.MIT_risk)},";
                lcSqlcommand += $@"{nameof(E.ROUND_FUN)}(MOD1.{nameof(E.TOTALRISKTOBECOL)},5) {nameof(E.MIT_totalrisk)},";
                lcSqlcommand += $@"MOD1.{nameof(E.SETTLEMENTSTATUS)} {nameof(E.MIT_settlementstatus)},";
                lcSqlcommand += $@"{nameof(E.ROUND_FUN)}(MOD1.{nameof(E.QUANTITY)},5) {nameof(E.MIT_quantity)},";
                lcSqlcommand += $@"{nameof(E.ROUND_FUN)}(MOD1.{nameof(E.CASHMARKETVALUESHORTFALL)},5) {nameof(E.MIT_cashmktvalueshortfall)},";
                lcSqlcommand += $@"{nameof(E.ROUND_FUN)}(MOD1.{nameof(E.TRANSACTIONPRICE)},5) {nameof(E.MIT_transactionprice)},";
                lcSqlcommand += $@"MOD1.{nameof(E.DELRECFLAG)} {nameof(E.MIT_delrecflag)},";
                lcSqlcommand += $@"MOD1.{nameof(E.PARTICIPANTSTATUS)} {nameof(E.MIT_participantstatus)},";
                lcSqlcommand += $@"MOD1.{nameof(E.BUYSELLINDICATOR)} {nameof(E.MIT_buysellindicator)},";
                lcSqlcommand += $@"MOD1.{nameof(E.CPCODE)} {nameof(E.MIT_cpcode)},";
                lcSqlcommand += $@"MOD1.{nameof(E.ORDERTYPE)} {nameof(E.MIT_ordertype)},";
                lcSqlcommand += $@"MOD1.{nameof(E.PROVISIONOFSECTION)} {nameof(E.MIT_usrtxt)},";
                lcSqlcommand += $@"MOD1.{nameof(E.GROUPCODE)} {nameof(E.MIT_groupid)},";
                lcSqlcommand += $@"MOD1.{nameof(E.ERRORCODE)} {nameof(E.MIT_errorcode)},";
                lcSqlcommand += $@"MOD1.{nameof(E.BASE_COL_INSTRUMENTCATEGORY)} {nameof(E.MIT_ScripType)},";
                lcSqlcommand += $@"MOD1.{nameof(E.BASE_COL_REMARKS)} {nameof(E.MIT_Remarks)},";
                lcSqlcommand += $@"MOD1.{nameof(E.BASE_COL_FROMDATE)} {nameof(E.MIT_FINSEC_DOWNLOAD_DATE)},";
                lcSqlcommand += $@"MOD1.{nameof(E.MIT_SETTLEMENTTYPE)} {nameof(E.MIT_SETTLEMENT_TYPE)},";
                lcSqlcommand += $@"MOD1.{nameof(E.DELEVERY_OBLIG_REF_NUM)} {nameof(E.MIT_DelAdvanceNumber)},";
                lcSqlcommand += $@"MOD1.{nameof(E.TRANSACTIONDATE)} {nameof(E.MIT_TransDate)},";
                lcSqlcommand += $@"MOD1.{nameof(E.MIT_SETTLETOUT_ACTIVITYDATE)} {nameof(E.MIT_SETTLETOUT_ACTIVITYDATE)}";
                lcSqlcommand += $@" {nameof(E.FROM)} ";
                // Left outer joins keep every gap row even when no matching base, transaction or
                // activity row exists; those columns are then null. DISTINCT removes repeats when
                // a join matches more than one row.
                lcSqlcommand +=
                $@"(SELECT DISTINCT {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.QUANTITY)} {nameof(E.QUANTITY)}--Col1 = MTFSHORTFALLQTY 
                ,{nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SETTLEMENTID)} {nameof(E.DELIVERY_SETTLEMENTIDENTIFIER)},
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.PROCESSID)} {nameof(E.Processid)},
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SETTLEMENTSTATUS)} {nameof(E.SETTLEMENTSTATUS)},
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.CPCODE)} {nameof(E.CPCODE)},--Col4=COUNTER_PARTY_CODE
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.ORDERTYPE)} {nameof(E.ORDERTYPE)},
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.PROVISIONOFSECTION)} {nameof(E.PROVISIONOFSECTION)},
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.PARTICIPANTCODE)} {nameof(E.MIT_firmnumber)},--Col8= PARTICIPANTCODE 
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SECURITYCODE)} {nameof(E.SECURITYCODE)},--Col9 = SECURITY_CODE
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SCRIPVALUE)} {nameof(E.SCRIPVALUE)},
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.GROUPCODE)} {nameof(E.GROUPCODE)}, --Col12 = GROUP_CODE
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.DELRECFLAG)} {nameof(E.DELRECFLAG)}, --Col13 = DELVERY_RECIEVE_FLAG
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.FROM_DATE)} {nameof(E.FROM_DATE)},
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.TO_DATE)} {nameof(E.TO_DATE)},--Col16
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.TYPEOFSHORTFALL)} {nameof(E.TYPEOFSHORTFALL)},
                round({nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SHORTFALLQTY)},5) {nameof(E.SHORTFALLQTY)},
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SHORTFALLVALUE)} {nameof(E.SHORTFALLVALUETOBECOL)},--Col19 = MTFSHORTFALLVALUETOBECOLLECT
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.PARTICIPANTSTATUS)} {nameof(E.PARTICIPANTSTATUS)},  --Col20 = PARTICIPANTSTATUS
                round({nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.MARKETPRICEPERSHARE)},5) {nameof(E.MARKETPRICEPERSHARE)}, --Col21 = MARKETPRICEPERSHARE
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.BUYSELLINDICATOR)} {nameof(E.BUYSELLINDICATOR)}, --Col22 =BUYSELLINDICATOR
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.ERRORCODE)} {nameof(E.ERRORCODE)},
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.TOTALRISKTOBECOLT)} {nameof(E.TOTALRISKTOBECOL)},--Col23 =TOTALRISKTOBECOLT
                round({nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.OBLRSK)},5) {nameof(E.OBLIGATIONRISKPERUNIT)}, --Col24 = OBLRSK
                round({nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SHORTFALLVALUE)},5) {nameof(E.CASHMARKETVALUESHORTFALL)}, --CASHMARKETVALUESHORTFALL
                round({nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.RISKPERC)},5) {nameof(E.RISKPERC)}, --Col25 = RISKPERC
                round({nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.TRANSACTIONPRICE)},5) {nameof(E.TRANSACTIONPRICE)}, --Col26 = TRANSACTIONPRICE
                {nameof(E.Base_col_table)}.{nameof(E.BASE_COL_INSTRUMENTCATEGORY)} {nameof(E.BASE_COL_INSTRUMENTCATEGORY)},
                {nameof(E.Base_col_table)}.{nameof(E.BASE_COL_REMARKS)} {nameof(E.BASE_COL_REMARKS)},
                {nameof(E.Base_col_table)}.{nameof(E.BASE_COL_FROMDATE)} {nameof(E.BASE_COL_FROMDATE)},
                {nameof(E.Base_col_table)}.{nameof(E.MIT_SETTLEMENTTYPE)} {nameof(E.MIT_SETTLEMENTTYPE)},
                {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.DELEVERY_OBLIG_REF_NUM)} {nameof(E.DELEVERY_OBLIG_REF_NUM)},
                {nameof(E.MC_PO_TRAN)}.{nameof(E.TRANSACTIONDATE)} {nameof(E.TRANSACTIONDATE)},
                {nameof(E.MIT_BSE_ACTIVITY_ALLOCATION)}.{nameof(E.MIT_SETTLETOUT_ACTIVITYDATE)} {nameof(E.MIT_SETTLETOUT_ACTIVITYDATE)}
                FROM {nameof(E.MTF_SHORTFALL_GAP)}
                LEFT OUTER JOIN {nameof(E.Base_col_table)} ON({nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.PARTICIPANTCODE)} = {nameof(E.Base_col_table)}.{nameof(E.BASE_COL_PARTICIPANTCODE)}
                AND {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SECURITYCODE)} = {nameof(E.Base_col_table)}.{nameof(E.BASE_COL_SECURITY_CODE)}
                AND {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SETTLEMENTID)} = {nameof(E.Base_col_table)}.{nameof(E.BASE_COL_SETTLEMENTIDENTIFIER)}
                AND trunc({nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.TO_DATE)}) = {nameof(E.Base_col_table)}.{nameof(E.BASE_COL_TO_DATE)})
                LEFT OUTER JOIN {nameof(E.MC_PO_TRAN)} ON({nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.DELEVERY_OBLIG_REF_NUM)} = {nameof(E.MC_PO_TRAN)}.{nameof(E.TRANSACTIONOBLIGATIONREFNO)})
                LEFT OUTER JOIN {nameof(E.MIT_BSE_ACTIVITY_ALLOCATION)} ON({nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SECURITYCODE)} = {nameof(E.MIT_BSE_ACTIVITY_ALLOCATION)}.{nameof(E.MIT_SECURITY_NO)}
                AND {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.PARTICIPANTCODE)} = {nameof(E.MIT_BSE_ACTIVITY_ALLOCATION)}.{nameof(E.MIT_FIRMNUMBER)}
                AND {nameof(E.MTF_SHORTFALL_GAP)}.{nameof(E.SETTLEMENTID)} = {nameof(E.MIT_BSE_ACTIVITY_ALLOCATION)}.{nameof(E.MIT_SETTLEMENT_ID)})) ";
                // A row is kept if it has both a positive quantity and a positive shortfall
                // quantity, or both a positive market price and a positive shortfall value.
                lcSqlcommand +=
               @" MOD1 WHERE((mod1.QUANTITY > 0 AND mod1.SHORTFALLQTY > 0) OR(mod1.MARKETPRICEPERSHARE > 0 AND mod1.SHORTFALLVALUETOBECOL > 0))";
                // Sorts by the first output column.
                lcSqlcommand += $@"{nameof(E.ORDER)} {nameof(E.BY)} 1 {nameof(E.ASC)}";

                // The adapter is stored on loLdcommon so the finally block can dispose it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                DataTable loMTFShortfall = new DataTable();
                int Final = loLdcommon.moDataadapter.Fill(loMTFShortfall);
                // On success gcErrormessage also carries a message with the row count.
                loLdcommon.gcErrormessage = nameof(E.DataService_message_Line1) + loMTFShortfall.Rows.Count.ToString();
                // The connection is closed before returning; the finally block still disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                lcSqlcommand = null;
                loSebimtfxml?.Rows?.Clear();
                loSebimtfxml?.Dispose();
                loSebimtfxml = null;
                return loMTFShortfall;
            }
            catch (Exception loEx)
            {
                var lcStrackTrace6 = string.Empty;
                // Only text from the stack trace is added. If there is no match, or the match
                // starts at position 0, the message carries no location text.
                if (Regex.IsMatch(loEx.StackTrace, @"(?i).* at "))
                {
                    if (Regex.Match(loEx.StackTrace, @"(?i).* at ").Index > 0)
                    {
                        lcStrackTrace6 = loEx.StackTrace.Substring(Regex.Match(loEx.StackTrace, @"(?i).* at ").Index + 6);
                    }
                }

                loLdcommon.gcErrormessage = nameof(E.Data_Services) + loEx.Message + Environment.NewLine + nameof(E.Error_occured_in) + System.Reflection.MethodBase.GetCurrentMethod().Name + nameof(E._in_line_number) + lcStrackTrace6;
                 if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                // lcSqlcommand holds the last statement text built: the update command name if the
                // update failed, or the select text if the select failed.
                loLdcommon.WriteToErrorLog(nameof(E.MTF_Shortfall), loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcommand);
                return null;
            }
            finally
            {
                // The finally block runs on every path, including the early returns, and releases
                // the adapter and the connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
