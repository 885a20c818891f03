// Stand-in for a paging carrier's WCTP server: takes wctp-SubmitClientMessage requests posted over
// HTTP on 127.0.0.1, keeps each page and answers wctp-ClientSuccess with a tracking number, or
// wctp-Failure for a recipient that is not all digits or a message without text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace WctpServer
{
    public class Page
    {
        public string SenderId = "";
        public string RecipientId = "";
        public string Text = "";
    }

    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<Page> pages = new List<Page>();
        public TextWriter Log = TextWriter.Null;

        public Server(int port)
        {
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>The URL the gateway posts to.</summary>
        public string Url { get { return "http://127.0.0.1:" + Port + "/wctp"; } }

        public void Stop() { listener.Close(); }

        /// <summary>The pages accepted so far.</summary>
        public List<Page> Pages { get { lock (pages) { return new List<Page>(pages); } } }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(Answer(request));
                    context.Response.ContentType = "text/xml";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>The WCTP answer to one request.</summary>
        string Answer(string request)
        {
            Page page = new Page();
            try
            {
                XmlDocument document = new XmlDocument { XmlResolver = null };
                document.LoadXml(request);
                XmlElement originator = (XmlElement)document.SelectSingleNode("//wctp-ClientOriginator");
                XmlElement recipient = (XmlElement)document.SelectSingleNode("//wctp-Recipient");
                XmlNode text = document.SelectSingleNode("//wctp-Payload/*");
                page.SenderId = originator == null ? "" : originator.GetAttribute("senderID");
                page.RecipientId = recipient == null ? "" : recipient.GetAttribute("recipientID");
                page.Text = text == null ? "" : text.InnerText;
            }
            catch (XmlException exception)
            {
                return Failure("300", "XML parse error: " + exception.Message);
            }
            // Any all-digit recipientID passes. The stub keeps no list of subscribers and delivers
            // the page to no one.
            if (page.RecipientId == "" || page.RecipientId.Trim("0123456789".ToCharArray()) != "")
                return Failure("402", "Invalid recipientID");
            if (page.Text == "")
                return Failure("411", "Message text missing");
            int trackingNumber;
            lock (pages)
            {
                pages.Add(page);
                // The tracking number is just the count of pages kept so far, so it starts at 1 on
                // each run.
                trackingNumber = pages.Count;
            }
            Log.WriteLine("page from " + page.SenderId + " to " + page.RecipientId + ": " + page.Text);
            return Operation("<wctp-SubmitClientResponse><wctp-ClientSuccess successCode=\"200\" successText=\"Accepted\" trackingNumber=\"" + trackingNumber + "\"/></wctp-SubmitClientResponse>");
        }

        static string Failure(string code, string text)
        {
            return Operation("<wctp-Failure errorCode=\"" + code + "\" errorText=\"" + SecurityElement.Escape(text) + "\"/>");
        }

        static string Operation(string body)
        {
            return "<?xml version=\"1.0\"?>\r\n<wctp-Operation wctpVersion=\"wctp-dtd-v1r1\">" + body + "</wctp-Operation>";
        }

        /// <summary>WctpServer.exe [port]: serves until stopped and prints each page it accepts.</summary>
        public static void Main(string[] args)
        {
            Server server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8088) { Log = Console.Out };
            Console.WriteLine("WCTP stand-in at " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
