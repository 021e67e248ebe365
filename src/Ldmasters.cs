using System;
using System.Data;

namespace Ldmasters
{
    /// <summary>
    /// Master-table lookups, reporting success with a message starting "OK" in gcErrormessage.
    /// </summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// The firm's custodian codes of one code type: cst_code, the exchange, with cp_xvalue,
        /// the value it maps to.
        /// </summary>
        public DataTable getCustodianmaster(int tnQuerytype, int tnDatasessionid, string tcCodetype, string tcStartcode, string tcEndcode, Ldcommon.ldclasslibrary loLdcommon)
        {
            try
            {
                DataTable loTable = loLdcommon.Select("SELECT cst_code, cp_xvalue FROM custodianmaster WHERE firmnumber = :firmnumber AND cp_type = :cp_type",
                    loLdcommon.gcFirmnumber, tcCodetype);
                loLdcommon.gcErrormessage = "OK";
                return loTable;
            }
            catch (Exception loError)
            {
                loLdcommon.gcErrormessage = "Error in getCustodianmaster : " + loError.Message;
                return null;
            }
        }
    }
}
