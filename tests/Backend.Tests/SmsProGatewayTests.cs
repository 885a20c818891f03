/*
 * Exercises the SmsPro gateway against a local device stub. The tests cover sending with a
 * delivery report, an incoming Unicode message, the device test command with good and bad
 * passwords, the settings user interface, and the PDU encoder and decoder on their own.
 * StartDevice starts the stub with an admin login and a SIM list. Configuration builds gateway
 * settings for the stub's port and a chosen password, and the login test class reuses both. Send
 * and receive tests wait for the gateway's own packets and events, then compare text through the
 * device log or the decoded message.
 */
using System;
using System.Collections;
using System.IO;
using SmsProGateway;
using Weldador;
using Xunit;

namespace Backend.Tests
{
    /// <summary>SmsProGatewayPluginThread against the stand-in device (stubs/SmsDevice) on 127.0.0.1.</summary>
    public class SmsProGatewayTests
    {
        internal static SmsDevice.Device StartDevice(TextWriter log = null)
        {
            // Port 0 lets the device take a free port, read back from Port. The last argument
            // yields the SIM group and card lists that the device test expects back.
            SmsDevice.Device device = new SmsDevice.Device(0, "admin", "secret", "1#1:sales,1#2");
            device.Log = log ?? TextWriter.Null;
            device.Start();
            return device;
        }

        /// <summary>Indented, as the host writes it: the settings reader expects a node between elements.</summary>
        internal static string Configuration(int port, string password)
        {
            // Password is the only variable credential, so the login tests can pass a wrong one
            // while the device keeps the right one.
            return "<Gateway Id=\"test\" Name=\"SmsPro\" Type=\"SmsProGateway\">\n" +
                "  <Enabled>1</Enabled>\n  <SendEnabled>1</SendEnabled>\n  <ReceiveEnabled>1</ReceiveEnabled>\n" +
                "  <GatewayInfo>\n    <Host>127.0.0.1</Host>\n    <Port>" + port + "</Port>\n" +
                "    <UserName>admin</UserName>\n    <Password>" + password + "</Password>\n" +
                "    <DeliveryConfirmation>1</DeliveryConfirmation>\n  </GatewayInfo>\n</Gateway>";
        }

        [Fact]
        public void SendsAMessageAndReportsItsDelivery()
        {
            StringWriter log = new StringWriter();
            // The log is synchronized because the device writes to it while the test later reads
            // it.
            using (SmsDevice.Device device = StartDevice(TextWriter.Synchronized(log)))
            using (PluginHarness harness = new PluginHarness(new SmsProGatewayPluginThread()))
            {
                harness.Start(Configuration(device.Port, "secret"));
                // The text includes the euro sign and brackets, which are GSM extension
                // characters; the log check shows they reached the device unchanged.
                harness.Post(PluginHarness.Packet("PacketName", "MessageOut", "RecordId", "7", "To", "+15550002",
                    "Message", "Hello € [x]", "MessageType", "sms.text"));

                Hashtable result = harness.WaitFor("MessageOutResult");
                Assert.Equal("7", result["RecordId"]);
                Assert.Equal("200", result["StatusCode"]);
                // DeliveryConfirmation is on in the configuration, so a later update with
                // StatusCode 201 must carry the same MessageId as the first result.
                Hashtable update = harness.WaitFor(p => (p["PacketName"] as string) == "MessageOutResultUpdate" && (p["StatusCode"] as string) == "201");
                Assert.Equal(result["MessageId"], update["MessageId"]);
                Assert.Contains("SMS via 1#1 to +15550002: Hello € [x]", log.ToString());
            }
        }

        [Fact]
        public void PostsAnIncomingMessageWithItsTextDecoded()
        {
            using (SmsDevice.Device device = StartDevice())
            using (PluginHarness harness = new PluginHarness(new SmsProGatewayPluginThread()))
            {
                harness.Start(Configuration(device.Port, "secret"));
                // Waiting for the authenticated event ensures the gateway is logged in before the
                // device delivers a message.
                harness.WaitFor(p => (p["EventString"] as string) == "SMSPRO.Authenticated");
                device.Receive("1#2", "+15550001", "Привет, €5");

                Hashtable messageIn = harness.WaitFor("MessageIn");
                Assert.Equal("+15550001", messageIn["From"]);
                Assert.Equal("1#2", messageIn["To"]);
                Assert.Equal("Привет, €5", messageIn["Message"]);
                // Cyrillic text arrives as sms.unicode, with the receiving SIM card as To.
                Assert.Equal("sms.unicode", messageIn["MessageType"]);
            }
        }

        [Fact]
        public void DeviceTestLogsInAndListsTheSimCards()
        {
            using (SmsDevice.Device device = StartDevice())
            using (PluginHarness harness = new PluginHarness(new SmsProGatewayPluginThread()))
            {
                Hashtable command = PluginHarness.Packet("Command", "GatewayTestCommand", "CommandSource", "SetupDialog",
                    "GatewayTestCommand", "TestSmppAccount", "PluginName", "SmsProGateway", "PluginType", "Gateway",
                    "ConnectionString", "127.0.0.1:" + device.Port, "UserName", "admin", "Password", "secret");
                // The harness is never started here: the test command logs in with its own
                // connection string and credentials.
                harness.Thread.StartTest(command);
                Hashtable reply = harness.WaitForTest(p => p.ContainsKey("CommandResult"));
                Assert.Equal("0", reply["CommandResult"]);
                Assert.Equal("sales", reply["SIMGroupList"]);
                // Card names come back joined by tabs.
                Assert.Equal("1#1\t1#2", reply["SIMCardList"]);

                // The same packet is reused with only the password changed, and the failed login
                // gives CommandResult 1.
                command["Password"] = "wrong";
                harness.Thread.StartTest(command);
                reply = harness.WaitForTest(p => p.ContainsKey("CommandResult"));
                Assert.Equal("1", reply["CommandResult"]);
                harness.Thread.UnloadTest();
            }
        }

        [Fact]
        public void SetupPagesAndStatusPanelOpenAndKeepTheSettings()
        {
            // No device is needed here: the test builds the setup pages, round-trips settings XML
            // through Configuration, and sends a status update to a status panel.
            GatewayUserInterface ui = new GatewayUserInterface();
            Assert.NotNull(ui.SetupWizardPages);
            Assert.NotNull(ui.SetupDialogPages);
            PluginData.GatewayInfo settings = new PluginData.GatewayInfo();
            settings.host = "127.0.0.1";
            settings.maxShortCodeLength = 7;
            ui.Configuration = PluginData.SetGatewayInfoToXml(settings);
            Assert.Contains("<MaxShortCodeLength>7</MaxShortCodeLength>", ui.Configuration);
            Assert.NotNull(ui.AddStatusPanel("test"));
            ui.PostMessageToUserInterface(PluginHarness.Packet("Destination", "StatusPanel", "ModuleId", "test",
                "Command", "StatusUpdate", "Configuration", "<Configuration>" + Configuration(63333, "secret") + "</Configuration>"));
        }

        [Fact]
        public void SmsPduRoundTripsTheGsmAlphabetWithExtensionCharacters()
        {
            // The text covers the default GSM table plus extension characters, each of which takes
            // an escape septet.
            string text = "@£$¥èéùìòÇØøÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./09:;<=>?¡AZÄÖÑÜ§¿azäöñüà €{}[]~|^\\";
            string message = text;
            byte reference = 1;
            int concatReference = 1;
            string[] pduList = SmsPdu.EncodeTextSmsSubmitPduList(ref message, "+15550001", 5,
                SmsPdu.AddressType.International, "", ref reference, ref concatReference, 1, false, false, false);

            // A single PDU shows that the text, escapes included, fits in one part.
            Assert.Single(pduList);
            // The encoder leaves out the SMSC octet that the decoder reads first.
            SmsPdu.Pdu pdu = SmsPdu.DecodePdu("00" + pduList[0]);
            Assert.True(pdu.validPdu);
            Assert.Equal(text, pdu.smsSubmit.shortMessage);
        }

        [Fact]
        public void SmsPduDecodesTheNationalTablesItsHeaderSelects()
        {
            // A header selecting the Turkish locking (IEI 25) and single-shift (IEI 24) tables, then
            // the septets 07 and 1B 47, which the default tables read as "ì?".
            SmsPdu.Pdu pdu = SmsPdu.DecodePdu("0051000281210000AA0B0625010124010187CD11");
            Assert.Equal("ıĞ", pdu.smsSubmit.shortMessage);
        }
    }

    /// <summary>Apart, so that its minute-long wait runs beside the other tests.</summary>
    public class SmsProGatewayLoginTests
    {
        [Fact]
        public void ABadLoginLeavesTheGatewayInactiveAndLogsAnError()
        {
            using (SmsDevice.Device device = SmsProGatewayTests.StartDevice())
            using (PluginHarness harness = new PluginHarness(new SmsProGatewayPluginThread()))
            {
                harness.Start(SmsProGatewayTests.Configuration(device.Port, "wrong"));
                // The gateway gives up waiting for a good login reply after 60 seconds.
                Hashtable eventLog = harness.WaitFor(p => (p["EventString"] as string) == "SMSPRO.Bind.NoResponse", 75000);
                // Besides the error event, the status must read inactive and no authenticated
                // event may appear among the seen packets.
                Assert.Equal(ThreadBase.EventError, eventLog["EventType"]);
                Assert.Equal("False", harness.Thread.GetStatus(harness.Id)["Active"]);
                Assert.DoesNotContain(harness.Seen, p => (p["EventString"] as string) == "SMSPRO.Authenticated");
            }
        }
    }
}
