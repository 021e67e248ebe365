/*
 * Posts a batch of accounting vouchers, built from two XML files, into an Oracle database in one
 * transaction, then updates summary rows for the exchanges, groups, positions and clients it
 * touched. Strikemodification first checks its inputs and reads a posting date. It then walks each
 * row of the position file, runs four number queries per row, and builds two vouchers of two
 * entries each in parallel lists. A row whose exchange code, looked up from its STOCKCODECS,
 * differs from its STOCKEXCHANGECODE goes wholly into the Detail lists; otherwise its entries are
 * split between the Match and Detail lists. All writes run as array-bound statements sized from
 * those lists, so every list bound to one statement must hold the same number of elements. The
 * method returns "Y" on success and null on failure, with the reason in loLdcommon.gcErrormessage,
 * and on every exit it disposes the connection and adapter held on loLdcommon.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using EmbeddedResources;
using Oracle.ManagedDataAccess.Client;

namespace tranpluspos
{
    public partial class tranposplus : BLL.BllDisposable
    {
        /// <summary>
        /// Returns "Y" once every statement has run and committed, and null when a check fails or
        /// an exception is caught; the caller reads loLdcommon.gcErrormessage for the reason.
        /// tnBonusmultiplier selects how the second voucher of each row gets its balance and
        /// amount: above zero, the balance comes from the strike file and the amount is scaled;
        /// otherwise tnReductionvalue is subtracted from the balance. tnHavalarate is the rate used
        /// for rows whose BALSHRATY is zero.
        /// </summary>
        public string Strikemodification(Ldcommon.ldclasslibrary loLdcommon, DateTime tdTransactiondate, string tcPositionXmlFilename, string tcStrikexmlfile, LdAddon.ldclasslibrary loLdAddon, double tnBonusmultiplier, double tnReductionvalue, double tnHavalarate)
        {
            // Holds the most recently built SQL text, so the catch block can write the failing
            // statement to the error log.
            string lcSql = string.Empty;

            // Stays null until BeginTransaction runs after all lookups, so the catch block rolls
            // back only when posting has started.
            Oracle.ManagedDataAccess.Client.OracleTransaction loTran = null;
            // Created before the try so that the finally block can dispose it on every exit,
            // including the early returns below.
            Oracle.ManagedDataAccess.Client.OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();
            try
            {
                // On this return the connection is left as it is, but the finally block still
                // disposes it and sets loLdcommon.gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "ODBC CONNECTION IS NOT OPEN";
                    return null;
                }

                // Refuses to run as a 32-bit process on a 64-bit system and closes the connection
                // before returning null.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "UNABLE TO RUN AS 32-BIT, PLEASE RUN AS 64-BIT";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;

                    }
                }

                // The null-conditional Trim keeps the message from throwing when the file name is
                // null rather than empty.
                if (string.IsNullOrEmpty(tcPositionXmlFilename))
                {
                    loLdcommon.gcErrormessage = "Position File=" + tcPositionXmlFilename?.Trim() + " is NOT available";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Reached only with a non-empty name, so Trim here cannot meet a null.
                if (!File.Exists(tcPositionXmlFilename))
                {
                    loLdcommon.gcErrormessage = "Position File=" + tcPositionXmlFilename.Trim() + " is NOT  Found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // The strike file is labelled "Tax File" in these messages; the same two checks as
                // for the position file apply.
                if (string.IsNullOrEmpty(tcStrikexmlfile))
                {
                    loLdcommon.gcErrormessage = "Tax File=" + tcStrikexmlfile?.Trim() + " is NOT available";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                if (!File.Exists(tcStrikexmlfile))
                {
                    loLdcommon.gcErrormessage = "Tax File=" + tcStrikexmlfile.Trim() + " is NOT  Found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // A positive multiplier needs a positive Havala rate, because in that mode every
                // entry of the second voucher for a row whose BALSHRATY is 0 takes tnHavalarate as
                // its rate. With multiplier 0 or below, the rate is not checked.
                if (tnBonusmultiplier > 0 && tnHavalarate <= 0)
                {
                    loLdcommon.gcErrormessage = "Please enter Haval Rate";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                DataTable loPostingdate = new DataTable();
                // The posting date comes from the shared lookup with mode 17, which returns a
                // one-column table named POSTINGDATE. Success is signalled through gcErrormessage
                // rather than through an exception.
                loPostingdate = loLdAddon.getClientlisttable(17, 1, "", "", "POSTINGDATE", "",
                    "GET MAX TRANSACTION DATE AS POSTINGDATE", loLdcommon);
                // gcErrormessage is left as the lookup set it, so the caller sees the lookup's own
                // error text.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loPostingdate?.Dispose();
                    loPostingdate = null;
                    return null;

                }
                // Rows[0] is read below, so an empty result has to stop here before any voucher
                // numbers are drawn.
                if (loPostingdate.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Postingdate returned empty";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loPostingdate?.Dispose();
                    loPostingdate = null;
                    return null;
                }

                // A single scratch table is reused for every number query. It is cleared before
                // each Fill, so Rows[0] is always the row just fetched.
                DataTable loVoucherdetailtable = new DataTable();
                DataTable loPositiontable = new DataTable();
                DataTable loStriketable = new DataTable();

                // A freshly created DataTable has no columns, and DataTable.ReadXml does not infer
                // a schema, so both files must carry their own schema. A malformed file throws and
                // is handled by the catch block.
                loPositiontable.ReadXml(tcPositionXmlFilename);
                loStriketable.ReadXml(tcStrikexmlfile);

                string lcPostingdate = string.Empty;
                // Kept as text and used as the transaction date of the second entry in each
                // voucher; the first entry keeps the date from the position row.
                lcPostingdate = Convert.ToString(loPostingdate.Rows[0]["POSTINGDATE"]);

                // The Ins lists get one element per voucher header, two per position row, and are
                // bound together to the header insert.
                List<long> loInsvoucherno = new List<long>();
                List<string> loInsclientcode = new List<string>();
                List<string> loInsstockcode = new List<string>();
                List<int> loInstransactiontype = new List<int>();
                List<string> loInsrefnovoucherno = new List<string>();
                List<string> loInsrefnodebitnotes = new List<string>();
                List<int> loInstaxmultipliersum = new List<int>();
                // The Detail lists get four elements per row in the differing-exchange branch and
                // two per row in the matching branch. They are bound together with the Glo lists
                // under one ArrayBindCount, so all of them must grow in step.
                List<long> loDetailvoucherno = new List<long>();
                List<long> loDetaildocumentno = new List<long>();
                List<string> loDetailgroupcode = new List<string>();
                List<string> loDetailexchangecode = new List<string>();
                List<string> loDetailclientcode = new List<string>();
                List<string> loDetailstockcode = new List<string>();
                List<string> loDetailcodegroup = new List<string>();
                // The voucher reference, source, cash broker and client code lists are filled next
                // to the Ins lists, one element per voucher.
                List<string> loVoucherreference = new List<string>();
                List<string> loDetaildrorcr = new List<string>();
                List<string> loDetailtransactiondate = new List<string>();
                List<string> loSource = new List<string>();
                List<string> loVoucherreference1 = new List<string>();
                List<double> loDetailamount = new List<double>();
                List<double> loDetailbalance = new List<double>();
                List<string> loDetaildecltax = new List<string>();
                List<string> loCashbroker = new List<string>();
                List<string> loClientcodecs = new List<string>();
                List<int> loDetailtransactiontype = new List<int>();
                List<double> loDetailrate = new List<double>();
                // The Glo lists are appended wherever a Detail entry is appended, giving one
                // reference set per detail entry.
                List<string> loGlorefnovoucherno = new List<string>();
                List<string> loGlorefnodebitnotes = new List<string>();
                List<int> loGlotaxmultipliersum = new List<int>();
                // The Match lists receive the first entry of each voucher for rows whose looked-up
                // exchange code equals STOCKEXCHANGECODE, and go to a separate insert.
                List<long> loMatchvoucherno = new List<long>();
                List<long> loMatchdocumentno = new List<long>();
                List<string> loMatchgroupcode = new List<string>();
                List<string> loMatchexchangecode = new List<string>();
                List<string> loMatchclientcode = new List<string>();
                List<string> loMatchstockcode = new List<string>();
                List<string> loMatchcodegroup = new List<string>();
                List<string> loMatchdrorcr = new List<string>();
                List<string> loMatchtransactiondate = new List<string>();
                List<double> loMatchamount = new List<double>();
                List<double> loMatchbalance = new List<double>();
                List<string> loMatchdecltax = new List<string>();
                List<int> loMatchtransactiontype = new List<int>();
                List<double> loMatchrate = new List<double>();
                List<int> loDetailcontractno = new List<int>();
                List<int> loMatchcontractno = new List<int>();
                // The Match reference lists track the Match lists one to one, just as the Glo
                // lists track the Detail lists.
                List<string> loMatchrefnovoucherno = new List<string>();
                List<string> loMatchrefnodebitnotes = new List<string>();
                List<int> loMatchtaxmultipliersum = new List<int>();
                // The Position, Exchange and Client lists hold distinct combinations only, kept
                // unique by the matching key lists, and each feeds one array-bound update.
                List<string> loPositionclientcode = new List<string>();
                List<string> loPositionstockcode = new List<string>();
                List<string> loPositiongroupcode = new List<string>();
                List<string> loPositionkey = new List<string>();
                List<int> loPositiontransactiontype = new List<int>();
                List<string> loExchangecode = new List<string>();
                List<string> loExchangekey = new List<string>();
                List<string> loExchangegroupcode = new List<string>();
                List<string> loExchangegroup = new List<string>();
                List<string> loExchangegroupkey = new List<string>();
                List<string> loClientcodelist = new List<string>();
                List<int> loClienttransactiontype = new List<int>();
                List<string> loClientstockcode = new List<string>();
                List<string> loClientgroupcode = new List<string>();
                List<string> loClientkey = new List<string>();
                // The leading space is part of the value. It appears both in the de-duplication
                // keys and in the text spliced into the two exchange update statements.
                string lcUpdated = " UPDATED";

                #region Defining Oracle Parameters

                // Each parameter object is created once and shared by every statement below.
                // Before each statement its Value is replaced with a fresh array and the command's
                // parameter list is cleared and rebuilt.
                OracleParameter glcVoucherno = new OracleParameter(StringTable.GetString(259449), OracleDbType.NChar, 10, ParameterDirection.Input);
                OracleParameter glcDocumentno = new OracleParameter(StringTable.GetString(259478), OracleDbType.NChar, 10, ParameterDirection.Input);
                OracleParameter glcClientcode = new OracleParameter(StringTable.GetString(254449), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcStockcode = new OracleParameter(StringTable.GetString(254472), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcTransactiontype = new OracleParameter(StringTable.GetString(259513), OracleDbType.NChar, ParameterDirection.Input);
                OracleParameter glcGroupcode = new OracleParameter(StringTable.GetString(254424), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcExchangecode = new OracleParameter(StringTable.GetString(259540), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcAmount = new OracleParameter(StringTable.GetString(254522), OracleDbType.NChar, ParameterDirection.Input);
                OracleParameter glcDrorcr = new OracleParameter(StringTable.GetString(259567), OracleDbType.Char, ParameterDirection.Input);
                // glcRate and glcRate1 are always bound to the same array, so a statement that
                // takes the rate twice gets the same value in both places.
                OracleParameter glcRate = new OracleParameter(StringTable.GetString(259588), OracleDbType.Double, ParameterDirection.Input);
                OracleParameter glcRate1 = new OracleParameter(StringTable.GetString(259588), OracleDbType.Double, ParameterDirection.Input);
                OracleParameter glcCodegroup = new OracleParameter(StringTable.GetString(259615), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcBalance = new OracleParameter(StringTable.GetString(259646), OracleDbType.NChar, ParameterDirection.Input);
                OracleParameter glcDecltax = new OracleParameter(StringTable.GetString(259675), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcTransactiondate = new OracleParameter(StringTable.GetString(259702), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcRefnovoucherno = new OracleParameter(StringTable.GetString(259721), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcRefnodebitnotes = new OracleParameter(StringTable.GetString(259754), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcTaxmultipliersum = new OracleParameter(StringTable.GetString(259795), OracleDbType.NChar, ParameterDirection.Input);
                OracleParameter glcVoucherreference = new OracleParameter(StringTable.GetString(259824), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcVoucherreference1 = new OracleParameter(StringTable.GetString(259853), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcSource = new OracleParameter(StringTable.GetString(259882), OracleDbType.Char, ParameterDirection.Input);
                // glcSource1 is likewise bound to the same array as glcSource.
                OracleParameter glcSource1 = new OracleParameter(StringTable.GetString(259907), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcCashbroker = new OracleParameter(StringTable.GetString(259932), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcClientcodecs = new OracleParameter(StringTable.GetString(259961), OracleDbType.Char, ParameterDirection.Input);
                OracleParameter glcContractno = new OracleParameter(StringTable.GetString(260002), OracleDbType.NChar, ParameterDirection.Input);
                #endregion

                #region Populate into lists
                // Each position row creates two vouchers of two entries. Inside the loop, a number
                // query that returns no rows makes Rows[0] throw, and the catch block rolls back
                // nothing because no transaction has started yet.
                for (int lnI = 0; lnI <= loPositiontable.Rows.Count - 1; lnI++)
                {
                    DataRow loPositionrow = loPositiontable.Rows[lnI];
                    // Both sides are trimmed so that padding in the file or in the lookup result
                    // does not decide the branch. When they differ, all four entries go to the
                    // Detail lists.
                    if (loLdcommon.getStockexchangecode(Convert.ToString(loPositionrow["STOCKCODECS"])).Trim() != Convert.ToString(loPositionrow["STOCKEXCHANGECODE"]).Trim())
                    {
                        // Fill appends rather than replaces, so without this Clear, Rows[0] would
                        // keep returning the first number fetched.
                        loVoucherdetailtable.Clear();
                        // This query yields a VOUCHERNO and a DOCUMENTNO; the pair is taken from
                        // its first row and opens a new voucher.
                        lcSql = StringTable.GetString(260031);
                        // The adapter is stored on loLdcommon and replaced on each query; only the
                        // last one is disposed in the finally block.
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loVoucherdetailtable);
                        // First voucher header: the same voucher number goes into the Ins, Detail
                        // and reference lists, so the header and its entries line up.
                        loInsvoucherno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loInsclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loInsstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loInstransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loInsrefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loInsrefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loInstaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loGlorefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loGlorefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loGlotaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loDetailvoucherno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loDetaildocumentno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["DOCUMENTNO"]));
                        loDetailclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loDetailstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loDetailtransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loDetailgroupcode.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                        loDetailexchangecode.Add(Convert.ToString(loPositionrow["STOCKEXCHANGECODE"]));
                        // The amount is stored unsigned, and the sign becomes the side. For
                        // example, NETADVISEAMOUNT -200 gives amount 200 on side CR here, while
                        // the second entry gets DR.
                        loDetailamount.Add(Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])));
                        loDetaildrorcr.Add(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"]) > 0 ? "DR" : "CR");
                        loDetailrate.Add(Convert.ToDouble(loPositionrow[StringTable.GetString(109112)]));
                        // An empty GLOCODEGROUP, including DBNull converted to an empty string,
                        // falls back to "TO".
                        loDetailcodegroup.Add(string.IsNullOrEmpty(Convert.ToString(loPositionrow["GLOCODEGROUP"])) ? "TO" : Convert.ToString(loPositionrow["GLOCODEGROUP"]));
                        loDetailbalance.Add(Convert.ToDouble(loPositionrow["BALSHRATY"]));
                        loDetaildecltax.Add(Convert.ToString(loPositionrow["DECLTAX"]));
                        loDetailtransactiondate.Add(Convert.ToString(loPositionrow[StringTable.GetString(236095)]));
                        loDetailcontractno.Add(Convert.ToInt32(loPositionrow["CONTRACTNO"]));
                        loVoucherreference.Add(Convert.ToString(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loVoucherreference1.Add(Convert.ToString(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loSource.Add(StringTable.GetString(260427));
                        loCashbroker.Add(Convert.ToString(loPositionrow["CASHBROKER"]));
                        loClientcodecs.Add(Convert.ToString(loPositionrow["CLIENTCODECS"]));
                        // Saved so that the next entry, which has its own document number, is
                        // booked under this same voucher.
                        long lnVoucherno = Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]);

                        loVoucherdetailtable.Clear();
                        // The second query supplies only a document number for the balancing
                        // entry, taken from its VOUCHERNO column.
                        lcSql = StringTable.GetString(260444);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loVoucherdetailtable);
                        loDetailvoucherno.Add(lnVoucherno);
                        loDetaildocumentno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loDetailclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loDetailstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loDetailtransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loGlorefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loGlorefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loGlotaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loDetailgroupcode.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                        // The balancing entry books against a fixed exchange code padded to 10
                        // characters, which is the same padded value used in the exchange keys
                        // below.
                        loDetailexchangecode.Add(StringTable.GetString(260571).PadRight(10, ' '));
                        loDetailamount.Add(Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])));
                        // The side is the opposite of the first entry's, and the amount is the
                        // same, so the two entries of this voucher balance.
                        loDetaildrorcr.Add(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"]) > 0 ? "CR" : "DR");
                        loDetailrate.Add(Convert.ToDouble(loPositionrow[StringTable.GetString(109112)]));
                        loDetailcodegroup.Add(string.IsNullOrEmpty(Convert.ToString(loPositionrow["GLOCODEGROUP"])) ? "TO" : Convert.ToString(loPositionrow["GLOCODEGROUP"]));
                        loDetailbalance.Add(Convert.ToDouble(loPositionrow["BALSHRATY"]));
                        loDetaildecltax.Add(Convert.ToString(loPositionrow["DECLTAX"]));
                        // The balancing entry is dated with the posting date read earlier, not
                        // with the row's own date.
                        loDetailtransactiondate.Add(lcPostingdate);
                        loDetailcontractno.Add(Convert.ToInt32(loPositionrow["CONTRACTNO"]));

                        // lnBalance is the balance for the second voucher. In bonus mode it stays
                        // 0 when the strike file has no match and BALSHRATY is 0.
                        double lnBalance = 0;
                        if (tnBonusmultiplier > 0)
                        {
                            // Looks up strike rows by appending the row's BALSHRATY to a filter
                            // text. Only the first match is used, so duplicate strike rows for one
                            // balance are ignored.
                            DataRow[] lrStrikerows = loStriketable.Select(StringTable.GetString(260590) + Convert.ToDouble(loPositionrow["BALSHRATY"]).ToString());
                            if (lrStrikerows.Length != 0)
                            {
                                lnBalance = Convert.ToDouble(lrStrikerows[0][StringTable.GetString(260625)]);
                            }
                            else if (Convert.ToDouble(loPositionrow["BALSHRATY"]) != 0)
                            {
                                // A non-zero balance with no strike row aborts the whole run. No
                                // transaction has begun yet, so nothing is written, but numbers
                                // already drawn are not returned.
                                loLdcommon.gcErrormessage = StringTable.GetString(260656) + Convert.ToDouble(loPositionrow["BALSHRATY"]).ToString() + StringTable.GetString(260689);
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                return null;
                            }
                        }
                        else
                        {
                            // Without a bonus, the balance is reduced directly: for example,
                            // BALSHRATY 150 with tnReductionvalue 10 gives 140.
                            lnBalance = Convert.ToDouble(loPositionrow["BALSHRATY"]) - tnReductionvalue;
                        }

                        // The second voucher gets a new voucher and document number pair and its
                        // own Ins header element.
                        loVoucherdetailtable.Clear();
                        lcSql = StringTable.GetString(260031);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loVoucherdetailtable);
                        loInsvoucherno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loInsclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loInsstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loInstransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loInsrefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loInsrefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loInstaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loGlorefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loGlorefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loGlotaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loDetailvoucherno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loDetaildocumentno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["DOCUMENTNO"]));
                        loDetailclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loDetailstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loDetailtransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loDetailgroupcode.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                        loDetailexchangecode.Add(Convert.ToString(loPositionrow["STOCKEXCHANGECODE"]));
                        // A multiplier of 0 leaves the amount unscaled. For example,
                        // NETADVISEAMOUNT -200 with multiplier 0.5 gives 100, while the first
                        // voucher still carries 200.
                        loDetailamount.Add(tnBonusmultiplier == 0 ? Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])) : Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])) * tnBonusmultiplier);
                        // The sides are reversed from the first voucher: for a positive amount the
                        // first voucher goes DR then CR, and this one goes CR then DR.
                        loDetaildrorcr.Add(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"]) > 0 ? "CR" : "DR");
                        // Rows with a zero BALSHRATY take the Havala rate, which the check near
                        // the top requires whenever the multiplier is positive. Otherwise the rate
                        // comes from the row.
                        loDetailrate.Add(Convert.ToDouble(loPositionrow["BALSHRATY"]) == 0 ? tnHavalarate : Convert.ToDouble(loPositionrow[StringTable.GetString(109112)]));
                        loDetailcodegroup.Add(string.IsNullOrEmpty(Convert.ToString(loPositionrow["GLOCODEGROUP"])) ? "TO" : Convert.ToString(loPositionrow["GLOCODEGROUP"]));
                        // The computed balance replaces BALSHRATY for both entries of the second
                        // voucher.
                        loDetailbalance.Add(lnBalance);
                        loDetaildecltax.Add(Convert.ToString(loPositionrow["DECLTAX"]));
                        loDetailtransactiondate.Add(Convert.ToString(loPositionrow[StringTable.GetString(236095)]));
                        loDetailcontractno.Add(Convert.ToInt32(loPositionrow["CONTRACTNO"]));
                        loVoucherreference.Add(Convert.ToString(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loVoucherreference1.Add(Convert.ToString(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loSource.Add(StringTable.GetString(260427));
                        loCashbroker.Add(Convert.ToString(loPositionrow["CASHBROKER"]));
                        loClientcodecs.Add(Convert.ToString(loPositionrow["CLIENTCODECS"]));
                        // lnVoucherno now points at the second voucher, so the balancing entry
                        // below is booked under it.
                        lnVoucherno = Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]);

                        loVoucherdetailtable.Clear();
                        lcSql = StringTable.GetString(260444);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loVoucherdetailtable);
                        // The Glo lists are appended before the Detail lists here; the order does
                        // not matter as long as both gain exactly one element.
                        loGlorefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loGlorefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loGlotaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loDetailvoucherno.Add(lnVoucherno);
                        loDetaildocumentno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loDetailclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loDetailstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loDetailtransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loDetailgroupcode.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                        loDetailexchangecode.Add(StringTable.GetString(260571).PadRight(10, ' '));
                        loDetailamount.Add(tnBonusmultiplier == 0 ? Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])) : Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])) * tnBonusmultiplier);
                        // Opposite side to the entry above with the same scaled amount, so the
                        // second voucher balances too.
                        loDetaildrorcr.Add(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"]) > 0 ? "DR" : "CR");
                        loDetailrate.Add(Convert.ToDouble(loPositionrow["BALSHRATY"]) == 0 ? tnHavalarate : Convert.ToDouble(loPositionrow[StringTable.GetString(109112)]));
                        loDetailcodegroup.Add(string.IsNullOrEmpty(Convert.ToString(loPositionrow["GLOCODEGROUP"])) ? "TO" : Convert.ToString(loPositionrow["GLOCODEGROUP"]));
                        loDetailbalance.Add(lnBalance);
                        loDetaildecltax.Add(Convert.ToString(loPositionrow["DECLTAX"]));
                        loDetailtransactiondate.Add(lcPostingdate);
                        loDetailcontractno.Add(Convert.ToInt32(loPositionrow["CONTRACTNO"]));
                    }
                    else
                    {
                        // When the looked-up exchange code matches, the first entry of each
                        // voucher goes to the Match lists and the balancing entry still goes to
                        // the Detail lists. Each row therefore adds two Match and two Detail
                        // elements.
                        loVoucherdetailtable.Clear();
                        lcSql = StringTable.GetString(260031);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loVoucherdetailtable);
                        loInsvoucherno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loInsclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loInsstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loInstransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loInsrefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loInsrefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loInstaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        // The Match reference lists are appended here instead of the Glo lists,
                        // keeping each reference set next to the list its entry lands in.
                        loMatchrefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loMatchrefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loMatchtaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loMatchvoucherno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loMatchdocumentno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["DOCUMENTNO"]));
                        loMatchclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loMatchstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loMatchtransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loMatchgroupcode.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                        loMatchexchangecode.Add(Convert.ToString(loPositionrow["STOCKEXCHANGECODE"]));
                        loMatchamount.Add(Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])));
                        loMatchdrorcr.Add(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"]) > 0 ? "DR" : "CR");
                        loMatchrate.Add(Convert.ToDouble(loPositionrow[StringTable.GetString(109112)]));
                        // Unlike the Detail entries, a Match entry with an empty GLOCODEGROUP
                        // falls back to a string-table value rather than "TO".
                        loMatchcodegroup.Add(string.IsNullOrEmpty(Convert.ToString(loPositionrow["GLOCODEGROUP"])) ? StringTable.GetString(108417) : Convert.ToString(loPositionrow["GLOCODEGROUP"]));
                        loMatchbalance.Add(Convert.ToDouble(loPositionrow["BALSHRATY"]));
                        loMatchdecltax.Add(Convert.ToString(loPositionrow["DECLTAX"]));
                        loMatchtransactiondate.Add(Convert.ToString(loPositionrow[StringTable.GetString(236095)]));
                        loMatchcontractno.Add(Convert.ToInt32(loPositionrow["CONTRACTNO"]));
                        loVoucherreference.Add(Convert.ToString(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loVoucherreference1.Add(Convert.ToString(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loSource.Add(StringTable.GetString(260427));
                        loCashbroker.Add(Convert.ToString(loPositionrow["CASHBROKER"]));
                        loClientcodecs.Add(Convert.ToString(loPositionrow["CLIENTCODECS"]));
                        // This local shares its name with the one in the other branch; each is
                        // scoped to its own block.
                        long lnVoucherno = Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]);

                        loVoucherdetailtable.Clear();
                        lcSql = StringTable.GetString(260444);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loVoucherdetailtable);
                        // The balancing entry joins the Match entry's voucher through lnVoucherno,
                        // although the two are written by different inserts.
                        loDetailvoucherno.Add(lnVoucherno);
                        loDetaildocumentno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loDetailclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loDetailstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loDetailtransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loGlorefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loGlorefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loGlotaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loDetailgroupcode.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                        loDetailexchangecode.Add(StringTable.GetString(260571).PadRight(10, ' '));
                        loDetailamount.Add(Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])));
                        loDetaildrorcr.Add(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"]) > 0 ? "CR" : "DR");
                        loDetailrate.Add(Convert.ToDouble(loPositionrow[StringTable.GetString(109112)]));
                        loDetailcodegroup.Add(string.IsNullOrEmpty(Convert.ToString(loPositionrow["GLOCODEGROUP"])) ? "TO" : Convert.ToString(loPositionrow["GLOCODEGROUP"]));
                        loDetailbalance.Add(Convert.ToDouble(loPositionrow["BALSHRATY"]));
                        loDetaildecltax.Add(Convert.ToString(loPositionrow["DECLTAX"]));
                        loDetailtransactiondate.Add(lcPostingdate);
                        loDetailcontractno.Add(Convert.ToInt32(loPositionrow["CONTRACTNO"]));

                        // Same balance rule as the other branch, including the abort when a
                        // non-zero balance has no strike row.
                        double lnBalance = 0;
                        if (tnBonusmultiplier > 0)
                        {
                            DataRow[] lrStrikerows = loStriketable.Select(StringTable.GetString(260590) + Convert.ToDouble(loPositionrow["BALSHRATY"]).ToString());
                            if (lrStrikerows.Length != 0)
                            {
                                lnBalance = Convert.ToDouble(lrStrikerows[0][StringTable.GetString(260625)]);
                            }
                            else if (Convert.ToDouble(loPositionrow["BALSHRATY"]) != 0)
                            {
                                loLdcommon.gcErrormessage = StringTable.GetString(260656) + Convert.ToDouble(loPositionrow["BALSHRATY"]).ToString() + StringTable.GetString(260689);
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                return null;
                            }
                        }
                        else
                        {
                            lnBalance = Convert.ToDouble(loPositionrow["BALSHRATY"]) - tnReductionvalue;
                        }

                        // The second voucher of a matching row also opens with a Match entry and
                        // an Ins header element.
                        loVoucherdetailtable.Clear();
                        lcSql = StringTable.GetString(260031);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loVoucherdetailtable);
                        loInsvoucherno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loInsclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loInsstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loInstransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loInsrefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loInsrefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loInstaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loMatchrefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loMatchrefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loMatchtaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loMatchvoucherno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loMatchdocumentno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["DOCUMENTNO"]));
                        loMatchclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loMatchstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loMatchtransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loMatchgroupcode.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                        loMatchexchangecode.Add(Convert.ToString(loPositionrow["STOCKEXCHANGECODE"]));
                        // The same scaling as in the other branch: the multiplier applies only to
                        // the second voucher.
                        loMatchamount.Add(tnBonusmultiplier == 0 ? Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])) : Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])) * tnBonusmultiplier);
                        loMatchdrorcr.Add(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"]) > 0 ? "CR" : "DR");
                        // The zero-balance rate rule applies to the Match entry as well.
                        loMatchrate.Add(Convert.ToDouble(loPositionrow["BALSHRATY"]) == 0 ? tnHavalarate : Convert.ToDouble(loPositionrow[StringTable.GetString(109112)]));
                        loMatchcodegroup.Add(string.IsNullOrEmpty(Convert.ToString(loPositionrow["GLOCODEGROUP"])) ? StringTable.GetString(108417) : Convert.ToString(loPositionrow["GLOCODEGROUP"]));
                        // The computed lnBalance, not BALSHRATY, is stored for the second
                        // voucher's Match entry.
                        loMatchbalance.Add(lnBalance);
                        loMatchdecltax.Add(Convert.ToString(loPositionrow["DECLTAX"]));
                        loMatchtransactiondate.Add(Convert.ToString(loPositionrow[StringTable.GetString(236095)]));
                        loMatchcontractno.Add(Convert.ToInt32(loPositionrow["CONTRACTNO"]));
                        loVoucherreference.Add(Convert.ToString(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loVoucherreference1.Add(Convert.ToString(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loSource.Add(StringTable.GetString(260427));
                        loCashbroker.Add(Convert.ToString(loPositionrow["CASHBROKER"]));
                        loClientcodecs.Add(Convert.ToString(loPositionrow["CLIENTCODECS"]));
                        lnVoucherno = Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]);

                        loVoucherdetailtable.Clear();
                        lcSql = StringTable.GetString(260444);
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loVoucherdetailtable);
                        // The balancing entry of the second voucher: Detail lists, fixed exchange
                        // code, posting date, and the side opposite to the Match entry.
                        loDetailvoucherno.Add(lnVoucherno);
                        loDetaildocumentno.Add(Convert.ToInt64(loVoucherdetailtable.Rows[0]["VOUCHERNO"]));
                        loDetailclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loDetailstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loDetailtransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loGlorefnovoucherno.Add(Convert.ToString(loPositionrow["GLOREFNOVOUCHERNO"]));
                        loGlorefnodebitnotes.Add(Convert.ToString(loPositionrow["GLOREFNODEBITNOTES"]));
                        loGlotaxmultipliersum.Add(Convert.ToInt32(loPositionrow["GLOTAXMULTIPLIERSUM"]));
                        loDetailgroupcode.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                        loDetailexchangecode.Add(StringTable.GetString(260571).PadRight(10, ' '));
                        loDetailamount.Add(tnBonusmultiplier == 0 ? Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])) : Math.Abs(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"])) * tnBonusmultiplier);
                        loDetaildrorcr.Add(Convert.ToDouble(loPositionrow["NETADVISEAMOUNT"]) > 0 ? "DR" : "CR");
                        loDetailrate.Add(Convert.ToDouble(loPositionrow["BALSHRATY"]) == 0 ? tnHavalarate : Convert.ToDouble(loPositionrow[StringTable.GetString(109112)]));
                        loDetailcodegroup.Add(string.IsNullOrEmpty(Convert.ToString(loPositionrow["GLOCODEGROUP"])) ? "TO" : Convert.ToString(loPositionrow["GLOCODEGROUP"]));
                        loDetailbalance.Add(lnBalance);
                        loDetaildecltax.Add(Convert.ToString(loPositionrow["DECLTAX"]));
                        loDetailtransactiondate.Add(lcPostingdate);
                        loDetailcontractno.Add(Convert.ToInt32(loPositionrow["CONTRACTNO"]));
                    }

                    // Builds de-duplication keys after either branch, so every row, matching or
                    // not, contributes to the update lists. IndexOf is a linear scan, so the cost
                    // grows with the number of distinct keys.
                    string lcKey = Convert.ToString(loPositionrow["CLIENTCODE"]) + "-" + Convert.ToString(loPositionrow["STOCKCODE"]) + "-" + Convert.ToString(loPositionrow[StringTable.GetString(249014)]) + "-" + Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]).ToString();
                    if (loPositionkey.IndexOf(lcKey) < 0)
                    {
                        loPositionkey.Add(lcKey);
                        loPositionclientcode.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loPositionstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loPositiongroupcode.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                        loPositiontransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                    }

                    // The fixed exchange code receives an entry in the first row only, because the
                    // same key is rebuilt and found on every later row.
                    lcKey = StringTable.GetString(260571).PadRight(10, ' ') + "-" + lcUpdated;
                    if (loExchangekey.IndexOf(lcKey) < 0)
                    {
                        loExchangekey.Add(lcKey);
                        loExchangecode.Add(StringTable.GetString(260571).PadRight(10, ' '));
                    }

                    // Each distinct STOCKEXCHANGECODE from the file is added once, next to the
                    // fixed code, so both sides of every voucher are covered by the exchange
                    // update.
                    lcKey = Convert.ToString(loPositionrow["STOCKEXCHANGECODE"]) + "-" + lcUpdated;
                    if (loExchangekey.IndexOf(lcKey) < 0)
                    {
                        loExchangekey.Add(lcKey);
                        loExchangecode.Add(Convert.ToString(loPositionrow["STOCKEXCHANGECODE"]));
                    }

                    // The exchange and group pairs are kept distinct for both the fixed code and
                    // the row's own code.
                    lcKey = StringTable.GetString(260571).PadRight(10, ' ') + "-" + Convert.ToString(loPositionrow[StringTable.GetString(249014)]) + "-" + lcUpdated;
                    if (loExchangegroupkey.IndexOf(lcKey) < 0)
                    {
                        loExchangegroupkey.Add(lcKey);
                        loExchangegroupcode.Add(StringTable.GetString(260571).PadRight(10, ' '));
                        loExchangegroup.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                    }

                    lcKey = Convert.ToString(loPositionrow["STOCKEXCHANGECODE"]) + "-" + Convert.ToString(loPositionrow[StringTable.GetString(249014)]) + "-" + lcUpdated;
                    if (loExchangegroupkey.IndexOf(lcKey) < 0)
                    {
                        loExchangegroupkey.Add(lcKey);
                        loExchangegroupcode.Add(Convert.ToString(loPositionrow["STOCKEXCHANGECODE"]));
                        loExchangegroup.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                    }

                    // The same four fields as the position key in a different order, collected in
                    // their own lists for the client update.
                    lcKey = Convert.ToString(loPositionrow["CLIENTCODE"]) + "-" + Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]).ToString() + "-" + Convert.ToString(loPositionrow["STOCKCODE"]) + "-" + Convert.ToString(loPositionrow[StringTable.GetString(249014)]);
                    if (loClientkey.IndexOf(lcKey) < 0)
                    {
                        loClientkey.Add(lcKey);
                        loClientcodelist.Add(Convert.ToString(loPositionrow["CLIENTCODE"]));
                        loClienttransactiontype.Add(Convert.ToInt32(loPositionrow["TRNSACTIONTYPE"]));
                        loClientstockcode.Add(Convert.ToString(loPositionrow["STOCKCODE"]));
                        loClientgroupcode.Add(Convert.ToString(loPositionrow[StringTable.GetString(249014)]));
                    }
                }
                #endregion

                // The transaction starts only after every file row has been read and every number
                // drawn, so failures up to here leave no rows written.
                loCmd.CommandType = CommandType.Text;
                loTran = loLdcommon.gcConn.BeginTransaction();
                loCmd.Transaction = loTran;

                #region Post into tables
                // Both branches add Detail entries, so this is false only when the position file
                // has no rows. In that case no statement runs and the transaction is disposed
                // without a commit.
                if (loDetailvoucherno.Count > 0)
                {
                    // The insert text is assembled from string-table fragments; the firm number
                    // and the formatted transaction date are spliced in as literal text rather
                    // than bound.
                    lcSql = StringTable.GetString(260753);
                    lcSql += StringTable.GetString(260796);
                    lcSql += StringTable.GetString(260903);
                    lcSql += StringTable.GetString(261103);
                    lcSql += StringTable.GetString(261307);
                    lcSql += StringTable.GetString(261414);
                    lcSql = lcSql + StringTable.GetString(261433) + loLdcommon.gcFirmnumber + StringTable.GetString(261448);
                    lcSql = lcSql + StringTable.GetString(261588) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(261653);
                    lcSql += StringTable.GetString(261690);
                    lcSql += StringTable.GetString(261844);
                    lcSql += StringTable.GetString(262034);
                    loCmd.CommandText = lcSql;
                    // With array binding, every parameter added below must hold an array of
                    // exactly this length. One ExecuteNonQuery then inserts all the detail entries
                    // in a single round trip.
                    loCmd.ArrayBindCount = loDetailvoucherno.Count;
                    // Clear is needed because the same parameter objects are reused; adding one
                    // that is already in a collection would fail or duplicate it.
                    loCmd.Parameters.Clear();
                    glcVoucherno.Value = loDetailvoucherno.ToArray();
                    glcDocumentno.Value = loDetaildocumentno.ToArray();
                    glcClientcode.Value = loDetailclientcode.ToArray();
                    glcTransactiontype.Value = loDetailtransactiontype.ToArray();
                    glcStockcode.Value = loDetailstockcode.ToArray();
                    glcGroupcode.Value = loDetailgroupcode.ToArray();
                    glcExchangecode.Value = loDetailexchangecode.ToArray();
                    glcAmount.Value = loDetailamount.ToArray();
                    glcDrorcr.Value = loDetaildrorcr.ToArray();
                    glcRate.Value = loDetailrate.ToArray();
                    glcRate1.Value = loDetailrate.ToArray();
                    glcContractno.Value = loDetailcontractno.ToArray();
                    glcCodegroup.Value = loDetailcodegroup.ToArray();
                    glcTransactiondate.Value = loDetailtransactiondate.ToArray();
                    glcBalance.Value = loDetailbalance.ToArray();
                    glcDecltax.Value = loDetaildecltax.ToArray();
                    glcRefnovoucherno.Value = loGlorefnovoucherno.ToArray();
                    glcRefnodebitnotes.Value = loGlorefnodebitnotes.ToArray();
                    glcTaxmultipliersum.Value = loGlotaxmultipliersum.ToArray();
                    // The command does not set BindByName, so ODP.NET binds by position: the order
                    // of these Add calls must match the placeholder order in the SQL.
                    loCmd.Parameters.Add(glcVoucherno);
                    loCmd.Parameters.Add(glcDocumentno);
                    loCmd.Parameters.Add(glcClientcode);
                    loCmd.Parameters.Add(glcTransactiontype);
                    loCmd.Parameters.Add(glcStockcode);
                    loCmd.Parameters.Add(glcGroupcode);
                    loCmd.Parameters.Add(glcExchangecode);
                    loCmd.Parameters.Add(glcAmount);
                    loCmd.Parameters.Add(glcDrorcr);
                    loCmd.Parameters.Add(glcRate);
                    loCmd.Parameters.Add(glcRate1);
                    loCmd.Parameters.Add(glcContractno);
                    loCmd.Parameters.Add(glcCodegroup);
                    loCmd.Parameters.Add(glcTransactiondate);
                    loCmd.Parameters.Add(glcBalance);
                    loCmd.Parameters.Add(glcDecltax);
                    loCmd.Parameters.Add(glcRefnovoucherno);
                    loCmd.Parameters.Add(glcRefnodebitnotes);
                    loCmd.Parameters.Add(glcTaxmultipliersum);
                    loCmd.ExecuteNonQuery();

                    // The header insert follows the detail insert inside the same transaction, so
                    // a failure in either one undoes both.
                    lcSql = StringTable.GetString(262264);
                    lcSql += StringTable.GetString(262321);
                    lcSql += StringTable.GetString(262448);
                    lcSql += StringTable.GetString(262582);
                    lcSql += StringTable.GetString(262677);
                    lcSql += StringTable.GetString(262780);
                    lcSql = lcSql + StringTable.GetString(262797) + loLdcommon.gcFirmnumber + StringTable.GetString(262808);
                    lcSql += StringTable.GetString(262944);
                    lcSql += StringTable.GetString(263138);
                    loCmd.CommandText = lcSql;
                    // The voucher header statement is bound with one element per voucher, two per
                    // position row, so its reference values come from the Ins lists, which hold
                    // one entry per voucher.
                    loCmd.ArrayBindCount = loInsvoucherno.Count;
                    loCmd.Parameters.Clear();
                    // Each header gets the voucher number, client, transaction type and stock of
                    // the row that created it; there are two per position row.
                    glcVoucherno.Value = loInsvoucherno.ToArray();
                    glcClientcode.Value = loInsclientcode.ToArray();
                    glcTransactiontype.Value = loInstransactiontype.ToArray();
                    glcStockcode.Value = loInsstockcode.ToArray();
                    glcVoucherreference.Value = loVoucherreference.ToArray();
                    glcVoucherreference1.Value = loVoucherreference1.ToArray();
                    glcSource.Value = loSource.ToArray();
                    // The source value is bound twice through two parameters, both from the same
                    // list.
                    glcSource1.Value = loSource.ToArray();
                    glcCashbroker.Value = loCashbroker.ToArray();
                    glcClientcodecs.Value = loClientcodecs.ToArray();
                    glcRefnovoucherno.Value = loInsrefnovoucherno.ToArray();
                    glcRefnodebitnotes.Value = loInsrefnodebitnotes.ToArray();
                    glcTaxmultipliersum.Value = loInstaxmultipliersum.ToArray();
                    loCmd.Parameters.Add(glcVoucherno);
                    loCmd.Parameters.Add(glcClientcode);
                    loCmd.Parameters.Add(glcTransactiontype);
                    loCmd.Parameters.Add(glcStockcode);
                    loCmd.Parameters.Add(glcVoucherreference);
                    loCmd.Parameters.Add(glcVoucherreference1);
                    loCmd.Parameters.Add(glcSource);
                    loCmd.Parameters.Add(glcSource1);
                    loCmd.Parameters.Add(glcCashbroker);
                    loCmd.Parameters.Add(glcClientcodecs);
                    loCmd.Parameters.Add(glcRefnovoucherno);
                    loCmd.Parameters.Add(glcRefnodebitnotes);
                    loCmd.Parameters.Add(glcTaxmultipliersum);
                    loCmd.ExecuteNonQuery();

                    // Runs only when at least one row took the matching branch; the Match lists
                    // were filled two per such row.
                    if (loMatchvoucherno.Count > 0)
                    {
                        // Reuses most fragments of the detail insert, with different opening,
                        // column and closing parts, together with the same firm number and date
                        // splicing.
                        lcSql = StringTable.GetString(263326);
                        lcSql += StringTable.GetString(260796);
                        lcSql += StringTable.GetString(263373);
                        lcSql += StringTable.GetString(261103);
                        lcSql += StringTable.GetString(261307);
                        lcSql += StringTable.GetString(261414);
                        lcSql = lcSql + StringTable.GetString(261433) + loLdcommon.gcFirmnumber + StringTable.GetString(261448);
                        lcSql = lcSql + StringTable.GetString(261588) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(261653);
                        lcSql += StringTable.GetString(261690);
                        lcSql += StringTable.GetString(263571);
                        lcSql += StringTable.GetString(263739);
                        loCmd.CommandText = lcSql;
                        // The count comes from the Match voucher list; every Match list and Match
                        // reference list was appended in step with it.
                        loCmd.ArrayBindCount = loMatchvoucherno.Count;
                        loCmd.Parameters.Clear();
                        glcVoucherno.Value = loMatchvoucherno.ToArray();
                        glcDocumentno.Value = loMatchdocumentno.ToArray();
                        glcClientcode.Value = loMatchclientcode.ToArray();
                        glcTransactiontype.Value = loMatchtransactiontype.ToArray();
                        glcStockcode.Value = loMatchstockcode.ToArray();
                        glcGroupcode.Value = loMatchgroupcode.ToArray();
                        glcExchangecode.Value = loMatchexchangecode.ToArray();
                        glcAmount.Value = loMatchamount.ToArray();
                        glcDrorcr.Value = loMatchdrorcr.ToArray();
                        glcRate.Value = loMatchrate.ToArray();
                        glcRate1.Value = loMatchrate.ToArray();
                        glcCodegroup.Value = loMatchcodegroup.ToArray();
                        glcTransactiondate.Value = loMatchtransactiondate.ToArray();
                        glcBalance.Value = loMatchbalance.ToArray();
                        glcDecltax.Value = loMatchdecltax.ToArray();
                        glcContractno.Value = loMatchcontractno.ToArray();
                        glcRefnovoucherno.Value = loMatchrefnovoucherno.ToArray();
                        glcRefnodebitnotes.Value = loMatchrefnodebitnotes.ToArray();
                        glcTaxmultipliersum.Value = loMatchtaxmultipliersum.ToArray();
                        loCmd.Parameters.Add(glcVoucherno);
                        loCmd.Parameters.Add(glcDocumentno);
                        loCmd.Parameters.Add(glcClientcode);
                        loCmd.Parameters.Add(glcTransactiontype);
                        loCmd.Parameters.Add(glcStockcode);
                        loCmd.Parameters.Add(glcGroupcode);
                        loCmd.Parameters.Add(glcExchangecode);
                        loCmd.Parameters.Add(glcAmount);
                        loCmd.Parameters.Add(glcDrorcr);
                        loCmd.Parameters.Add(glcRate);
                        loCmd.Parameters.Add(glcRate1);
                        loCmd.Parameters.Add(glcContractno);
                        loCmd.Parameters.Add(glcCodegroup);
                        loCmd.Parameters.Add(glcTransactiondate);
                        loCmd.Parameters.Add(glcBalance);
                        loCmd.Parameters.Add(glcDecltax);
                        loCmd.Parameters.Add(glcRefnovoucherno);
                        loCmd.Parameters.Add(glcRefnodebitnotes);
                        loCmd.Parameters.Add(glcTaxmultipliersum);
                        loCmd.ExecuteNonQuery();
                    }

                    // One update per distinct exchange code, with the firm number and the "
                    // UPDATED" text spliced into the statement.
                    if (loExchangecode.Count > 0)
                    {
                        lcSql = StringTable.GetString(263985);
                        lcSql = lcSql + StringTable.GetString(264044) + loLdcommon.gcFirmnumber + StringTable.GetString(264077) + lcUpdated + StringTable.GetString(264174);
                        lcSql += StringTable.GetString(264233);
                        lcSql += StringTable.GetString(264431);
                        lcSql += StringTable.GetString(264480);
                        lcSql += StringTable.GetString(264503);
                        lcSql += StringTable.GetString(264616);
                        lcSql += StringTable.GetString(264639);
                        loCmd.CommandText = lcSql;
                        // Only the exchange code is bound, so the array holds one element per
                        // distinct code collected in the loop.
                        loCmd.ArrayBindCount = loExchangecode.Count;
                        loCmd.Parameters.Clear();
                        glcExchangecode.Value = loExchangecode.ToArray();
                        loCmd.Parameters.Add(glcExchangecode);
                        loCmd.ExecuteNonQuery();
                    }

                    // One update per distinct exchange and group pair; the two arrays were filled
                    // together, so their lengths agree.
                    if (loExchangegroupcode.Count > 0)
                    {
                        lcSql = StringTable.GetString(264754);
                        lcSql = lcSql + StringTable.GetString(264823) + loLdcommon.gcFirmnumber + StringTable.GetString(264858) + lcUpdated + StringTable.GetString(264174);
                        lcSql += StringTable.GetString(265008);
                        lcSql += StringTable.GetString(264431);
                        lcSql += StringTable.GetString(264480);
                        lcSql += StringTable.GetString(265270);
                        lcSql += StringTable.GetString(264616);
                        lcSql += StringTable.GetString(265379);
                        loCmd.CommandText = lcSql;
                        loCmd.ArrayBindCount = loExchangegroupcode.Count;
                        loCmd.Parameters.Clear();
                        glcExchangecode.Value = loExchangegroupcode.ToArray();
                        glcGroupcode.Value = loExchangegroup.ToArray();
                        loCmd.Parameters.Add(glcExchangecode);
                        loCmd.Parameters.Add(glcGroupcode);
                        loCmd.ExecuteNonQuery();
                    }

                    // One update per distinct client, stock, group and transaction type
                    // combination. In this statement the stock code is bound before the
                    // transaction type, the reverse of the inserts above.
                    if (loPositionclientcode.Count > 0)
                    {
                        lcSql = StringTable.GetString(265511);
                        lcSql = lcSql + StringTable.GetString(264044) + loLdcommon.gcFirmnumber + StringTable.GetString(265556);
                        lcSql += StringTable.GetString(265643);
                        lcSql += StringTable.GetString(265851);
                        lcSql += StringTable.GetString(264431);
                        lcSql += StringTable.GetString(264480);
                        lcSql += StringTable.GetString(266147);
                        lcSql += StringTable.GetString(264616);
                        lcSql += StringTable.GetString(266281);
                        loCmd.CommandText = lcSql;
                        loCmd.ArrayBindCount = loPositionclientcode.Count;
                        loCmd.Parameters.Clear();
                        glcClientcode.Value = loPositionclientcode.ToArray();
                        glcTransactiontype.Value = loPositiontransactiontype.ToArray();
                        glcStockcode.Value = loPositionstockcode.ToArray();
                        glcGroupcode.Value = loPositiongroupcode.ToArray();
                        loCmd.Parameters.Add(glcClientcode);
                        loCmd.Parameters.Add(glcStockcode);
                        loCmd.Parameters.Add(glcTransactiontype);
                        loCmd.Parameters.Add(glcGroupcode);
                        loCmd.ExecuteNonQuery();
                    }

                    // The count is taken from the group list, which was filled alongside the other
                    // three client lists and so has the same length.
                    if (loClientcodelist.Count > 0)
                    {
                        lcSql = StringTable.GetString(266437);
                        lcSql = lcSql + StringTable.GetString(264044) + loLdcommon.gcFirmnumber + StringTable.GetString(265556);
                        lcSql += StringTable.GetString(266484);
                        lcSql += StringTable.GetString(266694);
                        lcSql += StringTable.GetString(264431);
                        lcSql += StringTable.GetString(264480);
                        lcSql += StringTable.GetString(266992);
                        lcSql += StringTable.GetString(264616);
                        lcSql += StringTable.GetString(267103);
                        loCmd.CommandText = lcSql;
                        loCmd.ArrayBindCount = loClientgroupcode.Count;
                        loCmd.Parameters.Clear();
                        glcClientcode.Value = loClientcodelist.ToArray();
                        glcTransactiontype.Value = loClienttransactiontype.ToArray();
                        glcStockcode.Value = loClientstockcode.ToArray();
                        glcGroupcode.Value = loClientgroupcode.ToArray();
                        loCmd.Parameters.Add(glcClientcode);
                        loCmd.Parameters.Add(glcStockcode);
                        loCmd.Parameters.Add(glcTransactiontype);
                        loCmd.Parameters.Add(glcGroupcode);
                        loCmd.ExecuteNonQuery();
                    }
                    // The commit comes only after every statement has succeeded; an exception from
                    // any of them reaches the catch block and rolls back all of them.
                    loTran.Commit();
                }
                #endregion

                // The connection is closed here, so the open-state check further down normally
                // finds nothing to do.
                loLdcommon.gcConn.Close();
                lcSql = null;
                loPostingdate?.Dispose();
                loPostingdate = null;
                loPositiontable?.Dispose();
                loPositiontable = null;
                loStriketable?.Dispose();
                loStriketable = null;
                loVoucherdetailtable?.Dispose();
                loVoucherdetailtable = null;
                // The transaction is disposed and set to null, so an exception later in this
                // cleanup does not call Rollback on it in the catch block.
                loTran?.Dispose();
                loTran = null;
                // The command's parameters are cleared before the parameter objects themselves are
                // disposed below; the finally block disposes the command again only if it is still
                // set.
                loCmd?.Parameters.Clear(); loCmd?.Dispose(); loCmd = null;
                // Each parameter is disposed and set to null; they are local to this call and
                // shared only among its statements.
                glcVoucherno?.Dispose(); glcVoucherno = null;
                glcDocumentno?.Dispose(); glcDocumentno = null;
                glcClientcode?.Dispose(); glcClientcode = null;
                glcStockcode?.Dispose(); glcStockcode = null;
                glcTransactiontype?.Dispose(); glcTransactiontype = null;
                glcGroupcode?.Dispose(); glcGroupcode = null;
                glcExchangecode?.Dispose(); glcExchangecode = null;
                glcAmount?.Dispose(); glcAmount = null;
                glcDrorcr?.Dispose(); glcDrorcr = null;
                glcRate?.Dispose(); glcRate = null;
                glcRate1?.Dispose(); glcRate1 = null;
                glcCodegroup?.Dispose(); glcCodegroup = null;
                glcBalance?.Dispose(); glcBalance = null;
                glcDecltax?.Dispose(); glcDecltax = null;
                glcTransactiondate?.Dispose(); glcTransactiondate = null;
                glcRefnovoucherno?.Dispose(); glcRefnovoucherno = null;
                glcRefnodebitnotes?.Dispose(); glcRefnodebitnotes = null;
                glcTaxmultipliersum?.Dispose(); glcTaxmultipliersum = null;
                glcVoucherreference?.Dispose(); glcVoucherreference = null;
                glcVoucherreference1?.Dispose(); glcVoucherreference1 = null;
                glcSource?.Dispose(); glcSource = null;
                glcSource1?.Dispose(); glcSource1 = null;
                glcCashbroker?.Dispose(); glcCashbroker = null;
                glcClientcodecs?.Dispose(); glcClientcodecs = null;
                glcContractno?.Dispose(); glcContractno = null;

                // Clearing and setting each list to null has no effect outside this method, since
                // every list is local.
                loInsvoucherno.Clear(); loInsvoucherno = null;
                loInsclientcode.Clear(); loInsclientcode = null;
                loInsstockcode.Clear(); loInsstockcode = null;
                loInstransactiontype.Clear(); loInstransactiontype = null;
                loDetailvoucherno.Clear(); loDetailvoucherno = null;
                loDetaildocumentno.Clear(); loDetaildocumentno = null;
                loDetailgroupcode.Clear(); loDetailgroupcode = null;
                loDetailexchangecode.Clear(); loDetailexchangecode = null;
                loDetailclientcode.Clear(); loDetailclientcode = null;
                loDetailstockcode.Clear(); loDetailstockcode = null;
                loDetailcodegroup.Clear(); loDetailcodegroup = null;
                loVoucherreference.Clear(); loVoucherreference = null;
                loDetaildrorcr.Clear(); loDetaildrorcr = null;
                loDetailtransactiondate.Clear(); loDetailtransactiondate = null;
                loSource.Clear(); loSource = null;
                loVoucherreference1.Clear(); loVoucherreference1 = null;
                loDetailamount.Clear(); loDetailamount = null;
                loDetailbalance.Clear(); loDetailbalance = null;
                loDetaildecltax.Clear(); loDetaildecltax = null;
                loCashbroker.Clear(); loCashbroker = null;
                loClientcodecs.Clear(); loClientcodecs = null;
                loDetailtransactiontype.Clear(); loDetailtransactiontype = null;
                loDetailrate.Clear(); loDetailrate = null;
                loGlorefnovoucherno.Clear(); loGlorefnovoucherno = null;
                loGlorefnodebitnotes.Clear(); loGlorefnodebitnotes = null;
                loGlotaxmultipliersum.Clear(); loGlotaxmultipliersum = null;
                loMatchvoucherno.Clear(); loMatchvoucherno = null;
                loMatchdocumentno.Clear(); loMatchdocumentno = null;
                loMatchgroupcode.Clear(); loMatchgroupcode = null;
                loMatchexchangecode.Clear(); loMatchexchangecode = null;
                loMatchclientcode.Clear(); loMatchclientcode = null;
                loMatchstockcode.Clear(); loMatchstockcode = null;
                loMatchcodegroup.Clear(); loMatchcodegroup = null;
                loMatchdrorcr.Clear(); loMatchdrorcr = null;
                loMatchtransactiondate.Clear(); loMatchtransactiondate = null;
                loMatchamount.Clear(); loMatchamount = null;
                loMatchbalance.Clear(); loMatchbalance = null;
                loMatchdecltax.Clear(); loMatchdecltax = null;
                loMatchtransactiontype.Clear(); loMatchtransactiontype = null;
                loMatchrate.Clear(); loMatchrate = null;
                loDetailcontractno.Clear(); loDetailcontractno = null;
                loMatchcontractno.Clear(); loMatchcontractno = null;
                loMatchrefnovoucherno.Clear(); loMatchrefnovoucherno = null;
                loMatchrefnodebitnotes.Clear(); loMatchrefnodebitnotes = null;
                loMatchtaxmultipliersum.Clear(); loMatchtaxmultipliersum = null;
                loPositionclientcode.Clear(); loPositionclientcode = null;
                loPositionstockcode.Clear(); loPositionstockcode = null;
                loPositiongroupcode.Clear(); loPositiongroupcode = null;
                loPositionkey.Clear(); loPositionkey = null;
                loPositiontransactiontype.Clear(); loPositiontransactiontype = null;
                loExchangecode.Clear(); loExchangecode = null;
                loExchangekey.Clear(); loExchangekey = null;
                loExchangegroupcode.Clear(); loExchangegroupcode = null;
                loExchangegroup.Clear(); loExchangegroup = null;
                loExchangegroupkey.Clear(); loExchangegroupkey = null;
                loClientcodelist.Clear(); loClientcodelist = null;
                loClienttransactiontype.Clear(); loClienttransactiontype = null;
                loClientstockcode.Clear(); loClientstockcode = null;
                loClientgroupcode.Clear(); loClientgroupcode = null;
                loClientkey.Clear(); loClientkey = null;

                // Normally false because the connection was closed above; kept so that the method
                // ends with the connection closed in any case.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // "Y" is the only success value; every failure path returns null.
                return "Y";
            }
            catch (Exception loExp)
            {
                // loTran is set only once posting has begun, so failures during validation or list
                // building have nothing to roll back.
                if (loTran != null)
                {
                    loTran.Rollback();
                }
                string lcSourcecode = string.Empty;
                // Extracts a source location from the stack trace, if there is one, for the logged
                // message.
                if (Regex.IsMatch(loExp.StackTrace, " in "))
                {
                    if ((Regex.Match(loExp.StackTrace, " in ").Index) > 0)
                    {
                        // Takes the text starting six characters after the start of the first " in
                        // ", which skips that four-character marker and two more characters.
                        lcSourcecode = Convert.ToString(loExp.StackTrace.Substring(loExp.StackTrace.IndexOf(" in ", 0) + 6));
                    }
                }

                // The message combines the exception text, this method's name and the extracted
                // location, and it replaces whatever gcErrormessage held before.
                loLdcommon.gcErrormessage = "Error :" + loExp.Message + System.Environment.NewLine + "SourceCode :" + System.Reflection.MethodBase.GetCurrentMethod().Name + " - " + lcSourcecode;
                // lcSql carries the last statement text built, or the last number query, which
                // helps locate the step that failed.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loExp.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // After a caught exception the connection is closed, and the finally block then
                // disposes it.
                return null;
            }
            finally
            {
                // Runs on every exit path, including the early validation returns. The command and
                // the shared adapter and connection on loLdcommon are always released.
                loCmd?.Dispose();
                // Disposes only the last adapter stored on loLdcommon and clears it, so no adapter
                // from this call stays on the shared object.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The shared connection is disposed and set to null on every exit, so loLdcommon
                // needs a new open connection before this or any other method can use gcConn
                // again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
