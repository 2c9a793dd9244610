/*
 * Sebimtfposition builds one Oracle SELECT statement as text from its parameters and from fields
 * of the shared loLdcommon object. It runs that text through an OracleDataAdapter on the object's
 * already-open connection and returns the rows as a DataTable, or null with the reason left in
 * gcErrormessage. It first checks the connection, the process bitness, the product code and the
 * product type. It then derives a branch clause and a client-code clause from the login's branch
 * fields and arrays. tnMultiexchange picks one of two large query shapes; inside each,
 * tnStoredOpeningposition and tnIgnorePrevioustrades pick the source of opening rows, and
 * tnNewCircular swaps the roles of the dvp_type and delv_term_due columns. String values are
 * passed through EscapeSqlValue before they are spliced in, and the finally block disposes and
 * clears both the adapter and the connection on loLdcommon, so each call uses up the connection it
 * was given.
 */
using System;
using System.Data;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;

namespace sebimtf
{
    public partial class Sebimtfdetails : BLL.BllDisposable
    {
        /// <summary>
        /// Doubles each single quote, so a value can sit inside a SQL string literal. For example
        /// O'Neil becomes O''Neil. A null value stays null, and concatenation then writes an empty
        /// literal ''.
        /// </summary>
        private static string EscapeSqlValue(string tcValue)
        {
            // Replace acts on every occurrence, so two quotes in a row become four and a value
            // made only of one quote becomes two quotes. No other character is changed, and the
            // conditional keeps Replace from being called on a null reference.
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

        /// <summary>
        /// The result is null on every failure path, with gcErrormessage set, and a returned table
        /// always holds at least one row. Dates are written into the text as yyyy-MM-dd and parsed
        /// back with the same mask, so their time of day is dropped. In the multi-exchange shape
        /// tcSqBooktypecode is the only book or exchange parameter that is read. The other
        /// exchange, book and settlement parameters feed only the single-exchange shape.
        /// </summary>
        public DataTable Sebimtfposition(Ldcommon.ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype, DateTime tdTransactiondate, string tcSqExchangecode, string tcSqBooktypecode, int tnSqSettlement, string tcExchangecode, string tcBooktypecode, int tnSettlement, int tnIgnorePrevioustrades, DateTime tdPreviousdate, int tnPartialsquareoff, string tcT1Booktypecode, int tnT1Settlement, string tcT1SqBooktypecode, int tnT1SqSettlement, string tcExchangeOperation, int tnStoredOpeningposition, int tnMultiexchange, int tnNewCircular)
        {
            // The text is declared outside the try so the catch block can hand whatever has been
            // built so far to the error log. If an exception is thrown before anything is
            // appended, as with a null product type, the log receives an empty string for the
            // statement.
            string lcSqlstrg = string.Empty;
            // Both clauses are assigned only after validation passes. Each is either empty or
            // starts with " and", so either can be appended after any complete WHERE condition
            // without adjusting the surrounding text.
            string lcBranchclause, lcFamilyClause;

            // Any exception thrown during validation, clause building or Fill lands in the catch
            // below. There it becomes a null result with a logged message, and the finally block
            // runs on every exit, including the early validation returns.
            try
            {
                // The connection must already be open when this method is called. A closed
                // connection returns null at once, and the finally block still disposes the
                // connection object.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    // The message goes to the shared object, and a caller reads gcErrormessage
                    // after a null return to learn the reason. Close is not attempted on this
                    // path, because the connection is already not open.
                    loLdcommon.gcErrormessage = "connection is in the closed state";
                    // default(DataTable) is null, the same value every other failure path returns.
                    return default(DataTable);
                }

                // A 32-bit process on a 64-bit operating system is refused. A 32-bit operating
                // system passes this check untouched.
                if (Environment.Is64BitOperatingSystem)
                {
                    // Is64BitProcess is only consulted when the operating system itself is 64-bit,
                    // so the refusal applies to exactly one combination: a 32-bit process on a
                    // 64-bit system.
                    if (!Environment.Is64BitProcess)
                    {
                        // The message text is stored exactly as written, and callers that compare
                        // messages must use this wording.
                        loLdcommon.gcErrormessage = "kvr not application is not running on 64 bit";
                        // The first check already guaranteed an open connection, so this Close
                        // runs. The finally block then disposes the now closed connection, as on
                        // every other exit.
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        // The bitness refusal returns before any SQL is built, so the catch block
                        // and its error-log write are not reached.
                        return default(DataTable);
                    }
                }

                // A product code of 0 is rejected. Every branch later embeds this code as a quoted
                // literal compared with a.product_cd, so 0 would match nothing useful.
                if (tnProductcode == 0)
                {
                    // Only the exact value 0 is refused. A negative code passes and is later
                    // written into the text with its sign, for example -3 becomes '-3'.
                    loLdcommon.gcErrormessage = "Product Code should not be nil";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    // Like the other validation exits, this one returns null without writing to
                    // the error log; only exceptions reach WriteToErrorLog.
                    return default(DataTable);
                }

                // Only the "CM" product type is accepted; surrounding spaces are ignored. A null
                // product type throws here, and the catch block turns that into an error message.
                if (tcProducttype.Trim() != "CM")
                {
                    // Trim lets a value such as " CM " pass, but the comparison is ordinal and
                    // case-sensitive, so "cm" or "Cm" is refused with this message.
                    loLdcommon.gcErrormessage = "Invalid product type";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return default(DataTable);
                }

                // Resetting both clauses here means a login that skips every branch below leaves
                // them as empty strings. An empty string appends nothing to the WHERE text and
                // passes through the later Replace calls unchanged.
                lcBranchclause = string.Empty;
                lcFamilyClause = string.Empty;
                // Only branch ids that begin with "E" get a branch filter. Any other id leaves
                // both clauses empty, so rows from every branch of the firm are returned. An empty
                // branch id makes Substring throw.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "E")
                {
                    // The branch id "EKIBRANCHHO" is exempt from branch filtering, as is any id
                    // not starting with "E".
                    if (loLdcommon.gcBranchid != "EKIBRANCHHO")
                    {
                        // A gnSubho of exactly 1 selects the multi-branch forms below. Any other
                        // value, including 0, falls to the single-branch equality in the else
                        // part.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // The non-short-circuit | evaluates both sides; neither side has side
                            // effects, so the result is the same as ||. With 75 or fewer
                            // sub-branches, or an individual login, the branches are listed inline
                            // with IN. Otherwise an EXISTS lookup on access_control is used, which
                            // keeps the IN list from growing without limit.
                            if (loLdcommon.gaSubbranchho.Length <= 75 | loLdcommon.gnIndividuallogin == 1)
                            {
                                // The column is left unqualified with a leading space, which lets
                                // later code rewrite " branch_code" into " h.branch_code" or "
                                // y.branch_code" when the clause is pasted under another alias.
                                lcBranchclause = " and branch_code in (";
                                // The list stops at the first entry whose following element is
                                // blank, and then closes the parenthesis. If the last element is
                                // not blank, the loop ends without ever appending ")". A blank
                                // entry in first place still gets quoted before the loop stops.
                                for (int lnStep = 0; lnStep <= loLdcommon.gaSubbranchho.Length - 1; lnStep++)
                                {
                                    // Each element is wrapped as a quoted literal padded by
                                    // spaces, for example  'B1' . Oracle ignores the padding
                                    // inside the IN list, and a null element becomes the empty
                                    // literal '' through the concatenation.
                                    lcBranchclause = lcBranchclause + " '" + EscapeSqlValue(loLdcommon.gaSubbranchho[lnStep]) + "' ";
                                    // The lookahead decides the separator. A non-blank next
                                    // element appends a comma; a blank next element ends the list.
                                    // For example {"B1","B2",""} gives  'B1'  ,  'B2'  ). The
                                    // trailing blank is never quoted.
                                    if (lnStep + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        // Trim is called on the following element, so a null
                                        // element after the current one throws. The catch block
                                        // then turns that into a null result and an error-log
                                        // entry.
                                        if (loLdcommon.gaSubbranchho[lnStep + 1].Trim() != string.Empty)
                                        {
                                            // The separator is padded as well, so two entries read
                                            // 'B1'  ,  'B2'  in the finished clause.
                                            lcBranchclause = lcBranchclause + " , ";
                                        }
                                        else
                                        {
                                            // The clause is closed at the first blank lookahead,
                                            // so any later elements, blank or not, are never added
                                            // to the list.
                                            lcBranchclause = lcBranchclause + " ) ";
                                            // break leaves the loop right after the closing
                                            // parenthesis is written, and the loop bound is not
                                            // reached on this path.
                                            break;
                                        }
                                    }

                                }
                                // Any single active filter flag builds the client_code IN list
                                // from gaSubbranchcode. The flags only choose which branch of the
                                // if-chain runs, and every branch appends the same quoted value.
                                if (loLdcommon.gnFamilyfilter == 1 | loLdcommon.gnSubFamilyfilter == 1 | loLdcommon.gnDealerfilter == 1 | loLdcommon.gnTeamleaderfilter == 1 | loLdcommon.gnIntroducerfilter == 1 | loLdcommon.gnRelationshipfilter == 1 | loLdcommon.gnCurDealerfilter == 1)
                                {
                                    // The family list is built only inside this inline-list
                                    // branch. Every other path through the branch-id rules leaves
                                    // lcFamilyClause empty, so client filtering then does not
                                    // happen.
                                    int lnStep = 0;
                                    // The clause names y.client_code directly. It is therefore
                                    // appended only to the final WHERE on alias y, without the
                                    // Replace step used for the branch clause.
                                    lcFamilyClause += " and y.client_code in ( ";
                                    // This uses the same lookahead rule as the branch list: the
                                    // list closes with ")" at the first blank element that
                                    // follows, and the closing ")" is not added when the array has
                                    // no blank tail.
                                    for (lnStep = 0; lnStep <= loLdcommon.gaSubbranchcode.Length - 1; lnStep++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            // Because every arm of this chain appends the same
                                            // text, the order in which the flags are tested does
                                            // not change the clause. When several flags are 1, the
                                            // first true arm runs and the result is identical.
                                            lcFamilyClause = lcFamilyClause + " '" + EscapeSqlValue(loLdcommon.gaSubbranchcode[lnStep]) + "' ";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcFamilyClause = lcFamilyClause + " '" + EscapeSqlValue(loLdcommon.gaSubbranchcode[lnStep]) + "' ";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcFamilyClause = lcFamilyClause + " '" + EscapeSqlValue(loLdcommon.gaSubbranchcode[lnStep]) + "' ";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcFamilyClause = lcFamilyClause + " '" + EscapeSqlValue(loLdcommon.gaSubbranchcode[lnStep]) + "' ";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcFamilyClause = lcFamilyClause + " '" + EscapeSqlValue(loLdcommon.gaSubbranchcode[lnStep]) + "' ";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcFamilyClause = lcFamilyClause + " '" + EscapeSqlValue(loLdcommon.gaSubbranchcode[lnStep]) + "' ";
                                        }
                                        else
                                        {
                                            // The final else also covers the case where only
                                            // gnRelationshipfilter is 1. gnCurDealerfilter is
                                            // tested before gnTeamleaderfilter here, a different
                                            // order from the outer condition, with no effect on
                                            // the text.
                                            lcFamilyClause = lcFamilyClause + " '" + EscapeSqlValue(loLdcommon.gaSubbranchcode[lnStep]) + "' ";
                                        }
                                        if (lnStep + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            // As in the branch list, a null following element
                                            // makes Trim throw, and the method ends through the
                                            // catch block with a null result.
                                            if (loLdcommon.gaSubbranchcode[lnStep + 1].Trim() != string.Empty)
                                            {
                                                lcFamilyClause = lcFamilyClause + " , ";
                                            }
                                            else
                                            {
                                                // The same closing rule applies: for {"C1","C2",""}
                                                // the clause reads " and y.client_code in (  'C1'  ,
                                                // 'C2'  ) ".
                                                lcFamilyClause = lcFamilyClause + " ) ";
                                                break;
                                            }
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // Used when access is too broad for an inline list. A branch is
                                // allowed when access_control holds a row for this firm and login
                                // with the same branch code. The clause refers to a.branch_code,
                                // so it only works where the outer alias is a.
                                lcBranchclause = " and exists ( select distinct c.branch_code from access_control c ";
                                // Firm number and user id are escaped separately, so a quote
                                // inside either value is doubled rather than ending the literal
                                // early.
                                lcBranchclause = lcBranchclause + " where c.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' and c.login_name = '" + EscapeSqlValue(loLdcommon.gcUserid) + "' ";
                                // The correlation c.branch_code = a.branch_code ties the subquery
                                // to each outer row. distinct inside EXISTS does not change the
                                // outcome, because EXISTS only asks whether one row is present.
                                lcBranchclause = lcBranchclause + " and c.branch_code = a.branch_code) ";
                            }
                        }
                        else
                        {
                            // When the sub-head-office mode is off, the query is restricted to the
                            // user's own single branch code.
                            lcBranchclause = " and branch_code = '" + EscapeSqlValue(loLdcommon.gcBranchcode) + "' ";
                        }

                    }

                }

                // Two large query shapes are built. When the multi-exchange flag is 0, the
                // exchange code filters the rows. Otherwise that filter is mostly dropped and
                // delv_term_due = '2' filters the rows instead.
                if (tnMultiexchange == 0)
                {
                    // With no stored opening position, the opening rows are derived from same-day
                    // trade pairs in cm_trd_rec. With a stored opening position, they come from
                    // the opp_trd_info rows of the previous date.
                    if (tnStoredOpeningposition == 0)
                    {
                        // When previous trades are not ignored, only pairs where both legs fall on
                        // the transaction date are taken. The else branch widens the first leg to
                        // the range from the previous date to the transaction date.
                        if (tnIgnorePrevioustrades == 0)
                        {
                            // This first select fixes the column names for the whole union all
                            // chain, since Oracle names the result columns after the first branch
                            // of a set operation.
                            lcSqlstrg += "	select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                            lcSqlstrg += "	a.branch_code,a.sett_type,a.trd_exe_time,a.sauda_date,a.booktype,a.scriptroll,";
                            lcSqlstrg += "	a.scripcd, a.series,a.userid,a.trade_no,a.order_no,a.order_date,a.story,";
                            lcSqlstrg += "	a.buy_sell,a.exchange,a.product_cd,a.qty,";
                            // The later join pairs each trade a with a trade p whose square_trd_no
                            // equals a.trade_no. a's own square_trd_no is returned as it is
                            // stored, without being changed by that pairing.
                            lcSqlstrg += "	a.marketrate,a.square_trd_no,";
                            // The extra square-off columns appear only in partial square-off mode.
                            // The unions that follow do not add them, so the column count of this
                            // first select differs between the two modes.
                            if (tnPartialsquareoff == 1)
                            {
                                // a_marketrate repeats a.marketrate under a second name.
                                // square_qty, square_booktype and square_sett_type carry the
                                // closing leg's own values, and all three exist only in this mode.
                                lcSqlstrg += "	a.marketrate a_marketrate,p.buy_sell square_buy_sell,";
                                // pairmargin is the price gain of the pair, seen from the
                                // square-off side. If p buys at 95 after a at 100, the result is
                                // 95 - 100 = -5. If p sells at 105 against a at 100, the result is
                                // 100 - 105 = -5. A positive value always means p's price beat a's
                                // price in p's own direction.
                                lcSqlstrg += "	decode(p.buy_sell,'B',p.marketrate-a.marketrate,a.marketrate-p.marketrate) pairmargin,";
                                // p is the closing leg. Its date, trade number and order number
                                // are returned under square_ names next to the opening leg's own
                                // columns.
                                lcSqlstrg += "	p.sauda_date square_sauda_date,p.trade_no square_trade_no,";
                                lcSqlstrg += "	p.order_no square_order_no,p.marketrate square_marketrate,";
                                lcSqlstrg += "	p.qty square_qty,p.booktype square_booktype,";
                                lcSqlstrg += "	p.sett_type square_sett_type,";
                            }

                            // The CASE reads exchange_operation from g, the genexchbook_mt row
                            // joined on a's exchange and book. The flag therefore follows the
                            // opening trade's book setup.
                            lcSqlstrg += "	( case when ";
                            // When the exchange operation flag is '1', book type '2' is reported
                            // as '002'. Other book types, and other operation flags, pass through
                            // unchanged. A missing genexchbook_mt row gives null for the flag, so
                            // the raw book type is used.
                            lcSqlstrg += "g.exchange_operation = '1' then decode(";
                            // decode with a default maps the literal '2' to '002' and returns
                            // every other book value unchanged. For example '2' gives '002' and
                            // '5' stays '5'.
                            lcSqlstrg += "a.booktype,'2','002',a.booktype) else a.booktype";
                            lcSqlstrg += " end ) ";
                            // The alias ssboocode is the name the final select and its nvl default
                            // read further down.
                            lcSqlstrg += "ssboocode,";
                            // A trade without a matching sec_trd_info row gets factor 1 and rate
                            // type 1, because c is outer joined.
                            lcSqlstrg += "	nvl(c.factor,1) factor,";
                            // square_ssboocode applies the same mapping to p.booktype. It still
                            // reads the flag from g, the row for a's exchange and book, and not
                            // from i, the row joined for p.
                            lcSqlstrg += "	( case when ";
                            lcSqlstrg += "g.exchange_operation = '1' then decode(";
                            lcSqlstrg += "p.booktype,'2','002',p.booktype) else p.booktype";
                            lcSqlstrg += " end ) ";
                            lcSqlstrg += "square_ssboocode,";
                            // ratetype defaults to 1 in the same way factor does. Both come from
                            // c, the sec_trd_info row joined to the opening trade a.
                            lcSqlstrg += "	nvl(c.ratetype,1) ratetype,";
                            // parent_order_no is the last column of this select and of the
                            // sec_trd_info and opp_trd_info blocks that follow, but not of the
                            // later z selects.
                            lcSqlstrg += "	a.parent_order_no ";
                            // Six sources are listed: a and p are two rows of cm_trd_rec, c and e
                            // are sec_trd_info rows joined to a and p, and g and i are
                            // genexchbook_mt rows for a's and p's exchange and book.
                            lcSqlstrg += "	from cm_trd_rec a, cm_trd_rec p, sec_trd_info c, sec_trd_info e, genexchbook_mt g, genexchbook_mt i ";
                            // The same status literal is demanded of p a few lines down and,
                            // through nvl, of e as well.
                            lcSqlstrg += "	where a.trd_status = '86050' ";
                            // Only a carries the firm literal. p gets the firm through a.firm_id =
                            // p.firm_id on the next condition line.
                            lcSqlstrg += "	and a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                            // Both entries in this IN list are the same exchange code, so it acts
                            // as a single equality.
                            lcSqlstrg += "	and a.exchange in ('" + EscapeSqlValue(tcExchangecode) + "','" + EscapeSqlValue(tcExchangecode) + "') ";
                            // These two equalities give p the same firm and exchange as a, so no
                            // literal filter on p is needed for either column.
                            lcSqlstrg += "	and a.firm_id = p.firm_id and a.exchange = p.exchange ";
                            // The product code is an int inserted as a quoted string, for example
                            // 3 becomes '3'. This relies on Oracle converting the types implicitly
                            // when it compares against product_cd.
                            lcSqlstrg += "	and a.product_cd = '" + tnProductcode + "'  ";
                            // Both legs must be in the same scrip and series, so a trade can only
                            // be squared off by a trade in the same instrument.
                            lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                            // (+) marks c as the optional side. A trade with no sec_trd_info row
                            // still appears, with c's columns null, and that is why factor and
                            // ratetype are wrapped in nvl.
                            lcSqlstrg += "	and a.branch_code = c.branch_cd(+) and a.trade_no = c.trade_no(+) ";
                            // e is joined to the closing leg p in the same optional way, keyed by
                            // p's branch and trade number.
                            lcSqlstrg += "	and p.branch_code = e.branch_cd(+) and p.trade_no = e.trade_no(+) ";
                            // g and i are optional too. When no genexchbook_mt row exists for the
                            // exchange and book, exchange_operation is null and the CASE returns
                            // the raw book type.
                            lcSqlstrg += "	and a.exchange = g.exchange_code (+) ";
                            lcSqlstrg += "	and a.booktype = g.book_code (+) ";
                            lcSqlstrg += "	and p.exchange = i.exchange_code (+) ";
                            lcSqlstrg += "	and p.booktype = i.book_code (+) ";
                            // The two legs must be on opposite sides: a sell on a is matched with
                            // a buy on p, and anything else on a is matched with a sell on p.
                            lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                            // The branch clause is inserted right after the join on the square-off
                            // trade number. It starts with " and", so it joins the WHERE chain
                            // here.
                            lcSqlstrg += "	and a.trade_no = p.square_trd_no " + lcBranchclause;
                            // Both legs are pinned to the transaction date and to each other's
                            // date, so only pairs opened and closed on that one day remain.
                            lcSqlstrg += "	and a.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') and a.sauda_date = p.sauda_date ";
                            // This condition on p repeats what the two date equalities on the line
                            // above already imply.
                            lcSqlstrg += "	and p.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                            lcSqlstrg += "	and p.trd_status = '86050' ";
                            // A pair must also share its settlement type, so a trade can only be
                            // squared off within its own settlement.
                            lcSqlstrg += "	and a.sett_type = p.sett_type ";
                            // The book type must not be '002' on a sell, and not '7' on any other
                            // side. decode gives '002' for 'S' and '7' otherwise, so a sell in
                            // book '7' or a buy in book '002' still passes.
                            lcSqlstrg += "	and a.booktype <> decode(a.buy_sell,'S','002','7') ";
                            lcSqlstrg += "	and p.booktype <> decode(p.buy_sell,'S','002','7') ";
                            if (tnPartialsquareoff == 1)
                            {
                                // Partial square-off also demands the same price on both legs and
                                // excludes book '2' on the closing leg. Only pairs that closed at
                                // the entry price are kept.
                                lcSqlstrg += "	and p.booktype <> '2' and p.dvp_type = '2' ";
                                // With equal rates on both legs, the pairmargin column computed
                                // above is always 0 in partial square-off mode.
                                lcSqlstrg += "	and a.marketrate = p.marketrate ";
                            }
                            else
                            {
                                // Outside partial mode any closing price is accepted, so
                                // pairmargin can be non-zero. For example, a buy at 100 closed by
                                // a sell at 104 gives 4.
                                lcSqlstrg += "	and p.dvp_type = '2' ";
                            }

                            // The (+) sits on the c and e side of these extra keys. They narrow
                            // which optional row matches without turning the outer joins into
                            // inner joins.
                            lcSqlstrg += "	and c.exchange(+) = a.exchange and c.order_no(+) = a.order_no ";
                            lcSqlstrg += "	and e.exchange(+) = p.exchange and e.order_no(+) = p.order_no ";
                            // If e has no matching row, the status of p itself must equal '86050'.
                            // That duplicates the p check above and keeps the outer join from
                            // dropping rows.
                            lcSqlstrg += "	and nvl(e.trd_status,p.trd_status) = '86050' ";
                            if (tnPartialsquareoff == 1)
                            {
                                // In partial mode, c is matched on the seller's product code: p's
                                // product code when p sells, and a's product code otherwise.
                                lcSqlstrg += "	and c.product_cd(+) = decode(p.buy_sell,'S',p.product_cd,a.product_cd) ";
                                // e, the optional row for the closing leg, is matched on p's own
                                // product code in both modes.
                                lcSqlstrg += "	and e.product_cd(+) = p.product_cd ";
                            }
                            else
                            {
                                // Outside partial mode, c follows a's product code and e follows
                                // p's, one leg each.
                                lcSqlstrg += "	and c.product_cd(+) = a.product_cd and e.product_cd(+) = p.product_cd ";
                            }

                            // Both legs must carry cm_trd_status '5'. A pair where either leg has
                            // another status is dropped.
                            lcSqlstrg += "	and a.cm_trd_status = '5' and p.cm_trd_status = '5' ";
                        }
                        else
                        {
                            // This variant widens the window. The opening leg a may date from
                            // tdPreviousdate onward, and the opposite leg whose side, trade and
                            // rate are reported is e in sec_trd_info rather than p.
                            lcSqlstrg += "	    select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                            lcSqlstrg += "	    a.branch_code,a.sett_type,a.trd_exe_time,a.sauda_date,a.booktype,a.scriptroll,";
                            // In the else branch the buy/sell side, trade number and rate come
                            // from e, the opposite leg in sec_trd_info. The opening trade a
                            // supplies the account and order fields.
                            lcSqlstrg += "	    e.buy_sell,a.scripcd, a.series,a.userid,e.trade_no,a.order_no,a.order_date,a.story,";
                            // pairmargin is the constant 0 in this variant rather than a
                            // difference of the two rates.
                            lcSqlstrg += "	    e.marketrate,0 pairmargin,";
                            // The square_ date and trade number come from e, the sec_trd_info leg,
                            // not from p.
                            lcSqlstrg += "	    e.sauda_date square_sauda_date,e.trade_no square_trade_no,";
                            // This CASE reads exchange_operation from i, the genexchbook_mt row
                            // joined for p, where the same-day variant read it from g.
                            lcSqlstrg += "	    ( case when ";
                            lcSqlstrg += "i.exchange_operation = '1' then decode(";
                            lcSqlstrg += "e.booktype,'2','002',e.booktype) else e.booktype";
                            lcSqlstrg += " end ) ";
                            lcSqlstrg += "square_ssboocode,";
                            // factor and ratetype are the constants 1 here, not values taken from
                            // c as in the same-day variant.
                            lcSqlstrg += "	    1 factor,1 ratetype,";
                            lcSqlstrg += "	( case when ";
                            lcSqlstrg += "i.exchange_operation = '1' then decode(";
                            lcSqlstrg += "a.booktype,'2','002',a.booktype) else a.booktype";
                            lcSqlstrg += " end ) ";
                            lcSqlstrg += "ssboocode,";
                            // square_order_no and square_marketrate also come from e, matching the
                            // other square_ columns of this variant.
                            lcSqlstrg += "	    e.order_no square_order_no,e.marketrate square_marketrate,";
                            lcSqlstrg += "	a.parent_order_no ";
                            // The FROM list is the same six sources as the same-day variant, but e
                            // is constrained much further down.
                            lcSqlstrg += "	from cm_trd_rec a, cm_trd_rec p, sec_trd_info c, sec_trd_info e, genexchbook_mt g, genexchbook_mt i ";
                            lcSqlstrg += "	where a.trd_status = '86050' ";
                            // Firm, exchange and product literals are applied to a exactly as in
                            // the same-day variant.
                            lcSqlstrg += "	and a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                            lcSqlstrg += "	and a.exchange in ('" + EscapeSqlValue(tcExchangecode) + "','" + EscapeSqlValue(tcExchangecode) + "') ";
                            lcSqlstrg += "	and a.firm_id = p.firm_id and a.exchange = p.exchange ";
                            lcSqlstrg += "	and a.product_cd = '" + tnProductcode + "'  ";
                            lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                            lcSqlstrg += "	and p.branch_code = e.branch_cd(+) and p.trade_no = e.trade_no(+) ";
                            lcSqlstrg += "	and a.branch_code = c.branch_cd(+) and a.trade_no = c.trade_no(+) ";
                            lcSqlstrg += "	and a.exchange = g.exchange_code (+) ";
                            lcSqlstrg += "	and a.booktype = g.book_code (+) ";
                            lcSqlstrg += "	and p.exchange = i.exchange_code (+) ";
                            lcSqlstrg += "	and p.booktype = i.book_code (+) ";
                            lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                            // The branch clause follows the square-off join here too. Its bare
                            // branch_code is not rewritten in this block.
                            lcSqlstrg += "	and a.trade_no = p.square_trd_no " + lcBranchclause;
                            // The first leg may fall anywhere from the previous date to the
                            // transaction date, both ends included.
                            lcSqlstrg += "	and a.sauda_date between to_date('" + tdPreviousdate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                            lcSqlstrg += "	and to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                            // p's status is checked here, while p's date is left unbounded in this
                            // variant; only a has a date window.
                            lcSqlstrg += "	and p.trd_status = '86050' ";
                            // The settlement ties between a and p are kept from the same-day
                            // variant.
                            lcSqlstrg += "	and a.sett_type = p.sett_type ";
                            lcSqlstrg += "	and a.booktype <> decode(a.buy_sell,'S','002','7') ";
                            lcSqlstrg += "	and p.booktype <> decode(p.buy_sell,'S','002','7') ";
                            // The dvp_type check sits on e, the sec_trd_info leg, where the
                            // same-day variant tested p.dvp_type.
                            lcSqlstrg += "	and e.dvp_type = '2' ";
                            // A trade is dropped if it was already squared off by any trade dated
                            // the day before the previous date or earlier. Those pairs count as
                            // closed before the window opens.
                            lcSqlstrg += "	and not exists ( ";
                            // The cutoff is the previous date minus one day. For example, with a
                            // previous date of the 10th, only squaring trades dated the 9th or
                            // earlier are excluded.
                            lcSqlstrg += "	select 1 from cm_trd_rec x where x.sauda_date <= to_date('" + tdPreviousdate.AddDays(-1).ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                            // The subquery looks for a trade x in the same firm, exchange, scrip
                            // and series as a, in the same branch and account.
                            lcSqlstrg += "	and x.firm_id = a.firm_id and x.exchange = a.exchange ";
                            lcSqlstrg += "	and x.scripcd = a.scripcd and x.series = a.series ";
                            lcSqlstrg += "	and x.branch_code = a.branch_code and x.trd_acct_no = a.trd_acct_no ";
                            // x.square_trd_no = a.trade_no makes x a trade that closed a, which is
                            // what excludes a.
                            lcSqlstrg += "	and x.square_trd_no = a.trade_no ";
                            lcSqlstrg += "	and x.trd_status = '86050' ";
                            // x must pass the same side-dependent book rule as a and p, so a
                            // closing trade in an excluded book does not hide a.
                            lcSqlstrg += "	and x.booktype <> decode(x.buy_sell,'S','002','7') ";
                            lcSqlstrg += "	and x.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                            // x must also share a's story, so a closing trade under a different
                            // story does not remove a.
                            lcSqlstrg += "	and x.story = a.story ";
                            lcSqlstrg += "	) ";
                            // From here e is tied to a by plain conditions without (+). A row of a
                            // with no matching e is therefore dropped, despite the (+) on e's join
                            // keys above.
                            lcSqlstrg += "	and e.firm_id = a.firm_id ";
                            lcSqlstrg += "	and e.exchange = a.exchange ";
                            lcSqlstrg += "	and e.scripcd = a.scripcd and e.series = a.series ";
                            lcSqlstrg += "	and e.trd_status = a.trd_status ";
                            lcSqlstrg += "	and e.story = a.story ";
                            lcSqlstrg += "	and e.sett_type = a.sett_type ";
                            // e must be on the opposite side of a: 'B' on a requires 'S' on e, and
                            // any other value on a requires 'B'. For example, a sell on a pairs
                            // with a buy on e.
                            lcSqlstrg += "	and e.buy_sell = decode(a.buy_sell,'B','S','B') ";
                            lcSqlstrg += "	and e.trd_status = '86050' ";
                            // Book '002' is excluded outright on both a and e in this variant,
                            // whatever their side.
                            lcSqlstrg += "	and e.booktype <> '002' ";
                            lcSqlstrg += "	and a.booktype <> '002' ";
                            // These tie g to e and i to a, the reverse of the pairing a few lines
                            // up where g went with a and i with p.
                            lcSqlstrg += "	and e.exchange = g.exchange_code (+) ";
                            lcSqlstrg += "	and e.booktype = g.book_code (+) ";
                            lcSqlstrg += "	and a.exchange = i.exchange_code (+) ";
                            lcSqlstrg += "	and a.booktype = i.book_code (+) ";
                            // e must be in the same branch and trading account as a, so pairs
                            // never cross accounts.
                            lcSqlstrg += "	and e.branch_code = a.branch_code ";
                            lcSqlstrg += "	and e.trd_acct_no = a.trd_acct_no ";
                            // The opposite leg must be dated on or after the opening trade and
                            // must be a different trade. This stops a trade from pairing with
                            // itself.
                            lcSqlstrg += "	and e.sauda_date >= a.sauda_date ";
                            lcSqlstrg += "	and e.trade_no <> a.trade_no ";
                            // The product code of e must equal a's, and a's is already fixed to
                            // tnProductcode.
                            lcSqlstrg += "	and e.product_cd = a.product_cd ";
                            lcSqlstrg += "	and e.cm_trd_status = '5' ";
                            lcSqlstrg += "	and a.cm_trd_status = '5' ";
                            // Client, group client and sub account must all agree between e and a.
                            lcSqlstrg += "	and e.client_code = a.client_code ";
                            lcSqlstrg += "	and e.group_client_code = a.group_client_code ";
                            lcSqlstrg += "	and e.sub_trd_acct_code = a.sub_trd_acct_code ";
                            // A zero or negative rate on either leg drops the pair.
                            lcSqlstrg += "	and e.marketrate > 0 ";
                            lcSqlstrg += "	and a.marketrate > 0 ";
                            // Both legs must still be unmatched, since square_trd_no must be null
                            // on each. That excludes trades already paired elsewhere.
                            lcSqlstrg += "	and e.square_trd_no is null ";
                            lcSqlstrg += "	and a.square_trd_no is null ";
                            // Both legs need an order number, so rows recorded without one are
                            // left out.
                            lcSqlstrg += "	and e.order_no is not null ";
                            lcSqlstrg += "	and a.order_no is not null ";
                            lcSqlstrg += "	and e.trd_status = a.trd_status ";
                        }

                        // The following block adds the square-off legs recorded in sec_trd_info
                        // with su_ri_flag 'S'. They are re-keyed onto the cm_trd_rec trade they
                        // close.
                        lcSqlstrg += "	union all ";
                        lcSqlstrg += "	select d.trd_acct_no,d.group_client_code,d.sub_trd_acct_code,d.client_code,";
                        // d.square_trd_no, which is p.trade_no from inside d, is returned as
                        // trade_no, and d.bol as booktype. These rows therefore carry the identity
                        // of the cm_trd_rec trade they are tied to.
                        lcSqlstrg += "	d.branch_cd branch_code,d.sett_type,d.trd_exe_time,d.sauda_date,d.bol booktype,d.scriptroll,d.scripcd,d.series,d.userid,d.square_trd_no trade_no,d.order_no,d.order_date,d.story,";
                        lcSqlstrg += "	d.buy_sell,d.exchange,d.product_cd,d.qty,";
                        // a.square_trd_no is read from a, the cm_trd_rec row whose trade_no equals
                        // d.square_trd_no.
                        lcSqlstrg += "	d.marketrate,a.square_trd_no,";
                        lcSqlstrg += "	p.buy_sell square_buy_sell,";
                        // pairmargin uses the same side rule as the same-day variant. Here a and p
                        // are both matched to d.square_trd_no below, so they share one trade
                        // number.
                        lcSqlstrg += "	decode(p.buy_sell,'B',p.marketrate-a.marketrate,a.marketrate-p.marketrate) pairmargin,";
                        lcSqlstrg += "	p.sauda_date square_sauda_date,p.trade_no square_trade_no,";
                        lcSqlstrg += "	p.order_no square_order_no,p.marketrate square_marketrate,";
                        // This block reports factor 1 and ratetype 1 for every row.
                        lcSqlstrg += "	1 factor,";
                        lcSqlstrg += "	1 ratetype,";
                        // Both book columns are the fixed '002', whatever the underlying book
                        // types are.
                        lcSqlstrg += "	'002' ssboocode,";
                        lcSqlstrg += "	'002' square_ssboocode,";
                        lcSqlstrg += "	a.parent_order_no ";
                        lcSqlstrg += "	from ";
                        // g is outer joined on p's exchange and book, but none of g's columns are
                        // selected in this block.
                        lcSqlstrg += "	cm_trd_rec a, cm_trd_rec p, genexchbook_mt g,";
                        // d pairs each sec_trd_info row c with the cm_trd_rec trade p it records.
                        // It renames c.scr_cd to scripcd and exposes p.trade_no as square_trd_no.
                        lcSqlstrg += "	     (select c.trd_acct_no,c.group_client_code,c.sub_trd_acct_code,c.client_code,c.branch_cd,c.sett_type,c.trd_exe_time,c.sauda_date,";
                        // bol becomes 'B' when the cm_trd_rec leg sells; otherwise it keeps the
                        // sec_trd_info side. The outer query then requires a.booktype = bol.
                        lcSqlstrg += "	       c.scriptroll,c.scr_cd scripcd,c.series,c.userid,p.trade_no square_trd_no,c.order_no,c.order_date,c.story,c.buy_sell,c.exchange,c.product_cd,c.qty,c.marketrate,decode(p.buy_sell,'S','B',c.buy_sell) bol ";
                        lcSqlstrg += "	from ";
                        lcSqlstrg += "	sec_trd_info c, cm_trd_rec p ";
                        // c and p must share exchange, settlement type and branch, with c's branch
                        // column named branch_cd.
                        lcSqlstrg += "	where p.exchange = c.exchange and p.sett_type = c.sett_type and p.branch_code = c.branch_cd ";
                        lcSqlstrg += "	and c.su_ri_flag = 'S' ";
                        lcSqlstrg += "	and p.sauda_date = c.sauda_date ";
                        // c.settbook_type, not c.booktype, must equal p's book type.
                        lcSqlstrg += "	and p.booktype = c.settbook_type ";
                        lcSqlstrg += "	and p.scripcd = c.scr_cd and p.series = c.series and p.trade_no = c.trade_no ";
                        // When c has no upload status, the placeholder '99999' is used, which no
                        // '86050' trade matches. Rows without an upload status therefore drop out.
                        lcSqlstrg += "	and p.trd_status = nvl(c.trd_upld_status,'99999') ";
                        // c.product_cd must equal p.product_cd only when p sells. For any other
                        // side, decode returns c.product_cd itself, so the test holds for any
                        // non-null value and fails only when c.product_cd is null.
                        lcSqlstrg += "	and c.order_no = p.order_no and c.parent_order_no = p.parent_order_no and c.product_cd = decode(p.buy_sell,'S',p.product_cd,c.product_cd) ";
                        // c must carry the status literal itself, and p's status must match c's
                        // upload status through the nvl two lines up.
                        lcSqlstrg += "	and c.trd_status = '86050' ";
                        lcSqlstrg += "	and p.cm_trd_status = '5' ";
                        // When p sells, c must be in book '002'; when p buys, any book of c
                        // passes.
                        lcSqlstrg += "	and (c.booktype = decode(p.buy_sell,'S','002',c.booktype)) ";
                        lcSqlstrg += "	and c.branch_cd = p.branch_code ";
                        lcSqlstrg += "	and c.firm_id = p.firm_id ";
                        // c.trd_date, a column separate from c.sauda_date, must also equal p's
                        // date.
                        lcSqlstrg += "	and c.trd_date = p.sauda_date ) d ";
                        // The outer query finds a, the cm_trd_rec trade whose number is
                        // d.square_trd_no, on the same exchange, settlement, branch and date as d.
                        lcSqlstrg += "	where a.exchange = d.exchange and a.sett_type = d.sett_type and a.branch_code = d.branch_cd ";
                        lcSqlstrg += "	and a.sauda_date = d.sauda_date and a.trade_no = d.square_trd_no ";
                        lcSqlstrg += "	and a.scripcd = d.scripcd and a.series = d.series ";
                        lcSqlstrg += "	and a.cm_trd_status = '5' ";
                        lcSqlstrg += "	and a.trd_status = '86050' ";
                        // a's book must equal bol. For example, when p sells, bol is 'B' and a
                        // must be in book 'B'; when p buys, a must be in c's side value.
                        lcSqlstrg += "	and a.booktype = d.bol ";
                        lcSqlstrg += "	and a.trd_status = p.trd_status ";
                        lcSqlstrg += "	and p.trd_status = '86050' ";
                        // p is matched to d.square_trd_no as well, so both a and p are the trade
                        // that d points at.
                        lcSqlstrg += "	and p.trade_no = d.square_trd_no ";
                        // When bol is 'S', the product codes are not compared; otherwise a must
                        // carry c's product code.
                        lcSqlstrg += "	and a.product_cd = decode(d.bol,'S',a.product_cd,d.product_cd) and p.booktype = g.book_code (+) and p.exchange = g.exchange_code (+) ";
                        // These repeat, directly between a and p, the exchange, branch, firm,
                        // settlement and date ties that the joins through d already imply.
                        lcSqlstrg += "	and a.exchange = p.exchange ";
                        lcSqlstrg += "	and a.branch_code = p.branch_code ";
                        lcSqlstrg += "	and a.firm_id = p.firm_id and a.sett_type = p.sett_type and a.sauda_date = p.sauda_date ";
                        lcSqlstrg += "	union all ";
                        // Rows from opp_trd_info have no account fields, so scroll_no fills all
                        // four client columns.
                        lcSqlstrg += "	select h.scroll_no trd_acct_no,h.scroll_no group_client_code,";
                        lcSqlstrg += "	h.scroll_no sub_trd_acct_code,h.scroll_no client_code,";
                        // opp_trd_info names differ, so each column is aliased to the union's
                        // names: settlement_type to sett_type, exe_time to trd_exe_time and
                        // book_type to booktype.
                        lcSqlstrg += "	h.branch_code,h.settlement_type sett_type,h.exe_time trd_exe_time,h.sauda_date,h.book_type booktype,";
                        // A missing scrip_roll becomes 'N', and security_code is aliased to
                        // scripcd.
                        lcSqlstrg += "	nvl(h.scrip_roll,'N') scriptroll,h.security_code scripcd,h.series,h.user_id userid,h.trade_no,";
                        // substr with -1 keeps only the last character of the product code. For
                        // example, 'MT3' becomes '3'.
                        lcSqlstrg += "	h.order_no,h.order_date,h.story,h.buy_sell,h.exchange,substr(h.product_code,-1) product_cd,h.qty,";
                        // square_trd_no is set to the row's own trade_no, so each of these rows
                        // points at itself.
                        lcSqlstrg += "	h.market_rate marketrate,h.trade_no square_trd_no,";
                        // The square_ fields come from d. pairmargin is 0, factor and ratetype are
                        // 1, and both book columns are '002'.
                        lcSqlstrg += "	d.buy_sell square_buy_sell,0 pairmargin,d.sauda_date square_sauda_date,d.square_trd_no square_trade_no,d.order_no square_order_no,d.marketrate square_marketrate,1 factor,1 ratetype,'002' ssboocode,'002' square_ssboocode,h.parent_order_no from opp_trd_info h, (select c.trd_acct_no,c.group_client_code,c.sub_trd_acct_code,c.client_code,c.branch_cd,c.sett_type,c.trd_exe_time,c.sauda_date,";
                        // This d has the same columns as the earlier one, but it joins only on
                        // exchange, branch, date, trade number, scrip and series, plus the status
                        // literal on both sides.
                        lcSqlstrg += "	       c.scriptroll,c.scr_cd scripcd,c.series,c.userid,p.trade_no square_trd_no,c.order_no,c.order_date,c.story,c.buy_sell,c.exchange,c.product_cd,c.qty,c.marketrate,decode(p.buy_sell,'S','B',c.buy_sell) bol ";
                        lcSqlstrg += "	from sec_trd_info c, cm_trd_rec p ";
                        lcSqlstrg += "	where p.exchange = c.exchange and p.branch_code = c.branch_cd ";
                        lcSqlstrg += "	and p.sauda_date = c.sauda_date and p.trade_no = c.trade_no ";
                        lcSqlstrg += "	and p.scripcd = c.scr_cd and p.series = c.series ";
                        lcSqlstrg += "	and c.trd_status = '86050' and p.trd_status = '86050' ) d ";
                        lcSqlstrg += "	where h.exchange = d.exchange ";
                        lcSqlstrg += "	and h.branch_code = d.branch_cd ";
                        lcSqlstrg += "	and h.sauda_date = d.sauda_date ";
                        // h.trade_no must equal p's trade number, which d carries as
                        // square_trd_no, and the scrip must match.
                        lcSqlstrg += "	and h.trade_no = d.square_trd_no and h.security_code = d.scripcd ";
                        // A null trade status counts as '86050', so rows with no status are kept.
                        lcSqlstrg += "	and nvl(h.trade_status,'86050') = '86050' ";
                        lcSqlstrg += "	and h.su_ri_flag = 'S' ";
                        lcSqlstrg += "	and h.series = d.series ";
                        // The book type of h must equal bol, so h follows the same side-dependent
                        // book rule as a did in the previous block.
                        lcSqlstrg += "	and h.book_type = d.bol ";
                        lcSqlstrg += "	and h.settlement_type = d.sett_type ";
                        // Only rows with open_flag '1' are taken from opp_trd_info in this branch.
                        lcSqlstrg += "	and h.open_flag = '1' ";
                        lcSqlstrg += "	union all ";
                    }
                    else
                    {
                        // A missing scroll number is replaced by the fixed literal 'N7330A' in all
                        // four client columns.
                        lcSqlstrg += "	select nvl(h.scroll_no,'N7330A') trd_acct_no,nvl(h.scroll_no,'N7330A') group_client_code,";
                        lcSqlstrg += "	nvl(h.scroll_no,'N7330A') sub_trd_acct_code,nvl(h.scroll_no,'N7330A') client_code,";
                        // In stored mode the client columns come from scroll_no as above, and the
                        // remaining names are aliased the same way as in the other opp_trd_info
                        // block.
                        lcSqlstrg += "	h.branch_code,h.settlement_type sett_type,h.exe_time trd_exe_time,h.sauda_date,h.book_type booktype,";
                        lcSqlstrg += "	nvl(h.scrip_roll,'N') scriptroll,h.security_code scripcd,h.series,h.user_id userid,h.trade_no,";
                        lcSqlstrg += "	h.order_no,h.order_date,h.story,h.buy_sell,h.exchange,substr(h.product_code,-1) product_cd,h.qty,";
                        // Each stored row is its own square-off. square_trd_no, square_trade_no,
                        // square_order_no and square_marketrate copy h's own trade, order and
                        // rate, and pairmargin is 0.
                        lcSqlstrg += "	h.market_rate marketrate,h.trade_no square_trd_no,h.buy_sell square_buy_sell,0 pairmargin,";
                        lcSqlstrg += "	h.sauda_date square_sauda_date,h.trade_no square_trade_no,h.order_no square_order_no,h.market_rate square_marketrate,";
                        // open_flag '1' gives factor 1; any other flag allowed here ('2') gives
                        // -1. The sign of net_qty is flipped for those rows.
                        lcSqlstrg += "	(case when h.open_flag = '1' then 1 else -1 end) factor,1 ratetype,h.book_type ssboocode,h.book_type square_ssboocode,";
                        // Stored rows keep h.book_type in both book columns rather than the fixed
                        // '002' of the non-stored blocks.
                        lcSqlstrg += "	h.parent_order_no from opp_trd_info h ";
                        // Firm and exchange literals apply to h directly, since no cm_trd_rec row
                        // is involved in this branch.
                        lcSqlstrg += "	where h.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                        // The branch clause names a bare branch_code, so it is rewritten to
                        // h.branch_code for the opp_trd_info alias. A clause built with the
                        // access_control EXISTS form contains no " branch_code" outside its own c.
                        // aliases and a.branch_code, so that form is not rewritten.
                        lcSqlstrg += "	and h.exchange = '" + EscapeSqlValue(tcExchangecode) + "' " + lcBranchclause.Replace(" branch_code", " h.branch_code");
                        // The stored opening position is read for the previous date only, not for
                        // the transaction date.
                        lcSqlstrg += "	and h.sauda_date = to_date('" + tdPreviousdate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                        // Only open_flag '1' or '2' rows are read. With the factor rule above, '1'
                        // rows count +1 and '2' rows count -1, so a '2' row of 10 shares reduces
                        // the position by 10.
                        lcSqlstrg += "	and nvl(h.trade_status,'86050') = '86050' and h.open_flag in ('1','2') ";
                        lcSqlstrg += "	union all ";
                    }

                    // The z wrapper selects named columns out of a derived table of pairs, so the
                    // inner sq_trade_no is not passed out.
                    lcSqlstrg += "	select z.trd_acct_no,z.group_client_code,z.sub_trd_acct_code,z.client_code,";
                    lcSqlstrg += "	z.branch_code,z.sett_type,z.trd_exe_time,z.sauda_date,z.booktype,z.scriptroll,";
                    lcSqlstrg += "	z.scripcd,z.series,z.userid,z.trade_no,z.order_no,z.order_date,z.story,";
                    lcSqlstrg += "	z.buy_sell,z.exchange,z.product_cd,";
                    lcSqlstrg += "	z.qty,z.marketrate,z.square_trd_no,";
                    lcSqlstrg += "	z.square_buy_sell,z.pairmargin,z.square_sauda_date,z.square_trade_no,";
                    lcSqlstrg += "	z.square_order_no,z.square_marketrate,z.factor,z.ratetype,";
                    lcSqlstrg += "	z.ssboocode,z.square_ssboocode ";
                    lcSqlstrg += "	from ( ";
                    // a.* brings every cm_trd_rec column of the opening leg into z, and p.trade_no
                    // is added as sq_trade_no.
                    lcSqlstrg += "	select a.*,p.trade_no sq_trade_no from cm_trd_rec a, cm_trd_rec p ";
                    lcSqlstrg += "	where a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    // The closing leg p must be on tcSqExchangecode, with either the
                    // tcSqBooktypecode and tnSqSettlement pair or the tcT1SqBooktypecode and
                    // tnT1SqSettlement pair.
                    lcSqlstrg += "	and (( p.exchange = '" + EscapeSqlValue(tcSqExchangecode) + "' ";
                    lcSqlstrg += "	and p.booktype = '" + EscapeSqlValue(tcSqBooktypecode) + "' ";
                    // The settlement number is inserted as a quoted literal, for example 2 becomes
                    // '2'.
                    lcSqlstrg += "	and p.sett_type = '" + tnSqSettlement + "' ) ";
                    // The brackets keep this OR to the two square-off books; every other
                    // condition applies to both.
                    lcSqlstrg += "	or ( p.exchange = '" + EscapeSqlValue(tcSqExchangecode) + "' ";
                    lcSqlstrg += "	and p.booktype = '" + EscapeSqlValue(tcT1SqBooktypecode) + "' ";
                    lcSqlstrg += "	and p.sett_type = '" + tnT1SqSettlement + "' )) ";
                    // The opening leg a uses tcExchangecode, which can differ from the closing
                    // leg's tcSqExchangecode.
                    lcSqlstrg += "	and a.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                    // p must name a in its square_trd_no, the same link used by every pairing
                    // block.
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    // The branch clause follows a's status check, and its bare branch_code is not
                    // rewritten here.
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    // The product literal is split across two appends, the opening quote and
                    // number here and the closing quote on the next line. The result is the same
                    // as the one-line form, for example '3'.
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode;
                    lcSqlstrg += "' ";
                    lcSqlstrg += "	and p.trd_status = '86050' ";
                    lcSqlstrg += "	and a.firm_id = p.firm_id ";
                    // Both legs must share branch, trading account and story.
                    lcSqlstrg += "	and a.branch_code = p.branch_code ";
                    lcSqlstrg += "	and a.trd_acct_no = p.trd_acct_no ";
                    lcSqlstrg += "	and a.story = p.story ";
                    lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                    // Both legs pass the same side-dependent book exclusion used throughout.
                    lcSqlstrg += "	and a.booktype <> decode(a.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and p.booktype <> decode(p.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and a.cm_trd_status = '5' ";
                    lcSqlstrg += "	and p.cm_trd_status = '5' ";
                    // Only pairs closed at the same rate, with the same settlement type, are taken
                    // in this block.
                    lcSqlstrg += "	and a.marketrate = p.marketrate ";
                    lcSqlstrg += "	and a.sett_type = p.sett_type ";
                    lcSqlstrg += "	union all ";
                    // This block picks carried positions: opening trades in tcBooktypecode and
                    // tnSettlement closed by a trade in tcT1Booktypecode and tnT1Settlement on the
                    // transaction date.
                    lcSqlstrg += "	select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                    lcSqlstrg += "	a.branch_code,a.sett_type,a.trd_exe_time,a.sauda_date,a.booktype,a.scriptroll,";
                    // The transaction date is placed as an extra column named trd_date, right
                    // after scriptroll. That shifts every later column one position against the
                    // other selects in the union.
                    lcSqlstrg += "	to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') trd_date,";
                    lcSqlstrg += "	scripcd,series,userid,";
                    lcSqlstrg += "	trade_no,order_no,order_date,";
                    lcSqlstrg += "	story,";
                    lcSqlstrg += "	buy_sell,exchange,product_cd,qty,";
                    lcSqlstrg += "	marketrate,square_trd_no,";
                    lcSqlstrg += "	p.buy_sell square_buy_sell,";
                    // For example, a sell on a at 100 closed by a buy on p at 97 gives 97 - 100 =
                    // -3.
                    lcSqlstrg += "	decode(p.buy_sell,'B',p.marketrate-a.marketrate,a.marketrate-p.marketrate) pairmargin,";
                    lcSqlstrg += "	p.sauda_date square_sauda_date,p.trade_no square_trade_no,p.order_no square_order_no,p.marketrate square_marketrate,";
                    // factor and ratetype are constants here, and the book columns come straight
                    // from a and p without the '002' mapping.
                    lcSqlstrg += "	1 factor,1 ratetype,a.booktype ssboocode,p.booktype square_ssboocode from cm_trd_rec a, cm_trd_rec p ";
                    lcSqlstrg += "	where a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and a.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    // a's book and settlement come from tcBooktypecode and tnSettlement, and the
                    // settlement number is written as a quoted literal.
                    lcSqlstrg += "	and a.booktype = '" + EscapeSqlValue(tcBooktypecode) + "' ";
                    lcSqlstrg += "	and a.sett_type = '" + tnSettlement + "'  ";
                    lcSqlstrg += "	and ( p.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    // The closing leg uses the T1 book and settlement parameters, not the
                    // square-off ones of the previous block.
                    lcSqlstrg += "	and p.booktype = '" + EscapeSqlValue(tcT1Booktypecode) + "' ";
                    lcSqlstrg += "	and p.sett_type = '" + tnT1Settlement + "'  ";
                    // p is given the firm literal directly as well as through a.firm_id =
                    // p.firm_id further down.
                    lcSqlstrg += "	and p.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and p.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                    // The square-off leg must be dated on the transaction date and on a different
                    // day from the opening leg. This separates carried positions from same-day
                    // pairs.
                    lcSqlstrg += "	and p.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') and p.sauda_date <> a.sauda_date ";
                    // Story, square-off link and opposite sides are required as in the earlier
                    // pairing blocks.
                    lcSqlstrg += "	and a.story = p.story ";
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                    lcSqlstrg += "	and p.trd_status = '86050' ";
                    // The branch clause again follows a's status, unrewritten.
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode;
                    lcSqlstrg += "' ";
                    // Only p's cm_trd_status is checked in this block; a has no such condition
                    // here.
                    lcSqlstrg += "	and p.cm_trd_status = '5' ";
                    lcSqlstrg += "	and a.firm_id = p.firm_id ";
                    // Branch and trading account must match between the legs.
                    lcSqlstrg += "	and a.branch_code = p.branch_code ";
                    lcSqlstrg += "	and a.trd_acct_no = p.trd_acct_no ";
                    lcSqlstrg += "	z.buy_sell,z.exchange,z.product_cd,";
                    lcSqlstrg += "	to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') trd_date,";
                    lcSqlstrg += "	scripcd,series,userid,";
                    lcSqlstrg += "	trade_no,order_no,order_date,";
                    lcSqlstrg += "	story,";
                    lcSqlstrg += "	z.qty,z.marketrate,z.square_trd_no,";
                    lcSqlstrg += "	z.square_buy_sell,z.pairmargin,z.square_sauda_date,z.square_trade_no,";
                    lcSqlstrg += "	z.square_order_no,z.square_marketrate,z.factor,z.ratetype,";
                    lcSqlstrg += "	z.ssboocode,z.square_ssboocode ";
                    lcSqlstrg += "	) z ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select z.trd_acct_no,z.group_client_code,z.sub_trd_acct_code,z.client_code,z.branch_code,z.sett_type,z.trd_exe_time,z.sauda_date,z.booktype,z.scriptroll,";
                    lcSqlstrg += "	z.scripcd,z.series,z.userid,z.trade_no,z.order_no,z.order_date,z.story from ( ";
                    lcSqlstrg += "	select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                    lcSqlstrg += "	a.branch_code,a.sett_type,a.trd_exe_time,a.sauda_date,a.booktype,a.scriptroll,";
                    lcSqlstrg += "	buy_sell,exchange,product_cd,qty,";
                    lcSqlstrg += "	marketrate,square_trd_no,";
                    lcSqlstrg += "	p.buy_sell square_buy_sell,";
                    lcSqlstrg += "	decode(p.buy_sell,'B',p.marketrate-a.marketrate,a.marketrate-p.marketrate) pairmargin,";
                    lcSqlstrg += "	p.sauda_date square_sauda_date,p.trade_no square_trade_no,p.order_no square_order_no,p.marketrate square_marketrate,";
                    lcSqlstrg += "	1 factor,1 ratetype,a.booktype ssboocode,p.booktype square_ssboocode from cm_trd_rec a, cm_trd_rec p ";
                    lcSqlstrg += "	where a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and a.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    // p and a must share a book type, and no book literal is supplied in this
                    // block.
                    lcSqlstrg += "	and p.booktype = a.booktype ";
                    lcSqlstrg += "	and a.sett_type = '" + tnSettlement + "'  ";
                    lcSqlstrg += "	and ( p.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    lcSqlstrg += "	and p.booktype = a.booktype ";
                    // a.sett_type is compared with both tnSettlement and tnT1Settlement, so rows
                    // appear only when the two numbers are equal. For example, 1 and 1 pass, while
                    // 1 and 2 select nothing.
                    lcSqlstrg += "	and a.sett_type = '" + tnT1Settlement + "' ) ";
                    // The square-off link and the opposite-side rule are the same as in the other
                    // pairing blocks.
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                    lcSqlstrg += "	and p.trd_status = '86050' ";
                    // The branch clause is pasted after a's status, as in the other blocks.
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode;
                    lcSqlstrg += "' ";
                    // As in the previous block, only p's cm_trd_status is checked.
                    lcSqlstrg += "	and p.cm_trd_status = '5' ";
                    lcSqlstrg += "	and a.firm_id = p.firm_id ";
                    lcSqlstrg += "	and a.branch_code = p.branch_code ";
                    lcSqlstrg += "	and a.trd_acct_no = p.trd_acct_no ";
                    lcSqlstrg += "	z.buy_sell,z.exchange,z.product_cd,";
                    lcSqlstrg += "	z.qty,z.marketrate,z.square_trd_no,";
                    lcSqlstrg += "	z.square_buy_sell,z.pairmargin,z.square_sauda_date,z.square_trade_no,";
                    lcSqlstrg += "	z.square_order_no,z.square_marketrate,z.factor,z.ratetype,";
                    lcSqlstrg += "	z.ssboocode,z.square_ssboocode ";
                    lcSqlstrg += "	) z ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select z.trd_acct_no,z.group_client_code,z.sub_trd_acct_code,z.client_code,z.branch_code,z.sett_type,z.trd_exe_time,z.sauda_date,z.booktype,z.scriptroll,z.scripcd,z.series,z.userid,z.trade_no,z.order_no,z.order_date,z.story from ( ";
                    lcSqlstrg += "	select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                    lcSqlstrg += "	a.branch_code,a.sett_type,a.trd_exe_time,a.sauda_date,a.booktype,a.scriptroll,";
                    lcSqlstrg += "	buy_sell,exchange,product_cd,qty,";
                    lcSqlstrg += "	marketrate,square_trd_no,";
                    lcSqlstrg += "	p.buy_sell square_buy_sell,";
                    lcSqlstrg += "	decode(p.buy_sell,'B',p.marketrate-a.marketrate,a.marketrate-p.marketrate) pairmargin,";
                    lcSqlstrg += "	p.sauda_date square_sauda_date,p.trade_no square_trade_no,p.order_no square_order_no,p.marketrate square_marketrate,";
                    // The factor comes from p.open_flag, using the same rule as for opp_trd_info:
                    // '1' gives 1, anything else gives -1. A null flag also gives -1.
                    lcSqlstrg += "	(case when p.open_flag = '1' then 1 else -1 end) factor,1 ratetype,a.booktype ssboocode,p.booktype square_ssboocode from opp_trd_info h, cm_trd_rec a, cm_trd_rec p ";
                    lcSqlstrg += "	where a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    // h is tied to p, the closing leg, by firm, branch, settlement, date, book and
                    // trade number. Only closing trades recorded in opp_trd_info qualify.
                    lcSqlstrg += "	and p.firm_id = h.firm_id and p.branch_code = h.branch_code ";
                    lcSqlstrg += "	and p.sett_type = h.settlement_type and p.sauda_date = h.sauda_date ";
                    lcSqlstrg += "	and p.booktype = h.book_type and p.trade_no = h.trade_no ";
                    // h gets the firm and exchange literals, while a gets only the firm literal in
                    // this block.
                    lcSqlstrg += "	and h.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and h.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    // The legs are on opposite sides, through the decode two lines below.
                    lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                    // The opening leg a must be dated on the transaction date.
                    lcSqlstrg += "	and a.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                    lcSqlstrg += "	and p.trd_status = '86050' ";
                    // The branch clause follows a's status here as well.
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode;
                    lcSqlstrg += "' ";
                    // p must carry cm_trd_status '5', and branch and account must match between
                    // the legs.
                    lcSqlstrg += "	and p.cm_trd_status = '5' ";
                    lcSqlstrg += "	and a.firm_id = p.firm_id ";
                    lcSqlstrg += "	and a.branch_code = p.branch_code ";
                    lcSqlstrg += "	and a.trd_acct_no = p.trd_acct_no ";
                    lcSqlstrg += "	z.buy_sell,z.exchange,z.product_cd,";
                    lcSqlstrg += "	z.qty,z.marketrate,z.square_trd_no,";
                    lcSqlstrg += "	z.square_buy_sell,z.pairmargin,z.square_sauda_date,z.square_trade_no,";
                    lcSqlstrg += "	z.square_order_no,z.square_marketrate,z.factor,z.ratetype,";
                    lcSqlstrg += "	z.ssboocode,z.square_ssboocode ";
                    lcSqlstrg += "	) z ";
                    lcSqlstrg += "	union all ";
                    // short_trd_info rows pass through with their own column values.
                    lcSqlstrg += "	select s.trd_acct_no,s.group_client_code,s.sub_trd_acct_code,s.client_code,";
                    lcSqlstrg += "	s.branch_code,s.sett_type,s.trd_exe_time,s.sauda_date,s.booktype,s.scriptroll,";
                    lcSqlstrg += "	s.scripcd,s.series,s.userid,s.trade_no,s.order_no,s.order_date,s.story,";
                    lcSqlstrg += "	s.buy_sell,s.exchange,s.product_cd,s.qty,s.marketrate,s.square_trd_no,";
                    lcSqlstrg += "	s.square_buy_sell,s.pairmargin,s.square_sauda_date,s.square_trade_no,";
                    lcSqlstrg += "	s.square_order_no,s.square_marketrate,s.factor,s.ratetype,";
                    lcSqlstrg += "	s.ssboocode,s.square_ssboocode ";
                    // "1 = 1" lets every following condition begin with "and".
                    lcSqlstrg += "	from short_trd_info s where 1 = 1 ";
                    lcSqlstrg += "	and s.trd_status = '86050' ";
                    lcSqlstrg += "	and s.cm_trd_status = '5' ";
                    lcSqlstrg += "	and s.booktype <> decode(s.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and s.scripcd is not null ";
                    lcSqlstrg += "	and s.trade_no is not null ";
                    // Zero or negative quantities and rates are excluded.
                    lcSqlstrg += "	and s.qty > 0 ";
                    lcSqlstrg += "	and s.marketrate > 0 ";
                    lcSqlstrg += "	and s.sett_type is not null ";
                    lcSqlstrg += "	and s.sauda_date is not null ";
                    lcSqlstrg += "	union all ";
                    // rsk_trd_info rows are summed per group of identifying columns.
                    lcSqlstrg += "	select r.trd_acct_no,r.group_client_code,r.sub_trd_acct_code,r.client_code,";
                    lcSqlstrg += "	r.branch_code,r.sett_type,r.trd_exe_time,r.sauda_date,r.booktype,r.scriptroll,";
                    lcSqlstrg += "	r.scripcd,r.series,r.userid,r.trade_no,r.order_no,r.order_date,r.story,";
                    lcSqlstrg += "	r.buy_sell,r.exchange,r.product_cd,r.qty,";
                    lcSqlstrg += "	sum(";
                    // This gives a signed quantity: buys count positive and sells negative. For
                    // example, buy 10 and sell 4 give 6.
                    lcSqlstrg += "decode(r.buy_sell,'B',r.qty,-r.qty)";
                    lcSqlstrg += ") net_qty,";
                    lcSqlstrg += " ";
                    lcSqlstrg += "	r.marketrate,r.square_trd_no,";
                    // square_marketrate is the highest rate within each group.
                    lcSqlstrg += "	max(r.marketrate) square_marketrate,";
                    // open_qty repeats the same signed sum as net_qty under a second name.
                    lcSqlstrg += "	sum(";
                    lcSqlstrg += "decode(r.buy_sell,'B',r.qty,-r.qty)";
                    lcSqlstrg += ") open_qty,";
                    lcSqlstrg += " ";
                    // factor and ratetype are 1, and both book columns carry r's own book type.
                    lcSqlstrg += "	1 factor,1 ratetype,r.booktype ssboocode,r.booktype square_ssboocode ";
                    // The block reads from rsk_trd_info under the alias r.
                    lcSqlstrg += "	from rsk_trd_info r ";
                    lcSqlstrg += "	1 factor,1 ratetype,a.booktype ssboocode,p.booktype square_ssboocode from cm_trd_rec a, cm_trd_rec p ";
                    lcSqlstrg += "	where r.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and p.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    lcSqlstrg += "	and a.booktype = '" + EscapeSqlValue(tcBooktypecode) + "' ";
                    lcSqlstrg += "	and a.sett_type = '" + tnSettlement + "'  ";
                    lcSqlstrg += "	and p.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    // r is limited to tcExchangecode with the T1 book and settlement parameters.
                    lcSqlstrg += "	and r.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    lcSqlstrg += "	and r.booktype = '" + EscapeSqlValue(tcT1Booktypecode) + "' ";
                    lcSqlstrg += "	and r.sett_type = '" + tnT1Settlement + "' ) ";
                    lcSqlstrg += "	and r.trd_status = '86050' ";
                    lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                    lcSqlstrg += "	and p.trd_status = '86050' ";
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode;
                    lcSqlstrg += "' ";
                    lcSqlstrg += "	and p.cm_trd_status = '5' ";
                    lcSqlstrg += "	and a.firm_id = p.firm_id ";
                    // r must carry cm_trd_status '5' and pass the side-dependent book exclusion.
                    lcSqlstrg += "	and r.cm_trd_status = '5' ";
                    lcSqlstrg += "	and r.booktype <> decode(r.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and a.trd_acct_no = p.trd_acct_no ";
                    lcSqlstrg += "	z.buy_sell,z.exchange,z.product_cd,";
                    lcSqlstrg += "	z.qty,z.marketrate,z.square_trd_no,";
                    lcSqlstrg += "	z.square_buy_sell,z.pairmargin,z.square_sauda_date,z.square_trade_no,";
                    lcSqlstrg += "	z.square_order_no,z.square_marketrate,z.factor,z.ratetype,";
                    lcSqlstrg += "	z.ssboocode,z.square_ssboocode ";
                    // The grouping keys include qty and marketrate, so each group normally holds a
                    // single trade and the sums equal that trade's signed quantity.
                    lcSqlstrg += "	group by r.trd_acct_no,r.group_client_code,r.sub_trd_acct_code,r.client_code,r.branch_code,r.sett_type,r.trd_exe_time,r.sauda_date,r.booktype,r.scriptroll,r.scripcd,r.series,r.userid,r.trade_no,r.order_no,r.order_date,r.story,r.buy_sell,r.exchange,r.product_cd,r.qty,r.marketrate,r.square_trd_no ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select t.trd_acct_no,t.group_client_code,t.sub_trd_acct_code,t.client_code from ( ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                    lcSqlstrg += "	a.scripcd,a.series,a.userid,a.trade_no,a.order_no,a.order_date,a.story ";
                    // a is read from cm_trd_rec and joined to its possible closing trades p.
                    lcSqlstrg += "	from cm_trd_rec a ";
                    // This is an ANSI left join. The (+) marker on p.exchange and the plain filter
                    // on p.sauda_date below then apply to it: the date filter drops rows where p
                    // is missing.
                    lcSqlstrg += "	left join cm_trd_rec p on p.square_trd_no = a.trade_no ";
                    lcSqlstrg += "	where a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode + "'  ";
                    // a is limited to the firm, product and exchange literals like the other
                    // blocks.
                    lcSqlstrg += "	and a.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    // Only book '002' positions from before the transaction date are taken here.
                    lcSqlstrg += "	and a.booktype = '002' ";
                    lcSqlstrg += "	and a.sauda_date < to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd')  ";
                    lcSqlstrg += "	and p.exchange(+) = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    // Scrip and series must match between a and p.
                    lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                    lcSqlstrg += "	and p.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                    lcSqlstrg += "	) t ";
                    // The wrapper keeps only rows with a trading account and a scrip.
                    lcSqlstrg += "	where t.trd_acct_no is not null ";
                    lcSqlstrg += "	and t.scripcd is not null ";
                    lcSqlstrg += "	union all ";
                    // mtf_trd_info rows pass through, with square_trd_no chosen by the circular
                    // flag below.
                    lcSqlstrg += "	select u.trd_acct_no,u.group_client_code,u.sub_trd_acct_code,u.client_code,";
                    lcSqlstrg += "	u.branch_code,u.sett_type,u.trd_exe_time,u.sauda_date,u.booktype,u.scriptroll,";
                    lcSqlstrg += "	u.scripcd,u.series,u.userid,u.trade_no,u.order_no,u.order_date,u.story,";
                    // The new-circular flag changes which column keeps square_trd_no. The old rule
                    // keeps it only when dvp_type is '3'; the new rule keeps it when delv_term_due
                    // is '3'. In every other case it becomes null.
                    if (tnNewCircular == 0)
                    {
                        lcSqlstrg += "	u.buy_sell,u.exchange,u.product_cd,u.qty,";
                        // For example, a row with dvp_type '3' keeps its square_trd_no, while a
                        // row with dvp_type '2' returns null in that column.
                        lcSqlstrg += "	u.marketrate,decode(u.dvp_type,'3',u.square_trd_no,null) square_trd_no,";
                    }
                    else
                    {
                        lcSqlstrg += "	u.buy_sell,u.exchange,u.product_cd,u.qty, ";
                        // Under the new rule the same choice is made on delv_term_due, so a row
                        // with term '3' keeps its square_trd_no and other terms return null.
                        lcSqlstrg += "	u.marketrate,decode(u.delv_term_due,'3',u.square_trd_no,null) square_trd_no,";
                    }
                    lcSqlstrg += "	u.square_buy_sell,u.pairmargin,u.square_sauda_date,u.square_trade_no,";
                    lcSqlstrg += "	u.square_order_no,u.square_marketrate,u.factor,u.ratetype,";
                    lcSqlstrg += "	u.ssboocode,u.square_ssboocode ";
                    // mtf_trd_info rows need the status literal and cm_trd_status '5'.
                    lcSqlstrg += "	from mtf_trd_info u where u.trd_status = '86050' ";
                    lcSqlstrg += "	and u.cm_trd_status = '5' ";
                    // The side-dependent book exclusion also applies to mtf_trd_info, and rows
                    // without a scrip are dropped.
                    lcSqlstrg += "	and u.booktype <> decode(u.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and u.scripcd is not null ";
                    lcSqlstrg += "	union all ";
                    // mtf_fund_info rows keep all their own columns, including the square_ fields.
                    lcSqlstrg += "	select v.trd_acct_no,v.group_client_code,v.sub_trd_acct_code,v.client_code,";
                    lcSqlstrg += "	v.branch_code,v.sett_type,v.trd_exe_time,v.sauda_date,v.booktype,v.scriptroll,";
                    lcSqlstrg += "	v.scripcd,v.series,v.userid,v.trade_no,v.order_no,v.order_date,v.story,";
                    lcSqlstrg += "	v.buy_sell,v.exchange,v.product_cd,v.qty,";
                    lcSqlstrg += "	v.marketrate,v.square_trd_no,v.square_buy_sell,v.pairmargin,";
                    lcSqlstrg += "	v.square_sauda_date,v.square_trade_no,v.square_order_no,v.square_marketrate,";
                    lcSqlstrg += "	v.factor,v.ratetype,v.ssboocode,v.square_ssboocode ";
                    lcSqlstrg += "	from mtf_fund_info v ";
                    // Firm, exchange and transaction date literals limit the funded rows.
                    lcSqlstrg += "	where v.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and v.exchange = '" + EscapeSqlValue(tcExchangecode) + "' ";
                    lcSqlstrg += "	and v.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                    // Funded rows also need cm_trd_status '5' and pass the side-dependent book
                    // exclusion.
                    lcSqlstrg += "	and v.cm_trd_status = '5' ";
                    lcSqlstrg += "	and v.trd_status = '86050' ";
                    lcSqlstrg += "	and v.booktype <> decode(v.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and v.qty <> 0 ";
                    // Only funded rows with a non-zero quantity are taken from mtf_fund_info, for
                    // the transaction date.
                    lcSqlstrg += "	and v.funded_flag = 'Y' ";
                    lcSqlstrg += "	union all ";
                    // mtf_pledge_info rows are selected up to qty.
                    lcSqlstrg += "	select w.trd_acct_no,w.group_client_code,w.sub_trd_acct_code,w.client_code,";
                    lcSqlstrg += "	w.branch_code,w.sett_type,w.trd_exe_time,w.sauda_date,w.booktype,w.scriptroll,";
                    lcSqlstrg += "	w.scripcd,w.series,w.userid,w.trade_no,w.order_no,w.order_date,w.story,";
                    lcSqlstrg += "	w.buy_sell,w.exchange,w.product_cd,w.qty from mtf_pledge_info w ";
                    // Pledge rows are limited by firm and status literals.
                    lcSqlstrg += "	where w.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and w.trd_status = '86050' ";
                    // Only pledges with status 'A' and a positive quantity are included; book
                    // '002' is excluded.
                    lcSqlstrg += "	and w.pledge_status = 'A' ";
                    lcSqlstrg += "	and w.qty > 0 ";
                    lcSqlstrg += "	and w.booktype <> '002' ";
                    // A pledge needs scrip, series and trade number present.
                    lcSqlstrg += "	and w.scripcd is not null ";
                    lcSqlstrg += "	and w.series is not null ";
                    lcSqlstrg += "	and w.trade_no is not null ";
                    lcSqlstrg += "	) ";
                    // The final select reads x and adds client, limit and scrip master fields plus
                    // derived amounts.
                    lcSqlstrg += "	select x.trd_acct_no,x.group_client_code,x.sub_trd_acct_code,x.client_code,";
                    lcSqlstrg += "	x.branch_code,x.sett_type,x.trd_exe_time,x.sauda_date,x.booktype,x.scriptroll,";
                    lcSqlstrg += "	x.scripcd,x.series,x.userid,x.trade_no,x.order_no,x.order_date,x.story,";
                    lcSqlstrg += "	x.buy_sell,x.exchange,x.product_cd,x.qty,";
                    lcSqlstrg += "	x.marketrate,x.square_trd_no,";
                    lcSqlstrg += "	x.square_buy_sell,x.pairmargin,";
                    lcSqlstrg += "	x.square_sauda_date,x.square_trade_no,";
                    lcSqlstrg += "	x.square_order_no,x.square_marketrate,";
                    lcSqlstrg += "	x.factor,x.ratetype,";
                    lcSqlstrg += "	x.ssboocode,x.square_ssboocode,";
                    // Client fields are passed through without nvl, unlike the limit and scrip
                    // values below.
                    lcSqlstrg += "	cl.family_code,cl.dealer_code,";
                    lcSqlstrg += "	cl.teamleader_code,cl.introducer_code,";
                    lcSqlstrg += "	cl.relationship_code,cl.client_name,";
                    // A client without a limit row gets 0 for its limit and margin amounts, and a
                    // scrip without a master row gets rate 0, haircut 0 and both flags 'N'.
                    lcSqlstrg += "	nvl(l.limit_amount,0) limit_amount,";
                    lcSqlstrg += "	nvl(l.margin_amount,0) margin_amount,";
                    lcSqlstrg += "	nvl(s.close_rate,0) close_rate,";
                    lcSqlstrg += "	nvl(s.haircut,0) haircut,";
                    lcSqlstrg += "	nvl(s.approved_flag,'N') approved_flag,";
                    lcSqlstrg += "	nvl(s.mtf_flag,'N') mtf_flag,";
                    // net_qty is positive for buys and negative for sells, scaled by factor. For
                    // example, sell 50 with factor -1 gives +50.
                    lcSqlstrg += "	( case when ";
                    lcSqlstrg += "x.buy_sell = 'B' ";
                    lcSqlstrg += "then x.qty * x.factor ";
                    lcSqlstrg += "else -x.qty * x.factor end ) ";
                    lcSqlstrg += "net_qty,";
                    // net_value uses the trade rate. For example, buy 10 at 120 gives 1200, and
                    // sell 10 at 120 gives -1200.
                    lcSqlstrg += "	( case when ";
                    lcSqlstrg += "x.buy_sell = 'B' ";
                    lcSqlstrg += "then x.qty * x.marketrate ";
                    lcSqlstrg += "else -x.qty * x.marketrate end ) net_value,";
                    // sq_rate falls back to 0 when no square-off rate exists.
                    lcSqlstrg += "	nvl(x.square_marketrate,0) sq_rate,";
                    // pair_margin falls back to 0 when pairmargin is null.
                    lcSqlstrg += "	nvl(x.pairmargin,0) pair_margin,";
                    // Missing square-off fields fall back to defaults: book '002', trade and order
                    // '0', and the date of the trade itself.
                    lcSqlstrg += "	nvl(x.ssboocode,'002') ss_book,";
                    lcSqlstrg += "	nvl(x.square_ssboocode,'002') sq_ss_book,";
                    lcSqlstrg += "	nvl(x.square_trade_no,'0') sq_trade,";
                    lcSqlstrg += "	nvl(x.square_order_no,'0') sq_order,";
                    lcSqlstrg += "	nvl(x.square_sauda_date,x.sauda_date) sq_date,";
                    // This unsigned quantity times factor reuses the name net_qty, so the select
                    // returns two columns with the same name.
                    lcSqlstrg += "	( x.qty * x.factor ) ";
                    lcSqlstrg += "net_qty,";
                    // The story is returned again under the alias x_story.
                    lcSqlstrg += "	x.story x_story ";
                    lcSqlstrg += "	from ( ";
                    // mtf_position rows q are read with the status literal, and the circular flag
                    // below adds the book and term rules.
                    lcSqlstrg += "	select q.* from mtf_position q ";
                    lcSqlstrg += "	where q.trd_status = '86050' ";
                    // In old-circular mode, positions with delivery term '2' are taken and
                    // dvp_type must be '3' or null. The new mode swaps the roles of the two
                    // columns.
                    if (tnNewCircular == 0)
                    {
                        // Book '002' is excluded in both circular modes.
                        lcSqlstrg += "	and q.booktype <> '002' ";
                        lcSqlstrg += "	and q.delv_term_due = '2' ";
                        lcSqlstrg += "	and ( q.dvp_type = '3' or q.dvp_type is null ) ";
                    }
                    else
                    {
                        lcSqlstrg += "	and q.booktype <> '002' ";
                        lcSqlstrg += "	and q.dvp_type = '2' ";
                        lcSqlstrg += "	and ( q.delv_term_due = '3' or q.delv_term_due is null ) ";
                    }
                    // The sources are listed in comma style, so each link between them is written
                    // as a WHERE condition.
                    lcSqlstrg += "	) x, ";
                    lcSqlstrg += "	client_master cl, ";
                    lcSqlstrg += "	mtf_limit l, ";
                    lcSqlstrg += "	mtf_scrip_master s ";
                    lcSqlstrg += "	where x.client_code = cl.client_code ";
                    lcSqlstrg += "	( select ";
                    lcSqlstrg += "	( case when ";
                    lcSqlstrg += "x.buy_sell = 'B' ";
                    lcSqlstrg += "then x.qty * x.factor ";
                    lcSqlstrg += "else -x.qty * x.factor end ) ";
                    lcSqlstrg += "gross_qty,";
                    lcSqlstrg += "	( case when ";
                    lcSqlstrg += "x.buy_sell = 'B' ";
                    lcSqlstrg += "then x.qty * x.marketrate ";
                    // For sells, sq_value is priced at the square-off rate instead of the trade
                    // rate. For example, sell 10 closed at 98 gives -980.
                    lcSqlstrg += "else -x.qty * x.square_marketrate end ) sq_value,";
                    lcSqlstrg += "	nvl(x.square_marketrate,0) sq_rate,";
                    lcSqlstrg += "	nvl(x.pairmargin,0) pair_margin,";
                    lcSqlstrg += "	nvl(x.ssboocode,'002') ss_book,";
                    lcSqlstrg += "	nvl(x.square_ssboocode,'002') sq_ss_book,";
                    lcSqlstrg += "	nvl(x.square_trade_no,'0') sq_trade,";
                    lcSqlstrg += "	nvl(x.square_order_no,'0') sq_order,";
                    lcSqlstrg += "	nvl(x.square_sauda_date,x.sauda_date) sq_date,";
                    lcSqlstrg += "	x.order_no x_order_no,";
                    lcSqlstrg += "	x.trade_no x_trade_no,";
                    lcSqlstrg += "	x.story x_story ";
                    lcSqlstrg += "	from mtf_position x ) ";
                    lcSqlstrg += "	y, ";
                    lcSqlstrg += "	client_master cl ";
                    // The (+) markers make cl, s and l optional per y row, so a missing master row
                    // gives nulls rather than dropping the position.
                    lcSqlstrg += "	where y.client_code = cl.client_code(+) ";
                    lcSqlstrg += "	and y.firm_id = cl.firm_id(+) ";
                    lcSqlstrg += "	and y.scripcd = s.scripcd(+) ";
                    lcSqlstrg += "	and y.series = s.series(+) ";
                    // The limit row is found by branch and client code together.
                    lcSqlstrg += "	and y.branch_code = l.branch_code(+) ";
                    lcSqlstrg += "	and y.client_code = l.client_code(+) ";
                    lcSqlstrg += "then x.qty * x.marketrate ";
                    lcSqlstrg += "	and nvl(y.qty,0) <> 0 ";
                    // y must carry the status literal, and the not-null checks that follow drop
                    // rows missing any identifying column.
                    lcSqlstrg += "	and y.trd_status = '86050' ";
                    lcSqlstrg += "	and y.sauda_date is not null ";
                    lcSqlstrg += "	and y.booktype is not null ";
                    lcSqlstrg += "	and y.scripcd is not null ";
                    lcSqlstrg += "	and y.trade_no is not null ";
                    lcSqlstrg += "	and y.order_no is not null ";
                    lcSqlstrg += "	and y.story is not null ";
                    lcSqlstrg += "	and y.sett_type is not null ";
                    lcSqlstrg += "	and y.exchange is not null ";
                    lcSqlstrg += "	and y.product_cd is not null ";
                    // Only rows marked 'B' or 'S' are kept. Rows with another or a null side drop
                    // out, and so do rows with a null quantity or a zero quantity.
                    lcSqlstrg += "	and y.buy_sell in ('B','S') ";
                    // A zero rate is allowed and only negative rates are dropped, unlike the
                    // short_trd_info block, which demanded rates above zero.
                    lcSqlstrg += "	and y.marketrate >= 0 ";
                    lcSqlstrg += "	and y.factor is not null ";
                    lcSqlstrg += "	x.order_no x_order_no,";
                    lcSqlstrg += "	and y.ratetype is not null ";
                    lcSqlstrg += "	and y.ssboocode is not null ";
                    lcSqlstrg += "	and y.square_ssboocode is not null ";
                    lcSqlstrg += "	and y.branch_code is not null ";
                    lcSqlstrg += "	and y.client_code is not null ";
                    // The exchange literal applies to y, the outer row set.
                    lcSqlstrg += "	and y.exchange = '" + EscapeSqlValue(tcExchangecode) + "'  ";
                    // The firm and exchange keys for s and l are outer-joined as well. They narrow
                    // which master row matches, not which y rows survive.
                    lcSqlstrg += "	and s.firm_id(+) = y.firm_id ";
                    lcSqlstrg += "	and s.exchange(+) = y.exchange ";
                    lcSqlstrg += "	and l.firm_id(+) = y.firm_id ";
                    lcSqlstrg += "	and l.exchange(+) = y.exchange ";
                    // The active flags sit on the outer-joined side, so an inactive client, scrip
                    // or limit row is treated as absent. It is not filtered out.
                    lcSqlstrg += "	and cl.active_flag(+) = 'Y' ";
                    lcSqlstrg += "	and s.active_flag(+) = 'Y' ";
                    lcSqlstrg += "	and l.active_flag(+) = 'Y' ";
                    // The client and account identifiers must all be present on y.
                    lcSqlstrg += "	and y.group_client_code is not null ";
                    lcSqlstrg += "	and y.sub_trd_acct_code is not null ";
                    lcSqlstrg += "	and y.trd_acct_no is not null ";
                    lcSqlstrg += "	and y.userid is not null ";
                    // Order date, execution time and scriptroll must also be present.
                    lcSqlstrg += "	and y.order_date is not null ";
                    lcSqlstrg += "	and y.trd_exe_time is not null ";
                    lcSqlstrg += "	and y.scriptroll is not null ";
                    // The branch clause is rewritten to y.branch_code for the outer alias.
                    lcSqlstrg += "	and y.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' " + lcBranchclause.Replace(" branch_code", " y.branch_code");
                    // The family clause filters on y.client_code and starts with " and"; it is
                    // appended only when one of the filter flags was set.
                    lcSqlstrg += "	and y.qty is not null " + lcFamilyClause;
                    // Any client or scrip with an active block row for this firm is removed from
                    // the result.
                    lcSqlstrg += "	and not exists ( ";
                    lcSqlstrg += "	select 1 from mtf_block_client k ";
                    // Blocking is by client code alone within the firm, so one active block row
                    // covers the client in every branch.
                    lcSqlstrg += "	where k.client_code = y.client_code ";
                    lcSqlstrg += "	and k.active_flag = 'Y' ";
                    lcSqlstrg += "	and k.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	) ";
                    // Scrip blocking matches scripcd only, not series, so one active block row
                    // covers every series of that scrip.
                    lcSqlstrg += "	and not exists ( select 1 from mtf_block_scrip m where m.scripcd = y.scripcd and m.active_flag = 'Y' ";
                    lcSqlstrg += "	and m.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	)  ";
                    // When security is enabled, the user must have a security_control row for the
                    // row's branch.
                    if (loLdcommon.glEnablesecurity)
                    {
                        // The security row is looked up by firm and gcUserid.
                        lcSqlstrg += "	and exists ( select 1 from security_control sc ";
                        lcSqlstrg += "	where sc.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                        lcSqlstrg += "	and sc.login_name = '" + EscapeSqlValue(loLdcommon.gcUserid) + "' ";
                        // The security row must name the same branch as each y row, so a user sees
                        // only rows from branches listed for them.
                        lcSqlstrg += "	and sc.branch_code = y.branch_code ";
                        lcSqlstrg += "	) ";
                    }
                    // When access control is on, only accounts listed for this login in
                    // risk_access_control are kept.
                    if (loLdcommon.gnAccessControl == 1)
                    {
                        lcSqlstrg += "	and exists ( ";
                        lcSqlstrg += "	  select a.trd_acct_no from risk_access_control a ";
                        lcSqlstrg += "	  where a.trd_acct_no = y.trd_acct_no ";
                        // Only gcUserid is matched here. The firm is not part of this check,
                        // unlike the security_control lookup.
                        lcSqlstrg += "	  and a.login_name = '" + EscapeSqlValue(loLdcommon.gcUserid) + "' ";
                        lcSqlstrg += "	) ";
                    }
                    // The rows come back sorted by branch, client, scrip and series, then date,
                    // trade, side, book and settlement. Grouping code downstream can depend on
                    // this order.
                    lcSqlstrg += "	order by ";
                    lcSqlstrg += "	y.branch_code,y.client_code,";
                    lcSqlstrg += "	y.scripcd,y.series,";
                    lcSqlstrg += "	y.sauda_date,";
                    lcSqlstrg += "	y.trade_no,";
                    lcSqlstrg += "	y.buy_sell,";
                    lcSqlstrg += "	y.booktype,";
                    lcSqlstrg += "	y.sett_type ";
                }
                else
                {
                    // This is the multi-exchange shape. It mirrors the branch above, but filters
                    // on delv_term_due = '2' instead of the exchange code and also returns
                    // delv_term_due.
                    if (tnStoredOpeningposition == 0)
                    {
                        // The multi-exchange shape uses the same split on tnIgnorePrevioustrades
                        // as the single-exchange shape.
                        if (tnIgnorePrevioustrades == 0)
                        {
                            lcSqlstrg += "	select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                            lcSqlstrg += "	a.branch_code,a.sett_type,a.trd_exe_time,a.sauda_date,a.booktype,a.scriptroll,";
                            lcSqlstrg += "	a.scripcd, a.series,a.userid,a.trade_no,a.order_no,a.order_date,a.story,";
                            lcSqlstrg += "	a.buy_sell,a.exchange,a.product_cd,a.qty,";
                            // delv_term_due is added right after square_trd_no in this first
                            // select.
                            lcSqlstrg += "	a.marketrate,a.square_trd_no,a.delv_term_due,";
                            if (tnPartialsquareoff == 1)
                            {
                                lcSqlstrg += "	a.marketrate a_marketrate,p.buy_sell square_buy_sell,";
                                lcSqlstrg += "	decode(p.buy_sell,'B',p.marketrate-a.marketrate,a.marketrate-p.marketrate) pairmargin,";
                                lcSqlstrg += "	p.sauda_date square_sauda_date,p.trade_no square_trade_no,";
                                lcSqlstrg += "	p.order_no square_order_no,p.marketrate square_marketrate,";
                                lcSqlstrg += "	p.qty square_qty,p.booktype square_booktype,";
                                lcSqlstrg += "	p.sett_type square_sett_type,";
                            }

                            lcSqlstrg += "	( case when ";
                            lcSqlstrg += "g.exchange_operation = '1' then decode(";
                            lcSqlstrg += "a.booktype,'2','002',a.booktype) else a.booktype";
                            lcSqlstrg += " end ) ";
                            lcSqlstrg += "ssboocode,";
                            lcSqlstrg += "	nvl(c.factor,1) factor,";
                            lcSqlstrg += "	( case when ";
                            lcSqlstrg += "g.exchange_operation = '1' then decode(";
                            lcSqlstrg += "p.booktype,'2','002',p.booktype) else p.booktype";
                            lcSqlstrg += " end ) ";
                            lcSqlstrg += "square_ssboocode,";
                            lcSqlstrg += "	nvl(c.ratetype,1) ratetype,";
                            lcSqlstrg += "	a.parent_order_no ";
                            lcSqlstrg += "	from cm_trd_rec a, cm_trd_rec p, sec_trd_info c, sec_trd_info e, genexchbook_mt g, genexchbook_mt i ";
                            lcSqlstrg += "	where a.trd_status = '86050' ";
                            // No exchange literal is applied to a here. a.exchange is only tied to
                            // p.exchange on the next line.
                            lcSqlstrg += "	and a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                            lcSqlstrg += "	and a.firm_id = p.firm_id and a.exchange = p.exchange ";
                            lcSqlstrg += "	and a.product_cd = '" + tnProductcode + "'  ";
                            lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                            lcSqlstrg += "	and a.branch_code = c.branch_cd(+) and a.trade_no = c.trade_no(+) ";
                            lcSqlstrg += "	and p.branch_code = e.branch_cd(+) and p.trade_no = e.trade_no(+) ";
                            lcSqlstrg += "	and a.exchange = g.exchange_code (+) ";
                            lcSqlstrg += "	and a.booktype = g.book_code (+) ";
                            lcSqlstrg += "	and p.exchange = i.exchange_code (+) ";
                            lcSqlstrg += "	and p.booktype = i.book_code (+) ";
                            lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                            // The branch clause follows the square-off join, as in the
                            // single-exchange shape.
                            lcSqlstrg += "	and a.trade_no = p.square_trd_no " + lcBranchclause;
                            // Both legs are pinned to the transaction date here as well.
                            lcSqlstrg += "	and a.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') and a.sauda_date = p.sauda_date ";
                            lcSqlstrg += "	and p.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                            lcSqlstrg += "	and p.trd_status = '86050' ";
                            lcSqlstrg += "	and a.sett_type = p.sett_type ";
                            // The side-dependent book exclusion is unchanged from the
                            // single-exchange shape.
                            lcSqlstrg += "	and a.booktype <> decode(a.buy_sell,'S','002','7') ";
                            lcSqlstrg += "	and p.booktype <> decode(p.buy_sell,'S','002','7') ";
                            if (tnPartialsquareoff == 1)
                            {
                                // In the multi-exchange shape, the closing leg must have delivery
                                // term '2' where the single-exchange shape tested dvp_type.
                                lcSqlstrg += "	and p.booktype <> '2' and p.delv_term_due = '2' ";
                                lcSqlstrg += "	and a.marketrate = p.marketrate ";
                            }
                            else
                            {
                                // Outside partial mode only the delivery term '2' is required of
                                // p, and any closing price is accepted.
                                lcSqlstrg += "	and p.delv_term_due = '2' ";
                            }
                            // Both legs need cm_trd_status '5'.
                            lcSqlstrg += "	and a.cm_trd_status = '5' and p.cm_trd_status = '5' ";
                        }
                        else
                        {
                            lcSqlstrg += "	    select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                            lcSqlstrg += "	    a.branch_code,a.sett_type,a.trd_exe_time,a.sauda_date,a.booktype,a.scriptroll,";
                            lcSqlstrg += "	    e.buy_sell,a.scripcd, a.series,a.userid,e.trade_no,a.order_no,a.order_date,a.story,";
                            lcSqlstrg += "	    e.marketrate,0 pairmargin,";
                            // e.delv_term_due follows square_trade_no in this select.
                            lcSqlstrg += "	    e.sauda_date square_sauda_date,e.trade_no square_trade_no,e.delv_term_due,";
                            lcSqlstrg += "	    ( case when ";
                            lcSqlstrg += "i.exchange_operation = '1' then decode(";
                            lcSqlstrg += "e.booktype,'2','002',e.booktype) else e.booktype";
                            lcSqlstrg += " end ) ";
                            lcSqlstrg += "square_ssboocode,";
                            // factor and ratetype are constants here, as in the single-exchange
                            // widened variant.
                            lcSqlstrg += "	    1 factor,1 ratetype,";
                            lcSqlstrg += "	( case when ";
                            lcSqlstrg += "i.exchange_operation = '1' then decode(";
                            lcSqlstrg += "a.booktype,'2','002',a.booktype) else a.booktype";
                            lcSqlstrg += " end ) ";
                            lcSqlstrg += "ssboocode,";
                            lcSqlstrg += "	    e.order_no square_order_no,e.marketrate square_marketrate,";
                            lcSqlstrg += "	a.parent_order_no ";
                            lcSqlstrg += "	from cm_trd_rec a, cm_trd_rec p, sec_trd_info c, sec_trd_info e, genexchbook_mt g, genexchbook_mt i ";
                            lcSqlstrg += "	where a.trd_status = '86050' ";
                            lcSqlstrg += "	and a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                            lcSqlstrg += "	and a.firm_id = p.firm_id and a.exchange = p.exchange ";
                            lcSqlstrg += "	and a.product_cd = '" + tnProductcode + "'  ";
                            lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                            lcSqlstrg += "	and p.branch_code = e.branch_cd(+) and p.trade_no = e.trade_no(+) ";
                            lcSqlstrg += "	and a.branch_code = c.branch_cd(+) and a.trade_no = c.trade_no(+) ";
                            lcSqlstrg += "	and a.exchange = g.exchange_code (+) ";
                            lcSqlstrg += "	and a.booktype = g.book_code (+) ";
                            lcSqlstrg += "	and p.exchange = i.exchange_code (+) ";
                            lcSqlstrg += "	and p.booktype = i.book_code (+) ";
                            lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                            // The branch clause follows the square-off join, unrewritten.
                            lcSqlstrg += "	and a.trade_no = p.square_trd_no " + lcBranchclause;
                            // The opening leg may date anywhere from the previous date to the
                            // transaction date, both ends included.
                            lcSqlstrg += "	and a.sauda_date between to_date('" + tdPreviousdate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                            lcSqlstrg += "	and to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                            lcSqlstrg += "	and p.trd_status = '86050' ";
                            lcSqlstrg += "	and a.sett_type = p.sett_type ";
                            lcSqlstrg += "	and a.booktype <> decode(a.buy_sell,'S','002','7') ";
                            lcSqlstrg += "	and p.booktype <> decode(p.buy_sell,'S','002','7') ";
                            // The term check sits on e here, in place of the dvp_type check on e
                            // in the other shape.
                            lcSqlstrg += "	and e.delv_term_due = '2' ";
                            lcSqlstrg += "	and not exists ( ";
                            // The same cutoff applies: squaring trades dated the day before
                            // tdPreviousdate or earlier exclude a.
                            lcSqlstrg += "	select 1 from cm_trd_rec x where x.sauda_date <= to_date('" + tdPreviousdate.AddDays(-1).ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                            lcSqlstrg += "	and x.firm_id = a.firm_id and x.exchange = a.exchange ";
                            lcSqlstrg += "	and x.scripcd = a.scripcd and x.series = a.series ";
                            lcSqlstrg += "	and x.branch_code = a.branch_code and x.trd_acct_no = a.trd_acct_no ";
                            lcSqlstrg += "	and x.square_trd_no = a.trade_no ";
                            lcSqlstrg += "	and x.trd_status = '86050' ";
                            lcSqlstrg += "	and x.booktype <> decode(x.buy_sell,'S','002','7') ";
                            lcSqlstrg += "	and x.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                            lcSqlstrg += "	and x.story = a.story ";
                            lcSqlstrg += "	) ";
                            lcSqlstrg += "	and e.firm_id = a.firm_id ";
                            lcSqlstrg += "	and e.exchange = a.exchange ";
                            lcSqlstrg += "	and e.scripcd = a.scripcd and e.series = a.series ";
                            lcSqlstrg += "	and e.trd_status = a.trd_status ";
                            lcSqlstrg += "	and e.story = a.story ";
                            lcSqlstrg += "	and e.sett_type = a.sett_type ";
                            // e must be on the opposite side of a, as in the single-exchange
                            // widened variant.
                            lcSqlstrg += "	and e.buy_sell = decode(a.buy_sell,'B','S','B') ";
                            lcSqlstrg += "	and e.trd_status = '86050' ";
                            lcSqlstrg += "	and e.booktype <> '002' ";
                            lcSqlstrg += "	and a.booktype <> '002' ";
                            lcSqlstrg += "	and e.exchange = g.exchange_code (+) ";
                            lcSqlstrg += "	and e.booktype = g.book_code (+) ";
                            lcSqlstrg += "	and a.exchange = i.exchange_code (+) ";
                            lcSqlstrg += "	and a.booktype = i.book_code (+) ";
                            lcSqlstrg += "	and e.branch_code = a.branch_code ";
                            lcSqlstrg += "	and e.trd_acct_no = a.trd_acct_no ";
                            lcSqlstrg += "	and e.sauda_date >= a.sauda_date ";
                            lcSqlstrg += "	and e.trade_no <> a.trade_no ";
                            lcSqlstrg += "	and e.product_cd = a.product_cd ";
                            lcSqlstrg += "	and e.cm_trd_status = '5' ";
                            lcSqlstrg += "	and a.cm_trd_status = '5' ";
                            lcSqlstrg += "	and e.client_code = a.client_code ";
                            lcSqlstrg += "	and e.group_client_code = a.group_client_code ";
                            lcSqlstrg += "	and e.sub_trd_acct_code = a.sub_trd_acct_code ";
                            // Zero or negative rates on either leg drop the pair here too.
                            lcSqlstrg += "	and e.marketrate > 0 ";
                            lcSqlstrg += "	and a.marketrate > 0 ";
                            // Both legs must still be unmatched, since square_trd_no must be null
                            // on each.
                            lcSqlstrg += "	and e.square_trd_no is null ";
                            lcSqlstrg += "	and a.square_trd_no is null ";
                            lcSqlstrg += "	and e.order_no is not null ";
                            lcSqlstrg += "	and a.order_no is not null ";
                            lcSqlstrg += "	and e.trd_status = a.trd_status ";
                        }

                        lcSqlstrg += "	union all ";
                        lcSqlstrg += "	select d.trd_acct_no,d.group_client_code,d.sub_trd_acct_code,d.client_code,";
                        lcSqlstrg += "	d.branch_cd branch_code,d.sett_type,d.trd_exe_time,d.sauda_date,d.bol booktype,d.scriptroll,d.scripcd,d.series,d.userid,d.square_trd_no trade_no,d.order_no,d.order_date,d.story,d.delv_term_due,";
                        lcSqlstrg += "	d.buy_sell,d.exchange,d.product_cd,d.qty,";
                        lcSqlstrg += "	d.marketrate,a.square_trd_no,";
                        lcSqlstrg += "	p.buy_sell square_buy_sell,";
                        lcSqlstrg += "	decode(p.buy_sell,'B',p.marketrate-a.marketrate,a.marketrate-p.marketrate) pairmargin,";
                        lcSqlstrg += "	p.sauda_date square_sauda_date,p.trade_no square_trade_no,";
                        lcSqlstrg += "	p.order_no square_order_no,p.marketrate square_marketrate,";
                        // This block also reports factor 1, ratetype 1 and book '002' in both book
                        // columns.
                        lcSqlstrg += "	1 factor,";
                        lcSqlstrg += "	1 ratetype,";
                        lcSqlstrg += "	'002' ssboocode,";
                        lcSqlstrg += "	'002' square_ssboocode,";
                        lcSqlstrg += "	a.parent_order_no ";
                        lcSqlstrg += "	from ";
                        lcSqlstrg += "	cm_trd_rec a, cm_trd_rec p, genexchbook_mt g,";
                        lcSqlstrg += "	     (select c.trd_acct_no,c.group_client_code,c.sub_trd_acct_code,c.client_code,c.branch_cd,c.sett_type,c.trd_exe_time,c.sauda_date,";
                        lcSqlstrg += "	       c.scriptroll,c.scr_cd scripcd,c.series,c.userid,p.trade_no square_trd_no,c.order_no,c.order_date,c.story,c.buy_sell,c.exchange,c.product_cd,c.qty,c.marketrate,decode(p.buy_sell,'S','B',c.buy_sell) bol ";
                        lcSqlstrg += "	from ";
                        lcSqlstrg += "	sec_trd_info c, cm_trd_rec p ";
                        lcSqlstrg += "	where p.exchange = c.exchange and p.sett_type = c.sett_type and p.branch_code = c.branch_cd ";
                        // Only sec_trd_info rows with su_ri_flag 'S' are tied in.
                        lcSqlstrg += "	and c.su_ri_flag = 'S' ";
                        lcSqlstrg += "	and p.sauda_date = c.sauda_date ";
                        lcSqlstrg += "	and p.booktype = c.settbook_type ";
                        lcSqlstrg += "	and p.scripcd = c.scr_cd and p.series = c.series and p.trade_no = c.trade_no ";
                        // Both the sec_trd_info leg and the cm_trd_rec leg must carry delivery
                        // term '2' and must agree on it.
                        lcSqlstrg += "	and p.delv_term_due = '2' ";
                        // The placeholder '99999' again drops c rows without an upload status.
                        lcSqlstrg += "	and p.trd_status = nvl(c.trd_upld_status,'99999') ";
                        lcSqlstrg += "	and c.order_no = p.order_no and c.parent_order_no = p.parent_order_no and c.product_cd = decode(p.buy_sell,'S',p.product_cd,c.product_cd) and c.delv_term_due = p.delv_term_due ";
                        lcSqlstrg += "	and c.trd_status = '86050' ";
                        lcSqlstrg += "	and p.cm_trd_status = '5' ";
                        // When p sells, c must be in book '002'; when p buys, any book of c
                        // passes.
                        lcSqlstrg += "	and (c.booktype = decode(p.buy_sell,'S','002',c.booktype)) ";
                        lcSqlstrg += "	and c.branch_cd = p.branch_code ";
                        lcSqlstrg += "	and c.firm_id = p.firm_id ";
                        lcSqlstrg += "	and c.trd_date = p.sauda_date ";
                        lcSqlstrg += "	and c.delv_term_due = p.delv_term_due ) d ";
                        lcSqlstrg += "	where a.exchange = d.exchange and a.sett_type = d.sett_type and a.branch_code = d.branch_cd ";
                        lcSqlstrg += "	and a.sauda_date = d.sauda_date and a.trade_no = d.square_trd_no ";
                        lcSqlstrg += "	and a.scripcd = d.scripcd and a.series = d.series ";
                        lcSqlstrg += "	and a.cm_trd_status = '5' ";
                        lcSqlstrg += "	and a.trd_status = '86050' ";
                        // a's book must equal bol, the same side-dependent rule as in the other
                        // shape.
                        lcSqlstrg += "	and a.booktype = d.bol ";
                        lcSqlstrg += "	and a.delv_term_due = d.delv_term_due ";
                        lcSqlstrg += "	and a.trd_status = p.trd_status ";
                        lcSqlstrg += "	and p.trd_status = '86050' ";
                        lcSqlstrg += "	and p.trade_no = d.square_trd_no ";
                        lcSqlstrg += "	and a.product_cd = decode(d.bol,'S',a.product_cd,d.product_cd) and a.delv_term_due = p.delv_term_due and p.booktype = g.book_code (+) and p.exchange = g.exchange_code (+) ";
                        lcSqlstrg += "	and a.exchange = p.exchange ";
                        lcSqlstrg += "	and a.branch_code = p.branch_code ";
                        lcSqlstrg += "	and a.firm_id = p.firm_id and a.sett_type = p.sett_type and a.sauda_date = p.sauda_date and p.delv_term_due = '2' ";
                        lcSqlstrg += "	union all ";
                        lcSqlstrg += "	select h.scroll_no trd_acct_no,h.scroll_no group_client_code,";
                        lcSqlstrg += "	h.scroll_no sub_trd_acct_code,h.scroll_no client_code,";
                        lcSqlstrg += "	h.branch_code,h.settlement_type sett_type,h.exe_time trd_exe_time,h.sauda_date,h.book_type booktype,";
                        lcSqlstrg += "	nvl(h.scrip_roll,'N') scriptroll,h.security_code scripcd,h.series,h.user_id userid,h.trade_no,";
                        lcSqlstrg += "	h.order_no,h.order_date,h.story,h.buy_sell,h.exchange,substr(h.product_code,-1) product_cd,h.qty,";
                        lcSqlstrg += "	h.market_rate marketrate,h.trade_no square_trd_no,";
                        // The square_ fields come from d, with pairmargin 0, factor and ratetype 1
                        // and both book columns '002'.
                        lcSqlstrg += "	d.buy_sell square_buy_sell,0 pairmargin,d.sauda_date square_sauda_date,d.square_trd_no square_trade_no,d.order_no square_order_no,d.marketrate square_marketrate,1 factor,1 ratetype,'002' ssboocode,'002' square_ssboocode,h.parent_order_no from opp_trd_info h, (select c.trd_acct_no,c.group_client_code,c.sub_trd_acct_code,c.client_code,c.branch_cd,c.sett_type,c.trd_exe_time,c.sauda_date,";
                        lcSqlstrg += "	       c.scriptroll,c.scr_cd scripcd,c.series,c.userid,p.trade_no square_trd_no,c.order_no,c.order_date,c.story,c.buy_sell,c.exchange,c.product_cd,c.qty,c.marketrate,decode(p.buy_sell,'S','B',c.buy_sell) bol ";
                        lcSqlstrg += "	from sec_trd_info c, cm_trd_rec p ";
                        lcSqlstrg += "	where p.exchange = c.exchange and p.branch_code = c.branch_cd ";
                        lcSqlstrg += "	and p.sauda_date = c.sauda_date and p.trade_no = c.trade_no ";
                        lcSqlstrg += "	and p.scripcd = c.scr_cd and p.series = c.series ";
                        lcSqlstrg += "	and c.trd_status = '86050' and p.trd_status = '86050' ) d ";
                        lcSqlstrg += "	where h.exchange = d.exchange ";
                        lcSqlstrg += "	and h.branch_code = d.branch_cd ";
                        lcSqlstrg += "	and h.sauda_date = d.sauda_date ";
                        lcSqlstrg += "	and h.trade_no = d.square_trd_no and h.security_code = d.scripcd ";
                        lcSqlstrg += "	and nvl(h.trade_status,'86050') = '86050' ";
                        // h must carry term '2'. That is the one condition added to the matching
                        // single-exchange opp_trd_info block.
                        lcSqlstrg += "	and h.delv_term_due = '2' ";
                        lcSqlstrg += "	and h.su_ri_flag = 'S' ";
                        lcSqlstrg += "	and h.series = d.series ";
                        lcSqlstrg += "	and h.book_type = d.bol ";
                        lcSqlstrg += "	and h.settlement_type = d.sett_type ";
                        // Only open_flag '1' rows are read in this block.
                        lcSqlstrg += "	and h.open_flag = '1' ";
                        lcSqlstrg += "	union all ";
                    }
                    else
                    {
                        lcSqlstrg += "	select nvl(h.scroll_no,'N7330A') trd_acct_no,nvl(h.scroll_no,'N7330A') group_client_code,";
                        lcSqlstrg += "	nvl(h.scroll_no,'N7330A') sub_trd_acct_code,nvl(h.scroll_no,'N7330A') client_code,";
                        lcSqlstrg += "	h.branch_code,h.settlement_type sett_type,h.exe_time trd_exe_time,h.sauda_date,h.book_type booktype,";
                        // delv_term_due is selected here, after booktype.
                        lcSqlstrg += "	h.delv_term_due,";
                        lcSqlstrg += "	nvl(h.scrip_roll,'N') scriptroll,h.security_code scripcd,h.series,h.user_id userid,h.trade_no,";
                        lcSqlstrg += "	h.order_no,h.order_date,h.story,h.buy_sell,h.exchange,substr(h.product_code,-1) product_cd,h.qty,";
                        lcSqlstrg += "	h.market_rate marketrate,h.trade_no square_trd_no,h.buy_sell square_buy_sell,0 pairmargin,";
                        lcSqlstrg += "	h.sauda_date square_sauda_date,h.trade_no square_trade_no,h.order_no square_order_no,h.market_rate square_marketrate,";
                        // The factor is 1 for open_flag '1' and -1 otherwise, as in the
                        // single-exchange stored block.
                        lcSqlstrg += "	(case when h.open_flag = '1' then 1 else -1 end) factor,1 ratetype,h.book_type ssboocode,h.book_type square_ssboocode,";
                        lcSqlstrg += "	h.parent_order_no from opp_trd_info h ";
                        lcSqlstrg += "	where h.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                        // The previous-date opening rows are limited to delivery term '2'; no
                        // exchange filter is applied here.
                        lcSqlstrg += "	and h.delv_term_due = '2' " + lcBranchclause.Replace(" branch_code", " h.branch_code");
                        // Stored rows are read for the previous date only.
                        lcSqlstrg += "	and h.sauda_date = to_date('" + tdPreviousdate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                        // Only open_flag '1' or '2' rows with the status literal, or no status,
                        // are read.
                        lcSqlstrg += "	and nvl(h.trade_status,'86050') = '86050' and h.open_flag in ('1','2') ";
                        lcSqlstrg += "	union all ";
                    }

                    lcSqlstrg += "	select z.trd_acct_no,z.group_client_code,z.sub_trd_acct_code,z.client_code,";
                    lcSqlstrg += "	z.branch_code,z.sett_type,z.trd_exe_time,z.sauda_date,z.booktype,z.scriptroll,";
                    lcSqlstrg += "	z.scripcd,z.series,z.userid,z.trade_no,z.order_no,z.order_date,z.story,";
                    // delv_term_due is passed out of z after story.
                    lcSqlstrg += "	z.delv_term_due,";
                    lcSqlstrg += "	z.buy_sell,z.exchange,z.product_cd,";
                    lcSqlstrg += "	z.qty,z.marketrate,z.square_trd_no,";
                    lcSqlstrg += "	z.square_buy_sell,z.pairmargin,z.square_sauda_date,z.square_trade_no,";
                    lcSqlstrg += "	z.square_order_no,z.square_marketrate,z.factor,z.ratetype,";
                    lcSqlstrg += "	z.ssboocode,z.square_ssboocode ";
                    lcSqlstrg += "	from ( ";
                    // mtf_trd_info joins on trade number, firm, branch and date. Only trades that
                    // also appear there with term '2' and status '86050' are kept.
                    lcSqlstrg += "	select a.*,p.trade_no sq_trade_no from cm_trd_rec a, cm_trd_rec p, mtf_trd_info m ";
                    lcSqlstrg += "	where a.trade_no = m.trade_no ";
                    // The legs must share scrip and series, and p must name a in its
                    // square_trd_no.
                    lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    lcSqlstrg += "	and m.delv_term_due = '2' ";
                    lcSqlstrg += "	and m.trd_status = '86050' ";
                    lcSqlstrg += "	and m.firm_id = a.firm_id ";
                    lcSqlstrg += "	and m.branch_code = a.branch_code ";
                    lcSqlstrg += "	and m.sauda_date = a.sauda_date ";
                    // Only tcSqBooktypecode constrains p's book here. The T1 square-off book and
                    // both square-off settlement parameters are not read in this shape.
                    lcSqlstrg += "	and p.booktype = '" + EscapeSqlValue(tcSqBooktypecode) + "' ";
                    lcSqlstrg += "	and a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    // The closing leg must carry term '2'.
                    lcSqlstrg += "	and p.delv_term_due = '2' ";
                    // In this shape the square-off leg must be dated before the transaction date.
                    lcSqlstrg += "	and p.sauda_date < to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd')   ";
                    // The branch clause follows a's status, unrewritten.
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode;
                    lcSqlstrg += "' ";
                    lcSqlstrg += "	and p.trd_status = '86050' ";
                    lcSqlstrg += "	and a.firm_id = p.firm_id ";
                    // Both legs must share the delivery term, branch, trading account and story.
                    lcSqlstrg += "	and a.delv_term_due = p.delv_term_due ";
                    lcSqlstrg += "	and a.branch_code = p.branch_code ";
                    lcSqlstrg += "	and a.trd_acct_no = p.trd_acct_no ";
                    lcSqlstrg += "	and a.story = p.story ";
                    // p must be on the opposite side of a.
                    lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                    lcSqlstrg += "	and a.booktype <> decode(a.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and p.booktype <> decode(p.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and a.cm_trd_status = '5' ";
                    lcSqlstrg += "	and p.cm_trd_status = '5' ";
                    // Only pairs closed at the same rate and settlement type are taken.
                    lcSqlstrg += "	and a.marketrate = p.marketrate ";
                    lcSqlstrg += "	and a.sett_type = p.sett_type ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                    lcSqlstrg += "	a.delv_term_due,";
                    lcSqlstrg += "	a.branch_code,a.sett_type,a.trd_exe_time,a.sauda_date,a.booktype,a.scriptroll,";
                    lcSqlstrg += "	to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') trd_date,";
                    lcSqlstrg += "	scripcd,series,userid,";
                    lcSqlstrg += "	trade_no,order_no,order_date,";
                    lcSqlstrg += "	story,";
                    lcSqlstrg += "	buy_sell,exchange,product_cd,qty,";
                    lcSqlstrg += "	marketrate,square_trd_no,";
                    lcSqlstrg += "	p.buy_sell square_buy_sell,";
                    lcSqlstrg += "	decode(p.buy_sell,'B',p.marketrate-a.marketrate,a.marketrate-p.marketrate) pairmargin,";
                    lcSqlstrg += "	p.sauda_date square_sauda_date,p.trade_no square_trade_no,p.order_no square_order_no,p.marketrate square_marketrate,";
                    lcSqlstrg += "	1 factor,1 ratetype,a.booktype ssboocode,p.booktype square_ssboocode from cm_trd_rec a, cm_trd_rec p, mtf_trd_info m ";
                    lcSqlstrg += "	where a.trade_no = m.trade_no ";
                    lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    lcSqlstrg += "	and m.delv_term_due = '2' ";
                    lcSqlstrg += "	and m.trd_status = '86050' ";
                    lcSqlstrg += "	and m.firm_id = a.firm_id ";
                    lcSqlstrg += "	and m.branch_code = a.branch_code ";
                    lcSqlstrg += "	and m.sauda_date = a.sauda_date ";
                    lcSqlstrg += "	where a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    // The opening leg must be dated before the transaction date, and the closing
                    // leg on it, both with term '2'.
                    lcSqlstrg += "	and a.sauda_date < to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                    lcSqlstrg += "	and a.delv_term_due = '2' ";
                    lcSqlstrg += "	and p.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                    lcSqlstrg += "	and p.delv_term_due = '2' ";
                    // The legs must share a story.
                    lcSqlstrg += "	and a.story = p.story ";
                    // The branch clause follows a's status here as well.
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode;
                    lcSqlstrg += "' ";
                    lcSqlstrg += "	and p.cm_trd_status = '5' ";
                    lcSqlstrg += "	and a.firm_id = p.firm_id ";
                    // The legs must share term, branch and trading account.
                    lcSqlstrg += "	and p.delv_term_due = a.delv_term_due ";
                    lcSqlstrg += "	and a.branch_code = p.branch_code ";
                    lcSqlstrg += "	and a.trd_acct_no = p.trd_acct_no ";
                    lcSqlstrg += "	z.buy_sell,z.exchange,z.product_cd,";
                    lcSqlstrg += "	to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') trd_date,";
                    lcSqlstrg += "	scripcd,series,userid,";
                    lcSqlstrg += "	trade_no,order_no,order_date,";
                    lcSqlstrg += "	story,";
                    lcSqlstrg += "	z.qty,z.marketrate,z.square_trd_no,";
                    lcSqlstrg += "	z.square_buy_sell,z.pairmargin,z.square_sauda_date,z.square_trade_no,";
                    lcSqlstrg += "	z.square_order_no,z.square_marketrate,z.factor,z.ratetype,";
                    lcSqlstrg += "	z.ssboocode,z.square_ssboocode ";
                    lcSqlstrg += "	) z ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select z.trd_acct_no,z.group_client_code,z.sub_trd_acct_code,z.client_code,z.branch_code,z.sett_type,z.trd_exe_time,z.sauda_date,z.booktype,z.scriptroll,";
                    lcSqlstrg += "	z.scripcd,z.series,z.userid,z.trade_no,z.order_no,z.order_date,z.story from ( ";
                    lcSqlstrg += "	select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                    lcSqlstrg += "	a.delv_term_due,";
                    lcSqlstrg += "	a.branch_code,a.sett_type,a.trd_exe_time,a.sauda_date,a.booktype,a.scriptroll,";
                    lcSqlstrg += "	buy_sell,exchange,product_cd,qty,";
                    lcSqlstrg += "	marketrate,square_trd_no,";
                    lcSqlstrg += "	p.buy_sell square_buy_sell,";
                    lcSqlstrg += "	decode(p.buy_sell,'B',p.marketrate-a.marketrate,a.marketrate-p.marketrate) pairmargin,";
                    lcSqlstrg += "	p.sauda_date square_sauda_date,p.trade_no square_trade_no,p.order_no square_order_no,p.marketrate square_marketrate,";
                    lcSqlstrg += "	1 factor,1 ratetype,a.booktype ssboocode,p.booktype square_ssboocode from cm_trd_rec a, cm_trd_rec p, mtf_trd_info m ";
                    lcSqlstrg += "	where a.trade_no = m.trade_no ";
                    lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    lcSqlstrg += "	and m.delv_term_due = '2' ";
                    lcSqlstrg += "	and m.trd_status = '86050' ";
                    lcSqlstrg += "	and m.firm_id = a.firm_id ";
                    lcSqlstrg += "	and m.branch_code = a.branch_code ";
                    lcSqlstrg += "	and m.sauda_date = a.sauda_date ";
                    lcSqlstrg += "	and h.delv_term_due = '2' ";
                    lcSqlstrg += "	where a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    // The opening leg must be dated on the transaction date.
                    lcSqlstrg += "	and a.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    // The branch clause follows a's status.
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode;
                    lcSqlstrg += "' ";
                    lcSqlstrg += "	and p.cm_trd_status = '5' ";
                    lcSqlstrg += "	and a.firm_id = p.firm_id ";
                    lcSqlstrg += "	and r.cm_trd_status = '5' ";
                    lcSqlstrg += "	and r.booktype <> decode(r.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and a.trd_acct_no = p.trd_acct_no ";
                    lcSqlstrg += "	z.buy_sell,z.exchange,z.product_cd,";
                    lcSqlstrg += "	z.qty,z.marketrate,z.square_trd_no,";
                    lcSqlstrg += "	z.square_buy_sell,z.pairmargin,z.square_sauda_date,z.square_trade_no,";
                    lcSqlstrg += "	z.square_order_no,z.square_marketrate,z.factor,z.ratetype,";
                    lcSqlstrg += "	z.ssboocode,z.square_ssboocode ";
                    lcSqlstrg += "	) z ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select z.trd_acct_no,z.group_client_code,z.sub_trd_acct_code,z.client_code,z.branch_code,z.sett_type,z.trd_exe_time,z.sauda_date,z.booktype,z.scriptroll,z.scripcd,z.series,z.userid,z.trade_no,z.order_no,z.order_date,z.story from ( ";
                    lcSqlstrg += "	select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                    lcSqlstrg += "	a.delv_term_due,";
                    lcSqlstrg += "	a.branch_code,a.sett_type,a.trd_exe_time,a.sauda_date,a.booktype,a.scriptroll,";
                    lcSqlstrg += "	buy_sell,exchange,product_cd,qty,";
                    lcSqlstrg += "	marketrate,square_trd_no,";
                    lcSqlstrg += "	p.buy_sell square_buy_sell,";
                    lcSqlstrg += "	decode(p.buy_sell,'B',p.marketrate-a.marketrate,a.marketrate-p.marketrate) pairmargin,";
                    lcSqlstrg += "	p.sauda_date square_sauda_date,p.trade_no square_trade_no,p.order_no square_order_no,p.marketrate square_marketrate,";
                    lcSqlstrg += "	1 factor,1 ratetype,a.booktype ssboocode,p.booktype square_ssboocode from cm_trd_rec a, cm_trd_rec p, mtf_trd_info m ";
                    lcSqlstrg += "	where a.trade_no = m.trade_no ";
                    lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    lcSqlstrg += "	and m.delv_term_due = '2' ";
                    lcSqlstrg += "	and m.trd_status = '86050' ";
                    lcSqlstrg += "	and m.firm_id = a.firm_id ";
                    lcSqlstrg += "	and m.branch_code = a.branch_code ";
                    lcSqlstrg += "	and m.sauda_date = a.sauda_date ";
                    lcSqlstrg += "	where a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    // Here both legs are on the same side, unlike the opposite-side decode used in
                    // the other pairing blocks.
                    lcSqlstrg += "	and a.buy_sell = p.buy_sell and a.scripcd = p.scripcd and a.series = p.series ";
                    // The opening leg must be dated on the transaction date.
                    lcSqlstrg += "	and a.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    // The branch clause follows a's status.
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode;
                    lcSqlstrg += "' ";
                    lcSqlstrg += "	and p.cm_trd_status = '5' ";
                    lcSqlstrg += "	and a.firm_id = p.firm_id ";
                    lcSqlstrg += "	and r.cm_trd_status = '5' ";
                    lcSqlstrg += "	and r.booktype <> decode(r.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and a.trd_acct_no = p.trd_acct_no ";
                    lcSqlstrg += "	z.buy_sell,z.exchange,z.product_cd,";
                    lcSqlstrg += "	z.qty,z.marketrate,z.square_trd_no,";
                    lcSqlstrg += "	z.square_buy_sell,z.pairmargin,z.square_sauda_date,z.square_trade_no,";
                    lcSqlstrg += "	z.square_order_no,z.square_marketrate,z.factor,z.ratetype,";
                    lcSqlstrg += "	z.ssboocode,z.square_ssboocode ";
                    lcSqlstrg += "	) z ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select s.trd_acct_no,s.group_client_code,s.sub_trd_acct_code,s.client_code,";
                    lcSqlstrg += "	s.branch_code,s.sett_type,s.trd_exe_time,s.sauda_date,s.booktype,s.scriptroll,";
                    lcSqlstrg += "	s.scripcd,s.series,s.userid,s.trade_no,s.order_no,s.order_date,s.story,";
                    lcSqlstrg += "	s.delv_term_due,";
                    lcSqlstrg += "	s.buy_sell,s.exchange,s.product_cd,s.qty,s.marketrate,s.square_trd_no,";
                    lcSqlstrg += "	s.square_buy_sell,s.pairmargin,s.square_sauda_date,s.square_trade_no,";
                    lcSqlstrg += "	s.square_order_no,s.square_marketrate,s.factor,s.ratetype,";
                    lcSqlstrg += "	s.ssboocode,s.square_ssboocode ";
                    lcSqlstrg += "	from short_trd_info s ";
                    // Compared with the single-exchange short_trd_info block, this one adds term
                    // '2' and su_ri_flag 'S'.
                    lcSqlstrg += "	where s.delv_term_due = '2' ";
                    lcSqlstrg += "	and s.su_ri_flag = 'S' ";
                    lcSqlstrg += "	and s.trd_status = '86050' ";
                    lcSqlstrg += "	and s.cm_trd_status = '5' ";
                    lcSqlstrg += "	and s.booktype <> decode(s.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and s.scripcd is not null ";
                    lcSqlstrg += "	and s.delv_term_due is not null ";
                    lcSqlstrg += "	and s.trade_no is not null ";
                    // Zero or negative quantities and rates are excluded.
                    lcSqlstrg += "	and s.qty > 0 ";
                    lcSqlstrg += "	and s.marketrate > 0 ";
                    lcSqlstrg += "	and s.sett_type is not null ";
                    lcSqlstrg += "	and s.sauda_date is not null ";
                    // Comparing the column with itself holds for every non-null value, so it
                    // repeats the not-null check two conditions up.
                    lcSqlstrg += "	and s.delv_term_due = s.delv_term_due ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select r.trd_acct_no,r.group_client_code,r.sub_trd_acct_code,r.client_code,";
                    lcSqlstrg += "	r.branch_code,r.sett_type,r.trd_exe_time,r.sauda_date,r.booktype,r.scriptroll,";
                    lcSqlstrg += "	r.scripcd,r.series,r.userid,r.trade_no,r.order_no,r.order_date,r.story,";
                    lcSqlstrg += "	r.buy_sell,r.exchange,r.product_cd,r.qty,";
                    lcSqlstrg += "	sum(";
                    lcSqlstrg += "decode(r.buy_sell,'B',r.qty,-r.qty)";
                    lcSqlstrg += ") net_qty,";
                    lcSqlstrg += " ";
                    lcSqlstrg += "	r.marketrate,r.square_trd_no,";
                    lcSqlstrg += "	max(r.marketrate) square_marketrate,";
                    lcSqlstrg += "	sum(";
                    lcSqlstrg += "decode(r.buy_sell,'B',r.qty,-r.qty)";
                    lcSqlstrg += ") open_qty,";
                    lcSqlstrg += " ";
                    lcSqlstrg += "	1 factor,1 ratetype,r.booktype ssboocode,r.booktype square_ssboocode ";
                    lcSqlstrg += "	from rsk_trd_info r ";
                    lcSqlstrg += "	1 factor,1 ratetype,a.booktype ssboocode,p.booktype square_ssboocode from cm_trd_rec a, cm_trd_rec p, mtf_trd_info m ";
                    lcSqlstrg += "	where a.trade_no = m.trade_no ";
                    lcSqlstrg += "	and a.scripcd = p.scripcd and a.series = p.series ";
                    lcSqlstrg += "	and a.trade_no = p.square_trd_no ";
                    lcSqlstrg += "	and m.delv_term_due = '2' ";
                    lcSqlstrg += "	and m.trd_status = '86050' ";
                    lcSqlstrg += "	and m.firm_id = a.firm_id ";
                    lcSqlstrg += "	and m.branch_code = a.branch_code ";
                    lcSqlstrg += "	and m.sauda_date = a.sauda_date ";
                    lcSqlstrg += "	where a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and a.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                    // Both legs must carry term '2'.
                    lcSqlstrg += "	and a.delv_term_due = '2' and p.delv_term_due = '2' ";
                    lcSqlstrg += "	and p.buy_sell = decode(a.buy_sell,'S','B','S') ";
                    lcSqlstrg += "	and p.trd_status = '86050' ";
                    // The branch clause follows a's status.
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode;
                    lcSqlstrg += "' ";
                    lcSqlstrg += "	and p.cm_trd_status = '5' ";
                    lcSqlstrg += "	and a.firm_id = p.firm_id ";
                    lcSqlstrg += "	and r.cm_trd_status = '5' ";
                    lcSqlstrg += "	and r.booktype <> decode(r.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and a.trd_acct_no = p.trd_acct_no ";
                    lcSqlstrg += "	z.buy_sell,z.exchange,z.product_cd,";
                    lcSqlstrg += "	z.qty,z.marketrate,z.square_trd_no,";
                    lcSqlstrg += "	z.square_buy_sell,z.pairmargin,z.square_sauda_date,z.square_trade_no,";
                    lcSqlstrg += "	z.square_order_no,z.square_marketrate,z.factor,z.ratetype,";
                    lcSqlstrg += "	z.ssboocode,z.square_ssboocode ";
                    lcSqlstrg += "	group by r.trd_acct_no,r.group_client_code,r.sub_trd_acct_code,r.client_code,r.branch_code,r.sett_type,r.trd_exe_time,r.sauda_date,r.booktype,r.scriptroll,r.scripcd,r.series,r.userid,r.trade_no,r.order_no,r.order_date,r.story,r.buy_sell,r.exchange,r.product_cd,r.qty,r.marketrate,r.square_trd_no ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select t.trd_acct_no,t.group_client_code,t.sub_trd_acct_code,t.client_code from ( ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select a.trd_acct_no,a.group_client_code,a.sub_trd_acct_code,a.client_code,";
                    lcSqlstrg += "	a.delv_term_due,";
                    lcSqlstrg += "	a.scripcd,a.series,a.userid,a.trade_no,a.order_no,a.order_date,a.story ";
                    lcSqlstrg += "	from cm_trd_rec a ";
                    lcSqlstrg += "	left join cm_trd_rec p on p.square_trd_no = a.trade_no ";
                    lcSqlstrg += "	where a.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and a.trd_status = '86050' " + lcBranchclause;
                    lcSqlstrg += "	and a.product_cd = '" + tnProductcode + "'  ";
                    lcSqlstrg += "	and a.delv_term_due = '2' ";
                    lcSqlstrg += "	and a.sauda_date < to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') and a.delv_term_due = '2' ";
                    lcSqlstrg += "	and p.delv_term_due(+) = '2' ";
                    // p must be dated on the transaction date and on a different day from a.
                    lcSqlstrg += "	and p.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') and p.sauda_date <> a.sauda_date ";
                    lcSqlstrg += "	) t ";
                    lcSqlstrg += "	where t.trd_acct_no is not null ";
                    lcSqlstrg += "	and t.story is not null ";
                    // The wrapper keeps only rows with an account, a story and term '2'.
                    lcSqlstrg += "	and t.delv_term_due = '2' ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select u.trd_acct_no,u.group_client_code,u.sub_trd_acct_code,u.client_code,";
                    lcSqlstrg += "	u.branch_code,u.sett_type,u.trd_exe_time,u.sauda_date,u.booktype,u.scriptroll,";
                    lcSqlstrg += "	u.scripcd,u.series,u.userid,u.trade_no,u.order_no,u.order_date,u.story,";
                    lcSqlstrg += "	u.delv_term_due,";
                    if (tnNewCircular == 0)
                    {
                        lcSqlstrg += "	u.buy_sell,u.exchange,u.product_cd,u.qty,";
                        lcSqlstrg += "	u.marketrate,decode(u.dvp_type,'3',u.square_trd_no,null) square_trd_no,";
                    }
                    else
                    {
                        lcSqlstrg += "	u.buy_sell,u.exchange,u.product_cd,u.qty, ";
                        lcSqlstrg += "	u.marketrate,decode(u.delv_term_due,'3',u.square_trd_no,null) square_trd_no,";
                    }
                    lcSqlstrg += "	u.square_buy_sell,u.pairmargin,u.square_sauda_date,u.square_trade_no,";
                    lcSqlstrg += "	u.square_order_no,u.square_marketrate,u.factor,u.ratetype,";
                    lcSqlstrg += "	u.ssboocode,u.square_ssboocode ";
                    lcSqlstrg += "	from mtf_trd_info u where u.trd_status = '86050' ";
                    // mtf_trd_info rows must carry term '2' in this shape.
                    lcSqlstrg += "	and u.delv_term_due = '2' ";
                    lcSqlstrg += "	and u.cm_trd_status = '5' ";
                    lcSqlstrg += "	and u.booktype <> decode(u.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and u.scripcd is not null  ";
                    lcSqlstrg += "	and u.delv_term_due is not null ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select v.trd_acct_no,v.group_client_code,v.sub_trd_acct_code,v.client_code,";
                    lcSqlstrg += "	v.delv_term_due,v.branch_code,v.sett_type,v.trd_exe_time,v.sauda_date,v.booktype,v.scriptroll,";
                    lcSqlstrg += "	v.scripcd,v.series,v.userid,v.trade_no,v.order_no,v.order_date,v.story, ";
                    lcSqlstrg += "	v.buy_sell,v.exchange,v.product_cd,v.qty, ";
                    lcSqlstrg += "	v.marketrate,v.square_trd_no,v.square_buy_sell,v.pairmargin, ";
                    lcSqlstrg += "	v.square_sauda_date,v.square_trade_no,v.square_order_no,v.square_marketrate, ";
                    lcSqlstrg += "	v.factor,v.ratetype,v.ssboocode,v.square_ssboocode from mtf_fund_info v ";
                    lcSqlstrg += "	where v.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and v.sauda_date = to_date('" + tdTransactiondate.ToString("yyyy-MM-dd") + "','yyyy-MM-dd') ";
                    lcSqlstrg += "	and v.cm_trd_status = '5' ";
                    lcSqlstrg += "	and v.trd_status = '86050' ";
                    // Funded rows must carry term '2' in this shape.
                    lcSqlstrg += "	and v.delv_term_due = '2' ";
                    lcSqlstrg += "	and v.booktype <> decode(v.buy_sell,'S','002','7') ";
                    lcSqlstrg += "	and v.qty <> 0 ";
                    lcSqlstrg += "	and v.funded_flag = 'Y'  ";
                    lcSqlstrg += "	union all ";
                    lcSqlstrg += "	select w.trd_acct_no,w.group_client_code,w.sub_trd_acct_code,w.client_code,";
                    lcSqlstrg += "	w.branch_code,w.sett_type,w.trd_exe_time,w.sauda_date,w.booktype,w.scriptroll,";
                    lcSqlstrg += "	w.scripcd,w.series,w.userid,w.trade_no,w.order_no,w.order_date,w.story,";
                    // Pledge rows get no term filter in this shape, only the firm, status and
                    // pledge checks below.
                    lcSqlstrg += "	w.buy_sell,w.exchange,w.product_cd,w.qty from mtf_pledge_info w ";
                    lcSqlstrg += "	where w.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	and w.trd_status = '86050' ";
                    // Only pledges with status 'A', a positive quantity and a book other than
                    // '002' are included.
                    lcSqlstrg += "	and w.pledge_status = 'A' ";
                    lcSqlstrg += "	and w.qty > 0 ";
                    lcSqlstrg += "	and w.booktype <> '002' ";
                    lcSqlstrg += "	and w.scripcd is not null ";
                    lcSqlstrg += "	and w.series is not null ";
                    lcSqlstrg += "	and w.trade_no is not null ";
                    lcSqlstrg += "	) ";
                    lcSqlstrg += "	select x.trd_acct_no,x.group_client_code,x.sub_trd_acct_code,x.client_code,";
                    lcSqlstrg += "	x.branch_code,x.sett_type,x.trd_exe_time,x.sauda_date,x.booktype,x.scriptroll,";
                    lcSqlstrg += "	x.scripcd,x.series,x.userid,x.trade_no,x.order_no,x.order_date,x.story,";
                    lcSqlstrg += "	x.buy_sell,x.exchange,x.product_cd,x.qty,";
                    lcSqlstrg += "	x.marketrate,x.square_trd_no,";
                    lcSqlstrg += "	x.square_buy_sell,x.pairmargin,";
                    lcSqlstrg += "	x.square_sauda_date,x.square_trade_no,";
                    lcSqlstrg += "	x.square_order_no,x.square_marketrate,";
                    lcSqlstrg += "	x.factor,x.ratetype,";
                    lcSqlstrg += "	x.ssboocode,x.square_ssboocode,";
                    lcSqlstrg += "	cl.family_code,cl.dealer_code,";
                    lcSqlstrg += "	cl.teamleader_code,cl.introducer_code,";
                    lcSqlstrg += "	cl.relationship_code,cl.client_name,";
                    // Missing limit and scrip values fall back to 0 or 'N', as in the
                    // single-exchange shape.
                    lcSqlstrg += "	nvl(l.limit_amount,0) limit_amount,";
                    lcSqlstrg += "	nvl(l.margin_amount,0) margin_amount,";
                    lcSqlstrg += "	nvl(s.close_rate,0) close_rate,";
                    lcSqlstrg += "	nvl(s.haircut,0) haircut,";
                    lcSqlstrg += "	nvl(s.approved_flag,'N') approved_flag,";
                    lcSqlstrg += "	nvl(s.mtf_flag,'N') mtf_flag,";
                    lcSqlstrg += "	( case when ";
                    lcSqlstrg += "x.buy_sell = 'B' ";
                    lcSqlstrg += "then x.qty * x.factor ";
                    lcSqlstrg += "else -x.qty * x.factor end ) ";
                    lcSqlstrg += "net_qty,";
                    lcSqlstrg += "	( case when ";
                    lcSqlstrg += "x.buy_sell = 'B' ";
                    lcSqlstrg += "then x.qty * x.marketrate ";
                    lcSqlstrg += "else -x.qty * x.marketrate end ) net_value,";
                    // sq_rate and pair_margin fall back to 0 when their source values are null.
                    lcSqlstrg += "	nvl(x.square_marketrate,0) sq_rate,";
                    lcSqlstrg += "	nvl(x.pairmargin,0) pair_margin,";
                    lcSqlstrg += "	nvl(x.ssboocode,'002') ss_book,";
                    lcSqlstrg += "	nvl(x.square_ssboocode,'002') sq_ss_book,";
                    lcSqlstrg += "	nvl(x.square_trade_no,'0') sq_trade,";
                    lcSqlstrg += "	nvl(x.square_order_no,'0') sq_order,";
                    lcSqlstrg += "	nvl(x.square_sauda_date,x.sauda_date) sq_date,";
                    lcSqlstrg += "	( x.qty * x.factor ) ";
                    lcSqlstrg += "net_qty,";
                    lcSqlstrg += "	x.story x_story ";
                    lcSqlstrg += "	from ( ";
                    lcSqlstrg += "	select q.* from mtf_position q ";
                    lcSqlstrg += "	where q.trd_status = '86050' ";
                    // With a new circular in this shape, delv_term_due must be both '2' and ('3'
                    // or null). Combined with the line above, no positions pass the filter.
                    if (tnNewCircular == 0)
                    {
                        lcSqlstrg += "	and q.booktype <> '002' ";
                        // In the old-circular mode, positions need term '2' and a dvp_type of '3'
                        // or null.
                        lcSqlstrg += "	and q.delv_term_due = '2' ";
                        lcSqlstrg += "	and ( q.dvp_type = '3' or q.dvp_type is null ) ";
                    }
                    else
                    {
                        lcSqlstrg += "	and q.booktype <> '002' ";
                        lcSqlstrg += "	and q.delv_term_due = '2' ";
                        lcSqlstrg += "	and ( q.delv_term_due = '3' or q.delv_term_due is null ) ";
                    }
                    lcSqlstrg += "	) x, ";
                    lcSqlstrg += "	client_master cl, ";
                    lcSqlstrg += "	and q.booktype <> '002' ";
                    lcSqlstrg += "	and q.delv_term_due = '2' ";
                    lcSqlstrg += "	mtf_limit l,  ";
                    lcSqlstrg += "	mtf_scrip_master s ";
                    lcSqlstrg += "	( select ";
                    lcSqlstrg += "	( case when ";
                    lcSqlstrg += "x.buy_sell = 'B' ";
                    lcSqlstrg += "then x.qty * x.factor ";
                    lcSqlstrg += "else -x.qty * x.factor end ) ";
                    lcSqlstrg += "gross_qty,";
                    lcSqlstrg += "	( case when ";
                    lcSqlstrg += "x.buy_sell = 'B' ";
                    lcSqlstrg += "then x.qty * x.marketrate ";
                    lcSqlstrg += "else -x.qty * x.square_marketrate end ) sq_value,";
                    lcSqlstrg += "	nvl(x.square_marketrate,0) sq_rate,";
                    lcSqlstrg += "	nvl(x.pairmargin,0) pair_margin,";
                    lcSqlstrg += "	nvl(x.ssboocode,'002') ss_book,";
                    lcSqlstrg += "	nvl(x.square_ssboocode,'002') sq_ss_book,";
                    lcSqlstrg += "	nvl(x.square_trade_no,'0') sq_trade,";
                    lcSqlstrg += "	nvl(x.square_order_no,'0') sq_order,";
                    lcSqlstrg += "	nvl(x.square_sauda_date,x.sauda_date) sq_date,";
                    lcSqlstrg += "	x.order_no x_order_no,";
                    lcSqlstrg += "	x.trade_no x_trade_no,";
                    lcSqlstrg += "	x.story x_story ";
                    lcSqlstrg += "	from mtf_position x ), ";
                    lcSqlstrg += "	( select ";
                    lcSqlstrg += "	( case when ";
                    lcSqlstrg += "x.buy_sell = 'B' ";
                    lcSqlstrg += "then x.qty * x.factor ";
                    lcSqlstrg += "else -x.qty * x.factor end ) ";
                    lcSqlstrg += "gross_qty,";
                    lcSqlstrg += "	( case when ";
                    lcSqlstrg += "x.buy_sell = 'B' ";
                    lcSqlstrg += "then x.qty * x.marketrate ";
                    lcSqlstrg += "else -x.qty * x.square_marketrate end ) sq_value,";
                    lcSqlstrg += "	nvl(x.square_marketrate,0) sq_rate,";
                    lcSqlstrg += "	nvl(x.pairmargin,0) pair_margin,";
                    lcSqlstrg += "	nvl(x.ssboocode,'002') ss_book,";
                    lcSqlstrg += "	nvl(x.square_ssboocode,'002') sq_ss_book,";
                    lcSqlstrg += "	nvl(x.square_trade_no,'0') sq_trade,";
                    lcSqlstrg += "	nvl(x.square_order_no,'0') sq_order,";
                    lcSqlstrg += "	nvl(x.square_sauda_date,x.sauda_date) sq_date,";
                    lcSqlstrg += "	x.order_no x_order_no,";
                    lcSqlstrg += "	x.trade_no x_trade_no,";
                    lcSqlstrg += "	x.story x_story ";
                    lcSqlstrg += "	from mtf_position x ) ";
                    lcSqlstrg += "	y, ";
                    lcSqlstrg += "	client_master cl ";
                    // The (+) markers make cl, s and l optional per y row.
                    lcSqlstrg += "	where y.client_code = cl.client_code(+) ";
                    lcSqlstrg += "	and y.firm_id = cl.firm_id(+) ";
                    lcSqlstrg += "	and y.scripcd = s.scripcd(+) ";
                    lcSqlstrg += "	and y.series = s.series(+) ";
                    lcSqlstrg += "	and y.branch_code = l.branch_code(+) ";
                    lcSqlstrg += "	and y.client_code = l.client_code(+) ";
                    lcSqlstrg += "then x.qty * x.marketrate ";
                    // A null or zero quantity drops the row.
                    lcSqlstrg += "	and nvl(y.qty,0) <> 0 ";
                    lcSqlstrg += "	and y.trd_status = '86050' ";
                    lcSqlstrg += "	and y.sauda_date is not null ";
                    lcSqlstrg += "	and y.booktype is not null ";
                    lcSqlstrg += "	and y.scripcd is not null ";
                    lcSqlstrg += "	and y.trade_no is not null ";
                    lcSqlstrg += "	and y.order_no is not null ";
                    lcSqlstrg += "	and y.story is not null ";
                    lcSqlstrg += "	and y.sett_type is not null ";
                    lcSqlstrg += "	and y.exchange is not null ";
                    lcSqlstrg += "	and y.product_cd is not null ";
                    lcSqlstrg += "	and y.buy_sell in ('B','S') ";
                    lcSqlstrg += "	and y.marketrate >= 0 ";
                    lcSqlstrg += "	and y.factor is not null ";
                    lcSqlstrg += "	x.order_no x_order_no,";
                    lcSqlstrg += "	and y.ratetype is not null ";
                    lcSqlstrg += "	and y.ssboocode is not null ";
                    lcSqlstrg += "	and y.square_ssboocode is not null ";
                    lcSqlstrg += "	and y.branch_code is not null ";
                    lcSqlstrg += "	and y.client_code is not null ";
                    // Only term '2' rows are kept in this shape.
                    lcSqlstrg += "	and y.delv_term_due = '2' ";
                    lcSqlstrg += "	and s.firm_id(+) = y.firm_id ";
                    lcSqlstrg += "	and s.exchange(+) = y.exchange ";
                    lcSqlstrg += "	and l.firm_id(+) = y.firm_id ";
                    lcSqlstrg += "	and l.exchange(+) = y.exchange ";
                    // The limit row must also match on delivery term, so each term has its own
                    // limit.
                    lcSqlstrg += "	and l.delv_term_due(+) = y.delv_term_due ";
                    lcSqlstrg += "	and cl.active_flag(+) = 'Y' ";
                    lcSqlstrg += "	and s.active_flag(+) = 'Y' ";
                    lcSqlstrg += "	and l.active_flag(+) = 'Y' ";
                    // Only scrips flagged for margin trading contribute master data; the rest get
                    // the 'N' defaults from nvl.
                    lcSqlstrg += "	and s.mtf_flag(+) = 'Y' ";
                    lcSqlstrg += "	and y.group_client_code is not null ";
                    lcSqlstrg += "	and y.sub_trd_acct_code is not null ";
                    lcSqlstrg += "	and y.trd_acct_no is not null ";
                    lcSqlstrg += "	and y.delv_term_due is not null ";
                    lcSqlstrg += "	and y.userid is not null ";
                    lcSqlstrg += "	and y.order_date is not null ";
                    lcSqlstrg += "	and y.trd_exe_time is not null ";
                    // Positions that already have a square-off trade are excluded in this shape.
                    lcSqlstrg += "	and y.square_trd_no is null ";
                    lcSqlstrg += "	and y.scriptroll is not null ";
                    // The branch clause is rewritten to y.branch_code, as in the single-exchange
                    // shape.
                    lcSqlstrg += "	and y.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' " + lcBranchclause.Replace(" branch_code", " y.branch_code");
                    // The family clause is appended unchanged, because it already names
                    // y.client_code.
                    lcSqlstrg += "	and y.qty is not null " + lcFamilyClause;
                    lcSqlstrg += "	and not exists ( ";
                    lcSqlstrg += "	select 1 from mtf_block_client k ";
                    // Active client blocks for this firm remove the row here too.
                    lcSqlstrg += "	where k.client_code = y.client_code ";
                    lcSqlstrg += "	and k.active_flag = 'Y' ";
                    lcSqlstrg += "	and k.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	) ";
                    // Active scrip blocks match on scripcd alone.
                    lcSqlstrg += "	and not exists ( select 1 from mtf_block_scrip m where m.scripcd = y.scripcd and m.active_flag = 'Y' ";
                    lcSqlstrg += "	and m.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                    lcSqlstrg += "	)  ";
                    if (loLdcommon.glEnablesecurity)
                    {
                        // The security_control check is the same as in the single-exchange shape.
                        lcSqlstrg += "	and exists ( select 1 from security_control sc ";
                        lcSqlstrg += "	where sc.firm_id = '" + EscapeSqlValue(loLdcommon.gcFirmnumber) + "' ";
                        lcSqlstrg += "	and sc.login_name = '" + EscapeSqlValue(loLdcommon.gcUserid) + "' ";
                        lcSqlstrg += "	and sc.branch_code = y.branch_code ";
                        lcSqlstrg += "	) ";
                    }
                    if (loLdcommon.gnAccessControl == 1)
                    {
                        lcSqlstrg += "	and exists ( ";
                        // Only accounts listed for gcUserid in risk_access_control are kept.
                        lcSqlstrg += "	  select a.trd_acct_no from risk_access_control a ";
                        lcSqlstrg += "	  where a.trd_acct_no = y.trd_acct_no ";
                        lcSqlstrg += "	  and a.login_name = '" + EscapeSqlValue(loLdcommon.gcUserid) + "' ";
                        lcSqlstrg += "	) ";
                    }
                    // The sort order adds delivery term between the trade number and the side.
                    lcSqlstrg += "	order by ";
                    lcSqlstrg += "	y.branch_code,y.client_code,";
                    lcSqlstrg += "	y.scripcd,y.series,";
                    lcSqlstrg += "	y.sauda_date,";
                    lcSqlstrg += "	y.trade_no,";
                    lcSqlstrg += "	y.delv_term_due,";
                    lcSqlstrg += "	y.buy_sell,";
                    lcSqlstrg += "	y.booktype,";
                    lcSqlstrg += "	y.sett_type ";
                }

                // The adapter is stored on the shared object rather than in a local variable, so
                // the finally block can dispose it. Any other user of that shared field loses its
                // adapter when this method ends.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstrg, loLdcommon.gcConn);
                // A new table is created for each call. On success the caller receives it and owns
                // it from then on.
                DataTable loDatatable = new DataTable();
                // Fill opens and closes the connection itself only when it was closed beforehand.
                // Here it is already open, guaranteed by the first check, so the connection stays
                // open until the explicit Close calls.
                int lnRows = loLdcommon.moDataadapter.Fill(loDatatable);
                // An empty result is reported as a failure. The caller gets a null table and the
                // message "no records found", never an empty DataTable.
                if (loDatatable.Rows.Count == 0)
                {
                    // "no records found" tells an empty result apart from the other failures, all
                    // of which also return null.
                    loLdcommon.gcErrormessage = "no records found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    // The empty table is disposed here, because the method returns null instead of
                    // passing the table on.
                    loDatatable?.Dispose();
                    loDatatable = null;
                    // The null return matches every other failure path, so callers test for null
                    // and then read gcErrormessage.
                    return default(DataTable);
                }
                else
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        // The connection is closed before the table is returned, and the finally
                        // block disposes it.
                        loLdcommon.gcConn.Close();
                    }

                    // The query text is released once the rows are in the table. The finally block
                    // still disposes the adapter, which holds its own reference to the command.
                    lcSqlstrg = null;
                    // A DataTable holds its rows in memory, so the caller can read the result
                    // after the connection has been closed and disposed.
                    return loDatatable;
                }
            }
            catch (Exception ex)
            {
                // If no number can be read from the trace, 0 remains the reported line.
                int lnErrorno = 0;
                // The line number is taken from the stack trace text. That text carries "line N"
                // only when debug symbols are present; without them the match fails and the
                // reported line stays 0.
                if (Regex.IsMatch(ex.StackTrace, "line (\\d+)"))
                {
                    // Index is the match position inside the stack trace string, not the line
                    // number itself. A position of 0 would mean the match sits at the very start
                    // of the trace, and that case is skipped.
                    if (Conversion.Val(Regex.Match(ex.StackTrace, "line (\\d+)").Index) > 0d)
                    {
                        // Group 1 holds only the digits captured after "line ", so Convert.ToInt32
                        // receives a plain number string.
                        lnErrorno = Convert.ToInt32(Regex.Match(ex.StackTrace, "line (\\d+)").Groups[1].Value);
                    }
                }
                // The message has two parts on separate lines: the exception text, then the method
                // name and the parsed line number. A line number of 0 means none could be read
                // from the trace.
                loLdcommon.gcErrormessage = "Error : " + ex.Message + System.Environment.NewLine + "Error procedure : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Error at Line : " + lnErrorno;
                // The connection is closed here when it is still open; the finally block disposes
                // it afterward.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The user id and the login address are joined with no separator into one
                // argument. The SQL text built so far is passed as well; it may be partial if the
                // failure happened while the string was still being assembled.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstrg);

                // The catch path returns null like the validation exits, but only this path writes
                // to the error log.
                return default(DataTable);
            }
            finally
            {
                // This runs on every path, including the early returns and the catch block, so the
                // adapter and the connection are disposed and set to null whatever happens. A
                // caller must therefore open a new connection on the shared object before calling
                // this method again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and nulled here even after it was closed above. The
                // shared object is left with no connection at all, not just a closed one.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
