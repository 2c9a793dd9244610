/*
 * Reads share-quantity and closing-price rows from an XML file and applies them to pay-in records
 * in Oracle in one transaction, running each statement once per row through array binding.
 * Validation happens first, then every row is copied into parallel lists, where index k in each
 * list belongs to XML row k. The statements run in a fixed order: mark matching short-detail rows,
 * overwrite pay-in quantities and values where the stored quantity falls short, and, when
 * tnMultiexchange is 1, mark again and add BSE-priced values on top. The shared connection in
 * loLdcommon is disposed and set to null on every exit, so the caller must supply a fresh one
 * before the next call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace Mtfshortfall
{
    public partial class mtfshort : BLL.BllDisposable
    {
        /// <summary>
        /// Returns a success message, or null with loLdcommon.gcErrormessage set. It runs against
        /// the already open connection loLdcommon.gcConn and consumes it: the finally block
        /// disposes it whichever way the method ends.
        /// </summary>
        public string UpdateSebimtfpayindet(DateTime tdTransactiondate, string tcMTFShortXmlFile, ldclasslibrary loLdcommon, int tnMultiexchange)
        {
            // Holds the SQL text of each statement as it is built. It is not the value the method
            // returns.
            string lcreturn = string.Empty;
            // The command is created from the shared connection before any check runs. It is
            // reused for every statement below, and only its text and parameters change between
            // statements.
            OracleCommand loSqlCommand = loLdcommon.gcConn.CreateCommand();
            // Stays null until BeginTransaction. The catch block tests it, so a failure during
            // validation or XML loading has nothing to roll back.
            OracleTransaction loSqlTrns = null;

            /*Variable declaration starts here....*/
            DataTable ldBsmshortxml;
            // Parallel lists with one entry per XML row. Their initial values are replaced just
            // before the rows are read.
            List<string> lcTranstype = new List<string>();
            List<string> lcBeneficiaryAccno = new List<string>();
            List<string> lcIsinCode = new List<string>();
            List<Int64> lnDematshrqty = new List<Int64>();
            List<Int64> lnCollsecshrqty = new List<Int64>();
            List<Int64> lnFreeshrqty = new List<Int64>();
            List<Double> lnBsertefrmprice = new List<Double>();
            List<Int64> lnNewshrqty = new List<Int64>();
            List<Double> lnNewbseclosingprice = new List<Double>();
            List<Double> lnNewnseclosingprice = new List<Double>();
            List<Double> lnCollsecclosingprice = new List<Double>();
            List<Double> lnBsertetoprice = new List<Double>();
            /*Variable declaration ends here....*/

            try
            {
                // Each validation failure sets gcErrormessage and returns null. The finally block
                // still runs and disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection object does not exists";
                    return null;
                }
                /*added to check only 64bit application*/
                if (Environment.Is64BitOperatingSystem && (!Environment.Is64BitProcess))
                {
                    // Rejects a 32-bit process on a 64-bit operating system. On a 32-bit operating
                    // system the check passes.
                    loLdcommon.gcErrormessage = "Please execute this utilty from the 64 bit compatible environment.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                // A null or empty path is rejected here, before File.Exists, which would simply
                // return false for it.
                if (string.IsNullOrEmpty(tcMTFShortXmlFile))
                {
                    loLdcommon.gcErrormessage = "No MTF Short Xml File found to process.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                if (!File.Exists(tcMTFShortXmlFile))
                {

                    loLdcommon.gcErrormessage = "Mtf Short xml file " + tcMTFShortXmlFile.Trim() + " does not exists.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                // An empty DataTable does not infer a schema from plain XML, so the file has to
                // carry an inline schema that defines the columns read below.
                ldBsmshortxml = new DataTable();
                ldBsmshortxml.ReadXml(tcMTFShortXmlFile);

                lcTranstype = new List<string>();
                lcBeneficiaryAccno = new List<string>();
                lcIsinCode = new List<string>();
                lnDematshrqty = new List<Int64>();
                lnCollsecshrqty = new List<Int64>();
                lnFreeshrqty = new List<Int64>();
                lnBsertefrmprice = new List<double>();
                lnNewshrqty = new List<long>();
                lnNewbseclosingprice = new List<double>();
                lnNewnseclosingprice = new List<double>();
                lnCollsecclosingprice = new List<double>();
                lnBsertetoprice = new List<double>();

                // The transaction begins before the rows are converted. A conversion failure in
                // the loop is caught and rolls back a transaction that has done no work yet.
                loSqlTrns = loLdcommon.gcConn.BeginTransaction();
                loSqlCommand.Transaction = loSqlTrns;

                for (int lni = 0; lni < ldBsmshortxml.Rows.Count; lni++)
                {
                    // PadRight only lengthens a value and never truncates it. For example, "00"
                    // becomes "00" followed by eight spaces, and a value already ten characters or
                    // longer is left unchanged.
                    lcTranstype.Add(Convert.ToString(ldBsmshortxml.Rows[lni]["Transtype"]).PadRight(10, ' '));
                    lcBeneficiaryAccno.Add(Convert.ToString(ldBsmshortxml.Rows[lni]["Beneficiaryaccno"]).PadRight(10, ' '));
                    // ISINs are padded to 4 characters here but to 10 in the multi-exchange loop.
                    // Any value of 4 or more characters passes through unchanged.
                    lcIsinCode.Add(Convert.ToString(ldBsmshortxml.Rows[lni]["Isincode"]).PadRight(4, ' '));
                    lnDematshrqty.Add(Convert.ToInt64(ldBsmshortxml.Rows[lni]["Dematshrqty"]));
                    lnCollsecshrqty.Add(Convert.ToInt64(ldBsmshortxml.Rows[lni]["Collsecshrqty"]));
                    lnFreeshrqty.Add(Convert.ToInt64(ldBsmshortxml.Rows[lni]["Freeshrqty"]));
                    lnBsertefrmprice.Add(Convert.ToDouble(ldBsmshortxml.Rows[lni]["Bsertefromprice"]));
                    lnNewshrqty.Add(Convert.ToInt64(ldBsmshortxml.Rows[lni]["Newshrqty"]));
                    lnNewbseclosingprice.Add(Convert.ToDouble(ldBsmshortxml.Rows[lni]["Newbseclosingprice"]));
                    lnNewnseclosingprice.Add(Convert.ToDouble(ldBsmshortxml.Rows[lni]["Newnseclosingprice"]));
                    lnCollsecclosingprice.Add(Convert.ToDouble(ldBsmshortxml.Rows[lni]["Collsecclosingprice"]));
                    lnBsertetoprice.Add(Convert.ToDouble(ldBsmshortxml.Rows[lni]["Bsertetoprice"]));
                }

                // With BindByName, parameters match placeholders by name, so the order in which
                // they are added does not matter. This also lets one parameter fill every
                // occurrence of its placeholder.
                loSqlCommand.BindByName = true;
                loSqlCommand.CommandType = CommandType.Text;

                // An XML file with no rows skips every statement and never calls Commit, yet the
                // method still returns the success message.
                if (lcTranstype.Count > 0)
                {
                    // Each parameter object is created once and reused by every statement below;
                    // only its Value array is reassigned. A size is given only for the three key
                    // parameters.
                    OracleParameter lcTranstypeParam = new OracleParameter("N_TRANSTYPE", OracleDbType.Char, 10, System.Data.ParameterDirection.Input);
                    OracleParameter lcBeneficiaryAccnoParam = new OracleParameter("N_BENEACCNO", OracleDbType.Char, 10, System.Data.ParameterDirection.Input);
                    OracleParameter lcIsinCodeParam = new OracleParameter("N_ISINCODE", OracleDbType.Char, 10, System.Data.ParameterDirection.Input);
                    OracleParameter lnDematshrqtyParam = new OracleParameter("N_DMATSHARE", OracleDbType.NChar, System.Data.ParameterDirection.Input);
                    OracleParameter lnCollsecshrqtyParam = new OracleParameter("N_COLLSECSHARE", OracleDbType.NChar, System.Data.ParameterDirection.Input);
                    OracleParameter lnFreeshrqtyParam = new OracleParameter("N_FREESHARE", OracleDbType.NChar, System.Data.ParameterDirection.Input);
                    OracleParameter lcBsertefrmpriceParam = new OracleParameter("N_BSERATEFROMPRICE", OracleDbType.Double, System.Data.ParameterDirection.Input);
                    OracleParameter lcNewshrqtyParam = new OracleParameter("N_NEWSHARE", OracleDbType.NChar, System.Data.ParameterDirection.Input);
                    OracleParameter lcNewbseclosingpriceParam = new OracleParameter("N_NEWBSECLOSINGPRICE", OracleDbType.Double, System.Data.ParameterDirection.Input);
                    OracleParameter lcNewnseclosingpriceParam = new OracleParameter("N_NEWNSECLOSINGPRICE", OracleDbType.Double, System.Data.ParameterDirection.Input);
                    OracleParameter lcCollsecclosingpriceParam = new OracleParameter("N_NEWCOLLSECCLOSINGPRICE", OracleDbType.Double, System.Data.ParameterDirection.Input);
                    OracleParameter lcBsertetopriceParam = new OracleParameter("N_BSERATETOPRICE", OracleDbType.Double, System.Data.ParameterDirection.Input);
                    OracleParameter lcFirmnumberParam = new OracleParameter("N_FIRMNUMBER", OracleDbType.Char, System.Data.ParameterDirection.Input);

                    lcreturn = "";
                    // First statement: set group_aggregate to 1 on the short-detail rows that
                    // match the same account, firm, ISIN and type for NSE with routputcount = 2.
                    // This table names its exchange column ISINEXCHG.
                    lcreturn = lcreturn + " UPDATE SETTINFO.SEBIMTFSHORTDET_ARRAY SET group_aggregate=1 ";
                    lcreturn = lcreturn + " WHERE";
                    lcreturn = lcreturn + " BENEACCNO in(:N_BENEACCNO)";
                    lcreturn = lcreturn + " AND FIRMNUMBER=:N_FIRMNUMBER";
                    lcreturn = lcreturn + " AND ISINCODE in (:N_ISINCODE)";
                    lcreturn = lcreturn + " AND ISINEXCHG='NSE'";
                    // The date is embedded as a literal in day, three-letter English month,
                    // four-digit year form, using the invariant culture. Whether it matches
                    // TRANSDATE depends on how the database converts that string.
                    lcreturn = lcreturn + " AND TRANSDATE='" + tdTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    lcreturn = lcreturn + " AND TRANSTYPE in (:N_TRANSTYPE)";
                    lcreturn = lcreturn + " AND routputcount = 2";
                    loSqlCommand.CommandText = lcreturn;

                    // Array binding runs the statement once per element. With 3 XML rows it runs 3
                    // times, and run k uses element k of every bound array, so every array must
                    // hold exactly that many values.
                    loSqlCommand.ArrayBindCount = Convert.ToInt32(lcTranstype.Count);
                    loSqlCommand.Parameters.Clear();
                    lcTranstypeParam.Value = lcTranstype.ToArray();
                    lcBeneficiaryAccnoParam.Value = lcBeneficiaryAccno.ToArray();
                    lcIsinCodeParam.Value = lcIsinCode.ToArray();
                    // The firm number is the same for every run, but array binding needs one value
                    // per run, so it is repeated once per XML row.
                    lcFirmnumberParam.Value = Enumerable.Repeat(Convert.ToString(loLdcommon.gcFirmnumber), lcTranstype.Count).ToArray();

                    loSqlCommand.Parameters.Add(lcTranstypeParam);
                    loSqlCommand.Parameters.Add(lcBeneficiaryAccnoParam);
                    loSqlCommand.Parameters.Add(lcIsinCodeParam);
                    loSqlCommand.Parameters.Add(lcFirmnumberParam);
                    // With array binding, ExecuteNonQuery reports the rows affected summed over
                    // all runs.
                    var lnExecult1 = loSqlCommand.ExecuteNonQuery();

                    lcreturn = "";
                    // Second statement: overwrite the pay-in quantities, the rates and the two
                    // derived values, but only on rows that meet the shortfall test in the WHERE
                    // clause.
                    lcreturn = lcreturn + " UPDATE SETTINFO.SEBIMTFPAYINDET SET";
                    lcreturn = lcreturn + " DMATSHARE = :N_DMATSHARE,";
                    lcreturn = lcreturn + " FREESHARE = :N_FREESHARE,";
                    lcreturn = lcreturn + " COLLSECSHARE = :N_COLLSECSHARE,";
                    // SECURITIESVALUE becomes the new quantity times the closing price chosen by
                    // the row's ISINEXCH. For example, 100 shares at an NSE price of 250.5 gives
                    // 25050. An ISINEXCH other than BSE or NSE leaves the CASE null.
                    lcreturn = lcreturn + " SECURITIESVALUE = (:N_NEWSHARE * case when isinexch='BSE' then :N_NEWBSECLOSINGPRICE when isinexch='NSE' then :N_NEWNSECLOSINGPRICE end),";
                    // :N_COLLSECSHARE appears both here and in the SET above it. Binding by name
                    // lets the single parameter fill both places.
                    lcreturn = lcreturn + " NSECOLLVALUE = (:N_COLLSECSHARE * :N_NEWCOLLSECCLOSINGPRICE),";
                    lcreturn = lcreturn + " BSERATE  = :N_BSERATEFROMPRICE, BSERATETO = :N_BSERATETOPRICE";
                    lcreturn = lcreturn + "  WHERE";
                    lcreturn = lcreturn + " BENEACCNO in(:N_BENEACCNO)";
                    lcreturn = lcreturn + " AND FIRMNUMBER=:N_FIRMNUMBER";
                    lcreturn = lcreturn + " AND ISINCODE in (:N_ISINCODE)";
                    lcreturn = lcreturn + " AND ISINEXCH='NSE'";
                    lcreturn = lcreturn + " AND TRANSDATE='" + tdTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    // Type '00' rows are updated only when the stored demat plus free quantity,
                    // with nulls counted as 0, is below the incoming demat quantity. For example,
                    // stored 40 + 30 = 70 against 100 is updated, but 70 against 70 is not.
                    lcreturn = lcreturn + "  AND ((transtype ='00' AND NVL(DMATSHARE,0) + NVL(FREESHARE,0) < :N_DMATSHARE)";
                    // Type '02' rows compare the result of getmtfcollqty with the incoming
                    // collateral quantity. The outer parentheses make the transtype filter apply
                    // to both branches, so rows of any other type never match.
                    lcreturn = lcreturn + " OR  (transtype ='02' AND getmtfcollqty(clientcode,firmnumber,isincode,isinexch,transdate,0) < :N_COLLSECSHARE))";
                    lcreturn = lcreturn + " AND transtype in (:N_TRANSTYPE)";

                    loSqlCommand.CommandText = lcreturn;

                    // The parameters are cleared and re-added so the collection holds exactly the
                    // placeholders of this text, each with freshly built arrays of the current
                    // length.
                    loSqlCommand.ArrayBindCount = Convert.ToInt32(lcTranstype.Count);
                    loSqlCommand.Parameters.Clear();
                    lcTranstypeParam.Value = lcTranstype.ToArray();
                    lcBeneficiaryAccnoParam.Value = lcBeneficiaryAccno.ToArray();
                    lcIsinCodeParam.Value = lcIsinCode.ToArray();
                    lnDematshrqtyParam.Value = lnDematshrqty.ToArray();
                    lnCollsecshrqtyParam.Value = lnCollsecshrqty.ToArray();
                    lnFreeshrqtyParam.Value = lnFreeshrqty.ToArray();
                    lcBsertefrmpriceParam.Value = lnBsertefrmprice.ToArray();
                    lcNewshrqtyParam.Value = lnNewshrqty.ToArray();
                    lcNewbseclosingpriceParam.Value = lnNewbseclosingprice.ToArray();
                    lcNewnseclosingpriceParam.Value = lnNewnseclosingprice.ToArray();
                    lcCollsecclosingpriceParam.Value = lnCollsecclosingprice.ToArray();
                    lcBsertetopriceParam.Value = lnBsertetoprice.ToArray();
                    lcFirmnumberParam.Value = Enumerable.Repeat(Convert.ToString(loLdcommon.gcFirmnumber), lcTranstype.Count).ToArray();

                    loSqlCommand.Parameters.Add(lcTranstypeParam);
                    loSqlCommand.Parameters.Add(lcBeneficiaryAccnoParam);
                    loSqlCommand.Parameters.Add(lcIsinCodeParam);
                    loSqlCommand.Parameters.Add(lnDematshrqtyParam);
                    loSqlCommand.Parameters.Add(lnCollsecshrqtyParam);
                    loSqlCommand.Parameters.Add(lnFreeshrqtyParam);
                    loSqlCommand.Parameters.Add(lcBsertefrmpriceParam);
                    loSqlCommand.Parameters.Add(lcNewshrqtyParam);
                    loSqlCommand.Parameters.Add(lcNewbseclosingpriceParam);
                    loSqlCommand.Parameters.Add(lcNewnseclosingpriceParam);
                    loSqlCommand.Parameters.Add(lcCollsecclosingpriceParam);
                    loSqlCommand.Parameters.Add(lcBsertetopriceParam);
                    loSqlCommand.Parameters.Add(lcFirmnumberParam);

                    var lcexecl2ult = loSqlCommand.ExecuteNonQuery();

                    //Multiclientcode
                    if (tnMultiexchange == 1)
                    {
                        // Only five lists are rebuilt. From here lnDematshrqty holds either a
                        // demat or a free quantity, and lnNewnseclosingprice holds the BSE closing
                        // price.
                        lcTranstype = new List<string>();
                        lcBeneficiaryAccno = new List<string>();
                        lcIsinCode = new List<string>();
                        lnDematshrqty = new List<Int64>();
                        lnNewnseclosingprice = new List<Double>();

                        // Each XML row yields zero, one or two entries: one for a nonzero demat
                        // quantity and one for a nonzero free quantity. The BSECLOSINGPRICE column
                        // is read only in this loop, so the file needs it only when
                        // tnMultiexchange is 1.
                        for (int lni = 0; lni < ldBsmshortxml.Rows.Count; lni++)
                        {
                            // DataTable column lookup falls back to a case-insensitive match, so
                            // "DEMATSHRQTY" finds the column read above as "Dematshrqty".
                            if (Convert.ToDouble(ldBsmshortxml.Rows[lni]["DEMATSHRQTY"]) != 0)
                            {
                                lcTranstype.Add(Convert.ToString(ldBsmshortxml.Rows[lni]["Transtype"]).PadRight(10, ' '));
                                lcBeneficiaryAccno.Add(Convert.ToString(ldBsmshortxml.Rows[lni]["Beneficiaryaccno"]).PadRight(10, ' '));
                                lcIsinCode.Add(Convert.ToString(ldBsmshortxml.Rows[lni]["Isincode"]).PadRight(10, ' '));
                                lnDematshrqty.Add(Convert.ToInt64(ldBsmshortxml.Rows[lni]["DEMATSHRQTY"]));
                                lnNewnseclosingprice.Add(Convert.ToDouble(ldBsmshortxml.Rows[lni]["BSECLOSINGPRICE"]));
                            }
                            // A row with demat 100, free 50 and BSE price 250 produces two entries
                            // for the same key. The later update then adds 25000 and 12500, which
                            // is 37500 in total.
                            if (Convert.ToDouble(ldBsmshortxml.Rows[lni]["FREESHRQTY"]) != 0)
                            {
                                lcTranstype.Add(Convert.ToString(ldBsmshortxml.Rows[lni]["Transtype"]).PadRight(10, ' '));
                                lcBeneficiaryAccno.Add(Convert.ToString(ldBsmshortxml.Rows[lni]["Beneficiaryaccno"]).PadRight(10, ' '));
                                lcIsinCode.Add(Convert.ToString(ldBsmshortxml.Rows[lni]["Isincode"]).PadRight(10, ' '));
                                lnDematshrqty.Add(Convert.ToInt64(ldBsmshortxml.Rows[lni]["FREESHRQTY"]));
                                lnNewnseclosingprice.Add(Convert.ToDouble(ldBsmshortxml.Rows[lni]["BSECLOSINGPRICE"]));
                            }

                        }

                        // When every row has both quantities at zero, the lists stay empty and
                        // this block is skipped.
                        if (lcTranstype.Count > 0)
                        {
                            lcreturn = "";
                            // The same marking statement runs again for the new entries. A key
                            // that appears twice just sets group_aggregate to 1 twice.
                            lcreturn = lcreturn + " UPDATE SETTINFO.SEBIMTFSHORTDET_ARRAY SET group_aggregate=1 ";
                            lcreturn = lcreturn + " WHERE";
                            lcreturn = lcreturn + " BENEACCNO in(:N_BENEACCNO)";
                            lcreturn = lcreturn + " AND FIRMNUMBER=:N_FIRMNUMBER";
                            lcreturn = lcreturn + " AND ISINCODE in (:N_ISINCODE)";
                            lcreturn = lcreturn + " AND ISINEXCHG='NSE'";
                            lcreturn = lcreturn + " AND TRANSDATE='" + tdTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                            lcreturn = lcreturn + " AND TRANSTYPE in (:N_TRANSTYPE)";
                            lcreturn = lcreturn + " AND routputcount = 2";
                            loSqlCommand.CommandText = lcreturn;

                            loSqlCommand.ArrayBindCount = Convert.ToInt32(lcTranstype.Count);
                            loSqlCommand.Parameters.Clear();
                            lcTranstypeParam.Value = lcTranstype.ToArray();
                            lcBeneficiaryAccnoParam.Value = lcBeneficiaryAccno.ToArray();
                            lcIsinCodeParam.Value = lcIsinCode.ToArray();
                            lcFirmnumberParam.Value = Enumerable.Repeat(Convert.ToString(loLdcommon.gcFirmnumber), lcTranstype.Count).ToArray();

                            loSqlCommand.Parameters.Add(lcTranstypeParam);
                            loSqlCommand.Parameters.Add(lcBeneficiaryAccnoParam);
                            loSqlCommand.Parameters.Add(lcIsinCodeParam);
                            loSqlCommand.Parameters.Add(lcFirmnumberParam);
                            loSqlCommand.ExecuteNonQuery();

                            lcreturn = "";
                            // This update adds to SECURITIESVALUE rather than replacing it, so it
                            // has to run after the overwrite above. Unlike that overwrite, it has
                            // no shortfall test.
                            lcreturn = lcreturn + " UPDATE  SETTINFO.SEBIMTFPAYINDET SET";
                            // A null SECURITIESVALUE stays null, because adding to NULL in SQL
                            // yields NULL.
                            lcreturn = lcreturn + " SECURITIESVALUE = securitiesvalue + (:N_DMATSHARE *  :N_NEWNSECLOSINGPRICE)";
                            lcreturn = lcreturn + "  WHERE";
                            lcreturn = lcreturn + " BENEACCNO in(:N_BENEACCNO)";
                            lcreturn = lcreturn + " AND FIRMNUMBER=:N_FIRMNUMBER";
                            lcreturn = lcreturn + " AND ISINCODE in (:N_ISINCODE)";
                            lcreturn = lcreturn + " AND ISINEXCH='NSE'";
                            lcreturn = lcreturn + " AND TRANSDATE='" + tdTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                            lcreturn = lcreturn + " AND transtype in (:N_TRANSTYPE)";

                            loSqlCommand.CommandText = lcreturn;

                            loSqlCommand.ArrayBindCount = Convert.ToInt32(lcTranstype.Count);
                            loSqlCommand.Parameters.Clear();
                            lcTranstypeParam.Value = lcTranstype.ToArray();
                            lcBeneficiaryAccnoParam.Value = lcBeneficiaryAccno.ToArray();
                            lcIsinCodeParam.Value = lcIsinCode.ToArray();
                            // The demat parameter now carries the demat-or-free quantity list, and
                            // the NSE-price parameter carries the BSE closing prices gathered
                            // above.
                            lnDematshrqtyParam.Value = lnDematshrqty.ToArray();
                            lcNewnseclosingpriceParam.Value = lnNewnseclosingprice.ToArray();
                            lcFirmnumberParam.Value = Enumerable.Repeat(Convert.ToString(loLdcommon.gcFirmnumber), lcTranstype.Count).ToArray();

                            loSqlCommand.Parameters.Add(lcTranstypeParam);
                            loSqlCommand.Parameters.Add(lcBeneficiaryAccnoParam);
                            loSqlCommand.Parameters.Add(lcIsinCodeParam);
                            loSqlCommand.Parameters.Add(lnDematshrqtyParam);
                            loSqlCommand.Parameters.Add(lcNewnseclosingpriceParam);
                            loSqlCommand.Parameters.Add(lcFirmnumberParam);

                            var lcexfecmmult = loSqlCommand.ExecuteNonQuery();

                        }
                        // end Multiclientcode
                    }
                    // The commit comes only after every statement has run. Any exception before
                    // this point sends control to the catch block, which rolls back all of them
                    // together.
                    loSqlTrns.Commit();
                    //Dispose the resouce utilised...
                    lcTranstypeParam?.Dispose();
                    lcBeneficiaryAccnoParam?.Dispose(); ;
                    lcIsinCodeParam?.Dispose(); ;
                    lnDematshrqtyParam?.Dispose(); ;
                    lnCollsecshrqtyParam?.Dispose(); ;
                    lnFreeshrqtyParam?.Dispose(); ;
                    lcBsertefrmpriceParam?.Dispose(); ;
                    lcNewshrqtyParam?.Dispose(); ;
                    lcNewbseclosingpriceParam?.Dispose(); ;
                    lcNewnseclosingpriceParam?.Dispose(); ;
                    lcCollsecclosingpriceParam?.Dispose(); ;
                    lcFirmnumberParam?.Dispose();
                    lcTranstypeParam = null;
                    lcBeneficiaryAccnoParam = null;
                    lcIsinCodeParam = null;
                    lnDematshrqtyParam = null;
                    lnCollsecshrqtyParam = null;
                    lnFreeshrqtyParam = null;
                    lcBsertefrmpriceParam = null;
                    lcNewshrqtyParam = null;
                    lcNewbseclosingpriceParam = null;
                    lcNewnseclosingpriceParam = null;
                    lcCollsecclosingpriceParam = null;
                    lcFirmnumberParam = null;
                }
                // Cleanup after the transaction is finished. On the empty-file path this disposes
                // a transaction that was never committed.
                loSqlTrns?.Dispose();
                loSqlTrns = null;
                loSqlCommand?.Parameters?.Clear();
                loSqlCommand?.Dispose();
                loSqlCommand = null;
                lcTranstype?.Clear();
                lcBeneficiaryAccno?.Clear();
                lcIsinCode?.Clear();
                lnDematshrqty?.Clear();
                lnCollsecshrqty?.Clear();
                lnFreeshrqty?.Clear();
                lnBsertefrmprice?.Clear();
                lnNewshrqty?.Clear();
                lnNewbseclosingprice?.Clear();
                lnNewnseclosingprice?.Clear();
                lnCollsecclosingprice?.Clear();
                // Only this path returns a non-null value. A caller can treat null as failure and
                // read loLdcommon.gcErrormessage for the reason.
                return "SEBI Short Collateral Completed Successfully";
            }
            catch (Exception oLex)
            {
                // Stays 0 unless a line number can be read from the stack trace.
                int lnline = 0;
                // Undoes every statement run so far, provided BeginTransaction was reached.
                if (loSqlTrns != null)
                    loSqlTrns.Rollback();
                // The line number is read from the stack trace, whose frames carry ":line n"
                // only when debug symbols are deployed. Otherwise lnline stays 0 and is reported
                // as line 0.
                if (Regex.IsMatch(oLex.StackTrace, @":line \d+$"))
                {
                    // The Substring starts at the first ":line" in the trace, so with several
                    // frames the number read is that of the first frame with line information.
                    if (Regex.Match(oLex.StackTrace, @":line \d+$").Index > 0)
                        Int32.TryParse(Regex.Match(oLex.StackTrace.Substring(oLex.StackTrace.IndexOf(":line", 0) + 6), "^\\d+").Value, out lnline);
                }
                // The message joins the exception text, this method's name and the line number,
                // which is 0 when no line was found.
                loLdcommon.gcErrormessage = "Error occured. " + oLex.Message + Environment.NewLine + "Source : " + MethodBase.GetCurrentMethod().Name + " , On Line : " + lnline.ToString();
                // Passes the method name, stack trace, composed message, firm number and user id
                // to the shared error logger.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, oLex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, "");
                // The connection is closed here and then disposed again in the finally block.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // Runs on every exit, including the validation returns and the success return. It
                // clears the shared adapter and connection from loLdcommon, so any later call
                // needs a new open connection assigned first.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }

}
