/*
 * Runs one Oracle query for an equity product and returns either holding rows or pledge cash rows,
 * chosen by a flag, as a DataTable. Before querying, the method checks the shared connection, the
 * process bitness, the product code and the product type. On any failed check it sets an error
 * message on the shared ldclasslibrary object and returns null. Otherwise it builds the SQL for
 * one branch, binds named parameters and fills the table through an adapter held on that same
 * object. On every exit the finally block disposes the adapter and the connection and clears both
 * fields, so a new connection must be assigned before the next call.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Globalization;
using System.Reflection;
using Microsoft.VisualBasic;
using BLL;
using Ldcommon;

namespace sebimtftransfer
{
public partial class Transactiontransfer : BllDisposable
{
/// <summary>
/// A tnMarksebimtffirst of 1 selects the holding query, and any other value, including 0 or
/// negatives, selects the pledge query. The settlement arguments feed four exchange, book type and
/// settlement combinations that both queries filter on.
/// </summary>
public DataTable Sebimtfglobalpositions(ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype, DateTime tdTransactiondate, DateTime tdPreviousdate, DateTime tdVardate, string tcExchangecode,
string tcBooktypecode, int tnSettlement, string tcSqExchangecode, string tcSqbooktypcode, int tnSqsettlement, DateTime tdGlobalstartdate, int tnMarksebimtffirst, DateTime tdFundedstockdate, DateTime tdSqoffdate, string tcT1Booktypecode, int tnT1Settlement, string tcT1Sqbooktypcode, int tnT1Sqsettlement)
{
// This is declared outside the try so the catch block can pass the SQL built so far to the error
// log. It is empty if the failure happens before the query is built.
string lcSql = string.Empty;
DataTable loDatatable = new DataTable();

try
{
// The caller must open gcConn first. Returning here still runs the finally block, which disposes
// the connection and sets it to null.
if (loLdcommon.gcConn.State != ConnectionState.Open)
{
loLdcommon.gcErrormessage = "Server is not connected";
return null;
}

// Only a 32-bit process on a 64-bit OS is rejected. A 32-bit OS passes this check.
if (Environment.Is64BitOperatingSystem)
{
if (Environment.Is64BitProcess == false)
{
loLdcommon.gcErrormessage = "You may installed 32-bit Anwesha. Please install 64-bit Anwesha to export file Please Visit Siliguri For Upgradation.";
if (loLdcommon.gcConn.State == ConnectionState.Open)
loLdcommon.gcConn.Close();
return null;
}
}

if (tnProductcode == 0)
{
loLdcommon.gcErrormessage = "Select any Product";
if (loLdcommon.gcConn.State == ConnectionState.Open)
loLdcommon.gcConn.Close();
return null;
}

// The value is trimmed and then must equal "EQ" exactly, so " EQ " passes and "eq" fails. A null
// value throws inside the try and is reported through the catch block.
if (tcProducttype.Trim() != "EQ")
{
loLdcommon.gcErrormessage = "Export to Sebimtf is only apllicable for Equity products";
if (loLdcommon.gcConn.State == ConnectionState.Open)
loLdcommon.gcConn.Close();
return null;
}

// *****************
// FETCH TABLE DATA
// *****************
lcSql = string.Empty;
// The outer SELECT DISTINCT reads 19 columns from the derived table a, so both inner branches must
// expose every one of these names.
lcSql = "Select ";
lcSql = lcSql + "distinct";
lcSql = lcSql + " a.tractid,";
lcSql = lcSql + " a.acctno,";
lcSql = lcSql + " a.idenno,";
lcSql = lcSql + " a.idencode,";
lcSql = lcSql + " a.chqamt,";
lcSql = lcSql + " a.cleardate,";
lcSql = lcSql + " a.eqpboid,";
lcSql = lcSql + " a.exchangecode,";
lcSql = lcSql + " a.scripcode,";
lcSql = lcSql + " a.isincode,";
lcSql = lcSql + " a.marketsegment,";
lcSql = lcSql + " a.sltaggrtype,";
lcSql = lcSql + " a.reqty,";
lcSql = lcSql + " a.r_h,";
lcSql = lcSql + " a.datatype,";
lcSql = lcSql + " a.numbercode,";
lcSql = lcSql + " a.bankcode,";
lcSql = lcSql + " a.sebimtf_bankcode,";
lcSql = lcSql + " a.pAmount";

if (tnMarksebimtffirst == 1) // HOLDING
{
lcSql = lcSql + " from (";
lcSql = lcSql + " select";
lcSql = lcSql + " 0 chqamt,";
lcSql = lcSql + " a.exchangecode,";
lcSql = lcSql + " a.cleardate,";
lcSql = lcSql + " a.scripcode,";
lcSql = lcSql + " a.qty,";
lcSql = lcSql + " b.isincode,";
lcSql = lcSql + " b.marketsegment,";
lcSql = lcSql + " transtranid tractid,";
lcSql = lcSql + " a.acctno,";
lcSql = lcSql + " d.rcheno eqpboid,";
lcSql = lcSql + " 'R' reqty,";
lcSql = lcSql + " ' ' sltaggrtype,";
lcSql = lcSql + " '' R_H,";
lcSql = lcSql + " 'HL' DataType, ";
lcSql = lcSql + " c.ddpmid numbercode, c.idenno, c.idencode,";
lcSql = lcSql + " nvl(sebimtfcode,'')bankcode,c.bankcode sebimtf_bankcode,0 pAmount ";

lcSql = lcSql + " from settlement a, eqmaster b,client1 c, deliverydp d, sebimtf_bankwise_mapping e";
// Together with the funded stock date condition below, this keeps clear dates after the funded
// stock date and up to the var date. For example, a funded date of 01/Mar and a var date of 10/Mar
// keeps 02/Mar through 10/Mar.
lcSql = lcSql + " where a.cleardate <= to_date(:pVardate,'dd/mon/yyyy')";
lcSql = lcSql + " and a.exchangecode = b.exchangecode";
lcSql = lcSql + " and a.scripcode    = b.scripcode";
lcSql = lcSql + " and upper(b.tagfor) = A.Producttype";
lcSql = lcSql + " and b.eqboid       = d.eqboid";
lcSql = lcSql + " and c.ddpmid       = d.ddpmid";
lcSql = lcSql + " and c.bankcode     = e.b_bankcode ";
lcSql = lcSql + " and a.acctno       is not null";
lcSql = lcSql + " and a.firmnumber   = :pFirmnumber";
lcSql = lcSql + " and a.inputdate    <= to_date(:pVardate,'dd/mon/yyyy') ";
lcSql = lcSql + " and a.cleardate    > to_date(:pFundedstockdate,'dd/mon/yyyy')";
lcSql = lcSql + " and a.trtype       in (8,9,0,60)";
lcSql = lcSql + " and a.orderno      = '0000000000'";
// Four combinations are accepted: main, square-off, T1 square-off and T1 main. The T1 square-off
// combination reuses the square-off exchange code.
lcSql = lcSql + " and ((a.exchangecode = :pExchangecode and a.booktypecode = :pBooktypecode";
lcSql = lcSql + " and a.settlementno = :pSettlement) or (a.exchangecode = :pSqexchangecode";
lcSql = lcSql + " and a.booktypecode = :pSqbooktypecode and a.settlementno = :pSqsettlement)";
lcSql = lcSql + " or (a.exchangecode = :pSqexchangecode";
lcSql = lcSql + " and a.booktypecode = :pT1sqbooktypecode and a.settlementno = :pT1sqsettlement)";
lcSql = lcSql + " or (a.exchangecode = :pExchangecode and a.booktypecode = :pT1booktypecode";
lcSql = lcSql + " and a.settlementno = :pT1settlement))";
lcSql = lcSql + " and a.acctype      not in ('RS','PC','R','WC')";
// A client aggregate type of 'P' counts as RG whatever sltaggrtype holds. Otherwise sltaggrtype
// itself must be 'RG'.
lcSql = lcSql + " and decode(a.cltaggrtype,'P','RG',a.sltaggrtype)='RG'";
lcSql = lcSql + " and nvl(a.umid,' ')||nvl(a.delorout,' ')||nvl(a.umrefid,' ')<>' '";
// *****************************
// StockPer With Duplicate Scrip
// *****************************
lcSql = lcSql + " union all";
lcSql = lcSql + " select ";
lcSql = lcSql + " 0 chqamt,";
lcSql = lcSql + " exchangecode,";
// Stockper rows report their clear date one day after tdate.
lcSql = lcSql + " tdate + 1 cleardate,";
lcSql = lcSql + " scripcode,";
lcSql = lcSql + " pos qty,";
lcSql = lcSql + " isincode,";
lcSql = lcSql + " marketsegment,";
lcSql = lcSql + " exchboid tractid,";
lcSql = lcSql + " '1234567890123456' acctno,";
lcSql = lcSql + " boid eqpboid,";
lcSql = lcSql + " 'R' reqty," +
" ' ' sltaggrtype,";
lcSql = lcSql + " '' R_H,";
lcSql = lcSql + " 'HL' DataType,";
lcSql = lcSql + " 0 numbercode, idenno, idencode,";
lcSql = lcSql + " '' bankcode,'' sebimtf_bankcode ,0 pAmount ";
lcSql = lcSql + " from stockper ";
// This part binds no parameters, so its rows are not limited by firm, date or settlement.
lcSql = lcSql + " where DISTMODE <> 'RS'";
lcSql = lcSql + " and eqboid is not null";
lcSql = lcSql + " and exchboid is not null";
lcSql = lcSql + " and r_h = 'R'";
lcSql = lcSql + " ) a";
}
else
{
lcSql = lcSql + " from (select distinct";
lcSql = lcSql + " '0000000000000' tractid,";
lcSql = lcSql + " '1234567890123456' acctno,";
lcSql = lcSql + " acno idenno,'04'  idencode,";
lcSql = lcSql + " debitamt chqamt,";
// A null tradeamt becomes 01/JAN/1900 in the clear date column.
lcSql = lcSql + " nvl(tradeamt,TO_DATE('01/JAN/1900', 'DD/MON/YYYY')) cleardate,";
lcSql = lcSql + " ' ' eqpboid,";
lcSql = lcSql + " exchcode exchangecode,";
lcSql = lcSql + " '-1' scripcode,";
lcSql = lcSql + " '' isincode,";
lcSql = lcSql + " 'CM' marketsegment,";
lcSql = lcSql + " ' ' sltaggrtype,";
lcSql = lcSql + " 'C' reqty,";
lcSql = lcSql + " ' ' R_H,";
lcSql = lcSql + " 'P' DataType, ";
lcSql = lcSql + " 0 numbercode,";
// Oracle ROUND with no precision gives whole numbers, so 1234.5 becomes 1235.
lcSql = lcSql + " bankcode,sebimtf_bankcode,round(pAmount) pAmount ";
lcSql = lcSql + " from ";
lcSql = lcSql + " sebim_exp_margin";
lcSql = lcSql + " where";
lcSql = lcSql + " firmnumber  = :pFirmnumber ";
lcSql = lcSql + " and eColumn      ='CH' ";
lcSql = lcSql + " and ((exchcode = :pExchangecode and booktypecode = :pBooktypecode";
lcSql = lcSql + " and settlementno = :pSettlement) or (exchcode = :pSqexchangecode";
lcSql = lcSql + " and booktypecode = :pSqbooktypecode and settlementno = :pSqsettlement)";
lcSql = lcSql + " or (exchcode = :pSqexchangecode";
lcSql = lcSql + " and booktypecode = :pT1sqbooktypecode and settlementno = :pT1sqsettlement)";
lcSql = lcSql + " or (exchcode = :pExchangecode and booktypecode = :pT1booktypecode";
lcSql = lcSql + " and settlementno = :pT1settlement))";
lcSql = lcSql + " and tradeamt      = :pTransactiondate ";
lcSql = lcSql + " ) a";
}

// ******************
// EXECUTE TABLE DATA
// ******************

OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
// Binding by name is needed because names such as pExchangecode occur more than once and in a
// different order in each branch. Positional binding would match parameters to placeholders by
// their order of appearance.
loCommand.BindByName = true;
loCommand.Parameters.Add("pFirmnumber", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
loCommand.Parameters.Add("pExchangecode", OracleDbType.Varchar2).Value = tcExchangecode;
loCommand.Parameters.Add("pBooktypecode", OracleDbType.Varchar2).Value = tcBooktypecode;
// Settlement numbers are bound as text to match the Varchar2 type.
loCommand.Parameters.Add("pSettlement", OracleDbType.Varchar2).Value = tnSettlement.ToString();
loCommand.Parameters.Add("pSqexchangecode", OracleDbType.Varchar2).Value = tcSqExchangecode;
loCommand.Parameters.Add("pSqbooktypecode", OracleDbType.Varchar2).Value = tcSqbooktypcode;
loCommand.Parameters.Add("pSqsettlement", OracleDbType.Varchar2).Value = tnSqsettlement.ToString();
loCommand.Parameters.Add("pT1sqbooktypecode", OracleDbType.Varchar2).Value = tcT1Sqbooktypcode;
loCommand.Parameters.Add("pT1sqsettlement", OracleDbType.Varchar2).Value = tnT1Sqsettlement.ToString();
loCommand.Parameters.Add("pT1booktypecode", OracleDbType.Varchar2).Value = tcT1Booktypecode;
loCommand.Parameters.Add("pT1settlement", OracleDbType.Varchar2).Value = tnT1Settlement.ToString();
// Only the date parameters that the chosen branch's SQL refers to are added.
if (tnMarksebimtffirst == 1)
{
// The format must line up with Oracle's 'dd/mon/yyyy' in the SQL. The fifth of March becomes
// "05/Mar/" plus the four-digit year. The month text comes from the invariant culture, whatever
// the process culture.
loCommand.Parameters.Add("pVardate", OracleDbType.Varchar2).Value = tdVardate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture);
loCommand.Parameters.Add("pFundedstockdate", OracleDbType.Varchar2).Value = tdFundedstockdate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture);
}
else
{
loCommand.Parameters.Add("pTransactiondate", OracleDbType.Varchar2).Value = tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture);
}

// The adapter is stored on the shared object so the finally block can dispose it.
loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
// Fill adds one row per distinct result row and uses the connection that is already open.
int iRows = loLdcommon.moDataadapter.Fill(loDatatable);
// The fixed table name lets callers identify the returned table.
loDatatable.TableName = "Sebimtf_holding_and_pledge";

// The connection is closed before returning, and the finally block then disposes it.
if (loLdcommon.gcConn.State == ConnectionState.Open)
loLdcommon.gcConn.Close();
lcSql = null;
return loDatatable;
}
catch (Exception ex)
{
// This pulls the number after the first ":line" out of the stack trace for the message. It stays 0
// when the trace does not end with a ":line N" suffix.
int RowNumber = 0;
if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+$"))
if (Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Index) > 0)
Int32.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6), "^\\d+").Value, out RowNumber);
// The message combines the exception text, this method's name and the extracted line number, which
// is 0 when none is found.
loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Error Line: " + MethodBase.GetCurrentMethod().Name + " " + RowNumber;
if (loLdcommon.gcConn.State == ConnectionState.Open)
loLdcommon.gcConn.Close();
// The user id and login IP address are joined with no separator into a single log argument.
loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
// Null tells the caller that the call failed, and gcErrormessage holds the reason.
return null;
}
finally
{
// This block runs after every return above, including the validation returns. It leaves both
// gcConn and moDataadapter null.
if (loLdcommon.moDataadapter != null)
loLdcommon.moDataadapter.Dispose();
loLdcommon.moDataadapter = null;
if (loLdcommon.gcConn != null)
loLdcommon.gcConn.Dispose();
loLdcommon.gcConn = null;
}
}
}
}
