/*
 * Keeps outgoing-message send results, delivery-status updates and delivery receipts in memory,
 * writes them to a SQLite file, and hands receipts back to callers per user. Public methods that
 * other threads call only append to, or read from, lists guarded by one lock. The periodic
 * HandleDatabaseTransactions swaps each list out under that lock and does the SQLite work outside
 * it. Receipt requests are asynchronous: RequestMessageOutReceiptList queues a request, a later
 * cycle fetches rows and stamps them with a fetch time, and GetMessageOutReceiptList collects the
 * answer by request id. A fetched receipt is then deleted through RemoveMessageOutReceipt, or put
 * back to the unfetched state by a reset call or after a one-hour timeout.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading;
using System.Web;
using Weldador;

namespace SmppConnector
{
    /// <summary>
    /// HandleDatabaseTransactions and CloseDatabase override DatabaseThreadBase members. The SQLite
    /// connection and the activeUserIdList cache are used by the database-side methods of this
    /// class and are not guarded by messageOutRecordListLock.
    /// </summary>
    internal class MessageOutDatabaseThread : DatabaseThreadBase
    {
        /// <summary>
        /// Opened on demand by OpenDatabase and kept until CloseDatabase. Null means it has not
        /// been opened yet, or the last attempt to open it failed.
        /// </summary>
        SQLiteConnection sqlConnection = null;

        /// <summary>
        /// Start of the last hourly maintenance run. DateTime.MinValue makes IsTimeout return true
        /// on the first cycle, so the hourly tasks run right after start.
        /// </summary>
        DateTime lastHourAction = DateTime.MinValue;
        TimeSpan hour = new TimeSpan(1, 0, 0);

        /// <summary>
        /// Start of the last minute maintenance run. Like lastHourAction, its MinValue start lets
        /// the minute tasks run in the first cycle.
        /// </summary>
        DateTime lastMinuteAction = DateTime.MinValue;
        TimeSpan minute = new TimeSpan(0, 1, 0);

        /// <summary>
        /// How long a fetched receipt row, or an uncollected request result, may wait. After that
        /// the database reset returns the row to the unfetched state, and the hourly run drops the
        /// in-memory result.
        /// </summary>
        TimeSpan fetchTimeout = new TimeSpan(1, 0, 0);

        /// <summary>
        /// An activeUserIdList entry whose lastActivity is older than this is forgotten in the
        /// hourly run. That user's next request then queries the database again.
        /// </summary>
        TimeSpan activeUserValidity = new TimeSpan(1, 0, 0);

        /// <summary>
        /// Lock for the pending lists and the reset dictionary below. No SQLite call is made while
        /// it is held, so producers are only blocked for list copies.
        /// </summary>
        readonly object messageOutRecordListLock = new object();
        /// <summary>
        /// Receipt requests queued by RequestMessageOutReceiptList that no cycle has run yet.
        /// GetMessageOutReceiptListsFromDatabase replaces it with a new list when it takes them.
        /// </summary>
        List<MessageOutReceiptRequestRecord> messageOutReceiptRequestRecordList = new List<MessageOutReceiptRequestRecord>();

        /// <summary>
        /// Answered requests waiting for GetMessageOutReceiptList to collect them by request id.
        /// Entries older than fetchTimeout are dropped in the hourly run.
        /// </summary>
        List<MessageOutReceiptRequestResultRecord> messageOutReceiptRequestResultList = new List<MessageOutReceiptRequestResultRecord>();

        /// <summary>
        /// Ids of fetched receipt rows the consumer has finished with. The minute task deletes them
        /// from MessageOutReceiptPackets.
        /// </summary>
        List<Int64> removeMessageOutReceiptRecordIdList = new List<Int64>();
        /// <summary>
        /// Per user id, the fetched receipt row ids to put back into the unfetched state. The
        /// minute task applies them and also marks those users as having records available.
        /// </summary>
        Dictionary<string, List<Int64>> resetOrphanedMessageOutReceiptRecordIdList = new Dictionary<string, List<long>>();

        /// <summary>
        /// New send results waiting to be inserted into MessageOutResult.
        /// </summary>
        List<MessageOutResultRecord> messageOutResultRecordList = new List<MessageOutResultRecord>();
        /// <summary>
        /// Status updates waiting to be matched against stored send results by gateway id and
        /// turned into receipt rows.
        /// </summary>
        List<MessageOutResultRecord> messageOutResultUpdateRecordList = new List<MessageOutResultRecord>();

        /// <summary>
        /// Receipts waiting to be inserted directly into MessageOutReceiptPackets.
        /// </summary>
        List<MessageOutReceiptRecord> messageOutReceiptRecordList = new List<MessageOutReceiptRecord>();

        /// <summary>
        /// Age after which rows in both tables are deleted in the hourly run. The constructor
        /// always replaces this default.
        /// </summary>
        private TimeSpan messageValidity = new TimeSpan(4, 0, 0, 0);

        private string databaseconnectionString = "";

        /// <summary>
        /// Per-user cache that records whether unfetched receipts may exist, so repeated requests
        /// for a user with none skip the query. It is set back to true, or cleared, wherever rows
        /// can become fetchable again.
        /// </summary>
        private Dictionary<string, ActiveUserIdInfo> activeUserIdList = new Dictionary<string, ActiveUserIdInfo>();

        /// <summary>
        /// The messageValidity argument is in days. The constructor resets every previously fetched
        /// receipt so it can be handed out again after a restart, then compacts the file. Any
        /// exception is only logged, so the instance is created even when the database cannot be
        /// opened.
        /// </summary>
        public MessageOutDatabaseThread(string databaseName, int messageValidity)
            : base()
        {
            try
            {
                // FailIfMissing=false lets the SQLite provider create the file when it does not
                // exist yet.
                this.databaseconnectionString = "Data Source=" + databaseName + ";Pooling=true;FailIfMissing=false";
                // For example, 4 gives a validity of 4 days, while 0 or -2 gives 1 hour.
                if (messageValidity > 0)
                {
                    this.messageValidity = new TimeSpan(messageValidity, 0, 0, 0);
                }
                else
                {
                    this.messageValidity = new TimeSpan(1, 0, 0);
                }

                // The parameterless overload passes a zero timeout, which selects the reset-all
                // branch.
                ResetOrphanedDatabaseRecords();

                // Runs here, where no transaction is open, and after the reset, so the file is
                // rebuilt once per start.
                Vacuum();
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// One work cycle. Receipts are stored before requests are served, so a receipt queued
        /// ahead of a request in the same cycle can already be returned. Send results are inserted
        /// before updates are matched, so an update can find a result queued in the same cycle.
        /// Each step catches and logs its own errors, and the outer catch logs anything left over.
        /// </summary>
        protected override int HandleDatabaseTransactions()
        {
            try
            {
                StoreMessageOutReceiptListToDatabase();

                GetMessageOutReceiptListsFromDatabase();

                StoreMessageOutResultListToDatabase();
                StoreMessageOutUpdateListToDatabase();

                // Minute tasks run in this order: delete acknowledged rows, reset rows fetched
                // more than fetchTimeout ago, then apply explicit resets.
                if (IsTimeout(ref lastMinuteAction, this.minute))
                {
                    RemoveMessageOutReceiptListFromDatabase();

                    ResetOrphanedDatabaseRecords(this.fetchTimeout);

                    ResetOrphanedMessageOutReceiptListInDatabase();

                    // The stamp is taken after the work, so the next run comes about a minute
                    // after this one ends.
                    this.lastMinuteAction = DateTime.Now;
                }
                // Hourly tasks drop rows older than messageValidity, forget idle users, and
                // discard request results that were not collected within fetchTimeout. The rows of
                // a discarded result stay fetched until the database reset returns them.
                if (IsTimeout(ref lastHourAction, this.hour))
                {
                    RemoveOldMessageOutRecords(this.messageValidity);
                    RemoveInactiveUsers(this.activeUserValidity);
                    RemoveTimedOutFromMessageOutReceiptList();
                    this.lastHourAction = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }

            return 100;
        }

        /// <summary>
        /// Flushes pending inserts, updates and deletions before closing. Queued receipt requests
        /// and pending resets are not applied here; rows left fetched are reset by the next
        /// constructor. The flush and the close have separate try blocks, so a flush error does not
        /// stop the connection from closing.
        /// </summary>
        protected override void CloseDatabase()
        {
            try
            {
                StoreMessageOutReceiptListToDatabase();

                StoreMessageOutResultListToDatabase();
                StoreMessageOutUpdateListToDatabase();

                RemoveMessageOutReceiptListFromDatabase();
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
            try
            {
                if (this.sqlConnection != null)
                {
                    this.sqlConnection.Close();
                    this.sqlConnection.Dispose();
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Only appends under the lock; the records reach the database in a later cycle. A null
        /// list makes AddRange throw, and the exception is logged.
        /// </summary>
        public void AddMessageOutResultList(List<MessageOutResultRecord> messageOutResultList)
        {
            try
            {
                lock (this.messageOutRecordListLock)
                {
                    this.messageOutResultRecordList.AddRange(messageOutResultList);
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// A fresh list is swapped in under the lock, so producers can keep appending while the
        /// insert runs. If the insert throws, the batch has already left the shared list; it is
        /// logged and not queued again.
        /// </summary>
        private void StoreMessageOutResultListToDatabase()
        {
            List<MessageOutResultRecord> messageOutResultList = null;

            try
            {
                lock (this.messageOutRecordListLock)
                {
                    if (this.messageOutResultRecordList.Count > 0)
                    {
                        messageOutResultList = new List<MessageOutResultRecord>();
                        messageOutResultList.AddRange(this.messageOutResultRecordList);

                        this.messageOutResultRecordList = new List<MessageOutResultRecord>();
                    }
                }

                if (messageOutResultList != null)
                {
                    AddMessageOutResultListToDatabase(messageOutResultList);
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Queues status updates. Each update's messageId is later matched against the
        /// GatewayMessageId of stored send results.
        /// </summary>
        public void AddMessageOutResultUpdateList(List<MessageOutResultRecord> messageOutResultUpdateList)
        {
            try
            {
                lock (this.messageOutRecordListLock)
                {
                    this.messageOutResultUpdateRecordList.AddRange(messageOutResultUpdateList);
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Same swap pattern as StoreMessageOutResultListToDatabase. A failure inside the update
        /// batch leaves its transaction uncommitted, so none of that batch's rows are written.
        /// </summary>
        private void StoreMessageOutUpdateListToDatabase()
        {
            List<MessageOutResultRecord> messageOutResultUpdateList = null;

            try
            {
                lock (this.messageOutRecordListLock)
                {
                    if (this.messageOutResultUpdateRecordList.Count > 0)
                    {
                        messageOutResultUpdateList = new List<MessageOutResultRecord>();
                        messageOutResultUpdateList.AddRange(this.messageOutResultUpdateRecordList);

                        this.messageOutResultUpdateRecordList = new List<MessageOutResultRecord>();
                    }
                }

                if (messageOutResultUpdateList != null)
                {
                    AddMessageOutResultUpdateReceiptRecordList(messageOutResultUpdateList);
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Queues receipts for direct insertion in the next cycle.
        /// </summary>
        public void AddMessageOutReceiptList(List<MessageOutReceiptRecord> messageOutReceiptList)
        {
            try
            {
                lock (this.messageOutRecordListLock)
                {
                    this.messageOutReceiptRecordList.AddRange(messageOutReceiptList);
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Same swap pattern. AddMessageOutReceiptRecordList catches its own errors, so the outer
        /// catch here only sees errors from the swap.
        /// </summary>
        private void StoreMessageOutReceiptListToDatabase()
        {
            List<MessageOutReceiptRecord> messageOutReceiptList = null;

            try
            {
                lock (this.messageOutRecordListLock)
                {
                    if (this.messageOutReceiptRecordList.Count > 0)
                    {
                        messageOutReceiptList = new List<MessageOutReceiptRecord>();
                        messageOutReceiptList.AddRange(this.messageOutReceiptRecordList);

                        this.messageOutReceiptRecordList = new List<MessageOutReceiptRecord>();
                    }
                }

                if (messageOutReceiptList != null)
                {
                    AddMessageOutReceiptRecordList(messageOutReceiptList);
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Queues a fetch for up to recordLimit unfetched receipts of userId. The answer appears
        /// under requestId after a later cycle. Duplicate request ids are not rejected;
        /// GetMessageOutReceiptList merges every result that has the same id.
        /// </summary>
        public void RequestMessageOutReceiptList(string userId, long recordLimit, string requestId)
        {
            try
            {
                lock (this.messageOutRecordListLock)
                {
                    MessageOutReceiptRequestRecord request = new MessageOutReceiptRequestRecord();

                    request.userId = userId;
                    request.recordLimit = recordLimit;
                    request.requestId = requestId;

                    this.messageOutReceiptRequestRecordList.Add(request);
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Returns null while no result with this id exists, and an empty list when the request was
        /// served but found nothing. Callers can therefore tell "not ready" from "no receipts".
        /// Every matching result is merged and removed, so a second call with the same id returns
        /// null.
        /// </summary>
        public List<MessageOutReceiptRecord> GetMessageOutReceiptList(string requestId)
        {
            List<MessageOutReceiptRecord> messageOutReceiptList = null;
            List<MessageOutReceiptRequestResultRecord> resultRemoveList = new List<MessageOutReceiptRequestResultRecord>();

            try
            {
                lock (this.messageOutRecordListLock)
                {
                    foreach (MessageOutReceiptRequestResultRecord result in this.messageOutReceiptRequestResultList)
                    {
                        if (result.requestId == requestId)
                        {
                            if (messageOutReceiptList == null)
                            {
                                messageOutReceiptList = new List<MessageOutReceiptRecord>();
                            }
                            messageOutReceiptList.AddRange(result.messageOutReceiptList);
                            resultRemoveList.Add(result);
                        }
                    }

                    // Removal happens in a second loop because a List cannot be changed while it
                    // is being enumerated.
                    foreach (MessageOutReceiptRequestResultRecord result in resultRemoveList)
                    {
                        this.messageOutReceiptRequestResultList.Remove(result);
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }

            return messageOutReceiptList;
        }

        /// <summary>
        /// For example, a result created at 10:00 is dropped by the first hourly run that starts
        /// after 11:00. fetchTime is passed by ref, so IsTimeout can move it forward if the clock
        /// went back.
        /// </summary>
        public void RemoveTimedOutFromMessageOutReceiptList()
        {
            List<MessageOutReceiptRequestResultRecord> resultRemoveList = new List<MessageOutReceiptRequestResultRecord>();

            try
            {
                lock (this.messageOutRecordListLock)
                {
                    foreach (MessageOutReceiptRequestResultRecord result in this.messageOutReceiptRequestResultList)
                    {
                        if (IsTimeout(ref result.fetchTime, this.fetchTimeout))
                        {
                            resultRemoveList.Add(result);
                        }
                    }

                    foreach (MessageOutReceiptRequestResultRecord result in resultRemoveList)
                    {
                        this.messageOutReceiptRequestResultList.Remove(result);
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Takes the queued requests and answers those of users cached as having no records with an
        /// empty list, without a query. The rest are queried in one transaction, and all results
        /// are published under the lock. The lock is released during the query, so producers are
        /// not blocked by SQLite.
        /// </summary>
        private void GetMessageOutReceiptListsFromDatabase()
        {
            List<MessageOutReceiptRequestRecord> messageOutReceiptRequestList = new List<MessageOutReceiptRequestRecord>();

            MessageOutReceiptRequestResultRecord messageOutReceiptResult;
            List<MessageOutReceiptRequestRecord> removeList = new List<MessageOutReceiptRequestRecord>();
            List<MessageOutReceiptRequestResultRecord> messageOutReceiptResultList = new List<MessageOutReceiptRequestResultRecord>();

            try
            {
                lock (this.messageOutRecordListLock)
                {
                    if (this.messageOutReceiptRequestRecordList.Count > 0)
                    {
                        messageOutReceiptRequestList.AddRange(this.messageOutReceiptRequestRecordList);
                        this.messageOutReceiptRequestRecordList = new List<MessageOutReceiptRequestRecord>();
                    }
                }

                if (messageOutReceiptRequestList.Count > 0)
                {
                    foreach (MessageOutReceiptRequestRecord messageOutReceiptRequest in messageOutReceiptRequestList)
                    {
                        // Only an entry with recordsAvailable false skips the query. A user with
                        // no entry is always queried.
                        if ((this.activeUserIdList.ContainsKey(messageOutReceiptRequest.userId)) &&
                            (this.activeUserIdList[messageOutReceiptRequest.userId].recordsAvailable == false))
                        {
                            // avoid repeated searches for records when no records are available for the user id.

                            messageOutReceiptResult = new MessageOutReceiptRequestResultRecord();
                            messageOutReceiptResult.userId = messageOutReceiptRequest.userId;
                            messageOutReceiptResult.requestId = messageOutReceiptRequest.requestId;
                            messageOutReceiptResult.messageOutReceiptList = new List<MessageOutReceiptRecord>();
                            messageOutReceiptResultList.Add(messageOutReceiptResult);
                            removeList.Add(messageOutReceiptRequest);
                        }
                    }
                    foreach (MessageOutReceiptRequestRecord request in removeList)
                    {
                        messageOutReceiptRequestList.Remove(request);
                    }

                    if (messageOutReceiptRequestList.Count > 0)
                    {
                        messageOutReceiptResultList.AddRange(GetMessageOutReceiptListFromDatabase(messageOutReceiptRequestList));
                    }

                    // If the query failed, GetMessageOutReceiptListFromDatabase returned an empty
                    // list. Those requests then get no result entry at all, and only the skipped
                    // ones are published.
                    lock (this.messageOutRecordListLock)
                    {
                        this.messageOutReceiptRequestResultList.AddRange(messageOutReceiptResultList);
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Cancels a request. It drops the request if it is still queued; otherwise it takes the
        /// finished result and queues its row ids so those receipts are handed out again. A result
        /// that GetMessageOutReceiptList has already collected is not found here. Its rows stay
        /// fetched until the one-hour reset. The nested calls take the same lock again, which
        /// Monitor allows on the same thread.
        /// </summary>
        public void ResetPendingMessageOutReceiptList(string requestId)
        {
            string userId = null;
            List<Int64> recordIdList = new List<Int64>();
            List<MessageOutReceiptRequestRecord> messageOutReceiptRequestRemoveList = new List<MessageOutReceiptRequestRecord>();

            try
            {
                List<MessageOutReceiptRecord> messageOutReceiptList;
                lock (this.messageOutRecordListLock)
                {
                    if (this.messageOutReceiptRequestRecordList != null)
                    {
                        foreach (MessageOutReceiptRequestRecord messageOutReceiptRequest in this.messageOutReceiptRequestRecordList)
                        {
                            if (messageOutReceiptRequest.requestId == requestId)
                            {
                                messageOutReceiptRequestRemoveList.Add(messageOutReceiptRequest);
                            }
                        }

                        foreach (MessageOutReceiptRequestRecord messageOutReceiptRequest in messageOutReceiptRequestRemoveList)
                        {
                            this.messageOutReceiptRequestRecordList.Remove(messageOutReceiptRequest);
                        }
                    }

                    messageOutReceiptList = GetMessageOutReceiptList(requestId);
                    if (messageOutReceiptList != null)
                    { 
                        foreach (MessageOutReceiptRecord messageOutReceipt in messageOutReceiptList)
                        {
                            // The fetch query filters by UserId, so every receipt in one result
                            // belongs to the same user, and the last userId seen stands for all of
                            // them. With an empty list, userId stays null and recordIdList stays
                            // empty, and the callee ignores that.
                            userId = messageOutReceipt.userId;
                            recordIdList.Add(messageOutReceipt.recordId);
                        }

                        ResetOrphanedMessageOutReceiptList(userId, recordIdList);
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Only queues the id. The row is deleted by the next minute task, not in this call.
        /// </summary>
        public void RemoveMessageOutReceipt(Int64 recordId)
        {
            try
            {
                lock (this.messageOutRecordListLock)
                {
                    this.removeMessageOutReceiptRecordIdList.Add(recordId);
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Copies, then clears, under the lock. The delete runs outside the lock on the local copy.
        /// </summary>
        private void RemoveMessageOutReceiptListFromDatabase()
        {
            try
            {
                if (this.removeMessageOutReceiptRecordIdList.Count > 0)
                {
                    List<Int64> removeMessageOutReceiptRecordIdList = new List<Int64>();

                    lock (this.messageOutRecordListLock)
                    {
                        removeMessageOutReceiptRecordIdList.AddRange(this.removeMessageOutReceiptRecordIdList);
                        this.removeMessageOutReceiptRecordIdList.Clear();
                    }

                    RemoveMessageOutReceiptList(removeMessageOutReceiptRecordIdList);
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Row ids for the same user accumulate until the minute task applies them. A user id not
        /// yet present stores the passed list object itself, so later ids for that user are
        /// appended to that same list. A null or empty list is ignored.
        /// </summary>
        public void ResetOrphanedMessageOutReceiptList(string userId, List<Int64> recordIdList)
        {
            try
            {
                lock (this.messageOutRecordListLock)
                {
                    if ((recordIdList != null) &&
                        (recordIdList.Count > 0))
                    {
                        if (this.resetOrphanedMessageOutReceiptRecordIdList.ContainsKey(userId))
                        {
                            this.resetOrphanedMessageOutReceiptRecordIdList[userId].AddRange(recordIdList);
                        }
                        else
                        {
                            this.resetOrphanedMessageOutReceiptRecordIdList.Add(userId, recordIdList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        private void ResetOrphanedMessageOutReceiptListInDatabase()
        {
            try
            {
                if (this.resetOrphanedMessageOutReceiptRecordIdList.Count > 0)
                {
                    // Only the list references move to the local dictionary. After Clear, new
                    // resets start fresh entries while this batch is written.
                    Dictionary<string, List<Int64>> resetOrphanedMessageOutReceiptRecordIdList = new Dictionary<string, List<long>>();

                    lock (this.messageOutRecordListLock)
                    {
                        foreach (string userId in this.resetOrphanedMessageOutReceiptRecordIdList.Keys)
                        {
                            resetOrphanedMessageOutReceiptRecordIdList.Add(userId, this.resetOrphanedMessageOutReceiptRecordIdList[userId]);
                        }
                        this.resetOrphanedMessageOutReceiptRecordIdList.Clear();
                    }

                    ResetOrphanedDatabaseRecords(resetOrphanedMessageOutReceiptRecordIdList);
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// UpdateTime is stored as current ticks; RemoveOldMessageOutRecords compares against it.
        /// There is no catch here: an exception leaves the transaction uncommitted when it is
        /// disposed, and the caller logs it.
        /// </summary>
        private void AddMessageOutResultListToDatabase(List<MessageOutResultRecord> messageOutResultList)
        {
            this.OpenDatabase();

            using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
            {
                using (SQLiteCommand command = new SQLiteCommand(this.sqlConnection))
                {
                    foreach (MessageOutResultRecord record in messageOutResultList)
                    {
                        command.CommandText =
                            "INSERT INTO MessageOutResult " +
                            "(UpdateTime, MessageFrom, MessageTo, MessageText, MessageId, UserId, SendTime, MessageId, GatewayMessageId, RegisteredDelivery) VALUES " +
                            "(@UPDATETIME, @MESSAGEFROM, @MESSAGETO, @MESSAGETEXT, @MESSAGEID, @USERID, @SENDTIME, @MESSAGEID, @GATEWAYMESSAGEID, @REGISTEREDDELIVERY)";

                        // The command object is reused for every record, so its parameters are
                        // cleared before each row is bound.
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@UPDATETIME", DateTime.Now.Ticks.ToString());
                        command.Parameters.AddWithValue("@MESSAGEFROM", record.from);
                        command.Parameters.AddWithValue("@MESSAGETO", record.to);
                        command.Parameters.AddWithValue("@MESSAGETEXT", record.message);
                        command.Parameters.AddWithValue("@MESSAGEID", record.messageId);
                        command.Parameters.AddWithValue("@USERID", record.userId);
                        command.Parameters.AddWithValue("@SENDTIME", record.sendTime);
                        command.Parameters.AddWithValue("@MESSAGEID", record.messageId);
                        command.Parameters.AddWithValue("@GATEWAYMESSAGEID", record.messageIdGateway);
                        command.Parameters.AddWithValue("@REGISTEREDDELIVERY", record.registeredDelivery);

                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// For each status update, the method finds the oldest stored send result whose
        /// GatewayMessageId equals the update's messageId. It writes one receipt row per qualifying
        /// id in that result's messageId, then deletes the result row. All updates share one
        /// transaction. An update with no matching row writes nothing and leaves no trace.
        /// </summary>
        private void AddMessageOutResultUpdateReceiptRecordList(List<MessageOutResultRecord> messageOutResultUpdateList)
        {
            MessageOutResultRecord messageOutResultRecord;
            byte statusDestinationNetworkId = 1;
            int statusSeparator;
            string messageId = "";
            string[] messageIdList;

            this.OpenDatabase();

            using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
            {
                SQLiteCommand messageOutResultCommand = new SQLiteCommand(this.sqlConnection);
                // ORDER BY Id LIMIT 1 picks the earliest row, so when several results share a
                // gateway id, each update consumes one of them in insertion order.
                messageOutResultCommand.CommandText = "SELECT * FROM MessageOutResult WHERE GatewayMessageId=@GATEWAYMESSAGEID ORDER BY Id LIMIT 1";
                messageOutResultCommand.Prepare();
                SQLiteCommand messageOutReceiptCommand = new SQLiteCommand(this.sqlConnection);
                messageOutReceiptCommand.CommandText = "INSERT INTO MessageOutReceiptPackets " +
                        "(UpdateTime, UserId, MessageId, MessageFrom, MessageTo, MessageText, StatusCode, ErrorCode, ErrorText, SendTime, ReceiveTime, TLVList, FetchTime) VALUES " +
                        "(@UPDATETIME, @USERID, @MESSAGEID, @MESSAGEFROM, @MESSAGETO, @MESSAGETEXT, @STATUSCODE, @ERRORCODE, @ERRORTEXT, @SENDTIME, @RECEIVETIME, @TLVLIST, @FETCHTIME)";
                messageOutReceiptCommand.Prepare();
                SQLiteCommand resultDeleteCommand = new SQLiteCommand(this.sqlConnection);
                resultDeleteCommand.CommandText = "DELETE FROM MessageOutResult WHERE Id=@RECORDID";
                resultDeleteCommand.Prepare();

                foreach (MessageOutResultRecord messageOutResultStatus in messageOutResultUpdateList)
                {
                    messageOutResultRecord = null;

                    messageOutResultCommand.Parameters.AddWithValue("@GATEWAYMESSAGEID", messageOutResultStatus.messageId);

                    using (SQLiteDataReader reader = messageOutResultCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Reading stops after the first row, and the reader is disposed before
                            // the insert and delete run on the same connection.
                            messageOutResultRecord = FillMessageOutResultRecord(reader);

                            messageOutResultRecord.statusCode = messageOutResultStatus.statusCode;
                            messageOutResultRecord.statusText = messageOutResultStatus.statusText;
                            messageOutResultRecord.errorCode = messageOutResultStatus.errorCode;
                            messageOutResultRecord.errorText = messageOutResultStatus.errorText;
                            messageOutResultRecord.receiveTime = messageOutResultStatus.receiveTime;
                        }
                    }

                    if (messageOutResultRecord != null)
                    {
                        // Example: "2:abc,0:def,ghi" gives "abc" with prefix 2, which is written
                        // because 2&3 is 2; "def" with prefix 0, which is skipped; and "ghi" with
                        // the default 1, which is written. A prefix that is not a byte, as in
                        // "x:abc", fails the conversion silently, keeps 1 and uses "abc". A
                        // leading colon, as in ":abc", is not past index 0, so the whole ":abc" is
                        // used with 1.
                        messageIdList = messageOutResultRecord.messageId.Split(',');
                        foreach (string messageIdItem in messageIdList)
                        {
                            statusDestinationNetworkId = 1;
                            messageId = messageIdItem;
                            statusSeparator = messageIdItem.IndexOf(':');
                            if (statusSeparator > 0)
                            {
                                try
                                {
                                    statusDestinationNetworkId = Convert.ToByte(messageIdItem.Substring(0, statusSeparator));
                                }
                                catch
                                {
                                }
                                messageId = messageIdItem.Substring(statusSeparator + 1);
                            }

                            // Only ids whose prefix has bit 0 or bit 1 set produce a receipt row.
                            if ((statusDestinationNetworkId & (byte)3) != 0)
                            {
                                if (this.activeUserIdList.ContainsKey(messageOutResultRecord.userId))
                                {
                                    this.activeUserIdList[messageOutResultRecord.userId].recordsAvailable = true;
                                    this.activeUserIdList[messageOutResultRecord.userId].lastActivity = DateTime.Now;
                                }
                                else
                                {
                                    // A new entry starts with recordsAvailable true and
                                    // lastActivity now, the same state the other branch sets.
                                    this.activeUserIdList.Add(messageOutResultRecord.userId, new ActiveUserIdInfo());
                                }

                                messageOutReceiptCommand.Parameters.AddWithValue("@UPDATETIME", DateTime.Now.Ticks.ToString());
                                messageOutReceiptCommand.Parameters.AddWithValue("@USERID", messageOutResultRecord.userId);
                                messageOutReceiptCommand.Parameters.AddWithValue("@MESSAGEID", messageId);

                                // From and to come from the stored send result. The text, status,
                                // times and TLV list come from the update itself.
                                messageOutReceiptCommand.Parameters.AddWithValue("@MESSAGEFROM", messageOutResultRecord.from);
                                messageOutReceiptCommand.Parameters.AddWithValue("@MESSAGETO", messageOutResultRecord.to);
                                messageOutReceiptCommand.Parameters.AddWithValue("@MESSAGETEXT", messageOutResultStatus.message);

                                messageOutReceiptCommand.Parameters.AddWithValue("@STATUSCODE", messageOutResultStatus.statusCode);
                                messageOutReceiptCommand.Parameters.AddWithValue("@ERRORCODE", messageOutResultStatus.errorCode);
                                messageOutReceiptCommand.Parameters.AddWithValue("@ERRORTEXT", messageOutResultStatus.errorText);

                                messageOutReceiptCommand.Parameters.AddWithValue("@SENDTIME", messageOutResultStatus.sendTime);
                                messageOutReceiptCommand.Parameters.AddWithValue("@RECEIVETIME", messageOutResultStatus.receiveTime);

                                messageOutReceiptCommand.Parameters.AddWithValue("@TLVLIST", messageOutResultStatus.tlvList);

                                // DateTime.MinValue.Ticks is 0, the unfetched marker that the
                                // fetch query selects on.
                                messageOutReceiptCommand.Parameters.AddWithValue("@FETCHTIME", DateTime.MinValue.Ticks);

                                messageOutReceiptCommand.ExecuteNonQuery();
                            }
                        }

                        // The result row is deleted after its receipts are written. A later update
                        // with the same gateway id then finds the next matching row, or none.
                        resultDeleteCommand.Parameters.AddWithValue("@RECORDID", messageOutResultRecord.recordId);
                        resultDeleteCommand.ExecuteNonQuery();
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// The TLV string is built from the record's id, times, status, error and dlrStat through
        /// SMPP.GetReceiptTlvString; record.tlvList is not used. Errors are logged here, and the
        /// transaction, disposed without Commit, writes nothing from the batch.
        /// </summary>
        private void AddMessageOutReceiptRecordList(List<MessageOutReceiptRecord> messageOutReceiptList)
        {
            try
            {
                this.OpenDatabase();

                using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand(this.sqlConnection))
                    {
                        command.CommandText =
                            "INSERT INTO MessageOutReceiptPackets " +
                            "(UpdateTime, UserId, MessageId, MessageFrom, MessageTo, MessageText, StatusCode, ErrorCode, ErrorText, SendTime, ReceiveTime, TLVList, FetchTime) VALUES " +
                            "(@UPDATETIME, @USERID, @MESSAGEID, @MESSAGEFROM, @MESSAGETO, @MESSAGETEXT, @STATUSCODE, @ERRORCODE, @ERRORTEXT, @SENDTIME, @RECEIVETIME, @TLVLIST, @FETCHTIME)";
                        command.Prepare();

                        foreach (MessageOutReceiptRecord record in messageOutReceiptList)
                        {
                            // A new receipt makes the user fetchable again, undoing a cached "no
                            // records" state.
                            if (this.activeUserIdList.ContainsKey(record.userId))
                            {
                                this.activeUserIdList[record.userId].recordsAvailable = true;
                                this.activeUserIdList[record.userId].lastActivity = DateTime.Now;
                            }
                            else
                            {
                                this.activeUserIdList.Add(record.userId, new ActiveUserIdInfo());
                            }

                            command.Parameters.AddWithValue("@UPDATETIME", DateTime.Now.Ticks.ToString());
                            command.Parameters.AddWithValue("@USERID", record.userId);
                            command.Parameters.AddWithValue("@MESSAGEID", record.messageId);

                            command.Parameters.AddWithValue("@MESSAGEFROM", record.from);
                            command.Parameters.AddWithValue("@MESSAGETO", record.to);
                            command.Parameters.AddWithValue("@MESSAGETEXT", record.message);

                            command.Parameters.AddWithValue("@STATUSCODE", record.statusCode);
                            command.Parameters.AddWithValue("@ERRORCODE", record.errorCode);
                            command.Parameters.AddWithValue("@ERRORTEXT", record.errorText);

                            command.Parameters.AddWithValue("@SENDTIME", record.sendTime);
                            command.Parameters.AddWithValue("@RECEIVETIME", record.receiveTime);

                            command.Parameters.AddWithValue("@TLVLIST", SMPP.GetReceiptTlvString(record.messageId, record.sendTime, record.receiveTime, record.statusCode, record.errorCode, record.errorText, record.dlrStat));

                            command.Parameters.AddWithValue("@FETCHTIME", DateTime.MinValue.Ticks);

                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// For each request, the method selects up to recordLimit unfetched rows of the user in Id
        /// order and stamps each one as fetched. From the count it decides whether more may remain.
        /// Everything runs in one transaction, so on any error the rollback leaves every row
        /// unfetched and the method returns an empty list.
        /// </summary>
        private List<MessageOutReceiptRequestResultRecord> GetMessageOutReceiptListFromDatabase(List<MessageOutReceiptRequestRecord> messageOutReceiptRequestList)
        {
            List<MessageOutReceiptRequestResultRecord> messageOutReceiptResultList = new List<MessageOutReceiptRequestResultRecord>();

            this.OpenDatabase();

            MessageOutReceiptRequestResultRecord messageOutReceiptResult;
            List<MessageOutReceiptRecord> messageOutReceiptList;

            using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
            {
                try
                {
                    SQLiteCommand selectCommand = new SQLiteCommand(this.sqlConnection);
                    // FetchTime has INTEGER affinity, so SQLite compares the literal '0' as the
                    // number 0, which matches rows inserted with MinValue ticks or reset to '0'.
                    selectCommand.CommandText = "SELECT * FROM MessageOutReceiptPackets WHERE UserId=@USERID AND FetchTime='0' ORDER BY Id LIMIT @RECORDLIMIT";
                    selectCommand.Prepare();
                    SQLiteCommand updateCommand = new SQLiteCommand(this.sqlConnection);
                    updateCommand.CommandText = "UPDATE MessageOutReceiptPackets SET FetchTime=@FETCHTIME WHERE Id=@RECORDID";
                    // The fetch time is captured once before the loop, so every row stamped in
                    // this batch carries the same ticks.
                    updateCommand.Parameters.AddWithValue("@FETCHTIME", DateTime.Now.Ticks);
                    updateCommand.Prepare();

                    long fetchCount;

                    foreach (MessageOutReceiptRequestRecord messageOutReceiptRequest in messageOutReceiptRequestList)
                    {
                        fetchCount = 0;

                        messageOutReceiptList = new List<MessageOutReceiptRecord>();

                        selectCommand.Parameters.AddWithValue("@USERID", messageOutReceiptRequest.userId);
                        selectCommand.Parameters.AddWithValue("@RECORDLIMIT", messageOutReceiptRequest.recordLimit);
                        using (SQLiteDataReader reader = selectCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                fetchCount++;

                                MessageOutReceiptRecord messageOutReceiptRecord = FillMessageOutReceiptRecord(reader);
                                messageOutReceiptList.Add(messageOutReceiptRecord);

                                updateCommand.Parameters.AddWithValue("@RECORDID", messageOutReceiptRecord.recordId);
                                updateCommand.ExecuteNonQuery();
                            }

                            if (!this.activeUserIdList.ContainsKey(messageOutReceiptRequest.userId))
                            {
                                this.activeUserIdList.Add(messageOutReceiptRequest.userId, new ActiveUserIdInfo());
                            }

                            // Example: with a limit of 10, fetching 10 rows marks the user as
                            // possibly having more, while fetching 7 marks the user as having none
                            // until a new receipt or reset arrives. A negative limit makes SQLite
                            // return all rows, and the count can then never equal it, so the user
                            // is marked as having none.
                            if (fetchCount == messageOutReceiptRequest.recordLimit)
                            {
                                this.activeUserIdList[messageOutReceiptRequest.userId].recordsAvailable = true;
                                this.activeUserIdList[messageOutReceiptRequest.userId].lastActivity = DateTime.Now;
                            }
                            else
                            {
                                this.activeUserIdList[messageOutReceiptRequest.userId].recordsAvailable = false;
                            }
                        }
                        messageOutReceiptResult = new MessageOutReceiptRequestResultRecord();
                        messageOutReceiptResult.userId = messageOutReceiptRequest.userId;
                        messageOutReceiptResult.requestId = messageOutReceiptRequest.requestId;
                        messageOutReceiptResult.messageOutReceiptList = messageOutReceiptList;
                        messageOutReceiptResultList.Add(messageOutReceiptResult);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                    AddTraceLog(ex.Message);

                    // After a rollback no row keeps its fetch stamp. Clearing the list keeps
                    // callers from handing out receipts that are still unfetched in the file.
                    try
                    {
                        transaction.Rollback();
                        messageOutReceiptResultList.Clear();
                    }
                    catch (Exception trEx)
                    {
                        this.AddEventLog(EventType.Error, string.Format("Rollback Exception Type: {0}, ", trEx.GetType()) + trEx.Message, trEx.ToString());
                        AddTraceLog(string.Format("Rollback Exception Type: {0}, ", trEx.GetType()) + trEx.Message);
                    }
                }
            }

            return messageOutReceiptResultList;
        }

        /// <summary>
        /// Deletes the given rows in one transaction. Ids that no longer exist delete nothing. On
        /// error the batch is only logged, and its ids have already left the pending list.
        /// </summary>
        private void RemoveMessageOutReceiptList(List<Int64> recordIdList)
        {
            try
            {
                this.OpenDatabase();

                using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
                {
                    SQLiteCommand command = new SQLiteCommand(this.sqlConnection);
                    command.CommandText = "DELETE FROM MessageOutReceiptPackets WHERE Id=@RECORDID";
                    command.Prepare();

                    foreach (Int64 recordId in recordIdList)
                    {
                        command.Parameters.AddWithValue("@RECORDID", recordId);
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        private void ResetOrphanedDatabaseRecords()
        {
            this.ResetOrphanedDatabaseRecords(new TimeSpan());
        }

        /// <summary>
        /// A zero timeout resets every fetched row. This is used at startup, when no fetch can
        /// still be in progress. Any other timeout resets only rows fetched before now minus the
        /// timeout. Runs without an explicit transaction as a single UPDATE.
        /// </summary>
        private void ResetOrphanedDatabaseRecords(TimeSpan fetchTimeout)
        {
            SQLiteCommand command;
            int nrAffected = 0;

            try
            {
                this.OpenDatabase();

                using (command = new SQLiteCommand(this.sqlConnection))
                {
                    // new TimeSpan() is zero, the value the parameterless overload passes.
                    if (fetchTimeout == new TimeSpan())
                    {
                        // Reset all records without fetch limitation.

                        command.CommandText = "UPDATE MessageOutReceiptPackets SET FetchTime='0' WHERE FetchTime>'0'";
                        command.Parameters.AddWithValue("@FETCHTIME", DateTime.Now.Subtract(fetchTimeout).Ticks.ToString());
                    }
                    else
                    {
                        // Reset only the records fetched more than a certain time in the past.

                        command.CommandText = "UPDATE MessageOutReceiptPackets SET FetchTime='0' WHERE FetchTime>'0' AND FetchTime<@FETCHTIME";
                        // Example: at 12:00 with a 1-hour timeout, rows fetched before 11:00 are
                        // reset, while rows fetched at 11:30 stay fetched.
                        command.Parameters.AddWithValue("@FETCHTIME", DateTime.Now.Subtract(fetchTimeout).Ticks.ToString());
                    }

                    nrAffected = command.ExecuteNonQuery();
                    // Only the timed reset clears the cache, so every user is searched again on
                    // the next request.
                    if ((nrAffected > 0) && (fetchTimeout != new TimeSpan()))
                    {
                        // Forget the cached user states so that the records are searched again.

                        this.activeUserIdList.Clear();

                        AddTraceLog(string.Format("Timeout triggered for {0} pending receipt records, the fetch time is reset to 0.", nrAffected));
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Returns explicitly cancelled rows to the unfetched state and marks their users as having
        /// records. A user is marked even if none of the ids exist any more, which only costs one
        /// extra query.
        /// </summary>
        private void ResetOrphanedDatabaseRecords(Dictionary<string, List<Int64>> orphanedDatabaseRecordList)
        {
            try
            {
                this.OpenDatabase();

                using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
                {
                    SQLiteCommand command = new SQLiteCommand(this.sqlConnection);
                    command.CommandText = "UPDATE MessageOutReceiptPackets SET FetchTime='0' WHERE Id=@RECORDID";
                    command.Prepare();

                    foreach (string userId in orphanedDatabaseRecordList.Keys)
                    {
                        if (!this.activeUserIdList.ContainsKey(userId))
                        {
                            this.activeUserIdList.Add(userId, new ActiveUserIdInfo());
                        }
                        this.activeUserIdList[userId].recordsAvailable = true;
                        this.activeUserIdList[userId].lastActivity = DateTime.Now;

                        foreach (Int64 orphanedRecordId in orphanedDatabaseRecordList[userId])
                        {
                            command.Parameters.AddWithValue("@RECORDID", orphanedRecordId);
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Example: with a validity of 4 days, a run at noon deletes every row in both tables whose
        /// UpdateTime is more than 4 days before then. Both deletes share one transaction, and the
        /// counts are logged only after the commit.
        /// </summary>
        private void RemoveOldMessageOutRecords(TimeSpan timeout)
        {
            SQLiteCommand command;
            int nrMessageOutResultAffected = 0;
            int nrMessageOutReceiptAffected = 0;

            try
            {
                this.OpenDatabase();

                using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
                {
                    using (command = new SQLiteCommand(this.sqlConnection))
                    {
                        // Delete old send results records

                        command.CommandText = "DELETE FROM MessageOutResult WHERE UpdateTime < @UPDATETIME";
                        command.Parameters.AddWithValue("@UPDATETIME", DateTime.Now.Subtract(timeout).Ticks.ToString());

                        nrMessageOutResultAffected = command.ExecuteNonQuery();

                        // Delete old receipt records

                        command.CommandText = "DELETE FROM MessageOutReceiptPackets WHERE UpdateTime < @UPDATETIME";
                        command.Parameters.AddWithValue("@UPDATETIME", DateTime.Now.Subtract(timeout).Ticks.ToString());

                        nrMessageOutReceiptAffected = command.ExecuteNonQuery();
                    }

                    transaction.Commit();

                    if (nrMessageOutResultAffected > 0)
                    {
                        AddTraceLog(string.Format("Message validity expired for {0} message send log records, the messages are removed from the MessageOutResult database.", nrMessageOutResultAffected));
                    }

                    if (nrMessageOutReceiptAffected > 0)
                    {
                        AddTraceLog(string.Format("Message validity expired for {0} receipt messages, the receipts are removed from the MessageOutReceipt database.", nrMessageOutReceiptAffected));
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// VACUUM rebuilds the database file to reclaim space left by deleted rows.
        /// </summary>
        private void Vacuum()
        {
            try
            {
                this.OpenDatabase();

                using (SQLiteCommand command = new SQLiteCommand(this.sqlConnection))
                {
                    command.CommandText = "VACUUM";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                AddTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Maps one MessageOutReceiptPackets row by column name. The direct casts expect non-NULL
        /// values of the stored types, so a NULL column throws and aborts the surrounding
        /// transaction. Fields with no column, such as dlrStat and pduPacket, keep their defaults.
        /// </summary>
        private MessageOutReceiptRecord FillMessageOutReceiptRecord(SQLiteDataReader reader)
        {
            MessageOutReceiptRecord record = null;

            record = new MessageOutReceiptRecord();
            record.recordId = (Int64)reader["Id"];
            record.userId = (string)reader["UserId"];
            record.messageId = (string)reader["MessageId"];

            record.from = (string)reader["MessageFrom"];
            record.to = (string)reader["MessageTo"];
            record.message = (string)reader["MessageText"];

            record.statusCode = (string)reader["StatusCode"];
            record.errorCode = (string)reader["ErrorCode"];
            record.errorText = (string)reader["ErrorText"];

            record.sendTime = (DateTime)reader["SendTime"];
            record.receiveTime = (DateTime)reader["ReceiveTime"];

            record.tlvList = (string)reader["TLVList"];

            return record;
        }

        /// <summary>
        /// Maps one MessageOutResult row. The status fields are not stored in this table and keep
        /// their defaults until the caller sets them.
        /// </summary>
        private MessageOutResultRecord FillMessageOutResultRecord(SQLiteDataReader reader)
        {
            MessageOutResultRecord record = null;

            record = new MessageOutResultRecord();

            record.recordId = (Int64)reader["Id"];
            record.userId = (string)reader["UserId"];

            record.from = (string)reader["MessageFrom"];
            record.to = (string)reader["MessageTo"];
            record.message = (string)reader["MessageText"];

            record.sendTime = (DateTime)reader["SendTime"];
            record.messageId = (string)reader["MessageId"];
            record.messageIdGateway = (string)reader["GatewayMessageId"];

            // A NULL column, or a value above 255, fails here and leaves registeredDelivery at its
            // default of 1.
            try
            {
                record.registeredDelivery = Convert.ToByte((Int64)reader["RegisteredDelivery"]);
            }
            catch
            {
            }

            return record;
        }

        /// <summary>
        /// Opens the connection only once and keeps it for the life of the worker. Table creation
        /// runs on that first open. If opening fails, the error is logged, the connection is
        /// dropped so the next call opens it again, and the caller fails on it.
        /// </summary>
        private void OpenDatabase()
        {
            if (this.sqlConnection == null)
            {
                try
                {
                    this.sqlConnection = new SQLiteConnection(databaseconnectionString);
                    this.sqlConnection.Open();
                }
                catch (Exception ex)
                {
                    this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                    AddTraceLog(ex.Message);
                    if (this.sqlConnection != null)
                    {
                        this.sqlConnection.Dispose();
                        this.sqlConnection = null;
                    }
                }

                // If CreateDatabase fails, the error is logged but the connection is kept, so
                // later calls do not retry table creation.
                if (this.sqlConnection != null)
                {
                    try
                    {
                        CreateDatabase();
                    }
                    catch (Exception ex)
                    {
                        this.AddEventLog(EventType.Error, ex.Message, ex.ToString());
                        AddTraceLog(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the journal mode and creates both tables and their indexes if they are missing.
        /// Repeated calls change nothing. UpdateTime and FetchTime hold DateTime ticks as integers.
        /// FetchTime 0 means unfetched, and any positive value is the time of the fetch.
        /// </summary>
        private void CreateDatabase()
        {
            using (SQLiteCommand command = new SQLiteCommand(this.sqlConnection))
            {
                // TRUNCATE empties the rollback journal at commit instead of deleting the journal
                // file.
                command.CommandText = "PRAGMA journal_mode = TRUNCATE";
                command.ExecuteNonQuery();

                command.CommandText = "CREATE TABLE IF NOT EXISTS MessageOutResult (Id INTEGER PRIMARY KEY AUTOINCREMENT, UpdateTime INTEGER, " +
                                        "MessageFrom TEXT, MessageTo TEXT, MessageText TEXT, SendTime DATETIME, UserId TEXT, MessageId TEXT, GatewayMessageId TEXT, RegisteredDelivery INTEGER)";
                command.ExecuteNonQuery();
                command.CommandText = "CREATE INDEX IF NOT EXISTS [IDX_MessageOutResult_UserId] ON MessageOutResult (UserId)";
                command.ExecuteNonQuery();
                command.CommandText = "CREATE INDEX IF NOT EXISTS [IDX_MessageOutResult_UpdateTime] ON MessageOutResult (UpdateTime)";
                command.ExecuteNonQuery();
                command.CommandText = "CREATE INDEX IF NOT EXISTS [IDX_MessageOutResult_GatewayMessageId] ON MessageOutResult (GatewayMessageId)";
                command.ExecuteNonQuery();

                command.CommandText = "CREATE TABLE IF NOT EXISTS MessageOutReceiptPackets (Id INTEGER PRIMARY KEY AUTOINCREMENT, UpdateTime INTEGER, FetchTime INTEGER, " +
                                        "UserId TEXT, MessageId TEXT, MessageFrom TEXT, MessageTo TEXT, MessageText TEXT, " +
                                        "SendTime DATETIME, ReceiveTime DATETIME, StatusCode TEXT, ErrorCode TEXT, ErrorText TEXT, TLVList TEXT)";
                command.ExecuteNonQuery();
                command.CommandText = "CREATE INDEX IF NOT EXISTS [IDX_MessageOutReceiptPackets_UserId] ON MessageOutReceiptPackets (UserId)";
                command.ExecuteNonQuery();
                command.CommandText = "CREATE INDEX IF NOT EXISTS [IDX_MessageOutReceiptPackets_UpdateTime] ON MessageOutReceiptPackets (UpdateTime)";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Drops cached users whose lastActivity is older than activeUserValidity, so their next
        /// request queries the database. Keys are collected first because a Dictionary cannot be
        /// changed while it is being enumerated.
        /// </summary>
        private void RemoveInactiveUsers(TimeSpan activeUserValidity)
        {
            List<string> removeUserList = new List<string>();

            foreach (string userId in this.activeUserIdList.Keys)
            {
                // ActiveUserIdInfo is a class, so the ref reaches the stored entry's field, and a
                // clock-back correction updates it in place.
                if (IsTimeout(ref this.activeUserIdList[userId].lastActivity, activeUserValidity))
                {
                    removeUserList.Add(userId);
                }
            }

            foreach (string userId in removeUserList)
            {
                this.activeUserIdList.Remove(userId);
            }
        }


        /// <summary>
        /// One queued fetch. RequestMessageOutReceiptList always sets all three fields.
        /// </summary>
        private class MessageOutReceiptRequestRecord
        {
            public string requestId = "";
            public string userId = "";
            public Int64 recordLimit = -1;
        }

        /// <summary>
        /// One answered request waiting to be collected. messageOutReceiptList is never null once
        /// the result is published, though it may be empty.
        /// </summary>
        private class MessageOutReceiptRequestResultRecord
        {
            public List<MessageOutReceiptRecord> messageOutReceiptList;

            public string requestId = "";
            public string userId = "";

            /// <summary>
            /// Creation time; RemoveTimedOutFromMessageOutReceiptList measures fetchTimeout from
            /// it.
            /// </summary>
            public DateTime fetchTime = DateTime.Now;
        }

        /// <summary>
        /// Used both for new send results and for status updates. In a stored result, messageId may
        /// hold comma-separated ids with an optional "N:" prefix, and messageIdGateway is the
        /// lookup key. In an update, messageId carries the gateway id to match.
        /// </summary>
        public class MessageOutResultRecord
        {
            public long updateTime = 0;
            public string from = "";
            public string to = "";
            public string toAddress = "";
            public string message = "";
            public string messageId = "";
            public string messageIdGateway = "";
            public DateTime sendTime = DateTime.Now;
            public DateTime receiveTime = DateTime.Now;
            public string statusCode = "";
            public string statusText = "";
            public string errorCode = "";
            public string errorText = "";
            public Int64 recordId = -1;
            public string userId = "";
            public byte registeredDelivery = 1;
            public string tlvList = "";
        }

        /// <summary>
        /// recordId is -1 until the record is read back from the database. The forwardAttempt,
        /// pduPacket and lastSubmitTime fields have no database column and are never persisted.
        /// </summary>
        public class MessageOutReceiptRecord
        {
            public Int64 forwardAttempt = 0;
            public byte[] pduPacket = null;
            public Int64 recordId = -1;
            public string userId = "";
            public string messageId = "";
            public string from = "";
            public string to = "";
            public string message = "";
            public string statusCode = "100";
            public string errorCode = "";
            public string errorText = "";
            public DateTime sendTime = DateTime.Now;
            public DateTime receiveTime = DateTime.Now;
            public string tlvList = "";
            public SMPP.DLRStat dlrStat = SMPP.DLRStat.UNKNOWN;
            public DateTime lastSubmitTime = DateTime.Now;
        }

        /// <summary>
        /// recordsAvailable true means a query is worthwhile. New entries start that way, so an
        /// unknown user is always searched.
        /// </summary>
        private class ActiveUserIdInfo
        {
            public bool recordsAvailable = true;
            public DateTime lastActivity = DateTime.Now;
        }

        /// <summary>
        /// Returns true only when strictly more than timoutValue has passed since startTime.
        /// Example: a start of 10:00 with one minute gives true at 10:01:30 and false at exactly
        /// 10:01:00. If the clock moved back so that now is before startTime, startTime is set to
        /// now and the result is false, so the wait starts over. A start of DateTime.MinValue is
        /// always timed out.
        /// </summary>
        protected static bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
        {
            bool timeout = false;
            DateTime now = DateTime.Now;

            if (now.Subtract(startTime) > timoutValue)
            {
                timeout = true;
            }

            if (DateTime.Now.Subtract(startTime) < new TimeSpan(0, 0, 0))
            {
                // negative time difference implies that the clock has been changed.
                startTime = DateTime.Now;
            }

            return timeout;
        }
    }
}
