/*
 * Builds and runs an Oracle lot-transaction query for one firm and date range, then recomputes
 * each row's quantity and keeps only the rows whose quantity changes. All state passes through
 * loLdcommon: it supplies the open connection, firm, branch and login settings, holds the data
 * adapter it creates, and carries the error text back to the caller. Branch restrictions are first
 * built as SQL text from the login's branch arrays, then spliced into a query assembled from
 * string-table fragments. Any exception closes the connection, logs the failure with the SQL text
 * built so far, and returns null, so callers must check for null and read gcErrormessage.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using EmbeddedResources;

namespace tranpluspos
{
    public partial class tranposplus : BLL.BllDisposable
    {

        /// <summary>
        /// Returns the filtered, quantity-adjusted rows, or null when the connection is not open,
        /// when a 32-bit process runs on a 64-bit OS, or on any exception; in each null case
        /// gcErrormessage is set.
        /// </summary>
        public DataTable updatelottransaction(int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, DateTime tdStartdate, DateTime tdEnddate)
        {
            // Declared outside the try so the catch block can log whatever SQL text was built
            // before the failure.
            string lcSqlcommand = string.Empty;

            try
            {

                // The connection is left as it is here, unlike the bitness and exception paths,
                // which close it before returning null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open.";
                    return null;
                }
                // The check runs only on a 64-bit OS; there a 32-bit process is refused and the
                // connection is closed.
                Boolean b64BitOs = Environment.Is64BitOperatingSystem;
                if (b64BitOs)
                {
                    Boolean b64BitProcess = Environment.Is64BitProcess;
                    if (!(b64BitProcess))
                    {
                        loLdcommon.gcErrormessage = "You cannot open 64bit Gxservices in a 32bit Operating System.";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                DataTable loDatatable = new DataTable();
                // lcTemp filters unqualified BRANCHCODE in the first query part, lcTemp1 filters
                // the second part, and lcTemp2 adds a tagged-code filter to the first part only;
                // all three stay empty, so no branch restriction is added, unless the branch id
                // starts with "5" and is not "5032".
                string lcTemp = "";
                string lcTemp1 = "";
                string lcTemp2 = "";

                // Substring(0, 1) throws on an empty branch id, and the catch block then handles
                // it.
                if (Convert.ToString(loLdcommon.gcBranchid.Substring(0, 1)) == "5")
                {
                    if (loLdcommon.gcBranchid != "5032")
                    {
                        // gnSubho 1 filters by the list of sub-branches; any other value filters
                        // by the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 1;
                            // Short lists, or any individual login, get an inline OR list; longer
                            // lists for non-individual logins are instead resolved on the server
                            // through a subquery keyed on the login user.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // Branch '0' is always allowed. For gaSubbranchho {"A","B",""} the
                                // loop emits A, sees "B" ahead and adds " or ", emits B, sees a
                                // blank entry ahead and closes with " ) ", giving " and
                                // (BRANCHCODE = '0' or  BRANCHCODE = 'A' or  BRANCHCODE = 'B' ) ".
                                lcTemp = " and (BRANCHCODE = '0' or ";
                                lcTemp1 = " and (BRANCHCODE = '0' or ";
                                i = 0;
                                for (; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcTemp = lcTemp + " BRANCHCODE = '" + loLdcommon.gaSubbranchho[i] + "'";
                                    lcTemp1 = lcTemp1 + " a.BRANCHCODE = '" + loLdcommon.gaSubbranchho[i] + "'";
                                    // Only the entry after the current one is tested for
                                    // blankness, so the first blank entry past index 0 ends the
                                    // list and later entries are ignored.
                                    if ((i + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcTemp = lcTemp + " or ";
                                            lcTemp1 = lcTemp1 + " or ";
                                        }
                                        else
                                        {
                                            lcTemp = lcTemp + " ) ";
                                            lcTemp1 = lcTemp1 + " ) ";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcTemp = lcTemp + " ) ";
                                        lcTemp1 = lcTemp1 + " ) ";
                                    }
                                }
                            }
                            else
                            {
                                // The login user name is bound as :tcUserid when the query is run.
                                lcTemp = " and branchcode in (Select branchcode from unique_branch where branchcode in ";
                                // Both subqueries use the :tcUserid placeholder, so one bound
                                // parameter serves lcTemp and lcTemp1.
                                lcTemp = lcTemp + " (select branchcode from  onlinelogin a where  firmnumber='" + loLdcommon.gcFirmnumber + "' and  LOGINUSERNAME = :tcUserid";
                                lcTemp = lcTemp + " and head_ofc ='0' )) ";
                                // The second part's filter goes through RETBRANCH_AUTH instead of
                                // unique_branch and uses the alias a.
                                lcTemp1 = " and a.BRANCHCODE in (SELECT A.BRANCHCODE FROM RETBRANCH_AUTH A WHERE A.BRANCHCODE IN";
                                lcTemp1 = lcTemp1 + " (select branchcode from  onlinelogin a where  firmnumber='" + loLdcommon.gcFirmnumber + "' and  LOGINUSERNAME = :tcUserid";
                                lcTemp1 = lcTemp1 + " and head_ofc ='0' )) ";
                            }
                            // Any one of the eight filter flags adds an OR list over
                            // gaSubbranchcode. The tag prefix is chosen by the first set flag in
                            // this order: family [1], sub-family [2], dealer [D], current dealer
                            // [C], cross dealer, team leader [T], introducer [I]. The [R] tag is
                            // used when only the relationship flag is set.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                i = 0;
                                lcTemp2 = lcTemp2 + " and (BRANCHCODE = '0' or ";
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    lcTemp2 = lcTemp2 + " BRANCHCODE = ";
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        // With the family filter and codes {"X"}, lcTemp2 becomes
                                        // " and (BRANCHCODE = '0' or  BRANCHCODE = '[1]X' ) ".
                                        lcTemp2 = lcTemp2 + "'[1]" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + "'[2]" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + "'[D]" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + "'[C]" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // The cross-dealer value writes the code twice inside one
                                        // quoted literal, with a string-table fragment between the
                                        // two copies.
                                        lcTemp2 = lcTemp2 + "'[D]" + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(2462) + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + "'[T]" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + "'[I]" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else
                                    {
                                        lcTemp2 = lcTemp2 + "'[R]" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    // This uses the same termination rule as the sub-branch list:
                                    // a blank next entry closes the parenthesis and stops the
                                    // loop.
                                    if ((i + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcTemp2 = lcTemp2 + " or ";
                                        }
                                        else
                                        {
                                            lcTemp2 = lcTemp2 + " ) ";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcTemp2 = lcTemp2 + " ) ";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With a single branch, the second part uses the alias b while the
                            // first part stays unqualified; lcTemp2 stays empty.
                            lcTemp1 = " and b.branchcode = '" + loLdcommon.gcBranchcode + "'";
                            lcTemp = " and branchcode = '" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }
                // The query text comes from numbered string-table fragments. Values are inserted
                // between them in two parts: the firm number, the start and end dates, and the
                // branch filters.
                lcSqlcommand = StringTable.GetString(283907) + StringTable.GetString(284000) + StringTable.GetString(66610);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(284079) + StringTable.GetString(66369);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(66527) + StringTable.GetString(67244) + StringTable.GetString(67323) + StringTable.GetString(67400);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(67513) + StringTable.GetString(67610) + StringTable.GetString(67703) + StringTable.GetString(67804);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(67913) + StringTable.GetString(68022) + StringTable.GetString(110473) + StringTable.GetString(29619);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(284168) + StringTable.GetString(284243) + StringTable.GetString(284332);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(22986) + StringTable.GetString(23278) + StringTable.GetString(23343) + StringTable.GetString(23442) + StringTable.GetString(23533);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(126083) + StringTable.GetString(126184);
                // The firm number is inserted as literal text between two fragments rather than
                // bound as a parameter.
                lcSqlcommand = lcSqlcommand + StringTable.GetString(26533) + loLdcommon.gcFirmnumber + StringTable.GetString(26596);
                // Dates are written as yyyy-MM-dd text, so any time of day in tdStartdate or
                // tdEnddate is dropped.
                lcSqlcommand = lcSqlcommand + StringTable.GetString(284369) + tdStartdate.ToString("yyyy-MM-dd") + StringTable.GetString(212744);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(284446) + tdEnddate.ToString("yyyy-MM-dd") + StringTable.GetString(212744);
                // The first part receives both the branch filter and the tagged-code filter.
                lcSqlcommand = lcSqlcommand + lcTemp + lcTemp2 + StringTable.GetString(27146);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(284523) + StringTable.GetString(27885) + StringTable.GetString(284717) + StringTable.GetString(284814);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(77472) + StringTable.GetString(284897) + StringTable.GetString(77391);
                // The second part repeats the same fragment sequence that opened the first part,
                // followed by its own fragments.
                lcSqlcommand = lcSqlcommand + StringTable.GetString(66527) + StringTable.GetString(67244) + StringTable.GetString(67323) + StringTable.GetString(67400);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(67513) + StringTable.GetString(67610) + StringTable.GetString(67703) + StringTable.GetString(67804);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(67913) + StringTable.GetString(68022) + StringTable.GetString(110473) + StringTable.GetString(29619);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(284990) + StringTable.GetString(285069) + StringTable.GetString(285162);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(165176) + StringTable.GetString(23278) + StringTable.GetString(165421) + StringTable.GetString(165524) + StringTable.GetString(23533);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(165619) + StringTable.GetString(165724);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(89080) + loLdcommon.gcFirmnumber + StringTable.GetString(26596);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(285199) + tdStartdate.ToString("yyyy-MM-dd") + StringTable.GetString(212744);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(285280) + tdEnddate.ToString("yyyy-MM-dd") + StringTable.GetString(212744);
                // Only lcTemp1 is applied here; the tagged-code filter in lcTemp2 never reaches
                // the second part.
                lcSqlcommand = lcSqlcommand + lcTemp1 + StringTable.GetString(27146);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(284523) + StringTable.GetString(58795) + StringTable.GetString(285361);
                lcSqlcommand = lcSqlcommand + StringTable.GetString(285380) + StringTable.GetString(209978) + StringTable.GetString(285399);
                // The adapter is stored on loLdcommon and replaces any adapter left there by an
                // earlier call.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                // BindByName lets the single tcUserid parameter satisfy every :tcUserid occurrence
                // in both subqueries.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // lcTemp and lcTemp1 get the placeholder in the same branch, so checking lcTemp
                // alone covers both.
                if (lcTemp.Contains(":tcUserid"))
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("tcUserid", OracleDbType.Char).Value = loLdcommon.gcUserid;
                }
                loLdcommon.moDataadapter.Fill(loDatatable);
                // Walks from the last row to the first. Delete only marks a row, and AcceptChanges
                // after the loop removes all marked rows at once.
                for (int lnCnt = loDatatable.Rows.Count - 1; lnCnt >= 0; lnCnt--)
                {
                    // lnQty stays 0 for a flag that matches no case and needs no conversion. Such
                    // a row is then deleted if its QUANTITY is 0; otherwise 0 is written into it.
                    double lnQty = 0;
                    string lcUnit = Convert.ToString(loDatatable.Rows[lnCnt]["inoutflag"]).Trim();
                    bool llUnitconversion = false;
                    switch (lcUnit)
                    {
                        case "E":
                        case "X":
                        case ("XO"):
                            llUnitconversion = true;
                            break;
                        case "M":
                        case ("XC"):
                        case ("UG"):
                        case ("US"):
                            lnQty = Convert.ToDouble(loDatatable.Rows[lnCnt]["quantity"]) * Convert.ToDouble(loDatatable.Rows[lnCnt]["multiplier"]) / (Convert.ToDouble(loDatatable.Rows[lnCnt]["divisor"]) * Convert.ToDouble(loDatatable.Rows[lnCnt]["multiplier1"]));
                            break;
                        case "U":
                        case ("XT"):
                            // Example: quantity 12, multiplier 1, multiplier2 3, divisor 2,
                            // multiplier1 1, divisor2 3 gives 12*1*3/(2*1*3) = 6.
                            lnQty = Convert.ToDouble(loDatatable.Rows[lnCnt]["quantity"]) * Convert.ToDouble(loDatatable.Rows[lnCnt]["multiplier"]) * Convert.ToDouble(loDatatable.Rows[lnCnt]["multiplier2"]) / (Convert.ToDouble(loDatatable.Rows[lnCnt]["divisor"]) * Convert.ToDouble(loDatatable.Rows[lnCnt]["multiplier1"]) * Convert.ToDouble(loDatatable.Rows[lnCnt]["divisor2"]));
                            break;
                        default:
                            // Four further flag values from the string table also send the row to
                            // unit conversion.
                            llUnitconversion = lcUnit == StringTable.GetString(108022) || lcUnit == StringTable.GetString(108027) || lcUnit == StringTable.GetString(108032) || lcUnit == StringTable.GetString(108042);
                            break;
                    }
                    if (llUnitconversion)
                    {
                        // The two string-table-named columns are trimmed before they are passed,
                        // but the inoutflag value is passed untrimmed.
                        lnQty = loLdcommon.Qtytounitconversion(Convert.ToDouble(loDatatable.Rows[lnCnt]["quantity"]), Convert.ToString(loDatatable.Rows[lnCnt][StringTable.GetString(108082)]).Trim(), Convert.ToString(loDatatable.Rows[lnCnt][StringTable.GetString(108111)]).Trim(), Convert.ToDouble(loDatatable.Rows[lnCnt]["purchaserate"]), Convert.ToString(loDatatable.Rows[lnCnt]["inoutflag"]));
                    }

                    // This is an exact double comparison. In the first example above, 4 against a
                    // stored 10 keeps the row, while a result of 10 would delete it, so the table
                    // ends up holding only rows whose quantity changed.
                    if (lnQty == Convert.ToDouble(loDatatable.Rows[lnCnt]["QUANTITY"]))
                    {
                        loDatatable.Rows[lnCnt].Delete();
                    }
                    else
                    {
                        // The recomputed quantity is written to a column named by the string
                        // table, not back into QUANTITY.
                        loDatatable.Rows[lnCnt][StringTable.GetString(285443)] = lnQty;
                    }
                }
                // This commits the deletions so the returned table holds only the kept rows.
                loDatatable.AcceptChanges();
                return loDatatable;
            }
            catch (Exception loError)
            {
                // Stays 0 when no line number can be read from the stack trace.
                int lnStacktraceini = 0;

                if (Regex.IsMatch(loError.StackTrace, "line"))
                {
                    if (Regex.Match(loError.StackTrace, "line").Index > 0)
                    {
                        // Skips six characters past the string-table marker and takes the leading
                        // digits; TryParse leaves 0 if there are none.
                        string lcLineno = loError.StackTrace.Substring((loError.StackTrace.IndexOf(StringTable.GetString(109617), 0) + 6));
                        int.TryParse(new string(lcLineno.TakeWhile(char.IsDigit).ToArray()), out lnStacktraceini);
                    }
                }
                // The module name is taken through reflection at run time, so renaming the method
                // changes the logged text.
                loLdcommon.gcErrormessage = "Problem occurred : " + loError.Message + Environment.NewLine + "Module : " + MethodBase.GetCurrentMethod().Name + " (line no " + lnStacktraceini.ToString();

                // The connection is closed on failure, so the caller must reopen it before the
                // next call, because the method refuses a connection that is not open.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP address are joined into one field, and the SQL built so
                // far is logged for diagnosis.
                loLdcommon.WriteToErrorLog("LOT TRANSACTION", loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcommand);
                return null;
            }
        }



    }
}
