/*
 * Builds one Oracle query that joins demat entries from emdmtable with UCC holder records, client
 * names and the branch master for the session's firm, runs it and returns the rows as a DataTable.
 * The shared ldclasslibrary object supplies the open connection, the firm, the user and the branch
 * and role flags, and it receives any error text in gcErrormessage. The guards run first. Then the
 * branch and family filter fragments are built and spliced into the SQL text, and an adapter fills
 * the table. Every exit path ends in the finally block, which disposes the adapter and the
 * connection and sets both to null, so each call needs a newly opened connection.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Constants = Microsoft.VisualBasic.Constants;


namespace sebimtf
{
    public partial class Sebimtfdetails : BLL.BllDisposable
    {
        /// <summary>
        /// Returns null on every failure and on an empty result, so callers must read
        /// loLdcommon.gcErrormessage to tell these cases apart; a non-null table always has at
        /// least one row.
        /// </summary>
        public DataTable Sebimtfbenmistmatchposition(ldclasslibrary loLdcommon, DateTime tdTransactiondate, DateTime tdDematdate)
        {
            // Declared outside the try so the catch can log the SQL text; it is still empty if the
            // failure happens before the query is built.
            string lcSql = string.Empty;
            try
            {
              // A closed connection ends the call here, but the finally block still disposes it
              // and clears gcConn.
              if (loLdcommon.gcConn.State != ConnectionState.Open)
              {
                loLdcommon.gcErrormessage = "Database connection is not available. Kindly contact your administrator";
                return null;
              }

              // Allow only a 64 bit process on a 64 bit operating system
              if (Environment.Is64BitOperatingSystem == true)
              {
                // On a 32-bit operating system this whole check is skipped, so the only case
                // refused is a 32-bit process on a 64-bit OS.
                if (Environment.Is64BitProcess == false)
                {
                  loLdcommon.gcErrormessage = "Applications either not opening or not seeing the entries properly. Kindly call John or Mary";
                  if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                  return null;
                }
              }

              // Equal dates are rejected too: the demat date must be strictly later than the
              // transaction date.
              if (tdDematdate <= tdTransactiondate)
              {
                loLdcommon.gcErrormessage = "Trans Date " + tdTransactiondate.ToString() + " should be less than DEMAT Date " + tdDematdate.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                  loLdcommon.gcConn.Close();
                return null;
              }

              // Both fragments stay empty for ids not starting with B and for BBSEB, so the query
              // then carries no branch or family restriction.
              string lcBranchfilter = string.Empty;
              string lcFamilyfilter = string.Empty;

              // An empty gcBranchid makes Substring throw, and the catch turns that into an error
              // message and a null result.
              if (loLdcommon.gcBranchid.Substring(0, 1) == "B")
              {
                // Branch      

                if ((loLdcommon.gcBranchid ?? "") != ("BBSEB" ?? ""))
                {
                  // Branch can view only its own data
                  if (loLdcommon.gnSubho == 1)
                  {
                    // Subbroker Order Management               
                    lcBranchfilter = "(1=2";
                    // Up to 75 sub-branch codes, or any number of codes for an individual login,
                    // are written inline; larger lists use the table-function subquery in the else
                    // branch instead.
                    if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                    {
                      for (int lnA = 0, loopTo = loLdcommon.gaSubbranchho.Length - 1; lnA <= loopTo; lnA++)
                      {
                        // The filter opens with "(1=2" and each code is ORed onto it. No closing
                        // parenthesis is written for it.
                        lcBranchfilter = lcBranchfilter + " or B.EmDm_Branchcode='" + EscapeSqlLiteral(loLdcommon.gaSubbranchho[lnA]) + "'";
                        // Example: codes X, Y and a blank third entry give (1=2 or
                        // B.EmDm_Branchcode='X' or B.EmDm_Branchcode='Y' AND 1=2, and the loop
                        // stops at the blank entry.
                        if (lnA + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                        {
                          if (loLdcommon.gaSubbranchho[lnA + 1].Trim() != string.Empty)
                          {
                            continue;
                          }
                          else
                          {
                            lcBranchfilter += " AND 1=2";
                            break;
                          }
                        }
                      }

                      // Only sub-broker users with one of these role flags get the extra
                      // C.Uh_Subbroker filter. Family and sub-family roles add a plain equality.
                      // Every other role adds the same equality in parentheses.
                      if (loLdcommon.gnFamilyfilter == 1 | loLdcommon.gnSubFamilyfilter == 1 | loLdcommon.gnDealerfilter == 1 | loLdcommon.gnTeamleaderfilter == 1 | loLdcommon.gnIntroducerfilter == 1 | loLdcommon.gnRelationshipfilter == 1 | loLdcommon.gnCurDealerfilter == 1)
                      {
                        // Only for Subbroker
                        
                        int lnK = 0;
                        // Starts with "and" because it is appended after the join conditions near
                        // the end of the WHERE clause.
                        lcFamilyfilter += " and (1=2";
                        // Sub-branch codes are walked the same way as the branch list: a blank
                        // next entry appends AND 1=2 and ends the loop.
                        for (lnK = 0; lnK <= loLdcommon.gaSubbranchcode.Length - 1; lnK++)
                        {
                          // If User is Family then super user - can view all sub-broker data
                          if (loLdcommon.gnFamilyfilter == 1)
                          {
                            lcFamilyfilter = lcFamilyfilter + " or C.Uh_Subbroker='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnK]) + "'";
                          }
                          // If User is Sub-Family then super user - can view all sub-broker data
                          else if (loLdcommon.gnSubFamilyfilter == 1)
                          {
                            lcFamilyfilter = lcFamilyfilter + " or C.Uh_Subbroker='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnK]) + "'";
                          }
                          else if (loLdcommon.gnDealerfilter == 1)
                          {
                            lcFamilyfilter = lcFamilyfilter + " or (C.Uh_Subbroker='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnK]) + "')";
                          }
                          else if (loLdcommon.gnCurDealerfilter == 1)
                          {
                            lcFamilyfilter = lcFamilyfilter + " or (C.Uh_Subbroker='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnK]) + "')";
                          }
                          else if (loLdcommon.gnTeamleaderfilter == 1)
                          {
                            lcFamilyfilter = lcFamilyfilter + " or (C.Uh_Subbroker='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnK]) + "')";
                          }
                          else if (loLdcommon.gnIntroducerfilter == 1)
                          {
                            lcFamilyfilter = lcFamilyfilter + " or (C.Uh_Subbroker='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnK]) + "')";

                          }
                          else
                          {
                            lcFamilyfilter = lcFamilyfilter + " or (C.Uh_Subbroker='" + EscapeSqlLiteral(loLdcommon.gaSubbranchcode[lnK]) + "')";
                          }

                          if (lnK + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                          {
                            if (loLdcommon.gaSubbranchcode[lnK + 1].Trim() != string.Empty)
                            {
                              continue;
                            }
                            else
                            {
                              lcFamilyfilter += " AND 1=2";
                              break;
                            }
                          }
                        }

                      }
                    }
                    else
                    {
                      // For larger lists, the client key made from firm, id type and id number
                      // must appear among the rows that the table function returns for this firm
                      // and user.
                      lcBranchfilter = "(C.Uh_Firmnumber + C.Uh_idType + C.Uh_idNumber in (Select Wpm.idfirm+wpm.id_type_family+wpm.idclient ";
                      lcBranchfilter = lcBranchfilter + "from table(selectidfcidcfromwebportal('" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "','" + EscapeSqlLiteral(loLdcommon.gcUserid) + "'";
                      lcBranchfilter += "))wpm";
                    }

                  }
                  else
                  {
                    // Single Branch                 
                    lcBranchfilter = "(B.EmDm_Branchcode='" + EscapeSqlLiteral(loLdcommon.gcBranchcode) + "'";
                  }

                }
              }

              DataTable loDatatable = new DataTable();
              lcSql = string.Empty;
              lcSql += "select distinct tbl.idfirm idfirm, tbl.inclintypofcnt,";
              lcSql += " tbl.ic_first_name||space(1)||tbl.ic_vch_middle||space(1)||tbl.ic_last_name first,";
              lcSql += "tbl.inclintypofcnt role,srl id, subbroker, emdmdate edate, braname, ";
              lcSql += "emdm_demattrasec, emdm_dmatamt, emdm_rematrasec, emdm_rematamt ";
              lcSql = lcSql + "from (select m.ic_first_name,m.ic_vch_middle,m.ic_last_name,b.emdm_firmnumber idfirm,inclintypofcnt, ";
              // For a holder number n starting with 9, the result is 4000000000 + n + 1 −
              // 3000000000, which is n + 1000000001; otherwise it is n + 1. So 123 gives 124, and
              // 9123 gives 1000009124.
              lcSql = lcSql + "to_number(decode(Substr(c.Uh_Head_Unq_No,1,1),'9',4000000000+c.Uh_Head_Unq_No,3000000000+c.Uh_Head_Unq_No))+1-3000000000 srl,";
              lcSql = lcSql + " c.Uh_Subbroker subbroker, b.emdm_dtmdemat edate, f.Uh_Branchname braname, ";
              lcSql = lcSql + "emdm_dtmdemat emdmdate, emdm_demattrasec, emdm_dmatamt, emdm_rematrasec, emdm_rematamt ";

              lcSql = lcSql + "from (select emdm_firmnumber,emdm_dtmdemat,emdm_holderid,emdm_dmatamt, ";
              lcSql = lcSql + "emdm_rematamt,emdm_branchcode,emdm_demattrasec,emdm_rematrasec ";
              // Dates use the invariant culture so that the month is an English three-letter
              // abbreviation for the dd/Mon/yyyy mask. Entries with demat type T are excluded, and
              // only entries on or after the transaction date are read.
              lcSql = lcSql + "from emdmtable where emdm_dtmdemat >= to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/Mon/yyyy') and emdm_demattype <> 'T' ) b,";

              lcSql = lcSql + "(select Uh_Firmnumber,Uh_Head_Unq_No,Uh_Subbroker,Uh_Name,Uh_Type," + "'" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "' edate ";
              // Holder records are taken as of the demat date: only rows changed on or before that
              // day, compared by day through TRUNC.
              lcSql = lcSql + "from UCC_holder where TRUNC(UH_ChangeDate) <= TO_DATE('" + tdDematdate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/Mon/YYYY') ) C,";

              lcSql = lcSql + "(select distinct idfirm,inclintypofcnt, ";
              lcSql = lcSql + "ic_first_name,ic_vch_middle,ic_last_name,idclient from ";
              lcSql = lcSql + "(select Wpm.Idfirm, Wpm.inclintypofcnt,Wpm.ic_first_name,Wpm.ic_vch_middle,Wpm.ic_last_name,Wpm.Id_type_family||Wpm.Idclient idclient ";
              lcSql = lcSql + "from emdmtable Wpm where emdm_firmnumber = '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
              lcSql = lcSql + "and emdm_dtmdemat <= to_date('" + tdDematdate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/Mon/yyyy') ";
              // The branch filter is inserted into the client-name subquery exactly as it was
              // built.
              lcSql = lcSql + " " + lcBranchfilter;
              lcSql = lcSql + ") nc ) m,";

              lcSql = lcSql + " ucc_branchmaster F where (F.Uh_Firmnumber='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
              lcSql = lcSql + " and to_date('" + tdDematdate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/Mon/yyyy')>=b.Emdm_Dtmdemat ";
              // The same fragment is reused for the branch master by renaming the column, so a
              // branch restriction applies to ucc_branchmaster as well as to emdmtable.
              lcSql = lcSql + " " + lcBranchfilter.Replace("B.EmDm_Branchcode", "F.Uh_Branchcode");
              lcSql = lcSql + ") and (b.Emdm_Firmnumber=m.Idfirm and b.Emdm_Firmnumber=c.Uh_Firmnumber and F.Uh_Firmnumber=c.Uh_Firmnumber  ";
              // Emdm_Holderid is converted with TO_CHAR before it is compared with Uh_Head_Unq_No.
              lcSql = lcSql + "and (TO_CHAR(b.Emdm_Holderid)=c.Uh_Head_Unq_No)";
              lcSql = lcSql + "and c.Uh_Firmnumber='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
              lcSql = lcSql + "and F.Uh_Branchcode=b.Emdm_Branchcode " + lcFamilyfilter;
              lcSql = lcSql + ") and m.Idfirm='" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "'";
              // Rows come back ordered by firm, demat date and the computed serial id, and the
              // outer distinct drops repeated rows produced by the joins.
              lcSql = lcSql + ") tbl order by idfirm,emdmdate,id ";

              // The adapter is stored on the shared object so that the finally block can dispose
              // it whichever path the call takes.
              loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
              int lnRecords = loLdcommon.moDataadapter.Fill(loDatatable);

              // An empty result is handled like a failure: the message is set, the table is
              // disposed and null is returned.
              if (loDatatable.Rows.Count == 0)
              {
                loLdcommon.gcErrormessage = "No Records Pending";
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                  loLdcommon.gcConn.Close();
                loDatatable?.Dispose();
                loDatatable = null;
                return null;
              }          


              // The SQL text is kept until this point so that a failure in Fill is logged together
              // with the query that caused it.
              lcSql = null;
              if (loLdcommon.gcConn.State == ConnectionState.Open)
                loLdcommon.gcConn.Close();
              return loDatatable;
            }

            catch (Exception loE)
            {
              int lnErrorno = 0;
              // The stack trace contains a :line marker only when line information is available;
              // without it, lnErrorno stays 0.
              if (Regex.IsMatch(loE.StackTrace, ":line"))
              {
                if (Conversion.Val(Regex.Match(loE.StackTrace, ":line").Index) > 0d)
                {
                  Int32.TryParse(Regex.Match(loE.StackTrace.Substring(loE.StackTrace.IndexOf(":line", 0) + 6), "^\\d+").Value, out lnErrorno);

                }
              }

              // Combines the exception text, this method's name and the parsed line number into
              // the message shown to the caller.
              loLdcommon.gcErrormessage = "Error from :" + Constants.vbCr + Constants.vbLf + loE.Message + Environment.NewLine + "SP Name :" + MethodBase.GetCurrentMethod().Name + " and Line No :" + lnErrorno.ToString(); // 68599-Issue Fix
              if (loLdcommon.gcConn.State == ConnectionState.Open)
                loLdcommon.gcConn.Close();

              // The log entry gets the user id joined with the login IP address, where a null IP
              // counts as empty, plus the SQL text when one was built.
              loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loE.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + (loLdcommon.gcLoginipaddress ?? ""), lcSql);
              return null;
            }
            finally
            {
              // This runs after every return, including the guard returns, so the connection
              // passed in is always disposed and gcConn is left null.
              loLdcommon.moDataadapter?.Dispose();
              loLdcommon.moDataadapter = null;

              loLdcommon.gcConn?.Dispose();
              loLdcommon.gcConn = null;
            }
        }

        private static string EscapeSqlLiteral(string tcValue)
        {
            // Doubles single quotes so that a value stays inside its SQL string literal, so a'b
            // becomes a''b. Null is returned as null, and string concatenation writes it as
            // nothing.
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }
    }
}
