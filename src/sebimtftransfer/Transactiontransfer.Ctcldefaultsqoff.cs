/*
 * Runs one Oracle query that summarises client-type default settings for a funded-stock date and
 * one settlement, and returns the rows as a DataTable named "ctcldefaultsqoff", or null on any
 * failure with the reason in loLdcommon.gcErrormessage. The connection is checked first, then the
 * process bitness. Next come optional ho_code and code-column filters built from the session
 * fields of loLdcommon, each adding its bind parameters to one shared list. That list is bound by
 * name to the query once the SQL text is complete. On every exit the finally block disposes the
 * adapter and the connection and sets both fields on loLdcommon to null.
 */
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BllDisposable
    {
        /// <summary>
        /// tdFundedstockdate is used only by the first branch of the union. The exchange, book type
        /// and settlement arguments are used only by the second branch, and gcFirmnumber by both.
        /// </summary>
        public DataTable Ctcldefaultsqoff(ldclasslibrary loLdcommon, string tcExchangecode, string tcBooktypecode, int tnSettlement, string tcT1Booktypecode, int tnT1Settlement, DateTime tdFundedstockdate)
        {
            string lcSqlstring = string.Empty;
            DataTable loDatatable = new DataTable();
            List<OracleParameter> loParameters = new List<OracleParameter>();
            try
            {
                // The early return still passes through the finally block, so gcConn is disposed
                // and set to null here too.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is closed.";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused with a message, and the open
                // connection is closed before returning.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "System is 64 bit, but this application is running as 32 bit. Change the target cpu to x64/Any CPU in project build properties.";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                #region Build paramter
                string lcFamilycriteria = string.Empty;
                string lcDealerscriteria = string.Empty;
                // Filters apply only to branch ids that start with "H" other than "H0000". Every
                // other id leaves both criteria empty, so nothing is restricted by ho_code or
                // code. An empty gcBranchid makes Substring throw, which ends in the catch and
                // returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H0000")
                    {
                        // With gnSubho set, the ho codes come either from the gaSubbranchho array
                        // or from a subquery. Otherwise a subquery keyed by gcBranchcode is used.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // The array is inlined as bind variables only when it has at most 75
                            // entries or the login is individual. Larger arrays switch to the
                            // subquery on firm number and user id.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // In Oracle '' is NULL, so it matches no row. It lets every bound
                                // code start with a comma; codes A and B give roughly " and
                                // ho_code in ('' ,:pHocode0 ,:pHocode1 )". An empty array leaves
                                // "in ('' )", which matches nothing.
                                lcFamilycriteria = " and ho_code in (''";
                                for (int i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcFamilycriteria = lcFamilycriteria + ",:pHocode" + i + " ";
                                    loParameters.Add(new OracleParameter("pHocode" + i, loLdcommon.gaSubbranchho[i]));
                                    // The list stops before the first blank entry, and the closing
                                    // parenthesis is added there. For {"A","B"," ","C"} only
                                    // pHocode0 and pHocode1 are bound, and "C" is never reached.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcFamilycriteria += " " + "" + " ";
                                        }
                                        else
                                        {
                                            lcFamilycriteria += " )";
                                            break;
                                        }
                                    }
                                }
                                // This closes the list when the loop ran to the end without
                                // meeting a blank.
                                if (!lcFamilycriteria.EndsWith(")")) lcFamilycriteria += " )";
                                // gnRelationshipfilter switches the criteria on but has no column
                                // of its own. When it is the only flag set, the codes fall through
                                // to dealer_code.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    int i = 0;
                                    // The OR chain starts from 1=2, so it is false until a code
                                    // matches. An empty gaSubbranchcode gives " and (1=2 )", which
                                    // removes every row.
                                    lcDealerscriteria = " and (1=2 ";
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        // Only the first set flag picks the column, in this order:
                                        // family, subfamily, dealer, current dealer, team leader,
                                        // introducer. Every code in the array is then ORed as a
                                        // match on that one column.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcDealerscriteria = lcDealerscriteria + " or family_code = :pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcDealerscriteria = lcDealerscriteria + " or subbroker_code = :pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcDealerscriteria = lcDealerscriteria + " or dealer_code = :pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcDealerscriteria = lcDealerscriteria + " or cur_dealer_code = :pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcDealerscriteria = lcDealerscriteria + " or teamleader_code = :pSubbranchcode" + i + " ";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcDealerscriteria = lcDealerscriteria + " or introducer_code = :pSubbranchcode" + i + " ";
                                        }
                                        else
                                        {
                                            lcDealerscriteria = lcDealerscriteria + " or dealer_code = :pSubbranchcode" + i + " ";
                                        }
                                        // The parameter name carries the same index as its
                                        // placeholder, and BindByName later pairs them.
                                        loParameters.Add(new OracleParameter("pSubbranchcode" + i, loLdcommon.gaSubbranchcode[i]));
                                        // Same blank-stop rule as the ho list. The break path adds
                                        // only a space because one closing parenthesis is appended
                                        // after the loop for both exits.
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                lcDealerscriteria += " " + "" + " ";
                                            }
                                            else
                                            {
                                                lcDealerscriteria += " ";
                                                break;
                                            }
                                        }
                                    }
                                    lcDealerscriteria += ")";
                                }
                            }
                            else
                            {
                                // Subquery form of the ho filter: ho codes of branches whose
                                // subbranch rows match the upper-cased firm number as login name
                                // and the upper-cased user id.
                                lcFamilycriteria = " and ho_code in (select b.ho_code" +
                                                        " from isys_branch b, isys_subbranch s" +
                                                        " where b.branch_code = s.branch_code";
                                lcFamilycriteria = lcFamilycriteria + " and s.login_name = upper(:pLoginname)" +
                                                        " and s.user_id = upper(:pUserid) ";
                                lcFamilycriteria += ") ";
                                loParameters.Add(new OracleParameter("pLoginname", loLdcommon.gcFirmnumber));
                                loParameters.Add(new OracleParameter("pUserid", loLdcommon.gcUserid));
                            }
                        }
                        else
                        {
                            // Without gnSubho, ho codes are taken from subbranches whose
                            // login_name equals gcBranchcode.
                            lcFamilycriteria = " and ho_code in (select b.ho_code" +
                                                        " from isys_branch b, isys_subbranch s" +
                                                        " where b.branch_code = s.branch_code" +
                                                        " and s.login_name = :pBranchcode ) ";
                            loParameters.Add(new OracleParameter("pBranchcode", loLdcommon.gcBranchcode));
                        }
                    }
                }
                #endregion

                #region SQL String
                lcSqlstring = string.Empty;
                // The outer select wraps a union so that one ORDER BY can sort both branches
                // together.
                lcSqlstring += " select * from ( ";
                // DONEACTIONFLAG rules: allown 0 gives 'undone soon'. Allown 1 with action 0 and
                // grace 0 or null, or with action and grace both null, also gives 'undone soon'.
                // Allown 1, action 0 and grace above 0 gives 'grace period'. Everything else, a
                // null allown included, gives 'undone future'. For example allown=1, action=0,
                // grace=3 is 'grace period', and allown=1, action=1 is 'undone future'.
                lcSqlstring += " SELECT CT_DEFAULTS_ALLOWN,CASE WHEN CT_DEFAULTS_ALLOWN = 0 THEN 'undone soon'  ";
                lcSqlstring += " WHEN (CT_DEFAULTS_ALLOWN = 1 AND CT_DEFAULTS_ACTION = 0 AND CT_GRACE_DAYS = 0) ";
                lcSqlstring += " OR (CT_DEFAULTS_ALLOWN = 1 AND CT_DEFAULTS_ACTION = 0 AND CT_GRACE_DAYS IS NULL) ";
                lcSqlstring += " OR (CT_DEFAULTS_ALLOWN = 1 AND CT_DEFAULTS_ACTION IS NULL AND CT_GRACE_DAYS IS NULL) ";
                lcSqlstring += " THEN 'undone soon' WHEN CT_DEFAULTS_ALLOWN = 1 AND CT_DEFAULTS_ACTION = 0 AND CT_GRACE_DAYS > 0 ";
                // First-branch rows report FN_ISIN in the shortw column with a pool count of 0.
                lcSqlstring += " THEN 'grace period' ELSE 'undone future' END DONEACTIONFLAG, FN_ISIN SHORTW, 0 POOLS ";
                lcSqlstring += " FROM MIS_RMS_BEF_TRDLIMIT_ISIN_DATA A WHERE FIRM_NO = :gcFirmnumber ";
                lcSqlstring += " AND TRUNC(A.FN_VALUE_DATE) = :tdFundedstockdate ";
                // Concatenating onto ' ' turns a NULL PARAM_UPDATE into ' ', which fails the LIKE.
                // Blocked and old-settlement client names are excluded.
                lcSqlstring += " AND ' '||UPPER(TO_CHAR(PARAM_UPDATE)) LIKE '%MORETHANONETNG%' and CLIENT_NAME not like '#BLOCKED#%'" +
                    " and CLIENT_NAME not like '%OLD SETTLEMENT%'";
                lcSqlstring += " union all ";
                // The same CASE is repeated in the GROUP BY below. Oracle requires a
                // non-aggregated select expression to match a grouped one, so the two copies must
                // be changed together.
                lcSqlstring += "        select ct_defaults_allown,  ";
                lcSqlstring += "        case   ";
                lcSqlstring += "        when ct_defaults_allown = 0 then 'undone soon'   ";
                lcSqlstring += "        when (ct_defaults_allown = 1 and ct_defaults_action = 0 and ct_grace_days = 0)  ";
                lcSqlstring += "        or (ct_defaults_allown = 1 and ct_defaults_action = 0 and ct_grace_days is null) ";
                lcSqlstring += "        or (ct_defaults_allown = 1 and ct_defaults_action is null and ct_grace_days is null)   ";
                lcSqlstring += "        then 'undone soon'   ";
                lcSqlstring += "        when ct_defaults_allown = 1 and ct_defaults_action = 0 and ct_grace_days > 0   ";
                lcSqlstring += "        then 'grace period'     ";
                lcSqlstring += "        else 'undone future'   ";
                lcSqlstring += "        end doneactionflag,   ";
                // pools is the number of joined client rows in each flag and shortw group.
                lcSqlstring += "        shortw,count(*) pools  ";
                lcSqlstring += " from   ";
                // The inner select joins eight tables with comma joins. client_types_mst is
                // outer-joined through (+), so clients whose cl_type has no match still count,
                // with null flags that map to 'undone future'.
                lcSqlstring += " (select c.exchange_code, c.book_type_code, c.settlement_no, c.t1bt_code, c.t1settlement_no,   ";
                lcSqlstring += " e.demat_allow, ';' || b.ct_code || ';' ct_codes,  b.ct_code, e.ct_code ct_tcode,  ";
                lcSqlstring += "  b.ct_grace_days, b.ct_grace_days_mf, b.ct_defaults_allown, b.ct_penalty_allow, b.ct_defaults_action, e.shortw   ";
                lcSqlstring += " from exchange_mst a, book_type_mst c, sett_type_mst d, client_ctcl_cp e, client_broker_accounts f, client_master g, stk_exchange h, client_types_mst b  ";
                lcSqlstring += " where a.exchange_code = c.exchange_code    ";
                lcSqlstring += " and a.segment_ind = nvl(e.segment_ind, 'Y')  AND nvl(a.chk_exchange_ind, 'N') <> 'Y'   ";
                lcSqlstring += " and e.generate_ind = 'N'    ";
                lcSqlstring += " and g.firm_no = :gcFirmnumber ";
                lcSqlstring += " and c.exchange_code = :tcExchangecode   ";
                lcSqlstring += " and c.book_type_code = :tcBooktypecode   ";
                lcSqlstring += " and c.settlement_no = :tnSettlement ";
                // tcExchangecode and gcFirmnumber appear more than once in the text. Under
                // BindByName a single parameter of each name serves every occurrence.
                lcSqlstring += " and d.exchange_code = :tcExchangecode ";
                lcSqlstring += " and c.t1bt_code = :tcT1Booktypecode ";
                lcSqlstring += " and c.t1settlement_no = :tnT1Settlement ";
                // The filters are spliced inside the inner WHERE, so they limit only the second
                // branch. Each criteria string starts with " and", so an empty one leaves the
                // clause valid.
                lcSqlstring = lcSqlstring + " " + lcFamilycriteria + " " + lcDealerscriteria;
                lcSqlstring += " and c.exchange_code = d.exchange_code    ";
                lcSqlstring += " and c.book_type_code = d.book_type_code    ";
                lcSqlstring += " and c.settlement_no = d.settlement_no   ";
                lcSqlstring += " and c.exchange_code = h.exchange_code   ";
                lcSqlstring += " and c.book_type_code = h.stk_exc_book_type ";
                lcSqlstring += " and e.client_code = f.client_code";
                lcSqlstring += " and e.exchange_ctcl_mtf = f.exchange_ctcl_mtf";
                lcSqlstring += " and f.client_code = g.client_code";
                lcSqlstring += "  and g.cl_type = b.ct_code(+)  ";
                lcSqlstring += "  and d.t30isalive = 'Y'  ";
                lcSqlstring += "   ) group by ct_defaults_allown,   ";
                lcSqlstring += "   case   ";
                lcSqlstring += "   when ct_defaults_allown = 0 then 'undone soon'   ";
                lcSqlstring += "   when (ct_defaults_allown = 1 and ct_defaults_action = 0 and ct_grace_days = 0)  ";
                lcSqlstring += "   or (ct_defaults_allown = 1 and ct_defaults_action = 0 and ct_grace_days is null) ";
                lcSqlstring += "   or (ct_defaults_allown = 1 and ct_defaults_action is null and ct_grace_days is null)   ";
                lcSqlstring += "   then 'undone soon'   ";
                lcSqlstring += "   when ct_defaults_allown = 1 and ct_defaults_action = 0 and ct_grace_days > 0   ";
                lcSqlstring += "   then 'grace period'     ";
                lcSqlstring += "   else 'undone future'   ";
                lcSqlstring += "   end    ";
                lcSqlstring += " , shortw ";
                // Grouped counts are at least 1, so every first-branch row, with a pool count of
                // 0, sorts after all counted groups.
                lcSqlstring += " ) order by pools  desc ";
                #endregion

                // These parameters come after the filter parameters in the list. The order does
                // not matter because binding is by name.
                loParameters.Add(new OracleParameter("gcFirmnumber", loLdcommon.gcFirmnumber));
                // The value is typed as Date with its time part removed, to match
                // TRUNC(FN_VALUE_DATE).
                loParameters.Add(new OracleParameter("tdFundedstockdate", OracleDbType.Date) { Value = tdFundedstockdate.Date });
                loParameters.Add(new OracleParameter("tcExchangecode", tcExchangecode));
                loParameters.Add(new OracleParameter("tcBooktypecode", tcBooktypecode));
                loParameters.Add(new OracleParameter("tnSettlement", tnSettlement));
                loParameters.Add(new OracleParameter("tcT1Booktypecode", tcT1Booktypecode));
                loParameters.Add(new OracleParameter("tnT1Settlement", tnT1Settlement));

                OracleDataAdapter loDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                // ODP.NET binds by position by default. The list order here does not follow the
                // placeholder order, and placeholders repeat, so name binding is required.
                loDataadapter.SelectCommand.BindByName = true;
                loDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
                // The adapter is kept on loLdcommon and is disposed and cleared in the finally
                // block.
                loLdcommon.moDataadapter = loDataadapter;
                loLdcommon.moDataadapter.Fill(loDatatable);
                loDatatable.TableName = "ctcldefaultsqoff";
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // On the failure path lcSqlstring still holds the query text, which is then passed
                // to the error log.
                lcSqlstring = null;
                return loDatatable;
            }
            catch (Exception lopixp_Err)
            {
                int LiLineno = 0;
                if (Regex.IsMatch(lopixp_Err.StackTrace, "Ldcommon.cs"))
                {
                    if (System.Convert.ToDouble(Regex.Match(lopixp_Err.StackTrace, "Ldcommon.cs").Index) > 0)
                    {
                        // The digits that start 6 characters into the file name are read as the
                        // line number; without such digits it stays 0.
                        Int32.TryParse(Regex.Match(lopixp_Err.StackTrace.Substring(lopixp_Err.StackTrace.IndexOf("Ldcommon.cs", 0) + 6), "^\\d+").Value, out LiLineno);
                    }
                }
                // The message reads "Error Message : <text>", then a new line, then "Procedure
                // Name----Ctcldefaultsqoff && Error Line No : <n>".
                loLdcommon.gcErrormessage = "Error Message : " + lopixp_Err.Message + Environment.NewLine + "Procedure Name----" + MethodBase.GetCurrentMethod().Name + " && Error Line No : " + LiLineno.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log gets the user id joined directly to the login IP address, along with the
                // SQL text built so far.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lopixp_Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstring);
                return null;
            }
            finally
            {
                // The finally block runs on every return, the early ones included, so
                // moDataadapter is always null afterwards.
                loLdcommon.moDataadapter?.Dispose(); loLdcommon.moDataadapter = null;
                // gcConn is disposed and set to null, so the caller must assign a new connection
                // before the next database call.
                loLdcommon.gcConn?.Dispose(); loLdcommon.gcConn = null;
            }
        }
    }
}
