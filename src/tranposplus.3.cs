/*
 * Builds, for one transaction date, a table with one row per client confirmation that is due for
 * digital delivery, and notes whether each expected file is already on disk. It checks the shared
 * connection on loLdcommon and the process bitness, then builds branch and dealer restriction
 * fragments from the session settings. It then builds an inner detail query for bounced, failures
 * or normal mode, wraps it in an outer query and fills a table through the adapter stored on
 * loLdcommon. A second query supplies the schema for the output rows, and one output row is added
 * per result row. The adapter and connection on loLdcommon are disposed and set to null on every
 * exit, so each call needs a freshly opened connection; on failure the method returns null and
 * sets gcErrormessage.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using EmbeddedResources;
using Oracle.ManagedDataAccess.Client;

namespace tranpluspos
{
	public partial class tranposplus : BLL.BllDisposable
	{
		#region Public Methods

		///
		///<summary>
		///gen confirm digitalized report.
		///</summary>
		///<param name="loLdcommon">A class for common used functions and properties.</param>
		///<param name="loLdAddon">A class for add-on functions and properties. </param> 
		//
		public DataTable Confdigitalclientfilter(DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, int tnDatasessionid, string tcClientfilter, string tcClientnamefilter, string tcDigitalprovider, string tcFilepath, int tnPrintonlybounced, int tnPrintonlyFailures,
			LdAddon.ldclasslibrary loLdAddon,
			string tcCashsettlementfilter, string tcFosettlementfilter, int tnIgnoreeconfirm, int tnIgnoreFamily, int tnMergecontract, int tnEntirecontract, double tnStartcontractno, double tnEndcontractno, string tcContractselfilter, int tnIgnoresubbroker )
		{
			string mySQL = null;
			DataTable loTable;
			string lcDetailsql = null;
			string lcBranchfilter = null;
			string lcDearlerfilter = null;
			string lcFobranchfilter = null;
			string lcBranchsubfilter = null;
			string lcClienits = null;
			string lcClienitsfilter = null;
			DataTable loTable2;
			// Stays null on every early return and on any exception, so null is the only failure
			// signal the caller receives.
			DataTable loTable_return = null;

			try {
				// The method never opens the connection itself. It must arrive open, and even this
				// early return passes through the finally block, which disposes the connection.
				if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open) {
					loLdcommon.gcErrormessage = StringTable.GetString(210141);
					return null;
				}
				// 64-bit check.....
				if (Environment.Is64BitOperatingSystem) {
					// A 32-bit process on a 64-bit OS is rejected. On a 32-bit OS this check is
					// skipped completely.
					if (!Environment.Is64BitProcess) {
						loLdcommon.gcErrormessage = StringTable.GetString(153);
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) {
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}
				if (string.IsNullOrEmpty(tcCashsettlementfilter)) {
					tcCashsettlementfilter = StringTable.GetString(4440);
				}
				if (string.IsNullOrEmpty(tcFosettlementfilter)) {
					tcFosettlementfilter = StringTable.GetString(4578);
				}

				loTable = new DataTable();

				lcDetailsql = string.Empty;
				lcBranchfilter = string.Empty;
				lcDearlerfilter = string.Empty;
				lcFobranchfilter = string.Empty;
				lcBranchsubfilter = string.Empty;
				// Branch restriction is applied only when the first character of gcBranchid
				// matches one table value and the whole id differs from another. In every other
				// case all fragments stay empty. An empty gcBranchid makes Substring throw, and
				// the method then ends in the catch block.
				if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(2116)) {
					if (loLdcommon.gcBranchid != StringTable.GetString(2119)) {
						if (loLdcommon.gnSubho == 1) {
							if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1) {
								int i = 0;
								lcFobranchfilter = StringTable.GetString(2130);
								lcBranchsubfilter = StringTable.GetString(2130);
								lcBranchfilter = StringTable.GetString(2130);

								// The three fragments are built in parallel and differ only in the
								// column prefix put before each code. A code is followed by a
								// separator when the next entry is non-blank. A blank next entry
								// closes the list and ends the loop early. Example: {"A","B",""}
								// gives open, A, separator, B, close, and the loop breaks at i=1.
								for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++) {
									lcFobranchfilter = lcFobranchfilter + StringTable.GetString(2179) + loLdcommon.gaSubbranchho[i] + StringTable.GetString(2174);
									lcBranchsubfilter = lcBranchsubfilter + StringTable.GetString(2143) + loLdcommon.gaSubbranchho[i] + StringTable.GetString(2174);
									lcBranchfilter = lcBranchfilter + StringTable.GetString(223824) + loLdcommon.gaSubbranchho[i] + StringTable.GetString(2174);
									if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1) {
										if (loLdcommon.gaSubbranchho[i + 1].Trim() != "") {
											lcFobranchfilter = lcFobranchfilter + StringTable.GetString(2288);
											lcBranchsubfilter = lcBranchsubfilter + StringTable.GetString(2288);
											lcBranchfilter = lcBranchfilter + StringTable.GetString(2288);
										} else {
											lcFobranchfilter = lcFobranchfilter + StringTable.GetString(2297);
											lcBranchsubfilter = lcBranchsubfilter + StringTable.GetString(2297);
											lcBranchfilter = lcBranchfilter + StringTable.GetString(2297);
											break;
										}
									} else {
										lcFobranchfilter = lcFobranchfilter + StringTable.GetString(2297);
										lcBranchsubfilter = lcBranchsubfilter + StringTable.GetString(2297);
										lcBranchfilter = lcBranchfilter + StringTable.GetString(2297);
									}
								}
								// The dealer-type restriction uses gaSubbranchcode, not
								// gaSubbranchho, and is built only when at least one of the eight
								// hierarchy flags is set.
								if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1) {
									lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2130);
									for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++) {
										// The flags are checked in a fixed priority order: family,
										// sub-family, dealer, current dealer, cross dealer, team
										// leader, introducer. The final else covers the
										// relationship flag, the only set flag that can still
										// reach it.
										if (loLdcommon.gnFamilyfilter == 1) {
											lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2300) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(2174);
										} else if (loLdcommon.gnSubFamilyfilter == 1) {
											lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2333) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(2174);
										} else if (loLdcommon.gnDealerfilter == 1) {
											lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2372) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(2174);
										} else if (loLdcommon.gnCurDealerfilter == 1) {
											lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2413) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(2174);
										} else if (loLdcommon.gnCrossdealerfilter == 1) {
											// Cross-dealer starts with the same prefix as the
											// plain dealer case, then adds a second clause that
											// repeats the same code.
											lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2372) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(2462) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(2174);
										} else if (loLdcommon.gnTeamleaderfilter == 1) {
											lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2519) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(2174);
										} else if (loLdcommon.gnIntroducerfilter == 1) {
											lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2562) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(2174);
										} else {
											lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2613) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(2174);
										}
										// Uses the same separator rule as the sub-branch loop
										// above: a blank following code closes the list and stops
										// the loop.
										if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1) {
											if (loLdcommon.gaSubbranchcode[i + 1].Trim() != "") {
												lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2288);
											} else {
												lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2297);
												break;
											}
										} else {
											lcDearlerfilter = lcDearlerfilter + StringTable.GetString(2297);
										}
									}
								}
							} else {
								// Each of the three fragments gets its own prefix, followed by the
								// same firm-number and user-id middle and the same closing text.
								// The user id passes through EscapeSqlLiteral before it is
								// concatenated.
								lcBranchsubfilter = StringTable.GetString(2668);
								lcBranchsubfilter = lcBranchsubfilter + StringTable.GetString(2840) + loLdcommon.gcFirmnumber + StringTable.GetString(2913) + EscapeSqlLiteral(loLdcommon.gcUserid) + StringTable.GetString(2174);
								lcBranchsubfilter = lcBranchsubfilter + StringTable.GetString(2974);
								lcFobranchfilter = StringTable.GetString(3059);
								lcFobranchfilter = lcFobranchfilter + StringTable.GetString(2840) + loLdcommon.gcFirmnumber + StringTable.GetString(2913) + EscapeSqlLiteral(loLdcommon.gcUserid) + StringTable.GetString(2174);
								lcFobranchfilter = lcFobranchfilter + StringTable.GetString(2974);
								lcBranchfilter = StringTable.GetString(223857);
								lcBranchfilter = lcBranchfilter + StringTable.GetString(2840) + loLdcommon.gcFirmnumber + StringTable.GetString(2913) + EscapeSqlLiteral(loLdcommon.gcUserid) + StringTable.GetString(2174);
								lcBranchfilter = lcBranchfilter + StringTable.GetString(2974);
							}
						} else {
							// A single-branch login is limited by equality to gcBranchcode.
							// lcDearlerfilter stays empty on this path.
							lcFobranchfilter = StringTable.GetString(3630) + loLdcommon.gcBranchcode + StringTable.GetString(2174);
							lcBranchsubfilter = StringTable.GetString(3591) + loLdcommon.gcBranchcode + StringTable.GetString(2174);
							lcBranchfilter = StringTable.GetString(224031) + loLdcommon.gcBranchcode + StringTable.GetString(2174);
						}
					}
				}
				// Both client fragments stay empty unless tcClientfilter has text, and then they
				// add nothing to the queries.
				lcClienits = "";
				lcClienitsfilter = "";
				// The three modes are exclusive. Bounced takes precedence when both flags are 1,
				// and normal mode runs when neither flag is 1.
				if (tnPrintonlybounced == 1) {
					if (!string.IsNullOrEmpty(tcClientfilter)) {
						// Occurrences of one table token in tcClientfilter are replaced by
						// another, and the result is wrapped. Bounced and failures modes build
						// only lcClienits; normal mode builds two differently shaped fragments.
						lcClienits = StringTable.GetString(210640) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(210715)) + StringTable.GetString(510);
					}

					lcDetailsql = lcDetailsql + StringTable.GetString(224072);
					lcDetailsql = lcDetailsql + StringTable.GetString(224107);
					lcDetailsql = lcDetailsql + StringTable.GetString(212366);
					lcDetailsql = lcDetailsql + StringTable.GetString(210966) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
					lcDetailsql = lcDetailsql + StringTable.GetString(224214);
					lcDetailsql = lcDetailsql + StringTable.GetString(212637) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
					lcDetailsql = lcDetailsql + StringTable.GetString(224311);
					lcDetailsql = lcDetailsql + StringTable.GetString(212862);
					lcDetailsql = lcDetailsql + StringTable.GetString(212945);
					lcDetailsql = lcDetailsql + StringTable.GetString(213040);
					lcDetailsql = lcDetailsql + StringTable.GetString(213135);
					lcDetailsql = lcDetailsql + StringTable.GetString(213230);
					lcDetailsql = lcDetailsql + StringTable.GetString(213325);
					lcDetailsql = lcDetailsql + StringTable.GetString(213420);
					lcDetailsql = lcDetailsql + StringTable.GetString(213517);
					lcDetailsql = lcDetailsql + StringTable.GetString(213614) + lcClienits;
					lcDetailsql = lcDetailsql + StringTable.GetString(224394) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
					lcDetailsql = lcDetailsql + StringTable.GetString(224495);
					lcDetailsql = lcDetailsql + StringTable.GetString(211891);
					lcDetailsql = lcDetailsql + StringTable.GetString(214665);
					lcDetailsql = lcDetailsql + StringTable.GetString(224594);
					lcDetailsql = lcDetailsql + StringTable.GetString(224699);
					lcDetailsql = lcDetailsql + StringTable.GetString(224794) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
					lcDetailsql = lcDetailsql + StringTable.GetString(224867) + lcClienits + StringTable.GetString(27146);
					lcDetailsql = lcDetailsql + StringTable.GetString(213930);
					lcDetailsql = lcDetailsql + StringTable.GetString(214039) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
					lcDetailsql = lcDetailsql + StringTable.GetString(224946);
				} else if (tnPrintonlyFailures == 1) {
					// Failures mode uses a shorter query with a single client clause and a single
					// date condition.
					if (!string.IsNullOrEmpty(tcClientfilter)) {
						lcClienits = StringTable.GetString(210640) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(210715)) + StringTable.GetString(510);
					}

					lcDetailsql = lcDetailsql + StringTable.GetString(224072);
					lcDetailsql = lcDetailsql + StringTable.GetString(224107);
					lcDetailsql = lcDetailsql + StringTable.GetString(212366);
					lcDetailsql = lcDetailsql + StringTable.GetString(210966) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
					lcDetailsql = lcDetailsql + StringTable.GetString(224979) + lcClienits;
					lcDetailsql = lcDetailsql + StringTable.GetString(224394) + tdTransactiondate.ToString(StringTable.GetString(108717)) + StringTable.GetString(212744);
					lcDetailsql = lcDetailsql + StringTable.GetString(225127);
				} else {
					if (!string.IsNullOrEmpty(tcClientfilter)) {
						lcClienits = StringTable.GetString(709) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(754)) + StringTable.GetString(510);
						lcClienitsfilter = StringTable.GetString(613) + tcClientfilter.Replace(StringTable.GetString(456), StringTable.GetString(662)) + StringTable.GetString(510);
					}
					// The extra text is appended after each of the six cash clauses and five F&O
					// clauses only for angle 2 or 3. For any other angle it is empty and adds
					// nothing.
					string lcmatchtradename = tnAngleselection == 2 || tnAngleselection == 3 ? StringTable.GetString(225252) : "";
					if (string.IsNullOrEmpty(tcClientnamefilter)) {
						lcDetailsql = StringTable.GetString(225263);
						lcDetailsql = lcDetailsql + StringTable.GetString(225360);
						lcDetailsql = lcDetailsql + StringTable.GetString(225459);
						lcDetailsql = lcDetailsql + StringTable.GetString(225542) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
						// The settlement filter, client list and sub-branch fragment are joined
						// with no text between them, so each one's own contents decide how they
						// connect.
						lcDetailsql = lcDetailsql + tcCashsettlementfilter + lcClienits + lcBranchsubfilter;
						lcDetailsql = lcDetailsql + StringTable.GetString(225591) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(225678) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(225757) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(225828) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(225899) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(225970) + lcmatchtradename;
						if (tnAngleselection == 3) {
							lcDetailsql = lcDetailsql + StringTable.GetString(226097);
						}
						lcDetailsql = lcDetailsql + StringTable.GetString(226204);
						lcDetailsql = lcDetailsql + StringTable.GetString(218029);
						lcDetailsql = lcDetailsql + StringTable.GetString(226275);
						lcDetailsql = lcDetailsql + StringTable.GetString(225360);
						lcDetailsql = lcDetailsql + StringTable.GetString(226374);
						lcDetailsql = lcDetailsql + StringTable.GetString(226465) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
						// The F&O half uses lcClienitsfilter, which is built with a different
						// replacement token than lcClienits, plus lcFobranchfilter, and is then
						// closed.
						lcDetailsql = lcDetailsql + tcFosettlementfilter + lcClienitsfilter + lcFobranchfilter + StringTable.GetString(27146);
						lcDetailsql = lcDetailsql + StringTable.GetString(226518) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(226609) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(226692) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(226767) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(226842) + lcmatchtradename;
						if (tnAngleselection == 3) {
							lcDetailsql = lcDetailsql + StringTable.GetString(226917);
						}
						lcDetailsql = lcDetailsql + StringTable.GetString(227032) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(227164);
					} else {
						// Assigned rather than appended, but lcDetailsql is always empty at this
						// point, so the result is the same.
						lcDetailsql = StringTable.GetString(225263);
						lcDetailsql = lcDetailsql + StringTable.GetString(225360);
						lcDetailsql = lcDetailsql + StringTable.GetString(227267);
						lcDetailsql = lcDetailsql + StringTable.GetString(225542) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
						lcDetailsql = lcDetailsql + StringTable.GetString(227376);
						lcDetailsql = lcDetailsql + StringTable.GetString(227459) + tcClientnamefilter;
						lcDetailsql = lcDetailsql + tcCashsettlementfilter + lcClienits + lcBranchsubfilter;
						lcDetailsql = lcDetailsql + StringTable.GetString(225591) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(225678) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(225757) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(225828) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(225899) + lcmatchtradename;
						if (tnAngleselection == 3) {
							lcDetailsql = lcDetailsql + StringTable.GetString(226097);
						}
						lcDetailsql = lcDetailsql + StringTable.GetString(225970) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(226204);
						lcDetailsql = lcDetailsql + StringTable.GetString(218029);
						lcDetailsql = lcDetailsql + StringTable.GetString(226275);
						lcDetailsql = lcDetailsql + StringTable.GetString(225360);
						lcDetailsql = lcDetailsql + StringTable.GetString(227534);
						lcDetailsql = lcDetailsql + StringTable.GetString(226465) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
						lcDetailsql = lcDetailsql + StringTable.GetString(227651);
						lcDetailsql = lcDetailsql + StringTable.GetString(227738) + tcClientnamefilter;
						lcDetailsql = lcDetailsql + tcFosettlementfilter + lcClienitsfilter + lcFobranchfilter + StringTable.GetString(27146);
						lcDetailsql = lcDetailsql + StringTable.GetString(226518) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(226609) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(226692) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(226767) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(226842) + lcmatchtradename;
						if (tnAngleselection == 3) {
							lcDetailsql = lcDetailsql + StringTable.GetString(226917);
						}
						lcDetailsql = lcDetailsql + StringTable.GetString(227032) + lcmatchtradename;
						lcDetailsql = lcDetailsql + StringTable.GetString(227817);
					}
				}

				// The outer query is assembled in fixed order: column list, a merge-dependent
				// group, more columns, the detail query as a nested source, then firm, branch and
				// option conditions, then the closing text.
				mySQL = StringTable.GetString(227922);
				mySQL = mySQL + StringTable.GetString(110040);
				mySQL = mySQL + StringTable.GetString(65849);
				mySQL = mySQL + StringTable.GetString(65640);
				mySQL = mySQL + StringTable.GetString(228019);
				mySQL = mySQL + StringTable.GetString(65715);
				mySQL = mySQL + StringTable.GetString(65780);
				mySQL = mySQL + StringTable.GetString(228092);
				mySQL = mySQL + StringTable.GetString(228169);
				mySQL = mySQL + StringTable.GetString(228246);
				mySQL = mySQL + StringTable.GetString(228339);
				mySQL = mySQL + StringTable.GetString(228454);
				mySQL = mySQL + StringTable.GetString(228569);
				mySQL = mySQL + StringTable.GetString(228684);
				mySQL = mySQL + StringTable.GetString(228777);
				mySQL = mySQL + StringTable.GetString(228909);
				mySQL = mySQL + StringTable.GetString(229041);
				mySQL = mySQL + StringTable.GetString(229173);
				mySQL = mySQL + StringTable.GetString(229258);
				mySQL = mySQL + StringTable.GetString(229355);
				mySQL = mySQL + StringTable.GetString(229452);
				mySQL = mySQL + StringTable.GetString(229537);
				mySQL = mySQL + StringTable.GetString(229622);
				mySQL = mySQL + StringTable.GetString(229707);
				mySQL = mySQL + StringTable.GetString(215724);
				if (tnMergecontract == 0) {
					mySQL = mySQL + StringTable.GetString(229788);
					mySQL = mySQL + StringTable.GetString(229869);
					mySQL = mySQL + StringTable.GetString(229966);
					mySQL = mySQL + StringTable.GetString(230047);
					mySQL = mySQL + StringTable.GetString(230136);
				} else {
					mySQL = mySQL + StringTable.GetString(230225);
				}
				mySQL = mySQL + StringTable.GetString(230270);
				mySQL = mySQL + StringTable.GetString(230402);
				mySQL = mySQL + StringTable.GetString(230493);
				mySQL = mySQL + StringTable.GetString(230584);
				mySQL = mySQL + StringTable.GetString(230701);
				mySQL = mySQL + StringTable.GetString(230794);
				mySQL = mySQL + StringTable.GetString(230899);
				mySQL = mySQL + StringTable.GetString(230998);
				mySQL = mySQL + StringTable.GetString(231148);
				mySQL = mySQL + StringTable.GetString(231298);
				mySQL = mySQL + StringTable.GetString(231448);
				mySQL = mySQL + StringTable.GetString(231551);
				mySQL = mySQL + StringTable.GetString(231666);
				mySQL = mySQL + StringTable.GetString(231781);
				mySQL = mySQL + StringTable.GetString(231888);
				mySQL = mySQL + StringTable.GetString(231963);
				mySQL = mySQL + StringTable.GetString(232048);
				mySQL = mySQL + StringTable.GetString(232131);
				// The complete detail query from the selected mode is nested here between an
				// opening fragment and its closing text.
				mySQL = mySQL + StringTable.GetString(232256) + lcDetailsql + StringTable.GetString(27146);
				mySQL = mySQL + StringTable.GetString(232390) + loLdcommon.gcFirmnumber + StringTable.GetString(2174);
				mySQL = mySQL + StringTable.GetString(232441);
				// The branch and dealer restrictions are applied here in every mode. When no
				// restriction applies, both fragments are empty.
				mySQL = mySQL + StringTable.GetString(216792) + lcBranchfilter + lcDearlerfilter;
				mySQL = mySQL + StringTable.GetString(232562);
				mySQL = mySQL + StringTable.GetString(216445);
				mySQL = mySQL + StringTable.GetString(232669);
				mySQL = mySQL + StringTable.GetString(232762);
				// The name filter is appended as passed, even in bounced and failures modes. An
				// empty value adds nothing.
				mySQL = mySQL + StringTable.GetString(232847) + tcClientnamefilter;
				mySQL = mySQL + StringTable.GetString(232952);
				mySQL = mySQL + StringTable.GetString(233049);
				// Both angle cases share the first fragment and differ only in the fragment that
				// follows it.
				if (tnAngleselection == 3) {
					mySQL = mySQL + StringTable.GetString(233138);
					mySQL = mySQL + StringTable.GetString(233318);
				} else {
					mySQL = mySQL + StringTable.GetString(233138);
					mySQL = mySQL + StringTable.GetString(233397);
				}
				// tnIgnoreeconfirm values 1 and 2 each add a different condition. Any other value
				// adds none.
				if (tnIgnoreeconfirm == 1) {
					mySQL = mySQL + StringTable.GetString(217846);
				}
				if (tnIgnoreeconfirm == 2) {
					mySQL = mySQL + StringTable.GetString(233474);
				}
				if (tnIgnoresubbroker == 1) {
					mySQL = mySQL + StringTable.GetString(233543);
				}
				if (tnIgnoreFamily == 1) {
					mySQL = mySQL + StringTable.GetString(233612);
				}
				mySQL = mySQL + StringTable.GetString(233679);
				// The contract range applies only when tnEntirecontract is 0. The doubles are
				// written with ToString in the current culture, so 1500 becomes "1500".
				if (tnEntirecontract == 0) {
					mySQL = mySQL + StringTable.GetString(233738) + tnStartcontractno.ToString() + StringTable.GetString(27146);
					mySQL = mySQL + StringTable.GetString(233803) + tnEndcontractno.ToString() + StringTable.GetString(27146);
				}
				mySQL = mySQL + StringTable.GetString(233870);
				mySQL = mySQL + StringTable.GetString(234040);
				mySQL = mySQL + StringTable.GetString(218293);
				mySQL = mySQL + StringTable.GetString(234103);

				// The adapter is kept on loLdcommon so that the finally block can dispose it
				// whatever path the method takes.
				loLdcommon.moDataadapter = new OracleDataAdapter(mySQL, loLdcommon.gcConn);
				loLdcommon.moDataadapter.Fill(loTable);

				// An empty result sets a message and returns null. The connection is closed here
				// and later disposed by the finally block.
				if (loTable.Rows.Count == 0) {
					loLdcommon.gcErrormessage = StringTable.GetString(234150);
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) {
						loLdcommon.gcConn.Close();
					}
					loTable.Dispose();
					loTable = null;
					return null;
				}

				// loTable2 is filled by a second, fixed query. Its columns define the output row
				// shape used by NewRow, and any rows that query returns stay ahead of the rows
				// added below.
				loTable2 = new DataTable();

				mySQL = StringTable.GetString(234257);
				mySQL = mySQL + StringTable.GetString(234322);
				mySQL = mySQL + StringTable.GetString(234385);
				mySQL = mySQL + StringTable.GetString(234450);
				mySQL = mySQL + StringTable.GetString(234515);
				mySQL = mySQL + StringTable.GetString(234582);
				mySQL = mySQL + StringTable.GetString(234651);
				mySQL = mySQL + StringTable.GetString(234716);
				mySQL = mySQL + StringTable.GetString(234783);
				mySQL = mySQL + StringTable.GetString(234852);
				mySQL = mySQL + StringTable.GetString(234919);
				mySQL = mySQL + StringTable.GetString(234980);
				mySQL = mySQL + StringTable.GetString(235047);
				mySQL = mySQL + StringTable.GetString(235110);
				mySQL = mySQL + StringTable.GetString(235177);
				mySQL = mySQL + StringTable.GetString(235246);
				mySQL = mySQL + StringTable.GetString(235291);
				mySQL = mySQL + StringTable.GetString(235352);
				mySQL = mySQL + StringTable.GetString(235413);
				mySQL = mySQL + StringTable.GetString(235484);
				mySQL = mySQL + StringTable.GetString(235545);
				mySQL = mySQL + StringTable.GetString(235566);

				loLdcommon.moDataadapter = new OracleDataAdapter(mySQL, loLdcommon.gcConn);
				int ilcount = loLdcommon.moDataadapter.Fill(loTable2);

				int i2 = 0;
				// Exactly one output row is added per row of the main result, in result order.
				while (i2 <= loTable.Rows.Count - 1) {
					string tcFilename = string.Empty;
					string lcClientnumber = StringTable.GetString(108450);

					// The name is built from the path, a prefix, the formatted date, a separator,
					// the trimmed client number and an extension. Angles 1 and 2 produce identical
					// names, and angle 3 uses its own prefix and extension. Any other angle leaves
					// the name empty, and File.Exists("") then returns false.
					if (tnAngleselection == 1) {
						tcFilename = tcFilepath + StringTable.GetString(235609) + tdTransactiondate.ToString(StringTable.GetString(235616)) + StringTable.GetString(235633) + Convert.ToString(loTable.Rows[i2][lcClientnumber]).Trim() + StringTable.GetString(235636);
					} else if (tnAngleselection == 2) {
						tcFilename = tcFilepath + StringTable.GetString(235609) + tdTransactiondate.ToString(StringTable.GetString(235616)) + StringTable.GetString(235633) + Convert.ToString(loTable.Rows[i2][lcClientnumber]).Trim() + StringTable.GetString(235636);
					} else if (tnAngleselection == 3) {
						tcFilename = tcFilepath + StringTable.GetString(235653) + tdTransactiondate.ToString(StringTable.GetString(235616)) + StringTable.GetString(235633) + Convert.ToString(loTable.Rows[i2][lcClientnumber]).Trim() + StringTable.GetString(235672);
					}
					DataRow my_dataRow = loTable2.NewRow();
					my_dataRow[StringTable.GetString(235681)] = loLdcommon.gcFirmnumber;
					my_dataRow[StringTable.GetString(235696)] = loLdcommon.gcFinancialyear;
					my_dataRow[StringTable.GetString(235713)] = loTable.Rows[i2][lcClientnumber];
					my_dataRow[StringTable.GetString(235730)] = loTable.Rows[i2][StringTable.GetString(108791)];

					// Angles 1 and 2 get their own type labels. Every other value, including 3,
					// gets the third label.
					if (tnAngleselection == 1) {
						my_dataRow[StringTable.GetString(235747)] = StringTable.GetString(235766);
					} else if (tnAngleselection == 2) {
						my_dataRow[StringTable.GetString(235747)] = StringTable.GetString(235791);
					} else {
						my_dataRow[StringTable.GetString(235747)] = StringTable.GetString(235830);
					}
					my_dataRow[StringTable.GetString(235855)] = tdTransactiondate;
					// Merged output blanks the contract fields and sets the count-like field to 0.
					// Otherwise they are copied, with the first field taken from a source column
					// that has a different name.
					if (tnMergecontract == 1) {
						my_dataRow[StringTable.GetString(235874)] = "";
						my_dataRow[StringTable.GetString(108492)] = "";
						my_dataRow[StringTable.GetString(235893)] = 0;
					} else {
						my_dataRow[StringTable.GetString(235874)] = loTable.Rows[i2][StringTable.GetString(108473)];
						my_dataRow[StringTable.GetString(108492)] = loTable.Rows[i2][StringTable.GetString(108492)];
						my_dataRow[StringTable.GetString(235893)] = loTable.Rows[i2][StringTable.GetString(235893)];
					}
					my_dataRow[StringTable.GetString(235916)] = tcFilename;
					my_dataRow[StringTable.GetString(235935)] = "";
					my_dataRow[StringTable.GetString(235948)] = "";
					my_dataRow[StringTable.GetString(235967)] = loTable.Rows[i2][StringTable.GetString(235967)];
					my_dataRow[StringTable.GetString(235984)] = loTable.Rows[i2][StringTable.GetString(236003)];
					my_dataRow[StringTable.GetString(236020)] = loTable.Rows[i2][StringTable.GetString(236020)];
					my_dataRow[StringTable.GetString(236033)] = 0;
					my_dataRow[StringTable.GetString(236052)] = loTable.Rows[i2][StringTable.GetString(236065)];
					my_dataRow[StringTable.GetString(236080)] = loTable.Rows[i2][StringTable.GetString(236095)];
					my_dataRow[StringTable.GetString(108385)] = loTable.Rows[i2][StringTable.GetString(108385)];
					// The status reflects the disk only at the moment this row is built. A
					// relative tcFilepath is resolved against the process's current directory.
					if (File.Exists(tcFilename)) {
						my_dataRow[StringTable.GetString(236118)] = StringTable.GetString(236141);
					} else {
						my_dataRow[StringTable.GetString(236118)] = StringTable.GetString(236156);
					}

					loTable2.Rows.Add(my_dataRow);
					i2 += 1;
				}

				if (loLdcommon.gcConn.State == ConnectionState.Open) {
					loLdcommon.gcConn.Close();
				}

				mySQL = null;
				loTable.Dispose();
				loTable = null;
				// The caller receives a new table copied through the default view, which has no
				// sort or row filter here. loTable2 itself is not returned.
				loTable_return = loTable2.DefaultView.ToTable();

			} catch (Exception loError) {
				string lcLinenumber = string.Empty;
				// The line text is taken only when the pattern matches at a position after the
				// start. Substring then skips six characters from the first occurrence of the
				// marker; if the marker is absent, IndexOf returns -1 and the text starts at index
				// 5.
				if (Regex.IsMatch(loError.StackTrace, StringTable.GetString(109606))) {
					if (Regex.Match(loError.StackTrace, StringTable.GetString(109606)).Index > 0) {
						lcLinenumber = Convert.ToString(loError.StackTrace.Substring(loError.StackTrace.IndexOf(StringTable.GetString(109617), 0) + 6));
					}
				}
				// Combines the exception message, the method name and the extracted line text into
				// the single message the caller reads.
				loLdcommon.gcErrormessage = StringTable.GetString(109630) + loError.Message + System.Environment.NewLine + StringTable.GetString(109677) + MethodBase.GetCurrentMethod().Name + StringTable.GetString(236179) + lcLinenumber;

				// mySQL records whichever query was last assigned, so the log shows the outer
				// query or the second query depending on where the failure happened.
				loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, "", StringTable.GetString(27146), mySQL);
				if (loLdcommon.gcConn.State == ConnectionState.Open) {
					loLdcommon.gcConn.Close();
				}
				loTable_return = null;
			} finally {
				// Runs after every path, including the early returns and the catch block. The
				// adapter and connection on loLdcommon are disposed and nulled, so the caller's
				// connection object cannot be reused after this method.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn?.Dispose();
				loLdcommon.gcConn = null;
			}

			// Returns the copied table on success, or null after any early return or exception.
			return loTable_return;
		}
		#endregion
	}

}
