/*
 * Incoming message parts are written as rows of one SmsInParts table through a connection held
 * open until Close. A message is rebuilt and its rows deleted as soon as the rows with its
 * MessageId and part total hold that many distinct part numbers. Rows that never complete are
 * fetched by store age and removed by record id through the timeout methods. One lock serializes
 * all use of the connection and of the event list, and each failure becomes an Error event that
 * GetEventList hands out once.
 */
using System;
using System.Collections;
using System.Data.SQLite;

namespace Weldador
{
    /// <summary>
    /// Keeps the parts of received multipart messages in an SQLite file until all parts of a message
    /// are in, then hands the combined message on. Parts belong together by MessageId. Errors do not
    /// throw: they wait in the event list that the gateway posts to the event log.
    /// </summary>
    public class PartialMessageDatabase
    {
        public enum EventType { Information, Warning, Error }

        public class EventRecord
        {
            public DateTime eventTime;
            public EventType eventType;
            public string eventString;
            public string eventTrace;
        }

        /// <summary>
        /// Insert and select share this list, and the insert binds its VALUES in this same order,
        /// so a column added here needs a parameter at the same place there; reads go by column
        /// name.
        /// </summary>
        private const string Columns = "StoreTime, MessageId, MessagePart, TotalMessageParts, SendTime, ReceiveTime, Sender, Recipient, Message, MessageType, GatewayId, GatewayName, Smsc, Pdu, UserId, Accounting, TlvList";

        /// <summary>
        /// Guards both the connection and eventList. AddEvent takes it again from inside locked
        /// methods, which works because a thread may re-enter a lock it already holds.
        /// </summary>
        private readonly object databaseLock = new object();
        private readonly SQLiteConnection connection;
        private ArrayList eventList = new ArrayList();

        public PartialMessageDatabase(string databaseName)
        {
            // FailIfMissing=false lets SQLite create the file, and the CREATE TABLE IF NOT EXISTS
            // below leaves an existing table and its stored parts untouched.
            connection = new SQLiteConnection("Data Source=" + databaseName + ";FailIfMissing=false");
            try
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = "CREATE TABLE IF NOT EXISTS SmsInParts (RecordId INTEGER PRIMARY KEY AUTOINCREMENT, StoreTime INTEGER, MessageId TEXT, MessagePart INTEGER, TotalMessageParts INTEGER, SendTime INTEGER, ReceiveTime INTEGER, Sender TEXT, Recipient TEXT, Message TEXT, MessageType TEXT, GatewayId TEXT, GatewayName TEXT, Smsc TEXT, Pdu TEXT, UserId TEXT, Accounting TEXT, TlvList TEXT)";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                // A failed open is only recorded. The object still exists, and each later call
                // fails in turn and records its own event.
                AddEvent(exception);
            }
        }

        public void Close()
        {
            lock (databaseLock)
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Stores each part and returns the messages that are complete now, combined in part order.
        /// A message of one part, or one not to be combined, is returned as it is. If the database
        /// fails, the given messages are returned uncombined so that none is lost.
        /// </summary>
        public ArrayList StoreAndCombineMultipartMessageList(ArrayList messageInList)
        {
            ArrayList combinedList = new ArrayList();
            lock (databaseLock)
            {
                try
                {
                    foreach (PluginThread.MessageInInfo messageIn in messageInList)
                    {
                        // Single-part messages and those not to be combined go straight to the
                        // result, in their input order.
                        if (!messageIn.combineMultipartMessages || messageIn.totalMessageParts <= 1)
                        {
                            combinedList.Add(messageIn);
                            continue;
                        }
                        StorePart(messageIn);
                        // Rows must match on part total as well as id, so parts sharing a
                        // MessageId but not a total never mix. They come sorted by part number and
                        // then by storing order, which Combine relies on.
                        ArrayList partList = ReadParts("WHERE MessageId=@MESSAGEID AND TotalMessageParts=@TOTAL ORDER BY MessagePart, RecordId", messageIn.messageId, messageIn.totalMessageParts, 0);
                        // Example: with a total of 3 and rows for parts 1, 2, 2 and 3, the
                        // distinct count is 3, so all four rows are deleted and one message is
                        // built; with only parts 1 and 2, the rows wait for a later call.
                        if (CountDistinctParts(partList) == messageIn.totalMessageParts)
                        {
                            ArrayList recordIds = new ArrayList();
                            foreach (PluginThread.MessageInInfo part in partList) { recordIds.Add(part.recordId); }
                            // The rows go before the message is returned, so the same stored parts
                            // are never combined twice.
                            DeleteRecords(recordIds);
                            combinedList.Add(Combine(partList));
                        }
                    }
                }
                catch (Exception exception)
                {
                    AddEvent(exception);
                    // Any failure drops the partly built result and returns the input list itself;
                    // rows stored earlier in this call stay in the table.
                    return messageInList;
                }
            }
            return combinedList;
        }

        /// <summary>Parts stored longer ago than the timeout, oldest first, at most maxRecords.</summary>
        public ArrayList GetTimedOutSmsInPartsRecordList(TimeSpan timeout, int maxRecords)
        {
            lock (databaseLock)
            {
                try
                {
                    // The cutoff is local time now minus the timeout, in ticks, compared with each
                    // row's StoreTime: with a 10-minute timeout at 12:00, rows stored before 11:50
                    // qualify. RecordId grows with every insert, so ordering by it gives oldest
                    // first.
                    return ReadParts("WHERE StoreTime<@STORETIME ORDER BY RecordId LIMIT @MAX", null, (DateTime.Now - timeout).Ticks, maxRecords);
                }
                catch (Exception exception)
                {
                    AddEvent(exception);
                    return new ArrayList();
                }
            }
        }

        /// <summary>
        /// Takes recordId values of rows read back, such as those from the timeout list, and
        /// deletes them all in one transaction.
        /// </summary>
        public void RemoveSmsInPartsRecordList(ArrayList recordIds)
        {
            lock (databaseLock)
            {
                try
                {
                    DeleteRecords(recordIds);
                }
                catch (Exception exception)
                {
                    AddEvent(exception);
                }
            }
        }

        /// <summary>The events since the last call, or null when there are none.</summary>
        public ArrayList GetEventList()
        {
            lock (databaseLock)
            {
                if (eventList.Count == 0)
                {
                    return null;
                }
                // The list is swapped for a new one, not copied and cleared, so the caller owns
                // what it gets and later events wait for the next call.
                ArrayList events = eventList;
                eventList = new ArrayList();
                return events;
            }
        }

        private void StorePart(PluginThread.MessageInInfo messageIn)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                command.CommandText = "INSERT INTO SmsInParts (" + Columns + ") VALUES (@STORETIME, @MESSAGEID, @MESSAGEPART, @TOTAL, @SENDTIME, @RECEIVETIME, @SENDER, @RECIPIENT, @MESSAGE, @MESSAGETYPE, @GATEWAYID, @GATEWAYNAME, @SMSC, @PDU, @USERID, @ACCOUNTING, @TLVLIST)";
                // StoreTime is the time of storing, not of receiving, so the timeout counts from
                // here; all times are kept as DateTime ticks.
                command.Parameters.AddWithValue("@STORETIME", DateTime.Now.Ticks);
                command.Parameters.AddWithValue("@MESSAGEID", messageIn.messageId);
                command.Parameters.AddWithValue("@MESSAGEPART", messageIn.messagePart);
                command.Parameters.AddWithValue("@TOTAL", messageIn.totalMessageParts);
                command.Parameters.AddWithValue("@SENDTIME", messageIn.sendTime.Ticks);
                command.Parameters.AddWithValue("@RECEIVETIME", messageIn.receiveTime.Ticks);
                command.Parameters.AddWithValue("@SENDER", messageIn.from);
                command.Parameters.AddWithValue("@RECIPIENT", messageIn.to);
                command.Parameters.AddWithValue("@MESSAGE", messageIn.message);
                command.Parameters.AddWithValue("@MESSAGETYPE", messageIn.messageType);
                command.Parameters.AddWithValue("@GATEWAYID", messageIn.gatewayId);
                command.Parameters.AddWithValue("@GATEWAYNAME", messageIn.gatewayName);
                command.Parameters.AddWithValue("@SMSC", messageIn.smsc);
                command.Parameters.AddWithValue("@PDU", messageIn.pdu);
                command.Parameters.AddWithValue("@USERID", messageIn.userId);
                command.Parameters.AddWithValue("@ACCOUNTING", messageIn.accounting);
                command.Parameters.AddWithValue("@TLVLIST", messageIn.tlvList);
                command.ExecuteNonQuery();
            }
        }

        private ArrayList ReadParts(string condition, string messageId, long value, int maxRecords)
        {
            ArrayList partList = new ArrayList();
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                command.CommandText = "SELECT RecordId, " + Columns + " FROM SmsInParts " + condition;
                // All four parameters are bound on every call, and the condition decides which it
                // uses; the one long value serves as the part total or the store-time cutoff,
                // whichever the condition names.
                command.Parameters.AddWithValue("@MESSAGEID", messageId);
                command.Parameters.AddWithValue("@TOTAL", value);
                command.Parameters.AddWithValue("@STORETIME", value);
                command.Parameters.AddWithValue("@MAX", maxRecords);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PluginThread.MessageInInfo part = new PluginThread.MessageInInfo();
                        part.recordId = Convert.ToInt64(reader["RecordId"]);
                        part.messageId = reader["MessageId"].ToString();
                        part.messagePart = Convert.ToInt64(reader["MessagePart"]);
                        part.totalMessageParts = Convert.ToInt64(reader["TotalMessageParts"]);
                        part.sendTime = new DateTime(Convert.ToInt64(reader["SendTime"]));
                        part.receiveTime = new DateTime(Convert.ToInt64(reader["ReceiveTime"]));
                        part.from = reader["Sender"].ToString();
                        part.to = reader["Recipient"].ToString();
                        part.message = reader["Message"].ToString();
                        part.messageType = reader["MessageType"].ToString();
                        part.gatewayId = reader["GatewayId"].ToString();
                        part.gatewayName = reader["GatewayName"].ToString();
                        part.smsc = reader["Smsc"].ToString();
                        part.pdu = reader["Pdu"].ToString();
                        part.userId = reader["UserId"].ToString();
                        part.accounting = reader["Accounting"].ToString();
                        part.tlvList = reader["TlvList"].ToString();
                        partList.Add(part);
                    }
                }
            }
            return partList;
        }

        private static long CountDistinctParts(ArrayList partList)
        {
            Hashtable parts = new Hashtable();
            // Keyed by part number, so repeated copies of a part count once: parts 1, 2, 2, 3 give
            // 3.
            foreach (PluginThread.MessageInInfo part in partList) { parts[part.messagePart] = part; }
            return parts.Count;
        }

        // The first of each part number, in order; a part received twice counts once.
        private static PluginThread.MessageInInfo Combine(ArrayList partList)
        {
            // The first row holds the lowest part number and becomes the result, keeping its
            // sender, times, gateway and other fields. It is a fresh object read from the table,
            // not one of the caller's messages.
            PluginThread.MessageInInfo combined = (PluginThread.MessageInInfo)partList[0];
            long lastPart = combined.messagePart;
            for (int i = 1; i < partList.Count; i++)
            {
                PluginThread.MessageInInfo part = (PluginThread.MessageInInfo)partList[i];
                // Rows are sorted by part number, so a repeated copy always follows its first copy
                // and is skipped here. For example, parts 1 "Hel", 2 "lo", 2 "lo" give "Hello",
                // with the PDUs of parts 1 and 2 joined by a comma.
                if (part.messagePart != lastPart)
                {
                    combined.message += part.message;
                    combined.pdu += "," + part.pdu;
                    lastPart = part.messagePart;
                }
            }
            // No row backs the combined message any more, hence record id -1; it reports itself as
            // part 1 with every part received.
            combined.recordId = -1;
            combined.messagePart = 1;
            combined.receivedMessageParts = combined.totalMessageParts;
            return combined;
        }

        private void DeleteRecords(ArrayList recordIds)
        {
            // All deletions share one transaction, so they commit together; if one throws, the
            // transaction is disposed uncommitted and none takes effect.
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = "DELETE FROM SmsInParts WHERE RecordId=@RECORDID";
                    foreach (long recordId in recordIds)
                    {
                        // The command is reused, so the previous id's parameter is cleared before
                        // the next one is bound.
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@RECORDID", recordId);
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        private void AddEvent(Exception exception)
        {
            EventRecord eventRecord = new EventRecord();
            eventRecord.eventTime = DateTime.Now;
            // Every event is an Error carrying the prefixed exception message, with the
            // exception's full text as trace.
            eventRecord.eventType = EventType.Error;
            eventRecord.eventString = "Partial message database: " + exception.Message;
            eventRecord.eventTrace = exception.ToString();
            lock (databaseLock)
            {
                eventList.Add(eventRecord);
            }
        }
    }
}
