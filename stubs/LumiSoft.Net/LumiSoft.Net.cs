// Stand-in for LumiSoft.Net (not served by a package registry): the classes and members that
// 005_PagingGateway's SmtpProtocol calls. The message is built and sent by MimeKit and MailKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Text;
using MailKit.Security;
using MimeKit;

namespace LumiSoft.Net.Log
{
    public enum LogEntryType { Read, Write, Text, Exception }

    public class LogEntry
    {
        public LogEntryType EntryType;
        public string Text;
    }

    public class WriteLogEventArgs : EventArgs
    {
        public LogEntry LogEntry;
    }

    /// <summary>Hands each line of the SMTP dialogue to its WriteLog handlers.</summary>
    public class Logger : MailKit.IProtocolLogger
    {
        public event EventHandler<WriteLogEventArgs> WriteLog;

        public MailKit.IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }

        internal void Add(LogEntryType type, string text)
        {
            if (WriteLog != null)
                foreach (string line in text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    WriteLog(this, new WriteLogEventArgs { LogEntry = new LogEntry { EntryType = type, Text = line } });
        }

        public void LogConnect(Uri uri) { Add(LogEntryType.Text, "Connected to " + uri); }
        public void LogClient(byte[] buffer, int offset, int count) { Add(LogEntryType.Write, Encoding.UTF8.GetString(buffer, offset, count)); }
        public void LogServer(byte[] buffer, int offset, int count) { Add(LogEntryType.Read, Encoding.UTF8.GetString(buffer, offset, count)); }
        public void Dispose() { }
    }
}

namespace LumiSoft.Net.MIME
{
    public enum MIME_EncodedWordEncoding { Q, B }

    public class MIME_Encoding_EncodedWord
    {
        public MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding encoding, Encoding charset) { }
    }

    public static class MIME_Utils
    {
        public static string CreateMessageID()
        {
            return "<" + MimeKit.Utils.MimeUtils.GenerateMessageId() + ">";
        }
    }

    public static class MIME_MediaTypes
    {
        public static class Text
        {
            public const string plain = "text/plain";
        }
    }

    public static class MIME_TransferEncodings
    {
        public const string SevenBit = "7bit";
        public const string Base64 = "base64";
    }

    /// <summary>A text body part.</summary>
    public class MIME_b_Text
    {
        internal readonly TextPart Part;

        public MIME_b_Text(string mediaType)
        {
            Part = new TextPart(mediaType.Substring(mediaType.IndexOf('/') + 1));
        }

        public void SetText(string transferEncoding, Encoding charset, string text)
        {
            Part.SetText(charset, text);
            Part.ContentTransferEncoding = transferEncoding == MIME_TransferEncodings.Base64 ? ContentEncoding.Base64 : ContentEncoding.SevenBit;
        }
    }
}

namespace LumiSoft.Net.Mail
{
    using LumiSoft.Net.MIME;

    public class Mail_t_Mailbox
    {
        public readonly string DisplayName;
        public readonly string Address;

        public Mail_t_Mailbox(string displayName, string address)
        {
            DisplayName = displayName;
            Address = address;
        }
    }

    public class Mail_t_AddressList : List<Mail_t_Mailbox> { }

    public class Mail_t_MailboxList : List<Mail_t_Mailbox> { }

    public class Mail_Message
    {
        public Mail_t_AddressList To;
        public Mail_t_MailboxList From;
        public string MimeVersion;
        public string MessageID;
        public DateTime Date;
        public string Subject;
        public MIME_b_Text Body;

        /// <summary>Writes the message; non-ASCII header words are encoded in the given charset.</summary>
        public void ToStream(Stream stream, MIME_Encoding_EncodedWord headerWordEncoder, Encoding headerParmetersCharset)
        {
            MimeMessage message = new MimeMessage();
            foreach (Mail_t_Mailbox mailbox in To)
                message.To.Add(new MailboxAddress(mailbox.DisplayName, mailbox.Address));
            foreach (Mail_t_Mailbox mailbox in From)
                message.From.Add(new MailboxAddress(mailbox.DisplayName, mailbox.Address));
            message.MessageId = MessageID.Trim('<', '>');
            message.Date = Date;
            message.Subject = Subject;
            message.Body = Body.Part;
            message.Headers.Replace(HeaderId.MimeVersion, MimeVersion);
            // headerWordEncoder and headerParmetersCharset are not used, and neither are the
            // arguments of MIME_Encoding_EncodedWord; header encoding comes from MimeKit's default
            // options with International turned off, whereas LumiSoft encodes header words with
            // the encoder and charset it is given.
            FormatOptions options = FormatOptions.Default.Clone();
            options.International = false;
            message.WriteTo(options, stream);
        }
    }
}

namespace LumiSoft.Net.AUTH
{
    /// <summary>A SASL mechanism with its credentials.</summary>
    public abstract class AUTH_SASL_Client
    {
        internal SaslMechanism Mechanism;
    }

    public class AUTH_SASL_Client_DigestMd5 : AUTH_SASL_Client
    {
        /// <summary>
        /// protocol and server are not passed on, unlike LumiSoft, which builds the digest URI from
        /// them.
        /// </summary>
        public AUTH_SASL_Client_DigestMd5(string protocol, string server, string userName, string password)
        {
            Mechanism = new SaslMechanismDigestMd5(new NetworkCredential(userName, password));
        }
    }

    public class AUTH_SASL_Client_CramMd5 : AUTH_SASL_Client
    {
        public AUTH_SASL_Client_CramMd5(string userName, string password)
        {
            Mechanism = new SaslMechanismCramMd5(new NetworkCredential(userName, password));
        }
    }

    public class AUTH_SASL_Client_Login : AUTH_SASL_Client
    {
        public AUTH_SASL_Client_Login(string userName, string password)
        {
            Mechanism = new SaslMechanismLogin(new NetworkCredential(userName, password));
        }
    }

    public class AUTH_SASL_Client_Plain : AUTH_SASL_Client
    {
        public AUTH_SASL_Client_Plain(string userName, string password)
        {
            Mechanism = new SaslMechanismPlain(new NetworkCredential(userName, password));
        }
    }

    public class AUTH_SASL_Client_Ntlm : AUTH_SASL_Client
    {
        public AUTH_SASL_Client_Ntlm(string domain, string userName, string password)
        {
            Mechanism = new SaslMechanismNtlm(new NetworkCredential(userName, password, domain));
        }
    }
}

namespace LumiSoft.Net.SMTP.Client
{
    using LumiSoft.Net.AUTH;
    using LumiSoft.Net.Log;

    /// <summary>
    /// An SMTP client over MailKit's. MailKit greets with EHLO itself when it connects and takes
    /// STARTTLS only while connecting, so StartTLS connects again with STARTTLS.
    /// </summary>
    public class SMTP_Client : IDisposable
    {
        MailKit.Net.Smtp.SmtpClient client;
        string host;
        int port;
        MailboxAddress sender;
        List<MailboxAddress> recipients = new List<MailboxAddress>();

        public SslProtocols SslProtocolList = SslProtocols.None;
        public Logger Logger;
        public string LocalHostName;

        public string[] SaslAuthMethods
        {
            get { return new List<string>(client.AuthenticationMechanisms).ToArray(); }
        }

        void Open(SecureSocketOptions options)
        {
            if (client != null)
                client.Dispose();
            client = Logger != null ? new MailKit.Net.Smtp.SmtpClient(Logger) : new MailKit.Net.Smtp.SmtpClient();
            if (SslProtocolList != SslProtocols.None)
                client.SslProtocols = SslProtocolList;
            client.LocalDomain = LocalHostName;
            client.Connect(host, port, options);
        }

        public void Connect(string host, int port, bool ssl)
        {
            this.host = host;
            this.port = port;
            Open(ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        /// <summary>
        /// Sends nothing and ignores hostName, unlike LumiSoft, which sends EHLO or HELO here;
        /// MailKit has already greeted during Connect with LocalHostName, so that field has to be
        /// set before Connect.
        /// </summary>
        public void EhloHelo(string hostName)
        {
        }

        public void StartTLS()
        {
            client.Disconnect(true);
            Open(SecureSocketOptions.StartTls);
        }

        public void Auth(AUTH_SASL_Client sasl)
        {
            client.Authenticate(sasl.Mechanism);
        }

        public void MailFrom(string from, long messageSize)
        {
            // Nothing reaches the server here and messageSize is ignored; LumiSoft sends MAIL FROM
            // at once, while here the sender and the recipients from RcptTo only go out in
            // SendMessage, so a rejection shows up there as an exception.
            sender = MailboxAddress.Parse(from);
        }

        public void RcptTo(string to)
        {
            recipients.Add(MailboxAddress.Parse(to));
        }

        public void SendMessage(Stream message)
        {
            client.Send(MimeMessage.Load(message), sender, recipients);
        }

        public void Disconnect()
        {
            client.Disconnect(true);
        }

        public void Dispose()
        {
            if (client != null)
                client.Dispose();
        }
    }
}
