/*
 * Applies bonus amounts from a pipe-delimited import file to scheme detail rows in Oracle, then
 * returns a grouped summary table for one product. The single method checks the shared connection,
 * the process bitness, the product code and type, and the file. It reads lines with four fields
 * and a positive amount into four parallel lists and runs one array-bound UPDATE inside a
 * transaction. It then fills a fresh DataTable from a two-level grouped query, commits, closes and
 * returns it. Every failure sets gcErrormessage on the shared ldclasslibrary object and returns
 * null, and the finally block disposes and nulls its adapter and connection on every exit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Microsoft.Win32;
using System.IO.Compression;
using BLL;
using Microsoft.VisualBasic;

namespace sebimtf
{
    public partial class Sebimtfdetails : BllDisposable
    {
        /// <summary>
        /// Returns the summary table, or null with gcErrormessage set. tnProductcode must be
        /// nonzero and tcProducttype must trim to "0"; that trimmed value is also bound as
        /// SchemeType in both the UPDATE and the summary query. The connection in loLdcommon must
        /// already be open, and it is disposed and nulled when the method returns.
        /// </summary>
        public DataTable SebimtfBonusrefresh(Ldcommon.ldclasslibrary loLdcommon, string tcFiletoImport,
            string tcProducttype, int tnProductcode)
        {
            // Declared outside the try so the catch block can pass the last statement built to the
            // error log.
            string strSQL = string.Empty;
            // Stays null until the update stage, so failures before BeginTransaction skip the
            // rollback in the catch block.
            OracleTransaction oDBTrans = null;
            // Index i in this list and the next three lists describes one import line. They must
            // stay equal in length because ArrayBindCount is taken from this list's count.
            List<string> upd_Undertakingno = new List<string>();
            List<string> upd_Sebimname = new List<string>();
            List<string> upd_SebimCMPeriodTitle = new List<string>();
            List<double> upd_Bonusamount = new List<double>();
            // First holds the rows with no bonus yet, then is replaced by the summary table that
            // is returned.
            DataTable moDttemp = new DataTable();

            try
            {
                // The method never opens the connection itself. A closed connection ends the call
                // at once, and the finally block still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
#pragma warning disable format
                    loLdcommon.gcErrormessage = "1: " + Localization.errorGLStrings["E_DBNOTCONNECTED"];
#pragma warning restore format
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS is rejected. On a 32-bit OS this check
                // passes.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!(Environment.Is64BitProcess))
                    {
#pragma warning disable format
                        loLdcommon.gcErrormessage = "205: " + Localization.errorGLStrings["E_SQLXMLNOT64BIT"];
#pragma warning restore format
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }

                if (tnProductcode == 0)
                {
#pragma warning disable format
                    loLdcommon.gcErrormessage = "326: " + Localization.errorGLStrings["E_INVALIDPRODUCTTYPECODE"]; // Geçersiz ürün kodu
#pragma warning restore format
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // Trimming lets " 0 " pass while "1" fails. A null tcProducttype throws in Trim,
                // and the catch block reports that as an error.
                if (tcProducttype.Trim() != "0")
                {
#pragma warning disable format
                    loLdcommon.gcErrormessage = "473: " + Localization.errorGLStrings["E_BONUSONLYALLOWED"];
#pragma warning restore format
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // The error text places the missing path between two localized fragments. A null
                // or empty path also fails here.
                if (File.Exists(tcFiletoImport) == false)
                {
#pragma warning disable format
                    loLdcommon.gcErrormessage =
                        "499261: " + Localization.errorGLStrings["E_FILENOTFOUND"] + tcFiletoImport + Localization.errorGLStrings["E_DIRECTORYFORMAT"]; // Dosya bulunamadı
#pragma warning restore format
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                upd_Undertakingno = new List<string>();
                upd_Sebimname = new List<string>();
                upd_SebimCMPeriodTitle = new List<string>();
                upd_Bonusamount = new List<double>();
                moDttemp = new DataTable();
                // Loads scheme rows that have no bonus yet (bonusamount = 0) and have both CM
                // titles set. The rows are kept in moDttemp until the summary query fills a fresh
                // table.
                strSQL = "SELECT schemetype,undertakingno,sebimname,sebimcmtitle,sebimcmperiodtitle FROM sebimdetails ";
                strSQL = strSQL + "WHERE productcode =:ProductCode ";
                strSQL = strSQL + "AND firmnumber =:FirmNumber ";
                strSQL = strSQL + "AND bonusamount = 0 ";
                strSQL = strSQL + "AND sebimcmtitle IS NOT NULL ";
                strSQL = strSQL + "AND sebimcmperiodtitle IS NOT NULL ";
                loLdcommon.moDataadapter = new OracleDataAdapter(strSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("ProductCode", tnProductcode);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("FirmNumber", loLdcommon.gcFirmnumber);
                // The connection is already open, so Fill leaves it open for the transaction that
                // follows.
                int existingCount = loLdcommon.moDataadapter.Fill(moDttemp);
                // File.OpenText reads the file as UTF-8 text.
                var tempStream = File.OpenText(tcFiletoImport);
                while (tempStream.Peek() != -1)
                {
                    // Empty trailing fields count in the split. "A|B|C|12.5" gives four parts, but
                    // "A|B|C|12.5|" gives five and is skipped.
                    string[] importfilelineSplit = tempStream.ReadLine().Split('|');
                    // Lines with any other field count are skipped silently, so headers and blank
                    // lines need no special handling.
                    if (importfilelineSplit.Length == 4)
                    {
                        // A blank or non-numeric amount throws FormatException, which ends the
                        // import through the catch block before anything is written. Zero and
                        // negative amounts are skipped, so such lines leave existing bonuses
                        // untouched.
                        if (Convert.ToDouble(importfilelineSplit[3], CultureInfo.InvariantCulture) > 0)
                        {
                            // The fields are stored exactly as read, without trimming. Spaces
                            // around a key become part of the value that the UPDATE matches.
                            upd_Undertakingno.Add(importfilelineSplit[0]);
                            upd_Sebimname.Add(importfilelineSplit[1]);
                            upd_SebimCMPeriodTitle.Add(importfilelineSplit[2]);
#pragma warning disable format
                            upd_Bonusamount.Add(Convert.ToDouble(importfilelineSplit[3], CultureInfo.InvariantCulture));
#pragma warning restore format
                        }
                    }
                }

                if (tempStream != null)
                {
                    tempStream.Close();
                }

                // Nothing qualified, so no transaction has started and the database is unchanged.
                if (upd_Undertakingno.Count == 0)
                {
#pragma warning disable format
                    loLdcommon.gcErrormessage = "194468: " + Localization.errorGLStrings["K_NO_VALID_BONUS_RECORD"];
#pragma warning restore format
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    moDttemp?.Dispose();
                    moDttemp = null;
                    return null;
                }

                // The transaction starts only after the input has been read and checked. The
                // summary select later runs on this same connection, so it sees the updates before
                // they are committed.
                oDBTrans = loLdcommon.gcConn.BeginTransaction();
                var oDBComUpdate = loLdcommon.gcConn.CreateCommand();
                oDBComUpdate.Transaction = oDBTrans;
                var pUndertakingno = new OracleParameter(":pUndertakingno", OracleDbType.Char, 10, ParameterDirection.Input);
                var pSebimname = new OracleParameter(":pSebimname", OracleDbType.Char, 10, ParameterDirection.Input);
                var pSebimCMPeriodTitle = new OracleParameter(":pSebimCMPeriodTitle", OracleDbType.Char, 12, ParameterDirection.Input);
                // Double matches the values parsed from the file. No size is needed, unlike the
                // three Char keys above.
                var pBonusamount = new OracleParameter(":pBonusamount", OracleDbType.Double);
               
                // Rows are matched by product, firm, scheme type and the three keys from the file.
                // Unlike the first SELECT, there is no bonusamount = 0 condition, so rows that
                // already have a bonus are overwritten. A line that matches no row changes nothing
                // and raises no error, and a line that matches several rows updates them all.
                strSQL = "UPDATE sebimdetails SET bonusamount =:pBonusamount ";
                strSQL = strSQL + "WHERE productcode =:ProductCode ";
                strSQL = strSQL + "AND undertakingno =:pUndertakingno ";
                strSQL = strSQL + "AND sebimname =:pSebimname ";
                strSQL = strSQL + "AND SEBIMCMPERIODTITLE =:pSebimCMPeriodTitle ";
                strSQL = strSQL + "AND firmnumber =:FirmNumber ";
                strSQL = strSQL + "AND schemetype =:SchemeType";
                oDBComUpdate.CommandText = strSQL;
                oDBComUpdate.CommandType = CommandType.Text;
                // The parameters are added in a different order from their placeholders in the
                // SQL, so positional binding would pair values with the wrong columns.
                oDBComUpdate.BindByName = true;

             
                    // Array binding runs the UPDATE once per element in a single round trip.
                    // ArrayBindCount must equal the length of every bound array. With 3 valid
                    // lines, the count is 3 and each of the seven arrays holds 3 values.
                    oDBComUpdate.ArrayBindCount = Convert.ToInt32(upd_Undertakingno.Count());
                    pUndertakingno.Value = (upd_Undertakingno.ToArray());
                    pSebimname.Value = (upd_Sebimname.ToArray());
                    pSebimCMPeriodTitle.Value = (upd_SebimCMPeriodTitle.ToArray());
                    pBonusamount.Value = (upd_Bonusamount.ToArray());
               
                // Makes sure no parameters remain before the seven arrays are added.
                oDBComUpdate.Parameters?.Clear();
                oDBComUpdate.Parameters.Add(pUndertakingno);
                oDBComUpdate.Parameters.Add(pSebimname);
                oDBComUpdate.Parameters.Add(pSebimCMPeriodTitle);
                oDBComUpdate.Parameters.Add(pBonusamount);
                // Once ArrayBindCount is set, every parameter must be an array of that length, so
                // each constant is repeated. With 3 lines, ProductCode is bound as [code, code,
                // code].
                oDBComUpdate.Parameters.Add("ProductCode", Enumerable.Repeat(tnProductcode, upd_Undertakingno.Count).ToArray());
                oDBComUpdate.Parameters.Add("FirmNumber", Enumerable.Repeat(loLdcommon.gcFirmnumber, upd_Undertakingno.Count).ToArray());
                // After the check above, this value is always "0".
                oDBComUpdate.Parameters.Add("SchemeType", Enumerable.Repeat(tcProducttype.Trim(), upd_Undertakingno.Count).ToArray());
                // Executes the UPDATE once for every array element. The number of affected rows is
                // not checked, and a database error goes to the catch block, which rolls back.
                oDBComUpdate.ExecuteNonQuery();
                // Summary query in two stages. The inner select groups per scheme-detail row and
                // sums the amounts and unit transfers. The outer select groups again by the report columns and
                // sums the amounts, giving one row per fund, report period and switch date. ORDER
                // BY uses only the GROUP_ aliases, so row order within equal groups is not fixed.
                strSQL = "";
                strSQL = strSQL + "SELECT ";
                strSQL = strSQL + "   GROUP_1 PRODUCTTYPE, ";
                strSQL = strSQL + "GROUP_2 COMPANYCODE, ";
                strSQL = strSQL + "GROUP_3 COMPANYNAME, ";
                strSQL = strSQL + "SEBIMNAME, ";
                strSQL = strSQL + "GROUP_4 DURATION, ";
                strSQL = strSQL + "GROUP_5, ";
                strSQL = strSQL + "GROUP_6 SWITCHDATE, ";
                strSQL = strSQL + "SUM (BUY_INVESTAMOUNT) BUY_INVESTAMOUNT, ";
                strSQL = strSQL + "SUM (SELL_INVESTAMOUNT) SELL_INVESTAMOUNT, ";
                strSQL = strSQL + "SUM (REDEMPTION_TLAMOUNT) REDEMPTION_TLAMOUNT, ";
                strSQL = strSQL + "SUM (TLAMOUNT) TLAMOUNT, ";
                strSQL = strSQL + "sum(allocationbonus) allocationbonus, ";
                strSQL = strSQL + "sum(pcdbonus) pcdbonus, ";
                strSQL = strSQL + "sum(transferbonus)transferbonus, ";
                strSQL = strSQL + "sum(switchingbonus)switchingbonus, ";
                strSQL = strSQL + "sum(bonusamount)bonusamount, ";
                strSQL = strSQL + "GROUP_7, ";
                strSQL = strSQL + "sum(totalbonusbuytlamount) totalbonus, ";
                strSQL = strSQL + "sum(totalbuytlamount) buytl, ";
                strSQL = strSQL + "sum(totalsellstlamount) selltl, ";
                strSQL = strSQL + "SUM (unittransfer) unittransfer, ";
                strSQL = strSQL + "SUM (transferredto) transferredto, ";
                strSQL = strSQL + "SUM (transferredfrom) transferredfrom, ";
                strSQL = strSQL + "sebimpurchasebonus, ";
                strSQL = strSQL + "sebimsalesbonus, ";
                strSQL = strSQL + "sebimtransferbonus, ";
                strSQL = strSQL + "UNDERTAKINGCODE, ";
                strSQL = strSQL + "UNDERTAKINGTITLE, ";
                strSQL = strSQL + "sebimasset, ";
                strSQL = strSQL + "sebimsubasset, ";
                strSQL = strSQL + "sebimtitle, ";
                strSQL = strSQL + "sebimcmtitle, ";
                strSQL = strSQL + "sebimcmperiodtitle, ";
                strSQL = strSQL + "schemebasetype, ";
                strSQL = strSQL + "investmentstyle, ";
                strSQL = strSQL + "exchangemarkettype ";
                strSQL = strSQL + "FROM ( ";
                strSQL = strSQL + " SELECT ";
                strSQL = strSQL + "    sd.productcode, ";
#pragma warning disable format
                strSQL = strSQL + "    RTRIM(sd.schemetype) AS GROUP_1, ";
                strSQL = strSQL + "    RTRIM(fu.undertakingno) AS GROUP_2, ";
                strSQL = strSQL + "    FK_CONVERT_TO_TURKISH(fu.firmname) AS GROUP_3, ";
                strSQL = strSQL + "   RTRIM(dq.sebimname) AS sebimname, ";
                strSQL = strSQL + "   RTRIM(lr.reporttitle) AS GROUP_4, ";
                strSQL = strSQL + "   RTRIM(bc.assetmanagementreporttitle) AS GROUP_5, ";
                strSQL = strSQL + "   RTRIM(ad.assetmanagementdetailtitle) AS GROUP_6, ";
                strSQL = strSQL + "   RTRIM(dq.switchdate) AS GROUP_7, 	";
#pragma warning restore format
                strSQL = strSQL + "   sd.allocationbonus, ";
                strSQL = strSQL + "   sd.pcdbonus, ";
                strSQL = strSQL + "   sd.transferbonus, ";
                strSQL = strSQL + "   sd.switchingbonus, ";
                strSQL = strSQL + "   sd.bonusamount, ";
                strSQL = strSQL + "   sd.totalbonusbuytlamount, ";
                strSQL = strSQL + "   sd.totalbuytlamount, ";
                strSQL = strSQL + "   sd.totalsellstlamount, ";
                strSQL = strSQL + "   sd.sebimpurchasebonus, ";
                strSQL = strSQL + "   sd.sebimsalesbonus, ";
                strSQL = strSQL + "   sd.sebimtransferbonus, ";
                strSQL = strSQL + "   tu.undertakingcode, ";
                strSQL = strSQL + "   nu.undertakingname AS UNDERTAKINGTITLE, ";
                strSQL = strSQL + "   ta.assetcode AS SEBIMASSET, ";
                strSQL = strSQL + "   ts.sebimsubassetcode AS SEBIMSUBASSET, ";
                strSQL = strSQL + "   sd.sebimcode AS SEBIMTITLE, ";
                strSQL = strSQL + "be.assetmanagementreportcode As SEBIMCMTITLE, ";
                strSQL = strSQL + "lr.reportcode AS SEBIMCMPERIODTITLE, ";
                strSQL = strSQL + "dq.schemebasetype AS schemebasetype, ";
                strSQL = strSQL + "dq.investmentstyle AS investmentstyle, ";
                strSQL = strSQL + "dq.exchangemarkettype AS exchangemarkettype, ";
                strSQL = strSQL + "SUM (sd.buy_investamount) buy_investamount, SUM (sd.sell_investamount) sell_investamount, ";
                strSQL = strSQL + "SUM (sd.redemption_tlamount) redemption_tlamount, SUM (sd.tlamount) tlamount, ";
                strSQL = strSQL + "SUM (sd.unittransfer) unittransfer, ";
                strSQL = strSQL + "SUM (unittransferto) transferredto, ";
                strSQL = strSQL + "SUM (unittransferfrom) transferredfrom ";
             
                strSQL = strSQL + " FROM sebimdetails sd ";
                strSQL = strSQL + " INNER JOIN fundunion fu ";
                strSQL = strSQL + " ON sd.firmnumber = fu.firmnumber ";
                // dq pairs system parameters with scheme details for the same firm and product. It
                // keeps the pairs whose parameter begin date falls on or before switchdate, which
                // is parsed as YYYYMMDD, so switchdate must be in that format or TO_DATE raises an
                // error. Its GROUP BY collapses repeats caused by several matching parameter rows.
                strSQL = strSQL + " INNER JOIN (SELECT nvl(sd.NEWSCHEMECLEARINGRETURNREPORT, '') ";
                strSQL = strSQL + "AS NEWSCHEMECLEARINGRETURNREPORT, sebimname, schemetype, switchdate, schemebasetype, investmentstyle, exchangemarkettype ";
                strSQL = strSQL + "FROM systemparameter sp ";
                strSQL = strSQL + "INNER JOIN sebimdetails sd ";
                strSQL = strSQL + "ON sp.firmnumber = sd.firmnumber ";
                strSQL = strSQL + "AND sd.productcode = :ProductCode ";
                strSQL = strSQL + "AND sp.parameterdatabegda <= TO_DATE(sd.switchdate,'YYYYMMDD') ";
                strSQL = strSQL + "AND sp.parameterdateendda = '99991231'  ";
                strSQL = strSQL + "GROUP BY sd.NEWSCHEMECLEARINGRETURNREPORT, sebimname, schemetype, switchdate, schemebasetype, investmentstyle, exchangemarkettype ";
                strSQL = strSQL + ") dq ";
                strSQL = strSQL + "ON dq.schemetype = sd.schemetype  ";
                strSQL = strSQL + "AND dq.sebimname = sd.sebimname ";
                strSQL = strSQL + "AND dq.switchdate = sd.switchdate ";
                // The outer joins keep a scheme row even when a lookup has no match, and the
                // columns from that lookup come back null.
                strSQL = strSQL + "LEFT OUTER JOIN masterassetmanagementdetail am ";
                strSQL = strSQL + "ON dq.NEWSCHEMECLEARINGRETURNREPORT = am.assetmanagementdetailcode ";
                strSQL = strSQL + "AND am.firmnumber = :FirmNumber ";
                strSQL = strSQL + "AND am.parameterdateendda = TO_DATE('99991231', 'yyyymmdd') ";
                strSQL = strSQL + "LEFT OUTER JOIN assetmanagementdetail ad  ";
                strSQL = strSQL + "ON dq.NEWSCHEMECLEARINGRETURNREPORT = ad.assetmanagementdetailcode ";
                strSQL = strSQL + "AND ad.firmnumber = :FirmNumber ";
                strSQL = strSQL + "LEFT OUTER JOIN systemparameter sp ";
                strSQL = strSQL + "ON am.assetmanagementreportcode = sp.parametervalue ";
                strSQL = strSQL + "AND sp.firmnumber = :FirmNumber ";
                strSQL = strSQL + "AND sp.parametercode = 'CMCODE' ";
                strSQL = strSQL + "AND sp.parametergroupcode = 'TEFAS' ";
                strSQL = strSQL + "LEFT OUTER JOIN assetreport rc ";
                strSQL = strSQL + "ON am.assetmanagementreportcode = rc.assetreportcode ";
                strSQL = strSQL + "AND rc.firmnumber = :FirmNumber ";
                strSQL = strSQL + "LEFT OUTER JOIN assetreportperiod rp ";
                strSQL = strSQL + "ON am.assetmanagementreportcode = rp.assetperiodreportcode ";
                strSQL = strSQL + "AND am.periodreportcode = rp.periodreportcode ";
                strSQL = strSQL + "AND rp.firmnumber = :FirmNumber ";
                strSQL = strSQL + "LEFT OUTER JOIN periodreport lr ";
                strSQL = strSQL + "ON am.periodreportcode = lr.periodreportcode ";
                strSQL = strSQL + "AND am.firmnumber = lr.firmnumber ";
                strSQL = strSQL + "LEFT OUTER JOIN assetmanagementreport bc ";
                strSQL = strSQL + "ON rp.periodreportcode = bc.periodreportcode ";
                strSQL = strSQL + "AND am.assetmanagementreportcode = bc.assetmanagementreportcode ";
                strSQL = strSQL + "AND bc.firmnumber = :FirmNumber ";
                strSQL = strSQL + "LEFT OUTER JOIN branchcode be ";
                strSQL = strSQL + "ON bc.branchcode= be.branchcode ";
                strSQL = strSQL + "AND be.firmnumber = :FirmNumber ";
                strSQL = strSQL + "AND be.assetmanagementreportcode= 010 ";
                // This inner join drops scheme rows whose undertaking has no title row for the
                // firm.
                strSQL = strSQL + "INNER JOIN titleundertaking tu ";
                strSQL = strSQL + "ON fu.undertakingno = tu.undertakingno ";
                strSQL = strSQL + "AND tu.firmnumber = :FirmNumber ";
                strSQL = strSQL + "LEFT OUTER JOIN nameundertaking nu ";
                strSQL = strSQL + "ON tu.undertakingcode = nu.undertakingcode ";
                strSQL = strSQL + "AND nu.firmnumber = :FirmNumber ";
                strSQL = strSQL + "LEFT OUTER JOIN titleasset ta ";
                strSQL = strSQL + "ON sd.sebimasset = ta.assetno ";
                strSQL = strSQL + "LEFT OUTER JOIN titlesebimsubasset ts ";
                strSQL = strSQL + "ON sd.sebimsubasset = ts.sebimsubasset ";
                strSQL = strSQL + "AND ts.firmnumber = :FirmNumber ";
                // Only this product, firm and scheme type are summarised, including rows that the
                // import did not touch.
                strSQL = strSQL + "WHERE sd.productcode = :ProductCode ";
                strSQL = strSQL + "AND sd.firmnumber = :FirmNumber ";
#pragma warning disable format
                strSQL = strSQL + "AND sd.SCHEMETYPE =:SchemeType ";
                strSQL = strSQL + "GROUP BY ";
#pragma warning restore format
                // The bonus columns are grouped here rather than summed. Two otherwise identical
                // detail rows with bonus 100 and 150 stay as two inner rows and sum to 250 in the
                // outer stage. Two rows that both hold 100 collapse into one inner row, so the
                // outer sum is 100. Their buy_investamount values are still added together in this
                // stage.
                strSQL = strSQL + "sd.productcode, RTRIM (sd.schemetype), ";
                strSQL = strSQL + "RTRIM (fu.undertakingno), ";
                strSQL = strSQL + "FK_CONVERT_TO_TURKISH (fu.firmname), ";
                strSQL = strSQL + "RTRIM (dq.sebimname), ";
                strSQL = strSQL + "RTRIM (lr.reporttitle), ";
                strSQL = strSQL + "RTRIM (bc.assetmanagementreporttitle), ";
                strSQL = strSQL + "RTRIM (ad.assetmanagementdetailtitle), ";
                strSQL = strSQL + "RTRIM (dq.switchdate), ";
                strSQL = strSQL + "sd.allocationbonus, ";
                strSQL = strSQL + "sd.pcdbonus, ";
                strSQL = strSQL + "sd.transferbonus, ";
                strSQL = strSQL + "sd.switchingbonus, ";
                strSQL = strSQL + "sd.bonusamount, ";
                strSQL = strSQL + "sd.totalbonusbuytlamount, ";
                strSQL = strSQL + "sd.totalbuytlamount, ";
                strSQL = strSQL + "sd.totalsellstlamount, ";
                strSQL = strSQL + "sd.sebimpurchasebonus, ";
                strSQL = strSQL + "sd.sebimsalesbonus, ";
                strSQL = strSQL + "sd.sebimtransferbonus, ";
                strSQL = strSQL + "tu.undertakingcode, ";
                strSQL = strSQL + "nu.undertakingname, ";
                strSQL = strSQL + "ta.assetcode, ";
                strSQL = strSQL + "ts.sebimsubassetcode, ";
                strSQL = strSQL + "sd.sebimcode, ";
                strSQL = strSQL + "be.assetmanagementreportcode, ";
                strSQL = strSQL + "lr.reportcode, ";
                strSQL = strSQL + "dq.schemebasetype, ";
                strSQL = strSQL + "dq.investmentstyle, ";
                strSQL = strSQL + "dq.exchangemarkettype ";
                strSQL = strSQL + ") ";
                strSQL = strSQL + "GROUP BY ";
                strSQL = strSQL + "GROUP_1, ";
                strSQL = strSQL + "GROUP_2, ";
                strSQL = strSQL + "GROUP_3, ";
                strSQL = strSQL + "sebimname, ";
                strSQL = strSQL + "GROUP_4, ";
                strSQL = strSQL + "GROUP_5, ";
                strSQL = strSQL + "GROUP_6, ";
                strSQL = strSQL + "GROUP_7, ";
                strSQL = strSQL + "sebimpurchasebonus, ";
                strSQL = strSQL + "sebimsalesbonus, ";
                strSQL = strSQL + "sebimtransferbonus, ";
                strSQL = strSQL + "undertakingcode, ";
                strSQL = strSQL + "UNDERTAKINGTITLE, ";
                strSQL = strSQL + "sebimasset, ";
                strSQL = strSQL + "sebimsubasset, ";
                strSQL = strSQL + "sebimtitle, ";
                strSQL = strSQL + "sebimcmtitle, ";
                strSQL = strSQL + "sebimcmperiodtitle, ";
                strSQL = strSQL + "schemebasetype, ";
                strSQL = strSQL + "investmentstyle, ";
                strSQL = strSQL + "exchangemarkettype ";
                strSQL = strSQL + "ORDER BY ";
                strSQL = strSQL + "GROUP_1, ";
                strSQL = strSQL + "GROUP_2, ";
                strSQL = strSQL + "GROUP_3, ";
                strSQL = strSQL + "GROUP_4, ";
                strSQL = strSQL + "GROUP_5, ";
                strSQL = strSQL + "GROUP_6, ";
                strSQL = strSQL + "GROUP_7 ";
                loLdcommon.moDataadapter = new OracleDataAdapter(strSQL, loLdcommon.gcConn);
                var odbselectCmd = loLdcommon.moDataadapter.SelectCommand;
                // FirmNumber and ProductCode each appear several times in the text. Named binding
                // lets one parameter fill every occurrence, whatever order the parameters are
                // added in.
                odbselectCmd.BindByName = true;
                odbselectCmd.Parameters.Add("FirmNumber", loLdcommon.gcFirmnumber);
                odbselectCmd.Parameters.Add("ProductCode", tnProductcode);
                odbselectCmd.Parameters.Add("SchemeType", tcProducttype.Trim());
                // The summary fills a fresh table, so the caller gets the summary rows alone.
                int rowsCount = loLdcommon.moDataadapter.Fill(moDttemp = new DataTable());
                // An empty summary is reported as having no valid bonus record. The bonus updates
                // are still committed before the connection closes, even though the caller
                // receives null.
                if (moDttemp.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "194468: " + Localization.errorGLStrings["K_NO_VALID_BONUS_RECORD"];
                    oDBTrans.Commit();
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    // Releases the empty summary table, the transaction and the command before
                    // returning null. The finally block still handles the adapter and the
                    // connection.
                    moDttemp?.Dispose();
                    moDttemp = null;
                    oDBTrans?.Dispose();
                    oDBTrans = null;
                    oDBComUpdate?.Dispose();
                    oDBComUpdate = null;
                    return null;
                }

                // Reached only when the summary has rows. The commit makes the bonus updates
                // permanent before the connection is closed.
                oDBTrans.Commit();
                oDBTrans?.Dispose();
                oDBTrans = null;
                oDBComUpdate?.Dispose();
                oDBComUpdate = null;
               
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The table was filled in memory, so it stays usable after the finally block
                // disposes the connection. The caller owns it.
                return moDttemp;
            }
            catch (Exception ex)
            {
                int getlinestemp = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line [0-9]"))
                {
                    if (Conversion.Val(Regex.Match(ex.StackTrace, @":line [0-9]").Index) > 0)
                    {
                        getlinestemp = (int)Conversion.Val(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6));
                    }
                }

                // The message combines a localized prefix, the exception text, the method name and
                // the extracted line number.
                loLdcommon.gcErrormessage =
#pragma warning disable format
                    Localization.errorGLStrings["E_SEBIMTFFILEREADERROR"] + ex.Message + Environment.NewLine +
#pragma warning restore format
#pragma warning disable format
                    Localization.errorGLStrings["K_FUNCTION"] + MethodBase.GetCurrentMethod().Name +
#pragma warning restore format
                        Localization.errorGLStrings["K_LINE"] + getlinestemp.ToString();
                // oDBTrans is null before BeginTransaction and again after commit-and-dispose, so
                // the rollback runs only for a transaction that is still pending.
                if (oDBTrans?.Connection != null)
                {
                    oDBTrans.Rollback();
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The error log receives the method name, the stack trace, the composed message,
                // the firm, the user id joined with the login IP address, and the last SQL text
                // built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace,
                    loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
                    loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, strSQL);
                return null;
            }
            finally
            {
                // Runs on every exit, including early returns and success. It leaves loLdcommon
                // without an adapter or a connection, so the caller must set up a new connection
                // before using it again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
