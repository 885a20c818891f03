// Stand-in for the IP SMS device that 006_SmsProGateway drives: a TCP server on 127.0.0.1 that
// answers the gateway's JSON lines (one object per CRLF-ended line). It logs clients in against the
// credentials it was started with, reports and groups its SIM cards, "sends" each message by
// printing it and answering proceeding, ok and (when asked) a delivery confirmation, and pushes
// incoming SMS that a line on its standard input injects. No radio, no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Weldador;

namespace SmsDevice
{
    public sealed class Device : IDisposable
    {
        readonly string userName, password;
        /// <summary>SIM card ("card#port") → its group, or "".</summary>
        readonly SortedDictionary<string, string> sims = new SortedDictionary<string, string>();
        readonly TcpListener listener;
        readonly List<Client> clients = new List<Client>();
        public TextWriter Log = TextWriter.Null;

        sealed class Client
        {
            public TcpClient tcp;
            public StreamWriter writer;
            public bool authenticated, registered;
        }

        /// <param name="simList">"card#port[:group],…", e.g. "1#1:sales,1#2".</param>
        public Device(int port, string userName, string password, string simList)
        {
            this.userName = userName;
            this.password = password;
            foreach (string sim in simList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = sim.Split(':');
                sims[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : "";
            }
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    Client client = new Client { tcp = listener.AcceptTcpClient() };
                    client.writer = new StreamWriter(client.tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                    lock (clients) clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(Client client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.tcp.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim() == "")
                        continue;
                    Log.WriteLine("< " + line);
                    JObject request;
                    try { request = JObject.Parse(line); }
                    catch (JsonException) { continue; }
                    Handle(client, request);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (clients) clients.Remove(client);
            client.tcp.Close();
        }

        void Handle(Client client, JObject request)
        {
            string method = (string)request["method"] ?? "";
            if (method == "authentication")
            {
                client.authenticated = (string)request["client_id"] == userName && (string)request["server_password"] == password;
                // F0 (240): invalid password.
                Send(client, client.authenticated
                    ? new JObject { ["method_reply"] = method, ["reply"] = "ok" }
                    : new JObject { ["method_reply"] = method, ["reply"] = "error", ["error_code"] = "F0" });
            }
            else if (!client.authenticated)
            {
                Send(client, new JObject { ["method_reply"] = method, ["reply"] = "error", ["error_code"] = "F0" });
            }
            else if (method == "register_for_incoming_sms")
            {
                client.registered = true;
                Send(client, new JObject { ["method_reply"] = method, ["reply"] = "ok" });
            }
            else if (method == "ping")
            {
                Send(client, new JObject { ["method_reply"] = method, ["reply"] = "ok" });
            }
            else if (method == "set_group")
            {
                string sim = (string)request["sim_add"] ?? "";
                JObject reply = new JObject { ["method_reply"] = method, ["sim_add"] = sim };
                lock (sims)
                {
                    if (sims.ContainsKey(sim))
                    {
                        sims[sim] = (string)request["group"] ?? "";
                        reply["reply"] = "ok";
                    }
                    else
                    {
                        reply["reply"] = "error";
                        reply["error_msg"] = "No such SIM card";
                    }
                }
                Send(client, reply);
            }
            else if (method == "get_sim_config")
            {
                JObject config = new JObject();
                lock (sims)
                    foreach (KeyValuePair<string, string> sim in sims)
                        config[sim.Key] = sim.Value == "" ? new JObject() : new JObject { ["group"] = sim.Value };
                Send(client, new JObject { ["method_reply"] = method, ["sim_config"] = config });
            }
            else if (request["msg_id"] != null)
            {
                SendSms(client, request);
            }
        }

        void SendSms(Client client, JObject request)
        {
            string number = (string)request["number"] ?? "";
            JObject reply = new JObject { ["number"] = number, ["msg_id"] = (string)request["msg_id"] };
            string sim = PickSim((string)request["send_to_sim"], (string)request["group"]);
            string text = Decode((string)request["msg"] ?? "", (string)request["unicode"] ?? "0");
            if (sim == null)
            {
                // E9 (233): no SIM of that card or group.
                reply["reply"] = "error";
                reply["error_no"] = "E9";
                Send(client, reply);
                return;
            }
            if (text == null || (number == "" && request["pdu_len"] == null))
            {
                // F3 (243): content does not match its encoding, or no destination.
                reply["reply"] = "error";
                reply["error_no"] = "F3";
                Send(client, reply);
                return;
            }
            // Nothing is transmitted here: the message is only logged, where a real device sends
            // it out through the chosen SIM. The proceeding and ok replies follow at once, with no
            // wait for a network.
            Log.WriteLine("SMS via " + sim + " to " + (number == "" ? "(PDU)" : number) + ": " + text);
            reply["reply"] = "proceeding";
            Send(client, reply);
            reply["reply"] = "ok";
            Send(client, reply);
            if ((string)request["confirmation"] == "yes")
            {
                // The confirmation is sent right after ok, with a fixed confirmation_val. A real
                // delivery report comes only once the network reports back, and it can arrive late
                // or not at all.
                reply["reply"] = "confirmation";
                reply["confirmation_val"] = "0";
                Send(client, reply);
            }
        }

        string PickSim(string card, string group)
        {
            lock (sims)
            {
                foreach (KeyValuePair<string, string> sim in sims)
                    if ((card == null || sim.Key == card) && (group == null || sim.Value == group))
                        return sim.Key;
            }
            return null;
        }

        /// <summary>"0": one hex octet per GSM 03.38 septet; "1": UCS-2 big-endian; "20": a PDU, shown as hex.</summary>
        static string Decode(string hex, string unicode)
        {
            try
            {
                byte[] data = new byte[hex.Length / 2];
                for (int i = 0; i < data.Length; i++)
                    data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                if (unicode == "20")
                    return hex;
                if (unicode == "1")
                    return Encoding.BigEndianUnicode.GetString(data);
                StringBuilder text = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                    text.Append(data[i] == 0x1B && i + 1 < data.Length
                        ? SmsCharacterSetTables.DefaultExtensionSet[data[++i]]
                        : SmsCharacterSetTables.DefaultCharacterSet[data[i]]);
                return text.ToString();
            }
            catch (Exception exception) when (exception is FormatException || exception is KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>An SMS from <paramref name="from"/> arrives on SIM card "card#port"; every registered client gets it.</summary>
        public void Receive(string sim, string from, string text)
        {
            // Incoming SMS exist only when a "receive" line on standard input injects them. The
            // datetime is this process's local clock at that moment, not a network timestamp.
            string[] parts = sim.Split('#');
            bool gsm = true;
            foreach (char c in text)
                gsm &= SmsPdu.gsmDefaultCharSet.IndexOf(c) >= 0 || SmsPdu.gsmEscapeCharSet.Replace(" ", "").IndexOf(c) >= 0;
            JObject notification = new JObject
            {
                ["direction"] = "in",
                ["notification"] = "cdr",
                ["number"] = from,
                ["card_add"] = parts[0],
                ["port_num"] = parts.Length > 1 ? parts[1] : "1",
                ["message"] = text,
                ["unicode"] = gsm ? "0" : "1",
                ["datetime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            lock (clients)
                foreach (Client client in clients)
                    if (client.registered)
                        Send(client, notification);
        }

        void Send(Client client, JObject packet)
        {
            string line = packet.ToString(Formatting.None);
            Log.WriteLine("> " + line);
            lock (client)
            {
                try { client.writer.WriteLine(line); }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
                foreach (Client client in clients)
                    client.tcp.Close();
        }
    }

    public static class Program
    {
        /// <summary>
        /// SmsDevice.exe [port=63333] [user=admin] [password=admin] [sims=1#1,1#2]; then standard
        /// input: "receive &lt;card#port&gt; &lt;from&gt; &lt;text…&gt;" or "quit".
        /// </summary>
        public static void Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>
            {
                ["port"] = "63333", ["user"] = "admin", ["password"] = "admin", ["sims"] = "1#1,1#2"
            };
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                if (equals > 0)
                    options[arg.Substring(0, equals)] = arg.Substring(equals + 1);
            }
            using (Device device = new Device(int.Parse(options["port"]), options["user"], options["password"], options["sims"]))
            {
                device.Log = Console.Out;
                device.Start();
                Console.WriteLine("SMS device on 127.0.0.1:" + device.Port + ", SIM cards " + options["sims"]);
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    string[] words = line.Trim().Split(new[] { ' ' }, 4);
                    if (words.Length == 4 && words[0] == "receive")
                        device.Receive(words[1], words[2], words[3]);
                    else if (line.Trim() != "")
                        Console.WriteLine("usage: receive <card#port> <from> <text> | quit");
                }
            }
        }
    }
}
