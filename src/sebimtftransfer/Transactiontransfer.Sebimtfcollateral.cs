/*
 * Builds and runs one Oracle query that sums collateral quantities per security for a single
 * product code and returns the rows, each with the same set of literal header columns, as a
 * DataTable. The call is first rejected, with a null return and a message in gcErrormessage, when
 * the connection is not open, a 32-bit process runs on a 64-bit OS, the product code is zero or
 * the product type is not EQ. It then builds an optional branch restriction from the branch
 * settings on loLdcommon and adds that same restriction to each of three SELECT branches: open
 * balances from collbookbal, the day's buy entries from COLLBOOK and the day's buy entries from
 * COLLTRANS. All shared state lives on loLdcommon: the connection, the adapter, the error message,
 * and the branch arrays and flags. On every path the finally block disposes the connection and
 * sets gcConn to null, so each call needs a new open connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using Thread = System.Threading.Thread;
using System.Linq;
using System.Timers;
using BLL;
using System.Reflection;
using Microsoft.VisualBasic;
using System.Diagnostics;
using Ldcommon;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BllDisposable
    {
        /// <summary>
        /// Returns null on every failure, so callers must read gcErrormessage whenever the result
        /// is null. A successful call can still return a table with zero rows. tdVardate sets every
        /// date cut-off in the query. tnApplyelmonNormalstk decides whether the RECTYPE restriction
        /// applies.
        /// </summary>
        public DataTable Sebimtfcollateral(ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype, DateTime tdTransactiondate, int tnApplyelmonNormalstk, DateTime tdVardate, DateTime tdPoadate)
        {
            // Declared outside the try block so the catch can pass the SQL built so far to the
            // error log. If the failure happens before the query is built, the string is still
            // empty.
            string lcSqlcmd = string.Empty;
            // Filled by the adapter only on the success path. On the rejection paths and in the
            // catch, this object is not returned.
            var loDs = new DataTable();
            try
            {
                // This check does not close the connection itself, because the connection is not
                // open. The finally block still disposes the connection and sets gcConn to null.
                // gcConn must be non-null when the method is called.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Pls Check the Database Connection";
                    return null;
                }

                // The check applies only on a 64-bit OS. On a 32-bit OS any process passes. On a
                // 64-bit OS, a 32-bit process is rejected.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "This Application Run only 64 Bit Mode. Pls Change AnyCPU Preperty to x64";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // A product code of zero is rejected before any SQL is built. Every branch filters
                // on B.PRODUCTCODE equal to this value.
                if (tnProductcode == 0)
                {
                    loLdcommon.gcErrormessage = "Product Code cannot be Zero. Stop the transaction";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                // The value is compared after trimming, so "EQ " passes. A null tcProducttype
                // throws here and reaches the catch, which also returns null.
                if (tcProducttype.Trim() != "EQ")
                {
                    loLdcommon.gcErrormessage = "Currently This Functionality is Not Available";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                // lcsqlstring2 holds the main list of allowed branches. lcsqlstring3 holds an
                // optional UNION of extra branches. Both are added inside "TRIM(B.BRANCHCODE) IN
                // (...)", and only when lcsqlstring2 is non-empty. If both stay empty, no branch
                // restriction is applied.
                string lcsqlstring2 = string.Empty;
                string lcsqlstring3 = string.Empty;

                // Only branch ids starting with "H" get a restriction. Any other id, and "H1"
                // itself, leaves lcsqlstring2 empty, so every branch is included. An empty
                // gcBranchid makes Substring throw, which reaches the catch.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H1")
                    {
                        // When gnSubho is 1, the branch list is built from the gaSubbranchho array
                        // and the filter flags. Any other value uses the two-character prefix
                        // match in the else branch.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // The opening bracket here is closed by the loop or by the check after
                            // it. If gaSubbranchho is empty, no WHERE is added and the subquery
                            // returns every branch.
                            lcsqlstring2 = " SELECT BRANCHCODE FROM (Select TRIM(BRANCHCODE) AS BRANCHCODE FROM BRANCH ";
                            // Worked example: {"S1","S2",""} gives "WHERE TRIM(SUBHO1) ='S1' OR
                            // TRIM(SUBHO1) ='S2' )". The entries are copied into the SQL text
                            // inside quotes exactly as stored.
                            for (int lsubbranchhoncount = 0; lsubbranchhoncount <= loLdcommon.gaSubbranchho.Length - 1; lsubbranchhoncount++)
                            {
                                lcsqlstring2 = lcsqlstring2 + (lsubbranchhoncount == 0 ? "  WHERE" : "") + " TRIM(SUBHO1) ='" + loLdcommon.gaSubbranchho[lsubbranchhoncount] + "'";
                                // The loop adds an OR only when the next entry is non-blank. At
                                // the first blank entry it closes the bracket and stops, so the
                                // array is read as a list ending at its first blank. With no blank
                                // entry, the bracket is closed after the loop.
                                if (lsubbranchhoncount + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lsubbranchhoncount + 1].Trim() != string.Empty)
                                        lcsqlstring2 += "  OR  ";
                                    else
                                    {
                                        lcsqlstring2 += "  ) ";
                                        break;
                                    }
                                }
                            }
                            // This adds the closing bracket when the loop ran to the end without
                            // meeting a blank entry. Without it, the IN list would be left
                            // unbalanced.
                            if (!lcsqlstring2.TrimEnd().EndsWith(")"))
                                lcsqlstring2 += "  ) ";
                            // The extra UNION is built only when at least one of the seven filter
                            // flags is 1. Each entry of gaSubbranchcode then adds one SELECT
                            // against BRANCH.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                int lsbrancount = 0;
                                // The result has the shape "UNION SELECT BRANCHCODE FROM ( SELECT
                                // ... UNION SELECT ... )". It is placed directly after
                                // lcsqlstring2 inside the same IN (...), so the two branch lists
                                // merge.
                                lcsqlstring3 = "   UNION " ;
                                lcsqlstring3 += "  SELECT BRANCHCODE FROM (";
                                // As with gaSubbranchho, the list ends at the first blank entry
                                // after the current one. The bracket is closed at that point, or
                                // after the loop.
                                for (lsbrancount = 0; lsbrancount <= loLdcommon.gaSubbranchcode.Length - 1; lsbrancount++)
                                {
                                    // Only one column is matched, chosen by the first flag set in
                                    // this order: family, subfamily, dealer, current dealer, team
                                    // leader, introducer. If none of those is set, RELATIONSHIPMGR
                                    // is used, which the outer condition leaves for
                                    // gnRelationshipfilter.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                        lcsqlstring3 = lcsqlstring3 + "   SELECT TRIM(BRANCHCODE) AS BRANCHCODE FROM BRANCH WHERE TRIM(FAMILY)='" + loLdcommon.gaSubbranchcode[lsbrancount] + "'";
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                        lcsqlstring3 = lcsqlstring3 + "   SELECT TRIM(BRANCHCODE) AS BRANCHCODE FROM BRANCH WHERE TRIM(SUBFAMILY)='" + loLdcommon.gaSubbranchcode[lsbrancount] + "'";
                                    else if (loLdcommon.gnDealerfilter == 1)
                                        lcsqlstring3 = lcsqlstring3 + "   SELECT TRIM(BRANCHCODE) AS BRANCHCODE FROM BRANCH WHERE TRIM(DEALERCODE)='" + loLdcommon.gaSubbranchcode[lsbrancount] + "'";
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                        lcsqlstring3 = lcsqlstring3 + "   SELECT TRIM(BRANCHCODE) AS BRANCHCODE FROM BRANCH WHERE TRIM(CURDEALERCODE)='" + loLdcommon.gaSubbranchcode[lsbrancount] + "'";
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                        lcsqlstring3 = lcsqlstring3 + "   SELECT TRIM(BRANCHCODE) AS BRANCHCODE FROM BRANCH WHERE TRIM(TEAMLEADERCODE)='" + loLdcommon.gaSubbranchcode[lsbrancount] + "'";
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                        lcsqlstring3 = lcsqlstring3 + "   SELECT TRIM(BRANCHCODE) AS BRANCHCODE FROM BRANCH WHERE TRIM(INTRODUCERCODE)='" + loLdcommon.gaSubbranchcode[lsbrancount] + "'";
                                    else
                                        lcsqlstring3 = lcsqlstring3 + "   SELECT TRIM(BRANCHCODE) AS BRANCHCODE FROM BRANCH WHERE TRIM(RELATIONSHIPMGR)='" + loLdcommon.gaSubbranchcode[lsbrancount] + "'";
                                    // Same look-ahead as the SUBHO1 loop. A non-blank next entry
                                    // adds UNION, and a blank next entry closes the bracket and
                                    // stops the loop.
                                    if (lsbrancount + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lsbrancount + 1].Trim() != string.Empty)
                                            lcsqlstring3 += "  UNION  ";
                                        else
                                        {
                                            lcsqlstring3 += " ) ";
                                            break;
                                        }
                                    }
                                }
                                // This closes the bracket when every entry was non-blank, so the
                                // loop never hit the break.
                                if (!lcsqlstring3.TrimEnd().EndsWith(")"))
                                    lcsqlstring3 += " ) ";
                            }

                        }
                        else
                        {
                            // Only branches whose first two characters equal gcBranchcode are
                            // included. A gcBranchcode of any other length matches no branch.
                            lcsqlstring2 = " SELECT BRANCHCODE FROM (Select TRIM(BRANCHCODE) AS BRANCHCODE FROM BRANCH WHERE SUBSTR(BRANCHCODE, 1,2)='" + loLdcommon.gcBranchcode + "')";
                        }
                    }
                }

                #region SQLCMD

                // The query consists of three SELECT branches. Each returns the same sixteen
                // output columns in the same order, and Oracle requires this for the UNION ALL and
                // UNION that join them.
                lcSqlcmd = string.Empty;
                //PREFERENCE
                lcSqlcmd = lcSqlcmd + "SELECT * FROM(";

                // Most header columns are fixed literals written into every row. Only DEP_DATE,
                // TRANSACTION_DATE, REFERENCE_SEBI, SECURITY_CODE, PLACE_DATE and QUANTITY come
                // from data in this branch.
                lcSqlcmd = lcSqlcmd + " SELECT 'EQ' AS TRANS_TYPE,229915 as CLIENT_CODE,TO_CHAR(B.TRANSACTIONDATE,'YYYYMMDD') AS DEP_DATE,'69210000' AS DP_ID,'CC0ABCDE1234F' AS DOCUMENT_NO,";
                lcSqlcmd = lcSqlcmd + "'00000001' AS DPM_ID,B.TRANSACTIONDATE AS TRANSACTION_DATE,'NSDL' AS DEPOSITORY_TYPE,'' AS REMARK,B.DOCUMENTNO AS REFERENCE_SEBI,'N' AS MODE_OF_TRANSACTION,";
                lcSqlcmd = lcSqlcmd + "'DPI'AS TRANS_CODE,SECURITY_CODE,TO_CHAR(PLACEDATE,'YYYYMMDD') AS PLACE_DATE,'BATCH' AS BATCH_NO,SUM(CURRQTY) AS QUANTITY FROM (";
                // The inner SELECT groups collbookbal rows joined to STOCKTYPE/ISSUER. The outer
                // SELECT then sums their open quantity.
                lcSqlcmd = lcSqlcmd + "(SELECT TRIM(BRIDPRODUCTCODE) AS SECURITY_CODE,DOCUMENTNO,TRANSACTIONDATE,B.PARTYCODE,(CASE WHEN FIRSTAHOLDERPAN IS NULL OR FIRSTAHOLDERPAN='' THEN PANNO ELSE FIRSTAHOLDERPAN END) AS PANNO,(CASE WHEN COUNT(PARTYCODE)>1 THEN 'M' ELSE 'S' END) AS HOLDER,";
                // Open quantity is QTY minus TRANQTY, with a null TRANQTY counted as 0. Example:
                // QTY 100 and TRANQTY null gives 100, and QTY 100 and TRANQTY 30 gives 70.
                lcSqlcmd = lcSqlcmd + "QTY-(CASE WHEN TRANQTY IS NULL THEN 0 ELSE TRANQTY END) AS CURRQTY,PPRODUCTCODE,a.BRANCHPRODUCTCODE,NVL(A.BRANCHPRODUCTCODE,0) AS EIS_BRANCHPRODUCTCODE,PRODUCTPRODUCT AS ANALYSISPRODUCT_BAL,NVL(A.PRODUCTPRODUCT, '' ) AS EIS_ANALYSISPRODUCT_BAL,COMPANYCODE AS COMPANYCODE_BAL,";
                lcSqlcmd = lcSqlcmd + "BPNO AS BPNO,PRODUCTCODE AS PRODUCTCODE_BAL,TO_DATE(PLACEDATE) AS PLACEDATE_BAL,BROKERAGEAMT / SUM( QTY - TRANQTY ) AS AMOUNT,A.PRODUCTCODE,NVL(A.PLACEDATE,b.TRANSACTIONDATE) AS PLACEDATE,NVL(A.COMPANYCODE,COLLATERALCOMPANYCODE) AS COLLATERALCOMPANYCODE,RATE,VOUCHERNO,B.BRANCHCODE,BPSETNO,BERNO,BERDATE,";
                lcSqlcmd = lcSqlcmd + "VALUEDATE,FIFO,ID,TID,A.PRODUCTTYPE,QTY,A.PRODUCTID,BPPAPERCODE,BATCHNO,RECTYPE,SUBJECT,BPDEPOSITORYACCNO,BPNAME,IN71FOLIONO,B.BPACCOUNTNO,B.CLIENTCODE,FROMSERIALNO,TOSERIALNO,COLLECTEDBY,COLLECTEDFROM,";
                lcSqlcmd = lcSqlcmd + "RECEIVEDBY,TRANSDATE,ENTRYNO,NVL(DP.PARTICULARS,'DADVISER') AS CLIENTCLASSATION,RECVEXMKTRATE,RECVEXPRICE,REVEXSETNO,BATCHREFNO,DEPOSITORYCODE,REVEXSCRIPCODE,ISIN,UPDATESTATUS,CHECKFLAG,B.DEPOSITORYNAME,CONVERTED,MID,";
                lcSqlcmd = lcSqlcmd + "PBROKERAGERATE,PSETTRATE,PSTTRATE,PTURNOVERPERC,PBROKERAGECODE,TRANSTYPE,DPID,BPID,PCLIENTID,BENEFICIARIESID,REFDPID,REFBPID,REFBENEFICIARYID,REFCLIENTID,ETRDPID,ETRCEID,NSDLDPID,REFNSDLDPID,CDSLDPID,REFCDSLDPID,";
                lcSqlcmd = lcSqlcmd + "PANNO3,PANNO2,DELIVERYBASIS,DPCHARGES,CHADALFOLIOLINKKEYNAME,CHADALFOLIOLINKKEY,B.DOUBLEENTRYID FROM(SELECT BRANCHCODE,BRANCHPRODUCTCODE,COMPANYCODE AS COLLATERALCOMPANYCODE,BPPAPERCODE,BATCHNO,RECTYPE,SUBJECT,DOCUMENTNO,TRANSACTIONDATE,BPDEPOSITORYACCNO,BPNAME,IN71FOLIONO,BPACCOUNTNO,CLIENTCODE,TO_DATE(PLACEDATE)AS PLACEDATE,PRICE AS RATE,QTY,FROMSERIALNO,TOSERIALNO,COLLECTEDBY,COLLECTEDFROM,";
                lcSqlcmd = lcSqlcmd + "RECEIVEDBY,TRANSDATE,ENTRYNO,RECVEXMKTRATE,RECVEXPRICE,REVEXSETNO,BATCHREFNO,DEPOSITORYCODE,REVEXSCRIPCODE,ISIN,PRODUCTCODE,UPDATESTATUS,CHECKFLAG,DEPOSITORYNAME,AMOUNT AS BROKERAGEAMT,VOUCHERNO,CONVERTED,B.COMPANYCODE,BPSETNO,BERNO,BERDATE,VALUEDATE,FIFO,B.ID,TID,PRODUCTTYPE,MEASUREMENTCODE,ID AS PRODUCTID,MID,BROKERAGERATE AS PBROKERAGERATE,SETTRATE AS PSETTRATE,STTRATE AS PSTTRATE,TURNOVERPERC AS PTURNOVERPERC,";
                lcSqlcmd = lcSqlcmd + "BROKERAGECODE AS PBROKERAGECODE,TRANSTYPE,DPID,BPID,CLIENTID AS PCLIENTID,BENEFICIARIESID,REFDPID,REFBPID,REFBENEFICIARYID,REFCLIENTID,ETRDPID,ETRCEID,NSDLDPID,REFNSDLDPID,CDSLDPID,REFCDSLDPID,PANNO3,PANNO2,DELIVERYBASIS,DPCHARGES,CHADALFOLIOLINKKEYNAME,CHADALFOLIOLINKKEY,B.DOUBLEENTRYID FROM collbookbal ) B ";
                // The inner join on STOCKTYPEID keeps only balance rows whose product exists in
                // STOCKTYPE. The inner join on SCBRANCH keeps only rows whose branch is present
                // there.
                lcSqlcmd = lcSqlcmd + "JOIN (SELECT STOCKTYPEID ,PAPERCODE, ISSUERID AS COMPANYCODE, STOCKTYPEDESC, TRADE_STATUS, HOLD_STATUS, TRADE_SUSPENDEDON, CRISIL_GRADE,BRIDPRODUCTCODE, CRISIL_DATE, EFFECTIVE_DATE,HOLD_STATUS_COMMENT, SC_FULLNAME,SUB_SECTOR, SECTORCODE FROM STOCKTYPE LEFT JOIN ISSUER ON  STOCKTYPE.ISSUERID=ISSUER.I_CODE) A ON A.STOCKTYPEID=B.PRODUCTCODE JOIN SCBRANCH ON B.BRANCHCODE=SCBRANCH.BRANCHCODE  ";
                // Subquery C is a set of client/depository pairs built from CLIENTBB, CLIENT1,
                // CPSTATUS, CDSLCPSTATUS and STKPINADD. Oracle applies MINUS and UNION left to
                // right at equal precedence. It is left-joined, so rows with no matching pair are
                // kept with null link columns.
                lcSqlcmd = lcSqlcmd + "LEFT JOIN (SELECT CLIENTCODE, 'OPENACCOUNTNONPAN' AS CHADALFOLIOLINKKEYNAME, DEPOSITORYCODE AS CHADALFOLIOLINKKEY FROM CLIENTBB MINUS SELECT TRIM(CLIENTCODE) AS CLIENTCODE, 'OPENACCOUNTNONPAN', TRIM(DEPOSITORYCODE) FROM CLIENT1 ";
                lcSqlcmd = lcSqlcmd + "MINUS SELECT CLIENTCODE AS CLIENTCODE, 'CLOSEACCOUNTNOHOLDING', DEPOSITORYCODE FROM CPSTATUS UNION SELECT CLIENTCODE AS CLIENTCODE, 'CLOSEACCOUNTNOHOLDING', DEPOSITORYCODE FROM CDSLCPSTATUS ";
                lcSqlcmd = lcSqlcmd + "MINUS SELECT CLIENTCODE, 'OPENACCOUNTNONPAN', TRIM(DEPOSITORYCODE) FROM STKPINADD UNION SELECT A.CLIENTCODE, 'OPENACCOUNTNONPAN', TRIM(DEPOSITORYCODE) FROM CLIENT1 A LEFT JOIN CLIENTBB B ON A.CLIENTCODE=B.CLIENTCODE ";
                // The verification date is chosen by depository code, and a missing date falls
                // back to the fixed early literal, which keeps the row. A date D passes only when
                // D + 7 < tdVardate. Example: D seven days before tdVardate fails, and D eight
                // days before passes.
                lcSqlcmd = lcSqlcmd + "WHERE CLIENTSEBIPROOF = 'KYC REGISTRATION NUMBER' AND CLIENTBB_PAN_DESC ='Not Verified' AND TO_DATE(NVL(DECODE(DEPOSITORYCODE,'NSDL', RELPANDATENSDL, RELPANDATECDSL), '01-DEC-1899' ))+7 <TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') AND RELPANDATENSDL <> '31-DEC-9998' AND RELPANDATECDSL <> '31-DEC-9998' )C ";
                // The DP subquery combines TRADETRANSIN with TRADETRANSIN_ARCHIVE from a fixed
                // start date up to tdVardate. It groups them down to distinct
                // DOUBLEENTRYID/PARTICULARS/ADVISERCODE rows, which feed CLIENTCLASSATION.
                lcSqlcmd = lcSqlcmd + "ON B.CLIENTCODE=C.CLIENTCODE AND TRIM(B.DEPOSITORYCODE)=TRIM(C.CHADALFOLIOLINKKEY) LEFT JOIN (SELECT DOUBLEENTRYID, PARTICULARS, ADVISERCODE FROM(SELECT DOUBLEENTRYID, PARTICULARS, ADVISERCODE FROM TRADETRANSIN WHERE TRANSDATE BETWEEN TO_DATE('01/07/2007', 'DD/MM/YYYY')AND TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') ";
                lcSqlcmd = lcSqlcmd + "AND DOUBLEENTRYID <> '' UNION ALL SELECT DOUBLEENTRYID, PARTICULARS, ADVISERCODE FROM TRADETRANSIN_ARCHIVE WHERE TRANSDATE BETWEEN TO_DATE('01/07/2007', 'DD/MM/YYYY')AND TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') AND DOUBLEENTRYID <> '') GROUP BY DOUBLEENTRYID,PARTICULARS, ADVISERCODE)DP LEFT JOIN TRADEMST TM ON TM.ADVISERCODE = DP.ADVISERCODE WHERE";
                // Only balances placed on or before tdVardate and belonging to the requested
                // product are counted.
                lcSqlcmd = lcSqlcmd + "  (PLACEDATE <=TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "' ,'DD/MM/YYYY')) AND B.PRODUCTCODE = " + tnProductcode;
                // The same branch restriction is added to each of the three branches, so all three
                // stay limited to the same branches.
                if (lcsqlstring2 != string.Empty)
                    lcSqlcmd = lcSqlcmd + " AND TRIM(B.BRANCHCODE) IN (" + lcsqlstring2 + lcsqlstring3 + ")";
                // When tnApplyelmonNormalstk is non-zero, the left side is true and every RECTYPE
                // passes. When it is 0, the text becomes "(0 <> 0 OR RECTYPE IN (...))", so only
                // the three listed record types pass.
                lcSqlcmd = lcSqlcmd + " AND (" + tnApplyelmonNormalstk.ToString() + " <> 0 OR RECTYPE IN ('SME', 'NOR' , 'ELM' ))";
                // Only rows with a positive BROKERAGERATE are kept.
                lcSqlcmd = lcSqlcmd + "  AND (BROKERAGERATE > 0) ";
                lcSqlcmd = lcSqlcmd + " AND (PRODUCTTYPE ='E' OR PRODUCTTYPE ='EO') ";
                // The long GROUP BY covers every non-aggregated column of the inner SELECT.
                // Removing a column from the select list without removing it here, or the reverse,
                // makes Oracle reject the query.
                lcSqlcmd = lcSqlcmd + " GROUP BY PRODUCTDESC,BPDEPOSITORYACCNO,A.BRANCHPRODUCTCODE,A.SECTORCODE,B.BRANCHPRODUCTCODE,A.PRODUCTPRODUCT,A.COMPANYCODE,BPNO,A.PRODUCTCODE,TO_DATE(PLACEDATE),A.PRODUCTCODE,NVL(A.PLACEDATE,b.TRANSACTIONDATE),NVL(A.COMPANYCODE,COLLATERALCOMPANYCODE),RATE,VOUCHERNO,B.BRANCHCODE,BPSETNO,BERNO,BERDATE,VALUEDATE,FIFO,ID,TID,A.PRODUCTTYPE,QTY,A.PRODUCTID,BPPAPERCODE,BATCHNO,RECTYPE,SUBJECT,BPDEPOSITORYACCNO,BPNAME,IN71FOLIONO,";
                lcSqlcmd = lcSqlcmd + " B.BPACCOUNTNO,B.CLIENTCODE,FROMSERIALNO,TOSERIALNO,COLLECTEDBY,COLLECTEDFROM,RECEIVEDBY,TRANSDATE,ENTRYNO,NVL(DP.PARTICULARS,'DADVISER'),RECVEXMKTRATE,RECVEXPRICE,REVEXSETNO,BATCHREFNO,DEPOSITORYCODE,REVEXSCRIPCODE,ISIN,UPDATESTATUS,CHECKFLAG,B.DEPOSITORYNAME,CONVERTED,MID";
                lcSqlcmd = lcSqlcmd + " ,PBROKERAGERATE,PSETTRATE,PSTTRATE,PTURNOVERPERC,PBROKERAGECODE,TRANSTYPE,DPID,BPID,PCLIENTID,BENEFICIARIESID,REFDPID,REFBPID,REFBENEFICIARYID,REFCLIENTID,ETRDPID,ETRCEID,NSDLDPID,REFNSDLDPID,CDSLDPID,REFCDSLDPID,PANNO3,PANNO2,DELIVERYBASIS,DPCHARGES,CHADALFOLIOLINKKEYNAME,CHADALFOLIOLINKKEY,B.DOUBLEENTRYID)  ";
                // Output rows are one per transaction date, document number, security and place
                // date. QUANTITY is the sum of open quantity within each such group.
                lcSqlcmd = lcSqlcmd + " GROUP BY TO_CHAR(TRANSACTIONDATE,'YYYYMMDD'),B.DOCUMENTNO,B.TRANSACTIONDATE,SECURITY_CODE,TO_CHAR(PLACEDATE,'YYYYMMDD')";
                // UNION ALL keeps every row of the first branch, including duplicates, before the
                // second branch is appended.
                lcSqlcmd = lcSqlcmd + " UNION ALL ";
                #endregion


                #region CHANGES FOR EISBUYQTY SELECTION
                // The second branch reports the day's buy entries from COLLBOOK. It takes
                // SECURITY_CODE from REVEXSCRIPCODE and PLACE_DATE from TRANSDATE instead of the
                // balance place date.
                lcSqlcmd = lcSqlcmd + " SELECT  'EQ' AS TRANS_TYPE,229915 as CLIENT_CODE,TO_CHAR(B.TRANSACTIONDATE,'YYYYMMDD') AS DEP_DATE,'69210000' AS DP_ID,'CC0ABCDE1234F' AS DOCUMENT_NO,'00000001' AS DPM_ID,";
                lcSqlcmd += "B.TRANSACTIONDATE AS TRANSACTION_DATE,'NSDL' AS DEPOSITORY_TYPE,'' AS REMARK,B.DOCUMENTNO AS REFERENCE_SEBI,'N' AS MODE_OF_TRANSACTION,'DPI' AS TRANS_CODE,TRIM(REVEXSCRIPCODE) AS SECURITY_CODE,";
                lcSqlcmd += "TO_CHAR(TRANSDATE,'YYYYMMDD') AS PLACE_DATE,'BATCH' AS BATCH_NO,SUM(CURRQTY) AS QUANTITY FROM ((SELECT TRIM(BRIDPRODUCTCODE) AS SECURITY_CODE,COMPANYCODE AS COLLATERALCOMPANYCODE,PPRODUCTCODE,BROKERAGERATE AS PBROKERAGERATE,SETTRATE AS PSETTRATE,STTRATE AS PSTTRATE,TURNOVERPERC AS PTURNOVERPERC,BROKERAGECODE AS PBROKERAGECODE,a.BRANCHPRODUCTCODE,";
                lcSqlcmd += "NVL(PRODUCTPRODUCT, '' ) AS EIS_ANALYSISPRODUCT_BAL,a.COMPANYCODE AS COMPANYCODE_BAL,BPNO AS BPNO,CLIENTCODE AS CLIENT_CODE,QTY,PRODUCTCODE AS PRODUCTCODE,BROKERAGERATE AS RATE,TO_DATE(TRANSDATE) AS PLACEDATE,";
                lcSqlcmd += "NVL(A.PLACEDATE,TRANSDATE) AS PLACEDATE_BAL,NVL(A.COMPANYCODE,B.COMPANYCODE) AS COLLATERALCOMPANYCODE,AMOUNT/QTY AS AMOUNT,VOUCHERNO,BRANCHCODE,BPSETNO,BERNO,BERDATE,VALUEDATE,ID AS ID,TID AS TID,PRODUCTTYPE AS PRODUCTTYPE,";
                lcSqlcmd += "ID AS PRODUCTID,BPPAPERCODE,BPNAME,IN71FOLIONO,RECEIVEDBY,TRANSDATE AS TRANSDATE,ENTRYNO,NVL(DP.PARTICULARS,'DADVISER') AS CLIENTCLASSATION,REVEXSETNO,B.DEPOSITORYCODE,REVEXSCRIPCODE,NVL(A.PRODUCTPRODUCT,B.PRODUCTPRODUCT) AS ANALYSISPRODUCT_BAL,REVEXMKTRATE AS RECVEXMKTRATE,0 AS REVEXPRICE,";
                // BILLTYPE is written here as the literal 'lOCAL' with a lowercase l. A string
                // comparison against 'LOCAL' is case-sensitive in Oracle.
                lcSqlcmd += "0 AS RECEXPRICE,'lOCAL' AS BILLTYPE,B.DOUBLEENTRYID,DEPOSITORYCODE FROM COLLBOOK B JOIN (SELECT STOCKTYPEID,BRIDPRODUCTCODE,PAPERCODE,ISSUERID AS COMPANYCODE,STOCKTYPEDESC,TRADE_STATUS,HOLD_STATUS,TRADE_SUSPENDEDON,CRISIL_GRADE,CRISIL_DATE,EFFECTIVE_DATE,";
                lcSqlcmd += "HOLD_STATUS_COMMENT,SC_FULLNAME,SUB_SECTOR,SECTORCODE FROM STOCKTYPE LEFT JOIN ISSUER ON  STOCKTYPE.ISSUERID=ISSUER.I_CODE) A ON A.STOCKTYPEID=B.PRODUCTCODE JOIN SCBRANCH ON B.BRANCHCODE=SCBRANCH.BRANCHCODE  LEFT JOIN ";
                lcSqlcmd += "(SELECT CLIENTCODE AS CLIENTCODE,'OPENACCOUNTNONPAN' AS CHADALFOLIOLINKKEYNAME,DEPOSITORYCODE AS CHADALFOLIOLINKKEY FROM CLIENTBB MINUS SELECT TRIM(CLIENTCODE) AS CLIENTCODE,'OPENACCOUNTNONPAN',TRIM(DEPOSITORYCODE) FROM CLIENT1 MINUS SELECT CLIENTCODE AS CLIENTCODE,";
                lcSqlcmd += "'CLOSEACCOUNTNOHOLDING',DEPOSITORYCODE FROM CPSTATUS UNION SELECT CLIENTCODE AS CLIENTCODE,'CLOSEACCOUNTNOHOLDING',DEPOSITORYCODE FROM CDSLCPSTATUS MINUS SELECT CLIENTCODE,'OPENACCOUNTNONPAN',TRIM(DEPOSITORYCODE) FROM STKPINADD UNION SELECT A.CLIENTCODE,";
                lcSqlcmd += "'OPENACCOUNTNONPAN',TRIM(DEPOSITORYCODE) FROM CLIENT1 A LEFT JOIN CLIENTBB B ON A.CLIENTCODE=B.CLIENTCODE WHERE CLIENTSEBIPROOF='KYC REGISTRATION NUMBER' AND CLIENTBB_PAN_DESC='Not Verified' AND ";
                lcSqlcmd += "TO_DATE(NVL(DECODE(DEPOSITORYCODE,'NSDL',RELPANDATENSDL,RELPANDATECDSL),'01-DEC-1899'))+7<TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') AND RELPANDATENSDL<>'31-DEC-9998' AND RELPANDATECDSL<>'31-DEC-9998') C ON B.CLIENTCODE=C.CLIENTCODE AND ";
                lcSqlcmd += "TRIM(B.DEPOSITORYCODE)=TRIM(C.CHADALFOLIOLINKKEY) LEFT JOIN (SELECT DOUBLEENTRYID, PARTICULARS, ADVISERCODE FROM(SELECT DOUBLEENTRYID, PARTICULARS, ADVISERCODE FROM TRADETRANSIN WHERE TRANSDATE BETWEEN TO_DATE('01/07/2007', 'DD/MM/YYYY') AND ";
                lcSqlcmd += "TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') AND DOUBLEENTRYID <> '' UNION ALL SELECT DOUBLEENTRYID, PARTICULARS, ADVISERCODE FROM TRADETRANSIN_ARCHIVE WHERE TRANSDATE BETWEEN TO_DATE('01/07/2007', 'DD/MM/YYYY') AND ";
                lcSqlcmd += "TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') AND DOUBLEENTRYID <> '') GROUP BY DOUBLEENTRYID,PARTICULARS, ADVISERCODE) DP LEFT JOIN TRADEMST TM ON TM.ADVISERCODE = DP.ADVISERCODE ";
                // Subquery E keeps, for each TRANSDATE/TRADEQTY/PRODUCTCODE group of
                // positive-TRADEQTY entries on tdVardate, only the highest ENTRYNO. Joining on
                // ENTRYNO then drops the earlier entries of each group.
                lcSqlcmd += "JOIN (SELECT TRANSDATE,MAX(ENTRYNO)AS ENTRYNO,TRADEQTY,PRODUCTCODE FROM COLLBOOK  WHERE TRADEQTY>0  AND TRANSDATE =TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') AND PRODUCTTYPE='E' ";
                lcSqlcmd = lcSqlcmd + " AND BROKERAGERATE > 0 ";

                // The following left-joined subquery A finds, for each product with open balance
                // (QTY-TRANQTY>0), the latest place date and its company code. A null company code
                // becomes 0.
                lcSqlcmd = lcSqlcmd + " GROUP BY TRANSDATE,TRADEQTY,PRODUCTCODE) E  ON B.PRODUCTCODE=E.PRODUCTCODE  AND  B.ENTRYNO=E.ENTRYNO LEFT JOIN  ";
                lcSqlcmd = lcSqlcmd + "(SELECT PRODUCTPRODUCT, BRANCHPRODUCTCODE, PLACEDATE,SECTORCODE, PRODUCTCODE, DEPOSITORYNAME, ";
                lcSqlcmd = lcSqlcmd + "CASE WHEN COMPANYCODE IS NULL THEN 0 ELSE COMPANYCODE END AS COMPANYCODE FROM (SELECT PRODUCTPRODUCT, BRANCHPRODUCTCODE, PLACEDATE, PRODUCTCODE, DEPOSITORYNAME, ";
                // MAX(PLACEDATE) here is grouped by PLACEDATE as well, so each distinct place date
                // stays as its own row rather than collapsing to one maximum.
                lcSqlcmd = lcSqlcmd + "SECTORCODE FROM(SELECT PRODUCTPRODUCT, BRANCHPRODUCTCODE, MAX(PLACEDATE)AS PLACEDATE, PRODUCTCODE, DEPOSITORYNAME, SECTORCODE FROM COLLBOOKBAL WHERE QTY-TRANQTY>0 ";
                lcSqlcmd = lcSqlcmd + "AND PRODUCTTYPE='E' GROUP BY PRODUCTPRODUCT,BRANCHPRODUCTCODE,PLACEDATE,PRODUCTCODE,DEPOSITORYNAME, SECTORCODE)) A JOIN ";
                lcSqlcmd = lcSqlcmd + "(SELECT COMPANYCODE,PLACEDATE AS PLACEDATE_BAL, PRODUCTCODE AS PRODUCTCODE_BAL FROM COLLBOOKBAL WHERE QTY-TRANQTY>0 AND PRODUCTTYPE='E' ";
                // A is matched on product and on B.PLACEDATE equal to the balance place date.
                // Entries whose place date has no open balance get null A columns, because the
                // join is a left join.
                lcSqlcmd = lcSqlcmd + "GROUP BY COMPANYCODE,PLACEDATE,PRODUCTCODE) E  ON A.PRODUCTCODE=E.PRODUCTCODE_BAL AND A.PLACEDATE=E.PLACEDATE_BAL)A ON A.PRODUCTCODE_BAL=PRODUCTCODE AND B.PLACEDATE=A.PLACEDATE_BAL JOIN SCBRANCH";


                #region CHANGES ON 29/7/19

                // This branch reads only entries whose TRANSDATE is exactly tdVardate, so the time
                // part of the stored date must match the midnight value that TO_DATE produces.
                lcSqlcmd = lcSqlcmd + " ON B.BRANCHCODE=SCBRANCH.BRANCHCODE WHERE  TRANSDATE =TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') ";
                // Only BUY entries of product type E, placed no later than the transaction date
                // and with a positive brokerage rate, are counted.
                lcSqlcmd = lcSqlcmd + " AND BROKERAGERATE>0 AND PLACEDATE<=TRANSDATE AND  TRANSTYPE='BUY' AND PRODUCTTYPE='E'  AND";
                // A row passes when BILLTYPE is LOCAL, or when the product code is '26' and the
                // depository code equals the trimmed DEPOSITORYNAME.
                lcSqlcmd = lcSqlcmd + " (BILLTYPE='LOCAL' OR (PRODUCTCODE='26' AND DEPOSITORYCODE=TRIM(DEPOSITORYNAME))) ";
                lcSqlcmd = lcSqlcmd + " AND (" + tnApplyelmonNormalstk.ToString() + " <> 0 OR RECTYPE IN ('SME', 'NOR' , 'ELM' ))";
                lcSqlcmd = lcSqlcmd + "  AND  B.PRODUCTCODE = " + tnProductcode;
                if (lcsqlstring2 != string.Empty)
                    lcSqlcmd = lcSqlcmd + " AND TRIM(B.BRANCHCODE) IN (" + lcsqlstring2 + lcsqlstring3 + ")";
                // This ETRCEID restriction appears only in the COLLBOOK branch. A null ETRCEID
                // passes, and so do the two listed values.
                lcSqlcmd = lcSqlcmd + " AND (ETRCEID IS NULL OR ETRCEID IN(1,27))";
                lcSqlcmd = lcSqlcmd + " AND (BROKERAGERATE > 0) ";
                // GETPRODUCTTYPE is a database function called on the trimmed product code. This
                // branch accepts 'E' or 'EO', while the COLLTRANS branch accepts only 'E'.
                lcSqlcmd = lcSqlcmd + " AND (GETPRODUCTTYPE(TRIM(B.PRODUCTCODE))='E' OR GETPRODUCTTYPE(TRIM(B.PRODUCTCODE))='EO') ";
                lcSqlcmd = lcSqlcmd + " GROUP BY REVEXMKTRATE,REVEXMKTRATE,REVEXMKTRATE,0,0,0,'lOCAL',DEPOSITORYCODE,REVEXSCRIPCODE,COMPANYCODE,PRODUCTDESC,PRODUCTTYPE,BPDEPOSITORYACCNO,A.BRANCHPRODUCTCODE,A.SECTORCODE,";
                lcSqlcmd = lcSqlcmd + " B.BRANCHPRODUCTCODE,A.PRODUCTPRODUCT,A.COMPANYCODE,BPNO,A.PRODUCTCODE,TO_DATE(PLACEDATE),A.PRODUCTCODE,NVL(A.PLACEDATE,TRANSDATE),NVL(A.COMPANYCODE,B.COMPANYCODE),B.RATE,AMOUNT/QTY,VOUCHERNO,B.BRANCHCODE,BPSETNO,BERNO,BERDATE,VALUEDATE,ID,TID,PRODUCTTYPE,QTY,ID,BPPAPERCODE,BPNAME,IN71FOLIONO,RECEIVEDBY,TRANSDATE,ENTRYNO,NVL(DP.PARTICULARS,'DADVISER'),REVEXSETNO,B.DEPOSITORYCODE,REVEXSCRIPCODE,NVL(A.PRODUCTPRODUCT,B.PRODUCTPRODUCT),BROKERAGERATE,";
                lcSqlcmd = lcSqlcmd + " SETTRATE,STTRATE,TURNOVERPERC,BROKERAGECODE,A.COMPANYCODE,B.DOUBLEENTRYID   ";
                // Rows are grouped per transaction date, document number, trimmed REVEXSCRIPCODE
                // and TRANSDATE. QUANTITY sums CURRQTY within each group.
                lcSqlcmd = lcSqlcmd + " )GROUP BY TO_CHAR(B.TRANSACTIONDATE,'YYYYMMDD'),TRANSDATE,B.DOCUMENTNO,B.TRANSACTIONDATE,TRIM(REVEXSCRIPCODE),TO_CHAR(TRANSDATE,'YYYYMMDD')";

                // Because the last set operator is UNION rather than UNION ALL, identical result
                // rows from the combined branches can collapse into one.
                lcSqlcmd = lcSqlcmd + " UNION ";
                #endregion


                #region CHANGES ON 16TH AUGUST 2019 FOR EIS BUY QTY
                // The third branch takes DEP_DATE and TRANSACTION_DATE from tdVardate itself
                // rather than from the entry, so every row it returns carries the run date.
                lcSqlcmd = lcSqlcmd + "  SELECT  'EQ' AS TRANS_TYPE, 229915 as CLIENT_CODE,TO_CHAR(TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY'),'YYYYMMDD') AS DEP_DATE,'69210000' AS DP_ID,'CC0ABCDE1234F' AS DOCUMENT_NO,'00000001' AS DPM_ID,";
                // REFERENCE_SEBI is an empty literal here, which Oracle stores as NULL. Rows from
                // this branch therefore never carry a document reference.
                lcSqlcmd += "TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') AS TRANSACTION_DATE,'NSDL' AS DEPOSITORY_TYPE,'' AS REMARK,'' AS REFERENCE_SEBI,'N' AS MODE_OF_TRANSACTION,'DPI' AS TRANS_CODE,TRIM(REVEXSCRIPCODE) AS SECURITY_CODE,";
                lcSqlcmd += "TO_CHAR(TRANSDATE,'YYYYMMDD') AS PLACE_DATE,'BATCH' AS BATCH_NO,SUM(CURRQTY) AS QUANTITY FROM ((SELECT TRIM(BRIDPRODUCTCODE) AS SECURITY_CODE,COMPANYCODE AS COLLATERALCOMPANYCODE,PPRODUCTCODE,";
                lcSqlcmd += "BROKERAGERATE AS PBROKERAGERATE,SETTRATE AS PSETTRATE,STTRATE AS PSTTRATE,TURNOVERPERC AS PTURNOVERPERC,BROKERAGECODE AS PBROKERAGECODE,a.BRANCHPRODUCTCODE,NVL(PRODUCTPRODUCT, '' ) AS EIS_ANALYSISPRODUCT_BAL, ";
                lcSqlcmd += "a.COMPANYCODE AS COMPANYCODE_BAL,BPNO AS BPNO,CLIENTCODE AS CLIENT_CODE,QTY,PRODUCTCODE AS PRODUCTCODE,BROKERAGERATE AS RATE,TO_DATE(TRANSDATE) AS PLACEDATE,NVL(A.PLACEDATE,TRANSDATE) AS PLACEDATE_BAL,";
                lcSqlcmd += "NVL(A.COMPANYCODE,B.COMPANYCODE) AS COLLATERALCOMPANYCODE,AMOUNT/QTY AS AMOUNT,VOUCHERNO,BRANCHCODE,BPSETNO,BERNO,BERDATE,VALUEDATE,ID AS ID,TID AS TID,PRODUCTTYPE AS PRODUCTTYPE,ID AS PRODUCTID,BPPAPERCODE,BPNAME, ";
                lcSqlcmd += "IN71FOLIONO,RECEIVEDBY,TRANSDATE AS TRANSDATE,ENTRYNO,NVL(DP.PARTICULARS,'DADVISER') AS CLIENTCLASSATION,REVEXSETNO,B.DEPOSITORYCODE,REVEXSCRIPCODE,NVL(A.PRODUCTPRODUCT,B.PRODUCTPRODUCT) AS ANALYSISPRODUCT_BAL, ";
                lcSqlcmd += "REVEXMKTRATE AS RECVEXMKTRATE,0 AS REVEXPRICE,0 AS RECEXPRICE,'lOCAL' AS BILLTYPE,B.DOUBLEENTRYID,DEPOSITORYCODE ";
                // The source here is COLLTRANS. Apart from that, the joins to STOCKTYPE/ISSUER,
                // SCBRANCH, C and DP match those of the COLLBOOK branch.
                lcSqlcmd += "FROM COLLTRANS B JOIN (SELECT STOCKTYPEID,BRIDPRODUCTCODE,PAPERCODE,ISSUERID AS COMPANYCODE,STOCKTYPEDESC,TRADE_STATUS,HOLD_STATUS,TRADE_SUSPENDEDON,CRISIL_GRADE,CRISIL_DATE,EFFECTIVE_DATE, ";
                lcSqlcmd += "HOLD_STATUS_COMMENT,SC_FULLNAME,SUB_SECTOR,SECTORCODE FROM STOCKTYPE LEFT JOIN ISSUER ON  STOCKTYPE.ISSUERID=ISSUER.I_CODE) A ON A.STOCKTYPEID=B.PRODUCTCODE JOIN SCBRANCH ON B.BRANCHCODE=SCBRANCH.BRANCHCODE LEFT JOIN ";
                lcSqlcmd += "(SELECT CLIENTCODE AS CLIENTCODE,'OPENACCOUNTNONPAN' AS CHADALFOLIOLINKKEYNAME,DEPOSITORYCODE AS CHADALFOLIOLINKKEY FROM CLIENTBB MINUS SELECT TRIM(CLIENTCODE) AS CLIENTCODE, ";
                lcSqlcmd += "'OPENACCOUNTNONPAN',TRIM(DEPOSITORYCODE) FROM CLIENT1 MINUS SELECT CLIENTCODE AS CLIENTCODE,'CLOSEACCOUNTNOHOLDING',DEPOSITORYCODE FROM CPSTATUS UNION SELECT CLIENTCODE AS CLIENTCODE,'CLOSEACCOUNTNOHOLDING',DEPOSITORYCODE FROM CDSLCPSTATUS MINUS SELECT CLIENTCODE,'OPENACCOUNTNONPAN',TRIM(DEPOSITORYCODE) FROM STKPINADD UNION SELECT A.CLIENTCODE,'OPENACCOUNTNONPAN',TRIM(DEPOSITORYCODE) ";
                lcSqlcmd += "FROM CLIENT1 A LEFT JOIN CLIENTBB B ON A.CLIENTCODE=B.CLIENTCODE WHERE CLIENTSEBIPROOF='KYC REGISTRATION NUMBER' AND CLIENTBB_PAN_DESC='Not Verified' AND ";
                lcSqlcmd += "TO_DATE(NVL(DECODE(DEPOSITORYCODE,'NSDL',RELPANDATENSDL,RELPANDATECDSL),'01-DEC-1899'))+7<TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') AND RELPANDATENSDL<>'31-DEC-9998' AND RELPANDATECDSL<>'31-DEC-9998') C ON B.CLIENTCODE=C.CLIENTCODE ";
                lcSqlcmd += "AND TRIM(B.DEPOSITORYCODE)=TRIM(C.CHADALFOLIOLINKKEY) LEFT JOIN (SELECT DOUBLEENTRYID, PARTICULARS, ADVISERCODE FROM(SELECT DOUBLEENTRYID, PARTICULARS, ADVISERCODE FROM TRADETRANSIN WHERE TRANSDATE BETWEEN TO_DATE('01/07/2007', 'DD/MM/YYYY') AND ";
                lcSqlcmd += "TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') AND DOUBLEENTRYID <> '' UNION ALL SELECT DOUBLEENTRYID, PARTICULARS, ADVISERCODE FROM TRADETRANSIN_ARCHIVE WHERE TRANSDATE BETWEEN TO_DATE('01/07/2007', 'DD/MM/YYYY') AND ";
                lcSqlcmd += "TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') AND DOUBLEENTRYID <> '') GROUP BY DOUBLEENTRYID,PARTICULARS, ADVISERCODE) DP  LEFT JOIN TRADEMST TM ON TM.ADVISERCODE = DP.ADVISERCODE ";
                // Unlike the COLLBOOK branch, E here groups by TRANSDATE, PRODUCTCODE and
                // RECORDTYPE, and sums TRADEQTY. It keeps one highest ENTRYNO per product and
                // record type on tdVardate.
                lcSqlcmd += "JOIN (SELECT TRANSDATE,MAX(ENTRYNO) AS ENTRYNO,SUM(TRADEQTY) AS TRADEQTY,PRODUCTCODE,RECORDTYPE FROM COLLTRANS WHERE TRADEQTY>0  AND TRANSDATE =TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') AND PRODUCTTYPE='E' ";
                lcSqlcmd = lcSqlcmd + "AND BROKERAGERATE>0 GROUP BY TRANSDATE,PRODUCTCODE,RECORDTYPE) E  ON B.PRODUCTCODE=E.PRODUCTCODE  AND  B.ENTRYNO=E.ENTRYNO ";
                // This version of subquery A also carries series descriptions. Otherwise it
                // follows the same latest-place-date and open-balance logic, and a null company
                // code again becomes 0.
                lcSqlcmd += "LEFT JOIN (SELECT PRODUCTPRODUCT, BRANCHPRODUCTCODE, PLACEDATE,EQSERIESDESC,SERIESDESC,SECTORCODE, PRODUCTCODE, DEPOSITORYNAME, ";
                lcSqlcmd += "CASE WHEN COMPANYCODE IS NULL THEN 0 ELSE COMPANYCODE END AS COMPANYCODE FROM (SELECT PRODUCTPRODUCT,BRANCHPRODUCTCODE, PLACEDATE, PRODUCTCODE, DEPOSITORYNAME, ";
                lcSqlcmd += "SECTORCODE,EQSERIESDESC,SERIESDESC FROM(SELECT PRODUCTPRODUCT,BRANCHPRODUCTCODE,MAX(PLACEDATE)AS PLACEDATE,PRODUCTCODE,DEPOSITORYNAME,SECTORCODE,RESVGRPCODE,RESERVEDESC,";
                lcSqlcmd += "EQSERIESCODE,EQSERIESDESC,SERIESCODE,SERIESDESC FROM COLLBOOKBAL WHERE QTY-TRANQTY>0 AND PRODUCTTYPE='E' GROUP BY PRODUCTPRODUCT,BRANCHPRODUCTCODE,PLACEDATE,PRODUCTCODE,DEPOSITORYNAME,SECTORCODE,RESVGRPCODE,";
                lcSqlcmd += "RESERVEDESC,EQSERIESCODE,EQSERIESDESC,SERIESCODE, SERIESDESC)) A JOIN (SELECT COMPANYCODE,PLACEDATE AS PLACEDATE_BAL, PRODUCTCODE AS PRODUCTCODE_BAL FROM COLLBOOKBAL WHERE QTY-TRANQTY>0 AND PRODUCTTYPE='E' GROUP BY ";
                lcSqlcmd += "COMPANYCODE,PLACEDATE,PRODUCTCODE) E  ON A.PRODUCTCODE=E.PRODUCTCODE_BAL AND A.PLACEDATE=E.PLACEDATE_BAL)A ON A.PRODUCTCODE_BAL=PRODUCTCODE AND B.PLACEDATE=A.PLACEDATE_BAL JOIN SCBRANCH ";
                // As in the COLLBOOK branch, only entries dated exactly tdVardate are read.
                lcSqlcmd += "ON B.BRANCHCODE=SCBRANCH.BRANCHCODE WHERE TRANSDATE=TO_DATE('" + tdVardate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') ";
                // The outer filter allows PRODUCTTYPE 'E' or 'EO'. The GETPRODUCTTYPE check below
                // then narrows the branch to 'E'.
                lcSqlcmd += " AND BROKERAGERATE>0 AND PLACEDATE<=TRANSDATE AND (PRODUCTTYPE ='E' OR PRODUCTTYPE ='EO') AND  TRANSTYPE='BUY' AND ";
                lcSqlcmd += "(BILLTYPE='LOCAL' OR (PRODUCTCODE='26' AND DEPOSITORYCODE=TRIM(DEPOSITORYNAME))) ";
                lcSqlcmd = lcSqlcmd + " AND (" + tnApplyelmonNormalstk.ToString() + " <> 0 OR RECTYPE IN ('SME', 'NOR' , 'ELM'))";
                lcSqlcmd += "  AND  B.PRODUCTCODE = " + tnProductcode;
                if (lcsqlstring2 != string.Empty)
                    lcSqlcmd = lcSqlcmd + " AND TRIM(B.BRANCHCODE) IN (" + lcsqlstring2 + lcsqlstring3 + ")";
                lcSqlcmd = lcSqlcmd + " AND (BROKERAGERATE > 0) ";

                // Combined with the checks above, only products that GETPRODUCTTYPE reports as 'E'
                // reach the result from this branch.
                lcSqlcmd = lcSqlcmd + " AND GETPRODUCTTYPE(TRIM(B.PRODUCTCODE))='E'  ";
                lcSqlcmd += "GROUP BY TO_CHAR(B.TRANSACTIONDATE,'YYYYMMDD'),REVEXMKTRATE,REVEXMKTRATE,REVEXMKTRATE,0,0,0,'lOCAL',DEPOSITORYCODE,REVEXSCRIPCODE,COMPANYCODE,PRODUCTDESC,PRODUCTTYPE,BPDEPOSITORYACCNO,A.BRANCHPRODUCTCODE,";
                lcSqlcmd += "A.SECTORCODE,B.BRANCHPRODUCTCODE,A.PRODUCTPRODUCT,A.COMPANYCODE,BPNO,A.PRODUCTCODE,TO_DATE(PLACEDATE),A.PRODUCTCODE,NVL(A.PLACEDATE,TRANSDATE),NVL(A.COMPANYCODE,B.COMPANYCODE),B.RATE, ";
                lcSqlcmd += "AMOUNT/QTY,VOUCHERNO,B.BRANCHCODE,BPSETNO,BERNO,BERDATE,VALUEDATE,ID,TID,PRODUCTTYPE,QTY,ID,BPPAPERCODE,BPNAME,IN71FOLIONO,RECEIVEDBY,TRANSDATE,ENTRYNO,NVL(DP.PARTICULARS,'DADVISER'),REVEXSETNO, ";
                lcSqlcmd += "B.DEPOSITORYCODE,REVEXSCRIPCODE,NVL(A.PRODUCTPRODUCT,B.PRODUCTPRODUCT),BROKERAGERATE,SETTRATE,STTRATE,TURNOVERPERC,BROKERAGECODE,A.COMPANYCODE,B.DOUBLEENTRYID ";
                lcSqlcmd = lcSqlcmd + " ) ";
                // Grouping matches the COLLBOOK branch, so the two branches yield rows with the
                // same key columns.
                lcSqlcmd = lcSqlcmd + " GROUP BY TO_CHAR(TRANSACTIONDATE,'YYYYMMDD'),TRANSDATE,B.DOCUMENTNO,B.TRANSACTIONDATE,TRIM(REVEXSCRIPCODE),TO_CHAR(TRANSDATE,'YYYYMMDD') ";

                #endregion

                #endregion

                // The adapter is stored on loLdcommon and cleared in the finally block. Two calls
                // sharing one loLdcommon at the same time would overwrite each other's adapter and
                // connection.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                // Because the connection is already open, Fill runs on it and leaves it open. The
                // explicit Close below is what closes it.
                loLdcommon.moDataadapter.Fill(loDs);
                // The table is named "Table" so callers can look it up by that fixed name.
                loDs.TableName = "Table";

                // Closing here and then disposing in the finally block is harmless. Dispose on an
                // already closed Oracle connection just releases it.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                lcSqlcmd = null;
                return loDs;
            }
            catch (Exception er)
            {
                // The line number stays 0 when the stack trace has no file/line information, for
                // example when symbol files are absent.
                int lnstacklineno = 0;
                if (Regex.IsMatch(er.StackTrace, "(\\.cs:line )"))
                {
                    if (Conversion.Val(Regex.Match(er.StackTrace, "(\\.cs:line )").Index) > 0)
                    {
                        // This takes the first frame with a line number, which is the frame
                        // nearest to where the exception was thrown.
                        lnstacklineno = Convert.ToInt32(Regex.Match(er.StackTrace, "\\.cs:line (\\d+)").Groups[1].Value);
                    }
                }
                // The message combines the exception text, the method name and the line number
                // found above. The null return tells the caller to read this message.
                loLdcommon.gcErrormessage = "Error on loading Stock List : " + er.Message + Environment.NewLine + " Method Name :" + MethodBase.GetCurrentMethod().Name + "- > Line Number " + lnstacklineno.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // The SQL passed to the log is whatever lcSqlcmd held when the exception occurred.
                // It is the full query if Fill failed, and empty if the failure came before the
                // query was built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, er.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcmd);
                return null;
            }
            finally
            {
                // The adapter is disposed and cleared on every path, including early rejections,
                // where it is whatever loLdcommon already held.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                // The finally block runs after every return, including the early rejections.
                // gcConn is therefore always disposed and set to null, and the next call needs a
                // newly assigned, open connection.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
