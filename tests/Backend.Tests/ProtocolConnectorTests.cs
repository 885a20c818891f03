/*
 * Drives the protocol connector plug-in end to end. Each test builds the connector's XML
 * configuration, starts ProtocolConnectorPluginThread inside a PluginHarness, and plays the far
 * side of one protocol over a loopback TCP socket. For SNPP, UCP and TAP the connector is the
 * server: StartServer waits for the active Status packet before a Peer connects. In the ESPA test
 * the test listens and the connector dials in. Each test then waits on the harness for the
 * MessageOut packets the connector posts and checks their To, Message and From values.
 */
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
            // Wraps the XML from PluginData.SetConnectorInfoToXml in a Connector element with
            // sending and receiving both enabled. The Name and Id are fixed for every test.
            return "<Connector Name=\"Paging\" Type=\"ProtocolConnector\" Id=\"test\">\n<Enabled>1</Enabled>\n<SendEnabled>1</SendEnabled>\n<ReceiveEnabled>1</ReceiveEnabled>\n"
                + PluginData.SetConnectorInfoToXml(info) + "\n</Connector>";
        }

        /// <summary>Starts a connector serving one protocol on a free port.</summary>
        internal static PluginHarness StartServer(PluginData.ProtocolType protocol, out int port, Action<PluginData.ConnectorInfo> setup = null, Hashtable extra = null)
        {
            // The port goes back through the out parameter, so the caller can connect a Peer to
            // the same number the connector was told to listen on.
            port = DmscmndTests.FreePort();
            PluginData.ConnectorInfo info = new PluginData.ConnectorInfo();
            info.protocolType = protocol;
            info.connectionType = PluginData.ConnectionType.IPServer;
            // In server mode the connection string holds only the port number, as text.
            info.ipServerConnectionString = port.ToString();
            // The optional setup callback runs after the defaults are set, so it can override
            // protocol or connection settings as well as add others, such as a password list.
            if (setup != null)
                setup(info);
            PluginHarness harness = new PluginHarness(new ProtocolConnectorPluginThread());
            // extra is passed straight to Start as the start's additional packet; the password
            // test uses it for the password file list, and null means none.
            harness.Start(Configuration(info), "ConnectorName", extra);
            // The line reports itself active once the server listens.
            harness.WaitFor(p => (p["PacketName"] as string) == "Status" && (p["Active"] as string) == "True");
            // The harness is returned still running, so the caller owns it and must dispose it to
            // stop the thread.
            return harness;
        }

        /// <summary>A client of the connector's server: sends text and reads until an expected answer.</summary>
        internal sealed class Peer : IDisposable
        {
            readonly TcpClient client = new TcpClient();
            readonly NetworkStream stream;
            /// <summary>
            /// Received accumulates everything read across Expect calls. It is public so a test can
            /// clear it between exchanges; otherwise an earlier answer would satisfy a later
            /// Expect.
            /// </summary>
            public string Received = "";

            /// <summary>
            /// Wraps a connection already accepted from a listener, for tests where the connector
            /// is the side that dials.
            /// </summary>
            public Peer(TcpClient accepted)
            {
                client = accepted;
                stream = client.GetStream();
                // Each read blocks for at most 10 s, so a missing answer fails the test with an
                // IOException instead of hanging.
                stream.ReadTimeout = 10000;
            }

            public Peer(int port)
            {
                client.Connect("127.0.0.1", port);
                stream = client.GetStream();
                stream.ReadTimeout = 10000;
            }

            public void Send(string text)
            {
                // ASCII encoding keeps control characters such as STX, ETX, ESC and ENQ as single
                // bytes; characters above 127 would be sent as '?'.
                byte[] data = Encoding.ASCII.GetBytes(text);
                stream.Write(data, 0, data.Length);
            }

            /// <summary>Reads until the text has come, and returns all read so far.</summary>
            public string Expect(string text)
            {
                byte[] buffer = new byte[4096];
                // The check runs before each read, so text already buffered by an earlier read
                // returns at once. An answer split across TCP segments, e.g. "250 Pager" then " ID
                // accepted", is joined until the whole text appears.
                while (!Received.Contains(text))
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    // A zero-byte read means the connector closed the connection; the exception
                    // carries everything that arrived before it.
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
                // 220 is the greeting the server sends on connect; each command below waits for
                // its 250 reply before the next one is sent.
                peer.Expect("220 ");
                peer.Send("PAGE 5551234\r\n");
                peer.Expect("250 Pager ID accepted");
                peer.Send("MESS Hello pager\r\n");
                peer.Expect("250 Message OK");
                peer.Send("SEND\r\n");
                peer.Expect("250 Message sent OK");
                // A second page in the same session starts with an empty pager list and message.
                peer.Received = "";
                peer.Send("PAGE 5555678\r\n");
                peer.Expect("250 Pager ID accepted");
                peer.Send("MESS Second page\r\n");
                peer.Expect("250 Message OK");
                peer.Send("SEND\r\n");
                peer.Expect("250 Message sent OK");
                peer.Send("QUIT\r\n");
                peer.Expect("221");

                // The first MessageOut carries the first page. The second page is then found by
                // its text rather than by its position in the stream.
                Hashtable messageOut = WaitForMessageOut(harness);
                Assert.Equal("5551234", messageOut["To"]);
                Assert.Equal("Hello pager", messageOut["Message"]);
                Hashtable second = harness.WaitFor(p => (p["PacketName"] as string) == "MessageOut" && (p["Message"] as string) == "Second page");
                Assert.Equal("5555678", second["To"]);
                // Exactly one MessageOut to 5551234 shows the pager list was cleared after the
                // first SEND; otherwise the second SEND would page that number again.
                Assert.Single(harness.Seen, p => (p["PacketName"] as string) == "MessageOut" && (p["To"] as string) == "5551234");

                // A result with status 200 and the page's MessageGuid is tied back to the sent
                // message, and the connector then reports SentMessages 1 in its Statistics packet.
                harness.Post(PluginHarness.Packet("PacketName", "MessageOutResult", "StatusCode", "200", "MessageGuid", (string)messageOut["MessageGuid"]));
                harness.WaitFor(p => (p["PacketName"] as string) == "Statistics" && ((string)p["Statistics"]).Contains("<SentMessages>1<"));
            }
        }

        /// <summary>A UCP packet framed with STX/ETX, its length and checksum filled in.</summary>
        internal static string UcpPacket(string transaction, string operation, params string[] data)
        {
            // The body is "/O/", the operation, the fields joined by '/', and a closing '/'; empty
            // fields still leave their separators.
            string body = "/O/" + operation + "/" + string.Join("/", data) + "/";
            // The five-digit length counts the whole frame except STX and ETX: the transaction,
            // '/', the five digits themselves, the body and two checksum characters. For example,
            // "01" with a 20-character body gives 2 + 6 + 20 + 2 = 30, written "00030".
            string packet = transaction + "/" + (transaction.Length + 6 + body.Length + 2).ToString("D5") + body;
            int sum = 0;
            foreach (char c in packet)
                sum += c;
            // The checksum is the low byte of the sum of every character from the transaction
            // through the last '/', written as two uppercase hex digits. STX and ETX lie outside
            // the sum.
            return "\x02" + packet + (sum & 0xFF).ToString("X2") + "\x03";
        }

        [Fact]
        public void UcpSubmitBecomesMessageOutAndIsAcknowledged()
        {
            int port;
            using (PluginHarness harness = StartServer(PluginData.ProtocolType.UCP, out port))
            using (Peer peer = new Peer(port))
            {
                // Only the fields set below are filled and the rest stay empty. The recipient goes
                // first, and the message text, hex coded, goes at index 20.
                string[] fields = new string[33];
                for (int i = 0; i < fields.Length; i++)
                    fields[i] = "";
                fields[0] = "5551234";
                fields[1] = "100";
                fields[18] = "3";
                // BitConverter yields dash-separated byte pairs; removing the dashes leaves plain
                // hex, so the nine characters of "Hello UCP" become 18 hex digits.
                fields[20] = BitConverter.ToString(Encoding.ASCII.GetBytes("Hello UCP")).Replace("-", "");
                peer.Send(UcpPacket("01", "51", fields));
                // The positive answer echoes operation 51 with result type R and an A field.
                peer.Expect("/R/51/A//");

                Hashtable messageOut = WaitForMessageOut(harness);
                Assert.Equal("5551234", messageOut["To"]);
                Assert.Equal("Hello UCP", messageOut["Message"]);
            }
        }

        /// <summary>A TAP block: STX, fields ended by CR, ETX, then the three-character checksum and CR.</summary>
        internal static string TapBlock(string pagerId, string message, bool goodChecksum = true)
        {
            // Pager id and message each end in CR, and ETX closes the text. STX and ETX both count
            // in the checksum.
            string block = "\x02" + pagerId + "\r" + message + "\r\x03";
            int sum = 0;
            foreach (char c in block)
                sum += c & 0x7F;
            // Adding one to the sum makes the sent checksum differ from the one the server
            // computes.
            if (!goodChecksum)
                sum++;
            // The low 12 bits of the sum become three characters, highest nibble first, each '0'
            // (48) plus one nibble. For example, a sum of 0x3A7 gives '3', ':' and '7', because
            // nibble 10 maps to ':'.
            return block + (char)(48 + ((sum >> 8) & 0x0F)) + (char)(48 + ((sum >> 4) & 0x0F)) + (char)(48 + (sum & 0x0F)) + "\r";
        }

        [Fact]
        public void TapBlockWithBadChecksumIsRejectedAndGoodOneBecomesMessageOut()
        {
            int port;
            using (PluginHarness harness = StartServer(PluginData.ProtocolType.TAP, out port))
            using (Peer peer = new Peer(port))
            {
                // A bare CR draws the ID= logon prompt. ESC PG1 CR answers it, and the server's
                // ESC [p CR shows it is ready for blocks.
                peer.Send("\r");
                peer.Expect("ID=");
                peer.Send("\x1bPG1\r");
                peer.Expect("\x1b[p\r");
                peer.Send(TapBlock("5551234", "Hello TAP", false));
                // The bad block is refused with 514 and the session stays open, so the good block
                // follows on the same connection.
                peer.Expect("514 Checksum error");
                peer.Send(TapBlock("5551234", "Hello TAP"));
                peer.Expect("213 Message(s) accepted");

                Hashtable messageOut = WaitForMessageOut(harness);
                Assert.Equal("5551234", messageOut["To"]);
                Assert.Equal("Hello TAP", messageOut["Message"]);
                // Only one MessageOut shows the rejected block produced none.
                Assert.Single(harness.Seen, p => (p["PacketName"] as string) == "MessageOut");
            }
        }

        [Fact]
        public void EspaCallOnTcpLineBecomesMessageOut()
        {
            // Here the connector is the client: the test listens on an OS-chosen loopback port and
            // configures the connector to dial it.
            TcpListener central = new TcpListener(System.Net.IPAddress.Loopback, 0);
            central.Start();
            try
            {
                int port = ((System.Net.IPEndPoint)central.LocalEndpoint).Port;
                PluginData.ConnectorInfo info = new PluginData.ConnectorInfo();
                info.protocolType = PluginData.ProtocolType.ESPA444;
                info.connectionType = PluginData.ConnectionType.IPClient;
                info.ipClientConnectionString = "127.0.0.1:" + port;
                using (PluginHarness harness = new PluginHarness(new ProtocolConnectorPluginThread()))
                {
                    harness.Start(Configuration(info), "ConnectorName");
                    // Polls every 50 ms, for up to 15 s, for the connector's connection to arrive
                    // before accepting it.
                    DateTime end = DateTime.Now.AddSeconds(15);
                    while (!central.Pending() && DateTime.Now < end)
                        System.Threading.Thread.Sleep(50);
                    using (Peer device = new Peer(central.AcceptTcpClient()))
                    {
                        // The master polls, then selects device 2, which answers ACK.
                        device.Send("1\x05" + "2\x05");
                        // The connector answers the selection of device 2 with ACK.
                        device.Expect("\x06");
                        // The block opens with "1", then STX, then records separated by RS (0x1e),
                        // each a code and a value split by US (0x1f), and ends with ETX. The
                        // asserts show code 1 carrying the call address 100 and code 2 the text.
                        string block = "1\x02" + "1\x1f" + "100\x1e" + "2\x1f" + "Fire alarm\x03";
                        char checksum = (char)0;
                        // The check character is the XOR of every character of the block, SOH
                        // excluded, then limited to seven bits.
                        foreach (char c in block)
                            checksum ^= c;
                        device.Send("\x01" + block + (char)(checksum & 0x7F));
                        device.Expect("\x06\x06");

                        Hashtable messageOut = WaitForMessageOut(harness);
                        Assert.Equal("100", messageOut["To"]);
                        Assert.Equal("Fire alarm", messageOut["Message"]);
                        Assert.Equal("1", messageOut["From"]);
                    }
                }
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assert fails.
                central.Stop();
            }
        }

        [Fact]
        public void TestRunChecksTheServerPort()
        {
            // The test command goes straight to the thread instead of through Start, so no
            // configuration is loaded. The reply is read with WaitForTest, and the test run is
            // unloaded before the asserts.
            ProtocolConnectorPluginThread thread = new ProtocolConnectorPluginThread();
            PluginHarness harness = new PluginHarness(thread);
            thread.StartTest(PluginHarness.Packet("Command", "ConnectorTestCommand", "ConnectorTestCommand", "TestIPServerPort",
                "ConnectionString", DmscmndTests.FreePort().ToString(), "CommandSource", "SetupDialog", "PluginName", "ProtocolConnector", "PluginType", "Connector"));
            Hashtable reply = harness.WaitForTest(p => (p["ConnectorTestCommand"] as string) == "TestIPServerPort");
            thread.UnloadTest();
            // CommandResult 0 means the chosen free port could be opened; the reply is addressed
            // back to the SetupDialog named as the command's source.
            Assert.Equal("0", reply["CommandResult"]);
            Assert.Equal("SetupDialog", reply["Destination"]);
        }
    }

    /// <summary>The password file is named in the global options, one static that every plug-in's start sets, so this runs alone.</summary>
    [Collection("GlobalOptions")]
    public class ProtocolConnectorPasswordTests
    {
        [Fact]
        public void SnppLoginWithWrongPasswordIsRefused()
        {
            // A fresh folder under the temp directory keeps each run's password file apart.
            string folder = Path.Combine(Path.GetTempPath(), "backend-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string passwordFile = Path.Combine(folder, "passwords.txt");
            // One tab-separated line for user pager that ends in a BCrypt hash; the logins below
            // are checked against it.
            File.WriteAllText(passwordFile, "pager\tsecret\t" + BCrypt.Net.BCrypt.HashPassword("secret<PASSWORD_SALT>") + "\n");
            // The list ties the file to ConnectorId web1, which the setup callback names as this
            // connector's password list.
            Hashtable extra = PluginHarness.Packet("UsernamePasswordFileList",
                "<UsernamePasswordFileList><UsernamePasswordFile><Name>Web</Name><ConnectorId>web1</ConnectorId><File>" + passwordFile + "</File></UsernamePasswordFile></UsernamePasswordFileList>");
            int port;
            using (PluginHarness harness = ProtocolConnectorTests.StartServer(PluginData.ProtocolType.SNPP, out port, info =>
                {
                    info.passwordListType = PluginData.PasswordListType.WebConnector;
                    info.passwordListWebConnectorId = "web1";
                }, extra))
            {
                using (ProtocolConnectorTests.Peer peer = new ProtocolConnectorTests.Peer(port))
                {
                    peer.Expect("220 ");
                    peer.Send("PAGE 5551234\r\n");
                    // With a password list configured, PAGE before LOGI is refused with 550.
                    peer.Expect("550 Error, login (LOGI) required");
                    peer.Send("LOGI pager wrong\r\n");
                    // A wrong password draws 421. The correct login is then tried on a new
                    // connection with a second Peer.
                    peer.Expect("421 Authentication error");
                }
                using (ProtocolConnectorTests.Peer peer = new ProtocolConnectorTests.Peer(port))
                {
                    peer.Expect("220 ");
                    peer.Send("LOGI pager secret\r\n");
                    peer.Expect("250 Login accepted");
                }
            }
        }
    }
}
