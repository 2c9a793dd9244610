/*
 * Builds one long Oracle SELECT by string concatenation, fills its rows into a DataTable named
 * "shortage", and returns null on any failure, leaving the reason in loLdcommon.gcErrormessage. It
 * first checks that the shared connection is open, checks the process bitness, and checks the firm
 * number, which later becomes part of table and view names. A branch predicate is derived from the
 * login's branch id and sub-branch list and applied to the UNION ALL arms. The arms read
 * client_details, the firm's contract, agreement and client/scrip level views, and
 * mtf_agreement_backup, and several integer flags decide which arms and column formulas are
 * emitted. The connection and data adapter live on the shared ldclasslibrary object and are
 * disposed and cleared on every exit, so each call needs a freshly assigned open connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using riskdetails;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace Mtfshortfall
{
    public partial class mtfshort:BLL.BllDisposable
    {
        /// <summary>   
        /// This Function will be used to get the Sebi Mtf Ctrl Break up Stocks. </summary> 
        /// <returns>   
        /// Returns the Datatable .             
        /// </returns> 

        public DataTable Sebimtfctrlbreakup(int tnClearbalance, DateTime tdVardate, DateTime tdTodaydate, DateTime tdFinancedate, DateTime tdMarketdate, ldclasslibrary loLdcommon, int tnSebimtfProductcode, int tnClearstocks, double tnManualvalfactor, int tnFundedstockatcost, int tnIncludePoastock, int tnIgnoreelm
            , int tnPledgeenabled, int tnMtfvalfactor, int tnCollatscripvalfactor, double tnAdditionalpercentage, int tnUseAgreementnumber, int tnFundedstockatglobalvalue, int tnVaratlower, int tnIgnoreMtm, int tnMaximumMasterlimit,int tnNewCircular,int tnGrossPayin,int tnMultiexchange)
        {
            // Declared outside the try so that the catch block can pass it to the error log. It
            // holds the inner contract/agreement subquery once that subquery has been built, and
            // it stays null if the failure happens earlier.
            string lcSql = null;
            try
            {

                // Nothing is queried on a connection that is not open: the caller gets null and
                // this message. The finally block still disposes gcConn and sets it to null, even
                // on this early return.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not opened";
                    return null;
                }

                // On a 64-bit operating system the method continues only inside a 64-bit process;
                // a 32-bit process there stops at this point with the connection closed. On a
                // 32-bit operating system neither test blocks the run.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Please run the code in 32 bit platform.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // The firm number is pasted unquoted into table and view names (contract_,
                // d_agreement_, v_client_level_, v_scrip_level_) and into string literals. The
                // pattern anchors both ends with \A and \z, so the whole value may contain only
                // letters, digits, underscore, $ and #, and an empty string passes. A null firm
                // number skips this test entirely.
                if (loLdcommon.gcFirmnumber != null && !System.Text.RegularExpressions.Regex.IsMatch(loLdcommon.gcFirmnumber, @"\A[\w$#]*\z"))
                {
                    loLdcommon.gcErrormessage = "Invalid firm number.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // The single target of the one Fill call at the end. It is named "shortage" only
                // after the fill succeeds; on failure the method returns null instead of this
                // table.
                DataTable ldt_Debitbalancetab = new DataTable();
                string lcQry = string.Empty;
                if (tnClearbalance == 1)
                {
                    lcQry = "delete from Client_details where Backoffice_code like 'CC%' and Trade_date  = to_date('" + tdTodaydate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')";
                }

                // lcBranch is the WHERE predicate shared by the query's arms and is spliced in
                // right after WHERE. The default " 1=1" keeps the text "WHERE  1=1 and ..." valid
                // SQL when no branch restriction is built.
                string lcBranch = " 1=1";
                string lcGrouped = string.Empty;
                string lcDealercash = string.Empty;
                string lcFiltercash = string.Empty;
                string lcIntroducercash = string.Empty;

                // gcBranchid must be non-empty, because Substring throws on an empty string and
                // the error lands in the catch. Ids not starting with C, and C99, leave lcBranch
                // as the always-true " 1=1" and every other filter empty.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "C")
                {
                    if (loLdcommon.gcBranchid != "C99")
                    {
                        // gnSubho equal to 1 restricts the query to a set of sub-branches taken
                        // from gaSubbranchho or from GRPFIRM_VMV. Any other value restricts it to
                        // the single branch in gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 1;

                            // Up to 75 sub-branch codes, or any number for an individual login,
                            // are written out as a literal IN list. Longer lists for other logins
                            // are resolved inside the database by a subquery on GRPFIRM_VMV keyed
                            // by firm and user, so the statement text does not grow with the list.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranch = " b.Branch_cd In (";
                                lcDealercash = " b.Branch_cd In (";
                                lcGrouped = " b.Branch_cd In (";
                                lcIntroducercash = " b.Branch_cd In (";

                                i = 0;
                                // Each code is wrapped in quotes with any embedded apostrophe
                                // doubled, then followed by a comma. The look-ahead below can end
                                // the loop early, so the list covers the codes up to the first
                                // blank entry that follows a code.
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcBranch = lcBranch + "'" + loLdcommon.gaSubbranchho[i].Replace("'", "''") + "'" + ",";
                                    lcDealercash = lcDealercash + "'" + loLdcommon.gaSubbranchho[i].Replace("'", "''") + "'" + ",";
                                    lcGrouped = lcGrouped + "'" + loLdcommon.gaSubbranchho[i].Replace("'", "''") + "'" + ",";
                                    lcIntroducercash = lcIntroducercash + "'" + loLdcommon.gaSubbranchho[i].Replace("'", "''") + "'" + ",";

                                    // Only the next element is examined. A blank next entry stops
                                    // the loop, so codes placed after it are never added. The
                                    // first entry is always added, even when it is blank.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcDealercash = lcDealercash + "=";
                                            lcGrouped = lcGrouped + "=";
                                            lcIntroducercash = lcIntroducercash + "=";
                                        }
                                        else
                                        {
                                            lcDealercash = lcDealercash + "''";
                                            lcGrouped = lcGrouped + "''";
                                            lcIntroducercash = lcIntroducercash + "''";
                                            break;
                                        }
                                    }
                                }
                                // The closing '' takes up the trailing comma so the list is valid
                                // SQL. For {"B1","B2",""} the result is " b.Branch_cd In
                                // ('B1','B2','')". Oracle treats '' as NULL, which matches no row,
                                // so an empty gaSubbranchho array gives a predicate that selects
                                // nothing.
                                lcBranch = lcBranch + "'')";

                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    i = 0;
                                    lcFiltercash = lcFiltercash + " b.Branch_cd In (";

                                    i = 0;
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcFiltercash = lcFiltercash + "'" + loLdcommon.gaSubbranchcode[i].Replace("'", "''") + "'" + ",";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcFiltercash = lcFiltercash + "'" + loLdcommon.gaSubbranchcode[i].Replace("'", "''") + "'" + ",";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcFiltercash = lcFiltercash + "'" + loLdcommon.gaSubbranchcode[i].Replace("'", "''") + "'" + ",";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcFiltercash = lcFiltercash + "'" + loLdcommon.gaSubbranchcode[i].Replace("'", "''") + "'" + ",";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcFiltercash = lcFiltercash + "'" + loLdcommon.gaSubbranchcode[i].Replace("'", "''") + "'" + ",";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcFiltercash = lcFiltercash + "'" + loLdcommon.gaSubbranchcode[i].Replace("'", "''") + "'" + ",";
                                        }
                                        else
                                        {
                                            lcFiltercash = lcFiltercash + "'" + loLdcommon.gaSubbranchcode[i].Replace("'", "''") + "'" + ",";
                                        }

                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                lcFiltercash = lcFiltercash + "=";
                                            }
                                            else
                                            {
                                                lcFiltercash = lcFiltercash + "''";
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                #region
                                // The subquery form replaces a long literal list. The firm number
                                // and user id are embedded as quoted literals with apostrophes
                                // doubled. A null firm number or null user id makes Replace throw
                                // here, which ends in the catch block with a null result.
                                lcBranch = " b.Branch_cd In (Select distinct Branch_code from GRPFIRM_VMV";
                                lcBranch = lcBranch + " Where Firm_name= '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' and Userid = '" + loLdcommon.gcUserid.Replace("'", "''") + "'";
                                lcBranch = lcBranch + ")";

                                lcDealercash = " b.Branch_cd In ( Select distinct Branch_code from GRPFIRM_VMV";
                                lcDealercash = lcDealercash + " Where Firm_name= '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' and Userid = '" + loLdcommon.gcUserid.Replace("'", "''") + "'";
                                lcDealercash = lcDealercash + ")";

                                lcGrouped = " b.Branch_cd In ( Select distinct Branch_code from GRPFIRM_VMV";
                                lcGrouped = lcGrouped + " Where Firm_name= '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' and Userid = '" + loLdcommon.gcUserid.Replace("'", "''") + "'";
                                lcGrouped = lcGrouped + ")";

                                lcIntroducercash = " b.Branch_cd In ( Select distinct Branch_code from GRPFIRM_VMV";
                                lcIntroducercash = lcIntroducercash + " Where Firm_name= '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' and Userid = '" + loLdcommon.gcUserid.Replace("'", "''") + "'";
                                lcIntroducercash = lcIntroducercash + ")";
                                #endregion
                            }
                        }
                        else
                        {
                            // Single-branch restriction: lcBranch becomes an IN list holding only
                            // gcBranchcode, quoted in the same way as the sub-branch codes.
                            lcBranch = " b.Branch_cd In ('" + loLdcommon.gcBranchcode.Replace("'", "''") + "')";
                            lcDealercash = " and b.Branch_cd In ('" + loLdcommon.gcBranchcode.Replace("'", "''") + "')";
                            lcGrouped = " and b.Branch_cd In ('" + loLdcommon.gcBranchcode.Replace("'", "''") + "')";
                            lcIntroducercash = " and b.Branch_cd In ('" + loLdcommon.gcBranchcode.Replace("'", "''") + "')";
                        }
                    }
                }

                lcSql = string.Empty;
                  // Inner subquery: the distinct party code, buy/sell flag and sauda date of each
                  // contract_<firm> row whose original order number matches the transaction number
                  // of a d_agreement_<firm> row with a non-zero agreement number.
                  lcSql = lcSql + " Select distinct a.party_code,";
                  lcSql = lcSql + " c.sell_buy,";
                  lcSql = lcSql + " a.sauda_date";
                  lcSql = lcSql + " from contract_" + loLdcommon.gcFirmnumber + " c";
                  lcSql = lcSql + " inner join d_agreement_" + loLdcommon.gcFirmnumber + " A On (A.TRANS_NO  = C.ORG_ORDER_NO)";
                  // Only agreement rows with a non-zero agreement number take part. The first arm
                  // below joins on this subquery, so that arm returns only parties that have such
                  // contracts.
                  lcSql = lcSql + " WHERE A.agreement_number <>0";
                 
                  string lcSql1 = string.Empty;
                // First UNION ALL arm: client_details rows for parties found by the contract
                // subquery, within the branch predicate. The product code, firm code, today's date
                // and the flag values are written as constants from the arguments rather than read
                // from the table.
                lcSql1 = lcSql1 + " select " + tnSebimtfProductcode + " as product_code, ";
                lcSql1 = lcSql1 + " '" + loLdcommon.gcFirmnumber + "' as Firm_code, ";
                lcSql1 = lcSql1 + " b.family, ";
                lcSql1 = lcSql1 + " b.subfamily, ";
                lcSql1 = lcSql1 + " b.mapin_id, ";
                lcSql1 = lcSql1 + " b.dealer, ";
                lcSql1 = lcSql1 + " b.teamleader, ";
                lcSql1 = lcSql1 + " b.introducer, ";
                lcSql1 = lcSql1 + " b.relationshipmgr, ";
                // Trade_DATE is emitted as a yyyy-MM-dd string literal, not as an Oracle date
                // value.
                lcSql1 = lcSql1 + " '" + tdTodaydate.ToString("yyyy-MM-dd") + "' as Trade_DATE, ";
                // tnGrossPayin is carried only by this arm. The later client_details arms emit '0'
                // for egrosspayin, and the first arm is also the only one with new_MTF_circular.
                lcSql1 = lcSql1 + " '" + tnGrossPayin + "' as egrosspayin,";
                lcSql1 = lcSql1 + " b.scripwisecollval, ";
                lcSql1 = lcSql1 + " '" + tnNewCircular + "' as new_MTF_circular, ";
                lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                lcSql1 = lcSql1 + " from client_details B ";
                lcSql1 = lcSql1 + " inner join ";
                lcSql1 = lcSql1 + " ( " + lcSql + "";
                lcSql1 = lcSql1 + " ) C ";
                lcSql1 = lcSql1 + " ON (B.PARTY_CODE=C.PARTY_CODE) ";
                // lcBranch still refers to alias b at this point, which is client_details. Oracle
                // aliases are not case-sensitive, so B and b name the same table.
                lcSql1 = lcSql1 + " WHERE " + lcBranch + "";
                // Only settlement numbers that begin with MTF are read. Every arm built on
                // client_details repeats this test, together with the product-code test.
                lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                if (tdFinancedate != null)
                {
                    lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                }
                // sauda_date is compared with a plain yyyy-MM-dd string without To_Date, while
                // trade_date is bounded through To_Date. Rows are kept from tdMarketdate onward.
                lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                // The product code appears as a bare number in the select list but as a quoted
                // literal in this filter.
                lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";

                // These two subqueries list the parties present in the firm's client-level and
                // scrip-level views. The next two arms exclude those parties with NOT IN, matching
                // on party code alone.
                string lcClsel1 = string.Empty;
                lcClsel1 = lcClsel1 + " select party_code from v_client_level_" + loLdcommon.gcFirmnumber + " ";

                string lcScripsel1 = string.Empty;
                lcScripsel1 = lcScripsel1 + " select party_code from v_scrip_level_" + loLdcommon.gcFirmnumber + " ";


                // Second arm: the same filters as the first, but over all client_details rows
                // instead of only agreement parties, and only for parties absent from the
                // client-level view. UNION ALL keeps duplicates, so a party matched by both arms
                // appears twice.
                lcSql1 = lcSql1 + " Union All";
                lcSql1 = lcSql1 + " select " + tnSebimtfProductcode + " as product_code, ";
                lcSql1 = lcSql1 + " '" + loLdcommon.gcFirmnumber + "' as Firm_code, ";
                lcSql1 = lcSql1 + " b.family, ";
                lcSql1 = lcSql1 + " b.subfamily, ";
                lcSql1 = lcSql1 + " b.mapin_id, ";
                lcSql1 = lcSql1 + " b.dealer, ";
                lcSql1 = lcSql1 + " b.teamleader, ";
                lcSql1 = lcSql1 + " b.introducer, ";
                lcSql1 = lcSql1 + " b.relationshipmgr, ";
                lcSql1 = lcSql1 + " '" + tdTodaydate.ToString("yyyy-MM-dd") + "' as Trade_DATE, ";
                lcSql1 = lcSql1 + " '0' as egrosspayin,";
                lcSql1 = lcSql1 + " b.scripwisecollval, ";
                lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                lcSql1 = lcSql1 + " from client_details B";
                lcSql1 = lcSql1 + " where ";
                lcSql1 = lcSql1 + " " +lcBranch + "";
                lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                if (tdFinancedate != null)
                {
                    lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                }
                lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                // By standard SQL rules, if the client-level view returns any NULL party_code, NOT
                // IN is never true and this arm yields no rows.
                lcSql1 = lcSql1 + " and b.party_code not in (" + lcClsel1 + ") ";

               

                // Third arm: parties absent from the scrip-level view. Unlike the first two arms
                // it has no upper trade-date bound, so rows traded after tdFinancedate are also
                // included.
                lcSql1 = lcSql1 + " Union all ";
                lcSql1 = lcSql1 + " select " + tnSebimtfProductcode + " as product_code, ";
                lcSql1 = lcSql1 + " '" + loLdcommon.gcFirmnumber + "' as Firm_code, ";
                lcSql1 = lcSql1 + " b.family, ";
                lcSql1 = lcSql1 + " b.subfamily, ";
                lcSql1 = lcSql1 + " b.mapin_id, ";
                lcSql1 = lcSql1 + " b.dealer, ";
                lcSql1 = lcSql1 + " b.teamleader, ";
                lcSql1 = lcSql1 + " b.introducer, ";
                lcSql1 = lcSql1 + " b.relationshipmgr, ";
                lcSql1 = lcSql1 + " '" + tdTodaydate.ToString("yyyy-MM-dd") + "' as Trade_DATE, ";
                lcSql1 = lcSql1 + " '0' as egrosspayin,";
                lcSql1 = lcSql1 + " b.scripwisecollval, ";
                lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                lcSql1 = lcSql1 + " from client_details B";
                lcSql1 = lcSql1 + " where ";
                lcSql1 = lcSql1 + " " + lcBranch + "";
                lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                
                lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                lcSql1 = lcSql1 + " And b.party_code Not In ( " + lcScripsel1 + ")";

               
                // tnCollatscripvalfactor decides how the consolidated 'CC000' arm is computed.
                // With 0, margin_req is the plain signed sum of balance plus charges minus credits
                // over all rows, and the two collateral columns are 0. Otherwise only positive row
                // totals are summed and the pledged-collateral columns are filled. Example with
                // two rows totalling 100 and −40: the 0 branch gives 60, the other gives 100.
                if (tnCollatscripvalfactor == 0)
                {
                    lcSql1 = lcSql1 + " Union ALL";
                    lcSql1 = lcSql1 + " select " + tnSebimtfProductcode + " as product_code, ";
                    // The party code is the fixed value 'CC000', so the amounts summed in this arm
                    // are reported under that one code rather than per party.
                    lcSql1 = lcSql1 + " 'CC000' as party_code, ";
                    lcSql1 = lcSql1 + " '" + loLdcommon.gcFirmnumber + "' as Firm_code, ";
                    lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                    // nvl(x,0) turns each null component into 0, so a single null charge does not
                    // make the whole total null. Ason_bal itself is reported as 0 in this arm.
                    lcSql1 = lcSql1 + " sum(0+nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+nvl(b.turnover_tax,0)+nvl(b.Demat_charges,0)+nvl(b.service_chrg,0)+nvl(b.debit_interest,0)"
                                                + "+nvl(b.DP_charges,0)+nvl(b.other_chrg,0)+nvl(b.Auc_chrg,0)-nvl(b.credit_chrg,0)-nvl(b.Ctt,0)-nvl(b.Brok_amt,0)-nvl(b.Tax,0)-nvl(b.Obli_norms,0)-nvl(b.Stamp,0)) as margin_req, ";
                    lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                    lcSql1 = lcSql1 + " 0 as Varmargin, ";
                    lcSql1 = lcSql1 + " 0 as Varpledge, ";
                    lcSql1 = lcSql1 + " 0 as ExposureMargin, ";
                    // With tnFundedstockatcost = 1 the pool adjustment is subtracted before the
                    // positivity test. Example: Ason_bal 500, Amount_added_tothefund 100 and
                    // Pool_adj 200 give 400, against 600 with any other flag value. Rows whose
                    // value is not positive add 0.
                    if (tnFundedstockatcost == 1)
                    {
                        lcSql1 = lcSql1 + " sum(case when (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)-nvl(b.Pool_adj,0))>0 ";
                        lcSql1 = lcSql1 + " then (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)-nvl(b.Pool_adj,0)) else 0 end) as ClientFundedStock, ";
                    }
                    else
                    {
                        lcSql1 = lcSql1 + " sum(case when (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0))>0 ";
                        lcSql1 = lcSql1 + " then (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)) else 0 end) as ClientFundedStock, ";
                    }
                    // Same total as margin_req, but only positive row totals are added, so a
                    // credit on one row never offsets a debit on another row.
                    lcSql1 = lcSql1 + " sum(case when (0+nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+nvl(b.turnover_tax,0)+nvl(b.DEmat_charges,0)+nvl(b.service_chrg,0)+nvl(b.debit_interest,0)"
                                                + "+nvl(b.DP_charges,0)+nvl(b.other_chrg,0)+nvl(b.Auc_chrg,0)-nvl(b.credit_chrg,0)-nvl(b.Ctt,0)-nvl(b.Brok_amt,0)-nvl(b.Tax,0)-nvl(b.Obli_norms,0)-nvl(b.Stamp,0))>0  ";
                    lcSql1 = lcSql1 + " then (0+nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+nvl(b.turnover_tax,0)+nvl(b.DEmat_charges,0)+nvl(b.service_chrg,0)+nvl(b.debit_interest,0)"
                                                + "+nvl(b.DP_charges,0)+nvl(b.other_chrg,0)+nvl(b.Auc_chrg,0)-nvl(b.credit_chrg,0)-nvl(b.Ctt,0)-nvl(b.Brok_amt,0)-nvl(b.Tax,0)-nvl(b.Obli_norms,0)-nvl(b.Stamp,0)) ";
                    lcSql1 = lcSql1 + " else 0 end) as ClientLvlRequiredShrtfll, ";
                    // Balance plus fund additions plus the absolute VaR margin, minus client
                    // collateral, margin cash collateral and portfolio cash collateral, added only
                    // when positive. Example: 1000 + 0 + |−300| − 800 − 200 − 0 = 300.
                    lcSql1 = lcSql1 + " sum(case when (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+abs(nvl(VM.Var_margin,0))-nvl(b.Cli_coll_val,0)-nvl(b.Margincash_coll,0)-nvl(b.port_cash_coll,0))>0 ";
                    lcSql1 = lcSql1 + " then (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+abs(nvl(VM.Var_margin,0))-nvl(b.Cli_coll_val,0)-nvl(b.Margincash_coll,0)-nvl(b.port_cash_coll,0)) else 0 ";
                    lcSql1 = lcSql1 + " end) as MarginShrtfll, ";

                    // Peak MTM amount plus the node peak amount minus peak MTM collateral, added
                    // only when positive. Example: 400 + 100 − 350 adds 150, while 200 + 0 − 350
                    // adds 0.
                    lcSql1 = lcSql1 + " sum(case when (nvl(b.PEAKMTMPNL,0)+nvl(b.node_peakmtmpnl_amt,0)-nvl(b.Peakmtmcollateral,0))>0 ";
                    lcSql1 = lcSql1 + " then (nvl(b.PEAKMTMPNL,0)+nvl(b.node_peakmtmpnl_amt,0)-nvl(b.Peakmtmcollateral,0)) else 0 end)  as ExposureShrtfall, ";

                   
                    // In this branch both collateral-based columns are constant 0. They are
                    // computed only when tnCollatscripvalfactor is non-zero.
                    lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                    lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                }
                else
                {
                    lcSql1 = lcSql1 + " Union ALL";
                    lcSql1 = lcSql1 + " select " + tnSebimtfProductcode + " as product_code, ";
                    lcSql1 = lcSql1 + " 'CC000' as party_code, ";
                    lcSql1 = lcSql1 + " '" + loLdcommon.gcFirmnumber + "' as Firm_code, ";
                    lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                    // Only positive row totals are summed here, which is where this branch's
                    // margin_req differs from the signed sum used when tnCollatscripvalfactor is
                    // 0.
                    lcSql1 = lcSql1 + " sum(case when (0+nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+nvl(b.turnover_tax,0)+nvl(b.DEmat_charges,0)+nvl(b.service_chrg,0)+nvl(b.debit_interest,0)"
                                                + "+nvl(b.DP_charges,0)+nvl(b.other_chrg,0)+nvl(b.Auc_chrg,0)-nvl(b.credit_chrg,0)-nvl(b.Ctt,0)-nvl(b.Brok_amt,0)-nvl(b.Tax,0)-nvl(b.Obli_norms,0)-nvl(b.Stamp,0))>0 ";
                    lcSql1 = lcSql1 + " then (0+nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+nvl(b.turnover_tax,0)+nvl(b.DEmat_charges,0)+nvl(b.service_chrg,0)+nvl(b.debit_interest,0)"
                                                + "+nvl(b.DP_charges,0)+nvl(b.other_chrg,0)+nvl(b.Auc_chrg,0)-nvl(b.credit_chrg,0)-nvl(b.Ctt,0)-nvl(b.Brok_amt,0)-nvl(b.Tax,0)-nvl(b.Obli_norms,0)-nvl(b.Stamp,0)) else 0 end) as margin_req, ";
                    lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                    lcSql1 = lcSql1 + " 0 as Varmargin, ";
                    lcSql1 = lcSql1 + " 0 as Varpledge, ";
                    lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                    // The same ClientFundedStock choice as in the other branch: subtract Pool_adj
                    // only when tnFundedstockatcost is 1.
                    if (tnFundedstockatcost == 1)
                    {
                        lcSql1 = lcSql1 + " sum(case when (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)-nvl(b.Pool_adj,0))>0 ";
                        lcSql1 = lcSql1 + " then (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)-nvl(b.Pool_adj,0)) else 0 end) as ClientFundedStock, ";
                    }
                    else
                    {
                        lcSql1 = lcSql1 + " sum(case when (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0))>0 ";
                        lcSql1 = lcSql1 + " then (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)) else 0 end) as ClientFundedStock, ";
                    }
                    lcSql1 = lcSql1 + " sum(case when (0+nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+nvl(b.turnover_tax,0)+nvl(b.DEmat_charges,0)+nvl(b.service_chrg,0)+nvl(b.debit_interest,0)"
                                                + "+nvl(b.DP_charges,0)+nvl(b.other_chrg,0)+nvl(b.Auc_chrg,0)-nvl(b.credit_chrg,0)-nvl(b.Ctt,0)-nvl(b.Brok_amt,0)-nvl(b.Tax,0)-nvl(b.Obli_norms,0)-nvl(b.Stamp,0))>0 ";
                    lcSql1 = lcSql1 + " then (0+nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+nvl(b.turnover_tax,0)+nvl(b.DEmat_charges,0)+nvl(b.service_chrg,0)+nvl(b.debit_interest,0)"
                                                + "+nvl(b.DP_charges,0)+nvl(b.other_chrg,0)+nvl(b.Auc_chrg,0)-nvl(b.credit_chrg,0)-nvl(b.Ctt,0)-nvl(b.Brok_amt,0)-nvl(b.Tax,0)-nvl(b.Obli_norms,0)-nvl(b.Stamp,0)) ";
                    lcSql1 = lcSql1 + " else 0 end) as ClientLvlRequiredShrtfll, ";
                    lcSql1 = lcSql1 + " sum(case when (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+abs(nvl(VM.Var_margin,0))-nvl(b.Cli_coll_val,0)-nvl(b.Margincash_coll,0)-nvl(b.port_cash_coll,0))>0 ";
                    lcSql1 = lcSql1 + " then (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+abs(nvl(VM.Var_margin,0))-nvl(b.Cli_coll_val,0)-nvl(b.Margincash_coll,0)-nvl(b.port_cash_coll,0)) else 0 ";
                    lcSql1 = lcSql1 + " end) as MarginShrtfll, ";

                    lcSql1 = lcSql1 + " sum(case when (nvl(b.PEAKMTMPNL,0)+nvl(b.node_peakmtmpnl_amt,0)-nvl(b.Peakmtmcollateral,0))>0 ";
                    lcSql1 = lcSql1 + " then (nvl(b.PEAKMTMPNL,0)+nvl(b.node_peakmtmpnl_amt,0)-nvl(b.Peakmtmcollateral,0)) else 0 end)  as ExposureShrtfall, ";


                    // Extends the MarginShrtfll expression with the absolute pledged VaR and
                    // subtracts pledged collateral value times tnMtfvalfactor. tnMtfvalfactor is
                    // an int, so 0 drops pledged collateral entirely and 1 counts it in full.
                    lcSql1 = lcSql1 + " sum(case when (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+abs(nvl(VM.Var_margin,0))+abs(nvl(VM.Var_pledged,0))-nvl(VM.Coll_pledged_val*"+ tnMtfvalfactor + ",0)-nvl(b.Cli_coll_val,0)-nvl(b.Margincash_coll,0)-nvl(b.port_cash_coll,0))>0 "; 
                    lcSql1 = lcSql1 + " then (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+abs(nvl(VM.Var_margin,0))+abs(nvl(VM.Var_pledged,0))-nvl(VM.Coll_pledged_val*" + tnMtfvalfactor + ",0)-nvl(b.Cli_coll_val,0)-nvl(b.Margincash_coll,0)-nvl(b.port_cash_coll,0)) else 0 "; 
                    lcSql1 = lcSql1 + " end) as collatescripwisecollval,"; 
                    // On top of collatescripwisecollval, adds tnAdditionalpercentage percent of
                    // the signed sum Var_margin + Var_pledged. Example: a value of 20 with
                    // Var_margin 300 and Var_pledged 100 adds 0.2 × 400 = 80 before the positivity
                    // test.
                    lcSql1 = lcSql1 + " sum(case when (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+abs(nvl(VM.Var_margin,0))+abs(nvl(VM.Var_pledged,0))+((" + tnAdditionalpercentage + "/100)*(nvl(VM.Var_margin,0)+nvl(VM.Var_pledged,0)))-nvl(VM.Coll_pledged_val*" + tnMtfvalfactor + ",0)-nvl(b.Cli_coll_val,0)-nvl(b.Margincash_coll,0)-nvl(b.port_cash_coll,0))>0 ";
                    lcSql1 = lcSql1 + " then (nvl(b.Ason_bal,0)+nvl(b.Amount_added_tothefund,0)+abs(nvl(VM.Var_margin,0))+abs(nvl(VM.Var_pledged,0))+((" + tnAdditionalpercentage + "/100)*(nvl(VM.Var_margin,0)+nvl(VM.Var_pledged,0)))-nvl(VM.Coll_pledged_val*" + tnMtfvalfactor + ",0)-nvl(b.Cli_coll_val,0)-nvl(b.Margincash_coll,0)-nvl(b.port_cash_coll,0)) else 0 ";
                    lcSql1 = lcSql1 + " end) as Additionalriskpercent,";
                }
                // tnIgnoreelm = 0 brings ELM into the VaR-based 'CC000' arm, and the two login
                // flags pick the formula, checked in this order. If the flags match none of the
                // branches, for example gnVarmargin_inc_elmcust 0 with gnVarmargin_minus_cust 2,
                // no arm is appended.
                if (tnIgnoreelm == 0)
                {
                    if (loLdcommon.gnVarmargin_inc_elmcust == 1)
                    {
                        lcSql1 = lcSql1 + " Union ALL";
                        lcSql1 = lcSql1 + " select " + tnSebimtfProductcode + " as product_code, ";
                        lcSql1 = lcSql1 + " 'CC000' as party_code, ";
                        lcSql1 = lcSql1 + " '" + loLdcommon.gcFirmnumber + "' as Firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        lcSql1 = lcSql1 + " 0 as margin_req, ";
                        lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        // A row counts only when VaR + ELM exceeds the pending buy notional, and
                        // then the full VaR + ELM is added, not the excess. Example: VaR 500, ELM
                        // 100 and pending 400 add 600, while pending 700 adds 0. The sum is
                        // multiplied by tnMtfvalfactor and rounded to 2 places.
                        lcSql1 = lcSql1 + " round(sum(case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)*" + tnMtfvalfactor + ",2) as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " 0 as TMP_TRADAMT_CL, ";
                        // The F&O and currency trade amounts are string literals '0', while the
                        // neighbouring amounts are numeric 0.
                        lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_FO_CL, ";
                        lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_CD_CL, ";
                        lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_FO_AMT, ";
                        lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_CD_AMT, ";
                        lcSql1 = lcSql1 + " 0 as loanoutstandCL,";

                        // Uses the same per-row rule, but each row is scaled and rounded before
                        // summing, so the total can differ from Varpledge by rounding.
                        lcSql1 = lcSql1 + " sum(case when (case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)>0 then ";
                        lcSql1 = lcSql1 + " round((case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)*" + tnMtfvalfactor + ",2) ";
                        lcSql1 = lcSql1 + " else 0 end) as MarginVarValueConsolidated, ";
                        

                        // 0 whenever any row passes the pending-buy test. Otherwise the first sum
                        // is 0 and the result is minus the sum of absolute VaR + ELM − pending
                        // across rows, scaled by tnMtfvalfactor. Example: rows at −100 and −50
                        // with factor 1 give −150.
                        lcSql1 = lcSql1 + " case when sum(case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)>0 then 0"; 
                        lcSql1 = lcSql1 + " else (sum(case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)*" + tnMtfvalfactor + " "; 
                        lcSql1 = lcSql1 + " - sum(abs(VM.Var_margin+VM.Elm-VM.pending_buy_notional)*" + tnMtfvalfactor + ")) end  as MarginWhenVarValueCustLoss, "; 
                        // Nine tenths of the loss value above, rounded to 2 places: −150 becomes
                        // −135.
                        lcSql1 = lcSql1 + " case when sum(case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)>0 then 0"; 
                        lcSql1 = lcSql1 + " else round((sum(case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)*" + tnMtfvalfactor + " "; 
                        lcSql1 = lcSql1 + " - sum(abs(VM.Var_margin+VM.Elm-VM.pending_buy_notional)*" + tnMtfvalfactor + "))*9/10,2) end as MarginWhenVarValueCustLossLeftover, "; 
                        // The remaining part of the loss: the loss minus its rounded nine tenths,
                        // so −150 − (−135) = −15. The three loss columns are all 0 together when
                        // any row passes the test.
                        lcSql1 = lcSql1 + " case when sum(case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)>0 then 0"; 
                        lcSql1 = lcSql1 + " else (sum(case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)*" + tnMtfvalfactor + "-"; 
                        lcSql1 = lcSql1 + " sum(abs(VM.Var_margin+VM.Elm-VM.pending_buy_notional)*" + tnMtfvalfactor + ")) - "; 
                        lcSql1 = lcSql1 + " (round((sum(case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)*" + tnMtfvalfactor + "- "; 
                        lcSql1 = lcSql1 + " sum(abs(VM.Var_margin+VM.Elm-VM.pending_buy_notional)*" + tnMtfvalfactor + "))*9/10,2))  ";
                        lcSql1 = lcSql1 + " end as MarginWhenVarValueLeftover, ";

                        lcSql1 = lcSql1 + " sum(case when (case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)<0 then ";
                        lcSql1 = lcSql1 + " round((case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)*" + tnMtfvalfactor + ",2) ";
                        lcSql1 = lcSql1 + " else 0 end) as MarginVarValueCustNegLoss, ";

                    }
                    else if (loLdcommon.gnVarmargin_minus_cust == 1)
                    {
                        // Reached only when gnVarmargin_inc_elmcust is not 1. Varpledge uses the
                        // same VaR + ELM rule and scaling as above, and every loss breakdown
                        // column is 0.
                        lcSql1 = lcSql1 + " Union ALL";
                        lcSql1 = lcSql1 + " select " + tnSebimtfProductcode + " as product_code, ";
                        lcSql1 = lcSql1 + " 'CC000' as party_code, ";
                        lcSql1 = lcSql1 + " '" + loLdcommon.gcFirmnumber + "' as Firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        lcSql1 = lcSql1 + " 0 as margin_req, ";
                        lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        lcSql1 = lcSql1 + " round(sum(case when (VM.Var_margin+VM.Elm-VM.pending_buy_notional)>0 then VM.Var_margin+VM.Elm else 0 end)*" + tnMtfvalfactor + ",2) as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " 0 as TMP_TRADAMT_CL, ";
                        lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_FO_CL, ";
                        lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_CD_CL, ";
                        lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_FO_AMT, ";
                        lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_CD_AMT, ";
                        lcSql1 = lcSql1 + " 0 as loanoutstandCL,";

                        lcSql1 = lcSql1 + " 0 as MarginVarValueConsolidated, ";
                        

                        lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLoss, ";
                        lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLossLeftover, ";
                        lcSql1 = lcSql1 + " 0 as MarginWhenVarValueLeftover, ";
                        lcSql1 = lcSql1 + " 0 as MarginVarValueCustNegLoss, ";

                    }
                    else if (loLdcommon.gnVarmargin_minus_cust == 0 && loLdcommon.gnVarmargin_inc_elmcust == 0)
                    {
                        // With both flags 0, VaR and ELM are tested against the pending buy
                        // notional separately and are not multiplied by tnMtfvalfactor. VaR goes
                        // to Adhoc_marginblocked and ELM goes to Varpledge. Example: VaR 500, ELM
                        // 100 and pending 300 give 500 and 0.
                        lcSql1 = lcSql1 + " Union ALL";
                        lcSql1 = lcSql1 + " select " + tnSebimtfProductcode + " as product_code, ";
                        lcSql1 = lcSql1 + " 'CC000' as party_code, ";
                        lcSql1 = lcSql1 + " '" + loLdcommon.gcFirmnumber + "' as Firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        lcSql1 = lcSql1 + " 0 as margin_req, ";
                        lcSql1 = lcSql1 + " round(sum(case when (VM.Var_margin-VM.pending_buy_notional)>0 then VM.Var_margin else 0 end),2) as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        lcSql1 = lcSql1 + " round(sum(case when (VM.Elm-VM.pending_buy_notional) >0 then VM.Elm else 0 end),2) as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " 0 as TMP_TRADAMT_CL, ";
                        lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_FO_CL, ";
                        lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_CD_CL, ";
                        lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_FO_AMT, ";
                        lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_CD_AMT, ";
                        lcSql1 = lcSql1 + " 0 as loanoutstandCL,";

                        lcSql1 = lcSql1 + " 0 as MarginVarValueConsolidated, ";
                      

                        lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLoss, ";
                        lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLossLeftover, ";
                        lcSql1 = lcSql1 + " 0 as MarginVarValueCustNegLoss, ";
                        lcSql1 = lcSql1 + " 0 as MarginWhenVarValueLeftover, ";

                    }
                }
                else
                {
                    // With ELM ignored, only VaR is tested against the pending buy notional, and
                    // the qualifying VaR is scaled by tnMtfvalfactor into Varpledge. All breakdown
                    // columns are 0.
                    lcSql1 = lcSql1 + " Union ALL";
                    lcSql1 = lcSql1 + " select " + tnSebimtfProductcode + " as product_code, ";
                    lcSql1 = lcSql1 + " 'CC000' as party_code, ";
                    lcSql1 = lcSql1 + " '" + loLdcommon.gcFirmnumber + "' as Firm_code, ";
                    lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                    lcSql1 = lcSql1 + " 0 as margin_req, ";
                    lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                    lcSql1 = lcSql1 + " 0 as Varmargin, ";
                    lcSql1 = lcSql1 + " round(sum(case when (VM.Var_margin-VM.pending_buy_notional)>0 then VM.Var_margin else 0 end)*" + tnMtfvalfactor + ",2) as Varpledge, ";
                    lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                    
                    lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                    lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                    lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                    lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                    lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                    lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                    lcSql1 = lcSql1 + " 0 as TMP_TRADAMT_CL, ";
                    lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_FO_CL, ";
                    lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_CD_CL, ";
                    lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_FO_AMT, ";
                    lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_CD_AMT, ";
                    lcSql1 = lcSql1 + " 0 as loanoutstandCL,";
                    lcSql1 = lcSql1 + " 0 as MarginVarValueConsolidated, ";
                    

                    lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLoss, ";
                    lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLossLeftover, ";
                    lcSql1 = lcSql1 + " 0 as MarginWhenVarValueLeftover, ";
                    lcSql1 = lcSql1 + " 0 as MarginVarValueCustNegLoss, ";
                }
                // tnVaratlower decides how the client-level view excludes parties from the
                // per-party margin_req arms. With 0, any view row for the same firm, product and
                // party excludes the party. Otherwise only a view row with Var_margin above
                // Var_pledged excludes it, so a party whose view rows all show Var_margin 300 and
                // Var_pledged 300 stays in.
                if (tnVaratlower == 0)
                {
                    if (tnMtfvalfactor == 0)
                    {
                        lcSql1 = lcSql1 + " Union ALL";
                        // Unlike the 'CC000' arms, these arms take product, party and firm from
                        // client_details and group by them, so they give one row per party.
                        lcSql1 = lcSql1 + " select b.product_code, ";
                        lcSql1 = lcSql1 + " B.PARTY_CODE, ";
                        lcSql1 = lcSql1 + " b.firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        // Per-party minimum of the signed balance-plus-charges total. No nvl is
                        // applied here, so a row with any null component yields null and min skips
                        // that row. A party whose rows are all null gets a null margin_req.
                        lcSql1 = lcSql1 + " min(b.Ason_bal+b.Amount_added_tothefund+b.turnover_tax+b.DEmat_charges+b.service_chrg+b.debit_interest+b.DP_charges+"
                                                + "b.other_chrg+b.Auc_chrg-b.credit_chrg-b.Ctt-b.Brok_amt-b.Tax-b.Obli_norms-b.Stamp) as margin_req, ";
                        lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        lcSql1 = lcSql1 + " 0 as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";
                        

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                        lcSql1 = lcSql1 + " from client_details b where " + lcBranch + "";
                        // NOT EXISTS matches the view on firm, product and party together, unlike
                        // the earlier NOT IN arms, which match on party alone.
                        lcSql1 = lcSql1 + " and not exists";
                        lcSql1 = lcSql1 + " (select PRODUCT_CODE, PARTY_CODE, firm_code from v_client_level_" + loLdcommon.gcFirmnumber + "";
                        lcSql1 = lcSql1 + " where firm_code=b.firm_code and Product_code = b.Product_code and PARTY_CODE=b.PARTY_CODE) ";
                        lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                        lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                        if (tdFinancedate != null)
                        {
                            lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                        }
                        lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                        lcSql1 = lcSql1 + " group by b.product_code, b.PARTY_CODE, b.firm_code";
                        lcSql1 = lcSql1 + " UNION ALL";
                        // Second sub-arm: only rows whose party code equals tnClearstocks, with
                        // margin_req fixed at 0 through min(0). The same branch, view, settlement
                        // and date filters apply.
                        lcSql1 = lcSql1 + " select b.product_code, ";
                        lcSql1 = lcSql1 + " B.PARTY_CODE, ";
                        lcSql1 = lcSql1 + " b.firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        lcSql1 = lcSql1 + " min(0) as margin_req, ";
                        lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        lcSql1 = lcSql1 + " 0 as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";
                        

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                        lcSql1 = lcSql1 + " from client_details b ";
                        // tnClearstocks is written into the statement unquoted, as a number.
                        lcSql1 = lcSql1 + " where B.PARTY_CODE=" + tnClearstocks + "";
                        lcSql1 = lcSql1 + " and ";
                        lcSql1 = lcSql1 + " " + lcBranch + "";
                        lcSql1 = lcSql1 + " and not exists";
                        lcSql1 = lcSql1 + " (select PRODUCT_CODE, PARTY_CODE, firm_code FROM v_client_level_" + loLdcommon.gcFirmnumber + "";
                        lcSql1 = lcSql1 + " where PARTY_CODE=b.PARTY_CODE";
                        lcSql1 = lcSql1 + " and Product_code = b.Product_code and b.firm_code=firm_code)";
                        lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                        lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                        if (tdFinancedate != null)
                        {
                            lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                        }
                        lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                        lcSql1 = lcSql1 + " group by b.product_code, b.PARTY_CODE, b.firm_code";
                    }
                    else
                    {
                        lcSql1 = lcSql1 + " Union ALL";
                        lcSql1 = lcSql1 + " select b.product_code, ";
                        lcSql1 = lcSql1 + " B.PARTY_CODE, ";
                        lcSql1 = lcSql1 + " b.firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        lcSql1 = lcSql1 + " min(b.Ason_bal+b.Amount_added_tothefund+b.turnover_tax+b.DEmat_charges+b.service_chrg+b.debit_interest+b.DP_charges+"
                                                + "b.other_chrg+b.Auc_chrg-b.credit_chrg-b.Ctt-b.Brok_amt-b.Tax-b.Obli_norms-b.Stamp) as margin_req, ";
                        lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        lcSql1 = lcSql1 + " 0 as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";
                        

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                        // This arm applies the same any-row exclusion against the client-level
                        // view as the branch above.
                        lcSql1 = lcSql1 + " from client_details b where " + lcBranch + "";
                        lcSql1 = lcSql1 + " and not exists";
                        lcSql1 = lcSql1 + " (select PRODUCT_CODE, PARTY_CODE, firm_code from v_client_level_" + loLdcommon.gcFirmnumber + "";
                        lcSql1 = lcSql1 + " where firm_code=b.firm_code and Product_code = b.Product_code and PARTY_CODE=b.PARTY_CODE) ";
                        lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                        lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                        if (tdFinancedate != null)
                        {
                            lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                        }
                        lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                        lcSql1 = lcSql1 + " group by b.product_code, b.PARTY_CODE, b.firm_code";
                        lcSql1 = lcSql1 + " UNION ALL";
                        lcSql1 = lcSql1 + " select b.product_code, ";
                        lcSql1 = lcSql1 + " B.PARTY_CODE, ";
                        lcSql1 = lcSql1 + " b.firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        lcSql1 = lcSql1 + " min(0) as margin_req, ";
                        lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        lcSql1 = lcSql1 + " 0 as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";
                       

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                        lcSql1 = lcSql1 + " from client_details b ";
                        lcSql1 = lcSql1 + " where B.PARTY_CODE=" + tnClearstocks + "";
                        lcSql1 = lcSql1 + " and ";
                        lcSql1 = lcSql1 + " " + lcBranch + "";
                        lcSql1 = lcSql1 + " and not exists";
                        lcSql1 = lcSql1 + " (select PRODUCT_CODE, PARTY_CODE, firm_code FROM v_client_level_" + loLdcommon.gcFirmnumber + "";
                        lcSql1 = lcSql1 + " where PARTY_CODE=b.PARTY_CODE";
                        lcSql1 = lcSql1 + " and Product_code = b.Product_code and b.firm_code=firm_code)";
                        lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                        lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                        if (tdFinancedate != null)
                        {
                            lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                        }
                        lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                        lcSql1 = lcSql1 + " group by b.product_code, b.PARTY_CODE, b.firm_code";
                    }
                }
                else
                {
                    if (tnMtfvalfactor == 0)
                    {
                        lcSql1 = lcSql1 + " Union ALL";
                        lcSql1 = lcSql1 + " select b.product_code, ";
                        lcSql1 = lcSql1 + " B.PARTY_CODE, ";
                        lcSql1 = lcSql1 + " b.firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        lcSql1 = lcSql1 + " min(b.Ason_bal+b.Amount_added_tothefund+b.turnover_tax+b.DEmat_charges+b.service_chrg+b.debit_interest+b.DP_charges+"
                                                + "b.other_chrg+b.Auc_chrg-b.credit_chrg-b.Ctt-b.Brok_amt-b.Tax-b.Obli_norms-b.Stamp) as margin_req, ";
                        lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        lcSql1 = lcSql1 + " 0 as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                        lcSql1 = lcSql1 + " from client_details b where " + lcBranch + "";
                        lcSql1 = lcSql1 + " and not exists";
                        lcSql1 = lcSql1 + " (select PRODUCT_CODE, PARTY_CODE, firm_code from v_client_level_" + loLdcommon.gcFirmnumber + "";
                        // The exclusion here adds (Var_margin − Var_pledged) > 0, so only view
                        // rows whose VaR margin exceeds the pledged amount remove the party.
                        lcSql1 = lcSql1 + " where firm_code=b.firm_code and Product_code = b.Product_code and PARTY_CODE=b.PARTY_CODE and (Var_margin-Var_pledged)>0) ";
                        lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                        lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                        if (tdFinancedate != null)
                        {
                            lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                        }
                        lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                        lcSql1 = lcSql1 + " group by b.product_code, b.PARTY_CODE, b.firm_code";
                        lcSql1 = lcSql1 + " UNION ALL";
                        lcSql1 = lcSql1 + " select b.product_code, ";
                        lcSql1 = lcSql1 + " B.PARTY_CODE, ";
                        lcSql1 = lcSql1 + " b.firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        lcSql1 = lcSql1 + " min(0) as margin_req, ";
                        lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        lcSql1 = lcSql1 + " 0 as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                        lcSql1 = lcSql1 + " from client_details b ";
                        lcSql1 = lcSql1 + " where B.PARTY_CODE=" + tnClearstocks + "";
                        lcSql1 = lcSql1 + " and ";
                        lcSql1 = lcSql1 + " " + lcBranch + "";
                        lcSql1 = lcSql1 + " and not exists";
                        lcSql1 = lcSql1 + " (select PRODUCT_CODE, PARTY_CODE, firm_code FROM v_client_level_" + loLdcommon.gcFirmnumber + "";
                        lcSql1 = lcSql1 + " where PARTY_CODE=b.PARTY_CODE";
                        // The same VaR-over-pledged condition applies to the tnClearstocks
                        // sub-arm.
                        lcSql1 = lcSql1 + " and Product_code = b.Product_code and b.firm_code=firm_code and (Var_margin-Var_pledged)>0)";
                        lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                        lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                        if (tdFinancedate != null)
                        {
                            lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                        }
                        lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                        lcSql1 = lcSql1 + " group by b.product_code, b.PARTY_CODE, b.firm_code";
                    }
                    else
                    {
                        lcSql1 = lcSql1 + " Union ALL";
                        lcSql1 = lcSql1 + " select b.product_code, ";
                        lcSql1 = lcSql1 + " B.PARTY_CODE, ";
                        lcSql1 = lcSql1 + " b.firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        lcSql1 = lcSql1 + " min(b.Ason_bal+b.Amount_added_tothefund+b.turnover_tax+b.DEmat_charges+b.service_chrg+b.debit_interest+b.DP_charges+"
                                                + "b.other_chrg+b.Auc_chrg-b.credit_chrg-b.Ctt-b.Brok_amt-b.Tax-b.Obli_norms-b.Stamp) as margin_req, ";
                        lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        lcSql1 = lcSql1 + " 0 as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                        lcSql1 = lcSql1 + " from client_details b where " + lcBranch + "";
                        lcSql1 = lcSql1 + " and not exists";
                        lcSql1 = lcSql1 + " (select PRODUCT_CODE, PARTY_CODE, firm_code from v_client_level_" + loLdcommon.gcFirmnumber + "";
                        // As in the branch above, a view row excludes the party only when its
                        // Var_margin exceeds its Var_pledged.
                        lcSql1 = lcSql1 + " where firm_code=b.firm_code and Product_code = b.Product_code and PARTY_CODE=b.PARTY_CODE and (Var_margin-Var_pledged)>0) ";
                        lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                        lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                        if (tdFinancedate != null)
                        {
                            lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                        }
                        lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                        lcSql1 = lcSql1 + " group by b.product_code, b.PARTY_CODE, b.firm_code";
                        lcSql1 = lcSql1 + " UNION ALL";
                        lcSql1 = lcSql1 + " select b.product_code, ";
                        lcSql1 = lcSql1 + " B.PARTY_CODE, ";
                        lcSql1 = lcSql1 + " b.firm_code, ";
                        lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                        lcSql1 = lcSql1 + " min(0) as margin_req, ";
                        lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                        lcSql1 = lcSql1 + " 0 as Varmargin, ";
                        lcSql1 = lcSql1 + " 0 as Varpledge, ";
                        lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                        lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                        lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                        lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                        lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                        lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                        lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                        lcSql1 = lcSql1 + " from client_details b ";
                        lcSql1 = lcSql1 + " where B.PARTY_CODE=" + tnClearstocks + "";
                        lcSql1 = lcSql1 + " and ";
                        lcSql1 = lcSql1 + " " + lcBranch + "";
                        lcSql1 = lcSql1 + " and not exists";
                        lcSql1 = lcSql1 + " (select PRODUCT_CODE, PARTY_CODE, firm_code FROM v_client_level_" + loLdcommon.gcFirmnumber + "";
                        lcSql1 = lcSql1 + " where PARTY_CODE=b.PARTY_CODE";
                        lcSql1 = lcSql1 + " and Product_code = b.Product_code and b.firm_code=firm_code and (Var_margin-Var_pledged)>0)";
                        lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                        lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                        if (tdFinancedate != null)
                        {
                            lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                        }
                        lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                        lcSql1 = lcSql1 + " group by b.product_code, b.PARTY_CODE, b.firm_code";
                    }
                }

                #region MTF Datasource
                // Active backup agreements changed on or before tdVardate contribute only
                // zero-valued columns, with product code 0. This gives such parties a row in the
                // grouping.
                lcSql1 = lcSql1 + " Union ALL";
                lcSql1 = lcSql1 + " select 0 as product_code, ";
                lcSql1 = lcSql1 + " A.party_code, ";
                // The firm code is the argument value rather than the stored one, and product code
                // is 0, so these rows group apart from the party's product rows.
                lcSql1 = lcSql1 + " '" + loLdcommon.gcFirmnumber + "' as firm_code, ";
                lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                lcSql1 = lcSql1 + " 0 as margin_req, ";
                lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                lcSql1 = lcSql1 + " 0 as Varmargin, ";
                lcSql1 = lcSql1 + " 0 as Varpledge, ";
                lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                lcSql1 = lcSql1 + " 0 as TMP_TRADAMT_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_FO_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_CD_CL, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_FO_AMT, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_CD_AMT, ";
                lcSql1 = lcSql1 + " 0 as loanoutstandCL,";
                lcSql1 = lcSql1 + " 0 as MarginVarValueConsolidated, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLoss, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLossLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginVarValueCustNegLoss, ";
                lcSql1 = lcSql1 + " 0 as Bse_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Bse_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Discadded_unpaiddebit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Discadded_unpaidcredit_cash, ";
                lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                // Backup rows are joined to client_details on both party and branch, so a backup
                // row whose branch_code differs from the client's branch_cd is dropped.
                lcSql1 = lcSql1 + " from mtf_agreement_backup A ";
                lcSql1 = lcSql1 + " inner join client_details b on (A.party_code=B.party_code and A.branch_code=b.branch_cd) ";
                lcSql1 = lcSql1 + " where ";
                // From here on, every use of lcBranch filters on alias A instead of b. Later arms
                // that alias mtf_agreement_backup, v_client_level_ or v_scrip_level_ as A are
                // filtered on that source's Branch_cd; arms that filter on b turn A. back into b.
                lcBranch = lcBranch.Replace("b.", "A.");
                lcSql1 = lcSql1 + "" + lcBranch + "";
                // Only backup rows with atv = 1 are read. With the chenge_date bound, backup
                // entries changed after tdVardate are left out.
                lcSql1 = lcSql1 + " and a.atv = 1 ";
                if (tdVardate != null)
                {
                    lcSql1 = lcSql1 + " and a.chenge_date<= To_Date('" + tdVardate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                }
                #endregion


                #region MTF Details SQlQry


                // Details arm: the same backup rows and filters as the previous arm, but carrying
                // the product code, firm code and stored figures from mtf_agreement_backup,
                // including TMP_TRADAMT_CL. The remaining trade and cash columns are constants.
                lcSql1 = lcSql1 + " Union ALL";
                lcSql1 = lcSql1 + " select a.product_code, ";
                lcSql1 = lcSql1 + " a.party_code, ";
                lcSql1 = lcSql1 + " a.firm_code, ";
                lcSql1 = lcSql1 + " a.Ason_bal, ";
                lcSql1 = lcSql1 + " a.margin_req, ";
                lcSql1 = lcSql1 + " a.Adhoc_marginblocked, ";
                lcSql1 = lcSql1 + " a.Varmargin, ";
                lcSql1 = lcSql1 + " a.Varpledge, ";
                lcSql1 = lcSql1 + " a.ExposureMargin, ";

                lcSql1 = lcSql1 + " a.ClientFundedStock, ";
                lcSql1 = lcSql1 + " a.ClientLvlRequiredShrtfll, ";
                lcSql1 = lcSql1 + " a.MarginShrtfll, ";
                lcSql1 = lcSql1 + " a.ExposureShrtfall, ";

                lcSql1 = lcSql1 + " a.collatescripwisecollval,";
                lcSql1 = lcSql1 + " a.Additionalriskpercent,";
                lcSql1 = lcSql1 + " a.TMP_TRADAMT_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_FO_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_CD_CL, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_FO_AMT, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_CD_AMT, ";
                lcSql1 = lcSql1 + " 0 as loanoutstandCL,";
                lcSql1 = lcSql1 + " 0 as MarginVarValueConsolidated, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLoss, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLossLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginVarValueCustNegLoss, ";
                lcSql1 = lcSql1 + " 0 as Bse_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Bse_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Discadded_unpaiddebit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Discadded_unpaidcredit_cash, ";
                lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                lcSql1 = lcSql1 + " from mtf_agreement_backup A ";
                lcSql1 = lcSql1 + " inner join client_details b on (A.party_code=B.party_code and A.branch_code=b.branch_cd) ";
                lcSql1 = lcSql1 + " where ";
                // lcBranch now filters on the backup row's alias A rather than on client_details.
                lcSql1 = lcSql1 + "" + lcBranch + "";
                lcSql1 = lcSql1 + " and a.atv = 1 ";
                if (tdVardate != null)
                {
                    lcSql1 = lcSql1 + " and a.chenge_date<= To_Date('" + tdVardate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                }


                #region unlocked_amtsql
                // Carries the client-level view's figures for each client_details row that matches
                // it on firm, product and party. The branch predicate now names the view through
                // alias A, while the settlement, product and date tests still use b. The view's
                // figures repeat once for each matching client_details row.
                lcSql1 = lcSql1 + " Union ALL";
                lcSql1 = lcSql1 + " select a.product_code, ";
                lcSql1 = lcSql1 + " a.party_code, ";
                lcSql1 = lcSql1 + " a.firm_code, ";
                lcSql1 = lcSql1 + " a.Ason_bal, ";
                lcSql1 = lcSql1 + " a.margin_req, ";
                lcSql1 = lcSql1 + " a.Adhoc_marginblocked, ";
                lcSql1 = lcSql1 + " a.Varmargin, ";
                lcSql1 = lcSql1 + " a.Varpledge, ";
                lcSql1 = lcSql1 + " a.ExposureMargin, ";

                lcSql1 = lcSql1 + " a.ClientFundedStock, ";
                lcSql1 = lcSql1 + " a.ClientLvlRequiredShrtfll, ";
                lcSql1 = lcSql1 + " a.MarginShrtfll, ";
                lcSql1 = lcSql1 + " a.ExposureShrtfall, ";

                lcSql1 = lcSql1 + " a.collatescripwisecollval,";
                lcSql1 = lcSql1 + " a.Additionalriskpercent,";
                lcSql1 = lcSql1 + " a.TMP_TRADAMT_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_FO_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_CD_CL, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_FO_AMT, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_CD_AMT, ";
                lcSql1 = lcSql1 + " 0 as loanoutstandCL,";
                lcSql1 = lcSql1 + " 0 as MarginVarValueConsolidated, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLoss, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLossLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginVarValueCustNegLoss, ";
                lcSql1 = lcSql1 + " 0 as Bse_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Bse_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Discadded_unpaiddebit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Discadded_unpaidcredit_cash, ";
                lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                lcSql1 = lcSql1 + " from client_details b ";
                // The join key is firm, product and party together; a client_details row with no
                // view row contributes nothing to this arm.
                lcSql1 = lcSql1 + " inner join v_client_level_" + loLdcommon.gcFirmnumber + " A ON (A.firm_code=b.firm_code and A.Product_code = b.Product_code and A.PARTY_CODE=b.PARTY_CODE) ";
                lcSql1 = lcSql1 + " where " + lcBranch + "";
                lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                if (tdFinancedate != null)
                {
                    lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                }
                lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";


                // Scrip-level view parties contribute identity columns only, with every figure 0.
                // Like the earlier scrip-level arm, this one has no trade-date bound.
                lcSql1 = lcSql1 + " Union ALL";
                lcSql1 = lcSql1 + " select a.product_code, ";
                lcSql1 = lcSql1 + " a.party_code, ";
                lcSql1 = lcSql1 + " a.firm_code, ";
                lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                lcSql1 = lcSql1 + " 0 as margin_req, ";
                lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                lcSql1 = lcSql1 + " 0 as Varmargin, ";
                lcSql1 = lcSql1 + " 0 as Varpledge, ";
                lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";
                lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                lcSql1 = lcSql1 + " 0 as TMP_TRADAMT_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_FO_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_CD_CL, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_FO_AMT, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_CD_AMT, ";
                lcSql1 = lcSql1 + " 0 as loanoutstandCL,";
                lcSql1 = lcSql1 + " 0 as MarginVarValueConsolidated, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLoss, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLossLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginVarValueCustNegLoss, ";
                lcSql1 = lcSql1 + " 0 as Bse_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Bse_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Discadded_unpaiddebit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Discadded_unpaidcredit_cash, ";
                lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                lcSql1 = lcSql1 + " from client_details b ";
                // The branch predicate here applies to the scrip-level view's branch column
                // through alias A.
                lcSql1 = lcSql1 + " inner join v_scrip_level_" + loLdcommon.gcFirmnumber + " A ON (A.firm_code=b.firm_code and A.Product_code = b.Product_code and A.PARTY_CODE=b.PARTY_CODE) ";
                lcSql1 = lcSql1 + " where " + lcBranch + "";
                lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                #endregion


                // Backup rows changed on tdTodaydate contribute the F&O and currency trade
                // amounts, turnover and loan outstanding. Product code is 0 and firm code is the
                // string '0', so these rows group apart from both the product rows and the earlier
                // backup rows.
                lcSql1 = lcSql1 + " Union ALL";
                lcSql1 = lcSql1 + " select 0 as product_code, ";
                lcSql1 = lcSql1 + " a.party_code, ";
                lcSql1 = lcSql1 + " '0' as firm_code, ";
                lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                lcSql1 = lcSql1 + " 0 as margin_req, ";
                lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                lcSql1 = lcSql1 + " 0 as Varmargin, ";
                lcSql1 = lcSql1 + " 0 as Varpledge, ";
                lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";
                lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                lcSql1 = lcSql1 + " 0 as TMP_TRADAMT_CL, ";
                lcSql1 = lcSql1 + " a.TMP_TRADAMT_FO_CL  as TMP_TRADAMT_FO_CL, ";
                lcSql1 = lcSql1 + " a.TMP_TRADAMT_CD_CL  as TMP_TRADAMT_CD_CL, ";
                lcSql1 = lcSql1 + " a.TRADE_TURNOVER_FO_AMT, ";
                lcSql1 = lcSql1 + " a.TRADE_TURNOVER_CD_AMT, ";
                lcSql1 = lcSql1 + " a.loanoutstandCL,";
                lcSql1 = lcSql1 + " 0 as MarginVarValueConsolidated, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLoss, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLossLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginVarValueCustNegLoss, ";
                lcSql1 = lcSql1 + " 0 as Bse_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Bse_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Discadded_unpaiddebit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Discadded_unpaidcredit_cash, ";
                lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                lcSql1 = lcSql1 + " from mtf_agreement_backup A ";
                lcSql1 = lcSql1 + " inner join client_details b on (A.party_code=B.party_code and A.branch_code=b.branch_cd) ";
                lcSql1 = lcSql1 + " where ";
                lcSql1 = lcSql1 + "" + lcBranch + "";
                lcSql1 = lcSql1 + " and a.atv = 1 ";
                // Equality with To_Date on a date-only string matches only chenge_date values at
                // midnight of tdTodaydate.
                lcSql1 = lcSql1 + " and a.chenge_date= To_Date('" + tdTodaydate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                #endregion

                // The closing parenthesis and grouping key: rows are grouped on product_code,
                // party_code and firm_code. The arms appended after this come outside that
                // grouping.
                lcSql1 = lcSql1 + ") ";
                lcSql1 = lcSql1 + " group by product_code, party_code, firm_code";
                #region VaR_impact
                // Parties whose blocked and pledged margin exceeds VaR, exposure and ELM with
                // their position adjustments. Example: 1000 + 500 + 0 − 600 − 0 − (200 + 0) − 100
                // − 0 = 600 > 0 qualifies. Without nvl, a null in any of these columns makes the
                // test unknown and the row is left out. Only the identity columns carry data.
                lcSql1 = lcSql1 + " Union ALL ";
                lcSql1 = lcSql1 + " select b.product_code, ";
                lcSql1 = lcSql1 + " B.PARTY_CODE, ";
                lcSql1 = lcSql1 + " b.firm_code, ";
                lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                lcSql1 = lcSql1 + " 0 as margin_req, ";
                lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                lcSql1 = lcSql1 + " 0 as Varmargin, ";
                lcSql1 = lcSql1 + " 0 as Varpledge, ";
                lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                lcSql1 = lcSql1 + " 0 as TMP_TRADAMT_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_FO_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_CD_CL, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_FO_AMT, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_CD_AMT, ";
                lcSql1 = lcSql1 + " 0 as loanoutstandCL,";
                lcSql1 = lcSql1 + " 0 as MarginVarValueConsolidated, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLoss, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLossLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginVarValueCustNegLoss, ";
                lcSql1 = lcSql1 + " 0 as Bse_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Bse_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Discadded_unpaiddebit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Discadded_unpaidcredit_cash, ";
                lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                lcSql1 = lcSql1 + " from client_details b where " + lcBranch.Replace("A.","b.") + "";
                lcSql1 = lcSql1 + " and b.Adhoc_marginblocked +B.Margins+B.Adhoc_mpledge-b.Varmargin-b.Varposition_adj-(b.EXPOSUREMARGIN+b.EXPOSUREMARGIN_POSADJ)-b.ELM-B.ELM_POSADJ>0";
                lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                if (tdFinancedate != null)
                {
                    lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                }
                lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";
                // Grouping gives one row per party, product and firm no matter how many
                // client_details rows qualify.
                lcSql1 = lcSql1 + " group by b.product_code, B.PARTY_CODE, b.firm_code";



                // Parties that have an active d_agreement_<firm> row dated on or before tdVardate
                // and no active mtf_agreement_backup row changed on or before tdVardate or on
                // tdTodaydate. Each MINUS operand selects the outer b.party_code, so EXISTS holds
                // only when the first query finds a row and both backup queries find none.
                lcSql1 = lcSql1 + " Union ALL ";
                lcSql1 = lcSql1 + " select b.product_code, ";
                lcSql1 = lcSql1 + " B.PARTY_CODE, ";
                lcSql1 = lcSql1 + " b.firm_code, ";
                lcSql1 = lcSql1 + " 0 as Ason_bal, ";
                lcSql1 = lcSql1 + " 0 as margin_req, ";
                lcSql1 = lcSql1 + " 0 as Adhoc_marginblocked, ";
                lcSql1 = lcSql1 + " 0 as Varmargin, ";
                lcSql1 = lcSql1 + " 0 as Varpledge, ";
                lcSql1 = lcSql1 + " 0 as ExposureMargin, ";

                lcSql1 = lcSql1 + " 0 as ClientFundedStock, ";
                lcSql1 = lcSql1 + " 0 as ClientLvlRequiredShrtfll, ";
                lcSql1 = lcSql1 + " 0 as MarginShrtfll, ";
                lcSql1 = lcSql1 + " 0 as ExposureShrtfall, ";

                lcSql1 = lcSql1 + " 0 as collatescripwisecollval,";
                lcSql1 = lcSql1 + " 0 as Additionalriskpercent,";
                lcSql1 = lcSql1 + " 0 as TMP_TRADAMT_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_FO_CL, ";
                lcSql1 = lcSql1 + " '0'  as TMP_TRADAMT_CD_CL, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_FO_AMT, ";
                lcSql1 = lcSql1 + " 0 as TRADE_TURNOVER_CD_AMT, ";
                lcSql1 = lcSql1 + " 0 as loanoutstandCL,";
                lcSql1 = lcSql1 + " 0 as MarginVarValueConsolidated, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLoss, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueCustLossLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginWhenVarValueLeftover, ";
                lcSql1 = lcSql1 + " 0 as MarginVarValueCustNegLoss, ";
                lcSql1 = lcSql1 + " 0 as Bse_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Bse_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_FOcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURdebit_cash, ";
                lcSql1 = lcSql1 + " 0 as Nse_CURcredit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_debit_cash, ";
                lcSql1 = lcSql1 + " 0 as Dealer_credit_cash, ";
                lcSql1 = lcSql1 + " 0 as Discadded_unpaiddebit_cash, ";
                lcSql1 = lcSql1 + " 0 as  Discadded_unpaidcredit_cash, ";
                lcSql1 = lcSql1 + " '" + tnManualvalfactor + "' as Manualvalfactor";
                lcSql1 = lcSql1 + " from client_details b where " + lcBranch.Replace("A.","b.") + "";
                lcSql1 = lcSql1 + " and exists(";
                // Correlated on party code alone; this test does not look at branch or product.
                lcSql1 = lcSql1 + " select distinct b.party_code from d_agreement_" + loLdcommon.gcFirmnumber + " A ";
                lcSql1 = lcSql1 + " where (A.party_code=b.party_code)";
                lcSql1 = lcSql1 + " and a.atv = 1";
                if (tdVardate != null)
                {
                    lcSql1 = lcSql1 + " and a.agreement_date<= To_Date('" + tdVardate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd')";
                }
                lcSql1 = lcSql1 + " minus";
                lcSql1 = lcSql1 + " select distinct b.party_code from mtf_agreement_backup A";
                lcSql1 = lcSql1 + " where (A.party_code=b.party_code)";
                lcSql1 = lcSql1 + " and a.atv = 1";
                if (tdVardate != null)
                {
                    lcSql1 = lcSql1 + " and a.chenge_date<= To_Date('" + tdVardate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd')";
                }
                lcSql1 = lcSql1 + " minus";
                lcSql1 = lcSql1 + " select distinct b.party_code from mtf_agreement_backup A ";
                lcSql1 = lcSql1 + " where (A.party_code=b.party_code)";
                lcSql1 = lcSql1 + " and a.atv = 1";
                // This operand removes parties whose backup entry changed today. Those parties are
                // already covered by the today-dated backup arm.
                lcSql1 = lcSql1 + " and a.chenge_date= To_Date('" + tdTodaydate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd')";
                lcSql1 = lcSql1 + " ) ";
                lcSql1 = lcSql1 + " and b.Sett_no like 'MTF%' ";
                lcSql1 = lcSql1 + " and b.Product_code = '" + tnSebimtfProductcode + "' ";
                if (tdFinancedate != null)
                {
                    lcSql1 = lcSql1 + " and b.trade_date<= To_Date('" + tdFinancedate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                }
                lcSql1 = lcSql1 + " and b.sauda_date >= '" + tdMarketdate.ToString("yyyy-MM-dd") + "' ";

                // Every figure in this arm is 0, so it only ensures that each such party has a
                // row.
                lcSql1 = lcSql1 + " group by b.product_code, B.PARTY_CODE, b.firm_code";
                #endregion


                // The adapter is stored on loLdcommon so the finally block can dispose it. Fill
                // runs the whole statement once over the shared open connection and returns the
                // number of rows added.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql1, loLdcommon.gcConn);
                int nRet = loLdcommon.moDataadapter.Fill(ldt_Debitbalancetab);
                ldt_Debitbalancetab.TableName = "shortage";
                // On success gcErrormessage holds this row-count text rather than an error, so a
                // non-empty message does not by itself mean failure; a null return does.
                loLdcommon.gcErrormessage = "No. of records returned ..." + ldt_Debitbalancetab.Rows.Count.ToString();

                // The connection is closed as soon as the rows are in memory; the returned table
                // does not depend on it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSql = null;
                return ldt_Debitbalancetab;
            }
            catch (Exception lnErr)
            {
                string lcErrMethodCallName = string.Empty;

                // Builds a caller label from the stack trace. When the trace has a carriage return
                // after its first character, the label keeps the trace from six characters past
                // the first carriage return onward. With no carriage return, or one at the very
                // start, the label stays empty.
                if (System.Text.RegularExpressions.Regex.IsMatch(lnErr.StackTrace, "\r"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(lnErr.StackTrace, "\r").Index > 0)
                    {
                        lcErrMethodCallName = Convert.ToString(lnErr.StackTrace.Substring(lnErr.StackTrace.IndexOf("\r", 0) + 6));
                    }
                }

                // The message names this method and the derived caller text and replaces any
                // earlier text in gcErrormessage. The same message goes to the error log together
                // with the stack trace and the inner subquery text.
                loLdcommon.gcErrormessage = "Error found." + lnErr.Message + Environment.NewLine + "Stack trace ..." + MethodBase.GetCurrentMethod().Name + " (Called by " + lcErrMethodCallName + ")";
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lnErr.StackTrace, loLdcommon.gcErrormessage, "", "", lcSql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Any exception, whether while building the statement, in Fill, or in the string
                // handling, ends here with a null result and the connection closed.
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns and the catch. It disposes the
                // adapter and the shared connection and sets both to null, so loLdcommon needs a
                // new open connection before this method, or any other code that uses gcConn, runs
                // again.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
