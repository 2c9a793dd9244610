/*
 * Exports rows from an XML file into plain-text files and returns a table listing the files
 * written. Malphodoexport first checks the open database connection, the process bitness, the
 * destination folder and the XML file. It then reads the XML into a DataTable and fetches an
 * Oracle query result whose schema supplies the Filepath column. It makes two passes over the same
 * rows, and each pass opens a fresh pair of output and error files, sends every row with a
 * non-zero TM-Amount to one of them, and records both paths. Status and errors go back through the
 * shared ldclasslibrary object's gcErrormessage, and its connection and data adapter are disposed
 * on every exit.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;
using Metadata;
using Oracle.ManagedDataAccess.Client;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BllDisposable
    {
        /// <summary>
        /// Returns the path table on success and null on any failure, with the reason in
        /// loLdcommon.gcErrormessage. loLdcommon must hold an open gcConn and a gcUserid, and its
        /// connection is used up by this call.
        /// </summary>
        public DataTable Malphodoexport(ldclasslibrary loLdcommon, string tcXmlfilename, string tcFilepath)
        {
            string lcErrorstatus = string.Empty;
            StreamWriter Streamwr = null;
            StreamWriter lostreamwrerr = null;
            DirectoryInfo lodirectoryInfo = null;
            string lcDestinationpath;
            DataTable ldtSource;
            string lcFilefullname;
            string lcFileerrorfullname;
            DataTable Destinationtable;
            DataRow Destinationrow;
            int lilineno;
            DataTable result;
            try
            {
                // This check runs before any file work. The early return still passes through the
                // finally block, so the connection is disposed even though it is not closed here.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "DB Connection is not opened, Cannot complete the process";
                    return null;
                }
                // Only a 32-bit process on a 64-bit system is rejected; on a 32-bit system the
                // check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "You need to choose 64 bit setting in IIS to run this report";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // A blank path falls back to the system temp folder, which ends in a separator. A
                // supplied path is joined to file names without one, so "C:\out" yields files
                // named like "C:\outMalphodo_..." rather than files inside "C:\out".
                if (tcFilepath.Trim() == "")
                {
                    lcDestinationpath = Path.GetTempPath();
                }
                else
                {
                    lcDestinationpath = tcFilepath.Trim();
                }
                if (!Directory.Exists(lcDestinationpath))
                {
                    try
                    {
                        lodirectoryInfo = Directory.CreateDirectory(lcDestinationpath);
                    }
                    catch (Exception ex)
                    {
                        if (Regex.IsMatch(ex.StackTrace, "line"))
                        {
                            if (Regex.Match(ex.StackTrace, "line").Index > 0)
                            {
                                Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("Line", 0) + 6));
                            }
                        }
                        // A folder that cannot be created ends the export here. The error is
                        // logged with the literal "1000" and with lcErrorstatus, which is still
                        // empty at this point.
                        loLdcommon.gcErrormessage = "Cannot locate Destination path " + lcDestinationpath + " error occured.Please contact Administrator";
                        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "1000", lcErrorstatus);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                if (string.IsNullOrEmpty(tcXmlfilename))
                {
                    loLdcommon.gcErrormessage = "XML File Name NULL found Please contact Administrator";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                if (!File.Exists(tcXmlfilename))
                {
                    loLdcommon.gcErrormessage = "XML File " + tcXmlfilename.Trim() + " not found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                ldtSource = new DataTable();
                // ReadXml builds the columns from the file itself, so the TM-* columns read below
                // exist only if the XML provides them. A missing column throws and lands in the
                // catch block.
                XmlReadMode loReadmode = ldtSource.ReadXml(tcXmlfilename);
                lcFilefullname = string.Empty;
                lcFileerrorfullname = string.Empty;
                Destinationtable = new DataTable();
                // The query text is kept in lcErrorstatus so that a failure from here on logs the
                // SQL along with the error.
                lcErrorstatus = "Select * from Destinationtable ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcErrorstatus, loLdcommon.gcConn);
                // Fill gives Destinationtable its columns, including the Filepath column written
                // below. Any rows it fetches stay in the returned table ahead of the added path
                // rows.
                int liRowsfetched = loLdcommon.moDataadapter.Fill(Destinationtable);
                // The user id is trimmed, so user "u1 " writing to "C:\tmp\" produces
                // "C:\tmp\Malphodo_" followed by the 14-digit timestamp and "u1.txt". The
                // timestamp has one-second resolution.
                lcFilefullname = string.Concat(new string[]
                {
                    lcDestinationpath,
                    "Malphodo_",
                    DateTime.Now.ToString("yyyyMMddhhmmss"),
                    loLdcommon.gcUserid.Trim(),
                    ".txt"
                });
                // StreamWriter creates the file, or overwrites an existing one of the same name.
                Streamwr = new StreamWriter(lcFilefullname);
                lcFileerrorfullname = string.Concat(new string[]
                {
                    lcDestinationpath,
                    "Malphodo_Error_",
                    DateTime.Now.ToString("yyyyMMddhhmmss"),
                    loLdcommon.gcUserid.Trim(),
                    ".txt"
                });
                lostreamwrerr = new StreamWriter(lcFileerrorfullname);
                // Each pass adds two rows, output path then error path, so a query returning 3
                // rows gives a final table of 7 rows.
                Destinationrow = Destinationtable.NewRow();
                Destinationrow["Filepath"] = lcFilefullname;
                Destinationtable.Rows.Add(Destinationrow);
                Destinationrow = Destinationtable.NewRow();
                Destinationrow["Filepath"] = lcFileerrorfullname;
                Destinationtable.Rows.Add(Destinationrow);
                // The line counter is 1-based and advances for every source row, skipped ones
                // included, so TM-Line in an error entry is the row's position in the XML file.
                lilineno = 1;
                for (int i = 0; i <= ldtSource.Rows.Count - 1; i++)
                {
                    if (Convert.ToDouble(ldtSource.Rows[i]["TM-Amount"]) != 0.0)
                    {
                        // Convert.ToString turns DBNull into an empty string, so a row with a null
                        // data field goes to the error file just like one with an empty field.
                        if (!string.IsNullOrEmpty(Convert.ToString(ldtSource.Rows[i]["TM-Data-Field"])))
                        {
                            Streamwr.WriteLine(string.Concat(new string[]
                            {
                                "<TM-Amount>",
                                Convert.ToString(ldtSource.Rows[i]["TM-Amount"]),
                                "</TM-Amount>",
                                "<TM-Data-Field>",
                                Convert.ToString(ldtSource.Rows[i]["TM-Data-Field"]).Trim(),
                                "</TM-Data-Field><TM-ID-Debtor>",
                                Convert.ToString(ldtSource.Rows[i]["TM-ID-Debtor"]).Trim(),
                                "</TM-ID-Debtor>"
                            }));
                        }
                        else
                        {
                            // The line number is padded to 7 characters; for example, row 12
                            // becomes "12" plus five spaces, which keeps the following text
                            // aligned for numbers of up to seven digits.
                            lostreamwrerr.WriteLine(string.Concat(new string[]
                            {
                                "<Error><TM-Line>",
                                lilineno.ToString().PadRight(7, ' '),
                                "</TM-Line><TM-Veh>",
                                Convert.ToString(ldtSource.Rows[i]["TM-Veh"]),
                                "</TM-Veh>             ",
                                Convert.ToString(ldtSource.Rows[i][StringTable.GetString(350160)]),
                                StringTable.GetString(350181),
                                Convert.ToString(ldtSource.Rows[i]["TM-Amount"]),
                                "<TM-Amount>",
                                Convert.ToString(ldtSource.Rows[i]["TM-ID-Debtor"]),
                                "</TM-ID-Debtor></Error>"
                            }));
                        }
                    }
                    lilineno++;
                }
                // Both writers must be closed before they are replaced, because closing flushes
                // the buffered text. Without this, the first pair of files could be left
                // incomplete and still open.
                if (Streamwr != null)
                {
                    Streamwr.Close();
                }
                if (lostreamwrerr != null)
                {
                    lostreamwrerr.Close();
                }
                // The main file of this pass omits the underscore after the prefix, so its name
                // differs from the first pass's main file even within the same second.
                lcFilefullname = string.Concat(new string[]
                {
                    lcDestinationpath,
                    "Malphodo",
                    DateTime.Now.ToString("yyyyMMddhhmmss"),
                    loLdcommon.gcUserid.Trim(),
                    ".txt"
                });
                Streamwr = new StreamWriter(lcFilefullname);
                lcFileerrorfullname = string.Concat(new string[]
                {
                    lcDestinationpath,
                    StringTable.GetString(350275),
                    DateTime.Now.ToString("yyyyMMddhhmmss"),
                    loLdcommon.gcUserid.Trim(),
                    ".txt"
                });
                lostreamwrerr = new StreamWriter(lcFileerrorfullname);
                Destinationrow = Destinationtable.NewRow();
                Destinationrow["Filepath"] = lcFilefullname;
                Destinationtable.Rows.Add(Destinationrow);
                Destinationrow = Destinationtable.NewRow();
                Destinationrow["Filepath"] = lcFileerrorfullname;
                Destinationtable.Rows.Add(Destinationrow);
                lilineno = 1;
                // Same filter and routing as the first pass. Only the closing text of each error
                // line differs.
                for (int j = 0; j <= ldtSource.Rows.Count - 1; j++)
                {
                    if (Convert.ToDouble(ldtSource.Rows[j]["TM-Amount"]) != 0.0)
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(ldtSource.Rows[j]["TM-Data-Field"])))
                        {
                            Streamwr.WriteLine(string.Concat(new string[]
                            {
                                "<TM-Amount>",
                                Convert.ToString(ldtSource.Rows[j]["TM-Amount"]),
                                "</TM-Amount>",
                                "<TM-Data-Field>",
                                Convert.ToString(ldtSource.Rows[j]["TM-Data-Field"]).Trim(),
                                "</TM-Data-Field><TM-ID-Debtor>",
                                Convert.ToString(ldtSource.Rows[j]["TM-ID-Debtor"]).Trim(),
                                "</TM-ID-Debtor>"
                            }));
                        }
                        else
                        {
                            lostreamwrerr.WriteLine(string.Concat(new string[]
                            {
                                "<Error><TM-Line>",
                                lilineno.ToString().PadRight(7, ' '),
                                "</TM-Line><TM-Veh>",
                                Convert.ToString(ldtSource.Rows[j]["TM-Veh"]),
                                "</TM-Veh>             ",
                                Convert.ToString(ldtSource.Rows[j][StringTable.GetString(350160)]),
                                StringTable.GetString(350181),
                                Convert.ToString(ldtSource.Rows[j]["TM-Amount"]),
                                "<TM-Amount>",
                                Convert.ToString(ldtSource.Rows[j]["TM-ID-Debtor"]),
                                StringTable.GetString(350353)
                            }));
                        }
                    }
                    lilineno++;
                }
                if (Streamwr != null)
                {
                    Streamwr.Close();
                }
                if (lostreamwrerr != null)
                {
                    lostreamwrerr.Close();
                }
                Streamwr?.Dispose();
                lostreamwrerr?.Dispose();
                Streamwr = null;
                lostreamwrerr = null;
                ldtSource?.Dispose();
                ldtSource = null;
                Streamwr = null;
                lostreamwrerr = null;
                lcErrorstatus = null;
                Destinationrow = null;
                // gcErrormessage also carries the success message. The count includes any fetched
                // rows, not only the four path rows.
                loLdcommon.gcErrormessage = "Total Row count: " + Destinationtable.Rows.Count.ToString();
                result = Destinationtable;
            }
            catch (Exception ex)
            {
                string lcLineinfo = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        lcLineinfo = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, "line").Index + 5);
                    }
                }
                loLdcommon.gcErrormessage = "System Error: " + ex.Message + Environment.NewLine + "Error occured while processing " + MethodBase.GetCurrentMethod().Name + " \n" + lcLineinfo;
                // Writers still open when the failure happened are closed so their files are
                // released. Those files may hold only part of a pass.
                if (Streamwr != null)
                {
                    Streamwr.Close();
                }
                if (lostreamwrerr != null)
                {
                    lostreamwrerr.Close();
                }
                Streamwr?.Dispose();
                lostreamwrerr?.Dispose();
                Streamwr = null;
                lostreamwrerr = null;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP address are joined into one log argument. lcErrorstatus
                // carries the query text if the failure came after it was set.
                loLdcommon.WriteToErrorLog("Problem Selecting or updating data into Destination ", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcErrorstatus);
                result = null;
            }
            finally
            {
                // This block runs on every exit, early returns included, so the caller's adapter
                // and connection are always disposed and set to null. A later call needs a new
                // open connection in loLdcommon.gcConn.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
            return result;
        }
    }
}
