/*
 * Builds and runs one Oracle query that returns stock movement rows for a single product code as a
 * DataTable named "sebimtftransfer". It returns null with loLdcommon.gcErrormessage set when a
 * check fails or the query throws. Checks run first against the shared loLdcommon state: an open
 * connection, a 64-bit process on a 64-bit OS, a nonzero product code and product type "T". A
 * branch and family filter clause is then derived from loLdcommon's branch settings and spliced
 * into three UNION ALL selects covering FSTO, SO1/SO2 bonus and STO movements. The finally block
 * disposes loLdcommon.gcConn and sets it to null, so the caller must supply a fresh connection
 * before reusing loLdcommon.
 */
using System;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using BLL;
using System.Data;
using riskdetails;
using System.Text.RegularExpressions;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BllDisposable
    {
        /// <summary>
        /// tdVardate caps a.transactiondate and is emitted as vardate. tdSqoffdate becomes duedate
        /// and sqoffdate, and is the cutoff for the sqoff1/sqoff2 tests. tdFundedstockdate is the
        /// settlementdate of FSTO rows and, when tnFundedstockatcost is nonzero, also caps their
        /// paymentdate.
        /// </summary>
        public DataTable Sebimtffundedstocks(ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype, DateTime tdTransactiondate, DateTime tdVardate, DateTime tdSqoffdate, DateTime tdFundedstockdate,int tnFundedstockatcost)
        {
            // Declared outside the try so the catch block can pass whatever SQL was built so far
            // to the error log.
            string lcsql = string.Empty;
            DataTable loTable = new DataTable();
            try
            {
                // This early return still runs the finally block, so the connection is disposed
                // and nulled even though it was never open.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Assemblycommon.ReturnErrorMessage(1);
                    return null;
                }
                // The bitness check only applies on a 64-bit OS; on a 32-bit OS any process
                // passes.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = Assemblycommon.ReturnErrorMessage(205);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Each rejection closes the connection itself before returning, and the finally
                // block then disposes it.
                if (tnProductcode == 0)
                {
                    loLdcommon.gcErrormessage = Assemblycommon.ReturnErrorMessage(326);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // The type is trimmed first, so " T " passes; the subqueries below also hard-code
                // producttype 'T'.
                if (tcProducttype.Trim() != "T")
                {
                    loLdcommon.gcErrormessage = Assemblycommon.ReturnErrorMessage(473);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // Both clauses stay empty unless gcBranchid starts with "S" and is not "SU". In
                // that case the query is not restricted by branch or family at all.
                string lcBranchpos = string.Empty;
                string lcfamilypos = string.Empty;
                if (loLdcommon.gcBranchid.Substring(0, 1) == "S")
                {
                    if (loLdcommon.gcBranchid != "SU")
                    {
                        // With gnSubho set to 1 the branch clause lists gaSubbranchho; otherwise
                        // it falls to the single gcBranchcode below.
                        if (loLdcommon.gnSubho == 1)
                        {
                            lcBranchpos = " AND trim(f.branchcode) in  (";
                            // The list stops at the first blank entry. For example, {"A","B",""}
                            // gives " AND trim(f.branchcode) in  ('A','B')".
                            for (int i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcBranchpos = lcBranchpos + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                // The blank test looks ahead at entry i+1, so entry i is already
                                // appended before its successor decides between a comma and the
                                // closing parenthesis.
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcBranchpos = lcBranchpos + ",";
                                    }
                                    else
                                    {
                                        lcBranchpos = lcBranchpos + ")";
                                        break;
                                    }
                                }
                            }
                            // When no blank entry ended the loop, the parenthesis is still open.
                            // For example, {"A","B"} appends 'A', a comma and 'B', then gets ")"
                            // here.
                            if (!lcBranchpos.EndsWith(")")) lcBranchpos = lcBranchpos + ")";
                            // The family clause is only built on the gnSubho path and only when at
                            // least one of these seven flags equals 1.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                int i = 0;
                                lcfamilypos = " AND trim(f.familycode) in  (";
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    // Whichever flag matched, the quoted gaSubbranchcode entry is
                                    // appended, so the flags decide only whether the clause
                                    // exists, not its contents.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcfamilypos = lcfamilypos + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcfamilypos = lcfamilypos + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcfamilypos = lcfamilypos + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcfamilypos = lcfamilypos + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcfamilypos = lcfamilypos + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcfamilypos = lcfamilypos + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else
                                    {
                                        lcfamilypos = lcfamilypos + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    // Same look-ahead rule as the branch list: a blank next entry
                                    // closes the list and stops the loop.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcfamilypos = lcfamilypos + ",";
                                        }
                                        else
                                        {
                                            lcfamilypos = lcfamilypos + ")";
                                            break;
                                        }
                                    }
                                }
                                // Closes the list when the loop ran to the end of gaSubbranchcode
                                // without meeting a blank entry.
                                if (!lcfamilypos.EndsWith(")")) lcfamilypos = lcfamilypos + ")";
                            }
                        }
                        else
                        {
                            // For gcBranchcode "B1" this gives " AND trim(f.branchcode) in
                            // ('B1')". No family clause is added on this path.
                            lcBranchpos = " AND trim(f.branchcode) in  ('" + loLdcommon.gcBranchcode + "')";
                        }
                    }
                }
                // All three selects below must keep the same number, order and compatible types of
                // columns for UNION ALL to work. A column added to one must be added to all three.
                lcsql = string.Empty;
                lcsql = lcsql + "select f.firmnumber, f.jiffykey, f.familycode customercode, f.bankcode, f.bankbranch, f.branchcode, ";
                lcsql = lcsql + "f.accountnumber, c.productcode, a.PRODUCTCODE productsubtype,'STOCK CODE' ISIN, c.description,";
                lcsql = lcsql + "a.transactiondate serialnumberdate,a.productcode+productsubtype serialnumber,'' invoicenumber,";
                lcsql = lcsql + "'' invoicedate,0 clientrefnumber,3 transcode,3 originaltranscode,a.transactiondate transactiondate, ";
                // Dates are formatted with the invariant culture so the month abbreviation does
                // not depend on the machine's culture, and Oracle parses it back with
                // 'dd-Mon-yyyy'.
                lcsql = lcsql + "to_date('" + tdFundedstockdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy') settlementdate,";
                lcsql = lcsql + "to_date('" + tdSqoffdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy') duedate,";
                // FSTO rows are sign-flipped. An actualquantity of 10 becomes quantity -10, AMOUNT
                // 500 becomes -500, and charges is DIVIDENDRATE times the negated quantity.
                lcsql = lcsql + "(-1*actualquantity) quantity,quantity Originalquantity,(-1*AMOUNT) amount,0 invoiceamount,DIVIDENDRATE*(-1*quantity) charges,tardcode tardcode,tardcode terminalcode,a.productcode productcode, ";
                lcsql = lcsql + "productsubtype  producttype, 0 faceprice, 0 stockprice, 'O' buyselltag,0 exchangerate,";
                lcsql = lcsql + "0 prepaymentaction,0 prepaymentrate,0 prepaymentdays,0 curramount,";
                lcsql = lcsql + "0 penalrate,0 intrate,a.productcode securitycode,0 creditdeliveryaction,0 debitdeliveryaction,0 enterdvp,servicetax,";
                lcsql = lcsql + "junamount,0 exchangetransactionno,0 datasource,'' optionaction,to_date('" + tdVardate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy') vardate,to_date('" + tdSqoffdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy') sqoffdate,1 varperiod,faceprice facepricerd,acqrate acqrate, ";
                lcsql = lcsql + "loanamount loanamount, f.sharedplid, ";
                lcsql = lcsql + "0 gainamount, SHORTTERM*(-1*quantity) shortterm from stockmovements a, stockmaster c ,family f  ";
                lcsql = lcsql + "where f.firmnumber = :firmnumber and 1 = 1 ";
                // The branch and family clauses each start with " AND", so they can follow the
                // join condition directly. When empty, they add nothing.
                lcsql = lcsql + "AND f.familycode = a.familycode " + lcBranchpos + lcfamilypos;
                lcsql = lcsql + "AND a.fundcode = c.productcode ";
                lcsql = lcsql + "AND a.transactiontype IN ('FSTO')";
                // With tnFundedstockatcost at 0 no paymentdate bound is applied to FSTO rows; any
                // other value keeps only rows paid on or before tdFundedstockdate.
                if (tnFundedstockatcost == 0)
                {
                    lcsql = lcsql + " ";
                }
                else
                {
                    lcsql = lcsql + " and paymentdate <= to_date('" + tdFundedstockdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy')";
                }
                // A row is kept when sqoff1 is null or 'N', or is 'Y' with paymentdate after
                // tdSqoffdate. A 'Y' row with null paymentdate fails the comparison and is
                // dropped, as is any other flag value.
                lcsql = lcsql + " and (sqoff1 is null or sqoff1 = 'N' or  (sqoff1 = 'Y' and paymentdate > to_date('" + tdSqoffdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy')))";
                lcsql = lcsql + " and (sqoff2 is null or sqoff2 = 'N' or  (sqoff2 = 'Y' and paymentdate > to_date('" + tdSqoffdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy')))";
                lcsql = lcsql + " and sebitransferdt is not null ";
                lcsql = lcsql + " and a.firmnumber = :firmnumber and c.firmnumber = :firmnumber";
                // Movements dated after tdVardate are excluded in all three selects.
                lcsql = lcsql + " AND a.transactiondate <= to_date('" + tdVardate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy')";
                lcsql = lcsql + " AND (c.productcode, producttype) IN ";
                lcsql = lcsql + " (SELECT productcode, producttype FROM stocksystems WHERE firmnumber = :firmnumber and ";
                // The product code is written into the SQL text, while the firm number goes
                // through the :firmnumber bind variable.
                lcsql = lcsql + " productcode = " + tnProductcode.ToString() + " and producttype ='T' ";
                // LPAD pads both sides to six characters with zeros so codes compare as text. For
                // example, a brokercode of 42 becomes '000042'.
                lcsql = lcsql + " AND (LPAD (productstype, 6, 0), LPAD (exchangecode, 6, 0))  ";
                lcsql = lcsql + " IN (SELECT LPAD (brokercode, 6, 0), LPAD(exchangecode, 6, 0) ";
                // The brokers table is cross-joined with the parameters row named
                // EXCHANGECODENSDL. If that row is missing, this half yields nothing and only
                // cmbpsbroker pairs can match.
                lcsql = lcsql + "  FROM brokers,(SELECT val FROM parameters WHERE fieldname = 'EXCHANGECODENSDL') e ";
                lcsql = lcsql + "   UNION ALL";
                // Every cmbpsbroker code is paired with the literal exchange code '111111', so
                // stocksystems rows with that exchange code match on broker alone.
                lcsql = lcsql + "   SELECT LPAD (brokercode, 6, 0), LPAD ('111111', 6, 0) exchangecode ";
                lcsql = lcsql + "    FROM cmbpsbroker) ";
                lcsql = lcsql + " AND firmnumber = :firmnumber)";
                // Rows whose jiffykey equals this twelve-character literal are left out. Null
                // jiffykey values also fail the comparison and are dropped.
                lcsql = lcsql + " AND jiffykey <> '000000000000'";
                lcsql = lcsql + " UNION ALL";
                // The second select returns bonus SO1/SO2 movements with unpaid status, using the
                // same column list as the first.
                lcsql = lcsql + " select f.firmnumber, f.jiffykey, f.familycode customercode, f.bankcode, f.bankbranch, f.branchcode, ";
                lcsql = lcsql + "f.accountnumber, c.productcode, a.PRODUCTCODE productsubtype,'STOCK CODE' ISIN, c.description,";
                // serialnumberdate and settlementdate are clamped to a fixed cutoff date: any
                // earlier transactiondate is reported as the cutoff, and later ones pass through
                // unchanged.
                lcsql = lcsql + "(CASE WHEN transactiondate < '01-APR-2007' THEN to_date('01-APR-2007') ELSE transactiondate END) serialnumberdate,a.productcode+productsubtype serialnumber,'' invoicenumber,";
                lcsql = lcsql + "'' invoicedate,0 clientrefnumber,3 transcode,3 originaltranscode,";
                // Unlike the first select, the reported transactiondate here is always tdVardate
                // rather than the row's own date.
                lcsql = lcsql + "to_date('" + tdVardate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy') transactiondate,";
                lcsql = lcsql + "(CASE WHEN transactiondate < '01-APR-2007' THEN to_date('01-APR-2007') ELSE transactiondate END) settlementdate,";
                lcsql = lcsql + "to_date('" + tdSqoffdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy') duedate,";
                // Quantities and amounts keep their stored sign in this select, so charges and
                // shortterm are also positive multiples of quantity.
                lcsql = lcsql + "(actualquantity) quantity,quantity Originalquantity,AMOUNT amount,0 invoiceamount,DIVIDENDRATE*(quantity) charges,tardcode tardcode,tardcode terminalcode,a.productcode productcode, ";
                lcsql = lcsql + "productsubtype  producttype, 0 faceprice, 0 stockprice, 'O' buyselltag,0 exchangerate,";
                lcsql = lcsql + "0 prepaymentaction,0 prepaymentrate,0 prepaymentdays,0 curramount,";
                lcsql = lcsql + "0 penalrate,0 intrate,a.productcode securitycode,0 creditdeliveryaction,0 debitdeliveryaction,0 enterdvp,servicetax,";
                lcsql = lcsql + "junamount,0 exchangetransactionno,0 datasource,'' optionaction,to_date('" + tdVardate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy') vardate,to_date('" + tdSqoffdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy') sqoffdate,1 varperiod,faceprice facepricerd,acqrate acqrate, ";
                lcsql = lcsql + "loanamount loanamount, f.sharedplid, ";
                lcsql = lcsql + "0 gainamount, SHORTTERM*(quantity) shortterm from stockmovements a, stockmaster c ,family f  ";
                lcsql = lcsql + "where f.firmnumber = :firmnumber and 1 = 1 ";
                lcsql = lcsql + "AND f.familycode = a.familycode " + lcBranchpos + lcfamilypos;
                lcsql = lcsql + "AND a.fundcode = c.productcode ";
                // Only SO1 and SO2 rows whose originalbonustransum is 'BON' and whose paymentdate
                // is null reach the result.
                lcsql = lcsql + "AND a.transactiontype IN ('SO1','SO2') ";
                lcsql = lcsql + "AND a.originalbonustransum = 'BON' ";
                lcsql = lcsql + " and sebitransferdt is not null ";
                lcsql = lcsql + " and a.firmnumber = :firmnumber and c.firmnumber = :firmnumber";
                lcsql = lcsql + " and (paymentdate is null) ";
                lcsql = lcsql + " AND a.transactiondate <= to_date('" + tdVardate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy')";
                lcsql = lcsql + " AND (c.productcode, producttype) IN ";
                lcsql = lcsql + " (SELECT productcode, producttype FROM stocksystems WHERE firmnumber = :firmnumber and ";
                lcsql = lcsql + " productcode = " + tnProductcode.ToString() + " and producttype ='T' ";
                lcsql = lcsql + " AND (LPAD (productstype, 6, 0), LPAD (exchangecode, 6, 0))  ";
                lcsql = lcsql + " IN (SELECT LPAD (brokercode, 6, 0), LPAD(exchangecode, 6, 0) ";
                lcsql = lcsql + "  FROM brokers,(SELECT val FROM parameters WHERE fieldname = 'EXCHANGECODENSDL') e ";
                lcsql = lcsql + "   UNION ALL";
                lcsql = lcsql + "   SELECT LPAD (brokercode, 6, 0), LPAD ('111111', 6, 0) exchangecode ";
                lcsql = lcsql + "    FROM cmbpsbroker) ";
                lcsql = lcsql + " AND firmnumber = :firmnumber)";
                lcsql = lcsql + " AND jiffykey <> '000000000000'";
                lcsql = lcsql + " UNION ALL";
                // The third select returns STO movements with the row's own transcode, transaction
                // date and duedate, and 'B' as buyselltag.
                lcsql = lcsql + " select   f.firmnumber, f.jiffykey, f.familycode customercode, f.bankcode, f.bankbranch, f.branchcode, ";
                lcsql = lcsql + "f.accountnumber, c.productcode, a.PRODUCTCODE productsubtype,'STOCK CODE' ISIN, c.description,";
                lcsql = lcsql + "a.transactiondate serialnumberdate,a.productcode+productsubtype serialnumber,'' invoicenumber,";
                lcsql = lcsql + "'' invoicedate,0 clientrefnumber,a.transcode,a.transcode originaltranscode,a.transactiondate transactiondate, ";
                lcsql = lcsql + "transactiondate settlementdate,duedate,";
                // The CASE takes the first WHEN that matches. For transcode 70 with pledgeaction
                // not 'Y', actualquantity -5 and a nonzero actualamount, the fourth WHEN fails and
                // the fifth gives 0. With actualamount 0 the fourth gives -5, and with
                // pledgeaction 'Y' the third gives quantity.
                lcsql = lcsql + "(CASE WHEN a.transcode IN ('30','63') THEN actualquantity ";
                lcsql = lcsql + "WHEN a.TRANSCODE IN ('10','11') THEN actualquantity	 ";
                lcsql = lcsql + "WHEN a.pledgeaction = 'Y' AND a.transcode <> '60' THEN quantity ";
                lcsql = lcsql + "WHEN a.transcode NOT IN (70,71,72) OR (a.transcode IN (70,71,72) and (actualquantity > 0 or actualamount =0)) THEN a.ACTUALQUANTITY ";
                lcsql = lcsql + "WHEN a.transcode IN (70,71,72) AND actualquantity < 0 THEN 0 ";
                lcsql = lcsql + "ELSE actualquantity    END) quantity,";
                lcsql = lcsql + "Originalquantity Originalquantity,";
                // The amount CASE follows the same ladder as quantity, so a row zeroed there also
                // gets amount 0.
                lcsql = lcsql + "(CASE WHEN a.transcode IN ('30','63') THEN AMOUNT ";
                lcsql = lcsql + "WHEN a.TRANSCODE IN ('10','11') THEN amount ";
                lcsql = lcsql + "WHEN a.pledgeaction = 'Y' AND a.transcode <> '60' THEN amount ";
                lcsql = lcsql + "WHEN a.transcode NOT IN (70,71,72) OR (a.transcode IN (70,71,72) and (actualquantity > 0 or actualamount =0)) THEN AMOUNT ";
                lcsql = lcsql + "WHEN a.transcode IN (70,71,72) AND actualquantity < 0 THEN 0 ";
                lcsql = lcsql + "ELSE AMOUNT    END) amount,";
                // STO rows carry zero charges, shortterm and gainamount, unlike the two selects
                // above.
                lcsql = lcsql + "0 invoiceamount,0 charges,tardcode tardcode,tardcode terminalcode, a.productcode productcode, productsubtype producttype, ";
                lcsql = lcsql + "0 faceprice, 0 stockprice, 'B' buyselltag,0 exchangerate,";
                lcsql = lcsql + "PREPAYMENTACTION prepaymentaction,0 prepaymentrate,0 prepaymentdays,0 curramount,";
                lcsql = lcsql + "0 penalrate,0 intrate,a.productcode securitycode,0 creditdeliveryaction,0 debitdeliveryaction,0 enterdvp,servicetax,";
                // vardate here comes from the row's created column instead of tdVardate.
                lcsql = lcsql + " junamount,0 exchangetransactionno,0 datasource,'' optionaction,created vardate,to_date('" + tdSqoffdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy') sqoffdate,";
                lcsql = lcsql + " 1 varperiod,faceprice facepricerd,acqrate acqrate, loanamount loanamount, f.sharedplid, ";
                lcsql = lcsql + "0 gainamount,0 shortterm ";
                lcsql = lcsql + "  FROM stockmovements a, stockmaster c ,family f WHERE f.firmnumber = :firmnumber and 1 = 1 ";
                lcsql = lcsql + "and f.familycode = a.familycode " + lcBranchpos + lcfamilypos;
                lcsql = lcsql + "AND a.fundcode = c.productcode ";
                lcsql = lcsql + "AND a.transactiontype in ('STO') ";
                lcsql = lcsql + " and sebitransferdt is not null ";
                lcsql = lcsql + " and a.firmnumber = :firmnumber and c.firmnumber = :firmnumber";
                // Non-pledge movements are kept. Pledge movements are kept only when pledgeaction
                // is 'D' or recorddata starts with 'PLD'.
                lcsql = lcsql + " AND ((a.pledgestockmovement is null) or (a.pledgestockmovement is not null and pledgeaction = 'D')  or (a.pledgestockmovement is not null and pledgeaction <> 'D' and substr(a.recorddata,1,3) = 'PLD')   ) ";
                lcsql = lcsql + " AND a.transactiondate <= to_date('" + tdVardate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "','dd-Mon-yyyy') ";
                lcsql = lcsql + " AND (c.productcode, producttype) IN ";
                lcsql = lcsql + " (SELECT productcode, producttype FROM stocksystems WHERE firmnumber = :firmnumber and ";
                lcsql = lcsql + " productcode = " + tnProductcode.ToString() + " and producttype ='T' ";
                lcsql = lcsql + " AND (LPAD (productstype, 6, 0), LPAD (exchangecode, 6, 0))  ";
                lcsql = lcsql + " IN (SELECT LPAD (brokercode, 6, 0), LPAD(exchangecode, 6, 0) ";
                lcsql = lcsql + "  FROM brokers,(SELECT val FROM parameters WHERE fieldname = 'EXCHANGECODENSDL') e ";
                lcsql = lcsql + "   UNION ALL";
                lcsql = lcsql + "   SELECT LPAD (brokercode, 6, 0), LPAD ('111111', 6, 0) exchangecode ";
                lcsql = lcsql + "    FROM cmbpsbroker) ";
                lcsql = lcsql + " AND firmnumber = :firmnumber)";
                // The ORDER BY applies to the whole union. Position 8 is c.productcode, then
                // serialnumber and transcode break ties.
                lcsql = lcsql + " AND jiffykey <> '000000000000' order by 8,serialnumber,transcode";

                OracleCommand loCommand = new OracleCommand(lcsql, loLdcommon.gcConn);
                // Binding by name lets the single firmnumber parameter supply every :firmnumber
                // occurrence across the three selects and their subqueries.
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                // The adapter is kept on loLdcommon so the finally block can dispose it whether
                // Fill succeeds or throws.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loTable);
                loTable.TableName = "sebimtftransfer";
                // The connection is closed before returning; the finally block then disposes it
                // and sets gcConn to null.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Cleared only on success, so on failure lcsql still holds the full statement for
                // the error log.
                lcsql = null;
                return loTable;
            }
            catch (Exception ex)
            {
                // Stays 0 when the stack trace has no "line N" text or the match sits at position
                // 0.
                int lnerrorer = 0;
                if (Regex.IsMatch(ex.StackTrace, "line \\d+"))
                {
                    if (Microsoft.VisualBasic.Conversion.Val(Regex.Match(ex.StackTrace, "line \\d+").Index) > 0)
                    {
                        // This reads the number after the last "line " in the trace, the line of
                        // this method's own frame.
                        lnerrorer = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf("line ") + 5));
                    }
                }

                // The message joins the exception text, this method's name and the parsed number,
                // as in "Processing failed - <message>", a newline, then "Method name:
                // Sebimtffundedstocks -linenumbercs-0".
                loLdcommon.gcErrormessage = "Processing failed - " + ex.Message + Environment.NewLine + "Method name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " -linenumbercs-" + lnerrorer.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log receives the user id joined directly to the login IP address, along with
                // the SQL built up to the failure point.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcsql);
                return null;
            }
            finally
            {
                // Runs after every return above, including the early rejections, so loLdcommon
                // never keeps this adapter or connection after the call.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // gcConn is disposed and nulled even after a successful fill, so each call
                // consumes the connection it was given.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
