/*
 * Builds and runs an Oracle query that lists MTF client report rows for one firm and transaction
 * date. The rows are narrowed by the caller's login branch, by an optional bounced-payment or
 * failed-upload list, and by SQL fragments the caller supplies. Each result row then becomes an
 * attachment row that points at a per-client PDF and records whether that file exists. The method
 * takes the open connection, the login context and the error message from the shared
 * ldclasslibrary object. Any failure or empty result returns null, with the reason left in
 * gcErrormessage. The method stores its adapter on that object, and the finally block disposes and
 * clears both the adapter and the connection, so each call needs a freshly opened connection.
 */
namespace sebimtf
{
    public partial class Sebimtfdetails : BLL.BllDisposable
    {
        #region  DIGITAL CLIENTFILTER

        /// <summary>
        /// Returns a table shaped like gtempattachpathmstsebi with one row per distinct report row,
        /// or null. tnPrintonlybounced takes priority over tnPrintonlyFailures when both are 1.
        /// tcMainstring, tcSubstring and tcClientnamefilter are pasted into the WHERE clause as
        /// they are. Each must therefore be empty or valid SQL that continues a condition list.
        /// They may refer to the aliases a, c, pc, amps, mut, up and br, and to fl when a print
        /// flag is set.
        /// </summary>
        public System.Data.DataTable Sebimtfdigitalclifilter(
            System.DateTime tdTransactiondate,
            Ldcommon.ldclasslibrary loLdcommon,
            int tnAngleselection,
            int tnDatasessionid,
            string tcClientfilter,
            string tcClientnamefilter,
            string tcDigitalprovider,
            string tcFilepath,
            int tnPrintonlybounced,
            int tnPrintonlyFailures,
            string tcMainstring,
            string tcSubstring)
        {
            // Declared outside the try so the catch block can log the SQL that was being built or
            // run when the failure happened. It is set to null after the attachment loop, so a
            // failure after that point logs no SQL.
            string lcCommandText = null;
            System.Data.DataTable loDatasource;
            try
            {
                // The method never opens the connection, so it must arrive open. This early return
                // still passes through the finally block, which disposes the connection.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection To Database Could Not Be Established.";
                    return null;
                }
                else
                {
                    // CHECK WHETHER OPERATING SYSTEM IS 64 BIT
                    if (System.Environment.Is64BitOperatingSystem)
                    {
                        // A 32-bit process on a 64-bit system is refused. On a 32-bit system this
                        // check is skipped and the query runs.
                        if (!System.Environment.Is64BitProcess)
                        {
                            loLdcommon.gcErrormessage = "Please Launch The Application As A 64 Bit Process To Make Optimum Utilisation Of System Resources.";

                            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }

                            return null;
                        }
                    }

                    // CREATE DATATABLE
                    loDatasource = new System.Data.DataTable();

                    // Single quotes are doubled so the firm number can sit inside a quoted SQL
                    // literal. A null firm number stays null, and C# concatenates null as an empty
                    // string.
                    string lcFirmnumber = loLdcommon.gcFirmnumber?.Replace("'", "''");

                    // Both filters stay empty, and no branch or multilevel condition is added,
                    // unless the branch id starts with "0" and is not exactly "0".
                    string lcMultilevelfilter = string.Empty;
                    string lcBranchcode = string.Empty;

                    // An empty gcBranchid makes Substring throw, and the catch block reports it.
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                    {
                        if (loLdcommon.gcBranchid != "0")
                        {
                            // IF SUB HEAD OFFICE OR BRANCH HEAD OFFICE
                            if (loLdcommon.gnSubho == 1)
                            {
                                // When there are more than 75 sub-branches and the login is not
                                // individual, the sub-branches are resolved in the database
                                // through branchuserlist for the current user instead of being
                                // listed inline. The multilevel filter is built only in the inline
                                // case below.
                                if (loLdcommon.gaSubbranchho.Length > 75 && loLdcommon.gnIndividuallogin != 1)
                                {
                                    lcBranchcode = " and substr(trim(a.clientcode),1,6) in (select branchcode from branchuserlist";
                                    lcBranchcode = lcBranchcode + " where firmnumber = '" + lcFirmnumber +
                                                                  "' and userid = '" + loLdcommon.gcUserid?.Replace("'", "''") + "'";
                                    lcBranchcode = lcBranchcode + ") ";
                                }
                                else
                                {
                                    // Builds an OR group of six-character client-code prefixes.
                                    // The group closes at the first blank entry that follows a
                                    // filled one. For example, {"X", "Y", ""} yields " and
                                    // (substr(trim(a.clientcode),1,6) = 'X' or
                                    // substr(trim(a.clientcode),1,6) = 'Y')", and entries after
                                    // the blank are ignored.
                                    lcBranchcode = " and (";

                                    for (int i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                    {
                                        lcBranchcode = lcBranchcode + "substr(trim(a.clientcode),1,6) = '" + loLdcommon.gaSubbranchho[i]?.Replace("'", "''") + "'";

                                        if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                        {
                                            // Trim() throws if the next entry is null, and that
                                            // exception reaches the catch block.
                                            if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                            {
                                                lcBranchcode = lcBranchcode + " or ";
                                            }
                                            else
                                            {
                                                lcBranchcode = lcBranchcode + ")";
                                                break;
                                            }
                                        }
                                    }
                                    // If the loop reaches the end without meeting a blank, the
                                    // last text appended is a closing quote, so the group is
                                    // closed here. After a break the string already ends with ")".
                                    if (!lcBranchcode.EndsWith(")")) lcBranchcode = lcBranchcode + ")";

                                    // MULTILEVEL LOGIN
                                    if ((loLdcommon.gnFamilyfilter == 1) ||
                                        (loLdcommon.gnSubFamilyfilter == 1) ||
                                        (loLdcommon.gnDealerfilter == 1) ||
                                        (loLdcommon.gnTeamleaderfilter == 1) ||
                                        (loLdcommon.gnIntroducerfilter == 1) ||
                                        (loLdcommon.gnRelationshipfilter == 1) ||
                                        (loLdcommon.gnCurDealerfilter == 1))
                                    {
                                        // The flags are checked for each entry but never change
                                        // inside the loop, so every entry is compared against the
                                        // same column. The first set flag wins, in the order
                                        // family, subfamily, dealer, current dealer, team leader,
                                        // introducer. Relationship is used only when none of those
                                        // is set.
                                        lcMultilevelfilter += " and (";

                                        for (int i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                        {
                                            if (loLdcommon.gnFamilyfilter == 1)
                                            {
                                                lcMultilevelfilter = lcMultilevelfilter + "trim(a.familycode) = '" + loLdcommon.gaSubbranchcode[i]?.Replace("'", "''") + "'";
                                            }
                                            else if (loLdcommon.gnSubFamilyfilter == 1)
                                            {
                                                lcMultilevelfilter = lcMultilevelfilter + "trim(a.subfamilycode) = '" + loLdcommon.gaSubbranchcode[i]?.Replace("'", "''") + "'";
                                            }
                                            else if (loLdcommon.gnDealerfilter == 1)
                                            {
                                                lcMultilevelfilter = lcMultilevelfilter + "trim(a.dealercode) = '" + loLdcommon.gaSubbranchcode[i]?.Replace("'", "''") + "'";
                                            }
                                            else if (loLdcommon.gnCurDealerfilter == 1)
                                            {
                                                lcMultilevelfilter = lcMultilevelfilter + "trim(a.curdealercode) = '" + loLdcommon.gaSubbranchcode[i]?.Replace("'", "''") + "'";
                                            }
                                            else if (loLdcommon.gnTeamleaderfilter == 1)
                                            {
                                                lcMultilevelfilter = lcMultilevelfilter + "trim(a.teamleadercode) = '" + loLdcommon.gaSubbranchcode[i]?.Replace("'", "''") + "'";
                                            }
                                            else if (loLdcommon.gnIntroducerfilter == 1)
                                            {
                                                lcMultilevelfilter = lcMultilevelfilter + "trim(a.introducercode) = '" + loLdcommon.gaSubbranchcode[i]?.Replace("'", "''") + "'";
                                            }
                                            else
                                            {
                                                lcMultilevelfilter = lcMultilevelfilter + "trim(a.relationshipcode) = '" + loLdcommon.gaSubbranchcode[i]?.Replace("'", "''") + "'";
                                            }

                                            // This applies the same stop-at-first-blank rule as
                                            // the branch list, here to gaSubbranchcode.
                                            if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                            {
                                                if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                                {
                                                    lcMultilevelfilter = lcMultilevelfilter + " or ";
                                                }
                                                else
                                                {
                                                    lcMultilevelfilter = lcMultilevelfilter + ")";
                                                    break;
                                                }
                                            }
                                        }
                                        // Closes the group when no blank entry ended the loop
                                        // early.
                                        if (!lcMultilevelfilter.EndsWith(")")) lcMultilevelfilter = lcMultilevelfilter + ")";
                                    }
                                }
                            }
                            else
                            {
                                // A login that is not a sub-head-office login is limited to client
                                // codes whose first six characters equal its own branch code.
                                lcBranchcode = " and substr(trim(a.clientcode),1,6) = '" + loLdcommon.gcBranchcode?.Replace("'", "''") + "'";
                            }
                        }
                    }

                    // Both strings stay empty when neither print flag is 1. In that case the main
                    // query has no WITH clause and no join to fl.
                    string lcEmailidrrecipient = string.Empty;
                    string lcEmailstring = string.Empty;

                    if (tnPrintonlybounced == 1)
                    {
                        if (!string.IsNullOrEmpty(tcClientfilter))
                        {
                            // The comma-separated client list becomes an IN list. "A,B" gives "
                            // and trim(clientcode) in ('A','B')". Spaces are kept, so "A, B" gives
                            // ('A',' B').
                            lcEmailidrrecipient = " and trim(clientcode) in ('" + tcClientfilter.Replace("'", "''").Replace(",", "','") + "')";
                        }

                        // fl collects report-list rows for this firm and reporting date where
                        // three conditions hold. The client had a bounce on the transaction date
                        // in either the cheque or the ACH temp table, with an open flag other than
                        // 2 and a non-null reference. The client also has no resolved entry with
                        // resolvedflag 1 for that date. Each fl row is marked BOUNCED.
                        lcEmailstring += "with fl as (select a.clientcode as fclientcode,'BOUNCED' as fstatus,";
                        lcEmailstring += " a.documentname as fdocumentname,a.reason as freason,";
                        lcEmailstring += " a.emailid as femailid,a.reportingtime as freportingtime,";
                        lcEmailstring += " a.dpcode as fdpcode,a.dpid as fdpid";
                        lcEmailstring = lcEmailstring + " from emailawbserverlist_details a where a.firmnumber='" + lcFirmnumber + "'";
                        lcEmailstring += " and a.documentid=4";
                        // Dates are written with the invariant culture as a two-digit day, an
                        // English three-letter month and a four-digit year. The SQL text therefore
                        // does not change with the machine's regional settings.
                        lcEmailstring = lcEmailstring + " and a.reportingdate='" + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' ";
                        lcEmailstring += " and trim(a.clientcode) in (";
                        lcEmailstring += " select distinct trim(clientcode) from (";
                        lcEmailstring += " select tempclient as clientcode,bankrefno as bounceref,firmnumber,transacdate,openflag";
                        lcEmailstring += " from bouncedchqdetails_temp";
                        lcEmailstring += " union all";
                        lcEmailstring += " select tempclient as clientcode,paymentref as bounceref,firmnumber,transacdate,openflag";
                        lcEmailstring += " from bouncedachdetails_temp";
                        lcEmailstring += " ) bc";
                        lcEmailstring += " where openflag<>2";
                        // The optional client list is applied to the bounce rows here and again to
                        // the resolved rows below.
                        lcEmailstring = lcEmailstring + " and bounceref is not null" + lcEmailidrrecipient;
                        lcEmailstring = lcEmailstring + " and transacdate='" + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' ";
                        lcEmailstring += " ) and trim(a.clientcode) not in (";
                        lcEmailstring += " select distinct trim(clientcode) from (";
                        lcEmailstring += " select";
                        lcEmailstring += " clientcode,firmnumber,transacdate,resolvedflag";
                        lcEmailstring += " from bounceresolveddetails";
                        lcEmailstring = lcEmailstring + " where firmnumber='" + lcFirmnumber + "'";
                        lcEmailstring = lcEmailstring + " and resolvedflag=1" + lcEmailidrrecipient + " ";
                        lcEmailstring += " ) rs";
                        lcEmailstring = lcEmailstring + " where transacdate='" + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' ";
                        lcEmailstring += " ))";
                    }
                    else if (tnPrintonlyFailures == 1)
                    {
                        if (!string.IsNullOrEmpty(tcClientfilter))
                        {
                            lcEmailidrrecipient = " and trim(clientcode) in ('" + tcClientfilter.Replace("'", "''").Replace(",", "','") + "')";
                        }

                        // Reached only when the bounced flag is not 1. fl then holds report-list
                        // rows for the firm and transaction date whose founduploaded is null or 0,
                        // each marked FAILED.
                        lcEmailstring += "with fl as (select a.clientcode as fclientcode,'FAILED' as fstatus,";
                        lcEmailstring += " a.documentname as fdocumentname,a.reason as freason,";
                        lcEmailstring += " a.emailid as femailid,a.reportingtime as freportingtime,";
                        lcEmailstring += " a.dpcode as fdpcode,a.dpid as fdpid";
                        lcEmailstring = lcEmailstring + " from emailawbserverlist_details a where a.firmnumber='" + lcFirmnumber + "'";
                        // nvl treats a missing founduploaded value as 0, so rows that were never
                        // marked are also counted as failures.
                        lcEmailstring = lcEmailstring + " and nvl(a.founduploaded,0)=0" + lcEmailidrrecipient;
                        lcEmailstring = lcEmailstring + " and transacdate='" + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' ";
                        lcEmailstring += " and a.documentid=4)";
                    }

                    string lcFirmfilter = " and a.firmnumber='" + lcFirmnumber + "'";

                    // The outer SELECT DISTINCT collapses duplicate rows that the joins can
                    // produce, for example when fl has several rows for one client. It also adds
                    // the firm number and the report date as constant columns.
                    lcCommandText = "select distinct clm_code,clm_name, decode(email,null,email,ltrim(rtrim(email))) as email,to_char(joindate, 'DDMMYYYY') as joindate,luinvoice_no,email1,bounce,to_char(createdate, 'DDMMYYYY') as createdate, ";
                    lcCommandText += "ifoliono,ifoliobal,ifoliovaltn,dpfoliono,dpfoliobal,dpfoliovaltn, ";
                    lcCommandText += "fxfoliono,fxfoliobal,fxfoliovaltn,invno,invdate,schemecode, ";
                    lcCommandText += "schemedesc,frequency103,contractnumber,branch_code,bouncescodeno,nvl(ISNFO,'NFO') isnfo,productcode, ";
                    lcCommandText = lcCommandText + "productdescription,ampsbank_name,returnrec,upname,upcode as uploadcode,ladder,return_chqamt,SUBDOMAINCODE,'" + lcFirmnumber + "'";
                    lcCommandText = lcCommandText + " as firmcode,'" + tdTransactiondate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' ";
                    lcCommandText += "as reportdate from ( ";
                    // The WITH clause, when built, opens the inline view, so the text reads "from
                    // ( with fl as (...) select ...)" and fl is visible only inside that view.
                    lcCommandText = lcCommandText + " " + lcEmailstring;
                    lcCommandText += " select";
                    lcCommandText += " trim(a.clientcode) as clm_code,c.clm_name,c.email,c.joindate,";
                    lcCommandText += " a.luinvoice_no,a.emailid as email1,a.bounce,a.createdate,";
                    lcCommandText += " a.ifoliono,a.ifoliobal,a.ifoliovaltn,";
                    lcCommandText += " a.dpfoliono,a.dpfoliobal,a.dpfoliovaltn,";
                    lcCommandText += " a.fxfoliono,a.fxfoliobal,a.fxfoliovaltn,";
                    lcCommandText += " a.invno,a.invdate,a.schemecode,a.schemedesc,a.frequency103,";
                    lcCommandText += " a.contractnumber,a.branch_code,a.bouncescodeno,a.isnfo,";
                    lcCommandText += " pc.productcode,pc.productname as productdescription,";
                    lcCommandText += " amps.ampsbank_name,a.returnrec,";
                    lcCommandText += " up.upname,up.upcode,";
                    lcCommandText += " a.ladder,a.return_chqamt,mut.SUBDOMAINCODE,a.production";
                    lcCommandText += " from mtfclientreport_details a";
                    // Every lookup is a left outer join, so a report row with no match is kept
                    // with null lookup columns. A lookup that returns several distinct rows for
                    // one key repeats the report row once for each.
                    lcCommandText += " left outer join (select distinct clm_code,clm_name,email,clientdate as joindate";
                    lcCommandText += " from clientmaster) c";
                    lcCommandText += " on trim(a.clientcode)=trim(c.clm_code)";
                    lcCommandText += " left outer join (select distinct product_code as productcode,product_name as productname";
                    lcCommandText += " from prodmstcorp) pc";
                    lcCommandText += " on pc.productcode=a.amccode";
                    lcCommandText += " left outer join (select distinct ampsbank_bankcode,ampsbank_name";
                    lcCommandText += " from rtausercode) amps";
                    lcCommandText += " on amps.ampsbank_bankcode=a.transact_mode";
                    lcCommandText += " left outer join (select distinct setupcode as SUBDOMAINCODE,clm_code";
                    lcCommandText += " from isettingdet where setupheadercode='001') mut";
                    lcCommandText += " on trim(a.clientcode)=trim(mut.clm_code)";
                    lcCommandText += " left outer join (select distinct uploadcode as upcode,uploadname as upname";
                    lcCommandText += " from uploadmaster) up";
                    lcCommandText += " on up.upcode=a.uploadcode";
                    lcCommandText += " left outer join (select distinct branchcode as bbranchcode from branchmaster) br";
                    lcCommandText += " on br.bbranchcode=a.branch_code";

                    // This inner join keeps only clients present in fl, which is what limits the
                    // report to bounced or failed clients.
                    if (tnPrintonlybounced == 1 || tnPrintonlyFailures == 1)
                    {
                        lcCommandText += " inner join fl";
                        lcCommandText += " on trim(fl.fclientcode)=trim(a.clientcode)";
                    }

                    // "where 1=1" lets every fragment that follows start with " and".
                    lcCommandText = lcCommandText + " where 1=1" + lcFirmfilter + " ";
                    // The fragments are appended in this order, and any empty one adds nothing.
                    lcCommandText = lcCommandText + tcMainstring + tcSubstring + lcBranchcode + lcMultilevelfilter + tcClientnamefilter;
                    lcCommandText += ") ";
                    // production is selected in the inner view only so it can be filtered here on
                    // the outer level.
                    lcCommandText += "where production =2";

                    // The adapter is stored on the shared object so the finally block can dispose
                    // it.
                    loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcCommandText, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDatasource);

                    // CHECK WHETHER ZERO RECORD RETURNED
                    if (loDatasource.Rows.Count == 0)
                    {
                        // An empty result counts as an error. The table is disposed and null is
                        // returned rather than an empty table.
                        loLdcommon.gcErrormessage = "No Records Found For Specified Filtering Options.";

                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        loDatasource?.Dispose();
                        loDatasource = null;
                        return null; // RETURN FROM THE FUNCTION
                    }

                    // OTHERWISE PREPARE ATTACHMENT PATH ROWS
                    System.Data.DataTable loDatasource1 = new System.Data.DataTable();
                    // The condition 1=2 returns no rows. Fill therefore only gives loDatasource1
                    // the columns of gtempattachpathmstsebi, ready for the rows added in memory
                    // below.
                    lcCommandText = "select ";
                    lcCommandText += "firmnumber,";
                    lcCommandText += "finyear,";
                    lcCommandText += "gcode,";
                    lcCommandText += "cano,";
                    lcCommandText += "docpath_id,";
                    lcCommandText += "transacdate,";
                    lcCommandText += "srcname,";
                    lcCommandText += "destname,";
                    lcCommandText += "matchkeyname,";
                    lcCommandText += "groupid,";
                    lcCommandText += "sessionid,";
                    lcCommandText += "scriptlist,";
                    lcCommandText += "ifoliono,";
                    lcCommandText += "invno,";
                    lcCommandText += "invdate,";
                    lcCommandText += "readme,";
                    lcCommandText += "schemecode,";
                    lcCommandText += "email,";
                    lcCommandText += "clm_name,";
                    lcCommandText += "filecount ";
                    lcCommandText += "from gtempattachpathmstsebi where 1=2";

                    loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcCommandText, loLdcommon.gcConn);
                    // Fill returns the number of rows added, which is 0 for this query.
                    int llSuccess = loLdcommon.moDataadapter.Fill(loDatasource1);

                    // Adds one attachment row per report row, in query order.
                    for (int llRowcount = 0; llRowcount <= loDatasource.Rows.Count - 1; llRowcount++)
                    {
                        string lcFilepath = string.Empty;
                        // The PDF path is the folder, then the transaction date as yyyyMMdd, then
                        // the trimmed client code. For example, folder C:\Reports and code "ABC1 "
                        // give C:\Reports\<yyyyMMdd>\ABC1.pdf. A DBNull client code converts to an
                        // empty string, which gives a file named ".pdf".
                        lcFilepath = tcFilepath + @"\" + tdTransactiondate.ToString("yyyyMMdd") + @"\" + System.Convert.ToString(loDatasource.Rows[llRowcount]["clm_code"]).Trim() + ".pdf";

                        System.Data.DataRow loNewrow1 = loDatasource1.NewRow();

                        // Fields are copied from the shared login object and the report row.
                        // srcname, destname, sessionid and scriptlist are left blank, and
                        // matchkeyname and readme are set to 0.
                        loNewrow1["firmnumber"] = loLdcommon.gcFirmnumber;
                        loNewrow1["finyear"] = loLdcommon.gcFinancialyear;
                        loNewrow1["gcode"] = loDatasource.Rows[llRowcount]["clm_code"];
                        loNewrow1["cano"] = loDatasource.Rows[llRowcount]["contractnumber"];
                        loNewrow1["docpath_id"] = "MTF";
                        loNewrow1["transacdate"] = tdTransactiondate;
                        loNewrow1["srcname"] = "";
                        loNewrow1["destname"] = "";
                        loNewrow1["matchkeyname"] = 0;
                        // groupid carries the full PDF path.
                        loNewrow1["groupid"] = lcFilepath;
                        loNewrow1["sessionid"] = "";
                        loNewrow1["scriptlist"] = "";
                        loNewrow1["ifoliono"] = loDatasource.Rows[llRowcount]["ifoliono"];
                        // invno and invdate come from luinvoice_no and createdate, not from the
                        // invno and invdate columns of the report row.
                        loNewrow1["invno"] = loDatasource.Rows[llRowcount]["luinvoice_no"];
                        loNewrow1["invdate"] = loDatasource.Rows[llRowcount]["createdate"];
                        loNewrow1["readme"] = 0;
                        // schemecode takes the product code from the prodmstcorp lookup. email
                        // takes the report row's own email id rather than the client master email.
                        loNewrow1["schemecode"] = loDatasource.Rows[llRowcount]["productcode"];
                        loNewrow1["email"] = loDatasource.Rows[llRowcount]["email1"];
                        loNewrow1["clm_name"] = loDatasource.Rows[llRowcount]["clm_name"];
                        // The file check runs on the machine executing this code at the moment the
                        // row is built. filecount is set as the text "1" or "0".
                        if (System.IO.File.Exists(lcFilepath))
                        {
                            loNewrow1["filecount"] = "1";
                        }
                        else
                        {
                            loNewrow1["filecount"] = "0";
                        }

                        loDatasource1.Rows.Add(loNewrow1);
                    }

                    lcCommandText = null;

                    // DISCONNECT CONNECTION
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    // Only loDatasource1 is returned, so the report table is disposed here.
                    loDatasource?.Dispose();
                    loDatasource = null;

                    // ToTable on the default view, which has no filter or sort set here, returns a
                    // new table with the same rows and columns.
                    return loDatasource1.DefaultView.ToTable();
                }
            }
            catch (System.Exception Ex)
            {
                string lcMethodList = string.Empty;
                // The method list is taken only when the pattern matches somewhere after the start
                // of the trace. It is the trace text from six characters past the first "at " to
                // the end.
                if (System.Text.RegularExpressions.Regex.IsMatch(Ex.StackTrace, @"at *\w*\.\w*\.|.*\("))
                {
                    if (System.Text.RegularExpressions.Regex.Match(Ex.StackTrace, @"at *\w*\.\w*\.|.*\(").Index > 0)
                    {
                        lcMethodList = System.Convert.ToString(Ex.StackTrace.Substring(Ex.StackTrace.IndexOf("at ", 0) + 6));
                    }
                }

                // The message joins a fixed class and function prefix, the exception message, this
                // method's name and the extracted call list.
                loLdcommon.gcErrormessage = "Error Occurred in class Sebimtfdetails - function Sebimtfdigitalclifilter  " +
                                            Ex.Message + System.Environment.NewLine + "Method Where Error Was Encountered - " +
                                            System.Reflection.MethodBase.GetCurrentMethod().Name + " -- List Of Methods Called - " + lcMethodList;

                // The firm number field is passed empty and the user field as a single space.
                // lcCommandText holds whichever query was assigned last, or null if the failure
                // came after the attachment loop.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, Ex.StackTrace, loLdcommon.gcErrormessage, "", " ", lcCommandText);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;
            }
            finally
            {
                // Runs after every return, including the early ones, so the shared object never
                // keeps this method's adapter or connection. The caller must open a new connection
                // before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }
}
