using System;
using Xunit;

namespace tranpluspos.Tests
{
    public class ConnectionCheckTests
    {
        /// <summary>
        /// The jobs that check the connection before their first hidden string return null with
        /// their own message when it is closed.
        /// </summary>
        [Fact]
        public void A_closed_connection_returns_null_with_the_methods_own_message()
        {
            tranposplus loTranposplus = new tranposplus();
            var laJobs = new (string, Func<Ldcommon.ldclasslibrary, object>)[]
            {
                ("Database connection not open, Contact Service Provider", loLdcommon => loTranposplus.focashsettle(1, "", "", DateTime.Today, "", "BSE", "NR", 1, "", loLdcommon, 0, "BSE", 0, "NR")),
                ("Database connection is not open.", loLdcommon => loTranposplus.updatelottransaction(1, loLdcommon, DateTime.Today, DateTime.Today)),
                ("ODBC CONNECTION IS NOT OPEN", loLdcommon => loTranposplus.Strikemodification(loLdcommon, DateTime.Today, "position.xml", "strike.xml", new LdAddon.ldclasslibrary(), 0, 0, 0)),
                ("Couldn't open the Connection.", loLdcommon => loTranposplus.Ps03Filegeneration(1, DateTime.Today, "", "BSE", "NR", 1, "", loLdcommon, 0)),
                ("Unable to connect your oracle server / please check your service is started",
                    loLdcommon => loTranposplus.Ps04Filegeneration(0, DateTime.Today, new LdAddon.ldclasslibrary(), "BSE", "NR", 1, "ps03.txt", "ps04.txt", "", loLdcommon, new Ldmasters.ldclasslibrary())),
            };
            foreach ((string lcMessage, Func<Ldcommon.ldclasslibrary, object> loJob) in laJobs)
            {
                Ldcommon.ldclasslibrary loLdcommon = Database.Login(false);

                Assert.Null(loJob(loLdcommon));
                Assert.Equal(lcMessage, loLdcommon.gcErrormessage);
            }
        }

        /// <summary>
        /// A job releases the caller's adapter and connection; the caller's next call brings a new
        /// connection only. Its early return must still come back with its own message.
        /// </summary>
        [Fact]
        public void A_call_after_the_adapter_was_released_returns_its_own_message()
        {
            tranposplus loTranposplus = new tranposplus();
            var laJobs = new (bool, string, Func<Ldcommon.ldclasslibrary, object>)[]
            {
                (false, "Database connection not open, Contact Service Provider", loLdcommon => loTranposplus.focashsettle(1, "", "", DateTime.Today, "", "BSE", "NR", 1, "", loLdcommon, 0, "BSE", 0, "NR")),
                (false, "Unable to connect your oracle server / please check your service is started",
                    loLdcommon => loTranposplus.Ps04Filegeneration(0, DateTime.Today, new LdAddon.ldclasslibrary(), "BSE", "NR", 1, "ps03.txt", "ps04.txt", "", loLdcommon, new Ldmasters.ldclasslibrary())),
                (true, "Xml file//nonexistent/rows.xml/does not exist", loLdcommon => loTranposplus.Updatecommoditydeliverymarking(loLdcommon, "/nonexistent/rows.xml", 0, "S") ? "" : null),
            };
            foreach ((bool llOpen, string lcMessage, Func<Ldcommon.ldclasslibrary, object> loJob) in laJobs)
            {
                Ldcommon.ldclasslibrary loLdcommon = Database.Login(llOpen);
                loJob(loLdcommon);
                Assert.Null(loLdcommon.moDataadapter);
                loLdcommon.gcConn = Database.Login(llOpen).gcConn;

                Assert.Null(loJob(loLdcommon));
                Assert.Equal(lcMessage, loLdcommon.gcErrormessage);
            }
        }

        /// <summary>
        /// savelottransaction checks the connection before it begins its transaction; its own
        /// message comes from the hidden string table, where the call stops.
        /// </summary>
        [Fact]
        public void savelottransaction_reaches_its_connection_check_on_a_closed_connection()
        {
            Ldcommon.ldclasslibrary loLdcommon = Database.Login(false);
            loLdcommon.moDataadapter = null;

            Assert.Throws<TypeInitializationException>(() => new tranposplus().savelottransaction(1, loLdcommon, "lots.xml"));
        }
    }
}
