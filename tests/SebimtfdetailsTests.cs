using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace sebimtftransfer.Tests
{
    [Collection("Oracle")]
    public class SebimtfdetailsTests
    {
        private static readonly DateTime mdDay = new DateTime(2026, 12, 14);

        private static string Tempfolder()
        {
            string lcFolder = Path.Combine(Path.GetTempPath(), "sebimtf" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcFolder);
            return lcFolder;
        }

        [Fact]
        public void SebimtfSquareoffsave_writes_the_files_uploads_the_transfer_and_commits()
        {
            StandIn.Exec("DELETE FROM exchangeoperation", "DELETE FROM mtfsebidetails",
                "INSERT INTO exchangeoperation VALUES ('0001', '1', 'NSEX')");
            string lcFile = StandIn.Xmlfile("NetQtyBuyorSell:System.Double,ISIN,ClientUCC,SecurityDescription,ProClicode",
                new object[] { -50, "INE001A01036", " C001 ", "ABC LTD", "CLI" },
                new object[] { 0, "INE002A01018", "C002", "XYZ LTD", "CLI" },
                new object[] { 25, "INE002A01018", "C003", "XYZ LTD", "PRO" });
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            string lcRelease;
            using (Uploadserver loServer = new Uploadserver())
            {
                bool llResult = new sebimtf.Sebimtfdetails().SebimtfSquareoffsave(loLdcommon, lcFile, "NSE", "JO", Tempfolder(), "1", "N", "F", mdDay, 7, 7, out lcRelease);

                Assert.True(llResult, loLdcommon.gcErrormessage);
                Assert.Equal("OK", loLdcommon.gcErrormessage);
                Assert.Equal(new[] { "INE001A01036| C001 |ABC LTD|CLI|-50", "INE002A01018|C003|XYZ LTD|PRO|25" }, File.ReadAllLines(lcRelease));
                string[] laTransfer = Encoding.UTF8.GetString(loServer.Received.Single().Value).TrimEnd().Split(Environment.NewLine);
                Assert.Equal(3, laTransfer.Length);
                Assert.StartsWith(" |NSE|JO|7|C001|NSEX|D|S|D|S|", laTransfer[0]);
                Assert.Equal("50", laTransfer[0].Split('|')[17]);
                Assert.StartsWith(" |NSE|JO|7|C003|NSEX|C|S|C|S|", laTransfer[1]);
                Assert.Equal("25", laTransfer[1].Split('|')[17]);
                Assert.Equal("1000000000", laTransfer[2]);
                DataRow ldRow = StandIn.Query("SELECT * FROM mtfsebidetails").Rows.Cast<DataRow>().Single();
                Assert.Equal(loServer.Received.Single().Key, "/up/" + ldRow["FILENAME"]);
            }
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void CopyFiletoServer_uploads_the_file_and_records_it()
        {
            StandIn.Exec("DELETE FROM mtfsebidetails");
            string lcFile = Path.Combine(Tempfolder(), "stock.txt");
            File.WriteAllText(lcFile, "1|NSE|JO\n");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            loLdcommon.gcOracledmpdir = "SEBIDIR";
            using (Uploadserver loServer = new Uploadserver())
            {
                Assert.True(new sebimtf.Sebimtfdetails().CopyFiletoServer(lcFile, loLdcommon, "NSE", "N", "JO", 7), loLdcommon.gcErrormessage);
                Assert.Equal("OK", loLdcommon.gcErrormessage);
                Assert.Equal(File.ReadAllBytes(lcFile), loServer.Received.Single().Value);
                DataRow ldRow = StandIn.Query("SELECT * FROM mtfsebidetails").Rows.Cast<DataRow>().Single();
                Assert.Equal(new object[] { "0001", "2026", "NSE", "N", "JO", 7m, loServer.Received.Single().Key.Substring(4), "SEBIDIR" }, ldRow.ItemArray);
            }
            loLdcommon.gcConn.Dispose();
        }

        [Fact]
        public void CopyFiletoServer_without_an_upload_address_records_nothing()
        {
            StandIn.Exec("DELETE FROM mtfsebidetails");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            Assert.False(new sebimtf.Sebimtfdetails().CopyFiletoServer(Path.GetTempFileName(), loLdcommon, "NSE", "N", "JO", 7));
            Assert.Equal("Upload address is not set (SEBIMTF_UPLOADURL).", loLdcommon.gcErrormessage);
            Assert.Equal(0, StandIn.Query("SELECT * FROM mtfsebidetails").Rows.Count);
            loLdcommon.gcConn.Dispose();
        }

        private static DataTable Squareoffjv(Ldcommon.ldclasslibrary loLdcommon, string tcFile, out string tcOutputfile)
        {
            return new sebimtf.Sebimtfdetails().SebimtfSquareoffjv(loLdcommon, tcFile, Tempfolder(), 1, mdDay, "JV", "T1", "NSE", "n1", "n2", "n3", "n4", "DEBIT01", 7, out tcOutputfile, "", new Ldmasters.ldclasslibrary(), 0);
        }

        [Fact]
        public void SebimtfSquareoffjv_writes_two_balancing_vouchers_for_a_squared_off_debit()
        {
            StandIn.Exec("DELETE FROM setupparameters", "DELETE FROM seriesmaster", "DELETE FROM imtf_documentnumber",
                "INSERT INTO setupparameters VALUES ('0001', 5, 'MTF', 'Y')",
                "INSERT INTO seriesmaster VALUES ('0001', 'JV', 'ETR', 'F', 12, DATE '2026-12-01')",
                "INSERT INTO imtf_documentnumber VALUES ('0001', '2026', 'JV', 'T1', 42, 99)");
            string lcFile = StandIn.Xmlfile("amount:System.Double,amtsoff:System.Double,ledgerbalance:System.Double,AccountCode,accountingcode",
                new object[] { 0, 3000, -2000.5, "AC1", "ACG1" },
                // a credit: skipped
                new object[] { 5, 3000, -2000.5, "AC2", "ACG2" });
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            string lcOutput;

            DataTable ldResult = Squareoffjv(loLdcommon, lcFile, out lcOutput);

            Assert.True(ldResult != null, loLdcommon.gcErrormessage);
            Assert.Equal("They are 4", loLdcommon.gcErrormessage);
            Assert.Equal(new[] { "D DEBIT01 7", "C ACG1 7", "C DEBIT01 0", "D ACG1 0" },
                ldResult.Rows.Cast<DataRow>().Select(r => r["TXNDC"] + " " + r["ACCOUNTINGCODE"] + " " + r["PRODUCTCODE"]));
            Assert.All(ldResult.Rows.Cast<DataRow>(), r => Assert.Equal(2000.5m, r["AMOUNT"]));
            Assert.All(ldResult.Rows.Cast<DataRow>(), r => Assert.Equal("JV   0000042", r["JV_DOCUMENTNO"]));
            string[] laRecords = File.ReadAllText(lcOutput).Split("\n" + Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(4, laRecords.Length);
            Assert.Equal("JV   0000042|14/Dec/2026|NSE|AC1|DEBIT01|2000.5|D|n1|n2|n3|n4|CRP|7", laRecords[0]);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void SebimtfSquareoffjv_without_setup_parameters_returns_their_message()
        {
            StandIn.Exec("DELETE FROM setupparameters");
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            string lcOutput;
            Assert.Null(Squareoffjv(loLdcommon, "none.xml", out lcOutput));
            Assert.Equal("No setup parameters found for module 5", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void SebimtfSquareoffposition_stops_at_its_first_hidden_string()
        {
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            Assert.Null(new sebimtf.Sebimtfdetails().SebimtfSquareoffposition(loLdcommon, mdDay, mdDay, 1, 1, 1, 0, "", 0));
            Assert.StartsWith("SQL Error : ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    
        [Fact]
        public void Sebimtfposition_reaches_the_server_with_a_statement_that_is_no_sql()
        {
            Ldcommon.ldclasslibrary loLdcommon = StandIn.Session();
            Assert.Null(new sebimtf.Sebimtfdetails().Sebimtfposition(loLdcommon, 7, "CM", mdDay, "NSE", "N", 1, "NSE", "N", 1, 0, mdDay, 0, "T", 1, "T", 1, "1", 0, 0, 0));
            Assert.StartsWith("Error : You have an error in your SQL syntax", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
