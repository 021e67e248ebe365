/*
 * Builds one large Oracle SQL text for a client listing, runs it through an OracleDataAdapter on
 * the caller's connection and returns the rows as a DataTable, or null when a check fails or an
 * exception is thrown. The text is put together from StringTable fragments in stages: default cash
 * and fo strings, a pair of client filters (lcSubquery and lcSubserviceid), branch and family
 * restrictions read from the session object, and an optional due-date condition. The switch on the
 * absolute selection value then joins these pieces into one of several query shapes. All shared
 * state lives on the loLdcommon argument. It supplies the open connection and the firm, user and
 * branch settings, and it receives gcErrormessage and the data adapter. Its connection is disposed
 * and set to null on every exit, so each call needs a fresh open connection.
 */
#pragma warning disable BC42016
#pragma warning disable CS0162

using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Reflection;
using System.Text.RegularExpressions;
using EmbeddedResources;


namespace tranpluspos
{
    public partial class tranposplus : BLL.BllDisposable
    {

        #region List On Screen
        /// <summary>
        /// Returns the filled table on success, or null with the reason left in
        /// loLdcommon.gcErrormessage. tnAngleselection picks the query shape by its absolute value:
        /// 1 and 4, 2, 3, 5, 6, 7 to 9, and 10. Several checks compare the raw value instead, so a
        /// negative selection runs the matching case with some extra fragments turned off.
        /// tcOrdercriteria picks the ordering, tnPrintbouncedcontract and tnOnlyfailures add a
        /// due-date condition, and tnMergeContract with tdTransactiondate choose its form.
        /// </summary>
        public System.Data.DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcCashstring, string tcFostring, string tcBackend, Ldcommon.ldclasslibrary loLdcommon, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname, string tcClientfilter, int tnPrintbouncedcontract, int tnOnlyfailures, string tcDigitalfilter, int tnMergeContract, System.DateTime tdTransactiondate)
        {
            // Starts as an empty string rather than null because cases 3, 5 and 6 build with +=
            // from this value. A selection that matches no case leaves it empty, and the catch
            // block passes whatever it holds to the error log.
            string lcQuery = string.Empty;
            // Two parallel client-filter texts built from the same inputs with different
            // fragments. The query shapes put lcSubserviceid into the half that carries
            // tcCashstring and lcSubquery into the half that carries tcFostring.
            string lcSubquery, lcSubserviceid;
            System.Data.DataTable loDatatable;
            // lcBranchquery travels with tcCashstring and lcAdditionalquery with tcFostring, while
            // lcFamilyquery is added to both halves. All three stay empty when the branch rules
            // below do not apply.
            string lcBranchquery, lcAdditionalquery, lcFamilyquery;
            int lnI;
            // Filled only for selections 1, 4 and 7 to 10, and only when a bounced-contract or
            // failures-only listing is asked for; otherwise it stays empty and is never attached.
            string lcDuedateexpression;
            int lnSelection;

            // Every return inside this try, the early ones included, passes through the finally
            // block. So the adapter and connection on loLdcommon are disposed and cleared
            // whichever way the method leaves.
            try
            {
                // Precondition: the caller must open gcConn before calling. A closed or broken
                // connection sets an error message and returns null without building or running
                // any query.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(210141);
                    return null;
                }

                // On a 64-bit operating system the method refuses to run in a 32-bit process. On a
                // 32-bit operating system the inner check is skipped and execution continues.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(153);
                        // Closing here happens before the return; the finally block still disposes
                        // the connection and sets the reference to null afterwards.
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // At least one of the two strings must be supplied, and the call fails only when
                // both are null or empty. If just one is given, the blocks below fill in a default
                // for the other.
                if (string.IsNullOrEmpty(tcCashstring) && (string.IsNullOrEmpty(tcFostring)))
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(210345);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Raw comparison, not the absolute value the later switch uses. A selection of -2
                // takes the else defaults here while still running case 2 of the query switch.
                if (tnAngleselection == 2)
                {
                    // Each default is applied on its own. A caller who passes only tcFostring
                    // keeps that value and receives the selection-2 default for tcCashstring.
                    if (string.IsNullOrEmpty(tcCashstring))
                    {
                        tcCashstring = StringTable.GetString(4128);
                    }

                    if (string.IsNullOrEmpty(tcFostring))
                    {
                        tcFostring = StringTable.GetString(4278);
                    }
                }
                else
                {
                    // Every selection other than exactly 2, including 0 and negative values, takes
                    // these two defaults.
                    if (string.IsNullOrEmpty(tcCashstring))
                    {
                        tcCashstring = StringTable.GetString(4440);
                    }

                    if (string.IsNullOrEmpty(tcFostring))
                    {
                        tcFostring = StringTable.GetString(4578);
                    }
                }

                // Both filters start empty so the range blocks below can append to them whether or
                // not a client filter was given.
                lcSubquery = string.Empty;
                lcSubserviceid = string.Empty;
                // Trim is called on tcClientfilter directly, so a null filter raises an exception
                // that the catch block turns into a null result. A filter of spaces only counts as
                // no filter here.
                if (!(tcClientfilter.Trim() == string.Empty))
                {
                    // For selection 2, every occurrence of fragment 456 in the caller's filter is
                    // replaced. The replacement differs for each of the two outputs, and each
                    // result sits between its own prefix and the shared closing fragment 510.
                    if (tnAngleselection == 2)
                    {
                        lcSubquery = lcSubquery + StringTable.GetString(403) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(459)) + StringTable.GetString(510);
                        lcSubserviceid = lcSubserviceid + StringTable.GetString(517) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(566)) + StringTable.GetString(510);
                    }
                    else
                    {
                        // Every other selection value uses a third and fourth replacement and
                        // prefix pair, again closed by fragment 510.
                        lcSubquery = lcSubquery + StringTable.GetString(613) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(662)) + StringTable.GetString(510);
                        lcSubserviceid = lcSubserviceid + StringTable.GetString(709) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(754)) + StringTable.GetString(510);
                    }
                }
                // The code range applies only when both ends are given. A start code with an empty
                // end code, or the reverse, adds no range at all. Both ends pass through
                // EscapeSqlLiteral before being placed in the text.
                if (!string.IsNullOrEmpty(tcStartclientcode) && !string.IsNullOrEmpty(tcEndclientcode))
                {
                    // Raw comparison again: only exactly 2 takes these fragments, and -2 uses the
                    // else pair.
                    if (tnAngleselection == 2)
                    {
                        // Each filter appends its own opening and middle fragments around the two
                        // codes and ends with fragment 2174, the suffix used throughout this
                        // method.
                        lcSubquery = lcSubquery + StringTable.GetString(210432) + EscapeSqlLiteral(tcStartclientcode) + StringTable.GetString(210485) + EscapeSqlLiteral(tcEndclientcode) + StringTable.GetString(2174);
                        lcSubserviceid = lcSubserviceid + StringTable.GetString(210540) + EscapeSqlLiteral(tcStartclientcode) + StringTable.GetString(210589) + EscapeSqlLiteral(tcEndclientcode) + StringTable.GetString(2174);
                    }
                    else
                    {
                        lcSubquery = lcSubquery + StringTable.GetString(109711) + EscapeSqlLiteral(tcStartclientcode) + StringTable.GetString(109760) + EscapeSqlLiteral(tcEndclientcode) + StringTable.GetString(2174);
                        lcSubserviceid = lcSubserviceid + StringTable.GetString(109811) + EscapeSqlLiteral(tcStartclientcode) + StringTable.GetString(109856) + EscapeSqlLiteral(tcEndclientcode) + StringTable.GetString(2174);
                    }
                }
                // The name range is identical for every selection, and both filters receive the
                // same text, unlike the code range above. As with codes, both ends must be
                // non-empty.
                if (!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
                {
                    lcSubquery = lcSubquery + StringTable.GetString(109903) + EscapeSqlLiteral(tcStartclientname) + StringTable.GetString(109950) + EscapeSqlLiteral(tcEndclientname) + StringTable.GetString(2174);
                    lcSubserviceid = lcSubserviceid + StringTable.GetString(109903) + EscapeSqlLiteral(tcStartclientname) + StringTable.GetString(109950) + EscapeSqlLiteral(tcEndclientname) + StringTable.GetString(2174);
                }

                // The table is created before the branch logic so Fill can load rows into it
                // later. On success it is the only object handed back to the caller.
                loDatatable = new System.Data.DataTable();
                lcBranchquery = "";
                lcAdditionalquery = "";
                lcFamilyquery = "";
                lnI = 0;

                lcBranchquery = "";
                // Branch restrictions are added only when the first character of gcBranchid equals
                // fragment 2116 and the whole id differs from fragment 2119. For any other id the
                // three restriction strings stay empty and the query is not narrowed by branch.
                // gcBranchid needs at least one character, because Substring(0, 1) throws on an
                // empty string.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(2116))
                {
                    if ((loLdcommon.gcBranchid != StringTable.GetString(2119)))
                    {
                        // A gnSubho of 1 takes the list or lookup forms below and may add a family
                        // restriction. Any other value restricts to the single gcBranchcode
                        // further down.
                        if (loLdcommon.gnSubho == 1)
                        {
                            lnI = 0;
                            // The inline list is used when gaSubbranchho holds at most 75 entries
                            // or gnIndividuallogin is 1. Otherwise a fixed text keyed on
                            // gcFirmnumber and the escaped gcUserid replaces the list. For
                            // example, a 76-entry array with gnIndividuallogin at 0 never lists
                            // its codes.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // Both restriction strings open with fragment 2130, and the loop
                                // then adds one item per entry.
                                lcBranchquery = StringTable.GetString(2130);
                                lcAdditionalquery = StringTable.GetString(2130);
                                lnI = 0;
                                // After each item the loop chooses between separator 2288 and
                                // closing fragment 2297. Example: with entries A, B and a blank
                                // third, the loop adds opener, A, separator and B. Because the
                                // next entry is blank, it then adds the closer and stops, so the
                                // blank entry and anything after it are ignored. The entry at
                                // index 0 is appended whatever it holds, since only the following
                                // entry is tested.
                                for (lnI = 0; lnI <= (loLdcommon.gaSubbranchho).Length - 1; lnI++)
                                {
                                    // Cases 1, 3 and default share one branch, so every absolute
                                    // selection other than 2 (4 to 10 included) uses the same
                                    // prefixes here.
                                    switch (System.Math.Abs(tnAngleselection))
                                    {
                                        case 1:
                                        case 3:
                                        default:
                                            {
                                                // Each code sits between a selection-specific prefix
                                                // and suffix 2174, once in each of the two strings,
                                                // with different prefixes for the cash-side and
                                                // fo-side strings.
                                                lcBranchquery = lcBranchquery + StringTable.GetString(2143) + loLdcommon.gaSubbranchho[lnI] + StringTable.GetString(2174);
                                                lcAdditionalquery = lcAdditionalquery + StringTable.GetString(2179) + loLdcommon.gaSubbranchho[lnI] + StringTable.GetString(2174);

                                                break;
                                            }

                                        case 2:
                                            {
                                                // Selection 2 wraps the same code in its own pair of
                                                // prefixes, 2214 and 2249.
                                                lcBranchquery = lcBranchquery + StringTable.GetString(2214) + loLdcommon.gaSubbranchho[lnI] + StringTable.GetString(2174);
                                                lcAdditionalquery = lcAdditionalquery + StringTable.GetString(2249) + loLdcommon.gaSubbranchho[lnI] + StringTable.GetString(2174);

                                                break;
                                            }
                                    }


                                    // When the current entry is the last one, the else branch adds
                                    // the closing fragment. The break only happens when the next
                                    // entry is blank.
                                    if (lnI + 1 <= (loLdcommon.gaSubbranchho).Length - 1)
                                    {
                                        if (!(loLdcommon.gaSubbranchho[lnI + 1].Trim() == string.Empty))
                                        {
                                            lcBranchquery = lcBranchquery + StringTable.GetString(2288);
                                            lcAdditionalquery = lcAdditionalquery + StringTable.GetString(2288);
                                        }
                                        else
                                        {
                                            lcBranchquery = lcBranchquery + StringTable.GetString(2297);
                                            lcAdditionalquery = lcAdditionalquery + StringTable.GetString(2297);
                                            break;

                                        }

                                    }
                                    else
                                    {
                                        lcBranchquery = lcBranchquery + StringTable.GetString(2297);
                                        lcAdditionalquery = lcAdditionalquery + StringTable.GetString(2297);
                                    }

                                }
                            }
                            else
                            {
                                // Used when the list is too long and individual login is off. The
                                // strings are assigned with = here, so they are built from scratch
                                // rather than appended.
                                switch (System.Math.Abs(tnAngleselection))
                                {
                                    case 1:
                                    case 3:
                                    default:
                                        {
                                            lcAdditionalquery = StringTable.GetString(3059);
                                            // The firm number and the escaped user id sit between
                                            // fragments 2840, 2913 and 2174, and fragment 2974
                                            // ends the text. The branch string repeats this middle
                                            // part under a different opening fragment.
                                            lcAdditionalquery = lcAdditionalquery + StringTable.GetString(2840) + loLdcommon.gcFirmnumber + StringTable.GetString(2913) + EscapeSqlLiteral(loLdcommon.gcUserid) + StringTable.GetString(2174);
                                            lcAdditionalquery = lcAdditionalquery + StringTable.GetString(2974);
                                            lcBranchquery = StringTable.GetString(2668);
                                            lcBranchquery = lcBranchquery + StringTable.GetString(2840) + loLdcommon.gcFirmnumber + StringTable.GetString(2913) + EscapeSqlLiteral(loLdcommon.gcUserid) + StringTable.GetString(2174);
                                            lcBranchquery = lcBranchquery + StringTable.GetString(2974);

                                            break;
                                        }

                                    case 2:
                                        {
                                            // Selection 2 uses opening fragments 3411 and 3235
                                            // with the same firm and user middle as the other
                                            // selections.
                                            lcAdditionalquery = StringTable.GetString(3411);
                                            lcAdditionalquery = lcAdditionalquery + StringTable.GetString(2840) + loLdcommon.gcFirmnumber + StringTable.GetString(2913) + EscapeSqlLiteral(loLdcommon.gcUserid) + StringTable.GetString(2174);
                                            lcAdditionalquery = lcAdditionalquery + StringTable.GetString(2974);
                                            lcBranchquery = StringTable.GetString(3235);
                                            lcBranchquery = lcBranchquery + StringTable.GetString(2840) + loLdcommon.gcFirmnumber + StringTable.GetString(2913) + EscapeSqlLiteral(loLdcommon.gcUserid) + StringTable.GetString(2174);
                                            lcBranchquery = lcBranchquery + StringTable.GetString(2974);

                                            break;
                                        }
                                }
                            }

                            // The family restriction is built when any one of the eight filter
                            // flags on loLdcommon equals 1. This happens only inside the gnSubho 1
                            // path; a single-branch session never receives one.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1
                                    || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                lnI = 0;
                                // lcFamilyquery is still empty here, so the append leaves just the
                                // opening fragment 2130 before the items.
                                lcFamilyquery = lcFamilyquery + StringTable.GetString(2130);
                                lnI = 0;
                                // This loop mirrors the branch loop: one item per gaSubbranchcode
                                // entry, separators between entries, and a closer after the last
                                // entry or before the first blank one. The prefix comes from the
                                // first set flag in the chain below, which is tested in a fixed
                                // order that differs from the order in the condition above.
                                for (lnI = 0; lnI <= (loLdcommon.gaSubbranchcode).Length - 1; lnI++)
                                {
                                    // Priority order is Familyfilter, SubFamilyfilter,
                                    // Dealerfilter, CurDealerfilter, Crossdealerfilter,
                                    // Teamleaderfilter, then Introducerfilter. If Dealerfilter and
                                    // Teamleaderfilter are both 1, the dealer prefix is used for
                                    // every entry.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcFamilyquery = lcFamilyquery + StringTable.GetString(2300) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(2174);

                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcFamilyquery = lcFamilyquery + StringTable.GetString(2333) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcFamilyquery = lcFamilyquery + StringTable.GetString(2372) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcFamilyquery = lcFamilyquery + StringTable.GetString(2413) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnCrossdealerfilter == 1)
                                    {
                                        // The cross-dealer item reuses the dealer prefix 2372 and
                                        // repeats the same code after fragment 2462, so each code
                                        // appears twice in one item.
                                        lcFamilyquery = lcFamilyquery + StringTable.GetString(2372) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(2462) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcFamilyquery = lcFamilyquery + StringTable.GetString(2519) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(2174);
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcFamilyquery = lcFamilyquery + StringTable.GetString(2562) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(2174);
                                    }
                                    else
                                    {
                                        // Reached only when Relationshipfilter is the flag that is
                                        // set. Entering this block needs one of the eight flags to
                                        // be 1, and the other seven have already been tested.
                                        lcFamilyquery = lcFamilyquery + StringTable.GetString(2613) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(2174);
                                    }

                                    // A blank next entry ends the family list early with the
                                    // closing fragment, exactly as in the branch loop.
                                    if (lnI + 1 <= (loLdcommon.gaSubbranchcode).Length - 1)
                                    {
                                        if (!(loLdcommon.gaSubbranchcode[lnI + 1].Trim() == string.Empty))
                                        {
                                            lcFamilyquery = lcFamilyquery + StringTable.GetString(2288);
                                        }
                                        else
                                        {
                                            lcFamilyquery = lcFamilyquery + StringTable.GetString(2297);
                                            break;
                                        }

                                    }
                                    else
                                    {
                                        lcFamilyquery = lcFamilyquery + StringTable.GetString(2297);
                                    }

                                }
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1, the restriction names only gcBranchcode.
                            // Selection 2 has its own prefixes, and every other absolute value
                            // shares the first pair.
                            switch (System.Math.Abs(tnAngleselection))
                            {
                                case 1:
                                case 3:
                                default:
                                    {
                                        // The same code goes into both strings, with prefix 3591
                                        // on the cash side and 3630 on the fo side.
                                        lcBranchquery = lcBranchquery + StringTable.GetString(3591) + loLdcommon.gcBranchcode + StringTable.GetString(2174);
                                        lcAdditionalquery = lcAdditionalquery + StringTable.GetString(3630) + loLdcommon.gcBranchcode + StringTable.GetString(2174);
                                        break;
                                    }

                                case 2:
                                    {
                                        lcBranchquery = lcBranchquery + StringTable.GetString(3673) + loLdcommon.gcBranchcode + StringTable.GetString(2174);
                                        lcAdditionalquery = lcAdditionalquery + StringTable.GetString(3716) + loLdcommon.gcBranchcode + StringTable.GetString(2174);
                                        break;
                                    }
                            }
                        }
                    }
                }

                lcDuedateexpression = string.Empty;
                // The absolute value picks the case, so -1 runs case 1 and -4 runs case 4. Checks
                // inside the cases that compare the raw tnAngleselection, the tests for 4, 8 and
                // 9, are false for negative values, so those extra fragments are dropped.
                lnSelection = System.Math.Abs(tnAngleselection);
                // A value with no matching case, such as 0 or 11, leaves lcQuery empty, and that
                // empty text is what reaches the adapter.
                switch (lnSelection)
                {
                    case 1:
                    case 4:
                        {
                            // Bounced contracts take priority. When tnPrintbouncedcontract and
                            // tnOnlyfailures are both 1, only the bounced-contract text is built,
                            // and it is still attached later because that check accepts either
                            // flag.
                            if (tnPrintbouncedcontract == 1)
                            {
                                // This client filter is separate from lcSubquery. It uses
                                // IsNullOrEmpty rather than Trim, so a filter of spaces is
                                // included here while the earlier block ignores it. It also has
                                // its own prefix 210640, replacement 210715 and closing 510.
                                string lcClientfiltertemp = string.Empty;
                                if (!string.IsNullOrEmpty(tcClientfilter))
                                {
                                    lcClientfiltertemp = StringTable.GetString(210640) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(210715)) + StringTable.GetString(510);
                                }

                                // A tnMergeContract of 0 selects the form that inserts the firm
                                // number and tcDigitalfilter twice each. Any non-zero value
                                // selects the longer form keyed on tdTransactiondate, which never
                                // reads tcDigitalfilter.
                                if (tnMergeContract == 0)
                                {
                                    lcDuedateexpression += StringTable.GetString(210788);
                                    // The firm number is inserted as it stands between fragments
                                    // 210966 and 2174.
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(210966) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression += StringTable.GetString(211043);
                                    lcDuedateexpression += StringTable.GetString(211118);
                                    lcDuedateexpression += StringTable.GetString(211193);
                                    lcDuedateexpression += StringTable.GetString(211280);
                                    lcDuedateexpression += StringTable.GetString(211367);
                                    lcDuedateexpression += StringTable.GetString(211454);
                                    lcDuedateexpression += StringTable.GetString(211541);
                                    lcDuedateexpression += StringTable.GetString(211628);
                                    lcDuedateexpression += StringTable.GetString(211717);
                                    lcDuedateexpression += StringTable.GetString(211806);
                                    // tcDigitalfilter goes in exactly as passed, followed by
                                    // fragment 27146 and the client filter. An empty digital
                                    // filter adds nothing.
                                    lcDuedateexpression = lcDuedateexpression + tcDigitalfilter + StringTable.GetString(27146) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(211891);
                                    lcDuedateexpression += StringTable.GetString(211906);
                                    // The second part of this expression repeats the firm number,
                                    // the digital filter and the client filter, so one caller
                                    // value shows up twice in the finished text.
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212096) + loLdcommon.gcFirmnumber + StringTable.GetString(212161);
                                    lcDuedateexpression = lcDuedateexpression + tcDigitalfilter + StringTable.GetString(27146) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(64465);
                                }
                                else
                                {
                                    // Merged-contract form: each part inserts the firm number and
                                    // the transaction date, and the client filter is placed twice.
                                    lcDuedateexpression += StringTable.GetString(212230);
                                    lcDuedateexpression += StringTable.GetString(212247);
                                    lcDuedateexpression += StringTable.GetString(212366);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212449) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression += StringTable.GetString(212532);
                                    // tdTransactiondate is formatted with the format string from
                                    // fragment 108717 and placed between 212637 and 212744. The
                                    // same formatted date appears again later in this expression.
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212637) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
                                    lcDuedateexpression += StringTable.GetString(212779);
                                    lcDuedateexpression += StringTable.GetString(212862);
                                    lcDuedateexpression += StringTable.GetString(212945);
                                    lcDuedateexpression += StringTable.GetString(213040);
                                    lcDuedateexpression += StringTable.GetString(213135);
                                    lcDuedateexpression += StringTable.GetString(213230);
                                    lcDuedateexpression += StringTable.GetString(213325);
                                    lcDuedateexpression += StringTable.GetString(213420);
                                    lcDuedateexpression += StringTable.GetString(213517);
                                    lcDuedateexpression += StringTable.GetString(213614);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(27146) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(211891);
                                    lcDuedateexpression += StringTable.GetString(213707);
                                    lcDuedateexpression += StringTable.GetString(213724);
                                    lcDuedateexpression += StringTable.GetString(212366);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(213845) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression += StringTable.GetString(213930);
                                    // The second date uses a different opening fragment, 214039,
                                    // but the same format and closing fragment as the first.
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214039) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214150) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(64465);
                                }
                            }
                            else if (tnOnlyfailures == 1)
                            {
                                // Failures-only text, used only when the bounced flag is not 1. It
                                // is shorter, and its merge-0 form inserts tcDigitalfilter just
                                // once.
                                string lcClientfiltertemp = string.Empty;
                                if (!string.IsNullOrEmpty(tcClientfilter))
                                {
                                    lcClientfiltertemp = StringTable.GetString(210640) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(210715)) + StringTable.GetString(510);
                                }
                                if (tnMergeContract == 0)
                                {
                                    lcDuedateexpression += StringTable.GetString(210788);
                                    // Here the firm number is followed by fragment 26596 rather
                                    // than the usual 2174, and the digital filter comes after it.
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(210966) + loLdcommon.gcFirmnumber + StringTable.GetString(26596);
                                    lcDuedateexpression = lcDuedateexpression + tcDigitalfilter + StringTable.GetString(214231);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214242) + lcClientfiltertemp + StringTable.GetString(64465);
                                }
                                else
                                {
                                    // A non-zero tnMergeContract switches to the date-keyed form
                                    // here too, using the firm number and the same date format as
                                    // the bounced-contract text.
                                    lcDuedateexpression += StringTable.GetString(212230);
                                    lcDuedateexpression += StringTable.GetString(214382);
                                    lcDuedateexpression += StringTable.GetString(212366);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(213845) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212637) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
                                    lcDuedateexpression += StringTable.GetString(214231);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214503) + lcClientfiltertemp + StringTable.GetString(64465);
                                }
                            }

                            // Selections 1 and 4 produce two halves joined by fragment 218029,
                            // both built from the same long run of fragments. The first half
                            // carries lcSubserviceid, tcCashstring and lcBranchquery, and the
                            // second carries lcSubquery, tcFostring and lcAdditionalquery.
                            // lcFamilyquery goes into both halves.
                            lcQuery = StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(214698);
                            lcQuery += StringTable.GetString(214769);
                            lcQuery += StringTable.GetString(214852);
                            lcQuery += StringTable.GetString(214915);
                            lcQuery += StringTable.GetString(214978);
                            lcQuery += StringTable.GetString(215053);
                            lcQuery += StringTable.GetString(215120);
                            lcQuery += StringTable.GetString(215195);
                            lcQuery += StringTable.GetString(66163);
                            lcQuery += StringTable.GetString(66080);
                            lcQuery += StringTable.GetString(66262);
                            lcQuery += StringTable.GetString(215274);
                            lcQuery += StringTable.GetString(215393);
                            lcQuery += StringTable.GetString(215508);
                            lcQuery += StringTable.GetString(215625);
                            lcQuery += StringTable.GetString(215724);
                            lcQuery += StringTable.GetString(215817);
                            lcQuery += StringTable.GetString(215914);
                            lcQuery += StringTable.GetString(215965);
                            lcQuery += StringTable.GetString(216004);
                            lcQuery += StringTable.GetString(216061);
                            // lcSubserviceid follows fragment 216154. With no client filter or
                            // range it is empty, and this half is not narrowed by client.
                            lcQuery = lcQuery + StringTable.GetString(216154) + lcSubserviceid;
                            lcQuery += StringTable.GetString(216239);
                            lcQuery += StringTable.GetString(216338);
                            lcQuery += StringTable.GetString(216445);
                            lcQuery += StringTable.GetString(216544);
                            lcQuery += StringTable.GetString(216671);
                            lcQuery += StringTable.GetString(216792);
                            lcQuery += StringTable.GetString(216905);
                            lcQuery += StringTable.GetString(217028);
                            lcQuery += StringTable.GetString(217149);
                            lcQuery += StringTable.GetString(217266);
                            // When gnAccessControl is 1, each half gains a block tied to the
                            // escaped gcUserid. Any other value leaves that block out of both
                            // halves.
                            if (loLdcommon.gnAccessControl == 1)
                            {
                                lcQuery += StringTable.GetString(23784);
                                lcQuery += StringTable.GetString(217367);
                                lcQuery += StringTable.GetString(217488);
                                lcQuery = lcQuery + StringTable.GetString(24143) + EscapeSqlLiteral(loLdcommon.gcUserid) + StringTable.GetString(2174);
                            }
                            // Raw comparison: only a selection of exactly 4 adds these four
                            // fragments. Selections 1 and -4 share this case without them.
                            if (tnAngleselection == 4)
                            {
                                lcQuery += StringTable.GetString(217605);
                                lcQuery += StringTable.GetString(217676);
                                lcQuery += StringTable.GetString(217765);
                                lcQuery += StringTable.GetString(217846);
                            }
                            // The firm number follows fragment 217917 and closes with 2174 in each
                            // half.
                            lcQuery = lcQuery + StringTable.GetString(217917) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                            // The due-date text is attached after fragment 217980 only when one of
                            // the two flags is 1. In every other case lcDuedateexpression is empty
                            // and is skipped.
                            if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
                            {
                                lcQuery = lcQuery + StringTable.GetString(217980) + lcDuedateexpression;
                            }
                            // The first half ends with the caller's cash string, followed directly
                            // by the branch and family restrictions, with nothing placed between
                            // them.
                            lcQuery = lcQuery + tcCashstring + lcBranchquery + lcFamilyquery;
                            // Fragment 218029 joins the two halves, and the second half then
                            // repeats the opening run of fragments.
                            lcQuery += StringTable.GetString(218029);
                            lcQuery += StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(214698);
                            lcQuery += StringTable.GetString(214769);
                            lcQuery += StringTable.GetString(214852);
                            lcQuery += StringTable.GetString(214915);
                            lcQuery += StringTable.GetString(214978);
                            lcQuery += StringTable.GetString(215053);
                            lcQuery += StringTable.GetString(215120);
                            lcQuery += StringTable.GetString(215195);
                            lcQuery += StringTable.GetString(66163);
                            lcQuery += StringTable.GetString(66080);
                            lcQuery += StringTable.GetString(66262);
                            lcQuery += StringTable.GetString(215274);
                            lcQuery += StringTable.GetString(215393);
                            lcQuery += StringTable.GetString(215508);
                            lcQuery += StringTable.GetString(215625);
                            lcQuery += StringTable.GetString(215724);
                            lcQuery += StringTable.GetString(215817);
                            lcQuery += StringTable.GetString(215914);
                            lcQuery += StringTable.GetString(215965);
                            lcQuery += StringTable.GetString(218042);
                            lcQuery += StringTable.GetString(218107);
                            // The second half differs from the first at this point: it adds
                            // lcSubquery after fragment 218204, where the first half added
                            // lcSubserviceid after 216154.
                            lcQuery = lcQuery + StringTable.GetString(218204) + lcSubquery;
                            lcQuery += StringTable.GetString(216239);
                            lcQuery += StringTable.GetString(216338);
                            lcQuery += StringTable.GetString(216445);
                            lcQuery += StringTable.GetString(216544);
                            lcQuery += StringTable.GetString(216671);
                            lcQuery += StringTable.GetString(216792);
                            lcQuery += StringTable.GetString(216905);
                            lcQuery += StringTable.GetString(217028);
                            lcQuery += StringTable.GetString(217149);
                            lcQuery += StringTable.GetString(217266);
                            if (loLdcommon.gnAccessControl == 1)
                            {
                                lcQuery += StringTable.GetString(23784);
                                lcQuery += StringTable.GetString(217367);
                                lcQuery += StringTable.GetString(217488);
                                lcQuery = lcQuery + StringTable.GetString(24143) + EscapeSqlLiteral(loLdcommon.gcUserid) + StringTable.GetString(2174);
                            }
                            if (tnAngleselection == 4)
                            {
                                lcQuery += StringTable.GetString(217605);
                                lcQuery += StringTable.GetString(217676);
                                lcQuery += StringTable.GetString(217765);
                                lcQuery += StringTable.GetString(217846);
                            }
                            lcQuery = lcQuery + StringTable.GetString(217917) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                            // The same due-date text is attached to the second half as well, so
                            // the condition narrows both halves.
                            if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
                            {
                                lcQuery = lcQuery + StringTable.GetString(217980) + lcDuedateexpression;
                            }
                            // The fo side uses tcFostring, lcAdditionalquery and the same family
                            // text the cash side used.
                            lcQuery = lcQuery + tcFostring + lcAdditionalquery + lcFamilyquery;
                            // Fragment 218293 precedes the ordering text chosen just below.
                            lcQuery += StringTable.GetString(218293);
                            // tcOrdercriteria is compared exactly against fragments 218314 and
                            // 218331. Any other value, null included, falls through to the third
                            // ordering, 218366.
                            if (tcOrdercriteria == StringTable.GetString(218314))
                            {
                                lcQuery += StringTable.GetString(218348);
                            }
                            else if (tcOrdercriteria == StringTable.GetString(218331))
                            {
                                lcQuery += StringTable.GetString(218357);
                            }
                            else
                            {
                                lcQuery += StringTable.GetString(218366);
                            }
                            break;
                        }

                    // Selection 2 builds a shorter two-half query with no access-control block and
                    // no due-date text, so tnPrintbouncedcontract and tnOnlyfailures have no
                    // effect. Each half ends with its restrictions and then its client filter.
                    case 2:
                        {
                            lcQuery = StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(214698);
                            lcQuery += StringTable.GetString(214769);
                            lcQuery += StringTable.GetString(214852);
                            lcQuery += StringTable.GetString(214915);
                            lcQuery += StringTable.GetString(214978);
                            lcQuery += StringTable.GetString(215053);
                            lcQuery += StringTable.GetString(215120);
                            lcQuery += StringTable.GetString(215195);
                            lcQuery += StringTable.GetString(66163);
                            lcQuery += StringTable.GetString(66080);
                            lcQuery += StringTable.GetString(218379);
                            lcQuery += StringTable.GetString(218484);
                            // The firm number here is closed by fragment 218555 rather than 2174,
                            // as in the other shapes that use this same opening.
                            lcQuery = lcQuery + StringTable.GetString(217917) + loLdcommon.gcFirmnumber + StringTable.GetString(218555);
                            lcQuery += StringTable.GetString(218568);
                            lcQuery += StringTable.GetString(218675);
                            // lcSubserviceid comes last in the first half, after the family text,
                            // instead of sitting in the middle as in case 1.
                            lcQuery = lcQuery + tcCashstring + lcBranchquery + lcFamilyquery + lcSubserviceid;
                            lcQuery += StringTable.GetString(218029);
                            lcQuery += StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(214698);
                            lcQuery += StringTable.GetString(214769);
                            lcQuery += StringTable.GetString(214852);
                            lcQuery += StringTable.GetString(214915);
                            lcQuery += StringTable.GetString(214978);
                            lcQuery += StringTable.GetString(215053);
                            lcQuery += StringTable.GetString(215120);
                            lcQuery += StringTable.GetString(215195);
                            lcQuery += StringTable.GetString(66163);
                            lcQuery += StringTable.GetString(66080);
                            lcQuery += StringTable.GetString(218379);
                            lcQuery += StringTable.GetString(218766);
                            lcQuery = lcQuery + StringTable.GetString(217917) + loLdcommon.gcFirmnumber + StringTable.GetString(218555);
                            lcQuery += StringTable.GetString(218845);
                            lcQuery += StringTable.GetString(218956);
                            // The second half mirrors the first with the fo-side strings and ends
                            // with lcSubquery.
                            lcQuery = lcQuery + tcFostring + lcAdditionalquery + lcFamilyquery + lcSubquery;
                            lcQuery += StringTable.GetString(218293);
                            if (tcOrdercriteria == StringTable.GetString(218314))
                            {
                                lcQuery += StringTable.GetString(218348);
                            }
                            else if (tcOrdercriteria == StringTable.GetString(218331))
                            {
                                lcQuery += StringTable.GetString(218357);
                            }
                            else
                            {
                                lcQuery += StringTable.GetString(218366);
                            }
                            break;
                        }

                    // Selection 3 never reads lcSubquery or lcSubserviceid, so the client filter
                    // and the client code and name ranges do not narrow this listing. The firm
                    // number is inserted at four points, and only two orderings exist.
                    case 3:
                        {
                            // lcQuery is still empty on entry to this case, so the += builds from
                            // the empty string.
                            lcQuery += StringTable.GetString(219051);
                            lcQuery += StringTable.GetString(33831);
                            lcQuery += StringTable.GetString(33920);
                            lcQuery += StringTable.GetString(34015);
                            lcQuery = lcQuery + StringTable.GetString(34080) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                            lcQuery += StringTable.GetString(34159);
                            lcQuery += StringTable.GetString(34246);
                            lcQuery += StringTable.GetString(34337);
                            lcQuery += StringTable.GetString(34372);
                            lcQuery += StringTable.GetString(34433);
                            lcQuery += StringTable.GetString(34468);
                            lcQuery += StringTable.GetString(34565);
                            lcQuery += StringTable.GetString(34666);
                            lcQuery += StringTable.GetString(34769);
                            lcQuery += StringTable.GetString(34870);
                            lcQuery += StringTable.GetString(34933);
                            lcQuery += StringTable.GetString(35014);
                            lcQuery += StringTable.GetString(35105);
                            lcQuery += StringTable.GetString(35196);
                            lcQuery += StringTable.GetString(35287);
                            lcQuery += StringTable.GetString(35378);
                            lcQuery += StringTable.GetString(35469);
                            lcQuery += StringTable.GetString(35560);
                            lcQuery += StringTable.GetString(35651);
                            lcQuery += StringTable.GetString(35742);
                            lcQuery += StringTable.GetString(35833);
                            lcQuery += StringTable.GetString(35924);
                            lcQuery = lcQuery + StringTable.GetString(36017) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                            lcQuery += StringTable.GetString(36096);
                            lcQuery += StringTable.GetString(36127);
                            lcQuery += StringTable.GetString(219096);
                            lcQuery += StringTable.GetString(219105);
                            lcQuery += StringTable.GetString(219140);
                            lcQuery += StringTable.GetString(219177);
                            lcQuery += StringTable.GetString(219250);
                            lcQuery += StringTable.GetString(219333);
                            lcQuery = lcQuery + StringTable.GetString(219400) + loLdcommon.gcFirmnumber + StringTable.GetString(218555);
                            lcQuery += StringTable.GetString(219465);
                            lcQuery += StringTable.GetString(219570);
                            // The first half takes the cash string with the branch and family
                            // restrictions, as in the other shapes.
                            lcQuery = lcQuery + tcCashstring + lcBranchquery + lcFamilyquery;
                            lcQuery += StringTable.GetString(218029);
                            lcQuery += StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(219177);
                            lcQuery += StringTable.GetString(219250);
                            lcQuery += StringTable.GetString(219659);
                            lcQuery = lcQuery + StringTable.GetString(219400) + loLdcommon.gcFirmnumber + StringTable.GetString(218555);
                            lcQuery += StringTable.GetString(219734);
                            lcQuery += StringTable.GetString(219843);
                            // The second half takes the fo string, lcAdditionalquery and the
                            // family text.
                            lcQuery = lcQuery + tcFostring + lcAdditionalquery + lcFamilyquery;
                            // A further run of fragments follows the second half, before the
                            // ordering.
                            lcQuery += StringTable.GetString(36190);
                            lcQuery += StringTable.GetString(219936);
                            lcQuery += StringTable.GetString(220023);
                            lcQuery += StringTable.GetString(220110);
                            lcQuery += StringTable.GetString(220217);
                            lcQuery += StringTable.GetString(220320);
                            lcQuery += StringTable.GetString(220429);
                            lcQuery += StringTable.GetString(220498);
                            lcQuery += StringTable.GetString(220595);
                            lcQuery += StringTable.GetString(220712);
                            lcQuery += StringTable.GetString(220809);
                            lcQuery += StringTable.GetString(218293);
                            // Only one ordering value is recognised here; every other
                            // tcOrdercriteria, including fragment 218331, gets 220949.
                            if (tcOrdercriteria == StringTable.GetString(218314))
                            {
                                lcQuery += StringTable.GetString(220926);
                            }
                            else
                            {
                                lcQuery += StringTable.GetString(220949);
                            }

                            break;
                        }

                    // Selection 5 builds a single query from the fo side only, using tcFostring,
                    // lcAdditionalquery, the family text and lcSubquery. tcCashstring,
                    // lcBranchquery and lcSubserviceid are not used.
                    case 5:
                        {
                            lcQuery += StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(214698);
                            lcQuery += StringTable.GetString(214769);
                            lcQuery += StringTable.GetString(214852);
                            lcQuery += StringTable.GetString(214915);
                            lcQuery += StringTable.GetString(214978);
                            lcQuery += StringTable.GetString(215053);
                            lcQuery += StringTable.GetString(215120);
                            lcQuery += StringTable.GetString(215195);
                            lcQuery += StringTable.GetString(66163);
                            lcQuery += StringTable.GetString(66080);
                            lcQuery += StringTable.GetString(218379);
                            lcQuery += StringTable.GetString(220972);
                            lcQuery = lcQuery + StringTable.GetString(217917) + loLdcommon.gcFirmnumber + StringTable.GetString(218555);
                            lcQuery += StringTable.GetString(221043);
                            lcQuery += StringTable.GetString(221150);
                            lcQuery = lcQuery + tcFostring + lcAdditionalquery + lcFamilyquery + lcSubquery;
                            lcQuery += StringTable.GetString(218293);
                            if (tcOrdercriteria == StringTable.GetString(218314))
                            {
                                lcQuery += StringTable.GetString(218348);
                            }
                            else if (tcOrdercriteria == StringTable.GetString(218331))
                            {
                                lcQuery += StringTable.GetString(218357);
                            }
                            else
                            {
                                lcQuery += StringTable.GetString(218366);
                            }

                            break;
                        }

                    // Selection 6 is a short single query on the fo side, with no client filter
                    // and no due-date text.
                    case 6:
                        {
                            lcQuery += StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(219177);
                            lcQuery += StringTable.GetString(219250);
                            lcQuery += StringTable.GetString(219659);
                            lcQuery = lcQuery + StringTable.GetString(219400) + loLdcommon.gcFirmnumber + StringTable.GetString(218555);
                            lcQuery += StringTable.GetString(219734);
                            lcQuery += StringTable.GetString(219843);
                            lcQuery = lcQuery + tcFostring + lcAdditionalquery + lcFamilyquery;
                            lcQuery += StringTable.GetString(218293);
                            // Two orderings only: any tcOrdercriteria other than fragment 218314
                            // gets 218357.
                            if (tcOrdercriteria == StringTable.GetString(218314))
                            {
                                lcQuery += StringTable.GetString(218348);
                            }
                            else
                            {
                                lcQuery += StringTable.GetString(218357);
                            }

                            break;
                        }

                    // Selections 7 to 9 share one shape. The due-date text is built by the same
                    // rules as for 1 and 4, but the query places it after fragment 223179, after
                    // the restrictions, rather than before the cash string.
                    case 7:
                    case 8:
                    case 9:
                        {
                            // The bounced-contract text again takes precedence over the
                            // failures-only text when both flags are 1.
                            if (tnPrintbouncedcontract == 1)
                            {
                                string lcClientfiltertemp = string.Empty;
                                if (!string.IsNullOrEmpty(tcClientfilter))
                                {
                                    lcClientfiltertemp = StringTable.GetString(210640) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(210715)) + StringTable.GetString(510);
                                }

                                if (tnMergeContract == 0)
                                {
                                    lcDuedateexpression += StringTable.GetString(210788);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(210966) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression += StringTable.GetString(211043);
                                    lcDuedateexpression += StringTable.GetString(211118);
                                    lcDuedateexpression += StringTable.GetString(211193);
                                    lcDuedateexpression += StringTable.GetString(211280);
                                    lcDuedateexpression += StringTable.GetString(211367);
                                    lcDuedateexpression += StringTable.GetString(211454);
                                    lcDuedateexpression += StringTable.GetString(211541);
                                    lcDuedateexpression += StringTable.GetString(211628);
                                    lcDuedateexpression += StringTable.GetString(211717);
                                    lcDuedateexpression += StringTable.GetString(211806);
                                    lcDuedateexpression = lcDuedateexpression + tcDigitalfilter + StringTable.GetString(27146) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(211891);
                                    lcDuedateexpression += StringTable.GetString(211906);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212096) + loLdcommon.gcFirmnumber + StringTable.GetString(212161);
                                    lcDuedateexpression = lcDuedateexpression + tcDigitalfilter + StringTable.GetString(27146) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(64465);
                                }
                                else
                                {
                                    lcDuedateexpression += StringTable.GetString(212230);
                                    lcDuedateexpression += StringTable.GetString(212247);
                                    lcDuedateexpression += StringTable.GetString(212366);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212449) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression += StringTable.GetString(212532);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212637) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
                                    lcDuedateexpression += StringTable.GetString(212779);
                                    lcDuedateexpression += StringTable.GetString(212862);
                                    lcDuedateexpression += StringTable.GetString(212945);
                                    lcDuedateexpression += StringTable.GetString(213040);
                                    lcDuedateexpression += StringTable.GetString(213135);
                                    lcDuedateexpression += StringTable.GetString(213230);
                                    lcDuedateexpression += StringTable.GetString(213325);
                                    lcDuedateexpression += StringTable.GetString(213420);
                                    lcDuedateexpression += StringTable.GetString(213517);
                                    lcDuedateexpression += StringTable.GetString(213614);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(27146) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(211891);
                                    lcDuedateexpression += StringTable.GetString(213707);
                                    lcDuedateexpression += StringTable.GetString(213724);
                                    lcDuedateexpression += StringTable.GetString(212366);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(213845) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression += StringTable.GetString(213930);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214039) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214150) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(64465);
                                }
                            }
                            else if (tnOnlyfailures == 1)
                            {
                                string lcClientfiltertemp = string.Empty;
                                if (!string.IsNullOrEmpty(tcClientfilter))
                                {
                                    lcClientfiltertemp = StringTable.GetString(210640) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(210715)) + StringTable.GetString(510);
                                }
                                if (tnMergeContract == 0)
                                {
                                    lcDuedateexpression += StringTable.GetString(210788);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(210966) + loLdcommon.gcFirmnumber + StringTable.GetString(26596);
                                    lcDuedateexpression = lcDuedateexpression + tcDigitalfilter + StringTable.GetString(214231);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214242) + lcClientfiltertemp + StringTable.GetString(64465);
                                }
                                else
                                {
                                    lcDuedateexpression += StringTable.GetString(212230);
                                    lcDuedateexpression += StringTable.GetString(214382);
                                    lcDuedateexpression += StringTable.GetString(212366);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(213845) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212637) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
                                    lcDuedateexpression += StringTable.GetString(214231);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214503) + lcClientfiltertemp + StringTable.GetString(64465);
                                }
                            }

                            // The first half repeats the long fragment run of case 1 up to
                            // fragment 215508 and then switches to fragments that place the firm
                            // number twice.
                            lcQuery = StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(214698);
                            lcQuery += StringTable.GetString(214769);
                            lcQuery += StringTable.GetString(214852);
                            lcQuery += StringTable.GetString(214915);
                            lcQuery += StringTable.GetString(214978);
                            lcQuery += StringTable.GetString(215053);
                            lcQuery += StringTable.GetString(215120);
                            lcQuery += StringTable.GetString(215195);
                            lcQuery += StringTable.GetString(66163);
                            lcQuery += StringTable.GetString(66080);
                            lcQuery += StringTable.GetString(66262);
                            lcQuery += StringTable.GetString(215274);
                            lcQuery += StringTable.GetString(215393);
                            lcQuery += StringTable.GetString(215508);
                            lcQuery += StringTable.GetString(221241);
                            lcQuery += StringTable.GetString(221338);
                            lcQuery += StringTable.GetString(221544);
                            lcQuery += StringTable.GetString(221667);
                            lcQuery = lcQuery + StringTable.GetString(221764) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                            lcQuery += StringTable.GetString(221849);
                            lcQuery = lcQuery + StringTable.GetString(217917) + loLdcommon.gcFirmnumber + StringTable.GetString(218555);
                            lcQuery += StringTable.GetString(222009);
                            lcQuery += StringTable.GetString(222128);
                            lcQuery += StringTable.GetString(222239);
                            lcQuery += StringTable.GetString(222373);
                            lcQuery += StringTable.GetString(222498);
                            lcQuery += StringTable.GetString(222601);
                            lcQuery += StringTable.GetString(222688);
                            lcQuery += StringTable.GetString(222880);
                            lcQuery += StringTable.GetString(222969);
                            lcQuery += StringTable.GetString(223078);
                            // Only exactly 8 or 9 add a fragment together with lcSubserviceid.
                            // Selection 7, or -8 and -9, gets neither, so lcSubserviceid is left
                            // out of the first half in those cases.
                            if (tnAngleselection == 8 || tnAngleselection == 9)
                            {
                                if (tnAngleselection == 8)
                                {
                                    lcQuery = lcQuery + StringTable.GetString(26842) + lcSubserviceid;
                                }
                                else if (tnAngleselection == 9)
                                {
                                    lcQuery = lcQuery + StringTable.GetString(26909) + lcSubserviceid;
                                }
                            }
                            // The restrictions follow the optional selection fragment, and
                            // fragment 223179 then opens the place where the due-date text may go.
                            lcQuery = lcQuery + tcCashstring + lcBranchquery + lcFamilyquery;
                            lcQuery += StringTable.GetString(223179);
                            if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
                            {
                                lcQuery = lcQuery + StringTable.GetString(217980) + lcDuedateexpression;
                            }
                            // The two halves are joined by the same fragment 218029 used in cases
                            // 1 and 4.
                            lcQuery += StringTable.GetString(218029);
                            lcQuery += StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(214698);
                            lcQuery += StringTable.GetString(214769);
                            lcQuery += StringTable.GetString(214852);
                            lcQuery += StringTable.GetString(214915);
                            lcQuery += StringTable.GetString(214978);
                            lcQuery += StringTable.GetString(215053);
                            lcQuery += StringTable.GetString(215120);
                            lcQuery += StringTable.GetString(215195);
                            lcQuery += StringTable.GetString(66163);
                            lcQuery += StringTable.GetString(66080);
                            lcQuery += StringTable.GetString(66262);
                            lcQuery += StringTable.GetString(215274);
                            lcQuery += StringTable.GetString(215393);
                            lcQuery += StringTable.GetString(215508);
                            lcQuery += StringTable.GetString(221241);
                            // Fragment 223276 here stands where the first half used 221338; this
                            // is the only difference between the two openings.
                            lcQuery += StringTable.GetString(223276);
                            lcQuery += StringTable.GetString(221544);
                            lcQuery += StringTable.GetString(221667);
                            lcQuery = lcQuery + StringTable.GetString(221764) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                            lcQuery += StringTable.GetString(221849);
                            lcQuery = lcQuery + StringTable.GetString(217917) + loLdcommon.gcFirmnumber + StringTable.GetString(218555);
                            lcQuery += StringTable.GetString(222009);
                            lcQuery += StringTable.GetString(222128);
                            lcQuery += StringTable.GetString(222239);
                            lcQuery += StringTable.GetString(222373);
                            lcQuery += StringTable.GetString(221043);
                            // The second half always adds lcSubquery after fragment 221150,
                            // whichever of 7 to 9 is running.
                            lcQuery = lcQuery + StringTable.GetString(221150) + lcSubquery;
                            lcQuery += StringTable.GetString(222969);
                            lcQuery += StringTable.GetString(223078);
                            lcQuery += StringTable.GetString(222688);
                            lcQuery += StringTable.GetString(223490);
                            // In the second half, 8 and 9 add only their fragment, without
                            // lcSubserviceid.
                            if (tnAngleselection == 8 || tnAngleselection == 9)
                            {
                                if (tnAngleselection == 8)
                                {
                                    lcQuery += StringTable.GetString(26842);
                                }
                                if (tnAngleselection == 9)
                                {
                                    lcQuery += StringTable.GetString(26909);
                                }
                            }
                            lcQuery += StringTable.GetString(223179);
                            if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
                            {
                                lcQuery = lcQuery + StringTable.GetString(217980) + lcDuedateexpression;
                            }
                            // The fo-side strings close the second half after any due-date text,
                            // the reverse of the placement in cases 1 and 4.
                            lcQuery = lcQuery + tcFostring + lcAdditionalquery + lcFamilyquery;
                            lcQuery += StringTable.GetString(218293);
                            if (tcOrdercriteria == StringTable.GetString(218314))
                            {
                                lcQuery += StringTable.GetString(218348);
                            }
                            else if (tcOrdercriteria == StringTable.GetString(218331))
                            {
                                lcQuery += StringTable.GetString(218357);
                            }
                            else
                            {
                                lcQuery += StringTable.GetString(218366);
                            }
                            break;
                        }

                    // Selection 10 follows the shape of 7 to 9, but uses fragment 223581 where
                    // they use 222688 and always appends lcSubserviceid to the first half.
                    case 10:
                        {
                            if (tnPrintbouncedcontract == 1)
                            {
                                string lcClientfiltertemp = string.Empty;
                                if (!string.IsNullOrEmpty(tcClientfilter))
                                {
                                    lcClientfiltertemp = StringTable.GetString(210640) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(210715)) + StringTable.GetString(510);
                                }

                                if (tnMergeContract == 0)
                                {
                                    lcDuedateexpression += StringTable.GetString(210788);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(210966) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression += StringTable.GetString(211043);
                                    lcDuedateexpression += StringTable.GetString(211118);
                                    lcDuedateexpression += StringTable.GetString(211193);
                                    lcDuedateexpression += StringTable.GetString(211280);
                                    lcDuedateexpression += StringTable.GetString(211367);
                                    lcDuedateexpression += StringTable.GetString(211454);
                                    lcDuedateexpression += StringTable.GetString(211541);
                                    lcDuedateexpression += StringTable.GetString(211628);
                                    lcDuedateexpression += StringTable.GetString(211717);
                                    lcDuedateexpression += StringTable.GetString(211806);
                                    lcDuedateexpression = lcDuedateexpression + tcDigitalfilter + StringTable.GetString(27146) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(211891);
                                    lcDuedateexpression += StringTable.GetString(211906);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212096) + loLdcommon.gcFirmnumber + StringTable.GetString(212161);
                                    lcDuedateexpression = lcDuedateexpression + tcDigitalfilter + StringTable.GetString(27146) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(64465);
                                }
                                else
                                {
                                    lcDuedateexpression += StringTable.GetString(212230);
                                    lcDuedateexpression += StringTable.GetString(212247);
                                    lcDuedateexpression += StringTable.GetString(212366);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212449) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression += StringTable.GetString(212532);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212637) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
                                    lcDuedateexpression += StringTable.GetString(212779);
                                    lcDuedateexpression += StringTable.GetString(212862);
                                    lcDuedateexpression += StringTable.GetString(212945);
                                    lcDuedateexpression += StringTable.GetString(213040);
                                    lcDuedateexpression += StringTable.GetString(213135);
                                    lcDuedateexpression += StringTable.GetString(213230);
                                    lcDuedateexpression += StringTable.GetString(213325);
                                    lcDuedateexpression += StringTable.GetString(213420);
                                    lcDuedateexpression += StringTable.GetString(213517);
                                    lcDuedateexpression += StringTable.GetString(213614);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(27146) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(211891);
                                    lcDuedateexpression += StringTable.GetString(213707);
                                    lcDuedateexpression += StringTable.GetString(213724);
                                    lcDuedateexpression += StringTable.GetString(212366);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(213845) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression += StringTable.GetString(213930);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214039) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214150) + lcClientfiltertemp;
                                    lcDuedateexpression += StringTable.GetString(64465);
                                }
                            }
                            else if (tnOnlyfailures == 1)
                            {
                                string lcClientfiltertemp = string.Empty;
                                if (!string.IsNullOrEmpty(tcClientfilter))
                                {
                                    lcClientfiltertemp = StringTable.GetString(210640) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(210715)) + StringTable.GetString(510);
                                }

                                if (tnMergeContract == 0)
                                {
                                    lcDuedateexpression += StringTable.GetString(210788);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(210966) + loLdcommon.gcFirmnumber + StringTable.GetString(26596);
                                    lcDuedateexpression = lcDuedateexpression + tcDigitalfilter + StringTable.GetString(214231);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214242) + lcClientfiltertemp + StringTable.GetString(64465);
                                }
                                else
                                {
                                    lcDuedateexpression += StringTable.GetString(212230);
                                    lcDuedateexpression += StringTable.GetString(214382);
                                    lcDuedateexpression += StringTable.GetString(212366);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(213845) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(212637) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
                                    lcDuedateexpression += StringTable.GetString(214231);
                                    lcDuedateexpression = lcDuedateexpression + StringTable.GetString(214503) + lcClientfiltertemp + StringTable.GetString(64465);
                                }
                            }

                            lcQuery = StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(214698);
                            lcQuery += StringTable.GetString(214769);
                            lcQuery += StringTable.GetString(214852);
                            lcQuery += StringTable.GetString(214915);
                            lcQuery += StringTable.GetString(214978);
                            lcQuery += StringTable.GetString(215053);
                            lcQuery += StringTable.GetString(215120);
                            lcQuery += StringTable.GetString(215195);
                            lcQuery += StringTable.GetString(66163);
                            lcQuery += StringTable.GetString(66080);
                            lcQuery += StringTable.GetString(66262);
                            lcQuery += StringTable.GetString(215274);
                            lcQuery += StringTable.GetString(215393);
                            lcQuery += StringTable.GetString(215508);
                            lcQuery += StringTable.GetString(221241);
                            lcQuery += StringTable.GetString(221338);
                            lcQuery += StringTable.GetString(221544);
                            lcQuery += StringTable.GetString(221667);
                            lcQuery = lcQuery + StringTable.GetString(221764) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                            lcQuery += StringTable.GetString(221849);
                            lcQuery = lcQuery + StringTable.GetString(217917) + loLdcommon.gcFirmnumber + StringTable.GetString(218555);
                            lcQuery += StringTable.GetString(222009);
                            lcQuery += StringTable.GetString(222128);
                            lcQuery += StringTable.GetString(222239);
                            lcQuery += StringTable.GetString(222373);
                            lcQuery += StringTable.GetString(222498);
                            lcQuery += StringTable.GetString(222601);
                            lcQuery += StringTable.GetString(223581);
                            lcQuery += StringTable.GetString(222880);
                            lcQuery += StringTable.GetString(222969);
                            // Unlike 7 to 9, the client filter is added here without any check on
                            // the raw selection value.
                            lcQuery = lcQuery + StringTable.GetString(223078) + lcSubserviceid;
                            lcQuery = lcQuery + tcCashstring + lcBranchquery + lcFamilyquery;
                            lcQuery += StringTable.GetString(223179);
                            if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
                            {
                                lcQuery = lcQuery + StringTable.GetString(217980) + lcDuedateexpression;
                            }
                            lcQuery += StringTable.GetString(218029);
                            lcQuery += StringTable.GetString(214665);
                            lcQuery += StringTable.GetString(214698);
                            lcQuery += StringTable.GetString(214769);
                            lcQuery += StringTable.GetString(214852);
                            lcQuery += StringTable.GetString(214915);
                            lcQuery += StringTable.GetString(214978);
                            lcQuery += StringTable.GetString(215053);
                            lcQuery += StringTable.GetString(215120);
                            lcQuery += StringTable.GetString(215195);
                            lcQuery += StringTable.GetString(66163);
                            lcQuery += StringTable.GetString(66080);
                            lcQuery += StringTable.GetString(66262);
                            lcQuery += StringTable.GetString(215274);
                            lcQuery += StringTable.GetString(215393);
                            lcQuery += StringTable.GetString(215508);
                            lcQuery += StringTable.GetString(221241);
                            lcQuery += StringTable.GetString(223276);
                            lcQuery += StringTable.GetString(221544);
                            lcQuery += StringTable.GetString(221667);
                            lcQuery = lcQuery + StringTable.GetString(221764) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
                            lcQuery += StringTable.GetString(221849);
                            lcQuery = lcQuery + StringTable.GetString(217917) + loLdcommon.gcFirmnumber + StringTable.GetString(218555);
                            lcQuery += StringTable.GetString(222009);
                            lcQuery += StringTable.GetString(222128);
                            lcQuery += StringTable.GetString(222239);
                            lcQuery += StringTable.GetString(222373);
                            lcQuery += StringTable.GetString(221043);
                            lcQuery = lcQuery + StringTable.GetString(221150) + lcSubquery;
                            lcQuery += StringTable.GetString(222969);
                            lcQuery += StringTable.GetString(223078);
                            lcQuery += StringTable.GetString(223581);
                            lcQuery += StringTable.GetString(222880);
                            lcQuery += StringTable.GetString(223179);
                            if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
                            {
                                lcQuery = lcQuery + StringTable.GetString(217980) + lcDuedateexpression;
                            }
                            // The second half ends with the fo side, and the usual three-way
                            // ordering follows.
                            lcQuery = lcQuery + tcFostring + lcAdditionalquery + lcFamilyquery;
                            lcQuery += StringTable.GetString(218293);
                            if (tcOrdercriteria == StringTable.GetString(218314))
                            {
                                lcQuery += StringTable.GetString(218348);
                            }
                            else if (tcOrdercriteria == StringTable.GetString(218331))
                            {
                                lcQuery += StringTable.GetString(218357);
                            }
                            else
                            {
                                lcQuery += StringTable.GetString(218366);
                            }

                            break;
                        }
                }

                // The adapter is stored on loLdcommon.moDataadapter, where the finally block
                // disposes it. Fill runs the assembled text against gcConn and loads the rows into
                // the table.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success gcErrormessage holds fragment 106681 followed by the row count, for
                // example 0 when no client matched. A non-empty message therefore does not by
                // itself signal failure.
                loLdcommon.gcErrormessage = StringTable.GetString(106681) + Convert.ToString(loDatatable.Rows.Count);
                // Clearing lcQuery here means an exception after this point logs no query text. An
                // exception thrown by Fill still logs the full text.
                lcQuery = null;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The rows already sit in the table, so disposing the adapter and connection in
                // the finally block does not affect what the caller receives.
                return loDatatable;
            }
            catch (Exception loError)
            {
                // lnOriginatedLine stays 0 unless fragment 109606 matches the stack trace at a
                // position after its start. In that case the number is read from the text that
                // begins six characters past the first occurrence of fragment 109617.
                int lnOriginatedLine = 0;
                if (Regex.IsMatch(loError.StackTrace, StringTable.GetString(109606)))
                {
                    if (Regex.Match(loError.StackTrace, StringTable.GetString(109606)).Index > 0)
                    {
                        lnOriginatedLine = Convert.ToInt32(loError.StackTrace.Substring(loError.StackTrace.IndexOf(StringTable.GetString(109617), 0) + 6));
                    }
                }

                // The message combines the exception message, a new line, the current method name
                // obtained through reflection, and the line number found above.
                loLdcommon.gcErrormessage = StringTable.GetString(109630) + loError.Message + System.Environment.NewLine + StringTable.GetString(109677) + MethodBase.GetCurrentMethod().Name + StringTable.GetString(109696) + lnOriginatedLine.ToString();
                // The connection is closed here before logging; the finally block then disposes
                // it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The log entry gets fragment 223763 plus the method name, the stack trace, the
                // composed message, the firm number, the user id joined directly to the login IP
                // address, and whatever lcQuery held at the time.
                loLdcommon.WriteToErrorLog(StringTable.GetString(223763) + MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuery);
                // Every exception ends in a null result, with the details left in gcErrormessage
                // and the error log.
                return null;
            }
            finally
            {
                // The null-conditional call tolerates a null adapter, which is the case when an
                // early return or an exception came before the adapter was assigned.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Disposing and clearing gcConn on every exit means the caller must assign a new
                // open connection to loLdcommon before calling again.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }
}
