/*
 * Exports rows from an Oracle query to one or more CSV files and returns the query result together
 * with the list of files written. focashsettle first checks the shared connection and process
 * bitness. It then builds a branch condition plus client and scrip filters, and assembles one long
 * SQL text from stored fragments through the local Sqltext helper. It walks the filled rows from
 * last to first, writing one line per row with a nonzero TRADEAMT in one of two layouts picked per
 * row by a file-type column. Every failure sets gcErrormessage on the passed ldclasslibrary and
 * returns null, and its connection and adapter are disposed on every exit.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using System.Data.Common;
using Ldcommon;
using EmbeddedResources;
using Oracle.ManagedDataAccess.Client;

namespace tranpluspos
{
    public partial class tranposplus : BLL.BllDisposable
    {
        /// <summary>
        /// Returns a DataSet whose first table is the query result and whose second holds one
        /// "filename" row per CSV written, or null with loLdcommon.gcErrormessage set.
        /// tnSeperatefile 1 writes one file per aclient2 value, any other value one file for all
        /// rows. tnClearingmember 1 puts 'RiskMargin' into each first-layout line, otherwise '1'. A
        /// blank tcFilepath means the temp folder. loLdcommon.gcConn must be open on entry and is
        /// closed, disposed and set to null before the method returns, whatever the outcome.
        /// </summary>
        public DataSet focashsettle(int tnAngleselection, string tcClientfilter, string tcScripfilter, DateTime tdCloseoutdate, string tcFohavingfilter, string tcExchangecode, string tcBooktypecode, int tnSettlement, string tcFilepath, ldclasslibrary loLdcommon, int tnSeperatefile, string tcCashexchangecode, int tnClearingmember, string tcCashbooktypecode)
        {
            // Declared outside the try so the early returns and the catch can close whichever file
            // is open when they run.
            StreamWriter loSw = null;
            // Holds the SQL text being built and later the second query; the catch passes it to
            // the error log, so a failure logs whichever text was current at that moment.
            string lcFatal = String.Empty;
            // Returned only on success; every failure path returns null instead of this set.
            DataSet loDsfinal = new DataSet();
            try
            {
                // An unopened connection stops the export before anything is built; the finally
                // block still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection not open, Contact Service Provider";

                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused with a message asking for the 64-bit
                // component, after the connection is closed.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "OS is 64 BIT, Please Install 64 BIT Component";

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }

                // Two settlement-condition templates: the first starts with And and its Decode
                // falls back to 10, the second has no And and no fallback. Both are passed to
                // Sqltext as plain strings, so they are spliced into the query between stored
                // fragments.
                string lcSettlement = " And  Astlmnt = Decode('{0}','Open',0,'Individual',12,'Consolidate',14,10) ";
                string lcSettlement1 = "  Astlmnt  = Decode('{0}','Open',0,'Individual',12,'Consolidate',14)  ";
                string lcLoadclientcondition = String.Empty;



                // Quotes in the filter are doubled and commas become quote-comma-quote, so "A1,B2"
                // gives " And  Aclient1 In ('A1','B2')". A blank filter adds no condition; a null
                // one throws on Trim and ends in the catch.
                if (tcClientfilter.Trim() != String.Empty)
                {
                    lcLoadclientcondition = lcLoadclientcondition + " And  Aclient1 In ('" + tcClientfilter.Replace("'", "''").Replace(",", "','") + "')";
                }



                string lcSubbranchhocode = "";
                string lcSubq = "";
                // Only branch ids starting with 6, other than 60000, get a branch condition; any
                // other id leaves lcSubbranchhocode empty, so no branch restriction is added to
                // the query. An empty gcBranchid makes Substring throw, which the catch reports.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "6" && loLdcommon.gcBranchid != "60000")
                {
                    // With gnSubho == 1 the list is built from gaSubbranchho. An entry whose next
                    // element is blank closes the list and stops the loop, so trailing blank
                    // entries are ignored; otherwise the last entry closes it.
                    if (loLdcommon.gnSubho == 1)
                    {

                        int lkii;
                        lcSubbranchhocode = StringTable.GetString(2130);
                        for (lkii = 0; lkii <= loLdcommon.gaSubbranchho.Length - 1; lkii++)
                        {
                            // Each entry is wrapped in a leading single quote and stored fragment
                            // 2174; the text that follows it depends on whether the next entry is
                            // blank.
                            lcSubbranchhocode = lcSubbranchhocode + "'" + loLdcommon.gaSubbranchho[lkii] + StringTable.GetString(2174);
                            if (lkii + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                            {
                                if (loLdcommon.gaSubbranchho[lkii + 1].Trim() != String.Empty)
                                {
                                    lcSubbranchhocode = lcSubbranchhocode + StringTable.GetString(2288);
                                }
                                else
                                {
                                    lcSubbranchhocode = lcSubbranchhocode + StringTable.GetString(2297);
                                    break;
                                }
                            }
                            else
                            {
                                lcSubbranchhocode = lcSubbranchhocode + StringTable.GetString(2297);
                            }

                        }
                        if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                        {
                            lkii = 0;
                            lcSubq = lcSubq + StringTable.GetString(2130);
                            for (lkii = 0; lkii <= loLdcommon.gaSubbranchcode.Length - 1; lkii++)
                            {
                                if (loLdcommon.gnFamilyfilter == 1)
                                {
                                    lcSubq = lcSubq + StringTable.GetString(2300) + loLdcommon.gaSubbranchcode[lkii] + StringTable.GetString(2174);
                                }
                                else if (loLdcommon.gnSubFamilyfilter == 1)
                                {
                                    lcSubq = lcSubq + " ( tamc.sub_broker = '" + loLdcommon.gaSubbranchcode[lkii] + StringTable.GetString(2174);
                                }
                                else if (loLdcommon.gnDealerfilter == 1)
                                {
                                    lcSubq = lcSubq + StringTable.GetString(2372) + loLdcommon.gaSubbranchcode[lkii] + StringTable.GetString(2174);
                                }
                                else if (loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lcSubq = lcSubq + " ( tamc.ref_by || tamc.ref_eba_Trg || tamc.mou = '" + loLdcommon.gaSubbranchcode[lkii] + StringTable.GetString(2174);
                                }
                                else if (loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lcSubq = lcSubq + StringTable.GetString(2372) + loLdcommon.gaSubbranchcode[lkii] + "' or tamc.sub_broker = '" + loLdcommon.gaSubbranchcode[lkii] + StringTable.GetString(2174);
                                }

                                else if (loLdcommon.gnTeamleaderfilter == 1)
                                {
                                    lcSubq = lcSubq + " (tamc.team_leader = '" + loLdcommon.gaSubbranchcode[lkii] + StringTable.GetString(2174);
                                }
                                else if (loLdcommon.gnIntroducerfilter == 1)
                                {
                                    lcSubq = lcSubq + " (tamc.introducer = '" + loLdcommon.gaSubbranchcode[lkii] + StringTable.GetString(2174);
                                }
                                else
                                {
                                    lcSubq = lcSubq + " (tamc.reporting_to = '" + loLdcommon.gaSubbranchcode[lkii] + StringTable.GetString(2174);
                                }
                                if (lkii + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchcode[lkii + 1].Trim() != String.Empty)
                                    {
                                        lcSubq = lcSubq + StringTable.GetString(2288);
                                    }
                                    else
                                    {
                                        lcSubq = lcSubq + StringTable.GetString(2297);
                                        break;
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // Without gnSubho the condition restricts rows to the single branch code
                        // in gcBranchcode, with the quote closed by fragment 2174.
                        lcSubbranchhocode = "  And tamc.Branch_cd =  '" + loLdcommon.gcBranchcode + StringTable.GetString(2174);
                    }
                }
                #region For Generating File Path
                string lcFilename;
                // A blank or whitespace-only path falls back to the user temp folder; a nonblank
                // one is used trimmed.
                if (tcFilepath.Trim() == "")
                {
                    lcFilename = System.IO.Path.GetTempPath();

                }
                else
                {
                    lcFilename = tcFilepath.Trim();
                }

                // The files are written to the CSVFile subfolder, which is made together with the
                // base folder.
                if (Directory.Exists(lcFilename + "\\CSVFile") == false)
                {
                    try
                    {
                        DirectoryInfo di = Directory.CreateDirectory(lcFilename + "\\CSVFile");
                    }
                    catch (Exception ex)
                    {
                        // A creation failure closes the connection, logs the stack trace together
                        // with lcFatal, which is still empty at this point, and returns null.
                        loLdcommon.gcErrormessage = "Invalid File Path, Contact Service Provider (" + lcFilename + ")";

                        loLdcommon.WriteToErrorLog(StringTable.GetString(236258), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(27146), lcFatal);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;

                    }
                }
                #endregion

                string lcLoadscripcondition = String.Empty;
                // Unlike the client filter, a null scrip filter is allowed here and adds no
                // condition; quotes are doubled and commas are replaced by stored fragment 1046.
                if (!string.IsNullOrEmpty(tcScripfilter))
                {
                    lcLoadscripcondition = lcLoadscripcondition + " And  Tickername In ('" + tcScripfilter.Replace("'", "''").Replace(",", StringTable.GetString(1046)) + "')";
                }

                // Concatenates its arguments in order: an int is taken as a StringTable id and
                // replaced by that text, anything else goes through Convert.ToString, so a null
                // part adds nothing. Values that must appear literally, such as the settlement
                // number, are passed as strings so they are never looked up. Example:
                // Sqltext(282290, "NSE", 2174) yields text 282290, then NSE, then text 2174.
                string Sqltext(params object[] taParts)
                {
                    StringBuilder loSb = new StringBuilder();
                    foreach (object loPart in taParts)
                    {
                        loSb.Append(loPart is int lnId ? StringTable.GetString(lnId) : Convert.ToString(loPart));
                    }
                    return loSb.ToString();
                }

                DataTable loDtfocashsettle = new DataTable();

                // The query is built in one piece in call order, so moving or dropping a call
                // changes the SQL text itself. Stored fragments come first, interleaved with the
                // two settlement templates. Then come the cash exchange and book type, financial
                // year, firm number, exchange, book type, settlement and branch condition, then
                // the optional date, client and scrip conditions, then the tail.
                lcFatal += Sqltext(99832, 276892, 276993, 277080, 277157, 277238, 277323, 277412, 277505, 277600,
                    277711, 277830, 277909, 278000, 278095, 278184, 278261, 278342, 278419, 278508,
                    278593, 278694, 278785, 278874, 278999, 279108, 279213, 279326, 279447, 279568,
                    279698, 279793, 279876, 279909, 280071, 280114, 9060, 280155, 280236, 280412,
                    280584, 280772, 280797, 280951, 281056, 281087, 281126, 280772, 281183, 281276,
                    281056, 281087, 281406);

                lcFatal += Sqltext(11105, 11138, lcSettlement, 11261, 11334, 11138, lcSettlement1, 11405, 11334, 68271, 11334,
                    11658, lcSettlement1, 11405, 11334, 11658, lcSettlement, 11781, 11334, 11854, 11891, 11932, 11991);
                lcFatal += Sqltext(12028, lcSettlement, 11261, 8948, 12028, lcSettlement1, 11405, 8948, 16978, 8948,
                    12335, lcSettlement1, 11405, 8948, 12335, lcSettlement, 11781, 8948, 9021, 9060, 12460, 9930, 12499, 12602);
                lcFatal += Sqltext(12651, lcSettlement, 11261, 12793, 12858, 12981, 13127, 13198, 13352);
                lcFatal += Sqltext(12651, lcSettlement1, 11405, 12793, 12858, 12981, 13127, 13198, 13352);
                lcFatal += Sqltext(68441, 12793, 12858, 13667, 13127, 13768, 13352);
                lcFatal += Sqltext(13877, 12793, 12858, 13667, 13127, 13768, 13352);
                lcFatal += Sqltext(14035, lcSettlement1, 11405, 12793, 12858, 14177, 13127, 14323, 13352);
                lcFatal += Sqltext(14035, lcSettlement, 11781, 12793, 12858, 14177, 13127, 14323, 13352);
                lcFatal += Sqltext(14477, 14532, 14591, 9021, 12602);
                lcFatal += Sqltext(12651, lcSettlement, 11261, 14638, 12651, lcSettlement1, 11405, 14638, 68441, 14772, 13877, 14772,
                    14035, lcSettlement1, 11405, 14861, 14035, lcSettlement, 11781, 14861, 14477, 14532, 14591, 14995, 241239);

                lcFatal += Sqltext(11105, 11658, lcSettlement1, 11261, 11334, 11658, lcSettlement, 11405, 11334, 69027, 11334,
                    11138, lcSettlement, 11405, 11334, 11138, lcSettlement1, 11781, 11334, 11854, 11891, 15552, 11991);
                lcFatal += Sqltext(15650, lcSettlement1, 11261, 9732, 15650, lcSettlement, 11405, 9732, 69197, 9732,
                    15961, lcSettlement, 11405, 9732, 15961, lcSettlement1, 11781, 9732, 9807, 9848, 12460, 16088, 16121, 12602);
                lcFatal += Sqltext(14035, lcSettlement1, 11261, 12793, 12858, 14177, 13127, 14323, 13352);
                lcFatal += Sqltext(14035, lcSettlement, 11405, 12793, 12858, 12981, 13127, 13198, 13352);
                lcFatal += Sqltext(69371, 12793, 12858, 13667, 13127, 13768, 13352);
                lcFatal += Sqltext(16474, 12793, 12858, 13667, 13127, 13768, 13352);
                lcFatal += Sqltext(12651, lcSettlement, 11405, 12793, 12858, 14177, 13127, 14323, 13352);
                lcFatal += Sqltext(12651, lcSettlement1, 11781, 12793, 12858, 12981, 13127, 13198, 13352);
                lcFatal += Sqltext(14477, 14532, 14591, 9021, 12602);
                lcFatal += Sqltext(14035, lcSettlement1, 11261, 14861, 14035, lcSettlement, 11405, 14861, 69371, 14772, 16474, 14772,
                    12651, lcSettlement, 11405, 14638, 12651, lcSettlement1, 11781, 14638, 14477, 14532, 14591, 14995, 241443);

                lcFatal += Sqltext(8759, 12028, lcSettlement, 11261, 8948, 12028, lcSettlement1, 11405, 8948, 16978, 8948,
                    12335, lcSettlement1, 11405, 8948, 12335, lcSettlement, 11781, 8948, 9021, 9060, 9103);
                lcFatal += Sqltext(17150, lcSettlement1, 11261, 9316, 17150, lcSettlement, 11405, 9316, 17288, 9316,
                    17472, lcSettlement, 11405, 9316, 17472, lcSettlement1, 11781, 9316, 9401, 9452, 17610, 11991);
                lcFatal += Sqltext(15961, lcSettlement, 11261, 9732, 15961, lcSettlement1, 11405, 9732, 17681, 9732,
                    15650, lcSettlement1, 11405, 9732, 15650, lcSettlement, 11781, 9732, 9807, 9848, 12460, 9930, 12499, 17855);
                lcFatal += Sqltext(17906, lcSettlement, 11261, 18050, 18117, 18242, 18390, 18463, 18619);
                lcFatal += Sqltext(17906, lcSettlement1, 11405, 18050, 18117, 18242, 18390, 18463, 18619);
                lcFatal += Sqltext(18684, 18050, 18117, 18874, 18390, 18977, 18619);
                lcFatal += Sqltext(19088, lcSettlement1, 11405, 18050, 18117, 19232, 18390, 19380, 18619);
                lcFatal += Sqltext(19088, lcSettlement, 11781, 18050, 18117, 19232, 18390, 19380, 18619);
                lcFatal += Sqltext(19536, 19593, 19654, 19703, 17855);
                lcFatal += Sqltext(17906, lcSettlement, 11261, 19746, 17906, lcSettlement1, 11405, 19746, 19882, 20126, 20217, 20126,
                    19088, lcSettlement1, 11405, 20377, 19088, lcSettlement, 11781, 20377, 19536, 19593, 19654, 241647);

                lcFatal += Sqltext(20847, lcSettlement1, 11261, 20977, 20847, lcSettlement, 11405, 20977, 21054, 20977,
                    21230, lcSettlement, 11405, 20977, 21230, lcSettlement1, 11781, 20977, 19703, 21360, 21407, 9930, 12499, 17855);
                lcFatal += Sqltext(19088, lcSettlement1, 11261, 18050, 18117, 19232, 18390, 19380, 18619);
                lcFatal += Sqltext(19088, lcSettlement, 11405, 18050, 18117, 18242, 18390, 18463, 18619);
                lcFatal += Sqltext(21448, 18050, 18117, 18874, 18390, 18977, 18619);
                lcFatal += Sqltext(17906, lcSettlement, 11405, 18050, 18117, 19232, 18390, 19380, 18619);
                lcFatal += Sqltext(17906, lcSettlement1, 11781, 18050, 18117, 18242, 18390, 18463, 18619);
                lcFatal += Sqltext(19536, 19593, 19654, 9807, 17855);
                lcFatal += Sqltext(19088, lcSettlement1, 11261, 20377, 19088, lcSettlement, 11405, 20377, 21638, 20126, 21882, 20126,
                    17906, lcSettlement, 11405, 19746, 17906, lcSettlement1, 11781, 19746, 19536, 19593, 19654, 168695);

                lcFatal += Sqltext(22360, 242518, 281475, 281564, 281653, 239909, 281746, lcSettlement, 281821, 281836, 11854, 11891, 281974,
                    239909, 281746, lcSettlement1, 281821, 281836, 11854, 11891, 282035);
                lcFatal += Sqltext(242690, 242822, 242927, 22986, 243022, 243095, 243216, 244179, 244236, 244341,
                    244450, 244567, 244668, 246586, 246635, 246742, 244765, 244828, 244933, 245022,
                    245131, 245236, 269770, 245413, 245524, 245639, 245764, 282096, 282179);
                // Caller codes are quote-doubled before insertion; a null code becomes empty
                // through ?. and Sqltext's Convert.ToString.
                lcFatal += Sqltext(282290, tcCashexchangecode?.Replace("'", "''"), 2174);
                lcFatal += Sqltext(282361, tcCashbooktypecode?.Replace("'", "''"), 2174);
                lcFatal += Sqltext(282430, 282547, 245867, 245956, 246094);
                lcFatal += Sqltext(246244, loLdcommon.gcFinancialyear, 2174);
                lcFatal += Sqltext(282620, 282762);
                lcFatal += Sqltext(282908, tcCashexchangecode?.Replace("'", "''"), 2174);
                lcFatal += Sqltext(283021, loLdcommon.gcFinancialyear, 2174);
                lcFatal += Sqltext(246337, 246384, 246489, 246841, 246892, 247001, 247106, 247155, 247262, 247365,
                    247486, 247537, 247646);
                lcFatal += Sqltext(26533, loLdcommon.gcFirmnumber, 26596);
                lcFatal += Sqltext(247747);
                lcFatal += Sqltext(247917, tcExchangecode?.Replace("'", "''"), 2174);
                lcFatal += Sqltext(247988, tcBooktypecode?.Replace("'", "''"), 2174);
                // The settlement number and the branch condition built above go in here; an empty
                // branch condition adds nothing.
                lcFatal += Sqltext(248067, tnSettlement.ToString(), 27146, lcSubbranchhocode);
                lcFatal += Sqltext(63394, 283122);
                // The close-out date condition is added unless both the client and scrip filters
                // are given; the date is formatted with a stored pattern.
                if (string.IsNullOrEmpty(tcClientfilter) || string.IsNullOrEmpty(tcScripfilter))
                {
                    lcFatal += Sqltext(248207, tdCloseoutdate.ToString(StringTable.GetString(108717)), 248278);
                }
                lcFatal += Sqltext(27146, lcLoadclientcondition, 27146, lcLoadscripcondition);
                lcFatal += Sqltext(283189, 248132, 27149, 27170, 103851, 27414, 103910, 27516, 104044, 248311,
                    27661, 27718, 280772, 281183, 281276, 281056, 281087, 283373, 280772, 280797,
                    280951, 281056, 281087, 283373, 76578, 248415);
                lcFatal += Sqltext(8759, 12028, lcSettlement, 11261, 8948, 12028, lcSettlement1, 11405, 8948, 16978, 8948,
                    12335, lcSettlement1, 11405, 8948, 12335, lcSettlement, 11781, 8948, 9021, 9060, 9103);
                lcFatal += Sqltext(17150, lcSettlement1, 11261, 9316, 17150, lcSettlement, 11405, 9316, 17288, 9316,
                    17472, lcSettlement, 11405, 9316, 17472, lcSettlement1, 11781, 9316, 9401, 9452, 248430, 58795);
                // Both modes end with the same four fragments; separate-file mode puts fragment
                // 248674 in front of them.
                if (tnSeperatefile == 0)
                {
                    lcFatal += Sqltext(248483, 248552, 97198, 248623);
                }
                else
                {
                    lcFatal += Sqltext(248674, 248483, 248552, 97198, 248623);
                }

                // The adapter is stored on loLdcommon so the finally block can dispose it on every
                // path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcFatal, loLdcommon.gcConn);

                loLdcommon.moDataadapter.Fill(loDtfocashsettle);

                #region Recordcount

                // An empty result returns null with the no-data message and creates no file.
                if (loDtfocashsettle.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Settlement Data Found ! ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loDtfocashsettle?.Rows?.Clear();
                    loDtfocashsettle?.Dispose();
                    loDsfinal = null;
                    loSw?.Dispose();
                    loSw = null;
                    lcFatal = null;
                    return null;
                }
                #endregion
                DataTable loDtemp = new DataTable();

                // The second query fills loDtemp, whose "filename" column gets one row per CSV
                // written; this table is returned as the second table of the set.
                lcFatal = StringTable.GetString(248735);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcFatal, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDtemp);
                string lcOldfilename = string.Empty;
                // The first file's suffix depends on the first row's file-type column: type 109245
                // gets _FinalFOC.csv, any other type stored suffix 283398. In separate mode the
                // name also carries the last row's aclient2, because the loop starts from that
                // row.
                if (System.Convert.ToString(loDtfocashsettle.Rows[0][StringTable.GetString(108001)]).Trim() == StringTable.GetString(109245))
                {
                    if (tnSeperatefile == 0)
                    {
                        // Files go under the CSVFile subfolder made above. The name is
                        // exchange_book_settlement[_client] plus a suffix, for example
                        // NSE_FO_5_FinalFOC.csv.
                        lcOldfilename = lcFilename + "\\CSVFile\\" + tcExchangecode.Trim() + "_" +
                            tcBooktypecode.Trim() + "_" + tnSettlement.ToString() +
                            "_FinalFOC.csv";
                    }
                    else
                    {
                        lcOldfilename = lcFilename + "\\CSVFile\\" + tcExchangecode.Trim() + "_" +
                            tcBooktypecode.Trim() + "_" + tnSettlement.ToString() + "_" +
                            System.Convert.ToString(loDtfocashsettle.Rows[loDtfocashsettle.Rows.Count - 1]["aclient2"]).Trim() + "_FinalFOC.csv";
                    }
                }
                else
                {
                    if (tnSeperatefile == 0)
                    {
                        lcOldfilename = lcFilename + "\\CSVFile\\" + tcExchangecode.Trim() + "_" +
                            tcBooktypecode.Trim() + "_" + tnSettlement.ToString() +
                            StringTable.GetString(283398);
                    }
                    else
                    {
                        lcOldfilename = lcFilename + "\\CSVFile\\" + tcExchangecode.Trim() + "_" +
                            tcBooktypecode.Trim() + "_" + tnSettlement.ToString() + "_" +
                            System.Convert.ToString(loDtfocashsettle.Rows[loDtfocashsettle.Rows.Count - 1]["aclient2"]).Trim() + StringTable.GetString(283398);
                    }
                }

                // An existing file with the same name is removed before the writer is opened.
                if (File.Exists(lcOldfilename))
                {
                    File.Delete(lcOldfilename);
                }

                DataRow loDr = loDtemp.NewRow();
                loDr["filename"] = lcOldfilename;
                loDtemp.Rows.Add(loDr);



                // The quotes are part of the value and are written as-is into each first-layout
                // line.
                string lcMargin = tnClearingmember == 1 ? "'RiskMargin'" : "'1'";

                int lnSrno = 1;
                bool llAnyrecordexport = false;
                loSw = new StreamWriter(lcOldfilename);
                // Starting from the last row's client means the first row visited never triggers a
                // file switch.
                string lcContract = Convert.ToString(loDtfocashsettle.Rows[loDtfocashsettle.Rows.Count - 1]["aclient2"]);
                // Rows are walked from last to first, so the file name chosen before the loop uses
                // the last row's aclient2 to match the first client written. lnSrno is incremented
                // after each written line, so serial numbers in the file run 1, 2, 3.
                for (int lki = loDtfocashsettle.Rows.Count - 1; lki >= 0; lki--)
                {
                    // In separate mode each change of aclient2 closes the current file, opens one
                    // named with the new client and the current row's file type, and adds its path
                    // to loDtemp. Rows of one client are expected to be adjacent; a client that
                    // appears again later gets its file recreated from empty. lnSrno is not reset,
                    // so numbering continues across files.
                    if (tnSeperatefile == 1)
                    {
                        if (lcContract != Convert.ToString(loDtfocashsettle.Rows[lki]["aclient2"]))
                        {
                            if (loSw != null)
                            {
                                loSw.Close();
                            }

                            lcContract = Convert.ToString(loDtfocashsettle.Rows[lki]["aclient2"]);

                            if (Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(108001)]).Trim() == StringTable.GetString(109245))
                            {
                                lcOldfilename = lcFilename + "\\CSVFile\\" + tcExchangecode.Trim() + "_" +
                                    tcBooktypecode.Trim() + "_" + tnSettlement.ToString() + "_" +
                                    lcContract.Trim() + "_FinalFOC.csv";
                            }
                            else
                            {
                                lcOldfilename = lcFilename + "\\CSVFile\\" + tcExchangecode.Trim() + "_" +
                                    tcBooktypecode.Trim() + "_" + tnSettlement.ToString() + "_" +
                                    lcContract.Trim() + StringTable.GetString(283398);
                            }

                            loDr = loDtemp.NewRow();
                            loDr["filename"] = lcOldfilename;
                            loDtemp.Rows.Add(loDr);

                            loSw = new StreamWriter(lcOldfilename);
                        }
                    }

                    // Rows with a zero TRADEAMT are skipped, write nothing and do not count toward
                    // llAnyrecordexport.
                    if (Convert.ToDouble(loDtfocashsettle.Rows[lki]["TRADEAMT"]) != 0)
                    {
                        llAnyrecordexport = true;

                        string lcTrantype = string.Empty;
                        // lcTrantype takes BUYAMOUNT, or the column named by id 248922 when
                        // BUYAMOUNT is zero. If both are zero the whole export stops with an error
                        // naming ACLIENT1; lines already written stay in the closed file.
                        if (Convert.ToDouble(loDtfocashsettle.Rows[lki]["BUYAMOUNT"]) == 0)
                        {
                            lcTrantype = Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(248922)]);
                            if (Convert.ToDouble(loDtfocashsettle.Rows[lki][StringTable.GetString(248922)]) == 0)
                            {
                                if (loSw != null)
                                {
                                    loSw.Close();
                                }

                                loLdcommon.gcErrormessage = "FOC File Entry Doesn't Exists For Client : " + Convert.ToString(loDtfocashsettle.Rows[lki]["ACLIENT1"]) + StringTable.GetString(27146);

                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loDtfocashsettle?.Rows?.Clear();
                                loDtfocashsettle?.Dispose();
                                loDtemp?.Rows?.Clear();
                                loDtemp?.Dispose();
                                loDsfinal = null;
                                loSw?.Dispose();
                                loSw = null;
                                return null;
                            }
                        }
                        else
                        {
                            lcTrantype = Convert.ToString(loDtfocashsettle.Rows[lki]["BUYAMOUNT"]);
                        }

                        string lcTType = string.Empty;
                        string lcFiletype = Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(108001)]).Trim();
                        // Rows of file type 109245 use the first layout and rows of type 248852
                        // the second; a row of any other type counts as exported but writes no
                        // line.
                        if (lcFiletype == StringTable.GetString(109245))
                        {
                            double lnValue = Convert.ToDouble(loDtfocashsettle.Rows[lki]["BUYAMOUNT"]);

                            // The first character of BUYAMOUNT's text is compared with a stored
                            // string; on a match, TRADEAMT's sign alone picks 1 for positive and 2
                            // otherwise. Otherwise ATMCOD picks one of two opposite sign rules,
                            // and a code matching neither leaves lcTType empty in the line.
                            if (lnValue.ToString().Trim().Substring(0, 1) == StringTable.GetString(249035))
                            {
                                lcTType = Convert.ToDouble(loDtfocashsettle.Rows[lki]["TRADEAMT"]) > 0 ? "1" : "2";
                            }
                            else
                            {
                                string lcAtmcode = Convert.ToString(loDtfocashsettle.Rows[lki]["ATMCOD"]);
                                if (lcAtmcode == StringTable.GetString(271919))
                                {
                                    lcTType = Convert.ToDouble(loDtfocashsettle.Rows[lki]["TRADEAMT"]) < 0 ? "1" : "2";
                                }
                                else if (lcAtmcode == StringTable.GetString(271947))
                                {
                                    lcTType = Convert.ToDouble(loDtfocashsettle.Rows[lki]["TRADEAMT"]) > 0 ? "1" : "2";
                                }
                            }

                            // A missing ANETBUSINESS or ATICKERNAME stops the export with a
                            // message naming the scrip; the open file is closed and its written
                            // lines stay.
                            if (string.IsNullOrEmpty(Convert.ToString(loDtfocashsettle.Rows[lki]["ANETBUSINESS"])))
                            {
                                loLdcommon.gcErrormessage = "Script Isin is not found for scrip " + Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(108900)]) + StringTable.GetString(283456);

                                if (loSw != null)
                                {
                                    loSw.Close();
                                }

                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loDtfocashsettle?.Rows?.Clear();
                                loDtfocashsettle?.Dispose();
                                loDtemp?.Rows?.Clear();
                                loDtemp?.Dispose();
                                loDsfinal = null;
                                loSw?.Dispose();
                                loSw = null;

                                return null;
                            }

                            if (string.IsNullOrEmpty(Convert.ToString(loDtfocashsettle.Rows[lki]["ATICKERNAME"])))
                            {
                                loLdcommon.gcErrormessage = "Script Isin is not found for scrip " + Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(108900)]) + StringTable.GetString(283514);

                                if (loSw != null)
                                {
                                    loSw.Close();
                                }

                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loDtfocashsettle?.Rows?.Clear();
                                loDtfocashsettle?.Dispose();
                                loDtemp?.Rows?.Clear();
                                loDtemp?.Dispose();
                                loDsfinal = null;
                                loSw?.Dispose();
                                loSw = null;

                                return null;
                            }

                            // Writes one comma-separated first-layout line. The serial is padded
                            // to seven digits, so 12 becomes 0000012, and TRADEAMT is written
                            // without its sign, so -40 becomes 40; direction travels in lcTType.
                            // The last field is 1 when BUYAMOUNT is nonzero, else stored text
                            // 249035.
                            loSw.WriteLine(tdCloseoutdate.ToString(StringTable.GetString(235616)) +
                                lnSrno.ToString().PadLeft(7, '0') + ",O," + Convert.ToString(loDtfocashsettle.Rows[lki]["ANETBUSINESS"]) + "," +
                                Convert.ToString(loDtfocashsettle.Rows[lki]["ATICKERNAME"]) + "," + Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(108900)]) +
                                StringTable.GetString(283549) + lcMargin + StringTable.GetString(283568) + lcTType + "," +
                                Convert.ToString(Math.Abs(Convert.ToDouble(loDtfocashsettle.Rows[lki]["TRADEAMT"]))).Trim() + "," +
                                lcTrantype.Trim() + StringTable.GetString(249759) + Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(108828)]).Trim() + "," +
                                Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(283577)]).Trim() + StringTable.GetString(283616) +
                                tdCloseoutdate.ToString(StringTable.GetString(249179)) + StringTable.GetString(283631) +
                                tdCloseoutdate.ToString(StringTable.GetString(249179)) + StringTable.GetString(283631) +
                                tdCloseoutdate.ToString(StringTable.GetString(235616)) + lnSrno.ToString().PadLeft(7, '0') + StringTable.GetString(283652) +
                                tdCloseoutdate.ToString(StringTable.GetString(249179)) + StringTable.GetString(283631) +
                                Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(249997)]) + "," +
                                Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(283663)]) + "," +
                                Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(283684)]) + "," +
                                (Convert.ToDouble(loDtfocashsettle.Rows[lki]["BUYAMOUNT"]) != 0 ? "1" : StringTable.GetString(249035)) + ",");
                            // The serial advances only after a written line, so skipped rows leave
                            // no gaps.
                            lnSrno++;
                        }
                        else if (lcFiletype == StringTable.GetString(248852))
                        {
                            double lnValue = Convert.ToDouble(loDtfocashsettle.Rows[lki]["BUYAMOUNT"]);

                            // Same direction rule as the first layout, but the two results are
                            // stored strings 248852 and 249514 instead of 1 and 2.
                            if (lnValue.ToString().Trim().Substring(0, 1) == StringTable.GetString(249035))
                            {
                                lcTType = Convert.ToDouble(loDtfocashsettle.Rows[lki]["TRADEAMT"]) > 0 ? StringTable.GetString(248852) : StringTable.GetString(249514);
                            }
                            else
                            {
                                string lcAtmcode = Convert.ToString(loDtfocashsettle.Rows[lki]["ATMCOD"]);
                                if (lcAtmcode == StringTable.GetString(271919))
                                {
                                    lcTType = Convert.ToDouble(loDtfocashsettle.Rows[lki]["TRADEAMT"]) < 0 ? StringTable.GetString(248852) : StringTable.GetString(249514);
                                }
                                else if (lcAtmcode == StringTable.GetString(271947))
                                {
                                    lcTType = Convert.ToDouble(loDtfocashsettle.Rows[lki]["TRADEAMT"]) > 0 ? StringTable.GetString(248852) : StringTable.GetString(249514);
                                }
                            }

                            // Only the column named by id 283705 is required for this layout; if
                            // it is empty the export stops.
                            if (string.IsNullOrEmpty(Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(283705)])))
                            {
                                loLdcommon.gcErrormessage = "Script Isin is not found for scrip " + Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(108900)]) + StringTable.GetString(283730);

                                if (loSw != null)
                                {
                                    loSw.Close();
                                }

                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loDtfocashsettle?.Rows?.Clear();
                                loDtfocashsettle?.Dispose();
                                loDtemp?.Rows?.Clear();
                                loDtemp?.Dispose();
                                loDsfinal = null;
                                loSw?.Dispose();
                                loSw = null;
                                return null;
                            }

                            // lcTrantype is multiplied by 100 before writing, so 12.5 becomes
                            // 1250, and it must parse as a number here or the catch takes over.
                            // The serial is written unpadded in this layout.
                            loSw.WriteLine(string.Concat(new string[]
                            {
                                Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(283767)]).Trim(),
                                StringTable.GetString(283792),
                                Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(108900)]).Trim(),
                                StringTable.GetString(283792),
                                tdCloseoutdate.ToString(StringTable.GetString(283795)),
                                lnSrno.ToString().Trim(),
                                StringTable.GetString(283792),
                                (Convert.ToDouble(lcTrantype) * 100).ToString().Trim(),
                                StringTable.GetString(283792),
                                Convert.ToString(Math.Abs(Convert.ToDouble(loDtfocashsettle.Rows[lki]["TRADEAMT"]))).Trim(),
                                StringTable.GetString(283812),
                                tdCloseoutdate.ToString(StringTable.GetString(283841)),
                                StringTable.GetString(283792),
                                Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(108828)]).Trim(),
                                StringTable.GetString(283792),
                                lcTType,
                                StringTable.GetString(283862),
                                tdCloseoutdate.ToString(StringTable.GetString(283795)),
                                lnSrno.ToString().Trim(),
                                StringTable.GetString(283869),
                                Convert.ToString(loDtfocashsettle.Rows[lki][StringTable.GetString(249997)])
                            }));
                            lnSrno++;
                        }
                    }
                }
                // Marks the filled rows unchanged before the table is returned to the caller.
                loDtfocashsettle.AcceptChanges();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Closes the last file opened, which in separate mode is the one for the final
                // client.
                if (loSw != null)
                {
                    loSw.Close();
                }

                loDsfinal.Tables.Add(loDtfocashsettle);
                loDsfinal.Tables.Add(loDtemp);


                // If no row had a nonzero TRADEAMT, the files created above stay on disk, possibly
                // empty, and null is returned with the no-data message.
                if (!llAnyrecordexport)
                {
                    loLdcommon.gcErrormessage = "No Settlement Data Found ! ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loDtfocashsettle?.Rows?.Clear();
                    loDtfocashsettle?.Dispose();
                    loDtemp?.Rows?.Clear();
                    loDtemp?.Dispose();
                    loDsfinal = null;
                    return null;
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcFatal = null;
                loSw?.Dispose();
                loSw = null;

                loDr = null;
                return loDsfinal;

            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                if (Regex.IsMatch(ex.StackTrace, "line [0-9]+") == true)
                {
                    if (Regex.Match(ex.StackTrace, "line [0-9]+").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(Regex.Match(ex.StackTrace, "line [0-9]+").Value.Substring(5));
                    }
                }


                loLdcommon.gcErrormessage = "Error Msg: " + ex.Message + System.Environment.NewLine +
                    "Error Method: " + MethodBase.GetCurrentMethod().Name + " line " + lnLinenumber.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }


                // The log receives the stack trace, the message built above, the firm number, user
                // id joined with login address, and whatever query text lcFatal held when the
                // exception was thrown.
                loLdcommon.WriteToErrorLog(StringTable.GetString(283882), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
                    loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcFatal);

                // Closes a half-written file so its handle is released; the content written so far
                // is kept.
                if (loSw != null)
                {
                    loSw.Close();
                }
                loSw?.Dispose();
                loSw = null;

                return null;

            }
            finally
            {
                // moDataadapter is null here if the method returned before any query was run on a
                // call after an earlier one released it.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and cleared on every exit, including the early
                // returns, so a new open connection must be assigned to loLdcommon before the next
                // call.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
                
            }
        }

    }

}
