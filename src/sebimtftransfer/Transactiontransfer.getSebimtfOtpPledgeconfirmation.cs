/*
 * Returns a report table built from a single Oracle query on the shared connection held in the
 * Ldcommon.ldclasslibrary object. The query text is assembled from StringTable segments, with firm
 * number, dates and option flags inserted as text. The method checks the connection and process
 * bitness, validates the next-day settings, and reads a small lookup table whose first row chooses
 * between alternate query segments. It then fills and returns the output table. Every failure path
 * returns null and leaves its message in gcErrormessage, and the finally block disposes and nulls
 * both the adapter and the connection, so each call uses up the connection it was given.
 */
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
        /// Returns the filled output DataTable on success, or null after any validation or runtime
        /// failure; in both cases gcErrormessage is set. On success it holds a status text with the
        /// row count. The tn* integer flags only take effect when they equal 1, except
        /// tnOptiontype, which also checks for 3, and tnAdjustnextdayselling, whose value is
        /// written into the query as text. tnAngleselection is not read in this method.
        /// </summary>
        public System.Data.DataTable getSebimtfOtpPledgeconfirmation(int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, System.DateTime tdStartdate, System.DateTime tdEnddate, int tnOptiontype, int tnAdjustnextdayselling, System.DateTime tdNextdate, int tnIgnorenbfcclient, int tnIgnorenriclient, int tnIgnoresebimtfclient, int tnIgnoreNriuccflag)
        {
            // Declared outside the try so the catch block can pass the partly built SQL to the
            // error log; if the failure comes before the first query is assembled, the logged text
            // is the empty string.
            string lcSql = System.String.Empty;
            try
            {
                // The caller must hand over an already open connection. Even on this early return
                // the finally block still disposes loLdcommon.gcConn and sets it to null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(1);
                    return null;
                }
                // Refuses to run as a 32-bit process on a 64-bit OS and closes the connection
                // first; on a 32-bit OS this check is skipped entirely.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(205);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                string lcWherestr = "";
                string angle2 = "";
                // This block runs only when the first character of gcBranchid equals StringTable
                // entry 586 and the whole id differs from entry 589; any other branch id skips
                // straight to the date checks.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(586))
                {
                    if (loLdcommon.gcBranchid != StringTable.GetString(589))
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int li_subho_cntr = 1;
                            lcWherestr = StringTable.GetString(663);
                            li_subho_cntr = 0;
                            // Walks gaSubbranchho from index 0, wrapping each entry between entry
                            // 301751 and entry 646.
                            for (; li_subho_cntr <= loLdcommon.gaSubbranchho.Length - 1; li_subho_cntr++)
                            {
                                lcWherestr = System.String.Concat(lcWherestr, StringTable.GetString(301751), loLdcommon.gaSubbranchho[li_subho_cntr], StringTable.GetString(646));
                                // After each entry, a joining segment (651) is added if the next
                                // entry is non-blank; a blank next entry adds a closing segment
                                // (660) and stops the loop. Example: entries A, B, "", C give A,
                                // joiner, B, closer, and C is never reached. The last array slot
                                // gets neither joiner nor closer, because no next index exists.
                                if (li_subho_cntr + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[li_subho_cntr + 1].Trim() != "")
                                    {
                                        lcWherestr = System.String.Concat(lcWherestr, StringTable.GetString(651));
                                    }
                                    else
                                    {
                                        lcWherestr = System.String.Concat(lcWherestr, StringTable.GetString(660));
                                        break;
                                    }
                                }
                            }
                            // The per-code list is built only when at least one of the eight
                            // listed filter flags equals 1.
                            if (((((((loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1) || loLdcommon.gnDealerfilter == 1) || loLdcommon.gnTeamleaderfilter == 1) || loLdcommon.gnIntroducerfilter == 1) || loLdcommon.gnRelationshipfilter == 1) || loLdcommon.gnCurDealerfilter == 1) || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                li_subho_cntr = 0;
                                angle2 = System.String.Concat(angle2, StringTable.GetString(663));
                                li_subho_cntr = 0;
                                for (; li_subho_cntr <= loLdcommon.gaSubbranchcode.Length - 1; li_subho_cntr++)
                                {
                                    // The flags are tested in a fixed order: family, sub-family,
                                    // dealer, current dealer, cross dealer, team leader,
                                    // introducer. The first one set to 1 picks the segment for
                                    // every code, so setting several flags gives the same result
                                    // as setting only the earliest one.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, StringTable.GetString(676), loLdcommon.gaSubbranchcode[li_subho_cntr], StringTable.GetString(646) });
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, StringTable.GetString(709), loLdcommon.gaSubbranchcode[li_subho_cntr], StringTable.GetString(646) });
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, StringTable.GetString(748), loLdcommon.gaSubbranchcode[li_subho_cntr], StringTable.GetString(646) });
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, StringTable.GetString(789), loLdcommon.gaSubbranchcode[li_subho_cntr], StringTable.GetString(646) });
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // The cross-dealer case reuses the dealer segment (748)
                                        // and writes the sub-branch code twice, joined by entry
                                        // 301784.
                                        angle2 = System.String.Concat(new object[] { angle2, StringTable.GetString(748), loLdcommon.gaSubbranchcode[li_subho_cntr], StringTable.GetString(301784), loLdcommon.gaSubbranchcode[li_subho_cntr], StringTable.GetString(646) });
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, StringTable.GetString(838), loLdcommon.gaSubbranchcode[li_subho_cntr], StringTable.GetString(646) });
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, StringTable.GetString(881), loLdcommon.gaSubbranchcode[li_subho_cntr], StringTable.GetString(646) });
                                    }
                                    else
                                    {
                                        angle2 = System.String.Concat(new object[] { angle2, StringTable.GetString(932), loLdcommon.gaSubbranchcode[li_subho_cntr], StringTable.GetString(646) });
                                    }
                                    if (li_subho_cntr + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        // Same separator rule as the first loop: the joiner goes
                                        // in while the next code is non-blank, and the first blank
                                        // code closes the list and ends the loop.
                                        if (loLdcommon.gaSubbranchcode[li_subho_cntr + 1].Trim() != "")
                                        {
                                            angle2 = System.String.Concat(angle2, StringTable.GetString(651));
                                        }
                                        else
                                        {
                                            angle2 = System.String.Concat(angle2, StringTable.GetString(660));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1, a single clause for gcBranchcode is used
                            // instead of the sub-branch list.
                            lcWherestr = System.String.Concat(lcWherestr, StringTable.GetString(301841), loLdcommon.gcBranchcode, StringTable.GetString(646));
                        }
                    }
                }
                // Next-day adjustment is only allowed for a one-day range. With
                // tnAdjustnextdayselling = 1 and different start and end dates, the method closes
                // the connection and returns null before any query runs.
                if (tnAdjustnextdayselling == 1 && tdStartdate != tdEnddate)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(301882);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // The next date must also fall strictly after the end date. With start = end = day
                // D, a next date of D+1 passes, while a next date of D or earlier is rejected.
                if (tnAdjustnextdayselling == 1 && tdNextdate <= tdEnddate)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(302014);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // Holds the firm-level lookup rows; only the first row is read later, to choose
                // between alternate query segments.
                System.Data.DataTable ldttable = new System.Data.DataTable();
                lcSql = StringTable.GetString(302103);
                lcSql += StringTable.GetString(302206);
                // The lookup is filtered on gcFirmnumber, which is inserted directly between entry
                // 302285 and the closing entry 646.
                lcSql = System.String.Concat(lcSql, StringTable.GetString(302285), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                // The adapter is stored on loLdcommon so the finally block can dispose it whatever
                // path the method takes.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                int ii = loLdcommon.moDataadapter.Fill(ldttable);
                // With no lookup row for the firm, the later flag reads at Rows[0] could not work,
                // so the method stops here. It closes the connection, disposes the lookup table
                // and returns null with an error message.
                if (ldttable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(302372);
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
                // Receives the result of the main query and is the object returned to the caller
                // on success.
                System.Data.DataTable ldttableoutput = new System.Data.DataTable();
                lcSql = System.String.Empty;
                // The main query is concatenated from many StringTable segments in a fixed order;
                // reordering or dropping any append changes the SQL text sent to Oracle.
                lcSql = StringTable.GetString(302445);
                lcSql += StringTable.GetString(126203);
                lcSql += StringTable.GetString(75148);
                lcSql += StringTable.GetString(302492);
                lcSql += StringTable.GetString(302597);
                lcSql += StringTable.GetString(302718);
                lcSql += StringTable.GetString(302815);
                lcSql += StringTable.GetString(302912);
                lcSql += StringTable.GetString(303017);
                lcSql += StringTable.GetString(303106);
                lcSql += StringTable.GetString(4142);
                lcSql += StringTable.GetString(303205);
                lcSql += StringTable.GetString(303304);
                lcSql += StringTable.GetString(303385);
                lcSql += StringTable.GetString(303436);
                lcSql += StringTable.GetString(303521);
                lcSql += StringTable.GetString(303598);
                lcSql += StringTable.GetString(225535);
                lcSql += StringTable.GetString(303651);
                lcSql += StringTable.GetString(303762);
                lcSql += StringTable.GetString(225822);
                lcSql += StringTable.GetString(225921);
                lcSql += StringTable.GetString(303865);
                lcSql += StringTable.GetString(303960);
                lcSql += StringTable.GetString(295331);
                // Option type 1 and option type 3 each add their own segment here. Any other
                // value, such as 2, adds nothing at this point.
                if (tnOptiontype == 1)
                {
                    lcSql += StringTable.GetString(304081);
                }
                else if (tnOptiontype == 3)
                {
                    lcSql += StringTable.GetString(304190);
                }
                // The firm number is inserted again here; the same firm filter is repeated in
                // several parts of the query further down.
                lcSql = System.String.Concat(lcSql, StringTable.GetString(304287), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                // Both dates are formatted with the pattern from entry 2548 and closed with entry
                // 2569, so this part of the query covers the caller's start-to-end range.
                lcSql = System.String.Concat(lcSql, StringTable.GetString(304358), tdStartdate.ToString(StringTable.GetString(2548)), StringTable.GetString(2569));
                lcSql = System.String.Concat(lcSql, StringTable.GetString(304443), tdEnddate.ToString(StringTable.GetString(2548)), StringTable.GetString(2569));
                lcSql += StringTable.GetString(304528);
                lcSql += StringTable.GetString(304700);
                lcSql += StringTable.GetString(304767);
                lcSql += StringTable.GetString(304834);
                lcSql += StringTable.GetString(304913);
                lcSql += StringTable.GetString(305002);
                lcSql += StringTable.GetString(305079);
                lcSql += StringTable.GetString(305154);
                lcSql += StringTable.GetString(305221);
                lcSql += StringTable.GetString(305298);
                lcSql += StringTable.GetString(44772);
                lcSql += StringTable.GetString(305331);
                lcSql += StringTable.GetString(305432);
                lcSql += StringTable.GetString(17636);
                lcSql += StringTable.GetString(305515);
                lcSql += StringTable.GetString(305602);
                lcSql += StringTable.GetString(9548);
                lcSql += StringTable.GetString(305653);
                // This block repeats much of the segment sequence used from the start of the main
                // query, swapping in a few different entries (305696, 305747), and applies the
                // same option-type choice.
                lcSql += StringTable.GetString(126203);
                lcSql += StringTable.GetString(75148);
                lcSql += StringTable.GetString(302815);
                lcSql += StringTable.GetString(305696);
                lcSql += StringTable.GetString(303205);
                lcSql += StringTable.GetString(303304);
                lcSql += StringTable.GetString(303385);
                lcSql += StringTable.GetString(303436);
                lcSql += StringTable.GetString(305747);
                lcSql += StringTable.GetString(303598);
                lcSql += StringTable.GetString(225535);
                lcSql += StringTable.GetString(303651);
                lcSql += StringTable.GetString(303762);
                lcSql += StringTable.GetString(225822);
                lcSql += StringTable.GetString(225921);
                lcSql += StringTable.GetString(303865);
                lcSql += StringTable.GetString(303960);
                lcSql += StringTable.GetString(295331);
                if (tnOptiontype == 1)
                {
                    lcSql += StringTable.GetString(304081);
                }
                else if (tnOptiontype == 3)
                {
                    lcSql += StringTable.GetString(304190);
                }
                lcSql = System.String.Concat(lcSql, StringTable.GetString(304287), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                // This repeated block is keyed on tdNextdate instead of the start-to-end range.
                lcSql = System.String.Concat(lcSql, StringTable.GetString(305826), tdNextdate.ToString(StringTable.GetString(2548)), StringTable.GetString(2569));
                // tnAdjustnextdayselling is written as its decimal text, so a value of 0 puts "0"
                // into the SQL and 1 puts "1"; the value is not limited to 0 or 1 here.
                lcSql = System.String.Concat(lcSql, StringTable.GetString(305909), System.Convert.ToString(tnAdjustnextdayselling), StringTable.GetString(6739));
                lcSql += StringTable.GetString(305952);
                lcSql += StringTable.GetString(304700);
                lcSql += StringTable.GetString(304767);
                lcSql += StringTable.GetString(306114);
                lcSql += StringTable.GetString(305298);
                lcSql += StringTable.GetString(44772);
                lcSql += StringTable.GetString(305331);
                lcSql += StringTable.GetString(305432);
                lcSql += StringTable.GetString(17636);
                lcSql += StringTable.GetString(305515);
                lcSql += StringTable.GetString(306187);
                lcSql += StringTable.GetString(9548);
                lcSql += StringTable.GetString(306236);
                lcSql += StringTable.GetString(306285);
                lcSql += StringTable.GetString(306417);
                lcSql += StringTable.GetString(306480);
                lcSql += StringTable.GetString(306501);
                lcSql += StringTable.GetString(306544);
                lcSql += StringTable.GetString(306633);
                lcSql += StringTable.GetString(306714);
                lcSql += StringTable.GetString(306803);
                lcSql += StringTable.GetString(306856);
                lcSql += StringTable.GetString(306939);
                lcSql += StringTable.GetString(307036);
                lcSql += StringTable.GetString(307135);
                lcSql += StringTable.GetString(307265);
                lcSql += StringTable.GetString(307433);
                lcSql += StringTable.GetString(307484);
                lcSql += StringTable.GetString(307571);
                // Firm number inserted through entry 307701; each firm insertion uses its own
                // leading segment.
                lcSql = System.String.Concat(lcSql, StringTable.GetString(307701), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                lcSql += StringTable.GetString(307778);
                lcSql += StringTable.GetString(307873);
                lcSql += StringTable.GetString(65136);
                lcSql += StringTable.GetString(307970);
                lcSql += StringTable.GetString(308009);
                lcSql += StringTable.GetString(308070);
                lcSql += StringTable.GetString(308137);
                lcSql += StringTable.GetString(65136);
                lcSql += StringTable.GetString(308212);
                lcSql += StringTable.GetString(308253);
                lcSql += StringTable.GetString(308342);
                lcSql += StringTable.GetString(308439);
                lcSql = System.String.Concat(lcSql, StringTable.GetString(308492), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                lcSql += StringTable.GetString(308569);
                lcSql += StringTable.GetString(308654);
                lcSql += StringTable.GetString(308759);
                lcSql += StringTable.GetString(308806);
                lcSql += StringTable.GetString(308873);
                lcSql += StringTable.GetString(308904);
                lcSql += StringTable.GetString(308951);
                lcSql += StringTable.GetString(309070);
                lcSql += StringTable.GetString(309185);
                lcSql += StringTable.GetString(309298);
                lcSql += StringTable.GetString(309488);
                lcSql += StringTable.GetString(309591);
                lcSql += StringTable.GetString(309706);
                lcSql += StringTable.GetString(309866);
                lcSql += StringTable.GetString(310016);
                lcSql += StringTable.GetString(310174);
                lcSql += StringTable.GetString(310279);
                lcSql += StringTable.GetString(310382);
                lcSql += StringTable.GetString(310528);
                // For option type 1 this part uses entry 310678 rather than the 304081 used in the
                // earlier blocks, while option type 3 still uses 304190.
                if (tnOptiontype == 1)
                {
                    lcSql += StringTable.GetString(310678);
                }
                else if (tnOptiontype == 3)
                {
                    lcSql += StringTable.GetString(304190);
                }
                lcSql = System.String.Concat(lcSql, StringTable.GetString(310795), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                // Only the end date is applied in this part, not the start date.
                lcSql = System.String.Concat(lcSql, StringTable.GetString(310898), tdEnddate.ToString(StringTable.GetString(2548)), StringTable.GetString(2569));
                // Added for every option type other than 1, including 3 and any unexpected value.
                if (tnOptiontype != 1)
                {
                    lcSql += StringTable.GetString(311015);
                }
                lcSql += StringTable.GetString(311060);
                lcSql += StringTable.GetString(311103);
                lcSql += StringTable.GetString(311196);
                lcSql += StringTable.GetString(311289);
                lcSql += StringTable.GetString(311372);
                lcSql += StringTable.GetString(311411);
                lcSql += StringTable.GetString(65136);
                lcSql += StringTable.GetString(311575);
                lcSql += StringTable.GetString(308951);
                lcSql += StringTable.GetString(309070);
                lcSql += StringTable.GetString(311618);
                lcSql += StringTable.GetString(311667);
                lcSql += StringTable.GetString(311867);
                lcSql += StringTable.GetString(95406);
                lcSql += StringTable.GetString(311982);
                lcSql += StringTable.GetString(312095);
                lcSql += StringTable.GetString(311618);
                lcSql += StringTable.GetString(312178);
                lcSql += StringTable.GetString(311867);
                lcSql += StringTable.GetString(312394);
                lcSql += StringTable.GetString(30116);
                lcSql += StringTable.GetString(312451);
                lcSql += StringTable.GetString(309488);
                lcSql += StringTable.GetString(312530);
                lcSql += StringTable.GetString(312619);
                lcSql += StringTable.GetString(312753);
                lcSql += StringTable.GetString(312897);
                lcSql += StringTable.GetString(309591);
                lcSql += StringTable.GetString(313022);
                lcSql += StringTable.GetString(313178);
                lcSql += StringTable.GetString(313324);
                lcSql += StringTable.GetString(310279);
                lcSql += StringTable.GetString(313478);
                lcSql += StringTable.GetString(313624);
                // Same option-type choice as just above, before a part filtered on both start and
                // end dates.
                if (tnOptiontype == 1)
                {
                    lcSql += StringTable.GetString(310678);
                }
                else if (tnOptiontype == 3)
                {
                    lcSql += StringTable.GetString(304190);
                }
                lcSql = System.String.Concat(lcSql, StringTable.GetString(310795), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                lcSql = System.String.Concat(lcSql, StringTable.GetString(313774), tdStartdate.ToString(StringTable.GetString(2548)), StringTable.GetString(2569));
                lcSql = System.String.Concat(lcSql, StringTable.GetString(313869), tdEnddate.ToString(StringTable.GetString(2548)), StringTable.GetString(2569));
                lcSql += StringTable.GetString(313964);
                lcSql += StringTable.GetString(311060);
                lcSql += StringTable.GetString(311103);
                lcSql += StringTable.GetString(314069);
                lcSql += StringTable.GetString(148889);
                // Reads the flag column (entry 314160) from the first lookup row only; any further
                // rows are ignored. A value of 1 selects one segment, and anything else selects
                // the alternative. The same flag is read again further down to make two more
                // matching choices.
                if (System.Convert.ToInt16(ldttable.Rows[0][StringTable.GetString(314160)]) == 1)
                {
                    lcSql += StringTable.GetString(314183);
                }
                else
                {
                    lcSql += StringTable.GetString(314308);
                }
                lcSql += StringTable.GetString(128691);
                lcSql += StringTable.GetString(314415);
                lcSql += StringTable.GetString(314490);
                lcSql += StringTable.GetString(314565);
                lcSql += StringTable.GetString(314652);
                lcSql += StringTable.GetString(314731);
                lcSql += StringTable.GetString(314816);
                lcSql += StringTable.GetString(314907);
                lcSql += StringTable.GetString(315016);
                lcSql += StringTable.GetString(315109);
                lcSql += StringTable.GetString(315226);
                lcSql += StringTable.GetString(132971);
                lcSql += StringTable.GetString(315329);
                lcSql += StringTable.GetString(315448);
                lcSql += StringTable.GetString(315584);
                lcSql += StringTable.GetString(315679);
                lcSql += StringTable.GetString(315790);
                lcSql += StringTable.GetString(315909);
                lcSql += StringTable.GetString(316016);
                lcSql += StringTable.GetString(316152);
                lcSql += StringTable.GetString(316263);
                lcSql += StringTable.GetString(316393);
                lcSql += StringTable.GetString(316520);
                lcSql += StringTable.GetString(316615);
                lcSql += StringTable.GetString(316734);
                lcSql += StringTable.GetString(94909);
                lcSql += StringTable.GetString(316857);
                lcSql += StringTable.GetString(317431);
                lcSql += StringTable.GetString(95508);
                lcSql += StringTable.GetString(95547);
                lcSql += StringTable.GetString(317991);
                lcSql += StringTable.GetString(318054);
                lcSql += StringTable.GetString(318157);
                lcSql += StringTable.GetString(94909);
                lcSql += StringTable.GetString(318268);
                lcSql += StringTable.GetString(318402);
                lcSql += StringTable.GetString(95508);
                lcSql += StringTable.GetString(318481);
                lcSql += StringTable.GetString(318562);
                lcSql += StringTable.GetString(94909);
                lcSql += StringTable.GetString(318268);
                lcSql += StringTable.GetString(318627);
                lcSql += StringTable.GetString(95508);
                lcSql += StringTable.GetString(318710);
                lcSql += StringTable.GetString(318795);
                lcSql += StringTable.GetString(318866);
                lcSql += StringTable.GetString(318947);
                lcSql += StringTable.GetString(319032);
                lcSql += StringTable.GetString(319172);
                lcSql += StringTable.GetString(319308);
                lcSql += StringTable.GetString(319395);
                lcSql += StringTable.GetString(319537);
                lcSql += StringTable.GetString(319675);
                lcSql += StringTable.GetString(319819);
                lcSql += StringTable.GetString(319908);
                lcSql += StringTable.GetString(320052);
                lcSql += StringTable.GetString(320192);
                lcSql += StringTable.GetString(320338);
                lcSql = System.String.Concat(lcSql, StringTable.GetString(320417), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                lcSql += StringTable.GetString(320492);
                lcSql += StringTable.GetString(320613);
                lcSql += StringTable.GetString(320755);
                lcSql += StringTable.GetString(320850);
                lcSql += StringTable.GetString(320986);
                // Second use of the lookup flag; it must agree with the choice made above, since
                // both come from the same first row.
                if (System.Convert.ToInt16(ldttable.Rows[0][StringTable.GetString(314160)]) == 1)
                {
                    lcSql += StringTable.GetString(321091);
                }
                else
                {
                    lcSql += StringTable.GetString(321255);
                }
                // Unlike the earlier 1-or-3 checks, this is two-way: 1 takes one segment, and
                // every other value, including 3, takes the other.
                if (tnOptiontype == 1)
                {
                    lcSql += StringTable.GetString(321370);
                }
                else
                {
                    lcSql += StringTable.GetString(321457);
                }
                lcSql += StringTable.GetString(321546);
                lcSql += StringTable.GetString(321627);
                lcSql += StringTable.GetString(321726);
                lcSql = System.String.Concat(lcSql, StringTable.GetString(321821), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                // Only the start date is applied in this part of the query.
                lcSql = System.String.Concat(lcSql, StringTable.GetString(321910), tdStartdate.ToString(StringTable.GetString(2548)), StringTable.GetString(2569));
                lcSql += StringTable.GetString(322017);
                if (tnOptiontype == 1)
                {
                    lcSql += StringTable.GetString(322295);
                }
                else
                {
                    lcSql += StringTable.GetString(322295);
                }
                // Third and last use of the lookup flag from the first row.
                if (System.Convert.ToInt16(ldttable.Rows[0][StringTable.GetString(314160)]) == 1)
                {
                    lcSql += StringTable.GetString(322392);
                }
                else
                {
                    lcSql += StringTable.GetString(322560);
                }
                lcSql += StringTable.GetString(322679);
                lcSql = System.String.Concat(lcSql, StringTable.GetString(322776), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                lcSql += StringTable.GetString(322867);
                // The start date is inserted again through its own leading segment (322968).
                lcSql = System.String.Concat(lcSql, StringTable.GetString(322968), tdStartdate.ToString(StringTable.GetString(2548)), StringTable.GetString(2569));
                lcSql += StringTable.GetString(323077);
                lcSql += StringTable.GetString(323223);
                lcSql += StringTable.GetString(323298);
                lcSql += StringTable.GetString(323393);
                lcSql += StringTable.GetString(323529);
                // A run of parts, each filtered on the firm number through its own leading
                // segment; every one uses the same gcFirmnumber value.
                lcSql = System.String.Concat(lcSql, StringTable.GetString(323606), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                lcSql += StringTable.GetString(323679);
                lcSql += StringTable.GetString(323806);
                lcSql = System.String.Concat(lcSql, StringTable.GetString(323891), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                lcSql += StringTable.GetString(323968);
                lcSql += StringTable.GetString(324100);
                lcSql = System.String.Concat(lcSql, StringTable.GetString(324185), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                lcSql += StringTable.GetString(324288);
                lcSql += StringTable.GetString(324442);
                lcSql = System.String.Concat(lcSql, StringTable.GetString(324523), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                lcSql += StringTable.GetString(324598);
                lcSql += StringTable.GetString(324717);
                lcSql = System.String.Concat(lcSql, StringTable.GetString(324849), loLdcommon.gcFirmnumber, StringTable.GetString(646));
                lcSql += StringTable.GetString(324952);
                lcSql += StringTable.GetString(325065);
                lcSql += StringTable.GetString(325283);
                lcSql += StringTable.GetString(325443);
                lcSql += StringTable.GetString(325562);
                lcSql += StringTable.GetString(325724);
                lcSql += StringTable.GetString(325835);
                lcSql += StringTable.GetString(325952);
                lcSql += StringTable.GetString(326160);
                lcSql += StringTable.GetString(326314);
                lcSql += StringTable.GetString(326423);
                lcSql += StringTable.GetString(326579);
                lcSql += StringTable.GetString(326680);
                lcSql += StringTable.GetString(326832);
                lcSql += StringTable.GetString(326933);
                // Each ignore flag adds its own exclusion segment only when it equals exactly 1.
                // The four are independent, so any mix can be applied, and none applies when all
                // are 0.
                if (tnIgnorenbfcclient == 1)
                {
                    lcSql += StringTable.GetString(326956);
                }
                if (tnIgnorenriclient == 1)
                {
                    lcSql += StringTable.GetString(327025);
                }
                if (tnIgnoreNriuccflag == 1)
                {
                    lcSql += StringTable.GetString(327090);
                }
                if (tnIgnoresebimtfclient == 1)
                {
                    lcSql += StringTable.GetString(327213);
                }
                // Closing segments end the statement after any optional exclusions.
                lcSql += StringTable.GetString(327278);
                lcSql += StringTable.GetString(327311);
                lcSql += StringTable.GetString(327370);
                // A new adapter is created for the main query and stored in the same field, so the
                // finally block disposes this one.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Fill adds the query rows to ldttableoutput; a query that matches nothing leaves
                // the table empty rather than causing an error.
                int jj = loLdcommon.moDataadapter.Fill(ldttableoutput);
                // The connection is closed as soon as the result is in memory; the finally block
                // then disposes it as well.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The lookup table is no longer needed once its flag has been read, so it is
                // disposed before returning.
                if (!System.Object.ReferenceEquals(ldttable, null))
                {
                    ldttable.Dispose();
                }
                ldttable = null;
                lcSql = null;
                // Even on success gcErrormessage carries a status: entry 260506 followed by the
                // row count. For example, 42 rows gives that prefix plus "42", and an empty result
                // gives the prefix plus "0", with the empty table still returned rather than null.
                loLdcommon.gcErrormessage = StringTable.GetString(260506) + System.Convert.ToString(ldttableoutput.Rows.Count);
                return ldttableoutput;
            }
            catch (System.Exception err)
            {
                string stack2 = System.String.Empty;
                // Looks for the pattern from entry 125924 in the stack trace; the trimmed trace is
                // kept only when the match is found past the very first character.
                if (System.Text.RegularExpressions.Regex.IsMatch(err.StackTrace, StringTable.GetString(125924)) && System.Text.RegularExpressions.Regex.Match(err.StackTrace, StringTable.GetString(125924)).Index > 0)
                {
                    // Keeps the stack trace text starting six characters after the start of the
                    // first match; otherwise stack2 stays empty.
                    stack2 = err.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(err.StackTrace, StringTable.GetString(125924)).Index + 6);
                }
                // The message combines the exception text, a newline, the current method's name
                // taken through reflection, and the trimmed trace.
                loLdcommon.gcErrormessage = System.String.Concat(StringTable.GetString(125948), err.Message, System.Environment.NewLine, StringTable.GetString(125995), System.Reflection.MethodBase.GetCurrentMethod().Name, StringTable.GetString(327429), stack2);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Logs the full stack trace, the composed message, the firm, the user id joined
                // directly to the login IP address, and whatever SQL text had been built when the
                // failure happened.
                loLdcommon.WriteToErrorLog(StringTable.GetString(327450), err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, System.String.Concat(loLdcommon.gcUserid, loLdcommon.gcLoginipaddress), lcSql);
                // Every exception ends in null, so callers must check for null and read
                // gcErrormessage for the reason.
                return null;
            }
            finally
            {
                // Runs after every return path, including the early validation exits, and releases
                // whichever adapter was last stored.
                if (!System.Object.ReferenceEquals(loLdcommon.moDataadapter, null))
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // The connection is disposed and the field is set to null even after a successful
                // call, so a new open connection must be assigned to gcConn before this or any
                // other method uses it again.
                if (!System.Object.ReferenceEquals(loLdcommon.gcConn, null))
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
    }
}
