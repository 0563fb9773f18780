namespace Zenlavo.Tests {
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using InternalHooks;
    using InternalHooks.Data;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SqlServer;
    using Xunit;
    using Zenlavo.Core;
    using Zenlavo.Crypto;
    using Zenlavo.Database;
    using Zenlavo.Utility;

    public class PhoneHomeTests {
        /// <summary>
        /// Starts one stub server on a free port, loaded with both scripts, and points DbLogon at
        /// it. Every test shares this one database.
        /// </summary>
        static PhoneHomeTests() {
            Server server = new Server(0, "Schema.sql", "Sample.sql");
            server.Start();
            DbLogon.ConnectionString = "Server=127.0.0.1," + server.Port + ";User Id=sa;Password=any";
        }

        [Fact]
        public void ListsEveryReportByName() {
            Assert.Equal(new[] { "Broken", "Invoices", "Old", "Stores" }, Report.List().Select(r => r.Name));
        }

        [Fact]
        public void GetsOnlyTheActiveReportsTheCustomerStillOwesWithTheirSqlEncrypted() {
            List<Report> reports = Report.Get(7);
            Assert.Equal(new[] { 1, 2 }, reports.Select(r => r.SeqNum).OrderBy(n => n));
            // The serialized reports must not carry the plain SELECT text.
            Assert.DoesNotContain("SELECT", JsonConvert.SerializeObject(reports));
            Assert.Equal("SELECT [Store], [Address1], [City] FROM [dbo].[Store]", reports.Single(r => r.SeqNum == 1).SqlDecrypted);
        }

        [Fact]
        public void RunsAReportThatCrossedJsonIntoCsvAndSavesIt() {
            // Sends the report and its data through JSON first, so Run and Save work on
            // deserialized objects.
            Report report = JsonConvert.DeserializeObject<Report>(JsonConvert.SerializeObject(Report.Get(11).Single(r => r.SeqNum == 1)));
            ReportData data = JsonConvert.DeserializeObject<ReportData>(JsonConvert.SerializeObject(report.Run()));
            Assert.True(data.Save());
            using (SqlCommand cmd = DbLogon.SqlCommand) {
                cmd.CommandText = "SELECT [Data] FROM [dbo].[Internal_ReportResults] WHERE [Customer]=11 AND [Report]=1";
                // The address holding a comma is quoted, and lines end with CRLF.
                Assert.Equal("Store,Address1,City\r\n1,\"12 Main St, Suite 4\",Springfield\r\n2,9 Oak Ave,Shelbyville\r\n", cmd.ExecuteScalar());
            }
            // Once saved, the report no longer comes back from Get for that customer.
            Assert.DoesNotContain(Report.Get(11), r => r.SeqNum == 1);
        }

        [Fact]
        public void AReportWhoseSqlFailsComesBackAsAnErrorAndIsNotSaved() {
            ReportData data = Report.Get(12).Single(r => r.SeqNum == 2).Run();
            Assert.True(data.IsError);
            Assert.False(data.Save());
            // A failed report is not saved, so it is still returned.
            Assert.Contains(Report.Get(12), r => r.SeqNum == 2);
        }

        [Fact]
        public void ListsTheStoresWithTheirInvoiceCountsBetweenTwoDates() {
            List<PhoneHomeStoreInfo> stores = JsonConvert.DeserializeObject<List<PhoneHomeStoreInfo>>(JsonConvert.SerializeObject(PhoneHomeStoreInfo.Get("2026-01-01", "2026-01-31")));
            Assert.Equal(new[] { "1 12 Main St, Suite 4 2", "2 9 Oak Ave 1" }, stores.Select(s => s.Store + " " + s.Address1 + " " + s.InvoiceCount));
        }

        [Fact]
        public void BuildsAHookResponseWithIsResultAsOneOrZero() {
            CSharpResponse response = new CSharpResponse();
            response.Result.Add(new CSharpResult { UID = "a", IsResult = 1 });
            response.Result.Add(new CSharpResult { UID = "b" });
            // An IsResult left unset serializes as 0.
            Assert.Equal(new[] { 1, 0 }, JObject.Parse(JsonConvert.SerializeObject(response))["Result"].Select(r => (int)r["IsResult"]));
        }

        [Fact]
        public void Rc4MatchesTheKnownVectorAndRoundTrips() {
            // Base64 of the known RC4 output for this text and key; the empty string round-trips
            // to empty.
            Assert.Equal("u/MW6NlArwrT", Rc4.Encrypt("Plaintext", "Key"));
            Assert.Equal("", Rc4.Decrypt(Rc4.Encrypt("", "Key"), "Key"));
        }

        [Fact]
        public void CsvExportQuotesAndOrdersColumnsAsFirstSeen() {
            CsvExport csv = new CsvExport(";", true);
            csv.AddRow();
            csv["A"] = "x\"y\n";
            csv["B"] = null;
            csv.AddRow();
            csv["C"] = 1.5;
            // Column C first appears in row two, so row one ends with an empty C, row two starts
            // with empty A and B, and B's null exports as empty.
            Assert.Equal("sep=;\r\nA;B;C\r\n\"x\"\"y\n\";;\r\n;;1.5\r\n", csv.Export(true));
        }
    }
}
