/*
 * Handles three XML requests from the web client and builds each XML reply by hand: logging in or
 * out, fetching the logged-in user's statistics, and submitting messages to send. Each handler
 * reads the whole request body as UTF-8, optionally writes it to the trace log, and scans it by
 * element name with an XmlTextReader. A login id obtained from XmlLogin is what XmlGetUserInfo and
 * XmlSendMessages later pass to database.GetLogin to find the user record. Access rights in every
 * handler come from connectorConfiguration and depend on whether multiUser is set and, if it is,
 * on the user's type. XmlSendMessages turns each requested message into queued outgoing messages
 * plus database records, using GetStringFromMessageTemplate when only a template is given.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Xml;
using HttpServer;

namespace WebConnector
{
	/// <summary>
	/// Web Connector. HTTP server
	/// connector plugin.
	/// </summary>
	public partial class WebConnector : Weldador.ConnectorPluginThread
	{
		/// <summary>
		/// Handle a login or logout request of the web client.
		/// </summary>
		/// <returns>XML response.</returns>
		private string XmlLogin(HttpServer.IHttpRequest httpListenerRequest)
		{
			// Returned as is when any exception is thrown below; unlike the other replies, this
			// string is not XML.
			string s = "ERROR:310 Invalid XML format";
			// These start with the same values the authentication-failed branch assigns again, so
			// that reply does not depend on where the values were set.
			string errorCode = "304", errorText = "Authentication failed";
			try
			{
				// The whole body is read into a string first, because the same text is both traced
				// and parsed.
				StreamReader x = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				string xmlSettings = x.ReadToEnd();
				if (TraceLogEnabled == true)
				{
					// The regex replaces the content of every password element with three
					// asterisks before tracing, so clear-text passwords never reach the trace log;
					// the case-insensitive, single-line options also catch mixed-case tags and
					// values that span lines.
					SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.Receive, "HTTP Server", 
						httpListenerRequest.RemoteEndPoint.Address.ToString() + " " +
						Regex.Replace(xmlSettings, "(<password\\b[^>]*>).*?(</password>)", "$1***$2", RegexOptions.IgnoreCase | RegexOptions.Singleline));
				}

				// The password defaults to an empty string rather than null, so it has a value
				// when the request has no password element.
				string userName = null, password = "", loginId = null;
				bool remember = false;
				bool logout = false;
				StringWriter sw;

				XmlTextReader rd = new XmlTextReader(new StringReader(xmlSettings));
				// Setting XmlResolver to null stops the reader from resolving external resources
				// referenced by the request.
				rd.XmlResolver = null;
				while (rd.Read() == true)
				{
					// Elements are matched by lower-cased name at any depth, so tag case does not
					// matter and a repeated element keeps the text of its last occurrence.
					if (rd.Name.ToLowerInvariant() == "username")
					{
						userName = rd.ReadString();
					}
					if (rd.Name.ToLowerInvariant() == "password")
					{
						password = rd.ReadString();
					}
					if (rd.Name.ToLowerInvariant() == "rememberme")
					{
						remember = (rd.ReadString() == "1");
					}
					if (rd.Name.ToLowerInvariant() == "loginid")
					{
						loginId = rd.ReadString();
					}
					if (rd.Name.ToLowerInvariant() == "logout")
					{
						logout = (rd.ReadString() == "1");
					}
				}
				// A logout needs both logout set to 1 and a non-empty login id; a logout request
				// without a login id is handled like a login attempt.
				if ((logout == true) && (loginId != null) && (loginId != ""))
				{
					//
					// Logout, remove previous login
					//
					database.RemoveLogin(loginId);

					// The logout reply has a LoginResult root, unlike the Response root of the
					// other replies.
					sw = new StringWriter();
					XmlTextWriter xml = new XmlTextWriter(sw);
					xml.Formatting = Formatting.Indented;

					xml.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
					xml.WriteStartElement("LoginResult");
					xml.WriteElementString("Logout", "1");
					xml.WriteEndElement();
					xml.Close();
				}
				else
				{
					// An existing login id is tried first, so a client that still holds a valid id
					// is answered from that record without credentials.
					Database.UserRecord userRecord = null;

					if ((loginId != null) && (loginId != ""))
					{
						userRecord = database.GetLogin(loginId);
					}
					// In single-user mode any supplied user name is replaced with admin, so only
					// the admin password matters.
					if (multiUser == false)
					{
						userName = "admin";
					}
					// A new login is created only when the login id did not resolve and a user
					// name is known; with no user name and no valid id, the reply is
					// authentication failed.
					if ((userRecord == null) && (userName != null))
					{
						if (userName == "admin")
						{
							// The admin password is checked here against the global admin hash
							// under two schemes, so either kind of stored hash is accepted.
							if ((database.CheckPassword(password, GlobalOptions.adminPasswordHash) == true) ||
								(database.CheckMD5Password(password, GlobalOptions.adminPasswordHash) == true))
							{
								// After a successful admin check the password passed on to
								// AddLogin is emptied; after a failed check a fixed text replaces
								// it.
								password = "";
							}
							else
							{
								//
								// Return password error if username = admin 
								//
								password = "wrong password";
							}
						}
						// The last argument allows concurrent logins only in multi-user mode with
						// the concurrent-login option enabled.
						userRecord = database.AddLogin(userName, password, remember, 
							((multiUser == true) && (connectorConfiguration.connectorInfo.usersAllowConcurrentLogins == true)));
					}
					if (userRecord != null)
					{
						//
						// User found
						//
						bool manageUserList = false, manageContactList = false, accessServerStatus = false, managePrivateContactList = false, sendEnabled = false;
						// The admin's full name always comes from the global options rather than
						// from the user record.
						if (userRecord.userInfo.userName == "admin")
						{
							userRecord.userInfo.fullName = GlobalOptions.adminFullName;
						}

						// In multi-user mode the rights come from three sets of configuration
						// flags chosen by user type; any type other than Administrator or
						// Supervisor gets the normal-user set.
						if (multiUser == true)
						{
							if (userRecord.userInfo.userType == "Administrator")
							{
								// Users of the type "Administrator" have separate access rights for functions
								manageUserList = connectorConfiguration.connectorInfo.usersAdminManageUserList;
								manageContactList = connectorConfiguration.connectorInfo.usersAdminManageCommonContacts;
								managePrivateContactList = connectorConfiguration.connectorInfo.usersAdminManagePrivateContacts;
								accessServerStatus = connectorConfiguration.connectorInfo.usersAdminShowServerStatus;
								// Sending needs both the plugin-wide SendEnabled flag and the flag
								// for the user type, so either one can turn sending off.
								sendEnabled = (SendEnabled && connectorConfiguration.connectorInfo.usersAdminSendEnabled);
							}
							else if (userRecord.userInfo.userType == "Supervisor")
							{
								// Users of the type "Supervisor" have separate access rights for functions
								manageUserList = connectorConfiguration.connectorInfo.usersSuperManageUserList;
								manageContactList = connectorConfiguration.connectorInfo.usersSuperManageCommonContacts;
								managePrivateContactList = connectorConfiguration.connectorInfo.usersSuperManagePrivateContacts;
								accessServerStatus = connectorConfiguration.connectorInfo.usersSuperShowServerStatus;
								sendEnabled = (SendEnabled && connectorConfiguration.connectorInfo.usersSuperSendEnabled);
							}
							else
							{
								// Users of normal type have separate access rights for functions
								manageUserList = connectorConfiguration.connectorInfo.usersUserManageUserList;
								manageContactList = connectorConfiguration.connectorInfo.usersUserManageCommonContacts;
								managePrivateContactList = connectorConfiguration.connectorInfo.usersUserManagePrivateContacts;
								accessServerStatus = connectorConfiguration.connectorInfo.usersUserShowServerStatus;
								sendEnabled = (SendEnabled && connectorConfiguration.connectorInfo.usersUserSendEnabled);
							}
						}
						else
						{
							// Single-user rights are fixed: no user-list or common-contact
							// management, but private contacts, server status and sending as far
							// as SendEnabled allows.
							manageUserList = false;
							manageContactList = false;
							managePrivateContactList = true;
							accessServerStatus = true;
							sendEnabled = SendEnabled;
						}
						// Each right is written as 1 or 0 so the client can enable its features
						// from this reply alone.
						sw = new StringWriter();
						XmlTextWriter xml = new XmlTextWriter(sw);
						xml.Formatting = Formatting.Indented;

						xml.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
						xml.WriteStartElement("Response");
						xml.WriteElementString("LoginId", userRecord.userInfo.loginId);
						xml.WriteElementString("UserName", userRecord.userInfo.userName);
						xml.WriteElementString("FullName", userRecord.userInfo.fullName);
						xml.WriteElementString("UserType", userRecord.userInfo.userType);
						xml.WriteElementString("Notes", userRecord.userInfo.notes);
						xml.WriteElementString("MultiUser", multiUser ? "1" : "0");
						xml.WriteElementString("ManageUserList", manageUserList ? "1" : "0");
						xml.WriteElementString("ManageCommonContactList", manageContactList ? "1" : "0");
						xml.WriteElementString("ManagePrivateContactList", managePrivateContactList ? "1" : "0");
						xml.WriteElementString("AccessToServerStatus", accessServerStatus ? "1" : "0");
						xml.WriteElementString("SendEnabled", sendEnabled ? "1" : "0");
						// RememberMe is written only when the stored record has it set; otherwise
						// the element is left out rather than written as 0.
						if (userRecord.userInfo.remember == true)
						{
							xml.WriteElementString("RememberMe", "1");
						}
						xml.WriteEndElement();
						xml.Close();
					}
					else
					{
						// Reached when neither the login id nor AddLogin produced a user record;
						// MultiUser is still sent so the client knows which login form applies.
						errorCode = "304";
						errorText = "Authentication failed";
						sw = new StringWriter();
						XmlTextWriter xml = new XmlTextWriter(sw);
						xml.Formatting = Formatting.Indented;

						xml.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
						xml.WriteStartElement("Response");
						xml.WriteElementString("MultiUser", multiUser ? "1" : "0");
						xml.WriteElementString("WebServerErrorCode", errorCode);
						xml.WriteElementString("WebServerErrorText", errorText);
						xml.WriteEndElement();
						xml.Close();
					}
				}
				// Every branch above assigns sw before this point, so the reply is whichever XML
				// document that branch built.
				s = sw.ToString();
			}
			catch (Exception x)
			{
				// The exception is logged as an event and the method falls through to return the
				// non-XML error text.
				PostEventLog(DateTime.Now, Weldador.ThreadBase.EventError, x.Message, x.ToString());
			}
			return (s);
		}


		/// <summary>
		/// Looks up the login id and copies every child of the UserStatistics element in the user's
		/// stored statistics XML into the reply, followed by hashes and gateway status. For
		/// example, stored statistics of
		/// &lt;UserStatistics&gt;&lt;Sent&gt;5&lt;/Sent&gt;&lt;/UserStatistics&gt; put
		/// &lt;Sent&gt;5&lt;/Sent&gt; into the Response. An unknown login id yields error 305.
		/// </summary>
		private string XmlGetUserInfo(HttpServer.IHttpRequest httpListenerRequest)
		{
			string s = "ERROR:310 Invalid XML format";
			try
			{
				StreamReader x = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				string xmlSettings = x.ReadToEnd();
				if (TraceLogEnabled == true)
				{
					SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.Receive, "HTTP Server",
						httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + xmlSettings);
				}

				string loginId = null;
				StringWriter sw;
				// Only the loginid element is read; like the login handler it matches at any
				// depth, and the last occurrence wins.
				XmlTextReader rd = new XmlTextReader(new StringReader(xmlSettings));
				rd.XmlResolver = null;
				while (rd.Read() == true)
				{
					if (rd.Name.ToLowerInvariant() == "loginid")
					{
						loginId = rd.ReadString();
					}
				}
				// The login id is passed on even when the request had no loginid element and it is
				// still null.
				Database.UserRecord userRecord = database.GetLogin(loginId);
				if (userRecord != null)
				{
					sw = new StringWriter();
					XmlTextWriter xml = new XmlTextWriter(sw);
					xml.Formatting = Formatting.Indented;

					xml.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
					xml.WriteStartElement("Response");
					XmlTextReader rd2;
					// The statistics are stored as XML text in the user record and are parsed
					// again on every request.
					rd2 = new XmlTextReader(new StringReader(userRecord.userInfo.statistics));
					while (rd2.Read() == true)
					{
						if (rd2.Name.ToLowerInvariant() == "userstatistics")
						{
							// The depth of the UserStatistics start tag is saved; reading stops
							// when its end tag brings the reader back to that depth.
							int depth = rd2.Depth;
							rd2.Read();
							while (rd2.Depth != depth)
							{
								// Text and whitespace nodes have an empty name and are skipped, so
								// only named child elements are copied, under their own names.
								if (rd2.Name != "")
								{
									xml.WriteElementString(rd2.Name, rd2.ReadString());
								}
								rd2.Read();
							}
						}
					}
					// The hashes let the client compare against its cached contact list, user list
					// and server status.
					xml.WriteElementString("CommonContactListHash", publicContactListHash);
					xml.WriteElementString("GatewayStatus", GatewayStatus);
					xml.WriteElementString("UserListHash", userListHash);
					xml.WriteElementString("ServerStatusHash", ServerStatusHash);
					xml.WriteEndElement();
					xml.Close();
				}
				else
				{
					sw = new StringWriter();
					XmlTextWriter xml = new XmlTextWriter(sw);
					xml.Formatting = Formatting.Indented;

					xml.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
					xml.WriteStartElement("Response");
					// Error 305 is also what XmlSendMessages returns for an unknown login id.
					xml.WriteElementString("WebServerErrorCode", "305");
					xml.WriteElementString("WebServerErrorText", "Invalid login id");
					xml.WriteEndElement();
					xml.Close();
				}
				s = sw.ToString();
			}
			catch (Exception x)
			{
				PostEventLog(DateTime.Now, Weldador.ThreadBase.EventError, x.Message, x.ToString());
			}
			return (s);
		}



		/// <summary>
		/// Send the messages of a web client request.
		/// </summary>
		/// <returns>XML response.</returns>
		private string XmlSendMessages(HttpServer.IHttpRequest httpListenerRequest)
		{
			// Handles a batch of SendMessage elements for one logged-in user. Recipients are
			// resolved to numbers, blocked numbers become rejected records, the rest pass the HTTP
			// callback and whitelist before PostMessageOut, and the reply lists one MessageId per
			// queued or blocked message.
			string s = "ERROR:310 Invalid XML format";
			// Outgoing messages from every SendMessage element are collected here first and
			// processed in a second pass, after all recipients have been resolved.
			ArrayList moArray = new ArrayList();
			ArrayList smshArray = new ArrayList();
			try
			{
				StreamReader x = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				string xmlSettings = x.ReadToEnd();
				if (TraceLogEnabled == true)
				{
					SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.Receive, "HTTP Server",
						httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + xmlSettings);
				}
			
				Weldador.PluginThread.MessageOutInfo mo;
				ArrayList sendMessageResult = new ArrayList();
                XmlSendMessageRecord xmlSendMessage;
                ArrayList list = new ArrayList();
				ArrayList sendMessageQueueRejected = new ArrayList();
				ArrayList contactNameList = new ArrayList();
				ArrayList contactList = new ArrayList();
				ArrayList notValidContacts = new ArrayList();
				ArrayList blockList = new ArrayList();
				Hashtable controlList = new Hashtable();
				string userId = "", userIndex = "";
				StringWriter sw2;
				XmlTextReader rd = new XmlTextReader(new StringReader(xmlSettings));
				rd.XmlResolver = null;

				// The Request element supplies the login id, and each SendMessage element supplies
				// one message record.
				while (rd.Read() == true)
				{
					// Inside Request only loginid is read, until the reader returns to the Request
					// depth.
					if (rd.Name.ToLowerInvariant() == "request")
					{
						int depth = rd.Depth;
						rd.Read();
						while (rd.Depth != depth)
						{
							if (rd.Name.ToLowerInvariant() == "loginid")
							{
								userId = rd.ReadString();
							}
							rd.Read();
						}
					}

					// Unlike the other names, SendMessage is compared case-sensitively.
					if (rd.Name == "SendMessage")
					{
						xmlSendMessage = new XmlSendMessageRecord();
						int depth = rd.Depth;
						rd.Read();
						while ((rd.Depth != depth) && (rd.EOF == false))
						{
							if (rd.Name.ToLowerInvariant() == "index")
							{
								xmlSendMessage.index = rd.ReadString();
							}
							if (rd.Name.ToLowerInvariant() == "to")
							{
								xmlSendMessage.to = rd.ReadString();
							}
							if (rd.Name.ToLowerInvariant() == "from")
							{
								xmlSendMessage.from = rd.ReadString();
							}
							if (rd.Name.ToLowerInvariant() == "message")
							{
								xmlSendMessage.message = rd.ReadString();
							}
							if (rd.Name.ToLowerInvariant() == "messagetemplate")
							{
								xmlSendMessage.messageTemplate = rd.ReadString();
							}
							if (rd.Name.ToLowerInvariant() == "messagetype")
							{
								xmlSendMessage.messageType = rd.ReadString();
							}
							if (rd.Name.ToLowerInvariant() == "gateway")
							{
								xmlSendMessage.gateway = rd.ReadString();
							}
							if (rd.Name.ToLowerInvariant() == "priority")
							{
								// A priority that is not a valid 64-bit integer is ignored, so the
								// record keeps its default priority.
								try
								{
									xmlSendMessage.priority = Convert.ToInt64(rd.ReadString());
								}
								catch
								{
								}
							}
							rd.Read();
						}
						// Each SendMessage adds one record, so the list keeps the request's order.
						list.Add(xmlSendMessage);
					}
				}
				// usersSendMessage records only that the login id resolved to a user record;
				// usersSendEnabled holds the per-type send right.
				Database.UserRecord userRecord = null;
				bool usersSendMessage = false, privateContact = false, multiUserList = false, blockUnknownNumbers = false, usersSendEnabled = false;
				// An empty login id skips the lookup and ends in error 305.
				if (userId != "")
				{
					userRecord = database.GetLogin(userId);
					if (userRecord != null)
					{
						usersSendMessage = true;
						userIndex = userRecord.userInfo.recordId.ToString();
					}
				}
				// Rights are read only for a resolved user, because the user type is needed to
				// pick the flags.
				if ((usersSendMessage == true))
				{
					if (multiUser == true)
					{
						multiUserList = true;
						if (userRecord.userInfo.userType == "Administrator")
						{
							// Users of the type "Administrator" have separate access rights for functions
							privateContact = connectorConfiguration.connectorInfo.usersAdminManagePrivateContacts;
							// blockUnknownNumbers decides whether numbers not found in the user's
							// contacts are still sent or rejected.
							blockUnknownNumbers = connectorConfiguration.connectorInfo.usersAdminBlockUnknownNumbers;
							usersSendEnabled = connectorConfiguration.connectorInfo.usersAdminSendEnabled;
						}
						else if (userRecord.userInfo.userType == "Supervisor")
						{
							// Users of the type "Supervisor" have separate access rights for functions
							privateContact = connectorConfiguration.connectorInfo.usersSuperManagePrivateContacts;
							blockUnknownNumbers = connectorConfiguration.connectorInfo.usersSuperBlockUnknownNumbers;
							usersSendEnabled = connectorConfiguration.connectorInfo.usersSuperSendEnabled;
						}
						else
						{
							// Users of normal type have separate access rights for functions
							privateContact = connectorConfiguration.connectorInfo.usersUserManagePrivateContacts;
							blockUnknownNumbers = connectorConfiguration.connectorInfo.usersUserBlockUnknownNumbers;
							usersSendEnabled = connectorConfiguration.connectorInfo.usersUserSendEnabled;
						}
					}
					else
					{
						// single user, no login
						privateContact = true;
						// Single-user mode uses private contacts, does not block unknown numbers
						// and always allows sending.
						multiUserList = false;
						blockUnknownNumbers = false;
						usersSendEnabled = true;
					}
				}
				// The plugin-wide SendEnabled flag is not consulted here; only the per-type flag
				// is.
				if ((usersSendMessage == true) && (usersSendEnabled != false))
				{
					foreach (XmlSendMessageRecord x2 in list)
					{
						// These lists are per message, so they are cleared before each SendMessage
						// record is resolved.
						contactNameList.Clear();
						notValidContacts.Clear();
						contactList.Clear();
						blockList.Clear();

						// Remove break lines from to address
						x2.to = x2.to.Replace("\r", "").Replace("\n", "");
						// The to field is a comma-separated list whose entries are contact
						// references or plain numbers.
						string[] toSplitted = x2.to.Split(',');
						for (int i = 0; i < toSplitted.Length; i++)
						{
							// Extract email address from headers within brackets
							int from1 = toSplitted[i].LastIndexOf('<');
							int to1 = toSplitted[i].LastIndexOf('>');
							string toSplittedTrimmed;
							if ((from1 != -1) && (to1 != -1) && (to1 > from1))
							{
								toSplittedTrimmed = toSplitted[i].Substring(from1 + 1, to1 - from1 - 1).Trim();
							}
							else
							{
								toSplittedTrimmed = toSplitted[i].Trim();
							}

							// An entry containing a colon is kept only when its prefix is contact,
							// and only the part after the first colon is used; entries with any
							// other prefix are dropped.
							if (toSplittedTrimmed.IndexOf(':') >= 0)
							{
								// Check if "CONTACT:"
								string[] splitted = toSplittedTrimmed.Split(':');
								// For example, "contact:Sales" adds Sales to the name list.
								if (splitted[0].Trim().ToLowerInvariant() == "contact")
								{
									// ok, it is probalby a contact: found
									contactNameList.Add(splitted[1].Trim());
								}
							}
							else
							{
								// Entries without a colon are wrapped as contact records holding
								// only the number, so they can be matched against the contact list
								// below.
								Database.ContactRecord xx3 = new Database.ContactRecord();
								xx3.number = toSplittedTrimmed;
								notValidContacts.Add(xx3);
							}
						}

						// Contact names are turned into contact records, from private or shared
						// lists as the rights allow.
						if (contactNameList.Count > 0)
						{
							// Contacts has been found, retrieve the numbers if any
							contactList.AddRange(database.GetSendList(userIndex, contactNameList, null, privateContact, multiUserList));
						}

						// The duplicate-check table is cleared per SendMessage record, so
						// duplicates are removed within one message but not across messages.
						controlList.Clear();
						if ((notValidContacts.Count > 0))
						{
							// Not valid contacts has been found, check if we have any number in the message list
							contactList.AddRange(database.GetValidNumberListFromContacts(userIndex, notValidContacts, ref blockList, privateContact, multiUserList));
							// GetValidNumberListFromContacts fills blockList through the ref
							// argument; when unknown numbers are not blocked, those entries move
							// to the send list and nothing remains blocked.
							if (blockUnknownNumbers == false)
							{
								// To numbers not allowed
								contactList.AddRange(blockList);
								blockList.Clear();
							}

							// Each remaining blocked number is converted with the gateway number
							// template before the duplicate check, so it is compared in the same
							// form as numbers that are sent.
							foreach (Database.ContactRecord xx3 in blockList)
							{
								// Convert to number from Gateway number template
								xx3.number = Weldador.PluginThread.GetToAddressFromTemplate(connectorConfiguration.connectorInfo.numberTemplate, xx3.number.Trim());

								if (controlList.ContainsKey(xx3.number.ToLowerInvariant()) == false)
								{
									controlList.Add(xx3.number.ToLowerInvariant(), xx3.number); // to number
									ResponseRecord rr = new ResponseRecord();
									rr.userIndex = x2.index;
									// A blocked number still gets its own message id in the reply,
									// so the client can see that it was rejected.
									rr.messageGuid = Guid.NewGuid().ToString().ToLowerInvariant();
									sendMessageResult.Add(rr);

									Database.MessageOutRecord mx = new Database.MessageOutRecord();
									mx.to = xx3.number.Trim();
									mx.from = x2.from;
									if (x2.message.Length > 0)
									{
										mx.message = x2.message;
									}
									else
									{
										mx.message = GetStringFromMessageTemplate(x2.messageTemplate, xx3);
									}
									mx.messageType = x2.messageType;

									mx.messageGuid = rr.messageGuid;
									// Status 300 with the number-blocked text marks the record as
									// rejected; it is stored with the queued records further down.
									mx.statusCode = 300;
									mx.statusText = Resources.GetString("Error.NumberBlocked");
									mx.userId = userIndex;
									mx.userInfo = mx.messageGuid;
									mx.userIndex = x2.index;
									sendMessageQueueRejected.Add(mx);
								}
							}
						}

						foreach (Database.ContactRecord xx3 in contactList)
						{
							// A contact's number field can hold several numbers separated by
							// semicolons or commas, and each one becomes a separate outgoing
							// message.
							string[] xx3String = xx3.number.Trim().Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);

							foreach (string s1 in xx3String)
							{
								// Each number is passed through the gateway number template, then
								// trimmed and lower-cased only for the duplicate key.
								string toNumber = Weldador.PluginThread.GetToAddressFromTemplate(connectorConfiguration.connectorInfo.numberTemplate, s1.Trim());

								if (controlList.ContainsKey(toNumber.ToLowerInvariant().Trim()) == false)
								{
									controlList.Add(toNumber.ToLowerInvariant().Trim(), xx3.number); // to number

									mo = new Weldador.PluginThread.MessageOutInfo();

									mo.to = toNumber.Trim();
									StringWriter sw = new StringWriter();
									XmlTextWriter xml = new XmlTextWriter(sw);

									xml.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
									xml.WriteStartElement("UserInfo");
									xml.WriteElementString("UserIndex", x2.index);
									// A record id of -1 marks a contact built from a plain number,
									// so the contact id and name are left out of the user info.
									if (xx3.recordId != -1)
									{
										xml.WriteElementString("ContactId", xx3.recordId.ToString());
										xml.WriteElementString("ContactName", xx3.name);
									}
									xml.WriteEndElement();
									xml.Close();

									mo.userInfo = sw.ToString();
									mo.userIndex = x2.index;
									mo.from = x2.from;
									// An explicit message text takes precedence; the template is
									// filled per contact only when the message is empty.
									if (x2.message.Length > 0)
									{
										mo.message = x2.message;
									}
									else
									{
										mo.message = GetStringFromMessageTemplate(x2.messageTemplate, xx3);
									}
									mo.gateway = x2.gateway;
									// The request's message type wins; an empty one falls back to
									// the contact's own type.
									if (x2.messageType.Length != 0)
									{
										mo.messageType = x2.messageType;
									}
									else
									{
										mo.messageType = xx3.messageType;
									}
									// A non-zero configured default priority overrides the
									// request; zero means the request's priority is used.
									if (connectorConfiguration.connectorInfo.defaultWebAppPriority == 0)
									{
										mo.priority = x2.priority;
									}
									else
									{
										mo.priority = connectorConfiguration.connectorInfo.defaultWebAppPriority;
									}
									moArray.Add(mo);
								}
							}
						}
					}
					// Second pass: each collected message goes through the HTTP callback and the
					// whitelist, and is then either queued or dropped.
					foreach (Weldador.PluginThread.MessageOutInfo m7 in moArray)
					{
						// An empty from address is filled with the user's name.
						if ((m7.from == "") && (userRecord != null) && (userRecord.userInfo != null))
						{
							// Web client does not have from address, must be with one
                            m7.from = userRecord.userInfo.userName;
						}
						m7.userId = userIndex;
						// Line endings are normalized to CRLF. Converting CRLF and CR to LF first
						// keeps CRLF from becoming CR CR LF; for example a LF b CR c CR LF d ends
						// up with CRLF between every part.
						m7.message = m7.message.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
                        // Sending is allowed without a callback unless the connector option and
                        // both global callback options are all enabled; only then does the
                        // callback decide.
                        bool usersSend = ((connectorConfiguration.connectorInfo.enableHttpCallBacks == false) ||
                            (GlobalOptions.httpCallbacksEnabled == false) ||
                            (GlobalOptions.httpCallBacksPostMessageOut == false));
                        string userInfo;

                        if (usersSend == false)
						{
							// userInfo and userId are saved and put back after the callback, so
							// whatever the callback leaves in those fields is discarded.
							userInfo = m7.userInfo;
							userIndex = m7.userId;
							usersSend = httpCallback.SendMessageOutCallback(this.moduleName, m7, httpListenerRequest.RemoteEndPoint.Address.ToString(), 
								GlobalOptions.httpCallBacksMessageOutResponse, true);
							m7.userInfo = userInfo;
							m7.userId = userIndex;

							if ((TraceLogEnabled == true) && (m7.httpCallbackInfo != ""))
							{
								SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "HTTP Server", m7.httpCallbackInfo);
								SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "HTTP Server", "    query:     " + m7.httpCallbackQuery);
								SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "HTTP Server", "    result:    " + 
									m7.httpCallbackResult);
								SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "HTTP Server", "    action:    " +
                                    ((usersSend ? "message accepted" : "message blocked")));
							}
							// The event text states accepted or blocked according to the
							// configured response setting for a failed callback.
							if (m7.httpCallbackException != null)
							{
								string eventText = "HTTP callback 'message_out' failed, " +
									(GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");
								PostEventLog(DateTime.Now, Weldador.ThreadBase.EventError, eventText, m7.httpCallbackException.ToString());
								if (TraceLogEnabled == true)
								{
									SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "HTTP Server", "    exception: " +
										eventText + " " + m7.httpCallbackException.Message);
								}
							}
						}
						// The whitelist is checked only when one is configured and the message is
						// still allowed; a number that fails is logged and not sent.
						if ((usersSend != false) && (connectorConfiguration.connectorInfo.numberWhitelist.Length > 0))
						{
							//
							// Whitelist check
							//
							usersSend = Weldador.BlackWhiteList.CheckWhiteList(m7.to, connectorConfiguration.connectorInfo.numberWhitelist);
							if (usersSend == false)
							{
								PostEventLog(DateTime.Now, Weldador.ThreadBase.EventWarning, 
									string.Format(Resources.GetString("InvalidDestinationNumber"), m7.to), "");
								SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "HTTP Server", 
									string.Format(Resources.GetString("InvalidDestinationNumber"), m7.to));
							}
						}
						// Messages blocked by the callback or the whitelist get no message id and
						// are not counted in the reply.
						if (usersSend != false)
						{
							// The contact user info is kept for the database record, because the
							// message itself carries the new GUID as its userInfo when posted.
							userInfo = m7.userInfo;

							ResponseRecord rr = new ResponseRecord();
							rr.userIndex = m7.userIndex;
							rr.messageGuid = Guid.NewGuid().ToString().ToLowerInvariant();
							sendMessageResult.Add(rr);

							if ((m7.from == "") && (userRecord != null) && (userRecord.userInfo != null))
							{
                                // This is done again here because the HTTP callback may have run
                                // between the first fill and posting.
                                m7.from = userRecord.userInfo.userName;
							}

							// The GUID links the posted message, the database record and the
							// MessageId returned to the client.
							m7.userInfo = rr.messageGuid;
							m7.userId = userIndex;
                            m7.message = m7.message.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
                            PostMessageOut(m7);

							Database.MessageOutRecord mx = new Database.MessageOutRecord();
							mx.to = m7.to;
							mx.from = m7.from;
							if ((mx.from == "") && (userRecord != null) && (userRecord.userInfo != null))
							{
                                mx.from = userRecord.userInfo.userName;
							}
							mx.message = m7.message;
							mx.messageType = m7.messageType;
							mx.messageGuid = rr.messageGuid;
							// Status 100 with the in-queue text marks a message that has been
							// handed to PostMessageOut.
							mx.statusCode = 100;
							mx.statusText = Resources.GetString("Status.MessageInSendQueue");
							mx.userId = userIndex;
							mx.userInfo = userInfo;
							sendMessageQueueRejected.Add(mx);

							// When replies to users are enabled, a history record ties the
							// destination number to the sending user's record id.
							if (connectorConfiguration.connectorInfo.messageInReplyToUserEnabled == true)
							{
								//
								// Add to SendSMSHistory
								//
								StringWriter sw = new StringWriter();
								XmlTextWriter xml = new XmlTextWriter(sw);
								xml.Formatting = Formatting.Indented;

								xml.WriteStartElement("UserInfo");
								xml.WriteElementString("UserId", userIndex);
								xml.WriteEndElement();
								xml.Close();

								//
								// Create a SendSMSHistory record
								//
								Database.SendSMSHistoryRecord r2 = new Database.SendSMSHistoryRecord();
								// The record id is taken from userRecord, which is always set here
								// because sending needs a resolved login.
								r2.userId = userRecord.userInfo.recordId;
								r2.to = m7.to;
								r2.userInfo = sw.ToString();
								smshArray.Add(r2);
							}
						}
					}
					// Queued and rejected records are stored in one call; a failure is logged
					// without changing the reply, which was already settled by the posted
					// messages.
					try
					{
						if (sendMessageQueueRejected.Count > 0)
						{
							database.AddMessageOutRecordList(sendMessageQueueRejected);
						}
					}
					catch (Exception ex)
					{
						PostEventLog(DateTime.Now, Weldador.ThreadBase.EventError, ex.Message, ex.ToString());
					}
					if (smshArray.Count > 0)
					{
						// The cutoff passed with the history records is now minus the configured
						// reply-expiry time span.
						database.AddSendSMSHistoryRecordList(smshArray, DateTime.Now.Subtract(connectorConfiguration.connectorInfo.messageInReplyToUserExpiresTimeSpan));
					}
					sw2 = new StringWriter();
					XmlTextWriter xml2 = new XmlTextWriter(sw2);
					xml2.Formatting = Formatting.Indented;

					xml2.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
					xml2.WriteStartElement("Response");
					// MessageCount counts queued and number-blocked records together, which
					// matches the number of MessageResult elements.
					xml2.WriteElementString("MessageCount", sendMessageQueueRejected.Count.ToString());
					foreach (ResponseRecord p2 in sendMessageResult)
					{
						xml2.WriteStartElement("MessageResult");
						// The Index element echoes the client's own index for a message and is
						// left out when the client sent none.
						if (p2.userIndex != "")
						{
							xml2.WriteElementString("Index", p2.userIndex);
						}
						xml2.WriteElementString("MessageId", p2.messageGuid);
						xml2.WriteEndElement();
					}
					xml2.WriteEndElement();
					xml2.Close();
				}
				else
				{
					sw2 = new StringWriter();
					XmlTextWriter xml5 = new XmlTextWriter(sw2);
					xml5.Formatting = Formatting.Indented;

					xml5.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
					xml5.WriteStartElement("Response");
					// Error 305 means the login id did not resolve; 306 means the login is valid
					// but its user type may not send.
					if (usersSendMessage == false)
					{
						xml5.WriteElementString("WebServerErrorCode", "305");
						xml5.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						xml5.WriteElementString("WebServerErrorCode", "306");
						xml5.WriteElementString("WebServerErrorText", "Operation not allowed");
					}
					xml5.WriteEndElement();
					xml5.Close();
				}
				// Both branches assign sw2 before this point.
				s = sw2.ToString();
			}
			catch (Exception x)
			{
				// Any parse or processing error is logged, and the non-XML error text is returned.
				PostEventLog(DateTime.Now, Weldador.ThreadBase.EventError, x.Message, x.ToString());
			}
			return (s);
		}

		/// <summary>
		/// Fills a message template with contact fields by turning bracketed names into
		/// string.Format placeholders. For example, "Hi [first-name] {x}" becomes "Hi {1} {{x}}"
		/// and is formatted to "Hi Ann {x}" for a contact whose first name is Ann. Unknown
		/// bracketed names are left as they are.
		/// </summary>
		private string GetStringFromMessageTemplate(string messageTemplate, Database.ContactRecord contact)
		{
			string s = "";
			// change { to double, some % will be a date or time format
			s = messageTemplate.Replace("{", "{{");
			// Braces must be doubled before the placeholders are added, or literal braces in the
			// template would be read as format items.
			s = s.Replace("}", "}}");
			s = s.Replace("[name]", "{0}");
			s = s.Replace("[first-name]", "{1}");
			s = s.Replace("[last-name]", "{2}");
			s = s.Replace("[number]", "{3}");
			s = s.Replace("[field1]", "{4}");
			s = s.Replace("[field2]", "{5}");
			s = s.Replace("[field3]", "{6}");
			s = s.Replace("[field4]", "{7}");
			s = s.Replace("[field5]", "{8}");
			s = s.Replace("[time]", "{9}");
			s = s.Replace("[date]", "{10}");
			// The arguments are in placeholder order, 0 to 10; time and date are the current local
			// time, formatted with the global time and date formats.
			s = string.Format(s, contact.name, contact.firstName, contact.lastName, contact.number,
				contact.field1, contact.field2, contact.field3, contact.field4, contact.field5, 
				DateTime.Now.ToString(GlobalOptions.timeFormat), DateTime.Now.ToString(GlobalOptions.dateFormat));
			return (s);
		}
	}
}
