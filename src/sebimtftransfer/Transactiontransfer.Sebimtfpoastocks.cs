/*
 * Builds one large Oracle query over the settlement history, pledge release, credit info and daily
 * position tables for one firm, product, transaction date, VaR date and POA date, runs it, and
 * returns the rows as a DataTable. Inputs are checked first: an open connection, a 64-bit process
 * on a 64-bit system, a non-zero product code and product type EQ. Each failed check leaves a code
 * in gcErrormessage and returns null. The SQL is a chain of UNION ALL branches that share one join
 * pattern and one classification CASE, and the integer flags both add or drop whole branches and
 * are written into the CASE text. All state lives in loLdcommon: the method reads gcConn and
 * gcFirmnumber, writes gcErrormessage and moDataadapter, and disposes and clears gcConn and
 * moDataadapter before returning on every path.
 */
using BLL;
using Ldcommon;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using riskdetails;
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

namespace sebimtftransfer
{
    public partial class Transactiontransfer: BllDisposable
    {
        #region "Sebi MTF Pledged Records as part of Settlement Process"
            /// <summary>
            /// Returns a DataTable named loSebimtf with one row per matched record: firm, trade
            /// date, account, segment, product, class2, ISIN, a quantity and a computed
            /// Transactionvalue. On failure it returns null after writing a code or message to
            /// loLdcommon.gcErrormessage. tdTransactiondate fixes the trade date read from the
            /// source tables, tdVardate is the lower bound for history and pledge dates, and
            /// tdPoadate is the date for price and validity lookups. The four int flags are tested
            /// against 1 in C#, and three of them are also written as literals into the SQL, where
            /// 0 and 1 select different CASE arms.
            /// </summary>
            public DataTable Sebimtfpoastocks(ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype, DateTime tdTransactiondate, DateTime tdVardate, DateTime tdPoadate, int tnApplyelmonNormalstk, int tnIncludenoneligible, int tnIncludenormalstk, int tnIncluderepledge)
            {
                // Declared before the try so that the catch block can pass the SQL built so far to
                // WriteToErrorLog. It is set to null on success, so only a failed call sends query
                // text to the log.
                string lcSql = string.Empty;
               
                try
                {
                    // The table is created before any validation, but it reaches the caller only
                    // when the query actually runs; every early exit returns null instead of this
                    // empty table.
                    DataTable loDatatable;
                    loDatatable = new DataTable();

                    // The method needs a connection in loLdcommon.gcConn that is already open and
                    // never opens one itself. With any other state it returns at once. The finally
                    // block still disposes that connection and sets it to null, so the caller must
                    // assign a new connection before calling again.
                    if (loLdcommon.gcConn.State != ConnectionState.Open)
                    {
                        
                        loLdcommon.gcErrormessage = "212"; return null;
                    }

                    // On a 64-bit operating system a 32-bit process is rejected: the connection is
                    // closed and null is returned. On a 32-bit operating system the inner test is
                    // never reached, and a 64-bit process passes it.
                    if (Environment.Is64BitOperatingSystem == true)
                        if (Environment.Is64BitProcess == false)
                        {
                            loLdcommon.gcErrormessage = "205"; if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            return null;
                        }
                    // A product code of zero is refused before any SQL is built. Any other value,
                    // including a negative one, passes and is later written as a literal into
                    // every product filter of the query.
                    if (tnProductcode == 0)
                    {
                        loLdcommon.gcErrormessage = "326";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }

                    // Only the product type EQ, after trimming surrounding spaces, is accepted.
                    // The comparison is case-sensitive, so 'eq' or 'Eq' are refused. A null
                    // product type throws here inside the try, and the catch then returns null
                    // with an exception message instead of one of the codes.
                    if ((tcProducttype.Trim()) != "EQ")
                    {
                        loLdcommon.gcErrormessage = "473";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }

                    string lcJoinsubscriptions = string.Empty;
                    string lcJointbladdcondition = string.Empty;

                    if ((loLdcommon.gcBranchid.Substring(0, 1)) == "H")
                    {
                        if (loLdcommon.gcBranchid != "HO")
                        {
                            if (loLdcommon.gnSubho == 1)
                            {

                                lcJoinsubscriptions = "in (";
                                for (int loop = 0; loop <= loLdcommon.gaSubbranchho.Length - 1; loop++)
                                {
                                    lcJoinsubscriptions = lcJoinsubscriptions + "'" + loLdcommon.gaSubbranchho[loop] + "'";
                                    if (loop + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[loop + 1].Trim() != string.Empty)
                                            lcJoinsubscriptions = lcJoinsubscriptions + ",";
                                        else
                                        {
                                            lcJoinsubscriptions = lcJoinsubscriptions + ")";
                                            break;
                                        }
                                    }
                                }

                             
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    int loop = 0;
                                    lcJointbladdcondition = lcJointbladdcondition + "in (";
                                    for (loop = 0; loop <= loLdcommon.gaSubbranchcode.Length - 1; loop++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                            lcJointbladdcondition = lcJointbladdcondition + "'FA" + loLdcommon.gaSubbranchcode[loop] + "'";
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                            lcJointbladdcondition = lcJointbladdcondition + "'SFA" + loLdcommon.gaSubbranchcode[loop] + "'";
                                        else if (loLdcommon.gnDealerfilter == 1)
                                            lcJointbladdcondition = lcJointbladdcondition + "'DE" + loLdcommon.gaSubbranchcode[loop] + "'";
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                            lcJointbladdcondition = lcJointbladdcondition + "'MKR" + loLdcommon.gaSubbranchcode[loop] + "'";
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                            lcJointbladdcondition = lcJointbladdcondition + "'TL" + loLdcommon.gaSubbranchcode[loop] + "'";
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                            lcJointbladdcondition = lcJointbladdcondition + "'IN" + loLdcommon.gaSubbranchcode[loop] + "'";
                                        else
                                            lcJointbladdcondition = lcJointbladdcondition + "'RM" + loLdcommon.gaSubbranchcode[loop] + "'";

                                        if (loop + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[loop + 1].Trim() != string.Empty)
                                                lcJointbladdcondition = lcJointbladdcondition + ",";
                                            else
                                            {
                                                lcJointbladdcondition = lcJointbladdcondition + ")";
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lcJoinsubscriptions = "='" + loLdcommon.gcBranchcode + "'";
                            }
                        }
                    }

                    #region "Query whose POA handed over"

                    // The query is one long text built by concatenation: a series of SELECT
                    // branches joined by UNION ALL, each with the same nine output columns. Every
                    // branch follows one pattern: a source subquery a, a join to a history or
                    // release table tr, an inner join to dpms_kyoosld c on tr's keys, and left
                    // joins to p, pl, sm and ekyc for eligibility, price, limit and repledge
                    // values. A WHERE then keeps rows whose classification CASE equals one label.
                    // tnIncludenoneligible and tnIncluderepledge decide whether extra branches
                    // appear.
                    lcSql = string.Empty;
                    // This first branch names the result columns for the whole union, because
                    // UNION ALL takes its column names from the first SELECT. The quantity that
                    // later branches read (odpledgedqty, totalqty, qty) therefore arrives under
                    // this branch's soldqty name, and the value under Transactionvalue. Changing
                    // the order, count or type of columns here needs the same change in every
                    // branch below, or Oracle rejects the union.
                    lcSql = lcSql + "	select a.firmnumber,tr.tradedate,a.accountnumber,a.exchangesegmentcode,a.productcode,a.class2code,a.isincode,c.soldqty," ;
                    lcSql = lcSql + "	case " ;
                    // The flag is concatenated as a bare number. With tnApplyelmonNormalstk = 1
                    // the text reads 'c.applyeligiblemargin = 0 and 1 = 0', which Oracle evaluates
                    // as a constant false. Only the arms whose constant matches the flag can be
                    // chosen, and c.applyeligiblemargin then picks between those two arms row by
                    // row.
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 0 then " ;
                    lcSql = lcSql + "	c.soldqty " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 1 then " ;
                    // Haircut value: the margin price when it is positive, otherwise the quantity,
                    // times haircutpercentage divided by 100. Example: marginprice 250 and haircut
                    // 20 give 250 * 20 / 100 = 50. A zero or null marginprice with soldqty 100 and
                    // haircut 20 gives 100 * 20 / 100 = 20. When no pl row joined,
                    // haircutpercentage is null and so is the whole value.
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100  " ;
                    lcSql = lcSql + "    when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 0 then " ;
                    // With the flag at 0 and the record marked applyeligiblemargin = 1, a positive
                    // possettledmarginprice is taken as it stands, with no haircut. A null or zero
                    // price falls back to the sold quantity.
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) >0 then c.possettledmarginprice else c.soldqty end " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 1 then " ;
                    // With both the record and the flag at 1, a positive eligiblepercentage from p
                    // keeps the settled margin price path. When p did not join, eligiblepercentage
                    // is null, the test is not true, and the haircut formula below is used
                    // instead.
                    lcSql = lcSql + "	case when p.eligiblepercentage > 0 then " ;
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) > 0 then c.possettledmarginprice else c.soldqty end  " ;
                    lcSql = lcSql + "	else " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100  " ;
                    lcSql = lcSql + "	end " ;
                    lcSql = lcSql + "	else " ;
                    // Any combination not matched above falls through to here: applyeligiblemargin
                    // null or other than 0 or 1, or a flag other than 0 or 1. That path takes the
                    // repledge value from ekyc, or 0 when no ekyc row joined.
                    lcSql = lcSql + "	nvl(ekyc.eligiblerepledgevalue,0) " ;
                    lcSql = lcSql + "	end as Transactionvalue " ;
                    lcSql = lcSql + "	from " ;
                    lcSql = lcSql + "	(	" ;
                    // Source a sums the five quantity columns of dpms_kyootn per firm, branch and
                    // hierarchy codes, account, segment, product, class2, ISIN and Transactiontype
                    // for the single transaction date. Each group yields one a row, and the joins
                    // below expand it into zero or more output rows.
                    lcSql = lcSql + "	Select firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode,Transactiontype, " ;
                    lcSql = lcSql + "	sum(paidkycqty) + sum(negotiatedboardqty) + sum(mtfeligiblequantity) + sum(odmpnormalqty) + sum(odmppledgedqty)  as TotalQty " ;
                    lcSql = lcSql + "	from globaldp.dpms_kyootn " ;
                    // :firmnumber is a bind placeholder, not a literal. Every occurrence in the
                    // query takes the same value, gcFirmnumber, through the one parameter added
                    // before Fill.
                    lcSql = lcSql + "	where firmnumber = :firmnumber" ;
                    // Dates are written as day, month and year text and parsed by to_date with a
                    // dd/mm/yyyy mask. Any time of day carried by tdTransactiondate is not part of
                    // the text, so only the calendar date reaches Oracle.
                    lcSql = lcSql + "	and tradedate = to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ; 
                    // Groups are built only from source rows where at least one of the five
                    // quantities is non-zero. A null column does not satisfy '<> 0', so a row
                    // whose five values are all null or zero is left out.
                    lcSql = lcSql + "	and (paidkycqty <> 0 or negotiatedboardqty <> 0 or mtfeligiblequantity <> 0 or odmpnormalqty <> 0 or odmppledgedqty <> 0) " ; 
                    // tnProductcode is written into the text as a number and limits the source
                    // rows to one product before grouping.
                    lcSql = lcSql + "	and productcode = " + tnProductcode.ToString() + "" ;
                    lcSql = lcSql + "	group by firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode,Transactiontype	" ;
                    lcSql = lcSql + "	) a " ;
                    // tr is the settlement history. It holds rows traded on or before the
                    // transaction date whose vardate and varprocessdate are both on or after
                    // tdVardate, matched to a on account, segment, product, class2, ISIN, and
                    // Transactiontype equal to saletype. One a row can match several history rows,
                    // for example one per settlement, and each match becomes its own output row.
                    lcSql = lcSql + "	left join globaldp.dpmr_trans_history tr " ;
                    lcSql = lcSql + "	on tr.firmnumber = a.firmnumber " ;
                    // tr.tradedate is bounded only from above. The lower bound comes from vardate
                    // and varprocessdate. Example: with a transaction date of 10 March and
                    // tdVardate of 8 March, a trade of 5 March with vardate and varprocessdate of
                    // 8 March qualifies, but the same trade with vardate 7 March does not.
                    lcSql = lcSql + "	and tr.tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and tr.vardate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and tr.varprocessdate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and a.firmnumber = tr.firmnumber " ;
                    lcSql = lcSql + "	and a.accountnumber = tr.accountnumber " ;
                    lcSql = lcSql + "	and a.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and a.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and a.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and a.isincode = tr.isincode " ;
                    lcSql = lcSql + "	and a.transactiontype = tr.saletype " ;
                    // c is joined on tr's columns, not on a's. An a row that found no history row
                    // has nulls in those columns and cannot meet c, so it is dropped even though
                    // tr itself is a left join. Each history row picks the dpms_kyoosld record of
                    // its settlement, which supplies soldqty, odpledgedqty, applyeligiblemargin,
                    // possettledmarginprice and ScripCategory.
                    lcSql = lcSql + "	inner join globaldp.dpms_kyoosld c " ;
                    lcSql = lcSql + "	on c.firmnumber = a.firmnumber " ;
                    lcSql = lcSql + "	and c.accountnumber = tr.accountnumber  " ;
                    lcSql = lcSql + "	and c.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and c.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and c.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and c.isincode = tr.isincode  " ;
                    // settleno ties each history row to the dpms_kyoosld record of that
                    // settlement. Without it, every settlement of the same account and security
                    // would pair with every other, multiplying the rows.
                    lcSql = lcSql + "	and c.settleno = tr.settleno " ;
                    lcSql = lcSql + "	left join " ;
                    lcSql = lcSql + "	( " ;
                    // p lists ISINs of segment CM under the highest yearcode, restricted to
                    // entries whose validity window contains the POA date. Whether a row found a p
                    // entry decides which arm of the classification CASE applies to it.
                    lcSql = lcSql + "	select eligiblepercentage,exchangesegmentcode,isincode from globalst.sist_poaelmon " ;
                    lcSql = lcSql + "	where segmentcode = 'CM' " ;
                    // The maximum yearcode is taken over the whole simt_symbol_year table, not per
                    // symbol, so p only holds entries stored under that single latest year.
                    lcSql = lcSql + "	and yearcode = (select max(yearcode) from globalsm.simt_symbol_year) " ;
                    // validfrom and validto are both inclusive, so an entry that starts or ends on
                    // the POA date itself still counts.
                    lcSql = lcSql + "	and validfrom <= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and validto >= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	) p " ;
                    lcSql = lcSql + "	on p.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and p.isincode = tr.isincode  " ;
                    lcSql = lcSql + "	left join " ;
                    lcSql = lcSql + "	( " ;
                    // pl gives the price rows per firm, segment and ISIN for the POA date;
                    // marginprice and haircutpercentage feed both Transactionvalue and the
                    // classification. If several price rows share a key on that date, each of them
                    // repeats the output row.
                    lcSql = lcSql + "	select firmnumber,exchangesegmentcode, isincode,limitpercentageamount,limitpercentagevalue,haircutpercentage,tradeprice,marginprice, " ;
                    lcSql = lcSql + "	case when priceflag = 0 then tradeprice else marginprice end as Elmonprice " ;
                    lcSql = lcSql + "	from globalmx.DPMS_ELGMON_PRICE " ;
                    lcSql = lcSql + "	WHERE FIRMNUMBER = :firmnumber " ;
                    // Only prices of exactly the POA date are used. If none were loaded for that
                    // date, pl is null for every row: the haircut arms give null, and the
                    // marginprice tests fall through to the limit test.
                    lcSql = lcSql + "	and tradedate = to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	) pl " ;
                    lcSql = lcSql + "    on pl.firmnumber = tr.firmnumber " ;
                    lcSql = lcSql + "	and pl.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and pl.isincode = tr.isincode " ;
                    lcSql = lcSql + "	left join " ;
                    lcSql = lcSql + "	( " ;
                    // sm reads the standard settling limits of segment EQ with processflag 0 or 1,
                    // joined by segment and ISIN only. Its positive limitpercentagevalue is what
                    // lets an eligible ISIN without a p entry be labelled ISTransaction.
                    lcSql = lcSql + "	select * from globalsm.sism_stand_settinglimit " ;
                    lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                    lcSql = lcSql + "	and segmentcode = 'EQ' " ;
                    lcSql = lcSql + "	and processflag in (0,1) " ;
                    lcSql = lcSql + "	) sm " ;
                    lcSql = lcSql + "	on sm.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and sm.isincode = tr.isincode " ;
                    // ekyc supplies eligiblerepledgevalue for the same account and security. It is
                    // used only by the last fallback arm of Transactionvalue, and nvl turns a
                    // missing row into 0.
                    lcSql = lcSql + "	left join globalmx.sebi_ekyceligiblerepledgevalue ekyc " ;
                    lcSql = lcSql + "	on ekyc.firmnumber = tr.firmnumber  " ;
                    lcSql = lcSql + "	and ekyc.accountnumber = tr.accountnumber  " ;
                    lcSql = lcSql + "	and ekyc.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and ekyc.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and ekyc.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and ekyc.isincode = tr.isincode " ;
                    // This branch takes groups whose Transactiontype is I; the next two branches
                    // repeat the same text for P and B.
                    lcSql = lcSql + "	where a.transactiontype = 'I' " ;
                    // The classification CASE yields a label, and the row is kept only when that
                    // label equals the literal here. Labels such as ISTransaction or
                    // NonPOATransaction fail the comparison and drop the row, so the CASE acts as
                    // a filter rather than as an output column.
                    lcSql = lcSql + "	and 'POATransaction' =  " ;
                    lcSql = lcSql + "	( " ;
                    lcSql = lcSql + "	case  " ;
                    // With tnApplyelmonNormalstk at 0 or 1, a row with no p match enters one of
                    // these two arms. None of their labels is POATransaction, so such a row cannot
                    // survive this branch. A flag of any other value skips both arms and sends
                    // even a row with no p match to the last arm.
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 1 then  " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'  " ;
                    // For an eligible scrip without a p entry, a positive margin price is tested
                    // first, then a positive limit. nvl reads a null as 0, so only positive values
                    // change the label to ISTransaction.
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'  " ;
                    lcSql = lcSql + "	else 'NonPOATransaction' " ;
                    lcSql = lcSql + "	end " ;
                    lcSql = lcSql + "	else " ;
                    // Within this arm, categories other than 'eligible' split in two. Non-eligible
                    // becomes ISTransactionNonEligible or NonPOATransaction according to
                    // tnIncludenoneligible. Everything else, including a null category, becomes
                    // NonPOATransactionNormal or NonPOATransaction according to
                    // tnIncludenormalstk.
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible' " ;
                    lcSql = lcSql + "	then case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	else case when " + tnIncludenormalstk + " = 1 then 'NonPOATransactionNormal' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	end " ;
                    // This arm mirrors the one above for tnApplyelmonNormalstk = 0, except that a
                    // category that is neither eligible nor Non-eligible becomes ISTransaction
                    // whatever tnIncludenormalstk is.
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 0 then    " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then    " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'   " ;
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'   " ;
                    lcSql = lcSql + "	else 'NonPOATransaction'  " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else   " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                    lcSql = lcSql + "	then  case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	else 'ISTransaction'  " ;
                    lcSql = lcSql + "	end   " ;
                    lcSql = lcSql + "	end   " ;
                    // The last arm is reached when p matched, or when the flag is neither 0 nor 1.
                    // A category other than 'eligible', including null, is labelled
                    // POATransactionNormal when tnIncludenormalstk is 1 and POATransaction
                    // otherwise. Example: a Non-eligible scrip with a p entry and
                    // tnIncludenormalstk = 0 gets POATransaction and is returned; with
                    // tnIncludenormalstk = 1 the same row is dropped.
                    lcSql = lcSql + "	else case when c.ScripCategory = 'eligible' then   " ;
                    lcSql = lcSql + "	case when 'dd' = '" + tdPoadate.ToString("dd/MM/yyyy") + "' then 'ISTransaction'   " ;
                    lcSql = lcSql + "	else 'POATransaction' end 	 	  " ;
                    lcSql = lcSql + "	    else case when " + tnIncludenormalstk + " = 1 then 'POATransactionNormal' else 'POATransaction' end " ;
                    lcSql = lcSql + "	    end      " ;
                    lcSql = lcSql + "	end ) " ;

                    // UNION ALL keeps duplicates instead of removing them, so identical rows
                    // coming from different branches or from repeated join matches all reach the
                    // DataTable.
                    lcSql = lcSql + "	union all " ;

                    // The second branch is identical to the first except that it keeps groups
                    // whose Transactiontype is P. Any change to the value or classification logic
                    // has to be repeated in every copy.
                    lcSql = lcSql + "	select a.firmnumber,tr.tradedate,a.accountnumber,a.exchangesegmentcode,a.productcode,a.class2code,a.isincode,c.soldqty,  " ;
                    lcSql = lcSql + "	case  " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                    lcSql = lcSql + "	c.soldqty " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 1 then   " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100   " ;
                    lcSql = lcSql + "    when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) >0 then c.possettledmarginprice else c.soldqty end  " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                    lcSql = lcSql + "	case when p.eligiblepercentage > 0 then  " ;
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) > 0 then c.possettledmarginprice else c.soldqty end   " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100   " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	nvl(ekyc.eligiblerepledgevalue,0)  " ;
                    lcSql = lcSql + "	end as Transactionvalue  " ;
                    lcSql = lcSql + "	from  " ;
                    lcSql = lcSql + "	(	 " ;
                    lcSql = lcSql + "	   select firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,Transactiontype," ;
                    lcSql = lcSql + "	sum(paidkycqty) + sum(negotiatedboardqty) + sum(mtfeligiblequantity) + sum(odmpnormalqty) + sum(odmppledgedqty)  as totalqty " ;
                    lcSql = lcSql + "	from globaldp.dpms_kyootn " ;
                    lcSql = lcSql + "	where firmnumber = :firmnumber" ;
                    lcSql = lcSql + "	and tradedate = to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and (paidkycqty <> 0 or negotiatedboardqty <> 0 or mtfeligiblequantity <> 0 or odmpnormalqty <> 0 or odmppledgedqty <> 0) " ;
                    lcSql = lcSql + "	and productcode = " + tnProductcode.ToString() + "" ;
                    lcSql = lcSql + "	group by firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,Transactiontype" ;
                    lcSql = lcSql + "	) a " ;
                    lcSql = lcSql + "	left join globaldp.dpmr_trans_history tr " ;
                    lcSql = lcSql + "	on tr.firmnumber = a.firmnumber " ;
                    lcSql = lcSql + "	and tr.tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and tr.vardate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and tr.varprocessdate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and a.firmnumber = tr.firmnumber " ;
                    lcSql = lcSql + "	and a.accountnumber = tr.accountnumber " ;
                    lcSql = lcSql + "	and a.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and a.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and a.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and a.isincode = tr.isincode " ;
                    lcSql = lcSql + "	and a.transactiontype = tr.saletype " ;
                    lcSql = lcSql + "	inner join globaldp.dpms_kyoosld c " ;
                    lcSql = lcSql + "	on c.firmnumber = a.firmnumber " ;
                    lcSql = lcSql + "	and c.accountnumber = tr.accountnumber  " ;
                    lcSql = lcSql + "	and c.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and c.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and c.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and c.isincode = tr.isincode  " ;
                    lcSql = lcSql + "	and c.settleno = tr.settleno " ;

                    lcSql = lcSql + "	left join  " ;
                    lcSql = lcSql + "	(  " ;
                    lcSql = lcSql + "	select eligiblepercentage,exchangesegmentcode,isincode from globalst.sist_poaelmon  " ;
                    lcSql = lcSql + "	where segmentcode = 'CM'  " ;
                    lcSql = lcSql + "	and yearcode = (select max(yearcode) from globalsm.simt_symbol_year) " ;
                    lcSql = lcSql + "	and validfrom <= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and validto >= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	) p  " ;
                    lcSql = lcSql + "	on p.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and p.isincode = tr.isincode  " ;
                    lcSql = lcSql + "	left join  " ;
                    lcSql = lcSql + "	(  " ;
                    lcSql = lcSql + "	select firmnumber,exchangesegmentcode, isincode,limitpercentageamount,limitpercentagevalue,haircutpercentage,tradeprice,marginprice, " ;
                    lcSql = lcSql + "	case when priceflag = 0 then tradeprice else marginprice end as Elmonprice  " ;
                    lcSql = lcSql + "	from globalmx.DPMS_ELGMON_PRICE  " ;
                    lcSql = lcSql + "	WHERE FIRMNUMBER = :firmnumber  " ;
                    lcSql = lcSql + "	and tradedate = to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  " ;
                    lcSql = lcSql + "	) pl " ;
                    lcSql = lcSql + "    on pl.firmnumber = tr.firmnumber " ;
                    lcSql = lcSql + "	and pl.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and pl.isincode = tr.isincode " ;
                    lcSql = lcSql + "	left join " ;
                    lcSql = lcSql + "	( " ;
                    lcSql = lcSql + "	select * from globalsm.sism_stand_settinglimit " ;
                    lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                    lcSql = lcSql + "	and segmentcode = 'EQ' " ;
                    lcSql = lcSql + "	and processflag in (0,1) " ;
                    lcSql = lcSql + "	) sm " ;
                    lcSql = lcSql + "	on sm.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and sm.isincode = tr.isincode " ;
                    lcSql = lcSql + "	left join globalmx.sebi_ekyceligiblerepledgevalue ekyc " ;
                    lcSql = lcSql + "	on ekyc.firmnumber = tr.firmnumber  " ;
                    lcSql = lcSql + "	and ekyc.accountnumber = tr.accountnumber  " ;
                    lcSql = lcSql + "	and ekyc.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and ekyc.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and ekyc.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and ekyc.isincode = tr.isincode " ;
                    lcSql = lcSql + "	where a.transactiontype = 'P' " ;
                    lcSql = lcSql + "	and 'POATransaction' =  " ;
                    lcSql = lcSql + "	( " ;
                    lcSql = lcSql + "	case  " ;
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 1 then  " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'  " ;
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'  " ;
                    lcSql = lcSql + "	else 'NonPOATransaction' " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible' " ;
                    lcSql = lcSql + "	then  case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	else  case when " + tnIncludenormalstk + " = 1 then 'NonPOATransactionNormal' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 0 then    " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then    " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'   " ;
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'   " ;
                    lcSql = lcSql + "	else 'NonPOATransaction'  " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else   " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                    lcSql = lcSql + "	then  case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	else  'ISTransaction'  ";
                    lcSql = lcSql + "	end   " ;
                    lcSql = lcSql + "	end   " ;
                    lcSql = lcSql + "	else     " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then  " ;
                    lcSql = lcSql + "	case when 'dd' = '" + tdPoadate.ToString("dd/MM/yyyy") + "' then 'ISTransaction'   " ;
                    lcSql = lcSql + "	else 'POATransaction' end      " ;
                    lcSql = lcSql + "	    else case when " + tnIncludenormalstk + " = 1 then 'POATransactionNormal' else 'POATransaction' end " ;
                    lcSql = lcSql + "	    end     " ;
                    lcSql = lcSql + "	end ) " ;

                    lcSql = lcSql + "	union all " ;

                    // The third branch, for Transactiontype B, reports c.odpledgedqty instead of
                    // c.soldqty. That applies both to the quantity column and to the fallback
                    // quantity inside every Transactionvalue arm.
                    lcSql = lcSql + "	select a.firmnumber,tr.tradedate,a.accountnumber,a.exchangesegmentcode,a.productcode,a.class2code,a.isincode,c.odpledgedqty,  " ;
                    lcSql = lcSql + "	case  " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                    lcSql = lcSql + "	c.odpledgedqty " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 1 then   " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.odpledgedqty end * pl.haircutpercentage / 100   " ;
                    lcSql = lcSql + "    when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) >0 then c.possettledmarginprice else c.odpledgedqty end  " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                    lcSql = lcSql + "	case when p.eligiblepercentage > 0 then  " ;
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) > 0 then c.possettledmarginprice else c.odpledgedqty end   " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.odpledgedqty end * pl.haircutpercentage / 100   " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	nvl(ekyc.eligiblerepledgevalue,0)  " ;
                    lcSql = lcSql + "	end as Transactionvalue  " ;
                    lcSql = lcSql + "	from  " ;
                    lcSql = lcSql + "	(	 " ;
                    // Here the group sums bopledgedqty. The row filter below still tests the same
                    // five quantity columns as the other branches, so a group exists only when one
                    // of those five is non-zero.
                    lcSql = lcSql + "	   select firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode , Transactiontype,sum(bopledgedqty) as totalqty " ;
                    lcSql = lcSql + "	from globaldp.dpms_kyootn " ;
                    lcSql = lcSql + "	where firmnumber = :firmnumber" ;
                    lcSql = lcSql + "	and tradedate = to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and (paidkycqty <> 0 or negotiatedboardqty <> 0 or mtfeligiblequantity <> 0 or odmpnormalqty <> 0 or odmppledgedqty <> 0)  " ;
                    lcSql = lcSql + "	and productcode = " + tnProductcode.ToString() + "" ;
                    lcSql = lcSql + "	group by firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,Transactiontype" ;
                    lcSql = lcSql + "	) a " ;
                    lcSql = lcSql + "	left join globaldp.dpmr_trans_history tr " ;
                    lcSql = lcSql + "	on tr.firmnumber = a.firmnumber " ;
                    lcSql = lcSql + "	and tr.tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and tr.vardate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and tr.varprocessdate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and a.firmnumber = tr.firmnumber " ;
                    lcSql = lcSql + "	and a.accountnumber = tr.accountnumber " ;
                    lcSql = lcSql + "	and a.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and a.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and a.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and a.isincode = tr.isincode " ;
                    lcSql = lcSql + "	and a.transactiontype = tr.saletype " ;
                    lcSql = lcSql + "	inner join globaldp.dpms_kyoosld c " ;
                    lcSql = lcSql + "	on c.firmnumber = a.firmnumber " ;
                    lcSql = lcSql + "	and c.accountnumber = tr.accountnumber  " ;
                    lcSql = lcSql + "	and c.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and c.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and c.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and c.isincode = tr.isincode  " ;
                    lcSql = lcSql + "	and c.settleno = tr.settleno " ;

                    lcSql = lcSql + "	left join  " ;
                    lcSql = lcSql + "	(  " ;
                    lcSql = lcSql + "	select eligiblepercentage,exchangesegmentcode,isincode from globalst.sist_poaelmon  " ;
                    lcSql = lcSql + "	where segmentcode = 'CM'  " ;
                    lcSql = lcSql + "	and yearcode = (select max(yearcode) from globalsm.simt_symbol_year) " ;
                    lcSql = lcSql + "	and validfrom <= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and validto >= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	) p  " ;
                    lcSql = lcSql + "	on p.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and p.isincode = tr.isincode  " ;
                    lcSql = lcSql + "	left join  " ;
                    lcSql = lcSql + "	(  " ;
                    lcSql = lcSql + "	select firmnumber,exchangesegmentcode, isincode,limitpercentageamount,limitpercentagevalue,haircutpercentage,tradeprice,marginprice, " ;
                    lcSql = lcSql + "	case when priceflag = 0 then tradeprice else marginprice end as Elmonprice  " ;
                    lcSql = lcSql + "	from globalmx.DPMS_ELGMON_PRICE  " ;
                    lcSql = lcSql + "	WHERE FIRMNUMBER = :firmnumber  " ;
                    lcSql = lcSql + "	and tradedate = to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  " ;
                    lcSql = lcSql + "	) pl " ;
                    lcSql = lcSql + "    on pl.firmnumber = tr.firmnumber " ;
                    lcSql = lcSql + "	and pl.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and pl.isincode = tr.isincode " ;
                    lcSql = lcSql + "	left join " ;
                    lcSql = lcSql + "	( " ;
                    lcSql = lcSql + "	select * from globalsm.sism_stand_settinglimit " ;
                    lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                    lcSql = lcSql + "	and segmentcode = 'EQ' " ;
                    lcSql = lcSql + "	and processflag in (0,1) " ;
                    lcSql = lcSql + "	) sm " ;
                    lcSql = lcSql + "	on sm.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and sm.isincode = tr.isincode " ;
                    lcSql = lcSql + "	left join globalmx.sebi_ekyceligiblerepledgevalue ekyc " ;
                    lcSql = lcSql + "	on ekyc.firmnumber = tr.firmnumber  " ;
                    lcSql = lcSql + "	and ekyc.accountnumber = tr.accountnumber  " ;
                    lcSql = lcSql + "	and ekyc.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and ekyc.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and ekyc.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and ekyc.isincode = tr.isincode " ;
                    lcSql = lcSql + "	where a.transactiontype = 'B' " ;
                    lcSql = lcSql + "	and 'POATransaction' =  " ;
                    lcSql = lcSql + "	( " ;
                    lcSql = lcSql + "	case  " ;
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 1 then  " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'  " ;
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'  " ;
                    lcSql = lcSql + "	else 'NonPOATransaction' " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible' " ;
                    lcSql = lcSql + "	then  case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	else case when " + tnIncludenormalstk + " = 1 then 'NonPOATransactionNormal' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 0 then    " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then    " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'   " ;
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'   " ;
                    lcSql = lcSql + "	else 'NonPOATransaction'  " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else   " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                    lcSql = lcSql + "	then  case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	else  'ISTransaction'  " ;
                    lcSql = lcSql + "	end   " ;
                    lcSql = lcSql + "	end   " ;
                    lcSql = lcSql + "	else     " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then  " ;
                    lcSql = lcSql + "	case when 'dd' = '" + tdPoadate.ToString("dd/MM/yyyy") + "' then 'ISTransaction'   " ;
                    lcSql = lcSql + "	else 'POATransaction' end      " ;
                    lcSql = lcSql + "	    else case when " + tnIncludenormalstk + " = 1 then 'POATransactionNormal' else 'POATransaction' end " ;
                    lcSql = lcSql + "	        end     " ;
                    lcSql = lcSql + "	end ) " ;

                    // The three non-eligible branches are added only when tnIncludenoneligible is
                    // exactly 1. They repeat the I, P and B sources and joins, but use the MTF
                    // settling limit table and keep rows labelled POATransactionNonEligible.
                    if (tnIncludenoneligible == 1)
                    {
                        lcSql = lcSql + " union all" ;
                        // The column order and types match the first branch, as UNION ALL
                        // requires, and the quantity lands under the first branch's soldqty name.
                        lcSql = lcSql + "	select a.firmnumber,tr.tradedate,a.accountnumber,a.exchangesegmentcode,a.productcode,a.class2code,a.isincode,c.soldqty, " ;
                        lcSql = lcSql + "	case  " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                        lcSql = lcSql + "	c.soldqty " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100 " ;
                        lcSql = lcSql + "    when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 0 then " ;
                        lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) >0 then c.possettledmarginprice else c.soldqty end  " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 1 then " ;
                        lcSql = lcSql + "	case when p.eligiblepercentage > 0 then " ;
                        lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) > 0 then c.possettledmarginprice else c.soldqty end " ;
                        lcSql = lcSql + "	else  " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100 " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else  " ;
                        lcSql = lcSql + "	nvl(ekyc.eligiblerepledgevalue,0)  " ;
                        lcSql = lcSql + "	end as Transactionvalue  " ;
                        lcSql = lcSql + "	from  " ;
                        lcSql = lcSql + "	(	 " ;
                        lcSql = lcSql + "	select firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode  ,Transactiontype," ;
                        lcSql = lcSql + "	sum(paidkycqty) + sum(negotiatedboardqty) + sum(mtfeligiblequantity) + sum(odmpnormalqty) + sum(odmppledgedqty) as totalqty  ";
                        lcSql = lcSql + "	from globaldp.dpms_kyootn " ;
                        lcSql = lcSql + "	where firmnumber = :firmnumber" ;
                        lcSql = lcSql + "	and tradedate = to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and (paidkycqty <> 0 or negotiatedboardqty <> 0 or mtfeligiblequantity <> 0 or odmpnormalqty <> 0 or odmppledgedqty <> 0) " ;
                        lcSql = lcSql + "	and productcode = " + tnProductcode.ToString() + "" ;
                        lcSql = lcSql + "	group by firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode  ,Transactiontype" ;
                        lcSql = lcSql + "	) a " ;
                        lcSql = lcSql + "	left join globaldp.dpmr_trans_history tr " ;
                        lcSql = lcSql + "	on tr.firmnumber = a.firmnumber " ;
                        lcSql = lcSql + "	and tr.tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and tr.vardate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and tr.varprocessdate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and a.firmnumber = tr.firmnumber " ;
                        lcSql = lcSql + "	and a.accountnumber = tr.accountnumber " ;
                        lcSql = lcSql + "	and a.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and a.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and a.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and a.isincode = tr.isincode " ;
                        lcSql = lcSql + "	and a.transactiontype = tr.saletype " ;
                        lcSql = lcSql + "	inner join globaldp.dpms_kyoosld c " ;
                        lcSql = lcSql + "	on c.firmnumber = a.firmnumber " ;
                        lcSql = lcSql + "	and c.accountnumber = tr.accountnumber  " ;
                        lcSql = lcSql + "	and c.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and c.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and c.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and c.isincode = tr.isincode  " ;
                        lcSql = lcSql + "	and c.settleno = tr.settleno " ;

                        lcSql = lcSql + "	left join  " ;
                        lcSql = lcSql + "	(  " ;
                        lcSql = lcSql + "	select eligiblepercentage,exchangesegmentcode,isincode from globalst.sist_poaelmon  " ;
                        lcSql = lcSql + "	where segmentcode = 'CM'  " ;
                        lcSql = lcSql + "	and yearcode = (select max(yearcode) from globalsm.simt_symbol_year) " ;
                        lcSql = lcSql + "	and validfrom <= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and validto >= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	) p  " ;
                        lcSql = lcSql + "	on p.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and p.isincode = tr.isincode  " ;
                        lcSql = lcSql + "	left join  " ;
                        lcSql = lcSql + "	(  " ;
                        lcSql = lcSql + "	select firmnumber,exchangesegmentcode, isincode,limitpercentageamount,limitpercentagevalue,haircutpercentage,tradeprice,marginprice, " ;
                        lcSql = lcSql + "	case when priceflag = 0 then tradeprice else marginprice end as Elmonprice  " ;
                        lcSql = lcSql + "	from globalmx.DPMS_ELGMON_PRICE  " ;
                        lcSql = lcSql + "	WHERE FIRMNUMBER = :firmnumber  " ;
                        lcSql = lcSql + "	and tradedate = to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  " ;
                        lcSql = lcSql + "	) pl " ;
                        lcSql = lcSql + "    on pl.firmnumber = tr.firmnumber " ;
                        lcSql = lcSql + "	and pl.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and pl.isincode = tr.isincode " ;
                        lcSql = lcSql + "	left join " ;
                        lcSql = lcSql + "	( " ;
                        // Unlike the earlier branches, sm here reads sism_stand_mtf_settinglimit,
                        // so the limitpercentagevalue tests in this branch and its two copies use
                        // those limits.
                        lcSql = lcSql + "	select * from globalsm.sism_stand_mtf_settinglimit " ;
                        lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                        lcSql = lcSql + "	and segmentcode = 'EQ' " ;
                        lcSql = lcSql + "	and processflag in (0,1) " ;
                        lcSql = lcSql + "	) sm " ;
                        lcSql = lcSql + "	on sm.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and sm.isincode = tr.isincode " ;
                        lcSql = lcSql + "	left join globalmx.sebi_ekyceligiblerepledgevalue ekyc " ;
                        lcSql = lcSql + "	on ekyc.firmnumber = tr.firmnumber  " ;
                        lcSql = lcSql + "	and ekyc.accountnumber = tr.accountnumber  " ;
                        lcSql = lcSql + "	and ekyc.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and ekyc.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and ekyc.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and ekyc.isincode = tr.isincode " ;
                        lcSql = lcSql + "	where a.transactiontype = 'I' " ;
                        // What survives here, with tnApplyelmonNormalstk at 0 or 1. Without a p
                        // match, an eligible scrip with no positive marginprice and no positive
                        // limit is kept. With the flag at 1, a category that is neither eligible
                        // nor Non-eligible is also kept when tnIncludenormalstk is 0. With a p
                        // match, a category other than 'eligible' is kept when tnIncludenormalstk
                        // is 0. A Non-eligible scrip without p is labelled
                        // ISTransactionNonEligible and dropped.
                        lcSql = lcSql + "	and 'POATransactionNonEligible' =  " ;
                        lcSql = lcSql + "	( " ;
                        lcSql = lcSql + "	case  " ;
                        lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 1 then  " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	else 'POATransactionNonEligible' " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible' " ;
                        lcSql = lcSql + "	then 'ISTransactionNonEligible' " ;
                        lcSql = lcSql + "	else case when " + tnIncludenormalstk + " = 1 then 'NonPOATransactionNormal' else 'POATransactionNonEligible' end " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 0 then    " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then    " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransactionNonEligible'   " ;
                        lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransactionNonEligible'   " ;
                        lcSql = lcSql + "	else 'POATransactionNonEligible'  " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else   " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                        // In the flag-0 arm both outcomes are ISTransactionNonEligible. Every row
                        // with no p match that is not 'eligible' is therefore dropped here,
                        // whatever its category.
                        lcSql = lcSql + "	then 'ISTransactionNonEligible'   " ;
                        lcSql = lcSql + "	else 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	end   " ;
                        lcSql = lcSql + "	end   " ;
                        lcSql = lcSql + "	else     " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then  " ;
                        lcSql = lcSql + "	case when 'dd' = '" + tdPoadate.ToString("dd/MM/yyyy") + "' then 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	else 'POATransactionNonEligible' end 	   " ;
                        // With p matched, tnIncludenormalstk = 1 labels other categories
                        // POATransactionNormal. That label differs from POATransactionNonEligible,
                        // so those rows drop out of this branch.
                        lcSql = lcSql + "	    else case when " + tnIncludenormalstk + " = 1 then 'POATransactionNormal' else 'POATransactionNonEligible' end " ;
                        lcSql = lcSql + "	    end      " ;
                        lcSql = lcSql + "	end ) " ;

                        lcSql = lcSql + "	union all " ;

                        // The fifth branch is the P copy of the non-eligible branch above, with
                        // the same MTF limit table and the same labels.
                        lcSql = lcSql + "	select a.firmnumber,tr.tradedate,a.accountnumber,a.exchangesegmentcode,a.productcode,a.class2code,a.isincode,c.soldqty, " ;
                        lcSql = lcSql + "	case  " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                        lcSql = lcSql + "	c.soldqty " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 1 then   " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100   " ;
                        lcSql = lcSql + "    when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                        lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) >0 then c.possettledmarginprice else c.soldqty end  " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                        lcSql = lcSql + "	case when p.eligiblepercentage > 0 then  " ;
                        lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) > 0 then c.possettledmarginprice else c.soldqty end   " ;
                        lcSql = lcSql + "	else  " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100   " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else  " ;
                        lcSql = lcSql + "	nvl(ekyc.eligiblerepledgevalue,0)  " ;
                        lcSql = lcSql + "	end as Transactionvalue  " ;
                        lcSql = lcSql + "	from  " ;
                        lcSql = lcSql + "	(	 " ;
                        lcSql = lcSql + "	select firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,Transactiontype," ;
                        lcSql = lcSql + "	sum(paidkycqty) + sum(negotiatedboardqty) + sum(mtfeligiblequantity) + sum(odmpnormalqty) + sum(odmppledgedqty)  as totalqty   ";
                        lcSql = lcSql + "	from globaldp.dpms_kyootn " ;
                        lcSql = lcSql + "	where firmnumber = :firmnumber" ;
                        lcSql = lcSql + "	and tradedate = to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and (paidkycqty <> 0 or negotiatedboardqty <> 0 or mtfeligiblequantity <> 0 or odmpnormalqty <> 0 or odmppledgedqty <> 0) " ;
                        lcSql = lcSql + "	and productcode = " + tnProductcode.ToString() + "" ;
                        lcSql = lcSql + "	group by firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,Transactiontype" ;
                        lcSql = lcSql + "	) a " ;
                        lcSql = lcSql + "	left join globaldp.dpmr_trans_history tr " ;
                        lcSql = lcSql + "	on tr.firmnumber = a.firmnumber " ;
                        lcSql = lcSql + "	and tr.tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and tr.vardate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and tr.varprocessdate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and a.firmnumber = tr.firmnumber " ;
                        lcSql = lcSql + "	and a.accountnumber = tr.accountnumber " ;
                        lcSql = lcSql + "	and a.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and a.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and a.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and a.isincode = tr.isincode " ;
                        lcSql = lcSql + "	and a.transactiontype = tr.saletype " ;
                        lcSql = lcSql + "	inner join globaldp.dpms_kyoosld c " ;
                        lcSql = lcSql + "	on c.firmnumber = a.firmnumber " ;
                        lcSql = lcSql + "	and c.accountnumber = tr.accountnumber  " ;
                        lcSql = lcSql + "	and c.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and c.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and c.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and c.isincode = tr.isincode  " ;
                        lcSql = lcSql + "	and c.settleno = tr.settleno " ;

                        lcSql = lcSql + "	left join  " ;
                        lcSql = lcSql + "	(  " ;
                        lcSql = lcSql + "	select eligiblepercentage,exchangesegmentcode,isincode from globalst.sist_poaelmon  " ;
                        lcSql = lcSql + "	where segmentcode = 'CM'  " ;
                        lcSql = lcSql + "	and yearcode = (select max(yearcode) from globalsm.simt_symbol_year) " ;
                        lcSql = lcSql + "	and validfrom <= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and validto >= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	) p  " ;
                        lcSql = lcSql + "	on p.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and p.isincode = tr.isincode  " ;
                        lcSql = lcSql + "	left join  " ;
                        lcSql = lcSql + "	(  " ;
                        lcSql = lcSql + "	select firmnumber,exchangesegmentcode, isincode,limitpercentageamount,limitpercentagevalue,haircutpercentage,tradeprice,marginprice, " ;
                        lcSql = lcSql + "	case when priceflag = 0 then tradeprice else marginprice end as Elmonprice  " ;
                        lcSql = lcSql + "	from globalmx.DPMS_ELGMON_PRICE  " ;
                        lcSql = lcSql + "	WHERE FIRMNUMBER = :firmnumber  " ;
                        lcSql = lcSql + "	and tradedate = to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  " ;
                        lcSql = lcSql + "	) pl " ;
                        lcSql = lcSql + "    on pl.firmnumber = tr.firmnumber " ;
                        lcSql = lcSql + "	and pl.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and pl.isincode = tr.isincode " ;
                        lcSql = lcSql + "	left join " ;
                        lcSql = lcSql + "	( " ;
                        lcSql = lcSql + "	select * from globalsm.sism_stand_mtf_settinglimit " ;
                        lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                        lcSql = lcSql + "	and segmentcode = 'EQ' " ;
                        lcSql = lcSql + "	and processflag in (0,1) " ;
                        lcSql = lcSql + "	) sm " ;
                        lcSql = lcSql + "	on sm.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and sm.isincode = tr.isincode " ;
                        lcSql = lcSql + "	left join globalmx.sebi_ekyceligiblerepledgevalue ekyc " ;
                        lcSql = lcSql + "	on ekyc.firmnumber = tr.firmnumber  " ;
                        lcSql = lcSql + "	and ekyc.accountnumber = tr.accountnumber  " ;
                        lcSql = lcSql + "	and ekyc.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and ekyc.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and ekyc.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and ekyc.isincode = tr.isincode " ;
                        lcSql = lcSql + "	where a.transactiontype = 'P' " ;
                        lcSql = lcSql + "	and 'POATransactionNonEligible' =  " ;
                        lcSql = lcSql + "	( " ;
                        lcSql = lcSql + "	case  " ;
                        lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 1 then  " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	else 'POATransactionNonEligible' " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible' " ;
                        lcSql = lcSql + "	then 'ISTransactionNonEligible' " ;
                        lcSql = lcSql + "	else case when " + tnIncludenormalstk + " = 1 then 'NonPOATransactionNormal' else 'POATransactionNonEligible' end " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 0 then    " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then    " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransactionNonEligible'   " ;
                        lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransactionNonEligible'   " ;
                        lcSql = lcSql + "	else 'POATransactionNonEligible'  " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else   " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                        lcSql = lcSql + "	then 'ISTransactionNonEligible'   " ;
                        lcSql = lcSql + "	else 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	end   " ;
                        lcSql = lcSql + "	end   " ;
                        lcSql = lcSql + "	else     " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then  " ;
                        lcSql = lcSql + "	case when 'dd' = '" + tdPoadate.ToString("dd/MM/yyyy") + "' then 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	else 'POATransactionNonEligible' end 	   " ;
                        lcSql = lcSql + "	    else case when " + tnIncludenormalstk + " = 1 then 'POATransactionNormal' else 'POATransactionNonEligible' end " ;
                        lcSql = lcSql + "	    end     " ;
                        lcSql = lcSql + "	end ) " ;

                        lcSql = lcSql + "	union all " ;


                        // The sixth branch is the B copy. It reports c.odpledgedqty, but unlike
                        // the third branch its source sums the five quantity columns rather than
                        // bopledgedqty.
                        lcSql = lcSql + "	select a.firmnumber,tr.tradedate,a.accountnumber,a.exchangesegmentcode,a.productcode,a.class2code,a.isincode,c.odpledgedqty, " ;
                        lcSql = lcSql + "	case  " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                        lcSql = lcSql + "	c.odpledgedqty " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.odpledgedqty end * pl.haircutpercentage / 100   " ;
                        lcSql = lcSql + "    when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                        lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) >0 then c.possettledmarginprice else c.odpledgedqty end  " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                        lcSql = lcSql + "	case when p.eligiblepercentage > 0 then  " ;
                        lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) > 0 then c.possettledmarginprice else c.odpledgedqty end   " ;
                        lcSql = lcSql + "	else  " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.odpledgedqty end * pl.haircutpercentage / 100  " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else  " ;
                        lcSql = lcSql + "	nvl(ekyc.eligiblerepledgevalue,0)  " ;
                        lcSql = lcSql + "	end as Transactionvalue  " ;
                        lcSql = lcSql + "	from  " ;
                        lcSql = lcSql + "	(	 " ;
                        lcSql = lcSql + "	select firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode   ,Transactiontype," ;
                        lcSql = lcSql + "	sum(paidkycqty) + sum(negotiatedboardqty) + sum(mtfeligiblequantity) + sum(odmpnormalqty) + sum(odmppledgedqty)  as totalqty  ";
                        lcSql = lcSql + "	from globaldp.dpms_kyootn " ;
                        lcSql = lcSql + "	where firmnumber = :firmnumber" ;
                        lcSql = lcSql + "	and tradedate = to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and (paidkycqty <> 0 or negotiatedboardqty <> 0 or mtfeligiblequantity <> 0 or odmpnormalqty <> 0 or odmppledgedqty <> 0) " ;
                        lcSql = lcSql + "	and productcode = " + tnProductcode.ToString() + "" ;
                        lcSql = lcSql + "	group by firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode   ,Transactiontype" ;
                        lcSql = lcSql + "	) a " ;
                        lcSql = lcSql + "	left join globaldp.dpmr_trans_history tr " ;
                        lcSql = lcSql + "	on tr.firmnumber = a.firmnumber " ;
                        lcSql = lcSql + "	and tr.tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and tr.vardate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and tr.varprocessdate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and a.firmnumber = tr.firmnumber " ;
                        lcSql = lcSql + "	and a.accountnumber = tr.accountnumber " ;
                        lcSql = lcSql + "	and a.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and a.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and a.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and a.isincode = tr.isincode " ;
                        lcSql = lcSql + "	and a.transactiontype = tr.saletype " ;
                        lcSql = lcSql + "	inner join globaldp.dpms_kyoosld c " ;
                        lcSql = lcSql + "	on c.firmnumber = a.firmnumber " ;
                        lcSql = lcSql + "	and c.accountnumber = tr.accountnumber  " ;
                        lcSql = lcSql + "	and c.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and c.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and c.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and c.isincode = tr.isincode  " ;
                        lcSql = lcSql + "	and c.settleno = tr.settleno " ;

                        lcSql = lcSql + "	left join  " ;
                        lcSql = lcSql + "	(  " ;
                        lcSql = lcSql + "	select eligiblepercentage,exchangesegmentcode,isincode from globalst.sist_poaelmon  " ;
                        lcSql = lcSql + "	where segmentcode = 'CM'  " ;
                        lcSql = lcSql + "	and yearcode = (select max(yearcode) from globalsm.simt_symbol_year) " ;
                        lcSql = lcSql + "	and validfrom <= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and validto >= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	) p  " ;
                        lcSql = lcSql + "	on p.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and p.isincode = tr.isincode  " ;
                        lcSql = lcSql + "	left join  " ;
                        lcSql = lcSql + "	(  " ;
                        lcSql = lcSql + "	select firmnumber,exchangesegmentcode, isincode,limitpercentageamount,limitpercentagevalue,haircutpercentage,tradeprice,marginprice, " ;
                        lcSql = lcSql + "	case when priceflag = 0 then tradeprice else marginprice end as Elmonprice  " ;
                        lcSql = lcSql + "	from globalmx.DPMS_ELGMON_PRICE  " ;
                        lcSql = lcSql + "	WHERE FIRMNUMBER = :firmnumber  " ;
                        lcSql = lcSql + "	and tradedate = to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  " ;
                        lcSql = lcSql + "	) pl " ;
                        lcSql = lcSql + "    on pl.firmnumber = tr.firmnumber " ;
                        lcSql = lcSql + "	and pl.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and pl.isincode = tr.isincode " ;
                        lcSql = lcSql + "	left join " ;
                        lcSql = lcSql + "	( " ;
                        lcSql = lcSql + "	select * from globalsm.sism_stand_mtf_settinglimit " ;
                        lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                        lcSql = lcSql + "	and segmentcode = 'EQ' " ;
                        lcSql = lcSql + "	and processflag in (0,1) " ;
                        lcSql = lcSql + "	) sm " ;
                        lcSql = lcSql + "	on sm.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and sm.isincode = tr.isincode " ;
                        lcSql = lcSql + "	left join globalmx.sebi_ekyceligiblerepledgevalue ekyc " ;
                        lcSql = lcSql + "	on ekyc.firmnumber = tr.firmnumber  " ;
                        lcSql = lcSql + "	and ekyc.accountnumber = tr.accountnumber  " ;
                        lcSql = lcSql + "	and ekyc.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and ekyc.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and ekyc.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and ekyc.isincode = tr.isincode " ;
                        lcSql = lcSql + "	where a.transactiontype = 'B' " ;
                        lcSql = lcSql + "	and 'POATransactionNonEligible' =  " ;
                        lcSql = lcSql + "	( " ;
                        lcSql = lcSql + "	case  " ;
                        lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 1 then  " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	else 'POATransactionNonEligible' " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible' " ;
                        lcSql = lcSql + "	then 'ISTransactionNonEligible' " ;
                        lcSql = lcSql + "	else case when " + tnIncludenormalstk + " = 1 then 'NonPOATransactionNormal' else 'POATransactionNonEligible' end " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 0 then    " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then    " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransactionNonEligible'   " ;
                        lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransactionNonEligible'   " ;
                        lcSql = lcSql + "	else 'POATransactionNonEligible'  " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else   " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                        lcSql = lcSql + "	then 'ISTransactionNonEligible'   " ;
                        lcSql = lcSql + "	else 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	end   " ;
                        lcSql = lcSql + "	end   " ;
                        lcSql = lcSql + "	else     " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then  " ;
                        lcSql = lcSql + "	case when 'dd' = '" + tdPoadate.ToString("dd/MM/yyyy") + "' then 'ISTransactionNonEligible'  " ;
                        lcSql = lcSql + "	else 'POATransactionNonEligible' end 	   " ;
                        lcSql = lcSql + "	    else case when " + tnIncludenormalstk + " = 1 then 'POATransactionNormal' else 'POATransactionNonEligible' end " ;
                        lcSql = lcSql + "	    end     " ;
                        lcSql = lcSql + "	end ) " ;
                    }
                    
                    // The pledge branch is always added. It reads pledge transactions over a date
                    // range rather than one day, groups them by pledge type, and uses
                    // dpmr_pledge_release as tr.
                    lcSql = lcSql + "	union all " ;
                    
                    // The quantity column here is the group total a.totalqty. The value arms below
                    // use totalqty as their fallback, so with the flag at 0 and
                    // applyeligiblemargin 0, Transactionvalue equals the reported quantity.
                    lcSql = lcSql + "	select a.firmnumber,tr.tradedate,a.accountnumber,a.exchangesegmentcode,a.productcode,a.class2code,a.isincode, a.totalqty, " ;
                    lcSql = lcSql + "	case  " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                    lcSql = lcSql + "	totalqty " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else totalqty end * pl.haircutpercentage / 100   " ;
                    lcSql = lcSql + "    when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) >0 then c.possettledmarginprice else totalqty end  " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                    lcSql = lcSql + "	case when p.eligiblepercentage > 0 then  " ;
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) > 0 then c.possettledmarginprice else totalqty end   " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else totalqty end * pl.haircutpercentage / 100   " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	nvl(ekyc.eligiblerepledgevalue,0)  " ;
                    lcSql = lcSql + "	end as Transactionvalue  " ;
                    lcSql = lcSql + "	from " ;
                    lcSql = lcSql + "	( " ;
                    // Groups are keyed by isinpledgedtype instead of Transactiontype, and totalqty
                    // is sum(tradevalue), not a sum of the quantity columns used by the earlier
                    // branches.
                    lcSql = lcSql + "	select firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,isinpledgedtype, " ;
                    lcSql = lcSql + "	sum(tradevalue) as totalqty    " ;
                    lcSql = lcSql + "	from globaldp.dpms_kyootn " ;
                    lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                    // Both ends of the window are inclusive: rows traded from tdVardate through
                    // tdTransactiondate. If tdVardate is later than tdTransactiondate, no row
                    // qualifies and the branch adds nothing.
                    lcSql = lcSql + "	and tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  " ;
                    lcSql = lcSql + "	and tradedate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and (paidkycqty <> 0 or negotiatedboardqty <> 0 or mtfeligiblequantity <> 0 or odmpnormalqty <> 0 or odmppledgedqty <> 0)  " ;
                    // Only trans codes PLPA and PLUN are read here; the same two codes select the
                    // daily positions at the end of the query.
                    lcSql = lcSql + "	and trans in ('PLPA','PLUN') " ;
                    lcSql = lcSql + "	and productcode = " + tnProductcode.ToString() + " " ;
                    lcSql = lcSql + "	group by firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,isinpledgedtype " ;
                    lcSql = lcSql + "	) a " ;
                    // tr here is the pledge release table, bounded by the same inclusive trade
                    // date window and a varprocessdate on or after tdVardate. It is matched on the
                    // group's security keys and on pledgetype equal to isinpledgedtype, and c is
                    // still joined through its settleno.
                    lcSql = lcSql + "	left join globaldp.dpmr_pledge_release tr " ;
                    lcSql = lcSql + "	on tr.firmnumber = a.firmnumber " ;
                    lcSql = lcSql + "	and tr.tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and tr.tradedate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and tr.varprocessdate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and a.firmnumber = tr.firmnumber " ;
                    lcSql = lcSql + "	and a.accountnumber = tr.accountnumber " ;
                    lcSql = lcSql + "	and a.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and a.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and a.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and a.isincode = tr.isincode " ;
                    lcSql = lcSql + "	and a.isinpledgedtype = tr.pledgetype " ;
                    lcSql = lcSql + "	inner join globaldp.dpms_kyoosld c " ;
                    lcSql = lcSql + "	on c.firmnumber = a.firmnumber " ;
                    lcSql = lcSql + "	and c.accountnumber = tr.accountnumber  " ;
                    lcSql = lcSql + "	and c.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and c.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and c.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and c.isincode = tr.isincode  " ;
                    lcSql = lcSql + "	and c.settleno = tr.settleno " ;

                    lcSql = lcSql + "	left join  " ;
                    lcSql = lcSql + "	(  " ;
                    lcSql = lcSql + "	select eligiblepercentage,exchangesegmentcode,isincode from globalst.sist_poaelmon  " ;
                    lcSql = lcSql + "	where segmentcode = 'CM'  " ;
                    lcSql = lcSql + "	and yearcode = (select max(yearcode) from globalsm.simt_symbol_year) " ;
                    lcSql = lcSql + "	and validfrom <= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and validto >= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	) p  " ;
                    lcSql = lcSql + "	on p.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and p.isincode = tr.isincode  " ;
                    lcSql = lcSql + "	left join  " ;
                    lcSql = lcSql + "	(  " ;
                    lcSql = lcSql + "	select firmnumber,exchangesegmentcode, isincode,limitpercentageamount,limitpercentagevalue,haircutpercentage,tradeprice,marginprice, " ;
                    lcSql = lcSql + "	case when priceflag = 0 then tradeprice else marginprice end as Elmonprice  " ;
                    lcSql = lcSql + "	from globalmx.DPMS_ELGMON_PRICE  " ;
                    lcSql = lcSql + "	WHERE FIRMNUMBER = :firmnumber  " ;
                    lcSql = lcSql + "	and tradedate = to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  " ;
                    lcSql = lcSql + "	) pl " ;
                    lcSql = lcSql + "    on pl.firmnumber = tr.firmnumber " ;
                    lcSql = lcSql + "	and pl.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and pl.isincode = tr.isincode " ;
                    lcSql = lcSql + "	left join " ;
                    lcSql = lcSql + "	( " ;
                    lcSql = lcSql + "	select * from globalsm.sism_stand_settinglimit " ;
                    lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                    lcSql = lcSql + "	and segmentcode = 'EQ' " ;
                    lcSql = lcSql + "	and processflag in (0,1) " ;
                    lcSql = lcSql + "	) sm " ;
                    lcSql = lcSql + "	on sm.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and sm.isincode = tr.isincode " ;
                    lcSql = lcSql + "	left join globalmx.sebi_ekyceligiblerepledgevalue ekyc " ;
                    lcSql = lcSql + "	on ekyc.firmnumber = tr.firmnumber  " ;
                    lcSql = lcSql + "	and ekyc.accountnumber = tr.accountnumber  " ;
                    lcSql = lcSql + "	and ekyc.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and ekyc.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and ekyc.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and ekyc.isincode = tr.isincode " ;
                    // Only groups with isinpledgedtype 1 are returned by this branch, and the
                    // pledge type match above means only release rows of that type join.
                    lcSql = lcSql + "	where a.isinpledgedtype = 1 " ;
                    lcSql = lcSql + "	and 'POATransaction' =  " ;
                    lcSql = lcSql + "	( " ;
                    lcSql = lcSql + "	case  " ;
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 1 then  " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'  " ;
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'  " ;
                    lcSql = lcSql + "	else 'NonPOATransaction' " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible' " ;
                    lcSql = lcSql + "	then  " ;
                    lcSql = lcSql + "	case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	case when " + tnIncludenormalstk + " = 1 then 'NonPOATransactionNormal' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 0 then    " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then    " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'   " ;
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'   " ;
                    lcSql = lcSql + "	else 'NonPOATransaction'  " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else   " ;
                    // The C# flag chooses the text of the Non-eligible label in the flag-0 arm:
                    // tnIncludenoneligible = 1 writes ISTransactionNonEligible, and any other
                    // value writes NonPOATransaction. Neither label is POATransaction, so such a
                    // row is left out either way.
                    if (tnIncludenoneligible == 1)
                    {
                        lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                        lcSql = lcSql + "	then 'ISTransactionNonEligible'    " ;
                    }
                    else
                    {
                        lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                        lcSql = lcSql + "	then 'NonPOATransaction'    " ;
                    }
                    lcSql = lcSql + "	else 'ISTransaction'  " ;
                    lcSql = lcSql + "	end   " ;
                    lcSql = lcSql + "	end   " ;
                    lcSql = lcSql + "	else     " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then  " ;
                    lcSql = lcSql + "	case when 'dd' = '" + tdPoadate.ToString("dd/MM/yyyy") + "' then 'ISTransaction'   " ;
                    lcSql = lcSql + "	else 'POATransaction' end           " ;
                    // The flag is tested in C# before the text is written. With tnIncludenormalstk
                    // = 1 the SQL contains 'when 1 = 1', so every non-eligible or other category
                    // with a p match is labelled POATransactionNormal and dropped. With any other
                    // value the label is the literal POATransaction and the row is kept.
                    if (tnIncludenormalstk == 1)
                    {
                        lcSql = lcSql + "	    else case when " + tnIncludenormalstk + " = 1 then 'POATransactionNormal' else 'POATransaction' end " ;
                    }
                    else
                    {
                        lcSql = lcSql + "	    else 'POATransaction' " ;
                    }
                    lcSql = lcSql + "	    end     " ;
                    lcSql = lcSql + "	end )  " ;

                    // The repledge branch is added only when tnIncluderepledge is exactly 1. It
                    // reads the same pledge sources and joins as the branch above, but keeps rows
                    // labelled RTransaction and reports c.soldqty as the quantity.
                    if (tnIncluderepledge == 1)
                    {
                        lcSql = lcSql + " union all " ;
                        lcSql = lcSql + "	select a.firmnumber,tr.tradedate,a.accountnumber,a.exchangesegmentcode,a.productcode,a.class2code,a.isincode,c.soldqty, " ;
                        lcSql = lcSql + "	case  " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                        lcSql = lcSql + "	c.soldqty " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100   " ;
                        lcSql = lcSql + "    when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                        lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) >0 then c.possettledmarginprice else c.soldqty end  " ;
                        lcSql = lcSql + "	when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                        lcSql = lcSql + "	case when p.eligiblepercentage > 0 then  " ;
                        lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) > 0 then c.possettledmarginprice else c.soldqty end   " ;
                        lcSql = lcSql + "	else  " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100   " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else  " ;
                        lcSql = lcSql + "	nvl(ekyc.eligiblerepledgevalue,0)  " ;
                        lcSql = lcSql + "	end as Transactionvalue  " ;
                        lcSql = lcSql + "	from " ;
                        lcSql = lcSql + "	( " ;
                        // As in the pledge branch, the group sums tradevalue per pledge type over
                        // the inclusive date window and uses the standard settling limits, not the
                        // MTF ones.
                        lcSql = lcSql + "	select firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,isinpledgedtype, " ;
                        lcSql = lcSql + "	sum(tradevalue) as totalqty    " ;
                        lcSql = lcSql + "	from globaldp.dpms_kyootn " ;
                        lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                        lcSql = lcSql + "	and tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  " ;
                        lcSql = lcSql + "	and tradedate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and (paidkycqty <> 0 or negotiatedboardqty <> 0 or mtfeligiblequantity <> 0 or odmpnormalqty <> 0 or odmppledgedqty <> 0)  " ;
                        lcSql = lcSql + "	and trans in ('PLPA','PLUN') " ;
                        lcSql = lcSql + "	and productcode = " + tnProductcode.ToString() + " " ;
                        lcSql = lcSql + "	group by firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,isinpledgedtype " ;
                        lcSql = lcSql + "	) a " ;
                        lcSql = lcSql + "	left join globaldp.dpmr_pledge_release tr " ;
                        lcSql = lcSql + "	on tr.firmnumber = a.firmnumber " ;
                        lcSql = lcSql + "	and tr.tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and tr.tradedate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and tr.varprocessdate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and a.firmnumber = tr.firmnumber " ;
                        lcSql = lcSql + "	and a.accountnumber = tr.accountnumber " ;
                        lcSql = lcSql + "	and a.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and a.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and a.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and a.isincode = tr.isincode " ;
                        lcSql = lcSql + "	and a.isinpledgedtype = tr.pledgetype " ;
                        lcSql = lcSql + "	inner join globaldp.dpms_kyoosld c " ;
                        lcSql = lcSql + "	on c.firmnumber = a.firmnumber " ;
                        lcSql = lcSql + "	and c.accountnumber = tr.accountnumber  " ;
                        lcSql = lcSql + "	and c.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and c.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and c.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and c.isincode = tr.isincode  " ;
                        lcSql = lcSql + "	and c.settleno = tr.settleno " ;
                        lcSql = lcSql + "	left join  " ;
                        lcSql = lcSql + "	(  " ;
                        lcSql = lcSql + "	select eligiblepercentage,exchangesegmentcode,isincode from globalst.sist_poaelmon  " ;
                        lcSql = lcSql + "	where segmentcode = 'CM'  " ;
                        lcSql = lcSql + "	and yearcode = (select max(yearcode) from globalsm.simt_symbol_year) " ;
                        lcSql = lcSql + "	and validfrom <= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	and validto >= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                        lcSql = lcSql + "	) p  " ;
                        lcSql = lcSql + "	on p.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and p.isincode = tr.isincode  " ;
                        lcSql = lcSql + "	left join  " ;
                        lcSql = lcSql + "	(  " ;
                        lcSql = lcSql + "	select firmnumber,exchangesegmentcode, isincode,limitpercentageamount,limitpercentagevalue,haircutpercentage,tradeprice,marginprice, " ;
                        lcSql = lcSql + "	case when priceflag = 0 then tradeprice else marginprice end as Elmonprice  " ;
                        lcSql = lcSql + "	from globalmx.DPMS_ELGMON_PRICE  " ;
                        lcSql = lcSql + "	WHERE FIRMNUMBER = :firmnumber  " ;
                        lcSql = lcSql + "	and tradedate = to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  " ;
                        lcSql = lcSql + "	) pl " ;
                        lcSql = lcSql + "    on pl.firmnumber = tr.firmnumber " ;
                        lcSql = lcSql + "	and pl.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and pl.isincode = tr.isincode " ;
                        lcSql = lcSql + "	left join " ;
                        lcSql = lcSql + "	( " ;
                        lcSql = lcSql + "	select * from globalsm.sism_stand_settinglimit " ;
                        lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                        lcSql = lcSql + "	and segmentcode = 'EQ' " ;
                        lcSql = lcSql + "	and processflag in (0,1) " ;
                        lcSql = lcSql + "	) sm " ;
                        lcSql = lcSql + "	on sm.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and sm.isincode = tr.isincode " ;
                        lcSql = lcSql + "	left join globalmx.sebi_ekyceligiblerepledgevalue ekyc " ;
                        lcSql = lcSql + "	on ekyc.firmnumber = tr.firmnumber  " ;
                        lcSql = lcSql + "	and ekyc.accountnumber = tr.accountnumber  " ;
                        lcSql = lcSql + "	and ekyc.exchangesegmentcode = tr.exchangesegmentcode " ;
                        lcSql = lcSql + "	and ekyc.productcode = tr.productcode " ;
                        lcSql = lcSql + "	and ekyc.class2code = tr.class2code " ;
                        lcSql = lcSql + "	and ekyc.isincode = tr.isincode " ;
                        lcSql = lcSql + "	where a.isinpledgedtype = 1 " ;
                        // Surviving rows: without p and with the flag at 0 or 1, an eligible scrip
                        // that has no positive marginprice and no positive limit. With the flag at
                        // 1, a Non-eligible scrip is also kept when tnIncludenoneligible is not 1.
                        // With p matched, only the eligible arm can give RTransaction, because the
                        // other side writes NonPOART labels.
                        lcSql = lcSql + "	and 'RTransaction' =  " ;
                        lcSql = lcSql + "	( " ;
                        lcSql = lcSql + "	case  " ;
                        lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 1 then  " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransactionR'  " ;
                        lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransactionR'  " ;
                        lcSql = lcSql + "	else 'RTransaction' " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible' " ;
                        lcSql = lcSql + "	then  " ;
                        lcSql = lcSql + "	case when " + tnIncludenoneligible + " = 1 then 'ISTransactionRNonEligible' else 'RTransaction' end " ;
                        lcSql = lcSql + "	else  " ;
                        lcSql = lcSql + "	case when " + tnIncludenormalstk + " = 1 then 'NonPOARTransactionNormal' else 'NonPOARTransaction' end " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 0 then    " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then    " ;
                        lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransactionR'   " ;
                        lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransactionR'   " ;
                        lcSql = lcSql + "	else 'RTransaction'  " ;
                        lcSql = lcSql + "	end  " ;
                        lcSql = lcSql + "	else   " ;
                        // The C# flag fixes the Non-eligible label text, as in the pledge branch.
                        // Both ISTransactionRNonEligible and NonPOARTransaction fail the
                        // RTransaction test.
                        if (tnIncludenoneligible == 1)
                        {
                            lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                            lcSql = lcSql + "	then 'ISTransactionRNonEligible'    " ;
                        }
                        else
                        {
                            lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                            lcSql = lcSql + "	then 'NonPOARTransaction'    " ;
                        }
                        lcSql = lcSql + "	else 'ISTransactionR'  " ;
                        lcSql = lcSql + "	end   " ;
                        lcSql = lcSql + "	end   " ;
                        lcSql = lcSql + "	else     " ;
                        lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then  " ;
                        lcSql = lcSql + "	case when 'dd' = '" + tdPoadate.ToString("dd/MM/yyyy") + "' then 'ISTransactionR'   " ;
                        lcSql = lcSql + "	else 'RTransaction' end           " ;
                        // tnIncludenormalstk = 1 writes 'when 1 = 1' and so always gives
                        // NonPOARTransactionNormal; any other value writes NonPOARTransaction.
                        // Neither equals RTransaction, so with p matched a category other than
                        // 'eligible' is dropped.
                        if (tnIncludenormalstk == 1)
                        {
                            lcSql = lcSql + "	    else case when " + tnIncludenormalstk + " = 1 then 'NonPOARTransactionNormal' else 'NonPOARTransaction' end " ;
                        }
                        else
                        {
                            lcSql = lcSql + "	    else 'NonPOARTransaction' " ;
                        }
                        lcSql = lcSql + "	    end     " ;
                        lcSql = lcSql + "	end )  " ;
                    }
                    // The OFPR branch is always added. It maps each source group through
                    // offm_credit_info to a position security and reports that position's product,
                    // class2 and ISIN instead of the group's own.
                    lcSql = lcSql + "	union all " ;
                    // productcode, class2code and isincode come from cri's position columns,
                    // aliased to the names used elsewhere. A group with no cri match has nulls
                    // there, but it also fails the tr and c joins and is not returned.
                    lcSql = lcSql + "	select a.firmnumber,tr.tradedate,a.accountnumber,a.exchangesegmentcode,cri.positionproductcode as productcode,cri.positionclass2code as class2code,cri.positionisincode as isincode,c.soldqty,  " ;
                    lcSql = lcSql + "	case  " ;
                    // Transactionvalue follows the first branch, but c is the settlement record of
                    // the position security reached through cri, so prices, flags and soldqty
                    // belong to that security.
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                    lcSql = lcSql + "	    c.soldqty " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 1 then   " ;
                    lcSql = lcSql + "	    case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100   " ;
                    lcSql = lcSql + "    when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) >0 then c.possettledmarginprice else c.soldqty end  " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 1 then   " ;
                    lcSql = lcSql + "	case when p.eligiblepercentage > 0 then   " ;
                    lcSql = lcSql + "	    case when nvl(c.possettledmarginprice,0) > 0 then c.possettledmarginprice else c.soldqty end   " ;
                    lcSql = lcSql + "	else   " ;
                    lcSql = lcSql + "	    case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else c.soldqty end * pl.haircutpercentage / 100   " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	    nvl(ekyc.eligiblerepledgevalue,0)  " ;
                    lcSql = lcSql + "	end as Transactionvalue  " ;
                    lcSql = lcSql + "	from   " ;
                    lcSql = lcSql + "	(	   " ;
                    lcSql = lcSql + "	   select firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,Transactiontype," ;
                    lcSql = lcSql + "	sum(paidkycqty) + sum(negotiatedboardqty) + sum(mtfeligiblequantity) + sum(odmpnormalqty) + sum(odmppledgedqty)  as totalqty  ";
                    lcSql = lcSql + "	from globaldp.dpms_kyootn " ;
                    lcSql = lcSql + "	where firmnumber = :firmnumber" ;
                    lcSql = lcSql + "	and tradedate = to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and (paidkycqty <> 0 or negotiatedboardqty <> 0 or mtfeligiblequantity <> 0 or odmpnormalqty <> 0 or odmppledgedqty <> 0) " ;
                    // Only OFPR transactions on the single transaction date are read here.
                    lcSql = lcSql + "	and trans in ('OFPR') " ;
                    lcSql = lcSql + "	and productcode = " + tnProductcode.ToString() + " " ;
                    // Source rows with creationstatus MissingSymbol or StandardSettlingLimit are
                    // left out. A null creationstatus also fails NOT IN, so those rows are left
                    // out as well.
                    lcSql = lcSql + "	and creationstatus not in ('MissingSymbol','StandardSettlingLimit') " ;
                    lcSql = lcSql + "	group by firmnumber,subbranchcode,branchcode,familycode,subfamilycode,dealercode,teamleadercode,accountnumber,exchangesegmentcode,productcode,class2code,isincode ,Transactiontype" ;
                    lcSql = lcSql + "	) a " ;
                    // cri is matched on firm and segment, and on the group's class2code against
                    // funds_sec_flag. Several cri rows for one key produce several output rows.
                    lcSql = lcSql + "	left join globalsm.offm_credit_info cri " ;
                    lcSql = lcSql + "	on a.firmnumber = cri.firmnumber " ;
                    lcSql = lcSql + "	and a.exchangesegmentcode = cri.exchangesegmentcode " ;
                    lcSql = lcSql + "	and a.class2code = cri.funds_sec_flag " ;
                    lcSql = lcSql + "	left join globaldp.dpmr_trans_history tr " ;
                    lcSql = lcSql + "	on tr.firmnumber = a.firmnumber " ;
                    lcSql = lcSql + "	and tr.tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and tr.vardate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and tr.varprocessdate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and a.firmnumber = tr.firmnumber " ;
                    lcSql = lcSql + "	and a.accountnumber = tr.accountnumber " ;
                    // tr is matched on the cri position segment, product, class2 and ISIN rather
                    // than on a's own, together with account and saletype.
                    lcSql = lcSql + "	and cri.positionexchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and cri.positionproductcode = tr.productcode " ;
                    lcSql = lcSql + "	and cri.positionclass2code = tr.class2code " ;
                    lcSql = lcSql + "	and cri.positionisincode = tr.isincode " ;
                    lcSql = lcSql + "	and a.transactiontype = tr.saletype " ;
                    lcSql = lcSql + "	inner join globaldp.dpms_kyoosld c " ;
                    lcSql = lcSql + "	on c.firmnumber = a.firmnumber " ;
                    lcSql = lcSql + "	and c.accountnumber = tr.accountnumber  " ;
                    lcSql = lcSql + "	and c.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and c.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and c.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and c.isincode = tr.isincode  " ;
                    lcSql = lcSql + "	and c.settleno = tr.settleno " ;

                    lcSql = lcSql + "	left join  " ;
                    lcSql = lcSql + "	(  " ;
                    lcSql = lcSql + "	select eligiblepercentage,exchangesegmentcode,isincode from globalst.sist_poaelmon  " ;
                    lcSql = lcSql + "	where segmentcode = 'CM'  " ;
                    lcSql = lcSql + "	and yearcode = (select max(yearcode) from globalsm.simt_symbol_year) " ;
                    lcSql = lcSql + "	and validfrom <= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	and validto >= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " ;
                    lcSql = lcSql + "	) p  " ;
                    lcSql = lcSql + "	on p.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and p.isincode = tr.isincode  " ;
                    lcSql = lcSql + "	left join  " ;
                    lcSql = lcSql + "	(  " ;
                    lcSql = lcSql + "	    select firmnumber,exchangesegmentcode, isincode,limitpercentageamount,limitpercentagevalue,haircutpercentage,tradeprice,marginprice, " ;
                    lcSql = lcSql + "	case when priceflag = 0 then tradeprice else marginprice end as Elmonprice  " ;
                    lcSql = lcSql + "	from globalmx.DPMS_ELGMON_PRICE  " ;
                    lcSql = lcSql + "	WHERE FIRMNUMBER = :firmnumber  " ;
                    lcSql = lcSql + "	and tradedate = to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  " ;
                    lcSql = lcSql + "	) pl " ;
                    lcSql = lcSql + "    on pl.firmnumber = tr.firmnumber " ;
                    lcSql = lcSql + "	and pl.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and pl.isincode = tr.isincode " ;
                    lcSql = lcSql + "	left join " ;
                    lcSql = lcSql + "	( " ;
                    lcSql = lcSql + "	    select * from globalsm.sism_stand_settinglimit " ;
                    lcSql = lcSql + "	where firmnumber = :firmnumber " ;
                    lcSql = lcSql + "	and segmentcode = 'EQ' " ;
                    lcSql = lcSql + "	and processflag in (0,1) " ;
                    lcSql = lcSql + "	) sm " ;
                    lcSql = lcSql + "	on sm.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and sm.isincode = tr.isincode " ;
                    lcSql = lcSql + "	left join globalmx.sebi_ekyceligiblerepledgevalue ekyc " ;
                    lcSql = lcSql + "	on ekyc.firmnumber = tr.firmnumber  " ;
                    lcSql = lcSql + "	and ekyc.accountnumber = tr.accountnumber  " ;
                    lcSql = lcSql + "	and ekyc.exchangesegmentcode = tr.exchangesegmentcode " ;
                    lcSql = lcSql + "	and ekyc.productcode = tr.productcode " ;
                    lcSql = lcSql + "	and ekyc.class2code = tr.class2code " ;
                    lcSql = lcSql + "	and ekyc.isincode = tr.isincode " ;
                    // This branch has no Transactiontype filter, so OFPR groups of every type go
                    // through the POATransaction rules.
                    lcSql = lcSql + "	where 'POATransaction' =  " ;
                    lcSql = lcSql + "	( " ;
                    lcSql = lcSql + "	    case  " ;
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 1 then  " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'  " ;
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'  " ;
                    lcSql = lcSql + "	else 'NonPOATransaction' " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible' " ;
                    lcSql = lcSql + "	then  " ;
                    lcSql = lcSql + "	case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	case when " + tnIncludenormalstk + " = 1 then 'NonPOATransactionNormal' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 0 then    " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then    " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'   " ;
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'   " ;
                    lcSql = lcSql + "	else 'NonPOATransaction'  " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else   " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    " ;
                    lcSql = lcSql + "	then  case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end " ;
                    lcSql = lcSql + "	else 'ISTransaction'  " ;
                    lcSql = lcSql + "	end   " ;
                    lcSql = lcSql + "	end   " ;
                    lcSql = lcSql + "	else     " ;
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then  " ;
                    lcSql = lcSql + "	case when 'dd' = '" + tdPoadate.ToString("dd/MM/yyyy") + "' then 'ISTransaction'   " ;
                    lcSql = lcSql + "	else 'POATransaction' end       " ;
                    lcSql = lcSql + "	    else case when " + tnIncludenormalstk + " = 1 then 'POATransactionNormal' else 'POATransaction' end " ;
                    lcSql = lcSql + "	    end     " ;
                    lcSql = lcSql + "	end ) " ;
                    // The daily positions branch is always added as the last one in the union. It
                    // reads pledge positions for the transaction date from dpmr_daily_positions
                    // and gives them the fixed product code 16.
                    lcSql = lcSql + "	union all " ;
                    // a.qty is the position quantity plus FIXT_QTY, computed in the inner
                    // subquery. It is also the fallback quantity inside each value arm.
                    lcSql = lcSql + "	select a.firmnumber,tr.tradedate,a.accountnumber,a.exchangesegmentcode,a.productcode,a.class2code,a.isincode,a.qty,  " ;
                    lcSql = lcSql + "	case  " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                    lcSql = lcSql + "	a.qty " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 0 and " + tnApplyelmonNormalstk + " = 1 then   " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else a.qty end * pl.haircutpercentage / 100   " ;
                    lcSql = lcSql + "    when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 0 then  " ;
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) >0 then c.possettledmarginprice else a.qty end  " ;
                    lcSql = lcSql + "	when c.applyeligiblemargin = 1 and " + tnApplyelmonNormalstk + " = 1 then  " ;
                    lcSql = lcSql + "	case when p.eligiblepercentage > 0 then  " ;
                    lcSql = lcSql + "	case when nvl(c.possettledmarginprice,0) > 0 then c.possettledmarginprice else a.qty end   " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then nvl(pl.marginprice,0) else a.qty end * pl.haircutpercentage / 100   " ;
                    lcSql = lcSql + "	end  " ;
                    lcSql = lcSql + "	else  " ;
                    lcSql = lcSql + "	nvl(ekyc.eligiblerepledgevalue,0)  " ;
                    lcSql = lcSql + "	end as Transactionvalue  " ;
                    lcSql = lcSql + "	from " ;
                    lcSql = lcSql + "	( ";
                    // The product code is the literal '16' here, whatever tnProductcode is, and tr
                    // and c are matched on that code.
                    lcSql = lcSql + "	    select a.firmnumber,a.accountnumber,b.exchangesegmentcode,'16' as productcode,b.class2code,b.isincode,a.qty ";
                    lcSql = lcSql + "	    from  ";
                    lcSql = lcSql + "	    (";
                    // qty + FIXT_QTY forms the quantity, and a null FIXT_QTY makes that sum null.
                    // Rows of this source are filtered on qty alone being non-zero.
                    lcSql = lcSql + "		select firmnumber,accountnumber,exchangesegmentcode,class2code,ISinCode,qty + FIXT_QTY as qty from globaldp.dpmr_daily_positions where firmnumber = :firmnumber";
                    lcSql = lcSql + "		and tradedate = to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') and qty <> 0";
                    // Only EQ segment positions with a DILIVERYORDERNUMBER above zero and trans
                    // PLPA or PLUN are read.
                    lcSql = lcSql + "		and SEGMENTCODE = 'EQ' AND DILIVERYORDERNUMBER > 0 AND TRANS IN ('PLPA','PLUN')";
                    lcSql = lcSql + "	    ) a";
                    lcSql = lcSql + "	    inner join ";
                    lcSql = lcSql + "	    ("; 
                    // b lists the segment, class2 and ISIN keys of the same day's positions that
                    // have an active symbol with yearcode 1. The 'b.symbolcode is not null' test
                    // turns the left join into a requirement that such a symbol exists. The group
                    // by gives one b row per key, so the join to a does not multiply rows.
                    lcSql = lcSql + "		select a.exchangesegmentcode,a.class2code, a.isincode from globaldp.dpmr_daily_positions a";
                    lcSql = lcSql + "		left join globalsm.simt_symbol_year b";
                    lcSql = lcSql + "		on b.exchangesegmentcode = a.exchangesegmentcode and b.class2code = a.class2code and b.isincode = a.isincode";
                    lcSql = lcSql + "		and b.isactive = 1 and b.yearcode = 1";
                    lcSql = lcSql + "		where firmnumber = :firmnumber";
                    lcSql = lcSql + "		and tradedate = to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')";
                    lcSql = lcSql + "		and qty + FIXT_QTY <> 0 and b.symbolcode is not null";
                    lcSql = lcSql + "		and a.SEGMENTCODE = 'EQ' AND a.DILIVERYORDERNUMBER > 0 AND TRANS IN ('PLPA','PLUN')";
                    lcSql = lcSql + "		group by a.exchangesegmentcode,a.class2code, a.isincode";
                    lcSql = lcSql + "	    ) b";
                    // Joining a to b keeps only positions whose security has that symbol entry.
                    lcSql = lcSql + "	    on a.exchangesegmentcode = b.exchangesegmentcode and a.class2code = b.class2code and a.isincode = b.isincode";
                    lcSql = lcSql + "	)  a";
                    // tr is matched here without a saletype condition, because the position source
                    // carries no Transactiontype column.
                    lcSql = lcSql + "	left join globaldp.dpmr_trans_history tr ";
                    lcSql = lcSql + "	on tr.firmnumber = a.firmnumber ";
                    lcSql = lcSql + "	and tr.tradedate <= to_date('" + tdTransactiondate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ";
                    lcSql = lcSql + "	and tr.vardate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ";
                    lcSql = lcSql + "	and tr.varprocessdate >= to_date('" + tdVardate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ";
                    lcSql = lcSql + "	and a.firmnumber = tr.firmnumber ";
                    lcSql = lcSql + "	and a.accountnumber = tr.accountnumber ";
                    lcSql = lcSql + "	and a.exchangesegmentcode = tr.exchangesegmentcode ";
                    lcSql = lcSql + "	and a.productcode = tr.productcode ";
                    lcSql = lcSql + "	and a.class2code = tr.class2code ";
                    lcSql = lcSql + "	and a.isincode = tr.isincode ";
                    lcSql = lcSql + "	inner join globaldp.dpms_kyoosld c ";
                    lcSql = lcSql + "	on c.firmnumber = a.firmnumber ";
                    lcSql = lcSql + "	and c.accountnumber = tr.accountnumber  ";
                    lcSql = lcSql + "	and c.exchangesegmentcode = tr.exchangesegmentcode ";
                    lcSql = lcSql + "	and c.productcode = tr.productcode ";
                    lcSql = lcSql + "	and c.class2code = tr.class2code ";
                    lcSql = lcSql + "	and c.isincode = tr.isincode  ";
                    lcSql = lcSql + "	and c.settleno = tr.settleno ";
                    lcSql = lcSql + "	left join  ";
                    lcSql = lcSql + "	(  ";
                    lcSql = lcSql + "	select eligiblepercentage,exchangesegmentcode,isincode from globalst.sist_poaelmon  ";
                    lcSql = lcSql + "	where segmentcode = 'CM'  ";
                    lcSql = lcSql + "	and yearcode = (select max(yearcode) from globalsm.simt_symbol_year) ";
                    lcSql = lcSql + "	and validfrom <= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ";
                    lcSql = lcSql + "	and validto >= to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') ";
                    lcSql = lcSql + "	) p  ";
                    lcSql = lcSql + "	on p.exchangesegmentcode = tr.exchangesegmentcode ";
                    lcSql = lcSql + "	and p.isincode = tr.isincode  ";
                    lcSql = lcSql + "	left join  ";
                    lcSql = lcSql + "	(  ";
                    lcSql = lcSql + "	select firmnumber,exchangesegmentcode, isincode,limitpercentageamount,limitpercentagevalue,haircutpercentage,tradeprice,marginprice, ";
                    lcSql = lcSql + "	case when priceflag = 0 then tradeprice else marginprice end as Elmonprice  ";
                    lcSql = lcSql + "	from globalmx.DPMS_ELGMON_PRICE  ";
                    lcSql = lcSql + "	WHERE FIRMNUMBER = :firmnumber  ";
                    lcSql = lcSql + "	and tradedate = to_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')  ";
                    lcSql = lcSql + "	) pl ";
                    lcSql = lcSql + "    on pl.firmnumber = tr.firmnumber ";
                    lcSql = lcSql + "	and pl.exchangesegmentcode = tr.exchangesegmentcode ";
                    lcSql = lcSql + "	and pl.isincode = tr.isincode ";
                    lcSql = lcSql + "	left join ";
                    lcSql = lcSql + "	( ";
                    lcSql = lcSql + "	select * from globalsm.sism_stand_settinglimit ";
                    lcSql = lcSql + "	where firmnumber = :firmnumber ";
                    lcSql = lcSql + "	and segmentcode = 'EQ' ";
                    lcSql = lcSql + "	and processflag in (0,1) ";
                    lcSql = lcSql + "	) sm ";
                    lcSql = lcSql + "	on sm.exchangesegmentcode = tr.exchangesegmentcode ";
                    lcSql = lcSql + "	and sm.isincode = tr.isincode ";
                    lcSql = lcSql + "	left join globalmx.sebi_ekyceligiblerepledgevalue ekyc ";
                    lcSql = lcSql + "	on ekyc.firmnumber = tr.firmnumber  ";
                    lcSql = lcSql + "	and ekyc.accountnumber = tr.accountnumber  ";
                    lcSql = lcSql + "	and ekyc.exchangesegmentcode = tr.exchangesegmentcode ";
                    lcSql = lcSql + "	and ekyc.productcode = tr.productcode ";
                    lcSql = lcSql + "	and ekyc.class2code = tr.class2code ";
                    lcSql = lcSql + "	and ekyc.isincode = tr.isincode ";
                    // Rows are kept under the same POATransaction rules as the first branch,
                    // including the tnIncludenoneligible and tnIncludenormalstk literals.
                    lcSql = lcSql + "	where 'POATransaction' =  ";
                    lcSql = lcSql + "	( ";
                    lcSql = lcSql + "	case  ";
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 1 then  ";
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then ";
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'  ";
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'  ";
                    lcSql = lcSql + "	else 'NonPOATransaction' ";
                    lcSql = lcSql + "	end  ";
                    lcSql = lcSql + "	else ";
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible' ";
                    lcSql = lcSql + "	then  ";
                    lcSql = lcSql + "	case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end ";
                    lcSql = lcSql + "	else  ";
                    lcSql = lcSql + "	case when " + tnIncludenormalstk + " = 1 then 'NonPOATransactionNormal' else 'NonPOATransaction' end ";
                    lcSql = lcSql + "	end  ";
                    lcSql = lcSql + "	end  ";
                    lcSql = lcSql + "	when p.exchangesegmentcode is null and " + tnApplyelmonNormalstk + " = 0 then    ";
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then    ";
                    lcSql = lcSql + "	case when nvl(pl.marginprice,0) > 0 then 'ISTransaction'   ";
                    lcSql = lcSql + "	when nvl(sm.limitpercentagevalue,0) > 0 then 'ISTransaction'   ";
                    lcSql = lcSql + "	else 'NonPOATransaction'  ";
                    lcSql = lcSql + "	end  ";
                    lcSql = lcSql + "	else   ";
                    lcSql = lcSql + "	case when c.ScripCategory = 'Non-eligible'    ";
                    lcSql = lcSql + "	then  case when " + tnIncludenoneligible + " = 1 then 'ISTransactionNonEligible' else 'NonPOATransaction' end ";
                    lcSql = lcSql + "	else 'ISTransaction'  ";
                    lcSql = lcSql + "	end   ";
                    lcSql = lcSql + "	end   ";
                    lcSql = lcSql + "	else     ";
                    lcSql = lcSql + "	case when c.ScripCategory = 'eligible' then  ";
                    lcSql = lcSql + "	case when 'dd' = '" + tdPoadate.ToString("dd/MM/yyyy") + "' then 'ISTransaction'   ";
                    lcSql = lcSql + "	else 'POATransaction' end          ";
                    lcSql = lcSql + "	    else case when " + tnIncludenormalstk + " = 1 then 'POATransactionNormal' else 'POATransaction' end ";
                    lcSql = lcSql + "	    end     ";
                    lcSql = lcSql + "	end ) ";

                    #endregion
                    // The adapter runs the finished text on the shared, still open connection from
                    // loLdcommon.
                    OracleDataAdapter loAdapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    // BindByName lets the single firmnumber parameter fill every :firmnumber
                    // placeholder in the query. ODP.NET otherwise binds by position, which would
                    // need one parameter per occurrence.
                    loAdapter.SelectCommand.BindByName = true;
                    loAdapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                    // The adapter is stored in loLdcommon so that the finally block can dispose it
                    // on every exit, including when Fill throws.
                    loLdcommon.moDataadapter = loAdapter;
                    // Fill adds one DataRow per result row to loDatatable and returns their count.
                    // An empty result leaves an empty table, which is still returned rather than
                    // null.
                    int i = loLdcommon.moDataadapter.Fill(loDatatable);
                    // Callers that look the table up by name, for example in a DataSet, rely on
                    // this exact name.
                    loDatatable.TableName = "loSebimtf";
                    // Close and Dispose OracleConnection
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    lcSql = null;
                    return loDatatable;
                }
                catch (Exception ex)
                {
                    // The catch builds a readable message. When the stack trace contains 'line'
                    // after its first character, the text after the last 'line ' is converted with
                    // Convert.ToInt32 and reported as the line number; otherwise 0 is reported.
                    int lnLinenumber = 0;
                    if (Regex.IsMatch(ex.StackTrace, "line"))
                    {
                        if (Conversion.Val(Regex.Match(ex.StackTrace, "line").Index) > 0)
                        {
                            lnLinenumber = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf("line ") + 5));
                        }
                    }
                    loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "in method :" + MethodBase.GetCurrentMethod().Name + " at line " + lnLinenumber;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    // The log receives the method name, the stack trace, the message, the firm
                    // number, the user id joined directly to the login IP address, and lcSql.
                    // lcSql still holds the query text here, because it is cleared only on
                    // success.
                    loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
                    loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                    // Returning null after logging lets callers treat null as failure and read
                    // gcErrormessage for either a code or the exception text.
                    return null;
                }
                finally
                {
                    // Close and Dispose OracleConnection
                    loLdcommon.moDataadapter?.Dispose();
                    // Clearing moDataadapter after disposing it keeps later code from reaching a
                    // disposed adapter through loLdcommon.
                    loLdcommon.moDataadapter = null;
                    // The connection is disposed and set to null on every exit: the early
                    // validation returns, a successful fill and the catch path. loLdcommon.gcConn
                    // must be replaced before the next database call.
                    loLdcommon.gcConn.Dispose();
                    loLdcommon.gcConn = null;
                }
            }
        #endregion
    }
}
