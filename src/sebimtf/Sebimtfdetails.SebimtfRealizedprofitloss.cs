/*
 * Builds and runs one realized profit and loss query against the Oracle connection held on the
 * shared loLdcommon object. It returns the filled DataTable, or null with the reason left in
 * loLdcommon.gcErrormessage. The method first checks the connection, process bitness, product code
 * and product type, then derives branch and hierarchy filter fragments from the login's branch
 * settings. The SQL is assembled from numbered resource texts through JoinResourceTexts, with
 * pieces chosen by the market-rate flag and the angle selection; dates, firm number, product code
 * and filters are spliced in as literal text. Every path, success or failure, ends with the
 * adapter and connection disposed and cleared on loLdcommon, so callers must supply a fresh open
 * connection for each call.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace sebimtf
{
    public partial class Sebimtfdetails : BLL.BllDisposable
    {
        /// <summary>
        /// Returns null on any validation failure, empty result or exception, and the caller reads
        /// loLdcommon.gcErrormessage to learn why. tdPreviousdate, tnTransfertomarginaccount and
        /// loLdcommon.gnFinancialyear reach the SQL only in the market-rate path, and the last two
        /// only when tnAngleselection is 1.
        /// </summary>
        public DataTable SebimtfRealizedprofitloss(Ldcommon.ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype, DateTime tdTransactiondate, DateTime tdPreviousdate, int tnAngleselection, bool tlMarketrate, int tnTransfertomarginaccount)
        {
            // Declared outside the try so the catch block can pass whatever SQL was built before
            // the failure to the error log.
            string sql = string.Empty;

            // Closes only an open connection, so a second call on an already closed one does
            // nothing; disposal is left to the finally block.
            void CloseConnection()
            {
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
            }

            try
            {
                // The connection is not closed here because it is not open, but the finally block
                // still disposes it and sets gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = ResourceText.Get(1);
                    return null;
                }
                // Rejects a 32-bit process running on a 64-bit OS before any query work starts;
                // this and each later validation failure closes the connection before returning.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = ResourceText.Get(205);
                    CloseConnection();
                    return null;
                }
                if (tnProductcode == 0)
                {
                    loLdcommon.gcErrormessage = ResourceText.Get(326);
                    CloseConnection();
                    return null;
                }
                // Trim lets leading or trailing spaces in tcProducttype pass the comparison; a
                // null tcProducttype throws and ends in the catch block with a null return.
                if (tcProducttype.Trim() != ResourceText.Get(456))
                {
                    loLdcommon.gcErrormessage = ResourceText.Get(473);
                    CloseConnection();
                    return null;
                }

                // Both filters stay empty when the branch test below is false, and are then
                // appended to the SQL as empty text.
                string branchFilter = string.Empty;
                string hierarchyFilter = string.Empty;
                // Substring(0, 1) throws on an empty gcBranchid, which ends in the catch block and
                // a null return.
                if (loLdcommon.gcBranchid.Substring(0, 1) == ResourceText.Get(586) && loLdcommon.gcBranchid != ResourceText.Get(589))
                {
                    if (loLdcommon.gnSubho == 1)
                    {
                        // Sub-branches are listed one by one when there are at most 75 of them or
                        // the login is individual; otherwise a firm and user based fragment
                        // replaces the list.
                        if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                        {
                            branchFilter = ResourceText.Get(600);
                            // Example: for entries A, B and a blank, the text is the 600 prefix,
                            // then 615 A 646, separator 651, 615 B 646, then 660 when the blank is
                            // seen and the loop stops. If no blank entry follows the last one,
                            // nothing is appended after it, so text 660 is added only when a blank
                            // entry ends the list early.
                            for (int index = 0; index <= loLdcommon.gaSubbranchho.Length - 1; index++)
                            {
                                branchFilter = branchFilter + ResourceText.Get(615) + loLdcommon.gaSubbranchho[index] + ResourceText.Get(646);
                                if (index + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[index + 1].Trim() != string.Empty)
                                    {
                                        branchFilter += ResourceText.Get(651);
                                    }
                                    else
                                    {
                                        branchFilter += ResourceText.Get(660);
                                        break;
                                    }
                                }
                            }

                            // Hierarchy filtering runs only inside the listed sub-branch case, so
                            // the firm and user fragment and the single-branch case leave
                            // hierarchyFilter empty.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                hierarchyFilter += ResourceText.Get(663);
                                // Walks gaSubbranchcode rather than gaSubbranchho, with the same
                                // separator and blank-entry stop rules as the branch loop above.
                                for (int index = 0; index <= loLdcommon.gaSubbranchcode.Length - 1; index++)
                                {
                                    string column;
                                    // The column text comes from the first set flag in a fixed
                                    // order: family, sub-family, dealer, current dealer, team
                                    // leader, introducer. The final else covers relationship, the
                                    // only flag left in the enclosing test. With both the dealer
                                    // and team leader flags set, the dealer column wins.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                        column = ResourceText.Get(676);
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                        column = ResourceText.Get(709);
                                    else if (loLdcommon.gnDealerfilter == 1)
                                        column = ResourceText.Get(748);
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                        column = ResourceText.Get(789);
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                        column = ResourceText.Get(838);
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                        column = ResourceText.Get(881);
                                    else
                                        column = ResourceText.Get(932);

                                    hierarchyFilter = hierarchyFilter + column + loLdcommon.gaSubbranchcode[index] + ResourceText.Get(646);
                                    if (index + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[index + 1].Trim() != string.Empty)
                                        {
                                            hierarchyFilter += ResourceText.Get(651);
                                        }
                                        else
                                        {
                                            hierarchyFilter += ResourceText.Get(660);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Built from gcFirmnumber and gcUserid, so in this case the filter
                            // depends on the logged-in user rather than on the entries of
                            // gaSubbranchho.
                            branchFilter = ResourceText.Get(987);
                            branchFilter = branchFilter + ResourceText.Get(1159) + loLdcommon.gcFirmnumber + ResourceText.Get(1232) + loLdcommon.gcUserid + ResourceText.Get(646);
                            branchFilter += ResourceText.Get(1293);
                        }
                    }
                    else
                    {
                        // When gnSubho is not 1, the filter names only the login's own
                        // gcBranchcode.
                        branchFilter = ResourceText.Get(1378) + loLdcommon.gcBranchcode + ResourceText.Get(646);
                    }
                }

                DataTable result = new DataTable();
                // Any tnAngleselection other than 1, including 0 or negative values, takes the
                // non-angle-one SQL pieces.
                bool angleOne = tnAngleselection == 1;
                // Dates are formatted with a resource-defined pattern and pasted into the SQL as
                // text, so the pattern must match what the surrounding query text expects.
                string dateFormat = ResourceText.Get(2548);
                string transactionDate = tdTransactiondate.ToString(dateFormat);
                string previousDate = tdPreviousdate.ToString(dateFormat);
                // Firm number plus the 646 closing text, reused wherever the firm number is
                // spliced into the SQL.
                string firmValue = loLdcommon.gcFirmnumber + ResourceText.Get(646);

                // Only the market-rate path uses tdPreviousdate; the other path inserts
                // transactionDate several times and the product code and branch filter twice each.
                if (tlMarketrate)
                {
                    // JoinResourceTexts keeps the order of the ids, and repeated ids such as
                    // 368646 and 333241 add their text again each time they appear.
                    sql += JoinResourceTexts(140216, 140249, 140370, 674610, 674723, 140600);
                    sql += ResourceText.Get(140699) + firmValue;
                    sql += ResourceText.Get(484614) + previousDate + ResourceText.Get(2569);
                    sql += JoinResourceTexts(674838, 32119, 368403, 368454, 368551, 368646, 368701, 368808, 368899, 333241,
                        674931, 368646, 368701, 675014, 368899, 333241, 675131, 368646, 675214, 675321,
                        368899, 333241, 675418, 368646, 675214, 675503, 368899, 333241, 675626, 403826,
                        675709, 403974, 370000, 404095, 675802, 675919, 404400, 404505);
                    sql += ResourceText.Get(676028) + firmValue;
                    sql += ResourceText.Get(676097) + transactionDate + ResourceText.Get(2569);
                    sql += ResourceText.Get(676180) + branchFilter;
                    sql += ResourceText.Get(676257) + tnProductcode.ToString();
                    sql += JoinResourceTexts(676328, 676399, 676474, 353449, 676515, 676578, 377726, 676615, 676720, 377973,
                        63930, 676815, 460654, 676870, 676915, 677016, 677113, 677271, 677429, 677548,
                        677667, 439337, 678085, 678202, 678338);

                    // In the market-rate path, angle one adds the firm, financial year,
                    // transaction date and transfer-to-margin-account values; the other angle adds
                    // fixed text only.
                    if (angleOne)
                    {
                        sql += JoinResourceTexts(32119, 678470, 678515, 678580, 463308, 678679, 53883, 61982, 678772, 678877,
                            678952, 679029, 679100, 679223);
                        sql += ResourceText.Get(679338) + firmValue;
                        sql += ResourceText.Get(679423) + loLdcommon.gnFinancialyear.ToString() + ResourceText.Get(6739);
                        sql += ResourceText.Get(679500) + transactionDate + ResourceText.Get(2569);
                        sql += ResourceText.Get(679587) + tnTransfertomarginaccount.ToString() + ResourceText.Get(6739);
                        sql += JoinResourceTexts(679624, 679653, 679724, 679827, 679928, 680005, 680082, 680171, 680252, 680339,
                            680432, 680543, 680638, 680757, 680878, 681001, 681046, 681097, 681150, 681263,
                            113328, 681405, 681619, 114386, 114417, 681839, 681908);
                    }
                    else
                    {
                        sql += JoinResourceTexts(166218, 679724, 679827, 682852, 682951, 683052, 680005, 680082, 680171, 680252,
                            680339, 680432, 680543, 680638, 680757, 683137, 683250, 683363, 683476, 680878,
                            681001, 681046, 681097, 683589, 681908);
                    }
                }
                else
                {
                    sql += JoinResourceTexts(350395, 684059, 350513, 350596, 350679, 174664, 350762, 350853, 350900, 350945,
                        350992, 44772, 75233, 684180, 46040, 684362, 351421, 44772, 75233, 75334,
                        46040, 75415, 351506, 351577, 351660, 351767);
                    sql += ResourceText.Get(351866) + firmValue;
                    sql += ResourceText.Get(352153);
                    sql += ResourceText.Get(352230) + tnProductcode.ToString() + ResourceText.Get(6739);
                    sql += JoinResourceTexts(352299, 352477, 352550, 352617, 352686, 352755, 352824, 352893);
                    sql += ResourceText.Get(352962) + branchFilter;
                    sql += ResourceText.Get(353031) + transactionDate + ResourceText.Get(353114);
                    sql += ResourceText.Get(684558) + transactionDate + ResourceText.Get(353304);
                    sql += JoinResourceTexts(353343, 353384, 353449, 353514, 684655, 684720, 353744, 353815, 353886, 684781,
                        684852, 270177, 360678, 684913, 360748, 361220, 361307, 361380, 361455, 361518,
                        361609, 361686, 361769, 361854, 361935, 362020, 362135, 362202, 362285, 362354,
                        362135, 362403, 362484, 362559, 362610, 684984, 362728, 362817, 362894, 363126,
                        363229, 363356, 363441, 363526, 363651, 363774, 363851, 363985, 16056, 364056,
                        364133, 364210, 364283, 685111, 364341, 364781, 364842, 364907, 365119, 365202,
                        365235, 365278, 365361, 365436, 365505, 365590, 362354, 365687, 365754, 365831,
                        365900, 365983, 366066, 366107, 685172, 685203, 366296, 685351, 685460, 366615,
                        366700, 366832, 33560, 368403, 685565, 368551, 368646, 368701, 368808, 368899,
                        333241, 674931, 368646, 368701, 685701, 368899, 333241, 675131, 368646, 675214,
                        675321, 368899, 333241, 675418, 368646, 675214, 685879, 368899, 333241, 675626,
                        403826, 675709, 403974, 370000, 404095, 675802, 675919, 404400, 404505);
                    sql += ResourceText.Get(676028) + firmValue;
                    sql += ResourceText.Get(686063) + transactionDate + ResourceText.Get(2569);
                    sql += ResourceText.Get(676180) + branchFilter;
                    sql += ResourceText.Get(676257) + tnProductcode.ToString();
                    sql += JoinResourceTexts(676328, 676399, 676474, 353449, 676515, 676578, 377726, 676615, 676720, 377973,
                        63930, 676815, 460654, 676870, 686144, 677016, 677113, 677271, 677429, 677548,
                        677667, 439337, 678085, 678202, 678338, 32119, 686284);
                    // One of two angle-dependent fragments inside the shared body of the
                    // non-market-rate query; the other is chosen the same way a few steps further
                    // down.
                    sql += ResourceText.Get(angleOne ? 439646 : 697570);
                    sql += JoinResourceTexts(686448, 679624, 682637, 32000, 682716, 32119, 686543, 686590, 686683, 686776,
                        686867, 686956, 687041, 687140, 687590, 403826, 687930, 688057, 688193, 688292,
                        688422, 561642);
                    sql += ResourceText.Get(688558) + firmValue;
                    sql += ResourceText.Get(688633) + tnProductcode.ToString() + ResourceText.Get(6739);
                    sql += JoinResourceTexts(688710, 688795, 688939, 689020, 689095, 689172, 689249, 689326, 689403);
                    sql += ResourceText.Get(689480) + branchFilter;
                    sql += ResourceText.Get(689553) + transactionDate + ResourceText.Get(353114);
                    sql += ResourceText.Get(689640) + transactionDate + ResourceText.Get(353304);
                    sql += JoinResourceTexts(2760, 689743, 689802, 689861, 689920, 460654, 689975, 690012, 690172, 690287,
                        690396);
                    // Second angle-dependent fragment of the non-market-rate body; both must
                    // change together if the angle choice changes.
                    sql += ResourceText.Get(angleOne ? 690489 : 697722);
                    sql += JoinResourceTexts(690693, 460654, 690796, 690843, 690932, 691041, 691146, 691245, 691316, 691345,
                        439646, 691398, 691511, 691622, 691745, 691854, 691961, 692113, 692263, 692411,
                        692502, 692650);
                    sql += ResourceText.Get(692804) + firmValue;
                    sql += ResourceText.Get(692897) + transactionDate + ResourceText.Get(2569);
                    sql += JoinResourceTexts(693006, 693113, 693216, 693317, 693342, 439646, 691398, 691511, 691622, 691745,
                        693397, 693516, 692411, 692502, 692650);
                    sql += ResourceText.Get(692804) + firmValue;
                    sql += ResourceText.Get(693674) + transactionDate + ResourceText.Get(2569);
                    sql += JoinResourceTexts(693006, 693113, 693216, 693317, 693783, 693826, 693913, 694028, 694139, 694250,
                        691316, 694339, 694394, 694465, 694578, 694687, 694792, 694919, 694974, 695110,
                        695264, 695414, 679724, 679827);

                    // Angle one and the other angle end the non-market-rate body with different id
                    // lists before the common closing texts below.
                    if (angleOne)
                    {
                        sql += JoinResourceTexts(679928, 680005, 680082, 680171, 680252, 680339, 680432, 680543, 680638, 680757,
                            680878, 695435, 695705, 695835, 696179, 696264, 696614, 696671);
                    }
                    else
                    {
                        sql += JoinResourceTexts(682852, 682951, 683052, 680005, 680082, 680171, 680252, 680339, 680432, 680543,
                            680638, 680757, 683137, 697922, 683363, 698054, 698186, 695435, 695705, 695835,
                            696179, 698328);
                    }

                    sql += JoinResourceTexts(681908, 696736, 696861, 697009, 697153, 697278, 697426);
                }

                // The tail from here is shared by both paths: the firm number twice and
                // hierarchyFilter once, followed by an angle-dependent ending.
                sql += ResourceText.Get(396342);
                sql += ResourceText.Get(396409) + firmValue;
                sql += ResourceText.Get(681959) + hierarchyFilter;
                sql += ResourceText.Get(682074);
                sql += ResourceText.Get(682169) + firmValue;
                sql += ResourceText.Get(682248);
                if (angleOne)
                {
                    if (tlMarketrate)
                    {
                        // These two texts are added only for market rate with angle one.
                        sql += JoinResourceTexts(682378, 682495);
                    }
                    sql += JoinResourceTexts(679624, 682637, 32000, 682716, 125815, 682809);
                }
                else
                {
                    // Only the non-angle-one ending inserts the firm number a third time in the
                    // tail.
                    sql += ResourceText.Get(192912);
                    sql += ResourceText.Get(345868) + firmValue;
                    sql += JoinResourceTexts(683700, 679624, 683815, 683896, 32000, 682716, 125815, 683973, 684018);
                }

                // The adapter is stored on loLdcommon so the finally block can dispose it whatever
                // happens during Fill.
                loLdcommon.moDataadapter = new OracleDataAdapter(sql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(result);
                // An empty result counts as a failure: the table is disposed and null returned
                // with a message, so callers never receive a table with zero rows.
                if (result.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = ResourceText.Get(194468);
                    CloseConnection();
                    result.Dispose();
                    return null;
                }

                CloseConnection();
                return result;
            }
            catch (Exception ex)
            {
                int lineNumber = 0;
                // The line number stays 0 unless pattern 125924 matches the stack trace at a
                // position after its start. Then the digits found six characters past the start of
                // the 125935 marker text are parsed, and int.TryParse leaves 0 when none are
                // there.
                if (Regex.IsMatch(ex.StackTrace, ResourceText.Get(125924)))
                {
                    if (Regex.Match(ex.StackTrace, ResourceText.Get(125924)).Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(ResourceText.Get(125935), 0) + 6), @"^\d+").Value, out lineNumber);
                    }
                }
                // Combines the exception text, the method name and the parsed line number, and
                // overwrites any earlier gcErrormessage.
                loLdcommon.gcErrormessage = ResourceText.Get(125948) + ex.Message + Environment.NewLine + ResourceText.Get(125995) + System.Reflection.MethodBase.GetCurrentMethod().Name + ResourceText.Get(126014) + lineNumber.ToString();
                CloseConnection();
                // The log receives the user id joined directly to the login IP address, along with
                // the SQL text as far as it had been built.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, sql);
                return null;
            }
            finally
            {
                // Runs after every return, including the early validation returns, so the caller's
                // connection is always disposed and gcConn is null afterwards.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Concatenates the resource texts for the ids in the order given; an empty id list returns
        /// an empty string.
        /// </summary>
        private static string JoinResourceTexts(params int[] ids)
        {
            // A single StringBuilder avoids copying the growing string for each of the long id
            // lists passed above.
            StringBuilder builder = new StringBuilder();
            foreach (int id in ids)
            {
                builder.Append(ResourceText.Get(id));
            }
            return builder.ToString();
        }
    }
}
