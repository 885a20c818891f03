/*
 * Runs an SMPP client gateway as a plugin thread. It binds to one server either over a single
 * transceiver connection or over separate transmitter and receiver connections. It encodes queued
 * outgoing messages into PDUs and sends them within per-minute, per-second and per-period send
 * limits, and it turns incoming deliveries and receipts into posted messages and result updates.
 * Run loops until Stopping and calls StateMachine, which drains each connection's packets into
 * HandleResponsePacket or HandleCommandPacket and advances its bind and ENQUIRE_LINK state. Sent
 * parts wait in pendingMessageOutList, keyed by sequence number, until a response, a GENERIC_NACK
 * or a timeout settles them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Weldador;

namespace SmppGateway
{
	//--------------------------------------------------------------------------------
	public class SmppGateway : GatewayPluginThread
	{
		//--------------------------------------------------------------------------------
		public class PendingMessageRecord
		{
			/// <summary>
			/// Set on the record of a message's last PDU and on every record
			/// CleanupUnhandledMessageOutList adds. When it is null, a response for this part only
			/// updates counters and no result is posted.
			/// </summary>
			public object messageRecord = null;
			/// <summary>
			/// Sequence number of the sent PDU, matched against SUBMIT_SM_RESP, DATA_SM_RESP and
			/// GENERIC_NACK. A value of -1 marks a queued message that never got a PDU, and
			/// CleanupUnhandledMessageOutList fails such records on pause.
			/// </summary>
			public long sequenceNumber = -1;
			/// <summary>
			/// Hex of this PDU joined by commas to the hex of the parts before it, so the last
			/// part's record holds the whole message; results report this value as pdu.
			/// </summary>
			public string packet = "";
			/// <summary>
			/// Time the part was queued for sending; RemoveTimeoutPendingPackets fails the part
			/// once sendPacketTimeout has passed since then.
			/// </summary>
			public DateTime sendTime = DateTime.MinValue;
		};

		//--------------------------------------------------------------------------------
		private enum State { Idle = 0, Wait, WaitForBindResponse, Authenticated, WaitForEnquireLinkResponse };
		/// <summary>
		/// Chooses the connection whose trace log AddTraceLogLine writes to; when the chosen
		/// connection is null, the line falls back to the transceiver connection.
		/// </summary>
		private enum TraceLogConnection { Send = 0, Receive };

		//--------------------------------------------------------------------------------
		private string gatewayId = "";
		private string gatewayName = "";
		/// <summary>
		/// Status text shown once the gateway is bound. LoadConfiguration stores a resource key
		/// here; InitializeSendLimit, CheckPauseResume and UpdateSendLimit overwrite it as the send
		/// state changes, and a transceiver bind passes it through Resources.GetString.
		/// </summary>
		private string gatewayStatus = "";
		/// <summary>
		/// Parsed configuration. LoadConfiguration replaces it as a whole, so every read of
		/// gatewayInfo sees the latest reload.
		/// </summary>
		private PluginData.Gateway gatewayConfiguration = new PluginData.Gateway();
		/// <summary>
		/// Counters and saved state (sequence numbers, message and concatenation references,
		/// send-limit count and period). It is loaded from the constructor's Statistics entry and
		/// posted to the host as XML after most changes.
		/// </summary>
		private PluginData.GatewayStatistics statistics = new PluginData.GatewayStatistics();
		/// <summary>
		/// Store for parts of incoming multipart messages that wait for their siblings; it also
		/// queues its own events, which CheckDatabaseEventLog forwards.
		/// </summary>
		private PartialMessageDatabase messageDatabase = null;
		private HTTPCallbacks httpCallbacks = null;
		/// <summary>
		/// Spaces the pending-packet timeout sweep in StateMachine to once every ten seconds.
		/// </summary>
		private DateTime lastTenSecondsCleanupTime = DateTime.Now;
		/// <summary>
		/// Spaces Run's message cleanup to once every two minutes.
		/// </summary>
		private DateTime lastCleanupTime = DateTime.Now;
		/// <summary>
		/// How long messageOut may stay set, counted from its sendStartTime, before
		/// CleanupTimedOutMessage fails it.
		/// </summary>
		private TimeSpan sendActivityTimeout = new TimeSpan(0, 2, 0);
		/// <summary>
		/// Refreshed on every pass of Run while AcceptMessageOut is true. When it is two minutes
		/// old, no bound link has accepted messages for that long, and Run fails the whole queue.
		/// </summary>
		private DateTime lastAcceptMessageOut = DateTime.Now;
		private TimeSpan acceptMessageOutTimeout = new TimeSpan(0, 2, 0);
		/// <summary>
		/// Age after which stored parts of an incomplete multipart message are given up and posted
		/// one by one.
		/// </summary>
		private TimeSpan smsInPartsTimeout = new TimeSpan(1, 0, 0);
		/// <summary>
		/// Failed parts in a row. A successful part resets it, and reaching disableOnFailedMessages
		/// makes Run disable the gateway.
		/// </summary>
		private int consectutiveFailedMessageCount = 0;
		/// <summary>
		/// Time the last packet of any kind arrived; Run keeps its short 10 ms sleep for one second
		/// after it.
		/// </summary>
		private DateTime lastPacketReceived = DateTime.Now;
		private TimeSpan oneSecondTimeout = new TimeSpan(0, 0, 1);
		private DateTime sendStartTime = DateTime.Now;
		private DateTime lastReceiveTime = DateTime.Now - new TimeSpan(0, 1, 0);
		private TimeSpan callInterval = new TimeSpan(0, 1, 0);
		private Random random = new Random();
		/// <summary>
		/// Outgoing message most recently taken from the host queue and not yet settled. It is
		/// cleared when its result is posted, and a null value tells HandleMessageOutState there is
		/// nothing to send.
		/// </summary>
		private MessageOutInfo messageOut = null;
		/// <summary>
		/// PDUs of messageOut not yet written to the socket, sent from the front one per loop
		/// cycle. It is null when none remain, so the next cycle fetches a new message.
		/// </summary>
		private ArrayList pduList = null;
		private ArrayList messageIdRecordList = new ArrayList();
		/// <summary>
		/// Each of the three connection roles has a socket, a State and its own SMPP codec. Only
		/// the transceiver trio is used when transceiverMode is set with SMPP 3.4. Otherwise the
		/// transmitter trio handles sending and the receiver trio handles receiving, each bound
		/// separately.
		/// </summary>
		private IpCommunication transmitConnection = null;
		private State transmitState = State.Idle;
		private SMPP transmitSmpp = null;
		private IpCommunication receiveConnection = null;
		private State receiveState = State.Idle;
		private SMPP receiveSmpp = null;
		private IpCommunication transceiveConnection = null;
		private State transceiveState = State.Idle;
		private SMPP transceiveSmpp = null;
		private DateTime lastConnectionCheck = DateTime.Now;
		/// <summary>
		/// Set to the gateway id plus a colon when useMessageIdPrefix is on, and put in front of
		/// the message ids built for results, receipts and incoming messages.
		/// </summary>
		private string messageIdPrefix = "";
		/// <summary>
		/// Character set maps parsed from configuration and handed to each SMPP codec when it is
		/// built, so a changed map only reaches a connection whose codec is rebuilt after a
		/// reconnect.
		/// </summary>
		private Dictionary<Int32, Int32> characterSetSendMapping = new Dictionary<Int32, Int32>();
		private Dictionary<Int32, Int32> characterSetReceiveMapping = new Dictionary<Int32, Int32>();
		/// <summary>
		/// Minute and second of the last throttle check; when the clock moves on, the matching
		/// counter restarts at zero.
		/// </summary>
		private int lastMinute = 0;
		private int lastSecond = 0;
		/// <summary>
		/// Parts sent in the current clock minute and in the current second, each incremented for
		/// every PDU written by HandleMessageOutState.
		/// </summary>
		private long messageThrottleCountMinute = 0;
		private long messageThrottleCountSecond = 0;
		/// <summary>
		/// Per connection role: when the last bind was attempted, when the link last showed
		/// traffic, and the sequence number of the outstanding ENQUIRE_LINK, where -1 matches no
		/// response.
		/// </summary>
		private DateTime lastTransmitConnectAttemptTime = DateTime.MinValue;
		private DateTime lastTransmitKeepAliveTime = DateTime.Now;
		private long lastTransmitEnquireLinkSeqNumber = -1;
		private DateTime lastReceiveConnectAttemptTime = DateTime.MinValue;
		private DateTime lastReceiveKeepAliveTime = DateTime.Now;
		private long lastReceiveEnquireLinkSeqNumber = -1;
		private DateTime lastTransceiveConnectAttemptTime = DateTime.MinValue;
		private DateTime lastTransceiveKeepAliveTime = DateTime.Now;
		private long lastTransceiveEnquireLinkSeqNumber = -1;
		/// <summary>
		/// Response wait for a sent part. sendPacketTimeout starts at 120 s, but LoadConfiguration
		/// shortens it to this 60 s when the async window size is 1.
		/// </summary>
		private TimeSpan packetTimeout = new TimeSpan(0, 0, 60);
		private TimeSpan sendPacketTimeout = new TimeSpan(0, 0, 120);
		/// <summary>
		/// Serves both as the pause between bind attempts and as the wait for a bind response.
		/// </summary>
		private TimeSpan connectAttemptTimeout = new TimeSpan(0, 0, 60);
		/// <summary>
		/// Idle time after which an ENQUIRE_LINK is sent; LoadConfiguration replaces it with the
		/// configured keepAliveInterval in seconds.
		/// </summary>
		private TimeSpan keepAliveTimeout = new TimeSpan(0, 0, 55);
		/// <summary>
		/// Wait for an ENQUIRE_LINK_RESP; after it passes, the link is treated as dead and all
		/// connections are closed.
		/// </summary>
		private TimeSpan keepAliveResonseTimeout = new TimeSpan(0, 0, 60);
		/// <summary>
		/// Cumulative number of parts allowed from the start of the minute up to and including each
		/// second, filled by LoadConfiguration.
		/// </summary>
		private int[] throttleCountArray = new int[60];
		/// <summary>
		/// Last known quiet-hour state; CheckPauseResume acts only when the current state differs
		/// from it.
		/// </summary>
		private bool isQuietHour = false;
		private string[] quietHoursList = new string[0];
		/// <summary>
		/// True once any bind has succeeded; CheckPauseResume pushes status updates only while it
		/// is set.
		/// </summary>
		private bool authenticated = false;
		/// <summary>
		/// Parts that are sent, or about to be written, and await a response;
		/// CleanupUnhandledMessageOutList also adds records with sequence number -1 here for a
		/// short time.
		/// </summary>
		private ArrayList pendingMessageOutList = new ArrayList();
		/// <summary>
		/// Quota per period parsed from sendLimit; 0 means no quota and makes UpdateSendLimit
		/// return at once.
		/// </summary>
		private int sendLimitAmount = 0;
		/// <summary>
		/// Parts still allowed in the current period, never below zero, mirrored into
		/// statistics.lastSendLimitCount.
		/// </summary>
		private int currentSendLimit = 0;
		/// <summary>
		/// H, D, W or M for hourly, daily, weekly or monthly quotas, taken from the last character
		/// of sendLimit.
		/// </summary>
		private string sendLimitTimeUnit = "";
		/// <summary>
		/// Period key the remaining quota belongs to; UpdateSendLimit refills the quota when the
		/// key for the current time differs.
		/// </summary>
		private string currentSendLimitTime = "";

		//--------------------------------------------------------------------------------
		public SmppGateway(string gatewayId, Hashtable configuration) : base(gatewayId, "", configuration)
		{
			// The constructor only stores settings, loads saved statistics and opens the part
			// store; connecting and binding happen later, inside Run through StateMachine.
			this.gatewayId = gatewayId;
			this.gatewayName = GetHashtableValue(configuration, "GatewayName", "");
			// moduleName appears in event texts and is the GatewayList value that DisableGateway
			// sends.
			this.moduleName = this.gatewayName;
			// Keeps the raw configuration XML that LoadConfiguration parses at start and on every
			// reload.
			this.Configuration = GetHashtableValue(configuration, "Configuration", "");

			string logFolderPath = GetHashtableValue(configuration, "LogFolderPath", "");
			// The trace log folder is overridden only when a path is given.
			if (logFolderPath != "") { TraceLogFolderPath = logFolderPath; }

			string pluginDataPath = GetHashtableValue(configuration, "pluginDataPath", "");
			// Restores counters, sequence numbers and send-limit state saved by earlier runs; a
			// bad entry leaves the defaults in place.
			LoadStatistics(configuration);

			this.httpCallbacks = new HTTPCallbacks(GlobalOptions.httpCallBacksWebPage, GlobalOptions.httpCallBacksUsePostMethod, GlobalOptions.httpCallBacksUseMinimalClient, GlobalOptions.httpCallBacksTimeout);

			// The part store lives in a folder for each gateway,
			// pluginDataPath/Gateway.<id>/MessageExchange.sqlite; CreateDirectory does nothing
			// when the folder already exists.
			string messageDatabaseLocation = System.IO.Path.Combine(pluginDataPath, "Gateway." + gatewayId);
			System.IO.Directory.CreateDirectory(messageDatabaseLocation);
			messageDatabaseLocation = System.IO.Path.Combine(messageDatabaseLocation, "MessageExchange.sqlite");
			this.messageDatabase = new PartialMessageDatabase(messageDatabaseLocation);
		}

		//--------------------------------------------------------------------------------
		public void Run()
		{
			this.Start();

			try
			{
				// LoadConfiguration logs its own errors, so the loop still starts with whatever
				// settings were parsed before a failure.
				LoadConfiguration();

				UpdateStatus("Status", "Initializing");
				PostEventLog(DateTime.Now, EventInformation, "Smpp gateway \"" + this.moduleName + "\" started.", "");
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Smpp gateway \"" + this.moduleName + "\" started.");
				}
			}
			catch (Exception e)
			{
				PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
			}

			// Marks the gateway ready before any connection is bound; StateMachine replaces this
			// with Initializing as soon as it starts a bind.
			UpdateStatus(true, this.SendEnabled, this.ReceiveEnabled, "Ready to send and receive messages");
			while (!this.Stopping)
			{
				try
				{
					// While the host may hand out messages, the two-minute stale check further
					// down stays clear.
					if (this.AcceptMessageOut)
					{
						this.lastAcceptMessageOut = DateTime.Now;
					}
					HandleMessageListFromHost();

					// Does the connection work of this pass. It can block for up to five seconds
					// when it closes connections, because CloseConnections waits for UNBIND_RESP.
					StateMachine();

					//-- clear statistics --------------------
					if (this.ClearStatistics)
					{
						// Counters are zeroed through PluginData and posted at once; the flag is
						// cleared afterwards so the request is carried out once.
						this.statistics = PluginData.ClearStatistics(this.statistics);
						PostStatistics(PluginData.SetStatisticsToXml(this.statistics));

						this.ClearStatistics = false;
					}

					//-- cleanup messages --------------------
					if (IsTimeout(ref this.lastCleanupTime, new TimeSpan(0, 2, 0)))
					{
						// When AcceptMessageOut has been false for two minutes, no bound link is
						// serving the queue, so the current message and every queued one fail with
						// GatewayStopped. Otherwise, only a current message older than
						// sendActivityTimeout is failed.
						if (IsTimeout(ref this.lastAcceptMessageOut, new TimeSpan(0, 2, 0)))
						{
							CleanupAllMessages();
						}
                        else
                        {
                            CleanupTimedOutMessage();
                        }
                        
                        // Incomplete incoming multipart messages are checked on the same
                        // two-minute interval.
                        CleanupTimedOutMessageInParts();
						this.lastCleanupTime = DateTime.Now;
					}

					//-- handle exit on failed messages condition --------------
					if (this.gatewayConfiguration.gatewayInfo.disableOnFailedMessages > 0 && this.consectutiveFailedMessageCount >= this.gatewayConfiguration.gatewayInfo.disableOnFailedMessages)
					{				
						// A threshold of 0 turns this check off. Once failed parts in a row reach
						// the threshold, a warning is logged and DisableGateway asks the server to
						// disable this gateway.
						string eventString = String.Format("The set limit of {0} consectutive failed message parts reached, gateway will be disabled.", this.consectutiveFailedMessageCount);

						PostEventLog(DateTime.Now, EventWarning, eventString, "");
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, eventString);
						}

						DisableGateway();
					}

					// Database and trace events gathered during this pass are forwarded each time
					// this block completes.
					CheckDatabaseEventLog();
					CheckTracelog();
				}
				catch (Exception e)
				{
					PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
				}

				DateTime nowTime = DateTime.Now;
                // A 10 ms sleep keeps the loop responsive while parts are pending, while an
                // ENQUIRE_LINK answer is awaited on any connection, or when a packet arrived
                // within the last second; otherwise the loop sleeps 250 ms.
                if (PendingMessageOutCount > 0 || transmitState == State.WaitForEnquireLinkResponse || receiveState == State.WaitForEnquireLinkResponse || transceiveState == State.WaitForEnquireLinkResponse || !IsTimeout(ref lastPacketReceived, this.oneSecondTimeout))
				{
					Thread.Sleep(10);
				}
				else
				{
					Thread.Sleep(250);
				}
			}

			//------------------------------------------------------------
			try
			{
				// Shutdown order: the links are unbound and closed first so no more responses
				// arrive, then whatever is still pending is failed, then the gateway is reported
				// as down.
				CloseConnections();
				RemovePendingPackets();
				UpdateStatus(false, false, false, "Initializing");

				//--------------------------------------------------------
				AcceptMessageOut = false;
				// The part store is closed before the final event check and the queue cleanup,
				// which only post results and events.
				this.messageDatabase.Close();
				CheckDatabaseEventLog();
				// Fails messageOut and everything still queued with GatewayStopped, so the host
				// gets a result for each message before the thread ends.
				CleanupAllMessages();
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
				PostEventLog(DateTime.Now, EventInformation, "Smpp gateway \"" + this.moduleName + "\" stopped.", "");
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Smpp gateway \"" + this.moduleName + "\" stopped.");
				}
			}
			catch (Exception e)
			{
				PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
			}

			// Stop is signalled only after the final statistics and events are posted.
			SetStopped();
			UpdateStatus("Status", "Stopped");
		}

		//--------------------------------------------------------------------------------
		private void CleanupAllMessages()
		{
			// Fails the current message, then drains the host queue through GetMessageOut until it
			// returns null. Each message gets a SENDERROR result with isSendAttempt false and is
			// counted as failed. Parts already in pendingMessageOutList are left to the
			// pending-packet cleanup.
			MessageOutResultInfo messageOutResult = null;
			MessageOutInfo messageOutSend = null;

			if (messageOut != null)
			{
				messageOutResult = new MessageOutResultInfo();
				messageOutResult.recordId = messageOut.recordId;
				messageOutResult.statusCode = PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResult.messageType = messageOut.messageType;
				messageOutResult.isSendAttempt = false;

				PostMessageOutResult(messageOutResult);
				this.statistics.failedMessages++;
				// Clearing messageOut also keeps CleanupTimedOutMessage from failing the same
				// message a second time.
				this.messageOut = null;
			}
			messageOutSend = GetMessageOut();
			while (messageOutSend != null)
			{
				messageOutResult = new MessageOutResultInfo();
				messageOutResult.recordId = messageOutSend.recordId;
				messageOutResult.statusCode = PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResult.messageType = messageOutSend.messageType;
				messageOutResult.isSendAttempt = false;

				PostMessageOutResult(messageOutResult);
				this.statistics.failedMessages++;

				messageOutSend = GetMessageOut();
			}
		}

		//--------------------------------------------------------------------------------
		private void CleanupUnhandledMessageOutList()
		{
			// Runs when sending is paused. Every message still in the host queue is moved into
			// pendingMessageOutList with sequence number -1, and every record with -1 is then
			// failed with GatewayPaused and removed. Records of parts already sent keep their
			// sequence numbers and stay to wait for their responses.
			MessageOutResultInfo messageOutResult = null;
			MessageOutInfo messageOutSend = null;
			PendingMessageRecord pendingMessageOutRecord = null;

			//-- cleanup messages that have not been transferred to the pending list -----
			List<PendingMessageRecord> deleteMessageList = new List<PendingMessageRecord>();

			// The drain leaves this.messageOut null when it ends.
			this.messageOut = GetMessageOut();
			while (this.messageOut != null)
			{
				pendingMessageOutRecord = new PendingMessageRecord();
				pendingMessageOutRecord.messageRecord = messageOut;
				this.pendingMessageOutList.Add(pendingMessageOutRecord);

				this.messageOut = GetMessageOut();
			}

			// Records are collected first and removed in a second loop, because removing from an
			// ArrayList while enumerating it throws.
			foreach (PendingMessageRecord record in this.pendingMessageOutList)
			{
				if (record.sequenceNumber == -1)
				{
					deleteMessageList.Add(record);
				}
			}
			foreach (PendingMessageRecord record in deleteMessageList)
			{
				messageOutSend = (MessageOutInfo)record.messageRecord;

				messageOutResult = new MessageOutResultInfo();
				messageOutResult.recordId = messageOutSend.recordId;
				messageOutResult.statusCode = PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayPaused");
				messageOutResult.messageType = messageOutSend.messageType;
				messageOutResult.isSendAttempt = false;

				PostMessageOutResult(messageOutResult);
				this.statistics.failedMessages++;
				this.pendingMessageOutList.Remove(record);
			}
		}

		//--------------------------------------------------------------------------------
		private void CleanupTimedOutMessage()
		{
			// Fails messageOut once sendActivityTimeout has passed since its sendStartTime,
			// posting the result, a failure count and an event. Statistics are posted on every
			// call while a message is current, whether or not it timed out.
			MessageOutResultInfo messageOutResult = null;

			if (messageOut != null)
			{
				if (IsTimeout(ref messageOut.sendStartTime, sendActivityTimeout))
				{
					messageOutResult = new MessageOutResultInfo();
					messageOutResult.recordId = messageOut.recordId;
					messageOutResult.statusCode = PluginThread.STATUSCODE_SENDERROR;
					messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("GSMModemGateway.Error.Timeout");
					messageOutResult.messageType = messageOut.messageType;
					messageOutResult.isSendAttempt = false;

					PostMessageOutResult(messageOutResult);
					messageOut = null;
					// A timeout counts towards the consecutive-failure limit that Run checks.
					this.consectutiveFailedMessageCount++;
					this.statistics.failedMessages++;

					PostEventLog(DateTime.Now, EventError, Resources.GetString("Error.SendTimeout"), "");
				}
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
			}
		}

		//--------------------------------------------------------------------------------
		private void CleanupTimedOutMessageInParts()
		{
			// Asks the part store for at most 50 parts older than smsInPartsTimeout, posts each
			// part as a message of its own, then deletes them by recordId. For example, if 2 parts
			// of a 3-part message arrived over an hour ago, both are posted as two separate
			// messages.
			ArrayList messageList;
			ArrayList removeRecordList = new ArrayList();

			try
			{
				messageList = messageDatabase.GetTimedOutSmsInPartsRecordList(smsInPartsTimeout, 50);
				if (messageList.Count > 0)
				{
					foreach (MessageInInfo messageIn in messageList)
					{
						// Turning combining off keeps HandleMessageIn from storing the part in the
						// database again.
						messageIn.combineMultipartMessages = false;
						HandleMessageIn(messageIn);
						removeRecordList.Add(messageIn.recordId);
					}

					string eventString = string.Format("Timeout on partially received message(s), {0} message parts transferred to the received messages list.", messageList.Count);
					string eventTrace = eventString + "\r\n" + new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true)).ToString();
					PostEventLog(DateTime.Now, EventError, eventString, eventTrace);

					// Deletion happens only after every part was handled; an exception before this
					// point leaves the parts stored for the next sweep.
					if (removeRecordList.Count > 0)
					{
						messageDatabase.RemoveSmsInPartsRecordList(removeRecordList);
					}
				}
			}
			catch (Exception e)
			{
				PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
			}
		}

		//--------------------------------------------------------------------------------
		private void HandleMessageIn(MessageInInfo messageIn)
		{
			// Checks the sender against the whitelist, optionally combines multipart parts through
			// the database, runs the message_in HTTP callback when it is enabled, and posts each
			// resulting message to the host. A callback result of false blocks the message. Each
			// message in the list has its own try, so one failure does not stop the rest.
			bool accept = true;
			ArrayList messageInList;
			ArrayList postedMessageIdList = new ArrayList();

			try
			{
				//-------------------------------------------------------
				accept = true;
				// An empty whitelist accepts every sender.
				if (this.gatewayConfiguration.gatewayInfo.numberWhiteList.Length > 0)
				{
					accept = BlackWhiteList.CheckWhiteList(messageIn.from, this.gatewayConfiguration.gatewayInfo.numberWhiteList);
				}
				if (accept)
				{
					// Parts go to the database only when combining is on and the message has more
					// than one part; single messages skip it.
					if (messageIn.combineMultipartMessages && messageIn.totalMessageParts > 1)
					{
						//-- store partial message parts in database
						//-- returned list contains combined messages and singular message parts
						messageInList = new ArrayList();
						messageInList.Add(messageIn);
						messageInList = messageDatabase.StoreAndCombineMultipartMessageList(messageInList);
					}
					else
					{
						//-- message part are not combined, all message parts are added to the returned list
						messageInList = new ArrayList();
						messageInList.Add(messageIn);
					}

					bool doPost = false;
                    string eventString;

					foreach (MessageInInfo messageInSend in messageInList)
					{
						try
						{
							doPost = true;
							// The callback runs only when both this gateway and the global options
							// enable it and message_in posting is on; its boolean result decides
							// whether the message is posted.
							if (doPost && this.gatewayConfiguration.gatewayInfo.enableHttpCallBacks && GlobalOptions.httpCallbacksEnabled && GlobalOptions.httpCallBacksPostMessageIn)
							{
								doPost = httpCallbacks.SendMessageInCallback(this.moduleName, messageInSend, GlobalOptions.httpCallBacksMessageInResponse, true);
								if (TraceLogEnabled)
								{
									if (messageInSend.httpCallbackInfo != "")
									{
										SaveTraceLogLine(DateTime.Now, TraceLogType.General, messageInSend.httpCallbackInfo);
										SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    query:     " + messageInSend.httpCallbackQuery);
										SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    result:    " + messageInSend.httpCallbackResult);
										SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    action:    " + (doPost ? "message accepted" : "message blocked"));
									}
								}
								// A failed callback is logged as an error; whether the message is
								// still posted follows the doPost value the callback returned.
								if (messageInSend.httpCallbackException != null)
								{
									eventString = String.Format("HTTP callback 'message_in' failed, {0}", (GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked."));
									PostEventLog(DateTime.Now, EventError, eventString, messageInSend.httpCallbackException.ToString());
									if (TraceLogEnabled)
									{
										SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    exception: " + eventString + " " + messageInSend.httpCallbackException.Message);
									}
								}
							}

							if (doPost)
							{
								// Statistics are posted with each message; the caller counts
								// receivedMessages itself.
								PostMessageIn(messageInSend);
                                PostStatistics(PluginData.SetStatisticsToXml(statistics));
							}
                            else
                            {
                                // A blocked message is not posted; its PDU is written to the
                                // receive trace instead.
                                AddTraceLogLine(CommunicationType.Information, string.Format("MessageIn validation failed for SMPP packet(s): {0}", messageInSend.pdu), TraceLogConnection.Receive);                            
                            }
						}
						catch (Exception e)
						{
							PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
                            AddTraceLogLine(CommunicationType.Information, e.Message, TraceLogConnection.Receive);
						}
					}
				}
				else
				{
					// A rejected sender is logged with a unique warning and to the trace, and the
					// message is dropped.
					PostEventLog(DateTime.Now, EventUniqueWarning, string.Format(Resources.GetString("Gateway.InvalidSender"), messageIn.from), "");
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, string.Format(Resources.GetString("Gateway.InvalidSender"), messageIn.from));
				}
			}
			catch (Exception e)
			{
				PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
			}
		}

		//--------------------------------------------------------------------------------
		private void CheckDatabaseEventLog()
		{
			// Forwards events queued by the part store. Its Warning and Error types map to the
			// matching event log levels and any other type maps to information; a null list means
			// nothing is pending.
			ArrayList eventList = messageDatabase.GetEventList();
			if (eventList != null)
			{
				string eventType;

				foreach (PartialMessageDatabase.EventRecord eventRecord in eventList)
				{
					switch (eventRecord.eventType)
					{
						case PartialMessageDatabase.EventType.Warning:
							eventType = EventWarning;
							break;
						case PartialMessageDatabase.EventType.Error:
							eventType = EventError;
							break;
						default:
							eventType = EventInformation;
							break;
					}

					PostEventLog(eventRecord.eventTime, eventType, eventRecord.eventString, eventRecord.eventTrace);
				}
			}
		}

		//--------------------------------------------------------------------------------
		private void LoadConfiguration()
		{
			try
			{
				// Parses the configuration XML and derives the send and receive flags, batch size,
				// keep-alive interval, throttle table, status key, trace setting, send limit,
				// message id prefix, quiet hours and character maps. It runs at start and on every
				// ConfigurationChanged; an exception stops it part-way and leaves the later
				// settings as they were.
				this.gatewayConfiguration = PluginData.GetGatewayConfigurationFromXml(this.Configuration);
				this.SendEnabled = this.gatewayConfiguration.sendEnabled;
				this.ReceiveEnabled = this.gatewayConfiguration.receiveEnabled;

				// ConcurrentCalls starts at the batch size; InitializeSendLimit below may lower it
				// to the remaining quota.
				this.ConcurrentCalls = this.gatewayConfiguration.gatewayInfo.maximumBatchSize;
				// A keepAliveInterval of 0 still sets this value, but StateMachine sends no
				// ENQUIRE_LINK when the interval is 0.
				this.keepAliveTimeout = new TimeSpan(0, 0, this.gatewayConfiguration.gatewayInfo.keepAliveInterval);

				//-- calculate throttle count per second: a 60 second array that distributes the messages over the minute as even as possible
				int i;
				// Entry i is (int)((i + 1) * perMinute / 60). With 120 per minute the step is 2,
				// so seconds 0, 1 and 58 allow 2, 4 and 118 parts. With 30 per minute, second 0
				// allows 0 parts and second 1 allows 1. The last entry is set to the exact minute
				// value so rounding down cannot hold back any of the minute's allowance.
				double calcValue = this.gatewayConfiguration.gatewayInfo.maxMessagesPerMinute / 60d;
				for (i = 0; i <= 58; i++)
				{
                    this.throttleCountArray[i] = (int)(calcValue + (calcValue * i));
				}
				this.throttleCountArray[59] = this.gatewayConfiguration.gatewayInfo.maxMessagesPerMinute;

				// With a window of one part in flight, a response is awaited 60 s instead of 120 s
				// before the part is failed.
				if (this.gatewayConfiguration.gatewayInfo.asyncModeWindowSize == 1)
				{
					this.sendPacketTimeout = this.packetTimeout;
				}

				//-- set "ready" message
				if (this.SendEnabled && this.ReceiveEnabled)
				{
					// These are resource keys; InitializeSendLimit below sets gatewayStatus again.
					this.gatewayStatus = "Status.SendReceiveReady";
				}
				else if (this.SendEnabled)
				{
					this.gatewayStatus = "Status.SendReady";
				}
				else if (this.ReceiveEnabled)
				{
					this.gatewayStatus = "Status.ReceiveReady";
				}

				//-- other settings
				this.TraceLogEnabled = this.gatewayConfiguration.gatewayInfo.logCommunicationToFile;

				// Runs after the batch size is set, because it caps ConcurrentCalls at the
				// remaining quota.
				InitializeSendLimit();

				if (this.gatewayConfiguration.gatewayInfo.useMessageIdPrefix)
				{
					// Ids are then reported as the gateway id, a colon and the server's id.
					this.messageIdPrefix = this.gatewayId + ":";
				}

				// Quiet hours and character maps are parsed last; the maps reach only SMPP codecs
				// built after this point.
				this.quietHoursList = PluginThread.ParseQuietHourList(this.gatewayConfiguration.gatewayInfo.quietHours);
				this.characterSetSendMapping = ParseCharacterMap(this.gatewayConfiguration.gatewayInfo.characterSetSendMapping);
				this.characterSetReceiveMapping = ParseCharacterMap(this.gatewayConfiguration.gatewayInfo.characterSetReceiveMapping);
			}
			catch (Exception e)
			{
				PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
			}
		}

		//--------------------------------------------------------------------------------
		private void LoadStatistics(Hashtable message)
		{
			try
			{
				// A missing or malformed Statistics entry is ignored and the default statistics
				// are kept.
				statistics = PluginData.GetStatisticsFromXml(GetHashtableValue(message, "Statistics", ""));
			}
			catch { }
		}

		//--------------------------------------------------------------------------------
		private void StateMachine()
		{
			// One pass over all connections. It reloads settings if flagged, applies pause, resume
			// and send-limit period changes, and drains and dispatches every received packet on
			// each existing connection. It then sweeps timed-out pending parts every ten seconds
			// and advances the bind and keep-alive state of the connections the configured mode
			// uses. sequenceNumber receives the number of any ENQUIRE_LINK sent in this pass.
			long sequenceNumber = -1;
            // Read before a possible reload and handed to any codec built in this pass.
            string maxValidityPeriod = gatewayConfiguration.gatewayInfo.validityPeriod;
            
			//-- update configuration
			if (this.ConfigurationChanged)
			{
				LoadConfiguration();
			}
			// On a global options change, only the HTTP callback client is updated here.
			if (this.GlobalOptionsChanged)
			{
				//-- update http callbacks
				this.httpCallbacks.ChangeSettings(GlobalOptions.httpCallBacksWebPage, GlobalOptions.httpCallBacksUsePostMethod, GlobalOptions.httpCallBacksUseMinimalClient, GlobalOptions.httpCallBacksTimeout);
			}
            
			//-- pause / resume communication
			CheckPauseResume();

			//-- reset the message send counter
			if (gatewayConfiguration.gatewayInfo.sendLimit.Length > 0)
			{
                // Passing 0 consumes no quota; the call only refills the quota when its hour, day,
                // week or month has rolled over.
                UpdateSendLimit(0);
			}

			//-- handle connections -----------------------
			if (this.transceiveConnection != null)
			{
				// Socket-level events of the connection are logged as errors before its packets
				// are read.
				foreach (IpCommunication.EventLogRecord eventRecord in this.transceiveConnection.GetEventLogList())
				{
					PostEventLog(eventRecord.eventTime, EventError, eventRecord.eventText, eventRecord.eventTrace);
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, eventRecord.eventText);
					}
				}

				// GetSmppPacket hands over the next received packet and GetSmppResponseRecord
				// parses it; the loop ends when no record comes back. Responses and commands go to
				// separate handlers, each inside its own try so one bad packet does not stop the
				// rest.
				SMPP.SmppDeliverRecord smppCommand = transceiveSmpp.GetSmppResponseRecord(this.transceiveConnection.GetSmppPacket());
				while (smppCommand != null)
				{
					try
					{
						if (smppCommand.isResponse)
						{
							HandleResponsePacket(transceiveConnection, smppCommand);
						}
						else
						{
							HandleCommandPacket(transceiveConnection, smppCommand);
						}
					}
					catch (Exception e)
					{
						PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, e.Message);
						}
					}
					smppCommand = transceiveSmpp.GetSmppResponseRecord(this.transceiveConnection.GetSmppPacket());
				}
				// On a disconnect, all connections are closed, not just this one. Their fields
				// become null, so the blocks below skip them in this pass.
				if (this.transceiveConnection.HasDisconnected)
				{
					PostEventLog(DateTime.Now, EventError, Resources.GetString("SMPP.Server.ConnectionClosed"), "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, Resources.GetString("SMPP.Server.ConnectionClosed"));
					}
					CloseConnections();
				}
			}
			// Same handling for the transmitter connection, with Tx in the trace lines.
			if (this.transmitConnection != null)
			{
				foreach (IpCommunication.EventLogRecord eventRecord in this.transmitConnection.GetEventLogList())
				{
					PostEventLog(eventRecord.eventTime, EventError, eventRecord.eventText, eventRecord.eventTrace);
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Tx", eventRecord.eventText);
					}
				}

				SMPP.SmppDeliverRecord smppCommand = transmitSmpp.GetSmppResponseRecord(this.transmitConnection.GetSmppPacket());
				while (smppCommand != null)
				{
					try
					{
						if (smppCommand.isResponse)
						{
							HandleResponsePacket(this.transmitConnection, smppCommand);
						}
						else
						{
							HandleCommandPacket(this.transmitConnection, smppCommand);
						}
					}
					catch (Exception e)
					{
						PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Tx", e.Message);
						}
					}

					smppCommand = transmitSmpp.GetSmppResponseRecord(this.transmitConnection.GetSmppPacket());
				}
				if (this.transmitConnection.HasDisconnected)
				{
					PostEventLog(DateTime.Now, EventError, Resources.GetString("SMPP.Server.ConnectionClosed"), "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Tx", Resources.GetString("SMPP.Server.ConnectionClosed"));
					}
					CloseConnections();
				}
			}
			// Same handling for the receiver connection, with Rx on some of the trace lines.
			if (this.receiveConnection != null)
			{
				foreach (IpCommunication.EventLogRecord eventRecord in this.receiveConnection.GetEventLogList())
				{
					PostEventLog(eventRecord.eventTime, EventError, eventRecord.eventText, eventRecord.eventTrace);
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Rx", eventRecord.eventText);
					}
				}

				SMPP.SmppDeliverRecord smppCommand = receiveSmpp.GetSmppResponseRecord(this.receiveConnection.GetSmppPacket());
				while (smppCommand != null)
				{
					try
					{
						if (smppCommand.isResponse)
						{
							HandleResponsePacket(receiveConnection, smppCommand);
						}
						else
						{
							HandleCommandPacket(receiveConnection, smppCommand);
						}
					}
					catch (Exception e)
					{
						PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Rx", e.Message);
						}
					}

					smppCommand = receiveSmpp.GetSmppResponseRecord(this.receiveConnection.GetSmppPacket());
				}
				if (this.receiveConnection.HasDisconnected)
				{
					PostEventLog(DateTime.Now, EventError, Resources.GetString("SMPP.Server.ConnectionClosed"), "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, Resources.GetString("SMPP.Server.ConnectionClosed"));
					}
					CloseConnections();
				}
			}

			//-- handle packet timeout --------------------
			if (IsTimeout(ref lastTenSecondsCleanupTime, new TimeSpan(0, 0, 10)))
			{
				// A part left unanswered past sendPacketTimeout is failed, and the missing reply
				// is taken as a dead link: all connections are closed and bound again later.
				if (RemoveTimeoutPackets())
				{
					PostEventLog(DateTime.Now, EventError, Resources.GetString("SMPP.Server.NoResponse"), "");
					// The trace label follows the first connection that exists, the transmitter
					// before the receiver.
					if (this.transmitConnection != null)
					{
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Tx", Resources.GetString("SMPP.Server.NoResponse"));
						}
					}
					else if (this.receiveConnection != null)
					{
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Rx", Resources.GetString("SMPP.Server.NoResponse"));
						}
					}
					else
					{
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, Resources.GetString("SMPP.Server.NoResponse"));
						}
					}
					CloseConnections();
				}
				lastTenSecondsCleanupTime = DateTime.Now;
			}
			// A transceiver bind is used only with SMPP 3.4. In every other case, the transmitter
			// and receiver are bound separately, as far as sending and receiving are enabled.
			if (this.gatewayConfiguration.gatewayInfo.transceiverMode && this.gatewayConfiguration.gatewayInfo.smsProtocol == PluginData.SmsProtocol.SMPP34)
			{
				try
				{
					// Each role moves from Idle to WaitForBindResponse to Authenticated, and
					// between Authenticated and WaitForEnquireLinkResponse while the link is
					// probed. CloseConnections returns every role to Idle, where a new bind is
					// tried once connectAttemptTimeout has passed since the last attempt.
					if (this.transceiveState == State.Idle && IsTimeout(ref this.lastTransceiveConnectAttemptTime, this.connectAttemptTimeout))
					{
						//-- try again to bind transceiver connection ------------------------
						this.lastTransceiveConnectAttemptTime = DateTime.Now;
						// Sending stays off until HandleResponsePacket sees a successful bind
						// response.
						this.AcceptMessageOut = false;
						this.authenticated = false;
						UpdateStatus(false, this.SendEnabled, this.ReceiveEnabled, Resources.GetString("Status.Initializing"));

						if (this.transceiveConnection == null)
						{
							this.transceiveConnection = new IpCommunication();
						}
						if (this.transceiveSmpp == null)
						{
                            // The codec is built once for each connection lifetime and continues
                            // from the sequence number saved in statistics when the previous codec
                            // was dropped.
                            this.transceiveSmpp = new SMPP(SMPP.SMPPVersion.SMPP34,
                                                            this.gatewayConfiguration.gatewayInfo.defaultTextEncodingSend,
                                                            this.characterSetSendMapping,
                                                            this.gatewayConfiguration.gatewayInfo.defaultTextEncodingSendDcs,
                                                            this.gatewayConfiguration.gatewayInfo.defaultTextEncodingReceive,
                                                            this.characterSetReceiveMapping,
                                                            this.gatewayConfiguration.gatewayInfo.defaultDataEncoding,
                                                            this.gatewayConfiguration.gatewayInfo.maxShortCodeLength,
                                                            this.statistics.lastTransceiveSequenceNumber,
                                                            maxValidityPeriod,
                                                            gatewayConfiguration.gatewayInfo.use16BitConcatenationId,
                                                            gatewayConfiguration.gatewayInfo.concatenationIdMinimum,
                                                            gatewayConfiguration.gatewayInfo.concatenationIdMaximum);
						}

						//-- connect and BIND --------------
						this.transceiveConnection.OpenPort(this.gatewayConfiguration.gatewayInfo.host + ":" + this.gatewayConfiguration.gatewayInfo.port.ToString() , this.gatewayConfiguration.gatewayInfo.useTls);
						// The bind is sent only if the port opened, but the state moves on either
						// way; a failed open is therefore retried after the bind wait times out
						// and closes everything.
						if (this.transceiveConnection.IsPortOpen)
						{
							this.transceiveConnection.SendPacket(this.transceiveSmpp.GetBindTransceivePacket(this.gatewayConfiguration.gatewayInfo.userName, this.gatewayConfiguration.gatewayInfo.password, this.gatewayConfiguration.gatewayInfo.systemType, this.gatewayConfiguration.gatewayInfo.bindTon, this.gatewayConfiguration.gatewayInfo.bindNpi, this.gatewayConfiguration.gatewayInfo.addressRange));
						}
						this.transceiveState = State.WaitForBindResponse;
					}
					else if (this.transceiveState == State.WaitForBindResponse)
					{
						//-- timeout cleanup ------------------------
						if (IsTimeout(ref this.lastTransceiveConnectAttemptTime, this.connectAttemptTimeout))
						{
							// No bind response arrived within connectAttemptTimeout of the
							// attempt.
							PostEventLog(DateTime.Now, EventError, Resources.GetString("SMPP.BindTransceiver.NoResponse"), "");
							if (TraceLogEnabled)
							{
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, Resources.GetString("SMPP.BindTransceiver.NoResponse"));
							}
							CloseConnections();
						}
					}
					else if (this.transceiveState == State.Authenticated)
					{
						//-- send the message from send queue ---
						HandleMessageOutState();

						//-- send ENQUIRE_LINK --------------------
						if (this.gatewayConfiguration.gatewayInfo.keepAliveInterval > 0 && IsTimeout(ref this.lastTransceiveKeepAliveTime, this.keepAliveTimeout))
						{
							// ENQUIRE_LINK goes out only when keepAliveInterval is above 0 and
							// keepAliveTimeout has passed since the last traffic, because any
							// packet from the server refreshes the keep-alive time. While the
							// state is WaitForEnquireLinkResponse, HandleMessageOutState is not
							// called, so sending halts until the matching response arrives.
							this.transceiveConnection.SendPacket(this.transceiveSmpp.GetEnquireLinkPacket(ref sequenceNumber));
							this.lastTransceiveKeepAliveTime = DateTime.Now;
							this.transceiveState = State.WaitForEnquireLinkResponse;
							// Saved so HandleResponsePacket can match the ENQUIRE_LINK_RESP; no
							// other response ends the wait.
							this.lastTransceiveEnquireLinkSeqNumber = sequenceNumber;
						}
					}
					else if (this.transceiveState == State.WaitForEnquireLinkResponse)
					{
						//-- ENQUIRE_LINK_RESP timeout cleanup ----
						if (IsTimeout(ref this.lastTransceiveKeepAliveTime, this.keepAliveResonseTimeout))
						{
							// No matching ENQUIRE_LINK_RESP arrived within
							// keepAliveResonseTimeout, so the link counts as dead.
							PostEventLog(DateTime.Now, EventError, Resources.GetString("SMPP_ENQUIRELINK_TIMEOUT"), "");
							if (TraceLogEnabled)
							{
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, Resources.GetString("SMPP_ENQUIRELINK_TIMEOUT"));
							}
							CloseConnections();
						}
					}
				}
				catch (Exception e)
				{
					PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, e.Message);
					}
				}
			}
			else
			{
				if (this.SendEnabled)
				{
					try
					{
						if (this.transmitState == State.Idle && IsTimeout(ref this.lastTransmitConnectAttemptTime, this.connectAttemptTimeout))
						{
							//-- try again to bind transmitter connection ------------------------
							this.lastTransmitConnectAttemptTime = DateTime.Now;
							this.AcceptMessageOut = false;
							this.authenticated = false;
							UpdateStatus(false, this.SendEnabled, this.ReceiveEnabled, Resources.GetString("Status.Initializing"));

							if (this.transmitConnection == null)
							{
								this.transmitConnection = new IpCommunication();
							}
							// SMPP33 is chosen only when it is configured; any other protocol
							// setting uses SMPP 3.4.
							SMPP.SMPPVersion smppVersion = gatewayConfiguration.gatewayInfo.smsProtocol == PluginData.SmsProtocol.SMPP33 ? SMPP.SMPPVersion.SMPP33 : SMPP.SMPPVersion.SMPP34;                                                        
							if (this.transmitSmpp == null)
							{
                                this.transmitSmpp = new SMPP(smppVersion,
                                                             this.gatewayConfiguration.gatewayInfo.defaultTextEncodingSend,
                                                             this.characterSetSendMapping,
                                                             this.gatewayConfiguration.gatewayInfo.defaultTextEncodingSendDcs,
                                                             this.gatewayConfiguration.gatewayInfo.defaultTextEncodingReceive,
                                                             this.characterSetReceiveMapping,
                                                             this.gatewayConfiguration.gatewayInfo.defaultDataEncoding,
                                                             this.gatewayConfiguration.gatewayInfo.maxShortCodeLength,
                                                             this.statistics.lastTransmitSequenceNumber,
                                                             maxValidityPeriod,
                                                             gatewayConfiguration.gatewayInfo.use16BitConcatenationId,
                                                             gatewayConfiguration.gatewayInfo.concatenationIdMinimum,
                                                             gatewayConfiguration.gatewayInfo.concatenationIdMaximum);
							}
							
							//-- connect and BIND --------------
							this.transmitConnection.OpenPort(this.gatewayConfiguration.gatewayInfo.host + ":" + this.gatewayConfiguration.gatewayInfo.port.ToString(), this.gatewayConfiguration.gatewayInfo.useTls);
							if (this.transmitConnection.IsPortOpen)
							{
								// Unlike the transceiver and receiver binds, the transmitter bind
								// carries no address range.
								this.transmitConnection.SendPacket(this.transmitSmpp.GetBindTransmitPacket(this.gatewayConfiguration.gatewayInfo.userName, this.gatewayConfiguration.gatewayInfo.password, this.gatewayConfiguration.gatewayInfo.systemType, this.gatewayConfiguration.gatewayInfo.bindTon, this.gatewayConfiguration.gatewayInfo.bindNpi));
							}
							this.transmitState = State.WaitForBindResponse;
						}
						else if (this.transmitState == State.WaitForBindResponse)
						{
							//-- timeout cleanup ------------------------
							if (IsTimeout(ref this.lastTransmitConnectAttemptTime, this.connectAttemptTimeout))
							{
								PostEventLog(DateTime.Now, EventError, Resources.GetString("SMPP.BindTransmitter.NoResponse"), "");
								if (TraceLogEnabled)
								{
									SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Tx", Resources.GetString("SMPP.BindTransmitter.NoResponse"));
								}
								CloseConnections();
							}
						}
						else if (this.transmitState == State.Authenticated)
						{
							//-- send the message from send queue ---
							HandleMessageOutState();

							//-- send ENQUIRE_LINK --------------------
							if (this.gatewayConfiguration.gatewayInfo.keepAliveInterval > 0 && IsTimeout(ref this.lastTransmitKeepAliveTime, this.keepAliveTimeout))
							{
								// Same keep-alive as for the transceiver: sending on this
								// connection halts while the answer is awaited.
								this.transmitConnection.SendPacket(this.transmitSmpp.GetEnquireLinkPacket(ref sequenceNumber));
								this.lastTransmitKeepAliveTime = DateTime.Now;
								this.transmitState = State.WaitForEnquireLinkResponse;
								this.lastTransmitEnquireLinkSeqNumber = sequenceNumber;
							}
						}
						else if (this.transmitState == State.WaitForEnquireLinkResponse)
						{
							//-- ENQUIRE_LINK_RESP timeout cleanup ----
							if (IsTimeout(ref this.lastTransmitKeepAliveTime, this.keepAliveResonseTimeout))
							{
								PostEventLog(DateTime.Now, EventError, Resources.GetString("SMPP_ENQUIRELINK_TIMEOUT"), "");
								if (TraceLogEnabled)
								{
									SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Tx", Resources.GetString("SMPP_ENQUIRELINK_TIMEOUT"));
								}
								CloseConnections();
							}
						}
					}
					catch (Exception e)
					{
						PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Tx", e.Message);
						}
					}
				}

				if (this.ReceiveEnabled)
				{
					try
					{
						if (this.receiveState == State.Idle && IsTimeout(ref this.lastReceiveConnectAttemptTime, this.connectAttemptTimeout))
						{
							//-- try again to bind receiver connection ------------------------
							this.lastReceiveConnectAttemptTime = DateTime.Now;
							// A receiver bind leaves AcceptMessageOut alone; sending is opened
							// only by a transmitter or transceiver bind.
							this.authenticated = false;
							UpdateStatus(false, this.SendEnabled, this.ReceiveEnabled, Resources.GetString("Status.Initializing"));

							if (this.receiveConnection == null)
							{
								this.receiveConnection = new IpCommunication();
							}

							SMPP.SMPPVersion smppVersion = gatewayConfiguration.gatewayInfo.smsProtocol == PluginData.SmsProtocol.SMPP33 ? SMPP.SMPPVersion.SMPP33 : SMPP.SMPPVersion.SMPP34;                                                        
                            if (this.receiveSmpp == null)
							{
                                this.receiveSmpp = new SMPP(smppVersion,
                                                             this.gatewayConfiguration.gatewayInfo.defaultTextEncodingSend,
                                                             this.characterSetSendMapping,
                                                             this.gatewayConfiguration.gatewayInfo.defaultTextEncodingSendDcs,
                                                             this.gatewayConfiguration.gatewayInfo.defaultTextEncodingReceive,
                                                             this.characterSetReceiveMapping,
                                                             this.gatewayConfiguration.gatewayInfo.defaultDataEncoding,
                                                             this.gatewayConfiguration.gatewayInfo.maxShortCodeLength,
                                                             this.statistics.lastReceiveSequenceNumber,
                                                             maxValidityPeriod,
                                                             gatewayConfiguration.gatewayInfo.use16BitConcatenationId,
                                                             gatewayConfiguration.gatewayInfo.concatenationIdMinimum,
                                                             gatewayConfiguration.gatewayInfo.concatenationIdMaximum);
							}

							//-- connect and BIND --------------
							this.receiveConnection.OpenPort(this.gatewayConfiguration.gatewayInfo.host + ":" + this.gatewayConfiguration.gatewayInfo.port.ToString() , this.gatewayConfiguration.gatewayInfo.useTls);
							if (this.receiveConnection.IsPortOpen)
							{
								this.receiveConnection.SendPacket(this.receiveSmpp.GetBindReceivePacket(this.gatewayConfiguration.gatewayInfo.userName, this.gatewayConfiguration.gatewayInfo.password, this.gatewayConfiguration.gatewayInfo.systemType, this.gatewayConfiguration.gatewayInfo.bindTon, this.gatewayConfiguration.gatewayInfo.bindNpi, this.gatewayConfiguration.gatewayInfo.addressRange));
							}
							this.receiveState = State.WaitForBindResponse;
						}
						else if (this.receiveState == State.WaitForBindResponse)
						{
							//-- timeout cleanup ------------------------
							if (IsTimeout(ref this.lastReceiveConnectAttemptTime, this.connectAttemptTimeout))
							{
								PostEventLog(DateTime.Now, EventError, Resources.GetString("SMPP.BindReceiver.NoResponse"), "");
								if (TraceLogEnabled)
								{
									SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Rx", Resources.GetString("SMPP.BindReceiver.NoResponse"));
								}
								CloseConnections();
							}
						}
						else if (this.receiveState == State.Authenticated)
						{
							//-- send ENQUIRE_LINK --------------------
							if (this.gatewayConfiguration.gatewayInfo.keepAliveInterval > 0 && IsTimeout(ref this.lastReceiveKeepAliveTime, this.keepAliveTimeout))
							{
								// The receiver only keeps its link alive here; deliveries on it
								// arrive through HandleCommandPacket.
								this.receiveConnection.SendPacket(this.receiveSmpp.GetEnquireLinkPacket(ref sequenceNumber));
								this.lastReceiveKeepAliveTime = DateTime.Now;
								this.receiveState = State.WaitForEnquireLinkResponse;
								this.lastReceiveEnquireLinkSeqNumber = sequenceNumber;
							}
						}
						else if (this.receiveState == State.WaitForEnquireLinkResponse)
						{
							//-- ENQUIRE_LINK_RESP timeout cleanup ----
							if (IsTimeout(ref this.lastReceiveKeepAliveTime, this.keepAliveResonseTimeout))
							{
								PostEventLog(DateTime.Now, EventError, Resources.GetString("SMPP_ENQUIRELINK_TIMEOUT"), "");
								if (TraceLogEnabled)
								{
									SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Rx", Resources.GetString("SMPP_ENQUIRELINK_TIMEOUT"));
								}
								CloseConnections();
							}
						}
					}
					catch (Exception e)
					{
						PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Rx", e.Message);
						}
					}
				}
			}
		}

		//--------------------------------------------------------------------------------
		private void CheckPauseResume()
		{
			// Turns quiet-hour transitions into PauseSending or ResumeSending requests and carries
			// out any pending request in the same call. isQuietHourChanged keeps the generic
			// paused or resumed event from being logged next to the quiet-hour event.
			bool isQuietHourChanged = false;

			//-- check quiet hours ------
			if (PluginThread.IsQuietHour(this.quietHoursList) != this.isQuietHour)
			{
				// Flipping the stored state makes each transition act once; later calls see no
				// difference until the hour ends.
				this.isQuietHour = !this.isQuietHour;
				if (this.isQuietHour)
				{
					this.PauseSending = true;
					PostEventLog(DateTime.Now, EventWarning, "Quiet hours started, sending messages paused", "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Quiet hours started, sending messages paused");
					}
				}
				if (!this.isQuietHour)
				{
					this.ResumeSending = true;
					PostEventLog(DateTime.Now, EventWarning, "Quiet hours ended, sending messages resumed", "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Quiet hours ended, sending messages resumed");
					}
				}
	
				isQuietHourChanged = true;
			}

			//-- pause / resume send -----
			if (this.PauseSending)
			{
				// Zero ConcurrentCalls is passed on through UpdateMessageOutCapacity; messages
				// already taken from the queue are failed below by CleanupUnhandledMessageOutList.
				this.ConcurrentCalls = 0;

				UpdateMessageOutCapacity();
				
				if (this.SendEnabled && this.ReceiveEnabled)
				{
					this.gatewayStatus = Resources.GetString("Status.SendPausedReceiveReady");
				}
				else if (this.SendEnabled)
				{
					this.gatewayStatus = Resources.GetString("Status.SendPaused");
				}
				else if (this.ReceiveEnabled)
				{
					this.gatewayStatus = Resources.GetString("Status.ReceiveReady");
				}
				// Status is pushed only while a bind is active, so a pause before binding does not
				// show the gateway as online.
				if (this.authenticated)
				{
					UpdateStatus(true, this.SendEnabled, this.ReceiveEnabled, this.gatewayStatus);
				}

				CleanupUnhandledMessageOutList();
				
				if (!isQuietHourChanged)
				{
					PostEventLog(DateTime.Now, EventWarning, "Sending messages paused", "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Sending messages paused");
					}
				}

				this.PauseSending = false;
			}
			if (this.ResumeSending)
			{
				// Resuming restores the full batch size when there is no quota, and otherwise the
				// remaining quota as it stands. With 40 parts left and a batch size of 100,
				// ConcurrentCalls becomes 40. With 400 left it becomes 400, because no batch-size
				// cap is applied here.
				if (this.sendLimitAmount == 0)
				{
					this.ConcurrentCalls = this.gatewayConfiguration.gatewayInfo.maximumBatchSize;
					UpdateMessageOutCapacity();
				}
				else
				{
					this.ConcurrentCalls = this.currentSendLimit;
					UpdateMessageOutCapacity();
				}

				if (this.SendEnabled && this.ReceiveEnabled)
				{
					this.gatewayStatus = Resources.GetString("Status.SendReceiveReady");
				}
				else if (this.SendEnabled)
				{
					this.gatewayStatus = Resources.GetString("Status.SendReady");
				}
				else if (this.ReceiveEnabled)
				{
					this.gatewayStatus = Resources.GetString("Status.ReceiveReady");
				}
				if (this.authenticated)
				{
					UpdateStatus(true, this.SendEnabled, this.ReceiveEnabled, this.gatewayStatus);
				}

				if (!isQuietHourChanged)
				{
					PostEventLog(DateTime.Now, EventWarning, "Sending messages resumed", "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Sending messages resumed");
					}
				}

				this.ResumeSending = false;
			}
		}

		//--------------------------------------------------------------------------------
		private void HandleMessageOutState()
		{
			// Sends queued messages on the transceiver connection, or on the transmitter
			// connection when there is no transceiver. Each call runs at most 10 cycles: a cycle
			// fetches and encodes a message when no PDUs remain, then writes one PDU. The call
			// stops when a throttle limit is hit, the async window is full, or no message is
			// current.
			int i;
			IpCommunication connection = this.transceiveConnection;
			SMPP.Pdu pdu;
			string smppPdu;
			PendingMessageRecord pendingMessageRecord;
			MessageOutResultInfo messageOutResult;
			bool isValidTo = true;
			bool throttleReached = false;
			int cycleCount = 0;
			DateTime timeNow = DateTime.Now;
			int throttleSecond = 0;

			if (this.transceiveConnection != null) { connection = this.transceiveConnection; }
			else {  connection = this.transmitConnection; }
			
			cycleCount = 0;
			//-- determine the allowed messages per second -------
			//-- allowed messages = MaxMessagesPerSecond or MaxMessagesPerMinute / 60 ---
			if (this.lastMinute != timeNow.Minute)
			{
				// A new clock minute restarts the minute counter, which is compared with the
				// cumulative table entry for the current second.
				this.lastMinute = timeNow.Minute;
				this.messageThrottleCountMinute = 0;
			}
			throttleSecond = timeNow.Second;

			// With 120 per minute and 22 parts already sent this minute, second 10 allows (int)(2
			// + 2 * 10) = 22, so nothing more goes out until second 11.
			if (this.messageThrottleCountMinute >= this.throttleCountArray[throttleSecond])
			{
				throttleReached = true;
			}
			// The per-second cap applies only when maxMessagesPerSecond is above 0, in addition to
			// the minute table.
			if (this.gatewayConfiguration.gatewayInfo.maxMessagesPerSecond > 0)
			{
				int newSecond = timeNow.Second;
				if (this.lastSecond != newSecond)
				{
					this.lastSecond = newSecond;
					this.messageThrottleCountSecond = 0;
				}
				if (this.messageThrottleCountSecond >= this.gatewayConfiguration.gatewayInfo.maxMessagesPerSecond)
				{
					throttleReached = true;
				}
			}

            // Every part of an encoded message is added to pendingMessageOutList before it is
            // written, so subtracting the unsent PDUs leaves the parts that actually await a
            // response. A 3-part message just encoded gives 3 - 3 = 0; after one PDU is written it
            // gives 3 - 2 = 1.
            int pendingOutCount = this.pendingMessageOutList.Count - (this.pduList == null ? 0 : this.pduList.Count);            
			while (!throttleReached && cycleCount++ < 10 && pendingOutCount < this.gatewayConfiguration.gatewayInfo.asyncModeWindowSize)
			{
				//-- get a message out from the queue --------------
				if (this.pduList == null)
				{
					// A new message is taken only when every PDU of the previous one has been
					// written.
					messageOut = GetMessageOut();
					if (messageOut != null)
					{
						try
						{
							//------------------------------------------
							messageOut.to = GetToAddressFromTemplate(this.gatewayConfiguration.gatewayInfo.numberTemplate, messageOut.to);
							// A destination that is empty after the number template is applied
							// fails the message through the catch below.
							if (messageOut.to.Trim() == "")
							{
								throw new Exception("The destination address is empty.");
							}

							//-- determine the from address ---------------
							if (!this.gatewayConfiguration.gatewayInfo.overrideDefaultFrom || messageOut.from == "")
							{
								// The default sender is used unless overriding is allowed and a
								// sender was given. With an approved list, the given sender must
								// match an entry after '+' signs are trimmed from both ends of
								// both strings and case is ignored; otherwise the default is used.
								messageOut.from = this.gatewayConfiguration.gatewayInfo.defaultFrom;
							}
							else if (this.gatewayConfiguration.gatewayInfo.approvedFromList.Length > 0)
							{
								isValidTo = false;
								foreach (string approvedFrom in this.gatewayConfiguration.gatewayInfo.approvedFromList)
								{
									string compareFrom = messageOut.from.Trim(new char[] { '+' }).ToUpperInvariant();
									if (compareFrom == approvedFrom.Trim(new char[] { '+' }).ToUpperInvariant())
									{
										isValidTo = true;
										break;
									}
								}
								if (!isValidTo)
								{
									messageOut.from = this.gatewayConfiguration.gatewayInfo.defaultFrom;
								}
							}
							// The source address template is applied last, to whichever sender was
							// chosen.
							messageOut.from = GetToAddressFromTemplate(this.gatewayConfiguration.gatewayInfo.sourceAddressTemplate, messageOut.from);

							//-- build PDU list ----------------------------
                            this.pduList = MakePduList(messageOut, this.gatewayConfiguration.gatewayInfo);

							//-- check and update send limit
							if (gatewayConfiguration.gatewayInfo.sendLimit.Length > 0 && IsSendLimitReached(pduList.Count))
							{
								// There are too few parts left for the whole message. The parts
								// are still deducted, which drives the remaining quota to 0 and
								// pauses sending, and the message fails. With 2 parts left and a
								// 3-part message, 2 - 3 is clamped to 0.
								UpdateSendLimit(pduList.Count);
								pduList = null;
								throw new Exception("Send limit reached: " + gatewayConfiguration.gatewayInfo.sendLimit);
							}

							if (this.pduList != null && this.pduList.Count > 0)
							{
								smppPdu = "";
								// messageParts holds the part count as text for the result.
								messageOut.messageParts = this.pduList.Count.ToString();
								for (i = 0; i < this.pduList.Count; i++)
								{
									pdu = (SMPP.Pdu)this.pduList[i];

									if (smppPdu != "")
									{
										smppPdu += ",";
									}
									// Each PDU's hex is appended, so the string of part i holds
									// parts 1 to i.
									smppPdu += BitConverter.ToString(pdu.packet).Replace("-" , "");
									pdu.pduListString = smppPdu;
									//-- store with the last message part the messageOut info -------------
									pendingMessageRecord = new PendingMessageRecord();
									pendingMessageRecord.sequenceNumber = pdu.sequenceNumber;
									pendingMessageRecord.packet = pdu.pduListString;
									pendingMessageRecord.sendTime = DateTime.Now;

                                    // Only the last part carries the message. Its response posts
                                    // the result, while the responses of earlier parts only update
                                    // counters.
                                    if (i == (pduList.Count - 1))
									{
										pendingMessageRecord.messageRecord = this.messageOut;
								    }

									// When submit responses are ignored, success is posted at once
									// with a random GUID as message id, and nothing goes into the
									// pending list. messageOut is then null, so the loop returns
									// after each written PDU and the remaining PDUs go out on
									// later calls.
									if (this.gatewayConfiguration.gatewayInfo.ignoreSubmitResponse)
									{
										if (pendingMessageRecord.messageRecord != null)
										{
											messageOutResult = new MessageOutResultInfo();
											messageOutResult.recordId = ((MessageOutInfo)pendingMessageRecord.messageRecord).recordId;
											messageOutResult.message = ((MessageOutInfo)pendingMessageRecord.messageRecord).message;
											messageOutResult.messageType = ((MessageOutInfo)pendingMessageRecord.messageRecord).messageType;
											messageOutResult.messageParts = ((MessageOutInfo)pendingMessageRecord.messageRecord).messageParts;
											messageOutResult.pdu = pendingMessageRecord.packet;
											messageOutResult.statusCode = PluginThread.STATUSCODE_SENDSUCCESS;
											messageOutResult.statusText = Resources.GetString("SMPP.StatusText.Success");
											messageOutResult.messageId = this.messageIdPrefix + Guid.NewGuid().ToString();
											
											PostMessageOutResult(messageOutResult);
											this.messageOut = null;
											this.consectutiveFailedMessageCount = 0;
											this.statistics.sentMessages++;
										}
									}
									else
									{
										// The record is added before the PDU is written, which is
										// why the window count subtracts the unsent PDUs.
										pendingMessageOutList.Add(pendingMessageRecord);
									}
								}
							}
						}
						catch (Exception e)
						{
							// Any failure while building the message posts a SENDERROR result and
							// counts towards the consecutive-failure limit.
							messageOutResult = new MessageOutResultInfo();
							messageOutResult.recordId = messageOut.recordId;
							messageOutResult.message = messageOut.message;
							messageOutResult.statusCode = PluginThread.STATUSCODE_SENDERROR;
							messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + e.Message;
							messageOutResult.messageType = messageOut.messageType;

							PostMessageOutResult(messageOutResult);
							this.messageOut = null;
							this.consectutiveFailedMessageCount++;
							this.statistics.failedMessages++;
							PostStatistics(PluginData.SetStatisticsToXml(statistics));

							PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
						}
					}
				}

				//-- transmit PDU list -------------------------
				if (this.pduList != null)
				{
					// One PDU is written per cycle; each part consumes one unit of send quota and
					// one unit of both throttle counters.
					pdu = (SMPP.Pdu)this.pduList[0];
					connection.SendPacket(pdu.packet);
					UpdateSendLimit(1);					
					this.messageThrottleCountMinute++;
					this.messageThrottleCountSecond++;

					this.pduList.RemoveAt(0);
					if (this.pduList.Count == 0)
					{
						this.pduList = null;
					}
				}
			
				// No current message means the queue was empty, the message failed, or its result
				// was already posted, so the call ends.
				if (this.messageOut == null)
				{
					return;
				}


				//-- determine the allowed messages per second -----
				if (this.messageThrottleCountMinute >= this.throttleCountArray[throttleSecond])
				{
					throttleReached = true;
				}
				if (this.gatewayConfiguration.gatewayInfo.maxMessagesPerSecond > 0 && this.messageThrottleCountSecond >= this.gatewayConfiguration.gatewayInfo.maxMessagesPerSecond)
				{
					throttleReached = true;
				}
                pendingOutCount = this.pendingMessageOutList.Count - (this.pduList == null ? 0 : this.pduList.Count);
			}
		}


		//--------------------------------------------------------------------------------
		private void HandleCommandPacket(IpCommunication connection, SMPP.SmppDeliverRecord smppCommand)
		{
			// Answers commands from the server. DELIVER_SM, DATA_SM and SUBMIT_SM become either
			// incoming messages or receipt updates, ENQUIRE_LINK is answered, and any other
			// command gets a GENERIC_NACK. Each delivery is acknowledged, whether or not it was
			// posted.
			MessageInInfo messageIn;
			MessageOutResultInfo messageOutResult;
			// Replies are built with the codec of the connection the packet came in on.
			SMPP smpp = this.transmitSmpp;
			string messageId = "";
			long sequenceNumber = 0;

            lastPacketReceived = DateTime.Now;
			if (connection == transmitConnection)
			{
				smpp = this.transmitSmpp;
			}
			else if (connection == receiveConnection)
			{
				smpp = this.receiveSmpp;
			}
			else
			{
				smpp = this.transceiveSmpp;
			}

			if (smppCommand != null)
			{
				try
				{
					//-- a DELIVER_SM received ---------------------------------
					if (smppCommand.commandId == SMPP.DELIVER_SM || smppCommand.commandId == SMPP.SUBMIT_SM || smppCommand.commandId == SMPP.DATA_SM)
					{
						// A delivery that is not a receipt is an incoming message; with receiving
						// off it is still acknowledged below but not posted.
						if (!smppCommand.isReceipt)
						{
							if (this.ReceiveEnabled)
							{
								//-- convert it into a MessageInInfo record --------
								messageIn = new MessageInInfo();
								messageIn.from = smppCommand.sourceAddress;
								messageIn.to = smppCommand.destinationAddress;
								messageIn.pdu = smppCommand.packet;
								messageIn.message = smppCommand.message;
								messageIn.messageType = smppCommand.messageType;
								messageIn.receiveTime = DateTime.Now;

								// The id is the prefix, the source address, a colon and the
								// concatenation reference, so all parts of one long message share
								// it.
								messageId = this.messageIdPrefix + smppCommand.sourceAddress + ":" + smppCommand.concatMessageReference;
								messageIn.messageId = messageId;
								messageIn.messagePart = smppCommand.concatMessagePart;
								messageIn.totalMessageParts = smppCommand.concatTotalMessageParts;
								// HandleAsSmppMessage keeps the decoded text but never combines
								// parts. Binary and SMPP_PDU replace the content with the binary
								// data or the raw packet and present it as a single part.
								if (this.gatewayConfiguration.gatewayInfo.messageInHandling == PluginData.MessageInHandlingType.HandleAsSmppMessage)
								{
									messageIn.combineMultipartMessages = false;
								}
								else if (this.gatewayConfiguration.gatewayInfo.messageInHandling == PluginData.MessageInHandlingType.Binary)
								{
									messageIn.messageType = "sms.binary";
									messageIn.message = smppCommand.binaryMessage;
									messageIn.combineMultipartMessages = false;
                                    messageIn.messagePart = 1;
                                    messageIn.totalMessageParts = 1;
								}
								else if (this.gatewayConfiguration.gatewayInfo.messageInHandling == PluginData.MessageInHandlingType.SMPP_PDU)
								{
									messageIn.messageType = "smpp.pdu";
									messageIn.message = smppCommand.packet;
									messageIn.combineMultipartMessages = false;
                                    messageIn.messagePart = 1;
                                    messageIn.totalMessageParts = 1;
								}
								// Binary messages of type sms.binary.smpp are never combined,
								// whatever the handling mode.
								if (smppCommand.messageType == "sms.binary.smpp")
								{ 
									messageIn.combineMultipartMessages = false;
                                    messageIn.messagePart = 1;
                                    messageIn.totalMessageParts = 1;
								}

								messageIn.tlvList = smppCommand.tlvList.ToString();
								HandleMessageIn(messageIn);
								// Counted here even when the whitelist or the HTTP callback later
								// blocks the message.
								this.statistics.receivedMessages++;
							}
						}
						//--- a receipt DELIVER_SM received ---------------------
						else
						{
							// Receipts are posted as messages only when configured to be; in every
							// case, the state switch below updates the original message's result.
							if (gatewayConfiguration.gatewayInfo.smppReceiptHandling == PluginData.SmppReceiptHandling.HandleAsReceivedMessage)
							{
								messageIn = new MessageInInfo();
								messageIn.from = smppCommand.sourceAddress;
								messageIn.to = smppCommand.destinationAddress;
								messageIn.pdu = smppCommand.packet;
								messageIn.message = smppCommand.message;
								messageIn.messageType = "smpp.receipt";
								messageIn.receiveTime = DateTime.Now;

								messageId = this.messageIdPrefix + smppCommand.messageId;
								messageIn.messageId = messageId;
								messageIn.messagePart = smppCommand.concatMessagePart;
								messageIn.totalMessageParts = smppCommand.concatTotalMessageParts;

								HandleMessageIn(messageIn);
							}
							else if (gatewayConfiguration.gatewayInfo.smppReceiptHandling == PluginData.SmppReceiptHandling.HandleAsReceivedMessageWithTLV)
							{
								messageIn = new MessageInInfo();
								messageIn.from = smppCommand.sourceAddress;
								messageIn.to = smppCommand.destinationAddress;
								messageIn.pdu = smppCommand.packet;
								// This mode posts the whole record as XML, TLVs included.
								messageIn.message = smppCommand.ToXmlString();
								messageIn.messageType = "smpp.xml.receipt";
								messageIn.receiveTime = DateTime.Now;

								messageId = this.messageIdPrefix + smppCommand.messageId;
								messageIn.messageId = messageId;
								messageIn.messagePart = smppCommand.concatMessagePart;
								messageIn.totalMessageParts = smppCommand.concatTotalMessageParts;

								HandleMessageIn(messageIn);
							}

							switch (smppCommand.messageState)
							{
								// An en-route receipt is intermediate and posts no update.
								case SMPP.MessageState.Enroute:
									//-- do nothing
									break;
								case SMPP.MessageState.Delivered:
								case SMPP.MessageState.Accepted:
									messageOutResult = new MessageOutResultInfo();
									messageId = smppCommand.messageId;
									messageOutResult.messageId = this.messageIdPrefix + smppCommand.messageId;
									if (this.gatewayConfiguration.gatewayInfo.messageIdFormat == PluginData.MessageIdFormatType.Hexadecimal ||
										this.gatewayConfiguration.gatewayInfo.messageIdFormat == PluginData.MessageIdFormatType.Automatic)
									{
										try
										{
											// Parses the receipt's id as a decimal number, so
											// leading zeros are dropped: 00123 becomes 123. A
											// non-numeric id keeps the raw value set above.
											messageOutResult.messageId = this.messageIdPrefix + Convert.ToInt64(smppCommand.messageId.Trim(), 10).ToString();
										}
										catch { }
									}
									messageOutResult.statusCode = PluginThread.STATUSCODE_RECEIVESUCCESS;
									messageOutResult.statusText = Resources.GetString("SMPP.StatusText.ReceiveSuccess");
									messageOutResult.receiveTime = smppCommand.finalDate;
									// receiptTimestampOffset shifts the receipt time by whole
									// hours; if the result is out of range, finalDate is kept
									// unchanged.
									try { messageOutResult.receiveTime = smppCommand.finalDate.AddHours(gatewayConfiguration.gatewayInfo.receiptTimestampOffset); }
									catch { };

									messageOutResult.pdu = smppCommand.packet;
									messageOutResult.receipt = smppCommand.message;
									messageOutResult.tlvList = smppCommand.tlvList.ToString();

									// An ACCEPTD receipt posts nothing when
									// ignoreACCEPTDReceiptStatus is set; DELIVRD always posts.
									if (smppCommand.messageState != SMPP.MessageState.Delivered && gatewayConfiguration.gatewayInfo.ignoreACCEPTDReceiptStatus)
									{
										break;
									}
									
									PostMessageOutResultUpdate(messageOutResult);
									break;
								default:
									messageOutResult = new MessageOutResultInfo();
									messageId = smppCommand.messageId;
									messageOutResult.messageId = this.messageIdPrefix + smppCommand.messageId;
									if (this.gatewayConfiguration.gatewayInfo.messageIdFormat == PluginData.MessageIdFormatType.Hexadecimal || 
										this.gatewayConfiguration.gatewayInfo.messageIdFormat == PluginData.MessageIdFormatType.Automatic)
									{
										try
										{
											messageOutResult.messageId = this.messageIdPrefix + Convert.ToInt64(smppCommand.messageId.Trim(), 10).ToString();
										}
										catch { }
									}
									// Any other state is reported as a status error, with the
									// state name in the text.
									messageOutResult.statusCode = PluginThread.STATUSCODE_STATUSERROR;
                                    messageOutResult.statusText = string.Format(Resources.GetString("SMPP.StatusText.SentWithStatusError"), smppCommand.messageState.ToString());
                                    
                                    messageOutResult.errorCode = smppCommand.errorCodeString;
									// errorText is the receipt text in WriteToErrorText mode and
									// the state name otherwise, unless TLV 0x001D replaces it
									// below.
									if (this.gatewayConfiguration.gatewayInfo.smppReceiptHandling == PluginData.SmppReceiptHandling.WriteToErrorText)
									{
										messageOutResult.errorText = smppCommand.message;
									}
									else
									{
										messageOutResult.errorText = smppCommand.messageState.ToString();
									}
									messageOutResult.pdu = smppCommand.packet;
									messageOutResult.receipt = smppCommand.message;

									//-- TLV 0x001D additional status information with delivery error details
									foreach (SMPP.TLV tlv in smppCommand.tlvList)
									{
										if (tlv.tag == 0x001D)
										{
											messageOutResult.errorText = tlv.value;
										}
									}
									messageOutResult.tlvList = smppCommand.tlvList.ToString();
									PostMessageOutResultUpdate(messageOutResult);
									break;
							}
						}

						// DATA_SM is answered with DATA_SM_RESP carrying the message id built
						// above; everything else in this branch gets the deliver response.
						if (smppCommand.commandId == SMPP.DATA_SM)
						{
							connection.SendPacket(smpp.GetDataSmResponsePacket(smppCommand.sequenceNumber, sequenceNumber, "", messageId));
						}
						else
						{
							connection.SendPacket(smpp.GetDeliverResponsePacket(smppCommand.sequenceNumber, sequenceNumber));
						}

						// Traffic from the server refreshes both the receiver and the transceiver
						// keep-alive times.
						this.lastReceiveKeepAliveTime = DateTime.Now;
						this.lastTransceiveKeepAliveTime = DateTime.Now;
					}
					//-- a ENQUIRE_LINK received -------------------------------
					else if (smppCommand.commandId == SMPP.ENQUIRE_LINK)
					{
						// ENQUIRE_LINK from the server is answered with its own sequence number.
						connection.SendPacket(smpp.GetEnquireLinkResponsePacket(smppCommand.sequenceNumber));
						this.lastReceiveKeepAliveTime = DateTime.Now;
						this.lastTransceiveKeepAliveTime = DateTime.Now;
					}
					else
					{
						//-- GENERIC_NACK
						connection.SendPacket(smpp.GetGenericNackResponsePacket(smppCommand.sequenceNumber));
						this.lastReceiveKeepAliveTime = DateTime.Now;
						this.lastTransceiveKeepAliveTime = DateTime.Now;
					}
				}
				catch (Exception e)
				{
					PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
				}
			}
		}
		//--------------------------------------------------------------------------------
		private void HandleResponsePacket(IpCommunication connection, SMPP.SmppDeliverRecord smppResponse)
		{
			// Handles responses from the server. Bind results move a connection to Authenticated,
			// ENQUIRE_LINK_RESP ends a keep-alive wait, and SUBMIT_SM_RESP, DATA_SM_RESP and
			// GENERIC_NACK settle pending parts. Any response refreshes the keep-alive time of the
			// connection it came in on, and statistics are posted after each one.
			MessageOutResultInfo messageOutResult;
			SMPP smpp;
			bool validTransmitStatus = false;
			bool validReceiveStatus = false;
			string status = this.gatewayStatus;

			lastPacketReceived = DateTime.Now;
			if (connection == transmitConnection)
			{
				smpp = this.transmitSmpp;
				this.lastTransmitKeepAliveTime = DateTime.Now;
			}
			else if (connection == receiveConnection)
			{
				smpp = this.receiveSmpp;
				this.lastReceiveKeepAliveTime = DateTime.Now;
			}
			else
			{
				smpp = this.transceiveSmpp;
				this.lastTransceiveKeepAliveTime = DateTime.Now;
			}


			//-- handle the received packet ----
			if (smppResponse != null)
			{
				try
				{
					//-- BIND_TRANSCEIVER_RESP received ---------------------------
					if (smppResponse.commandId == SMPP.BIND_TRANSCEIVER_RESP)
					{
						if (smppResponse.commandStatus == SMPP.RESULT_OK)
						{
							// A transceiver bind covers both directions, so sending is opened and
							// the status goes online at once.
							this.AcceptMessageOut = true;
							this.authenticated = true;
							UpdateStatus(true, this.SendEnabled, this.ReceiveEnabled, Resources.GetString(this.gatewayStatus));
							PostEventLog(DateTime.Now, EventInformation, string.Format(Resources.GetString("SMPP.Authenticated.Transceiver"), smppResponse.systemId), "");

							// The server's system id and the link's encryption are shown in
							// statistics until CloseConnections clears them.
							statistics.serverName = smppResponse.systemId;
							statistics.encryption = connection.GetEncryption();
							this.transceiveState = State.Authenticated;
						}
						else
						{
							// Any status other than RESULT_OK only logs the reason. The state
							// stays WaitForBindResponse until the bind wait times out and closes
							// the connections.
							PostEventLog(DateTime.Now, EventError, "Transceiver bind error: " + SMPP.CommandStatus.GetCommandStatusString(smppResponse.commandStatus), "");
						}
					}
					//-- BIND_TRANSMITTER_RESP received ---------------------------
					else if (smppResponse.commandId == SMPP.BIND_TRANSMITTER_RESP)
					{
						if (smppResponse.commandStatus == SMPP.RESULT_OK)
						{
							this.AcceptMessageOut = true;
							this.authenticated = true;
							// The gateway shows as online only when receiving is off or the
							// receiver is already bound. With both directions enabled and the
							// receiver still binding, the call becomes UpdateStatus(false, true,
							// false) with the Initializing.ReceiverConnection text.
							if (this.ReceiveEnabled && this.receiveState == State.Authenticated)
							{
								validReceiveStatus = true;
							}
							if (this.ReceiveEnabled && !validReceiveStatus)
							{
								status = "Status.Initializing.ReceiverConnection";
							}
							UpdateStatus(validReceiveStatus || !this.ReceiveEnabled, this.SendEnabled, validReceiveStatus, Resources.GetString(status));
							PostEventLog(DateTime.Now, EventInformation, string.Format(Resources.GetString("SMPP.Authenticated.Transmitter"), smppResponse.systemId), "");

							statistics.serverName = smppResponse.systemId;
							statistics.encryption = connection.GetEncryption();
							this.transmitState = State.Authenticated;
						}
						else
						{
							PostEventLog(DateTime.Now, EventError, "Transmitter bind error: " + SMPP.CommandStatus.GetCommandStatusString(smppResponse.commandStatus), "");
						}
					}
					//-- BIND_RECEIVER_RESP -----------------------------
					else if (smppResponse.commandId == SMPP.BIND_RECEIVER_RESP)
					{
						if (smppResponse.commandStatus == SMPP.RESULT_OK)
						{
							// A receiver bind never opens sending; it completes the online status
							// only when the transmitter is bound or sending is off.
							authenticated = true;
							if (this.SendEnabled && this.transmitState == State.Authenticated)
							{
								validTransmitStatus = true;
							}
							if (this.SendEnabled && !validTransmitStatus )
							{
								status = "Status.Initializing.TransmitterConnection";
							}
							UpdateStatus(validTransmitStatus || !this.SendEnabled , validTransmitStatus, this.ReceiveEnabled, Resources.GetString(status));
							PostEventLog(DateTime.Now, EventInformation, string.Format(Resources.GetString("SMPP.Authenticated.Receiver"), smppResponse.systemId), "");

							statistics.serverName = smppResponse.systemId;
							statistics.encryption = connection.GetEncryption();
							this.receiveState = State.Authenticated;
						}
						else
						{
							PostEventLog(DateTime.Now, EventError, "Receiver bind error: " + SMPP.CommandStatus.GetCommandStatusString(smppResponse.commandStatus), "");
						}
					}
					//-- ENQUIRE_LINK_RESP received ---------------------------------
					else if (smppResponse.commandId == SMPP.ENQUIRE_LINK_RESP)
					{
						// Only the response to the ENQUIRE_LINK this connection sent last returns
						// it to Authenticated; any other ENQUIRE_LINK_RESP leaves the wait
						// running.
						if (connection == this.transmitConnection && this.lastTransmitEnquireLinkSeqNumber == smppResponse.sequenceNumber)
						{
							this.transmitState = State.Authenticated;
						}
						else if (connection == this.receiveConnection && this.lastReceiveEnquireLinkSeqNumber == smppResponse.sequenceNumber)
						{
							this.receiveState = State.Authenticated;
						}
						else if (connection == this.transceiveConnection && this.lastTransceiveEnquireLinkSeqNumber == smppResponse.sequenceNumber)
						{
							this.transceiveState = State.Authenticated;
						}
					}
					//-- SUBMIT_SM_RESP or DATA_SM_RESP received ---------------------------
					else if (smppResponse.commandId == SMPP.SUBMIT_SM_RESP || smppResponse.commandId == SMPP.DATA_SM_RESP)
					{
						//-- see if we can find the message ---------	
						foreach (PendingMessageRecord record in this.pendingMessageOutList)
						{
							// The part is found by sequence number. Each part's response counts as
							// one sent or failed message below, but a result is posted only for
							// the last part, which carries the message. The loop breaks right
							// after Remove, because going on enumerating a changed list would
							// throw.
							if (record.sequenceNumber == smppResponse.sequenceNumber)
							{
								//-- post a MessageOutResult
								if (record.messageRecord != null)
								{
									messageOutResult = new MessageOutResultInfo();
									messageOutResult.recordId = ((MessageOutInfo)record.messageRecord).recordId;
									messageOutResult.message = ((MessageOutInfo)record.messageRecord).message;
									messageOutResult.messageType = ((MessageOutInfo)record.messageRecord).messageType;
									messageOutResult.messageParts = ((MessageOutInfo)record.messageRecord).messageParts;
									messageOutResult.pdu = record.packet;

									if (smppResponse.commandStatus == SMPP.RESULT_OK)
									{
										messageOutResult.statusCode = PluginThread.STATUSCODE_SENDSUCCESS;
										messageOutResult.statusText = Resources.GetString("SMPP.StatusText.Success");
									}
									else
									{
										messageOutResult.statusCode = PluginThread.STATUSCODE_SENDERROR;
										messageOutResult.statusText = Resources.GetString("SMPP.StatusText.Error");
										messageOutResult.errorCode = smppResponse.commandStatus.ToString();
										if (smppResponse.errorCodeString != "")
										{
											messageOutResult.errorText = smppResponse.errorCodeString;
										}
										else
										{
											messageOutResult.errorText = SMPP.CommandStatus.GetCommandStatusString(smppResponse.commandStatus);
										}

										// Error codes on the exception list give the part back to
										// the quota: UpdateSendLimit(-1) adds one, so 10 left
										// becomes 11.
										if (IsSendLimitErrorCodeException(messageOutResult.errorCode))
										{
											UpdateSendLimit(-1);
										}										
									}
                                    
									// Hexadecimal mode reads the server id in base 16 and reports
									// it in decimal, so 1A becomes 26. Automatic mode reads it as
									// decimal, which drops leading zeros. When parsing fails, the
									// prefixed raw id stays.
									messageOutResult.messageId = this.messageIdPrefix + smppResponse.messageId;
									if (this.gatewayConfiguration.gatewayInfo.messageIdFormat == PluginData.MessageIdFormatType.Hexadecimal)
									{
										try
										{
											messageOutResult.messageId = this.messageIdPrefix + Convert.ToInt64(smppResponse.messageId.Trim(), 16).ToString();
										}
										catch { }
									}
									if (this.gatewayConfiguration.gatewayInfo.messageIdFormat == PluginData.MessageIdFormatType.Automatic)
									{
										try
										{
											messageOutResult.messageId = this.messageIdPrefix + Convert.ToInt64(smppResponse.messageId.Trim(), 10).ToString();
										}
										catch { }
									}

                                    // Codes on the stop list, or the entry all, set
                                    // stopSendAttempts on the result.
                                    if(IsStopSendAttemptsErrorCode(messageOutResult.errorCode))
                                    {
                                        messageOutResult.stopSendAttempts = true;
                                    }
									PostMessageOutResult(messageOutResult);

                                    // Clearing messageOut means CleanupTimedOutMessage and the
                                    // send loop see no current message.
                                    this.messageOut = null;
								}

								if (smppResponse.commandStatus == SMPP.RESULT_OK)
								{
									this.consectutiveFailedMessageCount = 0;
									this.statistics.sentMessages++;
								}
								else
								{
									this.consectutiveFailedMessageCount++;
									this.statistics.failedMessages++;
								}

								this.pendingMessageOutList.Remove(record);
								break;
							}
						}
					}
					//-- GENERIC_NACK received -----------------
                    else if (smppResponse.commandId == SMPP.GENERIC_NACK)
                    {
                        // A GENERIC_NACK settles the part with that sequence number as failed;
                        // here the failure counters change only when the record carries the
                        // message.
                        foreach (PendingMessageRecord record in this.pendingMessageOutList)
                        {
                            if (record.sequenceNumber == smppResponse.sequenceNumber)
                            {
                                //-- post a MessageOutResult
                                if (record.messageRecord != null)
                                {
                                    messageOutResult = new MessageOutResultInfo();
                                    messageOutResult.recordId = ((MessageOutInfo)record.messageRecord).recordId;
                                    messageOutResult.message = ((MessageOutInfo)record.messageRecord).message;
                                    messageOutResult.messageType = ((MessageOutInfo)record.messageRecord).messageType;
                                    messageOutResult.pdu = record.packet;

                                    messageOutResult.statusCode = PluginThread.STATUSCODE_SENDERROR;
                                    messageOutResult.statusText = Resources.GetString("SMPP.StatusText.Error");
                                    messageOutResult.errorCode = smppResponse.commandStatus.ToString();
                                    messageOutResult.errorText = SMPP.CommandStatus.GetCommandStatusString(smppResponse.commandStatus);                                    

                                    if (IsSendLimitErrorCodeException(messageOutResult.errorCode))
                                    {
                                        UpdateSendLimit(-1);
                                    }										
                                    
                                    this.consectutiveFailedMessageCount++;
									this.statistics.failedMessages++;

									messageOutResult.messageId = smppResponse.messageId;

                                    if (IsStopSendAttemptsErrorCode(messageOutResult.errorCode))
                                    {
                                        messageOutResult.stopSendAttempts = true;
                                    }
                                    PostMessageOutResult(messageOutResult);

                                    this.messageOut = null;
                                }

                                this.pendingMessageOutList.Remove(record);
                                break;
                            }
                        }
                    }
                    //-- other command received, send a GENERIC_NACK --------------------------
					else
					{
						// A command that is not a response and reaches this handler gets a
						// GENERIC_NACK; other responses, such as UNBIND_RESP, are dropped.
						if (!smppResponse.isResponse)
						{
							connection.SendPacket(smpp.GetGenericNackResponsePacket(smppResponse.sequenceNumber));
						}
					}
				}
				catch (Exception e)
				{
					PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
				}
				// Statistics are posted after every handled response, even when handling threw.
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
			}
		}

		//--------------------------------------------------------------------------------
		private bool RemovePendingPackets()
		{
			// Fails every pending part regardless of age; called on close and on shutdown.
			return RemoveTimeoutPendingPackets(true);
		}
		//--------------------------------------------------------------------------------
		private bool RemoveTimeoutPackets()
		{
			// Fails only the parts older than sendPacketTimeout.
			return RemoveTimeoutPendingPackets(false);
		}
		//--------------------------------------------------------------------------------
		private bool RemoveTimeoutPendingPackets(bool forceTimeout)
		{
			// Fails the pending parts that are forced or past sendPacketTimeout, posts a timeout
			// result for each record that carries a message, and removes the records after the
			// scan. The error code checked against the send-limit and stop lists is the literal
			// timeout. Returns true if any record was removed, even one without a message.
			bool removed = false;
			ArrayList removeList = new ArrayList();
			MessageOutResultInfo messageOutResult;
			
			//-- find records to delete -----------
			foreach (PendingMessageRecord record in this.pendingMessageOutList)
			{
				if (forceTimeout || IsTimeout(ref record.sendTime, this.sendPacketTimeout))
				{
					if (record.messageRecord != null)
					{
						messageOutResult = new MessageOutResultInfo();
						messageOutResult.recordId = ((MessageOutInfo)record.messageRecord).recordId;
						messageOutResult.message = ((MessageOutInfo)record.messageRecord).message;
						messageOutResult.messageType = ((MessageOutInfo)record.messageRecord).messageType;
						messageOutResult.pdu = record.packet;
						messageOutResult.statusCode = PluginThread.STATUSCODE_SENDERROR;
						messageOutResult.statusText = Resources.GetString("SMPP.ErrorText.Timeout");
						messageOutResult.messageId = "";

                        // Listing timeout, or all, among the exceptions gives a timed-out
                        // message's part back to the quota.
                        if (IsSendLimitErrorCodeException("timeout"))
                        {
                            UpdateSendLimit(-1);
                        }

                        if (IsStopSendAttemptsErrorCode("timeout"))
                        {
                            messageOutResult.stopSendAttempts = true;
                        }

                        PostMessageOutResult(messageOutResult);
						
						this.consectutiveFailedMessageCount++;
						this.statistics.failedMessages++;
						PostStatistics(PluginData.SetStatisticsToXml(statistics));
					}
					removeList.Add(record);
				}
			}
			//-- delete records -------------------
			foreach (PendingMessageRecord record in removeList)
			{
				this.pendingMessageOutList.Remove(record);
				removed = true;
			}

			return removed;
		}

		//--------------------------------------------------------------------------------
		private void CloseConnections()
		{
			// Unbinds and closes all three connections. Each returns to Idle with a null socket
			// and codec, each codec's last sequence number is saved in statistics, keep-alive
			// tracking is reset, and every pending part is failed. Sending is switched off first
			// and comes back only after a new bind succeeds.
			bool waitForTransmit = false;
			bool waitForReceive = false;
			bool waitForTransceive = false;
			DateTime timeStart;
			TimeSpan timeOut = new TimeSpan(0, 0, 5);

			this.AcceptMessageOut = false;
			this.authenticated = false;
			UpdateStatus(false, this.SendEnabled, this.ReceiveEnabled, Resources.GetString("Status.Initializing"));

			//-- send UNBIND packets ------------
			if (this.transmitConnection != null && this.transmitConnection.IsPortOpen && this.transmitState != State.WaitForBindResponse)
			{
				// UNBIND is sent only on open connections that are past the bind request; a link
				// still waiting for its bind response is simply closed.
				this.transmitConnection.SendPacket(this.transmitSmpp.GetUnbindPacket());
				waitForTransmit = true;			
			}
			if (this.receiveConnection != null && this.receiveConnection.IsPortOpen && this.receiveState != State.WaitForBindResponse)
			{
				this.receiveConnection.SendPacket(this.receiveSmpp.GetUnbindPacket());
				waitForReceive = true;			
			}
			if (this.transceiveConnection != null && this.transceiveConnection.IsPortOpen && this.transceiveState != State.WaitForBindResponse)
			{
				this.transceiveConnection.SendPacket(this.transceiveSmpp.GetUnbindPacket());
				waitForTransceive = true;			
			}

			//-- wait for UNBIND_RESP -----------------
			timeStart = DateTime.Now;
			SMPP.SmppDeliverRecord smppResponse;
			// Waits at most 5 s in total, polling every 100 ms, for an UNBIND_RESP on each
			// connection that was sent an UNBIND; any other packet read in the meantime is
			// discarded.
			while ((waitForTransmit || waitForReceive || waitForTransceive) && DateTime.Now.Subtract(timeStart) < timeOut)
			{
				if (waitForTransmit)
				{
					smppResponse = transmitSmpp.GetSmppResponseRecord(transmitConnection.GetSmppPacket());
					if (smppResponse != null && smppResponse.commandId == SMPP.UNBIND_RESP)
					{
						waitForTransmit = false;
					}
				}
				if (waitForReceive)
				{
					smppResponse = receiveSmpp.GetSmppResponseRecord(receiveConnection.GetSmppPacket());
					if (smppResponse != null && smppResponse.commandId == SMPP.UNBIND_RESP)
					{
						waitForReceive = false;
					}
				}
				if (waitForTransceive)
				{
					smppResponse = transceiveSmpp.GetSmppResponseRecord(transceiveConnection.GetSmppPacket());
					if (smppResponse != null && smppResponse.commandId == SMPP.UNBIND_RESP)
					{
						waitForTransceive = false;
					}
				}

				if (waitForTransmit || waitForReceive || waitForTransceive)
				{
					Thread.Sleep(100);
				}
			}

			// Trace lines queued during the unbind exchange are flushed while the connections
			// still exist.
			CheckTracelog();

			//-- close the transmit port --------
			if (this.transmitConnection != null)
			{
				this.transmitConnection.ClosePort();
				this.transmitState = State.Idle;
				foreach (IpCommunication.EventLogRecord eventRecord in this.transmitConnection.GetEventLogList())
				{
					PostEventLog(eventRecord.eventTime, EventError, eventRecord.eventText, eventRecord.eventTrace);
				}
			}
			this.transmitConnection = null;
			this.transmitState = State.Idle;
			if (this.transmitSmpp != null)
			{
				// Saving the last sequence number lets the next codec for this role continue
				// numbering from it.
				this.statistics.lastTransmitSequenceNumber = this.transmitSmpp.LastSequenceNumber;
			}
			this.transmitSmpp = null;
			this.lastTransmitKeepAliveTime = DateTime.Now;
			// With -1, no ENQUIRE_LINK_RESP can match until a new ENQUIRE_LINK is sent.
			this.lastTransmitEnquireLinkSeqNumber = -1;

			//-- close the receive port ---------
			if (this.receiveConnection != null)
			{
				this.receiveConnection.ClosePort();
				this.receiveState = State.Idle;
				foreach (IpCommunication.EventLogRecord eventRecord in this.receiveConnection.GetEventLogList())
				{
					PostEventLog(eventRecord.eventTime, EventError, eventRecord.eventText, eventRecord.eventTrace);
				}
			}
			this.receiveConnection = null;
			this.receiveState = State.Idle;
			if (this.receiveSmpp != null)
			{
				this.statistics.lastReceiveSequenceNumber = this.receiveSmpp.LastSequenceNumber;
			}
			this.receiveSmpp = null;
			this.lastReceiveKeepAliveTime = DateTime.Now;
			this.lastReceiveEnquireLinkSeqNumber = -1;

			//-- close the transceive port ---------
			if (this.transceiveConnection != null)
			{
				this.transceiveConnection.ClosePort();
				this.transceiveState = State.Idle;
				foreach (IpCommunication.EventLogRecord eventRecord in this.transceiveConnection.GetEventLogList())
				{
					PostEventLog(eventRecord.eventTime, EventError, eventRecord.eventText, eventRecord.eventTrace);
				}
			}
			CheckTracelog();
			this.transceiveConnection = null;
			this.transceiveState = State.Idle;
			if (this.transceiveSmpp != null)
			{
				this.statistics.lastTransceiveSequenceNumber = this.transceiveSmpp.LastSequenceNumber;
			}
			this.transceiveSmpp = null;
			this.lastTransceiveKeepAliveTime = DateTime.Now;
			this.lastTransceiveEnquireLinkSeqNumber = -1;

			// Parts still pending can no longer get a response on the closed links, so all of them
			// are failed now.
			RemovePendingPackets();
			// The server name and encryption shown in statistics are cleared once no link is
			// bound.
			statistics.serverName = "";
			statistics.encryption = "";
			PostStatistics(PluginData.SetStatisticsToXml(statistics));
		}

		//--------------------------------------------------------------------------------
		private void AddTraceLogLine(CommunicationType communicationType, string communicationString, TraceLogConnection traceLogConnection)
		{
			// Writes to the transmitter's trace for Send or the receiver's trace for Receive. When
			// that connection is null, the line goes to the transceiver connection, and nowhere if
			// that is null too.
			if (traceLogConnection == TraceLogConnection.Send && this.transmitConnection != null)
			{
				this.transmitConnection.AddTraceLog(communicationType, communicationString);
			}
			else if (traceLogConnection == TraceLogConnection.Receive && this.receiveConnection != null)
			{
				this.receiveConnection.AddTraceLog(communicationType, communicationString);
			}
			else if (this.transceiveConnection != null)
			{
				this.transceiveConnection.AddTraceLog(communicationType, communicationString);
			}
		}

		//--------------------------------------------------------------------------------
		private void CheckTracelog()
		{
			// Drains the queued communication lines of every existing connection into the trace
			// log, adding a decoded packet description after each sent or received packet. Lines
			// are consumed even when file logging is off. Transmitter and receiver lines are
			// labelled Tx and Rx; transceiver lines carry no label.
			CommunicationLine communicationLine;

			if (this.transmitConnection != null)
			{
				communicationLine = this.transmitConnection.GetCommunicationLine();
				while (communicationLine != null)
				{
					if (gatewayConfiguration.gatewayInfo.logCommunicationToFile)
					{
						switch (communicationLine.communicationType)
						{
							case CommunicationType.Send:
								SaveTraceLogLine(DateTime.Now, TraceLogType.Send, "Tx", communicationLine.communicationLog);
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Tx", "  " + transmitSmpp.GetPacketDescription(communicationLine.communicationLog));
								break;
							case CommunicationType.Receive:
								SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "Tx", communicationLine.communicationLog);
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Tx", "  " + transmitSmpp.GetPacketDescription(communicationLine.communicationLog));
								break;
							default:
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Tx", communicationLine.communicationLog);
								break;
						}
					}
					communicationLine = this.transmitConnection.GetCommunicationLine();
				}
			}

			if (this.receiveConnection != null)
			{
				communicationLine = this.receiveConnection.GetCommunicationLine();
				while (communicationLine != null)
				{
					if (gatewayConfiguration.gatewayInfo.logCommunicationToFile)
					{
						switch (communicationLine.communicationType)
						{
							case CommunicationType.Send:
								SaveTraceLogLine(DateTime.Now, TraceLogType.Send, "Rx", communicationLine.communicationLog);
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Rx", "  " + receiveSmpp.GetPacketDescription(communicationLine.communicationLog));
								break;
							case CommunicationType.Receive:
								SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, "Rx", communicationLine.communicationLog);
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Rx", "  " + receiveSmpp.GetPacketDescription(communicationLine.communicationLog));
								break;
							default:
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Rx", communicationLine.communicationLog);
								break;
						}
					}
					communicationLine = this.receiveConnection.GetCommunicationLine();
				}
			}

			if (this.transceiveConnection != null)
			{
				communicationLine = this.transceiveConnection.GetCommunicationLine();
				while (communicationLine != null)
				{
					if (gatewayConfiguration.gatewayInfo.logCommunicationToFile)
					{
						switch (communicationLine.communicationType)
						{
							case CommunicationType.Send:
								SaveTraceLogLine(DateTime.Now, TraceLogType.Send, communicationLine.communicationLog);
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "  " + transceiveSmpp.GetPacketDescription(communicationLine.communicationLog));
								break;
							case CommunicationType.Receive:
								SaveTraceLogLine(DateTime.Now, TraceLogType.Receive, communicationLine.communicationLog);
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "  " + transceiveSmpp.GetPacketDescription(communicationLine.communicationLog));
								break;
							default:
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, communicationLine.communicationLog);
								break;
						}
					}
					communicationLine = this.transceiveConnection.GetCommunicationLine();
				}
			}
		}

		//--------------------------------------------------------------------------------
        private ArrayList MakePduList(MessageOutInfo messageOut, PluginData.GatewayInfo gatewayInfo)
		{
			// Turns one outgoing message into its list of SMPP PDUs, using the transceiver codec
			// or, when there is none, the transmitter codec. The message type comes from
			// configuration unless the message's own type names one; Automatic is resolved from
			// the characters, and the data, Unicode or text encoder is picked. smpp.pdu messages
			// are passed through as a prepared packet. The message and concatenation references
			// live in statistics, and the encoders advance them through ref.
			ArrayList list = new ArrayList();
            string[] components;
            PluginData.MessageTypeOptions messageType = gatewayConfiguration.gatewayInfo.messageType;
            bool deliveryConfirmation = gatewayConfiguration.gatewayInfo.deliveryConfirmation;
			bool isDataCoding = false;
            bool isFlashSms = false;
            // Long messages are allowed unless the handling mode is plain Submit_SM; sendDataSM is
            // handed to every encoder.
            bool allowLongMessages = gatewayConfiguration.gatewayInfo.messageOutHandling != PluginData.MessageOutHandlingType.Submit_SM;
            bool sendDataSM = gatewayConfiguration.gatewayInfo.messageOutHandling == PluginData.MessageOutHandlingType.Data_SM;
            SMPP.AddressType defaultAddressType = gatewayConfiguration.gatewayInfo.defaultAddressType;
            
            //-- try transceive first, then transmit --
			SMPP smpp = this.transceiveSmpp;
            if (smpp == null) { smpp = this.transmitSmpp; }
            
            if(messageOut.messageType != "smpp.pdu")
            {
                // The type checks run in order and later matches win. sms.text.flash selects
                // standard text with flash set, and sms.binary.smpp selects data with isDataCoding
                // set.
                if (messageOut.messageType.ToLowerInvariant().StartsWith("sms.automatic")) { messageType = PluginData.MessageTypeOptions.Automatic; }
                if (messageOut.messageType.ToLowerInvariant().StartsWith("sms.text")) { messageType = PluginData.MessageTypeOptions.StandardText; }
                if (messageOut.messageType.ToLowerInvariant().StartsWith("sms.unicode")) { messageType = PluginData.MessageTypeOptions.Unicode; }
                if (messageOut.messageType.ToLowerInvariant() == "sms.binary.smpp") { messageType = PluginData.MessageTypeOptions.Data; isDataCoding = true; }
                if (messageOut.messageType.ToLowerInvariant() == "sms.binary") { messageType = PluginData.MessageTypeOptions.Data; }
                if (messageOut.messageType.ToLowerInvariant().EndsWith("flash")) { isFlashSms = true; }
                // Automatic, whether from the message or from configuration, becomes Unicode if
                // any character is outside the GSM sets and standard text otherwise.
                if (messageType == PluginData.MessageTypeOptions.Automatic) { messageType = GetAutomaticMessageType(messageOut.message); }

                //-- create TLV list --------------------------
                SMPP.TLVList tlvList = new SMPP.TLVList(messageOut.tlvList);


                //-- create the PDU list --------------------------
                if (messageType == PluginData.MessageTypeOptions.Data)
                {
                    // A data message is split on commas. The last component is always the first
                    // argument, and with two or more components the second-last is the second
                    // argument. With three, the first component is the third argument. With four,
                    // the first and second components are the third and fourth arguments. With
                    // five, the first, third and second components are the third, fourth and fifth
                    // arguments. Six or more components give empty values.
                    components = messageOut.message.Split(',');
                    if (components.Length == 1)
                    {
                        list = smpp.EncodeDataSmsSubmitPdu(components[0].Trim(), "", null, null, null, messageOut.to, messageOut.from, defaultAddressType, ref this.statistics.lastMessageReference, deliveryConfirmation, isDataCoding, sendDataSM, tlvList, messageOut.validityPeriod);
                    }
                    else if (components.Length == 2)
                    {
                        list = smpp.EncodeDataSmsSubmitPdu(components[1].Trim(), components[0].Trim(), null, null, null, messageOut.to, messageOut.from, defaultAddressType, ref this.statistics.lastMessageReference, deliveryConfirmation, isDataCoding, sendDataSM, tlvList, messageOut.validityPeriod);
                    }
                    else if (components.Length == 3)
                    {
                        list = smpp.EncodeDataSmsSubmitPdu(components[2].Trim(), components[1].Trim(), components[0].Trim(), null, null, messageOut.to, messageOut.from, defaultAddressType, ref this.statistics.lastMessageReference, deliveryConfirmation, isDataCoding, sendDataSM, tlvList, messageOut.validityPeriod);
                    }
                    else if (components.Length == 4)
                    {
                        list = smpp.EncodeDataSmsSubmitPdu(components[3].Trim(), components[2].Trim(), components[0].Trim(), components[1].Trim(), null, messageOut.to, messageOut.from, defaultAddressType, ref this.statistics.lastMessageReference, deliveryConfirmation, isDataCoding, sendDataSM, tlvList, messageOut.validityPeriod);
                    }
                    else if (components.Length == 5)
                    {
                        list = smpp.EncodeDataSmsSubmitPdu(components[4].Trim(), components[3].Trim(), components[0].Trim(), components[2].Trim(), components[1].Trim(), messageOut.to, messageOut.from, defaultAddressType, ref this.statistics.lastMessageReference, deliveryConfirmation, isDataCoding, sendDataSM, tlvList, messageOut.validityPeriod);
                    }
                    else
                    {
                        list = smpp.EncodeDataSmsSubmitPdu("", "", null, null, null, messageOut.to, messageOut.from, defaultAddressType, ref this.statistics.lastMessageReference, deliveryConfirmation, isDataCoding, sendDataSM, tlvList, messageOut.validityPeriod);
                    }
                }
                else if (messageType == PluginData.MessageTypeOptions.Unicode)
                {
                    // The message text is passed by ref and the encoder may change it;
                    // maxMessageParts and the flash, long-message and DATA_SM flags are handed
                    // over as configured.
                    list = smpp.EncodeUnicodeSmsSubmitPduList(ref messageOut.message, messageOut.to, messageOut.from, defaultAddressType, ref this.statistics.lastMessageReference, ref this.statistics.lastConcatReference, gatewayConfiguration.gatewayInfo.maxMessageParts, deliveryConfirmation, isFlashSms, allowLongMessages, sendDataSM, tlvList, messageOut.validityPeriod);
                }
                else
                {
                    // Standard text is the fallback for any type not handled above, and it also
                    // receives the configured serviceType.
                    list = smpp.EncodeTextSubmitSmList(ref messageOut.message, messageOut.to, messageOut.from, defaultAddressType, ref this.statistics.lastMessageReference, ref this.statistics.lastConcatReference, gatewayConfiguration.gatewayInfo.maxMessageParts, deliveryConfirmation, isFlashSms, allowLongMessages, sendDataSM, tlvList, messageOut.validityPeriod, gatewayConfiguration.gatewayInfo.serviceType);
                }
            }
            else
            {
                // A smpp.pdu message already holds a packet, which is only wrapped.
                list = smpp.EncodeSmppPacketSmsSubmitPdu(messageOut.message);
            }
            return list;
		}

        
		//--------------------------------------------------------------------------------
		private PluginData.MessageTypeOptions GetAutomaticMessageType(string message)
		{
			// Returns StandardText when every character appears in the GSM default set or the
			// escape set (with spaces removed from the escape set string), and Unicode as soon as
			// one character does not. An empty message stays StandardText.
			int i;
			PluginData.MessageTypeOptions messageType = PluginData.MessageTypeOptions.StandardText;
			string gsmChars = PluginData.GsmDefaultCharSet + PluginData.GsmEscapeCharSet.Replace(" ", "");

            for (i = 0; messageType == PluginData.MessageTypeOptions.StandardText && i < message.Length; i++)
			{
				if (gsmChars.IndexOf(message[i]) == -1)
				{
					messageType = PluginData.MessageTypeOptions.Unicode;
				}
			}
			return messageType;
		}


		//--------------------------------------------------------------------------------
		private bool CompareWildcard(string WildString, string Mask, bool IgnoreCase)
		{
			// Matches WildString against Mask, where ? stands for one character and * for a run of
			// characters tried by recursion; a ; in the mask ends the pattern. IgnoreCase compares
			// both characters with Char.ToLower.
			int p1 = 0, p2 = 0;

			for (; p2 != WildString.Length; p2++)
			{
				if (p1 > (Mask.Length - 1))
				{
					return false;
				}
				switch (Mask[p1])
				{
					case '?':
						break;

					// A trailing * matches whatever is left. Otherwise, the rest of the mask is
					// matched against the text starting one past the current character, so *
					// absorbs at least one character: abc matches a*c, but ac does not.
					case '*':
						if ((p1 + 1) == Mask.Length)
						{
							return true;
						}
						while (p2 != WildString.Length)
						{
							if (CompareWildcard(WildString.Substring(p2 + 1), Mask.Substring(p1 + 1), IgnoreCase))
							{
								return true;
							}
							p2++;
						}
						return false;

					default:
						if (!IgnoreCase && WildString[p2] != Mask[p1])
						{
							return false;
						}
						if (IgnoreCase && Char.ToLower(WildString[p2]) != Char.ToLower(Mask[p1]))
						{
							return false;
						}
						break;
				}
				p1++;
			}
			if (p2 == WildString.Length)
			{
				// The text is used up, so it is a match if the mask is used up too or its next
				// character is ; or *. For example, ab matches ab;cd and ab*.
				if ((p1 == Mask.Length) || (Mask[p1] == ';') || (Mask[p1] == '*'))
				{
					return true;
				}
			}
			return false;
		}

        //--------------------------------------------------------------------------------
        private bool IsStopSendAttemptsErrorCode(string errorCode)
        {
            // Checks errorCode against stopSendAttemptsErrorCodeList, split on ; and , with empty
            // entries dropped. Entries are trimmed and compared ignoring case, and the entry all
            // matches any code. An exception while checking is logged and gives false.
            bool isStopSendAttemptsErrorCode = false;
            try
            {
                string[] exceptionList = gatewayConfiguration.gatewayInfo.stopSendAttemptsErrorCodeList.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string exception in exceptionList)
                {
                    if (exception.ToLowerInvariant().Trim() == "all" || exception.ToLowerInvariant().Trim() == errorCode.ToLowerInvariant().Trim())
                    {
                        isStopSendAttemptsErrorCode = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                PostEventLog(DateTime.Now, EventError, "StopSendAttemptsErrorCodeList error: " + e.Message, e.ToString());
            }
            return isStopSendAttemptsErrorCode;
        }

		//--------------------------------------------------------------------------------
        private void InitializeSendLimit()
		{
			// Parses sendLimit, restores the remaining quota saved in statistics if the setting is
			// unchanged, and caps ConcurrentCalls at that quota. A plain number such as 500 is a
			// quota without a time unit; 500D means 500 parts a day, and H, W and M stand for
			// hours, weeks and months. Any other last character, or a non-number before it, logs
			// an error and sets sendLimitAmount to 0, which UpdateSendLimit treats as no quota.
			long sendLimit = gatewayConfiguration.gatewayInfo.maximumBatchSize;
			
			try
			{
				if (gatewayConfiguration.gatewayInfo.sendLimit.Trim().Length > 0)
                {
				    if (!Int32.TryParse(gatewayConfiguration.gatewayInfo.sendLimit, out sendLimitAmount))
				    {
					    sendLimitTimeUnit = gatewayConfiguration.gatewayInfo.sendLimit.Substring(gatewayConfiguration.gatewayInfo.sendLimit.Length - 1, 1);
					    if (sendLimitTimeUnit != "H" && sendLimitTimeUnit != "D" && sendLimitTimeUnit != "W" && sendLimitTimeUnit != "M")
					    {
						    throw new Exception("Illegal time unit");
					    }

                        // Convert.ToInt32 throws on a non-numeric amount, and the catch below
                        // turns that into an error event.
                        sendLimitAmount = Convert.ToInt32(gatewayConfiguration.gatewayInfo.sendLimit.Substring(0, gatewayConfiguration.gatewayInfo.sendLimit.Length - 1));
                    }

					currentSendLimit = sendLimitAmount;
					// A saved count is reused only when it belongs to the same sendLimit text. A
					// saved 250 for 1000D survives a restart, but changing the setting to 2000D
					// starts again from 2000.
					if (this.statistics.lastSendLimit == gatewayConfiguration.gatewayInfo.sendLimit && this.statistics.lastSendLimitCount >= 0)
					{
							currentSendLimit = this.statistics.lastSendLimitCount;
					}

					this.statistics.lastSendLimitCount = currentSendLimit;
					this.statistics.lastSendLimit = gatewayConfiguration.gatewayInfo.sendLimit;

					// The saved period key lets UpdateSendLimit notice a period that ended while
					// the gateway was down.
					currentSendLimitTime = this.statistics.lastSendLimitTime;

					if (sendLimit > currentSendLimit)
					{
						sendLimit = currentSendLimit;
					}
				}
				else
				{

					// Without a send limit, a count of -1 and an empty setting mark the saved
					// state as unused.
					this.statistics.lastSendLimitCount = -1;
					this.statistics.lastSendLimit = "";
				}
			}
			catch
			{
				PostEventLog(DateTime.Now, EventError, "Illegal SendLimit value: " + gatewayConfiguration.gatewayInfo.sendLimit, "");
				sendLimitAmount = 0;
			}

			// ConcurrentCalls becomes the smaller of the batch size and the remaining quota; a
			// batch of 100 with 30 parts left gives 30.
			ConcurrentCalls = sendLimit;
			UpdateMessageOutCapacity();

			// A capacity of zero or less shows sending as paused.
			if (this.ConcurrentCalls <= 0)
			{
				if (this.SendEnabled && this.ReceiveEnabled)
				{
					gatewayStatus = Resources.GetString("Status.SendPausedReceiveReady");
				}
				else if (this.SendEnabled)
				{
					gatewayStatus = Resources.GetString("Status.SendPaused");
				}
				else if (this.ReceiveEnabled)
				{
					gatewayStatus = Resources.GetString("Status.ReceiveReady");
				}
			}
			else if (this.SendEnabled && this.ReceiveEnabled)
			{
				gatewayStatus = Resources.GetString("Status.SendReceiveReady");
			}
			else if (this.SendEnabled)
			{
				gatewayStatus = Resources.GetString("Status.SendReady");
			}
			else if (this.ReceiveEnabled)
			{
				gatewayStatus = Resources.GetString("Status.ReceiveReady");
			}

			PostStatistics(PluginData.SetStatisticsToXml(statistics));
		}

		//--------------------------------------------------------------------------------
		private void UpdateSendLimit(int messagePartsSent)
		{
			// Adjusts the quota: a positive count consumes parts, a negative count gives them
			// back, and 0 only checks for a new period. It keeps ConcurrentCalls no higher than
			// the remaining quota, refills the quota when the period key changes or ResetSendLimit
			// is set, and refreshes the status when the quota runs out or is refilled.
			string newLimitTime = "";
			System.Globalization.CultureInfo ci;
			long sendLimit;
			bool sendLimitMessage = false;

            
			if (sendLimitAmount == 0) { return; }

            if (messagePartsSent != 0)
            {
                // Example: with 3 parts left and ConcurrentCalls 3, sending one part leaves 2 and
                // lowers ConcurrentCalls to 2; a later 3-part deduction is clamped to 0 and pauses
                // sending.
                currentSendLimit = currentSendLimit - messagePartsSent;
                if (currentSendLimit < 0) { currentSendLimit = 0; }
                
                if (ConcurrentCalls > currentSendLimit)
                {
                    ConcurrentCalls = currentSendLimit;
                    UpdateMessageOutCapacity();
                }
                else if (ConcurrentCalls < currentSendLimit && isQuietHour == false)
                {
                    // When ConcurrentCalls is below the remaining quota outside quiet hours, it is
                    // raised again to the smaller of the batch size and the remaining quota.
                    sendLimit = gatewayConfiguration.gatewayInfo.maximumBatchSize;
                    if (sendLimit > currentSendLimit)
                    {
                        sendLimit = currentSendLimit;
                    }
                    ConcurrentCalls = sendLimit;
                    UpdateMessageOutCapacity();
                }
                this.statistics.lastSendLimitCount = currentSendLimit;
                PostStatistics(PluginData.SetStatisticsToXml(statistics));

                if (currentSendLimit == 0)
                {
                    sendLimitMessage = true;
                }				
            }
            
			// The period key is the current local time cut to the unit: yyyyMMddHH for hours,
			// yyyyMMdd for days and yyyyMM for months.
			if (sendLimitTimeUnit == "H")
			{
				newLimitTime = System.DateTime.Now.ToString("yyyyMMddHH");
			}

			if (sendLimitTimeUnit == "D")
			{
				newLimitTime = System.DateTime.Now.ToString("yyyyMMdd");
			}

			if (sendLimitTimeUnit == "W")
			{
				// For weeks, the key is the four-digit year followed by the unpadded week number,
				// with weeks starting on Monday and week 1 being the first week with at least four
				// days in the year.
				ci = System.Globalization.CultureInfo.CurrentCulture;
				newLimitTime = System.DateTime.Now.ToString("yyyy");
				newLimitTime += ci.Calendar.GetWeekOfYear(System.DateTime.Now, System.Globalization.CalendarWeekRule.FirstFourDayWeek, System.DayOfWeek.Monday).ToString();
			}

			if (sendLimitTimeUnit == "M")
			{
				newLimitTime = System.DateTime.Now.ToString("yyyyMM");
			}

			// A different key means a new period has begun. The quota is refilled to
			// sendLimitAmount and the key is saved in statistics, so it survives a restart.
			if (this.ResetSendLimit || newLimitTime != currentSendLimitTime)
			{
				if (this.ResetSendLimit)
				{
					this.ResetSendLimit = false;
				}

				currentSendLimit = sendLimitAmount;

				currentSendLimitTime = newLimitTime;

				this.statistics.lastSendLimitCount = currentSendLimit;
				this.statistics.lastSendLimitTime = currentSendLimitTime;
				PostStatistics(PluginData.SetStatisticsToXml(statistics));

				// During quiet hours the capacity stays as CheckPauseResume set it; resuming picks
				// up the refilled quota at that point.
				if (this.isQuietHour == false)
				{
					sendLimit = gatewayConfiguration.gatewayInfo.maximumBatchSize;
					if (sendLimit > currentSendLimit) { sendLimit = currentSendLimit; }

					ConcurrentCalls = sendLimit;
					UpdateMessageOutCapacity();
				}
				sendLimitMessage = true;
			}

			// Status is refreshed only when the quota ran out or was refilled, and it shows
			// sending as paused when capacity is zero.
			if (sendLimitMessage)
			{
				if (this.ConcurrentCalls <= 0)
				{
					if (this.SendEnabled && this.ReceiveEnabled)
					{
						gatewayStatus = Resources.GetString("Status.SendPausedReceiveReady");
					}
					else if (this.SendEnabled)
					{
						gatewayStatus = Resources.GetString("Status.SendPaused");
					}
					else if (this.ReceiveEnabled)
					{
						gatewayStatus = Resources.GetString("Status.ReceiveReady");
					}
					UpdateStatus(true, false, this.ReceiveEnabled, gatewayStatus);
				}
				else
				{


                    if (this.SendEnabled && this.ReceiveEnabled)
					{
						gatewayStatus = Resources.GetString("Status.SendReceiveReady");
					}
					else if (this.SendEnabled)
					{
						gatewayStatus = Resources.GetString("Status.SendReady");
					}
					else if (this.ReceiveEnabled)
					{
						gatewayStatus = Resources.GetString("Status.ReceiveReady");
					}
					UpdateStatus(true, this.SendEnabled, this.ReceiveEnabled, gatewayStatus);
				}
			}
		}

        //--------------------------------------------------------------------------------
        private bool IsSendLimitReached(int messagePartsToSend)
        {
            // True when the message's parts exceed the remaining quota. With 2 parts left, a
            // 3-part message gives -1 and is refused, while a 2-part message gives 0 and is
            // allowed.
            bool sendLimitReached = false;
            
            if (currentSendLimit - messagePartsToSend < 0)
            {
                sendLimitReached = true;
            }
            return sendLimitReached;
        }

        //--------------------------------------------------------------------------------
        private bool IsSendLimitErrorCodeException(string errorCode)
        {
            // Uses the same matching as IsStopSendAttemptsErrorCode, against
            // sendLimitErrorCodeExceptionList; a match makes the caller give the part back to the
            // quota. Timeouts are checked with the code timeout.
            bool isSendLimitException = false;
            try
            {
                string[] exceptionList = gatewayConfiguration.gatewayInfo.sendLimitErrorCodeExceptionList.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string exception in exceptionList)
                {
                    if (exception.ToLowerInvariant().Trim() == "all" || exception.ToLowerInvariant().Trim() == errorCode.ToLowerInvariant().Trim())
                    {
                        isSendLimitException = true;
                        break;
                    }
                }            
            }
            catch (Exception e)
            {
                PostEventLog(DateTime.Now, EventError, "SendLimitErrorCodeExceptionList error: " + e.Message, e.ToString());
            }
            return isSendLimitException;
        }

		//--------------------------------------------------------------------------------
		public void DisableGateway()
		{
			// Asks the server, through the normal outgoing queue, to set this gateway's Enabled
			// property to 0 and reload, without an event log entry. The request is a
			// MessageOutInfo with accounting set to execute-server-command and the ServerCommand
			// XML as its message. The local messageOut hides the field of the same name, so the
			// message currently being sent is not touched.
			StringWriter commandXml;
            XmlTextWriter xmlWriter;
			MessageOutInfo messageOut = new MessageOutInfo();
			messageOut.accounting = "execute-server-command";
			commandXml = new StringWriter();
            xmlWriter = new XmlTextWriter(commandXml);
			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteStartElement("ServerCommand");
				xmlWriter.WriteElementString("Command", "set-gateway-property");
                xmlWriter.WriteElementString("GatewayList", this.moduleName);
                xmlWriter.WriteElementString("PropertyName", "Enabled");
				xmlWriter.WriteElementString("PropertyValue", "0");
				xmlWriter.WriteElementString("AddToEventLog", "0");
				xmlWriter.WriteElementString("Reload", "1");
			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			messageOut.message = commandXml.ToString();

			PostMessageOut(messageOut);
		}
	}
}
