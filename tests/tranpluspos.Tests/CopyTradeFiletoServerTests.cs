/*
 * Runs tranposplus.CopyTradeFiletoServer against the database from Database.Login and checks three
 * cases: a good trade file is uploaded and its lines saved, a missing file fails before anything
 * is written, and a database error leaves no saved rows. Each test gets its own dump folder and
 * broker code, because xUnit builds a new instance for each test. Login must run before the call.
 * Released then reads back only this broker's rows, in line order.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using Xunit;

namespace tranpluspos.Tests
{
    public class CopyTradeFiletoServerTests
    {
        private readonly string mcDumpdir = Path.Combine(Path.GetTempPath(), "tranpluspos-dump-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Released filters on this random code, so rows from other tests or earlier runs never
        /// reach the assertions.
        /// </summary>
        private readonly string mcBroker = Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly DateTime mdDate = new DateTime(2026, 3, 5);

        private Ldcommon.ldclasslibrary Login()
        {
            // The date goes to the database as dd-MMM-yyyy text in the current culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The database server reads the upload from its dump directory, a folder on this machine.
            Directory.CreateDirectory(mcDumpdir);
            Ldcommon.ldclasslibrary loLdcommon = Database.Login();
            loLdcommon.gcOracledmpdir = mcDumpdir;
            return loLdcommon;
        }

        private DataTable Released()
        {
            return Database.Query("SELECT * FROM bse_ibt_net_settlement_new.releasemargin WHERE parentbroker = :p0 ORDER BY lineno", mcBroker);
        }

        [Fact]
        public void CopyTradeFiletoServer_uploads_the_file_and_commits_the_release()
        {
            string lcTradefile = Path.GetTempFileName();
            File.WriteAllLines(lcTradefile, new[] { "T1,100", "T2,200", "T3,300" });
            Ldcommon.ldclasslibrary loLdcommon = Login();

            Assert.True(new tranposplus().CopyTradeFiletoServer("", loLdcommon, "BSE", "NR", 12, mdDate, lcTradefile, mcBroker), loLdcommon.gcErrormessage);

            Assert.Equal("Rows Updated Sucessfully..", loLdcommon.gcErrormessage);
            // An empty server argument sends the upload to gcOracledmpdir. The remote name is read
            // from the folder and then matched against the filename column.
            string lcUploaded = Assert.Single(Directory.GetFiles(mcDumpdir));
            Assert.Equal(File.ReadAllText(lcTradefile), File.ReadAllText(lcUploaded));
            DataTable loRows = Released();
            Assert.Equal(new object[] { "T1,100", "T2,200", "T3,300" }, Array.ConvertAll(loRows.Select(), loRow => loRow["linetext"]));
            DataRow loFirst = loRows.Rows[0];
            // firm01 and 2026-2027 come from Database.Login; the rest come from the call's
            // arguments.
            Assert.Equal(new object[] { "firm01", "2026-2027", "BSE", "NR", 12, mdDate, Path.GetFileName(lcUploaded) },
                new[] { loFirst["firmnumber"], loFirst["financialyear"], loFirst["exchangecode"], loFirst["booktypecode"], loFirst["vallan"], loFirst["transactiondate"], loFirst["filename"] });
        }

        [Fact]
        public void A_missing_trade_file_fails_the_upload()
        {
            Ldcommon.ldclasslibrary loLdcommon = Login();

            Assert.False(new tranposplus().CopyTradeFiletoServer("", loLdcommon, "BSE", "NR", 12, mdDate, "/nonexistent/trades.txt", mcBroker));

            Assert.StartsWith("Upload failed : ", loLdcommon.gcErrormessage);
            Assert.Contains("/nonexistent/trades.txt", loLdcommon.gcErrormessage);
            // File.OpenRead fails before the request stream is opened, so no file reaches the
            // folder.
            Assert.Empty(Directory.GetFiles(mcDumpdir));
        }

        [Fact]
        public void A_database_error_rolls_back_and_reports_the_database_text()
        {
            string lcTradefile = Path.GetTempFileName();
            File.WriteAllText(lcTradefile, "T1,100\n");
            Ldcommon.ldclasslibrary loLdcommon = Login();
            // The book type is longer than the procedure's table takes.
            Assert.False(new tranposplus().CopyTradeFiletoServer("", loLdcommon, "BSE", "NRX", 12, mdDate, lcTradefile, mcBroker));

            // The oversized book type makes the database reject the statement. The job is expected
            // to pass on the database's text, close the connection and leave no rows.
            Assert.Contains("value too long", loLdcommon.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
            Assert.Empty(Released().Rows);
        }
    }
}
