/*
 * Runs end-to-end paging tests. Each test starts a local receiving server, builds a gateway with a
 * single default paging service aimed at that server, posts a MessageOut packet and reads back the
 * MessageOutResult. Configuration wraps the serialized service list in a Gateway element.
 * StartGateway feeds that configuration to a PluginHarness around a new plug-in thread, and
 * SendPage posts the packet and blocks for the answer. The server side is then checked to see that
 * the page arrived with its number and text intact. Harnesses are disposed by using blocks and
 * servers stopped in finally blocks, so shutdown happens even when an assertion fails.
 */
using System;
using System.Collections;
using PagingGateway;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Sends pages through PagingGateway's plug-in thread to ProtocolConnector's servers and to the SMTP and WCTP stand-ins, all on 127.0.0.1.</summary>
    public class PagingGatewayTests
    {
        /// <summary>The gateway's configuration XML with one default service.</summary>
        static string Configuration(PluginData.PagingServiceInfo service)
        {
            PluginData.GatewayInfo info = new PluginData.GatewayInfo();
            // The only service in the list is flagged as default before it is added.
            service.defaultService = true;
            info.serviceList.Add(service);
            // Sending is enabled and receiving disabled, since these tests only post outgoing
            // pages.
            return "<Gateway Name=\"Pager\" Type=\"PagingGateway\" Id=\"test\">\n<Enabled>1</Enabled>\n<SendEnabled>1</SendEnabled>\n<ReceiveEnabled>0</ReceiveEnabled>\n"
                + PluginData.SetGatewayInfoToXml(info) + "\n</Gateway>";
        }

        /// <summary>
        /// The access number is a host name for the socket protocols and a full URL for WCTP, where
        /// the port argument is passed as 0.
        /// </summary>
        static PluginHarness StartGateway(PluginData.PagingProtocol protocol, string accessNumber, int port)
        {
            PluginData.PagingServiceInfo service = new PluginData.PagingServiceInfo();
            service.protocol = protocol;
            service.accessNumber = accessNumber;
            service.accessNumberPort = port;
            PluginHarness gateway = new PluginHarness(new PagingGatewayPluginThread(), "gateway");
            gateway.Start(Configuration(service));
            return gateway;
        }

        /// <summary>
        /// Posts one paging MessageOut with RecordId 1, then blocks up to 30000 ms for a
        /// MessageOutResult. Callers treat StatusCode 200 as sent, and 300 together with an
        /// ErrorCode as a send error.
        /// </summary>
        static Hashtable SendPage(PluginHarness gateway, string to, string text)
        {
            gateway.Post(PluginHarness.Packet("PacketName", "MessageOut", "RecordId", "1", "To", to, "Message", text, "MessageType", "paging"));
            return gateway.WaitFor("MessageOutResult", 30000);
        }

        /// <summary>A page sent through the protocol arrives at ProtocolConnector as a MessageOut.</summary>
        static void PageArrivesAtConnector(ProtocolConnector.PluginData.ProtocolType serverProtocol, PluginData.PagingProtocol protocol)
        {
            // StartServer fills port with the port its connector server listens on, and the
            // gateway is then pointed at that port on 127.0.0.1.
            int port;
            using (PluginHarness connector = ProtocolConnectorTests.StartServer(serverProtocol, out port))
            using (PluginHarness gateway = StartGateway(protocol, "127.0.0.1", port))
            {
                Hashtable result = SendPage(gateway, "5551234", "Hello pager");
                // A 200 only reflects the gateway's side; the connector's own MessageOut confirms
                // the number and text crossed the protocol unchanged.
                Assert.Equal("200", result["StatusCode"]);
                Hashtable messageOut = connector.WaitFor("MessageOut");
                Assert.Equal("5551234", messageOut["To"]);
                Assert.Equal("Hello pager", messageOut["Message"]);
            }
        }

        /// <summary>
        /// These three facts each pair a connector server protocol with the gateway's matching
        /// over-Internet paging protocol.
        /// </summary>
        [Fact]
        public void PageOverSnppArrivesAtTheConnector()
        {
            PageArrivesAtConnector(ProtocolConnector.PluginData.ProtocolType.SNPP, PluginData.PagingProtocol.SNPPOverInternet);
        }

        [Fact]
        public void PageOverUcpArrivesAtTheConnector()
        {
            PageArrivesAtConnector(ProtocolConnector.PluginData.ProtocolType.UCP, PluginData.PagingProtocol.UCPOverInternet);
        }

        [Fact]
        public void PageOverTapArrivesAtTheConnector()
        {
            PageArrivesAtConnector(ProtocolConnector.PluginData.ProtocolType.TAP, PluginData.PagingProtocol.TAPOverInternet);
        }

        [Fact]
        public void PageToUnknownPagerGetsSendError()
        {
            int port;
            // The extra lambda gives the connector a whitelist holding one number, so the page
            // sent below to a different number is refused.
            using (PluginHarness connector = ProtocolConnectorTests.StartServer(ProtocolConnector.PluginData.ProtocolType.SNPP, out port,
                info => info.numberWhitelist = new string[] { "5551234" }))
            using (PluginHarness gateway = StartGateway(PluginData.PagingProtocol.SNPPOverInternet, "127.0.0.1", port))
            {
                Hashtable result = SendPage(gateway, "5559999", "Hello pager");
                // The refusal surfaces at the gateway as status 300 with ErrorCode 550, not as a
                // timeout.
                Assert.Equal("300", result["StatusCode"]);
                Assert.Equal("550", result["ErrorCode"]);
            }
        }

        [Fact]
        public void PageOverSmtpReachesTheMailServer()
        {
            // Port 0 lets the SMTP server take any free port, which is read back through
            // server.Port for the gateway.
            SmtpSink.Server server = new SmtpSink.Server(0);
            try
            {
                using (PluginHarness gateway = StartGateway(PluginData.PagingProtocol.SMTPOverInternet, "127.0.0.1", server.Port))
                {
                    Hashtable result = SendPage(gateway, "pager@example.org", "Hello pager");
                    Assert.Equal("200", result["StatusCode"]);
                    // Assert.Single fails unless exactly one mail arrived, and returns that mail
                    // for the recipient and body checks.
                    SmtpSink.Mail mail = Assert.Single(server.Mails);
                    Assert.Equal(new[] { "pager@example.org" }, mail.Recipients);
                    Assert.Contains("Hello pager", mail.Data);
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void PageOverWctpGetsItsAnswer()
        {
            WctpServer.Server server = new WctpServer.Server(DmscmndTests.FreePort());
            try
            {
                using (PluginHarness gateway = StartGateway(PluginData.PagingProtocol.WCTPOverInternet, server.Url, 0))
                {
                    Hashtable result = SendPage(gateway, "5551234", "Hello pager");
                    Assert.Equal("200", result["StatusCode"]);
                    // The WCTP server's answer supplies the MessageId that the gateway copies into
                    // its result.
                    Assert.Equal("1", result["MessageId"]);
                    Assert.Equal("Hello pager", Assert.Single(server.Pages).Text);

                    // Clearing Seen removes the first MessageOutResult from the packets already
                    // seen before the second page is sent.
                    gateway.Seen.Clear();
                    // A recipient that is not a pager number is refused by the WCTP server,
                    // reported as status 300 with ErrorCode 402.
                    result = SendPage(gateway, "not-a-pager", "Hello pager");
                    Assert.Equal("300", result["StatusCode"]);
                    Assert.Equal("402", result["ErrorCode"]);
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void TestRunSendsATestPage()
        {
            WctpServer.Server server = new WctpServer.Server(DmscmndTests.FreePort());
            // The thread is never started with a configuration: the test command packet carries
            // the protocol, access URL, number and text itself.
            PagingGatewayPluginThread thread = new PagingGatewayPluginThread();
            try
            {
                thread.StartTest(PluginHarness.Packet("Command", "GatewayTestCommand", "GatewayTestCommand", "TestInternetConnection",
                    "CommandSource", "SetupDialog", "Protocol", "5", "AccessNumber", server.Url, "Number", "5551234", "MessageText", "Test page", "MessageLength", "160", "CharacterSet", "1"));
                // The harness wraps the thread only to wait for the test reply, allowing 30
                // seconds. CommandResult 0 is the success value, and the page must also reach the
                // server.
                Hashtable reply = new PluginHarness(thread).WaitForTest(p => p.ContainsKey("CommandResult"), 30000);
                Assert.Equal("0", reply["CommandResult"]);
                Assert.Equal("Test page", Assert.Single(server.Pages).Text);
            }
            finally
            {
                // Both cleanup calls run even after a failed assertion, unloading the test run
                // before its server goes away.
                thread.UnloadTest();
                server.Stop();
            }
        }
    }
}
