using System;
using System.IO;
using System.Net;

namespace ftpservertransfer
{
    /// <summary>
    /// Sends a file to the file server with a PUT request.
    /// </summary>
    public class WebRequestput
    {
        /// <summary>
        /// Puts the local file under the remote name at tcServer, or at the address in the
        /// SEBIMTF_UPLOADURL setting when tcServer is empty. gcErrormessage is "OK" when the
        /// server took the file, the reason otherwise.
        /// </summary>
        public static void Serverfileupload(string tcServer, string tcLocalfile, string tcRemotefile, Ldcommon.ldclasslibrary loLdcommon)
        {
            try
            {
                string lcServer = string.IsNullOrEmpty(tcServer) ? Environment.GetEnvironmentVariable("SEBIMTF_UPLOADURL") : tcServer;
                if (string.IsNullOrEmpty(lcServer))
                {
                    loLdcommon.gcErrormessage = "Upload address is not set (SEBIMTF_UPLOADURL).";
                    return;
                }
#pragma warning disable SYSLIB0014
                WebRequest loRequest = WebRequest.Create(lcServer.TrimEnd('/') + "/" + tcRemotefile);
#pragma warning restore SYSLIB0014
                loRequest.Method = "PUT";
                using (Stream loRequeststream = loRequest.GetRequestStream())
                using (FileStream loFile = File.OpenRead(tcLocalfile))
                {
                    loFile.CopyTo(loRequeststream);
                }
                using (WebResponse loResponse = loRequest.GetResponse())
                {
                    loLdcommon.gcErrormessage = "OK";
                }
            }
            catch (Exception loException)
            {
                loLdcommon.gcErrormessage = "Upload of " + tcLocalfile + " failed. " + loException.Message;
            }
        }
    }
}
