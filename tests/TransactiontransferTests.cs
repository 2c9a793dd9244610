using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace sebimtftransfer.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, and this class shares the "Oracle"
    /// collection with any other class that names it. That matters because each test deletes and
    /// reseeds tables that other tests also read.
    /// </summary>
    [Collection("Oracle")]
    public class TransactiontransferTests
    {
        /// <summary>
        /// Of the three vsebimgu rows, only row 1 (C001, 100 shares, branch_id B01) is expected
        /// back. The other two are the exclusions that their inline comments describe.
        /// </summary>
        [Fact]
        public void Sebimtfnormalstocks_returns_the_firms_transferable_stocks()
        {
            // The DELETEs come first so rows left by earlier runs cannot add to the result. Exec
            // runs every statement on one connection, in the order given.
            StandIn.Exec(
                "DELETE FROM vsebimgu", "DELETE FROM cust_rel",
                "INSERT INTO cust_rel (sendorg_id, cust_code, row_num, mgr_emp) VALUES ('0001', 'C001', 1, 'F1')",
                "INSERT INTO cust_rel (sendorg_id, cust_code) VALUES ('0001', 'C002')",
                // transferable: eligible, unchecked, shares to transfer, valued before the date
                "INSERT INTO vsebimgu (business_id, row_num, stock_code, cust_code, vardate, source_type, checkok, chk_notenufamt, chk_todaybuy, chk_todaysell, transfer_shares, data_kind, trans_flg, elim_onnrmlstk, stoch_flg, sendorg_id, chk_limamt, product, branch_id) VALUES ('2', 1, 'INE001A01036', 'C001', '2026/12/10', '1', '0', '0', '0', '0', 100, 'S', '0', '1', '0', '0001', '0', '1', 'B01')",
                // no shares to transfer
                "INSERT INTO vsebimgu (business_id, row_num, stock_code, cust_code, vardate, source_type, checkok, chk_notenufamt, chk_todaybuy, chk_todaysell, transfer_shares, data_kind, trans_flg, elim_onnrmlstk, stoch_flg, sendorg_id, chk_limamt, product) VALUES ('2', 2, 'INE001A01036', 'C002', '2026/12/10', '1', '0', '0', '0', '0', 0, 'S', '0', '1', '0', '0001', '0', '1')",
                // valued after the date
                "INSERT INTO vsebimgu (business_id, row_num, stock_code, cust_code, vardate, source_type, checkok, chk_notenufamt, chk_todaybuy, chk_todaysell, transfer_shares, data_kind, trans_flg, elim_onnrmlstk, stoch_flg, sendorg_id, chk_limamt, product) VALUES ('2', 3, 'INE002A01018', 'C001', '2026/12/20', '1', '0', '0', '0', '0', 50, 'S', '4', '1', '0', '0001', '0', '1')");
            // The default session has branch id and branch code "0000000" and no sub-HO or family
            // settings.
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            // The trailing numeric arguments are passed as they stand. The date 14 Dec 2026 falls
            // between the rows' vardates of 10 and 20 Dec.
            DataTable ldResult = new Transactiontransfer().Sebimtfnormalstocks(loLdcommon, 1, "S", 1, new DateTime(2026, 12, 14), 1, 0, 0);

            // If the job returns null, xUnit shows the job's own gcErrormessage as the failure
            // text.
            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            // A sequence Equal compares element by element, in order. The expected result is
            // exactly one row, for C001.
            Assert.Equal(new object[] { "C001" }, ldResult.Rows.Cast<DataRow>().Select(r => r["CUST_CODE"]));
            // The managed Oracle provider fills NUMBER columns as decimal, so the expected value
            // is 100m, not the int 100.
            Assert.Equal(100m, ldResult.Rows[0]["TRANSFER_SHARES"]);
            // The job clears the session's connection on its way out, so this session cannot be
            // reused for another call.
            Assert.Null(loLdcommon.gcConn);

            // a branch login sees its own branch only; with sub-branches, only the clients of its families
            loLdcommon = StandIn.Session();
            // Branch id "0000001" takes this away from the default "0000000" session.
            loLdcommon.gcBranchid = "0000001";
            // With branch code B02, the only transferable row (branch_id B01) belongs to another
            // branch, so nothing comes back.
            loLdcommon.gcBranchcode = "B02";
            // Reads Rows.Count straight off the result, so a null return would throw here rather
            // than fail an assertion.
            Assert.Equal(0, new Transactiontransfer().Sebimtfnormalstocks(loLdcommon, 1, "S", 1, new DateTime(2026, 12, 14), 1, 0, 0).Rows.Count);
            // B01 is in the sub-branch list, and F1 is the mgr_emp that cust_rel holds for C001.
            // With both in place, the row dropped for plain branch B02 comes back.
            loLdcommon = StandIn.Subhofamilysession("0000001", new[] { "B02", "B01" }, new[] { "F2", "F1" });
            ldResult = new Transactiontransfer().Sebimtfnormalstocks(loLdcommon, 1, "S", 1, new DateTime(2026, 12, 14), 1, 0, 0);
            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            Assert.Equal(1, ldResult.Rows.Count);
        }
    
        /// <summary>
        /// One fixed day, 14 Dec 2026. The helpers and tests below derive every other date from it
        /// by whole-day offsets.
        /// </summary>
        private static readonly DateTime mdDay = new DateTime(2026, 12, 14);

        /// <summary>
        /// Only the product code, product type and tnMarksebimtffirst vary. The exchange, book and
        /// settlement pairs are fixed to NSE/N/101 and T/103.
        /// </summary>
        private static DataTable Globalpositions(Ldcommon.ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype, int tnMarksebimtffirst)
        {
            // The derived dates are 13 Dec, 15 Oct and 14 Nov 2026. NSE, N and 101 are the same
            // values the seeded settlement rows carry.
            return new Transactiontransfer().Sebimtfglobalpositions(loLdcommon, tnProductcode, tcProducttype, mdDay, mdDay.AddDays(-1), mdDay, "NSE", "N", 101, "NSE", "N", 101, mdDay.AddDays(-60), tnMarksebimtffirst, mdDay.AddDays(-30), mdDay, "T", 103, "T", 103);
        }

        /// <summary>
        /// With tnMarksebimtffirst 1, the job lists the holding rows (DATATYPE "HL"). With 0, it
        /// lists the single pledge-margin row (DATATYPE "P").
        /// </summary>
        [Fact]
        public void Sebimtfglobalpositions_lists_holdings_or_the_pledge_margin()
        {
            // The seeded values link in a chain: settlement scrip S1 to eqmaster E1, to deliverydp
            // 5/R1, to client1 ddpmid 5 with bank BK1, and to the mapping BK1 to SB1. The
            // sebim_exp_margin row, dated mdDay, feeds the second call.
            StandIn.Exec("DELETE FROM settlement", "DELETE FROM eqmaster", "DELETE FROM deliverydp", "DELETE FROM client1", "DELETE FROM sebimtf_bankwise_mapping", "DELETE FROM stockper", "DELETE FROM sebim_exp_margin",
                "INSERT INTO settlement (firmnumber, acctno, exchangecode, scripcode, booktypecode, settlementno, cleardate, inputdate, trtype, orderno, acctype, cltaggrtype, umid, producttype, transtranid, qty) VALUES ('0001', 'AC1', 'NSE', 'S1', 'N', 101, DATE '2026-12-01', DATE '2026-12-01', 8, '0000000000', 'CL', 'P', 'U1', 'EQ', 'T1', 10)",
                // umid, delorout and umrefid all null: their three blanks are not one blank, so it is listed too
                "INSERT INTO settlement (firmnumber, acctno, exchangecode, scripcode, booktypecode, settlementno, cleardate, inputdate, trtype, orderno, acctype, cltaggrtype, umid, producttype, transtranid, qty) VALUES ('0001', 'AC2', 'NSE', 'S1', 'N', 101, DATE '2026-12-01', DATE '2026-12-01', 8, '0000000000', 'CL', 'P', NULL, 'EQ', 'T2', 10)",
                "INSERT INTO eqmaster VALUES ('NSE', 'S1', 'eq', 'E1', 'INE1', 'CM')",
                "INSERT INTO deliverydp VALUES ('E1', 5, 'R1')",
                "INSERT INTO client1 (ddpmid, bankcode, idenno, idencode) VALUES (5, 'BK1', 'ID1', '01')",
                "INSERT INTO sebimtf_bankwise_mapping VALUES ('BK1', 'SB1')",
                "INSERT INTO sebim_exp_margin VALUES ('0001', 'ACN1', 100, DATE '2026-12-14', 'NSE', 'N', 101, 'CH', 'BK1', 'SB1', 1500.6)");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            // Product code 7 and type "EQ", with holdings requested.
            DataTable ldResult = Globalpositions(loLdcommon, 7, "EQ", 1);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            // The job's row order is not asserted. The TRACTID values are sorted first, then
            // compared with T1 and T2.
            Assert.Equal(new object[] { "T1", "T2" }, ldResult.Rows.Cast<DataRow>().Select(r => r["TRACTID"]).OrderBy(t => t).ToArray());
            // DataTable.Select takes a filter expression, and Single throws unless exactly one row
            // matches.
            DataRow ldRow = ldResult.Select("TRACTID = 'T1'").Single();
            // NUMBERCODE is 5 and EQPBOID is R1, both from the deliverydp row. BANKCODE carries
            // SB1, the mapping's second column, and SEBIMTF_BANKCODE carries BK1, client1's
            // bankcode. ISINCODE is INE1, from eqmaster.
            Assert.Equal(new object[] { "HL", "T1", "AC1", "R1", 5m, "SB1", "BK1", "ID1", "INE1" },
                new[] { ldRow["DATATYPE"], ldRow["TRACTID"], ldRow["ACCTNO"], ldRow["EQPBOID"], ldRow["NUMBERCODE"], ldRow["BANKCODE"], ldRow["SEBIMTF_BANKCODE"], ldRow["IDENNO"], ldRow["ISINCODE"] });
            Assert.Null(loLdcommon.gcConn);

            // A fresh session is needed because the previous call left gcConn null.
            loLdcommon = StandIn.Session();
            // Assert.Single fails unless exactly one row exists, then returns that row for the
            // next check.
            ldRow = Assert.Single(Globalpositions(loLdcommon, 7, "EQ", 0).Rows.Cast<DataRow>());
            // The margin row's amount of 1500.6 comes back as the whole number 1501, and its 100
            // as CHQAMT. IDENCODE is "04", not client1's "01", and IDENNO is the margin row's
            // ACN1.
            Assert.Equal(new object[] { "P", "ACN1", "04", 1501m, 100m }, new[] { ldRow["DATATYPE"], ldRow["IDENNO"], ldRow["IDENCODE"], ldRow["PAMOUNT"], ldRow["CHQAMT"] });
        }

        /// <summary>
        /// C1 has client type CT1, which has a row in client_types_mst. C2 has CT9, which has none.
        /// mis_rms_bef_trdlimit_isin_data supplies one ISIN (INE1) for 14 Dec 2026.
        /// </summary>
        [Fact]
        public void Ctcldefaultsqoff_counts_the_settlements_clients_by_their_default_rule()
        {
            // The NSE/N/101 and T/103 values in book_type_mst and sett_type_mst are the same pairs
            // that the call passes.
            StandIn.Exec("DELETE FROM mis_rms_bef_trdlimit_isin_data", "DELETE FROM exchange_mst", "DELETE FROM book_type_mst", "DELETE FROM sett_type_mst", "DELETE FROM stk_exchange",
                "DELETE FROM client_ctcl_cp", "DELETE FROM client_broker_accounts", "DELETE FROM client_master", "DELETE FROM client_types_mst",
                "INSERT INTO mis_rms_bef_trdlimit_isin_data VALUES ('0001', TIMESTAMP '2026-12-14 10:30:00', 'x MoreThanOneTNG', 'CLIENT', 'INE1', 0, 0, 0)",
                "INSERT INTO exchange_mst VALUES ('NSE', 'Y', 'N')",
                "INSERT INTO book_type_mst VALUES ('NSE', 'N', 101, 'T', 103)",
                "INSERT INTO sett_type_mst VALUES ('NSE', 'N', 101, 'Y')",
                "INSERT INTO stk_exchange VALUES ('NSE', 'N')",
                "INSERT INTO client_ctcl_cp (client_code, exchange_ctcl_mtf, generate_ind, ct_code) VALUES ('C1', 'M1', 'N', 'CT1')",
                "INSERT INTO client_ctcl_cp (client_code, exchange_ctcl_mtf, generate_ind, ct_code) VALUES ('C2', 'M1', 'N', 'CT9')",
                "INSERT INTO client_broker_accounts VALUES ('C1', 'M1')",
                "INSERT INTO client_broker_accounts VALUES ('C2', 'M1')",
                "INSERT INTO client_master (client_code, firm_no, cl_type) VALUES ('C1', '0001', 'CT1')",
                // a client type with no rule
                "INSERT INTO client_master (client_code, firm_no, cl_type) VALUES ('C2', '0001', 'CT9')",
                "INSERT INTO client_types_mst VALUES ('CT1', 2, 0, 1, 0, 0)");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            // The call passes the exchange NSE, the book and settlement pairs (N, 101) and (T,
            // 103), and the day.
            DataTable ldResult = new Transactiontransfer().Ctcldefaultsqoff(loLdcommon, "NSE", "N", 101, "T", 103, mdDay);

            // Each compared string joins CT_DEFAULTS_ALLOWN, DONEACTIONFLAG, POOLS and SHORTW, and
            // the list is sorted ordinally. A null CT_DEFAULTS_ALLOWN becomes an empty string, and
            // Trim then removes the leading space. That is why "undone future 1" sorts after the
            // lines that start with digits.
            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            // the clients by rule (CT9 has none: 'undone future'), then the day's ISIN, by count
            Assert.Equal(new[] { "0 undone soon 0 INE1", "1 grace period 1", "undone future 1" },
                ldResult.Rows.Cast<DataRow>().Select(r => (r["CT_DEFAULTS_ALLOWN"] + " " + r["DONEACTIONFLAG"] + " " + r["POOLS"] + " " + r["SHORTW"]).Trim()).OrderBy(r => r, StringComparer.Ordinal));
            // Indexes the job's own row order, not the sorted strings. Row 2 is expected to hold a
            // decimal 0 in POOLS, not DBNull.
            Assert.Equal(0m, ldResult.Rows[2]["POOLS"]);
            Assert.Null(loLdcommon.gcConn);

            // a sub head office login whose HO list is full counts only the clients of its HOs
            StandIn.Exec("UPDATE client_master SET ho_code = 'HO1' WHERE client_code = 'C1'");
            // After the UPDATE, only C1 has ho_code HO1.
            loLdcommon = StandIn.Session();
            loLdcommon.gcBranchid = "H0001";
            // gnSubho 1, together with the HO list set next, restricts the count to clients of
            // those HOs.
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "HO1" };
            // Expected result: C2's "undone future" line drops out, while C1's line and the day's
            // ISIN line remain.
            ldResult = new Transactiontransfer().Ctcldefaultsqoff(loLdcommon, "NSE", "N", 101, "T", 103, mdDay);
            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            Assert.Equal(new[] { "0 undone soon 0 INE1", "1 grace period 1" },
                ldResult.Rows.Cast<DataRow>().Select(r => (r["CT_DEFAULTS_ALLOWN"] + " " + r["DONEACTIONFLAG"] + " " + r["POOLS"] + " " + r["SHORTW"]).Trim()).OrderBy(r => r, StringComparer.Ordinal));

            // with a family filter, the clients of any of its families
            StandIn.Exec("UPDATE client_master SET ho_code = 'HO1', family_code = 'F' || client_code");
            // After the UPDATE, both clients have ho_code HO1 and family codes FC1 and FC2 ('F'
            // joined to the client code). Both family codes are in the list, so the count is back
            // to three rows.
            loLdcommon = StandIn.Subhofamilysession("H0001", new[] { "HO1" }, new[] { "FC1", "FC2" });
            ldResult = new Transactiontransfer().Ctcldefaultsqoff(loLdcommon, "NSE", "N", 101, "T", 103, mdDay);
            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            Assert.Equal(3, ldResult.Rows.Count);
        }

        /// <summary>
        /// Family F1 sits in branch B01 with jiffykey J1. Of the two FSTO movements, only the first
        /// has a sebitransferdt. stocksystems ties fund 11 and type T to broker '123', which
        /// cmbpsbroker lists.
        /// </summary>
        [Fact]
        public void Sebimtffundedstocks_reverses_the_funded_stock_movement()
        {
            StandIn.Exec("DELETE FROM stockmovements", "DELETE FROM stockmaster", "DELETE FROM family", "DELETE FROM stocksystems", "DELETE FROM cmbpsbroker",
                "INSERT INTO family (firmnumber, jiffykey, familycode, branchcode) VALUES ('0001', 'J1', 'F1', 'B01')",
                "INSERT INTO stockmovements (firmnumber, familycode, fundcode, productcode, productsubtype, producttype, transactiontype, transactiondate, actualquantity, quantity, amount, sebitransferdt) VALUES ('0001', 'F1', 11, 7, 1, 'T', 'FSTO', DATE '2026-11-10', 100, 100, 5000, DATE '2026-11-11')",
                // not yet transferred to SEBI MTF
                "INSERT INTO stockmovements (firmnumber, familycode, fundcode, productcode, productsubtype, producttype, transactiontype, transactiondate, actualquantity, quantity, amount) VALUES ('0001', 'F1', 11, 7, 1, 'T', 'FSTO', DATE '2026-11-10', 50, 50, 2500)",
                "INSERT INTO stockmaster VALUES ('0001', 11, 'FUND STOCK')",
                "INSERT INTO stocksystems VALUES ('0001', 11, 'T', '123', '111111')",
                "INSERT INTO cmbpsbroker VALUES ('123')");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            // The call passes fund 11 and type "T", then mdDay three times, then mdDay minus 30
            // (14 Nov 2026), then 0.
            DataTable ldResult = new Transactiontransfer().Sebimtffundedstocks(loLdcommon, 11, "T", mdDay, mdDay, mdDay, mdDay.AddDays(-30), 0);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            // Only the movement that has a sebitransferdt comes back.
            DataRow ldRow = Assert.Single(ldResult.Rows.Cast<DataRow>());
            // The quantity of 100 and amount of 5000 come back negated, with BUYSELLTAG "O".
            // TRANSCODE 3 and SERIALNUMBER 8 are fixed in the output, and JIFFYKEY comes from the
            // family row.
            Assert.Equal(new object[] { -100m, -5000m, "O", 3m, 8m, "J1" }, new[] { ldRow["QUANTITY"], ldRow["AMOUNT"], ldRow["BUYSELLTAG"], ldRow["TRANSCODE"], ldRow["SERIALNUMBER"], ldRow["JIFFYKEY"] });
            Assert.Null(loLdcommon.gcConn);

            // a branch login sees its own branch only; with sub-branches, only its families
            foreach (var loCase in new[] { (0, new[] { "B02" }, new[] { "F1" }, 0), (1, new[] { "B02", "B01" }, new[] { "F2", "F1" }, 1), (1, new[] { "B01" }, new[] { "F2" }, 0) })
            {
                // Each tuple is (gnSubho, sub-branch list whose first entry is also the branch
                // code, family codes, expected row count).
                loLdcommon = StandIn.Session();
                loLdcommon.gcBranchid = "S1";
                // The cases expect 0, 1 and 0 rows. Branch B02 alone misses the family's branch
                // B01. B01 in the sub-branch list with F1 in the codes finds it. B01 with only F2
                // misses it again.
                loLdcommon.gcBranchcode = loCase.Item2[0];
                loLdcommon.gnSubho = loCase.Item1;
                loLdcommon.gaSubbranchho = loCase.Item2;
                // Sets gnDealerfilter here, not gnFamilyfilter, with the codes in gaSubbranchcode
                // as Subhofamilysession does.
                loLdcommon.gnDealerfilter = 1;
                loLdcommon.gaSubbranchcode = loCase.Item3;
                ldResult = new Transactiontransfer().Sebimtffundedstocks(loLdcommon, 11, "T", mdDay, mdDay, mdDay, mdDay.AddDays(-30), 0);
                Assert.True(ldResult != null, loLdcommon.gcErrormessage);
                Assert.Equal(loCase.Item4, ldResult.Rows.Count);
            }

            // a pledged STO movement carries its quantity and its money amount
            StandIn.Exec("INSERT INTO stockmovements (firmnumber, familycode, fundcode, productcode, productsubtype, producttype, transactiontype, transactiondate, transcode, pledgeaction, actualquantity, quantity, amount, sebitransferdt) VALUES ('0001', 'F1', 11, 7, 1, 'T', 'STO', DATE '2026-11-10', 5, 'Y', 10, 10, 700, DATE '2026-11-11')");
            // Picks the one row whose BUYSELLTAG is "B"; Single throws if there are none or
            // several. The pledged STO movement just inserted is expected to produce it.
            ldRow = new Transactiontransfer().Sebimtffundedstocks(StandIn.Session(), 11, "T", mdDay, mdDay, mdDay, mdDay.AddDays(-30), 0).Rows.Cast<DataRow>().Single(r => r["BUYSELLTAG"].Equals("B"));
            // The pledged movement's quantity of 10 and amount of 700 come back unsigned, unlike
            // the negated FSTO row.
            Assert.Equal(new object[] { 10m, 700m }, new[] { ldRow["QUANTITY"], ldRow["AMOUNT"] });
        }
    
        /// <summary>
        /// These are the six key columns of dpms_kyootn. The other POA rows start with the same six
        /// values, in this order.
        /// </summary>
        private const string Poakeys = "firmnumber, accountnumber, exchangesegmentcode, productcode, class2code, isincode";

        /// <summary>
        /// The seeded rows share the key 0001/A1/NSECM/11/EQ/INE1. The kyootn row has type 'I' on
        /// 14 Dec with a paid quantity of 10. The trans_history row has settlement S1 dated 12 Dec,
        /// and the sold row has a quantity of 10. The elmon row covers all of 2026 for year code 1.
        /// </summary>
        [Fact]
        public void Sebimtfpoastocks_lists_the_days_poa_sales()
        {
            StandIn.Exec("DELETE FROM globaldp.dpms_kyootn", "DELETE FROM globaldp.dpmr_trans_history", "DELETE FROM globaldp.dpms_kyoosld", "DELETE FROM globalst.sist_poaelmon", "DELETE FROM globalsm.simt_symbol_year",
                "INSERT INTO globaldp.dpms_kyootn (" + Poakeys + ", transactiontype, tradedate, paidkycqty) VALUES ('0001', 'A1', 'NSECM', '11', 'EQ', 'INE1', 'I', DATE '2026-12-14', 10)",
                "INSERT INTO globaldp.dpmr_trans_history VALUES ('0001', 'A1', 'NSECM', '11', 'EQ', 'INE1', 'I', 'S1', DATE '2026-12-12', DATE '2026-12-12', DATE '2026-12-12')",
                "INSERT INTO globaldp.dpms_kyoosld VALUES ('0001', 'A1', 'NSECM', '11', 'EQ', 'INE1', 'S1', 10, 0, 0, 0, 'eligible')",
                "INSERT INTO globalst.sist_poaelmon VALUES (50, 'NSECM', 'INE1', 'CM', 1, DATE '2026-01-01', DATE '2026-12-31')",
                "INSERT INTO globalsm.simt_symbol_year (yearcode, exchangesegmentcode, class2code, isincode, isactive) VALUES (1, 'NSECM', 'EQ', 'INE1', 1)");
            // Both values of lnIncludenormalstk are expected to give the same single row.
            foreach (int lnIncludenormalstk in new[] { 0, 1 })
            {
                Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

                // Passes product code 11 and type "EQ", with dates mdDay, mdDay minus 5 and mdDay.
                // The third flag is the loop value.
                DataTable ldResult = new Transactiontransfer().Sebimtfpoastocks(loLdcommon, 11, "EQ", mdDay, mdDay.AddDays(-5), mdDay, 0, 0, lnIncludenormalstk, 0);

                Assert.True(ldResult != null, loLdcommon.gcErrormessage);
                DataRow ldRow = Assert.Single(ldResult.Rows.Cast<DataRow>());
                // TRADEDATE is 12 Dec, the trans_history date, not kyootn's 14 Dec. SOLDQTY and
                // TRANSACTIONVALUE are both 10.
                Assert.Equal(new object[] { "A1", "INE1", 10m, 10m, new DateTime(2026, 12, 12) }, new[] { ldRow["ACCOUNTNUMBER"], ldRow["ISINCODE"], ldRow["SOLDQTY"], ldRow["TRANSACTIONVALUE"], ldRow["TRADEDATE"] });
                Assert.Null(loLdcommon.gcConn);
            }
        }
    
        /// <summary>
        /// Only the product code varies. The book pairs are NSE/N/101 twice, then N/101 twice.
        /// </summary>
        private static DataTable Sqoffposition(Ldcommon.ldclasslibrary loLdcommon, int tnProductcode)
        {
            return new Transactiontransfer().SebimtfSqoffposition(loLdcommon, tnProductcode, "EQ", "NSE", "N", 101, "NSE", "N", 101, 0, 0, "N", 101, "N", 101);
        }

        [Fact]
        public void SebimtfSqoffposition_sums_the_clients_dp_holdings_of_a_security()
        {
            // Two holdings of the same login L1 and security S1 carry qtypool 5 and 7. tblclient1
            // names L1 as ALPHA, and tbl_selectmast gives EQ the display name Equity.
            StandIn.Exec("DELETE FROM tbldp_hold", "DELETE FROM tblclient1", "DELETE FROM tbl_selectmast", "DELETE FROM tblcashpoolmargin", "DELETE FROM tblle",
                "INSERT INTO tbldp_hold (firm_number, branch_cd, login_name, security_cd, settlement, instrument_type, symbol, instprice, multiplier, factor, qtypool, product_code, exchange, dp_book_type) VALUES ('0001', 'B1', 'L1', 'S1', '101', 'EQ', 'ABC', 10, 2, 1, 5, 0, 'NSE', 'N')",
                "INSERT INTO tbldp_hold (firm_number, branch_cd, login_name, security_cd, settlement, instrument_type, symbol, instprice, multiplier, factor, qtypool, product_code, exchange, dp_book_type) VALUES ('0001', 'B1', 'L1', 'S1', '101', 'EQ', 'ABC', 10, 2, 1, 7, 0, 'NSE', 'N')",
                "INSERT INTO tblclient1 VALUES ('0001', 'B1', 'L1', 'ALPHA')",
                "INSERT INTO tbl_selectmast VALUES ('0001', 'EQ', 'I', '-NR-', 'Equity')");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            DataTable ldResult = Sqoffposition(loLdcommon, 0);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            DataRow ldRow = Assert.Single(ldResult.Rows.Cast<DataRow>());
            // QTYPOOL is 12, the sum 5 + 7. INSTPRICE is 20, which equals the price 10 ×
            // multiplier 2 × factor 1.
            Assert.Equal(new object[] { "S1", 20m, 12m, "-NA-", "ALPHA", "Equity" }, new[] { ldRow["SECURITY_CD"], ldRow["INSTPRICE"], ldRow["QTYPOOL"], ldRow["EMREFNO"], ldRow["NAME"], ldRow["DISPLAY_NAME"] });
            Assert.Null(loLdcommon.gcConn);

            // a square-off book's holding is listed beside the regular book's; a branch login sees
            // only the logins its branch is authorised for
            StandIn.Exec("INSERT INTO tbldp_hold (firm_number, branch_cd, login_name, security_cd, settlement, instrument_type, symbol, instprice, multiplier, factor, qtypool, product_code, exchange, dp_book_type) VALUES ('0001', 'B2', 'L2', 'S1', '102', 'EQ', 'ABC', 10, 2, 1, 3, 0, 'NSE', 'S')",
                "INSERT INTO tblclient1 VALUES ('0001', 'B2', 'L2', 'BETA')",
                "INSERT INTO tblle (firm_number, branch_cd, login_name, auth_branch) VALUES ('0001', 'B1', 'L1', 'BR1')");
            // "0000000" is the default branch id. "H01" is compared against it with the same
            // branch code, BR1.
            foreach (string lcBranchid in new[] { "0000000", "H01" })
            {
                loLdcommon = StandIn.Session();
                loLdcommon.gcBranchid = lcBranchid;
                loLdcommon.gcBranchcode = "BR1";
                // The second book pair here is S/102, matching the B2 holding's dp_book_type S and
                // settlement 102. That lets BETA's row be listed.
                ldResult = new Transactiontransfer().SebimtfSqoffposition(loLdcommon, 0, "EQ", "NSE", "N", 101, "NSE", "S", 102, 0, 0, "T", 103, "U", 104);
                Assert.True(ldResult != null, loLdcommon.gcErrormessage);
                // tblle authorises only B1/L1 for BR1. So the H01 login sees ALPHA alone, while
                // the "0000000" login sees both ALPHA 12 and BETA 3.
                Assert.Equal(lcBranchid == "H01" ? new[] { "ALPHA 12" } : new[] { "ALPHA 12", "BETA 3" }, ldResult.Rows.Cast<DataRow>().Select(r => r["NAME"] + " " + r["QTYPOOL"]).OrderBy(r => r, StringComparer.Ordinal));
            }

            // the firm's RMS margin below the exchange's: nothing is listed
            StandIn.Exec("INSERT INTO tblcashpoolmargin VALUES ('0001', DATE '2026-12-14', 100, 200, 0)");
            // With the margin row for 14 Dec in place, the job returns null rather than an empty
            // table.
            loLdcommon = StandIn.Session();
            Assert.Null(Sqoffposition(loLdcommon, 0));
            // The job reports the empty case through gcErrormessage with this exact text.
            Assert.Equal("No Data Found", loLdcommon.gcErrormessage);
        }

        /// <summary>
        /// Product code 5 matches the productcode of the seeded execution row. The file path is
        /// passed through unchanged.
        /// </summary>
        private static DataTable Buytransfer(Ldcommon.ldclasslibrary loLdcommon, string tcProducttype, string tcFile)
        {
            return new Transactiontransfer().UpdateDirectSebimtfbuytransfer(loLdcommon, 5, tcProducttype, mdDay, mdDay, "NSE", "N", 101, "NSE", "N", 101, tcFile, 0, 0, "T", 103, "T", 103);
        }

        [Fact]
        public void UpdateDirectSebimtfbuytransfer_amends_the_violated_order_and_books_the_open_rest()
        {
            // The execution row carries reference 123, violateseqno 1, taxlotnumber 77, orderqty
            // 100, remorderqty 40, violateqty 60 and price 10. The scheme row's last column is 9.
            // The existing order has reference 1231, which is 123 followed by the violateseqno 1,
            // with a quantity of 60.
            StandIn.Exec("DELETE FROM tomas.tsebimtfmsorder_execution", "DELETE FROM tomas.tsys_cp_scheme", "DELETE FROM tomas.tregulatoryrejreq", "DELETE FROM tomas.tebi_order",
                "INSERT INTO tomas.tsebimtfmsorder_execution (firmnumber, jobnumber, taxlotseq, taxlotnumber, referenceno, violateseqno, status, product_type, productcode, executiondate, orderqty, remorderqty, violateqty, executionprice, sebimaccountcode, customercode, exchangecode, booktypecode, settlement, sqexchangecode, sqbooktypecode, sqsettlement, portfolio) VALUES ('0001', 900, 1, 77, 123, 1, 1, 'F', 5, DATE '2026-12-13', 100, 40, 60, 10, 'SCH1', 'C1', 'NSE', 'N', 101, 'NSE', 'N', 101, 'P1')",
                "INSERT INTO tomas.tsys_cp_scheme VALUES ('0001', 'SCH1', 'F', 1, 1, 9)",
                "INSERT INTO tomas.tebi_order (firmnumber, referenceno, taxlotquantity) VALUES ('0001', 1231, 60)");
            // The file has columns but no rows, so no allocations are read from it.
            string lcFile = StandIn.Xmlfile("SEBIMACCOUNTCODE,JOBNUMBER:System.Double,TAXLOTSEQ:System.Int32");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            DataTable ldResult = Buytransfer(loLdcommon, "F", lcFile);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            DataRow ldRow = Assert.Single(ldResult.Rows.Cast<DataRow>());
            // BOQTY is 60, the violateqty, and TAXLOTQTY is 40, the remorderqty. REFERENCENO is
            // 1231 left-padded with zeros to 16 characters. TRUSTEE is the scheme's 9, and
            // EXECUTIONAMT is 400, which is 40 × price 10.
            Assert.Equal(new object[] { 60m, 40m, "0000000000001231", 9m, 400m }, new[] { ldRow["BOQTY"], ldRow["TAXLOTQTY"], ldRow["REFERENCENO"], ldRow["TRUSTEE"], ldRow["EXECUTIONAMT"] });
            // Sorting by taxlotquantity in descending order puts the new 40-share row before the
            // amended row.
            DataTable ldOrders = StandIn.Query("SELECT referenceno, eventreference, jobnumber, taxlotquantity, event_nature FROM tomas.tebi_order ORDER BY taxlotquantity DESC");
            // The NEW row has no referenceno and an eventreference of 0. Its jobnumber is 77, the
            // execution's taxlotnumber, not its jobnumber 900.
            Assert.Equal(new object[] { DBNull.Value, 0m, 77m, 40m, "NEW" }, ldOrders.Rows[0].ItemArray);
            // The existing order keeps reference 1231 and becomes an AMD row. Its quantity goes
            // from 60 to 20, which is 60 − 40.
            Assert.Equal(new object[] { 1231m, DBNull.Value, DBNull.Value, 20m, "AMD" }, ldOrders.Rows[1].ItemArray);
            Assert.Null(loLdcommon.gcConn);

            // allocations in the file go through a FORALL whose collections are never bound
            loLdcommon = StandIn.Session();
            // One allocation row (SCH1, 900, 1) in the file is enough for the job to return null.
            Assert.Null(Buytransfer(loLdcommon, "F", StandIn.Xmlfile("SEBIMACCOUNTCODE,JOBNUMBER:System.Double,TAXLOTSEQ:System.Int32", new object[] { "SCH1", 900, 1 })));
            // The job prefixes the Oracle message with "Exception : ".
            Assert.StartsWith("Exception : ORA-01008: not all variables bound", loLdcommon.gcErrormessage);
        }

        /// <summary>
        /// Sebimtfspanmargin lets an exception escape the call. UpdateSebimtfsaletransfer returns
        /// null and sets both of its out tables to null.
        /// </summary>
        [Fact]
        public void Jobs_with_blanked_sql_stop_at_it()
        {
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            // the failure's message is hidden text, so the lookup's exception leaves the job
            Assert.Throws<System.Resources.MissingManifestResourceException>(() => new Transactiontransfer().Sebimtfspanmargin(loLdcommon, 7, "M", mdDay, 0, mdDay, mdDay, 0, 0));
            // gcConn is null even though the call ended with an exception rather than a return.
            Assert.Null(loLdcommon.gcConn);

            loLdcommon = StandIn.Session();
            DataTable ldTrades, ldMoves;
            // The call passes an empty string as the fifth argument, "SFUT" as the product type
            // and product code 7.
            Assert.Null(new Transactiontransfer().UpdateSebimtfsaletransfer(loLdcommon, 7, "SFUT", mdDay, "", out ldTrades, 1, 0, 0, "NSE", "N", 101, out ldMoves, "T", 103, mdDay, 0, mdDay, 0, mdDay, 0));
            Assert.Null(ldTrades);
            Assert.Null(ldMoves);
            // Environment.NewLine depends on the platform ("\n" on Linux). The message ends with
            // the method's name followed by "0".
            Assert.EndsWith(Environment.NewLine + "UpdateSebimtfsaletransfer0", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Collateral_and_square_off_save_stop_at_statements_that_lack_text()
        {
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            // Returns null. The message begins with the job's prefix "Error on loading Stock List
            // : ", followed by the server's error text.
            Assert.Null(new Transactiontransfer().Sebimtfcollateral(loLdcommon, 7, "EQ", mdDay, 0, mdDay, mdDay));
            Assert.StartsWith("Error on loading Stock List : You have an error in your SQL syntax", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            loLdcommon = StandIn.Session();
            // Same pattern here, but the prefix "Error during Transfer Transaction." has no space
            // before the server's text.
            Assert.Null(new Transactiontransfer().SaveSebimtfsqoffposition(loLdcommon, "NSE", "N", 101, "NSE", "N", 101, 7, mdDay, 0, 0, "T", 103, "T", 103));
            Assert.StartsWith("Error during Transfer Transaction.You have an error in your SQL syntax", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    
        /// <summary>
        /// There are 14 columns: pledge_amt is Double, folio_no and book_type are Int32, the two
        /// dates are DateTime, and the rest are text. Pledgerow supplies its values in the same
        /// order.
        /// </summary>
        private const string Pledgecolumns = "pledge_amt:System.Double,isin,folio_no:System.Int32,beneficiary_clientcd,pro_pagent_id,pledge_execution_date:System.DateTime,pledge_entry_date:System.DateTime,sta_message,sta_blocking_reasoncode,plg_message,remarks,haircut_type,entry_by,book_type:System.Int32";

        /// <summary>
        /// Only the amount, ISIN and folio vary. The other eleven values are fixed, so each row
        /// differs only in those three.
        /// </summary>
        private static object[] Pledgerow(double tnAmount, string tcIsin, int tnFolio)
        {
            // DataTable.Rows.Add matches values to columns by position, so this array must stay
            // aligned with Pledgecolumns.
            return new object[] { tnAmount, tcIsin, tnFolio, "C001", "PA1", new DateTime(2026, 12, 14), new DateTime(2026, 12, 14), "OK", "R0", "PLEDGED", "", "VAR", "U1", 1 };
        }

        [Fact]
        public void UpdateSebimtfotpPledge_stores_each_pledge_of_the_file()
        {
            // The sequence table starts at 501. apperrorlog is emptied so the later count covers
            // only errors this run logs.
            StandIn.Exec("DELETE FROM vision.sebimtfpledge_action_seq", "DELETE FROM vision.sebimtfotppledge", "DELETE FROM apperrorlog",
                "INSERT INTO vision.sebimtfpledge_action_seq VALUES (501)");
            // The three rows are 1000 on INE001A01036 folio 11, then 0 and 250.5 on INE002A01018
            // folio 12.
            string lcFile = StandIn.Xmlfile(Pledgecolumns, Pledgerow(1000, "INE001A01036", 11), Pledgerow(0, "INE002A01018", 12), Pledgerow(250.5, "INE002A01018", 12));
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            // The job returns the string "Success" rather than a table.
            Assert.Equal("Success", new Transactiontransfer().UpdateSebimtfotpPledge(loLdcommon, lcFile, "10.0.0.1", "WEB", 1));

            DataTable ldRows = StandIn.Query("SELECT firm_number, sebimtfpostpledgeid, isin, folio_no, pledge_amt, aggr_num, valid_till_date, entry_by, entry_mid FROM vision.sebimtfotppledge ORDER BY isin");
            // Two rows are stored: the 1000 and the 250.5 pledges. The zero-amount pledge is not
            // among them.
            Assert.Equal(2, ldRows.Rows.Count);
            // FIRM_NUMBER comes from the session, and the id 501 from the sequence table. AGGR_NUM
            // is "TB" followed by the ISIN, and VALID_TILL_DATE is 31 Dec 2999. ENTRY_BY is the
            // session's gcUserid, TEST, not the file's U1, and ENTRY_MID is the second argument.
            Assert.Equal(new object[] { "0001", 501m, "INE001A01036", 11m, 1000m, "TBINE001A01036", new DateTime(2999, 12, 31), "TEST", "10.0.0.1" }, ldRows.Rows[0].ItemArray);
            // Rows are ordered by ISIN, so row 1 is INE002A01018, and its amount keeps its
            // fraction as 250.5m.
            Assert.Equal(250.5m, ldRows.Rows[1]["PLEDGE_AMT"]);
            Assert.Equal(0, StandIn.Query("SELECT * FROM apperrorlog").Rows.Count);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void UpdateSebimtfotpPledge_with_only_zero_amounts_inserts_nothing()
        {
            StandIn.Exec("DELETE FROM vision.sebimtfotppledge");
            string lcFile = StandIn.Xmlfile(Pledgecolumns, Pledgerow(0, "INE001A01036", 1));
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            // Empty strings and 0 for the other arguments still yield "Success" when the file
            // holds nothing to store.
            Assert.Equal("Success", new Transactiontransfer().UpdateSebimtfotpPledge(loLdcommon, lcFile, "", "", 0));
            Assert.Equal(0, StandIn.Query("SELECT * FROM vision.sebimtfotppledge").Rows.Count);
            Assert.Null(loLdcommon.gcConn);
        }
    
        [Fact]
        public void SebimtfOtpSquareoffposition_nets_the_opening_traded_and_square_off_quantities()
        {
            // C1 (ALPHA) belongs to branch HB1 and family 11. The two mtf_transaction rows are
            // type 1 with 100 on 13 Dec and type 2 with 30 on 14 Dec.
            StandIn.Exec("DELETE FROM mtf_transaction", "DELETE FROM client1", "DELETE FROM ism_participantprocessstatus1",
                "INSERT INTO client1 (cl_code, cl_name, firm_number, branch_code, brok_sub_applicable, pro_cli, family) VALUES ('C1', 'ALPHA', '0001', 'HB1', 'Y', 'C', 11)",
                "INSERT INTO ism_participantprocessstatus1 VALUES ('HB1', NULL, 'C', 'Y')",
                "INSERT INTO mtf_transaction VALUES ('C', 'C1', 'S1', 'EQ', 'INE1', 'T1', DATE '2026-12-13', 1, 100)",
                "INSERT INTO mtf_transaction VALUES ('C', 'C1', 'S1', 'EQ', 'INE1', 'T1', DATE '2026-12-14', 2, 30)");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            // The call passes the same day twice, with an empty string, 0 and "0" for the other
            // arguments.
            DataTable ldResult = new Transactiontransfer().SebimtfOtpSquareoffposition(loLdcommon, mdDay, "", 0, mdDay, "0");

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            DataRow ldRow = Assert.Single(ldResult.Rows.Cast<DataRow>());
            // OPENING_QTY is 100, from the 13 Dec row. The 14 Dec row's 30 appears negated as both
            // TRADED_QTY and SQUAREOFF_QTY. NET_QTY is 100 − 30 − 30 = 40.
            Assert.Equal(new object[] { "A", "HB1", "C1", "INE1", 100m, -30m, -30m, 40m }, new[] { ldRow["GRP"], ldRow["BRANCH_CODE"], ldRow["CL_CODE"], ldRow["ISIN"], ldRow["OPENING_QTY"], ldRow["TRADED_QTY"], ldRow["SQUAREOFF_QTY"], ldRow["NET_QTY"] });
            Assert.Null(loLdcommon.gcConn);

            // a sub-branch login that filters by two families
            loLdcommon = StandIn.Subhofamilysession("H01", new[] { "B1", "" }, new[] { "11", "12", "" });
            // The ?. operator turns a null result into null, so the Equal assertion fails instead
            // of throwing NullReferenceException.
            Assert.Equal("C1", new Transactiontransfer().SebimtfOtpSquareoffposition(loLdcommon, mdDay, "", 0, mdDay, "0")?.Rows[0]["CL_CODE"]);

            // the same with lists that end at their last code
            loLdcommon = StandIn.Subhofamilysession("H01", new[] { "B1" }, new[] { "11", "12" });
            // Same expected row, with lists that have no trailing empty entries.
            Assert.Equal("C1", new Transactiontransfer().SebimtfOtpSquareoffposition(loLdcommon, mdDay, "", 0, mdDay, "0")?.Rows[0]["CL_CODE"]);
        }

        [Fact]
        public void SebimtfOtpTradeSquareoffsave_records_the_acknowledgement_once()
        {
            // One log row keyed by R1, with slot 0001 and source S.
            StandIn.Exec("DELETE FROM speed_os_entry_log", "INSERT INTO speed_os_entry_log (lh_id, clm_mtf_slot_id, lh_source) VALUES ('R1', '0001', 'S')");
            // The file's single row is status A, request R1, order O1, source S and error code 0.
            string lcFile = StandIn.Xmlfile("proc_status,proc_req_no,proc_order_no,proc_source,proc_error_code:System.Int32", new object[] { "A", "R1", "O1", "S", 0 });
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            // An empty string is the success result.
            Assert.Equal("", new Transactiontransfer().SebimtfOtpTradeSquareoffsave(loLdcommon, lcFile));

            // lh_status takes the file's A, lh_errcode its 0 and lh_order its O1.
            DataRow ldRow = StandIn.Query("SELECT lh_status, lh_errcode, lh_order, lh_orderno FROM speed_os_entry_log").Rows[0];
            Assert.Equal(new object[] { "A", 0m, "O1" }, new[] { ldRow[0], ldRow[1], ldRow[2] });
            // The file carries no value for lh_orderno, but after the job it is no longer null.
            Assert.NotEqual(DBNull.Value, ldRow[3]);
            Assert.Null(loLdcommon.gcConn);

            // acknowledged already: a second file changes nothing
            loLdcommon = StandIn.Session();
            // The second run also returns an empty string.
            Assert.Equal("", new Transactiontransfer().SebimtfOtpTradeSquareoffsave(loLdcommon, lcFile));
            // ldRow still holds the first run's values, so an equal lh_orderno shows the second
            // run left it unchanged.
            Assert.Equal(ldRow[3], StandIn.Query("SELECT lh_orderno FROM speed_os_entry_log").Rows[0][0]);
        }
    
        [Fact]
        public void SebiMtfOtpSqoffjv_writes_the_square_off_vouchers_of_each_settlement_type()
        {
            // The seeded rows are setupparameters 0001/5/MTF/Y, series AB of type DR for month 12,
            // firmsettings for 2026 with 5, and security_acc mapping '12345678' to 42.
            StandIn.Exec("DELETE FROM setupparameters", "DELETE FROM seriesmaster", "DELETE FROM firmsettings", "DELETE FROM security_acc",
                "INSERT INTO setupparameters VALUES ('0001', 5, 'MTF', 'Y')",
                "INSERT INTO seriesmaster (firmnumber, seriescode, seriestype, seriesmonth) VALUES ('0001', 'AB', 'DR', 12)",
                "INSERT INTO firmsettings VALUES ('0001', '2026', 5, 'CDS-ID12345678')",
                "INSERT INTO security_acc VALUES ('12345678', 42)");
            // The file's single row is settlement type T1, quantity 10, market-type quantity 4 and
            // ISIN INE1.
            string lcFile = StandIn.Xmlfile("chgsettlementtype,chgquantitytrf:System.Int32,CHGMKTTYPEQTY:System.Double,CHGkeyisin", new object[] { "T1", 10, 4, "INE1" });
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            string lcOutput;

            // The temp folder is where the output file is written, and its path comes back in
            // lcOutput. The strings n1 to n4 reappear in every output line, and OFF1 is the offset
            // account.
            bool llResult = new Transactiontransfer().SebiMtfOtpSqoffjv(mdDay, loLdcommon, 1, Path.GetTempPath(), "AB", "T", "NSE", "n1", "n2", new Ldmasters.ldclasslibrary(), "n3", "n4", "OFF1", out lcOutput, 5, "", lcFile);

            // The result is a bool. On success, gcErrormessage is not empty but holds the exact
            // text checked next.
            Assert.True(llResult, loLdcommon.gcErrormessage);
            // The voucher number "JV/AB   0000042" in the expected lines pads series AB and
            // security_acc's 42 to a fixed width.
            Assert.Equal("#156155#1", loLdcommon.gcErrormessage);
            // 10 / 4 x 10 = 25, debited and credited to the ISIN and the offset account
            Assert.Equal(new[]
            {
                "200,JV/AB   0000042,14/12/2026,NSE,CDSL,T1,INE1,25,MTF SQOFF DR,n1,n2,n3,n4,,5,FCC,",
                "200,JV/AB   0000042,14/12/2026,NSE,CDSL,T1,OFF1,25,MTF SQOFF CR,n1,n2,n3,n4,,5,FCC,",
                "200,JV/AB   0000042,14/12/2026,NSE,CDSL,T1,INE1,25,MTF SQOFF CR,n1,n2,n3,n4,,,FCC,",
                "200,JV/AB   0000042,14/12/2026,NSE,CDSL,T1,OFF1,25,MTF SQOFF DR,n1,n2,n3,n4,,,FCC,"
            }, File.ReadAllLines(lcOutput));
            // gcConn is null here too, even though this job takes a second library object besides
            // the session.
            Assert.Null(loLdcommon.gcConn);
        }
    
        [Fact]
        public void GetSebimtfOtpPledgeconfirmation_stops_at_its_first_hidden_string()
        {
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            // The exception escapes the call rather than being turned into a null result.
            Assert.Throws<System.Resources.MissingManifestResourceException>(() => new Transactiontransfer().getSebimtfOtpPledgeconfirmation(1, loLdcommon, mdDay, mdDay, 0, 0, mdDay, 0, 0, 0, 0));
            // gcConn is still cleared after the throw.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void SebimtfOtpTradeSquareoff_stops_at_columns_its_trades_view_never_selects()
        {
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            // Returns null, and the message starts with the server's text naming the column
            // trades.firmnumberweb.
            Assert.Null(new Transactiontransfer().SebimtfOtpTradeSquareoff(loLdcommon, mdDay, "", "0", ""));
            Assert.StartsWith("Unknown column 'trades.firmnumberweb'", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Malphodoexport_writes_the_transfer_line_then_stops_at_its_first_hidden_string()
        {
            StandIn.Exec("DELETE FROM destinationtable");
            // The folder has a trailing "/", and nothing creates it before the call.
            // Directory.GetFiles below would throw if the job had not created it.
            string lcFolder = Path.Combine(Path.GetTempPath(), "malphodo" + Guid.NewGuid().ToString("N")) + "/";
            // The file's single row has four TM columns, including TM-Veh.
            string lcFile = StandIn.Xmlfile("TM-Amount:System.Double,TM-Data-Field,TM-ID-Debtor,TM-Veh", new object[] { 12.5, "D1", "DEB1", "V1" });
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            // Returns null even though it has already written a file.
            Assert.Null(new Transactiontransfer().Malphodoexport(loLdcommon, lcFile, lcFolder));

            // Here the failure is caught inside the job and reported with the prefix "System
            // Error: ", not thrown.
            Assert.StartsWith("System Error: Could not find the resource", loLdcommon.gcErrormessage);
            // Exactly one file matching "Malphodo_2*" must exist, or Single throws.
            string lcTransfer = Directory.GetFiles(lcFolder, "Malphodo_2*").Single();
            // The line holds the Amount, Data-Field and ID-Debtor elements in file order. TM-Veh
            // is not written.
            Assert.Equal(new[] { "<TM-Amount>12.5</TM-Amount><TM-Data-Field>D1</TM-Data-Field><TM-ID-Debtor>DEB1</TM-ID-Debtor>" }, File.ReadAllLines(lcTransfer));
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
