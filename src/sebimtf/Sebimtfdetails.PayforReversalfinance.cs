/*
 * Turns rows of an XML payment file into a comma-separated voucher text file, writes a serial
 * value back to the finserial table, and returns a DataSet holding the name of the file it wrote.
 * The method first checks the connection, process bitness, dates, series tag and lock status. It
 * then reads the series row to get the next voucher number and loads exportvoucher_temptable,
 * keyed by company PAN, so narrations can be looked up. Next it writes one line per XML row that
 * has a positive amount and a client code, then updates finserial inside a transaction. Failures
 * set gcErrormessage on loLdcommon and return null.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using riskdetails;
using System.Reflection;
using Microsoft.VisualBasic;
using System.IO;
using Ldcommon;
using Constants = Ldcommon.Constants;
using System.Linq;
using System.Text.RegularExpressions;
using BLL;
namespace sebimtf
{
    public partial class Sebimtfdetails : BLL.BllDisposable
    {
        /// <summary>
        /// Returns a DataSet with one table holding the written file's full path, or null with
        /// gcErrormessage set. tnCqddno is the first cheque/DD number handed out to rows whose
        /// SEC_ISIN equals AUTOVOUCHERNO. The shared connection on loLdcommon must already be open;
        /// it is consumed by this call.
        /// </summary>
        public DataSet PayforReversalfinance(string tcExchangecode, DateTime tdVoucherdate, DateTime tdStartdate, ldclasslibrary loLdcommon, string tcFilepath, string tcXmlFile, string tcSeriescode, string tcSeriestag, string tcNarrationline1, string tcNarrationline2, string tcNarrationline3, string tcNarrationline4, string tcCashbankcode, int tnCqddno, int tnPurpose, int tnSebimtfproduct)
        {
            string lcSql = string.Empty;
            // The command is built from the shared connection before any check, so the early-exit
            // branches dispose it before returning.
            OracleCommand lcUpdatecmd = loLdcommon.gcConn.CreateCommand();
            StreamReader lsr = null;
            StreamWriter writer = null;
            riskinfo mriskstream = new riskinfo();
            try
            {
                // The method never opens the connection itself; a closed one ends the call here.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {

                    loLdcommon.gcErrormessage = Ldcommon.Remarks.NoDbConnection;
                    return null;
                }
                // A 32-bit process on a 64-bit OS is rejected. The nested state check can only
                // swap the message for NoDbConnection; both branches return null.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {

                    loLdcommon.gcErrormessage = Ldcommon.Remarks.OracleCanNotValidOnX64Environment;
                    if (loLdcommon.gcConn.State != ConnectionState.Open)
                    {
                        loLdcommon.gcErrormessage = Ldcommon.Remarks.NoDbConnection;
                        return null;
                    }
                    return null;
                }
                // Only a voucher date earlier than the start date is rejected; equal dates pass.
                if (tdVoucherdate < tdStartdate)
                {

                    loLdcommon.gcErrormessage = Ldcommon.Remarks.InvalidDate;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    lcUpdatecmd?.Parameters?.Clear(); lcUpdatecmd?.Dispose(); lcUpdatecmd = null; ;
                    return null;
                }
                // The comparison is exact and case-sensitive, so a tag of "pf" or " PF" is
                // rejected too.
                if (tcSeriestag != "PF")
                {

                    loLdcommon.gcErrormessage = "Invalid Voucher Tag, Voucher processing is only allowed for \'PF\' Series Tag";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    lcUpdatecmd?.Parameters?.Clear(); lcUpdatecmd?.Dispose(); lcUpdatecmd = null; ;
                    return null;
                }
                // Processing continues only when checklockstatus returns exactly 1. This branch
                // sets no message of its own before returning null.
                if (loLdcommon.checklockstatus(tcExchangecode, Ldcommon.Constants.PAYMENTDATETIME, Ldcommon.Constants.PAYMENTDATETIME, 0, Ldcommon.Constants.PAYMENTDATETIME, tdVoucherdate, true) != 1)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    lcUpdatecmd?.Parameters?.Clear(); lcUpdatecmd?.Dispose(); lcUpdatecmd = null; ;
                    return null;
                }
                DataTable loSeriesdata = new DataTable();
                // Firm number, financial year and tag are placed in the SQL text, while the series
                // code is bound through the :seriescode parameter.
                lcSql = Ldcommon.Queries.acvarientsql + " where finfirm_cmn_firmnumber ='" + loLdcommon.gcFirmnumber + "'";
                lcSql = lcSql + " and finfirm_finfcy_code = " + loLdcommon.gnFinancialyear + " and finserial_senum_seriescode=:seriescode";
                lcSql = lcSql + " and finserial_tag_code='" + tcSeriestag + "'";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("seriescode", tcSeriescode);
                loLdcommon.moDataadapter.Fill(loSeriesdata);
                if (loSeriesdata.Rows.Count == 0)
                {

                    loLdcommon.gcErrormessage = Ldcommon.Remarks.Noseriesvariants;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loSeriesdata?.Rows?.Clear();
                    loSeriesdata?.Dispose();

                    lcUpdatecmd?.Parameters?.Clear(); lcUpdatecmd?.Dispose(); lcUpdatecmd = null; ;
                    return null;
                }
                // The next voucher number is the stored serial plus one. For example, a stored 41
                // makes the first line's voucher 42.
                int vnVoucherno = System.Convert.ToInt32(loSeriesdata.Rows[0][Ldcommon.Constants.SERIALNUMBER]) + 1;
                DataTable loWorkingtable = new DataTable();

                DataTable loMessages = new DataTable();
                var lcFilePath = string.Empty;
                // The directory is created from the untrimmed argument before the blank check
                // below picks the folder actually used.
                if (!loLdcommon.Createdirectory(tcFilepath))
                {

                    loLdcommon.gcErrormessage = "Unable to create the directory for the text file";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // A blank or whitespace path falls back to the temp folder, which ends in a
                // separator. Paths are joined by plain concatenation, so a supplied folder also
                // needs a trailing separator, e.g. C:\out\ + data.xml.
                if (tcFilepath.Trim() == "")
                {
                    lcFilePath = Path.GetTempPath();
                }
                else
                {
                    lcFilePath = tcFilepath.Trim();
                }

                DataTable loTemp = new DataTable();
                // fff_compno is the pay-to company PAN, or the by-pay-to PAN when the first is
                // null; inVGroup defaults to 'OT'.
                lcSql = "select e.pn  , e.pn_seriestag  , e.voucherdate   , e.exchangecode   , e.xml_broker_code ,e.xml_payin_code  , e.xml_table_code ";
                lcSql = lcSql + ", e.vouchernumber    , e.xml_voucher_number , e.sebi                  , e.xml_security_code       , e.sebi_code        , e.isin          , e.xml_isin ";
                lcSql = lcSql + ", e.quantity         , e.xml_quantity       , e.obligationset         , e.amount                  , e.clientcode3          , e.xml_client_code3 , e.cmncode  , e.xml_client_code ";
                lcSql = lcSql + ", e.xml_debitamount , e.xml_credit_amount  , e.narration1 , e.narration2, e.transaction_type, e.internalreferencenumber    ";
                lcSql = lcSql + ", e.narration3       , e.narration4 ,  Nvl(e.COL_PAYTOID_COMPANYPANNO, e.COL_BYPAYTOID_COMPANYPANNO) fff_compno  ";
                lcSql = lcSql + ", nvl(e.Col_INVGROUPLINK ,'OT') inVGroup  ";
                lcSql = lcSql + "from exportvoucher_temptable e where e.cmpcd = '" + loLdcommon.gcFirmnumber + "'";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTemp);


                // The key lets Rows.Find look rows up by fff_compno. Setting it throws if the fill
                // returned duplicate or null values, and that exception goes to the catch block.
                loTemp.PrimaryKey = new DataColumn[] {
                    loTemp.Columns["fff_compno"]
                };
                lcSql = string.Empty;
                DataTable loXmldata = new DataTable();
                // The XML columns read in the loop (AMOUNT, CLIENTCODE3, SEC_ISIN, CQDD_NO and
                // others) must exist, or indexing them throws.
                loXmldata.ReadXml(lcFilePath + tcXmlFile);
                bool vlSuccessflag = false;
                DataTable loFiledetails = new DataTable();
                // The false condition returns no rows; the query only shapes an empty table with
                // one rpt_filename column to carry the output file name.
                lcSql = "select '' rpt_filename  from dual where 1 = 2";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loFiledetails);
                int x = 0;
                // The name is the folder, the MonthName constant, a yyyyMMddHHmmss stamp and
                // ".seb". StreamWriter replaces any existing file with that name, so two runs in
                // the same second write to one file.
                string lcTextfilefullname = lcFilePath + Ldcommon.Constants.MonthName + DateTime.Now.ToString("yyyyMMddHHmmss") + ".seb";
                writer = null;
                writer = new StreamWriter(lcTextfilefullname);
                DataRow Filename = loFiledetails.NewRow();
                Filename[Constants.RPT_FILENAME] = lcTextfilefullname;
                loFiledetails.Rows.Add(Filename);
                long vnCqddno = tnCqddno;




                for (int i = 0; i <= loXmldata.Rows.Count - 1; i++)
                {
                    if (System.Convert.ToDouble(loXmldata.Rows[i][Ldcommon.Constants.AMOUNT]) > 0)
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.CLIENTCODE3])))
                        {
                            lcSql = string.Empty;
                            // Every line carries these fixed security code and ISIN values.
                            string lcSeccode = "y9999";
                            string lcIsin = "IN9999";
                            string lcNarrationline1 = "";
                            string lcNarrationline2 = "";
                            string lcNarrationline3 = "";
                            int vnSecondaryprdt = tnSebimtfproduct;
                            string lcCashBnkCode = tcCashbankcode;
                            string lcexchangecode = tcExchangecode;

                            var lcVouchercode = string.Empty;
                            var lcDpIdorPanofbuyer = string.Empty;
                            string lcDpclid = string.Empty.PadLeft(10, ' ');
                            string lcAccountNumber = string.Empty.PadLeft(10, ' ');
                            string lcbsdatatype = string.Empty;
                            // Post-increment: this line uses the current number, and the next
                            // written line gets one more.
                            string lcvouno1 = (vnVoucherno++).ToString().Trim();
                            lcbsdatatype = string.Empty;
                            lcDpclid = Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.CLIENTCODE]);
                            lcAccountNumber = Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.CLIENTCODE2]);
                            // Example: series "AB" and number 42 give "PFAB   0000042". Series
                            // codes longer than five characters are kept whole, not cut.
                            lcVouchercode = "PF" + tcSeriescode.PadRight(5, ' ') + lcvouno1.PadLeft(7, '0');
                            lcDpIdorPanofbuyer = Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.SEC_ISIN]);
                            lcbsdatatype = Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.EXECUTING]);
                            // Rows marked AUTOVOUCHERNO take numbers from a running counter
                            // started at tnCqddno, e.g. 500 then 501 for the next such row. Other
                            // rows take the number from their CQDD_NO column.
                            if (Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.SEC_ISIN]) == Ldcommon.Constants.AUTOVOUCHERNO)
                            {
                                vnCqddno = tnCqddno;
                                tnCqddno = tnCqddno + 1;
                            }
                            else
                            {
                                vnCqddno = Convert.ToInt64(loXmldata.Rows[i][Ldcommon.Constants.CQDD_NO]);
                            }
                            string lcLine = string.Empty;
                            string lcNarrationLine1 = tcNarrationline1;
                            string lcNarrationLine2 = tcNarrationline2;
                            string lcNarrationLine3 = tcNarrationline3;
                            string lcNarrationLine4 = tcNarrationline4;
                            // The SEC_ISIN value, upper-cased and trimmed, is the lookup key. On a
                            // match, the four narrations are rebuilt from transaction_type, the
                            // internal reference, narration3 and narration4. Otherwise the
                            // caller's narration arguments stay.
                            if (loTemp.Rows.Count != 0)
                            {
                                DataRow loFoundrow;
                                loFoundrow = loTemp.Rows.Find(new object[] { lcDpIdorPanofbuyer.ToUpper().Trim() });
                                if (loFoundrow != null)
                                {
                                    // An empty EXECUTIONTIME becomes PAYMENTDATETIME. The sixth
                                    // argument is the SEC_ISIN value when it equals PANNO,
                                    // ACCOUNTNO or PANNOOFBUYER, and otherwise the cheque/DD
                                    // number.
                                    lcNarrationLine1 = mriskstream.PaymentnarrationLegend(Convert.ToString(loFoundrow["transaction_type"]), (string.IsNullOrEmpty(Convert.ToString(loXmldata.Rows[i]["EXECUTIONTIME"]).Trim()) ? Ldcommon.Constants.PAYMENTDATETIME : Convert.ToString(loXmldata.Rows[i]["EXECUTIONTIME"])), (string.IsNullOrEmpty(lcAccountNumber) ? "" : lcAccountNumber), lcbsdatatype, "", ((lcDpIdorPanofbuyer.Trim() == Constants.PANNO || lcDpIdorPanofbuyer.Trim() == Constants.ACCOUNTNO || lcDpIdorPanofbuyer.Trim() == Constants.PANNOOFBUYER) ? lcDpIdorPanofbuyer.Trim() : vnCqddno.ToString().Trim()), Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.NARRATION]));
                                    lcNarrationLine2 = mriskstream.PaymentnarrationLegend(Convert.ToString(loFoundrow[Ldcommon.Constants.INTERNALREFERENCENUMBER]), (string.IsNullOrEmpty(Convert.ToString(loXmldata.Rows[i]["EXECUTIONTIME"]).Trim()) ? Ldcommon.Constants.PAYMENTDATETIME : Convert.ToString(loXmldata.Rows[i]["EXECUTIONTIME"])), (string.IsNullOrEmpty(lcAccountNumber) ? "" : lcAccountNumber), lcbsdatatype, "", ((lcDpIdorPanofbuyer.Trim() == Constants.PANNO || lcDpIdorPanofbuyer.Trim() == Constants.ACCOUNTNO || lcDpIdorPanofbuyer.Trim() == Constants.PANNOOFBUYER) ? lcDpIdorPanofbuyer.Trim() : vnCqddno.ToString().Trim()), Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.NARRATION]));
                                    lcNarrationLine3 = mriskstream.PaymentnarrationLegend(Convert.ToString(loFoundrow["narration3"]), (string.IsNullOrEmpty(Convert.ToString(loXmldata.Rows[i]["EXECUTIONTIME"]).Trim()) ? Ldcommon.Constants.PAYMENTDATETIME : Convert.ToString(loXmldata.Rows[i]["EXECUTIONTIME"])), (string.IsNullOrEmpty(lcAccountNumber) ? "" : lcAccountNumber), lcbsdatatype, "", ((lcDpIdorPanofbuyer.Trim() == Constants.PANNO || lcDpIdorPanofbuyer.Trim() == Constants.ACCOUNTNO || lcDpIdorPanofbuyer.Trim() == Constants.PANNOOFBUYER) ? lcDpIdorPanofbuyer.Trim() : vnCqddno.ToString().Trim()), Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.NARRATION]));
                                    lcNarrationLine4 = mriskstream.PaymentnarrationLegend(Convert.ToString(loFoundrow["narration4"]), (string.IsNullOrEmpty(Convert.ToString(loXmldata.Rows[i]["EXECUTIONTIME"]).Trim()) ? Ldcommon.Constants.PAYMENTDATETIME : Convert.ToString(loXmldata.Rows[i]["EXECUTIONTIME"])), (string.IsNullOrEmpty(lcAccountNumber) ? "" : lcAccountNumber), lcbsdatatype, "", ((lcDpIdorPanofbuyer.Trim() == Constants.PANNO || lcDpIdorPanofbuyer.Trim() == Constants.ACCOUNTNO || lcDpIdorPanofbuyer.Trim() == Constants.PANNOOFBUYER) ? lcDpIdorPanofbuyer.Trim() : vnCqddno.ToString().Trim()), Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.NARRATION]));
                                }
                            }
                            // Fields are joined with commas, including one after the last field.
                            // Values are written as they are, so a comma inside any value adds a
                            // column for a reader that splits on commas.
                            lcLine = lcVouchercode + Convert.ToString(",");
                            lcLine = lcLine + tdVoucherdate.ToString("dd/MM/yyyy") + Convert.ToString(",");
                            lcLine = lcLine + lcCashBnkCode + Convert.ToString(",");
                            lcLine = lcLine + lcexchangecode + Convert.ToString(",");
                            lcLine = lcLine + loXmldata.Rows[i][Ldcommon.Constants.CONTRACTNO] + Convert.ToString(",");
                            lcLine = lcLine + vnCqddno.ToString().Trim() + Convert.ToString(",");
                            // Convert.ToString(double) formats with the current culture. The same
                            // amount is written again a few fields later.
                            lcLine = lcLine + System.Convert.ToString(System.Convert.ToDouble(loXmldata.Rows[i][Ldcommon.Constants.AMOUNT])) + Convert.ToString(",");
                            lcLine = lcLine + lcSeccode + Convert.ToString(",");
                            lcLine = lcLine + lcIsin + Convert.ToString(",");
                            lcLine = lcLine + Convert.ToString(loXmldata.Rows[i][Ldcommon.Constants.CLIENTCODE3]) + Convert.ToString(",");
                            lcLine = lcLine + System.Convert.ToString(System.Convert.ToDouble(loXmldata.Rows[i][Ldcommon.Constants.AMOUNT])) + Convert.ToString(",");
                            // The lower-case lcNarrationline1, 2 and 3 locals are set to empty at
                            // the start of the loop body and never changed, so their columns come
                            // out empty. The looked-up narrations fill the next four columns.
                            lcLine = lcLine + lcNarrationline1 + Convert.ToString(",");
                            lcLine = lcLine + lcNarrationLine1 + Convert.ToString(",");
                            lcLine = lcLine + lcNarrationLine2 + Convert.ToString(",");
                            lcLine = lcLine + lcNarrationLine3 + Convert.ToString(",");
                            lcLine = lcLine + lcNarrationLine4 + Convert.ToString(",");
                            // x stays 0, so this column is always "0".
                            lcLine = lcLine + System.Convert.ToString(x) + Convert.ToString(",");
                            lcLine = lcLine + Convert.ToString(",");
                            lcLine = lcLine + lcDpclid + Convert.ToString(",");
                            lcLine = lcLine + Convert.ToString(",");
                            lcLine = lcLine + lcAccountNumber + Convert.ToString(",");
                            lcLine = lcLine + Convert.ToString(",");
                            lcLine = lcLine + lcNarrationline2 + Convert.ToString(",");
                            lcLine = lcLine + Convert.ToString(",");
                            lcLine = lcLine + Convert.ToString(vnSecondaryprdt) + Convert.ToString(",");
                            lcLine = lcLine + lcNarrationline3 + Convert.ToString(",");
                            lcLine = lcLine + Convert.ToString(",");
                            lcLine = lcLine + Convert.ToString(",");
                            lcLine = lcLine + lcDpIdorPanofbuyer + Convert.ToString(",");
                            lcLine = lcLine + Convert.ToString(",");
                            lcLine = lcLine + tnPurpose.ToString() + Convert.ToString(",");
                            writer.WriteLine(lcLine);
                        }
                    }
                }
                // Closing flushes the file before the database update. If the update fails, the
                // file stays on disk while the method returns null.
                if (writer != null)
                {
                    writer.Close();
                }
                loFiledetails.TableName = Constants.TABLEFILEDETAILS;
                lcUpdatecmd.CommandType = CommandType.Text;
                OracleTransaction loUpdatetransaction = null;
                // The transaction covers only the one update below and is committed straight after
                // it.
                loUpdatetransaction = loLdcommon.gcConn.BeginTransaction();
                lcUpdatecmd.Transaction = loUpdatetransaction;
                // cqdd_no receives vnVoucherno, one past the last voucher used. For example,
                // serial 41 and three written lines give 42, 43 and 44, and 45 is stored; with no
                // lines, 42 is stored.
                lcUpdatecmd.CommandText = "Update finserial set cqdd_no=:cqdd_no where fir_cmn_firmnumber=" + loLdcommon.gcFirmnumber + " and fse_senum_seriescode=:seriescode and fse_fcy_code=" + loLdcommon.gnFinancialyear.ToString();
                lcUpdatecmd.CommandText = lcUpdatecmd.CommandText + " and finserial_tag_code='" + tcSeriestag + "'";
                lcUpdatecmd.Parameters.Clear();
                // The managed Oracle command binds by position by default, so the Add order must
                // match the placeholder order: cqdd_no first, then seriescode.
                OracleParameter lccqdd_no = lcUpdatecmd.Parameters.Add(":cqdd_no", vnVoucherno);
                lcUpdatecmd.Parameters.Add("seriescode", tcSeriescode);
                lcUpdatecmd.ExecuteNonQuery();
                loUpdatetransaction.Commit();
                // vlSuccessflag is never set to true, so the plain success message is the one
                // assigned.
                if (vlSuccessflag != true)
                {

                    loLdcommon.gcErrormessage = Ldcommon.Remarks.Successfultxtfileconversion;
                }
                else
                {
                    loLdcommon.gcErrormessage = Ldcommon.Remarks.Successfultxtfileconversionwitherroroccurred;
                }
                lcSql = string.Empty;
                if (lsr != null) { lsr.Dispose(); }
                if (writer != null) { writer.Dispose(); }
                lsr = null; writer = null;
                // The work tables are cleared and disposed. loFiledetails is left alone because it
                // becomes the returned result.
                loXmldata?.Rows?.Clear();
                loTemp?.Rows?.Clear();
                loWorkingtable?.Rows?.Clear();
                loMessages?.Rows?.Clear();
                loSeriesdata?.Rows?.Clear();
                loXmldata?.Dispose();
                loTemp?.Dispose();
                loWorkingtable?.Dispose();
                loMessages?.Dispose();
                loSeriesdata?.Dispose();
                loUpdatetransaction?.Dispose(); loUpdatetransaction = null;
                lcUpdatecmd?.Parameters?.Clear(); lcUpdatecmd?.Dispose(); lcUpdatecmd = null; ;
                // The caller gets a DataSet whose only table, named TABLEFILEDETAILS, has one row
                // with the text file path.
                DataSet loResult = new DataSet();
                loResult.Tables.Add(loFiledetails);
                mriskstream = null;
                if (loLdcommon != null && loLdcommon.gcConn != null && loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return loResult;
            }
            catch (Exception loException)
            {
                // The line number is read only when the stack trace carries "line N" text that
                // does not start at index 0. Substring(5) drops the "line " prefix, leaving the
                // digits.
                int lineNo = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(loException.StackTrace, "line \\b\\d+"))
                {
                    if (Conversion.Val(Regex.Match(loException.StackTrace, "line \\b\\d+").Index) > 0)
                    {
                        lineNo = System.Convert.ToInt32(Regex.Match(loException.StackTrace, "line \\b\\d+").Value.Substring(5));
                    }
                }

                // The label reads "Line No", but the method name comes first. With no line info
                // the text ends like "PayforReversalfinance /0".
                loLdcommon.gcErrormessage = "Error occurred during selected data " +
                                        " Processing:" + loException.Message +
                                        Environment.NewLine +
                                        "Procedure Line No :" + MethodBase.GetCurrentMethod().Name +
                                        " /" + lineNo.ToString();
                if (lsr != null) { lsr.Close(); }
                if (lsr != null) { lsr.Dispose(); }
                if (writer != null) { writer.Dispose(); }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // User id and login IP are joined without a separator. lcSql is whatever SQL text
                // was assigned last and may be empty.
                loLdcommon.WriteToErrorLog(Ldcommon.Constants.PROCESSINGLOG, loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // This runs on every exit, early returns included. It disposes the adapter and
                // connection and sets both to null on loLdcommon, so any later database work needs
                // a new connection.
                loLdcommon.moDataadapter?.Dispose(); loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose(); loLdcommon.gcConn = null;
            }
        }
    }
}
