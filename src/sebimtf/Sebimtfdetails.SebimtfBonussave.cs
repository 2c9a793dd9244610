/*
 * Imports a pipe-delimited bonus file into a staging table, builds output files from it and copies
 * them to the server, all inside one Oracle transaction. It first checks the request: an open
 * connection, a 64-bit process on a 64-bit OS, a non-zero product code, product type "SEC", the
 * client book type, an existing input file and at least one matching settlement. Valid lines are
 * array-bound into ldc.Sebimtf_Temp_Bonus, then joined with INS_RIGHT and BEN_ACCT_MAST. The
 * joined rows are written to one file in two layouts, one after the other, and each is passed to
 * CopyFiletoServer. The transaction commits only after both copies succeed; every other outcome
 * returns false with gcErrormessage set.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Convert = System.Convert;

namespace sebimtf
{
    public partial class Sebimtfdetails : BLL.BllDisposable
    {
        /// <summary>
        /// Returns true only after both server copies succeed and the insert is committed. The
        /// caller must supply an open connection in loLdcommon.gcConn. The finally block disposes
        /// that connection and sets it to null on every path, so loLdcommon needs a new connection
        /// before it can be used again.
        /// </summary>
        public bool SebimtfBonussave(Ldcommon.ldclasslibrary loLdcommon, string tcFiletoImport, string tcExchangecode, string tcBooktypecode, string tcFilepath, string tcExchangeOperation, string tcBooktype, string tcProducttype, DateTime tdTransactiondate, int tnSettlement, int tnProductcode, LdAddon.ldclasslibrary loLdaddon)
        {
            // Declared outside the try so the catch block can pass the most recently built SQL
            // text to the error log.
            string lcSqlcmd = string.Empty;
            // The writer and transaction are declared here so the catch block can close the file
            // and roll back whatever was started.
            StreamWriter loFile = null;
            OracleTransaction loTran = null;
            DataTable loSettlement;
            // These four lists run in parallel: the same index in each holds the fields of one
            // accepted input line.
            List<string> gaIsin = new List<string>();
            List<string> gaSegment = new List<string>();
            List<string> gaSettlement = new List<string>();
            List<double> gaQty = new List<double>();

            DataTable loResultset;
            try {
                // An early return here still runs the finally block, so even this path disposes
                // gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open) {
                    loLdcommon.gcErrormessage = ConstantsSm.cMessage001;
                    return false;
                }

                // A 32-bit process is rejected only when the OS is 64-bit; a 32-bit OS passes this
                // check.
                if (Environment.Is64BitOperatingSystem) {
                    if (!Environment.Is64BitProcess) {
                        loLdcommon.gcErrormessage = ConstantsSm.cMsg205;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return false;
                    }
                }

                if (tnProductcode == 0) {
                    loLdcommon.gcErrormessage = ConstantsSm.cMsg326;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                // The comparison ignores surrounding spaces but is case-sensitive, so "sec" is
                // rejected.
                if (tcProducttype.Trim() != "SEC") {
                    loLdcommon.gcErrormessage = ConstantsSm.cMsg473;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                // Only the client book type, held in the class field gscmbBooktype_Client, is
                // accepted.
                if (tcBooktypecode != gscmbBooktype_Client) {
                    loLdcommon.gcErrormessage = ConstantsSm.cMsg413;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                if (System.IO.File.Exists(tcFiletoImport) == false) {
                    loLdcommon.gcErrormessage = ConstantsSm.cMideMsg_fileunavailable + tcFiletoImport + ConstantsSm.cMideMsg_notfound;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                // Settlements are looked up with the client book type. Only the number of rows
                // returned is used below.
                loSettlement = loLdaddon.getSettlementmaster(1, 10, tcExchangecode, gscmbBooktype_Client, tnSettlement, tdTransactiondate, loLdcommon);
                // getSettlementmaster reports its outcome through gcErrormessage. Any message
                // whose first two characters are not "00" counts as failure, and that message is
                // kept for the caller.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "00") {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                if (loSettlement.Rows.Count == 0) {
                    loLdcommon.gcErrormessage = ConstantsSm.cMsg4572358333;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                // The lists are emptied again before the file is read, so only lines from this
                // import are staged.
                gaIsin = new List<string>();
                gaSegment = new List<string>();
                gaSettlement = new List<string>();
                gaQty = new List<double>();
                loResultset = new DataTable();
                // This query's result is not read again, because loResultset is replaced by the
                // join result before any of its rows are used.
                lcSqlcmd = "/*+ PARALLEL(A,4) */                                                ";
                lcSqlcmd = lcSqlcmd + "SELECT   INS_NSDLDBID CODE, INS_ISIN,INS_SETTTYPECODE    ";
                lcSqlcmd = lcSqlcmd + "FROM     INS_RIGHT A                                     ";
                lcSqlcmd = lcSqlcmd + "WHERE    INS_NTRFERCODE =" + tnProductcode;
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loResultset);

                StreamReader reader = null;
                reader = File.OpenText(tcFiletoImport);
                while (reader.Peek() != -1) {
                    string[] values = reader.ReadLine().Split('|');
                    if (values.Length == 4 && Convert.ToDouble(values[3]) > 0) {
                        gaIsin.Add(values[0]);
                        gaSegment.Add(values[1]);
                        gaSettlement.Add(values[2]);
                        gaQty.Add(Convert.ToDouble(values[3]));
                    }
                }

                if (reader != null)
                    reader.Close();

                // No acceptable lines means nothing to stage, so the method stops before any
                // transaction is started.
                if (gaIsin.Count == 0) {
                    loLdcommon.gcErrormessage = ConstantsSm.cMsg257003;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    loResultset?.Dispose();
                    loResultset = null;
                    return false;
                }

                // The transaction starts only after every check has passed. It covers the staging
                // insert, and it is what gets committed or rolled back depending on the file
                // copies.
                loTran = loLdcommon.gcConn.BeginTransaction();
                OracleCommand loCommand = loLdcommon.gcConn.CreateCommand();
                loCommand.Transaction = loTran;
                // The CHAR sizes (10, 10 and 12) set the bound length of each element in the
                // arrays bound below.
                var isin = new OracleParameter("tc_Isin", OracleDbType.Char, 10, ParameterDirection.Input);
                var segment = new OracleParameter("tc_Segment", OracleDbType.Char, 10, ParameterDirection.Input);
                var settlement = new OracleParameter("tc_Settlement", OracleDbType.Char, 12, ParameterDirection.Input);
                var qty = new OracleParameter("tn_Qty", OracleDbType.Double);
                lcSqlcmd = "INSERT INTO ldc.Sebimtf_Temp_Bonus (ina_marketidentifiertypeseccode,ina_marketidentifiertypeclient ,ina_settlementdate,inn_qty)";
                lcSqlcmd = lcSqlcmd + "VALUES(:tc_Isin, :tc_Segment,:tc_Settlement ,:tn_Qty)";
                loCommand.CommandText = lcSqlcmd;
                loCommand.CommandType = CommandType.Text;
                // Binding by name matches each parameter to its placeholder in the INSERT.
                loCommand.BindByName = true;
                // With array binding, each parameter's Value is an array of ArrayBindCount
                // elements. A single ExecuteNonQuery then inserts one row per accepted input line
                // in one round trip.
                loCommand.ArrayBindCount = Convert.ToInt32(gaIsin.Count());
                isin.Value = gaIsin.ToArray();
                segment.Value = gaSegment.ToArray();
                settlement.Value = gaSettlement.ToArray();
                qty.Value = gaQty.ToArray();
                loCommand.Parameters?.Clear();
                loCommand.Parameters.Add(isin);
                loCommand.Parameters.Add(segment);
                loCommand.Parameters.Add(settlement);
                loCommand.Parameters.Add(qty);
                var inscount = loCommand.ExecuteNonQuery();
                // This join runs on the same connection that holds the open transaction, so it can
                // see the staged rows before they are committed. It keeps confirmed instruments
                // for the product code whose staged client identifier equals the firm number. The
                // ISIN comes from the staged row, or from INS_RIGHT when the staged value is null
                // or trims to empty, since Oracle treats an empty string as NULL.
                lcSqlcmd = "/*+ PARALLEL(A,4) */                                                             ";
                lcSqlcmd = lcSqlcmd + "SELECT   coalesce(Trim(C.ina_isin),A.INS_ISIN) Ina_isin,                 ";
                lcSqlcmd = lcSqlcmd + "         A.INS_NSDLDBID Code, B.ABA_DPID , B.ABA_CLTID , B.ABA_BENEACCTYPE,        ";
                lcSqlcmd = lcSqlcmd + "         C.ina_qty Qty,C.ina_closebalqty  deductqty                ";
                lcSqlcmd = lcSqlcmd + "FROM     INS_RIGHT              A                                     ";
                lcSqlcmd = lcSqlcmd + ",BEN_ACCT_MAST             B                                           ";
                lcSqlcmd = lcSqlcmd + ",ldc.Sebimtf_Temp_Bonus C                                          ";
                lcSqlcmd = lcSqlcmd + "WHERE    A.INS_NTRFERCODE                      =" + tnProductcode;
                lcSqlcmd = lcSqlcmd + "AND      A.INS_CONFIRM                         ='Y'                    ";
                lcSqlcmd = lcSqlcmd + "AND      C.ina_marketidentifiertypeclient      = :tc_Firmnumber         ";
                lcSqlcmd = lcSqlcmd + "AND      A.INS_NTRFERCODE                      = C.ina_targetcode          ";
                lcSqlcmd = lcSqlcmd + "AND      C.ina_marketidentifiertypeseccode     = A.ins_companycode         ";
                lcSqlcmd = lcSqlcmd + "AND      C.ina_targetcode                      = B.aba_product             ";
                lcSqlcmd = lcSqlcmd + "AND      C.ina_marketidentifiertypeclient      = B.aba_companycode         ";
                lcSqlcmd = lcSqlcmd + "AND      C.ina_targetcode                      = B.aba_product             ";
                lcSqlcmd = lcSqlcmd + "AND      C.ina_marketidentifiertypeclient      = B.aba_companycode         ";
                OracleDataAdapter loAdapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loAdapter.SelectCommand.BindByName = true;
                // The firm number is bound by name to :tc_Firmnumber, while the product code is
                // concatenated into the SQL as an integer.
                loAdapter.SelectCommand.Parameters.Add("tc_Firmnumber", OracleDbType.Char).Value = loLdcommon.gcFirmnumber;
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(loResultset = new DataTable());
                if (loResultset.Rows.Count == 0) {
                    loLdcommon.gcErrormessage = ConstantsSm.cMsg6783258567;
                    // When the join finds nothing, the staged rows are rolled back and the method
                    // reports failure.
                    loTran.Rollback();
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    loResultset?.Dispose();
                    loResultset = null;
                    loTran?.Dispose();
                    loTran = null;
                    loCommand?.Dispose();
                    loCommand = null;
                    return false;
                }

                // A blank or all-space path sends the output file to the system temp directory.
                string lc_FilePath;
                loLdcommon.Createdirectory(tcFilepath);
                if (tcFilepath.Trim() == "") {
                    lc_FilePath = Path.GetTempPath();
                }
                else {
                    lc_FilePath = tcFilepath.Trim();
                }

                string lcFileName = string.Empty;
                // A random file name with the ".EBI" extension is joined to the directory with a
                // backslash.
                lcFileName = lc_FilePath + @"\" + Path.GetRandomFileName() + ".EBI";
                // If a leftover file with this name cannot be deleted, the method only records a
                // warning and does not stop.
                try {
                    if (File.Exists(lcFileName))
                    {
                        System.IO.File.Delete(lcFileName);
                    }
                }
                catch (Exception) {
                    loLdcommon.gcWarningmessage = ConstantsSm.cMideMsg_filetodelete + lcFileName + ConstantsSm.cMsg635730;
                }

                string tcStexchangecode = loLdcommon.getStockexchangecode(tcExchangeOperation);
                loFile = new StreamWriter(lcFileName);
                loCommand.CommandType = CommandType.Text;
                // Book type code "BSE" gives record type "1140", and any other code gives "1141".
                var datatype = tcBooktypecode.Trim() == "BSE" ? "1140" : "1141";
                // These values are fixed and are written unchanged into every output row.
                string lcisinseriesindicator = ConstantsSm.cMsg635730;
                string lcratetype = "N";
                string lcratecurrency = "N";
                double ldbalqty = 0;
                string lcisinbalasat = ConstantsSm.cMsg635730;
                double ldnotionalbalqty = 0;
                string lcnotionalbalasat = ConstantsSm.cMsg635730;
                short lcloanflag = 0;
                short lcbtstransactionflag = 0;
                short lcmarginsalestatus = 0;
                string lccausepreclosure = ConstantsSm.cMsg635730;
                for (int intCtr = 0; intCtr <= loResultset.Rows.Count - 1; intCtr++) {
                    if (Convert.ToDouble(loResultset.Rows[intCtr]["deductqty"]) != 0) {
                        // The first layout includes tcBooktypecode as its third field. The
                        // quantity is written as an absolute value, so -25 becomes "25".
                        // "1".PadLeft(20,'0') gives nineteen zeros followed by 1. Both dates use
                        // the dd-MMM-yyyy format.
                        loFile.WriteLine(datatype + "|" + tcExchangecode + "|" + tcBooktypecode + "|" + tnSettlement + "|" + Convert.ToString(loResultset.Rows[intCtr]["ina_isin"]).Trim() + "|" + tcStexchangecode.Trim() + "|" + Convert.ToString(loResultset.Rows[intCtr]["ABA_DPID"]) + "|" + "ZZZP0000" + "1".PadLeft(20, '0') + "|" + "1".PadLeft(16, '0') + "|" + "XXXX" + "|" + lcisinseriesindicator + "|" + lcratetype + "|" + Convert.ToString(Math.Abs(Convert.ToDouble(loResultset.Rows[intCtr]["deductqty"]))) + "|" + lcratecurrency + "|" + ldbalqty + "|" + lcisinbalasat + "|" + Convert.ToString(loResultset.Rows[intCtr]["ABA_BENEACCTYPE"]) + "|" + ldnotionalbalqty + "|" + Convert.ToString(tnProductcode) + "|" + lcnotionalbalasat + "|" + lcloanflag + "|" + lcbtstransactionflag + "|" + tdTransactiondate.ToString("dd-MMM-yyyy") + "|" + lcmarginsalestatus + "|" + lccausepreclosure + "|" + tdTransactiondate.ToString("dd-MMM-yyyy") + "|" + "XXXXXXXXXX");
                    }
                }

                if (loFile != null)
                {
                    // The trailer line is always "EOF|NOOFROWS|000", whatever number of rows was
                    // written.
                    loFile.WriteLine("EOF|NOOFROWS|000");
                    loFile.Close();
                }

                // The first copy uses the caller's book type and book type code. If it fails, the
                // staged rows are rolled back, as long as the transaction is still attached to a
                // connection.
                if (CopyFiletoServer(lcFileName, loLdcommon, tcExchangecode, tcBooktype, tcBooktypecode, tnSettlement) == false) {
                    if (!(loTran.Connection is null))
                    {
                        loTran.Rollback();
                    }

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    loTran?.Dispose();
                    loTran = null;
                    loFile?.Dispose();
                    loFile = null;
                    lcSqlcmd = null;
                    loCommand?.Dispose();
                    loCommand = null;
                    return false;
                }

                // The same file is opened again and overwritten, so the first layout must already
                // have been copied before this point.
                loFile = new StreamWriter(lcFileName);
                for (int intCtr = 0; intCtr <= loResultset.Rows.Count - 1; intCtr++) {
                    if (Convert.ToDouble(loResultset.Rows[intCtr]["deductqty"]) != 0) {
                        // The second layout is the same as the first except that it leaves out the
                        // book type code field.
                        loFile.WriteLine(datatype + "|" + tcExchangecode + "|" + tnSettlement + "|" + Convert.ToString(loResultset.Rows[intCtr]["ina_isin"]).Trim() + "|" + tcStexchangecode.Trim() + "|" + Convert.ToString(loResultset.Rows[intCtr]["ABA_DPID"]) + "|" + "ZZZP0000" + "1".PadLeft(20, '0') + "|" + "1".PadLeft(16, '0') + "|" + "XXXX" + "|" + lcisinseriesindicator + "|" + lcratetype + "|" + Convert.ToString(Math.Abs(Convert.ToDouble(loResultset.Rows[intCtr]["deductqty"]))) + "|" + lcratecurrency + "|" + ldbalqty + "|" + lcisinbalasat + "|" + Convert.ToString(loResultset.Rows[intCtr]["ABA_BENEACCTYPE"]) + "|" + ldnotionalbalqty + "|" + Convert.ToString(tnProductcode) + "|" + lcnotionalbalasat + "|" + lcloanflag + "|" + lcbtstransactionflag + "|" + tdTransactiondate.ToString("dd-MMM-yyyy") + "|" + lcmarginsalestatus + "|" + lccausepreclosure + "|" + tdTransactiondate.ToString("dd-MMM-yyyy") + "|" + "XXXXXXXXXX");
                    }
                }

                if (loFile != null)
                {
                    loFile.WriteLine("EOF|NOOFROWS|000");
                    loFile.Close();
                }

                // The second copy always uses "BBAH" and the client book type code, whatever the
                // caller passed.
                if (CopyFiletoServer(lcFileName, loLdcommon, tcExchangecode, "BBAH", gscmbBooktype_Client, tnSettlement) == false) {
                    if (!(loTran.Connection is null))
                    {
                        loTran.Rollback();
                    }

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    loTran?.Dispose();
                    loTran = null;
                    loFile?.Dispose();
                    loFile = null;
                    lcSqlcmd = null;
                    loCommand?.Dispose();
                    loCommand = null;
                    return false;
                }

                // The commit happens only here, after both copies have succeeded, so the staged
                // rows are kept only when both files reached the server.
                loTran.Commit();
                loTran?.Dispose();
                loTran = null;
                loFile?.Dispose();
                loFile = null;
                loCommand?.Dispose();
                loCommand = null;
                loResultset?.Dispose();
                loResultset = null;
                // The connection is closed on success as well, and the finally block then disposes
                // it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return true;
            }
            catch (Exception loerr) {
                int lnNo = 0;
                if (Regex.IsMatch(loerr.StackTrace, "line"))
                {
                    if (Conversion.Val(Regex.Match(loerr.StackTrace, "line").Index) > 0)
                    {
                        lnNo = (int)Conversion.Val(loerr.StackTrace.Substring(loerr.StackTrace.IndexOf("line") + 4));
                    }
                }

                // The message starts with "17: " and is followed by the exception text, the method
                // name and the extracted line number.
                loLdcommon.gcErrormessage = "17: " + loerr.Message + Environment.NewLine + "Method :" + MethodBase.GetCurrentMethod().Name + " Line No # " + lnNo;
                // A rollback is tried only if the transaction was actually started and is still
                // attached to a connection.
                if (loTran != null && !(loTran.Connection is null))
                {
                    loTran.Rollback();
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                if (loFile != null)
                {
                    loFile.Close();
                }

                loFile = null;
                // The log entry records the user id combined with the login IP address, and the
                // SQL text that was last built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loerr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcmd);
            }
            finally
            {
                // This block runs on every exit, including the early returns, and it always leaves
                // loLdcommon.gcConn and moDataadapter set to null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

            // This line is reached only after an exception has been handled in the catch block.
            return false;
        }
    }
}
