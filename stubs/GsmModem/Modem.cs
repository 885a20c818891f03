// Stand-in for a GSM modem (a device, not rebuilt): it listens on a TCP port of 127.0.0.1 and
// answers the 3GPP 27.005/27.007 AT commands that 013_GsmModemGateway sends, with the replies that
// it parses. Messages wait in a SIM store as SMS-DELIVER PDUs; AT+CMGS takes a PDU and answers with
// a message reference; AT+CUSD answers with a +CUSD line. It does not echo commands.
//
//   mono bin/GsmModem.exe <port> [--pin <pin>] [--pin-error]
//   standard input: deliver <from> <text>                       store an SMS (split into parts past 160 characters)
//                   part <from> <reference> <part> <total> <text>  store one part of a multipart SMS
//                   quit
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GsmModem
{
    public class Modem
    {
        const string DefaultAlphabet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        const string Smsc = "+31653131313";

        readonly TcpListener listener;
        readonly SortedDictionary<int, string> store = new SortedDictionary<int, string>();
        readonly object storeLock = new object();
        int nextIndex = 1;
        int messageReference;
        int concatReference;
        string ownNumber = "+31600000001";  // the own-number phone book entry (AT+CNUM, AT+CPBW)

        public string Pin = "";            // a PIN that AT+CPIN="<pin>" must give before the SIM is ready
        public bool PinQueryFails;         // answer ERROR to AT+CPIN?
        public TextWriter Log = TextWriter.Null;

        public Modem(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public void Stop() { listener.Stop(); }

        /// <summary>The messages in the SIM store.</summary>
        public int StoredMessages { get { lock (storeLock) { return store.Count; } } }

        public void Deliver(string from, string text)
        {
            if (text.Length <= 160)
            {
                Store(DeliverPdu(from, text, null));
                return;
            }
            int reference = ++concatReference & 0xFF;
            int total = (text.Length + 152) / 153;
            for (int part = 1; part <= total; part++)
            {
                DeliverPart(from, reference, part, total, text.Substring((part - 1) * 153, Math.Min(153, text.Length - (part - 1) * 153)));
            }
        }

        public void DeliverPart(string from, int reference, int part, int total, string text)
        {
            Store(DeliverPdu(from, text, new byte[] { 0x05, 0x00, 0x03, (byte)reference, (byte)total, (byte)part }));
        }

        void Store(string pdu)
        {
            lock (storeLock) { store[nextIndex++] = pdu; }
            Log.WriteLine("stored " + pdu);
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }   // the listener was stopped
        }

        void Serve(TcpClient client)
        {
            // PIN and operator-format state belong to the TCP connection here and start over on
            // each connect, while a real modem keeps its SIM unlocked and its AT+COPS format until
            // it is reset or powered off.
            bool pinGiven = Pin == "";
            bool numericOperator = false;
            bool sending = false;
            int pduLength = 0;                 // -1: a text-mode message (AT+CMGS="<to>")
            StringBuilder line = new StringBuilder();
            using (client)
            {
                NetworkStream stream = client.GetStream();
                Action<string> reply = text =>
                {
                    Log.WriteLine("> " + text.Replace("\r\n", " | "));
                    byte[] bytes = Encoding.ASCII.GetBytes("\r\n" + text + "\r\n");
                    stream.Write(bytes, 0, bytes.Length);
                };
                try
                {
                    int b;
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        if (sending)
                        {
                            // Waiting for the PDU after the "> " prompt: Ctrl-Z sends, ESC cancels.
                            if (b == 0x1A) { reply(Send(line.ToString().Trim(), pduLength)); sending = false; line.Clear(); }
                            else if (b == 0x1B) { reply("OK"); sending = false; line.Clear(); }
                            else if (b != '\r' && b != '\n') { line.Append((char)b); }
                            continue;
                        }
                        if (b == '\n') { continue; }
                        if (b != '\r') { line.Append((char)b); continue; }
                        string command = line.ToString().Trim();
                        line.Clear();
                        if (command == "") { continue; }
                        Log.WriteLine("< " + command);
                        string upper = command.ToUpperInvariant();
                        if (upper.StartsWith("AT+CMGS="))
                        {
                            sending = true;
                            // AT+CMGF is answered OK but not remembered, so text or PDU mode is
                            // chosen only by whether the AT+CMGS argument parses as an integer,
                            // whereas a real modem follows the mode set with AT+CMGF.
                            if (!int.TryParse(command.Substring(8), out pduLength)) { pduLength = -1; }
                            Log.WriteLine("> prompt");
                            stream.Write(Encoding.ASCII.GetBytes("\r\n> "), 0, 4);
                        }
                        else if (upper == "AT+CPIN?")
                        {
                            reply(PinQueryFails ? "ERROR" : pinGiven ? "+CPIN: READY\r\n\r\nOK" : "+CPIN: SIM PIN\r\n\r\nOK");
                        }
                        else if (upper.StartsWith("AT+CPIN="))
                        {
                            pinGiven = command.Substring(8).Trim('"') == Pin;
                            reply(pinGiven ? "OK" : "+CME ERROR: 16");
                        }
                        else if (upper.StartsWith("AT+COPS=3,"))
                        {
                            numericOperator = upper.EndsWith("2");
                            reply("OK");
                        }
                        else if (upper.StartsWith("AT+CUSD="))
                        {
                            string[] fields = command.Substring(8).Split(',');
                            reply("OK");
                            // The USSD answer is made up from the sent string, whereas on a real
                            // modem the network sends its own text.
                            if (fields.Length > 1) { reply("+CUSD: 0,\"Reply to " + fields[1].Trim('"') + "\",15"); }
                        }
                        else if (upper.StartsWith("AT+CMGL"))
                        {
                            StringBuilder list = new StringBuilder();
                            lock (storeLock)
                            {
                                foreach (KeyValuePair<int, string> message in store)
                                {
                                    // Any status argument to AT+CMGL is ignored, so every stored
                                    // message is listed, each with status 0 (received unread),
                                    // whereas a real modem lists only the messages with the
                                    // requested status.
                                    list.Append("+CMGL: " + message.Key + ",0,," + (message.Value.Length / 2 - 8) + "\r\n" + message.Value + "\r\n");
                                }
                            }
                            reply(list + "OK");
                        }
                        else if (upper.StartsWith("AT+CPBW=1,"))
                        {
                            ownNumber = command.Substring(10).Split(',')[0].Trim('"');
                            reply("OK");
                        }
                        else if (upper.StartsWith("AT+CMGD="))
                        {
                            int index;
                            bool deleted = false;
                            if (int.TryParse(command.Substring(8).Split(',')[0], out index))
                            {
                                lock (storeLock) { deleted = store.Remove(index); }
                            }
                            reply(deleted ? "OK" : "+CMS ERROR: 321");
                        }
                        else
                        {
                            reply(Answer(upper, numericOperator));
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        string Answer(string command, bool numericOperator)
        {
            switch (command)
            {
                case "AT+CPMS=?": return "+CPMS: (\"SM\"),(\"SM\"),(\"SM\")\r\n\r\nOK";
                // The counts are fixed at 0 used of 30 whatever the store holds, whereas a real
                // modem reports how many messages it actually holds.
                case "AT+CPMS?": return "+CPMS: \"SM\",0,30,\"SM\",0,30,\"SM\",0,30\r\n\r\nOK";
                case "AT+CGMI": return "Stand-in\r\n\r\nOK";
                case "AT+CGMM": return "GSM modem stand-in\r\n\r\nOK";
                case "AT+CGMR": return "1.0\r\n\r\nOK";
                case "AT+CGSN": return "356938035643809\r\n\r\nOK";
                case "AT+CNUM": return "+CNUM: \"\",\"" + ownNumber + "\",145\r\n\r\nOK";
                case "AT+CSCA?": return "+CSCA: \"" + Smsc + "\",145\r\n\r\nOK";
                case "AT+COPS?": return numericOperator ? "+COPS: 0,2,\"20404\",0\r\n\r\nOK" : "+COPS: 0,0,\"Stand-in Net\",0\r\n\r\nOK";
                case "AT+CSQ": return "+CSQ: 20,99\r\n\r\nOK";
                case "AT+CREG?": return "+CREG: 0,1\r\n\r\nOK";
                case "AT+CMGF=?": return "+CMGF: (0,1)\r\n\r\nOK";
                case "AT+CLCK=\"SC\",2": return "+CLCK: 1\r\n\r\nOK";
            }
            // Any other AT command is answered OK, where a real modem answers ERROR to a command
            // it does not support.
            return command.StartsWith("AT") ? "OK" : "ERROR";
        }

        // A PDU after AT+CMGS=<length>: the SMSC field, then <length> octets of SMS-SUBMIT; in text mode the text.
        string Send(string pdu, int length)
        {
            if (length < 0)
            {
                Log.WriteLine("sent text " + pdu);
                return "+CMGS: " + (messageReference = (messageReference + 1) % 256) + "\r\n\r\nOK";
            }
            try
            {
                int smscOctets = Convert.ToInt32(pdu.Substring(0, 2), 16) + 1;
                if (pdu.Length % 2 != 0 || pdu.Length / 2 - smscOctets != length || (Convert.ToByte(pdu.Substring(smscOctets * 2, 2), 16) & 0x03) != 0x01)
                {
                    return "+CMS ERROR: 304";
                }
            }
            catch (Exception)
            {
                return "+CMS ERROR: 304";   // not hexadecimal, or too short
            }
            Log.WriteLine("sent " + pdu);
            return "+CMGS: " + (messageReference = (messageReference + 1) % 256) + "\r\n\r\nOK";
        }

        // SMS-DELIVER with the GSM 7-bit default alphabet; a user data header is put before the text.
        static string DeliverPdu(string from, string text, byte[] header)
        {
            StringBuilder pdu = new StringBuilder();
            pdu.Append(Address(Smsc, true));
            pdu.Append(header == null ? "04" : "44");
            pdu.Append(Address(from, false));
            pdu.Append("00").Append("00");
            DateTime now = DateTime.Now;
            foreach (int value in new[] { now.Year % 100, now.Month, now.Day, now.Hour, now.Minute, now.Second, 0 })
            {
                pdu.Append(value % 10).Append(value / 10);
            }
            int headerSeptets = header == null ? 0 : (header.Length * 8 + 6) / 7;
            List<int> septets = new List<int>();
            foreach (char c in text)
            {
                int index = DefaultAlphabet.IndexOf(c);
                septets.Add(index < 0 ? DefaultAlphabet.IndexOf('?') : index);
            }
            pdu.Append((headerSeptets + septets.Count).ToString("X2"));
            List<byte> data = new List<byte>(header ?? new byte[0]);
            int bit = headerSeptets * 7 - data.Count * 8;   // fill bits up to the next septet
            int accumulator = 0, bits = 0;
            bits = bit;
            foreach (int septet in septets)
            {
                accumulator |= septet << bits;
                bits += 7;
                while (bits >= 8) { data.Add((byte)accumulator); accumulator >>= 8; bits -= 8; }
            }
            if (bits > 0) { data.Add((byte)accumulator); }
            foreach (byte octet in data) { pdu.Append(octet.ToString("X2")); }
            return pdu.ToString();
        }

        // An SMSC field (length in octets, with the type) or an address (length in digits).
        static string Address(string number, bool smsc)
        {
            string digits = number.TrimStart('+');
            string type = number.StartsWith("+") ? "91" : "81";
            StringBuilder swapped = new StringBuilder();
            string padded = digits.Length % 2 == 0 ? digits : digits + "F";
            for (int i = 0; i < padded.Length; i += 2) { swapped.Append(padded[i + 1]).Append(padded[i]); }
            int length = smsc ? padded.Length / 2 + 1 : digits.Length;
            return length.ToString("X2") + type + swapped;
        }

        public static void Main(string[] args)
        {
            Modem modem = new Modem(args.Length > 0 ? int.Parse(args[0]) : 0);
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--pin" && i + 1 < args.Length) { modem.Pin = args[++i]; }
                if (args[i] == "--pin-error") { modem.PinQueryFails = true; }
            }
            modem.Log = Console.Out;
            Console.WriteLine("GSM modem stand-in on 127.0.0.1:" + modem.Port);
            string input;
            while ((input = Console.ReadLine()) != null && input.Trim() != "quit")
            {
                string[] words = input.Trim().Split(new[] { ' ' }, 6);
                try
                {
                    if (words[0] == "deliver" && words.Length >= 3) { modem.Deliver(words[1], input.Trim().Split(new[] { ' ' }, 3)[2]); }
                    else if (words[0] == "part" && words.Length == 6) { modem.DeliverPart(words[1], int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]), words[5]); }
                    else if (words[0] != "") { Console.WriteLine("deliver <from> <text> | part <from> <reference> <part> <total> <text> | quit"); }
                }
                catch (FormatException) { Console.WriteLine("numbers expected"); }
            }
            modem.Stop();
        }
    }
}
