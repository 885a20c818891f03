/*
 * Handles three XML-over-HTTP contact requests for the connector: saving edited contacts and
 * groups, returning one filtered page of the contact list, and returning a compact list of
 * undeleted contacts. Each method reads the request body as UTF-8 and writes it to the trace log
 * when tracing is on. It then pulls the login id from the Request element, resolves the user with
 * database.GetLogin, and maps the user type to common and private management rights taken from the
 * connector configuration. The two list methods reuse the contactList stored on the user record
 * when it is already set. ContactListHash combines the shared publicContactListHash with the
 * user's own hash, and the edit method replaces the shared part whenever a common-list contact is
 * submitted. Any exception is posted to the event log and the caller gets the fixed "ERROR:310"
 * string.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;

namespace WebConnector
{
	public partial class WebConnector : Weldador.ConnectorPluginThread
	{
		/// <summary>
		/// Parses every Contact element into a ContactRecord and passes the whole batch to
		/// database.EditContactList in one call, along with the caller's record id and rights. The
		/// reply is a Response holding RecordsChanged, or error 305 when the login id is not
		/// recognised.
		/// </summary>
		private string XmlEditContact(HttpServer.IHttpRequest httpListenerRequest)
		{
			// Returned unchanged when anything throws before the response is built, including
			// malformed XML in the body.
			string returnString = "ERROR:310 Invalid XML format";

			string message;

			StreamReader httpRequestStreamReader;
			XmlTextReader xmlRequestMessage;

			StringWriter responseStringWriter;
			XmlTextWriter xmlResponseMessage;

			// Depth markers recording where each nested element started; each loop stops when the
			// reader is back at that depth, which is the element's end tag.
			int rootLoop;
			int contactGroupLoop;
			int groupLoop;

			string loginId = null;

			Database.ContactRecord contact = null;

			Database.UserRecord user = new Database.UserRecord();

			Database.ContactGroupRecord contactGroup;
			// Collects the parsed Contact records in document order.
			ArrayList contactList = new ArrayList();

			bool validLogin = false;
			int recordsChanged = 0;

			bool canManageCommon = false;
			bool canManagePrivate = false;

			// Set when any submitted contact targets the common list, so the shared hash is
			// renewed after saving.
			bool containsPublic = false;

			try
			{
				// The body is read completely into a string so it can be both trace-logged and
				// parsed.
				httpRequestStreamReader = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				message = httpRequestStreamReader.ReadToEnd();

				if (this.TraceLogEnabled == true)
				{
					SaveTraceLogLine(System.DateTime.Now, Weldador.ThreadBase.TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + message);
				}

				xmlRequestMessage = new XmlTextReader(new System.IO.StringReader(message));
				// With no resolver, the reader does not fetch external DTDs or entities named in
				// the request.
				xmlRequestMessage.XmlResolver = null;

				// Scans the whole document, so Request and Contact elements are recognised at any
				// depth, not only at the top level.
				while (xmlRequestMessage.Read())
				{
					// Matches only the exact name "Request", while the child names below are
					// compared case-insensitively.
					if (xmlRequestMessage.Name == "Request")
					{
						rootLoop = xmlRequestMessage.Depth;
						xmlRequestMessage.Read();
						while (xmlRequestMessage.Depth != rootLoop)
						{
							if (xmlRequestMessage.Name.ToLowerInvariant() == "loginid")
							{
								// ReadString consumes the element's text and leaves the reader on
								// its end tag; the Read at the bottom of the loop then moves past
								// it.
								loginId = xmlRequestMessage.ReadString();
							}
							xmlRequestMessage.Read();
						}
					}

					// Each Contact element starts a fresh record. Its children fill fields by
					// case-insensitive name, and unknown children are skipped by the loop's Read.
					if (xmlRequestMessage.Name.ToLowerInvariant() == "contact")
					{
						contact = new Database.ContactRecord();

						rootLoop = xmlRequestMessage.Depth;
						xmlRequestMessage.Read();
						while (xmlRequestMessage.Depth != rootLoop)
						{
							if (xmlRequestMessage.Name.ToLowerInvariant() == "recordid")
							{
                                // A missing or non-numeric id is swallowed, so recordId keeps the
                                // value ContactRecord starts with.
                                try {  contact.recordId = Convert.ToInt64(xmlRequestMessage.ReadString()); } catch {}
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "action")
							{
								contact.action = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "listname")
							{
								// Lower-cased so the comparison with "webconnector:common" below
								// ignores case.
								contact.listName = xmlRequestMessage.ReadString().ToLowerInvariant();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "contacttype")
							{
								// Only the text "group", in any case, marks a group; any other
								// value gives a plain contact.
								contact.isGroup = (xmlRequestMessage.ReadString().ToLowerInvariant() == "group");
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "name")
							{
								contact.name = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "firstname")
							{
								contact.firstName = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "lastname")
							{
								contact.lastName = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "device")
							{
								contact.device = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "number")
							{
								contact.number = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "messagetype")
							{
								contact.messageType = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "tags")
							{
								contact.tags = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "notes")
							{
								contact.notes = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "field1")
							{
								contact.field1 = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "field2")
							{
								contact.field2 = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "field3")
							{
								contact.field3 = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "field4")
							{
								contact.field4 = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "field5")
							{
								contact.field5 = xmlRequestMessage.ReadString();
							}
							// ContactList lists a group's members. Each nested Contact gives a
							// member contact id and a schedule, which are stored as a
							// ContactGroupRecord in the group's contactGroupList.
							if (xmlRequestMessage.Name.ToLowerInvariant() == "contactlist")
							{
								contactGroup = new Database.ContactGroupRecord();

								groupLoop = xmlRequestMessage.Depth;
								xmlRequestMessage.Read();
								while (xmlRequestMessage.Depth != groupLoop)
								{
									// Nested Contact elements here are member references and not
									// new records, because this inner loop consumes them before
									// the outer scan can see them.
									if (xmlRequestMessage.Name.ToLowerInvariant() == "contact")
									{
										contactGroup = new Database.ContactGroupRecord();

										contactGroupLoop = xmlRequestMessage.Depth;
										xmlRequestMessage.Read();
										while (xmlRequestMessage.Depth != contactGroupLoop)
										{
											if (xmlRequestMessage.Name.ToLowerInvariant() == "id")
											{
                                                try {  contactGroup.contactId = Convert.ToInt64(xmlRequestMessage.ReadString()); } catch {}
												
											}
											if (xmlRequestMessage.Name.ToLowerInvariant() == "schedule")
											{
												contactGroup.schedule = xmlRequestMessage.ReadString();
											}
											xmlRequestMessage.Read();
										}

										// This is the same list the GroupList branch fills. Here
										// contactId is set, while the GroupList branch sets
										// groupId.
										contact.contactGroupList.Add(contactGroup);
									}
									xmlRequestMessage.Read();
								}
							}
							// GroupList lists the groups a plain contact belongs to; each Group
							// child's id goes into groupId instead of contactId.
							if (xmlRequestMessage.Name.ToLowerInvariant() == "grouplist")
							{
								contactGroup = new Database.ContactGroupRecord();

								groupLoop = xmlRequestMessage.Depth;
								xmlRequestMessage.Read();
								while (xmlRequestMessage.Depth != groupLoop)
								{
									if (xmlRequestMessage.Name.ToLowerInvariant() == "group")
									{
										contactGroup = new Database.ContactGroupRecord();

										contactGroupLoop = xmlRequestMessage.Depth;
										xmlRequestMessage.Read();
										while (xmlRequestMessage.Depth != contactGroupLoop)
										{
											if (xmlRequestMessage.Name.ToLowerInvariant() == "id")
											{
                                                try {  contactGroup.groupId = Convert.ToInt64(xmlRequestMessage.ReadString()); } catch {}
											}
											if (xmlRequestMessage.Name.ToLowerInvariant() == "schedule")
											{
												contactGroup.schedule = xmlRequestMessage.ReadString();
											}
											xmlRequestMessage.Read();
										}

										contact.contactGroupList.Add(contactGroup);
									}
									xmlRequestMessage.Read();
								}
							}
							xmlRequestMessage.Read();
						}

						// Tested after the element is fully read, so ListName may appear anywhere
						// inside Contact.
						if (contact.listName == "webconnector:common")
						{
							containsPublic = true;
						}

						// Only an empty string gets the placeholder name; a name that is still
						// null is left as it is.
						if (contact.isGroup == false && contact.name == "")
						{
							contact.name = "New contact";
						}
						if (contact.isGroup == true && contact.name == "")
						{
							contact.name = "New group";
						}

						contactList.Add(contact);
					}
				}

				// GetLogin is called for any login id other than the empty string, which includes
				// the case where no LoginId element was sent.
				if (loginId != "")
				{
					// A null result means the login id is unknown, and the reply carries error
					// 305.
					user = database.GetLogin(loginId);
					if (user != null)
					{
						validLogin = true;
						user.userInfo.recordId.ToString();
					}
				}

				if (validLogin == true)
				{
					// userType is matched exactly against "Administrator" and "Supervisor"; any
					// other value falls back to the ordinary-user settings.
					if (user.userInfo.userType == "Administrator")
					{
						canManageCommon = connectorConfiguration.connectorInfo.usersAdminManageCommonContacts;
						canManagePrivate = connectorConfiguration.connectorInfo.usersAdminManagePrivateContacts;
					}
					else if (user.userInfo.userType == "Supervisor")
					{
						canManageCommon = connectorConfiguration.connectorInfo.usersSuperManageCommonContacts;
						canManagePrivate = connectorConfiguration.connectorInfo.usersSuperManagePrivateContacts;
					}
					else
					{
						canManageCommon = connectorConfiguration.connectorInfo.usersUserManageCommonContacts;
						canManagePrivate = connectorConfiguration.connectorInfo.usersUserManagePrivateContacts;
					}
				}

				if (validLogin == true)
				{
					// The database applies the whole batch using the user's record id and both
					// rights flags, and returns the number of changed records that is echoed back.
					recordsChanged = database.EditContactList(contactList, user.userInfo.recordId, canManageCommon, canManagePrivate);

					if (containsPublic == true)
					{
						// A new random GUID replaces the shared hash prefix, so every client's
						// ContactListHash changes after a common-list edit.
						this.publicContactListHash = System.Guid.NewGuid().ToString().ToLowerInvariant();
					}

					responseStringWriter = new StringWriter();
					xmlResponseMessage = new XmlTextWriter(responseStringWriter);
					xmlResponseMessage.Formatting = Formatting.Indented;

					// Written as a processing instruction so the declaration names UTF-8;
					// WriteStartDocument on a StringWriter would take the writer's UTF-16 encoding
					// instead.
					xmlResponseMessage.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlResponseMessage.WriteStartElement("Response");

					xmlResponseMessage.WriteElementString("RecordsChanged", recordsChanged.ToString());

					xmlResponseMessage.WriteEndElement();

					// Closing flushes the writer, so responseStringWriter holds the complete
					// document before it is read.
					xmlResponseMessage.Close();
				}
				else
				{
					// Builds a Response element carrying WebServerErrorCode and
					// WebServerErrorText.
					responseStringWriter = new StringWriter();
					xmlResponseMessage = new XmlTextWriter(responseStringWriter);
					xmlResponseMessage.Formatting = Formatting.Indented;

					xmlResponseMessage.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlResponseMessage.WriteStartElement("Response");

					if (validLogin == false)
					{
						xmlResponseMessage.WriteElementString("WebServerErrorCode", "305");
						xmlResponseMessage.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						xmlResponseMessage.WriteElementString("WebServerErrorCode", "306");
						xmlResponseMessage.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					xmlResponseMessage.WriteEndElement();
					xmlResponseMessage.Close();
				}

				// Reached only when nothing threw; otherwise the default error string is returned.
				returnString = responseStringWriter.ToString();
			}
			catch (Exception ex)
			{
				// Logs the message and the full exception text; the caller still receives
				// returnString unchanged.
				this.PostEventLog(System.DateTime.Now, Weldador.ThreadBase.EventError, ex.Message, ex.ToString());
			}
			return returnString;
		}

		/// <summary>
		/// Returns one page of the caller's contacts, optionally narrowed by a filter keyword and a
		/// selected tag, together with the cached tag list. When ContactId matches a record, that
		/// record's full details are included as SelectedContact.
		/// </summary>
		private string XmlRequestContactPage(HttpServer.IHttpRequest httpListenerRequest)
		{
			string returnString = "ERROR:310 Invalid XML format";

			string message;

			StreamReader httpRequestStreamReader;
			XmlTextReader xmlRequestMessage;

			StringWriter responseStringWriter;
			XmlTextWriter xmlResponseMessage;

			int rootLoop;

			string loginId = null;
			string requestUserId = null;
			string requestContactId = null;
			Database.ContactRecord selectedContact = null;
			string memberList = "";
			// Defaults used when the request omits Page or PageLength; the length is raised to at
			// least 10 before paging.
			int page = 1;
			int pageLength = 25;
			int pageCount = 1;

			int firstRecordId = 0;
			int lastRecordId = pageLength - 1;

			Database.UserRecord user = new Database.UserRecord();
			bool validLogin = false;

			int loop;
			ArrayList contactList = new ArrayList();
			ArrayList contactListSlice = new ArrayList();

			string[] searchList;

			string searchCheck;
			string searchFilter = null;
			string searchSelectedTag = null;

			// Maps each lower-cased tag to the first spelling seen, so tags that differ only in
			// case appear once.
			Hashtable searchedTags = new Hashtable();

			ArrayList sortedTags = new ArrayList();

			Database.ContactRecord contact;

			bool canManagePrivate = false;
			bool includePrivate = false;
			bool canManageCommon = false;
			bool hasCommonRecords = false;
			bool hasPrivateRecords = false;

			try
			{
				httpRequestStreamReader = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				message = httpRequestStreamReader.ReadToEnd();

				if (this.TraceLogEnabled == true)
				{
					SaveTraceLogLine(System.DateTime.Now, Weldador.ThreadBase.TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + message);
				}

				xmlRequestMessage = new XmlTextReader(new System.IO.StringReader(message));
				xmlRequestMessage.XmlResolver = null;

				while (xmlRequestMessage.Read())
				{
					if (xmlRequestMessage.Name == "Request")
					{
						rootLoop = xmlRequestMessage.Depth;
						xmlRequestMessage.Read();
						while (xmlRequestMessage.Depth != rootLoop)
						{
							if (xmlRequestMessage.Name.ToLowerInvariant() == "loginid")
							{
								loginId = xmlRequestMessage.ReadString();
							}

							if (xmlRequestMessage.Name.ToLowerInvariant() == "page")
							{
								// A non-numeric Page value is ignored and the default of 1 stays.
								try { page = Convert.ToInt32(xmlRequestMessage.ReadString()); } catch { }
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "pagelength")
							{
								try { pageLength = Convert.ToInt32(xmlRequestMessage.ReadString()); } catch { }
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "contactid")
							{
								// Kept as text and compared with each record id's string form, so
								// "007" does not select record 7.
								requestContactId = xmlRequestMessage.ReadString();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "filter")
							{
								searchFilter = xmlRequestMessage.ReadString().ToLowerInvariant();
							}
							if (xmlRequestMessage.Name.ToLowerInvariant() == "selectedtag")
							{
								// Wrapped in commas so it matches a whole entry in the
								// comma-joined tag string built for each contact; for example
								// "vip" becomes ",vip," and does not match a tag "vips".
								searchSelectedTag = ("," + xmlRequestMessage.ReadString() + ",").ToLowerInvariant();
							}
							xmlRequestMessage.Read();
						}
					}
				}

				if (loginId != "")
				{
					user = database.GetLogin(loginId);
					if (user != null)
					{
						validLogin = true;
						// The user's record id is passed as a string to GetContactList.
						requestUserId = user.userInfo.recordId.ToString();
					}
				}

				if (validLogin == true)
				{
					// In multi-user mode the rights come from configuration by user type. In
					// single-user mode they are fixed: private management on, and both other flags
					// off.
					if (multiUser == true)
					{
						includePrivate = true;

						if (user.userInfo.userType == "Administrator")
						{
							canManagePrivate = connectorConfiguration.connectorInfo.usersAdminManagePrivateContacts;
							canManageCommon = connectorConfiguration.connectorInfo.usersAdminManageCommonContacts;
						}
						else if (user.userInfo.userType == "Supervisor")
						{
							canManagePrivate = connectorConfiguration.connectorInfo.usersSuperManagePrivateContacts;
							canManageCommon = connectorConfiguration.connectorInfo.usersSuperManageCommonContacts;
						}
						else
						{
							canManagePrivate = connectorConfiguration.connectorInfo.usersUserManagePrivateContacts;
							canManageCommon = connectorConfiguration.connectorInfo.usersUserManageCommonContacts;
						}
					}
					else
					{
						canManagePrivate = true;
						includePrivate = false;

						canManageCommon = false;
					}
				}


				if (validLogin == true)
				{
					// The list is fetched only when the user record has none; later requests reuse
					// the stored list.
					if (user.contactList == null)
					{
						user.contactList = database.GetContactList(requestUserId, canManagePrivate, includePrivate, canManageCommon);
					}
					contactList = user.contactList;



					foreach (Database.ContactRecord contact2 in contactList)
					{
						// Tags and the common/private flags are gathered only while the user has
						// no tag list yet; the results are stored on the user after the loop.
						if (user.tagList == null)
						{
							// A userId of -1 marks a common record; any other value marks a
							// private one.
							if (contact2.userId == -1)
							{
								hasCommonRecords = true;
							}
							if (contact2.userId != -1)
							{
								hasPrivateRecords = true;
							}

							// Empty entries are dropped and each tag is trimmed. For " Red, red
							// ,blue" the table ends up holding red→"Red" and blue→"blue".
							searchList = contact2.tags.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

							
							foreach (string searchItem in searchList)
							{
								searchCheck = searchItem.Trim();
								if (searchCheck != "")
								{
									if (searchedTags.ContainsKey(searchCheck.ToLowerInvariant()) == false)
									{
										searchedTags.Add(searchCheck.ToLowerInvariant(), searchCheck);
									}
								}
							}

							// Rebuilt from the table values on every pass, so after the loop it
							// holds all distinct tags, sorted.
							sortedTags = new ArrayList(searchedTags.Values);
							sortedTags.Sort();
						}

						// A null filter passes every record; otherwise the lower-cased Filter
						// picks a subset, and an unrecognised value passes none.
						// privategroupcontacts and commoncontactgroups do not test userId, so they
						// take undeleted contacts or groups from both lists.
						if ((searchFilter == null)
							|| ((contact2.isDeleted && searchFilter == "deleted")
								|| ((!contact2.isDeleted) && searchFilter == "notdeleted")
								|| ((searchFilter == "commongroupcontacts") && contact2.userId == -1 && !contact2.isDeleted && !contact2.isGroup)
								|| ((searchFilter == "privategroupcontacts") && !contact2.isDeleted && !contact2.isGroup)
								|| ((searchFilter == "commoncontactgroups") && !contact2.isDeleted && contact2.isGroup)
								|| ((searchFilter == "privatecontactgroups") && contact2.userId != -1 && !contact2.isDeleted && contact2.isGroup)
								)
							)
						{
							// Rebuilds the tags as ",a,b," with trimmed entries, so "A, b" becomes
							// ",a,b," after lower-casing and contains ",b,".
							searchCheck = "";

							searchList = contact2.tags.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
							foreach (string searchItem in searchList)
							{
								searchCheck = searchCheck + "," + searchItem.Trim();
							}
							searchCheck = searchCheck + ",";


							// The pseudo-tags "<common>" and "<private>" select by list instead of
							// by tag text.
							if ((searchSelectedTag == null)
								|| ((searchSelectedTag == ",<common>,") && contact2.userId == -1)
								|| ((searchSelectedTag == ",<private>,") && contact2.userId != -1)
								|| (searchCheck.ToLowerInvariant().Contains(searchSelectedTag))
								)
							{
								contactListSlice.Add(contact2);
							}
						}

						// The selected contact is looked up across the whole list, whatever the
						// filter and tag.
						if (requestContactId == contact2.recordId.ToString())
						{
							selectedContact = contact2;
						}
					}

					if (user.tagList == null)
					{
						user.hasCommonRecords = hasCommonRecords;
						user.hasPrivateRecords = hasPrivateRecords;
						user.tagList = sortedTags;
					}

					// Lengths below 10, including zero and negative values, become 10, which also
					// keeps the division and modulo below from dividing by zero.
					if (pageLength < 10)
					{
						pageLength = 10;
					}
					
					// Ceiling division: 53 matches with length 25 give 2 full pages plus a
					// remainder of 3, so 3 pages. An empty slice still reports one page.
					pageCount = contactListSlice.Count / pageLength;
					if ((contactListSlice.Count % pageLength) > 0)
					{
						pageCount++;
					}
					if (pageCount < 1)
					{
						pageCount = 1;
					}

					// Out-of-range page numbers are clamped into 1..pageCount.
					if (page > pageCount)
					{
						page = pageCount;
					}
					if (page < 1)
					{
						page = 1;
					}

					// Zero-based inclusive range into the slice. Page 3 of length 25 covers
					// 50..74, trimmed to 50..52 when 53 records match; with no matches the range
					// becomes 0..-1 and no Contact elements are written.
					firstRecordId = (page - 1) * pageLength;
					lastRecordId = firstRecordId + pageLength - 1;

					if (lastRecordId >= contactListSlice.Count)
					{
						lastRecordId = contactListSlice.Count - 1;
					}

					responseStringWriter = new StringWriter();
					xmlResponseMessage = new XmlTextWriter(responseStringWriter);



					xmlResponseMessage.Formatting = Formatting.Indented;

					{

						xmlResponseMessage.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

						xmlResponseMessage.WriteStartElement("ContactList");

						// The shared hash followed by the user's own hash, so a change to either
						// changes the value the client compares.
						xmlResponseMessage.WriteElementString("ContactListHash", this.publicContactListHash + user.userInfo.contactListHash);

						xmlResponseMessage.WriteElementString("Page", page.ToString());
						xmlResponseMessage.WriteElementString("PageCount", pageCount.ToString());
						xmlResponseMessage.WriteElementString("PageLength", pageLength.ToString());

						if (user.tagList.Count >= 0)
						{
							xmlResponseMessage.WriteStartElement("TagList");

							// These flags were cached together with the tag list, not recomputed
							// for this page or filter.
							xmlResponseMessage.WriteElementString("HasCommonNameList", user.hasCommonRecords ? "1" : "0");
							xmlResponseMessage.WriteElementString("HasPrivateNameList", user.hasPrivateRecords ? "1" : "0");

							foreach (string tag in user.tagList)
							{
								xmlResponseMessage.WriteElementString("Tag", tag);
							}

							xmlResponseMessage.WriteEndElement();
						}



						// For a group, MemberList carries member contact ids. For a contact, it
						// carries the ids of the groups it belongs to.
						if (selectedContact != null)
						{
							if (selectedContact.isGroup)
							{
								xmlResponseMessage.WriteStartElement("SelectedContact");

								xmlResponseMessage.WriteElementString("ContactType", "Group");

								xmlResponseMessage.WriteElementString("RecordId", selectedContact.recordId.ToString());
								xmlResponseMessage.WriteElementString("UserId", selectedContact.userId.ToString());
								xmlResponseMessage.WriteElementString("ListName", selectedContact.listName);

								xmlResponseMessage.WriteElementString("Name", selectedContact.name);
								xmlResponseMessage.WriteElementString("Tags", selectedContact.tags);
								xmlResponseMessage.WriteElementString("Notes", selectedContact.notes);

								xmlResponseMessage.WriteElementString("MemberCount", selectedContact.undeletedMemberCount.ToString());

								xmlResponseMessage.WriteElementString("IsDeleted", selectedContact.isDeleted ? "1" : "0");

								// Ids are joined with commas and no trailing separator; members 4,
								// 9 and 12 give "4,9,12".
								memberList = "";
								foreach (Database.ContactGroupRecord contactGroupRecord in selectedContact.contactGroupList)
								{
									if (memberList != "")
									{
										memberList = memberList + ",";
									}
									memberList = memberList + contactGroupRecord.contactId.ToString();
								}
								xmlResponseMessage.WriteElementString("MemberList", memberList);

								xmlResponseMessage.WriteEndElement();
							}
							else
							{
								xmlResponseMessage.WriteStartElement("SelectedContact");

								xmlResponseMessage.WriteElementString("ContactType", "Contact");

								xmlResponseMessage.WriteElementString("RecordId", selectedContact.recordId.ToString());
								xmlResponseMessage.WriteElementString("UserId", selectedContact.userId.ToString());
								xmlResponseMessage.WriteElementString("ListName", selectedContact.listName);

								xmlResponseMessage.WriteElementString("Name", selectedContact.name);
								xmlResponseMessage.WriteElementString("FirstName", selectedContact.firstName);
								xmlResponseMessage.WriteElementString("LastName", selectedContact.lastName);
								xmlResponseMessage.WriteElementString("Device", selectedContact.device);
								xmlResponseMessage.WriteElementString("Number", selectedContact.number);
								xmlResponseMessage.WriteElementString("MessageType", selectedContact.messageType);
								xmlResponseMessage.WriteElementString("Tags", selectedContact.tags);
								xmlResponseMessage.WriteElementString("Notes", selectedContact.notes);
								xmlResponseMessage.WriteElementString("Field1", selectedContact.field1);
								xmlResponseMessage.WriteElementString("Field2", selectedContact.field2);
								xmlResponseMessage.WriteElementString("Field3", selectedContact.field3);
								xmlResponseMessage.WriteElementString("Field4", selectedContact.field4);
								xmlResponseMessage.WriteElementString("Field5", selectedContact.field5);

								xmlResponseMessage.WriteElementString("IsDeleted", selectedContact.isDeleted ? "1" : "0");

								memberList = "";
								foreach (Database.ContactGroupRecord contactGroupRecord in selectedContact.contactGroupList)
								{
									if (memberList != "")
									{
										memberList = memberList + ",";
									}
									memberList = memberList + contactGroupRecord.groupId.ToString();
								}
								xmlResponseMessage.WriteElementString("MemberList", memberList);

								xmlResponseMessage.WriteEndElement();
							}
						}

						// Writes the page's entries from the slice. Groups get a shorter element
						// without the contact-only fields.
						for (loop = firstRecordId; loop <= lastRecordId; loop++)
						{
							if (contactList[loop].GetType() == typeof(Database.ContactRecord))
							{
								contact = (Database.ContactRecord)contactListSlice[loop];

								if (contact.isGroup)
								{
									xmlResponseMessage.WriteStartElement("Contact");

									xmlResponseMessage.WriteElementString("ContactType", "Group");

									xmlResponseMessage.WriteElementString("RecordId", contact.recordId.ToString());
									xmlResponseMessage.WriteElementString("UserId", contact.userId.ToString());
									xmlResponseMessage.WriteElementString("ListName", contact.listName);

									xmlResponseMessage.WriteElementString("Name", contact.name);
									xmlResponseMessage.WriteElementString("Tags", contact.tags);
									xmlResponseMessage.WriteElementString("Notes", contact.notes);

									xmlResponseMessage.WriteElementString("MemberCount", contact.undeletedMemberCount.ToString());

									xmlResponseMessage.WriteElementString("IsDeleted", contact.isDeleted ? "1" : "0");

									xmlResponseMessage.WriteEndElement();
								}
								else
								{
									xmlResponseMessage.WriteStartElement("Contact");

									xmlResponseMessage.WriteElementString("ContactType", "Contact");

									xmlResponseMessage.WriteElementString("RecordId", contact.recordId.ToString());
									xmlResponseMessage.WriteElementString("UserId", contact.userId.ToString());
									xmlResponseMessage.WriteElementString("ListName", contact.listName);

									xmlResponseMessage.WriteElementString("Name", contact.name);
									xmlResponseMessage.WriteElementString("FirstName", contact.firstName);
									xmlResponseMessage.WriteElementString("LastName", contact.lastName);
									xmlResponseMessage.WriteElementString("Device", contact.device);
									xmlResponseMessage.WriteElementString("Number", contact.number);
									xmlResponseMessage.WriteElementString("MessageType", contact.messageType);
									xmlResponseMessage.WriteElementString("Tags", contact.tags);
									xmlResponseMessage.WriteElementString("Notes", contact.notes);
									xmlResponseMessage.WriteElementString("Field1", contact.field1);
									xmlResponseMessage.WriteElementString("Field2", contact.field2);
									xmlResponseMessage.WriteElementString("Field3", contact.field3);
									xmlResponseMessage.WriteElementString("Field4", contact.field4);
									xmlResponseMessage.WriteElementString("Field5", contact.field5);

									xmlResponseMessage.WriteElementString("IsDeleted", contact.isDeleted ? "1" : "0");

									xmlResponseMessage.WriteEndElement();
								}
							}
						}

						// Closes ContactList and flushes the writer into responseStringWriter.
						xmlResponseMessage.WriteEndElement();
						xmlResponseMessage.Close();
					}
				}
				else
				{
					responseStringWriter = new StringWriter();
					xmlResponseMessage = new XmlTextWriter(responseStringWriter);
					xmlResponseMessage.Formatting = Formatting.Indented;

					xmlResponseMessage.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlResponseMessage.WriteStartElement("Response");

					if (validLogin == false)
					{
						xmlResponseMessage.WriteElementString("WebServerErrorCode", "305");
						xmlResponseMessage.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						xmlResponseMessage.WriteElementString("WebServerErrorCode", "306");
						xmlResponseMessage.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					xmlResponseMessage.WriteEndElement();
					xmlResponseMessage.Close();
				}

				returnString = responseStringWriter.ToString();
			}
			catch (Exception ex)
			{
				this.PostEventLog(System.DateTime.Now, Weldador.ThreadBase.EventError, ex.Message, ex.ToString());
			}

			return returnString;
		}

		/// <summary>
		/// Returns every undeleted contact and group of the caller in a compact form using
		/// single-letter elements, plus a count of the deleted records that were left out.
		/// </summary>
		private string XmlRequestContactSendList(HttpServer.IHttpRequest httpListenerRequest)
		{
			string returnString = "ERROR:310 Invalid XML format";

			string message;

			StreamReader httpRequestStreamReader;
			XmlTextReader xmlRequestMessage;

			StringWriter responseStringWriter;
			XmlTextWriter xmlResponseMessage;

			int rootLoop;

			string loginId = null;
			string requestUserId = null;

			Database.UserRecord user = new Database.UserRecord();
			bool validLogin = false;

			int loop;
			ArrayList contactList = new ArrayList();

			Database.ContactRecord contact;
			int deletedContacts = 0;

			bool canManagePrivate = false;
			bool includePrivate = false;

			bool canManageCommon = false;

			try
			{
				httpRequestStreamReader = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
				message = httpRequestStreamReader.ReadToEnd();

				if (this.TraceLogEnabled == true)
				{
					SaveTraceLogLine(System.DateTime.Now, Weldador.ThreadBase.TraceLogType.Receive, "HTTP Server", httpListenerRequest.RemoteEndPoint.Address.ToString() + " " + message);
				}

				xmlRequestMessage = new XmlTextReader(new System.IO.StringReader(message));
				xmlRequestMessage.XmlResolver = null;

				while (xmlRequestMessage.Read())
				{
					if (xmlRequestMessage.Name == "Request")
					{
						rootLoop = xmlRequestMessage.Depth;
						xmlRequestMessage.Read();
						while (xmlRequestMessage.Depth != rootLoop)
						{
							if (xmlRequestMessage.Name.ToLowerInvariant() == "loginid")
							{
								loginId = xmlRequestMessage.ReadString();
							}
							xmlRequestMessage.Read();
						}
					}
				}

				if (loginId != "")
				{
					user = database.GetLogin(loginId);
					if (user != null)
					{
						validLogin = true;
						requestUserId = user.userInfo.recordId.ToString();
					}
				}

				if (validLogin == true)
				{
					if (multiUser == true)
					{
						includePrivate = true;

						if (user.userInfo.userType == "Administrator")
						{
							canManagePrivate = connectorConfiguration.connectorInfo.usersAdminManagePrivateContacts;
							canManageCommon = connectorConfiguration.connectorInfo.usersAdminManageCommonContacts;
						}
						else if (user.userInfo.userType == "Supervisor")
						{
							canManagePrivate = connectorConfiguration.connectorInfo.usersSuperManagePrivateContacts;
							canManageCommon = connectorConfiguration.connectorInfo.usersSuperManageCommonContacts;
						}
						else
						{
							canManagePrivate = connectorConfiguration.connectorInfo.usersUserManagePrivateContacts;
							canManageCommon = connectorConfiguration.connectorInfo.usersUserManageCommonContacts;
						}
					}
					else
					{
						canManagePrivate = true;
						includePrivate = false;

						canManageCommon = false;
					}
				}

				if (validLogin == true)
				{
					// The first call stores the fetched list on the user record, and later calls
					// reuse it.
					if (user.contactList == null)
					{
						contactList = database.GetContactList(requestUserId, canManagePrivate, includePrivate, canManageCommon);
						user.contactList = contactList;
					}
					else
					{
						contactList = user.contactList;
					}

					responseStringWriter = new StringWriter();
					xmlResponseMessage = new XmlTextWriter(responseStringWriter);

					xmlResponseMessage.Formatting = Formatting.Indented;

					{
						xmlResponseMessage.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

						xmlResponseMessage.WriteStartElement("Contacts");

						xmlResponseMessage.WriteElementString("ContactListHash", this.publicContactListHash + user.userInfo.contactListHash);

						for (loop = 0; loop < contactList.Count; loop++)
						{
							// Entries of any other type are skipped and are not counted as
							// deleted.
							if (contactList[loop].GetType() == typeof(Database.ContactRecord))
							{
								contact = (Database.ContactRecord)contactList[loop];

								if (contact.isDeleted == false)
								{
									if (contact.isGroup)
									{
										xmlResponseMessage.WriteStartElement("C");
										xmlResponseMessage.WriteElementString("T", "G");
										xmlResponseMessage.WriteElementString("I", contact.recordId.ToString());
										xmlResponseMessage.WriteElementString("N", contact.name);
										xmlResponseMessage.WriteEndElement();
									}
									else
									{
										xmlResponseMessage.WriteStartElement("C");
										xmlResponseMessage.WriteElementString("T", "C");
										xmlResponseMessage.WriteElementString("I", contact.recordId.ToString());
										// A non-empty device is shown in brackets after the name,
										// so "Ann" with device "Mobile" gives "Ann (Mobile)"; an
										// empty device adds nothing.
										xmlResponseMessage.WriteElementString("N", contact.name + ((contact.device == "") ? "" : (" (" + contact.device + ")")));
										xmlResponseMessage.WriteEndElement();
									}
								}
								else
								{
									deletedContacts = deletedContacts + 1;
								}
							}
						}

						// Written after the entries, so it follows the last C element inside
						// Contacts.
						xmlResponseMessage.WriteElementString("DeletedContactsCount", deletedContacts.ToString());

						xmlResponseMessage.WriteEndElement();
						xmlResponseMessage.Close();
					}
				}
				else
				{
					responseStringWriter = new StringWriter();
					xmlResponseMessage = new XmlTextWriter(responseStringWriter);
					xmlResponseMessage.Formatting = Formatting.Indented;

					xmlResponseMessage.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

					xmlResponseMessage.WriteStartElement("Response");

					if (validLogin == false)
					{
						xmlResponseMessage.WriteElementString("WebServerErrorCode", "305");
						xmlResponseMessage.WriteElementString("WebServerErrorText", "Invalid login id");
					}
					else
					{
						xmlResponseMessage.WriteElementString("WebServerErrorCode", "306");
						xmlResponseMessage.WriteElementString("WebServerErrorText", "Operation not allowed");
					}

					xmlResponseMessage.WriteEndElement();
					xmlResponseMessage.Close();
				}

				// Only reached when nothing threw; otherwise the default error string is returned.
				returnString = responseStringWriter.ToString();
			}
			catch (Exception ex)
			{
				// Logs the message and the full exception text; the caller still receives the
				// default error string.
				this.PostEventLog(System.DateTime.Now, Weldador.ThreadBase.EventError, ex.Message, ex.ToString());
			}

			return returnString;
		}


	}
}
