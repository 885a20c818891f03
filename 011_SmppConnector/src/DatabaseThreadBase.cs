/*
 * Keeps a SQLite table that maps SMPP user names to database names, and provides a base class for
 * worker threads with stop flags and log queues shared across threads. ConfigurationDatabase loads
 * the whole Clients table into smppClientList when it is constructed. It answers lookups from that
 * cached list and writes to SQLite only to refresh a connection time or to add a new user.
 * DatabaseThreadBase.Run calls the subclass's HandleDatabaseTransactions and sleeps for the time
 * it returns, until Stop is called; it then calls CloseDatabase and sets Stopped. Log records
 * collect under their own locks until a reader takes the whole list at once.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Data.SQLite;

namespace SmppConnector
{
    class ConfigurationDatabase
    {
        /// <summary>
        /// Opened by OpenDatabase the first time it is needed, then kept open; every command in
        /// this class reuses it.
        /// </summary>
        SQLiteConnection sqlConnection;

        string databaseconnectionString = "";

        /// <summary>
        /// In-memory copy of the Clients table that AddSmppClient searches instead of querying, so
        /// it is reloaded after each insert.
        /// </summary>
        List<SmppClientInfo> smppClientList = new List<SmppClientInfo>();

        public ConfigurationDatabase(string databaseName)
        {
            // FailIfMissing=false lets SQLite create the file when it does not exist yet.
            databaseconnectionString = "Data Source=" + databaseName + ";Pooling=true;FailIfMissing=false";

            // Loading the list here also opens the connection and creates the table, which the
            // UPDATE in AddSmppClient relies on.
            smppClientList = GetSmppClientList();
        }

        /// <summary>
        /// Returns the user's database name, adding a Clients row with a new unique name when the
        /// user is not in the cached list. The user name match is exact and case-sensitive.
        /// </summary>
        public string AddSmppClient(string userName)
        {
            string databaseName = "";

            foreach (SmppClientInfo smppClientInfo in smppClientList)
            {
                if (smppClientInfo.userName == userName)
                {
                    databaseName = smppClientInfo.databaseName;

                    // Known user: only the stored connection time changes; the cached entry keeps
                    // its old lastConnectionTime.
                    SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection);

                    sqlCommand.CommandText = "UPDATE Clients SET LastConnectionTime=@LASTCONNECTIONTIME WHERE UserName=@USERNAME";
                    // The ticks are bound as text; the INTEGER column affinity stores them as an
                    // integer, which GetSmppClientList reads back as a long.
                    sqlCommand.Parameters.AddWithValue("@LASTCONNECTIONTIME", DateTime.Now.Ticks.ToString());
                    sqlCommand.Parameters.AddWithValue("@USERNAME", userName);

                    sqlCommand.ExecuteNonQuery();

                    break;
                }
            }

            if (databaseName == "")
            {
                string fileName = userName;
                char[] invalids = System.IO.Path.GetInvalidFileNameChars();
                // Characters that are invalid in file names split the user name, and the pieces
                // are joined with underscores. Because empty pieces are dropped, "a/b//c" becomes
                // "a_b_c" and leading or trailing invalid characters vanish.
                fileName = String.Join("_", userName.Split(invalids, StringSplitOptions.RemoveEmptyEntries));

                // Cutting the name to eight characters can make different users collide; the loop
                // below resolves that.
                if (fileName.Length > 8)
                    fileName = fileName.Substring(0, 8);

                int i = 0;
                do
                {
                    // The first pass tries the bare name and sets i to 1, and later passes use the
                    // already increased i, so suffixes start at 2: "ab_cd_ef", then "ab_cd_ef_2",
                    // then "ab_cd_ef_3". An empty fileName gives "" on the first pass, which keeps
                    // the loop going, so the name becomes "_2".
                    databaseName = (i++ == 0) ? fileName : (fileName + "_" + i);

                    foreach (SmppClientInfo smppClientInfo in smppClientList)
                    {
                        if (databaseName == smppClientInfo.databaseName)
                        {
                            databaseName = "";
                            break;
                        }
                    }
                }
                while (databaseName == "");

                OpenDatabase();

                SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection);

                sqlCommand.CommandText = "INSERT INTO Clients (LastConnectionTime, UserName, DatabaseName) VALUES (@LASTCONNECTIONTIME, @USERNAME, @DATABASENAME)";
                sqlCommand.Parameters.AddWithValue("@LASTCONNECTIONTIME", DateTime.Now.Ticks.ToString());
                sqlCommand.Parameters.AddWithValue("@USERNAME", userName);
                sqlCommand.Parameters.AddWithValue("@DATABASENAME", databaseName);

                sqlCommand.ExecuteNonQuery();

                // Reloading picks up the new row with its database-assigned Id, so the next call
                // for this user takes the update path.
                smppClientList = GetSmppClientList();
            }

            return databaseName;
        }

        /// <summary>
        /// Reads every Clients row into a new list. The casts expect each column to hold a value of
        /// that type, so a NULL column throws.
        /// </summary>
        List<SmppClientInfo> GetSmppClientList()
        {
            List<SmppClientInfo> smppClientList = new List<SmppClientInfo>();

            OpenDatabase();

            using (SQLiteTransaction sqlTransaction = sqlConnection.BeginTransaction())
            {
                SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection);

                sqlCommand.CommandText = "SELECT * FROM Clients";

                using (SQLiteDataReader sqlDataReader = sqlCommand.ExecuteReader())
                {
                    while (sqlDataReader.Read())
                    {
                        SmppClientInfo smppClientInfo = new SmppClientInfo();

                        smppClientInfo.recordId = (long)sqlDataReader["Id"];
                        smppClientInfo.lastConnectionTime = new DateTime((long)sqlDataReader["LastConnectionTime"]);
                        smppClientInfo.userName = (string)sqlDataReader["UserName"];
                        smppClientInfo.databaseName = (string)sqlDataReader["DatabaseName"];

                        smppClientList.Add(smppClientInfo);
                    }
                }
            }

            return smppClientList;
        }

        /// <summary>
        /// After the first successful open, later calls do nothing.
        /// </summary>
        void OpenDatabase()
        {
            if (sqlConnection == null)
            {
                // The field is set only once the connection is open, so a failed open is
                // tried again on the next call.
                SQLiteConnection connection = new SQLiteConnection(databaseconnectionString);

                connection.Open();
                sqlConnection = connection;

                if (sqlConnection != null)
                {
                    CreateDatabase();
                }
            }
        }

        /// <summary>
        /// In TRUNCATE journal mode, SQLite empties the rollback journal at commit instead of
        /// deleting the file. CREATE TABLE IF NOT EXISTS leaves an existing table and its rows as
        /// they are.
        /// </summary>
        void CreateDatabase()
        {
            using (SQLiteCommand sqlCommand = new SQLiteCommand(sqlConnection))
            {
                sqlCommand.CommandText = "PRAGMA journal_mode = TRUNCATE";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.CommandText = "CREATE TABLE IF NOT EXISTS Clients (Id INTEGER PRIMARY KEY AUTOINCREMENT, LastConnectionTime INTEGER, UserName TEXT, DatabaseName TEXT)";
                sqlCommand.ExecuteNonQuery();

                sqlCommand.ExecuteNonQuery();
            }
        }

        public class SmppClientInfo
        {
            /// <summary>
            /// -1 marks an entry that was not read from the table.
            /// </summary>
            public long recordId = -1;

            public DateTime lastConnectionTime = DateTime.Now;
            public string userName = "";
            public string databaseName = "";
        }
    }

	public abstract class DatabaseThreadBase
	{
		readonly object threadLock = new object();

		/// <summary>
		/// An exception in one pass is logged and the loop continues, so only Stop ends it. The
		/// value HandleDatabaseTransactions returns is the sleep in milliseconds, and Stop is only
		/// seen after that sleep ends.
		/// </summary>
		public void Run()
		{
		    while (!Stopping)
		    {
                try
                {
			        Thread.Sleep(HandleDatabaseTransactions());
                }
                catch (Exception e)
                {
                    AddTraceLog(e.Message);
                    AddEventLog(EventType.Error, e.Message, e.ToString());
                }
		    }

		    try
		    {
                // Cleanup runs on the worker thread after the loop. A failure is logged so that
                // Stopped is still set.
                CloseDatabase();
		    }
		    catch (Exception e)
		    {
                AddTraceLog(e.Message);
                AddEventLog(EventType.Error, e.Message, e.ToString());
		    }

			SetStopped();
		}

		/// <summary>
		/// Each call starts a new thread running Run. The flags are not reset here; only SetStarted
		/// resets them.
		/// </summary>
		public void Start()
		{
			lock (threadLock)
			{
				Thread thread = new Thread(Run);

				thread.Start();
			}
		}

		new public void Stop()
		{
			lock (threadLock)
			{
				// This only asks Run to stop; Stopped turns true later, after Run has finished
				// CloseDatabase.
				lockedStopping = true;
			}
		}

		bool lockedStopping = false;

		protected bool Stopping
		{
			get
			{
				bool stopping;
				
				lock (threadLock)
				{
					stopping = lockedStopping;
				}

				return stopping;
			}
		}

		bool lockedStopped = false;

		public bool Stopped
		{
			get
			{
				bool stopped;

				lock (threadLock)
				{
                    stopped = lockedStopped;
				}

				return stopped;
			}
		}

		protected void SetStarted()
		{
			lock (threadLock)
			{
				lockedStopping = false;
				lockedStopped = false;
			}
		}

		protected void SetStopped()
		{
			lock (threadLock)
			{
				lockedStopped = true;
			}
		}

        readonly object eventLogLock = new object();

        List<EventRecord> eventLogList = new List<EventRecord>();

        /// <summary>
        /// eventType takes one of the EventType codes. The timestamp is taken when the record is
        /// built, before the lock is taken.
        /// </summary>
        protected void AddEventLog(string eventType, string eventLog, string eventTrace)
        {
            EventRecord eventRecord = new EventRecord();

            eventRecord.eventTime = DateTime.Now;
            eventRecord.eventType = eventType;
            eventRecord.eventString = eventLog;
            eventRecord.eventTrace = eventTrace;

            lock (eventLogLock)
            {
                eventLogList.Add(eventRecord);
            }
        }

        /// <summary>
        /// Gives the caller the whole pending list and starts a new one, so each record is returned
        /// once. Returns null, not an empty list, when nothing is pending.
        /// </summary>
        public List<EventRecord> GetEventLogList()
        {
            List<EventRecord> eventLogList = null;

            lock (eventLogLock)
            {
                if (this.eventLogList.Count > 0)
                {
                    eventLogList = this.eventLogList;

                    this.eventLogList = new List<DatabaseThreadBase.EventRecord>();
                }
            }

            return eventLogList;
        }

        readonly object traceLogLock = new object();

        List<TraceLogRecord> traceLogList = new List<TraceLogRecord>();

        protected void AddTraceLog(string traceLog)
        {
            TraceLogRecord traceLogRecord = new TraceLogRecord();

            traceLogRecord.traceLogTime = DateTime.Now;
            traceLogRecord.traceLog = traceLog;
 
            lock (traceLogLock)
            {
                traceLogList.Add(traceLogRecord);
            }
        }

        /// <summary>
        /// Works like GetEventLogList: takes the whole list, or returns null when it is empty.
        /// </summary>
        public List<TraceLogRecord> GetTraceLogList()
        {
            List<TraceLogRecord> traceLogList = null;

            lock (traceLogLock)
            {
                if (this.traceLogList.Count > 0)
                {
                    traceLogList = this.traceLogList;

                    this.traceLogList = new List<DatabaseThreadBase.TraceLogRecord>();
                }
            }

            return traceLogList;
        }

		/// <summary>
		/// Does one pass of work and returns the number of milliseconds Run sleeps before the next
		/// pass.
		/// </summary>
		protected abstract int HandleDatabaseTransactions();

		protected abstract void CloseDatabase();

        public class EventRecord
        {
            public DateTime eventTime = System.DateTime.Now;
            public string eventType = "";
            public string eventString = "";
            public string eventTrace = "";
        }

        protected class EventType
        {
            public static string Information = "1";
            public static string Warning = "2";
            public static string Error = "3";
            public static string UniqueWarning = "4";
        }

        public class TraceLogRecord
        {
            public DateTime traceLogTime = System.DateTime.Now;
            public string traceLog = "";
        }
    }
}
