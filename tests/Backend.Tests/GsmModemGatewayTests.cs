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

        string ConnectionString { get { return "TCP/IP:modem:127.0.0.1:" + modem.Port; } }

        void StartGateway(string settings = "")
        {
            harness.Start("<Gateway Name=\"gsm1\" Type=\"GSM0705Gateway\" Id=\"gsm1\"><Enabled>1</Enabled><SendEnabled>1</SendEnabled><ReceiveEnabled>1</ReceiveEnabled>" +
                "<GatewayInfo><ConnectionString>" + ConnectionString + "</ConnectionString><ReceivePollIntervalTime>1</ReceivePollIntervalTime>" + settings + "</GatewayInfo></Gateway>");
        }

        Hashtable WaitForReady()
        {
            return harness.WaitFor(p => (p["PacketName"] as string) == "Status" && (p["Status"] as string) == "Status.SendReceiveReady", 30000);
        }

        public void Dispose()
        {
            harness.Dispose();
            modem.Stop();
        }

        [Fact]
        public void InitialisationConnectsAndReportsTheModem()
        {
            StartGateway();
            Hashtable status = WaitForReady();
            Assert.Equal("True", status["Active"]);
            string statistics = (string)harness.WaitFor(p => (p["PacketName"] as string) == "Statistics" && ((string)p["Statistics"]).Contains("20404"))["Statistics"];
            PluginData.GatewayStatistics read = PluginData.GetStatisticsFromXml(statistics);
            Assert.Equal("+31600000001", read.gsmNumber);
            Assert.Equal(20, read.lastRssi);
        }
    }
}
