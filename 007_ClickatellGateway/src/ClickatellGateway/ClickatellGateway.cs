/*
 * Runs an SMS gateway plugin thread that sends outgoing messages through Clickatell in one of two
 * ways: one REST call per message through ClickatellApi, or a session-based HTTP interface whose
 * calls are driven by a small state machine. Run polls every 250 ms. Each pass handles host input,
 * advances StateMachine once, applies statistic resets and periodically fails stale messages. At
 * most one message is held in messageOut at a time: StateMachine fetches it from the host queue,
 * and the send paths post a result and clear it. The session path authenticates first and keeps
 * sessionId for the send, status, ping and balance calls, and it goes back to authenticating after
 * most errors.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;
using System.Web;
using System.Diagnostics;
using Weldador;
using static Weldador.Accounting;

namespace ClickatellGateway
{
    /// <summary>
    /// All sending, status and housekeeping work happens inside Run on the calling thread. Fields
    /// such as messageOut, state and sessionId are read and written only from the methods below,
    /// one step per loop pass.
    /// </summary>
    public class ClickatellGateway : GatewayPluginThread
    {
        #region private fields

        private string gatewayId;
        private string gatewayName;
        /// <summary>
        /// Replaced by LoadConfiguration. If parsing the configuration XML throws there, this
        /// default instance, or the last one loaded, stays in use.
        /// </summary>
        private PluginData.Gateway gatewayConfiguration = new PluginData.Gateway();
        /// <summary>
        /// Seeded from the "Statistics" entry in the constructor. The counters are incremented here
        /// and re-posted as XML after each change, so the host sees running totals.
        /// </summary>
        private PluginData.GatewayStatistics statistics = new PluginData.GatewayStatistics();

        /// <summary>
        /// Run checks for cleanup when two minutes have passed since this time. StateMachine also
        /// resets it whenever it picks up a new message, which pushes the next check back.
        /// </summary>
        private DateTime lastCleanupTime = DateTime.Now;
        private TimeSpan sendActivityTimeout = new TimeSpan(0, 2, 0);
        /// <summary>
        /// Refreshed on every pass while AcceptMessageOut is true. If it goes two minutes without a
        /// refresh, for example while authentication keeps failing, the cleanup step fails every
        /// queued message instead of only a timed-out one.
        /// </summary>
        private DateTime lastAcceptMessageOut = DateTime.Now;
        private TimeSpan acceptMessageOutTimeout = new TimeSpan(0, 2, 0);

        /// <summary>
        /// The single message currently being sent, or null. It is set by StateMachine or by the
        /// batch loop in SendMessage, and cleared by every result path and by the cleanup methods.
        /// </summary>
        private MessageOutInfo messageOut;
        private DateTime sendStartTime = DateTime.Now;

        private DateTime lastReceiveTime = DateTime.Now - new TimeSpan(0, 1, 0);
        private TimeSpan callInterval = new TimeSpan(0, 1, 0);

        private Random random = new Random();
        private ArrayList messageIdRecordList = new ArrayList();
        private DateTime lastConnectionCheck = DateTime.Now;

        /// <summary>
        /// True once a session is open, and from startup on the Platform API. CheckPauseResume
        /// pushes its status text only while this is set, so the "Initializing" status shown during
        /// authentication is not overwritten.
        /// </summary>
        private bool authenticated;       
        /// <summary>
        /// Ready or paused status text chosen in Run and CheckPauseResume. It is reported once
        /// authentication succeeds. If neither sending nor receiving is enabled it stays empty.
        /// </summary>
        private string gatewayStatus = "";

        /// <summary>
        /// Starts at Idle, the first enum member, so the first CommunicatorStateMachine call
        /// authenticates.
        /// </summary>
        private State state;
        /// <summary>
        /// Static because the lastAuthentication initializer below reads it, and a field
        /// initializer cannot read an instance field. It is the minimum gap between authentication
        /// attempts.
        /// </summary>
        private static TimeSpan authenticationDelay = new TimeSpan(0, 0, 5);
        /// <summary>
        /// The URL of the most recent HTTP call. Besides being sent, it is written to the trace log
        /// and stored as the pdu of send results.
        /// </summary>
        private string lastHttpCommand = "";
        /// <summary>
        /// Session token taken from the "OK:" authentication reply and appended to every send,
        /// status, ping and balance URL.
        /// </summary>
        private string sessionId = "";
        /// <summary>
        /// Starts one delay in the past so the first authentication attempt is not held back.
        /// </summary>
        private DateTime lastAuthentication = DateTime.Now.Subtract(authenticationDelay);
        /// <summary>
        /// Fetched in the Authenticated state and consumed by the StatusRequest state on the next
        /// pass.
        /// </summary>
        private StatusUpdateRequestInfo statusUpdateRequest;
        private DateTime lastWaitStartTime = DateTime.Now;
        /// <summary>
        /// MaxValue means no send since the last balance query. After a successful send sets it to
        /// the current time, the Authenticated state queries the balance once queryBalanceTimeout
        /// has passed, and QueryBalance sets it back to MaxValue.
        /// </summary>
        private DateTime lastSendTime = DateTime.MaxValue;
        /// <summary>
        /// Refreshed by every recognised success reply. When activityTimeout (8 minutes) passes
        /// without one, the Authenticated state sends a ping to keep the session alive.
        /// </summary>
        private DateTime lastActivityTime = DateTime.Now;
        private TimeSpan queryBalanceTimeout = new TimeSpan(0, 8, 0);
        private TimeSpan activityTimeout = new TimeSpan(0, 8, 0);
        /// <summary>
        /// Length of the Wait state between failed authentication attempts. At the 250 ms loop
        /// sleep this is roughly 60 passes.
        /// </summary>
        private TimeSpan waitTimeout = new TimeSpan(0, 0, 15);

        /// <summary>
        /// Quiet-hour state seen on the previous pass. CheckPauseResume compares against it so it
        /// acts only when quiet hours start or end, not on every pass inside them.
        /// </summary>
        private bool isQuietHour = false;
        /// <summary>
        /// Parsed from the configuration by LoadConfiguration. The empty default is what
        /// IsQuietHour is given until configuration loads.
        /// </summary>
        private string[] quietHoursList = new string[0];

        #endregion

        /// <summary>
        /// States of the session-based API. Idle authenticates, Wait pauses after a failed attempt,
        /// and Authenticated picks the next call. The other states each make one HTTP call, or a
        /// run of calls for SendMessage. A failed or unanswered status, ping or balance call
        /// returns to Idle, so the session is re-established.
        /// </summary>
        private enum State
        {
            Idle,
            Wait,
            Authenticated,
            SendMessage,
            StatusRequest,
            SendPing,
            QueryBalance
        }

        /// <summary>
        /// Stores identity, the configuration XML and saved statistics only. The XML is parsed
        /// later by LoadConfiguration inside Run. The trace log folder is overridden only when a
        /// non-empty path is given.
        /// </summary>
        public ClickatellGateway(string gatewayId, Hashtable configuration)
            : base(gatewayId, "", configuration)
        {
            this.gatewayId = gatewayId;
            this.gatewayName = GetHashtableValue(configuration, "GatewayName", "");
            moduleName = gatewayName;
            this.Configuration = GetHashtableValue(configuration, "Configuration", "");
            string logFolderPath = GetHashtableValue(configuration, "LogFolderPath", "");
            if (logFolderPath != "")
            {
                this.TraceLogFolderPath = logFolderPath;
            }
            this.LoadStatistics(configuration);
        }

        /// <summary>
        /// Blocks until Stopping is set. Start is called before anything else, and SetStopped plus
        /// the "Stopped" status come last, after every message has been failed and statistics
        /// posted. A failure during startup is logged, but the loop still runs with whatever
        /// configuration was loaded.
        /// </summary>
        public void Run()
        {
            Start();
            
            try
            {
                LoadConfiguration();
                UpdateStatus("Status", Resources.GetString("Status.Initializing"));

                PostEventLog(DateTime.Now, EventInformation, "Clickatell gateway \"" + moduleName + "\" started.", "");
                if (this.TraceLogEnabled == true)
                {
                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Clickatell gateway \"" + moduleName + "\" started.");
                }
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            // Picks the ready text from the enabled directions. The Platform branch reports it at
            // once, while the session path reports it only after authenticating.
            if (SendEnabled && ReceiveEnabled)
            {
                gatewayStatus = Resources.GetString("Status.SendReceiveReady");
            }
            else if (SendEnabled)
            {
                gatewayStatus = Resources.GetString("Status.SendReady");
            }
            else if (ReceiveEnabled)
            {
                gatewayStatus = Resources.GetString("Status.ReceiveReady");
            }

            // The Platform API needs no session, so sending is enabled immediately. The session
            // path does this only after an "OK:" authentication reply.
            if (gatewayConfiguration.gatewayInfo.api == PluginData.ApiType.Platform)
            {
                authenticated = true;
                AcceptMessageOut = true;
                UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
            }

            while (!Stopping)
            {
                try
                {
                    if (AcceptMessageOut)
                    {
                        lastAcceptMessageOut = DateTime.Now;
                    }

                    HandleMessageListFromHost();
                    StateMachine();

                    // A one-shot request: counters are reset and posted, then the flag is cleared
                    // so the reset is not repeated on the next pass.
                    if (ClearStatistics)
                    {
                        statistics = PluginData.ClearStatistics(statistics);
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));
                        ClearStatistics = false;
                    }

                    // Once per two minutes either every message is failed, if acceptance has
                    // lapsed for two minutes, or only the in-flight message is checked for its
                    // send timeout. Example: authentication failing for three minutes keeps
                    // AcceptMessageOut false, so the next check fails the whole queue.
                    if (IsTimeout(ref lastCleanupTime, new TimeSpan(0, 2, 0)))
                    {
                        if (IsTimeout(ref lastAcceptMessageOut, new TimeSpan(0, 2, 0)))
                        {
                            CleanupAllMessages();
                        }
                        else
                        {
                            CleanupTimedOutMessage();
                        }

                        lastCleanupTime = DateTime.Now;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in a pass is logged and the loop carries on with the next
                    // pass, leaving state as it was.
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                }

                // Fixed poll interval. Every timeout in this class is checked only at this
                // granularity.
                Thread.Sleep(250);
            }

            // Shutdown order: report not ready, stop accepting, fail the in-flight and queued
            // messages, then post final statistics.
            try
            {
                UpdateStatus(false, false, false, Resources.GetString("Status.Initializing"));
                AcceptMessageOut = false;
                CleanupAllMessages();
                PostStatistics(PluginData.SetStatisticsToXml(statistics));

                PostEventLog(DateTime.Now, EventInformation, "Clickatell gateway \"" + moduleName + "\" stopped.", "");
                if (this.TraceLogEnabled == true)
                {
                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Clickatell gateway \"" + moduleName + "\" stopped.");
                }
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }
            SetStopped();
            UpdateStatus("Status", "Stopped");
        }


        #region message handling

        /// <summary>
        /// Fails the in-flight message and then drains the host queue until GetMessageOut returns
        /// null. Each message gets a gateway-stopped error marked as not a send attempt, and the
        /// failed count goes up. With nothing in flight and an empty queue it does nothing.
        /// </summary>
        private void CleanupAllMessages()
        {
            MessageOutResultInfo messageOutResult = null;
            // This local shadows the field. The first block therefore uses this.messageOut
            // explicitly for the in-flight message.
            MessageOutInfo messageOut = null;

            if (this.messageOut != null)
            {
                messageOutResult = new MessageOutResultInfo();
                messageOutResult.recordId = this.messageOut.recordId;
                messageOutResult.statusCode = STATUSCODE_SENDERROR;
                messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
                messageOutResult.messageType = this.messageOut.messageType;
                messageOutResult.isSendAttempt = false;
                PostMessageOutResult(messageOutResult);
                statistics.failedMessages++;

                // Cleared so StateMachine does not keep sending a message that has already been
                // reported as failed.
                this.messageOut = null;
            }

            messageOut = GetMessageOut();
            while (messageOut != null)
            {
                messageOutResult = new MessageOutResultInfo();
                messageOutResult.recordId = messageOut.recordId;
                messageOutResult.statusCode = STATUSCODE_SENDERROR;
                messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
                messageOutResult.messageType = messageOut.messageType;
                messageOutResult.isSendAttempt = false;
                PostMessageOutResult(messageOutResult);
                statistics.failedMessages++;
                messageOut = GetMessageOut();
            }
        }

        /// <summary>
        /// Fails the in-flight message when more than sendActivityTimeout (2 minutes) has passed
        /// since its sendStartTime, which StateMachine set on fetch. Statistics are posted whenever
        /// a message is in flight, whether or not it timed out.
        /// </summary>
        private void CleanupTimedOutMessage()
        {
            if (messageOut != null)
            {
                if (IsTimeout(ref messageOut.sendStartTime, this.sendActivityTimeout))
                {
                    MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
                    messageOutResult.recordId = this.messageOut.recordId;
                    messageOutResult.statusCode = STATUSCODE_SENDERROR;
                    messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("GSMModemGateway.Error.Timeout");
                    messageOutResult.messageType = this.messageOut.messageType;
                    messageOutResult.isSendAttempt = false;
                    PostMessageOutResult(messageOutResult);
                    messageOut = null;
                    statistics.failedMessages++;
                    PostEventLog(DateTime.Now, EventError, Resources.GetString("Error.SendTimeout"), "");
                }

                PostStatistics(PluginData.SetStatisticsToXml(statistics));
            }
        }

        /// <summary>
        /// Fails everything still waiting in the host queue but leaves the in-flight messageOut to
        /// finish. CheckPauseResume calls it when sending is paused. The queue is drained into a
        /// local list first, and the results are posted afterwards.
        /// </summary>
        private void CleanupUnhandledMessageOutList()
        {
            MessageOutResultInfo messageOutResult = null;
            MessageOutInfo messageOut = null;
            ArrayList messageOutList = new ArrayList();

            messageOut = GetMessageOut();
            while (messageOut != null)
            {
                messageOutList.Add(messageOut);
                messageOut = GetMessageOut();
            }

            while (messageOutList != null && messageOutList.Count > 0)
            {
                messageOut = (MessageOutInfo)messageOutList[0];
                messageOutList.RemoveAt(0);

                messageOutResult = new MessageOutResultInfo();
                messageOutResult.recordId = messageOut.recordId;
                messageOutResult.statusCode = STATUSCODE_SENDERROR;
                messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
                messageOutResult.messageType = messageOut.messageType;
                messageOutResult.isSendAttempt = false;
                PostMessageOutResult(messageOutResult);
                statistics.failedMessages++;
            }
        }

        #endregion


        #region StateMachine

        /// <summary>
        /// Applies the configuration XML to the sending flags, batch size, trace logging and quiet
        /// hours. ConcurrentCalls becomes the number of messages one SendMessage run may send
        /// before a balance query. If an assignment throws, the assignments before it stay applied
        /// and the error is logged.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                gatewayConfiguration = PluginData.GetGatewayConfigurationFromXml(Configuration);
                this.SendEnabled = gatewayConfiguration.sendEnabled;
                this.ReceiveEnabled = gatewayConfiguration.receiveEnabled;
                this.ConcurrentCalls = gatewayConfiguration.gatewayInfo.maximumBatchSize;
                this.TraceLogEnabled = gatewayConfiguration.gatewayInfo.logCommunicationToFile;
                this.quietHoursList = ParseQuietHourList(gatewayConfiguration.gatewayInfo.quietHours);
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// A missing or unreadable "Statistics" entry is ignored, leaving the freshly created
        /// statistics object.
        /// </summary>
        private void LoadStatistics(Hashtable message)
        {
            try
            {
                this.statistics = PluginData.GetStatisticsFromXml(GetHashtableValue(message, "Statistics", ""));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs once per loop pass. Configuration reloads come first. Pause handling runs before a
        /// message is fetched, so a pause fails the queued messages before one of them can become
        /// messageOut.
        /// </summary>
        private void StateMachine()
        {
            if (ConfigurationChanged)
            {
                LoadConfiguration();
            }

            CheckPauseResume();

            // A new message is fetched only when none is in flight, so sends are strictly one at a
            // time. The number template is applied once here, and sendStartTime starts the clock
            // that CleanupTimedOutMessage checks.
            if (messageOut == null)
            {
                messageOut = GetMessageOut();

                if (messageOut != null)
                {
                    messageOut.to = PluginThread.GetToAddressFromTemplate(gatewayConfiguration.gatewayInfo.numberTemplate, messageOut.to);
                    messageOut.sendStartTime = DateTime.Now;
                    lastCleanupTime = DateTime.Now;
                }
            }

            // The Platform path does nothing without a message. The session path runs on every
            // pass so it can authenticate, keep the session alive, fetch status updates and query
            // the balance even when idle.
            if (gatewayConfiguration.gatewayInfo.api == PluginData.ApiType.Platform)
            {
                if (messageOut != null)
                {
                    PlatformStateMachine();
                }
            }
            else
            {
                CommunicatorStateMachine();
            }
        }

        /// <summary>
        /// Sends messageOut in one synchronous ClickatellApi call and maps its result to a success
        /// or error result carrying the returned message ID and pdu. The message is cleared before
        /// the API's logs are replayed. Event logs are posted with their own timestamps, always as
        /// errors, and trace entries of an unrecognised type are written as NewLine lines.
        /// </summary>
        private void PlatformStateMachine()
        {
            try
            {
                ClickatellApi.SendResult sendResult = ClickatellApi.platformRestApiSendMessage(gatewayConfiguration.gatewayInfo.apiId,
                    messageOut.to, messageOut.from, messageOut.message, gatewayConfiguration.gatewayInfo.defaultFrom,
                    gatewayConfiguration.gatewayInfo.approvedFromList, 60);

                MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
                messageOutResult.sendStatusRequest = true;
                messageOutResult.recordId = messageOut.recordId;
                messageOutResult.message = messageOut.message;
                messageOutResult.messageType = messageOut.messageType;
                messageOutResult.pdu = sendResult.pdu;
                messageOutResult.messageId = sendResult.messageId;

                if (sendResult.statusCode == ClickatellApi.StatusCode.Sent)
                {
                    messageOutResult.statusCode = STATUSCODE_SENDSUCCESS;
                    messageOutResult.statusText = Resources.GetString("ClickatellGateway.StatusText.Success");
                    PostMessageOutResult(messageOutResult);
                    statistics.sentMessages++;
                }
                else
                {
                    messageOutResult.statusCode = STATUSCODE_SENDERROR;
                    messageOutResult.statusText = sendResult.statusMessage;
                    messageOutResult.errorCode = sendResult.errorCode;
                    messageOutResult.errorText = sendResult.errorMessage;
                    PostMessageOutResult(messageOutResult);
                    statistics.failedMessages++;
                }

                PostStatistics(PluginData.SetStatisticsToXml(statistics));
                messageOut = null;

                foreach (ClickatellApi.EventLog eventLog in sendResult.eventLogList)
                {
                    PostEventLog(eventLog.logTime, EventError, eventLog.message, eventLog.trace);
                }

                if (this.TraceLogEnabled == true)
                {
                    foreach (ClickatellApi.TraceLog traceLog in sendResult.traceLogList)
                    {
                        if (traceLog.logType == ClickatellApi.TraceLogType.Send)
                        {
                            SaveTraceLogLine(traceLog.logTime, TraceLogType.Send, traceLog.logString);
                        }
                        else if (traceLog.logType == ClickatellApi.TraceLogType.Receive)
                        {
                            SaveTraceLogLine(traceLog.logTime, TraceLogType.Receive, traceLog.logString);
                        }
                        else if (traceLog.logType == ClickatellApi.TraceLogType.Information)
                        {
                            SaveTraceLogLine(traceLog.logTime, TraceLogType.General, traceLog.logString);
                        }
                        else
                        {
                            SaveTraceLogLine(traceLog.logTime, TraceLogType.NewLine, traceLog.logString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // messageOut is still set only if the exception came before it was cleared. In
                // that case the message is failed here with the exception text. Otherwise only the
                // log entry is written and no second result is posted.
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                if (messageOut != null)
                {
                    MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
                    messageOutResult.recordId = this.messageOut.recordId;
                    messageOutResult.message = messageOut.message;
                    messageOutResult.messageType = messageOut.messageType;
                    messageOutResult.statusCode = STATUSCODE_SENDERROR;
                    messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + ex.Message;
                    messageOutResult.errorText = ex.Message;
                    PostMessageOutResult(messageOutResult);
                    messageOut = null;
                    statistics.failedMessages++;
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                }
            }
        }

        /// <summary>
        /// Advances the session protocol by one state per call, except SendMessage, which may send
        /// several messages in a row. Each HTTP state follows the same pattern: build the URL, make
        /// a GET, and read reply lines until one changes the state or the stream ends. If the state
        /// is unchanged after the reply, the call is treated as timed out.
        /// </summary>
        private void CommunicatorStateMachine()
        {
            MessageOutResultInfo messageOutResult;

            // While unauthenticated, the host is told not to deliver messages or status requests,
            // and the status shows "Initializing".
            if (state == State.Idle)
            {
                AcceptMessageOut = false;
                authenticated = false;
                AcceptStatusUpdateRequest = false;
                UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.Initializing"));
                if (IsTimeout(ref lastAuthentication, authenticationDelay))
                {
                    // Set before the request so that a request that throws also waits the full
                    // delay before the next attempt.
                    lastAuthentication = DateTime.Now;
                    string text = "";
                    string[] resultLines;
                    string errorString;
                    lastHttpCommand = MakeClickatellAuthenticationString(gatewayConfiguration.gatewayInfo);
                    try
                    {
                        Uri uri = new Uri(lastHttpCommand);
                        WebRequest webRequest = WebRequest.Create(uri);

                        if (TraceLogEnabled == true)
                        {
                            // The trace line masks the URL-encoded password. Example:
                            // "...&user=u&password=p%40ss" is logged as
                            // "...&user=u&password=********".
                            SaveTraceLogLine(DateTime.Now, TraceLogType.Send, lastHttpCommand.Replace("&password=" + HttpUtility.UrlEncode(gatewayConfiguration.gatewayInfo.password), "&password=********"));
                        }

                        HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                        StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());
                        text = streamReader.ReadLine();
                        while (state == State.Idle && (text != null))
                        {
                            if (TraceLogEnabled == true)
                            {
                                SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, text);
                            }

                            // Example: the reply "OK: 3f9a" splits on ':' into "OK" and " 3f9a",
                            // giving sessionId "3f9a". The first call after authenticating is a
                            // balance query.
                            if (text.ToUpperInvariant().StartsWith("OK:"))
                            {
                                lastActivityTime = DateTime.Now;
                                this.AcceptMessageOut = true;
                                this.AcceptStatusUpdateRequest = true;

                                this.authenticated = true;
                                resultLines = text.Split(':');
                                if (resultLines.Length >= 2)
                                {
                                    sessionId = resultLines[1].Trim();

                                    state = State.QueryBalance;

                                    PostEventLog(DateTime.Now, EventInformation, Resources.GetString("ClickatellGateway.Authenticated"), "");
                                    UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                                }
                            }
                            else if (text.ToUpperInvariant().StartsWith("ERR:"))
                            {
                                errorString = string.Format(Resources.GetString("ClickatellGateway.Error.Authentication"), text.Trim());
                                StackTrace st = new StackTrace(new StackFrame(true));
                                PostEventLog(DateTime.Now, EventError, errorString, errorString + "\r\n" + st.ToString());

                                state = State.Idle;
                            }

                            text = streamReader.ReadLine();
                        }

                        streamReader.Close();
                    }
                    catch (Exception ex)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                    }
                }

                // Reached after an error reply, no recognised reply, an exception, or when the
                // 5-second authentication delay has not yet passed. The 15-second Wait then
                // separates attempts.
                if (state == State.Idle)
                {
                    state = State.Wait;
                    lastWaitStartTime = DateTime.Now;
                }

                return;
            }
            else if (state == State.Wait)
            {
                if (IsTimeout(ref lastWaitStartTime, waitTimeout))
                {
                    state = State.Idle;
                }

                return;
            }
            else if (state == State.Authenticated)
            {
                if (messageOut != null)
                {
                    state = State.SendMessage;
                    return;
                }

                statusUpdateRequest = GetStatusUpdateRequest();
                if (statusUpdateRequest != null)
                {
                    state = State.StatusRequest;
                    return;
                }

                if (IsTimeout(ref lastSendTime, queryBalanceTimeout))
                {
                    state = State.QueryBalance;
                    return;
                }

                if (IsTimeout(ref lastActivityTime, activityTimeout))
                {
                    state = State.SendPing;
                    return;
                }
            }
            else if (state == State.SendMessage)
            {
                string text = "";
                string[] resultLines;

                long callCount = 0;
                while (state == State.SendMessage)
                {
                    lastHttpCommand = MakeClickatellSendString(messageOut, gatewayConfiguration.gatewayInfo);

                    try
                    {
                        Uri uri = new Uri(lastHttpCommand);
                        WebRequest webRequest = WebRequest.Create(uri);

                        if (TraceLogEnabled == true)
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.Send, lastHttpCommand);
                        }

                        HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                        StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());
                        text = streamReader.ReadLine();
                        while (state == State.SendMessage && (text != null))
                        {
                            if (TraceLogEnabled == true)
                            {
                                SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, text);
                            }

                            // Example: "ID: 7c1e" yields message ID "7c1e". The success timestamps
                            // also make the balance query due once queryBalanceTimeout has passed.
                            if (text.ToUpperInvariant().StartsWith("ID:"))
                            {
                                lastActivityTime = DateTime.Now;
                                lastSendTime = DateTime.Now;

                                resultLines = text.Split(':');
                                if (resultLines.Length >= 2)
                                {
                                    messageOutResult = new MessageOutResultInfo();
                                    messageOutResult.sendStatusRequest = true;
                                    messageOutResult.recordId = messageOut.recordId;
                                    messageOutResult.message = messageOut.message;
                                    messageOutResult.messageType = messageOut.messageType;
                                    messageOutResult.pdu = lastHttpCommand;

                                    messageOutResult.statusCode = STATUSCODE_SENDSUCCESS;
                                    messageOutResult.statusText = Resources.GetString("ClickatellGateway.StatusText.Success");
                                    messageOutResult.messageId = resultLines[1].Trim();
                                    PostMessageOutResult(messageOutResult);
                                    messageOut = null;
                                    statistics.sentMessages++;
                                    PostStatistics(PluginData.SetStatisticsToXml(statistics));

                                    state = State.Authenticated;
                                }
                            }
                            else if (text.ToUpperInvariant().StartsWith("ERR:"))
                            {
                                // Splits on both ':' and ','. Example: "ERR: 7, text" gives parts
                                // "ERR", " 7" and " text", so errorCode is "7" and the status text
                                // ends in " text". Without a comma the whole reply line is used in
                                // the status text.
                                resultLines = text.Split(new char[] { ':', ',' });
                                if (resultLines.Length >= 2)
                                {
                                    messageOutResult = new MessageOutResultInfo();
                                    messageOutResult.recordId = messageOut.recordId;
                                    messageOutResult.message = messageOut.message;
                                    messageOutResult.messageType = messageOut.messageType;
                                    messageOutResult.pdu = lastHttpCommand;

                                    messageOutResult.statusCode = STATUSCODE_SENDERROR;
                                    if (resultLines.Length >= 3)
                                    {
                                        messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + resultLines[2];
                                    }
                                    else
                                    {
                                        messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + text;
                                    }
                                    if (resultLines.Length >= 2)
                                    {
                                        messageOutResult.errorCode = resultLines[1].Trim();
                                    }
                                    messageOutResult.errorText = text;

                                    PostMessageOutResult(messageOutResult);
                                    messageOut = null;
                                    statistics.failedMessages++;
                                    PostStatistics(PluginData.SetStatisticsToXml(statistics));

                                    state = State.Authenticated;
                                }
                            }

                            text = streamReader.ReadLine();
                        }

                        streamReader.Close();
                    }
                    catch (Exception ex)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                    }

                    // No recognised reply, or an exception, leaves the state unchanged. The
                    // message is then failed once with a send-timeout text and not retried, and
                    // the run ends without counting it towards ConcurrentCalls.
                    if (state == State.SendMessage)
                    {
                        messageOutResult = new MessageOutResultInfo();
                        messageOutResult.recordId = messageOut.recordId;
                        messageOutResult.message = messageOut.message;
                        messageOutResult.messageType = messageOut.messageType;
                        messageOutResult.pdu = lastHttpCommand;
                        messageOutResult.statusCode = STATUSCODE_SENDERROR;
                        messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("ClickatellGateway.Error.SendTimeout");
                        messageOutResult.errorText = text;

                        PostMessageOutResult(messageOutResult);
                        messageOut = null;
                        statistics.failedMessages++;
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));
                        state = State.Authenticated;
                    }
                    else
                    {
                        // callCount counts messages answered with "ID:" or "ERR:" in this run.
                        // Reaching ConcurrentCalls, or a stop request, ends the run with a balance
                        // query. While paused, ConcurrentCalls is 0, so the run also ends after
                        // one message.
                        callCount++;
                        if (Stopping == false && callCount < ConcurrentCalls)
                        {
                            // The next message is taken straight from the host queue. As in
                            // StateMachine, the number template is applied and sendStartTime set.
                            messageOut = GetMessageOut();
                            if (messageOut != null)
                            {
                                messageOut.to = PluginThread.GetToAddressFromTemplate(gatewayConfiguration.gatewayInfo.numberTemplate, messageOut.to);
                                messageOut.sendStartTime = DateTime.Now;
                                state = State.SendMessage;
                            }
                        }
                        else
                        {
                            state = State.QueryBalance;
                        }
                    }
                }

                return;
            }
            else if (state == State.StatusRequest)
            {
                string text = "";
                string[] resultLines;
                string errorString;
                StackTrace st;
                int index1;
                int index2;
                string[] chargeResultLines = null;

                int statusCode;

                lastHttpCommand = MakeClickatellStatusRequestString(gatewayConfiguration.gatewayInfo, statusUpdateRequest.messageId);
                try
                {
                    Uri uri = new Uri(lastHttpCommand);
                    WebRequest webRequest = WebRequest.Create(uri);
                    
                    if (TraceLogEnabled == true)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.Send, lastHttpCommand);
                    }

                    HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                    StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());
                    text = streamReader.ReadLine();
                    while (state == State.StatusRequest && (text != null))
                    {
                        if (TraceLogEnabled == true)
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, text);
                        }

                        // Example: "apiMsgId: 9 charge: 1.2 status: 004" has charge before status.
                        // The charge slice is "charge: 1.2 ", giving charge "1.2", and the status
                        // slice "status: 004" parses to 4.
                        index1 = text.ToUpperInvariant().IndexOf("STATUS:");
                        index2 = text.ToUpperInvariant().IndexOf("CHARGE:");
                        // The charge is taken only when both labels are present, from the slice
                        // starting at the CHARGE label.
                        if (index2 >= 0 && index1 >= 0)
                        {
                            if (index1 > index2)
                            {
                                chargeResultLines = text.Substring(index2, (index1 - index2)).Split(':');
                            }
                            else if (index2 > index1)
                            {
                                chargeResultLines = text.Substring(index2).Split(':');
                            }
                        }

                        if (index1 >= 0)
                        {
                            lastActivityTime = DateTime.Now;
                            resultLines = text.Substring(index1).Split(':');
                            if (resultLines.Length >= 2)
                            {
                                messageOutResult = new MessageOutResultInfo();
                                messageOutResult.messageId = statusUpdateRequest.messageId;
                                
                                try
                                {
                                    // A status value that does not parse becomes -1.
                                    // IsPermanentStatusCode rejects -1, so no update is posted.
                                    statusCode = Convert.ToInt32(resultLines[1].Trim());
                                }
                                catch
                                {
                                    statusCode = -1;
                                }

                                // Non-final codes such as 2 (queued) or 8 post nothing, and the
                                // state still returns to Authenticated. Code 4, receipt on the
                                // handset, is reported as received. The other final codes become a
                                // status error carrying the code and the description from
                                // GetStatusCodeString.
                                if (IsPermanentStatusCode(statusCode))
                                {
                                    if (statusCode == 4)
                                    {
                                        messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_RECEIVESUCCESS;
                                        messageOutResult.statusText = Resources.GetString("ClickatellGateway.StatusText.ReceiveSuccess");
                                        messageOutResult.receiveTime = DateTime.Now;
                                        messageOutResult.sendStatusRequest = true;
                                    }
                                    else
                                    {
                                        messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_STATUSERROR;
                                        messageOutResult.statusText = Resources.GetString("ClickatellGateway.StatusText.SentWithStatusError");
                                        messageOutResult.errorCode = statusCode.ToString();
                                        messageOutResult.errorText = GetStatusCodeString(statusCode);
                                        messageOutResult.sendStatusRequest = true;
                                    }

                                    // The charge is recorded as an accounting record with a
                                    // ClickatellCharge field, and only on the final update.
                                    if (chargeResultLines != null && chargeResultLines.Length > 1)
                                    {
                                        AccountRecord accountRecord = new AccountRecord();
                                        accountRecord.SetField("ClickatellCharge", chargeResultLines[1].Trim());
                                        messageOutResult.accounting = accountRecord.ToString();
                                    }

                                    PostMessageOutResultUpdate(messageOutResult);
                                }
                            }

                            state = State.Authenticated;
                        }
                        else if (text.ToUpperInvariant().StartsWith("ERR:"))
                        {
                            errorString = string.Format(Resources.GetString("ClickatellGateway.Error.StatusRequest"), text.Trim());
                            st = new StackTrace(new StackFrame(true));
                            PostEventLog(DateTime.Now, EventError, errorString, errorString + "\r\n" + st.ToString());

                            state = State.Idle;
                        }

                        text = streamReader.ReadLine();
                    }

                    streamReader.Close();
                }
                catch (Exception ex)
                {
                    // Network errors are only warnings here. The state is still StatusRequest
                    // afterwards, so the timeout branch below also logs and returns to Idle.
                    PostEventLog(DateTime.Now, EventWarning, ex.Message, ex.ToString());
                }

                if (state == State.StatusRequest)
                {
                    errorString = Resources.GetString("ClickatellGateway.Error.StatusRequestTimeout");
                    st = new StackTrace(new StackFrame(true));
                    PostEventLog(DateTime.Now, EventWarning, errorString, errorString + "\r\n" + st.ToString());

                    state = State.Idle;
                }

                return;
            }
            else if (state == State.SendPing)
            {
                string text = "";
                string errorString;
                StackTrace st;

                lastHttpCommand = MakeClickatellPingString(gatewayConfiguration.gatewayInfo);
                try
                {
                    Uri uri = new Uri(lastHttpCommand);
                    WebRequest webRequest = WebRequest.Create(uri);

                    if (TraceLogEnabled == true)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.Send, lastHttpCommand);
                    }

                    HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                    StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());
                    text = streamReader.ReadLine();
                    while (state == State.SendPing && (text != null))
                    {
                        if (TraceLogEnabled == true)
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, text);
                        }

                        if (text.ToUpperInvariant().StartsWith("OK:"))
                        {
                            lastActivityTime = DateTime.Now;

                            state = State.Authenticated;
                        }
                        else if (text.ToUpperInvariant().StartsWith("ERR:"))
                        {
                            errorString = string.Format(Resources.GetString("ClickatellGateway.Error.SendPing"), text.Trim());
                            st = new StackTrace(new StackFrame(true));
                            PostEventLog(DateTime.Now, EventError, errorString, errorString + "\r\n" + st.ToString());

                            state = State.Idle;
                        }

                        text = streamReader.ReadLine();
                    }

                    streamReader.Close();
                }
                catch (Exception ex)
                {
                    PostEventLog(DateTime.Now, EventWarning, ex.Message, ex.ToString());
                }

                if (state == State.SendPing)
                {
                    errorString = Resources.GetString("ClickatellGateway.Error.SendPingTimeout");
                    st = new StackTrace(new StackFrame(true));
                    PostEventLog(DateTime.Now, EventWarning, errorString, errorString + "\r\n" + st.ToString());

                    state = State.Idle;
                }

                return;
            }
            else if (state == State.QueryBalance)
            {
                string text = "";
                string[] resultLines;
                string errorString;
                StackTrace st;

                lastHttpCommand = MakeClickatellBalanceString(gatewayConfiguration.gatewayInfo);
                try
                {
                    Uri uri = new Uri(lastHttpCommand);
                    WebRequest webRequest = WebRequest.Create(uri);

                    if (TraceLogEnabled == true)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.Send, lastHttpCommand);
                    }

                    HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                    StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());
                    text = streamReader.ReadLine();
                    while (state == State.QueryBalance && (text != null))
                    {
                        if (TraceLogEnabled == true)
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, text);
                        }

                        if (text.ToUpperInvariant().StartsWith("CREDIT:"))
                        {
                            lastActivityTime = DateTime.Now;
                            lastSendTime = DateTime.MaxValue;
                            resultLines = text.Split(':');
                            if (resultLines.Length >= 2)
                            {
                                statistics.credits = resultLines[1].Trim();
                                PostStatistics(PluginData.SetStatisticsToXml(statistics));
                            }

                            state = State.Authenticated;
                        }
                        else if (text.ToUpperInvariant().StartsWith("ERR:"))
                        {
                            errorString = string.Format(Resources.GetString("ClickatellGateway.Error.QueryBalance"), text.Trim());
                            st = new StackTrace(new StackFrame(true));
                            PostEventLog(DateTime.Now, EventError, errorString, errorString + "\r\n" + st.ToString());

                            state = State.Idle;
                        }

                        text = streamReader.ReadLine();
                    }

                    streamReader.Close();
                }
                catch (Exception ex)
                {
                    PostEventLog(DateTime.Now, EventWarning, ex.Message, ex.ToString());
                }

                if (state == State.QueryBalance)
                {
                    errorString = Resources.GetString("ClickatellGateway.Error.QueryBalanceTimeout");
                    st = new StackTrace(new StackFrame(true));
                    PostEventLog(DateTime.Now, EventWarning, errorString, errorString + "\r\n" + st.ToString());

                    state = State.Idle;
                }
            }
        }

        /// <summary>
        /// Turns the start and end of quiet hours into PauseSending or ResumeSending, then applies
        /// whichever flags are set, pause first and resume second, so if both are set the gateway
        /// ends up resumed. quietHourLog suppresses the generic pause or resume log when the
        /// quiet-hour message was already written.
        /// </summary>
        private void CheckPauseResume()
        {
            bool quietHourLog = false;
            if (IsQuietHour(quietHoursList) != isQuietHour)
            {
                isQuietHour = !isQuietHour;
                if (isQuietHour)
                {
                    this.PauseSending = true;
                    PostEventLog(DateTime.Now, EventWarning, "Quiet hours started, sending messages paused", "");
                    if (this.TraceLogEnabled == true)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Quiet hours started, sending messages paused");
                    }
                }
                if (!isQuietHour)
                {
                    this.ResumeSending = true;
                    PostEventLog(DateTime.Now, EventWarning, "Quiet hours ended, sending messages resumed", "");
                    if (this.TraceLogEnabled == true)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Quiet hours ended, sending messages resumed");
                    }
                }

                quietHourLog = true;
            }

            // Pausing sets ConcurrentCalls to 0 and reports the new capacity. It also fails the
            // queued messages through CleanupUnhandledMessageOutList, which leaves the in-flight
            // message to finish.
            if (PauseSending)
            {
                this.ConcurrentCalls = 0;
                UpdateMessageOutCapacity();

                if (SendEnabled && ReceiveEnabled)
                {
                    gatewayStatus = Resources.GetString("Status.SendPausedReceiveReady");
                }
                else if (SendEnabled)
                {
                    gatewayStatus = Resources.GetString("Status.SendPaused");
                }
                else if (ReceiveEnabled)
                {
                    gatewayStatus = Resources.GetString("Status.ReceiveReady");
                }
                if (authenticated)
                {
                    UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                }

                CleanupUnhandledMessageOutList();

                if (!quietHourLog)
                {
                    PostEventLog(DateTime.Now, EventWarning, "Sending messages paused", "");
                    if (this.TraceLogEnabled == true)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Sending messages paused");
                    }
                }
                PauseSending = false;
            }

            // Resuming restores ConcurrentCalls from the configured maximum batch size and reports
            // the capacity again.
            if (ResumeSending)
            {
                this.ConcurrentCalls = gatewayConfiguration.gatewayInfo.maximumBatchSize;
                UpdateMessageOutCapacity();

                if (SendEnabled && ReceiveEnabled)
                {
                    gatewayStatus = Resources.GetString("Status.SendReceiveReady");
                }
                else if (SendEnabled)
                {
                    gatewayStatus = Resources.GetString("Status.SendReady");
                }
                else if (ReceiveEnabled)
                {
                    gatewayStatus = Resources.GetString("Status.ReceiveReady");
                }
                if (authenticated)
                {
                    UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                }

                if (!quietHourLog)
                {
                    PostEventLog(DateTime.Now, EventWarning, "Sending messages resumed", "");
                    if (this.TraceLogEnabled == true)
                    {
                        SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Sending messages resumed");
                    }
                }
                ResumeSending = false;
            }
        }

        private string MakeClickatellAuthenticationString(PluginData.GatewayInfo gatewayInfo)
        {
            string result = "";

            if (!(gatewayInfo.host.ToLowerInvariant().StartsWith("https://") || gatewayInfo.host.ToLowerInvariant().StartsWith("http://")))
            {
                result += "https://";
            }

            result += gatewayInfo.host;
            result += "/http/auth";
            
            result += "?api_id=" + HttpUtility.UrlEncode(gatewayInfo.apiId);
            result += "&user=" + HttpUtility.UrlEncode(gatewayInfo.userName);
            result += "&password=" + HttpUtility.UrlEncode(gatewayInfo.password);

            return result;
        }

        /// <summary>
        /// Builds the send URL and also changes messageOut itself. The sender may be replaced by
        /// the default, the type string is normalised, and the text may have line endings converted
        /// and be truncated. Results built afterwards therefore report the altered message.
        /// </summary>
        private string MakeClickatellSendString(MessageOutInfo messageOut, PluginData.GatewayInfo gatewayInfo)
        {
            string result = "";
            string[] resultLines;
            string concat = "";
            bool fromApproved;
            PluginData.MessageTypeOptions messageType = gatewayInfo.messageType;

            int maxParts, i;
          
            if (!(gatewayInfo.host.ToLowerInvariant().StartsWith("https://") || gatewayInfo.host.ToLowerInvariant().StartsWith("http://")))
            {
                result += "https://";
            }

            result += gatewayInfo.host;
            result += "/http/sendmsg";

            result += "?session_id=" + HttpUtility.UrlEncode(sessionId);

            // Extra configured parameters are appended as written, without encoding.
            if (gatewayInfo.httpParameters != "")
            {
                result += "&" + gatewayInfo.httpParameters;
            }

            // The '+' is stripped from both ends of the recipient. Example: "+15551234" is sent as
            // "15551234".
            result += "&to=" + HttpUtility.UrlEncode(messageOut.to.Trim('+'));

            // An empty sender, or one that matches no approved entry, is replaced by the default
            // sender. Matching ignores letter case and surrounding '+'. If the default is also
            // empty, no from parameter is sent.
            if (messageOut.from == "")
            {
                messageOut.from = gatewayInfo.defaultFrom;
            }
            else
            {
                fromApproved = false;
                for (i = 0; i < gatewayInfo.approvedFromList.Length; i++)
                {
                    if (messageOut.from.Trim('+').ToUpperInvariant() == gatewayInfo.approvedFromList[i].Trim('+').ToUpperInvariant())
                    {
                        fromApproved = true;
                    }
                }

                if (!fromApproved)
                {
                    messageOut.from = gatewayInfo.defaultFrom;
                }
            }

            if (messageOut.from != "")
            {
                // The sender is URL-encoded with code page 1252 rather than the default UTF-8.
                result += "&from=" + HttpUtility.UrlEncode(messageOut.from.Trim('+'), System.Text.Encoding.GetEncoding(1252));
            }

            // The message's type prefix overrides the configured type. The checks are separate
            // ifs, so each one that matches applies in turn. "sms.binary" must match exactly, and
            // any type ending in "flash", such as "sms.text.flash", adds msg_type=SMS_FLASH, which
            // is sent only for non-binary messages.
            if (messageOut.messageType.ToLowerInvariant().StartsWith("sms.automatic"))
            {
                messageType = PluginData.MessageTypeOptions.Automatic;
            }
            if (messageOut.messageType.ToLowerInvariant().StartsWith("sms.text"))
            {
                messageType = PluginData.MessageTypeOptions.StandardText;
            }
            if (messageOut.messageType.ToLowerInvariant().StartsWith("sms.unicode"))
            {
                messageType = PluginData.MessageTypeOptions.Unicode;
            }
            if (messageOut.messageType.ToLowerInvariant() == "sms.binary")
            {
                messageType = PluginData.MessageTypeOptions.Data;
            }
            if (messageOut.messageType.ToLowerInvariant().EndsWith("flash"))
            {
                concat = "msg_type=SMS_FLASH";
            }

            if (messageType == PluginData.MessageTypeOptions.Automatic)
            {
                messageType = GetAutomaticMessageType(messageOut.message);
            }

            // Rewrites the type string to the encoding actually used, so the flash suffix and
            // "automatic" do not survive into later results.
            switch (messageType)
            {
                case PluginData.MessageTypeOptions.Unicode:
                    messageOut.messageType = "sms.unicode";
                    break;
                case PluginData.MessageTypeOptions.Data:
                    messageOut.messageType = "sms.binary";
                    break;
                default:
                    messageOut.messageType = "sms.text";
                    break;
            }

            // Binary messages are comma-separated. One part becomes data. Two parts become udh
            // then data. With three parts the first is ignored and the others become udh and data.
            // Any other count is sent as text cut to 160 characters.
            if (messageType == PluginData.MessageTypeOptions.Data)
            {
                resultLines = messageOut.message.Split(',');
                if (resultLines.Length == 1)
                {
                    result += "&data=" + HttpUtility.UrlEncode(resultLines[0].Trim());
                }
                else if (resultLines.Length == 2)
                {
                    result += "&udh=" + HttpUtility.UrlEncode(resultLines[0].Trim());
                    result += "&data=" + HttpUtility.UrlEncode(resultLines[1].Trim());
                }
                else if (resultLines.Length == 3)
                {
                    result += "&udh=" + HttpUtility.UrlEncode(resultLines[1].Trim());
                    result += "&data=" + HttpUtility.UrlEncode(resultLines[2].Trim());
                }
                else
                {
                    if (messageOut.message.Length > 160)
                    {
                        messageOut.message = messageOut.message.Substring(0, 160);
                    }
                    result += "&text=" + HttpUtility.UrlEncode(messageOut.message);
                }
            }
            else
            {
                // Converting CRLF to LF makes each line break count as one character in the length
                // calculation below.
                messageOut.message = messageOut.message.Replace("\r\n", "\n");

                if (messageType == PluginData.MessageTypeOptions.Unicode)
                {
                    maxParts = GetMaxMessageLength(messageOut.message, gatewayInfo.maxMessageParts, messageType);
                    if (maxParts < messageOut.message.Length)
                    {
                        messageOut.message = messageOut.message.Substring(0, maxParts);
                    }

                    if (messageOut.message == "")
                    {
                        // An empty message is sent as a single space, hex-encoded like any other
                        // Unicode text.
                        result += "&text=" + EncodeUnicodeMessage(" ");
                    }
                    else
                    {
                        result += "&text=" + EncodeUnicodeMessage(messageOut.message);
                    }
                    
                    result += "&unicode=1";
                }
                else
                {
                    maxParts = GetMaxMessageLength(messageOut.message, gatewayInfo.maxMessageParts, messageType);
                    if (maxParts < messageOut.message.Length)
                    {
                        messageOut.message = messageOut.message.Substring(0, maxParts);
                    }

                    if (messageOut.message == "")
                    {
                        result += "&text=" + HttpUtility.UrlEncode(" ", System.Text.Encoding.GetEncoding(1252));
                    }
                    else
                    {
                        result += "&text=" + HttpUtility.UrlEncode(messageOut.message, System.Text.Encoding.GetEncoding(1252));
                    }
                }

                // concat carries the configured maximum part count, which GetMaxMessageLength also
                // used to cut the text.
                result += "&concat=" + HttpUtility.UrlEncode(gatewayInfo.maxMessageParts.ToString());
                if (concat != "")
                {
                    result += "&" + concat;
                }
            }

            return result;
        }

        private string MakeClickatellStatusRequestString(PluginData.GatewayInfo gatewayInfo, string messageId)
        {
            string result = "";

            if (!(gatewayInfo.host.ToLowerInvariant().StartsWith("https://") || gatewayInfo.host.ToLowerInvariant().StartsWith("http://")))
            {
                result += "https://";
            }

            result += gatewayInfo.host;
            result += "/http/getmsgcharge";

            result += "?session_id=" + HttpUtility.UrlEncode(sessionId);
            result += "&apimsgid=" + HttpUtility.UrlEncode(messageId);

            return result;
        }

        private string MakeClickatellPingString(PluginData.GatewayInfo gatewayInfo)
        {
            string result = "";

            if (!(gatewayInfo.host.ToLowerInvariant().StartsWith("https://") || gatewayInfo.host.ToLowerInvariant().StartsWith("http://")))
            {
                result += "https://";
            }

            result += gatewayInfo.host;
            result += "/http/ping";

            result += "?session_id=" + HttpUtility.UrlEncode(sessionId);

            return result;
        }

        private string MakeClickatellBalanceString(PluginData.GatewayInfo gatewayInfo)
        {
            string result = "";

            if (!(gatewayInfo.host.ToLowerInvariant().StartsWith("https://") || gatewayInfo.host.ToLowerInvariant().StartsWith("http://")))
            {
                result += "https://";
            }

            result += gatewayInfo.host;
            result += "/http/getbalance";

            result += "?session_id=" + HttpUtility.UrlEncode(sessionId);

            return result;
        }

        /// <summary>
        /// Encodes text as UTF-16 big-endian bytes, each written as two uppercase hex digits.
        /// Example: "Hé" becomes "004800E9". A character outside the Basic Multilingual Plane takes
        /// eight digits.
        /// </summary>
        private string EncodeUnicodeMessage(string originalMessage)
        {
            string result = "";

            byte[] bytes = System.Text.Encoding.BigEndianUnicode.GetBytes(originalMessage);
            for (int i = 0; i < bytes.Length; i++)
            {
                result += bytes[i].ToString("X2");
            }

            return result;
        }

        /// <summary>
        /// Returns StandardText when every character is in the GSM default or escape set, with
        /// spaces removed from the escape set before the lookup. Otherwise it returns Unicode,
        /// stopping at the first character outside the set. An empty message is StandardText.
        /// </summary>
        private PluginData.MessageTypeOptions GetAutomaticMessageType(string message)
        {
            int i;
            PluginData.MessageTypeOptions messageType = PluginData.MessageTypeOptions.StandardText;

            string charSet = PluginData.GsmDefaultCharSet + PluginData.GsmEscapeCharSet.Replace(" ", "");
            for (i = 0; (messageType == PluginData.MessageTypeOptions.StandardText && i < message.Length); i++)
            {
                if (charSet.IndexOf(message[i]) == -1)
                {
                    messageType = PluginData.MessageTypeOptions.Unicode;
                }
            }

            return messageType;
        }

        /// <summary>
        /// Returns how many characters of the message to keep. In StandardText, escape-set
        /// characters count twice. Up to 160 weighted characters the whole message is kept. Beyond
        /// that each part holds 160 when only one part is allowed, otherwise 153, and the longest
        /// prefix fitting maxMessageParts parts is kept. Example: 200 plain characters with one
        /// part keeps 160, and with two parts (306) keeps all 200.
        /// </summary>
        private int GetMaxMessageLength(string message, int maxMessageParts, PluginData.MessageTypeOptions messageType)
        {
            int maxLength = message.Length;
            int messageLength = message.Length;
            string escapeCharSet = PluginData.GsmEscapeCharSet.Replace(" ", "");

            int messagePartSize;

            if (messageType == PluginData.MessageTypeOptions.StandardText)
            {
                int i;
                for (i = 0; (i < message.Length); i++)
                {
                    if (escapeCharSet.IndexOf(message[i]) != -1)
                    {
                        messageLength++;
                    }
                }

                if (messageLength > 160)
                {
                    messagePartSize = (maxMessageParts == 1 ? 160 : 153);
                    if (messageLength > messagePartSize)
                    {
                        messageLength = 0;
                        for (i = 0; (i < message.Length); i++)
                        {
                            messageLength++;
                            if (escapeCharSet.IndexOf(message[i]) != -1)
                            {
                                messageLength++;
                            }

                            if (messageLength <= (maxMessageParts * messagePartSize))
                            {
                                maxLength = i + 1;
                            }
                        }
                    }
                }
            }
            else if (messageType == PluginData.MessageTypeOptions.Unicode)
            {
                // Unicode counts UTF-16 characters: 70 per single message, otherwise 67 per part.
                // Example: 150 characters with two parts is cut to 134. Binary and other types
                // return the full length.
                if (message.Length > 70)
                {
                    messagePartSize = (maxMessageParts == 1 ? 70 : 67);
                    if (message.Length > (messagePartSize * maxMessageParts))
                    {
                        maxLength = (messagePartSize * maxMessageParts);
                    }
                }
            }

            return maxLength;
        }

        /// <summary>
        /// Codes 4, 5, 6, 7, 9, 10, 12, 13 and 14 are final. The descriptions in
        /// GetStatusCodeString show them as received, cancelled, expired or failed. Every other
        /// value, including the parse-failure value -1, returns false, so StatusRequest posts no
        /// update for it.
        /// </summary>
        public bool IsPermanentStatusCode(int statusCode)
        {
            bool result = false;

            switch (statusCode)
            {
                case 4:
                    result = true;
                    break;
                case 5:
                    result = true;
                    break;
                case 6:
                    result = true;
                    break;
                case 7:
                    result = true;
                    break;
                case 9:
                    result = true;
                    break;
                case 10:
                    result = true;
                    break;
                case 12:
                    result = true;
                    break;
                case 13:
                    result = true;
                    break;
                case 14:
                    result = true;
                    break;
            } 

            return result;
        }

        /// <summary>
        /// Maps a status code to the description used as errorText in status-error updates. Codes
        /// outside 1 to 14, including -1, get "Unknown clickatell error".
        /// </summary>
        public string GetStatusCodeString(int statusCode)
        {
            string result = "";

            result = "Unknown clickatell error";

            switch (statusCode)
            {
                case 1: //Message unknown
                    result = "The message ID is incorrect or reporting is delayed.";
                    break;
                case 2: //Message queued
                    result = "The message could not be delivered and has been queued for attempted redelivery.";
                    break;
                case 3: //Delivered to gateway
                    result = "Delivered to the upstream gateway or network (delivered to the recipient).";
                    break;
                case 4: //Received by recipient
                    result = "Confirmation of receipt on the handset of the recipient.";
                    break;
                case 5: //Error with message
                    result = "There was an error with the message, probably caused by the content of the message itself.";
                    break;
                case 6: //User cancelled message
                    result = "The message was terminated by a user (stop message command) or by our staff.";
                    break;
                case 7: //Error delivering message
                    result = "An error occurred delivering the message to the handset.";
                    break;
                case 8: //OK
                    result = "Message received by gateway.";
                    break;
                case 9: //Routing error
                    result = "The routing gateway or network has had an error routing the message.";
                    break;
                case 10: //Message expired
                    result = "Message has expired before we were able to deliver it to the upstream gateway. No charge applies.";
                    break;
                case 11: //Message queued for later delivery
                    result = "Message has been queued at the gateway for delivery at a later time (delayed delivery).";
                    break;
                case 12: //Out of credit
                    result = "The message cannot be delivered due to a lack of funds in your account. Please re-purchase credits.";
                    break;
                case 13: //Cancelled
                    result = "The message was terminated by the Clickatell staff.";
                    break;
                case 14: //Maximum MT exceeded
                    result = "The allowable amount for MT messaging has been exceeded..";
                    break;
            };

            return result;
        }

        #endregion
    }
}
