/*
 * Loads candidate rows for product type S into a DataTable by building one Oracle query over
 * vsebimgu and CUST_REL. The query is shaped by the caller's flags and by the branch and
 * relationship settings on the shared loLdcommon object. The method first checks the connection,
 * the process bitness, the product code and the product type; on any failure it puts a numeric
 * code in gcErrormessage and returns null. It then builds a branch filter and an optional
 * relationship filter, inserts them into a union subquery, binds the firm number by name and fills
 * the table. On every exit, early returns included, the finally block disposes both the adapter
 * and loLdcommon.gcConn and sets them to null, so each call needs a freshly opened connection.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
namespace sebimtftransfer
{
    public partial class Transactiontransfer : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null on failure with the reason in gcErrormessage; an empty
        /// table means the query ran and matched nothing. tnIncludenoneligible and
        /// tnIncludemarginbenstocks add filters only when they are 0. tnApplyelmonNormalstk and
        /// tnIncludenormalstk are compared as text against Elim_onnrmlstk and Source_type.
        /// </summary>
        public DataTable Sebimtfnormalstocks(Ldcommon.ldclasslibrary loLdcommon,int tnProductcode,string tcProducttype,int tnApplyelmonNormalstk,DateTime tdVardate,int tnIncludenormalstk,int tnIncludemarginbenstocks,int tnIncludenoneligible)
        {
            // Declared outside the try so the catch can pass the query text, or an empty string if
            // building never started, to the error log.
            string lcSql = string.Empty;
            DataTable ldt = new DataTable();
            try
            {
                // This return does not close anything itself, but the finally block still disposes
                // and clears the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    #region CheckconnectionisOpen...
                    loLdcommon.gcErrormessage = "1115";
                    return null;
                    #endregion CheckconnectionisOpen...
                }

                // Only a 32-bit process on a 64-bit OS is rejected with 1205; on a 32-bit OS this
                // check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        #region CheckDataBaseBatis64Biton需要64Bit程式執行..
                        loLdcommon.gcErrormessage = "1205";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                        #endregion CheckDataBaseBatis64Bitonx需要64Bit程式執行..
                    }
                }

                #region initial
                if (tnProductcode == 0)
                {
                    #region CheckProductcode
                    loLdcommon.gcErrormessage = "1326";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                    #endregion
                }

                // A null product type throws here, and the catch turns that into an error message
                // and a null result.
                if (tcProducttype.Trim()!="S")
                {
                    #region CheckProductcode
                    loLdcommon.gcErrormessage = "1473";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                    #endregion
                }
                #endregion initial

                #region FilterSet
                // Both filters stay empty unless the branch checks below fill them; empty filters
                // leave the query unrestricted by branch or relationship.
                string lcUserfilter = string.Empty;
                string lcDepfilter = string.Empty;

                #region CheckFamilyilterQuery...
                // Only branch ids that begin with 0, other than 0000000, get a filter; any other
                // id queries every branch. An empty gcBranchid makes Substring throw, which ends
                // in the catch.
                if(loLdcommon.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loLdcommon.gcBranchid != "0000000")
                    {
                        #region gnSubho=1
                        //如果有勾選Query將下面所有營業員
                        if (loLdcommon.gnSubho == 1)
                        {
                            lcUserfilter = "Branch_id IN(";
                            // Entries are joined with commas until the first blank entry, and the
                            // list is closed after the loop when no blank entry follows. For
                            // example, {"A","B",""} gives Branch_id IN('A','B').
                            for (int lnS = 0; lnS <= loLdcommon.gaSubbranchho.Length - 1; lnS++)
                            {
                                lcUserfilter = lcUserfilter + "'" + loLdcommon.gaSubbranchho[lnS] + "'";
                                #region check loLdcommon.gaSubbranchcode(lnS+1)is<>""
                                if (lnS + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnS + 1].Trim() != string.Empty)
                                    {
                                        lcUserfilter += ",";
                                    }
                                    else
                                    {
                                        lcUserfilter += ")";
                                        break;
                                    }
                                    //gaSubbranchcode(lnS+1)isnothing break;the for loop
                                }
                                #endregion
                            }
                            if (!lcUserfilter.EndsWith(")")) { lcUserfilter += ")"; }
                            // The relationship column comes from the first flag set, in the order
                            // Family, SubFamily, Dealer, CurDealer, Teamleader, Introducer. When
                            // only the Relationship flag is set, the final else branch uses
                            // Rel_emp.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                int lnS = 0;
                                // Starts with " AND " because it is appended directly after the
                                // branch filter in both union branches.
                                lcDepfilter += " AND Row_num IN(SELECT DISTINCT Row_num FROM CUST_REL WHERE (";
                                // Entries are joined with OR; as with the branch list, the join
                                // stops at the first blank gaSubbranchcode entry.
                                for (lnS = 0; lnS <= loLdcommon.gaSubbranchcode.Length - 1; lnS++)
                                {
                                    //Familyfilterischeck
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcDepfilter = lcDepfilter + "Mgr_emp=" + "'" + loLdcommon.gaSubbranchcode[lnS] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcDepfilter = lcDepfilter + "Sub_mgr_emp=" + "'" + loLdcommon.gaSubbranchcode[lnS] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcDepfilter = lcDepfilter + "Dealer_emp=" + "'" + loLdcommon.gaSubbranchcode[lnS] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcDepfilter = lcDepfilter + "Cur_dealer_emp=" + "'" + loLdcommon.gaSubbranchcode[lnS] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcDepfilter = lcDepfilter + "Teamldr_emp=" + "'" + loLdcommon.gaSubbranchcode[lnS] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcDepfilter = lcDepfilter + "Intro_emp=" + "'" + loLdcommon.gaSubbranchcode[lnS] + "'";
                                    }
                                    else
                                    {
                                        lcDepfilter = lcDepfilter + "Rel_emp=" + "'" + loLdcommon.gaSubbranchcode[lnS] + "'";
                                    }

                                    //check loLdcommon.gaSubbranchcode(lnS+1) is<>""
                                    if (lnS + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnS + 1].Trim() != string.Empty)
                                        {
                                            lcDepfilter += " OR ";
                                        }
                                        else
                                        {
                                            lcDepfilter += "))";
                                            break;
                                        }
                                        //gaSubbranchcode(lnS+1)isnothing break;the for loop
                                    }
                                }
                                // Closes both the WHERE group and the IN list when no blank entry
                                // ended the loop. For example, with the Family flag and codes
                                // {"E1","E2"}, the second pass is the last index, so nothing is
                                // closed in the loop. This line appends "))", which gives WHERE
                                // (Mgr_emp='E1' OR Mgr_emp='E2')).
                                if (!lcDepfilter.EndsWith(")")) { lcDepfilter += "))"; }
                            }

                            #endregion gnSubho=1
                        }
                        else
                        {
                            #region gnSubho<>1
                            //如果無勾選Query向下所有營業員先去掉目前預設登人來控制Query範圍
                            lcUserfilter = "Branch_id IN(" + "'" + loLdcommon.gcBranchcode + "')";
                            #endregion gnSubho<>1

                        }
                    }

                }
                #endregion FilterSet
                #endregion CheckFamilyilterQuery




                #region CountstructureQuerystring
                lcSql = string.Empty;
                // The outer select repeats the inner column list without Depart_id, so the
                // returned table has no Depart_id column.
                lcSql += "SELECT ";
                lcSql += "Business_id ";
                lcSql += ",Local_memo ";
                lcSql += ",Row_num ";
                lcSql += ",Guar_value ";
                lcSql += ",Org_guar ";
                lcSql += ",Guar_point ";
                lcSql += ",Stock_code ";
                lcSql += ",Cust_code ";
                lcSql += ",Targetid ";
                lcSql += ",Vardate ";
                lcSql += ",Source_type ";
                lcSql += ",Checkok ";
                lcSql += ",Chk_notenufamt ";
                lcSql += ",Chk_todaybuy ";
                lcSql += ",Chk_todaysell ";
                lcSql += ",Transfer_shares ";
                lcSql += ",Org_shares ";
                lcSql += ",Tw_datavalue ";
                lcSql += ",Org_datavalue ";
                lcSql += ",Freezearkind ";
                lcSql += ",Data_kind ";
                lcSql += ",Chk_terminate ";
                lcSql += ",Cexist_cust ";
                lcSql += ",Trans_flg ";
                lcSql += ",Remarks ";
                lcSql += "FROM (";
                lcSql += "SELECT ";
                lcSql += "Business_id ";
                lcSql += ",Local_memo ";
                lcSql += ",Row_num ";
                lcSql += ",Guar_value ";
                lcSql += ",Org_guar ";
                lcSql += ",Guar_point ";
                lcSql += ",Stock_code ";
                lcSql += ",Cust_code ";
                lcSql += ",Targetid ";
                lcSql += ",Vardate ";
                lcSql += ",Source_type ";
                lcSql += ",Checkok ";
                lcSql += ",Chk_notenufamt ";
                lcSql += ",Chk_todaybuy ";
                lcSql += ",Chk_todaysell ";
                lcSql += ",Transfer_shares ";
                lcSql += ",Org_shares ";
                lcSql += ",Tw_datavalue ";
                lcSql += ",Org_datavalue ";
                lcSql += ",Freezearkind ";
                lcSql += ",Data_kind ";
                lcSql += ",Chk_terminate ";
                lcSql += ",Cexist_cust ";
                lcSql += ",Trans_flg ";
                lcSql += ",Remarks ";
                lcSql += ",Depart_id ";
                // Each inner branch limits rows to business 2, the requested Elim_onnrmlstk value
                // and Trans_flg 0 or 4. It also applies the same branch and relationship filters.
                lcSql += "FROM vsebimgu ";
                lcSql += "WHERE ";
                lcSql += "Business_id='2' ";
                lcSql += "AND Elim_onnrmlstk='" + tnApplyelmonNormalstk .ToString()+ "' ";
                lcSql += "AND Trans_flg IN('0','4') ";
                // Rows whose Stoch_flg is 1 are dropped unless the caller asks for non-eligible
                // rows.
                if (tnIncludenoneligible == 0)
                {
                    lcSql += "AND Stoch_flg <> '1' ";
                }
                if (lcUserfilter != string.Empty) { lcSql += "AND " + lcUserfilter + " "; }
                lcSql += lcDepfilter + " ";
                // Both union branches are built the same way, and UNION, unlike UNION ALL, removes
                // duplicate rows from the combined set.
                lcSql += "UNION ";
                lcSql += "SELECT ";
                lcSql += "Business_id ";
                lcSql += ",Local_memo ";
                lcSql += ",Row_num ";
                lcSql += ",Guar_value ";
                lcSql += ",Org_guar ";
                lcSql += ",Guar_point ";
                lcSql += ",Stock_code ";
                lcSql += ",Cust_code ";
                lcSql += ",Targetid ";
                lcSql += ",Vardate ";
                lcSql += ",Source_type ";
                lcSql += ",Checkok ";
                lcSql += ",Chk_notenufamt ";
                lcSql += ",Chk_todaybuy ";
                lcSql += ",Chk_todaysell ";
                lcSql += ",Transfer_shares ";
                lcSql += ",Org_shares ";
                lcSql += ",Tw_datavalue ";
                lcSql += ",Org_datavalue ";
                lcSql += ",Freezearkind ";
                lcSql += ",Data_kind ";
                lcSql += ",Chk_terminate ";
                lcSql += ",Cexist_cust ";
                lcSql += ",Trans_flg ";
                lcSql += ",Remarks ";
                lcSql += ",Depart_id ";
                lcSql += "FROM vsebimgu ";
                lcSql += "WHERE ";
                lcSql += "Business_id='2' ";
                lcSql += "AND Elim_onnrmlstk='" + tnApplyelmonNormalstk .ToString()+ "' ";
                lcSql += "AND Trans_flg IN('0','4') ";
                if (tnIncludenoneligible == 0)
                {
                    lcSql += "AND Stoch_flg <> '1' ";
                }
                if (lcUserfilter != string.Empty) { lcSql += "AND " + lcUserfilter + " "; }
                lcSql += lcDepfilter + " ";
                lcSql += ") A ";
                // Keeps rows whose Row_num is from 0 to 250 inclusive.
                lcSql += "WHERE ((Row_num>=0 ";
                lcSql += "AND Row_num<=250 ";
                lcSql += "AND Data_kind IN('I','S') ";
                // With tnIncludenoneligible at 0, the Checkok flag and the three check flags must
                // all be '0'. Otherwise Checkok may also be '9', as the condition further down
                // allows.
                if (tnIncludenoneligible == 0)
                {
                    lcSql += "AND Checkok='0' ";
                    lcSql += "AND Chk_notenufamt='0' ";
                    lcSql += "AND Chk_todaybuy='0' ";
                    lcSql += "AND Chk_todaysell='0' ";
                }
                lcSql += "AND Data_kind <>'O' ";
                // In a .NET custom format, '/' is the current culture's date separator, so the
                // literal's separator follows the thread culture. Vardate is compared against this
                // text.
                lcSql += "AND Vardate<='" + tdVardate.ToString("yyyy/MM/dd") + "' ";
                lcSql += "AND (checkok='0' ";
                lcSql += "OR checkok='9') ";
                lcSql += "AND Vardate<='" + tdVardate.ToString("yyyy/MM/dd") + "' ";
                lcSql += "AND Transfer_shares<>'0')) ";
                // Keeps only customers that have a business-2 row for this firm, product code and
                // Source_type. When tnIncludemarginbenstocks is 0, that row must also have
                // Chk_limamt '0'.
                lcSql += "AND Cust_code IN(SELECT Cust_code FROM vsebimgu WHERE Sendorg_id=:Firmnumber ";
                lcSql += "AND Business_id='2' ";
                if (tnIncludemarginbenstocks == 0)
                {
                    lcSql += "AND Chk_limamt='0' ";
                }
                lcSql += "AND Product='" + tnProductcode.ToString() + "' ";
                lcSql += "AND Source_type='" + tnIncludenormalstk .ToString()+ "' ";
                lcSql += ") ";
                // The customer must also appear in CUST_REL for the firm, and the stock in
                // vsebimgu for the firm.
                lcSql += "AND Cust_code IN(SELECT Cust_code FROM CUST_REL WHERE Sendorg_id=:Firmnumber) ";
                lcSql += "AND Stock_code IN(SELECT Stock_code FROM vsebimgu WHERE Sendorg_id=:Firmnumber) ";
                // Rows come back grouped by customer, with stocks in order inside each customer.
                lcSql += "ORDER BY Cust_code,Stock_code";
                #endregion CountstructureQuerystring

                OracleDataAdapter loDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // :Firmnumber appears three times in the text, and only one parameter is added.
                // Binding by name lets that single parameter fill all three places, whereas
                // positional binding would expect three.
                loDataadapter.SelectCommand.BindByName = true;
                loDataadapter.SelectCommand.Parameters.Add("Firmnumber", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
                // The adapter is stored on loLdcommon so that the finally block can dispose it.
                loLdcommon.moDataadapter = loDataadapter;
                loLdcommon.moDataadapter.Fill(ldt);
                // Gives the result a fixed table name.
                ldt.TableName = "ldt";

                #region CloseDataBase..
                // The connection is closed here, and the finally block then disposes it anyway.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // The return sits inside the try, so the finally block runs before the caller
                // receives the table.
                lcSql = null;/*回收記憶體*/
                return ldt;
                #endregion CloseDataBase...
            }
            catch (Exception loE)
            {
                int lnLine = 0;
                // Takes the first "line N" in the stack trace, which appears only when line
                // information is available; otherwise lnLine stays 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(loE.StackTrace, "line (\\d+)"))
                {
                    // Checks the position of that match in the trace text, then parses the
                    // captured digits.
                    if (Microsoft.VisualBasic.Conversion.Val(System.Text.RegularExpressions.Regex.Match(loE.StackTrace, "line (\\d+)").Index) > 0)
                    {
                        lnLine = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(loE.StackTrace, "line (\\d+)").Groups[1].Value);
                    }
                }

                // The message combines the exception text, the method name and the recovered line
                // number.
                loLdcommon.gcErrormessage = "xActionError:" + loE.Message + Environment.NewLine + " Occur happened in " + MethodBase.GetCurrentMethod().Name + " at line " + lnLine.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // The log entry receives the user id and login address joined into one string,
                // plus the query text built so far.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loE.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // This runs after every return and after the catch, so loLdcommon ends up with no
                // adapter and no connection. The caller must assign and open a new gcConn before
                // calling again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
