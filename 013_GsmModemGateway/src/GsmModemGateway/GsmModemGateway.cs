/*
 * Drives a GSM modem through AT commands as a gateway plugin thread. Run loops until Stopping, and
 * each pass calls StateMachine, which reads one modem line and hands it to the handler for the
 * current State and compatibility mode, then checks whether the awaited command has stalled.
 * Handlers move forward by sending the next command and setting lastModemCommand and state, so
 * those two fields together name the reply being waited for; an empty reply with
 * noModemResponseRequired set is the cue for a handler to start its step. Outgoing messages are
 * taken from the host queue, encoded to PDUs, submitted with AT+CMGS and reported through
 * PostMessageOutResult. Received PDUs, USSD replies and caller IDs all pass through
 * HandleMessageIn. Send limits, quiet hours, reboot options and disable-on-error rules adjust
 * capacity, restart the modem or disable the gateway.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;
using Weldador;
using System.Xml;
using System.Globalization;
using System.Web;

namespace GsmModemGateway
{
    /// <summary>
    /// Keeps the whole modem session in fields rather than parameters. The handlers share state,
    /// lastModemCommand, messageOut, sendPDUList and pduIndexList, and each one decides its next
    /// step from the pair state plus lastModemCommand.
    /// </summary>
    public class GsmModemGateway : Weldador.GatewayPluginThread
    {
        private const int communicationTimeout = 10000;

        /*******************************************************
        *                                                      *
        * Helper Members                                       *
        *                                                      *
        ********************************************************/

        private PluginData.Gateway gatewayConfiguration = new PluginData.Gateway();
        /// <summary>
        /// Counters and modem identity, posted to the host as XML by PostStatistics; the
        /// constructor loads the stored copy. It also holds lastMessageReference and
        /// lastConcatReference, which MakePduList passes by ref to the PDU encoders, and the
        /// send-limit bookkeeping, so those values carry on from whatever statistics the host
        /// stored.
        /// </summary>
        private PluginData.GatewayStatistics statistics = new PluginData.GatewayStatistics();

        private string gatewayId;
        private string gatewayName;
        /// <summary>
        /// True only when the configuration value is exactly "1". It skips the
        /// reset-before-initialization reboot on the first connect and is cleared as soon as
        /// HandleStateIdle or HandleModemLogon starts initialization without rebooting.
        /// </summary>
        private bool suppressInitialReboot;
        /// <summary>
        /// Per-gateway SQLite store for the parts of multipart messages. HandleMessageIn hands
        /// parts to it for combining, and CleanupTimedOutMessageInParts takes back parts that never
        /// completed.
        /// </summary>
        private Weldador.PartialMessageDatabase messageDatabase;
        private Weldador.HTTPCallbacks httpCallbacks;

        private System.DateTime lastCleanupTime = System.DateTime.Now;
        private System.DateTime lastDailyReset = System.DateTime.Now;
        /// <summary>
        /// Starts at MinValue so the first send-delay check in HandleStateSelectAction has already
        /// expired; every message that completes or fails stamps it again.
        /// </summary>
        private System.DateTime lastMessageSent = System.DateTime.MinValue;

        /// <summary>
        /// How long one messageOut may stay in progress, measured from its sendStartTime, before
        /// CleanupTimedOutMessage fails it. LoadConfiguration adds the configured send delay to it,
        /// because parts of one message can be spaced apart by that delay.
        /// </summary>
        private System.TimeSpan sendActivityTimeout = new System.TimeSpan(0, 0, 120);
        private System.TimeSpan dailyResetTimeout = new System.TimeSpan(24, 0, 0);

        /// <summary>
        /// Refreshed on every idle pass while AcceptMessageOut is true. Run compares it with 120
        /// seconds to choose between failing every queued message and failing only a timed-out one.
        /// </summary>
        private System.DateTime lastAcceptMessageOut = System.DateTime.Now;
        private System.TimeSpan acceptMessageOutTimeout = new System.TimeSpan(0, 0, 120);

        /// <summary>
        /// Parts of a multipart message older than this one hour are released uncombined by
        /// CleanupTimedOutMessageInParts.
        /// </summary>
        private System.TimeSpan smsInPartsTimeout = new System.TimeSpan(1, 0, 0);

        /// <summary>
        /// Messages already taken from the host queue by GetMessageOutList but not yet started.
        /// GetNextMessageOut removes from the front, so messages are sent in the order the host
        /// queued them.
        /// </summary>
        private System.Collections.ArrayList pendingMessageOutList = new System.Collections.ArrayList();
        /// <summary>
        /// Counts failed sends since the last success. Run disables the gateway once it reaches
        /// disableOnFailedMessages, if that setting is above zero. Command timeouts and error
        /// replies raise it; a fully sent message sets it back to zero.
        /// </summary>
        private int consectutiveFailedMessageCount;
        /// <summary>
        /// The raw "code:count" rule from the configuration. LoadConfiguration splits it into
        /// disableOnModemErrorCode and disableOnModemErrorCount, and HandleDisableOnModemError
        /// counts matching +CMS errors in currentModemErrorCount.
        /// </summary>
        private string disableOnModemErrors = "";
        private string disableOnModemErrorCode = "";
        private int disableOnModemErrorCount;
        private int currentModemErrorCount;

        /// <summary>
        /// The outgoing message being worked on, or null. Every path that finishes it posts a
        /// MessageOutResultInfo first and then sets it to null, and HandleStateSelectAction only
        /// fetches a new message while no unfinished one is waiting for further parts.
        /// </summary>
        private Weldador.PluginThread.MessageOutInfo messageOut;
        private bool isQuietHour;
        /// <summary>
        /// True from the end of an initialization sequence until ResetConnection or HandleReboot
        /// clears it; CheckPauseResume only pushes status to the host while it is set, so a pause
        /// during startup does not report the gateway ready.
        /// </summary>
        private bool modemInitialized;
        /// <summary>
        /// Current phase of the session. StateMachine dispatches each modem line by this value, the
        /// timeout check skips Wait and Reboot, and Run sleeps longer in Idle, Wait and Reboot.
        /// </summary>
        private State state;
        /// <summary>
        /// The AT command whose reply is awaited. Handlers set it right after sending, and the next
        /// line is read against it. Setting it without sending anything, as the PIN steps do, is
        /// how a handler jumps to another step of a sequence.
        /// </summary>
        private ModemCommand lastModemCommand;
        private LogonState logonState;
        /// <summary>
        /// Encoded PDUs of the current message; sendPDUListIndex is the next part to submit. Both
        /// outlive a single pass, so when a send delay spaces the parts apart
        /// HandleStateSelectAction can resume with the next part later.
        /// </summary>
        private string[] sendPDUList;
        private int sendPDUListIndex;
        private PduType pduType;
        private bool storeSignalQuality;
        /// <summary>
        /// When true, StateMachine runs the current handler in the next pass with an empty response
        /// even if the modem sent nothing, and handlers treat that empty string as the cue to start
        /// their step. A line read in that same pass is still checked for PDU and USSD content
        /// before it is dropped.
        /// </summary>
        private bool noModemResponseRequired;
        /// <summary>
        /// Messages started in the current back-to-back run. HandleStateSendSms compares it with
        /// receivePollAfterMaximumSendBatch so that a long queue still lets receive polling in
        /// between.
        /// </summary>
        private int sendSmsBatchCount;
        /// <summary>
        /// Set by a +CLIP or RING line when hang-up is configured; HandleStateSelectAction sends
        /// the hang-up command on its next call and clears it.
        /// </summary>
        private bool forceModemHangup;
        /// <summary>
        /// Set by HandleReboot; HandleStateIdle and HandleModemLogon read it before deciding
        /// whether the reset-before-initialization reboot is due.
        /// </summary>
        private bool initialRebootHandled;
        /// <summary>
        /// Storages read from AT+CPMS=? during initialization; when set, receiving walks through
        /// each one in turn using memoryLocationIndex. It stays null in Advanced PDU mode, where
        /// only the storage already selected is listed.
        /// </summary>
        private string[] memoryLocationList;
        private int memoryLocationIndex;
        /// <summary>
        /// The text-mode message being assembled from its +CMGL header and the body lines after it;
        /// it is handed to HandleMessageIn when the next header or the final OK arrives.
        /// </summary>
        private Weldador.PluginThread.MessageInInfo messageInTextMode;

        private System.DateTime sendStartTime = System.DateTime.Now;
        private System.DateTime lastReceiveTime = System.DateTime.Now - new System.TimeSpan(0, 1, 0);
        private System.Random random = new System.Random();
        private System.Collections.ArrayList messageIdRecordList = new System.Collections.ArrayList();
        private string[] quietHoursList = new string[0];
        private ModemCommunication modemCommunication = new ModemCommunication();
        /// <summary>
        /// Encoded SMSC address written in front of each submitted PDU. It stays empty until a
        /// configured or reported SMSC is encoded, and is replaced by "00" at the first "&gt;"
        /// prompt if still empty.
        /// </summary>
        private string smscPduString = "";
        /// <summary>
        /// Reply timeout for ordinary commands. PDU submissions use sendTimeout instead, which
        /// LoadConfiguration sets from the configuration in seconds.
        /// </summary>
        private System.TimeSpan commandTimeout = new System.TimeSpan(0, 0, 30);
        private System.TimeSpan sendTimeout = new System.TimeSpan(0, 0, 45);
        private System.DateTime lastSignalQualityCheck = System.DateTime.Now;
        private System.DateTime lastCmglCheck = System.DateTime.Now;
        /// <summary>
        /// Starts at MinValue so StateMachine tries to open the port on its first pass; later
        /// attempts are spaced by openPortTimeout.
        /// </summary>
        private System.DateTime openPortStart = System.DateTime.MinValue;
        private System.TimeSpan openPortTimeout = new System.TimeSpan(0, 0, 5);
        private System.DateTime pinWaitingStart = System.DateTime.Now;
        private System.TimeSpan pinWaitingTimeout = new System.TimeSpan(0, 0, 15);
        /// <summary>
        /// The first signal check runs 10 seconds after initialization. HandleStateSelectAction
        /// then switches this to 10 minutes, and only checks made at the 10-minute pace are added
        /// to the signal-quality counters.
        /// </summary>
        private System.TimeSpan signalQualityTimeout = new System.TimeSpan(0, 0, 10);
        private System.DateTime rebootStart = System.DateTime.Now;
        private System.DateTime sendSmsPauseStart = System.DateTime.Now;
        /// <summary>
        /// Keyed by modem storage index, with the PDU listed under that index as value. Keys
        /// prefixed "SkipCMGD" hold PDUs that matched no index; they are delivered but never
        /// deleted from the modem.
        /// </summary>
        private System.Collections.Hashtable pduIndexList = new System.Collections.Hashtable();
        /// <summary>
        /// Empty until the +CMGS reference of the current part arrives; in PDU mode the OK that
        /// ends a part is only accepted once it is set. Its shape is gatewayId:to:reference.
        /// </summary>
        private string sendMessageId = "";
        /// <summary>
        /// Everything submitted for the current message, parts joined by commas, reported as the
        /// result's pdu field.
        /// </summary>
        private string sendPduString = "";
        /// <summary>
        /// Last caller number and when it was seen, so a repeated +CLIP for the same caller is
        /// reported at most once per 10 seconds.
        /// </summary>
        private string lastCallerIdentification = "";
        private System.DateTime lastCallerIdentificationTime = System.DateTime.MinValue;
        /// <summary>
        /// Logon trigger text mapped to the reply that is sent when that text appears in a modem
        /// line; entries are removed as they are matched.
        /// </summary>
        private System.Collections.Hashtable modemLogonParameters = new System.Collections.Hashtable();
        /// <summary>
        /// USSD string last sent. Replies that arrive later as +CUSD lines are reported as coming
        /// from it, together with lastUssdUserId and lastUssdCommandTime.
        /// </summary>
        private string ussdCommand = "";
        private System.DateTime lastUssdCommandTime = System.DateTime.MinValue;
        private string lastUssdUserId = "";
        /// <summary>
        /// Storage to select with AT+CPMS during initialization. It starts as "SM", becomes the
        /// third storage reported by AT+CPMS?, and is emptied when it already equals the first
        /// storage, which skips the selection step.
        /// </summary>
        private string defaultMessageStorage = "SM";
        /// <summary>
        /// While false, during a +CMGL listing, StateMachine does not pass hex lines to HandlePdu
        /// itself, so listed PDUs are handled only once, from pduIndexList.
        /// </summary>
        private bool pduDetectionEnabled = true;
        /// <summary>
        /// Index currently being deleted with AT+CMGD, and the last +CMGL index seen, to which the
        /// next PDU line of a listing belongs.
        /// </summary>
        private string lastCmgdKey = "";
        private string lastCmglKey = "";

        /*******************************************************
        *                                                      *
        * Run                                                  *
        *                                                      *
        ********************************************************/

        public GsmModemGateway(string gatewayId, System.Collections.Hashtable configuration)
            : base(gatewayId, "", configuration)
        {
            this.gatewayId = gatewayId;

            // The gateway name doubles as moduleName, which appears in event texts and in the
            // server command built by DisableGateway.
            this.gatewayName = ThreadBase.GetHashtableValue(configuration, "GatewayName", "");
            this.moduleName = gatewayName;

            this.Configuration = Weldador.ThreadBase.GetHashtableValue(configuration, "Configuration", "");

            // An empty value keeps the trace folder of the base class.
            string registryPath = ThreadBase.GetHashtableValue(configuration, "LogFolderPath", "");
            if (registryPath != "")
            {
                this.TraceLogFolderPath = registryPath;
            }

            string path = ThreadBase.GetHashtableValue(configuration, "pluginDataPath", "");

            suppressInitialReboot = Weldador.ThreadBase.GetHashtableValue(configuration, "SuppressInitialReboot", "0")=="1";

            // Callbacks start with the global options as they are now; StateMachine pushes later
            // changes through ChangeSettings when GlobalOptionsChanged is set.
            httpCallbacks = new HTTPCallbacks(
                Weldador.ThreadBase.GlobalOptions.httpCallBacksWebPage,
                Weldador.ThreadBase.GlobalOptions.httpCallBacksUsePostMethod,
                Weldador.ThreadBase.GlobalOptions.httpCallBacksUseMinimalClient,
                Weldador.ThreadBase.GlobalOptions.httpCallBacksTimeout);

            // Statistics are loaded before Run calls LoadConfiguration, so InitializeSendLimit can
            // resume the send-limit count stored with them.
            LoadStatistics(configuration);

            // The database lives at pluginDataPath/Gateway.<id>/MessageExchange.sqlite.
            // CreateDirectory does nothing when the folder already exists; with an empty
            // pluginDataPath the folder is relative to the working directory.
            string messageDatabasePath = Path.Combine(path, "Gateway." + gatewayId);
            Directory.CreateDirectory(messageDatabasePath);
            messageDatabasePath = Path.Combine(messageDatabasePath, "MessageExchange.sqlite");
            messageDatabase = new Weldador.PartialMessageDatabase(messageDatabasePath);
        }

        /// <summary>
        /// Thread body: starts the base thread, loads configuration, then calls StateMachine in a
        /// loop until Stopping is set, and finally closes the port, fails outstanding messages and
        /// flushes the logs. An exception in one pass is logged and the loop goes on.
        /// </summary>
        public void Run()
        {
            // Start is called outside the try block, so a failing configuration load still leaves
            // the thread started and looping.
            Start();

            try
            {
                // A failed load is logged, and the loop still runs with the default gateway
                // configuration created with the field.
                LoadConfiguration();
                UpdateStatus("Status", "Initializing");
                PostEventLog(DateTime.Now, ThreadBase.EventInformation, "GSM modem gateway \"" + moduleName + "\" started.", "");
                if (TraceLogEnabled)
                {
                    SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "GSM modem gateway \"" + moduleName + "\" started.");
                }
            }
            catch (Exception exception)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message, exception.ToString());
            }

            while (Stopping == false)
            {
                try
                {
                    // Housekeeping only runs when no modem command is awaited, so it never fails
                    // or restarts a message in the middle of an exchange.
                    if (state == State.Idle || state == State.Wait)
                    {
                        // while sending no check for accepting message out, lastAcceptMessageOut is
                        // initialized with current time, so when we stop sending messages, we have
                        // 120 seconds to accept new message out
                        if (AcceptMessageOut)
                        {
                            lastAcceptMessageOut = System.DateTime.Now;
                        }
                        
                        HandleMessageListFromHost();
                        StateMachine();

                        // ClearStatistics is a host request flag; it is cleared after the zeroed
                        // statistics have been posted.
                        if (ClearStatistics)
                        {
                            statistics = PluginData.ClearStatistics(statistics);
                            PostStatistics(PluginData.SetStatisticsToXml(statistics));
                            ClearStatistics = false;
                        }

                        // Cleanup runs at most every 120 seconds. GetNextMessageOut also restamps
                        // lastCleanupTime, so cleanup is pushed back each time a message is
                        // started.
                        if (IsTimeout(ref lastCleanupTime, new System.TimeSpan(0, 0, 120)))
                        {
                            // AcceptMessageOut is cleared by ResetConnection and HandleReboot and
                            // set again only when initialization completes, so this branch is
                            // taken once the modem has been unavailable for more than 120 seconds.
                            if (IsTimeout(ref lastAcceptMessageOut, new System.TimeSpan(0, 0, 120)))
                            {
                                // Max. 120 seconds time is reserved to accept message out and discard accidentally received messages out.
                                CleanupAllMessages();
                            }
                            else
                            {
                                // Only check for timed out messages when we keep losing messages out
                                CleanupTimedOutMessage();
                            }
                            // Expired parts of multipart messages are flushed on the same
                            // 120-second schedule, whichever branch ran above.
                            CleanupTimedOutMessageInParts();

                            lastCleanupTime = System.DateTime.Now;
                        }
                        // The daily reset waits for a pass with no message in progress, then
                        // counts the next 24 hours from the moment it actually ran.
                        if ((gatewayConfiguration.gatewayInfo.resetDaily) && (messageOut == null) && IsTimeout(ref lastDailyReset, dailyResetTimeout))
                        {
                            lastDailyReset = System.DateTime.Now;
                            PostEventLog(DateTime.Now, ThreadBase.EventInformation, Resources.GetString("GSM0705Gateway.Error.DailyReset"), "");
                            HandleReboot();
                        }
                    }
                    else
                    {
                        HandleMessageListFromHost();
                        StateMachine();
                    }
                    // Checked every pass, in every state. A limit of zero switches the rule off.
                    if ((gatewayConfiguration.gatewayInfo.disableOnFailedMessages > 0) &&
                        (consectutiveFailedMessageCount >= gatewayConfiguration.gatewayInfo.disableOnFailedMessages))
                    {
                        string eventString = string.Format("The set limit of {0} consectutive failed message parts reached, gateway will be disabled.", consectutiveFailedMessageCount);
                        PostEventLog(DateTime.Now, ThreadBase.EventWarning, eventString, "");
                        if (TraceLogEnabled)
                        {
                            SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, eventString);
                        }
                        // DisableGateway only posts a server command; the loop itself does not
                        // stop here.
                        DisableGateway();
                    }
                    // Warnings and errors raised by the message database are forwarded to the
                    // event log on every pass.
                    CheckDatabaseEventLog();
                }
                catch (Exception exception)
                {
                    PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message, exception.ToString());
                }
                // A longer sleep while no exchange is in flight; the 10 ms sleep keeps replies
                // flowing during initialization, receiving and sending.
                if (state == State.Idle || state == State.Wait || state == State.Reboot)
                {
                    Thread.Sleep(250);
                }
                else
                {
                    Thread.Sleep(10);
                }
            }

            // Stop gateway

            try
            {
                // Shutdown order: close the port, stop accepting messages, close the database,
                // then fail anything still in progress or queued.
                if (modemCommunication.IsPortOpen)
                {
                    modemCommunication.ClosePort();
                    if (modemCommunication.IsPortOpen == false)
                    {
                        PostEventLog(DateTime.Now, ThreadBase.EventInformation, Resources.GetString("GSM0705Gateway.Information.PortClosed"), "");
                    }
                }
                UpdateStatus(false, false, false, "Initializing");
                AcceptMessageOut = false;
                

                messageDatabase.Close();
                CheckDatabaseEventLog();

                // Runs after the port is closed, so the message in progress and every pending one
                // are reported to the host as failed.
                CleanupAllMessages();

                // Modem identity is blanked before the final statistics are posted, since it is
                // read again on the next start.
                ClearGsmModemStatistics();
                PostStatistics(PluginData.SetStatisticsToXml(statistics));

                PostEventLog(DateTime.Now, ThreadBase.EventInformation, "GSM modem gateway \"" + moduleName + "\" stopped.", "");
                // Lines still queued in ModemCommunication are written before the stop line so the
                // trace stays in order.
                if (TraceLogEnabled)
                {
                    ModemCommunication.CommunicationLine communicationLine;
                    communicationLine = modemCommunication.GetCommunicationLine();
                    while (communicationLine != null)
                    {
                        if (TraceLogEnabled)
                        {
                            switch (communicationLine.communicationType)
                            {
                                case ModemCommunication.CommunicationType.Send:
                                    SaveTraceLogLine(communicationLine.communicationLogTime, ThreadBase.TraceLogType.Send, communicationLine.communicationLog);
                                    break;
                                case ModemCommunication.CommunicationType.Receive:
                                    SaveTraceLogLine(communicationLine.communicationLogTime, ThreadBase.TraceLogType.Receive, communicationLine.communicationLog);
                                    break;
                                default:
                                    SaveTraceLogLine(communicationLine.communicationLogTime, ThreadBase.TraceLogType.General, communicationLine.communicationLog);
                                    break;
                            }
                        }
                        communicationLine = modemCommunication.GetCommunicationLine();
                    }
                    SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "GSM modem gateway \"" + moduleName + "\" stopped.");
                }
            }
            catch (Exception exception)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message, exception.ToString());
            }
            SetStopped();
            UpdateStatus("Status", "Stopped");
        } /* Run() */


        /*******************************************************
        *                                                      *
        * Helper methods                                       *
        *                                                      *
        ********************************************************/


        private void CleanupAllMessages()
        {
            // Fails the message in progress with a gateway-stopped error, then every pending
            // message with a gateway-paused error.
            Weldador.PluginThread.MessageOutResultInfo messageResult = null;
            if (messageOut != null)
            {
                messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                messageResult.recordId = messageOut.recordId;
                messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                messageResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
                messageResult.messageType = messageOut.messageType;
                // Marked as a send attempt because this message had already been started.
                messageResult.isSendAttempt = true;
                messageResult.pdu = messageOut.pdu;
                PostMessageOutResult(messageResult);
                messageOut = null;
                // Only a message whose PDU was already written to the modem (SendPdu) uses up one
                // unit of the send limit, unless "timeout" is on the exception list.
                if (lastModemCommand == ModemCommand.SendPdu)
                {
                    if (IsSendLimitErrorCodeException("timeout") == false)
                    {
                        UpdateSendLimit(1);
                    }
                }
                statistics.failedMessages += 1;
            }

            CleanupUnhandledMessageOutList();
        }

        private void CleanupUnhandledMessageOutList()
        {
            // Pulls everything left in the host queue into pendingMessageOutList and fails all of
            // it, keeping only the message in progress.
            Weldador.PluginThread.MessageOutResultInfo messageResult = null;

            List<Weldador.PluginThread.MessageOutInfo> removeFromList = new List<Weldador.PluginThread.MessageOutInfo>();
            // GetMessageOutList uses messageOut as its loop variable and leaves it null, so the
            // current message is saved here and restored right after the call.
            Weldador.PluginThread.MessageOutInfo currentMessageOut = this.messageOut;
            GetMessageOutList();
            this.messageOut = currentMessageOut;
            foreach (Weldador.PluginThread.MessageOutInfo messageOut in pendingMessageOutList)
            {
                // The message being sent is restored after GetMessageOutList, so this comparison
                // keeps it.
                if (messageOut != this.messageOut)
                {
                    // Collected first and removed in a second loop, because removing from
                    // pendingMessageOutList while enumerating it would throw.
                    removeFromList.Add(messageOut);
                }
            }
            foreach (Weldador.PluginThread.MessageOutInfo messageOut in removeFromList)
            {
                messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                messageResult.recordId = messageOut.recordId;
                messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                messageResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayPaused");
                messageResult.messageType = messageOut.messageType;
                // Not a send attempt: these messages never reached the modem.
                messageResult.isSendAttempt = false;
                PostMessageOutResult(messageResult);
                pendingMessageOutList.Remove(messageOut);
            }
        }

        private void CleanupTimedOutMessage()
        {
            // Fails the current message once sendActivityTimeout has passed since its
            // sendStartTime, which GetNextMessageOut sets when it is fetched and
            // SendNextCMGSCommand sets again for every later part.
            if (messageOut != null)
            {
                if (IsTimeout(ref messageOut.sendStartTime, sendActivityTimeout))
                {
                    Weldador.PluginThread.MessageOutResultInfo messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                    messageResult.recordId = messageOut.recordId;
                    messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                    // The status text names the last command sent, showing the step at which the
                    // message stalled.
                    messageResult.statusText = Resources.GetString("Status.Error") + ": " + string.Format(Resources.GetString("GSM0705Gateway.Error.Timeout"), lastModemCommand);
                    messageResult.messageType = messageOut.messageType;
                    messageResult.isSendAttempt = true;
                    messageResult.pdu = messageOut.pdu;
                    PostMessageOutResult(messageResult);
                    messageOut = null;
                    if (lastModemCommand == ModemCommand.SendPdu)
                    {
                        if (IsSendLimitErrorCodeException("timeout") == false)
                        {
                            UpdateSendLimit(1);
                        }
                    }
                    PostEventLog(DateTime.Now, ThreadBase.EventError, Resources.GetString("Error.SendTimeout"), "");

                    // Recovery follows resetAfterSendError: a full reboot, a reconnect only, or
                    // straight back to Wait.
                    if (gatewayConfiguration.gatewayInfo.resetAfterSendError == PluginData.RebootOptions.FullReboot)
                    {
                        HandleReboot();
                    }
                    else if (gatewayConfiguration.gatewayInfo.resetAfterSendError == PluginData.RebootOptions.RebootModem)
                    {
                        ResetConnection();
                    }
                    else
                    {
                        HandleStateSelectAction();
                    }
                }
                // Statistics are posted whenever a message is in progress, whether it timed out or
                // not.
                PostStatistics(PluginData.SetStatisticsToXml(statistics));
            }
        }

        private void ClearGsmModemStatistics()
        {
            // Blanks only the modem identity fields; the counters, SMSC and own number are left as
            // they are.
            statistics.imei = "";
            statistics.manufacturer = "";
            statistics.model = "";
            statistics.operatorSelection = "";
            statistics.operatorNetwork = "";
            statistics.revision = "";
            statistics.lastSignalQuality = "";
        }

        private void CleanupTimedOutMessageInParts()
        {
            System.Collections.ArrayList timedOutSmsInPartsList;
            System.Collections.ArrayList removeKeyList = new System.Collections.ArrayList();

            try
            {
                // Takes at most 50 expired parts per call; any others wait for the next 120-second
                // cleanup.
                timedOutSmsInPartsList = messageDatabase.GetTimedOutSmsInPartsRecordList(smsInPartsTimeout, 50);
                if (timedOutSmsInPartsList.Count > 0)
                {
                    foreach (Weldador.PluginThread.MessageInInfo messageIn in timedOutSmsInPartsList)
                    {
                        // Switching combining off makes HandleMessageIn deliver the part as it is
                        // instead of storing it in the database again.
                        messageIn.combineMultipartMessages = false;
                        HandleMessageIn(messageIn);
                        removeKeyList.Add(messageIn.recordId);
                    }
                    string eventString = string.Format("Timeout on partially received message(s), {0} message parts transferred to the received messages list.", timedOutSmsInPartsList.Count);
                    string eventTrace = eventString + "\r\n" + new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true)).ToString();
                    PostEventLog(DateTime.Now, ThreadBase.EventError, eventString, eventTrace);
                    if (removeKeyList.Count > 0)
                    {
                        // Parts are removed from the database only after all of them were handed
                        // on; the event is logged as an error even though each part was delivered.
                        messageDatabase.RemoveSmsInPartsRecordList(removeKeyList);
                    }
                }
            }
            catch (Exception exception)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message, exception.ToString());
            }
        }

        /// <summary>
        /// Filters a received message by the whitelist, combines multipart messages through the
        /// database, applies the receive number template and posts each resulting message to the
        /// host unless an HTTP callback blocks it. An exception on one message is logged so the
        /// others in the list are still delivered.
        /// </summary>
        private void HandleMessageIn(Weldador.PluginThread.MessageInInfo messageIn)
        {
            bool acceptMessageIn = true;
            System.Collections.ArrayList recordList;
            System.Collections.ArrayList recordListCopy = new System.Collections.ArrayList();

            try
            {
                acceptMessageIn = true;
                // An empty whitelist accepts every sender.
                if (gatewayConfiguration.gatewayInfo.numberWhiteList.Length > 0)
                {
                    acceptMessageIn = Weldador.BlackWhiteList.CheckWhiteList(messageIn.from, gatewayConfiguration.gatewayInfo.numberWhiteList);
                } 
                if (acceptMessageIn)
                {
                    // Only parts of a multipart message with combining on go through the database;
                    // it returns the list of messages to deliver now.
                    if (messageIn.combineMultipartMessages == true && messageIn.totalMessageParts>1)
                    {
                        recordList = new ArrayList();
                        recordList.Add(messageIn);
                        recordListCopy = messageDatabase.StoreAndCombineMultipartMessageList(recordList);
                    }
                    else
                    {
                        // Single messages, and parts with combining off, are delivered unchanged.
                        recordListCopy.Add(messageIn);
                    }
                    bool performPostMessageIn;
                    string eventText;
                    foreach (Weldador.PluginThread.MessageInInfo messageInCopy in recordListCopy)
                    {
                        try
                        {
                            // The template rewrites the sender before the callback and the host
                            // see it.
                            messageInCopy.from = Weldador.PluginThread.GetToAddressFromTemplate (gatewayConfiguration.gatewayInfo.numberTemplateReceive, messageInCopy.from);
                            // True when callbacks are not fully enabled; the gateway flag, the
                            // global switch and the message-in option must all be on for the
                            // callback to be used. When it is false, the callback result decides
                            // below.
                            performPostMessageIn = ((gatewayConfiguration.gatewayInfo.enableHttpCallBacks) && (Weldador.ThreadBase.GlobalOptions.httpCallbacksEnabled) && (Weldador.ThreadBase.GlobalOptions.httpCallBacksPostMessageIn)) == false;
                            if (performPostMessageIn == false)
                            {
                                // The callback's boolean result decides delivery.
                                // httpCallBacksMessageInResponse is passed in, and it is also the
                                // outcome named in the failure event below.
                                performPostMessageIn = httpCallbacks.SendMessageInCallback(moduleName, messageInCopy, Weldador.ThreadBase.GlobalOptions.httpCallBacksMessageInResponse, true);
                                if ((TraceLogEnabled) && (messageInCopy.httpCallbackInfo != ""))
                                {
                                    SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, messageInCopy.httpCallbackInfo);
                                    SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    query:     " + messageInCopy.httpCallbackQuery);
                                    SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    result:    " + messageInCopy.httpCallbackResult);
                                    SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    action:    " + (performPostMessageIn == true ? "message accepted" : "message blocked"));
                                }
                                if (messageInCopy.httpCallbackException != null)
                                {
                                    eventText = "HTTP callback 'message_in' failed, " + (ThreadBase.GlobalOptions.httpCallBacksMessageInResponse == true ? "message accepted." : "message blocked.");
                                    PostEventLog(DateTime.Now, ThreadBase.EventError, eventText, messageInCopy.httpCallbackException.ToString());
                                    if (TraceLogEnabled)
                                    {
                                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "    exception: " + eventText + " " + messageInCopy.httpCallbackException.Message);
                                    }
                                }
                            }
                            if (performPostMessageIn == true)
                            {
                                PostMessageIn(messageInCopy);
                                // Counts parts, so a combined three-part message adds three to
                                // receivedMessages.
                                statistics.receivedMessages += messageInCopy.totalMessageParts;
                                PostStatistics(PluginData.SetStatisticsToXml(statistics));
                            }
                        }
                        catch (Exception exceptionMessageIn)
                        {
                            PostEventLog(DateTime.Now, ThreadBase.EventError, exceptionMessageIn.Message, exceptionMessageIn.ToString());
                            SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, exceptionMessageIn.Message);
                        }
                    }
                }
                else
                {
                    // A rejected sender is logged as a unique warning and in the trace, and
                    // nothing is posted to the host.
                    PostEventLog(DateTime.Now, ThreadBase.EventUniqueWarning, string.Format(Resources.GetString("GSM0705Gateway.InvalidSender"), messageIn.from), "");
                    SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, string.Format(Resources.GetString("GSM0705Gateway.InvalidSender"), messageIn.from));
                }
            }
            catch (Exception exception)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message, exception.ToString());
            }
        }

        private void CheckDatabaseEventLog()
        {
            // Null means no events. Each record is posted with its original time; warnings and
            // errors keep their level and everything else is posted as information.
            System.Collections.ArrayList databaseEventList = messageDatabase.GetEventList();
            if (databaseEventList != null)
            {
                string preparedEventType;
                foreach (Weldador.PartialMessageDatabase.EventRecord eventRecord in databaseEventList)
                {
                    switch (eventRecord.eventType)
                    {
                        case Weldador.PartialMessageDatabase.EventType.Warning:
                            preparedEventType = ThreadBase.EventWarning;
                            break;
                        case Weldador.PartialMessageDatabase.EventType.Error:
                            preparedEventType = ThreadBase.EventError;
                            break;
                        default:
                            preparedEventType = ThreadBase.EventInformation;
                            break;
                    }
                    PostEventLog(eventRecord.eventTime, preparedEventType, eventRecord.eventString, eventRecord.eventTrace);
                }
            }
        }

        private void LoadConfiguration()
        {
            try
            {
                // Re-run on every ConfigurationChanged, so every derived setting below is rebuilt
                // from the XML.
                gatewayConfiguration = PluginData.GetGatewayConfigurationFromXml(Configuration);
                SendEnabled = gatewayConfiguration.sendEnabled;
                ReceiveEnabled = gatewayConfiguration.receiveEnabled;
                TraceLogEnabled = gatewayConfiguration.gatewayInfo.logCommunicationToFile;

                // Called after SendEnabled and ReceiveEnabled are set, because the status text it
                // chooses depends on them.
                InitializeSendLimit();

                quietHoursList = Weldador.PluginThread.ParseQuietHourList(gatewayConfiguration.gatewayInfo.quietHours);

                // sendTimeout covers one PDU submission, from the PDU being written to its reply;
                // StateMachine applies it while lastModemCommand is SendPdu.
                sendTimeout = new System.TimeSpan(0, 0, gatewayConfiguration.gatewayInfo.sendTimeout);
                // Adds the send delay to the message activity timeout used by
                // CleanupTimedOutMessage.
                sendActivityTimeout += new System.TimeSpan(0, 0, gatewayConfiguration.gatewayInfo.sendDelayTime);

                disableOnModemErrorCode = "";
                disableOnModemErrorCount = 0;
                currentModemErrorCount = 0;
                disableOnModemErrors = gatewayConfiguration.gatewayInfo.disableOnModemErrors;
                // Example: "38:5" gives code "38" and count 5. Without a colon the count stays 0,
                // so HandleDisableOnModemError disables the gateway on the first matching error;
                // with two or more colons the count also stays 0. An empty rule leaves the code
                // empty, which turns the check off.
                string[] disableOnModemErrorsArray = disableOnModemErrors.Split(new char[] { ':' });
                if (disableOnModemErrorsArray.Length > 0)
                {
                    disableOnModemErrorCode = disableOnModemErrorsArray[0].Trim();
                }
                if (disableOnModemErrorsArray.Length == 2)
                {
                    try
                    {
                        disableOnModemErrorCount = Convert.ToInt32(disableOnModemErrorsArray[1]);
                    }
                    catch
                    {
                        // A count that is not a number switches the rule off entirely.
                        disableOnModemErrorCode = "";
                        disableOnModemErrorCount = 0;
                        currentModemErrorCount = 0;
                    }
                }
            }
            catch (Exception exception)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message, exception.ToString());
            }
        }

        private void LoadStatistics(System.Collections.Hashtable message)
        {
            try
            {
                // Missing or unreadable statistics leave the defaults created with the field.
                statistics = PluginData.GetStatisticsFromXml(Weldador.ThreadBase.GetHashtableValue(message, "Statistics", ""));
            }
            catch
            {
            }
        }



        public static string ExtractSmscNumber(string modemReplyString)
        {
            // Returns the first "+" followed by 3 to 20 digits, or "" when there is none or the
            // input is null. Example: +CSCA: "+12345",145 gives +12345; a reply whose number has
            // no leading "+" gives "".
            Regex regex = new Regex("[+][0-9]{3,20}");
            Match regexMatch;
            string smscNumber = "";

            try
            {
                regexMatch = regex.Match(modemReplyString);
                if (regexMatch.Success)
                {
                    smscNumber = regexMatch.ToString();
                }
            }
            catch { }
            return smscNumber;
        } // ExtractSmscNumber(string modemReplyString)

        /// <summary>
        /// One pass of the session: reload changed settings, apply pause and resume, then either
        /// wait out a reboot, read and dispatch one modem line and check for a stalled command, or
        /// try to open the port. Afterwards it rolls the send-limit period and drains the modem's
        /// trace and event queues.
        /// </summary>
        private void StateMachine()
        {
            string result;
            System.Collections.ArrayList eventList;
            DateTime lastModemCommandTime;

            // Reloads the configuration XML when the host flagged a change; this also rebuilds the
            // send limit and the disable-on-error counter.
            if (ConfigurationChanged)
            {
                LoadConfiguration();
            }
            if (GlobalOptionsChanged)
            {
                httpCallbacks.ChangeSettings(
                Weldador.ThreadBase.GlobalOptions.httpCallBacksWebPage,
                Weldador.ThreadBase.GlobalOptions.httpCallBacksUsePostMethod,
                Weldador.ThreadBase.GlobalOptions.httpCallBacksUseMinimalClient,
                Weldador.ThreadBase.GlobalOptions.httpCallBacksTimeout);
            }

            // optional pause/resume sending
            CheckPauseResume();

            // State dependend handling
            if (state == State.Reboot)
            {
                HandleReboot();
            }
            else if (modemCommunication.IsPortOpen == true)
            {
                // Receive from modem
                result = modemCommunication.ReceiveCommLine(state == State.SendSms, state == State.ModemLogon);
                // Lines starting with "^" are dropped, except ^WAIT: and ^CMGS: while sending,
                // which HandleStateSendSms uses only to restart the command timeout.
                if (result.StartsWith("^"))
                {
                    if (state != State.SendSms)
                    {
                        result = "";
                    }
                    else
                    {
                        if ((result.StartsWith("^WAIT:") == false) && (result.StartsWith("^CMGS:") == false))
                        {
                            result = "";
                        }
                    }
                }
                // Idle receives the line itself and normally leaves Idle by starting the logon
                // script, sending AT or rebooting.
                if (state == State.Idle)
                {
                    HandleStateIdle(result);
                }
                // Wait is resolved in the same pass: HandleStateSelectAction may switch to
                // SendSms, ReceiveSms, Initialization or ModemHangup, and the dispatch below then
                // runs that handler, usually with noModemResponseRequired set.
                if (state == State.Wait)
                {
                    HandleStateSelectAction();
                }
                if ((noModemResponseRequired == true) || (result.Length > 0))
                {
                    // Disabled while a +CMGL listing is read, because HandleStateReceiveSms
                    // handles those PDUs itself.
                    if (pduDetectionEnabled == true)
                    {
                        // Handle PDUs when incoming messages may arrive
                        if (IsValidPdu(result.Trim()) == true)
                        {
                            // Hex lines of 20 or more characters are treated as unsolicited PDUs,
                            // such as status reports, in any state.
                            HandlePdu(result.Trim());
                        }
                    }
                    // +CUSD replies can arrive in any state, well after the request was
                    // acknowledged.
                    HandleUssdResponse(result.Trim());

                    // The empty response is what tells the handler below to begin its step.
                    if (noModemResponseRequired == true)
                    {
                        result = "";
                        noModemResponseRequired = false;
                    }

                    // The basic modes use simplified initialization, receive and send handlers and
                    // skip HandleUnsolicitedResponse, so caller identification and hang-up only
                    // work in the remaining modes.
                    if (gatewayConfiguration.gatewayInfo.compatibilityMode == PluginData.CompatibilityModeOptions.BasicPDUMode)
                    {
                        switch (state)
                        {
                            case State.ModemLogon:
                                HandleModemLogon(result);
                                break;
                            case State.Initialization:
                                HandleStateInitializationBasicPduMode(result);
                                break;
                            case State.PinRequest:
                                HandleStatePinRequest(result);
                                break;
                            case State.ReceiveSms:
                                HandleStateReceiveSms(result);
                                break;
                            case State.SendSms:
                                HandleStateSendSms(result);
                                break;
                            case State.ModemHangup:
                                HandleStateModemHangup(result);
                                break;
                            default:
                                break;
                        }
                    }
                    else if (gatewayConfiguration.gatewayInfo.compatibilityMode == PluginData.CompatibilityModeOptions.BasicTextMode)
                    {
                        switch (state)
                        {
                            case State.ModemLogon:
                                HandleModemLogon(result);
                                break;
                            case State.Initialization:
                                HandleStateInitializationBasicTextMode(result);
                                break;
                            case State.PinRequest:
                                HandleStatePinRequest(result);
                                break;
                            case State.ReceiveSms:
                                HandleStateReceiveSmsBasicTextMode(result);
                                break;
                            case State.SendSms:
                                HandleStateSendSmsBasicTextMode(result);
                                break;
                            case State.ModemHangup:
                                HandleStateModemHangup(result);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        HandleUnsolicitedResponse(result);

                        switch (state)
                        {
                            case State.ModemLogon:
                                HandleModemLogon(result);
                                break;
                            case State.Initialization:
                                HandleStateInitialization(result);
                                break;
                            case State.PinRequest:
                                HandleStatePinRequest(result);
                                break;
                            case State.ReceiveSms:
                                HandleStateReceiveSms(result);
                                break;
                            case State.SendSms:
                                HandleStateSendSms(result);
                                break;
                            case State.ModemHangup:
                                HandleStateModemHangup(result);
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // ignore empty messages received from modem
                } // Receive from modem

                // A local copy is passed to IsTimeout, so the modem object's own timestamp is not
                // changed by this check.
                lastModemCommandTime = modemCommunication.LastModemCommandTime;
                // No command is outstanding in Wait, and the port is closed during Reboot, so
                // neither state is timed.
                if (state != State.Wait && state != State.Reboot)
                {
                    // PDU submissions get sendTimeout; every other command gets the 30-second
                    // commandTimeout.
                    if (
                        (
                            (lastModemCommand == ModemCommand.SendPdu && IsTimeout(ref lastModemCommandTime, sendTimeout))
                            || (lastModemCommand != ModemCommand.SendPdu && IsTimeout(ref lastModemCommandTime, commandTimeout))
                        )
                        )
                    {
                        // PDU detection is switched back on in case the stall happened in the
                        // middle of a +CMGL listing.
                        pduDetectionEnabled = true;
                        if (messageOut != null && (state == State.SendSms))
                        {
                            Weldador.PluginThread.MessageOutResultInfo messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                            messageResult.recordId = messageOut.recordId;
                            messageResult.message = messageOut.message;
                            messageResult.pdu = sendPduString;
                            messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                            messageResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("GSM0705Gateway.Error.SendTimeout");
                            // The reported error code is "!timeout", while the stop-attempts and
                            // send-limit exception lists are checked against "timeout".
                            messageResult.errorCode = "!timeout";
                            messageResult.messageType = messageOut.messageType;
                            if (IsStopSendAttemptsErrorCode("timeout"))
                            {
                                messageResult.stopSendAttempts = true;
                            }
                            PostMessageOutResult(messageResult);
                            messageOut = null;
                            lastMessageSent = DateTime.Now;
                            // When we don't know the state of the (faulty) device, we can't mark this message as send correctly
                            // So we put a limit off 1 even if more message parts are sent to the modem, expecting the rebooting the device.
                            if (lastModemCommand == ModemCommand.SendPdu)
                            {
                                if (IsSendLimitErrorCodeException("timeout") == false)
                                {
                                    UpdateSendLimit(1);
                                }
                            }
                            // Unlike the activity timeout in CleanupTimedOutMessage, a command
                            // timeout during sending counts toward the consecutive-failure limit.
                            consectutiveFailedMessageCount++;
                            statistics.failedMessages++;
                        }
                        string eventTimeoutString = string.Format(Resources.GetString("GSM0705Gateway.Error.Timeout"), modemCommunication.LastModemCommand);
                        System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                        PostEventLog(DateTime.Now, ThreadBase.EventError, eventTimeoutString, eventTimeoutString + "\r\n   " + stackTrace.ToString());
                        
                        // A stalled modem is either rebooted or just reconnected; both leave the
                        // current state, so the handler that was waiting does not resume.
                        if (gatewayConfiguration.gatewayInfo.resetAfterTimeout)
                        {
                            HandleReboot();
                        }
                        else
                        {
                            ResetConnection();
                        }
                    }
                }
            }
            else if (state != State.Reboot && IsTimeout(ref openPortStart, openPortTimeout))
            {
                modemCommunication.OpenPort(gatewayConfiguration.gatewayInfo.connectionString);
                openPortStart = System.DateTime.Now;
                if (modemCommunication.IsPortOpen == true)
                {
                    UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.Initializing"));
                    result = string.Format(Resources.GetString("GSM0705Gateway.Information.PortOpen"), gatewayConfiguration.gatewayInfo.connectionString);
                    PostEventLog(DateTime.Now, ThreadBase.EventInformation, result, "");
                    // connection to modem has been established, lastModemCommand remains unchanged (None)
                }
                else
                {
                    // On failure the state is forced to Idle and ResetConnection clears the
                    // session, so initialization starts from the beginning once a later attempt
                    // opens the port.
                    state = State.Idle;
                    ResetConnection();
                }
            }

            // Called with zero parts on every pass, so a new hour, day, week or month refills the
            // limit without waiting for a send.
            if (gatewayConfiguration.gatewayInfo.sendLimit.Length > 0)
            {
                UpdateSendLimit(0);
            }

            // Check trace log of modem communication
            ModemCommunication.CommunicationLine communicationLine;
            // Drains every queued trace line; while tracing is off the lines are still taken from
            // the queue and discarded.
            communicationLine = modemCommunication.GetCommunicationLine();
            while (communicationLine != null)
            {
                if (TraceLogEnabled)
                {
                    switch (communicationLine.communicationType)
                    {
                        case ModemCommunication.CommunicationType.Send:
                            SaveTraceLogLine(communicationLine.communicationLogTime, ThreadBase.TraceLogType.Send, communicationLine.communicationLog);
                            break;
                        case ModemCommunication.CommunicationType.Receive:
                            SaveTraceLogLine(communicationLine.communicationLogTime, ThreadBase.TraceLogType.Receive, communicationLine.communicationLog);
                            break;
                        default:
                            SaveTraceLogLine(communicationLine.communicationLogTime, ThreadBase.TraceLogType.General, communicationLine.communicationLog);
                            break;
                    }
                }
                communicationLine = modemCommunication.GetCommunicationLine();
            }

            // Check event log of modem communication
            eventList = modemCommunication.GetEventList();
            // Errors collected by ModemCommunication are posted as error events.
            foreach (string eventString in eventList)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, eventString, "");
            }
        } /* StateMachine */

        private void GetMessageOutList()
        {

            // Drains the host queue into pendingMessageOutList until GetMessageOut returns null,
            // which leaves messageOut null; callers that need messageOut must set it afterwards.
            messageOut = GetMessageOut();
            while (messageOut != null)
            {
                pendingMessageOutList.Add(messageOut);
                messageOut = GetMessageOut();
            }
        }

        private void GetNextMessageOut()
        {
            // Refills the pending list from the host queue first, then takes the oldest message.
            GetMessageOutList();
            if (pendingMessageOutList != null)
            {
                if (pendingMessageOutList.Count > 0)
                {
                    messageOut = (Weldador.PluginThread.MessageOutInfo)pendingMessageOutList[0];
                    pendingMessageOutList.RemoveAt(0);
                    if (messageOut != null)
                    {
                        // Applies the send number template to the recipient before encoding.
                        messageOut.to = Weldador.PluginThread.GetToAddressFromTemplate(gatewayConfiguration.gatewayInfo.numberTemplate, messageOut.to);
                        // An empty message type falls back to the gateway's configured type; for
                        // example a gateway set to Unicode turns it into "sms.unicode", and any
                        // type not listed becomes "sms.text".
                        if (messageOut.messageType == "")
                        {
                            switch (gatewayConfiguration.gatewayInfo.messageType)
                            {
                                case PluginData.MessageTypeOptions.Automatic:
                                    messageOut.messageType = "sms.automatic";
                                    break;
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
                        }
                        // Starts the activity timer for CleanupTimedOutMessage and pushes the next
                        // cleanup back by 120 seconds.
                        messageOut.sendStartTime = System.DateTime.Now;
                        lastCleanupTime = System.DateTime.Now;
                    }
                }
            }
        }

        private void CheckPauseResume()
        {
            bool resumePauseMessageSent = false;

            // Reacts only to a change of quiet-hour status: entering sets PauseSending, leaving
            // sets ResumeSending, and both flags are acted on further down in this same call.
            if (Weldador.PluginThread.IsQuietHour(quietHoursList) != isQuietHour)
            {
                isQuietHour = !isQuietHour;
                if (isQuietHour == true)
                {
                    PauseSending = true;
                    PostEventLog(DateTime.Now, ThreadBase.EventWarning, "Quiet hours started, sending messages paused", "");
                    if (TraceLogEnabled)
                    {
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "Quiet hours started, sending messages paused");
                    }
                }
                if (isQuietHour == false)
                {
                    ResumeSending = true;
                    PostEventLog(DateTime.Now, ThreadBase.EventWarning, "Quiet hours ended, sending messages resumed", "");
                    if (TraceLogEnabled)
                    {
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "Quiet hours ended, sending messages resumed");
                    }
                }
                // Keeps the generic paused or resumed events below from repeating the quiet-hours
                // event.
                resumePauseMessageSent = true;
            }

            if (PauseSending == true)
            {
                // Pausing sets capacity to zero and fails every queued message back with a paused
                // error; the message already in progress is kept.
                ConcurrentCalls = 0;
                UpdateMessageOutCapacity();
                if ((SendEnabled == true) && (ReceiveEnabled == true))
                {
                    gatewayStatus = Resources.GetString("Status.SendPausedReceiveReady");
                }
                else if (SendEnabled == true)
                {
                    gatewayStatus = Resources.GetString("Status.SendPaused");
                }
                else if (ReceiveEnabled == true)
                {
                    gatewayStatus = Resources.GetString("Status.ReceiveReady");
                }
                // Status is only pushed once the modem is initialized.
                if (modemInitialized)
                {
                    UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                }
                CleanupUnhandledMessageOutList();
                if (resumePauseMessageSent == false)
                {
                    PostEventLog(DateTime.Now, ThreadBase.EventWarning, "Sending messages paused", "");
                    if (TraceLogEnabled)
                    {
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "Sending messages paused");
                    }
                }
                PauseSending = false;
            }
            // Resuming restores capacity to the batch size, or, when a send limit is active, to
            // the whole count left in the current period, which here is not capped by the batch
            // size.
            if (ResumeSending == true)
            {
                // Resume Sending
                if (sendLimitAmount == 0)
                {
                    ConcurrentCalls = GetMaximumBatchSize();
                    UpdateMessageOutCapacity();
                }
                else
                {
                    ConcurrentCalls = currentSendLimit;
                    UpdateMessageOutCapacity();
                }
                
                if ((SendEnabled == true) && (ReceiveEnabled == true))
                {
                    gatewayStatus = Resources.GetString("Status.SendReceiveReady");
                }
                else if (SendEnabled == true)
                {
                    gatewayStatus = Resources.GetString("Status.SendReady");
                }
                else if (ReceiveEnabled == true)
                {
                    gatewayStatus = Resources.GetString("Status.ReceiveReady");
                }
                if (modemInitialized)
                {
                    UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                }
                if (resumePauseMessageSent == false)
                {
                    PostEventLog(DateTime.Now, ThreadBase.EventWarning, "Sending messages resumed", "");
                    if (TraceLogEnabled)
                    {
                        SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "Sending messages resumed");
                    }
                }
                ResumeSending = false;
            }
        }



        /// <summary>
        /// Starts a session on a freshly opened port: runs the logon script if one is configured,
        /// otherwise reboots first when required or sends AT to begin HandleStateInitialization. It
        /// also blanks the identity statistics and prepares the SMSC prefix.
        /// </summary>
        private void HandleStateIdle(string modemResponse)
        {
            pduDetectionEnabled = true;
            // A configured logon script takes over first; HandleModemLogon later sends the reset
            // command itself and continues into initialization.
            if ((gatewayConfiguration.gatewayInfo.modemLogon.Trim() != ""))
            {
                state = State.ModemLogon;
                logonState = LogonState.Idle;
                HandleModemLogon(modemResponse);
                return;
            }
            // Reboots before initializing when resetBeforeInitialization is set, unless the
            // constructor option asked to skip that once.
            if ((suppressInitialReboot == false) && (initialRebootHandled == false) && (this.gatewayConfiguration.gatewayInfo.resetBeforeInitialization))
            {
                HandleReboot();
            }
            else
            {
                // The skip option is used up on the first connect.
                suppressInitialReboot = false;
                // Plain AT first; its OK leads to the configured reset command in
                // HandleStateInitialization.
                modemCommunication.SendComm("AT\r");
                state = State.Initialization;
                lastModemCommand = ModemCommand.At;
                UpdateStatus(false, SendEnabled, ReceiveEnabled, string.Format(Resources.GetString("Status.Connecting"), GetSanitizedConnectionString(gatewayConfiguration.gatewayInfo.connectionString)));
                PostStatistics(PluginData.SetStatisticsToXml(statistics));
            }

            // reset modem data, will be updated after initialization
            statistics.manufacturer = "";
            statistics.model = "";
            statistics.revision = "";
            statistics.imei = "";
            statistics.operatorSelection = "";
            statistics.operatorNetwork = "";
            statistics.lastSignalQuality = "";
            // A configured SMSC takes precedence; otherwise the SMSC kept in statistics is encoded
            // and used until a +CSCA reply reports one.
            if (this.gatewayConfiguration.gatewayInfo.smsc != "")
            {
                statistics.smsc = gatewayConfiguration.gatewayInfo.smsc;
                smscPduString = EncodeSMSCAddress(gatewayConfiguration.gatewayInfo.smsc);
            }
            else
            {
                if (statistics.smsc != "")
                {
                    smscPduString = EncodeSMSCAddress(statistics.smsc);
                }
            }
            // A configured own number overrides the one reported later by +CNUM.
            if (this.gatewayConfiguration.gatewayInfo.number != "")
            {
                statistics.gsmNumber = gatewayConfiguration.gatewayInfo.number;
            }
            initialRebootHandled = false;
        }

        private void HandleReboot()
        {
            HandleReboot(true);
        }
        /// <summary>
        /// Two-phase reboot. The first call sends the reboot command, closes the port and enters
        /// Reboot; later calls in Reboot, made by StateMachine on each pass, wait modemRebootTime
        /// seconds and then call ResetConnection, after which StateMachine reopens the port and
        /// initialization starts again.
        /// </summary>
        private void HandleReboot(bool closeConnection)
        {
            string eventString;

            initialRebootHandled = true;
            if (state == State.Reboot)
            {
                // This tests if the timeout has ended
                if (IsTimeout(ref rebootStart, new System.TimeSpan(0, 0, gatewayConfiguration.gatewayInfo.modemRebootTime)) == true)
                {
                    // ResetConnection moves the state to Idle, which lets StateMachine reopen the
                    // port.
                    ResetConnection();
                }
            }
            else if (modemCommunication != null)
            {
                // Stops accepting new messages; once the gateway is back in Idle or Wait, Run's
                // cleanup fails queued messages if this has lasted more than 120 seconds.
                AcceptMessageOut = false;
                modemInitialized = false;
                UpdateStatus("Status", Resources.GetString("Status.Rebooting"));
                UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.Rebooting"));

                // With closeConnection false, used after a logon script, the reboot command goes
                // out over the link that is already open instead of a reopened one.
                if (closeConnection == true)
                {
                    // The port is closed and reopened before the reboot command is sent.
                    if (modemCommunication.IsPortOpen == true)
                    {
                        modemCommunication.ClosePort();
                        eventString = Resources.GetString("GSM0705Gateway.Information.PortClosed");
                        PostEventLog(DateTime.Now, ThreadBase.EventInformation, eventString, "");
                    }
                    UpdateStatus(false, false, false, Resources.GetString("Status.Rebooting"));
                    modemCommunication.OpenPort(gatewayConfiguration.gatewayInfo.connectionString);
                    if (modemCommunication.IsPortOpen == true)
                    {
                        eventString = string.Format(Resources.GetString("GSM0705Gateway.Information.PortOpen"), gatewayConfiguration.gatewayInfo.connectionString);
                        PostEventLog(DateTime.Now, ThreadBase.EventInformation, eventString, "");
                    }
                }
                // The configured reboot command is sent without waiting for any reply.
                modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.modemRebootCommand + "\r");
                eventString = Resources.GetString("GSM0705Gateway.Error.RebootConnection");
                PostEventLog(DateTime.Now, ThreadBase.EventUniqueWarning, eventString, "");
                Thread.Sleep(100);   // gives connection time close after completiion of command, as reboot may restart the connection...
                // The port is closed after the command; StateMachine does not reopen it while the
                // state is Reboot.
                if (modemCommunication.IsPortOpen == true)
                {
                    modemCommunication.ClosePort();
                    eventString = Resources.GetString("GSM0705Gateway.Information.PortClosed");
                    PostEventLog(DateTime.Now, ThreadBase.EventInformation, eventString, eventString);
                }
                eventString = string.Format(Resources.GetString("GSM0705Gateway.Information.WaitForReboot"), gatewayConfiguration.gatewayInfo.modemRebootTime);
                PostEventLog(DateTime.Now, ThreadBase.EventInformation, eventString, "");
                this.rebootStart = System.DateTime.Now;
                this.state = State.Reboot;

                // reset modem data, will be updated after initialization
                statistics.manufacturer = "";
                statistics.model = "";
                statistics.revision = "";
                statistics.imei = "";
                statistics.operatorSelection = "";
                statistics.operatorNetwork = "";
                statistics.lastSignalQuality = "";

                // A configured SMSC and own number survive the reboot; only values read from the
                // modem are cleared.
                if (gatewayConfiguration.gatewayInfo.smsc == "")
                {
                    statistics.smsc = "";
                }
                if (gatewayConfiguration.gatewayInfo.number == "")
                {
                    statistics.gsmNumber = "";
                }
                UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.Rebooting"));
                PostStatistics(PluginData.SetStatisticsToXml(statistics));
            }
        }

        /// <summary>
        /// Enhanced and Advanced PDU initialization: each OK advances a fixed AT sequence keyed on
        /// lastModemCommand, and the information lines in between are parsed into statistics.
        /// Order: AT, reset, init string, +CMEE=1, +CPIN? (handled in PinRequest), optional start
        /// commands and GPRS, +CPMS=?, +CPMS?, optional +CPMS selection, +CGMI, +CGMM, +CGMR,
        /// +CGSN, +CNUM, optional +CLIP, +CMGF=0, +CNMI, +CSCA?, two +COPS format/query pairs,
        /// +CMMS=2, optional end commands, +CSQ and +CREG?; the last OK marks the modem ready.
        /// </summary>
        private void HandleStateInitialization(string modemResponse)
        {
            string[] responseParameters;
            int signalQuality1 = -1;
            int signalQuality2 = -1;
            System.Diagnostics.StackTrace stackTrace;
            string eventText;
            int cops;
            int cpmsFrom;
            int cpmsUntil;
            string memoryLocation;
            Hashtable memoryLocationHashTable = new Hashtable();
            int index;



            // Before the OK chain, error replies are turned into OK where a step may fail without
            // stopping initialization, and some pseudo-steps are forced forward.
            switch (lastModemCommand)
            {
                case ModemCommand.SignalQuality:
                    // A failed +CSQ counts as OK, so the chain goes on to +CREG?.
                    if (HandleError(modemResponse))
                    {
                        modemResponse = "OK";
                    }
                    break;
                case ModemCommand.PinHandled:
                    // PinHandled arrives with an empty response through noModemResponseRequired;
                    // forcing OK continues with the step after the PIN.
                    modemResponse = "OK";
                    break;
                case ModemCommand.PinError:
                    // After a PIN error the chain restarts: OK with lastModemCommand At sends the
                    // reset command again.
                    lastModemCommand = ModemCommand.At;
                    modemResponse = "OK";
                    break;
                case ModemCommand.PinWaiting:
                    if (HandleError(modemResponse, false))
                    {
                        modemResponse = "OK";
                    }
                    break;
                case ModemCommand.SetPduMode:
                    // The one fatal step here: if the modem rejects PDU mode the connection is
                    // reset.
                    if (HandleError(modemResponse))
                    {
                        ResetConnection();
                        return;
                    }
                    break;
                default:
                    // An error to any other command is treated as OK without an event, so optional
                    // commands the modem does not support do not block initialization.
                    if (HandleError(modemResponse, false))
                    {
                        modemResponse = "OK";
                    }
                    break;
            }
            // A ">" prompt left over from an interrupted send is cancelled with ESC and the
            // session restarts from Idle.
            if (modemResponse.ToUpperInvariant().Contains(">"))
            {
                modemCommunication.SendComm(((char)27).ToString());
                state = State.Idle;
            }
            else if (modemResponse.ToUpperInvariant().Trim() == "OK")
            {
                if (lastModemCommand == ModemCommand.At)
                {
                    modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.modemResetCommand + "\r");
                    lastModemCommand = ModemCommand.Reset;
                }
                else if (lastModemCommand == ModemCommand.Reset)
                {
                    modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.modemInitializationCommand + "\r");
                    lastModemCommand = ModemCommand.Initialization;
                }
                else if (lastModemCommand == ModemCommand.Initialization)
                {
                    storeSignalQuality = false;
                    // Numeric +CME and +CMS codes are what GetCMEErrorCode and GetCMSErrorCode
                    // parse and the description tables look up.
                    modemCommunication.SendComm("AT+CMEE=1\r");
                    lastModemCommand = ModemCommand.ExtendedErrors;
                }
                else if (lastModemCommand == ModemCommand.ExtendedErrors)
                {
                    // Hands over to HandleStatePinRequest, which comes back to this handler with
                    // PinHandled or PinError.
                    modemCommunication.SendComm("AT+CPIN?\r");
                    lastModemCommand = ModemCommand.PinRequest;
                    state = State.PinRequest;
                }
                else if (lastModemCommand == ModemCommand.PinHandled)
                {
                    if (gatewayConfiguration.gatewayInfo.additionalModemInitBeginning.Length > 0)
                    {
                        modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.additionalModemInitBeginning + "\r");
                        lastModemCommand = ModemCommand.AdditionalModemInitStart;
                    }
                    else if (gatewayConfiguration.gatewayInfo.smsOverGprs == true)
                    {
                        // GPRS attach is only requested when SMS over GPRS is configured.
                        modemCommunication.SendComm("AT+CGATT=1\r");
                        lastModemCommand = ModemCommand.StartGPRS;
                    }
                    else
                    {
                        modemCommunication.SendComm("AT+CPMS=?\r");
                        lastModemCommand = ModemCommand.GetMemoryLocations;
                    }
                }
                else if (lastModemCommand == ModemCommand.AdditionalModemInitStart)
                {
                    if (gatewayConfiguration.gatewayInfo.smsOverGprs == true)
                    {
                        modemCommunication.SendComm("AT+CGATT=1\r");
                        lastModemCommand = ModemCommand.StartGPRS;
                    }
                    else
                    {
                        modemCommunication.SendComm("AT+CPMS=?\r");
                        lastModemCommand = ModemCommand.GetMemoryLocations;
                    }
                }
                else if (lastModemCommand == ModemCommand.StartGPRS)
                {
                    if (gatewayConfiguration.gatewayInfo.smsOverGprs == true)
                    {
                        // +CGSMS=0 selects the packet-domain service for sending SMS.
                        modemCommunication.SendComm("AT+CGSMS=0\r");
                    }
                    else
                    {
                        modemCommunication.SendComm("AT+CGSMS=1\r");
                    }
                    lastModemCommand = ModemCommand.SetSMSOverGPRS;
                }
                else if (lastModemCommand == ModemCommand.SetSMSOverGPRS)
                {
                    modemCommunication.SendComm("AT+CPMS=?\r");
                    lastModemCommand = ModemCommand.GetMemoryLocations;                    
                }
                else if (lastModemCommand == ModemCommand.GetMemoryLocations)
                {
                    // Asks which storages are in use; the +CPMS line that answers is parsed into
                    // defaultMessageStorage below.
                    modemCommunication.SendComm("AT+CPMS?\r");
                    lastModemCommand = ModemCommand.MessageStorageRequest;
                }
                else if (lastModemCommand == ModemCommand.MessageStorageRequest)
                {
                    if (defaultMessageStorage != "")
                    {
                        // Selects defaultMessageStorage, which is then listed by
                        // HandleStateReceiveSms when no storage list was read.
                        modemCommunication.SendComm("AT+CPMS=\"" + defaultMessageStorage + "\"" + "\r");
                        lastModemCommand = ModemCommand.SetMessagestorage;
                    }
                    else
                    {   // skip set message storage
                        modemCommunication.SendComm("AT+CGMI\r");
                        lastModemCommand = ModemCommand.ManufacturerRequest;
                    }
                }
                else if (lastModemCommand == ModemCommand.SetMessagestorage)
                {
                    modemCommunication.SendComm("AT+CGMI\r");
                    lastModemCommand = ModemCommand.ManufacturerRequest;
                }
                else if (lastModemCommand == ModemCommand.ManufacturerRequest)
                {
                    modemCommunication.SendComm("AT+CGMM\r");
                    lastModemCommand = ModemCommand.ModelRequest;
                }
                else if (lastModemCommand == ModemCommand.ModelRequest)
                {
                    modemCommunication.SendComm("AT+CGMR\r");
                    lastModemCommand = ModemCommand.RevisionRequest;
                }
                else if (lastModemCommand == ModemCommand.RevisionRequest)
                {
                    modemCommunication.SendComm("AT+CGSN\r");
                    lastModemCommand = ModemCommand.ImeiRequest;
                }
                else if (lastModemCommand == ModemCommand.ImeiRequest)
                {
                    modemCommunication.SendComm("AT+CNUM\r");
                    lastModemCommand = ModemCommand.NumberRequest;
                }
                else if (lastModemCommand == ModemCommand.NumberRequest)
                {
                    // Caller identification is only switched on when it is to be reported to the
                    // host.
                    if (gatewayConfiguration.gatewayInfo.reportCallerIdentification == true)
                    {
                        modemCommunication.SendComm("AT+CLIP=1\r");
                        lastModemCommand = ModemCommand.SetClip;
                    }
                    else
                    {
                        // PDU mode is required by the rest of the session; an error reply here
                        // resets the connection.
                        modemCommunication.SendComm("AT+CMGF=0" + "\r");
                        lastModemCommand = ModemCommand.SetPduMode;
                    }
                }
                else if (lastModemCommand == ModemCommand.SetClip)
                {
                    modemCommunication.SendComm("AT+CMGF=0" + "\r");
                    lastModemCommand = ModemCommand.SetPduMode;
                }
                else if (lastModemCommand == ModemCommand.SetPduMode)
                {
                    // +CNMI with 0 as second value keeps incoming messages in storage, where the
                    // +CMGL polling collects them; Advanced PDU mode sets the fourth value to 1 so
                    // status reports are routed to the terminal as they arrive and can be caught
                    // by StateMachine's PDU detection.
                    if (gatewayConfiguration.gatewayInfo.compatibilityMode == PluginData.CompatibilityModeOptions.AdvancedPDUMode)
                    {
                        modemCommunication.SendComm("AT+CNMI=1,0,0,1" + "\r");
                    }
                    else
                    {
                        modemCommunication.SendComm("AT+CNMI=1,0,0,0" + "\r");
                    }
                    lastModemCommand = ModemCommand.SetStatusReport;
                }
                else if (lastModemCommand == ModemCommand.SetStatusReport)
                {
                    modemCommunication.SendComm("AT+CSCA?\r");
                    lastModemCommand = ModemCommand.SmscRequest;
                }
                else if (lastModemCommand == ModemCommand.SmscRequest)
                {
                    // Numeric operator format first: the following +COPS? reply fills
                    // operatorSelection.
                    modemCommunication.SendComm("AT+COPS=3,2" + "\r");
                    lastModemCommand = ModemCommand.SetOperatorRequest;
                }
                else if (lastModemCommand == ModemCommand.SetOperatorRequest)
                {
                    modemCommunication.SendComm("AT+COPS?\r");
                    lastModemCommand = ModemCommand.OperatorRequest;
                }
                else if (lastModemCommand == ModemCommand.OperatorRequest)
                {
                    // Then long alphanumeric format: the next +COPS? reply has format 0 and fills
                    // operatorName.
                    modemCommunication.SendComm("AT+COPS=3,0" + "\r");
                    lastModemCommand = ModemCommand.SetOperatorNameRequest;
                }
                else if (lastModemCommand == ModemCommand.SetOperatorNameRequest)
                {
                    modemCommunication.SendComm("AT+COPS?\r");
                    lastModemCommand = ModemCommand.OperatorNameRequest;
                }
                else if (lastModemCommand == ModemCommand.OperatorNameRequest)
                {
                    // +CMMS=2 keeps the link to the network open between consecutive submissions.
                    modemCommunication.SendComm("AT+CMMS=2" + "\r");
                    lastModemCommand = ModemCommand.MoreMessagesToSend;
                }
                else if (lastModemCommand == ModemCommand.MoreMessagesToSend)
                {
                    if (gatewayConfiguration.gatewayInfo.additionalModemInitEnd.Length > 0)
                    {
                        modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.additionalModemInitEnd + "\r");
                        lastModemCommand = ModemCommand.AdditionalModemInitEnd;
                    }
                    else
                    {
                        modemCommunication.SendComm("AT+CSQ" + "\r");
                        lastModemCommand = ModemCommand.SignalQuality;
                        // Restarts the timer for the first periodic signal check.
                        lastSignalQualityCheck = System.DateTime.Now;
                    }
                }
                else if (lastModemCommand == ModemCommand.AdditionalModemInitEnd)
                {
                    modemCommunication.SendComm("AT+CSQ" + "\r");
                    lastModemCommand = ModemCommand.SignalQuality;
                    lastSignalQualityCheck = System.DateTime.Now;
                }
                else if (lastModemCommand == ModemCommand.SignalQuality)
                {
                        modemCommunication.SendComm("AT+CREG?\r");
                        lastModemCommand = ModemCommand.NetworkRegistration;
                }
                else if (lastModemCommand == ModemCommand.NetworkRegistration)
                {
                    // Initialization complete: new messages are accepted, status and statistics
                    // are posted, and HandleStateSelectAction chooses the first action.
                    AcceptMessageOut = true;
                    modemInitialized = true;
                    UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    HandleStateSelectAction();
                }
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CREG"))
            {
                // Example: "+CREG: 0,1" splits into "+CREG", " 0", "1", so index 2 is the
                // registration status 1 (home). The short unsolicited form "+CREG: 1" has only two
                // pieces and is ignored.
                responseParameters = modemResponse.Split(new char[] { ':', ',' });
                if (responseParameters.Length >= 3)
                {
                    try
                    {
                        signalQuality2 = Convert.ToInt32(responseParameters[2].Trim(new char[] { ' ', '\t', '"' }));
                    }
                    catch { }

                    // Statuses 0, 2, 3 and 4 are logged as errors and reboot under
                    // resetAfterNetworkFailure; roaming (5) is a warning and uses
                    // resetAfterNetworkRoaming. Status 1 and a failed parse, which leaves -1, log
                    // nothing.
                    if (signalQuality2 == 0)
                    {
                        PostEventLog(DateTime.Now, ThreadBase.EventError, Resources.GetString("GSM0705Gateway.Error.CREG.NotRegistered"), "");
                        if (gatewayConfiguration.gatewayInfo.resetAfterNetworkFailure)
                        {
                            HandleReboot();
                        }
                    }
                    else if (signalQuality2 == 2)
                    {
                        PostEventLog(DateTime.Now, ThreadBase.EventError, Resources.GetString("GSM0705Gateway.Error.CREG.Searching"), "");
                        if (gatewayConfiguration.gatewayInfo.resetAfterNetworkFailure)
                        {
                            HandleReboot();
                        }
                    }
                    else if (signalQuality2 == 3)
                    {
                        PostEventLog(DateTime.Now, ThreadBase.EventError, Resources.GetString("GSM0705Gateway.Error.CREG.Denied"), "");
                        if (gatewayConfiguration.gatewayInfo.resetAfterNetworkFailure)
                        {
                            HandleReboot();
                        }
                    }
                    else if (signalQuality2 == 4)
                    {
                        PostEventLog(DateTime.Now, ThreadBase.EventError, Resources.GetString("GSM0705Gateway.Error.CREG.Unknown"), "");
                        if (gatewayConfiguration.gatewayInfo.resetAfterNetworkFailure)
                        {
                            HandleReboot();
                        }
                    }
                    else if (signalQuality2 == 5)
                    {
                        PostEventLog(DateTime.Now, ThreadBase.EventWarning, Resources.GetString("GSM0705Gateway.Error.CREG.Roaming"), "");
                        if (gatewayConfiguration.gatewayInfo.resetAfterNetworkRoaming)
                        {
                            HandleReboot();
                        }
                    }
                    // The raw code is stored even when it is -1 after a failed parse; the text is
                    // only replaced for codes 0 to 5.
                    statistics.lastNetworkRegistrationCode = signalQuality2;
                    switch (signalQuality2)
                    {
                            case 0:
                            statistics.lastNetworkRegistration = Resources.GetString("GSM0705Gateway.Error.CREG.NotRegistered");
                            break;
                        case 1:
                            statistics.lastNetworkRegistration = Resources.GetString("GSM0705Gateway.Error.CREG.Home");
                            break;
                        case 2:
                            statistics.lastNetworkRegistration = Resources.GetString("GSM0705Gateway.Error.CREG.Searching");
                            break;
                        case 3:
                            statistics.lastNetworkRegistration = Resources.GetString("GSM0705Gateway.Error.CREG.Denied");
                            break;
                        case 4:
                            statistics.lastNetworkRegistration = Resources.GetString("GSM0705Gateway.Error.CREG.Unknown");
                            break;
                        case 5:
                            statistics.lastNetworkRegistration = Resources.GetString("GSM0705Gateway.Error.CREG.Roaming");
                            break;
                    }
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                }
            }
            else if (modemResponse.ToUpperInvariant().Contains("+ZUSIMR"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+ZDONR"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+ZPASR"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+COPS"))
            {
                // Example: "+COPS: 0,2,"00101",7" splits on colon and comma into "+COPS", " 0",
                // "2", ""00101"", "7": index 2 is the format, index 3 the operator and index 4 the
                // access technology.
                responseParameters = modemResponse.Split(new char[] { ':', ',' });
                if (responseParameters.Length >= 4)
                {
                    // Set operator name and code selection
                    try
                    {
                        cops = Convert.ToInt32(responseParameters[2].Trim());
                    }
                    catch
                    {
                        cops = 0;
                    }
                    // Format 0 (long alphanumeric) fills the operator name, any other format the
                    // selection code; a format that cannot be parsed counts as 0.
                    if (cops == 0)
                    {
                        statistics.operatorName = responseParameters[3].Trim(new char[] { ' ', '\t', '"' });

                    }
                    else
                    {
                        statistics.operatorSelection = responseParameters[3].Trim(new char[] { ' ', '\t', '"' });
                    }
                }
                // The access technology is optional: without it the network is shown as Unknown,
                // and a value that cannot be parsed leaves the previous text.
                if (responseParameters.Length >= 5)
                {
                    try
                    {
                        int accessTechnology = Convert.ToInt32(responseParameters[4].Trim(new char[] { ' ', '\t', '"' }));

                        switch (accessTechnology)
                        {
                            case 0:  {statistics.operatorNetwork = "2G (GSM)"; break;}
                            case 1:  {statistics.operatorNetwork = "2G (GSM Compact)"; break;}
                            case 2:  {statistics.operatorNetwork = "3G (UTRAN)"; break;}
                            case 3:  {statistics.operatorNetwork = "2G (GSM w/EGPRS)"; break;}
                            case 4:  {statistics.operatorNetwork = "3G (UTRAN w/HSDPA)"; break;}
                            case 5:  {statistics.operatorNetwork = "3G (UTRAN w/HSUPA)"; break;}
                            case 6:  {statistics.operatorNetwork = "3G (UTRAN w/HSDPA and HSUPA)"; break;}
                            case 7:  {statistics.operatorNetwork = "4G LTE (E-UTRAN)"; break;}
                            case 8:  {statistics.operatorNetwork = "2G (EC-GSM-IoT (A/Gb mode))"; break;}
                            case 9:  {statistics.operatorNetwork = "4G (E-UTRAN (NB-S1 mode))"; break;}
                            case 10: {statistics.operatorNetwork = "5G (E-UTRA connected to a 5GCN)"; break;}
                            case 11: {statistics.operatorNetwork = "5G (NR connected to a 5GCN)"; break;}
                            case 12: {statistics.operatorNetwork = "NR connected to an EPS core"; break;}
                            case 13: {statistics.operatorNetwork = "NG-RAN"; break;}
                            case 14: {statistics.operatorNetwork = "E-UTRA-NR dual connectivity"; break;}
                            // Codes beyond the table are shown as the raw number.
                            default: {statistics.operatorNetwork = accessTechnology.ToString(); break;}
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    statistics.operatorNetwork = "Unknown";
                }

            }
            else if (modemResponse.ToUpperInvariant().Contains("+CSCA"))
            {
                responseParameters = modemResponse.Split(new char[] { ':', ',' });
                if (responseParameters.Length >= 2)
                {
                    // A configured SMSC is never overwritten by the modem's; an empty reported
                    // value is ignored.
                    if ((gatewayConfiguration.gatewayInfo.smsc == "") && responseParameters[1].Trim(new char[] { ' ', '\t', '"' }) != "")
                    {
                        statistics.smsc = responseParameters[1].Trim(new char[] { ' ', '\t', '"' });
                        // The reported SMSC is encoded into the prefix written before each PDU.
                        smscPduString = EncodeSMSCAddress(statistics.smsc);
                    }
                }
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CNUM:"))
            {
                // Skips the six characters of "+CNUM:". For +CNUM: "Own","+12345",145 the
                // arguments are Own, +12345 and 145, so index 1 is the number.
                responseParameters = SplitCommandLineArguments(modemResponse.Substring(6).Trim());
                if (responseParameters.Length >= 3)
                {
                    if ((gatewayConfiguration.gatewayInfo.number == "") && responseParameters[1].Trim(new char[] { ' ', '\t', '"' }) != "")
                    {
                        statistics.gsmNumber = responseParameters[1].Trim(new char[] { ' ', '\t', '"' });
                    }
                }
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CSQ"))
            {
                // Example: "+CSQ: 17,99" gives " 17" at index 1, so RSSI 17.
                responseParameters = modemResponse.Split(new char[] { ':', ',' });
                if (responseParameters.Length >= 2)
                {
                    try
                    {
                        signalQuality1 = Convert.ToInt32(responseParameters[1].Trim(new char[] { ' ', '\t', '"' }));
                        statistics.lastRssi = signalQuality1;
                    }
                    catch
                    {
                    }

                    // Bands: 0 to 11 Low, 12 to 19 Average, 20 and up except 99 High, 99 No
                    // signal. With 17 the result is Average. A failed parse leaves -1 and matches
                    // no band.
                    if (signalQuality1 >= 0 && signalQuality1 < 12)
                    {
                        // Counters only grow for checks made at the 10-minute pace; the check
                        // during initialization just sets the last quality.
                        if (storeSignalQuality)
                        {
                            statistics.signalQualityLow += 1;
                        }
                        statistics.lastSignalQuality = "Low";
                    }
                    else if (signalQuality1 >= 12 && signalQuality1 < 20)
                    {
                        if (storeSignalQuality)
                        {
                            statistics.signalQualityAverage += 1;
                        }
                        statistics.lastSignalQuality = "Average";
                    }
                    else if (signalQuality1 >= 20 && signalQuality1 != 99)
                    {
                        if (storeSignalQuality)
                        {
                            statistics.signalQualityHigh += 1;
                        }
                        statistics.lastSignalQuality = "High";
                    }
                    else if (signalQuality1 == 99)
                    {
                        if (storeSignalQuality)
                        {
                            statistics.signalQualityNoSignal += 1;
                        }
                        statistics.lastSignalQuality = "No signal";
                        // No signal reboots the modem when resetAfterNetworkFailure is set.
                        if (gatewayConfiguration.gatewayInfo.resetAfterNetworkFailure)
                        {
                            eventText = Resources.GetString("GSM0705Gateway.Error.ResetAfterNetworkFailure");
                            stackTrace = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                            PostEventLog(DateTime.Now, ThreadBase.EventError, eventText, eventText + "\r\n   " + stackTrace.ToString());
                            HandleReboot();
                        }
                    }
                }
                if (storeSignalQuality)
                {
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                }
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CPMS"))
            {
                // The +CPMS line after AT+CPMS=? lists the supported storages; only the first
                // parenthesised group is used, and only outside Advanced PDU mode.
                if (lastModemCommand == ModemCommand.GetMemoryLocations)
                {
                    memoryLocationList = null;

                    if (gatewayConfiguration.gatewayInfo.compatibilityMode != PluginData.CompatibilityModeOptions.AdvancedPDUMode)
                    {
                        cpmsFrom = modemResponse.IndexOf('(');
                        cpmsUntil = modemResponse.IndexOf(')');
                        if ((cpmsFrom >= 0) && (cpmsUntil >= 0) && (cpmsUntil > cpmsFrom))
                        {
                            // Example: +CPMS: ("SM","ME","SM"),(...) yields SM and ME after
                            // trimming quotes. The Hashtable drops duplicates, so the storages are
                            // walked in the Hashtable's key order, not the modem's order.
                            memoryLocationList = modemResponse.Substring(cpmsFrom + 1, cpmsUntil - cpmsFrom - 1).Trim(new char[] { '(', ')', ' ' }).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            for (index = 0; index < memoryLocationList.Length; index++)
                            {
                                memoryLocation = memoryLocationList[index].Trim(new char[] { '\"', ' ', '\t', '\r', '\n' });
                                if (memoryLocationHashTable.ContainsKey(memoryLocation) == false)
                                {
                                    memoryLocationHashTable.Add(memoryLocation, memoryLocation);
                                }
                            }
                            memoryLocationList = new string[memoryLocationHashTable.Keys.Count];
                            memoryLocationHashTable.Keys.CopyTo(memoryLocationList, 0);
                        }
                    }
                }
                else
                {
                    // The +CPMS line after AT+CPMS? names three storages with counts. Example:
                    // +CPMS: "SM",5,30,"SM",5,30,"ME",0,100 splits into 10 pieces; index 7 (ME)
                    // becomes defaultMessageStorage, and it would be emptied if it matched index
                    // 1. Other lengths leave the earlier value.
                    responseParameters = modemResponse.Split(new char[] { ':', ',' });
                    if (responseParameters.Length == 10)
                    {
                        defaultMessageStorage = responseParameters[7].Trim(new char[] { ' ', '\"' });
                    }
                    if (responseParameters.Length >= 2)
                    {
                        // When the chosen storage is already the first one, the selection step is
                        // skipped.
                        if (defaultMessageStorage == responseParameters[1].Trim(new char[] { ' ', '\"' }))
                        {
                            defaultMessageStorage = "";
                        }
                    }
                }
            }
            else if (lastModemCommand == ModemCommand.ManufacturerRequest)
            {
                // Identity replies: once a value is set, later lines are ignored. Echoed commands
                // are skipped, a "+CGMI:" style prefix is parsed and the arguments joined, and a
                // bare line is taken as it is. OK lines and lines with the tags handled above
                // never reach these branches.
                if ((statistics.manufacturer == "") && (modemResponse.ToUpperInvariant().StartsWith("AT+CGMI") == false))
                {
                    if (modemResponse.ToUpperInvariant().StartsWith("+CGMI:"))
                    {
                        responseParameters = SplitCommandLineArguments(modemResponse.Substring(6).Trim());
                        if (responseParameters.Length > 0)
                        {
                            statistics.manufacturer = CombineCommandLineArguments(responseParameters).Trim();
                        }
                    }
                    else
                    {
                        statistics.manufacturer = modemResponse;
                    }
                }
            }
            else if (lastModemCommand == ModemCommand.ModelRequest)
            {
                if ((statistics.model == "") && (modemResponse.ToUpperInvariant().StartsWith("AT+CGMM") == false))
                {
                    if (modemResponse.ToUpperInvariant().StartsWith("+CGMM:"))
                    {
                        responseParameters = SplitCommandLineArguments(modemResponse.Substring(6).Trim());
                        if (responseParameters.Length > 0)
                        {
                            statistics.model = CombineCommandLineArguments(responseParameters).Trim();
                        }
                    }
                    else
                    {
                        statistics.model = modemResponse;
                    }
                }
            }
            else if (lastModemCommand == ModemCommand.RevisionRequest)
            {
                if ((statistics.revision == "") && (modemResponse.ToUpperInvariant().StartsWith("AT+CGMR") == false))
                {
                    if (modemResponse.ToUpperInvariant().StartsWith("+CGMR:"))
                    {
                        responseParameters = SplitCommandLineArguments(modemResponse.Substring(6).Trim());
                        if (responseParameters.Length > 0)
                        {
                            statistics.revision = CombineCommandLineArguments(responseParameters).Trim();
                        }
                    }
                    else
                    {
                        statistics.revision = modemResponse;
                    }
                }
            }
            else if (lastModemCommand == ModemCommand.ImeiRequest)
            {
                if ((statistics.imei == "") && (modemResponse.ToUpperInvariant().StartsWith("AT+CGSN") == false))
                {
                    if (modemResponse.ToUpperInvariant().StartsWith("+CGSN:"))
                    {
                        responseParameters = SplitCommandLineArguments(modemResponse.Substring(6).Trim());
                        if (responseParameters.Length > 0)
                        {
                            statistics.imei = CombineCommandLineArguments(responseParameters).Trim();
                        }
                    }
                    else
                    {
                        statistics.imei = modemResponse;
                    }
                }
            } // if
        } // HandleStateInitialization()

        /*
         * If you don't have received messages (NO +CMGL lines received), the modem may indicate an error response (+CMS ERROR) or
         * it may be silent (NO response at all).
         * If there is at least one received message, then the list consists of +CMGL lines, each followed by the PDU of the
         * message (received messages, unread and read).
         */
        private void HandleStateReceiveSms(string modemResponse)
        {

            // Receive sequence: select a storage if a list exists, list all messages with
            // AT+CMGL=4, collect index and PDU pairs, deliver all PDUs on OK, delete them one by
            // one with AT+CMGD, then list again; when a listing comes back empty it moves to the
            // next storage and finally back to Wait.
            System.Collections.ArrayList removeKeys = new System.Collections.ArrayList();

            // An empty response means the state was just entered from HandleStateSelectAction.
            if (modemResponse == "")
            {
                if (memoryLocationList != null)
                {
                    memoryLocationIndex = 0;
                    modemCommunication.SendComm(string.Format("AT+CPMS=\"{0}\"\r", memoryLocationList[memoryLocationIndex]));
                    lastModemCommand = ModemCommand.SetMemoryLocation;
                }
                else
                {
                    modemCommunication.SendComm("AT+CMGL=4\r");
                    lastModemCommand = ModemCommand.ReceiveSmsRequest;
                    // The listed PDUs are handled here, so StateMachine's own PDU detection is
                    // paused until the listing ends.
                    pduDetectionEnabled = false;
                    lastCmglKey = "";
                }
            }
            else if (lastModemCommand == ModemCommand.SetMemoryLocation)
            {
                // The walk only goes on after OK; any other reply is left to the command timeout.
                if (modemResponse.ToUpperInvariant().Trim() == "OK")
                {
                    modemCommunication.SendComm("AT+CMGL=4\r");
                    lastModemCommand = ModemCommand.ReceiveSmsRequest;
                    pduDetectionEnabled = false;
                    lastCmglKey = "";
                }
            }
            else if (lastModemCommand == ModemCommand.ReceiveSmsRequest)
            {
                // +CMS ERROR 321, invalid memory index in GetCMSErrorString's table, is treated as
                // an empty listing and handled like OK.
                if (modemResponse.ToUpperInvariant().Contains("+CMS"))
                {
                    if(GetCMSErrorCode(modemResponse) == "321")
                    {
                        modemResponse = "OK";
                    }
                }
                // Any other error ends the poll with the configured resetAfterReceiveError action.
                if (HandleError(modemResponse) == true)
                {
                    pduDetectionEnabled = true;
                    if (gatewayConfiguration.gatewayInfo.resetAfterReceiveError == PluginData.RebootOptions.FullReboot)
                    {
                        HandleReboot();
                    }
                    else if (gatewayConfiguration.gatewayInfo.resetAfterReceiveError == PluginData.RebootOptions.RebootModem)
                    {
                        ResetConnection();
                    }
                    else
                    {
                        HandleStateSelectAction();
                    }
                }
                else
                {
                    if (modemResponse.ToUpperInvariant().Contains("+CMGL"))
                    {
                        // Each +CMGL line restarts the command timeout, so a long listing is not
                        // cut off.
                        modemCommunication.LastModemCommandTime = System.DateTime.Now;
                        // Example: "+CMGL: 3,1,,24" adds key "3"; the PDU line after it is stored
                        // under that key through lastCmglKey.
                        foreach (string pduIndex in getPduIndexList(modemResponse))
                        {
                            if (pduIndexList.ContainsKey(pduIndex) == false)
                            {
                                pduIndexList.Add(pduIndex, "");
                            }
                            lastCmglKey = pduIndex;
                        }
                    }
                    else if (IsValidPdu(modemResponse.Trim()) == true)
                    {
                        bool cmglKeyFound = false;
                        // A PDU fills its index once; the same PDU again is accepted, and a
                        // different one is kept under a "SkipCMGD" key.
                        if (pduIndexList.ContainsKey(lastCmglKey))
                        {
                            if ((string)pduIndexList[lastCmglKey] == "")
                            {
                                pduIndexList[lastCmglKey] = modemResponse.Trim();
                                cmglKeyFound = true;
                            }
                            else if ((string)pduIndexList[lastCmglKey] == modemResponse.Trim())
                            {
                                cmglKeyFound = true;
                            }
                        }
                        if (cmglKeyFound == false)
                        {
                            // SkipCMGD entries are delivered but not deleted, since no storage
                            // index is known for them.
                            if (pduIndexList.ContainsKey("SkipCMGD" + modemResponse.Trim()) == false)
                            {
                                pduIndexList.Add("SkipCMGD" + modemResponse.Trim(), modemResponse.Trim());
                            }
                        }
                        foreach (string pduIndex in getPduIndexList(modemResponse))
                        {
                            pduIndexList.Add(pduIndex, "");
                        }
                    }
                    else if (modemResponse.ToUpperInvariant().Trim() == "OK")
                    {
                        // Empty values, indexes whose PDU never arrived, are filtered out by
                        // IsValidPdu inside HandlePdu.
                        foreach (string keyValue in pduIndexList.Keys)
                        {
                            if (keyValue.StartsWith("SkipCMGD"))
                            {
                                removeKeys.Add(keyValue);
                            }
                            HandlePdu((string)pduIndexList[keyValue]);
                        }
                        // Removed after the loop because a Hashtable cannot be changed while it is
                        // being enumerated.
                        foreach (string keyValue in removeKeys)
                        {
                            pduIndexList.Remove(keyValue);
                        }
                        pduDetectionEnabled = true;
                        // Deletes the first remaining index; the RemoveRequest branch deletes the
                        // rest one per reply.
                        if (pduIndexList.Count > 0)
                        {
                            foreach (string keyValue in pduIndexList.Keys)
                            {
                                lastCmgdKey = keyValue;
                                break;
                            }
                            modemCommunication.SendComm("AT+CMGD=" + lastCmgdKey + "\r");
                            lastModemCommand = ModemCommand.RemoveRequest;
                        }
                        else
                        {
                            // Nothing left to delete: move on to the next storage, or back to Wait
                            // after the last one or when there is no storage list.
                            if (memoryLocationList != null)
                            {
                                memoryLocationIndex += 1;
                                if (memoryLocationIndex < memoryLocationList.Length)
                                {
                                    modemCommunication.SendComm(string.Format("AT+CPMS=\"{0}\"\r", memoryLocationList[memoryLocationIndex]));
                                    lastModemCommand = ModemCommand.SetMemoryLocation;
                                }
                                else
                                {
                                    HandleStateSelectAction();
                                }
                            }
                            else
                            {
                                HandleStateSelectAction();
                            }
                        }
                    }
                }
            }
            else if (lastModemCommand == ModemCommand.RemoveRequest)
            {
                // The index is dropped whether AT+CMGD succeeded or failed, so a failing delete is
                // not retried over and over.
                if (HandleError(modemResponse) || modemResponse.ToUpperInvariant().Trim() == "OK")
                {
                    pduIndexList.Remove(lastCmgdKey);
                    if (pduIndexList.Count > 0)
                    {
                        foreach (string keyValue in pduIndexList.Keys)
                        {
                            lastCmgdKey = keyValue;
                            break;
                        }
                        modemCommunication.SendComm("AT+CMGD=" + lastCmgdKey + "\r");
                    }
                    else
                    {
                        // After the last delete the same storage is listed again, so messages that
                        // arrived meanwhile are collected before moving on.
                        modemCommunication.SendComm("AT+CMGL=4\r");
                        lastModemCommand = ModemCommand.ReceiveSmsRequest;
                        pduDetectionEnabled = false;
                        lastCmglKey = "";
                    }
                }
            }
        }




        /// <summary>
        /// Sends messageOut: started with an empty response, then driven by the modem's replies.
        /// USSD and modem-command messages are single exchanges; SMS messages go part by part as
        /// AT+CMGS=&lt;length&gt;, the "&gt;" prompt, the PDU with Ctrl-Z, the +CMGS reference and
        /// OK. Each failure posts an error result, clears messageOut and applies the send-limit,
        /// failure-count and reset rules.
        /// </summary>
        private void HandleStateSendSms(string modemResponse)
        {
            Weldador.PluginThread.MessageOutResultInfo messageResult;

            try
            {
                if (modemResponse == "")
                {
                    // Fresh start for this message: no PDUs sent yet and no reference received.
                    sendPduString = "";
                    sendMessageId = "";
                    if (messageOut.messageType.ToLowerInvariant() == "gsm.ussd")
                    {
                        // The destination holds the USSD string itself, so it must not be able to
                        // end the quoted AT parameter.
                        if (IsValidAtStringParameter(messageOut.to))
                        {
                            ussdCommand = messageOut.to;
                            // +CUSD=1 asks for the network reply to be presented; 15 is passed as
                            // the data coding scheme.
                            modemCommunication.SendComm("AT+CUSD=1,\"" + ussdCommand + "\",15\r");
                            sendPduString = "AT+CUSD=1,\"" + ussdCommand + "\",15\r";
                            lastModemCommand = ModemCommand.SendUssdRequest;
                        }
                        else
                        {
                            messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                            messageResult.recordId = messageOut.recordId;
                            messageResult.message = messageOut.message;
                            messageResult.pdu = sendPduString;
                            messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                            messageResult.statusText = Resources.GetString("Status.Error") + ": Invalid USSD command";
                            messageResult.messageType = messageOut.messageType;
                            PostMessageOutResult(messageResult);
                            messageOut = null;
                            lastMessageSent = DateTime.Now;
                            statistics.failedMessages += 1;
                            PostStatistics(PluginData.SetStatisticsToXml(statistics));
                            HandleStateSelectAction();
                        }
                    }
                    else if (messageOut.messageType.ToLowerInvariant() == "modem.command")
                    {
                        // Raw modem commands are only passed through when the configuration allows
                        // them.
                        if (gatewayConfiguration.gatewayInfo.allowModemCommandMessages)
                        {
                            sendPduString = messageOut.message + "\r";
                            modemCommunication.SendComm(sendPduString);
                            lastModemCommand = ModemCommand.SendModemCommand;
                        }
                        else
                        {
                            messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                            messageResult.recordId = messageOut.recordId;
                            messageResult.message = messageOut.message;
                            messageResult.pdu = sendPduString;
                            messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                            messageResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("GSM0705Gateway.Error.ModemCommandNotSupported");
                            messageResult.messageType = messageOut.messageType;
                            PostMessageOutResult(messageResult);
                            messageOut = null;
                            lastMessageSent = DateTime.Now;
                            statistics.failedMessages += 1;
                            PostStatistics(PluginData.SetStatisticsToXml(statistics));
                            HandleStateSelectAction();
                        }
                    }
                    else
                    {
                        if (messageOut.messageType.ToLowerInvariant() == "sms.pdu")
                        {
                            // An "sms.pdu" message already carries its PDU; it is sent as a single
                            // part without the up-front send-limit check.
                            sendPDUList = new string[1];
                            sendPDUList[0] = messageOut.message;
                        }
                        else
                        {
                            try
                            {
                                sendPDUList = MakePduList(messageOut, gatewayConfiguration.gatewayInfo);
                                // The part count is stored on the message and reported with the
                                // success result.
                                messageOut.messageParts = sendPDUList.Length.ToString();
                                if (gatewayConfiguration.gatewayInfo.sendLimit.Length > 0)
                                {
                                    // Example: 2 units left and a 3-part message.
                                    // IsSendLimitReached is true, UpdateSendLimit(3) drops the
                                    // count to 0, which pauses sending, and the message fails
                                    // through the catch below.
                                    if (IsSendLimitReached(sendPDUList.Length))
                                    {
                                        UpdateSendLimit(sendPDUList.Length);
                                        sendPDUList = new string[0];
                                        // Thrown so the catch below posts the failure with this
                                        // text as status.
                                        throw new Exception("Send limit reached: " + gatewayConfiguration.gatewayInfo.sendLimit);
                                    }
                                }
                            }
                            catch (Exception exceptionOther)
                            {
                                PostEventLog(DateTime.Now, ThreadBase.EventError, exceptionOther.Message, exceptionOther.ToString());
                                messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                                messageResult.recordId = messageOut.recordId;
                                messageResult.message = messageOut.message;
                                messageResult.pdu = sendPduString;
                                messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                                messageResult.statusText = Resources.GetString("Status.Error") + ": " + exceptionOther.Message;
                                messageResult.messageType = messageOut.messageType;
                                PostMessageOutResult(messageResult);
                                messageOut = null;
                                lastMessageSent = DateTime.Now;
                                statistics.failedMessages++;
                                PostStatistics(PluginData.SetStatisticsToXml(statistics));
                                HandleStateSelectAction();
                                return;
                            }
                        }
                        sendPDUListIndex = 0;
                        // Counts the messages of the current back-to-back run.
                        sendSmsBatchCount++;
                        SendNextCMGSCommand();
                    }
                }
                else if (messageOut.messageType.ToLowerInvariant() == "gsm.ussd")
                {
                    // An error to a USSD request reports the command as unsupported, with the +CMS
                    // or +CME code attached when present.
                    if (HandleError(modemResponse))
                    {
                        messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                        messageResult.recordId = messageOut.recordId;
                        messageResult.message = messageOut.message;
                        messageResult.pdu = sendPduString;
                        messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                        messageResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("GSM0705Gateway.Error.UssdCommandNotSupported");
                        messageResult.messageType = messageOut.messageType;
                        if (modemResponse.ToUpperInvariant().Contains("+CMS"))
                        {
                            messageResult.errorCode = GetCMSErrorCode(modemResponse);
                            messageResult.errorText = "CMS error: " + GetCMSErrorString(modemResponse);
                            HandleDisableOnModemError(modemResponse);
                        }
                        else if (modemResponse.ToUpperInvariant().Contains("+CME"))
                        {
                            messageResult.errorCode = GetCMEErrorCode(modemResponse);
                            messageResult.errorText = "CME error: " + GetCMEErrorString(modemResponse);
                        }
                        PostMessageOutResult(messageResult);
                        messageOut = null;
                        lastMessageSent = DateTime.Now;
                        statistics.failedMessages += 1;
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));
                        HandleStateSelectAction();
                    }
                /*  +CUSD: 2,"<result>",15
                 *  +CUSD:"<result>",15        with missing first parameter  (old Siemens MC35i seems to have problems with the optional +CUSD parameters 2 and 15)
                 *  +CUSD:2                    cancel
                 *  +CUSD                      result also in case of a time-out, if the MS network does not respond within a network-defined time
                 *  +CUSD:0                    or
                 *  +CUSD:1  wait for result
                 */
                    else if (modemResponse.ToUpperInvariant().Contains("OK"))
                    {
                        // OK only means the request was accepted; the network reply arrives later
                        // as +CUSD, and HandleUssdResponse reports it with this user id.
                        lastUssdUserId = messageOut.userId;
                        messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                        messageResult.recordId = messageOut.recordId;
                        messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
                        messageResult.statusText = Resources.GetString("GSM0705Gateway.StatusText.Success");
                        messageResult.message = messageOut.message;
                        messageResult.pdu = sendPduString;
                        messageResult.messageType = messageOut.messageType;

                        // The time is taken from the new result object; HandleUssdResponse uses it
                        // as the reply's sendTime when the reply comes within a minute.
                        lastUssdCommandTime = messageResult.sendTime;
                        PostMessageOutResult(messageResult);
                        messageOut = null;
                        lastMessageSent = DateTime.Now;
                        statistics.sentMessages += 1;
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));
                        HandleStateSelectAction();
                    }
                }
                else if (messageOut.messageType.ToLowerInvariant() == "modem.command")
                {
                    // The first non-empty line after a modem command is reported as the success
                    // text, whatever it says; any later lines are not collected into this result.
                    messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                    messageResult.recordId = messageOut.recordId;
                    messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
                    messageResult.statusText = modemResponse;
                    messageResult.message = messageOut.message;
                    messageResult.pdu = sendPduString;
                    messageResult.messageType = messageOut.messageType;
                    PostMessageOutResult(messageResult);
                    messageOut = null;
                    lastMessageSent = DateTime.Now;
                    statistics.sentMessages += 1;
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    HandleStateSelectAction();
                }
                else if (HandleError(modemResponse))
                {
                    // Error reply during an SMS send: the +CMS or +CME code is attached and
                    // checked against the stop-attempts and send-limit exception lists.
                    messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                    messageResult.recordId = messageOut.recordId;
                    messageResult.message = messageOut.message;
                    messageResult.pdu = sendPduString;
                    messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                    messageResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("GSM0705Gateway.StatusText.Error.CMS");
                    if (modemResponse.ToUpperInvariant().Contains("+CMS"))
                    {
                        messageResult.errorCode = GetCMSErrorCode(modemResponse);
                        messageResult.errorText = "CMS error: " + GetCMSErrorString(modemResponse);
                        HandleDisableOnModemError(modemResponse);
                    }
                    else if (modemResponse.ToUpperInvariant().Contains("+CME"))
                    {
                        messageResult.errorCode = GetCMEErrorCode(modemResponse);
                        messageResult.errorText = "CME error: " + GetCMEErrorString(modemResponse);
                    }
                    messageResult.messageType = messageOut.messageType;
                    // A code on the stop-attempts list marks the message so it is not retried, and
                    // also skips the reboot or reconnect below.
                    if (IsStopSendAttemptsErrorCode(messageResult.errorCode))
                    {
                        messageResult.stopSendAttempts = true;
                    }
                    PostMessageOutResult(messageResult);
                    messageOut = null;
                    lastMessageSent = DateTime.Now;
                    // A failed part uses up one unit of the send limit unless its code is on the
                    // exception list.
                    if (IsSendLimitErrorCodeException(messageResult.errorCode) == false)
                    {
                        UpdateSendLimit(1);
                    }
                    consectutiveFailedMessageCount++;
                    statistics.failedMessages++;
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    if ((IsStopSendAttemptsErrorCode(messageResult.errorCode)==false) && (gatewayConfiguration.gatewayInfo.resetAfterSendError == PluginData.RebootOptions.FullReboot))
                    {
                        HandleReboot();
                    }
                    else if ((IsStopSendAttemptsErrorCode(messageResult.errorCode) == false) && (gatewayConfiguration.gatewayInfo.resetAfterSendError == PluginData.RebootOptions.RebootModem))
                    {
                        ResetConnection();
                    }
                    else
                    {
                        HandleStateSelectAction();
                    }
                }
                else if (modemResponse.ToUpperInvariant().Contains(">"))
                {
                    // The prompt asks for the PDU, which must begin with the SMSC part.
                    if (smscPduString == "")
                    {
                        // We must specify an SMSC, if none is available use '00'
                        smscPduString = "00";
                    }
                    // if message type a SMS type, just send the PDU without an SMSC.
                    if (messageOut.messageType=="sms.pdu" && sendPDUList[sendPDUListIndex].StartsWith(smscPduString) == true)
                    {
                        modemCommunication.SendComm(sendPDUList[sendPDUListIndex] + "\x1A");
                        messageOut.pdu = sendPDUList[sendPDUListIndex];
                        if (sendPduString != "")
                        {
                            sendPduString = sendPduString + ",";
                        }
                        sendPduString = sendPduString + sendPDUList[sendPDUListIndex];
                    }
                    else if (messageOut.messageType == "sms.pdu" && sendPDUList[sendPDUListIndex].StartsWith("00") == true)
                    {
                        modemCommunication.SendComm(smscPduString + sendPDUList[sendPDUListIndex].Substring(2) + "\x1A");
                        messageOut.pdu = sendPDUList[sendPDUListIndex];
                        if (sendPduString != "")
                        {
                            sendPduString = sendPduString + ",";
                        }
                        sendPduString = sendPduString + smscPduString + sendPDUList[sendPDUListIndex].Substring(2);
                    }
                    else
                    {
                        modemCommunication.SendComm(smscPduString + sendPDUList[sendPDUListIndex] + "\x1A");
                        messageOut.pdu = sendPDUList[sendPDUListIndex];
                        if (sendPduString != "")
                        {
                            sendPduString = sendPduString + ",";
                        }
                        sendPduString = sendPduString + smscPduString + sendPDUList[sendPDUListIndex];
                    }
                    // From here on the longer sendTimeout applies to this part.
                    lastModemCommand = ModemCommand.SendPdu;
                }
                else if (modemResponse.ToUpperInvariant().Contains("^CMGS:") || modemResponse.ToUpperInvariant().Contains("^WAIT:"))
                {
                    // Ignore (^CMGS:{ConcatMsgId},{ConcatSeqNum}<CR><LF>)/(^WAIT:ACK,{CountPdu}<CR><LF>)
                    // The options '^CMGS' and '^WAIT' are only enabled with the command: ^CURC=1
                    modemCommunication.LastModemCommandTime = System.DateTime.Now;
                }
                else if (modemResponse.ToUpperInvariant().Contains("+CMGS"))
                {
                    // Skips "+CMGS" and trims colon and spaces, leaving the reference: "+CMGS: 42"
                    // gives "42", and "256" is recorded as "0".
                    string responseText = modemResponse.Substring(5).Trim(new char[] { ' ', '\t', ':', '\r', '\n' });
                    if (responseText == "256")
                    {
                        responseText = "0";
                    }
                    // The reference of the last part is what ends up in the result's messageId.
                    sendMessageId = gatewayId + ":" + messageOut.to + ":" + responseText;
                }
                else if (sendMessageId != "" && modemResponse.ToUpperInvariant().Trim() == "OK")
                {
                    // Each acknowledged part uses up one unit of the send limit.
                    UpdateSendLimit(1);
                    sendPDUListIndex++;
                    if (sendPDUList.Length <= sendPDUListIndex)
                    {
                        messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                        messageResult.recordId = messageOut.recordId;
                        messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
                        messageResult.statusText = Resources.GetString("GSM0705Gateway.StatusText.Success");
                        messageResult.messageId = sendMessageId;
                        messageResult.message = messageOut.message;
                        messageResult.pdu = sendPduString;
                        messageResult.messageType = messageOut.messageType;
                        messageResult.messageParts = messageOut.messageParts;
                        PostMessageOutResult(messageResult);
                        messageOut = null;
                        lastMessageSent = DateTime.Now;
                        consectutiveFailedMessageCount = 0;
                        // Counts parts, so a 3-part message adds 3 to sentMessages.
                        statistics.sentMessages += sendPDUList.Length;
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    }
                    if (sendPDUList.Length > sendPDUListIndex)
                    {
                        // With no send delay the next part follows at once; otherwise
                        // HandleStateSelectAction sends it after the delay, using the kept
                        // sendPDUList and sendPDUListIndex.
                        if (gatewayConfiguration.gatewayInfo.sendDelayTime <= 0)
                        {
                            SendNextCMGSCommand();
                        }
                        else
                        {
                            lastMessageSent = DateTime.Now;
                            HandleStateSelectAction();
                        }
                    }
                    else
                    {
                        // Back-to-back sending continues without passing through Wait while no
                        // delay is set and fewer than receivePollAfterMaximumSendBatch messages
                        // were started in this run; after that HandleStateSelectAction gets the
                        // chance to poll for received messages.
                        if ((SendEnabled) && (gatewayConfiguration.gatewayInfo.sendDelayTime <= 0) && (sendSmsBatchCount < gatewayConfiguration.gatewayInfo.receivePollAfterMaximumSendBatch))
                        {
                            GetNextMessageOut();
                        }
                        if (messageOut != null)
                        {
                            state = State.SendSms;
                            // The next message starts in the next pass with an empty response.
                            noModemResponseRequired = true;
                        }
                        else
                        {
                            HandleStateSelectAction();
                        }
                    }
                }
            }
            catch (Exception exceptionOther)
            {
                // Any unexpected exception fails the message like an error reply and applies
                // resetAfterSendError; when the PDU had already been written, "timeout" is checked
                // against the stop-attempts and send-limit lists.
                PostEventLog(DateTime.Now, ThreadBase.EventError, exceptionOther.Message, exceptionOther.ToString());
                messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                messageResult.recordId = messageOut.recordId;
                messageResult.message = messageOut.message;
                messageResult.pdu = sendPduString;
                messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                messageResult.statusText = Resources.GetString("Status.Error") + ": " + exceptionOther.Message;
                messageResult.messageType = messageOut.messageType;
                if (lastModemCommand == ModemCommand.SendPdu)
                {
                    if (IsStopSendAttemptsErrorCode("timeout"))
                    {
                        messageResult.stopSendAttempts = true;
                    }
                }
                PostMessageOutResult(messageResult);
                lastMessageSent = DateTime.Now;
                messageOut = null;
                if (lastModemCommand == ModemCommand.SendPdu)
                {
                    if (IsSendLimitErrorCodeException("timeout") == false)
                    {
                        UpdateSendLimit(1);
                    }
                }
                statistics.failedMessages++;
                PostStatistics(PluginData.SetStatisticsToXml(statistics));
                if (gatewayConfiguration.gatewayInfo.resetAfterSendError == PluginData.RebootOptions.FullReboot)
                {
                    HandleReboot();
                }
                else if (gatewayConfiguration.gatewayInfo.resetAfterSendError == PluginData.RebootOptions.RebootModem)
                {
                    ResetConnection();
                }
                else
                {
                    HandleStateSelectAction();
                }
            }
        } // HandleStateSendSms()

        private void SendNextCMGSCommand()
        {
            // AT+CMGS takes the PDU length in octets without the SMSC part, that is hex characters
            // divided by 2. Example: a 46-character part without SMSC gives AT+CMGS=23, and a
            // 48-character "sms.pdu" starting with "00" also gives 23.
            if (messageOut.messageType == "sms.pdu" && sendPDUList[sendPDUListIndex].StartsWith(smscPduString) == true)
            {
                modemCommunication.SendComm("AT+CMGS=" + ((sendPDUList[sendPDUListIndex].Substring(smscPduString.Length).Length) / 2).ToString() + "\r");
                sendMessageId = "";
            }
            else if (messageOut.messageType == "sms.pdu" && sendPDUList[sendPDUListIndex].StartsWith("00") == true)
            {
                modemCommunication.SendComm("AT+CMGS=" + ((sendPDUList[sendPDUListIndex].Length - 2) / 2).ToString() + "\r");
                sendMessageId = "";
            }
            else
            {
                modemCommunication.SendComm("AT+CMGS=" + ((sendPDUList[sendPDUListIndex].Length) / 2).ToString() + "\r");
                sendMessageId = "";
            }
            // The ">" prompt is the reply expected next.
            lastModemCommand = ModemCommand.SendSmsRequest;
            // Later parts restart the activity timer, so each part gets the full
            // sendActivityTimeout.
            if (sendPDUListIndex > 0)
            {
                messageOut.sendStartTime = DateTime.Now;
            }
        }

        /* Modem responses received during idle mode. The modem may send spontaneous unsolicited responses (among others incoming messages). This is why
         * the gateway receives a lot of responses. During normal operation, unexpected responses will not be handled.
         */
        private void HandleUnsolicitedResponse(string modemResponse)
        {
            string[] responseParameters;
            Weldador.PluginThread.MessageInInfo messageIn;

            // Caller identification: +CLIP: "+12345",145 splits so that index 1 is the number. The
            // call can be hung up, and if reporting is enabled it is passed to the host as a
            // "gsm.cli" message.
            if (modemResponse.ToUpperInvariant().Contains("+CLIP"))
            {
                if (gatewayConfiguration.gatewayInfo.reportCallerIdentificationHangup == true)
                {
                    forceModemHangup = true;
                }
                if (gatewayConfiguration.gatewayInfo.reportCallerIdentification == true)
                {
                    responseParameters = modemResponse.Split(new char[] { ':', ',' });
                    if (responseParameters.Length >= 2)
                    {
                        string callerIdentification = responseParameters[1].Trim(new char[]{' ', '"'});
                        // A new number, or the same number after more than 10 seconds, is
                        // reported; repeated +CLIP lines of one call within 10 seconds are not.
                        if ((callerIdentification != lastCallerIdentification) || (System.DateTime.Now.Subtract(lastCallerIdentificationTime) > new System.TimeSpan(0,0,10)))
                        {
                            messageIn = new Weldador.PluginThread.MessageInInfo();
                            messageIn.from = callerIdentification;
                            // Reported as sent to the configured own number, or to the number read
                            // with +CNUM.
                            if (gatewayConfiguration.gatewayInfo.number.Length > 0)
                            {
                                messageIn.to = gatewayConfiguration.gatewayInfo.number;
                            }
                            else
                            {
                                messageIn.to = statistics.gsmNumber;
                            }
                            // The raw +CLIP line is kept as the message's pdu.
                            messageIn.pdu = modemResponse;
                            messageIn.combineMultipartMessages = false;
                            messageIn.messagePart = 1;
                            messageIn.totalMessageParts = 1;
                            messageIn.messageType = "gsm.cli";
                            HandleMessageIn(messageIn);
                        }
                        lastCallerIdentification = callerIdentification;
                        lastCallerIdentificationTime = DateTime.Now;
                    }
                }
            }
            else
            {
                // Without caller identification, a RING alone triggers the hang-up.
                if (modemResponse.ToUpperInvariant().StartsWith("RING"))
                {
                    if ((gatewayConfiguration.gatewayInfo.reportCallerIdentificationHangup == true) && (gatewayConfiguration.gatewayInfo.reportCallerIdentification == false))
                    {
                        forceModemHangup = true;
                    }
                }
            }
        }

        /* Modem responses received during idle mode. The modem may send spontaneous unsolicited responses (among others incoming messages). This is why
         * the gateway receives a lot of responses. During Basic PDU Mode operation, unexpected responses will also not be handled.
         */
        private void HandleStateInitializationBasicPduMode(string modemResponse)
        {
            // Basic PDU initialization: AT, reset, init string, a PIN check only when a PIN is
            // configured, optional start commands, AT+CMGF=0, AT+CSCA?, optional end commands.
            // None of the identity, storage or network queries of the enhanced sequence are sent.
            string[] responseParameters;

            switch (lastModemCommand)
            {
                case ModemCommand.SignalQuality:
                    if (HandleError(modemResponse))
                    {
                        modemResponse = "OK";
                    }
                    break;
                case ModemCommand.PinHandled:
                    modemResponse = "OK";
                    break;
                case ModemCommand.PinError:
                    lastModemCommand = ModemCommand.At;
                    modemResponse = "OK";
                    break;
                case ModemCommand.PinWaiting:
                    if (HandleError(modemResponse, false))
                    {
                        modemResponse = "OK";
                    }
                    break;
                case ModemCommand.SetPduMode:
                    if (HandleError(modemResponse))
                    {
                        // Unlike the enhanced sequence, a rejected AT+CMGF=0 is ignored here and
                        // initialization goes on.
                        modemResponse = "OK";
                    }
                    break;
                default:
                    if (HandleError(modemResponse, false))
                    {
                        modemResponse = "OK";
                    }
                    break;
            }
            if (modemResponse.ToUpperInvariant().Contains(">"))
            {
                modemCommunication.SendComm(((char)27).ToString());
                state = State.Idle;
            }
            else if (modemResponse.ToUpperInvariant().Trim() == "OK")
            {
                if (lastModemCommand == ModemCommand.At)
                {
                    modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.modemResetCommand + "\r");
                    lastModemCommand = ModemCommand.Reset;
                }
                else if (lastModemCommand == ModemCommand.Reset)
                {
                    modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.modemInitializationCommand + "\r");
                    lastModemCommand = ModemCommand.Initialization;
                }
                else if (lastModemCommand == ModemCommand.Initialization)
                {
                    // The PIN state is only entered when a PIN is configured; otherwise the SIM is
                    // assumed to be ready.
                    if (gatewayConfiguration.gatewayInfo.pincode.Trim() != "")
                    {
                        modemCommunication.SendComm("AT+CPIN?\r");
                        lastModemCommand = ModemCommand.PinRequest;
                        state = State.PinRequest;
                    }
                    else if (gatewayConfiguration.gatewayInfo.additionalModemInitBeginning.Length > 0)
                    {
                        modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.additionalModemInitBeginning + "\r");
                        lastModemCommand = ModemCommand.AdditionalModemInitStart;
                    }
                    else
                    {
                        modemCommunication.SendComm("AT+CMGF=0" + "\r");
                        lastModemCommand = ModemCommand.SetPduMode;
                    }
                }
                else if (lastModemCommand == ModemCommand.PinHandled)
                {
                    if (gatewayConfiguration.gatewayInfo.additionalModemInitBeginning.Length > 0)
                    {
                        modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.additionalModemInitBeginning + "\r");
                        lastModemCommand = ModemCommand.AdditionalModemInitStart;
                    }
                    else
                    {
                        modemCommunication.SendComm("AT+CMGF=0" + "\r");
                        lastModemCommand = ModemCommand.SetPduMode;
                    }
                }
                else if (lastModemCommand == ModemCommand.AdditionalModemInitStart)
                {
                    modemCommunication.SendComm("AT+CMGF=0" + "\r");
                    lastModemCommand = ModemCommand.SetPduMode;
                }
                else if (lastModemCommand == ModemCommand.SetPduMode)
                {
                    modemCommunication.SendComm("AT+CSCA?\r");
                    lastModemCommand = ModemCommand.SmscRequest;
                }
                else if (lastModemCommand == ModemCommand.SmscRequest)
                {
                    if (gatewayConfiguration.gatewayInfo.additionalModemInitEnd.Length > 0)
                    {
                        modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.additionalModemInitEnd + "\r");
                        lastModemCommand = ModemCommand.AdditionalModemInitEnd;
                    }
                    else
                    {
                        // Without end commands, the OK to AT+CSCA? completes initialization.
                        AcceptMessageOut = true;
                        modemInitialized = true;
                        HandleStateSelectAction();
                        UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    }
                }
                else if (lastModemCommand == ModemCommand.AdditionalModemInitEnd)
                {
                    AcceptMessageOut = true;
                    modemInitialized = true;
                    HandleStateSelectAction();
                    UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                }
                else if (lastModemCommand == ModemCommand.SignalQuality)
                {
                    HandleStateSelectAction();
                }
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CSCA"))
            {
                // Same SMSC parsing as the enhanced sequence; the empty branches below swallow
                // other information lines so that nothing else reacts to them.
                responseParameters = modemResponse.Split(new char[] { ':', ',' });
                if (responseParameters.Length >= 2)
                {
                    if ((gatewayConfiguration.gatewayInfo.smsc == "") && responseParameters[1].Trim(new char[] { ' ', '\t', '"' }) != "")
                    {
                        statistics.smsc = responseParameters[1].Trim(new char[] { ' ', '\t', '"' });
                        smscPduString = EncodeSMSCAddress(statistics.smsc);
                    }
                }
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CREG"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CGREG"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+ZUSIMR"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+ZDONR"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+ZPASR"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+COPS"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CNUM"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CSQ"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CPMS"))
            {
            }
        } // HandleStateInitializationBasicPduMode()


        /* Modem responses received during idle mode. In Basic Text Mode operation, unexpected responses will also not be handled.
         */
        private void HandleStateInitializationBasicTextMode(string modemResponse)
        {
            // Basic text initialization: the same order as basic PDU mode, but AT+CMGF=1 selects
            // text mode while still being tracked as SetPduMode, and no SMSC is requested because
            // text-mode sending does not use smscPduString.
            switch (lastModemCommand)
            {
                case ModemCommand.SignalQuality:
                    if (HandleError(modemResponse))
                    {
                        modemResponse = "OK";
                    }
                    break;
                case ModemCommand.PinHandled:
                    modemResponse = "OK";
                    break;
                case ModemCommand.PinError:
                    lastModemCommand = ModemCommand.At;
                    modemResponse = "OK";
                    break;
                case ModemCommand.PinWaiting:
                    if (HandleError(modemResponse, false))
                    {
                        modemResponse = "OK";
                    }
                    break;
                case ModemCommand.SetPduMode:
                    if (HandleError(modemResponse))
                    {
                        modemResponse = "OK";
                    }
                    break;
                default:
                    if (HandleError(modemResponse, false))
                    {
                        modemResponse = "OK";
                    }
                    break;
            }
            if (modemResponse.ToUpperInvariant().Contains(">"))
            {
                modemCommunication.SendComm(((char)27).ToString());
                state = State.Idle;
            }
            else if (modemResponse.ToUpperInvariant().Trim() == "OK")
            {
                if (lastModemCommand == ModemCommand.At)
                {
                    // Drops a half-assembled text-mode message when initialization starts over.
                    messageInTextMode = null;
                    modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.modemResetCommand + "\r");
                    lastModemCommand = ModemCommand.Reset;
                }
                else if (lastModemCommand == ModemCommand.Reset)
                {
                    modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.modemInitializationCommand + "\r");
                    lastModemCommand = ModemCommand.Initialization;
                }
                else if (lastModemCommand == ModemCommand.Initialization)
                {
                    if (gatewayConfiguration.gatewayInfo.pincode.Trim() != "")
                    {
                        modemCommunication.SendComm("AT+CPIN?\r");
                        lastModemCommand = ModemCommand.PinRequest;
                        state = State.PinRequest;
                    }
                    else if (gatewayConfiguration.gatewayInfo.additionalModemInitBeginning.Length > 0)
                    {
                        modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.additionalModemInitBeginning + "\r");
                        lastModemCommand = ModemCommand.AdditionalModemInitStart;
                    }
                    else
                    {
                        modemCommunication.SendComm("AT+CMGF=1" + "\r");
                        lastModemCommand = ModemCommand.SetPduMode;
                    }
                }
                else if (lastModemCommand == ModemCommand.PinHandled)
                {
                    if (gatewayConfiguration.gatewayInfo.additionalModemInitBeginning.Length > 0)
                    {
                        modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.additionalModemInitBeginning + "\r");
                        lastModemCommand = ModemCommand.AdditionalModemInitStart;
                    }
                    else
                    {
                        modemCommunication.SendComm("AT+CMGF=1" + "\r");
                        lastModemCommand = ModemCommand.SetPduMode;
                    }
                }
                else if (lastModemCommand == ModemCommand.AdditionalModemInitStart)
                {
                    modemCommunication.SendComm("AT+CMGF=1" + "\r");
                    lastModemCommand = ModemCommand.SetPduMode;
                }
                else if (lastModemCommand == ModemCommand.SetPduMode)
                {
                    if (gatewayConfiguration.gatewayInfo.additionalModemInitEnd.Length > 0)
                    {
                        modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.additionalModemInitEnd + "\r");
                        lastModemCommand = ModemCommand.AdditionalModemInitEnd;
                    }
                    else
                    {
                        // Without end commands, the OK to text mode completes initialization.
                        AcceptMessageOut = true;
                        modemInitialized = true;
                        HandleStateSelectAction();
                        UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    }
                }
                else if (lastModemCommand == ModemCommand.AdditionalModemInitEnd)
                {
                    AcceptMessageOut = true;
                    modemInitialized = true;
                    HandleStateSelectAction();
                    UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                }
                else if (lastModemCommand == ModemCommand.SignalQuality)
                {
                    HandleStateSelectAction();
                }
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CSCA"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CREG"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CGREG"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+ZUSIMR"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+ZDONR"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+ZPASR"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+COPS"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CNUM"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CSQ"))
            {
            }
            else if (modemResponse.ToUpperInvariant().Contains("+CPMS"))
            {
            }
        } // HandleStateInitializationBasicTextMode()


        /* Modem responses received during Basic Text Mode. The modem may send spontaneous unsolicited responses (among others incoming messages).
         * Each received message is listed as a +CMGL:"REC UNREAD","<sender>" line followed by the message text; the list ends with OK.
         */
        private void HandleStateReceiveSmsBasicTextMode(string modemResponse)
        {
            // Entry: list every stored message in text mode.
            if (modemResponse == "")
            {
                modemCommunication.SendComm("AT+CMGL=\"ALL\"\r");
                messageInTextMode = null;
                lastModemCommand = ModemCommand.ReceiveSmsRequest;
            }
            else
            {
                // Errors are only checked between messages, so a body line that looks like an
                // error is kept as text.
                if (messageInTextMode == null)
                {
                    if (HandleError(modemResponse) == true)
                    {
                        if (gatewayConfiguration.gatewayInfo.resetAfterReceiveError == PluginData.RebootOptions.FullReboot)
                        {
                            HandleReboot();
                        }
                        else if (gatewayConfiguration.gatewayInfo.resetAfterReceiveError == PluginData.RebootOptions.RebootModem)
                        {
                            ResetConnection();
                        }
                        else
                        {
                            HandleStateSelectAction();
                        }
                    }
                }
                // A header ends the previous message and starts a new one. Example: +CMGL: 1,"REC
                // UNREAD","+12345",,"..." splits into +CMGL: 1, REC UNREAD, +12345 and so on, so
                // index 2 is the sender and index 1 is queued for deletion.
                if (modemResponse.ToUpperInvariant().Trim().StartsWith("+CMGL:"))
                {
                    if (messageInTextMode != null)
                    {
                        HandleMessageIn(messageInTextMode);
                    }
                    messageInTextMode = null;
                    string[] responseParameters = SplitCommandLineArguments(modemResponse);
                    if (responseParameters.Length >= 3)
                    {
                        foreach (string pduIndex in getPduIndexList(modemResponse))
                        {
                            if (pduIndexList.ContainsKey(pduIndex) == false)
                            {
                                pduIndexList.Add(pduIndex, "");
                            }
                        }
                        messageInTextMode = new Weldador.PluginThread.MessageInInfo();
                        // The configured own number is used as recipient, without the +CNUM value
                        // used in PDU mode.
                        messageInTextMode.to = gatewayConfiguration.gatewayInfo.number;
                        messageInTextMode.from = responseParameters[2].Trim();
                        messageInTextMode.messageType = "sms.text";
                    }
                }
                else if (modemResponse.Trim() == "OK" && modemCommunication.PeekReceiveCommLine().Contains("OK") == false && modemCommunication.PeekReceiveCommLine().Contains("+CMGL:") == false)
                {
                    // This OK was taken as the end of the listing only because the next buffered
                    // line is neither another OK nor a +CMGL header; otherwise it is kept as a
                    // body line, since message text may itself read OK.
                    if (messageInTextMode != null)
                    {
                        HandleMessageIn(messageInTextMode);
                    }
                    messageInTextMode = null;
                    // End of the listing: the listed indexes are deleted one per reply, and after
                    // the last delete the messages are listed again.
                    if (lastModemCommand == ModemCommand.ReceiveSmsRequest)
                    {
                        if (pduIndexList.Count > 0)
                        {
                            foreach (string keyValue in pduIndexList.Keys)
                            {
                                lastCmgdKey = keyValue;
                                break;
                            }
                            modemCommunication.SendComm("AT+CMGD=" + lastCmgdKey + "\r");
                            lastModemCommand = ModemCommand.RemoveRequest;
                        }
                        else
                        {
                            HandleStateSelectAction();
                        }
                    }
                    else if (lastModemCommand == ModemCommand.RemoveRequest)
                    {
                        // Here the OK is the reply to AT+CMGD.
                        pduIndexList.Remove(lastCmgdKey);
                        if (pduIndexList.Count > 0)
                        {
                            foreach (string keyValue in pduIndexList.Keys)
                            {
                                lastCmgdKey = keyValue;
                                break;
                            }
                            modemCommunication.SendComm("AT+CMGD=" + lastCmgdKey + "\r");
                        }
                        else
                        {
                            modemCommunication.SendComm("AT+CMGL=\"ALL\"\r");
                            lastModemCommand = ModemCommand.ReceiveSmsRequest;
                        }
                    }
                }
                else if (messageInTextMode != null)
                {
                    // Body lines are joined with Environment.NewLine.
                    if (messageInTextMode.message.Length > 0)
                    {
                        messageInTextMode.message = messageInTextMode.message + Environment.NewLine;
                    }
                    messageInTextMode.message = messageInTextMode.message + modemResponse;
                }
            }
        }





        private void HandleStateSendSmsBasicTextMode(string modemResponse)
        {
            string allowedTextModeCharSet = Weldador.SmsPdu.gsmEscapeCharSet.Replace(" ", "");
            Weldador.PluginThread.MessageOutResultInfo messageResult;

            try
            {
                // Text-mode send: AT+CMGS="<number>", then the text with Ctrl-Z at the ">" prompt,
                // then the +CMGS reference and OK. A message is sent as one part of at most 160
                // characters; modem-command messages are passed through as in PDU mode.
                if (modemResponse == "")
                {
                    if (messageOut.messageType.ToLowerInvariant() == "modem.command")
                    {
                        if (gatewayConfiguration.gatewayInfo.allowModemCommandMessages)
                        {
                            sendPduString = messageOut.message + "\r";
                            modemCommunication.SendComm(sendPduString);
                            lastModemCommand = ModemCommand.SendModemCommand;
                        }
                        else
                        {
                            messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                            messageResult.recordId = messageOut.recordId;
                            messageResult.message = messageOut.message;
                            messageResult.pdu = sendPduString;
                            messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                            messageResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("GSM0705Gateway.Error.ModemCommandNotSupported");
                            messageResult.messageType = messageOut.messageType;
                            PostMessageOutResult(messageResult);
                            messageOut = null;
                            lastMessageSent = DateTime.Now;
                            statistics.failedMessages += 1;
                            PostStatistics(PluginData.SetStatisticsToXml(statistics));
                            HandleStateSelectAction();
                        }
                    }
                    else if (IsValidAtStringParameter(messageOut.to))
                    {
                        // The number goes inside quotes, so it was validated first to keep it from
                        // ending the quoted parameter.
                        sendPduString = "AT+CMGS=\"" + messageOut.to + "\"" + "\r";
                        sendMessageId = "";
                        modemCommunication.SendComm(sendPduString);
                        lastModemCommand = ModemCommand.SendSmsRequest;
                        sendSmsBatchCount++;
                    }
                    else
                    {
                        messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                        messageResult.recordId = messageOut.recordId;
                        messageResult.message = messageOut.message;
                        messageResult.pdu = sendPduString;
                        messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                        messageResult.statusText = Resources.GetString("Status.Error") + ": Invalid destination address";
                        messageResult.messageType = messageOut.messageType;
                        PostMessageOutResult(messageResult);
                        messageOut = null;
                        lastMessageSent = DateTime.Now;
                        statistics.failedMessages += 1;
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));
                        HandleStateSelectAction();
                    }
                }
                else if (messageOut.messageType.ToLowerInvariant() == "modem.command")
                {
                    messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                    messageResult.recordId = messageOut.recordId;
                    messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
                    messageResult.statusText = modemResponse;
                    messageResult.message = messageOut.message;
                    messageResult.pdu = sendPduString;
                    messageResult.messageType = messageOut.messageType;
                    PostMessageOutResult(messageResult);
                    messageOut = null;
                    lastMessageSent = DateTime.Now;
                    statistics.sentMessages += 1;
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    HandleStateSelectAction();
                }
                else if (HandleError(modemResponse))
                {
                    messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                    messageResult.recordId = messageOut.recordId;
                    messageResult.message = messageOut.message;
                    messageResult.pdu = sendPduString;
                    messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                    messageResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("GSM0705Gateway.StatusText.Error.CMS");
                    if (modemResponse.ToUpperInvariant().Contains("+CMS"))
                    {
                        messageResult.errorCode = GetCMSErrorCode(modemResponse);
                        messageResult.errorText = "CMS error: " + GetCMSErrorString(modemResponse);
                        HandleDisableOnModemError(modemResponse);
                    }
                    else if (modemResponse.ToUpperInvariant().Contains("+CME"))
                    {
                        messageResult.errorCode = GetCMEErrorCode(modemResponse);
                        messageResult.errorText = "CME error: " + GetCMEErrorString(modemResponse);
                    }
                    messageResult.messageType = messageOut.messageType;
                    if (IsStopSendAttemptsErrorCode(messageResult.errorCode))
                    {
                        messageResult.stopSendAttempts = true;
                    }
                    PostMessageOutResult(messageResult);
                    messageOut = null;
                    lastMessageSent = DateTime.Now;
                    if (IsSendLimitErrorCodeException(messageResult.errorCode) == false)
                    {
                        UpdateSendLimit(1);
                    }
                    consectutiveFailedMessageCount++;
                    statistics.failedMessages++;
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    if ((IsStopSendAttemptsErrorCode(messageResult.errorCode) == false) && (gatewayConfiguration.gatewayInfo.resetAfterSendError == PluginData.RebootOptions.FullReboot))
                    {
                        HandleReboot();
                    }
                    else if ((IsStopSendAttemptsErrorCode(messageResult.errorCode) == false) && (gatewayConfiguration.gatewayInfo.resetAfterSendError == PluginData.RebootOptions.RebootModem))
                    {
                        ResetConnection();
                    }
                    else
                    {
                        HandleStateSelectAction();
                    }
                }
                else if (modemResponse.ToUpperInvariant().Contains(">"))
                {
                    // A 100 ms pause before writing the text after the prompt.
                    System.Threading.Thread.Sleep(100);
                    string scrubbed = messageOut.message;
                    // Ctrl-Z and ESC would end or cancel the input, so they become "?".
                    scrubbed = scrubbed.Replace((char)0x1A, '?');
                    scrubbed = scrubbed.Replace((char)0x1B, '?');
                    // CRLF becomes LF and the text is cut to 160 characters. Example: "Hé!" + CRLF
                    // + "OK" becomes "H?!" + LF + "OK".
                    scrubbed = scrubbed.Replace("\r\n", "\n");
                    if (scrubbed.Length > 160)
                    {
                        scrubbed = scrubbed.Substring(0, 160);
                    }
                    string escaped = "";
                    char c;
                    foreach (char scrubbedChar in scrubbed)
                    {
                        c = scrubbedChar;
                        // Only ASCII letters, digits and the listed punctuation and line breaks
                        // pass; every other character, including quotes, becomes "?".
                        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || ("@ ,.?;:!$&%*/+-=()%\n\r".IndexOf(c) >= 0))
                        {
                            escaped = escaped + c;
                        }
                        else
                        {
                            escaped = escaped + '?';
                        }
                    }
                    modemCommunication.SendComm(escaped + ((char)0x1A));
                    lastModemCommand = ModemCommand.SendPdu;
                    // sendPduString ends up as the AT+CMGS line followed by the text actually
                    // sent.
                    sendPduString = sendPduString + escaped + (char)0x1A;
                    messageOut.pdu = sendPduString;
                }
                else if (modemResponse.ToUpperInvariant().Contains("+CMGS"))
                {
                    // Reference parsing as in PDU mode, without the rewrite of 256.
                    string responseText = modemResponse.Substring(5).Trim(new char[] { ' ', '\t', ':', '\r', '\n' });
                    sendMessageId = gatewayId + ":" + messageOut.to + ":" + responseText;
                }
                else if (modemResponse.ToUpperInvariant().Trim() == "OK")
                {
                    // Any OK completes the message here; unlike PDU mode a reference is not
                    // required first.
                    messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                    messageResult.recordId = messageOut.recordId;
                    messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
                    messageResult.statusText = Resources.GetString("GSM0705Gateway.StatusText.Success");
                    messageResult.messageId = sendMessageId;
                    messageResult.message = messageOut.message;
                    messageResult.pdu = sendPduString;
                    messageResult.messageType = messageOut.messageType;
                    PostMessageOutResult(messageResult);
                    lastMessageSent = DateTime.Now;
                    messageOut = null;
                    UpdateSendLimit(1);
                    consectutiveFailedMessageCount = 0;
                    statistics.sentMessages += 1;
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    HandleStateSelectAction();
                }
            }
            catch (Exception exceptionOther)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, exceptionOther.Message, exceptionOther.ToString());
                messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                messageResult.recordId = messageOut.recordId;
                messageResult.message = messageOut.message;
                messageResult.pdu = sendPduString;
                messageResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
                messageResult.statusText = Resources.GetString("Status.Error") + ": " + exceptionOther.Message;
                messageResult.messageType = messageOut.messageType;
                if (lastModemCommand == ModemCommand.SendPdu)
                {
                    if (IsStopSendAttemptsErrorCode("timeout"))
                    {
                        messageResult.stopSendAttempts = true;
                    }
                }
                PostMessageOutResult(messageResult);
                lastMessageSent = DateTime.Now;
                messageOut = null;
                if (lastModemCommand == ModemCommand.SendPdu)
                {
                    if (IsSendLimitErrorCodeException("timeout") == false)
                    {
                        UpdateSendLimit(1);
                    }
                }
                statistics.failedMessages++;
                PostStatistics(PluginData.SetStatisticsToXml(statistics));
                if (gatewayConfiguration.gatewayInfo.resetAfterSendError == PluginData.RebootOptions.FullReboot)
                {
                    HandleReboot();
                }
                else if (gatewayConfiguration.gatewayInfo.resetAfterSendError == PluginData.RebootOptions.RebootModem)
                {
                    ResetConnection();
                }
                else
                {
                    HandleStateSelectAction();
                }
            }
        }


        private  void HandleModemLogon(string modemResponse)
        {
            System.Collections.ArrayList removeFromLogonCommandsList = new System.Collections.ArrayList();
            string[] logonParameterList;
            string[] logonParameters;
            string removeFromLogonCommandsList2;

            // The first call builds the script from modemLogon. Example:
            // "login:@user;password:@pw" maps "login:" to "user" and "password:" to "pw". An entry
            // without "@" is a trigger with no reply, one with more than one "@" is ignored, and a
            // trigger listed twice makes Hashtable.Add throw.
            if (logonState == LogonState.Idle)
            {
                // Only the triggers go to the trace; replies are masked.
                SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, "Logon parameters: " + GetSanitizedLogonParameters(gatewayConfiguration.gatewayInfo.modemLogon));

                removeFromLogonCommandsList.Clear();
                modemLogonParameters.Clear();
                logonParameterList = gatewayConfiguration.gatewayInfo.modemLogon.Split(new char[] { ';' });
                foreach (string logonParameter in logonParameterList)
                {
                    logonParameters = logonParameter.Split(new char[] { '@' });
                    if (logonParameters.Length == 1)
                    {
                        modemLogonParameters.Add(logonParameters[0], "");
                        removeFromLogonCommandsList.Add(logonParameters[0]);
                    }
                    else if (logonParameters.Length == 2)
                    {
                        modemLogonParameters.Add(logonParameters[0], logonParameters[1]);
                        removeFromLogonCommandsList.Add(logonParameters[0]);
                    }
                }
                // The trigger texts are handed to ModemCommunication as well.
                modemCommunication.LogonTriggerList = removeFromLogonCommandsList;
                logonState = LogonState.Logon;
            }

            if (modemResponse != "")
            {
                removeFromLogonCommandsList2 = null;
                foreach (string keyValue in modemLogonParameters.Keys)
                {
                    // Case-insensitive substring match; the first matching trigger in Hashtable
                    // order is used and removed, so each trigger fires once. An empty trigger, as
                    // from a trailing ";", matches any non-empty line.
                    if (modemResponse.ToLowerInvariant().Contains(keyValue.ToLowerInvariant()) == true)
                    {
                        removeFromLogonCommandsList2 = keyValue;
                        if ((string)modemLogonParameters[keyValue] != "")
                        {
                            // Replies end with CRLF, unlike AT commands.
                            modemCommunication.SendComm(modemLogonParameters[keyValue] + "\r\n");
                        }
                        break;
                    }
                }
                if (removeFromLogonCommandsList2 != null)
                {
                    modemLogonParameters.Remove(removeFromLogonCommandsList2);
                }
                // Once every trigger has been seen, initialization follows: a reboot over the same
                // link when required, else the reset command, skipping the AT step.
                if (modemLogonParameters.Count == 0)
                {
                    if ((suppressInitialReboot == false) && (initialRebootHandled == false) && (this.gatewayConfiguration.gatewayInfo.resetBeforeInitialization))
                    {
                        HandleReboot(false);
                    }
                    else
                    {
                        initialRebootHandled = false;
                        suppressInitialReboot = false;
                        modemCommunication.SendComm(gatewayConfiguration.gatewayInfo.modemResetCommand + "\r");
                        logonState = LogonState.Idle;
                        state = State.Initialization;
                        lastModemCommand = ModemCommand.Reset;
                    }
                }
            }
        }

        // Removes the responses (which may hold passwords) from the modem logon parameters before they are logged
        private static string GetSanitizedLogonParameters(string modemLogon)
        {
            // Example: "login:@user;password:@pw" becomes "login:@***;password:@***"; entries
            // without "@" are kept as they are.
            System.Text.StringBuilder sanitizedLogon = new System.Text.StringBuilder();

            foreach (string logonParameter in modemLogon.Split(new char[] { ';' }))
            {
                if (sanitizedLogon.Length > 0)
                {
                    sanitizedLogon.Append(";");
                }
                string[] logonParameters = logonParameter.Split(new char[] { '@' });
                sanitizedLogon.Append(logonParameters[0]);
                if (logonParameters.Length > 1)
                {
                    sanitizedLogon.Append("@***");
                }
            }
            return sanitizedLogon.ToString();
        }

        private void HandleStatePinRequest(string modemResponse)
        {
            // An error to AT+CPIN? or to the PIN resets the connection.
            if (HandleError(modemResponse))
            {
                ResetConnection();
            }
            if (lastModemCommand == ModemCommand.PinRequest)
            {
                // READY: the SIM needs no PIN. The receive buffer is discarded so that the OK
                // after the status line is not read as the reply to the next step, and
                // noModemResponseRequired lets HandleStateInitialization continue at once.
                if (modemResponse.ToUpperInvariant().Contains("READY"))
                {
                    modemCommunication.DiscardReceiveBuffer();
                    lastModemCommand = ModemCommand.PinHandled;
                    noModemResponseRequired = true;
                    state = State.Initialization;
                }
                else if (modemResponse.ToUpperInvariant().Contains("SIM PIN"))
                {
                    modemCommunication.DiscardReceiveBuffer();
                    // A configured PIN is sent; without one an error is logged and initialization
                    // starts over after the 15-second wait.
                    if (gatewayConfiguration.gatewayInfo.pincode != "")
                    {
                        modemCommunication.SendComm("AT+CPIN=\"" + gatewayConfiguration.gatewayInfo.pincode + "\"\r");
                        lastModemCommand = ModemCommand.SetPin;
                    }
                    else
                    {
                        PostEventLog(DateTime.Now, ThreadBase.EventError, Resources.GetString("GSM0705Gateway.Error.PINCodeRequired"), "");
                        noModemResponseRequired = true;
                        lastModemCommand = ModemCommand.PinError;
                        this.pinWaitingStart = System.DateTime.Now;
                    }
                }
                else if (modemResponse.ToUpperInvariant().Contains("SIM PUK"))
                {
                    // A PUK cannot be entered here; it takes the same wait-and-restart path as a
                    // missing PIN.
                    PostEventLog(DateTime.Now, ThreadBase.EventError, Resources.GetString("GSM0705Gateway.Error.PUKCodeRequired"), "");
                    noModemResponseRequired = true;
                    lastModemCommand = ModemCommand.PinError;
                    this.pinWaitingStart = System.DateTime.Now;
                }
            }
            else if (lastModemCommand == ModemCommand.SetPin)
            {
                noModemResponseRequired = true;
                // After the PIN is accepted the modem gets 15 seconds (pinWaitingTimeout) before
                // initialization continues.
                if (modemResponse.ToUpperInvariant().Trim() == "OK")
                {
                    lastModemCommand = ModemCommand.PinWaiting;
                    this.pinWaitingStart = System.DateTime.Now;
                }
            }
            else if (lastModemCommand == ModemCommand.PinWaiting)
            {
                // noModemResponseRequired is set each time, so this branch runs on every pass
                // until the wait is over.
                noModemResponseRequired = true;
                if (IsTimeout(ref this.pinWaitingStart, this.pinWaitingTimeout))
                {
                    // Force initialization after pin wait timeout
                    lastModemCommand = ModemCommand.PinHandled;
                    state = State.Initialization;
                }
            }
            else if (lastModemCommand == ModemCommand.PinError)
            {
                noModemResponseRequired = true;
                // After the wait HandleStateInitialization sees PinError and starts again from the
                // reset command.
                if (IsTimeout(ref this.pinWaitingStart, this.pinWaitingTimeout))
                {
                    lastModemCommand = ModemCommand.PinError;
                    state = State.Initialization;
                }
            }
        } // HandleStatePinRequest()

        private void HandleStateModemHangup(string modemResponse)
        {
            // Any OK or ERROR in reply to the hang-up command returns to Wait.
            if (modemResponse.ToUpperInvariant().Contains("OK") || modemResponse.ToUpperInvariant().Contains("ERROR"))
            {
                HandleStateSelectAction();
            }
        } // HandleStateModemHangup()

        private void HandleStateSelectAction()
        {
            // Chooses the next action from Wait, in priority order: a pending hang-up, the
            // periodic signal check (Enhanced and Advanced PDU only), a receive poll, then sending
            // once the send delay has passed. If none applies the state stays Wait and
            // StateMachine calls this again on the next pass.
            pduDetectionEnabled = true;
            lastModemCommand = ModemCommand.Waiting;
            state = State.Wait;

            if (forceModemHangup == true)
            {
                forceModemHangup = false;
                string modemCommand = gatewayConfiguration.gatewayInfo.reportCallerIdentificationHangupCommand.Trim();
                // A command not starting with "AT" but containing ":" is read as
                // milliseconds:command. Example: "1500:ATH" waits 1.5 seconds, then sends ATH. A
                // number that is not readable or exceeds Int16 skips the wait but the prefix is
                // still removed.
                if (modemCommand.StartsWith("AT") == false && modemCommand.Contains(":") == true)
                {
                    // wait for clip to end...
                    try
                    {
                        int wait = Convert.ToInt16(modemCommand.Substring(0, modemCommand.IndexOf(":")).Trim());
                        Thread.Sleep(wait);
                    }
                    catch
                    {
                    }
                    modemCommand = modemCommand.Substring(modemCommand.IndexOf(":") + 1).Trim();
                }
                modemCommunication.SendComm(modemCommand + "\r");
                lastModemCommand = ModemCommand.ModemHangup;
                state = State.ModemHangup;
            }
            else if (IsTimeout(ref lastSignalQualityCheck, signalQualityTimeout) &&
                (gatewayConfiguration.gatewayInfo.compatibilityMode == PluginData.CompatibilityModeOptions.Enhanced ||
                 gatewayConfiguration.gatewayInfo.compatibilityMode == PluginData.CompatibilityModeOptions.AdvancedPDUMode))
            {
                // The first periodic check after initialization only switches to the 10-minute
                // interval; results are counted from the next check on.
                if (signalQualityTimeout == new System.TimeSpan(0, 10, 0))
                {
                    storeSignalQuality = true;
                }
                else
                {
                    signalQualityTimeout = new System.TimeSpan(0, 10, 0);
                }
                // Missing operator data reruns the tail of the initialization sequence from
                // AT+COPS=3,2; otherwise only +CSQ and +CREG? are sent. Both paths end at
                // NetworkRegistration, which calls HandleStateSelectAction again.
                if (this.statistics.operatorSelection == "")
                {
                    modemCommunication.SendComm("AT+COPS=3,2" + "\r");                    
                    lastModemCommand = ModemCommand.SetOperatorRequest;
                }
                else
                {
                    modemCommunication.SendComm("AT+CSQ" + "\r");
                    lastModemCommand = ModemCommand.SignalQuality;
                }
                lastSignalQualityCheck = System.DateTime.Now;
                state = State.Initialization;
            }
            else if (ReceiveEnabled && IsTimeout(ref lastCmglCheck, new System.TimeSpan(0, 0, gatewayConfiguration.gatewayInfo.receivePollIntervalTime)))
            {
                // The poll interval is receivePollIntervalTime seconds; HandleStateReceiveSms
                // starts on the empty response.
                state = State.ReceiveSms;
                noModemResponseRequired = true;
                lastCmglCheck = System.DateTime.Now;
            }
            else if (gatewayConfiguration.gatewayInfo.sendDelayTime <= 0 ||
                IsTimeout(ref lastMessageSent, new System.TimeSpan(0, 0, gatewayConfiguration.gatewayInfo.sendDelayTime)))
            {
                // Remaining parts of a message spaced by the send delay come first and are
                // submitted straight from here, so the ">" prompt arrives in SendSms.
                if (messageOut != null && this.sendPDUList != null && this.sendPDUList.Length > sendPDUListIndex)
                {
                    SendNextCMGSCommand();
                    state = State.SendSms;
                    noModemResponseRequired = false;
                }
                else
                {
                    if (SendEnabled)
                    {
                        // New messages are fetched only while sending is enabled.
                        GetNextMessageOut();
                    }
                    if (messageOut != null)
                    {
                        state = State.SendSms;
                        noModemResponseRequired = true;
                        // A new back-to-back run starts with this message.
                        sendSmsBatchCount = 0;
                    }
                }
            }
        } //  HandleStateSelectAction()


        private bool HandleError(string modemResponse)
        {
            return (HandleError(modemResponse, true));
        }
        private bool HandleError(string modemResponse, bool postErrorEvent)
        {
            System.Diagnostics.StackTrace stackTrace;
            string eventString;
            bool retVal = false;

            // Any line containing ERROR, +CME or +CMS counts as an error; the event is only posted
            // when postErrorEvent is true. During SendSms the destination number is added to the
            // event text.
            if (modemResponse.ToUpperInvariant().Contains("ERROR") || modemResponse.ToUpperInvariant().Contains("+CME") || modemResponse.ToUpperInvariant().Contains("+CMS"))
            {
                retVal = true;
                if (modemResponse.ToUpperInvariant().Contains("+CMS") || modemResponse.ToUpperInvariant().Contains("+CME"))
                {
                    if (postErrorEvent)
                    {
                        // The text holds the raw reply, its description from the CME or CMS table
                        // and the last command sent.
                        eventString = string.Format(Resources.GetString("GSM0705Gateway.Error.CMECMSErrorResponse"), modemResponse, GetErrorString(modemResponse), modemCommunication.LastModemCommand);
                        if (state == State.SendSms)
                        {
                            eventString += " (dest: " + messageOut.to + ")";
                        }
                        stackTrace = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                        PostEventLog(DateTime.Now, ThreadBase.EventError, eventString, eventString + "\r\n   " + stackTrace.ToString());
                    }
                }
                else if (modemResponse.ToUpperInvariant().Contains("ERROR"))
                {
                    if (postErrorEvent)
                    {
                        eventString = string.Format(Resources.GetString("GSM0705Gateway.Error.ErrorResponse"), modemCommunication.LastModemCommand);
                        if (state == State.SendSms)
                        {
                            eventString += " (dest: " + messageOut.to + ")";
                        }
                        stackTrace = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                        PostEventLog(DateTime.Now, ThreadBase.EventError, eventString, eventString + "\r\n   " + stackTrace.ToString());
                    }
                }
            }
            return (retVal);
        } //  HandleError()


        // Resets the connection to the modem, but doesn't restart the modem
        public void ResetConnection()
        {
            string eventString;
            System.Diagnostics.StackTrace stackTrace;

            // Drops the session without rebooting the modem: stop accepting messages, cancel any
            // prompt with ESC, close the port and go to Idle. StateMachine reopens the port after
            // openPortTimeout and initialization starts over.
            AcceptMessageOut = false;
            modemInitialized = false;
            UpdateStatus("Status", "Initializing");
            UpdateStatus(false, SendEnabled, ReceiveEnabled, string.Format(Resources.GetString("Status.Connecting"), GetSanitizedConnectionString(gatewayConfiguration.gatewayInfo.connectionString)));
            // No error event while stopping or when ending a reboot wait, where a reset is
            // expected.
            if (Stopping == false && state != State.Reboot)
            {
                stackTrace = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                eventString = Resources.GetString("GSM0705Gateway.Error.ResetConnection");
                PostEventLog(DateTime.Now, ThreadBase.EventError, eventString, eventString + "\r\n   " + stackTrace.ToString());
            }
            if (modemCommunication.IsPortOpen == true)
            {
                modemCommunication.SendComm(((char)27).ToString());
                System.Threading.Thread.Sleep(100);   // gives connection time close after completion of command, as reboot may restart the connection...
                modemCommunication.ClosePort();
                UpdateStatus(false, false, false, "Initializing");
                PostEventLog(DateTime.Now, ThreadBase.EventInformation, Resources.GetString("GSM0705Gateway.Information.PortClosed"), "");
            }
            state = State.Idle;
            // The logon script runs again on the next connection.
            logonState = LogonState.Idle;
            // reset modem data, will be updated after initialization
            statistics.manufacturer = "";
            statistics.model = "";
            statistics.revision = "";
            statistics.imei = "";
            statistics.operatorSelection = "";
            statistics.operatorNetwork = "";
            statistics.lastSignalQuality = "";
            if (gatewayConfiguration.gatewayInfo.smsc == "")
            {
                statistics.smsc = "";
            }
            if (gatewayConfiguration.gatewayInfo.number == "")
            {
                statistics.gsmNumber = "";
            }
            PostStatistics(PluginData.SetStatisticsToXml(statistics));
        } // ResetConnection()


        // A quoted AT command string parameter may not contain quotes or control characters
        private static bool IsValidAtStringParameter(string value)
        {
            // Null is rejected. Example: "*100#" passes; a string holding a double quote or a
            // carriage return fails.
            if (value == null)
            {
                return false;
            }
            foreach (char c in value)
            {
                if (c == '"' || c < ' ' || c == (char)0x7F)
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsValidPdu(string commandResult)
        {
            bool retVal = false;

            // True only for at least 20 characters that are all hex digits. Example: "OK" and
            // "+CMGL: 1,0,,24" fail; a 40-digit hex string passes.
            if (commandResult.Length >= 20)
            {
                retVal = true;
            }
            for (int i = 0; i < commandResult.Length; i++)
            {
                string charList = "0123456789ABCDEFabcdef";
                if (charList.Contains(commandResult[i].ToString()) == false)
                {
                    retVal = false;
                }
            }
            return (retVal);

        } // IsValidPdu()


        /// <summary>
        /// Builds the PDU list for one message: the message's own type string, falling back to the
        /// gateway default, picks the data, Unicode or GSM-text encoder, and the encoders take and
        /// update the message and concatenation references kept in statistics.
        /// </summary>
        private string[] MakePduList(Weldador.PluginThread.MessageOutInfo messageOut, PluginData.GatewayInfo gatewayInfo)
        {
            string[] messageData = new string[0];
            string[] commaSeparatedValues;
            PluginData.MessageTypeOptions messageType = gatewayConfiguration.gatewayInfo.messageType;
            bool deliveryConfirmation = false;
            bool overrideDataSmsType = false;
            bool flashMessage = false;
            int maxShortCodeLength = gatewayConfiguration.gatewayInfo.maxShortCodeLength;
            string validityPeriod = gatewayConfiguration.gatewayInfo.validityPeriod;
            // The configured default address type is converted to the encoder's enum by numeric
            // value.
            Weldador.SmsPdu.AddressType destinationAddressType = (Weldador.SmsPdu.AddressType)System.Enum.ToObject(typeof(Weldador.SmsPdu.AddressType), (int)gatewayConfiguration.gatewayInfo.defaultAddressType);


            // Prefix checks for "sms.automatic", "sms.text" and "sms.unicode" allow suffixes such
            // as ".flash"; "sms.binary" and "sms.binary.smpp" must match exactly, and the ".smpp"
            // form also sets overrideDataSmsType.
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
            if (messageOut.messageType.ToLowerInvariant() == "sms.binary.smpp")
            {
                messageType = PluginData.MessageTypeOptions.Data;
                overrideDataSmsType = true;
            }
            // Any type ending in "flash" requests a flash message.
            if (messageOut.messageType.ToLowerInvariant().EndsWith("flash"))
            {
                flashMessage = true;
            }
            // Automatic picks Unicode as soon as one character is outside the GSM character sets,
            // else standard text.
            if (messageType == PluginData.MessageTypeOptions.Automatic)
            {
                messageType = GetAutomaticMessageType(messageOut.message);
            }
            // A per-message validity in seconds overrides the configured one, written as for
            // example "3600s".
            if (messageOut.validityPeriod != 0)
            {
                validityPeriod = messageOut.validityPeriod.ToString() + "s";
            }

            // Delivery confirmation is only requested in Enhanced and Advanced PDU mode.
            if (gatewayConfiguration.gatewayInfo.compatibilityMode == PluginData.CompatibilityModeOptions.Enhanced || gatewayConfiguration.gatewayInfo.compatibilityMode == PluginData.CompatibilityModeOptions.AdvancedPDUMode)
            {
                deliveryConfirmation = gatewayConfiguration.gatewayInfo.deliveryConfirmation;
            }
            if (messageType == PluginData.MessageTypeOptions.Data)
            {
                // Binary messages are comma-separated fields with the data last. One field: data
                // only. Two fields a,b: b first, a second. Three a,b,c: c, b, a. Four: d, c, a, b.
                // Five: e, d, a, c, b. Six or more fields send empty data.
                commaSeparatedValues = messageOut.message.Split(new char[] { ',' });
                if (commaSeparatedValues.Length == 1)
                {
                    messageData = new string[1];
                    messageData[0] = Weldador.SmsPdu.EncodeDataSmsSubmitPdu(commaSeparatedValues[0].Trim(), "",
                        null, null, null, messageOut.to,
                        maxShortCodeLength, destinationAddressType,
                        validityPeriod, ref statistics.lastMessageReference,
                        deliveryConfirmation, overrideDataSmsType);
                }
                else if (commaSeparatedValues.Length == 2)
                {
                    messageData = new string[1];
                    messageData[0] = Weldador.SmsPdu.EncodeDataSmsSubmitPdu(commaSeparatedValues[1].Trim(), commaSeparatedValues[0].Trim(),
                        null, null, null, messageOut.to,
                        maxShortCodeLength, destinationAddressType,
                        validityPeriod, ref statistics.lastMessageReference,
                        deliveryConfirmation, overrideDataSmsType);
                }
                else if (commaSeparatedValues.Length == 3)
                {
                    messageData = new string[1];
                    messageData[0] = Weldador.SmsPdu.EncodeDataSmsSubmitPdu(commaSeparatedValues[2].Trim(), commaSeparatedValues[1].Trim(),
                        commaSeparatedValues[0].Trim(), null, null, messageOut.to,
                        maxShortCodeLength, destinationAddressType,
                        validityPeriod, ref statistics.lastMessageReference,
                       deliveryConfirmation, overrideDataSmsType);
                }
                else if (commaSeparatedValues.Length == 4)
                {
                    messageData = new string[1];
                    messageData[0] = Weldador.SmsPdu.EncodeDataSmsSubmitPdu(commaSeparatedValues[3].Trim(), commaSeparatedValues[2].Trim(),
                        commaSeparatedValues[0].Trim(), commaSeparatedValues[1].Trim(), null, messageOut.to,
                        maxShortCodeLength, destinationAddressType,
                        validityPeriod, ref statistics.lastMessageReference,
                        deliveryConfirmation, overrideDataSmsType);
                }
                else if (commaSeparatedValues.Length == 5)
                {
                    messageData = new string[1];
                    messageData[0] = Weldador.SmsPdu.EncodeDataSmsSubmitPdu(commaSeparatedValues[4].Trim(), commaSeparatedValues[3].Trim(),
                        commaSeparatedValues[0].Trim(), commaSeparatedValues[2].Trim(), commaSeparatedValues[1].Trim(), messageOut.to,
                        maxShortCodeLength, destinationAddressType,
                        validityPeriod, ref statistics.lastMessageReference,
                        deliveryConfirmation, overrideDataSmsType);
                }
                else
                {
                    messageData = new string[1];
                    messageData[0] = Weldador.SmsPdu.EncodeDataSmsSubmitPdu("", "",
                        null, null, null, messageOut.to,
                        maxShortCodeLength, destinationAddressType,
                        validityPeriod, ref statistics.lastMessageReference,
                        deliveryConfirmation, overrideDataSmsType);
                }
            }
            else if (messageType == PluginData.MessageTypeOptions.Unicode)
            {
                // The Unicode and text encoders split long messages into up to maxMessageParts
                // parts and may use 16-bit concatenation ids.
                messageData = Weldador.SmsPdu.EncodeUnicodeSmsSubmitPduList(ref messageOut.message, messageOut.to,
                    maxShortCodeLength, destinationAddressType,
                    validityPeriod, ref statistics.lastMessageReference, ref statistics.lastConcatReference,
                    gatewayConfiguration.gatewayInfo.maxMessageParts, deliveryConfirmation, flashMessage, gatewayConfiguration.gatewayInfo.use16BitConcatenationId);
            }
            else
            {
                messageData = Weldador.SmsPdu.EncodeTextSmsSubmitPduList(ref messageOut.message, messageOut.to,
                    maxShortCodeLength, destinationAddressType,
                    validityPeriod, ref statistics.lastMessageReference, ref statistics.lastConcatReference,
                    gatewayConfiguration.gatewayInfo.maxMessageParts, deliveryConfirmation, flashMessage, gatewayConfiguration.gatewayInfo.use16BitConcatenationId);
            }
            return (messageData);
        } // MakePduList()



        private void HandlePdu(string pduString)
        {
            // Decodes one PDU: an SMS-DELIVER becomes a received message, a status report becomes
            // a result update for an earlier send, and other types are ignored.
            if (IsValidPdu(pduString))
            {
                pduType = GetPduType(pduString);
                if (pduType == PduType.Deliver)
                {
                    try
                    {
                        Weldador.PluginThread.MessageInInfo messageIn = new Weldador.PluginThread.MessageInInfo();
                        // Recipient is the configured own number, or the one read with +CNUM.
                        if (gatewayConfiguration.gatewayInfo.number.Length > 0)
                        {
                            messageIn.to = gatewayConfiguration.gatewayInfo.number;
                        }
                        else
                        {
                            messageIn.to = statistics.gsmNumber;
                        }
                        messageIn.pdu = pduString;
                        Weldador.SmsPdu.Pdu pduObject;

                        pduObject = Weldador.SmsPdu.DecodePdu(pduString);
                        if (pduObject.smsDeliver != null)
                        {
                            messageIn.from = pduObject.smsDeliver.originatorAddress;
                            messageIn.message = pduObject.smsDeliver.shortMessage;
                            // The data coding sets the message type; flash variants get a ".flash"
                            // suffix and unknown codings an empty type.
                            switch (pduObject.smsDeliver.dataCodingScheme)
                            {
                                case Weldador.SmsPdu.PduDataCoding.Data:
                                    messageIn.messageType = "sms.binary";
                                    break;
                                case Weldador.SmsPdu.PduDataCoding.Unicode2:
                                    messageIn.messageType = "sms.unicode";
                                    if (pduObject.smsDeliver.flash) { messageIn.messageType = messageIn.messageType + ".flash"; }
                                    break;
                                case Weldador.SmsPdu.PduDataCoding.Default:
                                    messageIn.messageType = "sms.text";
                                    if (pduObject.smsDeliver.flash) { messageIn.messageType = messageIn.messageType + ".flash"; }
                                    break;
                                default:
                                    messageIn.messageType = "";
                                    break;
                            }
                            messageIn.smsc = pduObject.smsDeliver.smscAddress;
                            messageIn.sendTime = pduObject.smsDeliver.sendTime;
                            // gatewayId:originator:messageId identifies the received message.
                            messageIn.messageId = gatewayId + ":" + pduObject.smsDeliver.originatorAddress + ":" + pduObject.smsDeliver.messageId;
                            messageIn.messagePart = pduObject.smsDeliver.messagePart;
                            messageIn.totalMessageParts = pduObject.smsDeliver.totalMessageParts;
                            if (gatewayConfiguration.gatewayInfo.combineMultipartMessages == PluginData.CombineReceivedMessagesOptions.None)
                            {
                                messageIn.combineMultipartMessages = false;
                            }
                            else
                            {
                                // Binary combining delivers each part uncombined as
                                // comma-separated hex: DCS, PID, UDL, UDH (empty when there is
                                // none) and the user data. With a UDH, the data is the hex of
                                // TP-UD with the UDH's hex prefix cut off.
                                if (gatewayConfiguration.gatewayInfo.combineMultipartMessages == PluginData.CombineReceivedMessagesOptions.Binary)
                                {
                                    messageIn.messageType = "sms.binary";
                                    messageIn.message = Weldador.SmsPdu.EncodeByteToHexString(pduObject.TPDCS) + ",";
                                    messageIn.message = messageIn.message + Weldador.SmsPdu.EncodeByteToHexString(pduObject.TPPID) + ",";
                                    messageIn.message = messageIn.message + Weldador.SmsPdu.EncodeByteToHexString(pduObject.TPUDL) + ",";
                                    if (pduObject.TPUDH != null)
                                    {
                                        messageIn.message = messageIn.message + Weldador.SmsPdu.EncodeByteArrayToHexString(pduObject.TPUDH);
                                    }
                                    messageIn.message = messageIn.message + ",";
                                    if (pduObject.SM != null)
                                    {
                                        if (pduObject.TPUDH != null && pduObject.TPUDH.Length > 0)
                                        {
                                            String tpudh = Weldador.SmsPdu.EncodeByteArrayToHexString(pduObject.TPUDH);
                                            String sm = Weldador.SmsPdu.EncodeByteArrayToHexString(pduObject.TPUD).Substring(tpudh.Length);
                                            messageIn.message += sm;
                                        }
                                        else
                                        {
                                            messageIn.message = messageIn.message + Weldador.SmsPdu.EncodeByteArrayToHexString(pduObject.SM);
                                        }
                                    }
                                    messageIn.combineMultipartMessages = false;
                                }
                            }
                        }
                        HandleMessageIn(messageIn);
                    }
                    catch (Exception exception)
                    {
                        PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message, exception.ToString());
                    }
                }
                else if (pduType == PduType.Status)
                {
                    try
                    {
                        Weldador.PluginThread.MessageOutResultInfo messageResult;
                        messageResult = new Weldador.PluginThread.MessageOutResultInfo();
                        messageResult.to = gatewayConfiguration.gatewayInfo.number;
                        messageResult.pdu = pduString;
                        Weldador.SmsPdu.Pdu pduObject;
                        pduObject = Weldador.SmsPdu.DecodePdu(messageResult.pdu);
                        if (pduObject.smsStatusReport != null)
                        {
                            // Same gatewayId:address:reference shape as the sendMessageId built
                            // from +CMGS, so the report can refer to the sent part.
                            messageResult.messageId = gatewayId + ":" + pduObject.smsStatusReport.recipientAddress + ":" + pduObject.smsStatusReport.messageReferenceNumber;
                            // Status 0 means delivered and carries the receive time; any other
                            // status is reported as a status error with its code and resource
                            // text.
                            if (pduObject.smsStatusReport.statusCode == 0)
                            {
                                messageResult.statusCode = Weldador.PluginThread.STATUSCODE_RECEIVESUCCESS;
                                messageResult.statusText = Resources.GetString("GSM0705Gateway.StatusText.Received");
                                messageResult.receiveTime = pduObject.smsStatusReport.receiveTime;
                            }
                            else
                            {
                                messageResult.statusCode = Weldador.PluginThread.STATUSCODE_STATUSERROR;
                                messageResult.statusText = Resources.GetString("GSM0705Gateway.StatusText.SentWithStatusError");
                                messageResult.errorCode = pduObject.smsStatusReport.statusCode.ToString();
                                messageResult.errorText = Resources.GetString(pduObject.smsStatusReport.statusText);
                            }
                        }
                        if (pduObject.smsStatusReport.statusCode < 32 || pduObject.smsStatusReport.statusCode > 57) // to make sure that temporary errors are not handled.
                        {
                            PostMessageOutResultUpdate(messageResult);
                        }
                    }
                    catch (Exception exception)
                    {
                        PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message, exception.ToString());
                    }
                }
            }
        } // HandlePdu()


        private void HandleUssdResponse(string responseString)
        {
            Weldador.PluginThread.MessageInInfo messageIn;
            string[] responseList;
            string dcs = "";
            // Example: +CUSD: 0,"Balance 5",15 gives the arguments 0, Balance 5 and 15: index 1 is
            // the text and index 2 the coding scheme passed to DecodeUssdString. A line with fewer
            // than two arguments, such as +CUSD: 2, is ignored.
            if (responseString.ToUpperInvariant().StartsWith("+CUSD:"))
            {
                try
                {
                    responseList = SplitCommandLineArguments(responseString.Substring(6).Trim());
                    if (responseList.Length >= 3)
                    {
                        dcs = responseList[2];
                    }
                    if (responseList.Length >= 2)
                    {
                        messageIn = new Weldador.PluginThread.MessageInInfo();
                        messageIn.from = ussdCommand;
                        messageIn.userId = lastUssdUserId;
                        // The request time is only used when the reply came within a minute of it.
                        if (DateTime.Now.Subtract(lastUssdCommandTime) < new System.TimeSpan(0, 1, 0))
                        {
                            messageIn.sendTime = lastUssdCommandTime;
                        }
                        messageIn.pdu = responseString;
                        messageIn.message = responseList[1];
                        try
                        {
                            // If decoding fails the raw text is kept and an event is logged.
                            messageIn.message = Weldador.SmsPdu.DecodeUssdString(messageIn.message, dcs);
                        }
                        catch (Exception exception)
                        {
                            PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message, exception.ToString());
                        }
                        messageIn.messageType = "gsm.ussd";
                        messageIn.messagePart = 1;
                        messageIn.totalMessageParts = 1;
                        HandleMessageIn(messageIn);
                    }
                }
                catch (Exception exception)
                {
                    PostEventLog(DateTime.Now, ThreadBase.EventError, exception.Message, exception.ToString());
                }
            }
        } // HandleUssdResponse()




        private PluginData.MessageTypeOptions GetAutomaticMessageType(string message)
        {
            int index;
            PluginData.MessageTypeOptions messageType = PluginData.MessageTypeOptions.StandardText;
            string compoundedGsmCharacterSet = PluginData.GsmDefaultCharSet + PluginData.GsmEscapeCharSet.Replace(" ", "");

            // Stops at the first character outside the default and escape GSM sets, with spaces
            // removed from the escape set; an empty message stays standard text.
            for (index = 0; (messageType == PluginData.MessageTypeOptions.StandardText) && (index < message.Length); index++)
            {
                if (compoundedGsmCharacterSet.IndexOf(message[index]) == -1)
                {
                    messageType = PluginData.MessageTypeOptions.Unicode;
                }
            }
            return messageType;
        } // GetAutomaticMessageType()


        private System.Collections.ArrayList getPduIndexList(string commandResult)
        {
            System.Collections.ArrayList pduIndexList = new System.Collections.ArrayList();
            // Collects the text between each "+CMGL:" and the next comma. Example: "+CMGL:
            // 3,1,,24" gives "3"; a header without a comma gives the rest of the line; a line
            // without "+CMGL:" gives an empty list.
            int startIndex = commandResult.IndexOf("+CMGL:", 0);
            while (startIndex >= 0)
            {
                int endIndex = commandResult.IndexOf(',', startIndex + 1);
                if (endIndex >= 0)
                {
                    pduIndexList.Add(commandResult.Substring(startIndex + 6, endIndex - startIndex - 6).Trim());
                }
                else
                {
                    pduIndexList.Add(commandResult.Substring(startIndex + 6).Trim());
                }
                startIndex = commandResult.IndexOf("+CMGL:", startIndex + 1);
            }
            return pduIndexList;
        } // getPduIndexList()


        private string GetCMEErrorCode(string commandResult)
        {
            string errorCode = "";

            if (commandResult.ToUpperInvariant().Contains("+CME ERROR:"))
            {
                // Takes everything after the first colon. Example: "+CME ERROR: 10" gives "10"; a
                // text reply such as "+CME ERROR: SIM busy" gives "SIM busy", which the
                // description lookup cannot convert.
                int startIndex = commandResult.IndexOf(':');
                errorCode = commandResult.Substring(startIndex).Trim(new char[] { ' ', '\t', ':', '\r', '\n' });
            }

            return errorCode;
        } // GetCMEErrorCode()

        private string GetErrorString(string commandResult)
        {
            string errorDescription = "";

            // +CME is checked before +CMS; any other reply gives an empty description.
            if (commandResult.ToUpperInvariant().Contains("+CME"))
            {
                errorDescription = GetCMEErrorString(commandResult);
            }
            else if (commandResult.ToUpperInvariant().Contains("+CMS"))
            {
                errorDescription = GetCMSErrorString(commandResult);
            }
            return errorDescription;
        } // GetErrorString()

        private string GetCMEErrorString(string commandResult)
        {
            string errorDescription = "Unknown or manufacturer specific error";
            try
            {
                // An empty or non-numeric code throws inside Convert.ToInt64; the exception is
                // logged and the default description returned. Unlisted numbers also keep the
                // default.
                long errorCode = Convert.ToInt64(GetCMEErrorCode(commandResult));
                switch (errorCode)
                {
                    case 0:
                        errorDescription = "Phone failure";
                        break;
                    case 1:
                        errorDescription = "No connection to phone";
                        break;
                    case 2:
                        errorDescription = "Phone-adaptor link reserved";
                        break;
                    case 3:
                        errorDescription = "Operation not allowed";
                        break;
                    case 4:
                        errorDescription = "Operation not supported";
                        break;
                    case 5:
                        errorDescription = "PH-SIM PIN required";
                        break;
                    case 10:
                        errorDescription = "SIM not inserted";
                        break;
                    case 11:
                        errorDescription = "SIM PIN required";
                        break;
                    case 12:
                        errorDescription = "SIM PUK required";
                        break;
                    case 13:
                        errorDescription = "SIM failure";
                        break;
                    case 14:
                        errorDescription = "SIM busy";
                        break;
                    case 15:
                        errorDescription = "SIM wrong";
                        break;
                    case 16:
                        errorDescription = "Incorrect password";
                        break;
                    case 17:
                        errorDescription = "SIM PIN2 required";
                        break;
                    case 18:
                        errorDescription = "SIM PUK2 required";
                        break;
                    case 20:
                        errorDescription = "Memory full";
                        break;
                    case 21:
                        errorDescription = "Invalid index";
                        break;
                    case 22:
                        errorDescription = "Not found";
                        break;
                    case 23:
                        errorDescription = "Memory failure";
                        break;
                    case 24:
                        errorDescription = "Text string too long";
                        break;
                    case 25:
                        errorDescription = "Invalid characters in text string";
                        break;
                    case 26:
                        errorDescription = "Dial string too long";
                        break;
                    case 27:
                        errorDescription = "Invalid characters in dial string";
                        break;
                    case 30:
                        errorDescription = "No network service";
                        break;
                    case 32:
                        errorDescription = "Network not allowed, emergency calls only";
                        break;
                    case 40:
                        errorDescription = "Network personalisation PIN required (network lock)";
                        break;
                    case 512:
                        errorDescription = "MM establishment failure";
                        break;
                    case 513:
                        errorDescription = "Lower layer failure (for SMS)";
                        break;
                    case 514:
                        errorDescription = "CP error";
                        break;
                    case 515:
                        errorDescription = "Please wait, init or command processing in progress";
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exceptionOther)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, exceptionOther.Message, exceptionOther.ToString());
            }
            return errorDescription;
        } // GetCMEErrorString()

        private void HandleDisableOnModemError(string commandResult)
        {
            // Only +CMS errors are counted, and only those equal to the configured code. Example:
            // rule "38:3" disables the gateway at the third +CMS ERROR: 38. Other codes neither
            // count nor clear the count, which only LoadConfiguration sets back to zero.
            if (this.disableOnModemErrorCode.Length > 0)
            {
                if (commandResult.ToUpperInvariant().Contains("+CMS ERROR:"))
                {
                    int startIndex = commandResult.IndexOf(':');
                    string errorCode = commandResult.Substring(startIndex).Trim(new char[] { ' ', '\t', ':', '\r', '\n' });
                    if (errorCode == this.disableOnModemErrorCode)
                    {
                        this.currentModemErrorCount += 1;
                    }
                    if ((errorCode == this.disableOnModemErrorCode) && (this.currentModemErrorCount >= this.disableOnModemErrorCount))
                    {
                        string eventString = string.Format("The set limit of {0} failed message parts with error code {1} reached, gateway will be disabled.", this.disableOnModemErrorCount, this.disableOnModemErrorCode);
                        PostEventLog(DateTime.Now, ThreadBase.EventWarning, eventString, "");
                        if (TraceLogEnabled)
                        {
                            SaveTraceLogLine(DateTime.Now, ThreadBase.TraceLogType.General, eventString);
                        }
                        DisableGateway();
                    }
                }
            }
        } // HandleDisableOnModemError()


        private string GetCMSErrorCode(string commandResult)
        {
            string errorCode = "";

            // Same parsing as GetCMEErrorCode, for "+CMS ERROR:"; other replies give an empty
            // code.
            if (commandResult.ToUpperInvariant().Contains("+CMS ERROR:"))
            {
                int startIndex = commandResult.IndexOf(':');
                errorCode = commandResult.Substring(startIndex).Trim(new char[] { ' ', '\t', ':', '\r', '\n' });
            }

            return errorCode;
        }

        private string GetCMSErrorString(string commandResult)
        {
            string errorDescription = "Unknown or manufacturer specific error";
            try
            {
                // As in GetCMEErrorString, an empty or text code is logged and gives the default
                // description.
                long errorCode = Convert.ToInt64(GetCMSErrorCode(commandResult));
                switch (errorCode)
                {
                    case 1:
                        errorDescription = "Unassigned (unallocated) number";
                        break;
                    case 8:
                        errorDescription = "Operator determined barring";
                        break;
                    case 10:
                        errorDescription = "Call barred";
                        break;
                    case 17:
                        errorDescription = "Network failure";
                        break;
                    case 21:
                        errorDescription = "Short message transfer rejected";
                        break;
                    case 22:
                        errorDescription = "Congestion";
                        break;
                    case 27:
                        errorDescription = "Destination out of service";
                        break;
                    case 28:
                        errorDescription = "Unidentified subscriber";
                        break;
                    case 29:
                        errorDescription = "Facility rejected";
                        break;
                    case 30:
                        errorDescription = "Unknown subscriber";
                        break;
                    case 38:
                        errorDescription = "Network out of order";
                        break;
                    case 41:
                        errorDescription = "Temporary failure";
                        break;
                    case 42:
                        errorDescription = "Congestion";
                        break;
                    case 47:
                        errorDescription = "Resources unavailable, unspecified";
                        break;
                    case 50:
                        errorDescription = "Requested facility not subscribed";
                        break;
                    case 69:
                        errorDescription = "Requested facility not implemented";
                        break;
                    case 81:
                        errorDescription = "Invalid short message transfer reference value";
                        break;
                    case 95:
                        errorDescription = "Invalid message, unspecified";
                        break;
                    case 96:
                        errorDescription = "Invalid mandatory information";
                        break;
                    case 97:
                        errorDescription = "Message type non-existent or not implemented";
                        break;
                    case 98:
                        errorDescription = "Message not compatible with short message protocol state";
                        break;
                    case 99:
                        errorDescription = "Information element non-existent or not implemented";
                        break;
                    case 111:
                        errorDescription = "Protocol error, unspecified";
                        break;
                    case 127:
                        errorDescription = "Interworking, unspecified";
                        break;
                    case 128:
                        errorDescription = "Telematic interworking not supported";
                        break;
                    case 129:
                        errorDescription = "Short message Type 0 not supported";
                        break;
                    case 130:
                        errorDescription = "Cannot replace short message";
                        break;
                    case 143:
                        errorDescription = "Unspecified TP-PID error";
                        break;
                    case 144:
                        errorDescription = "Data coding scheme (alphabet) not supported";
                        break;
                    case 145:
                        errorDescription = "Message class not supported";
                        break;
                    case 159:
                        errorDescription = "Unspecified TP-DCS error";
                        break;
                    case 160:
                        errorDescription = "Command cannot be actioned";
                        break;
                    case 161:
                        errorDescription = "Command unsupported";
                        break;
                    case 175:
                        errorDescription = "Unspecified TP-Command error";
                        break;
                    case 176:
                        errorDescription = "PDU not supported";
                        break;
                    case 192:
                        errorDescription = "SC busy";
                        break;
                    case 193:
                        errorDescription = "No SC subscription";
                        break;
                    case 194:
                        errorDescription = "SC system failure";
                        break;
                    case 195:
                        errorDescription = "Invalid SME address";
                        break;
                    case 196:
                        errorDescription = "Destination SME barred";
                        break;
                    case 197:
                        errorDescription = "SM rejected-duplicate SM";
                        break;
                    case 198:
                        errorDescription = "TP-VPF not supported";
                        break;
                    case 199:
                        errorDescription = "TP-VP not supported";
                        break;
                    case 208:
                        errorDescription = "SIM SMS storage full";
                        break;
                    case 209:
                        errorDescription = "No SMS storage capability in SIM";
                        break;
                    case 210:
                        errorDescription = "Error in MS";
                        break;
                    case 211:
                        errorDescription = "Memory Capacity Exceeded";
                        break;
                    case 212:
                        errorDescription = "SIM Application Toolkit Busy";
                        break;
                    case 255:
                        errorDescription = "Unspecified error cause";
                        break;
                    case 300:
                        errorDescription = "ME failure";
                        break;
                    case 301:
                        errorDescription = "SMS service of ME reserved";
                        break;
                    case 302:
                        errorDescription = "Operation not allowed";
                        break;
                    case 303:
                        errorDescription = "Operation not supported";
                        break;
                    case 304:
                        errorDescription = "Invalid PDU mode parameter";
                        break;
                    case 305:
                        errorDescription = "Invalid text mode parameter";
                        break;
                    case 310:
                        errorDescription = "SIM not inserted";
                        break;
                    case 311:
                        errorDescription = "SIM PIN required";
                        break;
                    case 312:
                        errorDescription = "PH-SIM PIN required";
                        break;
                    case 313:
                        errorDescription = "SIM failure";
                        break;
                    case 314:
                        errorDescription = "SIM busy";
                        break;
                    case 315:
                        errorDescription = "SIM wrong";
                        break;
                    case 316:
                        errorDescription = "SIM PUK required";
                        break;
                    case 317:
                        errorDescription = "SIM PIN2 required";
                        break;
                    case 318:
                        errorDescription = "SIM PUK2 required";
                        break;
                    case 320:
                        errorDescription = "Memory failure";
                        break;
                    case 321:
                        errorDescription = "Invalid memory index";
                        break;
                    case 322:
                        errorDescription = "Memory full";
                        break;
                    case 330:
                        errorDescription = "SMSC address unknown";
                        break;
                    case 331:
                        errorDescription = "No network service";
                        break;
                    case 332:
                        errorDescription = "Network timeout";
                        break;
                    case 340:
                        errorDescription = "No +CNMA acknowledgement expected";
                        break;
                    case 500:
                        errorDescription = "Unknown error";
                        break;
                    case 512:
                        errorDescription = "MM establishment failure";
                        break;
                    case 513:
                        errorDescription = "Lower layer failure (for SMS)";
                        break;
                    case 514:
                        errorDescription = "CP error";
                        break;
                    case 515:
                        errorDescription = "Please wait, init or command processing in progress";
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exceptionOther)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, exceptionOther.Message, exceptionOther.ToString());
            }
            return errorDescription;
        } // GetCMSErrorString()

        private PduType GetPduType(string pdu)
        {
            byte serviceCentreAddressLength;
            byte firstOctetPduTypeDesription;

            PduType pduType = PduType.Unknown;
            // The first octet is the SMSC length in octets, so the first TPDU octet starts at hex
            // position 2*length+2, and its two low bits select the type: 00 deliver, 10 status
            // report. Example: "07" followed by 14 SMSC digits puts that octet at characters 16
            // and 17; "04" there means deliver, "06" status report. A PDU too short for its SMSC
            // length stays Unknown.
            if (pdu.Length >= 2)
            {
                serviceCentreAddressLength = Convert.ToByte(pdu.Substring(0, 2), 16);
                if (pdu.Length >= 2 * serviceCentreAddressLength + 4)
                {
                    firstOctetPduTypeDesription = Convert.ToByte(pdu.Substring(2 * serviceCentreAddressLength + 2, 2), 16);
                    if ((firstOctetPduTypeDesription & 3) == 0x00)
                    {
                        pduType = PduType.Deliver;
                    }
                    if ((firstOctetPduTypeDesription & 3) == 0x02)
                    {
                        pduType = PduType.Status;
                    }
                }
            }
            return pduType;
        } /* GetPduType() */



        private string EncodeSMSCAddress(string smsc)
        {
            int pduLength;
            string pduSmsc = "";
            string eventErrorString = "";
            System.Diagnostics.StackTrace stackTrace;
            byte[] smscPduBytes = new byte[0];
            Regex regex = new Regex("^([0-9]*)");
            byte typeOfAddress = 0x10;      // International number
            byte numberingPlanId = 0x01;    // E.164 Number Numbering-Plan
            int index;
            int byteIndex;

            // A leading "+" is dropped; only digits are accepted, and anything else, or an empty
            // number, logs an error and returns "".
            if (smsc.StartsWith("+"))
            {
                smsc = smsc.Substring(1);
            }
            if ((smsc.Length > 0) && System.Text.RegularExpressions.Regex.IsMatch(smsc, @"(^([0-9]*))$"))
            {
                // Layout: length octet, type-of-address 0x91 (0x80|0x10|0x01), then digit pairs
                // with swapped nibbles, padded with F. Example: "+12345" has 5 digits, so 5 bytes
                // 04 91 21 43 F5, returned as "04912143F5"; the first byte counts the octets after
                // itself.
                pduLength = 2 + (smsc.Length / 2) + (smsc.Length % 2);
                smscPduBytes = new byte[pduLength];
                smscPduBytes[0] = Convert.ToByte(pduLength - 1);
                smscPduBytes[1] = Convert.ToByte(0x80 | typeOfAddress | numberingPlanId);
                index = 0;
                for (byteIndex = 2; byteIndex < smscPduBytes.Length; byteIndex++)
                {
                    if (index != smsc.Length - 1)
                    {
                        smscPduBytes[byteIndex] = Convert.ToByte((((smsc[index + 1] - 48)) << 4) | ((smsc[index] - 48)));
                    }
                    else
                    {
                        smscPduBytes[byteIndex] = Convert.ToByte(0xF0 | (smsc[index] - 48));
                    }
                    index = index + 2;
                }
                for (byteIndex = 0; byteIndex < smscPduBytes.Length; byteIndex++)
                {
                    pduSmsc += smscPduBytes[byteIndex].ToString("X2");
                }
            }
            else
            {
                 eventErrorString = string.Format(Resources.GetString("GSM0705Gateway.Error.InvalidSMSCNumber"), smsc);
                 stackTrace = new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
                 PostEventLog(DateTime.Now, ThreadBase.EventError, eventErrorString, eventErrorString + "\r\n   " + stackTrace.ToString());
            }
            return pduSmsc;
        } // EncodeSMSCAddress()


        // Sanitize the connection string for logging. Removes potentially sensitive information to prevent logging it to file
        private string GetSanitizedConnectionString(string connectionString)
        {
            const string PORT_SEPERATOR = ":";
            const string TCP_VALUE = "TCP/IP";

            string sanitizedConnectionString = connectionString;
            string[] connectionParts;

            // Example: "TCP/IP:x:host:23", with exactly four parts, becomes "host:23"; other
            // TCP/IP strings are returned unchanged. Anything else keeps its first segment, so
            // "COM3:115200" becomes "COM3".
            if (connectionString.StartsWith(TCP_VALUE))
            {
                connectionParts = connectionString.Split(new char[] { ':' });
                if (connectionParts.Length == 4)
                {
                    sanitizedConnectionString = connectionParts[2] + PORT_SEPERATOR + connectionParts[3];
                }
            }
            else
            {
                connectionParts = connectionString.Split(new char[] { ':' });
                if (connectionParts.Length >= 0)
                {
                    sanitizedConnectionString = connectionParts[0];
                }
            }
            return sanitizedConnectionString;
        }


        public static string[] SplitCommandLineArguments(string argumentString)
        {
            string[] returnList;
            bool betweenQuotes = false;

            // Replace \" with a placeholder character
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(argumentString).Replace("\\\"", "\x1");

            // Escaped quotes were hidden behind \x1 so they do not toggle the quote state; commas
            // outside quotes become \x2 and are the split points. Example: 0,"a,b",15 gives 0, a,b
            // and 15 after quote removal. Empty fields are kept, so 1,,2 gives three items.
            for (int pos = 0; pos < buffer.Length; pos++)
            {
                if (buffer[pos] == '"')
                {
                    betweenQuotes = !betweenQuotes;
                }
                if (buffer[pos] == ',')
                {
                    if (betweenQuotes == false)
                    {
                        buffer[pos] = '\x2';
                    }
                }
            }
            // Split on the marker only, so commas inside quotes survive.
            returnList = buffer.ToString().Split(new char[] { '\x2' }, StringSplitOptions.None);

            for (int index = 0; index < returnList.Length; index++)
            {
                returnList[index] = RemoveMatchingQuotes(returnList[index]);
                // Replace the placeholder character back with "
                returnList[index] = returnList[index].Replace("\x1", "\"");
            }
            return returnList;
        }

        public static string RemoveMatchingQuotes(string stringToTrim)
        {
            // Removes the outermost quote pair repeatedly until at most one quote remains.
            // Removing the first quote shifts the last one left by one, hence lastQuoteIndex - 1.
            // Example: "a" in quotes becomes a, two nested pairs are both removed, and a lone
            // quote stays.
            int firstQuoteIndex = stringToTrim.IndexOf('\"');
            int lastQuoteIndex = stringToTrim.LastIndexOf('\"');

            while (firstQuoteIndex != lastQuoteIndex)
            {
                stringToTrim = stringToTrim.Remove(firstQuoteIndex, 1);
                stringToTrim = stringToTrim.Remove(lastQuoteIndex - 1, 1);

                firstQuoteIndex = stringToTrim.IndexOf('\"');
                lastQuoteIndex = stringToTrim.LastIndexOf('\"');
            }
            return stringToTrim;
        }

        public static string CombineCommandLineArguments(string[] argumentStringArray)
        {
            System.Text.StringBuilder returnBuffer = new System.Text.StringBuilder();

            // Trims each item and joins them with ", "; an empty array gives "".
            foreach (string arguments in argumentStringArray)
            {
                if (returnBuffer.Length > 0)
                {
                    returnBuffer.Append(", ");
                }
                returnBuffer.Append(arguments.Trim());
            }
            return returnBuffer.ToString();
        }

        private bool CompareWildcard(string WildString, string Mask, bool IgnoreCase)
        {
            // Recursive match: "?" matches any one character, "*" is tried against each remaining
            // suffix, and a mask may also end at ";". Examples: ("abc", "a*c") and ("abc", "a?c")
            // match, ("abc", "ab") does not, and ("ab", "ab;cd") matches because the mask stops at
            // ";".
            int maskPos = 0;        // Current position in mask string
            int stringPos = 0;      // Current position in test string
            bool matchResult = true;   // True if maching, false if not.

            for (stringPos = 0; stringPos != WildString.Length; ++stringPos)
            {
                // Check for mask end
                if (maskPos > Mask.Length - 1)
                    return (!matchResult);

                // Process
                switch (Mask[maskPos])
                {
                    case '?':
                        break;
                    case '*':
                        if (maskPos + 1 == Mask.Length)
                            return (matchResult);
                        else while (stringPos != WildString.Length)
                            {
                                if (CompareWildcard(WildString.Substring(stringPos + 1), Mask.Substring(maskPos + 1), IgnoreCase))
                                    return (matchResult);
                                stringPos++;
                            }
                        return (!matchResult);
                    default:
                        if (!IgnoreCase && WildString[stringPos] != Mask[maskPos])
                            return (!matchResult);
                        if (IgnoreCase && char.ToLower(WildString[stringPos]) != char.ToLower(Mask[maskPos]))
                            return (!matchResult);
                        break;
                }
                maskPos++;
            }
            if (stringPos == WildString.Length)
                if (maskPos == Mask.Length || Mask[maskPos] == ';' || Mask[maskPos] == '*')
                    return matchResult;
            return (!matchResult);
        }

        // When message partial message database is used, the maximum number of messages might be restricted, i.e. the 
        // amount of received long sms messages is limited (the number of sender/reciever/messageid combinations).
        private long GetMaximumBatchSize()
        {
            long maximumBatchSize = new PluginData.GatewayInfo().maximumBatchSize;
            // With automatic sizing, a send delay up to 30 seconds keeps the default batch size,
            // up to 60 seconds halves it by integer division, and longer delays allow one message
            // at a time. Otherwise the configured size is used.
            if (gatewayConfiguration.gatewayInfo.maximumBatchSizeAuto == true)
            {
                    if (gatewayConfiguration.gatewayInfo.sendDelayTime <= 30)
                    {
                        maximumBatchSize = new PluginData.GatewayInfo().maximumBatchSize;
                    }
                    else if (gatewayConfiguration.gatewayInfo.sendDelayTime <= 60)
                    {
                        maximumBatchSize = new PluginData.GatewayInfo().maximumBatchSize / 2;
                    }
                    else
                    {
                        maximumBatchSize = 1;
                    }
            }
            else
            {
                maximumBatchSize = gatewayConfiguration.gatewayInfo.maximumBatchSize;
            }
            return maximumBatchSize;
        } // GetMaximumBatchSize()

        private void InitializeSendLimit()
        {
            // Parses sendLimit, resumes the count stored in statistics when the limit text is
            // unchanged, and sets message capacity to the batch size capped by the count left.
            long maximumBatchSize = GetMaximumBatchSize();

            try
            {
                if (gatewayConfiguration.gatewayInfo.sendLimit.Trim().Length > 0)
                {
                    // A plain number is a count with the time unit left as it was. Otherwise the
                    // last character must be uppercase H, D, W or M: "500D" gives 500 per day.
                    // "500d", "D" or "abc" throw, are logged, and leave the limit off with amount
                    // 0.
                    if (Int32.TryParse(this.gatewayConfiguration.gatewayInfo.sendLimit, out this.sendLimitAmount) == false)
                    {
                        sendLimitTimeUnit =  gatewayConfiguration.gatewayInfo.sendLimit.Substring(gatewayConfiguration.gatewayInfo.sendLimit.Length - 1, 1);
                        if (sendLimitTimeUnit != "H" && sendLimitTimeUnit != "D" && sendLimitTimeUnit != "W" && sendLimitTimeUnit != "M")
                        {
                            throw new Exception("Illegal time unit");
                        }
                        this.sendLimitAmount = Convert.ToInt32(gatewayConfiguration.gatewayInfo.sendLimit.Substring(0, gatewayConfiguration.gatewayInfo.sendLimit.Length - 1));
                    }
                    currentSendLimit = sendLimitAmount;
                    // Example: limit "500D" with stored lastSendLimit "500D" and count 120 resumes
                    // at 120; changing the text to "600D" starts again at 600.
                    if (statistics.lastSendLimit == gatewayConfiguration.gatewayInfo.sendLimit && statistics.lastSendLimitCount >= 0)
                    {
                        currentSendLimit = statistics.lastSendLimitCount;
                    }
                    statistics.lastSendLimitCount = currentSendLimit;
                    statistics.lastSendLimit = gatewayConfiguration.gatewayInfo.sendLimit;
                    // The stored period key is kept, so UpdateSendLimit refills the count only
                    // when the period has really changed.
                    currentSendLimitTime = statistics.lastSendLimitTime;

                    // Capacity never exceeds the count left; with 0 left sending is paused.
                    if (maximumBatchSize > currentSendLimit)
                    {
                        maximumBatchSize = currentSendLimit;
                    }
                }
                else
                {
                    // -1 marks in the stored statistics that no limit is active.
                    statistics.lastSendLimitCount = -1;
                    statistics.lastSendLimit = "";
                }
            }
            catch
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, "Illegal SendLimit value: " + gatewayConfiguration.gatewayInfo.sendLimit, "");
                sendLimitAmount = 0;
            }
            // Every change of ConcurrentCalls in this class is followed by
            // UpdateMessageOutCapacity.
            ConcurrentCalls = maximumBatchSize;
            UpdateMessageOutCapacity();
            if(ConcurrentCalls <= 0)
            {
                if ((SendEnabled == true) && (ReceiveEnabled == true))
                {
                    gatewayStatus = Resources.GetString("Status.SendPausedReceiveReady");
                }
                else if (SendEnabled == true)
                {
                    gatewayStatus = Resources.GetString("Status.SendPaused");
                }
                else if (ReceiveEnabled == true)
                {
                    gatewayStatus = Resources.GetString("Status.ReceiveReady");
                }
            }
            else
            {
                if ((SendEnabled == true) && (ReceiveEnabled == true))
                {
                    gatewayStatus = Resources.GetString("Status.SendReceiveReady");
                }
                else if (SendEnabled == true)
                {
                    gatewayStatus = Resources.GetString("Status.SendReady");
                }
                else if (ReceiveEnabled == true)
                {
                    gatewayStatus = Resources.GetString("Status.ReceiveReady");
                }
            }
            PostStatistics(PluginData.SetStatisticsToXml(statistics));
        } // InitializeSendLimit()

        private void UpdateSendLimit(int messagePartsSent)
        {
            string thisSendLimitTime = "";
            CultureInfo culture;
            long maximumBatchSize;
            bool blokkering = false;

            // Does nothing without a limit. Otherwise it subtracts the parts sent, builds a period
            // key from the current time, and refills the count when the key changes or
            // ResetSendLimit is set; blokkering marks that the host status must be refreshed.
            if (sendLimitAmount != 0)
            {
                if (messagePartsSent > 0)
                {
                    // Example: 3 units left and 5 parts sent: the count drops to -2, is clamped to
                    // 0, and capacity falls to 0.
                    currentSendLimit -= messagePartsSent;
                    if (currentSendLimit < 0)
                    {
                        currentSendLimit = 0;
                    }
                    if (ConcurrentCalls > currentSendLimit)
                    {
                        ConcurrentCalls = currentSendLimit;
                        UpdateMessageOutCapacity();
                    }
                    statistics.lastSendLimitCount = currentSendLimit;
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    if (currentSendLimit == 0)
                    {
                        blokkering = true;
                    }
                }

                // Period keys: hour yyyyMMddHH, day yyyyMMdd, week the year followed by the week
                // number (first four-day week, starting Monday), month yyyyMM. Without a unit the
                // key stays empty.
                if (sendLimitTimeUnit == "H")
                {
                    thisSendLimitTime = DateTime.Now.ToString("yyyyMMddHH");
                }
                if (sendLimitTimeUnit == "D")
                {
                    thisSendLimitTime = DateTime.Now.ToString("yyyyMMdd");
                }
                if (sendLimitTimeUnit == "W")
                {
                    culture = CultureInfo.CurrentCulture;
                    thisSendLimitTime = DateTime.Now.ToString("yyyy");
                    thisSendLimitTime += culture.Calendar.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday).ToString();
                }
                if (sendLimitTimeUnit == "M")
                {
                    thisSendLimitTime = DateTime.Now.ToString("yyyyMM");
                }
                    
                // Refill on a new period or on the host's ResetSendLimit request; the request flag
                // is cleared here.
                if (this.ResetSendLimit == true || thisSendLimitTime != currentSendLimitTime)
                {
                    if (this.ResetSendLimit == true)
                    {
                        this.ResetSendLimit = false;
                    }
                    currentSendLimit = sendLimitAmount;
                    currentSendLimitTime = thisSendLimitTime;
                    statistics.lastSendLimitCount = currentSendLimit;
                    statistics.lastSendLimitTime = currentSendLimitTime;
                    PostStatistics(PluginData.SetStatisticsToXml(statistics));

                    // During quiet hours the capacity stays at zero; CheckPauseResume restores it
                    // when they end.
                    if (isQuietHour == false)
                    {
                        maximumBatchSize = GetMaximumBatchSize();
                        if (maximumBatchSize > currentSendLimit)
                        {
                            maximumBatchSize = currentSendLimit;
                        }
                        ConcurrentCalls = maximumBatchSize;
                        UpdateMessageOutCapacity();
                    }
                    blokkering = true;
                }
                if (blokkering == true)
                {
                    // While capacity is zero the status shows sending paused and sending is
                    // reported as disabled to the host.
                    if (ConcurrentCalls <= 0)
                    {
                        if ((SendEnabled == true) && (ReceiveEnabled == true))
                        {
                            gatewayStatus = Resources.GetString("Status.SendPausedReceiveReady");
                        }
                        else if (SendEnabled == true)
                        {
                            gatewayStatus = Resources.GetString("Status.SendPaused");
                        }
                        else if (ReceiveEnabled == true)
                        {
                            gatewayStatus = Resources.GetString("Status.ReceiveReady");
                        }
                        UpdateStatus(true, false, ReceiveEnabled, gatewayStatus);
                    }
                    else
                    {
                        if ((SendEnabled == true) && (ReceiveEnabled == true))
                        {
                            gatewayStatus = Resources.GetString("Status.SendReceiveReady");
                        }
                        else if (SendEnabled == true)
                        {
                            gatewayStatus = Resources.GetString("Status.SendReady");
                        }
                        else if (ReceiveEnabled == true)
                        {
                            gatewayStatus = Resources.GetString("Status.ReceiveReady");
                        }
                        UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                    }
                }
            }
        } // UpdateSendLimit()

        private bool IsSendLimitReached(int messagePartsToSend)
        {
            bool retVal = false;
            // Example: 2 left and 3 parts gives 2 - 3 < 0, so the limit is reached; with exactly 3
            // left it is not.
            if (this.currentSendLimit - messagePartsToSend < 0)
            {
                retVal = true;
            }
            return(retVal);
        }

        private bool IsSendLimitErrorCodeException(string errorCode)
        {
            bool retVal = false;
            try
            {
                // List separated by ";" or ","; case and surrounding spaces are ignored, and "all"
                // matches every code, including an empty one. Example: "500;timeout" keeps CMS 500
                // failures and timeouts from using up the send limit.
                string[] sendLimitErrorCodeExceptionList = gatewayConfiguration.gatewayInfo.sendLimitErrorCodeExceptionList.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string sendLimitErrorCodeException in sendLimitErrorCodeExceptionList)
                {
                    if ((sendLimitErrorCodeException.ToLowerInvariant().Trim() == "all") || (sendLimitErrorCodeException.ToLowerInvariant().Trim() == errorCode.ToLowerInvariant().Trim()))
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, "SendLimitErrorCodeExceptionList error: " + exception.Message, exception.ToString());
            }
            return (retVal);
        }

        private bool IsStopSendAttemptsErrorCode(string errorCode)
        {
            bool retVal = false;
            try
            {
                // Same list rules; a matching code marks the failed message with stopSendAttempts
                // and skips the reset after a send error.
                string[] stopSendAttemptsErrorCodeList = gatewayConfiguration.gatewayInfo.stopSendAttemptsErrorCodeList.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string stopSendAttemptsErrorCode in stopSendAttemptsErrorCodeList)
                {
                    if ((stopSendAttemptsErrorCode.ToLowerInvariant().Trim() == "all") || (stopSendAttemptsErrorCode.ToLowerInvariant().Trim() == errorCode.ToLowerInvariant().Trim()))
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                PostEventLog(DateTime.Now, ThreadBase.EventError, "StopSendAttemptsErrorCodeList error: " + exception.Message, exception.ToString());
            }
            return (retVal);
        }

        // This disables the Gateway using a "set-gateway-property" server command.
        public void DisableGateway()
        {
            Weldador.PluginThread.MessageOutInfo messageToSend;
            // Posts an outgoing message with accounting "execute-server-command" whose body is a
            // ServerCommand XML that sets this gateway's Enabled property to 0, with AddToEventLog
            // 0 and Reload 1.
            messageToSend = new Weldador.PluginThread.MessageOutInfo();
            messageToSend.accounting = "execute-server-command";
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();
            System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(stringWriter);
            xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
            xmlTextWriter.WriteStartElement("ServerCommand");
            xmlTextWriter.WriteElementString("Command", "set-gateway-property");
            xmlTextWriter.WriteElementString("GatewayList", moduleName);
            xmlTextWriter.WriteElementString("PropertyName", "Enabled");
            xmlTextWriter.WriteElementString("PropertyValue", "0");
            xmlTextWriter.WriteElementString("AddToEventLog", "0");
            xmlTextWriter.WriteElementString("Reload", "1");
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.Close();
            messageToSend.message = stringWriter.ToString();
            PostMessageOut(messageToSend);
        } // DisableGateway()

        /// <summary>
        /// Result of GetPduType, read from the message type indicator.
        /// </summary>
        private enum PduType
        {
            Unknown,
            Deliver,
            Status
        }

        /// <summary>
        /// Names the AT command last sent, or a pseudo-step such as Waiting, PinHandled, PinWaiting
        /// or PinError; handlers compare the next reply against it.
        /// </summary>
        private enum ModemCommand
        {
            None,
            Waiting,
            PduReceived,
            At,
            ExtendedErrors,
            Reset,
            Initialization,
            PinRequest,
            SetPin,
            PinHandled,
            PinWaiting,
            PinError,
            StartGPRS,
            SetSMSOverGPRS,
            SetStatusReport,
            ManufacturerRequest,
            ModelRequest,
            RevisionRequest,
            ImeiRequest,
            SmscRequest,
            SendModemCommand,
            SetClip,
            NumberRequest,
            SendUssdRequest,
            SetOperatorRequest,
            OperatorRequest,
            SetOperatorNameRequest,
            OperatorNameRequest,
            SignalQuality,
            NetworkRegistration,
            AdditionalModemInitStart,
            AdditionalModemInitEnd,
            SetPduMode,
            GetMemoryLocations,
            SetMemoryLocation,
            MoreMessagesToSend,
            MessageStorageRequest,
            SetMessagestorage,
            ReceiveSmsRequest,
            RemoveRequest,
            SendSmsRequest,
            SendPdu,
            ModemHangup
        }

        /// <summary>
        /// Session phases; Wait lies between actions, and Reboot waits out modemRebootTime with the
        /// port closed.
        /// </summary>
        private enum State
        {
            Idle,
            ModemLogon,
            Initialization,
            PinRequest,
            ReceiveSms,
            SendSms,
            Wait,
            Reboot,
            ModemHangup
        }

        /// <summary>
        /// Idle means the logon script must be parsed again; Logon holds while triggers are still
        /// outstanding.
        /// </summary>
        private enum LogonState
        {
            Idle,
            Logon,
            Finished
        }
 
        private class MessageIdRecord
        {
            public string messageId = "";
            public System.DateTime sendTime = System.DateTime.Now;
        }



        // SendLimit handling
        private int sendLimitAmount;
        /// <summary>
        /// Time unit of the send limit: "H", "D", "W", "M", or empty for a plain count.
        /// </summary>
        private string sendLimitTimeUnit = "";
        /// <summary>
        /// Count left in the current period; sendLimitAmount is the full allowance it is refilled
        /// to.
        /// </summary>
        private int currentSendLimit;
        /// <summary>
        /// Period key of the current count, for example the yyyyMMdd form for a daily limit;
        /// compared on every pass with the key of the current time.
        /// </summary>
        private string currentSendLimitTime = "";


        private System.DateTime lastConnectionCheck = System.DateTime.Now;

        /// <summary>
        /// Ready or paused status text last chosen by the send-limit and pause logic; reused when
        /// initialization completes.
        /// </summary>
        string gatewayStatus = "";

        private System.TimeSpan callInterval = new System.TimeSpan(0, 0, 60);
    }
}
