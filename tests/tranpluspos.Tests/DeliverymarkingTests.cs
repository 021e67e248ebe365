/*
 * Tests Updatecommoditydeliverymarking of tranposplus against the database reached through
 * Database. Seed writes master, summary and lot rows keyed by a per-instance prefix, writes an XML
 * file of the rows to mark, and returns the file's path. Rows then reads back only the rows with
 * that prefix. The tests check the flags and rates written for today's rows, a lowercase S filter
 * that gives every lot one rate, the message for a missing file, and the rollback when one row
 * fails.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace tranpluspos.Tests
{
    public class DeliverymarkingTests
    {
        // Codes of this test run, so that runs and tests do not meet in the shared tables.
        private readonly string mcKey = Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// For each row n, inserts one master row, three summary rows and two lot rows, with
        /// commodity number prefix+C+n and entry number prefix+E+n. It then writes the marking rows
        /// to a temp XML file named after the prefix and returns the path; with prefix abcdef, row
        /// 2 has entry abcdefE2.
        /// </summary>
        private string Seed(int tnRows)
        {
            for (int lnI = 0; lnI < tnRows; lnI++)
            {
                string lcNo = mcKey + "C" + lnI, lcEntry = mcKey + "E" + lnI;
                Database.Query("INSERT INTO firm01.arlrcmaster VALUES (:p0, :p2, :p1, :p3)", lcNo, lcEntry, "GOLD", 0);
                // Today's summary row, an undated one and one of yesterday, which is left alone.
                Database.Query("INSERT INTO arlcommditysumm VALUES (:p1, :p0, :p2, :p3, :p3, CURRENT_DATE), (:p1, :p0, :p2, :p3, :p3, NULL), " +
                    "(:p1, :p0, :p2, :p3, :p3, CURRENT_DATE - 1)", lcNo, lcEntry, "GOLD", 0);
                Database.Query("INSERT INTO arllotysumm VALUES (:p1, :p0, :p2, :p4, :p3, :p3, LOCALTIMESTAMP), " +
                    "(:p1, :p0, :p2, :p4, :p3, :p3, LOCALTIMESTAMP - INTERVAL '1 day')", lcNo, lcEntry, "GOLD", 0, "MUM");
            }
            DataTable loXml = new DataTable("deliverymarking");
            foreach (string lcColumn in new[] { "lccommodityno", "lcentrynumber", "lcloccode", "lccommoditytype" })
            {
                loXml.Columns.Add(lcColumn, typeof(string));
            }
            loXml.Columns.Add("lncommoditydelflag", typeof(int));
            loXml.Columns.Add("crdrate", typeof(double));
            loXml.Columns.Add("locateratedelivery", typeof(double));
            for (int lnI = 0; lnI < tnRows; lnI++)
            {
                // Row 0 is marked for delivery, the others not; each has a rate of its own.
                loXml.Rows.Add(mcKey + "C" + lnI, mcKey + "E" + lnI, "MUM", "GOLD", lnI == 0 ? 1 : 0, 9.5, 1.25 + lnI);
            }
            string lcFile = Path.Combine(Path.GetTempPath(), mcKey + ".xml");
            // The schema is written too, so the rollback test's ReadXml gets the column types
            // back, with the rate still a double.
            loXml.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }

        /// <summary>
        /// Selects the given columns from the rows whose entry column starts with the prefix,
        /// sorted by the first column, so entries E0, E1 and E2 come back in row order.
        /// </summary>
        private DataTable Rows(string tcTable, string tcColumns, string tcEntrycolumn)
        {
            return Database.Query("SELECT " + tcColumns + " FROM " + tcTable + " WHERE " + tcEntrycolumn + " LIKE :p0 ORDER BY 1", mcKey + "%");
        }

        [Fact]
        public void Updatecommoditydeliverymarking_marks_master_summary_and_todays_lots_per_row()
        {
            string lcFile = Seed(3);
            Ldcommon.ldclasslibrary loLdcommon = Database.Login();

            // With filter R and a rate of 0, each of today's lots takes the rate of its own XML
            // row.
            Assert.True(new tranposplus().Updatecommoditydeliverymarking(loLdcommon, lcFile, 0, "R"), loLdcommon.gcErrormessage);

            // For three rows the message reads DONE3, and gcConn is cleared once the call ends.
            Assert.Equal("DONE3", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.Equal(new[] { 1, 0, 0 }, Array.ConvertAll(Rows("firm01.arlrcmaster", "lcentrynumber, lncommoditydelflag", "lcentrynumber").Select(), loRow => Convert.ToInt32(loRow[1])));
            // Today's and the undated summary rows get the flags; yesterday's keep theirs.
            DataTable loSumm = Rows("arlcommditysumm", "lcentrynumber, lngddate, lncommoditydelflag, lnusercommoditydelflag", "lcentrynumber");
            // Three summary rows were seeded per entry, so all nine come back, yesterday's
            // included.
            Assert.Equal(9, loSumm.Rows.Count);
            foreach (DataRow loRow in loSumm.Rows)
            {
                bool llToday = loRow["lngddate"] == DBNull.Value || Convert.ToDateTime(loRow["lngddate"]) == DateTime.Today;
                Assert.Equal(llToday && loRow["lcentrynumber"].ToString().EndsWith("E0") ? 1 : 0, Convert.ToInt32(loRow["lncommoditydelflag"]));
                Assert.Equal(llToday ? 1 : 0, Convert.ToInt32(loRow["lnusercommoditydelflag"]));
            }
            DataTable loLots = Rows("arllotysumm", "lccommonrefno, lddaterep, locationdelrate, lnlotdelflag", "lccommonrefno");
            foreach (DataRow loRow in loLots.Rows)
            {
                // The ref number is the entry number: a six-character prefix, then E, then the row
                // digits from index 7. For example, abcdefE2 gives 2.
                int lnRow = Convert.ToInt32(loRow["lccommonrefno"].ToString().Substring(7));
                // Lot timestamps carry a time of day, so only the date part is compared.
                bool llToday = Convert.ToDateTime(loRow["lddaterep"]).Date == DateTime.Today;
                // Today's lots get 1.25 plus the row number, as seeded in the XML; yesterday's
                // keep the seeded 0.
                Assert.Equal(llToday ? 1.25m + lnRow : 0m, Convert.ToDecimal(loRow["locationdelrate"]));
                Assert.Equal(llToday && lnRow == 0 ? 1 : 0, Convert.ToInt32(loRow["lnlotdelflag"]));
            }
        }

        [Fact]
        public void Filter_S_gives_every_lot_the_one_rate()
        {
            string lcFile = Seed(2);
            Ldcommon.ldclasslibrary loLdcommon = Database.Login();

            // The lowercase s still takes the single-rate path: 4.5 replaces the XML rates 1.25
            // and 2.25.
            Assert.True(new tranposplus().Updatecommoditydeliverymarking(loLdcommon, lcFile, 4.5, "s"), loLdcommon.gcErrormessage);

            // Only today's lots qualify, one per seeded row.
            DataTable loLots = Database.Query("SELECT locationdelrate FROM arllotysumm WHERE lccommonrefno LIKE :p0 AND lddaterep >= CURRENT_DATE", mcKey + "%");
            Assert.Equal(2, loLots.Rows.Count);
            Assert.All(loLots.Select(), loRow => Assert.Equal(4.5m, Convert.ToDecimal(loRow[0])));
        }

        [Fact]
        public void Missing_xml_file_returns_false_with_its_message()
        {
            Ldcommon.ldclasslibrary loLdcommon = Database.Login();

            Assert.False(new tranposplus().Updatecommoditydeliverymarking(loLdcommon, "/nonexistent/rows.xml", 0, "S"));

            // The message puts the path between slashes, so a rooted path shows a double slash.
            Assert.Equal("Xml file//nonexistent/rows.xml/does not exist", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void A_failing_row_rolls_back_the_batch_and_reports_the_line()
        {
            string lcFile = Seed(2);
            DataTable loXml = new DataTable();
            loXml.ReadXml(lcFile);
            // The second row's rate does not fit the lot table's column, so the database refuses it.
            loXml.Rows[1]["locateratedelivery"] = 1e20;
            loXml.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            Ldcommon.ldclasslibrary loLdcommon = Database.Login();

            // The call reports failure once the second row is refused.
            Assert.False(new tranposplus().Updatecommoditydeliverymarking(loLdcommon, lcFile, 0, ""));

            Assert.StartsWith("Error:", loLdcommon.gcErrormessage);
            // The message ends with the line number, two or more digits with no leading zero.
            Assert.Matches(@"/Line Number/[1-9][0-9]+$", loLdcommon.gcErrormessage);
            // Row 0's master flag would read 1 had its update been kept; a sum of 0 shows the
            // whole batch was undone.
            Assert.Equal(0, Convert.ToInt32(Rows("firm01.arlrcmaster", "SUM(lncommoditydelflag)", "lcentrynumber").Rows[0][0]));
        }
    }
}
