/*
 * Runs a margin-transaction span routine on the Oracle connection held by the shared loLdcommon
 * object and returns its result set as a DataTable. Sebimtfspanmargin first checks the connection,
 * the process bitness, the product code and the product type, and on any failure it sets
 * gcErrormessage and returns null. It then builds branch-list text from the user's branch
 * settings, concatenates the statement text and fills a table through an OracleDataAdapter. The
 * finally block disposes and nulls both gcConn and moDataadapter on every exit path, so the caller
 * must give loLdcommon a new, open connection before each call.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Transactions;
using BLL;
using Ldcommon;
using System.Text.RegularExpressions;
namespace sebimtftransfer
{
    public partial class Transactiontransfer : BLL.BllDisposable
    {
        
        /// <summary>
        /// Returns the filled table on success, or null after writing the reason to
        /// loLdcommon.gcErrormessage; the integer flags are written into the statement as plain
        /// digits.
        /// </summary>
        public DataTable Sebimtfspanmargin(Ldcommon.ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype, DateTime tdTransactiondate, int tnClearBalance, DateTime tdFinancedate,DateTime tdSpandate, int tnIncludefo, int tnIncludemarginac)
        {
            string lcCommandtext = string.Empty;
            DataTable dt = new DataTable();
            try
            {
                
                // Even this early return runs the finally block, so a closed connection is also
                // disposed and set to null here.
                if (loLdcommon.gcConn.State != ConnectionState.Open){ loLdcommon.gcErrormessage = GF.Messages(1); return null; }                //Database Connection  Fail------------------ 1
                // Only a 32-bit process on a 64-bit operating system is rejected; a 32-bit process
                // on a 32-bit system passes.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false) { loLdcommon.gcErrormessage = GF.Messages(205); if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); } return null; }               //64 Bit  application  runs   on  32  Bit--------------------- 205
                }
                if (tnProductcode == 0) { loLdcommon.gcErrormessage = GF.Messages(326); if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); } return null; }                                          //Productcode cannot be empty--------------------326
                // Only the exact code "M" is accepted once surrounding spaces are trimmed; a null
                // tcProducttype throws here, and the catch block logs it and returns null.
                if (tcProducttype.Trim() != "M") { loLdcommon.gcErrormessage = GF.Messages(473); if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); } return null; }                                          //This procedure is to call  Margin Transaction ONLY--------------------473
                string lcCondition = string.Empty;
                string lcCondtionselect = string.Empty;
                
                // Branch lists are built only when the branch id starts with "H" and is not
                // "H0000"; for any other branch id both list strings stay empty.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H0000")
                    {
                        // With gnSubho set to 1, the list is taken from gaSubbranchho; otherwise
                        // it is made from the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1) // for specify Branchwise
                        {
                            lcCondition = "(";
                            // Each entry is quoted and followed by a comma while the next entry is
                            // non-blank. At the first blank entry the loop adds ")" and stops, so
                            // ["A","B",""] gives "('A','B')". The closing parenthesis is added
                            // only when a blank entry follows.
                            for (int i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcCondition = lcCondition + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                if ((i + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty) { lcCondition = lcCondition + ","; }
                                    else { lcCondition = lcCondition + ")"; break; }
                                }

                            }
                            // The code list is built only when at least one of these seven filter
                            // flags equals 1.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 
                                || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 
                                || loLdcommon.gnCurDealerfilter == 1)
                            {
                                int i = 0;
                                lcCondtionselect = lcCondtionselect + "(";
                                // The loop ends in the same way as the branch loop: it closes with
                                // ")" and stops at the first blank code after the current one.
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    // Only one prefix is used for the whole list, taken by
                                    // precedence: family, sub-family, dealer, current dealer, team
                                    // leader, introducer, and then "RS". With only the dealer flag
                                    // set, ["01","02",""] gives "('BR01','BR02')".
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcCondtionselect = lcCondtionselect + "'FM" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcCondtionselect = lcCondtionselect + "'SF" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1) 
                                    {
                                        lcCondtionselect = lcCondtionselect + "'BR" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcCondtionselect = lcCondtionselect + "'CB" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcCondtionselect = lcCondtionselect + "'TM" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcCondtionselect = lcCondtionselect + "'IN" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else 
                                    {
                                        // This branch is reached only when the relationship flag
                                        // is the only one of the seven set, because the outer
                                        // condition requires at least one flag.
                                        lcCondtionselect = lcCondtionselect + "'RS" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    if ((i + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty) { lcCondtionselect = lcCondtionselect + ","; }
                                        else { lcCondtionselect = lcCondtionselect + ")"; break; }
                                    }
                                }
                            }
                        }
                        else { lcCondition = "('" + loLdcommon.gcBranchcode + "'"; }
                    }
                }
                // The statement is assembled by appending pieces in order. Literal values are
                // written straight into the text instead of being passed as parameters, so the
                // order of these appends is the order of the text sent to Oracle.
                lcCommandtext = string.Empty;
                // The text carries the bind names :Outvalue and :Outflag, and no parameters are
                // added to the adapter's command in this method.
                lcCommandtext += "  sys.routine_state.set_dbout(1";
                lcCommandtext += ", routine_o  => :Outvalue";
                lcCommandtext += ", out_flag   => :Outflag";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                // The firm number is placed between single quotes, and the financial year and
                // include_fo flag are written as bare numbers.
                lcCommandtext += ", in_bcode   => '" + loLdcommon.gcFirmnumber + "'";
                lcCommandtext += ", in_compyr  => " + loLdcommon.gnFinancialyear + "";
                // The invariant culture keeps the month abbreviation in English whatever the
                // thread culture is, so a date is written as two-digit day, three-letter month and
                // four-digit year, separated by hyphens.
                lcCommandtext += ", in_spandt  => '" + tdSpandate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                lcCommandtext += ", include_fo => " + tnIncludefo + "";
                lcCommandtext += "); ";
                lcCommandtext += "end;";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                // The clear-balance flag is appended as bare digits with no name or separator in
                // front of it.
                lcCommandtext += "" + tnClearBalance + "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += ", in_bcode   => '" + loLdcommon.gcFirmnumber + "'";
                // The finance date uses the same invariant dd-MMM-yyyy form as the span date and
                // is followed by a closing quote.
                lcCommandtext += "" + tdFinancedate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                lcCommandtext += ", in_compyr  => " + loLdcommon.gnFinancialyear + "";
                lcCommandtext += ", include_fo => " + tnIncludefo + "";
                // The margin-account flag is appended as bare digits, right after the include_fo
                // value.
                lcCommandtext += "" + tnIncludemarginac + "";
                lcCommandtext += "); ";
                lcCommandtext += "end;";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                // The firm number is appended once more here, followed by a closing single quote.
                lcCommandtext += "" + loLdcommon.gcFirmnumber + "'";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";
                lcCommandtext += "";

                // The adapter is kept in loLdcommon.moDataadapter so that the finally block can
                // dispose it whether Fill succeeds or throws.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCommandtext, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dt);
                // The returned table is given an empty name.
                dt.TableName = "";

                // The connection is closed before returning, and the finally block then disposes
                // it and sets it to null.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // Clearing the text happens only after a successful fill; if an error occurs
                // before this point, the catch block still holds the statement text built so far
                // and writes it to the error log.
                lcCommandtext = null;
                return dt;
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                // Finds the reported line number from the first ".cs:line" in the stack trace,
                // which belongs to the innermost frame that has source information. The value
                // stays 0 when there are no line details.
                if (Regex.IsMatch(ex.StackTrace, @".cs:line"))
                {
                    if (Convert.ToInt32(Regex.Match(ex.StackTrace, @".cs:line").Index) > 0)
                    {
                        lnLinenumber = (int)Microsoft.VisualBasic.Conversion.Val(ex.StackTrace.Substring(ex.StackTrace.IndexOf(".cs:line", 0) + 9));
                    }
                }

                // The message puts together two fixed texts, the exception message, this method's
                // name and the line number that was found.
                loLdcommon.gcErrormessage = GF.Messages(2) + ex.Message + Environment.NewLine + GF.Messages(3) + MethodBase.GetCurrentMethod().Name + " : line number " + lnLinenumber.ToString();//ERROR  IN------------- 2      NOT-FOUND  --------------------------------3   
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // The log entry records the firm, the user id joined to the login IP address, and
                // the statement text that was being run.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage
                    , loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcCommandtext);
                  return null;
            }
            finally
            {
                // This runs on every exit, including the validation returns. It leaves
                // moDataadapter and gcConn set to null on the shared object, so any later use
                // needs a new connection.
                if (loLdcommon.moDataadapter != null) { loLdcommon.moDataadapter.Dispose(); } loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null) { loLdcommon.gcConn.Dispose(); } loLdcommon.gcConn = null;
            }
        }
    }
    }
