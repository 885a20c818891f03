/*
 * Runs the SMPP gateway and the SMPP connector plug-ins against each other on a free loopback
 * port. It checks message flow, receipts, long messages, a refused bind, the setup-wizard tests
 * and the settings pages. Each test starts its plug-ins through PluginHarness and waits for the
 * status or event packet that marks readiness. It then posts packets as the server would and
 * asserts on what each side hands back. All tests belong to one collection that never runs in
 * parallel with others.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other test
    /// collection.
    /// </summary>
    [CollectionDefinition("GlobalOptions", DisableParallelization = true)]
    public class GlobalOptionsCollection { }

    /// <summary>
    /// The SMPP gateway (014, a client) bound to the SMPP connector (011, a server) on 127.0.0.1,
    /// both started through their IPluginThread classes; the test plays the message server. The
    /// connector reads the admin password hash from the global options, one static that every
    /// plug-in's start sets, so these tests run alone.
    /// </summary>
    [Collection("GlobalOptions")]
    public class SmppTests
    {
        /// <summary>
        /// The gateway binds with this password in the passing tests; a different one is used to
        /// provoke a refusal.
        /// </summary>
        const string AdminPassword = "secret";
        // The server hands the same global options to every plug-in; they live in one static.
        static readonly Hashtable GlobalOptions = PluginHarness.Packet("AdminPasswordHash", BCrypt.Net.BCrypt.HashPassword(AdminPassword + "<PASSWORD_SALT>"));

        /// <summary>
        /// Binding to port 0 lets the system choose an unused port. The listener is stopped before
        /// returning so the connector can bind to that port.
        /// </summary>
        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static PluginHarness StartConnector(int port)
        {
            // The harness id "smppc" matches the Id in the connector's configuration XML.
            PluginHarness connector = new PluginHarness(new SmppConnector.SmppConnectorPluginThread(), "smppc");
            // Admin-only users, decimal message ids (the gateway reads them as numbers), parts
            // combined, and clients dropped after 3 s without a packet.
            connector.Start("<Connector Id=\"smppc\" Name=\"SMPP connector\" Type=\"SmppConnector\"><Enabled>1</Enabled><SendEnabled>1</SendEnabled><ReceiveEnabled>1</ReceiveEnabled>"
                + "<ConnectorInfo>\n<Port>" + port + "</Port>\n<PasswordListType>0</PasswordListType>\n<MessageIdFormat>1</MessageIdFormat>\n"
                + "<CombineMultipartMessages>1</CombineMultipartMessages>\n<ConnectionTimeout>3</ConnectionTimeout>\n</ConnectorInfo></Connector>",
                "ConnectorName", GlobalOptions);
            // Active once the server listens.
            connector.WaitFor(p => (p["PacketName"] as string) == "Status" && "True".Equals(p["Active"]?.ToString()));
            return connector;
        }

        static PluginHarness StartGateway(int port, string password)
        {
            PluginHarness gateway = new PluginHarness(new SmppGateway.SmppGatewayPluginThread(), "smppg");
            // The gateway binds to the connector on loopback as user admin. Its receipts must map
            // back to the connector's ids, so AssumeHexMessageID is set to 0 to match the
            // connector's MessageIdFormat.
            gateway.Start("<Gateway Id=\"smppg\" Name=\"SMPP gateway\" Type=\"SmppGateway\"><Enabled>1</Enabled><SendEnabled>1</SendEnabled><ReceiveEnabled>1</ReceiveEnabled>"
                + "<GatewayInfo><Host>127.0.0.1</Host><Port>" + port + "</Port><TransceiverMode>1</TransceiverMode><UserName>admin</UserName><Password>" + password + "</Password>"
                + "<AssumeHexMessageID>0</AssumeHexMessageID><KeepAliveInterval>1</KeepAliveInterval></GatewayInfo></Gateway>", "GatewayName", GlobalOptions);
            return gateway;
        }

        /// <summary>
        /// Both values are read with as string, so a missing key or a non-string value never equals
        /// a non-null value.
        /// </summary>
        static bool Is(Hashtable packet, string packetName, string key, string value)
        {
            return (packet["PacketName"] as string) == packetName && (packet[key] as string) == value;
        }

        [Fact]
        public void MessagesReceiptsAndLongMessagesGoThroughTheBind()
        {
            int port = FreePort();
            using (PluginHarness connector = StartConnector(port))
            using (PluginHarness gateway = StartGateway(port, AdminPassword))
            {
                // Nothing is posted until the gateway reports an authenticated transceiver bind.
                gateway.WaitFor(p => Is(p, "EventLog", "EventString", "SMPP.Authenticated.Transceiver"));

                // Sent through the gateway, the message reaches the server through the connector.
                gateway.Post(PluginHarness.Packet("PacketName", "MessageOut", "RecordId", "1", "To", "+15550001", "From", "+15550002", "Message", "Hello SMPP"));
                // The connector reports the bound user name as UserId.
                Hashtable messageOut = connector.WaitFor(p => Is(p, "MessageOut", "Message", "Hello SMPP"));
                Assert.Equal("+15550001", messageOut["To"]);
                Assert.Equal("admin", messageOut["UserId"]);
                Hashtable result = gateway.WaitFor(p => Is(p, "MessageOutResult", "RecordId", "1"));
                Assert.Equal("200", result["StatusCode"]);

                // The server's result and its delivery update return to the gateway as a receipt.
                connector.Post(PluginHarness.Packet("PacketName", "MessageOutResult", "StatusCode", "200", "MessageId", "GW-1",
                    "To", "+15550001", "From", "+15550002", "UserId", "admin", "UserInfo", (string)messageOut["UserInfo"]),
                    PluginHarness.Packet("PacketName", "MessageOutResultUpdate", "StatusCode", "201", "MessageId", "GW-1", "UserId", "admin"));
                // The receipt is matched on the MessageId the gateway itself reported for RecordId
                // 1, not on the connector-side GW-1.
                Hashtable receipt = gateway.WaitFor(p => Is(p, "MessageOutResultUpdate", "MessageId", (string)result["MessageId"]));
                Assert.Equal("201", receipt["StatusCode"]);

                // A long message from the server to the connector's client arrives at the gateway
                // in parts, which the gateway combines.
                string longText = new string('x', 150) + new string('y', 150);
                connector.Post(PluginHarness.Packet("PacketName", "MessageIn", "From", "+15550003", "To", "+15550004", "Message", longText, "UserId", "admin"));
                Hashtable messageIn = gateway.WaitFor(p => Is(p, "MessageIn", "Message", longText));
                Assert.Equal("+15550003", messageIn["From"]);

                // Idle for longer than the connector's 3 s timeout: enquire_link keeps the bind.
                System.Threading.Thread.Sleep(4500);
                gateway.Post(PluginHarness.Packet("PacketName", "MessageOut", "RecordId", "2", "To", "+15550001", "From", "+15550002", "Message", longText));
                Hashtable longMessage = connector.WaitFor(p => Is(p, "MessageOut", "Message", longText));
                // With CombineMultipartMessages on, the long send reaches the connector whole; the
                // assertion only checks that its UserInfo contains a comma.
                Assert.Contains(",", (string)longMessage["UserInfo"]);

                // A result with a status that is neither sent nor a known failure returns to the
                // gateway as a failure receipt.
                connector.Post(PluginHarness.Packet("PacketName", "MessageOutResult", "StatusCode", "-1", "MessageId", "GW-2",
                    "To", "+15550001", "From", "+15550002", "UserId", "admin", "UserInfo", (string)longMessage["UserInfo"]));
                // A StatusCode of -1 must come back to the gateway as an update with 301.
                gateway.WaitFor(p => Is(p, "MessageOutResultUpdate", "StatusCode", "301"));
                // Seen holds every packet peeked during the test, so this covers the whole run,
                // not just the last wait.
                Assert.DoesNotContain(gateway.Seen, p => Is(p, "EventLog", "EventType", "3"));
            }
        }

        [Fact]
        public void AWrongPasswordIsRefusedAtBind()
        {
            int port = FreePort();
            using (PluginHarness connector = StartConnector(port))
            using (PluginHarness gateway = StartGateway(port, "wrong"))
            {
                // Is already requires EventType 3, and the event text must start with the
                // transceiver bind error.
                gateway.WaitFor(p => Is(p, "EventLog", "EventType", "3") && ((string)p["EventString"]).StartsWith("Transceiver bind error"));
                // Seen at this point holds everything up to the bind error, and no authenticated
                // event may be among it.
                Assert.DoesNotContain(gateway.Seen, p => Is(p, "EventLog", "EventString", "SMPP.Authenticated.Transceiver"));
            }
        }

        [Fact]
        public void TheTestRunsBindToTheConnectorAndFindItsPortTaken()
        {
            int port = FreePort();
            using (PluginHarness connector = StartConnector(port))
            {
                // This harness is never started; only its test entry points are used, under the
                // default id.
                using (PluginHarness gateway = new PluginHarness(new SmppGateway.SmppGatewayPluginThread()))
                {
                    // Transceiver mode 2 falls back to a transmitter bind; here the transceiver
                    // bind works, and the test answers once.
                    Hashtable command = SmppGateway.SmppGatewayWizardPages.MakeTestCommand(
                    SmppGateway.PluginData.GetGatewayInfoFromXml("<GatewayInfo><Port>" + port + "</Port><UserName>admin</UserName><Password>" + AdminPassword + "</Password></GatewayInfo>"), "SetupWizard");
                    // The test command is built first, and then its TransceiverMode is overridden
                    // to 2.
                    command["TransceiverMode"] = "2";
                    gateway.Thread.StartTest(command);
                    Hashtable bind = gateway.WaitForTest(p => p.ContainsKey("CommandResult"));
                    // Because WaitForTest matches only packets from new batches, this second wait
                    // of 1 s times out unless a second CommandResult arrives.
                    Assert.Throws<TimeoutException>(() => gateway.WaitForTest(p => p.ContainsKey("CommandResult"), 1000));
                    gateway.Thread.UnloadTest();
                    // Result 0 is expected from the successful bind.
                    Assert.Equal("0", bind["CommandResult"]);
                    // Exactly one packet with a CommandResult was kept over both waits.
                    Assert.Single(gateway.Seen, p => p.ContainsKey("CommandResult"));
                }

                // The connector plug-in is already listening on this port, so its own port test is
                // expected to report 1.
                connector.Thread.StartTest(SmppConnector.SmppConnectorWizardPages.MakeTestCommand(port, "SetupWizard"));
                Hashtable portTest = connector.WaitForTest(p => p.ContainsKey("CommandResult"));
                connector.Thread.UnloadTest();
                Assert.Equal("1", portTest["CommandResult"]);
            }
        }

        /// <summary>Records what a plug-in's pages post to the server.</summary>
        class RecordingHost : WeldadorMessageServer.IPluginHost
        {
            public readonly System.Collections.Generic.List<Hashtable> Posted = new System.Collections.Generic.List<Hashtable>();
            /// <summary>
            /// Posted packets are kept in arrival order for the assertion that follows.
            /// </summary>
            public void PostMessageToHost(Hashtable message) { Posted.Add(message); }
        }

        [Theory]
        [InlineData(typeof(SmppGateway.GatewayUserInterface), "<GatewayInfo><Port>2776</Port></GatewayInfo>", "GatewayStatistics")]
        [InlineData(typeof(SmppConnector.ConnectorUserInterface), "<ConnectorInfo><Port>2776</Port></ConnectorInfo>", "ConnectorStatistics")]
        public void ThePagesOpenAndHandOnTheirSettings(Type type, string configuration, string statisticsKey)
        {
            // The type is created by reflection and cast; a type not implementing
            // IPluginUserInterface throws here.
            WeldadorMessageServer.IPluginUserInterface ui = (WeldadorMessageServer.IPluginUserInterface)Activator.CreateInstance(type);
            RecordingHost host = new RecordingHost();
            ui.PluginHost = host;

            // The pages and the status panel are placed on a form that is shown, before
            // Configuration is set and messages are posted.
            using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
            {
                form.Controls.Add(ui.SetupDialogPages);
                form.Controls.Add(ui.SetupWizardPages);
                form.Controls.Add(ui.AddStatusPanel("id1"));
                form.Show();
                // Reading Configuration back must keep the port that was set.
                ui.Configuration = configuration;
                Assert.Contains("<Port>2776</Port>", ui.Configuration);

                // The status update is addressed to the id1 panel created above.
                ui.PostMessageToUserInterface(PluginHarness.Packet("Destination", "StatusPanel", "ModuleId", "id1", "Command", "StatusUpdate",
                    statisticsKey, "<Statistics><SentMessages>3</SentMessages></Statistics>"));
                ui.PostMessageToUserInterface(PluginHarness.Packet("Destination", "SetupWizard", "Command", "NextButtonClicked"));
                // The test expects the configuration the wizard posts to carry port 2775, not the
                // 2776 set through Configuration.
                Assert.Contains(host.Posted, m => (m["Command"] as string) == "SetConfiguration" && ((string)m["Configuration"]).Contains("<Port>2775</Port>"));
            }
        }
    }
}
