/*
 * Streams a URL to a local file in 8 KB chunks and returns true once the whole body has been
 * written. A WebException is turned into a false return, with its status name stored in
 * sWebException. Bad arguments, file errors and other exceptions are thrown to the caller after
 * the finally block closes whatever was opened.
 */
using System;
using System.IO;
using System.Net;

namespace NorvaVik.VersionApp
{
    //文件下載函數，功能說明：URL="http://downloads.example",filename="c:\\erw.txt"   
    public class WebDownload
    {
        /// <summary>
        /// Set to "" at the start of each call, "OK" after a full download, or the
        /// WebExceptionStatus name on failure. A status not listed in the switch leaves it "".
        /// </summary>
        public string sWebException = "";
        public WebDownload()
        {
        }
        public bool DownloadFile(string sUrl, string sLocalFilePath)
        {
            sWebException = "";
            // The checks are loose: "http" may appear anywhere in the URL, ignoring case, and the
            // path only needs one backslash. Both failures throw a plain Exception that wraps an
            // ArgumentException.
            if (sUrl.IndexOf("http", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                throw (new Exception("Argument Exception", new ArgumentException("Url format error.", "sUrl")));
            }
            if (sLocalFilePath.IndexOf("\\", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                throw (new Exception("Argument Exception", new ArgumentException("File Path format error.", "sLocalFilePath")));
            }
            // The folder is everything before the last backslash. For "C:\data\new\a.txt" that is
            // "C:\data\new", which is created along with any missing parent folders.
            if (!Directory.Exists(sLocalFilePath.Substring(0, sLocalFilePath.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase))))
            {
                Directory.CreateDirectory(sLocalFilePath.Substring(0, sLocalFilePath.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase)));
            }
            WebResponse webResponse = null;
            Stream responseStream = null;
            FileStream localFileStream = null;
            try
            {
                WebRequest webRequest = WebRequest.Create(sUrl);
                // 30000 ms limit on waiting for the response.
                webRequest.Timeout = 30000;
                webResponse = webRequest.GetResponse();

                responseStream = webResponse.GetResponseStream();
                byte[] responseStreamBytes = new byte[8192];
                // FileMode.Create overwrites an existing file. A download that fails midway leaves
                // a partial file behind.
                localFileStream = new FileStream(sLocalFilePath, FileMode.Create, FileAccess.Write);
                int responseStreamBytesLen = 0;

                do
                {
                    // Read may return fewer bytes than requested, so only the returned count is
                    // written. It returns 0 only at the end of the stream, which ends the loop.
                    responseStreamBytesLen = responseStream.Read(responseStreamBytes, 0, responseStreamBytes.Length);
                    if (responseStreamBytesLen > 0)
                    {
                        localFileStream.Write(responseStreamBytes, 0, responseStreamBytesLen);
                    }
                }
                while (responseStreamBytesLen > 0);

                // Closing flushes the file. A write error here is thrown before sWebException
                // becomes "OK".
                localFileStream.Close();
                responseStream.Close();
                webResponse.Close();
                sWebException = "OK";
            }
            catch (WebException we)
            {
                // Closes the error response that comes with statuses such as ProtocolError.
                if (we.Response != null)
                    we.Response.Close();
                switch (we.Status)
                {
                    case System.Net.WebExceptionStatus.CacheEntryNotFound:
                        sWebException = "CacheEntryNotFound";
                        break;
                    case System.Net.WebExceptionStatus.ConnectFailure:
                        sWebException = "ConnectFailure";
                        break;
                    case System.Net.WebExceptionStatus.ConnectionClosed:
                        sWebException = "ConnectionClosed";
                        break;
                    case System.Net.WebExceptionStatus.KeepAliveFailure:
                        sWebException = "KeepAliveFailure";
                        break;
                    case System.Net.WebExceptionStatus.MessageLengthLimitExceeded:
                        sWebException = "MessageLengthLimitExceeded";
                        break;
                    case System.Net.WebExceptionStatus.NameResolutionFailure:
                        sWebException = "NameResolutionFailure";
                        break;
                    case System.Net.WebExceptionStatus.Pending:
                        sWebException = "Pending";
                        break;
                    case System.Net.WebExceptionStatus.PipelineFailure:
                        sWebException = "PipelineFailure";
                        break;
                    case System.Net.WebExceptionStatus.ProtocolError:
                        sWebException = "ProtocolError";
                        break;
                    case System.Net.WebExceptionStatus.ProxyNameResolutionFailure:
                        sWebException = "ProxyNameResolutionFailure";
                        break;
                    case System.Net.WebExceptionStatus.ReceiveFailure:
                        sWebException = "ReceiveFailure";
                        break;
                    case System.Net.WebExceptionStatus.RequestCanceled:
                        sWebException = "RequestCanceled";
                        break;
                    case System.Net.WebExceptionStatus.RequestProhibitedByCachePolicy:
                        sWebException = "RequestProhibitedByCachePolicy";
                        break;
                    case System.Net.WebExceptionStatus.RequestProhibitedByProxy:
                        sWebException = "RequestProhibitedByProxy";
                        break;
                    case System.Net.WebExceptionStatus.SecureChannelFailure:
                        sWebException = "SecureChannelFailure";
                        break;
                    case System.Net.WebExceptionStatus.SendFailure:
                        sWebException = "SendFailure";
                        break;
                    case System.Net.WebExceptionStatus.ServerProtocolViolation:
                        sWebException = "ServerProtocolViolation";
                        break;
                    case System.Net.WebExceptionStatus.Success:
                        sWebException = "Success";
                        break;
                    case System.Net.WebExceptionStatus.Timeout:
                        sWebException = "Timeout";
                        break;
                    case System.Net.WebExceptionStatus.TrustFailure:
                        sWebException = "TrustFailure";
                        break;
                    case System.Net.WebExceptionStatus.UnknownError:
                        sWebException = "UnknownError";
                        break;
                }
                // The finally block runs before this false is returned.
                return (false);
            }
            finally
            {
                // Also reached when the connection drops or the file cannot be written.
                if (localFileStream != null)
                    localFileStream.Close();
                if (responseStream != null)
                    responseStream.Close();
                if (webResponse != null)
                    webResponse.Close();
            }
            // Reached only when the try block finished without an exception.
            return (true);
        }
    }
}
