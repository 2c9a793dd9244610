/*
 * Uploads a local file to a server under a randomly generated name and, if the upload succeeds,
 * records that name in the database. The record also holds firm, financial year, exchange, book
 * type and settlement, and is written through a stored procedure. The shared loLdcommon object
 * carries the open connection, session values and status text. The upload writes its outcome into
 * gcErrormessage, which is checked for an "OK" prefix before the database step runs. Failures are
 * logged and reported by returning false.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.Reflection;
using BLL;
using Ldcommon;
using ftpservertransfer;
using OracleErrortrap;

namespace sebimtf
{
    public partial class Sebimtfdetails : BllDisposable
    {
        #region copy files to server
		/// <summary>
		/// Returns true only after both the upload and the stored procedure call succeed, with
		/// gcErrormessage set to "OK". loLdcommon.gcConn must already be open, because the command
		/// is executed without opening it.
		/// </summary>
		public bool CopyFiletoServer(String tcStkfilename, ldclasslibrary loLdcommon, string tcExchangecode, string tcBooktype, string tcBooktypecode, int tnSettlement)
		{
            OracleTransaction loOratran = null;
			try
			{
                // GetRandomFileName yields a short random name with its own extension, so the
                // result looks like "k3f9x2ab.q1z.tvp" and each upload gets a distinct remote
                // name.
                string lcRemotefilename = System.IO.Path.GetRandomFileName() + ".tvp";
                //Transfer file
                WebRequestput.Serverfileupload("", tcStkfilename, lcRemotefilename, loLdcommon);
				// If gcErrormessage is shorter than two characters, Substring throws and the
				// general handler below reports the error.
				if (loLdcommon.gcErrormessage.Substring(0, 2) == "OK")
				{
                    OracleCommand loOradataprocsave = new OracleCommand();
                    loOradataprocsave.CommandText = "UPDATEMTFSEBIDETAILS";
                    loOradataprocsave.CommandType = CommandType.StoredProcedure;
                    loOradataprocsave.Connection = loLdcommon.gcConn;
                    loOradataprocsave.Transaction = loOratran;

                    // ODP.NET binds parameters by position unless BindByName is set, so the order
                    // of these Add calls must match the procedure's argument order.
                    OracleParameter loPrm_des = loOradataprocsave.Parameters.Add("@pc_Firmid_in", OracleDbType.Char, 10);
                    loPrm_des.Value = loLdcommon.gcFirmnumber;
                    OracleParameter loPrm_des1 = loOradataprocsave.Parameters.Add("@pc_Finyear_in", OracleDbType.Char, 9);
                    loPrm_des1.Value = loLdcommon.gcFinancialyear;
                    OracleParameter loPrm_des2 = loOradataprocsave.Parameters.Add("@pc_Exchcm_in", OracleDbType.Char, 4);
                    loPrm_des2.Value = tcExchangecode;
                    OracleParameter loPrm_des3 = loOradataprocsave.Parameters.Add("@pc_Booktype_in", OracleDbType.Char, 15);
                    loPrm_des3.Value = tcBooktype;
                    OracleParameter loPrm_des4 = loOradataprocsave.Parameters.Add("@pc_Booktypecode_in", OracleDbType.Char, 2);
                    loPrm_des4.Value = tcBooktypecode;
                    OracleParameter loPrm_des5 = loOradataprocsave.Parameters.Add("@pc_Settno_in", OracleDbType.Int32);
                    loPrm_des5.Value = tnSettlement;
                    OracleParameter loPrm_des6 = loOradataprocsave.Parameters.Add("@pc_Filename_in", OracleDbType.Char, 100);
                    loPrm_des6.Value = lcRemotefilename;
                    OracleParameter loPrm_des7 = loOradataprocsave.Parameters.Add("@pc_SebiFolderName_in", OracleDbType.Char, 100);
                    loPrm_des7.Value = loLdcommon.gcOracledmpdir;

                    int lnRetval = loOradataprocsave.ExecuteNonQuery();
                    loOradataprocsave.Parameters.Clear();
                    loPrm_des.Dispose();
                    loPrm_des1.Dispose();
                    loPrm_des2.Dispose();
                    loPrm_des3.Dispose();
                    loPrm_des4.Dispose();
                    loPrm_des5.Dispose();
                    loPrm_des6.Dispose();
                    loPrm_des7.Dispose();
                    loPrm_des = null;
                    loPrm_des1 = null;
                    loPrm_des2 = null;
                    loPrm_des3 = null;
                    loPrm_des4 = null;
                    loPrm_des5 = null;
                    loPrm_des6 = null;
                    loPrm_des7 = null;

                    // Replaces whatever longer success text the upload left with a plain "OK".
                    loLdcommon.gcErrormessage = "OK";
                    return true;
				}
                return false;
			}
			catch (OracleException loooex)
			{
                // The log entry combines the error code and text built here with the message in
                // gcErrormessage after oraerror handling. Unlike the general handler, this branch
                // leaves the connection open.
                string lcMessage = "Error Number:" + loooex.ErrorCode.ToString() + Environment.NewLine + "Error Description:" + loooex.Message;
                OracleErrortrap.oraerror.Oraclegenericerror(loooex.Message, loLdcommon);
                loLdcommon.WriteToErrorLog("ERR: Exception", loooex.StackTrace, loLdcommon.gcErrormessage,loLdcommon.gcFirmnumber, loLdcommon.gcUserid+loLdcommon.gcLoginipaddress,lcMessage);

                return false;
			}
			catch (Exception loex)
			{
                // fnerror stays empty when the stack trace contains no "line" text, such as when
                // no debug symbols are available.
                string fnerror = "";
                if (Regex.IsMatch(loex.StackTrace, "line"))
                    if (Regex.Match(loex.StackTrace, "line").Index > 0)
                        fnerror = Convert.ToString(loex.StackTrace.Substring(loex.StackTrace.IndexOf("line", 0) + 6));

				loLdcommon.gcErrormessage = "ERROR - " + loex.Message + Environment.NewLine +
					"Function: " + MethodBase.GetCurrentMethod().Name + ", " +
					"Line Number: "  + fnerror;
				
				if (loOratran != null && loOratran.Connection != null)
					loOratran.Rollback();

                // Closes the shared connection, so later callers must reopen it before running
                // commands.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                loLdcommon.WriteToErrorLog("ERR: Exception", loex.StackTrace, loLdcommon.gcErrormessage,loLdcommon.gcFirmnumber, loLdcommon.gcUserid+loLdcommon.gcLoginipaddress, "");

                return false;
			}
		}
		#endregion

    }
}
