// Stand-in for a mail server: an SMTP server on 127.0.0.1 that accepts every message and keeps
// it (sender, recipients and the message as sent), for 005_PagingGateway's SMTP pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpSink
{
    public class Mail
    {
        public string From = "";
        public List<string> Recipients = new List<string>();
        public string Data = "";
    }

    public class Server
    {
        readonly TcpListener listener;
        readonly List<Mail> mails = new List<Mail>();
        public TextWriter Log = TextWriter.Null;

        public Server(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Stop() { listener.Stop(); }

        /// <summary>The messages received so far.</summary>
        public List<Mail> Mails { get { lock (mails) { return new List<Mail>(mails); } } }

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
            catch (Exception) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                    StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                    Mail mail = new Mail();
                    writer.WriteLine("220 localhost SMTP stand-in ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                        // SIZE is announced in the EHLO reply, but no message is ever measured
                        // against it.
                        if (command == "EHLO")
                            writer.WriteLine("250-localhost\r\n250-8BITMIME\r\n250 SIZE 10485760");
                        else if (command == "HELO" || command == "NOOP")
                            writer.WriteLine("250 OK");
                        else if (command == "MAIL")
                        {
                            mail = new Mail { From = Address(line) };
                            writer.WriteLine("250 OK");
                        }
                        else if (command == "RCPT")
                        {
                            // Unlike SMTP servers, this one enforces no command order and refuses
                            // no address. RCPT and DATA are taken even without a prior MAIL.
                            mail.Recipients.Add(Address(line));
                            writer.WriteLine("250 OK");
                        }
                        else if (command == "DATA")
                        {
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            StringBuilder data = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                            mail.Data = data.ToString();
                            lock (mails)
                                mails.Add(mail);
                            Log.WriteLine("mail from <" + mail.From + "> to <" + string.Join(">, <", mail.Recipients) + ">\r\n" + mail.Data);
                            writer.WriteLine("250 OK, queued as " + mails.Count);
                        }
                        else if (command == "RSET")
                        {
                            mail = new Mail();
                            writer.WriteLine("250 OK");
                        }
                        else if (command == "QUIT")
                        {
                            writer.WriteLine("221 Bye");
                            break;
                        }
                        else
                            writer.WriteLine("502 Command not implemented");
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>The address between the angle brackets of MAIL FROM:&lt;a&gt; or RCPT TO:&lt;a&gt;.</summary>
        static string Address(string line)
        {
            int start = line.IndexOf('<');
            int end = line.IndexOf('>');
            return start >= 0 && end > start ? line.Substring(start + 1, end - start - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        /// <summary>SmtpSink.exe [port]: serves until stopped and prints each message it receives.</summary>
        public static void Main(string[] args)
        {
            Server server = new Server(args.Length > 0 ? int.Parse(args[0]) : 2525) { Log = Console.Out };
            Console.WriteLine("SMTP stand-in on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
