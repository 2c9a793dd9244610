/*
 * Reads post-pledge records from an XML file, groups them and inserts them into
 * vision.sebimtfotppledge in one database transaction. The file is loaded into a DataTable and
 * sorted by isin and folio_no. Rows with a pledge_amt of zero or less are dropped, and each
 * remaining row's columns are copied into parallel lists. Each run of rows with the same isin and
 * folio_no gets one id, read from a sequence view. The lists are then array-bound to a single
 * PL/SQL insert block and committed. Returns "Success" after the commit, or null after setting
 * loLdcommon.gcErrormessage; in both cases the finally block disposes the shared connection and
 * data adapter.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;
using BLL;
using System.IO;

using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;


using genericfunctions;
using System.Globalization;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BllDisposable
    {

        /******************************************************************************
         * POST PLEDGING MESSAGES (OTPPLEDGE) TRANSFER
        *******************************************************************************/
        public string UpdateSebimtfotpPledge(Ldcommon.ldclasslibrary loLdcommon, string tcSebimtfreqfile,string tcMachineIP,string tcEntryDoneAt, int tnUseAgreementnumber)
        {

            // First holds the sequence query and later the PL/SQL text, so the catch block's log
            // call records whichever SQL was built last.
            string lcErrMsg = string.Empty;

            // Stays null until BeginTransaction runs, so the catch block can tell whether there is
            // anything to roll back.
            OracleTransaction loTra = null;
            OracleCommand loCmd;
        
            DataTable loSebimdownlddt;
            DataTable loOrgsebimdownlddt;
            

            // Group tracking: the isin and folio_no of the last kept row, and the id given to its
            // group.
            string lcPrevIsin;
            int lnPrevFoliono;
            long lnSebimtfpledgeid;

            // Parallel buffers filled in the loop, one element per kept row; index i of every
            // bound list must describe the same row, because all of them are bound with
            // laIsin.Count as the array length.
            List<string> laIsin = null;

            List<string> laClientcd = null;

            List<string> laDppropagentcd = null;

            List<DateTime> laPledgedt = null;
            List<DateTime> laEntrydt = null;

            List<double> laQty = null;
            List<int> laBookType = null;
            List<double> laInternalmargin = null;
            List<double> laExternalmargin = null;

            List<long> laSebimtfotppledgeid = null;
            List<string> laXXremarks = null;
            List<string> laStaMsg = null;
            List<string> laEntryBy = null;
            List<string> laStaBlockingReasoncd = null;
            List<string> laPlgMsg = null;

            List<string> laHaircutType = null;

            List<int> laFolioNo = null;
            List<string> laaggrcd = null;

            OracleParameter loParaClientcd;

            OracleParameter loParaDppropagentcd;
            OracleParameter loParaIsin;
            OracleParameter loParaPledgedt;
            OracleParameter loParaEntrydt;
            OracleParameter loParaQty;
            OracleParameter loParaBookType;
            OracleParameter loParaStaMsg;
            OracleParameter loParaStaBlockingReasoncd;
            OracleParameter loParaPlgMsg;
            OracleParameter loParaInternalmargin;

            OracleParameter loParaSebimtfotppledgeid;
            OracleParameter loParaHaircutType;
            OracleParameter loParaRemarks;
            OracleParameter loParaEntryDoneAt;
            OracleParameter loParaEntryBy;
            OracleParameter loParaFolioNo;
            OracleParameter loParaAggrcd;
            OracleParameter loParaFirmnumber;
            OracleParameter loParaUserid;
            OracleParameter loParaMachineIP;




            DateTime prevDate = new DateTime(2999, 12, 31);
            try
            {

                // The command is created from the shared connection now but only joins the
                // transaction once BeginTransaction has run.
                loCmd = loLdcommon.gcConn.CreateCommand();

                /*chk whether Connection is successfull (32 bit or 64 bit)*/
                if (Environment.Is64BitOperatingSystem)
                {
                    // On a 64-bit OS a 32-bit process is turned away: the error is set, the
                    // connection is closed and null is returned.
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Connection string wrong";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                /**********End********/

                /*Confirm the Connection is in open state*/
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    // The method never opens the connection itself; the caller must pass it
                    // already open.
                    loLdcommon.gcErrormessage = "Pledging engine is worked in 64  & 32 bit system";
                    return null;
                }
                /**********End********/

                #region ***************transtns file checking***************

                if (string.IsNullOrWhiteSpace(tcSebimtfreqfile))
                {
                    // A blank path is rejected before File.Exists is tried; the message then shows
                    // an empty path.
                    loLdcommon.gcErrormessage = "File Path:" + tcSebimtfreqfile + "  doesn't exists";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                if (!File.Exists(tcSebimtfreqfile))
                {
                    loLdcommon.gcErrormessage = "File Path:" + tcSebimtfreqfile + " doesn't exists";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                #endregion ***************tf log checking end***************

                #region ***************get the one by one records from tf log***************

                loSebimdownlddt = new DataTable();
                // Column names read below (isin, folio_no, pledge_amt, pledge_execution_date and
                // so on) must exist in the XML, otherwise the row indexer throws and the catch
                // block returns null.
                loSebimdownlddt.ReadXml(tcSebimtfreqfile);

                //chk file contains any records or not.
                if (loSebimdownlddt.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Records in the transaction log file for the selected transaction.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    // An empty file is a failure, not a no-op: null is returned and nothing is
                    // written.
                    loSebimdownlddt?.Dispose();
                    loSebimdownlddt = null;
                    return null;
                }

                //sort the table based on isin,folioNo
                loSebimdownlddt.DefaultView.Sort = "isin,folio_no";
                // ToTable makes a copy in sorted order so the loop sees rows with equal isin and
                // folio_no next to each other, which the group test in the loop depends on.
                loSebimdownlddt = loSebimdownlddt.DefaultView.ToTable();

               // The execution date string must be exactly yyyy-MM-dd; any other format makes
               // ParseExact throw, and the catch block returns null.
               DateTime ENTRY_DONE_AT_Local = DateTime.ParseExact((new genfunction()).getPledgeExecutiondt(loLdcommon), "yyyy-MM-dd", new CultureInfo("en-US"));

                //declare work vars   
                loOrgsebimdownlddt = new DataTable();
                // An empty lcPrevIsin makes the first kept row always start a new group and fetch
                // an id.
                lcPrevIsin = string.Empty;
                lnPrevFoliono = 0;
                lnSebimtfpledgeid = 0;

                //using into delaration
                laIsin = new List<string>();

                laClientcd = new List<string>();
                laDppropagentcd = new List<string>();


                laPledgedt = new List<DateTime>();
                laEntrydt = new List<DateTime>();

                laQty = new List<double>();
                laBookType = new List<int>();
                laInternalmargin = new List<double>();
                laExternalmargin = new List<double>();

                laSebimtfotppledgeid = new List<long>();
                laStaMsg = new List<string>();
                laStaBlockingReasoncd = new List<string>();
                laPlgMsg = new List<string>();
                laXXremarks = new List<string>();
                laEntryBy = new List<string>();

                laHaircutType = new List<string>();

                laFolioNo = new List<int>();
                laaggrcd = new List<string>();

                // Walks the sorted rows once, buffering each row and assigning it the id of its
                // isin/folio_no group.
                for ( int  lnLoopCntr  = 0; lnLoopCntr  <= loSebimdownlddt.Rows.Count - 1 ; lnLoopCntr ++)
                {
                    /**avoid 0 pledge qty records**/
                    if (Convert.ToDouble(loSebimdownlddt.Rows[lnLoopCntr]["pledge_amt"]) <= 0)
                    {
                        continue;
                    }
                    /**********End********/

                    /*Started from 1st record after 2nd  record */
                    if (string.IsNullOrWhiteSpace(lcPrevIsin) || (lcPrevIsin != Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["isin"]) ||
                                                                                  lnPrevFoliono != Convert.ToInt32(loSebimdownlddt.Rows[lnLoopCntr]["folio_no"])))
                    {
                        loOrgsebimdownlddt = new DataTable();
                        // Runs before the transaction begins and takes seq_no from the first
                        // returned row; if the view returns no rows, Rows[0] throws.
                        lcErrMsg = "select seq_no from vision.sebimtfpledge_action_seq";
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcErrMsg, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loOrgsebimdownlddt);
                        lnSebimtfpledgeid = Convert.ToInt64(loOrgsebimdownlddt.Rows[0]["seq_no"]);

                    }
                    /**********End********/

                    laIsin.Add(Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["isin"]));

                    laClientcd.Add(Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["beneficiary_clientcd"]));
                    laDppropagentcd.Add(Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["pro_pagent_id"]));

                    laPledgedt.Add(Convert.ToDateTime(loSebimdownlddt.Rows[lnLoopCntr]["pledge_execution_date"]));
                    laEntrydt.Add(Convert.ToDateTime(loSebimdownlddt.Rows[lnLoopCntr]["pledge_entry_date"]));

                    laQty.Add(Convert.ToDouble(loSebimdownlddt.Rows[lnLoopCntr]["pledge_amt"]));
                    // Every row of the current group is tagged with the same id fetched above.
                    laSebimtfotppledgeid.Add(lnSebimtfpledgeid);
                    laStaMsg.Add(Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["sta_message"]));
                    laStaBlockingReasoncd.Add(Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["sta_blocking_reasoncode"]));
                    laPlgMsg.Add(Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["plg_message"]));
                    laXXremarks.Add(Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["remarks"]));

                    // Records this row's group so the next kept row can be compared against it.
                    lcPrevIsin = Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["isin"]);

                    lnPrevFoliono = Convert.ToInt32(loSebimdownlddt.Rows[lnLoopCntr]["folio_no"]);

                    laHaircutType.Add(Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["haircut_type"]));

                    laEntryBy.Add(Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["entry_by"]));

                    laFolioNo.Add(Convert.ToInt32(loSebimdownlddt.Rows[lnLoopCntr]["folio_no"]));

                    laBookType.Add(Convert.ToInt32(loSebimdownlddt.Rows[lnLoopCntr]["book_type"]));

                    // With tnUseAgreementnumber equal to 1 the aggregate code is "TB" plus the
                    // isin, e.g. isin INE123 gives "TBINE123"; any other value stores the literal
                    // "N".
                    if (tnUseAgreementnumber == 1)
                    {
                        laaggrcd.Add("TB" + Convert.ToString(loSebimdownlddt.Rows[lnLoopCntr]["isin"]));
                    }
                    else
                    {
                        laaggrcd.Add("N");
                    }
                }

                // Parameter names match the :p_ placeholders in the insert text; BindByName is set
                // later, so the order in which they are added does not matter.
                loParaClientcd = new OracleParameter("p_beneficiaryid", OracleDbType.Char);
                loParaHaircutType = new OracleParameter("p_haircut_type", OracleDbType.Char);

                loParaFolioNo = new OracleParameter("p_folio_no", OracleDbType.NChar);
                loParaDppropagentcd = new OracleParameter("p_pro_pagent_id", OracleDbType.Char);
                loParaIsin = new OracleParameter("p_isin", OracleDbType.Char);
                loParaPledgedt = new OracleParameter("p_pledge_execution_date", OracleDbType.Date);
                loParaEntrydt = new OracleParameter("p_pledge_entry_date", OracleDbType.Date);
                loParaQty = new OracleParameter("p_pledge_amt", OracleDbType.Double);
                loParaBookType = new OracleParameter("p_book_type", OracleDbType.NChar);
                loParaStaMsg = new OracleParameter("p_sta_message", OracleDbType.Char);
                loParaStaBlockingReasoncd = new OracleParameter("p_sta_blocking_reasoncode", OracleDbType.Char);
                loParaPlgMsg = new OracleParameter("p_plg_message", OracleDbType.Char);
                loParaInternalmargin = new OracleParameter("p_internal_margin", OracleDbType.Double);

                loParaSebimtfotppledgeid = new OracleParameter("p_sebimtfpostpledgeid", OracleDbType.NChar);
                loParaRemarks = new OracleParameter("p_remarks", OracleDbType.Char);
                loParaEntryBy = new OracleParameter("p_entry_by", OracleDbType.Char);
                loParaEntryDoneAt = new OracleParameter("p_entry_done_at", OracleDbType.Varchar2);

                loParaAggrcd = new OracleParameter("p_aggr_num", OracleDbType.Char);
                loParaFirmnumber = new OracleParameter("p_firm_number", OracleDbType.Varchar2);
                loParaUserid = new OracleParameter("p_entry_userid", OracleDbType.Varchar2);
                loParaMachineIP = new OracleParameter("p_entry_mid", OracleDbType.Varchar2);

                /*loCmd starts*/
                loTra = loLdcommon.gcConn.BeginTransaction();
                loCmd.Transaction = loTra;

                #endregion ***************end***************

                #region ***************Records insert into respective table***************
                //if there is data in the dt then carry on this code

                if (laIsin.Count() > 0)
                {
                    #region **************** xx pledge insertion **************
                    // Anonymous PL/SQL block holding one insert; errors inside it go to
                    // apperrorhandle with the Oracle error text, so whether they reach the C#
                    // catch depends on that procedure.
                    lcErrMsg = "declare " + "\n";
                    lcErrMsg += "begin" + "\n";
                    lcErrMsg += "      insert into vision.sebimtfotppledge " + "\n";
                    lcErrMsg += "      (firm_number,sebimtfpostpledgeid,book_type,ISIN,BENEFICIARYID,HAIRCUT_TYPE," + "\n";

                    lcErrMsg += "	     FOLIO_NO,PRO_PAGENT_ID,PLEDGE_EXECUTION_DATE," + "\n";
                    lcErrMsg += "	     PLEDGE_ENTRY_DATE,PLEDGE_AMT," + "\n";
                    lcErrMsg += "	     STA_MESSAGE,STA_BLOCKING_REASONCODE,PLG_MESSAGE,aggr_num,remarks,pledge_entry_by,valid_till_date," + "\n";
                    lcErrMsg += "      entry_done_at, entry_by, entry_mid) " + "\n";
                    lcErrMsg += "      values(:p_firm_number,:p_sebimtfpostpledgeid,:p_book_type,:p_isin,:p_beneficiaryid,:p_haircut_type," + "\n";
                    lcErrMsg += "            :p_folio_no,:p_pro_pagent_id, :p_pledge_execution_date," + "\n";
                    lcErrMsg += "            :p_pledge_entry_date,:p_pledge_amt," + "\n";
                    lcErrMsg += "            :p_sta_message,:p_sta_blocking_reasoncode,:p_plg_message,:p_aggr_num,:p_remarks,:p_entry_by," + "\n";
                    // valid_till_date is written as a fixed 2999-12-31 literal placed straight
                    // into the SQL text, formatted to match the to_date mask 'yyyy-mm-dd'.
                    lcErrMsg += "            to_date('" + prevDate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')," + "\n";
                    lcErrMsg += "            :p_entry_done_at,:p_entry_userid,:p_entry_mid);" + "\n";

                    lcErrMsg += "exception" + "\n";
                    lcErrMsg += "when others then" + "\n";
                    lcErrMsg += "    apperrorhandle(sqlerrm,null);" + "\n";
                    lcErrMsg += "end;";


                    loCmd.CommandType = CommandType.Text;
                    loCmd.CommandText = lcErrMsg;


                    // With ArrayBindCount set to n, ODP.NET runs the block once for each array
                    // element in a single call; every bound parameter must then carry an array of
                    // exactly n values.
                    loCmd.BindByName = true;
                    loCmd.ArrayBindCount = laIsin.Count();
                    // Clears any parameters left on the command before this batch is bound.
                    loCmd.Parameters?.Clear();

                    loParaClientcd.Value = laClientcd.ToArray();
                    loParaPledgedt.Value = laPledgedt.ToArray();
                    loParaIsin.Value = laIsin.ToArray();
                    loParaDppropagentcd.Value = laDppropagentcd.ToArray();
                    loParaStaMsg.Value = laStaMsg.ToArray();
                    loParaStaBlockingReasoncd.Value = laStaBlockingReasoncd.ToArray();
                    loParaQty.Value = laQty.ToArray();
                    loParaSebimtfotppledgeid.Value = laSebimtfotppledgeid.ToArray();
                    loParaPlgMsg.Value = laPlgMsg.ToArray();
                    loParaRemarks.Value = laXXremarks.ToArray();
                    loParaEntrydt.Value = laEntrydt.ToArray();
                    loParaHaircutType.Value = laHaircutType.ToArray();
                    loParaEntryBy.Value = laEntryBy.ToArray();
                    loParaBookType.Value = laBookType.ToArray();
                    loParaFolioNo.Value = laFolioNo.ToArray();
                    loParaAggrcd.Value = laaggrcd.ToArray();
                    // Values that are the same for every row are repeated n times, because array
                    // binding needs every parameter to be an n-length array.
                    loParaFirmnumber.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, laIsin.Count()).ToArray();
                    loParaEntryDoneAt.Value = Enumerable.Repeat(tcEntryDoneAt, laIsin.Count()).ToArray();
                    loParaUserid.Value = Enumerable.Repeat(loLdcommon.gcUserid, laIsin.Count()).ToArray();
                    loParaMachineIP.Value = Enumerable.Repeat(tcMachineIP, laIsin.Count()).ToArray();

                    loCmd.Parameters.Add(loParaPledgedt);
                    loCmd.Parameters.Add(loParaIsin);
                    loCmd.Parameters.Add(loParaClientcd);
                    loCmd.Parameters.Add(loParaDppropagentcd);

                    loCmd.Parameters.Add(loParaStaMsg);
                    loCmd.Parameters.Add(loParaStaBlockingReasoncd);
                    loCmd.Parameters.Add(loParaPlgMsg);
                    loCmd.Parameters.Add(loParaRemarks);

                    loCmd.Parameters.Add(loParaEntrydt);
                    loCmd.Parameters.Add(loParaQty);
                    loCmd.Parameters.Add(loParaSebimtfotppledgeid);
                    loCmd.Parameters.Add(loParaHaircutType);

                    loCmd.Parameters.Add(loParaEntryBy);
                    loCmd.Parameters.Add(loParaBookType);
                    loCmd.Parameters.Add(loParaFolioNo);
                    loCmd.Parameters.Add(loParaAggrcd);

                    loCmd.Parameters.Add(loParaFirmnumber);
                    loCmd.Parameters.Add(loParaEntryDoneAt);
                    loCmd.Parameters.Add(loParaUserid);
                    loCmd.Parameters.Add(loParaMachineIP);
                    // Sends all buffered rows in one round trip inside the transaction.
                    int affectedRows = loCmd.ExecuteNonQuery();
                    #endregion **************** xx pledge insertion **************
                }
                #endregion ***************end***************

                #region ***************loCmd Complete***************

                // Makes the insert permanent; an exception before this point leads to the rollback
                // in the catch block.
                loTra.Commit();
                
                loTra?.Dispose();
                loTra = null;

                // Releases the command and tables; the finally block still handles the shared
                // connection and adapter.
                loCmd?.Parameters.Clear();
                loCmd?.Dispose();
                loCmd = null;

                loSebimdownlddt?.Dispose();
                loSebimdownlddt = null;
                loOrgsebimdownlddt?.Dispose();
                loOrgsebimdownlddt = null;


                // Disposes each parameter object after the batch is done.
                loParaIsin?.Dispose();
                loParaClientcd?.Dispose();
                loParaDppropagentcd?.Dispose();
                loParaStaMsg?.Dispose();
                loParaStaBlockingReasoncd?.Dispose();
                loParaQty?.Dispose();
                loParaInternalmargin?.Dispose();
                loParaPledgedt?.Dispose();
                loParaEntrydt?.Dispose();
                loParaSebimtfotppledgeid?.Dispose();
                loParaPlgMsg?.Dispose();
                loParaRemarks?.Dispose();
                loParaHaircutType?.Dispose();
                loParaEntryBy?.Dispose();
                loParaBookType?.Dispose();
                loParaFolioNo?.Dispose();
                loParaAggrcd?.Dispose();
                loParaFirmnumber?.Dispose();
                loParaEntryDoneAt?.Dispose();
                loParaUserid?.Dispose();
                loParaMachineIP?.Dispose();


                loParaIsin = null;
                loParaClientcd = null;
                loParaDppropagentcd = null;
                loParaStaMsg = null;
                loParaStaBlockingReasoncd = null;
                loParaQty = null;
                loParaInternalmargin = null;
                loParaPledgedt = null;
                loParaEntrydt = null;
                loParaSebimtfotppledgeid = null;
                loParaPlgMsg = null;
                loParaRemarks = null;
                loParaHaircutType = null;
                loParaEntryBy = null;

                loParaBookType = null;
                loParaFolioNo = null;
                loParaAggrcd = null;
                loParaFirmnumber = null;
                loParaEntryDoneAt = null;
                loParaUserid = null;
                loParaMachineIP = null;

                /*work vars */
                laIsin?.Clear();
                laClientcd?.Clear();
                laDppropagentcd?.Clear();
                laPledgedt?.Clear();
                laEntrydt?.Clear();
                laQty?.Clear();
                laBookType?.Clear();
                laInternalmargin?.Clear();
                laExternalmargin?.Clear();
                laSebimtfotppledgeid?.Clear();
                laStaMsg?.Clear();
                laStaBlockingReasoncd?.Clear();
                laPlgMsg?.Clear();
                laXXremarks?.Clear();
                laEntryBy?.Clear();

                laHaircutType?.Clear();
                laFolioNo?.Clear();
                laaggrcd?.Clear();

                laIsin = null;
                laClientcd = null;
                laDppropagentcd = null;
                laPledgedt = null;
                laEntrydt = null;
                laQty = null;
                laBookType = null;
                laInternalmargin = null;
                laExternalmargin = null;
                laSebimtfotppledgeid = null;
                laStaMsg = null;
                laStaBlockingReasoncd = null;
                laPlgMsg = null;
                laXXremarks = null;
                laEntryBy = null;

                laHaircutType = null;
                laFolioNo = null;
                laaggrcd = null;
                #endregion ***************loCmd Complete***************

            }

            catch (Exception ex)
            {
                int errorLineNo = 0;
                if (Regex.IsMatch(ex.StackTrace, @" [a-z]:\\.*:line [0-9]+"))
                {
                    if (Regex.Match(ex.StackTrace, @" [a-z]:\\.*:line [0-9]+").Index > 0)
                    {
                        errorLineNo = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line ([0-9]+)").Groups[1].Value);
                    }
                }
                // Message layout: class name, exception text, then method name and the line number
                // found above.
                loLdcommon.gcErrormessage = "Class:Transactiontransfer " + ex.Message + Environment.NewLine + "Method Name:" + System.Reflection.MethodInfo.GetCurrentMethod().Name + ",ErrorLine No:" + errorLineNo.ToString();
                // The log gets the stack trace, the built message, firm and user, and lcErrMsg,
                // which holds the last SQL text assembled.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcErrMsg);
                // Rolls back only when the transaction had already started; failures during file
                // reading or id fetching have nothing to undo.
                if (loTra != null)
                    loTra.Rollback();

                loTra?.Dispose();
                loTra = null;

                // Closes the connection before returning null; the finally block then disposes it
                // as well.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;

            }
            finally
            {
                //cleanup.....
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;

            }

            // Reached only after the commit and cleanup inside the try block have finished without
            // an exception.
            return "Success";
        }
       
    }
}
