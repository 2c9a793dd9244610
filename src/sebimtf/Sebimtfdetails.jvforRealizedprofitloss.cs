/*
 * Builds paired voucher rows from per-account amounts read from an XML file, and returns them both
 * as a DataTable and as lines in a text file whose path comes back through an out parameter.
 * jvforRealizedprofitloss first checks the connection, the process bitness, the setup parameters,
 * the debit account and the series master's date state, and only then reads and sorts the XML
 * rows. For each row that qualifies it draws two voucher codes from a series-number query. It then
 * adds four rows, two under each code, and writes one text line per row. Helper calls report their
 * outcome through loLdcommon.gcErrormessage, which the method reads after each step. The finally
 * block disposes loLdcommon's adapter and connection and sets both to null, so every call uses up
 * the connection it was handed.
 */
namespace sebimtf
{
    #region  import
    using BLL;
    using Ldcommon;
    using Ldmasters;
    using System;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text.RegularExpressions;
    using System.Diagnostics;
    using Oracle.ManagedDataAccess.Client;
    using StringProtection;
    using System.Net.Mail;
    using riskdetails;



    using Microsoft.VisualBasic;
    
    #endregion


    public partial class Sebimtfdetails : BllDisposable
    {
        /// <summary>
        /// Returns null on every failure, with the reason left in loLdcommon.gcErrormessage. On
        /// success it returns a copy of the built voucher table and sets tcOutputfile to the
        /// written file. tnTransfertomarginaccount picks the posting pattern: 0 and 1 each lead to
        /// a different second pair of rows, and only 1 enables the second block that reads the
        /// other amount column. Because of the finally block, loLdcommon.gcConn is null after any
        /// return, so the caller must give it a fresh open connection before calling again.
        /// </summary>
        public DataTable jvforRealizedprofitloss(Ldcommon.ldclasslibrary loLdcommon, string tcXmlfile, string tcFilepath, int tnDatasessionid, DateTime tdTransactiondate, string tcSeriescode, string tcSeriestag, string tcExchcode, string tcNarrationline1, string tcNarrationline2, string tcNarrationline3, string tcNarrationline4, string tcDebitac, int tnSebimtfproduct, out string tcOutputfile, string tcBackend, Ldmasters.ldclasslibrary loLdmasters, int tnTransfertomarginaccount)
        {
            string lcSqlstatement = string.Empty;
            // loDatatable holds the XML input rows. loSeriesmaster is reused, first for the series
            // master record and later for every series-number read. loDatatablecopy gets its
            // columns from a fixed query and collects the generated rows that are returned.
            DataTable loDatatable, loSeriesmaster, loDatatablecopy;
            string lcFilepath;
            DataTable loDataset;
            StreamWriter loFilewrite;
            string lcNewTrancode, lcNewTrancodefinal;


            // Every return below sits inside this try, so the finally block runs even for the
            // earliest checks and always disposes the adapter and connection held by loLdcommon.
            try
            {
                // An out parameter must be assigned before any return. It stays null on all
                // failure paths and only gets the file name after the writer is closed at the end.
                tcOutputfile = null;
                loDatatable = new DataTable();
                loSeriesmaster = new DataTable();
                loDatatablecopy = new DataTable();

                // The method never opens the connection itself and expects an already open gcConn;
                // any other state ends the call at once.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = EncryptedStrings.Get(1);
                    return null;
                }
                // On a 64-bit operating system the process must also be 64-bit. A 32-bit process
                // on a 64-bit OS is rejected before any database work is done.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = EncryptedStrings.Get(205);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // The returned table is kept only for disposal. The call is judged by what it
                // leaves in gcErrormessage, checked next.
                loDataset = loLdcommon.getsetupparameters(tnDatasessionid, 5);
                // Success is read from the first two characters of gcErrormessage, which must
                // equal EncryptedStrings.Get(348817). A message shorter than two characters makes
                // Substring throw, and the catch block handles it.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != EncryptedStrings.Get(348817))
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // tcDebitac is written into the first row of every pair, so an empty or null value
                // stops the run before any file is created.
                if (string.IsNullOrEmpty(tcDebitac) == true)
                {
                    loLdcommon.gcErrormessage = EncryptedStrings.Get(638875);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loSeriesmaster?.Dispose();
                    loSeriesmaster = null;
                    loDataset?.Dispose();
                    loDataset = null;
                    loDatatable?.Dispose();
                    loDatatable = null;
                    return null;
                }
                // Single quotes are doubled so the series code and tag can be spliced into quoted
                // SQL text. For example, O'K becomes O''K. The padded voucher code built later
                // uses the raw tcSeriescode, not this copy.
                string lcSeriescodesql = (tcSeriescode ?? string.Empty).Replace("'", "''");
                string lcSeriestagsql = (tcSeriestag ?? string.Empty).Replace("'", "''");
                // Looks up the series master row for tcSeriescode. The filter text is the escaped
                // code wrapped in two fixed pieces, and tcBackend and loLdcommon are passed
                // through to the master lookup.
                loSeriesmaster = loLdmasters.getSeriesmaster(1, tnDatasessionid, EncryptedStrings.Get(348944), EncryptedStrings.Get(348957) + lcSeriescodesql + EncryptedStrings.Get(646), EncryptedStrings.Get(6739), tcBackend, loLdcommon);

                // Same two-character success check as after the setup parameters. Here the failure
                // path also disposes the three tables before returning.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != EncryptedStrings.Get(348817))
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loSeriesmaster?.Dispose(); loSeriesmaster = null;
                    loDataset?.Dispose(); loDataset = null;
                    loDatatable?.Dispose(); loDatatable = null;
                    return null;
                }
                // Rows[0] is read without a row-count check, so an empty series master result
                // throws here and ends up in the catch block. The trimmed text of this column
                // decides which date comparison follows.
                string lcDb_closed = Convert.ToString(loSeriesmaster.Rows[0][EncryptedStrings.Get(349006)]).Trim();
                // In this branch the stored value is an integer and is compared with
                // tdTransactiondate, formatted with EncryptedStrings.Get(349076) and parsed to
                // Int32. Any other value of the column skips both date checks.
                if (lcDb_closed == EncryptedStrings.Get(349027))
                {
                    if (Convert.ToInt32(loSeriesmaster.Rows[0][EncryptedStrings.Get(349053)]) != Convert.ToInt32(tdTransactiondate.ToString(EncryptedStrings.Get(349076))))
                    {
                        loLdcommon.gcErrormessage = EncryptedStrings.Get(349081);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loSeriesmaster?.Dispose();
                        loSeriesmaster = null;
                        loDataset?.Dispose();
                        loDataset = null;
                        loDatatable?.Dispose();
                        loDatatable = null;
                        return null;
                    }
                }
                else if (lcDb_closed == EncryptedStrings.Get(349042))
                {
                    // This comparison is DateTime inequality, so the stored value must match
                    // tdTransactiondate to the tick, time part included, or the run is refused.
                    if (Convert.ToDateTime(loSeriesmaster.Rows[0][EncryptedStrings.Get(349174)]) != tdTransactiondate)
                    {
                        loLdcommon.gcErrormessage = EncryptedStrings.Get(349195);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loSeriesmaster?.Dispose();
                        loSeriesmaster = null;
                        loDataset?.Dispose();
                        loDataset = null;
                        loDatatable?.Dispose();
                        loDatatable = null;
                        return null;
                    }
                }

                // A blank or all-space tcFilepath falls back to the user's temp folder. Otherwise
                // the trimmed path is used. A null tcFilepath throws on Trim and is caught below.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                // The output folder must exist or be creatable before the writer is opened. On
                // failure the method returns null and leaves gcErrormessage as Createdirectory set
                // it.
                if (loLdcommon.Createdirectory(lcFilepath) == false)
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // The input file must exist. The error message puts the path between two fixed
                // texts so the caller can see which file was missing.
                if (System.IO.File.Exists(tcXmlfile) == false)
                {
                    loLdcommon.gcErrormessage = EncryptedStrings.Get(348317) + tcXmlfile + EncryptedStrings.Get(327611);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loSeriesmaster?.Dispose();
                    loSeriesmaster = null;
                    loDataset?.Dispose();
                    loDataset = null;
                    loDatatable?.Dispose();
                    loDatatable = null;
                    return null;
                }
                // ReadXml fills loDatatable with both schema and rows from the file. The column
                // names used later must therefore appear in the XML, or the indexers throw.
                XmlReadMode read = loDatatable.ReadXml(tcXmlfile);

                // An XML file with no rows is treated as an error, not as an empty result, so no
                // output file is created for it.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = EncryptedStrings.Get(349300);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    loSeriesmaster?.Dispose();
                    loSeriesmaster = null;
                    loDataset?.Dispose();
                    loDataset = null;
                    loDatatable?.Dispose();
                    loDatatable = null;
                    return null;
                }

                loDatatable.TableName = EncryptedStrings.Get(349377);
                // Sorting on EncryptedStrings.Get(217243), the same column later copied in as the
                // counter account, sets the order in which rows get series numbers.
                loDatatable.DefaultView.Sort = EncryptedStrings.Get(217243);


                // ToTable copies the rows in the view's sorted order. Without this step the loop
                // below would index the unsorted rows, because the Sort setting alone does not
                // reorder Rows.
                loDatatable = loDatatable.DefaultView.ToTable();


                loFilewrite = null;

                // The name joins the folder, the exchange code and the current time in the
                // EncryptedStrings.Get(299846) format. The folder part comes either from
                // Path.GetTempPath, which ends in a separator, or from the caller. StreamWriter
                // with a path creates the file, or overwrites it if it exists.
                string lcFileName = lcFilepath + EncryptedStrings.Get(698676) + tcExchcode.Trim() + EncryptedStrings.Get(299843) + DateTime.Now.ToString(EncryptedStrings.Get(299846)) + EncryptedStrings.Get(299875);
                loFilewrite = new StreamWriter(lcFileName);
                lcSqlstatement = string.Empty;
                // The query is assembled only from fixed pieces and takes no input values. Its
                // result gives loDatatablecopy the columns that NewRow and the indexers below
                // depend on.
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639080);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639151);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639210);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639277);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639320);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639387);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639458);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639511);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639586);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639643);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639700);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639773);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639846);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639919);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(639992);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(640043);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(640096);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(640155);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(640212);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(640263);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(698713);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(628657);
                lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(640531);

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                // Any rows this query returns stay in loDatatablecopy, so they are returned and
                // counted along with the generated rows.
                int strg_Value = loLdcommon.moDataadapter.Fill(loDatatablecopy);
                int lcSeries_Number = 0;
                string lcSeriesNumber = string.Empty;

                for (int counter = 0; counter <= loDatatable.Rows.Count - 1; counter++)
                {
                    // && binds tighter than ||. With mode 0, any non-zero amount qualifies; with
                    // mode 1, only a positive one does. For example, an amount of -500 qualifies
                    // with mode 0 but not with mode 1, while 300 qualifies in both modes.
                    if (Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) != 0 && tnTransfertomarginaccount == 0 || Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 && tnTransfertomarginaccount == 1)
                    {
                        // Fill adds rows to a table that already has rows. Without Clear, Rows[0]
                        // would still be the earlier series master or number row instead of the
                        // new read.
                        loSeriesmaster?.Clear();
                        // The number query is built from the firm number, the financial year, and
                        // the escaped series code and tag. The same text is built again below for
                        // the second code.
                        lcSqlstatement = EncryptedStrings.Get(299907) + loLdcommon.gcFirmnumber + EncryptedStrings.Get(299982);
                        lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(299987) + loLdcommon.gcFinancialyear + EncryptedStrings.Get(299990) + lcSeriescodesql + EncryptedStrings.Get(299990) + lcSeriestagsql + EncryptedStrings.Get(299997);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loSeriesmaster);

                        // With no series row the run stops. The writer is closed, so lines already
                        // written for earlier rows stay in the file, but tcOutputfile remains
                        // null.
                        if (loSeriesmaster.Rows.Count == 0)
                        {
                            loFilewrite?.Close();
                            loLdcommon.gcErrormessage = EncryptedStrings.Get(300056);
                            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            loFilewrite?.Dispose();
                            loFilewrite = null;
                            loSeriesmaster?.Dispose();
                            loSeriesmaster = null;
                            loDataset?.Dispose();
                            loDataset = null;
                            loDatatable?.Dispose();
                            loDatatable = null;
                            return null;
                        }

                        lcSeries_Number = Convert.ToInt32(loSeriesmaster.Rows[0][EncryptedStrings.Get(300145)]);
                        lcSeriesNumber = lcSeries_Number.ToString().Trim();

                        // The voucher code is a fixed prefix, the series code padded right to five
                        // characters, and the number padded left with zeros to seven. For example,
                        // series JV and number 42 give the prefix, then "JV   ", then "0000042".
                        // PadRight leaves longer codes untouched.
                        lcNewTrancode = EncryptedStrings.Get(300172) + tcSeriescode.PadRight(5, ' ') + lcSeriesNumber.PadLeft(7, '0');


                        // The identical query is run a second time and its number feeds
                        // lcNewTrancodefinal. The two codes differ only if this second read
                        // returns a different number.
                        loSeriesmaster?.Clear();
                        lcSqlstatement = EncryptedStrings.Get(299907) + loLdcommon.gcFirmnumber + EncryptedStrings.Get(299982);
                        lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(299987) + loLdcommon.gcFinancialyear + EncryptedStrings.Get(299990) + lcSeriescodesql + EncryptedStrings.Get(299990) + lcSeriestagsql + EncryptedStrings.Get(299997);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loSeriesmaster);
                        if (loSeriesmaster.Rows.Count == 0)
                        {
                            loFilewrite?.Close();
                            loLdcommon.gcErrormessage = EncryptedStrings.Get(300056);
                            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            loFilewrite?.Dispose();
                            loFilewrite = null;
                            loSeriesmaster?.Dispose();
                            loSeriesmaster = null;
                            loDataset?.Dispose();
                            loDataset = null;
                            loDatatable?.Dispose();
                            loDatatable = null;
                            return null;
                        }
                        lcSeries_Number = Convert.ToInt32(loSeriesmaster.Rows[0][EncryptedStrings.Get(300145)]);
                        lcSeriesNumber = lcSeries_Number.ToString().Trim();

                        lcNewTrancodefinal = EncryptedStrings.Get(300172) + tcSeriescode.PadRight(5, ' ') + lcSeriesNumber.PadLeft(7, '0');


                        // First row of the first pair: the caller's debit account gets the
                        // absolute amount, on the side chosen by the amount's sign.
                        DataRow dr_total = loDatatablecopy.NewRow();
                        dr_total[EncryptedStrings.Get(640603)] = lcNewTrancode;
                        dr_total[EncryptedStrings.Get(640624)] = tdTransactiondate;
                        dr_total[EncryptedStrings.Get(628900)] = tcExchcode;
                        dr_total[EncryptedStrings.Get(217335)] = 0;
                        dr_total[EncryptedStrings.Get(628919)] = EncryptedStrings.Get(6739);
                        // The column EncryptedStrings.Get(217266) is copied unchanged from the
                        // input row into every generated row and into each text line.
                        dr_total[EncryptedStrings.Get(217266)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]);
                        dr_total[EncryptedStrings.Get(640649)] = EncryptedStrings.Get(217218);
                        dr_total[EncryptedStrings.Get(640666)] = Convert.ToString(tcDebitac);
                        // The amount is turned into text and back before Math.Abs, so the stored
                        // value is never negative. For example, -1250.5 becomes 1250.5, and the
                        // sign survives only as the side code on the next line.
                        dr_total[EncryptedStrings.Get(640691)] = Math.Abs(Convert.ToDouble(Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString()));
                        // A positive amount gives EncryptedStrings.Get(640750) here and the
                        // opposite code on the second row. Each pair therefore has the same amount
                        // on opposite sides.
                        dr_total[EncryptedStrings.Get(640720)] = Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640750) : EncryptedStrings.Get(640745);
                        dr_total[EncryptedStrings.Get(640755)] = tcNarrationline1;
                        dr_total[EncryptedStrings.Get(640778)] = tcNarrationline2;
                        dr_total[EncryptedStrings.Get(640801)] = tcNarrationline3;
                        dr_total[EncryptedStrings.Get(640824)] = tcNarrationline4;
                        // This column is fixed at 41 in every generated row, and the four columns
                        // after the product are always zero.
                        dr_total[EncryptedStrings.Get(640847)] = 41;
                        dr_total[EncryptedStrings.Get(327874)] = tnSebimtfproduct;
                        dr_total[EncryptedStrings.Get(640868)] = 0;
                        dr_total[EncryptedStrings.Get(640899)] = 0;
                        dr_total[EncryptedStrings.Get(640928)] = 0;
                        dr_total[EncryptedStrings.Get(640951)] = 0;
                        dr_total[EncryptedStrings.Get(640986)] = EncryptedStrings.Get(217218);
                        loDatatablecopy.Rows.Add(dr_total);


                        // Second row of the first pair: the same code and amount, but the account
                        // comes from the sorted input column and the side is reversed.
                        dr_total = loDatatablecopy.NewRow();
                        dr_total[EncryptedStrings.Get(640603)] = lcNewTrancode;
                        dr_total[EncryptedStrings.Get(640624)] = tdTransactiondate;
                        dr_total[EncryptedStrings.Get(628900)] = tcExchcode;
                        dr_total[EncryptedStrings.Get(217335)] = 0;
                        dr_total[EncryptedStrings.Get(628919)] = EncryptedStrings.Get(6739);
                        dr_total[EncryptedStrings.Get(217266)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]);
                        dr_total[EncryptedStrings.Get(640649)] = EncryptedStrings.Get(217218);
                        dr_total[EncryptedStrings.Get(640666)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217243)]);
                        dr_total[EncryptedStrings.Get(640691)] = Math.Abs(Convert.ToDouble(Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString()));
                        dr_total[EncryptedStrings.Get(640720)] = Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640745) : EncryptedStrings.Get(640750);
                        dr_total[EncryptedStrings.Get(640755)] = tcNarrationline1;
                        dr_total[EncryptedStrings.Get(640778)] = tcNarrationline2;
                        dr_total[EncryptedStrings.Get(640801)] = tcNarrationline3;
                        dr_total[EncryptedStrings.Get(640824)] = tcNarrationline4;
                        dr_total[EncryptedStrings.Get(640847)] = 41;
                        dr_total[EncryptedStrings.Get(327874)] = tnSebimtfproduct;
                        dr_total[EncryptedStrings.Get(640868)] = 0;
                        dr_total[EncryptedStrings.Get(640899)] = 0;
                        dr_total[EncryptedStrings.Get(640928)] = 0;
                        dr_total[EncryptedStrings.Get(640951)] = 0;
                        dr_total[EncryptedStrings.Get(640986)] = EncryptedStrings.Get(217218);
                        loDatatablecopy.Rows.Add(dr_total);


                        // Mode 0 posts the second pair under lcNewTrancodefinal between the same
                        // two accounts with the sides swapped. Mode 1 posts it against the account
                        // in column EncryptedStrings.Get(300242) instead.
                        if (tnTransfertomarginaccount == 0)
                        {
                            // In this pair the debit account takes the side the account row took
                            // in the first pair. For example, with a positive amount it gets
                            // EncryptedStrings.Get(640745), where before it got
                            // EncryptedStrings.Get(640750).
                            dr_total = loDatatablecopy.NewRow();
                            dr_total[EncryptedStrings.Get(640603)] = lcNewTrancodefinal;
                            dr_total[EncryptedStrings.Get(640624)] = tdTransactiondate;
                            dr_total[EncryptedStrings.Get(628900)] = tcExchcode;
                            dr_total[EncryptedStrings.Get(217335)] = 0;
                            dr_total[EncryptedStrings.Get(628919)] = EncryptedStrings.Get(6739);
                            dr_total[EncryptedStrings.Get(217266)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]);
                            dr_total[EncryptedStrings.Get(640649)] = EncryptedStrings.Get(217218);
                            dr_total[EncryptedStrings.Get(640666)] = Convert.ToString(tcDebitac);
                            dr_total[EncryptedStrings.Get(640691)] = Math.Abs(Convert.ToDouble(Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString()));
                            dr_total[EncryptedStrings.Get(640720)] = Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640745) : EncryptedStrings.Get(640750);
                            dr_total[EncryptedStrings.Get(640755)] = tcNarrationline1;
                            dr_total[EncryptedStrings.Get(640778)] = tcNarrationline2;
                            dr_total[EncryptedStrings.Get(640801)] = tcNarrationline3;
                            dr_total[EncryptedStrings.Get(640824)] = tcNarrationline4;
                            dr_total[EncryptedStrings.Get(640847)] = 41;
                            // In mode 0 the product column of the second pair is 0, not
                            // tnSebimtfproduct. This is the only place where the two pairs of a
                            // row differ in that field.
                            dr_total[EncryptedStrings.Get(327874)] = 0;
                            dr_total[EncryptedStrings.Get(640868)] = 0;
                            dr_total[EncryptedStrings.Get(640899)] = 0;
                            dr_total[EncryptedStrings.Get(640928)] = 0;
                            dr_total[EncryptedStrings.Get(640951)] = 0;
                            dr_total[EncryptedStrings.Get(640986)] = EncryptedStrings.Get(217218);
                            loDatatablecopy.Rows.Add(dr_total);

                            // Counter row of the mode-0 pair, again using the sorted input
                            // account, with its side flipped relative to the first pair.
                            dr_total = loDatatablecopy.NewRow();
                            dr_total[EncryptedStrings.Get(640603)] = lcNewTrancodefinal;
                            dr_total[EncryptedStrings.Get(640624)] = tdTransactiondate;
                            dr_total[EncryptedStrings.Get(628900)] = tcExchcode;
                            dr_total[EncryptedStrings.Get(217335)] = 0;
                            dr_total[EncryptedStrings.Get(628919)] = EncryptedStrings.Get(6739);
                            dr_total[EncryptedStrings.Get(217266)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]);
                            dr_total[EncryptedStrings.Get(640649)] = EncryptedStrings.Get(217218);
                            dr_total[EncryptedStrings.Get(640666)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217243)]);
                            dr_total[EncryptedStrings.Get(640691)] = Math.Abs(Convert.ToDouble(Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString()));
                            dr_total[EncryptedStrings.Get(640720)] = Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640750) : EncryptedStrings.Get(640745);
                            dr_total[EncryptedStrings.Get(640755)] = tcNarrationline1;
                            dr_total[EncryptedStrings.Get(640778)] = tcNarrationline2;
                            dr_total[EncryptedStrings.Get(640801)] = tcNarrationline3;
                            dr_total[EncryptedStrings.Get(640824)] = tcNarrationline4;
                            dr_total[EncryptedStrings.Get(640847)] = 41;
                            dr_total[EncryptedStrings.Get(327874)] = 0;
                            dr_total[EncryptedStrings.Get(640868)] = 0;
                            dr_total[EncryptedStrings.Get(640899)] = 0;
                            dr_total[EncryptedStrings.Get(640928)] = 0;
                            dr_total[EncryptedStrings.Get(640951)] = 0;
                            dr_total[EncryptedStrings.Get(640986)] = EncryptedStrings.Get(217218);
                            loDatatablecopy.Rows.Add(dr_total);
                        }
                        else
                        {
                            // Mode-1 second pair: the debit account's side follows the same rule
                            // as in mode 0, but the product value is kept.
                            dr_total = loDatatablecopy.NewRow();
                            dr_total[EncryptedStrings.Get(640603)] = lcNewTrancodefinal;
                            dr_total[EncryptedStrings.Get(640624)] = tdTransactiondate;
                            dr_total[EncryptedStrings.Get(628900)] = tcExchcode;
                            dr_total[EncryptedStrings.Get(217335)] = 0;
                            dr_total[EncryptedStrings.Get(628919)] = EncryptedStrings.Get(6739);
                            dr_total[EncryptedStrings.Get(217266)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]);
                            dr_total[EncryptedStrings.Get(640649)] = EncryptedStrings.Get(217218);
                            dr_total[EncryptedStrings.Get(640666)] = Convert.ToString(tcDebitac);
                            dr_total[EncryptedStrings.Get(640691)] = Math.Abs(Convert.ToDouble(Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString()));
                            dr_total[EncryptedStrings.Get(640720)] = Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640745) : EncryptedStrings.Get(640750);
                            dr_total[EncryptedStrings.Get(640755)] = tcNarrationline1;
                            dr_total[EncryptedStrings.Get(640778)] = tcNarrationline2;
                            dr_total[EncryptedStrings.Get(640801)] = tcNarrationline3;
                            dr_total[EncryptedStrings.Get(640824)] = tcNarrationline4;
                            dr_total[EncryptedStrings.Get(640847)] = 41;
                            dr_total[EncryptedStrings.Get(327874)] = tnSebimtfproduct;
                            dr_total[EncryptedStrings.Get(640868)] = 0;
                            dr_total[EncryptedStrings.Get(640899)] = 0;
                            dr_total[EncryptedStrings.Get(640928)] = 0;
                            dr_total[EncryptedStrings.Get(640951)] = 0;
                            dr_total[EncryptedStrings.Get(640986)] = EncryptedStrings.Get(217218);
                            loDatatablecopy.Rows.Add(dr_total);


                            // The counter account here comes from column
                            // EncryptedStrings.Get(300242), not from the sort column, so the
                            // second pair moves the amount to a different account than the first
                            // pair.
                            dr_total = loDatatablecopy.NewRow();
                            dr_total[EncryptedStrings.Get(640603)] = lcNewTrancodefinal;
                            dr_total[EncryptedStrings.Get(640624)] = tdTransactiondate;
                            dr_total[EncryptedStrings.Get(628900)] = tcExchcode;
                            dr_total[EncryptedStrings.Get(217335)] = 0;
                            dr_total[EncryptedStrings.Get(628919)] = EncryptedStrings.Get(6739);
                            dr_total[EncryptedStrings.Get(217266)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]);
                            dr_total[EncryptedStrings.Get(640649)] = EncryptedStrings.Get(217218);
                            dr_total[EncryptedStrings.Get(640666)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(300242)]);
                            dr_total[EncryptedStrings.Get(640691)] = Math.Abs(Convert.ToDouble(Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString()));
                            dr_total[EncryptedStrings.Get(640720)] = Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640750) : EncryptedStrings.Get(640745);
                            dr_total[EncryptedStrings.Get(640755)] = tcNarrationline1;
                            dr_total[EncryptedStrings.Get(640778)] = tcNarrationline2;
                            dr_total[EncryptedStrings.Get(640801)] = tcNarrationline3;
                            dr_total[EncryptedStrings.Get(640824)] = tcNarrationline4;
                            dr_total[EncryptedStrings.Get(640847)] = 41;
                            dr_total[EncryptedStrings.Get(327874)] = tnSebimtfproduct;
                            dr_total[EncryptedStrings.Get(640868)] = 0;
                            dr_total[EncryptedStrings.Get(640899)] = 0;
                            dr_total[EncryptedStrings.Get(640928)] = 0;
                            dr_total[EncryptedStrings.Get(640951)] = 0;
                            dr_total[EncryptedStrings.Get(640986)] = EncryptedStrings.Get(217218);
                            loDatatablecopy.Rows.Add(dr_total);
                        }


                        // One text line per table row, in the same order. Unlike the table, the
                        // line carries the signed amount rather than the absolute value, along
                        // with the same side code as the matching row.
                        loFilewrite.WriteLine(lcNewTrancode + EncryptedStrings.Get(300177) + tdTransactiondate.ToString(EncryptedStrings.Get(2548)) + EncryptedStrings.Get(300177) + tcExchcode + EncryptedStrings.Get(300180) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]) + EncryptedStrings.Get(300191) + Convert.ToString(tcDebitac) + EncryptedStrings.Get(300177) + Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString() + EncryptedStrings.Get(300177) + (Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640750) : EncryptedStrings.Get(640745)) + EncryptedStrings.Get(300177) + tcNarrationline1 + EncryptedStrings.Get(300177) + tcNarrationline2 + EncryptedStrings.Get(300177) + tcNarrationline3 + EncryptedStrings.Get(300177) + tcNarrationline4 + EncryptedStrings.Get(698801) + tnSebimtfproduct.ToString() + EncryptedStrings.Get(349530));

                        loFilewrite.WriteLine(lcNewTrancode + EncryptedStrings.Get(300177) + tdTransactiondate.ToString(EncryptedStrings.Get(2548)) + EncryptedStrings.Get(300177) + tcExchcode + EncryptedStrings.Get(300180) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]) + EncryptedStrings.Get(300191) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217243)]) + EncryptedStrings.Get(300177) + Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString() + EncryptedStrings.Get(300177) + (Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640745) : EncryptedStrings.Get(640750)) + EncryptedStrings.Get(300177) + tcNarrationline1 + EncryptedStrings.Get(300177) + tcNarrationline2 + EncryptedStrings.Get(300177) + tcNarrationline3 + EncryptedStrings.Get(300177) + tcNarrationline4 + EncryptedStrings.Get(698801) + tnSebimtfproduct.ToString() + EncryptedStrings.Get(349530));

                        // The file follows the same mode split as the table rows. Mode-0 lines for
                        // the second pair end with EncryptedStrings.Get(698810) and leave out the
                        // product number.
                        if (tnTransfertomarginaccount == 0)
                        {
                            loFilewrite.WriteLine(lcNewTrancodefinal + EncryptedStrings.Get(300177) + tdTransactiondate.ToString(EncryptedStrings.Get(2548)) + EncryptedStrings.Get(300177) + tcExchcode + EncryptedStrings.Get(300180) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]) + EncryptedStrings.Get(300191) + Convert.ToString(tcDebitac) + EncryptedStrings.Get(300177) + Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString() + EncryptedStrings.Get(300177) + (Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640745) : EncryptedStrings.Get(640750)) + EncryptedStrings.Get(300177) + tcNarrationline1 + EncryptedStrings.Get(300177) + tcNarrationline2 + EncryptedStrings.Get(300177) + tcNarrationline3 + EncryptedStrings.Get(300177) + tcNarrationline4 + EncryptedStrings.Get(698810));

                            loFilewrite.WriteLine(lcNewTrancodefinal + EncryptedStrings.Get(300177) + tdTransactiondate.ToString(EncryptedStrings.Get(2548)) + EncryptedStrings.Get(300177) + tcExchcode + EncryptedStrings.Get(300180) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]) + EncryptedStrings.Get(300191) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217243)]) + EncryptedStrings.Get(300177) + Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString() + EncryptedStrings.Get(300177) + (Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640750) : EncryptedStrings.Get(640745)) + EncryptedStrings.Get(300177) + tcNarrationline1 + EncryptedStrings.Get(300177) + tcNarrationline2 + EncryptedStrings.Get(300177) + tcNarrationline3 + EncryptedStrings.Get(300177) + tcNarrationline4 + EncryptedStrings.Get(698810));
                        }
                        else
                        {
                            // Mode-1 lines keep the product number. The last line uses column
                            // EncryptedStrings.Get(300242) as its account and ends with a
                            // different closing text than the other lines.
                            loFilewrite.WriteLine(lcNewTrancodefinal + EncryptedStrings.Get(300177) + tdTransactiondate.ToString(EncryptedStrings.Get(2548)) + EncryptedStrings.Get(300177) + tcExchcode + EncryptedStrings.Get(300180) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]) + EncryptedStrings.Get(300191) + Convert.ToString(tcDebitac) + EncryptedStrings.Get(300177) + Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString() + EncryptedStrings.Get(300177) + (Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640745) : EncryptedStrings.Get(640750)) + EncryptedStrings.Get(300177) + tcNarrationline1 + EncryptedStrings.Get(300177) + tcNarrationline2 + EncryptedStrings.Get(300177) + tcNarrationline3 + EncryptedStrings.Get(300177) + tcNarrationline4 + EncryptedStrings.Get(698801) + tnSebimtfproduct.ToString() + EncryptedStrings.Get(349530));

                            loFilewrite.WriteLine(lcNewTrancodefinal + EncryptedStrings.Get(300177) + tdTransactiondate.ToString(EncryptedStrings.Get(2548)) + EncryptedStrings.Get(300177) + tcExchcode + EncryptedStrings.Get(300180) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]) + EncryptedStrings.Get(300191) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(300242)]) + EncryptedStrings.Get(300177) + Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]).ToString() + EncryptedStrings.Get(300177) + (Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698778)]) > 0 ? EncryptedStrings.Get(640750) : EncryptedStrings.Get(640745)) + EncryptedStrings.Get(300177) + tcNarrationline1 + EncryptedStrings.Get(300177) + tcNarrationline2 + EncryptedStrings.Get(300177) + tcNarrationline3 + EncryptedStrings.Get(300177) + tcNarrationline4 + EncryptedStrings.Get(300207) + tnSebimtfproduct.ToString() + EncryptedStrings.Get(698843));
                        }

                    }

                    // This check is separate from the first block, so in mode 1 a row with both
                    // amounts positive produces eight rows and eight lines, and draws four series
                    // numbers.
                    if (Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698868)]) > 0 && tnTransfertomarginaccount == 1)
                    {
                        // Same two-step number draw as in the first block, with the same
                        // Clear-before-Fill rule and the same early exit when no series row comes
                        // back.
                        loSeriesmaster?.Clear();
                        lcSqlstatement = EncryptedStrings.Get(299907) + loLdcommon.gcFirmnumber + EncryptedStrings.Get(299982);
                        lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(299987) + loLdcommon.gcFinancialyear + EncryptedStrings.Get(299990) + lcSeriescodesql + EncryptedStrings.Get(299990) + lcSeriestagsql + EncryptedStrings.Get(299997);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                        int sbct = loLdcommon.moDataadapter.Fill(loSeriesmaster);


                        if (loSeriesmaster.Rows.Count == 0)
                        {
                            loFilewrite?.Close();
                            loLdcommon.gcErrormessage = EncryptedStrings.Get(300056);
                            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            loFilewrite?.Dispose();
                            loFilewrite = null;
                            loSeriesmaster?.Dispose();
                            loSeriesmaster = null;
                            loDataset?.Dispose();
                            loDataset = null;
                            loDatatable?.Dispose();
                            loDatatable = null;
                            return null;
                        }


                        lcSeries_Number = Convert.ToInt32(loSeriesmaster.Rows[0][EncryptedStrings.Get(300145)]);
                        lcSeriesNumber = lcSeries_Number.ToString().Trim();

                        // Codes are built the same way as before. For example, number 7 gives the
                        // series code padded to five characters followed by 0000007.
                        lcNewTrancode = EncryptedStrings.Get(300172) + tcSeriescode.PadRight(5, ' ') + lcSeriesNumber.PadLeft(7, '0');


                        loSeriesmaster?.Clear();
                        lcSqlstatement = EncryptedStrings.Get(299907) + loLdcommon.gcFirmnumber + EncryptedStrings.Get(299982);
                        lcSqlstatement = lcSqlstatement + EncryptedStrings.Get(299987) + loLdcommon.gcFinancialyear + EncryptedStrings.Get(299990) + lcSeriescodesql + EncryptedStrings.Get(299990) + lcSeriestagsql + EncryptedStrings.Get(299997);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                        int sbct1 = loLdcommon.moDataadapter.Fill(loSeriesmaster);
                        if (loSeriesmaster.Rows.Count == 0)
                        {
                            loFilewrite?.Close();
                            loLdcommon.gcErrormessage = EncryptedStrings.Get(300056);
                            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            loFilewrite?.Dispose();
                            loFilewrite = null;
                            loSeriesmaster?.Dispose();
                            loSeriesmaster = null;
                            loDataset?.Dispose();
                            loDataset = null;
                            loDatatable?.Dispose();
                            loDatatable = null;
                            return null;
                        }
                        lcSeries_Number = Convert.ToInt32(loSeriesmaster.Rows[0][EncryptedStrings.Get(300145)]);
                        lcSeriesNumber = lcSeries_Number.ToString().Trim();

                        lcNewTrancodefinal = EncryptedStrings.Get(300172) + tcSeriescode.PadRight(5, ' ') + lcSeriesNumber.PadLeft(7, '0');


                        // Here the amount comes from column EncryptedStrings.Get(698868), which is
                        // already known to be positive. The sides are therefore fixed codes and do
                        // not depend on a sign test.
                        DataRow dr_total = loDatatablecopy.NewRow();
                        dr_total[EncryptedStrings.Get(640603)] = lcNewTrancode;
                        dr_total[EncryptedStrings.Get(640624)] = tdTransactiondate;
                        dr_total[EncryptedStrings.Get(628900)] = tcExchcode;
                        dr_total[EncryptedStrings.Get(217335)] = 0;
                        dr_total[EncryptedStrings.Get(628919)] = EncryptedStrings.Get(6739);
                        dr_total[EncryptedStrings.Get(217266)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]);
                        dr_total[EncryptedStrings.Get(640649)] = EncryptedStrings.Get(217218);
                        dr_total[EncryptedStrings.Get(640666)] = Convert.ToString(tcDebitac);
                        dr_total[EncryptedStrings.Get(640691)] = Math.Abs(Convert.ToDouble(Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698868)]).ToString()));
                        // The debit account gets EncryptedStrings.Get(640745) in the first pair
                        // and EncryptedStrings.Get(640750) in the second. The account rows get the
                        // opposite code each time.
                        dr_total[EncryptedStrings.Get(640720)] = EncryptedStrings.Get(640745);
                        dr_total[EncryptedStrings.Get(640755)] = tcNarrationline1;
                        dr_total[EncryptedStrings.Get(640778)] = tcNarrationline2;
                        dr_total[EncryptedStrings.Get(640801)] = tcNarrationline3;
                        dr_total[EncryptedStrings.Get(640824)] = tcNarrationline4;
                        dr_total[EncryptedStrings.Get(640847)] = 41;
                        dr_total[EncryptedStrings.Get(327874)] = tnSebimtfproduct;
                        dr_total[EncryptedStrings.Get(640868)] = 0;
                        dr_total[EncryptedStrings.Get(640899)] = 0;
                        dr_total[EncryptedStrings.Get(640928)] = 0;
                        dr_total[EncryptedStrings.Get(640951)] = 0;
                        dr_total[EncryptedStrings.Get(640986)] = EncryptedStrings.Get(217218);
                        loDatatablecopy.Rows.Add(dr_total);


                        // Counter row of the first pair in this block, posted to the sorted input
                        // account with the opposite fixed side.
                        dr_total = loDatatablecopy.NewRow();
                        dr_total[EncryptedStrings.Get(640603)] = lcNewTrancode;
                        dr_total[EncryptedStrings.Get(640624)] = tdTransactiondate;
                        dr_total[EncryptedStrings.Get(628900)] = tcExchcode;
                        dr_total[EncryptedStrings.Get(217335)] = 0;
                        dr_total[EncryptedStrings.Get(628919)] = EncryptedStrings.Get(6739);
                        dr_total[EncryptedStrings.Get(217266)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]);
                        dr_total[EncryptedStrings.Get(640649)] = EncryptedStrings.Get(217218);
                        dr_total[EncryptedStrings.Get(640666)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217243)]);
                        dr_total[EncryptedStrings.Get(640691)] = Math.Abs(Convert.ToDouble(Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698868)]).ToString()));
                        dr_total[EncryptedStrings.Get(640720)] = EncryptedStrings.Get(640750);
                        dr_total[EncryptedStrings.Get(640755)] = tcNarrationline1;
                        dr_total[EncryptedStrings.Get(640778)] = tcNarrationline2;
                        dr_total[EncryptedStrings.Get(640801)] = tcNarrationline3;
                        dr_total[EncryptedStrings.Get(640824)] = tcNarrationline4;
                        dr_total[EncryptedStrings.Get(640847)] = 41;
                        dr_total[EncryptedStrings.Get(327874)] = tnSebimtfproduct;
                        dr_total[EncryptedStrings.Get(640868)] = 0;
                        dr_total[EncryptedStrings.Get(640899)] = 0;
                        dr_total[EncryptedStrings.Get(640928)] = 0;
                        dr_total[EncryptedStrings.Get(640951)] = 0;
                        dr_total[EncryptedStrings.Get(640986)] = EncryptedStrings.Get(217218);
                        loDatatablecopy.Rows.Add(dr_total);


                        // Second pair under lcNewTrancodefinal: the debit account's side is
                        // flipped compared with its first-pair row.
                        dr_total = loDatatablecopy.NewRow();
                        dr_total[EncryptedStrings.Get(640603)] = lcNewTrancodefinal;
                        dr_total[EncryptedStrings.Get(640624)] = tdTransactiondate;
                        dr_total[EncryptedStrings.Get(628900)] = tcExchcode;
                        dr_total[EncryptedStrings.Get(217335)] = 0;
                        dr_total[EncryptedStrings.Get(628919)] = EncryptedStrings.Get(6739);
                        dr_total[EncryptedStrings.Get(217266)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]);
                        dr_total[EncryptedStrings.Get(640649)] = EncryptedStrings.Get(217218);
                        dr_total[EncryptedStrings.Get(640666)] = Convert.ToString(tcDebitac);
                        dr_total[EncryptedStrings.Get(640691)] = Math.Abs(Convert.ToDouble(Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698868)]).ToString()));
                        dr_total[EncryptedStrings.Get(640720)] = EncryptedStrings.Get(640750);
                        dr_total[EncryptedStrings.Get(640755)] = tcNarrationline1;
                        dr_total[EncryptedStrings.Get(640778)] = tcNarrationline2;
                        dr_total[EncryptedStrings.Get(640801)] = tcNarrationline3;
                        dr_total[EncryptedStrings.Get(640824)] = tcNarrationline4;
                        dr_total[EncryptedStrings.Get(640847)] = 41;
                        dr_total[EncryptedStrings.Get(327874)] = tnSebimtfproduct;
                        dr_total[EncryptedStrings.Get(640868)] = 0;
                        dr_total[EncryptedStrings.Get(640899)] = 0;
                        dr_total[EncryptedStrings.Get(640928)] = 0;
                        dr_total[EncryptedStrings.Get(640951)] = 0;
                        dr_total[EncryptedStrings.Get(640986)] = EncryptedStrings.Get(217218);
                        loDatatablecopy.Rows.Add(dr_total);


                        // The closing row posts to column EncryptedStrings.Get(300242), matching
                        // the mode-1 pattern of the first block.
                        dr_total = loDatatablecopy.NewRow();
                        dr_total[EncryptedStrings.Get(640603)] = lcNewTrancodefinal;
                        dr_total[EncryptedStrings.Get(640624)] = tdTransactiondate;
                        dr_total[EncryptedStrings.Get(628900)] = tcExchcode;
                        dr_total[EncryptedStrings.Get(217335)] = 0;
                        dr_total[EncryptedStrings.Get(628919)] = EncryptedStrings.Get(6739);
                        dr_total[EncryptedStrings.Get(217266)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]);
                        dr_total[EncryptedStrings.Get(640649)] = EncryptedStrings.Get(217218);
                        dr_total[EncryptedStrings.Get(640666)] = Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(300242)]);
                        dr_total[EncryptedStrings.Get(640691)] = Math.Abs(Convert.ToDouble(Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698868)]).ToString()));
                        dr_total[EncryptedStrings.Get(640720)] = EncryptedStrings.Get(640745);
                        dr_total[EncryptedStrings.Get(640755)] = tcNarrationline1;
                        dr_total[EncryptedStrings.Get(640778)] = tcNarrationline2;
                        dr_total[EncryptedStrings.Get(640801)] = tcNarrationline3;
                        dr_total[EncryptedStrings.Get(640824)] = tcNarrationline4;
                        dr_total[EncryptedStrings.Get(640847)] = 41;
                        dr_total[EncryptedStrings.Get(327874)] = tnSebimtfproduct;
                        dr_total[EncryptedStrings.Get(640868)] = 0;
                        dr_total[EncryptedStrings.Get(640899)] = 0;
                        dr_total[EncryptedStrings.Get(640928)] = 0;
                        dr_total[EncryptedStrings.Get(640951)] = 0;
                        dr_total[EncryptedStrings.Get(640986)] = EncryptedStrings.Get(217218);
                        loDatatablecopy.Rows.Add(dr_total);




                        // The text between the amount and the narration comes from
                        // EncryptedStrings.Get(300233) or EncryptedStrings.Get(300198) and no
                        // separate side expression is used. The four lines follow the order of the
                        // four rows added above.
                        loFilewrite.WriteLine(lcNewTrancode + EncryptedStrings.Get(300177) + tdTransactiondate.ToString(EncryptedStrings.Get(2548)) + EncryptedStrings.Get(300177) + tcExchcode + EncryptedStrings.Get(300180) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]) + EncryptedStrings.Get(300191) + Convert.ToString(tcDebitac) + EncryptedStrings.Get(300177) + Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698868)]).ToString() + EncryptedStrings.Get(300233) + tcNarrationline1 + EncryptedStrings.Get(300177) + tcNarrationline2 + EncryptedStrings.Get(300177) + tcNarrationline3 + EncryptedStrings.Get(300177) + tcNarrationline4 + EncryptedStrings.Get(698801) + tnSebimtfproduct.ToString() + EncryptedStrings.Get(349530));

                        loFilewrite.WriteLine(lcNewTrancode + EncryptedStrings.Get(300177) + tdTransactiondate.ToString(EncryptedStrings.Get(2548)) + EncryptedStrings.Get(300177) + tcExchcode + EncryptedStrings.Get(300180) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]) + EncryptedStrings.Get(300191) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217243)]) + EncryptedStrings.Get(300177) + Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698868)]).ToString() + EncryptedStrings.Get(300198) + tcNarrationline1 + EncryptedStrings.Get(300177) + tcNarrationline2 + EncryptedStrings.Get(300177) + tcNarrationline3 + EncryptedStrings.Get(300177) + tcNarrationline4 + EncryptedStrings.Get(698801) + tnSebimtfproduct.ToString() + EncryptedStrings.Get(349530));

                        loFilewrite.WriteLine(lcNewTrancodefinal + EncryptedStrings.Get(300177) + tdTransactiondate.ToString(EncryptedStrings.Get(2548)) + EncryptedStrings.Get(300177) + tcExchcode + EncryptedStrings.Get(300180) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]) + EncryptedStrings.Get(300191) + Convert.ToString(tcDebitac) + EncryptedStrings.Get(300177) + Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698868)]).ToString() + EncryptedStrings.Get(300198) + tcNarrationline1 + EncryptedStrings.Get(300177) + tcNarrationline2 + EncryptedStrings.Get(300177) + tcNarrationline3 + EncryptedStrings.Get(300177) + tcNarrationline4 + EncryptedStrings.Get(698801) + tnSebimtfproduct.ToString() + EncryptedStrings.Get(349530));


                        // The last line of this block uses the same closing texts as the last
                        // mode-1 line of the first block.
                        loFilewrite.WriteLine(lcNewTrancodefinal + EncryptedStrings.Get(300177) + tdTransactiondate.ToString(EncryptedStrings.Get(2548)) + EncryptedStrings.Get(300177) + tcExchcode + EncryptedStrings.Get(300180) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(217266)]) + EncryptedStrings.Get(300191) + Convert.ToString(loDatatable.Rows[counter][EncryptedStrings.Get(300242)]) + EncryptedStrings.Get(300177) + Convert.ToDouble(loDatatable.Rows[counter][EncryptedStrings.Get(698868)]).ToString() + EncryptedStrings.Get(300233) + tcNarrationline1 + EncryptedStrings.Get(300177) + tcNarrationline2 + EncryptedStrings.Get(300177) + tcNarrationline3 + EncryptedStrings.Get(300177) + tcNarrationline4 + EncryptedStrings.Get(300207) + tnSebimtfproduct.ToString() + EncryptedStrings.Get(698843));
                    }
                }



                // Closing the writer flushes its buffer. Only after that is the path handed back,
                // so a caller never gets the name of a file that is still being written.
                loFilewrite?.Close();
                tcOutputfile = lcFileName;

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }


                // loDatatablecopy is not disposed because its contents are returned. Everything
                // else built here is released.
                lcSqlstatement = null;
                loFilewrite?.Dispose();
                loFilewrite = null;
                loSeriesmaster?.Dispose();
                loSeriesmaster = null;
                loDataset?.Dispose();
                loDataset = null;
                loDatatable?.Dispose();
                loDatatable = null;



                // On success gcErrormessage is set to a fixed text followed by the total row count
                // of loDatatablecopy. For example, four input rows that each qualify once, with no
                // preloaded rows, give 16.
                loLdcommon.gcErrormessage = EncryptedStrings.Get(260506) + loDatatablecopy.Rows.Count.ToString();
                // No sort or filter is set on this view, so the returned copy keeps the order in
                // which rows were added.
                return loDatatablecopy.DefaultView.ToTable();

            }
            catch (Exception ex)
            {
                // The catch block ends with an error message and a log entry built from the
                // exception. It clears tcOutputfile even if a file was already partly written.
                string lcMethods = string.Empty;
                // Part of the stack trace is kept only when the pattern
                // EncryptedStrings.Get(125924) matches after position 0.
                if (Regex.IsMatch(ex.StackTrace, EncryptedStrings.Get(125924)))
                {
                    if (Regex.Match(ex.StackTrace, EncryptedStrings.Get(125924)).Index > 0)
                    {
                        // Takes the stack trace from six characters past the first occurrence of
                        // EncryptedStrings.Get(125935). For example, a match at index 40 keeps the
                        // text from index 46 onward.
                        object lcObjectnumber = ex.StackTrace.Substring(ex.StackTrace.IndexOf(EncryptedStrings.Get(125935), 0) + 6);
                        lcMethods = Convert.ToString(lcObjectnumber);
                    }
                }

                // The message joins the exception text, the current method name and the trimmed
                // stack portion, with a line break after the exception text.
                loLdcommon.gcErrormessage = EncryptedStrings.Get(125948) + ex.Message + Environment.NewLine + EncryptedStrings.Get(125995) + MethodBase.GetCurrentMethod().Name + EncryptedStrings.Get(327429) + lcMethods;
                // lcSqlstatement holds the last query text built before the failure, so the log
                // shows which statement was being prepared or run.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", EncryptedStrings.Get(6739), lcSqlstatement);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                tcOutputfile = null;
                return null;
            }
            finally
            {
                // Runs on every exit path, success, early return or exception. The adapter is
                // disposed and cleared so the next caller does not reuse one bound to this
                // connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Disposing the connection and setting it to null means loLdcommon has no usable
                // connection after this method. Any later database call needs a new one assigned
                // first.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }

        }
    }
}
