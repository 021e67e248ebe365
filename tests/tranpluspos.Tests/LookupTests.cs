/*
 * Tests lookups in the LdAddon, Ldmasters and Ldcommon libraries against rows inserted under a
 * throwaway firm number. Each test inserts master rows, some of them for other keys or firms, and
 * checks that only the matching rows come back. On success, the shared login's message is expected
 * to start with OK.
 */
using System;
using System.Data;
using Xunit;

namespace tranpluspos.Tests
{
    /// <summary>
    /// The lookups that Strikemodification, Ps03, Ps04 and updatelottransaction call, each for a
    /// firm of its own.
    /// </summary>
    public class LookupTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own login. The random
        /// ten-character firm number keeps its rows apart from other tests' rows.
        /// </summary>
        private readonly Ldcommon.ldclasslibrary moLdcommon = Database.Login();

        public LookupTests()
        {
            moLdcommon.gcFirmnumber = Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        [Fact]
        public void Angle_17_gives_the_firms_latest_transaction_date_as_postingdate()
        {
            LdAddon.ldclasslibrary loLdAddon = new LdAddon.ldclasslibrary();
            // Before this firm has any transactions, the query succeeds and returns no rows.
            DataTable loNone = loLdAddon.getClientlisttable(17, 1, "", "", "POSTINGDATE", "", "GET MAX TRANSACTION DATE AS POSTINGDATE", moLdcommon);
            Assert.StartsWith("OK", moLdcommon.gcErrormessage);
            Assert.Empty(loNone.Rows);

            // The other firm's date is later than both of this firm's dates. Getting this firm's
            // later date back shows the maximum is taken within the firm only.
            Database.Query("INSERT INTO transactionmaster VALUES (:p0, :p1), (:p0, :p2), (:p3, :p4)", moLdcommon.gcFirmnumber, "2026-03-02", "2026-03-05", "otherfirm", "2026-04-01");
            DataTable loDate = loLdAddon.getClientlisttable(17, 1, "", "", "POSTINGDATE", "", "GET MAX TRANSACTION DATE AS POSTINGDATE", moLdcommon);

            Assert.StartsWith("OK", moLdcommon.gcErrormessage);
            Assert.Equal(new DateTime(2026, 3, 5), Assert.Single(loDate.Select())["POSTINGDATE"]);
            // Unlike Updatecommoditydeliverymarking, this lookup leaves the connection open.
            Assert.Equal(ConnectionState.Open, moLdcommon.gcConn.State);
            // Kind 2 returns null and a message that does not start with OK.
            Assert.Null(loLdAddon.getClientlisttable(2, 1, "", "", "POSTINGDATE", "", "", moLdcommon));
            Assert.DoesNotMatch("^OK", moLdcommon.gcErrormessage);
        }

        [Fact]
        public void Exchange_parameter_and_custodian_master_give_the_firms_rows()
        {
            Database.Query("INSERT INTO exchangeparameter VALUES (:p0, :p1, :p2, :p3), (:p0, :p4, :p5, :p6)", moLdcommon.gcFirmnumber, "BSE", 1, "B100", "NSE", 0, "N100");
            Database.Query("INSERT INTO custodianmaster VALUES (:p0, :p1, :p2, :p3), (:p0, :p4, :p2, :p5)", moLdcommon.gcFirmnumber, "C", "BSE", "INE001", "D", "INE002");

            // Of the BSE and NSE rows, only the BSE one matches.
            DataRow loParameter = Assert.Single(new LdAddon.ldclasslibrary().getExchangeparameter(1, 1, "", "", "A", "", "BSE", "", moLdcommon).Select());
            Assert.StartsWith("OK", moLdcommon.gcErrormessage);
            Assert.Equal((1, "B100"), (Convert.ToInt32(loParameter["po_closeth"]), loParameter["pb_broker1"]));
            // Of the C and D rows, only C matches.
            DataRow loCustodian = Assert.Single(new Ldmasters.ldclasslibrary().getCustodianmaster(1, 1, "C", "", "", moLdcommon).Select());
            Assert.StartsWith("OK", moLdcommon.gcErrormessage);
            Assert.Equal(("BSE", "INE001"), (loCustodian["cst_code"], loCustodian["cp_xvalue"]));
        }

        [Fact]
        public void Stock_exchange_code_and_unit_conversion_follow_the_masters()
        {
            Database.Query("INSERT INTO stockmaster VALUES (:p0, :p1, :p2)", moLdcommon.gcFirmnumber, "RELIANCE", "NSE");
            Database.Query("INSERT INTO unitconversion VALUES (:p0, :p1, :p2, :p3, :p4, :p5, :p6), (:p0, :p1, :p2, :p7, :p4, :p8, :p5)",
                moLdcommon.gcFirmnumber, "KG", "GM", "E", 1000, 1, 0, "X", 2);

            // The trailing space in the stock code is ignored, and an unknown code gives an empty
            // string.
            Assert.Equal("NSE", moLdcommon.getStockexchangecode("RELIANCE "));
            Assert.Equal("", moLdcommon.getStockexchangecode("UNKNOWN"));
            // Quantity 3 with type E (trailing space ignored) comes out as 3 times the factor
            // 1000. The X row for the same units gives 30.
            Assert.Equal(3000, moLdcommon.Qtytounitconversion(3, "KG", "GM", 50, "E "));
            Assert.Equal(30, moLdcommon.Qtytounitconversion(3, "KG", "GM", 50, "X"));
            // With no KG to LB row, the quantity 3 comes back unchanged.
            Assert.Equal(3, moLdcommon.Qtytounitconversion(3, "KG", "LB", 50, "E"));
        }
    }
}
