/*
 * Handles XML requests that arrive over HTTP: each handler reads the request body, finds the login
 * id, resolves it to a user through database.GetLogin, and then either reads or updates received
 * messages, sent messages or the user list. Every handler returns a complete XML string. It is
 * either a success document or a Response element with WebServerErrorCode 305 (login not resolved)
 * or 306 (login resolved but its user type is not allowed). Any exception is logged and the text
 * "ERROR:310 Invalid XML format" is returned instead. XmlEditUser replaces the shared userListHash
 * and, when multiUser is set, reloads userList and rewrites the user list file through
 * SaveUserListToFile. XmlRequestUserList then reports that hash and list.
 */
using System;
using System.Text;
using System.Collections;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using Weldador;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Data;
using System.Data.SQLite;

using HttpServer;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Net.Sockets;

namespace WebConnector
{
	public partial class WebConnector : ConnectorPluginThread
	{
		/// <summary>
		/// Return the messages received in XML format.
		/// </summary>
		/// <param name="httpListenerRequest">The HTTP request containing the XML.</param>
		/// <returns>Returns the messages received in XML format.</returns>
		private string XmlRequestReceivedMessages(IHttpRequest httpListenerRequest)
		{
			// This plain-text value is returned whenever anything in the try block throws,
			// including database errors, not only parse errors, because ret is assigned only on
			// the last line of the try.
			string ret = ("ERROR:310 Invalid XML format");

			try
			{
				string httpXmlRequestString;
				// The whole body is decoded as UTF-8 into one string, so it can be both
				// trace-logged and parsed.
				StreamReader responseReader = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				httpXmlRequestString = responseReader.ReadToEnd();

				// When tracing is on, the caller's IP address and the raw request body are written
				// to the trace log before parsing.
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + httpXmlRequestString);
				}

				XmlTextReader xmlReader = new XmlTextReader(new StringReader(httpXmlRequestString));
				// With DTD processing prohibited, a request containing a DOCTYPE makes Read throw
				// an XmlException, and the outer catch turns that into the ERROR:310 reply.
				xmlReader.DtdProcessing = DtdProcessing.Prohibit;
				string loginId = null;
				string userId = null;
				bool isLoginValid = false;
				int subTreeDepth;

				// Collects the paging request (page, limit, filter) and is passed by ref to the
				// database, which fills in the paging results written to the response header.
				Database.DatabasePageInfo pageInfo = new Database.DatabasePageInfo();

				// Request
				while (xmlReader.Read())
				{
					// The match on "Request" is case-sensitive, while the child names inside it
					// are compared in lower case. For example, <request> is ignored, but <LOGINID>
					// inside <Request> is accepted.
					if (xmlReader.Name == "Request")
					{
						// The depth of the Request start tag is remembered so the inner loop runs
						// over its descendants until the reader comes back to that depth, which is
						// the Request end tag.
						subTreeDepth = xmlReader.Depth;

						xmlReader.Read();

						while (xmlReader.Depth != subTreeDepth && !xmlReader.EOF)
						{
							// ReadString returns the element's text and leaves the reader on its
							// end tag. The Read at the bottom of the loop then moves on to the
							// next sibling.
							if (xmlReader.Name.ToLowerInvariant() == "loginid") loginId = xmlReader.ReadString();
							if (xmlReader.Name.ToLowerInvariant() == "page") pageInfo.page = xmlReader.ReadString();
							// The element name is matched as "pagelenght". A value that is not an
							// integer, such as "abc", throws inside Convert.ToInt32 and is
							// swallowed, so limit keeps whatever value DatabasePageInfo gave it.
							if (xmlReader.Name.ToLowerInvariant() == "pagelenght")
							{
								try
								{
									pageInfo.limit = Convert.ToInt32(xmlReader.ReadString());
								}
								catch{}
							}

							if (xmlReader.Name.ToLowerInvariant() == "filter") pageInfo.filter = xmlReader.ReadString();

							xmlReader.Read();
						}
					}
				}

				// A missing LoginId leaves loginId null, which passes this test, so GetLogin is
				// still called. Only an explicitly empty element skips the lookup and leaves
				// isLoginValid false.
				if (loginId != "")
				{
					Database.UserRecord loginUser = database.GetLogin(loginId);
					if (loginUser != null) 
					{
						isLoginValid = true;
						userId = loginUser.userInfo.recordId.ToString();
					}
				}

				StringWriter responseXmlWriter;

				if (isLoginValid)
				{
					pageInfo.userId = userId;
					// Only messages belonging to the logged-in user's record id are requested. The
					// header values below are read from pageInfo after this call, so they show
					// what the database layer stored there.
					ArrayList getMessagelist = database.GetMessageInPage(ref pageInfo);

					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					// The document is ReceivedMessages, containing one Response header element
					// followed by one Message element per record. The Message elements are
					// siblings of Response, not its children.
					xmlWriter.WriteStartElement("ReceivedMessages");
					xmlWriter.WriteStartElement("Response");

					xmlWriter.WriteElementString("CurrentPage", pageInfo.currentPage.ToString());
					xmlWriter.WriteElementString("FirstRecordId", pageInfo.firstRecordId.ToString());
					xmlWriter.WriteElementString("LastRecordId", pageInfo.lastRecordId.ToString());
					xmlWriter.WriteElementString("LastTableUpdate", pageInfo.lastTableUpdate);
					xmlWriter.WriteElementString("LastUpdateTime", pageInfo.lastUpdateTime.ToString());
					xmlWriter.WriteElementString("PageCount", pageInfo.pageCount.ToString());
					xmlWriter.WriteElementString("PageLength", pageInfo.limit.ToString());
					// RecordCount is the number of messages on this page, while TotalRecordCount
					// comes from pageInfo.recordCount. TotalUnreadCount is written from that same
					// recordCount field.
					xmlWriter.WriteElementString("RecordCount", getMessagelist.Count.ToString());
					xmlWriter.WriteElementString("TotalRecordCount", pageInfo.recordCount.ToString());
					xmlWriter.WriteElementString("TotalUnreadCount", pageInfo.recordCount.ToString());
					xmlWriter.WriteElementString("Limit", pageInfo.limit.ToString());

					xmlWriter.WriteEndElement();

					foreach (Database.MessageInRecord messageIn in getMessagelist)
					{
						xmlWriter.WriteStartElement("Message");
						xmlWriter.WriteElementString("RecordId", messageIn.recordId.ToString());
						// These text fields go through RemoveControlCharacters before being
						// written. MessagePartId, Gateway, SMSC and PDU are written without it.
						// XmlTextWriter escapes markup characters in every element value either
						// way.
						xmlWriter.WriteElementString("From", RemoveControlCharacters(messageIn.from));
						xmlWriter.WriteElementString("To", RemoveControlCharacters(messageIn.to));
						xmlWriter.WriteElementString("MessageText", RemoveControlCharacters(messageIn.message));
						xmlWriter.WriteElementString("MessageType", RemoveControlCharacters(messageIn.messageType));
						xmlWriter.WriteElementString("MessageId", RemoveControlCharacters(messageIn.messageGuid));
						xmlWriter.WriteElementString("MessagePartId", messageIn.messageId);
						xmlWriter.WriteElementString("MessagePart", messageIn.messagePart.ToString());
						xmlWriter.WriteElementString("ReceivedMessageParts", messageIn.receivedMessageParts.ToString());
						xmlWriter.WriteElementString("TotalMessageParts", messageIn.totalMessageParts.ToString());
						// Each time is written twice: once as a fixed 14-digit year-to-second
						// stamp for machines, and once in the configured
						// GlobalOptions.dateTimeFormat for display.
						xmlWriter.WriteElementString("SendTime", messageIn.sendTime.ToString("yyyyMMddHHmmss"));
						xmlWriter.WriteElementString("ReceiveTime", messageIn.receiveTime.ToString("yyyyMMddHHmmss"));
						xmlWriter.WriteElementString("FormatedSendTime", messageIn.sendTime.ToString(GlobalOptions.dateTimeFormat));
						xmlWriter.WriteElementString("FormatedReceiveTime", messageIn.receiveTime.ToString(GlobalOptions.dateTimeFormat));
						xmlWriter.WriteElementString("Gateway", messageIn.gatewayName);
						xmlWriter.WriteElementString("SMSC", messageIn.smsc);
						xmlWriter.WriteElementString("PDU", messageIn.pdu);
						xmlWriter.WriteElementString("IsRead", (messageIn.isRead) ? "1":"0");
						xmlWriter.WriteElementString("IsDeleted", (messageIn.isDeleted) ? "1":"0");

						// The stored userInfo XML is parsed with a second reader, and only its
						// ContactName child is copied into the Message. A malformed userInfo
						// string is swallowed by the inner catch, so the Message element is still
						// closed and the other messages are still written.
						try
						{
							// Add user information from xml string.
							if (messageIn.userInfo != "")
							{
								// Reusing xmlReader is possible because the request has already
								// been read to the end by this point.
								xmlReader = new XmlTextReader(new StringReader(messageIn.userInfo));

								while (xmlReader.Read())
								{
									if (xmlReader.Name == "UserInfo")
									{
										subTreeDepth = xmlReader.Depth;

										xmlReader.Read();

										while (xmlReader.Depth != subTreeDepth)
										{
											if (xmlReader.Name.ToLowerInvariant() == "contactname") xmlWriter.WriteElementString("ContactName", xmlReader.ReadString());
							
											xmlReader.Read();
										}
									}
								}
							}
						}
						catch{}

						// Closes the Message element. It must run after the userInfo block so that
						// ContactName ends up inside the same Message.
						xmlWriter.WriteEndElement();
					}

					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}
				else
				{
					// Here the else branch is entered only when isLoginValid is false, so the
					// reply always carries code 305 and no message data.
					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlWriter.WriteStartElement("Response");

					if (isLoginValid == false)
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "305");
						xmlWriter.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "306");
						xmlWriter.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}

				// The StringWriter holds the whole document once the XmlTextWriter has been closed
				// above.
				ret = responseXmlWriter.ToString();
			}
			catch (Exception x)
			{
				// The exception is posted to the event log, and ret still holds the ERROR:310
				// text.
				PostEventLog(DateTime.Now, EventError, x.Message, x.ToString());
			}
		
			return ret;
		}

		/// <summary>
		/// Update the received messages from XML format.
		/// </summary>
		/// <param name="httpListenerRequest">The HTTP request containing the XML.</param>
		/// <returns>Returns the response in XML format.</returns>
		private string XmlUpdateReceivedMessages(IHttpRequest httpListenerRequest)
		{
			string ret = ("ERROR:310 Invalid XML format");

			try
			{
				string httpXmlRequestString;
				StreamReader responseReader = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				httpXmlRequestString = responseReader.ReadToEnd();

				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + httpXmlRequestString);
				}

				XmlTextReader xmlReader = new XmlTextReader(new StringReader(httpXmlRequestString));
				xmlReader.DtdProcessing = DtdProcessing.Prohibit;
				string loginId = null;
				string userId = null;
				bool isLoginValid = false;

				// Collects one MessageInUpdate for each Message element in the body. The whole
				// list is applied in a single database call after the login has been checked.
				ArrayList updateMessagelist = new ArrayList();
				Database.MessageInUpdate messageInUpdate;

				// Request
				while (xmlReader.Read())
				{
					int subTreeDepth;
					if (xmlReader.Name == "Request")
					{
						subTreeDepth = xmlReader.Depth;

						xmlReader.Read();

						while (xmlReader.Depth != subTreeDepth)
						{
							if (xmlReader.Name.ToLowerInvariant() == "loginid") loginId = xmlReader.ReadString();

							xmlReader.Read();
						}
					}

					// This check runs at the top level of the outer loop, so Message elements must
					// be siblings of Request. Any placed inside Request are stepped over by the
					// Request loop above and never collected.
					if (xmlReader.Name.ToLowerInvariant() == "message")
					{
						messageInUpdate = new Database.MessageInUpdate();
						subTreeDepth = xmlReader.Depth;

						xmlReader.Read();

						while (xmlReader.Depth != subTreeDepth)
						{
							if (xmlReader.Name.ToLowerInvariant() == "messageid") messageInUpdate.messageId = xmlReader.ReadString();
							if (xmlReader.Name.ToLowerInvariant() == "action") messageInUpdate.action = xmlReader.ReadString();

							xmlReader.Read();
						}

						// A Message with no MessageId or Action child is still added, with those
						// fields left at their defaults.
						updateMessagelist.Add(messageInUpdate);
					}
				}

				if (loginId != "")
				{
					Database.UserRecord loginUser = database.GetLogin(loginId);
					if (loginUser != null) 
					{
						isLoginValid = true;
						userId = loginUser.userInfo.recordId.ToString();
					}
				}

				StringWriter responseXmlWriter;

				if (isLoginValid)
				{
					// Every collected update is applied for this user id. The success reply
					// carries no count or per-message result.
					database.UpdateMessageInRecordList(updateMessagelist, userId);

					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					// On success the reply is an empty Response element inside
					// UpdateReceivedMessages.
					xmlWriter.WriteStartElement("UpdateReceivedMessages");
					xmlWriter.WriteStartElement("Response");
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}
				else
				{
					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlWriter.WriteStartElement("Response");

					if (isLoginValid == false)
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "305");
						xmlWriter.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "306");
						xmlWriter.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}

				ret = responseXmlWriter.ToString();
			}
			catch (Exception x)
			{
				PostEventLog(DateTime.Now, EventError, x.Message, x.ToString());
			}
		
			return ret;
		}

		/// <summary>
		/// Return the messages sent in XML format.
		/// </summary>
		/// <param name="httpListenerRequest">The HTTP request containing the XML.</param>
		/// <returns>Returns the messages sent in XML format.</returns>
		private string XmlRequestSentMessages(IHttpRequest httpListenerRequest)
		{
			string ret = ("ERROR:310 Invalid XML format");

			try
			{
				string httpXmlRequestString;
				StreamReader responseReader = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				httpXmlRequestString = responseReader.ReadToEnd();

				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + httpXmlRequestString);
				}

				XmlTextReader xmlReader = new XmlTextReader(new StringReader(httpXmlRequestString));
				xmlReader.DtdProcessing = DtdProcessing.Prohibit;
				string loginId = null;
				string userId = null;
				bool isLoginValid = false;
				int subTreeDepth;

				Database.DatabasePageInfo pageInfo = new Database.DatabasePageInfo();

				// Request
				while (xmlReader.Read())
				{
					if (xmlReader.Name == "Request")
					{
						subTreeDepth = xmlReader.Depth;

						xmlReader.Read();

						// Parsing follows XmlRequestReceivedMessages, but this inner loop has no
						// EOF check.
						while (xmlReader.Depth != subTreeDepth)
						{
							if (xmlReader.Name.ToLowerInvariant() == "loginid") loginId = xmlReader.ReadString();
							if (xmlReader.Name.ToLowerInvariant() == "page") pageInfo.page = xmlReader.ReadString();
							if (xmlReader.Name.ToLowerInvariant() == "pagelenght")
							{
								try
								{
									pageInfo.limit = Convert.ToInt32(xmlReader.ReadString());
								}
								catch{}
							}

							if (xmlReader.Name.ToLowerInvariant() == "filter") pageInfo.filter = xmlReader.ReadString();

							xmlReader.Read();
						}
					}
				}

				if (loginId != "")
				{
					Database.UserRecord loginUser = database.GetLogin(loginId);
					if (loginUser != null) 
					{
						isLoginValid = true;
						userId = loginUser.userInfo.recordId.ToString();
					}
				}

				StringWriter responseXmlWriter;

				if (isLoginValid)
				{
					pageInfo.userId = userId;
					// Reads a page of sent messages for this user. The header below has the same
					// fields as the received list except Limit.
					ArrayList getMessagelist = database.GetMessageOutPage(ref pageInfo);

					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlWriter.WriteStartElement("SentMessages");
					xmlWriter.WriteStartElement("Response");

					xmlWriter.WriteElementString("CurrentPage", pageInfo.currentPage.ToString());
					xmlWriter.WriteElementString("FirstRecordId", pageInfo.firstRecordId.ToString());
					xmlWriter.WriteElementString("LastRecordId", pageInfo.lastRecordId.ToString());
					xmlWriter.WriteElementString("LastTableUpdate", pageInfo.lastTableUpdate);
					xmlWriter.WriteElementString("LastUpdateTime", pageInfo.lastUpdateTime.ToString());
					xmlWriter.WriteElementString("PageCount", pageInfo.pageCount.ToString());
					xmlWriter.WriteElementString("PageLength", pageInfo.limit.ToString());
					xmlWriter.WriteElementString("RecordCount", getMessagelist.Count.ToString());
					xmlWriter.WriteElementString("TotalRecordCount", pageInfo.recordCount.ToString());
					xmlWriter.WriteElementString("TotalUnreadCount", pageInfo.recordCount.ToString());

					xmlWriter.WriteEndElement();

					foreach (Database.MessageOutRecord messageOut in getMessagelist)
					{
						xmlWriter.WriteStartElement("Message");
						// No RecordId element is written for sent messages, and every text field,
						// PDU included, goes through RemoveControlCharacters.
						xmlWriter.WriteElementString("From", RemoveControlCharacters(messageOut.from));
						xmlWriter.WriteElementString("To", RemoveControlCharacters(messageOut.to));
						xmlWriter.WriteElementString("MessageText", RemoveControlCharacters(messageOut.message));
						xmlWriter.WriteElementString("MessageType", RemoveControlCharacters(messageOut.messageType));
						xmlWriter.WriteElementString("MessageId", RemoveControlCharacters(messageOut.messageGuid));
						xmlWriter.WriteElementString("SendTime", messageOut.sendTime.ToString("yyyyMMddHHmmss"));
						xmlWriter.WriteElementString("FormatedSendTime", messageOut.sendTime.ToString(GlobalOptions.dateTimeFormat));
						// When receiveTime equals DateTime.MaxValue, both receive-time elements
						// are left out of this Message.
						if (messageOut.receiveTime != DateTime.MaxValue)
						{
							xmlWriter.WriteElementString("ReceiveTime", messageOut.receiveTime.ToString("yyyyMMddHHmmss"));
							xmlWriter.WriteElementString("FormatedReceiveTime", messageOut.receiveTime.ToString(GlobalOptions.dateTimeFormat));
						}
						xmlWriter.WriteElementString("PDU", RemoveControlCharacters(messageOut.pdu));
						xmlWriter.WriteElementString("StatusCode", RemoveControlCharacters(messageOut.statusCode.ToString()));
						xmlWriter.WriteElementString("StatusText", RemoveControlCharacters(messageOut.statusText));
						xmlWriter.WriteElementString("ErrorCode", RemoveControlCharacters(messageOut.errorCode));
						xmlWriter.WriteElementString("ErrorText", RemoveControlCharacters(messageOut.errorText));
						xmlWriter.WriteElementString("IsRead", (messageOut.isRead) ? "1":"0");
						xmlWriter.WriteElementString("IsDeleted", (messageOut.isDeleted) ? "1":"0");

						try
						{
							// Add user information from xml string.
							if (messageOut.userInfo != "")
							{
								// Sent messages copy both ContactId and ContactName from the
								// stored userInfo XML, in the order they appear there.
								xmlReader = new XmlTextReader(new StringReader(messageOut.userInfo));

								while (xmlReader.Read())
								{
									if (xmlReader.Name == "UserInfo")
									{
										subTreeDepth = xmlReader.Depth;

										xmlReader.Read();

										while (xmlReader.Depth != subTreeDepth)
										{
											if (xmlReader.Name.ToLowerInvariant() == "contactid") xmlWriter.WriteElementString("ContactId", xmlReader.ReadString());
											if (xmlReader.Name.ToLowerInvariant() == "contactname") xmlWriter.WriteElementString("ContactName", xmlReader.ReadString());
							
											xmlReader.Read();
										}
									}
								}
							}
						}
						catch{}

						xmlWriter.WriteEndElement();
					}

					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}
				else
				{
					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlWriter.WriteStartElement("Response");

					if (isLoginValid == false)
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "305");
						xmlWriter.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "306");
						xmlWriter.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}

				ret = responseXmlWriter.ToString();
			}
			catch (Exception x)
			{
				PostEventLog(DateTime.Now, EventError, x.Message, x.ToString());
			}
		
			return ret;
		}

		/// <summary>
		/// Update the sent messages from XML format.
		/// </summary>
		/// <param name="httpListenerRequest">The HTTP request containing the XML.</param>
		/// <returns>Returns the response in XML format.</returns>
		private string XmlUpdateSentMessages(IHttpRequest httpListenerRequest)
		{
			string ret = ("ERROR:310 Invalid XML format");

			try
			{
				string httpXmlRequestString;
				StreamReader responseReader = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				httpXmlRequestString = responseReader.ReadToEnd();

				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + httpXmlRequestString);
				}

				XmlTextReader xmlReader = new XmlTextReader(new StringReader(httpXmlRequestString));
				xmlReader.DtdProcessing = DtdProcessing.Prohibit;
				string loginId = null;
				string userId = null;
				bool isLoginValid = false;

				ArrayList updateMessagelist = new ArrayList();
				// Holds only the updates whose action was RemoveFromQueue. Each one causes a post
				// to the send queue in addition to the database update.
				ArrayList updateRemoveFromQueuelist = new ArrayList();
				Database.MessageOutUpdate messageOutUpdate;

				// Request
				while (xmlReader.Read())
				{
					int subTreeDepth;
					if (xmlReader.Name == "Request")
					{
						subTreeDepth = xmlReader.Depth;

						xmlReader.Read();

						while (xmlReader.Depth != subTreeDepth)
						{
							if (xmlReader.Name.ToLowerInvariant() == "loginid") loginId = xmlReader.ReadString();

							xmlReader.Read();
						}
					}

					if (xmlReader.Name.ToLowerInvariant() == "message")
					{
						messageOutUpdate = new Database.MessageOutUpdate();
						subTreeDepth = xmlReader.Depth;

						xmlReader.Read();

						while (xmlReader.Depth != subTreeDepth)
						{
							if (xmlReader.Name.ToLowerInvariant() == "messageid") messageOutUpdate.messageId = xmlReader.ReadString();
							if (xmlReader.Name.ToLowerInvariant() == "action") messageOutUpdate.action = xmlReader.ReadString();

							xmlReader.Read();
						}

						// The comparison is exact and case-sensitive. A matching entry is queued
						// for removal, and the database list receives it with its action set to
						// "markasdeleted".
						if (messageOutUpdate.action == "RemoveFromQueue")
						{
							updateRemoveFromQueuelist.Add(messageOutUpdate);
							messageOutUpdate.action = "markasdeleted";
						}

						// Every Message is added here, including RemoveFromQueue ones. For
						// example, three messages of which two are RemoveFromQueue give three
						// database updates, two queue posts and a RemoveFromSendQueuePosted value
						// of 2.
						updateMessagelist.Add(messageOutUpdate);
					}
				}

				if (loginId != "")
				{
					Database.UserRecord loginUser = database.GetLogin(loginId);
					if (loginUser != null) 
					{
						isLoginValid = true;
						userId = loginUser.userInfo.recordId.ToString();
					}
				}

				StringWriter responseXmlWriter;

				if (isLoginValid)
				{
					if (updateRemoveFromQueuelist.Count > 0)
					{
						PluginThread.MessageOutInfo messageOutInfo;
						// The queue removals are posted before the database update and only after
						// the login has been resolved, so an invalid login posts nothing.
						foreach (Database.MessageOutUpdate messageOutRemove in updateRemoveFromQueuelist)
						{
							messageOutInfo = new PluginThread.MessageOutInfo();
							// The request's MessageId is carried in the userInfo field of
							// MessageOutInfo, together with the user id of the login.
							messageOutInfo.userInfo = messageOutRemove.messageId;
							messageOutInfo.userId = userId;

							PostRemoveFromSendQueue(messageOutInfo);
						}
					}

					database.UpdateMessageOutRecordList(updateMessagelist, userId);

					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlWriter.WriteStartElement("UpdateSentMessages");
					xmlWriter.WriteStartElement("Response");

					// The RemoveFromSendQueuePosted element appears only when at least one removal
					// was posted. Otherwise Response is empty.
					if (updateRemoveFromQueuelist.Count > 0)
					{
						xmlWriter.WriteElementString("RemoveFromSendQueuePosted", updateRemoveFromQueuelist.Count.ToString());
					}
					
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}
				else
				{
					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlWriter.WriteStartElement("Response");

					if (isLoginValid == false)
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "305");
						xmlWriter.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "306");
						xmlWriter.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}

				ret = responseXmlWriter.ToString();
			}
			catch (Exception x)
			{
				PostEventLog(DateTime.Now, EventError, x.Message, x.ToString());
			}
		
			return ret;
		}

		/// <summary>
		/// Edit user list from XML format.
		/// </summary>
		/// <param name="httpListenerRequest">The HTTP request containing the XML.</param>
		/// <returns>Returns the response in XML format.</returns>
		private string XmlEditUser(IHttpRequest httpListenerRequest)
		{
			string ret = ("ERROR:310 Invalid XML format");

			try
			{
				string httpXmlRequestString;
				StreamReader responseReader = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				httpXmlRequestString = responseReader.ReadToEnd();

				if (TraceLogEnabled)
				{
					// Before logging, the content of Password and NewPassword elements is replaced
					// by ***, matched case-insensitively. For example, <password>abc</password> is
					// logged as <password>***</password>. A tag carrying attributes does not match
					// the pattern.
					SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + Regex.Replace(httpXmlRequestString, "(<(?:new)?password>)[^<]*(<)", "$1***$2", RegexOptions.IgnoreCase));
				}

				XmlTextReader xmlReader = new XmlTextReader(new StringReader(httpXmlRequestString));
				xmlReader.DtdProcessing = DtdProcessing.Prohibit;
				string loginId = null;
				// Replaced by the result of GetLogin when a login id is present. The user-type
				// checks below run only after that lookup succeeded.
				Database.UserRecord loginUser = new Database.UserRecord();
				Database.UserRecord editUser = null;

				ArrayList usersToEdit = new ArrayList();
				bool isLoginValid = false;
				bool validLevel = false;
				int recordsChanged = 0;

				// Request
				while (xmlReader.Read())
				{
					int subTreeDepth;
					if (xmlReader.Name == "Request")
					{
						subTreeDepth = xmlReader.Depth;

						xmlReader.Read();

						while (xmlReader.Depth != subTreeDepth)
						{
							if (xmlReader.Name.ToLowerInvariant() == "loginid") loginId = xmlReader.ReadString();

							xmlReader.Read();
						}
					}

					// User
					if (xmlReader.Name.ToLowerInvariant() == "user")
					{
						// Each User element becomes a new UserRecord with a fresh UserInfoRecord.
						// Like Message in the update handlers, User must sit outside Request to be
						// collected.
						editUser = new Database.UserRecord();
						editUser.userInfo = new Database.UserInfoRecord();
						subTreeDepth = xmlReader.Depth;

						xmlReader.Read();

						while (xmlReader.Depth != subTreeDepth)
						{
							if (xmlReader.Name.ToLowerInvariant() == "recordid")
							{
								try
								{
									// A RecordId that does not parse as a 64-bit integer is
									// ignored, leaving recordId at the UserInfoRecord default.
									editUser.userInfo.recordId = Convert.ToInt64(xmlReader.ReadString());
								}
								catch{}
							}
							if (xmlReader.Name.ToLowerInvariant() == "action") editUser.userInfo.action = xmlReader.ReadString();
							if (xmlReader.Name.ToLowerInvariant() == "username") editUser.userInfo.userName = xmlReader.ReadString();
							if (xmlReader.Name.ToLowerInvariant() == "password") editUser.userInfo.password = xmlReader.ReadString();
							if (xmlReader.Name.ToLowerInvariant() == "fullname") editUser.userInfo.fullName = xmlReader.ReadString();
							if (xmlReader.Name.ToLowerInvariant() == "usertype") editUser.userInfo.userType = xmlReader.ReadString();
							// Only the exact text "1" enables the user. Any other value, such as
							// "true", stores false.
							if (xmlReader.Name.ToLowerInvariant() == "enabled") editUser.userInfo.enabled = (xmlReader.ReadString()=="1");
							if (xmlReader.Name.ToLowerInvariant() == "notes") editUser.userInfo.notes = xmlReader.ReadString();
							if (xmlReader.Name.ToLowerInvariant() == "newpassword") editUser.userInfo.newPassword = xmlReader.ReadString();
							// Settings and InboxRules are kept as raw markup including their own
							// tags. XmlRequestUserList later copies this markup back into its
							// response with WriteNode.
							if (xmlReader.Name.ToLowerInvariant() == "settings" || xmlReader.Name.ToLowerInvariant() == "inboxrules")
							{
								if (xmlReader.Name.ToLowerInvariant() == "settings")
								{
									editUser.userInfo.settings = xmlReader.ReadOuterXml();
								}
								
								if (xmlReader.Name.ToLowerInvariant() == "inboxrules")
								{
									editUser.userInfo.inboxRules = xmlReader.ReadOuterXml();
								}
							}
							else
							{
								// Read next node if don't check for " == settings" or " == inboxrules" because these
								// do readOuterXml automatically that go to the node. 
								xmlReader.Read();
							}
						}

						// An empty UserName element is stored as "new-user". A user with no
						// UserName element keeps whatever default userName has.
						if (editUser.userInfo.userName == "")
						{
							editUser.userInfo.userName = "new-user";
						}

						// All users are collected first and passed to EditUserList together. The
						// login is not checked until the whole body has been read.
						usersToEdit.Add(editUser);
					}
				}

				if (loginId != "")
				{
					loginUser = database.GetLogin(loginId);
					if (loginUser != null) 
					{
						isLoginValid = true;
						loginUser.userInfo.recordId.ToString();
					}
				}

				if (isLoginValid)
				{
					// The user type is compared exactly. "Administrator" and "Supervisor" select
					// their own configuration flags, and every other type, including a differently
					// cased one, falls under the ordinary user flag.
					if (loginUser.userInfo.userType == "Administrator")
					{
						validLevel = connectorConfiguration.connectorInfo.usersAdminManageUserList;
					}
					else if(loginUser.userInfo.userType == "Supervisor")
					{
						validLevel = connectorConfiguration.connectorInfo.usersSuperManageUserList;
					}
					else
					{
						validLevel = connectorConfiguration.connectorInfo.usersUserManageUserList;
					}
				}

				StringWriter responseXmlWriter;

				// Both a resolved login and an enabled permission flag are needed. A resolved
				// login without permission falls to the else branch and gets code 306.
				if (isLoginValid && validLevel != false)
				{
					// The number returned by EditUserList is reported back as RecordsChanged.
					recordsChanged = database.EditUserList(usersToEdit);

					// A new random lowercase GUID becomes the list hash after every permitted edit
					// call, even when recordsChanged is zero. The UserListHash returned by
					// XmlRequestUserList therefore changes after each such call.
					userListHash = Guid.NewGuid().ToString().ToLowerInvariant();

					// Only in multi-user mode is the in-memory userList reloaded from the database
					// and written to the user list file. Otherwise userList is left unchanged
					// here.
					if (multiUser)
					{
						userList = database.GetUserList();
						SaveUserListToFile(userList);
					}

					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlWriter.WriteStartElement("Response");

					xmlWriter.WriteElementString("RecordsChanged", recordsChanged.ToString());

					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}
				else
				{
					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlWriter.WriteStartElement("Response");

					// Code 305 means the login id was not resolved. Code 306 means it was resolved
					// but the configuration flag for its user type is off.
					if (isLoginValid == false)
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "305");
						xmlWriter.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "306");
						xmlWriter.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}

				ret = responseXmlWriter.ToString();
			}
			catch (Exception x)
			{
				PostEventLog(DateTime.Now, EventError, x.Message, x.ToString());
			}
		
			return ret;
		}

		/// <summary>
		/// Save Web Gateway User List To File.
		/// </summary>
		private void SaveUserListToFile(ArrayList userList)
		{
			// Writes enabled users from the list to userListFileName, one UTF-8 line per user. Any
			// file error is posted to the event log and not passed to the caller.
			UTF8Encoding encodingUTF8 = new UTF8Encoding();
			try
			{
				// FileMode.Create truncates an existing file, so disabled or removed users
				// disappear from it. FileShare.None blocks other opens while it is being written.
				FileStream fileWriter = new FileStream(userListFileName, FileMode.Create, FileAccess.Write, FileShare.None);

				string line;
				Byte[] b;
				using (fileWriter)
				{
					foreach (Database.UserInfoRecord u in userList)
					{
						// Disabled users are left out of the file.
						if (u.enabled)
						{
							// Fields are separated by tabs, with an empty field between userName
							// and passwordHash. For example, user "ann" with hash "h1", type
							// "User" and name "Ann B" gives ann, tab, tab, h1, tab, User, tab, Ann
							// B.
							line = u.userName + "\t\t" + u.passwordHash + "\t" + u.userType + "\t" + u.fullName + Environment.NewLine;
							b = encodingUTF8.GetBytes(line);
							fileWriter.Write(b, 0, b.Length);
						}
					}
				}
			}
			catch (Exception x)
			{
				PostEventLog(DateTime.Now, EventError, x.Message, x.ToString());
			}
		}

		/// <summary>
		/// Requests user list from XML format.
		/// </summary>
		/// <param name="httpListenerRequest">The HTTP request containing the XML.</param>
		/// <returns>Returns the user list in XML format.</returns>
		private string XmlRequestUserList(IHttpRequest httpListenerRequest)
		{
			string ret = ("ERROR:310 Invalid XML format");

			try
			{
				string httpXmlRequestString;
				StreamReader responseReader = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				httpXmlRequestString = responseReader.ReadToEnd();

				if (TraceLogEnabled)
				{
					// The body is logged unmasked here because this request is only scanned for
					// LoginId.
					SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + httpXmlRequestString);
				}

				XmlTextReader xmlReader = new XmlTextReader(new StringReader(httpXmlRequestString));
				xmlReader.DtdProcessing = DtdProcessing.Prohibit;
				string loginId = null;
				bool isLoginValid = false;
				bool validLevel = false;
				Database.UserRecord loginUser = new Database.UserRecord();

				// Request
				while (xmlReader.Read())
				{
					int subTreeDepth;
					if (xmlReader.Name == "Request")
					{
						subTreeDepth = xmlReader.Depth;

						xmlReader.Read();

						while (xmlReader.Depth != subTreeDepth)
						{
							if (xmlReader.Name.ToLowerInvariant() == "loginid") loginId = xmlReader.ReadString();

							xmlReader.Read();
						}
					}
				}

				// Same login resolution as XmlEditUser. The user list is returned only if the
				// permission flag for the caller's user type is set.
				if (loginId != "")
				{
					loginUser = database.GetLogin(loginId);
					if (loginUser != null) 
					{
						isLoginValid = true;
						loginUser.userInfo.recordId.ToString();
					}
				}

				if (isLoginValid)
				{
					if (loginUser.userInfo.userType == "Administrator")
					{
						validLevel = connectorConfiguration.connectorInfo.usersAdminManageUserList;
					}
					else if(loginUser.userInfo.userType == "Supervisor")
					{
						validLevel = connectorConfiguration.connectorInfo.usersSuperManageUserList;
					}
					else
					{
						validLevel = connectorConfiguration.connectorInfo.usersUserManageUserList;
					}
				}

				StringWriter responseXmlWriter;

				if (isLoginValid && validLevel != false)
				{
					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					// The success document's root is UserList rather than Response. UserListHash
					// comes first, followed by one User element per entry of the in-memory
					// userList.
					xmlWriter.WriteStartElement("UserList");

					// Hash for this list
					xmlWriter.WriteElementString("UserListHash", userListHash);

					// The in-memory userList is listed as it stands, without reading the database,
					// so in single-user mode it reflects whatever was last loaded into it.
					foreach (Database.UserInfoRecord u in userList)
					{
						xmlWriter.WriteStartElement("User");
						xmlWriter.WriteElementString("RecordId", u.recordId.ToString());
						xmlWriter.WriteElementString("UserName", u.userName);
						xmlWriter.WriteElementString("FullName", u.fullName);
						xmlWriter.WriteElementString("UserType", u.userType);
						xmlWriter.WriteElementString("Notes", u.notes);
						xmlWriter.WriteElementString("Enabled", u.enabled ? "1":"0");
						
						// Settings
						if (u.settings != "")
						{
							// The stored Settings markup is parsed again and copied whole into the
							// User element. Malformed stored markup throws, which makes the whole
							// request return ERROR:310.
							xmlReader = new XmlTextReader(new StringReader(u.settings));
							// WriteNode with defattr false copies the element, its attributes and
							// its children from the reader's current position to the end of that
							// element.
							xmlWriter.WriteNode(xmlReader, false);
						}
						// Inbox Rules
						if (u.inboxRules != "")
						{
							xmlReader = new XmlTextReader(new StringReader(u.inboxRules));
							xmlWriter.WriteNode(xmlReader, false);
						}
						// Closes User after its optional Settings and InboxRules, so both appear
						// inside it.
						xmlWriter.WriteEndElement();
					}
					
					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}
				else
				{
					responseXmlWriter = new StringWriter();
					XmlTextWriter xmlWriter = new XmlTextWriter(responseXmlWriter);
					xmlWriter.Formatting = Formatting.Indented;

					xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlWriter.WriteStartElement("Response");

					// The same error codes as XmlEditUser apply: 305 for an unresolved login id,
					// 306 when the caller's user type may not manage the user list.
					if (isLoginValid == false)
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "305");
						xmlWriter.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						xmlWriter.WriteElementString("WebServerErrorCode", "306");
						xmlWriter.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					xmlWriter.WriteEndElement();

					xmlWriter.Close();
				}

				ret = responseXmlWriter.ToString();
			}
			catch (Exception x)
			{
				PostEventLog(DateTime.Now, EventError, x.Message, x.ToString());
			}
		
			return ret;
		}
	}
}
