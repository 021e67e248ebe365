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
    }
}
