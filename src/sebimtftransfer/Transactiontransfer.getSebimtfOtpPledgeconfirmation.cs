using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Timers;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using sebimtftransfer;
namespace sebimtftransfer
{
    public partial class Transactiontransfer : BLL.BllDisposable
    {
        /// <summary>
        /// Builds and runs the margin-trading pledge confirmation report for one firm over
        /// tdStartdate to tdEnddate. It returns the filled DataTable, or null on any validation
        /// failure, empty first query or exception. In every case gcErrormessage carries the
        /// outcome text, and the connection held in loLdcommon is closed and disposed in the
        /// finally block, so the caller must open a fresh connection before the next call.
        /// </summary>
        public System.Data.DataTable getSebimtfOtpPledgeconfirmation(int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, System.DateTime tdStartdate, System.DateTime tdEnddate, int tnOptiontype, int tnAdjustnextdayselling, System.DateTime tdNextdate, int tnIgnorenbfcclient, int tnIgnorenriclient, int tnIgnoresebimtfclient, int tnIgnoreNriuccflag)
        {
            // Declared outside the try so the catch block can pass the last SQL text built to
            // WriteToErrorLog. After the output query runs it is set to null, so errors raised
            // later log no SQL.
            string lcSql = System.String.Empty;
            try
            {
                // The method never opens the connection itself; the caller must hand it over
                // already open. A closed or broken connection returns null here without touching
                // gcConn, although the finally block still disposes it.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(1);
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused before any query runs. A 32-bit OS
                // skips this check entirely.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(205);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                string lcWherestr = "";
                string angle2 = "";
                // The branch filter is only built when the first character of gcBranchid matches
                // one value and gcBranchid is not a second, specific value. Substring(0, 1) throws
                // on an empty gcBranchid; that exception lands in the catch block and the method
                // returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(586))
                {
                    if (loLdcommon.gcBranchid != A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(589))
                    {
                        // With gnSubho == 1, lcWherestr lists every sub-branch in gaSubbranchho;
                        // otherwise it holds only gcBranchcode. lcWherestr and angle2 are never
                        // appended to lcSql in the code shown, so they do not change the query
                        // text.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // The value 1 is overwritten straight away; the loop always starts at
                            // index 0.
                            int li_subho_cntr = 1;
                            lcWherestr = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(663);
                            li_subho_cntr = 0;
                            // A separator is added only while the next entry is non-blank. The
                            // first blank entry ends the list with a closing piece and stops the
                            // loop, so entries after a blank are ignored. Example:
                            // {"A","B","","C"} yields A, separator, B, closing piece; C is
                            // skipped.
                            for (; li_subho_cntr <= loLdcommon.gaSubbranchho.Length - 1; li_subho_cntr++)
                            {
                                lcWherestr = System.String.Concat(lcWherestr, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301751), loLdcommon.gaSubbranchho[li_subho_cntr], A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                                // The last array element gets no trailing piece at all, so the
                                // list stays open unless a blank entry follows it.
                                if (li_subho_cntr + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[li_subho_cntr + 1].Trim() != "")
                                    {
                                        lcWherestr = System.String.Concat(lcWherestr, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(651));
                                    }
                                    else
                                    {
                                        lcWherestr = System.String.Concat(lcWherestr, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(660));
                                        break;
                                    }
                                }
                            }
                            // angle2 is built only when at least one of the eight filter flags is
                            // 1. The if/else chain below takes the first flag that is set, in this
                            // order: family, sub-family, dealer, current dealer, cross dealer,
                            // team leader, introducer. The final else branch runs only if
                            // gnRelationshipfilter alone is 1.
                            if (((((((loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1) || loLdcommon.gnDealerfilter == 1) || loLdcommon.gnTeamleaderfilter == 1) || loLdcommon.gnIntroducerfilter == 1) || loLdcommon.gnRelationshipfilter == 1) || loLdcommon.gnCurDealerfilter == 1) || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                li_subho_cntr = 0;
                                angle2 = System.String.Concat(angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(663));
                                li_subho_cntr = 0;
                                for (; li_subho_cntr <= loLdcommon.gaSubbranchcode.Length - 1; li_subho_cntr++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(676), loLdcommon.gaSubbranchcode[li_subho_cntr], A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646) });
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(709), loLdcommon.gaSubbranchcode[li_subho_cntr], A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646) });
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(748), loLdcommon.gaSubbranchcode[li_subho_cntr], A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646) });
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(789), loLdcommon.gaSubbranchcode[li_subho_cntr], A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646) });
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // The cross-dealer filter puts the same sub-branch code
                                        // into the fragment twice, with a different joining piece
                                        // between the two copies.
                                        angle2 = System.String.Concat(new object[] { angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(748), loLdcommon.gaSubbranchcode[li_subho_cntr], A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301784), loLdcommon.gaSubbranchcode[li_subho_cntr], A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646) });
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(838), loLdcommon.gaSubbranchcode[li_subho_cntr], A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646) });
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(881), loLdcommon.gaSubbranchcode[li_subho_cntr], A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646) });
                                    }
                                    else
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(932), loLdcommon.gaSubbranchcode[li_subho_cntr], A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646) });
                                    }
                                    // Same rule as the gaSubbranchho loop: a blank next entry
                                    // closes the list and ends the loop early.
                                    if (li_subho_cntr + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[li_subho_cntr + 1].Trim() != "")
                                        {
                                            angle2 = System.String.Concat(angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(651));
                                        }
                                        else
                                        {
                                            angle2 = System.String.Concat(angle2, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(660));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            lcWherestr = System.String.Concat(lcWherestr, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301841), loLdcommon.gcBranchcode, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                        }
                    }
                }
                // Next-day-selling adjustment is only allowed for a single-day report. Any range
                // where start and end differ is refused, and the connection is closed before
                // returning null.
                if (tnAdjustnextdayselling == 1 && tdStartdate != tdEnddate)
                {
                    loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301882);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // With the adjustment on, the next date must fall strictly after the end date. An
                // equal or earlier date is refused.
                if (tnAdjustnextdayselling == 1 && tdNextdate <= tdEnddate)
                {
                    loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302014);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                System.Data.DataTable ldttable = new System.Data.DataTable();
                // The first query reads settings for gcFirmnumber. Column values from its first
                // row are used later to pick between SQL variants. gcFirmnumber is joined straight
                // into the SQL text here and in every later clause.
                lcSql = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302103);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302206);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302285), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                int ii = loLdcommon.moDataadapter.Fill(ldttable);
                // A firm with no settings row returns null with a message instead of building the
                // main query. Without this check, the Rows[0] reads further down would throw.
                if (ldttable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302372);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (!System.Object.ReferenceEquals(ldttable, null))
                    {
                        ldttable.Dispose();
                    }
                    ldttable = null;
                    return null;
                }
                System.Data.DataTable ldttableoutput = new System.Data.DataTable();
                lcSql = System.String.Empty;
                // The main query is assembled from many fixed pieces. The order of the appends is
                // the SQL text itself, so reordering, dropping or repeating one changes the
                // statement. Several pieces appear more than once because similar sub-queries are
                // repeated for different date windows.
                lcSql = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302445);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(126203);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(75148);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302492);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302597);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302718);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302815);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302912);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303017);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303106);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(4142);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303205);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303304);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303385);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303436);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303521);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303598);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225535);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303651);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303762);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225822);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225921);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303865);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303960);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(295331);
                // tnOptiontype adds an extra condition only for 1 or 3; any other value adds
                // nothing here. The same 1/3 split is repeated in each sub-query, so a change in
                // one spot must be copied to the others.
                if (tnOptiontype == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304081);
                }
                else if (tnOptiontype == 3)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304190);
                }
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304287), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                // Each date is formatted with one fixed pattern and wrapped in fixed pieces on
                // both sides, so the database receives a literal rather than a bind parameter.
                // tdStartdate and tdEnddate bound this sub-query.
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304358), tdStartdate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2548)), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2569));
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304443), tdEnddate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2548)), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2569));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304528);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304700);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304767);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304834);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304913);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305002);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305079);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305154);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305221);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305298);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(44772);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305331);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305432);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(17636);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305515);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305602);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(9548);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305653);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(126203);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(75148);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302815);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305696);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303205);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303304);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303385);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303436);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305747);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303598);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225535);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303651);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303762);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225822);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(225921);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303865);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303960);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(295331);
                if (tnOptiontype == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304081);
                }
                else if (tnOptiontype == 3)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304190);
                }
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304287), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                // This sub-query is keyed on tdNextdate instead of the report range, and the
                // adjustment flag value is written into the SQL. With tnAdjustnextdayselling at 0,
                // the flag is still written as 0, so SQL-side conditions decide what this part
                // contributes.
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305826), tdNextdate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2548)), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2569));
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305909), System.Convert.ToString(tnAdjustnextdayselling), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6739));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305952);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304700);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304767);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306114);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305298);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(44772);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305331);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305432);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(17636);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(305515);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306187);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(9548);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306236);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306285);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306417);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306480);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306501);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306544);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306633);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306714);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306803);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306856);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(306939);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(307036);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(307135);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(307265);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(307433);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(307484);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(307571);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(307701), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(307778);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(307873);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(65136);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(307970);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308009);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308070);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308137);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(65136);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308212);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308253);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308342);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308439);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308492), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308569);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308654);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308759);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308806);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308873);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308904);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308951);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(309070);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(309185);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(309298);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(309488);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(309591);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(309706);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(309866);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310016);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310174);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310279);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310382);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310528);
                if (tnOptiontype == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310678);
                }
                else if (tnOptiontype == 3)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304190);
                }
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310795), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                // This part looks only at positions as of tdEnddate. The extra piece below is
                // added for every option type except 1, including 3 and any unexpected value.
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310898), tdEnddate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2548)), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2569));
                if (tnOptiontype != 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311015);
                }
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311060);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311103);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311196);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311289);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311372);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311411);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(65136);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311575);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(308951);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(309070);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311618);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311667);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311867);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(95406);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311982);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(312095);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311618);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(312178);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311867);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(312394);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(30116);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(312451);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(309488);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(312530);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(312619);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(312753);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(312897);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(309591);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(313022);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(313178);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(313324);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310279);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(313478);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(313624);
                if (tnOptiontype == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310678);
                }
                else if (tnOptiontype == 3)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304190);
                }
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(310795), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                // Unlike the earlier end-date block, this sub-query covers the whole tdStartdate
                // to tdEnddate range.
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(313774), tdStartdate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2548)), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2569));
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(313869), tdEnddate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2548)), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2569));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(313964);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311060);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(311103);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314069);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(148889);
                // The settings column read here is converted with Convert.ToInt16. A DBNull or
                // non-numeric value throws and is caught below, so the report returns null. Only
                // the value 1 selects the first variant; every other value takes the else branch.
                // The same column is read again at 460 and 490 and must stay consistent with those
                // checks.
                if (System.Convert.ToInt16(ldttable.Rows[0][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314160)]) == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314183);
                }
                else
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314308);
                }
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(128691);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314415);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314490);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314565);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314652);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314731);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314816);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314907);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(315016);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(315109);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(315226);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(132971);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(315329);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(315448);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(315584);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(315679);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(315790);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(315909);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(316016);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(316152);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(316263);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(316393);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(316520);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(316615);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(316734);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(94909);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(316857);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(317431);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(95508);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(95547);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(317991);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318054);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318157);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(94909);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318268);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318402);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(95508);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318481);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318562);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(94909);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318268);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318627);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(95508);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318710);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318795);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318866);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(318947);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(319032);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(319172);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(319308);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(319395);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(319537);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(319675);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(319819);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(319908);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(320052);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(320192);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(320338);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(320417), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(320492);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(320613);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(320755);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(320850);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(320986);
                if (System.Convert.ToInt16(ldttable.Rows[0][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314160)]) == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(321091);
                }
                else
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(321255);
                }
                // Here any option type other than 1 takes the second piece, unlike the 1/3/other
                // split used above.
                if (tnOptiontype == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(321370);
                }
                else
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(321457);
                }
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(321546);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(321627);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(321726);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(321821), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(321910), tdStartdate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2548)), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2569));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(322017);
                // Both branches append the same piece, so tnOptiontype has no effect at this
                // point.
                if (tnOptiontype == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(322295);
                }
                else
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(322295);
                }
                if (System.Convert.ToInt16(ldttable.Rows[0][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(314160)]) == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(322392);
                }
                else
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(322560);
                }
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(322679);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(322776), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(322867);
                // The holding lookup is keyed on tdStartdate, not tdEnddate.
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(322968), tdStartdate.ToString(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2548)), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(2569));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(323077);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(323223);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(323298);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(323393);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(323529);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(323606), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(323679);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(323806);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(323891), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(323968);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(324100);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(324185), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(324288);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(324442);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(324523), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(324598);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(324717);
                lcSql = System.String.Concat(lcSql, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(324849), loLdcommon.gcFirmnumber, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(646));
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(324952);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(325065);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(325283);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(325443);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(325562);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(325724);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(325835);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(325952);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(326160);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(326314);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(326423);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(326579);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(326680);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(326832);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(326933);
                // Each flag excludes its client group only when it equals exactly 1. Any other
                // value leaves the group in. The four exclusions are independent and may be
                // combined.
                if (tnIgnorenbfcclient == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(326956);
                }
                if (tnIgnorenriclient == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(327025);
                }
                if (tnIgnoreNriuccflag == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(327090);
                }
                if (tnIgnoresebimtfclient == 1)
                {
                    lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(327213);
                }
                // These closing pieces finish the statement. Any condition added above must be
                // appended before them.
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(327278);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(327311);
                lcSql += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(327370);
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // The adapter replaces the one stored on loLdcommon; the finally block disposes
                // whichever adapter is stored there at the end.
                int jj = loLdcommon.moDataadapter.Fill(ldttableoutput);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                if (!System.Object.ReferenceEquals(ldttable, null))
                {
                    ldttable.Dispose();
                }
                ldttable = null;
                lcSql = null;
                // On success gcErrormessage is overwritten with a fixed text plus the row count,
                // for example a fixed prefix followed by "42", and an empty result still returns
                // the table. Callers must check for null rather than read this field to detect
                // failure.
                loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(260506) + System.Convert.ToString(ldttableoutput.Rows.Count);
                return ldttableoutput;
            }
            catch (System.Exception err)
            {
                string stack2 = System.String.Empty;
                // The stack trace is cut down only when the pattern is found past index 0. The
                // fixed offset of 6 skips the start of the match, so the pattern and the offset
                // must be changed together.
                if (System.Text.RegularExpressions.Regex.IsMatch(err.StackTrace, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(125924)) && System.Text.RegularExpressions.Regex.Match(err.StackTrace, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(125924)).Index > 0)
                {
                    stack2 = err.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(err.StackTrace, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(125924)).Index + 6);
                }
                // The message combines the exception text, this method's name and the trimmed
                // stack. If err.StackTrace is null, the Regex call above throws from inside the
                // catch block, and that exception escapes to the caller, although finally still
                // runs.
                loLdcommon.gcErrormessage = System.String.Concat(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(125948), err.Message, System.Environment.NewLine, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(125995), System.Reflection.MethodBase.GetCurrentMethod().Name, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(327429), stack2);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The error log records the user id and the login IP joined with no separator,
                // along with lcSql as it stood when the failure happened.
                loLdcommon.WriteToErrorLog(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(327450), err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, System.String.Concat(loLdcommon.gcUserid, loLdcommon.gcLoginipaddress), lcSql);
                return null;
            }
            finally
            {
                // This runs on every exit, including the early returns, so loLdcommon never keeps
                // an adapter or connection after this method.
                if (!System.Object.ReferenceEquals(loLdcommon.moDataadapter, null))
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // The shared connection is disposed and cleared on every exit. Any later use of
                // loLdcommon.gcConn must assign a new connection first, or it will hit a null
                // reference.
                if (!System.Object.ReferenceEquals(loLdcommon.gcConn, null))
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
    }
}
