/*
 * Runs one query against the Oracle connection held in the shared ldclasslibrary object and
 * returns its rows as a DataTable, or null with gcErrormessage set. It first checks the
 * connection, process bitness and amount, then builds optional filter text from the session's
 * branch arrays and flags. If tcFilename names an existing file, it array-inserts that file's
 * pipe-delimited rows and runs a package procedure inside a transaction. It then assembles the
 * query text from StringTable pieces in one of three variants chosen by tnAngleselection and fills
 * the table. On every path the finally block disposes gcConn and the shared moDataadapter and sets
 * both to null, so each call needs a freshly opened connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Oracle.ManagedDataAccess.Client;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using riskdetails;
using Ldcommon;
using BLL;
namespace sebimtf
{
    public partial class Sebimtfdetails : BLL.BllDisposable
    {
        /// <summary>
        /// tnAngleselection picks the query variant: 1, 3, or any other value, which falls to the
        /// last branch. tnMtfvalfactor only matters as zero versus non-zero. tnManualvalfactor is
        /// written into the text both as itself and as one minus itself. tnOnlinesquareoff only
        /// matters when it equals 1. tnAboveaamount must be zero or more, and it adds a filter only
        /// when it is above zero. A null result means either a failure or no rows; gcErrormessage
        /// tells the two apart.
        /// </summary>
        public DataTable SebimtfSquareoffposition(ldclasslibrary loLdcommon, DateTime tdTransactiondate, DateTime tdLedgerdate, int tnMtfvalfactor, double tnManualvalfactor, int tnAngleselection, int tnOnlinesquareoff, string tcFilename, double tnAboveaamount)
        {
            // Declared outside the try so the catch can pass whatever text was being built or run
            // to WriteToErrorLog. During an upload it holds the insert statement; after that it
            // holds the query.
            var sqlstring = string.Empty;
            // Declared outside the try so the catch can close a reader that is still open when
            // reading a line or converting an amount throws.
            StreamReader tsrFile = null;
            try
            {
                OracleCommand tcmd;
                // Stays null unless an upload file exists. The later ?.Dispose calls rely on that,
                // so a run without a file disposes nothing here.
                var tloTrans = default(OracleTransaction);
                // The command is created before the connection state is checked. It is used only
                // for the two upload statements; the main query runs through a data adapter
                // instead.
                tcmd = loLdcommon.gcConn.CreateCommand();

                // Returns without closing, because the connection is not open. The finally block
                // still disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection Lost";
                    return null;
                }

                // Only a 32-bit process running on a 64-bit operating system is rejected. On a
                // 32-bit operating system the inner check is never reached and the call goes on.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "You must be boot into 64 bit operating system";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // A negative amount is rejected before any file is read or any SQL runs. Zero is
                // accepted and, further down, adds no amount condition, because that condition is
                // appended only when the amount is above zero.
                if (tnAboveaamount < 0)
                {
                    loLdcommon.gcErrormessage = "Amount Cannot be less than zero";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                // Both filters start empty. They are later appended verbatim right after the
                // financial year in every query variant, so when they stay empty they add nothing
                // to the text.
                string lcDealerfilter = string.Empty, lcDealer1filter = string.Empty;
                // Substring(0, 1) needs at least one character. An empty gcBranchid throws here,
                // and the catch turns that into an "SQL Error" message and a null result. Branch
                // ids whose first character differs from Get(586) skip all filtering.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.Get(586))
                {
                    // The single branch id equal to Get(589) is left without filters even though
                    // its first character passes the test above.
                    if (loLdcommon.gcBranchid != StringTable.Get(589))
                    {
                        // When gnSubho is 1, the filter is built from the session arrays. Any
                        // other value gives a single condition on gcBranchcode instead.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // Arrays with up to 75 entries, or any size when gnIndividuallogin is
                            // 1, are written into the query entry by entry. For example, 76
                            // entries with gnIndividuallogin 0 switch to the firm-number and
                            // user-id form in the else branch, and lcDealer1filter then stays
                            // empty.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcDealerfilter = StringTable.Get(600);
                                // Each entry is wrapped between Get(458678) and Get(646). Whether
                                // a separator or a terminator follows depends on the next entry,
                                // as handled below.
                                for (int lnI = 0, loopTo = loLdcommon.gaSubbranchho.Length - 1; lnI <= loopTo; lnI++)
                                {
                                    lcDealerfilter = lcDealerfilter + StringTable.Get(458678) + loLdcommon.gaSubbranchho[lnI] + StringTable.Get(646);
                                    // Trace for ["A","B","",""]: index 0 adds A and, since "B" is
                                    // not blank, the separator Get(651). Index 1 adds B, sees a
                                    // blank next entry, adds the terminator Get(660) and breaks.
                                    // When no blank entry follows, the last element gets neither
                                    // piece and the loop simply ends.
                                    if (lnI + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcDealerfilter = lcDealerfilter + StringTable.Get(651);
                                        }
                                        else
                                        {
                                            lcDealerfilter = lcDealerfilter + StringTable.Get(660);
                                            // Stops at the first blank entry, so trailing blank
                                            // slots in the array never reach the query.
                                            break;
                                        }
                                    }
                                }

                                // Any one of the seven flags set to 1 enables the second filter.
                                // Otherwise lcDealer1filter stays empty even though the list-based
                                // first filter was built.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    int lnI;
                                    lcDealer1filter = lcDealer1filter + StringTable.Get(663);
                                    lnI = 0;
                                    // Walks gaSubbranchcode, not gaSubbranchho. The two arrays are
                                    // read independently and may differ in length and content.
                                    for (int loopTo1 = loLdcommon.gaSubbranchcode.Length - 1; lnI <= loopTo1; lnI++)
                                    {
                                        // Only one flag decides the piece used for every entry, in
                                        // this priority order: family, sub-family, dealer, current
                                        // dealer, team leader, introducer. The final else is
                                        // reached only when gnRelationshipfilter alone is 1,
                                        // because the outer condition guarantees one flag is set.
                                        // For example, with both the dealer and team-leader flags
                                        // at 1, every entry uses Get(748).
                                        if (loLdcommon.gnFamilyfilter == 1)
                                            lcDealer1filter = lcDealer1filter + StringTable.Get(676) + loLdcommon.gaSubbranchcode[lnI] + StringTable.Get(646);
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                            lcDealer1filter = lcDealer1filter + StringTable.Get(709) + loLdcommon.gaSubbranchcode[lnI] + StringTable.Get(646);
                                        else if (loLdcommon.gnDealerfilter == 1)
                                            lcDealer1filter = lcDealer1filter + StringTable.Get(748) + loLdcommon.gaSubbranchcode[lnI] + StringTable.Get(646);
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                            lcDealer1filter = lcDealer1filter + StringTable.Get(789) + loLdcommon.gaSubbranchcode[lnI] + StringTable.Get(646);
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                            lcDealer1filter = lcDealer1filter + StringTable.Get(838) + loLdcommon.gaSubbranchcode[lnI] + StringTable.Get(646);
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                            lcDealer1filter = lcDealer1filter + StringTable.Get(881) + loLdcommon.gaSubbranchcode[lnI] + StringTable.Get(646);
                                        else
                                            lcDealer1filter = lcDealer1filter + StringTable.Get(932) + loLdcommon.gaSubbranchcode[lnI] + StringTable.Get(646);

                                        // Same separator and terminator rule as the first loop:
                                        // Get(651) before a non-blank next entry; Get(660) and a
                                        // break before a blank one.
                                        if (lnI + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                            {
                                                lcDealer1filter = lcDealer1filter + StringTable.Get(651);
                                            }
                                            else
                                            {
                                                lcDealer1filter = lcDealer1filter + StringTable.Get(660);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Replaces the per-entry list with a condition built from
                                // gcFirmnumber and gcUserid, so query size no longer grows with
                                // the array.
                                lcDealerfilter = StringTable.Get(458719);
                                lcDealerfilter = lcDealerfilter + StringTable.Get(1159) + loLdcommon.gcFirmnumber + StringTable.Get(1232) + loLdcommon.gcUserid + StringTable.Get(646);
                                lcDealerfilter = lcDealerfilter + StringTable.Get(1293);
                            }
                        }
                        else
                        {
                            // A single branch-code condition, used when gnSubho is not 1.
                            lcDealerfilter = StringTable.Get(458901) + loLdcommon.gcBranchcode + StringTable.Get(646);
                        }
                    }
                }

                var loDataTable = new DataTable();
                bool lbUploadfromfile;
                lbUploadfromfile = false;
                // File.Exists returns false for a null, empty or missing path. In that case
                // nothing is uploaded, lbUploadfromfile stays false and no error is reported.
                if (File.Exists(tcFilename))
                {
                    // Both upload statements run on tcmd inside this transaction on gcConn. The
                    // transaction object is disposed in the cleanup steps further down.
                    tloTrans = loLdcommon.gcConn.BeginTransaction();
                    tcmd.Transaction = tloTrans;
                    tsrFile = File.OpenText(tcFilename);
                    // Four parallel lists. Index i in each comes from the same file line, which
                    // array binding depends on, because it pairs the elements of the four
                    // parameter arrays by position.
                    var oPanNo = new List<string>();
                    var oICCLId = new List<string>();
                    var oSebiid = new List<string>();
                    var oDiffAmt = new List<double>();
                    string[] filedata;
                    // Peek returns -1 at end of file, so every line is read, including blank ones;
                    // blank lines are then rejected by the field count.
                    while (tsrFile.Peek() != -1)
                    {
                        // "|"[0] is the single character '|'. Split keeps empty fields, so
                        // "A||C|1" yields four fields with an empty second one.
                        filedata = tsrFile.ReadLine().Split("|"[0]);
                        // UBound equal to 3 means exactly four fields. "P1|I1|S1|1500.5" is
                        // accepted. "P1|I1|S1" (three fields) and "P1|I1|S1|1500.5|" (five fields,
                        // from the trailing pipe) are skipped without any message.
                        if (Information.UBound(filedata) == 3)
                        {
                            oPanNo.Add(filedata[0]);
                            oICCLId.Add(filedata[1]);
                            oSebiid.Add(filedata[2]);
                            oDiffAmt.Add(Convert.ToDouble(filedata[3]));
                        }
                    }

                    // The reader is closed as soon as reading ends, so the file is not held open
                    // while the database work runs.
                    if (tsrFile != null)
                        tsrFile.Close();
                    // Parameter names come from StringTable and must match the bind names in the
                    // statement text, because BindByName is set below. The three text parameters
                    // are fixed-width Char with sizes 10, 10 and 12.
                    var dtPan = new OracleParameter(StringTable.Get(217783), OracleDbType.Char, 10, ParameterDirection.Input);
                    var dtICCL = new OracleParameter(StringTable.Get(217758), OracleDbType.Char, 10, ParameterDirection.Input);
                    var dtSebi = new OracleParameter(StringTable.Get(328298), OracleDbType.Char, 12, ParameterDirection.Input);
                    var dtDiffAmt = new OracleParameter(StringTable.Get(217810), OracleDbType.Double);
                    // The insert statement is assembled from two StringTable pieces. It stays in
                    // sqlstring until the query text replaces it, so a failure here logs this
                    // statement.
                    sqlstring = StringTable.Get(458950);
                    sqlstring += StringTable.Get(459098);
                    tcmd.CommandText = sqlstring;
                    tcmd.CommandType = CommandType.Text;
                    // Binding by name lets the four parameters be added in any order relative to
                    // their placeholders in the text.
                    tcmd.BindByName = true;
                    // ArrayBindCount is the number of accepted lines. With an array assigned to
                    // each parameter's Value, the single ExecuteNonQuery below sends the statement
                    // once per element; for example, three valid lines give three executions in
                    // one round trip.
                    tcmd.ArrayBindCount = oPanNo.Count().ToSafeInt();
                    dtPan.Value = oPanNo.ToArray();
                    dtICCL.Value = oICCLId.ToArray();
                    dtSebi.Value = oSebiid.ToArray();
                    dtDiffAmt.Value = oDiffAmt.ToArray();
                    // Guarantees that only the four upload parameters are bound to this execution.
                    tcmd.Parameters?.Clear();
                    tcmd.Parameters.Add(dtPan);
                    tcmd.Parameters.Add(dtICCL);
                    tcmd.Parameters.Add(dtSebi);
                    tcmd.Parameters.Add(dtDiffAmt);
                    tcmd.ExecuteNonQuery();
                    // Once the insert has run, the parameters and lists are no longer needed and
                    // are released here.
                    dtPan?.Dispose();
                    dtICCL?.Dispose();
                    dtSebi?.Dispose();
                    dtDiffAmt?.Dispose();
                    dtPan = null;
                    dtICCL = null;
                    dtSebi = null;
                    dtDiffAmt = null;
                    oPanNo?.Clear();
                    oICCLId?.Clear();
                    oSebiid?.Clear();
                    oDiffAmt?.Clear();
                    oICCLId = null;
                    oPanNo = null;
                    oSebiid = null;
                    oDiffAmt = null;
                    // Set only after the insert has succeeded. This flag selects the
                    // upload-specific pieces in every query variant and is written into the text
                    // as 1 or 0.
                    lbUploadfromfile = true;
                    // Runs the package procedure as an anonymous PL/SQL block on the same command,
                    // so it executes after the rows are inserted and inside the same transaction.
                    tcmd.CommandText = "Begin pkg_mtvalrun_sebindsremove.prc_alter_sebiuploadnsdl; End;";
                    // The upload parameters are removed and ArrayBindCount is reset to 0, so the
                    // block runs once as an ordinary execution with no binds.
                    tcmd.Parameters?.Clear();
                    tcmd.ArrayBindCount = 0;
                    tcmd.CommandType = CommandType.Text;
                    tcmd.ExecuteNonQuery();
                }

                // Clears the upload statement text so that the query is built from an empty
                // string.
                sqlstring = string.Empty;
                // Three variants share most of their pieces. Only 1 and 3 are tested explicitly;
                // every other value, including 0, 2 and negatives, builds the last variant.
                if (tnAngleselection == 1)
                {
                    sqlstring += StringTable.Get(459328);
                    sqlstring += StringTable.Get(459381);
                    sqlstring += StringTable.Get(459448);
                    sqlstring += StringTable.Get(459575);
                    // The upload flag is embedded as the literal 1 or 0 between Get(459666) and
                    // Get(16164).
                    sqlstring = sqlstring + StringTable.Get(459666) + (lbUploadfromfile == true ? 1 : 0) + StringTable.Get(16164);
                    sqlstring += StringTable.Get(459699);
                    sqlstring += StringTable.Get(459752);
                    sqlstring += StringTable.Get(459837);
                    sqlstring += StringTable.Get(459958);
                    // These two pieces exist only for an upload run. The same pair is added at the
                    // same point in all three variants.
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(460065);
                        sqlstring += StringTable.Get(460172);
                    }

                    // Values are concatenated directly into the text rather than bound as
                    // parameters. The firm number sits between Get(460322) and Get(646), the same
                    // closing piece used around each filter entry above.
                    sqlstring = sqlstring + StringTable.Get(460322) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    // Every date in the query is written with the format string Get(2548).
                    // Transaction dates are usually followed by Get(2569); in a few places
                    // Get(229982) follows instead.
                    sqlstring = sqlstring + StringTable.Get(460427) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                    sqlstring += StringTable.Get(460559);
                    sqlstring += StringTable.Get(460654);
                    sqlstring += StringTable.Get(460679);
                    sqlstring += StringTable.Get(460716);
                    sqlstring += StringTable.Get(460837);
                    sqlstring += StringTable.Get(461101);
                    // The ledger date is inserted twice in this head section, both times closed by
                    // Get(461249). The same pattern appears in all three variants.
                    sqlstring = sqlstring + StringTable.Get(461144) + Conversions.ToDate(tdLedgerdate).ToString(StringTable.Get(2548)) + StringTable.Get(461249);
                    sqlstring += StringTable.Get(4435);
                    sqlstring += StringTable.Get(461292);
                    sqlstring += StringTable.Get(461343);
                    sqlstring += StringTable.Get(461593);
                    sqlstring += StringTable.Get(461662);
                    sqlstring += StringTable.Get(461101);
                    sqlstring = sqlstring + StringTable.Get(461144) + Conversions.ToDate(tdLedgerdate).ToString(StringTable.Get(2548)) + StringTable.Get(461249);
                    sqlstring += StringTable.Get(4435);
                    sqlstring += StringTable.Get(461292);
                    sqlstring += StringTable.Get(461930);
                    sqlstring += StringTable.Get(462178);
                    sqlstring += StringTable.Get(185923);
                    sqlstring += StringTable.Get(462251);
                    sqlstring += StringTable.Get(462354);
                    sqlstring += StringTable.Get(462479);
                    sqlstring += StringTable.Get(462546);
                    sqlstring += StringTable.Get(462667);
                    sqlstring = sqlstring + StringTable.Get(462794) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    // The financial year goes in first, then the two filters built above. Empty
                    // filters add nothing, so users without branch restrictions get the text
                    // without these conditions.
                    sqlstring = sqlstring + StringTable.Get(45287) + loLdcommon.gnFinancialyear.ToString() + StringTable.Get(6739) + lcDealerfilter + lcDealer1filter;
                    sqlstring += StringTable.Get(462863);
                    sqlstring += StringTable.Get(462896);
                    // Variant 1 uses Get(65136) here; variant 3 and the default variant use
                    // Get(477243) at the same spot.
                    sqlstring += StringTable.Get(65136);
                    sqlstring += StringTable.Get(462955);
                    sqlstring += StringTable.Get(463012);
                    sqlstring += StringTable.Get(463174);
                    // A zero tnMtfvalfactor writes both the factor and one minus it into the text.
                    // For example, 0.25 inserts "0.75" twice and "0.25" once; any non-zero
                    // tnMtfvalfactor inserts only "0.25", three times. double.ToString follows the
                    // current culture, so a comma-decimal culture would write "0,75".
                    if (tnMtfvalfactor == 0)
                    {
                        sqlstring += StringTable.Get(463308);
                        sqlstring += StringTable.Get(463347);
                        sqlstring += StringTable.Get(463466);
                        sqlstring += StringTable.Get(463606);
                        sqlstring += StringTable.Get(463834);
                        sqlstring += StringTable.Get(463976);
                        sqlstring += StringTable.Get(464114);
                        sqlstring = sqlstring + StringTable.Get(464256) + (1.0 - tnManualvalfactor).ToString() + StringTable.Get(464392) + tnManualvalfactor.ToString() + StringTable.Get(4422);
                        sqlstring += StringTable.Get(464405);
                        sqlstring += StringTable.Get(464585);
                        sqlstring += StringTable.Get(464696);
                        sqlstring += StringTable.Get(464832);
                        sqlstring += StringTable.Get(415931);
                        sqlstring += StringTable.Get(416077);
                        sqlstring += StringTable.Get(416219);
                        sqlstring += StringTable.Get(465052);
                        sqlstring += StringTable.Get(61982);
                        sqlstring = sqlstring + StringTable.Get(465190) + (1.0 - tnManualvalfactor).ToString() + StringTable.Get(6739);
                        sqlstring += StringTable.Get(465295);
                    }
                    else
                    {
                        // In the non-zero path the manual factor itself fills all three slots, and
                        // the closing pieces Get(465484) and Get(465718) replace those of the zero
                        // path.
                        sqlstring += StringTable.Get(87760);
                        sqlstring = sqlstring + StringTable.Get(465364) + tnManualvalfactor.ToString() + StringTable.Get(465467) + tnManualvalfactor.ToString() + StringTable.Get(4422);
                        sqlstring += StringTable.Get(465484);
                        sqlstring += StringTable.Get(87370);
                        sqlstring = sqlstring + StringTable.Get(465190) + tnManualvalfactor.ToString() + StringTable.Get(6739);
                        sqlstring += StringTable.Get(465718);
                    }

                    // From here to the firm-number insertion, variant 1 and the default variant
                    // append the same pieces; variant 3 differs in one piece.
                    sqlstring += StringTable.Get(465789);
                    sqlstring += StringTable.Get(465919);
                    sqlstring += StringTable.Get(466055);
                    sqlstring += StringTable.Get(466279);
                    sqlstring += StringTable.Get(466425);
                    sqlstring += StringTable.Get(466567);
                    sqlstring += StringTable.Get(466715);
                    sqlstring += StringTable.Get(466853);
                    // An upload run swaps in Get(466932) for Get(467526). This is the only
                    // upload-dependent choice between the factor section and the trio further
                    // down.
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(466932);
                    }
                    else
                    {
                        sqlstring += StringTable.Get(467526);
                    }

                    sqlstring += StringTable.Get(467585);
                    sqlstring += StringTable.Get(467696);
                    sqlstring += StringTable.Get(467830);
                    sqlstring += StringTable.Get(468006);
                    sqlstring += StringTable.Get(468178);
                    sqlstring += StringTable.Get(66204);
                    sqlstring += StringTable.Get(468366);
                    sqlstring += StringTable.Get(468512);
                    sqlstring += StringTable.Get(468652);
                    sqlstring += StringTable.Get(468759);
                    sqlstring += StringTable.Get(468913);
                    sqlstring += StringTable.Get(469063);
                    sqlstring += StringTable.Get(469213);
                    sqlstring += StringTable.Get(469373);
                    sqlstring += StringTable.Get(469549);
                    // The same three upload-only pieces appear before each firm-number and
                    // transaction-date pair in all variants.
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(469717);
                        sqlstring += StringTable.Get(469824);
                        sqlstring += StringTable.Get(469976);
                    }

                    sqlstring = sqlstring + StringTable.Get(470124) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring = sqlstring + StringTable.Get(470221) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                    sqlstring += StringTable.Get(470344);
                    sqlstring += StringTable.Get(379817);
                    sqlstring += StringTable.Get(470502);
                    sqlstring += StringTable.Get(460654);
                    sqlstring += StringTable.Get(470593);
                    sqlstring += StringTable.Get(470630);
                    sqlstring += StringTable.Get(470786);
                    sqlstring += StringTable.Get(471042);
                    sqlstring += StringTable.Get(6272);
                    sqlstring += StringTable.Get(471129);
                    sqlstring += StringTable.Get(471263);
                    sqlstring = sqlstring + StringTable.Get(471393) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    // Unlike the earlier transaction-date insertion, this one is closed with
                    // Get(229982) instead of Get(2569).
                    sqlstring = sqlstring + StringTable.Get(471492) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(229982);
                    sqlstring += StringTable.Get(471603);
                    sqlstring += StringTable.Get(379817);
                    sqlstring += StringTable.Get(471779);
                    sqlstring += StringTable.Get(471862);
                    sqlstring += StringTable.Get(471881);
                    sqlstring += StringTable.Get(471974);
                    sqlstring += StringTable.Get(472071);
                    sqlstring += StringTable.Get(472144);
                    sqlstring += StringTable.Get(472217);
                    sqlstring += StringTable.Get(472302);
                    sqlstring += StringTable.Get(472379);
                    sqlstring += StringTable.Get(472462);
                    sqlstring += StringTable.Get(472551);
                    sqlstring += StringTable.Get(472658);
                    sqlstring += StringTable.Get(472749);
                    sqlstring += StringTable.Get(472864);
                    sqlstring += StringTable.Get(472981);
                    sqlstring += StringTable.Get(473153);
                    sqlstring += StringTable.Get(473313);
                    sqlstring += StringTable.Get(473420);
                    sqlstring += StringTable.Get(473515);
                    sqlstring += StringTable.Get(473612);
                    sqlstring += StringTable.Get(473731);
                    // An upload takes precedence here: when a file was loaded, tnOnlinesquareoff
                    // is ignored for this piece. Only without an upload does online square-off
                    // (value 1) choose the six-piece block over the three-piece default.
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(473838);
                    }
                    else if (tnOnlinesquareoff == 1)
                    {
                        sqlstring += StringTable.Get(473937);
                        sqlstring += StringTable.Get(474048);
                        sqlstring += StringTable.Get(474159);
                        sqlstring += StringTable.Get(474220);
                        sqlstring += StringTable.Get(474048);
                        sqlstring += StringTable.Get(474327);
                    }
                    else
                    {
                        sqlstring += StringTable.Get(474481);
                        sqlstring += StringTable.Get(474649);
                        sqlstring += StringTable.Get(474813);
                    }

                    sqlstring += StringTable.Get(474886);
                    sqlstring += StringTable.Get(474927);
                    sqlstring += StringTable.Get(475010);
                    sqlstring += StringTable.Get(475152);
                    sqlstring += StringTable.Get(475211);
                    sqlstring += StringTable.Get(240767);
                    sqlstring = sqlstring + StringTable.Get(475328) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring += StringTable.Get(475397);
                    sqlstring += StringTable.Get(475500);
                    sqlstring = sqlstring + StringTable.Get(475571) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring += StringTable.Get(475656);
                    // This block is appended whenever tnOnlinesquareoff is 1, even after an
                    // upload. It carries its own firm-number and transaction-date insertions.
                    if (tnOnlinesquareoff == 1)
                    {
                        sqlstring += StringTable.Get(475775);
                        sqlstring = sqlstring + StringTable.Get(475846) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                        sqlstring += StringTable.Get(475937);
                        sqlstring = sqlstring + StringTable.Get(476067) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                        sqlstring += StringTable.Get(476184);
                    }

                    // Without an upload, the tail depends on online square-off. The amount
                    // condition can only appear in the non-online path, so tnAboveaamount has no
                    // effect on upload runs or online runs.
                    if (lbUploadfromfile == false)
                    {
                        if (tnOnlinesquareoff == 1)
                        {
                            sqlstring += StringTable.Get(476271);
                            sqlstring += StringTable.Get(474048);
                            sqlstring += StringTable.Get(474159);
                            sqlstring += StringTable.Get(474220);
                            sqlstring += StringTable.Get(474048);
                            sqlstring += StringTable.Get(476392);
                        }
                        else
                        {
                            sqlstring += StringTable.Get(476528);
                            sqlstring += StringTable.Get(476692);
                            // The amount is written with double.ToString. For example, 5000
                            // appends Get(477018) followed by "5000", and 2500.5 appends "2500.5"
                            // in a culture that uses a point. Zero appends nothing, and negatives
                            // were rejected at the start.
                            if (tnAboveaamount > 0)
                            {
                                sqlstring += StringTable.Get(476850);
                                sqlstring = sqlstring + StringTable.Get(477018) + tnAboveaamount.ToString();
                            }
                        }
                    }

                    // Two closing pieces end variant 1. The query text is complete here and goes
                    // to the data adapter after the branch.
                    sqlstring += StringTable.Get(167701);
                    sqlstring += StringTable.Get(477172);
                }
                else if (tnAngleselection == 3)
                {
                    // Variant 3 starts with the same head as variant 1 up to the filters, then
                    // differs: it uses Get(477243), and its factor section changes with the upload
                    // flag.
                    sqlstring += StringTable.Get(459328);
                    sqlstring += StringTable.Get(459381);
                    sqlstring += StringTable.Get(459448);
                    sqlstring += StringTable.Get(459575);
                    sqlstring = sqlstring + StringTable.Get(459666) + (lbUploadfromfile == true ? 1 : 0) + StringTable.Get(16164);
                    sqlstring += StringTable.Get(459699);
                    sqlstring += StringTable.Get(459752);
                    sqlstring += StringTable.Get(459837);
                    sqlstring += StringTable.Get(459958);
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(460065);
                        sqlstring += StringTable.Get(460172);
                    }

                    sqlstring = sqlstring + StringTable.Get(460322) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring = sqlstring + StringTable.Get(460427) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                    sqlstring += StringTable.Get(460559);
                    sqlstring += StringTable.Get(460654);
                    sqlstring += StringTable.Get(460679);
                    sqlstring += StringTable.Get(460716);
                    sqlstring += StringTable.Get(460837);
                    sqlstring += StringTable.Get(461101);
                    sqlstring = sqlstring + StringTable.Get(461144) + Conversions.ToDate(tdLedgerdate).ToString(StringTable.Get(2548)) + StringTable.Get(461249);
                    sqlstring += StringTable.Get(4435);
                    sqlstring += StringTable.Get(461292);
                    sqlstring += StringTable.Get(461343);
                    sqlstring += StringTable.Get(461593);
                    sqlstring += StringTable.Get(461662);
                    sqlstring += StringTable.Get(461101);
                    sqlstring = sqlstring + StringTable.Get(461144) + Conversions.ToDate(tdLedgerdate).ToString(StringTable.Get(2548)) + StringTable.Get(461249);
                    sqlstring += StringTable.Get(4435);
                    sqlstring += StringTable.Get(461292);
                    sqlstring += StringTable.Get(461930);
                    sqlstring += StringTable.Get(462178);
                    sqlstring += StringTable.Get(185923);
                    sqlstring += StringTable.Get(462251);
                    sqlstring += StringTable.Get(462354);
                    sqlstring += StringTable.Get(462479);
                    sqlstring += StringTable.Get(462546);
                    sqlstring += StringTable.Get(462667);
                    sqlstring = sqlstring + StringTable.Get(462794) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring = sqlstring + StringTable.Get(45287) + loLdcommon.gnFinancialyear.ToString() + StringTable.Get(6739) + lcDealerfilter + lcDealer1filter;
                    sqlstring += StringTable.Get(462863);
                    sqlstring += StringTable.Get(462896);
                    sqlstring += StringTable.Get(477243);
                    sqlstring += StringTable.Get(462955);
                    sqlstring += StringTable.Get(463012);
                    // Here, unlike variant 1, an upload run changes the factor section.
                    // Get(477262) replaces Get(463174), and in the zero-factor path Get(477592),
                    // Get(477972) and Get(478284) replace Get(464405), Get(464585) and
                    // Get(465190).
                    if (lbUploadfromfile == false)
                    {
                        sqlstring += StringTable.Get(463174);
                        if (tnMtfvalfactor == 0)
                        {
                            sqlstring += StringTable.Get(463308);
                            sqlstring += StringTable.Get(463347);
                            sqlstring += StringTable.Get(463466);
                            sqlstring += StringTable.Get(463606);
                            sqlstring += StringTable.Get(463834);
                            sqlstring += StringTable.Get(463976);
                            sqlstring += StringTable.Get(464114);
                            sqlstring = sqlstring + StringTable.Get(464256) + (1.0 - tnManualvalfactor).ToString() + StringTable.Get(464392) + tnManualvalfactor.ToString() + StringTable.Get(4422);
                            sqlstring += StringTable.Get(464405);
                            sqlstring += StringTable.Get(464585);
                            sqlstring += StringTable.Get(464696);
                            sqlstring += StringTable.Get(464832);
                            sqlstring += StringTable.Get(415931);
                            sqlstring += StringTable.Get(416077);
                            sqlstring += StringTable.Get(416219);
                            sqlstring += StringTable.Get(465052);
                            sqlstring += StringTable.Get(61982);
                            sqlstring = sqlstring + StringTable.Get(465190) + (1.0 - tnManualvalfactor).ToString() + StringTable.Get(6739);
                            sqlstring += StringTable.Get(465295);
                        }
                        else
                        {
                            sqlstring += StringTable.Get(87760);
                            sqlstring = sqlstring + StringTable.Get(465364) + tnManualvalfactor.ToString() + StringTable.Get(465467) + tnManualvalfactor.ToString() + StringTable.Get(4422);
                            sqlstring += StringTable.Get(465484);
                            sqlstring += StringTable.Get(87370);
                            sqlstring = sqlstring + StringTable.Get(465190) + tnManualvalfactor.ToString() + StringTable.Get(6739);
                            sqlstring += StringTable.Get(465718);
                        }
                    }
                    else
                    {
                        // Upload version of the factor section. It keeps the same factor
                        // arithmetic as the non-upload version, for example 0.25 and 0.75 when
                        // tnMtfvalfactor is zero, with different surrounding pieces.
                        sqlstring += StringTable.Get(477262);
                        if (tnMtfvalfactor == 0)
                        {
                            sqlstring += StringTable.Get(463308);
                            sqlstring += StringTable.Get(463347);
                            sqlstring += StringTable.Get(463466);
                            sqlstring += StringTable.Get(463606);
                            sqlstring += StringTable.Get(463834);
                            sqlstring += StringTable.Get(463976);
                            sqlstring += StringTable.Get(464114);
                            sqlstring = sqlstring + StringTable.Get(464256) + (1.0 - tnManualvalfactor).ToString() + StringTable.Get(464392) + tnManualvalfactor.ToString() + StringTable.Get(4422);
                            sqlstring += StringTable.Get(477592);
                            sqlstring += StringTable.Get(477972);
                            sqlstring += StringTable.Get(464696);
                            sqlstring += StringTable.Get(464832);
                            sqlstring += StringTable.Get(415931);
                            sqlstring += StringTable.Get(416077);
                            sqlstring += StringTable.Get(416219);
                            sqlstring += StringTable.Get(465052);
                            sqlstring += StringTable.Get(61982);
                            sqlstring = sqlstring + StringTable.Get(478284) + (1.0 - tnManualvalfactor).ToString() + StringTable.Get(6739);
                            sqlstring += StringTable.Get(465295);
                        }
                        else
                        {
                            sqlstring += StringTable.Get(87760);
                            sqlstring = sqlstring + StringTable.Get(465364) + tnManualvalfactor.ToString() + StringTable.Get(465467) + tnManualvalfactor.ToString() + StringTable.Get(4422);
                            sqlstring += StringTable.Get(478590);
                            sqlstring += StringTable.Get(87370);
                            sqlstring = sqlstring + StringTable.Get(478284) + tnManualvalfactor.ToString() + StringTable.Get(6739);
                            sqlstring += StringTable.Get(465718);
                        }
                    }

                    sqlstring += StringTable.Get(465789);
                    sqlstring += StringTable.Get(465919);
                    sqlstring += StringTable.Get(466055);
                    sqlstring += StringTable.Get(466279);
                    sqlstring += StringTable.Get(466425);
                    // Get(479024) takes the place of the Get(466567) used by the other two
                    // variants.
                    sqlstring += StringTable.Get(479024);
                    sqlstring += StringTable.Get(466715);
                    sqlstring += StringTable.Get(466853);
                    // For an upload, variant 3 appends an eight-piece block here instead of the
                    // single Get(466932) used by the other variants.
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(463308);
                        sqlstring += StringTable.Get(479170);
                        sqlstring += StringTable.Get(479400);
                        sqlstring += StringTable.Get(61982);
                        sqlstring += StringTable.Get(479503);
                        sqlstring += StringTable.Get(479683);
                        sqlstring += StringTable.Get(479863);
                        sqlstring += StringTable.Get(479918);
                    }
                    else
                    {
                        sqlstring += StringTable.Get(467526);
                    }

                    sqlstring += StringTable.Get(467585);
                    sqlstring += StringTable.Get(467696);
                    sqlstring += StringTable.Get(467830);
                    sqlstring += StringTable.Get(468006);
                    sqlstring += StringTable.Get(468178);
                    sqlstring += StringTable.Get(66204);
                    sqlstring += StringTable.Get(468366);
                    sqlstring += StringTable.Get(468512);
                    sqlstring += StringTable.Get(468652);
                    sqlstring += StringTable.Get(468759);
                    sqlstring += StringTable.Get(468913);
                    sqlstring += StringTable.Get(469063);
                    sqlstring += StringTable.Get(469213);
                    sqlstring += StringTable.Get(469373);
                    sqlstring += StringTable.Get(469549);
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(469717);
                        sqlstring += StringTable.Get(469824);
                        sqlstring += StringTable.Get(469976);
                    }

                    sqlstring = sqlstring + StringTable.Get(470124) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring = sqlstring + StringTable.Get(470221) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                    sqlstring += StringTable.Get(470344);
                    sqlstring += StringTable.Get(379817);
                    sqlstring += StringTable.Get(470502);
                    sqlstring += StringTable.Get(460654);
                    sqlstring += StringTable.Get(470593);
                    sqlstring += StringTable.Get(470630);
                    sqlstring += StringTable.Get(470786);
                    sqlstring += StringTable.Get(471042);
                    sqlstring += StringTable.Get(6272);
                    sqlstring += StringTable.Get(471129);
                    sqlstring += StringTable.Get(471263);
                    sqlstring = sqlstring + StringTable.Get(471393) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring = sqlstring + StringTable.Get(471492) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                    sqlstring += StringTable.Get(471603);
                    sqlstring += StringTable.Get(379817);
                    sqlstring += StringTable.Get(471779);
                    // From here variant 3's middle section diverges from variant 1, using a run of
                    // pieces that the default variant shares. The default variant ends this run
                    // with Get(494310) instead of Get(480997).
                    sqlstring += StringTable.Get(33560);
                    sqlstring += StringTable.Get(479989);
                    sqlstring += StringTable.Get(480030);
                    sqlstring += StringTable.Get(480174);
                    sqlstring += StringTable.Get(480358);
                    sqlstring += StringTable.Get(480530);
                    sqlstring += StringTable.Get(480649);
                    sqlstring += StringTable.Get(480756);
                    sqlstring += StringTable.Get(480865);
                    sqlstring += StringTable.Get(480997);
                    // Same precedence as in variant 1: an upload ignores tnOnlinesquareoff. The
                    // non-upload, non-online default here is Get(481342), Get(481522) and
                    // Get(481700).
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(481116);
                    }
                    else if (tnOnlinesquareoff == 1)
                    {
                        sqlstring += StringTable.Get(481227);
                        sqlstring += StringTable.Get(474048);
                        sqlstring += StringTable.Get(474159);
                        sqlstring += StringTable.Get(474220);
                        sqlstring += StringTable.Get(474048);
                        sqlstring += StringTable.Get(474327);
                    }
                    else
                    {
                        sqlstring += StringTable.Get(481342);
                        sqlstring += StringTable.Get(481522);
                        sqlstring += StringTable.Get(481700);
                    }

                    sqlstring += StringTable.Get(481791);
                    sqlstring += StringTable.Get(481844);
                    sqlstring += StringTable.Get(481939);
                    sqlstring += StringTable.Get(482093);
                    sqlstring += StringTable.Get(482164);
                    // Same online block as variant 1, appended whenever tnOnlinesquareoff is 1,
                    // whether or not a file was uploaded.
                    if (tnOnlinesquareoff == 1)
                    {
                        sqlstring += StringTable.Get(475775);
                        sqlstring = sqlstring + StringTable.Get(475846) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                        sqlstring += StringTable.Get(475937);
                        sqlstring = sqlstring + StringTable.Get(476067) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                        sqlstring += StringTable.Get(476184);
                    }

                    if (lbUploadfromfile == false)
                    {
                        if (tnOnlinesquareoff == 1)
                        {
                            sqlstring += StringTable.Get(476271);
                            sqlstring += StringTable.Get(474048);
                            sqlstring += StringTable.Get(474159);
                            sqlstring += StringTable.Get(474220);
                            sqlstring += StringTable.Get(474048);
                            sqlstring += StringTable.Get(476392);
                        }
                        else
                        {
                            sqlstring += StringTable.Get(476528);
                            // Get(482296) replaces variant 1's Get(476692) before the optional
                            // amount condition, which follows the same greater-than-zero rule.
                            sqlstring += StringTable.Get(482296);
                            if (tnAboveaamount > 0)
                            {
                                sqlstring += StringTable.Get(476850);
                                sqlstring = sqlstring + StringTable.Get(477018) + tnAboveaamount.ToString();
                            }
                        }
                    }

                    // Variant 3 continues past the point where variant 1 ends, with a further
                    // section that again inserts the upload trio, the firm number and the
                    // transaction date.
                    sqlstring += StringTable.Get(460654);
                    sqlstring += StringTable.Get(482444);
                    sqlstring += StringTable.Get(482485);
                    sqlstring += StringTable.Get(482653);
                    sqlstring += StringTable.Get(482768);
                    sqlstring += StringTable.Get(482867);
                    sqlstring += StringTable.Get(482992);
                    sqlstring += StringTable.Get(483200);
                    sqlstring += StringTable.Get(483394);
                    sqlstring += StringTable.Get(483524);
                    sqlstring += StringTable.Get(483645);
                    sqlstring += StringTable.Get(483766);
                    sqlstring += StringTable.Get(484126);
                    sqlstring += StringTable.Get(484235);
                    sqlstring += StringTable.Get(484320);
                    sqlstring += StringTable.Get(484470);
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(469717);
                        sqlstring += StringTable.Get(469824);
                        sqlstring += StringTable.Get(469976);
                    }

                    sqlstring = sqlstring + StringTable.Get(140699) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    // This transaction date is closed with Get(229982), matching the second date
                    // insertion in the earlier section.
                    sqlstring = sqlstring + StringTable.Get(484614) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(229982);
                    sqlstring += StringTable.Get(484741);
                    sqlstring += StringTable.Get(484983);
                    sqlstring += StringTable.Get(485012);
                    sqlstring += StringTable.Get(485071);
                    sqlstring += StringTable.Get(485140);
                    sqlstring += StringTable.Get(485243);
                    sqlstring += StringTable.Get(485354);
                    sqlstring += StringTable.Get(485492);
                    sqlstring += StringTable.Get(15195);
                    sqlstring += StringTable.Get(485577);
                    sqlstring += StringTable.Get(485715);
                    // The firm number appears several more times in this section. Each occurrence
                    // is wrapped by its own opening piece and Get(646).
                    sqlstring = sqlstring + StringTable.Get(485857) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring += StringTable.Get(485938);
                    sqlstring += StringTable.Get(486023);
                    sqlstring += StringTable.Get(33560);
                    sqlstring += StringTable.Get(486126);
                    sqlstring += StringTable.Get(485071);
                    sqlstring += StringTable.Get(486183);
                    sqlstring += StringTable.Get(486254);
                    sqlstring += StringTable.Get(486321);
                    sqlstring += StringTable.Get(65136);
                    sqlstring += StringTable.Get(486414);
                    sqlstring += StringTable.Get(486461);
                    sqlstring += StringTable.Get(486558);
                    sqlstring += StringTable.Get(486667);
                    sqlstring += StringTable.Get(486752);
                    sqlstring += StringTable.Get(486837);
                    sqlstring += StringTable.Get(486934);
                    sqlstring += StringTable.Get(487023);
                    sqlstring += StringTable.Get(487118);
                    sqlstring += StringTable.Get(487219);
                    sqlstring += StringTable.Get(487338);
                    sqlstring += StringTable.Get(487441);
                    sqlstring += StringTable.Get(487568);
                    sqlstring += StringTable.Get(487698);
                    sqlstring += StringTable.Get(487830);
                    sqlstring += StringTable.Get(487970);
                    sqlstring += StringTable.Get(488059);
                    sqlstring += StringTable.Get(488193);
                    sqlstring += StringTable.Get(488308);
                    sqlstring += StringTable.Get(488407);
                    sqlstring += StringTable.Get(488553);
                    sqlstring += StringTable.Get(488693);
                    // The upload run appends three pieces; the non-upload run appends four,
                    // reusing Get(488407) and Get(488553) from the shared sequence above.
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(488766);
                        sqlstring += StringTable.Get(488059);
                        sqlstring += StringTable.Get(488849);
                    }
                    else
                    {
                        sqlstring += StringTable.Get(488966);
                        sqlstring += StringTable.Get(488407);
                        sqlstring += StringTable.Get(488553);
                        sqlstring += StringTable.Get(489077);
                    }

                    sqlstring += StringTable.Get(489209);
                    sqlstring += StringTable.Get(489260);
                    sqlstring += StringTable.Get(489349);
                    sqlstring += StringTable.Get(489481);
                    // Two more firm-number insertions. They follow the same pattern in the default
                    // variant, just before its closing pieces.
                    sqlstring = sqlstring + StringTable.Get(489548) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring += StringTable.Get(489629);
                    sqlstring += StringTable.Get(489748);
                    sqlstring = sqlstring + StringTable.Get(489829) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring += StringTable.Get(489924);
                    sqlstring += StringTable.Get(490058);
                    sqlstring += StringTable.Get(490188);
                    sqlstring += StringTable.Get(490237);
                    sqlstring += StringTable.Get(186795);
                    sqlstring += StringTable.Get(490403);
                    sqlstring += StringTable.Get(490514);
                    sqlstring += StringTable.Get(490637);
                    sqlstring += StringTable.Get(490732);
                    sqlstring += StringTable.Get(490827);
                    sqlstring += StringTable.Get(490934);
                    sqlstring += StringTable.Get(491033);
                    sqlstring += StringTable.Get(491136);
                    sqlstring += StringTable.Get(491247);
                    sqlstring += StringTable.Get(491374);
                    sqlstring += StringTable.Get(491485);
                    sqlstring += StringTable.Get(491621);
                    sqlstring += StringTable.Get(491728);
                    sqlstring += StringTable.Get(491823);
                    sqlstring += StringTable.Get(491942);
                    sqlstring += StringTable.Get(492049);
                    sqlstring += StringTable.Get(492144);
                    sqlstring += StringTable.Get(492263);
                    sqlstring += StringTable.Get(492370);
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(492518);
                    }
                    else
                    {
                        sqlstring += StringTable.Get(492518);
                    }

                    // These pieces close variant 3. No values from the parameters are inserted
                    // after this point.
                    sqlstring += StringTable.Get(492627);
                    sqlstring += StringTable.Get(2760);
                    sqlstring += StringTable.Get(492716);
                    sqlstring += StringTable.Get(492797);
                    sqlstring += StringTable.Get(492890);
                    sqlstring += StringTable.Get(492963);
                    sqlstring += StringTable.Get(493036);
                    sqlstring += StringTable.Get(493115);
                    sqlstring += StringTable.Get(493190);
                    sqlstring += StringTable.Get(493267);
                    sqlstring += StringTable.Get(493348);
                    sqlstring += StringTable.Get(493437);
                    sqlstring += StringTable.Get(493518);
                    sqlstring += StringTable.Get(493611);
                    sqlstring += StringTable.Get(493710);
                    sqlstring += StringTable.Get(493789);
                    sqlstring += StringTable.Get(493862);
                    sqlstring += StringTable.Get(493947);
                    sqlstring += StringTable.Get(494026);
                    sqlstring += StringTable.Get(494099);
                    sqlstring += StringTable.Get(494184);
                    sqlstring += StringTable.Get(494263);
                }
                else
                {
                    // Default variant, built for any tnAngleselection other than 1 and 3. Its head
                    // and upload-dependent factor section match variant 3, and its middle section
                    // matches variant 1.
                    sqlstring += StringTable.Get(459328);
                    sqlstring += StringTable.Get(459381);
                    sqlstring += StringTable.Get(459448);
                    sqlstring += StringTable.Get(459575);
                    sqlstring = sqlstring + StringTable.Get(459666) + (lbUploadfromfile == true ? 1 : 0) + StringTable.Get(16164);
                    sqlstring += StringTable.Get(459699);
                    sqlstring += StringTable.Get(459752);
                    sqlstring += StringTable.Get(459837);
                    sqlstring += StringTable.Get(459958);
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(460065);
                        sqlstring += StringTable.Get(460172);
                    }

                    sqlstring = sqlstring + StringTable.Get(460322) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring = sqlstring + StringTable.Get(460427) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                    sqlstring += StringTable.Get(460559);
                    sqlstring += StringTable.Get(460654);
                    sqlstring += StringTable.Get(460679);
                    sqlstring += StringTable.Get(460716);
                    sqlstring += StringTable.Get(460837);
                    sqlstring += StringTable.Get(461101);
                    sqlstring = sqlstring + StringTable.Get(461144) + Conversions.ToDate(tdLedgerdate).ToString(StringTable.Get(2548)) + StringTable.Get(461249);
                    sqlstring += StringTable.Get(4435);
                    sqlstring += StringTable.Get(461292);
                    sqlstring += StringTable.Get(461343);
                    sqlstring += StringTable.Get(461593);
                    sqlstring += StringTable.Get(461662);
                    sqlstring += StringTable.Get(461101);
                    sqlstring = sqlstring + StringTable.Get(461144) + Conversions.ToDate(tdLedgerdate).ToString(StringTable.Get(2548)) + StringTable.Get(461249);
                    sqlstring += StringTable.Get(4435);
                    sqlstring += StringTable.Get(461292);
                    sqlstring += StringTable.Get(461930);
                    sqlstring += StringTable.Get(462178);
                    sqlstring += StringTable.Get(185923);
                    sqlstring += StringTable.Get(462251);
                    sqlstring += StringTable.Get(462354);
                    sqlstring += StringTable.Get(462479);
                    sqlstring += StringTable.Get(462546);
                    sqlstring += StringTable.Get(462667);
                    sqlstring = sqlstring + StringTable.Get(462794) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring = sqlstring + StringTable.Get(45287) + loLdcommon.gnFinancialyear.ToString() + StringTable.Get(6739) + lcDealerfilter + lcDealer1filter;
                    sqlstring += StringTable.Get(462863);
                    sqlstring += StringTable.Get(462896);
                    sqlstring += StringTable.Get(477243);
                    sqlstring += StringTable.Get(462955);
                    sqlstring += StringTable.Get(463012);
                    if (lbUploadfromfile == false)
                    {
                        sqlstring += StringTable.Get(463174);
                        if (tnMtfvalfactor == 0)
                        {
                            sqlstring += StringTable.Get(463308);
                            sqlstring += StringTable.Get(463347);
                            sqlstring += StringTable.Get(463466);
                            sqlstring += StringTable.Get(463606);
                            sqlstring += StringTable.Get(463834);
                            sqlstring += StringTable.Get(463976);
                            sqlstring += StringTable.Get(464114);
                            sqlstring = sqlstring + StringTable.Get(464256) + (1.0 - tnManualvalfactor).ToString() + StringTable.Get(464392) + tnManualvalfactor.ToString() + StringTable.Get(4422);
                            sqlstring += StringTable.Get(464405);
                            sqlstring += StringTable.Get(464585);
                            sqlstring += StringTable.Get(464696);
                            sqlstring += StringTable.Get(464832);
                            sqlstring += StringTable.Get(415931);
                            sqlstring += StringTable.Get(416077);
                            sqlstring += StringTable.Get(416219);
                            sqlstring += StringTable.Get(465052);
                            sqlstring += StringTable.Get(61982);
                            sqlstring = sqlstring + StringTable.Get(465190) + (1.0 - tnManualvalfactor).ToString() + StringTable.Get(6739);
                            sqlstring += StringTable.Get(465295);
                        }
                        else
                        {
                            sqlstring += StringTable.Get(87760);
                            sqlstring = sqlstring + StringTable.Get(465364) + tnManualvalfactor.ToString() + StringTable.Get(465467) + tnManualvalfactor.ToString() + StringTable.Get(4422);
                            sqlstring += StringTable.Get(465484);
                            sqlstring += StringTable.Get(87370);
                            sqlstring = sqlstring + StringTable.Get(465190) + tnManualvalfactor.ToString() + StringTable.Get(6739);
                            sqlstring += StringTable.Get(465718);
                        }
                    }
                    else
                    {
                        sqlstring += StringTable.Get(477262);
                        if (tnMtfvalfactor == 0)
                        {
                            sqlstring += StringTable.Get(463308);
                            sqlstring += StringTable.Get(463347);
                            sqlstring += StringTable.Get(463466);
                            sqlstring += StringTable.Get(463606);
                            sqlstring += StringTable.Get(463834);
                            sqlstring += StringTable.Get(463976);
                            sqlstring += StringTable.Get(464114);
                            sqlstring = sqlstring + StringTable.Get(464256) + (1.0 - tnManualvalfactor).ToString() + StringTable.Get(464392) + tnManualvalfactor.ToString() + StringTable.Get(4422);
                            sqlstring += StringTable.Get(477592);
                            sqlstring += StringTable.Get(477972);
                            sqlstring += StringTable.Get(464696);
                            sqlstring += StringTable.Get(464832);
                            sqlstring += StringTable.Get(415931);
                            sqlstring += StringTable.Get(416077);
                            sqlstring += StringTable.Get(416219);
                            sqlstring += StringTable.Get(465052);
                            sqlstring += StringTable.Get(61982);
                            sqlstring = sqlstring + StringTable.Get(478284) + (1.0 - tnManualvalfactor).ToString() + StringTable.Get(6739);
                            sqlstring += StringTable.Get(465295);
                        }
                        else
                        {
                            sqlstring += StringTable.Get(87760);
                            sqlstring = sqlstring + StringTable.Get(465364) + tnManualvalfactor.ToString() + StringTable.Get(465467) + tnManualvalfactor.ToString() + StringTable.Get(4422);
                            sqlstring += StringTable.Get(478590);
                            sqlstring += StringTable.Get(87370);
                            sqlstring = sqlstring + StringTable.Get(478284) + tnManualvalfactor.ToString() + StringTable.Get(6739);
                            sqlstring += StringTable.Get(465718);
                        }
                    }

                    sqlstring += StringTable.Get(465789);
                    sqlstring += StringTable.Get(465919);
                    sqlstring += StringTable.Get(466055);
                    sqlstring += StringTable.Get(466279);
                    sqlstring += StringTable.Get(466425);
                    sqlstring += StringTable.Get(466567);
                    sqlstring += StringTable.Get(466715);
                    sqlstring += StringTable.Get(466853);
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(466932);
                    }
                    else
                    {
                        sqlstring += StringTable.Get(467526);
                    }

                    sqlstring += StringTable.Get(467585);
                    sqlstring += StringTable.Get(467696);
                    sqlstring += StringTable.Get(467830);
                    sqlstring += StringTable.Get(468006);
                    sqlstring += StringTable.Get(468178);
                    sqlstring += StringTable.Get(66204);
                    sqlstring += StringTable.Get(468366);
                    sqlstring += StringTable.Get(468512);
                    sqlstring += StringTable.Get(468652);
                    sqlstring += StringTable.Get(468759);
                    sqlstring += StringTable.Get(468913);
                    sqlstring += StringTable.Get(469063);
                    sqlstring += StringTable.Get(469213);
                    sqlstring += StringTable.Get(469373);
                    sqlstring += StringTable.Get(469549);
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(469717);
                        sqlstring += StringTable.Get(469824);
                        sqlstring += StringTable.Get(469976);
                    }

                    sqlstring = sqlstring + StringTable.Get(470124) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring = sqlstring + StringTable.Get(470221) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                    sqlstring += StringTable.Get(470344);
                    sqlstring += StringTable.Get(379817);
                    sqlstring += StringTable.Get(470502);
                    sqlstring += StringTable.Get(460654);
                    sqlstring += StringTable.Get(470593);
                    sqlstring += StringTable.Get(470630);
                    sqlstring += StringTable.Get(470786);
                    sqlstring += StringTable.Get(471042);
                    sqlstring += StringTable.Get(6272);
                    sqlstring += StringTable.Get(471129);
                    sqlstring += StringTable.Get(471263);
                    sqlstring = sqlstring + StringTable.Get(471393) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring = sqlstring + StringTable.Get(471492) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                    sqlstring += StringTable.Get(471603);
                    sqlstring += StringTable.Get(379817);
                    sqlstring += StringTable.Get(471779);
                    sqlstring += StringTable.Get(33560);
                    sqlstring += StringTable.Get(479989);
                    sqlstring += StringTable.Get(480030);
                    sqlstring += StringTable.Get(480174);
                    sqlstring += StringTable.Get(480358);
                    sqlstring += StringTable.Get(480530);
                    sqlstring += StringTable.Get(480649);
                    sqlstring += StringTable.Get(480756);
                    sqlstring += StringTable.Get(480865);
                    // Get(494310) replaces variant 3's Get(480997). In the online non-upload case
                    // the block starts with Get(473937), as in variant 1.
                    sqlstring += StringTable.Get(494310);
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(481116);
                    }
                    else if (tnOnlinesquareoff == 1)
                    {
                        sqlstring += StringTable.Get(473937);
                        sqlstring += StringTable.Get(474048);
                        sqlstring += StringTable.Get(474159);
                        sqlstring += StringTable.Get(474220);
                        sqlstring += StringTable.Get(474048);
                        sqlstring += StringTable.Get(474327);
                    }
                    else
                    {
                        sqlstring += StringTable.Get(481342);
                        sqlstring += StringTable.Get(481522);
                        sqlstring += StringTable.Get(481700);
                    }

                    sqlstring += StringTable.Get(481791);
                    sqlstring += StringTable.Get(481844);
                    sqlstring += StringTable.Get(481939);
                    sqlstring += StringTable.Get(482093);
                    sqlstring += StringTable.Get(482164);
                    if (tnOnlinesquareoff == 1)
                    {
                        sqlstring += StringTable.Get(475775);
                        sqlstring = sqlstring + StringTable.Get(475846) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                        sqlstring += StringTable.Get(475937);
                        sqlstring = sqlstring + StringTable.Get(476067) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(2569);
                        sqlstring += StringTable.Get(476184);
                    }

                    if (lbUploadfromfile == false)
                    {
                        if (tnOnlinesquareoff == 1)
                        {
                            sqlstring += StringTable.Get(476271);
                            sqlstring += StringTable.Get(474048);
                            sqlstring += StringTable.Get(474159);
                            sqlstring += StringTable.Get(474220);
                            sqlstring += StringTable.Get(474048);
                            sqlstring += StringTable.Get(476392);
                        }
                        else
                        {
                            sqlstring += StringTable.Get(476528);
                            sqlstring += StringTable.Get(482296);
                            if (tnAboveaamount > 0)
                            {
                                sqlstring += StringTable.Get(476850);
                                sqlstring = sqlstring + StringTable.Get(477018) + tnAboveaamount.ToString();
                            }
                        }
                    }

                    sqlstring += StringTable.Get(460654);
                    sqlstring += StringTable.Get(482444);
                    sqlstring += StringTable.Get(482485);
                    sqlstring += StringTable.Get(482653);
                    sqlstring += StringTable.Get(482768);
                    sqlstring += StringTable.Get(482867);
                    sqlstring += StringTable.Get(482992);
                    sqlstring += StringTable.Get(483200);
                    sqlstring += StringTable.Get(483394);
                    // Only the default variant adds this choice: four pieces without an upload and
                    // five pieces with one, before the shared tail.
                    if (lbUploadfromfile == false)
                    {
                        sqlstring += StringTable.Get(494427);
                        sqlstring += StringTable.Get(494540);
                        sqlstring += StringTable.Get(494732);
                        sqlstring += StringTable.Get(494841);
                    }
                    else
                    {
                        sqlstring += StringTable.Get(495211);
                        sqlstring += StringTable.Get(495453);
                        sqlstring += StringTable.Get(496049);
                        sqlstring += StringTable.Get(496721);
                        sqlstring += StringTable.Get(496832);
                    }

                    sqlstring += StringTable.Get(484126);
                    sqlstring += StringTable.Get(484235);
                    sqlstring += StringTable.Get(484320);
                    sqlstring += StringTable.Get(484470);
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(469717);
                        sqlstring += StringTable.Get(469824);
                        sqlstring += StringTable.Get(469976);
                    }

                    sqlstring = sqlstring + StringTable.Get(140699) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring = sqlstring + StringTable.Get(484614) + Conversions.ToDate(tdTransactiondate).ToString(StringTable.Get(2548)) + StringTable.Get(229982);
                    sqlstring += StringTable.Get(484741);
                    sqlstring += StringTable.Get(484983);
                    sqlstring += StringTable.Get(485012);
                    sqlstring += StringTable.Get(485071);
                    sqlstring += StringTable.Get(485140);
                    sqlstring += StringTable.Get(485243);
                    sqlstring += StringTable.Get(485354);
                    sqlstring += StringTable.Get(485492);
                    sqlstring += StringTable.Get(15195);
                    sqlstring += StringTable.Get(485577);
                    sqlstring += StringTable.Get(485715);
                    sqlstring = sqlstring + StringTable.Get(485857) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring += StringTable.Get(485938);
                    sqlstring += StringTable.Get(486023);
                    sqlstring += StringTable.Get(33560);
                    // The default variant diverges from variant 3 here. It adds an extra
                    // firm-number insertion wrapped by Get(384131) and Get(646).
                    sqlstring += StringTable.Get(497406);
                    sqlstring += StringTable.Get(497447);
                    sqlstring += StringTable.Get(497574);
                    sqlstring += StringTable.Get(497669);
                    sqlstring = sqlstring + StringTable.Get(384131) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring += StringTable.Get(384210);
                    sqlstring += StringTable.Get(497734);
                    sqlstring += StringTable.Get(379817);
                    sqlstring += StringTable.Get(497825);
                    sqlstring += StringTable.Get(486126);
                    sqlstring += StringTable.Get(485071);
                    sqlstring += StringTable.Get(486183);
                    sqlstring += StringTable.Get(486254);
                    sqlstring += StringTable.Get(486321);
                    sqlstring += StringTable.Get(148889);
                    sqlstring += StringTable.Get(497886);
                    sqlstring += StringTable.Get(497945);
                    sqlstring += StringTable.Get(486558);
                    sqlstring += StringTable.Get(486667);
                    sqlstring += StringTable.Get(486752);
                    sqlstring += StringTable.Get(486837);
                    sqlstring += StringTable.Get(486934);
                    sqlstring += StringTable.Get(487023);
                    sqlstring += StringTable.Get(487118);
                    sqlstring += StringTable.Get(487219);
                    sqlstring += StringTable.Get(487338);
                    sqlstring += StringTable.Get(487441);
                    sqlstring += StringTable.Get(498002);
                    sqlstring += StringTable.Get(487698);
                    sqlstring += StringTable.Get(487830);
                    sqlstring += StringTable.Get(498132);
                    // The upload run appends a single piece; the non-upload run appends six,
                    // including the shared Get(488407) and Get(488553).
                    if (lbUploadfromfile == true)
                    {
                        sqlstring += StringTable.Get(498253);
                    }
                    else
                    {
                        sqlstring += StringTable.Get(498346);
                        sqlstring += StringTable.Get(498427);
                        sqlstring += StringTable.Get(498559);
                        sqlstring += StringTable.Get(498672);
                        sqlstring += StringTable.Get(488407);
                        sqlstring += StringTable.Get(488553);
                        sqlstring += StringTable.Get(498769);
                    }

                    sqlstring += StringTable.Get(489209);
                    sqlstring += StringTable.Get(489260);
                    sqlstring += StringTable.Get(489349);
                    sqlstring += StringTable.Get(489481);
                    sqlstring = sqlstring + StringTable.Get(489548) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring += StringTable.Get(489629);
                    sqlstring += StringTable.Get(489748);
                    sqlstring = sqlstring + StringTable.Get(489829) + loLdcommon.gcFirmnumber + StringTable.Get(646);
                    sqlstring += StringTable.Get(489924);
                    sqlstring += StringTable.Get(490058);
                    sqlstring += StringTable.Get(490188);
                    // Two pieces found only in the default variant precede its closing sequence.
                    sqlstring += StringTable.Get(498840);
                    sqlstring += StringTable.Get(498947);
                    sqlstring += StringTable.Get(490237);
                    sqlstring += StringTable.Get(499072);
                }

                // The adapter is stored on the shared object so the finally block can dispose it
                // on every path. The query runs on gcConn, which is still open here, and Fill
                // leaves an already-open connection open.
                loLdcommon.moDataadapter = new OracleDataAdapter(sqlstring, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDataTable);

                // Zero rows is handled as a failure. The caller gets the same null as for an error
                // and has to read gcErrormessage to tell the two apart.
                if (loDataTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Positions Available For Processing";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    // Releases the command, the transaction object (non-null only after an upload)
                    // and the reader before the early return. The connection itself is left to the
                    // finally block.
                    sqlstring = null;
                    tcmd?.Dispose();
                    tcmd = null;
                    tloTrans?.Dispose();
                    tloTrans = null;
                    tsrFile?.Dispose();
                    tsrFile = null;
                    return null;
                }

                // Success path: the same cleanup as the empty case, then the connection is closed
                // before the filled table is returned.
                sqlstring = null;
                tcmd?.Dispose();
                tcmd = null;
                tloTrans?.Dispose();
                tloTrans = null;
                tsrFile?.Dispose();
                tsrFile = null;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return loDataTable;
            }
            catch (Exception exc)
            {
                // ErrorLine stays 0 unless the stack trace contains "LN: " followed by digits, and
                // the match does not start at the trace's first character.
                int ErrorLine = 0;
                if (Regex.IsMatch(exc.StackTrace, "LN: [0-9]+"))
                {
                    // When the marker is found, the text from a fixed offset after "LN: " to the
                    // end of the trace is converted to an int and used as the line number in the
                    // message.
                    if (Conversion.Val(Regex.Match(exc.StackTrace, "LN: [0-9]+").Index) > 0)
                        ErrorLine = Convert.ToInt32(exc.StackTrace.Substring(exc.StackTrace.IndexOf("LN: ", 0) + 6));
                }

                // The reader is still open only if the exception came while the file was being
                // read or an amount was being converted.
                if (tsrFile != null)
                    tsrFile.Close();
                tsrFile?.Dispose();
                tsrFile = null;
                // The message takes the form "SQL Error : <exception message>", a newline, then "
                // Module: SebimtfSquareoffposition; at Line:0" when no marker was found. It uses
                // the same prefix for non-database exceptions, such as a bad amount in the file.
                loLdcommon.gcErrormessage = "SQL Error : " + exc.Message + Environment.NewLine + " Module: " + System.Reflection.MethodBase.GetCurrentMethod().Name + "; at Line:" + ErrorLine;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // Logs the user id and IP address joined without a separator, along with sqlstring
                // as it stood at the failure. That is the insert statement during an upload,
                // partly built query text, or empty if the failure came before any text was built.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, exc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, sqlstring);
                return null;
            }
            finally
            {
                // Runs after every return, including the early validation returns. Every call
                // therefore leaves loLdcommon.gcConn and moDataadapter null, and the caller must
                // set up a new open connection before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
