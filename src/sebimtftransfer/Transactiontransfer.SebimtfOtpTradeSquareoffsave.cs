/*
 * Reads square-off acknowledgement rows from an XML file into a DataTable, copies five columns
 * into parallel lists, and applies them through one array-bound Oracle UPDATE inside a
 * transaction. It returns "" on success, or null with loLdcommon.gcErrormessage set. The finally
 * block disposes loLdcommon.gcConn and sets it to null after every call, including the early
 * returns, so a caller needs a new open connection for each call.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Oracle.ManagedDataAccess.Client;


namespace sebimtftransfer
{
    public partial class Transactiontransfer : BLL.BllDisposable
    {
        /// <summary>
        /// Name        :   SebimtfOtpTradeSquareoffsave
        /// Date        :   27-03-2025
        /// Description :   This function reads the sebimtf file , stores the records and commit the records.
        /// </summary>
        public string SebimtfOtpTradeSquareoffsave(Ldcommon.ldclasslibrary loLdcommon, string tcTradexmlfile)
        {
            OracleTransaction loOracletransaction = null;
            OracleCommand loOracleCommand = loLdcommon.gcConn.CreateCommand();
            DataTable tcTradedetails;
            // These lists run in parallel: index i in each list holds the value from XML row i.
            // Each list later becomes one array-bound parameter.
            List<string> tcStatus = new List<string>();
            List<string> tcReqNo = new List<string>();
            List<string> tcOrderno = new List<string>();
            List<string> tcSource = new List<string>();
            List<int> tcErrorcode = new List<int>();
            OracleParameter oPROC_STATUS;
            OracleParameter oPROC_REQ_NO;
            OracleParameter oPROC_ORDER_NO;
            OracleParameter oPROC_SOURCE;
            OracleParameter oPROC_ERROR_CODE;

            try
            {
                // The connection must already be open, because this method never opens it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "599058";//Db Coonection error !!! Service Stopped.
                    return null;
                }

                // A 32-bit process on a 64-bit OS is turned away with an error code before any
                // file or database work is done.
                if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "998948";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                if (!File.Exists(tcTradexmlfile))
                {
                    // The error message is built from message codes placed around the missing file
                    // path.
                    loLdcommon.gcErrormessage = "641324" + tcTradexmlfile + "349051";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                XmlReadMode p = new XmlReadMode();
                tcTradedetails = new DataTable();
                // The columns come from the XML file itself. If a row lacks one of the five column
                // names read below, indexing it throws and the catch block handles the error.
                p = tcTradedetails.ReadXml(tcTradexmlfile);

                for (int i = 0; i <= tcTradedetails.Rows.Count - 1; i++)
                {
                    tcStatus.Add(Convert.ToString(tcTradedetails.Rows[i]["proc_status"]));
                    tcReqNo.Add(Convert.ToString(tcTradedetails.Rows[i]["proc_req_no"]));
                    tcOrderno.Add(Convert.ToString(tcTradedetails.Rows[i]["proc_order_no"]));
                    tcSource.Add(Convert.ToString(tcTradedetails.Rows[i]["proc_source"]));
                    // Convert.ToString turns an empty cell into "". Convert.ToInt32 throws on an
                    // empty error code, which abandons the whole file before any transaction
                    // starts.
                    tcErrorcode.Add(Convert.ToInt32(tcTradedetails.Rows[i]["proc_error_code"]));

                }
                // The transaction begins only after every row has parsed, so a parse failure
                // leaves nothing to roll back.
                loOracletransaction = loLdcommon.gcConn.BeginTransaction();

                oPROC_STATUS = new OracleParameter("status", OracleDbType.Char, ParameterDirection.Input);
                oPROC_REQ_NO = new OracleParameter("trano", OracleDbType.Char, ParameterDirection.Input);
                oPROC_ORDER_NO = new OracleParameter("orderno", OracleDbType.Char, ParameterDirection.Input);
                oPROC_SOURCE = new OracleParameter("io_source", OracleDbType.Char, ParameterDirection.Input);
                oPROC_ERROR_CODE = new OracleParameter("errcode", OracleDbType.Int32, ParameterDirection.Input);

                // An empty file skips the UPDATE, but the empty transaction is still committed and
                // "" is returned.
                if (tcStatus.Count > 0)
                {
                    // The slot filter is added to the SQL text from gcFirmnumber rather than
                    // bound. Each updated row stamps LH_ORDERNO with a new sequence value.
                    loOracleCommand.CommandText = "UPDATE SPEED_OS_ENTRY_LOG SET LH_STATUS =:status,  LH_ERRCODE=:errcode,LH_ORDER=:orderno, LH_ORDERNO=c1trans.internal_seq_no_s.NEXTVAL WHERE LH_ID = :trano AND clm_mtf_slot_id = '" + loLdcommon.gcFirmnumber + "'";
                    // A row is updated only when no order is recorded yet, or when the same order
                    // is recorded but LH_ORDERNO is still empty. A repeated acknowledgement for a
                    // row already stamped with LH_ORDERNO matches nothing.
                    loOracleCommand.CommandText = loOracleCommand.CommandText + " and ((LH_ORDER IS NULL and LH_ORDERNO IS NULL) OR (LH_ORDER =:orderno and LH_ORDERNO IS NULL ))"; // Checking Another condition added - To Avoid duplicate Ack Msg
                    loOracleCommand.CommandText = loOracleCommand.CommandText + " and LH_SOURCE = :io_source"; // Checking Another condition added - To Avoid duplicate Ack Msg
                    // With ArrayBindCount N, each parameter value is an array of length N and the
                    // UPDATE runs once per index. For example, 3 XML rows run three updates, the
                    // first using status[0], trano[0], orderno[0], io_source[0] and errcode[0].
                    loOracleCommand.ArrayBindCount = tcStatus.Count;
                    loOracleCommand.Parameters?.Clear();

                    oPROC_STATUS.Value = tcStatus.ToArray();
                    oPROC_REQ_NO.Value = tcReqNo.ToArray();
                    oPROC_SOURCE.Value = tcSource.ToArray();
                    oPROC_ORDER_NO.Value = tcOrderno.ToArray();
                    oPROC_ERROR_CODE.Value = tcErrorcode.ToArray();

                    // BindByName is set below, so the order of Add calls does not matter. :orderno
                    // appears twice in the SQL, and both places get the same element.
                    loOracleCommand.Parameters.Add(oPROC_ORDER_NO);
                    loOracleCommand.Parameters.Add(oPROC_SOURCE);
                    loOracleCommand.Parameters.Add(oPROC_ERROR_CODE);

                    loOracleCommand.Parameters.Add(oPROC_STATUS);
                    loOracleCommand.Parameters.Add(oPROC_REQ_NO);
                    loOracleCommand.BindByName = true;
                    // A row that matches no record adds nothing to ln and raises no error.
                    int ln = loOracleCommand.ExecuteNonQuery();

                }

                // The commit comes before the connection is closed, because closing first would
                // leave no open connection to commit on.
                loOracletransaction.Commit();
                loLdcommon.gcErrormessage = "";
                if (loLdcommon.gcConn != null && loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                if (loOracletransaction != null)
                {
                    loOracletransaction.Dispose();
                    loOracletransaction = null;
                }

                if (loOracleCommand != null)
                {
                    loOracleCommand.Parameters.Clear();
                    loOracleCommand.Dispose();
                    loOracleCommand = null;
                }
                // The parameters are disposed only on the success path.
                if (oPROC_STATUS != null) { oPROC_STATUS.Dispose(); oPROC_ORDER_NO.Dispose(); oPROC_SOURCE.Dispose(); oPROC_ERROR_CODE.Dispose(); oPROC_REQ_NO.Dispose(); }
                oPROC_STATUS = null;
                oPROC_ORDER_NO = null;
                oPROC_SOURCE = null;
                oPROC_ERROR_CODE = null;
                oPROC_REQ_NO = null;
                if (tcTradedetails != null) tcTradedetails.Dispose();
                tcTradedetails = null;
                if ((tcStatus != null)) tcStatus.Clear();
                if ((tcReqNo != null)) tcReqNo.Clear();
                if ((tcOrderno != null)) tcOrderno.Clear();
                if ((tcSource != null)) tcSource.Clear();
                if ((tcErrorcode != null)) tcErrorcode.Clear();

                tcStatus = null;
                tcReqNo = null;
                tcOrderno = null;
                tcSource = null;
                tcErrorcode = null;
                return "";

            }
            catch (Exception ex)
            {
                string laErrorLine = string.Empty;

                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        // laErrorLine takes the tail of the stack trace, starting six characters
                        // after the first "at line".
                        laErrorLine = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("at line", 0) + 6));
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Method : " + MethodBase.GetCurrentMethod().Name + "349056" + laErrorLine;//349056-at line
                // Logging uses the method name obtained by reflection, together with the full
                // stack trace.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "6739", "");

                // Rollback runs only if BeginTransaction was reached and the transaction is still
                // tied to a connection.
                if (loOracletransaction != null && loOracletransaction.Connection != null)
                {
                    loOracletransaction.Rollback();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // The finally block runs after every return, so loLdcommon.moDataadapter and
                // gcConn are both cleared for the caller.
                loLdcommon.moDataadapter?.Dispose(); loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose(); ; loLdcommon.gcConn = null;
            }
        }
    }
}
