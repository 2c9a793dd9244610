/*
 * Queries Oracle for SEBI MTF enrichment and reported status values from the NSE sell and buy
 * service tables, and client status from the NSE client master, for two days: the transaction date
 * and an earlier T-minus-1 date. The results come back as one DataTable. The caller passes an
 * ldclasslibrary that supplies the open connection, the firm number, branch and user settings and
 * filter arrays. Those settings add an extra filter to the client part of each query. Failures and
 * empty results return null and set gcErrormessage on that object. Every exit disposes the
 * connection and the adapter and clears both references.
 */
using Ldcommon;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;

namespace sebimtf
{
    // This class provides methods for reading the SEBI MTF enrichment status.
    public partial class Sebimtfdetails : BLL.BllDisposable
    {
        // This method returns the enrichment status for the sebimtf.
        public DataTable Sebimtfencrichmentstatus(ldclasslibrary loLdcommon, DateTime tdTransactiondate, DateTime tdTminus1date, string tcExchangeOperation)
        {
            // lcSql is declared before the try so the catch block can pass whatever query text has
            // been built to the error log. The value is still empty if the failure happens before
            // query building starts.
            string lcSql = string.Empty;
            #region "Connection"
            // Every return inside this try, including the early ones, runs the finally block,
            // which disposes the connection and adapter and sets both references to null.
            try
            {
                // The caller must open the connection first, because this method never opens one.
                // Returning here still disposes the connection in finally.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Open connection error.";
                    return null;
                }
                #region "64 bit checking"
                // code to check x64 version of operating system
                if (Environment.Is64BitOperatingSystem)
                {
                    // code to check version of built application
                    if (Environment.Is64BitProcess == false)
                    {
                        // message to display if mismatch
                        loLdcommon.gcErrormessage = "Please install 64 bit database.";

                        // On a 64-bit OS, a 32-bit process stops here with a message. On a 32-bit
                        // OS this check is skipped.
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }
                #endregion
                // Equal dates pass. Only a T-minus-1 date later than the transaction date is
                // rejected.
                if (tdTminus1date > tdTransactiondate)
                {
                    loLdcommon.gcErrormessage = "Transaction date should be greater than 1 Date.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
                DataTable loTable = new DataTable();
                string lcSearchlogin = string.Empty;
                string lcNewsearchlogin = string.Empty;
                #region "Construct Branch"
                // The branch filter is built only when the branch id starts with "1" and is not
                // exactly "1000". For any other id both filter strings stay empty, and client rows
                // are limited by firm number alone. An empty gcBranchid makes Substring throw,
                // which ends in the catch block and a null return.
                if ((loLdcommon.gcBranchid.Substring(0, 1)) == "1")
                {
                    if (loLdcommon.gcBranchid != "1000")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            // Up to 75 sub-branch entries, or any individual login, are written
                            // inline as a NOT IN list. Longer lists go to the else branch instead,
                            // which keeps branch descriptions returned by the database function
                            // FN_FILTER_BRANCH_SEARCH for the firm number and user id, passed
                            // through SPLIT_TEXT.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // Construct Search query for search branch
                                lcSearchlogin = @"AND TRIM( L.BRANCH_DESCRIPTION ) NOT IN" + @"
                            (";
                                // Each entry is quoted and is followed by ", " when the next entry
                                // is non-blank. A blank next entry closes the list with ")" and
                                // stops the loop. For {"A", "B", ""} the loop adds 'A', then ", ",
                                // then 'B', then ")" and breaks, giving ('A', 'B') after the
                                // opening bracket.
                                for (int lnbranchcnt = 0; lnbranchcnt <= loLdcommon.gaSubbranchho.Length - 1; lnbranchcnt++)
                                {
                                    lcSearchlogin = lcSearchlogin + @"'" + loLdcommon.gaSubbranchho[lnbranchcnt] + @"'";
                                    if (lnbranchcnt + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        // Trim makes an entry of only spaces count as blank, so
                                        // such an entry also ends the list.
                                        if (loLdcommon.gaSubbranchho[lnbranchcnt + 1].Trim() != string.Empty)
                                        {
                                            lcSearchlogin += @", ";
                                        }
                                        else
                                        {
                                            lcSearchlogin += @")";
                                            break;
                                        }
                                    }
                                }
                                // Construct Search Query for Family filter
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    // The text starts with a line break and AND so it can be
                                    // appended directly after lcSearchlogin inside the
                                    // client-master part of the query.
                                    lcNewsearchlogin += @"
                                AND TRIM( CLIENT_MAS.CLIENT_CODE ) NOT IN" + @"
                                (";
                                    // The same list-building rule as the branch loop applies here,
                                    // but to the client codes in gaSubbranchcode.
                                    for (int lnbranchcnt = 0; lnbranchcnt <= loLdcommon.gaSubbranchcode.Length - 1; lnbranchcnt++)
                                    {
                                        // Every branch of this chain appends the same quoted code,
                                        // so the flag that is set does not change the text. The
                                        // list is built whenever any one of the seven filter flags
                                        // equals 1.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcNewsearchlogin = lcNewsearchlogin + @"'" + loLdcommon.gaSubbranchcode[lnbranchcnt] + @"'";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcNewsearchlogin = lcNewsearchlogin + @"'" + loLdcommon.gaSubbranchcode[lnbranchcnt] + @"'";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcNewsearchlogin = lcNewsearchlogin + @"'" + loLdcommon.gaSubbranchcode[lnbranchcnt] + @"'";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcNewsearchlogin = lcNewsearchlogin + @"'" + loLdcommon.gaSubbranchcode[lnbranchcnt] + @"'";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcNewsearchlogin = lcNewsearchlogin + @"'" + loLdcommon.gaSubbranchcode[lnbranchcnt] + @"'";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcNewsearchlogin = lcNewsearchlogin + @"'" + loLdcommon.gaSubbranchcode[lnbranchcnt] + @"'";
                                        }
                                        else
                                        {
                                            lcNewsearchlogin = lcNewsearchlogin + @"'" + loLdcommon.gaSubbranchcode[lnbranchcnt] + @"'";
                                        }
                                        if (lnbranchcnt + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnbranchcnt + 1].Trim() != string.Empty)
                                            {
                                                lcNewsearchlogin += @", ";
                                            }
                                            else
                                            {
                                                lcNewsearchlogin += @")";
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Construct Search Query for Login Lenght more than 75
                                lcSearchlogin = @"AND trim(L.BRANCH_DESCRIPTION) IN
                    (SELECT COLUMN_VALUE FROM TABLE
                    (SELECT SPLIT_TEXT
                    (
                    PKG_RISK_MANAGEMENT.FN_FILTER_BRANCH_SEARCH ( " + @"'" + loLdcommon.gcFirmnumber + @"','" + loLdcommon.gcUserid + @"'" + @"
                    ) FROM dual
                    )) ";
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1, only clients whose sub-branch code equals
                            // gcBranchcode are kept.
                            lcSearchlogin = @"and SUB_BRANCH_CODE = " + @"'" + loLdcommon.gcBranchcode + @"'" + @"";
                        }
                    }
                }
                #endregion
                lcSql = string.Empty;

                // Each date block cross joins three inline views with no join condition, so it
                // returns every combination of their rows. For example, 2 rows in A, 3 in B and 1
                // in C give 6 result rows. A stacks scheme enrichment status from the sell and buy
                // tables, B stacks their reported status and C holds client status.
                lcSql += @"SELECT A.SCHEME_SEBIMTF_STATUS,
                     B.SCHEME_REPORTED_STATUS,
                     C.CLIENT_SEBIMTF_STATUS
                  FROM(
                      ";

                // Dates are embedded as text with the C# format "yyyy/MM/dd", which to_date reads
                // back with Oracle's 'yyyy/mm/dd'. In C#, lowercase mm would mean minutes. A row
                // is taken only when the order id, trade ref and BSE order columns are null and
                // the order ref is null or a single space.
                lcSql += @"SELECT NSESEBI_ENCHMT_STATUS AS SCHEME_SEBIMTF_STATUS
                    from nsesellservices_details 
                 WHERE nsesellservices_details.FIRM_NUMBER = :firmnumber
                 AND NSESELLSERVICES_DETAILS.NSESELLSERVICES_Transaction >= TRUNC(to_date(" + @"'" + tdTransactiondate.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                 AND NSESELLSERVICES_DETAILS.NSESELLSERVICES_Transaction <= TRUNC(to_date(" + @"'" + tdTransactiondate.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                                    and (NSE_ORDER_REF_NO is null OR NSE_ORDER_REF_NO = ' ')
                                    and NSE_ORDER_ID is null
                                    and NSE_TRADE_REF_NO is null
                                    and BSE_ORDER_NO is null
                    UNION ALL
                    SELECT NSEBUY_ENCHMT_STATUS AS SCHEME_SEBIMTF_STATUS
                    from NSEBUYSERVICES_DETAILS
                 WHERE NSEBUYSERVICES_DETAILS.FIRM_NUMBER =:firmnumber
                AND NSEBUYSERVICES_DETAILS.NSEBUYSERVICES_Transaction >= TRUNC(to_date(" + @"'" + tdTransactiondate.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                 AND NSEBUYSERVICES_DETAILS.NSEBUYSERVICES_Transaction <= TRUNC(to_date(" + @"'" + tdTransactiondate.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                                    and (NSE_ORDER_REF_NO is null OR NSE_ORDER_REF_NO = ' ')
                                    and NSE_ORDER_ID is null
                                    and NSE_TRADE_REF_NO is null
                                    and BSE_ORDER_NO is null
                 )A, (
SELECT 	
		NSE_SCHEME_REPORTED_STATUS AS SCHEME_REPORTED_STATUS
    from nsesellservices_details 
    WHERE nsesellservices_details.FIRM_NUMBER = :firmnumber
    AND NSESELLSERVICES_DETAILS.NSESELLSERVICES_Transaction >= TRUNC(to_date(" + @"'" + tdTransactiondate.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
    AND NSESELLSERVICES_DETAILS.NSESELLSERVICES_Transaction <= TRUNC(to_date(" + @"'" + tdTransactiondate.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                    and (NSE_ORDER_REF_NO is null OR NSE_ORDER_REF_NO = ' ')
                    and NSE_ORDER_ID is null
                    and NSE_TRADE_REF_NO is null
                    and BSE_ORDER_NO is null     
UNION ALL
SELECT 	
		NSE_SCHEME_REPORTED_STATUS AS SCHEME_REPORTED_STATUS
    from NSEBUYSERVICES_DETAILS
    WHERE NSEBUYSERVICES_DETAILS.FIRM_NUMBER = :firmnumber
    AND NSEBUYSERVICES_DETAILS.NSEBUYSERVICES_Transaction >= TRUNC(to_date(" + @"'" + tdTransactiondate.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
    AND NSEBUYSERVICES_DETAILS.NSEBUYSERVICES_Transaction <= TRUNC(to_date(" + @"'" + tdTransactiondate.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                    and (NSE_ORDER_REF_NO is null OR NSE_ORDER_REF_NO = ' ')
                    and NSE_ORDER_ID is null
                    and NSE_TRADE_REF_NO is null
                    and BSE_ORDER_NO is null
)B, (
SELECT 	
		NSECLIENTMASTER_DETAILS.NSE_SEBI_ENC_MTF_STATUS AS CLIENT_SEBIMTF_STATUS
FROM  nseclientmaster_details,client_mas
WHERE NSECLIENTMASTER_DETAILS.client_code = CLIENT_MAS.Firm_Number||CLIENT_MAS.sub_branch_code||CLIENT_MAS.Series_Code||CLIENT_MAS.Serial_Number||CLIENT_MAS.Check_Digit
AND NSECLIENTMASTER_DETAILS.FIRM_NUMBER = :firmnumber
AND CLIENT_MAS.FIRM_NUMBER = :firmnumber " + lcSearchlogin + lcNewsearchlogin + @"
AND NSECLIENTMASTER_DETAILS.LAST_UPDTAE_DATE >= TRUNC(to_date(" + @"'" + tdTransactiondate.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
AND NSECLIENTMASTER_DETAILS.LAST_UPDTAE_DATE <= TRUNC(to_date(" + @"'" + tdTransactiondate.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                                    and (NSE_ORDER_REF_NO is null OR NSE_ORDER_REF_NO = ' ')
                                    and NSE_ORDER_ID is null
                                    and NSE_TRADE_REF_NO is null
                                    and BSE_ORDER_NO is null  
)C
  ";
                // UNION ALL keeps duplicates, so identical status combinations from both days all
                // appear in the result.
                lcSql += @"      		    UNION ALL";
                // This second block repeats the first with tdTminus1date in place of
                // tdTransactiondate. Its C view matches client master rows to client_mas by
                // comparing client_code with the concatenation of firm number, sub-branch code,
                // series code, serial number and check digit. The same two branch filter strings
                // are inserted into this C view as in the first block.
                lcSql += @"				SELECT A.SCHEME_SEBIMTF_STATUS,
                     B.SCHEME_REPORTED_STATUS,
                     C.CLIENT_SEBIMTF_STATUS
                  FROM(
                      ";

                // These bounds use the earlier date, formatted the same way as in the first block.
                lcSql += @"SELECT NSESEBI_ENCHMT_STATUS AS SCHEME_SEBIMTF_STATUS
                    from nsesellservices_details 
                 WHERE nsesellservices_details.FIRM_NUMBER = :firmnumber
                 AND NSESELLSERVICES_DETAILS.NSESELLSERVICES_Transaction >= TRUNC(to_date(" + @"'" + tdTminus1date.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                 AND NSESELLSERVICES_DETAILS.NSESELLSERVICES_Transaction <= TRUNC(to_date(" + @"'" + tdTminus1date.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                and (NSE_ORDER_REF_NO is null OR NSE_ORDER_REF_NO = ' ')
                and NSE_ORDER_ID is null
                and NSE_TRADE_REF_NO is null
                and BSE_ORDER_NO is null
                    UNION ALL
                    SELECT NSEBUY_ENCHMT_STATUS AS SCHEME_SEBIMTF_STATUS
                    from NSEBUYSERVICES_DETAILS
                 WHERE NSEBUYSERVICES_DETAILS.FIRM_NUMBER =:firmnumber
                AND NSEBUYSERVICES_DETAILS.NSEBUYSERVICES_Transaction >= TRUNC(to_date(" + @"'" + tdTminus1date.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                 AND NSEBUYSERVICES_DETAILS.NSEBUYSERVICES_Transaction <= TRUNC(to_date(" + @"'" + tdTminus1date.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                and (NSE_ORDER_REF_NO is null OR NSE_ORDER_REF_NO = ' ')
                and NSE_ORDER_ID is null
                and NSE_TRADE_REF_NO is null
                and BSE_ORDER_NO is null
                 )A, (
SELECT 	
		NSE_SCHEME_REPORTED_STATUS AS SCHEME_REPORTED_STATUS
    from nsesellservices_details 
    WHERE nsesellservices_details.FIRM_NUMBER = :firmnumber
    AND NSESELLSERVICES_DETAILS.NSESELLSERVICES_Transaction >= TRUNC(to_date(" + @"'" + tdTminus1date.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
    AND NSESELLSERVICES_DETAILS.NSESELLSERVICES_Transaction <= TRUNC(to_date(" + @"'" + tdTminus1date.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
    and (NSE_ORDER_REF_NO is null OR NSE_ORDER_REF_NO = ' ')
    and NSE_ORDER_ID is null
    and NSE_TRADE_REF_NO is null
    and BSE_ORDER_NO is null
UNION ALL
SELECT 	
		NSE_SCHEME_REPORTED_STATUS AS SCHEME_REPORTED_STATUS
    from NSEBUYSERVICES_DETAILS
    WHERE NSEBUYSERVICES_DETAILS.FIRM_NUMBER = :firmnumber
    AND NSEBUYSERVICES_DETAILS.NSEBUYSERVICES_Transaction >= TRUNC(to_date(" + @"'" + tdTminus1date.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
    AND NSEBUYSERVICES_DETAILS.NSEBUYSERVICES_Transaction <= TRUNC(to_date(" + @"'" + tdTminus1date.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
    and (NSE_ORDER_REF_NO is null OR NSE_ORDER_REF_NO = ' ')
and NSE_ORDER_ID is null
and NSE_TRADE_REF_NO is null
and BSE_ORDER_NO is null
)B, (
SELECT 	
		NSECLIENTMASTER_DETAILS.NSE_SEBI_ENC_MTF_STATUS AS CLIENT_SEBIMTF_STATUS
FROM  nseclientmaster_details,client_mas
WHERE NSECLIENTMASTER_DETAILS.client_code = CLIENT_MAS.Firm_Number||CLIENT_MAS.sub_branch_code||CLIENT_MAS.Series_Code||CLIENT_MAS.Serial_Number||CLIENT_MAS.Check_Digit
AND NSECLIENTMASTER_DETAILS.FIRM_NUMBER = :firmnumber
AND CLIENT_MAS.FIRM_NUMBER = :firmnumber " + lcSearchlogin + lcNewsearchlogin + @"
AND NSECLIENTMASTER_DETAILS.LAST_UPDTAE_DATE >= TRUNC(to_date(" + @"'" + tdTminus1date.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
AND NSECLIENTMASTER_DETAILS.LAST_UPDTAE_DATE <= TRUNC(to_date(" + @"'" + tdTminus1date.ToString(@"yyyy/MM/dd") + @"'" + @",'yyyy/mm/dd'))
                    and (NSE_ORDER_REF_NO is null OR NSE_ORDER_REF_NO = ' ')
                    and NSE_ORDER_ID is null
                    and NSE_TRADE_REF_NO is null
                    and BSE_ORDER_NO is null
)C";
                // This WHERE follows the second block's last view, so its null checks belong to
                // the T-minus-1 SELECT of the union. The ORDER BY appended next sorts the combined
                // rows of both blocks.
                lcSql += @" where a.SCHEME_SEBIMTF_STATUS is not null 
					  and b.SCHEME_REPORTED_STATUS is not null 
					   AND C.CLIENT_SEBIMTF_STATUS is not null ";

                lcSql += @"  ORDER BY SCHEME_SEBIMTF_STATUS";
                // Fill the adapter
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Binding by name lets one parameter fill every :firmnumber placeholder, six per
                // block and twelve in all. ODP.NET binds by position by default, which would
                // expect one parameter per placeholder.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // Only the firm number goes in as a bound parameter. Dates and branch values are
                // concatenated into the SQL text.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firmnumber", OracleDbType.Char).Value = loLdcommon.gcFirmnumber;
                loLdcommon.moDataadapter.Fill(loTable);
                // An empty result is reported the same way as a failure, with null and a message.
                // A caller can tell the two apart only by reading gcErrormessage.
                if (loTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Data Found for the Year Operation.";
                    // close connection
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    // The table is disposed here because the null return means the caller never
                    // receives it.
                    loTable?.Dispose();
                    loTable = null;
                    return null;
                }
                // Closing here is followed by disposal in finally, so the returned table is the
                // only live result of the call.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                lcSql = null;
                return loTable;

            }

            catch (Exception ex)
            {
                // lnErrorLine stays 0 unless a number is parsed from the stack trace, and 0 is
                // what then appears in the message.
                int lnErrorLine = default;
                // Stack traces contain "line" only when line information is available, so without
                // it this whole lookup is skipped.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "line"))
                {
                    // Conversion.Val turns the match index into a number, and only an index above
                    // 0 leads to the parse below.
                    if (Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line").Index) > 0)
                    {
                        // This skips "line" plus two more characters and reads the digits that
                        // follow as the number.
                        Int32.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 6), "^\\d+").Value, out lnErrorLine);
                    }
                }
                // The message joins a fixed prefix, the exception text, the method name found by
                // reflection and the parsed line number.
                loLdcommon.gcErrormessage = "This is error while loading the Data." + ex.Message + Environment.NewLine + "Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + " at Line " + lnErrorLine.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // The log receives the method name, the stack trace, the message, the firm number,
                // the user id joined to the login IP address with no separator, and the query text
                // built so far.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;

            }
            finally
            {
                // The finally block runs on every exit. The adapter is disposed and cleared, so
                // each call creates its own adapter.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Because gcConn is disposed and set to null, the caller has to assign and open a
                // new connection on this ldclasslibrary before the next call.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
            #endregion
        }
    }

}
