using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// The login's connection, data adapter and settings, handed to every job, with the common
    /// functions the jobs call.
    /// </summary>
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage = string.Empty;
        public string gcFirmnumber = string.Empty;
        public string gcFinancialyear = string.Empty;
        public string gcUserid = string.Empty;
        public string gcLoginipaddress = string.Empty;
        public string gcBranchid = string.Empty;
        public string gcBranchcode = string.Empty;
        public string gcOracledmpdir = string.Empty;
        public string[] gaSubbranchho = new string[0];
        public string[] gaSubbranchcode = new string[0];
        public int gnSubho;
        public int gnIndividuallogin;
        public int gnAccessControl;
        public int gnFinancialyear;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnCurDealerfilter;
        public int gnCrossdealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;

        /// <summary>
        /// Appends one entry to the error log file in the temp folder. The callers have already
        /// closed the connection, so nothing is written to the database.
        /// </summary>
        public void WriteToErrorLog(string tcSource, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUser, string tcSql)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "tranpluspos_errorlog.txt"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + tcSource + " | firm " + tcFirmnumber + " | " + tcUser + Environment.NewLine +
                tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + tcSql + Environment.NewLine + Environment.NewLine);
        }

        /// <summary>
        /// Converts a quantity by the factor that unitconversion holds for the two codes and the
        /// conversion type. A factor marked per rate also divides by tnRate. Without a factor the
        /// quantity comes back unchanged.
        /// </summary>
        public double Qtytounitconversion(double tnQuantity, string tcFromunit, string tcTounit, double tnRate, string tcConversiontype)
        {
            DataTable loFactor = Select("SELECT multiplier, divisor, perrate FROM unitconversion WHERE firmnumber = :firmnumber " +
                "AND fromunit = :fromunit AND tounit = :tounit AND conversiontype = :conversiontype",
                gcFirmnumber, tcFromunit, tcTounit, tcConversiontype?.Trim());
            if (loFactor.Rows.Count == 0)
            {
                return tnQuantity;
            }
            double lnQuantity = tnQuantity * Convert.ToDouble(loFactor.Rows[0]["multiplier"]) / Convert.ToDouble(loFactor.Rows[0]["divisor"]);
            return Convert.ToInt32(loFactor.Rows[0]["perrate"]) == 1 ? lnQuantity / tnRate : lnQuantity;
        }

        /// <summary>
        /// The exchange code of a stock, or an empty string for an unknown stock.
        /// </summary>
        public string getStockexchangecode(string tcStockcode)
        {
            DataTable loStock = Select("SELECT exchangecode FROM stockmaster WHERE firmnumber = :firmnumber AND stockcode = :stockcode",
                gcFirmnumber, tcStockcode?.Trim());
            return loStock.Rows.Count == 0 ? string.Empty : Convert.ToString(loStock.Rows[0]["exchangecode"]);
        }

        /// <summary>
        /// Runs a query on gcConn, binding the values in order to its placeholders.
        /// </summary>
        internal DataTable Select(string tcSql, params string[] taValues)
        {
            DataTable loTable = new DataTable();
            using (OracleDataAdapter loAdapter = new OracleDataAdapter(tcSql, gcConn))
            {
                for (int lnI = 0; lnI < taValues.Length; lnI++)
                {
                    loAdapter.SelectCommand.Parameters.Add("p" + lnI, OracleDbType.Char).Value = taValues[lnI];
                }
                loAdapter.Fill(loTable);
            }
            return loTable;
        }
    }
}
