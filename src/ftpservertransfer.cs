using System;
using System.IO;
using System.Net;

namespace ftpservertransfer
{
    public static class WebRequestput
    {
        /// <summary>
        /// Uploads tcLocalfile under tcRemotefilename to the folder or URL tcServer names, or to the
        /// database server's dump directory (gcOracledmpdir) when tcServer is empty. On success
        /// gcErrormessage starts with "OK"; otherwise it holds the error.
        /// </summary>
        public static void Serverfileupload(string tcServer, string tcLocalfile, string tcRemotefilename, Ldcommon.ldclasslibrary loLdcommon)
        {
            try
            {
                string lcTarget = string.IsNullOrEmpty(tcServer) ? loLdcommon.gcOracledmpdir : tcServer;
                Uri loUri = new Uri(new Uri(lcTarget.TrimEnd('/') + "/"), tcRemotefilename);
#pragma warning disable SYSLIB0014
                WebRequest loRequest = WebRequest.Create(loUri);
#pragma warning restore SYSLIB0014
                loRequest.Method = loUri.Scheme == Uri.UriSchemeFtp ? WebRequestMethods.Ftp.UploadFile : WebRequestMethods.Http.Put;
                using (FileStream loLocal = File.OpenRead(tcLocalfile))
                using (Stream loRemote = loRequest.GetRequestStream())
                {
                    loLocal.CopyTo(loRemote);
                }
                loRequest.GetResponse().Dispose();
                loLdcommon.gcErrormessage = "OK file " + tcRemotefilename + " uploaded";
            }
            catch (Exception loError)
            {
                loLdcommon.gcErrormessage = "Upload failed : " + loError.Message;
            }
        }
    }
}
