using System;
using System.Data;

namespace LdAddon
{
    /// <summary>
    /// Add-on lookups. Each reports success with a message starting "OK" in gcErrormessage, or
    /// the error, and leaves gcConn open.
    /// </summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// Angle 17 gives the latest transaction date of the firm as column POSTINGDATE, or no row
        /// when the firm has none.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcCashstring, string tcFostring, string tcBackend, Ldcommon.ldclasslibrary loLdcommon)
        {
            try
            {
                if (tnAngleselection != 17)
                {
                    loLdcommon.gcErrormessage = "Angle selection " + tnAngleselection.ToString() + " is not available";
                    return null;
                }
                DataTable loTable = loLdcommon.Select("SELECT MAX(transactiondate) AS POSTINGDATE FROM transactionmaster " +
                    "WHERE firmnumber = :firmnumber HAVING MAX(transactiondate) IS NOT NULL", loLdcommon.gcFirmnumber);
                loLdcommon.gcErrormessage = "OK " + tcBackend;
                return loTable;
            }
            catch (Exception loError)
            {
                loLdcommon.gcErrormessage = "Error in getClientlisttable : " + loError.Message;
                return null;
            }
        }

        /// <summary>
        /// The firm's parameter row for one exchange, with po_closeth and pb_broker1 among its
        /// columns.
        /// </summary>
        public DataTable getExchangeparameter(int tnQuerytype, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcStatus, string tcParameter, string tcExchangecode, string tcBooktypecode, Ldcommon.ldclasslibrary loLdcommon)
        {
            try
            {
                DataTable loTable = loLdcommon.Select("SELECT * FROM exchangeparameter WHERE firmnumber = :firmnumber AND exchangecode = :exchangecode",
                    loLdcommon.gcFirmnumber, tcExchangecode?.Trim());
                loLdcommon.gcErrormessage = "OK";
                return loTable;
            }
            catch (Exception loError)
            {
                loLdcommon.gcErrormessage = "Error in getExchangeparameter : " + loError.Message;
                return null;
            }
        }
    }
}
