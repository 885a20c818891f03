/*
 * Connects one set of database tables to the host message system for a single connector. It polls
 * a MessageOut table for rows to send and posts them to the host. It also writes received messages
 * into a MessageIn table, and send results and later status changes into a MessageLog table. Run
 * loops every 250 ms, taking host messages and calling StateMachine, which runs two timers: one
 * checks the connection and reads MessageOut, the other flushes three in-memory lists to the
 * database. LoadConfiguration builds all SQL text once from configured column names, using named @
 * parameters when databaseType is MicrosoftSQLServer and positional ? markers otherwise. The
 * per-provider readers and writers must add parameters in exactly the order those builders emit
 * placeholders.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;

using Weldador;
using static SQLConnector.PluginData;

namespace SQLConnector
{
// -----------------------------------------------------------------------------
// Thread for SQL connector
// -----------------------------------------------------------------------------
public class SQLConnector : ConnectorPluginThread
{
    /// <summary>
    /// Identifier given by the host at construction. Each send result's connectorId is compared
    /// with it, so the sent and failed counters only change for messages that went out through this
    /// connector, while results of other connectors are still logged.
    /// </summary>
    private string   connectorId   = "";
    /// <summary>
    /// Configured display name, copied into moduleName below; the event log texts and the HTTP
    /// callbacks identify this connector by that moduleName.
    /// </summary>
    private string   connectorName = "";
    

    // --------------------------------------------------------------------------
    // HTTP callback module, for sending HTTP GET or POST callbacks
    // --------------------------------------------------------------------------
    private HTTPCallbacks        httpCallback;


    /// <summary>
    /// Status text shown while the database is reachable. LoadConfiguration picks it from the send
    /// and receive switches, and StateMachine and every successful MessageOut poll reuse it when
    /// restoring the status after an error.
    /// </summary>
    private string defaultConnectorStatus      = "";
    /// <summary>
    /// Last known reachability of the database. StateMachine compares each periodic probe with it,
    /// so the status text and the AcceptMessageIn/AcceptMessageOutResult gates change only on a
    /// transition between reachable and unreachable, not on every probe.
    /// </summary>
    private bool   databaseAvailable           = false;

    /// <summary>
    /// Parsed connector settings. The default instance stays in place until LoadConfiguration
    /// replaces it; every builder, reader and writer reads its values afresh on each use, so a
    /// reload takes effect immediately.
    /// </summary>
    private PluginData.Connector connectorConfiguration   = new PluginData.Connector();
    /// <summary>
    /// Counters for received, sent and failed messages. They are seeded from the host's stored XML
    /// in the constructor, posted back as XML after every change, and replaced by a zeroed instance
    /// when the host sets ClearStatistics.
    /// </summary>
    private PluginData.ConnectorStatistics statistics      = new PluginData.ConnectorStatistics();

    /// <summary>
    /// Marker for the connection check and MessageOut poll timer; both markers start at
    /// construction time and are passed by reference to IsTimeout together with their interval.
    /// </summary>
    private DateTime lastDatabaseCheck         = DateTime.Now;
    /// <summary>
    /// Marker for the flush timer; StateMachine also resets it to the current time after every
    /// flush, so the next flush interval counts from the end of the previous flush, including the
    /// time spent writing.
    /// </summary>
    private DateTime lastDatabaseUpdate        = DateTime.Now;

    /// <summary>
    /// Defaults of 5 seconds for the check and poll timer and 1 second for the flush timer.
    /// LoadConfiguration replaces both with the configured number of whole seconds, so a configured
    /// value of 0 gives a zero TimeSpan.
    /// </summary>
    private TimeSpan databaseCheckInterval     = new TimeSpan(0, 0, 5);
    private TimeSpan databaseUpdateInterval    = new TimeSpan(0, 0, 1);

    /// <summary>
    /// SELECT text for MessageOut with a {0} placeholder for the row limit; the readers fill it in
    /// with String.Format on every poll using the current batch size.
    /// </summary>
    private string smsOutSQLCommandString  = "";
    /// <summary>
    /// Only the opening part of the DELETE or UPDATE statement, ending in 'IN ('. The readers
    /// append one parameter per row index and the closing parenthesis for every group of rows they
    /// remove.
    /// </summary>
    private string smsOutDeleteSQLCommandString = "";
    /// <summary>
    /// INSERT statement for MessageIn, with one placeholder per configured column in a fixed order
    /// that the MessageIn writers repeat when adding parameters.
    /// </summary>
    private string messageInSQLCommandString    = "";

    /// <summary>
    /// INSERT statement for new MessageLog rows; its column order must match the order in which the
    /// three log writers add parameters.
    /// </summary>
    private string    logSQLCommandString       = "";
    /// <summary>
    /// UPDATE statement for status changes in MessageLog. It is an empty string when no message id
    /// column is configured, and the three update methods test for that and then do nothing.
    /// </summary>
    private string updateLogSQLCommandString    = "";
    /// <summary>
    /// Lookup SELECT that finds the newest log row index for a message id. It is empty unless
    /// message id, send time and index columns are all configured.
    /// </summary>
    private string selectForUpdateLogSQLCommandString = "";
    
    /// <summary>
    /// Received messages waiting to be inserted into MessageIn. Entries leave only from the front:
    /// after a committed batch, when the 30000 cap trims the oldest, or when a failed write without
    /// retry or the shutdown discards the list.
    /// </summary>
    ArrayList databaseMessageInList               = new ArrayList();
    /// <summary>
    /// Send results waiting to become new MessageLog rows; they follow the same lifecycle as the
    /// received list, with logMessageRetryOnError deciding what happens after a failed batch.
    /// </summary>
    ArrayList databaseMessageOutResultList        = new ArrayList();
    /// <summary>
    /// Status changes waiting to be applied to MessageLog rows that already exist; they are written
    /// after the new log rows in each flush.
    /// </summary>
    ArrayList databaseMessageOutStatusUpdateList  = new ArrayList();

    /// <summary>
    /// Sets host-side limits before any configuration is parsed: ConcurrentCalls starts at 50 and
    /// is replaced later by the configured maximum batch size, and both host queues may hold 10000
    /// entries. No database connection is made here; Run loads the configuration and probes the
    /// database.
    /// </summary>
    public SQLConnector(string connectorId, Hashtable configuration)
        : base(connectorId, "", configuration)
    {
        ConcurrentCalls       = 50;
        MessageOutResultCapacity = 10000;
        MessageInCapacity     = 10000;

        this.connectorId      = connectorId;

        // Missing keys fall back to the empty string, so a connector without a ConnectorName gets
        // an empty moduleName in all log texts.
        connectorName         = ThreadBase.GetHashtableValue(configuration, "ConnectorName", "");

        moduleName            = connectorName;

        // The XML configuration is only stored here; LoadConfiguration parses it when Run starts
        // and again after each ConfigurationChanged.
        Configuration         = ThreadBase.GetHashtableValue(configuration, "Configuration", "");

        string newLogFolder   = ThreadBase.GetHashtableValue(configuration, "LogFolderPath", "");

        // An empty LogFolderPath keeps the trace folder the base class already uses.
        if (newLogFolder != "") {
            TraceLogFolderPath = newLogFolder;
        }

        // The callback settings come from the global options shared by all connectors;
        // StateMachine pushes changed values into this same instance when GlobalOptionsChanged is
        // set, instead of creating a new one.
        httpCallback          = new HTTPCallbacks(ThreadBase.GlobalOptions.httpCallBacksWebPage,
                                                  ThreadBase.GlobalOptions.httpCallBacksUsePostMethod,
                                                  ThreadBase.GlobalOptions.httpCallBacksUseMinimalClient,
                                                  ThreadBase.GlobalOptions.httpCallBacksTimeout);

        // Restores counters persisted by the host; when the Statistics entry is missing or cannot
        // be parsed, LoadStatistics swallows the error and the zeroed counters from the field
        // initializer remain.
        LoadStatistics(configuration);
    }

    // --------------------------------------------------------------------------
    // Main loop functions
    // --------------------------------------------------------------------------
    
    
    public void Run()
    {
        // Thread body of the connector. It loads the configuration once, loops until Stopping
        // becomes true, and then closes the gates, drains the host queues for a limited time and
        // discards whatever is left before reporting the connector as stopped.
        Start();
        
        // A failure during startup is logged but does not end the thread; the main loop still
        // runs, and a later ConfigurationChanged triggers another LoadConfiguration.
        try {
            // Set connector status

            UpdateStatus("Status", "Initializing");

            // Parses the XML, builds every SQL text and probes the database; only a successful
            // probe opens the gates that let the host hand over received messages and results.
            LoadConfiguration();
            
            PostEventLog(DateTime.Now, ThreadBase.EventInformation, "SQL connector \"" + moduleName + "\" started.", "");
            SaveTraceLogLine(ThreadBase.TraceLogType.General, "SQL connector \"" + moduleName + "\" started.");
            // The connection string goes to the trace with its password values masked; if it
            // cannot be parsed the trace shows an empty string.
            SaveTraceLogLine(ThreadBase.TraceLogType.General, "Connection string: " + MaskConnectionString(connectorConfiguration.connectorInfo.connectionString));
        }
        catch (Exception e) {
            // Startup errors go to the event log with the full exception text and, when file
            // tracing is enabled, to the trace with the message only.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        // Main loop of the module. It will exit when Stop(); is called.

        while (!Stopping) {
            // One pass of the loop: messages queued by the host are handled first, then the timers
            // in StateMachine run. An exception in either step is logged and the loop continues
            // with the next pass, so a single failure never stops the connector.
            try {
                HandleMessageListFromHost();
                StateMachine();

                // The host requests a reset by setting ClearStatistics. The zeroed counters are
                // posted right away so the host shows zero, and the flag is cleared only after
                // posting.
                if (ClearStatistics) {
                    statistics = new PluginData.ConnectorStatistics();

                    PostStatistics(PluginData.SetStatisticsToXml(statistics));

                    ClearStatistics = false;
                }
            }
            catch (Exception e) {
                PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
            }

            // Fixed pause between passes; the database work itself is paced by the two intervals
            // that StateMachine checks, not by this sleep.
            Thread.Sleep(250);
        }
        
        // After stopping the module, we can shutdown.
        // We do one more state machine run, since no
        // messages have been processed yet.

        try {
            // Closing both gates first stops the host from handing over new received messages and
            // results, so the drain below works on a set that no longer grows.
            AcceptMessageIn        = false;
            AcceptMessageOutResult = false;

            // Status now reports the connector as not connected, neither sending nor receiving.
            UpdateStatus(false, false, false, "Initializing");

            // Final counters are posted once before the drain, so the host keeps the latest totals
            // even if the drain fails.
            PostStatistics(PluginData.SetStatisticsToXml(statistics));

            // The drain repeats flush-then-fetch while HandleMessageListFromHost returns a
            // positive value, for at most 10 seconds measured from the first fetch. When that
            // first call returns 0 the loop body never runs, and whatever is still in the lists is
            // handed to RemoveLingeringMessages below.
            long handledMessages = HandleMessageListFromHost();

            DateTime dateMarker = DateTime.Now;

            // Example: if the host keeps returning messages on every call for 12 seconds, the loop
            // stops after about 10 seconds and the remainder is discarded and counted by
            // RemoveLingeringMessages.
            while ((handledMessages > 0) && (DateTime.Now.Subtract(dateMarker) < new TimeSpan(0, 0, 10))) {
                SendAvailableMessagesToDatabase();

                handledMessages = HandleMessageListFromHost();
            }

            // Anything still queued on the host side or left in the three lists after the drain is
            // dropped, and each non-empty list is reported in the event log with its count.
            RemoveLingeringMessages();

            PostEventLog(DateTime.Now, ThreadBase.EventInformation, "SQL connector \"" + moduleName + "\" stopped.", "");
            SaveTraceLogLine(ThreadBase.TraceLogType.General, "SQL connector \"" + moduleName + "\" stopped.");
        }
        catch (Exception e) {
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        // SetStopped runs after all database work and logging, whether or not the shutdown block
        // threw, and the Stopped status is set last.
        SetStopped();

        // Set stopped message.
        
	    UpdateStatus("Status", "Stopped");
    }

    /// <summary>
    /// Shutdown cleanup that writes nothing to the database. It empties the host queues into the
    /// local lists using the same routing as a flush (received messages only when smsInEnabled,
    /// results and status updates only when logEnabled), then clears each list and reports its
    /// count, which includes entries left there by earlier failed writes.
    /// </summary>
    private void RemoveLingeringMessages()
    {
        int numberOfMessages;

        PluginThread.MessageInInfo           messageIn             = GetMessageIn();
        PluginThread.MessageOutResultInfo    messageOutResult      = GetMessageOutResult();

        // Reads until GetMessageIn returns null; received messages that arrive while MessageIn
        // storage is disabled are taken off the host queue and dropped without being counted.
        while (messageIn != null) {
            if (connectorConfiguration.connectorInfo.smsInEnabled) {
                databaseMessageInList.Add(messageIn);
            }
            
            messageIn       = GetMessageIn();
        }

        // Results are split by their update flag: false marks a new log row, true a status change
        // for an existing row.
        while (messageOutResult != null) {
            if (!messageOutResult.update) {
                if (connectorConfiguration.connectorInfo.logEnabled) {
                    databaseMessageOutResultList.Add(messageOutResult);
                }
            }
            else {
                if (connectorConfiguration.connectorInfo.logEnabled) {
                    databaseMessageOutStatusUpdateList.Add(messageOutResult);
                }
            }

            messageOutResult = GetMessageOutResult();
        }

        // Example: with 30 received messages left in the list, the event log reports that 30
        // messages could not be written to MessageIn, and the list ends empty.
        if (databaseMessageInList.Count > 0) {
            numberOfMessages = databaseMessageInList.Count;
            databaseMessageInList.RemoveRange(0, numberOfMessages);

            PostEventLog(DateTime.Now, EventError, 
                String.Format("SQL Database error, {0} received messages could not be written to the MessageIn table and are removed.", numberOfMessages), "");
            SaveTraceLogLine(ThreadBase.TraceLogType.General, 
                String.Format("SQL Database error, {0} received messages could not be written to the MessageIn table and are removed.", numberOfMessages));
        }

        // New log rows that never reached the database are reported separately from status
        // updates, so the event log shows which table lost data.
        if (databaseMessageOutResultList.Count > 0) {
            numberOfMessages = databaseMessageOutResultList.Count;
            databaseMessageOutResultList.RemoveRange(0, numberOfMessages);

            PostEventLog(DateTime.Now, EventError, 
                String.Format("SQL Database error, {0} messages could not be written to the MessageLog table and are removed.", numberOfMessages), "");
            SaveTraceLogLine(ThreadBase.TraceLogType.General,
                String.Format("SQL Database error, {0} messages could not be written to the MessageLog table and are removed.", numberOfMessages));
        }

        // Status updates still waiting are dropped here; the rows they refer to in MessageLog keep
        // their previous status.
        if (databaseMessageOutStatusUpdateList.Count > 0) {
            numberOfMessages = databaseMessageOutStatusUpdateList.Count;
            databaseMessageOutStatusUpdateList.RemoveRange(0, numberOfMessages);

            PostEventLog(DateTime.Now, EventError, 
                String.Format("SQL Database error, the status of {0} messages could not be updated in the MessageLog table and are removed.", numberOfMessages), "");
            SaveTraceLogLine(ThreadBase.TraceLogType.General,
                String.Format("SQL Database error, the status of {0} messages could not be updated in the MessageLog table and are removed.", numberOfMessages));
        }
    }

    // --------------------------------------------------------------------------
    // Message handling
    // --------------------------------------------------------------------------
    
    private void LoadConfiguration()
    {
        // Runs at startup and again each time the host sets ConfigurationChanged. The whole body
        // sits in one try block, so a failure part-way leaves every field set before the failing
        // step with its new value and only logs the error.
        try {
            // Replaces the whole configuration object, so every later access to
            // connectorConfiguration sees the new values at once.
            connectorConfiguration        = PluginData.GetConnectorConfigurationFromXml(Configuration);
        
            SendEnabled                   = connectorConfiguration.sendEnabled;
            ReceiveEnabled                = connectorConfiguration.receiveEnabled;
            // The configured batch size doubles as ConcurrentCalls, which caps the rows read per
            // MessageOut poll and the messages taken from each host queue per flush.
            ConcurrentCalls               = connectorConfiguration.connectorInfo.maximumBatchSize;

            // Both intervals are whole seconds; the configured values are cast to int before
            // building the TimeSpans.
            databaseCheckInterval         = new TimeSpan(0, 0, (int)connectorConfiguration.connectorInfo.databaseCheckInterval);
            databaseUpdateInterval        = new TimeSpan(0, 0, (int)connectorConfiguration.connectorInfo.databaseUpdateInterval);

            // All SQL text is rebuilt here from the new configuration; a change of table or column
            // names only takes effect through this reload.
            smsOutSQLCommandString        = BuildMessageOutCommandString();
            smsOutDeleteSQLCommandString  = BuildMessageOutRemoveCommandString();
            messageInSQLCommandString     = BuildMessageInCommandString();

            logSQLCommandString           = BuildLogCommandString();
            updateLogSQLCommandString     = BuildUpdateLogCommandString();
            selectForUpdateLogSQLCommandString = BuildSelectForUpdateLogCommandString();

            // Both directions are ready only when both host switches and both table switches are
            // on; otherwise sending is checked, then receiving, and with neither active the status
            // says not active. Example: SendEnabled on but smsOutEnabled off, with receiving fully
            // on, selects the receive-ready text.
            if (SendEnabled && ReceiveEnabled && 
                connectorConfiguration.connectorInfo.smsOutEnabled && 
                connectorConfiguration.connectorInfo.smsInEnabled) {

                defaultConnectorStatus = Resources.GetString("Status.SendReceiveReady");
            }
            else {
                if (SendEnabled && connectorConfiguration.connectorInfo.smsOutEnabled) {
                    defaultConnectorStatus = Resources.GetString("Status.SendReady");
                }
                else {
                    if (ReceiveEnabled && connectorConfiguration.connectorInfo.smsInEnabled) {
                        defaultConnectorStatus = Resources.GetString("Status.ReceiveReady");
                    }
                    else {
                        defaultConnectorStatus = Resources.GetString("Status.NotActive");
                    }
                }                
            }
            
            // File tracing follows the configuration; the private SaveTraceLogLine overload also
            // checks logCommunicationToFile on every call.
            TraceLogEnabled  = connectorConfiguration.connectorInfo.logCommunicationToFile;

            // A successful probe opens the gates at once instead of waiting for the next periodic
            // check. On a failed probe only the status changes; databaseAvailable and the gates
            // keep their previous values.
            if (CheckDatabaseConnection()) {
                UpdateStatus(true, SendEnabled, ReceiveEnabled, defaultConnectorStatus);
                databaseAvailable   = true;
                AcceptMessageIn     = true;
                AcceptMessageOutResult = true;
            }
            else {
                UpdateStatus(false, false, false, Resources.GetString("Status.DatabaseError"));
            }
        }
        catch (Exception e) {
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }
    }

    /// <summary>
    /// Restores the counters from the Statistics entry of the host message; any failure, including
    /// a missing or malformed value, is ignored and the current counters stay.
    /// </summary>
    private void LoadStatistics(Hashtable message)
    {
        try {
            statistics = PluginData.GetStatisticsFromXml(ThreadBase.GetHashtableValue(message, "Statistics", ""));
        }
        catch {}
    }

    /// <summary>
    /// Called once per loop pass. Configuration and global option changes are applied first, so
    /// both timers below already use the new settings; then the check timer probes the database and
    /// polls MessageOut, and the flush timer writes the queued messages.
    /// </summary>
    private void StateMachine()
    {
        // A configuration change reloads everything, including a fresh connection probe and
        // rebuilt SQL text.
        if (ConfigurationChanged) {
            LoadConfiguration();
        }

        // Only the callback module keeps its own copy of the global callback options; the rest of
        // this class reads ThreadBase.GlobalOptions directly each time.
        if (GlobalOptionsChanged) {
            httpCallback.ChangeSettings(ThreadBase.GlobalOptions.httpCallBacksWebPage, 
                                        ThreadBase.GlobalOptions.httpCallBacksUsePostMethod,
                                        ThreadBase.GlobalOptions.httpCallBacksUseMinimalClient,
                                        ThreadBase.GlobalOptions.httpCallBacksTimeout);
        }

        // Check the connection to the database

        if (IsTimeout(ref lastDatabaseCheck, databaseCheckInterval)) {
            // Every databaseCheckInterval a new connection is opened and closed. Reachable after
            // being unavailable opens the gates and restores the ready status; unreachable after
            // being available closes them; repeated results in the same state change nothing.
            if (CheckDatabaseConnection()) {
                if (databaseAvailable == false) {
                    UpdateStatus(true, SendEnabled, ReceiveEnabled, defaultConnectorStatus);
                    databaseAvailable        = true;
                    AcceptMessageIn          = true;
                    AcceptMessageOutResult   = true;
                }
            }
            else {
                if (databaseAvailable == true) {
                    // On loss of the database the status keeps the send and receive flags but
                    // shows the database error, and the host is told to stop delivering.
                    UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.DatabaseError"));
                    databaseAvailable        = false;
                    AcceptMessageIn          = false;
                    AcceptMessageOutResult   = false;
                }
            }
            
            // Read records from database

            if (SendEnabled && 
                connectorConfiguration.connectorInfo.smsOutEnabled && 
                (MessageToHostRecordCount <= (2*ConcurrentCalls))) 
            {
                // MessageOut is read only when sending and the table are enabled, the host holds
                // at most twice ConcurrentCalls records waiting, and the send queue is below the
                // pause threshold; a threshold of 0 or less disables that pause. Example:
                // ConcurrentCalls 50 and threshold 1000 read while at most 100 records wait and
                // fewer than 1000 messages are queued.
                if ((connectorConfiguration.connectorInfo.sendQueuePauseTreshold <= 0) ||
                    (connectorConfiguration.connectorInfo.sendQueuePauseTreshold > MessagesInSendQueue)) {
                    // Read records from database

                    if (readSmsOutDatabaseRecords(ConcurrentCalls) == 0) {
                        // When a poll returns no rows the check marker restarts from the end of
                        // the poll, so an empty table waits a full databaseCheckInterval before
                        // the next poll; a poll that returned rows does not reset the marker here.
                        lastDatabaseCheck = DateTime.Now;
                    }
                }
            }
        }

        // Every databaseUpdateInterval the host queues are moved into the three lists and written
        // to the database.
        if (IsTimeout(ref lastDatabaseUpdate, databaseUpdateInterval)) {
            SendAvailableMessagesToDatabase();

            // Reset after the flush, so the next interval counts from when the writing finished.
            lastDatabaseUpdate = DateTime.Now;
        }
    }

    /// <summary>
    /// One flush. It trims the three lists to 30000 entries, takes at most ConcurrentCalls received
    /// messages and at most ConcurrentCalls results from the host, routes them into the lists while
    /// updating counters and firing callbacks, then writes each non-empty list. Entries that a
    /// failed write kept for retry sit at the front and are written first next time.
    /// </summary>
    private void SendAvailableMessagesToDatabase()
    {
        PluginThread.MessageOutResultInfo messageOut;
        PluginThread.MessageInInfo        messageIn;

        int numberOfMessages;

        // count and n limit the results and the received messages taken from the host in this
        // call; both start at 0 on every flush.
        int count = 0;
        int n = 0;

        // The message In, MessageOutResult and MessageOutStatusUpdate lists should not
        // get too big. This can happen when the database does not work. The list size
        // is therefore limited.

        if (databaseMessageInList.Count > 30000) {
            // The oldest entries are at the front, so trimming drops them first. Example: 30250
            // waiting entries lose the first 250 and keep the newest 30000.
            numberOfMessages = databaseMessageInList.Count - 30000;
            
            databaseMessageInList.RemoveRange(0, numberOfMessages);

            PostEventLog(DateTime.Now, EventError, 
                String.Format("SQL Database error, {0} received messages could not be written to the MessageIn table and are removed.", numberOfMessages), "");
            SaveTraceLogLine(ThreadBase.TraceLogType.General, 
                String.Format("SQL Database error, {0} received messages could not be written to the MessageIn table and are removed.", numberOfMessages));
        }

        // Same 30000 cap and front trimming for new log rows, reported with its own text so the
        // event log shows which table lost data.
        if (databaseMessageOutResultList.Count > 30000) {
            numberOfMessages = databaseMessageOutResultList.Count - 30000;
            
            databaseMessageOutResultList.RemoveRange(0, numberOfMessages);

            PostEventLog(DateTime.Now, EventError, 
                String.Format("SQL Database error, {0} messages could not be written to the MessageLog table and are removed.", numberOfMessages), "");
            SaveTraceLogLine(ThreadBase.TraceLogType.General,
                String.Format("SQL Database error, {0} messages could not be written to the MessageLog table and are removed.", numberOfMessages));
        }

        // Same cap for pending status updates; the dropped changes never reach their MessageLog
        // rows.
        if (databaseMessageOutStatusUpdateList.Count > 30000) {
            numberOfMessages = databaseMessageOutStatusUpdateList.Count - 30000;
            
            databaseMessageOutStatusUpdateList.RemoveRange(0, numberOfMessages);

            PostEventLog(DateTime.Now, EventError, 
                String.Format("SQL Database error, the status of {0} messages could not be updated in the MessageLog table and are removed.", numberOfMessages), "");
            SaveTraceLogLine(ThreadBase.TraceLogType.General,
                String.Format("SQL Database error, the status of {0} messages could not be updated in the MessageLog table and are removed.", numberOfMessages));
        }

        // Read MessageIn messages from host and write them into the database
        
        messageIn = GetMessageIn();

        // The loop ends when the host queue is empty or the ConcurrentCalls limit below sets
        // messageIn to null.
        while (messageIn != null) {
            // Messages taken while MessageIn storage is off are still removed from the host queue
            // but are neither stored nor counted.
            if (connectorConfiguration.connectorInfo.smsInEnabled) {
                // Text is converted to the configured character set before queuing, so what is
                // inserted already fits the MessageIn column; only the message text is converted.
                if (connectorConfiguration.connectorInfo.databaseCharacterset != DatabaseCharacterset.Unicode) {
                    messageIn.message = ConvertToCharacterSet(messageIn.message, connectorConfiguration.connectorInfo.databaseCharacterset);
                }
                
                databaseMessageInList.Add(messageIn);

                // Each stored message raises receivedMessages and posts the complete statistics
                // block, so a flush of 50 messages posts the counters 50 times.
                statistics.receivedMessages++;
                PostStatistics(PluginData.SetStatisticsToXml(statistics));
            }
            
            // Limits received messages to ConcurrentCalls per flush. Example with ConcurrentCalls
            // 50: after the 50th message the test is 49 < 49, which is false, so no more are
            // fetched. Because the first message is fetched before the loop, at least one is taken
            // even when ConcurrentCalls is 1 or less.
            if (n++ < ConcurrentCalls - 1) {
                messageIn       = GetMessageIn();
            }
            else {
                messageIn       = null;
            }
        }
            
        // Read MessageOutResult messages from host and write them into the database
        
        messageOut = GetMessageOutResult();

        while (messageOut != null) {
            // Log callbacks fire only when the result's accounting field does not carry the skip
            // marker and callbacks are enabled for this connector, globally, and for message log
            // posting.
            if ((messageOut.accounting != "skip_message_log_http_callback") && 
                connectorConfiguration.connectorInfo.enableHttpCallBacks && 
                ThreadBase.GlobalOptions.httpCallbacksEnabled && 
                ThreadBase.GlobalOptions.httpCallBacksPostMessageLog)
            {
                // Status changes and new results use different callback methods; the new-result
                // call also passes the result's user id.
                if (messageOut.update) {
                    httpCallback.SendMessageLogUpdateCallback(moduleName, messageOut, true, true);
                }
                else {
                    httpCallback.SendMessageLogCallback(moduleName, messageOut.userId, messageOut, true, true);
                }

                // Trace lines appear only when the callback left an info text on the result.
                if (TraceLogEnabled && (messageOut.httpCallbackInfo != "")) {
                    SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

                    SaveTraceLogLine(ThreadBase.TraceLogType.General, messageOut.httpCallbackInfo);
                    SaveTraceLogLine(ThreadBase.TraceLogType.General, "    query:     " + messageOut.httpCallbackQuery);
                    SaveTraceLogLine(ThreadBase.TraceLogType.General, "    result:    " + messageOut.httpCallbackResult);
                }

                // A failed callback is logged, but the result is still counted and stored below.
                if (messageOut.httpCallbackException != null) {
                    string shortDescription;

                    if (messageOut.update) {
                        shortDescription = "HTTP callback 'message_log_update' failed.";
                    }
                    else {
                        shortDescription = "HTTP callback 'message_log' failed.";
                    }

                    PostEventLog(DateTime.Now, ThreadBase.EventError, shortDescription, messageOut.httpCallbackException.ToString());

                    if (TraceLogEnabled) {
                        SaveTraceLogLine(ThreadBase.TraceLogType.General, "    exception: " + shortDescription + " " + messageOut.httpCallbackException.Message);
                    }
                }
            }

            // Result text is converted like received text; since this happens after the callback,
            // the callback received the unconverted text.
            if (connectorConfiguration.connectorInfo.databaseCharacterset != DatabaseCharacterset.Unicode) {
                messageOut.message = ConvertToCharacterSet(messageOut.message, connectorConfiguration.connectorInfo.databaseCharacterset);
            }

            // Only new results count toward the statistics, and only those whose connectorId
            // matches this connector; status changes are never counted.
            if (!messageOut.update) {
                // Count the number of sent and failed messages.
                                
                if (messageOut.connectorId == connectorId) {
                    long sendResult;

                    try {
                        // A statusCode that cannot be converted to a number becomes -1. Values
                        // from 200 to 299 count as sent, everything else as failed. Example: "250"
                        // counts as sent, while "404" and "ok" count as failed.
                        sendResult = Convert.ToInt64(messageOut.statusCode);
                    }
                    catch {
                        sendResult = -1;
                    }

                    if ((sendResult >= 200) && (sendResult <= 299)) {
                        statistics.sentMessages++;
                    }
                    else {
                        statistics.failedMessages++;
                    }

                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                 }

                // With logging off, results are still taken from the host and counted but not
                // stored.
                if (connectorConfiguration.connectorInfo.logEnabled) {
                    databaseMessageOutResultList.Add(messageOut);
                }
            }
            else {
                // Status changes are queued only with logging on, and then only applied if an
                // update statement could be built.
                if (connectorConfiguration.connectorInfo.logEnabled) {
                    databaseMessageOutStatusUpdateList.Add(messageOut);
                }
            }
            
            // Same per-flush limit of ConcurrentCalls as for received messages.
            if (count++ < ConcurrentCalls - 1) {
                messageOut       = GetMessageOutResult();
            }
            else {
                messageOut       = null;
            }
        }

        // The lists are written in a fixed order: MessageIn, new log rows, then status changes, so
        // an update queued in the same flush as its log row runs after that row was inserted.
        if (databaseMessageInList.Count > 0) {
            WriteSmsInDatabaseRecordList();
        }
        
        // Each writer sends the list in batches and removes entries only after a commit, so a
        // failure leaves unwritten entries in place or drops them according to the retry option.
        if (databaseMessageOutResultList.Count > 0) {
            WriteSmsOutResultDatabaseRecordList();
        }

        if (databaseMessageOutStatusUpdateList.Count > 0) {
            UpdateSmsOutResultDatabaseRecordList();
        }
    }

    /// <summary>
    /// Two-argument overload that writes nothing unless logCommunicationToFile is set; calls that
    /// pass their own timestamp use the three-argument overload and do not go through this check.
    /// </summary>
    private void SaveTraceLogLine(ThreadBase.TraceLogType traceLogType, string logString)
    {
        if (connectorConfiguration.connectorInfo.logCommunicationToFile) {
            SaveTraceLogLine(DateTime.Now, traceLogType, logString);
        }
    }

    /// <summary>
    /// Parses the connection string with DbConnectionStringBuilder, replaces the values of the
    /// Password and Pwd keys with five asterisks, and rebuilds it. A string that cannot be parsed
    /// yields an empty result, so the trace shows nothing rather than the raw text.
    /// </summary>
    private string MaskConnectionString(string connectionString)
    {
        try {
            System.Data.Common.DbConnectionStringBuilder connectionStringBuilder = new System.Data.Common.DbConnectionStringBuilder();

            connectionStringBuilder.ConnectionString = connectionString;

            // Both spellings are checked, so a connection string that uses either key has its
            // value masked.
            foreach (string key in new string[] {"Password", "Pwd"}) {
                if (connectionStringBuilder.ContainsKey(key)) {
                    connectionStringBuilder[key] = "*****";
                }
            }

            return connectionStringBuilder.ConnectionString;
        }
        catch {
            return "";
        }
    }

    // --------------------------------------------------------------------------
    // Message handling to and from database
    // --------------------------------------------------------------------------

    private bool CheckDatabaseConnection()
    {
        // Probe used at startup and by the periodic check: it opens and closes a new connection of
        // the configured provider. Any exception is logged and turns into false, so an unreachable
        // server produces one event log entry per check interval.
        bool status = false;

        // The provider choice used throughout the class: OleDb and ODBC are named explicitly, and
        // every other databaseType goes to SqlClient.
        if (connectorConfiguration.connectorInfo.databaseType == DatabaseType.OleDb) {
            try {
                using (OleDbConnection myOleDbConnection = new OleDbConnection(connectorConfiguration.connectorInfo.connectionString)) {
                    myOleDbConnection.Open();

                    myOleDbConnection.Close();

                    // Set only after both Open and Close succeed; the using block disposes the
                    // connection in either case.
                    status = true;
                }
            }
            catch (Exception e) {
                PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
            }
        }
        else {
            // ODBC branch; it follows the same open, close and report pattern with an
            // OdbcConnection.
            if (connectorConfiguration.connectorInfo.databaseType == DatabaseType.ODBC) {
                try {
                    using (OdbcConnection myOdbcConnection = new OdbcConnection(connectorConfiguration.connectorInfo.connectionString)) {
                        myOdbcConnection.Open();

                        myOdbcConnection.Close();

                        status = true;
                    }
                }
                catch (Exception e) {
                    PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                    SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
                }
            }
            else {
                // SqlClient branch, taken for every databaseType that is neither OleDb nor ODBC.
                try {
                    using (SqlConnection mySqlConnection = new SqlConnection(connectorConfiguration.connectorInfo.connectionString)) {
                        mySqlConnection.Open();

                        mySqlConnection.Close();

                        status = true;
                    }
                }
                catch (Exception e) {
                    PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                    SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
                }
            }
        }

        return status;
    }

    /// <summary>
    /// Returns the field with characters the target column cannot store replaced by '?'. The
    /// callers skip it for Unicode targets, and any other set that is neither UCS2 nor ASCII
    /// returns the input unchanged.
    /// </summary>
    private string ConvertToCharacterSet(string field, DatabaseCharacterset characterSet)
    {
        string newString = field;

        // A null field throws on Length after newString was already set to empty, so the caught
        // exception makes the result an empty string for UCS2 and ASCII targets.
        try {
            // UCS2 keeps every single UTF-16 unit and replaces each surrogate pair, which needs
            // two units, with one '?'. The extra i++ skips the low half of the pair. Example: 'A'
            // followed by an emoji becomes 'A?'.
            if (characterSet == DatabaseCharacterset.UCS2) {
                newString = String.Empty;

                for (int i = 0; i < field.Length; i++) {
                    if (char.IsSurrogatePair(field, i)) {
                        newString += '?';
                        i++;
                    }
                    else {
                        newString += field[i];
                    }
                }
            }

            // ASCII also replaces every character from 128 upward. Example: 'Café' becomes 'Caf?',
            // and an emoji still yields a single '?' because its pair is handled first.
            if (characterSet == DatabaseCharacterset.ASCII) {
                newString = String.Empty;

                for (int i = 0; i < field.Length; i++) {
                    if (char.IsSurrogatePair(field, i)) {
                        newString += "?";
                        i++;
                    }
                    else if (field[i] < 128) {
                        // Characters below 128 are copied unchanged.
                        newString += field[i];
                    }
                    else {
                        newString += '?';
                    }
                }
            }
        }
        catch (Exception e) {
            // On failure the text built so far is returned, after the error has been logged.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }
        
        return newString;
    }

    /// <summary>
    /// Sends the MessageOut poll to the reader for the configured provider and returns the number
    /// of messages that reader kept; StateMachine uses a zero result to restart the check timer.
    /// </summary>
    private long readSmsOutDatabaseRecords(long maxRecords)
    {
        long handledMessages = 0;

        if (connectorConfiguration.connectorInfo.databaseType == DatabaseType.OleDb) {
            handledMessages = readSmsOutOleDbDbRecords(maxRecords);
        }
        else {
            if (connectorConfiguration.connectorInfo.databaseType == DatabaseType.ODBC) {
                handledMessages = readSmsOutOdcbRecords(maxRecords);
            }
            else {
                handledMessages = readSmsOutSqlDbRecords(maxRecords);
            }
        }

        return handledMessages;
    }

    /// <summary>
    /// SqlClient poll of MessageOut. In one transaction it selects up to maxRecords rows, builds a
    /// message per row, and deletes or marks the rows in groups of 50. Only after Commit are
    /// messages split per receiver, filtered and posted. If fewer rows are removed than read, or
    /// anything fails before posting, the transaction rolls back, the method returns 0 and the rows
    /// stay for the next poll.
    /// </summary>
    private long readSmsOutSqlDbRecords(long maxRecords)
    {
        // Messages built from the selected rows, in the order the SELECT returned them.
        ArrayList transceiverOutInfoList = new ArrayList();
        // Groups of row index values, each at most 50 long; one removal statement runs per group.
        ArrayList removeDbRecordList     = new ArrayList();
        // The group currently being filled.
        ArrayList sindex                 = new ArrayList();

        // Sum of rows affected by all removal statements, checked against the number of messages
        // read.
        long handledMessages = 0;

        try {
            SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

            SaveTraceLogLine(ThreadBase.TraceLogType.General, "Microsoft SQL Server: Check MessageOut database table for new message");

            // Each poll opens its own connection and closes it when the using block ends.
            using (SqlConnection mySqlConnection = new SqlConnection(connectorConfiguration.connectorInfo.connectionString)) {
                mySqlConnection.Open();

                // The SELECT and the removal share this transaction, so rows are taken and marked
                // or deleted as one unit.
                using (SqlTransaction sqlTransaction = mySqlConnection.BeginTransaction()) {
                    try {
                        // Fills the row limit into the stored SELECT. Example: maxRecords 50 with
                        // the Microsoft flavor turns 'SELECT TOP {0} ...' into 'SELECT TOP 50
                        // ...'; the Oracle and MySQL texts put the same number into ROWNUM and
                        // LIMIT.
                        string sqlCommandString = String.Format(smsOutSQLCommandString, maxRecords.ToString());

                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, sqlCommandString);
                        
                        using (SqlCommand sqlCommand = new SqlCommand(sqlCommandString, mySqlConnection, sqlTransaction)) {
                            // Both the parameter name and its value come from smsOutChangeTo: a
                            // target of 'Sent' binds '@SENT' to 'Sent', the same name that
                            // BuildMessageOutCommandString wrote into the WHERE clause.
                            if (!connectorConfiguration.connectorInfo.smsOutRemoveAfterSend) {
                                sqlCommand.Parameters.AddWithValue("@" + connectorConfiguration.connectorInfo.smsOutChangeTo.ToUpperInvariant(), connectorConfiguration.connectorInfo.smsOutChangeTo);
                            }

                            // With scheduling done in the database, the current time is bound so
                            // only rows whose scheduled time is NULL or earlier than now are
                            // returned. The name uses ToUpper, as in the builder, where the other
                            // names use ToUpperInvariant.
                            if (connectorConfiguration.connectorInfo.handleSchedulingInDatabase && 
                                connectorConfiguration.connectorInfo.smsOutScheduled.Trim() != "") 
                            {
                                sqlCommand.Parameters.AddWithValue("@" + connectorConfiguration.connectorInfo.smsOutScheduled.ToUpper(), DateTime.Now);
                            }

                            using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader()) {
                                // i counts rows in the current group of 50 and starts at 1.
                                int i = 1;

                                while (sqlDataReader.Read()) {
                                    PluginThread.MessageOutInfo messageOut  = new PluginThread.MessageOutInfo();

                                    // The index column is read for every row; the removal
                                    // statement later matches the rows by this value.
                                    string indexString = sqlDataReader[connectorConfiguration.connectorInfo.smsOutIndex].ToString().Trim();

                                    // Retrieve message out fields from database data

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutTo)) {
                                        // First pass: each field configured as a plain, unquoted
                                        // column name is read from that column, converted to text
                                        // and trimmed.
                                        messageOut.to              = sqlDataReader[connectorConfiguration.connectorInfo.smsOutTo].ToString().Trim();
                                    }
                            
                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutFrom)) {
                                        messageOut.from            = sqlDataReader[connectorConfiguration.connectorInfo.smsOutFrom].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutText)) {
                                        messageOut.message         = sqlDataReader[connectorConfiguration.connectorInfo.smsOutText].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutGateway)) {
                                        messageOut.gateway         = sqlDataReader[connectorConfiguration.connectorInfo.smsOutGateway].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageType)) {
                                        messageOut.messageType     = sqlDataReader[connectorConfiguration.connectorInfo.smsOutMessageType].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutUserId)) {
                                        messageOut.userId          = sqlDataReader[connectorConfiguration.connectorInfo.smsOutUserId].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutUserInfo)) {
                                        messageOut.userInfo        = sqlDataReader[connectorConfiguration.connectorInfo.smsOutUserInfo].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageGuid)) {
                                        messageOut.messageGuid     = sqlDataReader[connectorConfiguration.connectorInfo.smsOutMessageGuid].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageInfo)) {
                                        messageOut.messageInfo     = sqlDataReader[connectorConfiguration.connectorInfo.smsOutMessageInfo].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutTlvList)) {
                                        messageOut.tlvList         = sqlDataReader[connectorConfiguration.connectorInfo.smsOutTlvList].ToString().Trim();
                                    }
                                    
                                    // With scheduling left to the connector, the scheduled column
                                    // is read into the message; a NULL or non-date value throws,
                                    // is ignored, and leaves scheduled at its default.
                                    if (!connectorConfiguration.connectorInfo.handleSchedulingInDatabase) {
                                        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutScheduled)) {
                                            try {
                                                messageOut.scheduled   = sqlDataReader.GetDateTime(sqlDataReader.GetOrdinal(connectorConfiguration.connectorInfo.smsOutScheduled));
                                            }
                                            catch {}
                                        }
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutValidityPeriod)) {
                                        try {
                                            // The validity period is parsed as a 64-bit number;
                                            // text that cannot be parsed keeps the default value.
                                            messageOut.validityPeriod = Convert.ToInt64(sqlDataReader[connectorConfiguration.connectorInfo.smsOutValidityPeriod].ToString().Trim()); 
                                        }
                                        catch {}
                                    }
                            
                                    // A non-zero defaultPriority overrides any priority column or
                                    // literal; the per-row priority is used only when the default
                                    // is 0.
                                    if (connectorConfiguration.connectorInfo.defaultPriority == 0) {
                                        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutPriority)) {
                                            try {
                                                messageOut.priority = Convert.ToInt64(sqlDataReader[connectorConfiguration.connectorInfo.smsOutPriority].ToString().Trim());
                                            }
                                            catch {}
                                        }
                                    }
                                    else {
                                        // Default
                                        messageOut.priority = connectorConfiguration.connectorInfo.defaultPriority;
                                    }

                                    // Overwrite retrieved fields with fixed values from configuration

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutTo)) {
                                        // Second pass: a field configured as a quoted literal such
                                        // as '"Gateway1"' gets the text between the quotes, so
                                        // every row carries the same value. A name that starts
                                        // with a quote but does not end with one matches neither
                                        // pass and leaves the field unset.
                                        messageOut.to              = extractInsertField(connectorConfiguration.connectorInfo.smsOutTo);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutFrom)) {
                                        messageOut.from            = extractInsertField(connectorConfiguration.connectorInfo.smsOutFrom);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutText)) {
                                        messageOut.message         = extractInsertField(connectorConfiguration.connectorInfo.smsOutText);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutGateway)) {
                                        messageOut.gateway         = extractInsertField(connectorConfiguration.connectorInfo.smsOutGateway);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutMessageType)) {
                                        messageOut.messageType     = extractInsertField(connectorConfiguration.connectorInfo.smsOutMessageType);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutUserId)) {
                                        messageOut.userId          = extractInsertField(connectorConfiguration.connectorInfo.smsOutUserId);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutUserInfo)) {
                                        messageOut.userInfo        = extractInsertField(connectorConfiguration.connectorInfo.smsOutUserInfo);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutMessageGuid)) {
                                        messageOut.messageGuid     = extractInsertField(connectorConfiguration.connectorInfo.smsOutMessageGuid);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutMessageInfo)) {
                                        messageOut.messageInfo     = extractInsertField(connectorConfiguration.connectorInfo.smsOutMessageInfo);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutTlvList)) {
                                        messageOut.tlvList         = extractInsertField(connectorConfiguration.connectorInfo.smsOutTlvList);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutValidityPeriod)) {
                                        try {
                                            // A literal validity period that is not a number is
                                            // ignored and the previous value remains.
                                            messageOut.validityPeriod = Convert.ToInt64(extractInsertField(connectorConfiguration.connectorInfo.smsOutValidityPeriod));
                                        }
                                        catch {}
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.defaultPriority == 0) {
                                        if (validInsertField(connectorConfiguration.connectorInfo.smsOutPriority)) {
                                            try {
                                                messageOut.priority = Convert.ToInt64(extractInsertField(connectorConfiguration.connectorInfo.smsOutPriority));
                                            }
                                            catch {}
                                        }
                                    }
                                    else {
                                        // Default
                                        messageOut.priority = connectorConfiguration.connectorInfo.defaultPriority;
                                    }
                                    
                                    // Translate message type to Weldador naming convention

                                    if (messageOut.messageType == "Automatic") {
                                        // Only these four exact, case-sensitive values are
                                        // renamed; any other message type text passes through
                                        // unchanged.
                                        messageOut.messageType = "sms.automatic";
                                    }

                                    if (messageOut.messageType == "StandardText") {
                                        messageOut.messageType = "sms.text";
                                    }

                                    if (messageOut.messageType == "Unicode") {
                                        messageOut.messageType = "sms.unicode";
                                    }

                                    if (messageOut.messageType == "Data") {
                                        messageOut.messageType = "sms.binary";
                                    }

                                    // Negative validity periods are clamped to 0.
                                    if (messageOut.validityPeriod < 0) {
                                        messageOut.validityPeriod = 0;
                                    }

                                    // The message and its index are added at the same position, so
                                    // the removal groups cover exactly the messages in the list.
                                    transceiverOutInfoList.Add(messageOut);

                                    sindex.Add(indexString);

                                    // Closes a group every 50 rows. Example: 120 rows give groups
                                    // of 50, 50 and 20; at the 50th row i is 50, the group is
                                    // stored, and i restarts at 1 for row 51.
                                    if (i++ >= 50) {
                                        removeDbRecordList.Add(sindex);
                                        sindex = new ArrayList();
                                        i = 1;
                                    }
                                }

                                // Stores the last, partial group. With no rows at all nothing is
                                // stored and no removal statement runs.
                                if (sindex.Count > 0) {
                                    removeDbRecordList.Add(sindex);
                                }
                            }

                            // No removal and no count check run when the SELECT returned nothing.
                            if (removeDbRecordList.Count > 0) {
                                // The trace shows the statement prefix followed by '...)' instead
                                // of every index parameter.
                                SaveTraceLogLine(ThreadBase.TraceLogType.Send, smsOutDeleteSQLCommandString + "...)");

                                for (int i = 0; i < removeDbRecordList.Count; i ++) {
                                    sindex = (ArrayList)removeDbRecordList[i];

                                    // The command object is reused: its text is reset to the
                                    // prefix and its parameters are cleared for every group,
                                    // because each group binds its own index list.
                                    sqlCommand.CommandText = smsOutDeleteSQLCommandString;
                                    sqlCommand.Parameters.Clear();

                                    // When marking rather than deleting, the target value is bound
                                    // first, matching the 'SET column=@NAME' that comes before the
                                    // IN list.
                                    if (!connectorConfiguration.connectorInfo.smsOutRemoveAfterSend) {
                                        sqlCommand.Parameters.AddWithValue("@" + connectorConfiguration.connectorInfo.smsOutChangeTo.ToUpperInvariant(), connectorConfiguration.connectorInfo.smsOutChangeTo);
                                    }

                                    for (int j = 0; j < sindex.Count; j++) {
                                        // Example: a group of three indexes appends
                                        // '@I0,@I1,@I2,'; the trailing comma is trimmed and ')'
                                        // closes the IN list.
                                        sqlCommand.CommandText += "@I" + j.ToString() + ",";
                                        sqlCommand.Parameters.AddWithValue("@I" + j.ToString(), (string)sindex[j]);
                                    }

                                    sqlCommand.CommandText = sqlCommand.CommandText.TrimEnd(new char[] {','}) + ")";

                                    // Every affected row counts; the sum over all groups must
                                    // equal the number of messages read.
                                    int numberOfRecords = sqlCommand.ExecuteNonQuery();

                                    handledMessages += numberOfRecords;
                                }

                                // If another process removed or marked some of the rows in
                                // between, the counts differ and this exception rolls back the
                                // whole poll, so no message is posted unless all its rows were
                                // handled. Example: 120 read and 119 affected means nothing is
                                // posted.
                                if (handledMessages != transceiverOutInfoList.Count) {
                                    throw new Exception(Resources.GetString("Error.MessageOutRemoveRecordError"));
                                }
                            }
                        }

                        // Commit comes before posting, so every row is marked or deleted before
                        // its message reaches the host.
                        sqlTransaction.Commit();

                        // Logged after the commit, so the trace shows only counts that actually
                        // reached the database.
                        SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} records read", transceiverOutInfoList.Count));

                        if (removeDbRecordList.Count > 0) {
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format(connectorConfiguration.connectorInfo.smsOutRemoveAfterSend ? "{0} records deleted" : "{0} records updated", handledMessages));
                        }

                        // Process queued messages 

                        foreach (PluginThread.MessageOutInfo messageOut in transceiverOutInfoList) {
                            // Each message is posted once per receiver, with the checks below
                            // repeated for every receiver.
                            bool sendMessage = true;
                            
                            // Support receiver list, which is a comma or semi-colon separated list of destination addresses. Send a separate message for each receiver.

                            string [] receiverList = messageOut.to.Split(new Char[] {',', ';'}, StringSplitOptions.RemoveEmptyEntries);

                            // If the receiver list is empty, revert to old method, which worked with a single receiver.

                            if (receiverList.Length == 0) {
                                // Receiver split: '111,222;333' gives three receivers and three
                                // postings. A 'to' that is empty or holds only separators produces
                                // no entries, and the original value is then used once.
                                receiverList = new string[] {messageOut.to};
                            }

                            // Generate a separate message for each receiver in the receiver list
                            
                            foreach (string receiver in receiverList) {
                                // Each receiver passes through the configured number template
                                // before the checks; the same messageOut object gets the new
                                // address for every receiver.
                                messageOut.to = PluginThread.GetToAddressFromTemplate(connectorConfiguration.connectorInfo.numberTemplate, receiver.Trim());

                                // Check HTTP callback

                                sendMessage = (!connectorConfiguration.connectorInfo.enableHttpCallBacks || !ThreadBase.GlobalOptions.httpCallbacksEnabled || !ThreadBase.GlobalOptions.httpCallBacksPostMessageOut);
                                
                                // sendMessage starts true when callbacks are off at connector or
                                // global level, or message-out posting is off; otherwise the
                                // callback's answer decides whether this receiver is posted.
                                if (!sendMessage) {
                                    // httpCallBacksMessageOutResponse is passed to the callback;
                                    // the failure text below reports accepted or blocked according
                                    // to the same option.
                                    sendMessage = httpCallback.SendMessageOutCallback(moduleName, messageOut, "", ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse, true);

                                    if (TraceLogEnabled && (messageOut.httpCallbackInfo != "")) {
                                        SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, messageOut.httpCallbackInfo);
                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, "    query:     " + messageOut.httpCallbackQuery);
                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, "    result:    " + messageOut.httpCallbackResult);
                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, "    action:    " + (sendMessage ? "message accepted" : "message blocked"));
                                    }

                                    if (messageOut.httpCallbackException != null) {
                                        // A callback exception is logged with the full exception
                                        // text, and the trace gets a short line when tracing is
                                        // on.
                                        string shortDescription = "HTTP callback 'message_out' failed, " + (ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");

                                        PostEventLog(DateTime.Now, ThreadBase.EventError, shortDescription, messageOut.httpCallbackException.ToString());

                                        if (TraceLogEnabled) {
                                            SaveTraceLogLine(ThreadBase.TraceLogType.General, "    exception: " + shortDescription + " " + messageOut.httpCallbackException.Message);
                                        }
                                    }
                                }

                                // An empty whitelist skips this check; a non-empty one must accept
                                // the templated address, otherwise a warning is logged and this
                                // receiver is skipped.
                                if (sendMessage && (connectorConfiguration.connectorInfo.numberWhitelist.Length > 0)) {
                                    sendMessage = BlackWhiteList.CheckWhiteList(messageOut.to, connectorConfiguration.connectorInfo.numberWhitelist);

                                    if (!sendMessage) {
                                        PostEventLog(DateTime.Now, ThreadBase.EventWarning, String.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to), "");
                                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, String.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to));
                                    }
                                }

                                // Only receivers that passed both the callback and the whitelist
                                // are handed to PostMessageOut.
                                if (sendMessage) {
                                    PostMessageOut(messageOut);
                                }
                            }
                        }

                        // A completed poll restores the ready status, clearing any database error
                        // left by an earlier failure.
                        UpdateStatus(true, SendEnabled, ReceiveEnabled, defaultConnectorStatus);
                    }
                    catch (Exception e) {
                        // Rolling back puts the selected rows back untouched for the next poll;
                        // clearing the list makes the method return 0, so nothing from this poll
                        // is posted.
                        try {
                            sqlTransaction.Rollback();

                            transceiverOutInfoList.Clear();

                            PostEventLog(DateTime.Now, EventWarning, e.Message + ", database transaction rolled back", e.ToString());
                            UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.DatabaseError"));
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
                        }
                        catch (Exception rollback) {
                            // If the rollback itself throws, the Clear above is skipped and both
                            // errors are logged, so the returned count is the number of rows that
                            // were read.
                            PostEventLog(DateTime.Now, EventWarning, e.Message + ", database transaction rollback initiated", e.ToString());
                            PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                            UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.DatabaseError"));
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            // Failures outside the transaction end here, such as Open or BeginTransaction
            // throwing; no row has been read at that point, so 0 is returned with the database
            // error status.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
            UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.DatabaseError"));
        }

        // The caller only uses this count to decide whether the poll found anything.
        return transceiverOutInfoList.Count;
    }

    /// <summary>
    /// OLE DB version of the MessageOut poll with the same transaction, grouping of 50 and count
    /// check. Parameters are positional '?' markers, so they must be added in exactly the order the
    /// builder wrote them: the change target first, then the scheduling time.
    /// </summary>
    private long readSmsOutOleDbDbRecords(long maxRecords)
    {
        ArrayList transceiverOutInfoList = new ArrayList();     
        ArrayList removeDbRecordList     = new ArrayList();
        ArrayList sindex                 = new ArrayList();
        
        long handledMessages = 0;

        try {
            SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

            SaveTraceLogLine(ThreadBase.TraceLogType.General, "OLE DB: Check MessageOut database table for new message");

            using (OleDbConnection myOleDbConnection = new OleDbConnection(connectorConfiguration.connectorInfo.connectionString)) {
                myOleDbConnection.Open();

                using (OleDbTransaction oleDbTransaction = myOleDbConnection.BeginTransaction()) {
                    try {
                        // The row limit is filled into the stored SELECT the same way as for
                        // SqlClient.
                        string oleDbCommandString = String.Format(smsOutSQLCommandString, maxRecords.ToString());

                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, oleDbCommandString);
                        
                        using (OleDbCommand oleDbCommand = new OleDbCommand(oleDbCommandString, myOleDbConnection, oleDbTransaction)) {
                            if (!connectorConfiguration.connectorInfo.smsOutRemoveAfterSend) {
                                // OLE DB binds by position, not by name; this first '?' is the
                                // change target in the WHERE clause.
                                oleDbCommand.Parameters.Add("?", OleDbType.VarChar).Value = connectorConfiguration.connectorInfo.smsOutChangeTo;
                            }

                            if (connectorConfiguration.connectorInfo.handleSchedulingInDatabase && 
                                connectorConfiguration.connectorInfo.smsOutScheduled.Trim() != "") 
                            {
                                // When present, this '?' is the current time for the scheduled
                                // comparison; without a change target it is the only parameter.
                                oleDbCommand.Parameters.Add("?", OleDbType.Date).Value = DateTime.Now;
                            }

                            using (OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader()) {
                                int i = 1;

                                while (oleDbDataReader.Read()) {
                                    PluginThread.MessageOutInfo messageOut          = new PluginThread.MessageOutInfo();

                                    // Each row is read as in the SqlClient reader: index first,
                                    // then column fields, then quoted literals, then the priority
                                    // rules.
                                    string indexString = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutIndex].ToString().Trim();

                                    // Retrieve message out fields from database data

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutTo)) {
                                        messageOut.to              = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutTo].ToString().Trim();
                                    }
                            
                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutFrom)) {
                                        messageOut.from            = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutFrom].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutText)) {
                                        messageOut.message         = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutText].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutGateway)) {
                                        messageOut.gateway         = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutGateway].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageType)) {
                                        messageOut.messageType     = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutMessageType].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutUserId)) {
                                        messageOut.userId          = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutUserId].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutUserInfo)) {
                                        messageOut.userInfo        = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutUserInfo].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageGuid)) {
                                        messageOut.messageGuid     = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutMessageGuid].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageInfo)) {
                                        messageOut.messageInfo     = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutMessageInfo].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutTlvList)) {
                                        messageOut.tlvList         = oleDbDataReader[connectorConfiguration.connectorInfo.smsOutTlvList].ToString().Trim();
                                    }
                                    
                                    // The scheduled column is read only when scheduling is left to
                                    // the connector; NULL or non-date values are ignored.
                                    if (!connectorConfiguration.connectorInfo.handleSchedulingInDatabase) {
                                        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutScheduled)) {
                                            try {
                                                messageOut.scheduled   = oleDbDataReader.GetDateTime(oleDbDataReader.GetOrdinal(connectorConfiguration.connectorInfo.smsOutScheduled));
                                            }
                                            catch {}
                                        }
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutValidityPeriod)) {
                                        try {
                                            messageOut.validityPeriod = Convert.ToInt64(oleDbDataReader[connectorConfiguration.connectorInfo.smsOutValidityPeriod].ToString().Trim()); 
                                        }
                                        catch {}
                                    }
                            
                                    // A non-zero defaultPriority again overrides the column value.
                                    if (connectorConfiguration.connectorInfo.defaultPriority == 0) {
                                        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutPriority)) {
                                            try {
                                                messageOut.priority        = Convert.ToInt64(oleDbDataReader[connectorConfiguration.connectorInfo.smsOutPriority].ToString().Trim());
                                            }
                                            catch {}
                                        }
                                    }
                                    else {
                                        // Default
                                        messageOut.priority = connectorConfiguration.connectorInfo.defaultPriority;
                                    }

                                    // Overwrite retrieved fields with fixed values from configuration

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutTo)) {
                                        // Quoted literals override the column values, field by
                                        // field, exactly as in the SqlClient reader.
                                        messageOut.to              = extractInsertField(connectorConfiguration.connectorInfo.smsOutTo);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutFrom)) {
                                        messageOut.from            = extractInsertField(connectorConfiguration.connectorInfo.smsOutFrom);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutText)) {
                                        messageOut.message         = extractInsertField(connectorConfiguration.connectorInfo.smsOutText);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutGateway)) {
                                        messageOut.gateway         = extractInsertField(connectorConfiguration.connectorInfo.smsOutGateway);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutMessageType)) {
                                        messageOut.messageType     = extractInsertField(connectorConfiguration.connectorInfo.smsOutMessageType);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutUserId)) {
                                        messageOut.userId          = extractInsertField(connectorConfiguration.connectorInfo.smsOutUserId);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutUserInfo)) {
                                        messageOut.userInfo        = extractInsertField(connectorConfiguration.connectorInfo.smsOutUserInfo);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutMessageGuid)) {
                                        messageOut.messageGuid     = extractInsertField(connectorConfiguration.connectorInfo.smsOutMessageGuid);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutMessageInfo)) {
                                        messageOut.messageInfo     = extractInsertField(connectorConfiguration.connectorInfo.smsOutMessageInfo);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutTlvList)) {
                                        messageOut.tlvList         = extractInsertField(connectorConfiguration.connectorInfo.smsOutTlvList);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutValidityPeriod)) {
                                        try {
                                            messageOut.validityPeriod = Convert.ToInt64(extractInsertField(connectorConfiguration.connectorInfo.smsOutValidityPeriod));
                                        }
                                        catch {}
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.defaultPriority == 0) {
                                        if (validInsertField(connectorConfiguration.connectorInfo.smsOutPriority)) {
                                            try {
                                                messageOut.priority        = Convert.ToInt64(extractInsertField(connectorConfiguration.connectorInfo.smsOutPriority));
                                            }
                                            catch {}
                                        }
                                    }
                                    else {
                                        // Default
                                        messageOut.priority = connectorConfiguration.connectorInfo.defaultPriority;
                                    }

                                    // Negative validity periods become 0 before the message is
                                    // kept.
                                    if (messageOut.validityPeriod < 0) {
                                        messageOut.validityPeriod = 0;
                                    }

                                    transceiverOutInfoList.Add(messageOut);

                                    sindex.Add(indexString);

                                    // Groups close every 50 rows, as in the SqlClient reader.
                                    if (i++ >= 50) {
                                        removeDbRecordList.Add(sindex);
                                        sindex = new ArrayList();
                                        i = 1;
                                    }
                                }

                                // The trailing partial group is stored; no rows means no removal.
                                if (sindex.Count > 0) {
                                    removeDbRecordList.Add(sindex);
                                }
                            }

                            if (removeDbRecordList.Count > 0) {
                                SaveTraceLogLine(ThreadBase.TraceLogType.Send, smsOutDeleteSQLCommandString + "...)");

                                for (int i = 0; i < removeDbRecordList.Count; i ++) {
                                    sindex = (ArrayList)removeDbRecordList[i];

                                    // Text and parameters are reset for each group of indexes.
                                    oleDbCommand.CommandText = smsOutDeleteSQLCommandString;
                                    oleDbCommand.Parameters.Clear();

                                    if (!connectorConfiguration.connectorInfo.smsOutRemoveAfterSend) {
                                        // When marking, the target value is again the first
                                        // positional parameter, ahead of the IN list.
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarChar).Value = connectorConfiguration.connectorInfo.smsOutChangeTo;
                                    }

                                    for (int j = 0; j < sindex.Count; j++) {
                                        // Each index adds one '?' to the IN list and one
                                        // positional parameter, in group order.
                                        oleDbCommand.CommandText += "?,";
                                        oleDbCommand.Parameters.Add("?", OleDbType.Integer).Value = (string)sindex[j];
                                    }

                                    oleDbCommand.CommandText = oleDbCommand.CommandText.TrimEnd(new char[] {','}) + ")";

                                    // Rows affected by each group add up to the total checked
                                    // below.
                                    int numberOfRecords = oleDbCommand.ExecuteNonQuery();

                                    handledMessages += numberOfRecords;
                                }

                                // The same all-or-nothing check: a mismatch rolls back the whole
                                // poll and nothing is posted.
                                if (handledMessages != transceiverOutInfoList.Count) {
                                    throw new Exception(Resources.GetString("Error.MessageOutRemoveRecordError"));
                                }
                            }
                        }

                        // Committed before any message is posted.
                        oleDbTransaction.Commit();

                        SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} records read", transceiverOutInfoList.Count));

                        if (removeDbRecordList.Count > 0) {
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format(connectorConfiguration.connectorInfo.smsOutRemoveAfterSend ? "{0} records deleted" : "{0} records updated", handledMessages));
                        }

                        // Process queued messages 

                        foreach (PluginThread.MessageOutInfo messageOut in transceiverOutInfoList) {
                            bool sendMessage = true;
                            
                            // Support receiver list, which is a comma or semi-colon separated list of destination addresses. Send a separate message for each receiver.

                            string [] receiverList = messageOut.to.Split(new Char[] {',', ';'}, StringSplitOptions.RemoveEmptyEntries);

                            // If the receiver list is empty, revert to old method, which worked with a single receiver.

                            if (receiverList.Length == 0) {
                                receiverList = new string[] {messageOut.to};
                            }

                            // Generate a separate message for each receiver in the receiver list

                            foreach (string receiver in receiverList) {
                                // Per-receiver templating, the callback decision and the whitelist
                                // check work exactly as in the SqlClient reader.
                                messageOut.to = PluginThread.GetToAddressFromTemplate(connectorConfiguration.connectorInfo.numberTemplate, receiver.Trim());

                                // Check HTTP callback

                                sendMessage = (!connectorConfiguration.connectorInfo.enableHttpCallBacks || !ThreadBase.GlobalOptions.httpCallbacksEnabled || !ThreadBase.GlobalOptions.httpCallBacksPostMessageOut);
                                
                                if (!sendMessage) {
                                    sendMessage = httpCallback.SendMessageOutCallback(moduleName, messageOut, "", ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse, true);

                                    if (TraceLogEnabled && (messageOut.httpCallbackInfo != "")) {
                                        SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, messageOut.httpCallbackInfo);
                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, "    query:     " + messageOut.httpCallbackQuery);
                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, "    result:    " + messageOut.httpCallbackResult);
                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, "    action:    " + (sendMessage ? "message accepted" : "message blocked"));
                                    }

                                    if (messageOut.httpCallbackException != null) {
                                        string shortDescription = "HTTP callback 'message_out' failed, " + (ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");

                                        PostEventLog(DateTime.Now, ThreadBase.EventError, shortDescription, messageOut.httpCallbackException.ToString());

                                        if (TraceLogEnabled) {
                                            SaveTraceLogLine(ThreadBase.TraceLogType.General, "    exception: " + shortDescription + " " + messageOut.httpCallbackException.Message);
                                        }
                                    }
                                }

                                // An empty whitelist skips the check; a rejected address is logged
                                // as a warning and skipped.
                                if (sendMessage && (connectorConfiguration.connectorInfo.numberWhitelist.Length > 0)) {
                                    sendMessage = BlackWhiteList.CheckWhiteList(messageOut.to, connectorConfiguration.connectorInfo.numberWhitelist);

                                    if (!sendMessage) {
                                        PostEventLog(DateTime.Now, ThreadBase.EventWarning, String.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to), "");
                                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, String.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to));
                                    }
                                }

                                if (sendMessage) {
                                    PostMessageOut(messageOut);
                                }
                            }
                        }

                        // A completed poll restores the ready status.
                        UpdateStatus(true, SendEnabled, ReceiveEnabled, defaultConnectorStatus);
                    }
                    catch (Exception e) {
                        try {
                            // Rollback plus Clear keeps the rows in the table and makes the method
                            // return 0.
                            oleDbTransaction.Rollback();

                            transceiverOutInfoList.Clear();

                            PostEventLog(DateTime.Now, EventWarning, e.Message + ", database transaction rolled back", e.ToString());
                            UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.DatabaseError"));
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
                        }
                        catch (Exception rollback) {
                            PostEventLog(DateTime.Now, EventWarning, e.Message + ", database transaction rollback initiated", e.ToString());
                            PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                            UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.DatabaseError"));
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            // Failures before the transaction set the database error status; this path writes only
            // to the event log.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.DatabaseError"));
        }

        return transceiverOutInfoList.Count;
    }

    /// <summary>
    /// ODBC version of the MessageOut poll, built like the OLE DB reader with positional '?'
    /// parameters. The change target is bound as text and the scheduling time as a DateTime, in the
    /// order the builder placed them.
    /// </summary>
    private long readSmsOutOdcbRecords(long maxRecords)
    {
        ArrayList transceiverOutInfoList = new ArrayList();     
        ArrayList removeDbRecordList     = new ArrayList();
        ArrayList sindex                 = new ArrayList();
        
        long handledMessages = 0;

        try {
            SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

            SaveTraceLogLine(ThreadBase.TraceLogType.General, "ODBC: Check MessageOut database table for new message");

            using (OdbcConnection myOdbcConnection = new OdbcConnection(connectorConfiguration.connectorInfo.connectionString)) {
                myOdbcConnection.Open();

                using (OdbcTransaction odbcTransaction = myOdbcConnection.BeginTransaction()) {
                    try {
                        // The row limit is filled into the stored SELECT before the command is
                        // created.
                        string odbcCommandString = String.Format(smsOutSQLCommandString, maxRecords.ToString());

                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, odbcCommandString);
                        
                        using (OdbcCommand odbcCommand = new OdbcCommand(odbcCommandString, myOdbcConnection, odbcTransaction)) {
                            if (!connectorConfiguration.connectorInfo.smsOutRemoveAfterSend) {
                                // First positional parameter when rows are marked: the change
                                // target value.
                                odbcCommand.Parameters.Add("?", OdbcType.Text).Value = connectorConfiguration.connectorInfo.smsOutChangeTo;
                            }

                            if (connectorConfiguration.connectorInfo.handleSchedulingInDatabase && 
                                connectorConfiguration.connectorInfo.smsOutScheduled.Trim() != "") 
                            {
                                // Next positional parameter when scheduling is done in the
                                // database: the current time.
                                odbcCommand.Parameters.Add("?", OdbcType.DateTime).Value = DateTime.Now;
                            }

                            using (OdbcDataReader odbcDataReader = odbcCommand.ExecuteReader()) {
                                int i = 1;

                                while (odbcDataReader.Read()) {
                                    PluginThread.MessageOutInfo messageOut  = new PluginThread.MessageOutInfo();

                                    // The index column is read for every row and later drives the
                                    // removal.
                                    string indexString = odbcDataReader[connectorConfiguration.connectorInfo.smsOutIndex].ToString().Trim();

                                    // Retrieve message out fields from database data

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutTo)) {
                                        messageOut.to              = odbcDataReader[connectorConfiguration.connectorInfo.smsOutTo].ToString().Trim();
                                    }
                            
                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutFrom)) {
                                        messageOut.from            = odbcDataReader[connectorConfiguration.connectorInfo.smsOutFrom].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutText)) {
                                        messageOut.message         = odbcDataReader[connectorConfiguration.connectorInfo.smsOutText].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutGateway)) {
                                        messageOut.gateway         = odbcDataReader[connectorConfiguration.connectorInfo.smsOutGateway].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageType)) {
                                        messageOut.messageType     = odbcDataReader[connectorConfiguration.connectorInfo.smsOutMessageType].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutUserId)) {
                                        messageOut.userId          = odbcDataReader[connectorConfiguration.connectorInfo.smsOutUserId].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutUserInfo)) {
                                        messageOut.userInfo        = odbcDataReader[connectorConfiguration.connectorInfo.smsOutUserInfo].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageGuid)) {
                                        messageOut.messageGuid     = odbcDataReader[connectorConfiguration.connectorInfo.smsOutMessageGuid].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageInfo)) {
                                        messageOut.messageInfo     = odbcDataReader[connectorConfiguration.connectorInfo.smsOutMessageInfo].ToString().Trim();
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutTlvList)) {
                                        messageOut.tlvList         = odbcDataReader[connectorConfiguration.connectorInfo.smsOutTlvList].ToString().Trim();
                                    }
                                    
                                    // With scheduling left to the connector, the scheduled date is
                                    // read, and failures are ignored.
                                    if (!connectorConfiguration.connectorInfo.handleSchedulingInDatabase) {
                                        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutScheduled)) {
                                            try {
                                                messageOut.scheduled   = odbcDataReader.GetDateTime(odbcDataReader.GetOrdinal(connectorConfiguration.connectorInfo.smsOutScheduled));
                                            }
                                            catch {}
                                        }
                                    }

                                    if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutValidityPeriod)) {
                                        try {
                                            messageOut.validityPeriod = Convert.ToInt64(odbcDataReader[connectorConfiguration.connectorInfo.smsOutValidityPeriod].ToString().Trim()); 
                                        }
                                        catch {}
                                    }
                            
                                    // A non-zero defaultPriority overrides any per-row priority.
                                    if (connectorConfiguration.connectorInfo.defaultPriority == 0) {
                                        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutPriority)) {
                                            try {
                                                messageOut.priority        = Convert.ToInt64(odbcDataReader[connectorConfiguration.connectorInfo.smsOutPriority].ToString().Trim());
                                            }
                                            catch {}
                                        }
                                    }
                                    else {
                                        // Default
                                        messageOut.priority = connectorConfiguration.connectorInfo.defaultPriority;
                                    }

                                    // Overwrite retrieved fields with fixed values from configuration

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutTo)) {
                                        // Quoted literals replace column values for every row.
                                        messageOut.to              = extractInsertField(connectorConfiguration.connectorInfo.smsOutTo);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutFrom)) {
                                        messageOut.from            = extractInsertField(connectorConfiguration.connectorInfo.smsOutFrom);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutText)) {
                                        messageOut.message         = extractInsertField(connectorConfiguration.connectorInfo.smsOutText);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutGateway)) {
                                        messageOut.gateway         = extractInsertField(connectorConfiguration.connectorInfo.smsOutGateway);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutMessageType)) {
                                        messageOut.messageType     = extractInsertField(connectorConfiguration.connectorInfo.smsOutMessageType);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutUserId)) {
                                        messageOut.userId          = extractInsertField(connectorConfiguration.connectorInfo.smsOutUserId);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutUserInfo)) {
                                        messageOut.userInfo        = extractInsertField(connectorConfiguration.connectorInfo.smsOutUserInfo);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutMessageGuid)) {
                                        messageOut.messageGuid     = extractInsertField(connectorConfiguration.connectorInfo.smsOutMessageGuid);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutMessageInfo)) {
                                        messageOut.messageInfo     = extractInsertField(connectorConfiguration.connectorInfo.smsOutMessageInfo);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutTlvList)) {
                                        messageOut.tlvList         = extractInsertField(connectorConfiguration.connectorInfo.smsOutTlvList);
                                    }

                                    if (validInsertField(connectorConfiguration.connectorInfo.smsOutValidityPeriod)) {
                                        try {
                                            messageOut.validityPeriod = Convert.ToInt64(extractInsertField(connectorConfiguration.connectorInfo.smsOutValidityPeriod));
                                        }
                                        catch {}
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.defaultPriority == 0) {
                                        if (validInsertField(connectorConfiguration.connectorInfo.smsOutPriority)) {
                                            try {
                                                messageOut.priority        = Convert.ToInt64(extractInsertField(connectorConfiguration.connectorInfo.smsOutPriority));
                                            }
                                            catch {}
                                        }
                                    }
                                    else {
                                        // Default
                                        messageOut.priority = connectorConfiguration.connectorInfo.defaultPriority;
                                    }

                                    // Validity periods below 0 are clamped to 0.
                                    if (messageOut.validityPeriod < 0) {
                                        messageOut.validityPeriod = 0;
                                    }

                                    transceiverOutInfoList.Add(messageOut);

                                    sindex.Add(indexString);

                                    // Groups of at most 50 index values, one removal statement
                                    // each.
                                    if (i++ >= 50) {
                                        removeDbRecordList.Add(sindex);
                                        sindex = new ArrayList();
                                        i = 1;
                                    }
                                }

                                if (sindex.Count > 0) {
                                    removeDbRecordList.Add(sindex);
                                }
                            }

                            if (removeDbRecordList.Count > 0) {
                                SaveTraceLogLine(ThreadBase.TraceLogType.Send, smsOutDeleteSQLCommandString + "...)");

                                for (int i = 0; i < removeDbRecordList.Count; i ++) {
                                    sindex = (ArrayList)removeDbRecordList[i];

                                    // The reused command gets fresh text and parameters for every
                                    // group.
                                    odbcCommand.CommandText = smsOutDeleteSQLCommandString;
                                    odbcCommand.Parameters.Clear();

                                    if (!connectorConfiguration.connectorInfo.smsOutRemoveAfterSend) {
                                        odbcCommand.Parameters.Add("?", OdbcType.Text).Value = connectorConfiguration.connectorInfo.smsOutChangeTo;
                                    }

                                    for (int j = 0; j < sindex.Count; j++) {
                                        // One '?' and one positional parameter per index, after
                                        // the optional change target.
                                        odbcCommand.CommandText += "?,";
                                        odbcCommand.Parameters.Add("?", OdbcType.Int).Value = (string)sindex[j];
                                    }

                                    odbcCommand.CommandText = odbcCommand.CommandText.TrimEnd(new char[] {','}) + ")";

                                    int numberOfRecords = odbcCommand.ExecuteNonQuery();

                                    handledMessages += numberOfRecords;
                                }

                                // A removal count different from the rows read rolls back
                                // everything.
                                if (handledMessages != transceiverOutInfoList.Count) {
                                    throw new Exception(Resources.GetString("Error.MessageOutRemoveRecordError"));
                                }
                            }
                        }

                        // Committed before posting, as in the other readers.
                        odbcTransaction.Commit();

                        SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} records read", transceiverOutInfoList.Count));

                        if (removeDbRecordList.Count > 0) {
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format(connectorConfiguration.connectorInfo.smsOutRemoveAfterSend ? "{0} records deleted" : "{0} records updated", handledMessages));
                        }

                        // Process queued messages 

                        foreach (PluginThread.MessageOutInfo messageOut in transceiverOutInfoList) {
                            bool sendMessage = true;

                            // Support receiver list, which is a comma or semi-colon separated list of destination addresses. Send a separate message for each receiver.

                            string [] receiverList = messageOut.to.Split(new Char[] {',', ';'}, StringSplitOptions.RemoveEmptyEntries);

                            // If the receiver list is empty, revert to old method, which worked with a single receiver.

                            if (receiverList.Length == 0) {
                                receiverList = new string[] {messageOut.to};
                            }

                            // Generate a separate message for each receiver in the receiver list

                            foreach (string receiver in receiverList) {
                                // Receiver splitting, templating, callback and whitelist follow
                                // the SqlClient reader.
                                messageOut.to = PluginThread.GetToAddressFromTemplate(connectorConfiguration.connectorInfo.numberTemplate, receiver.Trim());

                                // Check HTTP callback

                                sendMessage = (!connectorConfiguration.connectorInfo.enableHttpCallBacks || !ThreadBase.GlobalOptions.httpCallbacksEnabled || !ThreadBase.GlobalOptions.httpCallBacksPostMessageOut);
                                
                                if (!sendMessage) {
                                    sendMessage = httpCallback.SendMessageOutCallback(moduleName, messageOut, "", ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse, true);

                                    if (TraceLogEnabled && (messageOut.httpCallbackInfo != "")) {
                                        SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, messageOut.httpCallbackInfo);
                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, "    query:     " + messageOut.httpCallbackQuery);
                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, "    result:    " + messageOut.httpCallbackResult);
                                        SaveTraceLogLine(ThreadBase.TraceLogType.General, "    action:    " + (sendMessage ? "message accepted" : "message blocked"));
                                    }

                                    if (messageOut.httpCallbackException != null) {
                                        string shortDescription = "HTTP callback 'message_out' failed, " + (ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");

                                        PostEventLog(DateTime.Now, ThreadBase.EventError, shortDescription, messageOut.httpCallbackException.ToString());

                                        if (TraceLogEnabled) {
                                            SaveTraceLogLine(ThreadBase.TraceLogType.General, "    exception: " + shortDescription + " " + messageOut.httpCallbackException.Message);
                                        }
                                    }
                                }

                                if (sendMessage && (connectorConfiguration.connectorInfo.numberWhitelist.Length > 0)) {
                                    sendMessage = BlackWhiteList.CheckWhiteList(messageOut.to, connectorConfiguration.connectorInfo.numberWhitelist);

                                    if (!sendMessage) {
                                        PostEventLog(DateTime.Now, ThreadBase.EventWarning, String.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to), "");
                                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, String.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to));
                                    }
                                }

                                if (sendMessage) {
                                    PostMessageOut(messageOut);
                                }
                            }
                        }

                        UpdateStatus(true, SendEnabled, ReceiveEnabled, defaultConnectorStatus);
                    }
                    catch (Exception e) {
                        try {
                            // Rollback and Clear make the poll return 0 and leave the rows in
                            // place.
                            odbcTransaction.Rollback();

                            transceiverOutInfoList.Clear();

                            PostEventLog(DateTime.Now, EventWarning, e.Message + ", database transaction rolled back", e.ToString());
                            UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.DatabaseError"));
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
                        }
                        catch (Exception rollback) {
                            PostEventLog(DateTime.Now, EventWarning, e.Message + ", database transaction rollback initiated", e.ToString());
                            PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                            UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.DatabaseError"));
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            // Connection or transaction setup failures end here with the error status and 0 rows.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
            UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.DatabaseError"));
        }

        return transceiverOutInfoList.Count;
    }
  
    /// <summary>
    /// Sends the new-log-row list to the writer for the configured provider; anything other than
    /// OleDb and ODBC goes to SqlClient.
    /// </summary>
    private void WriteSmsOutResultDatabaseRecordList()
    {
        if (connectorConfiguration.connectorInfo.databaseType == DatabaseType.OleDb) {
            WriteSmsOutResultOleDbRecordList();
        }
        else {
            if (connectorConfiguration.connectorInfo.databaseType == DatabaseType.ODBC) {
                WriteSmsOutResultOdbcRecordList();
            }
            else {
                WriteSmsOutResultSqlServerRecordList();
            }
        }
    }

    /// <summary>
    /// Sends the pending status changes to the update method for the configured provider, with the
    /// same provider choice.
    /// </summary>
    private void UpdateSmsOutResultDatabaseRecordList()
    {
        if (connectorConfiguration.connectorInfo.databaseType == DatabaseType.OleDb) {
            UpdateSmsOutResulOleDbRecordList();
        }
        else {
            if (connectorConfiguration.connectorInfo.databaseType == DatabaseType.ODBC) {
                UpdateSmsOutResulOdbcRecordList();
            }
            else {
                UpdateSmsOutResulSqlServerRecordList();
            }
        }
    }
    
    /// <summary>
    /// Inserts queued send results into MessageLog in batches of at most maximumBatchSize, each
    /// with its own connection and transaction; entries are removed only after their batch commits.
    /// A failed batch ends the flush: with logMessageRetryOnError on, the list is kept for the next
    /// flush, otherwise the whole list is dropped.
    /// </summary>
    private bool WriteSmsOutResultSqlServerRecordList()
    {
        bool status = false;

        try {
            PluginThread.MessageOutResultInfo messageOutResult;

            // Retrieve and remove a record from the queue

            int recordsAffected              = -1;
            // Counts statements that inserted at least one row; it feeds the trace line and is not
            // reset between batches.
            int multipleDeliveryRecordsAdded = 0;

            int n = 0;
            int recordCount = 0;

            bool errorFlag    = false;

            // Batches continue until the list is empty or a batch fails.
            while(!errorFlag && (databaseMessageOutResultList.Count > 0)) {
                recordCount = databaseMessageOutResultList.Count;

                // Example: 120 queued results with maximumBatchSize 50 are written as 50, 50 and
                // 20, each committed and removed before the next batch opens a connection.
                if (recordCount > connectorConfiguration.connectorInfo.maximumBatchSize) {
                    recordCount = (int)connectorConfiguration.connectorInfo.maximumBatchSize;
                }

                SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

                SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("Microsoft SQL Server: Add {0} records to the MessageLog table", recordCount));

                using (SqlConnection mySqlConnection = new SqlConnection(connectorConfiguration.connectorInfo.connectionString)) {
                    mySqlConnection.Open();

                    using (SqlTransaction sqlTransaction = mySqlConnection.BeginTransaction()) {
                        try {
                            // One command text serves all rows of the batch; only the parameters
                            // change per row.
                            using (SqlCommand sqlCommand = new SqlCommand(logSQLCommandString, mySqlConnection, sqlTransaction)) {
                                SaveTraceLogLine(ThreadBase.TraceLogType.Send, sqlCommand.CommandText);
                                    
                                for (n = 0; n < recordCount; n++) {
                                    messageOutResult = (PluginThread.MessageOutResultInfo)databaseMessageOutResultList[n];

                                    // Cleared per row, so each INSERT binds only the values of
                                    // this result.
                                    sqlCommand.Parameters.Clear();

                                    if (connectorConfiguration.connectorInfo.logSendTime != "") {
                                        // SqlDbType.DateTime cannot hold years before 1753, so a
                                        // send time left at a default date is replaced by the
                                        // current time; the cut-off used is 1900, and the new
                                        // value is written back into the result object.
                                        if (messageOutResult.sendTime.Year < 1900) {
                                            messageOutResult.sendTime = DateTime.Now;
                                        }
                                        
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logSendTime.ToUpperInvariant(), SqlDbType.DateTime).Value = messageOutResult.sendTime;
                                    }

                                    if (connectorConfiguration.connectorInfo.logFrom != "") {
                                        // Short text columns are bound as NVarChar with length 80;
                                        // message text, PDU, user info, GUID, message info and
                                        // connector name are bound without a length.
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logFrom.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.from;
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.logTo != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logTo.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.to;
                                    }

                                    if (connectorConfiguration.connectorInfo.logText != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logText.ToUpperInvariant(), SqlDbType.NVarChar).Value = messageOutResult.message;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageType != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logMessageType.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.messageType;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageId != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logMessageId.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.messageId;
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.logStatusCode != "") {
                                        // The status code column is bound as Int, like the message
                                        // parts column below.
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logStatusCode.ToUpperInvariant(), SqlDbType.Int).Value = messageOutResult.statusCode;
                                    }

                                    if (connectorConfiguration.connectorInfo.logGateway != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logGateway.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.gatewayName;
                                    }

                                    if (connectorConfiguration.connectorInfo.logPdu != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logPdu.ToUpperInvariant(), SqlDbType.NVarChar).Value = messageOutResult.pdu;
                                    }

                                    if (connectorConfiguration.connectorInfo.logStatusText != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logStatusText.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.statusText;
                                    }

                                    if (connectorConfiguration.connectorInfo.logErrorCode != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logErrorCode.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.errorCode;
                                    }

                                    if (connectorConfiguration.connectorInfo.logErrorText != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logErrorText.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.errorText;
                                    }

                                    if (connectorConfiguration.connectorInfo.logUserId != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logUserId.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.userId;
                                    }

                                    if (connectorConfiguration.connectorInfo.logUserInfo != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logUserInfo.ToUpperInvariant(), SqlDbType.NVarChar).Value = messageOutResult.userInfo;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageGuid != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logMessageGuid.ToUpperInvariant(), SqlDbType.NVarChar).Value = messageOutResult.messageGuid;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageInfo != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logMessageInfo.ToUpperInvariant(), SqlDbType.NVarChar).Value = messageOutResult.messageInfo;
                                    }

                                    if (connectorConfiguration.connectorInfo.logConnector != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logConnector.ToUpperInvariant(), SqlDbType.NVarChar).Value = messageOutResult.connectorName;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageParts != "") {
                                        // Convert.ToInt32 throws for a value it cannot convert,
                                        // and that exception fails the whole batch.
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logMessageParts.ToUpperInvariant(), SqlDbType.Int).Value = Convert.ToInt32(messageOutResult.messageParts);
                                    }

                                    // Only statements that report a positive row count add to the
                                    // written total.
                                    recordsAffected = sqlCommand.ExecuteNonQuery();

                                    if (recordsAffected > 0) {
                                        multipleDeliveryRecordsAdded++;
                                    }
                                }
                            }

                            // Commit comes before RemoveRange, so entries leave the list only
                            // after the database has accepted the batch.
                            sqlTransaction.Commit();

                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) written", multipleDeliveryRecordsAdded));

                            databaseMessageOutResultList.RemoveRange(0, recordCount);
                        }
                        catch (Exception e) {
                            // Stops further batches in this flush; batches committed earlier stay
                            // written and removed.
                            errorFlag = true;

                            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);

                            // With retry on, the batch is rolled back and the whole list kept, so
                            // the next flush writes the same results again. With retry off, the
                            // entire list is replaced, including results beyond this batch, and
                            // the transaction is only disposed by the using block without a
                            // commit.
                            if (connectorConfiguration.connectorInfo.messageLogRetryOnError) {
                                try {                                    
                                    sqlTransaction.Rollback();
                                }
                                catch (Exception rollback) {
                                    PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                                }
                            }
                            else {
                                // The discard is reported only if something was still queued.
                                if (databaseMessageOutResultList.Count > 0) {
                                    databaseMessageOutResultList = new ArrayList();

                                    PostEventLog(DateTime.Now, EventError, 
                                        "SQL Database error, some received messages could not be written to the MessageLog table and are removed.", "");
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, 
                                        "SQL Database error, some received messages could not be written to the MessageLog table and are removed.");
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            // Errors outside a batch transaction, such as a failing Open, end the flush here and
            // leave the list untouched whatever the retry setting, so the next flush tries again.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        return status;
    }

    /// <summary>
    /// Applies queued status changes to existing MessageLog rows in batches. With index and send
    /// time columns configured, each change first looks up the newest log row for its message id
    /// and updates by that index; otherwise it updates by message id directly. Changes whose lookup
    /// finds no row are skipped but still removed when the batch commits.
    /// </summary>
    private bool UpdateSmsOutResulSqlServerRecordList()
    {
        bool status = false;

        try {
            PluginThread.MessageOutResultInfo messageOutResult;

            // Retrieve and remove a record from the queue

            long logIndex                 = 0;

            int recordsAffected           = -1; 
            // Counts lookups that returned a row; the trace shows it next to the number of updated
            // rows.
            int recordsFound              = 0;
            int multipleDeliveryRecordsAdded = 0; 

            int n = 0; 
            int recordCount = 0;
            
            bool errorFlag    = false;

            // An empty update statement means no message id column is configured; the loop then
            // never runs and the list is trimmed only by the 30000 cap in
            // SendAvailableMessagesToDatabase.
            while(!errorFlag && (updateLogSQLCommandString != "" && databaseMessageOutStatusUpdateList.Count > 0)) {
                recordCount = databaseMessageOutStatusUpdateList.Count;

                // Example: 75 pending changes with a batch size of 50 are applied as 50 and then
                // 25.
                if (recordCount > connectorConfiguration.connectorInfo.maximumBatchSize) {
                    recordCount = (int)connectorConfiguration.connectorInfo.maximumBatchSize;
                }

                SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

                SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("Microsoft SQL Server: Update message status of {0} records in the MessageLog table", recordCount));

                using (SqlConnection mySqlConnection = new SqlConnection(connectorConfiguration.connectorInfo.connectionString)) {
                    mySqlConnection.Open();

                    using (SqlTransaction sqlTransaction = mySqlConnection.BeginTransaction()) {
                        // Both statements are traced once per batch, not once per row.
                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, selectForUpdateLogSQLCommandString);
                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, updateLogSQLCommandString);
                        
                        try {
                            // One command is reused for the lookup and the update, switching
                            // CommandText and parameters between them.
                            using (SqlCommand sqlCommand = new SqlCommand("", mySqlConnection, sqlTransaction)) {
                                for (n = 0; n < recordCount; n++) {
                                    messageOutResult = (PluginThread.MessageOutResultInfo)databaseMessageOutStatusUpdateList[n];
                                    
                                    // Check if we can find the message to be updated if we have logIndex and sendTime

                                    if ((connectorConfiguration.connectorInfo.logIndex != "") && 
                                        (connectorConfiguration.connectorInfo.logSendTime != ""))
                                    {
                                        // -1 marks "not found". A lookup with no row, or with a
                                        // NULL index, leaves -1 and this change is skipped. When
                                        // the lookup is not configured, logIndex keeps its
                                        // starting value 0, so the update below runs for every
                                        // change and matches by message id.
                                        logIndex = -1;

                                        sqlCommand.CommandText = selectForUpdateLogSQLCommandString;
                                        sqlCommand.Parameters.Clear();
                                        
                                        if (connectorConfiguration.connectorInfo.logMessageId != "") {
                                            sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logMessageId.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.messageId;
                                        }

                                        // Only the first row is read. The lookup orders by send
                                        // time descending, so when several log rows share a
                                        // message id, the newest one is updated.
                                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader()) {
                                            if (sqlDataReader.HasRows) {
                                                sqlDataReader.Read();
                                                recordsFound++;

                                                if (!sqlDataReader.IsDBNull(0)) {
                                                    logIndex = Convert.ToInt64(sqlDataReader[0]);
                                                }
                                            }
                                        }
                                    }

                                    // The update runs for a found index or when no lookup is used.
                                    if (logIndex != -1) {
                                        sqlCommand.CommandText = updateLogSQLCommandString;
                                        sqlCommand.Parameters.Clear();
                                        
                                        if (connectorConfiguration.connectorInfo.logStatusCode != "") {
                                            sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logStatusCode.ToUpperInvariant(), SqlDbType.Int).Value = messageOutResult.statusCode;
                                        }

                                        if (connectorConfiguration.connectorInfo.logStatusText != "") {
                                            sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logStatusText.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.statusText;
                                        }

                                        if (connectorConfiguration.connectorInfo.logErrorCode != "") {
                                            sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logErrorCode.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.errorCode;
                                        }

                                        if (connectorConfiguration.connectorInfo.logErrorText != "") {
                                            sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logErrorText.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.errorText;
                                        }
                                        
                                        if (connectorConfiguration.connectorInfo.logReceiveTime != "") {
                                            // A receive time equal to DateTime.MaxValue or not
                                            // after 1900 is stored as NULL instead of a date.
                                            if ((messageOutResult.receiveTime != DateTime.MaxValue) && (messageOutResult.receiveTime.Year > 1900)) {
                                                sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logReceiveTime.ToUpperInvariant(), SqlDbType.DateTime).Value = messageOutResult.receiveTime;
                                            }
                                            else {
                                                sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logReceiveTime.ToUpperInvariant(), SqlDbType.DateTime).Value = DBNull.Value;
                                            }
                                        }

                                        // The WHERE value matches the choice made by
                                        // BuildUpdateLogCommandString: the looked-up index when
                                        // index and send time columns exist, otherwise the message
                                        // id.
                                        if ((connectorConfiguration.connectorInfo.logIndex != "") && 
                                            (connectorConfiguration.connectorInfo.logSendTime != ""))
                                        {
                                            sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logIndex.ToUpperInvariant(), SqlDbType.Int).Value = logIndex;
                                        }
                                        else if (connectorConfiguration.connectorInfo.logMessageId != "") {
                                            sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.logMessageId.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageOutResult.messageId;
                                        }
                            
                                        // A message id that matches several rows updates all of
                                        // them but adds only 1 to the counter.
                                        recordsAffected = sqlCommand.ExecuteNonQuery();

                                        if (recordsAffected > 0) {
                                            multipleDeliveryRecordsAdded++;
                                        }
                                    }
                                }
                            }

                            // All updates of the batch become visible together at commit.
                            sqlTransaction.Commit();

                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) found", recordsFound));
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) updated", multipleDeliveryRecordsAdded));

                            // Changes that were skipped for lack of a row are removed together
                            // with the applied ones, so they are not retried.
                            databaseMessageOutStatusUpdateList.RemoveRange(0, recordCount);
                        }
                        catch (Exception e) {
                            errorFlag = true;

                            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);

                            // logMessageRetryOnError decides here too: roll back and keep
                            // everything for the next flush, or drop the whole list of pending
                            // changes.
                            if (connectorConfiguration.connectorInfo.messageLogRetryOnError) {
                                try {
                                    sqlTransaction.Rollback();
                                }
                                catch (Exception rollback) {
                                    PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                                }
                            }
                            else {
                                if (databaseMessageOutStatusUpdateList.Count > 0) {
                                    databaseMessageOutStatusUpdateList = new ArrayList();

                                    PostEventLog(DateTime.Now, EventError, 
                                        "SQL Database error, the status of some messages could not be updated in the MessageLog.", "");
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, 
                                        "SQL Database error, the status of some messages could not be updated in the MessageLog.");
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        return status;
    }

    /// <summary>
    /// OLE DB version of the log insert, with the same batching, commit-then-remove order and retry
    /// rules as the SqlClient writer. Parameters are positional and must follow the column order of
    /// BuildLogCommandString.
    /// </summary>
    private bool WriteSmsOutResultOleDbRecordList()
    {
        bool status = false;

        
        try {
            PluginThread.MessageOutResultInfo messageOutResult;

            // Retrieve and remove a record from the queue

            int recordsAffected              = -1;
            int multipleDeliveryRecordsAdded = 0;

            int n = 0;
            int recordCount = 0;

            bool errorFlag    = false;

            // Batches continue until the list is empty or one fails.
            while(!errorFlag && (databaseMessageOutResultList.Count > 0)) {
                recordCount = databaseMessageOutResultList.Count;

                // Each batch holds at most maximumBatchSize results.
                if (recordCount > connectorConfiguration.connectorInfo.maximumBatchSize) {
                    recordCount = (int)connectorConfiguration.connectorInfo.maximumBatchSize;
                }

                SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

                SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("OLE DB: Add {0} records to the MessageLog table", recordCount));

                using (OleDbConnection myOleDbConnection = new OleDbConnection(connectorConfiguration.connectorInfo.connectionString)) {
                    myOleDbConnection.Open();

                    using (OleDbTransaction oleDbTransaction = myOleDbConnection.BeginTransaction()) {
                        try {
                            // One command per batch; parameters are rebuilt for every row.
                            using (OleDbCommand oleDbCommand = new OleDbCommand(logSQLCommandString, myOleDbConnection, oleDbTransaction)) {
                                SaveTraceLogLine(ThreadBase.TraceLogType.Send, oleDbCommand.CommandText);
                                    
                                for (n = 0; n < recordCount; n++) {
                                    messageOutResult = (PluginThread.MessageOutResultInfo)databaseMessageOutResultList[n];

                                    oleDbCommand.Parameters.Clear();

                                    // The order is send time, from, to, text, type, id, status
                                    // code, gateway, PDU, status text, error code, error text,
                                    // user id, user info, GUID, message info, connector, parts,
                                    // the same as the columns and '?' markers in
                                    // BuildLogCommandString. Changing one side without the other
                                    // shifts every later value into the wrong column.
                                    if (connectorConfiguration.connectorInfo.logSendTime != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.Date).Value = messageOutResult.sendTime;
                                    }

                                    if (connectorConfiguration.connectorInfo.logFrom != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageOutResult.from;
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.logTo != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageOutResult.to;
                                    }

                                    if (connectorConfiguration.connectorInfo.logText != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar).Value = messageOutResult.message;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageType != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageOutResult.messageType;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageId != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar, 80).Value = messageOutResult.messageId;
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.logStatusCode != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.Integer).Value = messageOutResult.statusCode;
                                    }

                                    if (connectorConfiguration.connectorInfo.logGateway != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar, 80).Value = messageOutResult.gatewayName;
                                    }

                                    if (connectorConfiguration.connectorInfo.logPdu != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar).Value = messageOutResult.pdu;
                                    }

                                    if (connectorConfiguration.connectorInfo.logStatusText != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar, 80).Value = messageOutResult.statusText;
                                    }

                                    if (connectorConfiguration.connectorInfo.logErrorCode != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar, 80).Value = messageOutResult.errorCode;
                                    }

                                    if (connectorConfiguration.connectorInfo.logErrorText != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar, 80).Value = messageOutResult.errorText;
                                    }

                                    if (connectorConfiguration.connectorInfo.logUserId != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar, 80).Value = messageOutResult.userId;
                                    }

                                    if (connectorConfiguration.connectorInfo.logUserInfo != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar).Value = messageOutResult.userInfo;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageGuid != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar).Value = messageOutResult.messageGuid;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageInfo != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar).Value = messageOutResult.messageInfo;
                                    }

                                    if (connectorConfiguration.connectorInfo.logConnector != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.VarWChar).Value = messageOutResult.connectorName;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageParts != "") {
                                        oleDbCommand.Parameters.Add("", OleDbType.Integer).Value = Convert.ToInt32(messageOutResult.messageParts);
                                    }

                                    // Statements with a positive row count add to the written
                                    // total.
                                    recordsAffected = oleDbCommand.ExecuteNonQuery();

                                    if (recordsAffected > 0) {
                                        multipleDeliveryRecordsAdded++;
                                    }
                                }
                            }

                            // The batch is committed before its entries leave the list.
                            oleDbTransaction.Commit();

                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) written", multipleDeliveryRecordsAdded));

                            // Removes exactly the committed batch from the front.
                            databaseMessageOutResultList.RemoveRange(0, recordCount);
                        }
                        catch (Exception e) {
                            // A failed batch stops this flush; earlier batches stay written.
                            errorFlag = true;

                            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);

                            // With retry on, roll back and keep the list; otherwise the whole list
                            // is dropped and reported.
                            if (connectorConfiguration.connectorInfo.messageLogRetryOnError) {
                                try {                                    
                                    oleDbTransaction.Rollback();
                                }
                                catch (Exception rollback) {
                                    PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                                }
                            }
                            else {
                                if (databaseMessageOutResultList.Count > 0) {
                                    databaseMessageOutResultList = new ArrayList();

                                    PostEventLog(DateTime.Now, EventError, 
                                        "SQL Database error, some received messages could not be written to the MessageLog table and are removed.", "");
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General,
                                        "SQL Database error, some received messages could not be written to the MessageLog table and are removed.");
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            // Connection failures leave the list untouched for the next flush.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        return status;
    }

    /// <summary>
    /// OLE DB version of the status update. It uses the same lookup-then-update flow, skip rule and
    /// retry handling as the SqlClient method, with positional parameters in the builders' order.
    /// </summary>
    private bool UpdateSmsOutResulOleDbRecordList()
    {
        bool status = false;

        try {
            PluginThread.MessageOutResultInfo messageOutResult;

            // Retrieve and remove a record from the queue

            long logIndex                 = 0;

            int recordsAffected           = -1; 
            int recordsFound              = 0;
            int multipleDeliveryRecordsAdded = 0; 

            int n = 0; 
            int recordCount = 0;
            
            bool errorFlag    = false;

            // Runs only when an update statement exists and changes are pending.
            while(!errorFlag && (updateLogSQLCommandString != "" && databaseMessageOutStatusUpdateList.Count > 0)) {
                recordCount = databaseMessageOutStatusUpdateList.Count;

                // Batch size is capped by maximumBatchSize.
                if (recordCount > connectorConfiguration.connectorInfo.maximumBatchSize) {
                    recordCount = (int)connectorConfiguration.connectorInfo.maximumBatchSize;
                }

                SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

                SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("OLE DB: Update message status of {0} records in the MessageLog table", recordCount));

                using (OleDbConnection myOleDbConnection = new OleDbConnection(connectorConfiguration.connectorInfo.connectionString)) {
                    myOleDbConnection.Open();

                    using (OleDbTransaction oleDbTransaction = myOleDbConnection.BeginTransaction()) {
                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, selectForUpdateLogSQLCommandString);
                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, updateLogSQLCommandString);
                        
                        try {
                            // One command is reused for lookup and update.
                            using (OleDbCommand oleDbCommand = new OleDbCommand("", myOleDbConnection, oleDbTransaction)) {
                                for (n = 0; n < recordCount; n++) {
                                    messageOutResult = (PluginThread.MessageOutResultInfo)databaseMessageOutStatusUpdateList[n];
                                    
                                    // Check if we can find the message to be updated if we have logIndex and sendTime

                                    if ((connectorConfiguration.connectorInfo.logIndex != "") && 
                                        (connectorConfiguration.connectorInfo.logSendTime != ""))
                                    {
                                        // -1 marks a missing row; without a configured lookup the
                                        // variable stays at its starting value 0 and every change
                                        // is applied by message id.
                                        logIndex = -1;

                                        oleDbCommand.CommandText = selectForUpdateLogSQLCommandString;
                                        oleDbCommand.Parameters.Clear();
                                        
                                        if (connectorConfiguration.connectorInfo.logMessageId != "") {
                                            // The single '?' of the lookup is the message id.
                                            oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageOutResult.messageId;
                                        }

                                        // Only the first, newest row of the lookup is used.
                                        using (OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader()) {
                                            if (oleDbDataReader.HasRows) {
                                                oleDbDataReader.Read();
                                                recordsFound++;

                                                if (!oleDbDataReader.IsDBNull(0)) {
                                                    logIndex = Convert.ToInt64(oleDbDataReader[0]);
                                                }
                                            }
                                        }
                                    }

                                    // Changes with a found index, or without a lookup, are
                                    // written.
                                    if (logIndex != -1) {
                                        oleDbCommand.CommandText = updateLogSQLCommandString;
                                        oleDbCommand.Parameters.Clear();
                                        
                                        // SET values are added in the order status code, status
                                        // text, error code, error text, receive time, as the
                                        // builder lists them.
                                        if (connectorConfiguration.connectorInfo.logStatusCode != "") {
                                            oleDbCommand.Parameters.Add("?", OleDbType.Integer).Value = messageOutResult.statusCode;
                                        }

                                        if (connectorConfiguration.connectorInfo.logStatusText != "") {
                                            oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageOutResult.statusText;
                                        }

                                        if (connectorConfiguration.connectorInfo.logErrorCode != "") {
                                            oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageOutResult.errorCode;
                                        }

                                        if (connectorConfiguration.connectorInfo.logErrorText != "") {
                                            oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageOutResult.errorText;
                                        }
                                        
                                        if (connectorConfiguration.connectorInfo.logReceiveTime != "") {
                                            // Here only DateTime.MaxValue becomes NULL; any other
                                            // receive time is bound as it is.
                                            if (messageOutResult.receiveTime != DateTime.MaxValue) {
                                                oleDbCommand.Parameters.Add("?", OleDbType.Date).Value = messageOutResult.receiveTime;
                                            }
                                            else {
                                                oleDbCommand.Parameters.Add("?", OleDbType.Date).Value = DBNull.Value;
                                            }
                                        }
                                        
                                        // The last '?' is the WHERE value: the found index or the
                                        // message id, matching the builder.
                                        if ((connectorConfiguration.connectorInfo.logIndex != "") && 
                                            (connectorConfiguration.connectorInfo.logSendTime != ""))
                                        {
                                            oleDbCommand.Parameters.Add("?", OleDbType.Integer).Value = logIndex;
                                        }
                                        else if (connectorConfiguration.connectorInfo.logMessageId != "") {
                                            oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageOutResult.messageId;
                                        }

                                        // Statements that changed at least one row are counted.
                                        recordsAffected = oleDbCommand.ExecuteNonQuery();

                                        if (recordsAffected > 0) {
                                            multipleDeliveryRecordsAdded++;
                                        }
                                    }
                                }
                            }

                            // Commit precedes removal from the list.
                            oleDbTransaction.Commit();

                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) found", recordsFound));
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) updated", multipleDeliveryRecordsAdded));

                            // Skipped and applied changes leave the list together.
                            databaseMessageOutStatusUpdateList.RemoveRange(0, recordCount);
                        }
                        catch (Exception e) {
                            errorFlag = true;

                            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);

                            // Retry keeps the list after a rollback; without retry the list is
                            // dropped.
                            if (connectorConfiguration.connectorInfo.messageLogRetryOnError) {
                                try {
                                    oleDbTransaction.Rollback();
                                }
                                catch (Exception rollback) {
                                    PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                                }
                            }
                            else {
                                if (databaseMessageOutStatusUpdateList.Count > 0) {
                                    databaseMessageOutStatusUpdateList = new ArrayList();

                                    PostEventLog(DateTime.Now, EventError, 
                                        "SQL Database error, the status of some messages could not be updated in the MessageLog.", "");
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, 
                                        "SQL Database error, the status of some messages could not be updated in the MessageLog.");
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            // Errors before a transaction keep the list for the next flush.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        return status;
    }

    /// <summary>
    /// ODBC version of the log insert, with the same batching, commit and retry behaviour;
    /// parameters are positional '?' markers in BuildLogCommandString order.
    /// </summary>
    private bool WriteSmsOutResultOdbcRecordList()
    {
        bool status = false;

        try {
            PluginThread.MessageOutResultInfo messageOutResult;

            // Retrieve and remove a record from the queue

            int recordsAffected              = -1;
            int multipleDeliveryRecordsAdded = 0;

            int n = 0;
            int recordCount = 0;

            bool errorFlag    = false;

            // Batches continue until the list is empty or a batch fails.
            while(!errorFlag && (databaseMessageOutResultList.Count > 0)) {
                recordCount = databaseMessageOutResultList.Count;

                // Example: 30 queued results with batch size 50 are written as one batch of 30.
                if (recordCount > connectorConfiguration.connectorInfo.maximumBatchSize) {
                    recordCount = (int)connectorConfiguration.connectorInfo.maximumBatchSize;
                }

                SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

                SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("ODBC: Add {0} records to the MessageLog table", recordCount));

                using (OdbcConnection myOdbcConnection = new OdbcConnection(connectorConfiguration.connectorInfo.connectionString)) {
                    myOdbcConnection.Open();

                    using (OdbcTransaction odbcTransaction = myOdbcConnection.BeginTransaction()) {
                        try {
                            // The command text is shared by all rows of the batch.
                            using (OdbcCommand odbcCommand = new OdbcCommand(logSQLCommandString, myOdbcConnection, odbcTransaction)) {
                                SaveTraceLogLine(ThreadBase.TraceLogType.Send, odbcCommand.CommandText);
                                    
                                for (n = 0; n < recordCount; n++) {
                                    messageOutResult = (PluginThread.MessageOutResultInfo)databaseMessageOutResultList[n];

                                    // Parameters are rebuilt for every row.
                                    odbcCommand.Parameters.Clear();

                                    // Same positional order as the OLE DB writer: send time first,
                                    // message parts last.
                                    if (connectorConfiguration.connectorInfo.logSendTime != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.DateTime).Value = messageOutResult.sendTime;
                                    }

                                    if (connectorConfiguration.connectorInfo.logFrom != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.from;
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.logTo != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.to;
                                    }

                                    if (connectorConfiguration.connectorInfo.logText != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar).Value = messageOutResult.message;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageType != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.messageType;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageId != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.messageId;
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.logStatusCode != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.Int).Value = messageOutResult.statusCode;
                                    }

                                    if (connectorConfiguration.connectorInfo.logGateway != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.gatewayName;
                                    }

                                    if (connectorConfiguration.connectorInfo.logPdu != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar).Value = messageOutResult.pdu;
                                    }

                                    if (connectorConfiguration.connectorInfo.logStatusText != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.statusText;
                                    }

                                    if (connectorConfiguration.connectorInfo.logErrorCode != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.errorCode;
                                    }

                                    if (connectorConfiguration.connectorInfo.logErrorText != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.errorText;
                                    }

                                    if (connectorConfiguration.connectorInfo.logUserId != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.userId;
                                    }

                                    if (connectorConfiguration.connectorInfo.logUserInfo != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar).Value = messageOutResult.userInfo;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageGuid != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar).Value = messageOutResult.messageGuid;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageInfo != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar).Value = messageOutResult.messageInfo;
                                    }

                                    if (connectorConfiguration.connectorInfo.logConnector != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar).Value = messageOutResult.connectorName;
                                    }

                                    if (connectorConfiguration.connectorInfo.logMessageParts != "") {
                                        // A parts value that Convert.ToInt32 cannot convert fails
                                        // the batch.
                                        odbcCommand.Parameters.Add("?", OdbcType.Int).Value = Convert.ToInt32(messageOutResult.messageParts);
                                    }

                                    // A positive row count adds to the written total.
                                    recordsAffected = odbcCommand.ExecuteNonQuery();

                                    if (recordsAffected > 0) {
                                        multipleDeliveryRecordsAdded++;
                                    }
                                }
                            }

                            // Commit first, then removal from the list.
                            odbcTransaction.Commit();

                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) written", multipleDeliveryRecordsAdded));

                            // Only the committed batch is removed.
                            databaseMessageOutResultList.RemoveRange(0, recordCount);
                        }
                        catch (Exception e) {
                            // A failure stops further batches in this flush.
                            errorFlag = true;

                            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);

                            // With retry on, the list is kept after the rollback; otherwise it is
                            // dropped and reported.
                            if (connectorConfiguration.connectorInfo.messageLogRetryOnError) {
                                try { 
                                    odbcTransaction.Rollback();
                                }
                                catch (Exception rollback) {
                                    PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                                }
                            }
                            else {
                                if (databaseMessageOutResultList.Count > 0) {
                                    databaseMessageOutResultList = new ArrayList();

                                    PostEventLog(DateTime.Now, EventError, 
                                        "SQL Database error, some received messages could not be written to the MessageLog table and are removed.", "");
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General,
                                        "SQL Database error, some received messages could not be written to the MessageLog table and are removed.");
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            // Failures before a transaction keep the list.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        return status;
    }

    /// <summary>
    /// ODBC version of the status update, matching the OLE DB method step for step with ODBC
    /// parameter types.
    /// </summary>
    private bool UpdateSmsOutResulOdbcRecordList()
    {
        bool status = false;

        try {
            PluginThread.MessageOutResultInfo messageOutResult;

            // Retrieve and remove a record from the queue

            long logIndex                 = 0;

            int recordsAffected           = -1; 
            int recordsFound              = 0;
            int multipleDeliveryRecordsAdded = 0; 

            int n = 0; 
            int recordCount = 0;
            
            bool errorFlag    = false;

            // An empty update text or an empty list ends the loop at once.
            while(!errorFlag && (updateLogSQLCommandString != "" && databaseMessageOutStatusUpdateList.Count > 0)) {
                recordCount = databaseMessageOutStatusUpdateList.Count;

                if (recordCount > connectorConfiguration.connectorInfo.maximumBatchSize) {
                    recordCount = (int)connectorConfiguration.connectorInfo.maximumBatchSize;
                }

                SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");

                SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("ODBC: Update message status of {0} records in the MessageLog table", recordCount));

                using (OdbcConnection myOdbcConnection = new OdbcConnection(connectorConfiguration.connectorInfo.connectionString)) {
                    myOdbcConnection.Open();

                    using (OdbcTransaction odbcTransaction = myOdbcConnection.BeginTransaction()) {
                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, selectForUpdateLogSQLCommandString);
                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, updateLogSQLCommandString);
                        
                        try {
                            // The command switches between the lookup and the update for every
                            // change.
                            using (OdbcCommand odbcCommand = new OdbcCommand("", myOdbcConnection, odbcTransaction)) {
                                for (n = 0; n < recordCount; n++) {
                                    messageOutResult = (PluginThread.MessageOutResultInfo)databaseMessageOutStatusUpdateList[n];
                                    
                                    // Check if we can find the message to be updated if we have logIndex and sendTime

                                    if ((connectorConfiguration.connectorInfo.logIndex != "") && 
                                        (connectorConfiguration.connectorInfo.logSendTime != ""))
                                    {
                                        // -1 stands for not found; without a lookup the value
                                        // stays 0 and every change is applied.
                                        logIndex = -1;

                                        odbcCommand.CommandText = selectForUpdateLogSQLCommandString;
                                        odbcCommand.Parameters.Clear();
                                        
                                        if (connectorConfiguration.connectorInfo.logMessageId != "") {
                                            odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.messageId;
                                        }

                                        // The newest row by send time supplies the index, and only
                                        // the first row is read.
                                        using (OdbcDataReader odbcDataReader = odbcCommand.ExecuteReader()) {
                                            if (odbcDataReader.HasRows) {
                                                odbcDataReader.Read();
                                                recordsFound++;

                                                if (!odbcDataReader.IsDBNull(0)) {
                                                    logIndex = Convert.ToInt64(odbcDataReader[0]);
                                                }
                                            }
                                        }
                                    }

                                    // Changes whose lookup failed are skipped.
                                    if (logIndex != -1) {
                                        odbcCommand.CommandText = updateLogSQLCommandString;
                                        odbcCommand.Parameters.Clear();
                                        
                                        if (connectorConfiguration.connectorInfo.logStatusCode != "") {
                                            odbcCommand.Parameters.Add("?", OdbcType.Int).Value = messageOutResult.statusCode;
                                        }

                                        if (connectorConfiguration.connectorInfo.logStatusText != "") {
                                            odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.statusText;
                                        }

                                        if (connectorConfiguration.connectorInfo.logErrorCode != "") {
                                            odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.errorCode;
                                        }

                                        if (connectorConfiguration.connectorInfo.logErrorText != "") {
                                            odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.errorText;
                                        }
                                        
                                        if (connectorConfiguration.connectorInfo.logReceiveTime != "") {
                                            // DateTime.MaxValue becomes NULL; other receive times
                                            // are bound unchanged.
                                            if (messageOutResult.receiveTime != DateTime.MaxValue) {
                                                odbcCommand.Parameters.Add("?", OdbcType.DateTime).Value = messageOutResult.receiveTime;
                                            }
                                            else {
                                                odbcCommand.Parameters.Add("?", OdbcType.DateTime).Value = DBNull.Value;
                                            }
                                        }
                                        
                                        // The WHERE parameter comes last: the index or the message
                                        // id, as the builder chose.
                                        if ((connectorConfiguration.connectorInfo.logIndex != "") && 
                                            (connectorConfiguration.connectorInfo.logSendTime != ""))
                                        {
                                            odbcCommand.Parameters.Add("?", OdbcType.Int).Value = logIndex;
                                        }
                                        else if (connectorConfiguration.connectorInfo.logMessageId != "") {
                                            odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageOutResult.messageId;
                                        }

                                        // The result only drives the trace counter.
                                        recordsAffected = odbcCommand.ExecuteNonQuery();

                                        if (recordsAffected > 0) {
                                            multipleDeliveryRecordsAdded++;
                                        }
                                    }
                                }
                            }

                            // Commit before removal keeps unwritten changes in the list when the
                            // commit fails.
                            odbcTransaction.Commit();

                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) found", recordsFound));
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) updated", multipleDeliveryRecordsAdded));

                            // Applied and skipped changes of the batch leave the list.
                            databaseMessageOutStatusUpdateList.RemoveRange(0, recordCount);
                        }
                        catch (Exception e) {
                            errorFlag = true;

                            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);

                            // Retry setting: roll back and keep the list, or drop every pending
                            // change.
                            if (connectorConfiguration.connectorInfo.messageLogRetryOnError) {
                                try {
                                    odbcTransaction.Rollback();
                                }
                                catch (Exception rollback) {
                                    PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                                }
                            }
                            else {
                                if (databaseMessageOutStatusUpdateList.Count > 0) {
                                    databaseMessageOutStatusUpdateList = new ArrayList();

                                    PostEventLog(DateTime.Now, EventError, 
                                        "SQL Database error, the status of some messages could not be updated in the MessageLog.", "");
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, 
                                        "SQL Database error, the status of some messages could not be updated in the MessageLog.");
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        return status;
    }

    /// <summary>
    /// Sends the received-message list to the MessageIn writer for the configured provider;
    /// anything other than OleDb and ODBC goes to SqlClient.
    /// </summary>
    private void WriteSmsInDatabaseRecordList()
    {
        if (connectorConfiguration.connectorInfo.databaseType == DatabaseType.OleDb) {
            WriteSmsInOleDbRecordList();
        }
        else {
            if (connectorConfiguration.connectorInfo.databaseType == DatabaseType.ODBC) {
                WriteSmsInOdbcRecordList();
            }
            else {
                WriteSmsInSqlServerRecordList();
            }
        }
    }

    /// <summary>
    /// Inserts queued received messages into MessageIn in batches of at most maximumBatchSize, one
    /// connection and transaction per batch, removing entries only after their batch commits. On
    /// failure, messageInRetryOnError (separate from the log retry flag) decides whether the list
    /// is kept for the next flush or dropped.
    /// </summary>
    private bool WriteSmsInSqlServerRecordList()
    {
        bool status = false;

        try {
            PluginThread.MessageInInfo  messageIn;

                // Retrieve and remove a record from the queue

            int recordsAffected     = 1;
            // Number of inserts that reported at least one row, shown in the trace.
            int writtenMessages     = 0;

            int n = 0;
            int recordCount = 0;

            bool errorFlag    = false;

            // Batches continue until the list is empty or a batch fails.
            while (!errorFlag && (databaseMessageInList.Count > 0)) {
                recordCount = databaseMessageInList.Count;

                // Example: 130 received messages with batch size 50 are inserted as 50, 50 and 30.
                if (recordCount > connectorConfiguration.connectorInfo.maximumBatchSize) {
                    recordCount = (int)connectorConfiguration.connectorInfo.maximumBatchSize;
                }

                SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");
                
                SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("Microsoft SQL Server: Add {0} records to the MessageIn table", recordCount));

                using (SqlConnection mySqlConnection = new SqlConnection(connectorConfiguration.connectorInfo.connectionString)) {
                    mySqlConnection.Open();

                    using (SqlTransaction sqlTransaction = mySqlConnection.BeginTransaction()) {
                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, messageInSQLCommandString);

                        try {
                            // One INSERT text for the whole batch; parameters are replaced per
                            // message.
                            using (SqlCommand sqlCommand = new SqlCommand(messageInSQLCommandString, mySqlConnection, sqlTransaction)) {
                                for (n = 0; n < recordCount; n++) {
                                    messageIn = (PluginThread.MessageInInfo)databaseMessageInList[n];
                                    
                                    // Cleared per message, so no value carries over from the
                                    // previous one.
                                    sqlCommand.Parameters.Clear();

                                    if (connectorConfiguration.connectorInfo.smsInSendTime != "") {
                                        // Dates before 1900, such as an unset default, are
                                        // replaced with the current time, because
                                        // SqlDbType.DateTime cannot hold years before 1753; the
                                        // new value is stored back into the message.
                                        if (messageIn.sendTime.Year < 1900) {
                                            messageIn.sendTime = DateTime.Now;
                                        }
                                        
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInSendTime.ToUpperInvariant(), SqlDbType.DateTime).Value = messageIn.sendTime;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInReceiveTime != "") {
                                        // The receive time gets the same replacement for the same
                                        // reason.
                                        if (messageIn.receiveTime.Year < 1900) {
                                            messageIn.receiveTime = DateTime.Now;
                                        }
                                        
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInReceiveTime.ToUpperInvariant(), SqlDbType.DateTime).Value = messageIn.receiveTime;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInFrom != "") {
                                        // Addresses, SMSC, gateway, type and user id are bound as
                                        // NVarChar with length 80; message text and PDU are bound
                                        // without a length.
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInFrom.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageIn.from;
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.smsInTo != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInTo.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageIn.to;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInSmsC != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInSmsC.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageIn.smsc;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInText != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInText.ToUpperInvariant(), SqlDbType.NVarChar).Value = messageIn.message;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInGateway != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInGateway.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageIn.gatewayName;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInMessageType != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInMessageType.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageIn.messageType;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInPdu != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInPdu.ToUpperInvariant(), SqlDbType.NVarChar).Value = messageIn.pdu;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInUserId != "") {
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInUserId.ToUpperInvariant(), SqlDbType.NVarChar, 80).Value = messageIn.userId;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInMessageParts != "") {
                                        // The received parts count is bound as Int.
                                        sqlCommand.Parameters.Add("@" + connectorConfiguration.connectorInfo.smsInMessageParts.ToUpperInvariant(), SqlDbType.Int).Value = messageIn.receivedMessageParts;
                                    }

                                    // Inserts that report a positive row count are counted.
                                    recordsAffected = sqlCommand.ExecuteNonQuery();

                                    if (recordsAffected > 0) {
                                        writtenMessages++;
                                    }
                                }
                            }

                            // The whole batch becomes visible at commit.
                            sqlTransaction.Commit();

                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) written", writtenMessages));

                            // Only the committed batch leaves the front of the list.
                            databaseMessageInList.RemoveRange(0, recordCount);
                        }
                        catch (Exception e) {
                            // A failed batch stops the rest of this flush.
                            errorFlag = true;

                            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);

                            // With retry on, the batch is rolled back and the list kept, so the
                            // same messages are inserted next time; with retry off, all waiting
                            // received messages are dropped and reported.
                            if (connectorConfiguration.connectorInfo.messageInRetryOnError) {
                                try {                                    
                                    sqlTransaction.Rollback();
                                }
                                catch (Exception rollback) {
                                    PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                                }
                            }
                            else {
                                if (databaseMessageInList.Count > 0) {
                                    databaseMessageInList = new ArrayList();

                                    PostEventLog(DateTime.Now, EventError, 
                                        "SQL Database error, some received messages could not be written to the MessageIn table and are removed.", "");
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, 
                                        "SQL Database error, some received messages could not be written to the MessageIn table and are removed.");
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            // Connection errors keep the list untouched for the next flush.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        return status;
    }

    /// <summary>
    /// OLE DB version of the MessageIn insert, with the same batching and retry rules and
    /// positional parameters in BuildMessageInCommandString order.
    /// </summary>
    private bool WriteSmsInOleDbRecordList()
    {
        bool status = false;

        try {
            PluginThread.MessageInInfo  messageIn;

                // Retrieve and remove a record from the queue

            int recordsAffected     = 1;
            int writtenMessages     = 0;

            int n = 0;
            int recordCount = 0;

            bool errorFlag    = false;

            // Batches continue until the list is empty or one fails.
            while (!errorFlag && (databaseMessageInList.Count > 0)) {
                recordCount = databaseMessageInList.Count;

                // Each batch holds at most maximumBatchSize messages.
                if (recordCount > connectorConfiguration.connectorInfo.maximumBatchSize) {
                    recordCount = (int)connectorConfiguration.connectorInfo.maximumBatchSize;
                }

                SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");
                
                // The trace reports the number of messages waiting in the list, which can be
                // larger than the batch being written.
                SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("OLE DB: Add {0} records to the MessageIn table", databaseMessageInList.Count));

                using (OleDbConnection myOleDbConnection = new OleDbConnection(connectorConfiguration.connectorInfo.connectionString)) {
                    myOleDbConnection.Open();

                    using (OleDbTransaction oleDbTransaction = myOleDbConnection.BeginTransaction()) {
                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, messageInSQLCommandString);

                        try {
                            // One command is shared by the batch.
                            using (OleDbCommand oleDbCommand = new OleDbCommand(messageInSQLCommandString, myOleDbConnection, oleDbTransaction)) {
                                for (n = 0; n < recordCount; n++) {
                                    messageIn = (PluginThread.MessageInInfo)databaseMessageInList[n];
                                    
                                    oleDbCommand.Parameters.Clear();

                                    // Order: send time, receive time, from, to, SMSC, text,
                                    // gateway, type, PDU, user id, parts, the same as the
                                    // builder's columns and '?' markers; the times are bound as
                                    // they are.
                                    if (connectorConfiguration.connectorInfo.smsInSendTime != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.Date).Value = messageIn.sendTime;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInReceiveTime != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.Date).Value = messageIn.receiveTime;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInFrom != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageIn.from;
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.smsInTo != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageIn.to;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInSmsC != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageIn.smsc;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInText != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar).Value = messageIn.message;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInGateway != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageIn.gatewayName;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInMessageType != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageIn.messageType;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInPdu != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar).Value = messageIn.pdu;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInUserId != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.VarWChar, 80).Value = messageIn.userId;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInMessageParts != "") {
                                        oleDbCommand.Parameters.Add("?", OleDbType.Integer).Value = messageIn.receivedMessageParts;
                                    }

                                    // A positive row count is counted as written.
                                    recordsAffected = oleDbCommand.ExecuteNonQuery();

                                    if (recordsAffected > 0) {
                                        writtenMessages++;
                                    }
                                }
                            }

                            // Commit comes before removal.
                            oleDbTransaction.Commit();

                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) written", writtenMessages));

                            // Removes the committed batch only.
                            databaseMessageInList.RemoveRange(0, recordCount);
                        }
                        catch (Exception e) {
                            errorFlag = true;

                            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);

                            // messageInRetryOnError keeps the list after rollback; without it the
                            // list is dropped.
                            if (connectorConfiguration.connectorInfo.messageInRetryOnError) {
                                try {                                    
                                    oleDbTransaction.Rollback();
                                }
                                catch (Exception rollback) {
                                    PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                                }
                            }
                            else {
                                if (databaseMessageInList.Count > 0) {
                                    databaseMessageInList = new ArrayList();

                                    PostEventLog(DateTime.Now, EventError, 
                                        "SQL Database error, some received messages could not be written to the MessageIn table and are removed.", "");
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, 
                                        "SQL Database error, some received messages could not be written to the MessageIn table and are removed.");
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            // Errors before a transaction leave the list for the next flush.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        return status;
    }

    // Write sms in ODBC data source
    // Microsoft ODBC

    private bool WriteSmsInOdbcRecordList()
    {
        // ODBC version of the MessageIn insert, batching, committing and retrying like the OLE DB
        // writer with ODBC parameter types.
        bool status = false;

        try {
            PluginThread.MessageInInfo  messageIn;

                // Retrieve and remove a record from the queue

            int recordsAffected     = 1;
            int writtenMessages     = 0;

            int n = 0;
            int recordCount = 0;

            bool errorFlag    = false;

            // Batches continue until the list is empty or one fails.
            while (!errorFlag && (databaseMessageInList.Count > 0)) {
                recordCount = databaseMessageInList.Count;

                if (recordCount > connectorConfiguration.connectorInfo.maximumBatchSize) {
                    recordCount = (int)connectorConfiguration.connectorInfo.maximumBatchSize;
                }

                SaveTraceLogLine(ThreadBase.TraceLogType.NewLine, "");
                
                // Like the OLE DB writer, the trace shows the whole waiting count rather than the
                // batch size.
                SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("ODBC: Add {0} records to the MessageIn table", databaseMessageInList.Count));

                using (OdbcConnection myOdbcConnection = new OdbcConnection(connectorConfiguration.connectorInfo.connectionString)) {
                    myOdbcConnection.Open();

                    using (OdbcTransaction odbcTransaction = myOdbcConnection.BeginTransaction()) {
                        SaveTraceLogLine(ThreadBase.TraceLogType.Send, messageInSQLCommandString);

                        try {
                            // The command text is shared by the batch.
                            using (OdbcCommand odbcCommand = new OdbcCommand(messageInSQLCommandString, myOdbcConnection, odbcTransaction)) {
                                for (n = 0; n < recordCount; n++) {
                                    messageIn = (PluginThread.MessageInInfo)databaseMessageInList[n];
                                    
                                    odbcCommand.Parameters.Clear();

                                    // Positional order matches BuildMessageInCommandString: send
                                    // time first, parts last.
                                    if (connectorConfiguration.connectorInfo.smsInSendTime != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.DateTime).Value = messageIn.sendTime;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInReceiveTime != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.DateTime).Value = messageIn.receiveTime;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInFrom != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageIn.from;
                                    }
                            
                                    if (connectorConfiguration.connectorInfo.smsInTo != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageIn.to;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInSmsC != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageIn.smsc;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInText != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar).Value = messageIn.message;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInGateway != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageIn.gatewayName;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInMessageType != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageIn.messageType;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInPdu != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar).Value = messageIn.pdu;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInUserId != "") {
                                        odbcCommand.Parameters.Add("?", OdbcType.NVarChar, 80).Value = messageIn.userId;
                                    }

                                    if (connectorConfiguration.connectorInfo.smsInMessageParts != "") {
                                        // The parts count is bound as Int.
                                        odbcCommand.Parameters.Add("?", OdbcType.Int).Value = messageIn.receivedMessageParts;
                                    }

                                    recordsAffected = odbcCommand.ExecuteNonQuery();

                                    if (recordsAffected > 0) {
                                        writtenMessages++;
                                    }
                                }
                            }

                            // Committed before the batch leaves the list.
                            odbcTransaction.Commit();

                            SaveTraceLogLine(ThreadBase.TraceLogType.General, String.Format("{0} record(s) written", writtenMessages));

                            // Only the committed batch is removed from the front.
                            databaseMessageInList.RemoveRange(0, recordCount);
                        }
                        catch (Exception e) {
                            errorFlag = true;

                            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);

                            // Retry keeps the list after rollback; otherwise every waiting message
                            // is dropped and reported.
                            if (connectorConfiguration.connectorInfo.messageInRetryOnError) {
                                try {                                    
                                    odbcTransaction.Rollback();
                                }
                                catch (Exception rollback) {
                                    PostEventLog(DateTime.Now, EventError, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message, rollback.ToString());
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General, $"Rollback Exception Type: {rollback.GetType()}, " + rollback.Message);
                                }
                            }
                            else {
                                if (databaseMessageInList.Count > 0) {
                                    databaseMessageInList = new ArrayList();

                                    PostEventLog(DateTime.Now, EventError, 
                                        "SQL Database error, some received messages could not be written to the MessageIn table and are removed.", "");
                                    SaveTraceLogLine(ThreadBase.TraceLogType.General,
                                        "SQL Database error, some received messages could not be written to the MessageIn table and are removed.");
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e) {
            // Connection failures keep the list for the next flush.
            PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
            SaveTraceLogLine(ThreadBase.TraceLogType.General, e.Message);
        }

        return status;
    }

    /// <summary>
    /// True for a non-empty name that does not start with a double quote, meaning the value is read
    /// from that column. Example: 'ToAddr' is a column, while '"Gateway1"' and the empty string are
    /// not.
    /// </summary>
    private bool validDatabaseField(string fieldName)
    {
        bool test = false;

        if (fieldName.Length > 0) {
            if (fieldName[0] != '"') {
                test = true;
            }
        }

        return test;
    }

    /// <summary>
    /// True when the name both starts and ends with a double quote, marking a fixed literal. A lone
    /// '"' passes, because its first and last character are the same quote, and it then yields an
    /// empty literal.
    /// </summary>
    private bool validInsertField(string fieldName)
    {
        bool test = false;

        if (fieldName.Length > 0) {
            if ((fieldName[0] == '"') && (fieldName[fieldName.Length - 1] == '"')) {
                test = true;
            }
        }

        return test;
    }

    /// <summary>
    /// Trim strips every leading and trailing double quote, not just one: '"Gateway1"' gives
    /// Gateway1, and '""x""' gives x.
    /// </summary>
    private string extractInsertField(string fieldName)
    {
        string field = fieldName.Trim(new char [] {'"'});

        return field;
    }

    // --------------------------------------------------------------------------
    // Functions for building SQL command strings
    // --------------------------------------------------------------------------

    public string BuildMessageOutCommandString() 
    {
        // Builds the MessageOut SELECT from the configured column names, taking dialect pieces
        // from sqlFlavor and the parameter style from databaseType. Example: Microsoft flavor,
        // index Id, columns ToAddr and Body, table MessageOut, rows deleted after send and no
        // scheduling gives 'SELECT TOP {0} Id,ToAddr,Body FROM MessageOut ORDER BY Id'.
        string sqlString =  @"SELECT ";

        // The {0} left here is filled with the row limit by the readers.
        if (connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.Microsoft) {
            sqlString += @"TOP {0} ";
        }
        
        // The index column is always selected first, because the readers need it for the removal
        // statement.
        sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutIndex + ",";

        // Only plain column names are selected; quoted literals are applied after reading and
        // never appear in the SQL.
        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutGateway)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutGateway + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutTo)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutTo + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutText)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutText + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutFrom)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutFrom + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageType)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutMessageType + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutUserId)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutUserId + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutUserInfo)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutUserInfo + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageGuid)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutMessageGuid + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutMessageInfo)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutMessageInfo + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutPriority)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutPriority + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutScheduled)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutScheduled + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutValidityPeriod)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutValidityPeriod + ",";
        }

        if (validDatabaseField(connectorConfiguration.connectorInfo.smsOutTlvList)) {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutTlvList + ",";
        }

        // Every column added a trailing comma, and the last one is trimmed here.
        sqlString = sqlString.TrimEnd(new char [] {','});

        sqlString = sqlString + @" FROM " + connectorConfiguration.connectorInfo.smsOutTableName;

        // For the Microsoft flavor with locking on, these hints make concurrent pollers skip rows
        // another transaction has already locked instead of waiting for them.
        if (connectorConfiguration.connectorInfo.lockMessageOutTable && 
            connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.Microsoft) 
        {
            // Example locking: the ROWLOCK hint forces row-level locking,
            // the XLOCK hint row-level exclusive locking, the  READPAST 
            // hint causes the database to skip rows that it cannot lock.

            sqlString += @" WITH (READPAST, XLOCK, ROWLOCK)";
        }

        // When rows are marked instead of deleted, rows already carrying the target value are
        // excluded. NULL is tested separately, because NULL compared with <> is not true. Example
        // on SQL Server with change column Status and target Sent: 'WHERE (Status IS NULL OR
        // Status<>@SENT)'.
        if (!connectorConfiguration.connectorInfo.smsOutRemoveAfterSend) {
            if (connectorConfiguration.connectorInfo.databaseType != DatabaseType.MicrosoftSQLServer) {
                sqlString += @" WHERE (" + connectorConfiguration.connectorInfo.smsOutChange + " IS NULL OR " + connectorConfiguration.connectorInfo.smsOutChange + @"<>?)";
            }
            else {
                sqlString += @" WHERE (" + connectorConfiguration.connectorInfo.smsOutChange + " IS NULL OR " + connectorConfiguration.connectorInfo.smsOutChange + @"<>@" + connectorConfiguration.connectorInfo.smsOutChangeTo.ToUpperInvariant() + ")";
            }
            
            // The scheduling filter follows the change filter with AND, which matches the readers
            // binding the change target first and the time second.
            if (connectorConfiguration.connectorInfo.handleSchedulingInDatabase && 
                validDatabaseField(connectorConfiguration.connectorInfo.smsOutScheduled)) 
            {
                if (connectorConfiguration.connectorInfo.databaseType != DatabaseType.MicrosoftSQLServer) {
                    sqlString += @" AND (" + connectorConfiguration.connectorInfo.smsOutScheduled + " IS NULL OR " + connectorConfiguration.connectorInfo.smsOutScheduled + @"<?)";
                }
                else {
                    sqlString += @" AND (" + connectorConfiguration.connectorInfo.smsOutScheduled + " IS NULL OR " + connectorConfiguration.connectorInfo.smsOutScheduled + @"<@" + connectorConfiguration.connectorInfo.smsOutScheduled.ToUpper() + ")";
                }
            }

            // Oracle limits rows through ROWNUM, so the {0} goes into the WHERE clause.
            if (connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.Oracle) {
                sqlString += @" AND (ROWNUM<={0})";
            }
        }
        else {
            // Without marking, the scheduling filter, if any, opens the WHERE clause and Oracle's
            // ROWNUM joins it with AND; with neither, ROWNUM opens the WHERE clause itself.
            if (connectorConfiguration.connectorInfo.handleSchedulingInDatabase && 
                validDatabaseField(connectorConfiguration.connectorInfo.smsOutScheduled)) 
            {
                if (connectorConfiguration.connectorInfo.databaseType != DatabaseType.MicrosoftSQLServer) {
                    sqlString += @" WHERE (" + connectorConfiguration.connectorInfo.smsOutScheduled + " IS NULL OR " + connectorConfiguration.connectorInfo.smsOutScheduled + @"<?)";
                }
                else {
                    sqlString += @" WHERE (" + connectorConfiguration.connectorInfo.smsOutScheduled + " IS NULL OR " + connectorConfiguration.connectorInfo.smsOutScheduled + @"<@" + connectorConfiguration.connectorInfo.smsOutScheduled.ToUpper() + ")";
                }            

                if (connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.Oracle) {
                    sqlString += @" AND (ROWNUM<={0})";
                }
            }
            else {
                if (connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.Oracle) {
                    sqlString += @" WHERE (ROWNUM<={0})";
                }
            }
        }

        // Rows with higher priority come first when a priority column is configured; the index
        // then orders rows of equal priority.
        sqlString += @" ORDER BY ";
        
        if (connectorConfiguration.connectorInfo.smsOutPriority.Trim() != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsOutPriority + @" DESC,"; 
        }

        sqlString += connectorConfiguration.connectorInfo.smsOutIndex;

        // MySQL limits rows at the end of the statement with LIMIT.
        if (connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.MySQL) {
            sqlString += @" LIMIT {0}";
        }

        // With locking on, MySQL and Oracle lock the selected rows with FOR UPDATE at the very
        // end; the Microsoft flavor uses the table hints added earlier instead.
        if (connectorConfiguration.connectorInfo.lockMessageOutTable) {
            if (connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.MySQL) {
                sqlString += @" FOR UPDATE";
            }
            
            if (connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.Oracle) {
                sqlString += @" FOR UPDATE";
            }
        }

        return sqlString;
    }

    public string BuildMessageOutRemoveCommandString()
    {
        string sqlString;

        if (!connectorConfiguration.connectorInfo.smsOutRemoveAfterSend) {
            sqlString = @"UPDATE " + connectorConfiguration.connectorInfo.smsOutTableName;
            sqlString = sqlString + @" SET " + connectorConfiguration.connectorInfo.smsOutChange + "=";

            // The target placeholder comes before the IN list, so it is the first parameter each
            // reader binds.
            if (connectorConfiguration.connectorInfo.databaseType != DatabaseType.MicrosoftSQLServer) {
                sqlString = sqlString + "?";
            }
            else {
                sqlString = sqlString + "@" + connectorConfiguration.connectorInfo.smsOutChangeTo.ToUpperInvariant();
            }

            sqlString = sqlString + @" WHERE " + connectorConfiguration.connectorInfo.smsOutIndex + " IN (";
        }
        else {
            // Deleting needs no value parameter; only the index list follows.
            sqlString = @"DELETE FROM " + connectorConfiguration.connectorInfo.smsOutTableName;
            sqlString = sqlString + @" WHERE " + connectorConfiguration.connectorInfo.smsOutIndex + " IN (";
        }
  
        return sqlString;
    }
    
    public string BuildMessageInCommandString()
    {
        string sqlString =  @"INSERT INTO " + connectorConfiguration.connectorInfo.smsInTableName + " (";
        
        if (connectorConfiguration.connectorInfo.smsInSendTime != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInSendTime + ",";
        }

        if (connectorConfiguration.connectorInfo.smsInReceiveTime != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInReceiveTime + ",";
        }

        if (connectorConfiguration.connectorInfo.smsInFrom != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInFrom + ",";
        }

        if (connectorConfiguration.connectorInfo.smsInTo != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInTo + ",";
        }

        if (connectorConfiguration.connectorInfo.smsInSmsC != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInSmsC + ",";
        }

        if (connectorConfiguration.connectorInfo.smsInText != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInText + ",";
        }

        if (connectorConfiguration.connectorInfo.smsInGateway != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInGateway + ",";
        }

        if (connectorConfiguration.connectorInfo.smsInMessageType != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInMessageType + ",";
        }

        if (connectorConfiguration.connectorInfo.smsInPdu != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInPdu + ",";
        }

        if (connectorConfiguration.connectorInfo.smsInUserId != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInUserId + ",";
        }

        if (connectorConfiguration.connectorInfo.smsInMessageParts != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.smsInMessageParts + ",";
        }

        // Trims the trailing comma; with no column configured the result is 'INSERT INTO table ()
        // VALUES ()'.
        sqlString = sqlString.TrimEnd(new char [] {','});

        sqlString += @") VALUES (";

        // Placeholders are '?' for every type other than MicrosoftSQLServer, and otherwise '@'
        // plus the upper-cased column name, the same names the SqlClient writer binds.
        if (connectorConfiguration.connectorInfo.databaseType != DatabaseType.MicrosoftSQLServer) {
            if (connectorConfiguration.connectorInfo.smsInSendTime != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.smsInReceiveTime != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.smsInFrom != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.smsInTo != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.smsInSmsC != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.smsInText != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.smsInGateway != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.smsInMessageType != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.smsInPdu != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.smsInUserId != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.smsInMessageParts != "") {
                sqlString += @"?,";
            }
        }
        else {
            if (connectorConfiguration.connectorInfo.smsInSendTime != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInSendTime.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.smsInReceiveTime != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInReceiveTime.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.smsInFrom != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInFrom.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.smsInTo != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInTo.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.smsInSmsC != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInSmsC.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.smsInText != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInText.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.smsInGateway != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInGateway.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.smsInMessageType != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInMessageType.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.smsInPdu != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInPdu.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.smsInUserId != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInUserId.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.smsInMessageParts != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.smsInMessageParts.ToUpperInvariant() + ",";
            }
        }

        // Trims the trailing comma of the value list before closing it.
        sqlString = sqlString.TrimEnd(new char [] {','});
        
        sqlString += @")";

        return sqlString;
    }

    // Build SQL command strings for message log

    public string BuildLogCommandString() 
    {
        // Builds the MessageLog INSERT in the order send time, from, to, text, type, id, status
        // code, gateway, PDU, status text, error code, error text, user id, user info, GUID,
        // message info, connector, parts. All three log writers add parameters in this exact
        // order, so a new column must be added to every one of them in the same position.
        string sqlString =  @"INSERT INTO " + connectorConfiguration.connectorInfo.logTableName + " (";
        
        if (connectorConfiguration.connectorInfo.logSendTime != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logSendTime + ",";
        }

        if (connectorConfiguration.connectorInfo.logFrom != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logFrom + ",";
        }

        if (connectorConfiguration.connectorInfo.logTo != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logTo + ",";
        }

        if (connectorConfiguration.connectorInfo.logText != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logText + ",";
        }

        if (connectorConfiguration.connectorInfo.logMessageType != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logMessageType + ",";
        }

        if (connectorConfiguration.connectorInfo.logMessageId != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logMessageId + ",";
        }

        if (connectorConfiguration.connectorInfo.logStatusCode != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logStatusCode + ",";
        }

        if (connectorConfiguration.connectorInfo.logGateway != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logGateway + ",";
        }

        if (connectorConfiguration.connectorInfo.logPdu != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logPdu + ",";
        }

        if (connectorConfiguration.connectorInfo.logStatusText != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logStatusText + ",";
        }

        if (connectorConfiguration.connectorInfo.logErrorCode != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logErrorCode + ",";
        }

        if (connectorConfiguration.connectorInfo.logErrorText != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logErrorText + ",";
        }

        if (connectorConfiguration.connectorInfo.logUserId != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logUserId + ",";
        }

        if (connectorConfiguration.connectorInfo.logUserInfo != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logUserInfo + ",";
        }

        if (connectorConfiguration.connectorInfo.logMessageGuid != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logMessageGuid + ",";
        }

        if (connectorConfiguration.connectorInfo.logMessageInfo != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logMessageInfo + ",";
        }

        if (connectorConfiguration.connectorInfo.logConnector != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logConnector + ",";
        }

        if (connectorConfiguration.connectorInfo.logMessageParts != "") {
            sqlString = sqlString + connectorConfiguration.connectorInfo.logMessageParts + ",";
        }

        // The trailing comma is trimmed before the value list starts.
        sqlString = sqlString.TrimEnd(new char [] {','});

        sqlString += @") VALUES (";

        // '?' markers for every type other than MicrosoftSQLServer, named '@' parameters
        // otherwise, in the same order as the columns.
        if (connectorConfiguration.connectorInfo.databaseType != DatabaseType.MicrosoftSQLServer) {
            if (connectorConfiguration.connectorInfo.logSendTime != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logFrom != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logTo != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logText != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logMessageType != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logMessageId != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logStatusCode != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logGateway != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logPdu != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logStatusText != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logErrorCode != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logErrorText != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logUserId != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logUserInfo != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logMessageGuid != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logMessageInfo != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logConnector != "") {
                sqlString += @"?,";
            }

            if (connectorConfiguration.connectorInfo.logMessageParts != "") {
                sqlString += @"?,";
            }
        }
        else {
            if (connectorConfiguration.connectorInfo.logSendTime != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logSendTime.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logFrom != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logFrom.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logTo != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logTo.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logText != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logText.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logMessageType != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logMessageType.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logMessageId != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logMessageId.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logStatusCode != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logStatusCode.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logGateway != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logGateway.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logPdu != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logPdu.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logStatusText != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logStatusText.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logErrorCode != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logErrorCode.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logErrorText != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logErrorText.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logUserId != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logUserId.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logUserInfo != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logUserInfo.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logMessageGuid != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logMessageGuid.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logMessageInfo != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logMessageInfo.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logConnector != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logConnector.ToUpperInvariant() + ",";
            }

            if (connectorConfiguration.connectorInfo.logMessageParts != "") {
                sqlString = sqlString + @"@" + connectorConfiguration.connectorInfo.logMessageParts.ToUpperInvariant() + ",";
            }
        }

        // The trailing comma of the value list is trimmed.
        sqlString = sqlString.TrimEnd(new char [] {','});
        
        sqlString += @")";

        return sqlString;
    }

    public string BuildSelectForUpdateLogCommandString()
    {
        string sqlString = "";

        if ((connectorConfiguration.connectorInfo.logMessageId != "") && 
            (connectorConfiguration.connectorInfo.logSendTime != "") &&
            (connectorConfiguration.connectorInfo.logIndex != "")) 
        {
            sqlString =  @"SELECT ";

            if (connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.Microsoft) {
                sqlString += @"TOP 1 ";
            }
            
            sqlString += connectorConfiguration.connectorInfo.logIndex;

            sqlString = sqlString + @" FROM " + connectorConfiguration.connectorInfo.logTableName;

            // For every type other than MicrosoftSQLServer the id is a '?'; Oracle limits the
            // result with ROWNUM inside the WHERE clause, and MySQL with LIMIT 1 after the ORDER
            // BY.
            if (connectorConfiguration.connectorInfo.databaseType != DatabaseType.MicrosoftSQLServer) {
                sqlString = sqlString + @" WHERE " + connectorConfiguration.connectorInfo.logMessageId + "=?";

                if (connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.Oracle) {
                    sqlString += @" AND (ROWNUM<=1)";
                }

                sqlString = sqlString + @" ORDER BY " + connectorConfiguration.connectorInfo.logSendTime + @" DESC";
                
                if (connectorConfiguration.connectorInfo.sqlFlavor == PluginData.SqlFlavor.MySQL) {
                    sqlString += @" LIMIT 1";
                }
            }
            else {
                // This branch adds no row limit of its own; TOP 1 comes only from the Microsoft
                // flavor, and the update methods read just the first row in any case.
                sqlString = sqlString + @" WHERE " + connectorConfiguration.connectorInfo.logMessageId + "=@" + connectorConfiguration.connectorInfo.logMessageId.ToUpperInvariant();
            
                sqlString = sqlString + @" ORDER BY " + connectorConfiguration.connectorInfo.logSendTime + @" DESC";
            }
        }

        return sqlString;
    }

    /// <summary>
    /// Builds the status UPDATE for the log table. It needs a message id column and returns an
    /// empty string without one, which switches status updates off. The SET part lists whichever of
    /// status code, status text, error code, error text and receive time are configured. Example
    /// for OLE DB: 'UPDATE MessageLog SET Status=?,StatusText=? WHERE LogId=?'.
    /// </summary>
    public string BuildUpdateLogCommandString() 
    {
        string sqlString = "";

        if (connectorConfiguration.connectorInfo.logMessageId != "") {
            sqlString = @"UPDATE " + connectorConfiguration.connectorInfo.logTableName + @" SET ";

            if (connectorConfiguration.connectorInfo.databaseType != DatabaseType.MicrosoftSQLServer) {
                if (connectorConfiguration.connectorInfo.logStatusCode != "") {
                    sqlString = sqlString + connectorConfiguration.connectorInfo.logStatusCode + "=?,";
                }

                if (connectorConfiguration.connectorInfo.logStatusText != "") {
                    sqlString = sqlString + connectorConfiguration.connectorInfo.logStatusText + "=?,";
                }

                if (connectorConfiguration.connectorInfo.logErrorCode != "") {
                    sqlString = sqlString + connectorConfiguration.connectorInfo.logErrorCode + "=?,";
                }

                if (connectorConfiguration.connectorInfo.logErrorText != "") {
                    sqlString = sqlString + connectorConfiguration.connectorInfo.logErrorText + "=?,";
                }

                if (connectorConfiguration.connectorInfo.logReceiveTime != "") {
                    sqlString = sqlString + connectorConfiguration.connectorInfo.logReceiveTime + "=?,";
                }

                // With none of the five columns configured, the trim leaves 'SET' with nothing
                // after it.
                sqlString = sqlString.TrimEnd(new char [] {','});

                // The WHERE clause uses the index when both index and send time columns exist, the
                // same condition under which the update methods run the lookup and bind the found
                // index.
                if ((connectorConfiguration.connectorInfo.logIndex != "") && (connectorConfiguration.connectorInfo.logSendTime != "")) {
                    sqlString = sqlString + @" WHERE " + connectorConfiguration.connectorInfo.logIndex + @"=?";
                }
                else {
                    sqlString = sqlString + @" WHERE " + connectorConfiguration.connectorInfo.logMessageId + @"=?";
                }
            }
            else {
                if (connectorConfiguration.connectorInfo.logStatusCode != "") {
                    sqlString = sqlString + connectorConfiguration.connectorInfo.logStatusCode + "=@" + connectorConfiguration.connectorInfo.logStatusCode.ToUpperInvariant() + ",";
                }

                if (connectorConfiguration.connectorInfo.logStatusText != "") {
                    sqlString = sqlString + connectorConfiguration.connectorInfo.logStatusText + "=@" + connectorConfiguration.connectorInfo.logStatusText.ToUpperInvariant() + ",";
                }

                if (connectorConfiguration.connectorInfo.logErrorCode != "") {
                    sqlString = sqlString + connectorConfiguration.connectorInfo.logErrorCode + "=@" + connectorConfiguration.connectorInfo.logErrorCode.ToUpperInvariant() + ",";
                }

                if (connectorConfiguration.connectorInfo.logErrorText != "") {
                    sqlString = sqlString + connectorConfiguration.connectorInfo.logErrorText + "=@" + connectorConfiguration.connectorInfo.logErrorText.ToUpperInvariant() + ",";
                }

                if (connectorConfiguration.connectorInfo.logReceiveTime != "") {
                    sqlString = sqlString + connectorConfiguration.connectorInfo.logReceiveTime + "=@" + connectorConfiguration.connectorInfo.logReceiveTime.ToUpperInvariant() + ",";
                }

                sqlString = sqlString.TrimEnd(new char [] {','});

                // Named-parameter variant: the WHERE clause binds the upper-cased index or message
                // id name, matching the SqlClient update method.
                if ((connectorConfiguration.connectorInfo.logIndex != "") && (connectorConfiguration.connectorInfo.logSendTime != "")) {
                    sqlString = sqlString + @" WHERE " + connectorConfiguration.connectorInfo.logIndex + "=@" + connectorConfiguration.connectorInfo.logIndex.ToUpperInvariant();
                }
                else {
                    sqlString = sqlString + @" WHERE " + connectorConfiguration.connectorInfo.logMessageId + "=@" + connectorConfiguration.connectorInfo.logMessageId.ToUpperInvariant();
                }
            }
        }

        return sqlString;
    }
}

}
