using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace tranpluspos.Tests
{
    /// <summary>
    /// Opens the database that db/start.sh makes, the way the program hands it to the jobs.
    /// </summary>
    internal static class Database
    {
        internal static readonly string gcConnection = Environment.GetEnvironmentVariable("TRANPLUSPOS_DB")
            ?? "Host=localhost;Database=tranpluspos;Username=tranpluspos;Password=tranpluspos";

        internal static Ldcommon.ldclasslibrary Login(bool tlOpen = true)
        {
            Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary()
            {
                gcConn = new OracleConnection(gcConnection),
                gcFirmnumber = "firm01",
                gcFinancialyear = "2026-2027",
                gcBranchid = "1001",
                gcUserid = "tester",
                gcLoginipaddress = "localhost"
            };
            if (tlOpen)
            {
                loLdcommon.gcConn.Open();
            }
            loLdcommon.moDataadapter = new OracleDataAdapter("", loLdcommon.gcConn);
            return loLdcommon;
        }

        /// <summary>
        /// Runs SQL on a connection of its own, with the values bound in order to :p0, :p1 and so on.
        /// </summary>
        internal static DataTable Query(string tcSql, params object[] taValues)
        {
            using (OracleConnection loConnection = new OracleConnection(gcConnection))
            using (OracleDataAdapter loAdapter = new OracleDataAdapter(tcSql, loConnection))
            {
                loAdapter.SelectCommand.BindByName = true;
                for (int lnI = 0; lnI < taValues.Length; lnI++)
                {
                    loAdapter.SelectCommand.Parameters.Add("p" + lnI, OracleDbType.Char).Value = taValues[lnI];
                }
                DataTable loTable = new DataTable();
                loAdapter.Fill(loTable);
                return loTable;
            }
        }
    }
}
