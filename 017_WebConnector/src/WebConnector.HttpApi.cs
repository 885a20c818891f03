/*
 * Serves the connector's HTTP API commands: message status, the list of received messages, server
 * status and queued administrative server commands. Each handler reads its parameters from the
 * POST body when the method is POST and the body is complete, and otherwise from the URL query. It
 * then calls AuthenticateUser, which checks credentials through an HTTP callback or the database
 * and hands back the user record, user id and an error text through ref parameters. Handlers
 * branch on the returned AuthenticationType and fill a response string that starts as an error.
 * They log exceptions through PostEventLog and always finish through GetApiResponseString, which
 * may swap OK: or ERROR: texts for configured fixed responses.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Timers;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using Microsoft.Win32;
using HttpServer;
using Weldador;

namespace WebConnector
{
	/// <summary>
	/// The main class of the connector
	/// </summary>
	public partial class WebConnector : ConnectorPluginThread
	{
		/// <summary>
		/// A fixed span of exactly one day: 1 day, 0 hours, 0 minutes, 0 seconds.
		/// </summary>
		private static readonly TimeSpan oneDay = new TimeSpan(1, 0, 0, 0);
        
        #region Classes

        #region XmlSendMessageRecord

        /// <summary>
        /// Plain data holder for one outgoing message; every string field starts empty and priority
        /// starts at zero, so no field is ever null after construction.
        /// </summary>
        public class XmlSendMessageRecord
	{
		public long priority = 0;
		public string index = "";
		public string to = "";
		public string from = "";
        public string message = "";
        public string messageTemplate = "";
        public string messageType = "";
		public string gateway = "";

		public XmlSendMessageRecord()
		{
		}
	}
        #endregion

        #region ResponseRecord

        /// <summary>
        /// Plain data holder pairing a user index with a message guid; both start as empty strings
        /// rather than null.
        /// </summary>
        public class ResponseRecord
		{
			public string userIndex = "";
			public string messageGuid = "";

			public ResponseRecord()
			{
			}
		}
        #endregion

        #endregion

        #region HttpGetMessageStatusUpdate

        /// <summary>
        /// Returns status text for one outgoing message, looked up by its message-id and scoped to
        /// the authenticated user id. Any authentication result other than None continues, so guest
        /// callers reach the lookup too. The info parameter picks the reply: "error-code" gives
        /// status plus error, "gateway" gives the gateway name, and anything else, including
        /// absence, gives status only.
        /// </summary>
        private string HttpGetMessageStatusUpdate(IHttpRequest httpListenerRequest)
		{
        	// Default kept when no record matches; if authentication fails, AuthenticateUser
        	// overwrites it with its own error text.
        	string responseString = "ERROR:309 Message id not found";
            string[] values;
			string userName = "";
            string password = "";
            string messageGuid = "";
            string userId = "";
            string info = "status";
            Database.UserInfoRecord userInfoRecord = null;
            AuthenticationType authenticationType = AuthenticationType.None;
            NameValueCollection querystringCollection;

            try
			{
                // A POST whose body is not yet complete falls through to the URL query instead of
                // the body.
                if (httpListenerRequest.BodyIsComplete &&
                    httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                {
                    // HttpUtility.ParseQueryString decodes the text as UTF-8 and tolerates a
                    // leading '?', so body and URL forms parse the same way.
                    querystringCollection = HttpUtility.ParseQueryString(
                        GetHttpPostQueryString(httpListenerRequest), Encoding.UTF8);
                }
                else
                {
                    querystringCollection = HttpUtility.ParseQueryString(
                        httpListenerRequest.Uri.Query, Encoding.UTF8);
                }
                
                // Only the first value is used when a key is repeated; a missing key leaves the
                // empty default.
                values = querystringCollection.GetValues("username");
                if (values != null && values.Length > 0)
                {
                    userName = values[0];
                }
                
                values = querystringCollection.GetValues("password");
                if (values != null && values.Length > 0)
                {
                    password = values[0];
                }
                
                // Passes the caller's IP address so the callback path can log it. userId and
                // responseString are set by reference here and are read further down.
                authenticationType = AuthenticateUser(
                    userName, password, httpListenerRequest.RemoteEndPoint.Address.ToString(),
                    ref userInfoRecord, ref userId, ref responseString);

                // Guest callers also pass this test. For them responseString already holds the 304
                // text left by AuthenticateUser, and that text is returned if no record matches.
                if (authenticationType != AuthenticationType.None)
                {
                    values = querystringCollection.GetValues("message-id");
                    if (values != null && values.Length > 0)
                    {
						// A missing message-id stays an empty string and is still passed to the
						// lookup.
						messageGuid = values[0];
                    }
                    
                    values = querystringCollection.GetValues("info");
                    if (values != null && values.Length > 0)
                    {
						// Lower-cased so that, for example, "Error-Code" and "error-code" choose
						// the same branch.
						info = values[0].ToLowerInvariant();
                    }
                    
                    try
                    {
                        // Scoped by userId. For callback logins userId holds the user name, not a
                        // record id.
                        Database.MessageOutRecord messageOutRecord =
                            database.GetMessageOutRecordFromMessageGuid(messageGuid, userId);
                        
                        if (messageOutRecord != null)
                        {
                            if (info == "error-code")
                            {
                                // Example: status code 3 with text "Sent" gives "STATUS:3 Sent".
                                // The error line follows after CRLF.
                                responseString = "STATUS:" +
                                    messageOutRecord.statusCode.ToString() +
	                               	" " + messageOutRecord.statusText;
                                
                                // Error code in queue table
                                responseString += "\r\nERROR-CODE:" +
                                    (messageOutRecord.errorCode + " " +
                                     messageOutRecord.errorText).Trim();
                            }
                            else if (info == "gateway")
                            {
                                // Only the gateway name is returned; status is left out in this
                                // branch.
                                responseString = "GATEWAY:" +
                                    messageOutRecord.gatewayName;
                            }
                            else
                            {
                                responseString = "STATUS:" +
                                    messageOutRecord.statusCode.ToString() +
                                    " " + messageOutRecord.statusText;
                            }
                        }
                    }
                    catch (Exception eMessageOutRecordFromMessageGuid)
                    {
                        // A failed lookup is logged and the response stays as the 309 default or
                        // the authentication error.
                        PostEventLog(DateTime.Now, ThreadBase.EventError,
                            eMessageOutRecordFromMessageGuid.Message,
                            eMessageOutRecordFromMessageGuid.ToString());
                    }
                }
            }
            catch (Exception e)
            {
				PostEventLog(DateTime.Now, ThreadBase.EventError, e.Message, e.ToString());
            }

           	return GetApiResponseString(responseString);
		}
        #endregion
        
        #region HttpGetReceivedMessages

        /// <summary>
        /// Builds an XML list of received messages for an authenticated, non-guest user, optionally
        /// limited, ordered or removed. Callback logins are re-resolved into a database user record
        /// before the query. Guests get a 303 error, and failed logins keep the text left by
        /// AuthenticateUser.
        /// </summary>
        private string HttpGetReceivedMessages(IHttpRequest httpListenerRequest)
		{
        	string responseString = "ERROR:300 Unknown error";
            string[] values;
			string userId = guestId;
			string userName = "";
            string password = "";
			string order = "";
            // -1 is the default passed to GetMessageInRecordList when no usable limit is given.
            long limit = -1;
			bool remove = false;
            ArrayList messageInRecordList;
            NameValueCollection querystringCollection;
			AuthenticationType authenticationType = AuthenticationType.None;
			Database.UserInfoRecord userInfoRecord = null;

            try
            {
                if (httpListenerRequest.BodyIsComplete &&
                    httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                {
                    querystringCollection = HttpUtility.ParseQueryString(
                        GetHttpPostQueryString(httpListenerRequest), Encoding.UTF8);
                }
                else
                {
                    querystringCollection = HttpUtility.ParseQueryString(
                        httpListenerRequest.Uri.Query, Encoding.UTF8);
                }
                
                values = querystringCollection.GetValues("username");
                if (values != null && values.Length > 0)
                {
                    userName = values[0];
                }
                
                values = querystringCollection.GetValues("password");
                if (values != null && values.Length > 0)
                {
                    password = values[0];
                }
                
                authenticationType = AuthenticateUser(
                    userName, password, httpListenerRequest.RemoteEndPoint.Address.ToString(),
                    ref userInfoRecord, ref userId, ref responseString);

                // Callback logins come back without a user record, so the record is loaded just
                // below before any message query.
                if (authenticationType == AuthenticationType.UserNamePassword ||
                    authenticationType == AuthenticationType.HttpCallback)
                {
                    if (authenticationType == AuthenticationType.HttpCallback)
                    {
                        // Under callback login userId holds the validated user name, so this
                        // one-argument lookup is keyed by that name.
                        userInfoRecord =
                            database.GetLoginUserInfo(userId);
                    }
                    if (userInfoRecord != null)
                    {
                        // From here on userId is the database record id, whichever login path
                        // produced it.
                        userId = userInfoRecord.recordId.ToString();

                        values = querystringCollection.GetValues("limit");
                        if (values != null && values.Length > 0)
                        {
                            try
                            {
                                // A non-numeric or out-of-range limit makes Convert.ToInt64 throw;
                                // the empty catch keeps the -1 default.
                                limit = Convert.ToInt64(values[0]);
                            }
                            catch
                            {
                            }
                        }

                        values = querystringCollection.GetValues("remove");
                        if (values != null && values.Length > 0)
                        {
                            // Only the exact text "1" turns removal on; "true" or "yes" leave it
                            // off.
                            remove = values[0] == "1";
                        }

                        values = querystringCollection.GetValues("order");
                        if (values != null && values.Length > 0)
                        {
                            // Passed through unchecked; its meaning is left entirely to
                            // GetMessageInRecordList.
                            order = values[0];
                        }

                        try
                        {
                            // On success the whole XML document replaces responseString. It starts
                            // with "<?xml", so GetApiResponseString passes it through unchanged.
                            messageInRecordList = database.GetMessageInRecordList(userId,
                                limit, remove, order);

                            StringWriter stringWriter = new StringWriter();
                            XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

                            xmlTextWriter.Formatting = Formatting.Indented;

                            // Written as a literal processing instruction, so the declaration says
                            // UTF-8 whatever encoding the underlying StringWriter reports.
                            xmlTextWriter.WriteProcessingInstruction(
                                "xml", "version='1.0' encoding='UTF-8'");
                            xmlTextWriter.WriteStartElement("MessageList");

                            // Count is the number of records returned, written before the Message
                            // children so readers can size their lists.
                            xmlTextWriter.WriteAttributeString(
                                "Count", messageInRecordList.Count.ToString());

                            foreach (Database.MessageInRecord messageInRecord in
                                     messageInRecordList)
                            {
                                xmlTextWriter.WriteStartElement("Message");

                                xmlTextWriter.WriteElementString("From",
                                    messageInRecord.from);

                                xmlTextWriter.WriteElementString("To",
                                    messageInRecord.to);

                                xmlTextWriter.WriteElementString("MessageText",
                                    messageInRecord.message);

                                xmlTextWriter.WriteElementString("MessageType",
                                    messageInRecord.messageType);

                                xmlTextWriter.WriteElementString("MessageId",
                                    messageInRecord.messageGuid);

                                xmlTextWriter.WriteElementString("MessagePartId",
                                    messageInRecord.messageId);

                                xmlTextWriter.WriteElementString("MessagePart",
                                    messageInRecord.messagePart.ToString());

                                xmlTextWriter.WriteElementString("ReceivedMessageParts",
                                    messageInRecord.receivedMessageParts.ToString());

                                xmlTextWriter.WriteElementString("TotalMessageParts",
                                    messageInRecord.totalMessageParts.ToString());

                                // Fixed fourteen-digit form, year down to seconds, which clients
                                // can parse regardless of locale.
                                xmlTextWriter.WriteElementString("SendTime",
                                    messageInRecord.sendTime.ToString("yyyyMMddHHmmss"));

                                xmlTextWriter.WriteElementString("ReceiveTime",
                                    messageInRecord.receiveTime.ToString("yyyyMMddHHmmss"));

                                // The Formated* elements repeat the same times in the configured
                                // display format, so their layout depends on server settings.
                                xmlTextWriter.WriteElementString("FormatedSendTime",
                                    messageInRecord.sendTime.ToString(ThreadBase.GlobalOptions.dateTimeFormat));

                                xmlTextWriter.WriteElementString("FormatedReceiveTime",
                                    messageInRecord.receiveTime.ToString(ThreadBase.GlobalOptions.dateTimeFormat));

                                xmlTextWriter.WriteElementString("Gateway",
                                    messageInRecord.gatewayName);

                                xmlTextWriter.WriteElementString("SMSC",
                                    messageInRecord.smsc);

                                xmlTextWriter.WriteElementString("PDU",
                                    messageInRecord.pdu);

                                // The flag is serialized as "1" or "0", matching how the remove
                                // parameter is read.
                                xmlTextWriter.WriteElementString("IsRemoved",
                                    messageInRecord.isDeleted ? "1" : "0");

                                xmlTextWriter.WriteEndElement();
                            }

                            xmlTextWriter.WriteEndElement();

                            // Closing flushes the writer; reading stringWriter before this could
                            // miss buffered output.
                            xmlTextWriter.Close();

                            responseString = stringWriter.ToString();
                        }
                        catch (Exception eGetMessageInRecordList)
                        {
                            // On failure the response keeps the initial 300 unknown-error text.
                            PostEventLog(DateTime.Now, ThreadBase.EventError,
                                eGetMessageInRecordList.Message, eGetMessageInRecordList.ToString());
                        }
                    }
                    else
                    {
                        // Reached when a callback-validated name has no matching database user.
                        responseString = "ERROR:312 Web application user not found";
                    }
                }
                else if (authenticationType == AuthenticationType.Guest)
                {
                    responseString = "ERROR:303 Guest login not supported for this command";
                }
            }
            catch (Exception e)
            {
				PostEventLog(DateTime.Now, ThreadBase.EventError, e.Message, e.ToString());
            }
            
            return GetApiResponseString(responseString);
		}
        #endregion

        #region HttpRequestServerStatus

        /// <summary>
        /// Returns the ServerStatus text to users who log in by username and password. In
        /// multi-user mode, access for users other than guestId depends on per-role configuration
        /// flags. Callback and guest logins get explicit errors, and failed logins keep the
        /// AuthenticateUser text.
        /// </summary>
        private string HttpRequestServerStatus(IHttpRequest httpListenerRequest)
		{
        	// Reused default text; any failed login overwrites it, and the handled branches below
        	// replace it.
        	string responseString = "ERROR:309 Message id not found";
            string[] values;
			string userId = guestId;
			string userName = "";
            string password = "";
            NameValueCollection querystringCollection;
            AuthenticationType authenticationType = AuthenticationType.None;
			bool accessAllowed = false;
			Database.UserInfoRecord userInfoRecord = null;

            try
            {
                if (httpListenerRequest.BodyIsComplete &&
                    httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                {
                    querystringCollection = HttpUtility.ParseQueryString(
                        GetHttpPostQueryString(httpListenerRequest), Encoding.UTF8);
                }
                else
                {
                    querystringCollection = HttpUtility.ParseQueryString(
                        httpListenerRequest.Uri.Query, Encoding.UTF8);
                }
                
                values = querystringCollection.GetValues("username");
                if (values != null && values.Length > 0)
                {
                    userName = values[0];
                }
                
                values = querystringCollection.GetValues("password");
                if (values != null && values.Length > 0)
                {
                    password = values[0];
                }
                
                // We don't support HTTP callback authentication for this command as well
                authenticationType = AuthenticateUser(
                    userName, password, httpListenerRequest.RemoteEndPoint.Address.ToString(),
                    ref userInfoRecord, ref userId, ref responseString);

                // A successful UserNamePassword login always comes with a non-null userInfoRecord,
                // so userType can be read below.
                if (authenticationType == AuthenticationType.UserNamePassword)
                {
                    try
                    {
						// In single-user mode, or when the id equals guestId, access is granted
						// without any role check.
						if (multiUser && userId != guestId)
						{
							if (userInfoRecord.userType == "Administrator")
							{
								accessAllowed = connectorConfiguration.connectorInfo.usersAdminShowServerStatus;
							}
							else if (userInfoRecord.userType == "Supervisor")
							{
								accessAllowed = connectorConfiguration.connectorInfo.usersSuperShowServerStatus;
							}
							else  // User
							{
								// Any userType other than Administrator or Supervisor, including
								// unknown values, is governed by the User flag.
								accessAllowed = connectorConfiguration.connectorInfo.usersUserShowServerStatus;
							}
						}
						else
						{
							accessAllowed = true;
						}

						if (accessAllowed)
						{
							// Returned verbatim; it is replaced only if it starts with "OK:" or
							// "ERROR:" and a matching fixed response is configured.
							responseString = ServerStatus;
						}
						else
						{
							responseString = "ERROR:307 Operation not allowed";
						}
                    }
                    catch (Exception eGetGatewayStatusFlag)
                    {
                        PostEventLog(DateTime.Now, ThreadBase.EventError,
                            eGetGatewayStatusFlag.Message, eGetGatewayStatusFlag.ToString());
                    }
                }
                else if (authenticationType == AuthenticationType.HttpCallback)
                {
                    responseString =
                        "ERROR:310 HTTP callback authentication not supported for this command";
                }
                else if (authenticationType == AuthenticationType.Guest)
                {
                    responseString = "ERROR:303 Guest login not supported for this command";
                }
            }
            catch (Exception e)
            {
				PostEventLog(DateTime.Now, ThreadBase.EventError, e.Message, e.ToString());
            }
            
            return GetApiResponseString(responseString);
		}
        #endregion

        #region SendServerCommand

        /// <summary>
        /// Lets the admin account queue server control commands or fetch configuration and settings
        /// files. Parameters are collected only when the command needs them. Recognised commands
        /// with all required parameters are serialized as a ServerCommand XML message and posted
        /// with PostMessageOut. The reply only confirms queuing, not execution.
        /// </summary>
        private string SendServerCommand(IHttpRequest httpListenerRequest)
		{
        	// Also the text returned for callback and guest logins, which no branch below handles.
        	string responseString = "ERROR:304 Authentication failed, check username and password";
            string[] values;
			string userId = guestId;
			string userName = "";
            string password = "";

			string command = "";
			string gateway = null;
			string connector = null;
			string propertyName = null;
			string propertyValue = null;
			bool reload = true;

            NameValueCollection querystringCollection;
			AuthenticationType authenticationType = AuthenticationType.None;
			Database.UserInfoRecord userInfoRecord = null;

            try
			{
                if (httpListenerRequest.BodyIsComplete &&
                    httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
                {
                    querystringCollection = HttpUtility.ParseQueryString(
                        GetHttpPostQueryString(httpListenerRequest), Encoding.UTF8);
                }
                else
                {
                    querystringCollection = HttpUtility.ParseQueryString(
                        httpListenerRequest.Uri.Query, Encoding.UTF8);
                }
                
                values = querystringCollection.GetValues("username");
                if (values != null && values.Length > 0)
                {
                    userName = values[0];
                }
                
                values = querystringCollection.GetValues("password");
                if (values != null && values.Length > 0)
                {
                    password = values[0];
                }
                
                // We don't support HTTP callback authentication for this command as well
                authenticationType = AuthenticateUser(
                    userName, password, httpListenerRequest.RemoteEndPoint.Address.ToString(),
                    ref userInfoRecord, ref userId, ref responseString);

                if (authenticationType == AuthenticationType.UserNamePassword)
                {
					// Only the account named exactly "admin" may run commands; multi-user
					// administrators under other names get the 304 admin-login error.
					if (userInfoRecord.userName == "admin")
					{
						try
						{
							values = querystringCollection.GetValues("command");
                            // Requires exactly one value, so a repeated command key leaves command
                            // empty and ends in the 305 error. The same rule applies to every
                            // parameter below.
                            if (values != null && values.Length == 1)
                            {
                                command = values[0].ToLowerInvariant();
                            }

							// The Contains test covers every gateway command, for example
							// "restart-gateway" and "set-gateway-property", without listing each
							// one.
							if (command == "reset-send-limit" ||
								command == "pause-sending" ||
								command == "resume-sending" ||
								command == "set-routing-property" ||
								command.Contains("gateway"))
							{
								values = querystringCollection.GetValues("gateway");
								if (values != null && values.Length == 1)
								{
									gateway = values[0];
								}
							}

							// set-routing-property is the only command that reads both gateway and
							// connector; Contains catches start, stop, restart and
							// set-connector-property.
							if (command == "set-routing-property" ||
								command.Contains("connector"))
							{
								values = querystringCollection.GetValues("connector");
								if (values != null && values.Length == 1)
								{
									connector = values[0];
								}
							}

							if (command == "set-gateway-property" ||
								command == "set-connector-property" ||
								command == "set-routing-property" ||
								command == "set-settings-property")
							{
								values = querystringCollection.GetValues("property");
								if (values != null && values.Length == 1)
								{
									propertyName = values[0];
								}

								values = querystringCollection.GetValues("value");
								if (values != null && values.Length == 1)
								{
									propertyValue = values[0];
								}

								// reload starts true. If given, only "1" keeps it true; any other
								// single value, such as "true", turns it off.
								values = querystringCollection.GetValues("reload");
								if (values != null && values.Length == 1)
								{
									reload = values[0] == "1";
								}
							}

							// Property setters qualify only when both name and value are present.
							// set-connector-property also refuses a property named "GatewayList"
							// in any letter case. Anything failing these tests falls to the later
							// branches.
							if ((command == "reset-send-limit" ||
								command == "pause-sending" ||
								command == "resume-sending" ||
								command == "restart-gateway" ||
								command == "start-gateway" ||
								command == "stop-gateway" ||
								command == "restart-connector" ||
								command == "start-connector" ||
								command == "stop-connector" ||
								(command == "set-gateway-property" &&
								 propertyName != null && propertyValue != null) ||
								(command == "set-connector-property" &&
								 propertyName != null &&
								 propertyName.ToLowerInvariant() != "gatewaylist" &&
								 propertyValue != null) ||
								(command == "set-routing-property" &&
								 propertyName != null && propertyValue != null) ||
								(command == "set-settings-property" &&
								 propertyName != null && propertyValue != null)
								 ||
								command == "pause-service" ||
								command == "pause-and-resume-service"
								))
							{
								MessageOutInfo messageOutInfo = new MessageOutInfo();
								// Tags the queued message so it can be told apart from ordinary
								// outgoing messages.
								messageOutInfo.accounting = "execute-server-command";

								StringWriter stringWriter = new StringWriter();
								XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

								xmlTextWriter.Formatting = Formatting.Indented;

								// Example: command=stop-gateway&gateway=G1 gives a ServerCommand
								// element holding Command "stop-gateway", GatewayList "G1" and
								// Reload "1".
								xmlTextWriter.WriteStartElement("ServerCommand");
								
								xmlTextWriter.WriteElementString("Command", command);

								// Optional elements are written only when their parameter was
								// read, so they are absent rather than empty.
								if (gateway != null)
								{
									xmlTextWriter.WriteElementString("GatewayList", gateway);
								}

								if (connector != null)
								{
									xmlTextWriter.WriteElementString("ConnectorList", connector);
								}

								if (propertyName != null)
								{
									xmlTextWriter.WriteElementString("PropertyName", propertyName);
								}

								if (propertyValue != null)
								{
									xmlTextWriter.WriteElementString("PropertyValue", propertyValue);
								}
								
								// Always written, even for commands that take no property.
								xmlTextWriter.WriteElementString("Reload", reload ? "1" : "0");

								xmlTextWriter.WriteEndElement();

								xmlTextWriter.Close();

								messageOutInfo.message = stringWriter.ToString();

								PostMessageOut(messageOutInfo);

								// Starts with "OK:", so a configured fixed OK response replaces
								// this text.
								responseString = "OK: Server command accepted and queued for execution";
							}
							else if (command == "get-server-configuration")
							{
								// Returned directly, not queued; these two read-only commands skip
								// the property checks above.
								responseString = ConfigurationXmlFile;
							}
							else if (command == "get-server-settings")
							{
								responseString = SettingsXmlFile;
							}
							else
							{
								// Covers unknown commands and property commands that lack a name
								// or value.
								responseString = "ERROR:305 Unknown command or insufficient parameters";
							}
						}
						catch (Exception eSendServerCommand)
						{
							PostEventLog(DateTime.Now, ThreadBase.EventError,
								eSendServerCommand.Message, eSendServerCommand.ToString());
						}
					}
					else
					{
						// Reached by any other user who logged in by username and password.
						responseString = "ERROR:304 This command requires 'admin' login";
					}
                }
            }
            catch (Exception e)
            {
				PostEventLog(DateTime.Now, ThreadBase.EventError, e.Message, e.ToString());
            }
            
            return GetApiResponseString(responseString);
		}
        #endregion

        #region AuthenticateUser

        /// <summary>
        /// None means the login failed. UserNamePassword comes from admin or database checks, Guest
        /// is an anonymous login, and HttpCallback comes from external validation.
        /// </summary>
        private enum AuthenticationType { None, UserNamePassword, Guest, HttpCallback };
        
        /// <summary>
        /// Resolves who the caller is. When the global callback option and the connector's callback
        /// verification are both on, only the HTTP callback is consulted and Guest is never
        /// returned. Otherwise admin, then multi-user database accounts, then guest login are
        /// tried. Results and error texts come back through the ref parameters, and the return
        /// value tells the handlers which path succeeded.
        /// </summary>
        private AuthenticationType AuthenticateUser(
            string userName, string password, string ipNumber,
            ref Database.UserInfoRecord userInfoRecord, ref string userId, ref string responseString)
		{
			bool useHttpCallback = ThreadBase.GlobalOptions.httpCallbacksEnabled &&
				connectorConfiguration.connectorInfo.httpServerApiHttpCallbackUserVerification;

			AuthenticationType authenticationType = AuthenticationType.None;
            
			string emailAddress = "";
			string fullName = "";

			if (useHttpCallback)
			{
				string logEntry = "";
				string requestQueryString = "";
				string requestResponseData = "";

				try
				{
					// userName is passed by reference, so the callback may rewrite it, and the
					// rewritten name becomes userId.
					if (httpCallback.ValidateUser(
						moduleName, ref userName, password, ipNumber,
						ref logEntry, ref requestQueryString, ref requestResponseData,
						ref emailAddress, ref fullName, null))
					{
						authenticationType = AuthenticationType.HttpCallback;
						// No user record is loaded on this path; callers needing one must look it
						// up from userId.
						userId = userName; // We don't have UserId in the queue table so we use UserName instead
					}
					else
					{
						responseString = "ERROR:304 Authentication failed, check username and password";
					}

					// Three lines are written: the entry, the entry with the query sent, and the
					// entry with the raw callback result.
					if (TraceLogEnabled && logEntry != "")
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General,
							"HTTP Server", ipNumber + " " + logEntry);

						SaveTraceLogLine(DateTime.Now, TraceLogType.General,
							"HTTP Server", ipNumber + " " + logEntry +
							"    query:  " + requestQueryString);

						SaveTraceLogLine(DateTime.Now, TraceLogType.General,
							"HTTP Server", ipNumber + " " + logEntry +
							"    result: " + requestResponseData);
					}
				}
				catch (Exception eHttpCallback)
				{
					// Any callback exception counts as a failed login rather than passing the
					// error to the handler.
					authenticationType = AuthenticationType.None;
					responseString = "ERROR:304 Authentication failed, check username and password";

					PostEventLog(DateTime.Now, ThreadBase.EventError, eHttpCallback.Message, eHttpCallback.ToString());

					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General,
							"HTTP Server", ipNumber + " " + eHttpCallback.Message);
					}
				}
			}
			else
			{
				// The admin password is accepted if either CheckPassword or CheckMD5Password
				// matches the stored admin hash.
				if (userName == "admin" &&
					(database.CheckPassword(password, ThreadBase.GlobalOptions.adminPasswordHash) ||
					 database.CheckMD5Password(password, ThreadBase.GlobalOptions.adminPasswordHash)))
				{
					// The admin record is fetched with an empty password, since the password was
					// already checked against the global hash.
					userInfoRecord = database.GetLoginUserInfo(userName, "");
					if (userInfoRecord != null)
					{
						userId = userInfoRecord.recordId.ToString();
						authenticationType = AuthenticationType.UserNamePassword;
					}
					else
					{
						responseString = "ERROR:304 Authentication failed, check username and password";
					}
				}
				else if (multiUser && userName != "admin")
				{
					userInfoRecord = database.GetLoginUserInfo(userName, password);

					if (userInfoRecord != null)
					{
						userId = userInfoRecord.recordId.ToString();
						authenticationType = AuthenticationType.UserNamePassword;
					}
					else
					{
						responseString = "ERROR:304 Authentication failed, check username and password";
					}
				}
				else
				{
					responseString = "ERROR:304 Authentication failed, check username and password";
				}

				if (authenticationType == AuthenticationType.None)
				{
					// Guest login needs an empty user name and guest enabled in the connector; any
					// non-empty name that failed stays a failure.
					if (userName == "" && connectorConfiguration.connectorInfo.httpServerGuestEnabled)
					{
						authenticationType = AuthenticationType.Guest;
						// Guest callers share guestId, which handlers use to scope or refuse their
						// requests.
						userId = guestId;
					}
					else if (userName == "")
					{
						responseString = "ERROR:303 Guest login not available";
					}
					else
					{
						responseString = "ERROR:304 Authentication failed, check username and password";
					}
				}
			}
			
			return authenticationType;
		}
        #endregion

        #region GetApiApiResponseString

        /// <summary>
        /// Replaces any "OK:" or "ERROR:" text with the configured fixed OK or error response when
        /// that setting is non-empty. STATUS:, GATEWAY: and XML replies always pass through
        /// unchanged. For example, "ERROR:304 ..." with a configured error response "FAIL" returns
        /// "FAIL".
        /// </summary>
        private string GetApiResponseString(string responseString)
		{
			string returnResponseString = responseString;

			try
			{
				if (responseString.StartsWith("OK:"))
				{
					if (connectorConfiguration.connectorInfo.httpServerApiOkResponse != "")
					{
						returnResponseString = connectorConfiguration.connectorInfo.httpServerApiOkResponse;
					}
				}
				else if (responseString.StartsWith("ERROR:"))
				{
					if (connectorConfiguration.connectorInfo.httpServerApiErrorResponse != "")
					{
						returnResponseString = connectorConfiguration.connectorInfo.httpServerApiErrorResponse;
					}
				}
			}
			catch
			{
				// If reading the response or configuration throws, the original text is returned
				// as it was.
				returnResponseString = responseString;
			}
			
			return returnResponseString;
		}
        #endregion

        #region Delegates

        /// <summary>
        /// A parameterless delegate returning bool.
        /// </summary>
        private delegate bool SendMessageInToHttpServerDelegate();

        #endregion
    }
}
