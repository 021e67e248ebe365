/*
 * Loads commodity delivery rows from an XML file into a DataTable and copies each column into
 * parallel arrays. It sends those arrays to Oracle as one array-bound PL/SQL block, which updates
 * three tables in a single transaction. The result goes back through the shared loLdcommon object:
 * the method returns true or false, and gcErrormessage holds either a "DONE" count or an error
 * text. The connection in gcConn must already be open on entry. After each call, the finally block
 * has disposed the connection and the shared data adapter and set both to null.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Text.RegularExpressions;
using System.Resources;

using BLL;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;

namespace tranpluspos
{
    public partial class tranposplus : BllDisposable
    {
        /// <summary>
        /// Returns true after a commit, and also when the XML has no rows; in that case no SQL runs
        /// and the message is "DONE0". If tcFiltercriteria is "S" in any case, tnRateofDelivery is
        /// used as the location rate for every row; otherwise each row's locateratedelivery column
        /// is used.
        /// </summary>
        public bool Updatecommoditydeliverymarking(Ldcommon.ldclasslibrary loLdcommon, string tcXmlFilename, double tnRateofDelivery, string tcFiltercriteria)
        {
            string lcSqlcommand = string.Empty;
            OracleTransaction loTranslocal = null;
            // This is created before the try block, so an exception here is neither caught nor
            // logged, and the finally block does not run.
            OracleCommand loSqlcmd = loLdcommon.gcConn.CreateCommand();

            try
            {
                // No transaction has started yet, so returning here needs no rollback; the finally
                // block still disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = EmbeddedResources.StringTable.GetString(210141);
                    return false;
                }

                // Only a 32-bit process running on a 64-bit OS is rejected; on a 32-bit OS this
                // check is skipped.
                if (System.Environment.Is64BitOperatingSystem == true)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = EmbeddedResources.StringTable.GetString(153);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return false;
                    }
                }
                if (string.IsNullOrEmpty(tcXmlFilename) == true)
                {
                    loLdcommon.gcErrormessage = "Xml input is empty";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return false;
                }
                // The file name is trimmed only in the message; the existence check uses the name
                // exactly as passed.
                if (File.Exists(tcXmlFilename) == false)
                {
                    loLdcommon.gcErrormessage = "Xml file/" + tcXmlFilename.Trim() + "/does not exist";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return false;
                }
                System.Data.DataTable loReaderfromxml = new System.Data.DataTable();
                // Every column name read in the loop below must exist in this table, or the row
                // indexer throws and the catch reports the failure.
                var lnResult = loReaderfromxml.ReadXml(tcXmlFilename);

                // Each array has one slot per XML row, and index i in every array describes the
                // same row.
                string[] laCommodityno = new string[loReaderfromxml.Rows.Count];
                string[] laEntrynumber = new string[loReaderfromxml.Rows.Count];
                string[] laLoccode = new string[loReaderfromxml.Rows.Count];
                string[] laCommoditytype = new string[loReaderfromxml.Rows.Count];
                int[] laCommoditydelflag = new int[loReaderfromxml.Rows.Count];
                double[] laCrdrate = new double[loReaderfromxml.Rows.Count];
                int[] laCommodityuserdelflag = new int[loReaderfromxml.Rows.Count];
                double[] laLocDelrate = new double[loReaderfromxml.Rows.Count];


                for (int result = 0; result <= loReaderfromxml.Rows.Count - 1; result++)
                {
                    laCommodityno[result] = Convert.ToString(loReaderfromxml.Rows[result]["lccommodityno"]);
                    laEntrynumber[result] = Convert.ToString(loReaderfromxml.Rows[result]["lcentrynumber"]);
                    laLoccode[result] = Convert.ToString(loReaderfromxml.Rows[result]["lcloccode"]);
                    laCommoditytype[result] = Convert.ToString(loReaderfromxml.Rows[result]["lccommoditytype"]);
                    laCommoditydelflag[result] = Convert.ToInt32(loReaderfromxml.Rows[result]["lncommoditydelflag"]);
                    laCrdrate[result] = Convert.ToDouble(loReaderfromxml.Rows[result]["crdrate"]);
                    // Every row sets the user delete flag to 1, regardless of the XML content.
                    laCommodityuserdelflag[result] = 1;
                    // For example, with filter "s" and tnRateofDelivery 2.5, every row gets 2.5.
                    // With any other filter, each row keeps its own locateratedelivery value. A
                    // null filter throws here and is caught.
                    laLocDelrate[result] = tcFiltercriteria.ToString().ToUpperInvariant().Equals("S")
                        ? Convert.ToDouble(tnRateofDelivery)
                        : Convert.ToDouble(loReaderfromxml.Rows[result]["locateratedelivery"]);
                }

                // This count equals the row count. With zero rows no transaction is started, so
                // loTranslocal stays null on the later paths.
                if (laCommodityno.Count() != 0)
                {
                    loSqlcmd.CommandType = CommandType.Text;
                    // The transaction belongs to the connection, and the command must be attached
                    // to it before it executes.
                    loTranslocal = loLdcommon.gcConn.BeginTransaction();
                    loSqlcmd.Transaction = loTranslocal;
                    // For each array element, the block updates three tables. The master table is
                    // qualified by gcFirmnumber as a schema prefix, while the other two tables
                    // resolve by the session's normal name lookup. Summary rows are updated only
                    // when lngddate is null or today; lot rows only when lddaterep falls on today.
                    // Each CASE raises the stored flag to 1 when the incoming flag is 1 and
                    // otherwise leaves it unchanged.
                    lcSqlcommand =
                        " BEGIN                   " +
                        " UPDATE " +
                        loLdcommon.gcFirmnumber +
                        ".arlrcmaster a SET             " +
                        " a.lncommoditydelflag = :laCommoditydelflag               " +
                        " WHERE a.lccommodityno = :laCommodityno                   " +
                        " AND a.lccommoditytype = :laCommoditytype                 " +
                        " AND a.lcentrynumber = :laEntrynumber                     ; " +
                        " UPDATE arlcommditysumm s SET                             " +
                        " s.lncommoditydelflag = (CASE WHEN :laCommoditydelflag=1 THEN 1 ELSE S.Lncommoditydelflag END)    " +
                        " ,s.lnusercommoditydelflag = :laCommodityuserdelflag      " +
                        " where s.lcentrynumber = :laEntrynumber                   " +
                        " and s.lccommodityno = :laCommodityno                     " +
                        "and s.lccommoditytype = :laCommoditytype                  " +
                        " AND NVL(s.lngddate,trunc(SYSDATE))=trunc(SYSDATE)        ; " +
                        " UPDATE ARLLOTYSUMM l set                                 " +
                        " l.locationdelrate = :laLocDelrate                        " +
                        " ,l.LNLOTDELFLAG = (CASE WHEN :laCommoditydelflag=1 THEN 1 ELSE l.LNLOTDELFLAG END)               " +
                        " where l.lccommonrefno = :laEntrynumber                   " +
                        " and l.lccommodityno = :laCommodityno                     " +
                        " and l.lccommoditytype = :laCommoditytype                 " +
                        " and l.Lcloccode = :laLoccode                             " +
                        " AND TRUNC(l.lddaterep) = TRUNC(SYSDATE)                  ; " +
                        " end;"
                        ;

                    loSqlcmd.CommandText = lcSqlcommand;

                    loSqlcmd.CommandType = CommandType.Text;

                    // Placeholders such as :laCommodityno appear in all three statements, so
                    // binding by name lets each parameter fill every occurrence instead of binding
                    // by position.
                    loSqlcmd.BindByName = true;
                    // With ArrayBindCount set, ODP.NET runs the block once per element. Each
                    // parameter's Value must then be an array of exactly this length.
                    loSqlcmd.ArrayBindCount = laCommodityno.Count();

                    var param1 = new OracleParameter("laCommodityno", OracleDbType.Char, 10, ParameterDirection.Input);
                    var param2 = new OracleParameter("laEntrynumber", OracleDbType.Char, 10, ParameterDirection.Input);
                    var param3 = new OracleParameter("laCommoditytype", OracleDbType.Char, 4, ParameterDirection.Input);
                    var param4 = new OracleParameter("laLoccode", OracleDbType.Char, 15, ParameterDirection.Input);
                    var param5 = new OracleParameter("laCommoditydelflag", OracleDbType.NChar, 7, ParameterDirection.Input);
                    var param6 = new OracleParameter("laCrdrate", OracleDbType.NChar, 9, ParameterDirection.Input);
                    var param7 = new OracleParameter("laCommodityuserdelflag", OracleDbType.NChar, 1, ParameterDirection.Input);
                    var param8 = new OracleParameter("laLocDelrate", OracleDbType.Double, 16, ParameterDirection.Input);

                    // ToArray copies each array, and the copy goes to the provider as that
                    // parameter's per-row values.
                    param1.Value = laCommodityno.ToArray();
                    param2.Value = laEntrynumber.ToArray();
                    param3.Value = laCommoditytype.ToArray();
                    param4.Value = laLoccode.ToArray();
                    param5.Value = laCommoditydelflag.ToArray();
                    param6.Value = laCrdrate.ToArray();
                    param7.Value = laCommodityuserdelflag.ToArray();
                    param8.Value = laLocDelrate.ToArray();

                    loSqlcmd.Parameters.Add(param1);
                    loSqlcmd.Parameters.Add(param2);
                    loSqlcmd.Parameters.Add(param3);
                    loSqlcmd.Parameters.Add(param4);
                    loSqlcmd.Parameters.Add(param5);
                    loSqlcmd.Parameters.Add(param6);
                    loSqlcmd.Parameters.Add(param7);
                    loSqlcmd.Parameters.Add(param8);

                    // A single call runs the block for all rows. If any row fails, it throws
                    // before Commit and the catch rolls back the whole batch.
                    loSqlcmd.ExecuteNonQuery();
                    loTranslocal.Commit();

                    param1?.Dispose();
                    param2?.Dispose();
                    param3?.Dispose();
                    param4?.Dispose();
                    param5?.Dispose();
                    param6?.Dispose();
                    param7?.Dispose();
                    param8?.Dispose();
                    param1 = null;
                    param2 = null;
                    param3 = null;
                    param4 = null;
                    param5 = null;
                    param6 = null;
                    param7 = null;
                    param8 = null;
                }

                // The transaction is disposed and set to null so the finally block's dispose does
                // nothing. It also keeps a later catch from calling Rollback on a committed
                // transaction.
                loTranslocal?.Dispose();
                loTranslocal = null;
                loSqlcmd?.Parameters.Clear();

                
                loSqlcmd?.Dispose();
                loSqlcmd = null;
                lcSqlcommand = null;
                // Callers read this message on success as well. For example, three XML rows give
                // "DONE3".
                loLdcommon.gcErrormessage = "DONE" + loReaderfromxml.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                loReaderfromxml?.Dispose();
                loReaderfromxml = null;

                return true;
            }
            catch (Exception ex)
            {
                var lnLinenumber = 0;
                if (Regex.IsMatch(ex.StackTrace, @":\s*\w+\s(\d+)\s*"))
                {
                    if (Conversion.Val(Regex.Match(ex.StackTrace, @":\s*\w+\s(\d+)\s*").Index) > 0)
                    {
                        int.TryParse(new string(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5).TakeWhile(char.IsDigit).ToArray()), out lnLinenumber);
                    }
                }
                // The message has the form "Error:<text>", a new line, "Function Name:<method>
                // /Line Number/<n>", and is also sent to the error log below.
                loLdcommon.gcErrormessage = "Error:" + ex.Message + Environment.NewLine +
                                            "Function Name:" + MethodBase.GetCurrentMethod().Name +
                                            " /Line Number/" + lnLinenumber;
                // Rollback runs only when a transaction was started and not yet released. Failures
                // during validation or XML reading leave nothing to undo.
                if (((object)loTranslocal) != null)
                {
                    loTranslocal.Rollback();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // lcSqlcommand is logged as the failing SQL; it stays empty when the error
                // happened before the statement was built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace,
                 loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcommand);

                return false;
            }
            finally
            {
                // This runs on every path, so the shared data adapter and connection are disposed
                // and cleared after each call; the caller needs a fresh connection for the next
                // one, whose adapter may then be null. The command and transaction are released
                // here on the error paths too.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loTranslocal?.Dispose();
                loSqlcmd?.Dispose();
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
