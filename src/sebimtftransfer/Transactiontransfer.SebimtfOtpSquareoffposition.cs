/*
 * Builds one Oracle SQL query as text from the shared context object loLdcommon and the call's
 * parameters, runs it through an OracleDataAdapter and hands back the filled DataTable, or null
 * with a message in gcErrormessage. The query joins four row groups tagged in the grp column. 'A'
 * nets MTF trades and pledges per client and scrip for a date. 'B' reads the estimate summary, 'C'
 * reads the latest square-off summary and 'D' reads opening positions. Branch and hierarchy
 * clauses are built first and spliced into groups A and D. The finally block disposes and nulls
 * both the adapter and gcConn on every exit, so each call needs a newly assigned open connection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using riskdetails;
using Microsoft.VisualBasic;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BLL.BllDisposable
    {
        /// <summary>
        /// tdTransactiondate is the position date for group A, and tdSquareoffdate is used only
        /// when tnIgnoreOpening is non-zero. tcSettlementfilter is spliced verbatim into group B
        /// alone. tcStatuscheck picks the branch process-status rule, and a null value throws at
        /// Trim and ends in the catch block. The method returns null for a closed connection, a
        /// 32-bit process on a 64-bit OS, an empty result or any exception.
        /// </summary>
        public System.Data.DataTable SebimtfOtpSquareoffposition(Ldcommon.ldclasslibrary loLdcommon, DateTime tdTransactiondate, string tcSettlementfilter, int tnIgnoreOpening, System.DateTime tdSquareoffdate, string tcStatuscheck)
        {
            string lcSqlcmd = string.Empty;
            // Created up front and returned to the caller, who then owns it; it is disposed here
            // only when the query yields no rows.
            System.Data.DataTable loDatatable = new System.Data.DataTable();
            string lcSubbranchcode = string.Empty;
            string lcSubbranchcode1 = string.Empty;
            try
            {
                // Check database connection
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    // This early return still passes through the finally block, so the connection
                    // object is disposed and gcConn becomes null even though it was never open.
                    loLdcommon.gcErrormessage = "Connection not open, Please try.";
                    return null;
                }

                // Rejects a 32-bit process running on a 64-bit OS, closing the connection before
                // returning null.
                if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Firm Configure for X64 Mode. Please Enable for ( - Use Firm 64Bit Environment - ) For Application.";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                lcSubbranchcode = string.Empty;
                lcSubbranchcode1 = string.Empty;
                // Only branch ids starting with "H" other than "HO" narrow the query; "HO" and all
                // other ids leave both clauses empty and see every branch of the firm. An empty
                // gcBranchid makes Substring throw, and control goes to the catch block.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "HO")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            lcSubbranchcode = "  and M.branch_code in    (";
                            // Builds an IN list of branch codes, each prefixed with 'H' and with
                            // single quotes doubled, and stops at the first blank entry after the
                            // current one. For example, gaSubbranchho {"01","02",""} gives "and
                            // M.branch_code in (  'H01',   'H02')": "02" is non-blank so a comma
                            // follows 'H01', then the blank third entry closes the list and
                            // breaks.
                            for (int branchcnt = 0; branchcnt <= (loLdcommon.gaSubbranchho.Length - 1); branchcnt++)
                            {
                                lcSubbranchcode = lcSubbranchcode + "  'H" + (loLdcommon.gaSubbranchho[branchcnt] ?? string.Empty).Replace("'", "''") + "'";
                                if (branchcnt + 1 <= (loLdcommon.gaSubbranchho.Length - 1))
                                {
                                    if (loLdcommon.gaSubbranchho[branchcnt + 1].Trim() != string.Empty)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + ", ";
                                    }
                                    else
                                    {
                                        lcSubbranchcode = lcSubbranchcode + ")";
                                        break;
                                    }
                                }
                            }
                            // Closes the list when the loop ran to the last element without
                            // meeting a blank entry and breaking.
                            if (!lcSubbranchcode.EndsWith(")")) lcSubbranchcode = lcSubbranchcode + ")";

                            // The hierarchy clause is built only when a hierarchy filter flag is
                            // set, and it is applied only to group D (opening positions). It is
                            // not applied to group A, which uses the branch clause.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                // Exactly one column is compared per entry, chosen in the order
                                // family, sub_family, cust_dealer, cur_dealer, teamleader,
                                // introducer, and relationship as the fallback. Note that
                                // cur_dealer is tested before teamleader.
                                int branchcnt = 0;
                                lcSubbranchcode1 = lcSubbranchcode1 + "   AND (";
                                for (branchcnt = 0; branchcnt <= (loLdcommon.gaSubbranchcode.Length - 1); branchcnt++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        // Values are appended without quotes, so each comparison
                                        // reads as a bare value, e.g. "M.family= 12".
                                        lcSubbranchcode1 = lcSubbranchcode1 + " M.family= " + loLdcommon.gaSubbranchcode[branchcnt] + " ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchcode1 = lcSubbranchcode1 + "   M.sub_family = " + loLdcommon.gaSubbranchcode[branchcnt] + " ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubbranchcode1 = lcSubbranchcode1 + "   M.cust_dealer= " + loLdcommon.gaSubbranchcode[branchcnt] + " ";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchcode1 = lcSubbranchcode1 + "   M.cur_dealer= " + loLdcommon.gaSubbranchcode[branchcnt] + " ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchcode1 = lcSubbranchcode1 + "   M.teamleader= " + loLdcommon.gaSubbranchcode[branchcnt] + " ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchcode1 = lcSubbranchcode1 + "   M.introducer= " + loLdcommon.gaSubbranchcode[branchcnt] + " ";
                                    }
                                    else
                                    {
                                        lcSubbranchcode1 = lcSubbranchcode1 + "   M.relationship= " + loLdcommon.gaSubbranchcode[branchcnt] + " ";
                                    }

                                    // Entries are joined with OR under the same blank-stop rule as
                                    // the branch list. For example, with gnDealerfilter = 1 and
                                    // {"5","7"} the result is "AND (   M.cust_dealer= 5  OR
                                    // M.cust_dealer= 7 )".
                                    if (branchcnt + 1 <= (loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchcode[branchcnt + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchcode1 = lcSubbranchcode1 + " OR ";
                                        }
                                        else
                                        {
                                            lcSubbranchcode1 = lcSubbranchcode1 + ")";
                                            break;
                                        }
                                    }
                                }
                                // Closes the parenthesis when the loop reached the end of the
                                // array without breaking.
                                if (!lcSubbranchcode1.EndsWith(")")) lcSubbranchcode1 = lcSubbranchcode1 + ")";
                            }
                        }
                        else
                        {
                            // Without the sub-HO setting, the query is restricted to the single
                            // branch in gcBranchcode, with its quotes doubled.
                            lcSubbranchcode = "  and M.branch_code ='" + (loLdcommon.gcBranchcode ?? string.Empty).Replace("'", "''") + "'";
                        }
                    }
                }

                // Quotes are doubled once here because the firm number is embedded as a literal in
                // several places below.
                string lcFirmnumber = (loLdcommon.gcFirmnumber ?? string.Empty).Replace("'", "''");

                lcSqlcmd = string.Empty;
                // Group A pivots the inner rows by position_type: DECODE routes net_qty into
                // opening ('O'), traded ('T') and square-off ('S') columns. net_qty is the sum
                // over all types for each client and scrip key.
                lcSqlcmd = lcSqlcmd + " SELECT 'A' grp, M.branch_code, M.cl_code, M.cl_name, A.scrip_cd, A.series, A.isin, A.settlement_type, " + "        SUM (DECODE (A.position_type, 'O', A.net_qty, 0)) opening_qty, SUM (DECODE (A.position_type, 'T', A.net_qty, 0)) traded_qty, " + "        SUM (DECODE (A.position_type, 'S', A.net_qty, 0)) squareoff_qty, SUM (A.net_qty) net_qty " + "   FROM ( ";
                // Both dates are formatted with the invariant culture as dd/MMM/yyyy to match
                // Oracle's DD/MON/YYYY mask. The 'O' rows carry tnIgnoreOpening as ignore_opening
                // so that the outer WHERE can drop them.
                lcSqlcmd = lcSqlcmd + "  SELECT 'O' position_type, TO_DATE ('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', 'DD/MON/YYYY') position_date, " + tnIgnoreOpening.ToString() + " ignore_opening, ";
                // Buys (sell_buy = 1) add qty and any other value subtracts, so buying 100 and
                // selling 40 nets 60. Rows are kept per trade_date so that the outer date test can
                // separate history from the day itself.
                lcSqlcmd = lcSqlcmd + "         T.cl_code, T.scrip_cd, T.series, T.isin, T.settlement_type, T.trade_date, " + "         SUM (DECODE (T.sell_buy, 1, T.qty, -1 * T.qty)) net_qty " + "    FROM mtf_transaction T " + "   WHERE T.pro_cli_oid = 'C' " + "   GROUP BY T.cl_code, T.scrip_cd, T.series, T.isin, T.settlement_type, T.trade_date ";
                lcSqlcmd = lcSqlcmd + "  UNION ALL ";
                lcSqlcmd = lcSqlcmd + "  SELECT 'T' position_type, TO_DATE ('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', 'DD/MON/YYYY') position_date, 0 ignore_opening, ";
                lcSqlcmd = lcSqlcmd + "         T.cl_code, T.scrip_cd, T.series, T.isin, T.settlement_type, T.trade_date, " + "         SUM (DECODE (T.sell_buy, 1, T.qty, -1 * T.qty)) net_qty " + "    FROM mtf_transaction T " + "   WHERE T.pro_cli_oid = 'C' " + "   GROUP BY T.cl_code, T.scrip_cd, T.series, T.isin, T.settlement_type, T.trade_date ";
                lcSqlcmd = lcSqlcmd + "  UNION ALL ";
                lcSqlcmd = lcSqlcmd + "  SELECT 'T' position_type, TO_DATE ('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', 'DD/MON/YYYY') position_date, 0 ignore_opening, ";
                // Pledge transactions count as traded rows; pledge_date is aliased to trade_date
                // so the same date test applies to them.
                lcSqlcmd = lcSqlcmd + "         T.cl_code, T.scrip_cd, T.series, T.isin, T.settlement_type, T.pledge_date trade_date, " + "         SUM (DECODE (T.sell_buy, 1, T.qty, -1 * T.qty)) net_qty " + "    FROM mtf_pledge_transaction T " + "   WHERE T.pro_cli_oid = 'C' " + "   GROUP BY T.cl_code, T.scrip_cd, T.series, T.isin, T.settlement_type, T.pledge_date ";
                lcSqlcmd = lcSqlcmd + "  UNION ALL ";
                // With opening positions included, an 'S' branch over the same transactions is
                // added at the transaction date. Otherwise a further 'T' branch dated
                // tdSquareoffdate is used, so trades on the square-off date count as traded.
                if (tnIgnoreOpening == 0)
                {
                    lcSqlcmd = lcSqlcmd + "  SELECT 'S' position_type, TO_DATE ('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', 'DD/MON/YYYY') position_date, 0 ignore_opening, ";
                    lcSqlcmd = lcSqlcmd + "         T.cl_code, T.scrip_cd, T.series, T.isin, T.settlement_type, T.trade_date, " + "         SUM (DECODE (T.sell_buy, 1, T.qty, -1 * T.qty)) net_qty " + "    FROM mtf_transaction T " + "   WHERE T.pro_cli_oid = 'C' " + "   GROUP BY T.cl_code, T.scrip_cd, T.series, T.isin, T.settlement_type, T.trade_date ";
                }
                else
                {
                    lcSqlcmd = lcSqlcmd + "  SELECT 'T' position_type, TO_DATE ('" + tdSquareoffdate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', 'DD/MON/YYYY') position_date, 0 ignore_opening, ";
                    lcSqlcmd = lcSqlcmd + "         T.cl_code, T.scrip_cd, T.series, T.isin, T.settlement_type, T.trade_date, " + "         SUM (DECODE (T.sell_buy, 1, T.qty, -1 * T.qty)) net_qty " + "    FROM mtf_transaction T " + "   WHERE T.pro_cli_oid = 'C' " + "   GROUP BY T.cl_code, T.scrip_cd, T.series, T.isin, T.settlement_type, T.trade_date ";
                }
                // The date rule splits each branch: 'O' rows keep only trades before
                // position_date, and all other rows keep only trades dated exactly position_date.
                // 'O' rows are also dropped entirely when ignore_opening is non-zero. So with
                // tnIgnoreOpening = 0, a trade from an earlier day lands in opening_qty, while a
                // trade on the transaction date passes both the 'T' and the 'S' branches.
                lcSqlcmd = lcSqlcmd + "        ) A, client1 M " + "  WHERE A.cl_code = M.cl_code " + "    AND (A.position_type <> 'O' OR A.ignore_opening = 0) " + "    AND ((A.position_type = 'O' AND A.trade_date < A.position_date) OR (A.position_type <> 'O' AND A.trade_date = A.position_date)) ";
                lcSqlcmd = lcSqlcmd + "    AND M.firm_number = '" + lcFirmnumber + "'" + lcSubbranchcode;
                // Drops client and settlement pairs that already have a square-off summary row for
                // the transaction date.
                lcSqlcmd = lcSqlcmd + "    AND M.brok_sub_applicable = 'Y' " + "    AND NOT EXISTS (SELECT 1 FROM FCPCOMMODITYESTIMATESQOFFSUMMARY RR " + "                     WHERE RR.clicode_mtf = M.cl_code AND RR.settlement_type_mtf = A.settlement_type ";
                lcSqlcmd = lcSqlcmd + "                       AND RR.trade_date = TO_DATE ('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "', 'DD/MON/YYYY')) ";
                lcSqlcmd = lcSqlcmd + "    AND M.pro_cli = 'C' ";
                // For status "0", the branch must have a client process row whose processed_flag
                // is 'N' or null. For "1", the flag must be 'Y'. Any other value also requires
                // risk_process = 'Y' alongside an unprocessed flag.
                if ((tcStatuscheck.Trim()) == "0")
                {
                    lcSqlcmd = lcSqlcmd + "    AND EXISTS (SELECT 1 FROM ism_participantprocessstatus1 S WHERE S.branch_code = M.branch_code AND " + "NVL (S.processed_flag, 'N') = 'N'" + " AND " + "S.pro_cli = 'C'" + ") ";
                    // Excludes clients listed as custodians whose status is anything other than
                    // 'I', compared case-insensitively.
                    lcSqlcmd = lcSqlcmd + "    AND M.cl_code NOT IN (SELECT CUSTODIAN_CLICODE FROM vw_ISM_CUSTODIANSETTING T1 WHERE T1.CUSTODIAN_CLICODE = M.cl_code AND upper(CUSTODIAN_STATUS) <> 'I') ";
                }
                else if ((tcStatuscheck.Trim()) == "1")
                {
                    lcSqlcmd = lcSqlcmd + "    AND EXISTS (SELECT 1 FROM ism_participantprocessstatus1 S WHERE S.branch_code = M.branch_code AND " + "S.processed_flag = 'Y'" + " AND " + "S.pro_cli = 'C'" + ") ";
                    lcSqlcmd = lcSqlcmd + "    AND M.cl_code NOT IN (SELECT CUSTODIAN_CLICODE FROM vw_ISM_CUSTODIANSETTING T1 WHERE T1.CUSTODIAN_CLICODE = M.cl_code AND upper(CUSTODIAN_STATUS) <> 'I') ";
                }
                else
                {
                    lcSqlcmd = lcSqlcmd + "    AND EXISTS (SELECT 1 FROM ism_participantprocessstatus1 S WHERE S.branch_code = M.branch_code AND " + "S.risk_process = 'Y'" + " AND " + "NVL (S.processed_flag, 'N') = 'N'" + " AND " + "S.pro_cli = 'C'" + ") ";
                    lcSqlcmd = lcSqlcmd + "    AND M.cl_code NOT IN (SELECT CUSTODIAN_CLICODE FROM vw_ISM_CUSTODIANSETTING T1 WHERE T1.CUSTODIAN_CLICODE = M.cl_code AND upper(CUSTODIAN_STATUS) <> 'I') ";
                }
                lcSqlcmd = lcSqlcmd + "  GROUP BY M.branch_code, M.cl_code, M.cl_name, A.scrip_cd, A.series, A.isin, A.settlement_type " + "  UNION ALL ";
                // Group B takes POSITION2 from the estimate summary as net_qty, with the three
                // breakdown columns fixed at zero. It is not restricted by the branch or hierarchy
                // clauses.
                lcSqlcmd = lcSqlcmd + " SELECT 'B' grp, M.branch_code, M.cl_code, M.cl_name, R.scrip_cd, R.series, R.isin, R.settlement_type_mtf settlement_type, " + "        0 opening_qty, 0 traded_qty, 0 squareoff_qty, SUM (R.POSITION2) net_qty " + "   FROM FCPCOMMODITYESTIMATESUMMARY R, client1 M " + "  WHERE R.clicode_mtf = M.cl_code ";
                // tcSettlementfilter is appended as raw SQL, so it must be empty or begin with its
                // own AND.
                lcSqlcmd = lcSqlcmd + "    AND M.firm_number = '" + lcFirmnumber + "'" + tcSettlementfilter + " ";
                lcSqlcmd = lcSqlcmd + "    AND M.brok_sub_applicable = 'Y' " + "    AND M.pro_cli = 'C' ";
                if ((tcStatuscheck.Trim()) == "0")
                {
                    lcSqlcmd = lcSqlcmd + "    AND EXISTS (SELECT 1 FROM ism_participantprocessstatus1 S WHERE S.branch_code = M.branch_code AND " + "NVL (S.processed_flag, 'N') = 'N'" + " AND " + "S.pro_cli = 'C'" + ") ";
                    // Status "0" keeps summary rows with non-zero POSITION1, while the other two
                    // modes test POSITION2.
                    lcSqlcmd = lcSqlcmd + "    AND R.POSITION1 <> 0 ";
                }
                else if ((tcStatuscheck.Trim()) == "1")
                {
                    lcSqlcmd = lcSqlcmd + "    AND EXISTS (SELECT 1 FROM ism_participantprocessstatus1 S WHERE S.branch_code = M.branch_code AND " + "S.processed_flag = 'Y'" + " AND " + "S.pro_cli = 'C'" + ") ";
                    lcSqlcmd = lcSqlcmd + "    AND R.POSITION2 <> 0 ";
                }
                else
                {
                    lcSqlcmd = lcSqlcmd + "    AND EXISTS (SELECT 1 FROM ism_participantprocessstatus1 S WHERE S.branch_code = M.branch_code AND " + "S.risk_process = 'Y'" + " AND " + "NVL (S.processed_flag, 'N') = 'N'" + " AND " + "S.pro_cli = 'C'" + ") ";
                    lcSqlcmd = lcSqlcmd + "    AND R.POSITION2 <> 0 ";
                }
                lcSqlcmd = lcSqlcmd + "  GROUP BY M.branch_code, M.cl_code, M.cl_name, R.scrip_cd, R.series, R.isin, R.settlement_type_mtf " + "  UNION ALL ";
                // Group C reports POSITION1 as squareoff_qty and POSITION5 as net_qty from the
                // square-off summary. It has no branch, status or custodian filter.
                lcSqlcmd = lcSqlcmd + " SELECT 'C' grp, M.branch_code, M.cl_code, M.cl_name, RR.scrip_cd, RR.series, RR.isin, RR.settlement_type_mtf settlement_type, " + "        0 opening_qty, 0 traded_qty, SUM (RR.POSITION1) squareoff_qty, SUM (RR.POSITION5) net_qty " + "   FROM FCPCOMMODITYESTIMATESQOFFSUMMARY RR, client1 M " + "  WHERE RR.clicode_mtf = M.cl_code ";
                lcSqlcmd = lcSqlcmd + "    AND M.firm_number = '" + lcFirmnumber + "'";
                // Only rows at the single latest trade_date found across all of the firm's clients
                // are kept, not a per-client latest date.
                lcSqlcmd = lcSqlcmd + "    AND RR.trade_date = (SELECT MAX (S.trade_date) FROM FCPCOMMODITYESTIMATESQOFFSUMMARY S, client1 C " + "                          WHERE S.clicode_mtf = C.cl_code ";
                lcSqlcmd = lcSqlcmd + "                            AND C.firm_number = '" + lcFirmnumber + "'";
                lcSqlcmd = lcSqlcmd + ") " + "  GROUP BY M.branch_code, M.cl_code, M.cl_name, RR.scrip_cd, RR.series, RR.isin, RR.settlement_type_mtf " + "  UNION ALL " + " SELECT 'D' grp, M.branch_code, M.cl_code, M.cl_name, P.scrip_cd, P.series, P.isin, P.settlement_type, ";
                // Group D reports opening_qty both as its own column and as net_qty. When openings
                // are ignored, every quantity is zero, but rows are still returned for each key.
                if (tnIgnoreOpening == 0)
                {
                    lcSqlcmd = lcSqlcmd + "        SUM (P.opening_qty) opening_qty, 0 traded_qty, 0 squareoff_qty, ";
                    lcSqlcmd = lcSqlcmd + "        SUM (P.opening_qty) net_qty ";
                }
                else
                {
                    lcSqlcmd = lcSqlcmd + "        0 opening_qty, ";
                    lcSqlcmd = lcSqlcmd + "        0 traded_qty, ";
                    lcSqlcmd = lcSqlcmd + "        0 squareoff_qty, ";
                    lcSqlcmd = lcSqlcmd + "        0 ";
                    lcSqlcmd = lcSqlcmd + "        net_qty ";
                    lcSqlcmd = lcSqlcmd + " ";
                }
                lcSqlcmd = lcSqlcmd + "   FROM mtf_opening_position P, client1 M " + "  WHERE P.cl_code = M.cl_code ";
                lcSqlcmd = lcSqlcmd + "    AND M.firm_number = '" + lcFirmnumber + "'" + lcSubbranchcode1;
                lcSqlcmd = lcSqlcmd + "    AND M.cl_code NOT IN (SELECT CUSTODIAN_CLICODE FROM vw_ISM_CUSTODIANSETTING T1 WHERE T1.CUSTODIAN_CLICODE = M.cl_code AND upper(CUSTODIAN_STATUS) <> 'I') ";
                // Both the client master and the opening-position row must belong to the firm.
                lcSqlcmd = lcSqlcmd + "    AND P.firm_number = '" + lcFirmnumber + "'";
                // The final ORDER BY applies to the whole union, so rows come out in group order
                // A, B, C, D, then by branch, client and scrip.
                lcSqlcmd = lcSqlcmd + "  GROUP BY M.branch_code, M.cl_code, M.cl_name, P.scrip_cd, P.series, P.isin, P.settlement_type " + "  ORDER BY grp, branch_code, cl_code, scrip_cd ";

                // The adapter is stored on loLdcommon so the finally block can dispose it
                // whichever path is taken.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                int lnFilled = loLdcommon.moDataadapter.Fill(loDatatable);
                // An empty result is treated as a failure: the message is set, the connection is
                // closed, the table is disposed and null is returned.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Record found ";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    lcSqlcmd = null;
                    loDatatable.Dispose();
                    loDatatable = null;
                    return null;
                }
                // The connection is closed before returning; the filled table is held in memory
                // and needs no open connection.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlcmd = null;
                return loDatatable;
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                // A line number is extracted only when the stack trace matches this pattern at a
                // non-zero index; otherwise it stays 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":\w\w\d{1,6}"))
                {
                    if (Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":\w\w\d{1,6}").Index) > 0)
                    {
                        // Adding 6 skips the ":line " prefix, and the rest of the stack trace from
                        // that point is converted to an integer.
                        lnLinenumber = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(@":line", 0) + 6));
                    }
                }
                // The message joins the exception text, the current method's name and the
                // extracted line number.
                loLdcommon.gcErrormessage = "Error in " + ex.Message + System.Environment.NewLine + "File & Method" + System.Reflection.MethodBase.GetCurrentMethod().Name + "Linenumber -" + lnLinenumber.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log receives the SQL text as built so far, which may be only partly built if
                // the failure occurred while building it; user id and login address are
                // concatenated into one argument.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcmd);
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns. The adapter and connection are
                // disposed and both fields are set to null, so callers must assign a new open
                // gcConn before calling this method or any other that uses loLdcommon.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }

        }
    }
}
