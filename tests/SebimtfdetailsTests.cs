/*
 * Tests for sebimtf.Sebimtfdetails, run against a live database. Each test empties and seeds the
 * tables it reads with StandIn.Exec and takes a fresh session from StandIn.Session. It then calls
 * one Sebimtfdetails method and checks the return value, the session's gcErrormessage, any files
 * written, uploads caught by Uploadserver, and rows read back with StandIn.Query. Most tests also
 * assert that gcConn is null afterwards, meaning the method released the session's connection.
 * Several tests reuse the same tables, so the seed statements delete all rows before inserting new
 * ones.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace sebimtftransfer.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so tests that empty and refill the
    /// same tables never overlap.
    /// </summary>
    [Collection("Oracle")]
    public class SebimtfdetailsTests
    {
        /// <summary>
        /// Fixed business date passed to every method under test; expected strings such as
        /// 14/Dec/2026, 14122026 and 20261214 all come from it.
        /// </summary>
        private static readonly DateTime mdDay = new DateTime(2026, 12, 14);

        /// <summary>
        /// Returns a new, empty folder under the system temp path each time; the GUID "N" format
        /// gives 32 hex digits with no hyphens, so parallel or repeated runs never share files;
        /// nothing deletes it.
        /// </summary>
        private static string Tempfolder()
        {
            string lcFolder = Path.Combine(Path.GetTempPath(), "sebimtf" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcFolder);
            return lcFolder;
        }

        [Fact]
        public void SebimtfSquareoffsave_writes_the_files_uploads_the_transfer_and_commits()
        {
            // The exchangeoperation row supplies the NSEX code that appears as the sixth field of
            // each transfer line below.
            StandIn.Exec("DELETE FROM exchangeoperation", "DELETE FROM mtfsebidetails",
                "INSERT INTO exchangeoperation VALUES ('0001', '1', 'NSEX')");
            // The first argument names the columns, with a ":System.Double" suffix typing
            // NetQtyBuyorSell as numeric. The three rows are a sell of 50, a zero net that must be
            // left out, and a buy of 25; " C001 " carries spaces on purpose.
            string lcFile = StandIn.Xmlfile("NetQtyBuyorSell:System.Double,ISIN,ClientUCC,SecurityDescription,ProClicode",
                new object[] { -50, "INE001A01036", " C001 ", "ABC LTD", "CLI" },
                new object[] { 0, "INE002A01018", "C002", "XYZ LTD", "CLI" },
                new object[] { 25, "INE002A01018", "C003", "XYZ LTD", "PRO" });
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            string lcRelease;
            // Uploadserver records each upload as a key/value pair of path and bytes; disposing it
            // closes it before the connection check below.
            using (Uploadserver loServer = new Uploadserver())
            {
                // lcRelease receives the path of the release file the method writes in the temp
                // folder.
                bool llResult = new sebimtf.Sebimtfdetails().SebimtfSquareoffsave(loLdcommon, lcFile, "NSE", "JO", Tempfolder(), "1", "N", "F", mdDay, 7, 7, out lcRelease);

                Assert.True(llResult, loLdcommon.gcErrormessage);
                Assert.Equal("OK", loLdcommon.gcErrormessage);
                // Release lines are ISIN|UCC|description|ProClicode|net quantity, one per non-zero
                // row. The UCC keeps its spaces (" C001 ") and the quantity keeps its sign (-50);
                // the zero row for C002 is absent.
                Assert.Equal(new[] { "INE001A01036| C001 |ABC LTD|CLI|-50", "INE002A01018|C003|XYZ LTD|PRO|25" }, File.ReadAllLines(lcRelease));
                // The uploaded bytes are decoded as UTF-8 and trailing whitespace is trimmed, so a
                // final newline does not yield an empty fourth element.
                string[] laTransfer = Encoding.UTF8.GetString(loServer.Received.Single().Value).TrimEnd().Split(Environment.NewLine);
                Assert.Equal(3, laTransfer.Length);
                // For the -50 sell the UCC appears trimmed as C001, with side fields D|S|C|S;
                // field 17 holds 50, the absolute quantity.
                Assert.StartsWith(" |NSE|JO|7|C001|NSEX|D|S|C|S|", laTransfer[0]);
                Assert.Equal("50", laTransfer[0].Split('|')[17]);
                // The +25 buy reverses the side fields to C|S|D|S and keeps 25 in field 17.
                Assert.StartsWith(" |NSE|JO|7|C003|NSEX|C|S|D|S|", laTransfer[1]);
                Assert.Equal("25", laTransfer[1].Split('|')[17]);
                // The transfer file ends with a trailer line that is checked exactly.
                Assert.Equal("1000000000", laTransfer[2]);
                DataRow ldRow = StandIn.Query("SELECT * FROM mtfsebidetails").Rows.Cast<DataRow>().Single();
                // The upload path is "/up/" followed by the FILENAME column of the single
                // mtfsebidetails row, tying the upload to its database record.
                Assert.Equal(loServer.Received.Single().Key, "/up/" + ldRow["FILENAME"]);
            }
            // Checked after the using block: SebimtfSquareoffsave clears gcConn once it has
            // committed.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void CopyFiletoServer_uploads_the_file_and_records_it()
        {
            StandIn.Exec("DELETE FROM mtfsebidetails");
            string lcFile = Path.Combine(Tempfolder(), "stock.txt");
            File.WriteAllText(lcFile, "1|NSE|JO\n");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            // gcOracledmpdir is stored with the record, as the last column checked below.
            loLdcommon.gcOracledmpdir = "SEBIDIR";
            using (Uploadserver loServer = new Uploadserver())
            {
                Assert.True(new sebimtf.Sebimtfdetails().CopyFiletoServer(lcFile, loLdcommon, "NSE", "N", "JO", 7), loLdcommon.gcErrormessage);
                Assert.Equal("OK", loLdcommon.gcErrormessage);
                // The bytes uploaded must equal the local file exactly.
                Assert.Equal(File.ReadAllBytes(lcFile), loServer.Received.Single().Value);
                DataRow ldRow = StandIn.Query("SELECT * FROM mtfsebidetails").Rows.Cast<DataRow>().Single();
                // Substring(4) strips the four-character "/up/" prefix, so the stored name matches
                // the uploaded name. The remaining columns echo the arguments (NSE, N, JO, 7 read
                // back as decimal 7m), the firm, the year and SEBIDIR.
                Assert.Equal(new object[] { "0001", "2026", "NSE", "N", "JO", 7m, loServer.Received.Single().Key.Substring(4), "SEBIDIR" }, ldRow.ItemArray);
            }
            // Unlike the other methods tested here, CopyFiletoServer leaves the session's
            // connection open, so the test disposes it itself.
            loLdcommon.gcConn.Dispose();
        }

        /// <summary>
        /// Calls SebimtfSquareoffjv with a fixed series JV/T1, exchange NSE, narrations n1 to n4,
        /// debit account DEBIT01 and product 7, returning the voucher table and the output file
        /// path.
        /// </summary>
        private static DataTable Squareoffjv(Ldcommon.ldclasslibrary loLdcommon, string tcFile, out string tcOutputfile)
        {
            return new sebimtf.Sebimtfdetails().SebimtfSquareoffjv(loLdcommon, tcFile, Tempfolder(), 1, mdDay, "JV", "T1", "NSE", "n1", "n2", "n3", "n4", "DEBIT01", 7, out tcOutputfile, "", new Ldmasters.ldclasslibrary(), 0);
        }

        [Fact]
        public void SebimtfSquareoffjv_writes_two_balancing_vouchers_for_a_squared_off_debit()
        {
            // The setupparameters row must exist for module 5, and the imtf_documentnumber row
            // makes 42 the next JV/T1 document number.
            StandIn.Exec("DELETE FROM setupparameters", "DELETE FROM seriesmaster", "DELETE FROM imtf_documentnumber",
                "INSERT INTO setupparameters VALUES ('0001', 5, 'MTF', 'Y')",
                "INSERT INTO seriesmaster (firmnumber, series, source, orientation, startingmonth) VALUES ('0001', 'JV', 'ETR', 'F', 12)",
                "INSERT INTO imtf_documentnumber VALUES ('0001', '2026', 'JV', 'T1', 42, 99)");
            // Only the AC1 row, whose amount is 0, is squared off; its ledger balance of -2000.5
            // drives the voucher amount.
            string lcFile = StandIn.Xmlfile("amount:System.Double,amtsoff:System.Double,ledgerbalance:System.Double,AccountCode,accountingcode",
                new object[] { 0, 3000, -2000.5, "AC1", "ACG1" },
                // a credit: skipped
                new object[] { 5, 3000, -2000.5, "AC2", "ACG2" });
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            string lcOutput;

            DataTable ldResult = Squareoffjv(loLdcommon, lcFile, out lcOutput);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            // The message reports the number of voucher rows produced.
            Assert.Equal("They are 4", loLdcommon.gcErrormessage);
            // The one squared-off debit yields two balancing vouchers. The first debits DEBIT01
            // and credits ACG1 with product 7; the second credits DEBIT01 and debits ACG1 with
            // product 0. The AC2 row produces nothing.
            Assert.Equal(new[] { "D DEBIT01 7", "C ACG1 7", "C DEBIT01 0", "D ACG1 0" },
                ldResult.Rows.Cast<DataRow>().Select(r => r["TXNDC"] + " " + r["ACCOUNTINGCODE"] + " " + r["PRODUCTCODE"]));
            // Every row carries 2000.5, the absolute value of the -2000.5 ledger balance.
            Assert.All(ldResult.Rows.Cast<DataRow>(), r => Assert.Equal(2000.5m, r["AMOUNT"]));
            // Each voucher takes its own document number: series, three spaces, then a seven-digit
            // zero-padded number, 42 for the first pair and 43 for the second.
            Assert.Equal(new[] { "JV   0000042", "JV   0000042", "JV   0000043", "JV   0000043" }, ldResult.Rows.Cast<DataRow>().Select(r => (string)r["JV_DOCUMENTNO"]));
            // Records in the output file are separated by "\n" followed by the platform newline,
            // so the text is split on that pair and empty pieces are dropped.
            string[] laRecords = File.ReadAllText(lcOutput).Split("\n" + Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(4, laRecords.Length);
            // Fields run: document number, date as dd/MMM/yyyy, exchange, account code, debit
            // account, amount, side, the four narrations, a fixed CRP field and the product.
            Assert.Equal("JV   0000042|14/Dec/2026|NSE|AC1|DEBIT01|2000.5|D|n1|n2|n3|n4|CRP|7", laRecords[0]);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void SebimtfSquareoffjv_without_setup_parameters_returns_their_message()
        {
            StandIn.Exec("DELETE FROM setupparameters");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            string lcOutput;
            // The file "none.xml" is never created, yet the expected message concerns setup
            // parameters, so the method checks them before it reads the file; it returns null and
            // still releases the connection.
            Assert.Null(Squareoffjv(loLdcommon, "none.xml", out lcOutput));
            Assert.Equal("No setup parameters found for module 5", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void SebimtfSquareoffposition_stops_at_its_first_hidden_string()
        {
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            // Called on an empty session with no seeded rows, the method returns null and reports
            // an error with the "SQL Error : " prefix.
            Assert.Null(new sebimtf.Sebimtfdetails().SebimtfSquareoffposition(loLdcommon, mdDay, mdDay, 1, 1, 1, 0, "", 0));
            Assert.StartsWith("SQL Error : ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    
        [Fact]
        public void Sebimtfposition_reaches_the_server_with_a_statement_that_is_no_sql()
        {
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            // The method returns null and passes the server's SQL syntax message through, prefixed
            // with "Error : ".
            Assert.Null(new sebimtf.Sebimtfdetails().Sebimtfposition(loLdcommon, 7, "CM", mdDay, "NSE", "N", 1, "NSE", "N", 1, 0, mdDay, 0, "T", 1, "T", 1, "1", 0, 0, 0));
            Assert.StartsWith("Error : You have an error in your SQL syntax", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    
        [Fact]
        public void SebimtfBonusrefresh_sets_the_files_bonus_and_returns_the_fund_summary()
        {
            // One sebimdetails scheme with bonus 0 is keyed by undertaking U1, scheme S1 and
            // period title P1. The fundunion, systemparameter and titleundertaking rows supply the
            // fund name, the open date range and the undertaking code for the summary.
            StandIn.Exec("DELETE FROM sebimdetails", "DELETE FROM fundunion", "DELETE FROM systemparameter", "DELETE FROM titleundertaking",
                "INSERT INTO sebimdetails (productcode, firmnumber, schemetype, undertakingno, sebimname, sebimcmtitle, sebimcmperiodtitle, bonusamount, switchdate, sebimcode) VALUES (7, '0001', '0', 'U1', 'S1', 'T', 'P1', 0, '20260101', 'C1')",
                "INSERT INTO fundunion VALUES ('0001', 'U1', 'FUND ONE')",
                "INSERT INTO systemparameter (firmnumber, parameterdatabegda, parameterdateendda) VALUES ('0001', DATE '2025-01-01', '99991231')",
                "INSERT INTO titleundertaking VALUES ('0001', 'U1', 'UC1')");
            string lcFile = Path.Combine(Tempfolder(), "bonus.txt");
            // Lines are undertaking|scheme|period|bonus. The second line for the same scheme has
            // amount 0, and the assertion below shows that the stored bonus stays at 150.75.
            File.WriteAllText(lcFile, "U1|S1|P1|150.75\nU1|S1|P1|0\n");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            DataTable ldResult = new sebimtf.Sebimtfdetails().SebimtfBonusrefresh(loLdcommon, lcFile, "0", 7);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            // The bonus from the file is written to sebimdetails.
            Assert.Equal(150.75m, StandIn.Query("SELECT bonusamount FROM sebimdetails").Rows[0][0]);
            // the summary row alone, not the scheme row read before the update
            DataRow ldSummary = Assert.Single(ldResult.Rows.Cast<DataRow>());
            // The summary combines the scheme type passed in ("0"), the fund name from fundunion,
            // the new bonus, the scheme code C1 and the undertaking code UC1.
            Assert.Equal(new object[] { "0", "U1", "FUND ONE", 150.75m, "C1", "UC1" },
                new[] { ldSummary["PRODUCTTYPE"], ldSummary["COMPANYCODE"], ldSummary["COMPANYNAME"], ldSummary["BONUSAMOUNT"], ldSummary["SEBIMTITLE"], ldSummary["UNDERTAKINGCODE"] });
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void SebimtfBonusrefresh_reads_the_files_dot_decimals_under_a_comma_culture()
        {
            System.Globalization.CultureInfo loCulture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE uses a comma as decimal separator, so 150.75 would be misread if the file were
            // parsed with the current culture; the original culture is restored in finally so that
            // later tests are not affected.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { SebimtfBonusrefresh_sets_the_files_bonus_and_returns_the_fund_summary(); }
            finally { System.Globalization.CultureInfo.CurrentCulture = loCulture; }
        }

        [Fact]
        public void SebimtfBonussave_stages_the_file_and_stops_at_its_first_hidden_string()
        {
            // The settlementmaster row gives the December 2026 settlement 1 for NSE, and the
            // ins_right row links the file's ISIN to scheme S1 and product 7.
            StandIn.Exec("DELETE FROM settlementmaster", "DELETE FROM ins_right", "DELETE FROM ldc.sebimtf_temp_bonus", "DELETE FROM ben_acct_mast",
                "INSERT INTO settlementmaster VALUES ('0001', 'NSE', '01', 1, DATE '2026-12-01', DATE '2026-12-31')",
                "INSERT INTO ins_right VALUES ('DB1', 'INE000000001', 'S1', 7, 'Y', '0001')");
            string lcFile = Path.Combine(Tempfolder(), "bonus.txt");
            // File line: ISIN|firm|scheme|quantity.
            File.WriteAllText(lcFile, "INE000000001|0001|S1|10\n");
            // with no staged row for a beneficiary account it stops at its no-rows message; with one
            // it opens the .EBI file and stops at the lookup right after, leaving the file empty
            foreach (bool llStaged in new[] { false, true })
            {
                if (llStaged)
                {
                    StandIn.Exec("INSERT INTO ldc.sebimtf_temp_bonus (ina_marketidentifiertypeseccode, ina_marketidentifiertypeclient, ina_targetcode, ina_isin, ina_closebalqty) VALUES ('0001', '0001', 7, 'INE000000001', 5)",
                        "INSERT INTO ben_acct_mast VALUES ('DP1', 'CL1', 'BO', 7, '0001')");
                }
                Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
                string lcFolder = Tempfolder();

                // Both passes fail with a message numbered 17; only the number and the start of
                // the text are checked.
                bool llResult = new sebimtf.Sebimtfdetails().SebimtfBonussave(loLdcommon, lcFile, "NSE", "01", lcFolder, "1", "N", "SEC", mdDay, 1, 7, new LdAddon.ldclasslibrary());

                Assert.False(llResult);
                Assert.StartsWith("17: Could not find the resource", loLdcommon.gcErrormessage);
                // Looks in the folder's parent for names formed from the folder name, a backslash
                // and .EBI, matching how the output path is built as the test expects it.
                string[] laEbi = Directory.GetFiles(Path.GetDirectoryName(lcFolder), Path.GetFileName(lcFolder) + "\\*.EBI");
                Assert.Equal(llStaged ? 1 : 0, laEbi.Length);
                Assert.All(laEbi, f => Assert.Equal(0, new FileInfo(f).Length));
                // In the staged pass the row inserted above is still there afterwards; in the
                // other pass the table is left empty.
                Assert.Equal(llStaged ? 1 : 0, StandIn.Query("SELECT * FROM ldc.sebimtf_temp_bonus").Rows.Count);
                Assert.Null(loLdcommon.gcConn);
            }
        }

        private static void Digitalrows()
        {
            // Two reports for the day: C001 with production 2 and its own email, and C002 with
            // production 1, which the filter must exclude. clientmaster supplies C001's name.
            StandIn.Exec("DELETE FROM mtfclientreport_details", "DELETE FROM clientmaster", "DELETE FROM emailawbserverlist_details", "DELETE FROM bouncedchqdetails_temp", "DELETE FROM gtempattachpathmstsebi",
                "INSERT INTO mtfclientreport_details (clientcode, firmnumber, production, luinvoice_no, createdate, contractnumber, emailid) VALUES ('C001', '0001', 2, 'INV1', DATE '2026-12-14', 'CN1', 'c1@example.com')",
                // not a production report
                "INSERT INTO mtfclientreport_details (clientcode, firmnumber, production, luinvoice_no, createdate, contractnumber) VALUES ('C002', '0001', 1, 'INV2', DATE '2026-12-14', 'CN2')",
                "INSERT INTO clientmaster VALUES ('C001', 'ALPHA', 'alpha@example.com', DATE '2020-01-01')");
        }

        private static DataTable Digitalclifilter(Ldcommon.ldclasslibrary loLdcommon, string tcFolder, int tnBounced)
        {
            // Branch id "0" is set before every call made through this helper.
            loLdcommon.gcBranchid = "0";
            return new sebimtf.Sebimtfdetails().Sebimtfdigitalclifilter(mdDay, loLdcommon, 0, 1, "", "", "", tcFolder, tnBounced, 0, "", "");
        }

        [Fact]
        public void Sebimtfdigitalclifilter_lists_the_production_reports_and_finds_their_pdf()
        {
            Digitalrows();
            string lcFolder = Tempfolder();
            // The PDF is expected at the folder, then the date as yyyyMMdd, then the client code
            // with .pdf.
            File.WriteAllText(lcFolder + "\\20261214\\C001.pdf", "pdf");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            DataTable ldResult = Digitalclifilter(loLdcommon, lcFolder, 0);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            DataRow ldRow = Assert.Single(ldResult.Rows.Cast<DataRow>());
            Assert.Equal(new object[] { "C001", "CN1", "MTF", "INV1", "14122026", "ALPHA", "c1@example.com", "1" },
                new[] { ldRow["GCODE"], ldRow["CANO"], ldRow["DOCPATH_ID"], ldRow["INVNO"], ldRow["INVDATE"], ldRow["CLM_NAME"], ldRow["EMAIL"], ldRow["FILECOUNT"] });
            // The attachment-path work table is left empty afterwards.
            Assert.Equal(0, StandIn.Query("SELECT * FROM gtempattachpathmstsebi").Rows.Count);
            Assert.Null(loLdcommon.gcConn);

            // a sub head office login whose sub-branch and family lists are full sees its client
            StandIn.Exec("UPDATE mtfclientreport_details SET familycode = 'F1'");
            // A sub head office session with branch "01", whose client list and family list
            // contain C001 and F1, set on the report just above.
            loLdcommon = StandIn.Subhofamilysession("01", new[] { "C001" }, new[] { "F1" });
            ldResult = new sebimtf.Sebimtfdetails().Sebimtfdigitalclifilter(mdDay, loLdcommon, 0, 1, "", "", "", lcFolder, 0, 0, "", "");
            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            Assert.Equal("C001", Assert.Single(ldResult.Rows.Cast<DataRow>())["GCODE"]);
        }

        [Fact]
        public void Sebimtfdigitalclifilter_bounced_lists_only_clients_with_a_bounced_cheque_that_day()
        {
            Digitalrows();
            StandIn.Exec("INSERT INTO emailawbserverlist_details (firmnumber, clientcode, documentid, reportingdate) VALUES ('0001', 'C001', 4, DATE '2026-12-14')",
                "INSERT INTO bouncedchqdetails_temp VALUES ('C001', 'REF1', '0001', DATE '2026-12-14', 0)");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            DataTable ldResult = Digitalclifilter(loLdcommon, Tempfolder(), 1);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            Assert.Equal("C001", Assert.Single(ldResult.Rows.Cast<DataRow>())["GCODE"]);
            // Bounced mode still lists C001, but FILECOUNT is "0" because the new temp folder
            // holds no PDF.
            Assert.Equal("0", ldResult.Rows[0]["FILECOUNT"]);

            loLdcommon = StandIn.Session();
            // On the following day there is no bounced cheque row, so the method returns null and
            // sets the no-records message.
            Assert.Null(new sebimtf.Sebimtfdetails().Sebimtfdigitalclifilter(mdDay.AddDays(1), loLdcommon, 0, 1, "", "", "", Tempfolder(), 1, 0, "", ""));
            Assert.Equal("No Records Found For Specified Filtering Options.", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Sebimtfnoneligibleposition_lists_the_open_purchase_and_writes_its_file()
        {
            // The open purchase is a P trade of 100 for user U1 on contract 1234. The account
            // group, sub-broker and security rows resolve its sub-broker SB and ISIN INE1; the S
            // trade of 40 must not appear.
            StandIn.Exec("DELETE FROM securities.settlement_dates_v", "DELETE FROM os_bal", "DELETE FROM securities.scrip_prices", "DELETE FROM securities.securities",
                "DELETE FROM securities.accountinfo", "DELETE FROM securities.account_grp", "DELETE FROM securities.sub_broker",
                "INSERT INTO securities.settlement_dates_v VALUES ('0001', 1234, DATE '2026-12-14')",
                "INSERT INTO os_bal (custodian_code, contract_no, trd_type, product_code, security_code, user_id, startdate, enddate, securityinfo_posn, boktype, bargainnumber, tradeno) VALUES ('0001', 1234, 'P', 7, 'S1', 'U1', DATE '2026-12-01', DATE '2026-12-31', 100, 'N', 'B77', 5)",
                // a sale: not listed
                "INSERT INTO os_bal (custodian_code, contract_no, trd_type, product_code, security_code, user_id, startdate, enddate, securityinfo_posn, tradeno) VALUES ('0001', 1234, 'S', 7, 'S1', 'U1', DATE '2026-12-01', DATE '2026-12-31', 40, 6)",
                "INSERT INTO securities.scrip_prices VALUES ('S1')",
                "INSERT INTO securities.securities VALUES ('S1', 'INE1', 'STOCK', '0001')",
                "INSERT INTO securities.accountinfo (user_id, acccategory, custodian_code, subbranch_code, dp_id) VALUES ('U1', 'IIGAAA', '0001', 'B1', 'DP1')",
                "INSERT INTO securities.account_grp (grp_code, group_name, stock_exchange) VALUES ('IIGAAA', 'GRPA', 'NSE')",
                "INSERT INTO securities.sub_broker VALUES ('SB', '0001', 'B1')");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            string lcFile;

            DataTable ldResult = new sebimtf.Sebimtfdetails().Sebimtfnoneligibleposition(loLdcommon, 7, "EQ", mdDay, "NSE", "C", "", 1234, "1", Tempfolder(), out lcFile, 0);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            DataRow ldRow = Assert.Single(ldResult.Rows.Cast<DataRow>());
            // ORDERNUMBER joins boktype N, bargain number B77, a hyphen and trade number 5, giving
            // NB77-5; the position 100 is read back as decimal.
            Assert.Equal(new object[] { "SB", 100m, "NB77-5", "INE1" }, new[] { ldRow["SUBBROKERID"], ldRow["NONELIGIBLEPOSITION"], ldRow["ORDERNUMBER"], ldRow["ISIN"] });
            string[] laLines = File.ReadAllLines(lcFile);
            Assert.Equal(3, laLines.Length);
            // Records are §-separated and start with their type 1, 2 or 3; the header's date
            // 01-12-2026 matches the purchase's start date, written as dd-MM-yyyy.
            Assert.StartsWith("1§01-12-2026", laLines[0]);
            Assert.StartsWith("2§SB§", laLines[1]);
            Assert.StartsWith("3§INE1§STOCK§100§", laLines[2]);
            Assert.Null(loLdcommon.gcConn);
        }
    
        [Fact]
        public void Sebimtfencrichmentstatus_joins_the_days_service_and_client_statuses()
        {
            // Only the sell row without an order id is reported. The client row's code
            // 0001B1S0000017 is the client_mas columns joined: 0001 + B1 + S + 000001 + 7.
            StandIn.Exec("DELETE FROM nsesellservices_details", "DELETE FROM nsebuyservices_details", "DELETE FROM nseclientmaster_details", "DELETE FROM client_mas",
                "INSERT INTO nsesellservices_details (firm_number, nsesellservices_transaction, nsesebi_enchmt_status, nse_scheme_reported_status) VALUES ('0001', DATE '2026-12-14', 'S1', 'R1')",
                // already ordered: not reported
                "INSERT INTO nsesellservices_details (firm_number, nsesellservices_transaction, nse_order_id, nsesebi_enchmt_status, nse_scheme_reported_status) VALUES ('0001', DATE '2026-12-14', 'O1', 'S2', 'R2')",
                "INSERT INTO nseclientmaster_details (client_code, firm_number, last_updtae_date, nse_sebi_enc_mtf_status) VALUES ('0001B1S0000017', '0001', DATE '2026-12-14', 'C1')",
                "INSERT INTO client_mas VALUES ('0001', 'B1', 'S', '000001', '7', 'C001')");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            DataTable ldResult = new sebimtf.Sebimtfdetails().Sebimtfencrichmentstatus(loLdcommon, mdDay, mdDay.AddDays(-1), "1");

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            DataRow ldRow = Assert.Single(ldResult.Rows.Cast<DataRow>());
            // Each result row holds exactly three values: enrichment status, scheme reported
            // status and client status.
            Assert.Equal(new object[] { "S1", "R1", "C1" }, ldRow.ItemArray);
            Assert.Null(loLdcommon.gcConn);

            // a branch login sees only its own sub-branch's clients
            foreach (string lcBranchcode in new[] { "B1", "B2" })
            {
                loLdcommon = StandIn.Session();
                // With a branch id set, the client's sub-branch B1 must match gcBranchcode.
                loLdcommon.gcBranchid = "1001";
                loLdcommon.gcBranchcode = lcBranchcode;
                ldResult = new sebimtf.Sebimtfdetails().Sebimtfencrichmentstatus(loLdcommon, mdDay, mdDay.AddDays(-1), "1");
                // Branch B1 gets its one row; B2 gets null, and the test prefixes "0 " to the
                // message so that both outcomes compare as a single string.
                Assert.Equal(lcBranchcode == "B1" ? "1" : "0 No Data Found for the Year Operation.", ldResult == null ? "0 " + loLdcommon.gcErrormessage : ldResult.Rows.Count.ToString());
            }
        }

        private static DataSet Payforreversal(Ldcommon.ldclasslibrary loLdcommon, string tcFolder, string tcSeriestag)
        {
            // Reads pf.xml from the given folder for exchange NSE and series S1 over the ten days
            // up to mdDay; BANK1, 5000 and 3 reappear as fields of the voucher line.
            return new sebimtf.Sebimtfdetails().PayforReversalfinance("NSE", mdDay, mdDay.AddDays(-10), loLdcommon, tcFolder, "pf.xml", "S1", tcSeriestag, "n1", "n2", "n3", "n4", "BANK1", 5000, 3, 7);
        }

        [Fact]
        public void PayforReversalfinance_writes_a_pf_voucher_line_for_each_payment_and_moves_the_series_on()
        {
            // acvariant and finserial give series S1 its PF numbering. The exportvoucher row is
            // matched by the payee AUTOVOUCHERNO and supplies the transaction type and narrations.
            StandIn.Exec("DELETE FROM acvariant", "DELETE FROM finserial", "DELETE FROM lockstatus", "DELETE FROM exportvoucher_temptable",
                "INSERT INTO acvariant VALUES ('0001', 2026, 'S1', 'PF', 41)",
                "INSERT INTO finserial VALUES ('0001', 'S1', 2026, 'PF', 0)",
                // the narrations of payments to this payee
                "INSERT INTO exportvoucher_temptable (cmpcd, col_paytoid_companypanno, transaction_type, internalreferencenumber, narration3, narration4) VALUES ('0001', 'AUTOVOUCHERNO', 'TT', 'IR EXECUTING', 'N3', 'N4')");
            string lcFolder = Tempfolder() + "/";
            DataTable ldFile = new DataTable("Rows");
            // The input file is written as a DataSet XML with schema: string columns, a double
            // AMOUNT and a long CQDD_NO.
            foreach (string lcColumn in "CLIENTCODE3,CLIENTCODE,CLIENTCODE2,SEC_ISIN,EXECUTING,NARRATION,CONTRACTNO,EXECUTIONTIME".Split(','))
            {
                ldFile.Columns.Add(lcColumn);
            }
            ldFile.Columns.Add("AMOUNT", typeof(double));
            ldFile.Columns.Add("CQDD_NO", typeof(long));
            ldFile.Rows.Add("CL3A", "DP1", "AC1", "AUTOVOUCHERNO", "E1", "N", "CN1", "", 1500.5, 0);
            // Its amount is 0, so it produces no voucher line.
            ldFile.Rows.Add("CL3B", "DP2", "AC2", "AUTOVOUCHERNO", "E2", "N", "CN2", "", 0, 0);
            ldFile.WriteXml(lcFolder + "pf.xml", XmlWriteMode.WriteSchema);
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            DataSet ldResult = Payforreversal(loLdcommon, lcFolder, "PF");

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            Assert.Equal("Text File Created Successfully.", loLdcommon.gcErrormessage);
            string lcSebfile = Convert.ToString(ldResult.Tables["FILEDETAILS"].Rows[0]["RPT_FILENAME"]);
            Assert.EndsWith(".seb", lcSebfile);
            // One line, for the 1500.5 payment. The voucher number is PF, S1, spaces and 0000042,
            // and the date is dd/MM/yyyy. The stored reference "IR EXECUTING" becomes "IR E1",
            // with the row's EXECUTING value substituted.
            Assert.Equal(new[] { "PFS1   0000042,14/12/2026,BANK1,NSE,CN1,5000,1500.5,y9999,IN9999,CL3A,1500.5,,TT,IR E1,N3,N4,0,,DP1,,AC1,,,,7,,,,AUTOVOUCHERNO,,3," }, File.ReadAllLines(lcSebfile));
            // The PF serial in finserial moves on from 0 to 43.
            Assert.Equal(43m, StandIn.Query("SELECT cqdd_no FROM finserial").Rows[0][0]);
        }

        [Fact]
        public void Sebimtfbenmistmatchposition_lists_the_demat_moves_with_holder_and_branch()
        {
            // The demat move on 2026-12-15 falls between mdDay and three days later. The holder
            // row supplies the sub-broker SB1 and the branch row the name Main.
            StandIn.Exec("DELETE FROM emdmtable", "DELETE FROM ucc_holder", "DELETE FROM ucc_branchmaster",
                "INSERT INTO emdmtable (emdm_firmnumber, emdm_dtmdemat, emdm_holderid, emdm_demattype, emdm_branchcode, emdm_dmatamt, idfirm, inclintypofcnt, ic_first_name, ic_vch_middle, ic_last_name) VALUES ('0001', DATE '2026-12-15', 123, 'D', 'BR1', 500, '0001', 'IND', 'Asha', 'K', 'Rao')",
                "INSERT INTO ucc_holder (uh_firmnumber, uh_head_unq_no, uh_subbroker, uh_changedate) VALUES ('0001', '123', 'SB1', DATE '2026-12-01')",
                "INSERT INTO ucc_branchmaster VALUES ('0001', 'Main', 'BR1')");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

            DataTable ldResult = new sebimtf.Sebimtfdetails().Sebimtfbenmistmatchposition(loLdcommon, mdDay, mdDay.AddDays(3));

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            DataRow ldRow = Assert.Single(ldResult.Rows.Cast<DataRow>());
            // FIRST joins first, middle and last name with single spaces; the numeric columns come
            // back as decimals.
            Assert.Equal(new object[] { "Asha K Rao", 124m, "SB1", "Main", 500m }, new[] { ldRow["FIRST"], ldRow["ID"], ldRow["SUBBROKER"], ldRow["BRANAME"], ldRow["EMDM_DMATAMT"] });
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void GetClientlisttable_lists_active_clients_and_those_of_the_year()
        {
            // Client C1 has PAN P1, branch BR1 and city MUM, with a 2026 transaction row, so it
            // qualifies under both angles.
            StandIn.Exec("DELETE FROM data", "DELETE FROM account", "DELETE FROM account_type_master", "DELETE FROM city_master", "DELETE FROM transaction_details",
                "INSERT INTO data (banknumber, clientcode, pan, account_type, branch_city, branchcode) VALUES ('0001', 'C1', 'P1', 'A1', 'MUM', 'BR1')",
                "INSERT INTO account (banknumber, clientcode, clientname, extra_col3, extra_col18, pan) VALUES ('0001', 'C1', 'Asha', 'Rao', 'AR', 'P1')",
                "INSERT INTO account_type_master VALUES ('A1', 'A')",
                "INSERT INTO city_master VALUES ('MUM')",
                "INSERT INTO transaction_details VALUES ('0001', 'C1', 'P1', 'B1', 2026, 10)");
            foreach (int lnAngle in new[] { 2, 1 })
            {
                Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();

                DataTable ldResult = new sebimtf.Sebimtfdetails().getClientlisttable(lnAngle, 1, "", "", "", "", "", loLdcommon, "", 0, 0, 0, "", "", mdDay);

                Assert.True(ldResult != null, loLdcommon.gcErrormessage);
                // The message reports the count of rows as "Rows Affected" followed by the number.
                Assert.Equal("Rows Affected1", loLdcommon.gcErrormessage);
                // NAME joins clientname and extra_col3 with a space; FANTASYNAME comes from
                // extra_col18.
                Assert.Equal(new object[] { "C1", "Asha Rao", "AR" }, new[] { ldResult.Rows[0]["CLIENTCODE"], ldResult.Rows[0]["NAME"], ldResult.Rows[0]["FANTASYNAME"] });
            }

            // a sub head office login sees only the clients of its sub-branches, a full list or none
            foreach (int lnAngle in new[] { 2, 1 })
            {
                // Sub-branch lists: one holding BR1, one without it, and an empty one; only the
                // first may see C1.
                foreach (string[] laSubbranchho in new[] { new[] { "BR9", "BR1" }, new[] { "BR9" }, new string[0] })
                {
                    Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
                    loLdcommon.gcTransactionbmindicator = "0";
                    loLdcommon.gcHomebranch = "0000000";
                    loLdcommon.gcBranchid = "0000001";
                    loLdcommon.gnSubho = 1;
                    loLdcommon.gaSubbranchho = laSubbranchho;

                    Assert.True(new sebimtf.Sebimtfdetails().getClientlisttable(lnAngle, 1, "", "", "", "", "", loLdcommon, "", 0, 0, 0, "", "", mdDay) != null, loLdcommon.gcErrormessage);
                    Assert.Equal("Rows Affected" + (laSubbranchho.Length == 2 ? 1 : 0), loLdcommon.gcErrormessage);
                }
            }
        }

        [Fact]
        public void SebimtfLedgerfundedposition_reaches_the_server_with_statements_that_are_no_sql()
        {
            foreach (int lnAngle in new[] { 1, 2 })
            {
                Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
                // Under both angles the method returns null and passes on the server's SQL syntax
                // message with an "Exception : " prefix.
                Assert.Null(new sebimtf.Sebimtfdetails().SebimtfLedgerfundedposition(loLdcommon, mdDay.AddDays(-30), mdDay, lnAngle));
                Assert.StartsWith("Exception : You have an error in your SQL syntax", loLdcommon.gcErrormessage);
            }
        }

        [Fact]
        public void Realized_profit_and_loss_jobs_stop_at_their_first_hidden_string()
        {
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            // The resource exception escapes the method, yet gcConn is null afterwards, so the
            // connection is released on this path too.
            Assert.Throws<System.Resources.MissingManifestResourceException>(() => new sebimtf.Sebimtfdetails().SebimtfRealizedprofitloss(loLdcommon, 7, "EQ", mdDay, mdDay.AddDays(-1), 1, false, 0));
            Assert.Null(loLdcommon.gcConn);

            StandIn.Exec("DELETE FROM setupparameters", "INSERT INTO setupparameters VALUES ('0001', 5, 'MTF', 'Y')");
            loLdcommon = StandIn.Session();
            string lcOutput;
            // With setup parameters present, jvforRealizedprofitloss gets past that check before
            // throwing, as the message set below shows.
            Assert.Throws<System.Resources.MissingManifestResourceException>(() => new sebimtf.Sebimtfdetails().jvforRealizedprofitloss(loLdcommon, "none.xml", "", 1, mdDay, "JV", "T1", "NSE", "n1", "n2", "n3", "n4", "DEBIT01", 7, out lcOutput, "", new Ldmasters.ldclasslibrary(), 0));
            // the setup parameters were read
            Assert.Equal("HC", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
