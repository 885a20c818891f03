/*
 * Exercises the Clickatell gateway plugin end to end against a local ProviderApiServer. The
 * constructor starts that server on a free loopback port, and the tests read what it received
 * through its Messages and Balance. The constructor also sets CLICKATELL_PLATFORM_URI to the same
 * server, and Dispose stops the server after each test, since xUnit builds a new instance for
 * every test. Each test drives the plugin thread through PluginHarness: Start with XML from
 * Configuration, Post packets such as MessageOut, then WaitFor the packets the plugin posts back.
 * The tests cover the session and REST APIs, rejected credentials, the account test command and
 * the setup user interface.
 */
using System;
using System.Collections;
using ClickatellGateway;
using ProviderApi;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Runs ClickatellGatewayPluginThread against the provider API stand-in on 127.0.0.1.</summary>
    [Collection("Console")] // its Windows Forms test runs apart from HTTPGatewayTests' (Mono's Forms share one driver)
    public class ClickatellGatewayTests : IDisposable
    {
        /// <summary>
        /// One port serves the provider server, the platform URI and every configuration's host, so
        /// all three reach the same listener.
        /// </summary>
        private readonly int port = DmscmndTests.FreePort();
        private readonly ProviderApiServer provider;

        public ClickatellGatewayTests()
        {
            // The tests rely on these values: sessions log in with API id 3001, user "user" and
            // password "secret"; the Platform API uses key "rest-key"; and the balance starts at
            // 10 credits, as the first Statistics packet shows.
            provider = new ProviderApiServer(port, "3001", "user", "secret", "rest-key", 10);
            provider.Start();
            // Process-wide setting that points the Platform API at this test's server and its
            // /messages path; each new test instance overwrites it with its own port.
            Environment.SetEnvironmentVariable("CLICKATELL_PLATFORM_URI", "http://127.0.0.1:" + port + "/messages");
        }

        public void Dispose()
        {
            provider.Dispose();
        }

        /// <summary>The gateway's configuration as the program writes it.</summary>
        private string Configuration(PluginData.ApiType api, string password, string apiId = "3001")
        {
            // Builds the XML the plugin reads at Start, with Enabled and SendEnabled around the
            // serialized GatewayInfo. Platform API tests pass the REST key as apiId and an empty
            // password. A maximumBatchSize of 1 makes every send its own batch, and the session
            // test relies on that to see a balance query after a single send.
            PluginData.GatewayInfo info = new PluginData.GatewayInfo();
            info.api = api;
            info.host = "http://127.0.0.1:" + port;
            info.apiId = apiId;
            info.userName = "user";
            info.password = password;
            info.httpParameters = "";
            info.maximumBatchSize = 1;
            return "<Gateway Id=\"test\" Name=\"Clickatell\" Type=\"ClickatellGateway\">\r\n<Enabled>1</Enabled>\r\n<SendEnabled>1</SendEnabled>\r\n"
                + PluginData.SetGatewayInfoToXml(info) + "\r\n</Gateway>";
        }

        private static Hashtable MessageOut(string recordId, string to)
        {
            // To goes through as given; the session test posts "+15550001" and the provider
            // records "15550001".
            return PluginHarness.Packet("PacketName", "MessageOut", "RecordId", recordId, "To", to, "From", "", "Message", "Hello", "MessageType", "sms.text");
        }

        private static Func<Hashtable, bool> Result(string recordId)
        {
            // Matches the result for a single RecordId, so a test that sends several messages
            // waits for the right one.
            return p => (string)p["PacketName"] == "MessageOutResult" && (string)p["RecordId"] == recordId;
        }

        [Fact]
        public void SessionApiSendsThenReportsDeliveryWithChargeAndBalance()
        {
            using (PluginHarness harness = new PluginHarness(new ClickatellGatewayPluginThread()))
            {
                harness.Start(Configuration(PluginData.ApiType.CommunicatorCentral, "secret"));
                // Statistics showing 10 credits prove that the session has logged in and read the
                // balance before anything is sent.
                harness.WaitFor(p => (string)p["PacketName"] == "Statistics" && ((string)p["Statistics"]).Contains("<Credits>10</Credits>"));
                harness.Post(MessageOut("r1", "+15550001"));

                Hashtable result = harness.WaitFor(Result("r1"));
                Assert.Equal("200", result["StatusCode"]);
                // MessageId is the provider's own id, which is why it can index provider.Messages.
                string id = (string)result["MessageId"];
                Assert.Equal("15550001", provider.Messages[id].To);
                Assert.Equal("Hello", provider.Messages[id].Text);
                // A batch of one is followed by a balance query: the send's charge has come off.
                harness.WaitFor(p => (string)p["PacketName"] == "Statistics" && ((string)p["Statistics"]).Contains("<Credits>9</Credits>"));

                // Asks for the status of that id; the update carries status 201 and a charge of
                // one credit in its Accounting XML.
                harness.Post(PluginHarness.Packet("PacketName", "StatusUpdateRequest", "MessageId", id));
                Hashtable update = harness.WaitFor("MessageOutResultUpdate");
                Assert.Equal(id, update["MessageId"]);
                Assert.Equal("201", update["StatusCode"]);
                Assert.Contains("<ClickatellCharge>1</ClickatellCharge>", (string)update["Accounting"]);
            }
        }

        [Fact]
        public void WrongCredentialsGiveAnEventLogAndAnErrorResult()
        {
            // A single plugin thread serves two harnesses with the module ids "session" and
            // "rest", so both gateways run side by side in it.
            ClickatellGatewayPluginThread thread = new ClickatellGatewayPluginThread();
            using (PluginHarness session = new PluginHarness(thread, "session"))
            using (PluginHarness rest = new PluginHarness(thread, "rest"))
            {
                session.Start(Configuration(PluginData.ApiType.CommunicatorCentral, "wrong"));
                // The failed session login is reported as an error EventLog at Start, before any
                // message is posted.
                Hashtable eventLog = session.WaitFor(p => (string)p["PacketName"] == "EventLog" && (string)p["EventType"] == "3");
                Assert.Contains("Authentication", (string)eventLog["EventString"]);

                // The wrong REST key only shows when a message is sent, as status 300 with the
                // ErrorText "Authentication failed".
                rest.Start(Configuration(PluginData.ApiType.Platform, "", "wrong-key"));
                rest.Post(MessageOut("r2", "15550002"));
                Hashtable result = rest.WaitFor(Result("r2"));
                Assert.Equal("300", result["StatusCode"]);
                Assert.Equal("Authentication failed", result["ErrorText"]);
                // Neither gateway got a message through to the provider.
                Assert.Empty(provider.Messages);
            }
        }

        [Fact]
        public void RestApiSendsThroughTheConfiguredServer()
        {
            using (PluginHarness harness = new PluginHarness(new ClickatellGatewayPluginThread()))
            {
                harness.Start(Configuration(PluginData.ApiType.Platform, "", "rest-key"));
                harness.Post(MessageOut("r3", "15550003"));

                Hashtable result = harness.WaitFor(Result("r3"));
                Assert.Equal("200", result["StatusCode"]);
                Assert.Equal("15550003", provider.Messages[(string)result["MessageId"]].To);
                // PDU holds the JSON body sent to the provider: the list of recipients and the
                // content.
                Assert.Equal("{\"to\":[\"15550003\"],\"content\":\"Hello\"}", result["PDU"]);
                // Read directly from the server: the starting 10 credits less one for this send.
                Assert.Equal(9m, provider.Balance);

                // The provider rejects a non-numeric destination, and its error text comes back
                // unchanged as ErrorText with status 300.
                harness.Post(MessageOut("r4", "not-a-number"));
                result = harness.WaitFor(Result("r4"));
                Assert.Equal("300", result["StatusCode"]);
                Assert.Equal("ERR: 105, Invalid Destination Address", result["ErrorText"]);
            }
        }

        [Fact]
        public void AccountTestAnswersSuccessAndFailure()
        {
            ClickatellGatewayPluginThread thread = new ClickatellGatewayPluginThread();
            // The account test runs through StartTest and UnloadTest alone, without Start.
            PluginHarness harness = new PluginHarness(thread);
            foreach (string password in new[] { "secret", "wrong" })
            {
                // The URL comes from the gateway's own helper, built from host, API id, user and
                // password, so only the password differs between the two passes.
                thread.StartTest(PluginHarness.Packet("Command", "GatewayTestCommand", "CommandSource", "SetupDialog",
                    "GatewayTestCommand", "TestClickatellAccount", "API", "CommunicatorCentral",
                    "ClickatellUrl", ClickatellGatewayTest.MakeClickatellAuthenticationString("http://127.0.0.1:" + port, "3001", "user", password)));
                Hashtable answer = harness.WaitForTest(p => p.ContainsKey("CommandResult"));
                // The answer is 0 for the right password and 1 for the wrong one, and it goes back
                // to the CommandSource.
                Assert.Equal(password == "secret" ? "0" : "1", answer["CommandResult"]);
                Assert.Equal("SetupDialog", answer["Destination"]);
                // Unloaded at the end of each pass so that the next pass starts a fresh test.
                thread.UnloadTest();
            }
        }

        [Fact]
        public void SetupPagesAndStatusPanelOpen()
        {
            // Builds the Windows Forms pages and status panel without showing them; the test
            // passes if nothing throws and the Host survives the round trip through Configuration.
            GatewayUserInterface ui = new GatewayUserInterface();
            Assert.NotNull(ui.SetupWizardPages);
            Assert.NotNull(ui.SetupDialogPages);
            ui.Configuration = Configuration(PluginData.ApiType.CommunicatorCentral, "secret");
            Assert.Contains("<Host>http://127.0.0.1:" + port + "</Host>", ui.Configuration);
            Assert.NotNull(ui.AddStatusPanel("test"));
            // A StatusUpdate for the panel just added, addressed by its ModuleId, with the gateway
            // XML wrapped in a Configuration element.
            ui.PostMessageToUserInterface(PluginHarness.Packet("Destination", "StatusPanel", "ModuleId", "test", "Command", "StatusUpdate",
                "Configuration", "<Configuration>" + Configuration(PluginData.ApiType.CommunicatorCentral, "secret") + "</Configuration>"));
        }
    }
}
