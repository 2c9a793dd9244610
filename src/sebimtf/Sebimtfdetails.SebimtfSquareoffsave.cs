/*
 * Checks the shared Oracle connection, process bitness, product code, product type, book type and
 * the input XML file, closing the connection on each failed check. It then turns every XML row
 * with a non-zero NetQtyBuyorSell into one line of each of two pipe-delimited temporary text
 * files. The first of these files is passed to CopyFiletoServer, and the transaction opened on the
 * shared connection is committed only when that call reports success. On any other outcome it is
 * rolled back. The path of the second file is handed back through the out parameter. Whatever the
 * outcome, the finally block disposes the connection and data adapter held by loLdcommon and sets
 * them to null.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.CodeDom;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace sebimtf

{
    public partial class Sebimtfdetails : BLL.BllDisposable

    {

        /// <summary>
        /// Returns true only after the server copy succeeds and the transaction commits. On every
        /// false return, the reason is left in loLdcommon.gcErrormessage.
        /// </summary>
        public Boolean SebimtfSquareoffsave(Ldcommon.ldclasslibrary loLdcommon,string tcSebimtfxmlfile ,string tcExchangecode,
            string tcBooktypecode,string tcFilepath, string tcExchangeOperation, 
            string tcBooktype, string tcProducttype, DateTime tdTransactiondate,int tnSettlement,int tnProductcode,out string tcFundstockrelease)
        {
            var glResult = false;
            var lcStringupd = string.Empty;
            // The out value stays null on every validation failure, because it is assigned only
            // after both files have been written and closed.
            tcFundstockrelease = null;
            StreamWriter loSw = null;
            StreamWriter loSw1 = null;
            OracleTransaction loTra = null;
            DataTable loTab;
            string lcBooktype;
            string lcFilepath;
            string lcStocktemp;
            string lcStockexchangecode;
            string lcStocktemp1;
            OracleCommand loCmd;
            string lcForacontra;
            string lcForamounttransaction;
            string lcForacontra1;
            string lcForamounttransaction1;
            double lnOpenrate;
            string lcErrornumber;
            double lnNonbillable;
            string lcQuoteproduct;
            double lnCustomerspread;
            string lcTransactionnumber;
            Int16 lnTypeOption;
            int lnTransaction;
            Int16 lnFacilexp;
            string lcFacilityref;




            try
            {
 
         
          
                // Any state other than Open stops the method here, before any file or transaction
                // exists.
                if (((loLdcommon.gcConn.State == ConnectionState.Open) == false))
                {
                    loLdcommon.gcErrormessage = "Database connection was closed . Try again";
                    glResult = false;
                    return glResult;
                }
                // A 32-bit process on a 64-bit OS is refused. A 32-bit OS passes this check
                // unchanged.
                if ((Environment.Is64BitOperatingSystem))
                {
                    if ((Environment.Is64BitProcess == true))
                    {

                    }
                    else
                    {
                        loLdcommon.gcErrormessage = "64 bit Server found installed in your System. Launch 64-bit version of the application.";
                        if ((loLdcommon.gcConn.State == ConnectionState.Open))
                        {
                            loLdcommon.gcConn.Close();
                        }
                        glResult = false;
                        return glResult;
                    }
                }
          
                if ((tnProductcode==0))
                {
                    loLdcommon.gcErrormessage = "Product Code missing";
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();
                    }

                    glResult = false;
                    return glResult;
                }

                // The product type is trimmed before comparing, so " F " is accepted. Lowercase
                // "f" is not.
                if (tcProducttype.Trim() !="F")
                {
                    loLdcommon.gcErrormessage = "Product type should be F only ";
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();
                    }
                    glResult = false;
                    return glResult;
                }
                // The book type code is compared exactly, with no trimming, so "JO " is rejected.
                if (tcBooktypecode !="JO")
                {
                    loLdcommon.gcErrormessage = "Book type should be JO only";
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();
                    }
                    glResult = false;
                    return glResult;
                }
                if (System.IO.File.Exists(tcSebimtfxmlfile) == false)
                {
                    loLdcommon.gcErrormessage = "Input XML file "+ tcSebimtfxmlfile+" not found" ;
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();
                    }
                    glResult = false;
                    return glResult;
                }
                loTab = new DataTable();
                loTab.ReadXml(tcSebimtfxmlfile);


                // A file that loads but yields no rows ends the method here, before any temp file
                // is created.
                if (loTab.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No data found in XML file";
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();
                    }

                    loTab?.Dispose();
                    loTab = null;
                    glResult = false;
                    return glResult;
                }
               lcFilepath = string.Empty;
                
                var lnResult = loLdcommon.Createdirectory(tcFilepath);
                // A blank or whitespace-only path falls back to the user's temp folder. Otherwise
                // the trimmed path is used.
                if (tcFilepath.Trim()=="")
                {
                  lcFilepath = System.IO.Path.GetTempPath();
                }
                else {
                     lcFilepath = tcFilepath.Trim();
                    }

                lcStocktemp = string.Empty;

                // The name is joined with a backslash and given a .txt suffix, so it has the form
                // "<folder>\<random>.txt".
                lcStocktemp = lcFilepath + @"\" + Path.GetRandomFileName() +".txt";

                try
                {
                    // Failing to delete a leftover file is only recorded as a warning. The
                    // StreamWriter below then creates or overwrites the file.
                    if ((System.IO.File.Exists(lcStocktemp)))
                    {
                        System.IO.File.Delete(lcStocktemp);
                    }
                }
                catch (Exception loErr)
                {
                    loLdcommon.gcWarningmessage = "Error deleting file " + lcStocktemp + ". " + loErr.Message;

                }

                // The code is looked up once here and trimmed into every output line.
                lcStockexchangecode =  loLdcommon.getStockexchangecode(tcExchangeOperation);


                loSw = new StreamWriter(lcStocktemp);

       
                lcStocktemp1 = string.Empty;


                lcStocktemp1 = lcFilepath + @"\" + Path.GetRandomFileName() +".txt";

                try
                {
                    if ((System.IO.File.Exists(lcStocktemp1)))
                    {
                        System.IO.File.Delete(lcStocktemp1);
                    }
                }
                catch (Exception loErr)
                {
                    loLdcommon.gcWarningmessage = "Error deleting file " + lcStocktemp1 + ". " + loErr.Message;

                }
                // The second file receives the short ISIN/client/security/quantity listing that
                // the caller gets back through tcFundstockrelease.
                loSw1 = new StreamWriter(lcStocktemp1);

                loCmd = loLdcommon.gcConn.CreateCommand();
                loCmd.CommandType = CommandType.Text;

                // The transaction starts only after both files are open. Every database change
                // from here on is undone by the rollbacks below if the copy fails or an exception
                // occurs.
                loTra = loLdcommon.gcConn.BeginTransaction();
                loCmd.Transaction = loTra;

                // The single placeholder :firmnumber is filled from the parameter added below,
                // while the date is concatenated into the SQL text.
                lcStringupd =
                  "INSERT INTO OVERRIDE(DPID,KEYFIELD,KEYFIELD1,KEYFIELD2,PRODUCTCODE,SQLPROCESS,TRANSACTIONDATE,TRANSACTIONNUMBER,TYPE) SELECT 'Override',firmnumber,'SEBITMC/TMC/NSD/P/CIR/2021/625','','Customer Order Margin','UPDATE',:firmnumber";
          
 
                // The date is embedded as a dd/MMM/yyyy literal with the invariant culture's
                // English month abbreviation.
                lcStringupd = lcStringupd + ",'" +
                              tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "'";

          
                lcStringupd = lcStringupd + ",0 from firm where 1=2";
                loCmd.CommandText = lcStringupd;

                // An ArrayBindCount of zero makes the parameter bind as one scalar value rather
                // than an array.
                loCmd.ArrayBindCount = 0;
                loCmd.Parameters?.Clear();

                // Only one parameter is present, so it lines up with the one placeholder whether
                // binding is by name or by position.
                loCmd.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);


                loCmd.ExecuteNonQuery();

                // Parameters are cleared after execution, so the command carries no bindings
                // forward into the disposal paths.
                loCmd.Parameters?.Clear();

 


             
  
          
                lcBooktype = string.Empty;


                if (tcBooktypecode.Trim() == "JP" )
                {
                    lcBooktype = " ";
                }
                else
                {
                    lcBooktype = " ";
                }

                


                // These fixed fill values are zero-padded in each line. For example, an empty
                // string with PadLeft(12,'0') becomes "000000000000".
                lcForacontra = string.Empty;
              

                lcForamounttransaction = string.Empty;

                lcForacontra1 = string.Empty;


                lcForamounttransaction1 = string.Empty;

              

                lnOpenrate = 0;

                lcErrornumber = string.Empty;

                lnNonbillable = 0;

                lcQuoteproduct = string.Empty;


                lnCustomerspread =0;

                lcTransactionnumber = string.Empty;

                lnTypeOption = 0;

                lnTransaction = 0;


                lnFacilexp = 0;

                lcFacilityref = string.Empty;

               
                // Rows whose NetQtyBuyorSell converts to 0 produce no line in either file. A
                // missing column or a non-numeric value throws and is handled by the catch.
                for (int lnTranno = 0; lnTranno <= loTab.Rows.Count - 1; lnTranno++)
                {
                    if (System.Convert.ToDouble(loTab.Rows[lnTranno]["NetQtyBuyorSell"]) != 0)
                    {


                        // Fields are written in this order: ISIN, ClientUCC, SecurityDescription,
                        // ProClicode, and the signed quantity.
                        loSw1.WriteLine(System.Convert.ToString(loTab.Rows[lnTranno]["ISIN"])+ "|" + System.Convert.ToString(loTab.Rows[lnTranno]["ClientUCC"])+ "|" + System.Convert.ToString(loTab.Rows[lnTranno]["SecurityDescription"]) + "|" + System.Convert.ToString(loTab.Rows[lnTranno]["ProClicode"]) + "|" + System.Convert.ToDouble(loTab.Rows[lnTranno]["NetQtyBuyorSell"]).ToString());
                        // The sign of NetQtyBuyorSell selects the paired D/C flags and the
                        // quantity is written unsigned. For example, -50 gives "D" then "C" with
                        // quantity "50", and 30 gives "C" then "D" with "30". The transaction date
                        // is written as yyyyMMdd, and the exchange operation closes the line.
                        loSw.WriteLine(lcBooktype + "|" + tcExchangecode + "|" + tcBooktypecode + "|" + tnSettlement.ToString()  + "|" + System.Convert.ToString(loTab.Rows[lnTranno]["ClientUCC"]).Trim()  + "|" +lcStockexchangecode.Trim() + "|" +(System.Convert.ToDouble(loTab.Rows[lnTranno]["NetQtyBuyorSell"]) < 0 ? "D" : "C") + "|" + "S" + "|" +(System.Convert.ToDouble(loTab.Rows[lnTranno]["NetQtyBuyorSell"]) > 0 ? "D" : "C") + "|" + "S" + "|" + "000000000000.0000" + "|" + "0000000000.0000" + "|" + "6.2" + "|" + "N" + "|" + "1" +"|" + "0000000000000000" + "|" + "0000000000000000" + "|" +System.Convert.ToString(System.Math.Abs(System.Convert.ToDouble(loTab.Rows[lnTranno]["NetQtyBuyorSell"]))) + "|" + "1" + "|" + lcForacontra.PadLeft(12,'0') + "|" + lcForamounttransaction.PadLeft(20,'0')+ "|" + lcForacontra1.PadLeft(12,'0')+ "|" + lcForamounttransaction1.PadLeft(20,'0') + "|" + lnOpenrate.ToString() + "|" + lcErrornumber.ToString() + "|" + lnNonbillable.ToString() + "|" + lcQuoteproduct.ToString() + "|" + lnCustomerspread.ToString() + "|" + System.Convert.ToString(loTab.Rows[lnTranno]["Proclicode"]) + "|" + lcTransactionnumber.ToString() + "|" + lnTypeOption.ToString() + "|" + lnTransaction.ToString() + "|" + lnFacilexp.ToString() + "|" + lcFacilityref.ToString() + "|" + tdTransactiondate.ToString("yyyyMMdd") + "|" + lnFacilexp.ToString() +"|" +System.Convert.ToString(loTab.Rows[lnTranno]["SecurityDescription"]) +"|" +tdTransactiondate.ToString("yyyyMMdd")+ "|" + tcExchangeOperation.ToString());

                    }
                }
         

                // The fixed trailer line "1000000000" is appended after all data lines. Closing
                // the writer flushes it to disk before the file is copied.
                loSw?.WriteLine("1000000000"); if( loSw != null) {
                    loSw.Close();


                    }

                if ( loSw1 != null)

                    {
                    loSw1.Close();
                }


                // The path is set before the copy, so it is already filled if the copy fails or
                // throws.
                tcFundstockrelease = lcStocktemp1;

                // A false result is handled below by rolling back, closing the connection and
                // disposing the writers and command. Nothing further is written.
                var lbResult = CopyFiletoServer(lcStocktemp, loLdcommon, tcExchangecode, tcBooktype, tcBooktypecode, tnSettlement);

                if (lbResult == false)
                {
                    // A transaction that has already been committed or rolled back no longer has a
                    // connection, so checking for one avoids a second rollback.
                    if (loTra.Connection != null)
                    {
                      loTra.Rollback();
                    }
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();

                    }
                    loTra?.Dispose();
                    loTra = null;
                    loSw?.Dispose();
                    loSw1?.Dispose();
                    loSw = null;
                    loSw1 = null;
                    lcStringupd = null;
                    loCmd?.Dispose();
                    loCmd = null;
                    glResult = false;
                    return glResult;
                }

             

                // The commit follows the copy, so the inserted override rows persist only when the
                // file reached the server.
                loTra.Commit();

                loTra?.Dispose();
                loTra = null;
                loSw?.Dispose();
                loSw1?.Dispose();
                loSw = null;
                loSw1 = null;
              
               



                loCmd?.Dispose();
                loCmd = null;

                
                // The table is disposed only on this success path. The failure paths leave it to
                // be collected.
                loTab?.Dispose();
                loTab = null;

                if ((loLdcommon.gcConn.State == ConnectionState.Open))
                {
                    loLdcommon.gcConn.Close();
                }
                glResult = true;
                return glResult;

            }


            catch (Exception loEr)
            {
                var lnLinenumber = 0;
                // The catch takes the digits that start 6 characters after the first "line" in the
                // stack trace as the reported line number. It stays 0 when no frame for this
                // method is found.
                if (Regex.IsMatch(loEr.StackTrace, "(at.*?\\.SebimtfSquareoffsave\\(\\))"))
                {
                    // A match at index 0 is treated like no match, and the line number then stays
                    // 0.
                    if (System.Convert.ToDouble(Regex.Match(loEr.StackTrace, "(at.*?\\.SebimtfSquareoffsave\\(\\))").Index) > 0)
                    {
                        Int32.TryParse(Regex.Match(loEr.StackTrace.Substring(loEr.StackTrace.IndexOf("line", 0) + 6), "^\\d+").Value, out lnLinenumber);
                    }
                }
                loLdcommon.gcErrormessage = "Application error: " + loEr.Message + System.Environment.NewLine + "Module " + System.Reflection.MethodBase.GetCurrentMethod().Name + ". line " + lnLinenumber;
                // loTra is still null if the failure happened before BeginTransaction, so the
                // null-conditional check skips the rollback in that case.
                if (loTra?.Connection != null)
                {
                   loTra.Rollback();
                }
                if ((loLdcommon.gcConn.State == ConnectionState.Open))
                {
                    loLdcommon.gcConn.Close();

                }
                // The writer may already be closed by the normal path. Closing it again here does
                // not throw.
                if (loSw != null)
                {
                    loSw.Close();

                }
                loSw1?.Dispose();
                loSw = null;
                loSw1 = null;

                // lcStringupd carries the SQL text into the log. It is still empty when the
                // failure happened before the statement was built.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loEr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcStringupd);
                glResult = false;
              
                return glResult;

            }

            finally
            {


                {
                    // This runs after every return, including the early validation returns.
                    // Afterwards loLdcommon.gcConn is null, so a new connection must be assigned
                    // and opened before the next call.
                    loLdcommon.moDataadapter?.Dispose();
                    loLdcommon.moDataadapter = null;
                    loLdcommon.gcConn?.Dispose();
                    loLdcommon.gcConn = null;
                }
            }

        }


    }
}
