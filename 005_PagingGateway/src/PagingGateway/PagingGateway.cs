using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;

namespace PagingGateway
{
	/// <summary>
	/// Paging gateway.
	/// </summary>
	public class PagingGateway : Weldador.GatewayPluginThread
	{
		private PluginData.Gateway gatewayConfiguration = new PluginData.Gateway();
		private PluginData.GatewayStatistics statistics = new PluginData.GatewayStatistics();
		private DateTime lastCleanupTime = DateTime.Now;
		public Weldador.PluginThread.MessageOutInfo messageOut;
		public PluginData.PagingServiceInfo messageOutService;
		private TimeSpan sendActivityTimeout = new TimeSpan(0, 5, 0);
		private TimeSpan callInterval = new TimeSpan(0, 1, 0);

		private string gatewayId;
		private string gatewayName;
		private string gatewayStatus = "";

		#region Thread construct - Run
		public PagingGateway(string gatewayId, Hashtable configuration) : base(gatewayId, "", configuration)
		{
			try 
			{
				this.gatewayId = gatewayId;
				
				// Load configuration items specific for Module thread.
				gatewayName = GetHashtableValue(configuration, "GatewayName", "");
				moduleName = gatewayName;
				
				Configuration = GetHashtableValue(configuration, "Configuration", "");
				string logFolderPath = GetHashtableValue(configuration, "LogFolderPath", "");
				if (logFolderPath != "")
				{
					TraceLogFolderPath = logFolderPath;
				}
				
				LoadStatistics(configuration);
			}
			catch (Exception ex)
			{
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
#if (DEBUG)
				Debug.WriteLine(ex.ToString(), gatewayName);
#endif
			}
		}

		public void Run()
		{
			Start();
			
			// Read and apply initial configuration, and set status to initializing.
			try
			{
				LoadConfiguration();
				UpdateStatus("Status", Resources.GetString("GatewayBase.Status.Initializing"));
				PostEventLog(DateTime.Now, EventInformation, string.Format(Resources.GetString("GatewayBase.GatewayStarted"), moduleName), "");
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, string.Format(Resources.GetString("GatewayBase.GatewayStarted"), moduleName));
				}
			}
			catch (Exception ex)
			{
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
#if (DEBUG)
				Debug.WriteLine(ex.ToString(), gatewayName);
#endif
			}
			
			// Accept messages for Host and update status with Running and status message ready.
			ConcurrentCalls = GetMaxBatchCalls();
			AcceptMessageOut = true;
			UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);			

			// Run this loop until Stop() is called via OnStop() on host thread.
			while (!Stopping)
			{
				try
				{
					// Get messages from host.
					HandleMessageListFromHost();

					// Run state machine.
					StateMachine();

					// Clear statistics as requested from host.
					if (ClearStatistics)
					{
						statistics = PluginData.ClearStatistics(statistics);
						PostStatistics(PluginData.SetStatisticsToXml(statistics));
						ClearStatistics = false;
					}

					// Cleanup transactions that are waiting for too long.
					if (IsTimeout(ref lastCleanupTime, new TimeSpan(0, 2, 0)))
					{
						CleanupTimedOutMessage();
						lastCleanupTime = DateTime.Now;
					}
				}
				catch (Exception ex)
				{
					PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
#if (DEBUG)
					Debug.WriteLine(ex.ToString(), gatewayName);
#endif
				}
				
				// Need a break here, or module will drain all CPU-power.
				if (messageOut == null)
				{
					System.Threading.Thread.Sleep(250);
				}
				else
				{
					System.Threading.Thread.Sleep(10);
				}

			}

			try
			{
				// Stop accepting messages, clean up and set status to 'Stopped'.
				UpdateStatus(false, false, false, Resources.GetString("GatewayBase.Status.Initializing"));
				AcceptMessageOut = false;
				CleanupAllMessages();
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
				PostEventLog(DateTime.Now, EventInformation, string.Format(Resources.GetString("GatewayBase.GatewayStopped"), moduleName), "");
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, string.Format(Resources.GetString("GatewayBase.GatewayStopped"), moduleName));
				}
                
                // Close connectionLine
                if (connectionLine != null)
                {
                    connectionLine.Close();
                }
			}
			catch (Exception ex)
			{
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
#if (DEBUG)
				Debug.WriteLine(ex.ToString(), gatewayName);
#endif
			}

			// The host process shoud have closed this module thread and will not get the following update.
			SetStopped();
			UpdateStatus("Status", Resources.GetString("GatewayBase.Status.Stopped"));
		}
		#endregion

		#region Methods
		private void CleanupAllMessages()
		{
			Weldador.PluginThread.MessageOutResultInfo messageOutResult = null;
			Weldador.PluginThread.MessageOutInfo messageOutInfo = null;

			if (messageOut != null)
			{
				messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
				messageOutResult.recordId = messageOut.recordId;
				messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResult.messageType = messageOut.messageType;
				messageOutResult.isSendAttempt = false;
				PostMessageOutResult(messageOutResult);
				statistics.failedMessages++;
				messageOut = null;
			}

			messageOutInfo = GetMessageOut();
			while (messageOutInfo != null)
			{
				messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
				messageOutResult.recordId = messageOutInfo.recordId;
				messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResult.messageType = messageOutInfo.messageType;
				messageOutResult.isSendAttempt = false;
				PostMessageOutResult(messageOutResult);
				statistics.failedMessages++;
				messageOutInfo = GetMessageOut();
			}
		}

		private void CleanupTimedOutMessage()
		{
			Weldador.PluginThread.MessageOutResultInfo messageOutResult;
			ArrayList messageOutListCopy = new ArrayList();
			long failedMessages = statistics.failedMessages;

			// Check message out messageOutInfo.
			if (messageOut != null &&
				IsTimeout(ref messageOut.sendStartTime, this.sendActivityTimeout))
			{
				messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
				messageOutResult.recordId = messageOut.recordId;
				messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("StatusText.Error.SendTimeout");
				messageOutResult.messageType = messageOut.messageType;
				messageOutResult.isSendAttempt = false;
				PostMessageOutResult(messageOutResult);
				messageOut = null;
				statistics.failedMessages++;
			}

			// Find entries in waiting queue that have passed sendActivityTimeout by checking when last bytes has been sent.
			foreach (Weldador.PluginThread.MessageOutInfo message in messageOutList)
			{
				if (IsTimeout(ref message.sendStartTime, this.sendActivityTimeout))
				{
					messageOutListCopy.Add(message);
				}
			}

			// Clean up and post timeout error.
			foreach (Weldador.PluginThread.MessageOutInfo message in messageOutListCopy)
			{
				messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
				messageOutResult.recordId = message.recordId;
				messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("StatusText.Error.SendTimeout");
				messageOutResult.messageType = message.messageType;
				messageOutResult.isSendAttempt = false;
				PostMessageOutResult(messageOutResult);
				statistics.failedMessages++;
			}

			if (failedMessages != statistics.failedMessages)
			{
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
			}
		}

		/// <summary>
		/// Cleanup messages in waiting queue.
		/// </summary>
		private void CleanupUnhandledMessageOutList()
		{
			Weldador.PluginThread.MessageOutResultInfo messageOutResult = null;
			Weldador.PluginThread.MessageOutInfo messageOutInfo = null;
			ArrayList messageOutListCopy = new ArrayList();
			
			messageOutInfo = GetMessageOut(); // empty gateway plugin queue
			while (messageOutInfo != null)
			{
				messageOutListCopy.Add(messageOutInfo);
				messageOutInfo = GetMessageOut();
			}
			while (messageOutListCopy != null && messageOutListCopy.Count > 0)
			{
				messageOutInfo = (Weldador.PluginThread.MessageOutInfo)messageOutListCopy[0];
				messageOutListCopy.RemoveAt(0);
				messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
				messageOutResult.recordId = messageOutInfo.recordId;
				messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResult.messageType = messageOutInfo.messageType;
				messageOutResult.isSendAttempt = false;
				PostMessageOutResult(messageOutResult);
				statistics.failedMessages++;
			}
		}

		private int GetMaxBatchCalls()
		{
			int maxBatchCall = 1;
			foreach (PluginData.PagingServiceInfo pagingServiceInfo in gatewayConfiguration.gatewayInfo.serviceList)
			{
				if (pagingServiceInfo.maximumBatch > maxBatchCall)
				{
					maxBatchCall = pagingServiceInfo.maximumBatch;
				}
			}
			if (maxBatchCall > 100)
				maxBatchCall = 100;

			return maxBatchCall;
		}

		/// <summary>
		/// Load configuration from xml doc.
		/// </summary>
		private void LoadConfiguration()
		{
			try
			{
				gatewayConfiguration = PluginData.GetGatewayConfigurationFromXml(Configuration);

				SendEnabled = gatewayConfiguration.sendEnabled;
				ReceiveEnabled = gatewayConfiguration.receiveEnabled;
                
				if (SendEnabled && ReceiveEnabled)
					gatewayStatus = Resources.GetString("GatewayBase.Status.SendReceiveReady");
				else if ((SendEnabled))
					gatewayStatus = Resources.GetString("GatewayBase.Status.SendReady");
				else if ((ReceiveEnabled))
					gatewayStatus = Resources.GetString("GatewayBase.Status.ReceiveReady");

				TraceLogEnabled = gatewayConfiguration.gatewayInfo.logCommunicationToFile;

				this.quietHoursList = Weldador.PluginThread.ParseQuietHourList(gatewayConfiguration.gatewayInfo.quietHours);
			}
			catch (Exception ex)
			{
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}
		}
		#endregion

		#region Statistics
		private void LoadStatistics(Hashtable message)
		{
			try
			{
				statistics = PluginData.GetStatisticsFromXml(GetHashtableValue(message, "Statistics", ""));
			}
			catch
			{
				// error reading statistics info
			}
		}
		#endregion

		#region State machine
		SmtpProtocol smtpProtocol;
		WctpProtocol wctpProtocol;
		ILineInterface connectionLine;

		class MessageIdRecord
		{
			public DateTime sendTime = DateTime.Now;
			public string messageId = "";
		}

		private DateTime sendStartTime = DateTime.Now;
		private TimeSpan sendTimeout = new TimeSpan(0, 4, 0);

		private DateTime lastConnectionCheck = DateTime.Now;
		private string[] quietHoursList = new string[0];
		private bool isQuietHour = false;

		private void StateMachine()
		{
			ArrayList messageOutResultList;

			PluginData.PagingServiceInfo defaultService = null;

			// Is configuration changed
			if (ConfigurationChanged)
			{
				LoadConfiguration();
				UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
			}

			CheckPauseResume();
  
			// Check messages in from host.
			if (SendEnabled)
			{
				// Get messageOutInfo from Host. This should not be done if connection is active.
				if (connectionLine == null && messageOut == null)
				{
					messageOut = GetMessageOut();
					if (messageOut != null)
					{
						if (!gatewayConfiguration.gatewayInfo.allowFrom)
						{
							messageOut.from = "";
						}
						messageOut.sendStartTime = DateTime.Now;
						lastCleanupTime = DateTime.Now;
						messageOutService = null;
						foreach (PluginData.PagingServiceInfo pagingServiceInfo in gatewayConfiguration.gatewayInfo.serviceList)
						{
							if (pagingServiceInfo.defaultService)
							{
								defaultService = pagingServiceInfo;
							}

							if (pagingServiceInfo.messageType.ToLowerInvariant() == messageOut.messageType.ToLowerInvariant()
								&& messageOutService == null)
							{
								messageOutService = pagingServiceInfo;
							}
						}

						if (messageOutService == null)
						{
							messageOutService = defaultService;
						}

						messageOutService.dateFormat = Weldador.ThreadBase.GlobalOptions.dateFormat;
						messageOutService.timeFormat = Weldador.ThreadBase.GlobalOptions.timeFormat;
						messageOut.to = Weldador.PluginThread.GetToAddressFromTemplate(messageOutService.numberTemplate, messageOut.to);

                        ConnectionProperties connectionProperties;
						switch (messageOutService.protocol)
						{
							case PluginData.PagingProtocol.TAPOverModem:
								connectionProperties = new ConnectionProperties();
								connectionProperties.pagingServiceInfo = messageOutService;
								connectionProperties.connectionString = GatewayInfo.comPort.Trim() + ":" + messageOutService.baudrate.Trim();
								connectionProperties.modemReset = GatewayInfo.modemReset;
								connectionProperties.modemInitialization = GatewayInfo.modemInitialization;
								connectionLine = new ModemConnection(connectionProperties, new TapProtocol(messageOutService));
                                connectionLine.MessageOut = messageOut;
								break;

							case PluginData.PagingProtocol.TAPOverSerial:
								connectionProperties = new ConnectionProperties();
								connectionProperties.pagingServiceInfo = messageOutService;
								connectionProperties.connectionString = GatewayInfo.comPort.Trim() + ":" + messageOutService.baudrate.Trim();
								connectionLine = new SerialConnection(connectionProperties, new TapProtocol(messageOutService));
                                connectionLine.MessageOut = messageOut;
								break;

							case PluginData.PagingProtocol.TAPOverInternet:
								connectionProperties = new ConnectionProperties();
								connectionProperties.pagingServiceInfo = messageOutService;
								connectionProperties.connectionString = messageOutService.accessNumber + ":" + messageOutService.accessNumberPort.ToString();
								connectionLine = new IpConnection(connectionProperties, new TapProtocol(messageOutService));
                                connectionLine.MessageOut = messageOut;
								break;

							case PluginData.PagingProtocol.UCPOverModem:
                                connectionProperties = new ConnectionProperties();
								connectionProperties.pagingServiceInfo = messageOutService;
								connectionProperties.connectionString = GatewayInfo.comPort.Trim() + ":" + messageOutService.baudrate.Trim();
								connectionProperties.modemReset = GatewayInfo.modemReset;
								connectionProperties.modemInitialization = GatewayInfo.modemInitialization;
								connectionLine = new ModemConnection(connectionProperties, new UcpProtocol(messageOutService));
                                connectionLine.MessageOut = messageOut;
								break;

							case PluginData.PagingProtocol.UCPOverSerial:
                                connectionProperties = new ConnectionProperties();
								connectionProperties.pagingServiceInfo = messageOutService;
								connectionProperties.connectionString = GatewayInfo.comPort.Trim() + ":" + messageOutService.baudrate.Trim();
								connectionLine = new SerialConnection(connectionProperties, new UcpProtocol(messageOutService));
                                connectionLine.MessageOut = messageOut;
								break;

							case PluginData.PagingProtocol.UCPOverInternet:
								connectionProperties = new ConnectionProperties();
								connectionProperties.pagingServiceInfo = messageOutService;
								connectionProperties.connectionString = messageOutService.accessNumber + ":" + messageOutService.accessNumberPort.ToString();
								connectionLine = new IpConnection(connectionProperties, new UcpProtocol(messageOutService));
                                connectionLine.MessageOut = messageOut;
								break;

							case PluginData.PagingProtocol.SNPPOverInternet:
								connectionProperties = new ConnectionProperties();
								connectionProperties.pagingServiceInfo = messageOutService;
								connectionProperties.connectionString = messageOutService.accessNumber + ":" + messageOutService.accessNumberPort.ToString();
								connectionLine = new IpConnection(connectionProperties, new SnppProtocol(messageOutService));
                                connectionLine.MessageOut = messageOut;
								break;

							case PluginData.PagingProtocol.WCTPOverInternet:
								wctpProtocol = new WctpProtocol();
								wctpProtocol.MessageOutService = messageOutService;
								wctpProtocol.MessageOut = messageOut;
								break;

							case PluginData.PagingProtocol.SMTPOverInternet:
								smtpProtocol = new SmtpProtocol();
								smtpProtocol.MessageOutService = messageOutService;
								smtpProtocol.MessageOut = messageOut;
								break;

							case PluginData.PagingProtocol.ModemCommand:
								connectionProperties = new ConnectionProperties();
								connectionProperties.pagingServiceInfo = messageOutService;
								connectionProperties.connectionString = GatewayInfo.comPort.Trim() + ":" + messageOutService.baudrate.Trim();
								connectionLine = new SerialConnection(connectionProperties, new ModemCommandProtocol(messageOutService));
                                connectionLine.MessageOut = messageOut;
								break;
						}

						sendStartTime = DateTime.Now;
					}
				}

				// Protocol handling
				if (connectionLine != null)
				{
					Protocol.Response response = connectionLine.StateMachine();
					switch (response)
					{
						case Protocol.Response.GetNextBatchCall:
							string messageType = messageOut.messageType;
							messageOutResultList = connectionLine.GetMessageOutResultList(false);
							if (messageOutResultList != null)
							{
								foreach (Weldador.PluginThread.MessageOutResultInfo messageOutResult in messageOutResultList)
								{
									SendMessageOutResult(messageOutResult);
								}
							}

							Weldador.PluginThread.MessageOutInfo messageOutTemp = GetMessageOut(messageType);
							if (messageOutTemp != null)
							{
								messageOutTemp.to = Weldador.PluginThread.GetToAddressFromTemplate(messageOutService.numberTemplate, messageOutTemp.to);
								if (!gatewayConfiguration.gatewayInfo.allowFrom)
								{
									messageOutTemp.from = "";
								}
								messageOut = messageOutTemp;
								sendStartTime = DateTime.Now;
							}
							connectionLine.MessageOut = messageOutTemp;
							CheckEventlog();
							CheckTracelog();

							break;
						case Protocol.Response.Done:
							messageOutResultList = connectionLine.GetMessageOutResultList(true);
							if (messageOutResultList != null)
							{
								foreach (Weldador.PluginThread.MessageOutResultInfo messageOutResult in messageOutResultList)
								{
									SendMessageOutResult(messageOutResult);
								}
							}
							CheckEventlog();
							CheckTracelog();
							connectionLine.Close();
							connectionLine = null;
							messageOut = null;
							break;
						default:
							messageOutResultList = connectionLine.GetMessageOutResultList(false);
							if (messageOutResultList != null)
							{
								foreach (Weldador.PluginThread.MessageOutResultInfo messageOutResult in messageOutResultList)
								{
									SendMessageOutResult(messageOutResult);
								}
							}
							CheckEventlog();
							CheckTracelog();
							break;
					}

					// Check if send timeout
					if ((messageOut != null) && 
						(IsTimeout(ref sendStartTime, sendTimeout)))
					{
						Weldador.PluginThread.MessageOutResultInfo messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
						messageOutResult.recordId = messageOut.recordId;
						messageOutResult.message = messageOut.message;
						messageOutResult.messageType = messageOut.messageType;
						messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
						messageOutResult.statusText = Resources.GetString("StatusText.Error.SendTimeout");
						SendMessageOutResult(messageOutResult);
						PostEventLog(DateTime.Now, EventError, Resources.GetString("StatusText.Error.SendTimeout"), "");
						CheckEventlog();
						CheckTracelog();

						connectionLine.Close();
						connectionLine = null;
						messageOut = null;
					}
				}
				else if (smtpProtocol != null)
				{
					CheckEventlog();
					CheckTracelog();

					if (smtpProtocol.MessageOutResult != null)
					{
						SendMessageOutResult(smtpProtocol.MessageOutResult);
						smtpProtocol = null;
						messageOut = null;
					}

					// Check if send timeout
					if ((messageOut != null) && 
						(IsTimeout(ref sendStartTime, sendTimeout)))
					{
						Weldador.PluginThread.MessageOutResultInfo messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
						messageOutResult.recordId = messageOut.recordId;
						messageOutResult.message = messageOut.message;
						messageOutResult.messageType = messageOut.messageType;
						messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
						messageOutResult.statusText = Resources.GetString("StatusText.Error.SendTimeout");
						SendMessageOutResult(messageOutResult);
						PostEventLog(DateTime.Now, EventError, Resources.GetString("StatusText.Error.SendTimeout"), "");
						smtpProtocol = null;
						messageOut = null;
					}
				}
				else if (wctpProtocol != null)
				{
					CheckEventlog();
					CheckTracelog();

					if (wctpProtocol.MessageOutResult != null)
					{
						SendMessageOutResult(wctpProtocol.MessageOutResult);
						wctpProtocol = null;
						messageOut = null;
					}

					// Check if send timeout
					if ((messageOut != null) && 
						(IsTimeout(ref sendStartTime, sendTimeout)))
					{
						Weldador.PluginThread.MessageOutResultInfo messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
						messageOutResult.recordId = messageOut.recordId;
						messageOutResult.message = messageOut.message;
						messageOutResult.messageType = messageOut.messageType;
						messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
						messageOutResult.statusText = Resources.GetString("StatusText.Error.SendTimeout");
						SendMessageOutResult(messageOutResult);
						PostEventLog(DateTime.Now, EventError, Resources.GetString("StatusText.Error.SendTimeout"), "");
						wctpProtocol = null;
						messageOut = null;
					}
				}
				else if (messageOut != null)
				{
					Weldador.PluginThread.MessageOutResultInfo messageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
					messageOutResult.recordId = messageOut.recordId;
					messageOutResult.message = messageOut.message;
					messageOutResult.messageType = messageOut.messageType;
					messageOutResult.statusCode = Weldador.PluginThread.STATUSCODE_SENDERROR;
					messageOutResult.statusText = Resources.GetString("StatusText.Error.NoServiceAvailable");
					SendMessageOutResult(messageOutResult);
					PostEventLog(DateTime.Now, EventError, Resources.GetString("StatusText.Error.NoServiceAvailable"), "");
					messageOut = null;
				}
			}

			// Get StatusUpdateRequests from Host.
			Weldador.PluginThread.StatusUpdateRequestInfo request = GetStatusUpdateRequest();
			while (request != null)
			{
				// Check for more status update requests
				request = GetStatusUpdateRequest();
			}
		}

		private void CheckPauseResume()
		{
			bool quietHourCheck = false;
			if ((Weldador.PluginThread.IsQuietHour(this.quietHoursList) != this.isQuietHour))
			{
				this.isQuietHour = !this.isQuietHour;
				if (this.isQuietHour)
				{
					PauseSending = true;
					PostEventLog(DateTime.Now, EventWarning, "Quiet hours started, sending messages paused", "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Quiet hours started, sending messages paused");
					}
				}
				if (!this.isQuietHour)
				{
					ResumeSending = true;
					PostEventLog(DateTime.Now, EventWarning, "Quiet hours ended, sending messages resumed", "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Quiet hours ended, sending messages resumed");
					}
				}
				quietHourCheck = true;
			}

			if (PauseSending)
			{
				ConcurrentCalls = 0;
				UpdateMessageOutCapacity();
                
				if (SendEnabled && ReceiveEnabled)
					gatewayStatus = Resources.GetString("Status.SendPausedReceiveReady");
				else if ((SendEnabled))
					gatewayStatus = Resources.GetString("Status.SendPaused");
				else if ((ReceiveEnabled))
					gatewayStatus = Resources.GetString("Status.ReceiveReady");

				UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                
				CleanupUnhandledMessageOutList();

				if (!quietHourCheck)
				{
					PostEventLog(DateTime.Now, EventWarning, "Sending messages paused", "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Sending messages paused");
					}
				}
				PauseSending = false;
			}

			if (ResumeSending)
			{
				ConcurrentCalls = GetMaxBatchCalls();
				UpdateMessageOutCapacity();
                
				if (SendEnabled && ReceiveEnabled)
					gatewayStatus = Resources.GetString("Status.SendReceiveReady");
				else if ((SendEnabled))
					gatewayStatus = Resources.GetString("Status.SendReady");
				else if ((ReceiveEnabled))
					gatewayStatus = Resources.GetString("Status.ReceiveReady");

				UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
                
				if (!quietHourCheck)
				{
					PostEventLog(DateTime.Now, EventWarning, "Sending messages resumed", "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Sending messages resumed");
					}
				}
				ResumeSending = false;
			}
		}

		private void CheckEventlog()
		{
			ArrayList eventList = null;


			if (connectionLine != null)
			{
				eventList = connectionLine.GetEventList();
			}
			else if (smtpProtocol != null)
			{
				eventList = smtpProtocol.GetEventList();
			}
			else if (wctpProtocol != null)
			{
				eventList = wctpProtocol.GetEventList();
			}
			if (eventList != null)
			{
				foreach (ProtocolEvent protocolEvent in eventList)
				{
					PostEventLog(DateTime.Now,
						EventError,
						protocolEvent.eventString, protocolEvent.eventTrace);
				}
			}
		}

		private void CheckTracelog()
		{
			ArrayList communicationList = null;

			if (connectionLine != null)
			{
				communicationList = connectionLine.GetTraceLogList();
			}
			else if (smtpProtocol != null)
			{
				communicationList = smtpProtocol.GetTraceLogList();
			}
			else if (wctpProtocol != null)
			{
				communicationList = wctpProtocol.GetTraceLogList();
			}

			if (gatewayConfiguration.gatewayInfo.logCommunicationToFile)
			{
				if (communicationList != null)
				{
					foreach (CommunicationLine communicationLine in communicationList)
					{
						System.Text.StringBuilder communicationLog = new System.Text.StringBuilder();

						foreach (char c in communicationLine.communicationLog)
						{
							switch (c)
							{
								case '\x00':
									communicationLog.Append("<null>");
									break;
								case '\x01':
									communicationLog.Append("<soh>");
									break;
								case '\x02':
									communicationLog.Append("<stx>");
									break;
								case '\x03':
									communicationLog.Append("<etx>");
									break;
								case '\x04':
									communicationLog.Append("<eot>");
									break;
								case '\x05':
									communicationLog.Append("<enq>");
									break;
								case '\x06':
									communicationLog.Append("<ack>");
									break;
								case '\x07':
									communicationLog.Append("<bel>");
									break;
								case '\x08':
									communicationLog.Append("<bs>");
									break;
								case '\x09':
									communicationLog.Append("<tab>");
									break;
								case '\x0A':
									communicationLog.Append("<lf>");
									break;
								case '\x0B':
									communicationLog.Append("<vt>");
									break;
								case '\x0C':
									communicationLog.Append("<ff>");
									break;
								case '\x0D':
									communicationLog.Append("<cr>");
									break;
								case '\x0E':
									communicationLog.Append("<so>");
									break;
								case '\x0F':
									communicationLog.Append("<si>");
									break;
								case '\x10':
									communicationLog.Append("<dle>");
									break;
								case '\x11':
									communicationLog.Append("<dc1>");
									break;
								case '\x12':
									communicationLog.Append("<dc2>");
									break;
								case '\x13':
									communicationLog.Append("<dc3>");
									break;
								case '\x14':
									communicationLog.Append("<dc4>");
									break;
								case '\x15':
									communicationLog.Append("<nack>");
									break;
								case '\x16':
									communicationLog.Append("<syn>");
									break;
								case '\x17':
									communicationLog.Append("<etb>");
									break;
								case '\x18':
									communicationLog.Append("<can>");
									break;
								case '\x19':
									communicationLog.Append("<em>");
									break;
								case '\x1A':
									communicationLog.Append("<sub>");
									break;
								case '\x1B':
									communicationLog.Append("<esc>");
									break;
								case '\x1C':
									communicationLog.Append("<fs>");
									break;
								case '\x1D':
									communicationLog.Append("<gs>");
									break;
								case '\x1E':
									communicationLog.Append("<rs>");
									break;
								case '\x1F':
									communicationLog.Append("<us>");
									break;
								case '\x7F':
									communicationLog.Append("<del>");
									break;
								default:
									if (c > 127 && c <= 255)
									{
										communicationLog.Append("<0x" + Convert.ToByte(c).ToString("X2") + ">");
									}
									else
									{
										communicationLog.Append(c);
									}
									break;
							}
						}

						switch (communicationLine.communicationType)
						{
							case CommunicationType.Send:
								SaveTraceLogLine(DateTime.Now, TraceLogType.Send,
									communicationLog.ToString());
								break;
							case CommunicationType.Receive:
								SaveTraceLogLine(DateTime.Now, TraceLogType.Receive,
									communicationLog.ToString());
								break;
							default:
								SaveTraceLogLine(DateTime.Now, TraceLogType.General,
									communicationLog.ToString());
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Messages sent to host which require an extra measure shall use this method.
		/// </summary>
		public void SendMessageOutResult(Weldador.PluginThread.MessageOutResultInfo messageOutResult)
		{
			int statusCode = -1;
			PostMessageOutResult(messageOutResult);

			// Count statistics.
			try { statusCode = Convert.ToInt32(messageOutResult.statusCode); }
			catch {}
			if (statusCode >= 200 &&
				statusCode <= 299)
			{
				statistics.sentMessages++;
			}
			else
			{
				statistics.failedMessages++;
			}
			PostStatistics(PluginData.SetStatisticsToXml(statistics));
		}

		public PluginData.GatewayInfo GatewayInfo
		{
			get
			{
				return gatewayConfiguration.gatewayInfo;
			}
		}
		#endregion
	}
}
