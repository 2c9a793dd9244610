/*
 * Builds square-off journal vouchers from transactions read from an XML file. It returns them as a
 * DataTable and also writes them as pipe-delimited records to a text file. The single method first
 * checks the open connection, the process bitness, the setup parameters, the debit account and the
 * series date rule. It then loads and sorts the XML rows and, for each row with no positive amount
 * but a positive amtsoff, emits two balanced two-line vouchers numbered from imtf_documentnumber.
 * Results and failures are reported through gcErrormessage on the passed common library, and the
 * finally block disposes and nulls its adapter and connection on every exit.
 */
using System;
using System.IO;
using System.Data;
using Microsoft.VisualBasic;
using BLL;
using Ldcommon;
using Ldmasters;
using System.Reflection;
using System.Text.RegularExpressions;

namespace sebimtf
{
    public partial class Sebimtfdetails : BLL.BllDisposable
    {
        /// <summary>
        /// for sebi squreoff process
        /// </summary>
        public DataTable SebimtfSquareoffjv(Ldcommon.ldclasslibrary loLdcommon, string tcXmlfile, string tcFilepath, int tnDatasessionid, System.DateTime tdTransactiondate, string tcSeriescode,
                                            string tcSeriestag, string tcExchcode, string tcNarrationline1, string tcNarrationline2, string tcNarrationline3, string tcNarrationline4,
                                            string tcDebitac, int tnSebimtfproduct, out string tcOutputfile, string tcBackend, Ldmasters.ldclasslibrary loLdmasters, int tnMtfmovementonly)
        {
            // lcSql holds the most recent SQL text so the catch block can pass it to the error
            // log; it stays empty if the failure happens before the schema query is built.
            string lcSql = string.Empty;
            DataTable loSetupdt;
            DataTable loSeriesmaster;
            DataTable loTransaction;
            DataTable loJvdetail;
            string tcPath;
            // The writer stays null until the output file name is known, so each cleanup path can
            // test it before closing.
            StreamWriter loStreamwriter = null;
            string lcOutputfile = null;
            // lcSerialnumber carries the running document number across loop iterations; an empty
            // lcSerialnumber_str marks that no number has been taken yet in this call.
            int lcSerialnumber = 0;
            string lcSerialnumber_str = null;

            try
            {
                // The out parameter is set to null first so every early return leaves it assigned.
                // It receives the file path only after the file has been fully written and closed.
                tcOutputfile = null;
                loTransaction = new DataTable();
                loSeriesmaster = new DataTable();
                loJvdetail = new DataTable();
                // The caller must open gcConn before calling; with a closed connection the method
                // returns null with message 1 and runs no query.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = General.geterrormessage(1);
                    return null;
                }

                // On a 64-bit operating system a 32-bit process is rejected with message 205 after
                // closing the connection; on a 32-bit operating system no check is made.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = General.geterrormessage(205);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Setup parameters are read with the session id and the value 5. The call reports
                // through gcErrormessage, and processing continues only when that message begins
                // with "HC".
                loSetupdt = loLdcommon.getsetupparameters(tnDatasessionid, 5);
                // The same "HC" prefix test follows each library call in this method. Any other
                // prefix closes the connection, disposes the tables held so far and returns null,
                // leaving the library's message for the caller.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "HC")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if ((loSetupdt != null))
                    {
                        loSetupdt.Dispose();
                        loSetupdt = null;
                    }
                    if ((loTransaction != null))
                    {
                        loTransaction.Dispose();
                        loTransaction = null;
                    }
                    return null;
                }

                // A debit account is required because every voucher below posts one of its two
                // lines to it; a null or empty value fails with message 638875.
                if (string.IsNullOrEmpty(tcDebitac))
                {
                    loLdcommon.gcErrormessage = General.geterrormessage(638875);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if ((loSetupdt != null))
                    {
                        loSetupdt.Dispose();
                        loSetupdt = null;
                    }
                    if ((loTransaction != null))
                    {
                        loTransaction.Dispose();
                        loTransaction = null;
                    }
                    return null;
                }

                // The series master is looked up for source ETR and the given series code. Single
                // quotes in the code are doubled before the value is placed inside the quoted
                // filter text, and a null code becomes an empty string.
                loSeriesmaster = loLdmasters.getSeriesmaster(1, tnDatasessionid, " and source = 'ETR'", " and series = '" + (tcSeriescode ?? string.Empty).Replace("'", "''") + "'", "ETR", tcBackend, loLdcommon);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "HC")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (loSeriesmaster != null)
                    {
                        loSeriesmaster.Dispose();
                        loSeriesmaster = null;
                    }
                    if ((loSetupdt != null))
                    {
                        loSetupdt.Dispose();
                        loSetupdt = null;
                    }
                    if ((loTransaction != null))
                    {
                        loTransaction.Dispose();
                        loTransaction = null;
                    }
                    return null;
                }

                // The first series row's orientation picks a date rule: "F" requires the
                // transaction month to equal startingmonth, "Z" requires the transaction date to
                // equal startingdate, and any other value skips both checks. Example:
                // startingmonth 4 with a transaction dated in May fails with 349081.
                switch (Convert.ToString(loSeriesmaster.Rows[0]["orientation"]).Trim())
                {
                    case "F":
                        {
                            if (Convert.ToInt32(loSeriesmaster.Rows[0]["startingmonth"]) != Convert.ToInt32(tdTransactiondate.ToString("MM")))
                            {
                                loLdcommon.gcErrormessage = General.geterrormessage(349081);
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                if (loSeriesmaster != null)
                                {
                                    loSeriesmaster.Dispose();
                                    loSeriesmaster = null;
                                }
                                if ((loSetupdt != null))
                                {
                                    loSetupdt.Dispose();
                                    loSetupdt = null;
                                }
                                if ((loTransaction != null))
                                {
                                    loTransaction.Dispose();
                                    loTransaction = null;
                                }
                                return null;
                            }

                            break;
                        }

                    case "Z":
                        {
                            // DateTime equality also compares the time of day, so a startingdate
                            // at midnight matches only a transaction date that carries no time
                            // part.
                            if (Convert.ToDateTime(loSeriesmaster.Rows[0]["startingdate"]) != tdTransactiondate)
                            {
                                loLdcommon.gcErrormessage = General.geterrormessage(349195);
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                if (loSeriesmaster != null)
                                {
                                    loSeriesmaster.Dispose();
                                    loSeriesmaster = null;
                                }
                                if ((loSetupdt != null))
                                {
                                    loSetupdt.Dispose();
                                    loSetupdt = null;
                                }
                                if ((loTransaction != null))
                                {
                                    loTransaction.Dispose();
                                    loTransaction = null;
                                }
                                return null;
                            }

                            break;
                        }
                }

                //--- Code to read .xml file
                if (tcFilepath.Trim() == "")
                {
                    // A blank path falls back to the system temp folder. The chosen folder is
                    // created if needed and receives the output file.
                    tcPath = Path.GetTempPath();
                }
                else
                {
                    tcPath = tcFilepath.Trim();
                }

                // If the folder cannot be created, the method closes the connection and returns
                // null without setting a message here.
                if (!loLdcommon.Createdirectory(tcPath))
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // The XML path is used as given and does not depend on tcPath, which only decides
                // where the output file goes.
                if (!File.Exists(tcXmlfile))
                {
                    loLdcommon.gcErrormessage = General.geterrormessage(13) + " : " + tcXmlfile + "!" + General.geterrormessage(13043);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (loSeriesmaster != null)
                    {
                        loSeriesmaster.Dispose();
                        loSeriesmaster = null;
                    }
                    if ((loSetupdt != null))
                    {
                        loSetupdt.Dispose();
                        loSetupdt = null;
                    }
                    if ((loTransaction != null))
                    {
                        loTransaction.Dispose();
                        loTransaction = null;
                    }
                    return null;
                }

                // DTD processing is ignored and no resolver is set, so the reader does not fetch
                // external resources while loading the transaction rows.
                var loXmlsettings = new System.Xml.XmlReaderSettings();
                loXmlsettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                loXmlsettings.XmlResolver = null;
                using (var loXmlreader = System.Xml.XmlReader.Create(tcXmlfile, loXmlsettings))
                {
                    // ReadXml infers the columns from the file. The loop below expects amount,
                    // amtsoff, ledgerbalance, AccountCode and accountingcode values that convert
                    // to numbers or strings.
                    loTransaction.ReadXml(loXmlreader);
                }
                // A file that yields no rows fails with message 349300 before any output file is
                // created.
                if (loTransaction.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = General.geterrormessage(349300);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (loSeriesmaster != null)
                    {
                        loSeriesmaster.Dispose();
                        loSeriesmaster = null;
                    }
                    if ((loSetupdt != null))
                    {
                        loSetupdt.Dispose();
                        loSetupdt = null;
                    }
                    if ((loTransaction != null))
                    {
                        loTransaction.Dispose();
                        loTransaction = null;
                    }
                    return null;
                }
                loTransaction.TableName = "Transaction";

                // Sort the data in ascending order on basis of the accounting code.
                loTransaction.DefaultView.Sort = "accountingcode";
                // ToTable copies the view in sort order, replacing loTransaction with a sorted
                // table. Rows are therefore processed by ascending accountingcode, and this fixes
                // the order in which document numbers are handed out.
                loTransaction = loTransaction.DefaultView.ToTable();

                loStreamwriter = null;
                // The name uses the current clock date, not the transaction date, formatted as
                // day, culture-dependent abbreviated month and four-digit year; for exchange code
                // AB it reads SBNAB plus that date plus .BTI. CreateText overwrites an existing
                // file, so a second run on the same day with the same code replaces the first
                // output.
                lcOutputfile = tcPath + "\\" + "SBN" + tcExchcode.Trim() + DateTime.Now.ToString("ddMMMyyyy") + ".BTI";
                loStreamwriter = File.CreateText(lcOutputfile);

                var lcLinestring_1 = string.Empty;
                var lcLinestring_2 = string.Empty;

                lcSql = string.Empty;
                // The query returns no rows because of "where 1 = 2" and serves only to let Fill
                // build loJvdetail with these columns and types. Oracle returns unquoted aliases
                // in upper case, and lookups such as dr["EntrySerial"] still find them because
                // DataTable column names fall back to a case-insensitive match.
                lcSql = lcSql + " select cast(null as varchar2(20)) jv_documentno, sysdate jv_docdate, cast(null as varchar2(20)) origin,";
                lcSql = lcSql + " 0 entryserial, cast(null as varchar2(10)) sourcecode, cast(null as varchar2(50)) accountcode,";
                lcSql = lcSql + " cast(null as varchar2(10)) currcode, cast(null as varchar2(50)) accountingcode, 0 amount, cast(null as varchar2(1)) txndc,";
                lcSql = lcSql + " cast(null as varchar2(200)) narration1, cast(null as varchar2(200)) narration2,";
                lcSql = lcSql + " cast(null as varchar2(200)) narration3, cast(null as varchar2(200)) narration4,";
                lcSql = lcSql + " 0 txntypeid, 0 productcode, 0 segcode, 0 branchcode, 0 locationcode, 0 costcenter, cast(null as varchar2(10)) project";
                lcSql = lcSql + " from dual where 1 = 2";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // After this Fill, loJvdetail has the schema but no rows. The adapter sits in
                // moDataadapter until the serial-number adapters replace it.
                loLdcommon.moDataadapter.Fill(loJvdetail);

                // Resetting both values here restarts numbering from fm_serialnumber on every
                // call; nothing in this method writes used numbers back to imtf_documentnumber.
                lcSerialnumber = 0;
                lcSerialnumber_str = string.Empty;

                for (int i = 0; i <= loTransaction.Rows.Count - 1; i++)
                {
                    // Only rows whose amount is zero or negative and whose amtsoff is positive
                    // produce vouchers; all other rows are passed over without any message.
                    if ((Convert.ToDouble(loTransaction.Rows[i]["amount"]) <= 0))
                    {
                        if ((Convert.ToDouble(loTransaction.Rows[i]["amtsoff"]) > 0))
                        {
                            // The posted amount is the smaller of the absolute ledger balance and
                            // amtsoff. Example: ledgerbalance -1500 with amtsoff 1000 gives 1000,
                            // and ledgerbalance -800 with amtsoff 1000 gives 800.
                            double totalAmount = Math.Abs(Convert.ToDouble(loTransaction.Rows[i]["ledgerbalance"])) < Convert.ToDouble(loTransaction.Rows[i]["amtsoff"]) ?
                                        Math.Abs(Convert.ToDouble(loTransaction.Rows[i]["ledgerbalance"])) : Convert.ToDouble(loTransaction.Rows[i]["amtsoff"]);
                            // loSeriesmaster is reused as a scratch table for the number range.
                            // Clear drops its rows so that Rows[0] below reads the row just
                            // fetched.
                            loSeriesmaster?.Clear();
                            // The range is keyed by firm number, financial year, series code and
                            // series tag, all bound by name rather than concatenated into the
                            // text.
                            lcSql = "select fm_serialnumber, to_serialnumber from imtf_documentnumber where seg_number = :seg_number";
                            lcSql = lcSql + " and fin_year = :fin_year and scheme_code = :scheme_code and scheme_year = :scheme_year";
                            var loSerialadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                            loSerialadapter.SelectCommand.BindByName = true;
                            loSerialadapter.SelectCommand.Parameters.Add("seg_number", loLdcommon.gcFirmnumber);
                            loSerialadapter.SelectCommand.Parameters.Add("fin_year", loLdcommon.gcFinancialyear);
                            loSerialadapter.SelectCommand.Parameters.Add("scheme_code", tcSeriescode);
                            loSerialadapter.SelectCommand.Parameters.Add("scheme_year", tcSeriestag);
                            loLdcommon.moDataadapter = loSerialadapter;
                            loLdcommon.moDataadapter.Fill(loSeriesmaster);
                            // With no range row for these keys, the partly written output file is
                            // closed and null is returned with message 1602. Lines already added
                            // to loJvdetail are discarded along with it.
                            if (loSeriesmaster.Rows.Count == 0)
                            {
                                if ((loStreamwriter != null))
                                {
                                    loStreamwriter.Close();
                                }
                                loLdcommon.gcErrormessage = General.geterrormessage(1602);
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                if ((loStreamwriter != null))
                                {
                                    loStreamwriter.Dispose();
                                    loStreamwriter = null;
                                }
                                if ((loSeriesmaster != null))
                                {
                                    loSeriesmaster.Dispose();
                                    loSeriesmaster = null;
                                }
                                if ((loTransaction != null))
                                {
                                    loTransaction.Dispose();
                                    loTransaction = null;
                                }
                                if ((loSetupdt != null))
                                {
                                    loSetupdt.Dispose();
                                    loSetupdt = null;
                                }
                                return null;
                            }

                            // The first qualifying row starts at fm_serialnumber, and later rows
                            // continue from the last number used. Example: fm_serialnumber 500
                            // gives vouchers 500 and 501 for the first row and 502 and 503 for the
                            // second.
                            lcSerialnumber = lcSerialnumber_str.Length == 0 ? Convert.ToInt32(loSeriesmaster.Rows[0]["fm_serialnumber"]) : lcSerialnumber + 1;
                            lcSerialnumber_str = lcSerialnumber.ToString().Trim();
                            // The document number is the series code right-padded with spaces to
                            // five characters, then the serial left-padded with zeros to seven
                            // digits. Example: series AB and serial 500 give "AB   0000500";
                            // longer codes or serials are kept whole.
                            lcLinestring_1 = tcSeriescode.PadRight(5, ' ') + lcSerialnumber_str.PadLeft(7, '0');
                            // The same range is read again. Its result only requires the row to
                            // still be present before the second number is taken; fm_serialnumber
                            // is not read from it because the counter has already moved.
                            loSeriesmaster?.Clear();
                            lcSql = "select fm_serialnumber, to_serialnumber from imtf_documentnumber where seg_number = :seg_number";
                            lcSql = lcSql + " and fin_year = :fin_year and scheme_code = :scheme_code and scheme_year = :scheme_year";
                            loSerialadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                            loSerialadapter.SelectCommand.BindByName = true;
                            loSerialadapter.SelectCommand.Parameters.Add("seg_number", loLdcommon.gcFirmnumber);
                            loSerialadapter.SelectCommand.Parameters.Add("fin_year", loLdcommon.gcFinancialyear);
                            loSerialadapter.SelectCommand.Parameters.Add("scheme_code", tcSeriescode);
                            loSerialadapter.SelectCommand.Parameters.Add("scheme_year", tcSeriestag);
                            loLdcommon.moDataadapter = loSerialadapter;
                            loLdcommon.moDataadapter.Fill(loSeriesmaster);
                            if (loSeriesmaster.Rows.Count == 0)
                            {
                                if ((loStreamwriter != null))
                                {
                                    loStreamwriter.Close();
                                }
                                loLdcommon.gcErrormessage = General.geterrormessage(1602);
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                if ((loStreamwriter != null))
                                {
                                    loStreamwriter.Dispose();
                                    loStreamwriter = null;
                                }
                                if ((loSeriesmaster != null))
                                {
                                    loSeriesmaster.Dispose();
                                    loSeriesmaster = null;
                                }
                                if ((loTransaction != null))
                                {
                                    loTransaction.Dispose();
                                    loTransaction = null;
                                }
                                if ((loSetupdt != null))
                                {
                                    loSetupdt.Dispose();
                                    loSetupdt = null;
                                }
                                return null;
                            }
                            // The row's second voucher always takes the number right after the
                            // first, so each qualifying row consumes two consecutive numbers.
                            lcSerialnumber = lcSerialnumber + 1;
                            lcSerialnumber_str = lcSerialnumber.ToString().Trim();
                            lcLinestring_2 = tcSeriescode.PadRight(5, ' ') + lcSerialnumber_str.PadLeft(7, '0');

                            // The first voucher debits tcDebitac and credits the row's
                            // accountingcode by the same amount, so its two lines balance; both
                            // lines carry tnSebimtfproduct as the product code.
                            var dr = loJvdetail.NewRow();
                            dr["JV_DOCUMENTNO"] = lcLinestring_1;
                            dr["JV_DOCDATE"] = tdTransactiondate;
                            dr["ORIGIN"] = tcExchcode;
                            // On every line, EntrySerial and the segment, branch, location and
                            // cost centre fields are zero, and currency and project are fixed to
                            // "CRP".
                            dr["EntrySerial"] = 0;
                            dr["SourceCode"] = "ETR";
                            dr["AccountCode"] = Convert.ToString(loTransaction.Rows[i]["AccountCode"]);
                            dr["currcode"] = "CRP";
                            dr["AccountingCode"] = Convert.ToString(tcDebitac);
                            dr["Amount"] = totalAmount;
                            dr["TxnDC"] = "D";
                            dr["Narration1"] = tcNarrationline1;
                            dr["Narration2"] = tcNarrationline2;
                            dr["Narration3"] = tcNarrationline3;
                            dr["Narration4"] = tcNarrationline4;
                            dr["TxnTypeID"] = 0;
                            dr["ProductCode"] = tnSebimtfproduct;
                            dr["SegCode"] = 0;
                            dr["BranchCode"] = 0;
                            dr["LocationCode"] = 0;
                            dr["CostCenter"] = 0;
                            dr["Project"] = "CRP";

                            loJvdetail.Rows.Add(dr);

                            // This is the credit line of the first voucher and shares its document
                            // number.
                            dr = loJvdetail.NewRow();
                            dr["JV_DOCUMENTNO"] = lcLinestring_1;
                            dr["JV_DOCDATE"] = tdTransactiondate;
                            dr["ORIGIN"] = tcExchcode;
                            dr["EntrySerial"] = 0;
                            dr["SourceCode"] = "ETR";
                            dr["AccountCode"] = Convert.ToString(loTransaction.Rows[i]["AccountCode"]);
                            dr["currcode"] = "CRP";
                            dr["AccountingCode"] = Convert.ToString(loTransaction.Rows[i]["accountingcode"]);
                            dr["Amount"] = totalAmount;
                            dr["TxnDC"] = "C";
                            dr["Narration1"] = tcNarrationline1;
                            dr["Narration2"] = tcNarrationline2;
                            dr["Narration3"] = tcNarrationline3;
                            dr["Narration4"] = tcNarrationline4;
                            dr["TxnTypeID"] = 0;
                            dr["ProductCode"] = tnSebimtfproduct;
                            dr["SegCode"] = 0;
                            dr["BranchCode"] = 0;
                            dr["LocationCode"] = 0;
                            dr["CostCenter"] = 0;
                            dr["Project"] = "CRP";

                            loJvdetail.Rows.Add(dr);

                            // second voucher, credit entry for the debit account
                            dr = loJvdetail.NewRow();
                            // The second voucher credits tcDebitac back by the same amount. Its
                            // product code is tnSebimtfproduct only when tnMtfmovementonly is 1,
                            // and 0 for any other value.
                            dr["JV_DOCUMENTNO"] = lcLinestring_2;
                            dr["JV_DOCDATE"] = tdTransactiondate;
                            dr["ORIGIN"] = tcExchcode;
                            dr["EntrySerial"] = 0;
                            dr["SourceCode"] = "ETR";
                            dr["AccountCode"] = Convert.ToString(loTransaction.Rows[i]["AccountCode"]);
                            dr["currcode"] = "CRP";
                            dr["AccountingCode"] = Convert.ToString(tcDebitac);
                            dr["Amount"] = totalAmount;
                            dr["TxnDC"] = "C";
                            dr["Narration1"] = tcNarrationline1;
                            dr["Narration2"] = tcNarrationline2;
                            dr["Narration3"] = tcNarrationline3;
                            dr["Narration4"] = tcNarrationline4;
                            dr["TxnTypeID"] = 0;
                            dr["ProductCode"] = tnMtfmovementonly == 1 ? tnSebimtfproduct : 0;
                            dr["SegCode"] = 0;
                            dr["BranchCode"] = 0;
                            dr["LocationCode"] = 0;
                            dr["CostCenter"] = 0;
                            dr["Project"] = "CRP";
                            loJvdetail.Rows.Add(dr);

                            // second voucher, debit entry
                            dr = loJvdetail.NewRow();
                            dr["JV_DOCUMENTNO"] = lcLinestring_2;
                            dr["JV_DOCDATE"] = tdTransactiondate;
                            dr["ORIGIN"] = tcExchcode;
                            dr["EntrySerial"] = 0;
                            dr["SourceCode"] = "ETR";
                            dr["AccountCode"] = Convert.ToString(loTransaction.Rows[i]["AccountCode"]);
                            dr["currcode"] = "CRP";
                            // When tnMtfmovementonly is 1, the balancing debit goes to the row's
                            // accountcode, so the two vouchers together credit accountingcode and
                            // debit accountcode. For any other value it goes back to
                            // accountingcode, offsetting the first voucher's credit under product
                            // 0.
                            dr["AccountingCode"] = tnMtfmovementonly == 1 ? Convert.ToString(loTransaction.Rows[i]["accountcode"]) : Convert.ToString(loTransaction.Rows[i]["accountingcode"]);
                            dr["Amount"] = totalAmount;
                            dr["TxnDC"] = "D";
                            dr["Narration1"] = tcNarrationline1;
                            dr["Narration2"] = tcNarrationline2;
                            dr["Narration3"] = tcNarrationline3;
                            dr["Narration4"] = tcNarrationline4;
                            dr["TxnTypeID"] = 0;
                            dr["ProductCode"] = tnMtfmovementonly == 1 ? tnSebimtfproduct : 0;
                            dr["SegCode"] = 0;
                            dr["BranchCode"] = 0;
                            dr["LocationCode"] = 0;
                            dr["CostCenter"] = 0;
                            dr["Project"] = "CRP";
                            loJvdetail.Rows.Add(dr);

                            // Each table line is mirrored as one pipe-delimited record: document
                            // number, date as dd/MMM/yyyy, exchange code, AccountCode, posting
                            // account, amount, D or C, four narrations, CRP and the product code.
                            // The amount and month text follow the current culture, and each
                            // record ends with an explicit "\n" followed by the writer's own line
                            // terminator.
                            loStreamwriter.WriteLine(lcLinestring_1 + "|" + tdTransactiondate.ToString("dd/MMM/yyyy") + "|" + tcExchcode + "|" +
                                Convert.ToString(loTransaction.Rows[i]["AccountCode"]) + "|" + tcDebitac + "|" + totalAmount.ToString() + "|D|" + tcNarrationline1 + "|" +
                                tcNarrationline2 + "|" + tcNarrationline3 + "|" + tcNarrationline4 + "|CRP|" + tnSebimtfproduct.ToString() + "\n");

                            loStreamwriter.WriteLine(lcLinestring_1 + "|" + tdTransactiondate.ToString("dd/MMM/yyyy") + "|" + tcExchcode + "|" +
                                Convert.ToString(loTransaction.Rows[i]["AccountCode"]) + "|" + Convert.ToString(loTransaction.Rows[i]["accountingcode"]) + "|" +
                                totalAmount.ToString() + "|C|" + tcNarrationline1 + "|" + tcNarrationline2 + "|" + tcNarrationline3 + "|" + tcNarrationline4 +
                                "|CRP|" + tnSebimtfproduct.ToString() + "\n");

                            // The third and fourth records apply the same tnMtfmovementonly
                            // choices as the matching table rows, so the file and the returned
                            // table stay line-for-line consistent.
                            loStreamwriter.WriteLine(lcLinestring_2 + "|" + tdTransactiondate.ToString("dd/MMM/yyyy") + "|" + tcExchcode + "|" +
                                Convert.ToString(loTransaction.Rows[i]["AccountCode"]) + "|" + tcDebitac + "|" + totalAmount.ToString() + "|C|" +
                                tcNarrationline1 + "|" + tcNarrationline2 + "|" + tcNarrationline3 + "|" + tcNarrationline4 +
                                "|CRP|" + (tnMtfmovementonly == 1 ? tnSebimtfproduct : 0).ToString() + "\n");

                            loStreamwriter.WriteLine(lcLinestring_2 + "|" + tdTransactiondate.ToString("dd/MMM/yyyy") + "|" + tcExchcode + "|" +
                                Convert.ToString(loTransaction.Rows[i]["AccountCode"]) + "|" + (tnMtfmovementonly == 1 ? Convert.ToString(loTransaction.Rows[i]["accountcode"]) : Convert.ToString(loTransaction.Rows[i]["accountingcode"])) + "|" +
                                totalAmount.ToString() + "|D|" + tcNarrationline1 + "|" + tcNarrationline2 + "|" + tcNarrationline3 + "|" + tcNarrationline4 +
                                "|CRP|" + (tnMtfmovementonly == 1 ? tnSebimtfproduct : 0).ToString() + "\n");
                        }
                    }
                }

                // Closing the writer flushes it before the path is handed back, so the file is
                // complete when the caller reads tcOutputfile.
                if ((loStreamwriter != null))
                {
                    loStreamwriter.Close();
                }
                tcOutputfile = lcOutputfile;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSql = null;
                if ((loStreamwriter != null))
                {
                    loStreamwriter.Dispose();
                    loStreamwriter = null;
                }
                if ((loSeriesmaster != null))
                {
                    loSeriesmaster.Dispose();
                    loSeriesmaster = null;
                }
                if ((loTransaction != null))
                {
                    loTransaction.Dispose();
                    loTransaction = null;
                }
                if ((loSetupdt != null))
                {
                    loSetupdt.Dispose();
                    loSetupdt = null;
                }
                // On success, gcErrormessage carries the count of journal lines rather than an
                // "HC"-prefixed value. There are four lines per qualifying row, so three
                // qualifying rows give "They are 12".
                loLdcommon.gcErrormessage = "They are " + loJvdetail.Rows.Count.ToString();
                // The returned table is a copy made through the default view; with no sort set,
                // its rows keep the order in which they were added.
                return loJvdetail.DefaultView.ToTable();
            }
            catch (Exception exc)
            {
                var lcMethod = string.Empty;
                // The stack trace is searched for the "at _." marker. When the marker is found
                // after the start, the text following it is appended to the message as the
                // location.
                if ((Regex.IsMatch(exc.StackTrace, @"at _.")))
                {
                    if ((Regex.Match(exc.StackTrace, @"at _.").Index > 0))
                    {
                        lcMethod = Convert.ToString(exc.StackTrace.Substring(exc.StackTrace.IndexOf(@"at _.", 0) + 6));
                    }
                }
                // The message gets the "HC" prefix along with this method's name and that
                // location. It is logged under source ETR together with the last SQL text held in
                // lcSql.
                loLdcommon.gcErrormessage = "HC" + exc.Message + Environment.NewLine + "Occurred In Method : " + MethodBase.GetCurrentMethod().Name + " -> " + lcMethod;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, exc.StackTrace, loLdcommon.gcErrormessage, "", "ETR", lcSql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Any exception returns null with no output path, even if the output file had
                // already been created.
                tcOutputfile = null;
                return null;
            }
            finally
            {
                // This block runs after every return, including the early ones and the catch,
                // disposing the adapter and the connection and setting both to null. The caller
                // must supply a new connection before using loLdcommon for further database work.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
