/*
 * Reads delivery settlement rows for one firm and transaction date, turns them into several
 * batches of values, and writes those batches back to Oracle inside one transaction. When
 * tnCtclDefaultSquareoff is 1, a second read-and-write pass follows. The single method validates
 * its inputs, builds a query by string concatenation and fills loTrades. It then walks the rows
 * once, filling groups of parallel lists that are bound as arrays to reused OracleParameter
 * objects, one array-bound ExecuteNonQuery per non-empty group, on the same command and
 * transaction. The connection on the ldclasslibrary argument must be open on entry and is disposed
 * and set to null on every exit, so the caller needs a new connection before the next call.
 */
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using System.Linq;
using System.Data.Common;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BllDisposable
    {
        /// <summary>
        /// Returns a non-null string only when the whole run reaches Commit. It returns null on
        /// every validation failure, on an empty trade result when no square-off pass is asked for,
        /// and on any exception. The reason for a null return is left in loLdcommon.gcErrormessage.
        /// The out tables get a copy of the trade rows and, when that pass runs, the square-off
        /// rows.
        /// </summary>
        public string UpdateSebimtfsaletransfer(ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype,
                DateTime tdTransactiondate, string tcCashsettlementfilter, out DataTable tblTradedisplay,
            int tnMarksebimtffirst, int tnSebimtfinboth, int tnCtclDefaultSquareoff,
             string tcExchangecode, string tcBooktypecode, int tnSettlement, out DataTable tblProdmove,
             string tcT1Booktypecode, int tnT1Settlement, DateTime tdFundedstockdate, int tnMovenormalsaletomtf,
            DateTime tdTminus1date, int tnTodeliverforsale, DateTime tdPoadate, int tnIgnorefreestocks)
        {
            // C# requires out parameters to be assigned before any return, and setting both to
            // null first means every early return hands back null tables.
            tblTradedisplay = null;
            tblProdmove = null;
            // Declared before the try so the catch block can pass the last statement text to the
            // error log, whichever step was running when the exception was thrown.
            string lcSqlstatement = string.Empty;
            DataTable loDatatable;
            DataTable loTrades;
            OracleTransaction loOraTran;
            OracleCommand loCommand;
            // The lists below come in groups that are filled together in the row loop and bound
            // together as parameter arrays. Within a group every list must keep the same length,
            // because ArrayBindCount is taken from one list and applied to all arrays bound with
            // it.
            List<long> lnAccountnumbers;
            List<long> lnAccountnumbers1;
            List<double> lnTradequantity;
            List<string> lcBillinstrument;
            List<long> lnAccountnumber2;
            List<long> lnAccountnumber3;
            List<double> lnTradequantity2;
            List<string> lcBuydate;
            List<string> lcParitybook;
            List<int> lnProductcode;
            List<string> lcSettlementno;
            List<string> lcBookterminalid;
            List<string> lcTradeno;
            List<int> lnBookseriesno;
            List<string> lcParitybooktype;
            List<string> lcInvoiceno;
            List<int> lnExchcode;
            List<double> lnTransferrate;
            List<double> lnBrokerage;
            List<string> lcCashfuture;
            List<double> lnParityrate;
            List<int> lnFirmno;
            // The Key lists hold distinct trade identifiers, and lcTradekeys is the lookup list
            // used to skip combinations already stored. The Book, Settle and Link groups that
            // follow use the same pattern, with lcBookkeys, lcSettlekeys and lcLinkkeys as their
            // lookup lists.
            List<string> lcTradetype, lcTransferflag, lcKeyterminalid, lcKeytradeno, lcKeysettlement, lcTradekeys;
            List<int> lnKeyseries;
            List<string> lcBookparity, lcBookside, lcBookkeys, lcSettleparity, lcSettleside, lcSettlebook, lcSettlekeys, lcLinkterminalid;
            List<int> lnLinkseries;
            List<string> lcLinktradeno, lcLinksettlement, lcLinkkeys;
            // Per-row side value set inside the loop before the book and settlement keys are
            // built, so both keys for a row use the same value.
            string lcOpenbook;
            // Open quantity still left on a row after its closed quantities are taken off; it is
            // reset to zero for every row in both passes.
            double t1qty;
            // Shared parameter objects reused by every batch. Each batch clears the command's
            // parameter list, sets Value to fresh arrays, and adds back only the parameters its
            // statement needs.
            OracleParameter param, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11,
                param12, param13, param14, param15, param16, param17, param18, param19, param20, param21;
            // Everything below runs under one try, so any database or conversion error becomes a
            // null return with a logged message, and the finally block still runs.
            try
            {
                loDatatable = new DataTable();
                // The method does not open the connection itself. A closed connection ends the run
                // at once without calling Close, but the finally block still disposes it.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection did not get opened..";
                    return null;
                }

                // This check fails only when a 32-bit process runs on a 64-bit operating system;
                // on a 32-bit operating system the process bitness is not tested at all.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "This Application needs to be executed in x64 Mode..";
                        loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // A product code of zero is treated as no product chosen. Any other value is
                // copied into lnProductcode for each closed-quantity entry and written into some
                // of the statements below.
                if (tnProductcode == 0)
                {
                    loLdcommon.gcErrormessage = "Select at Least One Product...";
                    loLdcommon.gcConn.Close();
                    return null;
                }

                // Only SFUT passes. The value is trimmed before the comparison, so surrounding
                // spaces are accepted, but the comparison is case-sensitive, so a lower-case value
                // is rejected.
                if (tcProducttype.Trim() != "SFUT")
                {
                    loLdcommon.gcErrormessage = "Invaild Product Type Selected..";
                    loLdcommon.gcConn.Close();
                    return null;
                }

                loTrades = new DataTable();
                // A tnMarksebimtffirst of exactly 1 selects the direct query on the delivery
                // settlement table joined to accounts. Any other value builds the longer statement
                // in the else branch, whose parts depend on tnMovenormalsaletomtf,
                // tnIgnorefreestocks and tnTodeliverforsale.
                if (tnMarksebimtffirst == 1)
                {
                    lcSqlstatement = "Select a.firm_no,a.booking_terminal_id,a.book_series_number,a.booktype,";
                    lcSqlstatement += "a.settlement_number,getcontargundel(a.accountnumber) contargundel,a.firm_no_set new_firm_no ,";
                    lcSqlstatement += " a.trade_number,a.product_code,'' closedon,a.exchcode,a.billinstrument,";
                    lcSqlstatement += "a.reference_number, a.trade_quantity,a.trade_type,a.trade,a.paritybooktype,";
                    lcSqlstatement += "a.parity_firm_no,a.parityrate, a.invoice_number,a.internalreference,";
                    lcSqlstatement += "a.cashfuturecurr, a.accountnumber,a.buydate,a.transferrate, a.brokerage,";
                    lcSqlstatement += "a.tendertransactiondate,a.billingissettlementnumber,0 closeqty,nvl(parity_booktype,'') paritybook from ";
                    lcSqlstatement += "securities.deliverysettlement a, accounts b where a.accountnumber=b.accountnumber and ";
                    lcSqlstatement += "";
                    // tcCashsettlementfilter is appended directly after the firm number with no
                    // separator. It must therefore be either empty or a SQL fragment that begins
                    // with its own space and connective, or the statement will not parse.
                    lcSqlstatement += "nvl(b.cust_pro, '*') <> 'P' and a.firm_no = " + loLdcommon.gcFirmnumber + tcCashsettlementfilter;
                    lcSqlstatement += " and a.documenttype='S' and a.tendertransactiondate = to_date('";
                    // The date is written as day/month/year text and read back in Oracle through
                    // the matching to_date mask, so the .NET format string and the mask must
                    // change together.
                    lcSqlstatement += tdTransactiondate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                    lcSqlstatement += "";
                }
                else
                {
                    // This branch repeats the select list and adds the POA date, the T-1 date and
                    // the two numeric switches as literal text in the statement.
                    lcSqlstatement = "Select a.firm_no,a.booking_terminal_id,a.book_series_number,a.booktype,";
                    lcSqlstatement += "a.settlement_number,getcontargundel(a.accountnumber) contargundel,a.firm_no_set new_firm_no ,";
                    lcSqlstatement += " a.trade_number,a.product_code,'' closedon,a.exchcode,a.billinstrument,";
                    lcSqlstatement += "a.reference_number, a.trade_quantity,a.trade_type,a.trade,a.paritybooktype,";
                    lcSqlstatement += "a.parity_firm_no,a.parityrate, a.invoice_number,a.internalreference,";
                    lcSqlstatement += "a.cashfuturecurr, a.accountnumber,a.buydate,a.transferrate, a.brokerage,";
                    lcSqlstatement += "a.tendertransactiondate,a.billingissettlementnumber,0 closeqty,nvl(parity_booktype,'') paritybook from ";
                    lcSqlstatement += "securities.deliverysettlement a, accounts b where a.accountnumber=b.accountnumber and ";
                    lcSqlstatement += "";
                    lcSqlstatement += "a.reference_number, a.trade_quantity,a.trade_type,a.trade,a.paritybooktype,";
                    lcSqlstatement += "a.parity_firm_no,a.parityrate, a.invoice_number,a.internalreference,";
                    lcSqlstatement += "";
                    lcSqlstatement += "a.tendertransactiondate,a.billingissettlementnumber,0 closeqty,nvl(parity_booktype,'') paritybook from ";
                    lcSqlstatement += "";
                    // With tnMovenormalsaletomtf at 0 the rows are limited to booking terminal
                    // SEBIMTF; any other value leaves this condition out here and again further
                    // down.
                    if (tnMovenormalsaletomtf == 0)
                    {
                        lcSqlstatement += " and a.booking_terminal_id='SEBIMTF'";
                    }
                    lcSqlstatement += "";
                    lcSqlstatement += "nvl(b.cust_pro, '*') <> 'P' and a.firm_no = " + loLdcommon.gcFirmnumber + tcCashsettlementfilter;
                    lcSqlstatement += " and a.documenttype='S' and a.tendertransactiondate = to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "" + tdPoadate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                    lcSqlstatement += "" + tnIgnorefreestocks.ToString() + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "" + tdTransactiondate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                    lcSqlstatement += "" + tnTodeliverforsale.ToString() + "";
                    lcSqlstatement += "";
                    // The piece appended here depends on tnIgnorefreestocks, which is also written
                    // into the statement as a number a few lines above.
                    if (tnIgnorefreestocks == 1)
                    {
                        lcSqlstatement += "";
                    }
                    else
                    {
                        lcSqlstatement += "";
                    }
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "" + tdPoadate.ToString("dd/MM/yyyy") + "";
                    lcSqlstatement += "";
                    lcSqlstatement += " a.trade_number,a.product_code,'' closedon,a.exchcode,a.billinstrument,";
                    lcSqlstatement += "";
                    if (tnMovenormalsaletomtf == 0)
                    {
                        lcSqlstatement += " and a.booking_terminal_id='SEBIMTF'";
                    }
                    lcSqlstatement += "";
                    lcSqlstatement += "nvl(b.cust_pro, '*') <> 'P' and a.firm_no = " + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + tdTminus1date.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                    lcSqlstatement += "" + tdTransactiondate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + tnTodeliverforsale.ToString() + "";
                    lcSqlstatement += "";
                    if (tnMovenormalsaletomtf == 0)
                    {
                        lcSqlstatement += "";
                    }
                    else
                    {
                        lcSqlstatement += "";
                    }
                    lcSqlstatement += "";
                    if (tnMovenormalsaletomtf == 0)
                    {
                        lcSqlstatement += "";
                    }
                    else
                    {
                        lcSqlstatement += "";
                    }
                    lcSqlstatement += "";
                }

                // These parts are appended after either branch, so both query shapes end with the
                // same tail, which again brings in the firm number, the transaction date,
                // tcProducttype and tcCashsettlementfilter.
                lcSqlstatement += "";
                lcSqlstatement += "a.settlement_number,getcontargundel(a.accountnumber) contargundel,a.firm_no_set new_firm_no ,";
                lcSqlstatement += " a.trade_number,a.product_code,'' closedon,a.exchcode,a.billinstrument,";
                lcSqlstatement += "";
                lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                lcSqlstatement += "";
                lcSqlstatement += "" + tdTransactiondate.ToString("dd/MM/yyyy") + "";
                lcSqlstatement += "";
                if (tnMovenormalsaletomtf == 0)
                {
                    lcSqlstatement += "";
                }
                // The product type goes into the SQL text exactly as passed, without the Trim
                // applied in the check above.
                lcSqlstatement += "" + tcProducttype + "";
                lcSqlstatement += "";
                lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                lcSqlstatement += "" + tdTransactiondate.ToString("dd/MM/yyyy") + "";
                lcSqlstatement += "" + tcCashsettlementfilter + "";
                lcSqlstatement += "";
                lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                lcSqlstatement += "";
                lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                lcSqlstatement += "";
                lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                lcSqlstatement += "";

                // The adapter is stored on loLdcommon so the finally block can dispose it. Fill
                // returns the row count, while the code below reads loTrades.Rows.Count directly.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                int nRecs;
                nRecs = loLdcommon.moDataadapter.Fill(loTrades);
                // An empty result ends the run only when no square-off pass is asked for. With
                // tnCtclDefaultSquareoff at 1 the method carries on with zero trade rows, so the
                // square-off query still runs and can still write.
                if (loTrades.Rows.Count == 0 && tnCtclDefaultSquareoff == 0)
                {
                    loLdcommon.gcErrormessage = "No Trade Names Found for Selected Option";
                    loLdcommon.gcConn.Close();
                    loTrades?.Dispose();
                    loTrades = null;
                    tblTradedisplay?.Dispose();
                    tblTradedisplay = null;
                    loDatatable?.Dispose();
                    loDatatable = null;
                    tblProdmove?.Dispose();
                    tblProdmove = null;
                    return null;
                }

                // All writes below share this one transaction through loCommand. An exception in
                // any batch jumps to the catch block before Commit is reached.
                loOraTran = loLdcommon.gcConn.BeginTransaction();
                loCommand = loLdcommon.gcConn.CreateCommand();
                loCommand.Transaction = loOraTran;
                // Fresh lists for this run. The first two groups are reallocated again before the
                // square-off pass so that its entries do not mix with these.
                lnAccountnumbers = new List<long>();
                lnAccountnumbers1 = new List<long>();
                lnTradequantity = new List<double>();
                lcBillinstrument = new List<string>();
                lnAccountnumber2 = new List<long>();
                lnAccountnumber3 = new List<long>();
                lnTradequantity2 = new List<double>();
                lcBuydate = new List<string>();
                lcParitybook = new List<string>();
                lnProductcode = new List<int>();
                lcSettlementno = new List<string>();
                lcBookterminalid = new List<string>();
                lcTradeno = new List<string>();
                lnBookseriesno = new List<int>();
                lcParitybooktype = new List<string>();
                lcInvoiceno = new List<string>();
                lnExchcode = new List<int>();
                lnTransferrate = new List<double>();
                lnBrokerage = new List<double>();
                lcCashfuture = new List<string>();
                lnParityrate = new List<double>();
                lnFirmno = new List<int>();
                lcTradetype = new List<string>();
                lcTransferflag = new List<string>();
                lcKeyterminalid = new List<string>();
                lcKeytradeno = new List<string>();
                lcKeysettlement = new List<string>();
                lcTradekeys = new List<string>();
                lnKeyseries = new List<int>();
                lcBookparity = new List<string>();
                lcBookside = new List<string>();
                lcBookkeys = new List<string>();
                lcSettleparity = new List<string>();
                lcSettleside = new List<string>();
                lcSettlebook = new List<string>();
                lcSettlekeys = new List<string>();
                lcLinkterminalid = new List<string>();
                lnLinkseries = new List<int>();
                lcLinktradeno = new List<string>();
                lcLinksettlement = new List<string>();
                lcLinkkeys = new List<string>();
                lcOpenbook = string.Empty;
                t1qty = 0;

                // Walks every fetched row once. A single row can add entries to several groups in
                // the same pass, and to the closed-quantity group twice.
                for (int loloopcount = 0; loloopcount <= loTrades.Rows.Count - 1; loloopcount++)
                {
                    // Reset so a quantity left over from the previous row is never reused.
                    t1qty = 0;
                    // Worked example: trade_quantity 100, closeqty 20 and totalclosedqty 30 give
                    // 100 >= 50, so t1qty becomes 50. With trade_quantity 40 the test 40 >= 50
                    // fails and t1qty stays 0, so an over-closed row never yields a negative
                    // quantity.
                    if (Convert.ToDouble(loTrades.Rows[loloopcount]["trade_quantity"]) >= (Convert.ToInt32(loTrades.Rows[loloopcount]["closeqty"]) + Convert.ToInt32(loTrades.Rows[loloopcount]["totalclosedqty"])))
                    {
                        t1qty = Convert.ToDouble(loTrades.Rows[loloopcount]["trade_quantity"]) - (Convert.ToInt32(loTrades.Rows[loloopcount]["closeqty"]) + Convert.ToInt32(loTrades.Rows[loloopcount]["totalclosedqty"]));
                    }

                    // Rows with open quantity left go to the first group: account, parity_firm_no,
                    // open quantity and billinstrument. These four lists stay the same length
                    // because this block is the only place in the trade loop that appends to them.
                    if (t1qty > 0)
                    {
                        lnAccountnumbers.Add(Convert.ToInt64(loTrades.Rows[loloopcount]["accountnumber"]));
                        lnAccountnumbers1.Add(Convert.ToInt64(loTrades.Rows[loloopcount]["parity_firm_no"]));
                        lnTradequantity.Add(Convert.ToDouble(t1qty));
                        lcBillinstrument.Add(Convert.ToString(loTrades.Rows[loloopcount]["billinstrument"]));
                    }

                    // A row with billingissettlementnumber above zero adds one entry to every list
                    // of the second group, carrying its closeqty as the quantity.
                    if (Convert.ToInt32(loTrades.Rows[loloopcount]["billingissettlementnumber"]) > 0)
                    {
                        lnAccountnumber2.Add(Convert.ToInt64(loTrades.Rows[loloopcount]["accountnumber"]));
                        // lnAccountnumber3 gets parity_firm_no only when the row has no open
                        // quantity left, and 0 otherwise. For example, t1qty 50 gives 0, while
                        // t1qty 0 gives the row's parity_firm_no.
                        lnAccountnumber3.Add(t1qty == 0 ? Convert.ToInt64(loTrades.Rows[loloopcount]["parity_firm_no"]) : 0);
                        // closeqty goes through Convert.ToInt32 before becoming a double, so a
                        // fractional value is rounded to a whole number first.
                        lnTradequantity2.Add(Convert.ToDouble(Convert.ToInt32(loTrades.Rows[loloopcount]["closeqty"])));
                        lnProductcode.Add(tnProductcode);
                        lcParitybook.Add(Convert.ToString(loTrades.Rows[loloopcount]["parity_booktype"]));
                        lcBuydate.Add(Convert.ToString(loTrades.Rows[loloopcount]["buydate"]));
                        lcBookterminalid.Add(Convert.ToString(loTrades.Rows[loloopcount]["booking_terminal_id"]));
                        lcTradeno.Add(Convert.ToString(loTrades.Rows[loloopcount]["trade_number"]));
                        lnBookseriesno.Add(Convert.ToInt32(loTrades.Rows[loloopcount]["book_series_number"]));
                        lcSettlementno.Add(Convert.ToString(loTrades.Rows[loloopcount]["settlement_number"]));
                        lnTransferrate.Add(Convert.ToDouble(loTrades.Rows[loloopcount]["transferrate"]));
                        lnBrokerage.Add(Convert.ToDouble(loTrades.Rows[loloopcount]["brokerage"]));
                        lcCashfuture.Add(Convert.ToString(loTrades.Rows[loloopcount]["cashfuturecurr"]));
                        lnParityrate.Add(Convert.ToDouble(loTrades.Rows[loloopcount]["parityrate"]));
                        lnFirmno.Add(Convert.ToInt32(loTrades.Rows[loloopcount]["firm_no"]));
                        lcParitybooktype.Add(Convert.ToString(loTrades.Rows[loloopcount]["paritybooktype"]));
                        // lcInvoiceno is filled from the row's product_code column and is later
                        // bound as param18.
                        lcInvoiceno.Add(Convert.ToString(loTrades.Rows[loloopcount]["product_code"]));
                        lnExchcode.Add(Convert.ToInt32(loTrades.Rows[loloopcount]["exchcode"]));
                        lcTradetype.Add(Convert.ToString(loTrades.Rows[loloopcount]["booking_terminal_id"]).Trim() == "" ? "" : "");
                        lcTransferflag.Add("");
                    }

                    // A row with totalclosedqty above zero adds a separate entry to the same
                    // group, this time carrying totalclosedqty. When billingissettlementnumber is
                    // also positive, one row adds two entries, for example one of 20 for closeqty
                    // and one of 30 for totalclosedqty.
                    if (Convert.ToInt32(loTrades.Rows[loloopcount]["totalclosedqty"]) > 0)
                    {
                        lnAccountnumber2.Add(Convert.ToInt64(loTrades.Rows[loloopcount]["accountnumber"]));
                        // Here parity_firm_no is passed only when both t1qty and closeqty are
                        // zero. With closeqty 20 the value is 0 even if no quantity is open.
                        lnAccountnumber3.Add(t1qty == 0 && Convert.ToInt32(loTrades.Rows[loloopcount]["closeqty"]) == 0 ? Convert.ToInt64(loTrades.Rows[loloopcount]["parity_firm_no"]) : 0);
                        lnTradequantity2.Add(Convert.ToDouble(Convert.ToInt32(loTrades.Rows[loloopcount]["totalclosedqty"])));
                        lnProductcode.Add(tnProductcode);
                        lcParitybook.Add(Convert.ToString(loTrades.Rows[loloopcount]["parity_booktype"]));
                        lcBuydate.Add(Convert.ToString(loTrades.Rows[loloopcount]["buydate"]));
                        lcBookterminalid.Add(Convert.ToString(loTrades.Rows[loloopcount]["booking_terminal_id"]));
                        lcTradeno.Add(Convert.ToString(loTrades.Rows[loloopcount]["trade_number"]));
                        lnBookseriesno.Add(Convert.ToInt32(loTrades.Rows[loloopcount]["book_series_number"]));
                        lcSettlementno.Add(Convert.ToString(loTrades.Rows[loloopcount]["settlement_number"]));
                        lnTransferrate.Add(Convert.ToDouble(loTrades.Rows[loloopcount]["transferrate"]));
                        lnBrokerage.Add(Convert.ToDouble(loTrades.Rows[loloopcount]["brokerage"]));
                        lcCashfuture.Add(Convert.ToString(loTrades.Rows[loloopcount]["cashfuturecurr"]));
                        lnParityrate.Add(Convert.ToDouble(loTrades.Rows[loloopcount]["parityrate"]));
                        lnFirmno.Add(Convert.ToInt32(loTrades.Rows[loloopcount]["firm_no"]));
                        lcParitybooktype.Add(Convert.ToString(loTrades.Rows[loloopcount]["paritybooktype"]));
                        lcInvoiceno.Add(Convert.ToString(loTrades.Rows[loloopcount]["product_code"]));
                        lnExchcode.Add(Convert.ToInt32(loTrades.Rows[loloopcount]["exchcode"]));
                        lcTradetype.Add(Convert.ToString(loTrades.Rows[loloopcount]["booking_terminal_id"]).Trim() == "" ? "" : "");
                        lcTransferflag.Add("");
                    }

                    // lcOpenbook is recomputed for every row before the three keys below use it,
                    // so a row's book and settlement keys always carry that row's own value.
                    if (Convert.ToString(loTrades.Rows[loloopcount]["trade_number"]) != "" && Convert.ToString(loTrades.Rows[loloopcount]["trade_number"]) != "" && Convert.ToString(loTrades.Rows[loloopcount]["trade_number"]) != "")
                    {
                        lcOpenbook = "";
                    }
                    else
                    {
                        lcOpenbook = "";
                    }

                    // The four identifying fields are joined into one string key. IndexOf on
                    // lcTradekeys skips a combination already stored, so each distinct key adds
                    // exactly one entry to the Key lists, in first-seen order. IndexOf scans the
                    // list linearly, so this cost grows with the square of the row count.
                    string lcKey = Convert.ToString(loTrades.Rows[loloopcount]["booking_terminal_id"]) + "" + Convert.ToString(loTrades.Rows[loloopcount]["trade_number"]) + "" + Convert.ToString(loTrades.Rows[loloopcount]["settlement_number"]) + "" + Convert.ToInt32(loTrades.Rows[loloopcount]["book_series_number"]).ToString();
                    if (lcTradekeys.IndexOf(lcKey) < 0)
                    {
                        lcTradekeys.Add(lcKey);
                        lcKeyterminalid.Add(Convert.ToString(loTrades.Rows[loloopcount]["booking_terminal_id"]));
                        lcKeytradeno.Add(Convert.ToString(loTrades.Rows[loloopcount]["trade_number"]));
                        lcKeysettlement.Add(Convert.ToString(loTrades.Rows[loloopcount]["settlement_number"]));
                        lnKeyseries.Add(Convert.ToInt32(loTrades.Rows[loloopcount]["book_series_number"]));
                    }

                    // Same pattern keyed on parity_booktype and lcOpenbook, feeding lcBookparity
                    // and lcBookside, which therefore stay the same length.
                    lcKey = Convert.ToString(loTrades.Rows[loloopcount]["parity_booktype"]) + "" + lcOpenbook;
                    if (lcBookkeys.IndexOf(lcKey) < 0)
                    {
                        lcBookkeys.Add(lcKey);
                        lcBookparity.Add(Convert.ToString(loTrades.Rows[loloopcount]["parity_booktype"]));
                        lcBookside.Add(lcOpenbook);
                    }

                    // This key adds settlement_number to the book key. lcSettlebook receives the
                    // same parity_booktype value as lcSettleparity, and the two are bound to
                    // different parameters in the fourth batch.
                    lcKey = Convert.ToString(loTrades.Rows[loloopcount]["parity_booktype"]) + "" + Convert.ToString(loTrades.Rows[loloopcount]["settlement_number"]) + "" + lcOpenbook;
                    if (lcSettlekeys.IndexOf(lcKey) < 0)
                    {
                        lcSettlekeys.Add(lcKey);
                        lcSettleparity.Add(Convert.ToString(loTrades.Rows[loloopcount]["parity_booktype"]));
                        lcSettleside.Add(lcOpenbook);
                        lcSettlebook.Add(Convert.ToString(loTrades.Rows[loloopcount]["parity_booktype"]));
                    }

                    // The Link group uses the same four fields as the Key group, joined in a
                    // different order, and keeps its own lookup list lcLinkkeys and its own four
                    // value lists.
                    lcKey = Convert.ToString(loTrades.Rows[loloopcount]["booking_terminal_id"]) + "" + Convert.ToInt32(loTrades.Rows[loloopcount]["book_series_number"]).ToString() + "" + Convert.ToString(loTrades.Rows[loloopcount]["trade_number"]) + "" + Convert.ToString(loTrades.Rows[loloopcount]["settlement_number"]);
                    if (lcLinkkeys.IndexOf(lcKey) < 0)
                    {
                        lcLinkkeys.Add(lcKey);
                        lcLinkterminalid.Add(Convert.ToString(loTrades.Rows[loloopcount]["booking_terminal_id"]));
                        lnLinkseries.Add(Convert.ToInt32(loTrades.Rows[loloopcount]["book_series_number"]));
                        lcLinktradeno.Add(Convert.ToString(loTrades.Rows[loloopcount]["trade_number"]));
                        lcLinksettlement.Add(Convert.ToString(loTrades.Rows[loloopcount]["settlement_number"]));
                    }
                }

                // The parameter names are empty, so the command matches values to placeholders by
                // the order in which they are added. Each Add sequence below must follow the
                // placeholder order of its statement.
                param = new OracleParameter("", OracleDbType.Int64, ParameterDirection.Input);
                param2 = new OracleParameter("", OracleDbType.Int64, ParameterDirection.Input);
                param3 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param4 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param5 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param6 = new OracleParameter("", OracleDbType.NChar, ParameterDirection.Input);
                param7 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param8 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param9 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param10 = new OracleParameter("", OracleDbType.Double, ParameterDirection.Input);
                param11 = new OracleParameter("", OracleDbType.Double, ParameterDirection.Input);
                param12 = new OracleParameter("", OracleDbType.Double, ParameterDirection.Input);
                param13 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param14 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param15 = new OracleParameter("", OracleDbType.NChar, ParameterDirection.Input);
                param16 = new OracleParameter("", OracleDbType.NChar, ParameterDirection.Input);
                param17 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param18 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param19 = new OracleParameter("", OracleDbType.Int64, ParameterDirection.Input);
                param20 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);
                param21 = new OracleParameter("", OracleDbType.Char, ParameterDirection.Input);

                // First batch: one execution of the statement per row with open quantity, sent to
                // the database in a single round trip through array binding.
                if (lnAccountnumbers.Count > 0)
                {
                    lcSqlstatement = "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    loCommand.CommandText = lcSqlstatement;
                    // ArrayBindCount makes ODP.NET run the statement once for each element of the
                    // bound arrays. It is set from lnAccountnumbers, and the other three arrays
                    // match it because they were appended together.
                    loCommand.ArrayBindCount = Convert.ToInt32(lnAccountnumbers.Count<long>());
                    // Clearing drops the parameters left from a previous batch, so only the ones
                    // this statement uses are bound, in the order they are added below.
                    loCommand.Parameters.Clear();
                    param10.Value = lnTradequantity.ToArray();
                    param3.Value = lcBillinstrument.ToArray();
                    param.Value = lnAccountnumbers.ToArray();
                    param2.Value = lnAccountnumbers1.ToArray();
                    loCommand.Parameters.Add(param10);
                    loCommand.Parameters.Add(param3);
                    loCommand.Parameters.Add(param);
                    loCommand.Parameters.Add(param2);
                    loCommand.ExecuteNonQuery();
                }

                // Second batch: one execution per closed-quantity entry, binding nineteen arrays
                // of equal length built from the second group of lists.
                if (lnAccountnumber2.Count > 0)
                {
                    lcSqlstatement = "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + tnProductcode.ToString() + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + tnProductcode.ToString() + "";
                    lcSqlstatement += "" + tdTransactiondate.ToString("dd/MM/yyyy") + "";
                    lcSqlstatement += "";
                    loCommand.CommandText = lcSqlstatement;
                    // The count comes from lnAccountnumber2. Every list bound in this batch is
                    // appended in the same two blocks of the loop, so all nineteen arrays have
                    // this length.
                    loCommand.ArrayBindCount = Convert.ToInt32(lnAccountnumber2.Count<long>());
                    loCommand.Parameters.Clear();
                    param.Value = lnAccountnumber2.ToArray();
                    param2.Value = lnAccountnumber3.ToArray();
                    param4.Value = lcBookterminalid.ToArray();
                    param5.Value = lcTradeno.ToArray();
                    param6.Value = lnBookseriesno.ToArray();
                    param7.Value = lcSettlementno.ToArray();
                    param8.Value = lcParitybook.ToArray();
                    param10.Value = lnTradequantity2.ToArray();
                    param9.Value = lcTransferflag.ToArray();
                    param11.Value = lnTransferrate.ToArray();
                    param12.Value = lnBrokerage.ToArray();
                    param13.Value = lcCashfuture.ToArray();
                    param14.Value = lcBuydate.ToArray();
                    param15.Value = lnFirmno.ToArray();
                    param16.Value = lnParityrate.ToArray();
                    param17.Value = lcParitybooktype.ToArray();
                    param18.Value = lcInvoiceno.ToArray();
                    param19.Value = lnExchcode.ToArray();
                    param20.Value = lcTradetype.ToArray();
                    // This Add order fixes the positional order sent to the statement. param3 and
                    // param21 are not part of this batch.
                    loCommand.Parameters.Add(param);
                    loCommand.Parameters.Add(param2);
                    loCommand.Parameters.Add(param4);
                    loCommand.Parameters.Add(param5);
                    loCommand.Parameters.Add(param6);
                    loCommand.Parameters.Add(param7);
                    loCommand.Parameters.Add(param8);
                    loCommand.Parameters.Add(param9);
                    loCommand.Parameters.Add(param10);
                    loCommand.Parameters.Add(param11);
                    loCommand.Parameters.Add(param12);
                    loCommand.Parameters.Add(param13);
                    loCommand.Parameters.Add(param14);
                    loCommand.Parameters.Add(param15);
                    loCommand.Parameters.Add(param16);
                    loCommand.Parameters.Add(param17);
                    loCommand.Parameters.Add(param18);
                    loCommand.Parameters.Add(param19);
                    loCommand.Parameters.Add(param20);
                    loCommand.ExecuteNonQuery();
                }

                // Third batch: one execution per distinct parity_booktype and lcOpenbook pair
                // gathered in the loop.
                if (lcBookparity.Count > 0)
                {
                    lcSqlstatement = "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    loCommand.CommandText = lcSqlstatement;
                    // The count comes from lcBookparity, which has the same length as lcBookside
                    // because both are appended in the same block.
                    loCommand.ArrayBindCount = lcBookparity.Count<string>();
                    loCommand.Parameters.Clear();
                    param8.Value = lcBookparity.ToArray();
                    param21.Value = lcBookside.ToArray();
                    loCommand.Parameters.Add(param8);
                    loCommand.Parameters.Add(param21);
                    loCommand.ExecuteNonQuery();
                }

                // Fourth batch: one execution per distinct parity_booktype, settlement_number and
                // lcOpenbook combination, with param8, param7 and param21 reused holding new
                // arrays.
                if (lcSettleparity.Count > 0)
                {
                    lcSqlstatement = "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    loCommand.CommandText = lcSqlstatement;
                    loCommand.ArrayBindCount = lcSettleparity.Count<string>();
                    loCommand.Parameters.Clear();
                    param8.Value = lcSettleparity.ToArray();
                    param7.Value = lcSettlebook.ToArray();
                    param21.Value = lcSettleside.ToArray();
                    loCommand.Parameters.Add(param8);
                    loCommand.Parameters.Add(param7);
                    loCommand.Parameters.Add(param21);
                    loCommand.ExecuteNonQuery();
                }

                // Fifth batch: one execution per distinct trade key. param6 gets the series
                // numbers but is added after param5, so the positional order is terminal, trade
                // number, series, settlement.
                if (lcKeyterminalid.Count() > 0)
                {
                    lcSqlstatement = "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    loCommand.CommandText = lcSqlstatement;
                    loCommand.ArrayBindCount = lcKeyterminalid.Count<string>();
                    loCommand.Parameters.Clear();
                    param4.Value = lcKeyterminalid.ToArray();
                    param6.Value = lnKeyseries.ToArray();
                    param5.Value = lcKeytradeno.ToArray();
                    param7.Value = lcKeysettlement.ToArray();
                    loCommand.Parameters.Add(param4);
                    loCommand.Parameters.Add(param5);
                    loCommand.Parameters.Add(param6);
                    loCommand.Parameters.Add(param7);
                    loCommand.ExecuteNonQuery();
                }

                // Sixth batch: binds the Link lists in the same positional order as the Key batch
                // and runs one execution per distinct link key.
                if (lcLinkterminalid.Count > 0)
                {
                    lcSqlstatement = "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    loCommand.CommandText = lcSqlstatement;
                    loCommand.ArrayBindCount = lcLinkterminalid.Count<string>();
                    loCommand.Parameters.Clear();
                    param4.Value = lcLinkterminalid.ToArray();
                    param6.Value = lnLinkseries.ToArray();
                    param5.Value = lcLinktradeno.ToArray();
                    param7.Value = lcLinksettlement.ToArray();
                    loCommand.Parameters.Add(param4);
                    loCommand.Parameters.Add(param5);
                    loCommand.Parameters.Add(param6);
                    loCommand.Parameters.Add(param7);
                    loCommand.ExecuteNonQuery();
                }

                // The square-off pass runs only when tnCtclDefaultSquareoff is 1. It uses the same
                // connection, command and transaction as the batches above, so its writes are
                // committed together with them.
                if (tnCtclDefaultSquareoff == 1)
                {
                    lcSqlstatement = string.Empty;
                    // loProdmove is handed to the caller through tblProdmove, so it is not
                    // disposed in this method.
                    DataTable loProdmove = new DataTable();
                    lcSqlstatement += "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "" + tdFundedstockdate.ToString("dd/MM/yyyy") + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "" + tcExchangecode + "";
                    lcSqlstatement += "" + tcBooktypecode + "";
                    lcSqlstatement += "" + tnSettlement.ToString() + "";
                    lcSqlstatement += "" + tcExchangecode + "";
                    lcSqlstatement += "" + tcT1Booktypecode + "";
                    lcSqlstatement += "" + tnT1Settlement.ToString() + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "" + tcExchangecode + "";
                    lcSqlstatement += "" + tcBooktypecode + "";
                    lcSqlstatement += "" + tnSettlement.ToString() + "";
                    lcSqlstatement += "" + tcExchangecode + "";
                    lcSqlstatement += "" + tcT1Booktypecode + "";
                    lcSqlstatement += "" + tnT1Settlement.ToString() + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "" + tcExchangecode + "";
                    lcSqlstatement += "" + tcBooktypecode + "";
                    lcSqlstatement += "" + tnSettlement.ToString() + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                    lcSqlstatement += "";
                    // The square-off statement writes the firm number, funded stock date, exchange
                    // code, both book type codes and both settlement numbers directly into its
                    // text.
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                    int nProdrecs = loLdcommon.moDataadapter.Fill(loProdmove);
                    // With no square-off rows no further batch runs, but tblProdmove still
                    // receives the empty table below.
                    if (loProdmove.Rows.Count != 0)
                    {
                        // The first two groups are rebuilt from fresh lists so entries from the
                        // trade pass are not sent again. lcBillinstrument and the Key, Book,
                        // Settle and Link lists are not reset because this pass does not bind
                        // them.
                        lnAccountnumbers = new List<long>();
                        lnAccountnumbers1 = new List<long>();
                        lnTradequantity = new List<double>();
                        lnAccountnumber2 = new List<long>();
                        lnAccountnumber3 = new List<long>();
                        lnTradequantity2 = new List<double>();
                        lcBuydate = new List<string>();
                        lcParitybook = new List<string>();
                        lnProductcode = new List<int>();
                        lcSettlementno = new List<string>();
                        lcBookterminalid = new List<string>();
                        lcTradeno = new List<string>();
                        lnBookseriesno = new List<int>();
                        lcParitybooktype = new List<string>();
                        lcInvoiceno = new List<string>();
                        lnExchcode = new List<int>();
                        lnTransferrate = new List<double>();
                        lnBrokerage = new List<double>();
                        lcCashfuture = new List<string>();
                        lnParityrate = new List<double>();
                        lnFirmno = new List<int>();
                        lcTradetype = new List<string>();
                        lcTransferflag = new List<string>();
                        for (int lnProdcount = 0; lnProdcount <= loProdmove.Rows.Count - 1; lnProdcount++)
                        {
                            // t1qty starts at zero for each row and changes only when the
                            // comparison on the next line holds. A row reaches the second batch
                            // only if t1qty ends above zero.
                            t1qty = 0;
                            if (Convert.ToDouble(loProdmove.Rows[lnProdcount][""]) < Convert.ToInt32(loProdmove.Rows[lnProdcount][""]))
                            {
                                t1qty = Convert.ToDouble(loProdmove.Rows[lnProdcount][""]) - Convert.ToInt32(loProdmove.Rows[lnProdcount][""]);
                            }

                            // Rows whose tested value is positive add one entry to each of the
                            // three first-group lists, keeping them the same length.
                            if (Convert.ToDouble(loProdmove.Rows[lnProdcount][""]) > 0)
                            {
                                lnAccountnumbers.Add(Convert.ToInt64(loProdmove.Rows[lnProdcount][""]));
                                lnAccountnumbers1.Add(Convert.ToInt64(loProdmove.Rows[lnProdcount][""]));
                                lnTradequantity.Add(Convert.ToDouble(loProdmove.Rows[lnProdcount][""]));
                            }

                            if (t1qty > 0)
                            {
                                lnAccountnumber2.Add(Convert.ToInt64(loProdmove.Rows[lnProdcount][""]));
                                // lnAccountnumber3 is always 0 in this pass, unlike the trade
                                // pass, where parity_firm_no can be sent.
                                lnAccountnumber3.Add(0);
                                lnTradequantity2.Add(t1qty);
                                lnProductcode.Add(tnProductcode);
                                lcTransferflag.Add(Convert.ToString(loProdmove.Rows[lnProdcount][""]));
                                lcParitybook.Add(Convert.ToString(loProdmove.Rows[lnProdcount][""]));
                                lcBuydate.Add(Convert.ToString(loProdmove.Rows[lnProdcount][""]));
                                lcBookterminalid.Add(Convert.ToString(loProdmove.Rows[lnProdcount][""]));
                                lcTradeno.Add(Convert.ToString(loProdmove.Rows[lnProdcount][""]));
                                lnBookseriesno.Add(Convert.ToInt32(loProdmove.Rows[lnProdcount][""]));
                                lcSettlementno.Add(Convert.ToString(loProdmove.Rows[lnProdcount][""]));
                                lnTransferrate.Add(Convert.ToDouble(loProdmove.Rows[lnProdcount][""]));
                                lnBrokerage.Add(Convert.ToDouble(loProdmove.Rows[lnProdcount]["brokerage"]));
                                lcCashfuture.Add(Convert.ToString(loProdmove.Rows[lnProdcount]["cashfuturecurr"]));
                                lnParityrate.Add(Convert.ToDouble(loProdmove.Rows[lnProdcount][""]));
                                lnFirmno.Add(Convert.ToInt32(loProdmove.Rows[lnProdcount][""]));
                                lcParitybooktype.Add(Convert.ToString(loProdmove.Rows[lnProdcount]["paritybooktype"]));
                                lcInvoiceno.Add(Convert.ToString(loProdmove.Rows[lnProdcount]["product_code"]));
                                lnExchcode.Add(Convert.ToInt32(loProdmove.Rows[lnProdcount]["exchcode"]));
                            }
                        }

                        // This first-group batch binds three arrays, not four, so its statement
                        // takes no billinstrument value.
                        if (lnAccountnumbers.Count > 0)
                        {
                            lcSqlstatement = "";
                            lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                            lcSqlstatement += "";
                            loCommand.CommandText = lcSqlstatement;
                            loCommand.ArrayBindCount = Convert.ToInt32(lnAccountnumbers.Count<long>());
                            loCommand.Parameters.Clear();
                            param10.Value = lnTradequantity.ToArray();
                            param.Value = lnAccountnumbers.ToArray();
                            param2.Value = lnAccountnumbers1.ToArray();
                            loCommand.Parameters.Add(param10);
                            loCommand.Parameters.Add(param);
                            loCommand.Parameters.Add(param2);
                            loCommand.ExecuteNonQuery();
                        }

                        // Square-off second batch: it binds eighteen arrays, leaving out param20,
                        // and adds the product code and transaction date to the statement text.
                        if (lnAccountnumber2.Count > 0)
                        {
                            lcSqlstatement = "";
                            lcSqlstatement += "" + loLdcommon.gcFirmnumber + "";
                            lcSqlstatement += "";
                            lcSqlstatement += "" + tnProductcode.ToString() + "";
                            lcSqlstatement += "" + tdTransactiondate.ToString("dd/MM/yyyy") + "";
                            lcSqlstatement += "";
                            loCommand.CommandText = lcSqlstatement;
                            loCommand.ArrayBindCount = Convert.ToInt32(lnAccountnumber2.Count<long>());
                            loCommand.Parameters.Clear();
                            param.Value = lnAccountnumber2.ToArray();
                            param2.Value = lnAccountnumber3.ToArray();
                            param4.Value = lcBookterminalid.ToArray();
                            param5.Value = lcTradeno.ToArray();
                            param6.Value = lnBookseriesno.ToArray();
                            param7.Value = lcSettlementno.ToArray();
                            param8.Value = lcParitybook.ToArray();
                            param10.Value = lnTradequantity2.ToArray();
                            param9.Value = lcTransferflag.ToArray();
                            param11.Value = lnTransferrate.ToArray();
                            param12.Value = lnBrokerage.ToArray();
                            param13.Value = lcCashfuture.ToArray();
                            param14.Value = lcBuydate.ToArray();
                            param15.Value = lnFirmno.ToArray();
                            param16.Value = lnParityrate.ToArray();
                            param17.Value = lcParitybooktype.ToArray();
                            param18.Value = lcInvoiceno.ToArray();
                            param19.Value = lnExchcode.ToArray();
                            loCommand.Parameters.Add(param);
                            loCommand.Parameters.Add(param2);
                            loCommand.Parameters.Add(param4);
                            loCommand.Parameters.Add(param5);
                            loCommand.Parameters.Add(param6);
                            loCommand.Parameters.Add(param7);
                            loCommand.Parameters.Add(param8);
                            // Here param10 is added before param9, so position eight carries the
                            // quantity and position nine the transfer flag, the reverse of their
                            // positions in the trade-pass batch.
                            loCommand.Parameters.Add(param10);
                            loCommand.Parameters.Add(param9);
                            loCommand.Parameters.Add(param11);
                            loCommand.Parameters.Add(param12);
                            loCommand.Parameters.Add(param13);
                            loCommand.Parameters.Add(param14);
                            loCommand.Parameters.Add(param15);
                            loCommand.Parameters.Add(param16);
                            loCommand.Parameters.Add(param17);
                            loCommand.Parameters.Add(param18);
                            loCommand.Parameters.Add(param19);
                            loCommand.ExecuteNonQuery();
                        }
                    }
                    // tblProdmove is assigned only here, so it stays null when the square-off pass
                    // is skipped.
                    tblProdmove = loProdmove;
                }

                // Commit makes every batch from both passes durable together. It is reached only
                // when no batch threw.
                loOraTran.Commit();
                // Copy takes the structure and rows into a new table, which the caller keeps after
                // loTrades is disposed just below.
                tblTradedisplay = loTrades.Copy();

                // Close here is followed by Dispose in the finally block. The lines after it
                // release the transaction, command, parameters and lists before the success
                // return.
                loLdcommon.gcConn.Close();
                loTrades?.Dispose();
                loTrades = null;
                loOraTran?.Dispose();
                loOraTran = null;
                // Parameters are cleared from the command before the command and each parameter
                // object are disposed.
                loCommand?.Parameters.Clear();
                loCommand?.Dispose();
                loCommand = null;
                param?.Dispose();
                param2?.Dispose();
                param3?.Dispose();
                param4?.Dispose();
                param5?.Dispose();
                param6?.Dispose();
                param7?.Dispose();
                param8?.Dispose();
                param9?.Dispose();
                param10?.Dispose();
                param11?.Dispose();
                param12?.Dispose();
                param13?.Dispose();
                param14?.Dispose();
                param15?.Dispose();
                param16?.Dispose();
                param17?.Dispose();
                param18?.Dispose();
                param19?.Dispose();
                param20?.Dispose();
                param21?.Dispose();
                param = null;
                param2 = null;
                param3 = null;
                param4 = null;
                param5 = null;
                param6 = null;
                param7 = null;
                param8 = null;
                param9 = null;
                param10 = null;
                param11 = null;
                param12 = null;
                param13 = null;
                param14 = null;
                param15 = null;
                param16 = null;
                param17 = null;
                param18 = null;
                param19 = null;
                param20 = null;
                param21 = null;

                // Clearing and nulling the lists does not touch the returned tables, which hold
                // their own rows.
                lnAccountnumbers?.Clear();
                lnAccountnumbers1?.Clear();
                lnTradequantity?.Clear();
                lcBillinstrument?.Clear();
                lnAccountnumber2?.Clear();
                lnAccountnumber3?.Clear();
                lnTradequantity2?.Clear();
                lcBuydate?.Clear();
                lcParitybook?.Clear();
                lnProductcode?.Clear();
                lcSettlementno?.Clear();
                lcBookterminalid?.Clear();
                lcTradeno?.Clear();
                lnBookseriesno?.Clear();
                lcParitybooktype?.Clear();
                lcInvoiceno?.Clear();
                lnExchcode?.Clear();
                lnTransferrate?.Clear();
                lnBrokerage?.Clear();
                lcCashfuture?.Clear();
                lnParityrate?.Clear();
                lnFirmno?.Clear();
                lcTradetype?.Clear();
                lcTransferflag?.Clear();
                lcKeyterminalid?.Clear();
                lcKeytradeno?.Clear();
                lcKeysettlement?.Clear();
                lcTradekeys?.Clear();
                lnKeyseries?.Clear();
                lcBookparity?.Clear();
                lcBookside?.Clear();
                lcBookkeys?.Clear();
                lcSettleparity?.Clear();
                lcSettleside?.Clear();
                lcSettlebook?.Clear();
                lcSettlekeys?.Clear();
                lcLinkterminalid?.Clear();
                lnLinkseries?.Clear();
                lcLinktradeno?.Clear();
                lcLinksettlement?.Clear();
                lcLinkkeys?.Clear();
                lnAccountnumbers = null;
                lnAccountnumbers1 = null;
                lnTradequantity = null;
                lcBillinstrument = null;
                lnAccountnumber2 = null;
                lnAccountnumber3 = null;
                lnTradequantity2 = null;
                lcBuydate = null;
                lcParitybook = null;
                lnProductcode = null;
                lcSettlementno = null;
                lcBookterminalid = null;
                lcTradeno = null;
                lnBookseriesno = null;
                lcParitybooktype = null;
                lcInvoiceno = null;
                lnExchcode = null;
                lnTransferrate = null;
                lnBrokerage = null;
                lcCashfuture = null;
                lnParityrate = null;
                lnFirmno = null;
                lcTradetype = null;
                lcTransferflag = null;
                lcKeyterminalid = null;
                lcKeytradeno = null;
                lcKeysettlement = null;
                lcTradekeys = null;
                lnKeyseries = null;
                lcBookparity = null;
                lcBookside = null;
                lcBookkeys = null;
                lcSettleparity = null;
                lcSettleside = null;
                lcSettlebook = null;
                lcSettlekeys = null;
                lcLinkterminalid = null;
                lnLinkseries = null;
                lcLinktradeno = null;
                lcLinksettlement = null;
                lcLinkkeys = null;
                // Every failure path returns null, so a non-null value marks a run that reached
                // Commit.
                return "";
            }
            catch (Exception loExp)
            {
                // lineno stays 0 unless a line number is found in the stack trace through the
                // regex tests below.
                int lineno = 0;
                if (Regex.IsMatch(loExp.StackTrace, ""))
                {
                    if (Conversion.Val(Regex.Match(loExp.StackTrace, "").Index) > 0.0)
                    {
                        lineno = Convert.ToInt32(loExp.StackTrace.Substring(loExp.StackTrace.IndexOf("", 0) + 6));
                    }
                }
                // The message combines the exception text, the method name taken through
                // reflection, and the line number found above, and is left in gcErrormessage for
                // the caller to read.
                loLdcommon.gcErrormessage = "" + loExp.Message + Environment.NewLine + "" + MethodBase.GetCurrentMethod().Name + "" + lineno.ToString();
                // The connection is closed only if it is still open, since the failure may happen
                // at different stages of the run.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log receives lcSqlstatement as last assigned, which is the statement being
                // built or run when the exception was thrown, along with the firm number and the
                // user id joined to the login address.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loExp.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstatement);
                // Commit is not reached on this path, so the batch work done before the exception
                // is never committed here.
                return null;
            }
            finally
            {
                // The finally block runs after every return, including the early validation
                // returns, so loLdcommon always ends up with no adapter and no connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Dispose is called without a null test, so gcConn must be non-null whenever the
                // method is entered.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
