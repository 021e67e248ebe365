/*
 * Builds one comma-separated output text file from a PS03 and a PS04 input file and returns the
 * loaded tables in a DataSet, or null with loLdcommon.gcErrormessage set when any step fails.
 * Ps04Filegeneration runs in a fixed order. It checks the shared Oracle connection and the process
 * bitness, reads the exchange parameters and custodian master, parses both files into one table,
 * then either rewrites every row into the output file or matches the rows against a large ledger
 * query. The connection and adapter on loLdcommon are shared with the caller, and the finally
 * block releases them on every path. EscapeLiteral doubles single quotes before caller values are
 * spliced into SQL text.
 */
using System;
using System.Data;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using EmbeddedResources;


namespace tranpluspos
{
    public partial class tranposplus : BLL.BllDisposable
    {
        #region PS04 FILE GENERATION

        /// <summary>
        /// Returns a DataSet holding the parsed trade rows and a setup table whose added row
        /// carries pr_filepath, the path of the written file. In ledger mode the DataSet also holds
        /// the ledger query result, added ahead of the other two tables. Every failure returns null
        /// and leaves the reason in loLdcommon.gcErrormessage, so a caller must test for null
        /// before reading tables. tnSimplymergefile set to 1 selects plain merging; any other value
        /// selects ledger matching. loLdcommon.gcConn must already be open when the method is
        /// called.
        /// </summary>
        public DataSet Ps04Filegeneration(int tnSimplymergefile, DateTime tdCloseoutdate, LdAddon.ldclasslibrary loLdAddon, String tcExchangecode,
                                                 String tcBooktypecode, int tnSettlement, String tcPs03file, String tcPs04file, String tcFilepath,
                                                  Ldcommon.ldclasslibrary loLdcommon, Ldmasters.ldclasslibrary loLdmasters)
        {
            // Both stream variables start as null so that each early exit can call ?.Dispose() on
            // them whether or not a file was ever opened.
            System.IO.StreamWriter loStreamwrite = null;
            System.IO.StreamReader loStreamread = null;
            // lcSystemdate holds each SQL text as it is built and run. It is also passed to
            // WriteToErrorLog, so the log records whichever query text was built last before a
            // failure.
            String lcSystemdate = String.Empty;
            // loDs1 is filled only on the success path. Every early return hands back null rather
            // than a partly filled DataSet.
            DataSet loDs1 = new DataSet();
            try
            {
                // A connection that is not open ends the run here. The finally block still runs
                // after this return and disposes gcConn, so the caller must supply a fresh
                // connection before calling again.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Unable to connect your oracle server / please check your service is started";
                    return null;
                }
                // On a 64-bit OS the method refuses to run inside a 32-bit process. The connection
                // is closed before returning, and the finally block then disposes it.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please set 64 bit process setting to 'x64' from project properties / Build";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Only row 0 of this exchange parameter table is used later. po_closeth gates the
                // run, pb_broker1 serves as the broker code that rows are compared with, and one
                // more column, named through the string table, is written into ledger-mode output
                // lines.
                DataTable loTable = loLdAddon.getExchangeparameter(1, 1, "", "", "A", StringTable.GetString(272238), tcExchangecode, "", loLdcommon);

                // A successful lookup is expected to leave gcErrormessage starting with "OK".
                // Substring(0, 2) throws on a message shorter than two characters, and the catch
                // block turns that into the generic error message instead.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    // Each early exit repeats this sequence. It closes the connection, disposes
                    // the tables created so far and nulls the locals. Streams are still null at
                    // this point, so their ?.Dispose() calls do nothing.
                    loTable?.Dispose();
                    loTable = null;
                    loStreamwrite?.Dispose();
                    loStreamwrite = null;
                    loStreamread?.Dispose();
                    loStreamread = null;
                    lcSystemdate = null;
                    return null;
                }

                // An empty result means the exchange code has no parameter row. Without this
                // check, the read of Rows[0] below would throw IndexOutOfRangeException.
                if (loTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Exchange parameter not available for exchange code : " + tcExchangecode;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loTable?.Dispose();
                    loTable = null;
                    loStreamwrite?.Dispose();
                    loStreamwrite = null;
                    loStreamread?.Dispose();
                    loStreamread = null;
                    lcSystemdate = null;
                    return null;
                }
                // A zero po_closeth ends the run with a message and no file. Convert.ToInt16
                // throws on a DBNull or non-numeric value, and that exception is handled by the
                // catch block.
                if (Convert.ToInt16(loTable.Rows[0]["po_closeth"]) == 0)
                {
                    loLdcommon.gcErrormessage = "No need to close close out file for exchange code : " + tcExchangecode;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loTable?.Dispose();
                    loTable = null;
                    loStreamwrite?.Dispose();
                    loStreamwrite = null;
                    loStreamread?.Dispose();
                    loStreamread = null;
                    lcSystemdate = null;
                    return null;
                }
                //
                if (String.IsNullOrEmpty(tcPs03file))
                {
                    loLdcommon.gcErrormessage = "PS03/ Trading file not generated / please make sure the file is generated properly or not";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loTable?.Dispose();
                    loTable = null;
                    loStreamwrite?.Dispose();
                    loStreamwrite = null;
                    loStreamread?.Dispose();
                    loStreamread = null;
                    lcSystemdate = null;
                    return null;
                }
                if (String.IsNullOrEmpty(tcPs04file))
                {
                    loLdcommon.gcErrormessage = "PS04/ Transfer Credit-Debit file not generated / please make sure the file is generated properly or not";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loTable?.Dispose();
                    loTable = null;
                    loStreamwrite?.Dispose();
                    loStreamwrite = null;
                    loStreamread?.Dispose();
                    loStreamread = null;
                    lcSystemdate = null;
                    return null;
                }
                // File.Exists returns false for a missing file and also for a path the process
                // cannot access, so either case ends up with the same "not available" message.
                if (!System.IO.File.Exists(tcPs03file))
                {
                    loLdcommon.gcErrormessage = "PS03/ Trading file " + tcPs03file.Trim() + " not available";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loTable?.Dispose();
                    loTable = null;
                    loStreamwrite?.Dispose();
                    loStreamwrite = null;
                    loStreamread?.Dispose();
                    loStreamread = null;
                    lcSystemdate = null;
                    return null;
                }
                if (!System.IO.File.Exists(tcPs04file))
                {
                    loLdcommon.gcErrormessage = "PS04/ Transfer Credit-Debit file " + tcPs04file.Trim() + " not available";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loTable?.Dispose();
                    loTable = null;
                    loStreamwrite?.Dispose();
                    loStreamwrite = null;
                    loStreamread?.Dispose();
                    loStreamread = null;
                    lcSystemdate = null;
                    return null;
                }
                //
                String lcFilepath;
                // A blank or whitespace-only tcFilepath means the system temp folder is used. A
                // null tcFilepath makes Trim throw, and that is reported through the catch block.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }
                // The output folder is created when it is missing. If creation fails, the error is
                // logged with the stack trace and the method returns null. At this point
                // lcSystemdate is still empty, so the log carries no query text.
                if (!System.IO.Directory.Exists(lcFilepath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception loException)
                    {
                        loLdcommon.gcErrormessage = "Folder " + lcFilepath + " not available";
                        loLdcommon.WriteToErrorLog("DORRARIX-TRANPLUS-POS", loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(27146), lcSystemdate);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                //

                // Collect custodian master
                DataTable loCustodian;
                Int32 lnQuerytype = 1;
                // The custodian master is read through loLdmasters with fixed arguments. The
                // result is used only in merge mode, to look up a replacement isin value for each
                // row.
                loCustodian = loLdmasters.getCustodianmaster(lnQuerytype, 1, "C", "", "", loLdcommon);

                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loTable?.Dispose();
                    loTable = null;
                    loCustodian?.Dispose();
                    loCustodian = null;
                    loStreamwrite?.Dispose();
                    loStreamwrite = null;
                    loStreamread?.Dispose();
                    loStreamread = null;
                    lcSystemdate = null;
                    return null;
                }

                // The two-column primary key makes Rows.Find work on the pair (cst_code,
                // cp_xvalue). If the master holds two rows with the same pair, setting the key
                // throws, and the run ends in the catch block.
                loCustodian.PrimaryKey = new DataColumn[] { loCustodian.Columns["cst_code"], loCustodian.Columns["cp_xvalue"] };

                //
                DataTable loTable2 = new DataTable();
                // The first query text is built from string table entries. Its result fills
                // loTable2, so it must supply every column that the parsing loops assign by name,
                // or those assignments throw. Any rows the query returns stay in the table ahead
                // of the file rows.
                lcSystemdate = string.Empty;
                lcSystemdate = StringTable.GetString(272762);
                lcSystemdate = lcSystemdate + StringTable.GetString(272829);
                lcSystemdate = lcSystemdate + StringTable.GetString(272894);
                lcSystemdate = lcSystemdate + StringTable.GetString(272959);
                lcSystemdate = lcSystemdate + StringTable.GetString(273024);
                lcSystemdate = lcSystemdate + StringTable.GetString(273091);
                lcSystemdate = lcSystemdate + StringTable.GetString(273158);
                lcSystemdate = lcSystemdate + StringTable.GetString(234385);
                lcSystemdate = lcSystemdate + StringTable.GetString(273223);
                lcSystemdate = lcSystemdate + StringTable.GetString(273292);
                lcSystemdate = lcSystemdate + StringTable.GetString(273355);
                lcSystemdate = lcSystemdate + StringTable.GetString(29499);
                lcSystemdate = lcSystemdate + StringTable.GetString(273426);
                lcSystemdate = lcSystemdate + StringTable.GetString(273497);
                lcSystemdate = lcSystemdate + StringTable.GetString(273540);
                lcSystemdate = lcSystemdate + StringTable.GetString(273587);
                lcSystemdate = lcSystemdate + StringTable.GetString(273638);
                lcSystemdate = lcSystemdate + StringTable.GetString(273687);
                lcSystemdate = lcSystemdate + StringTable.GetString(273740);
                lcSystemdate = lcSystemdate + StringTable.GetString(273787);
                lcSystemdate = lcSystemdate + StringTable.GetString(273838);
                lcSystemdate = lcSystemdate + StringTable.GetString(273887);
                lcSystemdate = lcSystemdate + StringTable.GetString(273940);
                lcSystemdate = lcSystemdate + StringTable.GetString(273987);
                lcSystemdate = lcSystemdate + StringTable.GetString(274038);
                lcSystemdate = lcSystemdate + StringTable.GetString(274087);
                lcSystemdate = lcSystemdate + StringTable.GetString(274140);
                lcSystemdate = lcSystemdate + StringTable.GetString(274177);
                lcSystemdate = lcSystemdate + StringTable.GetString(274216);
                lcSystemdate = lcSystemdate + StringTable.GetString(274263);
                lcSystemdate = lcSystemdate + StringTable.GetString(274314);
                lcSystemdate = lcSystemdate + StringTable.GetString(274363);
                lcSystemdate = lcSystemdate + StringTable.GetString(274416);
                lcSystemdate = lcSystemdate + StringTable.GetString(274463);
                lcSystemdate = lcSystemdate + StringTable.GetString(274512);
                lcSystemdate = lcSystemdate + StringTable.GetString(274553);
                lcSystemdate = lcSystemdate + StringTable.GetString(274604);
                lcSystemdate = lcSystemdate + StringTable.GetString(274649);
                lcSystemdate = lcSystemdate + StringTable.GetString(235566);

                // The adapter is stored on loLdcommon rather than in a local. Each later query
                // replaces it, and the finally block disposes whichever adapter is stored there
                // last.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSystemdate, loLdcommon.gcConn);
                int sd = loLdcommon.moDataadapter.Fill(loTable2);
                DataRow loRow = null;

                // PS03 is read completely before PS04 is opened. As a result, PS03 rows always
                // come before PS04 rows in loTable2, in the returned table and in the output file.
                loStreamread = System.IO.File.OpenText(tcPs03file);
                while (loStreamread.Peek() != -1)
                {
                    // The split is a plain split on commas with no quote handling. A field that
                    // contains a comma therefore yields more than 37 parts and stops the whole run
                    // at the length check.
                    string[] laStringvalue = loStreamread.ReadLine().Split(',');
                    // Every line must split into exactly 37 fields, and a single bad line aborts
                    // the run. A blank line splits into one field and fails this check too.
                    if (laStringvalue.Length != 37)
                    {
                        loStreamread.Close();
                        loLdcommon.gcErrormessage = "PS03/ Trading file uploaded date / closeout date wrongly(" + tcExchangecode.Trim() + ") /contact Rallelix helpdesk";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loTable2?.Dispose();
                        loTable2 = null;
                        loTable?.Dispose();
                        loTable = null;
                        loCustodian?.Dispose();
                        loCustodian = null;
                        loStreamwrite?.Dispose();
                        loStreamwrite = null;
                        loStreamread?.Dispose();
                        loStreamread = null;
                        lcSystemdate = null;
                        return null;
                    }
                    //
                    loRow = loTable2.NewRow();
                    // Field 0 is parsed with Convert.ToDateTime, which uses the current culture,
                    // and then compared for exact equality with tdCloseoutdate, time of day
                    // included. For example, a file date of midnight does not equal a closeout
                    // date that carries 10:30, so the run stops.
                    if (Convert.ToDateTime(laStringvalue[0]) != tdCloseoutdate)
                    {
                        loStreamread.Close();
                        loLdcommon.gcErrormessage = "PS03/ Trading file uploaded date wrongly(" + tcExchangecode.Trim() + ") , closeout date (" + tdCloseoutdate.ToString();
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loTable2?.Dispose();
                        loTable2 = null;
                        loTable?.Dispose();
                        loTable = null;
                        loCustodian?.Dispose();
                        loCustodian = null;
                        loStreamwrite?.Dispose();
                        loStreamwrite = null;
                        loStreamread?.Dispose();
                        loStreamread = null;
                        lcSystemdate = null;
                        return null;
                    }
                    // The 37 fields map by position to named columns, starting at index 0 for
                    // fn_closeoutdate and ending at index 36 for depclnid. The DataTable converts
                    // each string to its column's type, so a value that does not fit that type
                    // throws and is reported through the catch block.
                    loRow["fn_closeoutdate"] = laStringvalue[0];
                    loRow["trandate"] = laStringvalue[1];
                    loRow["trantime"] = laStringvalue[2];
                    loRow["trancode"] = laStringvalue[3];
                    loRow["accpcode"] = laStringvalue[4];
                    loRow["scripcode"] = laStringvalue[5];
                    loRow["exch"] = laStringvalue[6];		//Exchange code
                    loRow["isin"] = laStringvalue[7];
                    loRow["buysell"] = laStringvalue[8];
                    loRow["trdqty"] = laStringvalue[9];
                    loRow["grosrate"] = laStringvalue[10];
                    loRow["brkrate"] = laStringvalue[11];
                    loRow["brkamt"] = laStringvalue[12];
                    loRow["sebiamt"] = laStringvalue[13];
                    loRow["srvcamt"] = laStringvalue[14];
                    loRow["stampamt"] = laStringvalue[15];
                    loRow["stt"] = laStringvalue[16];
                    loRow["trdsamt"] = laStringvalue[17];     //Trade settamount
                    loRow["brktyp"] = laStringvalue[18];
                    loRow["cntno"] = laStringvalue[19];
                    loRow["trdamt"] = laStringvalue[20];
                    loRow["nettrdamt"] = laStringvalue[21];
                    loRow["clsstat"] = laStringvalue[22];
                    loRow["exptax"] = laStringvalue[23];
                    loRow["hldflg"] = laStringvalue[24];
                    loRow["bpamt"] = laStringvalue[25];
                    loRow["refno"] = laStringvalue[26];
                    loRow["remks"] = laStringvalue[27];
                    loRow["trdbalqty"] = laStringvalue[28];
                    loRow["actrate"] = laStringvalue[29];     //Actual rate
                    loRow["srvctax1"] = laStringvalue[30];
                    loRow["srvctax2"] = laStringvalue[31];
                    loRow["stmtno"] = laStringvalue[32];     //Statement number
                    loRow["depfrmno"] = laStringvalue[33];    //Dependent firmnumber 
                    loRow["depgvcde"] = laStringvalue[34];    //Dependent custodian
                    loRow["depdpid"] = laStringvalue[35];     //Dependent depository      
                    loRow["depclnid"] = laStringvalue[36];    //Dependent clientid
                    //
                    loTable2.Rows.Add(loRow);
                }
                // The PS03 reader is closed before the same variable is reused for PS04, so the
                // first file handle is released before the second file is opened.
                if (loStreamread != null)
                {
                    loStreamread.Close();
                }

                // PS04 lines follow the same 37-field layout and the same closeout-date rule as
                // PS03 lines.
                loStreamread = System.IO.File.OpenText(tcPs04file);
                while (loStreamread.Peek() != -1)
                {
                    string[] laStringvalue = loStreamread.ReadLine().Split(',');
                    if (laStringvalue.Length != 37)
                    {
                        loStreamread.Close();
                        loLdcommon.gcErrormessage = "PS03/ Trading file uploaded date / closeout date wrongly(" + tcExchangecode.Trim() + ") /contact Rallelix helpdesk";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loTable2?.Dispose();
                        loTable2 = null;
                        loTable?.Dispose();
                        loTable = null;
                        loCustodian?.Dispose();
                        loCustodian = null;
                        loStreamwrite?.Dispose();
                        loStreamwrite = null;
                        loStreamread?.Dispose();
                        loStreamread = null;
                        lcSystemdate = null;
                        return null;
                    }
                    //
                    if (Convert.ToString(laStringvalue[4]).Trim() != Convert.ToString(loTable.Rows[0]["pb_broker1"]).Trim())
                    {
                        loRow = loTable2.NewRow();
                        if (Convert.ToDateTime(laStringvalue[0]) != tdCloseoutdate)
                        {
                            loStreamread.Close();
                            loLdcommon.gcErrormessage = "PS03/ Trading file uploaded date wrongly(" + tcExchangecode.Trim() + ") , closeout date (" + tdCloseoutdate.ToString();
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                        loRow["fn_closeoutdate"] = laStringvalue[0];
                        loRow["trandate"] = laStringvalue[1];
                        loRow["trantime"] = laStringvalue[2];
                        loRow["trancode"] = laStringvalue[3];
                        loRow["accpcode"] = laStringvalue[4];
                        loRow["scripcode"] = laStringvalue[5];
                        loRow["exch"] = laStringvalue[6];		//Exchange code
                        loRow["isin"] = laStringvalue[7];
                        loRow["buysell"] = laStringvalue[8];
                        loRow["trdqty"] = laStringvalue[9];
                        loRow["grosrate"] = laStringvalue[10];
                        loRow["brkrate"] = laStringvalue[11];
                        loRow["brkamt"] = laStringvalue[12];
                        loRow["sebiamt"] = laStringvalue[13];
                        loRow["srvcamt"] = laStringvalue[14];
                        loRow["stampamt"] = laStringvalue[15];
                        loRow["stt"] = laStringvalue[16];
                        loRow["trdsamt"] = laStringvalue[17];     //Trade settamount
                        loRow["brktyp"] = laStringvalue[18];
                        loRow["cntno"] = laStringvalue[19];
                        loRow["trdamt"] = laStringvalue[20];
                        loRow["nettrdamt"] = laStringvalue[21];
                        loRow["clsstat"] = laStringvalue[22];
                        loRow["exptax"] = laStringvalue[23];
                        loRow["hldflg"] = laStringvalue[24];
                        loRow["bpamt"] = laStringvalue[25];
                        loRow["refno"] = laStringvalue[26];
                        loRow["remks"] = laStringvalue[27];
                        loRow["trdbalqty"] = laStringvalue[28];
                        loRow["actrate"] = laStringvalue[29];     //Actual rate
                        loRow["srvctax1"] = laStringvalue[30];
                        loRow["srvctax2"] = laStringvalue[31];
                        loRow["stmtno"] = laStringvalue[32];     //Statement number
                        loRow["depfrmno"] = laStringvalue[33];    //Dependent firmnumber 
                        loRow["depgvcde"] = laStringvalue[34];    //Dependent custodian
                        loRow["depdpid"] = laStringvalue[35];     //Dependent depository      
                        loRow["depclnid"] = laStringvalue[36];    //Dependent clientid
                        //
                        loTable2.Rows.Add(loRow);
                    }
                }
                if (loStreamread != null)
                {
                    loStreamread.Close();
                }

                DataTable loParameter = new DataTable();
                // The setup table's rows and schema are loaded here. The output path is later
                // appended as a new row, so the table must have a pr_filepath column for that
                // assignment to succeed.
                lcSystemdate = "select * from setup";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSystemdate, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loParameter);

                // The value 1 selects plain merging of every parsed row into the output file. Any
                // other value takes the ledger branch, which filters rows and matches them against
                // the ledger query.
                if (tnSimplymergefile == 1)
                {
                    // Simple file merging
                    string psymchfile = string.Empty;
                    // The file name is built from the trimmed exchange code, book type and
                    // settlement number, joined to the folder with a forward slash. For example,
                    // folder "out", exchange "EX1 ", book "T" and settlement 12 give
                    // "out/tranconversionps04_EX1_T_12.txt".
                    psymchfile = lcFilepath + "/tranconversionps04_" + tcExchangecode.Trim() + "_" + tcBooktypecode.Trim() + "_" + tnSettlement.ToString() + ".txt";

                    // An existing file of the same name is deleted first, so each run replaces the
                    // previous output instead of adding to it.
                    if (File.Exists(psymchfile))
                    {
                        File.Delete(psymchfile);
                    }
                    // The output path is recorded as a new setup row, which returns it to the
                    // caller in the DataSet under pr_filepath.
                    loRow = loParameter.NewRow();
                    loRow["pr_filepath"] = psymchfile;
                    loParameter.Rows.Add(loRow);

                    // Create the new, empty data file.
                    loStreamwrite = new System.IO.StreamWriter(psymchfile);

                    for (int intLoopCounter1 = 0; intLoopCounter1 <= (loTable2.Rows.Count) - 1; intLoopCounter1++)
                    {
                        // isin is replaced by scripcode when the stored isin begins with "8" or
                        // when scripcode differs from pb_broker1. So a row keeps its isin only
                        // when scripcode equals the broker code and isin does not begin with "8".
                        // An empty isin makes Substring(0, 1) throw.
                        if (Convert.ToString(loTable2.Rows[intLoopCounter1]["isin"]).Substring(0, 1) == "8" || Convert.ToString(loTable2.Rows[intLoopCounter1]["scripcode"]).Trim() != Convert.ToString(loTable.Rows[0]["pb_broker1"]).Trim())
                        {
                            loTable2.Rows[intLoopCounter1]["isin"] = loTable2.Rows[intLoopCounter1]["scripcode"];
                        }

                        // The custodian lookup uses the pair (exchange code, scripcode) against
                        // the key set earlier. When a row is found, its cp_xvalue overrides
                        // whatever the previous step left in isin.
                        DataRow loRow1 = loCustodian.Rows.Find(new object[] { tcExchangecode, loTable2.Rows[intLoopCounter1]["scripcode"] });

                        if (loRow1 != null)
                        {
                            loTable2.Rows[intLoopCounter1]["isin"] = loRow1["cp_xvalue"];
                        }

                        // Each row is written as one line of 34 comma-separated values, with no
                        // quoting. trandate is not among the named columns written, and seven of
                        // the written columns are named through the string table. Convert.ToString
                        // turns DBNull into an empty field.
                        loStreamwrite.WriteLine(Convert.ToString(loTable2.Rows[intLoopCounter1]["fn_closeoutdate"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["trantime"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["trancode"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["accpcode"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["scripcode"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["exch"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["isin"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["buysell"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["trdqty"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["grosrate"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["brkrate"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["brkamt"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(275595)]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(275612)]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(275631)]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(275656)]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["trdsamt"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["brktyp"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["cntno"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["trdamt"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["nettrdamt"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(275679)]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(275700)]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["refno"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["remks"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(275725)]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["actrate"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["srvctax1"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["srvctax2"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["stmtno"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["depfrmno"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["depgvcde"]) + "," +
                                        Convert.ToString(loTable2.Rows[intLoopCounter1]["depdpid"]) + "," + Convert.ToString(loTable2.Rows[intLoopCounter1]["depclnid"]));
                    }
                    // The writer is closed here, before the shared cleanup below, so the file is
                    // flushed before the DataSet is returned.
                    if (loStreamwrite != null)
                    {
                        loStreamwrite.Close();
                    }
                }
                else
                {
                    for (int intLoopCounter1 = loTable2.Rows.Count - 1; intLoopCounter1 >= 0; intLoopCounter1--)
                    {
                        // Rows without a dependent client id that carry a refno or remks amount are
                        // kept for the ledger matching below; every other row is dropped.
                        if (Convert.ToDouble(loTable2.Rows[intLoopCounter1]["depclnid"]) == 0)
                        {
                            if (Convert.ToDouble(loTable2.Rows[intLoopCounter1]["refno"]) != 0 || Convert.ToDouble(loTable2.Rows[intLoopCounter1]["remks"]) != 0)
                            {
                                continue;
                            }
                        }
                        //
                        loTable2.Rows[intLoopCounter1].Delete();
                    }
                    // Rows that came from the first query were marked Deleted rather than removed.
                    // AcceptChanges removes them for good, so every later index runs over the kept
                    // rows only.
                    loTable2.AcceptChanges();

                    String lcdebitbal;
                    String lccreditbal;
                    String lcbranchqry;

                    // These two fixed codes are spliced into the ledger query at many points, each
                    // time between the same pairs of string table fragments. Changing either value
                    // changes every place it appears in the query.
                    lcdebitbal = "350577";
                    lccreditbal = "350583";
                    lcbranchqry = "";

                    // A branch filter is built only when gcBranchid begins with "A" and is not
                    // "A0000001". Any other branch id leaves lcbranchqry empty, so the ledger
                    // query is not limited by branch.
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                    {
                        if (loLdcommon.gcBranchid != "A0000001")
                        {
                            // When gnSubho is 1, the filter lists every sub-branch in
                            // gaSubbranchho. Otherwise it matches the single gcBranchcode against
                            // tc_branchcode.
                            if (loLdcommon.gnSubho == 1)
                            {
                                Int32 lnLoopcounter;
                                lcbranchqry = StringTable.GetString(2130);
                                // The list is built in order and stops at the first blank entry.
                                // Example: for entries "B1", "B2" and "", B1 is followed by a
                                // comma, and since the entry after B2 is blank, B2 is followed by
                                // ")" and the loop breaks. An empty array never enters the loop,
                                // leaving only the opening fragment.
                                for (lnLoopcounter = 0; lnLoopcounter <= loLdcommon.gaSubbranchho.Length - 1; lnLoopcounter++)
                                {
                                    // Each sub-branch value is passed through EscapeLiteral before
                                    // it is quoted, so an embedded single quote is doubled.
                                    lcbranchqry = lcbranchqry + " '" + EscapeLiteral(loLdcommon.gaSubbranchho[lnLoopcounter]) + StringTable.GetString(2174);
                                    if ((lnLoopcounter + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        // Trim is called on the next entry, so a null entry after
                                        // the current one throws rather than ending the list.
                                        if (loLdcommon.gaSubbranchho[lnLoopcounter + 1].Trim() != string.Empty)
                                        {
                                            lcbranchqry = lcbranchqry + ",";
                                        }
                                        else
                                        {
                                            lcbranchqry = lcbranchqry + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcbranchqry = lcbranchqry + ")";
                                    }
                                }
                            }
                            else
                            {
                                lcbranchqry = " and tc_branchcode = " + "'" + EscapeLiteral(loLdcommon.gcBranchcode) + StringTable.GetString(2174);
                            }
                        }
                    }

                    // The ledger query text is assembled piece by piece from string table entries.
                    // The values spliced in from outside are the two fixed codes, the financial
                    // year, the firm number, the exchange code, the book type, the settlement
                    // number, the branch filter and the closeout date.
                    DataTable loTable3 = new DataTable();
                    lcSystemdate = string.Empty;
                    lcSystemdate = lcSystemdate + StringTable.GetString(99832);
                    lcSystemdate = lcSystemdate + StringTable.GetString(110040);
                    lcSystemdate = lcSystemdate + StringTable.GetString(65640);
                    lcSystemdate = lcSystemdate + StringTable.GetString(65715);
                    lcSystemdate = lcSystemdate + StringTable.GetString(65780);
                    lcSystemdate = lcSystemdate + StringTable.GetString(65849);
                    lcSystemdate = lcSystemdate + StringTable.GetString(65922);
                    lcSystemdate = lcSystemdate + StringTable.GetString(65999);
                    lcSystemdate = lcSystemdate + StringTable.GetString(66080);
                    lcSystemdate = lcSystemdate + StringTable.GetString(66163);
                    lcSystemdate = lcSystemdate + StringTable.GetString(66262);
                    lcSystemdate = lcSystemdate + StringTable.GetString(66369);
                    lcSystemdate = lcSystemdate + StringTable.GetString(101697);
                    lcSystemdate = lcSystemdate + StringTable.GetString(66527);
                    lcSystemdate = lcSystemdate + StringTable.GetString(267294);
                    lcSystemdate = lcSystemdate + StringTable.GetString(29205);
                    lcSystemdate = lcSystemdate + StringTable.GetString(267381);
                    lcSystemdate = lcSystemdate + StringTable.GetString(110252);
                    lcSystemdate = lcSystemdate + StringTable.GetString(66916);
                    lcSystemdate = lcSystemdate + StringTable.GetString(67003);
                    lcSystemdate = lcSystemdate + StringTable.GetString(267460);
                    lcSystemdate = lcSystemdate + StringTable.GetString(67244);
                    lcSystemdate = lcSystemdate + StringTable.GetString(67323);
                    lcSystemdate = lcSystemdate + StringTable.GetString(67400);
                    lcSystemdate = lcSystemdate + StringTable.GetString(67513);
                    lcSystemdate = lcSystemdate + StringTable.GetString(67610);
                    lcSystemdate = lcSystemdate + StringTable.GetString(67703);
                    lcSystemdate = lcSystemdate + StringTable.GetString(67804);
                    lcSystemdate = lcSystemdate + StringTable.GetString(67913);
                    lcSystemdate = lcSystemdate + StringTable.GetString(68022);
                    lcSystemdate = lcSystemdate + StringTable.GetString(68139);
                    lcSystemdate = lcSystemdate + StringTable.GetString(275746);
                    lcSystemdate = lcSystemdate + StringTable.GetString(29619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(239909);
                    lcSystemdate = lcSystemdate + StringTable.GetString(239940);
                    lcSystemdate = lcSystemdate + StringTable.GetString(240100);
                    lcSystemdate = lcSystemdate + StringTable.GetString(240141);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11891);
                    lcSystemdate = lcSystemdate + StringTable.GetString(240180);
                    lcSystemdate = lcSystemdate + StringTable.GetString(267549);
                    lcSystemdate = lcSystemdate + StringTable.GetString(267711);
                    lcSystemdate = lcSystemdate + StringTable.GetString(267869);
                    lcSystemdate = lcSystemdate + StringTable.GetString(268001);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11105);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11138) + lcdebitbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11334);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11138) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11334);
                    lcSystemdate = lcSystemdate + StringTable.GetString(68271);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11334);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11658) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11334);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11658) + lcdebitbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11334);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11854);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11891);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11932);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11991);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12028) + lcdebitbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12028) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(16978);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12335) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12335) + lcdebitbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9021);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9060);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12460);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9930);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12499);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12602);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12651) + lcdebitbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12981);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13198);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12651) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12981);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13198);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(68441);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13667);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13768);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13877);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13667);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13768);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14035) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14177);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14323);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14035) + lcdebitbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14177);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14323);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14477);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14532);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14591);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9021);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12602);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12651) + lcdebitbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14638);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12651) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14638);
                    lcSystemdate = lcSystemdate + StringTable.GetString(68441);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14772);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13877);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14772);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14035) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14861);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14035) + lcdebitbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14861);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14477);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14532);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14591);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14995);
                    lcSystemdate = lcSystemdate + StringTable.GetString(241239);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11105);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11658) + lccreditbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11334);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11658) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11334);
                    lcSystemdate = lcSystemdate + StringTable.GetString(69027);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11334);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11138) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11334);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11138) + lccreditbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11334);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11854);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11891);
                    lcSystemdate = lcSystemdate + StringTable.GetString(15552);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11991);
                    lcSystemdate = lcSystemdate + StringTable.GetString(15650) + lccreditbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9732);
                    lcSystemdate = lcSystemdate + StringTable.GetString(15650) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9732);
                    lcSystemdate = lcSystemdate + StringTable.GetString(69197);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9732);
                    lcSystemdate = lcSystemdate + StringTable.GetString(15961) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9732);
                    lcSystemdate = lcSystemdate + StringTable.GetString(15961) + lccreditbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9732);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9807);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9848);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12460);
                    lcSystemdate = lcSystemdate + StringTable.GetString(16088);
                    lcSystemdate = lcSystemdate + StringTable.GetString(16121);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12602);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14035) + lccreditbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14177);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14323);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14035) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12981);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13198);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(69371);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13667);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13768);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(16474);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13667);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13768);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12651) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14177);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14323);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12651) + lccreditbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12793);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12858);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12981);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13127);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13198);
                    lcSystemdate = lcSystemdate + StringTable.GetString(13352);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14477);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14532);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14591);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9021);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12602);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14035) + lccreditbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14861);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14035) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14861);
                    lcSystemdate = lcSystemdate + StringTable.GetString(69371);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14772);
                    lcSystemdate = lcSystemdate + StringTable.GetString(16474);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14772);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12651) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14638);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12651) + lccreditbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14638);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14477);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14532);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14591);
                    lcSystemdate = lcSystemdate + StringTable.GetString(14995);
                    lcSystemdate = lcSystemdate + StringTable.GetString(241443);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8759);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12028) + lcdebitbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12028) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(16978);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12335) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12335) + lcdebitbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9021);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9060);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9103);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17150) + lccreditbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9316);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17150) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9316);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17288);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9316);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17472) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9316);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17472) + lccreditbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9316);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9401);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9452);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17610);
                    lcSystemdate = lcSystemdate + StringTable.GetString(11991);
                    lcSystemdate = lcSystemdate + StringTable.GetString(15961) + lcdebitbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9732);
                    lcSystemdate = lcSystemdate + StringTable.GetString(15961) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9732);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17681);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9732);
                    lcSystemdate = lcSystemdate + StringTable.GetString(15650) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9732);
                    lcSystemdate = lcSystemdate + StringTable.GetString(15650) + lcdebitbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9732);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9807);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9848);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12460);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9930);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12499);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17855);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17906) + lcdebitbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18050);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18117);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18242);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18390);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18463);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17906) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18050);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18117);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18242);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18390);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18463);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18684);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18050);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18117);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18874);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18390);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18977);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19088) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18050);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18117);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19232);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18390);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19380);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19088) + lcdebitbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18050);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18117);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19232);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18390);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19380);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19536);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19593);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19654);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19703);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17855);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17906) + lcdebitbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19746);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17906) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19746);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19882);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20126);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20217);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20126);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19088) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20377);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19088) + lcdebitbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20377);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19536);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19593);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19654);
                    lcSystemdate = lcSystemdate + StringTable.GetString(241647);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20847) + lccreditbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20977);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20847) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20977);
                    lcSystemdate = lcSystemdate + StringTable.GetString(21054);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20977);
                    lcSystemdate = lcSystemdate + StringTable.GetString(21230) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20977);
                    lcSystemdate = lcSystemdate + StringTable.GetString(21230) + lccreditbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20977);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19703);
                    lcSystemdate = lcSystemdate + StringTable.GetString(21360);
                    lcSystemdate = lcSystemdate + StringTable.GetString(21407);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9930);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12499);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17855);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19088) + lccreditbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18050);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18117);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19232);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18390);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19380);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19088) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18050);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18117);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18242);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18390);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18463);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(21448);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18050);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18117);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18874);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18390);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18977);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17906) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18050);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18117);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19232);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18390);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19380);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17906) + lccreditbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18050);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18117);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18242);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18390);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18463);
                    lcSystemdate = lcSystemdate + StringTable.GetString(18619);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19536);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19593);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19654);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9807);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17855);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19088) + lccreditbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20377);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19088) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20377);
                    lcSystemdate = lcSystemdate + StringTable.GetString(21638);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20126);
                    lcSystemdate = lcSystemdate + StringTable.GetString(21882);
                    lcSystemdate = lcSystemdate + StringTable.GetString(20126);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17906) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19746);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17906) + lccreditbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19746);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19536);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19593);
                    lcSystemdate = lcSystemdate + StringTable.GetString(19654);
                    lcSystemdate = lcSystemdate + StringTable.GetString(168695);
                    lcSystemdate = lcSystemdate + StringTable.GetString(22360);
                    lcSystemdate = lcSystemdate + StringTable.GetString(268159);
                    lcSystemdate = lcSystemdate + StringTable.GetString(268276);
                    lcSystemdate = lcSystemdate + StringTable.GetString(242690);
                    lcSystemdate = lcSystemdate + StringTable.GetString(268438);
                    lcSystemdate = lcSystemdate + StringTable.GetString(22901);
                    lcSystemdate = lcSystemdate + StringTable.GetString(22986);
                    lcSystemdate = lcSystemdate + StringTable.GetString(243022);
                    lcSystemdate = lcSystemdate + StringTable.GetString(243095);
                    lcSystemdate = lcSystemdate + StringTable.GetString(243216);
                    lcSystemdate = lcSystemdate + StringTable.GetString(268533);
                    lcSystemdate = lcSystemdate + StringTable.GetString(268602);
                    lcSystemdate = lcSystemdate + StringTable.GetString(268719);
                    lcSystemdate = lcSystemdate + StringTable.GetString(268840);
                    lcSystemdate = lcSystemdate + StringTable.GetString(268976);
                    lcSystemdate = lcSystemdate + StringTable.GetString(269087);
                    lcSystemdate = lcSystemdate + StringTable.GetString(269198);
                    lcSystemdate = lcSystemdate + StringTable.GetString(269307);
                    lcSystemdate = lcSystemdate + StringTable.GetString(244179);
                    lcSystemdate = lcSystemdate + StringTable.GetString(244236);
                    lcSystemdate = lcSystemdate + StringTable.GetString(269443);
                    lcSystemdate = lcSystemdate + StringTable.GetString(244450);
                    lcSystemdate = lcSystemdate + StringTable.GetString(269669);
                    lcSystemdate = lcSystemdate + StringTable.GetString(244668);
                    lcSystemdate = lcSystemdate + StringTable.GetString(244765);
                    lcSystemdate = lcSystemdate + StringTable.GetString(244828);
                    lcSystemdate = lcSystemdate + StringTable.GetString(244933);
                    lcSystemdate = lcSystemdate + StringTable.GetString(245022);
                    lcSystemdate = lcSystemdate + StringTable.GetString(245131);
                    lcSystemdate = lcSystemdate + StringTable.GetString(245236);
                    lcSystemdate = lcSystemdate + StringTable.GetString(269770);
                    lcSystemdate = lcSystemdate + StringTable.GetString(245413);
                    lcSystemdate = lcSystemdate + StringTable.GetString(269835);
                    lcSystemdate = lcSystemdate + StringTable.GetString(245639);
                    lcSystemdate = lcSystemdate + StringTable.GetString(245764);
                    lcSystemdate = lcSystemdate + StringTable.GetString(245867);
                    lcSystemdate = lcSystemdate + StringTable.GetString(245956);
                    lcSystemdate = lcSystemdate + StringTable.GetString(270154);
                    // The financial year comes from loLdcommon and passes through EscapeLiteral
                    // before it is placed between string table fragments.
                    lcSystemdate = lcSystemdate + StringTable.GetString(246244) + EscapeLiteral(loLdcommon.gcFinancialyear) + StringTable.GetString(2174);
                    lcSystemdate = lcSystemdate + StringTable.GetString(246337);
                    lcSystemdate = lcSystemdate + StringTable.GetString(246384);
                    lcSystemdate = lcSystemdate + StringTable.GetString(246489);
                    lcSystemdate = lcSystemdate + StringTable.GetString(246586);
                    lcSystemdate = lcSystemdate + StringTable.GetString(246635);
                    lcSystemdate = lcSystemdate + StringTable.GetString(246742);
                    lcSystemdate = lcSystemdate + StringTable.GetString(246841);
                    lcSystemdate = lcSystemdate + StringTable.GetString(246892);
                    lcSystemdate = lcSystemdate + StringTable.GetString(270304);
                    lcSystemdate = lcSystemdate + StringTable.GetString(247106);
                    lcSystemdate = lcSystemdate + StringTable.GetString(247155);
                    lcSystemdate = lcSystemdate + StringTable.GetString(270409);
                    lcSystemdate = lcSystemdate + StringTable.GetString(270512);
                    lcSystemdate = lcSystemdate + StringTable.GetString(247486);
                    lcSystemdate = lcSystemdate + StringTable.GetString(247537);
                    lcSystemdate = lcSystemdate + StringTable.GetString(247646);
                    lcSystemdate = lcSystemdate + StringTable.GetString(275876);
                    lcSystemdate = lcSystemdate + StringTable.GetString(26533) + loLdcommon.gcFirmnumber + StringTable.GetString(26596);
                    lcSystemdate = lcSystemdate + StringTable.GetString(248132);
                    lcSystemdate = lcSystemdate + StringTable.GetString(270633);
                    lcSystemdate = lcSystemdate + StringTable.GetString(270698);
                    lcSystemdate = lcSystemdate + StringTable.GetString(247747);
                    // The exchange code and book type are escaped and placed between fixed
                    // fragments. The settlement number is inserted through ToString, and the
                    // branch filter built above follows it directly.
                    lcSystemdate = lcSystemdate + StringTable.GetString(271012) + EscapeLiteral(tcExchangecode) + StringTable.GetString(2174);
                    lcSystemdate = lcSystemdate + StringTable.GetString(247988) + EscapeLiteral(tcBooktypecode) + StringTable.GetString(2174);
                    lcSystemdate = lcSystemdate + StringTable.GetString(271162) + tnSettlement.ToString() + StringTable.GetString(27146) + lcbranchqry;
                    // The closeout date is formatted with a format string taken from the string
                    // table before it goes into the query. Whatever text that format produces is
                    // what the query sees.
                    lcSystemdate = lcSystemdate + StringTable.GetString(271227) + tdCloseoutdate.ToString(StringTable.GetString(108717)) + StringTable.GetString(248278);
                    lcSystemdate = lcSystemdate + StringTable.GetString(27149);
                    lcSystemdate = lcSystemdate + StringTable.GetString(27170);
                    lcSystemdate = lcSystemdate + StringTable.GetString(271306);
                    lcSystemdate = lcSystemdate + StringTable.GetString(70692);
                    lcSystemdate = lcSystemdate + StringTable.GetString(70743);
                    lcSystemdate = lcSystemdate + StringTable.GetString(70788);
                    lcSystemdate = lcSystemdate + StringTable.GetString(70835);
                    lcSystemdate = lcSystemdate + StringTable.GetString(70880);
                    lcSystemdate = lcSystemdate + StringTable.GetString(103851);
                    lcSystemdate = lcSystemdate + StringTable.GetString(70931);
                    lcSystemdate = lcSystemdate + StringTable.GetString(70984);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71039);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71102);
                    lcSystemdate = lcSystemdate + StringTable.GetString(27414);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71169);
                    lcSystemdate = lcSystemdate + StringTable.GetString(271367);
                    lcSystemdate = lcSystemdate + StringTable.GetString(27516);
                    lcSystemdate = lcSystemdate + StringTable.GetString(271430);
                    lcSystemdate = lcSystemdate + StringTable.GetString(248311);
                    lcSystemdate = lcSystemdate + StringTable.GetString(27661);
                    lcSystemdate = lcSystemdate + StringTable.GetString(27718);
                    lcSystemdate = lcSystemdate + StringTable.GetString(271489);
                    lcSystemdate = lcSystemdate + StringTable.GetString(271552);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71330);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71383);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71436);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71507);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71570);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71631);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71696);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71765);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71834);
                    lcSystemdate = lcSystemdate + StringTable.GetString(271667);
                    lcSystemdate = lcSystemdate + StringTable.GetString(104297);
                    lcSystemdate = lcSystemdate + StringTable.GetString(71907);
                    lcSystemdate = lcSystemdate + StringTable.GetString(27773);
                    lcSystemdate = lcSystemdate + StringTable.GetString(27828);
                    lcSystemdate = lcSystemdate + StringTable.GetString(248415);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8759);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12028) + lcdebitbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12028) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(16978);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12335) + lccreditbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(12335) + lcdebitbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(8948);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9021);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9060);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9103);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17150) + lccreditbal + StringTable.GetString(11261);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9316);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17150) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9316);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17288);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9316);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17472) + lcdebitbal + StringTable.GetString(11405);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9316);
                    lcSystemdate = lcSystemdate + StringTable.GetString(17472) + lccreditbal + StringTable.GetString(11781);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9316);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9401);
                    lcSystemdate = lcSystemdate + StringTable.GetString(9452);
                    lcSystemdate = lcSystemdate + StringTable.GetString(248430);
                    lcSystemdate = lcSystemdate + StringTable.GetString(58795);
                    lcSystemdate = lcSystemdate + StringTable.GetString(271786);
                    lcSystemdate = lcSystemdate + StringTable.GetString(271845);
                    lcSystemdate = lcSystemdate + StringTable.GetString(97198);
                    lcSystemdate = lcSystemdate + StringTable.GetString(248623);

                    // Filling loTable3 replaces the adapter stored on loLdcommon. loTable3 is what
                    // the per-row matching below selects from.
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSystemdate, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loTable3);

                    // An empty ledger result ends the run with a message and no output file. This
                    // check runs after loTable2 has already been filtered, so nothing has been
                    // written yet.
                    if (loTable3.Rows.Count == 0)
                    {
                        loLdcommon.gcErrormessage = "No clients Ledger debit / credit transactions to process";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loTable3?.Dispose();
                        loTable3 = null;
                        loTable2?.Dispose();
                        loTable2 = null;
                        loParameter?.Dispose();
                        loParameter = null;
                        loTable?.Dispose();
                        loTable = null;
                        loCustodian?.Dispose();
                        loCustodian = null;
                        loStreamwrite?.Dispose();
                        loStreamwrite = null;
                        loStreamread?.Dispose();
                        loStreamread = null;
                        lcSystemdate = null;
                        //
                        return null;
                    }
                    // The matched lines go to the same output file as a merge, whose path is
                    // returned in the setup table under pr_filepath.
                    string psymchfile = lcFilepath + "/tranconversionps04_" + tcExchangecode.Trim() + "_" + tcBooktypecode.Trim() + "_" + tnSettlement.ToString() + ".txt";
                    loRow = loParameter.NewRow();
                    loRow["pr_filepath"] = psymchfile;
                    loParameter.Rows.Add(loRow);
                    loStreamwrite = new System.IO.StreamWriter(psymchfile);

                    for (int intLoopCounter1 = 0; intLoopCounter1 <= loTable2.Rows.Count - 1; intLoopCounter1++)
                    {
                        // A row goes down the allocation path only when its scripcode differs from
                        // pb_broker1 and converts to the Int32 value 0. Convert.ToInt32 requires
                        // scripcode to parse as an integer here; otherwise it throws and the run
                        // ends in the catch block.
                        if (Convert.ToString(loTable2.Rows[intLoopCounter1]["scripcode"]).Trim() != Convert.ToString(loTable.Rows[0]["pb_broker1"]).Trim())
                        {
                            if (Convert.ToInt32(loTable2.Rows[intLoopCounter1]["scripcode"]) == 0)
                            {
                                String lcPaytype = string.Empty;
                                double lnAmount = 0d;
                                String lcEntrytype = string.Empty;
                                // A positive refno selects the first pay type and entry type and
                                // is used as the amount. Otherwise a negative remks selects the
                                // second pair. A kept row with a negative refno and a positive
                                // remks matches neither case, so the amount stays 0, the while
                                // loop below never runs, and no line is written.
                                if (Convert.ToDouble(loTable2.Rows[intLoopCounter1]["refno"]) > 0)
                                {
                                    lcPaytype = StringTable.GetString(275955);
                                    lnAmount = Convert.ToDouble(loTable2.Rows[intLoopCounter1]["refno"]);
                                    lcEntrytype = StringTable.GetString(248852);
                                }
                                else if (Convert.ToDouble(loTable2.Rows[intLoopCounter1]["remks"]) < 0)
                                {
                                    lcPaytype = StringTable.GetString(275986);
                                    lnAmount = Convert.ToDouble(loTable2.Rows[intLoopCounter1]["remks"]);
                                    lcEntrytype = StringTable.GetString(249514);
                                }

                                String lcFilter = StringTable.GetString(276017) + Convert.ToString(loTable2.Rows[intLoopCounter1]["scripcode"]).Trim().PadRight(10, ' ')
                                                + StringTable.GetString(276042) + Convert.ToString(loTable2.Rows[intLoopCounter1]["trdqty"])
                                                + StringTable.GetString(276095) + Convert.ToDouble(loTable2.Rows[intLoopCounter1]["brkrate"]).ToString()
                                                + StringTable.GetString(276134) + Convert.ToString(loTable2.Rows[intLoopCounter1]["brkamt"]).Substring(0, 1)
                                                + StringTable.GetString(218555) + lcPaytype
                                                + StringTable.GetString(276201) + Convert.ToString(loTable2.Rows[intLoopCounter1]["grosrate"])
                                                + StringTable.GetString(510);

                                // Select returns the ledger rows matching the filter. The order of
                                // the returned rows decides which rows the amount is spread over
                                // first.
                                DataRow[] loFindrow = loTable3.Select(lcFilter);
                                if (loFindrow.Length == 0)
                                {
                                    // With no matching ledger rows, the row produces no output
                                    // line and the loop moves on to the next trade row.
                                    continue;
                                }

                                double lnAllocated = 0d;
                                int lnRowindex = 0;
                                // The loop runs until lnAllocated reaches lnAmount or the matched
                                // rows run out. Each pass writes one output line for
                                // loFindrow[lnRowindex] and then moves to the next row.
                                while (lnAllocated != lnAmount && lnRowindex <= loFindrow.Length - 1)
                                {
                                    double lnPortion = 0d;
                                    // The ledger amount is taken as an absolute value, so negative
                                    // ledger amounts still count toward the total.
                                    double lnRowamount = Math.Abs(Convert.ToDouble(loFindrow[lnRowindex][StringTable.GetString(108067)]));
                                    // Example: an amount of 500 with matched rows of 200, 250 and
                                    // 100 writes portions of 200, 250 and 50, and then stops. With
                                    // a negative amount such as -250, the first test fails at
                                    // once, so one line with a portion of -250 is written. If the
                                    // matched rows sum to less than the amount, every row is
                                    // written and the loop ends short of the amount.
                                    if (lnAllocated + lnRowamount <= lnAmount)
                                    {
                                        lnPortion = lnRowamount;
                                        lnAllocated += lnRowamount;
                                    }
                                    else
                                    {
                                        lnPortion = lnAmount - lnAllocated;
                                        lnAllocated = lnAmount;
                                    }

                                    // The output line takes its date, side, quantity and rates
                                    // from the trade row, the account and four further values from
                                    // the matched ledger row, and the codes from the exchange
                                    // parameter row. The portion goes into the debit or the credit
                                    // column according to the entry type, with 0 in the other. A
                                    // further field is the portion multiplied by a rate column of
                                    // the trade row.
                                    loStreamwrite.WriteLine(Convert.ToString(loTable2.Rows[intLoopCounter1]["fn_closeoutdate"]) + StringTable.GetString(271952) +
                                                Convert.ToString(loTable.Rows[0][StringTable.GetString(276228)]).Trim() + StringTable.GetString(271963) +
                                                Convert.ToString(loTable.Rows[0]["pb_broker1"]).Trim() + StringTable.GetString(271970) +
                                                Convert.ToString(loFindrow[lnRowindex][StringTable.GetString(108828)]) + "," +
                                                Convert.ToString(loTable2.Rows[intLoopCounter1]["buysell"]).Trim() + "," +
                                                Convert.ToString(loTable2.Rows[intLoopCounter1]["trdqty"]) + "," +
                                                tdCloseoutdate.ToString(StringTable.GetString(249556)) + "," +
                                                Convert.ToString(loTable2.Rows[intLoopCounter1]["brkrate"]) + "," +
                                                Convert.ToString(loTable2.Rows[intLoopCounter1]["brkamt"]) + StringTable.GetString(249274) +
                                                Convert.ToString(loFindrow[lnRowindex][StringTable.GetString(108167)]) + "," +
                                                Convert.ToString(loFindrow[lnRowindex][StringTable.GetString(109319)]) + "," +
                                                Convert.ToString(loFindrow[lnRowindex][StringTable.GetString(108186)]) + "," +
                                                Convert.ToString(loFindrow[lnRowindex][StringTable.GetString(109431)]) + StringTable.GetString(271977) +
                                                Convert.ToString(lcEntrytype == StringTable.GetString(248852) ? lnPortion : 0d) + "," +
                                                Convert.ToString(lcEntrytype == StringTable.GetString(249514) ? lnPortion : 0d) + StringTable.GetString(272012) +
                                                Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(276251)]) + StringTable.GetString(276270) +
                                                Convert.ToString(lnPortion * Convert.ToDouble(loTable2.Rows[intLoopCounter1][StringTable.GetString(276251)])) + StringTable.GetString(276285) +
                                                Convert.ToString(loFindrow[lnRowindex][StringTable.GetString(249928)]) + "," +
                                                Convert.ToString(loFindrow[lnRowindex][StringTable.GetString(249766)]));
                                    lnRowindex++;
                                }
                                // This continue keeps an allocated row out of the generic path
                                // below, so such a row never produces a second line.
                                continue;
                            }
                        }

                        // The generic path chooses the type, amount and entry kind with the same
                        // refno and remks rules as the allocation path. A row that matches neither
                        // case leaves the type empty and the amount at 0.
                        String lcLedgertype = string.Empty;
                        double lnLedgeramount = 0d;
                        String lcLedgerentry = string.Empty;
                        if (Convert.ToDouble(loTable2.Rows[intLoopCounter1]["refno"]) > 0)
                        {
                            lcLedgertype = StringTable.GetString(275955);
                            lnLedgeramount = Convert.ToDouble(loTable2.Rows[intLoopCounter1]["refno"]);
                            lcLedgerentry = StringTable.GetString(248852);
                        }
                        else if (Convert.ToDouble(loTable2.Rows[intLoopCounter1]["remks"]) < 0)
                        {
                            lcLedgertype = StringTable.GetString(275986);
                            lnLedgeramount = Convert.ToDouble(loTable2.Rows[intLoopCounter1]["remks"]);
                            lcLedgerentry = StringTable.GetString(249514);
                        }

                        // The first filter uses isin in the account position. When this filter
                        // finds ledger rows, nothing is written for the trade row at all.
                        String lcIsinfilter = StringTable.GetString(276017) + Convert.ToString(loTable2.Rows[intLoopCounter1]["isin"]).Trim().PadRight(10, ' ')
                                            + StringTable.GetString(276042) + Convert.ToString(loTable2.Rows[intLoopCounter1]["trdqty"])
                                            + StringTable.GetString(276095) + Convert.ToDouble(loTable2.Rows[intLoopCounter1]["brkrate"]).ToString()
                                            + StringTable.GetString(276134) + Convert.ToString(loTable2.Rows[intLoopCounter1]["brkamt"]).Substring(0, 1)
                                            + StringTable.GetString(218555) + lcLedgertype
                                            + StringTable.GetString(276201) + Convert.ToString(loTable2.Rows[intLoopCounter1]["grosrate"])
                                            + StringTable.GetString(510);

                        // Only when isin finds no ledger row is scripcode tried, with the same
                        // filter built around it.
                        if (loTable3.Select(lcIsinfilter).Length == 0)
                        {
                            String lcScripfilter = StringTable.GetString(276017) + Convert.ToString(loTable2.Rows[intLoopCounter1]["scripcode"]).Trim().PadRight(10, ' ')
                                                 + StringTable.GetString(276042) + Convert.ToString(loTable2.Rows[intLoopCounter1]["trdqty"])
                                                 + StringTable.GetString(276095) + Convert.ToDouble(loTable2.Rows[intLoopCounter1]["brkrate"]).ToString()
                                                 + StringTable.GetString(276134) + Convert.ToString(loTable2.Rows[intLoopCounter1]["brkamt"]).Substring(0, 1)
                                                 + StringTable.GetString(218555) + lcLedgertype
                                                 + StringTable.GetString(276201) + Convert.ToString(loTable2.Rows[intLoopCounter1]["grosrate"])
                                                 + StringTable.GetString(510);

                            DataRow[] loMatchrow = loTable3.Select(lcScripfilter);
                            String lcAccountcode;
                            if (loMatchrow.Length != 0)
                            {
                                lcAccountcode = Convert.ToString(loTable2.Rows[intLoopCounter1]["scripcode"]).Trim().PadRight(10, ' ');
                            }
                            else
                            {
                                lcAccountcode = Convert.ToString(loTable2.Rows[intLoopCounter1]["isin"]).Trim().PadRight(10, ' ');
                            }

                            // A line is written only when the scripcode filter matched at least
                            // one ledger row. Its amounts come from the trade row's own columns,
                            // not from the ledger row. Rows matched by neither filter produce no
                            // line.
                            if (loMatchrow.Length != 0)
                            {
                                loStreamwrite.WriteLine(Convert.ToString(loTable2.Rows[intLoopCounter1]["fn_closeoutdate"]) + StringTable.GetString(271952) +
                                            Convert.ToString(loTable.Rows[0][StringTable.GetString(276228)]).Trim() + StringTable.GetString(271963) +
                                            Convert.ToString(loTable.Rows[0]["pb_broker1"]).Trim() + StringTable.GetString(271970) +
                                            lcAccountcode + "," +
                                            Convert.ToString(loTable2.Rows[intLoopCounter1]["buysell"]).Trim() + "," +
                                            Convert.ToString(loTable2.Rows[intLoopCounter1]["trdqty"]) + "," +
                                            tdCloseoutdate.ToString(StringTable.GetString(249556)) + "," +
                                            Convert.ToString(loTable2.Rows[intLoopCounter1]["brkrate"]) + "," +
                                            Convert.ToString(loTable2.Rows[intLoopCounter1]["brkamt"]) + StringTable.GetString(249274) +
                                            Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(276292)]) + "," +
                                            Convert.ToString(loTable2.Rows[intLoopCounter1]["stampamt"]) + "," +
                                            Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(275656)]) + "," +
                                            Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(276313)]) + StringTable.GetString(271977) +
                                            Convert.ToString(lcLedgerentry == StringTable.GetString(248852) ? lnLedgeramount : 0d) + "," +
                                            Convert.ToString(lcLedgerentry == StringTable.GetString(249514) ? lnLedgeramount : 0d) + StringTable.GetString(272012) +
                                            Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(276251)]) + StringTable.GetString(276270) +
                                            Convert.ToString(loTable2.Rows[intLoopCounter1][StringTable.GetString(276340)]) + StringTable.GetString(276357));
                            }
                        }
                    }
                    // loTable3 is added to the DataSet only in ledger mode. This shifts the
                    // positions of the tables: ledger mode returns the ledger result, then the
                    // trade rows, then setup, while merge mode returns only the trade rows and
                    // setup.
                    loDs1.Tables.Add(loTable3);
                    if (loStreamwrite != null)
                    {
                        loStreamwrite.Close();
                    }
                }

                // In merge mode loTable2 holds every parsed row with its isin rewritten. In ledger
                // mode it holds only the rows that survived the depclnid, refno and remks filter.
                loDs1.Tables.Add(loTable2);
                loDs1.Tables.Add(loParameter);

                // The streams were already closed on this path. Disposing them again has no
                // further effect, and nulling them stops the catch block from using them.
                loStreamwrite?.Dispose();
                loStreamwrite = null;
                loStreamread?.Dispose();
                loStreamread = null;

                // Closing the connection here comes before the finally block disposes it. On
                // success, the caller receives the DataSet with the connection closed and
                // released.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSystemdate = null;
                //
                loCustodian?.Dispose();
                loCustodian = null;
                loTable?.Dispose();
                loTable = null;
                // Return data with the process
                //
                return loDs1;
            }
            catch (Exception loException)
            {
                // lnLinenumber stays 0 unless the stack trace text matches the "return -" pattern.
                // Whatever number is found is appended to the error message.
                int lnLinenumber = 0;

                if (Regex.IsMatch(loException.StackTrace, "return -(?<linenbr>[0-9]+);"))
                {
                    if (Regex.Match(loException.StackTrace, "return -(?<linenbr>[0-9]+);").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(loException.StackTrace.Substring(loException.StackTrace.IndexOf(
                                                        "tranpluspos\\tranpluspos", 0) + 6));
                    }
                }

                // The message joins a string table prefix, the exception text and the current
                // method's name, found through reflection, with the line number. It replaces any
                // message set earlier in the run.
                loLdcommon.gcErrormessage = StringTable.GetString(109630) + loException.Message
                        + Environment.NewLine + "METHOD : " + MethodBase.GetCurrentMethod().Name
                        + StringTable.GetString(109696) + lnLinenumber.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The error log receives the user id joined to the login IP address, together with
                // lcSystemdate, which at this point holds the most recent query text or an empty
                // string.
                loLdcommon.WriteToErrorLog(StringTable.GetString(276370), loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSystemdate);
                //
                if (loStreamread != null)
                {
                    loStreamread.Close();
                }
                if (loStreamwrite != null)
                {
                    loStreamwrite.Close();
                }
                loStreamwrite?.Dispose();
                loStreamwrite = null;
                loStreamread?.Dispose();
                loStreamread = null;
                // Return null with process
                return null;
            }
            finally
            {
                // This finally block runs after every return in the method, both the early error
                // returns and the normal one. It disposes the shared adapter and connection on
                // loLdcommon and sets both to null. A caller must therefore give loLdcommon a new
                // open connection before calling any other method that uses it, and the adapter
                // may then be null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Doubles every single quote so that a value placed between quotes in SQL text stays one
        /// literal. For example, "AB'C" becomes "AB''C". A null value is returned unchanged, so a
        /// caller appending it to a string adds nothing.
        /// </summary>
        private static String EscapeLiteral(String tcValue)
        {
            return tcValue == null ? tcValue : tcValue.Replace("'", "''");
        }

        #endregion

    }

}
