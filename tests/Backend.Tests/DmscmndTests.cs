/*
 * Tests dmscmnd's command-line entry point by capturing what Main prints while it talks to
 * one-shot HTTP servers on loopback ports. Run swaps Console.Out for a StringWriter and restores
 * it in finally, so the console is put back even if Main throws. The Console collection keeps
 * these tests from running alongside the other console users. FreePort is also used by the gateway
 * test classes. Each OneShotServer accepts one request on its own thread and records its path,
 * content type and body for the assertions.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Runs dmscmnd's Main against HTTP listeners on 127.0.0.1.</summary>
    [Collection("Console")]
    public class DmscmndTests
    {
        internal static string Run(params string[] args)
        {
            TextWriter saved = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try { dmscmnd.Program.Main(args); }
            finally { Console.SetOut(saved); }
            return output.ToString();
        }

        internal static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so the caller
            // can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Answers one request with the reply given, recording its path, content type and body.</summary>
        private sealed class OneShotServer : IDisposable
        {
            public readonly int Port = FreePort();
            /// <summary>
            /// Set by the server thread before it replies, so they are filled in once the caller
            /// has its reply.
            /// </summary>
            public string Path, ContentType, Body;
            private readonly HttpListener listener = new HttpListener();
            private readonly Thread thread;

            public OneShotServer(string reply)
            {
                listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                listener.Start();
                thread = new Thread(() =>
                {
                    try
                    {
                        // Blocks until one request arrives; if the listener is closed first,
                        // GetContext throws and the catch ends the thread quietly.
                        HttpListenerContext context = listener.GetContext();
                        Path = context.Request.Url.AbsolutePath;
                        ContentType = context.Request.ContentType;
                        Body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(reply);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        // Closing the response finishes the reply; this server handles no further
                        // requests.
                        context.Response.Close();
                    }
                    catch (Exception) { }
                });
                thread.Start();
            }

            public void Dispose()
            {
                // Waits up to five seconds for the request to complete before closing the
                // listener.
                thread.Join(5000);
                listener.Close();
            }
        }

        [Fact]
        public void PostsTheKeysToTheCommandPageAndPrintsTheReply()
        {
            using (OneShotServer server = new OneShotServer("OK: 42"))
            {
                string output = Run("host:127.0.0.1:" + server.Port, "command:send-message", "to:+15550001", "message:Hi there");
                // Disposed early so the server thread has finished before Path, ContentType and
                // Body are checked.
                server.Dispose();
                Assert.Equal("OK: 42", output.Trim());
                Assert.Equal("/http/send-message", server.Path);
                Assert.Equal("application/x-www-form-urlencoded", server.ContentType);
                // Form encoding writes + as %2b and the space as +.
                Assert.Equal("to=%2b15550001&message=Hi+there", server.Body);
            }
        }

        [Fact]
        public void PassesOverAHostThatAnswersErrorOrRefuses()
        {
            using (OneShotServer failing = new OneShotServer("ERROR:302 busy"))
            using (OneShotServer working = new OneShotServer("OK: 7"))
            {
                // The first host replies with an ERROR line, so dmscmnd tries the second one and
                // prints only its reply.
                string output = Run("host:127.0.0.1:" + failing.Port, "host:127.0.0.1:" + working.Port, "command:request-server-status");
                Assert.Equal("OK: 7", output.Trim());
                // Shows that the failing host was asked first, on the same command page.
                Assert.Equal("/http/request-server-status", failing.Path);
            }
            using (OneShotServer working = new OneShotServer("OK: 8"))
            {
                // A fresh FreePort has nothing listening, so the connection is refused and the
                // next host is tried.
                string output = Run("host:127.0.0.1:" + FreePort(), "host:127.0.0.1:" + working.Port, "command:send-message");
                Assert.Equal("OK: 8", output.Trim());
            }
        }

        [Fact]
        public void AnUnreachableHostAlonePrintsError301()
        {
            string output = Run("host:127.0.0.1:" + FreePort(), "command:send-message");
            // With its only host refusing, dmscmnd prints a line that starts with ERROR:301.
            Assert.StartsWith("ERROR:301 ", output.Trim());
        }

        [Fact]
        public void NoArgumentsPrintsTheUsage()
        {
            // Run with no arguments still returns the output, which contains the usage text.
            Assert.Contains("Usage:", Run());
        }
    }
}
