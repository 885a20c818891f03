/*
 * Runs one SMS gateway worker thread that talks JSON over a socket to a remote SMS server. It
 * connects, authenticates and registers for incoming messages, then sends queued outbound messages
 * and turns server replies and inbound notifications into results and messages for the host. Run
 * loops until Stopping; each pass pulls host work, drives StateMachine, runs timed cleanups and
 * flushes the communication log. StateMachine drains received packets into HandleJsonPacket, which
 * advances the connection state and resolves entries that HandleMessageOutState stored in
 * pendingMessageOutList under a GUID msg_id. Sending is gated by a per-second throttle table built
 * in LoadConfiguration and by the pause flags handled in CheckPauseResume.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SmsProGateway
{
	public class SmsProGateway : Weldador.GatewayPluginThread
	{
		/// <summary>
		/// Connection states stepped by StateMachine and HandleJsonPacket. Idle opens the socket
		/// and sends authentication, and WaitForBindResponse waits for the authentication and
		/// registration replies. Authenticated sends messages and pings, and
		/// WaitForEnquireLinkResponse waits for traffic after a ping.
		/// </summary>
		private enum State 
		{
			Idle,
			Wait,
			WaitForBindResponse,
			Authenticated,
			WaitForEnquireLinkResponse
		}

		/// <summary>
		/// Classification HandleJsonPacket gives each decoded packet: by method_reply for protocol
		/// replies, by the presence of number, msg_id and reply for send replies, and by direction
		/// "in" with notification "cdr" for inbound messages. Anything else stays Unknown and is
		/// ignored.
		/// </summary>
		private enum PacketType
		{
			Unknown,
			AuthenticationReply,
			SetGroupReply,
			RegisterInReply,
			PingReply,
			SendReply,
			MessageIn
		}

		/// <summary>
		/// One sent message awaiting its reply. messageId is the GUID sent as msg_id and used to
		/// match replies, and messageRecord holds the host's MessageOutInfo. packet is the exact
		/// JSON sent, which is returned to the host as pdu, and sendTime starts the reply timeout.
		/// </summary>
		public class PendingMessageRecord
		{
			public object messageRecord = null;
			public string messageId = "";
			public string packet = "";
			public DateTime sendTime = DateTime.MinValue;
		}

		string gatewayId;
		string gatewayName;
		string gatewayStatus = "";
		PluginData.Gateway gatewayConfiguration = new PluginData.Gateway();
		PluginData.GatewayStatistics statistics = new PluginData.GatewayStatistics();
		Weldador.HTTPCallbacks httpCallbacks;
		/// <summary>
		/// The message most recently taken from the host queue; the cleanups fail it if it is still
		/// set, and replies, errors and drains clear or replace it.
		/// </summary>
		Weldador.PluginThread.MessageOutInfo messageOut;

		/// <summary>
		/// Rate limits the pending-packet timeout scan in StateMachine to once every ten seconds.
		/// </summary>
		DateTime lastTenSecondsCleanupTime = DateTime.Now;
		DateTime lastCleanupTime = DateTime.Now;//This one is checked when messages are being sent
		/// <summary>
		/// How long the current messageOut may stay unresolved, measured from its sendStartTime,
		/// before CleanupTimedOutMessage fails it.
		/// </summary>
		TimeSpan sendActivityTimeout = new TimeSpan(0, 2, 0); // 2 minutes
		/// <summary>
		/// Refreshed on every Run pass while AcceptMessageOut is true. Once it is older than
		/// acceptMessageOutTimeout, the two-minute cleanup fails every queued message instead of
		/// only the timed-out one.
		/// </summary>
		DateTime lastAcceptMessageOut = DateTime.Now; 
		TimeSpan acceptMessageOutTimeout = new TimeSpan(0, 2, 0); // 2 minutes
		DateTime sendStartTime = DateTime.Now;

		DateTime lastReceiveTime = DateTime.Now - new TimeSpan(0, 1, 0);
		TimeSpan callInterval = new TimeSpan(0, 1, 0);
		Random random = new Random();
		bool isQuietHour = false;
		ArrayList messageIdRecordList = new ArrayList();

		/// <summary>
		/// Null while disconnected; StateMachine creates it in Idle and CloseConnections drops it.
		/// </summary>
		IpCommunication ipConnection;
		DateTime lastConnectionCheck = DateTime.Now;

		/// <summary>
		/// True between a successful registration reply and the next close; pause and resume only
		/// push status to the host while it is set.
		/// </summary>
		bool authenticated = false;
		State state = State.Idle;
		DateTime lastConnectAttemptTime = DateTime.Now;
		DateTime lastKeepAliveTime = DateTime.Now;
		TimeSpan packetTimeout = new TimeSpan(0, 0, 60);
		/// <summary>
		/// Age after which a pending message with no reply is failed, and the connection is closed
		/// as dead.
		/// </summary>
		TimeSpan sendPacketTimeout = new TimeSpan(0, 0, 120);
		/// <summary>
		/// Time allowed for the authentication and registration replies before the state returns to
		/// Idle and a new connection is opened.
		/// </summary>
		TimeSpan connectAttemptTimeout = new TimeSpan(0, 0, 60);
		/// <summary>
		/// Silence after the last received packet or ping before a ping is sent.
		/// </summary>
		TimeSpan keepAliveTimeout = new TimeSpan(0, 0, 55);
		/// <summary>
		/// Time to wait for any packet after a ping before the connection is closed.
		/// </summary>
		TimeSpan keepAliveResonseTimeout = new TimeSpan(0, 0, 60);

		/// <summary>
		/// Maps a SIM card address to an optional replacement recipient name, parsed from
		/// routingSIMCard. Its count decides whether messages go to one SIM or to a group, and its
		/// keys filter inbound messages under SIM card routing.
		/// </summary>
		Hashtable routingSIMCardList = new Hashtable();
		string[] quietHoursList = new string[0];

		/// <summary>
		/// Per-minute throttle. throttleCountArray[s] is the cumulative number of sends allowed by
		/// second s of the minute, and messageThrottleCount counts sends since the minute stored in
		/// lastMinute began.
		/// </summary>
		int lastMinute = 0;
		int[] throttleCountArray = new int[60];
		long messageThrottleCount = 0;

		/// <summary>
		/// Sent messages awaiting a server reply; HandleMessageOutState stops adding once its size
		/// reaches asyncModeWindowSize.
		/// </summary>
		ArrayList pendingMessageOutList = new ArrayList();

		/// <summary>
		/// Reads the name, the configuration XML and the log folder from the hashtable, creates the
		/// HTTP callback client from the global options and restores saved statistics. The
		/// connection itself is only opened by StateMachine once Run is going.
		/// </summary>
		public SmsProGateway(string gatewayId, Hashtable configuration)
			: base(gatewayId, "", configuration)
		{
			this.gatewayId = gatewayId;


			gatewayName = GetHashtableValue(configuration, "GatewayName", "");
			moduleName = gatewayName;
			Configuration = GetHashtableValue(configuration, "Configuration", "");

			string traceLogFolderPath = GetHashtableValue(configuration, "LogFolderPath", "");
			// An empty LogFolderPath leaves TraceLogFolderPath as the base class set it.
			if (traceLogFolderPath != "")
				TraceLogFolderPath = traceLogFolderPath;

			httpCallbacks = new Weldador.HTTPCallbacks(
				GlobalOptions.httpCallBacksWebPage, 
				GlobalOptions.httpCallBacksUsePostMethod,
				GlobalOptions.httpCallBacksUseMinimalClient,
				GlobalOptions.httpCallBacksTimeout);

			LoadStatistics(configuration);
		}

		/// <summary>
		/// Thread body. It starts the base thread and loads configuration, then loops until
		/// Stopping is set. Finally it closes the connection and fails all unsent messages before
		/// SetStopped.
		/// </summary>
		public void Run()
		{
			Start();

			try
			{
				LoadConfiguration();

				UpdateStatus("Status", Resources.GetString("Status.Initializing"));
				PostEventLog(DateTime.Now, EventInformation, "Smpp gateway \"" + moduleName + "\" started.", "");
				if(TraceLogEnabled)
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Smpp gateway \"" + moduleName + "\" started."); 
			}
			catch(Exception exception)
			{
				PostEventLog(DateTime.Now, EventError, exception.Message, exception.ToString());
			}

			// Reached even if configuration loading threw, so the loop still runs with whatever
			// configuration is in place.
			UpdateStatus(true, SendEnabled, ReceiveEnabled, "Ready to send and receive messages");

			while(Stopping == false)
			{
				try
				{
					// Keeping this timestamp fresh while work is accepted stops the two-minute
					// cleanup below from failing the whole queue.
					if(AcceptMessageOut)
						lastAcceptMessageOut = DateTime.Now;

					// Handle message list from host application
					HandleMessageListFromHost();

					// Handle state machine
					StateMachine();

					// ClearStatistics is a request flag. The counters are reset, the empty
					// statistics are posted, and the flag is cleared so the request acts once.
					if (ClearStatistics) 
					{
						statistics = PluginData.ClearStatistics(statistics);
						
						PostStatistics(PluginData.SetStatisticsToXml(statistics));
						ClearStatistics = false;
					}

					// Cleanup of messages rate limited to message timeout
					if(IsTimeout(ref lastCleanupTime, new TimeSpan(0, 2, 0)))
					{
						// Runs every two minutes. If outbound work has not been accepted for two
						// minutes, as happens while AcceptMessageOut stays false before
						// registration succeeds, every queued message is failed. Otherwise only
						// the current messageOut is checked against its own timeout.
						if(IsTimeout(ref lastAcceptMessageOut, acceptMessageOutTimeout))
							CleanupAllMessages();
						else
							CleanupTimedOutMessage();
						lastCleanupTime = DateTime.Now;
					}

					CheckTracelog();
				}
				catch(Exception exception)
				{
					PostEventLog(DateTime.Now, EventError, exception.Message, exception.ToString());
				}

				// Polls every 10 ms while the host reports outbound messages waiting, otherwise
				// every 250 ms.
				if(PendingMessageOutCount > 0)
					System.Threading.Thread.Sleep(10);
				else
					System.Threading.Thread.Sleep(250);
			}

			try
			{
				// Shutdown order: the connection is closed first, which also fails pending
				// replies. Then new work is refused, everything still queued is failed, and the
				// final statistics are posted.
				CloseConnections();

				UpdateStatus(false, false, false, Resources.GetString("Status.Initializing"));
				AcceptMessageOut = false;
				CleanupAllMessages();

				PostStatistics(PluginData.SetStatisticsToXml(statistics));

				PostEventLog(DateTime.Now, EventInformation, "Smpp gateway \"" + moduleName + "\" stopped.", "");
				if(TraceLogEnabled)
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Smpp gateway \"" + moduleName + "\" stopped."); 
			}
			catch(Exception exception)
			{
				PostEventLog(DateTime.Now, EventError, exception.Message, exception.ToString());
			}
			SetStopped();
			UpdateStatus("Status", "Stopped");
		}

		/// <summary>
		/// Fails the current messageOut and then every message still in the host queue with a
		/// gateway-stopped error, counting each as failed; isSendAttempt false marks them as never
		/// sent. GetMessageOut returning null ends the drain, so with an empty queue only
		/// messageOut is handled.
		/// </summary>
		private void CleanupAllMessages()
		{
			Weldador.PluginThread.MessageOutResultInfo messageOutResult = null;

			if(messageOut != null)
			{
				messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
				messageOutResult.recordId = messageOut.recordId;
				messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error")+": "+Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResult.messageType = messageOut.messageType;
				messageOutResult.isSendAttempt = false;
				PostMessageOutResult(messageOutResult);
				statistics.failedMessages++;

				messageOut = null;
			}

			Weldador.PluginThread.MessageOutInfo queuedMessage = GetMessageOut();
			while(queuedMessage != null)
			{
				messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
				messageOutResult.recordId = queuedMessage.recordId;
				messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error")+": "+Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResult.messageType = queuedMessage.messageType;
				messageOutResult.isSendAttempt = false;
				PostMessageOutResult(messageOutResult);
				statistics.failedMessages++;

				queuedMessage = GetMessageOut();
			}
		}

		/// <summary>
		/// Fails the current messageOut only if its sendStartTime is older than sendActivityTimeout
		/// (two minutes). Statistics are posted whenever a messageOut exists, even one that has not
		/// timed out.
		/// </summary>
		private void CleanupTimedOutMessage()
		{
			if(messageOut != null)
			{
				if(IsTimeout(ref messageOut.sendStartTime, sendActivityTimeout))
				{
					Weldador.PluginThread.MessageOutResultInfo messageOutResult = 
						new Weldador.PluginThread.MessageOutResultInfo();

					messageOutResult.recordId = messageOut.recordId;
					messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
					messageOutResult.statusText = Resources.GetString("Status.Error")+": "+Resources.GetString("GSMModemGateway.Error.Timeout");
					messageOutResult.messageType = messageOut.messageType;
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
		/// Drains the whole host queue into a local list first, then fails each entry with a
		/// gateway-stopped error; CheckPauseResume calls it when sending is paused. The drain loop
		/// leaves the shared messageOut field null.
		/// </summary>
		private void CleanupUnhandledMessageOutList()
		{
			Weldador.PluginThread.MessageOutResultInfo messageOutResult = null;
			Weldador.PluginThread.MessageOutInfo queuedMessage = null;

			ArrayList mList = new ArrayList();
			messageOut = GetMessageOut();

			while(messageOut != null)
			{
				mList.Add(messageOut);
				messageOut = GetMessageOut();
			}

			while(mList != null && mList.Count > 0)
			{
				queuedMessage = (Weldador.PluginThread.MessageOutInfo)mList[0];
				mList.RemoveAt(0);

				messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
				messageOutResult.recordId = queuedMessage.recordId;
				messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error")+": "+Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResult.messageType = queuedMessage.messageType;
				messageOutResult.isSendAttempt = false;
				PostMessageOutResult(messageOutResult);

				statistics.failedMessages++;
			}
		}

		/// <summary>
		/// Parses the configuration XML and applies the send and receive switches, batch size,
		/// throttle table, status key, trace logging, quiet hours and SIM routing. A failure is
		/// logged and leaves any fields already assigned in place. It runs at start and whenever
		/// ConfigurationChanged is set.
		/// </summary>
		private void LoadConfiguration()
		{
			try
			{
				gatewayConfiguration = PluginData.GetGatewayConfigurationFromXml(Configuration);

				SendEnabled = gatewayConfiguration.sendEnabled;
				ReceiveEnabled = gatewayConfiguration.receiveEnabled;

				// ResumeSending restores this same value after a pause has set it to 0.
				ConcurrentCalls = gatewayConfiguration.gatewayInfo.maximumBatchSize;

				int i;
				// Builds a cumulative allowance per second. With maxMessagesPerMinute 120 the step
				// is 2, so second 0 allows 2, second 10 allows 22 and second 59 allows 120.
				// Integer division drops remainders: 90 gives step 1, allowing 59 by second 58,
				// with the last second raised to the full 90. Below 60 the step is 0, so sends are
				// held until second 59.
				int counter = gatewayConfiguration.gatewayInfo.maxMessagesPerMinute/60;
				for(i=0; i<59; i++)
					throttleCountArray[i] = counter + counter*i;
				throttleCountArray[59] = gatewayConfiguration.gatewayInfo.maxMessagesPerMinute;

				// Stores a resource key, not resolved text; if neither sending nor receiving is
				// enabled, the previous value is kept.
				if (SendEnabled && ReceiveEnabled)
					gatewayStatus = "Status.SendReceiveReady";
				else if (SendEnabled)
					gatewayStatus = "Status.SendReady";
				else if (ReceiveEnabled)
					gatewayStatus = "Status.ReceiveReady";

				TraceLogEnabled = gatewayConfiguration.gatewayInfo.logCommunicationToFile;

				quietHoursList = Weldador.PluginThread.ParseQuietHourList(gatewayConfiguration.gatewayInfo.quietHours);

				// Rebuilt from scratch on every load, so removed routes disappear.
				routingSIMCardList = new Hashtable();
				try
				{
					if (gatewayConfiguration.gatewayInfo.routingSIMCard != "")
					{
						// Entries are separated by commas or semicolons, and each is either a bare
						// SIM address or name<address. For example, Sales <12345> gives key 12345
						// with value Sales, and a bare 12345 gives key 12345 with an empty value.
						string[] routings = 
							gatewayConfiguration.gatewayInfo.routingSIMCard.Split(new char[]{',',';'},System.StringSplitOptions.RemoveEmptyEntries);
						string[] parts;
						foreach (string route in routings)
						{
							// Quotes are trimmed from the address only; an entry containing more
							// than one '<' is skipped without a log entry.
							parts = route.Split(new char[]{'<'},System.StringSplitOptions.RemoveEmptyEntries);
							if (parts.Length == 1)
								routingSIMCardList.Add(parts[0].Trim(new char[]{' ',',',';','<','>'}),"");
							else if (parts.Length == 2)
								routingSIMCardList.Add(
									parts[1].Trim(new char[]{' ',',',';','<','>','"','\''}),
									parts[0].Trim(new char[]{' ',',',';','<','>'}));
						
						}
					}
				}
				catch
				{
					// A duplicate address makes Hashtable.Add throw, so routes after it are
					// dropped while earlier ones stay in the list.
					PostEventLog(DateTime.Now, EventError, "Error in SIM card routing configuration", "");
				}
			}
			catch(Exception exception)
			{
				PostEventLog(DateTime.Now, EventError, exception.Message, exception.ToString());
			}
		}

		/// <summary>
		/// Restores saved counters from the Statistics entry. If parsing throws, the error is
		/// ignored and the freshly constructed statistics object is kept.
		/// </summary>
		private void LoadStatistics(Hashtable message) 
		{
			try 
			{
				statistics = PluginData.GetStatisticsFromXml(GetHashtableValue(message, "Statistics", ""));
			} catch 
			{
			}
		}

		/// <summary>
		/// One pass of the connection logic. It reloads configuration or callback settings if
		/// flagged, applies pause and resume, and processes up to 40 received packets. It then runs
		/// the ten-second pending timeout scan and acts on the current state.
		/// </summary>
		private void StateMachine()
		{
			if(ConfigurationChanged)
				LoadConfiguration();

			if(GlobalOptionsChanged)
				httpCallbacks.ChangeSettings(
					GlobalOptions.httpCallBacksWebPage,
					GlobalOptions.httpCallBacksUsePostMethod,
					GlobalOptions.httpCallBacksUseMinimalClient,
					GlobalOptions.httpCallBacksTimeout);

			CheckPauseResume();

			if(ipConnection != null)
			{
				string jsonPacket;

				// Caps the work per pass at 40 packets so sending and timers still run under heavy
				// inbound traffic. Each packet's exception is logged on its own, so one bad packet
				// does not block the rest.
				int counter = 0;
				jsonPacket = ipConnection.GetJsonPacket();
				while (counter++ < 40 && jsonPacket != null)
				{
					try
					{
						HandleJsonPacket(jsonPacket);
					}
					catch(Exception exception)
					{
						PostEventLog(DateTime.Now, EventError, exception.Message, exception.ToString());
					}

					jsonPacket = ipConnection.GetJsonPacket();
				}	
			}

			// Cleanup of packages and messages		
			if(IsTimeout(ref lastTenSecondsCleanupTime, new TimeSpan(0,0,10)))
			{
				// A pending message with no reply after two minutes is taken as a dead server. The
				// timed-out messages are failed and the connection is closed, which fails every
				// other pending message and returns to Idle.
				if(RemoveTimeoutPackets())
				{
					PostEventLog(DateTime.Now, EventError, Resources.GetString("SMSPRO.Server.NoResponse"), "");
					CloseConnections();
				}
				lastTenSecondsCleanupTime = DateTime.Now;
			}

			try
			{
				// Idle opens the socket and sends the authentication request with the configured
				// user name and password; the rest of the handshake continues in HandleJsonPacket.
				if(state == State.Idle)
				{
					AcceptMessageOut = false;
					authenticated = false;
					UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.Initializing"));
					if(ipConnection == null)
						ipConnection = new IpCommunication();

					ipConnection.OpenPort(gatewayConfiguration.gatewayInfo.host+":"+gatewayConfiguration.gatewayInfo.port);

					if(ipConnection.IsPortOpen)
					{
						Hashtable h = new Hashtable();
						h.Add("method","authentication");
						h.Add("client_id",gatewayConfiguration.gatewayInfo.userName);
						h.Add("server_password",gatewayConfiguration.gatewayInfo.password);
						ipConnection.SendPacket(JSON.JsonEncode(h));
					}
					else
						PostEventLog(DateTime.Now, EventError, ipConnection.LastLogString, "");

					// Set even when the port failed to open, so the next attempt comes after
					// connectAttemptTimeout rather than on every pass.
					state = State.WaitForBindResponse;
					lastConnectAttemptTime = DateTime.Now;
				}
				else if(state == State.WaitForBindResponse)
				{
					// Authentication and registration must both succeed within 60 seconds.
					// Otherwise the state returns to Idle and a new connection is opened on the
					// next pass.
					if(IsTimeout(ref lastConnectAttemptTime, connectAttemptTimeout))
					{
						state = State.Idle;
						PostEventLog(DateTime.Now, EventError, Resources.GetString("SMSPRO.Bind.NoResponse"), "");
					}
				}
				else if(state == State.Authenticated)
				{
					// Messages are sent only in Authenticated; while a ping is outstanding, no new
					// messages go out.
					HandleMessageOutState();

					// Every received packet also refreshes lastKeepAliveTime, so a ping is only
					// sent after 55 seconds without traffic.
					if(IsTimeout(ref lastKeepAliveTime, keepAliveTimeout))
					{
						Hashtable h = new Hashtable();
						h.Add("method","ping");
						ipConnection.SendPacket(JSON.JsonEncode(h));
						lastKeepAliveTime = DateTime.Now;
						state = State.WaitForEnquireLinkResponse;
					}
				}
				else if (state == State.WaitForEnquireLinkResponse)
				{
					// If no packet arrives within 60 seconds of the ping, the connection is closed
					// and falls back to Idle. Any packet resets this timer, but only a ping reply
					// restores Authenticated.
					if(IsTimeout(ref lastKeepAliveTime, keepAliveResonseTimeout))
					{
						PostEventLog(DateTime.Now, EventError, Resources.GetString("SMSPRO.EnquireLink.Timeout"), "");
						CloseConnections();
					}
				}
			}
			catch(Exception exception)
			{
				PostEventLog(DateTime.Now, EventError, exception.Message, exception.ToString());
			}
		}

		/// <summary>
		/// Turns quiet-hour boundaries into PauseSending or ResumeSending requests, then handles
		/// both flags in the same pass. Pausing sets the send capacity to 0 and fails everything
		/// queued; resuming restores maximumBatchSize. quietHourChanged suppresses the generic
		/// paused or resumed event when the quiet-hour event was already logged.
		/// </summary>
		private void CheckPauseResume()
		{
			bool quietHourChanged = false;

			// isQuietHour holds the last seen state, so only transitions act: entering quiet hours
			// flips it to true once and requests one pause.
			if(Weldador.PluginThread.IsQuietHour(quietHoursList) != isQuietHour)
			{
				isQuietHour = !isQuietHour;
				if(isQuietHour)
				{
					PauseSending = true;
					PostEventLog(DateTime.Now, EventWarning, "Quiet hours started, sending messages paused", "");
					if(TraceLogEnabled)
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Quiet hours started, sending messages paused"); 
				}

				if(!isQuietHour)
				{
					ResumeSending = true;
					PostEventLog(DateTime.Now, EventWarning, "Quiet hours ended, sending messages resumed", "");
					if(TraceLogEnabled)
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Quiet hours ended, sending messages resumed"); 
				}

				quietHourChanged = true;
			}


			// Each flag is cleared after handling so it acts once, whether set here or elsewhere.
			if(PauseSending)
			{
				ConcurrentCalls = 0;
				UpdateMessageOutCapacity();
				if (SendEnabled && ReceiveEnabled)
					gatewayStatus = Resources.GetString("Status.SendPausedReceiveReady");
				else if (SendEnabled)
					gatewayStatus = Resources.GetString("Status.SendPaused");
				else if (ReceiveEnabled)
					gatewayStatus = Resources.GetString("Status.ReceiveReady");
				if(authenticated)
					UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);

				// Queued messages are failed with a gateway-stopped error rather than held during
				// the pause.
				CleanupUnhandledMessageOutList();

				if(!quietHourChanged)
				{
					PostEventLog(DateTime.Now, EventWarning, "Sending messages paused", "");
					if(TraceLogEnabled)
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Sending messages paused"); 
				}
				PauseSending = false;
			}

			if(ResumeSending)
			{
				ConcurrentCalls = gatewayConfiguration.gatewayInfo.maximumBatchSize;
				UpdateMessageOutCapacity();
				if (SendEnabled && ReceiveEnabled)
					gatewayStatus = Resources.GetString("Status.SendReceiveReady");
				else if (SendEnabled)
					gatewayStatus = Resources.GetString("Status.SendReady");
				else if (ReceiveEnabled)
					gatewayStatus = Resources.GetString("Status.ReceiveReady");
				if (authenticated)
					UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);

				if(!quietHourChanged)
				{
					PostEventLog(DateTime.Now, EventWarning, "Sending messages resumed", "");
					if(TraceLogEnabled)
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Sending messages resumed"); 
				}
				ResumeSending = false;
			}
		}

		/// <summary>
		/// Sends up to ten queued messages per call while the throttle allows and fewer than
		/// asyncModeWindowSize sends await replies. Each message becomes a JSON command with a
		/// fresh GUID msg_id, is written to the socket and is recorded in pendingMessageOutList. A
		/// message that cannot be built is failed at once and ends the pass.
		/// </summary>
		private void HandleMessageOutState()
		{
			DateTime now = DateTime.Now;
			int loopCounter = 0;
			int second = 0;
			bool flowControl = false;
			string smsProMessage = "";
			string m = "2";
			string messageId = "";
			string[] messageElements;
			string pdu = "";
			PluginData.MessageTypeOptions messageType;
			bool dataSms8BitSourcePort = false;

			bool deliveryConfirmation = gatewayConfiguration.gatewayInfo.deliveryConfirmation;
			int maxShortCodeLength = gatewayConfiguration.gatewayInfo.maxShortCodeLength;
			string validityPeriod = gatewayConfiguration.gatewayInfo.validityPeriod;
			Weldador.SmsPdu.AddressType defaultAddressType = gatewayConfiguration.gatewayInfo.defaultAddressType;

			loopCounter = 0;

			//Reset messageThrottleCount counter each minute
			if (lastMinute != now.Minute)
			{
				// Counting restarts whenever the clock's minute changes, so the table is read as
				// seconds into the current minute.
				lastMinute = now.Minute;
				messageThrottleCount = 0;
			}
			//Get seconds with value between 0..59
			second = now.Second;
			//Check with sorted throttle count if messageThrottleCount is equal or larger than lookup value
			if (messageThrottleCount >= throttleCountArray[second])
			{
				// With a step of 2 and 22 sends already this minute, second 10 (allowance 22)
				// blocks further sends until second 11.
				flowControl = true;
			}

			Weldador.PluginThread.MessageOutResultInfo messageOutResult;

			// The loop stops when the throttle trips, after ten messages, when the reply window is
			// full, or when the queue is empty.
			while(flowControl == false && 
				loopCounter++ < 10 && 
				pendingMessageOutList.Count < gatewayConfiguration.gatewayInfo.asyncModeWindowSize)
			{
				messageOut = GetMessageOut();
				if(messageOut != null)
				{
					try
					{
						// The number template rewrites the destination first; a blank result fails
						// this message.
						messageOut.to = Weldador.PluginThread.GetToAddressFromTemplate(gatewayConfiguration.gatewayInfo.numberTemplate, messageOut.to);

						if (messageOut.to.Trim() == "")
						{
							throw new Exception("The destination address is empty.");
						}

						Hashtable command = new Hashtable();
						// The GUID is the only key linking later replies to this message.
						messageId = System.Guid.NewGuid().ToString();
						command.Add("msg_id", messageId);
						// validity is the configured period encoded as a relative validity value,
						// sent as its decimal string.
						command.Add("validity", Weldador.SmsPdu.EncodeRelativeValidity(gatewayConfiguration.gatewayInfo.validityPeriod).ToString());

						messageType = gatewayConfiguration.gatewayInfo.messageType;
						// A .flash suffix adds flash:yes and is stripped before the type is
						// matched, so sms.text.flash becomes sms.text; the host's result carries
						// the stripped type.
						if(messageOut.messageType.ToLowerInvariant().EndsWith(".flash"))
						{
							command.Add("flash", "yes");
							messageOut.messageType = messageOut.messageType.Substring(0, messageOut.messageType.Length - 6);
						}

						// Explicit type names override the configured default type; unknown names
						// keep the default.
						if(messageOut.messageType.ToLowerInvariant() == "sms.automatic")        
							messageType = PluginData.MessageTypeOptions.Automatic;
						if(messageOut.messageType.ToLowerInvariant() == "sms.text")        
							messageType = PluginData.MessageTypeOptions.StandardText;
						if(messageOut.messageType.ToLowerInvariant() == "sms.unicode")    
							messageType = PluginData.MessageTypeOptions.Unicode;
						if(messageOut.messageType.ToLowerInvariant() == "sms.binary")     
							messageType = PluginData.MessageTypeOptions.Data;
						if(messageOut.messageType.ToLowerInvariant() == "sms.binary.smpp")     
						{
							messageType = PluginData.MessageTypeOptions.Data;
							dataSms8BitSourcePort = true;
						}

						if(messageOut.messageType.ToLowerInvariant() == "sms.pdu") 
						{
							// Raw PDUs must be at least 20 hex digits.
							if(IsValidPdu(messageOut.message) == false)
							{
								throw new Exception("The message is not a valid GSM PDU");
							}

							// pdu_len counts the bytes after the leading 00. A 40-character PDU
							// starting with 00 gives 19, and a 38-character PDU without it is sent
							// with a 00 prefix and also gives 19.
							if(messageOut.message.StartsWith("00"))
							{
								command.Add("msg", messageOut.message);
								command.Add("pdu_len", (messageOut.message.Length-2)/2);
							}
							else
							{
								command.Add("msg",  "00"+messageOut.message);
								command.Add("pdu_len", (messageOut.message.Length)/2);
							}

							command.Add("unicode","20");
						}
						else if (messageType == PluginData.MessageTypeOptions.Data) 
						{
							// Binary content is a comma-separated list. The last element always
							// goes first to the encoder and the second-to-last goes second, and
							// more than five elements encode empty content.
							// statistics.lastMessageReference is passed by ref, so any change the
							// encoder makes stays in the saved statistics.
							messageElements = messageOut.message.Split(new char[]{','});

							if (messageElements.Length == 1)
								pdu = Weldador.SmsPdu.EncodeDataSmsSubmitPdu(
									messageElements[0].Trim(),
									"", null, null, null, messageOut.to, maxShortCodeLength, defaultAddressType, 
									validityPeriod, ref statistics.lastMessageReference, deliveryConfirmation,
									dataSms8BitSourcePort);
							else if (messageElements.Length == 2)
								pdu = Weldador.SmsPdu.EncodeDataSmsSubmitPdu(
									messageElements[1].Trim(),
									messageElements[0].Trim(),
									null, null, null, messageOut.to, maxShortCodeLength, defaultAddressType, 
									validityPeriod, ref statistics.lastMessageReference, deliveryConfirmation,
									dataSms8BitSourcePort);
							else if (messageElements.Length == 3)
								pdu = Weldador.SmsPdu.EncodeDataSmsSubmitPdu(
									messageElements[2].Trim(),
									messageElements[1].Trim(),
									messageElements[0].Trim(),
									null, null, messageOut.to, maxShortCodeLength, defaultAddressType, 
									validityPeriod, ref statistics.lastMessageReference, deliveryConfirmation,
									dataSms8BitSourcePort);
							else if (messageElements.Length == 4)
								pdu = Weldador.SmsPdu.EncodeDataSmsSubmitPdu(
									messageElements[3].Trim(),
									messageElements[2].Trim(),
									messageElements[0].Trim(),
									messageElements[1].Trim(),
									null, messageOut.to, maxShortCodeLength, defaultAddressType,
									validityPeriod, ref statistics.lastMessageReference, deliveryConfirmation,
									dataSms8BitSourcePort);
							else if (messageElements.Length == 5)
								pdu = Weldador.SmsPdu.EncodeDataSmsSubmitPdu(
									messageElements[4].Trim(),
									messageElements[3].Trim(),
									messageElements[0].Trim(),
									messageElements[2].Trim(),
									messageElements[1].Trim(),
									messageOut.to, maxShortCodeLength, defaultAddressType, 
									validityPeriod, ref statistics.lastMessageReference, deliveryConfirmation,
									dataSms8BitSourcePort);
							else										
								pdu = Weldador.SmsPdu.EncodeDataSmsSubmitPdu("", "", null, null, null, messageOut.to, maxShortCodeLength, defaultAddressType, 
									validityPeriod, ref statistics.lastMessageReference, deliveryConfirmation,
									dataSms8BitSourcePort);

							// The encoded PDU is sent with a 00 prefix and its byte length without
							// it, as for raw PDUs.
							command.Add("msg", "00"+pdu);
							command.Add("pdu_len", (pdu.Length)/2);
							command.Add("unicode","20");
						}
						else
						{
							// Text messages carry the number separately along with the hex text.
							// GetSmsProMessage sets m to 1 for UTF-16 content and to 0 for GSM
							// text.
							command.Add("number", messageOut.to);
							smsProMessage = GetSmsProMessage(messageOut.message, ref m, messageType, gatewayConfiguration.gatewayInfo.maxMessageParts);						
							command.Add("msg", smsProMessage);
							command.Add("unicode",m);
						}

						if(gatewayConfiguration.gatewayInfo.deliveryConfirmation)
						{
							command.Add("confirmation","yes");
						}

						// With SIM routing, a single configured SIM is addressed directly through
						// send_to_sim. Several SIMs use the group named after the gateway, which
						// HandleJsonPacket set up after authentication, and with no entries
						// neither field is added.
						if(gatewayConfiguration.gatewayInfo.routingOption == PluginData.RoutingOption.SIMCard)
						{
							if (routingSIMCardList.Count == 1)
							{
								foreach (string sim in routingSIMCardList.Keys)
								{
									command.Add("send_to_sim", sim);
									break;
								}
							}
							else if (routingSIMCardList.Count > 1)
							{
								command.Add("group", gatewayConfiguration.name);
							}
						}

						// Extra configured parameters are merged last. A key that repeats one
						// already in the command makes Hashtable.Add throw, which fails this
						// message.
						Hashtable ht = ParseAdditionalParameterList(gatewayConfiguration.gatewayInfo.additionalMessageParameters);
						if (ht != null)
						{
							foreach(string k in ht.Keys)
							{
								command.Add(k, ht[k]);
							}
						}

						string jsonCommand = JSON.JsonEncode(command);
						ipConnection.SendPacket(jsonCommand);
						// Counted when written to the socket, not when the server accepts it.
						messageThrottleCount++;
						PendingMessageRecord record = new PendingMessageRecord();
						record.messageId = messageId;
						record.messageRecord = messageOut;
						record.packet = jsonCommand;
						record.sendTime = DateTime.Now;
						pendingMessageOutList.Add(record);
					}
					catch(Exception exception)
					{
						messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
						messageOutResult.recordId = messageOut.recordId;
						messageOutResult.message = messageOut.message;
						messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
						messageOutResult.statusText = Resources.GetString("Status.Error")+": "+exception.Message;
						messageOutResult.messageType = messageOut.messageType;

						PostMessageOutResult(messageOutResult);
						messageOut = null;
						statistics.failedMessages++;
						PostStatistics(PluginData.SetStatisticsToXml(statistics));

						PostEventLog(DateTime.Now, EventError, exception.Message, exception.ToString());							
					}
				}

				// A null messageOut here means the queue was empty or the message failed, and
				// either case ends the pass.
				if(messageOut != null)
				{
					//Check if messageThrottleCount is larger than lookup value
					if (messageThrottleCount >= throttleCountArray[second])
					{
						flowControl = true;
					}
				}
				else
					break;
			}
		}

		/// <summary>
		/// Parses key:hexvalue pairs separated by commas or semicolons into a table of decoded
		/// values, so tag:414243 gives tag = ABC. An entry without exactly one colon, a repeated
		/// key, bad hex or null input discards the whole list, logs the error and returns an empty
		/// table. An empty string also yields an empty table.
		/// </summary>
		private Hashtable ParseAdditionalParameterList(string additionalMessageParameters)
		{
			Hashtable ht = new Hashtable();

			try
			{
				string[] messageParameterList = 
					additionalMessageParameters.Split(new char[]{',',';'},System.StringSplitOptions.RemoveEmptyEntries);
				string[] keyValuePair;

				foreach (string additionalParameter in messageParameterList)
				{
					keyValuePair = additionalParameter.Split(new char[]{':'});
					if (keyValuePair.Length == 2)
					{
						if (ht.ContainsKey(keyValuePair[0].Trim()) == false)
							ht.Add(
								keyValuePair[0].Trim(),
								EncodeHexStringToAscii(keyValuePair[1].Trim()));
						else
							throw new Exception();
					}
					else
					{
						throw new Exception();
					}
				}
			}
			catch (Exception exception)
			{
				PostEventLog(DateTime.Now, EventError, "Parsing error in additional parameter list: "
					+ additionalMessageParameters, exception.ToString());
				ht = new Hashtable();
			}

			return ht;
		}

		/// <summary>
		/// Turns each pair of hex digits into one character of that code: 414 gives A, because a
		/// trailing odd digit is ignored. A non-hex pair throws FormatException.
		/// </summary>
		public string EncodeHexStringToAscii(string hexString)
		{
			string s = "";
			int count = hexString.Length/2;
			for(int i = 0; i < count; i++)
			{
				s += (char)Convert.ToByte(Convert.ToByte(hexString.Substring(2*i, 2), 16));
			}
			return s;
		}

		/// <summary>
		/// Decodes one received JSON packet and acts on it by type. Authentication, group and
		/// registration replies drive the handshake, ping replies end the keepalive wait, send
		/// replies resolve or update messages, and inbound notifications become host messages.
		/// Packets that are not JSON objects or match no type only refresh the keepalive timer.
		/// </summary>
		private void HandleJsonPacket(string jsonPacket)
		{
			object o;
			Hashtable jsonHash;

			string method = "";
			string result = "";
			string messageId = "";
			string jsonError = "";

			int confirmationCode = -1;
			int errorCode = -1;
			PacketType packetType = PacketType.Unknown;
			PendingMessageRecord record = null;

			bool isDataValid = false;

			// Any received text, even if undecodable, counts as link activity for the keepalive
			// timers in StateMachine.
			lastKeepAliveTime = DateTime.Now;

			o = JSON.JsonDecode(jsonPacket);

			if(o != null && o.GetType() == typeof(Hashtable))
			{
				jsonHash = (Hashtable)o;

				lastKeepAliveTime = DateTime.Now;

				if(jsonHash.ContainsKey("method_reply"))	method = (string)jsonHash["method_reply"];

				if(method == "authentication")
					packetType = PacketType.AuthenticationReply;
				else if(method == "register_for_incoming_sms")
					packetType = PacketType.RegisterInReply;
				else if(method == "ping")
					packetType = PacketType.PingReply;
				else if(method == "set_group") 
					packetType = PacketType.SetGroupReply;
				else if(jsonHash.ContainsKey("number") && jsonHash.ContainsKey("msg_id") && jsonHash.ContainsKey("reply"))
					packetType = PacketType.SendReply;
				else if (jsonHash.ContainsKey("direction") 
					&& (string)jsonHash["direction"] == "in"
					&& jsonHash.ContainsKey("notification") 
					&& (string)jsonHash["notification"] == "cdr")
					packetType = PacketType.MessageIn;

				if(packetType == PacketType.AuthenticationReply)
				{
					if(jsonHash.ContainsKey("reply"))	result = (string)jsonHash["reply"];

					// After a successful authentication, each SIM is added to the gateway's group
					// when more than one is routed, and then incoming registration is requested.
					// Only the registration reply makes the connection Authenticated; a reply
					// other than ok leaves the state waiting until the connect timeout.
					if(result == "ok")
					{
						// Set group
						if (routingSIMCardList.Count > 1)
						{
							foreach (string sim in routingSIMCardList.Keys)
							{
								Hashtable sms1 = new Hashtable();
								sms1.Add("method","set_group");
								sms1.Add("group", gatewayConfiguration.name);
								sms1.Add("sim_add", sim);
								ipConnection.SendPacket(JSON.JsonEncode(sms1));
							}
						}

						Hashtable sms = new Hashtable();
						sms.Add("method","register_for_incoming_sms");
						ipConnection.SendPacket(JSON.JsonEncode(sms));
					}
				}
				else if(packetType == PacketType.SetGroupReply)
				{
					if(jsonHash.ContainsKey("reply"))	result = (string)jsonHash["reply"];

					if(result == "error")
					{
						jsonError = "Set group error for SIM card ";
						if(jsonHash.ContainsKey("sim_add"))	jsonError += jsonHash["sim_add"];
						jsonError += ": ";
						if(jsonHash.ContainsKey("error_msg"))	jsonError += jsonHash["error_msg"];
						PostEventLog(DateTime.Now, EventError, jsonError, "");
					}
				}
				else if(packetType == PacketType.RegisterInReply)
				{
					if(jsonHash.ContainsKey("reply"))	result = (string)jsonHash["reply"];

					// Registration success is what opens the gateway for outbound work and moves
					// the state to Authenticated.
					if(result == "ok")
					{
						AcceptMessageOut = true;
						authenticated = true;
						UpdateStatus(true, SendEnabled, ReceiveEnabled, Resources.GetString(gatewayStatus));
						PostEventLog(DateTime.Now, EventInformation, 
							string.Format(Resources.GetString("SMSPRO.Authenticated")), "");
						state = State.Authenticated;
					}
				}
				else if(packetType == PacketType.PingReply)
				{
					state = State.Authenticated;
				}
				else if(packetType == PacketType.SendReply)
				{
					if(jsonHash.ContainsKey("msg_id"))	messageId = (string)jsonHash["msg_id"];
					if(jsonHash.ContainsKey("reply"))	result = (string)jsonHash["reply"];
					// confirmation_val is parsed as decimal and error_no as hexadecimal, so
					// error_no 1E gives 30. A missing or unparsable value leaves -1, which maps to
					// the unknown error texts.
					if(jsonHash.ContainsKey("confirmation_val"))
					{
						try {confirmationCode = Convert.ToInt16((string)jsonHash["confirmation_val"], 10);} catch{}
					}
					if(jsonHash.ContainsKey("error_no"))
					{
						try {errorCode = Convert.ToInt16((string)jsonHash["error_no"],16);} catch{}
					}

					foreach(PendingMessageRecord r in pendingMessageOutList)
					{
						if(r.messageId == messageId)
						{
							record = r;
							break;
						}
					}

					// The first reply for a message finalises it and removes it from the pending
					// list. Later replies with the same msg_id therefore take the update branch
					// below.
					if(record != null)
					{
						pendingMessageOutList.Remove(record);

						if(record.messageRecord != null)
						{
							Weldador.PluginThread.MessageOutResultInfo messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
							messageOutResult.recordId = ((Weldador.PluginThread.MessageOutInfo)record.messageRecord).recordId;
							messageOutResult.message = ((Weldador.PluginThread.MessageOutInfo)record.messageRecord).message;
							messageOutResult.messageType = ((Weldador.PluginThread.MessageOutInfo)record.messageRecord).messageType;
							messageOutResult.messageParts = ((Weldador.PluginThread.MessageOutInfo)record.messageRecord).messageParts;
							messageOutResult.messageId = messageId;
							messageOutResult.pdu = record.packet;

							// proceeding and ok both count as sent, and a confirmation of 0 means
							// delivered. Any other confirmation or reply fails the message, with
							// the server's error_msg preferred over the table text.
							if(result == "proceeding")
							{
								messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
								messageOutResult.statusText = Resources.GetString("SMSPRO.StatusText.Success");
								statistics.sentMessages++;
							}
							else if (result == "ok")
							{
								messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
								messageOutResult.statusText = Resources.GetString("SMSPRO.StatusText.SendSuccess");
								statistics.sentMessages++;
							}
							else if (result == "confirmation")
							{
								if(confirmationCode == 0)
								{
									messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_RECEIVESUCCESS;
									messageOutResult.statusText = Resources.GetString("SMSPRO.StatusText.ReceiveSuccess");
									messageOutResult.receiveTime = DateTime.Now;
								}
								else
								{
									messageOutResult.messageId = messageId;
									messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
									messageOutResult.statusText = Resources.GetString("SMSPRO.StatusText.Error");
									messageOutResult.errorCode = confirmationCode.ToString();
									messageOutResult.errorText = GetSmsProConfirmationErrorText(confirmationCode);

									if(jsonHash.ContainsKey("error_msg"))	messageOutResult.errorText = (string)jsonHash["error_msg"];

									statistics.failedMessages++;
								}
							}
							else 
							{
								messageOutResult.messageId = messageId;
								messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
								messageOutResult.statusText = Resources.GetString("SMSPRO.StatusText.Error");
								messageOutResult.errorCode = errorCode.ToString();
								messageOutResult.errorText = GetSmsProErrorText(errorCode);

								if(jsonHash.ContainsKey("error_msg"))	messageOutResult.errorText = (string)jsonHash["error_msg"];

								statistics.failedMessages++;
							}

							PostMessageOutResult(messageOutResult);
							// Clears the shared messageOut field, which the two-minute cleanups
							// would otherwise report as failed.
							messageOut = null;
							PostStatistics(PluginData.SetStatisticsToXml(statistics));
						}
					}
					else
					{
						// Replies whose msg_id is no longer pending are sent to the host as
						// updates keyed by messageId. A confirmation between 1 and 64 posts
						// nothing.
						if (result == "ok")
						{
							Weldador.PluginThread.MessageOutResultInfo messageOutResult = 
								new Weldador.PluginThread.MessageOutResultInfo();
							messageOutResult.messageId = messageId;
							messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDSUCCESS;
							messageOutResult.statusText = Resources.GetString("SMSPRO.StatusText.SendSuccess");
							PostMessageOutResultUpdate(messageOutResult);
						}
						else if (result == "confirmation") 
						{
							if(confirmationCode == 0)
							{
								Weldador.PluginThread.MessageOutResultInfo messageOutResult = 
									new Weldador.PluginThread.MessageOutResultInfo();
								messageOutResult.messageId = messageId;
								messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_RECEIVESUCCESS;
								messageOutResult.statusText = Resources.GetString("SMSPRO.StatusText.ReceiveSuccess");
								messageOutResult.receiveTime = DateTime.Now;
								PostMessageOutResultUpdate(messageOutResult);
							}
							else if(confirmationCode > 64)
							{
								Weldador.PluginThread.MessageOutResultInfo messageOutResult = 
									new Weldador.PluginThread.MessageOutResultInfo();
								messageOutResult.messageId = messageId;
								messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_STATUSERROR;
								messageOutResult.statusText = Resources.GetString("SMSPRO.StatusText.SentWithStatusError");
								messageOutResult.errorCode = confirmationCode.ToString();
								messageOutResult.errorText = GetSmsProConfirmationErrorText(confirmationCode);
								PostMessageOutResultUpdate(messageOutResult);
							}
						}
						else if (result == "error")
						{
							Weldador.PluginThread.MessageOutResultInfo messageOutResult = 
								new Weldador.PluginThread.MessageOutResultInfo();
							messageOutResult.messageId = messageId;
							messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_STATUSERROR;
							messageOutResult.statusText = Resources.GetString("SMSPRO.StatusText.SentWithStatusError");
							messageOutResult.errorCode = errorCode.ToString();
							messageOutResult.errorText = GetSmsProErrorText(errorCode);

							if(jsonHash.ContainsKey("error_msg"))	messageOutResult.errorText = (string)jsonHash["error_msg"];

							PostMessageOutResultUpdate(messageOutResult);
						}
					}
				}
				else if(packetType == PacketType.MessageIn)
				{
					Weldador.PluginThread.MessageInInfo messageIn = new Weldador.PluginThread.MessageInInfo();

					// The recipient is built as card_add#port_num, so card 12345 on port 2 gives
					// 12345#2; SIM routing keys must equal this combined value.
					if(jsonHash.ContainsKey("number"))
						messageIn.from = (string)jsonHash["number"];
					if(jsonHash.ContainsKey("card_add"))
						messageIn.to = (string)jsonHash["card_add"];
					if(jsonHash.ContainsKey("port_num"))
						messageIn.to = messageIn.to + "#" + (string)jsonHash["port_num"];

					isDataValid = true;
					// Under SIM routing, only messages whose recipient matches a key are accepted,
					// and a non-empty value replaces the recipient. Others are dropped without a
					// log entry.
					if (gatewayConfiguration.gatewayInfo.routingOption == PluginData.RoutingOption.SIMCard)
					{
						isDataValid = false;
						foreach (string sim in routingSIMCardList.Keys)
						{
							if (sim == messageIn.to)
							{
								isDataValid = true;
								if (((string)routingSIMCardList[sim]).Trim() != "")
								{
									messageIn.to = ((string)routingSIMCardList[sim]).Trim();
								}
								break;
							}
						}
					}
					// An empty white list accepts every sender; a rejected sender is logged as a
					// warning and traced.
					if (isDataValid && gatewayConfiguration.gatewayInfo.numberWhiteList.Length > 0)
					{
						isDataValid = Weldador.BlackWhiteList.CheckWhiteList(
							messageIn.from, gatewayConfiguration.gatewayInfo.numberWhiteList);
						if (isDataValid == false)
						{
							PostEventLog(DateTime.Now, EventUniqueWarning, string.Format(
								Resources.GetString("Gateway.InvalidSender"), messageIn.from),"");
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, string.Format(
								Resources.GetString("Gateway.InvalidSender"), messageIn.from));
						}
					}

					if(isDataValid)
					{
						messageIn.pdu = jsonPacket;
		
						if(jsonHash.ContainsKey("message"))	messageIn.message = (string)jsonHash["message"];

						messageIn.messageType = "sms.text";
						// unicode values other than 0 and 2 mark the text as unicode, and a
						// missing field keeps sms.text; encode_hex 8-BIT-BINARY overrides both to
						// binary.
						if(jsonHash.ContainsKey("unicode"))
							if((string)jsonHash["unicode"] != "0" && 
								(string)jsonHash["unicode"] != "2")
								messageIn.messageType = "sms.unicode";
						if(jsonHash.ContainsKey("encode_hex"))
							if((string)jsonHash["encode_hex"] == "8-BIT-BINARY")
								messageIn.messageType = "sms.binary";

						if(jsonHash.ContainsKey("datetime"))
						{
							// An unparsable datetime leaves sendTime at its default.
							try{messageIn.sendTime = DateTime.Parse((string)jsonHash["datetime"]);} catch{}
						}
						messageIn.receiveTime = DateTime.Now;
						// Each inbound message is treated as a single part, and its id is the
						// sender number.
						messageIn.messageId = messageIn.from;
						messageIn.messagePart = 1;
						messageIn.totalMessageParts = 1;

						try
						{
							// When callbacks are enabled, the value the callback returns decides
							// whether the message is passed on, even if the callback recorded an
							// exception. Callback details are traced only when trace logging is
							// on.
							if(gatewayConfiguration.gatewayInfo.enableHttpCallBacks && 
								GlobalOptions.httpCallbacksEnabled && GlobalOptions.httpCallBacksPostMessageIn)
							{
								isDataValid = httpCallbacks.SendMessageInCallback(moduleName, messageIn, 
									GlobalOptions.httpCallBacksMessageInResponse, true);
								
								if(TraceLogEnabled)
								{
									if(messageIn.httpCallbackInfo != "")
									{
										SaveTraceLogLine(DateTime.Now, TraceLogType.General, messageIn.httpCallbackInfo);
										SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    query:     "+messageIn.httpCallbackQuery);
										SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    result:    "+messageIn.httpCallbackResult);
										SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    action:    "+
											(isDataValid ? "message accepted" : "message blocked"));
									}
								}
						
								if(messageIn.httpCallbackException != null)
								{
									string s = "HTTP callback 'message_in' failed, "+
										(GlobalOptions.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");
									PostEventLog(DateTime.Now, EventError, s, messageIn.httpCallbackException.ToString());
									if(TraceLogEnabled)
										SaveTraceLogLine(DateTime.Now, TraceLogType.General, 
											"    exception: "+s+" "+messageIn.httpCallbackException.Message); 
								}
							}
							if(isDataValid)
							{
								PostMessageIn(messageIn);
								statistics.receivedMessages++;
								PostStatistics(PluginData.SetStatisticsToXml(statistics));
							}
						}
						catch(Exception exception)
						{
							PostEventLog(DateTime.Now, EventError, exception.Message, exception.ToString());
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, exception.Message); 
						}
					}
				}
			}
		}

		/// <summary>
		/// Encodes message text as a hex string and reports the encoding through unicode: 1 with
		/// UTF-16 big-endian bytes and no byte order mark, 0 with one GSM alphabet index per
		/// character. Automatic picks unicode only if some character is in neither GSM set. Text is
		/// cut to 70 or 160 characters for one part, or 67 or 153 per part when more parts are
		/// allowed. Zero or negative maxMessageParts leaves it uncut.
		/// </summary>
		public string GetSmsProMessage(string message, ref string unicode, PluginData.MessageTypeOptions defaultMessageType, int maxMessageParts)
		{
			string hexString = "";
			UnicodeEncoding unicodeEncoding = new UnicodeEncoding(true, false);
			string escChars = PluginData.GsmEscapeCharSet.Replace(" ", "");
			string s = "";
			PluginData.MessageTypeOptions messageType = defaultMessageType;

			//Determine type of message
			if(defaultMessageType == PluginData.MessageTypeOptions.Automatic)
			{
				messageType = GetAutomaticMessageType(message);
			}

			//Encode according to type of message
			if(messageType == PluginData.MessageTypeOptions.Unicode)
			{
				unicode = "1";
				if (maxMessageParts == 1)
				{
					if(message.Length > 70)
					{
						message = message.Substring(0, 70);
					}
				}
				else if (maxMessageParts > 1)
				{
					if(message.Length > 67*maxMessageParts)
					{
						message = message.Substring(0, 67*maxMessageParts);
					}
				}

				// AB gives the bytes 00 41 00 42 and the hex 00410042.
				byte[] bytes = unicodeEncoding.GetBytes(message);

				foreach(byte b in bytes)  
				{
					hexString += b.ToString("X2");
				}
			}
			else
			{
				unicode = "0";
				// CRLF pairs count as one newline.
				message = message.Replace("\r\n", "\n");

				for(int i=0;i<message.Length;i++)
				{
					if(PluginData.GsmDefaultCharSet.IndexOf(message[i]) != -1)
					{
						s += message[i];
					}
					else if(escChars.IndexOf(message[i]) != -1)
					{
						// Escape-set characters become ESC plus the default-set character at the
						// input's position in GsmEscapeCharSet. That position is taken in the
						// unstripped string, so its spaces count toward the index.
						s += "\u001B" + PluginData.GsmDefaultCharSet[PluginData.GsmEscapeCharSet.IndexOf(message[i])];
					}
					else
					{
						// Characters in neither set become ?.
						s +="?";
					}
				}
				// Limits count characters after escaping, so each escaped character uses two; 161
				// plain characters in one part become 160.
				if (maxMessageParts == 1)
				{
					if(s.Length > 160)
					{
						s = s.Substring(0, 160);
					}
				}
				else if (maxMessageParts > 1)
				{
					if(s.Length > 153*maxMessageParts)
					{
						s = s.Substring(0, 153*maxMessageParts);
					}
				}

				// A cut that splits an escape pair leaves a trailing ESC, which is removed; a cut
				// at 160 that ends in ESC leaves 159 characters.
				s = s.TrimEnd('\x1B');

				byte[] bytes = new byte[s.Length];

				for(int i=0;i<s.Length;i++)
				{
					// Each character becomes its index in GsmDefaultCharSet; any character not
					// found there becomes 0x3F.
					if(PluginData.GsmDefaultCharSet.IndexOf(s[i]) >= 0)
					{
						bytes[i] = Convert.ToByte(PluginData.GsmDefaultCharSet.IndexOf(s[i]));
					}
					else
					{
						bytes[i] = 0x3F;
					}
				}

				// Each index becomes two uppercase hex digits.
				foreach(byte b in bytes)  
				{
					hexString += b.ToString("X2");
				}
			}
			
			return hexString;
		}

		/// <summary>
		/// Returns StandardText unless some character is missing from both GSM sets, stopping at
		/// the first such character; an empty message is StandardText.
		/// </summary>
		private PluginData.MessageTypeOptions GetAutomaticMessageType(string message)
		{
			int i;
			PluginData.MessageTypeOptions messageType = PluginData.MessageTypeOptions.StandardText;
			string messageChars = PluginData.GsmDefaultCharSet + PluginData.GsmEscapeCharSet.Replace(" ", "");

			for(i=0;messageType == PluginData.MessageTypeOptions.StandardText && i < message.Length;i++)
			{
				if (messageChars.IndexOf(message[i]) == -1)
				{
					messageType = PluginData.MessageTypeOptions.Unicode;
				}
			}

			return messageType;
		}

		/// <summary>
		/// Maps a numeric error code from a send reply to a fixed English description. Any code not
		/// listed, including -1 for a missing error_no, gives Unknown error.
		/// </summary>
		public static string GetSmsProErrorText(int errorCode)
		{
			string errorText = "Unknown error";

			if (errorCode == 8) { errorText = "Operator determined barring"; }
			if (errorCode == 10) { errorText = "Call barred"; }
			if (errorCode == 21) { errorText = "Short message transfer rejected"; }
			if (errorCode == 27) { errorText = "Destination out of service"; }
			if (errorCode == 28) { errorText = "Unidentified subscriber"; }
			if (errorCode == 29) { errorText = "Facility rejected"; }
			if (errorCode == 30) { errorText = "Unknown subscriber"; }
			if (errorCode == 31) { errorText = "Normal unspecified"; }
			if (errorCode == 34) { errorText = "GSM module Error"; }
			if (errorCode == 38) { errorText = "Network out of order"; }
			if (errorCode == 41) { errorText = "Temporary failure"; }
			if (errorCode == 42) { errorText = "Congestion"; }
			if (errorCode == 47) { errorText = "Resources unavailable, unspecified"; }
			if (errorCode == 50) { errorText = "Requested facility not subscribed"; }
			if (errorCode == 69) { errorText = "Requested facility not implemented"; }
			if (errorCode == 81) { errorText = "Invalid short message transfer reference value"; }
			if (errorCode == 95) { errorText = "Invalid message, unspecified"; }
			if (errorCode == 96) { errorText = "Invalid mandatory information"; }
			if (errorCode == 97) { errorText = "Message type non-existent or not implemented"; }
			if (errorCode == 98) { errorText = "Message not compatible with short message protocol state"; }
			if (errorCode == 99) { errorText = "Information element non-existent or not implemented"; }
			if (errorCode == 102) { errorText = "Timer expiry"; }
			if (errorCode == 111) { errorText = "Protocol error, unspecified"; }
			if (errorCode == 127) { errorText = "Interworking, unspecified"; }
			if (errorCode == 128) { errorText = "Telematic interworking not supported"; }
			if (errorCode == 129) { errorText = "Short message Type 0 not supported"; }
			if (errorCode == 130) { errorText = "Cannot replace short message"; }
			if (errorCode == 143) { errorText = "Unspecified TP-PID error"; }
			if (errorCode == 144) { errorText = "Data coding scheme (alphabet) not supported"; }
			if (errorCode == 145) { errorText = "Message class not supported"; }
			if (errorCode == 159) { errorText = "Unspecified TP-DCS error"; }
			if (errorCode == 160) { errorText = "Command cannot be auctioned"; }
			if (errorCode == 161) { errorText = "Command unsupported"; }
			if (errorCode == 175) { errorText = "Unspecified TP-Command error"; }
			if (errorCode == 176) { errorText = "TPDU not supported"; }
			if (errorCode == 192) { errorText = "SC busy"; }
			if (errorCode == 193) { errorText = "No SC subscription"; }
			if (errorCode == 194) { errorText = "SC system failure"; }
			if (errorCode == 195) { errorText = "Invalid SME address"; }
			if (errorCode == 196) { errorText = "Destination SME barred"; }
			if (errorCode == 197) { errorText = "SM Rejected-Duplicate SM"; }
			if (errorCode == 198) { errorText = "TP-VPF not supported"; }
			if (errorCode == 199) { errorText = "TP-VP not supported"; }
			if (errorCode == 208) { errorText = "D0 SIM SMS storage full"; }
			if (errorCode == 209) { errorText = "No SMS storage capability in SIM"; }
			if (errorCode == 210) { errorText = "Error in MS"; }
			if (errorCode == 211) { errorText = "Memory Capacity Exceeded"; }
			if (errorCode == 212) { errorText = "SIM Application Toolkit Busy"; }
			if (errorCode == 213) { errorText = "SIM data download error"; }
			if (errorCode == 224) { errorText = "Card reply timeout error"; }
			if (errorCode == 225) { errorText = "SIM reply timeout error (SMS PRO proprietary code)"; }
			if (errorCode == 226) { errorText = "Missing SIM  (SMS PRO proprietary code)"; }
			if (errorCode == 227) { errorText = "The number was blocked by the ACR rules (SMS PRO proprietary code)"; }
			if (errorCode == 228) { errorText = "Timeout receiving a reply from the ACR (SMS PRO proprietary code)"; }
			if (errorCode == 229) { errorText = "Timeout attempting to connect to ACR (SMS PRO proprietary code)"; }
			if (errorCode == 230) { errorText = "An invalid format was given as the destination number (SMS PRO proprietary code)"; }
			if (errorCode == 231) { errorText = "No route was found by the ACR for the destination number (SMS PRO proprietary code)"; }
			if (errorCode == 232) { errorText = "Gateway message queue is full  (SMS PRO proprietary code)"; }
			if (errorCode == 233) { errorText = "No matching group found for message (SMS PRO proprietary code)"; }
			if (errorCode == 240) { errorText = "SMPP: Invalid ESME Password (SMS PRO proprietary code)"; }
			if (errorCode == 241) { errorText = "SMPP: Bind Failed (SMS PRO proprietary code)"; }
			if (errorCode == 242) { errorText = "Message is too long (SMS PRO proprietary code)"; }
			if (errorCode == 243) { errorText = "Invalid message format, for example: content does not match encoding type (SMS PRO proprietary code)"; }
			if (errorCode == 255) { errorText = "Unspecified error cause"; }
			if (errorCode == 300) { errorText = "ME failure"; }
			if (errorCode == 301) { errorText = "SMS service of ME reserved"; }
			if (errorCode == 302) { errorText = "Operation not allowed"; }
			if (errorCode == 303) { errorText = "Operation not supported"; }
			if (errorCode == 304) { errorText = "Invalid PDU mode parameter"; }
			if (errorCode == 305) { errorText = "Invalid text mode parameter"; }
			if (errorCode == 310) { errorText = "SIM not inserted"; }
			if (errorCode == 311) { errorText = "SIM PIN required"; }
			if (errorCode == 312) { errorText = "PH-SIM PIN required"; }
			if (errorCode == 313) { errorText = "SIM failure"; }
			if (errorCode == 314) { errorText = "SIM busy"; }
			if (errorCode == 315) { errorText = "SIM wrong"; }
			if (errorCode == 316) { errorText = "SIM PUK required"; }
			if (errorCode == 317) { errorText = "SIM PIN2 required"; }
			if (errorCode == 318) { errorText = "SIM PUK2 required"; }
			if (errorCode == 320) { errorText = "Memory failure"; }
			if (errorCode == 321) { errorText = "Invalid memory index"; }
			if (errorCode == 322) { errorText = "Memory full"; }
			if (errorCode == 330) { errorText = "SMSC address unknown"; }
			if (errorCode == 331) { errorText = "No network service"; }
			if (errorCode == 332) { errorText = "Network timeout"; }
			if (errorCode == 340) { errorText = "NO +CNMA ACK EXPECTED"; }
			if (errorCode == 500) { errorText = "Unknown error"; }
			if (errorCode == 512) { errorText = "MM establishment failure"; }
			if (errorCode == 513) { errorText = "Lower layer failure"; }
			if (errorCode == 514) { errorText = "CP error"; }

			return errorText;
		}

		/// <summary>
		/// Maps a nonzero delivery confirmation code to a description; codes not listed, including
		/// -1, give the generic unknown text.
		/// </summary>
		public static string GetSmsProConfirmationErrorText(int errorCode)
		{
			string errorText = "Unknown or manufacturer specific error";

			if (errorCode == 64) { errorText = "Remote procedure error"; }
			if (errorCode == 65) { errorText = "Incompatible destination"; }
			if (errorCode == 66) { errorText = "Connection rejected by SME"; }
			if (errorCode == 67) { errorText = "Not obtainable"; }
			if (errorCode == 68) { errorText = "Quality of service not available"; }
			if (errorCode == 69) { errorText = "No interworking available"; }
			if (errorCode == 70) { errorText = "SM Validity Period Expired"; }
			if (errorCode == 71) { errorText = "SM Deleted by originating SME"; }
			if (errorCode == 72) { errorText = "SM Deleted by SC Administration"; }
			if (errorCode == 73) { errorText = "SM does not exist. The SM may have previously existed in the SC but the SC no longer has knowledge of it or the SM may never have previously existed in the SC"; }
			if (errorCode == 96) { errorText = "Congestion"; }
			if (errorCode == 97) { errorText = "SME busy"; }
			if (errorCode == 98) { errorText = "No response from SME"; }
			if (errorCode == 99) { errorText = "Service rejected"; }
			if (errorCode == 100) { errorText = "Quality of service not available"; }
			if (errorCode == 101) { errorText = "Error in SME"; }

			return errorText;
		}

		/// <summary>
		/// Increments the counter held in statistics, so it persists with them, and wraps to 0 once
		/// it would exceed 4294967295; from 4294967295 the next value returned is 0.
		/// </summary>
		private long GetSequenceNumber()
		{
			statistics.lastSequenceNumber++;

			if (statistics.lastSequenceNumber > 4294967295)
			{
				statistics.lastSequenceNumber = 0;
			}

			return statistics.lastSequenceNumber;
		}

		/// <summary>
		/// Fails every pending message regardless of age; CloseConnections uses it.
		/// </summary>
		private bool RemovePendingPackets()
		{
			return RemoveTimeoutPendingPackets(true);
		}

		/// <summary>
		/// Fails only pending messages older than sendPacketTimeout.
		/// </summary>
		private bool RemoveTimeoutPackets()
		{
			return RemoveTimeoutPendingPackets(false);
		}

		/// <summary>
		/// Posts a timeout failure for each selected pending record and removes it. Removal happens
		/// after the scan because an ArrayList cannot change while foreach enumerates it. Returns
		/// true if anything was removed, which StateMachine treats as a dead connection.
		/// </summary>
		private bool RemoveTimeoutPendingPackets(bool forceTimeout)
		{
			bool hasTimedOutPackets = false;
			ArrayList removeList = new ArrayList();

			foreach(PendingMessageRecord r in pendingMessageOutList)
			{
				if(forceTimeout || IsTimeout(ref r.sendTime, sendPacketTimeout))
				{
					if(r.messageRecord != null)
					{
						Weldador.PluginThread.MessageOutResultInfo messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
						messageOutResult.recordId = ((Weldador.PluginThread.MessageOutInfo)r.messageRecord).recordId;
						messageOutResult.message = ((Weldador.PluginThread.MessageOutInfo)r.messageRecord).message;
						messageOutResult.messageType = ((Weldador.PluginThread.MessageOutInfo)r.messageRecord).messageType;
						messageOutResult.pdu = r.packet;
						messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
						messageOutResult.statusText = Resources.GetString("SMSPRO.ErrorText.Timeout");
						// The messageId is blank because no reply arrived for this message.
						messageOutResult.messageId = "";
						PostMessageOutResult(messageOutResult);
						statistics.failedMessages++;
						PostStatistics(PluginData.SetStatisticsToXml(statistics));
					}
					removeList.Add(r);
				}
			}

			foreach(PendingMessageRecord r in removeList)
			{
				pendingMessageOutList.Remove(r);
				hasTimedOutPackets = true;
			}

			return hasTimedOutPackets;
		}
		
		/// <summary>
		/// Tears the link down and resets to Idle so the next StateMachine pass reconnects.
		/// Outbound work is refused first, then the socket is closed and dropped and every pending
		/// message is failed. Finally the statistics are posted with serverName cleared.
		/// </summary>
		private void CloseConnections()
		{
			AcceptMessageOut = false;
			authenticated = false;
			UpdateStatus(false, SendEnabled, ReceiveEnabled, Resources.GetString("Status.Initializing"));
			if (ipConnection != null && ipConnection.IsPortOpen)
			{
				ipConnection.ClosePort();
			}
			ipConnection = null;
			state = State.Idle;
			RemovePendingPackets();
			statistics.serverName = "";
			PostStatistics(PluginData.SetStatisticsToXml(statistics));
		}

		/// <summary>
		/// Drains the connection's communication lines every pass and writes them to the trace log
		/// by direction when communication logging is on. When logging is off, the lines are still
		/// drained and discarded.
		/// </summary>
		private void CheckTracelog()
		{
			if(ipConnection != null)
			{
				CommunicationLine communicationLine = ipConnection.GetCommunicationLine();
				while (communicationLine != null)
				{
					if(gatewayConfiguration.gatewayInfo.logCommunicationToFile)
					{
						switch(communicationLine.communicationType)
						{
							case CommunicationType.Send:
								SaveTraceLogLine(
									DateTime.Now,
									TraceLogType.Send,
									communicationLine.communicationLog);
								break;
							case CommunicationType.Receive:
								SaveTraceLogLine(
									DateTime.Now,
									TraceLogType.Receive,
									communicationLine.communicationLog); 
								break;
							default:
								SaveTraceLogLine(
									DateTime.Now,
									TraceLogType.General,
									communicationLine.communicationLog);
								break;
						}
					}
					communicationLine = ipConnection.GetCommunicationLine();
				}
			}
		}

		private bool IsValidPdu(string commandResult)
		{
			bool valid = false;

			// Accepts only strings of at least 20 characters made of hex digits in either case; 19
			// hex digits, a single G or an empty string all fail.
			if(commandResult.Length >= 20) 
			{
				valid = true;
			}

			for(int i = 0; i < commandResult.Length; i++)
			{
				string chars = "0123456789ABCDEFabcdef";
				if(!chars.Contains(commandResult[i].ToString())) 
				{
					valid = false;
				}
			}

			return valid;
		}

		//Compares the string against a given pattern.
		private bool CompareWildcard(string WildString, string Mask, bool IgnoreCase)
		{
			// Matches WildString against Mask, where ? matches any one character and * a run,
			// recursing on the rest of both strings at each candidate split; RetFlag stays true,
			// so results are plain true or false. A * followed by more mask characters consumes at
			// least one character, so abc matches a*c but ac does not. A trailing * matches
			// nothing, so ab matches ab*.
			bool RetFlag = true;
			int Mask_C = 0;
			int WildString_C = 0;

			// Loop through all chars in the source string
			for (WildString_C = 0; WildString_C != WildString.Length; WildString_C++)
			{
				//Check for pattern size
				if (Mask_C > Mask.Length - 1)
					return (RetFlag ? false : true);

				// No wild-cards, compare both chars directly
				switch(Mask[Mask_C])
				{
					case '?':
						// Single char wildcard
					break;

					// Mask exhausted while the string still has characters means no match.
					case '*':
						// Multiple char wildcard
						if (Mask_C + 1 == Mask.Length)
							return (RetFlag);

						while (WildString_C != WildString.Length)
						{
							if (CompareWildcard(WildString.Substring (WildString_C + 1), Mask.Substring(Mask_C + 1), IgnoreCase))
							{
								return (RetFlag);
							}
							else
							{
								WildString_C++;
							}
						}
						return (RetFlag ? false : true);

					default:
						if (IgnoreCase == false && WildString[WildString_C] != Mask[Mask_C])
							return (RetFlag ? false : true);
						if (IgnoreCase == true  && char.ToLower(WildString[WildString_C]) != char.ToLower(Mask[Mask_C]))
							return (RetFlag ? false : true);

					break;
				}
   
				Mask_C++;
			}

			// Once the string is used up, the mask must be at its end or at a ; or *, so ab also
			// matches ab;x.
			if (WildString_C == WildString.Length)
				if (Mask_C == Mask.Length || Mask[Mask_C] == ';' || Mask[Mask_C] == '*')
					return (RetFlag);

			return (RetFlag ? false : true);
		}

	}
}
