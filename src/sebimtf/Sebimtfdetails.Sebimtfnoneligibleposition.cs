/*
 * Builds a report of non-eligible stock positions for one settlement and writes it to a
 * '§'-delimited text file, returning both the rows and the file path. The method first checks the
 * shared loLdcommon state: the connection must already be open, a 64-bit OS needs a 64-bit
 * process, a product must be chosen and the product type must be "EQ". It then builds one Oracle
 * SELECT from fixed text, optional branch and relationship filters taken from loLdcommon arrays,
 * and named bind parameters. It fills a DataTable through loLdcommon.moDataadapter and writes one
 * or three lines per row depending on tcExchangeOperation. Errors are reported through
 * loLdcommon.gcErrormessage rather than exceptions, and the finally block disposes the shared
 * adapter and connection on every path.
 */
#region Including NameSpaces
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;

#endregion

namespace sebimtf
{
    /// 		<summary>
    /// 		This class is part of Sebi Mtf Details(Non-Eligible Position).
    /// 		In this file, there is one function:
    /// 		a> Sebimtfnoneligibleposition : This function returns Datatable containing the records for Non-Eligible Position.
    ///          It returns dataTable. It accepts following paramters as input by user
    ///			    1.loLdcommon  i.e. Common Object in which all Connection string reside.
    ///				2.tnProductcode     i.e. Unique Product Code By Which The Records Are Selected.
    ///				3.tcProducttype     i.e. Product Type Whether The Product Is Equality or Derivative
    ///				4.tdTransactiondate i.e Transaction Date by which records will be fetched.
    ///				5.tcExchangecode    i.e. Exchange whether nse/bse
    ///				6.tcBooktype        i.e. Book Type Whether The Trading or Demat
    ///				7.tcBooktypecode    i.e. Booktypecode indicates Book Type Category (Client Or Own) code by which records shall be filtered
    ///				8.tnSettlement      i.e. Settlement number by which records will be fetched.
    ///				9.tcExchangeOperation i.e. Exchange Operation Whether it is trading or Demat.
    ///				10.tcFilepath	    i.e. File Path where the file will be Saved. If Empty System tempory file path will be used.
    ///				11.tnOdinfile	    Indicates Whether to print Odin No in the Text File or not. 1 For print, 0 For Without
    ///	Return Value will be the output of the query along with the Text file address.
    /// 		</summary>
    public partial class Sebimtfdetails : BLL.BllDisposable
    {
        /// 		<summary>
        /// 		     this function returns Datatable containing the records for Non-Eligible Position.
        /// 		     It returns dataTable. It accepts following paramters as input by user
        ///				1.loLdcommon  i.e. Common Object in which all Connection string reside.
        ///				2.tnProductcode     i.e. Unique Product Code By Which The Records Are Selected.
        ///				3.tcProducttype     i.e. Product Type Whether The Product Is Equality or Derivative
        ///				4.tdTransactiondate i.e Transaction Date by which records will be fetched.
        ///				5.tcExchangecode    i.e. Exchange whether nse/bse
        ///				6.tcBooktype        i.e. Book Type Whether The Trading or Demat
        ///				7.tcBooktypecode    i.e. Booktypecode indicates Book Type Category (Client Or Own) code by which records shall be filtered
        ///				8.tnSettlement      i.e. Settlement number by which records will be fetched.
        ///				9.tcExchangeOperation i.e. Exchange Operation Whether it is trading or Demat.
        ///				10.tcFilepath	    i.e. File Path where the file will be Saved. If Empty System tempory file path will be used.
        ///				11.tnOdinfile	    Indicates Whether to print Odin No in the Text File or not. 1 For print, 0 For Without
        /// 		</summary>
        public DataTable Sebimtfnoneligibleposition(Ldcommon.ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype, DateTime tdTransactiondate, string tcExchangecode, string tcBooktype, string tcBooktypecode, int tnSettlement, string tcExchangeOperation, string tcFilepath, out string tcOutputfile, int tnOdinfile)
        {
            // Declared outside the try so the catch block can pass the SQL text built so far to
            // the error log; it is still empty if the failure happens before the query is built.
            string lcSqlStmt = string.Empty;
            // Declared outside the try so the catch block can close a file that was opened before
            // an exception.
            StreamWriter writer = null;

            // Stays null on every early return and on any exception; it gets the file path only
            // after the file has been fully written and closed.
            tcOutputfile =null;

            try
            {
                // The method never opens the connection itself, so the caller must open gcConn
                // first. loLdcommon and gcConn must be non-null, because this line and the finally
                // block dereference gcConn without a check. Even on this early return, the finally
                // block disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "UNABLE TO CONNECT TO THE DATABASE. PLEASE CONTACT VANTORA SUPPORT." + Environment.NewLine;
                    return null;
                }

                // A 64-bit operating system running this code in a 32-bit process is rejected
                // before any query runs; a 32-bit operating system skips the check.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "INVALID CONFIGURATION FOUND, PLEASE CONTACT VANTORA SUPPORT." + Environment.NewLine;


                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }

                // Created before the validation checks so that each early-return branch below can
                // dispose it the same way.
                DataTable loDatatable = new DataTable();

                // A product code of 0 means no product was chosen; the connection is closed and
                // null is returned with the message set.
                if (tnProductcode == 0)
                {
                    loLdcommon.gcErrormessage = "NO PRODUCT SELECTED. PLEASE SELECT PRODUCT TO CONTINUE." + Environment.NewLine;

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    if (loDatatable != null)
                    {
                        loDatatable.Dispose();
                        loDatatable = null;
                    }
                    return null;
                }

                // Only the value "EQ" passes after trimming; any other type stops here. A null
                // tcProducttype throws on Trim and ends up in the catch block, which also returns
                // null.
                if (tcProducttype.Trim() != "EQ")
                {
                    loLdcommon.gcErrormessage = "Product Type Has Been Changed To Equity. Please Do The Selection Again.";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    if (loDatatable != null)
                    {
                        loDatatable.Dispose();
                        loDatatable = null;
                    }
                    return null;
                }

                // These two SQL fragments stay empty unless the branch rules below apply, so
                // callers outside those branches get no branch or relationship filtering.
                string lcBranchandsubbranch = string.Empty;
                string lcRelationship = string.Empty;
                // Collects every bind parameter as the SQL text is built, so that each placeholder
                // added to the text has a matching parameter with the same name.
                List<OracleParameter> loParameters = new List<OracleParameter>();

                // Filters apply only to branch ids that start with "H" and are not exactly "HO".
                // An empty gcBranchid makes Substring throw, which lands in the catch block.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H" && loLdcommon.gcBranchid != "HO")
                {
                    if (loLdcommon.gnSubho == 1)
                    {
                        lcBranchandsubbranch = " And SB.Subbranch_code IN(";

                        // Small sub-branch lists, or any individual login, are sent as one bind
                        // parameter per entry; larger lists switch to the subquery in the else
                        // branch.
                        if ((loLdcommon.gaSubbranchho.Length <= 75) || (loLdcommon.gnIndividuallogin == 1))
                        {
                            // Builds an IN list and stops at the first blank entry. Example:
                            // gaSubbranchho = {"A01","B02",""} gives i=0 ":pSubbranchho0 , "
                            // because entry 1 is non-blank, then i=1 ":pSubbranchho1) " and a
                            // break because entry 2 is blank. The result is " And
                            // SB.Subbranch_code IN(:pSubbranchho0 , :pSubbranchho1) " with two
                            // parameters.
                            for (int i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcBranchandsubbranch = lcBranchandsubbranch + ":pSubbranchho" + i;
                                loParameters.Add(new OracleParameter("pSubbranchho" + i, OracleDbType.Char, loLdcommon.gaSubbranchho[i], ParameterDirection.Input));

                                // The closing parenthesis is added only when the entry after the
                                // current one is blank, so the list closes at the first gap in the
                                // array.
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != "")
                                    {
                                        lcBranchandsubbranch = lcBranchandsubbranch + " , ";
                                    }
                                    else
                                    {
                                        lcBranchandsubbranch = lcBranchandsubbranch + ") ";
                                        break;
                                    }
                                }
                            }

                            // The OR chain includes gnRelationshipfilter, so when that flag is the
                            // only one set, the loop below reaches its final else and filters on
                            // Rmcode.
                            if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1)
                                    || (loLdcommon.gnDealerfilter == 1) || (loLdcommon.gnTeamleaderfilter == 1)
                                    || (loLdcommon.gnIntroducerfilter == 1) || (loLdcommon.gnRelationshipfilter == 1)
                                        || (loLdcommon.gnCurDealerfilter == 1))
                            {
                                int loopCtr = 0;
                                lcRelationship = lcRelationship + " And (";
                                // Each entry in gaSubbranchcode becomes one equality test joined
                                // by " Or ", and a blank next entry closes the group. The column
                                // is picked by flag priority: family, sub-family, dealer, current
                                // dealer, team leader, introducer, and Rmcode when none of these
                                // is set. Example: gnDealerfilter=1 with {"D1","D2",""} gives "
                                // And (  trader = :pRelation0 Or   trader = :pRelation1) ".
                                for (loopCtr = 0; loopCtr <= loLdcommon.gaSubbranchcode.Length - 1; loopCtr++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcRelationship = lcRelationship + "  branch_cd = :pRelation" + loopCtr;
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcRelationship = lcRelationship + "  sub_broker = :pRelation" + loopCtr;
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcRelationship = lcRelationship + "  trader = :pRelation" + loopCtr;
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        // Uses curtrader when it is present and otherwise falls
                                        // back to trader.
                                        lcRelationship = lcRelationship + "  NVL(curtrader,trader) = :pRelation" + loopCtr;
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcRelationship = lcRelationship + "  participant_code = :pRelation" + loopCtr;
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcRelationship = lcRelationship + "  cp_code = :pRelation" + loopCtr;
                                    }
                                    else
                                    {
                                        lcRelationship = lcRelationship + "  Rmcode = :pRelation" + loopCtr;
                                    }
                                    // The value is bound as a parameter instead of being placed in
                                    // the text; only the numbered placeholder name goes into the
                                    // SQL.
                                    loParameters.Add(new OracleParameter("pRelation" + loopCtr, OracleDbType.Char, loLdcommon.gaSubbranchcode[loopCtr], ParameterDirection.Input));

                                    if (loopCtr + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[loopCtr + 1].Trim() != "")
                                        {
                                            lcRelationship = lcRelationship + " Or ";
                                        }
                                        else
                                        {
                                            lcRelationship = lcRelationship + ") ";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {//Greater Than 75
                            // Above the size limit, the sub-branch list is read on the server from
                            // USER_SUBBRANCH for this firm and user instead of being bound one by
                            // one. :pFirmnumber is added once near the end and is bound by name
                            // wherever it appears.
                            lcBranchandsubbranch = " And SB.subbranch_code IN(SELECT subbranch_code FROM securities.USER_SUBBRANCH WHERE custodian_code = ";
                            lcBranchandsubbranch = lcBranchandsubbranch + ":pFirmnumber";
                            lcBranchandsubbranch = lcBranchandsubbranch + " AND USER_ID = :pUserid) ";
                            loParameters.Add(new OracleParameter("pUserid", OracleDbType.Char, loLdcommon.gcUserid, ParameterDirection.Input));
                            lcRelationship = string.Empty;//No Need To Use Accountinfo Table If The Branches is huge
                        }
                    }
                    else
                    {//This Will Never Execute But To Be On Safer Side
                        // Used when the user is not a sub-HO user: the filter falls back to the
                        // single branch code in gcBranchcode.
                        lcBranchandsubbranch = " And SB.Subbranch_code = :pBranchcode ";
                        loParameters.Add(new OracleParameter("pBranchcode", OracleDbType.Char, loLdcommon.gcBranchcode, ParameterDirection.Input));
                    }
                }

                lcSqlStmt = string.Empty;
                // DISTINCT in Oracle applies to the whole select list, so the parentheses around
                // SB.shortname do not limit it to that column. Only rows that are duplicate in
                // every selected column are merged.
                lcSqlStmt = lcSqlStmt + " SELECT distinct(SB.shortname) AS SUBBROKERID ";
                // Columns selected as NULL give the DataTable a fixed set of column names for the
                // file writer. Convert.ToString on these DBNull values returns an empty string.
                lcSqlStmt = lcSqlStmt + " ,NULL as SEBITIDPREFIX ";
                lcSqlStmt = lcSqlStmt + " ,NULL as SEBITIDSERIAL ";
                lcSqlStmt = lcSqlStmt + " ,NULL as SETTLEMENTTYPE ";
                lcSqlStmt = lcSqlStmt + " ,nvl(CURSOR1.STARTDATE,NULL) as BOOKDATE ";                
                lcSqlStmt = lcSqlStmt + " ,SB.shortname AS CTCLID ";
                lcSqlStmt = lcSqlStmt + " ,ACCOUNTINFO.DP_id as DPID ";
                lcSqlStmt = lcSqlStmt + " ,ACCOUNTINFO.beneficiaryacno AS CLEINTID";
                lcSqlStmt = lcSqlStmt + " ,CURSOR1.securityinfo_POSN AS NONELIGIBLEPOSITION ";
                lcSqlStmt = lcSqlStmt + " ,NULL as COLLATERALBENEFICIARYDPIDACK ";
                lcSqlStmt = lcSqlStmt + " ,SECURITIES.isin AS ISIN ";
                lcSqlStmt = lcSqlStmt + " ,NULL as CHEQUENO ";
                lcSqlStmt = lcSqlStmt + " ,CURSOR1.contract_no AS SETTLEMENTNO ";
                lcSqlStmt = lcSqlStmt + " ,NULL as PAYIN ";
                lcSqlStmt = lcSqlStmt + " ,securities.security_name AS STOCKNAME ";
                lcSqlStmt = lcSqlStmt + " ,CURRENTDATE.SYSDATE as CURRENTDATE ";
                lcSqlStmt = lcSqlStmt + " ,CURSOR1.sauda_date AS TRADEDATE ";
                lcSqlStmt = lcSqlStmt + " ,CURSOR1.user_id AS USERCODE ";
                lcSqlStmt = lcSqlStmt + " ,NULL as USERNAME ";
                lcSqlStmt = lcSqlStmt + " ,account_grp.group_name AS GROUP1 ";
                // Order number is built as book type plus bargain number, a hyphen, and the trade
                // number.
                lcSqlStmt = lcSqlStmt + " ,CURSOR1.boktype || CURSOR1.bargainnumber || '-' || CURSOR1.tradeno AS ORDERNUMBER ";
                lcSqlStmt = lcSqlStmt + " ,ACCOUNTINFO.pan_no AS CLIENTPAN ";
                lcSqlStmt = lcSqlStmt + " ,ACCOUNTINFO.introducer AS CTCLIDCHILD";
                lcSqlStmt = lcSqlStmt + " ,ACCOUNTINFO.pan_no AS CTCLIDCHILDPAN";
                lcSqlStmt = lcSqlStmt + " ,ACCOUNTINFO.gst_no AS CTCLIDCHILDGST";
                lcSqlStmt = lcSqlStmt + " ,NULL AS STATUS" ;
                lcSqlStmt = lcSqlStmt + " ,NULL AS CONFLAG";
                // The ODIN column exists only when tnOdinfile is 1; the file writer below reads it
                // under the same condition.
                if (tnOdinfile == 1)
                {
                    lcSqlStmt = lcSqlStmt + " ,CURSOR1.OEPATTERN AS ODIN ";
                }
                // These extra columns repeat the ORDER BY expressions at the end of the query.
                lcSqlStmt = lcSqlStmt + " ,nvl(ACCOUNTINFO.constitution2,ACCOUNTINFO.constitution1) AS CONSTITUTION, account_grp.GRP_SERIAL, ACCOUNTINFO.branch_cd, ACCOUNTINFO.party_code ";
                // The CURRENTDATE inline view holds the settlement date row for this firm and
                // settlement number. All tables are joined in comma style, with the join
                // conditions in the WHERE clause.
                lcSqlStmt = lcSqlStmt + " FROM (SELECT * from securities.settlement_DATES_V WHERE custodian_code = :pFirmnumber";
                // tnSettlement is an int and is placed directly into the text as digits, so this
                // part of the query changes with each settlement.
                lcSqlStmt = lcSqlStmt + " AND contract_no = " + tnSettlement + ")CURRENTDATE , ";
               
                //------------------------Subquery For Stock Eligible Position--------------------------
                lcSqlStmt = lcSqlStmt + " OS_BAL@ABVFETCHBAL.BSEINDIA.CO CURSOR1  ";                
                lcSqlStmt = lcSqlStmt + " ,securities.SCRIP_PRICES SCRIP_PRICES  ";
                lcSqlStmt = lcSqlStmt + " ,securities.ACCOUNTINFO ACCOUNTINFO ";
                lcSqlStmt = lcSqlStmt + " ,securities.SECURITIES securities ";
                lcSqlStmt = lcSqlStmt + " ,securities.ACCOUNT_GRP account_grp ";
                lcSqlStmt = lcSqlStmt + " ,securities.SUB_BROKER SB ";
                lcSqlStmt = lcSqlStmt + " WHERE (CURSOR1.contract_no = CURRENTDATE.contract_no) ";                
                // Removes line feed, carriage return and tab characters from the position user id
                // before matching ACCOUNTINFO.user_id, so ids stored with those characters still
                // join.
                lcSqlStmt = lcSqlStmt + " AND REPLACE(REPLACE(REPLACE(CURSOR1.user_id,CHR(10),''),CHR(13),''),CHR(9),'')=ACCOUNTINFO.user_id  ";
                lcSqlStmt = lcSqlStmt + " AND CURSOR1.security_code = securities.security_code  ";
                lcSqlStmt = lcSqlStmt + " AND CURSOR1.security_code = SCRIP_PRICES.security_code ";
                lcSqlStmt = lcSqlStmt + " AND ACCOUNTINFO.acccategory = account_grp.GRP_CODE ";
                lcSqlStmt = lcSqlStmt + " AND ACCOUNTINFO.custodian_code = :pFirmnumber";                
                lcSqlStmt = lcSqlStmt + " And Account_grp.stock_exchange = :pExchangecode";
                lcSqlStmt = lcSqlStmt + " AND SB.custodian_code = ACCOUNTINFO.custodian_code ";
                lcSqlStmt = lcSqlStmt + " AND SB.subbranch_code = ACCOUNTINFO.subbranch_code ";
               
                // Together with the next line, this keeps only positions whose STARTDATE to
                // ENDDATE range includes the settlement's current date.
                lcSqlStmt = lcSqlStmt + "And CURSOR1.STARTDATE <=Currentdate.Sysdate ";
                lcSqlStmt = lcSqlStmt + "And Currentdate.Sysdate <= CURSOR1.ENDDATE ";
               
                // When ODIN output is requested, rows without an OEPATTERN value are left out, so
                // every line written has an ODIN value.
                if (tnOdinfile == 1)
                {
                    lcSqlStmt = lcSqlStmt + " And CURSOR1.OEPATTERN IS NOT NULL ";
                }

                // Product code 1 is matched against security_code; every other non-zero code is
                // matched against product_code. Example: 7 adds " And CURSOR1.product_code = 7 ".
                if (tnProductcode == 1)
                {
                    lcSqlStmt = lcSqlStmt + " And CURSOR1.security_code = " + tnProductcode + " ";
                }
                else
                {
                    lcSqlStmt = lcSqlStmt + " And CURSOR1.product_code = " + tnProductcode + " ";
                }
                lcSqlStmt = lcSqlStmt + " And CURSOR1.contract_no = " + tnSettlement + " ";
                lcSqlStmt = lcSqlStmt + " And CURSOR1.custodian_code = :pFirmnumber";
                // Only positions with trd_type 'P' are selected.
                lcSqlStmt = lcSqlStmt + " And CURSOR1.trd_type = 'P' ";
                // A null debit/credit flag is treated as 'C' before it is compared with
                // tcBooktype.
                lcSqlStmt = lcSqlStmt + " And Nvl(CURSOR1.debit_credit_Flag,'C') = :pBooktype ";
                loParameters.Add(new OracleParameter("pBooktype", OracleDbType.Char, tcBooktype, ParameterDirection.Input));

                // The branch and relationship fragments are added here, after their bind
                // parameters were already put in loParameters.
                lcSqlStmt = lcSqlStmt + lcBranchandsubbranch;
                lcSqlStmt = lcSqlStmt + lcRelationship;


                //-------------------------Below Query Is Hard Coded----------------
                if (tcBooktypecode.Trim() != "")
                {
                    // A null sgroup is treated as 'Z' before it is compared with the book type
                    // code, and the filter is added only for a non-blank tcBooktypecode.
                    lcSqlStmt = lcSqlStmt + " And Nvl(ACCOUNT_GRP.sgroup,'Z') = :pBooktypecode";
                    loParameters.Add(new OracleParameter("pBooktypecode", OracleDbType.Char, tcBooktypecode, ParameterDirection.Input));
                }
                // The security master is limited to the same firm as the positions and accounts.
                lcSqlStmt = lcSqlStmt + " AND securities.custodian_code = :pFirmnumber";

                // Quoted literal list placed into an IN clause for BSESME. Every code in this list
                // also appears in lcGrp2.
                string lcGrp3 = "'IIGCAA','IIGCAB','IIGCAC','IIGCAD','IIGCAE','IIGCAF','IIGCAG','IIGCAH','IIGCAI','IIGCAJ','IIGCBA','IIGCBB','IIGCBC','IIGCBD'," +
                                "'IIGCBE','IIGCBF','IIGCBG','IIGCBH','IIGCBI','IIGCBJ','IIGCBK','IIGCBL','IIGCBM','IIGCBN','IIGCBO','IIGCBP','IIGCBQ','IIGCBR'," +
                                "'IIGCBS','IIGCBT','IIGCBU','IIGCBV','IIGCCA','IIGCCB','IIGCCC','IIGCCD','IIGCCE','IIGCCF','IIGCCG','IIGCCH','IIGCCI','IIGCCJ'," +
                                "'IIGCCK','IIGCCL','IIGCCM','IIGCCN','IIGCCO','IIGCCP'";


                // Quoted literal list placed into the IN clause used for every exchange operation
                // other than BSESME.
                string lcGrp2 = "'IIGAAA','IIGAAB','IIGAAC','IIGAAD','IIGAAE','IIGAAF','IIGAAG','IIGAAH','IIGAAI','IIGAAJ','IIGAAK','IIGAAL','IIGAAM','IIGAAN'," +
                                "'IIGAAO','IIGAAP','IIGAAQ','IIGAAR','IIGAAS','IIGAAT','IIGAAU','IIGABA','IIGABB','IIGABC','IIGABD','IIGABE','IIGABF','IIGABG'," +
                                "'IIGABH','IIGABI','IIGABJ','IIGABK','IIGABL','IIGABM','IIGABN','IIGABO','IIGABP','IIGABQ','IIGABR','IIGABS','IIGABT','IIGABU'," +
                                "'IIGABV','IIGABW','IIGABX','IIGABY','IIGABZ','IIGACA','IIGACB','IIGACC','IIGACD','IIGACE','IIGACF','IIGACG','IIGACH','IIGBAA'," +
                                "'IIGBAB','IIGBAC','IIGBAD','IIGBAE','IIGBAF','IIGBAG','IIGBAH','IIGBAI','IIGBAJ','IIGBAK','IIGBAL','IIGBAM','IIGBAN','IIGBAO'," +
                                "'IIGBAP','IIGBAQ','IIGBAR','IIGBAS','IIGBAT','IIGBAU','IIGBAV','IIGBAW','IIGBAX','IIGBAY','IAHBCA','IIGBCB','IIGBCC','IIGBCD'," +
                                "'IIGBCE','IIGBCF','IIGBCG','IIGBCH','IIGBCI','IIGBCJ','IIGBCK','IIGBCL','IIGBCM','IIGBCN','IIGBCO','IIGBCP','IIGBCQ','IIGBCR'," +
                                "'IIGBCS','IAHBCT','IIGCAA','IIGCAB','IIGCAC','IIGCAD','IIGCAE','IIGCAF','IIGCAG','IIGCAH','IIGCAI','IIGCAJ','IIGCBA','IIGCBB'," +
                                "'IIGCBC','IIGCBD','IIGCBE','IIGCBF','IIGCBG','IIGCBH','IIGCBI','IIGCBJ','IIGCBK','IIGCBL','IIGCBM','IIGCBN','IIGCBO','IIGCBP'," +
                                "'IIGCBQ','IIGCBR','IIGCBS','IIGCBT','IIGCBU','IIGCBV','IIGCCA','IIGCCB','IIGCCC','IIGCCD','IIGCCE','IIGCCF','IIGCCG','IIGCCH'," +
                                "'IIGCCI','IIGCCJ','IIGCCK','IIGCCL','IIGCCM','IIGCCN','IIGCCO','IIGCCP'";


                // For BSESME, a group matches if its code is in lcGrp3 or its SGROUP is 'IIG'.
                // Every other operation requires the group code to be in lcGrp2.
                if (tcExchangeOperation.Trim() == "BSESME")
                {
                    lcSqlStmt = lcSqlStmt + " AND (account_grp.GRP_CODE in (" + lcGrp3 + ") OR  account_grp.SGROUP ='IIG') ";
                }
                else
                {

                    lcSqlStmt = lcSqlStmt + " AND account_grp.GRP_CODE in (" + lcGrp2 + ") ";

                }

                // The file lines are numbered in this order, so the serial written in each header
                // line follows constitution, group serial, security name, branch, group name and
                // party code.
                lcSqlStmt = lcSqlStmt + "  ORDER BY nvl(ACCOUNTINFO.constitution2,ACCOUNTINFO.constitution1),account_grp.GRP_SERIAL,securities.security_name, ";
                lcSqlStmt = lcSqlStmt + " ACCOUNTINFO.branch_cd, account_grp.group_name, ACCOUNTINFO.party_code ";

                // Added once, but the query uses :pFirmnumber in several places. With BindByName
                // set below, one parameter fills each occurrence of that name.
                loParameters.Add(new OracleParameter("pFirmnumber", OracleDbType.Char, loLdcommon.gcFirmnumber, ParameterDirection.Input));
                loParameters.Add(new OracleParameter("pExchangecode", OracleDbType.Char, tcExchangecode, ParameterDirection.Input));

                // The adapter is stored on the shared object so that the finally block can dispose
                // it whichever way the method exits.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStmt, loLdcommon.gcConn);
                // ODP.NET binds parameters by position by default. Named binding is needed here
                // because parameters were added in a different order from their placeholders, and
                // :pFirmnumber is repeated.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
                loLdcommon.moDataadapter.Fill(loDatatable);

                // An empty result is reported through gcErrormessage and returns null, the same
                // way a validation failure does, so callers must read the message to tell the two
                // apart.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "NO RECORDS FOUND FOR THIS COMBINATION." + Environment.NewLine;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    if (loDatatable != null)
                    {
                        loDatatable.Dispose();
                        loDatatable = null;
                    }

                    return null;
                }

                string lcFilepath = string.Empty;
                bool llTest = loLdcommon.Createdirectory(tcFilepath);

                // A blank tcFilepath falls back to the system temporary folder; any other value is
                // trimmed and used as given.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                string lcTemporaryfilename = string.Empty;
                
                // GetRandomFileName returns a name such as "abcd1234.xyz", so the file ends up as
                // "abcd1234.xyz.csv" inside the chosen folder.
                lcTemporaryfilename = lcFilepath + "\\" + Path.GetRandomFileName() + ".csv";

                try
                {
                    // A failure to delete an existing file only sets gcWarningmessage and does not
                    // stop the export; the StreamWriter below then overwrites the file or throws
                    // into the outer catch.
                    if (File.Exists(lcTemporaryfilename))
                    {
                        File.Delete(lcTemporaryfilename);
                    }
                }
                catch (Exception loerr)
                {
                    loLdcommon.gcWarningmessage = "Unable To Create Temporary File." + lcTemporaryfilename + " \" + vbNewline + Exception.Message + \" \" + vbNewline + \" Please Try to Export After Sometime. Contact Vantora Support.";
                }

                string newexchangecode = loLdcommon.getStockexchangecode(tcExchangeOperation);


                // StreamWriter with only a path writes UTF-8 without a byte-order mark, so each
                // '§' separator takes two bytes in the file.
                writer = new StreamWriter(lcTemporaryfilename);

                // MFSS writes one line per row: the settlement number twice, separated by dashes,
                // then SEBITIDSERIAL and SUBBROKERID. SEBITIDSERIAL is selected as NULL, so it is
                // empty. A settlement of 1234 gives "1234-------1234-------=======" followed by
                // the sub-broker id.
                if (tcExchangeOperation.Trim() == "MFSS")
                {
                    for (int i = 0; i <= loDatatable.Rows.Count - 1; i++)
                    {

                        // The settlement number goes through double and back to string, so a whole
                        // number is written with no decimal part.
                        writer.WriteLine(Convert.ToString(Convert.ToDouble(loDatatable.Rows[i]["SETTLEMENTNO"])) + "-------"
                                        + Convert.ToString(Convert.ToDouble(loDatatable.Rows[i]["SETTLEMENTNO"])) + "-------"
                                        + Convert.ToString(loDatatable.Rows[i]["SEBITIDSERIAL"]).Trim() + "======="
                                        + Convert.ToString(loDatatable.Rows[i]["SUBBROKERID"]).Trim());
                    }

                }
                else
                {
                    // Every other operation writes three lines per row: a header, a record
                    // starting "2", and a record starting "3".
                    for (int i = 0; i <= loDatatable.Rows.Count - 1; i++)
                    {
                        // The first field is the 1-based row serial. BOOKDATE in dd-MM-yyyy is
                        // followed directly by the current time in the long time pattern with no
                        // separator. A null BOOKDATE makes Convert.ToDateTime throw, which sends
                        // control to the catch block. STATUS and CONFLAG are NULL in the query and
                        // come out as 8 spaces each.
                        writer.WriteLine(//STARTD
                                            (i + 1).ToString() + "§"
                                        + Convert.ToDateTime(loDatatable.Rows[i]["BOOKDATE"]).ToString("dd-MM-yyyy") +
                                            DateTime.Now.ToString("T") + "§" +//CURRENT DATE 
                                        Convert.ToString(Convert.ToDouble(loDatatable.Rows[i]["SETTLEMENTNO"])) + "§"//SETTLEMENTNO
                                        + Convert.ToString(loDatatable.Rows[i]["SUBBROKERID"]).Trim() + "§"//SUBBROKERID
                                        + Convert.ToString(loDatatable.Rows[i]["CTCLIDCHILD"]).Trim() + "§"//CTCLIDCHILD
                                        + Convert.ToString(loDatatable.Rows[i]["CTCLIDCHILDPAN"]).Trim() + "§"//CTCLIDCHILDPAN
                                        + Convert.ToString(loDatatable.Rows[i]["CTCLIDCHILDGST"]).Trim() + "§"//CTCLIDCHILDGST
                                        + Convert.ToString(loDatatable.Rows[i]["CLIENTPAN"]).Trim() + "§"//CLIENTPAN
                                        + Convert.ToString(loDatatable.Rows[i]["STATUS"]).PadRight(8, ' ') + "§"//STATUS
                                        + "".PadRight(8, ' ') + "§"
                                        + Convert.ToString(loDatatable.Rows[i]["CONFLAG"]).PadRight(8, ' ')//CONFLAG
                        );//ENDH
                        // The "2" record holds the CTCLID and DP identifiers between fixed runs of
                        // spaces. PadRight only pads shorter values and never shortens them, so
                        // the BOOKDATE text, written in the current culture's default format,
                        // keeps its full length.
                        writer.WriteLine(//STARTD
                            //RECORDTYPE CTCLID
                                        "2§"
                                        + Convert.ToString(loDatatable.Rows[i]["CTCLID"]).Trim() + "§"//CTCLID
                                        + "".PadRight(110, ' ') + "§"//RESERVED
                                        + "".PadRight(6, ' ') + "§"//BOARDLOTQTY
                                        + "".PadRight(6, ' ') + "§"//SENDER
                                        + "".PadRight(6, ' ') + "§"//RECEIPTINSTRUMENTDETAILS
                                        + "".PadRight(6, ' ') + "§"//SETTLEMENTINSTRUCTIONTYPE
                                        + Convert.ToString(loDatatable.Rows[i]["DPID"]).Trim() + "§"//DPID
                                        + Convert.ToString(loDatatable.Rows[i]["CLEINTID"]).Trim() + "§"//CLIENTID
                                        + Convert.ToString(loDatatable.Rows[i]["BOOKDATE"]).Trim().PadRight(8, ' ') + "§"//ORDERPLACEDATE
                                        + Convert.ToString(loDatatable.Rows[i]["BOOKDATE"]).Trim().PadRight(8, ' ') + "§"//ORDERENTRYDATE
                                        + Convert.ToString(loDatatable.Rows[i]["USERCODE"]).Trim().PadRight(6, ' ') + "§"//USERCODE
                                        + Convert.ToString(loDatatable.Rows[i]["GROUP1"]).PadRight(6, ' ') + "§"//GROUP1
                                        + "".PadRight(6, ' ') + "§"
                                        + "".PadRight(6, ' ') + "§"
                                        + "".PadRight(6, ' ') + "§"//RECTYPE
                                        + "".PadRight(6, ' ') + "§"//SETTLEMENTTYPE
                                        + "".PadRight(6, ' ') + "§"//EOD
                                        + "".PadRight(6, ' ') + "§"
                                        + "".PadRight(6, ' ') + "§"
                                        + "".PadRight(6, ' ') + "§"//CLEARINGMEMBERCODE
                        );//ENDH
                        // The "3" record holds ISIN, stock name and non-eligible quantity. The
                        // ODIN value is the last field only when tnOdinfile is 1; otherwise the
                        // line ends with an empty field after the final '§'.
                        writer.WriteLine(//STARTD
                            //RECORDTYPE SECURITY
                                        "3§"
                                        + Convert.ToString(loDatatable.Rows[i]["ISIN"]).Trim() + "§"//ISIN
                                        + Convert.ToString(loDatatable.Rows[i]["STOCKNAME"]).Trim() + "§"//STOCKNAME
                                        + Convert.ToString(loDatatable.Rows[i]["NONELIGIBLEPOSITION"]).Trim() + "§"//NONELIGIBLEPOSITION
                                        + Convert.ToString(loDatatable.Rows[i]["COLLATERALBENEFICIARYDPIDACK"]).Trim().PadRight(25, ' ') + "§"//COLLATERALBENEFICIARYDPIDACK
                                        + "".PadRight(6, ' ') + "§"
                                        + "".PadRight(6, ' ') + "§"
                                        + "".PadRight(6, ' ') + "§"
                                        + "".PadRight(6, ' ') + "§"//RECTYPE
                                        + "".PadRight(6, ' ') + "§"//SETTLEMENTTYPE
                                        + "".PadRight(6, ' ') + "§"//EOD
                                        + "".PadRight(6, ' ') + "§"
                                        + "".PadRight(6, ' ') + "§"
                                        + "".PadRight(6, ' ') + "§" +//CLEARINGMEMBERCODE
                                        (tnOdinfile == 1 ? Convert.ToString(loDatatable.Rows[i]["ODIN"]).Trim() : "")
                        );//ENDH
                    }
                }
                // Closing flushes the buffered text to disk before the path is handed back through
                // tcOutputfile.
                if (writer != null)
                {
                    writer.Close();
                }

                tcOutputfile = lcTemporaryfilename;

                // The connection is closed here, and the finally block then disposes it and sets
                // gcConn to null.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSqlStmt = null;
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }

                // The returned table still holds every column, including the ordering columns and
                // ODIN when requested, as well as the columns written to the file.
                return loDatatable;

            }
            catch (Exception Err)
            {
                Int32 lnLineno = 0;
                if (Regex.IsMatch(Err.StackTrace, "(:line )"))
                {
                    if (Microsoft.VisualBasic.Conversion.Val(Regex.Match(Err.StackTrace, "(:line )").Index) > 0)
                    {
                        Int32.TryParse(Regex.Match(Err.StackTrace.Substring(Err.StackTrace.IndexOf(":line ", 0) + 6), "^\\d+").Value, out lnLineno);
                    }
                }

                // This message replaces any earlier message and is also the text passed to the
                // error log below.
                loLdcommon.gcErrormessage = "ERROR : " + Err.Message + Environment.NewLine + "FUNCTION NAME :" + MethodBase.GetCurrentMethod().Name + "LINE NUMBER :" + lnLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Closing releases the file handle; the partly written file stays on disk, and
                // tcOutputfile stays null.
                if (writer != null)
                {
                    writer.Close();
                }

                // Logs the method name, stack trace, message, firm, the user id joined with the
                // login IP, and the SQL text built so far, which may be empty.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlStmt);

                return null;
            }
            finally
            {
                // This always runs, even after the early returns. It disposes the shared adapter
                // and connection and sets both fields to null, so loLdcommon needs a new
                // connection before it is used again. moDataadapter is created only after the
                // validation checks, so it is still null after an early return.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Runs on every exit path, so loLdcommon.gcConn is null after each call and the
                // caller must assign a new connection before calling again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }// TryCatch Statement Ends
        }
    }
}
