/*
 * Builds an Oracle SQL query that lists clients and fills a DataTable with the result, using the
 * open connection and session fields on the passed ldclasslibrary object. The absolute value of
 * tnAngleselection picks one of three query shapes. Each shape is then narrowed by a
 * branch-hierarchy filter, an optional sub-branch code filter, a firm filter, optional
 * bounced-contact or failed-authorisation subqueries and caller-supplied SQL fragments. Session
 * values go into quoted literals through EscapeClientlistValue. On failure the method returns null
 * and leaves the reason in gcErrormessage. On every exit it disposes and clears the connection and
 * the data adapter, so each call needs a freshly opened connection.
 */
using System;
using System.Data;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;
using System.Collections.Generic;
namespace sebimtf
{
    public partial class Sebimtfdetails :BLL.BllDisposable
    {
        /// <summary>
        /// table returns a collection of client details.
        /// </summary>
        public System.Data.DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid , string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, string tcBackend, Ldcommon.ldclasslibrary loLdcommon, string tcFirmFilter, int tnEconfirmflag, int tnPrintonlybounced,int tnPrintonlyFailures, string tcClientfilter, string tcClientnamefilter , DateTime tdTransactiondate)
        {
            #region variables
            //Initialisation of variables
            string lcQuerystring = string.Empty;
            // Stays null until both guard checks pass; each early return yields null rather than
            // an empty table.
            DataTable loclientventable = default(DataTable);
            // Holds a complete WHERE clause, starting with the keyword where, that restricts rows
            // by branch. It stays empty, meaning no branch restriction, unless the user's branch
            // id passes the hierarchy checks below.
            string tcSubHierarchyFilter = string.Empty;
            // Holds an and ( ... ) group of OR-joined code comparisons, which each query appends
            // after the caller's fragments.
            string lcSubfilter = string.Empty;
            int lnI = 0;
            #endregion

            try
            {
                #region
                // The method needs an already open connection and never opens one itself.
                // Returning here still runs the finally block, which disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection to the database is not open.";
                    return null;
                }

                // A 32-bit process on a 64-bit operating system is refused before any query is
                // built, and the message is left for the caller.
                if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Please use the 64-bit version of the application on a 64-bit operating system.";
                    if (loLdcommon.gcConn.State == (ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();

                    }
                    return null; //exit function
                }
                #endregion
                loclientventable = new DataTable();
                //Get the List of all clients
                tcSubHierarchyFilter = "";
                lcSubfilter = "";
                lnI = 0;
                tcSubHierarchyFilter = "";
                // The hierarchy filter applies only when the first character of the branch id
                // equals the transaction indicator and the branch is not the home branch. Any
                // other login gets no branch restriction from these filters. An empty branch id
                // makes Substring throw, which lands in the catch block.
                if ((loLdcommon.gcBranchid.Substring(0, 1) == loLdcommon.gcTransactionbmindicator))
                {
                    if ((loLdcommon.gcBranchid != loLdcommon.gcHomebranch))
                    {
                        // With gnSubho set, the user's sub-branch list drives the filter;
                        // otherwise the else branch restricts rows to the single branch code
                        // gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            lnI = 0;
                            // Arrays of at most 75 entries, or any count for an individual login,
                            // are listed inline as OR-joined equality tests. A longer list is
                            // replaced by an EXISTS subquery that looks up the user's branches in
                            // user_branches.
                            if ((loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1))
                            {
                                tcSubHierarchyFilter = "where (";
                                // Trace with gaSubbranchho = {"B1", "B2", ""}: B1 is added,
                                // followed by or because B2 is non-blank. B2 is added, then the
                                // blank third entry closes the group and stops the loop, giving
                                // where (data.branchcode = 'B1' or data.branchcode = 'B2' ). A
                                // blank entry ends the list, so later entries are ignored.
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    tcSubHierarchyFilter = tcSubHierarchyFilter + "data.branchcode = '" + EscapeClientlistValue(loLdcommon.gaSubbranchho[lnI]) + "'";
                                    if ((lnI + 1 <= loLdcommon.gaSubbranchho.Length - 1))
                                    {
                                        if (((loLdcommon.gaSubbranchho[lnI + 1]).Trim() != string.Empty))
                                        {
                                            tcSubHierarchyFilter += " or ";
                                        }

                                        else
                                        {
                                            tcSubHierarchyFilter += " )";
                                            break;
                                        }

                                    }

                                }
                                // Closes the group when the loop reached the last entry without
                                // meeting a blank one. An empty array leaves just where (, which
                                // becomes where (1=2 ), a condition that matches no rows.
                                if (!tcSubHierarchyFilter.EndsWith(")")) tcSubHierarchyFilter += tcSubHierarchyFilter.EndsWith("(") ? "1=2 )" : " )";

                            }
                            else
                            {
                                // Correlates on data.pan, so the clause relies on the enclosing
                                // query exposing data, or on the data. prefix being rewritten, as
                                // case 1 does for its trx subqueries.
                                tcSubHierarchyFilter = "Where Exists (Select p.pan from joint_holder_details p";
                                tcSubHierarchyFilter = tcSubHierarchyFilter + " inner join user_branches c ON to_char(c.branchcode) = p.ho_code and p.first_holder_pan = data.pan and p.firmnumber = '" + EscapeClientlistValue(loLdcommon.gcFirmnumber) + "' and c.userid = '" + EscapeClientlistValue(loLdcommon.gcUserid) + "'";
                                tcSubHierarchyFilter += ")";
                            }
                            // The sub filter is built only for sub-HO users and only when at least
                            // one filter flag is set. The flags are tested in a fixed order inside
                            // the loop: family, sub family, dealer, current dealer, cross dealer,
                            // team leader, introducer. The first flag that is set decides the
                            // column, and relationshipid is used when none of those is set.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                lnI = 0;
                                lcSubfilter += " and (";
                                // Same blank-terminated walk as the branch list, over
                                // gaSubbranchcode. For example, {"F1", "F2"} with the family flag
                                // gives and (data.family_id = 'F1' or data.family_id = 'F2' ),
                                // with the closing parenthesis added after the loop.
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSubfilter = lcSubfilter + "data.family_id = '" + EscapeClientlistValue(loLdcommon.gaSubbranchcode[lnI]) + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubfilter = lcSubfilter + "data.sub_brokerid = '" + EscapeClientlistValue(loLdcommon.gaSubbranchcode[lnI]) + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubfilter = lcSubfilter + "data.dealer_code = '" + EscapeClientlistValue(loLdcommon.gaSubbranchcode[lnI]) + "'";
                                    }
                                    else if ((loLdcommon.gnCurDealerfilter == 1))
                                    {
                                        lcSubfilter = lcSubfilter + "data.CUR_DEALER_CODE = '" + EscapeClientlistValue(loLdcommon.gaSubbranchcode[lnI]) + "'";
                                    }
                                    else if ((loLdcommon.gnCrossdealerfilter == 1))
                                    {
                                        // Cross-dealer matches the code against either dealer
                                        // column; both tests sit inside the shared parenthesised
                                        // group.
                                        lcSubfilter = lcSubfilter + "data.dealer_code = '" + EscapeClientlistValue(loLdcommon.gaSubbranchcode[lnI]) + "' or data.dealer_code2 = '" + EscapeClientlistValue(loLdcommon.gaSubbranchcode[lnI]) + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubfilter = lcSubfilter + "data.teamleaderid = '" + EscapeClientlistValue(loLdcommon.gaSubbranchcode[lnI]) + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubfilter = lcSubfilter + "data.introducerid = '" + EscapeClientlistValue(loLdcommon.gaSubbranchcode[lnI]) + "'";
                                    }
                                    else
                                    {
                                        lcSubfilter = lcSubfilter + "data.relationshipid = '" + EscapeClientlistValue(loLdcommon.gaSubbranchcode[lnI]) + "'";
                                    }

                                    if ((lnI + 1 <= loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if (((loLdcommon.gaSubbranchcode[lnI + 1]).Trim() != string.Empty))
                                        {
                                            lcSubfilter += " or ";
                                        }

                                        else
                                        {
                                            lcSubfilter += " )";
                                            break;
                                        }

                                    }

                                }
                                // Adds the closing parenthesis when no blank entry ended the loop
                                // early.
                                if (!lcSubfilter.EndsWith(")")) lcSubfilter += " )";

                            }

                        }
                        else
                        {
                            // Non-sub-HO users outside the home branch see only their own branch.
                            tcSubHierarchyFilter = "Where data.branchcode = '" + EscapeClientlistValue(loLdcommon.gcBranchcode) + "'";
                        }

                    }

                }

                string tcClientnamesearchclase = string.Empty;
                string tcClientcodesearchclause = string.Empty;
                // Bounced-contact filtering takes precedence when both print flags are 1.
                // tcClientfilter is caller SQL placed after upper(account.clientcode), so it must
                // carry its own operator and literal. Asterisks become SQL wildcards, so like
                // 'AB*' turns into like 'AB%'.
                if ((tnPrintonlybounced == 1))
                {
                    if ((!string.IsNullOrEmpty(tcClientfilter)))
                    {
                        tcClientcodesearchclause = " and upper(account.clientcode) " + tcClientfilter.Replace("*", "%") + "";
                    }
                    if ((string.IsNullOrEmpty(tcClientnamefilter)))
                    {
                        // Without a name filter, a client qualifies when doc_maintain holds a
                        // bounced entry for it and the firm, dated on or before tdTransactiondate.
                        // The first subquery also requires a bounce type and the second does not;
                        // the two are joined by or.
                        tcClientnamesearchclase += " and (account.clientcode in (";
                        tcClientnamesearchclase += " select distinct contact_bounced from doc_maintain";
                        tcClientnamesearchclase += " where contact_bounce_type is not null";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and cmbccode = '" + EscapeClientlistValue(loLdcommon.gcFirmnumber) + "'";
                        tcClientnamesearchclase += " and contact_bounced is not null";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and contact_bounced = account.clientcode" + tcClientcodesearchclause;
                        // The transaction date is written with the pattern dd/MM/yyyy, and both
                        // sides go through to_date with the rrrr year mask, so the comparison is
                        // by date rather than by text.
                        tcClientnamesearchclase = tcClientnamesearchclase + " and to_date(doc_date,'dd/mm/rrrr') <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/rrrr')";
                        tcClientnamesearchclase += " )";
                        tcClientnamesearchclase += " or account.clientcode in (";
                        tcClientnamesearchclase += " select distinct contact_bounced from doc_maintain";
                        tcClientnamesearchclase += " where contact_bounced is not null";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and cmbccode = '" + EscapeClientlistValue(loLdcommon.gcFirmnumber) + "'";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and contact_bounced = account.clientcode " + tcClientcodesearchclause + " ";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and to_date(doc_date,'dd/mm/rrrr') <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/rrrr')";
                        tcClientnamesearchclase += " )";
                        tcClientnamesearchclase += " )";
                    }
                    else
                    {
                        // With a name filter, each of the two subqueries is followed by tests that
                        // the account's client code and PAN are not null, all inside one outer
                        // parenthesis.
                        tcClientnamesearchclase += " and (account.clientcode in (";
                        tcClientnamesearchclase += " select distinct contact_bounced from doc_maintain";
                        tcClientnamesearchclase += " where contact_bounced is not null";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and cmbccode = '" + EscapeClientlistValue(loLdcommon.gcFirmnumber) + "'";
                        tcClientnamesearchclase += " and contact_bounced is not null";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and contact_bounced = account.clientcode" + tcClientcodesearchclause;
                        tcClientnamesearchclase = tcClientnamesearchclase + " and to_date(doc_date,'dd/mm/rrrr') <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/rrrr')";
                        tcClientnamesearchclase += " )";
                        tcClientnamesearchclase += " and account.clientcode is not null";
                        tcClientnamesearchclase += " and account.pan is not null";
                        tcClientnamesearchclase += " or account.clientcode in (";
                        tcClientnamesearchclase += " select distinct contact_bounced from doc_maintain";
                        tcClientnamesearchclase += " where contact_bounced is not null";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and cmbccode = '" + EscapeClientlistValue(loLdcommon.gcFirmnumber) + "'";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and contact_bounced = account.clientcode " + tcClientcodesearchclause + " ";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and to_date(doc_date,'dd/mm/rrrr') <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/rrrr')";
                        tcClientnamesearchclase += " )";
                        tcClientnamesearchclase += " and account.clientcode is not null";
                        tcClientnamesearchclase += " and account.pan is not null";
                        tcClientnamesearchclase += " )";
                    }

                }
                else if ((tnPrintonlyFailures == 1))
                {
                    // Failure filtering uses the same caller client-code fragment as the bounced
                    // branch.
                    if ((!string.IsNullOrEmpty(tcClientfilter)))
                    {
                        tcClientcodesearchclause = " and upper(account.clientcode) " + tcClientfilter.Replace("*", "%") + "";
                    }
                    if ((string.IsNullOrEmpty(tcClientnamefilter)))
                    {
                        // A client qualifies when onlineauthorisationdetails holds a row for it
                        // and the firm, created on or before tdTransactiondate, whose response
                        // status is anything other than PROCESSED. The doubled closing parenthesis
                        // ends both the subquery and the outer group.
                        tcClientnamesearchclase += " and (account.clientcode in (";
                        tcClientnamesearchclase += " select distinct clientcode from onlineauthorisationdetails";
                        tcClientnamesearchclase += " where clientcode is not null";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and firmnumber = '" + EscapeClientlistValue(loLdcommon.gcFirmnumber) + "'";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and responsestatus not in ('PROCESSED') and clientcode = account.clientcode" + tcClientcodesearchclause;
                        tcClientnamesearchclase = tcClientnamesearchclase + " and to_date(createddate,'dd/mm/rrrr') <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/rrrr')";
                        tcClientnamesearchclase += " ))";
                    }
                    else
                    {
                        // With a name filter, the not-null checks on the account's client code and
                        // PAN sit inside the subquery, before it closes.
                        tcClientnamesearchclase += " and (account.clientcode in (";
                        tcClientnamesearchclase += " select distinct clientcode from onlineauthorisationdetails";
                        tcClientnamesearchclase += " where clientcode is not null";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and firmnumber = '" + EscapeClientlistValue(loLdcommon.gcFirmnumber) + "'";
                        tcClientnamesearchclase = tcClientnamesearchclase + " and responsestatus not in ('PROCESSED') and clientcode = account.clientcode" + tcClientcodesearchclause;
                        tcClientnamesearchclase = tcClientnamesearchclase + " and to_date(createddate,'dd/mm/rrrr') <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/rrrr')";
                        tcClientnamesearchclase += " and account.clientcode is not null";
                        tcClientnamesearchclase += " and account.pan is not null";
                        tcClientnamesearchclase += " ))";
                    }

                }


                // An empty firm filter defaults to the session firm number. A caller filter is
                // used as written, with asterisks turned into percent wildcards, and must begin
                // with its own and.
                if (string.IsNullOrEmpty(tcFirmFilter))
                {
                    tcFirmFilter = " and account.banknumber = '" + EscapeClientlistValue(loLdcommon.gcFirmnumber) + "'";
                }
                else
                {
                    tcFirmFilter = " " + tcFirmFilter.Replace("*", "%") + "";
                }

                //When Client List view for selection..
                switch (Math.Abs(tnAngleselection))
                {
                    // Math.Abs makes -1, -2 and -3 act like 1, 2 and 3; any other value matches no
                    // case, so the query text stays empty. All three cases select the same nine
                    // columns in the same order, so callers get one table shape.
                    case 1:
                        {
                            // The clientlist CTE unions three sources of (clientcode, pan) pairs:
                            // type-A data rows, transaction_details rows for the session financial
                            // year with nonzero units, and sip_details rows for that year. UNION
                            // removes duplicate pairs, so a client found in several sources joins
                            // only once.
                            lcQuerystring += " WITH clientlist AS (";
                            lcQuerystring += " SELECT data.clientcode, data.pan";
                            lcQuerystring += " FROM data";
                            lcQuerystring += " INNER JOIN account_type_master ON data.ACCOUNT_TYPE = account_type_master.ACCOUNT_TYPE";
                            lcQuerystring += " AND account_type_master.AC_TYPE = 'A'";
                            // The firm filter starts with and, so it extends the preceding join
                            // condition, and the hierarchy filter then supplies the where.
                            // Replacing account. with data. points the firm filter at a table
                            // present in this subquery.
                            lcQuerystring = lcQuerystring + " " + tcFirmFilter.Replace("account.", "data.") + " " + tcSubHierarchyFilter;
                            lcQuerystring += " UNION";
                            lcQuerystring += " SELECT trx.clientcode, trx.pan";
                            lcQuerystring += " FROM transaction_details trx";
                            lcQuerystring += " INNER JOIN data ON data.clientcode = trx.clientcode AND data.pan = trx.pan";
                            lcQuerystring = lcQuerystring + " AND trx.financialyear = " + loLdcommon.gnFinancialyear.ToString() + " ";
                            lcQuerystring += " AND nvl(trx.units,0) <> 0";
                            // Rewrites both filters onto the trx alias so the same firm and branch
                            // rules apply to transaction rows; in the EXISTS form, data.pan
                            // becomes trx.pan.
                            lcQuerystring = lcQuerystring + " " + tcFirmFilter.Replace("account.", "trx.") + " " + tcSubHierarchyFilter.Replace("data.", "trx.");
                            lcQuerystring += " UNION";
                            lcQuerystring += " SELECT trx.clientcode, trx.pan";
                            lcQuerystring += " FROM sip_details trx";
                            lcQuerystring += " INNER JOIN data ON data.clientcode = trx.clientcode AND data.pan = trx.pan";
                            lcQuerystring = lcQuerystring + " AND trx.financialyear = " + loLdcommon.gnFinancialyear.ToString() + " ";
                            lcQuerystring = lcQuerystring + " " + tcFirmFilter.Replace("account.", "trx.") + " " + tcSubHierarchyFilter.Replace("data.", "trx.");
                            lcQuerystring += " )";
                            // banknumber, flg and sb_acno come back empty, and BLOCK and transmode
                            // are fixed at Y. name joins clientname and extra_col3 with a space.
                            lcQuerystring += " SELECT '' as banknumber,rtrim(ltrim(data.clientcode )) as clientcode,";
                            lcQuerystring += " 'Y' as BLOCK,rtrim(ltrim(account.clientname)) || ' ' || rtrim(ltrim(NVL(account.extra_col3,''))) as name, ";
                            lcQuerystring += " 'Y' as  transmode, ";
                            lcQuerystring += " '' as  flg, '' as sb_acno,rtrim(ltrim(account.pan)) as pan,rtrim(ltrim(account.extra_col18)) as fantasyname  ";
                            lcQuerystring += " FROM data";
                            lcQuerystring += " INNER JOIN account ON data.BANKNUMBER = account.banknumber AND data.clientcode = account.clientcode";
                            lcQuerystring += " INNER JOIN account_type_master ON data.ACCOUNT_TYPE = account_type_master.ACCOUNT_TYPE";
                            lcQuerystring += " INNER JOIN CITY_MASTER ON data.BRANCH_CITY = CITY_MASTER.CITY_CODE";
                            lcQuerystring += " left outer join dependents_details on";
                            lcQuerystring += " data.pan = dependents_details.dependent_pan and dependents_details.first_holder_pan = account.pan";
                            // Joining clientlist keeps only clients found in one of the three
                            // sources. Branch filtering was already applied inside the CTE, so it
                            // is not repeated in the outer where.
                            lcQuerystring += " INNER JOIN clientlist ON clientlist.clientcode = data.clientcode AND clientlist.pan = data.pan";
                            lcQuerystring += " WHERE account_type_master.AC_TYPE = 'A'";
                            // The prebuilt bounced or failure clause is added only when its flag
                            // is set; it begins with and, so it follows the fixed where condition.
                            if ((tnPrintonlybounced == 1 || tnPrintonlyFailures == 1))
                            {
                                lcQuerystring = lcQuerystring + " " + tcClientnamesearchclase + " ";
                            }
                            // The name filter, firm filter, main string and sub string are caller
                            // SQL appended as they stand, so each must read as a continuation of
                            // the where clause. A null or empty fragment adds nothing. The sub
                            // filter comes last, just before ORDER BY.
                            lcQuerystring = lcQuerystring + " " + tcClientnamefilter + " ";
                            lcQuerystring = lcQuerystring + " " + tcFirmFilter + " ";
                            lcQuerystring = lcQuerystring + tcMainstring + tcSubstring + lcSubfilter;
                            lcQuerystring += " ORDER BY name";
                            break;
                        }

                    // Case 3 limits the list to clients in tmpresult for the session firm whose
                    // next purchase date is set and falls on or before tdTransactiondate.
                    case 3:
                        {
                            //List of clients with next purchase date for PFMS.. 
                            lcQuerystring += " WITH clientlist AS (";
                            lcQuerystring += " SELECT DISTINCT clientcode, pan";
                            lcQuerystring += " FROM tmpresult";
                            lcQuerystring += " WHERE next_purchasedate is not null";
                            lcQuerystring = lcQuerystring + " AND banknumber = '" + EscapeClientlistValue(loLdcommon.gcFirmnumber) + "'";
                            // This mask uses yyyy rather than rrrr, matching the dd/MM/yyyy text
                            // written for the transaction date.
                            lcQuerystring = lcQuerystring + " AND to_date(next_purchasedate,'dd/mm/yyyy') <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')";
                            lcQuerystring += " )";
                            lcQuerystring += " SELECT '' as banknumber,rtrim(ltrim(data.clientcode )) as clientcode,";
                            lcQuerystring += " 'Y' as BLOCK,rtrim(ltrim(account.clientname)) || ' ' || rtrim(ltrim(NVL(account.extra_col3,''))) as name, ";
                            lcQuerystring += " 'Y' as  transmode, ";
                            lcQuerystring += " '' as  flg, '' as sb_acno,rtrim(ltrim(account.pan)) as pan,rtrim(ltrim(account.extra_col18)) as fantasyname  ";
                            lcQuerystring += " FROM data";
                            lcQuerystring += " INNER JOIN account ON data.BANKNUMBER = account.banknumber AND data.clientcode = account.clientcode";
                            lcQuerystring += " INNER JOIN account_type_master ON data.ACCOUNT_TYPE = account_type_master.ACCOUNT_TYPE";
                            lcQuerystring += " INNER JOIN CITY_MASTER ON data.BRANCH_CITY = CITY_MASTER.CITY_CODE";
                            lcQuerystring += " INNER JOIN clientlist ON clientlist.clientcode = data.clientcode AND clientlist.pan = data.pan";
                            lcQuerystring += " left outer join dependents_details on";
                            lcQuerystring += " data.pan = dependents_details.dependent_pan and dependents_details.first_holder_pan = account.pan";
                            lcQuerystring += " WHERE account_type_master.AC_TYPE = 'A'";
                            // Substring(5) drops the five-letter where keyword from any of the
                            // three hierarchy filter forms so the rest can follow and. For
                            // example, Where data.branchcode = 'X' becomes and data.branchcode =
                            // 'X'.
                            if (tcSubHierarchyFilter != "") lcQuerystring += " and" + tcSubHierarchyFilter.Substring(5);
                            if ((tnPrintonlybounced == 1 || tnPrintonlyFailures == 1))
                            {
                                lcQuerystring = lcQuerystring + " " + tcClientnamesearchclase + " ";
                            }
                            lcQuerystring = lcQuerystring + " " + tcClientnamefilter + " ";
                            lcQuerystring = lcQuerystring + " " + tcFirmFilter + " ";
                            lcQuerystring = lcQuerystring + tcMainstring + tcSubstring + lcSubfilter;
                            lcQuerystring += " ORDER BY name";
                            break;
                        }

                    // Case 2 lists every client of account type A, with no source restriction
                    // beyond the filters.
                    case 2:
                        {
                            lcQuerystring += " SELECT '' as banknumber,rtrim(ltrim(data.clientcode )) as clientcode,";
                            lcQuerystring += " 'Y' as BLOCK,rtrim(ltrim(account.clientname)) || ' ' || rtrim(ltrim(NVL(account.extra_col3,''))) as name, ";
                            lcQuerystring += " 'Y' as  transmode, ";
                            lcQuerystring += " '' as  flg, '' as sb_acno,rtrim(ltrim(account.pan)) as pan,rtrim(ltrim(account.extra_col18)) as fantasyname  ";
                            lcQuerystring += " FROM data";
                            lcQuerystring += " INNER JOIN account ON data.BANKNUMBER = account.banknumber AND data.clientcode = account.clientcode";
                            lcQuerystring += " INNER JOIN account_type_master ON data.ACCOUNT_TYPE = account_type_master.ACCOUNT_TYPE";
                            lcQuerystring += " INNER JOIN CITY_MASTER ON data.BRANCH_CITY = CITY_MASTER.CITY_CODE";
                            // A join on 1=2 matches no row, so joint_holder_details contributes no
                            // matched data and cannot multiply the data rows.
                            lcQuerystring += " left join joint_holder_details on 1=2";
                            lcQuerystring += " left outer join dependents_details on";
                            lcQuerystring += " data.pan = dependents_details.dependent_pan and dependents_details.first_holder_pan = account.pan";
                            lcQuerystring += " WHERE account_type_master.AC_TYPE = 'A'";
                            if (tcSubHierarchyFilter != "") lcQuerystring += " and" + tcSubHierarchyFilter.Substring(5);
                            if ((tnPrintonlybounced == 1 || tnPrintonlyFailures == 1))
                            {
                                lcQuerystring = lcQuerystring + " " + tcClientnamesearchclase + " ";
                            }
                            lcQuerystring = lcQuerystring + " " + tcClientnamefilter + " ";
                            lcQuerystring = lcQuerystring + " " + tcFirmFilter + " ";
                            lcQuerystring = lcQuerystring + tcMainstring + tcSubstring + lcSubfilter;
                            lcQuerystring += " ORDER BY name";
                            break;
                        }
                }

                // The adapter is kept on the shared ldclasslibrary object; the finally block
                // disposes it and clears the field.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuerystring, loLdcommon.gcConn);
                int lnFill = loLdcommon.moDataadapter.Fill(loclientventable);
                // On success gcErrormessage carries the row count, for example Rows Affected12 for
                // twelve rows, so a non-empty message alone does not signal an error.
                loLdcommon.gcErrormessage = "Rows Affected" + loclientventable.Rows.Count;
                // Because the query text is cleared after the fill, the catch block logs the full
                // SQL only for errors raised before this point.
                lcQuerystring = null;
                // The connection is closed before returning, and the finally block disposes it as
                // well.
                if ((loLdcommon.gcConn.State == ConnectionState.Open))
                {

                    loLdcommon.gcConn.Close();

                }
                return loclientventable;

            }
            catch (Exception ex)
            {
                //Part of Reflection to allow client app to see line where error occurred in 3Layer Option ON.
                int nLineNo = 0;
                if ((System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line")))
                {
                    if ((System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line").Index > 0))
                    {
                        Int32.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6), "^\\d+").Value, out nLineNo);
                    }

                }

                // The message combines the exception text, this method's name and the parsed line
                // number.
                loLdcommon.gcErrormessage = "Error:" + ex.Message + Environment.NewLine + "Errorlocation:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "Line No:" + nLineNo;
                if ((loLdcommon.gcConn.State == (ConnectionState.Open)))
                {
                    loLdcommon.gcConn.Close();

                }

                // The log entry gets the user id and login IP joined without a separator, plus the
                // query text if it is still set.
                loLdcommon.WriteToErrorLog("Error location:" + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuerystring);
                return null;
            }
            finally
            {
                //Function cleanup to release all objects
                if (loLdcommon.moDataadapter != null)
                {
                    // The finally block runs on every exit, including the early returns after the
                    // guards. After any call both moDataadapter and gcConn are null, so the caller
                    // must supply a new open connection before calling again.
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            } // finish
        }

        /// <summary>
        /// Doubles each single quote so a value fits inside a quoted SQL literal; for example,
        /// O'Neil becomes O''Neil. Null is returned as null, which string concatenation renders as
        /// empty text.
        /// </summary>
        private static string EscapeClientlistValue(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

    }
}
