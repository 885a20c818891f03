/*
 * Handles the connector's HTTP and XML API requests: listing a user's contacts and tags as XML,
 * returning server status, sending messages and removing a queued message. Each handler reads the
 * request body or query string, resolves the caller through database.GetLogin or AuthenticateUser,
 * and takes permissions from connectorConfiguration by user type (Administrator, Supervisor,
 * anything else). It then builds its reply. The XML handlers reply with an XML document, and the
 * HTTP handlers pass a plain result string through GetApiResponseString. Exceptions are caught and
 * posted to the event log, and the handler then returns whatever default or partial result string
 * it held at that point.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Web;
using System.Text;
using System.Security.Authentication;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Weldador;
using HttpServer;

namespace WebConnector
{
	public partial class WebConnector : Weldador.ConnectorPluginThread
	{
		/// <summary>
		/// Used when xml server is enabled, and a post with XML contact_list_request is received.
		/// Returns a string containging the XML response.
		/// </summary>
		private string XmlRequestContactList(IHttpRequest httpListenerRequest)
		{
			// Returned unchanged when an exception is thrown, because the catch block only logs;
			// every successful path replaces it at the end of the try block.
			string retVal = "ERROR:310 Invalid XML format";
			string httpPostQueryString;
			StreamReader httpPostData;
			XmlTextReader httpPostDataReader;
			XmlTextWriter responseWriter;
			StringWriter StringWriterResponse;
			int nodeLevel;

			// Stays null when the posted XML has no loginid element inside a Request element.
			string login_id = null;
			string userId = null;
			Database.UserRecord userRecord = new Database.UserRecord();
			bool loginOk = false;
			int i;

			ArrayList contactList = new ArrayList();
			// Keyed by lower-cased tag, with the first spelling seen as the value, so tags are
			// de-duplicated without regard to case but keep their original form in the reply.
			Hashtable TagsTable = new Hashtable();

			// These three flags are passed as-is to database.GetContactList and are set only on
			// the successful-login path below.
			bool getPrivateContacts = false;
			bool getCommonContacts = false;
			bool getCommonContactsForModifyOnly = false;

			try
			{
				// The whole body is read as UTF-8 into a string first, so the same text can be
				// written to the trace log and then parsed.
				httpPostData = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				httpPostQueryString = httpPostData.ReadToEnd();
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + httpPostQueryString);
				}

				httpPostDataReader = new XmlTextReader(new StringReader(httpPostQueryString));
				// With no resolver, external DTDs and entities referenced by the posted XML are
				// not fetched.
				httpPostDataReader.XmlResolver = null;
				// Scans the whole document, so a Request element at any depth is processed; the
				// element name match is case-sensitive, but the loginid child match below is not.
				while (httpPostDataReader.Read())
				{
					if (httpPostDataReader.Name == "Request")
					{
						// Remembers the Request depth and steps inside it, then reads until the
						// reader returns to that depth, which is the closing Request tag. If
						// several loginid children appear, the last one wins.
						nodeLevel = httpPostDataReader.Depth;
						httpPostDataReader.Read();
						while (httpPostDataReader.Depth != nodeLevel)
						{
							if (httpPostDataReader.Name.ToLowerInvariant() == "loginid")
							{
								login_id = httpPostDataReader.ReadString();
							}
							httpPostDataReader.Read();
						}
					}
				}

				if (login_id != "")
				{
					userRecord = database.GetLogin(login_id);
					if (userRecord != null)
					{
						loginOk = true;
						// The numeric record id is kept as a string because GetContactList takes
						// the user id in that form.
						userId = userRecord.userInfo.recordId.ToString();
					}
				}

				if (loginOk == true)
				{
					// In multi-user mode the user type selects the configured private/common
					// permissions, and the modify-only common flag is set for every type; in
					// single-user mode only private contacts are requested.
					if (multiUser)
					{
						getCommonContactsForModifyOnly = true;
						if (userRecord.userInfo.userType == "Administrator")
						{
							getPrivateContacts = connectorConfiguration.connectorInfo.usersAdminManagePrivateContacts;
							getCommonContacts = connectorConfiguration.connectorInfo.usersAdminManageCommonContacts;
						}
						else if (userRecord.userInfo.userType == "Supervisor")
						{
							getPrivateContacts = connectorConfiguration.connectorInfo.usersSuperManagePrivateContacts;
							getCommonContacts = connectorConfiguration.connectorInfo.usersSuperManageCommonContacts;
						}
						else
						{
							getPrivateContacts = connectorConfiguration.connectorInfo.usersUserManagePrivateContacts;
							getCommonContacts = connectorConfiguration.connectorInfo.usersUserManageCommonContacts;
						}
					}
					else
					{
						getPrivateContacts = true;
						getCommonContactsForModifyOnly = false;
						getCommonContacts = false;
					}
				}

				if (loginOk == true)
				{
					// The contact list is stored on the user record and fetched from the database
					// only when that record does not already carry one.
					if (userRecord.contactList == null)
					{
						userRecord.contactList = database.GetContactList(userId, getPrivateContacts, getCommonContactsForModifyOnly, getCommonContacts);
					}
					contactList = userRecord.contactList;

					StringWriterResponse = new StringWriter();
					responseWriter = new XmlTextWriter(StringWriterResponse);
					responseWriter.Formatting = Formatting.Indented;
					responseWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
					responseWriter.WriteStartElement("ContactList");

					// Concatenates the shared public hash with the user's own hash, so a change to
					// either one changes the value sent.
					responseWriter.WriteElementString("ContactListHash", publicContactListHash + userRecord.userInfo.contactListHash);

					for (i = 0; i < contactList.Count; i++)
					{
						// Uses an exact type comparison, so entries of any other type, subclasses
						// included, are skipped and neither written nor tag-scanned.
						if (contactList[i].GetType() == typeof(Database.ContactRecord))
						{
							Database.ContactRecord contactRecord;
							contactRecord = (Database.ContactRecord)contactList[i];

							// A group lists its members under ContactList with each member's
							// contactId. A plain contact lists the groups it belongs to under
							// GroupList, and those entries reuse the same Member element names.
							if (contactRecord.isGroup)
							{
								responseWriter.WriteStartElement("Contact");
								responseWriter.WriteElementString("ContactType", "Group");
								responseWriter.WriteElementString("RecordId", contactRecord.recordId.ToString());
								responseWriter.WriteElementString("UserId", contactRecord.userId.ToString());
								responseWriter.WriteElementString("ListName", contactRecord.listName);
								responseWriter.WriteElementString("Name", contactRecord.name);
								responseWriter.WriteElementString("Tags", contactRecord.tags);
								responseWriter.WriteElementString("Notes", contactRecord.notes);
								responseWriter.WriteElementString("IsDeleted", contactRecord.isDeleted ? "1" : "0");

								responseWriter.WriteStartElement("ContactList");

								foreach (Database.ContactGroupRecord contactGroupRecord in contactRecord.contactGroupList)
								{
									responseWriter.WriteStartElement("Member");
									responseWriter.WriteElementString("MemberName", contactGroupRecord.contactName);
									responseWriter.WriteElementString("MemberContactId", contactGroupRecord.contactId.ToString());
									responseWriter.WriteElementString("MemberSchedule", contactGroupRecord.schedule);
									responseWriter.WriteElementString("MemberDeleted", contactGroupRecord.isDeleted ? "1" : "0");
									responseWriter.WriteEndElement();
								}

								responseWriter.WriteEndElement();

								responseWriter.WriteEndElement();
							}
							else
							{
								responseWriter.WriteStartElement("Contact");
								responseWriter.WriteElementString("ContactType", "Contact");
								responseWriter.WriteElementString("RecordId", contactRecord.recordId.ToString());
								responseWriter.WriteElementString("UserId", contactRecord.userId.ToString());
								responseWriter.WriteElementString("ListName", contactRecord.listName);
								responseWriter.WriteElementString("Name", contactRecord.name);
								responseWriter.WriteElementString("FirstName", contactRecord.firstName);
								responseWriter.WriteElementString("LastName", contactRecord.lastName);
								responseWriter.WriteElementString("Device", contactRecord.device);
								responseWriter.WriteElementString("Number", contactRecord.number);
								responseWriter.WriteElementString("MessageType", contactRecord.messageType);
								responseWriter.WriteElementString("Tags", contactRecord.tags);
								responseWriter.WriteElementString("Notes", contactRecord.notes);
								responseWriter.WriteElementString("Field1", contactRecord.field1);
								responseWriter.WriteElementString("Field2", contactRecord.field2);
								responseWriter.WriteElementString("Field3", contactRecord.field3);
								responseWriter.WriteElementString("Field4", contactRecord.field4);
								responseWriter.WriteElementString("Field5", contactRecord.field5);
								responseWriter.WriteElementString("IsDeleted", contactRecord.isDeleted ? "1" : "0");

								responseWriter.WriteStartElement("GroupList");

								foreach (Database.ContactGroupRecord contactGroupRecord in contactRecord.contactGroupList)
								{
									responseWriter.WriteStartElement("Member");
									responseWriter.WriteElementString("MemberName", contactGroupRecord.contactName);
									// For a plain contact, MemberContactId carries the group's id,
									// not a contact id.
									responseWriter.WriteElementString("MemberContactId", contactGroupRecord.groupId.ToString());
									responseWriter.WriteElementString("MemberSchedule", contactGroupRecord.schedule);
									responseWriter.WriteElementString("MemberDeleted", contactGroupRecord.isDeleted ? "1" : "0");
									responseWriter.WriteEndElement();
								}

								responseWriter.WriteEndElement();

								responseWriter.WriteEndElement();
							}

							// Tags come only from records that are not deleted. The
							// comma-separated tags are trimmed and de-duplicated
							// case-insensitively. For example, "Sales, sales ,VIP" yields keys
							// "sales" and "vip" with the values "Sales" and "VIP".
							if (contactRecord.isDeleted == false)
							{
								string[] Tags;
								Tags = contactRecord.tags.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
								foreach (string tag in Tags)
								{
									string tagTrimmed = tag.Trim();
									if (tagTrimmed != "" && TagsTable.ContainsKey(tagTrimmed.ToLowerInvariant()) == false)
									{
										TagsTable.Add(tagTrimmed.ToLowerInvariant(), tagTrimmed);
									}
								}
							}
						}
					}

					if (TagsTable.Count > 0)
					{
						responseWriter.WriteStartElement("Tags");

						// Sorts the display spellings with the default comparer, which compares
						// strings by the current culture.
						ArrayList tagList = new ArrayList(TagsTable.Values);
						tagList.Sort();
						foreach (string tag in tagList)
						{
							responseWriter.WriteElementString("Tag", tag);
						}

						responseWriter.WriteEndElement();
					}

					// Closes the root ContactList element; Close flushes the writer so the
					// StringWriter holds the complete document before it is read at the end.
					responseWriter.WriteEndElement();
					responseWriter.Close();
				}
				else
				{
					// Produces the same Response/WebServerErrorCode/WebServerErrorText shape that
					// XmlGetErrorResponse builds.
					StringWriterResponse = new StringWriter();
					responseWriter = new XmlTextWriter(StringWriterResponse);
					responseWriter.Formatting = Formatting.Indented;
					responseWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
					responseWriter.WriteStartElement("Response");

					if (loginOk == false)
					{
						responseWriter.WriteElementString("WebServerErrorCode", "305");
						responseWriter.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						responseWriter.WriteElementString("WebServerErrorCode", "306");
						responseWriter.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					responseWriter.WriteEndElement();
					responseWriter.Close();
				}

				retVal = StringWriterResponse.ToString();
			}
			catch (Exception Exc)
			{
				PostEventLog(DateTime.Now, EventError, Exc.Message, Exc.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Used when xml server is enabled, and a post with XML service_status_request is received.
		/// Returns a string containging the XML response.
		/// </summary>
		private string XmlRequestServerStatus(IHttpRequest httpListenerRequest)
		{
			// Returned if an exception occurs before either response branch assigns a value.
			string retVal = "ERROR:310 Invalid XML format";
			string httpPostQueryString;
			StreamReader httpPostData;
			XmlTextReader httpPostDataReader;
			int nodeLevel;
			string loginId = null;
			XmlTextWriter responseWriter;
			StringWriter StringWriterResponse;
			Database.UserRecord userRecord = new Database.UserRecord();
			bool loginIsOk = false;
			bool statusPermissionIsOk = false;

			try
			{
				httpPostData = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				httpPostQueryString = httpPostData.ReadToEnd();
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + httpPostQueryString);
				}

				httpPostDataReader = new XmlTextReader(new StringReader(httpPostQueryString));
				httpPostDataReader.XmlResolver = null;
				while (httpPostDataReader.Read())
				{
					// Same scan as the contact list handler, but for a ServerStatusRequest
					// element.
					if (httpPostDataReader.Name == "ServerStatusRequest")
					{
						nodeLevel = httpPostDataReader.Depth;
						httpPostDataReader.Read();
						while (httpPostDataReader.Depth != nodeLevel)
						{
							if (httpPostDataReader.Name.ToLowerInvariant() == "loginid")
							{
								loginId = httpPostDataReader.ReadString();
							}
							httpPostDataReader.Read();
						}
					}
				}

				if (loginId != "")
				{
					userRecord = database.GetLogin(loginId);
					if (userRecord != null)
					{
						loginIsOk = true;
						userRecord.userInfo.recordId.ToString();
					}
				}

				if (loginIsOk == true)
				{
					// Unlike the contact list request, the permission depends on the user type
					// alone; the multiUser setting is not consulted.
					if (userRecord.userInfo.userType == "Administrator")
					{
						statusPermissionIsOk = connectorConfiguration.connectorInfo.usersAdminShowServerStatus;
					}
					else if (userRecord.userInfo.userType == "Supervisor")
					{
						statusPermissionIsOk = connectorConfiguration.connectorInfo.usersSuperShowServerStatus;
					}
					else
					{
						statusPermissionIsOk = connectorConfiguration.connectorInfo.usersUserShowServerStatus;
					}
				}

				if (loginIsOk == true && statusPermissionIsOk != false)
				{
					// Returns the ServerStatus property text as-is, not wrapped in a Response
					// element.
					retVal = this.ServerStatus;
				}
				else
				{
					// Error 305 when the login id is unknown, or 306 when the user's type lacks
					// the show-status permission.
					StringWriterResponse = new StringWriter();
					responseWriter = new XmlTextWriter(StringWriterResponse);
					responseWriter.Formatting = Formatting.Indented;
					responseWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
					responseWriter.WriteStartElement("Response");

					if (loginIsOk == false)
					{
						responseWriter.WriteElementString("WebServerErrorCode", "305");
						responseWriter.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						responseWriter.WriteElementString("WebServerErrorCode", "306");
						responseWriter.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					responseWriter.WriteEndElement();
					responseWriter.Close();

					retVal = StringWriterResponse.ToString();
				}
			}
			catch (Exception Exc)
			{
				PostEventLog(DateTime.Now, EventError, Exc.Message, Exc.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Builds a Response document with one error code and one error text; the writer escapes
		/// both values as element text.
		/// </summary>
		private string XmlGetErrorResponse(string errorCode, string errorText)
		{
			StringWriter retVal = new StringWriter();
			XmlTextWriter responseWriter = new XmlTextWriter(retVal);
			responseWriter.Formatting = Formatting.Indented;
			responseWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			responseWriter.WriteStartElement("Response");

			responseWriter.WriteElementString("WebServerErrorCode", errorCode);
			responseWriter.WriteElementString("WebServerErrorText", errorText);

			responseWriter.WriteEndElement();
			responseWriter.Close();
			
			return retVal.ToString();
		}

		private string RemoveControlCharacters(string text)
		{
			// Strips NUL, backspace, vertical tab, form feed and characters 0x0E through 0x1F.
			// Tab, line feed and carriage return are kept, so "a\tb\x0Bc" becomes "a\tbc".
			return System.Text.RegularExpressions.Regex.Replace(text, "[" + @"\x00\x08\x0B\x0C\x0E-\x1F" + "]", "");
		}

		/// <summary>
		/// Used when http server is enabled, and a send request is received.
		/// Returns a string containging the api response.
		/// </summary>
		private string HttpSendMessage(IHttpRequest httpListenerRequest)
		{
			MessageOutInfo messageOutInfo;
			// Returned when authentication fails; AuthenticateUser gets this string by reference
			// and may replace it with its own error.
			string returnString = "ERROR:305 Unknown command";
			string[] ToPlusDeviceArray;
			string login_id = "";
			string password = "";
			string from = "";
			string message = "";
			string messageType = "";
			Database.ContactRecord sendContactInfo;
			ArrayList numberArray = new ArrayList();
			ArrayList toNumberList = new ArrayList();
			ArrayList sendContactList = new ArrayList();
			ArrayList groupArray = null;
			ArrayList validatedList = new ArrayList();

			string gateway = "";
			string replace_info = "";
			DateTime scheduled = DateTime.MinValue;

			long priority = 0;
			long validity_period = 0;
			NameValueCollection httpPostData;
			Database.MessageOutRecord queryMsg = null;
			Database.UserInfoRecord userRecord = null;
			AuthenticationType authenticationType = AuthenticationType.None;
			ArrayList queuedMessagList = new ArrayList();
			ArrayList sendSMSHistoryList = new ArrayList();
			bool sendAllowed = false;
			bool sendPermission = false;
			bool sendGroupPermission = false;
			bool blockUnknownNumbers = true;
			// Starts as the guest id; AuthenticateUser may replace it with the authenticated
			// user's id.
			string userId = this.guestId;
			// This GUID is given to the blocked-number records; each message that is actually sent
			// later gets either a caller-supplied GUID or a fresh one.
			string messageGuid = Guid.NewGuid().ToString().ToLowerInvariant();
			string[] messageGuidArray = new string[0];
			int messageGuidIndex = 0;
			StringWriter userInfoStringWriter;
			XmlTextWriter userInfoXmlWriter;
			Database.SendSMSHistoryRecord sendSMSHistoryRecord;

			ArrayList blockedList = new ArrayList();
			ArrayList sendNumberList = new ArrayList();
			// Serves two purposes in turn: first it de-duplicates collected recipients by
			// formatted number, and after being cleared it tracks the numbers actually posted.
			Hashtable sendNumberTable = new Hashtable();
			string[] sendNumberArray;
			bool keepMessageOut;
			string originalUserInfo;
			string originalUserId;

			try
			{
				// A POST with a complete body is parsed from the body; any other request, such as
				// a GET, takes its parameters from the URL query string.
				if (httpListenerRequest.BodyIsComplete == true &&
					httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
				{
					httpPostData = HttpUtility.ParseQueryString(GetHttpPostQueryString(httpListenerRequest), Encoding.UTF8);
				}
				else
				{
					httpPostData = HttpUtility.ParseQueryString(httpListenerRequest.Uri.Query, Encoding.UTF8);
				}

				// The array is reused as scratch space for every parameter, and only the first
				// value of each parameter is used, apart from message-guid.
				ToPlusDeviceArray = httpPostData.GetValues("username");
				if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
				{
					login_id = ToPlusDeviceArray[0];
				}

				ToPlusDeviceArray = httpPostData.GetValues("password");
				if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
				{
					password = ToPlusDeviceArray[0];
				}

				authenticationType = AuthenticateUser(login_id, password, httpListenerRequest.RemoteEndPoint.Address.ToString(), ref userRecord, ref userId, ref returnString);
				if (authenticationType != AuthenticationType.None)
				{
					// Per-type permissions apply only to a non-guest user authenticated by
					// username and password in multi-user mode. Every other authenticated caller
					// may send to any number but cannot send by contact name.
					if (this.multiUser && userId != this.guestId && authenticationType == AuthenticationType.UserNamePassword)
					{
						sendGroupPermission = true;
						if (userRecord.userType == "Administrator")
						{
							sendPermission = connectorConfiguration.connectorInfo.usersAdminManagePrivateContacts;
							blockUnknownNumbers = connectorConfiguration.connectorInfo.usersAdminBlockUnknownNumbers;
							sendAllowed = connectorConfiguration.connectorInfo.usersAdminSendEnabled;
						}
						else if (userRecord.userType == "Supervisor")
						{
							sendPermission = connectorConfiguration.connectorInfo.usersSuperManagePrivateContacts;
							blockUnknownNumbers = connectorConfiguration.connectorInfo.usersSuperBlockUnknownNumbers;
							sendAllowed = connectorConfiguration.connectorInfo.usersSuperSendEnabled;
						}
						else
						{
							sendPermission = connectorConfiguration.connectorInfo.usersUserManagePrivateContacts;
							blockUnknownNumbers = connectorConfiguration.connectorInfo.usersUserBlockUnknownNumbers;
							sendAllowed = connectorConfiguration.connectorInfo.usersUserSendEnabled;
						}
					}
					else
					{
						sendPermission = true;
						sendGroupPermission = false;
						blockUnknownNumbers = false;
						sendAllowed = true;
					}
					if (sendAllowed == true)
					{
						// Exactly one "to" parameter is expected. Its value is split on semicolons
						// and commas, and each part is trimmed and formatted by numberTemplate;
						// "123;456,789" gives three recipients.
						ToPlusDeviceArray = httpPostData.GetValues("to");
						if (ToPlusDeviceArray == null || ToPlusDeviceArray.Length == 0)
						{
							returnString = "ERROR:301 No recipients found";
						}
						else if (ToPlusDeviceArray.Length == 1)
						{
							if (ToPlusDeviceArray[0].Trim() != "")
							{
								toNumberList = new ArrayList(ToPlusDeviceArray[0].Split(";,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
								foreach (string number in toNumberList)
								{
									sendContactInfo = new Database.ContactRecord();
									sendContactInfo.number = PluginThread.GetToAddressFromTemplate(connectorConfiguration.connectorInfo.numberTemplate, number.Trim());
									// With duplicate removal on, the exact formatted number string
									// is the key, so the first occurrence is kept.
									if (connectorConfiguration.connectorInfo.removeDuplicateNumbers)
									{
										if (sendNumberTable.ContainsKey(sendContactInfo.number) == false)
										{
											sendNumberTable.Add(sendContactInfo.number, sendContactInfo);
											sendContactList.Add(sendContactInfo);
										}
									}
									else
									{
										sendContactList.Add(sendContactInfo);
									}
								}
							}
							else
							{
								returnString = "ERROR:301 No recipients found";
							}
						}
						else
						{
							returnString = "ERROR:302 Multiple to fields detected";
						}

						// Contact names are resolved only for non-guest username/password users.
						// The matching records are reformatted and de-duplicated against the same
						// table as the "to" numbers.
						if (userId != this.guestId && authenticationType == AuthenticationType.UserNamePassword)
						{
							ToPlusDeviceArray = httpPostData.GetValues("contact-name");
							if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
							{
								groupArray = new ArrayList(ToPlusDeviceArray[0].Split(";,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
								validatedList = database.GetSendList(userId, null, groupArray, sendPermission, sendGroupPermission);
								if (validatedList != null)
								{
									foreach (Database.ContactRecord numberItem in validatedList)
									{
										numberItem.number = PluginThread.GetToAddressFromTemplate(connectorConfiguration.connectorInfo.numberTemplate, numberItem.number.Trim());
										if (connectorConfiguration.connectorInfo.removeDuplicateNumbers)
										{
											if (sendNumberTable.ContainsKey(numberItem.number) == false)
											{
												sendNumberTable.Add(numberItem.number, numberItem);
												sendContactList.Add(numberItem);
											}
										}
										else
										{
											sendContactList.Add(numberItem);
										}
									}
								}
							}
						}

						ToPlusDeviceArray = httpPostData.GetValues("from");
						if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
						{
							from = ToPlusDeviceArray[0];
						}

						ToPlusDeviceArray = httpPostData.GetValues("message");
						if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
						{
							message = ToPlusDeviceArray[0];
						}

						ToPlusDeviceArray = httpPostData.GetValues("message-type");
						if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
						{
							messageType = ToPlusDeviceArray[0];
						}

						ToPlusDeviceArray = httpPostData.GetValues("gateway");
						if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
						{
							gateway = ToPlusDeviceArray[0];
						}

						// An unparsable priority or validity period leaves the value at 0.
						ToPlusDeviceArray = httpPostData.GetValues("priority");
						if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
						{
							try
							{
								priority = Convert.ToInt64(ToPlusDeviceArray[0].Trim());
							}
							catch
							{
							}
						}

						ToPlusDeviceArray = httpPostData.GetValues("validity-period");
						if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
						{
							try
							{
								validity_period = Convert.ToInt64(ToPlusDeviceArray[0].Trim());
							}
							catch
							{
							}
						}

						// Every message-guid value is kept, and the values are handed out in
						// order, one per message created below. With two GUIDs and three
						// recipients, the third recipient gets a fresh GUID.
						ToPlusDeviceArray = httpPostData.GetValues("message-guid");
						if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
						{
							try
							{
								messageGuidArray = ToPlusDeviceArray;
							}
							catch
							{
							}
						}

						ToPlusDeviceArray = httpPostData.GetValues("message-info");
						if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
						{
							try
							{
								replace_info = ToPlusDeviceArray[0];
							}
							catch
							{
							}
						}

						ToPlusDeviceArray = httpPostData.GetValues("scheduled");
						if (ToPlusDeviceArray != null && ToPlusDeviceArray.Length > 0)
						{
							try
							{
								// Parsed with the current culture; a value that fails to parse
								// leaves DateTime.MinValue.
								scheduled = DateTime.Parse(ToPlusDeviceArray[0]);
							}
							catch
							{
							}
						}

						blockedList.Clear();
						if (sendContactList.Count > 0)
						{
							// Allowed contacts are added to numberArray and the rest come back in
							// blockedList. When unknown numbers are not blocked, the rejected ones
							// are moved into the send list instead.
							numberArray.AddRange(database.GetValidNumberListFromContacts(userId, sendContactList, ref blockedList, sendPermission, sendGroupPermission));
							if (blockUnknownNumbers == false)
							{
								numberArray.AddRange(blockedList);
								blockedList.Clear();
							}
							// Each blocked number is recorded once, compared case-insensitively,
							// as a status-300 record that is stored along with the queued
							// messages.
							foreach (Database.ContactRecord sendContact in blockedList)
							{
								if (sendNumberList.Contains(sendContact.number.ToLowerInvariant()) == false)
								{
									sendNumberList.Add(sendContact.number.ToLowerInvariant());
									queryMsg = new Database.MessageOutRecord();
									queryMsg.to = sendContact.number;
									queryMsg.from = from;
									queryMsg.message = message;
									queryMsg.messageType = messageType;
									queryMsg.messageGuid = messageGuid;
									queryMsg.statusCode = 300;
									queryMsg.statusText = Resources.GetString("Error.NumberBlocked");
									queryMsg.userId = userId;
									queryMsg.userInfo = messageGuid;
									queuedMessagList.Add(queryMsg);
								}
							}
						}

						// An empty string means the result lines for each recipient will be
						// appended below, one per line.
						if (numberArray.Count == 0)
						{
							if (blockedList.Count > 0)
							{
								returnString = "ERROR:301 Number(s) blocked, the numbers were not found in the contact list";
							}
							else
							{
								returnString = "ERROR:301 No recipients found";
							}
						}
						else
						{
							returnString = "";
						}
						// Cleared so that it now holds only the lower-cased, trimmed numbers that
						// are actually posted.
						sendNumberTable.Clear();

						foreach (Database.ContactRecord numberEntry in numberArray)
						{
							// A single contact's number field can hold several numbers separated
							// by semicolons or commas, and each one becomes its own message.
							sendNumberArray = numberEntry.number.Trim().Split(";,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
							foreach (string number in sendNumberArray)
							{
								// A number enters the table only after it is posted, so a repeated
								// number that was rejected is tried again. The GUID index advances
								// for every attempt, whether it is accepted or rejected.
								if (connectorConfiguration.connectorInfo.removeDuplicateNumbers == false || sendNumberTable.ContainsKey(number.ToLowerInvariant().Trim()) == false)
								{
									if (messageGuidArray.Length > messageGuidIndex)
									{
										messageGuid = messageGuidArray[messageGuidIndex];
									}
									else
									{
										messageGuid = Guid.NewGuid().ToString().ToLowerInvariant();
									}
									messageGuidIndex = messageGuidIndex + 1;

									messageOutInfo = new PluginThread.MessageOutInfo();

									messageOutInfo.from = from;
									// When no sender is given, the authenticated user's name is
									// used.
									if (messageOutInfo.from == "" && userRecord != null)
									{
										messageOutInfo.from = userRecord.userName;
									}
									messageOutInfo.to = number;
									messageOutInfo.message = message;
									messageOutInfo.messageType = messageType;
									messageOutInfo.gateway = gateway;
									messageOutInfo.messageGuid = messageGuid;
									messageOutInfo.messageInfo = replace_info;
									messageOutInfo.userInfo = messageGuid;
									messageOutInfo.scheduled = scheduled;
									messageOutInfo.userId = userId;
									messageOutInfo.userName = login_id;

									// A non-zero configured default priority overrides the
									// priority sent in the request.
									if (connectorConfiguration.connectorInfo.defaultApiPriority == 0)
									{
										messageOutInfo.priority = priority;
									}
									else
									{
										messageOutInfo.priority = connectorConfiguration.connectorInfo.defaultApiPriority;
									}
									messageOutInfo.validityPeriod = validity_period;

									// The message-out callback runs only when callbacks are
									// enabled on the connector and globally and posting of
									// outgoing messages is turned on; its result decides whether
									// the message is kept.
									keepMessageOut = (connectorConfiguration.connectorInfo.enableHttpCallBacks == false || GlobalOptions.httpCallbacksEnabled == false || GlobalOptions.httpCallBacksPostMessageOut == false);
									if (keepMessageOut == false)
									{
										// Saved and restored around the callback, so the GUID and
										// user id posted below are the values set here, whatever
										// the callback does to them.
										originalUserInfo = messageOutInfo.userInfo;
										originalUserId = messageOutInfo.userId;

										keepMessageOut = httpCallback.SendMessageOutCallback(moduleName, messageOutInfo, httpListenerRequest.RemoteEndPoint.Address.ToString(), GlobalOptions.httpCallBacksMessageOutResponse, true);

										messageOutInfo.userInfo = originalUserInfo;
										messageOutInfo.userId = originalUserId;

										if (this.TraceLogEnabled && messageOutInfo.httpCallbackInfo != "")
										{
											SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", messageOutInfo.httpCallbackInfo);
											SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", "    query:     " + messageOutInfo.httpCallbackQuery);
											SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", "    result:    " + messageOutInfo.httpCallbackResult);
											SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", "    action:    " + (keepMessageOut ? "message accepted" : "message blocked"));
										}
										if (messageOutInfo.httpCallbackException != null)
										{
											// The log text shows which way the
											// httpCallBacksMessageOutResponse option, also passed
											// to the callback, resolves a failed callback.
											string messageString = "HTTP callback 'message_out' failed, " + (GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");
											PostEventLog(DateTime.Now, EventError, messageString, messageOutInfo.httpCallbackException.ToString());
											if (this.TraceLogEnabled)
											{
												SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", "    exception: " + messageString + " " + messageOutInfo.httpCallbackException.Message);
											}
										}
									}

									// The whitelist is checked only for messages still kept and
									// only when a whitelist is configured.
									if (keepMessageOut && connectorConfiguration.connectorInfo.numberWhitelist.Length > 0)
									{
										keepMessageOut = BlackWhiteList.CheckWhiteList(messageOutInfo.to, connectorConfiguration.connectorInfo.numberWhitelist);
										if (keepMessageOut == false)
										{
											PostEventLog(DateTime.Now, PluginThread.EventWarning, string.Format(Resources.GetString("InvalidDestinationNumber"), messageOutInfo.to), "");
											SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", string.Format(Resources.GetString("InvalidDestinationNumber"), messageOutInfo.to));
										}
									}

									if (keepMessageOut)
									{
										// This XML goes on the database record, not on the posted
										// message. Contacts with recordId -1 get only UserIndex.
										userInfoStringWriter = new StringWriter();
										userInfoXmlWriter = new XmlTextWriter(userInfoStringWriter);
										userInfoXmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
										userInfoXmlWriter.WriteStartElement("UserInfo");
										userInfoXmlWriter.WriteElementString("UserIndex", messageGuid);
										if (numberEntry.recordId != -1)
										{
											userInfoXmlWriter.WriteElementString("ContactId", numberEntry.recordId.ToString());
											userInfoXmlWriter.WriteElementString("ContactName", numberEntry.name);
										}
										userInfoXmlWriter.WriteEndElement();
										userInfoXmlWriter.Close();

										if (connectorConfiguration.connectorInfo.removeDuplicateNumbers)
										{
											sendNumberTable.Add(number.ToLowerInvariant().Trim(), numberEntry.number);
										}

										// Each accepted number adds a line "OK: <guid>", because
										// userInfo carries the message GUID; for example "OK:
										// a1\r\nERROR:311 Message rejected".
										PostMessageOut(messageOutInfo);
										if (returnString != "")
										{
											returnString = returnString + "\r\n";
										}
										returnString = returnString + "OK: " + messageOutInfo.userInfo;

										queryMsg = new Database.MessageOutRecord();
										queryMsg.to = number.Trim();
										queryMsg.from = from;
										if (queryMsg.from == "" && userRecord != null)
										{
											queryMsg.from = userRecord.userName;
										}
										queryMsg.message = message;
										queryMsg.messageType = messageType;
										queryMsg.messageGuid = messageGuid;
										queryMsg.statusCode = 100;
										queryMsg.statusText = "Message in send queue";
										queryMsg.userInfo = userInfoStringWriter.ToString();
										queryMsg.userId = userId;

										queuedMessagList.Add(queryMsg);

										// When replies are routed back to users, a history record
										// links each sent number to the sender. A user id that is
										// not numeric leaves the record's userId at its default.
										if (connectorConfiguration.connectorInfo.messageInReplyToUserEnabled)
										{
											userInfoStringWriter = new StringWriter();
											userInfoXmlWriter = new XmlTextWriter(userInfoStringWriter);
											userInfoXmlWriter.Formatting = Formatting.Indented;
											userInfoXmlWriter.WriteStartElement("UserInfo");
											userInfoXmlWriter.WriteElementString("UserId", userId);
											userInfoXmlWriter.WriteEndElement();
											userInfoXmlWriter.Close();

											sendSMSHistoryRecord = new Database.SendSMSHistoryRecord();
											try { sendSMSHistoryRecord.userId = Convert.ToInt64(userId); }
											catch { }
											sendSMSHistoryRecord.to = messageOutInfo.to;
											sendSMSHistoryRecord.userInfo = userInfoStringWriter.ToString();
											
											sendSMSHistoryList.Add(sendSMSHistoryRecord);
										}
									}
									else
									{
										if (returnString != "")
										{
											returnString = returnString + "\r\n";
										}
										// Falls back to code 311 and "Message rejected" when
										// neither the callback nor the whitelist check supplied an
										// error.
										string retVal = (messageOutInfo.errorCode == "" ? "311" : messageOutInfo.errorCode);
										string retText = (messageOutInfo.errorText == "" ? "Message rejected" : messageOutInfo.errorText);
										returnString = returnString + String.Format("ERROR:{0} {1}", retVal, retText);
									}
								}
							}
						}
						// A failed database write is only logged; the messages are already posted
						// and the response text is unchanged.
						try
						{
							if (queuedMessagList.Count > 0)
							{
								database.AddMessageOutRecordList(queuedMessagList);
							}
						}
						catch (Exception err)
						{
							PostEventLog(DateTime.Now, EventError, err.Message, err.ToString());
						}
						if (sendSMSHistoryList.Count > 0)
						{
							// The cutoff passed along is the current time minus the configured
							// reply expiry span.
							database.AddSendSMSHistoryRecordList(sendSMSHistoryList, DateTime.Now.Subtract(connectorConfiguration.connectorInfo.messageInReplyToUserExpiresTimeSpan));
						}
					}
					else
					{
						returnString = "ERROR:307 Operation not allowed";
					}
				}
			}
			catch (Exception Exc)
			{
				PostEventLog(DateTime.Now, EventError, Exc.Message, Exc.ToString());
			}

			// The accumulated result lines are passed through GetApiResponseString to form the
			// reply.
			return GetApiResponseString(returnString);
		}

		/// <summary>
		/// Looks up a queued message by its message-id for the authenticated user and requests its
		/// removal from the send queue. The reply only confirms that the request was posted.
		/// </summary>
		private string HttpUpdateSentMessage(IHttpRequest httpListenerRequest)
		{
			// Kept when authentication fails without AuthenticateUser replacing it, or when an
			// exception occurs before a result is set.
			string returnString = "ERROR:309 Message id not found";
			string login_id = "";
			string password = "";
			string message_guid = "";
			string userId = "";
			string[] messageGuidArray;
			Database.MessageOutRecord queuedMessage;
			NameValueCollection httpPostData;
			Database.UserInfoRecord userRecord = null;
			AuthenticationType authenticationType = AuthenticationType.None;

			try
			{
				if (httpListenerRequest.BodyIsComplete == true &&
					httpListenerRequest.Method.ToUpperInvariant().Trim() == "POST")
				{
					httpPostData = HttpUtility.ParseQueryString(GetHttpPostQueryString(httpListenerRequest), Encoding.UTF8);
				}
				else
				{
					httpPostData = HttpUtility.ParseQueryString(httpListenerRequest.Uri.Query, Encoding.UTF8);
				}

				messageGuidArray = httpPostData.GetValues("username");
				if (messageGuidArray != null && messageGuidArray.Length > 0)
				{
					login_id = messageGuidArray[0];
				}

				messageGuidArray = httpPostData.GetValues("password");
				if (messageGuidArray != null && messageGuidArray.Length > 0)
				{
					password = messageGuidArray[0];
				}

				authenticationType = AuthenticateUser(login_id, password, httpListenerRequest.RemoteEndPoint.Address.ToString(), ref userRecord, ref userId, ref returnString);
				if (authenticationType != AuthenticationType.None)
				{
					// Only the first message-id value is used; a missing id leaves an empty
					// string, which is passed to the lookup unchanged.
					messageGuidArray = httpPostData.GetValues("message-id");
					if (messageGuidArray != null && messageGuidArray.Length > 0)
					{
						message_guid = messageGuidArray[0];
					}

					try
					{
						// The lookup includes the user id, so a caller can only match messages
						// queued under its own id.
						queuedMessage = database.GetQueuedMessageOutRecordFromMessageGuid(message_guid, userId);
						if (queuedMessage != null)
						{
							PluginThread.MessageOutInfo messageOutInfo = new PluginThread.MessageOutInfo();
							// The removal request identifies the message by the GUID in userInfo
							// together with the user id, the same fields set on messages posted by
							// HttpSendMessage.
							messageOutInfo.userInfo = message_guid;
							messageOutInfo.userId = userId;

							this.PostRemoveFromSendQueue(messageOutInfo);
							returnString = String.Format("OK: Message with id \"{0}\" marked for removal.", message_guid);
						}
						else
						{
							returnString = String.Format("ERROR:309 Message with id \"{0}\" not found in the send queue.", message_guid);
						}
					}
					catch (Exception err)
					{
						// A failed lookup is logged and leaves the "message id not found" default
						// as the reply.
						PostEventLog(DateTime.Now, EventError, err.Message, err.ToString());
					}
				}
			}
			catch (Exception Exc)
			{
				PostEventLog(DateTime.Now, EventError, Exc.Message, Exc.ToString());
			}

			return GetApiResponseString(returnString);
		}
	}
}
