using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using ProtocolConnector;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Runs ProtocolConnector's servers and lines through its plug-in thread, speaking each protocol over 127.0.0.1.</summary>
    public class ProtocolConnectorTests
    {
        /// <summary>The connector's configuration XML for one protocol and connection.</summary>
        internal static string Configuration(PluginData.ConnectorInfo info)
        {
            return "<Connector Name=\"Paging\" Type=\"ProtocolConnector\" Id=\"test\">\n<Enabled>1</Enabled>\n<SendEnabled>1</SendEnabled>\n<ReceiveEnabled>1</ReceiveEnabled>\n"
                + PluginData.SetConnectorInfoToXml(info) + "\n</Connector>";
        }

        /// <summary>Starts a connector serving one protocol on a free port.</summary>
        internal static PluginHarness StartServer(PluginData.ProtocolType protocol, out int port, Action<PluginData.ConnectorInfo> setup = null, Hashtable extra = null)
        {
            port = DmscmndTests.FreePort();
            PluginData.ConnectorInfo info = new PluginData.ConnectorInfo();
            info.protocolType = protocol;
            info.connectionType = PluginData.ConnectionType.IPServer;
            info.ipServerConnectionString = port.ToString();
            if (setup != null)
                setup(info);
            PluginHarness harness = new PluginHarness(new ProtocolConnectorPluginThread());
            harness.Start(Configuration(info), "ConnectorName", extra);
            return harness;
        }

        /// <summary>A client of the connector's server: sends text and reads until an expected answer.</summary>
        internal sealed class Peer : IDisposable
        {
            readonly TcpClient client = new TcpClient();
            readonly NetworkStream stream;
            public string Received = "";

            public Peer(int port)
            {
                DateTime end = DateTime.Now.AddSeconds(10);
                while (true)
                {
                    try { client.Connect("127.0.0.1", port); break; }
                    catch (SocketException) { if (DateTime.Now > end) throw; System.Threading.Thread.Sleep(100); }
                }
                stream = client.GetStream();
                stream.ReadTimeout = 10000;
            }

            public void Send(string text)
            {
                byte[] data = Encoding.ASCII.GetBytes(text);
                stream.Write(data, 0, data.Length);
            }

            /// <summary>Reads until the text has come, and returns all read so far.</summary>
            public string Expect(string text)
            {
                byte[] buffer = new byte[4096];
                while (!Received.Contains(text))
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count == 0)
                        throw new IOException("closed; received: " + Received);
                    Received += Encoding.ASCII.GetString(buffer, 0, count);
                }
                return Received;
            }

            public void Dispose() { client.Close(); }
        }

        static Hashtable WaitForMessageOut(PluginHarness harness)
        {
            return harness.WaitFor("MessageOut");
        }

        [Fact]
        public void SnppPageBecomesMessageOutAndItsResultIsCounted()
        {
            int port;
            using (PluginHarness harness = StartServer(PluginData.ProtocolType.SNPP, out port))
            using (Peer peer = new Peer(port))
            {
                peer.Expect("220 ");
                peer.Send("PAGE 5551234\r\n");
                peer.Expect("250 Pager ID accepted");
                peer.Send("MESS Hello pager\r\n");
                peer.Expect("250 Message OK");
                peer.Send("SEND\r\n");
                peer.Expect("250 Message sent OK");
                peer.Send("QUIT\r\n");
                peer.Expect("221");

                Hashtable messageOut = WaitForMessageOut(harness);
                Assert.Equal("5551234", messageOut["To"]);
                Assert.Equal("Hello pager", messageOut["Message"]);

                harness.Post(PluginHarness.Packet("PacketName", "MessageOutResult", "StatusCode", "200", "MessageGuid", (string)messageOut["MessageGuid"]));
                harness.WaitFor(p => (p["PacketName"] as string) == "Statistics" && ((string)p["Statistics"]).Contains("<SentMessages>1<"));
            }
        }
    }
}
