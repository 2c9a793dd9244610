/*
 * Reads one firm's net open positions for an exchange, book type, settlement and trade date
 * through a nested Oracle query, turns each row into quantities, and writes them back to
 * largeorders_contract_notes in one transaction. The SELECT fills a DataTable. A loop then splits
 * each row into an update part and up to two insert parts, kept in parallel lists. Both parts are
 * sent with ODP.NET array binding and committed together. Connection, firm number, data adapter
 * and error text all come from loLdcommon, and the finally block disposes its connection and
 * adapter before any return. The filled table is returned on success, and null with gcErrormessage
 * set otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;



namespace sebimtftransfer
{
	public partial class Transactiontransfer : BllDisposable
	{
		/// <summary>
		/// tnSebimtfinboth equal to 1 widens the tradedetail_main filter to the square-off and T1
		/// square-off book/settlement pairs and binds their extra parameters. Any other value uses
		/// only the primary and T1 pairs. tnProductcode is bound into the query and also written as
		/// a literal into both DML statements. tnIgnoremargincheck only changes the ignoremargin
		/// column of the update.
		/// </summary>
		public DataTable SaveSebimtfsqoffposition(Ldcommon.ldclasslibrary loLdcommon, string tcExchangecode, string tcBooktypecode, int tnSettlement, string tcSqExchangecode, string tcSqbooktypcode, int tnSqsettlement, int tnProductcode, DateTime tdTransactiondate, int tnIgnoremargincheck, int tnSebimtfinboth, string tcT1Booktypecode, int tnT1Settlement, string tcT1Sqbooktypcode, int tnT1Sqsettlement)
		{
			// Initialised before the try so the catch block can log it even when the failure comes
			// before any SQL is built. Later it holds the last statement prepared, so the error
			// log shows which statement was running.
			string lcSqlstatement = string.Empty;
            // The transaction is started after the open-state check inside the try block.
            OracleTransaction oTrn = null;
            // One command object is reused for the update and then the insert. Its CommandText,
            // ArrayBindCount and parameter collection are reset before each use.
            OracleCommand bulkUpdateCommand = null;
            try
			{
				// A closed connection ends the call before any transaction exists. The finally
				// block still disposes the connection and sets it to null on loLdcommon, so the
				// caller must supply a new one.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = "Connection Closed";
					return null;
				}
				// The bulk command is enlisted in this transaction, so the update and the insert
				// are committed together only once both have run without throwing.
				oTrn = loLdcommon.gcConn.BeginTransaction();
				bulkUpdateCommand = loLdcommon.gcConn.CreateCommand();
				bulkUpdateCommand.Transaction = oTrn;
				// Binding by name lets each statement refer to parameters by their names, whatever
				// order they were added in. A placeholder used more than once binds to the same
				// single parameter.
				bulkUpdateCommand.BindByName = true;

				// This platform check runs after the transaction has begun. Returning here leaves
				// that transaction uncommitted, and the finally block disposes the connection.
				if (Environment.Is64BitOperatingSystem == true)
				{

					if (Environment.Is64BitProcess == false)
					{
						loLdcommon.gcErrormessage = "This is a 32 bit program. Please target x64 or x86 or AnyCPU";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}

				// Holds the SELECT result. It is also the value returned on success, so callers
				// receive the rows the writes were derived from.
				var getBuytransactionSet = new DataTable();

				// The statement is built by appending fragments. Every fragment starts with a
				// space, so the concatenated tokens stay separated.
				lcSqlstatement = "";
				lcSqlstatement += " SELECT";
				lcSqlstatement += " exchngae,booktype,dblbkseries,fnsettlmntnumbr,scripinternalcode,scriptype,expirydate,strikeprice,optiontype";
				lcSqlstatement += " ,scripname,trxn_type,indveghedgeflag,securityreckey,product_code,lnselltot,lnbuytot,netposition,riskcutoff";
				lcSqlstatement += " ,tradestrategy,shortname,seriesname,scripstatus,scripinternalcode,scriptype,expirydate,strikeprice";
				lcSqlstatement += " ,optiontype,scripname,exchngae,booktype,dblbkseries,fnsettlmntnumbr,trxn_type,scripstatus,settlmntdate,settlmnttype";
				lcSqlstatement += " ,tradestrategy,shortname,seriesname,client_code";
				// The outer SELECT calls the database function once per row with the bound
				// exchange, book type, settlement, firm and product code and the row's own
				// dblbkseries. The fields of its result, ltProdAttr, are compared in the final
				// WHERE clause.
				lcSqlstatement += " ,securityreckey, SaveSEBIMTFproductAttributeswise(:ltExchngae, :ltBooktype, dblbkseries, :ltSettnum, :ltFirmnumber, :ltProdcode) ltProdAttr";
				// The outer query wraps a UNION ALL of two branches with the same column list. The
				// first keeps net sell positions and the second keeps net buy positions for the
				// requested product code.
				lcSqlstatement += " FROM (";
				lcSqlstatement += " SELECT";
				lcSqlstatement += " exchngae,booktype,dblbkseries,fnsettlmntnumbr,scripinternalcode,scriptype,expirydate,strikeprice,optiontype";
				lcSqlstatement += " ,scripname,trxn_type,indveghedgeflag,securityreckey,product_code,lnselltot,lnbuytot,netposition,riskcutoff";
				lcSqlstatement += " ,tradestrategy,shortname,seriesname,scripstatus,scripinternalcode,scriptype,expirydate,strikeprice";
				lcSqlstatement += " ,optiontype,scripname,exchngae,booktype,dblbkseries,fnsettlmntnumbr,trxn_type,scripstatus,settlmntdate,settlmnttype";
				lcSqlstatement += " ,tradestrategy,shortname,seriesname,client_code";
				lcSqlstatement += " FROM (";
				lcSqlstatement += " SELECT";
				lcSqlstatement += " exchngae,booktype,dblbkseries,fnsettlmntnumbr,scripinternalcode,scriptype,expirydate,strikeprice,optiontype";
				// Aggregates per distinct position key. netposition is the sum of the per-row
				// F_NETPOSITION computed one level down.
				lcSqlstatement += " ,scripname,trxn_type,indveghedgeflag,securityreckey,product_code,SUM(lnselltot) lnselltot,SUM(lnbuytot) lnbuytot,SUM(F_NETPOSITION) netposition,riskcutoff";
				lcSqlstatement += " ,tradestrategy,shortname,seriesname,scripstatus,scripinternalcode,scriptype,expirydate,strikeprice";
				lcSqlstatement += " ,optiontype,scripname,exchngae,booktype,dblbkseries,fnsettlmntnumbr,trxn_type,scripstatus,settlmntdate,settlmnttype";
				lcSqlstatement += " ,tradestrategy,shortname,seriesname,client_code,securityreckey";
				lcSqlstatement += " FROM (";
				// F_NETPOSITION is sell total minus buy total, rounded. For example, 30 sold and
				// 12 bought gives 18. riskcutoff is fixed to 0 at this level.
				lcSqlstatement += " SELECT a.*,0 riskcutoff,round((lnselltot-lnbuytot)) F_NETPOSITION FROM (";
				lcSqlstatement += " SELECT";
				lcSqlstatement += " a.exchngae,a.booktype,a.dblbkseries,a.fnsettlmntnumbr,ef.scripinternalcode,ef.scriptype,ef.expirydate,ef.strikeprice,ef.optiontype";
				lcSqlstatement += " ,b.scripname,TRANSACTION.TRXN_TYPE,a.indveghedgeflag,a.securityreckey,ef.product_code";
				// These quantity and status columns are constant literals in the SELECT, not
				// values read from a table.
				lcSqlstatement += " ,30 lnselltot,0 lnbuytot";
				lcSqlstatement += " ,0 F_NETPOSITION";
				lcSqlstatement += " ,0 riskcutoff,'' tradestrategy";
				lcSqlstatement += " ,'' shortname,a.seriesname,47 scripstatus";
				lcSqlstatement += " ,ef.scripinternalcode,ef.scriptype,ef.expirydate,ef.strikeprice,ef.optiontype,b.scripname,a.exchngae,a.booktype,a.dblbkseries";
				lcSqlstatement += " ,ef.fnsettlmntnumbr,ef.TRXN_TYPE,47 scripstatus";
				lcSqlstatement += " ,ti.settlmntdate,ef.settlmnttype";
				lcSqlstatement += " ,ef.tradestrategy,ef.shortname,ef.seriesname";
				lcSqlstatement += " ,ef.client_code,f.product_code prdcode";
				lcSqlstatement += " FROM";
				lcSqlstatement += " (";
				// DISTINCT collapses duplicate tradedetail/TRANSACTION combinations before the
				// join to largeorders_contract_notes, so a contract note is not multiplied by
				// repeated trade rows. In this branch client_code is an empty literal.
				lcSqlstatement += " SELECT DISTINCT scripinternalcode, scriptype, expirydate, strikeprice, optiontype,";
				lcSqlstatement += " fnsettlmntnumbr, dblbkseries, seriesname, exchngae, booktype, bktypecode, TRXN_TYPE,";
				lcSqlstatement += " tradestrategy, shortname, settlmnttype, product_code,'' client_code";
				lcSqlstatement += " FROM (SELECT tradedetail.scripinternalcode, tradedetail.scriptype, tradedetail.expirydate,";
				lcSqlstatement += " tradedetail.strikeprice, tradedetail.optiontype,";
				lcSqlstatement += " tradedetail.settlmntnumber fnsettlmntnumbr,";
				lcSqlstatement += " tradedetail.dblbkseries, tradedetail.seriesname, tradedetail.exchngae,";
				lcSqlstatement += " tradedetail.booktype, tradedetail.bktypecode, TRANSACTION.trxn_type,";
				lcSqlstatement += " TRANSACTION.tradestrategy, TRANSACTION.shortname, tradedetail.settlmnttype,";
				lcSqlstatement += " tradedetail.product_code";
				// The prd subquery derives, per exchange and book type, the category and product
				// code rules that tradedetail rows must satisfy in the join below.
				lcSqlstatement += " FROM (SELECT RTRIM (SQ.exchngae) EXCH, RTRIM (sq.booktype) BT,";
				// Builds a pipe-separated key from broker101_details columns. The trailing digit
				// is 1 when settlmnttype is 'T1' and 2 for any other value.
				lcSqlstatement += " (SELECT exchngae || '|' || booktype || '|' || seriesname ||";
				lcSqlstatement += " '|' || settlmntnumber || '|' || phyonly ||";
				lcSqlstatement += " DECODE (settlmnttype, 'T1', 1, 2) phybooktype";
				lcSqlstatement += " FROM broker101_details";
				lcSqlstatement += " WHERE     exchngae = :ltExchngae";
				lcSqlstatement += " AND firm_number = :ltFirmnumber";
				lcSqlstatement += " AND NVL (health_status, 'NA') <> 'D'";
				// If find_time returns 'NA', 'NP' or 'NF', every non-'D' row qualifies. Otherwise
				// a row qualifies when negotiated_time is null or, once left-padded to 8, equals
				// the padded find_time value, since both BETWEEN bounds are the same.
				lcSqlstatement += " AND (   (library.find_time (:ltSettnum) IN ('NA', 'NP', 'NF'))";
				lcSqlstatement += " OR (library.find_time (:ltSettnum) NOT IN";
				lcSqlstatement += " ('NA', 'NP', 'NF') AND ((negotiated_time IS NULL)";
				lcSqlstatement += " OR (LPAD (negotiated_time, 8)";
				lcSqlstatement += " BETWEEN lpad (library.find_time (:ltSettnum), 8)";
				lcSqlstatement += " AND lpad (library.find_time (:ltSettnum), 8)))))";
				lcSqlstatement += " ) dblkbooktype_all,";
				lcSqlstatement += " client DECODE (booktype, 5, SQ.client_code,";
				lcSqlstatement += " '9999999999') client_code,";
				lcSqlstatement += " DECODE (booktype,";
				lcSqlstatement += " 5, SQ.firstclicode,";
				lcSqlstatement += " '9999999999') firstclient,";
				lcSqlstatement += " firstclicode,";
				// A series name that starts with the component category is labelled 'COMPLEX'.
				// Otherwise the comp_master category is used, and this becomes prodcode for the
				// category join.
				lcSqlstatement += " (CASE WHEN SQ.seriesname LIKE SQ.compcategory || '%'";
				lcSqlstatement += " THEN 'COMPLEX'";
				lcSqlstatement += " ELSE SQ.productattr";
				lcSqlstatement += " END) prodcode,";
				lcSqlstatement += " SQ.compcategory,";
				lcSqlstatement += " SQ.product_code dbl_prod_code,";
				// pd_pcode takes prdattr when the series name starts with either category.
				// Otherwise product codes in the listed set, with null treated as 0, collapse to
				// 1, and other codes pass through unchanged. For example, 800 gives 1 and 700
				// gives 700.
				lcSqlstatement += " (CASE WHEN SQ.seriesname LIKE SQ.compcategory || '%'";
				lcSqlstatement += " THEN SQ.prdattr";
				lcSqlstatement += " WHEN SQ.seriesname LIKE SQ.productattr || '%'";
				lcSqlstatement += " THEN SQ.prdattr";
				lcSqlstatement += " WHEN NVL (SQ.product_code, 0) IN";
				lcSqlstatement += " (1, 0, 330, 400, 800, 900,";
				lcSqlstatement += " 998, 990, 150, 50, 100, 1300,";
				lcSqlstatement += " 200, 300)";
				lcSqlstatement += " THEN 1";
				lcSqlstatement += " ELSE NVL (SQ.product_code, 0)";
				lcSqlstatement += " END) pd_pcode,";
				// Null download dates are replaced with a fixed literal before MAX, so a group
				// whose rows all lack a date still yields a value.
				lcSqlstatement += " MAX (nvl(SQ.downloaddate,'02-Jan-1990')) downloaddate,SQ.status status,SQ.fnproductattr,SQ.mainsec,SQ.mainsectrncode FROM ( SELECT";
				lcSqlstatement += " com.compcategory,compmaster.compcategory productattr,";
				// prdattr is 903 when the key ends in '*'. Four productattributes values are
				// mapped to fixed codes, and any other row takes the joined product_master code,
				// or 0 when no match exists.
				lcSqlstatement += " (CASE WHEN tm.securityreckey like '%*' THEN 903 WHEN tm.productattributes = 999990";
				lcSqlstatement += " THEN 330 WHEN tm.productattributes = 999991 THEN 400";
				lcSqlstatement += " WHEN tm.productattributes = 999992 THEN 200 WHEN tm.productattributes in (999998,999999) THEN 0";
				lcSqlstatement += " ELSE NVL(pm.product_code,0) END) prdattr,tm.securityreckey,tm.product_code dbmsec, pm4.product_code fnproductattr";
				lcSqlstatement += " ,tm4.securityreckey mainsec,tm4.transactioncode mainsectrncode,tm.downloaddate,0 status";
				lcSqlstatement += " FROM";
				// com lists component codes from comp_category whose productattributes match a
				// distinct inst_comp_type category or one of the two literal rows added by UNION
				// ALL.
				lcSqlstatement += " (SELECT comp_code FROM ( SELECT DISTINCT compcategory";
				lcSqlstatement += " FROM inst_comp_type";
				lcSqlstatement += " UNION ALL";
				lcSqlstatement += " SELECT 'OOF' FROM DUAL";
				lcSqlstatement += " UNION ALL SELECT '' FROM dual";
				lcSqlstatement += " ) apr";
				lcSqlstatement += " JOIN";
				lcSqlstatement += " comp_category";
				lcSqlstatement += " ON apr.compcategory = comp_category.productattributes";
				lcSqlstatement += " ) com,";
				// Old-style comma joins with (+) outer-join markers in the WHERE clause. tm4 is
				// the main trade row, filtered to trxn_type '3'.
				lcSqlstatement += " comp_master compmaster,tradedetail_main tm4,product_master pm4,";
				// tm is tradedetail_main narrowed to the firm, the trade date and the allowed
				// exchange/book/settlement pairs. The pairs depend on tnSebimtfinboth.
				lcSqlstatement += " (SELECT * FROM tradedetail_main WHERE firm_number = :ltFirmnumber";
				// With the flag set, four pairs are accepted: primary, square-off, T1 square-off
				// and T1. Without it, only primary and T1 are accepted, and the square-off
				// parameters are neither referenced nor bound.
				if (tnSebimtfinboth == 1)
				{
					lcSqlstatement += " AND ((exchngae = :ltExchngae AND booktype = :ltBooktype AND settlmntnumber = :ltSettnum)";
					lcSqlstatement += " OR (exchngae = :ltSqExchngae AND booktype = :ltSqBooktype AND settlmntnumber = :ltSqSettnum)";
					lcSqlstatement += " OR (exchngae = :ltSqExchngae AND booktype = :ltT1SqBooktype AND settlmntnumber = :ltT1SqSettnum)";
					lcSqlstatement += " OR (exchngae = :ltExchngae AND booktype = :ltT1Booktype AND settlmntnumber = :ltT1Settnum))";
				}
				else
				{
					lcSqlstatement += " AND ((exchngae = :ltExchngae AND booktype = :ltBooktype AND settlmntnumber = :ltSettnum)";
					lcSqlstatement += " OR (exchngae = :ltExchngae AND booktype = :ltT1Booktype AND settlmntnumber = :ltT1Settnum))";
				}
				// TRUNC removes the time of day, so any download on the calendar date matches the
				// midnight value bound below.
				lcSqlstatement += " AND TRUNC(downloaddate) = :ltTransactiondate) tm";
				lcSqlstatement += " LEFT JOIN product_master pm ON tm.product_code = pm.product_code";
				// Pairs each main row with every tm row whose key starts with the main key after
				// trailing blanks are trimmed. A main key 'ABC  ' matches 'ABC1' and 'ABC*'.
				lcSqlstatement += " WHERE tm.securityreckey like rtrim(tm4.securityreckey) || '%'";
				// For keys ending in '*', the attribute comes from the main row's product case,
				// else its product type, else tm.seriesname. For other keys it comes from the tm
				// row's product case or type. Either value is outer-joined to comp_master.
				lcSqlstatement += " AND DECODE (SUBSTR(tm.securityreckey,-1), '*', NVL(nvl(pm4.product_case,pm4.product_type),tm.seriesname), NVL(pm.product_case,pm.product_type)) = compmaster.productattributes(+)";
				lcSqlstatement += " AND tm4.trxn_type = '3'";
				lcSqlstatement += " AND tm4.productattributes = com.comp_code(+)";
				lcSqlstatement += " AND tm4.product_code = pm4.product_code(+)";
				// Both the main and matched rows are restricted to the primary settlement,
				// exchange, book type and firm, even when the tm filter above also allows other
				// pairs.
				lcSqlstatement += " AND tm4.settlmntnumber = :ltSettnum AND tm4.exchngae = :ltExchngae AND tm4.booktype = :ltBooktype AND tm4.firm_number = :ltFirmnumber";
				lcSqlstatement += " AND tm.settlmntnumber = :ltSettnum AND tm.exchngae = :ltExchngae AND tm.booktype = :ltBooktype AND tm.firm_number = :ltFirmnumber)";
				lcSqlstatement += " GROUP BY exchngae,";
				lcSqlstatement += " booktype,";
				lcSqlstatement += " firstclicode,";
				lcSqlstatement += " client_code,";
				lcSqlstatement += " firstclient,";
				lcSqlstatement += " dblkbooktype_all.phybooktype,";
				lcSqlstatement += " prodcode,";
				lcSqlstatement += " compcategory,";
				lcSqlstatement += " dbl_prod_code,";
				lcSqlstatement += " pd_pcode,";
				lcSqlstatement += " SQ.status,SQ.fnproductattr,SQ.mainsec,SQ.mainsectrncode ) prd";
				lcSqlstatement += " JOIN";
				lcSqlstatement += " tradedetail";
				// tradedetail rows join prd on exchange and book type, using the trimmed EXCH and
				// BT values from prd.
				lcSqlstatement += " ON prd.exch = tradedetail.exchngae";
				lcSqlstatement += " AND prd.bt = tradedetail.booktype";
				// A tradedetail category of 'O' always matches. Any other category must equal the
				// prodcode derived for its exchange and book type.
				lcSqlstatement += " AND tradedetail.category =";
				lcSqlstatement += " DECODE (tradedetail.category,";
				lcSqlstatement += " 'O', 'O',";
				lcSqlstatement += " prodcode)";
				// Codes 0 or null match, since DECODE returns 0 and 0 equals 0. Codes 330, 400 and
				// 200 become 0 and no longer equal themselves, so those rows drop out. Any other
				// code must equal pd_pcode; for example, 700 joins only where pd_pcode is 700.
				lcSqlstatement += " AND NVL (tradedetail.product_code, 0) =";
				lcSqlstatement += " DECODE (NVL (tradedetail.product_code, 0),";
				lcSqlstatement += " 0, 0,";
				lcSqlstatement += " 330, 0,";
				lcSqlstatement += " 400, 0,";
				lcSqlstatement += " 200, 0,";
				lcSqlstatement += " pd_pcode)";
				lcSqlstatement += " JOIN";
				lcSqlstatement += " TRANSACTION";
				lcSqlstatement += " ON tradedetail.exchngae = TRANSACTION.exchngae";
				lcSqlstatement += " AND tradedetail.booktype = TRANSACTION.booktype";
				lcSqlstatement += " AND tradedetail.settlmntnumber = TRANSACTION.settlmntnumber";
				lcSqlstatement += " AND tradedetail.regnumber = TRANSACTION.regnumber > 0";
				// Exchange, settlement and firm are pinned on both tradedetail and TRANSACTION,
				// not only through the join keys.
				lcSqlstatement += " WHERE tradedetail.exchngae = :ltExchngae";
				lcSqlstatement += " AND TRANSACTION.exchngae = :ltExchngae";
				lcSqlstatement += " AND tradedetail.settlmntnumber = :ltSettnum";
				lcSqlstatement += " AND TRANSACTION.settlmntnumber = :ltSettnum";
				lcSqlstatement += " AND tradedetail.firm_number = :ltFirmnumber";
				lcSqlstatement += " AND TRANSACTION.firm_number = :ltFirmnumber";
				// Only tradedetail rows of book type 1 feed this branch.
				lcSqlstatement += " AND tradedetail.booktype IN (1)";
				// The CASE reads the second run of word characters in the security key. For
				// example, a key 'XY BL 5' yields 'BL', whose product code 150 maps to 0. For
				// 'OESV' or 'OEFP', 1300 maps to 300. For 'CM', 600 maps to 331 and any other code
				// to 0. Unlisted tokens give 0.
				lcSqlstatement += "       AND money_order.l_product_code =";
				lcSqlstatement += "        CASE";
				lcSqlstatement += @"        WHEN regexp_substr(tradedetail.securityreckey,'\w+',1,2) in ('BL','CB') THEN";
				lcSqlstatement += "        (CASE WHEN tradedetail.product_code = 150 THEN 0 ELSE tradedetail.product_code END)";
				lcSqlstatement += @" WHEN regexp_substr(tradedetail.securityreckey,'\w+',1,2) in ('OESV','OEFP') THEN";
				lcSqlstatement += "       (CASE WHEN tradedetail.product_code = 1300 THEN 300 ELSE tradedetail.product_code END)";
				lcSqlstatement += @"       WHEN regexp_substr(tradedetail.securityreckey,'\w+',1,2) = 'CM' THEN";
				lcSqlstatement += "         (CASE WHEN tradedetail.product_code = 600 THEN 331 ELSE 0 END)";
				lcSqlstatement += @"  WHEN regexp_substr(tradedetail.securityreckey,'\w+',1,2) = 'SXWSV' THEN";
				lcSqlstatement += "  (CASE WHEN tradedetail.product_code = 150 THEN 0 ELSE tradedetail.product_code END)";
				lcSqlstatement += " ELSE 0 END) a";
				// Adds the scrip name from inst_comp_attr by trade strategy. With a left join,
				// rows without a match keep null scripname.
				lcSqlstatement += " LEFT JOIN";
				lcSqlstatement += " (SELECT *";
				lcSqlstatement += " FROM inst_comp_attr) b";
				lcSqlstatement += " ON a.tradestrategy = b.compcategory";
				// Attaches the contract notes for the same series, book type, exchange and firm on
				// the primary reference settlement.
				lcSqlstatement += " LEFT JOIN";
				lcSqlstatement += " largeorders_contract_notes ef";
				lcSqlstatement += " ON a.dblbkseries = ef.dblbkseries";
				lcSqlstatement += " AND ef.booktype = a.booktype";
				lcSqlstatement += " AND ef.exchngae = a.exchngae";
				// A contract note with product code 0 whose trimmed key ends in '*' is matched as
				// product 903, the same value prdattr assigns to such keys above.
				lcSqlstatement += " and a.product_code = case when ef.product_code=0 and rtrim(ef.securityreckey) like '%*' then 903 else ef.product_code end";
				lcSqlstatement += " AND ef.lngrefsettnumb = :ltSettnum";
				lcSqlstatement += " AND ef.firm_number = :ltFirmnumber";
				// The transaction_inst join needs the same trxn_number, exchange, settlement, firm
				// and book type. Its book type must also equal the bound primary book type.
				lcSqlstatement += " left join transaction_inst ti on ef.trxn_number=ti.trxn_number AND ti.exchngae = :ltExchngae";
				// The rounded average price must equal the note's avgprice when there is no option
				// type and book type is 5, its marketrate when there is no option type otherwise,
				// and its strike price for options.
				lcSqlstatement += " AND round(avgprice,2) = (CASE WHEN ef.optiontype is null and a.booktype =5 THEN ef.avgprice";
				lcSqlstatement += " WHEN ef.optiontype is null and a.booktype<>5 THEN ef.marketrate";
				lcSqlstatement += " ELSE ef.strikeprice END)";
				lcSqlstatement += " AND ti.settlmntnumber = :ltSettnum";
				lcSqlstatement += " AND ti.FIRM_NUMBER = :ltFirmnumber";
				lcSqlstatement += " AND ti.booktype = ef.booktype";
				lcSqlstatement += " AND ti.booktype = :ltBooktype";
				// Rows with no contract note fail this test, because comparisons on null are not
				// true. In effect this branch keeps only rows that have a matching note with a
				// positive sell or buy quantity.
				lcSqlstatement += " WHERE (ef.lnsell > 0";
				lcSqlstatement += " OR ef.lnbuy > 0)";
				// Excludes transaction type 3 on book type 4. The update statement repeats this
				// condition, so it touches the same kind of rows this query returns.
				lcSqlstatement += " AND NOT (TRXN_TYPE IN (3)";
				lcSqlstatement += " AND booktype IN (4))";
				lcSqlstatement += " AND ef.Firm_number=:ltFirmnumber";
				// Trade rows whose key contains '*' anywhere are left out of this branch.
				lcSqlstatement += " AND INSTR(tradedetail.securityreckey,'*')=0";
                lcSqlstatement += " ) w";
                // Groups by the full descriptive column set, so each distinct position produces
                // one summed row.
                lcSqlstatement += " GROUP BY exchngae,booktype,dblbkseries,fnsettlmntnumbr,securityreckey,scripinternalcode";
				lcSqlstatement += " ,scriptype,expirydate,strikeprice,optiontype,scripname,TRXN_TYPE,indveghedgeflag,product_code";
				lcSqlstatement += " ,riskcutoff,tradestrategy,shortname,seriesname,scripstatus,settlmntdate,settlmnttype";
				lcSqlstatement += " ,client_code";
				// Keeps positions whose summed sell exceeds summed buy. Positions with equal
				// totals appear in neither branch.
				lcSqlstatement += " ) where LNSELLTOT-LNBUYTOT>0";
				// The second branch repeats the first with these differences: it keeps the trade
				// row's client_code, limits trade rows and notes to :ltProdcode, matches client
				// codes for book type 5, and takes settlmntdate from the note.
				lcSqlstatement += " UNION ALL";
				lcSqlstatement += " SELECT";
				lcSqlstatement += " exchngae,booktype,dblbkseries,fnsettlmntnumbr,scripinternalcode,scriptype,expirydate,strikeprice,optiontype";
				lcSqlstatement += " ,scripname,trxn_type,indveghedgeflag,securityreckey,product_code,lnselltot,lnbuytot,netposition,riskcutoff";
				lcSqlstatement += " ,tradestrategy,shortname,seriesname,scripstatus,scripinternalcode,scriptype,expirydate,strikeprice";
				lcSqlstatement += " ,optiontype,scripname,exchngae,booktype,dblbkseries,fnsettlmntnumbr,trxn_type,scripstatus,settlmntdate,settlmnttype";
				lcSqlstatement += " ,tradestrategy,shortname,seriesname,client_code,securityreckey FROM (";
				lcSqlstatement += " SELECT";
				lcSqlstatement += " exchngae,booktype,dblbkseries,fnsettlmntnumbr,scripinternalcode,scriptype,expirydate,strikeprice,optiontype";
				lcSqlstatement += " ,scripname,trxn_type,indveghedgeflag,securityreckey,product_code,SUM(lnselltot) lnselltot,SUM(lnbuytot) lnbuytot,SUM(F_NETPOSITION) netposition,riskcutoff";
				lcSqlstatement += " ,tradestrategy,shortname,seriesname,scripstatus,scripinternalcode,scriptype,expirydate,strikeprice";
				lcSqlstatement += " ,optiontype,scripname,exchngae,booktype,dblbkseries,fnsettlmntnumbr,trxn_type,scripstatus,settlmntdate,settlmnttype";
				lcSqlstatement += " ,tradestrategy,shortname,seriesname,client_code,securityreckey FROM (";
				lcSqlstatement += " SELECT a.*,0 riskcutoff,round((lnselltot-lnbuytot)) F_NETPOSITION FROM (";
				lcSqlstatement += " SELECT";
				lcSqlstatement += " a.exchngae,a.booktype,a.dblbkseries,a.fnsettlmntnumbr,ef.scripinternalcode,ef.scriptype,ef.expirydate,ef.strikeprice,ef.optiontype";
				lcSqlstatement += " ,b.scripname,TRANSACTION.TRXN_TYPE,a.indveghedgeflag,a.securityreckey,ef.product_code";
				lcSqlstatement += " ,30 lnselltot,0 lnbuytot";
				lcSqlstatement += " ,0 F_NETPOSITION";
				lcSqlstatement += " ,0 riskcutoff,'' tradestrategy";
				lcSqlstatement += " ,'' shortname,a.seriesname,47 scripstatus";
				lcSqlstatement += " ,ef.scripinternalcode,ef.scriptype,ef.expirydate,ef.strikeprice,ef.optiontype,b.scripname,a.exchngae,a.booktype,a.dblbkseries";
				lcSqlstatement += " ,ef.fnsettlmntnumbr,ef.TRXN_TYPE,47 scripstatus";
				lcSqlstatement += " ,ef.settlmntdate,ef.settlmnttype";
				lcSqlstatement += " ,ef.tradestrategy,ef.shortname,ef.seriesname";
				lcSqlstatement += " ,ef.client_code";
				lcSqlstatement += " FROM";
				lcSqlstatement += " (";
				lcSqlstatement += " SELECT DISTINCT scripinternalcode, scriptype, expirydate, strikeprice, optiontype,";
				lcSqlstatement += " fnsettlmntnumbr, dblbkseries, seriesname, exchngae, booktype, bktypecode, TRXN_TYPE,";
				// Unlike the first branch, client_code here is the tradedetail value, so distinct
				// positions are split per client.
				lcSqlstatement += " tradestrategy, shortname, settlmnttype, product_code,client_code";
				lcSqlstatement += " FROM (SELECT tradedetail.scripinternalcode, tradedetail.scriptype, tradedetail.expirydate,";
				lcSqlstatement += " tradedetail.strikeprice, tradedetail.optiontype,";
				lcSqlstatement += " tradedetail.settlmntnumber fnsettlmntnumbr,";
				lcSqlstatement += " tradedetail.dblbkseries, tradedetail.seriesname, tradedetail.exchngae,";
				lcSqlstatement += " tradedetail.booktype, tradedetail.bktypecode, TRANSACTION.trxn_type,";
				lcSqlstatement += " TRANSACTION.tradestrategy, TRANSACTION.shortname, tradedetail.settlmnttype,";
				lcSqlstatement += " tradedetail.product_code,tradedetail.client_code";
				// client_code is selected directly in prd here, which lets the later client match
				// for book type 5 work per client.
				lcSqlstatement += " FROM (SELECT RTRIM (SQ.exchngae) EXCH, RTRIM (sq.booktype) BT,client_code,";
				lcSqlstatement += " (SELECT exchngae || '|' || booktype || '|' || seriesname ||";
				lcSqlstatement += " '|' || settlmntnumber || '|' || phyonly ||";
				lcSqlstatement += " DECODE (settlmnttype, 'T1', 1, 2) phybooktype";
				lcSqlstatement += " FROM broker101_details";
				lcSqlstatement += " WHERE     exchngae = :ltExchngae";
				lcSqlstatement += " AND firm_number = :ltFirmnumber";
				lcSqlstatement += " AND NVL (health_status, 'NA') <> 'D'";
				lcSqlstatement += " AND (   (library.find_time (:ltSettnum) IN ('NA', 'NP', 'NF'))";
				lcSqlstatement += " OR (library.find_time (:ltSettnum) NOT IN";
				lcSqlstatement += " ('NA', 'NP', 'NF') AND ((negotiated_time IS NULL)";
				lcSqlstatement += " OR (LPAD (negotiated_time, 8)";
				lcSqlstatement += " BETWEEN lpad (library.find_time (:ltSettnum), 8)";
				lcSqlstatement += " AND lpad (library.find_time (:ltSettnum), 8)))))";
				lcSqlstatement += " ) dblkbooktype_all,";
				lcSqlstatement += " client DECODE (booktype, 5, SQ.client_code,";
				lcSqlstatement += " '9999999999') client_code,";
				lcSqlstatement += " DECODE (booktype,";
				lcSqlstatement += " 5, SQ.firstclicode,";
				lcSqlstatement += " '9999999999') firstclient,";
				// product_code is carried into prd and added to GROUP BY, so each product code
				// gets its own prd row in this branch.
				lcSqlstatement += " product_code, firstclicode,";
				lcSqlstatement += " (CASE WHEN SQ.seriesname LIKE SQ.compcategory || '%'";
				lcSqlstatement += " THEN 'COMPLEX'";
				lcSqlstatement += " ELSE SQ.productattr";
				lcSqlstatement += " END) prodcode,";
				lcSqlstatement += " SQ.compcategory,";
				lcSqlstatement += " SQ.product_code dbl_prod_code,";
				lcSqlstatement += " (CASE WHEN SQ.seriesname LIKE SQ.compcategory || '%'";
				lcSqlstatement += " THEN SQ.prdattr";
				lcSqlstatement += " WHEN SQ.seriesname LIKE SQ.productattr || '%'";
				lcSqlstatement += " THEN SQ.prdattr";
				lcSqlstatement += " WHEN NVL (SQ.product_code, 0) IN";
				lcSqlstatement += " (1, 0, 330, 400, 800, 900,";
				lcSqlstatement += " 998, 990, 150, 50, 100, 1300,";
				lcSqlstatement += " 200, 300)";
				lcSqlstatement += " THEN 1";
				lcSqlstatement += " ELSE NVL (SQ.product_code, 0)";
				lcSqlstatement += " END) pd_pcode,";
				lcSqlstatement += " MAX (nvl(SQ.downloaddate,'02-Jan-1990')) downloaddate,SQ.status status,SQ.fnproductattr,SQ.mainsec,SQ.mainsectrncode                    FROM ( SELECT";
				lcSqlstatement += " com.compcategory,compmaster.compcategory productattr,";
				lcSqlstatement += " (CASE WHEN tm.securityreckey like '%*' THEN 903 WHEN tm.productattributes = 999990";
				lcSqlstatement += " THEN 330 WHEN tm.productattributes = 999991 THEN 400";
				// This prdattr CASE maps only the first two productattributes values. Values that
				// the first branch maps to 200 or 0 fall through to product_master here.
				lcSqlstatement += " ELSE NVL(pm.product_code,0) END) prdattr,tm.securityreckey,tm.product_code dbmsec          ,pm4.product_code fnproductattr";
				lcSqlstatement += " ,tm4.securityreckey mainsec,tm4.transactioncode mainsectrncode,tm.downloaddate,0 status";
				lcSqlstatement += " FROM";
				lcSqlstatement += " (SELECT comp_code FROM ( SELECT DISTINCT compcategory";
				lcSqlstatement += " FROM inst_comp_type";
				lcSqlstatement += " UNION ALL";
				lcSqlstatement += " SELECT 'OOF' FROM DUAL";
				lcSqlstatement += " UNION ALL SELECT '' FROM dual";
				lcSqlstatement += " ) apr";
				lcSqlstatement += " JOIN";
				lcSqlstatement += " comp_category";
				lcSqlstatement += " ON apr.compcategory = comp_category.productattributes";
				lcSqlstatement += " ) com,";
				lcSqlstatement += " comp_master compmaster,tradedetail_main tm4,product_master pm4,";
				// The same pair filter as the first branch. Both blocks must be kept in step,
				// because the bound parameter set assumes both use the same placeholders.
				lcSqlstatement += " (SELECT * FROM tradedetail_main WHERE firm_number = :ltFirmnumber";
				if (tnSebimtfinboth == 1)
				{
					lcSqlstatement += " AND ((exchngae = :ltExchngae AND booktype = :ltBooktype AND settlmntnumber = :ltSettnum)";
					lcSqlstatement += " OR (exchngae = :ltSqExchngae AND booktype = :ltSqBooktype AND settlmntnumber = :ltSqSettnum)";
					lcSqlstatement += " OR (exchngae = :ltSqExchngae AND booktype = :ltT1SqBooktype AND settlmntnumber = :ltT1SqSettnum)";
					lcSqlstatement += " OR (exchngae = :ltExchngae AND booktype = :ltT1Booktype AND settlmntnumber = :ltT1Settnum))";
				}
				else
				{
					lcSqlstatement += " AND ((exchngae = :ltExchngae AND booktype = :ltBooktype AND settlmntnumber = :ltSettnum)";
					lcSqlstatement += " OR (exchngae = :ltExchngae AND booktype = :ltT1Booktype AND settlmntnumber = :ltT1Settnum))";
				}
				lcSqlstatement += " AND TRUNC(downloaddate) = :ltTransactiondate) tm";
				lcSqlstatement += " LEFT JOIN product_master pm ON tm.product_code = pm.product_code";
				lcSqlstatement += " WHERE tm.securityreckey like rtrim(tm4.securityreckey) || '%'";
				lcSqlstatement += " AND DECODE (SUBSTR(tm.securityreckey,-1), '*', NVL(nvl(pm4.product_case,pm4.product_type),tm.seriesname), NVL(pm.product_case,pm.product_type)) = compmaster.productattributes(+)";
				lcSqlstatement += " AND tm4.trxn_type = '3'";
				lcSqlstatement += " AND tm4.productattributes = com.comp_code(+)";
				lcSqlstatement += " AND tm4.product_code = pm4.product_code(+)";
				lcSqlstatement += " AND tm4.settlmntnumber = :ltSettnum AND tm4.exchngae = :ltExchngae AND tm4.booktype = :ltBooktype AND tm4.firm_number = :ltFirmnumber";
				lcSqlstatement += " AND tm.settlmntnumber = :ltSettnum AND tm.exchngae = :ltExchngae AND tm.booktype = :ltBooktype AND tm.firm_number = :ltFirmnumber )";
				lcSqlstatement += " GROUP BY exchngae,";
				lcSqlstatement += " booktype,";
				lcSqlstatement += " firstclicode,";
				lcSqlstatement += " client_code,";
				lcSqlstatement += " firstclient,";
				lcSqlstatement += " product_code,";
				lcSqlstatement += " dblkbooktype_all.phybooktype,";
				lcSqlstatement += " prodcode,";
				lcSqlstatement += " compcategory,";
				lcSqlstatement += " dbl_prod_code,";
				lcSqlstatement += " pd_pcode,";
				lcSqlstatement += " SQ.status,SQ.fnproductattr,SQ.mainsec,SQ.mainsectrncode ) prd";
				lcSqlstatement += " JOIN";
				lcSqlstatement += " tradedetail";
				lcSqlstatement += " ON prd.exch = tradedetail.exchngae";
				lcSqlstatement += " AND prd.bt = tradedetail.booktype";
				lcSqlstatement += " AND tradedetail.category =";
				lcSqlstatement += " DECODE (tradedetail.category,";
				lcSqlstatement += " 'O', 'O',";
				lcSqlstatement += " prodcode)";
				lcSqlstatement += " AND NVL (tradedetail.product_code, 0) =";
				lcSqlstatement += " DECODE (NVL (tradedetail.product_code, 0),";
				lcSqlstatement += " 0, 0,";
				lcSqlstatement += " 330, 0,";
				lcSqlstatement += " 400, 0,";
				// Adds 300 to the codes that cannot join, on top of 0, 330, 400 and 200.
				lcSqlstatement += " 300, 0,";
				lcSqlstatement += " 200, 0,";
				lcSqlstatement += " pd_pcode)";
				lcSqlstatement += " JOIN";
				lcSqlstatement += " TRANSACTION";
				lcSqlstatement += " ON tradedetail.exchngae = TRANSACTION.exchngae";
				lcSqlstatement += " AND tradedetail.booktype = TRANSACTION.booktype";
				lcSqlstatement += " AND tradedetail.settlmntnumber = TRANSACTION.settlmntnumber";
				lcSqlstatement += " AND tradedetail.regnumber = TRANSACTION.regnumber > 0";
				lcSqlstatement += " WHERE tradedetail.exchngae = :ltExchngae";
				lcSqlstatement += " AND TRANSACTION.exchngae = :ltExchngae";
				lcSqlstatement += " AND tradedetail.settlmntnumber = :ltSettnum";
				lcSqlstatement += " AND TRANSACTION.settlmntnumber = :ltSettnum";
				lcSqlstatement += " AND tradedetail.firm_number = :ltFirmnumber";
				lcSqlstatement += " AND TRANSACTION.firm_number = :ltFirmnumber";
				// Narrows trade rows to book type 1 and the requested product code.
				lcSqlstatement += " AND tradedetail.booktype IN (1) AND tradedetail.product_code = :ltProdcode";
				lcSqlstatement += "       AND money_order.l_product_code =";
				lcSqlstatement += "        CASE";
				lcSqlstatement += @"        WHEN regexp_substr(tradedetail.securityreckey,'\w+',1,2) in ('BL','CB') THEN";
				lcSqlstatement += "        (CASE WHEN tradedetail.product_code = 150 THEN 0 ELSE tradedetail.product_code END)";
				lcSqlstatement += @" WHEN regexp_substr(tradedetail.securityreckey,'\w+',1,2) in ('OESV','OEFP') THEN";
				lcSqlstatement += "       (CASE WHEN tradedetail.product_code = 1300 THEN 300 ELSE tradedetail.product_code END)";
				lcSqlstatement += @"       WHEN regexp_substr(tradedetail.securityreckey,'\w+',1,2) = 'CM' THEN";
				lcSqlstatement += "         (CASE WHEN tradedetail.product_code = 600 THEN 331 ELSE 0 END)";
				lcSqlstatement += @"  WHEN regexp_substr(tradedetail.securityreckey,'\w+',1,2) = 'SXWSV' THEN";
				lcSqlstatement += "  (CASE WHEN tradedetail.product_code = 150 THEN 0 ELSE tradedetail.product_code END)";
				lcSqlstatement += " ELSE 0 END) a";
				lcSqlstatement += " LEFT JOIN";
				lcSqlstatement += " (SELECT *";
				lcSqlstatement += " FROM inst_comp_attr) b";
				lcSqlstatement += " ON a.tradestrategy = b.compcategory";
				lcSqlstatement += " LEFT JOIN";
				lcSqlstatement += " largeorders_contract_notes ef";
				lcSqlstatement += " ON a.dblbkseries = ef.dblbkseries";
				lcSqlstatement += " AND ef.booktype = a.booktype";
				// For book type 5 notes, the trade client code must equal the note's client code
				// right-padded to 16 characters. For other book types the comparison is with
				// itself, so it passes whenever the value is not null.
				lcSqlstatement += " and a.client_code = case when ef.booktype=5 then rpad(ef.client_code,16,' ') else a.client_code end";
				lcSqlstatement += " AND ef.exchngae = a.exchngae";
				lcSqlstatement += " and a.product_code = case when ef.product_code=0 and rtrim(ef.securityreckey) like '%*' then 903 else ef.product_code end";
				lcSqlstatement += " AND ef.lngrefsettnumb = :ltSettnum";
				lcSqlstatement += " AND ef.firm_number = :ltFirmnumber";
				// Restricts attached notes to the requested product code. The WHERE clause below
				// also pins a.product_code.
				lcSqlstatement += " AND ef.product_code IN (:ltProdcode)";
				lcSqlstatement += " left join transaction_inst ti on ef.trxn_number=ti.trxn_number AND ti.exchngae = :ltExchngae";
				lcSqlstatement += " AND round(avgprice,2) = (CASE WHEN ef.optiontype is null and a.booktype =5 THEN ef.avgprice";
				lcSqlstatement += " WHEN ef.optiontype is null and a.booktype<>5 THEN ef.marketrate";
				lcSqlstatement += " ELSE ef.strikeprice END)";
				lcSqlstatement += " AND ti.settlmntnumber = :ltSettnum";
				lcSqlstatement += " AND ti.FIRM_NUMBER = :ltFirmnumber";
				lcSqlstatement += " AND ti.booktype = ef.booktype";
				lcSqlstatement += " AND ti.booktype = :ltBooktype";
				lcSqlstatement += " WHERE (ef.lnsell > 0";
				lcSqlstatement += " OR ef.lnbuy > 0)";
				lcSqlstatement += " AND NOT (TRXN_TYPE IN (3)";
				lcSqlstatement += " AND booktype IN (4))";
				lcSqlstatement += " AND ef.Firm_number=:ltFirmnumber";
				// Together with the earlier ef filter, rows of this branch are limited to the
				// requested product.
				lcSqlstatement += " AND a.product_code = :ltProdcode";
				lcSqlstatement += " AND INSTR(tradedetail.securityreckey,'*')=0 ) w";
				lcSqlstatement += " GROUP BY exchngae,booktype,dblbkseries,fnsettlmntnumbr,securityreckey,scripinternalcode";
				lcSqlstatement += " ,scriptype,expirydate,strikeprice,optiontype,scripname,TRXN_TYPE,indveghedgeflag,product_code";
				lcSqlstatement += " ,riskcutoff,tradestrategy,shortname,seriesname,scripstatus,settlmntdate,settlmnttype";
				lcSqlstatement += " ,client_code";
				// Keeps positions whose summed buy exceeds summed sell, the mirror of the first
				// branch's filter.
				lcSqlstatement += " ) where LNBUYTOT-LNSELLTOT>0";
				lcSqlstatement += " ) e";
				// Keeps rows whose script type, scrip name and series name equal the fields
				// returned by the per-row function, with trailing blanks trimmed.
				lcSqlstatement += " ) WHERE ltProdAttr.inscripttype = RTRIM(scriptype)";
				lcSqlstatement += " AND ltProdAttr.scripname = RTRIM(scripname)";
				lcSqlstatement += " AND ltProdAttr.Seriesname = RTRIM(seriesname)";
				// Splits the key into tokens of letters, digits, '%', '.' and '&'. The flag is 0
				// when the fifth token with dots removed equals the sixth token, else 1. For
				// example, tokens 5 and 6 of '1.5' and '15' give 0.
				lcSqlstatement += @" AND ltProdAttr.niseriesflag=nvl((CASE WHEN replace(regexp_substr(securityreckey, '[a-zA-Z0-9\%\.\&]+',1,5),'.','')=regexp_substr(securityreckey, '[a-zA-Z0-9\%\.\&]+',1,6) then 0 else 1 END),0)";

				// The adapter is stored on loLdcommon so the finally block can dispose it on every
				// exit path.
				loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
				// Named binding is needed here because :ltSettnum, :ltExchngae and others appear
				// many times in the text and each must bind to its one parameter.
				loLdcommon.moDataadapter.SelectCommand.BindByName = true;
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltExchngae", OracleDbType.Varchar2).Value = tcExchangecode;
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltBooktype", OracleDbType.Varchar2).Value = tcBooktypecode;
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltSettnum", OracleDbType.Int32).Value = tnSettlement;
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltFirmnumber", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
				// The same product code value is also embedded as a literal in the update and
				// insert built later.
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltProdcode", OracleDbType.Int32).Value = tnProductcode;
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltT1Booktype", OracleDbType.Varchar2).Value = tcT1Booktypecode;
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltT1Settnum", OracleDbType.Int32).Value = tnT1Settlement;
				// Only the date part is bound, so it matches TRUNC(downloaddate) in the query.
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltTransactiondate", OracleDbType.Date).Value = tdTransactiondate.Date;
				// These five parameters are added only in the mode whose query text contains their
				// placeholders.
				if (tnSebimtfinboth == 1)
				{
					loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltSqExchngae", OracleDbType.Varchar2).Value = tcSqExchangecode;
					loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltSqBooktype", OracleDbType.Varchar2).Value = tcSqbooktypcode;
					loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltSqSettnum", OracleDbType.Int32).Value = tnSqsettlement;
					loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltT1SqBooktype", OracleDbType.Varchar2).Value = tcT1Sqbooktypcode;
					loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ltT1SqSettnum", OracleDbType.Int32).Value = tnT1Sqsettlement;
				}
				// Fill opens no new connection here, since gcConn is already open. The query runs
				// on that same connection.
				loLdcommon.moDataadapter.Fill(getBuytransactionSet);
				// An empty result ends the call before any write, with the message set and null
				// returned. The transaction begun earlier is left uncommitted.
				if (getBuytransactionSet.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = "No Records Found!";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					// The empty table is disposed here because the method returns null instead of
					// the table.
					getBuytransactionSet?.Dispose();
					getBuytransactionSet = null;
					lcSqlstatement = null;
					return null;
				}

				// Two groups of parallel lists feed the two array-bound statements, and entries at
				// the same index belong together. The update group is the first four lists plus
				// tcClientCodee. The insert group is the remaining lists, each appended once in
				// each insert branch of the loop.
				var tcTransactionNumberArrayList = new List<long>();
				var tcTransactionNumber1ArrayList = new List<long>();
				var tnQuantityArrayList = new List<double>();
				var tcScriptypeArrayList = new List<string>();
				var t1TcTransactionNumberArrayList = new List<long>();
				var t1TcTransactionNumber1ArrayList = new List<long>();
				var t1TnQuantityArrayList = new List<double>();
				var ltTnproductcodeArrayList = new List<string>();
				var ltTnproductcode1ArrayList = new List<string>();
				var tnProductcodeArrayList = new List<int>();
				var tcDblbkseriesArrayList = new List<string>();
				var tcSeriesnameArrayList = new List<string>();
				var tcSettlmntdateArrayList = new List<string>();
				var tnExchngaeArrayList = new List<int>();
				var tcSettlmnttypeArrayList = new List<string>();
				var tcTradestrategyArrayList = new List<string>();
				var tnSettlmntnumberArrayList = new List<int>();
				var tnTradeRateArrayList = new List<double>();
				var tnCostRateArrayList = new List<double>();
				var tnIndVegFlagArrayList = new List<string>();
				var tnStrikePriceArrayList = new List<double>();
				var tnShortnameArrayList = new List<int>();
				var tcSegmentArrayList = new List<string>();
				var tcBooktypeArrayList = new List<string>();
				var tcClientCodee = new List<string>();

				// lnQuantityregister is reset at the top of each row, so a row that fails the
				// threshold test leaves it at 0.
				double lnQuantityregister = 0;
				string lnBuypool = string.Empty;


				// Each row can yield one update entry and up to two insert entries, depending on
				// its quantity, scripstatus and riskcutoff.
				for (int i = 0; i <= getBuytransactionSet.Rows.Count - 1; i++)
				{
					lnQuantityregister = 0;
					// Quantity is what remains after scripstatus and riskcutoff are taken out. For
					// example, SELLQTY 100, scripstatus 20 and riskcutoff 5 give 75. SELLQTY 10
					// fails the test, so the value stays 0.
					if (Convert.ToDouble(getBuytransactionSet.Rows[i]["SELLQTY"]) >= (Convert.ToInt32(getBuytransactionSet.Rows[i]["scripstatus"]) + Convert.ToInt32(getBuytransactionSet.Rows[i]["riskcutoff"])))
					{
						lnQuantityregister = Convert.ToDouble(getBuytransactionSet.Rows[i]["SELLQTY"]) - (Convert.ToInt32(getBuytransactionSet.Rows[i]["scripstatus"]) + Convert.ToInt32(getBuytransactionSet.Rows[i]["riskcutoff"]));
					}

					// Only a positive remainder produces an update entry. That entry carries the
					// row's security key, so the matching note is resized to the remainder.
					if (lnQuantityregister > 0)
					{
						tcTransactionNumberArrayList.Add(Convert.ToInt64(getBuytransactionSet.Rows[i]["TRXN_TYPE"]));
						tcTransactionNumber1ArrayList.Add(Convert.ToInt64(getBuytransactionSet.Rows[i]["securityreckey"]));
						tnQuantityArrayList.Add(Convert.ToDouble(lnQuantityregister));
						// Every update entry takes lnBuypool, which is set before the loop and not
						// changed inside it.
						tcScriptypeArrayList.Add(Convert.ToString(lnBuypool));
						// With the margin check flag set, book type '5' rows get "0" and others
						// "1". Without the flag, every entry gets "1".
						if (tnIgnoremargincheck == 1)
						{
							tcClientCodee.Add(getBuytransactionSet.Rows[i]["booktype"].ToString().Trim() == "5" ? "0" : "1");
						}
						else
						{
							tcClientCodee.Add("1");
						}
					}

					// A positive scripstatus produces an insert entry whose quantity is the
					// scripstatus value. It is written to lnsell with lnbuy 0.
					if (Convert.ToInt32(getBuytransactionSet.Rows[i]["scripstatus"]) > 0)
					{
						t1TcTransactionNumberArrayList.Add(Convert.ToInt64(getBuytransactionSet.Rows[i]["TRXN_TYPE"]));
						// The security key is written only when no update entry took it, that is
						// when the remainder is 0; otherwise 0 is stored. In the 100/20/5 example
						// the key goes to the update, and this insert gets 0.
						t1TcTransactionNumber1ArrayList.Add(Convert.ToInt64(Convert.ToInt64(lnQuantityregister == 0 ? getBuytransactionSet.Rows[i]["securityreckey"] : 0)));
						t1TnQuantityArrayList.Add(Convert.ToDouble(Convert.ToInt32(getBuytransactionSet.Rows[i]["scripstatus"])));
						tnProductcodeArrayList.Add(tnProductcode);
						ltTnproductcode1ArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["scripname"]));
						ltTnproductcodeArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["scriptype"]));
						tcSeriesnameArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["seriesname"]));
						tcSettlmntdateArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["settlmntdate"]));
						tnExchngaeArrayList.Add(Convert.ToInt32(getBuytransactionSet.Rows[i]["exchngae"]));
						tcDblbkseriesArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["dblbkseries"]));
						// phybooktype and client_code are converted to double for the trade rate
						// and cost rate parameters. A value that cannot be parsed as a number
						// throws and ends in the catch.
						tnTradeRateArrayList.Add(Convert.ToDouble(getBuytransactionSet.Rows[i]["phybooktype"]));
						tnCostRateArrayList.Add(Convert.ToDouble(getBuytransactionSet.Rows[i]["client_code"]));
						tnIndVegFlagArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["indveghedgeflag"]));
						tnStrikePriceArrayList.Add(Convert.ToDouble(getBuytransactionSet.Rows[i]["strikeprice"]));
						tnShortnameArrayList.Add(Convert.ToInt32(getBuytransactionSet.Rows[i]["shortname"]));
						tcSettlmnttypeArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["settlmnttype"]));
						tcTradestrategyArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["tradestrategy"]));
						tnSettlmntnumberArrayList.Add(Convert.ToInt32(getBuytransactionSet.Rows[i]["fnsettlmntnumbr"]));
						// Book type '5' gives "SXWRG". Otherwise series "ENOB" gives "SXWRG" and
						// any other series gives "SXWSB". The riskcutoff branch below swaps the
						// last two results.
						tcSegmentArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["booktype"]).Trim() == "5" ? "SXWRG" : Convert.ToString(getBuytransactionSet.Rows[i]["seriesname"]).Trim() == "ENOB" ? "SXWRG" : "SXWSB");
						tcBooktypeArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["booktype"]));
					}

					// A positive riskcutoff produces a second insert entry, appended to every
					// insert list in the same order so the indexes stay aligned.
					if (Convert.ToInt32(getBuytransactionSet.Rows[i]["riskcutoff"]) > 0)
					{
						t1TcTransactionNumberArrayList.Add(Convert.ToInt64(getBuytransactionSet.Rows[i]["TRXN_TYPE"]));
						// The key goes here only when neither the update nor the scripstatus
						// insert took it. With SELLQTY 10, scripstatus 0 and riskcutoff 5, the
						// remainder is 0, so this entry carries the key. A row's key thus lands in
						// at most one written record.
						t1TcTransactionNumber1ArrayList.Add(lnQuantityregister == 0 && Convert.ToInt32(getBuytransactionSet.Rows[i]["scripstatus"]) == 0 ? Convert.ToInt64(getBuytransactionSet.Rows[i]["securityreckey"]) : (long)0);
						t1TnQuantityArrayList.Add(Convert.ToDouble(Convert.ToInt32(getBuytransactionSet.Rows[i]["riskcutoff"])));
						tnProductcodeArrayList.Add(tnProductcode);
						ltTnproductcode1ArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["scripname"]));
						ltTnproductcodeArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["scriptype"]));
						tcSeriesnameArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["seriesname"]));
						tcSettlmntdateArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["settlmntdate"]));
						tnExchngaeArrayList.Add(Convert.ToInt32(getBuytransactionSet.Rows[i]["exchngae"]));
						tcDblbkseriesArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["dblbkseries"]));
						tnTradeRateArrayList.Add(Convert.ToDouble(getBuytransactionSet.Rows[i]["phybooktype"]));
						tnCostRateArrayList.Add(Convert.ToDouble(getBuytransactionSet.Rows[i]["client_code"]));
						tnIndVegFlagArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["indveghedgeflag"]));
						tnStrikePriceArrayList.Add(Convert.ToDouble(getBuytransactionSet.Rows[i]["strikeprice"]));
						tnShortnameArrayList.Add(Convert.ToInt32(getBuytransactionSet.Rows[i]["shortname"]));
						tcSettlmnttypeArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["settlmnttype"]));
						tcTradestrategyArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["tradestrategy"]));
						tnSettlmntnumberArrayList.Add(Convert.ToInt32(getBuytransactionSet.Rows[i]["fnsettlmntnumbr"]));
						// The mirror mapping of the scripstatus branch: book type '5' gives
						// "SXWRG", series "ENOB" gives "SXWSB", and anything else gives "SXWRG".
						tcSegmentArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["booktype"]).Trim() == "5" ? "SXWRG" : Convert.ToString(getBuytransactionSet.Rows[i]["seriesname"]).Trim() == "ENOB" ? "SXWSB" : "SXWRG");
						tcBooktypeArrayList.Add(Convert.ToString(getBuytransactionSet.Rows[i]["booktype"]));
					}
				}


				// These parameter objects are shared by the update and the insert. Each statement
				// clears the command's collection, reassigns the Values it needs and re-adds only
				// those parameters.
				var ltTrxnType = new OracleParameter("ltTrxnType", OracleDbType.Int64, ParameterDirection.Input);
				var ltSecurityreckey = new OracleParameter("ltSecurityreckey", OracleDbType.Int64, ParameterDirection.Input);
				var ltBuypool = new OracleParameter("ltBuypool", OracleDbType.Char, ParameterDirection.Input);
				var ltSeriesname = new OracleParameter("ltSeriesname", OracleDbType.Char, ParameterDirection.Input);
				var ltSettlmntdate = new OracleParameter("ltSettlmntdate", OracleDbType.Char, ParameterDirection.Input);
				var ltExchngae = new OracleParameter("ltExchngae", OracleDbType.NChar, ParameterDirection.Input);
				var ltDblbkseries = new OracleParameter("ltDblbkseries", OracleDbType.Char, ParameterDirection.Input);
				var ltScripname = new OracleParameter("ltScripname", OracleDbType.Char, ParameterDirection.Input);
				var ltQuantity = new OracleParameter("ltQuantity", OracleDbType.Double, ParameterDirection.Input);
				var ltTradeRate = new OracleParameter("ltTradeRate", OracleDbType.Double, ParameterDirection.Input);
				var ltCostRate = new OracleParameter("ltCostRate", OracleDbType.Double, ParameterDirection.Input);
				var ltIndVegFlag = new OracleParameter("ltIndVegFlag", OracleDbType.Char, ParameterDirection.Input);
				var ltScriptype = new OracleParameter("ltScriptype", OracleDbType.Char, ParameterDirection.Input);
				var ltShortname = new OracleParameter("ltShortname", OracleDbType.NChar, ParameterDirection.Input);
				var ltStrikePrice = new OracleParameter("ltStrikePrice", OracleDbType.NChar, ParameterDirection.Input);
				var ltSettlmnttype = new OracleParameter("ltSettlmnttype", OracleDbType.Char, ParameterDirection.Input);
				var ltTradestrategy = new OracleParameter("ltTradestrategy", OracleDbType.Char, ParameterDirection.Input);
				var ltSettlmntnumber = new OracleParameter("ltSettlmntnumber", OracleDbType.Int64, ParameterDirection.Input);
				var ltSegment = new OracleParameter("ltSegment", OracleDbType.Char, ParameterDirection.Input);
				var ltBooktype = new OracleParameter("ltBooktype", OracleDbType.Char, ParameterDirection.Input);
				var ltIgnoremargin = new OracleParameter("ltIgnoremargin", OracleDbType.Char, ParameterDirection.Input);
				var ltFirmnumber = new OracleParameter("ltFirmnumber", OracleDbType.Varchar2, ParameterDirection.Input);


                // The update is skipped when no row had a positive remainder, so ArrayBindCount is
                // never set to 0.
                if (tcTransactionNumberArrayList.Count > 0)
				{
					lcSqlstatement = "UPDATE largeorders_contract_notes";
					lcSqlstatement += " SET lnsinglequantity = ROUND(:ltQuantity, 2), buypool = :ltBuypool";
					lcSqlstatement += " , ignoremargin = :ltIgnoremargin WHERE TRANSACTION = :ltTrxnType";
					// The product code is an int rendered with ToString, so it appears in the
					// statement as a numeric literal, not a bound value.
					lcSqlstatement += " AND product_code = " + tnProductcode.ToString() + " AND securityreckey = :ltSecurityreckey";
					lcSqlstatement += " AND firm_number = :ltFirmnumber";
					lcSqlstatement += " AND (lnsell > 0 OR lnbuy > 0)";
					lcSqlstatement += " AND NOT (TRANSACTION IN (3) AND booktype IN (4))";

					bulkUpdateCommand.CommandText = lcSqlstatement;
					// With array binding, the statement runs once per array element in a single
					// call. Every bound Value must be an array of exactly this length; for
					// example, three entries give three row updates.
					bulkUpdateCommand.ArrayBindCount = Convert.ToInt32(tcTransactionNumberArrayList.Count());
					// Clearing first keeps parameters from an earlier use of the command from
					// being bound to this statement.
					bulkUpdateCommand.Parameters?.Clear();

					ltQuantity.Value = tnQuantityArrayList.ToArray();
					ltBuypool.Value = tcScriptypeArrayList.ToArray();
					ltTrxnType.Value = tcTransactionNumberArrayList.ToArray();
					ltSecurityreckey.Value = tcTransactionNumber1ArrayList.ToArray();
					ltIgnoremargin.Value = tcClientCodee.ToArray();
					// The firm number is scalar, so it is repeated to an array of the bind count
					// to satisfy array binding.
					ltFirmnumber.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, tcTransactionNumberArrayList.Count).ToArray();
					bulkUpdateCommand.Parameters.Add(ltQuantity);
					bulkUpdateCommand.Parameters.Add(ltBuypool);
					bulkUpdateCommand.Parameters.Add(ltIgnoremargin);
					bulkUpdateCommand.Parameters.Add(ltTrxnType);
					bulkUpdateCommand.Parameters.Add(ltSecurityreckey);
					bulkUpdateCommand.Parameters.Add(ltFirmnumber);
					// Runs inside oTrn through the command's Transaction property. Nothing becomes
					// permanent until the Commit further down.
					bulkUpdateCommand.ExecuteNonQuery();
				}


				// Runs independently of the update: a result with only scripstatus or riskcutoff
				// entries still inserts even when nothing was updated.
				if (t1TcTransactionNumberArrayList.Count > 0)
				{
					// Each inserted note gets the derived quantity in lnsell and 0 in lnbuy.
					// product_code and l_product_code are both set to the requested product code.
					lcSqlstatement = " INSERT INTO inappsql.largeorders_contract_notes";
					lcSqlstatement += " (firm_number,TRANSACTION,securityreckey,seriesname,settlmntdate,exchngae,dblbkseries,scripname,lnsell,lnbuy,marketrate,avgprice";
					lcSqlstatement += " ,indveghedgeflag,scriptype,shortname,strikeprice,settlmnttype,tradestrategy,fnsettlmntnumbr,segmheader,booktype";
					lcSqlstatement += " ,product_code,l_product_code,lndtdttime)";
					lcSqlstatement += " VALUES (:ltFirmnumber,:ltTrxnType,:ltSecurityreckey,:ltSeriesname,:ltSettlmntdate,:ltExchngae,:ltDblbkseries,:ltScripname";
					lcSqlstatement += " ,:ltQuantity,0,:ltTradeRate,:ltCostRate,:ltIndVegFlag,:ltScriptype,:ltShortname,:ltStrikePrice";
					lcSqlstatement += " ,:ltSettlmnttype,:ltTradestrategy,:ltSettlmntnumber,:ltSegment,:ltBooktype";
					// Both product code columns take the same literal, appended twice.
					lcSqlstatement += " ," + tnProductcode.ToString();
					lcSqlstatement += " ," + tnProductcode.ToString();
					// The date is rendered with a numeric month in the invariant culture, so
					// TO_DATE does not depend on the session's NLS date language.
					lcSqlstatement += " ,TO_DATE('" + tdTransactiondate.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture) + "','DD-MM-YYYY'))";

					bulkUpdateCommand.CommandText = lcSqlstatement;
                    // The bind count comes from the transaction-type list. Each insert branch
                    // appends to all insert lists together, so every bound array has this length.
                    bulkUpdateCommand.ArrayBindCount = Convert.ToInt32(t1TcTransactionNumberArrayList.Count());
					// This removes the update's parameters, including ltBuypool and
					// ltIgnoremargin, which the insert statement does not use.
					bulkUpdateCommand.Parameters?.Clear();

					// ltTrxnType, ltSecurityreckey, ltQuantity and ltFirmnumber already held the
					// update's arrays. They are reassigned here so their lengths match the
					// insert's bind count.
					ltTrxnType.Value = t1TcTransactionNumberArrayList.ToArray();
					ltSecurityreckey.Value = t1TcTransactionNumber1ArrayList.ToArray();
					ltSeriesname.Value = tcSeriesnameArrayList.ToArray();
					ltSettlmntdate.Value = tcSettlmntdateArrayList.ToArray();
					ltExchngae.Value = tnExchngaeArrayList.ToArray();
					ltDblbkseries.Value = tcDblbkseriesArrayList.ToArray();
					ltScripname.Value = ltTnproductcode1ArrayList.ToArray();
					ltQuantity.Value = t1TnQuantityArrayList.ToArray();
					ltTradeRate.Value = tnTradeRateArrayList.ToArray();
					ltCostRate.Value = tnCostRateArrayList.ToArray();
					ltIndVegFlag.Value = tnIndVegFlagArrayList.ToArray();
					ltScriptype.Value = ltTnproductcodeArrayList.ToArray();
					ltShortname.Value = tnShortnameArrayList.ToArray();
					ltStrikePrice.Value = tnStrikePriceArrayList.ToArray();
					ltSettlmnttype.Value = tcSettlmnttypeArrayList.ToArray();
					ltTradestrategy.Value = tcTradestrategyArrayList.ToArray();
					ltSettlmntnumber.Value = tnSettlmntnumberArrayList.ToArray();
					ltSegment.Value = tcSegmentArrayList.ToArray();
					ltBooktype.Value = tcBooktypeArrayList.ToArray();
					// Rebuilt for the insert count, which usually differs from the update count.
					ltFirmnumber.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, t1TcTransactionNumberArrayList.Count).ToArray();
					bulkUpdateCommand.Parameters.Add(ltTrxnType);
					bulkUpdateCommand.Parameters.Add(ltSecurityreckey);
					bulkUpdateCommand.Parameters.Add(ltSeriesname);
					bulkUpdateCommand.Parameters.Add(ltSettlmntdate);
					bulkUpdateCommand.Parameters.Add(ltExchngae);
					bulkUpdateCommand.Parameters.Add(ltDblbkseries);
					bulkUpdateCommand.Parameters.Add(ltScripname);
					bulkUpdateCommand.Parameters.Add(ltQuantity);
					bulkUpdateCommand.Parameters.Add(ltTradeRate);
					bulkUpdateCommand.Parameters.Add(ltCostRate);
					bulkUpdateCommand.Parameters.Add(ltIndVegFlag);
					bulkUpdateCommand.Parameters.Add(ltScriptype);
					bulkUpdateCommand.Parameters.Add(ltShortname);
					bulkUpdateCommand.Parameters.Add(ltStrikePrice);
					bulkUpdateCommand.Parameters.Add(ltSettlmnttype);
					bulkUpdateCommand.Parameters.Add(ltTradestrategy);
					bulkUpdateCommand.Parameters.Add(ltSettlmntnumber);
					bulkUpdateCommand.Parameters.Add(ltSegment);
					bulkUpdateCommand.Parameters.Add(ltBooktype);
					bulkUpdateCommand.Parameters.Add(ltFirmnumber);
					// An exception from either statement jumps to the catch before Commit, so
					// neither set of changes is committed.
					bulkUpdateCommand.ExecuteNonQuery();

				}

				// Commit comes only after both statements succeed, and before the connection is
				// closed.
				oTrn.Commit();

				// The method closes and disposes the caller's connection even on success, so each
				// call needs a freshly opened connection.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}

				// Releases the transaction, the command and every shared parameter, then clears
				// the parallel lists. The returned table is left untouched.
				oTrn?.Dispose();
				oTrn = null;
				bulkUpdateCommand?.Parameters.Clear();
				bulkUpdateCommand?.Dispose();
				bulkUpdateCommand = null;
				ltTrxnType?.Dispose();
				ltSecurityreckey?.Dispose();
				ltBuypool?.Dispose();
				ltSeriesname?.Dispose();
				ltSettlmntdate?.Dispose();
				ltExchngae?.Dispose();
				ltDblbkseries?.Dispose();
				ltScripname?.Dispose();
				ltQuantity?.Dispose();
				ltTradeRate?.Dispose();
				ltCostRate?.Dispose();
				ltIndVegFlag?.Dispose();
				ltScriptype?.Dispose();
				ltShortname?.Dispose();
				ltStrikePrice?.Dispose();
				ltSettlmnttype?.Dispose();
				ltTradestrategy?.Dispose();
				ltSettlmntnumber?.Dispose();
				ltSegment?.Dispose();
				ltBooktype?.Dispose();
				ltIgnoremargin?.Dispose();
				ltFirmnumber?.Dispose();
				ltTrxnType = null;
				ltSecurityreckey = null;
				ltBuypool = null;
				ltSeriesname = null;
				ltSettlmntdate = null;
				ltExchngae = null;
				ltDblbkseries = null;
				ltScripname = null;
				ltQuantity = null;
				ltTradeRate = null;
				ltCostRate = null;
				ltIndVegFlag = null;
				ltScriptype = null;
				ltShortname = null;
				ltStrikePrice = null;
				ltSettlmnttype = null;
				ltTradestrategy = null;
				ltSettlmntnumber = null;
				ltSegment = null;
				ltBooktype = null;
				ltIgnoremargin = null;
				ltFirmnumber = null;
                tcTransactionNumberArrayList?.Clear();
				tcTransactionNumber1ArrayList?.Clear();
				tnQuantityArrayList?.Clear();
				tcScriptypeArrayList?.Clear();
				t1TcTransactionNumberArrayList?.Clear();
				t1TcTransactionNumber1ArrayList?.Clear();
				t1TnQuantityArrayList?.Clear();
				ltTnproductcodeArrayList?.Clear();
				ltTnproductcode1ArrayList?.Clear();
				tnProductcodeArrayList?.Clear();
				tcDblbkseriesArrayList?.Clear();
				tcSeriesnameArrayList?.Clear();
				tcSettlmntdateArrayList?.Clear();
				tnExchngaeArrayList?.Clear();
				tcSettlmnttypeArrayList?.Clear();
				tcTradestrategyArrayList?.Clear();
				tnSettlmntnumberArrayList?.Clear();
				tnTradeRateArrayList?.Clear();
				tnCostRateArrayList?.Clear();
				tnIndVegFlagArrayList?.Clear();
				tnStrikePriceArrayList?.Clear();
				tnShortnameArrayList?.Clear();
				tcSegmentArrayList?.Clear();
				tcBooktypeArrayList?.Clear();
				tcClientCodee?.Clear();
				tcTransactionNumberArrayList = null;
				tcTransactionNumber1ArrayList = null;
				tnQuantityArrayList = null;
				tcScriptypeArrayList = null;
				t1TcTransactionNumberArrayList = null;
				t1TcTransactionNumber1ArrayList = null;
				t1TnQuantityArrayList = null;
				ltTnproductcodeArrayList = null;
				ltTnproductcode1ArrayList = null;
				tnProductcodeArrayList = null;
				tcDblbkseriesArrayList = null;
				tcSeriesnameArrayList = null;
				tcSettlmntdateArrayList = null;
				tnExchngaeArrayList = null;
				tcSettlmnttypeArrayList = null;
				tcTradestrategyArrayList = null;
				tnSettlmntnumberArrayList = null;
				tnTradeRateArrayList = null;
				tnCostRateArrayList = null;
				tnIndVegFlagArrayList = null;
				tnStrikePriceArrayList = null;
				tnShortnameArrayList = null;
				tcSegmentArrayList = null;
				tcBooktypeArrayList = null;
				tcClientCodee = null;
				// The table returned is the full SELECT result, including rows that produced no
				// update or insert entry.
				return getBuytransactionSet;
			}
			catch (Exception ex)
			{
				// errorline stays 0 when the stack trace gives no file and line information.
				int errorline;
				errorline = 0;
				// The check requires a frame formatted as " in <path>:line <digits>". A trace
				// without debug symbols has no such frame and skips the parsing.
				if (Regex.IsMatch(ex.StackTrace, @" in .+:line \d"))
				{
					if (Conversion.Val(Regex.Match(ex.StackTrace, @" in .+:line \d").Index) > 0)
					{
						Int32.TryParse(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6), "^\\d+").Value, out errorline);
					}
				}
				// The message combines the exception text, the method name and the parsed line
				// number. The caller reads it from gcErrormessage after a null return.
				loLdcommon.gcErrormessage = "Error during Transfer Transaction." + ex.Message + Environment.NewLine + "Method Name: " + MethodInfo.GetCurrentMethod().Name + "Line No: " + errorline;
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}

				// The log entry records the stack trace, message, firm, user id joined with the
				// login IP, and the last SQL text assigned before the failure.
				loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstatement);
				return null;
			}
			finally
			{
				// Runs after every return in the try and in the catch, including the early null
				// returns, so the adapter and connection are gone whichever way the call ends.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				// Setting gcConn to null means any later use of loLdcommon must assign a new
				// connection before calling again.
				loLdcommon.gcConn?.Dispose();
				loLdcommon.gcConn = null;
			}
		}

	}
}
