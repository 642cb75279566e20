using System;
using System.IO;
using System.Net;
using System.Text;
using NorvaVik.VersionApp;
using Xunit;

namespace NorvaVik.Tests
{
    public class WebDownloadTests : ServiceTest
    {
        const string sUrl = "http://localhost:1488/version.xml";

        /// <summary>
        /// Answers one request with the given status and body.
        /// </summary>
        static HttpListener ServeOnce(int iStatus, string sBody)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:1488/");
            listener.Start();
            listener.BeginGetContext(ar =>
            {
                HttpListenerContext context = listener.EndGetContext(ar);
                byte[] body = Encoding.UTF8.GetBytes(sBody);
                context.Response.StatusCode = iStatus;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);
            return listener;
        }

        [Fact]
        public void Body_LandsInFile()
        {
            string sBody = new string('v', 20000) + "<end/>";
            string sFile = Path.Combine(sFolder, "update") + "\\LU5_LMU.xml";
            HttpListener listener = ServeOnce(200, sBody);
            try
            {
                WebDownload client = new WebDownload();

                Assert.True(client.DownloadFile(sUrl, sFile));
                Assert.Equal("OK", client.sWebException);
                Assert.Equal(sBody, File.ReadAllText(sFile));
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void NotFound_GivesFalseWithProtocolError()
        {
            HttpListener listener = ServeOnce(404, "missing");
            try
            {
                WebDownload client = new WebDownload();

                Assert.False(client.DownloadFile(sUrl, sFolder + "\\LU5_LMU.xml"));
                Assert.Equal("ProtocolError", client.sWebException);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void UrlWithoutHttp_Throws()
        {
            Assert.Throws<Exception>(() => new WebDownload().DownloadFile("ftp://localhost/version.xml", sFolder + "\\LU5_LMU.xml"));
        }
    }
}
