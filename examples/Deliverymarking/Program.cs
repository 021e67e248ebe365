// Marks commodity delivery from an XML file: dotnet run --project examples/Deliverymarking -- FILE [RATE] [FILTER]
// The connection string comes from TRANPLUSPOS_DB, by default the database that db/start.sh makes.
using System;
using Oracle.ManagedDataAccess.Client;

string lcConnection = Environment.GetEnvironmentVariable("TRANPLUSPOS_DB") ?? "Host=localhost;Database=tranpluspos;Username=tranpluspos;Password=tranpluspos";
Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary()
{
    gcConn = new OracleConnection(lcConnection),
    gcFirmnumber = "firm01",
    gcUserid = "example",
    gcLoginipaddress = "localhost"
};
loLdcommon.gcConn.Open();
loLdcommon.moDataadapter = new OracleDataAdapter("", loLdcommon.gcConn);

bool llResult = new tranpluspos.tranposplus().Updatecommoditydeliverymarking(loLdcommon, args[0],
    args.Length > 1 ? Convert.ToDouble(args[1]) : 0, args.Length > 2 ? args[2] : "");
Console.WriteLine(llResult + " " + loLdcommon.gcErrormessage);
