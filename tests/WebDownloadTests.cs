/*
 * Tests WebDownload.DownloadFile against throwaway servers on localhost port 1488. A one-shot
 * HttpListener covers a full download and a 404, and a raw TcpListener cuts a chunked reply short.
 * A non-http URL is also tried. Every test closes its listener in finally so the port is free for
 * the next one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NorvaVik.VersionApp;
using Xunit;

namespace NorvaVik.Tests
{
    public class WebDownloadTests : ServiceTest
    {
        /// <summary>
        /// This must match the prefix ServeOnce registers and the port the TcpListener binds, so
        /// either fake server answers it.
        /// </summary>
        const string sUrl = "http://localhost:1488/version.xml";

        /// <summary>
        /// Answers one request with the given status and body.
        /// </summary>
        static HttpListener ServeOnce(int iStatus, string sBody)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:1488/");
            listener.Start();
            // BeginGetContext is called only once, so just the first request gets an answer. The
            // caller closes the returned listener when done.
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
            // The body is 20006 characters and ends in a marker, so any truncated or reordered
            // file fails the comparison below.
            string sBody = new string('v', 20000) + "<end/>";
            string sFile = Path.Combine(sFolder, "update") + "\\LU5_LMU.xml";
            HttpListener listener = ServeOnce(200, sBody);
            try
            {
                WebDownload client = new WebDownload();

                Assert.True(client.DownloadFile(sUrl, sFile));
                // On success sWebException is expected to read "OK" rather than stay empty.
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
                // A 404 must be reported as "ProtocolError" while DownloadFile still returns
                // false.
                Assert.Equal("ProtocolError", client.sWebException);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void ConnectionDroppedMidway_GivesFalseAndLeavesNoFileOpen()
        {
            string sFile = sFolder + "\\LU5_LMU.xml";
            TcpListener listener = new TcpListener(IPAddress.Loopback, 1488);
            listener.Start();
            listener.BeginAcceptTcpClient(ar =>
            {
                // The server goes away 9000 bytes into a 16384-byte chunk.
                using (TcpClient client = listener.EndAcceptTcpClient(ar))
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream);
                    // The request headers are consumed up to the blank line before the reply is
                    // written.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    // Chunk size 4000 is hex for 16384 bytes, but only 9000 follow; leaving the
                    // using block closes the socket mid-chunk.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n4000\r\n" + new string('v', 9000));
                    stream.Write(answer, 0, answer.Length);
                }
            }, null);
            try
            {
                Assert.False(new WebDownload().DownloadFile(sUrl, sFile));

                // Opening with FileShare.None throws if DownloadFile still holds a handle on the
                // file.
                new FileStream(sFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void UrlWithoutHttp_Throws()
        {
            // Assert.Throws matches the exact type, so a subclass of Exception would fail this
            // test.
            Assert.Throws<Exception>(() => new WebDownload().DownloadFile("ftp://localhost/version.xml", sFolder + "\\LU5_LMU.xml"));
        }
    }
}
