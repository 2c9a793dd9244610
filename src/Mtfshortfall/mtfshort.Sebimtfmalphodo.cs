/*
 * Runs one Oracle query whose text is assembled from numbered StringResources fragments, with the
 * firm number and formatted dates inserted between them, and returns the filled DataTable or null.
 * The shared loLdcommon object supplies the open connection and firm number. It also receives the
 * status or error text and briefly holds the data adapter. tnLeastmethod chooses between two
 * fragment sets in the middle of the statement, and a common tail follows either one. On every
 * exit the adapter and the connection are disposed and cleared on loLdcommon, so each call uses up
 * the connection it was given.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using BLL;

namespace Mtfshortfall
{
    public partial class mtfshort : BllDisposable
    {
        #region Function
        /// <summary>
        /// Returns null when the connection is not open, when a 32-bit process runs on a 64-bit OS,
        /// or when any exception is thrown, and gcErrormessage then holds the reason. tdTodaydate
        /// is inserted at several points, while tdMarketdate is inserted only once, near the end.
        /// </summary>
        public DataTable Sebimtfmalphodo(DateTime tdTodaydate, DateTime tdMarketdate, Ldcommon.ldclasslibrary loLdcommon, int tnLeastmethod)
        {
            // Declared outside the try so the catch block can log whatever query text exists when
            // the failure occurs; a failure before assembly starts logs null.
            string lcQuery = null;

            try
            {
                // The caller must supply an already open connection, because this method never
                // opens one. Even on this early return the finally block disposes gcConn and sets
                // it to null, so a retry needs a new connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringResources.Get(1);
                    return null;
                }

                // Rejects only a 32-bit process on a 64-bit OS; a 32-bit OS, or a 64-bit process,
                // passes this check.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = StringResources.Get(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                // Created before the query is built so Fill has a target. If the query yields no
                // rows, a table with zero rows is returned rather than null.
                DataTable DT_Check = new DataTable();

                string lcParty = string.Empty;
                string lcWhere = string.Empty;

                if (loLdcommon.gcBranchid.Substring(0, 1) == StringResources.Get(586))
                {

                    if (loLdcommon.gcBranchid != StringResources.Get(589))
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnI = 1;
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcWhere = StringResources.Get(663);
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    lcWhere = lcWhere + StringResources.Get(301751) + loLdcommon.gaSubbranchho[lnI] + StringResources.Get(646);
                                    if ((lnI + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                    {
                                        if ((loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty))
                                        {
                                            lcWhere += StringResources.Get(651);
                                        }
                                        else
                                        {
                                            lcWhere += StringResources.Get(660);
                                            break;
                                        }
                                    }
                                }

                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lnI = 0;
                                    lcParty += StringResources.Get(663);
                                    for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcParty = lcParty + StringResources.Get(676) + loLdcommon.gaSubbranchcode[lnI] + StringResources.Get(646);
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcParty = lcParty + StringResources.Get(709) + loLdcommon.gaSubbranchcode[lnI] + StringResources.Get(646);
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcParty = lcParty + StringResources.Get(748) + loLdcommon.gaSubbranchcode[lnI] + StringResources.Get(646);
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcParty = lcParty + StringResources.Get(502425) + loLdcommon.gaSubbranchcode[lnI] + StringResources.Get(646);
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcParty = lcParty + StringResources.Get(838) + loLdcommon.gaSubbranchcode[lnI] + StringResources.Get(646);
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcParty = lcParty + StringResources.Get(881) + loLdcommon.gaSubbranchcode[lnI] + StringResources.Get(646);
                                        }
                                        else
                                        {
                                            lcParty = lcParty + StringResources.Get(932) + loLdcommon.gaSubbranchcode[lnI] + StringResources.Get(646);
                                        }
                                        if ((lnI + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                        {
                                            if ((loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty))
                                            {
                                                lcParty += StringResources.Get(651);
                                            }
                                            else
                                            {
                                                lcParty += StringResources.Get(660);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lcWhere = StringResources.Get(699211);
                                lcWhere = lcWhere + StringResources.Get(1159) + loLdcommon.gcFirmnumber + StringResources.Get(1232) + loLdcommon.gcUserid + StringResources.Get(646);
                                lcWhere += StringResources.Get(1293);
                            }
                        }
                        else
                        {
                            lcWhere = StringResources.Get(301841) + loLdcommon.gcBranchcode + StringResources.Get(646);
                        }
                    }
                }


                // The command text depends on the exact order of these Get calls, so adding,
                // removing or reordering one changes the statement itself. Resource 646 follows
                // every inserted firm number, and 2569 follows most inserted dates.
                lcQuery = string.Empty;
                lcQuery += StringResources.Get(935712);
                lcQuery += StringResources.Get(935757);
                lcQuery += StringResources.Get(935858);
                lcQuery += StringResources.Get(935994);
                // gcFirmnumber is inserted as raw text. It recurs in both branches and in the
                // common tail, so every occurrence must stay consistent.
                lcQuery += StringResources.Get(936051) + loLdcommon.gcFirmnumber + StringResources.Get(646);
                lcQuery += StringResources.Get(936132);
                lcQuery += StringResources.Get(936338);
                lcQuery += StringResources.Get(936431);
                // Every date uses the format string from resource 2548, so changing that resource
                // changes the rendering of each date in the statement, including the market date.
                lcQuery += StringResources.Get(936585) + tdTodaydate.ToString(StringResources.Get(2548)) + StringResources.Get(2569);
                // Same date as the previous line, but it is closed by 936775 instead of 2569, so
                // the two lines are not interchangeable.
                lcQuery += StringResources.Get(936680) + tdTodaydate.ToString(StringResources.Get(2548)) + StringResources.Get(936775);
                lcQuery += StringResources.Get(936820);
                // Only the exact value 0 takes this branch. Any other value, including a negative
                // one, takes the longer else branch, which inserts the firm number and today's
                // date a second time.
                if (tnLeastmethod == 0)
                {
                    lcQuery += StringResources.Get(936863);
                    lcQuery += StringResources.Get(936908);
                    lcQuery += StringResources.Get(937040);
                    lcQuery += StringResources.Get(937216);
                    lcQuery += StringResources.Get(937360);
                    lcQuery += StringResources.Get(937435);
                    lcQuery += StringResources.Get(937500);
                    lcQuery += StringResources.Get(937585) + loLdcommon.gcFirmnumber + StringResources.Get(646);
                    lcQuery += StringResources.Get(937684) + tdTodaydate.ToString(StringResources.Get(2548)) + StringResources.Get(2569);
                    lcQuery += StringResources.Get(937799);
                    lcQuery += StringResources.Get(379817);
                    lcQuery += StringResources.Get(937937);
                    lcQuery += StringResources.Get(576854);
                    lcQuery += StringResources.Get(938036);
                }
                else
                {
                    // Shares most fragments with the zero branch, including 936908 through 937435,
                    // the firm and date inserts, and 379817 through 938036. It starts with 938196
                    // instead of 936863, uses 938249 instead of 937500, and uses 938328 and 938460
                    // where the zero branch uses 937799.
                    lcQuery += StringResources.Get(938196);
                    lcQuery += StringResources.Get(936908);
                    lcQuery += StringResources.Get(937040);
                    lcQuery += StringResources.Get(937216);
                    lcQuery += StringResources.Get(937360);
                    lcQuery += StringResources.Get(937435);
                    lcQuery += StringResources.Get(938249);
                    lcQuery += StringResources.Get(937585) + loLdcommon.gcFirmnumber + StringResources.Get(646);
                    lcQuery += StringResources.Get(937684) + tdTodaydate.ToString(StringResources.Get(2548)) + StringResources.Get(2569);
                    lcQuery += StringResources.Get(938328);
                    lcQuery += StringResources.Get(938460);
                    lcQuery += StringResources.Get(379817);
                    lcQuery += StringResources.Get(937937);
                    lcQuery += StringResources.Get(576854);
                    lcQuery += StringResources.Get(938036);
                    // This block is appended only when tnLeastmethod is non-zero. It carries its
                    // own firm and date inserts at 939985 and 940050. Fragments such as 938608,
                    // 938701 and 939754 appear several times, and each appearance is a separate
                    // position in the text.
                    lcQuery += StringResources.Get(938571);
                    lcQuery += StringResources.Get(938608);
                    lcQuery += StringResources.Get(938701);
                    lcQuery += StringResources.Get(938786);
                    lcQuery += StringResources.Get(938901);
                    lcQuery += StringResources.Get(939079);
                    lcQuery += StringResources.Get(939367);
                    lcQuery += StringResources.Get(939679);
                    lcQuery += StringResources.Get(939754);
                    lcQuery += StringResources.Get(938249);
                    lcQuery += StringResources.Get(939813);
                    lcQuery += StringResources.Get(939886);
                    lcQuery += StringResources.Get(939985) + loLdcommon.gcFirmnumber + StringResources.Get(646);
                    lcQuery += StringResources.Get(940050) + tdTodaydate.ToString(StringResources.Get(2548)) + StringResources.Get(2569);
                    lcQuery += StringResources.Get(940131);
                    lcQuery += StringResources.Get(940228);
                    lcQuery += StringResources.Get(33560);
                    lcQuery += StringResources.Get(940305);
                    lcQuery += StringResources.Get(938608);
                    lcQuery += StringResources.Get(938701);
                    lcQuery += StringResources.Get(940350);
                    lcQuery += StringResources.Get(940680);
                    lcQuery += StringResources.Get(65136);
                    lcQuery += StringResources.Get(940741);
                    lcQuery += StringResources.Get(938608);
                    lcQuery += StringResources.Get(940780);
                    lcQuery += StringResources.Get(940871);
                    lcQuery += StringResources.Get(939754);
                    lcQuery += StringResources.Get(940930);
                    lcQuery += StringResources.Get(941031);
                    lcQuery += StringResources.Get(941110);
                    lcQuery += StringResources.Get(33560);
                }
                // Common tail appended after either branch. It inserts the firm number three more
                // times and today's date once, then the market date.
                lcQuery += StringResources.Get(941181);
                lcQuery += StringResources.Get(941220);
                lcQuery += StringResources.Get(941350);
                lcQuery += StringResources.Get(941443);
                lcQuery += StringResources.Get(650433);
                lcQuery += StringResources.Get(941532);
                lcQuery += StringResources.Get(650514);
                lcQuery += StringResources.Get(650783);
                lcQuery += StringResources.Get(650995);
                lcQuery += StringResources.Get(650880);
                lcQuery += StringResources.Get(651094);
                lcQuery += StringResources.Get(941623);
                lcQuery += StringResources.Get(941744);
                lcQuery += StringResources.Get(941837);
                lcQuery += StringResources.Get(941944);
                lcQuery += StringResources.Get(942065);
                lcQuery += StringResources.Get(942162);
                lcQuery += StringResources.Get(942239);
                lcQuery += StringResources.Get(942373);
                lcQuery += StringResources.Get(942440);
                lcQuery += StringResources.Get(942561);
                lcQuery += StringResources.Get(942684);
                lcQuery += StringResources.Get(942830);
                lcQuery += StringResources.Get(942935);
                lcQuery += StringResources.Get(943044);
                lcQuery += StringResources.Get(943139);
                lcQuery += StringResources.Get(66204);
                lcQuery += StringResources.Get(436404) + loLdcommon.gcFirmnumber + StringResources.Get(646);
                lcQuery += StringResources.Get(943297);
                lcQuery += StringResources.Get(367559);
                lcQuery += StringResources.Get(436100) + loLdcommon.gcFirmnumber + StringResources.Get(646);
                lcQuery += StringResources.Get(943431);
                lcQuery += StringResources.Get(943565) + tdTodaydate.ToString(StringResources.Get(2548)) + StringResources.Get(2569);
                lcQuery += StringResources.Get(601071);
                lcQuery += StringResources.Get(943688);
                lcQuery += StringResources.Get(601008);
                lcQuery += StringResources.Get(148889);
                lcQuery += StringResources.Get(943751);
                lcQuery += StringResources.Get(943804);
                lcQuery += StringResources.Get(944086);
                lcQuery += StringResources.Get(944157);
                lcQuery += StringResources.Get(944242) + loLdcommon.gcFirmnumber + StringResources.Get(646);
                lcQuery += StringResources.Get(944317);
                // The only place tdMarketdate enters the text; every other date insert uses
                // tdTodaydate.
                lcQuery += StringResources.Get(944424) + tdMarketdate.ToString(StringResources.Get(2548)) + StringResources.Get(2569);
                lcQuery += StringResources.Get(944513);

                // The adapter is stored on the shared loLdcommon object rather than in a local,
                // and the finally block disposes and clears it on every path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                // Runs the statement on the already open connection and loads its rows into
                // DT_Check. A database error here jumps to the catch block, so the caller gets
                // null rather than a partial table.
                int lnRecordsaffected = loLdcommon.moDataadapter.Fill(DT_Check);
                DT_Check.TableName = StringResources.Get(944608);
                // On success gcErrormessage holds the resource 260506 text followed by the row
                // count, for example that text plus 42 for 42 rows. Callers therefore cannot treat
                // a non-empty gcErrormessage alone as a sign of failure.
                loLdcommon.gcErrormessage = StringResources.Get(260506) + DT_Check.Rows.Count.ToString();
                // The connection is closed here and then disposed in finally, so it cannot be used
                // after the call whether it succeeds or fails.
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                lcQuery = null;
                return DT_Check;
            }
            catch (Exception ex)
            {
                // Stays empty unless the stack trace matches the resource 125924 pattern somewhere
                // after its first character.
                string lcRemarks = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, StringResources.Get(125924)))
                {
                    if (Regex.Match(ex.StackTrace, StringResources.Get(125924)).Index > 0)
                    {
                        // Takes the trace text starting six characters past the first occurrence
                        // of resource 125935. It locates that text with IndexOf rather than
                        // reusing the regex match position, so the two lookups can land at
                        // different places.
                        lcRemarks = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(StringResources.Get(125935), 0) + 6));
                    }
                }
                // Replaces any earlier gcErrormessage with the exception message, a newline, the
                // current method's name found by reflection, and the extracted remark.
                loLdcommon.gcErrormessage = StringResources.Get(125948) + ex.Message + Environment.NewLine + StringResources.Get(125995) + MethodInfo.GetCurrentMethod().Name + StringResources.Get(327429) + lcRemarks;
                // Logs the method name, the full stack trace, the composed message, resource 6739
                // in two fields, and the query text built so far, which lets the statement that
                // failed be read from the log.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, StringResources.Get(6739), StringResources.Get(6739), lcQuery);
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and cleared on every exit, so the caller must assign
                // a new gcConn before calling any method that reads it.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }
}
