/*
 * Checks passwords against BCrypt hashes, for a fixed "admin" account whose hash comes from the
 * constructor and for users read from a tab-separated password file. The file is reread only when
 * its last write time changes. validateUserLock serializes each validation, including that reload.
 * GetUserPasswordFilename separately picks the password file name for a connector id out of an XML
 * list.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Weldador
{
	public class UserAuthentication
	{
		private string passwordFilename;
		private string adminPasswordHash;
		private List<UserInfo> userList = new List<UserInfo>();
		/// <summary>
		/// Starts at MaxValue, so the first check sees a different write time and loads the file.
		/// </summary>
		private DateTime lastFileWriteTime = DateTime.MaxValue;
		private readonly object validateUserLock = new object();

		public UserAuthentication(string passwordFilename, string adminPasswordHash) 
		{
			this.passwordFilename = passwordFilename;
			this.adminPasswordHash = adminPasswordHash;
		}

		/// <summary>
		/// Validates a user id and a password against a BCrypt password hash.
		/// </summary>
		/// <returns>True if the user id and password matches the hash value.</returns>
		public bool ValidateUser(ref string userId, string password)
		{
			lock(validateUserLock)
			{
				bool valid = false;
				// The admin account never touches the password file, so it still validates when
				// the file is missing.
				if (userId == "admin")
				{
					if (BCrypt.Net.BCrypt.Verify(password + "<PASSWORD_SALT>", adminPasswordHash))
					{
						valid = true;
					}
				}
				else
				{
					CheckReloadPasswordFile();

					// Users with the same id are tried in file order; the first one whose hash
					// verifies wins.
					foreach (UserInfo userInfo in userList)
					{
						if (userInfo.userId == userId)
						{
							if (BCrypt.Net.BCrypt.Verify(password + "<PASSWORD_SALT>", userInfo.passwordHash))
							{
								valid = true;
								userId = userInfo.userId;
								break;
							}
						}
					}
				}
				return valid;
			}
		}

		/// <summary>
		/// Validates a password against a BCrypt password hash.
		/// </summary>
		/// <returns>The user id of the matching user, or null if the password matches no hash value.</returns>
		public string ValidateUser(string password)
		{
			lock(validateUserLock)
			{
				string userId = null;

				// Admin is tried first, then each user's hash in turn. Every attempt is a full
				// BCrypt verification, so the cost grows with the number of users.
				if (BCrypt.Net.BCrypt.Verify(password + "<PASSWORD_SALT>", adminPasswordHash))
				{
					userId = "admin";
				}
				else
				{
					CheckReloadPasswordFile();

					foreach (UserInfo userInfo in userList)
					{
						if (BCrypt.Net.BCrypt.Verify(password + "<PASSWORD_SALT>", userInfo.passwordHash))
						{
							userId = userInfo.userId;
							break;
						}
					}
				}
				return userId;
			}
		}

		private void CheckReloadPasswordFile()
		{
			List<UserInfo> userList = new List<UserInfo>();
			// The exception leaves ValidateUser; the lock statement still releases the lock.
			if ((this.passwordFilename == null) || !File.Exists(this.passwordFilename))
			{
				throw new Exception("Password file for user validation does not exist, the Web Connector might be removed or disabled.");
			}
			DateTime LastWriteTimeUtc = File.GetLastWriteTimeUtc(this.passwordFilename);
			// The new list is built locally and swapped in, with the new time, only after a full
			// read. A failed read keeps the old list and old time, so the next call tries again.
			if (LastWriteTimeUtc != this.lastFileWriteTime)
			{
				try
				{
					string fileContent = File.ReadAllText(this.passwordFilename, Encoding.UTF8);
					string[] arrayLine = fileContent.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string line in arrayLine)
					{
						string[] arrayparts = line.Split(new char[] { '\t' });
						// Lines with fewer than three tab-separated fields are skipped, and extra
						// fields are ignored.
						if (arrayparts.Length >= 3)
						{
							UserInfo userInfo = new UserInfo();
							userInfo.userId = arrayparts[0];
							userInfo.password = arrayparts[1];
							userInfo.passwordHash = arrayparts[2];
							userList.Add(userInfo);
						}
					}

					this.userList = userList;
					this.lastFileWriteTime = LastWriteTimeUtc;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Returns "" when no entry has a matching ConnectorId.
		/// </summary>
		public static string GetUserPasswordFilename(string usernamePasswordFileList, string connectorId)
		{
			string filename = "";
			XmlTextReader reader = new XmlTextReader(new StringReader(usernamePasswordFileList));
			// With no resolver, external resources referenced by the XML are not loaded.
			reader.XmlResolver = null;
			while (reader.Read())
			{
				if (reader.Name == "UsernamePasswordFile")
				{
					int readerDepth = reader.Depth;
					reader.Read();
					WebConnectorInfo webConnectorInfo = new WebConnectorInfo();
					// Reads the element's children until the reader comes back to the
					// UsernamePasswordFile element's own depth.
					while (reader.Depth != readerDepth)
					{
						if (reader.Name == "Name")
						{
							webConnectorInfo.connectorName = reader.ReadString();
						}
						if (reader.Name == "ConnectorId")
						{
							webConnectorInfo.connectorId = reader.ReadString();
						}
						if (reader.Name == "File")
						{
							webConnectorInfo.fileName = reader.ReadString();
						}
						reader.Read();
					}

					// The first matching entry wins, and later ones are not read.
					if (webConnectorInfo.connectorId == connectorId)
					{
						filename = webConnectorInfo.fileName;
						break;
					}
				}
			}
			reader.Close();
			return filename;
		}

		private void SetUsernamePasswordFileList(string usernamePasswordFileList)
		{
		}

		class UserInfo
		{
			public string userId = "";
			public string password = "";
			public string passwordHash = "";
		}

		class WebConnectorInfo
		{
			public string connectorName = "";
			public string connectorId = "";
			public string fileName = "";

			public override string ToString()
			{
				return this.connectorName;
			}
		}
	}
}
