/*
 * Runs the GSM modem gateway plugin over a TCP connection to a local GsmModem.Modem, which is
 * constructed with 0 and then asked for its Port. The tests check initialisation, sending,
 * receiving, USSD, the modem test command and error handling. Each test gets a fresh modem and a
 * harness with module id gsm1, and Dispose stops the harness before the modem. StartGateway builds
 * the configuration by hand with a one-second receive poll. Send tests wait for
 * Status.SendReceiveReady first, while receive tests load the modem with Deliver or DeliverPart.
 * The last test drives the partial-message database directly.
 */
using System;
using System.Collections;
using GsmModemGateway;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The GSM modem gateway over its TCP line, against the stand-in modem of stubs/GsmModem.</summary>
    public class GsmModemGatewayTests : IDisposable
    {
        readonly GsmModem.Modem modem = new GsmModem.Modem(0);
        readonly PluginHarness harness = new PluginHarness(new GsmModemGatewayPluginThread(), "gsm1");

        /// <summary>
        /// Takes the form TCP/IP:modem:host:port and is used both in the gateway configuration and
        /// by the TestGsmModem command.
        /// </summary>
        string ConnectionString { get { return "TCP/IP:modem:127.0.0.1:" + modem.Port; } }

        void StartGateway(string settings = "")
        {
            // Settings are inserted inside GatewayInfo after the poll interval, so extra elements
            // join the ones built here.
            harness.Start("<Gateway Name=\"gsm1\" Type=\"GSM0705Gateway\" Id=\"gsm1\"><Enabled>1</Enabled><SendEnabled>1</SendEnabled><ReceiveEnabled>1</ReceiveEnabled>" +
                "<GatewayInfo><ConnectionString>" + ConnectionString + "</ConnectionString><ReceivePollIntervalTime>1</ReceivePollIntervalTime>" + settings + "</GatewayInfo></Gateway>");
        }

        Hashtable WaitForReady()
        {
            // Allows 30 seconds for initialisation to reach the ready status.
            return harness.WaitFor(p => (p["PacketName"] as string) == "Status" && (p["Status"] as string) == "Status.SendReceiveReady", 30000);
        }

        // The gateway deletes each message with AT+CMGD after it has handled the list.
        void WaitForEmptyStore()
        {
            // Polls every 100 ms for up to 15 seconds and then asserts, so a delete that never
            // happens fails with the remaining count instead of hanging.
            DateTime end = DateTime.Now.AddSeconds(15);
            while (modem.StoredMessages > 0 && DateTime.Now < end)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(0, modem.StoredMessages);
        }

        public void Dispose()
        {
            // The harness stops before the modem, so the gateway is shut down before its line goes
            // away.
            harness.Dispose();
            modem.Stop();
        }

        [Fact]
        public void InitialisationConnectsAndReportsTheModem()
        {
            StartGateway();
            Hashtable status = WaitForReady();
            Assert.Equal("True", status["Active"]);
            // Waits for Statistics that include the operator code 20404, which means they were
            // written after the modem was queried.
            string statistics = (string)harness.WaitFor(p => (p["PacketName"] as string) == "Statistics" && ((string)p["Statistics"]).Contains("20404"))["Statistics"];
            PluginData.GatewayStatistics read = PluginData.GetStatisticsFromXml(statistics);
            Assert.Equal("+31600000001", read.gsmNumber);
            Assert.Equal(20, read.lastRssi);
        }
    
        [Fact]
        public void MessageOutIsSentWithCmgsAndReportedWithTheMessageReference()
        {
            StartGateway();
            WaitForReady();
            harness.Post(PluginHarness.Packet("PacketName", "MessageOut", "RecordId", "11", "To", "+31612345678", "Message", "Hello", "MessageType", "sms.text"));
            Hashtable result = harness.WaitFor("MessageOutResult");
            Assert.Equal("11", result["RecordId"]);
            Assert.Equal("200", result["StatusCode"]);
            // MessageId is the module id, the destination and the modem's message reference joined
            // by colons; the first CMGS gives reference 1.
            Assert.Equal("gsm1:+31612345678:1", result["MessageId"]);
        }

        [Fact]
        public void StoredSmsIsReadDecodedDeletedAndPosted()
        {
            // Delivered before Start, so the first poll finds the message already in the store.
            modem.Deliver("+31687654321", "How are you?");
            StartGateway();
            Hashtable messageIn = harness.WaitFor("MessageIn");
            Assert.Equal("+31687654321", messageIn["From"]);
            Assert.Equal("How are you?", messageIn["Message"]);
            Assert.Equal("sms.text", messageIn["MessageType"]);
            WaitForEmptyStore();
        }

        [Fact]
        public void MultipartSmsIsPostedOnceAllPartsAreIn()
        {
            StartGateway();
            WaitForReady();
            // Part 2 of 2 under reference 7 arrives first; once the store is empty it has been
            // read and deleted, while the gateway holds it until part 1 arrives.
            modem.DeliverPart("+31687654321", 7, 2, 2, " world");
            WaitForEmptyStore();
            modem.DeliverPart("+31687654321", 7, 1, 2, "Hello");
            Hashtable messageIn = harness.WaitFor("MessageIn");
            Assert.Equal("Hello world", messageIn["Message"]);
            Assert.Equal("2", messageIn["TotalMessageParts"]);
            // Exactly one MessageIn: the two parts are combined into a single message.
            Assert.Single(harness.Seen.FindAll(p => (p["PacketName"] as string) == "MessageIn"));
        }

        [Fact]
        public void UssdReplyComesBackAsMessageIn()
        {
            StartGateway();
            WaitForReady();
            // A gsm.ussd message sends the To code with an empty Message, and the reply comes back
            // as a MessageIn from that code.
            harness.Post(PluginHarness.Packet("PacketName", "MessageOut", "RecordId", "12", "To", "*101#", "Message", "", "MessageType", "gsm.ussd"));
            Hashtable messageIn = harness.WaitFor("MessageIn");
            Assert.Equal("gsm.ussd", messageIn["MessageType"]);
            Assert.Equal("*101#", messageIn["From"]);
            Assert.Equal("Reply to *101#", messageIn["Message"]);
        }

        [Fact]
        public void TestGsmModemReturnsTheModemInformation()
        {
            // The test command gets the connection string directly and runs without Start.
            harness.Thread.StartTest(PluginHarness.Packet("Command", "GatewayTestCommand", "GatewayTestCommand", "TestGsmModem", "CommandSource", "SetupDialog", "ConnectionString", ConnectionString));
            Hashtable result = harness.WaitForTest(p => p.ContainsKey("CommandResult"), 30000);
            harness.Thread.UnloadTest();
            Assert.Equal("0", result["CommandResult"]);
            PluginData.ModemInfo modemInfo = (PluginData.ModemInfo)PluginData.GetModemInfoList((string)result["ModemInfoList"])[0];
            Assert.True(modemInfo.gsmModemFound);
            Assert.Equal("Stand-in", modemInfo.manufacturer);
            Assert.Equal("20404", modemInfo.operatorCode);
            Assert.Equal("+31600000001", modemInfo.gsmNumber);
        }

        [Fact]
        public void ErrorToThePinQueryGivesAnErrorAndNoReadyStatus()
        {
            // Makes the modem answer the PIN query with an error.
            modem.PinQueryFails = true;
            StartGateway();
            Hashtable error = harness.WaitFor(p => (p["PacketName"] as string) == "EventLog" && (p["EventType"] as string) == "3" && ((string)p["EventString"]).Contains("ErrorResponse"));
            Assert.Null(harness.Seen.Find(p => (p["Status"] as string) == "Status.SendReceiveReady"));
            // Active stays False because initialisation never reached the ready state.
            Assert.Equal("False", harness.Thread.GetStatus("gsm1")["Active"]);
        }
    
        [Fact]
        public void PartsWhoseSiblingsNeverArriveAreHandedOnAfterTheTimeout()
        {
            // The database file lives in the harness folder, and this test uses it without
            // starting a gateway.
            Weldador.PartialMessageDatabase database = new Weldador.PartialMessageDatabase(System.IO.Path.Combine(harness.Folder, "parts.sqlite"));
            Weldador.PluginThread.MessageInInfo part = new Weldador.PluginThread.MessageInInfo { messageId = "gsm1:+31687654321:9", messagePart = 2, totalMessageParts = 3, message = "lost" };
            // A single part out of three is stored but cannot be combined, so nothing is returned.
            Assert.Empty(database.StoreAndCombineMultipartMessageList(new ArrayList { part }));
            Assert.Empty(database.GetTimedOutSmsInPartsRecordList(TimeSpan.FromHours(1), 50));
            // The part is younger than an hour, so the one-hour query leaves it out, but with a
            // zero timeout it counts as timed out.
            ArrayList timedOut = database.GetTimedOutSmsInPartsRecordList(TimeSpan.Zero, 50);
            Weldador.PluginThread.MessageInInfo stored = (Weldador.PluginThread.MessageInInfo)Assert.Single(timedOut);
            Assert.Equal("lost", stored.message);
            Assert.Equal(2, stored.messagePart);
            // Removing it by the recordId the database assigned leaves nothing to time out.
            database.RemoveSmsInPartsRecordList(new ArrayList { stored.recordId });
            Assert.Empty(database.GetTimedOutSmsInPartsRecordList(TimeSpan.Zero, 50));
            // With nothing recorded, GetEventList returns null.
            Assert.Null(database.GetEventList());
            database.Close();
        }
    }
}
