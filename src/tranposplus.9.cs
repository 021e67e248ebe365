/*
 * Uploads a file to a server under a random name, then runs an Oracle stored procedure inside a
 * transaction, passing the firm, financial year, exchange, book type, vallan, date, uploaded name,
 * dump directory and parent broker. The shared loLdcommon object carries the open connection, the
 * firm context and gcErrormessage, which is both the upload's status channel and this method's
 * result text. On any exception the transaction is rolled back, the shared connection is closed,
 * the error is logged and false is returned.
 */
using System;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using BLL;



namespace tranpluspos
{
    public partial class tranposplus : BllDisposable
    {


        #region "COPYTRADE TO CLIENT"
        public bool CopyTradeFiletoServer(string tcSymbol, Ldcommon.ldclasslibrary loLdcommon, string tcExchangecode, string tcBooktypecode, int tnVallan, DateTime tdTransactiondate, string tcFilename, string tcParentbroker)
        {
            OracleTransaction loTrans1 = null;
            OracleCommand foraclecommand = null;
            try
            {
                // GetRandomFileName yields an 8.3-style name such as "w3fa2kqz.0ce", so the upload
                // target becomes "w3fa2kqz.0cetransactionfile"; it has no directory, so
                // Path.GetFileName at pc_Filename passes it through unchanged.
                string lcFilename = Path.GetRandomFileName() + "transactionfile";
                ftpservertransfer.WebRequestput.Serverfileupload("", tcFilename, lcFilename, loLdcommon);
                // The upload reports through gcErrormessage; only text starting with "OK"
                // continues, otherwise the method returns before any transaction exists, so there
                // is nothing to roll back.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK") { return false; }


                foraclecommand = new OracleCommand()
                {
                    CommandText = "BSE_IBT_NET_SETTLEMENT_NEW.BO_997_1_RELEASEMARGIN_TEST",
                    CommandType = CommandType.StoredProcedure,
                    Connection = loLdcommon.gcConn
                };
                // BeginTransaction needs gcConn already open; a closed connection throws here and
                // lands in the general catch with loTrans1 still null.
                loTrans1 = loLdcommon.gcConn.BeginTransaction();
                foraclecommand.Transaction = loTrans1;
                OracleParameter po_Firmnumber = new OracleParameter("po_Firmnumber", OracleDbType.Char, 10)
                {
                    Value = loLdcommon.gcFirmnumber
                };
                foraclecommand.Parameters.Add(po_Firmnumber);
                OracleParameter po_Financialyear = new OracleParameter("po_Financialyear", OracleDbType.Char, 9)
                {
                    Value = loLdcommon.gcFinancialyear
                };
                foraclecommand.Parameters.Add(po_Financialyear);
                OracleParameter pc_Exchangecode = new OracleParameter("pc_Exchangecode", OracleDbType.Char, 4)
                {
                    Value = tcExchangecode
                };
                foraclecommand.Parameters.Add(pc_Exchangecode);
                OracleParameter pc_Booktypecode = new OracleParameter("pc_Booktypecode", OracleDbType.Char, 2)
                {
                    Value = tcBooktypecode
                };
                foraclecommand.Parameters.Add(pc_Booktypecode);
                OracleParameter pn_Vallan = new OracleParameter("pn_Vallan", OracleDbType.Int32, 4)
                {
                    Value = tnVallan
                };
                foraclecommand.Parameters.Add(pn_Vallan);
                OracleParameter pd_Transactiondate = new OracleParameter("pd_Transactiondate", OracleDbType.Char)
                {
                    Value = tdTransactiondate.ToString("dd-MMM-yyyy")
                };
                foraclecommand.Parameters.Add(pd_Transactiondate);
                OracleParameter pc_Filename = new OracleParameter("pc_Filename", OracleDbType.Char)
                {
                    Value = Path.GetFileName(lcFilename)
                };
                foraclecommand.Parameters.Add(pc_Filename);
                OracleParameter pc_dumpdirectory = new OracleParameter("pc_dumpdirectory", OracleDbType.Char, 100)
                {
                    Value = loLdcommon.gcOracledmpdir
                };
                foraclecommand.Parameters.Add(pc_dumpdirectory);
                OracleParameter pc_parentbroker = new OracleParameter("pc_parentbroker", OracleDbType.Char, 10)
                {
                    Value = tcParentbroker
                };
                foraclecommand.Parameters.Add(pc_parentbroker);
                int recordsaffected = foraclecommand.ExecuteNonQuery();
                // Commit only after ExecuteNonQuery succeeds; a database failure skips it and the
                // catch rolls back instead.
                loTrans1.Commit();

                // These disposals run only on the success path; the command itself is disposed in
                // finally.
                po_Firmnumber?.Dispose();
                po_Firmnumber = null;
                po_Financialyear?.Dispose();
                po_Financialyear = null;
                pc_Exchangecode?.Dispose();
                pc_Exchangecode = null;
                pc_Booktypecode?.Dispose();
                pc_Booktypecode = null;
                pn_Vallan?.Dispose();
                pn_Vallan = null;
                pd_Transactiondate?.Dispose();
                pd_Transactiondate = null;
                pc_Filename?.Dispose();
                pc_Filename = null;
                pc_dumpdirectory?.Dispose();
                pc_dumpdirectory = null;
                pc_parentbroker?.Dispose();
                pc_parentbroker = null;

                // Callers read the outcome from gcErrormessage, so success overwrites the earlier
                // upload status.
                loLdcommon.gcErrormessage = "Rows Updated Sucessfully..";
                return true;
            }

            catch (OracleException err)
            {
                string lcError = "Error # " + (err.ErrorCode.ToString()) + " with " + err.Message;
                // Rollback happens before closing the connection; closing first would leave the
                // transaction unusable.
                if (loTrans1 != null) { loTrans1.Rollback(); }
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // Oraclegenericerror runs before WriteToErrorLog, which then logs whatever
                // gcErrormessage holds at that point.
                OracleErrortrap.oraerror.Oraclegenericerror(err.Message, loLdcommon);
                loLdcommon.WriteToErrorLog("LDUPDATETRADE", err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcError);
                return false;
            }
            catch (Exception err)
            {
                var lcLoadposition = string.Empty;
                if (Regex.IsMatch(err.StackTrace, @"\ +at\ "))
                {
                    // The position is taken only when the first match is not at index 0; for "x
                    // at A()" the match index is 1, IndexOf gives 1, plus 6 skips "   at " and
                    // yields "A()".
                    if (Regex.Match(err.StackTrace, @"\ +at\ ").Index > 0)
                    {
                        lcLoadposition = Convert.ToString(err.StackTrace.Substring((err.StackTrace.IndexOf("   at ", 0) + 6)));
                    }
                }
                // The method name comes from reflection, so the message carries the procedure name
                // without hardcoding it.
                loLdcommon.gcErrormessage = "Error in :" + err.Message + System.Environment.NewLine + "Procedure/Function :" + MethodBase.GetCurrentMethod().Name + "Position :" + lcLoadposition;
                if (loTrans1 != null) { loTrans1.Rollback(); }
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                loLdcommon.WriteToErrorLog("LDUPDATETRADE", err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, "");
                return false;
            }
            finally
            {
                // Runs on every exit, including the early upload-failure return, where the command
                // is still null.
                foraclecommand?.Dispose();
            }
        }

        #endregion
    }
}
