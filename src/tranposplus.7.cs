/*
 * Produces a settlement text file and its data for one exchange code, book type code and
 * settlement number, reading from an Oracle connection held on the shared Ldcommon object. The
 * single method checks the connection and process bitness, works out an optional FOH restriction
 * from the caller's branch settings, and makes sure the output folder exists. It then builds and
 * runs one large query with the exchange and book type bound as parameters. Each fetched row has
 * its amount columns rescaled by a rule chosen from its code column, and rows that pass a
 * comparison against PAIDTOCLIENT are written as one file line each. The caller gets back a
 * DataSet of the converted rows plus a table carrying the file path, or null with gcErrormessage
 * set, and on every exit the shared connection and adapter are disposed and cleared.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using EmbeddedResources;

namespace tranpluspos
{
    public partial class tranposplus : BLL.BllDisposable
    {
        /// <summary>
        /// Returns null on every failure path, each of which sets loLdcommon.gcErrormessage first;
        /// on success returns a DataSet whose first table is the converted query rows and whose
        /// second table holds the generated file's full path. tcExchangecode, tcBooktypecode and
        /// tnSettlement select the data and also name the file; tdCloseoutdate and
        /// tnOnlyAbitrageclients shape the query; tcFilepath picks the folder, blank meaning the
        /// temp folder. The caller must pass loLdcommon with gcConn already open and must not reuse
        /// that connection afterwards, because the finally block disposes it and sets gcConn to
        /// null.
        /// </summary>
        public DataSet Ps03Filegeneration(int tnAngleselection, DateTime tdCloseoutdate, string tcFohavingfilter, string tcExchangecode, string tcBooktypecode, int tnSettlement, string tcFilepath, Ldcommon.ldclasslibrary loLdcommon, int tnOnlyAbitrageclients)
        {
            // Declared outside the try so that the catch block can close a writer that was opened
            // before a failure part-way through writing rows.
            StreamWriter loStreamwriter = null;
            String lcSqlcmd;
            // Filled only on success, with the query table and the path table added in that order;
            // callers reading Tables[0] and Tables[1] depend on that order.
            DataSet loDatasetfiles = new DataSet();
            lcSqlcmd = string.Empty;
            try
            {
                // No attempt is made to open the connection here. Even this early return passes
                // through the finally block, which disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                    { loLdcommon.gcErrormessage = "Couldn't open the Connection."; return null; }
                // The bitness check applies only on a 64-bit operating system; on a 32-bit system
                // the method carries on in a 32-bit process.
                if (Environment.Is64BitOperatingSystem)
                {
                    // A 32-bit process on a 64-bit system is refused before any query runs, and
                    // the connection is closed before returning.
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Address Space Limitation (64bit Must). So, Please Contact Renraren.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }
                // Two fixed IN-list bodies are spliced many times into the query below.
                // lcWhereband is six quoted codes with no closing parenthesis, while lcWherefo is
                // two quoted codes that already end with their own ')'. The fragments that follow
                // each list therefore differ, so editing one of these strings means checking every
                // place it is appended.
                string lcWhereband, lcWherefo;
                lcWhereband = "'01','02','03','04','05','0A'";
                lcWherefo = "'FU','FC')";
                // lcFohfCondition is appended to the query after the settlement number; when it
                // stays empty, as it does when the branch checks below do not match, the query has
                // no FOH restriction.
                String lcFohfCondition = "";
                String lcFohcond = "";
                // Holds the folder first and is later extended to the full file path, which is
                // what goes into the returned path table.
                string lcFilepath = "";
                // The FOH filter is built only when the branch id's first character equals the
                // string-table value, and never for branch 2031. An empty gcBranchid makes
                // Substring(0, 1) throw, which lands in the outer catch and returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(2116))
                {
                    if ((loLdcommon.gcBranchid != "2031"))
                    {
                        // With gnSubho set to 1 the filter lists the sub-branches from
                        // gaSubbranchho; otherwise it restricts to the caller's own gcBranchcode.
                        if ((loLdcommon.gnSubho == 1))
                        {
                            lcFohfCondition = " AND A.FOH IN (";
                            // The loop stops at the first blank entry after the current one and
                            // closes the list there, or after the last entry. A non-blank entry
                            // adds a comma instead.
                            for (int i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                // Example of the whole loop: entries 'A', 'B', ' ' give " AND
                                // A.FOH IN ( 'A', 'B')". At i = 0 'A' is added and the non-blank
                                // 'B' adds a comma; at i = 1 'B' is added and the blank third
                                // entry closes the list and breaks. Entries are quoted as they
                                // stand, untrimmed; only the look-ahead entry is trimmed for the
                                // blank test.
                                lcFohfCondition = lcFohfCondition + " '" + loLdcommon.gaSubbranchho[i] + "'";
                                // Checks that a next entry exists before reading gaSubbranchho[i +
                                // 1], so the look-ahead never indexes past the array.
                                if ((i + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                {
                                    if (!String.IsNullOrEmpty(loLdcommon.gaSubbranchho[i + 1].Trim()))
                                    {
                                        lcFohfCondition += ",";
                                    }
                                    else
                                    {
                                        lcFohfCondition += ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    // Reached only on the last entry, when no blank entry stopped
                                    // the loop earlier; this closes the list after the final
                                    // value.
                                    lcFohfCondition += ")";
                                }
                            }

                            if ((loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1
                                || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1
                                || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1))
                            {
                                // In case of FOh Being A Family User  = Departmentcode 
                                //In case of FOh being SubFamily User = Subdepartment 
                                lcFohcond += " AND A.FOH IN (";
                                for (int i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    if ((loLdcommon.gnFamilyfilter == 1))
                                    {
                                        lcFohcond = lcFohcond + " DEPARTMENTCODE IN ('" + loLdcommon.gaSubbranchcode[i] + "')";
                                    }
                                    else if ((loLdcommon.gnSubFamilyfilter == 1))
                                    {
                                        lcFohcond = lcFohcond + " SUBDEPARTMENT IN ('" + loLdcommon.gaSubbranchcode[i] + "')";
                                    }
                                    else if ((loLdcommon.gnDealerfilter == 1))
                                    {
                                        lcFohcond = lcFohcond + " DEALERNUMBER IN ('" + loLdcommon.gaSubbranchcode[i] + "')";
                                    }
                                    else if ((loLdcommon.gnCurDealerfilter == 1))
                                    {
                                        lcFohcond = lcFohcond + " CURDEALER IN ('" + loLdcommon.gaSubbranchcode[i] + "')";
                                    }
                                    else if ((loLdcommon.gnCrossdealerfilter == 1))
                                    {
                                        lcFohcond = lcFohcond + " DEALERNUMBER IN ('" + loLdcommon.gaSubbranchcode[i] + "')" +
                                                        "AND CURDEALER IN ('" + loLdcommon.gaSubbranchcode[i] + "')";
                                    }
                                    else if ((loLdcommon.gnTeamleaderfilter == 1))
                                    {
                                        lcFohcond = lcFohcond + " TEAMLEADER IN ('" + loLdcommon.gaSubbranchcode[i] + "')";
                                    }
                                    else if ((loLdcommon.gnIntroducerfilter == 1))
                                    {
                                        lcFohcond = lcFohcond + " INTRODUCER IN ('" + loLdcommon.gaSubbranchcode[i] + "')";
                                    }
                                    else
                                    {
                                        lcFohcond = lcFohcond + " RELATIONSHIPMGR IN ('" + loLdcommon.gaSubbranchcode[i] + "')";
                                    }

                                    if ((i + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if (!String.IsNullOrEmpty(loLdcommon.gaSubbranchcode[i + 1].Trim()))
                                        {
                                            lcFohcond += ",";
                                        }
                                        else
                                        {
                                            lcFohcond += ")";
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            // Single-value form of the same filter, used when gnSubho is not 1.
                            lcFohfCondition = " AND A.FOH IN ('" + loLdcommon.gcBranchcode + "')";
                        }
                    }
                }

                //filepath default
                if (tcFilepath.Trim() == "")
                {
                    // A blank or whitespace-only tcFilepath falls back to the current user's temp
                    // folder.
                    lcFilepath=System.IO.Path.GetTempPath();
                }
                else
                {
                    // The given folder is trimmed but otherwise used as is, so a relative path
                    // resolves against the process's current directory.
                    lcFilepath = tcFilepath.Trim();
                }
                // A missing folder is created together with any missing parent folders;
                // CreateDirectory does not fail when the folder already exists.
                if (!Directory.Exists(lcFilepath))
                {
                    try
                    {
                        DirectoryInfo info = Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception ex)
                    {
                        string lcErrorline = string.Empty;
                        if (Regex.IsMatch(ex.StackTrace, "line [0-9]"))
                        {
                            if (Regex.Match(ex.StackTrace, "line [0-9]").Index > 0)
                            {
                                lcErrorline = Convert.ToString(ex.StackTrace.Substring((ex.StackTrace.IndexOf("line", 0) + 6)));
                            }
                        }
                        // Any failure to create the folder, whatever its cause, is reported with
                        // this write-permission message, logged with the stack trace, and the
                        // method returns null after closing the connection.
                        loLdcommon.gcErrormessage = "Folder " + lcFilepath + " has no write permission!!";
                        // The query text passed to the log is still empty at this point, since
                        // building it starts after the folder check.
                        loLdcommon.WriteToErrorLog("BLL-Settle_BLL", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(27146), lcSqlcmd);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        { loLdcommon.gcConn.Close(); }
                        
                        return null;
                    }
                }

                // The query text is the concatenation of string-table fragments in the exact order
                // written, so reordering, dropping or inserting a line changes the statement.
                // lcSqlcmd is declared before the try so the catch block's log can record the text
                // built up to the point of failure.
                DataTable dt = new DataTable();
                lcSqlcmd = string.Empty;
                lcSqlcmd += StringTable.GetString(99832) + StringTable.GetString(110040) + StringTable.GetString(65640) + StringTable.GetString(65715) + StringTable.GetString(65780) + StringTable.GetString(65849);
                lcSqlcmd += StringTable.GetString(65922) + StringTable.GetString(65999) + StringTable.GetString(66080) + StringTable.GetString(66163) + StringTable.GetString(66262) + StringTable.GetString(66369);
                lcSqlcmd += StringTable.GetString(101697) + StringTable.GetString(66527) + StringTable.GetString(267294) + StringTable.GetString(29205) + StringTable.GetString(267381) + StringTable.GetString(110252);
                lcSqlcmd += StringTable.GetString(66916) + StringTable.GetString(67003) + StringTable.GetString(267460) + StringTable.GetString(67244) + StringTable.GetString(67323) + StringTable.GetString(67400);
                lcSqlcmd += StringTable.GetString(67513) + StringTable.GetString(67610) + StringTable.GetString(67703) + StringTable.GetString(67804) + StringTable.GetString(67913) + StringTable.GetString(68022);
                lcSqlcmd += StringTable.GetString(68139) + StringTable.GetString(29619) + StringTable.GetString(239909) + StringTable.GetString(239940) + StringTable.GetString(240100) + StringTable.GetString(240141);
                lcSqlcmd += StringTable.GetString(11891) + StringTable.GetString(240180) + StringTable.GetString(267549) + StringTable.GetString(267711) + StringTable.GetString(267869) + StringTable.GetString(268001);
                lcSqlcmd += StringTable.GetString(11105);
                // Here and in the many lines like it, the two IN-list bodies from above are placed
                // between fixed fragments; the same fragment pairs appear with each list, in both
                // orders, at several points of the statement.
                lcSqlcmd += StringTable.GetString(11138) + lcWhereband + StringTable.GetString(11261) + StringTable.GetString(11334);
                lcSqlcmd += StringTable.GetString(11138) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(11334);
                lcSqlcmd += StringTable.GetString(68271) + StringTable.GetString(11334);
                lcSqlcmd += StringTable.GetString(11658) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(11334);
                lcSqlcmd += StringTable.GetString(11658) + lcWhereband + StringTable.GetString(11781) + StringTable.GetString(11334);
                lcSqlcmd += StringTable.GetString(11854) + StringTable.GetString(11891) + StringTable.GetString(11932) + StringTable.GetString(11991);
                lcSqlcmd += StringTable.GetString(12028) + lcWhereband + StringTable.GetString(11261) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(12028) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(16978) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(12335) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(12335) + lcWhereband + StringTable.GetString(11781) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(9021) + StringTable.GetString(9060) + StringTable.GetString(12460) + StringTable.GetString(9930) + StringTable.GetString(12499) + StringTable.GetString(12602);
                lcSqlcmd += StringTable.GetString(12651) + lcWhereband + StringTable.GetString(11261);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(12981) + StringTable.GetString(13127) + StringTable.GetString(13198) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(12651) + lcWherefo + StringTable.GetString(11405);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(12981) + StringTable.GetString(13127) + StringTable.GetString(13198) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(68441);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(13667) + StringTable.GetString(13127) + StringTable.GetString(13768) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(13877);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(13667) + StringTable.GetString(13127) + StringTable.GetString(13768) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(14035) + lcWherefo + StringTable.GetString(11405);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(14177) + StringTable.GetString(13127) + StringTable.GetString(14323) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(14035) + lcWhereband + StringTable.GetString(11781);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(14177) + StringTable.GetString(13127) + StringTable.GetString(14323) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(14477) + StringTable.GetString(14532) + StringTable.GetString(14591) + StringTable.GetString(9021) + StringTable.GetString(12602);
                lcSqlcmd += StringTable.GetString(12651) + lcWhereband + StringTable.GetString(11261) + StringTable.GetString(14638);
                lcSqlcmd += StringTable.GetString(12651) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(14638);
                lcSqlcmd += StringTable.GetString(68441) + StringTable.GetString(14772) + StringTable.GetString(13877) + StringTable.GetString(14772);
                lcSqlcmd += StringTable.GetString(14035) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(14861);
                lcSqlcmd += StringTable.GetString(14035) + lcWhereband + StringTable.GetString(11781) + StringTable.GetString(14861);
                lcSqlcmd += StringTable.GetString(14477) + StringTable.GetString(14532) + StringTable.GetString(14591) + StringTable.GetString(14995) + StringTable.GetString(241239) + StringTable.GetString(11105);
                lcSqlcmd += StringTable.GetString(11658) + lcWherefo + StringTable.GetString(11261) + StringTable.GetString(11334);
                lcSqlcmd += StringTable.GetString(11658) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(11334);
                lcSqlcmd += StringTable.GetString(69027) + StringTable.GetString(11334);
                lcSqlcmd += StringTable.GetString(11138) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(11334);
                lcSqlcmd += StringTable.GetString(11138) + lcWherefo + StringTable.GetString(11781) + StringTable.GetString(11334);
                lcSqlcmd += StringTable.GetString(11854) + StringTable.GetString(11891) + StringTable.GetString(15552) + StringTable.GetString(11991);
                lcSqlcmd += StringTable.GetString(15650) + lcWherefo + StringTable.GetString(11261) + StringTable.GetString(9732);
                lcSqlcmd += StringTable.GetString(15650) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(9732);
                lcSqlcmd += StringTable.GetString(69197) + StringTable.GetString(9732);
                lcSqlcmd += StringTable.GetString(15961) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(9732);
                lcSqlcmd += StringTable.GetString(15961) + lcWherefo + StringTable.GetString(11781) + StringTable.GetString(9732);
                lcSqlcmd += StringTable.GetString(9807) + StringTable.GetString(9848) + StringTable.GetString(12460) + StringTable.GetString(16088) + StringTable.GetString(16121) + StringTable.GetString(12602);
                lcSqlcmd += StringTable.GetString(14035) + lcWherefo + StringTable.GetString(11261);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(14177) + StringTable.GetString(13127) + StringTable.GetString(14323) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(14035) + lcWhereband + StringTable.GetString(11405);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(12981) + StringTable.GetString(13127) + StringTable.GetString(13198) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(69371);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(13667) + StringTable.GetString(13127) + StringTable.GetString(13768) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(16474);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(13667) + StringTable.GetString(13127) + StringTable.GetString(13768) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(12651) + lcWhereband + StringTable.GetString(11405);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(14177) + StringTable.GetString(13127) + StringTable.GetString(14323) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(12651) + lcWherefo + StringTable.GetString(11781);
                lcSqlcmd += StringTable.GetString(12793) + StringTable.GetString(12858) + StringTable.GetString(12981) + StringTable.GetString(13127) + StringTable.GetString(13198) + StringTable.GetString(13352);
                lcSqlcmd += StringTable.GetString(14477) + StringTable.GetString(14532) + StringTable.GetString(14591) + StringTable.GetString(9021) + StringTable.GetString(12602);
                lcSqlcmd += StringTable.GetString(14035) + lcWherefo + StringTable.GetString(11261) + StringTable.GetString(14861);
                lcSqlcmd += StringTable.GetString(14035) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(14861);
                lcSqlcmd += StringTable.GetString(69371) + StringTable.GetString(14772) + StringTable.GetString(16474) + StringTable.GetString(14772);
                lcSqlcmd += StringTable.GetString(12651) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(14638);
                lcSqlcmd += StringTable.GetString(12651) + lcWherefo + StringTable.GetString(11781) + StringTable.GetString(14638);
                lcSqlcmd += StringTable.GetString(14477) + StringTable.GetString(14532) + StringTable.GetString(14591) + StringTable.GetString(14995) + StringTable.GetString(241443) + StringTable.GetString(8759);
                lcSqlcmd += StringTable.GetString(12028) + lcWhereband + StringTable.GetString(11261) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(12028) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(16978) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(12335) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(12335) + lcWhereband + StringTable.GetString(11781) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(9021) + StringTable.GetString(9060) + StringTable.GetString(9103);
                lcSqlcmd += StringTable.GetString(17150) + lcWherefo + StringTable.GetString(11261) + StringTable.GetString(9316);
                lcSqlcmd += StringTable.GetString(17150) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(9316);
                lcSqlcmd += StringTable.GetString(17288) + StringTable.GetString(9316);
                lcSqlcmd += StringTable.GetString(17472) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(9316);
                lcSqlcmd += StringTable.GetString(17472) + lcWherefo + StringTable.GetString(11781) + StringTable.GetString(9316);
                lcSqlcmd += StringTable.GetString(9401) + StringTable.GetString(9452) + StringTable.GetString(17610) + StringTable.GetString(11991);
                lcSqlcmd += StringTable.GetString(15961) + lcWhereband + StringTable.GetString(11261) + StringTable.GetString(9732);
                lcSqlcmd += StringTable.GetString(15961) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(9732);
                lcSqlcmd += StringTable.GetString(17681) + StringTable.GetString(9732);
                lcSqlcmd += StringTable.GetString(15650) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(9732);
                lcSqlcmd += StringTable.GetString(15650) + lcWhereband + StringTable.GetString(11781) + StringTable.GetString(9732);
                lcSqlcmd += StringTable.GetString(9807) + StringTable.GetString(9848) + StringTable.GetString(12460) + StringTable.GetString(9930) + StringTable.GetString(12499) + StringTable.GetString(17855);
                lcSqlcmd += StringTable.GetString(17906) + lcWhereband + StringTable.GetString(11261);
                lcSqlcmd += StringTable.GetString(18050) + StringTable.GetString(18117) + StringTable.GetString(18242) + StringTable.GetString(18390) + StringTable.GetString(18463) + StringTable.GetString(18619);
                lcSqlcmd += StringTable.GetString(17906) + lcWherefo + StringTable.GetString(11405);
                lcSqlcmd += StringTable.GetString(18050) + StringTable.GetString(18117) + StringTable.GetString(18242) + StringTable.GetString(18390) + StringTable.GetString(18463) + StringTable.GetString(18619);
                lcSqlcmd += StringTable.GetString(18684);
                lcSqlcmd += StringTable.GetString(18050) + StringTable.GetString(18117) + StringTable.GetString(18874) + StringTable.GetString(18390) + StringTable.GetString(18977) + StringTable.GetString(18619);
                lcSqlcmd += StringTable.GetString(19088) + lcWherefo + StringTable.GetString(11405);
                lcSqlcmd += StringTable.GetString(18050) + StringTable.GetString(18117) + StringTable.GetString(19232) + StringTable.GetString(18390) + StringTable.GetString(19380) + StringTable.GetString(18619);
                lcSqlcmd += StringTable.GetString(19088) + lcWhereband + StringTable.GetString(11781);
                lcSqlcmd += StringTable.GetString(18050) + StringTable.GetString(18117) + StringTable.GetString(19232) + StringTable.GetString(18390) + StringTable.GetString(19380) + StringTable.GetString(18619);
                lcSqlcmd += StringTable.GetString(19536) + StringTable.GetString(19593) + StringTable.GetString(19654) + StringTable.GetString(19703) + StringTable.GetString(17855);
                lcSqlcmd += StringTable.GetString(17906) + lcWhereband + StringTable.GetString(11261) + StringTable.GetString(19746);
                lcSqlcmd += StringTable.GetString(17906) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(19746);
                lcSqlcmd += StringTable.GetString(19882) + StringTable.GetString(20126) + StringTable.GetString(20217) + StringTable.GetString(20126);
                lcSqlcmd += StringTable.GetString(19088) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(20377);
                lcSqlcmd += StringTable.GetString(19088) + lcWhereband + StringTable.GetString(11781) + StringTable.GetString(20377);
                lcSqlcmd += StringTable.GetString(19536) + StringTable.GetString(19593) + StringTable.GetString(19654) + StringTable.GetString(241647);
                lcSqlcmd += StringTable.GetString(20847) + lcWherefo + StringTable.GetString(11261) + StringTable.GetString(20977);
                lcSqlcmd += StringTable.GetString(20847) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(20977);
                lcSqlcmd += StringTable.GetString(21054) + StringTable.GetString(20977);
                lcSqlcmd += StringTable.GetString(21230) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(20977);
                lcSqlcmd += StringTable.GetString(21230) + lcWherefo + StringTable.GetString(11781) + StringTable.GetString(20977);
                lcSqlcmd += StringTable.GetString(19703) + StringTable.GetString(21360) + StringTable.GetString(21407) + StringTable.GetString(9930) + StringTable.GetString(12499) + StringTable.GetString(17855);
                lcSqlcmd += StringTable.GetString(19088) + lcWherefo + StringTable.GetString(11261);
                lcSqlcmd += StringTable.GetString(18050) + StringTable.GetString(18117) + StringTable.GetString(19232) + StringTable.GetString(18390) + StringTable.GetString(19380) + StringTable.GetString(18619);
                lcSqlcmd += StringTable.GetString(19088) + lcWhereband + StringTable.GetString(11405);
                lcSqlcmd += StringTable.GetString(18050) + StringTable.GetString(18117) + StringTable.GetString(18242) + StringTable.GetString(18390) + StringTable.GetString(18463) + StringTable.GetString(18619);
                lcSqlcmd += StringTable.GetString(21448);
                lcSqlcmd += StringTable.GetString(18050) + StringTable.GetString(18117) + StringTable.GetString(18874) + StringTable.GetString(18390) + StringTable.GetString(18977) + StringTable.GetString(18619);
                lcSqlcmd += StringTable.GetString(17906) + lcWhereband + StringTable.GetString(11405);
                lcSqlcmd += StringTable.GetString(18050) + StringTable.GetString(18117) + StringTable.GetString(19232) + StringTable.GetString(18390) + StringTable.GetString(19380) + StringTable.GetString(18619);
                lcSqlcmd += StringTable.GetString(17906) + lcWherefo + StringTable.GetString(11781);
                lcSqlcmd += StringTable.GetString(18050) + StringTable.GetString(18117) + StringTable.GetString(18242) + StringTable.GetString(18390) + StringTable.GetString(18463) + StringTable.GetString(18619);
                lcSqlcmd += StringTable.GetString(19536) + StringTable.GetString(19593) + StringTable.GetString(19654) + StringTable.GetString(9807) + StringTable.GetString(17855);
                lcSqlcmd += StringTable.GetString(19088) + lcWherefo + StringTable.GetString(11261) + StringTable.GetString(20377);
                lcSqlcmd += StringTable.GetString(19088) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(20377);
                lcSqlcmd += StringTable.GetString(21638) + StringTable.GetString(20126) + StringTable.GetString(21882) + StringTable.GetString(20126);
                lcSqlcmd += StringTable.GetString(17906) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(19746);
                lcSqlcmd += StringTable.GetString(17906) + lcWherefo + StringTable.GetString(11781) + StringTable.GetString(19746);
                lcSqlcmd += StringTable.GetString(19536) + StringTable.GetString(19593) + StringTable.GetString(19654) + StringTable.GetString(168695) + StringTable.GetString(22360) + StringTable.GetString(268159);
                lcSqlcmd += StringTable.GetString(268276) + StringTable.GetString(242690) + StringTable.GetString(268438) + StringTable.GetString(22901) + StringTable.GetString(22986) + StringTable.GetString(243022);
                lcSqlcmd += StringTable.GetString(243095) + StringTable.GetString(243216) + StringTable.GetString(268533) + StringTable.GetString(268602) + StringTable.GetString(268719) + StringTable.GetString(268840);
                lcSqlcmd += StringTable.GetString(268976) + StringTable.GetString(269087) + StringTable.GetString(269198) + StringTable.GetString(269307) + StringTable.GetString(244179) + StringTable.GetString(244236);
                lcSqlcmd += StringTable.GetString(269443) + StringTable.GetString(269552) + StringTable.GetString(269669) + StringTable.GetString(244668) + StringTable.GetString(244765) + StringTable.GetString(244828);
                lcSqlcmd += StringTable.GetString(244933) + StringTable.GetString(245022) + StringTable.GetString(245131) + StringTable.GetString(245236) + StringTable.GetString(269770) + StringTable.GetString(245413);
                lcSqlcmd += StringTable.GetString(269835) + StringTable.GetString(269950) + StringTable.GetString(245764) + StringTable.GetString(270075) + StringTable.GetString(245956) + StringTable.GetString(270154);
                // The financial year is concatenated straight into the text, followed by a closing
                // quote and parenthesis written here in code.
                lcSqlcmd += StringTable.GetString(246244) + loLdcommon.gcFinancialyear + "')";
                lcSqlcmd += StringTable.GetString(246337) + StringTable.GetString(246384) + StringTable.GetString(246489) + StringTable.GetString(246586) + StringTable.GetString(246635) + StringTable.GetString(246742);
                lcSqlcmd += StringTable.GetString(246841) + StringTable.GetString(246892) + StringTable.GetString(270304) + StringTable.GetString(247106) + StringTable.GetString(247155) + StringTable.GetString(270409);
                lcSqlcmd += StringTable.GetString(270512) + StringTable.GetString(247486) + StringTable.GetString(247537) + StringTable.GetString(247646);
                // The firm number is concatenated between two fixed fragments.
                lcSqlcmd += StringTable.GetString(26533) + loLdcommon.gcFirmnumber + StringTable.GetString(26596);
                lcSqlcmd += StringTable.GetString(248132) + StringTable.GetString(270633) + StringTable.GetString(270698);

                // tnOnlyAbitrageclients selects between two alternative fragments; only the value
                // 1 picks the first, and any other value, including 0 or 2, picks the second.
                if (tnOnlyAbitrageclients == 1)
                {
                    lcSqlcmd += StringTable.GetString(270767);
                }
                else
                {
                    lcSqlcmd += StringTable.GetString(270838);
                }

                lcSqlcmd += StringTable.GetString(247747);
                // TrimEnd strips any trailing single quotes from the fragment so the :EXCHANGECODE
                // placeholder is not preceded by a quote; the closing parenthesis follows it. The
                // next line does the same for :BOOKTYPECODE, and both placeholders are filled from
                // parameters added to the select command.
                lcSqlcmd += StringTable.GetString(271012).TrimEnd('\'') + ":EXCHANGECODE)";
                lcSqlcmd += StringTable.GetString(271083).TrimEnd('\'') + ":BOOKTYPECODE)";
                // The settlement number is written as its decimal text, and the FOH filter built
                // earlier follows the next fragment; an empty filter adds nothing.
                lcSqlcmd += StringTable.GetString(271162) + tnSettlement.ToString() + StringTable.GetString(27146) + lcFohfCondition;
                // The close-out date goes in as text with two-digit month and day and a four-digit
                // year. In a .NET custom format the '/' is replaced by the current culture's date
                // separator, so this text depends on the thread culture.
                lcSqlcmd += StringTable.GetString(271227) + tdCloseoutdate.ToString("MM/dd/yyyy") + StringTable.GetString(248278);
                lcSqlcmd += StringTable.GetString(27149) + StringTable.GetString(27170) + StringTable.GetString(271306) + StringTable.GetString(70692) + StringTable.GetString(70743) + StringTable.GetString(70788);
                lcSqlcmd += StringTable.GetString(70835) + StringTable.GetString(70880) + StringTable.GetString(103851) + StringTable.GetString(70931) + StringTable.GetString(70984) + StringTable.GetString(71039);
                lcSqlcmd += StringTable.GetString(71102) + StringTable.GetString(27414) + StringTable.GetString(71169) + StringTable.GetString(271367) + StringTable.GetString(27516) + StringTable.GetString(271430);
                lcSqlcmd += StringTable.GetString(248311) + StringTable.GetString(27661) + StringTable.GetString(27718) + StringTable.GetString(271489) + StringTable.GetString(271552) + StringTable.GetString(71330);
                lcSqlcmd += StringTable.GetString(71383) + StringTable.GetString(71436) + StringTable.GetString(71507) + StringTable.GetString(71570) + StringTable.GetString(71631) + StringTable.GetString(71696);
                lcSqlcmd += StringTable.GetString(71765) + StringTable.GetString(71834) + StringTable.GetString(271667) + StringTable.GetString(104297) + StringTable.GetString(71907) + StringTable.GetString(27773);
                lcSqlcmd += StringTable.GetString(27828) + StringTable.GetString(248415) + StringTable.GetString(8759);
                // This sequence of fragments and lists, through the line before the last block,
                // matches an earlier sequence in the statement line for line.
                lcSqlcmd += StringTable.GetString(12028) + lcWhereband + StringTable.GetString(11261) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(12028) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(16978) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(12335) + lcWherefo + StringTable.GetString(11405) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(12335) + lcWhereband + StringTable.GetString(11781) + StringTable.GetString(8948);
                lcSqlcmd += StringTable.GetString(9021) + StringTable.GetString(9060) + StringTable.GetString(9103);
                lcSqlcmd += StringTable.GetString(17150) + lcWherefo + StringTable.GetString(11261) + StringTable.GetString(9316);
                lcSqlcmd += StringTable.GetString(17150) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(9316);
                lcSqlcmd += StringTable.GetString(17288) + StringTable.GetString(9316);
                lcSqlcmd += StringTable.GetString(17472) + lcWhereband + StringTable.GetString(11405) + StringTable.GetString(9316);
                lcSqlcmd += StringTable.GetString(17472) + lcWherefo + StringTable.GetString(11781) + StringTable.GetString(9316);
                lcSqlcmd += StringTable.GetString(9401) + StringTable.GetString(9452) + StringTable.GetString(248430) + StringTable.GetString(58795) + StringTable.GetString(271786) + StringTable.GetString(271845);
                lcSqlcmd += StringTable.GetString(97198) + StringTable.GetString(248623);
                // The adapter holds the finished text on the shared connection; nothing is
                // executed until Fill below.
                OracleDataAdapter loPositionadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                // BindByName makes the provider match :EXCHANGECODE and :BOOKTYPECODE by name;
                // without it ODP.NET binds parameters by position in the order they were added.
                loPositionadapter.SelectCommand.BindByName = true;
                // Both codes are bound as Char and passed untrimmed, even though the file name
                // below uses the trimmed values.
                loPositionadapter.SelectCommand.Parameters.Add("EXCHANGECODE", OracleDbType.Char).Value = tcExchangecode;
                loPositionadapter.SelectCommand.Parameters.Add("BOOKTYPECODE", OracleDbType.Char).Value = tcBooktypecode;
                // Storing the adapter on loLdcommon lets the finally block dispose it whichever
                // way the method exits.
                loLdcommon.moDataadapter = loPositionadapter;
                int ldblnRows = loLdcommon.moDataadapter.Fill(dt);
                // An empty result produces no file: the check comes before the file path is built
                // or any writer is opened, so loStreamwriter is still null and its Dispose is
                // skipped.
                if ((dt.Rows.Count == 0))
                {
                    loLdcommon.gcErrormessage = "Sorry, There is No Data to Generate!";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    { loLdcommon.gcConn.Close(); }
                    lcSqlcmd = null;
                    if (loStreamwriter != null)
                    { loStreamwriter.Dispose(); }
                    loStreamwriter = null;
                    
                    // The empty table is disposed rather than returned; the caller sees only null
                    // and the message.
                    dt.Dispose();
                    dt = null;
                    return null;
                }

                // A second, fixed query fills pos, whose schema must contain the column used below
                // for the file path; its rows come back to the caller as the second table.
                DataTable pos = new DataTable();
                lcSqlcmd = StringTable.GetString(248735);
                // The first adapter is disposed before moDataadapter is replaced, because the
                // finally block can dispose only the adapter stored there last.
                loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(pos);
                // Example: folder C:\out, exchange 'EX ', book type 'BK' and settlement 12 give
                // C:\out\EX_BK_12 followed by the suffix from the string table. The codes are
                // trimmed here, and the settlement number is its plain decimal text.
                lcFilepath = lcFilepath + "\\" +   tcExchangecode.Trim() + "_" + tcBooktypecode.Trim() + "_" + tnSettlement.ToString() + StringTable.GetString(248888);

                // A file already present at the same path is deleted before the new one is
                // written.
                if (File.Exists(lcFilepath))
                {
                    File.Delete(lcFilepath);
                }

                // The full path is added as a new row of pos; if pos lacks that column, the
                // indexer throws and the method returns null through the catch.
                DataRow dr = pos.NewRow();
                dr[StringTable.GetString(235916)] = lcFilepath;
                pos.Rows.Add(dr);//Added to add the file name with path in the return dataset
                
                //File Creation
                loStreamwriter = new StreamWriter(lcFilepath);
                string lcPrevsett = Convert.ToString(dt.Rows[(dt.Rows.Count - 1)]["SETTNUMBER"]);

                int loop;

                // Rows are visited from last to first, so the file lines come out in the reverse
                // of the query's row order. Conversions are written back into dt in place, and the
                // same converted values feed both the file and the returned table.
                for (loop = (dt.Rows.Count - 1); (loop >= 0); loop-- )
                {
                    // The code column value is trimmed before the comparisons, so padded values
                    // still match the groups below.
                    string varUcc = Convert.ToString(dt.Rows[loop][StringTable.GetString(108001)]).Trim();

                    // Each row falls into at most one of four conversion groups by its code; a
                    // code outside all of them keeps CLOSINGQTY, CLOSINGSETTVALUE and NETINT as
                    // the query returned them. Every group rewrites the same three columns in the
                    // same way.
                    if (varUcc == "E" || varUcc == "X" || varUcc == StringTable.GetString(108022) || varUcc == StringTable.GetString(108027)
                        || varUcc == StringTable.GetString(108032) || varUcc == "SO")
                    {
                        // For this group the three amounts go through
                        // loLdcommon.Qtytounitconversion with the row's trimmed BAND and
                        // DEALERNUMBER, its DAYS, and the untrimmed code column value.
                        dt.Rows[loop]["CLOSINGQTY"] = loLdcommon.Qtytounitconversion(Convert.ToDouble(dt.Rows[loop]["CLOSINGQTY"]), Convert.ToString(dt.Rows[loop]["BAND"]).Trim(), Convert.ToString(dt.Rows[loop]["DEALERNUMBER"]).Trim(), Convert.ToDouble(dt.Rows[loop]["DAYS"]), Convert.ToString(dt.Rows[loop][StringTable.GetString(108001)]));
                        dt.Rows[loop]["CLOSINGSETTVALUE"] = loLdcommon.Qtytounitconversion(Convert.ToDouble(dt.Rows[loop]["CLOSINGSETTVALUE"]), Convert.ToString(dt.Rows[loop]["BAND"]).Trim(), Convert.ToString(dt.Rows[loop]["DEALERNUMBER"]).Trim(), Convert.ToDouble(dt.Rows[loop]["DAYS"]), Convert.ToString(dt.Rows[loop][StringTable.GetString(108001)]));
                        dt.Rows[loop]["NETINT"] = loLdcommon.Qtytounitconversion(Convert.ToDouble(dt.Rows[loop]["NETINT"]), Convert.ToString(dt.Rows[loop]["BAND"]).Trim(), Convert.ToString(dt.Rows[loop]["DEALERNUMBER"]).Trim(), Convert.ToDouble(dt.Rows[loop]["DAYS"]), Convert.ToString(dt.Rows[loop][StringTable.GetString(108001)]));
                    }
                    else if (varUcc == "M" || varUcc == "GC" || varUcc == StringTable.GetString(108052) || varUcc == "GS")
                    {
                        // Each amount is multiplied by CMP and divided by the product of
                        // CLOSOUTPERC and HAIRCUTPERC. Example: CLOSINGQTY 100, CMP 50,
                        // CLOSOUTPERC 2 and HAIRCUTPERC 5 give 100 × 50 / (2 × 5) = 500.
                        dt.Rows[loop]["CLOSINGQTY"] = Convert.ToDouble(dt.Rows[loop]["CLOSINGQTY"]) * Convert.ToDouble(dt.Rows[loop]["CMP"]) / (Convert.ToDouble(dt.Rows[loop]["CLOSOUTPERC"]) * Convert.ToDouble(dt.Rows[loop]["HAIRCUTPERC"]));
                        dt.Rows[loop]["CLOSINGSETTVALUE"] = Convert.ToDouble(dt.Rows[loop]["CLOSINGSETTVALUE"]) * Convert.ToDouble(dt.Rows[loop]["CMP"]) / (Convert.ToDouble(dt.Rows[loop]["CLOSOUTPERC"]) * Convert.ToDouble(dt.Rows[loop]["HAIRCUTPERC"]));
                        dt.Rows[loop]["NETINT"] = Convert.ToDouble(dt.Rows[loop]["NETINT"]) * Convert.ToDouble(dt.Rows[loop]["CMP"]) / (Convert.ToDouble(dt.Rows[loop]["CLOSOUTPERC"]) * Convert.ToDouble(dt.Rows[loop]["HAIRCUTPERC"]));
                    }
                    else if (varUcc == "U" || varUcc == "OT")
                    {
                        // Like the previous group but also multiplied by GRID and divided by
                        // GRADEHR. Example: 100 with CMP 50, GRID 2, CLOSOUTPERC 2, HAIRCUTPERC 5
                        // and GRADEHR 4 gives 100 × 50 × 2 / (2 × 5 × 4) = 250.
                        dt.Rows[loop]["CLOSINGQTY"] = Convert.ToDouble(dt.Rows[loop]["CLOSINGQTY"]) * Convert.ToDouble(dt.Rows[loop]["CMP"]) * Convert.ToDouble(dt.Rows[loop]["GRID"]) / (Convert.ToDouble(dt.Rows[loop]["CLOSOUTPERC"]) * Convert.ToDouble(dt.Rows[loop]["HAIRCUTPERC"]) * Convert.ToDouble(dt.Rows[loop]["GRADEHR"]));
                        dt.Rows[loop]["CLOSINGSETTVALUE"] = Convert.ToDouble(dt.Rows[loop]["CLOSINGSETTVALUE"]) * Convert.ToDouble(dt.Rows[loop]["CMP"]) * Convert.ToDouble(dt.Rows[loop]["GRID"]) / (Convert.ToDouble(dt.Rows[loop]["CLOSOUTPERC"]) * Convert.ToDouble(dt.Rows[loop]["HAIRCUTPERC"]) * Convert.ToDouble(dt.Rows[loop]["GRADEHR"]));
                        dt.Rows[loop]["NETINT"] = Convert.ToDouble(dt.Rows[loop]["NETINT"]) * Convert.ToDouble(dt.Rows[loop]["CMP"]) * Convert.ToDouble(dt.Rows[loop]["GRID"]) / (Convert.ToDouble(dt.Rows[loop]["CLOSOUTPERC"]) * Convert.ToDouble(dt.Rows[loop]["HAIRCUTPERC"]) * Convert.ToDouble(dt.Rows[loop]["GRADEHR"]));
                    }
                    else if (varUcc == "CX")
                    {
                        // Each amount is divided by DAYS; for example 300 over 3 days becomes 100.
                        dt.Rows[loop]["CLOSINGQTY"] = Convert.ToDouble(dt.Rows[loop]["CLOSINGQTY"]) / Convert.ToDouble(dt.Rows[loop]["DAYS"]);
                        dt.Rows[loop]["CLOSINGSETTVALUE"] = Convert.ToDouble(dt.Rows[loop]["CLOSINGSETTVALUE"]) / Convert.ToDouble(dt.Rows[loop]["DAYS"]);
                        dt.Rows[loop]["NETINT"] = Convert.ToDouble(dt.Rows[loop]["NETINT"]) / Convert.ToDouble(dt.Rows[loop]["DAYS"]);
                    }

                    // lbl_Reqstreamwrite decides whether the row produces a file line. The sign of
                    // the converted CLOSINGQTY picks one of two branches, and both branches apply
                    // the same pair of tests: with SCRIPT equal to the first string-table value
                    // the row is written when the compared column exceeds PAIDTOCLIENT, and with
                    // SCRIPT equal to the second it is written when that column is below
                    // PAIDTOCLIENT. Equal values, or any other SCRIPT, write nothing.
                    bool lbl_Reqstreamwrite = false;
                    // A CLOSINGQTY of exactly zero counts as non-negative and takes the else
                    // branch.
                    if (Convert.ToDouble(dt.Rows[loop]["CLOSINGQTY"]) < 0)
                    {
                        if (Convert.ToString(dt.Rows[loop]["SCRIPT"]) == StringTable.GetString(271919))
                        {
                            if (Convert.ToDouble(dt.Rows[loop][StringTable.GetString(271924)]) > Convert.ToDouble(dt.Rows[loop]["PAIDTOCLIENT"]))
                            { lbl_Reqstreamwrite = true; }
                        }

                        // The !lbl_Reqstreamwrite guard skips the second test once the first has
                        // already chosen the row.
                        if (!lbl_Reqstreamwrite && Convert.ToString(dt.Rows[loop]["SCRIPT"]) == StringTable.GetString(271947))
                        {
                            if (Convert.ToDouble(dt.Rows[loop][StringTable.GetString(271924)]) < Convert.ToDouble(dt.Rows[loop]["PAIDTOCLIENT"]))
                            { lbl_Reqstreamwrite = true; }
                        }
                    }
                    else
                    {
                        if (Convert.ToString(dt.Rows[loop]["SCRIPT"]) == StringTable.GetString(271919))
                        {
                            if (Convert.ToDouble(dt.Rows[loop][StringTable.GetString(271924)]) > Convert.ToDouble(dt.Rows[loop]["PAIDTOCLIENT"]))
                            { lbl_Reqstreamwrite = true; }
                        }
                        if (!lbl_Reqstreamwrite && Convert.ToString(dt.Rows[loop]["SCRIPT"]) == StringTable.GetString(271947))
                        {
                            if (Convert.ToDouble(dt.Rows[loop][StringTable.GetString(271924)]) < Convert.ToDouble(dt.Rows[loop]["PAIDTOCLIENT"]))
                            { lbl_Reqstreamwrite = true; }
                        }
                    }

                    // Only selected rows reach the writer; every row, written or not, stays in the
                    // returned table with its converted amounts.
                    if (lbl_Reqstreamwrite == true)
                    {
                        // FROMSETTDATE is written as eight digits, year then month then day, with
                        // no separators; this text appears twice in each line.
                        string lcSettdate = Convert.ToDateTime(dt.Rows[loop]["FROMSETTDATE"]).ToString("yyyyMMdd");

                        // The margin sign field is two spaces when PAIDTOCLIENT is exactly zero;
                        // otherwise it is the SCRIPT text with each capital 'O' replaced by 'E'.
                        string lcMarginsgn = "";
                        if (Convert.ToDouble(dt.Rows[loop]["PAIDTOCLIENT"]) == 0)
                        {
                            lcMarginsgn = lcMarginsgn.PadLeft(2, ' ');
                        }
                        else
                        {
                            lcMarginsgn = Convert.ToString(dt.Rows[loop]["SCRIPT"]).Replace('O', 'E');
                        }
                        if ((Convert.ToInt16(dt.Rows[loop]["RESULTTYPE"])) == 1)
                        {
                            // The two slots after the amounts hold CLOSINGQTY split by sign: a
                            // positive value goes in the first slot and a negative one in the
                            // second, and an empty slot is a lone single quote because
                            // Strings.Space(0) is empty. Example: CLOSINGQTY 5 writes 5 then a
                            // quote, -5 writes a quote then -5, and 0 writes two quotes. Amounts
                            // use Convert.ToString, so their decimal separator and digits follow
                            // the current culture.
                            loStreamwriter.WriteLine(lcSettdate + StringTable.GetString(271952) + Convert.ToString(dt.Rows[loop][StringTable.GetString(249154)]).Trim() + StringTable.GetString(271963) + Convert.ToString(dt.Rows[loop]["UCC"]).Trim() + StringTable.GetString(271970) + Convert.ToString(dt.Rows[loop]["BOOKTYPECODE"]).Trim() + Convert.ToString(dt.Rows[loop]["SETTNUMBER"]).Trim() + Convert.ToString(dt.Rows[loop]["EXCHANGECODE"]).Trim() + lcSettdate + Convert.ToString(dt.Rows[loop]["PAIDTOCLIENT"]).Trim() + lcMarginsgn + StringTable.GetString(249274) + Convert.ToString(dt.Rows[loop]["CLOSINGSETTVALUE"]) + Convert.ToString(dt.Rows[loop]["CURMARGIN"]) + Convert.ToString(dt.Rows[loop]["NETINT"]) + Convert.ToString(dt.Rows[loop]["ACTIVEMARGINAMT"]) + StringTable.GetString(271977) + (((Convert.ToDouble(dt.Rows[loop]["CLOSINGQTY"]) > 0) ? Convert.ToString(dt.Rows[loop]["CLOSINGQTY"]) : ("'" + Strings.Space(0)))) + "" + (((Convert.ToDouble(dt.Rows[loop]["CLOSINGQTY"]) < 0) ? Convert.ToString(dt.Rows[loop]["CLOSINGQTY"]) : ("'" + Strings.Space(0))) + "','" + Convert.ToString(dt.Rows[loop][StringTable.GetString(271924)]) + StringTable.GetString(272031) + Convert.ToString(dt.Rows[loop][StringTable.GetString(249928)]) + Convert.ToString(dt.Rows[loop][StringTable.GetString(249766)])));
                        }
                        else
                        {
                            // Same layout as the RESULTTYPE 1 line up to the compared column, so a
                            // change to the shared part must be made in both WriteLine calls.
                            loStreamwriter.WriteLine(lcSettdate + StringTable.GetString(271952) + Convert.ToString(dt.Rows[loop][StringTable.GetString(249154)]).Trim() + StringTable.GetString(271963) + Convert.ToString(dt.Rows[loop]["UCC"]).Trim() + StringTable.GetString(271970) + Convert.ToString(dt.Rows[loop]["BOOKTYPECODE"]).Trim() + Convert.ToString(dt.Rows[loop]["SETTNUMBER"]).Trim() + Convert.ToString(dt.Rows[loop]["EXCHANGECODE"]).Trim() + lcSettdate + Convert.ToString(dt.Rows[loop]["PAIDTOCLIENT"]).Trim() + lcMarginsgn + StringTable.GetString(249274) + Convert.ToString(dt.Rows[loop]["CLOSINGSETTVALUE"]) + Convert.ToString(dt.Rows[loop]["CURMARGIN"]) + Convert.ToString(dt.Rows[loop]["NETINT"]) + Convert.ToString(dt.Rows[loop]["ACTIVEMARGINAMT"]) + StringTable.GetString(271977) + (((Convert.ToDouble(dt.Rows[loop]["CLOSINGQTY"]) > 0) ? Convert.ToString(dt.Rows[loop]["CLOSINGQTY"]) : ("'" + Strings.Space(0)))) + "" + (((Convert.ToDouble(dt.Rows[loop]["CLOSINGQTY"]) < 0) ? Convert.ToString(dt.Rows[loop]["CLOSINGQTY"]) : ("'" + Strings.Space(0))) + "','" + Convert.ToString(dt.Rows[loop][StringTable.GetString(271924)]) + StringTable.GetString(272058)));
                        }
                    }
                }
                
                // AcceptChanges makes the converted amounts the rows' original values and marks
                // every row unchanged, so the returned table carries no pending edits for a caller
                // that checks row state or hands it to an adapter.
                dt.AcceptChanges();//Very Important

                // The connection is closed before the writer, and both are closed before the
                // tables are handed back.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }

                // Closing flushes the buffered lines to disk; until this point the file may hold
                // only part of the output.
                if (loStreamwriter != null)
                { loStreamwriter.Close(); }

                // dt and pos are new tables not owned by any other DataSet, which lets them be
                // added here; dt goes first and pos second.
                loDatasetfiles.Tables.Add(dt);
                loDatasetfiles.Tables.Add(pos);
                lcSqlcmd = null;
                // Dispose after Close has no further effect on the already closed writer; the
                // variable is then cleared.
                if (loStreamwriter != null)
                { loStreamwriter.Dispose(); }
                loStreamwriter = null;
                dr = null;
                return loDatasetfiles;
            }
            catch (Exception ex)
            {
                // lnErrorline stays 0 when the stack trace has no "line" followed by a digit, as
                // happens when line information is not available.
                int lnErrorline = 0;
                if (Regex.IsMatch(ex.StackTrace, "line [0-9]"))
                {
                    if (Regex.Match(ex.StackTrace, "line [0-9]").Index > 0)
                    {
                        string lcLinetext = ex.StackTrace.Substring((ex.StackTrace.IndexOf("line", 0) + 5));
                        int.TryParse(new string(lcLinetext.TakeWhile(char.IsDigit).ToArray()), out lnErrorline);
                    }
                }
                // The message names the method through reflection and the parsed line number, and
                // replaces any message set earlier.
                loLdcommon.gcErrormessage = "Error :" + ex.Message + Environment.NewLine + "Class : " + MethodBase.GetCurrentMethod().Name + "     " + "Line : " + lnErrorline.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }
                // The log receives the user id and login address joined as one string, and the
                // query text as far as it had been built.
                loLdcommon.WriteToErrorLog("BLL-Settle_BLL", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcmd);
                // Closing the writer here flushes and releases the file, which keeps any lines
                // written before the failure.
                if (loStreamwriter != null)
                { loStreamwriter.Close(); }
                if (loStreamwriter != null)
                { loStreamwriter.Dispose(); }
                loStreamwriter = null;
                return null;
            }
            finally
            {
                // Runs after every return in the try and catch. The adapter kept on loLdcommon,
                // whichever query it last served, is disposed and cleared.
                if (loLdcommon.moDataadapter != null)
                { loLdcommon.moDataadapter.Dispose(); }
                loLdcommon.moDataadapter = null;
                // The shared connection is disposed and gcConn set to null on every exit,
                // including the early returns for a closed connection, a 32-bit process, a folder
                // failure or an empty result, so the caller must supply a new open connection
                // before using loLdcommon's connection again.
                if (loLdcommon.gcConn != null)
                { loLdcommon.gcConn.Dispose(); }
                loLdcommon.gcConn = null;

            }
        }
    }
}
