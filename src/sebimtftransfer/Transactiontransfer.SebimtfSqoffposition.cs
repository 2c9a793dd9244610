/*
 * Reads a client's pooled holdings for square-off from Oracle and returns them as a DataTable, or
 * null with the reason left in loLdcommon.gcErrormessage. The one method first checks the
 * connection, process bitness, product code and product type. It then builds branch-scoped join
 * and filter text from the shared loLdcommon state, assembles one select with named binds, and
 * fills a table. Whatever the outcome, the finally block disposes loLdcommon.gcConn and
 * loLdcommon.moDataadapter and sets both to null, so each call needs a fresh open connection.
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
		/// Takes four exchange/book/settlement groups: main, square-off, T1 main and T1 square-off.
		/// Both square-off groups match on tcSqExchangecode, and both main groups match on
		/// tcExchangecode.
		/// </summary>
		public DataTable SebimtfSqoffposition(ldclasslibrary loLdcommon, int tnProductcode, string tcProducttype, string tcExchangecode, string tcBooktypecode, int tnSettlement, string tcSqExchangecode, string tcSqbooktypcode, int tnSqsettlement, int tnIgnoremargincheck, int tnSebimtfinboth, string tcT1Booktypecode, int tnT1Settlement, string tcT1Sqbooktypcode, int tnT1Sqsettlement)
		{
			// Declared outside the try so the catch block can log the SQL built so far.
			string lcSqlline = string.Empty;
			try
			{
				// Precondition: the caller opens the connection. This early return skips the
				// explicit close, but the finally block still disposes the connection.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = "Connection should be in open state";
					return null;
				}
				if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
				{
					loLdcommon.gcErrormessage = "OLE DB run is forced in 32 bit mode, turn OFF Load IIS in 32-bit mode under Advanced settings of respective Application Pool";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
						loLdcommon.gcConn.Close();
					return null;
				}
				// Only product code 0 gets past this check, so the productcode bind below always
				// carries 0.
				if (tnProductcode != 0)
				{
					loLdcommon.gcErrormessage = "Transfer of product level is blocked";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
						loLdcommon.gcConn.Close();
					return null;
				}
				// A null product type throws here and ends in the catch block with an error
				// message instead of this one.
				if (tcProducttype.Trim() == "CP")
				{
					loLdcommon.gcErrormessage = "This process is specific to Stock Broking Clients. You are proceeding for a Commodity Broking Client.";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
						loLdcommon.gcConn.Close();
					return null;
				}
				string lcTempwhere = string.Empty;
				string lcSubbranchwhere = string.Empty;
				// Only branch ids starting with "H" other than "HO" get a branch join, and an
				// empty id throws here. "HO" and every other branch run without a branch
				// restriction.
				if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
				{
					if (loLdcommon.gcBranchid != "HO")
					{
						if (loLdcommon.gnSubho == 1)
						{
							lcTempwhere = "inner join tblle m on (a.firm_Number=m.firm_Number and a.branch_Cd=m.branch_Cd and a.login_Name=m.login_Name " + "inner join (select firm_Number,branch_Cd,Login_Name from tblLeadmast where auth_Ho IN (";
							// Appends each quoted code followed by a comma until the next entry is
							// blank, which closes the list with ")". For example, {"A","B",""}
							// gives 'A','B').
							for (int i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
							{
								lcTempwhere = lcTempwhere + "'" + loLdcommon.gaSubbranchho[i] + "'";
								if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
								{
									if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
										lcTempwhere += ",";
									else
									{
										lcTempwhere += ")";
										break;
									}
								}
							}
							// Exactly one column is filtered, picked in this priority: family,
							// sub-family, dealer, current dealer, team leader, introducer. Any
							// other case, including the relationship filter, uses Auth_Branch.
							if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
							{
								int i2 = 0;
								lcSubbranchwhere += " and (";
								i2 = 0;
								// With the dealer filter and codes {"X","Y",""}, this loop
								// produces " and (Dealer_Cd = 'X' or Dealer_Cd = 'Y')".
								while (i2 <= loLdcommon.gaSubbranchcode.Length - 1)
								{
									if (loLdcommon.gnFamilyfilter == 1)
										lcSubbranchwhere = lcSubbranchwhere + "Family_CD  = '" + loLdcommon.gaSubbranchcode[i2] + "'";
									else if (loLdcommon.gnSubFamilyfilter == 1)
										lcSubbranchwhere = lcSubbranchwhere + "Sub_Family_CD   = '" + loLdcommon.gaSubbranchcode[i2] + "'";
									else if (loLdcommon.gnDealerfilter == 1)
										lcSubbranchwhere = lcSubbranchwhere + "Dealer_Cd   = '" + loLdcommon.gaSubbranchcode[i2] + "'";
									else if (loLdcommon.gnCurDealerfilter == 1)
										lcSubbranchwhere = lcSubbranchwhere + "Cur_Dealer_Cd   = '" + loLdcommon.gaSubbranchcode[i2] + "'";
									else if (loLdcommon.gnTeamleaderfilter == 1)
										lcSubbranchwhere = lcSubbranchwhere + "Team_Leader_Cd   = '" + loLdcommon.gaSubbranchcode[i2] + "'";
									else if (loLdcommon.gnIntroducerfilter == 1)
										lcSubbranchwhere = lcSubbranchwhere + "Introducer_cd   = '" + loLdcommon.gaSubbranchcode[i2] + "'";
									else
										lcSubbranchwhere = lcSubbranchwhere + "Auth_Branch   = '" + loLdcommon.gaSubbranchcode[i2] + "'";
									if (i2 + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
									{
										if (loLdcommon.gaSubbranchcode[i2 + 1].Trim() != string.Empty)
											lcSubbranchwhere += " or ";
										else
										{
											lcSubbranchwhere += ")";
											break;
										}
									}
									i2++;
								}
							}
						}
						else
							lcTempwhere = "inner join tblle m on (a.firm_Number=m.firm_Number and a.branch_Cd=m.branch_Cd and a.login_Name=m.login_Name and auth_Branch='" + loLdcommon.gcBranchcode + "') ";
					}
				}
				lcSqlline = string.Empty;
				// instprice is scaled by multiplier/factor. segkey concatenates firm, branch,
				// login, security and settlement into one row key.
				lcSqlline += "select a.Security_cd,a.instrument_Type,a.symbol,a.expirydate,a.strikeprice,a.optiontype,d.display_Name,instprice* (a.multiplier/a.factor) as instprice,a.firm_Number,a.branch_Cd,a.login_Name,userref,b.name,sum(qtypool) as qtypool,a.firm_Number||a.branch_Cd||a.login_Name||a.security_cd||a.settlement as segkey,a.LrID, ";
				lcSqlline += "case when a.emrefno is null then '-NA-' else a.emrefno end as emrefno  ";
				lcSqlline += "from tbldp_hold a ";
				lcSqlline += "inner join tblclient1 b on (a.firm_Number = b.firm_Number and a.branch_Cd = b.branch_Cd and a.login_Name = b.lOGIN_NAME) ";
				// Joins the instrument master (type 'I', code '-NR-') to supply the display name
				// for each instrument type.
				lcSqlline += "inner join tbl_Selectmast d on (a.instrument_type = d.sett_Name and d.sett_type ='I' and d.SETT_CD='-NR-' and a.firm_Number = d.firm_Number) ";
				// This text extends the join condition on d. A value of 1 adds an always-true
				// term, and any other value drops futures and options rows.
				if (tnIgnoremargincheck == 1)
				{
					lcSqlline += " and 1<>2 ";
				}
				else
				{
					lcSqlline += " and a.instrument_Type not in ('OPTSTK','OPTIDX','FUTSTK','FUTIDX') ";
				}
				// The branch join must come before Where, and the code filter is ANDed in after
				// it.
				lcSqlline = lcSqlline + lcTempwhere + " Where a.firm_Number=:firmnumber and a.product_Code=:productcode" + lcSubbranchwhere;
				// A row qualifies if it matches any of the four groups. The "1<>2" terms always
				// hold, so they add no extra filter.
				lcSqlline = lcSqlline + " and ((a.exchange = :exchangecode and a.dp_Book_Type=:booktypecode and a.settlement=:settlement)  ";
				lcSqlline = lcSqlline + " or (a.exchange = :sqexchangecode and a.dp_Book_Type=:sqbooktypecode and a.settlement=:sqsettlement and 1<>2) ";
				lcSqlline = lcSqlline + " or (a.exchange = :sqexchangecode and a.dp_Book_Type=:t1sqbooktypecode and a.settlement=:t1sqsettlement and 1<>2) ";
				lcSqlline = lcSqlline + " or (a.exchange = :exchangecode and a.dp_Book_Type=:t1booktypecode and a.settlement=:t1settlement))  ";
				// Excludes the firm when, on its latest margin date, the summed RMS margin is
				// below either summed exchange margin. In that case no rows are returned, which
				// ends in "No Data Found".
				lcSqlline += " and a.firm_number not in (";
				lcSqlline += "select firm_number from (SELECT firm_number,mgn_date,sum(total_mgnreqd) AS rmsmargin2,sum(REQUIRED_NEOMARGIN) AS EXCmargin,sum(REQUIRED_NEOMARGINTREPS) AS EXCmarginTREPS FROM TBLCASHPOOLMARGIN ";
				lcSqlline += "WHERE FIRM_NUMBER=:firmnumber GROUP BY firm_number,mgn_date) ";
				lcSqlline += "where mgn_date in (SELECT max(mgn_date) FROM TBLCASHPOOLMARGIN WHERE FIRM_NUMBER=:firmnumber) ";
				lcSqlline += "and (rmsmargin2<EXCmargin or rmsmargin2<EXCmarginTREPS) ";
				lcSqlline += ") ";
				// Lists every non-aggregated select expression, so qtypool is summed per client,
				// security and settlement.
				lcSqlline += " group by a.Security_cd,a.instrument_Type,a.symbol,a.expirydate,a.strikeprice,a.optiontype,d.display_Name,(instprice*(a.multiplier/a.factor)),a.firm_Number,a.branch_Cd,a.login_Name,name,userref,a.firm_Number||a.branch_Cd||a.login_Name||a.security_cd||a.settlement,a.LrID,a.emrefno ";
				// Sorts by symbol, then a type code, then expiry. The codes are OPTSTK 'SB',
				// OPTIDX 'SO', other OPTI% 'O', other OPT% 'S', and 'F' for the rest.
				lcSqlline = lcSqlline + " order by a.symbol||case when instrument_Type ='OPTSTK' then 'SB' when instrument_Type ='OPTIDX' then 'SO' when instrument_Type like 'OPTI%' then 'O' when instrument_Type like 'OPT%' then 'S' else 'F' end||expirydate";
				DataTable loDatatable;
				// The adapter is stored on loLdcommon so the finally block can dispose it.
				OracleDataAdapter oracleDataAdapter = (loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlline, loLdcommon.gcConn));
				// Name binding is required: firmnumber, exchangecode and sqexchangecode each occur
				// more than once in the text, and the parameters are added in a different order
				// from their appearance.
				oracleDataAdapter.SelectCommand.BindByName = true;
				// Null string arguments are sent as DBNull. In SQL the equality tests on them then
				// never hold, so a null firm empties the result and a null book drops its group.
				oracleDataAdapter.SelectCommand.Parameters.Add("firmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value);
				oracleDataAdapter.SelectCommand.Parameters.Add("productcode", tnProductcode);
				oracleDataAdapter.SelectCommand.Parameters.Add("exchangecode", (object)tcExchangecode ?? DBNull.Value);
				oracleDataAdapter.SelectCommand.Parameters.Add("booktypecode", (object)tcBooktypecode ?? DBNull.Value);
				oracleDataAdapter.SelectCommand.Parameters.Add("settlement", tnSettlement);
				oracleDataAdapter.SelectCommand.Parameters.Add("sqexchangecode", (object)tcSqExchangecode ?? DBNull.Value);
				oracleDataAdapter.SelectCommand.Parameters.Add("sqbooktypecode", (object)tcSqbooktypcode ?? DBNull.Value);
				oracleDataAdapter.SelectCommand.Parameters.Add("sqsettlement", tnSqsettlement);
				oracleDataAdapter.SelectCommand.Parameters.Add("t1sqbooktypecode", (object)tcT1Sqbooktypcode ?? DBNull.Value);
				oracleDataAdapter.SelectCommand.Parameters.Add("t1sqsettlement", tnT1Sqsettlement);
				oracleDataAdapter.SelectCommand.Parameters.Add("t1booktypecode", (object)tcT1Booktypecode ?? DBNull.Value);
				oracleDataAdapter.SelectCommand.Parameters.Add("t1settlement", tnT1Settlement);
				int num = oracleDataAdapter.Fill(loDatatable = new DataTable());
				// An empty result is reported as null with a message rather than as an empty
				// table.
				if (loDatatable.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = "No Data Found";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
						loLdcommon.gcConn.Close();
					loDatatable?.Dispose();
					loDatatable = null;
					return null;
				}
				// On success the caller owns the returned table; the connection is closed here and
				// disposed in the finally block.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				lcSqlline = null;
				lcTempwhere = null;
				lcSubbranchwhere = null;
				return loDatatable;
			}
			catch (Exception ex)
			{
				int tnLine = 0;
				// If "line:" occurs past the start of the stack trace, the text six characters on
				// is parsed, so "line: 42" yields 42. Otherwise the line stays 0.
				if (Regex.IsMatch(ex.StackTrace, "line:") && Conversion.Val(Regex.Match(ex.StackTrace, "line:").Index) > 0.0)
					tnLine = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line:", 0) + 6));
				loLdcommon.gcErrormessage = "Error@ " + ex.Message + Environment.NewLine + "@Procedure " + MethodBase.GetCurrentMethod().Name + ", line:" + tnLine.ToString();
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				// Logs the method name, stack trace, message, firm, user id joined with IP
				// address, and the SQL text.
				loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlline);
				return null;
			}
			finally
			{
				// Runs on every return and on exceptions. It leaves loLdcommon without an adapter
				// or connection, so the next call must set up a new connection.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.gcConn?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn = null;
			}
		}
	}
}
