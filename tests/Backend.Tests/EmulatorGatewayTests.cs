/*
 * Drives the emulator gateway plugin through PluginHarness as the host would. It starts from
 * configurations where messageCount and deliveryDelayTime are zero and HTTP callbacks are off, so
 * each test sees only the traffic it asks for. Configuration applies a test's change on top of
 * those defaults, then wraps the GatewayInfo XML in a Gateway element with sending and receiving
 * enabled. The tests post MessageOut packets and wait for results, delivery updates and
 * looped-back or generated MessageIn packets. They also cover Stop, the test command and the setup
 * interface, the last with a Host that records what the interface posts.
 */
using System;
using System.Collections;
using EmulatorGateway;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Runs EmulatorGatewayPluginThread as the host does.</summary>
    public class EmulatorGatewayTests
    {
        /// <summary>The gateway's configuration as the program writes it; no messages are generated unless asked.</summary>
        private static string Configuration(Action<PluginData.GatewayInfo> change)
        {
            PluginData.GatewayInfo info = new PluginData.GatewayInfo();
            info.messageCount = 0;
            info.deliveryDelayTime = 0;
            info.enableHttpCallBacks = false;
            // The change runs after the defaults, so a test can override them; one test sets
            // messageCount to 3.
            change(info);
            return "<Gateway Id=\"test\" Name=\"Emulator\" Type=\"EmulatorGateway\">\r\n<Enabled>1</Enabled>\r\n<SendEnabled>1</SendEnabled>\r\n<ReceiveEnabled>1</ReceiveEnabled>\r\n"
                + PluginData.SetGatewayInfoToXml(info) + "\r\n</Gateway>";
        }

        private static Hashtable MessageOut(string recordId)
        {
            // To and From differ so that the loopback test can see them swapped.
            return PluginHarness.Packet("PacketName", "MessageOut", "RecordId", recordId, "To", "+15550001", "From", "+15550002", "Message", "Hello", "MessageType", "sms.text");
        }

        private static Func<Hashtable, bool> Packet(string name, string key, string value)
        {
            return p => (string)p["PacketName"] == name && (string)p[key] == value;
        }

        [Fact]
        public void SentMessageIsAcceptedThenReportedDelivered()
        {
            using (PluginHarness harness = new PluginHarness(new EmulatorGatewayPluginThread()))
            {
                harness.Start(Configuration(info => { }));
                harness.Post(MessageOut("r1"));
                Hashtable result = harness.WaitFor(Packet("MessageOutResult", "RecordId", "r1"));
                Assert.Equal("200", result["StatusCode"]);
                // The update is found by the MessageId that the result assigned.
                Hashtable update = harness.WaitFor(Packet("MessageOutResultUpdate", "MessageId", (string)result["MessageId"]));
                Assert.Equal("201", update["StatusCode"]);
                // With loopbackMessages left off, no MessageIn appears among the packets the
                // harness has collected.
                Assert.DoesNotContain(harness.Seen, p => (string)p["PacketName"] == "MessageIn");
            }
        }

        [Fact]
        public void FailurePercentageOfHundredFailsEverySend()
        {
            using (PluginHarness harness = new PluginHarness(new EmulatorGatewayPluginThread()))
            {
                // Loopback is on here as well, so the absence of any MessageIn shows that a failed
                // send is not looped back.
                harness.Start(Configuration(info => { info.failedCallsPercentage = 100; info.loopbackMessages = true; }));
                harness.Post(MessageOut("r1"));
                Hashtable result = harness.WaitFor(Packet("MessageOutResult", "RecordId", "r1"));
                Assert.Equal("300", result["StatusCode"]);
                Assert.Equal("1640", result["ErrorCode"]);
                Assert.DoesNotContain(harness.Seen, p => (string)p["PacketName"] == "MessageIn");
            }
        }

        [Fact]
        public void LoopbackReturnsTheSentMessageWithAddressesSwapped()
        {
            using (PluginHarness harness = new PluginHarness(new EmulatorGatewayPluginThread()))
            {
                harness.Start(Configuration(info => info.loopbackMessages = true));
                harness.Post(MessageOut("r1"));
                // Found by its text, since the looped-back message carries the Message that was
                // sent.
                Hashtable messageIn = harness.WaitFor(Packet("MessageIn", "Message", "Hello"));
                Assert.Equal("+15550002", messageIn["To"]);
                Assert.Equal("+15550001", messageIn["From"]);
            }
        }

        [Fact]
        public void GeneratedMessagesArriveAtTheConfiguredCount()
        {
            using (PluginHarness harness = new PluginHarness(new EmulatorGatewayPluginThread()))
            {
                // Three generated messages per Minute period; Statistics reporting 3 received is
                // the sign that all of them have arrived.
                harness.Start(Configuration(info => { info.messageCount = 3; info.emulatedMessage = "Generated"; info.timePeriod = PluginData.TimePeriod.Minute; }));
                harness.WaitFor(p => (string)p["PacketName"] == "Statistics" && ((string)p["Statistics"]).Contains("<ReceivedMessages>3</ReceivedMessages>"));
                // Every generated message comes from +11111111111 with the configured
                // emulatedMessage text.
                Assert.Equal(3, harness.Seen.FindAll(p => (string)p["PacketName"] == "MessageIn" && (string)p["Message"] == "Generated" && (string)p["From"] == "+11111111111").Count);
            }
        }

        [Fact]
        public void StopEndsTheWorkerAndStatusSaysSo()
        {
            EmulatorGatewayPluginThread thread = new EmulatorGatewayPluginThread();
            using (PluginHarness harness = new PluginHarness(thread))
            {
                harness.Start(Configuration(info => { }));
                // Waiting until Active is True ensures Stop reaches a worker that is running.
                harness.WaitFor(Packet("Status", "Active", "True"));
                thread.Stop("test");
                harness.WaitFor(Packet("Status", "Status", "Stopped"));
                // GetStatus reports the stop, matching the Status packet that was posted.
                Assert.Equal("Stopped", thread.GetStatus("test")["Status"]);
                Assert.Equal("False", thread.GetStatus("test")["Active"]);
            }
        }

        [Fact]
        public void TestRunAnswersTheCommandSource()
        {
            EmulatorGatewayPluginThread thread = new EmulatorGatewayPluginThread();
            using (PluginHarness harness = new PluginHarness(thread))
            {
                harness.Start(Configuration(info => { }));
                // Test commands go through StartTest, and their answers come back through
                // WaitForTest, apart from the gateway's own packets.
                thread.StartTest(PluginHarness.Packet("Command", "GatewayTestCommand", "CommandSource", "SetupDialog", "PluginName", "EmulatorGateway", "PluginType", "Gateway"));
                Hashtable answer = harness.WaitForTest(p => p.ContainsKey("CommandResult"));
                // The emulator's test answers 1, addressed back to the SetupDialog that sent the
                // command.
                Assert.Equal("1", answer["CommandResult"]);
                Assert.Equal("SetupDialog", answer["Destination"]);
                thread.UnloadTest();
            }
        }

        [Fact]
        public void WizardPostsItsConfigurationAndTheDialogKeepsIt()
        {
            GatewayUserInterface ui = new GatewayUserInterface();
            Host host = new Host();
            // The wizard posts to the plugin host, so the recording Host is attached before any
            // page is built.
            ui.PluginHost = host;
            Assert.NotNull(ui.SetupWizardPages);
            // NextButtonClicked makes the wizard post SetConfiguration, and its default time
            // period is Minute.
            ui.PostMessageToUserInterface(PluginHarness.Packet("Destination", "SetupWizard", "Command", "NextButtonClicked"));
            Hashtable set = host.Messages.Find(m => (string)m["Command"] == "SetConfiguration");
            Assert.Equal(PluginData.TimePeriod.Minute, PluginData.GetGatewayInfoFromXml((string)set["Configuration"]).timePeriod);

            Assert.NotNull(ui.SetupDialogPages);
            // A configuration set on the dialog must come back unchanged through its pages.
            ui.Configuration = PluginData.SetGatewayInfoToXml(new PluginData.GatewayInfo { sendDelay = 7, emulatedMessage = "Kept" });
            PluginData.GatewayInfo kept = PluginData.GetGatewayInfoFromXml(ui.Configuration);
            Assert.Equal(7, kept.sendDelay);
            Assert.Equal("Kept", kept.emulatedMessage);
            Assert.NotNull(ui.AddStatusPanel("test"));
            // A StatusUpdate carrying both the configuration and empty statistics, sent to the
            // panel just added.
            ui.PostMessageToUserInterface(PluginHarness.Packet("Destination", "StatusPanel", "ModuleId", "test", "Command", "StatusUpdate",
                "Configuration", Configuration(info => { }), "GatewayStatistics", PluginData.SetStatisticsToXml(new PluginData.GatewayStatistics())));
        }

        /// <summary>
        /// Keeps every message posted to the host, in order, so the test can find SetConfiguration.
        /// </summary>
        private sealed class Host : WeldadorMessageServer.IPluginHost
        {
            public readonly System.Collections.Generic.List<Hashtable> Messages = new System.Collections.Generic.List<Hashtable>();

            public void PostMessageToHost(Hashtable message)
            {
                Messages.Add(message);
            }
        }
    }
}
