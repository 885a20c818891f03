/*
 * Emulates an SMS gateway inside a plugin worker thread. Run loads the configuration and then
 * loops until Stopping: it takes messages from the host, drives StateMachine, and every two
 * minutes fails outgoing messages that have gone stale. StateMachine holds at most one outgoing
 * message in messageOut. After sendDelay it reports that message as a random failure or as
 * accepted, can loop it back as an incoming message, and later posts a simulated delivery report
 * through messageIdRecordList. On each callInterval it also answers status requests and fabricates
 * incoming messages, each of which may be filtered by an HTTP message_in callback. One shared
 * statistics object counts results and is posted as XML after changes.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Weldador;

namespace EmulatorGateway
{
  /// <summary>
  /// EmulatorGateway Client.
  /// </summary>
  public class EmulatorGateway : GatewayPluginThread
  {        

    private string gatewayId;
    private string gatewayName;
    /// <summary>
    /// Holds either a resource key, when set by LoadConfiguration, or an already resolved resource
    /// string, when set by CheckPauseResume. Either way it is handed to UpdateStatus.
    /// </summary>
    private string gatewayStatus = "";

    private HTTPCallbacks httpCallbacks;

    private PluginData.Gateway gatewayConfiguration = new PluginData.Gateway();
    private PluginData.GatewayStatistics statistics = new PluginData.GatewayStatistics();

    /// <summary>
    /// The single outgoing message currently being handled; null means idle. Every path that posts
    /// a result for it sets it back to null, so StateMachine fetches the next one on a later pass.
    /// </summary>
    private MessageOutInfo messageOut;
   
    private DateTime lastCleanupTime = DateTime.Now;
    /// <summary>
    /// Two minutes; CleanupTimedOutMessage fails the in-flight message once it is older than this.
    /// </summary>
    private TimeSpan sendActivityTimeout = new TimeSpan(0, 2, 0);

    /// <summary>
    /// Refreshed on every loop pass while AcceptMessageOut is true, so it only ages once accepting
    /// stops.
    /// </summary>
    private DateTime lastAcceptMessageOut = DateTime.Now;
    private TimeSpan acceptMessageOutTimeout = new TimeSpan(0, 2, 0);
    /// <summary>
    /// Zero until LoadConfiguration reads the configured number of seconds.
    /// </summary>
    private TimeSpan sendDelay = new TimeSpan(0, 0, 0);
    private DateTime sendStartTime = DateTime.Now;

    /// <summary>
    /// Last quiet-hour state that was seen, so CheckPauseResume reacts only when it changes, not on
    /// every pass.
    /// </summary>
    private bool isQuietHour;
    
    /// <summary>
    /// Starts one minute in the past, so with the default one-minute callInterval the first receive
    /// burst is due right away.
    /// </summary>
    private DateTime lastReceiveTime = DateTime.Now - new TimeSpan(0, 1, 0);
    /// <summary>
    /// Gap between receive bursts; LoadConfiguration sets it to one second, minute, hour or day.
    /// </summary>
    private TimeSpan callInterval = new TimeSpan(0, 1, 0);
    private Random random = new Random();

    /// <summary>
    /// FIFO of MessageIdRecord entries for accepted messages that are waiting for a simulated
    /// delivery report; only the head is checked on each pass.
    /// </summary>
    private ArrayList messageIdRecordList = new ArrayList();
    
    private DateTime lastConnectionCheck = DateTime.Now;
        
    /// <summary>
    /// Time the current messageOut was taken from the queue; sendDelay is measured from this point.
    /// </summary>
    private DateTime tempStartTime = DateTime.Now;
        
    /// <summary>
    /// Empty until LoadConfiguration parses the configured quiet hours.
    /// </summary>
    private string[] quietHoursList = new string[] {};

    /// <summary>
    /// Reads the display name, the configuration XML and an optional log folder from the host's
    /// hashtable. An empty LogFolderPath keeps the base class default, and HTTP callback settings
    /// come from the global options.
    /// </summary>
    public EmulatorGateway(string gatewayId, Hashtable configuration) : base(gatewayId, "", configuration)
    {  
      this.gatewayId = gatewayId;

      gatewayName = ThreadBase.GetHashtableValue(configuration, "GatewayName", "");
      moduleName = gatewayName;
      Configuration = ThreadBase.GetHashtableValue(configuration, "Configuration", "");

      string tempLogFolderPath = ThreadBase.GetHashtableValue(configuration, "LogFolderPath", "");
      if (tempLogFolderPath != "") TraceLogFolderPath = tempLogFolderPath;

      httpCallbacks = new HTTPCallbacks(ThreadBase.GlobalOptions.httpCallBacksWebPage, 
                                        ThreadBase.GlobalOptions.httpCallBacksUsePostMethod, 
                                        ThreadBase.GlobalOptions.httpCallBacksUseMinimalClient,
                                        ThreadBase.GlobalOptions.httpCallBacksTimeout);
      // Restores counters from the "Statistics" entry. Any parse failure is swallowed, which keeps
      // the freshly created statistics object.
      LoadStatistics(configuration);
    }

    /// <summary>
    /// Main function, entry point of the plugin gateway
    /// </summary>
    public void Run()
    {
      // Start runs before anything else. A failure in LoadConfiguration below is only logged, and
      // the loop still runs with whatever settings are already in place.
      Start();

      try
      {
        LoadConfiguration();
                    
        UpdateStatus("Status", "Initializing");
        PostEventLog(DateTime.Now, EventInformation, "Gateway \"" + moduleName + "\" started.", "");
        if (TraceLogEnabled) SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "Gateway \"" + moduleName + "\" started.");

      }
      catch (Exception ex)
      {
        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
      }

      // Only after this does the base class accept outgoing messages; the status reports send and
      // receive as configured.
      AcceptMessageOut = true;
      UpdateStatus(true, SendEnabled, ReceiveEnabled, "Ready to send and receive messages");

      while (!Stopping)
      {
        try
        {
          // While accepting, this stamp stays current. If accepting stops, it ages, and after two
          // minutes the cleanup below fails the whole queue instead of only the stale message.
          if (AcceptMessageOut) lastAcceptMessageOut = DateTime.Now;

          HandleMessageListFromHost();

          StateMachine();

          if (ClearStatistics)
          {
            statistics = PluginData.ClearStatistics(statistics);
            PostStatistics(PluginData.SetStatisticsToXml(statistics));
            ClearStatistics = false;
          }

          // Runs every two minutes. It fails everything if nothing has been accepted for two
          // minutes; otherwise it fails only the in-flight message once that message exceeds
          // sendActivityTimeout.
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
          PostEventLog(DateTime.Now, Weldador.ThreadBase.EventError, ex.Message, ex.ToString());
        }

        // Polls every 10 ms while outgoing messages are pending, for throughput, and otherwise
        // idles at 250 ms.
        if (PendingMessageOutCount > 0) Thread.Sleep(10);
        else Thread.Sleep(250);
      }

      // Shutdown order matters here. Stop accepting first, then fail whatever remains so the host
      // gets a result for each record, then post final statistics, and only then mark the thread
      // stopped.
      try
      {
       
        UpdateStatus(false, false, false, "Initializing");

        AcceptMessageOut = false;

        CleanupAllMessages();

        PostStatistics(PluginData.SetStatisticsToXml(statistics));

        PostEventLog(DateTime.Now, EventInformation, "Gateway \"" + moduleName + "\" stopped.", "");
        if (TraceLogEnabled) SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "Gateway \"" + moduleName + "\" stopped.");

      }
      catch (Exception ex)
      {
        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
      }

      SetStopped();
      UpdateStatus("Status", "Stopped");
    }

    /// <summary>
    /// Returns all messages to SMSServer as "failed"
    /// </summary>
    private void CleanupAllMessages()
    {
      MessageOutResultInfo messageOutResult = null;
      MessageOutInfo message = null;

      // The in-flight message is reported first. Then GetMessageOut is drained until it returns
      // null. Each message gets STATUSCODE_SENDERROR with isSendAttempt false and is counted as
      // failed; statistics are not posted here.
      if (messageOut != null)
      {
        messageOutResult = new MessageOutResultInfo();
        messageOutResult.recordId = messageOut.recordId;
        messageOutResult.statusCode = STATUSCODE_SENDERROR;
        messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
        messageOutResult.messageType = messageOut.messageType;
        messageOutResult.isSendAttempt = false;
        PostMessageOutResult(messageOutResult);

        statistics.failedMessages = statistics.failedMessages + 1;
        messageOut = null;
      }

      message = GetMessageOut();
      while (message != null)
      {
        messageOutResult = new MessageOutResultInfo();
        messageOutResult.recordId = message.recordId;
        messageOutResult.statusCode = STATUSCODE_SENDERROR;
        messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
        messageOutResult.messageType = message.messageType;
        messageOutResult.isSendAttempt = false;
        PostMessageOutResult(messageOutResult);

        statistics.failedMessages = statistics.failedMessages + 1;

        message = GetMessageOut();
      }
    }
    
    /// <summary>
    /// Returns all messages to SMSServer as "failed"
    /// </summary>
    private void CleanupUnhandledMessageOutList()
    {
      // Same outcome as CleanupAllMessages, but the in-flight message and the queue are first
      // moved into a local list, with the messageOut field used as scratch. The loop ends with
      // messageOut null.
      MessageOutResultInfo messageOutResult = null;
      MessageOutInfo message = null;
      ArrayList messageOutList = new ArrayList();

      // Take them all out of the queue
      if (messageOut != null) messageOutList.Add(messageOut);
      messageOut = GetMessageOut();
      while (messageOut != null)
      {
        messageOutList.Add(messageOut);
        messageOut = GetMessageOut();
      }

      // Reports in the order the messages were collected: the in-flight one first, then queue
      // order.
      while (messageOutList != null && messageOutList.Count > 0)
      {
        message = (MessageOutInfo)messageOutList[0];
        messageOutList.RemoveAt(0);

        messageOutResult = new MessageOutResultInfo();
        messageOutResult.recordId = message.recordId;
        messageOutResult.statusCode = STATUSCODE_SENDERROR;
        messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
        messageOutResult.messageType = message.messageType;
        messageOutResult.isSendAttempt = false;
        PostMessageOutResult(messageOutResult);

        statistics.failedMessages = statistics.failedMessages + 1;
      }
    }
    
    /// <summary>
    /// Reports the in-flight message as a timeout failure once its own sendStartTime is older than
    /// sendActivityTimeout.
    /// </summary>
    private void CleanupTimedOutMessage()
    {
      if (messageOut != null)
      {        
        if (IsTimeout(ref messageOut.sendStartTime, sendActivityTimeout))
        {
          MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
          messageOutResult.recordId = messageOut.recordId;
          messageOutResult.statusCode = STATUSCODE_SENDERROR;
          messageOutResult.statusText = Resources.GetString("GatewayBase.Error") + ": " + Resources.GetString("GSMModemGateway.Error.Timeout");
          messageOutResult.messageType = messageOut.messageType;
          messageOutResult.isSendAttempt = false;
          PostMessageOutResult(messageOutResult);

          messageOut = null;

          statistics.failedMessages = statistics.failedMessages + 1;
        }  

        // Posted whenever a message was in flight on entry, whether or not it timed out.
        PostStatistics(PluginData.SetStatisticsToXml(statistics));
      }
    }

    /// <summary>
    /// Loads the configuration to local memory
    /// </summary>
    private void LoadConfiguration()
    {
      // Parses the configuration XML and copies it into the base flags and local timers. An
      // exception is logged, and every setting not yet assigned keeps its previous value.
      try
      {
        gatewayConfiguration = PluginData.GetGatewayConfigurationFromXml(Configuration);

        SendEnabled = gatewayConfiguration.sendEnabled;
        ReceiveEnabled = gatewayConfiguration.receiveEnabled;

        // The batch size is also what ResumeSending restores after a pause sets ConcurrentCalls to
        // 0.
        ConcurrentCalls = gatewayConfiguration.gatewayInfo.maximumBatchSize;

        // For example, Hour gives a one-hour callInterval. A timePeriod that matches none of the
        // four leaves the previous interval in place.
        if (gatewayConfiguration.gatewayInfo.timePeriod == PluginData.TimePeriod.Second) callInterval = new TimeSpan(0, 0, 1);
        if (gatewayConfiguration.gatewayInfo.timePeriod == PluginData.TimePeriod.Minute) callInterval = new TimeSpan(0, 1, 0);
        if (gatewayConfiguration.gatewayInfo.timePeriod == PluginData.TimePeriod.Hour) callInterval = new TimeSpan(1, 0, 0);
        if (gatewayConfiguration.gatewayInfo.timePeriod == PluginData.TimePeriod.Day) callInterval = new TimeSpan(1, 0, 0, 0);

        // If neither send nor receive is enabled, gatewayStatus keeps its previous value.
        if (SendEnabled && ReceiveEnabled) gatewayStatus = "GatewayBase.Status.SendReceiveReady";
        else if (SendEnabled) gatewayStatus = "GatewayBase.Status.SendReady";
        else if (ReceiveEnabled) gatewayStatus = "GatewayBase.Status.ReceiveReady";

        TraceLogEnabled = gatewayConfiguration.gatewayInfo.logCommunicationToFile;
        
        // Configured as whole seconds; the cast to int feeds the seconds argument of TimeSpan.
        sendDelay = new TimeSpan(0, 0, (int)gatewayConfiguration.gatewayInfo.sendDelay);

        quietHoursList = Weldador.PluginThread.ParseQuietHourList(gatewayConfiguration.gatewayInfo.quietHours);
      }
      catch (Exception ex)
      {
        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
      }

    }

    private void LoadStatistics(Hashtable message)
    {
      try
      {
        statistics = PluginData.GetStatisticsFromXml(ThreadBase.GetHashtableValue(message, "Statistics", ""));
      }
      catch { }
    }

    /// <summary>
    /// Sends, receives and updates the status of the emulated messages
    /// </summary>
    private void StateMachine()
    {
      // Applies new settings before anything is sent on this pass, then republishes the status.
      if (ConfigurationChanged)
      {
        LoadConfiguration();
        UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
      }

      if (GlobalOptionsChanged)
      {        
        httpCallbacks.ChangeSettings(ThreadBase.GlobalOptions.httpCallBacksWebPage, 
                                     ThreadBase.GlobalOptions.httpCallBacksUsePostMethod,
                                     ThreadBase.GlobalOptions.httpCallBacksUseMinimalClient,
                                     ThreadBase.GlobalOptions.httpCallBacksTimeout);
      }

      // Pause and resume handling runs before sending, so a pause fails the queue before a message
      // can be picked up.
      CheckPauseResume();

      // Send
      if (SendEnabled)
      {
        // A new message is fetched only when idle. tempStartTime marks the fetch, so each message
        // waits its own sendDelay.
        if (messageOut == null) 
        {
          messageOut = GetMessageOut();
          tempStartTime = DateTime.Now;
        }
        
        if (messageOut != null)
        {
          DateTime now = DateTime.Now;

          // With sendDelay of 5 s, a message fetched at 12:00:00 is reported on the first pass at
          // or after 12:00:05. With a zero delay it is reported on the same pass it was fetched.
          if (now.Subtract(tempStartTime) >= sendDelay)
          {
            // Simulate random errors
            if (gatewayConfiguration.gatewayInfo.failedCallsPercentage != 0 && 
                random.Next(0, 100) < gatewayConfiguration.gatewayInfo.failedCallsPercentage)
            {
              // random.Next(0, 100) returns 0 to 99, so a percentage of 25 fails when the draw is
              // 0 to 24, about one in four. A value of 0 skips the draw, and 100 or more always
              // fails.
              MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
              messageOutResult.recordId = messageOut.recordId;
              messageOutResult.statusCode = STATUSCODE_SENDERROR;
              messageOutResult.statusText = "Error: Message rejected by the emulator gateway.";
              messageOutResult.errorCode = "1640";
              messageOutResult.errorText = "Randomly generated error";
              messageOutResult.pdu = "876234A7865982346FE58773468734658234";
              messageOutResult.accounting = messageOut.accounting;

              statistics.failedMessages = statistics.failedMessages + 1;
              
              PostMessageOutResult(messageOutResult);
              messageOut = null;
            }
            else
            {
              MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
              messageOutResult.recordId = messageOut.recordId;
              messageOutResult.statusCode = STATUSCODE_SENDSUCCESS;
              messageOutResult.statusText = "Success: Message accepted by the emulator gateway.";
              messageOutResult.pdu = "A865BCD75AD78E90765ABC876765EFA";
              messageOutResult.messageType = messageOut.messageType;
              messageOutResult.messageId = Guid.NewGuid().ToString(); 
              messageOutResult.sendTime = DateTime.Now;
              messageOutResult.accounting = messageOut.accounting;

              MessageIdRecord idRecord = new MessageIdRecord();
              idRecord.messageId = messageOutResult.messageId;
              
              // A record for simulated delivery is queued only when the host does not need to ask
              // for status. Otherwise delivery is answered through status update requests.
              if (!gatewayConfiguration.gatewayInfo.statusUpdateRequestNeeded) messageIdRecordList.Add(idRecord);

              statistics.sentMessages = statistics.sentMessages + 1;

              PostMessageOutResult(messageOutResult);

              // Simulate loopback
              if (gatewayConfiguration.gatewayInfo.loopbackMessages)
              {
                MessageInInfo messageIn = new MessageInInfo();
                messageIn.from = messageOut.to;
                messageIn.to = messageOut.from;
                messageIn.message = messageOut.message;
                messageIn.messageType = messageOut.messageType;
                messageIn.messageId = Guid.NewGuid().ToString();
                messageIn.messagePart = 1;
                messageIn.totalMessageParts = 1;
                messageIn.sendTime = DateTime.Now;
                messageIn.receiveTime = DateTime.Now;

                try
                {
                  // HTTP callback "message_in"
                  bool messageAccepted = !(gatewayConfiguration.gatewayInfo.enableHttpCallBacks && ThreadBase.GlobalOptions.httpCallbacksEnabled && ThreadBase.GlobalOptions.httpCallBacksPostMessageIn);
                  if (!messageAccepted)
                  {
                    messageAccepted = httpCallbacks.SendMessageInCallback(moduleName, messageIn,
                                                                          ThreadBase.GlobalOptions.httpCallBacksMessageInResponse, true);

                    if (TraceLogEnabled && messageIn.httpCallbackInfo != "")
                    {
                      SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, messageIn.httpCallbackInfo);
                      SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "    query:     " + messageIn.httpCallbackQuery);
                      SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "    result:    " + messageIn.httpCallbackResult);
                      SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "    action:    " + (messageAccepted ? "message accepted" : "message blocked"));
                    }

                    if (messageIn.httpCallbackException != null)
                    {
                      string errorString = "HTTP callback 'message_in' failed, " +
                                (ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");

                      PostEventLog(DateTime.Now, ThreadBase.EventError, errorString, messageIn.httpCallbackException.ToString());
                      if (TraceLogEnabled) SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "    exception: " + errorString + " " + messageIn.httpCallbackException.Message);
                    }
                  }

                  // A message blocked by the callback is not posted and not counted.
                  if (messageAccepted)
                  {
                    PostMessageIn(messageIn);

                    statistics.receivedMessages = statistics.receivedMessages + 1;

                    PostStatistics(PluginData.SetStatisticsToXml(statistics));
                  }
                }
                catch (Exception ex)
                {
                  PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                  if (TraceLogEnabled) SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, ex.Message);
                }
              }

              // Cleared only after the loopback, because the loopback reads the message's fields.
              messageOut = null;
            }

            PostStatistics(PluginData.SetStatisticsToXml(statistics));
          }
        }
        
        // Simulate delivery status
        if (!gatewayConfiguration.gatewayInfo.statusUpdateRequestNeeded && 
            messageIdRecordList.Count > 0 &&
            IsTimeout(ref ((MessageIdRecord)messageIdRecordList[0]).sendTime, new TimeSpan(0, 0, (int)gatewayConfiguration.gatewayInfo.deliveryDelayTime)))
        {
          MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
          messageOutResult.messageId = ((MessageIdRecord)messageIdRecordList[0]).messageId;

          // Simulate random delivery status errors
          if (gatewayConfiguration.gatewayInfo.dlrFailedCallsPercentage != 0 && 
              random.Next(0, 100) < gatewayConfiguration.gatewayInfo.dlrFailedCallsPercentage)
          {
            // A delivery failure uses STATUSCODE_STATUSERROR, not a send error, because the
            // message was already reported as sent.
            messageOutResult.statusCode = STATUSCODE_STATUSERROR;
            messageOutResult.statusText = "Error: Status error received after the message was accepted by the Emulator Gateway.";
            messageOutResult.errorCode = "888";
            messageOutResult.errorText = "Undeliverable";
          }
          else
          {
            messageOutResult.statusCode = STATUSCODE_RECEIVESUCCESS;
            messageOutResult.statusText = "Success: Message delivered by the emulator gateway.";
          }

          messageOutResult.receiveTime = DateTime.Now;
          PostMessageOutResultUpdate(messageOutResult);

          messageIdRecordList.RemoveAt(0);
        }

        Thread.Sleep(10);
      }

      //
      // Status Updates
      //
      StatusUpdateRequestInfo statusUpdateRequest = GetStatusUpdateRequest();
      // Drains every pending request and always answers delivered; dlrFailedCallsPercentage does
      // not apply on this path.
      while (statusUpdateRequest != null)
      {
        MessageOutResultInfo messageOutResult = new MessageOutResultInfo();
        messageOutResult.messageId = statusUpdateRequest.messageId;

        messageOutResult.statusCode = STATUSCODE_RECEIVESUCCESS;
        messageOutResult.statusText = "Success: Message delivered by the emulator gateway.";

        messageOutResult.receiveTime = DateTime.Now;
        PostMessageOutResultUpdate(messageOutResult);
     
        statusUpdateRequest = GetStatusUpdateRequest();
      }

      //
      // Receive
      //
      if (ReceiveEnabled)
      {
        // Each time callInterval elapses, messageCount messages are created in one burst; for
        // example, 3 with Minute gives three messages per minute. A count of 0 creates none but
        // still restarts the interval.
        if (IsTimeout(ref lastReceiveTime, callInterval))
        {
          for (int i = 0; i < gatewayConfiguration.gatewayInfo.messageCount; i++)
          {
            lastReceiveTime = DateTime.Now;

            // Message received
            MessageInInfo messageIn = new MessageInInfo();
            messageIn.from = "+11111111111";
            messageIn.to = "+22222222222";
            messageIn.message = gatewayConfiguration.gatewayInfo.emulatedMessage;
            messageIn.messageType = "sms.text";
            // Each message gets a newly generated unique id.
            messageIn.messageId = Guid.NewGuid().ToString();
            messageIn.messagePart = 1;
            messageIn.totalMessageParts = 1;
            messageIn.pdu = "4745D39E7FA7A65BCF4DE8757A8923";
            messageIn.smsc = "+33333333333";
            // The sender time is set 2 minutes 30 seconds before the receive time.
            messageIn.sendTime = DateTime.Now.Subtract(new TimeSpan(0, 2, 30));
            messageIn.receiveTime = DateTime.Now;

            try
            {
              // HTTP callback "message_in"
              bool messageAccepted = !(gatewayConfiguration.gatewayInfo.enableHttpCallBacks && ThreadBase.GlobalOptions.httpCallbacksEnabled && ThreadBase.GlobalOptions.httpCallBacksPostMessageIn);
              if (!messageAccepted)
              {
                messageAccepted = httpCallbacks.SendMessageInCallback(moduleName, messageIn,
                                                                      ThreadBase.GlobalOptions.httpCallBacksMessageInResponse, true);

                if (TraceLogEnabled && messageIn.httpCallbackInfo != "")
                {
                  SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, messageIn.httpCallbackInfo);
                  SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "    query:     " + messageIn.httpCallbackQuery);
                  SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "    result:    " + messageIn.httpCallbackResult);
                  SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "    action:    " + (messageAccepted ? "message accepted" : "message blocked"));
                }

                if (messageIn.httpCallbackException != null)
                {
                  string errorString = "HTTP callback 'message_in' failed, " +
                            (ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");
                  
                  PostEventLog(DateTime.Now, ThreadBase.EventError, errorString, messageIn.httpCallbackException.ToString());
                  if (TraceLogEnabled) SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "    exception: " + errorString + " " + messageIn.httpCallbackException.Message);
                }
              }
                          
              if (messageAccepted)
              {
                PostMessageIn(messageIn);
                
                statistics.receivedMessages = statistics.receivedMessages + 1;

                PostStatistics(PluginData.SetStatisticsToXml(statistics));
              }
            }
            catch (Exception ex)
            {
              PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
              if (TraceLogEnabled) SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, ex.Message);
            }
          }

          // Posts once more after the burst, but only when any messages were generated.
          if (gatewayConfiguration.gatewayInfo.messageCount > 0) PostStatistics(PluginData.SetStatisticsToXml(statistics));

          lastReceiveTime = DateTime.Now;
        }    
      }           
    }
        
    /// <summary>
    /// Turns quiet-hour changes into the PauseSending and ResumeSending flags, then acts on those
    /// flags whatever set them. eventSent stops a second, generic log line when the quiet-hour
    /// message has already been logged.
    /// </summary>
    private void CheckPauseResume()
    {
      bool eventSent = false;

      if (Weldador.PluginThread.IsQuietHour(quietHoursList) != isQuietHour)
      {
        isQuietHour = !isQuietHour;

        if (isQuietHour)
        {
          PauseSending = true;

          PostEventLog(DateTime.Now, EventWarning, "Quiet hours started, sending messages paused", "");
          if (TraceLogEnabled) SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "Quiet hours started, sending messages paused");
        }
              
        if (!isQuietHour)
        {
          ResumeSending = true;
          
          PostEventLog(DateTime.Now, EventWarning, "Quiet hours ended, sending messages resumed", "");
          if (TraceLogEnabled) SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "Quiet hours ended, sending messages resumed");
        }

        eventSent = true;
      }

      // Pausing sets capacity to 0, updates the status, and fails every queued and in-flight
      // message. The flag is cleared so this runs once per request.
      if (PauseSending)
      {
        ConcurrentCalls = 0;
        UpdateMessageOutCapacity();

        if (SendEnabled && ReceiveEnabled) gatewayStatus = Resources.GetString("Status.SendPausedReceiveReady");
        else if (SendEnabled) gatewayStatus = Resources.GetString("Status.SendPaused");
        else if (ReceiveEnabled) gatewayStatus = Resources.GetString("Status.ReceiveReady");
        UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);

        CleanupUnhandledMessageOutList();
   
        if (!eventSent)
        {
          PostEventLog(DateTime.Now, EventWarning, "Sending messages paused", "");
          if (TraceLogEnabled) SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "Sending messages paused");
        }

        PauseSending = false;
      }

      // Resuming restores capacity to the configured batch size.
      if (ResumeSending)
      {
        ConcurrentCalls = gatewayConfiguration.gatewayInfo.maximumBatchSize;
        UpdateMessageOutCapacity();

        if (SendEnabled && ReceiveEnabled) gatewayStatus = Resources.GetString("Status.SendReceiveReady");
        else if (SendEnabled) gatewayStatus = Resources.GetString("Status.SendReady");
        else if (ReceiveEnabled) gatewayStatus = Resources.GetString("Status.ReceiveReady");
        UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);

        if (!eventSent)
        {
          PostEventLog(DateTime.Now, EventWarning, "Sending messages resumed", "");
          if (TraceLogEnabled) SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General, "Sending messages resumed");
        }

        ResumeSending = false;
      }
    }

    /// <summary>
    /// Delivery-report bookkeeping. sendTime defaults to creation time, which is when the message
    /// was accepted, and it is the start of the delivery delay.
    /// </summary>
    private class MessageIdRecord
    {
      public DateTime sendTime = DateTime.Now;
      public string messageId = "";
    }
  }
}
