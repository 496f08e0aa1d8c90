/*
 * Drives WinHttpConnection against an HttpListener on a free loopback port and checks what it
 * sends and what it reads back. Because the server echoes the request, a test can tell from the
 * response text which headers reached it. xUnit builds a new instance for each test, so each test
 * gets its own listener, which Dispose closes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CSPlatform.impl;
using Xunit;

namespace CSPlatform.Tests
{
    /// <summary>
    /// Runs against a local server that answers "method|content type|X-Test header|body", or 404
    /// for the path /missing.
    /// </summary>
    public class HttpConnectionTests : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_url;

        public HttpConnectionTests()
        {
            // Binding to port 0 lets the system choose a free port; the port is read and then
            // released so HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            m_listener.Prefixes.Add(m_url);
            m_listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        /// <summary>
        /// Answers one request per turn of the loop and ends when closing the listener makes the
        /// awaited call throw.
        /// </summary>
        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context = await m_listener.GetContextAsync();
                HttpListenerRequest request = context.Request;
                string body = new StreamReader(request.InputStream).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes(request.HttpMethod + "|" + request.ContentType + "|" + request.Headers["X-Test"] + "|" + body);
                context.Response.StatusCode = request.Url.AbsolutePath == "/missing" ? 404 : 200;
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        private static string ReadAll(InputStream input)
        {
            MemoryStream all = new MemoryStream();
            // A 4-byte buffer forces several read calls on every body, and reading stops on a
            // count of 0 or below.
            byte[] buffer = new byte[4];
            for (int count; (count = input.read(buffer, 0, buffer.Length)) > 0; )
            {
                all.Write(buffer, 0, count);
            }
            return Encoding.UTF8.GetString(all.ToArray());
        }

        [Fact]
        public void GetAndPostReadTheResponse()
        {
            WinHttpConnection get = new WinHttpConnection(m_url + "page", 0, false);
            get.setRequestMethod("GET");
            get.setRequestHeader("Content-Type", "text/plain");
            Assert.Equal(200, get.getResponseCode());
            // 6 is the byte length of the echoed "GET|||".
            Assert.Equal(6, get.getLength());
            // The Content-Type set on the GET does not reach the server, so the echoed content
            // type is empty.
            Assert.Equal("GET|||", ReadAll(get.openInputStream()));
            get.close();

            WinHttpConnection post = new WinHttpConnection(m_url, 0, false);
            post.setRequestMethod("POST");
            post.setRequestHeader("Content-Type", "text/plain");
            post.setRequestHeader("X-Test", "mine");
            post.setRequestHeader("User-Agent", "dropped");
            // getRequestProperty returns a header value that was set through setRequestHeader.
            Assert.Equal("mine", post.getRequestProperty("X-Test"));
            byte[] body = Encoding.UTF8.GetBytes("hello");
            OutputStream output = post.openOutputStream();
            output.write(body, 0, body.Length);
            output.close();
            // The body written and closed through openOutputStream is sent with the request.
            Assert.Equal("POST|text/plain|mine|hello", ReadAll(post.openInputStream()));
            Assert.Equal(200, post.getResponseCode());
            post.close();
        }

        [Fact]
        public void AnErrorStatusIsReadButABadUrlOrNoServerThrows()
        {
            WinHttpConnection missing = new WinHttpConnection(m_url + "missing", 0, false);
            // A 404 comes back as a code rather than an exception, and its body can still be read.
            Assert.Equal(404, missing.getResponseCode());
            Assert.Equal("GET|||", ReadAll(missing.openInputStream()));
            Assert.Throws<IOException>(() => new WinHttpConnection("not a url", 0, false).getResponseCode());
            // With the listener closed nothing answers on the port, so opening the response fails
            // with IOException.
            m_listener.Close();
            Assert.Throws<IOException>(() => new WinHttpConnection(m_url, 0, false).openInputStream());
        }

        [Fact]
        public void OpeningOnTheUIThreadOrAfterCloseThrows()
        {
            WinHttpConnection connection = new WinHttpConnection(m_url, 0, false);
            Exception thrown = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The call runs on the UI thread through the dispatcher, and the recorded exception is
            // checked after waiting up to 5 seconds.
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                thrown = Record.Exception(() => connection.openInputStream());
                done.Set();
            });
            Assert.True(done.Wait(5000));
            Assert.IsType<IOException>(thrown);

            connection.close();
            // Once closed, the connection refuses both streams.
            Assert.Throws<IOException>(() => connection.openInputStream());
            Assert.Throws<IOException>(() => connection.openOutputStream());
        }
    }
}
