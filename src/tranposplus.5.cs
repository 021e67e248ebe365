/*
 * Contractdetails assembles an Oracle query from StringTable fragments, the caller's filter
 * strings and session values held on the ldclasslibrary object, then runs it through an
 * OracleDataAdapter on that object's connection and returns the filled DataTable. It first checks
 * three preconditions: the connection must already be open, a 64-bit OS must be running a 64-bit
 * process, and the contract settlement filter must be non-empty. Three optional fragments (text3
 * for client filters, text4 and text5 for branch scope) are spliced into the middle of the query.
 * Every failure, including an empty result, sets gcErrormessage and returns null. The finally
 * block disposes the adapter and the connection and clears both fields on loLdcommon, so the
 * caller must supply a new connection before the next call.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using BLL;
using EmbeddedResources;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace tranpluspos
{
    public partial class tranposplus : BllDisposable
    {
        /// <summary>
        /// Returns null whenever it fails; the reason is then in loLdcommon.gcErrormessage.
        /// tnAngleselection values 5, 6 and 7 add extra query fragments. The start/end code and
        /// name pairs count only when both ends are given. tcCashsettlementfilter,
        /// tcFosettlementfilter and tcContractsettlementfilter go into the query text exactly as
        /// passed.
        /// </summary>
        public DataTable Contractdetails(
            int tnAngleselection,
            string tcClientfilter,
            string tcContractsettlementfilter,
            ldclasslibrary loLdcommon,
            string tcStartclientcode,
            string tcEndclientcode,
            string tcStartclientname,
            string tcEndclientname,
            string tcCashsettlementfilter,
            string tcFosettlementfilter
        )
        {
            // Declared outside the try so the catch block can write the query built so far to the
            // error log; it is still empty if the failure happens before assembly starts.
            string text = string.Empty;
            try
            {
                // An early return here still runs the finally block, which disposes the connection
                // and sets gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(1);
                    return null;
                }
                // The check runs only on a 64-bit OS, so on a 32-bit OS a 32-bit process is
                // allowed through.
                if (Environment.Is64BitOperatingSystem)
                {
                    bool is64BitProcess = Environment.Is64BitProcess;
                    if (!is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(153);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Required because this filter is appended to the query unconditionally further
                // down; checking it here avoids sending a query without it.
                if (string.IsNullOrEmpty(tcContractsettlementfilter))
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(254611);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // Holds the client-level conditions in a fixed order: free-form client filter,
                // then code range, then name range. It stays empty when none of them is supplied.
                string text3 = string.Empty;
                // A null tcClientfilter throws on Trim, which lands in the catch block and returns
                // null, so callers should pass an empty string when there is no filter.
                if (!(tcClientfilter.Trim() == string.Empty))
                {
                    // Before the filter is wrapped, every occurrence of one StringTable string in
                    // it is replaced by another.
                    text3 =
                        text3
                        + StringTable.GetString(254724)
                        + tcClientfilter.Replace(
                            StringTable.GetString(456),
                            StringTable.GetString(254767)
                        )
                        + StringTable.GetString(510);
                }
                // A one-sided range (only a start or only an end) is ignored completely instead of
                // being applied as an open bound. Both ends go through EscapeSqlLiteral.
                if (
                    !string.IsNullOrEmpty(tcStartclientcode)
                    && !string.IsNullOrEmpty(tcEndclientcode)
                )
                {
                    text3 =
                        text3
                        + StringTable.GetString(254808)
                        + EscapeSqlLiteral(tcStartclientcode)
                        + StringTable.GetString(254851)
                        + EscapeSqlLiteral(tcEndclientcode)
                        + StringTable.GetString(2174);
                }
                if (
                    !string.IsNullOrEmpty(tcStartclientname)
                    && !string.IsNullOrEmpty(tcEndclientname)
                )
                {
                    text3 =
                        text3
                        + StringTable.GetString(109903)
                        + EscapeSqlLiteral(tcStartclientname)
                        + StringTable.GetString(109950)
                        + EscapeSqlLiteral(tcEndclientname)
                        + StringTable.GetString(2174);
                }
                DataTable dataTable2 = new DataTable();
                // Both branch-scope fragments stay empty unless gcBranchid starts with the
                // StringTable 2116 character and is not equal to the StringTable 2119 value. In
                // that case no branch restriction is added.
                string text4 = "";
                string text5 = "";
                // Substring(0, 1) throws when gcBranchid is empty, which sends control to the
                // catch block.
                if (
                    loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(2116)
                    && loLdcommon.gcBranchid != StringTable.GetString(2119)
                )
                {
                    // gnSubho of 1 selects the sub-branch path. Any other value uses the
                    // single-branch fragment built from gcBranchcode further down.
                    if (loLdcommon.gnSubho == 1)
                    {
                        int num = 1;
                        // Entries are listed inline only when gaSubbranchho has at most 75 of
                        // them, or when gnIndividuallogin is 1. With 76 or more entries and no
                        // individual login, the else branch builds a fragment from gcFirmnumber
                        // and gcUserid instead.
                        if (
                            loLdcommon.gaSubbranchho.Length <= 75
                            || loLdcommon.gnIndividuallogin == 1
                        )
                        {
                            text4 = StringTable.GetString(2130);
                            num = 0;
                            // Each entry is wrapped in the 223824 and 2174 fragments. If the next
                            // entry is non-blank, the 2288 separator follows; if the next entry is
                            // blank, the 2297 closer follows and the loop stops. The last entry
                            // always gets the closer. Example: {"A", "B", ""} emits A, separator,
                            // B, closer, then breaks at index 1. If the array is empty, only the
                            // opening 2130 fragment is written.
                            while (num <= loLdcommon.gaSubbranchho.Length - 1)
                            {
                                text4 =
                                    text4
                                    + StringTable.GetString(223824)
                                    + loLdcommon.gaSubbranchho[num]
                                    + StringTable.GetString(2174);
                                if (num + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[num + 1].Trim() != string.Empty)
                                    {
                                        text4 += StringTable.GetString(2288);
                                    }
                                    else
                                    {
                                        text4 += StringTable.GetString(2297);
                                        break;
                                    }
                                }
                                else
                                {
                                    text4 += StringTable.GetString(2297);
                                }
                                num++;
                            }
                            // text5 is built only when at least one of these eight flags is 1.
                            // Inside the loop the flags are tested in a different fixed order, and
                            // the first flag that is set decides the fragment used for every
                            // sub-branch code.
                            if (
                                loLdcommon.gnFamilyfilter == 1
                                || loLdcommon.gnSubFamilyfilter == 1
                                || loLdcommon.gnDealerfilter == 1
                                || loLdcommon.gnTeamleaderfilter == 1
                                || loLdcommon.gnIntroducerfilter == 1
                                || loLdcommon.gnRelationshipfilter == 1
                                || loLdcommon.gnCurDealerfilter == 1
                                || loLdcommon.gnCrossdealerfilter == 1
                            )
                            {
                                num = 0;
                                text5 += StringTable.GetString(2130);
                                num = 0;
                                // Uses the same separator and blank-entry termination rule as the
                                // gaSubbranchho loop, applied to gaSubbranchcode.
                                while (num <= loLdcommon.gaSubbranchcode.Length - 1)
                                {
                                    // Priority order is family, sub-family, dealer, current
                                    // dealer, cross dealer, team leader, introducer. The outer
                                    // condition ensures that the final else is reached only when
                                    // gnRelationshipfilter is the set flag.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        text5 =
                                            text5
                                            + StringTable.GetString(2300)
                                            + loLdcommon.gaSubbranchcode[num]
                                            + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        text5 =
                                            text5
                                            + StringTable.GetString(2333)
                                            + loLdcommon.gaSubbranchcode[num]
                                            + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        text5 =
                                            text5
                                            + StringTable.GetString(2372)
                                            + loLdcommon.gaSubbranchcode[num]
                                            + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        text5 =
                                            text5
                                            + StringTable.GetString(2413)
                                            + loLdcommon.gaSubbranchcode[num]
                                            + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // Uses the same 2372 prefix as the dealer case, then adds
                                        // the 2462 fragment and the same code a second time.
                                        text5 =
                                            text5
                                            + StringTable.GetString(2372)
                                            + loLdcommon.gaSubbranchcode[num]
                                            + StringTable.GetString(2462)
                                            + loLdcommon.gaSubbranchcode[num]
                                            + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        text5 =
                                            text5
                                            + StringTable.GetString(2519)
                                            + loLdcommon.gaSubbranchcode[num]
                                            + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        text5 =
                                            text5
                                            + StringTable.GetString(2562)
                                            + loLdcommon.gaSubbranchcode[num]
                                            + StringTable.GetString(2174);
                                    }
                                    else
                                    {
                                        text5 =
                                            text5
                                            + StringTable.GetString(2613)
                                            + loLdcommon.gaSubbranchcode[num]
                                            + StringTable.GetString(2174);
                                    }
                                    if (num + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[num + 1].Trim() != string.Empty)
                                        {
                                            text5 += StringTable.GetString(2288);
                                        }
                                        else
                                        {
                                            text5 += StringTable.GetString(2297);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        text5 += StringTable.GetString(2297);
                                    }
                                    num++;
                                }
                            }
                        }
                        else
                        {
                            // Fallback for long sub-branch lists: the fragment is keyed on firm
                            // number and the escaped user id instead of listing each sub-branch.
                            text4 = StringTable.GetString(223857);
                            text4 =
                                text4
                                + StringTable.GetString(2840)
                                + loLdcommon.gcFirmnumber
                                + StringTable.GetString(2913)
                                + EscapeSqlLiteral(loLdcommon.gcUserid)
                                + StringTable.GetString(2174);
                            text4 += StringTable.GetString(2974);
                        }
                    }
                    else
                    {
                        // Not a sub-branch head office: the fragment uses the single gcBranchcode,
                        // and text5 stays empty.
                        text4 =
                            StringTable.GetString(224031)
                            + loLdcommon.gcBranchcode
                            + StringTable.GetString(2174);
                    }
                }
                // Fixed fragments are concatenated in order, with gcFirmnumber inserted at several
                // points. The order of these lines is the order of the final query text, so a
                // reordered or removed line changes the SQL.
                text = string.Empty;
                text = StringTable.GetString(254896);
                text += StringTable.GetString(254957);
                text += StringTable.GetString(255034);
                text += StringTable.GetString(255115);
                text += StringTable.GetString(255190);
                text += StringTable.GetString(255267);
                text += StringTable.GetString(255358);
                text += StringTable.GetString(255433);
                text += StringTable.GetString(255516);
                text += StringTable.GetString(255607);
                text += StringTable.GetString(255698);
                text += StringTable.GetString(255785);
                text += StringTable.GetString(255908);
                text += StringTable.GetString(110129);
                text += StringTable.GetString(255999);
                text += StringTable.GetString(256082);
                text += StringTable.GetString(256169);
                text += StringTable.GetString(256256);
                text += StringTable.GetString(256414);
                text += StringTable.GetString(256519);
                text =
                    text
                    + StringTable.GetString(256580)
                    + loLdcommon.gcFirmnumber
                    + StringTable.GetString(2174);
                // The cash settlement filter is appended directly with no wrapping; it must
                // already be a complete fragment that fits between 256649 and 256726.
                text =
                    text
                    + StringTable.GetString(256649)
                    + tcCashsettlementfilter;
                text += StringTable.GetString(256726);
                text += StringTable.GetString(256755);
                text += StringTable.GetString(256864);
                text =
                    text
                    + StringTable.GetString(256933)
                    + loLdcommon.gcFirmnumber
                    + StringTable.GetString(2174);
                text =
                    text
                    + StringTable.GetString(257006)
                    + tcFosettlementfilter;
                text += StringTable.GetString(257087);
                // This condition must match the one on tnAngleselection further down. The two
                // insertions belong to the same query, and changing one without the other would
                // leave them out of step.
                if (
                    tnAngleselection == 5
                    || tnAngleselection == 6
                    || tnAngleselection == 7
                )
                {
                    text += StringTable.GetString(257130);
                }
                text =
                    text
                    + StringTable.GetString(257233)
                    + loLdcommon.gcFirmnumber
                    + StringTable.GetString(2174);
                text += StringTable.GetString(257298);
                // The separator 27146 is emitted between the contract settlement filter and text3,
                // text4 and text5 even when those parts are empty, so each empty part still leaves
                // its separator in the query.
                text =
                    text
                    + tcContractsettlementfilter
                    + StringTable.GetString(27146)
                    + text3
                    + StringTable.GetString(27146)
                    + text4
                    + StringTable.GetString(27146)
                    + text5;
                text += StringTable.GetString(257365);
                text += StringTable.GetString(257468);
                text += StringTable.GetString(257563);
                text += StringTable.GetString(257656);
                // The financial year is inserted as its decimal ToString form, between the 257743
                // and 27146 fragments.
                text =
                    text
                    + StringTable.GetString(257743)
                    + loLdcommon.gnFinancialyear.ToString()
                    + StringTable.GetString(27146);
                text += StringTable.GetString(257814);
                text += StringTable.GetString(257917);
                text += StringTable.GetString(258020);
                text += StringTable.GetString(258111);
                text += StringTable.GetString(258200);
                text += StringTable.GetString(258283);
                text += StringTable.GetString(258392);
                if (
                    tnAngleselection == 5
                    || tnAngleselection == 6
                    || tnAngleselection == 7
                )
                {
                    text += StringTable.GetString(258507);
                    text += StringTable.GetString(258602);
                    text += StringTable.GetString(258683);
                    text += StringTable.GetString(258790);
                    text += StringTable.GetString(258881);
                    text += StringTable.GetString(191568);
                    // Angle 5 gets only the shared block above; 6 and 7 each add one more fragment
                    // of their own.
                    if (tnAngleselection == 6)
                    {
                        text += StringTable.GetString(26842);
                    }
                    else if (tnAngleselection == 7)
                    {
                        text += StringTable.GetString(26909);
                    }
                }
                // The adapter is stored on loLdcommon instead of in a local so that the finally
                // block can dispose it on every path. The connection is already known to be open
                // here.
                loLdcommon.moDataadapter = new OracleDataAdapter(text, loLdcommon.gcConn);
                int num2 = loLdcommon.moDataadapter.Fill(dataTable2);
                // An empty result is treated as a failure: the table is disposed and null is
                // returned. Callers can tell this case apart from an exception only through
                // gcErrormessage.
                if (dataTable2.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(106772);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    DataTable datatable = dataTable2;
                    if (datatable != null)
                    {
                        datatable.Dispose();
                    }
                    dataTable2 = null;
                    text = null;
                    return null;
                }
                // On success the connection is closed before returning, and the caller takes
                // ownership of the DataTable and its disposal.
                text = null;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return dataTable2;
            }
            catch (Exception ex)
            {
                // num3 stays 0 unless the 109606 pattern matches the stack trace at an index above
                // 0. In that case the text starting 6 characters after the first occurrence of
                // 109617 is converted to an integer.
                int num3 = 0;
                if (Regex.IsMatch(ex.StackTrace, StringTable.GetString(109606)))
                {
                    int num4 = Regex
                        .Match(ex.StackTrace, StringTable.GetString(109606))
                        .Index;
                    if (num4 > 0)
                    {
                        num3 = Convert.ToInt32(
                            ex.StackTrace.Substring(
                                ex.StackTrace.IndexOf(StringTable.GetString(109617), 0) + 6
                            )
                        );
                    }
                }
                // The message combines StringTable labels, the exception message, a newline, the
                // current method name from reflection (Contractdetails) and num3.
                loLdcommon.gcErrormessage =
                    StringTable.GetString(109630)
                    + ex.Message
                    + Environment.NewLine
                    + StringTable.GetString(109677)
                    + MethodBase.GetCurrentMethod().Name
                    + StringTable.GetString(109696)
                    + num3.ToString();
                // Closed here as well, because the exception may have been thrown after the
                // connection check passed while it was still open.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log gets the stack trace, the composed message, the firm number, the user id
                // joined directly to the login IP address, and the query text as built so far
                // (possibly partial or empty).
                loLdcommon.WriteToErrorLog(
                    StringTable.GetString(258980),
                    ex.StackTrace,
                    loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber,
                    loLdcommon.gcUserid + loLdcommon.gcLoginipaddress,
                    text
                );
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns. The adapter is disposed only if
                // it was created, but gcConn is disposed unconditionally, and both fields are left
                // null for the caller.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
