/*
 * Builds an Oracle report query over a date range and returns its rows as a DataTable, or returns
 * null and leaves a message in loLdcommon.gcErrormessage. The public method first checks the
 * connection, the process bitness and the date order. It then builds two optional SQL filter
 * fragments from the caller's branch and user settings and picks one of two query shapes with
 * tnAngleselection. Finally it fills a table through an OracleDataAdapter kept on loLdcommon.
 * Every text value goes into the SQL as a literal, with quotes doubled by the private SqlText
 * helper. The finally block disposes loLdcommon's connection and adapter and sets both to null, so
 * each call needs a newly opened gcConn.
 */
using System;
using Oracle.ManagedDataAccess.Client; 
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
namespace sebimtf
{
	public partial class Sebimtfdetails:BLL.BllDisposable
	{
		/// <summary>
		/// Returns the filled table when rows come back, and null otherwise: when the connection is
		/// not open, when the process is 32-bit on a 64-bit OS, when the end date is not after the
		/// start date, when no rows are found, or when an exception is thrown. tnAngleselection
		/// picks the query: 1 gives the ledger-joined detail and 2 gives the grouped print-date
		/// summary. Any other value matches neither case and leaves the SQL text empty. Whichever
		/// way the method returns, its finally block disposes gcConn and moDataadapter and sets
		/// both to null.
		/// </summary>
		public System.Data.DataTable SebimtfLedgerfundedposition(Ldcommon.ldclasslibrary loLdcommon,System.DateTime tdStartTransactiondate,System.DateTime tdEndTransactiondate,int tnAngleselection)

		{string l_strsqlqry=string.Empty;
			// This early return does not close the connection itself, but the finally block still
			// disposes it and sets gcConn to null.
			try{if(loLdcommon.gcConn.State != ConnectionState.Open){{loLdcommon.gcErrormessage=@"MCLS621 Unable to connect the database";return null;}}
			// Refuses only one combination: a 64-bit OS running a 32-bit process. On a 32-bit OS
			// the check passes without testing the process.
			if(System.Environment.Is64BitOperatingSystem)
			{if(System.Environment.Is64BitProcess != true)
			{loLdcommon.gcErrormessage=@"Unable to process the report because the application is 32 Bit. Please setup 64 Bit";if(loLdcommon.gcConn.State == ConnectionState.Open)
			{loLdcommon.gcConn.Close();}
			return null;}
			}
			// The comparison includes the time of day, so equal values are rejected and the start
			// must be strictly earlier. For example, a start and end that are both midnight of the
			// same day fail here.
			if(tdEndTransactiondate <= tdStartTransactiondate)
			{loLdcommon.gcErrormessage=@"Search from date: "+tdStartTransactiondate.ToString()+@" should be less than search to date "+tdEndTransactiondate.ToString();if(loLdcommon.gcConn.State == ConnectionState.Open)
			{loLdcommon.gcConn.Close();}
			return null;}
			// Holds the branch filter fragment. It stays empty, and so adds nothing to the query,
			// unless gcBranchid starts with "A" and is longer than just "A".
			string l_stronukcode=string.Empty;
			// Holds the user filter fragment. It is filled only on the explicit branch-list path
			// below, and it is appended after l_stronukcode in both queries.
			string l_struserloginid=string.Empty;
			// Substring(0,1) needs at least one character, so an empty gcBranchid throws and the
			// method ends in the catch. With gnSubho 1, the code writes an explicit IN list when
			// gaSubbranchho has at most 75 entries or gnIndividuallogin is 1, and uses a subquery
			// otherwise. With gnSubho not 1, the filter is LOGIN_BRANCH_CODE equal to
			// gcBranchcode.
			if(loLdcommon.gcBranchid.Substring(0,1)==@"A")
			{if(loLdcommon.gcBranchid != @"A")
			{if(loLdcommon.gnSubho== 1)
			{if(loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
			{l_stronukcode=@" AND BRANCH_CODE IN(";
				// Entries are read in order, and the first blank entry or the last entry closes the
				// list. For {"B1","B2"," "} this gives IN('B1','B2'), and anything after the
				// blank is ignored.
				for(int l_nloopcounter=0;l_nloopcounter <= loLdcommon.gaSubbranchho.Length - 1;l_nloopcounter++){l_stronukcode=l_stronukcode+"'"+SqlText(loLdcommon.gaSubbranchho[l_nloopcounter])+"'";
					// Only the entry after the current one is tested for blank, so the entry at
					// index 0 is always written even if it is blank. For example, {" ","B2"} gives
					// IN(' ','B2').
					if(l_nloopcounter + 1 <= loLdcommon.gaSubbranchho.Length - 1)
					{if(loLdcommon.gaSubbranchho[l_nloopcounter + 1].Trim() != string.Empty)
					{l_stronukcode=l_stronukcode+",";}
					else
					{l_stronukcode=l_stronukcode+@")";break;}
					}
				}
				// The loop adds ")" only when it meets a blank next entry, so a list with no blank
				// ends here instead. For example, {"B1","B2"} gives " AND BRANCH_CODE
				// IN('B1','B2')". An empty array skips the loop, and this line then gives IN().
				if(!l_stronukcode.EndsWith(")")) l_stronukcode=l_stronukcode+@")";
				// Any one of the seven flags turns the user filter on, but the column is chosen by
				// the else-if order below: family, subfamily, dealer, current dealer, team leader,
				// introducer. If only gnRelationshipfilter is 1, none of those branches match and
				// the filter uses POA_USER_ID.
				if(loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
				{int l_nloopcounter=0;
					// The codes come from gaSubbranchcode, not from gaSubbranchho, and all of them
					// are compared against the same single column.
					l_struserloginid=l_struserloginid+@" AND (";
					// For example, with gnDealerfilter 1 and {"D1","D2"}, the fragment becomes "
					// AND ( DEALER_CODE = 'D1' OR DEALER_CODE = 'D2')".
					for(l_nloopcounter=0;l_nloopcounter <= loLdcommon.gaSubbranchcode.Length - 1;l_nloopcounter++)
					{if(loLdcommon.gnFamilyfilter== 1)
					{l_struserloginid=l_struserloginid+@" USER_FAMILY_CODE = '"+SqlText(loLdcommon.gaSubbranchcode[l_nloopcounter])+"'";}
					else if(loLdcommon.gnSubFamilyfilter== 1)
					{l_struserloginid=l_struserloginid+@" SUBFAMILY_CODE = '"+SqlText(loLdcommon.gaSubbranchcode[l_nloopcounter])+"'";}
					else if(loLdcommon.gnDealerfilter== 1)
					{l_struserloginid=l_struserloginid+@" DEALER_CODE = '"+SqlText(loLdcommon.gaSubbranchcode[l_nloopcounter])+"'";}
					else if(loLdcommon.gnCurDealerfilter== 1)
					{l_struserloginid=l_struserloginid+@" CUR_DEALER_CODE = '"+SqlText(loLdcommon.gaSubbranchcode[l_nloopcounter])+"'";}
					else if(loLdcommon.gnTeamleaderfilter== 1)
					{l_struserloginid=l_struserloginid+@" TEAMLEADER_CODE = '"+SqlText(loLdcommon.gaSubbranchcode[l_nloopcounter])+"'";}
					else if(loLdcommon.gnIntroducerfilter== 1)
					{l_struserloginid=l_struserloginid+@" INTRODUCER_CODE = '"+SqlText(loLdcommon.gaSubbranchcode[l_nloopcounter])+"'";}
					else
					{l_struserloginid=l_struserloginid+@" POA_USER_ID = '"+SqlText(loLdcommon.gaSubbranchcode[l_nloopcounter])+"'";}
					// The codes are ORed. As with the branch list, a blank next entry closes the
					// bracket and stops the loop, so later codes are dropped.
					if(l_nloopcounter + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
					{if(loLdcommon.gaSubbranchcode[l_nloopcounter + 1].Trim() != string.Empty)
					{l_struserloginid=l_struserloginid+" OR";}
					else
					{l_struserloginid=l_struserloginid+@")";break;}
					}
				}
				// The same closing rule as the branch list applies. An empty gaSubbranchcode gives
				// " AND ()".
				if(!l_struserloginid.EndsWith(")")) l_struserloginid=l_struserloginid+@")";
				}
			}
			else
			{l_stronukcode=@" AND BRANCH_CODE IN (";
				// This path is taken when gnSubho is 1 but the array has more than 75 entries and
				// gnIndividuallogin is not 1. The branches are selected from DOFIRMBRANCHDETAILS
				// by firm and login id, and no user filter is built. Only the column is
				// upper-cased, so a gcUserid that contains lower-case letters matches no row.
				l_stronukcode=l_stronukcode+@"SELECT DOFIRMBRANCHDETAILS.BRANCH_CODE FROM DOFIRMBRANCHDETAILS WHERE FIRM_NUMBER = '"+SqlText(loLdcommon.gcFirmnumber)+@"' AND UPPER(USER_LOGIN_ID) = '"+SqlText(loLdcommon.gcUserid)+"'";
				// The space before BRANCH_CODE in " AND BRANCH_CODE IN (" is what lets each
				// query's Replace qualify the column later. DOFIRMBRANCHDETAILS.BRANCH_CODE
				// follows a dot, so it is not matched.
				l_stronukcode=l_stronukcode+@") ";}
			}
			else
			{l_stronukcode=@" AND LOGIN_BRANCH_CODE ='"+SqlText(loLdcommon.gcBranchcode)+"'";}
			}
			}
			// Created before the query is built and filled only after the switch. On the no-rows
			// path it is disposed.
			System.Data.DataTable dtFunfo=new DataTable();
			l_strsqlqry=string.Empty;

			// Both cases start with the D_TABLE CTE, which carries the requested range back as
			// text in SELFRDATE and SELTODATE.
			switch(tnAngleselection)
			{case 1:
				l_strsqlqry=l_strsqlqry+@" WITH D_TABLE AS(";
				// Dates are formatted "dd-MMM-yyyy" under the invariant culture, so the month
				// abbreviation is English whatever the process culture. Oracle must accept it for
				// the session's date language.
				l_strsqlqry=l_strsqlqry+@" SELECT  '"+tdStartTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"' AS SELFRDATE,";
				// The print date is turned into DD-MM-YYYY text here, so later uses of
				// SEBIMTFPRINTDATE1 compare and sort it as a string.
				l_strsqlqry=l_strsqlqry+@" TO_CHAR(SEBIMTFPRINTDATE,'DD-MM-YYYY')AS SEBIMTFPRINTDATE1,";
				l_strsqlqry=l_strsqlqry+@" '"+tdEndTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"' AS SELTODATE FROM FIRM_YEAR_MANDATORY_DETAILS";
				// The CTE only has a lower bound on the print date. The end date is applied in the
				// subqueries further on.
				l_strsqlqry=l_strsqlqry+@" WHERE SEBIMTFPRINTDATE >= '"+tdStartTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"' AND SEBIMTFPRINTDATE IS NOT NULL)";
				l_strsqlqry=l_strsqlqry+@" SELECT DISTINCT";
				// The outer list reads from the aliases A, LEDSECTION and DOMGLACCODES. The
				// product text is the ISIN and the scheme name joined by a hyphen.
				l_strsqlqry=l_strsqlqry+@" LEDSECTION.SHORT_NAME PARTY_NAME1, DOMGLACCODES.LEDGER_NAME, PARTY_CODE, IAMC_CODE FUNDINGISSUER, SET_ISIN_CODE ||'-'|| SCHEME_NAME SEBI_MTF_PRODUCT_DESC, SEBIMTFPRINTDATE1 AS SEBIMTFHLDDATE FROM ( SELECT";
				l_strsqlqry=l_strsqlqry+@" MCLT007.POA_STORE_CODE IAMC_CODE";
				l_strsqlqry=l_strsqlqry+@", SETTLEMENT_ISIN_CODE SET_ISIN_CODE";
				l_strsqlqry=l_strsqlqry+@", MCLT007.POA_SCHEME_OPTION_CODE SCHEME_CODE";
				// When the left join finds no scheme master row, the product falls back to the
				// ledger's own MCT_CODE.
				l_strsqlqry=l_strsqlqry+@", NVL(OAMP_PRODUCT_SCHEME_MASTER.PRODUCT_CODE,MCLT.MCT_CODE) PRODUCT_CODE";
				l_strsqlqry=l_strsqlqry+@", MCLT.EXCHANGE_CODE";
				l_strsqlqry=l_strsqlqry+@", MCLT.TRAN_BATCH_NO";
				l_strsqlqry=l_strsqlqry+@", MCLT007.BR_GRP_CODE";
				// This takes the earliest realisation date among the 007 detail rows.
				l_strsqlqry=l_strsqlqry+@", MIN(MCLT007.POA_REALISATION_DATE) SEBIMTFPRINTDATE";
				l_strsqlqry=l_strsqlqry+@", GLD.GLACC_AC_CODE1 GLACC_AC_CODE1 ";
				l_strsqlqry=l_strsqlqry+@" ,MCLT.SET_STOCK_APPR_LOSS APPREC_LOSS";
				// The two left joins keep ledger rows that have no GL code or scheme master match.
				// The inner join on exchange and batch number drops ledger rows that have no 007
				// detail row.
				l_strsqlqry=l_strsqlqry+@" FROM MFSS_MF_CONFIRMED_LEDGER MCLT";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMGLACCODES GLD ON MCLT.MF_MATURITY_GLACC_CODE = GLD.GLACC_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN OAMP_PRODUCT_SCHEME_MASTER ON MCLT.EXCHANGE_CODE = OAMP_PRODUCT_SCHEME_MASTER.SET_EXCHANGE_CODE AND MCLT.MCT_CODE = OAMP_PRODUCT_SCHEME_MASTER.GL_PRODUCT_CODE";
				l_strsqlqry=l_strsqlqry+@" INNER JOIN MFSS_MF_CONFIRMED_LEDGER_007 MCLT007 ON MCLT.EXCHANGE_CODE = MCLT007.EXCHANGE_CODE AND MCLT.TRAN_BATCH_NO = MCLT007.TRAN_BATCH_NO";
				// Access control adds a join on firm and branch, with LOGIN_BRANCH_CODE compared
				// with gcUserid. The same four-line join is repeated in every subquery that is
				// built under this flag.
				if(loLdcommon.gnAccessControl == 1)
				{l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOFIRMBRANCHDETAILS";
					l_strsqlqry=l_strsqlqry+@" ON DOFIRMBRANCHDETAILS.FIRM_NUMBER = MCLT.FIRM_NUMBER";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.BRANCH_CODE = MCLT.BRANCH_CODE";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.LOGIN_BRANCH_CODE = '"+SqlText(loLdcommon.gcUserid)+"'";
				}
				l_strsqlqry=l_strsqlqry+@" WHERE MCLT.FIRM_NUMBER = '"+SqlText(loLdcommon.gcFirmnumber)+"'";
				// The financial year is an int, so it is written without quotes.
				l_strsqlqry=l_strsqlqry+@" AND MCLT.FINANCIAL_YEAR = "+loLdcommon.gnFinancialyear.ToString()+@" ";
				// Only 'S' mode rows with a realisation date up to the end date are kept. The
				// branch fragment is appended here as built, with its column left unqualified.
				l_strsqlqry=l_strsqlqry+@" AND MCLT007.POA_MODE_CODE = 'S' AND TO_DATE(MCLT007.POA_REALISATION_DATE)<= TO_DATE('"+tdEndTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"')"+l_stronukcode;
				l_strsqlqry=l_strsqlqry+@" )";
				l_strsqlqry=l_strsqlqry+@" A";
				// B has the same shape as A plus the status and ledger-type columns. It is joined
				// to A on TRAN_BATCH_NO alone, and because the join is an outer join, A rows with
				// no B match are kept.
				l_strsqlqry=l_strsqlqry+@" LEFT OUTER JOIN (";
				l_strsqlqry=l_strsqlqry+@" SELECT";
				l_strsqlqry=l_strsqlqry+@" DISTINCT";
				l_strsqlqry=l_strsqlqry+@" MCLT007.POA_STORE_CODE IAMC_CODE";
				l_strsqlqry=l_strsqlqry+@", SETTLEMENT_ISIN_CODE SET_ISIN_CODE";
				l_strsqlqry=l_strsqlqry+@", MCLT007.POA_SCHEME_OPTION_CODE SCHEME_CODE";
				l_strsqlqry=l_strsqlqry+@", NVL(OAMP_PRODUCT_SCHEME_MASTER.PRODUCT_CODE,MCLT.MCT_CODE) PRODUCT_CODE";
				l_strsqlqry=l_strsqlqry+@", MCLT.EXCHANGE_CODE";
				l_strsqlqry=l_strsqlqry+@", MCLT.TRAN_BATCH_NO";
				l_strsqlqry=l_strsqlqry+@", MCLT007.BR_GRP_CODE";
				l_strsqlqry=l_strsqlqry+@", MIN(MCLT007.POA_REALISATION_DATE) SEBIMTFPRINTDATE";
				l_strsqlqry=l_strsqlqry+@", GLD.GLACC_AC_CODE1 GLACC_AC_CODE1 ";
				l_strsqlqry=l_strsqlqry+@" ,MCLT.SET_STOCK_APPR_LOSS APPREC_LOSS";
				l_strsqlqry=l_strsqlqry+@", MCLT.DUE_REALISED_STATUS";
				l_strsqlqry=l_strsqlqry+@", MCLT.MF_RECO_STATUS";
				l_strsqlqry=l_strsqlqry+@", MCLT007.POA_LEDGER_TYPE";
				l_strsqlqry=l_strsqlqry+@" FROM MFSS_MF_CONFIRMED_LEDGER MCLT";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMGLACCODES GLD ON MCLT.MF_MATURITY_GLACC_CODE = GLD.GLACC_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN OAMP_PRODUCT_SCHEME_MASTER ON MCLT.EXCHANGE_CODE = OAMP_PRODUCT_SCHEME_MASTER.SET_EXCHANGE_CODE AND MCLT.MCT_CODE = OAMP_PRODUCT_SCHEME_MASTER.GL_PRODUCT_CODE";
				l_strsqlqry=l_strsqlqry+@" INNER JOIN MFSS_MF_CONFIRMED_LEDGER_007 MCLT007 ON MCLT.EXCHANGE_CODE = MCLT007.EXCHANGE_CODE AND MCLT.TRAN_BATCH_NO = MCLT007.TRAN_BATCH_NO";
				if(loLdcommon.gnAccessControl == 1)
				{l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOFIRMBRANCHDETAILS";
					l_strsqlqry=l_strsqlqry+@" ON DOFIRMBRANCHDETAILS.FIRM_NUMBER = MCLT.FIRM_NUMBER";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.BRANCH_CODE = MCLT.BRANCH_CODE";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.LOGIN_BRANCH_CODE = '"+SqlText(loLdcommon.gcUserid)+"'";
				}
				l_strsqlqry=l_strsqlqry+@" WHERE MCLT.FIRM_NUMBER = '"+SqlText(loLdcommon.gcFirmnumber)+"'";
				l_strsqlqry=l_strsqlqry+@" AND MCLT.FINANCIAL_YEAR = "+loLdcommon.gnFinancialyear.ToString()+@" ";
				l_strsqlqry=l_strsqlqry+@" AND MCLT007.POA_MODE_CODE = 'S' AND TO_DATE(MCLT007.POA_REALISATION_DATE)<= TO_DATE('"+tdEndTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"')"+l_stronukcode;
				l_strsqlqry=l_strsqlqry+@" )";
				l_strsqlqry=l_strsqlqry+@" B ON A.TRAN_BATCH_NO = B.TRAN_BATCH_NO";
				// C holds the distinct PRINTATTORNEY keys. It matches A through BR_GRP_CODE
				// against THIRD_PARTY_CODE and through the scheme code.
				l_strsqlqry=l_strsqlqry+@" LEFT OUTER JOIN (";
				l_strsqlqry=l_strsqlqry+@" SELECT DISTINCT";
				l_strsqlqry=l_strsqlqry+@" PRINTATTORNEY.THIRD_PARTY_CODE";
				l_strsqlqry=l_strsqlqry+@", PRINTATTORNEY.SCHEME_CODE";
				l_strsqlqry=l_strsqlqry+@", PRINTATTORNEY.IAMC_CODE";
				l_strsqlqry=l_strsqlqry+@", PRINTATTORNEY.ISIN_CODE";
				l_strsqlqry=l_strsqlqry+@" FROM PRINTATTORNEY";
				l_strsqlqry=l_strsqlqry+@" )";
				l_strsqlqry=l_strsqlqry+@" C ON C.THIRD_PARTY_CODE = A.BR_GRP_CODE";
				l_strsqlqry=l_strsqlqry+@" AND C.SCHEME_CODE = A.SCHEME_CODE";
				// This inner join keeps only groups that have a print date inside the requested
				// window, with the latest date per beneficiary and product shown as DD-MM-YYYY
				// text.
				l_strsqlqry=l_strsqlqry+@" INNER JOIN (";
				l_strsqlqry=l_strsqlqry+@" SELECT";
				l_strsqlqry=l_strsqlqry+@" DISTINCT PRINTATTORNEY.THIRD_PARTY_CODE BENID";
				l_strsqlqry=l_strsqlqry+@" , PRINTATTORNEY.SCHEME_CODE PRODUCT";
				l_strsqlqry=l_strsqlqry+@" ,  TO_CHAR(MAX(SEBIMTFPRINTDATE),'DD-MM-YYYY')  SEBIMTFHLDDATE";
				l_strsqlqry=l_strsqlqry+@" , PRINTATTORNEY.ACCOUNT_GLACC_CODE2";
				l_strsqlqry=l_strsqlqry+@" FROM FIRMYEARMANDATORY";
				// A PRINTATTORNEY row belongs to a firm-year when its id lies in that year's print
				// start..end range. BETWEEN includes both ends.
				l_strsqlqry=l_strsqlqry+@" JOIN PRINTATTORNEY ON PRINTATTORNEY.PRINT_ATTORNEY_ID BETWEEN FIRMYEARMANDATORY.ATTORNEY_PRINT_START AND FIRMYEARMANDATORY.ATTORNEY_PRINT_END";
				if(loLdcommon.gnAccessControl == 1)
				{l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOFIRMBRANCHDETAILS";
					l_strsqlqry=l_strsqlqry+@" ON DOFIRMBRANCHDETAILS.FIRM_NUMBER = FIRMYEARMANDATORY.FIRM_NUMBER";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.BRANCH_CODE = PRINTATTORNEY.BRANCH_CODE";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.LOGIN_BRANCH_CODE = '"+SqlText(loLdcommon.gcUserid)+"'";
				}
				l_strsqlqry=l_strsqlqry+@" WHERE FIRMYEARMANDATORY.FIRM_NUMBER = '"+SqlText(loLdcommon.gcFirmnumber)+"'";
				l_strsqlqry=l_strsqlqry+@" AND SEBIMTFPRINTDATE IS NOT NULL";
				// Both sides pass through TO_DATE, and the window is inclusive at both ends. For
				// example, a start of 01-Apr-2023 and an end of 31-Mar-2024 keep both of those
				// days.
				l_strsqlqry=l_strsqlqry+@" AND TO_DATE(SEBIMTFPRINTDATE) >= TO_DATE('"+tdStartTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"')";
				l_strsqlqry=l_strsqlqry+@" AND TO_DATE(SEBIMTFPRINTDATE) <= TO_DATE('"+tdEndTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"')";
				// Print rows whose third party code has no entry in DOMBROKERGRPMSTRINFORMATION
				// are dropped by this inner join.
				l_strsqlqry=l_strsqlqry+@" INNER JOIN (";
				l_strsqlqry=l_strsqlqry+@" SELECT BR_GRP_CODE, BR_GRP_NAME FROM DOMBROKERGRPMSTRINFORMATION";
				l_strsqlqry=l_strsqlqry+@" ) BRGRP ON BRGRP.BR_GRP_CODE = PRINTATTORNEY.THIRD_PARTY_CODE";
				// LEDSECTION gathers party details from FIXEDASSETCOORG. A row with no
				// PARENT_INT_CODE cannot match COORGPARENT_INT, so the CASE reduces to
				// NVL(PARENT_INT_CODE, INT_CODE). For example, a row with INT_CODE 'X' and parent
				// 'P' gives INTRODUCER_CODE 'P', and with no parent it gives 'X'.
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN (";
				l_strsqlqry=l_strsqlqry+@" SELECT";
				l_strsqlqry=l_strsqlqry+@" CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_CODE ELSE NVL(FA.PARENT_INT_CODE,COORGPARENT_INT.INT_CODE) END INTRODUCER_CODE";
				// COORGCLIENT_INT is joined on FA's own INT_CODE, so when it matches, its INT_CODE
				// equals FA.INT_CODE. PARTY_CODE1 is therefore FA.PARTY_CODE, falling back to
				// FA.INT_CODE when a parent is set.
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.PARTY_CODE ELSE NVL(FA.PARTY_CODE,COORGCLIENT_INT.INT_CODE) END PARTY_CODE1";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_SUB_TYPE_CODE ELSE NVL(FA.INT_SUB_TYPE_CODE,COORGCLIENT_INT.INT_SUB_TYPE_CODE) END PARTY_SUBTYPE_CODE";
				l_strsqlqry=l_strsqlqry+@" , FA.MOBILE_NO1";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_FIRST_NAME ELSE NVL(FA.INT_FIRST_NAME,COORGCLIENT_INT.INT_FIRST_NAME) END PARTY_NAME1";
				l_strsqlqry=l_strsqlqry+@" , FA.INT_FOURTH_NAME GLCODE_PARTY_SUBTYPE_CODE";
				l_strsqlqry=l_strsqlqry+@" , INT_FIFTH_NAME FAMILY_CODE";
				l_strsqlqry=l_strsqlqry+@" , INT_SIXTH_NAME SUBFAMILY_NAME";
				l_strsqlqry=l_strsqlqry+@" , INT_SEVENTH_NAME SUBFAMILY_CODE";
				l_strsqlqry=l_strsqlqry+@" , INT_MOBILE_NO4 DEALER_CODE";
				l_strsqlqry=l_strsqlqry+@" , INT_MOBILE_NO3 TEAMLEADER_CODE";
				l_strsqlqry=l_strsqlqry+@" , EMAIL_ADDRESS1";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.FAX_NO ELSE NVL(FA.FAX_NO,COORGCLIENT_INT.FAX_NO) END OFFICE_TELE";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_CODE ELSE NVL(FA.INT_CODE,COORGCLIENT_INT.INT_CODE) END INT_CODE";
				// Unlike the other CASE columns, this one tests FA.INT_CODE rather than the parent
				// row.
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND FA.INT_CODE IS NULL)THEN FA.INT_NAME_DISP_FLAG ELSE NVL(FA.INT_NAME_DISP_FLAG,COORGCLIENT_INT.INT_NAME_DISP_FLAG) END INT_NAME_DISP_FLAG";
				l_strsqlqry=l_strsqlqry+@" FROM FIXEDASSETCOORG FA ";
				// Self-joins on FIXEDASSETCOORG: the parent row comes from PARENT_INT_CODE and the
				// client row from FA's own code. COORG1 to COORG4 then climb INT_PARENT_GROUP up
				// to four levels, starting from the relationship manager.
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORGPARENT_INT ON FA.PARENT_INT_CODE = COORGPARENT_INT.INT_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORGCLIENT_INT ON FA.INT_CODE = COORGCLIENT_INT.INT_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORG1 ON FA.RELATIONSHIPMANAGER_CODE = COORG1.INT_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORG2 ON COORG2.INT_CODE = COORG1.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORG3 ON COORG3.INT_CODE = COORG2.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORG4 ON COORG4.INT_CODE = COORG3.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOPARTYSUBTYPECODE ON FA.INT_SUB_TYPE_CODE = DOPARTYSUBTYPECODE.PARTY_SUBTYPE_CODE ";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMISINMSTR ON DOMISINMSTR.SECURITY_ISIN_CODE = FA.ISIN_CODE ";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMSCHEMECODE ON FA.SCHEME_CODE = DOMSCHEMECODE.SCHEME_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMPRODUCT ON DOMSCHEMECODE.PRODUCT_CODE = DOMPRODUCT.PRODUCT_CODE";
				if(loLdcommon.gnAccessControl == 1)
				{l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOFIRMBRANCHDETAILS";
					l_strsqlqry=l_strsqlqry+@" ON DOFIRMBRANCHDETAILS.FIRM_NUMBER = FA.FIRM_NUMBER";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.BRANCH_CODE = FA.BRANCH_CODE";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.LOGIN_BRANCH_CODE = '"+SqlText(loLdcommon.gcUserid)+"'";
				}
				l_strsqlqry=l_strsqlqry+@" Where FA.FIRM_NUMBER = '"+SqlText(loLdcommon.gcFirmnumber)+"'";
				// Oracle requires each non-aggregated select expression to appear in GROUP BY.
				// Every CASE is therefore repeated word for word here, and a change to a select
				// expression needs the same change in this list.
				l_strsqlqry=l_strsqlqry+@" GROUP BY";
				l_strsqlqry=l_strsqlqry+@" CASE WHEN(FA.PARENT_INT_CODE IS NULL AND COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_CODE ELSE NVL(FA.PARENT_INT_CODE,COORGPARENT_INT.INT_CODE) END ";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.PARTY_CODE ELSE NVL(FA.PARTY_CODE,COORGCLIENT_INT.INT_CODE) END ";
				l_strsqlqry=l_strsqlqry+@" , FA.INT_FOURTH_NAME ";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_SUB_TYPE_CODE ELSE NVL(FA.INT_SUB_TYPE_CODE,COORGCLIENT_INT.INT_SUB_TYPE_CODE) END ";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_FIRST_NAME ELSE NVL(FA.INT_FIRST_NAME,COORGCLIENT_INT.INT_FIRST_NAME) END ";
				l_strsqlqry=l_strsqlqry+@" , INT_FIFTH_NAME, INT_SIXTH_NAME, INT_SEVENTH_NAME, INT_MOBILE_NO4, INT_MOBILE_NO3";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.FAX_NO ELSE NVL(FA.FAX_NO,COORGCLIENT_INT.FAX_NO) END ";
				l_strsqlqry=l_strsqlqry+@" , FA.MOBILE_NO1, EMAIL_ADDRESS1";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_CODE ELSE NVL(FA.INT_CODE,COORGCLIENT_INT.INT_CODE) END ";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND FA.INT_CODE IS NULL)THEN FA.INT_NAME_DISP_FLAG ELSE NVL(FA.INT_NAME_DISP_FLAG,COORGCLIENT_INT.INT_NAME_DISP_FLAG) END ";
				l_strsqlqry=l_strsqlqry+@" )";
				// Party details are matched to the ledger rows by PARTY_CODE1 against
				// A.BR_GRP_CODE.
				l_strsqlqry=l_strsqlqry+@" LEDSECTION ON LEDSECTION.PARTY_CODE1 = A.BR_GRP_CODE ";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORG1 ON LEDSECTION.RELATIONSHIPMANAGER_CODE = COORG1.INT_CODE";
				// COORG_INT looks up the introducer row by LEDSECTION.INTRODUCER_CODE. The CASE
				// expressions below compare that row with LEDSECTION's own values.
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORG_INT ON COORG_INT.INT_CODE = LEDSECTION.INTRODUCER_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMBROKERGRPMSTRINFORMATION ON DOMBROKERGRPMSTRINFORMATION.BR_GRP_CODE = LEDSECTION.PARTY_CODE1";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMGLACCODES  ON DOMGLACCODES.GLACC_CODE = A.GLACC_AC_CODE1";
				l_strsqlqry=l_strsqlqry+@" CASE WHEN";
				l_strsqlqry=l_strsqlqry+@" COORG_INT.INT_CODE IS NULL THEN";
				l_strsqlqry=l_strsqlqry+@" NVL(LEDSECTION.DEALER_CODE,COORG1.INT_CODE)";
				l_strsqlqry=l_strsqlqry+@" ELSE";
				l_strsqlqry=l_strsqlqry+@" CASE WHEN LEDSECTION.INTRODUCER_CODE <> COORG_INT.INT_CODE THEN COORG_INT.INT_CODE ELSE LEDSECTION.DEALER_CODE END";
				l_strsqlqry=l_strsqlqry+@" END";
				// If COORG_INT has no name, INT_NAME takes the dealer name, then COORG1's name.
				// Otherwise it takes COORG_INT's name when that differs from
				// LEDSECTION.INTRODUCER_NAME, and the dealer name when the two are equal.
				l_strsqlqry=l_strsqlqry+@" CASE WHEN";
				l_strsqlqry=l_strsqlqry+@" COORG_INT.INT_NAME IS NULL THEN";
				l_strsqlqry=l_strsqlqry+@" NVL(LEDSECTION.DEALER_NAME,COORG1.INT_NAME)";
				l_strsqlqry=l_strsqlqry+@" ELSE CASE WHEN LEDSECTION.INTRODUCER_NAME <> COORG_INT.INT_NAME THEN COORG_INT.INT_NAME ELSE LEDSECTION.DEALER_NAME END";
				l_strsqlqry=l_strsqlqry+@" END INT_NAME";
				l_strsqlqry=l_strsqlqry+@" ,";
				l_strsqlqry=l_strsqlqry+@" END";
				l_strsqlqry=l_strsqlqry+@" CASE WHEN";
				l_strsqlqry=l_strsqlqry+@" COORG_INT.INT_NAME IS NULL THEN";
				l_strsqlqry=l_strsqlqry+@" NVL(LEDSECTION.DEALER_NAME,COORG1.INT_NAME)";
				l_strsqlqry=l_strsqlqry+@" NVL(LEDSECTION.DEALER_CODE,COORG1.INT_CODE)";
				l_strsqlqry=l_strsqlqry+@" END INT_NAME";
				// COORG1.INT_CODE lands in exactly one of these three columns, chosen by
				// INT_PARENT_GROUP being '03', '02' or '01'. Any other value leaves all three
				// NULL.
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN COORG1.INT_PARENT_GROUP = '03' THEN COORG1.INT_CODE END FAMILY_CODE";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN COORG1.INT_PARENT_GROUP = '02' THEN COORG1.INT_CODE END SUBFAMILY_CODE";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN COORG1.INT_PARENT_GROUP = '01' THEN COORG1.INT_CODE END DEALER_CODE";
				l_strsqlqry=l_strsqlqry+@" , LEDSECTION.FAMILY_NAME";
				l_strsqlqry=l_strsqlqry+@" , LEDSECTION.DEALER_NAME";
				l_strsqlqry=l_strsqlqry+@" , LEDSECTION.EMAIL_ADDRESS1";
				l_strsqlqry=l_strsqlqry+@" , LEDSECTION.EMAIL_ADDRESS2";
				l_strsqlqry=l_strsqlqry+@" , LEDSECTION.OFFICE_TELE";
				l_strsqlqry=l_strsqlqry+@" , LEDSECTION.RES_TELE";
				l_strsqlqry=l_strsqlqry+@" , LEDSECTION.MOBILE_NO1";
				l_strsqlqry=l_strsqlqry+@" , LEDSECTION.MOBILE_NO2";
				l_strsqlqry=l_strsqlqry+@" , LEDSECTION.INTRODUCER_NAME";
				l_strsqlqry=l_strsqlqry+@" , DOMGLACCODES.LEDGER_NAME";
				l_strsqlqry=l_strsqlqry+@" , D_TABLE.SELFRDATE, D_TABLE.SELTODATE FROM D_TABLE";
				// Groups by the A keys, every LEDSECTION and COORG column shown, and the D_TABLE
				// range columns, so that the later aggregates work per ledger row.
				l_strsqlqry=l_strsqlqry+@" GROUP BY";
				l_strsqlqry=l_strsqlqry+@" A.IAMC_CODE, A.SET_ISIN_CODE, A.SCHEME_CODE";
				l_strsqlqry=l_strsqlqry+@" , A.PRODUCT_CODE, A.EXCHANGE_CODE, A.TRAN_BATCH_NO";
				l_strsqlqry=l_strsqlqry+@" , SHORT_NAME";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.FAMILY_NAME";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.DEALER_NAME";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.EMAIL_ADDRESS1";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.EMAIL_ADDRESS2";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.OFFICE_TELE";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.RES_TELE";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.MOBILE_NO1";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.MOBILE_NO2";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.INTRODUCER_NAME";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.FIRST_HOLDER_PAN";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.CATEGORY_NAME";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.PARTY_SUBTYPE_CODE";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.BR_GRP_NAME";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.RELATIONSHIPMANAGER_CODE";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.RELATIONSHIPMANAGER_NAME";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.SUBFAMILY_NAME";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.SUBFAMILY_CODE";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.DEALER_CODE";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.TEAMLEADER_CODE";
				l_strsqlqry=l_strsqlqry+@",LEDSECTION.INTRODUCER_CODE";
				l_strsqlqry=l_strsqlqry+@",DOMGLACCODES.LEDGER_NAME";
				l_strsqlqry=l_strsqlqry+@",COORG_INT.INT_CODE";
				l_strsqlqry=l_strsqlqry+@",COORG_INT.INT_NAME";
				l_strsqlqry=l_strsqlqry+@",COORG1.INT_CODE";
				l_strsqlqry=l_strsqlqry+@",COORG1.INT_NAME";
				l_strsqlqry=l_strsqlqry+@",COORG1.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@",D_TABLE.SELFRDATE";
				l_strsqlqry=l_strsqlqry+@",D_TABLE.SELTODATE";
				// The firm and non-null print-date checks are made on aggregates in HAVING, after
				// grouping.
				l_strsqlqry=l_strsqlqry+@" HAVING MAX(A.FIRM_NUMBER) = '"+SqlText(loLdcommon.gcFirmnumber)+"'";
				l_strsqlqry=l_strsqlqry+@" AND MAX(A.SEBIMTFPRINTDATE) IS NOT NULL";
				// Under access control a group is kept only when its login branch is among the
				// DOFIRMBRANCHDETAILS rows that have HO_OR_BRANCH set and its branch code differs
				// from gcUserid.
				if(loLdcommon.gnAccessControl == 1)
				{l_strsqlqry=l_strsqlqry+@" AND MAX(DOFIRMBRANCHDETAILS.LOGIN_BRANCH_CODE) IN(";
					l_strsqlqry=l_strsqlqry+@"SELECT LOGIN_BRANCH_CODE FROM DOFIRMBRANCHDETAILS";
					l_strsqlqry=l_strsqlqry+@" WHERE HO_OR_BRANCH IS NOT NULL)";
					l_strsqlqry=l_strsqlqry+@" AND MAX(DOFIRMBRANCHDETAILS.BRANCH_CODE) <> '"+SqlText(loLdcommon.gcUserid)+"'";
				}
				// The Replace matches only " BRANCH_CODE" with a leading space, so " AND
				// BRANCH_CODE IN(" becomes " AND A.BRANCH_CODE IN(". " AND LOGIN_BRANCH_CODE ="
				// has no space before BRANCH_CODE, so it is left unchanged, and so is the
				// subquery's own DOFIRMBRANCHDETAILS.BRANCH_CODE. The user-login filter is appended
				// after the branch filter.
				l_strsqlqry=l_strsqlqry+@" AND 1=1"+l_stronukcode.Replace(@" BRANCH_CODE",@" A.BRANCH_CODE")+@" "+l_struserloginid;
				// Rows are ordered by party short name, then ledger name, party code and print
				// date.
				l_strsqlqry=l_strsqlqry+@" ORDER BY LEDSECTION.SHORT_NAME";
				l_strsqlqry=l_strsqlqry+@" , DOMGLACCODES.LEDGER_NAME";
				l_strsqlqry=l_strsqlqry+@" , PARTY_CODE";
				l_strsqlqry=l_strsqlqry+@" , SEBIMTFPRINTDATE";
				break;case 2:
				l_strsqlqry=l_strsqlqry+@" WITH D_TABLE AS(";
				l_strsqlqry=l_strsqlqry+@" SELECT  '"+tdStartTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"' AS SELFRDATE,";
				l_strsqlqry=l_strsqlqry+@" TO_CHAR(SEBIMTFPRINTDATE,'DD-MM-YYYY')AS SEBIMTFPRINTDATE1,";
				l_strsqlqry=l_strsqlqry+@" '"+tdEndTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"' AS SELTODATE FROM FIRM_YEAR_MANDATORY_DETAILS";
				l_strsqlqry=l_strsqlqry+@" WHERE SEBIMTFPRINTDATE >= '"+tdStartTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"' AND SEBIMTFPRINTDATE IS NOT NULL)";
				l_strsqlqry=l_strsqlqry+@" SELECT";
				l_strsqlqry=l_strsqlqry+@" DISTINCT PRINTATTORNEY.THIRD_PARTY_CODE BENID";
				l_strsqlqry=l_strsqlqry+@" , PRINTATTORNEY.SCHEME_CODE PRODUCT";
				// The latest print date is taken by calendar order, then shown as DD-MM-YYYY text.
				l_strsqlqry=l_strsqlqry+@" ,  TO_CHAR(MAX(SEBIMTFPRINTDATE),'DD-MM-YYYY')  SEBIMTFHLDDATE";
				l_strsqlqry=l_strsqlqry+@" ,  LEDSECTION.SHORT_NAME PARTY_NAME1";
				l_strsqlqry=l_strsqlqry+@" ,  DOMGLACCODES.LEDGER_NAME";
				l_strsqlqry=l_strsqlqry+@" FROM FIRMYEARMANDATORY";
				// This is the same inclusive print-id range join as in query 1.
				l_strsqlqry=l_strsqlqry+@" JOIN PRINTATTORNEY ON PRINTATTORNEY.PRINT_ATTORNEY_ID BETWEEN FIRMYEARMANDATORY.ATTORNEY_PRINT_START AND FIRMYEARMANDATORY.ATTORNEY_PRINT_END";
				if(loLdcommon.gnAccessControl == 1)
				{l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOFIRMBRANCHDETAILS";
					l_strsqlqry=l_strsqlqry+@" ON DOFIRMBRANCHDETAILS.FIRM_NUMBER = FIRMYEARMANDATORY.FIRM_NUMBER";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.BRANCH_CODE = PRINTATTORNEY.BRANCH_CODE";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.LOGIN_BRANCH_CODE = '"+SqlText(loLdcommon.gcUserid)+"'";
				}
				l_strsqlqry=l_strsqlqry+@" WHERE FIRMYEARMANDATORY.FIRM_NUMBER = '"+SqlText(loLdcommon.gcFirmnumber)+"'";
				l_strsqlqry=l_strsqlqry+@" AND SEBIMTFPRINTDATE IS NOT NULL";
				l_strsqlqry=l_strsqlqry+@" AND TO_DATE(SEBIMTFPRINTDATE) >= TO_DATE('"+tdStartTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"')";
				l_strsqlqry=l_strsqlqry+@" AND TO_DATE(SEBIMTFPRINTDATE) <= TO_DATE('"+tdEndTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture)+@"')";
				// The ledger name comes through the print row's ACCOUNT_GLACC_CODE2, not through a
				// ledger GL code.
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMGLACCODES  ON DOMGLACCODES.GLACC_CODE = PRINTATTORNEY.ACCOUNT_GLACC_CODE2";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMSCHEMECODE ON PRINTATTORNEY.SCHEME_CODE = DOMSCHEMECODE.SCHEME_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN (";
				l_strsqlqry=l_strsqlqry+@" SELECT";
				l_strsqlqry=l_strsqlqry+@" CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_CODE ELSE NVL(FA.PARENT_INT_CODE,COORGPARENT_INT.INT_CODE) END INTRODUCER_CODE";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.PARTY_CODE ELSE NVL(FA.PARTY_CODE,COORGCLIENT_INT.INT_CODE) END PARTY_CODE1";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_SUB_TYPE_CODE ELSE NVL(FA.INT_SUB_TYPE_CODE,COORGCLIENT_INT.INT_SUB_TYPE_CODE) END PARTY_SUBTYPE_CODE";
				l_strsqlqry=l_strsqlqry+@" , FA.MOBILE_NO1";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_FIRST_NAME ELSE NVL(FA.INT_FIRST_NAME,COORGCLIENT_INT.INT_FIRST_NAME) END PARTY_NAME1";
				l_strsqlqry=l_strsqlqry+@" , FA.INT_FOURTH_NAME GLCODE_PARTY_SUBTYPE_CODE";
				l_strsqlqry=l_strsqlqry+@" , INT_FIFTH_NAME FAMILY_CODE";
				l_strsqlqry=l_strsqlqry+@" , FA.RELATIONSHIPMANAGER_CODE";
				l_strsqlqry=l_strsqlqry+@" , INT_SEVENTH_NAME SUBFAMILY_CODE";
				l_strsqlqry=l_strsqlqry+@" , INT_MOBILE_NO4 DEALER_CODE";
				l_strsqlqry=l_strsqlqry+@" , FA.MOBILE_NO2";
				l_strsqlqry=l_strsqlqry+@" , FA.SHORT_NAME";
				l_strsqlqry=l_strsqlqry+@" , FA.FAMILY_NAME";
				l_strsqlqry=l_strsqlqry+@" , FA.DEALER_NAME";
				l_strsqlqry=l_strsqlqry+@" , FA.FIRST_HOLDER_PAN";
				l_strsqlqry=l_strsqlqry+@" , FA.EXCHANGE_CODE";
				l_strsqlqry=l_strsqlqry+@" , FA.CATEGORY_NAME";
				l_strsqlqry=l_strsqlqry+@" , FA.BR_GRP_NAME";
				l_strsqlqry=l_strsqlqry+@" , INT_SIXTH_NAME SUBFAMILY_NAME";
				l_strsqlqry=l_strsqlqry+@" , FA.RELATIONSHIPMANAGER_NAME";
				l_strsqlqry=l_strsqlqry+@" , FA.INTRODUCER_NAME";
				// Gives '0' when a row's code equals its own parent code, and FA.INT_PARENT_GROUP
				// otherwise. This expression has no alias.
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN";
				l_strsqlqry=l_strsqlqry+@" FA.INT_CODE = FA.PARENT_INT_CODE";
				l_strsqlqry=l_strsqlqry+@" THEN '0'";
				l_strsqlqry=l_strsqlqry+@" ELSE";
				l_strsqlqry=l_strsqlqry+@" FA.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" END";
				// COALESCE takes the first non-null parent group: the client row's, then the
				// parent row's, then FA's own. The separate "1" fragment joins onto the alias, so
				// the column is named INT_PARENT_GROUP1.
				l_strsqlqry=l_strsqlqry+@" , COALESCE(";
				l_strsqlqry=l_strsqlqry+@" COORGCLIENT_INT.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" , COORGPARENT_INT.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" , FA.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" )";
				l_strsqlqry=l_strsqlqry+@" AS";
				l_strsqlqry=l_strsqlqry+@" INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@"1";
				l_strsqlqry=l_strsqlqry+@" , FA.EMAIL_ADDRESS2";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN";
				l_strsqlqry=l_strsqlqry+@" FA.INT_CODE = FA.PARENT_INT_CODE";
				l_strsqlqry=l_strsqlqry+@" THEN '0'";
				l_strsqlqry=l_strsqlqry+@" ELSE";
				l_strsqlqry=l_strsqlqry+@" FA.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" END";
				l_strsqlqry=l_strsqlqry+@" , COALESCE(";
				l_strsqlqry=l_strsqlqry+@" COORGCLIENT_INT.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" , COORGPARENT_INT.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" , FA.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" )";
				l_strsqlqry=l_strsqlqry+@" AS";
				l_strsqlqry=l_strsqlqry+@" INT_PARENT_GROUP";
				// The same pair as above is built again, and this fragment makes the alias
				// INT_PARENT_GROUP2.
				l_strsqlqry=l_strsqlqry+@"2";
				l_strsqlqry=l_strsqlqry+@" , INT_MOBILE_NO3 TEAMLEADER_CODE";
				l_strsqlqry=l_strsqlqry+@" , EMAIL_ADDRESS1";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.FAX_NO ELSE NVL(FA.FAX_NO,COORGCLIENT_INT.FAX_NO) END OFFICE_TELE";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_CODE ELSE NVL(FA.INT_CODE,COORGCLIENT_INT.INT_CODE) END INT_CODE";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND FA.INT_CODE IS NULL)THEN FA.INT_NAME_DISP_FLAG ELSE NVL(FA.INT_NAME_DISP_FLAG,COORGCLIENT_INT.INT_NAME_DISP_FLAG) END INT_NAME_DISP_FLAG";
				l_strsqlqry=l_strsqlqry+@" FROM FIXEDASSETCOORG FA ";
				// In this query COORGCLIENT_INT is joined further down, after the broker group,
				// AMC and scheme master joins.
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORGPARENT_INT ON FA.PARENT_INT_CODE = COORGPARENT_INT.INT_CODE";
				if(loLdcommon.gnAccessControl == 1)
				{l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOFIRMBRANCHDETAILS";
					l_strsqlqry=l_strsqlqry+@" ON DOFIRMBRANCHDETAILS.FIRM_NUMBER = FA.FIRM_NUMBER";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.BRANCH_CODE = FA.BRANCH_CODE";
					l_strsqlqry=l_strsqlqry+@" AND DOFIRMBRANCHDETAILS.LOGIN_BRANCH_CODE = '"+SqlText(loLdcommon.gcUserid)+"'";
				}
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMBROKERGRPMSTRINFORMATION";
				l_strsqlqry=l_strsqlqry+@" ON DOMBROKERGRPMSTRINFORMATION.BR_GRP_CODE = FA.PARTY_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMOAMPSAMC";
				l_strsqlqry=l_strsqlqry+@" ON DOMOAMPSAMC.IAMC_CODE = FA.IAMC_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN OAMP_PRODUCT_SCHEME_MASTER";
				l_strsqlqry=l_strsqlqry+@" ON OAMP_PRODUCT_SCHEME_MASTER.SCHEME_CODE = FA.SCHEME_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORGCLIENT_INT ON FA.INT_CODE = COORGCLIENT_INT.INT_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORG1 ON FA.RELATIONSHIPMANAGER_CODE = COORG1.INT_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORG2 ON COORG2.INT_CODE = COORG1.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORG3 ON COORG3.INT_CODE = COORG2.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN FIXEDASSETCOORG COORG4 ON COORG4.INT_CODE = COORG3.INT_PARENT_GROUP";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOPARTYSUBTYPECODE ON FA.INT_SUB_TYPE_CODE = DOPARTYSUBTYPECODE.PARTY_SUBTYPE_CODE ";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMISINMSTR ON DOMISINMSTR.SECURITY_ISIN_CODE = FA.ISIN_CODE ";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMSCHEMECODE ON FA.SCHEME_CODE = DOMSCHEMECODE.SCHEME_CODE";
				l_strsqlqry=l_strsqlqry+@" LEFT JOIN DOMPRODUCT ON DOMSCHEMECODE.PRODUCT_CODE = DOMPRODUCT.PRODUCT_CODE";
				l_strsqlqry=l_strsqlqry+@" Where FA.FIRM_NUMBER = '"+SqlText(loLdcommon.gcFirmnumber)+"'";
				// Here the branch and user filters go into LEDSECTION's WHERE before grouping, and
				// the column is qualified as FA. For example, " AND BRANCH_CODE IN('B1')" becomes
				// " AND FA.BRANCH_CODE IN('B1')".
				l_strsqlqry=l_strsqlqry+@" AND 1=1"+l_stronukcode.Replace(@" BRANCH_CODE",@" FA.BRANCH_CODE")+@" "+l_struserloginid;
				l_strsqlqry=l_strsqlqry+@" GROUP BY";
				l_strsqlqry=l_strsqlqry+@" CASE WHEN(FA.PARENT_INT_CODE IS NULL AND COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_CODE ELSE NVL(FA.PARENT_INT_CODE,COORGPARENT_INT.INT_CODE) END ";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.PARTY_CODE ELSE NVL(FA.PARTY_CODE,COORGCLIENT_INT.INT_CODE) END ";
				l_strsqlqry=l_strsqlqry+@" , FA.INT_FOURTH_NAME ";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_SUB_TYPE_CODE ELSE NVL(FA.INT_SUB_TYPE_CODE,COORGCLIENT_INT.INT_SUB_TYPE_CODE) END ";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_FIRST_NAME ELSE NVL(FA.INT_FIRST_NAME,COORGCLIENT_INT.INT_FIRST_NAME) END ";
				l_strsqlqry=l_strsqlqry+@" , INT_FIFTH_NAME, INT_SIXTH_NAME, INT_SEVENTH_NAME, INT_MOBILE_NO4, INT_MOBILE_NO3";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.FAX_NO ELSE NVL(FA.FAX_NO,COORGCLIENT_INT.FAX_NO) END ";
				l_strsqlqry=l_strsqlqry+@" , FA.MOBILE_NO1, EMAIL_ADDRESS1";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND  COORGPARENT_INT.INT_CODE IS NULL)THEN FA.INT_CODE ELSE NVL(FA.INT_CODE,COORGCLIENT_INT.INT_CODE) END ";
				l_strsqlqry=l_strsqlqry+@" , CASE WHEN(FA.PARENT_INT_CODE IS NULL AND FA.INT_CODE IS NULL)THEN FA.INT_NAME_DISP_FLAG ELSE NVL(FA.INT_NAME_DISP_FLAG,COORGCLIENT_INT.INT_NAME_DISP_FLAG) END ";
				l_strsqlqry=l_strsqlqry+@" , SHORT_NAME";
				// A left join, so print rows with no matching party still appear, with NULL names.
				l_strsqlqry=l_strsqlqry+@" ) LEDSECTION ON LEDSECTION.PARTY_CODE1 = PRINTATTORNEY.THIRD_PARTY_CODE";
				// Grouping makes MAX(SEBIMTFPRINTDATE) the latest date per third party, ledger
				// name, scheme and short name.
				l_strsqlqry=l_strsqlqry+@" GROUP BY PRINTATTORNEY.THIRD_PARTY_CODE";
				l_strsqlqry=l_strsqlqry+@" , DOMGLACCODES.LEDGER_NAME";
				l_strsqlqry=l_strsqlqry+@" , PRINTATTORNEY.SCHEME_CODE";
				l_strsqlqry=l_strsqlqry+@" , LEDSECTION.SHORT_NAME";
				l_strsqlqry=l_strsqlqry+@" ";
				break;}
			// The @ only marks a verbatim identifier, so this is the same variable. The adapter is
			// kept on loLdcommon so that the finally block can dispose it.
			loLdcommon.moDataadapter=new OracleDataAdapter(@l_strsqlqry,loLdcommon.gcConn);
			// Fill returns the number of rows added, but that count is not used. The checks below
			// read Rows.Count instead.
			int l_ntmp=loLdcommon.moDataadapter.Fill(dtFunfo);
			// An empty result is reported in the same way as a failure: null with a message.
			// Callers tell the two apart only by gcErrormessage.
			if(dtFunfo.Rows.Count == 0)
			{loLdcommon.gcErrormessage=@"No Records Found";if(loLdcommon.gcConn.State == ConnectionState.Open)
			{loLdcommon.gcConn.Close();}
			// The empty table is disposed here because no reference to it leaves the method.
			dtFunfo.Dispose();dtFunfo=null;
			return null;
			}
			// On success the connection is closed before the return, and the finally block then
			// disposes it. The caller owns the returned table.
			if(loLdcommon.gcConn.State == ConnectionState.Open)
			{loLdcommon.gcConn.Close();}
			l_strsqlqry=null;
			return dtFunfo;}
			catch(System.Exception ex)
			{int l_nlineno=0;
				// A line number is taken from the stack trace only when "ELINE" appears after its
				// first character. It is read from the text that starts six characters past the
				// marker, which skips the five letters and one more character. When there is no
				// marker, the line stays 0.
				if(Regex.IsMatch(ex.StackTrace,@"ELINE"))
				{if(Microsoft.VisualBasic.Conversion.Val(Regex.Match(ex.StackTrace,@"ELINE").Index) > 0)
				{l_nlineno=System.Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(@"ELINE",0)+6));}}
				// For example: "Exception : <message>", a newline, then "At
				// SebimtfLedgerfundedposition Line - 0" when no marker was found.
				loLdcommon.gcErrormessage= @"Exception : " + ex.Message + System.Environment.NewLine + @"At " + System.Reflection.MethodBase.GetCurrentMethod().Name  + @" Line - " + l_nlineno.ToString();
				if(loLdcommon.gcConn.State == ConnectionState.Open)
				{loLdcommon.gcConn.Close();}
				// The log receives the method name, the stack trace, the message, the firm, the
				// user id joined directly to the login IP, and the SQL text built up to the point
				// of failure.
				loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name,ex.StackTrace,loLdcommon.gcErrormessage,loLdcommon.gcFirmnumber,loLdcommon.gcUserid+loLdcommon.gcLoginipaddress,l_strsqlqry);
				return null;}
			finally{if(loLdcommon.moDataadapter != null){loLdcommon.moDataadapter.Dispose();}loLdcommon.moDataadapter=null;if(loLdcommon.gcConn != null){loLdcommon.gcConn.Dispose();}loLdcommon.gcConn=null;}
		}

		/// <summary>
		/// Doubles every single quote so that the value stays inside one quoted SQL literal. For
		/// example, O'Neil becomes O''Neil. A null input returns null, and string concatenation
		/// then writes nothing between the quotes, which gives ''.
		/// </summary>
		private static string SqlText(string lcValue)
		{if(lcValue == null){return null;}
			return lcValue.Replace("'","''");}
	}
}
