/*
 * Reads a risk XML file, sends each positive total-risk value with its ISIN to the database
 * through one array-bound stored-procedure call, then runs a second procedure with no arguments.
 * After that it queries the shortfall gap table, joined to three other tables, and returns the
 * result as a DataTable. All work runs on the connection held by the ldclasslibrary argument,
 * which must already be open. Status and errors go back through its gcErrormessage field, and a
 * null return means failure or nothing to process. The finally block disposes that connection and
 * the data adapter on every path, so each call uses up the connection and the caller must supply a
 * new one.
 */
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
    public partial class mtfshort : BllDisposable
    {
        /// <summary>
        /// Returns the filled shortfall table, or null after setting loLdcommon.gcErrormessage. The
        /// connection is read at the next line, before the try block, so a null gcConn throws to
        /// the caller instead of being logged.
        /// </summary>
        public DataTable Malphodo(DateTime tdTransactiondate, ldclasslibrary loLdcommon, DateTime tdMarketdate, string tcSebimtfxmlfile)
        {
            var lcSqlcommand = string.Empty;
            var loCommand = loLdcommon.gcConn.CreateCommand();
            try
            {

                // Only a 32-bit process on a 64-bit OS is rejected. A 64-bit process, or any
                // process on a 32-bit OS, goes on.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = nameof(MalphodoNames.DataService_App_Is_32_bit_instead_of_64_bit);
                    return null;
                }


                // The method never opens the connection itself; any state other than Open ends the
                // call here, and the finally block still disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = nameof(MalphodoNames.Connection_is_not_open);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                if (string.IsNullOrEmpty(tcSebimtfxmlfile))
                {
                    loLdcommon.gcErrormessage = nameof(MalphodoNames.DataService_XML_file_not_provided);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                // The error text is the file path placed between two fixed message pieces, so the
                // caller can see which path was missing.
                if (!File.Exists(tcSebimtfxmlfile))
                {
                    loLdcommon.gcErrormessage = nameof(MalphodoNames.DataService_XML_file_not_exist1) + tcSebimtfxmlfile +nameof(MalphodoNames.DataService_XML_file_not_exist2);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                // DataTable.ReadXml needs the schema inside the file, since a DataTable cannot
                // infer one. A file without it throws and lands in the catch block.
                var loSebimtfxml = new DataTable();
                var llSebimtfxml = loSebimtfxml.ReadXml(tcSebimtfxmlfile);
                var laMaxpoidisin = new List<string>();
                var laMaxpovalueatrisk = new List<double>();

                for (int i = 0; i <= loSebimtfxml.Rows.Count - 1; i++)
                {
                    if (Convert.ToDouble(loSebimtfxml.Rows[i][nameof(MalphodoNames.TOTRSKTOBECOLT)]) > 0)
                    {
                        laMaxpoidisin.Add(Convert.ToString(loSebimtfxml.Rows[i][nameof(MalphodoNames.ISIN)]));
                        laMaxpovalueatrisk.Add(Math.Abs(Convert.ToDouble(loSebimtfxml.Rows[i][nameof(MalphodoNames.TOTRSKTOBECOLT)])));
                    }
                }
                // With no positive-risk row, neither procedure runs and no query is made. The
                // method returns null with a message saying no delivery obligation was found.
                if (laMaxpoidisin.Count != 0)
                {
                    // Each ISIN is bound as a fixed-length Char of size 10, and the risk values as
                    // Double, one array element per collected row.
                    OracleParameter loPoArrayIsin = new OracleParameter(nameof(MalphodoNames.MAX_POI_ISIN), OracleDbType.Char, 10, ParameterDirection.Input);
                    OracleParameter loMaxPOIVAR = new OracleParameter(nameof(MalphodoNames.MAX_POI_VAR), OracleDbType.Double);
                    lcSqlcommand = nameof(MalphodoNames.UPDATE_SEBIMTFPORISK);
                    loCommand.CommandText = lcSqlcommand;
                    loCommand.CommandType = CommandType.StoredProcedure;
                    // BindByName matches parameters to procedure arguments by name, not position,
                    // so the parameter names must match the procedure's argument names.
                    // ArrayBindCount makes one ExecuteNonQuery run the procedure once for each
                    // array element, e.g. twice in the two-row example above.
                    loCommand.BindByName = true;
                    loCommand.ArrayBindCount = Convert.ToInt32(laMaxpoidisin.Count());
                    loPoArrayIsin.Value = laMaxpoidisin.ToArray();
                    loMaxPOIVAR.Value = laMaxpovalueatrisk.ToArray();
                    loCommand.Parameters.Clear();
                    loCommand.Parameters.Add(loPoArrayIsin);
                    loCommand.Parameters.Add(loMaxPOIVAR);
                    int MOPO = loCommand.ExecuteNonQuery();
                    // The second procedure reuses the same command, so the parameters are cleared
                    // and ArrayBindCount is reset to 0. This makes it run once with no arguments,
                    // after the risk values have been written. The row counts returned by both
                    // calls are not checked.
                    loCommand.CommandText = nameof(MalphodoNames.UPDATE_MTFSHORTFALLGAP);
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
                    loLdcommon.gcErrormessage = nameof(MalphodoNames.DataService_No_DeliveryObligation_found_forshortfall_calculation);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loSebimtfxml?.Rows?.Clear();
                    loSebimtfxml?.Dispose();
                    loSebimtfxml = null;
                    return null;
                }

                // The lists are emptied before the select is built. lcSqlcommand is reset so that
                // an error log written from here on records the select text rather than the
                // procedure name.
                laMaxpoidisin?.Clear();
                laMaxpovalueatrisk?.Clear();
                lcSqlcommand = string.Empty;

                // nameof yields the member's identifier text, so each nameof(MalphodoNames.X) puts the literal
                // X into the SQL; renaming a member of E changes the query. Chr(39) is a single
                // quote.
                lcSqlcommand = $@"{nameof(MalphodoNames.SELECT)} {nameof(MalphodoNames.DISTINCT)} {Strings.Chr(39)} ### {Strings.Chr(39)}||MOD1.{nameof(MalphodoNames.QUANTITY)} {nameof(MalphodoNames.MIT_firmnumber)},";
                // Each of these text columns is the literal ' ### ' in front of the value.
                // Oracle's || turns the number or date into text, so a quantity of 100 comes out
                // as ' ### 100'.
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)}||MOD1.{nameof(MalphodoNames.DELIVERY_SETTLEMENTIDENTIFIER)} {nameof(MalphodoNames.MIT_settlementid)},";
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)}||MOD1.{nameof(MalphodoNames.SECURITYCODE)} {nameof(MalphodoNames.MIT_securityno)},";
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)}||MOD1.{nameof(MalphodoNames.FROM_DATE)} {nameof(MalphodoNames.MIT_fromdate)},";
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)}||MOD1.{nameof(MalphodoNames.TO_DATE)} {nameof(MalphodoNames.MIT_todate)},";
                // Maps the shortfall type: D stays D, P or TD becomes P, and L or TL becomes L.
                // Any other code gives a NULL CASE result. Because Oracle's || treats NULL as
                // empty, the column then holds just the two ' ### ' markers.
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)}||CASE ";
                lcSqlcommand += $@"WHEN MOD1.{nameof(MalphodoNames.TYPEOFSHORTFALL)} IN {Strings.Chr(39)}{nameof(MalphodoNames.D)}{Strings.Chr(39)} THEN {Strings.Chr(39)}{nameof(MalphodoNames.D)}{Strings.Chr(39)} ";
                lcSqlcommand += $@"WHEN MOD1.{nameof(MalphodoNames.TYPEOFSHORTFALL)} IN ({Strings.Chr(39)}{nameof(MalphodoNames.P)}{Strings.Chr(39)},{Strings.Chr(39)}{nameof(MalphodoNames.TD)}{Strings.Chr(39)}) THEN {Strings.Chr(39)}{nameof(MalphodoNames.P)}{Strings.Chr(39)}";
                lcSqlcommand += $@"WHEN MOD1.{nameof(MalphodoNames.TYPEOFSHORTFALL)} IN ({Strings.Chr(39)}{nameof(MalphodoNames.L)}{Strings.Chr(39)},{Strings.Chr(39)}{nameof(MalphodoNames.TL)}{Strings.Chr(39)})  THEN {Strings.Chr(39)}{nameof(MalphodoNames.L)}{Strings.Chr(39)} END||";
                lcSqlcommand += $@"{Strings.Chr(39)} ### {Strings.Chr(39)} {nameof(MalphodoNames.MIT_typeofshortfall)},";
                // ROUND_FUN is inserted as the function name, and 5 is the number of decimal
                // places. For example, 1.234567 becomes 1.23457.
                lcSqlcommand += $@"{nameof(MalphodoNames.ROUND_FUN)}(MOD1.{nameof(MalphodoNames.SHORTFALLQTY)},5) {nameof(MalphodoNames.MIT_shortfallqty)},";
                lcSqlcommand += $@"{nameof(MalphodoNames.ROUND_FUN)}(MOD1.{nameof(MalphodoNames.SHORTFALLVALUETOBECOL)},5) {nameof(MalphodoNames.MIT_shortfallvalue)},";
                lcSqlcommand += $@"{nameof(MalphodoNames.ROUND_FUN)}(MOD1.{nameof(MalphodoNames.MARKETPRICEPERSHARE)},5) {nameof(MalphodoNames.MIT_marketprice)},";
                lcSqlcommand += $@"{nameof(MalphodoNames.ROUND_FUN)}(MOD1.{nameof(MalphodoNames.OBLIGATIONRISKPERUNIT)},5) {nameof(MalphodoNames.MIT_risk)},";
                lcSqlcommand += $@"{nameof(MalphodoNames.ROUND_FUN)}(MOD1.{nameof(MalphodoNames.TOTALRISKTOBECOL)},5) {nameof(MalphodoNames.MIT_totalrisk)},";
                // From here on, columns pass through unrounded under MIT_ aliases. The last five
                // come from the joined tables and are null where no joined row matched.
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.SETTLEMENTSTATUS)} {nameof(MalphodoNames.MIT_settlementstatus)},";
                lcSqlcommand += $@"{nameof(MalphodoNames.ROUND_FUN)}(MOD1.{nameof(MalphodoNames.QUANTITY)},5) {nameof(MalphodoNames.MIT_quantity)},";
                lcSqlcommand += $@"{nameof(MalphodoNames.ROUND_FUN)}(MOD1.{nameof(MalphodoNames.CASHMARKETVALUESHORTFALL)},5) {nameof(MalphodoNames.MIT_cashmktvalueshortfall)},";
                lcSqlcommand += $@"{nameof(MalphodoNames.ROUND_FUN)}(MOD1.{nameof(MalphodoNames.TRANSACTIONPRICE)},5) {nameof(MalphodoNames.MIT_transactionprice)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.DELRECFLAG)} {nameof(MalphodoNames.MIT_delrecflag)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.PARTICIPANTSTATUS)} {nameof(MalphodoNames.MIT_participantstatus)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.BUYSELLINDICATOR)} {nameof(MalphodoNames.MIT_buysellindicator)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.CPCODE)} {nameof(MalphodoNames.MIT_cpcode)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.ORDERTYPE)} {nameof(MalphodoNames.MIT_ordertype)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.PROVISIONOFSECTION)} {nameof(MalphodoNames.MIT_usrtxt)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.GROUPCODE)} {nameof(MalphodoNames.MIT_groupid)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.ERRORCODE)} {nameof(MalphodoNames.MIT_errorcode)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.BASE_COL_INSTRUMENTCATEGORY)} {nameof(MalphodoNames.MIT_ScripType)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.BASE_COL_REMARKS)} {nameof(MalphodoNames.MIT_Remarks)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.BASE_COL_FROMDATE)} {nameof(MalphodoNames.MIT_FINSEC_DOWNLOAD_DATE)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.MIT_SETTLEMENTTYPE)} {nameof(MalphodoNames.MIT_SETTLEMENT_TYPE)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.DELEVERY_OBLIG_REF_NUM)} {nameof(MalphodoNames.MIT_DelAdvanceNumber)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.TRANSACTIONDATE)} {nameof(MalphodoNames.MIT_TransDate)},";
                lcSqlcommand += $@"MOD1.{nameof(MalphodoNames.MIT_SETTLETOUT_ACTIVITYDATE)} {nameof(MalphodoNames.MIT_SETTLETOUT_ACTIVITYDATE)}";
                lcSqlcommand += $@" {nameof(MalphodoNames.FROM)} ";
                // The inner query is aliased MOD1 by the text that follows. SHORTFALLVALUE is
                // selected twice: once unrounded as SHORTFALLVALUETOBECOL, and once rounded as
                // CASHMARKETVALUESHORTFALL. TOTALRISKTOBECOLT is renamed TOTALRISKTOBECOL, which
                // is the name the outer select reads. The three LEFT OUTER JOINs keep every gap
                // row even without a match. The base table is matched on participant, security,
                // settlement and TO_DATE with its time part removed by trunc. The transaction
                // table is matched on the obligation reference number. The allocation table is
                // matched on security, firm and settlement.
                lcSqlcommand +=
                $@"(SELECT DISTINCT {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.QUANTITY)} {nameof(MalphodoNames.QUANTITY)}--Col1 = MTFSHORTFALLQTY 
                ,{nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SETTLEMENTID)} {nameof(MalphodoNames.DELIVERY_SETTLEMENTIDENTIFIER)},
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.PROCESSID)} {nameof(MalphodoNames.Processid)},
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SETTLEMENTSTATUS)} {nameof(MalphodoNames.SETTLEMENTSTATUS)},
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.CPCODE)} {nameof(MalphodoNames.CPCODE)},--Col4=COUNTER_PARTY_CODE
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.ORDERTYPE)} {nameof(MalphodoNames.ORDERTYPE)},
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.PROVISIONOFSECTION)} {nameof(MalphodoNames.PROVISIONOFSECTION)},
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.PARTICIPANTCODE)} {nameof(MalphodoNames.MIT_firmnumber)},--Col8= PARTICIPANTCODE 
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SECURITYCODE)} {nameof(MalphodoNames.SECURITYCODE)},--Col9 = SECURITY_CODE
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SCRIPVALUE)} {nameof(MalphodoNames.SCRIPVALUE)},
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.GROUPCODE)} {nameof(MalphodoNames.GROUPCODE)}, --Col12 = GROUP_CODE
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.DELRECFLAG)} {nameof(MalphodoNames.DELRECFLAG)}, --Col13 = DELVERY_RECIEVE_FLAG
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.FROM_DATE)} {nameof(MalphodoNames.FROM_DATE)},
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.TO_DATE)} {nameof(MalphodoNames.TO_DATE)},--Col16
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.TYPEOFSHORTFALL)} {nameof(MalphodoNames.TYPEOFSHORTFALL)},
                round({nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SHORTFALLQTY)},5) {nameof(MalphodoNames.SHORTFALLQTY)},
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SHORTFALLVALUE)} {nameof(MalphodoNames.SHORTFALLVALUETOBECOL)},--Col19 = MTFSHORTFALLVALUETOBECOLLECT
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.PARTICIPANTSTATUS)} {nameof(MalphodoNames.PARTICIPANTSTATUS)},  --Col20 = PARTICIPANTSTATUS
                round({nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.MARKETPRICEPERSHARE)},5) {nameof(MalphodoNames.MARKETPRICEPERSHARE)}, --Col21 = MARKETPRICEPERSHARE
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.BUYSELLINDICATOR)} {nameof(MalphodoNames.BUYSELLINDICATOR)}, --Col22 =BUYSELLINDICATOR
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.ERRORCODE)} {nameof(MalphodoNames.ERRORCODE)},
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.TOTALRISKTOBECOLT)} {nameof(MalphodoNames.TOTALRISKTOBECOL)},--Col23 =TOTALRISKTOBECOLT
                round({nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.OBLRSK)},5) {nameof(MalphodoNames.OBLIGATIONRISKPERUNIT)}, --Col24 = OBLRSK
                round({nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SHORTFALLVALUE)},5) {nameof(MalphodoNames.CASHMARKETVALUESHORTFALL)}, --CASHMARKETVALUESHORTFALL
                round({nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.RISKPERC)},5) {nameof(MalphodoNames.RISKPERC)}, --Col25 = RISKPERC
                round({nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.TRANSACTIONPRICE)},5) {nameof(MalphodoNames.TRANSACTIONPRICE)}, --Col26 = TRANSACTIONPRICE
                {nameof(MalphodoNames.Base_col_table)}.{nameof(MalphodoNames.BASE_COL_INSTRUMENTCATEGORY)} {nameof(MalphodoNames.BASE_COL_INSTRUMENTCATEGORY)},
                {nameof(MalphodoNames.Base_col_table)}.{nameof(MalphodoNames.BASE_COL_REMARKS)} {nameof(MalphodoNames.BASE_COL_REMARKS)},
                {nameof(MalphodoNames.Base_col_table)}.{nameof(MalphodoNames.BASE_COL_FROMDATE)} {nameof(MalphodoNames.BASE_COL_FROMDATE)},
                {nameof(MalphodoNames.Base_col_table)}.{nameof(MalphodoNames.MIT_SETTLEMENTTYPE)} {nameof(MalphodoNames.MIT_SETTLEMENTTYPE)},
                {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.DELEVERY_OBLIG_REF_NUM)} {nameof(MalphodoNames.DELEVERY_OBLIG_REF_NUM)},
                {nameof(MalphodoNames.MC_PO_TRAN)}.{nameof(MalphodoNames.TRANSACTIONDATE)} {nameof(MalphodoNames.TRANSACTIONDATE)},
                {nameof(MalphodoNames.MIT_BSE_ACTIVITY_ALLOCATION)}.{nameof(MalphodoNames.MIT_SETTLETOUT_ACTIVITYDATE)} {nameof(MalphodoNames.MIT_SETTLETOUT_ACTIVITYDATE)}
                FROM {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}
                LEFT OUTER JOIN {nameof(MalphodoNames.Base_col_table)} ON({nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.PARTICIPANTCODE)} = {nameof(MalphodoNames.Base_col_table)}.{nameof(MalphodoNames.BASE_COL_PARTICIPANTCODE)}
                AND {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SECURITYCODE)} = {nameof(MalphodoNames.Base_col_table)}.{nameof(MalphodoNames.BASE_COL_SECURITY_CODE)}
                AND {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SETTLEMENTID)} = {nameof(MalphodoNames.Base_col_table)}.{nameof(MalphodoNames.BASE_COL_SETTLEMENTIDENTIFIER)}
                AND trunc({nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.TO_DATE)}) = {nameof(MalphodoNames.Base_col_table)}.{nameof(MalphodoNames.BASE_COL_TO_DATE)})
                LEFT OUTER JOIN {nameof(MalphodoNames.MC_PO_TRAN)} ON({nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.DELEVERY_OBLIG_REF_NUM)} = {nameof(MalphodoNames.MC_PO_TRAN)}.{nameof(MalphodoNames.TRANSACTIONOBLIGATIONREFNO)})
                LEFT OUTER JOIN {nameof(MalphodoNames.MIT_BSE_ACTIVITY_ALLOCATION)} ON({nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SECURITYCODE)} = {nameof(MalphodoNames.MIT_BSE_ACTIVITY_ALLOCATION)}.{nameof(MalphodoNames.MIT_SECURITY_NO)}
                AND {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.PARTICIPANTCODE)} = {nameof(MalphodoNames.MIT_BSE_ACTIVITY_ALLOCATION)}.{nameof(MalphodoNames.MIT_FIRMNUMBER)}
                AND {nameof(MalphodoNames.MTF_SHORTFALL_GAP)}.{nameof(MalphodoNames.SETTLEMENTID)} = {nameof(MalphodoNames.MIT_BSE_ACTIVITY_ALLOCATION)}.{nameof(MalphodoNames.MIT_SETTLEMENT_ID)})) ";
                // Keeps a row when both quantity and shortfall quantity are positive, or when both
                // market price and shortfall value are positive. A row with a zero quantity but a
                // priced positive shortfall value still passes.
                lcSqlcommand +=
               @" MOD1 WHERE((mod1.QUANTITY > 0 AND mod1.SHORTFALLQTY > 0) OR(mod1.MARKETPRICEPERSHARE > 0 AND mod1.SHORTFALLVALUETOBECOL > 0))";
                // ORDER BY 1 sorts on the first output column, which is the ' ### '-prefixed
                // quantity text. The order is by characters, so ' ### 100' sorts before ' ### 20'.
                lcSqlcommand += $@"{nameof(MalphodoNames.ORDER)} {nameof(MalphodoNames.BY)} 1 {nameof(MalphodoNames.ASC)}";

                // The adapter is stored on loLdcommon so the finally block can dispose it. Fill
                // runs on the connection that is already open.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                DataTable loMTFShortfall = new DataTable();
                int Final = loLdcommon.moDataadapter.Fill(loMTFShortfall);
                // On success, gcErrormessage carries a status message ending in the row count,
                // e.g. the fixed prefix followed by 42.
                loLdcommon.gcErrormessage = nameof(MalphodoNames.DataService_message_Line1) + loMTFShortfall.Rows.Count.ToString();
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
                // The greedy .* stops at line breaks, so the match covers the first stack-trace
                // line up to its last " at ". Text is taken 6 characters past the match start only
                // when the match does not begin at index 0. Otherwise lcStrackTrace6 stays empty.
                if (Regex.IsMatch(loEx.StackTrace, @"(?i).* at "))
                {
                    if (Regex.Match(loEx.StackTrace, @"(?i).* at ").Index > 0)
                    {
                        lcStrackTrace6 = loEx.StackTrace.Substring(Regex.Match(loEx.StackTrace, @"(?i).* at ").Index + 6);
                    }
                }

                // The message joins the fixed prefix, the exception text, a newline, this method's
                // name taken by reflection, and the trimmed stack-trace part.
                loLdcommon.gcErrormessage = nameof(MalphodoNames.Data_Services) + loEx.Message + Environment.NewLine + nameof(MalphodoNames.Error_occured_in) + System.Reflection.MethodBase.GetCurrentMethod().Name + nameof(MalphodoNames._in_line_number) + lcStrackTrace6;
                 if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                // lcSqlcommand holds whatever was last set at the time of failure: empty, the
                // first procedure name, or the select text. That value is logged with the stack
                // trace, firm number and user id joined to the login IP.
                loLdcommon.WriteToErrorLog(nameof(MalphodoNames.MTF_Shortfall), loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcommand);
                return null;
            }
            finally
            {
                // Runs after every return, early ones included. It disposes the adapter and then
                // the caller's connection and sets both to null, so loLdcommon.gcConn must be
                // replaced before any further database use.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
