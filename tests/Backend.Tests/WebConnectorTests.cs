/*
 * Integration tests for the Web Connector plug-in. One WebConnectorFixture starts the connector on
 * a free local port and waits until it accepts TCP connections. Every test in WebConnectorTests
 * then shares that running connector. The tests talk to it in two ways: raw HTTP posts to its
 * /http/ and /xml/ endpoints, and packets exchanged through the PluginHarness. Each test checks
 * the text replies and the packets the connector hands to the host. Some tests also start an
 * emulator gateway, run the dmscmnd tool, or build the connector's Windows Forms setup pages
 * against a recording host.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The plug-ins share one set of global options (ThreadBase.GlobalOptions is static) and each
// Start sets it, so the admin password hash one test gives would be replaced by another's:
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// One Web Connector (unlicensed, so single-user: "admin") on a free port of 127.0.0.1,
    /// started through its IPluginThread class with the admin password "secret".
    /// </summary>
    public sealed class WebConnectorFixture : IDisposable
    {
        /// <summary>
        /// The harness id "3" is the same as the Id attribute in the connector XML passed to Start
        /// in the constructor.
        /// </summary>
        internal readonly PluginHarness Harness = new PluginHarness(new WebConnector.WebConnectorPluginThread(), "3");
        /// <summary>
        /// The port is chosen before the connector starts, and the same value goes into
        /// HTTPServerPort and into every Post.
        /// </summary>
        public readonly int Port = DmscmndTests.FreePort();

        /// <summary>The server's global options; every plug-in started hands them on to all.</summary>
        internal static readonly Hashtable Options = PluginHarness.Packet("AdminPasswordHash", BCrypt.Net.BCrypt.HashPassword("secret<PASSWORD_SALT>"),
            "DateFormat", "yyyy-MM-dd", "TimeFormat", "HH:mm:ss", "DateTimeFormat", "yyyy-MM-dd HH:mm:ss");

        public WebConnectorFixture()
        {
            Harness.Start("<Connector Name=\"Web1\" Type=\"WebConnector\" Id=\"3\"><Enabled>1</Enabled><SendEnabled>1</SendEnabled><ReceiveEnabled>1</ReceiveEnabled>"
                + "<ConnectorInfo><HTTPServerPort>" + Port + "</HTTPServerPort><HTTPServerIpNumber>127.0.0.1</HTTPServerIpNumber></ConnectorInfo></Connector>",
                "ConnectorName", Options);
            // Start may return before the listener is open, so the constructor polls the port for
            // up to 15 seconds.
            DateTime end = DateTime.Now.AddSeconds(15);
            while (true)
            {
                try
                {
                    // The connection is opened and closed at once; it only shows that the port now
                    // accepts connections.
                    using (TcpClient client = new TcpClient("127.0.0.1", Port)) { }
                    // The first connect that succeeds ends the wait.
                    break;
                }
                catch (SocketException) when (DateTime.Now < end)
                {
                    // The exception filter catches refusals only before the deadline; after 15
                    // seconds the SocketException escapes and the fixture fails to build.
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Posts the body over a new connection and returns the reply's body (refusals come with
        /// the status 404 and the error text as the body).
        /// </summary>
        public string Post(string path, string body)
        {
            // The body is measured in UTF-8 bytes, so Content-Length is still right when a message
            // contains non-ASCII text.
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            // Paths under /xml/ are sent as text/xml and all others as form data. Connection:
            // close makes the server end the stream, which lets ReadToEnd on the reply finish.
            string head = "POST " + path + " HTTP/1.1\r\nHost: 127.0.0.1:" + Port + "\r\nConnection: close\r\nContent-Type: "
                + (path.StartsWith("/xml/") ? "text/xml" : "application/x-www-form-urlencoded") + "\r\nContent-Length: " + bytes.Length + "\r\n\r\n";
            using (TcpClient client = new TcpClient("127.0.0.1", Port))
            {
                // A server that never answers fails the read after 15 seconds instead of hanging
                // the test run.
                client.ReceiveTimeout = 15000;
                NetworkStream stream = client.GetStream();
                // head.Length is used as the byte count, which holds only while the path is ASCII,
                // since ASCII encodes one byte per character.
                stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);
                stream.Write(bytes, 0, bytes.Length);
                string reply = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                // The reply body is everything after the first blank line. For example, "HTTP/1.1
                // 200 OK\r\n...\r\n\r\nOK: abc" gives "OK: abc".
                return reply.Substring(reply.IndexOf("\r\n\r\n") + 4);
            }
        }

        public void Dispose()
        {
            // Disposing the harness stops the connector once every test in the class has run.
            Harness.Dispose();
        }
    }

    /// <summary>
    /// The collection attribute puts these tests into the xUnit collection named "Console", and the
    /// assembly-level attribute already runs all tests one at a time.
    /// </summary>
    [Collection("Console")]
    public class WebConnectorTests : IClassFixture<WebConnectorFixture>
    {
        /// <summary>
        /// IClassFixture gives every test the same fixture, so messages, contacts and logins made
        /// by one test stay on the server for the tests after it.
        /// </summary>
        private readonly WebConnectorFixture web;

        public WebConnectorTests(WebConnectorFixture fixture)
        {
            web = fixture;
        }

        /// <summary>
        /// Sends a message as admin through the plain HTTP API and returns the id the connector
        /// gave it.
        /// </summary>
        private string Send(string to, string message)
        {
            string reply = web.Post("/http/send-message", "username=admin&password=secret&to=" + Uri.EscapeDataString(to) + "&message=" + Uri.EscapeDataString(message));
            // A reply such as "OK: " followed by a 36-character id (32 hex digits and 4 hyphens)
            // passes. An ERROR reply fails the test here.
            Assert.Matches("^OK: [0-9a-f-]{36}$", reply);
            // Skips the four characters of "OK: " so only the id is left.
            return reply.Substring(4);
        }

        [Fact]
        public void SendMessagePostsMessageOutAndTheGatewayResultGivesTheStatus()
        {
            string guid = Send("+15550001", "Hi");
            // The id returned to the HTTP caller comes back as UserInfo on the MessageOut packet,
            // which links that packet to this send.
            Hashtable messageOut = web.Harness.WaitFor(p => (p["PacketName"] as string) == "MessageOut" && (p["UserInfo"] as string) == guid);
            Assert.Equal("+15550001", messageOut["To"]);
            Assert.Equal("admin", messageOut["From"]);
            // Before any gateway has answered, the message is reported as queued with status 100.
            Assert.Equal("STATUS:100 Message in send queue", web.Post("/http/request-status-update", "username=admin&password=secret&message-id=" + guid));

            // The emulator gateway sends it; its result and delivery update go back to the
            // connector with the fields of the connector's message, as the host hands them on.
            using (PluginHarness gateway = new PluginHarness(new EmulatorGateway.EmulatorGatewayPluginThread(), "emulator"))
            {
                // The emulator is set up with no failures and no delays, so it answers every
                // message at once and successfully.
                gateway.Start("<Gateway Id=\"emulator\" Name=\"Emulator\" Type=\"EmulatorGateway\"><Enabled>1</Enabled><SendEnabled>1</SendEnabled><ReceiveEnabled>1</ReceiveEnabled>"
                    + "<GatewayInfo><FailedCallsPercentage>0</FailedCallsPercentage><DLRFailedCallsPercentage>0</DLRFailedCallsPercentage><SendDelay>0</SendDelay><MessageCount>0</MessageCount><DeliveryDelayTime>0</DeliveryDelayTime><EnableHTTPCallBacks>0</EnableHTTPCallBacks></GatewayInfo></Gateway>",
                    "GatewayName", WebConnectorFixture.Options);
                // The clone gets a RecordId while messageOut stays unchanged, because its fields
                // are copied into each result further down.
                Hashtable sent = (Hashtable)messageOut.Clone();
                sent["RecordId"] = "r1";
                gateway.Post(sent);
                foreach (string name in new string[] { "MessageOutResult", "MessageOutResultUpdate" })
                {
                    // Cloned so the copied fields below change only this test's copy of the
                    // gateway's packet.
                    Hashtable result = (Hashtable)gateway.WaitFor(name).Clone();
                    foreach (string key in new string[] { "To", "From", "Message", "UserId", "UserInfo" })
                        result[key] = messageOut[key];
                    // Clears the MessageOutResultHandled packet from the first round, so the wait
                    // below cannot be met by that old packet.
                    web.Harness.Seen.RemoveAll(p => (p["PacketName"] as string) == "MessageOutResultHandled");
                    web.Harness.Post(result);
                    web.Harness.WaitFor("MessageOutResultHandled");
                    // After each result is handled, the status reported over HTTP begins with that
                    // result's StatusCode.
                    Assert.StartsWith("STATUS:" + result["StatusCode"] + " ", web.Post("/http/request-status-update", "username=admin&password=secret&message-id=" + guid));
                }
            }
            // After the delivery update the final status is 201. Asking with info=error-code adds
            // an ERROR-CODE line, which is empty here.
            Assert.Matches("^STATUS:201 .*\r\nERROR-CODE:$", web.Post("/http/request-status-update", "username=admin&password=secret&info=error-code&message-id=" + guid));
        }

        [Fact]
        public void AWrongPasswordOrNoUserIsRefused()
        {
            // Checks two HTTP refusals: a wrong password gives error 304, and an empty user name
            // gives 303, since guest login is not available.
            Assert.Equal("ERROR:304 Authentication failed, check username and password", web.Post("/http/send-message", "username=admin&password=wrong&to=%2B15550001&message=Hi"));
            Assert.Equal("ERROR:303 Guest login not available", web.Post("/http/send-message", "username=&password=&to=%2B15550001&message=Hi"));
            // The XML API refuses a bad login with an XML document rather than a plain ERROR line.
            // The error code is in WebServerErrorCode.
            Assert.StartsWith("<?xml", web.Post("/xml/login", "<Request><username>admin</username><password>wrong</password></Request>"));
            Assert.Contains("<WebServerErrorCode>304</WebServerErrorCode>", web.Post("/xml/login", "<Request><username>admin</username><password>wrong</password></Request>"));
        }

        [Fact]
        public void AReceivedMessageIsListedAndRemoved()
        {
            // Acts as the host delivering an incoming message to the connector, then waits until
            // the connector reports it handled.
            web.Harness.Post(PluginHarness.Packet("PacketName", "MessageIn", "From", "+15550002", "To", "+15559999", "Message", "Hello back", "MessageId", "in-1"));
            web.Harness.WaitFor("MessageInHandled");
            // remove=1 lists the message and marks it removed in the same reply.
            string list = web.Post("/http/request-received-messages", "username=admin&password=secret&remove=1");
            Assert.Contains("<From>+15550002</From>", list);
            Assert.Contains("<MessageText>Hello back</MessageText>", list);
            Assert.Contains("<IsRemoved>1</IsRemoved>", list);
            // The second listing, without remove, no longer contains the sender, because the first
            // listing removed the message.
            Assert.DoesNotContain("+15550002", web.Post("/http/request-received-messages", "username=admin&password=secret"));
        }

        [Fact]
        public void AQueuedMessageIsMarkedForRemoval()
        {
            string guid = Send("+15550003", "to remove");
            // Removing a queued message gets an OK reply quoting its id.
            Assert.Equal("OK: Message with id \"" + guid + "\" marked for removal.", web.Post("/http/remove-queued-message", "username=admin&password=secret&message-id=" + guid));
            // The connector passes the removal on to the host as a RemoveFromSendQueue packet that
            // carries the same id.
            Hashtable remove = web.Harness.WaitFor(p => (p["PacketName"] as string) == "RemoveFromSendQueue" && (p["MessageGuid"] as string) == guid);
            // An unknown id is refused with error 309, and the id is quoted in the text.
            Assert.Equal("ERROR:309 Message with id \"nothing\" not found in the send queue.", web.Post("/http/remove-queued-message", "username=admin&password=secret&message-id=nothing"));
        }

        [Fact]
        public void ServerStatusIsWhatTheHostPushedAndServerCommandsNeedALicence()
        {
            // The connector returns the ServerStatus XML exactly as pushed here; the assertion
            // below compares it character for character.
            web.Harness.Post(PluginHarness.Packet("PacketName", "ChangeProperty", "Property", "ServerStatus", "Value", "<ServerStatus><Status>Running</Status></ServerStatus>"));
            DateTime end = DateTime.Now.AddSeconds(10);
            string status;
            // Empty until the worker has taken the host's packet.
            while ((status = web.Post("/http/request-server-status", "username=admin&password=secret")) == "" && DateTime.Now < end)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Equal("<ServerStatus><Status>Running</Status></ServerStatus>", status);
            // The fixture's connector is unlicensed, so a server command is refused with error
            // 307.
            Assert.StartsWith("ERROR:307 ", web.Post("/http/send-server-command", "username=admin&password=secret&command=pause-sending&gateway=GW1"));
        }

        [Fact]
        public void TheWebApplicationLogsInSendsAndListsTheSentMessages()
        {
            string login = web.Post("/xml/login", "<Request><username>admin</username><password>secret</password></Request>");
            // The LoginId from the login reply stands in for user name and password on every /xml/
            // request after it.
            string loginId = Regex.Match(login, "<LoginId>(.*)</LoginId>").Groups[1].Value;
            Assert.NotEqual("", loginId);
            Assert.Contains("<UserName>admin</UserName>", login);

            // Index 7 is the caller's own number for the message, and the reply echoes it back.
            string sent = web.Post("/xml/send-messages", "<Messages><Request><LoginId>" + loginId + "</LoginId></Request><SendMessage><Index>7</Index><To>+15550004</To><Message>from the web</Message></SendMessage></Messages>");
            Assert.Contains("<MessageCount>1</MessageCount>", sent);
            Assert.Contains("<Index>7</Index>", sent);
            web.Harness.WaitFor(p => (p["PacketName"] as string) == "MessageOut" && (p["To"] as string) == "+15550004");

            string page = web.Post("/xml/request-sent-messages", "<Request><LoginId>" + loginId + "</LoginId></Request>");
            Assert.Contains("<To>+15550004</To>", page);
            Assert.Contains("<MessageText>from the web</MessageText>", page);
            // A LoginId the server never gave out is refused with 305, the same code a logged-out
            // id gets below.
            Assert.Contains("<WebServerErrorCode>305</WebServerErrorCode>", web.Post("/xml/request-sent-messages", "<Request><LoginId>unknown</LoginId></Request>"));
            // Logging out ends the login, so its id is refused afterwards.
            Assert.Contains("<Logout>1</Logout>", web.Post("/xml/login", "<Request><LoginId>" + loginId + "</LoginId><Logout>1</Logout></Request>"));
            Assert.Contains("<WebServerErrorCode>305</WebServerErrorCode>", web.Post("/xml/request-sent-messages", "<Request><LoginId>" + loginId + "</LoginId></Request>"));
            // The web application's own files are not in the repository.
            Assert.Equal("404 File Not Found", web.Post("/index.html", ""));
        }

        [Fact]
        public void AContactEditedInTheWebApplicationIsOnTheContactPageAndNamesARecipient()
        {
            string login = web.Post("/xml/login", "<Request><username>admin</username><password>secret</password></Request>");
            string loginId = Regex.Match(login, "<LoginId>(.*)</LoginId>").Groups[1].Value;
            // RecordsChanged counts the contacts the edit request added or changed, here the
            // single add.
            Assert.Contains("<RecordsChanged>1</RecordsChanged>", web.Post("/xml/edit-contact",
                "<Contacts><Request><LoginId>" + loginId + "</LoginId></Request><Contact><Action>add</Action><Name>Alice</Name><Number>+15550005</Number><Tags>friends</Tags></Contact></Contacts>"));

            string page = web.Post("/xml/request-contact-page", "<Request><LoginId>" + loginId + "</LoginId></Request>");
            Assert.Contains("<Name>Alice</Name>", page);
            Assert.Contains("<Number>+15550005</Number>", page);
            Assert.Contains("<Tag>friends</Tag>", page);

            // contact-name takes the place of to; the connector looks up Alice's number, so the
            // MessageOut goes to +15550005.
            web.Post("/http/send-message", "username=admin&password=secret&contact-name=Alice&message=hello");
            Hashtable messageOut = web.Harness.WaitFor(p => (p["PacketName"] as string) == "MessageOut" && (p["To"] as string) == "+15550005");
        }

        [Fact]
        public void DmscmndSendsThroughTheConnector()
        {
            // Runs the command-line tool against the fixture's port, with arguments written as
            // name:value pairs.
            string output = DmscmndTests.Run("host:127.0.0.1:" + web.Port, "command:send-message", "username:admin", "password:secret", "to:+15550006", "message:via dmscmnd");
            Assert.StartsWith("OK: ", output.Trim());
            web.Harness.WaitFor(p => (p["PacketName"] as string) == "MessageOut" && (p["Message"] as string) == "via dmscmnd");
        }

        [Fact]
        public void ThePortTestFindsTheConnectorsPortTakenAndAFreeOneAvailable()
        {
            // Runs the port test twice: once on the connector's own port, which is taken, and once
            // on a free port.
            foreach (int port in new int[] { web.Port, DmscmndTests.FreePort() })
            {
                web.Harness.Thread.StartTest(PluginHarness.Packet("Command", "ConnectorTestCommand", "ConnectorTestCommand", "HTTPServerPortTest",
                    "HTTPServerPort", port.ToString(), "CommandSource", "SetupDialog", "PluginName", "WebConnector", "PluginType", "Connector"));
                Hashtable result = web.Harness.WaitForTest(p => p.ContainsKey("CommandResult"));
                // The test is unloaded after each run, so the next StartTest begins again.
                web.Harness.Thread.UnloadTest();
                // CommandResult is "1" for the taken port and "0" for the free one.
                Assert.Equal(port == web.Port ? "1" : "0", result["CommandResult"]);
            }
        }

        /// <summary>
        /// Records every message the user interface posts to the host, so the test can check them
        /// afterwards.
        /// </summary>
        private sealed class RecordingHost : WeldadorMessageServer.IPluginHost
        {
            public readonly System.Collections.Generic.List<Hashtable> Posted = new System.Collections.Generic.List<Hashtable>();
            public void PostMessageToHost(Hashtable message) { Posted.Add(message); }
        }

        [Fact]
        public void ThePagesOpenAndHandOnTheSettings()
        {
            // Builds the connector's setup pages and status panel without a running connector;
            // PluginHost is the only link to the outside.
            WebConnector.ConnectorUserInterface ui = new WebConnector.ConnectorUserInterface();
            RecordingHost host = new RecordingHost();
            ui.PluginHost = host;
            using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
            {
                System.Windows.Forms.UserControl panel = ui.AddStatusPanel("web1");
                form.Controls.Add(ui.SetupDialogPages);
                form.Controls.Add(ui.SetupWizardPages);
                form.Controls.Add(panel);
                form.Show();
                // The Configuration setter reads the ConnectorInfo XML, and the getter writes the
                // same port back out.
                ui.Configuration = "<ConnectorInfo><HTTPServerPort>9711</HTTPServerPort></ConnectorInfo>";
                Assert.Contains("<HTTPServerPort>9711</HTTPServerPort>", ui.Configuration);

                // A StatusUpdate for module web1 shows the statistics on that module's panel,
                // including the website URL as a control's text.
                ui.PostMessageToUserInterface(PluginHarness.Packet("Destination", "StatusPanel", "ModuleId", "web1", "Command", "StatusUpdate",
                    "ConnectorStatistics", "<WebConnectorStatistics><SentMessages>3</SentMessages><WebsiteURL>http://host:9711</WebsiteURL></WebConnectorStatistics>"));
                Assert.Contains(panel.Controls.Cast<System.Windows.Forms.Control>(), c => c.Text == "http://host:9711");
                // Clicking Next in the wizard posts a SetConfiguration message to the host.
                // RecordingHost captures it, and it is expected to carry port 9710.
                ui.PostMessageToUserInterface(PluginHarness.Packet("Destination", "SetupWizard", "Command", "NextButtonClicked"));
                Assert.Contains(host.Posted, m => (m["Command"] as string) == "SetConfiguration" && ((string)m["Configuration"]).Contains("<HTTPServerPort>9710</HTTPServerPort>"));
            }
        }
    }
}
