using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

namespace WebConnector
{
	/// <summary>
	/// The Web Connector's store in one SQLite file: users and their logins, contacts and groups,
	/// the send log, the inboxes, the queue of received messages to forward, and the history of
	/// who sent to which number. The HTTP handlers and the worker thread share one instance, so
	/// every public member runs under one lock. Times are kept as ticks.
	/// </summary>
	public class Database
	{
		#region Records

		public class UserRecord
		{
			public UserInfoRecord userInfo = new UserInfoRecord();
			// Cached by the contact pages; reset whenever the user's view of the contacts changes.
			public ArrayList contactList = null;
			public ArrayList tagList = null;
			public bool hasCommonRecords = false;
			public bool hasPrivateRecords = false;
		}

		public class UserInfoRecord
		{
			public long recordId = -1;
			public string userName = "";
			public string fullName = "";
			public string userType = "User";
			public string notes = "";
			public string passwordHash = "";
			public string inboxRules = "";
			public string settings = "";
			public string loginId = "";
			public string statistics = "<UserStatistics />";
			public string contactListHash = Guid.NewGuid().ToString().ToLowerInvariant();
			public string action = "";
			public string password = "";
			public string newPassword = "";
			public bool enabled = true;
			public bool remember = false;
		}

		public class ContactRecord
		{
			// -1: a number that is no saved contact; userId -1: a contact of the common list.
			public long recordId = -1;
			public long userId = -1;
			public long undeletedMemberCount = 0;
			public string action = "";
			public string device = "";
			public string field1 = "";
			public string field2 = "";
			public string field3 = "";
			public string field4 = "";
			public string field5 = "";
			public string firstName = "";
			public string lastName = "";
			public string listName = "";
			public string messageType = "";
			public string name = "";
			public string notes = "";
			public string number = "";
			public string tags = "";
			public bool isDeleted = false;
			public bool isGroup = false;
			public ArrayList contactGroupList = new ArrayList();

			internal ContactRecord Copy()
			{
				return (ContactRecord)MemberwiseClone();
			}
		}

		public class ContactGroupRecord
		{
			public long contactId = -1;
			public long groupId = -1;
			public string contactName = "";
			public string schedule = "";
			public bool isDeleted = false;
		}

		public class MessageOutRecord
		{
			public long recordId = -1;
			public long messageParts = 1;
			public long statusCode = 100;
			public string to = "";
			public string from = "";
			public string message = "";
			public string messageId = "";
			public string messageType = "";
			public string messageGuid = "";
			public string statusText = "";
			public string resultTrace = "";
			public string errorCode = "";
			public string errorText = "";
			public string gatewayName = "";
			public string pdu = "";
			public string userId = "";
			public string userInfo = "";
			public string userIndex = "";
			public DateTime sendTime = DateTime.Now;
			public DateTime receiveTime = DateTime.MaxValue;
			public bool update = false;
			public bool isDeleted = false;
			public bool isRead = false;
		}

		public class MessageInRecord
		{
			public long recordId = -1;
			public long messagePart = 0;
			public long receivedMessageParts = 0;
			public long totalMessageParts = 0;
			public string from = "";
			public string to = "";
			public string message = "";
			public string messageId = "";
			public string messageGuid = "";
			public string messageType = "";
			public string statusString = "";
			public string smsc = "";
			public string pdu = "";
			public string gatewayId = "";
			public string gatewayName = "";
			public string userId = "";
			public string userInfo = "";
			public DateTime sendTime = DateTime.Now;
			public DateTime receiveTime = DateTime.Now;
			public int maxForwardAttempts = 0;
			public bool isDeleted = false;
			public bool isRead = false;
		}

		public class SendSMSHistoryRecord
		{
			public long userId = -1;
			public string to = "";
			public string userInfo = "";
		}

		/// <summary>
		/// One page of an inbox or a send log: page (a number, "first" or "last"), limit and filter
		/// ("deleted", "unread", "read"; anything else lists the messages not deleted) come in, the
		/// rest goes out.
		/// </summary>
		public class DatabasePageInfo
		{
			public string page = "1";
			public string filter = "";
			public string userId = "";
			public string lastTableUpdate = "";
			public int limit = 25;
			public long currentPage = 1;
			public long firstRecordId = 0;
			public long lastRecordId = 0;
			public long pageCount = 1;
			public long recordCount = 0;
			public DateTime lastUpdateTime = DateTime.Now;
		}

		/// <summary>Action: markasread, markasunread, markasdeleted, markasundeleted or delete.</summary>
		public class MessageInUpdate
		{
			public string messageId = "";
			public string action = "";
		}

		/// <summary>Action: as MessageInUpdate.</summary>
		public class MessageOutUpdate
		{
			public string messageId = "";
			public string action = "";
		}

		#endregion

		private const string CommonListName = "webconnector:common";
		private readonly object databaseLock = new object();
		private readonly string connectionString;
		// Logged-in users by login id; the same record is handed out on each GetLogin, so the
		// contact list cached on it lasts as long as the login.
		private readonly Hashtable loginList = new Hashtable();
		private string lastMessageInUpdate = Guid.NewGuid().ToString();
		private string lastMessageOutUpdate = Guid.NewGuid().ToString();

		// Column names; the types of the INTEGER columns are in integerColumns.
		private static readonly string[] messageOutColumns = { "MessageGuid", "UserId", "ToNumber", "FromNumber", "Message", "MessageId", "MessageType", "MessageParts", "StatusCode", "StatusText", "ResultTrace", "ErrorCode", "ErrorText", "GatewayName", "Pdu", "UserInfo", "SendTime", "ReceiveTime", "IsRead", "IsDeleted" };
		private static readonly string[] messageInColumns = { "MessageGuid", "UserId", "FromNumber", "ToNumber", "Message", "MessageId", "MessageType", "MessagePart", "ReceivedMessageParts", "TotalMessageParts", "StatusString", "Smsc", "Pdu", "GatewayId", "GatewayName", "UserInfo", "SendTime", "ReceiveTime", "IsRead", "IsDeleted", "ForwardAttempts" };
		private static readonly string[] contactColumns = { "UserId", "ListName", "IsGroup", "IsDeleted", "Name", "FirstName", "LastName", "Device", "Number", "MessageType", "Tags", "Notes", "Field1", "Field2", "Field3", "Field4", "Field5" };
		private static readonly string[] integerColumns = { "MessageParts", "StatusCode", "SendTime", "ReceiveTime", "IsRead", "IsDeleted", "MessagePart", "ReceivedMessageParts", "TotalMessageParts", "ForwardAttempts", "IsGroup" };

		/// <summary>
		/// Opens the file, creating the tables and the admin user (record id 1) when they are missing.
		/// </summary>
		public Database(string sqliteFile)
		{
			connectionString = "Data Source=" + sqliteFile + ";Version=3;";
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					Execute(connection, "CREATE TABLE IF NOT EXISTS Users (RecordId INTEGER PRIMARY KEY AUTOINCREMENT, UserName TEXT UNIQUE, FullName TEXT, UserType TEXT, Notes TEXT, PasswordHash TEXT, InboxRules TEXT, Settings TEXT, Enabled INTEGER)");
					Execute(connection, "CREATE TABLE IF NOT EXISTS Logins (LoginId TEXT PRIMARY KEY, UserId INTEGER, Remember INTEGER, LastUsed INTEGER)");
					Execute(connection, "CREATE TABLE IF NOT EXISTS Contacts (RecordId INTEGER PRIMARY KEY AUTOINCREMENT, " + ColumnDefinitions(contactColumns) + ")");
					Execute(connection, "CREATE TABLE IF NOT EXISTS ContactGroups (ContactId INTEGER, GroupId INTEGER, Schedule TEXT, PRIMARY KEY (ContactId, GroupId))");
					Execute(connection, "CREATE TABLE IF NOT EXISTS MessageOut (RecordId INTEGER PRIMARY KEY AUTOINCREMENT, " + ColumnDefinitions(messageOutColumns) + ")");
					// Inbox records carry a user id; the forward queue's records have none and count
					// their remaining attempts.
					Execute(connection, "CREATE TABLE IF NOT EXISTS MessageIn (RecordId INTEGER PRIMARY KEY AUTOINCREMENT, " + ColumnDefinitions(messageInColumns) + ")");
					Execute(connection, "CREATE TABLE IF NOT EXISTS SendSMSHistory (RecordId INTEGER PRIMARY KEY AUTOINCREMENT, UserId INTEGER, ToNumber TEXT, UserInfo TEXT, SendTime INTEGER)");
					if (Convert.ToInt64(Scalar(connection, "SELECT COUNT(*) FROM Users WHERE RecordId = 1")) == 0)
					{
						Execute(connection, "INSERT INTO Users (RecordId, UserName, FullName, UserType, Notes, PasswordHash, InboxRules, Settings, Enabled) VALUES (1, 'admin', '', 'Administrator', '', '', '', '', 1)");
					}
				}
			}
		}

		#region Users and logins

		/// <summary>
		/// True if the password matches a BCrypt hash made as 009's and 011's UserAuthentication
		/// check it (the password with its salt suffix).
		/// </summary>
		public bool CheckPassword(string password, string hash)
		{
			try
			{
				return BCrypt.Net.BCrypt.Verify(password + "<PASSWORD_SALT>", hash);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// True if the hash is the older form: the MD5 of the password as hexadecimal text.
		/// </summary>
		public bool CheckMD5Password(string password, string hash)
		{
			if (string.IsNullOrEmpty(hash))
			{
				return false;
			}
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				string md5Hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", "");
				return string.Equals(md5Hash, hash.Trim(), StringComparison.OrdinalIgnoreCase);
			}
		}

		public ArrayList GetUserList()
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					return Query(connection, ReadUser, "SELECT * FROM Users ORDER BY RecordId");
				}
			}
		}

		/// <summary>
		/// Adds, updates or deletes the users (UserRecord) by their action: "add", "update" or
		/// "delete". The admin user (record id 1) is neither deleted nor renamed. Returns the
		/// number of users changed.
		/// </summary>
		public int EditUserList(ArrayList usersToEdit)
		{
			int changed = 0;
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					foreach (UserRecord user in usersToEdit)
					{
						UserInfoRecord u = user.userInfo;
						string action = (u.action ?? "").ToLowerInvariant();
						if (action == "add")
						{
							changed += Execute(connection, "INSERT OR IGNORE INTO Users (UserName, FullName, UserType, Notes, PasswordHash, InboxRules, Settings, Enabled) VALUES (@name, @fullName, @type, @notes, @hash, @rules, @settings, @enabled)",
								"@name", u.userName, "@fullName", u.fullName, "@type", u.userType, "@notes", u.notes, "@hash", HashPassword(u.password),
								"@rules", u.inboxRules, "@settings", u.settings, "@enabled", u.enabled ? 1 : 0);
						}
						else if (action == "update")
						{
							changed += Execute(connection, "UPDATE Users SET UserName = CASE WHEN RecordId = 1 THEN UserName ELSE @name END, FullName = @fullName, UserType = CASE WHEN RecordId = 1 THEN UserType ELSE @type END, Notes = @notes, InboxRules = @rules, Settings = @settings, Enabled = CASE WHEN RecordId = 1 THEN 1 ELSE @enabled END WHERE RecordId = @id",
								"@name", u.userName, "@fullName", u.fullName, "@type", u.userType, "@notes", u.notes,
								"@rules", u.inboxRules, "@settings", u.settings, "@enabled", u.enabled ? 1 : 0, "@id", u.recordId);
							if (u.newPassword != "")
							{
								Execute(connection, "UPDATE Users SET PasswordHash = @hash WHERE RecordId = @id AND RecordId <> 1", "@hash", HashPassword(u.newPassword), "@id", u.recordId);
							}
							ForgetLogins(u.recordId);
						}
						else if (action == "delete" && u.recordId != 1)
						{
							changed += Execute(connection, "DELETE FROM Users WHERE RecordId = @id", "@id", u.recordId);
							Execute(connection, "DELETE FROM Logins WHERE UserId = @id", "@id", u.recordId);
							ForgetLogins(u.recordId);
						}
					}
				}
			}
			return changed;
		}

		/// <summary>
		/// The enabled user with this name and password, or null. An empty password is accepted for
		/// "admin" only: its caller has already checked it against the global admin hash.
		/// </summary>
		public UserInfoRecord GetLoginUserInfo(string userName, string password)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					ArrayList users = Query(connection, ReadUser, "SELECT * FROM Users WHERE UserName = @name AND Enabled = 1", "@name", userName);
					foreach (UserInfoRecord user in users)
					{
						if ((user.recordId == 1 && password == "") || (user.recordId != 1 && CheckPassword(password, user.passwordHash)))
						{
							return user;
						}
					}
					return null;
				}
			}
		}

		/// <summary>
		/// The enabled user with this user name or record id, or null.
		/// </summary>
		public UserInfoRecord GetLoginUserInfo(string userIdOrName)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					ArrayList users = Query(connection, ReadUser, "SELECT * FROM Users WHERE (UserName = @name OR CAST(RecordId AS TEXT) = @name) AND Enabled = 1 ORDER BY UserName = @name DESC", "@name", userIdOrName ?? "");
					return users.Count > 0 ? (UserInfoRecord)users[0] : null;
				}
			}
		}

		/// <summary>
		/// The logged-in user of this login id, or null; the user's statistics are read anew.
		/// </summary>
		public UserRecord GetLogin(string loginId)
		{
			if (string.IsNullOrEmpty(loginId))
			{
				return null;
			}
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					UserRecord user = (UserRecord)loginList[loginId];
					if (user == null)
					{
						ArrayList users = Query(connection, ReadUser, "SELECT Users.*, Logins.Remember AS Remember FROM Logins JOIN Users ON Users.RecordId = Logins.UserId WHERE Logins.LoginId = @login AND Users.Enabled = 1", "@login", loginId);
						if (users.Count == 0)
						{
							return null;
						}
						user = new UserRecord();
						user.userInfo = (UserInfoRecord)users[0];
						user.userInfo.loginId = loginId;
						loginList[loginId] = user;
					}
					Execute(connection, "UPDATE Logins SET LastUsed = @now WHERE LoginId = @login", "@now", DateTime.Now.Ticks, "@login", loginId);
					string userId = user.userInfo.recordId.ToString();
					user.userInfo.statistics = string.Format("<UserStatistics><ReceivedMessages>{0}</ReceivedMessages><UnreadMessages>{1}</UnreadMessages><SentMessages>{2}</SentMessages><QueuedMessages>{3}</QueuedMessages></UserStatistics>",
						Scalar(connection, "SELECT COUNT(*) FROM MessageIn WHERE UserId = @user AND IsDeleted = 0", "@user", userId),
						Scalar(connection, "SELECT COUNT(*) FROM MessageIn WHERE UserId = @user AND IsDeleted = 0 AND IsRead = 0", "@user", userId),
						Scalar(connection, "SELECT COUNT(*) FROM MessageOut WHERE UserId = @user AND IsDeleted = 0", "@user", userId),
						Scalar(connection, "SELECT COUNT(*) FROM MessageOut WHERE UserId = @user AND StatusCode = 100", "@user", userId));
					return user;
				}
			}
		}

		/// <summary>
		/// Logs the user in with a new login id; null if the name or password is wrong (see
		/// GetLoginUserInfo). Without concurrent logins the user's earlier logins end.
		/// </summary>
		public UserRecord AddLogin(string userName, string password, bool remember, bool allowConcurrentLogins)
		{
			UserInfoRecord userInfo = GetLoginUserInfo(userName, password);
			if (userInfo == null)
			{
				return null;
			}
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					if (!allowConcurrentLogins)
					{
						Execute(connection, "DELETE FROM Logins WHERE UserId = @id", "@id", userInfo.recordId);
						ForgetLogins(userInfo.recordId);
					}
					UserRecord user = new UserRecord();
					user.userInfo = userInfo;
					userInfo.loginId = Guid.NewGuid().ToString().ToLowerInvariant();
					userInfo.remember = remember;
					Execute(connection, "INSERT INTO Logins (LoginId, UserId, Remember, LastUsed) VALUES (@login, @id, @remember, @now)",
						"@login", userInfo.loginId, "@id", userInfo.recordId, "@remember", remember ? 1 : 0, "@now", DateTime.Now.Ticks);
					loginList[userInfo.loginId] = user;
					return user;
				}
			}
		}

		public void RemoveLogin(string loginId)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					Execute(connection, "DELETE FROM Logins WHERE LoginId = @login", "@login", loginId);
					loginList.Remove(loginId);
				}
			}
		}

		/// <summary>
		/// Ends the logins not used since the time given, except those to be remembered.
		/// </summary>
		public void RemoveOldLogins(DateTime before)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					Execute(connection, "DELETE FROM Logins WHERE LastUsed < @before AND Remember = 0", "@before", before.Ticks);
					loginList.Clear();
				}
			}
		}

		#endregion

		#region Contacts

		/// <summary>
		/// The contacts and groups the user sees: the user's own when includePrivate, the common
		/// list when includeCommon or manageCommon. Groups carry their members, contacts their
		/// groups.
		/// </summary>
		public ArrayList GetContactList(string userId, bool includePrivate, bool includeCommon, bool manageCommon)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					ArrayList contactList = Query(connection, ReadContact, "SELECT * FROM Contacts WHERE (UserId = @user AND @private = 1) OR (UserId = -1 AND @common = 1) ORDER BY Name COLLATE NOCASE",
						"@user", userId, "@private", includePrivate ? 1 : 0, "@common", (includeCommon || manageCommon) ? 1 : 0);
					Hashtable byId = new Hashtable();
					foreach (ContactRecord contact in contactList)
					{
						byId[contact.recordId] = contact;
					}
					using (SQLiteCommand command = Command(connection, "SELECT ContactId, GroupId, Schedule FROM ContactGroups"))
					using (SQLiteDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							ContactRecord contact = (ContactRecord)byId[reader.GetInt64(0)];
							ContactRecord group = (ContactRecord)byId[reader.GetInt64(1)];
							ContactGroupRecord member = new ContactGroupRecord();
							member.contactId = reader.GetInt64(0);
							member.groupId = reader.GetInt64(1);
							member.schedule = reader.IsDBNull(2) ? "" : reader.GetString(2);
							if (contact != null)
							{
								member.contactName = contact.name;
								member.isDeleted = contact.isDeleted;
							}
							if (group != null)
							{
								group.contactGroupList.Add(member);
								if (contact != null && !contact.isDeleted)
								{
									group.undeletedMemberCount++;
								}
							}
							if (contact != null)
							{
								contact.contactGroupList.Add(member);
							}
						}
					}
					return contactList;
				}
			}
		}

		/// <summary>
		/// Adds ("add"), updates ("update"), marks deleted ("delete"), restores ("undelete") or
		/// removes for good ("remove") contacts and groups. A contact whose list name is the common
		/// list belongs to no user and needs canManageCommon; any other belongs to the user and
		/// needs canManagePrivate. A contact's group list, or a group's member list, replaces the
		/// one stored. Returns the number of records changed.
		/// </summary>
		public int EditContactList(ArrayList contacts, long userRecordId, bool canManageCommon, bool canManagePrivate)
		{
			int changed = 0;
			bool common = false;
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					foreach (ContactRecord contact in contacts)
					{
						contact.userId = (contact.listName == CommonListName) ? -1 : userRecordId;
						if ((contact.userId == -1 && !canManageCommon) || (contact.userId != -1 && !canManagePrivate))
						{
							continue;
						}
						common |= (contact.userId == -1);
						string action = contact.action.ToLowerInvariant();
						if (action == "add")
						{
							Execute(connection, "INSERT INTO Contacts (" + string.Join(", ", contactColumns) + ") VALUES (@" + string.Join(", @", contactColumns) + ")", ContactValues(contact, false));
							contact.recordId = Convert.ToInt64(Scalar(connection, "SELECT last_insert_rowid()"));
							changed++;
						}
						else if (action == "update")
						{
							string[] set = new string[contactColumns.Length];
							for (int i = 0; i < set.Length; i++)
							{
								set[i] = contactColumns[i] + " = @" + contactColumns[i];
							}
							int count = Execute(connection, "UPDATE Contacts SET " + string.Join(", ", set) + " WHERE RecordId = @RecordId AND UserId = @UserId", ContactValues(contact, true));
							changed += count;
							if (count == 0)
							{
								continue;
							}
						}
						else if (action == "delete" || action == "undelete")
						{
							changed += Execute(connection, "UPDATE Contacts SET IsDeleted = @deleted WHERE RecordId = @id AND UserId = @user", "@deleted", action == "delete" ? 1 : 0, "@id", contact.recordId, "@user", contact.userId);
							continue;
						}
						else if (action == "remove")
						{
							int count = Execute(connection, "DELETE FROM Contacts WHERE RecordId = @id AND UserId = @user", "@id", contact.recordId, "@user", contact.userId);
							if (count > 0)
							{
								Execute(connection, "DELETE FROM ContactGroups WHERE ContactId = @id OR GroupId = @id", "@id", contact.recordId);
							}
							changed += count;
							continue;
						}
						else
						{
							continue;
						}
						Execute(connection, contact.isGroup ? "DELETE FROM ContactGroups WHERE GroupId = @id" : "DELETE FROM ContactGroups WHERE ContactId = @id", "@id", contact.recordId);
						foreach (ContactGroupRecord member in contact.contactGroupList)
						{
							Execute(connection, "INSERT OR REPLACE INTO ContactGroups (ContactId, GroupId, Schedule) VALUES (@contact, @group, @schedule)",
								"@contact", contact.isGroup ? member.contactId : contact.recordId, "@group", contact.isGroup ? contact.recordId : member.groupId, "@schedule", member.schedule);
						}
					}
					// The contact lists cached on the logins are read anew: all of them after a change
					// to the common list, else the user's own.
					foreach (UserRecord user in loginList.Values)
					{
						if (common || user.userInfo.recordId == userRecordId)
						{
							user.contactList = null;
							user.tagList = null;
							if (user.userInfo.recordId == userRecordId)
							{
								user.userInfo.contactListHash = Guid.NewGuid().ToString().ToLowerInvariant();
							}
						}
					}
				}
			}
			return changed;
		}

		/// <summary>
		/// The contacts to send to for the names given: a contact's name gives the contact, a
		/// group's name gives its members that are not deleted. Names are matched without regard
		/// to case, among the user's own contacts when includePrivate and the common list when
		/// includeCommon.
		/// </summary>
		public ArrayList GetSendList(string userId, ArrayList contactNames, ArrayList groupNames, bool includePrivate, bool includeCommon)
		{
			ArrayList names = new ArrayList();
			if (contactNames != null)
			{
				names.AddRange(contactNames);
			}
			if (groupNames != null)
			{
				names.AddRange(groupNames);
			}
			ArrayList contactList = GetContactList(userId, includePrivate, includeCommon, false);
			ArrayList sendList = new ArrayList();
			Hashtable added = new Hashtable();
			foreach (string name in names)
			{
				foreach (ContactRecord contact in contactList)
				{
					if (contact.isDeleted || !string.Equals(contact.name.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					foreach (ContactRecord sendContact in contactList)
					{
						bool member = contact.isGroup
							? contact.contactGroupList.Cast<ContactGroupRecord>().Any(m => m.contactId == sendContact.recordId)
							: sendContact == contact;
						if (member && !sendContact.isGroup && !sendContact.isDeleted && !added.ContainsKey(sendContact.recordId))
						{
							added[sendContact.recordId] = sendContact;
							sendList.Add(sendContact);
						}
					}
				}
			}
			return sendList;
		}

		/// <summary>
		/// Splits the numbers (ContactRecord) into those of a contact the user sees (returned, as
		/// that contact with the number asked for) and the others (notValid, a new list).
		/// </summary>
		public ArrayList GetValidNumberListFromContacts(string userId, ArrayList numbers, ref ArrayList notValid, bool includePrivate, bool includeCommon)
		{
			notValid = new ArrayList();
			ArrayList validList = new ArrayList();
			ArrayList contactList = GetContactList(userId, includePrivate, includeCommon, false);
			foreach (ContactRecord number in numbers)
			{
				ContactRecord found = null;
				foreach (ContactRecord contact in contactList)
				{
					if (!contact.isGroup && !contact.isDeleted
						&& Array.IndexOf(contact.number.Replace(" ", "").Split(';', ','), number.number.Replace(" ", "").Trim()) >= 0)
					{
						found = contact.Copy();
						found.number = number.number;
						break;
					}
				}
				if (found != null)
				{
					validList.Add(found);
				}
				else
				{
					notValid.Add(number);
				}
			}
			return validList;
		}

		#endregion

		#region Send log

		public void AddMessageOutRecordList(ArrayList messageOutRecords)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					foreach (MessageOutRecord m in messageOutRecords)
					{
						Insert(connection, "MessageOut", messageOutColumns, MessageOutValues(m));
					}
					lastMessageOutUpdate = Guid.NewGuid().ToString();
				}
			}
		}

		/// <summary>
		/// Writes send results to the send log, found by the message guid (an update also by the
		/// gateway's message id); then keeps at most sendLogLimitPerUser records (-1: no limit) of
		/// each user concerned.
		/// </summary>
		public void UpdateMessageOutStatusList(ArrayList messageOutRecords, long sendLogLimitPerUser)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					Hashtable users = new Hashtable();
					foreach (MessageOutRecord m in messageOutRecords)
					{
						string where = " WHERE (MessageGuid = @guid AND @guid <> '') OR (@update = 1 AND MessageId = @messageId AND @messageId <> '')";
						object[] values = { "@guid", m.messageGuid, "@update", m.update ? 1 : 0, "@messageId", m.messageId, "@code", m.statusCode, "@text", m.statusText,
							"@errorCode", m.errorCode, "@errorText", m.errorText, "@receiveTime", m.receiveTime.Ticks, "@gateway", m.gatewayName, "@parts", m.messageParts,
							"@pdu", m.pdu, "@trace", m.resultTrace, "@sendTime", m.sendTime.Ticks };
						if (m.update)
						{
							Execute(connection, "UPDATE MessageOut SET StatusCode = @code, StatusText = @text, ErrorCode = @errorCode, ErrorText = @errorText, ReceiveTime = @receiveTime" + where, values);
						}
						else
						{
							Execute(connection, "UPDATE MessageOut SET StatusCode = @code, StatusText = @text, ErrorCode = @errorCode, ErrorText = @errorText, ReceiveTime = @receiveTime, GatewayName = @gateway, MessageId = @messageId, MessageParts = @parts, Pdu = @pdu, ResultTrace = @trace, SendTime = @sendTime" + where, values);
						}
						foreach (string userId in Query(connection, r => r.GetValue(0).ToString(), "SELECT UserId FROM MessageOut" + where, values))
						{
							users[userId] = userId;
						}
					}
					if (sendLogLimitPerUser >= 0)
					{
						foreach (string userId in users.Keys)
						{
							Execute(connection, "DELETE FROM MessageOut WHERE UserId = @user AND RecordId NOT IN (SELECT RecordId FROM MessageOut WHERE UserId = @user ORDER BY RecordId DESC LIMIT @limit)", "@user", userId, "@limit", sendLogLimitPerUser);
						}
					}
					lastMessageOutUpdate = Guid.NewGuid().ToString();
				}
			}
		}

		public MessageOutRecord GetMessageOutRecordFromMessageGuid(string guid, string userId)
		{
			return GetMessageOutRecord("SELECT * FROM MessageOut WHERE MessageGuid = @guid AND UserId = @user ORDER BY RecordId DESC", guid, userId);
		}

		/// <summary>
		/// As GetMessageOutRecordFromMessageGuid, for a message still in the send queue (status 100).
		/// </summary>
		public MessageOutRecord GetQueuedMessageOutRecordFromMessageGuid(string guid, string userId)
		{
			return GetMessageOutRecord("SELECT * FROM MessageOut WHERE MessageGuid = @guid AND UserId = @user AND StatusCode = 100 ORDER BY RecordId DESC", guid, userId);
		}

		public ArrayList GetMessageOutPage(ref DatabasePageInfo page)
		{
			lock (databaseLock)
			{
				page.lastTableUpdate = lastMessageOutUpdate;
				return GetPage(page, "MessageOut", ReadMessageOut);
			}
		}

		public void UpdateMessageOutRecordList(ArrayList MessageOutUpdate, string userId)
		{
			lock (databaseLock)
			{
				foreach (MessageOutUpdate update in MessageOutUpdate)
				{
					UpdateMessage("MessageOut", update.messageId, update.action, userId);
				}
				lastMessageOutUpdate = Guid.NewGuid().ToString();
			}
		}

		/// <summary>
		/// Removes the send log records sent before the time given, first appending them to a file
		/// in removedLogPath unless that is "". Returns how many were removed.
		/// </summary>
		public long RemoveOldMessageOutRecords(DateTime before, string removedLogPath)
		{
			return RemoveOldRecords("MessageOut", before, removedLogPath);
		}

		#endregion

		#region Inbox

		/// <summary>
		/// Adds the received messages to their users' inboxes, then keeps at most inboxLimitPerUser
		/// records (-1: no limit) in each inbox concerned.
		/// </summary>
		public void AddMessageInRecordList(ArrayList messageInRecords, long inboxLimitPerUser)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					Hashtable users = new Hashtable();
					foreach (MessageInRecord m in messageInRecords)
					{
						Insert(connection, "MessageIn", messageInColumns, MessageInValues(m, 0));
						users[m.userId] = m.userId;
					}
					if (inboxLimitPerUser >= 0)
					{
						foreach (string userId in users.Keys)
						{
							Execute(connection, "DELETE FROM MessageIn WHERE UserId = @user AND RecordId NOT IN (SELECT RecordId FROM MessageIn WHERE UserId = @user ORDER BY RecordId DESC LIMIT @limit)", "@user", userId, "@limit", inboxLimitPerUser);
						}
					}
					lastMessageInUpdate = Guid.NewGuid().ToString();
				}
			}
		}

		/// <summary>
		/// The user's messages not deleted, oldest first (order "desc": newest first), at most limit
		/// (-1: all); with remove they are marked deleted.
		/// </summary>
		public ArrayList GetMessageInRecordList(string userId, long limit, bool remove, string order)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					ArrayList list = Query(connection, ReadMessageIn, "SELECT * FROM MessageIn WHERE UserId = @user AND IsDeleted = 0 ORDER BY RecordId " + ((order ?? "").ToLowerInvariant() == "desc" ? "DESC" : "ASC") + " LIMIT @limit",
						"@user", userId, "@limit", limit);
					if (remove)
					{
						foreach (MessageInRecord m in list)
						{
							Execute(connection, "UPDATE MessageIn SET IsDeleted = 1 WHERE RecordId = @id", "@id", m.recordId);
							m.isDeleted = true;
						}
						lastMessageInUpdate = Guid.NewGuid().ToString();
					}
					return list;
				}
			}
		}

		public ArrayList GetMessageInPage(ref DatabasePageInfo page)
		{
			lock (databaseLock)
			{
				page.lastTableUpdate = lastMessageInUpdate;
				return GetPage(page, "MessageIn", ReadMessageIn);
			}
		}

		public void UpdateMessageInRecordList(ArrayList MessageInUpdate, string userId)
		{
			lock (databaseLock)
			{
				foreach (MessageInUpdate update in MessageInUpdate)
				{
					UpdateMessage("MessageIn", update.messageId, update.action, userId);
				}
				lastMessageInUpdate = Guid.NewGuid().ToString();
			}
		}

		public long RemoveOldMessageInRecords(DateTime before, string removedLogPath)
		{
			return RemoveOldRecords("MessageIn", before, removedLogPath);
		}

		#endregion

		#region Forward queue

		/// <summary>
		/// Queues received messages to forward, each with its maxForwardAttempts.
		/// </summary>
		public void AddMessageInForwardRecordList(ArrayList messageInRecords)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					foreach (MessageInRecord m in messageInRecords)
					{
						Insert(connection, "MessageIn", messageInColumns, MessageInValues(m, Math.Max(1, m.maxForwardAttempts)));
					}
				}
			}
		}

		public bool MessageInForwardRecordAvailable
		{
			get
			{
				lock (databaseLock)
				{
					using (SQLiteConnection connection = Open())
					{
						return Convert.ToInt64(Scalar(connection, "SELECT COUNT(*) FROM MessageIn WHERE ForwardAttempts > 0")) > 0;
					}
				}
			}
		}

		/// <summary>
		/// The oldest message to forward, with one attempt used up; null when none is left. A
		/// message whose attempts are all used leaves the queue.
		/// </summary>
		public MessageInRecord GetMessageInForwardRecord()
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					Execute(connection, "DELETE FROM MessageIn WHERE ForwardAttempts = 0 AND UserId = ''");
					ArrayList list = Query(connection, ReadMessageIn, "SELECT * FROM MessageIn WHERE ForwardAttempts > 0 ORDER BY RecordId LIMIT 1");
					if (list.Count == 0)
					{
						return null;
					}
					MessageInRecord m = (MessageInRecord)list[0];
					Execute(connection, "UPDATE MessageIn SET ForwardAttempts = ForwardAttempts - 1 WHERE RecordId = @id", "@id", m.recordId);
					return m;
				}
			}
		}

		public void RemoveMessageInForwardRecord(long recordId)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					Execute(connection, "DELETE FROM MessageIn WHERE RecordId = @id AND UserId = ''", "@id", recordId);
				}
			}
		}

		#endregion

		#region Reply-to-user history

		/// <summary>
		/// Records who sent to which number, and drops the records older than expiredBefore.
		/// </summary>
		public void AddSendSMSHistoryRecordList(ArrayList records, DateTime expiredBefore)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					foreach (SendSMSHistoryRecord r in records)
					{
						Execute(connection, "INSERT INTO SendSMSHistory (UserId, ToNumber, UserInfo, SendTime) VALUES (@user, @to, @info, @now)",
							"@user", r.userId, "@to", r.to, "@info", r.userInfo, "@now", DateTime.Now.Ticks);
					}
					Execute(connection, "DELETE FROM SendSMSHistory WHERE SendTime < @before", "@before", expiredBefore.Ticks);
				}
			}
		}

		/// <summary>
		/// The latest send to the number since notBefore, or null.
		/// </summary>
		public SendSMSHistoryRecord GetSendSMSHistoryRecord(string number, DateTime notBefore)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					ArrayList list = Query(connection, r =>
					{
						SendSMSHistoryRecord record = new SendSMSHistoryRecord();
						record.userId = Convert.ToInt64(r["UserId"]);
						record.to = Text(r, "ToNumber");
						record.userInfo = Text(r, "UserInfo");
						return record;
					}, "SELECT * FROM SendSMSHistory WHERE ToNumber = @to AND SendTime >= @since ORDER BY RecordId DESC LIMIT 1", "@to", number, "@since", notBefore.Ticks);
					return list.Count > 0 ? (SendSMSHistoryRecord)list[0] : null;
				}
			}
		}

		#endregion

		#region Helpers

		private SQLiteConnection Open()
		{
			SQLiteConnection connection = new SQLiteConnection(connectionString);
			connection.Open();
			return connection;
		}

		/// <summary>
		/// A command with its parameters given as name, value pairs.
		/// </summary>
		private static SQLiteCommand Command(SQLiteConnection connection, string sql, params object[] parameters)
		{
			SQLiteCommand command = new SQLiteCommand(connection);
			command.CommandText = sql;
			for (int i = 0; i + 1 < parameters.Length; i += 2)
			{
				command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? "");
			}
			return command;
		}

		private static int Execute(SQLiteConnection connection, string sql, params object[] parameters)
		{
			using (SQLiteCommand command = Command(connection, sql, parameters))
			{
				return command.ExecuteNonQuery();
			}
		}

		private static object Scalar(SQLiteConnection connection, string sql, params object[] parameters)
		{
			using (SQLiteCommand command = Command(connection, sql, parameters))
			{
				return command.ExecuteScalar();
			}
		}

		private static ArrayList Query(SQLiteConnection connection, Func<IDataRecord, object> read, string sql, params object[] parameters)
		{
			ArrayList list = new ArrayList();
			using (SQLiteCommand command = Command(connection, sql, parameters))
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					list.Add(read(reader));
				}
			}
			return list;
		}

		private static void Insert(SQLiteConnection connection, string table, string[] columns, object[] values)
		{
			object[] parameters = new object[columns.Length * 2];
			for (int i = 0; i < columns.Length; i++)
			{
				parameters[2 * i] = "@" + columns[i];
				parameters[2 * i + 1] = values[i];
			}
			Execute(connection, "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (@" + string.Join(", @", columns) + ")", parameters);
		}

		private static string ColumnDefinitions(string[] columns)
		{
			string[] definitions = new string[columns.Length];
			for (int i = 0; i < columns.Length; i++)
			{
				// A contact's UserId is a user's record id (-1: the common list); the messages'
				// UserId may also be a user name.
				bool integer = Array.IndexOf(integerColumns, columns[i]) >= 0 || (columns == contactColumns && columns[i] == "UserId");
				definitions[i] = columns[i] + (integer ? " INTEGER" : " TEXT");
			}
			return string.Join(", ", definitions);
		}

		private static string Text(IDataRecord record, string column)
		{
			object value = record[column];
			return (value == null || value is DBNull) ? "" : value.ToString();
		}

		private static long Number(IDataRecord record, string column)
		{
			long number;
			return long.TryParse(Text(record, column), out number) ? number : 0;
		}

		private static DateTime Time(IDataRecord record, string column)
		{
			return new DateTime(Number(record, column));
		}

		private static string HashPassword(string password)
		{
			return BCrypt.Net.BCrypt.HashPassword(password + "<PASSWORD_SALT>");
		}

		/// <summary>
		/// Drops the cached logins of a user, so that the next GetLogin reads the user anew.
		/// </summary>
		private void ForgetLogins(long userRecordId)
		{
			ArrayList forget = new ArrayList();
			foreach (DictionaryEntry entry in loginList)
			{
				if (((UserRecord)entry.Value).userInfo.recordId == userRecordId)
				{
					forget.Add(entry.Key);
				}
			}
			foreach (object loginId in forget)
			{
				loginList.Remove(loginId);
			}
		}

		private static object ReadUser(IDataRecord r)
		{
			UserInfoRecord user = new UserInfoRecord();
			user.recordId = Number(r, "RecordId");
			user.userName = Text(r, "UserName");
			user.fullName = Text(r, "FullName");
			user.userType = Text(r, "UserType");
			user.notes = Text(r, "Notes");
			user.passwordHash = Text(r, "PasswordHash");
			user.inboxRules = Text(r, "InboxRules");
			user.settings = Text(r, "Settings");
			user.enabled = Number(r, "Enabled") == 1;
			for (int i = 0; i < r.FieldCount; i++)
			{
				if (r.GetName(i) == "Remember")
				{
					user.remember = Number(r, "Remember") == 1;
				}
			}
			return user;
		}

		private static object ReadContact(IDataRecord r)
		{
			ContactRecord c = new ContactRecord();
			c.recordId = Number(r, "RecordId");
			c.userId = Number(r, "UserId");
			c.listName = Text(r, "ListName");
			c.isGroup = Number(r, "IsGroup") == 1;
			c.isDeleted = Number(r, "IsDeleted") == 1;
			c.name = Text(r, "Name");
			c.firstName = Text(r, "FirstName");
			c.lastName = Text(r, "LastName");
			c.device = Text(r, "Device");
			c.number = Text(r, "Number");
			c.messageType = Text(r, "MessageType");
			c.tags = Text(r, "Tags");
			c.notes = Text(r, "Notes");
			c.field1 = Text(r, "Field1");
			c.field2 = Text(r, "Field2");
			c.field3 = Text(r, "Field3");
			c.field4 = Text(r, "Field4");
			c.field5 = Text(r, "Field5");
			return c;
		}

		private static object[] ContactValues(ContactRecord c, bool withRecordId)
		{
			object[] values = { c.userId, c.listName, c.isGroup ? 1 : 0, c.isDeleted ? 1 : 0, c.name, c.firstName, c.lastName, c.device, c.number, c.messageType, c.tags, c.notes, c.field1, c.field2, c.field3, c.field4, c.field5 };
			ArrayList parameters = new ArrayList();
			for (int i = 0; i < contactColumns.Length; i++)
			{
				parameters.Add("@" + contactColumns[i]);
				parameters.Add(values[i]);
			}
			if (withRecordId)
			{
				parameters.Add("@RecordId");
				parameters.Add(c.recordId);
			}
			return parameters.ToArray();
		}

		private static object ReadMessageOut(IDataRecord r)
		{
			MessageOutRecord m = new MessageOutRecord();
			m.recordId = Number(r, "RecordId");
			m.messageGuid = Text(r, "MessageGuid");
			m.userId = Text(r, "UserId");
			m.to = Text(r, "ToNumber");
			m.from = Text(r, "FromNumber");
			m.message = Text(r, "Message");
			m.messageId = Text(r, "MessageId");
			m.messageType = Text(r, "MessageType");
			m.messageParts = Number(r, "MessageParts");
			m.statusCode = Number(r, "StatusCode");
			m.statusText = Text(r, "StatusText");
			m.resultTrace = Text(r, "ResultTrace");
			m.errorCode = Text(r, "ErrorCode");
			m.errorText = Text(r, "ErrorText");
			m.gatewayName = Text(r, "GatewayName");
			m.pdu = Text(r, "Pdu");
			m.userInfo = Text(r, "UserInfo");
			m.sendTime = Time(r, "SendTime");
			m.receiveTime = Time(r, "ReceiveTime");
			m.isRead = Number(r, "IsRead") == 1;
			m.isDeleted = Number(r, "IsDeleted") == 1;
			return m;
		}

		private static object[] MessageOutValues(MessageOutRecord m)
		{
			return new object[] { m.messageGuid, m.userId, m.to, m.from, m.message, m.messageId, m.messageType, m.messageParts, m.statusCode, m.statusText, m.resultTrace,
				m.errorCode, m.errorText, m.gatewayName, m.pdu, m.userInfo, m.sendTime.Ticks, m.receiveTime.Ticks, m.isRead ? 1 : 0, m.isDeleted ? 1 : 0 };
		}

		private static object ReadMessageIn(IDataRecord r)
		{
			MessageInRecord m = new MessageInRecord();
			m.recordId = Number(r, "RecordId");
			m.messageGuid = Text(r, "MessageGuid");
			m.userId = Text(r, "UserId");
			m.from = Text(r, "FromNumber");
			m.to = Text(r, "ToNumber");
			m.message = Text(r, "Message");
			m.messageId = Text(r, "MessageId");
			m.messageType = Text(r, "MessageType");
			m.messagePart = Number(r, "MessagePart");
			m.receivedMessageParts = Number(r, "ReceivedMessageParts");
			m.totalMessageParts = Number(r, "TotalMessageParts");
			m.statusString = Text(r, "StatusString");
			m.smsc = Text(r, "Smsc");
			m.pdu = Text(r, "Pdu");
			m.gatewayId = Text(r, "GatewayId");
			m.gatewayName = Text(r, "GatewayName");
			m.userInfo = Text(r, "UserInfo");
			m.sendTime = Time(r, "SendTime");
			m.receiveTime = Time(r, "ReceiveTime");
			m.maxForwardAttempts = (int)Number(r, "ForwardAttempts");
			m.isRead = Number(r, "IsRead") == 1;
			m.isDeleted = Number(r, "IsDeleted") == 1;
			return m;
		}

		/// <summary>
		/// An inbox record (forwardAttempts 0) or a forward-queue record (no user id).
		/// </summary>
		private static object[] MessageInValues(MessageInRecord m, int forwardAttempts)
		{
			return new object[] { m.messageGuid, forwardAttempts > 0 ? "" : m.userId, m.from, m.to, m.message, m.messageId, m.messageType, m.messagePart, m.receivedMessageParts,
				m.totalMessageParts, m.statusString, m.smsc, m.pdu, m.gatewayId, m.gatewayName, m.userInfo, m.sendTime.Ticks, m.receiveTime.Ticks, m.isRead ? 1 : 0, m.isDeleted ? 1 : 0, forwardAttempts };
		}

		private MessageOutRecord GetMessageOutRecord(string sql, string guid, string userId)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					ArrayList list = Query(connection, ReadMessageOut, sql, "@guid", guid, "@user", userId);
					return list.Count > 0 ? (MessageOutRecord)list[0] : null;
				}
			}
		}

		/// <summary>
		/// One page of the user's records in MessageIn (the inbox) or MessageOut (the send log),
		/// newest first.
		/// </summary>
		private ArrayList GetPage(DatabasePageInfo page, string table, Func<IDataRecord, object> read)
		{
			using (SQLiteConnection connection = Open())
			{
				string filter = (page.filter ?? "").ToLowerInvariant();
				string where = " WHERE UserId = @user AND " + (filter == "deleted" ? "IsDeleted = 1" : filter == "unread" ? "IsDeleted = 0 AND IsRead = 0" : filter == "read" ? "IsDeleted = 0 AND IsRead = 1" : "IsDeleted = 0");
				if (page.limit < 1)
				{
					page.limit = 25;
				}
				page.recordCount = Convert.ToInt64(Scalar(connection, "SELECT COUNT(*) FROM " + table + where, "@user", page.userId));
				page.pageCount = Math.Max(1, (page.recordCount + page.limit - 1) / page.limit);
				long current;
				string requested = (page.page ?? "").ToLowerInvariant();
				if (requested == "last")
				{
					current = page.pageCount;
				}
				else if (!long.TryParse(requested, out current))
				{
					current = 1;
				}
				page.currentPage = Math.Max(1, Math.Min(current, page.pageCount));
				ArrayList list = Query(connection, read, "SELECT * FROM " + table + where + " ORDER BY RecordId DESC LIMIT @limit OFFSET @offset",
					"@user", page.userId, "@limit", page.limit, "@offset", (page.currentPage - 1) * page.limit);
				page.firstRecordId = list.Count > 0 ? RecordId(list[0]) : 0;
				page.lastRecordId = list.Count > 0 ? RecordId(list[list.Count - 1]) : 0;
				page.lastUpdateTime = DateTime.Now;
				return list;
			}
		}

		private static long RecordId(object record)
		{
			return (record is MessageInRecord) ? ((MessageInRecord)record).recordId : ((MessageOutRecord)record).recordId;
		}

		/// <summary>
		/// Applies one action to the user's message of this guid.
		/// </summary>
		private void UpdateMessage(string table, string messageGuid, string action, string userId)
		{
			string set;
			switch ((action ?? "").ToLowerInvariant())
			{
				case "markasread": set = "SET IsRead = 1"; break;
				case "markasunread": set = "SET IsRead = 0"; break;
				case "markasdeleted": set = "SET IsDeleted = 1"; break;
				case "markasundeleted": set = "SET IsDeleted = 0"; break;
				case "delete": set = null; break;
				default: return;
			}
			using (SQLiteConnection connection = Open())
			{
				Execute(connection, (set == null ? "DELETE FROM " + table : "UPDATE " + table + " " + set) + " WHERE MessageGuid = @guid AND UserId = @user", "@guid", messageGuid, "@user", userId);
			}
		}

		/// <summary>
		/// Removes the records of MessageIn or MessageOut sent before the time given, appending them
		/// as tab-separated lines to removedLogPath/&lt;table&gt;.txt first unless the path is "".
		/// </summary>
		private long RemoveOldRecords(string table, DateTime before, string removedLogPath)
		{
			lock (databaseLock)
			{
				using (SQLiteConnection connection = Open())
				{
					string where = " WHERE SendTime < @before" + (table == "MessageIn" ? " AND ForwardAttempts = 0" : "");
					if (removedLogPath != "")
					{
						StringBuilder lines = new StringBuilder();
						Query(connection, r =>
						{
							for (int i = 0; i < r.FieldCount; i++)
							{
								lines.Append(i > 0 ? "\t" : "").Append(Text(r, r.GetName(i)).Replace("\t", " ").Replace("\r", " ").Replace("\n", " "));
							}
							return lines.AppendLine();
						}, "SELECT * FROM " + table + where, "@before", before.Ticks);
						File.AppendAllText(Path.Combine(removedLogPath, table + ".txt"), lines.ToString(), Encoding.UTF8);
					}
					return Execute(connection, "DELETE FROM " + table + where, "@before", before.Ticks);
				}
			}
		}

		#endregion
	}
}
