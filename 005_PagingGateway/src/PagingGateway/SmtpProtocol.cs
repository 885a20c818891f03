/*
 * Converts an outbound paging message into an email and sends it over SMTP on a worker thread,
 * reporting the outcome back to the caller. MessageOutService must be set before MessageOut,
 * because the MessageOut setter reads the service settings to clean the text, fill a SendMailInfo
 * from the templates and start SendEmailAsync. SendEmail builds the MIME message, connects,
 * optionally upgrades with STARTTLS, authenticates and delivers it. When it finishes, the
 * completion callback stores a MessageOutResultInfo built from the messageOut field and then
 * clears that field. Events and SMTP trace lines collect in lists guarded by smtpLock, and
 * GetEventList and GetTraceLogList each hand over the collected entries and reset the list.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using static PagingGateway.PluginData;
using static Weldador.PluginThread;
using LumiSoft.Net;
using LumiSoft.Net.AUTH;
using LumiSoft.Net.Log;
using LumiSoft.Net.MIME;
using LumiSoft.Net.Mail;
using LumiSoft.Net.SMTP.Client;

//********** Class definition **********
namespace PagingGateway
{
	public class SmtpProtocol
	{
		//********** Internal variables **********
		private MessageOutInfo			messageOut			= null;
		/// <summary>
		/// Written by the completion callback on a worker thread and read by the caller's thread,
		/// so it is accessed only through the locked MessageOutResult property.
		/// </summary>
		private MessageOutResultInfo	messageOutResult	= null;
		/// <summary>
		/// Supplies host, port, TLS flags, credentials, message length, character set, templates
		/// and date formats; the MessageOut setter and GetStringFromMessageTemplate both
		/// dereference it.
		/// </summary>
		private PagingServiceInfo		messageOutService	= null;
		/// <summary>
		/// Stays null until the first event is added; GetEventList resets it to null after handing
		/// its entries over.
		/// </summary>
		private ArrayList				eventList;
		/// <summary>
		/// Filled from the SMTP client's logger during a send and emptied by GetTraceLogList, so it
		/// holds only lines not yet collected.
		/// </summary>
		private ArrayList				traceLogList;
		/// <summary>
		/// Shared by the result property and both log lists, because a send runs on a different
		/// thread from the caller reading them.
		/// </summary>
		readonly private object			smtpLock			= new object();
		private	long					messageForwardRecordId = -1;
		
		private DateTime		lastSmtpClientSend	= DateTime.Now;
		private TimeSpan		smtpClientTimeout	= new TimeSpan(0, 5, 0);
		
		//********** Constructor **********
		public SmtpProtocol()
		{
		}

		//********** Method MessageOutService  **********
		public PagingServiceInfo MessageOutService
		{
			set
			{
				messageOutService	= value;
			}
		}

		//********** Method MessageOut  **********
		public MessageOutInfo MessageOut
		{
			set
			{
				messageOut	= value;
				// The text is converted and cut to length before any template is expanded, so
				// [message-text] in the subject and body carries the converted text.
				messageOut.message	= GetMessageString(messageOut.message, messageOutService.messageLength, messageOutService.characterset);
				
				SmtpProtocol.SendMailInfo sendMailInfo		= new SmtpProtocol.SendMailInfo();
				
				sendMailInfo.smartSMTPHost					= messageOutService.accessNumber;
				sendMailInfo.smartSMTPHostPort				= messageOutService.accessNumberPort;
				sendMailInfo.ssl							= messageOutService.smtpClientSsl;
				sendMailInfo.startTLS						= messageOutService.smtpClientStartTls;
				// Starts from None and ORs in one protocol per enabled flag; for example the TLS12
				// and TLS10 flags give Tls12 | Tls.
				sendMailInfo.sslProtocolList				= SslProtocols.None;
				if ((messageOutService.sslProtocols & SSLProtocolFlags.TLS12) != 0) sendMailInfo.sslProtocolList |= SslProtocols.Tls12;
				if ((messageOutService.sslProtocols & SSLProtocolFlags.TLS11) != 0) sendMailInfo.sslProtocolList |= SslProtocols.Tls11;
				if ((messageOutService.sslProtocols & SSLProtocolFlags.TLS10) != 0) sendMailInfo.sslProtocolList |= SslProtocols.Tls;
				if ((messageOutService.sslProtocols & SSLProtocolFlags.SSL3) != 0) sendMailInfo.sslProtocolList |= SslProtocols.Ssl3;
				if ((messageOutService.sslProtocols & SSLProtocolFlags.SSL2) != 0) sendMailInfo.sslProtocolList |= SslProtocols.Ssl2;
				sendMailInfo.userName						= messageOutService.userId;
				sendMailInfo.password						= messageOutService.password;
				sendMailInfo.toAddressList					= messageOut.to;
				sendMailInfo.fromAddress					= GetStringFromMessageTemplate(messageOutService.smtpFromAddressTemplate, messageOut);
				sendMailInfo.fromName						= GetStringFromMessageTemplate(messageOutService.smtpFromNameTemplate, messageOut);
				sendMailInfo.subject						= GetStringFromMessageTemplate(messageOutService.smtpSubjectTemplate, messageOut);
				// A raw line break would end the Subject header line, so breaks become spaces;
				// "\r\n" is replaced first so a CRLF pair yields one space rather than two.
				sendMailInfo.subject						= sendMailInfo.subject.Replace("\r\n", " ");
				sendMailInfo.subject						= sendMailInfo.subject.Replace("\r", " ");
				sendMailInfo.subject						= sendMailInfo.subject.Replace("\n", " ");
				sendMailInfo.bodyText						= GetStringFromMessageTemplate(messageOutService.smtpMessageTemplate, messageOut);

				// Returns at once; the outcome appears later through MessageOutResult once
				// GetEmailResultsOnCallback has run.
				this.SendEmailAsync(sendMailInfo, -1);
			}
		}
		//********** Method GetMessageString *********
		private string GetMessageString(string message, int messageLength, PagingCharset characterSet)
		{
			string				asciiCharacterString	= "";
			char				previousAsciiCharacter	= '-';
			char				asciiCharacter;
			string				messageString;
			// Empty replacement fallbacks make encoding to ASCII silently drop every character
			// outside ASCII rather than substituting a placeholder.
			System.Text.Encoding asciiEncoding			= System.Text.Encoding.GetEncoding("us-ascii", new System.Text.EncoderReplacementFallback(string.Empty), new System.Text.DecoderReplacementFallback(string.Empty));

			if (characterSet == PagingCharset.StandardGSM)
			{
				// StandardGSM keeps digits only, so "Call 555-12 now" becomes "55512".
				foreach (char gsmCharacter in message)
				{
					switch (gsmCharacter)
					{
						case '0':
						case	'1':
						case	'2':
						case	'3':
						case	'4':
						case	'5':
						case	'6':
						case	'7':
						case	'8':
						case	'9':
							asciiCharacterString	+= gsmCharacter.ToString();
							break;
					}
				}
			}
			else if (characterSet == PagingCharset.Unicode)
			{
				asciiCharacterString				= message;
			}
			else
			{
				// FormKD splits accented letters into a base letter plus a combining mark, so the
				// ASCII pass below keeps the base letter: "café" becomes "cafe".
				messageString						= message.Normalize(System.Text.NormalizationForm.FormKD);

				messageString						= asciiEncoding.GetString(asciiEncoding.GetBytes(messageString));
				asciiCharacterString				= "";

				foreach (char originalAsciiCharacter in messageString)
				{
					asciiCharacter					= originalAsciiCharacter;
					if (asciiCharacter == '\t')
						asciiCharacter				= ' ';

					// Printable ASCII from '!' to '~' is kept; tabs have already become spaces,
					// and control characters other than CR and LF are dropped.
					if (asciiCharacter > ' ' && asciiCharacter <= '~')
						asciiCharacterString   += asciiCharacter.ToString();
					else if (asciiCharacter == ' ')
					{
						// Collapses runs of spaces to one; because the previous character is
						// recorded after tab conversion, "a \t b" becomes "a b".
						if (previousAsciiCharacter != ' ')
							asciiCharacterString	+= asciiCharacter.ToString();
					}
					else if (asciiCharacter == '\r' || asciiCharacter == '\n')
						asciiCharacterString   += asciiCharacter.ToString();

					// Updated for dropped characters as well, so a space that follows a dropped
					// control character is still kept.
					previousAsciiCharacter			= asciiCharacter;
				}
			}

			// Truncation happens before Trim, so the result can be shorter than messageLength when
			// the cut leaves edge whitespace; a messageLength of zero yields an empty string.
			if (asciiCharacterString.Length > messageLength)
				asciiCharacterString		= asciiCharacterString.Substring(0, messageLength);

			return asciiCharacterString.Trim();
		}

		//********** Method MessageOutResult  **********
		public MessageOutResultInfo MessageOutResult
		{
			get
			{
				lock (smtpLock)
				{
					return messageOutResult;
				}
			}
			set
			{
				lock (smtpLock)
				{
					messageOutResult	= value;
				}
			}
		}

		//********** Method GetStringFromMessageTemplate **********
		private string GetStringFromMessageTemplate(string template, MessageOutInfo messageOutInfo)
		{
			string stringFromMessageTemplate		= "";

			try
			{
				// Literal braces are doubled first so they survive string.Format, then each
				// bracket tag becomes an index; "Page [to] {x}" becomes "Page {0} {{x}}" and
				// formats to "Page 5551234 {x}".
				stringFromMessageTemplate			= template.Replace("{", "{{");
				stringFromMessageTemplate			= stringFromMessageTemplate.Replace("}", "}}");
				stringFromMessageTemplate			= stringFromMessageTemplate.Replace("[to]", "{0}");
				stringFromMessageTemplate			= stringFromMessageTemplate.Replace("[from]", "{1}");
				stringFromMessageTemplate			= stringFromMessageTemplate.Replace("[message-text]", "{2}");
				stringFromMessageTemplate			= stringFromMessageTemplate.Replace("[message-type]", "{3}");
				stringFromMessageTemplate			= stringFromMessageTemplate.Replace("[send-date]", "{4}");
				stringFromMessageTemplate			= stringFromMessageTemplate.Replace("[send-time]", "{5}");
				
				// Date and time are each taken from DateTime.Now and formatted with the service's
				// own date and time format strings.
				stringFromMessageTemplate			= string.Format(stringFromMessageTemplate, 
																	messageOutInfo.to, messageOutInfo.from, messageOutInfo.message, 
																	messageOutInfo.messageType, DateTime.Now.ToString(messageOutService.dateFormat),
																	DateTime.Now.ToString(messageOutService.timeFormat));
			}
			catch (Exception exc)
			{
				// On any failure, such as a bad format string, the template is returned unexpanded
				// and an event is logged instead of throwing to the caller.
				stringFromMessageTemplate		= template;
				this.AddEventLog(string.Format(Resources.GetString("Template.InvalidTemplate"), template), exc.ToString());
			}
			return stringFromMessageTemplate;
		}

		public bool SendEmail(SendMailInfo sendMailInfo)
		{
			Mail_Message				emailMessage;
			// Used when the message is serialized, to encode non-ASCII header words as UTF-8 in B
			// encoding.
			MIME_Encoding_EncodedWord	mime_encoding	= new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8);
			bool						messageIsAscii;
			// Comma and semicolon both separate addresses; the first pass counts non-blank entries
			// so the array is sized exactly, and "a@x; ;b@x," yields two recipients out of four
			// pieces.
			string[]					multipleMailAddresses	= sendMailInfo.toAddressList.Split(new char[] {',', ';'});
			int							ctr				= 0;
			
			foreach (string singleMailAddress in multipleMailAddresses)
			{
				if (singleMailAddress.Trim() != "") ctr ++;
			}
			
			// Create mail
			emailMessage						= new Mail_Message();
			emailMessage.To						= new Mail_t_AddressList();
			string[] emailAddresses				= new string[ctr];
			int ctr2							= 0;
			
			foreach (string singleMailAddress in multipleMailAddresses)
			{
				if (singleMailAddress.Trim() != "")
				{
					emailAddresses[ctr2++]		= singleMailAddress.Trim();
					// The same toName is shown for every recipient; when blank, each recipient
					// displays its own address.
					string displayName			= sendMailInfo.toName;
					if (displayName == "") displayName = singleMailAddress.Trim();
					emailMessage.To.Add(new Mail_t_Mailbox(displayName, singleMailAddress.Trim()));
				}
			}
			if (emailAddresses.Length > 0)
			{
				// With no sender configured, the first recipient becomes the sender, and the
				// sender address doubles as the display name.
				if (sendMailInfo.fromAddress == "") sendMailInfo.fromAddress = emailAddresses[0];
				if (sendMailInfo.fromName == "") sendMailInfo.fromName = sendMailInfo.fromAddress;
			}
			
			emailMessage.MimeVersion			= "1.0";
			emailMessage.MessageID				= MIME_Utils.CreateMessageID();
			emailMessage.Date					= DateTime.Now;
			emailMessage.From					= new Mail_t_MailboxList();
			emailMessage.From.Add(new Mail_t_Mailbox(sendMailInfo.fromName, sendMailInfo.fromAddress));
			emailMessage.Subject				= sendMailInfo.subject;
			
			MIME_b_Text bodyText		= new MIME_b_Text(MIME_MediaTypes.Text.plain);
			emailMessage.Body			= bodyText;
			messageIsAscii				= true;
			foreach (char currentCharacter in sendMailInfo.bodyText)
			{
				// One character above 127 switches the whole body to UTF-8 with Base64 transfer
				// encoding; otherwise it goes as 7-bit ASCII.
				if (currentCharacter > Convert.ToChar(127))
				{
					messageIsAscii		= false;
					break;
				}
			}
			if (messageIsAscii)
			{
				bodyText.SetText(MIME_TransferEncodings.SevenBit, Encoding.ASCII, sendMailInfo.bodyText);
			}
			else
			{
				bodyText.SetText(MIME_TransferEncodings.Base64, Encoding.UTF8, sendMailInfo.bodyText);
			}
			
			// The message is serialized to memory first so its length can be given to MailFrom;
			// Position is reset so SendMessage reads from the start.
			MemoryStream memoryStream	= new MemoryStream();
			emailMessage.ToStream(memoryStream, mime_encoding, Encoding.UTF8);
			memoryStream.Position		= 0;
			
			// Send message
			SMTP_Client smtpClient					= new SMTP_Client();
			try
			{
				smtpClient.SslProtocolList			= sendMailInfo.sslProtocolList;
				
				// Every line the client reads or writes, and its text notes, reaches the trace log
				// through WriteEmailLog.
				smtpClient.Logger					= new LumiSoft.Net.Log.Logger();
				smtpClient.Logger.WriteLog +=new EventHandler<LumiSoft.Net.Log.WriteLogEventArgs>(WriteEmailLog);
				
				// The MessageOut setter never sets localHostName, so on that path the machine's
				// DNS host name is used for EHLO.
				if (sendMailInfo.localHostName.Length > 0)
					smtpClient.LocalHostName		= sendMailInfo.localHostName;
				if (smtpClient.LocalHostName == null || smtpClient.LocalHostName.Length == 0)
				{
					smtpClient.LocalHostName		= Dns.GetHostName();
				}
				
				smtpClient.Connect(sendMailInfo.smartSMTPHost, sendMailInfo.smartSMTPHostPort, sendMailInfo.ssl);
				smtpClient.EhloHelo(smtpClient.LocalHostName);
							
				if (sendMailInfo.startTLS)
				{
					// After the TLS upgrade, a second EHLO refreshes the server's capability list,
					// including the SASL methods checked below.
					smtpClient.StartTLS();
					try
					{
						smtpClient.EhloHelo(smtpClient.LocalHostName);
					}
					catch
					{
						// The server can require EHLO after STARTTLS. If it fails, we are using STARTTLS with an SMTP server
						// that doesn't support EHLO after STARTTLS
					}
				}
				
				// Authentication is attempted only when a user name is configured, trying the
				// advertised methods in the order DIGEST-MD5, CRAM-MD5, LOGIN, PLAIN, NTLM.
				if (sendMailInfo.userName != "")
				{
					if (this.IsAuthSupported(smtpClient.SaslAuthMethods, "DIGEST-MD5"))
						smtpClient.Auth(new AUTH_SASL_Client_DigestMd5("SMTP", sendMailInfo.smartSMTPHost, sendMailInfo.userName, sendMailInfo.password));
					else if (this.IsAuthSupported(smtpClient.SaslAuthMethods, "CRAM-MD5"))
						smtpClient.Auth(new AUTH_SASL_Client_CramMd5(sendMailInfo.userName, sendMailInfo.password));
					else if (this.IsAuthSupported(smtpClient.SaslAuthMethods, "LOGIN"))
						smtpClient.Auth(new AUTH_SASL_Client_Login(sendMailInfo.userName, sendMailInfo.password));
					else if (this.IsAuthSupported(smtpClient.SaslAuthMethods, "PLAIN"))
						smtpClient.Auth(new AUTH_SASL_Client_Plain(sendMailInfo.userName, sendMailInfo.password));
					else if (this.IsAuthSupported(smtpClient.SaslAuthMethods, "NTLM"))
					{
						// For NTLM a name like "OFFICE\jdoe" splits into domain and user; a name
						// without a backslash is sent with an empty domain.
						string[]	userDomain	= sendMailInfo.userName.Split(new char[] {'\\'}, StringSplitOptions.RemoveEmptyEntries);
						if (userDomain.Length == 1)
						{
							smtpClient.Auth(new AUTH_SASL_Client_Ntlm("", sendMailInfo.userName, sendMailInfo.password));
						}
						else
						{
							smtpClient.Auth(new AUTH_SASL_Client_Ntlm(userDomain[0], userDomain[1], sendMailInfo.password));
						}
					}
					else
					{
						// When the server advertises none of the methods above, LOGIN is tried
						// anyway.
						smtpClient.Auth(new AUTH_SASL_Client_Login(sendMailInfo.userName, sendMailInfo.password));
					}
				}

				// Any failing step throws out of SendEmail; the exception reaches EndInvoke in the
				// callback, and the finally block still disposes the client.
				smtpClient.MailFrom(sendMailInfo.fromAddress, memoryStream.Length);
				foreach (string emailAddress in emailAddresses)
				{
					smtpClient.RcptTo(emailAddress);
				}
				smtpClient.SendMessage(memoryStream);
				smtpClient.Disconnect();
			}
			finally
			{
				if (smtpClient != null)
					(smtpClient as IDisposable).Dispose();
			}
			// Reached only when every SMTP step succeeded, so the method either returns true or
			// throws.
			return true;
		}
		
		public bool IsAuthSupported(string[] AuthList, string Auth)
		{			
			// Comparison ignores case and surrounding spaces, so " cram-md5" matches "CRAM-MD5".
			bool result = false;
			foreach(string supportedAuth in AuthList)
			{
				if (supportedAuth.ToLowerInvariant().Trim() == Auth.ToLowerInvariant().Trim())
				{
					result = true;
					break;
				}
			}
			return result;
		}
		
		private void WriteEmailLog(object sender, LumiSoft.Net.Log.WriteLogEventArgs e)
		{
			// Read, Write and Text entries map to Receive, Send and Information; other entry types
			// keep CommunicationLine's default type.
			CommunicationLine communicationLine			= new CommunicationLine();
			if (e.LogEntry.EntryType == LogEntryType.Read)
				communicationLine.communicationType		= CommunicationType.Receive;
			else if (e.LogEntry.EntryType == LogEntryType.Write)
				communicationLine.communicationType		= CommunicationType.Send;
			else if (e.LogEntry.EntryType == LogEntryType.Text)
				communicationLine.communicationType		= CommunicationType.Information;
			communicationLine.communicationLog			= e.LogEntry.Text;
			
			this.AddTraceLog(communicationLine);
		}
		
		public class SendMailInfo
		{
			/// <summary>
			/// Defaults: port 25, no SSL or STARTTLS, and TLS 1.0 to 1.2; the MessageOut setter
			/// replaces the protocol list with the service's flags.
			/// </summary>
			public bool		ssl				= false;
			public bool		startTLS		= false;
			public string	localHostName	= "";
			public string	smartSMTPHost	= "";
			public int		smartSMTPHostPort	= 25;
			public string	userName		= "";
			public string	password		= "";
			public string	toAddressList	= "";
			public string	toName			= "";
			public string	fromAddress		= "";
			public string	fromName		= "";
			public string	subject			= "";
			public string	bodyText		= "";
			public SslProtocols	sslProtocolList	= SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
		}

		/// <summary>
		/// Lets SendEmail run through BeginInvoke and be recovered from the IAsyncResult in the
		/// callback.
		/// </summary>
		private delegate bool SendEmailDelegate(SendMailInfo sendMailInfo);

		public void GetEmailResultsOnCallback(IAsyncResult asyncResult)
		{
			try
			{
				SendEmailDelegate sendEmailDelegate	= (SendEmailDelegate) ((AsyncResult) asyncResult).AsyncDelegate;
				// EndInvoke rethrows any exception raised inside SendEmail, which routes every
				// send failure to the catch block below.
				sendEmailDelegate.EndInvoke(asyncResult);

				MessageOutResultInfo	localMessageOutResult	= new MessageOutResultInfo();
				
				localMessageOutResult.recordId		= messageOut.recordId;
				localMessageOutResult.message		= messageOut.message;
				localMessageOutResult.statusCode	= Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
				localMessageOutResult.statusText	= Resources.GetString("StatusText.Success");
				localMessageOutResult.messageType	= messageOut.messageType;
		
				this.MessageOutResult				= localMessageOutResult;
				
				// Cleared only after the result is stored, since both branches read recordId,
				// message and messageType from it.
				messageOut = null;
			}
			catch (Exception exc)
			{
				MessageOutResultInfo	localMessageOutResult	= new MessageOutResultInfo();
				
				localMessageOutResult.recordId			= messageOut.recordId;
				localMessageOutResult.message			= messageOut.message;
				localMessageOutResult.statusCode		= Weldador.PluginThread.STATUSCODE_SENDERROR;
				localMessageOutResult.statusText		= string.Format(Resources.GetString("SMTP.Error"), exc.Message);
				// Splits an SMTP reply in the message: "550 5.1.1 User unknown" gives code 550 and
				// text "5.1.1 User unknown"; a message without leading digits gives -1.
				localMessageOutResult.errorCode			= this.GetResponseCode(exc.Message).ToString();
				localMessageOutResult.errorText			= this.GetResponseText(exc.Message);
				localMessageOutResult.messageType		= messageOut.messageType;
		
				this.MessageOutResult					= localMessageOutResult;
				
				messageOut = null;
				
				this.AddEventLog(string.Format(Resources.GetString("SMTP.Error"), exc.Message), exc.ToString());
			}
		}

		public void SendEmailAsync(SendMailInfo sendMailInfo, long recordId)
		{
			SendEmailDelegate sendEmailDelegate	= new SendEmailDelegate(SendEmail);
			AsyncCallback callback				= new AsyncCallback(GetEmailResultsOnCallback);
			// BeginInvoke returns immediately; GetEmailResultsOnCallback runs on the worker thread
			// once SendEmail returns or throws.
			sendEmailDelegate.BeginInvoke(sendMailInfo, callback, null);
			this.messageForwardRecordId			= recordId;
		}

		private int GetResponseCode(string responseString)
		{
			// Stays -1 when there are no leading digits, because converting an empty string throws
			// and the catch keeps the default.
			int code			= -1;
			string codeString	= "";

			responseString		= responseString.Trim();

			// Collects digits only up to the first non-digit, so "421 4.7.0 busy" gives "421".
			foreach (char currentChar in responseString)
			{
				if (currentChar < '0' || currentChar > '9')
					break;

				codeString		+= currentChar.ToString();
			}

			try
			{
				code			= Convert.ToInt32(codeString);
			}
			catch
			{
			}

			return code;
		}

		private string GetResponseText(string responseString)
		{
			string returnString				= "";
			bool removeChar					= true;

			responseString					= responseString.Trim();
			// Skips leading digits and keeps everything from the first non-digit on, including
			// later digits such as those in "5.1.1".
			foreach (char currentChar in responseString)
			{
				if (removeChar)
				{
					if (currentChar < '0' || currentChar > '9')
						removeChar			= false;
				}
				if (!removeChar)
					returnString			+= currentChar.ToString();
			}
			return returnString.Trim();
		}

		/// <summary>
		/// Method to retrieve the current event log.
		/// </summary>
		/// <returns>The event log with events</returns>
		public ArrayList GetEventList()
		{
			ArrayList returnList		= null;

			// Hands over a copy and resets the list, so each event is returned once; the result is
			// null when nothing was logged since the last call.
			lock (smtpLock)
			{
				if (eventList != null)
				{
					returnList			= new ArrayList();
					returnList.AddRange(eventList);
					eventList			= null;
				}
			}

			return returnList;
		}

		private void AddEventLog(string eventString, string eventTrace)
		{
			// Can be called from the worker thread during template expansion or the completion
			// callback, so the lock guards the lazily created list.
			lock (smtpLock)
			{
				ProtocolEvent		protocolEvent	= new ProtocolEvent();

				protocolEvent.eventString			= eventString;
				protocolEvent.eventTrace			= eventTrace;

				if (eventList == null)
				{
					eventList						= new System.Collections.ArrayList();
				}
				eventList.Add(protocolEvent);
			}
		}

		/// <summary>
		/// Method to retrieve the current trace log.
		/// </summary>
		/// <returns>The trace log with communications</returns>
		public ArrayList GetTraceLogList()
		{
			ArrayList returnList		= null;

			lock (smtpLock)
			{
				// Same hand-over-and-reset rule as GetEventList: null when no trace line arrived
				// since the previous call.
				if (traceLogList != null)
				{
					if (returnList == null)
					{
						returnList		= new ArrayList();
					}
					returnList.AddRange(traceLogList);
					traceLogList		= null;
				}
			}

			return returnList;
		}

		/// <summary>
		/// Method to add to the current trace log.
		/// </summary>
		private void AddTraceLog(CommunicationLine communicationLine)
		{
			// Runs on the sending thread through the logger's WriteLog event while the caller may
			// be collecting the list.
			lock (smtpLock)
			{
				if (traceLogList == null)
				{
					traceLogList	= new System.Collections.ArrayList();
				}
				traceLogList.Add(communicationLine);
			}
		}
	}
}
