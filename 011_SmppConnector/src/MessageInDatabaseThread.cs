/*
 * Buffers incoming message records in memory and moves them into a SQLite table, where they wait
 * until a per-user fetch request claims them, are deleted after delivery, or expire by age. Public
 * methods only append to lock-guarded queues (new records, fetch requests, ids to delete, ids to
 * reset). HandleDatabaseTransactions drains those queues on each pass: it stores inserts, answers
 * requests into a result list that GetMessageInList collects by request id, and runs five-second,
 * one-minute and hourly upkeep. A row's FetchTime is 0 while it waits and holds the ticks of its
 * fetch while claimed, so a claimed row is not handed out again until it is reset. A per-user flag
 * records whether the last fetch filled its limit, so later requests for a drained user are
 * answered empty without a query.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Data.SQLite;

namespace SmppConnector
{
  /// <summary>
  /// The public queueing methods touch only collections guarded by messageInRecordListLock, while
  /// the connection and the user activity map are used without the lock by the methods reached from
  /// the constructor, HandleDatabaseTransactions and CloseDatabase.
  /// </summary>
  class MessageInDatabaseThread : DatabaseThreadBase
  {
    /// <summary>
    /// messageValidity is given in days, and zero or a negative value falls back to one hour: 3
    /// gives three days, 0 gives one hour.
    /// </summary>
    public  MessageInDatabaseThread(string databaseName, int messageValidity)
    {
      try
      {
        // FailIfMissing=false lets SQLite create the file on first open, and OpenDatabase then
        // creates the table in it.
        this.databaseconnectionString = "Data Source=" + databaseName + ";Pooling=true;FailIfMissing=false";
        if (messageValidity > 0)
          this.messageValidity = new TimeSpan(messageValidity, 0, 0, 0);
        else
          this.messageValidity = new TimeSpan(1, 0, 0);

        // The zero-timeout reset makes every row left claimed in the file waiting again, since the
        // in-memory result list of this new instance holds no request that could still collect it.
        ResetOrphanedDatabaseRecords();

        //Defragment the database on start
        Vacuum();
      }
      catch(Exception ex)
      {
        // Errors are only logged, so the object is still built; if the connection could not be
        // opened, later calls to OpenDatabase try again.
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// Queued records are inserted before requests are answered, so a request in the same pass can
    /// already receive records queued before it. The interval timestamps start at
    /// DateTime.MinValue, so all three upkeep blocks run on the first pass.
    /// </summary>
    protected override int HandleDatabaseTransactions()
    {
      try
      {
        //Add the messageIn records to the database
        StoreMessageInListToDatabase();

        //Get the Records from the database
        GetMessageInListsFromDatabase();


        //Call every 5 seconds
        if (IsTimeout(ref this.lastFiveSecondsAction, this.fiveSeconds) == true)
        {
          // Deletions are applied in batches, so a delivered row stays in the table, still
          // claimed, until the next five-second run.
          RemoveMessageInListFromDatabase();

          // The timestamp is taken after the work, so each interval counts from the end of its
          // last run.
          this.lastFiveSecondsAction = DateTime.Now;
        }

        //Call every minute
        if (IsTimeout(ref this.lastMinuteAction, this.minute) == true)
        {
          //Set the timed out packets that are not in the pending lists back to pending
          ResetOrphanedDatabaseRecords(this.fetchTimeout);
          // Ids returned through ResetPendingMessageInList become waiting again here, up to a
          // minute after the call, and their users are flagged as having records.
          ResetOrphanedMessageInListInDatabase();

          this.lastMinuteAction = DateTime.Now;
        }

        //Call every hour
        if (IsTimeout(ref this.lastHourAction, this.hour) == true)
        {
          //Remove old packets
          RemoveOldPendingSmppPackets(this.messageValidity);

          //Remove inactive users
          RemoveInactiveUsers(this.activeUserValidity);

          //Remove requests that are not fetched timely
          RemoveTimedOutFromMessageInList();

          // The hourly block deletes rows by age whether or not they were claimed, drops users
          // idle for activeUserValidity so their next request queries the table, and removes at
          // most one uncollected result.
          this.lastHourAction = DateTime.Now;
        }
      }
      catch(Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }

      // The same value is returned whether or not any step failed.
      return 100;
    }

    /// <summary>
    /// Queued inserts and deletions are flushed before closing, so records handed to
    /// AddMessageInList or RemoveMessageIn just before shutdown reach the file. Queued id resets
    /// are left to the next start, whose constructor resets every claimed row anyway.
    /// </summary>
    protected override void CloseDatabase()
    {
      //Update the database
      try
      {
        // The flush has its own try, so a failing write still lets the connection be closed below.
        StoreMessageInListToDatabase();
        RemoveMessageInListFromDatabase();
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }


      //Close the database
      try
      {
        // The field stays null if OpenDatabase never succeeded.
        if (this.sqlConnection != null)
        {
          this.sqlConnection.Close();
          this.sqlConnection.Dispose();
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }


    /// <summary>
    /// Only appends under the lock; the records reach the table on the next
    /// HandleDatabaseTransactions pass. The list holds references to the caller's MessageInRecord
    /// objects, not copies.
    /// </summary>
    public  void AddMessageInList(List<MessageInRecord> messageInList)
    {
      try
      {
        lock (this.messageInRecordListLock)
        {
          this.messageInRecordList.AddRange(messageInList);
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// The queue is swapped for a fresh list under the lock and the taken batch is written outside
    /// it, so producers wait only for the swap, not for the database. An empty queue skips the
    /// database entirely.
    /// </summary>
    private void StoreMessageInListToDatabase()
    {
      List<MessageInRecord> storeMessageInRecordList = null;

      try
      {
        lock (this.messageInRecordListLock)
        {
          //Move the records to the Database List
          if (this.messageInRecordList.Count > 0)
          {
            storeMessageInRecordList = new List<MessageInRecord>();
            storeMessageInRecordList.AddRange(messageInRecordList);
            this.messageInRecordList = new List<MessageInRecord>();
          }
        }

        //Send the records to the database
        if (storeMessageInRecordList != null)
          AddDatabaseRecordList(storeMessageInRecordList);
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// The request is only queued; the next pass answers it, and the caller collects the answer
    /// with GetMessageInList using the same requestId, which returns null until then. recordLimit
    /// goes straight into the SQL LIMIT, where a negative value such as the class default -1 means
    /// no limit.
    /// </summary>
    public  void RequestMessageInList(string userId, long recordLimit, string requestId)
    {
      try
      {
        MessageInRequestRecord messageInRequestRecord;

        lock (this.messageInRecordListLock)
        {
          //Register the request in the list
          messageInRequestRecord = new MessageInRequestRecord();
          messageInRequestRecord.userId = userId;
          messageInRequestRecord.recordLimit = recordLimit;
          messageInRequestRecord.requestId = requestId;
          this.messageInRequestRecordList.Add(messageInRequestRecord);
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// Returns the messages of the first result whose requestId matches and removes that result, so
    /// a second call with the same id returns null. Null means no result yet or an unknown id,
    /// while an empty list means the request was answered with no waiting messages. The break takes
    /// one matching result per call, so duplicate request ids need one call each.
    /// </summary>
    public  List<MessageInRecord> GetMessageInList(string requestId)
    {
      List<MessageInRecord> messageInRequestRecordList = null;
      List<MessageInRequestResultRecord> foundMessageInRequestResultList = new List<MessageInRequestResultRecord>();

      try
      {
        lock (this.messageInRecordListLock)
        {
          //Look for the requested request
          foreach (MessageInRequestResultRecord messageInRequestResultRecord in this.messageInRequestResultList)
          {
            if (messageInRequestResultRecord.requestId == requestId)
            {
              if (messageInRequestRecordList == null)
                messageInRequestRecordList = new List<MessageInRecord>();

              messageInRequestRecordList.AddRange(messageInRequestResultRecord.messageInList);
              foundMessageInRequestResultList.Add(messageInRequestResultRecord);
              break;
            }
          }

          //Remove the found records
          foreach (MessageInRequestResultRecord messageInRequestResultRecord in foundMessageInRequestResultList)
          {
            this.messageInRequestResultList.Remove(messageInRequestResultRecord);
          }
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }

      return messageInRequestRecordList;
    }

    /// <summary>
    /// Cancels a request: it is dropped if still queued, and if it was already answered but not
    /// collected, that result is taken and its record ids are queued to be made waiting again.
    /// GetMessageInList takes the same lock again inside this one, which a Monitor allows on the
    /// same thread.
    /// </summary>
    public  void ResetPendingMessageInList(string requestId)
    {
      string userId = null;
      List<long> orphanedRecordIdList = new List<long>();
      List<MessageInRequestRecord> foundMessageInRequestRecordList = new List<MessageInRequestRecord>();

      try
      {
        lock (this.messageInRecordListLock)
        {
          if (this.messageInRequestRecordList != null)
          {
            //Remove the pending request
            foreach (MessageInRequestRecord messageInRequestRecord in this.messageInRequestRecordList)
            {
              if (messageInRequestRecord.requestId == requestId)
              {
                foundMessageInRequestRecordList.Add(messageInRequestRecord);
              }
            }

            //Remove the found requests
            foreach (MessageInRequestRecord messageInRequestRecord in foundMessageInRequestRecordList)
            {
              this.messageInRequestRecordList.Remove(messageInRequestRecord);
            }
          }

          //Check if there are any orphaned requests
          List<MessageInRecord> messageInList = GetMessageInList(requestId);

          // A result is built for one request and one user, so every record carries the same user
          // id and keeping the last one is enough. A result with no messages gives an empty id
          // list, and ResetOrphanedMessageInList ignores that.
          if (messageInList != null)
          {
            //Reset records in the database
            foreach (MessageInRecord messageInRecord in messageInList)
            {
              userId = messageInRecord.userId;
              orphanedRecordIdList.Add(messageInRecord.recordId);
            }

            ResetOrphanedMessageInList(userId, orphanedRecordIdList);
          }
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// Drops results not collected within fetchTimeout of being built; the break limits each call
    /// to at most one removal. The rows of a dropped result stay claimed until the one-minute
    /// timeout reset makes them waiting again.
    /// </summary>
    public void RemoveTimedOutFromMessageInList()
    {
      List<MessageInRequestResultRecord> timedOutMessageInRequestResultList = new List<MessageInRequestResultRecord>();

      try
      {
        lock (this.messageInRecordListLock)
        {
          //Remove pending requests
          foreach (MessageInRequestResultRecord messageInRequestResultRecord in this.messageInRequestResultList)
          {
            // IsTimeout may rewrite fetchTime to now when the clock has moved backwards,
            // restarting that result's wait.
            if (IsTimeout(ref messageInRequestResultRecord.fetchTime, this.fetchTimeout))
            {
              timedOutMessageInRequestResultList.Add(messageInRequestResultRecord);
              break;
            }
          }

          //Remove the found requests
          foreach (MessageInRequestResultRecord messageInRequestResultRecord in timedOutMessageInRequestResultList)
          {
            this.messageInRequestResultList.Remove(messageInRequestResultRecord);
          }
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// All queued requests are taken under the lock and processed outside it. Requests for a user
    /// known to have no waiting rows are answered at once with an empty list; requests for unknown
    /// users, or users flagged as having records, are fetched in one transaction. All results are
    /// published together, so a caller sees none of them until the whole batch is done.
    /// </summary>
    private void GetMessageInListsFromDatabase()
    {
      List<MessageInRequestRecord> messageInRequestRecordList = new List<MessageInRequestRecord>();
      List<MessageInRequestRecord> removeMessageInRequestRecordList = new List<MessageInRequestRecord>();
      List<MessageInRequestResultRecord> messageInRequestResultRecordList = new List<MessageInRequestResultRecord>();

      try
      {
        //Move the record list to process
        lock (this.messageInRecordListLock)
        {
          if (this.messageInRequestRecordList.Count > 0)
          {
            messageInRequestRecordList.AddRange(this.messageInRequestRecordList);
            this.messageInRequestRecordList = new List<MessageInRequestRecord>();
          }
        }


        //Send the records to the database
        if (messageInRequestRecordList.Count > 0)
        {
          //Remove the requests to inactive users
          foreach (MessageInRequestRecord messageInRequestRecord in messageInRequestRecordList)
          {
            //Do not fetch messages to users that are supposed to be offline
            if (this.activeUserIdList.ContainsKey(messageInRequestRecord.userId))
            {
              // A user whose last fetch asked for 10 and got 7 is flagged false, so its next
              // request is answered empty here until an insert or a reset for that user sets the
              // flag back to true.
              if (this.activeUserIdList[messageInRequestRecord.userId].recordsAvailable == false)
              {
                MessageInRequestResultRecord messageInRequestResultRecord = new MessageInRequestResultRecord();
                messageInRequestResultRecord.userId = messageInRequestRecord.userId;
                messageInRequestResultRecord.requestId = messageInRequestRecord.requestId;
                messageInRequestResultRecord.messageInList = new List<MessageInRecord>();
                messageInRequestResultRecordList.Add(messageInRequestResultRecord);
                // Removal waits for the second loop because a List cannot be changed while foreach
                // walks it; the same pattern recurs throughout.
                removeMessageInRequestRecordList.Add(messageInRequestRecord);
              }
            }
          }

          //Remove the pending requests that have been filtered out
          foreach (MessageInRequestRecord messageInRequestRecord in removeMessageInRequestRecordList)
          {
            messageInRequestRecordList.Remove(messageInRequestRecord);
          }


          //Fetch the remaining requests
          if (messageInRequestRecordList.Count > 0)
          {
            messageInRequestResultRecordList.AddRange(GetDatabaseRecordList(messageInRequestRecordList));
          }

          //Add the request results to the result list
          lock (this.messageInRecordListLock)
          {
            this.messageInRequestResultList.AddRange(messageInRequestResultRecordList);
          }
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }


    /// <summary>
    /// Only queues the id; until the next five-second run the row stays in the table, and if it was
    /// claimed no other request receives it.
    /// </summary>
    public void RemoveMessageIn(long recordId)
    {
      try
      {
        lock (this.messageInRecordListLock)
        {
          this.removeMessageInRecordIdList.Add(recordId);
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// The Count check outside the lock is only an early exit; the copy and Clear happen together
    /// under the lock, so ids added after the check are still taken.
    /// </summary>
    private void RemoveMessageInListFromDatabase()
    {
      List<long> removeMessageInRecordIdList;

      try
      {
        if( this.removeMessageInRecordIdList.Count > 0 )
        {
          removeMessageInRecordIdList = new List<long>();

          //Move the ID list to process
          lock (this.messageInRecordListLock)
          {
            removeMessageInRecordIdList.AddRange(this.removeMessageInRecordIdList);
            this.removeMessageInRecordIdList.Clear();
          }

          // The delete runs outside the lock so callers of RemoveMessageIn are not held during the
          // write.
          RemoveMessageInRecordList(removeMessageInRecordIdList);
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// Ids are grouped by user under the lock for the next one-minute run; a null or empty list is
    /// ignored. When the user has no entry yet, the caller's list object itself is stored, so ids
    /// added later for that user are appended to that same list.
    /// </summary>
    public void ResetOrphanedMessageInList(string userId, List<long> recordIdList)
    {
      try
      {
        lock (this.messageInRecordListLock)
        {
          if ((recordIdList != null) && (recordIdList.Count > 0))
          {
            if (this.resetOrphanedMessageInRecordIdList.ContainsKey(userId))
              this.resetOrphanedMessageInRecordIdList[userId].AddRange(recordIdList);
            else
              this.resetOrphanedMessageInRecordIdList.Add(userId, recordIdList);


          }
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// The per-user lists are moved to a local dictionary and the shared one is cleared under the
    /// lock, then the rows are reset outside it. After the Clear the moved lists no longer belong
    /// to the shared dictionary, so ResetOrphanedMessageInList starts new lists for later ids.
    /// </summary>
    private void ResetOrphanedMessageInListInDatabase()
    {
      Dictionary<string, List<long>> resetOrphanedMessageInRecordIdList = new Dictionary<string, List<long>>();

      try
      {
        if( this.resetOrphanedMessageInRecordIdList.Count > 0 )
        {
          //Move the ID list to process
          lock (this.messageInRecordListLock)
          {
            foreach (string userId in this.resetOrphanedMessageInRecordIdList.Keys)
            {
              resetOrphanedMessageInRecordIdList.Add(userId, this.resetOrphanedMessageInRecordIdList[userId]);
            }

            this.resetOrphanedMessageInRecordIdList.Clear();
          }

          ResetOrphanedDatabaseRecords(resetOrphanedMessageInRecordIdList);
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }






    /// <summary>
    /// Inserts the batch in one transaction with a prepared command. UpdateTime gets the current
    /// ticks, from which RemoveOldPendingSmppPackets measures age, and FetchTime gets
    /// DateTime.MinValue.Ticks, which is 0 and marks the row waiting. Every user in the batch is
    /// flagged as having records, so its next request queries the table. If OpenDatabase failed,
    /// sqlConnection is null and BeginTransaction throws into the catch.
    /// </summary>
    private void AddDatabaseRecordList(List<MessageInRecord> messageInList)
    {
      try
      {
        OpenDatabase();

        using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
        {
          using (SQLiteCommand sqlCommand = new SQLiteCommand(this.sqlConnection))
          {
            sqlCommand.CommandText = "INSERT INTO MessageInPackets (" +
                                     "UpdateTime, " +
                                     "UserId, " +
                                     "MessageFrom, " +
                                     "MessageTo, " +
                                     "MessageText, " +
                                     "MessageType, " +
                                     "TLVList, " +
                                     "FetchTime" +
                                     ") VALUES (" +
                                     "@UPDATETIME, " +
                                     "@USERID, " +
                                     "@MESSAGEFROM, " +
                                     "@MESSAGETO, " +
                                     "@MESSAGETEXT, " +
                                     "@MESSAGETYPE, " +
                                     "@TLVLIST, " +
                                     "@FETCHTIME" +
                                     ")";

            //Prepare the SQL Statement
            sqlCommand.Prepare();


            foreach (MessageInRecord messageInRecord in messageInList)
            {
              //Add the User to the active users list
              if (this.activeUserIdList.ContainsKey(messageInRecord.userId))
              {
                this.activeUserIdList[messageInRecord.userId].recordsAvailable = true;
                this.activeUserIdList[messageInRecord.userId].lastActivity = DateTime.Now;
              }
              else
              {
                // A new entry defaults to recordsAvailable true and lastActivity now, the same
                // state the branch above sets.
                this.activeUserIdList.Add(messageInRecord.userId, new ActiveUserIdInfo());
              }

              //Create the parameters
              sqlCommand.Parameters.AddWithValue("@UPDATETIME", (DateTime.Now.Ticks).ToString());
              sqlCommand.Parameters.AddWithValue("@USERID", messageInRecord.userId);
              sqlCommand.Parameters.AddWithValue("@MESSAGEFROM", messageInRecord.from);
              sqlCommand.Parameters.AddWithValue("@MESSAGETO", messageInRecord.to);
              sqlCommand.Parameters.AddWithValue("@MESSAGETEXT", messageInRecord.message);
              sqlCommand.Parameters.AddWithValue("@MESSAGETYPE", messageInRecord.messageType);
              sqlCommand.Parameters.AddWithValue("@TLVLIST", messageInRecord.tlvList);
              sqlCommand.Parameters.AddWithValue("@FETCHTIME", (DateTime.MinValue).Ticks);


              //Execute the command
              sqlCommand.ExecuteNonQuery();
            }
          }

          // If an insert throws, the commit is skipped, disposing the transaction rolls back the
          // rows already inserted, and the catch queues the whole batch again, so no record is
          // stored twice.
          transaction.Commit();
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);

        //Put the batch back in front of the queue so it is stored on a later pass
        lock (this.messageInRecordListLock)
        {
          // Inserting at index 0 keeps the failed batch ahead of records queued meanwhile, so the
          // order of storage, and with it Id order, still follows arrival.
          this.messageInRecordList.InsertRange(0, messageInList);
        }
      }
    }

    /// <summary>
    /// For each request, selects the user's waiting rows in Id order up to its limit and claims
    /// each one by writing the current ticks into FetchTime, all in one transaction. The claim time
    /// is bound once before the loop, so every row claimed in one call shares it. On failure the
    /// transaction is rolled back and an empty list is returned. OpenDatabase is called outside the
    /// try, so a null connection makes BeginTransaction throw to the caller.
    /// </summary>
    private List<MessageInRequestResultRecord> GetDatabaseRecordList(List<MessageInRequestRecord> messageInRequestList)
    {
      List<MessageInRequestResultRecord> messageInRequestResultList = new List<MessageInRequestResultRecord>();
      OpenDatabase();

      List<MessageInRecord> messageInRecordList;


      using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
      {
        try
        {
          //Create the SMPP Command statement object
          SQLiteCommand databaseGetCommand = new SQLiteCommand(this.sqlConnection);
          // The INTEGER FetchTime column compares the text '0' as the number 0, so this matches
          // waiting rows only.
          databaseGetCommand.CommandText = "SELECT * FROM MessageInPackets WHERE UserId=@USERID AND FetchTime='0' ORDER BY Id LIMIT @RECORDLIMIT";
          databaseGetCommand.Prepare();

          SQLiteCommand databaseUpdateCommand = new SQLiteCommand(this.sqlConnection);
          databaseUpdateCommand.CommandText = "UPDATE MessageInPackets SET FetchTime=@FETCHTIME WHERE Id=@RECORDID";
          databaseUpdateCommand.Parameters.AddWithValue("@FETCHTIME", (DateTime.Now).Ticks);
          databaseUpdateCommand.Prepare();


          //Fill the list with data from all matching User ID's
          foreach (MessageInRequestRecord messageInRequestRecord in messageInRequestList)
          {
            int recordCount = 0;
            messageInRecordList = new List<MessageInRecord>();


            //Add the parameters
            databaseGetCommand.Parameters.AddWithValue("@USERID", messageInRequestRecord.userId);
            databaseGetCommand.Parameters.AddWithValue("@RECORDLIMIT", messageInRequestRecord.recordLimit);

            //Execute the Reader
            using (SQLiteDataReader reader = databaseGetCommand.ExecuteReader())
            {
              //Read all the records
              while (reader.Read() == true)
              {
                recordCount++;

                MessageInRecord messageInRecord = FillMessageInRecord(reader);
                messageInRecordList.Add(messageInRecord);

                //Set the fetch time
                databaseUpdateCommand.Parameters.AddWithValue("@RECORDID", messageInRecord.recordId);
                databaseUpdateCommand.ExecuteNonQuery();
              }

              //Update user activity
              if (this.activeUserIdList.ContainsKey(messageInRequestRecord.userId) == false)
                this.activeUserIdList.Add(messageInRequestRecord.userId, new ActiveUserIdInfo());

              // A full page suggests more rows wait: with limit 10, ten rows keep the flag true
              // and seven set it false. With a limit of -1 the count never equals the limit, so
              // the flag goes false after an unlimited fetch, which took every waiting row.
              // lastActivity is refreshed only on a full page.
              if (recordCount == messageInRequestRecord.recordLimit)
              {
                this.activeUserIdList[messageInRequestRecord.userId].recordsAvailable = true;
                this.activeUserIdList[messageInRequestRecord.userId].lastActivity = DateTime.Now;
              }
              else
                this.activeUserIdList[messageInRequestRecord.userId].recordsAvailable = false;
            }

            MessageInRequestResultRecord messageInRequestResultRecord = new MessageInRequestResultRecord();
            messageInRequestResultRecord.userId = messageInRequestRecord.userId;
            messageInRequestResultRecord.requestId = messageInRequestRecord.requestId;
            messageInRequestResultRecord.messageInList = messageInRecordList;

            messageInRequestResultList.Add(messageInRequestResultRecord);
          }


         transaction.Commit();
        }
        catch (Exception ex)
        {
          AddEventLog(EventType.Error, ex.Message, ex.ToString());
          AddTraceLog(ex.Message);

          try
          {
            //The transaction failed - so do an undo
            transaction.Rollback();

            // Clearing after the rollback keeps the caller from handing out rows whose claims were
            // just undone.
            messageInRequestResultList.Clear();
          }
          catch (Exception ex2)
          {
            AddEventLog(EventType.Error, "Rollback Exception Type: " + ex2.GetType() + ", " + ex2.Message, ex2.ToString());
            AddTraceLog("Rollback Exception Type: " + ex2.GetType() + ", " + ex2.Message);
          }
        }
      }

      return messageInRequestResultList;
    }


    /// <summary>
    /// Deletes the queued ids in one transaction and sums the affected rows. The sum is checked
    /// after the try, so a shortfall is traced even when an error stopped the loop: 5 ids where one
    /// row had already expired by age give rowsAffected 4 and a trace line.
    /// </summary>
    private void RemoveMessageInRecordList(List<long> recordIdList)
    {
      int rowsAffected = 0;

      try
      {
        OpenDatabase();

        using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
        {
          SQLiteCommand sqlCommand = new SQLiteCommand(this.sqlConnection);
          sqlCommand.CommandText = "DELETE FROM MessageInPackets WHERE Id=@RECORDID";

          sqlCommand.Prepare();

          foreach (long recordId in recordIdList)
          {
            sqlCommand.Parameters.AddWithValue("@RECORDID", recordId);
            rowsAffected += sqlCommand.ExecuteNonQuery();
          }

          transaction.Commit();
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }

      if (rowsAffected != recordIdList.Count)
        AddTraceLog("RemoveMessageInRecordList: recordIdList.Count = " + recordIdList.Count + ", rowsAffected = " + rowsAffected);
    }


    //Resets all pending records (fetch time > 0)
    private void ResetOrphanedDatabaseRecords()
    {
      // A zero timeout selects the unconditional statement below, which resets every claimed row.
      ResetOrphanedDatabaseRecords(new TimeSpan(0));
    }

    //Resets all orphaned records (fetch time > 0)
    private void ResetOrphanedDatabaseRecords(TimeSpan fetchTimeout)
    {
      List<string> orphanedMessageList = new List<string>();
      SQLiteCommand sqlCommand;
      int rowsAffected = 0;

      try
      {
        OpenDatabase();

        using (sqlCommand = new SQLiteCommand(this.sqlConnection))
        {
          // Otherwise a row is reset when it was claimed more than fetchTimeout ago: with one
          // hour, a row claimed 61 minutes ago has FetchTime below now minus one hour and becomes
          // waiting.
          if(fetchTimeout == new TimeSpan(0) )
          {
            sqlCommand.CommandText = "UPDATE MessageInPackets SET FetchTime='0' WHERE FetchTime>'0'";
            sqlCommand.Parameters.AddWithValue("@FETCHTIME", (DateTime.Now.Subtract(fetchTimeout)).Ticks.ToString());
          }
          else
          {
            sqlCommand.CommandText = "UPDATE MessageInPackets SET FetchTime='0' WHERE FetchTime>'0' AND FetchTime<@FETCHTIME";
            sqlCommand.Parameters.AddWithValue("@FETCHTIME", (DateTime.Now.Subtract(fetchTimeout)).Ticks.ToString());
          }

          rowsAffected = sqlCommand.ExecuteNonQuery();

          // After a timeout reset any user may have waiting rows again, so the whole activity map
          // is cleared; users missing from it are not filtered by GetMessageInListsFromDatabase
          // and get queried. The startup reset with zero timeout neither clears the map nor
          // traces.
          if (rowsAffected > 0 && fetchTimeout != new TimeSpan(0))
          {
            this.activeUserIdList.Clear();
            AddTraceLog("Timeout triggered for " + rowsAffected + " pending MessageInPacket records, the fetch time is reset to 0.");
          }
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    //Resets erronous records (pending in the database but not pending in the requestlist)
    private void ResetOrphanedDatabaseRecords(Dictionary<string, List<long>> orphanedDatabaseRecordList)
    {
      try
      {
        OpenDatabase();

        using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
        {
          SQLiteCommand sqlCommand = new SQLiteCommand(this.sqlConnection);
          sqlCommand.CommandText = "UPDATE MessageInPackets SET FetchTime='0' WHERE Id=@RECORDID";
          //process the user id's that have outstanding requests
          sqlCommand.Prepare();

          // Each user is flagged as having records and given fresh activity before its ids are
          // reset, so its next request queries the table and RemoveInactiveUsers keeps it for
          // another activeUserValidity.
          foreach (string userId in orphanedDatabaseRecordList.Keys)
          {
            //Make sure that the User ID exists and mark that there are records available
            if (this.activeUserIdList.ContainsKey(userId) == false)
              this.activeUserIdList.Add(userId, new ActiveUserIdInfo());

            this.activeUserIdList[userId].recordsAvailable = true;
            this.activeUserIdList[userId].lastActivity = DateTime.Now;



            foreach (long recordId in orphanedDatabaseRecordList[userId])
            {
              sqlCommand.Parameters.AddWithValue("@RECORDID", recordId);
              sqlCommand.ExecuteNonQuery();
            }
          }

          transaction.Commit();
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// Deletes every row whose UpdateTime, its insert time in ticks, is older than now minus the
    /// validity, waiting or claimed; with a validity of 4 days a row inserted 5 days ago is
    /// removed. The UpdateTime index serves this delete.
    /// </summary>
    private int RemoveOldPendingSmppPackets(TimeSpan timeout)
    {
      int totalRemoved = 0;

      try
      {
        OpenDatabase();

        using (SQLiteTransaction transaction = this.sqlConnection.BeginTransaction())
        {
          using (SQLiteCommand sqlCommand = new SQLiteCommand(this.sqlConnection))
          {
            sqlCommand.CommandText = "DELETE FROM MessageInPackets WHERE UpdateTime < @UPDATETIME";
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.AddWithValue("@UPDATETIME", (DateTime.Now.Subtract(timeout)).Ticks.ToString());

            int rowsAffected = sqlCommand.ExecuteNonQuery();
            if (rowsAffected > 0)
              totalRemoved += rowsAffected;
          }

          transaction.Commit();

          if (totalRemoved > 0)
            AddTraceLog("Message validity expired for " + totalRemoved + " received message parts, the message parts are removed from the MessageIn database.");

        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }

      return totalRemoved;
    }

    //Does a full compact and defragment of the database for faster access and smaller file size
    private void Vacuum()
    {
      try
      {
        // VACUUM runs without a transaction because SQLite rejects it inside one; here it is
        // called once from the constructor.
        OpenDatabase();

        using (SQLiteCommand sqlCommand = new SQLiteCommand(this.sqlConnection))
        {
          sqlCommand.CommandText = "VACUUM";
          sqlCommand.ExecuteNonQuery();
        }
      }
      catch (Exception ex)
      {
        AddEventLog(EventType.Error, ex.Message, ex.ToString());
        AddTraceLog(ex.Message);
      }
    }

    /// <summary>
    /// Maps the reader's current row; FetchTime and UpdateTime are not copied. Id is cast to long
    /// because SQLite returns INTEGER values as Int64, and a NULL in a text column arrives as
    /// DBNull, so its cast throws and GetDatabaseRecordList's catch rolls the batch back.
    /// </summary>
    private MessageInRecord FillMessageInRecord(SQLiteDataReader reader)
    {
      MessageInRecord messageInRecord = null;

      messageInRecord = new MessageInRecord();
      messageInRecord.recordId = (long)reader["Id"];
      messageInRecord.userId = (string)reader["UserId"];
      messageInRecord.from = (string)reader["MessageFrom"];
      messageInRecord.to = (string)reader["MessageTo"];
      messageInRecord.message = (string)reader["MessageText"];
      messageInRecord.messageType = (string)reader["MessageType"];
      messageInRecord.tlvList = (string)reader["TLVList"];

      return messageInRecord;
    }

    /// <summary>
    /// The connection is opened lazily once and reused by every method. If Open throws, the error
    /// is logged and the field is cleared, so the next call tries to open it again.
    /// </summary>
    private void OpenDatabase()
    {
      //Create the database
      if (this.sqlConnection == null)
      {
        try
        {
          this.sqlConnection = new SQLiteConnection(this.databaseconnectionString);
          this.sqlConnection.Open();
        }
        catch (Exception ex)
        {
          AddEventLog(EventType.Error, ex.Message, ex.ToString());
          AddTraceLog(ex.Message);
          if (this.sqlConnection != null)
          {
            this.sqlConnection.Dispose();
            this.sqlConnection = null;
          }
        }


        //Create the database tables
        if (this.sqlConnection != null)
        {
          try
          {
            // If table creation throws, the connection is still kept, so later calls skip this
            // block and use the open connection as it is.
            CreateDatabase();
          }
          catch (Exception ex)
          {
            AddEventLog(EventType.Error, ex.Message, ex.ToString());
            AddTraceLog(ex.Message);
          }
        }
      }
    }

    /// <summary>
    /// Runs once for each newly opened connection, and IF NOT EXISTS makes it change nothing on an
    /// existing file. TRUNCATE journal mode empties the rollback journal at commit instead of
    /// deleting it. The UserId index serves the fetch query and the UpdateTime index the age-based
    /// delete.
    /// </summary>
    private void CreateDatabase()
    {
      using (SQLiteCommand sqlCommand = new SQLiteCommand(this.sqlConnection))
      {

        //For improving performance on small databases
        sqlCommand.CommandText = "PRAGMA journal_mode = TRUNCATE";
        sqlCommand.ExecuteNonQuery();

        //SMPP Table
        sqlCommand.CommandText = "CREATE TABLE IF NOT EXISTS MessageInPackets " +
                                 "(Id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                 "UpdateTime INTEGER, " +
                                 "FetchTime INTEGER, " +
                                 "UserId TEXT, " +
                                 "MessageFrom TEXT, " +
                                 "MessageTo TEXT, " +
                                 "MessageText TEXT, " +
                                 "MessageType TEXT, " +
                                 "TLVList TEXT)";
        sqlCommand.ExecuteNonQuery();

        //Create all indices
        sqlCommand.CommandText = "CREATE INDEX IF NOT EXISTS [IDX_MessageInPackets_UserId] ON MessageInPackets (UserId)";
        sqlCommand.ExecuteNonQuery();

        sqlCommand.CommandText = "CREATE INDEX IF NOT EXISTS [IDX_MessageInPackets_UpdateTime] ON MessageInPackets (UpdateTime)";
        sqlCommand.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Drops users whose lastActivity is older than activeUserValidity. Because a fetch refreshes
    /// lastActivity only when it fills its limit, a user flagged as drained ages out after that
    /// time and is queried again on its next request.
    /// </summary>
    private void RemoveInactiveUsers(TimeSpan activeUserValidity)
    {
      List<string> inactiveUsers = new List<string>();

      foreach (string key in this.activeUserIdList.Keys)
      {
        if (IsTimeout(ref this.activeUserIdList[key].lastActivity, activeUserValidity))
          inactiveUsers.Add(key);
      }

      foreach (string key in inactiveUsers)
        this.activeUserIdList.Remove(key);
    }

    //Returns true if the timeout has occurred
    //If the time moves backward - then reset the Start time
    protected static bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
    {
      bool timeoutResult = false;

      DateTime currentTime = DateTime.Now;

      // The comparison is strict: from DateTime.MinValue the gap is huge, so the first check
      // fires, while a start exactly timeout ago does not yet count.
      if (currentTime.Subtract(startTime) > timoutValue)
        timeoutResult = true;

      // Without this, a clock set back by an hour would delay the interval by that extra hour.
      if (DateTime.Now.Subtract(startTime) < new TimeSpan(0, 0, 0))
        startTime = DateTime.Now;

      return timeoutResult;
    }






    private class MessageInRequestRecord
    {
      public  string            requestId = "";
      public  string            userId = "";
      public  long              recordLimit = -1;
    }

    /// <summary>
    /// fetchTime is set when the result is built, and RemoveTimedOutFromMessageInList measures the
    /// collection deadline from it; results built in this class always get a non-null
    /// messageInList.
    /// </summary>
    private class MessageInRequestResultRecord
    {
      public List<MessageInRecord> messageInList;
      public  string        requestId = "";
      public  string        userId = "";
      public  DateTime      fetchTime = DateTime.Now;
    }

    /// <summary>
    /// Serves both for records queued by AddMessageInList and for rows read back; recordId stays -1
    /// on queued records because the insert lets SQLite assign Id.
    /// </summary>
    public class  MessageInRecord
    {
      public long           recordId = -1;
      public string         userId = "";
      public string         from = "";
      public string         to = "";
      public string         message = "";
      public string         messageType = "";
      public string         tlvList = "";

      public DateTime       lastSubmitTime = DateTime.Now;
      public long           forwardAttempt = 0;

      public byte[]         pduPacket;
    }

    /// <summary>
    /// The defaults mean a newly seen user is treated as having records, active as of now.
    /// </summary>
    private class ActiveUserIdInfo
    {
      public  bool      recordsAvailable = true;
      public  DateTime  lastActivity = DateTime.Now;
    }





    private SQLiteConnection      sqlConnection = null;
    /// <summary>
    /// Guards messageInRecordList, the request and result lists, the deletion id list and the reset
    /// dictionary; most paths only swap or copy under it and do database work outside.
    /// </summary>
    private readonly object       messageInRecordListLock = new Object();
    private List<MessageInRequestRecord>      messageInRequestRecordList = new List<MessageInRequestRecord>();
    private List<MessageInRequestResultRecord> messageInRequestResultList = new List<MessageInRequestResultRecord>();

    private List<long>            removeMessageInRecordIdList = new List<long>();
    private Dictionary<string, List<long>>  resetOrphanedMessageInRecordIdList = new Dictionary<string, List<long>>();

    /// <summary>
    /// DateTime.MinValue makes each of the three intervals due on the first pass.
    /// </summary>
    private DateTime              lastHourAction = DateTime.MinValue;
    private TimeSpan              hour = new TimeSpan(1, 0, 0);
    private DateTime              lastMinuteAction = DateTime.MinValue;
    private TimeSpan              minute = new TimeSpan(0, 1, 0);
    private DateTime              lastFiveSecondsAction = DateTime.MinValue;
    private TimeSpan              fiveSeconds = new TimeSpan(0, 0, 5);
    private TimeSpan              fetchTimeout = new TimeSpan(1, 0, 0);           //Time to wait before RESENDING messages that are currently marked as pending (fetched but not deleted)
    private TimeSpan              activeUserValidity = new TimeSpan(1, 0, 0);     //For how long should we keep an user active after last activity?
    /// <summary>
    /// Always overwritten by the constructor from its messageValidity argument.
    /// </summary>
    private TimeSpan              messageValidity = new TimeSpan(4, 0, 0, 0);
    /// <summary>
    /// Inbound queue filled by AddMessageInList and swapped out by StoreMessageInListToDatabase
    /// under the lock.
    /// </summary>
    private List<MessageInRecord> messageInRecordList = new List<MessageInRecord>();
    private string                databaseconnectionString = "";         //Database connection string

    /// <summary>
    /// Per-user hint of whether waiting rows may exist; a user missing from the map counts as
    /// having them. Used without the lock.
    /// </summary>
    private Dictionary<string, ActiveUserIdInfo> activeUserIdList = new Dictionary<string, ActiveUserIdInfo>();
  }
}
