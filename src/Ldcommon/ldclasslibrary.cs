using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// The calling application's session: firm, user, branch filters and the open connection
    /// that a job runs on, with the message that the job leaves behind.
    /// </summary>
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage;
        public string gcWarningmessage;
        public string gcFirmnumber;
        public string gcBranchid;
        public string gcBranchcode;
        public string gcHomebranch;
        public string gcTransactionbmindicator;
        public string gcUserid;
        public string gcLoginipaddress;
        public string gcFinancialyear;
        public string gcOracledmpdir;
        public string[] gaSubbranchho;
        public string[] gaSubbranchcode;
        public int gnFinancialyear;
        public int gnSubho;
        public int gnIndividuallogin;
        public int gnAccessControl;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnCurDealerfilter;
        public int gnCrossdealerfilter;
        public int gnVarmargin_minus_cust;
        public int gnVarmargin_inc_elmcust;
        public bool glEnablesecurity;

        /// <summary>
        /// Appends one line to the error log in the temp folder: time, method, message, the two
        /// caller values, the SQL and the stack trace.
        /// </summary>
        public void WriteToErrorLog(string tcMethod, string tcStacktrace, string tcMessage, string tcValue1, string tcValue2, string tcSql)
        {
            try
            {
                string lcLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + tcMethod + "\t" + tcMessage + "\t" + tcValue1 + "\t" + tcValue2 + "\t" + tcSql + "\t" + tcStacktrace;
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "sebimtferrorlog.txt"), lcLine.Replace(Environment.NewLine, " ") + Environment.NewLine);
            }
            catch (Exception)
            {
                // the log must never turn a reported error into a second one
            }
        }

        /// <summary>
        /// Creates the folder when it is missing. A blank path needs no folder.
        /// </summary>
        public bool Createdirectory(string tcPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(tcPath) == false)
                {
                    Directory.CreateDirectory(tcPath.Trim());
                }
                return true;
            }
            catch (Exception loException)
            {
                gcErrormessage = "Directory " + tcPath + " could not be created. " + loException.Message;
                return false;
            }
        }

        /// <summary>
        /// The stock exchange code of an exchange operation of this firm; empty when none is set.
        /// </summary>
        public string getStockexchangecode(string tcExchangeoperation)
        {
            using (OracleCommand loCommand = new OracleCommand("select stockexchangecode from exchangeoperation where firmnumber = :firmnumber and exchangeoperation = :exchangeoperation", gcConn))
            {
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", gcFirmnumber);
                loCommand.Parameters.Add("exchangeoperation", tcExchangeoperation);
                DataTable loResult = new DataTable();
                new OracleDataAdapter(loCommand).Fill(loResult);
                return loResult.Rows.Count == 0 ? string.Empty : Convert.ToString(loResult.Rows[0][0]);
            }
        }

        /// <summary>
        /// The setup parameters of a module of this firm. gcErrormessage starts with "HC" on
        /// success and holds the reason otherwise.
        /// </summary>
        public DataTable getsetupparameters(int tnDatasessionid, int tnModule)
        {
            try
            {
                DataTable loResult = new DataTable();
                OracleDataAdapter loAdapter = new OracleDataAdapter("select * from setupparameters where firmnumber = :firmnumber and moduleid = :moduleid", gcConn);
                loAdapter.SelectCommand.BindByName = true;
                loAdapter.SelectCommand.Parameters.Add("firmnumber", gcFirmnumber);
                loAdapter.SelectCommand.Parameters.Add("moduleid", tnModule);
                loAdapter.Fill(loResult);
                gcErrormessage = loResult.Rows.Count == 0 ? "No setup parameters found for module " + tnModule : "HC";
                return loResult;
            }
            catch (Exception loException)
            {
                gcErrormessage = loException.Message;
                return null;
            }
        }

        /// <summary>
        /// 1 when the day is open for the exchange, 0 with the reason in gcErrormessage when it
        /// is locked.
        /// </summary>
        public int checklockstatus(string tcExchangecode, string tcModule, string tcSubmodule, int tnSettlement, string tcField, DateTime tdDate, bool tlCheckdate)
        {
            using (OracleCommand loCommand = new OracleCommand("select count(*) from lockstatus where firmnumber = :firmnumber and exchangecode = :exchangecode and lockdate = :lockdate", gcConn))
            {
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", gcFirmnumber);
                loCommand.Parameters.Add("exchangecode", tcExchangecode);
                loCommand.Parameters.Add("lockdate", OracleDbType.Date).Value = tdDate.Date;
                DataTable loResult = new DataTable();
                new OracleDataAdapter(loCommand).Fill(loResult);
                if (Convert.ToInt32(loResult.Rows[0][0]) > 0)
                {
                    gcErrormessage = "Transactions of " + tdDate.ToString("dd/MM/yyyy") + " are locked for exchange " + tcExchangecode;
                    return 0;
                }
                return 1;
            }
        }
    }
}
