/*
 * Keeps configuration key/value pairs and a queue of outgoing message result records in a SQLite
 * file. Every public method and the property take the same lock and open a new connection for each
 * call, so calls on one instance never overlap. The constructor creates both tables before any
 * other call can run, and seeds a DatabaseId value. Add replaces rows that have the same message
 * details and drops rows more than seven days old. Update rewrites matching rows, Get reads one
 * row back, and both writing methods set the flag that the property reports.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;

namespace ProtocolConnector
{
    public class Database
    {
        /// <summary>
        /// Built once in the constructor; FailIfMissing=false lets SQLite create the file on the
        /// first Open when it does not exist yet.
        /// </summary>
        private string databaseconnectionString;  // Database connection string
        private readonly object databaseLock = new object(); // Allow only one thread at the time reading/writing to database
        /// <summary>
        /// Starts true, and Add and Update set it to true again after their writes; read it only
        /// through MessageOutResultRecordAvailable so the read happens under databaseLock.
        /// </summary>
        private bool messageOutResultForwardRecordAvailable = true;

        /// <summary>
        /// One row of EspaMessageQueue in memory; recordId stays -1 unless the record was filled
        /// from the table's Id column by FillMessageOutResultRecord.
        /// </summary>
        public class MessageOutResultRecord
        {
            /// <summary>
            /// DateTime ticks, as stored in the UpdateTime column and used to prune rows older than
            /// seven days.
            /// </summary>
            public long updateTime;
            public string messageId = "";
            public string espaMessageDetails = "";
            public string toAddress = "";
            public string messageText = "";
            public DateTime sendTime = DateTime.Now;
            public DateTime receiveTime = DateTime.Now;
            public string statusCode = "100";
            public string statusText = "";
            public string errorCode = "";
            public string errorText = "";
            public long recordId = -1;
        }

        #region Constructors
        /// <summary>
        /// Class contructor - creates configuration database
        /// </summary>
        /// <param name="databaseName">Connection name with path</param>
        public Database(string databaseName)
        {
            databaseconnectionString = "Data Source=" + databaseName + ";FailIfMissing=false";
            // The tables must exist before any other method runs, so creation happens here, before
            // the constructor returns.
            CreateDatabase();
        }
        #endregion


        #region Configuration

        /// <summary>
        /// Upsert by key: it looks up the rowid for the key, then updates that row or inserts a new
        /// one. A null key or value is stored as an empty string. The lookup and the write happen
        /// under one lock hold, so another thread using this instance cannot insert the same key in
        /// between and break the UNIQUE constraint on OptionKey.
        /// </summary>
        public void SetConfigurationString(string Key, string Value)
        {
            lock(databaseLock)
            {
                using (SQLiteConnection conn = new SQLiteConnection(databaseconnectionString))
                {
                    object keyExists = null;
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        cmd.CommandText = "SELECT rowid FROM Configuration WHERE OptionKey=@KEY";
                        cmd.Parameters.AddWithValue("@KEY", Key ?? "");
                        // ExecuteScalar returns null when no row matches, and that choice selects
                        // the INSERT branch below.
                        keyExists = cmd.ExecuteScalar();
                    }
                    if (keyExists != null)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            cmd.CommandText = "UPDATE configuration SET OptionKey=@KEY,OptionValue=@VALUE WHERE rowid=@ROWID";
                            cmd.Parameters.AddWithValue("@KEY", Key ?? "");
                            cmd.Parameters.AddWithValue("@VALUE", Value ?? "");
                            cmd.Parameters.AddWithValue("@ROWID", keyExists);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            cmd.CommandText = "INSERT INTO Configuration (OptionKey, OptionValue) VALUES (@KEY,@VALUE)";
                            cmd.Parameters.AddWithValue("@KEY", Key ?? "");
                            cmd.Parameters.AddWithValue("@VALUE", Value ?? "");
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Default when no row has the key; a null key is looked up as the empty string.
        /// Because of the UNIQUE constraint, at most one row can match.
        /// </summary>
        public string GetConfigurationString(string Key, string Default)
        {
            string value;
            lock(databaseLock)
            {
                using (SQLiteConnection conn = new SQLiteConnection(databaseconnectionString))
                {
                    value = Default;
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        cmd.CommandText = "SELECT optionvalue FROM Configuration WHERE OptionKey=@KEY";
                        cmd.Parameters.AddWithValue("@KEY", Key ?? "");
                        using (SQLiteDataReader dbReader = cmd.ExecuteReader())
                            using (DataTable tblResult = new DataTable())
                            {
                                tblResult.Load(dbReader);
                                if (tblResult.Rows.Count > 0 )
                                {
                                    // A stored NULL would come back as an empty string through
                                    // DBNull.ToString rather than Default, but
                                    // SetConfigurationString never stores NULL.
                                    value = tblResult.Rows[0].ItemArray[0].ToString();
                                }
                            }
                    }
                }
            }
            return value;
        }
        #endregion

        #region MessageOut result

        public bool MessageOutResultRecordAvailable
        {
            get
            {
                bool value;
                lock (databaseLock)
                {
                    value = messageOutResultForwardRecordAvailable;
                }
                return value;
            }
        }

        /// <summary>
        /// Writes all records in one transaction: for each record it first deletes every row with
        /// the same espaMessageDetails, then inserts the new row, so message details act as the key
        /// of the queue. An exception before Commit disposes the transaction uncommitted and rolls
        /// back every record in the batch. Each list element must be a MessageOutResultRecord or
        /// the cast throws; an empty list only runs the pruning step.
        /// </summary>
        public void AddMessageOutResultRecordList(ArrayList messageOutResultRecordList)
        {
            lock (databaseLock)
            {
                using (SQLiteConnection conn = new SQLiteConnection(databaseconnectionString))
                {
                    conn.Open();
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            for (int i = 0; i < messageOutResultRecordList.Count; i++)
                            {
                                MessageOutResultRecord messageOutResultRecord = (MessageOutResultRecord)messageOutResultRecordList[i];
                                cmd.CommandText = "DELETE FROM EspaMessageQueue WHERE EspaMessageDetails=@ESPAMESSAGEDETAILS";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@ESPAMESSAGEDETAILS", messageOutResultRecord.espaMessageDetails);
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = "INSERT INTO EspaMessageQueue (UpdateTime, MessageId, EspaMessageDetails, ToAddress, MessageText, StatusCode, StatusText, ErrorCode, ErrorText, SendTime, ReceiveTime)" +
                                                  "VALUES (@UPDATETIME, @MESSAGEID, @ESPAMESSAGEDETAILS, @TOADDRESS, @MESSAGETEXT, @STATUSCODE, @STATUSTEXT, @ERRORCODE, @ERRORTEXT, @SENDTIME, @RECEIVETIME)";
                                cmd.Parameters.Clear();
                                // Ticks are passed as text, but the INTEGER affinity of UpdateTime
                                // stores them as integers, which is what
                                // FillMessageOutResultRecord's cast to long and the numeric
                                // comparison below rely on.
                                cmd.Parameters.AddWithValue("@UPDATETIME", DateTime.Now.Ticks.ToString());
                                cmd.Parameters.AddWithValue("@MESSAGEID", messageOutResultRecord.messageId);
                                cmd.Parameters.AddWithValue("@ESPAMESSAGEDETAILS", messageOutResultRecord.espaMessageDetails);
                                cmd.Parameters.AddWithValue("@TOADDRESS", messageOutResultRecord.toAddress);
                                cmd.Parameters.AddWithValue("@MESSAGETEXT", messageOutResultRecord.messageText);
                                cmd.Parameters.AddWithValue("@STATUSCODE", messageOutResultRecord.statusCode);
                                cmd.Parameters.AddWithValue("@STATUSTEXT", messageOutResultRecord.statusText);
                                cmd.Parameters.AddWithValue("@ERRORCODE", messageOutResultRecord.errorCode);
                                cmd.Parameters.AddWithValue("@ERRORTEXT", messageOutResultRecord.errorText);
                                cmd.Parameters.AddWithValue("@SENDTIME", messageOutResultRecord.sendTime);
                                cmd.Parameters.AddWithValue("@RECEIVETIME", messageOutResultRecord.receiveTime);
                                cmd.ExecuteNonQuery();
                            }
                            // Pruning runs on every Add, inside the same transaction, so old rows
                            // disappear only when new results arrive.
                            cmd.CommandText = "DELETE FROM EspaMessageQueue WHERE UpdateTime < @UPDATETIME";
                            cmd.Parameters.Clear();
                            // Seven days is 7 × 864,000,000,000 = 6,048,000,000,000 ticks, so any
                            // row whose UpdateTime is older than now minus that amount is deleted.
                            // When the text is compared with the INTEGER column, SQLite applies
                            // the column's affinity to it, so the comparison is numeric.
                            cmd.Parameters.AddWithValue("@UPDATETIME", DateTime.Now.Subtract(new TimeSpan(7, 0, 0, 0)).Ticks.ToString());
                            cmd.ExecuteNonQuery();
                            messageOutResultForwardRecordAvailable = true;
                        }
                        transaction.Commit();
                    }
                }
            }
        }


        /// <summary>
        /// Updates only rows whose EspaMessageDetails matches; a record with no matching row
        /// changes nothing and is not inserted. ToAddress, MessageText and SendTime keep their
        /// values. UpdateTime is refreshed, which restarts the seven-day pruning window for each
        /// updated row. All updates commit together or not at all.
        /// </summary>
        public void UpdateMessageOutResultRecordList(ArrayList messageOutResultRecordList)
        {
            lock (databaseLock)
            {
                using (SQLiteConnection conn = new SQLiteConnection(databaseconnectionString))
                {
                    conn.Open();
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            for (int i = 0; i < messageOutResultRecordList.Count; i++)
                            {
                                MessageOutResultRecord messageOutResultRecord = (MessageOutResultRecord)messageOutResultRecordList[i];
                                cmd.CommandText = "UPDATE EspaMessageQueue SET UpdateTime=@UPDATETIME, MessageId=@MESSAGEID, StatusCode=@STATUSCODE, StatusText=@STATUSTEXT, ErrorCode=@ERRORCODE, ErrorText=@ERRORTEXT, ReceiveTime=@RECEIVETIME WHERE EspaMessageDetails=@ESPAMESSAGEDETAILS";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@UPDATETIME", DateTime.Now.Ticks.ToString());
                                cmd.Parameters.AddWithValue("@MESSAGEID", messageOutResultRecord.messageId);
                                cmd.Parameters.AddWithValue("@ESPAMESSAGEDETAILS", messageOutResultRecord.espaMessageDetails);
                                cmd.Parameters.AddWithValue("@STATUSCODE", messageOutResultRecord.statusCode);
                                cmd.Parameters.AddWithValue("@STATUSTEXT", messageOutResultRecord.statusText);
                                cmd.Parameters.AddWithValue("@ERRORCODE", messageOutResultRecord.errorCode);
                                cmd.Parameters.AddWithValue("@ERRORTEXT", messageOutResultRecord.errorText);
                                cmd.Parameters.AddWithValue("@RECEIVETIME", messageOutResultRecord.receiveTime);
                                cmd.ExecuteNonQuery();
                            }
                            messageOutResultForwardRecordAvailable = true;
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no row has these details; if several rows match, only the first row
        /// the reader returns is used.
        /// </summary>
        public MessageOutResultRecord GetMessageOutResultFromMessageDetails(string espaMessageDetails)
        {
            MessageOutResultRecord messageOutResultRecord = null;

            lock (databaseLock)
            {
                using (SQLiteConnection conn = new SQLiteConnection(databaseconnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        cmd.CommandText = "SELECT * FROM EspaMessageQueue WHERE EspaMessageDetails=@ESPAMESSAGEDETAILS";
                        cmd.Parameters.AddWithValue("@ESPAMESSAGEDETAILS", espaMessageDetails);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                messageOutResultRecord = FillMessageOutResultRecord(reader);
                            }
                        }
                    }
                }
            }
            return messageOutResultRecord;
        }

        /// <summary>
        /// The reader must be positioned on a row that includes every named column. Each value is
        /// cast directly, so a NULL or a value of another storage type in any column throws
        /// InvalidCastException. SendTime and ReceiveTime come back as DateTime because the columns
        /// are declared DATETIME.
        /// </summary>
        private MessageOutResultRecord FillMessageOutResultRecord(SQLiteDataReader reader)
        {
            MessageOutResultRecord messageOutResultRecord = null;
            messageOutResultRecord = new MessageOutResultRecord();
            messageOutResultRecord.recordId = (long)reader["Id"];
            messageOutResultRecord.messageId = (string)reader["MessageId"];
            messageOutResultRecord.espaMessageDetails = (string)reader["EspaMessageDetails"];
            messageOutResultRecord.messageText = (string)reader["MessageText"];
            messageOutResultRecord.toAddress = (string)reader["ToAddress"];
            messageOutResultRecord.statusCode = (string)reader["StatusCode"];
            messageOutResultRecord.statusText = (string)reader["StatusText"];
            messageOutResultRecord.errorCode = (string)reader["ErrorCode"];
            messageOutResultRecord.errorText = (string)reader["ErrorText"];
            messageOutResultRecord.sendTime = (DateTime)reader["SendTime"];
            messageOutResultRecord.receiveTime = (DateTime)reader["ReceiveTime"];
            messageOutResultRecord.updateTime = (long)reader["UpdateTime"];
            return messageOutResultRecord;
        }

        #endregion



        /// <summary>
        /// Creates the configuration database
        /// </summary>
        private void CreateDatabase()
        {
            // Not locked itself; it runs only from the constructor, before the instance can be
            // shared between threads.
            using (SQLiteConnection conn = new SQLiteConnection(databaseconnectionString))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    // Create table if it not exists
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS EspaMessageQueue (Id INTEGER PRIMARY KEY AUTOINCREMENT, UpdateTime INTEGER, MessageId TEXT, EspaMessageDetails TEXT, ToAddress TEXT, MessageText TEXT, StatusCode TEXT, StatusText TEXT, ErrorCode TEXT, ErrorText TEXT, SendTime DATETIME, ReceiveTime DATETIME)";
                    cmd.ExecuteNonQuery();

                    // UNIQUE on OptionKey keeps one value per key, which GetConfigurationString
                    // relies on when it reads only the first row.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Configuration (OptionKey TEXT UNIQUE, OptionValue TEXT)";
                    cmd.ExecuteNonQuery();
                }
            }
            // An empty result means DatabaseId was never set, so the current ticks are written
            // once; later opens of the same file keep that first value.
            if (GetConfigurationString("DatabaseId", "") == "")
            {
                SetConfigurationString("DatabaseId", DateTime.Now.Ticks.ToString());
            }
        }
    }
}
