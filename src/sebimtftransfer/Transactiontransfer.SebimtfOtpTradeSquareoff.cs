/*
 * Builds and runs one Oracle query that lists the square-off trades for a single transaction date
 * and returns them as a DataTable. The trades are joined with dealer, account, market, security,
 * IBT account and KSD data. The caller's ldclasslibrary supplies the open connection, the firm
 * number and the branch and filter settings, and the three string arguments are written into the
 * SQL text exactly as they arrive. The method builds a branch restriction first, then the query,
 * and then fills the table through an adapter. On every path the finally block disposes the
 * connection and adapter and sets them to null, while failures and empty results both return null
 * with gcErrormessage set.
 */
using BLL;
using Ldcommon;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;

namespace sebimtftransfer
{


    public partial class Transactiontransfer : BllDisposable
    {

        /// <summary>
        /// Returns the filled table, or null in four cases: the connection is not open, the process
        /// is 32-bit on a 64-bit OS, no rows match, or anything throws. In each null case the
        /// reason is left in gcErrormessage. tcSettlementfilter, tcCashsettlementfilter and
        /// tcStatuscheck shape the SQL and are described where they are used.
        /// </summary>
        public DataTable SebimtfOtpTradeSquareoff(ldclasslibrary loLdcommon, DateTime tdTransactiondate, string tcSettlementfilter, string tcStatuscheck, string tcCashsettlementfilter)
        {
            // Declared outside the try so the catch block can pass the text built so far to the
            // error log. It is still empty when the failure comes before query building starts.
            string lcSquery = string.Empty;
            DataTable loTrade = new DataTable();

            try
            {
                // The method never opens the connection itself; it only checks it. Even on this
                // early return the finally block disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection Problem!";
                    return null;
                }
                else
                {

                    // Checked before any query work. The connection is closed here and then
                    // disposed in the finally block.
                    if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "This application should be start only with x64. Go to [Project Properties] and choose Compile Tab. Then Select [x64] from platform drop-drowm";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    else
                    {
                        // Both filters stay empty, and add nothing to the WHERE clause, unless the
                        // branch id checks below pass.
                        string lcBranchflag = string.Empty;
                        string lcBranchfilter = string.Empty;

                        // 19.08.2023 Örn. A0****, Sadece belirli branch'lara göre çalışması için tasarlandı. 
                        if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                        {
                            // The branch id "A000" gets no branch restriction, the same as ids
                            // that do not start with "A".
                            if (loLdcommon.gcBranchid != "A000")
                            {
                                // With gnSubho equal to 1, the dealer branch must be one of the
                                // codes in gaSubbranchho. Otherwise it must equal gcBranchcode.
                                if (loLdcommon.gnSubho == 1)
                                {
                                    lcBranchflag = " and mstdealer.display = '1' and mstdealer.branchcode in ( ";
                                    // Each code is quoted and joined with commas, and the list
                                    // stops at the first blank entry after the current one. For
                                    // {"01","02",""}: after '01' the next entry is not blank, so a
                                    // comma follows. After '02' the next entry is blank, so the
                                    // bracket is closed and the loop breaks, giving in ( '01' ,
                                    // '02' ).
                                    for (int i = 0; i <= (loLdcommon.gaSubbranchho.Length - 1); i++)
                                    {
                                        lcBranchflag = lcBranchflag + " '" + loLdcommon.gaSubbranchho[i] + "' ";

                                        // The bounds test keeps the look-ahead at i + 1 inside the
                                        // array when i is the last element.
                                        if (((i + 1) <= (loLdcommon.gaSubbranchho.Length - 1)))
                                        {
                                            if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                            {
                                                lcBranchflag += " , ";
                                            }
                                            else
                                            {
                                                lcBranchflag += " ) ";
                                                break;
                                            }
                                        }
                                    }
                                    // If no blank entry ended the loop, the list is still open, so
                                    // the bracket is added here. The EndsWith test stops a second
                                    // bracket when the break has already closed the list.
                                    if (!lcBranchflag.EndsWith(" ) ")) lcBranchflag += " ) ";

                                    // This second list is built only when at least one of the
                                    // seven filter flags equals 1. It is appended alongside the
                                    // dealer branch list, so both conditions apply together.
                                    if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        int i = 0;
                                        lcBranchfilter = lcBranchfilter + " and mstrelation.branchcode in (";
                                        // Every branch of the if chain appends the same quoted
                                        // code, so which flag is set does not change the text;
                                        // only gaSubbranchcode decides it. Commas and the closing
                                        // bracket follow the same look-ahead rule as the loop
                                        // above.
                                        for (i = 0; i <= (loLdcommon.gaSubbranchcode.Length - 1); i++)
                                        {
                                            if (loLdcommon.gnFamilyfilter == 1)
                                            {
                                                lcBranchfilter = lcBranchfilter + " '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                            }
                                            else if (loLdcommon.gnSubFamilyfilter == 1)
                                            {
                                                lcBranchfilter = lcBranchfilter + " '" + loLdcommon.gaSubbranchcode[i] + "' ";

                                            }
                                            else if (loLdcommon.gnDealerfilter == 1)
                                            {
                                                lcBranchfilter = lcBranchfilter + " '" + loLdcommon.gaSubbranchcode[i] + "' ";

                                            }
                                            else if (loLdcommon.gnCurDealerfilter == 1)
                                            {
                                                lcBranchfilter = lcBranchfilter + " '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                            }
                                            else if (loLdcommon.gnTeamleaderfilter == 1)
                                            {
                                                lcBranchfilter = lcBranchfilter + " '" + loLdcommon.gaSubbranchcode[i] + "' ";

                                            }
                                            else if (loLdcommon.gnIntroducerfilter == 1)
                                            {
                                                lcBranchfilter = lcBranchfilter + " '" + loLdcommon.gaSubbranchcode[i] + "' ";
                                            }
                                            else
                                            {
                                                lcBranchfilter = lcBranchfilter + " '" + loLdcommon.gaSubbranchcode[i] + "' ";

                                            }

                                            if (((i + 1) <= (loLdcommon.gaSubbranchcode.Length - 1)))
                                            {
                                                if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                                {
                                                    lcBranchfilter += " , ";
                                                }
                                                else
                                                {
                                                    lcBranchfilter += " ) ";
                                                    break;
                                                }
                                            }


                                        }
                                        // Same closing rule as for lcBranchflag: the bracket is
                                        // added only if the break did not already add it.
                                        if (!lcBranchfilter.EndsWith(" ) ")) lcBranchfilter += " ) ";


                                    }





                                }
                                else
                                {
                                    // The single-branch case compares against gcBranchcode,
                                    // whereas the tests above read gcBranchid.
                                    lcBranchflag = " and mstdealer.display = '1' and mstdealer.branchcode =  '" + loLdcommon.gcBranchcode + "' ";
                                }
                            }
                        }

                        lcSquery = string.Empty;

                        // Most columns get short aliases, and the DataTable columns take those
                        // names. Renaming an alias therefore changes the column names that callers
                        // read.
                        lcSquery = lcSquery + " select ";
                        lcSquery = lcSquery + " trades.firmnumber as firmnumber,";

                        lcSquery = lcSquery + " CASE";
                        // A dealer whose uetsdealer is null or all blanks is reported as
                        // 'KATILIMCI' in acckod. Oracle's TRIM turns an all-blank value into null,
                        // so both cases take the literal.
                        lcSquery = lcSquery + " WHEN TRIM(MSTDEALER.uetsdealer) IS NULL THEN 'KATILIMCI'";
                        lcSquery = lcSquery + " ELSE TRIM(MSTDEALER.uetsdealer)";
                        lcSquery = lcSquery + " END as acckod,";

                        lcSquery = lcSquery + " trades.accountnumber as accno,";
                        lcSquery = lcSquery + " trades.settlementcode as islkod,";
                        lcSquery = lcSquery + " trades.privatebroker as aracikurum,";
                        lcSquery = lcSquery + " trades.brokersettlementdate as vadet,";
                        lcSquery = lcSquery + " trades.branchcode as bkodu,";
                        lcSquery = lcSquery + " trades.dealercode as dkodu,";
                        lcSquery = lcSquery + " trades.dealerprice as bfiya,";
                        lcSquery = lcSquery + " trades.dealernetamount as bbtut,";
                        lcSquery = lcSquery + " trades.dealeraccruedate as vgun,";
                        lcSquery = lcSquery + " trades.dealeraccruetbinomalbit1 as vsay,";
                        lcSquery = lcSquery + " trades.dealeraccruetbtoplambit2 as vtoplam,";
                        lcSquery = lcSquery + " trades.squareoffuniqueid as expref,";
                        lcSquery = lcSquery + " trades.userrefbit2 as acktip,";
                        lcSquery = lcSquery + " trades.dealerpricenominal as dealerpricenominal,";
                        lcSquery = lcSquery + " trades.dealernetamountnominal as dealernetamountnominal,";
                        lcSquery = lcSquery + " mstftaccount.status as status,";
                        lcSquery = lcSquery + " account.mobileno as ceptel,";
                        lcSquery = lcSquery + " trades.isin as ISIN,";
                        // The order of the date text depends on the account status. Status '9'
                        // gives month-day-year and every other status gives day-month-year, both
                        // with two-digit years.
                        lcSquery = lcSquery + " case when mstftaccount.status = '9' then TO_CHAR(trades.transactiondate,'MMDDYY') else TO_CHAR(trades.transactiondate,'DDMMYY')  end  as tarih,";
                        lcSquery = lcSquery + " account.customercode as custcode,";
                        lcSquery = lcSquery + " mstibtaccount.ibtaccnumber as ibtaccnumber,";
                        // When maxirel equals 1 the value comes from the ksd1 join. Any other
                        // value, null included, takes it from ksd2.
                        lcSquery = lcSquery + " ((case when mstftaccount.maxirel=1 then ksd1.ksd else ksd2.ksd end)) as ksd1,";
                        // The caller's firm number is written in as a constant column on every
                        // row.
                        lcSquery = lcSquery + " '" + loLdcommon.gcFirmnumber + "' as firmnumber1 ";
                        // This text is inserted between the last select column and FROM.
                        // tcCashsettlementfilter must therefore be empty or begin with a comma and
                        // add select-list items, and any column it adds must also satisfy the
                        // GROUP BY below.
                        lcSquery = lcSquery + tcCashsettlementfilter;
                        lcSquery = lcSquery + " from";

                        // This derived table becomes trades. It recomputes dealernetamount through
                        // filternetamount from the nominal price, the price, and the sign and
                        // absolute value of the net amount.
                        lcSquery = lcSquery + " (SELECT squareoffuniqueidgroup,";
                        lcSquery = lcSquery + " baseisin,";
                        lcSquery = lcSquery + " firmnumberwlp,";
                        lcSquery = lcSquery + " brokersettlementdate,";
                        lcSquery = lcSquery + " accountnumber,";
                        lcSquery = lcSquery + " firmnumber,";
                        lcSquery = lcSquery + " transactiondate,";
                        lcSquery = lcSquery + " settlementcode,";
                        lcSquery = lcSquery + " privatebroker,";
                        lcSquery = lcSquery + " branchcode,";
                        lcSquery = lcSquery + " dealercode,";
                        lcSquery = lcSquery + " dealerprice,";
                        lcSquery = lcSquery + " filternetamount(dealerpricenominal, dealerprice, sign(dealernetamount), abs(dealernetamount)) dealernetamount,";
                        lcSquery = lcSquery + " dealeraccruedate,";
                        lcSquery = lcSquery + " dealeraccruetbinomalbit1,";
                        lcSquery = lcSquery + " dealeraccruetbtoplambit2,";
                        lcSquery = lcSquery + " squareoffuniqueid,";
                        lcSquery = lcSquery + " userrefbit2,";
                        lcSquery = lcSquery + " dealerpricenominal,";
                        // The window sum gives every row the total of the filternetamount results
                        // for all rows sharing its square-off id, without collapsing those rows.
                        // If two rows return 100 and 250, both carry 350 as
                        // dealernetamountnominal.
                        lcSquery = lcSquery + " sum(filternetamount(dealerpricenominal, dealerprice, sign(dealernetamount), abs(dealernetamount))) OVER(PARTITION BY squareoffuniqueidgroup) as dealernetamountnominal,";
                        lcSquery = lcSquery + " marketcode ,";

                        lcSquery = lcSquery + " isin ";

                        // This opening bracket and the closing one added after tcSettlementfilter
                        // are guarded by the same test, so they must stay paired.
                        if (loLdcommon.gcFirmnumber.Trim() != "0000")
                        {
                            lcSquery = lcSquery + " from ( ";
                        }

                        lcSquery = lcSquery + " select";
                        // The square-off id is selected twice: once as the partition key for the
                        // window sum and once as the value passed on.
                        lcSquery = lcSquery + " a.squareoffuniqueid as squareoffuniqueidgroup,";
                        lcSquery = lcSquery + " a.baseisin,";
                        // For firm numbers other than "0000", the tratrade subquery has already
                        // joined the firm number and market company number with a hyphen. That
                        // hyphenated form is what meets mstdealer.firmnumber in the outer join.
                        lcSquery = lcSquery + " nvl(a.firmnumberwlp,a.firmnumber) firmnumberwlp,";
                        lcSquery = lcSquery + " a.brokersettlementdate as brokersettlementdate,";
                        lcSquery = lcSquery + " a.accountnumber as accountnumber,";
                        lcSquery = lcSquery + " a.firmnumber,";
                        lcSquery = lcSquery + " a.transactiondate,";
                        lcSquery = lcSquery + " a.settlementcode as settlementcode,";
                        lcSquery = lcSquery + " a.privatebroker as privatebroker,";
                        lcSquery = lcSquery + " a.branchcode as branchcode,";
                        lcSquery = lcSquery + " a.dealercode as dealercode,";
                        lcSquery = lcSquery + " a.dealerprice as dealerprice,";
                        lcSquery = lcSquery + " a.netamount as dealernetamount,";
                        lcSquery = lcSquery + " a.dealeraccruedate as dealeraccruedate,";
                        lcSquery = lcSquery + " case when length('000' || to_char(ceil(1.0 * days_between(a.dealeraccruedate,TO_CHAR(trunc(a.brokersettlementdate),'DDMMyy')))))=2 then '0'|| to_char(ceil(1.0 * days_between(a.dealeraccruedate,TO_CHAR(trunc(a.brokersettlementdate),'DDMMyy'))))";
                        lcSquery = lcSquery + " when length('000' || to_char(ceil(1.0 * days_between(a.dealeraccruedate,TO_CHAR(trunc(a.brokersettlementdate),'DDMMyy')))))=3 then to_char(ceil(1.0 * days_between(a.dealeraccruedate,TO_CHAR(trunc(a.brokersettlementdate),'DDMMyy')))) else '00' end  as dealeraccruetbinomalbit1,";
                        lcSquery = lcSquery + " case when length('000' || to_char(ceil(1.0 * days_between(a.dealeraccruedate,a.transactiondate))))=2 then '0' || to_char(ceil(1.0 * days_between(a.dealeraccruedate,a.transactiondate)))";
                        lcSquery = lcSquery + " when length('000' || to_char(ceil(1.0 * days_between(a.dealeraccruedate,a.transactiondate))))=3 then to_char(ceil(1.0 * days_between(a.dealeraccruedate,a.transactiondate))) else '00' end  as dealeraccruetbtoplambit2,";
                        lcSquery = lcSquery + " a.squareoffuniqueid as squareoffuniqueid,";
                        // userrefbit2 is the constant '00' here, so every row's acktip is '00'.
                        lcSquery = lcSquery + " '00' as userrefbit2,";
                        lcSquery = lcSquery + " a.dealerprice as dealerpricenominal,";
                        lcSquery = lcSquery + " d.marketcode,";
                        lcSquery = lcSquery + " a.isin ";
                        // Consolide için yapılan Firmnumber filtrelemesinde her bir firmanın kendi SWIFT adresinden SQA attırmak için kullanılan firmnumberwlp operation eşitliklerini farklılaştırıyor
                        if (loLdcommon.gcFirmnumber.Trim() == "0000")
                        {
                            lcSquery = lcSquery + " from seslemek.sqatradetotal a, sysparam c, tramarketcompany d ";
                            lcSquery = lcSquery + " where a.marketcompanynumber = d.marketcompanynumber ";
                        }
                        else
                        {
                            lcSquery = lcSquery + " from     ";
                            // Rows come from tratrade only when all of these hold: juharibp is 0,
                            // cost is not -1, juhar is not a single space, and either firmnumber
                            // or firmnumberwlp equals the caller's firm. squareoffnetamountcs and
                            // squareoffdealerpricecs are renamed to netamount and dealerprice.
                            lcSquery = lcSquery + " (select squareoffuniqueid, baseisin, nvl(firmnumberwlp,firmnumber) || '-' || marketcompanynumber firmnumberwlp, brokersettlementdate, accountnumber, firmnumber, settlementcode, privatebroker,  dealercode, squareoffnetamountcs netamount, squareoffdealerpricecs dealerprice, squareoffdealeraccruedate dealeraccruedate, transactiondate, branchcode, marketcompanynumber, isin ";
                            lcSquery = lcSquery + " from tratrade WHERE juharibp = 0 and cost <> -1 and juhar <> ' ' and (firmnumber = '" + loLdcommon.gcFirmnumber + "' OR firmnumberwlp = '" + loLdcommon.gcFirmnumber + "')) a ";
                            lcSquery = lcSquery + " , sysparam c, tramarketcompany d ";
                            lcSquery = lcSquery + " where a.marketcompanynumber = d.marketcompanynumber ";
                        }





                        // Only trades whose broker settlement date equals the market company's
                        // settlement date with settlement type 1 are kept.
                        lcSquery = lcSquery + " and a.brokersettlementdate = d.settlementdate AND d.settlementtype = 1 ";
                        // tcSettlementfilter lands inside the innermost WHERE clause. It can refer
                        // to aliases a, c and d, and it must be empty or start with AND.
                        lcSquery = lcSquery + tcSettlementfilter;
                        lcSquery = lcSquery + " ) ";

                        if (loLdcommon.gcFirmnumber.Trim() != "0000")
                        {
                            lcSquery = lcSquery + " ) ";
                        }

                        // mstibtaccount unions three routes to an IBT account whose state and
                        // status are both '3': through the market company, through exchange code
                        // '1', and through a direct market key match. union all keeps duplicates,
                        // so a market reached by more than one route yields repeated rows, which
                        // the GROUP BY collapses.
                        lcSquery = lcSquery + " trades, mstfirm, mstdealer, mstmarket, mstsecurities, mstbranch, account, mstftaccount, ";
                        lcSquery = lcSquery + " (select market.mstmarketkey, ftistate.ibtaccnumber, mstmarket.exchangecode";
                        lcSquery = lcSquery + " from mstibtstate ftistate,";
                        lcSquery = lcSquery + " tramarketcompany market,";
                        lcSquery = lcSquery + " mstmarket mstmarket";
                        lcSquery = lcSquery + " where ftistate.firmkey = mstmarket.mstfirmkey";
                        lcSquery = lcSquery + " and ftistate.mstmarketkey = market.mstmarketkey";
                        lcSquery = lcSquery + " and market.marketcompany = mstmarket.exchangecode";
                        lcSquery = lcSquery + " and (( ftistate.state = '3' and ftistate.status = '3') )";
                        lcSquery = lcSquery + " union all";
                        lcSquery = lcSquery + " select mstmarket.mstmarketkey, ftistate.ibtaccnumber, mstmarket.exchangecode";
                        lcSquery = lcSquery + " from mstibtstate ftistate,";
                        lcSquery = lcSquery + " mstmarket mstmarket";
                        lcSquery = lcSquery + " where ftistate.firmkey = mstmarket.mstfirmkey";
                        lcSquery = lcSquery + " and '1' = mstmarket.exchangecode";
                        lcSquery = lcSquery + " and ( ( ftistate.state = '3' and ftistate.status = '3') )";
                        lcSquery = lcSquery + " union all";
                        lcSquery = lcSquery + " select mstmarket.mstmarketkey, ftistate.ibtaccnumber, mstmarket.exchangecode";
                        lcSquery = lcSquery + " from mstibtstate ftistate,";
                        lcSquery = lcSquery + " mstmarket mstmarket";
                        lcSquery = lcSquery + " where ftistate.firmkey = mstmarket.mstfirmkey";
                        lcSquery = lcSquery + " and ftistate.mstmarketkey = mstmarket.mstmarketkey";
                        lcSquery = lcSquery + " and ( ( ftistate.state = '3' and ftistate.status = '3') )) mstibtaccount,";
                        lcSquery = lcSquery + " (select market.mstmarketkey, ksd1.ksd from tramkdaccounttransfer ksd1, tramarketcompany market where ksd1.mstmarketkey_ ='1' and ksd1.mstmarketkey_ <> '0' and ksd1.marketcompanynumber = market.marketcompanynumber";
                        lcSquery = lcSquery + " union all";
                        lcSquery = lcSquery + " select market.mstmarketkey, ksd2.ksd from tramkdaccounttransfer ksd2, tramarketcompany market where ksd2.mstmarketkey_ = '2' and ksd2.mstmarketkey_ <> '0' and ksd2.marketcompanynumber = market.marketcompanynumber) ksd1,";
                        lcSquery = lcSquery + " (select market.mstmarketkey, ksd1.ksd, ksd1.mstmarketkey_ maxi from tramkdaccounttransfer ksd1, tramarketcompany market where ksd1.mstmarketkey_ = '1' and ksd1.mstmarketkey_ <> '0' and ksd1.marketcompanynumber = market.marketcompanynumber";
                        lcSquery = lcSquery + " union all";
                        lcSquery = lcSquery + " select market.mstmarketkey, ksd2.ksd, ksd2.mstmarketkey_ maxi from tramkdaccounttransfer ksd2, tramarketcompany market where ksd2.mstmarketkey_ = '2' and ksd2.mstmarketkey_ <> '0' and ksd2.marketcompanynumber = market.marketcompanynumber) ksd2";

                        lcSquery = lcSquery + " where trades.firmnumber = mstfirm.firmnumber";
                        lcSquery = lcSquery + " and trades.firmnumberwlp = mstdealer.firmnumber";
                        lcSquery = lcSquery + " and trades.dealercode = mstdealer.dealercode";
                        lcSquery = lcSquery + " and trades.marketcode = mstmarket.exchangecode";
                        // The (+) marks the KSD joins as outer joins, so a trade without a KSD row
                        // stays in the result with a null ksd1 column. The IBT account join two
                        // lines below is an inner join, so a trade without an IBT account is
                        // dropped.
                        lcSquery = lcSquery + " and mstmarket.exchangecode = ksd1.exchangecode(+)";
                        lcSquery = lcSquery + " and mstmarket.exchangecode = ksd2.exchangecode(+)";
                        lcSquery = lcSquery + " and mstmarket.exchangecode = mstibtaccount.exchangecode";
                        // The match uses mstsecurities.isin by default. When that ISIN ends in 'R'
                        // or the symbol contains '.R', reissuerformerisin is matched instead.
                        lcSquery = lcSquery + " and trades.isin = ( case when mstsecurities.isin not like '%R' and mstsecurities.symbolcode not like '%.R%' then mstsecurities.isin else mstsecurities.reissuerformerisin end )";

                        lcSquery = lcSquery + " and trades.marketcode = mstsecurities.marketcode";
                        lcSquery = lcSquery + " and trades.firmnumberweb = account.firmnumberweb";
                        lcSquery = lcSquery + " and trades.branchcode = mstbranch.branchcode";
                        lcSquery = lcSquery + " and trades.firmnumberweb = mstftaccount.firmnumberweb";
                        lcSquery = lcSquery + " and trades.accountnumber = account.accountnumber";
                        lcSquery = lcSquery + " and trades.accountnumberweb = mstftaccount.accountnumberweb";
                        lcSquery = lcSquery + " and trades.settlementrefno = mstmarket.settlementtype";
                        lcSquery = lcSquery + " and mstmarket.settlementtype = mstibtaccount.mstmarketkey";
                        lcSquery = lcSquery + " and mstdealer.firmnumber = '" + loLdcommon.gcFirmnumber + "' ";
                        lcSquery = lcSquery + " and trades.firmnumberweb = '0000'";
                        // The date is sent as text. In a .NET custom format, '/' is replaced by
                        // the current culture's date separator, so the literal depends on the
                        // machine's culture as well as on how the database reads it.
                        lcSquery = lcSquery + " and trades.transactiondate = '" + tdTransactiondate.ToString("dd/MM/yyyy") + "'";
                        lcSquery = lcSquery + " and trades.sponserfirmkey = 0";
                        lcSquery = lcSquery + " and mstmarket.settlementtype not in ('9','A','B')";
                        lcSquery = lcSquery + " and trades.cost <> -1";

                        // tcStatuscheck is trimmed before matching, and "0" and any unrecognised
                        // value apply the same conditions. "00" is the widest case: it adds status
                        // '1' and closed accounts, drops the juharibp test and accepts
                        // availableforseb 0 or 1. "1" drops status '0', allows closed accounts and
                        // keeps only availableforseb 9.
                        switch (tcStatuscheck.Trim())
                        {
                            case "0":
                                lcSquery = lcSquery + " and mstftaccount.status in ('0','2','3','4','5','6','7','9')";
                                lcSquery = lcSquery + " and account.closed <> '1'";
                                lcSquery = lcSquery + " and trades.juharibp = 0";
                                lcSquery = lcSquery + " and trades.availableforseb in (9,1) ";
                                break;
                            case "00":
                                lcSquery = lcSquery + " and mstftaccount.status in ('1','0','2','3','4','5','6','7','9')";
                                lcSquery = lcSquery + " and account.closed in ('1','0')";
                                lcSquery = lcSquery + " and trades.availableforseb in (0,1) ";
                                break;
                            case "1":
                                lcSquery = lcSquery + " and mstftaccount.status in ('2','3','4','5','6','7','9')";
                                lcSquery = lcSquery + " and account.closed in ('1','0')";
                                lcSquery = lcSquery + " and trades.juharibp = 0";
                                lcSquery = lcSquery + " and trades.availableforseb = 9 ";
                                break;
                            default:
                                lcSquery = lcSquery + " and mstftaccount.status in ('0','2','3','4','5','6','7','9')";
                                lcSquery = lcSquery + " and account.closed <> '1'";
                                lcSquery = lcSquery + " and trades.juharibp = 0";
                                lcSquery = lcSquery + " and trades.availableforseb in (9,1) ";
                                break;
                        }

                        // Appended after the status conditions. Each filter is either empty or
                        // starts with AND, depending on whether the branch checks above built it.
                        lcSquery = lcSquery + lcBranchflag;
                        lcSquery = lcSquery + lcBranchfilter;

                        lcSquery = lcSquery + " and to_char(mstdealer.display) = '1'";
                        lcSquery = lcSquery + " and (DELETED <> '*' or DELETED Is NULL)";
                        lcSquery = lcSquery + " and trades.ecn is null";
                        // Rows without a square-off id are excluded.
                        lcSquery = lcSquery + " and trades.squareoffuniqueid is not null";
                        // Every selected column that is not aggregated must appear in this list
                        // for Oracle to accept the query, so adding a column to the select list
                        // means adding it here too. The grouping also folds together identical
                        // rows produced by the joins.
                        lcSquery = lcSquery + " group by trades.firmnumber , account.mobileno, trades.accountnumber, trades.squareoffuniqueid, trades.settlementcode, trades.privatebroker, trades.brokersettlementdate, trades.branchcode, trades.dealercode, trades.dealerprice, trades.dealernetamount, trades.dealeraccruedate, trades.dealeraccruetbinomalbit1, trades.dealeraccruetbtoplambit2, trades.userrefbit2, trades.dealerpricenominal, trades.dealernetamountnominal, ksd1.ksd, ksd2.ksd, trades.transactiondate, account.customercode, mstibtaccount.ibtaccnumber, mstftaccount.maxirel , MSTDEALER.uetsdealer, trades.marketcode ";
                        lcSquery = lcSquery + ", trades.isin ";
                        lcSquery = lcSquery + ", mstftaccount.status";
                        lcSquery = lcSquery + " order by    ";
                        // Rows with no IBT account number sort as 999. Ties are ordered by acktip
                        // descending, then square-off id, then dealer code, so the rows of each
                        // square-off group stay together.
                        lcSquery = lcSquery + " case when mstibtaccount.ibtaccnumber is null then 999";
                        lcSquery = lcSquery + " else mstibtaccount.ibtaccnumber";
                        lcSquery = lcSquery + " end ,userrefbit2 desc,";
                        lcSquery = lcSquery + " trades.squareoffuniqueid,";
                        lcSquery = lcSquery + " trades.dealercode";
                        // Stored on loLdcommon so the finally block can dispose it on every path.
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSquery, loLdcommon.gcConn);

                        loLdcommon.moDataadapter.Fill(loTrade);

                        // An empty result returns null just like a failure. The caller can tell
                        // them apart only through gcErrormessage.
                        if (loTrade.Rows.Count == 0)
                        {
                            loLdcommon.gcErrormessage = "No Records Found!";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            loTrade?.Dispose();
                            loTrade = null;
                            lcSquery = null;
                            return null;
                        }
                        else

                        {
                            // On success the connection is closed before returning, and the table
                            // is handed to the caller to own.
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            lcSquery = null;
                            return loTrade;
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // Reads the first number after "line " in the stack trace; without one the value
                // stays 0. The Index check also skips a match at the very start of the trace.
                int liLineNumber = 0;
                if (Regex.IsMatch(ex.StackTrace, @"line (\d+)"))
                {
                    if (Conversion.Val(Regex.Match(ex.StackTrace, @"line (\d+)").Index) > 0)
                    {
                        Int32.TryParse(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line ", 0) + 5), "^\\d+").Value, out liLineNumber);
                    }
                }
                // Replaces any earlier gcErrormessage with the exception text, the method name and
                // that number.
                loLdcommon.gcErrormessage = ex.Message + Environment.NewLine + " function : " + MethodBase.GetCurrentMethod().Name + " - line : " + liLineNumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The SQL text, whether complete or partial, goes to the log. The user id and
                // login IP address are joined into one argument.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSquery);
                return null;
            }
            finally
            {
                // Runs after every return, including the early ones, so the caller's adapter and
                // connection are always disposed and set to null. A later call needs a newly
                // opened connection assigned to gcConn.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }


    }
}
