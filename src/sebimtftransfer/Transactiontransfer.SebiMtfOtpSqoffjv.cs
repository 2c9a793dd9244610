/*
 * Builds a journal-voucher text file of MTF square-off entries from an XML file of square-off
 * records. The connection, process bitness, setup parameters, XML file, offset account and series
 * are checked first; a DR series must match the transaction month and an SP series the transaction
 * date. The XML rows are then sorted by settlement type and walked in groups. Each group's
 * quantities are summed, account ids are looked up through the shared connection, and four CSV
 * lines are written. Failures set a code in loLdcommon.gcErrormessage, and the finally block
 * disposes the shared adapter and connection on every exit.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using Ldmasters;
using Ldcommon;
using System.Text.RegularExpressions;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BLL.BllDisposable
    {
        /// <summary>
        /// Returns true and sets tcOutputfile to the written file only on the success path. Every
        /// other path returns false with tcOutputfile null and, in most cases, an error code in
        /// gcErrormessage. Because the finally block disposes loLdcommon.gcConn and sets it to
        /// null, a caller must give loLdcommon a new open connection before calling again.
        /// </summary>
        public Boolean SebiMtfOtpSqoffjv(System.DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon, int tnDatasessionid, string tcFilepath, string tcSeriescode, string tcSeriestag, string tcExchcode,
            string tcNarrationline1, string tcNarrationline2, Ldmasters.ldclasslibrary loLdmasters, string tcNarrationline3, string tcNarrationline4, string tcOffsetaccount,out string tcOutputfile, int tnProductcode, string tcBackend, string tcSebimtfxmlfile)
        {
            string lcSqlstring = string.Empty;
            DataTable loTempdataset;
            DataTable loSqoffdataset;
            string lcXmlfolderpath;
            System.IO.StreamWriter loStremwriter = null;
            string lcOutfilename;
            // Row prefixes for the first and second pair of JV lines in a group: "JV/", the series
            // code padded to 5, then a 7-digit zero-padded account id.
            string lcPx0;
            string lcPx1;
            // Set to true just before the row loop so that the first group always runs the account
            // lookups.
            Boolean llArrayassigned = false;
            bool llreturn;


           

            try
            {
                // An out parameter must be assigned before any return, including the early exits
                // below.
                tcOutputfile = null;

                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "#013#";
                    llreturn = false;
                    return llreturn;
                }

                // A 32-bit process on a 64-bit OS is rejected with #205#. On a 32-bit OS this
                // check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess != true)
                    {
                        loLdcommon.gcErrormessage = "#205#";
                        if (loLdcommon.gcConn != null)
                        {
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                        }
                        llreturn = false;
                        return llreturn;
                    }
                }

                // Both tables are created before the first cleanup path so that the disposal
                // blocks below always have objects to release.
                loTempdataset = new DataTable();
                loSqoffdataset = new DataTable();

                // Setup parameters for this data session. The error-message convention treats a
                // "HC" prefix as success; any other prefix aborts.
                loLdcommon.getsetupparameters(tnDatasessionid, 5);

                if (loLdcommon.gcErrormessage.Substring(0, 2) != "HC") 
                {
                    if (loLdcommon.gcConn != null)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                    }

                    lcSqlstring = null;

                    if (loSqoffdataset != null)
                    {
                        loSqoffdataset.Clear();
                        loSqoffdataset.Dispose();
                        loSqoffdataset = null;
                    }

                    if (loTempdataset != null)
                    {
                        loTempdataset.Dispose();
                        loTempdataset = null;
                    }

                    llreturn = false;
                    return llreturn;
                }

                // The XML path is checked before any database lookup, so a missing file fails
                // without touching the series master.
                if (!System.IO.File.Exists(tcSebimtfxmlfile))
                {
                    loLdcommon.gcErrormessage = "#349175#" + tcSebimtfxmlfile + "#327573#";

                    if (loLdcommon.gcConn != null)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                    }

                    lcSqlstring = null;

                    if (loSqoffdataset != null)
                    {
                        loSqoffdataset.Clear();
                        loSqoffdataset.Dispose();
                        loSqoffdataset = null;
                    }

                    if (loTempdataset != null)
                    {
                        loTempdataset.Dispose();
                        loTempdataset = null;
                    }

                    llreturn = false;
                    return llreturn;
                }

                // The offset account is required because it fills the security column of two of
                // the four lines written per group.
                if (string.IsNullOrEmpty(tcOffsetaccount))
                {
                    loLdcommon.gcErrormessage = "#349218#";

                    if (loLdcommon.gcConn != null)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                    }

                    lcSqlstring = null;

                    if (loSqoffdataset != null)
                    {
                        loSqoffdataset.Clear();
                        loSqoffdataset.Dispose();
                        loSqoffdataset = null;
                    }

                    if (loTempdataset != null)
                    {
                        loTempdataset.Dispose();
                        loTempdataset = null;
                    }

                    llreturn = false;
                    return llreturn;
                }

                // The series code is embedded as a literal with single quotes doubled. The lookup
                // asks for the seriestype column, which decides the date checks below.
                loTempdataset = loLdmasters.getSeriesmaster(1, tnDatasessionid, "", " and seriescode='" + (tcSeriescode ?? string.Empty).Replace("'", "''") + "' ", "seriestype", tcBackend, loLdcommon);

                // Same success-prefix check as after setup, now for the series lookup.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "HC") 
                {
                    if (loLdcommon.gcConn != null)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                    }

                    lcSqlstring = null;

                    if (loSqoffdataset != null)
                    {
                        loSqoffdataset.Clear();
                        loSqoffdataset.Dispose();
                        loSqoffdataset = null;
                    }

                    if (loTempdataset != null)
                    {
                        loTempdataset.Dispose();
                        loTempdataset = null;
                    }

                    llreturn = false;
                    return llreturn;
                }

                // Only the first returned row is used. An empty result makes Rows[0] throw, and
                // that case ends in the catch block.
                String lcSeriestype = System.Convert.ToString(loTempdataset.Rows[0]["SERIESTYPE"]).Trim();

                if (lcSeriestype == "DR")
                {
                    // Month.ToString("00") converted back to int is just the month number, so for
                    // a DR series the check is Seriesmonth == month of tdTransactiondate. For
                    // example, 3 matches any March date.
                    if (System.Convert.ToInt32(loTempdataset.Rows[0]["Seriesmonth"]) !=  System.Convert.ToInt32(tdTransactiondate.Month.ToString("00")))
                    {
                        loLdcommon.gcErrormessage = "#349253#";
                        if (loLdcommon.gcConn != null)
                        {
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                        }
                        llreturn = false;
                        return llreturn;
                    }
                }

                if (lcSeriestype == "SP")
                {
                    // DateTime inequality compares the full value including time, so a transaction
                    // date carrying a time of day fails against a date-only Seriesdate.
                    if (System.Convert.ToDateTime(loTempdataset.Rows[0]["Seriesdate"]) != tdTransactiondate) 
                    {
                        loLdcommon.gcErrormessage = "#349267#";
                        if (loLdcommon.gcConn != null)
                        {
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                        }
                        llreturn = false;
                        return llreturn;
                    }
                }


                // An empty or blank path falls back to the user's temp folder. A null path throws
                // on Trim and ends in the catch block.
                if (tcFilepath.Trim() == "")
                {
                    lcXmlfolderpath = Path.GetTempPath();
                }
                else
                {
                    lcXmlfolderpath = tcFilepath.Trim();
                }

                if (! loLdcommon.Createdirectory(lcXmlfolderpath))
                {
                    if (loLdcommon.gcConn != null)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                    }
                    llreturn = false;
                    return llreturn;
                }

               // The XML is read straight into loSqoffdataset; the returned read mode is not used
               // afterwards.
               XmlReadMode loreadxml = loSqoffdataset.ReadXml(tcSebimtfxmlfile);

                if (loSqoffdataset.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "#349275#";

                    if (loLdcommon.gcConn != null)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                    }

                    lcSqlstring = null;

                    if (loSqoffdataset != null)
                    {
                        loSqoffdataset.Clear();
                        loSqoffdataset.Dispose();
                        loSqoffdataset = null;
                    }

                    if (loTempdataset != null)
                    {
                        loTempdataset.Dispose();
                        loTempdataset = null;
                    }

                    llreturn = false;
                    return llreturn;
                }

               
               // The group loop below requires rows of one settlement type to be contiguous.
               // ToTable copies the view's rows in this sorted order into a new table.
               loSqoffdataset.DefaultView.Sort = "chgsettlementtype";
               
                loSqoffdataset = loSqoffdataset.DefaultView.ToTable();
                loSqoffdataset.TableName = "CCA";

                

                // The name carries a timestamp to the second. StreamWriter(path) overwrites an
                // existing file, so two runs for the same exchange and product within one second
                // share a file.
                lcOutfilename = lcXmlfolderpath + "\\" +"JV_SQOFF_" + tcExchcode.Trim() + "_" + tnProductcode.ToString().Trim() + "_" + DateTime.Now.ToString("ddMMyyHHmmss") + ".TXT";

                 loStremwriter = new StreamWriter(lcOutfilename);
                
                 lcPx0 = string.Empty;
                 lcPx1 = string.Empty;
                 // The folder path is no longer needed once the output name is built.
                 lcXmlfolderpath = string.Empty;
                 llArrayassigned = true;

                 for (int i = 0; i <= loSqoffdataset.Rows.Count - 1; i++)
                 {
                     string currentSettlementtype = "";
                     int dmat_acc_count = 0;
                     Double sqOffQty = 0;
                     // A group starts only at a row with nonzero chgquantitytrf. A zero-quantity
                     // row is skipped, and the next row of the same type may start the group
                     // instead.
                     if (System.Convert.ToInt32(loSqoffdataset.Rows[i]["chgquantitytrf"]) != 0)
                     {
                         currentSettlementtype = System.Convert.ToString( loSqoffdataset.Rows[i]["chgsettlementtype"]);

                         // Scans forward from i until the settlement type changes or the table
                         // ends, summing each nonzero row. For example, take rows A(trf 10, mkt
                         // 20), A(trf 0), A(trf 4, mkt 4), B. Rows 0 and 2 give
                         // round(10/20*10,2)=5 and round(4/4*4,2)=4, so sqOffQty is 9 and the scan
                         // stops at row 3.
                         for (dmat_acc_count = i; dmat_acc_count <= loSqoffdataset.Rows.Count - 1; dmat_acc_count++)
                         {
                             if (currentSettlementtype != System.Convert.ToString(loSqoffdataset.Rows[dmat_acc_count]["chgsettlementtype"]))
                             {
                                 break;
                             }

                             if (System.Convert.ToInt32(loSqoffdataset.Rows[dmat_acc_count]["chgquantitytrf"]) != 0)
                             {
                                 // The arithmetic is done in double, so a zero CHGMKTTYPEQTY
                                 // produces infinity or NaN rather than an exception.
                                 sqOffQty = sqOffQty + System.Math.Round(System.Convert.ToDouble(loSqoffdataset.Rows[dmat_acc_count]["chgquantitytrf"]) / System.Convert.ToDouble(loSqoffdataset.Rows[dmat_acc_count]["CHGMKTTYPEQTY"]) * System.Convert.ToDouble(loSqoffdataset.Rows[dmat_acc_count]["chgquantitytrf"]), 2);
                             }
                         }
                         // Leaves i on the group's last row, row 2 in the example. The outer
                         // loop's increment then moves to the next group's first row, and the ISIN
                         // written below comes from this last row.
                         i = dmat_acc_count -1;

                        // After the first group lcPx0 is non-empty, so this block runs for every
                        // group and both lookups are repeated each time.
                        if ((string.IsNullOrEmpty(lcPx0) == false) || (llArrayassigned == true))
                        {
                                if (loTempdataset != null)
                                {
                                    loTempdataset.Clear();
                                }

                                llArrayassigned = false;

                                // The CASE maps the firm setting's accountoptions to an account
                                // number by prefix, taking a fixed substring. 'CDS-ID' and
                                // 'NSDL-DPID' are tested before the shorter 'CDS-' and 'NSDL-', so
                                // the longer prefix wins when both could match.
                                lcSqlstring = "select s.account_id from security_acc s where s.account_no in " + "(select trim(acc) from (select case when  instr(accountoptions,'CDS-ID',1) >0 ";

                                lcSqlstring = lcSqlstring + " then substr(accountoptions,7,8) " +
                                                            "  when  instr(accountoptions,'NSDL-DPID',1) >0 " +
                                                            "  then substr(accountoptions,10,8)  " +
                                                            " when  instr(accountoptions,'IN-',1) >0 " +
                                                            " then substr(accountoptions,1,7) " +
                                                            " when  instr(accountoptions,'NSDL-',1) >0 " +
                                                            " then substr(accountoptions,6,8) " +
                                                            " when  instr(accountoptions,'CDS-',1) >0 " +
                                                            " then substr(accountoptions,5,8)    " +
                                                            " else '' " +
                                                            " end acc from firmsettings where firmnumber = :firmnumber and financialyear = :financialyear" +
                                                            " and planCode = :plancode) x where acc is not null) ";

                                OracleCommand loCommand = new OracleCommand(lcSqlstring, loLdcommon.gcConn);
                                // With BindByName set, the :firmnumber, :financialyear and
                                // :plancode placeholders are bound by name, not by position.
                                loCommand.BindByName = true;
                                loCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                                loCommand.Parameters.Add("financialyear", loLdcommon.gcFinancialyear);
                                loCommand.Parameters.Add("plancode", tnProductcode);

                                // The adapter is kept on the shared loLdcommon so that the finally
                                // block can dispose it.
                                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);

                                // Fill appends to whatever the table already holds, which is why
                                // the table is cleared before each lookup.
                                loLdcommon.moDataadapter.Fill(loTempdataset);

                                // With no matching account the method fails with #349360#. Lines
                                // already written for earlier groups stay in the closed file, but
                                // tcOutputfile remains null.
                                if (loTempdataset.Rows.Count == 0)
                                {
                                    if (loStremwriter != null)
                                    {
                                        loStremwriter.Close();
                                    }

                                    loLdcommon.gcErrormessage = "#349360#";

                                    if (loLdcommon.gcConn != null)
                                    {
                                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                                        {
                                            loLdcommon.gcConn.Close();
                                        }
                                    }

                                    lcSqlstring = null;

                                    if (loStremwriter != null)
                                    {
                                        loStremwriter.Dispose();
                                        loStremwriter = null;
                                    }

                                    if (loTempdataset != null)
                                    {
                                        loTempdataset.Clear();
                                        loTempdataset.Dispose();
                                        loTempdataset = null;
                                    }

                                    if (loSqoffdataset != null)
                                    {
                                        loSqoffdataset.Clear();
                                        loSqoffdataset.Dispose();
                                        loSqoffdataset = null;
                                    }

                                    llreturn = false;
                                    return llreturn;
                                }

                                // Only the first returned account id is used when several security
                                // accounts match.
                                int accountId = System.Convert.ToInt32(loTempdataset.Rows[0]["ACCOUNT_ID"]);
                                string accountCodeCDSL = System.Convert.ToString(accountId).Trim();

                                // For example, series "AB" and account 123 give "JV/AB   0000123".
                                // Neither padding truncates a longer code or id. A null
                                // tcSeriescode throws here, unlike the guarded lookup above.
                                lcPx0 = "JV/" + tcSeriescode.PadRight(5, ' ')+ accountCodeCDSL.PadLeft(7, '0');

                                // Clearing again makes Rows[0] below refer to the second lookup's
                                // result.
                                if (loTempdataset != null)
                                {
                                    loTempdataset.Clear();
                                }


                                // This query and its bindings are identical to the first lookup,
                                // so lcPx1 gets the same account id as lcPx0 unless the data
                                // changes between the two calls.
                                lcSqlstring = "select s.account_id from security_acc s where s.account_no in " + "(select trim(acc) from (select case when  instr(accountoptions,'CDS-ID',1) >0 ";

                                lcSqlstring = lcSqlstring + " then substr(accountoptions,7,8) " +
                                                            "  when  instr(accountoptions,'NSDL-DPID',1) >0 " +
                                                            "  then substr(accountoptions,10,8)  " +
                                                            " when  instr(accountoptions,'IN-',1) >0 " +
                                                            " then substr(accountoptions,1,7) " +
                                                            " when  instr(accountoptions,'NSDL-',1) >0 " +
                                                            " then substr(accountoptions,6,8) " +
                                                            " when  instr(accountoptions,'CDS-',1) >0 " +
                                                            " then substr(accountoptions,5,8)    " +
                                                            " else '' " +
                                                            " end acc from firmsettings where firmnumber = :firmnumber and financialyear = :financialyear" +
                                                            " and planCode = :plancode) x where acc is not null) ";

                                loCommand = new OracleCommand(lcSqlstring, loLdcommon.gcConn);
                                loCommand.BindByName = true;
                                loCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                                loCommand.Parameters.Add("financialyear", loLdcommon.gcFinancialyear);
                                loCommand.Parameters.Add("plancode", tnProductcode);

                                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);

                                loLdcommon.moDataadapter.Fill(loTempdataset);

                                if (loTempdataset.Rows.Count == 0)
                                {
                                    if (loStremwriter != null)
                                    {
                                        loStremwriter.Close();
                                    }

                                    loLdcommon.gcErrormessage = "#349360#";

                                    if (loLdcommon.gcConn != null)
                                    {
                                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                                        {
                                            loLdcommon.gcConn.Close();
                                        }
                                    }

                                    lcSqlstring = null;

                                    if (loStremwriter != null)
                                    {
                                        loStremwriter.Dispose();
                                        loStremwriter = null;
                                    }

                                    if (loTempdataset != null)
                                    {
                                        loTempdataset.Clear();
                                        loTempdataset.Dispose();
                                        loTempdataset = null;
                                    }

                                    if (loSqoffdataset != null)
                                    {
                                        loSqoffdataset.Clear();
                                        loSqoffdataset.Dispose();
                                        loSqoffdataset = null;
                                    }

                                    llreturn = false;
                                    return llreturn;
                                }

                                accountId = System.Convert.ToInt32(loTempdataset.Rows[0]["ACCOUNT_ID"]);
                                accountCodeCDSL = System.Convert.ToString(accountId).Trim();

                                lcPx1 = "JV/" + tcSeriescode.PadRight(5, ' ') + accountCodeCDSL.PadLeft(7, '0');

                                // Row i is the group's last row, so this re-reads the same
                                // settlement type the group was built on.
                                currentSettlementtype = System.Convert.ToString(loSqoffdataset.Rows[i]["chgsettlementtype"]);

                         }

                         Double settlementnumberSum = sqOffQty;

                         // A group whose summed quantity is zero writes no lines.
                         if (settlementnumberSum != 0)
                         {

                            // First of four lines per group: a debit of the ISIN under lcPx0. The
                            // "/" in the date format is the culture's date separator, and the sum
                            // is formatted with the current culture.
                            loStremwriter.WriteLine("200," + lcPx0 + "," + tdTransactiondate.ToString("dd/MM/yyyy")
                                                                                          + "," + tcExchcode + ",CDSL," + currentSettlementtype
                                                                                          + "," + System.Convert.ToString(loSqoffdataset.Rows[i]["CHGkeyisin"]) + "," + System.Convert.ToString(settlementnumberSum) + ",MTF SQOFF DR"
                                                                                          + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3
                                                                                          + "," + tcNarrationline4 + "," +"," + tnProductcode.ToString() + ",FCC,");

                            // Second line: the matching credit of the offset account under lcPx0,
                            // with the same sum.
                            loStremwriter.WriteLine("200," + lcPx0 + "," + tdTransactiondate.ToString("dd/MM/yyyy")
                                                                      + "," + tcExchcode + ",CDSL," + currentSettlementtype
                                                                      + "," + tcOffsetaccount + "," + settlementnumberSum.ToString() + ",MTF SQOFF CR"
                                                                    + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3
                                                                      + "," + tcNarrationline4 + "," + "," + tnProductcode.ToString() + ",FCC,");

                            // Third and fourth lines use lcPx1 with the sides swapped: the ISIN is
                            // credited and the offset account debited. These two lines leave the
                            // product-code field empty.
                            loStremwriter.WriteLine("200," + lcPx1 + "," + tdTransactiondate.ToString("dd/MM/yyyy")
                                                                      + "," + tcExchcode + ",CDSL," + currentSettlementtype
                                                                      + "," + System.Convert.ToString(loSqoffdataset.Rows[i]["CHGkeyisin"]) + "," + System.Convert.ToString(settlementnumberSum) + ",MTF SQOFF CR"
                                                                    + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3
                                                                      + "," + tcNarrationline4 + "," + ",," + "FCC,");

                            loStremwriter.WriteLine("200," + lcPx1 + "," + tdTransactiondate.ToString("dd/MM/yyyy")
                                                                      + "," + tcExchcode + ",CDSL," + currentSettlementtype
                                                                      + "," + tcOffsetaccount + "," + settlementnumberSum.ToString() + ",MTF SQOFF DR"
                                                                    + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3
                                                                      + "," + tcNarrationline4 + "," + ",," + "FCC,");

                        }
                     }
                 }

                 // The file is closed before tcOutputfile is set, so it is fully flushed when the
                 // name is handed back.
                 if (loStremwriter != null)
                 {
                    loStremwriter.Close();
                 }


                // The output name is returned only here, on the success path.
                tcOutputfile = lcOutfilename;

                if (loLdcommon.gcConn != null)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                }

                lcSqlstring = null;

                if (loStremwriter != null)
                {
                    loStremwriter.Dispose();
                    loStremwriter = null;
                }

                if (loTempdataset != null)
                {
                    loTempdataset.Clear();
                    loTempdataset.Dispose();
                    loTempdataset = null;
                }

                // The success message carries the total row count of the sorted table, including
                // zero-quantity rows. It is built before the table is disposed and set to null
                // below.
                loLdcommon.gcErrormessage = "#156155#" + loSqoffdataset.Rows.Count;
                
                if (loSqoffdataset != null)
                {
                    loSqoffdataset.Clear();
                    loSqoffdataset.Dispose();
                    loSqoffdataset = null;
                }

                llreturn = true;
                return llreturn;
            }

            catch (Exception lo_Exception)
            {
                // Used to append the failing line number to the error message when the stack trace
                // carries one.
                string lcLinenumber = string.Empty;

                //Line number
                if (Regex.IsMatch(lo_Exception.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(lo_Exception.StackTrace, @":line \d+$").Index > 0)
                    {
                        lcLinenumber = System.Convert.ToString(lo_Exception.StackTrace.Substring(lo_Exception.StackTrace.IndexOf(":line", 0) + 6));
                    }
                }

                loLdcommon.gcErrormessage = "#125948#" + lo_Exception.Message + Environment.NewLine + "#125995#" +
                                                                              System.Reflection.MethodBase.GetCurrentMethod().Name + "#327429#" + lcLinenumber;

                // The SQL last assigned to lcSqlstring is logged with the error, which identifies
                // which lookup was running.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, lo_Exception.StackTrace, loLdcommon.gcErrormessage, "",
                                     "#6739#", lcSqlstring);

                if (loLdcommon.gcConn != null)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                }

                // Cleared again so that a failure after the success-path assignment cannot return
                // a file name.
                tcOutputfile = null;
                llreturn = false;
                return llreturn;
            }

            finally
            {
                // Runs on every return path. moDataadapter is set only by the account lookups, so
                // it is still null when the method leaves before them.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Disposing and nulling the shared connection here means every call, successful or
                // not, leaves loLdcommon without a connection.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
